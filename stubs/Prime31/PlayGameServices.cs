// Stand-in for Prime31's Google Play Game Services plugin (PlayGameServices, GPGManager events): one local player; cloud data and scores are kept in public static collections; each call raises its result event at once; nothing reaches a network.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPGManager : MonoBehaviour
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action userSignedOutEvent;
	public static event Action<string> loadCloudDataForKeyFailedEvent;
	public static event Action<int, string> loadCloudDataForKeySucceededEvent;
	public static event Action<string> updateCloudDataForKeyFailedEvent;
	public static event Action<int, string> updateCloudDataForKeySucceededEvent;
	public static event Action<string> clearCloudDataForKeyFailedEvent;
	public static event Action<string> clearCloudDataForKeySucceededEvent;
	public static event Action<string> deleteCloudDataForKeyFailedEvent;
	public static event Action<string> deleteCloudDataForKeySucceededEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;

	internal static void RaiseAuthenticationSucceeded(string _playerId) { if (authenticationSucceededEvent != null) authenticationSucceededEvent(_playerId); }
	internal static void RaiseUserSignedOut() { if (userSignedOutEvent != null) userSignedOutEvent(); }
	internal static void RaiseLoadCloudDataFailed(string _error) { if (loadCloudDataForKeyFailedEvent != null) loadCloudDataForKeyFailedEvent(_error); }
	internal static void RaiseLoadCloudDataSucceeded(int _key, string _data) { if (loadCloudDataForKeySucceededEvent != null) loadCloudDataForKeySucceededEvent(_key, _data); }
	internal static void RaiseDeleteCloudDataSucceeded(string _param) { if (deleteCloudDataForKeySucceededEvent != null) deleteCloudDataForKeySucceededEvent(_param); }
	internal static void RaiseSubmitScoreSucceeded(string _id, Dictionary<string, object> _report) { if (submitScoreSucceededEvent != null) submitScoreSucceededEvent(_id, _report); }
}

public enum GPGLeaderboardTimeScope
{
	Unknown = -1,
	Today = 1,
	Week,
	AllTime
}

public class GPGPlayerInfo
{
	public string name;
}

public class PlayGameServices
{
	// The error that Prime31's Android side reports for an empty cloud slot.
	public const string c_keyNotFoundError = "2002";

	// Stand-in only: the cloud slots by key (what setStateData stored), the submitted scores, the unlocked achievements, the last view shown and the local player, for tests.
	public static readonly Dictionary<int, string> cloudData = new Dictionary<int, string>();
	public static readonly List<KeyValuePair<string, long>> submittedScores = new List<KeyValuePair<string, long>>();
	public static readonly List<string> unlockedAchievements = new List<string>();
	public static string lastShownView;
	public static string localPlayerId = "GPG:0001";
	public static string localPlayerName = "LocalPlayer";
	private static bool s_signedIn;

	public static void authenticate()
	{
		s_signedIn = true;
		GPGManager.RaiseAuthenticationSucceeded(localPlayerId);
	}

	public static bool isSignedIn()
	{
		return s_signedIn;
	}

	public static void signOut()
	{
		s_signedIn = false;
		GPGManager.RaiseUserSignedOut();
	}

	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		if (!s_signedIn)
			return null;
		GPGPlayerInfo info = new GPGPlayerInfo();
		info.name = localPlayerName;
		return info;
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		if (!unlockedAchievements.Contains(achievementId))
			unlockedAchievements.Add(achievementId);
	}

	public static void showAchievements()
	{
		lastShownView = "Achievements";
	}

	public static void showLeaderboards()
	{
		lastShownView = "Leaderboards";
	}

	public static void showLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope)
	{
		lastShownView = "Leaderboard:" + leaderboardId;
	}

	public static void submitScore(string leaderboardId, long score)
	{
		submittedScores.Add(new KeyValuePair<string, long>(leaderboardId, score));
		Dictionary<string, object> report = new Dictionary<string, object>();
		report["leaderboardId"] = leaderboardId;
		report["playerId"] = localPlayerId;
		report["score"] = score;
		GPGManager.RaiseSubmitScoreSucceeded(leaderboardId, report);
	}

	// Keeps the data as the slot's content; no event, as in Prime31 (where updateCloudDataForKey uploads it).
	public static void setStateData(string data, int key)
	{
		cloudData[key] = data;
	}

	// Raises loadCloudDataForKeySucceededEvent(key, data), or loadCloudDataForKeyFailedEvent("2002") for an empty slot.
	public static void loadCloudDataForKey(int key, bool useRemoteDataForConflictResolution)
	{
		string data;
		if (cloudData.TryGetValue(key, out data))
			GPGManager.RaiseLoadCloudDataSucceeded(key, data);
		else
			GPGManager.RaiseLoadCloudDataFailed(c_keyNotFoundError);
	}

	public static void deleteCloudDataForKey(int key, bool useRemoteDataForConflictResolution)
	{
		cloudData.Remove(key);
		GPGManager.RaiseDeleteCloudDataSucceeded(key.ToString());
	}
}
