/*
 * Creates actors from block palettes and answers editor visibility questions about layers and
 * palette IDs. The default palette is read once from BtmMain.Instance's gameplay table and cached,
 * while level gameplay can use the level's own ActorPalette. Visibility comes from the main
 * object's m_editorLayerPalette, whose per-layer attributes are indexed by the layer enum's
 * integer value and hold a per-ID visibility array. Most queries answer false, -1 or their input
 * when that palette is absent. SkinnedID is a placeholder that GetActorModel resolves to the
 * current level's SkinID, and BuildDataBase uses CreateActor to fill a list of inactive template
 * actors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BtmFactory
{
	private const string AssetPath = "";

    private static BtmBlockPalette DefaultPalette = null;

    public BtmFactory()
    {
    }

    public static int SkinnedID = BtmBlockPalette.VoidID;

    protected static BtmBlockPalette GetDefaultgPalette()
    {
        // The palette stays null until BtmMain.Instance exists, and once cached it is never
        // re-read.
        if (DefaultPalette == null && BtmMain.Instance != null)
        {
            DefaultPalette = BtmMain.Instance.m_gameplayTable.m_defaultBlockPalette;
        }
        return DefaultPalette;
    }

    // Palette used by the level gameplay (not the editor)
    // Not always the default pallette
    public static BtmBlockPalette GetCurrentLevelPalette()
    {
        if (BtmMain.Instance != null && BtmMain.Instance.Level != null)
        {
            return BtmMain.Instance.Level.ActorPalette;
        }
        else
        {
            return GetDefaultgPalette();
        }
    }

    public static BtmBlockPalette GetPalette()
    {
        return GetDefaultgPalette();
    }

    public static int GetNextID(int _ID, int _shift)
    {
        return GetDefaultgPalette().GetNextItem(_ID, _shift);
    }

    public static bool IsVisibleLayer(BtmLevel _level, BtmLayer.eBtmLayerType _layerType)
    {
        LayerAttributes layerAttrib;
        if (GetLayerAttributes(_level, _layerType, out layerAttrib))
        {
            return layerAttrib.Visible;
        }
        else
        {
            return false;
        }
    }

    public static bool GetLayerAttributes(BtmLevel _level, BtmLayer.eBtmLayerType _layerType, out LayerAttributes _attributes)
    {
        if (_level.Main.m_editorLayerPalette != null)
        {
            BtmLayerPalette palette = _level.Main.m_editorLayerPalette;
            _attributes = palette.m_layersAttributes[(int)_layerType];
            return true;
        }
        _attributes = null;
        return false;
    }

    public static int GetNextVisibleLayer(BtmLevel _level, BtmLayer.eBtmLayerType _layerType, int _shift)
    {
        // Only the sign of _shift matters, so the search always moves one layer at a time.
        _shift = (_shift > 0 ? 1 : -1);

        if (_level.Main.m_editorLayerPalette != null)
        {
            BtmLayerPalette palette = _level.Main.m_editorLayerPalette;
            int id = (int)_layerType;
            int idRes = id;
            int idNext = id;
            int totalLayerCount = Enum.GetNames(typeof(BtmLayer.eBtmLayerType)).Length;
            // Walks at most one full lap, wrapping at both ends, and treats layer values as the
            // range 0 to count minus 1. With 4 layers, starting at 3 and moving forward, the first
            // candidate is 0. If no layer qualifies, the starting layer is returned.
            for (int c = totalLayerCount, i = 0; i < c; i++)
            {
                idNext += _shift;
                if (idNext < 0)
                {
                    idNext = totalLayerCount - 1;
                }
                else if (idNext >= totalLayerCount)
                {
                    idNext = 0;
                }
                LayerAttributes att = palette.m_layersAttributes[idNext];
                if (att.Visible && att.AnyActorVisible)
                {
                    idRes = idNext;
                    break;
                }
            }
            return idRes;
        }
        return -1;
    }

    public static int GetActorIdLayer(BtmLevel _level, BtmLayer.eBtmLayerType _layerType, ActorBase _actor)
    {
        int id = -1;
        BtmBlockPalette gameplayPalette = GetDefaultgPalette();
        if (_level.Main.m_editorLayerPalette != null)
        {
            BtmLayerPalette palette = _level.Main.m_editorLayerPalette;
            LayerAttributes att = palette.m_layersAttributes[(int)_layerType];
            if (att.Visible)
            {
                // Scans the palette indices whose actors are visible in this layer. An actor whose
                // ID is SkinnedID matches the first such index and yields SkinnedID. Any other
                // actor's own ID is returned only if that index is visible, and -1 means there was
                // no match.
                for (int ci = 0; ci < gameplayPalette.GetItemCount(); ci++)
                {
                    if (att.m_actorVisibility[ci] && actorIdMatch(ci, _actor.ID, ref id))
                    {
                        break;
                    }
                }
            }
        }
        return id;
    }

    private static bool actorIdMatch(int _index, int _actorID, ref int _idRes)
    {
        if (_actorID == _index)
        {
            _idRes = _index;
            return true;
        }
        else if (_actorID == SkinnedID)
        {
            // Handle Skins
            if (_actorID == SkinnedID)
            {
                _idRes = SkinnedID;
                return true;
            }
        }
        return false;
    }

    public static bool IsVisibleID(BtmLevel _level, BtmLayer.eBtmLayerType _layerType, int _ID)
    {
        if (_level.Main.m_editorLayerPalette != null)
        {
            BtmLayerPalette palette = _level.Main.m_editorLayerPalette;     
            LayerAttributes att = palette.m_layersAttributes[(int)_layerType];
            if (att.Visible)
            {
                return att.m_actorVisibility[_ID];
            }
        }
        return false;
    }

    public static int GetNextVisibleID(BtmLevel _level, BtmLayer.eBtmLayerType _layerType, int _nextToID, int _shift)
    {
		BtmBlockPalette gameplayPalette = GetDefaultgPalette();
        if (_level.Main.m_editorLayerPalette != null)
        {
			BtmLayerPalette palette = _level.Main.m_editorLayerPalette;
            LayerAttributes att = palette.m_layersAttributes[(int)_layerType];
            // Tries offsets _shift, then one step further in the direction of _shift, and so on,
            // once per palette item. With _shift 1 it asks GetNextItem for offsets 1, 2, 3 and
            // returns the first visible result, or _nextToID when none is visible.
            if (att.m_layerVisibility)
            {
				int count = gameplayPalette.GetItemCount();
				int s = _shift;
				int signs = (_shift > 0 ? 1 : -1);

				for (int i = 0; i < count; i++)
				{
					int id = gameplayPalette.GetNextItem(_nextToID, s);
					if (att.m_actorVisibility[id])
					{
						return id;
					}
					s += signs;
				}
            }
        }
        else
        {
            Debug.LogError("No Layer Palette specified");
            return _nextToID;
        }

		return _nextToID;
    }

    public static ActorBase GetActorModel(int _ID)
    {
		ActorBase referenceActor;
        // SkinnedID stands for the current level's skin, so the model comes from
        // BtmMain.Instance.Level.SkinID.
        if (_ID == SkinnedID) // Handle skins
        {
            referenceActor = GetDefaultgPalette().GetItem(BtmMain.Instance.Level.SkinID);
        }
        else
        {
            referenceActor = GetDefaultgPalette().GetItem(_ID);
        }
		return referenceActor;
    }

    public static ActorBase CreateActor(int _ID, float _x, float _y, BtmLevel _level, BtmLayer.eBtmLayerType _layerID, bool _bRegister = true, bool _bForceAttachToLevelRoot = false)
    {
        ActorBase referenceActor = GetActorModel(_ID);

		ActorBase actor = (ActorBase)UnityEngine.Object.Instantiate(referenceActor);
        // The clone keeps the ID as given, so a skinned actor still reports SkinnedID while its
        // Prefab is the resolved skin model.
        actor.ID = _ID;
		actor.Prefab = referenceActor;
        actor.Level = _level;
		actor.x = _x;
		actor.y = _y;
		actor.LayerID = _layerID;
        actor.Init();

		// Registering takes priority, so _bForceAttachToLevelRoot only matters when _bRegister is
		// false. With both false, this method does not attach the actor at all.
		if (_bRegister == true)
		{
			actor.AllowRegister(true);
			actor.Register();
		}
		else if (_bForceAttachToLevelRoot == true)
		{
			actor.AllowRegister(true);
			actor.AttachToLevelRoot();
		}

        actor.ForceSyncTransform(false);
        return actor;
    }

    public static ActorBase CreateActor(int _ID, float _x, float _y, BtmLevel _level, BtmLayer _layer, bool _bRegister = true)
    {
		// A null layer falls back to BLT_Physics, and this overload never forces attachment to the
		// level root.
		return CreateActor(_ID, _x, _y, _level, _layer != null ? _layer.Type : BtmLayer.eBtmLayerType.BLT_Physics, _bRegister, false);
	}

    public static ActorBase CreateDummyActor(int _ID)
    {
        ActorBase referenceActor = GetActorModel(_ID);

		ActorBase actor = (ActorBase)UnityEngine.Object.Instantiate(referenceActor);
        actor.ID = _ID;
		actor.Prefab = referenceActor;
        actor.Level = null;
		actor.LayerID = BtmLayer.eBtmLayerType.BLT_Physics;
        actor.OnDummyActorCreated();
		return actor;
    }

    public static Transform CreateDummyActor(int _ID, Transform _parent)
    {
        ActorBase actor = CreateDummyActor(_ID);
        // When a VisualBase exists, only that child is kept: it is reparented under _parent, reset
        // to local identity, given the parent's Unity layer, and the rest of the actor is
        // destroyed by Unity at the end of the frame. Otherwise the whole actor's transform is
        // returned without being reparented.
        if (actor.VisualBase)
        {
            Transform _final = actor.VisualBase;
            _final.setParent(_parent);
            _final.setLocalIdentity();
            _final.setLayerRecursively(_parent.gameObject.layer);
            UnityEngine.Object.Destroy(actor.gameObject);
            return _final;
        }
        else
        {
            return actor.transform;
        }
    }

    public static void BuildDataBase(BtmLevel _level, out List<ActorBase> _database)
	{        
		// Templates are placed at (-20, -20), which falls in a negative cell index.
		float x = -20f;
		float y = -20f;

		_database = new List<ActorBase>(50);

        // Custom palette
        BtmBlockPalette gameplayPalette = GetDefaultgPalette();
		// The indexed branch needs both an indexer and an editor layer palette. It includes each
		// indexed ID that is either the level's skin or visible in some layer.
		if (gameplayPalette.m_indexer != null && gameplayPalette.m_indexer.indexer != null && _level.Main.m_editorLayerPalette != null)
		{
            BtmLayerPalette palette = _level.Main.m_editorLayerPalette;

            int dbSize = gameplayPalette.m_indexer.indexer.Length;

            for (int i = 0; i < dbSize; i++)
            {
                int idActor = gameplayPalette.m_indexer.indexer[i];
                BtmLayer.eBtmLayerType eSlotLayer = BtmLayer.eBtmLayerType.BLT_Physics;

                if (_level.SkinID == idActor || palette.IsSlotVisibleInAnyLayer(idActor, out eSlotLayer))
                {
                    // Handle skins
                    if (_level.SkinID == idActor)
                    {
                        // The skin's ID is swapped for SkinnedID, so CreateActor resolves the
                        // model through the level's SkinID.
                        idActor = BtmFactory.SkinnedID;
                    }
                    // Each actor is created with no level and without registration, then
                    // deactivated, so the entries act as inactive templates.
                    ActorBase pActor = BtmFactory.CreateActor(idActor, x, y, null, eSlotLayer, false);
                    pActor.gameObject.SetActive(false);
                    pActor.enabled = false;
                    _database.Add(pActor);
                }
            }
		}
		else
		{
			// Default palette
			Dictionary<int, ActorBase> elementsToCreate = new Dictionary<int, ActorBase>(50);

			LayerAttributes att;
			foreach (BtmLayer.eBtmLayerType eLayer in System.Enum.GetValues(typeof(BtmLayer.eBtmLayerType)))
			{
				// IsVisibleLayer and GetLayerAttributes both need an editor layer palette, so this
				// branch adds actors only when one exists.
				if (IsVisibleLayer(_level, eLayer))
				{
					if (GetLayerAttributes(_level, eLayer, out att) && att.Visible && att.AnyActorVisible)
					{
                        foreach (int slotId in BtmBlockPalette.SlotIds)
                        {
                            // The dictionary keeps one actor per slot ID, so a slot visible in
                            // several layers is created once, on the first visible layer in enum
                            // order.
                            if (att.m_actorVisibility[slotId] == true && elementsToCreate.ContainsKey(slotId) == false)
                            {
                                ActorBase pActor = BtmFactory.CreateActor(slotId, x, y, _level, eLayer, false);
                                pActor.enabled = false;
                                elementsToCreate.Add(slotId, pActor);
                                _database.Add(pActor);
                            }
                        }
					}
				}
			}			
		}
	}
}
