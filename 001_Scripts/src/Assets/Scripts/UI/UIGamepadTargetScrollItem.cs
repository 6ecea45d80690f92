/*
 * Gamepad target for an entry in a scroll list that forwards focus, input, direction and hotkey
 * calls to the target component on m_focus. It is always valid but never a start target, so the
 * manager's start search never picks it; focus must come from elsewhere, such as a neighbour
 * returned by OnDirection. Awake finds the focus target and Start registers with UIGamepadManager.
 */
using UnityEngine;

public class UIGamepadTargetScrollItem : MonoBehaviour, IUIGamepadTarget
{
	private UIBistateInteractivePanel m_panel;
	private IUIGamepadTarget m_focusTarget;
	
	public GameObject m_focus;
	
	// ---------------------------------------------

	void Awake()
	{
		// m_focus must be set to an object with an IUIGamepadTarget component before any forwarded
		// call runs.
		m_focusTarget = GetTarget(m_focus);
	}
	
	void Start()
	{
		UIGamepadManager.Register(this);
	}
	
	void OnDestroy()
	{
		UIGamepadManager.Unregister(this);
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
			return false;
		}
	}
	
	public void OnEvent(POINTER_INFO.INPUT_EVENT _event)
	{
		m_focusTarget.OnEvent(_event);
	}
	
	public void OnFocus()
	{
		m_focusTarget.OnFocus();
	}
	
	public void OnLostFocus()
	{
		m_focusTarget.OnLostFocus();
	}
	
	public IUIGamepadTarget OnDirection(GamepadTargetDirection _direction)
	{
		return m_focusTarget.OnDirection(_direction);
	}
	
	public int NumHotkeys
	{get {return m_focusTarget.NumHotkeys;}}
	
	public IUIGamepadHotkey GetHotkey(int _index)
	{
		return m_focusTarget.GetHotkey(_index);
	}
	
	// Internal ------------------------------------
	
	private IUIGamepadTarget GetTarget(GameObject _obj)
	{
		if (_obj != null)
		{
			return (IUIGamepadTarget) _obj.GetComponent(typeof(IUIGamepadTarget));
		}
		
		return null;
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
