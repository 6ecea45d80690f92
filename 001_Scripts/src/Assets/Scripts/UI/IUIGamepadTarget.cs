using UnityEngine;

public interface IUIGamepadTarget
{
	bool IsValidTarget { get; }
	int TargetLayer { get; }
	bool IsValidStart { get; }
	
	void OnEvent(POINTER_INFO.INPUT_EVENT _event);
	void OnFocus();
	void OnLostFocus();
	IUIGamepadTarget OnDirection(GamepadTargetDirection _direction);
	
	int NumHotkeys { get; }
	IUIGamepadHotkey GetHotkey(int _index);
	
	// Implemented explicitly, so that the manager can reach the component behind the interface
	GameObject gameObject { get; }
	Transform transform { get; }
}
