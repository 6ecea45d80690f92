/*
 * Debug class in the global namespace, so global-namespace code that calls Debug binds here rather
 * than to UnityEngine.Debug. Logging and Break forward unchanged, and Assert overloads are added.
 */
using System;

using UnityEngine;


public class Debug
{
	static public bool isDebugBuild
	{
		get { return UnityEngine.Debug.isDebugBuild; }
	}

	/// <summary>
	/// Calls are removed outside the editor, so the condition is not even evaluated in player
	/// builds; a failed assert only logs an error and execution carries on.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static public void Assert(bool _condition)
	{
		if(!_condition)
		{
			UnityEngine.Debug.LogError("Assertion Failure");
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static public void Assert(bool _condition, string _message)
	{
		if(!_condition)
		{
			UnityEngine.Debug.LogError("Assertion Failure : " + _message);
		}
	}

	static public void Break()
	{
		UnityEngine.Debug.Break();
	}

	static public void Log(object message)
	{
		UnityEngine.Debug.Log(message);
	}

	static public void Log(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.Log(message, context);
	}

	static public void LogError(object message)
	{
		UnityEngine.Debug.LogError(message);
	}

	static public void LogError(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.LogError(message, context);
	}

	static public void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message);
	}

	static public void LogWarning(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.LogWarning(message, context);
	}
}
