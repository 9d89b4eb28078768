using System;

// A list of fixed capacity for the rewind frames. Indices keep counting up as items are added:
// item i sits in slot i % capacity, so once the list is full each new item replaces the oldest one.
public class CircularList<T>
{
	private readonly T[] m_items;
	private int m_first; // oldest index still held
	private int m_count; // next index to add

	public CircularList(int _capacity)
	{
		m_items = new T[_capacity];
	}

	public void add(T _item)
	{
		m_items[m_count % m_items.Length] = _item;
		m_count++;
		if (m_count - m_first > m_items.Length)
		{
			m_first = m_count - m_items.Length;
		}
	}

	// an index not added yet, or already replaced by a newer item, is out of range
	public T this[int _index]
	{
		get
		{
			if (_index < m_first || _index >= m_count)
			{
				throw new ArgumentOutOfRangeException("_index", _index, "not held by the list");
			}
			return m_items[_index % m_items.Length];
		}
	}

	// drops the items from index _count on: the next add takes index _count
	public void truncate(int _count)
	{
		for (int i = Math.Max(_count, m_first); i < m_count; i++)
		{
			m_items[i % m_items.Length] = default(T);
		}
		if (_count < m_count)
		{
			m_count = _count;
			m_first = Math.Min(m_first, _count);
		}
	}
}
