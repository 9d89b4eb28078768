/*
 * Runs a collector that fills a 3x3 area of the level grid and waits for NumBlockWaited blocks of
 * WaitedMaterial, where Neutral accepts any material. Blocks that touch it or move toward it,
 * straight in line and within two cells, are queued per direction through _attract. TacLateUpdate
 * then asks each queued block to head for the collector, and the block moves into an attracting
 * slot. When an attracted block reaches it, Collect hands it to HandleEnter and _consume, which
 * counts it, destroys it and updates the remaining-count digit. At the target count the collector
 * destroys itself and may spawn an exit; the count and both slot arrays are saved in frame
 * archives.
 */
using UnityEngine;

public class BtmBlockCollector : BtmBlockBase, IAttractor, IBlockMoveHandler
{
	// NON-SERIALIZED DATA:
	private int m_numBlockvalidGet = 0;
	/// <summary>
	/// One trail per direction id 0..3, created only outside edit mode and shown only while the
	/// cell just past the footprint on that side is empty.
	/// </summary>
	private CircleTrail[] m_circleTrail = new CircleTrail[4] { null, null, null, null };
	private ActorBase m_linkedExit = null;
	private ActorBase m_visualActorWanted = null;
	/// <summary>
	/// Sprites of the wanted-material preview; TacUpdate fades them against TextSprite, so they
	/// must be refreshed whenever the preview actor is rebuilt.
	/// </summary>
	private tk2dSprite[] m_visualSpriteWanted = null;

	
	/// <summary>
	/// The blink phase is sin(time * CentralStuffSpeed), so at 2.0 one full fade cycle lasts about
	/// 3.14 seconds.
	/// </summary>
	private float CentralStuffSpeed = 2.0f;
	private float LightStuffMinAlpha = 0.6f;
	private float LightStuffMaxAlpha = 1.0f;

	// Serialized:

	public CircleTrailItem	CircleTrailItemPrefab = null;
	/// <summary>
	/// Expected to hold the 8 neighbour sub-actors in row-major order from the row above (+1) to
	/// the row below (-1), skipping the centre, as _recomputeDepthPositionningSurrounding indexes
	/// them that way.
	/// </summary>
	public BtmBlockSubActor[] SurroundingBlocks = null;

	public DigitSprite TextSprite = null;

	public ActorBase DefaultWaitedVisualPrefab = null;

	public GameObject VisualActorAnchor = null;

	public tk2dSprite[] LightStuff = null;

	[HideInInspector, SerializeField]
	private eMaterial m_materialWaited;

	[HideInInspector, SerializeField]
	private int m_numBlockWaited = 1;

	[BtmEditorData("WaitedMaterial", typeof(WaitedMaterialFilter))]
	public eMaterial WaitedMaterial
	{
		set
		{
			// Rebuilding the preview only on a real change avoids destroying and re-creating the
			// same actor.
			if(m_materialWaited != value)
			{
				m_materialWaited = value;
				_updateActorWanted();
			}
		}
		get
		{
			return m_materialWaited;
		}
	}

	[BtmEditorData("NumBlockWaited")]
	public int NumBlockWaited
	{
		set
		{
			if(m_numBlockWaited != value)
			{
				// Only counts 1 to 9 are stored; any other value is dropped silently and the old
				// count stays.
				if(value > 0 && value < 10)
				{
					m_numBlockWaited = value;
					_updateText();
				}
			}
		}
		get
		{
			return m_numBlockWaited;
		}
	}

	public enum eCompleteAction
	{
		Disappear,
		RevealExit,
	}

	[HideInInspector, SerializeField]
	private eCompleteAction m_completeAction = eCompleteAction.Disappear;

	[BtmEditorData("CompleteAction")]
	public eCompleteAction CompleteAction
	{
		set
		{
			// No equality check here, so every assignment re-syncs the exit registration with the
			// level.
			m_completeAction = value;
			_checkRegisterExit();
		}
		get
		{
			return m_completeAction;
		}
	}

	public override void  Start()
	{
		base.Start();

		_updateText();
		_updateActorWanted();

		// In edit mode the collector is shown but never handles block moves and gets no trails.
		if(m_level != null && !m_level.IsInEditMode())
		{
			m_level.BlockManager.AddBlockMoveHandler(this);

			_createCircleTrails();
		}

		// Done after the setup above so that a RevealExit collector is always known to the level
		// as an exit.
		_checkRegisterExit();
	}

