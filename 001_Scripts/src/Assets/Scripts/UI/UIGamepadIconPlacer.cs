/*
 * Puts a gamepad button icon under this object and shows it only while a linked target has focus.
 * Start builds the icon and, when a target is set, subscribes to its focus events and hides the
 * icon. SetIcon destroys the old icon and creates a new child through UIGamepadIconManager.
 */
using UnityEngine;

public class UIGamepadIconPlacer : MonoBehaviour
{
	GameObject m_icon;
	public string m_iconName;
	public UIGamepadTargetSimple m_target;
	
	// ---------------------------------------------
	
	void Start()
	{
		SetIcon(m_iconName);
			
		if (m_target != null)
		{
			m_target.OnFocusEvent += OnTargetFocus;
			m_target.OnLostFocusEvent += OnTargetLostFocus;
			
			// Hide this icon until we need it
			if (m_icon != null)
			{
				m_icon.SetActiveRecursively(false);
			}
		}
	}
	
	void OnDestroy()
	{
		if (m_target != null)
		{
			m_target.OnFocusEvent -= OnTargetFocus;
			m_target.OnLostFocusEvent -= OnTargetLostFocus;
		}
	}
		
	void OnTargetFocus()
	{
		if (m_icon != null)
		{
			m_icon.SetActiveRecursively(true);
		}
	}
	
	void OnTargetLostFocus()
	{
		if (m_icon != null)
		{
			m_icon.SetActiveRecursively(false);
		}
	}
	
	public void SetIcon(string _iconName)
	{
		if (m_icon != null)
		{
			Destroy(m_icon);
		}
		
		m_iconName = _iconName;
		
		if (UIGamepadManager.IsGamepadActive)
		{
			GameObject icon = UIGamepadIconManager.Get.CreateIcon(m_iconName);
			// Setting the parent keeps the world transform, so the prefab's local scale is saved
			// first and restored afterwards.
			Vector3 origScale = icon.transform.localScale;
			icon.transform.parent = transform;
			icon.transform.localPosition = Vector3.zero;
			icon.transform.localRotation = Quaternion.identity;
			icon.transform.localScale = origScale;
			
			m_icon = icon;
		}
	}
}
