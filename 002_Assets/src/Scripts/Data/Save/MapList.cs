using System;
using System.Collections;
using System.Collections.Generic;

// An ordered map: items keep the order they were added in and can be reached by key or by index.
public class MapList<K, V> : IEnumerable<MapList<K, V>.Item>
{
	public struct Item
	{
		public Item(K _key, V _value)
		{
			m_key = _key;
			m_value = _value;
		}

		public K Key { get { return m_key; } }
		public V Value { get { return m_value; } }

		private K m_key;
		private V m_value;
	}

	public MapList()
	{
		m_items = new List<Item>();
		m_indices = new Dictionary<K, int>();
	}

	public MapList(int _capacity)
	{
		m_items = new List<Item>(_capacity);
		m_indices = new Dictionary<K, int>(_capacity);
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	public void Add(K _key, V _value)
	{
		if (!TryAdd(_key, _value))
		{
			throw new ArgumentException("An item with the same key has already been added: " + _key);
		}
	}

	public bool TryAdd(K _key, V _value)
	{
		if (m_indices.ContainsKey(_key))
		{
			return false;
		}

		m_indices.Add(_key, m_items.Count);
		m_items.Add(new Item(_key, _value));
		return true;
	}

	public bool TryGetValue(K _key, out V o_value)
	{
		int index;
		if (m_indices.TryGetValue(_key, out index))
		{
			o_value = m_items[index].Value;
			return true;
		}

		o_value = default(V);
		return false;
	}

	public int GetIndexOf(K _key)
	{
		int index;
		return m_indices.TryGetValue(_key, out index) ? index : -1;
	}

	public V GetValueByIndex(int _index)
	{
		return m_items[_index].Value;
	}

	public void SetValueByIndex(int _index, V _value)
	{
		m_items[_index] = new Item(m_items[_index].Key, _value);
	}

	public void RemoveAt(int _index)
	{
		m_indices.Remove(m_items[_index].Key);
		m_items.RemoveAt(_index);

		// Items after the removed one move down by one.
		for (int i = _index; i < m_items.Count; ++i)
		{
			m_indices[m_items[i].Key] = i;
		}
	}

	public List<Item>.Enumerator GetEnumerator()
	{
		return m_items.GetEnumerator();
	}

	IEnumerator<Item> IEnumerable<Item>.GetEnumerator()
	{
		return m_items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return m_items.GetEnumerator();
	}

	private List<Item> m_items;
	private Dictionary<K, int> m_indices;
}
