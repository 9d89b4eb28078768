using System;
using System.Collections.Generic;
using UnityEngine;

public class BtmBlockInventory
{
    protected Psychobot m_owner;

    protected Dictionary<int, int> m_items; // possede la reserve de chaque block. Si improve permet de stocker plusieurs meme block, sinon bloque l ajout de plus
    protected Stack<int> m_itemIDs; // contient toute les block en ordre
    protected int m_lastItemIdAdded = -1;

    public BtmBlockInventory(Psychobot _owner)
    {
        m_owner = _owner;
        m_items = new Dictionary<int, int>(10);
        m_itemIDs = new Stack<int>(10);
    }

    /// <summary>
    /// A MaxItemInInventory of 0 means no limit, so IsFull is then never true and CanAddItem always
    /// passes.
    /// </summary>
    public int MaxSize { get { return m_owner.MaxItemInInventory; } }

    public void Clear()
    {
        // m_lastItemIdAdded is not reset here.
        m_items.Clear();
        m_itemIDs.Clear();
    }

    public bool HaveItem()
    {
        return m_itemIDs.Count > 0;
    }

    public bool IsFull()
    {
        return (m_owner.MaxItemInInventory != 0 && m_itemIDs.Count >= m_owner.MaxItemInInventory);
    }

    public bool CanAddItem(int _ID)
    {
        if (m_owner.MaxItemInInventory == 0)
        {
            return true;
        }

        return (m_itemIDs.Count < m_owner.MaxItemInInventory);
    }

    /// <summary> Add an item to the inventory if possible. </summary>
    public bool AddItem(int _ID)
    {
        if (CanAddItem(_ID))
        {
            // The per-ID count must rise with every push so that PopItem can decrement it for each
            // entry on the stack.
            if (m_items.ContainsKey(_ID) == false)
            {
                m_items.Add(_ID, 1);
            }
            else
            {
                m_items[_ID]++;
            }
            m_lastItemIdAdded = _ID;
            m_itemIDs.Push(_ID);
            return true;
        }
        return false;
    }

    /// <summary> Return the first block ID in the inventory, -1 if none are available </summary>
    public int PopItem()
    {
        int blockID = -1;

        if (m_itemIDs.Count > 0)
        {
            // The stack is LIFO, so this returns the most recently added ID. On a count mismatch
            // the popped ID is still returned after logging.
            blockID = m_itemIDs.Pop();
            if (m_items.ContainsKey(blockID) && m_items[blockID] > 0)
            {
                m_items[blockID]--;
            }
            else
            {
                Debug.LogError("Sync error between stack and dictionnary");
            }
        }
        return blockID;
    }
}
