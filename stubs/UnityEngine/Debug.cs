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
		public static void LogException(Exception _exception, Object _context) { LogException(_exception); }

		public static void Break() { }
		public static void DrawLine(Vector3 _start, Vector3 _end) { }
		public static void DrawLine(Vector3 _start, Vector3 _end, Color _color) { }
		public static void DrawLine(Vector3 _start, Vector3 _end, Color _color, float _duration) { }
		public static void DrawRay(Vector3 _start, Vector3 _dir) { }
		public static void DrawRay(Vector3 _start, Vector3 _dir, Color _color) { }
		public static void DrawRay(Vector3 _start, Vector3 _dir, Color _color, float _duration) { }

		static string Text(object _message) { return _message == null ? "Null" : _message.ToString(); }
	}
}
