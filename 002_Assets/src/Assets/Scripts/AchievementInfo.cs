using UnityEngine;

public class AchievementInfo : ScriptableObject
{
	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Configuration ----------------------------
	public string			m_gameCenterID;		// Game Center achievement ID
	public string			m_googlePlayID;		// Google Play games achievement ID
	//============================================================
	// Getters/setters
	//============================================================
	public string			ID { get { return (Application.platform == RuntimePlatform.Android) ? m_googlePlayID : m_gameCenterID; } }
}
