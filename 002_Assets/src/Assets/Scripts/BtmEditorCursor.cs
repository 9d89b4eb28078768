/*
 * Turns mouse and keyboard input into grid editing of a level. Each Update maps the mouse to a
 * cell. While the input manager lets this listener act, it handles input and draws a pulsing
 * preview of the selected actor. Holding LeftAlt or LeftShift switches the mode to Tweak or Pick
 * for one pass of _inputCheck, after which the saved mode is restored. In Add and Delete, drags
 * are walked cell by cell, and the first orientable actor of a drag is turned rather than
 * duplicated. A flat actor database built from the level backs the inventory pages that picking
 * and scrolling move through.
 */
using UnityEngine;
using System.Collections.Generic;

public class BtmEditorCursor : BtmInputListener
{
	public enum eCursorMode
	{
		Add = 0,
		Delete,
		Tweak,
		Pick,
	};
	public delegate void OnCursorModeChanged ();
	public delegate void OnCursorActorChanged (ActorBase _newActor);

	protected OnCursorModeChanged m_cursorModeChanged = null;
	protected OnCursorActorChanged m_cursorActorChangedCallback = null;
	
	protected BtmEditor m_editor = null;
	protected BtmEditorController m_editorController = null;

	protected Vector3 m_lastPosition = Vector3.zero;
	protected Vector3 m_position = Vector3.zero;
	/// <summary>
	/// Both cell IDs are refreshed only while the mouse is inside the camera view, so after it
	/// leaves they keep the last in-view cell.
	/// </summary>
	protected BtmCellID m_lastCellID = BtmCellID.zero;
	protected BtmCellID m_cellID = BtmCellID.zero;
	protected BtmBlockBase m_currentBlock = null;

	/// <summary>
	/// Never cleared here, so a copied screen can be pasted any number of times.
	/// </summary>
	protected bool m_bCopyBuffered = false;
	protected bool m_bInScreen = false;

	protected eCursorMode m_mode = eCursorMode.Add;
	protected BtmLevelScreen m_copyScreen = null;

	/// <summary>
	/// -1 means no actor has been created yet in the current stroke; the first creation then
	/// measures from its own cell, giving a zero delta.
	/// </summary>
	protected int m_lastInstanciateLi = -1;
	protected int m_lastInstanciateCo = -1;
	/// <summary>
	/// First actor created in a stroke; while it is orientable, later drag cells turn it instead of
	/// creating actors, and arrows are drawn around it.
	/// </summary>
	protected ActorBase m_lastFirstActorInstanciated = null;

	const float ArrowSize = .35f;
	const float ArrowAplitude = 0.2f;

	protected BtmAlimentaryStack m_inventoryController = null;

	/// <summary>
	/// Replaced whole by _buildBlockDataBase; its order defines the inventory pages and the wrap
	/// order of ShiftActor.
	/// </summary>
	protected List<ActorBase> m_actorDatabase = new List<ActorBase>(50);

	public BtmEditorCursor(BtmEditorController _editorController, BtmEditor _editor, BtmAlimentaryStack _inventoryController)
	{
		m_editorController = _editorController;
		m_inventoryController = _inventoryController;
		m_editor = _editor;
	}

	
	/// <summary>
	/// Cell deltas between consecutive actors created during one held left-button stroke; cleared
	/// once the left button is up.
	/// </summary>
	protected List<Point2> m_moveHistory = new List<Point2>(50);
	public int MoveHistoryCount
	{
		get { return m_moveHistory.Count; }
	}
	public void GetMoveHistory(int _id, out int _dx, out int _dy)
	{
		// Reads from the newest entry: with three entries, _id 0 reads element 2 and _id 2 reads
		// element 0; an _id outside 0..Count-1 makes the list indexer throw.
		_id = m_moveHistory.Count - _id - 1;
 		_dx = m_moveHistory[_id].x;
		_dy = m_moveHistory[_id].y;
	}

	//=================================================================================
	//	Properties
	//=================================================================================
	public OnCursorActorChanged CursorActorChangedCallback
	{
		set
		{
			m_cursorActorChangedCallback = value;
		}
	}
	public OnCursorModeChanged CursorModeChangedCallback
	{
		set
		{
			m_cursorModeChanged = value;
		}
	}
	
