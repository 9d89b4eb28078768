/*
 * HUD item that draws the inventory as a background bar holding a dock bar of slots, centred along
 * the bottom of the HUD. Controller must be set before actors are added or queried, because slot
 * counts and fullness come from it. AddActor, RemoveActor and ReposionnateActors copy the
 * slots-in-use count into the dock, then resize the bar and update its visibility. Memory and key
 * blocks are laid out separately along the top. UpdateManaged advances the dock and refits the bar
 * each time it is called, and OnBorderAdjusted re-centres the bar.
 */
using UnityEngine;

public class BtmHudAlimentaryStack : BtmHudItem {
	
	/// <summary>
	/// The base constructor has already registered this item with the HUD and parented its root
	/// under the HUD root; that parent is changed below.
	/// </summary>
	public BtmHudAlimentaryStack(BtmHud _hud, int _numSlot) : base("AlimentaryStack", _hud, null)
	{
		m_slotNum = _numSlot;
		m_slotSize = 1.0f;
		
		// inventory root (can be scaled)
		inventoryRoot 			= new GameObject("InventoryRoot");
		inventoryRoot.transform.parent = _hud.RootTR;
		inventoryRoot.layer = _hud.Root.layer;
		
		// background bar
		GameObject bgBarPrefab = _hud.Main.GameplayTable.m_decorationPalette.GetItem(10);
		// Instantiate returns a plain Object, so the clone is cast to GameObject before its
		// InventoryBar component is taken.
		m_backgroundBar = ((GameObject)GameObject.Instantiate(bgBarPrefab)).GetComponent<InventoryBar>();
		m_backgroundBar.transform.parent = inventoryRoot.transform;
		
		// dockbar
		m_dockBar = GameObject.Instantiate(BtmMain.Instance.MainCamera.m_PrefabDockBar) as DockBar;
		m_dockBar.NumSlot = m_slotNum;
		m_dockBar.NumSlotInUse = 0;
			
		// positionnate
		_positionnateBackground(0.5f, 0.0f);
	
		// finalize hierarchy
		RootTR.parent = m_backgroundBar.transform;
		m_backgroundBar.Init();
		
		m_rootTR.localPosition = Vector3.zero;
		
		m_dockBar.transform.parent = m_backgroundBar.transform;
		m_dockBar.transform.localPosition = Vector3.zero;
		
		m_backgroundBar.DockBar	= m_dockBar;
		m_backgroundBar.Hud = this;
	}

	public BtmAlimentaryStack Controller{ get; set; }
	public DockBar			Dock			{ get { return m_dockBar;} }
	public InventoryBar		InventoryBar 	{ get { return m_backgroundBar; } }
	public int			 	SlotNum			{ get { return m_slotNum; } }

	public bool IsPointOverSlot(int _slotId, float _screenx, float _screeny)
	{
		ActorBase actor = Controller.InventoryActors[_slotId];
		
		if (actor != null)
		{
			// The hit box is the actor's collider size scaled by its sx and sy, tested around its
			// visual transform.
			if( m_hud.IsScreenPointOverlap(_screenx, _screeny, actor.VisualBase, 
		                              actor.m_collider.Size.x*actor.sx, actor.m_collider.Size.y*actor.sy))
			{
				return true;
			}
		}
		
		return false;
	}

	protected void _positionnateBackground(float _screenPercX, float _screenPercY)
	{
		m_hudCenter 	= Vector3.zero;
		m_hudCenter.z 	= BackgroundDepth;
		
		float hudWidth 		= m_hud.Width;
		float hudHeight		= m_hud.Height;
		
		float deltaRotation = 0;
		
		// horizontal
		{
			// Worked example with the constructor's (0.5, 0), a HUD 16 wide and 10 high, and slot
			// size 1: x = 8 - 8 = 0 and y = 0 - 5 + 0.5 = -4.5, so the bar sits half a slot above
			// the bottom edge at z 2.9.
			m_hudCenter.x = (_screenPercX*hudWidth);
			m_hudCenter.y = (_screenPercY*hudHeight);
			
			// put box at (0,0)
			m_hudCenter.x -= hudWidth*0.5f;
			m_hudCenter.y -= hudHeight*0.5f;
			
			// move it to the bottom
			m_hudCenter.y += m_slotSize*0.5f;
			
			deltaRotation = 0;
		}
		
		inventoryRoot.transform.localEulerAngles = new Vector3(0,0,deltaRotation);
		inventoryRoot.transform.localPosition = m_hudCenter;
		
		Vector3 itemCenter = m_hudCenter;
		// The dock is set half a slot lower than the bar's centre, at the HUD's bottom edge (y =
		// -5 in the example above).
		itemCenter.y -= m_slotSize*0.5f;
		m_dockBar.transform.localPosition = itemCenter;
	}
	
