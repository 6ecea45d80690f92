/*
 * Selecting the button opens achievements; while the player is signed out, the button is hidden
 * and its control is disabled.
 */
using UnityEngine;

public class PipeGUI_ShowAchievementsButton : PipeGUI_GooglePlayButton
{
	void OnSelected()
	{
		if (m_socialManager != null)
		{
			m_socialManager.ShowAchievements();
		}
	}

	protected override void OnAuthenticationChange( bool _authenticated )
	{
		renderer.enabled = _authenticated;

		if(m_uiObject != null)
		{
			m_uiObject.controlIsEnabled = _authenticated;
		}
	}
}
