using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Stand-in for the game's analytics service: screens entered (states) and events with key/value details.
// There is no analytics service here, so each one is only written to the log.
public static class Analytics
{
	public static void LogState(string _state)
	{
		Debug.Log("Analytics: state " + _state);
	}

	// _keyValuePairs: key, value, key, value, ...
	public static void LogEvent(string _name, params string[] _keyValuePairs)
	{
		StringBuilder text = new StringBuilder("Analytics: event ");
		text.Append(_name);
		if (_keyValuePairs != null)
		{
			for (int i = 0; i < _keyValuePairs.Length; i += 2)
			{
				string value = (i + 1 < _keyValuePairs.Length) ? _keyValuePairs[i + 1] : string.Empty;
				text.Append(i == 0 ? " " : ", ");
				text.Append(_keyValuePairs[i]).Append('=').Append(value);
			}
		}
		Debug.Log(text.ToString());
	}

	public static void LogEvent(string _name, Dictionary<string, string> _parameters)
	{
		StringBuilder text = new StringBuilder("Analytics: event ");
		text.Append(_name);
		if (_parameters != null)
		{
			bool first = true;
			foreach (KeyValuePair<string, string> parameter in _parameters)
			{
				text.Append(first ? " " : ", ");
				text.Append(parameter.Key).Append('=').Append(parameter.Value);
				first = false;
			}
		}
		Debug.Log(text.ToString());
	}
}