	private void _checkRegisterExit()
	{
		if (m_level != null)
		{
			if (m_completeAction == eCompleteAction.RevealExit)
			{
				m_level.RegisterExit(this);
			}
			else
			{
				m_level.UnregisterExit(this);
			}
		}
	}

	private float m_timeBlink = 0.0f;

	override protected void TacUpdate()
	{
		base.TacUpdate();

		// Alpha is taken before time advances and runs 0..1; at time 0 it is 0.5, so right after a
		// consume the preview and the digit both sit at half alpha.
		float alpha = Mathf.Sin(m_timeBlink * CentralStuffSpeed) * 0.5f + 0.5f;
		m_timeBlink += Time.deltaTime;

		for(int i = 0; i < m_visualSpriteWanted.Length; i++)
		{
			m_visualSpriteWanted[i].color = m_visualSpriteWanted[i].color.a(alpha);
		}

		// The digit gets the inverse alpha, so the digit and the material preview crossfade.
		TextSprite.Alpha = 1.0f - alpha;

		if(LightStuff != null && LightStuff.Length > 0)
		{
			// Remaps the same phase into 0.6..1, so the lights dim but never vanish.
			alpha = Mathf.Lerp(LightStuffMinAlpha, LightStuffMaxAlpha, alpha);
			for(int i = 0; i < LightStuff.Length; i++)
			{
				LightStuff[i].color = LightStuff[i].color.a(alpha);
			}
		}

		_updateCircleTrails();
	}

	override protected bool needTacLateUpdate()
	{
		return true;
	}

	override protected void TacLateUpdate()
	{
		_checkAttract();
	}

	/// <summary>
	/// Both arrays are indexed by the direction slot from _slotDirId; a block waits in
	/// m_attractDeferred until late update and then moves to m_attractingBlock until consumed.
	/// </summary>
	private BtmBlockBase[] m_attractDeferred = new BtmBlockBase[4] { null, null, null, null };
	private BtmBlockBase[] m_attractingBlock = new BtmBlockBase[4] { null, null, null, null };

	// IAttractor
	float IAttractor.GetAnchorX(ActorBase _requester)
	{
		// Only a block in an attracting slot gets an edge anchor; a block more than one unit off
		// to a side is aimed at the footprint edge 1.5 units from the centre, e.g. collector at x
		// 10 and block at x 7 give 8.5. Any other requester is aimed at the centre.
		ActorBase actor = null;
		for(int i = 0; i < 4; i++)
		{
			if(m_attractingBlock[i] == _requester)
			{
				actor = m_attractingBlock[i];
				break;
			}
		}

		if(actor != null)
		{
			if(actor.x < position.x - 1.0f)
			{
				return position.x - 1.5f;
			} else if(actor.x > position.x + 1.0f)
			{
				return position.x + 1.5f;
			}
		}

		return position.x;
	}
	float IAttractor.GetAnchorY(ActorBase _requester)
	{
		// Same rule as GetAnchorX on the vertical axis.
		ActorBase actor = null;
		for(int i = 0; i < 4; i++)
		{
			if(m_attractingBlock[i] == _requester)
			{
				actor = m_attractingBlock[i];
				break;
			}
		}

		if(actor != null)
		{
			if(actor.y < position.y - 1.0f)
			{
				return position.y - 1.5f;
			} else if(actor.y > position.y + 1.0f)
			{
				return position.y + 1.5f;
			}
		}

		return position.y;
	}

	private Vector2	m_attractionSource = Vector2.zero;

	/// <summary>
	/// Set by _realAttract to the block's position when attraction starts.
	/// </summary>
	void IAttractor.SetAttractionSource(float _x, float _y)
	{
		m_attractionSource.x = _x;
		m_attractionSource.y = _y;
	}

	float IAttractor.GetAttractionSourceX()
	{
		return m_attractionSource.x;
	}

	float IAttractor.GetAttractionSourceY()
	{
		return m_attractionSource.y;
	}
	
	void IAttractor.Collect(ActorBase _actor, int _dirx, int _diry)
	{
		// Arrival of an attracted actor goes through the same path as a direct entry.
		HandleEnter(_actor);
	}

