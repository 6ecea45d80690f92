/*
 * Debug key bindings: each frame, every listed key pressed this frame whose modifier is held, or
 * which has no modifier, broadcasts its message name to the target and its children.
 */
using System;

using UnityEngine;

[AddComponentMenu("Debug/Input Key To Message")]
public class InputKeyToMessage : MonoBehaviour
{
	[Serializable]
	public class InputMessagePair
	{
		public KeyCode		m_key;
		public KeyCode		m_modifier;
		public string		m_messageName;
	}

	public InputMessagePair[]	m_messages;
	public GameObject			m_targetObject;
	public string				m_targetObjectTag;

	void Start()
	{
		if(m_targetObjectTag.Length > 0)
		{
			GameObject go = GameObject.FindGameObjectWithTag(m_targetObjectTag);
			if(go != null)
			{
				m_targetObject = go;
			}
		}
	}

	void Update()
	{
		if(m_messages != null)
		{
			// Uses this object when no target was assigned in the inspector or found by tag.
			GameObject target = m_targetObject != null ?
				m_targetObject : gameObject;
			
			foreach(InputMessagePair msg in m_messages)
			{
				if(Input.GetKeyDown(msg.m_key))
				{
					if(msg.m_modifier == KeyCode.None || Input.GetKey(msg.m_modifier))
					{
						target.BroadcastMessage(msg.m_messageName);
					}
				}
			}
		}
	}
}
