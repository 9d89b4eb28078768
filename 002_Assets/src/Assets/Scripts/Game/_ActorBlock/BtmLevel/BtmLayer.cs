/*
 * Holds the actors of one layer of a level screen. The physics layer keeps them in a BtmGrid
 * indexed by local line and column and sized to the full screen; every other layer keeps them in a
 * flat list, and nearly every method branches on which of the two exists. Actors enter through
 * RegisterActor or the factory and leave through UnregisterActor, DeleteActorAt or ClearContent,
 * and a register count drives RequireSave. On the grid layer, CreateVoid fills the screen's border
 * band with a one-cell ring of individual void actors plus one merged void actor over the outer
 * cells. Load and Save translate between item cell coordinates and world positions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BtmLayer
{
	/// <summary>
	/// Only BLT_Physics gets a grid (see RequireGrid); the member name also becomes the root
	/// GameObject's name and the saved layer id.
	/// </summary>
	public enum eBtmLayerType
	{
		BLT_Physics,
		BLT_Player,
		BLT_Background1,
		BLT_Foreground1,
	}

	/// <summary>
	/// Matches the four members of eBtmLayerType.
	/// </summary>
	public const int NumLayer = 4;
	
	protected BtmLevelScreen m_screen;
	protected eBtmLayerType m_type;
	
	/// <summary>
	/// Set only for grid layers, while m_actorGridList is set only for the others, so exactly one
	/// of the two is non-null after construction.
	/// </summary>
	protected BtmGrid<ActorBase> m_actorGrid;
	protected List<ActorBase>	m_actorGridList;
	
	protected GameObject	m_root;
	protected Transform		m_rootTR;

	/// <summary>
	/// Scratch cell ID shared by registration, deletion and copy methods; each fills it and reads
	/// it back at once, so its value between calls means nothing.
	/// </summary>
	protected BtmCellID m_helperID;

	/// <summary>
	/// Incremented by RegisterActor and decremented by UnregisterActor; void actors added through
	/// RegisterVoidActor and actors only attached with AttachActorToRoot are not counted.
	/// </summary>
	protected int m_registerCount;
	
	public bool RequireGrid 
	{ 
		get 
		{
			switch(m_type)
			{ 
				case eBtmLayerType.BLT_Physics: 
					return true; 
				default: 
					return false; 
			}
		}
	}

	public IEnumerable<ActorBase> Grid 
	{
		get
		{
			IEnumerable<ActorBase> ret;

			if( RequireGrid )
				ret = m_actorGrid as IEnumerable<ActorBase>;
			else
				ret = m_actorGridList as IEnumerable<ActorBase>;

			return ret;
		}
	}

	public bool RequireSave
	{
		get { return m_registerCount > 0; } 
	}

	public List<ActorBase> actorGridList { get { return m_actorGridList; } }
	public eBtmLayerType Type { get { return m_type; } }
	public BtmLevel Level 		{ get { return m_screen.Level; } }
	public BtmLevelScreen screen	{ get { return m_screen; } }
	public Transform Root		{ get { return m_rootTR; } }

	public BtmLayer(eBtmLayerType _type, BtmLevelScreen _screen)
	{
		_constructor(_type, _screen);
	}

	/// <summary>
	/// m_type must be set before RequireGrid is read, since the getter switches on it. The grid
	/// gets FullScreenH lines and FullScreenW columns, matching the (line, column) order of every
	/// GetElemAt call.
	/// </summary>
	protected void _constructor(eBtmLayerType _type, BtmLevelScreen _screen)
	{
		m_type = _type;
		m_screen = _screen;

		m_root = new GameObject(m_type.ToString());
		m_rootTR = m_root.transform;
		m_rootTR.parent = _screen.Root;

		if( RequireGrid )
			m_actorGrid = new BtmGrid<ActorBase>(_screen.Level.FullScreenH, _screen.Level.FullScreenW);
		else
			m_actorGridList = new List<ActorBase>();
	}

	#region Void
	/// <summary>
	/// Only valid on the grid layer, and does nothing when the level has no void band in either
	/// direction. Otherwise the inner ring is built first, then the merged void over the remaining
	/// outer cells.
	/// </summary>
	public void CreateVoid()
	{
		if( m_actorGrid == null )
			throw new System.NotImplementedException();

		int voidW = m_screen.Level.ScreenVoidWidth;
		int voidH = m_screen.Level.ScreenVoidHeight;

		if( voidW <= 0 && voidH <= 0 )
			return;

		createVoidOutline();
		createVoidMerged();
	}

	void createVoidOutline()
	{
		int voidW = m_screen.Level.ScreenVoidWidth;
		int voidH = m_screen.Level.ScreenVoidHeight;
		int fullH = m_screen.Level.FullScreenH;
		int fullW = m_screen.Level.FullScreenW;

		// Starting with horizontal voids
		if( voidH > 0 ) 
		{
			int extendedVoidW = Mathf.Max(0, voidW - 1); // To avoid having overlapping void blocks on the corners
			
			for( int columnID = extendedVoidW; columnID < m_actorGrid.ColumnCount - extendedVoidW; columnID++ )
			{
				// Handling bottom Voids. They will be void until they reach the real void (voidId Height - 1)
				int liVoidMax = voidH - 1;
				// Runs a single iteration, for lineVoidID = voidH-1 only.
				for( int lineVoidID = liVoidMax; lineVoidID < liVoidMax + 1; lineVoidID++ )
				{
					if( m_actorGrid.GetElemAt(lineVoidID, columnID) == null )
						createVoidActor(columnID, lineVoidID);
					
					int lineTopVoidID = fullH - lineVoidID - 1;
					if( m_actorGrid.GetElemAt(lineTopVoidID, columnID) == null )
						createVoidActor(columnID, lineTopVoidID);
				}
			}
		}
		
		// Now the vertical ones (eventually overwritting the previously created horizontals)
		if( voidW > 0 ) 
		{
			int liVoidMax = voidW - 1;
			for( int voidCol = liVoidMax; voidCol < liVoidMax + 1; voidCol++ )
			{
				for( int lineID = voidH; lineID < m_actorGrid.LineCount - voidH; lineID++ )
				{
					if( m_actorGrid.GetElemAt(lineID, voidCol) == null )
						createVoidActor(voidCol, lineID);
					
					int columnRightVoidID = fullW - voidCol - 1;
					if( m_actorGrid.GetElemAt(lineID, columnRightVoidID) == null )
						createVoidActor(columnRightVoidID, lineID);
				}
			}
		}
	}

	/// <summary>
	/// The merged void is created at local cell (0,0) and then grown by computeVoidMerged. If the
	/// factory returns anything other than a BtmBlockVoid, the error is logged and no merging
	/// happens.
	/// </summary>
	void createVoidMerged()
	{
		BtmBlockVoid mergedVoid = createVoidActor(0, 0) as BtmBlockVoid;
		if( mergedVoid == null ) 
		{
			Debug.LogError("wrong type!");
			return;
		}

		computeVoidMerged(mergedVoid);
	}

	public void computeVoidMerged(BtmBlockVoid mergedVoid)
	{
		mergedVoid.startMerge(this);
		
		int voidW = m_screen.Level.ScreenVoidWidth;
		int voidH = m_screen.Level.ScreenVoidHeight;
		int fullH = m_screen.Level.FullScreenH;
		int fullW = m_screen.Level.FullScreenW;
		
		// First the horizontal ones
		if( voidH > 0 ) 
		{	
			for( int columnID = 0; columnID < m_actorGrid.ColumnCount; columnID++ )
			{
				for( int lineVoidID = 0; lineVoidID < voidH - 1; lineVoidID++ )
				{
					if( m_actorGrid.GetElemAt(lineVoidID, columnID) == null )
						mergedVoid.mergeCellAndRegister(this, columnID, lineVoidID);

					int lineTopVoidID = fullH - lineVoidID - 1;
					if( m_actorGrid.GetElemAt(lineTopVoidID, columnID) == null )
						mergedVoid.mergeCellAndRegister(this, columnID, lineTopVoidID);
				}
			}
		}
		
		// Now the vertical ones (eventually overwritting the previously created horizontals)
		if( voidW > 0 ) 
		{
			for( int voidCol = 0; voidCol < voidW - 1; voidCol++ )
			{
				for( int lineID = 0; lineID < m_actorGrid.LineCount; lineID++ )
				{
					if( m_actorGrid.GetElemAt(lineID, voidCol) == null )
						mergedVoid.mergeCellAndRegister(this, voidCol, lineID);
					
					int columnRightVoidID = fullW - voidCol - 1;
					if( m_actorGrid.GetElemAt(lineID, columnRightVoidID) == null )
						mergedVoid.mergeCellAndRegister(this, columnRightVoidID, lineID);
				}
			}
		}

		mergedVoid.endMerge();
	}

	/// <summary>
	/// Takes a column and a line in local cells and centres the actor in that cell: with min bounds
	/// (-5, -3), cell (2, 1) gives (-2.5, -1.5).
	/// </summary>
	ActorBase createVoidActor(int _x, int _y)
	{
		int posXInside = _x;
		int posYInside = _y;

		float minBoundsX = m_screen.GetMinBounds().x;
		float minBoundsY = m_screen.GetMinBounds().y;

		float actorX = minBoundsX + posXInside * 1f + 0.5f;
		float actorY = minBoundsY + posYInside * 1f + 0.5f;

		ActorBase actor = BtmFactory.CreateActor(BtmBlockPalette.VoidID, actorX, actorY, 
		                                         m_screen.Level, this, true);

		return actor;
	}

	/// <summary>
	/// Fills every empty grid cell with a new actor of the given palette slot and returns them;
	/// list layers return null. Each local cell is converted to a global cell and then snapped to
	/// its world position.
	/// </summary>
	public List<ActorBase> createDebugActorsInEmptyCell
											(BtmBlockPalette.PaletteSlot _type)
	{
		if( m_actorGrid == null )
			return null;

		List<ActorBase> newActorsList = new List<ActorBase>(10);
		int blockType = (int) _type;

		for( int columnID = 0; columnID < m_actorGrid.ColumnCount; columnID++ )
		{
			for( int lineID = 0; lineID < m_actorGrid.LineCount; lineID++ )
			{
				ActorBase atCase = m_actorGrid.GetElemAt(lineID, columnID);
				if( atCase != null )
					continue;

				int cellX, cellY;
				BtmGridUtil.LocalCellIDtoGlobalCellID(m_screen, lineID, columnID, 
				                                      out cellX, out cellY);
				
				float newActorX, newActorY;
				BtmGridUtil.SnapToGrid(cellX, cellY, out newActorX, out newActorY);

				ActorBase actor = BtmFactory.CreateActor
					(blockType, newActorX, newActorY, m_screen.Level, this, true);

				newActorsList.Add(actor);
			}
		}

		return newActorsList;
	}
	#endregion

	#region Registration management

	/// <summary>
	/// Parents the actor and tags its layer without placing it in the grid or list and without
	/// changing the register count.
	/// </summary>
	public void AttachActorToRoot(ActorBase _actor)
	{
		_actor.SetRoot(m_rootTR);
		_actor.LayerID = m_type;
	}

	/// <summary>
	/// The actor's global cell is converted to this screen's local cell first, and BtmGrid takes
	/// (line, column), hence y before x.
	/// </summary>
	public void RegisterActor(ActorBase _actor)
	{
		_actor.SetRoot(m_rootTR);
		_actor.LayerID = m_type;

		if( m_actorGrid != null )
		{
			m_helperID.x = _actor.GlobalCellIDx;
			m_helperID.y = _actor.GlobalCellIDy;

			BtmGridUtil.GlobalCellIDtoLocalCellID
				(Level, ref m_helperID);
			
			m_actorGrid.Register(_actor, m_helperID.y, m_helperID.x);
		}
		else
		{
			m_actorGridList.Add(_actor);
		}

		m_registerCount++;
	}

	/// <summary>
	/// Takes an already local cell and touches neither the root nor m_registerCount.
	/// </summary>
	public void RegisterVoidActor(BtmBlockVoid _actor, int _cellX, int _cellY)
	{
		m_actorGrid.Register(_actor, _cellY, _cellX);
	}

	public void UnregisterVoidActor(BtmBlockVoid _actor)
	{
		m_actorGrid.UnregisterBruteForce(_actor);
	}

	/// <summary>
	/// Reads the cell from GlobalCoID/GlobalLiID, whereas RegisterActor reads GlobalCellIDx/y; it
	/// converts to local the same way before unregistering.
	/// </summary>
	public void UnregisterActor(ActorBase _block)
	{
		if( m_actorGrid != null )
		{
			m_helperID.x = _block.GlobalCoID;
			m_helperID.y = _block.GlobalLiID;
			
			BtmGridUtil.GlobalCellIDtoLocalCellID
				(Level, ref m_helperID);
			
			m_actorGrid.Unregister(_block, m_helperID.y, m_helperID.x);
		}
		else
		{
			m_actorGridList.Remove(_block);
		}

		m_registerCount--;
	}
	/// <summary>
	/// Converts a world position to a cell. On the grid the cell is made local and its occupant is
	/// destroyed or discarded without a CanBeDeleted check. In a list the global cell is compared
	/// directly, and the first deletable actor is removed from the list before destruction. Returns
	/// true whenever an actor was handled, even if it was only discarded.
	/// </summary>
	public bool DeleteActorAt(float _x, float _y, bool _bEditorCallback)
	{
		if( m_actorGrid != null )
		{
			BtmGridUtil.GetCellID(_x, _y, out m_helperID);
			BtmGridUtil.GlobalCellIDtoLocalCellID
				(Level, ref m_helperID);
			
			return _destroyActorAt(m_helperID.y, m_helperID.x, _bEditorCallback);
		}
		else
		{
			ActorBase foundActor = null;

			if( m_actorGridList.Count > 0 )
			{
				BtmGridUtil.GetCellID(_x, _y, out m_helperID);
				
				foreach( ActorBase curActor in m_actorGridList )
				{
					if( m_helperID.y == curActor.GlobalCellIDy &&
						m_helperID.x == curActor.GlobalCellIDx &&
					   curActor.CanBeDeleted )
					{
						foundActor = curActor;
						break;
					}
				}

				if( foundActor != null )
				{
					m_actorGridList.Remove(foundActor);
					_destroyEditorOrDiscard(foundActor, _bEditorCallback);
					return true;
				}
			}
		}

		return false;
	}


	#endregion

	/// <summary>
	/// True as soon as one actor both requires saving and can be saved, unlike RequireSave, which
	/// only looks at the register count.
	/// </summary>
	public bool ContainsActorToSave()
	{
		if( m_actorGrid != null )
		{
			ActorBase actor;
			
			int liStart		= 0;
			int liEnd		= m_actorGrid.LineCount;
			int coStart		= 0;
			int coEnd		= m_actorGrid.ColumnCount;
			
			for( int i = liStart; i < liEnd; i++ )
			{
				for( int j = coStart; j < coEnd; j++ )
				{
					actor = m_actorGrid.GetElemAt(i, j);
					if( actor != null && 
					   actor.RequireSave &&
					   actor.CanBeSaved() )
						return true;
				}
			}
		}
		else
		{
			if( m_actorGridList.Count > 0 )
			{
				foreach( ActorBase curActor in m_actorGridList )
				{
					if( curActor.RequireSave &&
					   curActor.CanBeSaved() )
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Grid lookups take local line and column with no bounds check and ignore the filter. List
	/// layers search by overlap through _findInList, and an empty list gives null.
	/// </summary>
	public ActorBase GetActorAt(int _li, int _co, FilterActorSearch _filterActorSearch)
	{
		if( m_actorGrid != null )
		{
			return m_actorGrid.GetElemAt(_li, _co);
		}
		else
		{
			if( m_actorGridList.Count > 0 )
			{
				return _findInList(_li, _co, _filterActorSearch);
			}
		}

		return null;
	}

	/// <summary>
	/// Returns null for any line outside 0..FullScreenH-1 or column outside 0..FullScreenW-1 before
	/// the unchecked lookup.
	/// </summary>
	public ActorBase GetActorAtSafe(int _li, int _co, FilterActorSearch _filterActorSearch = null)
	{
		if( _li < 0 || _co < 0 ||
		   _li >= Level.FullScreenH || _co >= Level.FullScreenW )
			return null;

		return GetActorAt(_li, _co, _filterActorSearch);
	}
	
	public int GetAltitudeAt(int _li, int _co)
	{
		bool  blockFound = false;
		int altitude = 0;
		int li = _li;

		if( m_actorGrid != null )
		{
			while( !blockFound && li >= 0 )
			{
				if( m_actorGrid.GetElemAt(li, _co) == null )
				{
					++altitude;
					--li;
				}
				else
				{
					blockFound = true;
				}
			}
		}
		else
		{
			Debug.LogWarning("Impossible to get altitude on a none grid based layer");
		}

		return altitude;
	}

	public void Resize(int _oldW, int _oldH, int _newW, int _newH)
	{
	}


	#region Private
	/// <summary>
	/// Local cells become global by adding the screen offsets, because list actors are matched by
	/// global position. The first visible, searchable actor overlapping that cell and passing the
	/// filter wins; a null filter passes all.
	/// </summary>
	protected ActorBase _findInList(int _li, int _co, 
	                                FilterActorSearch _filterActorSearch)
	{
		if( m_actorGridList.Count > 0 )
		{
			BtmCellID 	cellId;
			
			cellId = new BtmCellID();
			cellId.x = _co + m_screen.OffsetCo;
			cellId.y = _li + m_screen.OffsetLi;

			ActorBase 	foundActor = null;
			
			foreach( ActorBase curActor in m_actorGridList )
			{
				if( curActor.Visible && curActor.CanBeFoundInSearchQuery &&
					curActor.Overlap(cellId.y, cellId.x, false) )
				{
					if( _filterActorSearch == null ||
					   _filterActorSearch(curActor))
					{
						foundActor = curActor;
						break;
					}
				}
			}
			
			return foundActor;
		}

		return null;
	}
	#endregion

	#region Load & Save

	/// <summary>
	/// For VersionNumber &gt; 0, items are stored without the void band, so the base moves past it
	/// by the void width and height. Older levels load at base 0,0 and ignore _xbase and _ybase.
	/// </summary>
	public void Load(Factory.Data.Layer _data, float _xbase, float _ybase)
	{
		if( m_screen.Level.VersionNumber > 0 )
		{
			// No need to pass void at load
			float voidW = m_screen.Level.ScreenVoidWidth;
			float voidH = m_screen.Level.ScreenVoidHeight;
			
			_load(_data, _xbase + voidW, _ybase + voidH);
		}
		else
		{
			// Full screen load
			_load(_data, 0, 0);
		}
	}

	/// <summary>
	/// Each item becomes an actor at its cell centre (co + 0.5 + base), then receives its item
	/// data. Tags are extracted only in the publishing validation context.
	/// </summary>
	void _load(Factory.Data.Layer _data, float _xbase, float _ybase)
	{
		BtmLevel levelS = m_screen.Level;
		bool bHandleTags = (levelS.Context == 
		                    LevelContext.EditorValidateForPublishing);

		foreach ( Factory.Data.Item itemData in _data.items )
		{			
			float x = itemData.co + 0.5f + _xbase;
			float y = itemData.li + 0.5f + _ybase;
			
			ActorBase newActor = BtmFactory.CreateActor((int)itemData.id, x, y, m_screen.Level, this, true);
			itemData.load(newActor);

			if( bHandleTags )
				levelS.OnLoadExtractTag(newActor);
		}
	}

	/// <summary>
	/// Writes each savable actor as an item with line and column offsets, and appends a layer entry
	/// only if at least one item was written. Nothing is saved when the save screen is smaller than
	/// the playable screen.
	/// </summary>
	public void Save(List<Factory.Data.Layer> _dataLayers)
	{
		// Save and reload are not symetrical : on save we save the enclosing screen, not the void
		int voidH = m_screen.Level.ScreenVoidHeightForSave - m_screen.Level.ScreenVoidHeight;
		int voidW = m_screen.Level.ScreenVoidWidthForSave - m_screen.Level.ScreenVoidWidth;

		// Screen resizing is handled at blockLayer save time
		int extraH = m_screen.Level.ScreenHforSave - m_screen.Level.PlayableScreenH;
		int extraW = m_screen.Level.ScreenWforSave - m_screen.Level.PlayableScreenW;

		if( extraH < 0 || extraW < 0 )
		{
			return;
		}

		// Example: void height 2 both now and for save, ScreenHforSave equal to PlayableScreenH at
		// 10, and ID.y=1. voidH and extraH are 0, so deltaH starts at 0 and becomes -(1*(10+4)+2)
		// = -16 after the subtraction below; for ID.y=0 it is -2.
		int deltaH = (voidH + extraH) * (m_screen.ID.y + 1);
		int deltaW = (voidW + extraW) * (m_screen.ID.x + 1);

		// Remove the void of the current screen
		int voidYOffset = m_screen.ID.y * (m_screen.Level.ScreenHforSave + 2 * m_screen.Level.ScreenVoidHeightForSave )
									+ m_screen.Level.ScreenVoidHeightForSave;
		int voidXOffset = m_screen.ID.x * (m_screen.Level.ScreenWforSave + 2 * m_screen.Level.ScreenVoidWidthForSave)
									+ m_screen.Level.ScreenVoidWidthForSave;

		deltaH -= voidYOffset;
		deltaW -= voidXOffset;


		List<Factory.Data.Item> dataList = new List<Factory.Data.Item>();

		if( RequireGrid )
		{
			for( int li = 0; li < m_actorGrid.LineCount; li++ )
			{
				for( int co = 0; co < m_actorGrid.ColumnCount; co++ )
				{
					ActorBase actor = m_actorGrid.GetElemAt(li, co);
					// CanBeSavedAt gets the visited cell, so the actor decides per cell whether it
					// is written.
					if( actor == null ||
					   actor.RequireSave == false ||
					   !actor.CanBeSavedAt(li, co) )
						continue;

					dataList.Add( new Factory.Data.Item(actor, deltaH, deltaW) );
				}
			}
		}
		else
		{
			foreach( ActorBase actor in m_actorGridList )
			{
				if( actor == null ||
				   actor.RequireSave == false ||
				   !actor.CanBeSaved() )
					continue;
				
				dataList.Add( new Factory.Data.Item(actor, deltaH, deltaW) );
			}		
		}

		if( dataList.Count > 0 )
		{
			Factory.Data.Layer layerData = new Factory.Data.Layer();
			_dataLayers.Add( layerData );
			
			layerData.id = m_type;
			layerData.items = dataList.ToArray();
		}
	}

	/// <summary>
	/// On the grid, ShiftScreen is called once per occupied cell, so an actor stored at several
	/// cells would be shifted once per cell; list actors are shifted once each.
	/// </summary>
	public void ShiftElement(float _dx, float _dy)
	{
		if( m_actorGrid != null )
		{
			ActorBase actor;
			
			for( int i = 0; i < m_actorGrid.LineCount; i++ )
			{
				for( int j = 0; j < m_actorGrid.ColumnCount; j++ )
				{
					actor = m_actorGrid.GetElemAt(i, j);
					if( actor != null )
					{
						actor.ShiftScreen(_dx, _dy);
					}
				}
			}
		}
		else
		{
			foreach( ActorBase curActor in m_actorGridList )
			{
				curActor.ShiftScreen(_dx, _dy);
			}
		}
	}
	#endregion

	/// <summary>
	/// Recreates the other layer's copyable actors here. For grid sources, CanDoEditorCopyFrom
	/// checks the local cell plus the source screen offsets, and the plain local cell is passed on.
	/// For list sources, the local cell comes from the actor's world position, and m_helperID's
	/// values are read as arguments before _copyActorEditor overwrites it.
	/// </summary>
	public void CopyContentEditor(BtmLayer _other)
	{
		if( _other.m_actorGrid != null )
		{
			ActorBase actor;
			int oriCoStart = _other.m_screen.OffsetCo;
			int oriLiStart = _other.m_screen.OffsetLi;

			for( int i = 0; i < _other.m_actorGrid.LineCount; i++ )
			{
				for( int j = 0; j < _other.m_actorGrid.ColumnCount; j++ )
				{
					actor = _other.m_actorGrid.GetElemAt(i, j);
					if( actor != null && 
					   actor.CanDoEditorCopyFrom(i + oriLiStart, j + oriCoStart) )
					{
						_copyActorEditor(actor, i, j);
					}
				}
			}
		}
		else
		{
			foreach( ActorBase actor in _other.m_actorGridList )
			{
				BtmGridUtil.GetCellID(actor.x, actor.y, out m_helperID);
				BtmGridUtil.GlobalCellIDtoLocalCellID
					(Level, ref m_helperID);

				if( actor.CanDoEditorCopyFrom(actor.GlobalLiID, actor.GlobalCoID) )
				{
					_copyActorEditor(actor, m_helperID.y, m_helperID.x);
				}
			}
		}
	}

	/// <summary>
	/// Builds the global cell from the screen ID and full screen size: ID.x=2, FullScreenW=20 and
	/// column 3 give 43. The snapped world position and that cell go to the level's
	/// EditorInstanciateAt.
	/// </summary>
	protected void _copyActorEditor(ActorBase _block, int _li, int _co)
	{
		m_helperID.x = _co + m_screen.ID.x * Level.FullScreenW;
		m_helperID.y = _li + m_screen.ID.y * Level.FullScreenH;
		
		float actorX, actorY;
		BtmGridUtil.SnapToGrid(ref m_helperID, out actorX, out actorY);

		m_screen.Level.EditorInstanciateAt(m_screen, _block, m_screen.Level, this, 
									actorX, actorY, m_helperID.y, m_helperID.x);
	}

	/// <summary>
	/// A grid cell is nulled after DestroyEditor only if it is still set, which covers destruction
	/// both with and without unregistering. The list is walked through a copy, because changing a
	/// List during foreach throws, and is then cleared; m_registerCount is not touched here.
	/// </summary>
	public void ClearContent()
	{
		if( m_actorGrid != null )
		{
			ActorBase actor;
			
			for( int i = 0; i < m_actorGrid.LineCount; i++ )
			{
				for( int j = 0; j < m_actorGrid.ColumnCount; j++ )
				{
					actor = m_actorGrid.GetElemAt(i, j);
					if( actor != null )
					{
						actor.DestroyEditor();
						if( m_actorGrid.GetElemAt(i, j) != null )
							m_actorGrid.SetElemAt(null, i, j);
					}
				}
			}
		}
		else if( m_actorGridList.Count > 0 )
		{
			List<ActorBase> clonedList = new List<ActorBase>(m_actorGridList);
			foreach( ActorBase curActor in clonedList )
			{
				_destroyEditorOrDiscard(curActor, true);
			}
			m_actorGridList.Clear();
		}
	}

	/// <summary>
	/// Expects local line and column on the grid layer and returns false for an empty cell.
	/// </summary>
	protected bool _destroyActorAt(int _li, int _co, bool _bEditorCallback)
	{
		ActorBase actor = m_actorGrid.GetElemAt(_li, _co);
		if( actor != null )
		{
			_destroyEditorOrDiscard(actor, _bEditorCallback);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Actors that refuse editor destruction get HandleEditorDestroyDiscard instead.
	/// OnEditiorDestroyed fires only when requested, and only before an actual destroy.
	/// </summary>
	void _destroyEditorOrDiscard(ActorBase _actor, bool _bEditorCallback)
	{
		if( _actor.CanBeEditorDestroyed() )
		{
			if( _bEditorCallback )
				_actor.OnEditiorDestroyed();

			_actor.DestroyEditor();
		}
		else
		{
			_actor.HandleEditorDestroyDiscard();
		}
	}

	#region HELPER GET Layer Element
	public bool GetFirstEmptyBlockID(ref BtmCellID _localCellID, bool _bIncludeVoid)
	{
		if( m_actorGrid != null )
		{
			int liStart		= 0;
			int liEnd		= m_actorGrid.LineCount;
			int coStart		= 0;
			int coEnd		= m_actorGrid.ColumnCount;
			
			if( !_bIncludeVoid )
			{
				liStart		+= m_screen.Level.ScreenVoidHeight;
				liEnd		-= m_screen.Level.ScreenVoidHeight;
				coStart		+= m_screen.Level.ScreenVoidWidth;
				coEnd		-= m_screen.Level.ScreenVoidWidth;
			}

			for( int i = liStart; i < liEnd; i++ )
			{
				for( int j = coStart; j < coEnd; j++ )
				{
					ActorBase actor = m_actorGrid.GetElemAt(i, j);
					if( actor == null  )
					{
						_localCellID.x = j;
						_localCellID.y = i;
						return true;
					}
				}
			}
		}
		else
		{
			throw new System.NotImplementedException();
		}

		return false;
	}
	#endregion
}
