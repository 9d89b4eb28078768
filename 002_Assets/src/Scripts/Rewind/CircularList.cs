using System;

// A list of fixed capacity for the rewind frames: item i sits in slot i % capacity, so once the list is full
// index i and i + capacity share a slot (the rewind starts its key frames again at 0 then).
public class CircularList<T>
{
	private readonly T[] m_items;
	private int m_count; // next index to add

	public CircularList(int _capacity)
	{
		// A capacity of 0 makes add throw DivideByZeroException.
		m_items = new T[_capacity];
	}

	public void add(T _item)
	{
		m_items[m_count % m_items.Length] = _item;
		m_count++;
	}

	// an index not added yet is out of range
	public T this[int _index]
	{
		get
		{
			if (_index < 0 || _index >= m_count)
			{
				throw new ArgumentOutOfRangeException("_index", _index, "not held by the list");
			}
			// Past capacity an old index reads a newer item: with capacity 4 after 6 adds, indexes
			// 1 and 5 both give the sixth.
			return m_items[_index % m_items.Length];
		}
	}

	// drops the items from index _count on: the next add takes index _count
	public void truncate(int _count)
	{
		if (_count < m_count)
		{
			m_count = _count;
		}
	}
}
