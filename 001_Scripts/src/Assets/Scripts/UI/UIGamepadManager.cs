/*
 * Routes gamepad input to the UI through static lists of targets and layered hotkeys. Each frame
 * Update polls the hotkey layers from the top down. UpdateTargets runs only when the topmost layer
 * that holds hotkeys is 0, or when no layer holds any. It then focuses the first registered target
 * that is both a valid start and valid, moves focus when the stick picks a direction and the
 * target returns a valid neighbour, and forwards Confirm and the focused target's hotkeys: PRESS
 * on button down and TAP on button up.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIGamepadManager : MonoBehaviour
{
	private static List<IUIGamepadTarget> s_targets = new List<IUIGamepadTarget>();
	private static IUIGamepadTarget s_currentTarget = null;
	/// <summary>
	/// Three layers, indexed by HotkeyLayer; a layer's list is created on its first registration,
	/// so an entry can still be null.
	/// </summary>
	private static List<IUIGamepadHotkey>[] s_hotkeys = new List<IUIGamepadHotkey>[3];
	public static event Action OnTargetMovedEvent;
	
	/// <summary>
	/// Real-time moment before which PollDirection reports no direction.
	/// </summary>
	private float m_inputTimer;
	public float m_repeatRate = 0.2f;
	
	// ---------------------------------------------
	
	public static void Register(IUIGamepadTarget _target)
	{
		// Registering twice adds two entries; Unregister removes only one.
		s_targets.Add(_target);
	}
	
	public static void Unregister(IUIGamepadTarget _target)
	{
		s_targets.Remove(_target);
		
		// Focus is dropped without an OnLostFocus call, unlike OnTargetUnavailable; the next
		// UpdateTargets picks a new start target.
		if (s_currentTarget == _target)
		{
			s_currentTarget = null;
		}
	}
	
	public static void Register(IUIGamepadHotkey _hotkey)
	{
		int layerId = _hotkey.HotkeyLayer;
		// Layers 3 and above are rejected with an error and not stored.
		if (layerId >= s_hotkeys.Length)
		{
			Debug.LogError("Unsupported hotkey layer");
			return;
		}
		
		if (s_hotkeys[layerId] == null)
		{
			s_hotkeys[layerId] = new List<IUIGamepadHotkey>();
		}
		s_hotkeys[layerId].Add(_hotkey);
	}
	
	public static void Unregister(IUIGamepadHotkey _hotkey)
	{
		int layerId = _hotkey.HotkeyLayer;
		if (layerId >= s_hotkeys.Length)
		{
			Debug.LogError("Unsupported hotkey layer");
			return;
		}
		
		s_hotkeys[layerId].Remove(_hotkey);
	}
		
	public static void OnTargetMoved()
	{
		// Listeners hear about moves only while something has focus.
		if (OnTargetMovedEvent != null && s_currentTarget != null)
		{
			OnTargetMovedEvent();
		}
	}
	
	public static void OnTargetUnavailable(IUIGamepadTarget _target)
	{
		if (_target == s_currentTarget)
		{
			s_currentTarget.OnLostFocus();
			s_currentTarget = null;
		}
	}
	
	public static bool IsGamepadSupported
	{
		get
		{
			return true;
		}
	}
	
	public static bool IsGamepadActive
	{
		get
		{
			return IsGamepadSupported;
		}
	}
	
	public static int ActiveLayer
	{
		get; 
		private set;
	}
	
	// Internal ------------------------------------
	
	private void Update()
	{
		if (!IsGamepadSupported)
		{
			return;
		}
		
		// ActiveLayer records the layer that handled hotkeys this frame. For example, hotkeys on
		// layer 2 give ActiveLayer 2, and the focused target receives no input.
		if ((ActiveLayer = UpdateGlobalHotkeys()) == 0)
		{
			UpdateTargets();
		}
	}
	
	private void UpdateTargets()
	{
		if (s_targets.Count == 0)
		{
			return;
		}
				
		if (s_currentTarget == null)
		{
			// Look for anything we want to initially go to
			IUIGamepadTarget target = null;
			for (int i = 0; i < s_targets.Count; ++i)
			{
				// Registration order decides. If no target qualifies, nothing gets focus and the
				// search repeats next frame.
				if (s_targets[i].IsValidStart && s_targets[i].IsValidTarget)
				{
					target = s_targets[i];
					break;
				}
			}
			
			if (target != null)
			{
				target.OnFocus();
				s_currentTarget = target;
			}
		}
		
		if (s_currentTarget != null)
		{
			GamepadTargetDirection dir = PollDirection();
			if (dir != GamepadTargetDirection.None)
			{
				IUIGamepadTarget newTarget = s_currentTarget.OnDirection(dir);
				
				// A null or invalid neighbour leaves focus where it is.
				if (newTarget != null && newTarget.IsValidTarget)
				{
					s_currentTarget.OnLostFocus();
					s_currentTarget = newTarget;
					s_currentTarget.OnFocus();
					
					OnTargetMoved();
				}
			}
			
			// If Confirm goes down and up in the same frame, only PRESS is sent.
			if (InputEx.GetButtonDown("Confirm"))
			{
				s_currentTarget.OnEvent(POINTER_INFO.INPUT_EVENT.PRESS);
			}
			else if (InputEx.GetButtonUp("Confirm"))
			{
				s_currentTarget.OnEvent(POINTER_INFO.INPUT_EVENT.TAP);
			}
			
			// Confirm handling may have cleared the current target through Unregister or
			// OnTargetUnavailable, so it is checked again here.
			int numHotkeys = (s_currentTarget != null) ? s_currentTarget.NumHotkeys : 0;
			for (int i = 0; i < numHotkeys; ++i)
			{
				IUIGamepadHotkey hotkey = s_currentTarget.GetHotkey(i);
				if (InputEx.GetButtonDown(hotkey.HotkeyName))
				{
					hotkey.OnEvent(POINTER_INFO.INPUT_EVENT.PRESS);
				}
				else if (InputEx.GetButtonUp(hotkey.HotkeyName))
				{
					hotkey.OnEvent(POINTER_INFO.INPUT_EVENT.TAP);
				}
			}
		}
	}
	
	private int UpdateGlobalHotkeys()
	{
		// Need to go in reverse order so that the top stuff gets checked first
		int layerId = s_hotkeys.Length;
		// Starting at Length and decrementing first visits layers 2, 1, then 0.
		while (--layerId >= 0)
		{
			List<IUIGamepadHotkey> list = s_hotkeys[layerId];
			int count = (list != null) ? list.Count : 0;
			for (int i = 0; i < count; ++i)
			{
				IUIGamepadHotkey hotkey = list[i];
				if (InputEx.GetButtonDown(hotkey.HotkeyName))
				{
					hotkey.OnEvent(POINTER_INFO.INPUT_EVENT.PRESS);
				}
				else if (InputEx.GetButtonUp(hotkey.HotkeyName))
				{
					hotkey.OnEvent(POINTER_INFO.INPUT_EVENT.TAP);
				}
			}
			
			if (count > 0)
			{
				// This layer has hotkeys registered
				// We stop searching down the list and let this one perform the action so that we don't have to deal with 
				// multiple handlers receiving the same input
				return layerId;
			}
		}
		// Reached only when every layer is empty.
		return 0;
	}
	
	private float GetAxis(float _primary, float _alt)
	{
		float val = Mathf.Abs(_primary) > 0.1f ? _primary : _alt;	// Simulates an axis with slider bottoming out at 0.1
		return val;
	}
	
	private GamepadTargetDirection PollDirection()
	{
		// Once a direction is returned, further directions are ignored for m_repeatRate seconds of
		// real time, so a held stick steps once every 0.2 s by default.
		if (Time.realtimeSinceStartup < m_inputTimer)
		{
			return GamepadTargetDirection.None;
		}
		
		GamepadTargetDirection dir = GamepadTargetDirection.None;
		float y = InputEx.GetAxis("Vertical");
		float x = InputEx.GetAxis("Horizontal");
		
		// Vertical wins over horizontal, with a 0.5 threshold on each axis; for example, x = 0.9
		// and y = 0.6 gives Up.
		if (y > 0.5f)
		{
			dir = GamepadTargetDirection.Up;
		}
		else if (y < -0.5f)
		{
			dir = GamepadTargetDirection.Down;
		}
		else if (x < -0.5f)
		{
			dir = GamepadTargetDirection.Left;
		}
		else if (x > 0.5f)
		{
			dir = GamepadTargetDirection.Right;
		}
		
		if (dir != GamepadTargetDirection.None)
		{
			m_inputTimer = Time.realtimeSinceStartup + m_repeatRate;
		}
		
		return dir;
	}
}