	public bool CanTweak
	{
		// m_alteredMode is checked too because the Alt or Shift override is undone at the end of
		// _inputCheck, after which Mode reads the saved mode.
		get { return m_alteredMode == BtmEditorCursor.eCursorMode.Tweak || Mode == BtmEditorCursor.eCursorMode.Tweak; }
	}
	
	public bool CanPick
	{
		get { return m_alteredMode == BtmEditorCursor.eCursorMode.Pick || Mode == BtmEditorCursor.eCursorMode.Pick; }
	}

	/// <summary>
	/// m_alteredMode holds the mode in effect during the last input pass; saveMode holds the user's
	/// chosen mode for restoring after that pass.
	/// </summary>
	protected eCursorMode m_alteredMode = eCursorMode.Add;
	protected eCursorMode saveMode = eCursorMode.Add;
	public eCursorMode Mode
	{
		get { return m_mode; }
		set
		{
			// Setting the same mode does nothing; a real change ends the current stroke and fires
			// the callback, including for the temporary Alt or Shift switch and its restore.
			if (value != m_mode)
			{
				_resetLastInstanciatedId();

				eCursorMode oldMode = m_mode;
				eCursorMode newMode = value;
				m_mode = value;
				_onModeChanged(oldMode, newMode);
			}
		}
	}

	public void OnLevelLoaded()
	{
		// If no database entry has the saved ID, the lookup gives null and nothing is selected.
		if (m_editor.EditingLevel.IsInEditMode())
		{
			_buildBlockDataBase();
			int idActor = m_editor.SelectedActorIDSave;
			_selectInventoryPageIncludingActor(_getActorDatabaseWithID(idActor));
		}
	}
	public void Destroy()
	{
		foreach (ActorBase iter in m_actorDatabase)
		{
			iter.DestroyEditor();
		} 
		m_actorDatabase.Clear();
	}

	public void Update()
	{
		// Cells and inventory update even while this listener is blocked; only input handling and
		// the preview are skipped.
		_computeIDs();
		m_inventoryController.UpdateEditor(m_editor);

		if (!Manager.input.CanListen(this))
			return ;

		_inputCheck();
		_updateVisual();
	}

	public void ToggleAddDeleteMode()
	{
		if (Mode != eCursorMode.Add && Mode != eCursorMode.Delete)
		{
			Mode = eCursorMode.Add;
		}
		else if(Mode == eCursorMode.Add)
		{
			Mode = eCursorMode.Delete;
		}
		else
		{
			Mode = eCursorMode.Add;
		}
	}
	public void EnterAddMode()
	{
		if (Mode != eCursorMode.Add)
		{
			Mode = eCursorMode.Add;
		}
	}

