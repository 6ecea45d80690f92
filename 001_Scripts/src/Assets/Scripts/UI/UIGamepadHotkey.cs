using UnityEngine;

// A gamepad button that drives an EZ GUI control as if it were pressed.
// Registered with UIGamepadManager as a global hotkey of its layer, unless a subclass skips the registration
// (hotkeys owned by a target, in UIGamepadTargetSimple.m_hotkeys, are polled through that target instead).
public class UIGamepadHotkey : MonoBehaviour, IUIGamepadHotkey
{
	private IUIObject m_control;
	private bool m_registered;
	
	public string m_hotkeyName;
	public int m_hotkeyLayer;
	public GameObject m_target;
	
	// ---------------------------------------------
	
	protected virtual void Start()
	{
		UIGamepadManager.Register(this);
		m_registered = true;
	}
	
	void OnDestroy()
	{
		if (m_registered)
		{
			UIGamepadManager.Unregister(this);
			m_registered = false;
		}
	}
	
	// IUIGamepadHotkey Interface ------------------
	
	public bool IsHotkeyActive
	{get {return enabled && gameObject.active;}}
	
	public int HotkeyLayer
	{get {return m_hotkeyLayer;}}
	
	public string HotkeyName
	{get {return m_hotkeyName;}}
	
	public virtual void OnEvent(POINTER_INFO.INPUT_EVENT _event)
	{
		IUIObject control = Control;
		if (control != null && control.controlIsEnabled && IsHotkeyActive)
		{
			POINTER_INFO info = new POINTER_INFO();
			info.evt = _event;
			control.OnInput(info);
		}
	}
	
	// Internal ------------------------------------
	
	private IUIObject Control
	{
		get
		{
			if (m_control == null)
			{
				GameObject control = (m_target != null) ? m_target : gameObject;
				m_control = (IUIObject) control.GetComponent(typeof(IUIObject));
			}
			return m_control;
		}
	}
}
