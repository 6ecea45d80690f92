/*
 * Each frame copies the button's enabled state onto the object group, toggling it only when that
 * state changes from the last one seen.
 */
using UnityEngine;

public class PipeGUI_NextButton : MonoBehaviour
{
	public GameObject m_objects;
	public UIButton m_button;
	private bool m_isActive;

	private void Start()
	{
		m_isActive = true;
	}
	
	private void Update()
	{
		if (m_objects != null)
		{
			if (m_isActive != m_button.controlIsEnabled)
			{
				m_isActive = m_button.controlIsEnabled;
				m_objects.SetActiveRecursively(m_isActive);
			}
		}
	}
}
