/*
 * Shows a challenge help panel with the target time while the instructor speech is up, but only
 * when the race manager's current challenge has a score. OnRacePrepared fills the time text. A
 * speech Show brings the panel in, and any other state dismisses it if it is active.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_RaceHelp_Challenge : MonoBehaviour 
{
	
	RaceManager m_raceManager = null;
	GameCenterChallenge m_challenge = null;
	bool m_suppressDeactivateOnStart;
	
	public PipeGUI_InstructorSpeech m_speech = null;
	public UIBistateInteractivePanel m_panel = null;
	public SpriteText m_challengeTime = null;
	
	private IEnumerator Start()
	{
		if (m_speech != null)
		{
			m_speech.OnStateChange += OnSpeechStateChange;
		}
		
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceControl != null)
		{
			m_raceManager = raceControl.GetComponent<RaceManager>();
			if (m_raceManager != null)
			{
				m_raceManager.OnRacePrepared += OnRacePrepared;
			}
		}
		// Handlers attach before this one-frame wait, so a Show during it sets the suppress flag
		// and keeps the object active.
		yield return null;
		if (!m_suppressDeactivateOnStart)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
	
	private void OnDestroy()
	{
		if (m_speech != null)
		{
			m_speech.OnStateChange -= OnSpeechStateChange;
		}
		if (m_raceManager != null)
		{
			m_raceManager.OnRacePrepared -= OnRacePrepared;
		}
	}
	
	private void OnRacePrepared()
	{
		GameCenterChallenge challenge = m_raceManager.CurrentChallenge;
		if (challenge != null && challenge.score != null)
		{
			m_challenge = challenge;
			// score.value is read as milliseconds: 83456 becomes 83.456 seconds and shows as
			// 1:23.456. Minutes is the minute component only, so whole hours are not shown.
			float secs = m_challenge.score.value / 1000f;
			System.TimeSpan ts = System.TimeSpan.FromSeconds(secs);
			m_challengeTime.Text = string.Format("{0:D1}:{1:D2}.{2:D3}", ts.Minutes, ts.Seconds, ts.Milliseconds);
		}
		else
		{
			m_challenge = null;
		}
	}
	
	private void OnSpeechStateChange(PipeGUI_InstructorSpeech.State _state)
	{
		//we only have speech if we're loading a challenge.
		if (m_raceManager.CurrentChallenge != null && m_raceManager.CurrentChallenge.score != null)
		{
			if (_state == PipeGUI_InstructorSpeech.State.Show)
			{
				m_suppressDeactivateOnStart = true;
				m_panel.gameObject.active = true;
				m_panel.SendMessage("BringIn");
			}
			else
			{
				if (m_panel.gameObject.active)
				{
					m_panel.SendMessage("Dismiss");
				}
			}
		}
	}
}
