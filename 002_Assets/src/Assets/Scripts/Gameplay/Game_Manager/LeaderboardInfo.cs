using UnityEngine;

public class LeaderboardInfo : ScriptableObject
{
	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Configuration ----------------------------
	public string			m_gameCenterID;		// Game Center leaderboard (category) ID
	public string			m_googlePlayID;		// Google Play games leaderboard ID
	//============================================================
	// Getters/setters
	//============================================================
	// The ID of this leaderboard on this device's service, as its score reports name it
	public string			ID { get { return (Application.platform == RuntimePlatform.Android) ? m_googlePlayID : m_gameCenterID; } }
}
