/*
 * Brings a grades help panel in while the instructor speech is shown and dismisses it otherwise,
 * acting only when the race manager has no challenge or one without a score. Start turns the
 * object off after one frame unless a Show arrives first.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_RaceHelp_Grades : MonoBehaviour 
{
	
	RaceManager m_raceManager = null;
	bool m_suppressDeactivateOnStart;
	
	public PipeGUI_InstructorSpeech m_speech = null;
	public UIBistateInteractivePanel m_panel = null;
	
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
		}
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
	}
	
	private void OnSpeechStateChange(PipeGUI_InstructorSpeech.State _state)
	{
		//this should only show when there is no challenge.
		GameCenterChallenge challenge = m_raceManager.CurrentChallenge;
		if (null == challenge || null == challenge.score)
		{
			if (_state == PipeGUI_InstructorSpeech.State.Show)
			{
				// Keeps Start's delayed deactivation from hiding the panel that was just brought
				// in.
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
