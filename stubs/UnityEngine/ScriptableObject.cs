// Stand-in for the Unity engine (UnityEngine, Unity 4 API): ScriptableObject.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal bool m_enabledState;

		public static ScriptableObject CreateInstance(Type _type)
		{
			ScriptableObject so = (ScriptableObject)Cloner.CreateBlank(_type);
			so.RunCreated();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		// Awake and OnEnable, as Unity calls them on a created or instantiated ScriptableObject.
		internal void RunCreated()
		{
			LifeInfo life = LifeInfo.Get(GetType());
			Engine.CallLife(this, life.m_awake);
			m_enabledState = true;
			Engine.CallLife(this, life.m_onEnable);
		}

		internal void RunDestroyed()
		{
			LifeInfo life = LifeInfo.Get(GetType());
			if (m_enabledState)
			{
				m_enabledState = false;
				Engine.CallLife(this, life.m_onDisable);
			}
			Engine.CallLife(this, life.m_onDestroy);
		}
	}
}
