/*
 * One screen of a level: a grid-sized area with its own GameObject root under the level root, four
 * layers indexed by BtmLayer.eBtmLayerType, and an attached background spawner. Actor and block
 * calls are routed to the layer matching the actor's LayerID. Bounds and centre are derived lazily
 * from the screen ID and the level's full screen size, recomputed only after _changeID marks them
 * dirty, so each bounds reader calls _recomputeBounds first. Load sets the ID before handing the
 * layers the screen's minimum corner; Save writes only layers that need saving.
 */
using UnityEngine;
using System.Collections.Generic;

/*********************************************************************************/
/// <summary>
/// 
/// class BtmLevelScreen
/// 
/// Screen instance. It is made mainly of BtmLayer and contains the methods
/// to query actors amongst displayed game objects.
/// 
/// </summary>
public class BtmLevelScreen
{
	// Represents all the layer screen
	private const int layerCount = 4;

	// ID of the cell on the map
	protected BtmCellID m_id;

	// the bounds of the screen
	protected Vector2 m_boundMin;
	protected Vector2 m_boundMax;
	/// <summary>
	/// Set by _changeID and cleared by _recomputeBounds; the bound and centre fields are stale
	/// while it is true.
	/// </summary>
	protected bool m_bBoundsDirty = true;

	// the center of the screen
	protected Vector2 m_center = Vector2.zero;

	// Generic screen ID
	protected BtmCellID m_helperID;
	
	// The level to whom this screen relay
	protected BtmLevel m_level;

	// The root of the screen object
	protected GameObject m_screenRoot;

	// The root transform of the screen
	protected Transform m_screenRootTR;

	// To shelter the background spawner
	protected ScreenBackgroundSpawner m_backgroundSpawner;

	// The layers of block & actor of the screen
	private readonly BtmLayer[] m_layers = new BtmLayer[layerCount];
	
	// Is the screen emptied by the editor
	//	This screen is still invalid for registration in the BtmGrid
	private bool m_editorEmpty = false;




		
	/*********************************************************************************/
	public BtmLevelScreen(BtmLevel _level, int _x, int _y)
	{
		m_level = _level;

		// Root
		m_screenRoot = new GameObject("screen_" + _x + "_" + _y);
		// The root name encodes the screen coordinates, e.g. screen_2_1 for x 2, y 1;
		// ShiftScreenID renames it when the ID changes.
		m_screenRootTR = m_screenRoot.transform;
		m_screenRootTR.parent = m_level.Root;

		// Layers
		for (int i = 0; i < layerCount; i++)
		{
			// Each layer's type is its array index, which getLayer relies on when it indexes
			// m_layers by enum value.
			m_layers[i] = new BtmLayer((BtmLayer.eBtmLayerType)i, this);
		}

		// ID
		_changeID(_x, _y);
	}

	/*********************************************************************************/
	private BtmLayer getLayer(BtmLayer.eBtmLayerType _type)
	{
		// A type value of 4 or more would fall outside the four-slot array.
		return m_layers[(int)_type];
	}

	/*********************************************************************************/
	public bool IsAttachedBackground(ScreenBackgroundSpawner _background)
	{
		return m_backgroundSpawner == _background;
	}
	
	public ScreenBackgroundSpawner AttachedBackground { get { return m_backgroundSpawner; } }
	public BtmCellID ID				{ get { return m_id; } }
	public Transform Root			{ get { return m_screenRootTR; } }
	public BtmLevel Level			{ get { return m_level; } }
	/// <summary>
	/// Global column of the screen's first cell: screen x 2 with FullScreenW 20 starts at column
	/// 40.
	/// </summary>
	public int OffsetCo				{ get { return m_id.x * Level.FullScreenW; } }
	public int OffsetLi				{ get { return m_id.y * Level.FullScreenH; } }
	
	/*********************************************************************************/
	public Color AmbiantColor 
	{ 
		get 
		{ 
			// Without a spawned background the colour reads as white and writes are dropped.
			if (m_backgroundSpawner != null && m_backgroundSpawner.ScreenBackground != null)
			{
				return m_backgroundSpawner.ScreenBackground.AmbiantColor;
			}
			else
			{
				return Color.white;
			}
		} 
		set 
		{ 
			if (m_backgroundSpawner != null && m_backgroundSpawner.ScreenBackground != null)
			{
				m_backgroundSpawner.ScreenBackground.AmbiantColor = value;
			}
		} 
	}

