using System.Collections;
using System.Collections.Generic;

// A set that keeps its items in the order they were added.
public class SetList<T> : IEnumerable<T>
{
	public SetList()
	{
		m_items = new List<T>();
		m_set = new HashSet<T>();
	}

	public SetList(SetList<T> _copy)
	{
		m_items = new List<T>(_copy.m_items);
		m_set = new HashSet<T>(_copy.m_set);
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	public void Add(T _item)
	{
		if (m_set.Add(_item))
		{
			m_items.Add(_item);
		}
	}

	public bool Contains(T _item)
	{
		return m_set.Contains(_item);
	}

	public List<T>.Enumerator GetEnumerator()
	{
		return m_items.GetEnumerator();
	}

	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		return m_items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return m_items.GetEnumerator();
	}

	private List<T> m_items;
	private HashSet<T> m_set;
}
