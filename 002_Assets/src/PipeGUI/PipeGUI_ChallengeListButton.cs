/*
 * When selected, opens the platform challenges view if challenges are supported, or else the
 * default leaderboard, through the SocialManager on the RaceControl object.
 */
using UnityEngine;

public class PipeGUI_ChallengeListButton : MonoBehaviour
{
	public LeaderboardInfo				m_defaultLeaderboard;
	
	void Awake()
	{
		Destroy (gameObject);
	}
	
	void OnSelected()
	{
		GameObject racing = GameObject.FindGameObjectWithTag("RaceControl");
        if(racing != null) 
        {
			SocialManager social = racing.GetComponent<SocialManager>();
			if(social != null)
			{
				if (social.AreChallengesSupported)
				{
					social.ShowChallenges();
				}
				else
				{
					social.ShowLeaderboard(m_defaultLeaderboard);
				}
			}
		}
	}
}
