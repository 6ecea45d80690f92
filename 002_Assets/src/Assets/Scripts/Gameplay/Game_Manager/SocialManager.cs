using System.Collections.Generic;
using UnityEngine;

// The race control's link to the device's game service, through the Prime31 plugins: Game Center on iOS,
// Google Play games on Android. Scores and achievements are queued, and sent by FlushUpdates once the player
// is signed in; a score stays "updating" until the service reports it (or c_updateTimeout passes).
[AddComponentMenu("Gameplay/Social Manager")]
public class SocialManager : MonoBehaviour
{
	//============================================================
	// Constants
	//============================================================
	const float		c_updateTimeout = 30.0f;
	const float		c_achievementComplete = 100.0f;
	const string	c_twitterConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
	const string	c_twitterConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";

	//============================================================
	// Variables
	//============================================================
	static bool		s_twitterInitialised = false;
	static bool		s_facebookInitialised = false;

	Dictionary<LeaderboardInfo, long>	m_pendingScores = new Dictionary<LeaderboardInfo, long>();
	Dictionary<string, float>			m_sentScores = new Dictionary<string, float>();	// leaderboard ID -> time sent
	List<AchievementInfo>				m_pendingAchievements = new List<AchievementInfo>();
	List<AchievementInfo>				m_sentAchievements = new List<AchievementInfo>();

	//============================================================
	// Getters/setters
	//============================================================
	public static bool IsTwitterInitialised { get { return s_twitterInitialised; } }
	public static bool IsFacebookInitialised { get { return s_facebookInitialised; } }

	public bool IsGameCenterSupported
	{
		get { return Application.platform == RuntimePlatform.IPhonePlayer; }
	}

	public bool IsGoogleGameServicesSupported
	{
		get { return Application.platform == RuntimePlatform.Android && AndroidUtils.IsGooglePlayServicesAvailable; }
	}

	public bool AreChallengesSupported
	{
		get { return IsGameCenterSupported && IsPlayerAuthenticated; }
	}

	public bool IsPlayerAuthenticated
	{
		get
		{
			if (IsGameCenterSupported)
			{
				return GameCenterBinding.isPlayerAuthenticated();
			}
			if (IsGoogleGameServicesSupported)
			{
				return PlayGameServices.isSignedIn();
			}
			return false;
		}
	}

	public string PlayerAlias
	{
		get
		{
			if (IsPlayerAuthenticated)
			{
				if (IsGameCenterSupported)
				{
					return GameCenterBinding.playerAlias();
				}
				GPGPlayerInfo info = PlayGameServices.getLocalPlayerInfo();
				if (info != null)
				{
					return info.name;
				}
			}
			return string.Empty;
		}
	}

