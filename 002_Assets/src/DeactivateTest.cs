/*
 * On Awake, reads a static bool property named m_methodName from the type named m_className by
 * reflection, and when it is false either destroys or deactivates this object, depending on
 * m_delete.
 */
using System;
using System.Reflection;

using UnityEngine;

public class DeactivateTest : MonoBehaviour
{
	public string m_methodName;
	public string m_className = "AppSettings";
	public bool m_delete;

	void Awake()
	{
		if (string.IsNullOrEmpty(m_className))
		{
			m_className = "AppSettings";
		}

		// If the name does not resolve, this returns null and the component then does nothing,
		// with no log.
		Type settingsType = Type.GetType(m_className);

		if (settingsType != null)
		{
			PropertyInfo methodInfo = settingsType.GetProperty(m_methodName);

			if (methodInfo != null)
			{
				if ((bool)methodInfo.GetValue(null, null) == false)
				{
					if (m_delete)
					{
						Destroy(gameObject);
					}
					else
					{
						gameObject.SetActiveRecursively(false);
					}
				}
			}
			else
			{
				Debug.Log(m_methodName + " does not exist on " + m_className);
			}
		}
	}
}
