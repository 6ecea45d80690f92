public enum GamepadTargetDirection
{
	None,
	Up,
	Down,
	Left,
	Right
}
