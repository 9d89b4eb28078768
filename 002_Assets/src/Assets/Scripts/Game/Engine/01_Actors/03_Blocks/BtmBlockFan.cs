/*
 * Fan block that drives a BtmWindArea in its facing direction. Awake creates the wind area with
 * the direction, colour and trail item and leaves it stopped. Each activation change starts or
 * stops the wind, the looping fan sound and the light sprite. Block move queries from the level's
 * BlockManager are forwarded to the wind area; the fan registers for them and for managed late
 * updates only in play mode. Each late update advances the wind and pulses the fan's visual scale
 * while Activated. Entering the standing state adds the fan to the fan sources, and leaving it
 * removes it.
 */
using UnityEngine;

public class BtmBlockFan : OrientedBlockWithSwitchElectricBase, IBlockMoveHandler
{
	/////////
	// DATAS
	public CircleTrailItem CircleTrailItem;
	public tk2dAnimatedSprite LightSprite;
	public BeamImpact BeamImpactEndPrefab;

	/////////
	// FIELDS
	private BtmWindArea m_windArea;
	private FeedbackManager.LoopInstance m_feedbackInstance;

	/// <summary>
	/// Serialized wind colour; the WindColor setter also pushes a new value to the wind area once
	/// it exists.
	/// </summary>
	[SerializeField, HideInInspector]
	private Color m_windColor = Color.white;

	/////////
	// METHODS
	static Vector3[] Offsets =
	{
		new Vector3(0.2619964f, 0.07528633f, -0.01f),
		new Vector3(0.07681917f,-0.4383371f, -0.01f),
		new Vector3(-0.08431119f, -0.0847455f, -0.01f),
		new Vector3(0.4270487f, -0.2725105f, -0.01f),
	};

	/// <summary>
	/// Indexed by (int)m_direction together with Offsets to place and rotate the light sprite.
	/// </summary>
	static Vector3[] AngleOffsets =
	{
		new Vector3(0f, 0f, 0f),
		new Vector3(0f, 0f, 180f),
		new Vector3(0f, 0f, 90f),
		new Vector3(0f, 0f, -90f),
	};

	#region IBlockMoveHandler Members

	void IBlockMoveHandler.UpdateHandleBlockMoveArea()
	{
		m_windArea.UpdateHandleBlockMoveArea();
	}

	bool IBlockMoveHandler.CanTriggerMaterialChange(BtmBlockBase _block)
	{
		return false;
	}

