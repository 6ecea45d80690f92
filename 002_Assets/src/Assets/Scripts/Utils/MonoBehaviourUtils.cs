using UnityEngine;

public static class MonoBehaviourUtils
{
	// Invoke that replaces a pending invoke of the same method instead of adding another.
	public static void ReInvoke(MonoBehaviour _behaviour, string _methodName, float _time)
	{
		_behaviour.CancelInvoke(_methodName);
		_behaviour.Invoke(_methodName, _time);
	}

	public static void ReInvokeRepeating(MonoBehaviour _behaviour, string _methodName, float _time, float _repeatRate)
	{
		_behaviour.CancelInvoke(_methodName);
		_behaviour.InvokeRepeating(_methodName, _time, _repeatRate);
	}
}
