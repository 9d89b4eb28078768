/*
 * Door block that grows a chain of door items outward from itself, one grid cell at a time along
 * its device direction, while Activated, and pulls the chain back in when not. Spawned items sit
 * on a stack whose top is the tip farthest from the door. Removed items are hidden and pooled for
 * reuse. In play mode each late update calls _handleExpand, which uses one shared timer to add or
 * remove one item per OpeningSpeed or ClosingSpeed interval. A player in the way is pushed by a
 * shield impulse and the tip shakes. Save stores only the chain length, the timer and the shock
 * flag; Load rebuilds the chain after PreLoad has cut it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BtmBlockDoorBase : OrientedBlockWithSwitchElectricBase, IPsychobotShockListerner
{
	/////////
	// DATAS
	[SerializeField, HideInInspector] public float m_openingSpeed    = 0.1f; // time to expand
	/// <summary>
	/// Seconds between two item removals while closing; zero or less makes _unexpand cut the whole
	/// chain at once.
	/// </summary>
	[SerializeField, HideInInspector] public float m_closingSpeed    = 0.1f; // time to close

	/// <summary>
	/// Palette slot passed to BtmFactory.CreateActor, used only when the pool of unspawned items is
	/// empty.
	/// </summary>
	public BtmBlockPalette.PaletteSlot m_spawnItemModelID = BtmBlockPalette.PaletteSlot.DoorItem;
	public tk2dSprite PsyShock;
	[SerializeField, HideInInspector] public bool m_bTriggerOnShock  = false;


	/// <summary>
	/// Holds the SwitchID saved when the shock trigger is switched off, and is written back to
	/// SwitchID when it is switched on again.
	/// </summary>
	public BtmBlockSwitch.SwitchIconID oldID;
	
	/////////
	// FIELDS
	protected BtmLayer.eBtmLayerType   m_layerCollide;
	protected BtmLayer.eBtmLayerType   m_layerSpawn;

	/// <summary>
	/// Shared by opening and closing; _onActivatedChanged resets it to 0, so each direction change
	/// starts a full interval.
	/// </summary>
	protected float					   m_timeCounter;
	/// <summary>
	/// ItemID of each item equals its depth in this stack (0 = next to the door), which CutLinkAt
	/// relies on to find the item to cut.
	/// </summary>
	protected Stack<BtmBlockDoorItem> m_spawnedItems   = new Stack<BtmBlockDoorItem>(10);
	protected Stack<BtmBlockDoorItem> m_unspawnedItems = new Stack<BtmBlockDoorItem>(10);
	/// <summary>
	/// Set once a shock has toggled the door; further shocks are then ignored, and it is saved and
	/// restored with the frame.
	/// </summary>
	protected bool					   m_bShockTriggered = false;
	protected BtmBlockBase			   m_shakingItem = null;
	/// <summary>
	/// Set by spawnItem during one _expands pass when a player or a non-static block stops the
	/// chain.
	/// </summary>
	private bool					   bShakeItem = false;
	private BtmLevelScreen screen;

	/// <summary>
	/// Indexed by (int)m_direction in _positionnateDetails, so the direction value must stay below
	/// the array length.
	/// </summary>
	protected static Vector3[]		   LedsLocalPositions =
	{
		new Vector3(-0.005174682f, 0.001645863f, 0.0f),
		new Vector3(0.340005f, -0.3833055f, 0.0f),
		new Vector3(-0.02271593f, -0.3644138f, 0.0f),
		new Vector3(0.3626751f, -0.02058455f, 0.0f),
		new Vector3(0, 0, 0),
		new Vector3(0, 0, 0),
	};

	protected static Vector3[]		   LedsEurlerAngles =
	{
		new Vector3(0.0f, 0.0f, 0.0f),
		new Vector3(0.0f, 0.0f, 180.0f),
		new Vector3(0.0f, 0.0f, 90.0f),
		new Vector3(0.0f, 0.0f, -90.0f),
		new Vector3(0.0f, 0.0f, 0.0f),
		new Vector3(0.0f, 0.0f, 0.0f),
	};

	/////////
	// STRUCT

	public class FrameArchiveDoorBase : OrientedBlockWithSwitchElectricBase.FrameArchive
	{
		/// <summary>
		/// Load spawns this many items again, stepping out from the door cell.
		/// </summary>
		public int m_spawnedItemsCount;
		public float m_timeCounter;
		public bool m_bShockTriggered;

		public static int sizeOfDoorBase { get { return 9; } }
	}

	/////////
	// METHODS
	#region IPsychobotShockListerner Members

	void IPsychobotShockListerner.OnShock(Psychobot _psy)
	{
		if (!TriggerShock)
			return;
		if (m_bShockTriggered)
			return;
		if (screen == null)
			screen = m_level.GetScreenAtSafe(x, y);
		// Reacts only when the Psychobot is on the same screen as the door; the screen is looked
		// up once and cached.
		if (screen.Contains(_psy.x, _psy.y))
		{
			// Toggles only while Activated still equals StartClosed, that is while the door is in
			// its start state; e.g. StartClosed true and Activated true gives Activated false.
			if (StartClosed && Activated ||
				!StartClosed && !Activated)
			{
				m_bShockTriggered = true;
				Activated = !Activated;
			}
		}
	}

	#endregion IPsychobotShockListerner Members


	public override bool ShouldDisplaySwitchID() 
	{
		// Shock-triggered doors show the PsyShock sprite instead of a switch id.
		if (TriggerShock)
			return false;

		return base.ShouldDisplaySwitchID();
	}

	[BtmEditorData("TriggerShock", "Trigger when Psychobot touched")]
	public bool TriggerShock
	{
		get { return m_bTriggerOnShock; }
		set
		{
			// Runs the change handler only on a real change, so SwitchID and oldID are not swapped
			// twice.
			if (m_bTriggerOnShock != value)
			{
				m_bTriggerOnShock = value;
				_onTriggerShockChanged();
			}
		}
	}

	protected void _onTriggerShockChanged()
	{
		PsyShock.gameObject.SetActive(m_bTriggerOnShock);
		m_switchIcon.gameObject.SetActive(!m_bTriggerOnShock);
		if (!m_bTriggerOnShock)
		{
			oldID = SwitchID;
			SwitchID = BtmBlockSwitch.SwitchIconID.Square;
		}
		else
		{
			SwitchID = oldID;
		}
	}

	[BtmEditorData("OSpeed", "Speed opening", "StartClosed", (System.Type)null, 1)]
	public float OpeningSpeed
	{
		get { return m_openingSpeed; }
		set { m_openingSpeed = value; }
	}

	[BtmEditorData("CSpeed", "Speed closing", "StartClosed", (System.Type)null, 2)]
	public float ClosingSpeed
	{
		get { return m_closingSpeed; }
		set { m_closingSpeed = value; }
	}


	public override void Init()
	{
		base.Init();

		// Editor preview updates are registered only in edit mode.
		if (m_level != null && m_level.IsInEditMode())
			m_level.RegisterEditorUpdate(this);
	}

	public override void Start()
	{
		// Layer fields are set before base.Start; subclasses can override _initBehaviourVariables
		// to pick other layers.
		_initBehaviourVariables();
		base.Start();

		if (m_level != null && !m_level.IsInEditMode())
		{
			if (TriggerShock)
				m_level.RegisterObserver((IPsychobotShockListerner)this);
				
			// Block highlighting is discarded only for this instant build of the chain and
			// restored right after.
			BtmBlockGroup.DiscardBlockHilight = true;
			_handleExpand(true);
			BtmBlockGroup.DiscardBlockHilight = false;
		}

		_positionnateDetails();
	}

	protected override bool needTacLateUpdate()
	{
		return true;
	}
	protected override void TacLateUpdate()
	{
		_update();
	}

	protected void _update()
	{
		// The chain moves only while game time runs (frozenDeltaTime above 0) and outside the
		// editor.
		if (BtmTime.frozenDeltaTime > 0 && m_level != null && !m_level.IsInEditMode())
			_handleExpand(false);
	}

	public override void EditorUpdate()
	{
		// Editor preview: shows the full chain when the door starts closed or has no switch,
		// otherwise removes every item.
		if (StartClosed || SwitchID == BtmBlockSwitch.SwitchIconID.None)
			_expands(true);
		else
			CutLinkAt(0, true);
	}

	protected void _handleExpand(bool _bInstant)
	{
		if (Activated)
		{
			_expands(_bInstant);
			_updateShakingItem();
		}
		else
			_unexpand();
	}

	protected void _setShakingItem(BtmBlockBase _block)
	{
		// Keeping the same block skips resetting its offset; a replaced block gets
		// ReinitShakeOffset so it returns to rest.
		if (m_shakingItem == _block)
			return;
		if (m_shakingItem != null)
			m_shakingItem.ReinitShakeOffset();
		m_shakingItem = _block;
	}

	protected void _updateShakingItem()
	{
		if (m_shakingItem != null)
		{
			// Sine wave over time; DoorItemShakeAlongDir shakes along the device direction,
			// otherwise the x and y factors are swapped so it shakes across it.
			float fShakeOffset = Mathf.Sin(Time.time * BtmGameplayTable.Current.DoorItemShakeSpeed) * BtmGameplayTable.Current.DoorItemShakeAmplitude;

			if (BtmGameplayTable.Current.DoorItemShakeAlongDir)
				m_shakingItem.SetShakeOffset(DeviceDirX * fShakeOffset, DeviceDirY * fShakeOffset);
			else
				m_shakingItem.SetShakeOffset(DeviceDirY * fShakeOffset, DeviceDirX * fShakeOffset);
			
		}
	}

	protected void _positionnateDetails()
	{
		Vector3 vRotation = LedsEurlerAngles[(int)m_direction];
		Vector3 vPosition = LedsLocalPositions[(int)m_direction];
		// Keeps the sprite's own depth and takes only x and y from the table.
		vPosition.z = m_linksCentralSprite.transform.localPosition.z;

		m_linksCentralSprite.transform.localPosition   = vPosition;
		m_linksCentralSprite.transform.localEulerAngles = vRotation;

		// Puts the PsyShock sprite where the switch icon sits.
		if (m_bTriggerOnShock && m_switchIcon != null)
			PsyShock.gameObject.transform.localPosition = m_switchIcon.transform.localPosition;
	}


	protected virtual void _initBehaviourVariables()
	{
		m_layerCollide = BtmLayer.eBtmLayerType.BLT_Physics;
		m_layerSpawn   = BtmLayer.eBtmLayerType.BLT_Physics;
	}

	/// <summary>
	/// Timed mode example: OpeningSpeed 0.1 and frames of 0.06 s give counter 0.06 (return), then
	/// 0.12, which leaves 0.02 and spawns one item. Each pass continues from the tip's cell and
	/// direction, and stops at the first blocked cell or after that one spawn.
	/// </summary>
	protected void _expands(bool _bForceInstantExpands)
	{
		int		  iSpawnsLeft      = 0;

		if (!_bForceInstantExpands && OpeningSpeed > 0)
		{
			m_timeCounter += BtmTime.frozenDeltaTime;
			if (m_timeCounter >= OpeningSpeed)
			{
				m_timeCounter -= OpeningSpeed;
				iSpawnsLeft = 1;
			}
			else
				return;
		}

		int dirx, diry;

		_getDir(out dirx, out diry);

		int idLi, idCo;

		_getID(out idLi, out idCo);

		// Cleared each pass; spawnItem sets it again if something still blocks the chain.
		bShakeItem = false;

		while (true)
		{
			idLi += diry;
			idCo += dirx;

			BtmBlockDoorItem item = spawnItem(idLi, idCo, dirx, diry);

			if (!item)
				break;

			// The open sound plays only for gradual openings, not instant builds.
			if (!_bForceInstantExpands)
				Manager.feedback.play(FeedbackBank.block.doorOpen, item.getScreen(), item.transform.position, this);

			if (iSpawnsLeft > 0)
			{
				iSpawnsLeft--;
				if (iSpawnsLeft == 0)
					break;
			}
		}

		// The shaking item is the current tip, or the door itself when no item is out.
		if (bShakeItem)
		{
			BtmBlockBase refBlock;

			if (m_spawnedItems.Count > 0)
				refBlock = m_spawnedItems.Peek();
			else
				refBlock = this;

			_setShakingItem(refBlock);
		}
		else
			_setShakingItem(null);
	}

	BtmBlockBase slideDestroyOrigin()
	{
		if (m_spawnedItems.Count > 0)
			return m_spawnedItems.Peek();
		else
			return this;
	}

	/// <summary>
	/// Checks in order: a player (push and stop), a missing screen, a block on the collide layer
	/// that cannot be slide-destroyed, or a moving neighbour overlapping the cell; any of these
	/// returns null. log is true only from Load, where each failure raises an assertion.
	/// </summary>
	private BtmBlockDoorItem spawnItem(int idLi, int idCo, int dirx, int diry, bool log = false)
	{
		if (m_level.IsPlayerAt(idLi, idCo))
		{
			DebugExt.AssertError(!log, "can't spawn door item: player present");
			bShakeItem = true;

			Psychobot player = m_level.GetPlayerAt(idLi, idCo);
			if (m_spawnedItems.Count > 0)
				player.Shield.Impulse(m_spawnedItems.Peek());
			else
				player.Shield.Impulse(this);
			return null;
		}

		BtmLevelScreen screen = m_level.GetScreenAtSafe(idLi, idCo);

		if (screen == null)
		{
			DebugExt.AssertError(!log, "can't spawn door item: no screen");
			return null;
		}

		BtmBlockBase block;
		block = m_level.GetActorAt(m_layerCollide, idLi, idCo) as BtmBlockBase;
		if (block)
		{
			DebugExt.AssertError(!log, "can't spawn door item: block present");
			// When SlideDestroy succeeds the cell is treated as free and spawning goes on.
			if (!block.SlideDestroy(slideDestroyOrigin()))
			{
				bShakeItem = !block.IsConsideredAsStatic();
				return null;
			}
		}

		// Neighbour[n, 1] offsets the row and Neighbour[n, 0] the column; a neighbour that is not
		// standing and overlaps the target cell blocks the spawn.
		for (int n = 0; n < 4; ++n)
		{
			block = m_level.GetActorAt(m_layerCollide, idLi + ActorBase.Neighbour[n, 1], idCo + ActorBase.Neighbour[n, 0]) as BtmBlockBase;
			if (block != null && 
				!block.Standing &&
				block.Overlap(idLi, idCo, true))
			{
				bShakeItem = !block.IsConsideredAsStatic();
				return null;
			}
		}

		float	fPosX;
		float	fPosY;
		BtmGridUtil.SnapToGrid(idLi, idCo, out fPosX, out fPosY);

		BtmBlockDoorItem item;
		// Pooled items are reused and only moved to the new cell; new ones are created on the
		// spawn layer of the target's screen.
		if (m_unspawnedItems.Count > 0)
		{
			item = m_unspawnedItems.Pop();
			item.x = fPosX;
			item.y = fPosY;
		}
		else
		{
			int iBlockModelId = (int)m_spawnItemModelID;

			ActorBase actorRef;
			actorRef = BtmFactory.CreateActor(iBlockModelId, fPosX, fPosY, m_level, screen.GetLayer(m_layerSpawn));

			item = actorRef as BtmBlockDoorItem;
		}

		item.ForceSyncTransform(false);
		item.Visible = true;
		item.Register();
		item.OnGridAlignMoveCheck(0, 0, true);

		item.PropagateContactBeginMessage(dirx, diry);

		item.BaseOwner = this;
		// ItemID is the count before the push, so it equals the item's depth in the stack.
		item.ItemID = m_spawnedItems.Count;
		item.SetExpandDir(dirx, diry);

		// force no stick because doors handle stick themselves
		item.StickN = false;
		item.StickS = false;
		item.StickE = false;
		item.StickW = false;

		m_spawnedItems.Push(item);
		return item;
	}

	/// <summary>
	/// With ClosingSpeed set, each interval removes only the tip (index Count-1) with a close
	/// sound; shaking is cleared on every call.
	/// </summary>
	protected void _unexpand()
	{
		if (m_spawnedItems.Count > 0)
		{
			if (ClosingSpeed > 0)
			{
				m_timeCounter += BtmTime.frozenDeltaTime;
				if (m_timeCounter >= ClosingSpeed)
				{
					m_timeCounter -= ClosingSpeed;
					BtmBlockDoorItem doorItem = m_spawnedItems.Peek();
					Manager.feedback.play(FeedbackBank.block.doorClose, doorItem.getScreen(), doorItem.transform.position, doorItem);
					CutLinkAt(m_spawnedItems.Count-1, true);
				}
			}
			else
				CutLinkAt(0, true);
		}

		_setShakingItem(null);
	}

	/// <summary>
	/// _index counts from the door; ToArray lists the tip first, so element Count-1-_index is the
	/// item with ItemID _index. E.g. Count 3 and _index 0 picks the item next to the door and cuts
	/// the whole chain; an index past the end does nothing.
	/// </summary>
	protected void CutLinkAt(int _index, bool _included)
	{
		if (m_spawnedItems.Count > _index)
			CutLinkAt(m_spawnedItems.ToArray()[m_spawnedItems.Count - 1 - _index], _included);
	}
	

	/// <summary>
	/// Gives the cell of the tip, or of the door when the chain is empty; callers step one cell
	/// further from it.
	/// </summary>
	protected void _getID(out int _idLi, out int _idCo)
	{
		if (m_spawnedItems.Count > 0)
		{
			BtmBlockDoorItem lastBlock = m_spawnedItems.Peek();

			_idLi = lastBlock.GlobalLiID;
			_idCo = lastBlock.GlobalCoID;
		}
		else
		{
			_idLi = this.GlobalLiID;
			_idCo = this.GlobalCoID;
		}
	}

	protected void _getDir(out int _dirx, out int _diry)
	{
		if (m_spawnedItems.Count > 0)
		{
			BtmBlockDoorItem lastBlock = m_spawnedItems.Peek();

			_dirx = lastBlock.ExpandDirX;
			_diry = lastBlock.ExpandDirY;
		}
		else
		{
			_dirx = this.DeviceDirX;
			_diry = this.DeviceDirY;
		}
	}

	/// <summary>
	/// Drops _item and everything beyond it, then runs one non-instant step, which may start
	/// growing the chain again.
	/// </summary>
	public void RecomputeFrom(BtmBlockDoorItem _item)
	{
		CutLinkAt(_item, true);
		_handleExpand(false);
	}

	/// <summary>
	/// With _included true, pops until Count equals the item's ID; e.g. ItemID 1 with Count 4 pops
	/// three items and leaves only item 0.
	/// </summary>
	public void CutLinkAt(BtmBlockDoorItem _item, bool _included)
	{
		int iID = _item.ItemID;
		if (!_included)
			--iID;

		if (iID >= 0)
		{
			while (m_spawnedItems.Count > iID)
			{
				BtmBlockDoorItem poppedItem = m_spawnedItems.Pop();

				// Each popped item leaves the level grid and its groups, ends its contacts, is
				// hidden and goes back to the pool.
				poppedItem.Unregister();
				poppedItem.RemoveFromAnyGroup();
				poppedItem.PropagateContactEndMessage(poppedItem.LayerID);
				poppedItem.Visible = false;

				m_unspawnedItems.Push(poppedItem);
			}
		}
	}

	/// <summary>
	/// While the level is not active the chain jumps straight to full length or to empty.
	/// </summary>
	protected override void OnNotifyWhileLevelNotActivated()
	{
		if (Activated)
			_expands(true);
		else
			CutLinkAt(0, true);
	}
	
	protected override void OnDestroy()
	{
		// Both pooled and spawned items are destroyed with the door.
		_destroyStack(ref m_unspawnedItems);
		_destroyStack(ref m_spawnedItems);

		base.OnDestroy();
	}

	protected void _destroyStack(ref Stack<BtmBlockDoorItem> _stack)
	{
		while (_stack.Count > 0)
		{
			ActorBase item = _stack.Pop();
			// Unity's null check skips items that were already destroyed.
			if (item)
				item.DestroyImmediate();
		}
	}

	protected override void _onDirectionChanged()
	{
		base._onDirectionChanged();

		_positionnateDetails();

		// In edit mode a direction change clears the chain; EditorUpdate builds it again in the
		// new direction.
		if (m_level != null && m_level.IsInEditMode())
			CutLinkAt(0, true);
	}

	protected override void _onActivatedChanged()
	{
		base._onActivatedChanged();

		m_linksCentralSprite.Visible = true;
		m_timeCounter = 0;
	}

	protected override bool _needAutoActivate()
	{
		bool bNeedAutoActivate = base._needAutoActivate();

		// A shock-triggered door whose StartClosed is false is not auto-activated; the shock
		// handler sets Activated.
		if (bNeedAutoActivate && TriggerShock && !StartClosed)
			return false;

		return bNeedAutoActivate;
	}


	///////////////
	// ARCHIVE
	public override bool			   useArchive		{ get { return true; } }
	public override System.Type		   archiveType		{ get { return typeof(FrameArchive); } }
	public override int				   sizeOf			{ get { return FrameArchive.sizeOf; } }

	/// <summary>
	/// Items themselves are not saved; only their count is, and Load spawns them again.
	/// </summary>
	public override object Save()
	{
		FrameArchiveDoorBase	arch;

		arch = new FrameArchiveDoorBase();
		arch.m_spawnedItemsCount = m_spawnedItems.Count;
		arch.m_timeCounter		 = m_timeCounter;
		arch.m_bShockTriggered	 = m_bShockTriggered;

		return arch;
	}
	
	
	public override void PreLoad()
	{
		base.PreLoad();

		// Empties the chain so Load can rebuild it from the door cell.
		CutLinkAt(0, true);
	}
	
	public override void Load(object _frame)
	{
		FrameArchiveDoorBase	arch = (FrameArchiveDoorBase)_frame;

		base.Load(arch);

		int dirx, diry;

		_getDir(out dirx, out diry);

		int idLi, idCo;

		_getID(out idLi, out idCo);

		for (int n = 0; n < arch.m_spawnedItemsCount; n++)
		{
			idLi += diry;
			idCo += dirx;

			spawnItem(idLi, idCo, dirx, diry, true);
		}

		// If the saved shock state differs, Activated is flipped once to match it.
		if (TriggerShock && m_bShockTriggered != arch.m_bShockTriggered)
		{
			m_bShockTriggered = arch.m_bShockTriggered;
			Activated = !Activated;
		}
		m_timeCounter = arch.m_timeCounter;
	}
}