	/*********************************************************************************/
	public bool EditorEmpty 
	{ 
		get 
		{ 
			return m_editorEmpty; 
		} 
		set
		{
			m_editorEmpty = value;
		}
	}

	/*********************************************************************************/
	public void RefreshAmbiantColor()
	{
		m_level.Main.MainCamera.RefreshAmbiantColor(this);
	}

	/*********************************************************************************/
	public void GetMinCellID(out BtmCellID _globalCellID)
	{
		// Converts the bottom-left world corner of the screen to a global cell ID.
		_recomputeBounds();
		BtmGridUtil.GetCellID(m_boundMin.x, m_boundMin.y, out _globalCellID);
	}
	
	/*********************************************************************************/
	public void ShiftScreenID(int _newx, int _newy)
	{
		if (m_id.x != _newx || m_id.y != _newy)
		{
			// Deltas are old minus new and _shiftElem negates them, so moving from x 2 to x 3 with
			// FullScreenW 20 gives deltax -1 and shifts every element by +20 units. Bounds are
			// only marked dirty here, not recomputed.
			int deltax = m_id.x - _newx; // old - new
			int deltay = m_id.y - _newy; // old - new
			m_screenRoot.name = "screen_" + _newx + "_" + _newy;
			
			_shiftElem(deltax, deltay);
			_changeID(_newx, _newy);
		}
	}

	/*********************************************************************************/
	protected void _shiftRoot(int _deltax, int _deltay)
	{
		// Moves the root by delta times screen size, the opposite sign to _shiftElem for the same
		// arguments.
		Vector3 nPos = m_screenRootTR.position;
		nPos.x += _deltax * Level.FullScreenW * 1f;
		nPos.y += _deltay * Level.FullScreenH * 1f;
		m_screenRootTR.position = nPos;
	}

	/*********************************************************************************/
	protected void _shiftElem(int _deltax, int _deltay)
	{
		float deltaX = -1f * _deltax * Level.FullScreenW * 1f;
		float deltaY = -1f * _deltay * Level.FullScreenH * 1f;

		for (int i = 0; i < layerCount; i++)
		{
			BtmLayer layer = m_layers[i];
			layer.ShiftElement(deltaX, deltaY);
		}
	}

	/*********************************************************************************/
	protected void _changeID(int _x, int _y)
	{
		m_id.x = _x;
		m_id.y = _y;
		m_bBoundsDirty = true;
	}

	/*********************************************************************************/
	public void AttachBackgroundSpawner(ScreenBackgroundSpawner _backgroundSpawner)
	{
		// The first spawner wins; later calls are ignored while one is attached.
		if (m_backgroundSpawner == null)
		{
			m_backgroundSpawner = _backgroundSpawner;
		}
	}
	
  /*********************************************************************************/
	public void RegisterBlockAtAA(BtmBlockBase _block, float _x, float _y)
	{
		// Position is set before registration, so registration sees the given coordinates rather
		// than the block's previous ones.
		_block.x = _x;
		_block.y = _y;
		RegisterActorAA(_block);
	}

	/*********************************************************************************/
	public bool DeleteBlockAt(BtmLayer.eBtmLayerType _layerID, float _x, float _y, bool _bEditorCallback)
	{
		BtmLayer layer = getLayer(_layerID);
		return layer.DeleteActorAt(_x, _y, _bEditorCallback);
	}

	/*********************************************************************************/
	public void RegisterActorAA(ActorBase _actor)
	{
		// The layer comes from the actor's own LayerID; UnregisterActorAA looks it up again, so
		// the actor must keep the same LayerID between the two calls or removal goes to a
		// different layer.
		BtmLayer layer = getLayer(_actor.LayerID);
		layer.RegisterActor(_actor);
	}

	/*********************************************************************************/
	public void AttachActorToRoot(ActorBase _actor)
	{
		BtmLayer layer = getLayer(_actor.LayerID);
		layer.AttachActorToRoot(_actor);
	}
	
