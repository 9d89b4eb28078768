using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class BtmGrid<T> : IEnumerable<T>, IEnumerable
{
	private T[,] m_regularGrid;

	private int m_li;
	private int m_co;

	public BtmGrid(int _li, int _co)
	{
		m_li = _li;
		m_co = _co;
		m_regularGrid = new T[_li,_co];
	}

//-------------------------------------------------------------------------------------------------------------------

	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		for (int li = 0; li < LineCount; li++)
		{
			for (int co = 0; co < ColumnCount; co++)
			{
				yield return GetElemAt(li, co);
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		for (int li = 0; li < LineCount; li++)
		{
			for (int co = 0; co < ColumnCount; co++)
			{
				yield return GetElemAt(li, co);
			}
		}
	}

//-------------------------------------------------------------------------------------------------------------------

	public int LineCount { get { return m_li; } }
	public int ColumnCount { get { return m_co; } }

	//-----------------------------------------------------------------

	public void Register(T _elem, int _li, int _co)
	{
		SetElemAt(_elem, _li, _co);
	}

	public void Unregister(T _elem, int _li, int _co)
	{
		SetElemAt(default(T), _li, _co);
	}

	/// <summary>
	/// Clears every cell equal to _elem, so an element registered in several cells is removed from
	/// all of them.
	/// </summary>
	public void UnregisterBruteForce(T _elem)
	{
		for (int c = 0; c < ColumnCount; c++)
		{
			for (int i = 0; i < LineCount; i++)
			{
				if (_elem.Equals(m_regularGrid[i, c]) == true)
				{
					m_regularGrid[i, c] = default(T);
				}
			}	
		}
	}

	//-----------------------------------------------------------------

    public T GetElemAtSafe(int _li, int _co)
    {
        // Out-of-range coordinates yield default(T) instead of the IndexOutOfRangeException that
        // GetElemAt would throw.
        if (_li < 0 || _co < 0 || _li >= m_li || _co >= m_co)
        {
            return default(T);
        }
        return GetElemAt(_li, _co);
    }

    public T GetElemAt(int _li, int _co)
	{
		return m_regularGrid[_li, _co];
	}

	public void SetElemAt(T _elem, int _li, int _co)
	{
		m_regularGrid[_li, _co] = _elem;
	}

	//-----------------------------------------------------------------

	public void ShiftElem(int _realShiftLi, int _realShiftCo)
	{
		if (_realShiftLi < 0 || _realShiftCo < 0)
		{
			Debug.LogError("Cannot shift grid");
			return;
		}

		if (_realShiftLi == 0 && _realShiftCo == 0)
		{
			return;
		}

        int li, co;
		for (int i = m_li - 1; i >= 0; i--)
		{
			for (int c = m_co - 1; c >= 0; c--)
			{
				li = i + _realShiftLi;
				co = c + _realShiftCo;

                // Targets past the last line or column are dropped, and the source cell is cleared
                // either way.
                if (li < m_li && co < m_co)
                {
					m_regularGrid[li, co] = m_regularGrid[i, c];
                }
				m_regularGrid[i, c] = default(T);
			}
		}
	}

	//-----------------------------------------------------------------

	public void IncreaseSize(int _li, int _co)
	{
		if (_li < 0)
		{
			_li = 0;
		}

		if (_co < 0)
		{
			_co = 0;
		}

		// Negative growth is treated as zero, and the counts change only when the array is
		// actually resized.
		if (_li > 0 || _co > 0)
		{
			BtmUtil.ResizeArray(ref m_regularGrid, m_li + _li, m_co + _co, true);
			m_li += _li;
			m_co += _co;
		}
	}
}
