/*
 * Places and removes a decoration object on slime ground blocks, with at most one per block and
 * direction. SpawnStickDecorator reuses the block's existing entry first, then a pooled object,
 * then a new copy of the palette model. It places the object with per-direction offsets and
 * rotations. UnspawnStickDecorator hides the object and returns it to the pool. After a rewind
 * load, onRewindLoadEnd removes each decoration whose neighbouring physics cell is empty. The
 * constructor subscribes to a static event, so Dispose must be called to unsubscribe.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BtmSlimeGroundStickManager : IDisposable
{
    private BtmLevel m_level;
    private GameObject m_spawnModel;
    /// <summary>
    /// Indexed by (int)eDirection and added to the block position in SpawnStickDecorator; the order
    /// must match Angles and eDirection.
    /// </summary>
    private static Vector3[] Offsets = 
    {
        //Right
        new Vector3(0.1803131f, 0.337265f, 0),
        //Left
        new Vector3(0.1803131f,-0.662735f,0),
        //Up
        new Vector3(-0.340683f,   -0.2247849f,0),
        //Down
        new Vector3(0.659317f, -0.2247849f, 0)
    };

    /// <summary>
    /// Z rotations in degrees, using the same index as Offsets.
    /// </summary>
    private static Vector3[] Angles = 
    {
        //Right
        new Vector3(0,0,180),
        //Left
        new Vector3(0,0,0),
        //Up
        new Vector3(0,0,270),
        //Down
        new Vector3(0,0,90)
    };
    
    /// <summary>
    /// One map per direction (index = (int)eDirection), from block to its decoration, so a block
    /// can hold up to four decorations.
    /// </summary>
    private Dictionary<BtmBlockBase, GameObject>[] m_directionalSpawn;
    /// <summary>
    /// Filled only by UnspawnStickDecorator with inactive objects under the level root.
    /// </summary>
    private Stack<GameObject> m_pool = new Stack<GameObject>(10);

    /// <summary>
    /// Scratch map filled and cleared once per direction, so entries are never removed from
    /// m_directionalSpawn while it is being enumerated.
    /// </summary>
    private Dictionary<BtmBlockBase, GameObject> m_toUndo = new Dictionary<BtmBlockBase, GameObject>(10);
    
    public BtmSlimeGroundStickManager(BtmLevel _level)
    {
        m_level = _level;

        m_directionalSpawn = new Dictionary<BtmBlockBase, GameObject>[4];
        for (int i = 0; i < 4; i++)
        {
            m_directionalSpawn[i] = new Dictionary<BtmBlockBase, GameObject>(10);
        }

        m_spawnModel = m_level.Main.GameplayTable.m_decorationPalette.GetItem((int)eDecorationSlot.SlimeStickPlayground);

        // The static event keeps a reference to this manager until Dispose unsubscribes it.
        registerRewindCallbacks();
    }

    public void Dispose()
    {
        unregisterRewindCallbacks();
    }

    private void registerRewindCallbacks()
    {
        BtmRewind.onRewindLoadEnd += onRewindLoadEnd;
    }

    private void unregisterRewindCallbacks()
    {
        BtmRewind.onRewindLoadEnd -= onRewindLoadEnd;
    }

    private void onRewindLoadEnd()
    {
        eDirection dir;
        // The loop index is both the eDirection value and the row of ActorBase.Neighbour.
        for(int i = 0 ; i < 4 ; ++i)
        {
            dir = (eDirection) i;
            
            foreach (var pair in m_directionalSpawn[i])
            {
                //right, left, up, down
                int lineiId = pair.Key.GlobalLiID;
                int colId = pair.Key.GlobalCoID;

                ActorBase actor = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, lineiId, colId);
                
                lineiId = lineiId + ActorBase.Neighbour[i, 1];
                colId += ActorBase.Neighbour[i, 0];

                actor = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, lineiId, colId);


                if (actor == null)
                {
                    m_toUndo.Add(pair.Key, pair.Value);
                }
            }

            if (m_toUndo.Count > 0)
            {
                // Removal runs after the enumeration because UnspawnStickDecorator removes from
                // m_directionalSpawn[i], which would throw inside the foreach above.
                foreach (var pair in m_toUndo)
                {
                    UnspawnStickDecorator(pair.Key, dir);
                }
            }
            
            m_toUndo.Clear();
        }
    }

    public void SpawnStickDecorator(BtmBlockBase _slimeGround, eDirection _dir)
    {
        if (_dir == eDirection.Unknown) return;
        int direction = (int) _dir;
        
        GameObject addToThis = null;
        
        // An existing decoration is only re-enabled; its position and parent are left unchanged.
        if (m_directionalSpawn[direction].TryGetValue(_slimeGround, out addToThis))
        {
            addToThis.SetActive(true);
            return;
        }

        Transform obj;
        if (m_pool.Count > 0)
        {
            addToThis = m_pool.Pop();
            obj = addToThis.transform;
        }
        else
        {
            addToThis = UnityEngine.Object.Instantiate(m_spawnModel) as GameObject;
            obj = addToThis.transform;
            obj.parent = m_level.Root;
        }

        BtmLevelScreen screen = _slimeGround.getScreen();
        if (screen != null)
        {
            // Blocks on a screen get their decoration parented to that screen's root instead of
            // the level root.
            obj.parent = screen.Root;
        }

        Vector3 pos = _slimeGround.position + Offsets[direction];
        pos.z = -4.5f;
        obj.position = pos;
        obj.eulerAngles = Angles[direction];
        
        addToThis.SetActive(true);
        
        // Reached only after the TryGetValue miss above, so Add never meets a duplicate key.
        m_directionalSpawn[direction].Add(_slimeGround, addToThis);
    }

    public void UnspawnStickDecorator(BtmBlockBase _slimeGround, eDirection _dir)
    {
        if (_dir == eDirection.Unknown) return;
        GameObject removeThis;

        // Does nothing when no decoration is registered, so a second call for the same pair has no
        // effect.
        if (m_directionalSpawn[(int)_dir].TryGetValue(_slimeGround, out removeThis))
        {
            m_directionalSpawn[(int)_dir].Remove(_slimeGround);
            m_pool.Push(removeThis);
            
            removeThis.SetActive(false);
            // Back under the level root while pooled, so it no longer follows a screen.
            removeThis.transform.parent = m_level.Root;

        }
    }
}
