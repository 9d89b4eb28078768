/*
 * Keeps a serialized array of items indexed by the values of an enum and sized by the number of
 * names in that enum. Editor helpers grow the array, fill null slots with new instances and shift
 * items to insert or remove a slot. Readers fetch items by int or enum value and step through
 * indexes with wraparound.
 */
using System;
using UnityEngine;

public class PaletteTemplate<Type,Enum> : ScriptableObject
    where Type : new()
    where Enum : struct, IConvertible
{
    /// <summary>
    /// This counts enum names, not the highest value, so an enum with gaps has values at or beyond
    /// this default length.
    /// </summary>
    public static int NumSlots = System.Enum.GetNames(typeof(Enum)).Length;

	public bool CheckSize()
	{
        if (m_palette.Length < NumSlots)
        {
            Array.Resize<Type>(ref m_palette, NumSlots);
            return true;
        }
        return false;
	}

    public void CheckEmptySlot()
    {
        for (int i = 0; i < m_palette.Length; i += 1)
        {
            if (Equals(m_palette[i], default(Type)))
            {
                // For reference types default is null, so a fresh instance is built. For value
                // types the slot is left at its default.
                m_palette[i] = (default(Type) == null) ? new Type() : default(Type);
            }
        }
    }

    public bool CheckSize(int _minimumSize)
	{
        if (m_palette.Length < _minimumSize)
        {
            Array.Resize<Type>(ref m_palette, _minimumSize);
            return true;
        }
        return false;
	}
	
    public void ShiftFrom( int _shiftFrom , bool _shiftRight )
    {
        // Shifting right moves items from _shiftFrom up one place, drops the last one and clears
        // _shiftFrom. Shifting left, with length 4 and _shiftFrom 2, turns [a,b,c,d] into
        // [a,c,d,empty] and overwrites the item at _shiftFrom-1. A left shift from 0 does nothing.
        if (_shiftRight)
        {
            for (int j = m_palette.Length - 2; j >= _shiftFrom; j--)
            {
                m_palette[j + 1] = m_palette[j];
            }
            m_palette[_shiftFrom] = default(Type);
        }
        else
        {
            if (_shiftFrom > 0)
            {
                for (int k = _shiftFrom; k < m_palette.Length; k++)
                {
                    m_palette[k - 1] = m_palette[k];
                }
                m_palette[m_palette.Length - 1] = default(Type);
            }
        }
        // Slots cleared by the shift are refilled so no reference slot stays null.
        CheckEmptySlot();
    }
	
	public void SetItem(int _ID, Type _item)
	{
		m_palette[_ID] = _item;
	}
	
	public Type GetItem(int _ID)
	{
		// A null array or an index past the end gives default. A negative index is not checked and
		// throws.
		if ((m_palette == null) || (_ID >= m_palette.Length))
		{
            return default(Type);
		}
		
		return m_palette[ _ID ];
	}

    public Type GetItem(Enum _enumID)
    {
        return GetItem(Convert.ToInt32(_enumID));
    }

    public int GetNextItem( int _ID , int _shift )
	{
		int len = m_palette.Length;
		int nextItem = _ID + _shift;
		
		// Negative results wrap from the end. With len 5, _ID 1 and _shift -3, the sum is -2,
		// which becomes 1, then 1 % 5 = 1, then 5-1-1 = 3. That is the same as -2 mod 5.
		if( nextItem < 0 )
		{
			nextItem = -nextItem - 1;
			nextItem %= len;
			nextItem = len-1 - nextItem;
		}
		else if( nextItem >= len )
		{ 
			// An index at or past the end wraps around: with len 5, 7 becomes 2. A zero-length
			// palette throws here.
			nextItem %= len;
		}
		
		return nextItem;
	}
	
	public int GetItemCount()
	{
		return m_palette.Length;
	}

    [SerializeField]
    Type[] m_palette = new Type[NumSlots];
}
