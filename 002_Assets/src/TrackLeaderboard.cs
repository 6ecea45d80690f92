/*
 * Shows a turn-based tournament's standings as one slider bar and name per colour slot. Start
 * finds the match manager on the object tagged RaceControl, subscribes to its match-data updates
 * and loads the current tournament. Refresh totals points from the completed races and stores each
 * player's bar length, with sliders reset to zero. Animate then grows each occupied slider to that
 * length. OnDestroy drops the subscription.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrackLeaderboard : MonoBehaviour
{
	private TurnBasedMatchManager m_turnBasedMatchManager;
	private ITBTournament         m_tournament;
	
	private VehicleData[] m_vehicleData;
	
	/// <summary>
	/// Slider span for one colour slot, as a fraction of the full bar; Refresh always sets m_start
	/// to 0.
	/// </summary>
	private struct VehicleData
	{
		public float       m_start;
		public float       m_end;
		public ITBPlayer   m_player;
		public int         m_points;
	}
	
	public RaceCampaign m_campaign;
	
	public UISlider[]     m_sliders;
	public SpriteText[]   m_playerNames;
	
	// Use this for initialization
	void Start()
	{
		ITBTournament tour = null;
		
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceControl != null)
		{
			m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
			if (m_turnBasedMatchManager != null)
			{
				tour = m_turnBasedMatchManager.CurrentMatchData;
				
				m_turnBasedMatchManager.OnMatchDataUpdatedEvent += OnMatchDataUpdated;
			}
		}
		
		SetTour(tour);
	}
	
	void OnDestroy()
	{
		if (m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnMatchDataUpdatedEvent -= OnMatchDataUpdated;
		}
	}
	
	public void SetTour(ITBTournament _tour)
	{
		m_tournament = _tour;
		Refresh();
	}
	
	void Refresh()
	{
		// Running animations are stopped first so they cannot write values from earlier data onto
		// the sliders.
		StopAllCoroutines();
		
		DestroyVehicles();
		
		if (m_tournament == null)
		{
			return;
		}
		
		int numTracks = m_tournament.NumRaces;
		
		// Four slots indexed by the player's ColourIndex, so m_sliders and m_playerNames need at
		// least four entries.
		m_vehicleData = new VehicleData[4];
		
		// figure out how much of the track has been completed
		int numTracksCompleted = 0;
		
		int maxPoints = 0;
		
		// Races are read in order and the loop stops at the first one not completed, so any
		// completed races after it add no points.
		for(int i = 0; i < numTracks; ++i)
		{
			ITBRace race = m_tournament.GetRace(i);
			
			if (race.RaceState == TurnBasedRaceState.Completed || race.RaceState == TurnBasedRaceState.CompleteWithGhost)
			{
				numTracksCompleted++;
				
				for(int j = 0; j < race.NumRaceResults; j++)
				{
					ITBPlayerResults results = race.GetRaceResults(j);
					ITBPlayer        player  = results.Player;
					
					int position = results.Position;
					
					int vehicleIndex = player.ColourIndex;
					
					// Results whose player has a negative colour index are left out.
					if (vehicleIndex >= 0)
					{
						m_vehicleData[vehicleIndex].m_player = player;
						m_vehicleData[vehicleIndex].m_points += RaceCampaign.GetPointsForPosition(position);
						
						maxPoints = Mathf.Max(maxPoints, m_vehicleData[vehicleIndex].m_points);
					}
				}
			}
			else
			{
				break;
			}
		}
		
		int numPlayers = 0;
		
		foreach(VehicleData vehicle in m_vehicleData)
		{
			numPlayers += vehicle.m_player != null ? 1 : 0;
		}
		
		float totalDistance = 1.0f;
		
		// Example: 4 races with 2 completed gives distancePlayed 0.5, and a player with 10 of the
		// leader's 20 points ends at 0.25.
		float distanceOneTrack = totalDistance / numTracks;
		float distancePlayed = distanceOneTrack * numTracksCompleted;
		
		for(int i = 0; i < 4; ++i)
		{
			string name = string.Empty;
			
			if (m_vehicleData[i].m_player != null)
			{
				// how far along this player is
				float distanceCompleted = 0.0f;
				// With no points scored yet, every bar ends at 0.
				if (maxPoints > 0)
				{
					distanceCompleted = distancePlayed * ((float)m_vehicleData[i].m_points / maxPoints);
				}
				
				float start = 0;
				float end   = start + distanceCompleted;
				
				m_vehicleData[i].m_start = start;
				m_vehicleData[i].m_end   = end;
				
				name = m_vehicleData[i].m_player.Name;
			}
			
			m_playerNames[i].Text = name;
			
			m_sliders[i].Value = 0.0f;
		}
	}
	
	public void Animate()
	{
		if (m_vehicleData != null)
		{
			StopAllCoroutines();
			for(int i = 0; i < 4; ++i)
			{
				if (m_vehicleData[i].m_player != null)
				{
					// The struct is copied into the coroutine, so each animation keeps the end
					// value it started with.
					StartCoroutine(PlayAnimation(m_vehicleData[i], m_sliders[i], 0.5f));
				}
			}
		}
	}
	
	private IEnumerator PlayAnimation(VehicleData _data, UISlider _slider, float _speed)
	{
		yield return YieldCache.WaitForOneSecond;
		
		float totalDistance = (_data.m_end - _data.m_start);
		
		if (totalDistance > 0.001f)
		{
			float distance = 0.0f;
			while(distance < totalDistance)
			{
				yield return null;
				
				// _speed is bar fraction per second; 0.5 fills a full bar in two seconds, and the
				// last step can overshoot, hence the final snap to m_end.
				distance += _speed * Time.deltaTime;
				
				_slider.Value = distance;
			}
			
			_slider.Value = _data.m_end;
		}
	}
	
	private void OnMatchDataUpdated()
	{
		if (m_turnBasedMatchManager != null)
		{
			ITBTournament tour = m_turnBasedMatchManager.CurrentMatchData;
			SetTour(tour);
		}
		else
		{
			// Without a manager, the current tournament is simply redrawn.
			Refresh();
		}
	}
	
	private void DestroyVehicles()
	{
		m_vehicleData = null;
	}
}