	// IBlockMoveHandler
	void  IBlockMoveHandler.UpdateHandleBlockMoveArea()
	{

	}
	bool  IBlockMoveHandler.CanTriggerMaterialChange(BtmBlockBase _block)
	{
		return false;
	}

	bool  IBlockMoveHandler.CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry)
	{
		_dirx = 0;
		_diry = 0;
		// Falls back to the block's own direction when no move info is given; no direction is
		// returned, since the outputs stay 0.
		return _canConsume(_block, _moveInfo != null ? _moveInfo.dirx : _block.Dirx, _moveInfo != null ? _moveInfo.diry : _block.Diry);
	}

	void IBlockMoveHandler.HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry)
	{
		// Only queues the block; the actual attraction waits until TacLateUpdate.
		_attract(_block);
	}

	private void _createCircleTrails()
	{
		for(int dirId = 0; dirId < 4; dirId++)
		{
			if(m_circleTrail[dirId] == null)
			{
				CircleTrail circleTrail = new CircleTrail(this, CircleTrailItemPrefab);

				circleTrail.SetTarget(this, ActorBase.Neighbour[dirId, 1], ActorBase.Neighbour[dirId, 0], ActorBase.Neighbour[dirId, 1], ActorBase.Neighbour[dirId, 0]);
				circleTrail.Show();
				m_circleTrail[dirId] = circleTrail;

				// Parameters are applied only to a trail created in this call, so trails that
				// already exist keep theirs.
				_updateCircleTrailParams(dirId);
			}
		}
	}

	private void _updateCircleTrails()
	{
		for(int dirId = 0; dirId < 4; dirId++)
		{
			if(m_circleTrail[dirId] != null)
			{
				// Checks the cell two cells out in direction dirId, i.e. the first cell past the
				// 3x3 footprint on that side.
				ActorBase actor = m_level.GetActorAt(m_layer, m_globalCellID.y + ActorBase.Neighbour[dirId, 1] * 2, m_globalCellID.x + ActorBase.Neighbour[dirId, 0] * 2);
				if(actor == null)
				{
					m_circleTrail[dirId].Show();
				}
				else
				{
					m_circleTrail[dirId].Hide();
				}

				m_circleTrail[dirId].Update();
			}
		}
	}

	private void _updateCircleTrailParams(int i)
	{
		if(m_circleTrail[i] != null)
		{
			// Direction ids 2 and 3 get their second scale axis flipped.
			if(i == 2 || i == 3)
			{
				m_circleTrail[i].SetScaleSign(false, true);
			}
			m_circleTrail[i].SetParams(BtmGameplayTable.Current.BlockCollectorNumTrailItemPerCell, BtmGameplayTable.Current.BlockCollectorShiftSpeed,
							  BtmGameplayTable.Current.BlockCollectorMinMaxScale, BtmGameplayTable.Current.BlockCollectorMinMaxScaleOffset,
							  BtmGameplayTable.Current.BlockCollectorMinMaxScaleOffsetSpeeds, BtmGameplayTable.Current.BlockCollectorFadeCurve);
		}
	}
	
	
	protected void _registerSurroundingBlocks(bool _bRegister)
	{
		if(m_level != null)
		{
			// Placing a collector in the editor clears the 8 surrounding cells first so the
			// footprint can be claimed.
			if(m_level.IsInEditMode() && _bRegister)
			{
				for(int coShift = -1; coShift <= 1; coShift++)
				{
					for(int liShift = -1; liShift <= 1; liShift++)
					{
						if(coShift != 0 || liShift != 0)
						{
							m_level.EditorDestroyAt(m_layer, m_globalCellID.y + liShift, m_globalCellID.x + coShift, this);
						}
					}
				}
			}

			// On unregister the centre cell goes first; on register it goes last, after the 8
			// neighbours.
			if(!_bRegister)
				m_level.UnregisterActor(this);

			float oldx = x;
			float oldy = y;

			int oldCoId = m_globalCellID.x;
			int oldLiId = m_globalCellID.y;

			// RegisterActor takes only the actor, so position and cell id are moved to each
			// neighbour cell in turn and restored afterwards; this claims all 9 cells for this
			// single actor.
			for(int liShift  = 1; liShift >= -1; liShift--)
			{
				for(int coShift = -1; coShift <= 1; coShift++)
				{
					if(coShift != 0 || liShift != 0)
					{
						x = oldx + coShift * 1.0f;
						y = oldy + liShift * 1.0f;
	
						m_globalCellID.x = oldCoId + coShift;
						m_globalCellID.y = oldLiId + liShift;
	
						if(_bRegister)
						{
							m_level.RegisterActor(this);
						} else
						{
							m_level.UnregisterActor(this);
						}
					}
				}
			}

			m_globalCellID.x = oldCoId;
			m_globalCellID.y = oldLiId;

			x = oldx;
			y = oldy;
			
			if(_bRegister)
				m_level.RegisterActor(this);
		}
	}

	override public bool AllowContactSplashWith(ActorBase _actor)
	{
		// No splash for an actor that would be collected; the offset passed is the collector cell
		// minus the actor cell.
		if(_canConsume(_actor, m_globalCellID.x - _actor.GlobalCoID, m_globalCellID.y - _actor.GlobalLiID))
			return false;
		return true;
	}

	override public Vector3 ContactSplashDir(ActorBase _actor)
	{
		Vector3 splashDir = base.ContactSplashDir(_actor);

		// An actor left or right of the collider gets a purely horizontal splash, anything else a
		// purely vertical one, each component clamped to -1..1.
		if(_actor.x > m_collider.maxBounds.x || _actor.x < m_collider.minBounds.x)
		{
			splashDir.x = Mathf.Clamp(splashDir.x, -1.0f, 1.0f);
			splashDir.y = 0.0f;
		}
		else
		{
			splashDir.x = 0.0f;
			splashDir.y = Mathf.Clamp(splashDir.y, -1.0f, 1.0f);
		}

		return splashDir;
	}

	override protected bool ConsideredAsStaticOverride()
	{
		return true;
	}

	override protected void _register()
	{
		if(m_bAllowRegister && !m_bRegistered)
		{
			_registerSurroundingBlocks(true);
			m_bRegistered = true;
		}
	}

	override protected void _unregister()
	{
		if(m_bRegistered)
		{
			_registerSurroundingBlocks(false);
			m_bRegistered = false;
		}
	}

	override protected void _recomputeDepthPositionning()
	{
		base._recomputeDepthPositionning();
		_recomputeDepthPositionningSurrounding();
	}

	override public bool CanBeSavedAt(int liLocal, int coLocal)
	{
		BtmCellID thisCellID;
		BtmGridUtil.GlobalCellIDtoLocalCellID(m_level, m_globalCellID.x, m_globalCellID.y, out thisCellID);
		// Only the centre cell is saved, so the 8 extra registrations do not write the collector 9
		// times.
		if(thisCellID.y == liLocal && thisCellID.x == coLocal)
		{
			return true;
		}
		return false;
	}

	override protected void OnGppDestroy()
	{
		if(m_level != null)
		{
			for(int dirId = 0; dirId < 4; dirId++)
			{
				for(int i = -1; i <= 1; i++)
				{
					// For each direction this walks the three cells two cells out from the centre,
					// shifted by i across that direction, i.e. the row or column just past the
					// footprint, and ends any contact they had with the collector.
					int li = ActorBase.Neighbour[dirId,0] * i + m_globalCellID.y + ActorBase.Neighbour[dirId, 1] * 2;
					int co = ActorBase.Neighbour[dirId,1] * i + m_globalCellID.x + ActorBase.Neighbour[dirId, 0] * 2;
					ActorBase actor = m_level.GetActorAt(m_layer, li, co);
					if(actor != null && actor != this)
					{
						actor.OnContactEnd(this);
					}
				}
			}
		}

		base.OnGppDestroy();
	}

	override public ActorBase GetSubActorAt(int _globalLi, int _globalCo)
	{
		if(m_globalCellID.y == _globalLi && m_globalCellID.x == _globalCo)
		{
			return this;
		}
		else
		{
			int deltaco = _globalCo - m_globalCellID.x;
			int deltaLi = _globalLi - m_globalCellID.y;

			// Only the 8 neighbour cells are searched; any cell further out gives null.
			if(deltaco * deltaco <= 1 && deltaLi * deltaLi <= 1)
			{
				for(int i = 0; i < SurroundingBlocks.Length; i++)
				{
					if(SurroundingBlocks[i].GlobalLiID == _globalLi && SurroundingBlocks[i].GlobalCoID == _globalCo)
					{
						return SurroundingBlocks[i];
					}
				}
			}
		}

		return null;
	}

	public override void OnContact(ActorBase _actorContact, int _dirx, int _diry)
	{
		_checkConsume(_actorContact, _dirx, _diry);
	}

	protected void _checkConsume(ActorBase _actorContact, int _dirx, int _diry)
	{
		if(_canConsume(_actorContact, _dirx, _diry))
		{
			_attract((BtmBlockBase)_actorContact);
		}
	}

	protected bool _canConsume(ActorBase _actorContact, int _dirx, int _diry)
	{
		// An unregistered collector holds no cells, so it accepts nothing.
		if(!Registered)
			return false;

		int slot = _slotDirId(_actorContact);
		// A direction slot already attracting a block accepts no second block until the first is
		// consumed.
		if(slot != (int)(eDirection.Any)) 
		{
			if(m_attractingBlock[slot] != null)
			{
				return false;
			}
		}
		
		if(WaitedMaterial != eMaterial.Neutral)
		{
			if(_actorContact.Material != WaitedMaterial)
			{
				return false;
			}
		}

		BtmBlockBase block = _actorContact as BtmBlockBase;
		if(block != null)
		{
			// Blocks already collected, queued or in flight all count against the target; with 3
			// wanted, 1 collected and 1 attracting, the total is 2 < 3, so one more block is
			// accepted.
			int numAttactedBlock = m_numBlockvalidGet;
			for(int i = 0; i < 4; i++)
			{
				if(m_attractDeferred[i] != null || m_attractingBlock[i] != null)
				{
					numAttactedBlock++;
				}
			}

			if(numAttactedBlock < NumBlockWaited)
			{ 
				int deltaX = _actorContact.GlobalCoID - GlobalCoID;
				int deltaY = _actorContact.GlobalLiID - GlobalLiID;
				
				// The block must share a row or column and be at most two cells away: offset (2,0)
				// passes, (1,1) fails as diagonal and (3,0) fails as too far.
				if(deltaX * deltaY == 0 && deltaX * deltaX <= 4 && deltaY * deltaY <= 4) 
				{
					return true;
				}
			}
		}

		return false;
	}

	protected void _consume(ActorBase _actor)
	{
		// Restarts the blink so every collected block shows at once.
		m_timeBlink = 0.0f;

		if(m_numBlockvalidGet < NumBlockWaited)
		{
			m_numBlockvalidGet++;
			// The block is removed at end of frame, and its attracting slot is freed so that
			// direction can take a new block.
			_actor.GppDestroyEndFrame();

			for(int i = 0; i < m_attractingBlock.Length; i++)
			{
				if(m_attractingBlock[i] == _actor)
				{
					m_attractingBlock[i] = null;
				}
			}

			_updateText();

			if(m_numBlockvalidGet >= NumBlockWaited)
			{
				// The completion feedback is drawn 10 units nearer the camera than the collector.
				Manager.feedback.play(FeedbackBank.block.collectorAllBlocks, getScreen(), position + new Vector3(0, 0, -10.0f), this);
				_onCollectComplete();
			} else
			{
				Manager.feedback.play(FeedbackBank.block.collectorAddBlock, getScreen(), position, this);
			}
		}
	}

	protected void _onCollectComplete()
	{
		switch(CompleteAction)
		{
			// Both actions destroy the collector; RevealExit also spawns its exit.
			case eCompleteAction.Disappear:
			{
				GppDestroyEndFrame();
				break;
			}
			case eCompleteAction.RevealExit:
			{
				GppDestroyEndFrame();
				_spawnExit();
				break;
			}
		}
	}

	protected void _updateText()
	{
		if(TextSprite != null)
			TextSprite.updateDigit(NumBlockWaited - m_numBlockvalidGet);
	}

	protected void _updateActorWanted()
	{
		if(m_level == null)
			return;

		if(m_visualActorWanted != null)
		{
			// We have re-use the actor :
			if(WaitedMaterial == m_visualActorWanted.Material)
			{
				return;
			}
			else
			{
				GameObject.Destroy(m_visualActorWanted.gameObject);
				m_visualActorWanted = null;
				m_visualSpriteWanted = null;
			}
		}

		if(m_visualActorWanted == null)
		{
			if(WaitedMaterial == eMaterial.Neutral)
			{
				m_visualActorWanted = Instantiate(DefaultWaitedVisualPrefab) as ActorBase;
			}
			else
			{
				// Uses the first palette actor made of the wanted material, created disabled so it
				// is only a picture; without one, the default prefab is used.
				int id = m_level.ActorPalette.GetFirstIDWithMaterial(WaitedMaterial);
				if(id > -1)
				{
					ActorBase actor = BtmFactory.CreateActor(id, 0, 0, null, null, false);
					actor.enabled = false;
					m_visualActorWanted = actor;
				}
				else
				{
					m_visualActorWanted = Instantiate(DefaultWaitedVisualPrefab) as ActorBase;
				}
			}

			// The preview sits at the anchor at half scale, and its sprites are cached for the
			// blink.
			m_visualActorWanted.transform.parent = VisualActorAnchor.transform;
			m_visualActorWanted.transform.localPosition = Vector3.zero;
			m_visualActorWanted.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			
			m_visualSpriteWanted = m_visualActorWanted.GetComponentsInChildren<tk2dSprite>();
		}
	}

	protected void _spawnExit()
	{
		// The exit is created once on the player layer at the collector's position; later calls
		// only make it visible again.
		if(m_linkedExit == null)
		{
			m_linkedExit = BtmFactory.CreateActor((int)BtmBlockPalette.PaletteSlot.Exit, x, y, m_level, BtmLayer.eBtmLayerType.BLT_Player, true);
		}
		m_linkedExit.Visible = true;
	}

	protected void _recomputeDepthPositionningSurrounding()
	{
		if(m_level != null)
		{

			Vector3 childLocalPos;
			Vector3 childPos;

			// Each neighbour's depth is offset from -0.6 by its column and row shift; only z is
			// written back, so x and y stay put.
			float deltaDepth = -0.6f;

			int j = 0;
			for(int i = 1; i >= -1; i--)
			{
				for(int k = -1; k <= 1; k++)
				{
					if(i != 0 || k != 0)
					{
						childLocalPos = SurroundingBlocks[j].transform.localPosition;
						childPos = m_position + childLocalPos;
						DepthSorter.ComputeDepth(0, ref childPos, deltaDepth + k, deltaDepth + i);
						childLocalPos.z = childPos.z;
						SurroundingBlocks[j].transform.localPosition = childLocalPos;
						j = j + 1;
					}
				}
			}
		}
	}
	
	private void _checkAttract()
	{
		for(int i = 0; i < 4; i++)
		{
			// Runs in late update, after every contact and move this frame has filled the deferred
			// slots.
			if(m_attractDeferred[i] != null)
			{
				BtmBlockBase block = m_attractDeferred[i];
				_realAttract(block);
				m_attractDeferred[i] = null;
			}
		}
	}

	private int _slotDirId(ActorBase _actor)
	{
		// Offsets are clamped to -1..1, so a block two cells away uses the same slot as one right
		// beside the collector.
		int i = Mathf.Clamp(_actor.GlobalCoID - m_globalCellID.x, -1, 1);
		int j = Mathf.Clamp(_actor.GlobalLiID - m_globalCellID.y, -1, 1);
		return ActorBase.DirIdFromDirxDiry(i, j);
	}

	private void _realAttract(BtmBlockBase _block)
	{
		BtmBlockGroup bg = _block.Group;

		// Nothing changes if the block refuses to be attracted; it still leaves the deferred slot,
		// since _checkAttract clears it.
		if(_block.DirectAttrack(this))
		{
			Manager.feedback.play(FeedbackBank.block.canonStartAttract, getScreen(), position, this);
			(this as IAttractor).SetAttractionSource(_block.x, _block.y);

			int slot = -1;
			for(int i = 0; i < 4; i++)
			{
				if(m_attractDeferred[i] == _block)
				{
					slot = i;
					break;
				}
			}
			// The block must still sit in a deferred slot; otherwise it is not tracked as
			// attracting.
			if(slot < 0)
				return;
			
			m_attractingBlock[slot] = _block;
			m_attractDeferred[slot] = null;

			if(bg != null)
			{
				// A falling group is forced into shaking once one of its blocks is attracted.
				if(bg.SyncedState == BtmBlockBase.eBlockState.BS_Falling)
				{
					bg.ForceMoveState(null, BtmBlockBase.eBlockState.BS_Shaking);
				}
			}
		}
	}

	private void _attract(BtmBlockBase _block)
	{
		if(m_level.IsInEditMode())
			return;

		// A later block from the same direction replaces one queued earlier in the frame.
		m_attractDeferred[_slotDirId(_block)] = _block;
	}

	public override bool HandleEnter(ActorBase _actor)
	{
		BtmBlockBase block = _actor as BtmBlockBase;
		if(block != null)
		{
			// Every block that enters is reported as handled, even when _consume ignores it
			// because the target is already reached.
			_consume(block);
			return true;
		}
		return false;
	}

	public class FrameArchiveCollector : BtmBlockBase.FrameArchive
	{
		public int m_numBlockvalidGet;
		public BtmBlockBase[] m_attractDeferred = new BtmBlockBase[4] {null, null,null,null};
		public BtmBlockBase[] m_attractingBlock = new BtmBlockBase[4] {null, null,null,null};
		
		/// <summary>
		/// The manual size counts one int plus 8 references, e.g. 4 + 8*4 + 8*4 = 68 bytes with
		/// 8-byte pointers.
		/// </summary>
		public static int sizeOfFrameArchiveManual {
			get {
				return
					  sizeof(int) //m_numBlockvalidGet
					+ System.IntPtr.Size * 4 //m_attractDeferred
					+ System.IntPtr.Size * 4 //m_attractingBlock
					;
			}
		}
	}

	
	override public bool useArchive {
		get {
			// AlwaysStatic collectors keep no per-frame archive.
			return !AlwaysStatic;
		}
	}

	override public System.Type archiveType {
		get {
			return typeof(BtmBlockCollector.FrameArchiveCollector);
		}
	}

	override public int sizeOf {
		get {
			return
				BtmBlockCollector.FrameArchiveCollector.sizeOfFrameArchiveManual
				+  BtmBlockBase.FrameArchive.sizeOf
				;
		}
	}

	// BtmBlockCollector data
	override public object Save()
	{
		// Returns no frame while the collector is in the inventory.
		if(isInInventory) return null;

		BtmBlockCollector.FrameArchiveCollector frame = new BtmBlockCollector.FrameArchiveCollector();
		
		SaveCommon(frame);
		
		frame.m_numBlockvalidGet = m_numBlockvalidGet;

		// Copies into the frame's own arrays, so later changes to the live slots leave the saved
		// frame as it was.
		System.Array.Copy(m_attractDeferred, frame.m_attractDeferred, 4);
		System.Array.Copy(m_attractingBlock, frame.m_attractingBlock, 4);
		
		return frame;
	}
	override public void Load(object _frame)
	{
		base.Load(_frame);
		
		BtmBlockCollector.FrameArchiveCollector frame = (BtmBlockCollector.FrameArchiveCollector)_frame;
		
		System.Array.Copy(frame.m_attractDeferred, m_attractDeferred, 4);
		System.Array.Copy(frame.m_attractingBlock, m_attractingBlock, 4);

		m_numBlockvalidGet = frame.m_numBlockvalidGet;
		// The digit is refreshed because the restored count may differ from the shown one.
		_updateText();
	}

	public class WaitedMaterialFilter : AttributeFilter
	{
		public override bool DisplayEnum(object obj, int enumValue)
		{
			eMaterial material = (eMaterial)enumValue;

			// Hides these materials from the WaitedMaterial choice in the editor; every other
			// material is offered.
			switch(material)
			{
				case eMaterial.Neutral:
				case eMaterial.Ground:
				case eMaterial.Canon:
				case eMaterial.Void:
				case eMaterial.VoidMecanic:
				case eMaterial.VoidWater:
				case eMaterial.VoidSlime:
				case eMaterial.VoidGlitch:
				case eMaterial.Fence:
				case eMaterial.SlimeFire:
				case eMaterial.SlimeElec:
				case eMaterial.Memory:
				case eMaterial.BigMama:
				case eMaterial.Key:
				case eMaterial.Collector:
				case eMaterial.Ghost:
				case eMaterial.Psychobot: 
					return false;
			}
			return true;
		}
	}
}
