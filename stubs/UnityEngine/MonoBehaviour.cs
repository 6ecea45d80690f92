// Stand-in for the Unity engine (UnityEngine, Unity 4 API): MonoBehaviour, its lifecycle state, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal LifeInfo m_life;
		internal bool m_awoken;
		internal bool m_enabledState;
		internal bool m_started;
		internal bool m_destroying;
		bool m_useGUILayout = true;

		internal LifeInfo Life { get { return m_life ?? (m_life = LifeInfo.Get(GetType())); } }

		public bool useGUILayout { get { return m_useGUILayout; } set { m_useGUILayout = value; } }

		// Awake once the object is live (active, in the scene), then OnEnable/OnDisable as enabled and activation ask.
		internal void Refresh()
		{
			if (m_destroyed || m_destroying || m_gameObject == null)
				return;
			bool live = m_gameObject.IsLive;
			if (!live)
				Coroutines.StopAll(this);
			if (live && !m_awoken)
			{
				m_awoken = true;
				Engine.CallLife(this, Life.m_awake);
				if (m_destroyed || m_destroying)
					return;
				live = m_gameObject.IsLive;
			}
			bool on = live && m_enabled;
			if (on && !m_enabledState)
			{
				m_enabledState = true;
				Engine.CallLife(this, Life.m_onEnable);
			}
			else if (!on && m_enabledState)
			{
				m_enabledState = false;
				Engine.CallLife(this, Life.m_onDisable);
			}
		}

		//=== coroutines

		public Coroutine StartCoroutine(IEnumerator _routine) { return Coroutines.Start(this, _routine, null); }
		public Coroutine StartCoroutine(string _methodName) { return StartCoroutine(_methodName, null, false); }
		public Coroutine StartCoroutine(string _methodName, object _value) { return StartCoroutine(_methodName, _value, true); }

		Coroutine StartCoroutine(string _methodName, object _value, bool _hasValue)
		{
			object[] args;
			MethodInfo m = Engine.FindMessageMethod(GetType(), _methodName, _value, _hasValue, out args);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + _methodName + "' couldn't be started!");
				return null;
			}
			if (!m_gameObject.IsLive)
			{
				Coroutines.ReportInactive(this, _methodName);
				return null;
			}
			IEnumerator routine = Engine.Call(this, m, args) as IEnumerator;
			return routine != null ? Coroutines.Start(this, routine, _methodName) : null;
		}

		public void StopCoroutine(string _methodName) { Coroutines.Stop(this, c => c.m_methodName == _methodName); }
		public void StopAllCoroutines() { Coroutines.StopAll(this); }

		//=== Invoke

		public void Invoke(string _methodName, float _time) { Invokes.Add(this, _methodName, _time, -1f); }
		public void InvokeRepeating(string _methodName, float _time, float _repeatRate) { Invokes.Add(this, _methodName, _time, Math.Max(_repeatRate, 0f)); }
		public void CancelInvoke() { Invokes.Cancel(this, null); }
		public void CancelInvoke(string _methodName) { Invokes.Cancel(this, _methodName); }
		public bool IsInvoking(string _methodName) { return Invokes.IsInvoking(this, _methodName); }
	}

	// The lifecycle methods of a class: the most-derived declaration of each name (any access), as Unity finds them.
	internal sealed class LifeInfo
	{
		static readonly Dictionary<Type, LifeInfo> s_cache = new Dictionary<Type, LifeInfo>();

		internal MethodInfo m_awake, m_onEnable, m_start, m_fixedUpdate, m_update, m_lateUpdate, m_onDisable, m_onDestroy, m_onLevelWasLoaded, m_onApplicationQuit;

		internal static LifeInfo Get(Type _type)
		{
			LifeInfo info;
			if (s_cache.TryGetValue(_type, out info))
				return info;
			info = new LifeInfo();
			info.m_awake = Find(_type, "Awake");
			info.m_onEnable = Find(_type, "OnEnable");
			info.m_start = Find(_type, "Start");
			info.m_fixedUpdate = Find(_type, "FixedUpdate");
			info.m_update = Find(_type, "Update");
			info.m_lateUpdate = Find(_type, "LateUpdate");
			info.m_onDisable = Find(_type, "OnDisable");
			info.m_onDestroy = Find(_type, "OnDestroy");
			info.m_onApplicationQuit = Find(_type, "OnApplicationQuit");
			info.m_onLevelWasLoaded = Find(_type, "OnLevelWasLoaded", typeof(int)) ?? Find(_type, "OnLevelWasLoaded");
			s_cache[_type] = info;
			return info;
		}

		static MethodInfo Find(Type _type, string _name, params Type[] _params)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = _type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(_name, flags, null, _params, null);
				if (m != null && !m.IsGenericMethodDefinition)
					return m;
			}
			return null;
		}
	}

	internal static class Coroutines
	{
		internal enum Wait { NextFrame, Seconds, FixedUpdate, EndOfFrame, Routine, Async }

		internal static readonly List<Coroutine> s_all = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour _owner, IEnumerator _routine, string _methodName)
		{
			if (_routine == null)
				throw new NullReferenceException("StartCoroutine: routine is null");
			if (!_owner.m_gameObject.IsLive)
			{
				ReportInactive(_owner, _methodName ?? _routine.GetType().Name);
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_owner = _owner;
			c.m_routine = _routine;
			c.m_methodName = _methodName;
			s_all.Add(c);
			Step(c);
			return c;
		}

		internal static void ReportInactive(MonoBehaviour _owner, string _what)
		{
			Debug.LogError("Coroutine couldn't be started because the the game object '" + _owner.name + "' is inactive! (" + _what + ")");
		}

		static void Step(Coroutine _c)
		{
			if (_c.m_done)
				return;
			if (!Object.IsAlive(_c.m_owner) || !_c.m_owner.m_gameObject.IsLive)
			{
				_c.m_done = true;
				return;
			}
			bool more;
			try
			{
				more = _c.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				_c.m_done = true;
				Engine.ReportException(e);
				return;
			}
			// A coroutine stopped during its step (its object deactivated, say) runs on to its next yield, as in Unity:
			// if the routine ends there, it has finished and whoever waits on it goes on.
			if (!more)
			{
				Finish(_c);
				return;
			}
			if (_c.m_done)
				return;
			SetWait(_c, _c.m_routine.Current);
		}

		static void Finish(Coroutine _c)
		{
			_c.m_done = true;
			if (_c.m_waiters == null)
				return;
			List<Coroutine> waiters = _c.m_waiters;
			_c.m_waiters = null;
			foreach (Coroutine w in waiters)
				if (!w.m_done && w.m_wait == Wait.Routine && w.m_waitOn == _c)
					Step(w);
		}

		static void SetWait(Coroutine _c, object _yield)
		{
			_c.m_yieldFrame = Time.frameCount;
			_c.m_waitOn = null;
			_c.m_wait = Wait.NextFrame;
			IEnumerator nested = _yield as IEnumerator;
			if (nested != null)
				_yield = Start(_c.m_owner, nested, null);

			if (_yield is WaitForSeconds)
			{
				_c.m_wait = Wait.Seconds;
				_c.m_until = Time.s_time + ((WaitForSeconds)_yield).m_seconds;
			}
			else if (_yield is WaitForFixedUpdate)
				_c.m_wait = Wait.FixedUpdate;
			else if (_yield is WaitForEndOfFrame)
				_c.m_wait = Wait.EndOfFrame;
			else if (_yield is Coroutine)
			{
				Coroutine other = (Coroutine)_yield;
				if (!other.m_done)
				{
					_c.m_wait = Wait.Routine;
					_c.m_waitOn = other;
					if (other.m_waiters == null)
						other.m_waiters = new List<Coroutine>();
					other.m_waiters.Add(_c);
				}
			}
			else if (_yield is AsyncOperation)
			{
				_c.m_wait = Wait.Async;
				_c.m_waitOn = _yield;
			}
		}

		// After Update: yield null, WaitForSeconds and AsyncOperation waits that are due (never in the frame they yielded).
		internal static void ResumeFrame()
		{
			foreach (Coroutine c in s_all.ToArray())
			{
				if (c.m_done || c.m_yieldFrame >= Time.frameCount)
					continue;
				if (c.m_wait == Wait.NextFrame
					|| (c.m_wait == Wait.Seconds && Time.s_time + 1e-6 >= c.m_until)
					|| (c.m_wait == Wait.Async && ((AsyncOperation)c.m_waitOn).isDone))
					Step(c);
			}
		}

		internal static void Resume(Wait _wait)
		{
			foreach (Coroutine c in s_all.ToArray())
				if (!c.m_done && c.m_wait == _wait)
					Step(c);
		}

		internal static void Stop(MonoBehaviour _owner, Predicate<Coroutine> _match)
		{
			foreach (Coroutine c in s_all)
				if (c.m_owner == (object)_owner && _match(c))
					c.m_done = true;
		}

		internal static void StopAll(MonoBehaviour _owner)
		{
			foreach (Coroutine c in s_all)
				if (c.m_owner == (object)_owner)
					c.m_done = true;
		}

		internal static void Cleanup() { s_all.RemoveAll(c => c.m_done); }
		internal static void Clear() { s_all.Clear(); }
	}

	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour m_owner;
			public string m_method;
			public double m_time;
			public float m_repeat;
			public bool m_cancelled;
		}

		static readonly List<Entry> s_all = new List<Entry>();

		internal static void Add(MonoBehaviour _owner, string _method, float _delay, float _repeat)
		{
			s_all.Add(new Entry { m_owner = _owner, m_method = _method, m_time = Time.s_time + _delay, m_repeat = _repeat });
		}

		internal static void Cancel(MonoBehaviour _owner, string _method)
		{
			foreach (Entry e in s_all)
				if (e.m_owner == (object)_owner && (_method == null || e.m_method == _method))
					e.m_cancelled = true;
		}

		internal static bool IsInvoking(MonoBehaviour _owner, string _method)
		{
			foreach (Entry e in s_all)
				if (!e.m_cancelled && e.m_owner == (object)_owner && (_method == null || e.m_method == _method))
					return true;
			return false;
		}

		internal static void Run()
		{
			foreach (Entry e in s_all.ToArray())
			{
				if (e.m_cancelled || e.m_time > Time.s_time + 1e-6)
					continue;
				if (!Object.IsAlive(e.m_owner))
				{
					e.m_cancelled = true;
					continue;
				}
				if (e.m_repeat < 0f)
					e.m_cancelled = true;
				else if (e.m_repeat > 0f)
					e.m_time += e.m_repeat;
				else
					e.m_time = Time.s_time + 1e-5;
				object[] args;
				MethodInfo m = Engine.FindMessageMethod(e.m_owner.GetType(), e.m_method, null, false, out args);
				if (m == null || m.GetParameters().Length != 0)
				{
					Debug.LogError("Trying to Invoke method: " + e.m_owner.GetType().Name + "." + e.m_method + " couldn't be called.");
					e.m_cancelled = true;
					continue;
				}
				Engine.Call(e.m_owner, m, args);
			}
		}

		internal static void Cleanup() { s_all.RemoveAll(e => e.m_cancelled); }
		internal static void Clear() { s_all.Clear(); }
	}
}