	/*********************************************************************************/
	public void UnregisterActorAA(ActorBase _actor)
	{
		BtmLayer layer = getLayer(_actor.LayerID);
		layer.UnregisterActor(_actor);
	}
	
	/*********************************************************************************/
	public BtmLayer GetLayer(BtmLayer.eBtmLayerType _layerID)
	{
		BtmLayer layer = getLayer(_layerID);
		return layer;
	}

	/*********************************************************************************/
	public ScreenBackgroundSpawner GetBackgroundSpawner()
	{
		BtmLayer layer = getLayer(BtmLayer.eBtmLayerType.BLT_Background1);
		// Reads the first actor of the Background1 grid list rather than m_backgroundSpawner; the
		// explicit cast throws if that actor is of another type.
		return (layer.actorGridList.Count > 0) ? (ScreenBackgroundSpawner)layer.actorGridList[0] : null;
	}
	
	/*********************************************************************************/
	public ActorBase GetActorAt(BtmLayer.eBtmLayerType _layerID, int _localLi, int _localCo, FilterActorSearch _filterActorSearch = null)
	{
		BtmLayer layer = getLayer(_layerID);
		// Indices are local line and column within this screen, not global cells.
		return layer.GetActorAtSafe(_localLi, _localCo, _filterActorSearch);
	}
	
	
	/*********************************************************************************/
	public void GetCenterPos(out float _x, out float _y)
	{
		_recomputeBounds();
		_x = m_center.x;
		_y = m_center.y;
	}
	
	/*********************************************************************************/
	public Vector2 GetMinBounds()
	{
		_recomputeBounds();
		return m_boundMin;
	}
	
	/*********************************************************************************/
	public Vector2 GetMaxBounds()
	{
		_recomputeBounds();
		return m_boundMax;
	}

	/*********************************************************************************/
	/// <summary>
	/// Returns the position of the bounds in desired direction
	/// </summary>
	public float GetBoundInDirID(int _dirID)
	{
		_recomputeBounds();

		// Direction IDs: 0 top (max y), 1 bottom (min y), 2 left (min x), 3 right (max x); any
		// other ID returns 0.
		switch (_dirID)
		{
			case 0: return m_boundMax.y;
			case 1: return m_boundMin.y;
			case 2: return m_boundMin.x;
			case 3: return m_boundMax.x;
		}

		return 0f;
	}
	
	/*********************************************************************************/
	public bool Contains(float _x, float _y, BtmBoxCollider _collider)
	{
		// Both collider corners are scaled by 0.99 toward the given position before testing, so a
		// box whose edges lie exactly on the screen border still passes the strict tests. Example:
		// half-size 0.5 at x 19.5 in bounds 0..20 tests 19.995 instead of 20.
		Vector2 colliderMinBoundLocal = _collider.minBoundsLocal;
		Vector2 colliderMaxBoundLocal = _collider.maxBoundsLocal;
		return Contains(_x + colliderMinBoundLocal.x * 0.99f, _y + colliderMinBoundLocal.y * 0.99f) 
		    && Contains(_x + colliderMaxBoundLocal.x * 0.99f, _y + colliderMaxBoundLocal.y * 0.99f);
	}

	/*********************************************************************************/
	public bool Contains(float _x, float _y)
	{
		_recomputeBounds();

		// Comparisons are strict, so a point exactly on an edge is outside, and a point on a
		// border shared by two screens belongs to neither.
		if (
			   _x > m_boundMin.x && _x < m_boundMax.x
			&& _y > m_boundMin.y && _y < m_boundMax.y
		)
		{
			return true;
		}
		
		return false;
	}

	/*********************************************************************************/
	protected void _recomputeBounds()
	{
		if (m_bBoundsDirty)
		{
			float fullScreenW = Level.FullScreenW * 1f;
			float fullScreenH = Level.FullScreenH * 1f;
			float fullScreenWDiv2 = fullScreenW * 0.5f;
			float fullScreenHDiv2 = fullScreenH * 0.5f;
			// Example: FullScreenW 20, FullScreenH 12 and a centre of (30, 18) give min (20, 12)
			// and max (40, 24).
			BtmGridUtil.GetSCreenCenter(ref m_id, fullScreenW, fullScreenH, out m_center.x, out m_center.y);
			m_boundMin.x = m_center.x - fullScreenWDiv2;
			m_boundMin.y = m_center.y - fullScreenHDiv2;
			m_boundMax.x = m_center.x + fullScreenWDiv2;
			m_boundMax.y = m_center.y + fullScreenHDiv2;

			m_bBoundsDirty = false;
		}
	}