	public void	AddActor(ActorBase _actorBase, bool _bUseHudAsRoot = false)
	{
		// The count is refreshed before the early return below, so the dock matches the controller
		// even when a memory or key actor is added.
		m_dockBar.NumSlotInUse= Controller.InventoryActorsNum;

		_actorBase.transform.parent = _bUseHudAsRoot ? m_hud.RootTR : m_rootTR;
    	// Layer 8 is the same value as the HUD layer constant in BtmHudItem.
    	_actorBase.transform.gameObject.setLayerRecursively( 8 );
		
		if (_actorBase.Material == eMaterial.Memory || _actorBase.Material == eMaterial.Key)
		{
			// do not place it in the inventory
			return;
		}

	    // With no level, or with the level in edit mode, the second MakeAppear argument is true;
	    // the same condition also skips the blink in _checkUpdateBlinks.
	    bool bMakeAppear = BtmMain.Instance.Level == null || BtmMain.Instance.Level.IsInEditMode();
	    m_dockBar.MakeAppear(Controller.FindActor(_actorBase, false), bMakeAppear );
		_resizeBackgroundBar();
		_updateBackgroundBarVisibility();
		
		_checkUpdateBlinks();
		
	}
	
	/// <summary>
	///  To call before actually rejecting the actor
	/// </summary>
	public void PrepareReject()
	{
		// The slot comes from the controller's current selection, so this must run while the
		// controller still reports the slot that is being rejected.
		m_dockBar.MakeDisAppear(Controller.SelectedActorSlot(), false);
	}
	
	/// <summary>
	/// Should be called after reject done
	/// </summary>
	public void RejectDone()
	{
		m_dockBar.RestoreScaleFactor();
	}
	
	public void RemoveActor(ActorBase _actorBase)
	{
		m_dockBar.NumSlotInUse = Controller.InventoryActorsNum;
		
    	// The layer goes back to 0, but the actor's parent is left unchanged.
    	_actorBase.transform.gameObject.setLayerRecursively( 0 );
		
		_resizeBackgroundBar();
		_updateBackgroundBarVisibility();
	}
	
	public void ReposionnateActors(ActorBase[] _inventory, int _len)
	{
		m_dockBar.NumSlotInUse = _len;
		
		Vector3 originPos = m_hudCenter;
		
		float delta = 0.0f;
		if (m_slotNum % 2 == 0)
		{
			delta = m_slotSize * 0.5f;
		}
		
		int effectiveLen = m_slotNum;
		if( m_bCenterHud )
		{
			effectiveLen = _len;
		}
    	
		originPos.x -= (m_slotSize*(float)effectiveLen*0.5f);
		originPos.x += delta;
		
		// Each actor gets a depth 0.001 greater than the one before, starting at -0.30, so three
		// actors get -0.300, -0.299 and -0.298. _inventory must hold at least _len non-null
		// actors.
		float currentDepth = ItemDepth;
		float deltaz = 0.001f;
		
    	for(int i=0;i<_len;++i)
    	{
        	m_dockBar.PositionnateActor(i, _inventory[i], currentDepth);
        	
			// make actors visible (after positionned)
    		_inventory[i].Visible = true;
			
        	currentDepth += deltaz;
    	}
	}
    
