// Stand-in for EZ GUI's UIScrollList, UIListItemContainer and PrefabListItem: the list keeps its items (instantiated from prefabs), its scroll position and the snapped item, and calls item-snapped delegates when the snapped item changes.
using System.Collections.Generic;
using UnityEngine;

public class PrefabListItem
{
	public GameObject item;
}

public class UIListItemContainer : ControlBase, IUIListObject, IUIContainer
{
	protected int m_index;
	protected UIScrollList m_list;

	public int Index
	{
		get { return m_index; }
		set { m_index = value; }
	}

	public void SetList(UIScrollList list)
	{
		m_list = list;
	}

	public UIScrollList GetScrollList()
	{
		return m_list;
	}
}

public class UIScrollList : MonoBehaviour, IUIObject
{
	public enum ORIENTATION
	{
		HORIZONTAL,
		VERTICAL
	}

	public delegate void ItemSnappedDelegate(IUIListObject item);

	public ORIENTATION orientation = ORIENTATION.HORIZONTAL;
	public float itemSpacing = 1f;
	public PrefabListItem[] prefabItems = new PrefabListItem[0];
	protected List<IUIListObject> m_items = new List<IUIListObject>();
	protected IUIListObject m_snappedItem;
	protected float m_scrollPos;
	protected bool m_controlIsEnabled = true;
	protected ItemSnappedDelegate m_itemSnappedDel;

	public int Count
	{
		get { return m_items.Count; }
	}

	public IUIListObject SnappedItem
	{
		get { return m_snappedItem; }
	}

	// 0 at the first item, 1 at the last.
	public float ScrollPosition
	{
		get { return m_scrollPos; }
		set { m_scrollPos = value < 0f ? 0f : (value > 1f ? 1f : value); }
	}

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public IUIListObject CreateItem(GameObject prefab)
	{
		if (prefab == null)
			return null;
		GameObject go = Instantiate(prefab) as GameObject;
		if (go == null)
			return null;
		IUIListObject item = go.GetComponent(typeof(IUIListObject)) as IUIListObject;
		if (item == null)
		{
			Debug.LogError("The prefab \"" + prefab.name + "\" has no IUIListObject component (e.g. UIListItemContainer).");
			Destroy(go);
			return null;
		}
		go.transform.parent = transform;
		m_items.Add(item);
		item.SetList(this);
		PositionItems();
		return item;
	}

	public IUIListObject GetItem(int index)
	{
		if (index < 0 || index >= m_items.Count)
			return null;
		return m_items[index];
	}

	public void RemoveItem(int index, bool destroy)
	{
		if (index < 0 || index >= m_items.Count)
			return;
		IUIListObject item = m_items[index];
		m_items.RemoveAt(index);
		if (m_snappedItem == item)
			m_snappedItem = null;
		item.SetList(null);
		if (destroy)
			Destroy(item.gameObject);
		PositionItems();
	}

	public void ClearList(bool destroy)
	{
		while (m_items.Count > 0)
			RemoveItem(m_items.Count - 1, destroy);
		m_scrollPos = 0f;
	}

	public void ScrollToItem(int index, float scrollTime)
	{
		if (index < 0 || index >= m_items.Count)
			return;
		m_scrollPos = m_items.Count > 1 ? (float)index / (m_items.Count - 1) : 0f;
		IUIListObject item = m_items[index];
		if (item != m_snappedItem)
		{
			m_snappedItem = item;
			if (m_itemSnappedDel != null)
				m_itemSnappedDel(item);
		}
	}

	public void ScrollToItem(IUIListObject item, float scrollTime)
	{
		ScrollToItem(m_items.IndexOf(item), scrollTime);
	}

	public void AddItemSnappedDelegate(ItemSnappedDelegate del)
	{
		m_itemSnappedDel += del;
	}

	public void RemoveItemSnappedDelegate(ItemSnappedDelegate del)
	{
		m_itemSnappedDel -= del;
	}

	public void OnInput(POINTER_INFO ptr)
	{
	}

	// Lays the items out one after another along the list, itemSpacing apart, and renumbers them.
	private void PositionItems()
	{
		for (int i = 0; i < m_items.Count; ++i)
		{
			IUIListObject item = m_items[i];
			item.Index = i;
			float offset = i * itemSpacing;
			item.transform.localPosition = (orientation == ORIENTATION.HORIZONTAL) ? new Vector3(offset, 0f, 0f) : new Vector3(0f, -offset, 0f);
		}
	}

	GameObject IUIObject.gameObject
	{
		get { return gameObject; }
	}

	Transform IUIObject.transform
	{
		get { return transform; }
	}
}
