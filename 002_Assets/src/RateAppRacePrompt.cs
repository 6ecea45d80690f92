/*
 * Decides at the end of a single-player race whether to show the review prompt from the
 * RateAppPrompt on the same object. Race events from the RaceManager reset per-race flags at
 * launch, record whether a gold award was earned and whether the save improved, and add each
 * race's play time to Settings.TimeSinceReviewPrompt. OnRaceEnd then runs its checks in order and
 * asks RateAppPrompt to present the dialog only when every check passes.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(RateAppPrompt))]
public class RateAppRacePrompt : MonoBehaviour
{
	#region inspector params
	public float m_minTimeBetweenPrompts;
	public float m_maxTimeBetweenPrompts;
	public int m_minEarnedBolts;
	public float m_dialogDelayTime;
	#endregion

	#region record state
	private GameManager		m_gameManager;
	private RaceManager		m_raceManager;
	private RateAppPrompt	m_rateAppPrompt;

	private float m_startRaceTime;
	private bool  m_threeBolts;
	private bool  m_improved;
	#endregion

	#region start/stop
	// Use this for initialization
    void Start()
    {
		m_gameManager = GetComponent<GameManager>();
		m_raceManager = GetComponent<RaceManager>();

		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent			+= OnRaceLaunch;
			m_raceManager.OnDisplayEndRaceOptions	+= OnRaceEnd;
			m_raceManager.OnRaceAbortedEvent		+= OnRaceAborted;
			
			m_raceManager.OnFinalisedRaceStats		+= OnFinalisedRaceStats;
			m_raceManager.OnSaveUpdatedEvent		+= OnSaveUpdated;
		}

		m_rateAppPrompt = GetComponent<RateAppPrompt>();
		// Postponing the review resets the accumulated time, so the minimum gap restarts from
		// zero.
		m_rateAppPrompt.OnRatingSelected += OnRatingSelected;
    }

	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent			-= OnRaceLaunch;
			m_raceManager.OnDisplayEndRaceOptions	-= OnRaceEnd;
			m_raceManager.OnRaceAbortedEvent		-= OnRaceAborted;
			
			m_raceManager.OnFinalisedRaceStats		-= OnFinalisedRaceStats;
			m_raceManager.OnSaveUpdatedEvent		-= OnSaveUpdated;
		}

		m_rateAppPrompt.OnRatingSelected -= OnRatingSelected;
	}
	#endregion

	#region push data to settings
	private void OnRatingSelected(Settings.RatedType _type)
	{
		if (_type == Settings.RatedType.NotYetRated)
		{
			Settings.TimeSinceReviewPrompt = 0;
		}
	}

	private void UpdateTime()
	{
		// Adds the time since OnRaceLaunch; it runs on abort and on displayed race ends for
		// unrated players, so those races count toward the gap.
		float deltaTime = Time.timeSinceLevelLoad - m_startRaceTime;
		Settings.TimeSinceReviewPrompt += deltaTime;
		
		Log("Review: Time since review: " + Settings.TimeSinceReviewPrompt);
	}
	#endregion

	#region current campaign
	private void OnRaceEnd(bool _display)
	{
		if (!_display)
		{
			return;
		}

        // Returns before UpdateTime, so once the player has rated or refused, race time stops
        // accumulating.
        if (Settings.Rated != Settings.RatedType.NotYetRated)
        {
            return;
        }

		// Update time so we check if enough time has elapsed
		UpdateTime();

		// Check rule conditions
		float timeSinceReview = Settings.TimeSinceReviewPrompt;
		if (timeSinceReview < m_minTimeBetweenPrompts)
		{
			Log("Review: Not enough time");
			return;
		}

		RaceCampaign campaign = m_gameManager.CurrentCampaign;
		if (campaign == null
		||  campaign.m_type != RaceCampaign.Type.SinglePlayer)
		{
			Log("Review: No campaign or single player");
			return;
		}

		if (!m_threeBolts)
		{
			Log("Review: Three bolts were not earned");
			return;
		}

		RaceCampaignSave save = m_gameManager.SaveData;
		// A missing save counts as too few bolts.
		bool boltsOk = save != null ? save.TotalPointsScored >= m_minEarnedBolts : false;
		if (!boltsOk)
		{
			Log("Review: Too few bolts earned: " + (save != null ? save.TotalPointsScored : 0) + "/" + m_minEarnedBolts);
			return;
		}

		// Between the two gaps an improvement is required; for example, with a minimum of 600 and
		// a maximum of 1800 seconds, at 900 the player must have improved their time or position,
		// but at 2000 no improvement is needed.
		if (timeSinceReview < m_maxTimeBetweenPrompts && !m_improved)
		{
			Log("Review: player has not improved");
			return;
		}
		
		// Don't annoy the user if they don't have internet connectivity
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Log("Review: player does not have internet connectivity");
			return;
		}
		
		// Present the prompt
		m_rateAppPrompt.PresentDialog(m_dialogDelayTime);
	}
	#endregion

	#region race data handling
	private void OnRaceLaunch(object _sender, EventArgs _args)
	{
		m_startRaceTime = Time.timeSinceLevelLoad;
		m_threeBolts = false;
		m_improved = false;
	}

	private void OnRaceAborted(object _sender, EventArgs _args)
	{
		UpdateTime();
	}

	private void OnFinalisedRaceStats(RaceStats _raceStats)
	{
		// Only a gold award counts as three bolts.
		m_threeBolts = _raceStats.m_award == RaceCampaignSave.AwardType.Gold;
	}

	private void OnSaveUpdated(object _sender, RaceManager.SaveUpdatedArgs _args) 
	{
		m_improved = _args.Improvements.ImprovedTotalTime || _args.Improvements.ImprovedPosition;
	}
	#endregion

	#region log
	private void Log(string _str)
	{
	}
	#endregion
}