	//============================================================
	// Callbacks
	//============================================================
	//=======================================
	//! Unity 'Awake'
	//=======================================
	void Awake()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			// The Facebook plugin needs no set up; Twitter reports when it is ready
			s_facebookInitialised = true;
			if (!s_twitterInitialised)
			{
				TwitterAndroidManager.twitterInitializedEvent += OnTwitterInitialised;
				TwitterAndroid.init(c_twitterConsumerKey, c_twitterConsumerSecret);
			}
		}
	}

	//=======================================
	//! Unity 'Start'
	//=======================================
	void Start()
	{
		GameCenterManager.playerAuthenticated += OnPlayerAuthenticated;
		GameCenterManager.reportScoreFinished += OnReportScoreFinished;
		GPGManager.authenticationSucceededEvent += OnAuthenticationSucceeded;
		GPGManager.submitScoreSucceededEvent += OnSubmitScoreSucceeded;

		AuthenticatePlayer();
	}

	//=======================================
	// Unity 'OnDestroy'
	//=======================================
	void OnDestroy()
	{
		TwitterAndroidManager.twitterInitializedEvent -= OnTwitterInitialised;
		GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
		GameCenterManager.reportScoreFinished -= OnReportScoreFinished;
		GPGManager.authenticationSucceededEvent -= OnAuthenticationSucceeded;
		GPGManager.submitScoreSucceededEvent -= OnSubmitScoreSucceeded;
	}

	void OnTwitterInitialised()
	{
		TwitterAndroidManager.twitterInitializedEvent -= OnTwitterInitialised;
		s_twitterInitialised = true;
	}

	void OnPlayerAuthenticated()
	{
		FlushUpdates();
	}

	void OnAuthenticationSucceeded(string _playerID)
	{
		FlushUpdates();
	}

	void OnReportScoreFinished(string _leaderboardID)
	{
		if (_leaderboardID != null)
		{
			m_sentScores.Remove(_leaderboardID);
		}
	}

	void OnSubmitScoreSucceeded(string _leaderboardID, Dictionary<string, object> _scoreReport)
	{
		OnReportScoreFinished(_leaderboardID);
	}

	//============================================================
	// Interface functions
	//============================================================
	public void AuthenticatePlayer()
	{
		if (IsGameCenterSupported)
		{
			GameCenterBinding.authenticateLocalPlayer();
		}
		else if (IsGoogleGameServicesSupported)
		{
			PlayGameServices.authenticate();
		}
	}

	//! Queues _score for _leaderboard (sent at once if _flush)
	public void UpdateScore(LeaderboardInfo _leaderboard, long _score, bool _flush)
	{
		if (_leaderboard == null)
		{
			return;
		}
		m_pendingScores[_leaderboard] = _score;
		if (_flush)
		{
			FlushUpdates();
		}
	}

	//! Queues _achievement, unless it was already sent
	public void UnlockAchievement(AchievementInfo _achievement)
	{
		if (_achievement == null || m_sentAchievements.Contains(_achievement) || m_pendingAchievements.Contains(_achievement))
		{
			return;
		}
		m_pendingAchievements.Add(_achievement);
	}

	//! Sends the queued scores and achievements, if the player is signed in
	public void FlushUpdates()
	{
		if (!IsPlayerAuthenticated)
		{
			return;
		}

		foreach (KeyValuePair<LeaderboardInfo, long> score in m_pendingScores)
		{
			string id = score.Key.ID;
			if (string.IsNullOrEmpty(id))
			{
				continue;
			}
			m_sentScores[id] = Time.realtimeSinceStartup;
			if (IsGameCenterSupported)
			{
				GameCenterBinding.reportScore(score.Value, id);
			}
			else
			{
				PlayGameServices.submitScore(id, score.Value);
			}
		}
		m_pendingScores.Clear();

		foreach (AchievementInfo achievement in m_pendingAchievements)
		{
			string id = achievement.ID;
			if (!string.IsNullOrEmpty(id))
			{
				if (IsGameCenterSupported)
				{
					GameCenterBinding.reportAchievement(id, c_achievementComplete);
				}
				else
				{
					PlayGameServices.unlockAchievement(id, true);
				}
			}
			m_sentAchievements.Add(achievement);
		}
		m_pendingAchievements.Clear();
	}

	//! True while a score for _leaderboard is queued or sent but not yet reported
	public bool IsUpdating(LeaderboardInfo _leaderboard)
	{
		if (_leaderboard == null)
		{
			return false;
		}
		if (m_pendingScores.ContainsKey(_leaderboard))
		{
			return true;
		}
		float timeSent;
		string id = _leaderboard.ID;
		if (id != null && m_sentScores.TryGetValue(id, out timeSent))
		{
			if (Time.realtimeSinceStartup - timeSent < c_updateTimeout)
			{
				return true;
			}
			m_sentScores.Remove(id);
		}
		return false;
	}

	public void ResetAllAchievements()
	{
		m_pendingAchievements.Clear();
		m_sentAchievements.Clear();
		if (IsGameCenterSupported)
		{
			GameCenterBinding.resetAchievements();
		}
	}

	public void ShowAchievements()
	{
		if (IsGameCenterSupported)
		{
			GameCenterBinding.showAchievements();
		}
		else if (IsGoogleGameServicesSupported)
		{
			PlayGameServices.showAchievements();
		}
	}

	public void ShowLeaderboards()
	{
		if (IsGameCenterSupported)
		{
			GameCenterBinding.showLeaderboardWithTimeScope(GameCenterLeaderboardTimeScope.AllTime);
		}
		else if (IsGoogleGameServicesSupported)
		{
			PlayGameServices.showLeaderboards();
		}
	}

	public void ShowLeaderboard(LeaderboardInfo _leaderboard)
	{
		string id = (_leaderboard != null) ? _leaderboard.ID : null;
		if (string.IsNullOrEmpty(id))
		{
			ShowLeaderboards();
		}
		else if (IsGameCenterSupported)
		{
			GameCenterBinding.showLeaderboardWithTimeScopeAndLeaderboard(GameCenterLeaderboardTimeScope.AllTime, id);
		}
		else if (IsGoogleGameServicesSupported)
		{
			PlayGameServices.showLeaderboard(id, GPGLeaderboardTimeScope.AllTime);
		}
	}

	public void ShowChallenges()
	{
		if (IsGameCenterSupported)
		{
			GameCenterBinding.showGameCenterViewController(GameCenterViewControllerState.Challenges);
		}
	}
}
