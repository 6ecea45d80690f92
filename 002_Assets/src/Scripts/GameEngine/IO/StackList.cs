using System;
using System.Collections.Generic;

// A stack kept in a list: the top is the last item.
public class StackList<T>
{
	public StackList()
	{
		m_items = new List<T>();
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	public void Push(T _item)
	{
		m_items.Add(_item);
	}

	public T Peek()
	{
		if (m_items.Count == 0)
		{
			throw new InvalidOperationException("StackList is empty");
		}
		return m_items[m_items.Count - 1];
	}

	public T Pop()
	{
		T item = Peek();
		m_items.RemoveAt(m_items.Count - 1);
		return item;
	}

	private List<T> m_items;
}
