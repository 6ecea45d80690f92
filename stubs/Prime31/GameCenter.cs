// Stand-in for Prime31's GameCenter plugin (GameCenterBinding, GameCenterManager events, GameCenterScore, GameCenterChallenge): one local player; reported scores and achievements are kept in public static collections; each call raises its result event at once; nothing is shown and nothing reaches a network.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GameCenterLeaderboardTimeScope
{
	Today,
	Week,
	AllTime
}

public enum GameCenterViewControllerState
{
	Default = -1,
	Leaderboards,
	Achievements,
	Challenges
}

public class GameCenterScore
{
	public string category;
	public long value;

	public GameCenterScore()
	{
	}

	public GameCenterScore(string _category, long _value)
	{
		category = _category;
		value = _value;
	}
}

public class GameCenterChallenge
{
	public GameCenterScore score;
}

public class GameCenterManager : MonoBehaviour
{
	public static event Action playerAuthenticated;
	public static event Action<string> reportScoreFinished;
	public static event Action<GameCenterChallenge> localPlayerDidSelectChallengeEvent;

	internal static void RaisePlayerAuthenticated() { if (playerAuthenticated != null) playerAuthenticated(); }
	internal static void RaiseReportScoreFinished(string _category) { if (reportScoreFinished != null) reportScoreFinished(_category); }
}

public class GameCenterBinding
{
	// Stand-in only: the local player, what was reported and the last view shown, for tests.
	public static string localPlayerAlias = "LocalPlayer";
	public static readonly List<GameCenterScore> reportedScores = new List<GameCenterScore>();
	public static readonly Dictionary<string, float> reportedAchievements = new Dictionary<string, float>();
	public static string lastShownView;
	private static bool s_authenticated;

	public static void authenticateLocalPlayer()
	{
		s_authenticated = true;
		GameCenterManager.RaisePlayerAuthenticated();
	}

	public static bool isPlayerAuthenticated()
	{
		return s_authenticated;
	}

	public static string playerAlias()
	{
		return s_authenticated ? localPlayerAlias : null;
	}

	// Keeps the score and raises reportScoreFinished(leaderboardId).
	public static void reportScore(long score, string leaderboardId)
	{
		GameCenterScore entry = new GameCenterScore(leaderboardId, score);
		reportedScores.Add(entry);
		GameCenterManager.RaiseReportScoreFinished(leaderboardId);
	}

	public static void reportAchievement(string identifier, float percentComplete)
	{
		reportedAchievements[identifier] = percentComplete;
	}

	public static void resetAchievements()
	{
		reportedAchievements.Clear();
	}

	public static void showAchievements()
	{
		lastShownView = "Achievements";
	}

	public static void showLeaderboardWithTimeScope(GameCenterLeaderboardTimeScope timeScope)
	{
		lastShownView = "Leaderboards";
	}

	public static void showLeaderboardWithTimeScopeAndLeaderboard(GameCenterLeaderboardTimeScope timeScope, string leaderboardId)
	{
		lastShownView = "Leaderboard:" + leaderboardId;
	}

	public static void showGameCenterViewController(GameCenterViewControllerState viewState)
	{
		lastShownView = viewState.ToString();
	}
}
