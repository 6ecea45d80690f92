/*
 * Shows the award earned in the last race and whether the result improved on the saved stats.
 * RaceManager events fill two fields when race stats are finalised and when the save is updated.
 * Refresh applies those fields each time the object is enabled, so the events must arrive before
 * enabling for the values to be current.
 */
using UnityEngine;

public class PipeGUI_Awards : MonoBehaviour
{
	public PackedSprite[]						m_awards;
	public GameObject							m_improvedResult;
	
	private RaceManager 						m_raceManager;
	
	private RaceCampaignSave.AwardType			m_award; 
	private bool								m_improved;
	
	//
	// MonoBehaviour functions
	//

	void Start()
	{	
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(raceControl != null)
		{
			m_raceManager = raceControl.GetComponent<RaceManager>();			
			m_raceManager.OnSaveUpdatedEvent += OnSaveDataUpdated;
			m_raceManager.OnFinalisedRaceStats += OnFinalisedRaceStats;			
		}
	}
	
	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnSaveUpdatedEvent -= OnSaveDataUpdated;
		}
	}
	
	//
	// Callback functions
	//
	
	private void OnFinalisedRaceStats(RaceStats _raceStats)
	{
		m_award = _raceStats.m_award;
	}			
	
	private void OnSaveDataUpdated(object _sender, RaceManager.SaveUpdatedArgs _args)
	{
		RaceCampaignSave.RaceStatsImproved improvements = _args.Improvements;
		
		m_improved = false;
		
		// An improvement in any one of position, best lap or total time counts as improved.
		if (improvements.ImprovedPosition || improvements.ImprovedBestLap || improvements.ImprovedTotalTime)
		{
			m_improved = true;			
		}
	}

	void OnEnable()
	{
		Refresh();
	}	
	
	//
	// Private
	//
	
	private void Refresh()
	{
		if (m_awards != null)
		{
			// The award's integer value is the number of award sprites shown: a value of 2
			// activates elements 0 and 1 and hides the rest.
			int numAwardsToShow = (int)m_award;
			for (int i = 0; i < m_awards.Length; i++)
			{
				if (m_awards[i] != null)
				{
					m_awards[i].gameObject.active = (numAwardsToShow > i);
				}
			}
		}
		
		if (m_improvedResult != null)
		{
			m_improvedResult.active = m_improved;
		}
	}
}
