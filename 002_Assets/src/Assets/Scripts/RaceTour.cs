/*
 * A tour asset that lists its races, unlock points and major and minor numbers, and builds
 * localized names and descriptions from them.
 */
using System;
using UnityEngine;

[Serializable]
public class RaceTour : ScriptableObject
{
	#region member_data
	public RaceEvent[]		m_races		= new RaceEvent[0];
	
	public int				m_pointsToUnlock;
	public int 				m_major;
	public int 				m_minor;
	
	public Type				m_type;
	
	public AchievementInfo	m_allCompleteAchievement;
	public AchievementInfo	m_allMasteredAchievement;
	#endregion
	
	#region member_functions
	public string DisplayRaceName(RaceEvent _race)
	{
		for(int ii = 0; ii < m_races.Length; ++ii)
		{
			if(m_races[ii] == _race)
			{
				// Race numbers are one-based, so the race at index 2 is shown as number 3.
				string _raceNumber = string.Format(Language.Get("ID_TourRaceName"), ii + 1);
				return(string.Format("{0} - {1}", DisplayName, _raceNumber));
			}
		}
		// A race that is not in this tour gets just the tour name.
		return(DisplayName);
	}
	#endregion
	
	#region properties
	public string DisplayName
	{
		get
		{
			// The lookup key is built from the asset name.
			return(Language.Get("ID_TOUR_" + name));
		}
	}
	
	public string GetFullDescription(bool _locked)
	{
		string _description;
		if( _locked )
		{
			_description = string.Empty;
		}
		else
		{
			// Example: major 2 and minor 3 give the prefix "2-3: ", followed by the name and a
			// blank line.
			_description = string.Format("{0}-{1}: ", m_major, m_minor) + DisplayName + "\n\n";
		}
		_description += GetDescription(_locked);
		
		return(_description);
	}
	
	public string GetDescription(bool _locked)
	{
		if( _locked )
		{
			return(string.Format(Language.Get("ID_Description_LockedTour"), m_pointsToUnlock));
		}
		else
		{
			return(string.Empty);
		}
	}
	
	public RaceEvent FindRace(string _name)
	{
		for(int ii=0; ii<m_races.Length; ++ii)
		{
			// Returns the first race whose asset name matches, or null when none does.
			if(m_races[ii].name == _name)
			{
				return(m_races[ii]);
			}
		}
		
		return(null);
	}
	#endregion
	
	#region enums
	public enum Type
	{
		Standard,
		Tutorial,
	}
	#endregion
}