	bool IBlockMoveHandler.CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry)
	{
		return m_windArea.CanHandleBlockMove(_block, _moveInfo, out _dirx, out _diry);
	}

	void IBlockMoveHandler.HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry)
	{
		m_windArea.HandleBlockMove(_block, _dirx, _diry);
	}

	#endregion IBlockMoveHandler Members



	[BtmEditorLiveTweakData("WindColor")]
	public Color WindColor
	{
		get { return m_windColor; }
		set
		{
			if (value != m_windColor)
			{ 
				m_windColor = value;
				if (m_windArea != null)
					m_windArea.SetColor(value);
			}
		}
	}

	public override void Awake()
	{
		base.Awake();

		float	fWindTrailPerGrid = BtmMain.Instance.GameplayTable.WindTrailUvScale * 1f;
		// Created stopped below, so the wind only blows after activation or in the editor preview.
		m_windArea = new BtmWindArea(this, fWindTrailPerGrid, m_direction, /*_li*/0, m_windColor, this.CircleTrailItem);

		_setWindDir(m_direction);

		m_windArea.Stop();

		m_windArea.SetUvScale(BtmMain.Instance.GameplayTable.WindTrailUvScale);
	}

	public override void Init()
	{
		base.Init();
		if (m_level != null && m_level.IsInEditMode())
			m_level.RegisterEditorUpdate(this);
	}

	public override void Start()
	{
		base.Start();

		if (m_level != null && !m_level.IsInEditMode())
		{
			m_level.BlockManager.AddToLateUpdateManaged(this);
			m_level.BlockManager.AddBlockMoveHandler(this);
		}

		_updateLightOnOff(Activated);
	}

	protected override void _showActivationElements(bool _bActivated)
	{
		base._showActivationElements(_bActivated);
		_updateLightOnOff(_bActivated);
	}

	private void _updateLightOnOff(bool _bActivated)
	{
		LightSprite.Play(_bActivated ? "light_on" : "light_off");
	}


	protected override void _onDirectionChanged()
	{
		base._onDirectionChanged();

		_setWindDir(m_direction);

		int iDirIndex = (int)m_direction;
		LightSprite.transform.localPosition = Offsets[iDirIndex];
		LightSprite.transform.localEulerAngles = AngleOffsets[iDirIndex];
	}

	protected override void _onActivatedChanged()
	{
		base._onActivatedChanged();

		if (Activated)
			_powerOn();
		else
			_powerOff();

		_updateLightOnOff(Activated);
		_updateScale(true);
	}


	protected void _powerOn()
	{
		m_windArea.Start();

		// The loop starts only once and never in edit mode; the null check keeps a second loop
		// from starting.
		if (m_feedbackInstance == null && m_level != null && !m_level.IsInEditMode())
			m_feedbackInstance = Manager.feedback.play(FeedbackBank.block.blockFanLoop, getScreen(), position, rotation, this);
	}

	protected void _powerOff()
	{
		m_windArea.Stop();

		if (m_feedbackInstance != null)
			Manager.feedback.stop(ref m_feedbackInstance);
	}

	protected override void _onStateChange(eBlockState _previousState, eBlockState _nextState)
	{
		if (m_level != null)
		{
			// Only the standing state counts as a fan source: entering it adds the fan, leaving it
			// removes it.
			if (_nextState == eBlockState.BS_Standing)
				m_level.BlockManager.AddToFanSource(this);
			else if (_previousState == eBlockState.BS_Standing)
				m_level.BlockManager.RemoveFromFanSource(this);
		}
	}

	public override void EditorUpdate()
	{
		if (m_windArea == null)
			return;

		bool bLightOn = false;

		// Editor preview blows wind when the fan starts closed or has no switch.
		if (StartClosed || SwitchID == BtmBlockSwitch.SwitchIconID.None)
		{
			m_windArea.EditorPreview = true;
			m_windArea.Start();
			m_windArea.Update();
			bLightOn = true;
		}
		else
			m_windArea.Stop();

		_updateLightOnOff(bLightOn);
	}

	public override void LateUpdateManaged()
	{
		if (m_windArea != null)
			m_windArea.Update();

		_updateScale();
	}

	public override float EvalutateDistance(AudioNode _node)
	{
		// Audio distance is float.MaxValue when the fan is off the current screen or its wind
		// reaches no actor.
		if (m_level == null || !m_level.CurrentScreen.Contains(x, y))
			return float.MaxValue;

		Psychobot mainPlayer = m_level.Main.MainPlayer;

		float	 fFarthest;

		if (m_windArea != null && m_windArea.Visible && m_windArea.ReachedActor != null)
			fFarthest = DistanceFromTrail(_node, x, y, m_windArea.ReachedActor.x, m_windArea.ReachedActor.y, Direction, mainPlayer);
		else
			fFarthest = float.MaxValue;

		return fFarthest;
	}

	/// <summary>
	/// Forced reinit resets the scale to 1. Otherwise a = sin(t*speed) and b = 1 - a, scaled by the
	/// x and y amplitudes; e.g. a = 0 gives scale (1, 1 + amplitude.y). The axes are swapped for
	/// vertical directions.
	/// </summary>
	private void _updateScale(bool _bForceReinit = false)
	{
		if (_bForceReinit)
		{
			VisualBase.transform.localScale = Vector3.one;
			return;
		}

		if (!Activated)
			return;

		float a = Mathf.Sin(Time.time * BtmGameplayTable.Current.BlockFanShakeSpeed);
		float b = 1f - a;

		Vector2 vShakeAmplitudeXY = BtmGameplayTable.Current.BlockFanShakeAmplitudeXY;
		a *= vShakeAmplitudeXY.x;
		b *= vShakeAmplitudeXY.y;

		if (m_diry != 0)
			VisualBase.transform.localScale = new Vector3(1 + b, 1 + a, 1);
		else
			VisualBase.transform.localScale = new Vector3(1 + a, 1 + b, 1);
	}

	protected void _setWindDir(eDirection _dir)
	{
		if (m_windArea != null)
			m_windArea.SetDir(_dir);
	}
}
