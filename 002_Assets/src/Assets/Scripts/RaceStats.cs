/*
 * Holds one vehicle's results for a race and turns them into a save summary through SaveSummary.
 */
using UnityEngine;

//Class to store stats for a vehicle in a race.
public class RaceStats
{			
	public RaceStats(RaceEvent _race)
	{
		m_race = _race;
		if(_race.HasBonusObjectives)
		{
			// The override array is created only for races with bonus objectives, with one flag
			// per objective.
			m_objectivesPassedOverride = new bool[_race.m_bonusObjectives.Length];
		}
	}
	
	public void Log()
	{

	}
	
	public RaceCampaignSave.VehicleRaceSummary SaveSummary
	{
		get
		{
			RaceCampaignSave.VehicleRaceSummary _summary = new RaceCampaignSave.VehicleRaceSummary();
			_summary.FinishPosition = m_finishPosition;
			_summary.BestLap = m_bestLapTime;
			// Total time is saved only when no laps remain; an unfinished race stores 0.
			_summary.TotalTime = m_numLapsRemaining == 0 ? m_raceTime : 0.0f;
			if(m_race.m_bonusObjectives != null)
			{
				for(int ii = 0; ii < m_race.m_bonusObjectives.Length; ++ii)
				{			
					BonusObjective _objective = m_race.m_bonusObjectives[ii];
					// An objective counts as passed if its override flag is set or the objective
					// reports a pass for these stats.
					bool _passed = m_objectivesPassedOverride[ii] || _objective.HasPassed(this);
					_summary.SetBonusObjectiveCompleted(ii, _passed);
				}
			}
			return(_summary);
		}
	}
	
	#region member_data
	public RaceEvent 			Race		{	get {	return(m_race);	}	}
	
	RaceEvent			m_race;	
	
	public VehicleStats			m_stats;
	
	public float				m_raceTime;	
	public float				m_bestLapTime;	
	
	public int					m_finishPosition;
	
	public int					m_numLapsCompleted;	
	public int					m_numLapsRemaining;
	
	public RaceCampaignSave.AwardType 		m_award;
	
	public bool[]				m_objectivesPassedOverride;
	#endregion
}
