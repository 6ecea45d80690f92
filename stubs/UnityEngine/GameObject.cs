// Stand-in for the Unity engine (UnityEngine, Unity 4 API): GameObject (components, activation, Find, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		internal bool m_dontDestroyOnLoad;
		internal bool m_destroying;
		string m_tag = "Untagged";
		int m_layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string _name)
		{
			name = _name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Engine.RegisterGameObject(this);
		}

		public GameObject(string _name, params Type[] _components) : this(_name)
		{
			foreach (Type t in _components)
				AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
		public int layer { get { return m_layer; } set { m_layer = value; } }

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf)
						return false;
				return true;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		internal bool IsLive { get { return !m_destroyed && !m_destroying && !m_isAsset && activeInHierarchy; } }

		public void SetActive(bool _value)
		{
			if (m_activeSelf == _value)
				return;
			m_activeSelf = _value;
			RefreshTree();
		}

		public void SetActiveRecursively(bool _state)
		{
			SetActiveFlags(_state);
			RefreshTree();
		}

		void SetActiveFlags(bool _state)
		{
			m_activeSelf = _state;
			foreach (Transform child in m_transform.m_children)
				child.m_gameObject.SetActiveFlags(_state);
		}

		// Brings every behaviour of this hierarchy in line with its activation: Awake, OnEnable, OnDisable.
		internal void RefreshTree()
		{
			if (m_destroyed)
				return;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
					mb.Refresh();
			}
			foreach (Transform child in m_transform.m_children.ToArray())
				child.m_gameObject.RefreshTree();
		}

		internal void SetAssetTree(bool _asset)
		{
			m_isAsset = _asset;
			foreach (Transform child in m_transform.m_children)
				child.m_gameObject.SetAssetTree(_asset);
		}

		//=== components

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type _type)
		{
			if (_type == typeof(Transform))
				return m_transform;
			if (_type.IsAbstract || !typeof(Component).IsAssignableFrom(_type))
			{
				Debug.LogError("AddComponent: cannot add a component of type " + _type.Name);
				return null;
			}
			for (Type t = _type; t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (RequireComponent req in t.GetCustomAttributes(typeof(RequireComponent), false))
				{
					Type needed = req.m_Type0;
					if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
						AddComponent(needed);
				}
			}
			Component c = (Component)Cloner.CreateBlank(_type);
			c.m_gameObject = this;
			m_components.Add(c);
			Engine.RegisterComponent(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				mb.Refresh();
			return c;
		}

		public Component GetComponent(Type _type)
		{
			foreach (Component c in m_components)
				if (_type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (c is T)
					return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in m_components)
				if (c is T)
					found.Add((T)(object)c);
			return found.ToArray();
		}

		public Component GetComponentInChildren(Type _type)
		{
			if (activeInHierarchy)
			{
				Component c = GetComponent(_type);
				if (c != null)
					return c;
			}
			foreach (Transform child in m_transform.m_children)
			{
				Component c = child.m_gameObject.GetComponentInChildren(_type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Component[] GetComponentsInChildren(Type _type, bool _includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(_type, _includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool _includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), _includeInactive, found);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; ++i)
				result[i] = (T)(object)found[i];
			return result;
		}

		void CollectInChildren(Type _type, bool _includeInactive, List<Component> _found)
		{
			if (_includeInactive || activeInHierarchy)
				foreach (Component c in m_components)
					if (_type.IsInstanceOfType(c))
						_found.Add(c);
			foreach (Transform child in m_transform.m_children)
				child.m_gameObject.CollectInChildren(_type, _includeInactive, _found);
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		//=== messages

		public void SendMessage(string _methodName) { Engine.SendMessage(this, _methodName, null, false, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string _methodName, object _value) { Engine.SendMessage(this, _methodName, _value, true, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string _methodName, object _value, SendMessageOptions _options) { Engine.SendMessage(this, _methodName, _value, true, _options, 0); }

		public void BroadcastMessage(string _methodName) { Engine.SendMessage(this, _methodName, null, false, SendMessageOptions.RequireReceiver, 1); }
		public void BroadcastMessage(string _methodName, object _value) { Engine.SendMessage(this, _methodName, _value, true, SendMessageOptions.RequireReceiver, 1); }
		public void BroadcastMessage(string _methodName, SendMessageOptions _options) { Engine.SendMessage(this, _methodName, null, false, _options, 1); }
		public void BroadcastMessage(string _methodName, object _value, SendMessageOptions _options) { Engine.SendMessage(this, _methodName, _value, true, _options, 1); }

		public void SendMessageUpwards(string _methodName, object _value, SendMessageOptions _options) { Engine.SendMessage(this, _methodName, _value, true, _options, -1); }

		//=== finding scene objects (active ones only)

		public static GameObject Find(string _name)
		{
			if (string.IsNullOrEmpty(_name))
				return null;
			bool rooted = _name[0] == '/';
			string[] parts = (rooted ? _name.Substring(1) : _name).Split('/');
			string last = parts[parts.Length - 1];
			foreach (GameObject go in Engine.s_gameObjects)
			{
				if (go.m_destroyed || go.m_isAsset || go.name != last || !go.activeInHierarchy)
					continue;
				Transform t = go.m_transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; --i)
				{
					t = t.m_parent;
					match = t != null && t.name == parts[i];
				}
				if (match && rooted && t.m_parent != null)
					match = false;
				if (match)
					return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string _tag) { return FindGameObjectWithTag(_tag); }

		public static GameObject FindGameObjectWithTag(string _tag)
		{
			foreach (GameObject go in Engine.s_gameObjects)
				if (!go.m_destroyed && !go.m_isAsset && go.m_tag == _tag && go.activeInHierarchy)
					return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string _tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.s_gameObjects)
				if (!go.m_destroyed && !go.m_isAsset && go.m_tag == _tag && go.activeInHierarchy)
					found.Add(go);
			return found.ToArray();
		}
	}
}
