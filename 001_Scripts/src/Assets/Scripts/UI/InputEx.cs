using System;
using System.Collections.Generic;
using UnityEngine;

// Buttons and axes over UnityEngine.Input, per controller, and safe for names the input settings lack.
// A controller's own buttons are set up in the input settings as the name followed by "_P" and the
// controller's number from 1 ("Grapple_P1" for controller 0); a controller id below 0 means any controller
// (the plain name).
public static class InputEx
{
	private static HashSet<string> s_warnedNames = new HashSet<string>();

	private static string ControllerInputName(string _name, int _controllerID)
	{
		return (_controllerID < 0) ? _name : _name + "_P" + (_controllerID + 1);
	}

	public static float GetAxis(string _name)
	{
		if (string.IsNullOrEmpty(_name))
		{
			return 0.0f;
		}
		try
		{
			return Input.GetAxis(_name);
		}
		catch (ArgumentException)
		{
			NotSetUp(_name);
			return 0.0f;
		}
	}

	public static bool GetButtonDown(string _name)
	{
		if (string.IsNullOrEmpty(_name))
		{
			return false;
		}
		try
		{
			return Input.GetButtonDown(_name);
		}
		catch (ArgumentException)
		{
			NotSetUp(_name);
			return false;
		}
	}

	public static bool GetButtonDown(string _name, int _controllerID)
	{
		return GetButtonDown(ControllerInputName(_name, _controllerID));
	}

	public static bool GetButtonUp(string _name)
	{
		if (string.IsNullOrEmpty(_name))
		{
			return false;
		}
		try
		{
			return Input.GetButtonUp(_name);
		}
		catch (ArgumentException)
		{
			NotSetUp(_name);
			return false;
		}
	}

	public static bool GetButtonUp(string _name, int _controllerID)
	{
		return GetButtonUp(ControllerInputName(_name, _controllerID));
	}

	// Unity throws for an input name its settings lack: it counts as never pressed (warned once a name).
	private static void NotSetUp(string _name)
	{
		if (s_warnedNames.Add(_name))
		{
			Debug.LogWarning("InputEx: input \"" + _name + "\" is not set up");
		}
	}
}
