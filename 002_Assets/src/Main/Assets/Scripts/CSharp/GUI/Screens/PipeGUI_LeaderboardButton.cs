/*
 * Shows a leaderboard button on the medals results screen and opens the race's leaderboard once
 * the player has clicked and the score for that board has been reported. Race completion captures
 * the current race's leaderboard and clears both flags. The results event then shows the button
 * only for Medals with an authenticated player, Game Center or Google game services support and a
 * known board, and hides it for every other results type. A click sets one flag and a matching
 * report from either score service sets the other; TryShow opens the board only when both are set,
 * whichever came last.
 */
using System.Collections.Generic;
using UnityEngine;

public class PipeGUI_LeaderboardButton : MonoBehaviour
{
	private RaceManager                              m_raceManager;
	private SocialManager                            m_socialManager;
	private LeaderboardInfo                          m_leaderboardInfo;
	private bool                                     m_canDisplay;
	private bool                                     m_hasScore;

	// Called first before any start or update functionality.
	private void Start()
	{
		// Starts hidden; only OnDisplayResults turns it on.
		gameObject.SetActiveRecursively(false);
		
		GameObject go = GameObject.FindGameObjectWithTag("RaceControl");
		if (go != null)
		{
			m_raceManager   = go.GetComponent<RaceManager>();
			m_socialManager = go.GetComponent<SocialManager>();
			m_raceManager.OnDisplayResults += OnDisplayResults;
			m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
		}
		
		// These events are reached through the type, so OnDestroy removes them even when no race
		// manager was found.
		GameCenterManager.reportScoreFinished += OnReportScore;
		GPGManager.submitScoreSucceededEvent += OnSubmitScoreSucceeded;
	}
	
	// Called when the script is being destroyed.
	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults -= OnDisplayResults;
			m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
		}
		
		GameCenterManager.reportScoreFinished -= OnReportScore;
		GPGManager.submitScoreSucceededEvent -= OnSubmitScoreSucceeded;
	}

	// Called when the behaviour is disabled.
	private void OnDisable()
	{
		// Dropping the captured board here makes later reports and clicks do nothing until the
		// next race completes.
		m_leaderboardInfo = null;
		m_canDisplay = false;
		m_hasScore = false;
	}

	// Called when a race completes.
	private void OnRaceComplete(object _sender, System.EventArgs _args)
	{
		m_leaderboardInfo = null;
		m_canDisplay = false;
		m_hasScore = false;
		
		if (m_raceManager == null)
		{
			return;
		}
		
		m_leaderboardInfo = m_raceManager.CurrentRace.m_leaderboard;
	}

	private void OnReportScore(string _leaderboardID)
	{
		if (m_leaderboardInfo != null && _leaderboardID == m_leaderboardInfo.ID)
		{
			m_hasScore = true;
			TryShow();
		}
	}
	
	private void OnSubmitScoreSucceeded(string _leaderboardId, Dictionary<string, object> _scoreReport)
	{
		OnReportScore(_leaderboardId);
	}

	public void OnDisplayResults(RaceManager.DisplayResults _displayResults)
	{
		if (m_raceManager == null)
		{
			return;
		}
		
		if (m_socialManager == null)
		{
			return;
		}

		// Only display leaderboard button for Medals menu.
		switch (_displayResults)
		{
		case RaceManager.DisplayResults.Medals:
			if (m_socialManager.IsPlayerAuthenticated)
			{
				if (m_socialManager.IsGameCenterSupported ||
					m_socialManager.IsGoogleGameServicesSupported)
				{
					if (m_leaderboardInfo != null)
					{
						gameObject.SetActiveRecursively(true);
					}
				}
			}
			break;
		default:
			gameObject.SetActiveRecursively(false);
			break;
		}
	}

	// Called when the Leaderboard button is clicked.
	public void OnLeaderboard()
	{
		if (m_socialManager != null)
		{
			m_socialManager.FlushUpdates();
		}
		
		m_canDisplay = true;
		TryShow();
	}

	private void TryShow()
	{
		if (m_canDisplay && m_hasScore)
		{
			if (m_socialManager != null)
			{
				m_socialManager.ShowLeaderboard(m_leaderboardInfo);
			}
		}
	}
}
