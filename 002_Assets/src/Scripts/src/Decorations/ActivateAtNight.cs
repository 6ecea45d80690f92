using UnityEngine;

//
// Activates when its gameobject is activated, but checks for daytime.
// First activation will be triggered by Start.
//
public class ActivateAtNight : MonoBehaviour
{
	bool m_hasStarted = false;

	private void Start()
	{
		gameObject.active = SceneSettings.RenderSettings.m_night;
		m_hasStarted = true;
	}

	private void OnEnable()
	{
		// On first enable, OnEnable runs before Start; the flag leaves that first check to Start.
		if (m_hasStarted)
		{
			gameObject.active = SceneSettings.RenderSettings.m_night;
		}
	}
}
