// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Debug (prints to the console and into Engine.Logged).
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object _message) { Engine.WriteLog(Text(_message)); }
		public static void Log(object _message, Object _context) { Log(_message); }
		public static void LogWarning(object _message) { Engine.WriteLog("Warning: " + Text(_message)); }
		public static void LogWarning(object _message, Object _context) { LogWarning(_message); }
		public static void LogError(object _message) { Engine.WriteLog("Error: " + Text(_message)); }
		public static void LogError(object _message, Object _context) { LogError(_message); }
		public static void LogException(Exception _exception) { Engine.WriteLog("Error: " + _exception); }

		public static void Break() { }

		static string Text(object _message) { return _message == null ? "Null" : _message.ToString(); }
	}
}