	public void RepositionnateMemoryBlocks(BtmBlockMemory[] _memoryBlocks)
	{
		float hudHeight = m_hud.Height;
		
		// Blocks sit at 45% of half the HUD height above centre; with a height of 10 this gives y
		// = 2.25, and the horizontal step decX is 0.9.
		float hudTop = 0.9f*hudHeight*0.5f;
		
		float decX = hudHeight*0.09f;
		float startX = -decX;
		// x starts one step left of centre and still advances for empty entries, so each index
		// keeps a fixed place: -0.9, 0, 0.9 for a height of 10.
		for (int i = 0; i < _memoryBlocks.Length; ++i)
		{
			BtmBlockMemory block = _memoryBlocks[i];
			
			if (block != null)
			{
				block.x =  startX;
				block.y =  hudTop;
				block.z =  0.5f;
				
				block.sx = 0.5f;
				block.sy = 0.5f;
				
				block.ForceSyncTransform(false);
			}
			
			startX += decX;
		}
	}

	public void RepositionnateKeyBlock(BtmBlockKey _keyBlock)
	{
		float hudHeight = m_hud.Height;
		
		float hudTop = 0.9f*hudHeight*0.5f;
		
		BtmBlockKey block = _keyBlock;
		if (block != null)
		{
			// The key block sits at centre x on the same top row, at half scale like the memory
			// blocks.
			block.x =  0.0f;
			block.y =  hudTop;
			block.z =  0.5f;
			
			block.sx = 0.5f;
			block.sy = 0.5f;
			
			block.ForceSyncTransform(false);
		}
	}
  
    public void UpdateVisibility(bool _bInstant = false)
    {
        _updateBackgroundBarVisibility(_bInstant);
    }
    
	public void InventoryNoGrabBlink()
	{
		if (BtmMain.Instance.Level.IsInEditMode())
			return;
		
		m_backgroundBar.Blink(InventoryBar.BlinkType.FullShake);
	}
	
	private void _checkUpdateBlinks()
	{
		// Blinks are skipped when there is no level or in edit mode; otherwise a full controller
		// gives the Full blink and any other state gives the Added blink.
		if (BtmMain.Instance.Level == null || BtmMain.Instance.Level.IsInEditMode())
			return;

		if (Controller.IsFull())
		{
			m_backgroundBar.Blink(InventoryBar.BlinkType.Full);
		}
		else
		{
			m_backgroundBar.Blink(InventoryBar.BlinkType.Added);
		}
    }

	protected void _resizeBackgroundBar()
	{
		float width = m_dockBar.GetSlotsWidth();
		float deltaOffset = m_dockBar.GetMagnifierOffset();
		
		// With no slots in use the bar keeps its last width and flag; visibility is handled
		// separately.
		if( m_dockBar.NumSlotInUse > 0 )
		{
			m_backgroundBar.Width = width;
			m_backgroundBar.AdditionnalOffset = deltaOffset;
			
			bool fullFlick = false;
			
			// The Full flag is only raised when a level exists and it is not in edit mode.
			if (BtmMain.Instance.Level != null && !BtmMain.Instance.Level.IsInEditMode())
			{
                fullFlick = m_dockBar.Full;
			}
			
			m_backgroundBar.Full = fullFlick;
		}
	}
	
	protected void _updateBackgroundBarVisibility(bool _bInstant = false)
	{
		bool bVisible = (m_dockBar.NumSlotInUse > 0);
		
		BtmLevel level = BtmMain.Instance.Level;
		// The editor can force the bar hidden even when slots are in use.
		if (level != null && level.editor != null && level.editor.ShouldHideInventory)
		{
			bVisible = false;
		}
		
		if (_bInstant)
		{
			m_backgroundBar.SetVisibilityForced(bVisible);
		}
		else
		{
			m_backgroundBar.Visible = bVisible;
		}
	}
	
	public override void OnBorderAdjusted()
	{
		_positionnateBackground(0.5f, 0.0f);
	}

    public void UpdateManaged()
    {
		// The dock is updated first, so the bar is then sized to the dock's current slot width and
		// magnifier offset.
		Dock.UpdateManaged();
        _resizeBackgroundBar();
    }

	protected const float ItemDepth = -0.30f;
	protected const float BackgroundDepth = 2.9f;
	
	protected DockBar		m_dockBar;
	
	protected GameObject	inventoryRoot;
	protected InventoryBar	m_backgroundBar;
	
	protected int 			m_slotNum;
	
	protected float 		m_slotSize;
	protected Vector3		m_hudCenter;

	protected bool			m_bCenterHud = true;

}
