// Progression data for a Race in campaign mode
using System;
using UnityEngine;

[Serializable]
public class RaceCampaign : ScriptableObject
{
	public enum Type
	{
		SinglePlayer,
		Multiplayer,
		TurnBased
	}

	public enum EventUnlockType
	{
		None,				// Use EventProgressInfo.m_unlocked flags
		LockLast,			// Use EventProgressInfo.m_unlocked flags but lock the last event 
		FullVersion			// Unlock everything in the full version
	}

	/// Fields:
	public string m_displayName;
	public Type m_type;
	public EventUnlockType m_eventUnlockType;
	public RaceTour[] m_tours;
	public LeaderboardInfo m_totalNutsLeaderboard;
	public int m_maxUnlockPointsInDemo;

	/// Accessors:
	public string DisplayName
	{
		get { return m_displayName; }
	}

	/// Core functionality:
	public static int GetPointsForPosition(int _position)
	{
		// Positions are 1-based; first gets 3, third gets 1, and anything else, including 0, gets
		// 0.
		switch(_position)
		{
		case 1:
			return 3;
		case 2:
			return 2;
		case 3:
			return 1;
		default:
			return 0;
		}
	}
	
	public static int GetPointsForBonus()
	{
		// Bonuses currently always award 0 points.
		return 0;
	}
}
