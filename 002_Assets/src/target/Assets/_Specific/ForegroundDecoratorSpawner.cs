/*
 * An editor-placed actor that shows one decoration, chosen by index from Items, as a child
 * instance. Changing ItemID destroys the current instance and spawns the new one. Setting
 * Orientation spawns an item if none exists and rotates it, and the stored orientation is applied
 * again after parameters load. Placement is allowed only on cells whose physics actor is a void
 * block, and IsEditorDependencyDestroyableAt answers yes only for such a block.
 */
using UnityEngine;
 
public class ForegroundDecoratorSpawner : ActorBase {

	public DecorationItem[] Items;
	public int m_itemID;

    eDirection orientation;

	protected DecorationItem m_item = null;

	static Vector3 ItemOffset = new Vector3(.2f, -.2f, 0);

    [BtmEditorData("ItemID")]
	public int ItemID {
		get { return m_itemID; }
		set {
			if (m_itemID != value) {
				m_itemID = value;
				_onItemIDChanged();
			}
		}
	}

    [BtmEditorData("Orientation")]
    public eDirection Orientation {
        get {
            // Without a spawned item this reads North, whatever the stored orientation field
            // holds.
            return (m_item == null) ? eDirection.North : m_item.Orientation;
        }
        set {
            orientation = value;
            _spawnItem();
            if (m_item != null) {
                m_item.Orientate(value);
            }
        }
    }

	protected void _onItemIDChanged(){
		_destroyItem();
		_spawnItem();
	}

	protected void _destroyItem(){ 
		if(m_item != null){
            DestroyImmediate(m_item.gameObject);
			m_item = null;
		}
	}
	protected void _spawnItem(){ if(m_item != null) return;
		if(Items == null || Items.Length == 0) return;

		// Wraps the index into range and stores it back: with 3 items, an ID of 4 becomes 1.
		m_itemID = m_itemID % Items.Length;
		m_item = (Instantiate(Items[m_itemID]) as DecorationItem);
		m_item.transform.parent = this.transform;
        // The small offset is used only when the actor belongs to a level.
        m_item.transform.localPosition = (m_level != null) ? ItemOffset : Vector3.zero;
        // The item takes the spawner's layer.
        m_item.gameObject.layer = gameObject.layer;
	}

	#region ActorBase override


	public override void Init(){ base.Init();
		_spawnItem();
	}

    public override void OnParamLoaded() {
        if(m_item != null) m_item.Orientate(orientation);
    }

    public override bool IsEditorOrientable() {
        return (m_item != null) && (m_item.OrientationAllowed);
    }

    public override void OnEditorOrientate(int _dirx, int _diry) {
        m_item.Orientate((eDirection)ActorBase.DirIdFromDirxDiry(_dirx, _diry));
    }

	public override bool IsEditorInstantiatableAt(BtmLevel _level, BtmLayer.eBtmLayerType _layerID, int _li, int _co) {
		// Placement is allowed only where the physics layer holds a void block at this cell.
		BtmBlockBase block = (BtmBlockBase)_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, _li, _co);
        if(block is BtmBlockVoid) return true;
        return false;
	}

	public override bool IsEditorDependencyDestroyableAt(ActorBase _actorBeingDestroyed) {
        return _actorBeingDestroyed is BtmBlockVoid;
	}

	override protected void _recomputeDepthPositionning() {}
	/// <summary>
	/// When registration is not allowed, the actor is only parented under the level root and is not
	/// registered.
	/// </summary>
	override protected void _register() {
		if( m_bAllowRegister ){
			if( !m_bRegistered ){
				m_level.RegisterActor(this); m_bRegistered = true;
			}
		}			
		else if( m_level != null ){
			m_transform.parent = m_level.Root;
		}
	}
	override protected void _unregister(){
		if( m_bAllowRegister && m_bRegistered ){
			m_level.UnregisterActor(this); m_bRegistered = false;
		}
	}

	#endregion
}
