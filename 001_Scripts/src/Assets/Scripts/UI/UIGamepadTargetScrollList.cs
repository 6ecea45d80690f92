using UnityEngine;
using System;

public class UIGamepadTargetScrollList : MonoBehaviour, IUIGamepadTarget
{
	private IUIGamepadTarget m_current;
	private IUIGamepadTarget[] m_directions;
	private UIScrollList m_scrollList;
	
	public GameObject m_up;
	public GameObject m_down;
	public GameObject m_left;
	public GameObject m_right;
	public bool m_validStart;
	
	// ---------------------------------------------
	
	void Awake()
	{
		m_scrollList = GetComponent<UIScrollList>();
		m_directions = new IUIGamepadTarget[System.Enum.GetValues(typeof(GamepadTargetDirection)).Length];
		m_directions[(int)GamepadTargetDirection.Up] = GetTarget(m_up);
		m_directions[(int)GamepadTargetDirection.Down] = GetTarget(m_down);
		m_directions[(int)GamepadTargetDirection.Left] = GetTarget(m_left);
		m_directions[(int)GamepadTargetDirection.Right] = GetTarget(m_right);
	}
	
	void Start()
	{
		UIGamepadManager.Register(this);
		m_scrollList.AddItemSnappedDelegate(OnItemSnapped);
	}
	
	void OnDestroy()
	{
		UIGamepadManager.Unregister(this);
		m_scrollList.RemoveItemSnappedDelegate(OnItemSnapped);
	}
	
	// IUIGamepadTarget Interface ------------------

	public bool IsValidTarget
	{get {return true;}}
	
	public int TargetLayer
	{get {return 0;}}
	
	public bool IsValidStart
	{
		get
		{
			return m_validStart;
		}
	}
	
	public void OnEvent(POINTER_INFO.INPUT_EVENT _event)
	{
		if (m_current != null)
		{
			m_current.OnEvent(_event);
		}
	}
	
	public void OnFocus()
	{
		ScrollList(GamepadTargetDirection.None);
	}
	
	public void OnLostFocus()
	{
		if (m_current != null)
		{
			m_current.OnLostFocus();
		}
	}
	
	public IUIGamepadTarget OnDirection(GamepadTargetDirection _direction)
	{
		// First forward the direction to the current target. It may have it's own scrolling or movement inside it.
		// If the movement is not handled then at this point, we should issue a target move and pass it back up.
		if (m_current != null)
		{
			// See if the child can handle the movement
			IUIGamepadTarget target = m_current.OnDirection(_direction);
			if (target != null)
			{
				// Child did not handle, we gotta take over now!
				m_current.OnLostFocus();
				m_current = target;
				m_current.OnFocus();
				
				UIGamepadManager.OnTargetMoved();
				
				return null;
			}
		}
		
		// We only accept left/right input, up/down must be sent along.
		// Hoping to make this panel a child of a larger thing, so no up/down stuff for here
		switch (_direction)
		{
		case GamepadTargetDirection.Left:
		case GamepadTargetDirection.Right:
			ScrollList(_direction);
			return null;
			
		default:
			return m_directions[(int)_direction];
		}
	}
	
	public int NumHotkeys
	{
		get
		{
			return m_current != null ? m_current.NumHotkeys : 0;
		}
	}
	
	public IUIGamepadHotkey GetHotkey(int _index)
	{
		return m_current != null ? m_current.GetHotkey(_index) : null;
	}
	
	// Internal ------------------------------------
	
	private void ScrollList(GamepadTargetDirection _direction)
	{
		IUIListObject snapped = m_scrollList.SnappedItem;
		int goTo = snapped != null ? snapped.Index : 0;
		
		if (snapped != null && _direction != GamepadTargetDirection.None)
		{
			goTo = snapped.Index + (_direction == GamepadTargetDirection.Right ? 1 : -1);
			
			// clamp back to the top
			goTo = Mathf.Clamp(goTo, 0, m_scrollList.Count - 1);
		
			UIGamepadManager.OnTargetMoved();
		}
		
		m_scrollList.ScrollToItem(goTo, 0.5f);
	}
	
	private IUIGamepadTarget GetTarget(GameObject _obj)
	{
		IUIGamepadTarget target = null; 
		if (_obj != null)
		{
			bool visible = _obj.active;
			_obj.active = true;
			target = (IUIGamepadTarget) _obj.GetComponent(typeof(IUIGamepadTarget));
			_obj.active = visible;
		}
		return target;
	}
	
	private void OnItemSnapped(IUIListObject _item)
	{
		if (_item != null && UIGamepadManager.IsGamepadActive)
		{
			IUIGamepadTarget src = GetTarget(_item.gameObject);
			if (src != m_current)
			{
				// Need to apply the focus to whatever is currently selected
				if (m_current != null)
				{
					m_current.OnLostFocus();
				}
				
				m_current = src;
				if (m_current != null)
				{
					m_current.OnFocus();
				}
			}
		}
	}
	
	// IUIGamepadTarget Implicit Interface ---------
	
	GameObject IUIGamepadTarget.gameObject
	{
		get
		{
			return gameObject;
		}
	}
	
	Transform IUIGamepadTarget.transform
	{
		get
		{
			return transform;
		}
	}
}
