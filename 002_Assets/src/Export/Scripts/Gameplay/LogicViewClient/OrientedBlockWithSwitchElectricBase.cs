/*
 * A directional block that turns on and off in response to switches with a matching icon ID or to
 * a tick channel, with editor properties that keep those two modes exclusive. Switch notifications
 * track the active matching switches and, once their number reaches SwitchCount, set Activated,
 * inverted when StartClosed. A change made while the level runs starts a blink: TacUpdate counts a
 * timer down, flashes the elements, and on expiry reapplies the pending value through Activated.
 * Blink state is saved and restored per frame through FrameArchive. Start raises Starting so that
 * initial activations apply at once without blinking.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class OrientedBlockWithSwitchElectricBase : BlockSwitchObserver , 
													Observer<BtmTickManager>
{


	public tk2dAnimatedSprite m_orientationSprite;
	public tk2dAnimatedSprite m_linksCentralSprite;
	
	public SwitchIcon m_switchIcon;

	[BtmEditorLiveDebugViewData("NumSwitch")]
	public int NumSwitch { get { return m_activatingSwitches.Count; } }

	[HideInInspector]
	[SerializeField]
	private bool m_bHideSwitchIdIcon = false;

	[HideInInspector]
	[SerializeField]
	private BtmBlockSwitch.SwitchIconID m_switchID = BtmBlockSwitch.SwitchIconID.Triangle;
	/// <summary>
	/// None turns switch reaction off; the block then follows a tick channel or, with channel 0,
	/// turns on at Start outside edit mode.
	/// </summary>
	public bool ReactToSwitch { get { return SwitchID != BtmBlockSwitch.SwitchIconID.None; } }
	[HideInInspector]
	[SerializeField]
	private int m_tickChannel = 0;
	[HideInInspector]
	[SerializeField]
	private bool[] m_bTickFrontSignal = new bool[4];

	[SerializeField]
	[HideInInspector]
	protected int m_switchCount = 1;

	[BtmEditorData("SwitchID", "ID of the swicth to react to", typeof(SwitchIDFilter))]
	public BtmBlockSwitch.SwitchIconID SwitchID { 
		get{ return m_switchID; }
		// Refreshes the icon even when the value is unchanged; a non-None ID also resets
		// TickChannel to 0 through _onSwitchIdChanged.
		set{
			m_switchID = value;
			_onSwitchIdChanged();
		}
	}

	public virtual bool ShouldDisplaySwitchID() { return true ;}




	[BtmEditorData("HideSwitchIdIcon", "Put ? in place of he Switch Icon", typeof(HideSwitchIdIconFilter))]
	public bool HideSwitchIdIcon
	{
		get { return m_bHideSwitchIdIcon; }
		set
		{
			m_bHideSwitchIdIcon = value;
			_onSwitchIdChanged();
		}
	}



	[BtmEditorData("TickChannel", "If not 0: automate the activation/deactivation")]
	public int TickChannel
	{
		get { return m_tickChannel; }
		set
		{
			// Repeats and values outside 0..4 are ignored. A nonzero channel clears SwitchID, and
			// because SwitchID's setter resets the channel only for non-None IDs, the two setters
			// don't loop.
			if (value != m_tickChannel
				&& value >= 0
				&& value <= 4)
			{
				m_tickChannel = value;
				if (m_tickChannel != 0
					&& SwitchID != BtmBlockSwitch.SwitchIconID.None)
					SwitchID = BtmBlockSwitch.SwitchIconID.None;
			}
		}
	}


	[BtmEditorData("Tick1", typeof(TickFilter))]
	public bool Tick1
	{
		get { _checkAlloc(); return m_bTickFrontSignal[0]; }
		set { _checkAlloc(); m_bTickFrontSignal[0] = value; }
	}

	[BtmEditorData("Tick2", typeof(TickFilter))]
	public bool Tick2
	{
		get { _checkAlloc(); return m_bTickFrontSignal[1]; }
		set { _checkAlloc(); m_bTickFrontSignal[1] = value; }
	}

	[BtmEditorData("Tick3", typeof(TickFilter))]
	public bool Tick3
	{
		get { _checkAlloc(); return m_bTickFrontSignal[2]; }
		set { _checkAlloc(); m_bTickFrontSignal[2] = value; }
	}

	[BtmEditorData("Tick4", typeof(TickFilter))]
	public bool Tick4
	{
		get { _checkAlloc(); return m_bTickFrontSignal[3]; }
		set { _checkAlloc(); m_bTickFrontSignal[3] = value; }
	}

	/// <summary>
	/// Recreates the array when serialized data left it null or the wrong length, so Tick1..Tick4
	/// can index 0..3; the stored states are reset in that case.
	/// </summary>
	private void _checkAlloc()
	{
		if (m_bTickFrontSignal == null
			|| m_bTickFrontSignal.Length != 4)
		{
			m_bTickFrontSignal = new bool[4];
		}
	}

	/// <summary>
	/// Shows Tick1..Tick4 only when a channel is set; an object of another type shows them.
	/// </summary>
	public class TickFilter : AttributeFilter
	{
		public override bool Display(object obj)
		{
			OrientedBlockWithSwitchElectricBase self = (obj as OrientedBlockWithSwitchElectricBase);
			if (self)
			{
				return self.TickChannel > 0;
			}
			return true;
		}
	}

	[BtmEditorData("SwitchCount", "Num switch to be activated to trigger reaction")]
	public int SwitchCount
	{
		get { return m_switchCount; }
		set { m_switchCount = value; }
	}

	[HideInInspector]
	[SerializeField]
	protected eDirection m_direction = eDirection.East;
	[BtmEditorData("Direction", "Direction of the activation", typeof(GenericDirectionFilter))]
	public eDirection Direction
	{
		get { return m_direction; }
		set
		{
			if (m_direction != value)
			{
				m_direction = value;
				_onDirectionChanged();
			}
		}
	}
	public Quaternion rotation { get { return getRotation(m_direction); } }

	public Vector3 transformPos(Vector3 _local)
	{
		return getPos(m_direction, _local);
	} 

	/// <summary>
	/// Mirrors the local z offset for South and East before rotating, then adds the block position;
	/// e.g. offset (0, 0, 1) facing East becomes (0, 0, -1) and is then rotated by the East
	/// rotation.
	/// </summary>
	public Vector3 getPos(eDirection _dir, Vector3 _offset)
	{
		switch (_dir)
		{
			case eDirection.South:
			case eDirection.East:
				_offset.z *= -1.0f;
				break;
		}
		return position + getRotation(_dir) * _offset;
	}  



	[BtmEditorData("StartClosed", "Start closed", typeof(StartClosedFilter))]
	public bool StartClosed 
	{
		get { return m_bStartClosed; }
		set { m_bStartClosed = value; }
	}

	/// <summary>
	/// The ID field and the hide-icon field both show whenever ShouldDisplaySwitchID returns true,
	/// which derived types can override.
	/// </summary>
	public class SwitchIDFilter : AttributeFilter
	{
		public override bool Display(object obj)
		{
			OrientedBlockWithSwitchElectricBase self = (obj as OrientedBlockWithSwitchElectricBase);
			if (self)
			{
				return self.ShouldDisplaySwitchID();
			}
			return true;
		}
	}

	public class HideSwitchIdIconFilter : AttributeFilter
	{
		public override bool Display(object obj)
		{
			OrientedBlockWithSwitchElectricBase self = (obj as OrientedBlockWithSwitchElectricBase);
			if (self)
			{
				return self.ShouldDisplaySwitchID();
			}
			return true;
		}
	}

	/// <summary>
	/// Shows StartClosed only for blocks in switch mode.
	/// </summary>
	public class StartClosedFilter : AttributeFilter
	{
		public override bool Display(object obj)
		{
			OrientedBlockWithSwitchElectricBase self = (OrientedBlockWithSwitchElectricBase)obj;
			return self.SwitchID != BtmBlockSwitch.SwitchIconID.None;
		}
	}

	[HideInInspector]
	[SerializeField]
	protected bool m_bStartClosed;

	public virtual int		GetBeamCount() { return 0; }
	/// <summary>
	/// With GetBeamCount at 0 there are no beams, and both ends default to the block's own global
	/// cell.
	/// </summary>
	public virtual void		GetBeamStart(int _beamId, out int _liStart, out int _coStart) { _liStart = GlobalLiID; _coStart = GlobalCoID; }
	public virtual void		GetBeamEnd(int _beamId, out int _liEnd, out int _coEnd) { _liEnd = GlobalLiID; _coEnd = GlobalCoID; }

	/// <summary>
	/// Cell step for the facing direction, read from the Neighbour table by direction index.
	/// </summary>
	public int DeviceDirX { get { return Neighbour[(int)m_direction, 0]; } }
	public int DeviceDirY { get { return Neighbour[(int)m_direction, 1]; } }

	protected bool m_bActivated;
	protected bool m_bActivatedDeferred;
	protected bool m_bActivationBlink;
	protected float m_blinkTimeLeft;
	protected float m_blinkTime;

	public bool Activated
	{
		get { return m_bActivated; }
		set
		{
			if (_allowActivatedChange(value))
			{
				if (ReactToSwitch
				  && !Starting)
				{
					// While the level isn't activated or rewind is paused, a real change applies
					// at once, with no blink, and refreshes the light.
					if ((m_level != null
							&& !m_level.Activated)
						|| BtmRewind.instance.Paused
					)
					{
						if (m_bActivated != value)
						{
							m_bActivatedDeferred = value;
							m_bActivated = value;
							_onActivatedChanged();
							_updateLightActivation();
							return;
						}
					}
					// Starts or restarts the blink when none is running or the target flips
					// mid-blink; assigning the same target during a blink leaves the timer
					// running.
					if (!m_bActivationBlink
						|| m_bActivatedDeferred != value
						)
					{
						m_bActivationBlink = true;
						m_bActivatedDeferred = value;
						m_blinkTimeLeft = BtmMain.Instance.GameplayTable.SwitchActivatedBlockBlinkTime;
						m_blinkTime = m_blinkTimeLeft;
						m_level.SwitchFeedbackLinkManager.AddFeedback(this);
					}
					// While time remains, the shown state stays unchanged. TacUpdate assigns the
					// pending value again once the timer reaches zero, which lands in the else
					// branch and ends the blink.
					if (m_blinkTimeLeft > 0)
					{
						return;
					}
					else
					{
						m_bActivationBlink = false;
						m_blinkTimeLeft = 0.0f;
						m_bActivatedDeferred = value;
					}
				}
				else
				{
					m_bActivatedDeferred = value;
				}
				// Commits the value and refreshes the sprite and the light.
				m_bActivated = m_bActivatedDeferred;
				_onActivatedChanged();
			}
		}
	}

	public override void Init()
	{
		base.Init();
		_applyIcon();
	}

	public override bool useArchive { get { return true; } }
	public override System.Type archiveType { get { return typeof(FrameArchive); } }
	public class FrameArchive
	{
		public static int sizeOf { get { return 1 + 2*4; } }

		public bool m_bActivationBlink;
		public bool m_bActivatedDeferred;
		public float m_blinkTimeLeft;
	};
	public override int sizeOf { get { return FrameArchive.sizeOf; } }
	public override System.Object Save()
	{
		return new FrameArchive { m_bActivationBlink = m_bActivationBlink
							, m_bActivatedDeferred = m_bActivatedDeferred
							, m_blinkTimeLeft = m_blinkTimeLeft };
	}
	/// <summary>
	/// m_blinkTime, the divisor for the flash phase in TacUpdate, takes the restored remaining
	/// time.
	/// </summary>
	public override void Load(System.Object _frame)
	{
		FrameArchive arc = (FrameArchive)_frame;
		m_bActivationBlink = arc.m_bActivationBlink;
		m_bActivatedDeferred = arc.m_bActivatedDeferred;
		m_blinkTimeLeft = arc.m_blinkTimeLeft;
		m_blinkTime = m_blinkTimeLeft;
	}

	protected bool Starting { get; set; }
	/// <summary>
	/// Subscribes to level switch notifications in switch mode, and to the tick manager only for a
	/// nonzero channel outside edit mode.
	/// </summary>
	public override void OnParamLoaded()
	{
		if (m_level != null)
		{
			if (ReactToSwitch)
			{
				m_level.RegisterObserver(this);
			}
			if (TickChannel > 0
				&& !m_level.IsInEditMode())
			{
				m_level.TickManager.RegisterObserver(this);
			}
		}
	}


	public override void Start()
	{
		// Starting sends the Activated assignments below through the non-blinking branch, so the
		// initial state shows at once.
		Starting = true;
		base.Start();

		if (_needAutoActivate())
		{
			Activated = true;
		}
		// Both auto-activation and StartClosed start the block activated; with StartClosed, switch
		// input is then inverted by _setActivated.
		if (StartClosed)
		{
			Activated = true;
		}

		if (m_level != null
			&& m_switchIcon != null)
		{
			m_switchIcon.Visible(ReactToSwitch);

			if (ReactToSwitch)
			{
				_onSwitchIdChanged();
			}
			if (m_level.IsInEditMode())
			{
				m_level.BlockManager.AddEditorSwitchIconUpdate(m_switchIcon);
			}
		}
		Starting = false;
	}

	private void _applyIcon()
	{
		if (m_switchIcon != null)
		{
			m_switchIcon.Type(SwitchID, true);
		}
	}

	protected override void TacUpdate()
	{
		base.TacUpdate();

		if (m_bActivationBlink)
		{
			// Counts the blink down by frame time; on expiry, assigning the pending value ends the
			// blink inside the Activated setter.
			m_blinkTimeLeft -= Time.deltaTime;
			if (m_blinkTimeLeft <= 0)
			{
				Activated = m_bActivatedDeferred;
				_updateLightActivation();
			}
			else
			{
				// Flashes SwitchActivatedBlockBlinkNum times: the phase runs from that many full
				// sine periods down to 0, and the elements show while the sine is positive. With 3
				// blinks and half the time left, the argument is 3π.
				_showActivationElements((Mathf.Sin(m_blinkTimeLeft / m_blinkTime
					* BtmMain.Instance.GameplayTable.SwitchActivatedBlockBlinkNum
					* 2.0f
					* Mathf.PI) > 0.0f));
			}
		}

		if (Activated
			&& m_linksCentralSprite != null)
		{
			// Pulses the alpha between 0.5 and 1 on accumulated active time, e.g. a sine of 0
			// gives 0.75; the time only advances while the block is activated.
			m_linksCentralSprite.color = m_linksCentralSprite.color.a(
				Mathf.Lerp(0.5f, 1.0f, Mathf.Sin(m_timeACtivated * 5.0f) * 0.5f + 0.5f));
			m_timeACtivated += Time.deltaTime;
		}
		
	}
	private float m_timeACtivated = 0;

	public override bool IsEditorOrientable()
	{
		return true;
	}
	public override void OnEditorInventoryUpdate()
	{
		base.OnEditorInventoryUpdate();
		_updateCentralEditor();
	}

	public override void OnEditiorDestroyed()
	{
		base.OnEditiorDestroyed();
		m_level.BlockManager.RemoveEditorSwitchIconUpdate(m_switchIcon);
	}

	public override void OnEditorOrientate(int _dirx, int _diry)
	{
		// Maps the editor's x/y step to a direction id and routes it through Direction, which
		// refreshes the sprite and icon only on change.
		int dir = DirIdFromDirxDiry(_dirx, _diry);
		Direction = (eDirection)dir;
	}
	/// <summary>
	/// Keeps the modes exclusive and syncs the icon: a question mark when hidden, visible only in
	/// switch mode, type updated, animation restarted.
	/// </summary>
	private void _onSwitchIdChanged()
	{
		if (SwitchID != BtmBlockSwitch.SwitchIconID.None)
		{
			TickChannel = 0;
		}
		if (m_switchIcon != null)
		{
			m_switchIcon.InterrogationMark = HideSwitchIdIcon;
			m_switchIcon.Visible(ReactToSwitch);
			if (ReactToSwitch)
			{
				m_switchIcon.Type(SwitchID, false);
			}
			m_switchIcon.ForceRefreshAnim();
		}
	}
	/// <summary>
	/// True for blocks with neither switch nor tick control in play mode; such blocks turn on at
	/// Start.
	/// </summary>
	protected virtual bool _needAutoActivate()
	{
		return !ReactToSwitch
			&& m_level != null
			&& !m_level.IsInEditMode()
			&& TickChannel == 0;
	}



	/// <summary>
	/// Runs on each committed change: plays the central On or Off animation and refreshes the
	/// switch light.
	/// </summary>
	protected virtual void _onActivatedChanged()
	{
		if (m_linksCentralSprite != null)
		{
			m_linksCentralSprite.Play (Activated ? "On" : "Off");
		}
		_updateLightActivation();
	}

	/// <summary>
	/// The central sprite shows in the editor for StartClosed or non-switch blocks; icon visibility
	/// is set here only when there is no level.
	/// </summary>
	protected void _updateCentralEditor()
	{
		if (m_linksCentralSprite != null)
		{
			m_linksCentralSprite.Visible = StartClosed || SwitchID == BtmBlockSwitch.SwitchIconID.None;
		}
		if (m_level == null
			&& m_switchIcon != null)
		{
			m_switchIcon.Visible(ReactToSwitch);
		}
	}

	/// <summary>
	/// When the gameplay table flag is set, a StartClosed block lights while inactive, which means
	/// while its switches are on, since _setActivated inverts for StartClosed.
	/// </summary>
	protected void _updateLightActivation()
	{
		if (m_switchIcon != null)
		{
			m_switchIcon.Icon.Visible = true;
			if (BtmGameplayTable.Current.SwitchIconFeedbackPlayWhenSwitchActive)
				m_switchIcon.Light(StartClosed ? !Activated : Activated);
			else
				m_switchIcon.Light(Activated);
		}
	}

	protected virtual void _showActivationElements(bool _bActivated)
	{
		if (m_linksCentralSprite != null)
		{
			m_linksCentralSprite.Visible = _bActivated;
		}
		if (m_switchIcon != null)
		{
			m_switchIcon.Icon.Visible = _bActivated;
		}

	}

	protected virtual void _onDirectionChanged()
	{
		if (m_orientationSprite != null)
		{
			// Animation keys are direction bit flags: direction index d looks up entry 1 << d.
			m_orientationSprite.Play(AnimLinkDictionnary[1 << (int)m_direction]);
		}
		if (m_switchIcon != null)
		{
			m_switchIcon.Direction(m_direction);
		}
	}
	protected virtual void _onReactToSwitchToSwitchChanged()
	{
		_onSwitchIdChanged();
	}

	/// <summary>
	/// Distinct active switches carrying this block's ID; NumSwitch is their count.
	/// </summary>
	private List<BtmBlockSwitch> m_activatingSwitches = new List<BtmBlockSwitch>();
	

	public override Vector3 GetLinkAnchor()
	{
		return m_switchIcon.Icon.transform.position;
	}

	public override BtmBlockSwitch.SwitchIconID GetSwitchID()
	{
		if (!ReactToSwitch)
		{
			return BtmBlockSwitch.SwitchIconID.None;
		}
		return SwitchID;
	}

	/// <summary>
	/// Switches with another ID are ignored. An active switch is added once and removed when it
	/// turns off, and crossing SwitchCount sets the state. With SwitchCount 2, the block turns on
	/// at the second active switch and off when one of the two drops.
	/// </summary>
	public override void Notify(BtmBlockSwitch _concreteObserver)
	{
		if (!ReactToSwitch)
		{
			return;
		}
		if (_concreteObserver.SwitchID != SwitchID)
		{
			return;
		}
		if (_concreteObserver.IsSwitchActive())
		{
			if (!m_activatingSwitches.Contains(_concreteObserver))
			{
				m_activatingSwitches.Add(_concreteObserver);
				if (SwitchCount <= NumSwitch)
				{
					_setActivated(true);
				}
			}
		}
		else if (m_activatingSwitches.Contains(_concreteObserver))
		{
			m_activatingSwitches.Remove(_concreteObserver);
			if (NumSwitch < SwitchCount)
			{
				_setActivated(false);
			}
		}
		// Hook for derived types, called after the state update while the level isn't activated.
		if (m_level != null
			&& !m_level.Activated)
		{
			OnNotifyWhileLevelNotActivated();
		}

	}

	protected virtual void OnNotifyWhileLevelNotActivated()
	{

	}

	private void _invertActivation()
	{
		// During a blink, inverts the pending target rather than the value still shown.
		if (m_bActivationBlink)
		{
			Activated = !m_bActivatedDeferred;
		}
		else
		{
			Activated = !Activated;
		}
	}

	public void Notify(BtmTickManager _concreteObserver)
	{
		if (BtmRewind.instance.Paused)
			return;

		// The tick manager's id for channel TickChannel - 1 picks which of the four stored states
		// becomes the activation state.
		Activated = m_bTickFrontSignal[_concreteObserver.TickId(TickChannel - 1)];
	}

	protected void _setActivated(bool _bActivated)
	{
		// StartClosed inverts switch input, so active switches deactivate the block.
		Activated = StartClosed ? !_bActivated : _bActivated;
	}

	protected bool _allowActivatedChange(bool nextValue)
	{
		// An equal value is also let through while blinking, so the assignment from TacUpdate can
		// still end a blink whose target matches the shown state.
		if (Activated != nextValue)
			return true;

		return m_bActivationBlink;
	}
}
