/*
 * A tuning asset loaded from Resources. Each array holds four entries, matching the four
 * difficulty levels, and the values written here serve as defaults until the saved asset supplies
 * its own.
 */
using UnityEngine;

public class AISettings : ScriptableObject
{
	// General
	public float m_reactionTime = 0.0625f;
	public float m_suppressGrappleTime = 1.0f;

	// Mistake time
	public float[] m_difficultyLevelMistakeTime = new float[] { 0.33f, 0.22f, 0.11f, 0.0f };

	// Mistake chances
	public float[] m_difficultyLevelMistakeChance = new float[] { 0.1f, 0.067f, 0.033f, 0.0f };

	// Difficulty forward force scale
	public float[] m_difficultyForwardForceScale = new float[] { 0.85f, 0.925f, 1.0f, 1.0f };

	// Grudge
	public float[] m_grudgeThresholds = new float[] { 25.0f, 21.67f, 18.33f, 15.0f };
	public float[] m_grudgeDuration = new float[] { 10.0f, 20.0f, 30.0f, 40.0f };

	/// <summary>
	/// Resources.Load returns null when no asset exists at that path, and the cast then gives null
	/// too.
	/// </summary>
	public static AISettings Load()
	{
		return (AISettings)Resources.Load("AI/AISettings");
	}
}
