// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Transform (hierarchy, local and world position/rotation/scale) and Space.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		internal Transform() { }

		//=== hierarchy

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

		public void SetParent(Transform _parent, bool _worldPositionStays)
		{
			if (!IsAlive(_parent))
				_parent = null;
			if (_parent == (object)m_parent)
				return;
			if (_parent != null && _parent.IsChildOf(this))
			{
				Debug.LogError("Cannot parent " + name + " under its own child " + _parent.name);
				return;
			}
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = _parent;
			if (_parent != null)
				_parent.m_children.Add(this);
			if (_worldPositionStays)
			{
				position = pos;
				rotation = rot;
				m_localScale = _parent == null ? scale : Divide(scale, _parent.lossyScale);
			}
			if (_parent != null)
				m_gameObject.SetAssetTree(_parent.m_gameObject.m_isAsset);
			m_gameObject.RefreshTree();
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null)
					t = t.m_parent;
				return t;
			}
		}

		public bool IsChildOf(Transform _parent)
		{
			for (Transform t = this; t != null; t = t.m_parent)
				if (t == (object)_parent)
					return true;
			return false;
		}

		public int childCount { get { return m_children.Count; } }
		public int GetChildCount() { return m_children.Count; }
		public Transform GetChild(int _index) { return m_children[_index]; }

		public Transform Find(string _name)
		{
			Transform t = this;
			foreach (string part in _name.Split('/'))
			{
				Transform found = null;
				foreach (Transform child in t.m_children)
					if (child.name == part)
					{
						found = child;
						break;
					}
				if (found == null)
					return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string _name) { return Find(_name); }

		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		//=== local and world space

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Vector3 TransformPoint(Vector3 _position)
		{
			Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, _position);
			return m_parent == null ? p : m_parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 _position)
		{
			Vector3 p = m_parent == null ? _position : m_parent.InverseTransformPoint(_position);
			return Divide(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
		}

		public Vector3 TransformDirection(Vector3 _direction) { return rotation * _direction; }
		public Vector3 InverseTransformDirection(Vector3 _direction) { return Quaternion.Inverse(rotation) * _direction; }

		static Vector3 Divide(Vector3 _a, Vector3 _b)
		{
			return new Vector3(_b.x != 0f ? _a.x / _b.x : 0f, _b.y != 0f ? _a.y / _b.y : 0f, _b.z != 0f ? _a.z / _b.z : 0f);
		}

		//=== moving

		public void Rotate(Vector3 _eulerAngles) { Rotate(_eulerAngles, Space.Self); }

		public void Rotate(Vector3 _eulerAngles, Space _relativeTo) { ApplyRotation(Quaternion.Euler(_eulerAngles), _relativeTo); }

		public void Rotate(Vector3 _axis, float _angle) { Rotate(_axis, _angle, Space.Self); }

		public void Rotate(Vector3 _axis, float _angle, Space _relativeTo) { ApplyRotation(Quaternion.AngleAxis(_angle, _axis), _relativeTo); }

		void ApplyRotation(Quaternion _q, Space _relativeTo)
		{
			if (_relativeTo == Space.Self)
				m_localRotation = m_localRotation * _q;
			else
				rotation = _q * rotation;
		}

		// Unity 4's obsolete RotateAround(axis, angle): turns about a world axis through the object's own position; the
		// angle goes straight to the native call, which takes radians (the 3-argument form converts its degrees).
		public void RotateAround(Vector3 _axis, float _angle) { rotation = Quaternion.AngleAxis(_angle * Mathf.Rad2Deg, _axis) * rotation; }

		public void LookAt(Vector3 _worldPosition, Vector3 _worldUp)
		{
			Vector3 dir = _worldPosition - position;
			if (dir.sqrMagnitude > 1e-10f)
				rotation = Quaternion.LookRotation(dir, _worldUp);
		}
	}
}
