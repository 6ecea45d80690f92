/*
 * Forwards BringIn and Dismiss to its panel, and on Awake destroys the record button when
 * recording is disabled.
 */
using UnityEngine;
using Kamcord;


public class KamcordRaceRecorder : MonoBehaviour
{
	public UIBistateInteractivePanel	m_panel;
	public GameObject					m_button;
	public float 						m_additionalCaptureTime = 2.0f;


	void Awake()
	{
		if( !Settings.KamcordEnabled && m_button != null )
		{
			Destroy(m_button);
			m_button = null;
		}
	}

	public void BringIn()
	{	
		m_panel.BringIn();
	}
	

	public void Dismiss()
	{
		m_panel.Dismiss();
	}
	
}
