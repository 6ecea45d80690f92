/*
 * Keyframes, sorted by race progress, whose conditions and integer biases GlobalAI uses to shift
 * AI rubber banding.
 */
using UnityEngine;

public class RaceAISchedule : ScriptableObject
{
	public enum Condition
	{
		None,
		HumanInFront,
		AIInFront,
		Tie,
		TieOrHumanInFront,
		TieOrAIInFront
	}

	[System.Serializable]
	public class KeyFrame
	{
		public float m_propThroughRace;
		public int m_globalAIBias;
		public int m_bestAIBias;
		public int m_worstAIBias;
		public Condition m_condition;
	}

	public KeyFrame[] m_keyFrames;
}