	ProceduralMesh m_arrowMesh = null;
	ProceduralMesh m_cursorMesh = null;
	Material m_cursorMaterial = null;
	MaterialPropertyBlock m_materialProperty = null;
	/// <summary>
	/// Meshes and material are created on first draw and reused; the unit quad and triangle are
	/// centered by the -0.5 offset, so the TRS scale sets their size.
	/// </summary>
	void _updateVisual()
	{
		if (!m_editor.Active)
			return ;

		if (m_cursorMesh == null)
		{
			m_cursorMesh = new ProceduralMesh();
			m_cursorMesh.init();

			m_cursorMesh.addQuad(new Rect(0, 0, 1, 1), new Rect(0, 0, 1, 1), new Vector2(-.5f, -.5f));

			m_cursorMesh.apply();

			m_cursorMaterial = new Material(Manager.feedback.DefaultPremulConstantColorMaterial);
			m_materialProperty = new MaterialPropertyBlock();
		}
		if (m_arrowMesh == null)
		{
			m_arrowMesh = new ProceduralMesh();
			m_arrowMesh.init();

			m_arrowMesh.addTriangle(new Rect(0, 0, 1, 1), new Rect(0, 0, 1, 1), new Vector2(-.5f, -.5f));

			m_arrowMesh.apply();
		}

		float fGridPosx;
		float fGridPosy;
		BtmGridUtil.SnapToGrid(ref m_cellID, out fGridPosx, out fGridPosy);	
		Vector3 scrPos = new Vector3(fGridPosx, fGridPosy, -40f);

		ActorBase cursorActor = m_editor.GetSelectedPrefab();
		ActorBase actorAt = m_editor.EditingLevel.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_cellID.y, m_cellID.x);
		bool bPipeSpecialCase = _isPipeSpecialCase(m_cellID.y, m_cellID.x);
		// The preview is skipped over a void-border physics actor unless the pipe special case
		// applies.
		if (cursorActor != null 
			&& (bPipeSpecialCase || actorAt == null || !BtmGridUtil.IsBorderVoidAt(actorAt))
			)
		{
			// Moves the quad to the collider center, half its size plus its local minimum: a 2 by
			// 1 collider with minimum (-1, 0) gives deltaX 0 and deltaY 0.5.
			float deltaX = cursorActor.m_collider.Size.x * .5f + cursorActor.m_collider.minBoundsLocal.x;
			float deltaY = cursorActor.m_collider.Size.y * .5f + cursorActor.m_collider.minBoundsLocal.y;
			scrPos.x += deltaX;
			scrPos.y += deltaY;
			Vector3 vSize = new Vector3(cursorActor.m_collider.Size.x, cursorActor.m_collider.Size.y, 1);

			m_materialProperty.Clear();


			{
				bool bInstanciable = m_editor.IsCurrentActorInstanciableAt(m_cellID.y, m_cellID.x);
				Color c = bInstanciable ? Color.white : Color.red;
				// Red marks a cell where the actor cannot be instantiated. The sine term runs
				// 0..1, so fLerp pulses between 0.2 and 0.1; all four channels are scaled, as
				// premultiplied color needs.
				float fLerp = Mathf.Lerp(ArrowAplitude, .1f, Mathf.Sin(Time.time * 5) * 0.5f + 0.5f);
				c.r *= fLerp;
				c.g *= fLerp;
				c.b *= fLerp;
				c.a *= fLerp;
				m_materialProperty.AddColor("_Color", c);
				
				Graphics.DrawMesh(m_cursorMesh.mesh, Matrix4x4.TRS( scrPos, Quaternion.identity, vSize), m_cursorMaterial, 0, null, 0, m_materialProperty);
			}
		}
	}

	private bool _isPipeSpecialCase(int _li, int _co)
	{
		// True only in Add mode with the pipe block; while the inventory is shown, a known
		// direction other than South is also required.
		bool bCheckDir = true;
		eDirection dir = BtmGridUtil.BorderVoidDirection(m_editor.EditingLevel, _li, _co, true);

		if (!m_editor.ShouldHideInventory)
			bCheckDir = dir != eDirection.Unknown && dir != eDirection.South;	// when putting pipes in the air, preview is confusing about the orientation of the pipe when going down (we see bottom opening and it shouldn't be)

		return ((Mode == eCursorMode.Add) && ( m_editor.BlockID == BtmBlockPalette.PipeID) && bCheckDir);
	}

	protected void _inputCheck()
	{
		if (!IsListening)
			return ;

		// Taken before any handling, so drag steps happen only on frames where the cursor entered
		// a new cell.
		bool bCellChange = m_lastCellID != m_cellID;
		
		bool bInputDown = Input.GetMouseButton(0);

		// The override below lasts only for this call; Mode is restored from saveMode near the
		// end, which _pick may also set.
		saveMode = Mode;
		if (Input.GetKey(KeyCode.LeftAlt))
			Mode = eCursorMode.Tweak;
		else if (Input.GetKey(KeyCode.LeftShift))
			Mode = eCursorMode.Pick;

		m_alteredMode = Mode;

		if (!bInputDown && m_moveHistory.Count > 0)
			m_moveHistory.Clear();

		if (m_bInScreen)
		{
			// A right click drops Pick or Tweak back to Add; for an override this lasts only until
			// the restore.
			if (Input.GetMouseButtonDown(1))
				if (Mode == eCursorMode.Pick || Mode == eCursorMode.Tweak)
					Mode = eCursorMode.Add;

			switch (Mode)
			{
			case eCursorMode.Pick:
				{
					if (Input.GetMouseButtonDown(0))
						_pick();
					break;
				}
			case eCursorMode.Tweak:
				{
					if (Input.GetMouseButtonDown(0))
					{
						float x, y;
						BtmGridUtil.SnapToGrid(ref m_cellID, out x, out y);	
						m_editor.TweakAt(x, y);
					}
					break;
				}
			default:
				{
					// In Add mode the left button creates and the right deletes; Delete mode swaps
					// them.
					int input = (Mode == eCursorMode.Delete) ? 0 : 1;
					int inputInverse = (Mode == eCursorMode.Delete) ? 1 : 0;

					bool bInput = Input.GetMouseButton(inputInverse);
					bool bInputBegin = Input.GetMouseButtonDown(inputInverse);
					bool bDragInstanciate = bCellChange && bInput;
					bool bInputBeginOpposite = Input.GetMouseButtonDown(input);
					bool bInputOpposite = bCellChange && Input.GetMouseButton(input);

					// Releasing the create button ends the stroke, so the next press is a fresh
					// first instantiation.
					if (!bInput)
						_resetLastInstanciatedId();

					if (bInputBegin)
					{
						_instanciateAt(m_cellID.y, m_cellID.x, true);
					}
					else if (bInputBeginOpposite)
					{
						_deleteAt(m_cellID.y, m_cellID.x);
					}
					else if (bDragInstanciate || bInputOpposite)
					{
						// interp from cell to cell with an algo to obtain cells from the path between cell and cell

						int coInterp = m_lastCellID.x;
						int liInterp = m_lastCellID.y;
						// Steps one cell per pass along the axis with the larger remaining
						// distance, ties going to the column, without revisiting the start: from
						// (co 0, li 0) to (co 3, li 1) it visits (1,0), (2,0), (3,0), (3,1).
						do
						{
							int c = m_cellID.x - coInterp;
							int l = m_cellID.y - liInterp;
							if (c != 0 || l != 0)
							{
								if (Mathf.Abs(c) >= Mathf.Abs(l))
                                    coInterp += (c > 0) ? 1 : -1;
								else
                                    liInterp += (l > 0) ? 1 : -1;
							}

							if (bDragInstanciate)
								_instanciateAt(liInterp, coInterp, false);
							else
								_deleteAt(liInterp, coInterp);
						}
						while (coInterp != m_cellID.x || liInterp != m_cellID.y);
					}

					// Arrows show that dragging will turn the first actor.
					if (bInput && m_lastFirstActorInstanciated != null && m_lastFirstActorInstanciated.IsEditorOrientable())
					{
						_updateOrientationArrowDraw(m_lastFirstActorInstanciated);
					}
					break;
				}
			}

		}
		else
		{
			_resetLastInstanciatedId();
		}

		// Undoes the Alt or Shift override, so the checks below see the user's mode.
		Mode = saveMode;

		_checkItemSelect();
		_checkCopyPaste();
		_checkDeleteScreen();

		// The right button is a hide trigger in any mode.
		_checkHideInventory(Input.GetMouseButton(0), Input.GetMouseButton(1));
	}

	protected void _updateOrientationArrowDraw(ActorBase _aroundActor)
	{
		// Four arrows, one per ActorBase.Neighbour entry, sit beyond half the collider size plus
		// ArrowSize and a pulsing amplitude, each rotated by its DirAngleQuat; material and
		// property block come from _updateVisual.
		Vector3 scrPos = new Vector3(_aroundActor.x, _aroundActor.y, -40f);
		Vector3 vSize = new Vector3(ArrowSize, ArrowSize, 1);

		m_materialProperty.Clear();
		Color c = Color.green;
		float fSin = Mathf.Sin(Time.time * 5) * 0.5f + 0.5f;
		float fLerp = Mathf.Lerp(.8f, .6f, fSin);
		c.r *= fLerp;
		c.g *= fLerp;
		c.b *= fLerp;
		c.a *= fLerp;
		m_materialProperty.AddColor("_Color", c);
		Vector3 delta = Vector3.zero;
		for (int i = 0; i < 4; ++i)
		{
            delta.x = ActorBase.Neighbour[i, 0] * (_aroundActor.m_collider.Size.x*0.5f + ArrowSize + ArrowAplitude * fSin);
            delta.y = ActorBase.Neighbour[i, 1] * (_aroundActor.m_collider.Size.y * 0.5f + ArrowSize + ArrowAplitude * fSin);
			Graphics.DrawMesh(m_arrowMesh.mesh, Matrix4x4.TRS(scrPos + delta, ActorBase.DirAngleQuat[i], vSize), m_cursorMaterial, 0, null, 0, m_materialProperty);
		}
	}

	//
	// 	Compute cursor + mouse state
	//
	protected void _resetLastInstanciatedId()
	{
		// Ends the stroke: restores the -1 sentinels and forgets the first actor, which stops
		// orientation by drag.
		m_lastInstanciateLi = -1;
		m_lastInstanciateCo = -1;
		m_lastFirstActorInstanciated = null;
	}

	/// <summary>
	/// These track every cell passed to _instanciateAt and the step between them, while
	/// m_lastInstanciate* move only on a successful creation.
	/// </summary>
	protected int lastInstanciateLi = 0;
	protected int lastInstanciateCo = 0;
	protected int instanciateDx = 0;
	protected int instanciateDy = 0;
	protected void _instanciateAt(int _globalLi, int _globalCo, bool _bFirstInstanciate)
	{
		if (_bFirstInstanciate)
		{
			lastInstanciateLi = _globalLi;
			lastInstanciateCo = _globalCo;
		}
		instanciateDx = _globalCo - lastInstanciateCo;
		instanciateDy = _globalLi - lastInstanciateLi;
		lastInstanciateLi = _globalLi;
		lastInstanciateCo = _globalCo;

		float fGridPosx;
		float fGridPosy;
		BtmGridUtil.SnapToGrid(_globalLi, _globalCo, out fGridPosx, out fGridPosy);

		if (!_bFirstInstanciate)
		{
			// With an orientable first actor, later drag cells create nothing: the actor is turned
			// toward the cursor, then given the latest step, and the method returns.
			if (m_lastFirstActorInstanciated != null && m_lastFirstActorInstanciated.IsEditorOrientable())
			{
				// Turning needs the cursor on the actor's row or column, reduced to a unit
				// direction: actor at column 5, cursor at column 8 gives (1, 0); a diagonal offset
				// gives no call.
				int deltaChange = _globalCo - m_lastFirstActorInstanciated.GlobalCoID;
				int deltaChange2 = _globalLi - m_lastFirstActorInstanciated.GlobalLiID;
				if ( deltaChange != 0 || deltaChange2 != 0)
				{
					if (deltaChange * deltaChange2 == 0)	// either 2 is 0
					{
						deltaChange = Mathf.Clamp(deltaChange, -1, 1);
						deltaChange2 = Mathf.Clamp(deltaChange2, -1, 1);
						m_lastFirstActorInstanciated.OnEditorOrientate(deltaChange, deltaChange2);
					}
				}
				
				// The last interpolated step follows the same rule for free-move orientation.
				deltaChange = instanciateDx;
				deltaChange2 = instanciateDy;
				deltaChange = Mathf.Clamp(deltaChange, -1, 1);
				deltaChange2 = Mathf.Clamp(deltaChange2, -1, 1);
				if ( deltaChange != 0 || deltaChange2 != 0)
				{
					if (deltaChange * deltaChange2 == 0)	// either 2 is 0
					{
						m_lastFirstActorInstanciated.OnEditorOrientateFreeMove(deltaChange, deltaChange2);
					}
				}
				
				return ;
			}
		}
		else
		{
			_resetLastInstanciatedId();
		}

		// Void-border cells refuse creation outside the pipe special case, and a refusal ends the
		// stroke.
		if (!_isPipeSpecialCase(_globalLi, _globalCo) && (	BtmGridUtil.IsBorderVoidAt(m_editor.EditingLevel, _globalLi, _globalCo, false) 
					))
		{
			_resetLastInstanciatedId();
			return ;	// do not allow instanciation on void border block
		}

		ActorBase createdActor = m_editor.InstanciateAt(fGridPosx, fGridPosy);

		// May store null when the editor created nothing.
		if (_bFirstInstanciate)
			m_lastFirstActorInstanciated = createdActor;

		if (createdActor != null)
		{
			ActorBase c = m_inventoryController.SelectedActor();
			// The new actor takes the selected inventory actor's parameters, which are cleaned
			// once this block is done.
			ActorBase.CopyParams(c, createdActor);

			// Deltas are measured from the last cell where an actor was actually created; the
			// first creation has delta zero and adds no history.
			if (m_lastInstanciateCo < 0 || m_lastInstanciateLi < 0)
			{
				m_lastInstanciateLi = _globalLi;
				m_lastInstanciateCo = _globalCo;
			}
			
			int deltaChange = _globalCo - m_lastInstanciateCo;
			int deltaChange2 = _globalLi - m_lastInstanciateLi;
			createdActor.OnEditiorInstanciated();
			if (deltaChange != 0 || deltaChange2 != 0)
			{
				// Recorded before OnEditorInstanciateDir receives this cursor, so
				// GetMoveHistory(0) returns this delta.
				m_moveHistory.Add(new Point2(deltaChange, deltaChange2));
				createdActor.OnEditorInstanciateDir(this);
			}

			m_lastInstanciateLi = _globalLi;
			m_lastInstanciateCo = _globalCo;

			c.OnEditorCleanInventoryParams();
		}
	}

	protected void _deleteAt(int _globalLi, int _globalCo)
	{
		// On a void-border cell only a pipe in the editing layer may be deleted.
		if (BtmGridUtil.IsBorderVoidAt(m_editor.EditingLevel, _globalLi, _globalCo, false) )
		{
			ActorBase bbi = m_editor.EditingLevel.GetActorAt(m_editor.EditingLayer, _globalLi, _globalCo);
			if (bbi == null || bbi.ID != BtmBlockPalette.PipeID)
				return ;	// do not allow deletion on void border block
		}

		float fGridPosx;
		float fGridPosy;
		BtmGridUtil.SnapToGrid(_globalLi, _globalCo, out fGridPosx, out fGridPosy);
		m_editor.DeleteAt(fGridPosx, fGridPosy);
	}

	//=================================================================================
	//	Method
	//=================================================================================
	private BtmLayer.eBtmLayerType m_lastPickLayer = BtmLayer.eBtmLayerType.BLT_Foreground1;
	private BtmCellID m_lastPickCellID = new BtmCellID(-1,-1);

	protected void _onModeChanged(eCursorMode _oldMode, eCursorMode _newMode)
	{
		if (m_cursorModeChanged != null)
			m_cursorModeChanged();
	}

	protected void _computeIDs()
	{
		m_lastPosition = m_position;
		m_position = m_editor.EditingLevel.Main.MainCamera.ScreenToWorldPoint(Input.mousePosition);
		// m_bInScreen is whether the camera contains the mouse's world point; the cell is
		// refreshed only then.
		m_bInScreen = m_editor.EditingLevel.Main.MainCamera.Contains( m_position.x, m_position.y);
		if (m_bInScreen)
		{
			m_lastCellID = m_cellID;
			BtmGridUtil.GetCellID(m_position.x, m_position.y, out m_cellID);
		}
	}

	protected void _checkItemSelect()
	{
		// Scrolling changes the selected actor only while no key is held; a middle click picks as
		// Pick mode does.
		if (!Input.anyKey && Input.GetAxis("Mouse ScrollWheel") < 0) // back
		{
			ShiftActor(false);
		}
		else if (!Input.anyKey && Input.GetAxis("Mouse ScrollWheel") > 0)
		{
			ShiftActor(true);
		}
		else if (Input.GetMouseButtonDown(2))
		{
			_pick();
		}
	}
	/// <summary>
	/// Leaves inventory and mode alone but still advances the repeated-pick layer cycle.
	/// </summary>
	public ActorBase Pick()
	{
		BtmLayer.eBtmLayerType uselessType;
		return _pick(m_editor.EditingLayer, out uselessType);
	}

	protected void _pick()
	{
		BtmLayer.eBtmLayerType dummyActualType;
		ActorBase pickedActor = _pick(m_editor.EditingLayer, out dummyActualType);

		if (pickedActor != null)
		{
			bool bSelect = true;
			// A pick from another layer needs the controller's approval to switch layers before
			// the inventory follows.
			if (dummyActualType != m_editor.EditingLayer)
			{
				bSelect = m_editorController.SelectLayer(dummyActualType, pickedActor);
			}

			if (bSelect)
			{
				if (_selectInventoryPageIncludingActor(pickedActor))
				{
					ActorBase actor = m_inventoryController.SelectedActor();
					if (actor != null)
					{
						// Copies the picked actor's parameters into the inventory actor so new
						// instances repeat them.
						ActorBase.CopyParams(pickedActor, actor);
					}
				}
			}

			Mode = eCursorMode.Add;
			// saveMode is set too, so a pick made through the Shift override still ends in Add.
			saveMode = Mode;
		}
		else
		{
			Debug.Log("Nothing to copy");
		}
	}

	protected bool _selectInventoryPageIncludingActor(ActorBase _actor)
	{
		if (_actor == null)
			return false;

		// For the actor carrying the level's SkinID, VoidID is passed as FindActor's extra ID;
		// others pass -1.
		int index = m_inventoryController.FindActor(_actor, true, (_actor.ID == m_editor.EditingLevel.SkinID) ? BtmBlockPalette.VoidID : -1);
        if (index > -1)
        {
            m_inventoryController.SelectedActor(index, false);
            return true;
        }
		else
      {
			// Rebuilds the page holding the actor: with 10 slots and index 23 the page starts at
			// 20. A missing actor gives -1, and -1 / 10 truncates to 0, loading the first page.
			int pid = _getActorDatabaseIndex(_actor);
            int pideq = pid / m_inventoryController.InventoryActorsCount;
            int firstEntryId = pideq * m_inventoryController.InventoryActorsCount;
            m_inventoryController.Clear(true, true);
			int min = Mathf.Min(m_inventoryController.InventoryActorsCount, m_actorDatabase.Count - firstEntryId);
			for (int i = 0; i < min; ++i)
			{
				m_inventoryController.AddItem(m_actorDatabase[firstEntryId + i]);
			}

			// reset stack params prefabs

			ActorBase[] actors = m_inventoryController.InventoryActors;
			for (int i = 0; i < actors.Length; ++i)
			{
				if (actors[i] != null)
					actors[i].OnEditorCleanInventoryParams();
			}

			m_inventoryController.SelectedFirstActor(_actor);
		}
		return true;
	}

	protected int _getActorDatabaseIndex(ActorBase _actor)
	{
		// Matches by ID, not reference, returning the first match or -1.
		for (int i = 0; i < m_actorDatabase.Count; ++i)
		{
			if (m_actorDatabase[i].ID == _actor.ID)
				return i;
		}

		return -1;
	}

	private ActorBase _getActorDatabaseWithID(int _ID)
	{
		for (int i = 0; i < m_actorDatabase.Count; ++i)
		{
			if (m_actorDatabase[i].ID == _ID)
				return m_actorDatabase[i];
		}

		return null;
	}

	protected ActorBase _pick(BtmLayer.eBtmLayerType _priorityLayer, out BtmLayer.eBtmLayerType _layerPick)
	{
		// Picking the same cell again steps the priority layer, so repeated picks reach other
		// layers.
		if (m_lastPickCellID == m_cellID)
		{
			if (m_lastPickLayer == (BtmLayer.eBtmLayerType)BtmLayer.NumLayer) // no second foreground layer in this game
			{
				m_lastPickLayer = BtmLayer.eBtmLayerType.BLT_Foreground1;
				_priorityLayer = m_lastPickLayer;
			}
			else if (m_lastPickLayer == BtmLayer.eBtmLayerType.BLT_Foreground1)
			{
				m_lastPickLayer = BtmLayer.eBtmLayerType.BLT_Physics;
				_priorityLayer = m_lastPickLayer;
			}
		}

		m_lastPickCellID = m_cellID;

		_layerPick = _priorityLayer;

		ActorBase bbi =  _pickWithAlternative(_priorityLayer);
		if (bbi == null)
		{
			// Other visible layers are tried in enum order; the first actor that CanBeEditorPick
			// stops the search and reports its layer.
			var values = System.Enum.GetValues(typeof(BtmLayer.eBtmLayerType));
			foreach (BtmLayer.eBtmLayerType layerType in values)
			{
				if (layerType != _priorityLayer && BtmFactory.IsVisibleLayer(m_editor.EditingLevel, layerType))
				{
					bbi = _pickWithAlternative(layerType);
					if (bbi != null && bbi.CanBeEditorPick())
					{
						_layerPick = layerType;
						break;
					}
				}
			}
		}

		m_lastPickLayer = _layerPick;

		return bbi;
	}

	private ActorBase _pickWithAlternative(BtmLayer.eBtmLayerType _layerType)
	{
		ActorBase bbi = m_editor.EditingLevel.GetActorAt(_layerType, m_cellID.y, m_cellID.x);

		// An actor that cannot be picked hands over its EditorPickAlternative, returned unchecked.
		if (bbi != null && !bbi.CanBeEditorPick())
			return bbi.EditorPickAlternative();

		return bbi;
	}

	public void ShiftActorPage(bool _bNext)
	{
		_shift(_bNext, m_inventoryController.InventoryActorsCount);
	}

	public void ShiftActor(bool _bNext)
	{
		_shift(_bNext, 1);
	}

	protected void _shift(bool _bNext, int _step)
	{
		ActorBase a = null;
		// _step squared above 1 means a page step of either sign.
		if (_step * _step > 1)
			a = m_inventoryController.FirstActor();
		else
			a = m_inventoryController.SelectedActor();

		if (a != null)
		{
			// get it's index in the global database
			int index = _getActorDatabaseIndex(a);

			// increment
			index += _step * (_bNext ? 1 : -1);
			// Wraps: past the end goes to 0, before the start to the last entry; with 25 entries
			// and 10 per page, paging back from 0 lands on 24, on the page starting at 20.
			if (index >= m_actorDatabase.Count)
				index = 0;
			else if (index < 0)
				index = m_actorDatabase.Count - 1;

			// select next
			ActorBase nextActor = m_actorDatabase[index];
			_selectInventoryPageIncludingActor(nextActor);

			// Changing actor also puts the editor back in Add mode through the controller.
			m_editorController.OnEnterAddMode();
		}
	}

	protected void _checkCopyPaste()
	{
		// Either Alt or Shift with C stores the current screen; pasting needs Alt or Shift with V
		// and a different current screen.
		if (Input.GetKeyDown(KeyCode.C) && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftShift)))	// copy
		{
			m_bCopyBuffered = true;
			m_copyScreen = m_editor.EditingLevel.CurrentScreen;
		}
		else if (Input.GetKeyDown(KeyCode.V)) // paste
		{
			if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftShift))
			{
				if (m_bCopyBuffered)
				{
					BtmLevelScreen ps = m_editor.EditingLevel.CurrentScreen;
					if (m_copyScreen != null && ps != null && m_copyScreen != ps)
					{
						// copy content from m_copyScreen to ps
						m_editor.EditingLevel.PasteScreenInCurrentScreen(m_copyScreen);
					}
				}
			}
		}
	}

	protected void _checkDeleteScreen()
	{
		if (Input.GetKeyDown(KeyCode.Delete))
		{
			if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
			{
				m_editor.EditingLevel.ClearScreenContaining(m_cellID.y, m_cellID.x);
			}
		}
	}

	const float HideDelay = 0.16f; // 10 frames @ 60fps

	float hideInventoryTimer = 0;

	void _checkHideInventory(bool _bInputDown, bool _bInputAltDown)
	{
		// The timer runs while deleting, holding the right button, or dragging a pipe in Add mode
		// near a void border; past HideDelay the inventory hides, and any other state resets it at
		// once.
		if (Mode == eCursorMode.Delete || _bInputAltDown || (_bInputDown && Mode == eCursorMode.Add && m_editor.BlockID == BtmBlockPalette.PipeID))
		{
			if (BtmGridUtil.IsBorderVoidNearAt(m_editor.EditingLevel, m_cellID.y, m_cellID.x))
			{
				hideInventoryTimer += Time.deltaTime;
				m_editor.ShouldHideInventory = hideInventoryTimer > HideDelay;
			}
			else
			{
				hideInventoryTimer = 0;
				m_editor.ShouldHideInventory = false;
			}
		}
		else
		{
			hideInventoryTimer = 0;
			m_editor.ShouldHideInventory = false;
		}
	}

	//
	// Editor blocks management
	//

	protected void _buildBlockDataBase()
	{
		BtmFactory.BuildDataBase(m_editor.EditingLevel, out m_actorDatabase);
		// Only while the editor is active is the first page, up to InventoryActorsCount actors,
		// added to the inventory.
		if (m_editor.Active)
		{
			int min = 0;
			int max = Mathf.Min(m_actorDatabase.Count, m_inventoryController.InventoryActorsCount);

			Debug.Log(string.Format("Level skin {0}, {1}", m_editor.EditingLevel.SkinID, m_editor.EditingLevel.SubSkinID));

			for (int i = min; i < max; ++i)
			{
				m_inventoryController.AddItem(m_actorDatabase[i]);
			}
		}
	}


	// Show/Hidden methods

	public void Show()
	{
		_setVisible(true);
	}
	public void Hide()
	{
		_setVisible(false);
	}

	protected void _setVisible(bool _bValue)
	{
	}

	public bool IsListening
	{
		get	{	return Manager.input.CanListen(this);	}
	}
}
