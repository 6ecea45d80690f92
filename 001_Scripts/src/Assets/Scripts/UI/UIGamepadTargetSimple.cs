/*
 * Basic gamepad target wrapping one UI control. It maps each direction to a neighbour set in the
 * Inspector, passes Confirm events to the control as POINTER_INFO input, and shows focus by
 * enlarging and pulsing m_scale. Start finds the control, falls back to this transform for
 * scaling, builds the neighbour table and registers. OnFocus and OnLostFocus raise events that
 * other components, such as UIGamepadIconPlacer, subscribe to.
 */
using UnityEngine;
using System;
using System.Collections;

public class UIGamepadTargetSimple : MonoBehaviour, IUIGamepadTarget
{
	private IUIObject m_control;
	private IUIGamepadTarget[] m_directions;
	private float m_pulseTimer;
	
	public GameObject m_target;
	public Transform m_scale;
	public GameObject m_up;
	public GameObject m_down;
	public GameObject m_left;
	public GameObject m_right;
	public bool m_validStart;
	public UIGamepadHotkey[] m_hotkeys;
	
	public event Action OnFocusEvent;
	public event Action OnLostFocusEvent;
	
	// ---------------------------------------------
	
	void Start()
	{
		GameObject control = (m_target != null) ? m_target : gameObject;
		m_control = (IUIObject) control.GetComponent(typeof(IUIObject));
		
		if (m_scale == null)
		{
			m_scale = transform;
		}	
		
		// Unset neighbours stay null, which UpdateTargets treats as no move.
		m_directions = new IUIGamepadTarget[System.Enum.GetValues(typeof(GamepadTargetDirection)).Length];
		m_directions[(int)GamepadTargetDirection.Up] = GetTarget(m_up);
		m_directions[(int)GamepadTargetDirection.Down] = GetTarget(m_down);
		m_directions[(int)GamepadTargetDirection.Left] = GetTarget(m_left);
		m_directions[(int)GamepadTargetDirection.Right] = GetTarget(m_right);
		
		// Registration waits until the neighbours are resolved.
		UIGamepadManager.Register(this);
	}
	
	void OnDestroy()
	{
		UIGamepadManager.Unregister(this);
	}
	
	// IUIGamepadTarget Interface ------------------
	
	public bool IsValidTarget
	{get {return gameObject.active && enabled;}}
	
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
		if (AllowInput)
		{
			POINTER_INFO info = new POINTER_INFO();
			info.evt = _event;
			m_control.OnInput(info);
			
			if (_event == POINTER_INFO.INPUT_EVENT.PRESS)
			{
				// The press time starts FocusAnimation's punch, which lasts 0.8 s.
				m_pulseTimer = Time.realtimeSinceStartup;
			}
		}
	}
	
	public void OnFocus()
	{
		// Focused size is 1.1 on each axis; FocusAnimation pulses around this value.
		m_scale.localScale = Vector3.one * 1.1f;
		// Coroutines cannot start on an inactive object, so an inactive target only gets the
		// static scale.
		if (gameObject.active)
		{
			// Zeroing the timer keeps an old press from replaying the punch.
			m_pulseTimer = 0.0f;
			StartCoroutine("FocusAnimation");
		}

		// Children of m_scale are told about each scale change; a missing receiver is not an
		// error.
		m_scale.gameObject.BroadcastMessage("OnScaleChange", SendMessageOptions.DontRequireReceiver);
		
		if (OnFocusEvent != null)
		{
			OnFocusEvent();
		}
	}
	
	public void OnLostFocus()
	{
		// Stopping by name matches the coroutine started by that name; the scale then returns to
		// 1.
		StopCoroutine("FocusAnimation");
		m_scale.localScale = Vector3.one;
		m_scale.gameObject.BroadcastMessage("OnScaleChange", SendMessageOptions.DontRequireReceiver);
		
		if (OnLostFocusEvent != null)
		{
			OnLostFocusEvent();
		}
	}
	
	public IUIGamepadTarget OnDirection(GamepadTargetDirection _direction)
	{
		return m_directions[(int)_direction];
	}
	
	public int NumHotkeys
	{get {return m_hotkeys != null ? m_hotkeys.Length : 0;}}
	
	public IUIGamepadHotkey GetHotkey(int _index)
	{
		// There is no bounds check: callers keep _index below NumHotkeys, as UpdateTargets does.
		return m_hotkeys[_index];
	}
	
	// Internal ------------------------------------
	
	private IEnumerator FocusAnimation()
	{
		Vector3 scale = m_scale.localScale;
		float lookup = 0.0f;	
		float lastTime = Time.realtimeSinceStartup;
		
		while (true)
		{
			// Real time keeps the pulse running when Time.timeScale is 0.
			float time = Time.realtimeSinceStartup;
			float deltaTime = time - lastTime;
			lastTime = time;
			
			float duration = 0.8f;
			float valScale = 0.025f;
			float timeScale = 5.0f;	
			// The idle wobble is sin(lookup) × 0.025, with lookup advancing 5 radians per second,
			// so the scale swings 1.1 ± 0.025 about every 1.26 s.
			float val = Mathf.Sin(lookup) * valScale;
			float magnitude = 0.1f;
			// For 0.8 s after a press, the punch curve is subtracted and the wobble rate ramps up
			// with factor; for example, at 0.4 s factor is 0.5 and the rate is 2.5.
			if (m_pulseTimer + duration > time)
			{
				float timeElapsed = time - m_pulseTimer;
				float factor = timeElapsed / duration;
				val -=  EZAnimation.punch(magnitude, factor);
				timeScale *= factor;
			}
			
			lookup += deltaTime * timeScale;
			
			m_scale.localScale = scale + new Vector3(val, val, val);
			m_scale.gameObject.BroadcastMessage("OnScaleChange", SendMessageOptions.DontRequireReceiver);
			yield return null;
		}
	}
	
	protected bool AllowInput
	{
		get
		{
			// If any one check fails, the event is dropped without notice, including while
			// UIManager blocks input.
			return m_control != null && m_control.controlIsEnabled && enabled && gameObject.active 
				&& UIManager.instance != null && UIManager.instance.enabled && !UIManager.instance.blockInput;
		}
	}
	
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
