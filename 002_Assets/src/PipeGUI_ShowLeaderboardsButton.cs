/*
 * Selecting the button opens leaderboards once signed in, and otherwise starts sign-in; each
 * authentication change switches the sprite between animation 0 and 1.
 */
using UnityEngine;

public class PipeGUI_ShowLeaderboardsButton : PipeGUI_GooglePlayButton
{
	public PackedSprite		m_sprite	= null;

	bool					m_authenticated = false;

	void OnSelected()
	{
		if (m_socialManager != null)
		{
			if (m_authenticated)
			{
				m_socialManager.ShowLeaderboards();
			}
			else
			{
				m_socialManager.AuthenticatePlayer();
			}
		}
	}

	protected override void OnAuthenticationChange( bool _authenticated )
	{
		m_authenticated = _authenticated;

		if (m_sprite != null)
		{
			m_sprite.PlayAnim(m_authenticated ? 1 : 0);
			// Also stored as the default, not only played now.
			m_sprite.defaultAnim = m_authenticated ? 1 : 0;
		}
	}
}
