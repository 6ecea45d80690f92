// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Component and Behaviour.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject != null ? m_gameObject.m_transform : null; } }

		internal override string GetName() { return m_gameObject != null ? m_gameObject.name : base.GetName(); }
		internal override void SetName(string _value)
		{
			if (m_gameObject != null)
				m_gameObject.name = _value;
			else
				base.SetName(_value);
		}

		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public Component GetComponent(Type _type) { return m_gameObject.GetComponent(_type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool _includeInactive) { return m_gameObject.GetComponentsInChildren<T>(_includeInactive); }

		public void SendMessage(string _methodName) { m_gameObject.SendMessage(_methodName); }
		public void SendMessage(string _methodName, object _value) { m_gameObject.SendMessage(_methodName, _value); }
		public void SendMessage(string _methodName, object _value, SendMessageOptions _options) { m_gameObject.SendMessage(_methodName, _value, _options); }
		public void BroadcastMessage(string _methodName) { m_gameObject.BroadcastMessage(_methodName); }
		public void BroadcastMessage(string _methodName, object _value) { m_gameObject.BroadcastMessage(_methodName, _value); }
		public void BroadcastMessage(string _methodName, SendMessageOptions _options) { m_gameObject.BroadcastMessage(_methodName, _options); }
		public void BroadcastMessage(string _methodName, object _value, SendMessageOptions _options) { m_gameObject.BroadcastMessage(_methodName, _value, _options); }
		public void SendMessageUpwards(string _methodName, object _value, SendMessageOptions _options) { m_gameObject.SendMessageUpwards(_methodName, _value, _options); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				m_enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null)
					mb.Refresh();
			}
		}
	}
}
