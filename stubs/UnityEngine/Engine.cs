// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Engine, the stand-in's own entry (not Unity API) through which the host
// program and the tests drive the engine: the frame loop, the scene registry, prefab assets, levels, resources and the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Engine
	{
		public const float DefaultDeltaTime = 1f / 30f;

		sealed class PendingLoad
		{
			public string m_name;
			public int m_index;
			public bool m_additive;
			public AsyncOperation m_operation;
		}

		internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<string> s_levelNames = new List<string>();
		static readonly List<Action> s_levelBuilders = new List<Action>();
		static readonly List<PendingLoad> s_pendingLoads = new List<PendingLoad>();
		internal static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
		static readonly Dictionary<(Type, string), List<MethodInfo>> s_messageMethods = new Dictionary<(Type, string), List<MethodInfo>>();
		static readonly object s_logLock = new object();
		static bool s_inFrame;
		static bool s_quitSent;
		static string s_persistentDataPath;
		static string s_autoDataPath;
		static string s_createdDataPath;

		// Every line Debug printed (warnings start "Warning: ", errors "Error: "), and every exception the game threw
		// into the engine (from lifecycle methods, messages, coroutines, Invoke); both cleared by Reset.
		public static readonly List<string> Logged = new List<string>();
		public static readonly List<Exception> Exceptions = new List<Exception>();
		// When true, exceptions thrown by the game's code propagate out of Frame/AddComponent/... instead of being logged.
		public static bool ThrowExceptions;

		public static string LastOpenedURL;
		public static string LastScreenshot;
		public static bool QuitRequested;
		public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
		public static NetworkReachability InternetReachability = NetworkReachability.NotReachable;
		public static string DeviceUniqueIdentifier = DefaultDeviceId();

		public static string PersistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					s_autoDataPath = Path.Combine(Path.GetTempPath(), "grappleracer-" + Guid.NewGuid().ToString("N"));
					s_persistentDataPath = s_autoDataPath;
				}
				if (s_createdDataPath != s_persistentDataPath)
				{
					Directory.CreateDirectory(s_persistentDataPath);
					s_createdDataPath = s_persistentDataPath;
				}
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; }
		}

		static string DefaultDeviceId()
		{
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes("grappleracer:" + Environment.MachineName));
				return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
			}
		}

		//=== reset

		// Destroys every object (kept ones and assets too, with OnDisable/OnDestroy), forgets levels, resources, input,
		// coroutines and invokes, puts time back to 0 and gives persistentDataPath a fresh temporary folder.
		public static void Reset()
		{
			if (s_inFrame)
				throw new InvalidOperationException("Engine.Reset cannot be called during a frame");
			bool throwExceptions = ThrowExceptions;
			ThrowExceptions = false;
			try
			{
				foreach (GameObject go in s_gameObjects.ToArray())
					if (!go.m_destroyed && go.m_transform.m_parent == null)
						DestroyNow(go);
			}
			finally { ThrowExceptions = throwExceptions; }
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_destroyQueue.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			s_levelNames.Clear();
			s_levelBuilders.Clear();
			s_pendingLoads.Clear();
			s_resources.Clear();
			Input.ResetState();
			Time.ResetState();
			Application.ResetState();
			Network.ResetState();
			Screen.ResetState();
			LayerMask.ResetState();
			Graphics.ResetState();
			Random.seed = 0;
			AudioListener.volume = 1.0f;
			LastOpenedURL = null;
			LastScreenshot = null;
			QuitRequested = false;
			s_quitSent = false;
			Platform = RuntimePlatform.LinuxPlayer;
			InternetReachability = NetworkReachability.NotReachable;
			DeviceUniqueIdentifier = DefaultDeviceId();
			if (s_autoDataPath != null && Directory.Exists(s_autoDataPath))
			{
				try { Directory.Delete(s_autoDataPath, true); }
				catch (IOException) { }
			}
			s_autoDataPath = null;
			s_persistentDataPath = null;
			s_createdDataPath = null;
			PlayerPrefs.Reload();
			lock (s_logLock)
				Logged.Clear();
			Exceptions.Clear();
		}

		//=== frames

		public static void Frame() { Frame(DefaultDeltaTime); }

		// One frame: time, Start, FixedUpdate steps, Update, coroutines, Invoke, LateUpdate, end of frame, Destroy, level loads.
		public static void Frame(float _deltaTime)
		{
			if (s_inFrame)
				throw new InvalidOperationException("Engine.Frame cannot be called during a frame");
			s_inFrame = true;
			try
			{
				ApplyLevelLoads();
				Time.Advance(_deltaTime);
				Input.BeginFrame();
				RunStarts();
				while (Time.s_fixedTime + Time.s_fixedDeltaTime <= Time.s_time + 1e-6 && Time.s_fixedDeltaTime > 0f)
				{
					Time.s_fixedTime += Time.s_fixedDeltaTime;
					Time.s_inFixedStep = true;
					try
					{
						foreach (MonoBehaviour b in s_behaviours.ToArray())
							if (b.m_started && b.m_enabledState && b.Life.m_fixedUpdate != null)
								CallLife(b, b.Life.m_fixedUpdate);
						Coroutines.Resume(Coroutines.Wait.FixedUpdate);
					}
					finally { Time.s_inFixedStep = false; }
					RunStarts();
				}
				foreach (MonoBehaviour b in s_behaviours.ToArray())
					if (b.m_started && b.m_enabledState && b.Life.m_update != null)
						CallLife(b, b.Life.m_update);
				Coroutines.ResumeFrame();
				Invokes.Run();
				foreach (MonoBehaviour b in s_behaviours.ToArray())
					if (b.m_started && b.m_enabledState && b.Life.m_lateUpdate != null)
						CallLife(b, b.Life.m_lateUpdate);
				Coroutines.Resume(Coroutines.Wait.EndOfFrame);
				ProcessDestroyQueue();
				ApplyLevelLoads();
				if (QuitRequested && !s_quitSent)
				{
					s_quitSent = true;
					foreach (MonoBehaviour b in s_behaviours.ToArray())
						if (b.m_awoken && !b.m_destroyed && b.Life.m_onApplicationQuit != null)
							CallLife(b, b.Life.m_onApplicationQuit);
					PlayerPrefs.Save();
				}
				s_gameObjects.RemoveAll(g => g.m_destroyed);
				s_behaviours.RemoveAll(b => b.m_destroyed);
				Coroutines.Cleanup();
				Invokes.Cleanup();
			}
			finally { s_inFrame = false; }
		}

		public static void Frames(int _count) { Frames(_count, DefaultDeltaTime); }

		public static void Frames(int _count, float _deltaTime)
		{
			for (int i = 0; i < _count; ++i)
				Frame(_deltaTime);
		}

		// Runs frames until the condition holds (checked before each frame); false if it still fails after maxFrames.
		public static bool RunUntil(Func<bool> _condition, int _maxFrames) { return RunUntil(_condition, _maxFrames, DefaultDeltaTime); }

		public static bool RunUntil(Func<bool> _condition, int _maxFrames, float _deltaTime)
		{
			for (int i = 0; i < _maxFrames; ++i)
			{
				if (_condition())
					return true;
				Frame(_deltaTime);
			}
			return _condition();
		}

		static void RunStarts()
		{
			for (int i = 0; i < s_behaviours.Count; ++i)
			{
				MonoBehaviour b = s_behaviours[i];
				if (b.m_started || !b.m_enabledState || b.m_destroyed)
					continue;
				b.m_started = true;
				IEnumerator routine = CallLife(b, b.Life.m_start) as IEnumerator;
				if (routine != null && b.m_gameObject.IsLive)
					Coroutines.Start(b, routine, "Start");
			}
		}

		//=== scene registry

		internal static void RegisterGameObject(GameObject _go) { s_gameObjects.Add(_go); }

		internal static void RegisterComponent(Component _c)
		{
			MonoBehaviour mb = _c as MonoBehaviour;
			if (mb != null)
				s_behaviours.Add(mb);
		}

		// A prefab: a GameObject outside the scene (never found, no lifecycle calls) that Instantiate copies into the scene.
		public static GameObject CreateAsset(string _name)
		{
			GameObject go = new GameObject(_name);
			go.m_isAsset = true;
			return go;
		}

		//=== destroying

		internal static void QueueDestroy(Object _obj, float _delay)
		{
			if (Object.IsAlive(_obj))
				s_destroyQueue.Add(new KeyValuePair<Object, double>(_obj, Time.s_time + _delay));
		}

		static void ProcessDestroyQueue()
		{
			for (int pass = 0; pass < 100; ++pass)
			{
				List<Object> due = new List<Object>();
				for (int i = 0; i < s_destroyQueue.Count; ++i)
				{
					if (s_destroyQueue[i].Value <= Time.s_time + 1e-6)
					{
						due.Add(s_destroyQueue[i].Key);
						s_destroyQueue.RemoveAt(i--);
					}
				}
				if (due.Count == 0)
					return;
				foreach (Object o in due)
					DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object _obj)
		{
			if (!Object.IsAlive(_obj))
				return;
			if (_obj is GameObject)
				DestroyGameObject((GameObject)_obj);
			else if (_obj is Transform)
				Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
			else if (_obj is Component)
				DestroyComponent((Component)_obj);
			else
			{
				if (_obj is ScriptableObject)
					((ScriptableObject)_obj).RunDestroyed();
				_obj.m_destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject _go)
		{
			if (_go.m_destroying)
				return;
			List<GameObject> tree = new List<GameObject>();
			CollectTree(_go, tree);
			foreach (GameObject g in tree)
				g.m_destroying = true;
			foreach (GameObject g in tree)
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_enabledState && !mb.m_destroyed)
					{
						mb.m_enabledState = false;
						CallLife(mb, mb.Life.m_onDisable);
					}
				}
			foreach (GameObject g in tree)
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_awoken && !mb.m_destroyed && !mb.m_destroying)
					{
						mb.m_destroying = true;
						CallLife(mb, mb.Life.m_onDestroy);
					}
				}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
					{
						Coroutines.StopAll(mb);
						Invokes.Cancel(mb, null);
					}
					c.m_destroyed = true;
				}
				g.m_destroyed = true;
			}
			Transform parent = _go.m_transform.m_parent;
			if (parent != null)
				parent.m_children.Remove(_go.m_transform);
		}

		static void CollectTree(GameObject _go, List<GameObject> _tree)
		{
			_tree.Add(_go);
			foreach (Transform child in _go.m_transform.m_children)
				CollectTree(child.m_gameObject, _tree);
		}

		static void DestroyComponent(Component _c)
		{
			MonoBehaviour mb = _c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.m_destroying)
					return;
				mb.m_destroying = true;
				if (mb.m_enabledState)
				{
					mb.m_enabledState = false;
					CallLife(mb, mb.Life.m_onDisable);
				}
				if (mb.m_awoken)
					CallLife(mb, mb.Life.m_onDestroy);
				Coroutines.StopAll(mb);
				Invokes.Cancel(mb, null);
			}
			if (_c.m_gameObject != null)
				_c.m_gameObject.m_components.Remove(_c);
			_c.m_destroyed = true;
		}

		//=== levels

		// What Application.LoadLevel(name) builds; LoadLevel(int) uses the order of registration.
		public static void RegisterLevel(string _name, Action _build)
		{
			int index = s_levelNames.IndexOf(_name);
			if (index < 0)
			{
				s_levelNames.Add(_name);
				s_levelBuilders.Add(_build);
			}
			else
				s_levelBuilders[index] = _build;
		}

		internal static int LevelIndex(string _name)
		{
			int index = s_levelNames.IndexOf(_name);
			if (index < 0)
			{
				RegisterLevel(_name, null);
				index = s_levelNames.Count - 1;
			}
			return index;
		}

		internal static string LevelName(int _index) { return _index >= 0 && _index < s_levelNames.Count ? s_levelNames[_index] : ""; }

		// Loads take effect at the end of the current frame, or at the start of the next one when asked outside a frame.
		internal static AsyncOperation RequestLoad(string _name, int _index, bool _additive)
		{
			AsyncOperation op = new AsyncOperation();
			s_pendingLoads.Add(new PendingLoad { m_name = _name, m_index = _index, m_additive = _additive, m_operation = op });
			return op;
		}

		static void ApplyLevelLoads()
		{
			while (s_pendingLoads.Count > 0)
			{
				PendingLoad load = s_pendingLoads[0];
				s_pendingLoads.RemoveAt(0);
				if (!load.m_additive)
				{
					foreach (GameObject go in s_gameObjects.ToArray())
						if (!go.m_destroyed && !go.m_isAsset && go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad)
							DestroyNow(go);
					Application.s_loadedLevel = load.m_index;
					Application.s_loadedLevelName = load.m_name;
					Time.s_levelLoadTime = Time.s_time;
				}
				Action build = load.m_index >= 0 && load.m_index < s_levelBuilders.Count ? s_levelBuilders[load.m_index] : null;
				if (build != null)
				{
					try { build(); }
					catch (Exception e) { ReportException(e); }
				}
				load.m_operation.m_isDone = true;
				foreach (MonoBehaviour b in s_behaviours.ToArray())
					if (b.m_awoken && !b.m_destroyed && b.Life.m_onLevelWasLoaded != null && b.m_gameObject.IsLive)
						CallLife(b, b.Life.m_onLevelWasLoaded, b.Life.m_onLevelWasLoaded.GetParameters().Length == 0 ? new object[0] : new object[] { load.m_index });
			}
		}

		//=== resources

		// What Resources.Load(path) returns.
		public static void RegisterResource(string _path, Object _asset) { s_resources[_path] = _asset; }

		//=== calling the game's methods

		internal static object CallLife(Object _target, MethodInfo _method, params object[] _args)
		{
			if (_method == null)
				return null;
			return Call(_target, _method, _args.Length == 0 ? null : _args);
		}

		internal static object Call(object _target, MethodInfo _method, object[] _args)
		{
			try
			{
				return _method.Invoke(_target, _args);
			}
			catch (TargetInvocationException e)
			{
				ReportException(e.InnerException ?? e);
				return null;
			}
		}

		internal static void ReportException(Exception _e)
		{
			while (_e is TargetInvocationException && _e.InnerException != null)
				_e = _e.InnerException;
			if (ThrowExceptions)
				ExceptionDispatchInfo.Capture(_e).Throw();
			Exceptions.Add(_e);
			Debug.LogException(_e);
		}

		// The method a message of this name reaches on a type: the most-derived declaration (any access) taking the value
		// (one parameter) or nothing; a one-parameter method called without a value gets the parameter type's default.
		internal static MethodInfo FindMessageMethod(Type _type, string _name, object _value, bool _hasValue, out object[] _args)
		{
			_args = null;
			(Type, string) key = (_type, _name);
			List<MethodInfo> candidates;
			if (!s_messageMethods.TryGetValue(key, out candidates))
			{
				candidates = new List<MethodInfo>();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (Type t = _type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(flags))
						if (m.Name == _name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
							candidates.Add(m);
				s_messageMethods[key] = candidates;
			}
			if (_hasValue)
			{
				foreach (MethodInfo m in candidates)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (_value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(_value)))
					{
						_args = new object[] { _value };
						return m;
					}
				}
			}
			foreach (MethodInfo m in candidates)
				if (m.GetParameters().Length == 0)
					return m;
			foreach (MethodInfo m in candidates)
			{
				Type p = m.GetParameters()[0].ParameterType;
				if (_hasValue && _value != null)
					continue;
				_args = new object[] { p.IsValueType ? Activator.CreateInstance(p) : null };
				return m;
			}
			return null;
		}

		// SendMessage (_direction 0), BroadcastMessage (1: self and descendants), SendMessageUpwards (-1: self and ancestors).
		internal static void SendMessage(GameObject _go, string _name, object _value, bool _hasValue, SendMessageOptions _options, int _direction)
		{
			List<GameObject> targets = new List<GameObject>();
			if (_direction > 0)
				CollectTree(_go, targets);
			else if (_direction < 0)
				for (Transform t = _go.m_transform; t != null; t = t.m_parent)
					targets.Add(t.m_gameObject);
			else
				targets.Add(_go);
			bool received = false;
			foreach (GameObject g in targets)
			{
				if (g.m_destroyed || !g.activeInHierarchy)
					continue;
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_destroyed)
						continue;
					object[] args;
					MethodInfo m = FindMessageMethod(mb.GetType(), _name, _value, _hasValue, out args);
					if (m == null)
						continue;
					received = true;
					IEnumerator routine = Call(mb, m, args) as IEnumerator;
					if (routine != null && g.IsLive)
						Coroutines.Start(mb, routine, _name);
				}
			}
			if (!received && _options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + _name + " has no receiver!");
		}

		//=== log

		internal static void WriteLog(string _line)
		{
			lock (s_logLock)
			{
				Logged.Add(_line);
				Console.Out.WriteLine(_line);
			}
		}
	}
}
