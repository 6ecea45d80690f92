/*
 * Fills the end-of-race leaderboard rows from race manager events and switches them between a
 * times view and a points view. ClearResults must run before AddResult, since it sizes the points
 * array that AddResult writes by player index; AddResult also fills the row for the finishing
 * position. A Points display sorts the stored results by points and rewrites the rows in that
 * order, while a Null display hides everything. The object deactivates itself two frames after
 * Start.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_RaceLeaderboard : MonoBehaviour 
{
	RaceManager m_raceManager = null;
	RaceManager.DisplayResults m_currentDisplayType;

	struct PointsResult
	{ 
		public string m_name;
		public int m_colourIndex;
		public int m_points;
	}
	
	PointsResult[] m_results;

	public PipeGUI_NameTimeLapPoints[] m_entries = null;
	public UIBistateInteractivePanel m_icons = null;
	public UIBistateInteractivePanel m_eventNumber = null;
	
	private IEnumerator Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults += OnDisplayResults;
			m_raceManager.OnClearResults += ClearResults;
			m_raceManager.OnAddRaceResult += AddResult;
		}
		yield return null;
		yield return null;
		gameObject.SetActiveRecursively(false);
	}
	
	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults -= OnDisplayResults;
			m_raceManager.OnClearResults -= ClearResults;
			m_raceManager.OnAddRaceResult -= AddResult;
		}
	}
	
	private void OnDisplayResults(RaceManager.DisplayResults _display)
	{
		m_currentDisplayType = _display;
		if (_display == RaceManager.DisplayResults.Times)
		{
			m_icons.BringIn();
			foreach(PipeGUI_NameTimeLapPoints entry in m_entries)
			{
				if (entry.IsValid)
				{
					entry.ShowTimes();
				}
			}
		}
		if (_display == RaceManager.DisplayResults.Points)
		{
			m_icons.Dismiss();
			// Start may have deactivated the object, and StartCoroutine needs an active object.
			gameObject.active = true;
			StartCoroutine(ShowPoints());
		}
		else if ( _display == RaceManager.DisplayResults.Null )
		{
			// Stops a pending ShowPoints so it cannot bring rows back after they are hidden.
			StopAllCoroutines();
			m_icons.Dismiss();
			m_eventNumber.Dismiss();
			foreach(PipeGUI_NameTimeLapPoints entry in m_entries)
			{
				entry.Hide();
			}
		}
	}
	
	private IEnumerator ShowPoints()
	{
		foreach(PipeGUI_NameTimeLapPoints entry in m_entries)
		{
			if (entry.IsValid)
			{
				entry.Hide();
			}
		}
		yield return YieldCache.WaitForSeconds(0.75f);
        System.Array.Sort(m_results, PointsSort);
		m_eventNumber.BringIn();
		for (int i = 0; i < m_results.Length; ++i)
		{
			// Row i gets the i-th highest points total, so this order can differ from the
			// finishing order AddResult used.
			PipeGUI_NameTimeLapPoints entry = m_entries[i];
			PointsResult points = m_results[i];
			entry.SetData(points.m_name, points.m_colourIndex, points.m_points);
			if (entry.IsValid)
			{
				entry.ShowPoints();
			}
		}
	}
	
	private void ClearResults(int _numEntries)
	{
		foreach(PipeGUI_NameTimeLapPoints entry in m_entries)
		{
			entry.Invalidate();
		}
		m_results = new PointsResult[_numEntries];
	}
	
	private void AddResult(int _position, string _name, int _playerIndex, int _colourIndex, int _lapsBehind, float _raceTime, float _bestLap, int _points)
	{
		// _position is 1-based: position 1 fills m_entries[0].
		PipeGUI_NameTimeLapPoints entry = m_entries[_position - 1];
		entry.SetData(_name, _colourIndex, _lapsBehind, _raceTime, _bestLap, _points);
		if (m_currentDisplayType == RaceManager.DisplayResults.Times)
		{
			entry.ShowTimes();
		}
		m_results[_playerIndex].m_name = _name;
		m_results[_playerIndex].m_points = _points;
		m_results[_playerIndex].m_colourIndex = _colourIndex;
	}
	
	/// <summary>
	/// Sorts descending by points: lhs 10 and rhs 25 returns 1, which puts 25 first. Equal points
	/// return 0, and their relative order is left to Array.Sort.
	/// </summary>
	private int PointsSort(PointsResult _lhs, PointsResult _rhs)
	{
		if (_lhs.m_points < _rhs.m_points)
		{
			return 1;
		}
		if (_lhs.m_points > _rhs.m_points)
		{
			return -1;
		}
		return 0;
	}
}