	/*********************************************************************************/
	public void getPlayableBounds(out Vector2 _min, out Vector2 _max)
	{
		_recomputeBounds();

		// The playable area shares the full screen's centre; PlayableScreenW 16 with centre x 30
		// gives x from 22 to 38.
		float playableScreenW = Level.PlayableScreenW * 1f;
		float playableScreenH = Level.PlayableScreenH * 1f;
		_min.x = m_center.x - playableScreenW * 0.5f;
		_min.y = m_center.y - playableScreenH * 0.5f;
		_max.x = m_center.x + playableScreenW * 0.5f;
		_max.y = m_center.y + playableScreenH * 0.5f;
	}

	/*********************************************************************************/
	public bool RequireSave
	{ 
		get 
		{
			// Completely empty -> ignore
			if (EditorEmpty)
			{
				return false;
			}

			// When the level ignores empty screens only the physics layer decides, so a screen
			// whose other layers hold actors but whose physics layer has nothing to save is still
			// skipped.
			if (m_level.IgnoreEmptyScreens)
			{
				BtmLayer layer = getLayer(BtmLayer.eBtmLayerType.BLT_Physics);
				if (!layer.ContainsActorToSave())
				{
					return false;
				}
			}


			return true;
		} 
	}

	/*********************************************************************************/
	public bool RequireAutoDestroy()
	{
		// Don't destroy if actors inside
		if (GetLayer(BtmLayer.eBtmLayerType.BLT_Player).RequireSave)
		{
			return false;
		}

		// Destruction is allowed only when neither the player layer needs saving nor the physics
		// layer has content; the other layers are not consulted.
		BtmLayer layer = getLayer(BtmLayer.eBtmLayerType.BLT_Physics);
		
		// contains stuffs, no desactivation
		if (layer.ContainsActorToSave())
		{
			return false;
		}

		return true;
	}


	/*********************************************************************************/
	public void Load(Factory.Data.Screen _data)
	{
		// Saved co becomes x and li becomes y, the same mapping Save writes back; bounds are
		// recomputed at once because m_boundMin is the world origin handed to every layer.
		_changeID(_data.co, _data.li);
		_recomputeBounds();

		float screenStartW = m_boundMin.x;
		float screenStartH = m_boundMin.y;

		// Layers absent from the data are left untouched; each layer's id picks its slot through
		// getLayer.
		if (_data.layers != null)
		{
			for (int i = 0; i < _data.layers.Length; i++)
			{
				Factory.Data.Layer layerData = _data.layers[i];
				BtmLayer layer = getLayer(layerData.id);
				layer.Load(layerData, screenStartW, screenStartH);
			}
		}

		// Creates the spawner if needed but does not spawn the background itself.
		CreateBackgroundIfUnexisting(false);
	}

	/*********************************************************************************/
	public void Save(Factory.Data.Screen _data)
	{
		_data.co = m_id.x;
		_data.li = m_id.y;
		
		List<Factory.Data.Layer> listLayerData = new List<Factory.Data.Layer>();

		// Layers with nothing to save are left out of the written array, which Load tolerates by
		// touching only the layers listed.
		for (int i = 0; i < layerCount; i++)
		{
			BtmLayer layer = m_layers[i]; 
			if (!layer.RequireSave)
			{
				continue;
			}

			layer.Save(listLayerData);
		}
		
		_data.layers = listLayerData.ToArray();
	}

	/*********************************************************************************/
	public void Resize(int _oldW, int _oldH, int _newW, int _newH)
	{
		for (int i = 0; i < layerCount; i++)
		{
			BtmLayer layer = m_layers[i];
			layer.Resize(_oldW, _oldH, _newW, _newH);
		}
	}

