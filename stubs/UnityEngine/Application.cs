// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Application and level loading, AsyncOperation, Screen, SystemInfo,
// Handheld, LayerMask, Profiler, AndroidJavaClass/Object, WWW, TextAsset and the small enums of the core API.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, PS3 = 9, XBOX360 = 10, Android = 11, NaCl = 12, LinuxPlayer = 13, FlashPlayer = 15
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

	public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }

	public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

	public sealed class Application
	{
		internal static int s_loadedLevel;
		internal static string s_loadedLevelName = "";
		static int s_targetFrameRate = -1;
		static ThreadPriority s_backgroundLoadingPriority = ThreadPriority.Normal;

		internal static void ResetState()
		{
			s_loadedLevel = 0;
			s_loadedLevelName = "";
			s_targetFrameRate = -1;
			s_backgroundLoadingPriority = ThreadPriority.Normal;
		}

		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return Engine.Platform; } }
		public static NetworkReachability internetReachability { get { return Engine.InternetReachability; } }
		public static string persistentDataPath { get { return Engine.PersistentDataPath; } }

		public static string temporaryCachePath
		{
			get
			{
				string path = System.IO.Path.Combine(Engine.PersistentDataPath, "cache");
				System.IO.Directory.CreateDirectory(path);
				return path;
			}
		}

		public static int targetFrameRate { get { return s_targetFrameRate; } set { s_targetFrameRate = value; } }
		public static ThreadPriority backgroundLoadingPriority { get { return s_backgroundLoadingPriority; } set { s_backgroundLoadingPriority = value; } }

		public static int loadedLevel { get { return s_loadedLevel; } }
		public static string loadedLevelName { get { return s_loadedLevelName; } }

		public static void LoadLevel(int _index) { Engine.RequestLoad(Engine.LevelName(_index), _index, false); }
		public static void LoadLevel(string _name) { Engine.RequestLoad(_name, Engine.LevelIndex(_name), false); }
		public static void LoadLevelAdditive(string _name) { Engine.RequestLoad(_name, Engine.LevelIndex(_name), true); }
		public static AsyncOperation LoadLevelAsync(string _name) { return Engine.RequestLoad(_name, Engine.LevelIndex(_name), false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string _name) { return Engine.RequestLoad(_name, Engine.LevelIndex(_name), true); }

		public static void OpenURL(string _url) { Engine.LastOpenedURL = _url; }
		public static void Quit() { Engine.QuitRequested = true; }
		public static void CaptureScreenshot(string _filename) { CaptureScreenshot(_filename, 0); }

		// Writes the screen as a PNG (opaque black: nothing is rendered) to the path, taken under persistentDataPath
		// when relative (as on a device); an unwritable path is logged as an error, as Unity does.
		public static void CaptureScreenshot(string _filename, int _superSize)
		{
			Engine.LastScreenshot = _filename;
			int scale = Math.Max(_superSize, 1);
			int w = Screen.width * scale, h = Screen.height * scale;
			Color32[] pixels = new Color32[w * h];
			for (int i = 0; i < pixels.Length; ++i)
				pixels[i] = new Color32(0, 0, 0, 255);
			try { System.IO.File.WriteAllBytes(System.IO.Path.Combine(Engine.PersistentDataPath, _filename), Png.Encode(pixels, w, h)); }
			catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) { Debug.LogError("Failed to store screen shot (" + _filename + "): " + e.Message); }
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;

		public bool isDone { get { return m_isDone; } }

		internal static AsyncOperation Done() { return new AsyncOperation { m_isDone = true }; }
	}

	public sealed class Screen
	{
		static int s_width = 1280, s_height = 720;
		static int s_sleepTimeout = SleepTimeout.SystemSetting;

		internal static void ResetState()
		{
			s_width = 1280;
			s_height = 720;
			s_sleepTimeout = SleepTimeout.SystemSetting;
		}

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		public static int sleepTimeout { get { return s_sleepTimeout; } set { s_sleepTimeout = value; } }

		public static void SetResolution(int _width, int _height, bool _fullscreen)
		{
			s_width = _width;
			s_height = _height;
		}
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "PC"; } }
		public static string deviceUniqueIdentifier { get { return Engine.DeviceUniqueIdentifier; } }
		public static string graphicsDeviceName { get { return "Stand-in Renderer"; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static bool supportsImageEffects { get { return true; } }
	}

	public sealed class Handheld
	{
		// No video output: the movie is over at once.
		public static bool PlayFullScreenMovie(string _path, Color _bgColor, FullScreenMovieControlMode _controlMode, FullScreenMovieScalingMode _scalingMode) { return true; }
	}

	public struct LayerMask
	{
		static readonly string[] s_builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water" };
		static readonly List<string> s_custom = new List<string>();
		const int c_firstUserLayer = 8;

		int m_Mask;

		public static implicit operator int(LayerMask _mask) { return _mask.m_Mask; }
		public static implicit operator LayerMask(int _intVal) { LayerMask m = new LayerMask(); m.m_Mask = _intVal; return m; }

		// The user layers have no project settings here: each new name takes the next free layer from 8 on.
		public static int NameToLayer(string _layerName)
		{
			if (string.IsNullOrEmpty(_layerName))
				return -1;
			int i = Array.IndexOf(s_builtIn, _layerName);
			if (i >= 0)
				return i;
			i = s_custom.IndexOf(_layerName);
			if (i < 0)
			{
				if (s_custom.Count >= 32 - c_firstUserLayer)
					return -1;
				s_custom.Add(_layerName);
				i = s_custom.Count - 1;
			}
			return c_firstUserLayer + i;
		}

		internal static void ResetState() { s_custom.Clear(); }
	}

	public sealed class Profiler
	{
		public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }
	}

	// There is no Java VM: calls return the type's default.
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string _className, params object[] _args) { }

		public T Call<T>(string _methodName, params object[] _args) { return default(T); }
		public T CallStatic<T>(string _methodName, params object[] _args) { return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string _className) : base(_className) { }
	}

	// Never connects: the request is over at once, with an error.
	public sealed class WWW : IDisposable
	{
		public WWW(string _url) { }

		public bool isDone { get { return true; } }
		public string error { get { return "Could not resolve host: no network in the stand-in engine"; } }
		public string text { get { return ""; } }
		public void Dispose() { }
	}

	public class TextAsset : Object
	{
		byte[] m_bytes;

		public TextAsset() : this(new byte[0]) { }
		public TextAsset(string _text) : this(Encoding.UTF8.GetBytes(_text ?? "")) { }
		public TextAsset(byte[] _bytes) { m_bytes = _bytes ?? new byte[0]; }

		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }
	}
}
