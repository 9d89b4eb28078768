/*
 * Holds the in-level editing state of a BtmLevel: whether editing is active, the selected block
 * read from the player's inventory, and the controller, minimap and grid set up in OnLevelLoaded.
 * Each frame Update either drives the controller, keyboard shortcuts and per-actor editor updates,
 * or, while inactive in Test or Edit mode, only lets the arrow keys shift screens with the player.
 * Placement runs InstanciateAt then _createActor, which checks that the collider fits the screen,
 * prepares empty screens, clears the target cell through EditorDestroyAt and asks BtmFactory for
 * the actor. OnLevelLoaded must run before Update, because the keyboard checks use the
 * controller's cursor and the minimap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BtmEditor
{
	private bool shouldHideInventory = false;
	
	public bool ShouldHideInventory
	{
		// The inventory is hidden while editing only if the flag is set, or at any time while a
		// community menu shows a page; the setter only stores the flag.
		get { return (Active && shouldHideInventory) || (Manager.communityMenu && Manager.communityMenu.hasPage); }
		set { shouldHideInventory = value; }
	}

	public BtmEditor(BtmLevel _level, bool _bStartActive)
    {
        m_level = _level;

		m_bActive = _bStartActive;
    }

	public BtmEditorController Controller
	{
		get { return m_editorController; }
	}

	public int BlockID
	{
		// With nothing selected the ID is 0, so the factory is then asked for the model of ID 0.
		get { if(EditingInventory.SelectedActor() == null) { return 0; } else { return EditingInventory.SelectedActor().ID; } }
	}

	public BtmLayer.eBtmLayerType EditingLayer
	{
		// Falls back to the physics layer when nothing is selected.
		get { if(EditingInventory.SelectedActor() == null) { return BtmLayer.eBtmLayerType.BLT_Physics; } else { return EditingInventory.SelectedActor().LayerID; } }
	}

	public BtmAlimentaryStack EditingInventory
	{
		get { return m_level.Player.Inventory; }
	}

	public BtmLevel EditingLevel
	{
		get { return m_level; }
	}

	public bool Active
	{
		get { return m_bActive; }
	}

    /// <summary>
    /// Static, so the saved ID is shared by every editor instance and outlives it; it stays -1
    /// until ToggleEdit first leaves edit mode.
    /// </summary>
    static int _SelectedActorIDSave = -1;
    public int SelectedActorIDSave
    {
        get { return _SelectedActorIDSave; }
        internal set { _SelectedActorIDSave = value; }
    }

	/// <summary>
	/// The controller is built first because its cursor reads the inventory, and m_bLoaded is set
	/// only after the controller has loaded, so Destroy and the edit-mode hooks skip it until then.
	/// </summary>
	public void OnLevelLoaded()
	{
		m_editorController = new BtmEditorController(this);

		m_minimap = m_level.Main.MainCamera.m_editorMinimap;
		m_grid = m_level.Main.MainCamera.m_editorGrid;

		m_editorController.OnLevelLoaded();

		m_bLoaded = true;

		m_grid.Show();
	}

    public void Destroy()
    {
		if(m_bLoaded)
		{
			m_editorController.Destroy();
			m_editorController = null;
			m_minimap = null;
			m_grid = null;
		}

		// The update list is cleared even if the level never loaded.
		m_editorUpdateActors.Clear();
    }
	
	public void Update()
	{
		if(m_bActive)
		{
			if(m_bLoaded)
			{
				m_editorController.Update();
			}

			_checkMoveLevelScreen(false);
			_checkCycleBackground();
			_editorUpdate();
		}
		else
		{
			// While inactive, screens can still be shifted with the keyboard, and the player moves
			// with them.
			switch (m_level.Mode)
			{
                case BtmLevel.LevelMode.Test:
				case BtmLevel.LevelMode.Edit:
				_checkMoveLevelScreen(true);
				break;
			}	
		}
	}

	private void _editorUpdate()
	{
		for(int i = 0 ; i < m_editorUpdateActors.Count ; ++i)
		{
			ActorBase a = m_editorUpdateActors[i];
			a.EditorUpdate();
		}
	}

    public ActorBase GetSelectedPrefab()
    {
        ActorBase a = BtmFactory.GetActorModel(BlockID);
        return a;
    }

    public bool IsCurrentActorInstanciableAt(int _li, int _co)
    {
        ActorBase a = BtmFactory.GetActorModel(BlockID);
        return a.IsEditorInstantiatableAt(m_level, EditingLayer, _li, _co);
    }

	/// <summary>
	/// World coordinates become a cell whose y is the global line and x the column. A point inside
	/// the current screen builds there; otherwise the screen at that cell is fetched or created.
	/// Returns null when the model refuses the cell, the collider does not fit, or no other screen
	/// is found.
	/// </summary>
	public ActorBase InstanciateAt(float _x, float _y)
	{
		BtmLevelScreen screen = m_level.CurrentScreen;
		BtmLayer layer = screen.GetLayer(EditingLayer);

		BtmCellID cellID;
		BtmGridUtil.GetCellID(_x, _y, out cellID);
		ActorBase model = BtmFactory.GetActorModel(BlockID);
        if (!model.IsEditorInstantiatableAt(m_level, EditingLayer, cellID.y, cellID.x))
        {
			return null;
		}
		if(screen.Contains(_x, _y))
		{
			return _createActor(screen, BlockID, m_level, layer, _x, _y, cellID.y, cellID.x);
		}
		else
		{
			BtmLevelScreen otherScreen = m_level.GetScreenAtSafeOrCreate(cellID.y, cellID.x);
			if (otherScreen != null && otherScreen != screen)
			{
				return _createActor(otherScreen, BlockID, m_level, layer, _x, _y, cellID.y, cellID.x);
			}
		}

		return null;
	}

	/// <summary>
	/// Builds an actor of the model's ID, then copies the model's parameters onto it before its
	/// OnEditiorInstanciated hook runs.
	/// </summary>
	public ActorBase InstanciateAt(BtmLevelScreen _screen, ActorBase _model,
		                           BtmLevel _level, BtmLayer _layer, float _x, float _y,
		                           int _globalLi, int _globalCo)
	{
		ActorBase created = _createActor(_screen, _model.ID, _level, _layer, _x, _y, _globalLi, _globalCo);
		if (created == null)
		{
			return null;
		}
		ActorBase.CopyParams(_model, created);
		created.OnEditiorInstanciated();
		return created;
	}

	protected ActorBase _createActor(BtmLevelScreen _screen, int _blockID,
	                                      BtmLevel _level, BtmLayer _layer, float _x, float _y,
	                                      int _globalLi, int _globalCo)
	{
		if(!_colliderFeetInScreen(_blockID, _globalLi, _globalCo, _screen))
		{
			return null;
		}

		// The first placement on an empty screen gives it its void and background, clears the flag
		// and centres the camera on it with a time of 0.0f.
		if (_screen.EditorEmpty)
		{
			_screen.CreateVoid();
			_screen.CreateBackgroundIfUnexisting(true);
			_screen.EditorEmpty = false;

			_level.Main.MainCamera.CenterOnScreen(_screen, 0.0f);
		}
		
		// Whatever already sits in this cell on this layer is removed first, so each cell ends up
		// holding only the new actor on that layer.
		EditorDestroyAt(_layer.Type, _globalLi, _globalCo, null);
		ActorBase created = BtmFactory.CreateActor(_blockID, _x, _y, _level, _layer, true);

		return created;
	}

	/// <summary>
	/// Snaps the cell to its grid position and asks whether the model's collider placed there stays
	/// inside the screen. A model without a collider is logged and accepted, so placement still
	/// goes on.
	/// </summary>
	protected bool _colliderFeetInScreen(int _blockID, int _globalLi, int _globalCo, BtmLevelScreen _screen)
	{
		ActorBase model = BtmFactory.GetActorModel(_blockID);
		BtmBoxCollider collider = model.m_collider;
		if(collider == null)
		{
			Debug.LogError("Missing collider on an actor ID " + _blockID);
			return true;
		}

		float x, y;
		BtmGridUtil.SnapToGrid(_globalLi, _globalCo, out x, out y);

		if(_screen.Contains(x, y, collider))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Removes the actor at a cell, unless it is _avoidDestroyOrNil. A dependent Foreground1 actor
	/// on the same cell goes first. Actors that refuse editor destruction get
	/// HandleEditorDestroyDiscard instead.
	/// </summary>
	public void EditorDestroyAt(BtmLayer.eBtmLayerType _layerType, int _globalLi, int _globalCo, ActorBase _avoidDestroyOrNil)
	{
		ActorBase destroyed = m_level.GetActorAt(_layerType, _globalLi, _globalCo);
		bool needExtraCheck = false;
		if (destroyed != null && destroyed != _avoidDestroyOrNil) {
			// Set only when the removed actor is a pipe on a border void cell; after removal the
			// cell is read again.
			needExtraCheck = destroyed.ID == BtmBlockPalette.PipeID && BtmGridUtil.IsBorderVoidAt(destroyed);
			// deleting a physics actor should also delete 1st layer actor on top of it ...
            if (_layerType != BtmLayer.eBtmLayerType.BLT_Foreground1)
            {
                ActorBase foreground = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Foreground1, _globalLi, _globalCo);
				if (foreground != null && foreground.IsEditorDependencyDestroyableAt(destroyed))
				{
					foreground.OnEditiorDestroyed();
					foreground.DestroyEditor();
				}
			}
			if(destroyed.CanBeEditorDestroyed())
			{
				destroyed.OnEditiorDestroyed();
				destroyed.DestroyEditor();
			}
			else
			{
				destroyed.HandleEditorDestroyDiscard();
			}
		}
		if(needExtraCheck)
		{
			ActorBase destroyedAgain = m_level.GetActorAt(_layerType, _globalLi, _globalCo);
			// If a non-pipe actor now holds the cell, it is removed too; the nested call sets the
			// extra check again only if it finds a pipe.
			if(destroyedAgain != null && destroyedAgain.ID != BtmBlockPalette.PipeID)
			{
				EditorDestroyAt(_layerType, _globalLi, _globalCo, _avoidDestroyOrNil);
			}
		}
	}

	/// <summary>
	/// Finds an actor under the point on a screen that contains it, skipping border void cells, and
	/// opens it in the community menu's editor.
	/// </summary>
	public void TweakAt(float _x, float _y)
	{
		BtmCellID screenCellID;
		BtmGridUtil.GetCellID(_x, _y, out screenCellID);

		BtmCellID cellID;
		BtmGridUtil.GetCellID(_x, _y, out cellID);

		ActorBase actor = null;

		BtmLevelScreen screen = m_level.GetScreenAtSafe(screenCellID.y, screenCellID.x);
		if (screen != null && screen.Contains(_x, _y) && BtmGridUtil.IsBorderVoidAt(m_level, cellID.y, cellID.x, false) == false)
		{
			// pick from the current layer (or search in other layers)
			actor = screen.Level.GetActorAt(EditingLayer, cellID.y, cellID.x);
			if (actor == null)
			{
				// Fallback search goes through the other layers in enum order, skipping
				// Background1, and keeps the first actor found.
				foreach (BtmLayer.eBtmLayerType layerTypeSearched in Enum.GetValues(typeof(BtmLayer.eBtmLayerType)))
				{
					if (layerTypeSearched != EditingLayer && layerTypeSearched != BtmLayer.eBtmLayerType.BLT_Background1)
					{
						actor = screen.Level.GetActorAt(layerTypeSearched, cellID.y, cellID.x);
						if (actor != null)
						{
							break;
						}
					}
				}
			}
		}

		if (actor != null)
		{
			// make sure communtiyMenu is not null: i.e level editor doesn't initialize it until we need it
			if (Manager.communityMenu == null)
			{
				Manager.communityMenu = Manager.communityMenuIngame;
			}
					
			Manager.communityMenu.edit(actor);
		}
	}

	/// <summary>
	/// Inside the current screen the actor under the cursor is deleted on its own layer. On another
	/// screen the editing layer is used, and that screen is still checked for auto-deletion when
	/// nothing else applies.
	/// </summary>
	public void DeleteAt(float _x, float _y)
	{
		BtmLevelScreen screen = m_level.CurrentScreen;
		if(screen.Contains(_x, _y))
		{
			ActorBase picked = m_editorController.Cursor.Pick();
            if (picked != null)
            {
				_deleteAt(screen, picked.LayerID, _x, _y);
			}

			_checkAutoDeleteScreen(screen);
		}
		else
		{
			BtmCellID cellID;
			BtmGridUtil.GetCellID(_x, _y, out cellID);

			BtmLevelScreen otherScreen = m_level.GetScreenAtSafe(cellID.y, cellID.x);
			if(otherScreen != null && otherScreen != screen)
			{
				_deleteAt(otherScreen, EditingLayer, _x, _y);
			}
			if(otherScreen != null)
			{
				_checkAutoDeleteScreen(otherScreen);
			}
		}
	}
	
	protected void _checkAutoDeleteScreen(BtmLevelScreen _screen)
	{
        // A screen that reports it needs auto-destroy has its whole content cleared after a
        // deletion.
        if (_screen.RequireAutoDestroy())
        {
            _screen.ClearContent();
        }
	}

	/// <summary>
	/// Deletes by world coordinates; a dependent Foreground1 actor on the cell is deleted before
	/// the block on the requested layer.
	/// </summary>
	protected void _deleteAt(BtmLevelScreen _screen, BtmLayer.eBtmLayerType _layer, float _x, float _y)
	{
		// deleting a physics actor should also delete 1st layer actor on top of it ...
        if (_layer != BtmLayer.eBtmLayerType.BLT_Foreground1)
        {
            int li, co;
            BtmGridUtil.GetCellID(_x, _y, out li, out co);
            ActorBase actor = m_level.GetActorAt(_layer, li, co);

            ActorBase foreground = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Foreground1, li, co);
            if (foreground != null && foreground.IsEditorDependencyDestroyableAt(actor))
            {
                _screen.DeleteBlockAt(BtmLayer.eBtmLayerType.BLT_Foreground1, _x, _y, true);
            }
        }
		_screen.DeleteBlockAt(_layer, _x, _y, true);
	}

	protected void _checkMoveLevelScreen(bool _bMovePlayer)
	{
		// Shortcuts act only while the cursor listens and the level allows editing and debug
		// shortcuts.
		if(m_editorController.Cursor.IsListening == false)
		{
			return;
		}
		if(m_level.CanEdit == false)
		{
			return;
		}
        if (!m_level.CanUseDebugShortcut)
        {
            return;
        }
		
		// Holding left Control asks the level to skip ahead to the next non-null screen.
		bool bMajorDirection = Input.GetKey(KeyCode.LeftControl);
		// Only one arrow is taken per frame, in the order right, left, down, up; down is dy -1 and
		// up dy +1.
		if(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Keypad6))
		{
			_shiftScreen(1, 0, _bMovePlayer, bMajorDirection);
		}
		else if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Keypad4))
		{
			_shiftScreen(-1, 0, _bMovePlayer, bMajorDirection);
		}
		else if(Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Keypad2))
		{
			_shiftScreen(0, -1, _bMovePlayer, bMajorDirection);
		}
		else if(Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.Keypad8))
		{
			_shiftScreen(0, 1, _bMovePlayer, bMajorDirection);
		}

		// Keypad5 or right Control toggles the minimap; Delete clears the current screen, but only
		// in edit mode.
		if(Input.GetKeyDown(KeyCode.Keypad5) || Input.GetKeyDown(KeyCode.RightControl))
		{
			ToggleMinimap();
		}
		// delete
		else if(Input.GetKeyDown(KeyCode.Delete))
		{
			if (m_level.CurrentScreen != null)
			{
				if (m_level.IsInEditMode())
				{
					m_level.CurrentScreen.ClearContent();
				}
			}
		}
	}

	protected void _checkCycleBackground()
	{
		if(m_editorController.Cursor.IsListening == false)
		{
			return;
		}

		// Keypad9 gives +1 and Keypad7 gives -1; with neither pressed, nothing happens.
		int deltaCycle = 0;
		if(Input.GetKeyDown(KeyCode.Keypad9))
		{
			deltaCycle = 1;
		}
		else if(Input.GetKeyDown(KeyCode.Keypad7))
		{
			deltaCycle = -1;
		}
		else
		{
			return;
		}

		CycleBackground(deltaCycle);
	}

	public void CycleBackground(int _delta)
	{
		ScreenBackgroundSpawner bg = m_level.CurrentScreen.GetBackgroundSpawner();
		// The delta is added to the current screen's background ID as is, for example 3 with
		// Keypad7 becomes 2.
		bg.IDBackground += _delta;
	}


	public bool MinimapVisible
	{
		get { return m_minimap.visible; }
	}

	public void ToggleMinimap()
	{
		m_minimap.ToggleVisibility();
	}

	protected void _shiftScreen(int _dx, int _dy, bool _bMovePlayer, bool _bFindNextNotNulScreen)
	{
		BtmLevelScreen from = m_level.CurrentScreen;
		// The level gets the inverse of _bMovePlayer. When the player moves and the screen really
		// changed to a non-null one, the player is placed on the first empty block.
		m_level.ShiftScreen(_dx, _dy, !_bMovePlayer, _bFindNextNotNulScreen);
        BtmLevelScreen to = m_level.CurrentScreen;
        if (_bMovePlayer)
        {
            if (from != to && to != null)
            {
				m_level.DebugRepositionnateOnFirstEmptyBlock(false);
            }
        }

		// The minimap is told of every shift attempt, even one that left the screen unchanged.
		m_minimap.OnScreenShiftCallback();
	}

    public void ToggleEdit(BtmLevel.LevelMode _playOrTest = BtmLevel.LevelMode.Play)
    {
        // Leaving edit for Play is refused when the level cannot enter play mode; leaving for Test
        // is not checked.
        if (Active && _playOrTest == BtmLevel.LevelMode.Play && !m_level.CanEnterPlayMode())
		{
			return;
		}
		
		this.m_bActive = !this.m_bActive;

		if(m_bActive)
		{
			OnEnterEditMode();
			m_level.EnterEditMode();
		}
		else
		{
            // The selected block is saved before leaving edit mode, and the editor hooks run
            // before the level's own enter or exit.
            SelectedActorIDSave = BlockID;
			OnExitEditMode(_playOrTest);
			m_level.ExitEditMode(_playOrTest);
		}
	}

	public void TogglePick()
	{
		// Picking and tweaking each toggle between their own cursor mode and Add.
		bool bPickMode = m_editorController.Cursor.CanPick;
		if(bPickMode == false)
		{
			m_editorController.OnEnterPicking();
		}
		else
		{
			m_editorController.OnExitPicking();
		}
	}

	public void ToggleTweak()
	{
		bool bTweakMode = m_editorController.Cursor.CanTweak;
		if(bTweakMode == false)
		{
			m_editorController.OnEnterTweaking();
		}
		else
		{
			m_editorController.OnExitTweaking();
		}
	}

	/// <summary>
	/// Before the level is loaded these hooks do nothing.
	/// </summary>
	public void OnEnterEditMode()
	{
		if(m_bLoaded)
		{
			m_editorController.OnEnterEditMode();
		}
	}
	
	public void OnExitEditMode(BtmLevel.LevelMode _startMode)
	{
		if(m_bLoaded)
		{
			m_editorController.OnExitEditMode(_startMode);
		}
	}

	internal void RegisterEditorUpdate(ActorBase _actor)
	{
		// Each actor is listed once; removing an actor that is not listed changes nothing.
		if(!m_editorUpdateActors.Contains(_actor))
		{
			m_editorUpdateActors.Add(_actor);
		}
	}
    
	internal void UnregisterEditorUpdate(ActorBase _actor)
	{
		m_editorUpdateActors.Remove(_actor);
	}

	internal void EnterAddMode()
	{
		m_editorController.Cursor.EnterAddMode();
	}

    protected BtmLevel m_level;
	protected BtmEditorController m_editorController;
	/// <summary>
	/// Overwritten by the constructor's _bStartActive.
	/// </summary>
	protected bool m_bActive = true;
    protected bool m_bLoaded = false;
	protected BtmEditorMiniMap m_minimap;
	protected BtmEditorGrid m_grid;
	protected BtmEditorDebugDrawer m_debugDrawer;

	private List<ActorBase> m_editorUpdateActors = new List<ActorBase>(10);
}