	/*********************************************************************************/
	public void CreateVoid()
	{
		BtmLayer layer = getLayer(BtmLayer.eBtmLayerType.BLT_Physics);
		layer.CreateVoid();
	}

	/*********************************************************************************/
	public void CreateBackgroundIfUnexisting(bool bSpawn)
	{
		if (m_backgroundSpawner == null)
		{
			float screenCenterX;
			float screenCenterY;
			// The spawner is placed at the screen centre on Background1; the as-cast yields null
			// if the factory returns another type, and the next call tries again.
			GetCenterPos(out screenCenterX, out screenCenterY);

			m_backgroundSpawner = BtmFactory.CreateActor((int)BtmBlockPalette.PaletteSlot.BackgroundSpawn, 
				screenCenterX, screenCenterY, m_level, 
				BtmLayer.eBtmLayerType.BLT_Background1, true, false) as ScreenBackgroundSpawner;
		}

		if (m_backgroundSpawner != null && bSpawn)
		{
			m_backgroundSpawner.SpawnBackgroundIfNotCreated();
		}
	}

	/*********************************************************************************/
	public void ClearContent()
	{
		// Marks the screen as emptied before clearing, so RequireSave reports false until the flag
		// is reset.
		EditorEmpty = true;

		for (int i = 0; i < layerCount; i++)
		{
			BtmLayer layer = m_layers[i];
			layer.ClearContent();
		}
	}
	
	/*********************************************************************************/
	public void CopyContentEditor(BtmLevelScreen _copyScreen)
	{
		// Clears this screen first, copies layer by layer by matching index, and spawns the
		// background at once, unlike Load.
		ClearContent();
		_recomputeBounds();

		for (int i = 0; i < layerCount; i++)
		{
			BtmLayer layer = m_layers[i];
			layer.CopyContentEditor(_copyScreen.m_layers[i]);
		}
		
		CreateBackgroundIfUnexisting(true);
	}

	/*********************************************************************************/
	public bool GetFirstEmptyBlockID(BtmLayer.eBtmLayerType _layerType, ref BtmCellID _localCellID, bool _bIncludeVoid)
	{
		return getLayer(_layerType).GetFirstEmptyBlockID(ref _localCellID, _bIncludeVoid);
	}

	/*********************************************************************************/
	public void Destroy()
	{
		// Only layer content is cleared; the root GameObject is left in place.
		ClearContent();
	}

	/*********************************************************************************/
	internal bool GetVoidPipe(eDirection _dir)
	{
		BtmLayer layer = this.GetLayer(BtmLayer.eBtmLayerType.BLT_Physics);
		if (layer != null)
		{
			int layerStartY = 0;
			int layerStartX = 0;
			int layerEndY = 0;
			int layerEndX = 0;

			switch (_dir)
			{
				case eDirection.North:
					layerStartX = 0;
					layerEndX = m_level.FullScreenW - 1;
					layerStartY = layerEndY = m_level.FullScreenH - 1;
					break;
				case eDirection.South:
					layerStartX = 0;
					layerEndX = m_level.FullScreenW - 1;
					layerStartY = layerEndY = 0;
					break;
				case eDirection.West:
					layerStartY = 0;
					layerEndY = m_level.FullScreenH - 1;
					layerStartX = layerEndX = 0;
					break;
				case eDirection.East:
					layerStartY = 0;
					layerEndY = m_level.FullScreenH - 1;
					layerStartX = layerEndX = m_level.FullScreenW - 1;
					break;
			}

			for (int li = layerStartY; li <= layerEndY ; ++li)
			{
				for (int co = layerStartX; co <= layerEndX; ++co)
				{
					// Returns on the first pipe found.
					ActorBase actor = layer.GetActorAt(li, co, null);
					if (actor != null 
					 && actor.Material == eMaterial.Pipe)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/*********************************************************************************/
	public bool active 
	{
		get
		{
			// Reads activeInHierarchy, so an inactive level root makes the screen read inactive
			// even when its own flag is set.
			return Root.gameObject.activeInHierarchy;
		}
		set
		{
			// SetActive is skipped when the screen's own flag already matches.
			if (Root.gameObject.activeSelf != value)
			{
				Root.gameObject.SetActive(value);
			}
		}
	}

} // END of BtmLevelScreen
