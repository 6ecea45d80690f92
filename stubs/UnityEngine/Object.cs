// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Object, the base of every engine object (identity, Unity's null, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextInstanceId;

		internal int m_instanceId;
		internal bool m_destroyed;
		string m_name = "";
		HideFlags m_hideFlags;

		public Object() { m_instanceId = NextInstanceId(); }

		internal static int NextInstanceId() { return ++s_nextInstanceId; }

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_name ?? ""; }
		internal virtual void SetName(string _value) { m_name = _value; }

		public HideFlags hideFlags { get { return m_hideFlags; } set { m_hideFlags = value; } }

		public int GetInstanceID() { return m_instanceId; }

		public override int GetHashCode() { return m_instanceId; }

		public override bool Equals(object _other)
		{
			if (!ReferenceEquals(_other, null) && !(_other is Object))
				return false;
			return CompareObjects(this, (Object)_other);
		}

		public override string ToString() { return IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null"; }

		internal static bool IsAlive(Object _o) { return !ReferenceEquals(_o, null) && !_o.m_destroyed; }

		static bool CompareObjects(Object _a, Object _b)
		{
			bool aNull = ReferenceEquals(_a, null), bNull = ReferenceEquals(_b, null);
			if (aNull && bNull)
				return true;
			if (bNull)
				return _a.m_destroyed;
			if (aNull)
				return _b.m_destroyed;
			return ReferenceEquals(_a, _b);
		}

		public static bool operator ==(Object _a, Object _b) { return CompareObjects(_a, _b); }
		public static bool operator !=(Object _a, Object _b) { return !CompareObjects(_a, _b); }
		public static implicit operator bool(Object _o) { return IsAlive(_o); }

		public static Object Instantiate(Object _original) { return Cloner.Instantiate(_original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation) { return Cloner.Instantiate(_original, true, _position, _rotation); }
		public static T Instantiate<T>(T _original) where T : Object { return (T)Cloner.Instantiate(_original, false, Vector3.zero, Quaternion.identity); }

		public static void Destroy(Object _obj) { Destroy(_obj, 0f); }
		public static void Destroy(Object _obj, float _t) { Engine.QueueDestroy(_obj, _t); }
		public static void DestroyImmediate(Object _obj) { Engine.DestroyNow(_obj); }

		public static void DontDestroyOnLoad(Object _target)
		{
			GameObject go = _target as GameObject;
			if (go == null && _target is Component)
				go = ((Component)_target).gameObject;
			if (go != null)
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType(Type _type)
		{
			Object[] all = FindObjectsOfType(_type);
			return all.Length > 0 ? all[0] : null;
		}

		public static Object[] FindObjectsOfType(Type _type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.s_gameObjects.ToArray())
			{
				if (go.m_destroyed || go.m_isAsset || !go.activeInHierarchy)
					continue;
				if (_type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.m_components)
					if (_type.IsInstanceOfType(c) && !c.m_destroyed)
						found.Add(c);
			}
			Object[] result = typeof(Object).IsAssignableFrom(_type) ? (Object[])Array.CreateInstance(_type, found.Count) : new Object[found.Count];
			for (int i = 0; i < found.Count; ++i)
				result[i] = found[i];
			return result;
		}
	}

	// Instantiate: copies a GameObject hierarchy (or any other Object) the way Unity's serialisation copy does.
	// Fields declared by the game follow Unity's rules (public or [SerializeField], serialisable types, copied deeply;
	// the rest keep the values their constructor gives); fields declared by the stand-ins are all copied (their state
	// stands for the engine's native data). References to objects inside the copied hierarchy point to the copies.
	internal static class Cloner
	{
		sealed class FieldPlan
		{
			public FieldInfo m_field;
			public bool m_standIn;
		}

		static readonly Dictionary<Type, FieldPlan[]> s_plans = new Dictionary<Type, FieldPlan[]>();
		static readonly Dictionary<Assembly, bool> s_standIn = new Dictionary<Assembly, bool>();
		static readonly Dictionary<Type, bool> s_plainValues = new Dictionary<Type, bool>();
		static readonly Dictionary<Type, ConstructorInfo> s_copyCtors = new Dictionary<Type, ConstructorInfo>();
		static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static readonly Assembly s_engineAssembly = typeof(Object).Assembly;
		const int c_maxDepth = 10;

		internal static Object Instantiate(Object _original, bool _place, Vector3 _position, Quaternion _rotation)
		{
			if (!Object.IsAlive(_original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Component component = _original as Component;
			GameObject source = component != null ? component.gameObject : _original as GameObject;
			if (source == null)
			{
				Object copy = CopyObject(_original, map);
				copy.name = _original.name + "(Clone)";
				if (copy is ScriptableObject)
					((ScriptableObject)copy).RunCreated();
				return copy;
			}

			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneHierarchy(source, map, pairs);
			clone.name = source.name + "(Clone)";
			Transform t = clone.transform;
			t.m_localPosition = _place ? _position : source.transform.position;
			t.m_localRotation = _place ? _rotation : source.transform.rotation;
			foreach (KeyValuePair<Component, Component> pair in pairs)
				CopyFields(pair.Key, pair.Value, map, 0);
			foreach (KeyValuePair<Component, Component> pair in pairs)
				Engine.RegisterComponent(pair.Value);
			clone.RefreshTree();
			return component != null ? (Object)map[component] : clone;
		}

		static GameObject CloneHierarchy(GameObject _source, Dictionary<object, object> _map, List<KeyValuePair<Component, Component>> _pairs)
		{
			GameObject go = new GameObject(_source.name);
			go.tag = _source.tag;
			go.layer = _source.layer;
			go.m_activeSelf = _source.m_activeSelf;
			go.hideFlags = _source.hideFlags;
			Transform st = _source.transform, t = go.transform;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			_map[_source] = go;
			_map[st] = t;
			foreach (Component c in _source.m_components)
			{
				if (c is Transform || c.m_destroyed)
					continue;
				Component copy = (Component)CreateBlank(c.GetType());
				copy.m_gameObject = go;
				copy.hideFlags = c.hideFlags;
				if (c is Behaviour)
					((Behaviour)copy).m_enabled = ((Behaviour)c).m_enabled;
				if (c is MonoBehaviour)
					((MonoBehaviour)copy).useGUILayout = ((MonoBehaviour)c).useGUILayout;
				go.m_components.Add(copy);
				_map[c] = copy;
				_pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in st.m_children.ToArray())
			{
				GameObject childCopy = CloneHierarchy(child.gameObject, _map, _pairs);
				childCopy.transform.m_parent = t;
				t.m_children.Add(childCopy.transform);
			}
			return go;
		}

		static Object CopyObject(Object _original, Dictionary<object, object> _map)
		{
			Object copy = (Object)CreateBlank(_original.GetType());
			copy.hideFlags = _original.hideFlags;
			CopyFields(_original, copy, _map, 0);
			return copy;
		}

		internal static object CreateBlank(Type _type)
		{
			ConstructorInfo ctor = _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			object o;
			if (ctor != null)
			{
				try { o = ctor.Invoke(null); }
				catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			}
			else
			{
				o = RuntimeHelpers.GetUninitializedObject(_type);
				if (o is Object)
					((Object)o).m_instanceId = Object.NextInstanceId();
			}
			return o;
		}

		// The stand-ins: this assembly and the plugins' (Assembly-CSharp-firstpass).
		static bool IsStandIn(Assembly _assembly)
		{
			bool standIn;
			if (!s_standIn.TryGetValue(_assembly, out standIn))
			{
				standIn = _assembly == s_engineAssembly || _assembly.GetName().Name == "Assembly-CSharp-firstpass";
				s_standIn[_assembly] = standIn;
			}
			return standIn;
		}

		static bool IsCoreType(Type _type)
		{
			return _type == typeof(Object) || _type == typeof(GameObject) || _type == typeof(Component) || _type == typeof(Behaviour)
				|| _type == typeof(MonoBehaviour) || _type == typeof(ScriptableObject) || _type == typeof(Transform);
		}

		static FieldPlan[] GetPlan(Type _type)
		{
			FieldPlan[] plan;
			if (s_plans.TryGetValue(_type, out plan))
				return plan;
			List<FieldPlan> list = new List<FieldPlan>();
			for (Type t = _type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (IsCoreType(t))
					continue;
				bool standIn = IsStandIn(t.Assembly);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (standIn || IsSerialized(f))
						list.Add(new FieldPlan { m_field = f, m_standIn = standIn });
				}
			}
			plan = list.ToArray();
			s_plans[_type] = plan;
			return plan;
		}

#pragma warning disable SYSLIB0050 // Unity's rules use [Serializable] and [NonSerialized]
		static bool IsSerialized(FieldInfo _f)
		{
			if ((_f.Attributes & FieldAttributes.NotSerialized) != 0 || _f.IsInitOnly || _f.IsLiteral)
				return false;
			if (!_f.IsPublic && !_f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(_f.FieldType);
		}

		static bool IsSerializableType(Type _t)
		{
			if (_t.IsPrimitive || _t.IsEnum || _t == typeof(string) || typeof(Object).IsAssignableFrom(_t))
				return true;
			if (_t.IsArray)
				return _t.GetArrayRank() == 1 && !_t.GetElementType().IsArray && IsSerializableType(_t.GetElementType());
			if (_t.IsGenericType && _t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(_t.GetGenericArguments()[0]);
			if (_t.IsValueType)
				return !_t.IsGenericType;
			if (_t.IsInterface || _t.IsAbstract || _t.IsGenericType || typeof(Delegate).IsAssignableFrom(_t))
				return false;
			if (IsStandIn(_t.Assembly))
				return true;
			return (_t.Attributes & TypeAttributes.Serializable) != 0 && (_t.Namespace == null || !_t.Namespace.StartsWith("System"));
		}

#pragma warning restore SYSLIB0050

		static void CopyFields(object _source, object _target, Dictionary<object, object> _map, int _depth)
		{
			foreach (FieldPlan p in GetPlan(_source.GetType()))
				p.m_field.SetValue(_target, CopyValue(p.m_field.GetValue(_source), _map, _depth, p.m_standIn));
		}

		// True for values a plain copy copies whole: primitives, enums, strings and structs made only of them.
		static bool IsPlainValue(Type _t)
		{
			if (_t.IsPrimitive || _t.IsEnum || _t == typeof(string))
				return true;
			if (!_t.IsValueType)
				return false;
			bool plain;
			if (s_plainValues.TryGetValue(_t, out plain))
				return plain;
			plain = true;
			foreach (FieldInfo f in _t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.FieldType != _t && !IsPlainValue(f.FieldType))
					plain = false;
			s_plainValues[_t] = plain;
			return plain;
		}

		static object CopyValue(object _value, Dictionary<object, object> _map, int _depth, bool _standIn)
		{
			if (_value == null)
				return null;
			Type t = _value.GetType();
			if (t.IsPrimitive || t.IsEnum || _value is string)
				return _value;
			object mapped;
			if (!t.IsValueType && _map.TryGetValue(_value, out mapped))
				return mapped;
			if (_value is Object || _value is Delegate || _value is Type || _depth > c_maxDepth)
				return _value;

			if (t.IsValueType)
			{
				if (IsPlainValue(t))
					return _value;
				_value = RuntimeHelpers.GetObjectValue(_value);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!IsPlainValue(f.FieldType))
						f.SetValue(_value, CopyValue(f.GetValue(_value), _map, _depth + 1, _standIn));
				return _value;
			}

			Array array = _value as Array;
			if (array != null)
			{
				Array copy;
				if (IsPlainValue(t.GetElementType()))
					copy = (Array)array.Clone();
				else
				{
					copy = (Array)array.Clone();
					if (array.Rank == 1)
						for (int i = 0; i < array.Length; ++i)
							copy.SetValue(CopyValue(array.GetValue(i), _map, _depth + 1, _standIn), i);
				}
				_map[_value] = copy;
				return copy;
			}

			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)_value;
				IList copy = (IList)Activator.CreateInstance(t, src.Count);
				_map[_value] = copy;
				bool plain = IsPlainValue(t.GetGenericArguments()[0]);
				foreach (object item in src)
					copy.Add(plain ? item : CopyValue(item, _map, _depth + 1, _standIn));
				return copy;
			}

			if ((IsStandIn(t.Assembly) || IsSerializableType(t)) && !t.IsGenericType)
			{
				object copy = IsStandIn(t.Assembly) ? s_memberwiseClone.Invoke(_value, null) : CreateBlank(t);
				_map[_value] = copy;
				CopyFields(_value, copy, _map, _depth + 1);
				return copy;
			}

			if (_standIn)
			{
				ConstructorInfo ctor = GetCopyConstructor(t);
				if (ctor != null)
				{
					object copy = ctor.Invoke(new object[] { _value });
					_map[_value] = copy;
					IDictionary dict = copy as IDictionary;
					if (dict != null && !IsPlainValue(t.GetGenericArguments()[1]))
						foreach (DictionaryEntry entry in (IDictionary)_value)
							dict[entry.Key] = CopyValue(entry.Value, _map, _depth + 1, _standIn);
					return copy;
				}
			}
			return _value;
		}

		// Copy constructor of a System.Collections.Generic collection (Dictionary, HashSet, Queue, ...).
		static ConstructorInfo GetCopyConstructor(Type _t)
		{
			ConstructorInfo found;
			if (s_copyCtors.TryGetValue(_t, out found))
				return found;
			if (_t.IsGenericType && _t.Namespace == "System.Collections.Generic" && _t.GetGenericTypeDefinition() != typeof(Stack<>))
			{
				foreach (ConstructorInfo ci in _t.GetConstructors())
				{
					ParameterInfo[] ps = ci.GetParameters();
					if (ps.Length != 1 || !ps[0].ParameterType.IsInterface || !ps[0].ParameterType.IsGenericType || !ps[0].ParameterType.IsAssignableFrom(_t))
						continue;
					if (found == null || ps[0].ParameterType.GetGenericTypeDefinition() == typeof(IDictionary<,>))
						found = ci;
				}
			}
			s_copyCtors[_t] = found;
			return found;
		}
	}
}
