/*
 * Stateless helpers that step an AI difficulty up or down one level and choose each AI racer's
 * level. Steps stay within Easy to Hard, so the end of that range and Optimal come back unchanged.
 */
using UnityEngine;

public static class AIUtils
{
	public static readonly Color[] s_debugColours = {Color.green, Color.yellow, Color.red, Color.white};

	/// <summary>
	/// With two or more AIs, the AI at index 0 drops one level; on Hard, for example, it races at
	/// Medium while the others stay at Hard. A lone AI keeps the level it was given.
	/// </summary>
	public static AIDifficulty GetAIRacerDifficulty(AIDifficulty _difficulty, int _aiIndex, int _numAIs)
	{
		if (_numAIs >= 2)
		{
			AIDifficulty worstDifficulty = GetWorseDifficulty(_difficulty);
			if (_aiIndex == 0)
				return worstDifficulty;
		}
		return _difficulty;
	}

	public static AIDifficulty GetBetterDifficulty(AIDifficulty _difficulty)
	{
		switch (_difficulty)
		{
			case AIDifficulty.Easy:
				return AIDifficulty.Medium;
			case AIDifficulty.Medium:
				return AIDifficulty.Hard;
		}
		return _difficulty;
	}

	public static AIDifficulty GetWorseDifficulty(AIDifficulty _difficulty)
	{
		switch (_difficulty)
		{
			case AIDifficulty.Medium:
				return AIDifficulty.Easy;
			case AIDifficulty.Hard:
				return AIDifficulty.Medium;
		}
		return _difficulty;
	}
}
