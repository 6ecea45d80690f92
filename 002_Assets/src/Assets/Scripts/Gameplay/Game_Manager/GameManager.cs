/*
 * Drives the game's screen flow and race runs as a chain of coroutines on one component. Almost
 * every screen change follows the same pattern: fade the loading screen in, optionally load
 * BlankScene, load the target scene, find its UI controller by the "UIController" tag and
 * configure it, then fade the loading screen out. A race runs inside RunRaceEvent2, which repeats
 * restarts and replays until a RaceEvent_* message sets m_nextRace; HandleNextScreen then
 * dispatches on m_nextScreen. The current campaign, tour, race, save data, pre-race snapshot and
 * unlock bits are shared fields that the selection handlers must set before the race and selection
 * coroutines read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



/*! \brief The main game manager.
 * 
 * All game flow, loading of levels etc is controlled from this game manager.
 */
[RequireComponent(typeof(RaceManager))]
[AddComponentMenu("Gameplay/Game Manager")]
public class GameManager : MonoBehaviour
{
	
	/// <summary>
	/// Values that HandleScreen dispatches on, held in m_prevScreen and m_nextScreen. Race and
	/// RaceSelection have no case of their own, so both fall to the default branch, which reopens
	/// race selection for m_tour.
	/// </summary>
	private enum ScreenType
	{
		Race,
		RaceSelection,
		TourSelection,
		MainMenu,
		
		FreeplayPlayerSelection,
		FreeplayTrackSelection,
		FreeplayRaceSequence,
		
		AsyncMatchSelection,
		AsyncMatchView,
		
		/// <summary>
		/// HandleScreen starts no coroutine for None. The soak test and RunTour set it so that each
		/// race's closing HandleNextScreen call stays on the same flow.
		/// </summary>
		None
	}
	
	/// <summary>
	/// Per-player tournament tally. RunFreeplayRaceSequence sizes the array by the number of
	/// racers, and RunRaceEvent2 hands it to the RaceManager before each race.
	/// </summary>
	public struct TournamentScores
	{
		public int m_points;
		public int m_lastResult;
	}
	
	
	/// <summary>
	/// RunFreeplayRaceSequence reads NextEvent once per race while IsEmpty is false. When IsFinite
	/// is true, NumEvents is the total that the race counter shows.
	/// </summary>
	public interface IFreeplayRaceSequence
	{
		bool IsEmpty { get; }
		RaceEvent NextEvent { get; }
		int NumEvents { get; }
		bool IsFinite { get; }
	}

	
	/// <summary>
	/// Loaded with Application.LoadLevel by RunSinglePlayerRaceCampaign and RunRaceSelection, and
	/// also logged as the analytics state name.
	/// </summary>
	const string c_tourSelectionScene = "TourSelection";
	const string c_raceSelectionScene = "RaceSelection";

	private RaceManager	m_raceManager;
	private TurnBasedMatchManager m_turnBasedMatchManager;

	/// <summary>
	/// One bit per racer slot: by default slot 0 is human and slots 1 to 3 are AI.
	/// SetFreePlayVehicles and RunFreeplayRaceSequence count these bits, and the public setters
	/// overwrite them.
	/// </summary>
	private int m_freeplayHumanPlayerMask = (1 << 0);
	private int m_freeplayAIPlayerMask = (1 << 1) | (1 << 2) | (1 << 3);

	public GameObject	m_loadScreenPrefab;
	public GameObject	m_musicPlayerPrefab;
	public GameObject	m_saveManagerPrefab;
	public Playlist		m_menuPlaylist;

	public float	m_loadScreenFadeTime;
	/// <summary>
	/// Fade from the loading screen into a race the first time only; restarts and replays use
	/// m_blankScreenFadeTime instead.
	/// </summary>
	public float	m_loadScreenToRaceFadeTime = 0.75f;
	public float	m_blankScreenFadeTime;
	/// <summary>
	/// Delay passed when fading the loading screen in, before a scene change.
	/// </summary>
	public float	m_fadeOutDelay = 0.5f;
	/// <summary>
	/// Delay passed when fading the loading screen back out, after the new scene is ready.
	/// </summary>
	public float	m_fadeInDelay = 0.0f;

	/// <summary>
	/// When true, every screen change first loads BlankScene, so the old scene is released before
	/// the next one loads.
	/// </summary>
	public bool		m_loadBlankScreen = true;

	public static bool s_slowLoading = false;
	
	/// <summary>
	/// RunRace polls this every frame; the RaceEvent_* message handlers set it to end the current
	/// run.
	/// </summary>
	bool m_raceCompleted;
	/// <summary>
	/// Ends the restart/replay loop in RunRaceEvent2, which clears it when it begins.
	/// </summary>
	bool m_nextRace;
	/// <summary>
	/// Tells the next loop iteration of RunRaceEvent2 to run the recorded replay instead of the
	/// real event.
	/// </summary>
	bool m_showReplay;
	
	ScreenType m_prevScreen;
	/// <summary>
	/// Targets of HandleNextScreen and HandlePrevScreen. Each screen coroutine sets them, and the
	/// race handlers and RaceSelected may override them.
	/// </summary>
	ScreenType m_nextScreen;
	
	RaceCampaign	m_campaign;
	RaceTour		m_tour;
	RaceEvent		m_race;
	
	SaveManager	m_saveManager;
	RaceCampaignSave		m_saveData;
	/// <summary>
	/// Copy of the tour's save data taken when a single-player race is chosen. RunRaceSelection
	/// shows it so the fanfare can animate the change, and then nulls it.
	/// </summary>
	RaceCampaignSave.RaceTourSaveData	m_previousSaveState;
	/// <summary>
	/// Accumulated by OR-ing the flags that each UpdateSaveData call returns; cleared when a new
	/// single-player race is chosen or when unlock state is reset.
	/// </summary>
	RaceCampaignSave.UnlockFlags		m_unlocks;
	
	GameObject m_loadingScreenGO;
	LoadscreenManager m_loadScreen;
	BusyIcon	m_busyIcon;
	
	GameObject m_musicPlayerGO;
	/// <summary>
	/// Set by LoadRaceBase before the first race scene loads and read by OnLevelWasLoaded to
	/// reverse the track.
	/// </summary>
	bool m_reverseTrack;
	
	/// <summary>
	/// Set by the score-challenge path and handed to the RaceManager in RunRaceEvent2; cleared when
	/// the race loop ends and in Cleanup.
	/// </summary>
	GameCenterChallenge m_challenge;
	/// <summary>
	/// Null outside freeplay sequences and tournament replays.
	/// </summary>
	TournamentScores[] m_tournamentScores;

	IFreeplayRaceSequence	m_freeplayRaceSequence;
	AIDifficulty			m_freeplayAiDifficulty;
	int[]					m_freeplayControllers;
	
	/// <summary>
	/// Keeps the freeplay race loop running; RaceEvent_LeaveRace and RaceEvent_ReturnToMainMenu
	/// clear it.
	/// </summary>
	bool m_freeplayRunning;

	//=========================================================================
	void Awake()
	{
		gameObject.AddComponent<TimeManager>();
	
		// Low priority lets asynchronous scene loads take less time per frame, which keeps the
		// loading screen animating smoothly.
		Application.backgroundLoadingPriority = ThreadPriority.Low;

		// Only one RaceControl-tagged object may exist. A second copy logs an error and destroys
		// itself instead of creating another loading screen and music player.
		GameObject[] raceControls = GameObject.FindGameObjectsWithTag("RaceControl");
		if(raceControls.Length > 1)
		{
			Debug.LogError("There should only be one instance of RaceControl");
			GameObject.Destroy(gameObject);
		}
		else
		{
			// Every transition fades through m_loadScreen, so the prefab must contain a
			// LoadscreenManager in its children.
			m_loadingScreenGO = Instantiate(m_loadScreenPrefab) as GameObject;
			m_loadScreen = m_loadingScreenGO.GetComponentInChildren(typeof(LoadscreenManager)) as LoadscreenManager;
			m_busyIcon = m_loadingScreenGO.GetComponentInChildren(typeof(BusyIcon)) as BusyIcon;

			//Activate music
			//------------------
			if(m_musicPlayerPrefab != null)
			{
				// The music player is optional; StartMusic and OnDestroy both check for null.
				m_musicPlayerGO = Instantiate(m_musicPlayerPrefab) as GameObject;
			}
		}
		
		m_raceManager = GetComponent<RaceManager>();
		// May be null; OnCampaignSelected checks it before starting a turn-based flow.
		m_turnBasedMatchManager = GetComponent<TurnBasedMatchManager>();
		m_saveManager = SaveManager.Find();
	}
	
	//=========================================================================
	void Start()
	{
		StartMusic();
	
		// Unsubscribed in OnDestroy. RespondToChallenges starts as true, so a challenge picked
		// while in the menus is handled at once.
		GameCenterManager.localPlayerDidSelectChallengeEvent += OnChallengeSelected;
		RespondToChallenges = true;
	}
	
	//=========================================================================
	void OnDestroy()
	{
		GameCenterManager.localPlayerDidSelectChallengeEvent -= OnChallengeSelected;
	
		// The loading screen and music player are separate objects instantiated in Awake, so they
		// are destroyed here along with the manager.
		if(m_loadingScreenGO != null)
		{
			GameObject.Destroy(m_loadingScreenGO);
		}
		
		if(m_musicPlayerGO != null)
		{
			GameObject.Destroy(m_musicPlayerGO);
		}
	}

	//=========================================================================
	void OnLevelWasLoaded()
	{
		if(m_reverseTrack)
		{
			// m_reverseTrack is true only during the first scene load of a race whose layout
			// allows reversing.
			TrackUtils.ReverseTrack();
		}
	}
	
	//=========================================================================
	void OnApplicationPause(bool _pause)
	{
		if(_pause)
		{
			// Saves progress when the app is paused, so unlocks reach the save data even if the
			// app is never resumed.
			UpdateSaveData();
		}
	}
	
	//=========================================================================
	void OnApplicationFocus(bool focus) {
		if(focus)
		{
			// Low profile mode is applied again each time focus returns.
			UIUtils.SetLowProfileMode(focus);
		}
	}

	//=========================================================================
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// An Escape key press also applies low profile mode again.
			UIUtils.SetLowProfileMode(true);

		}
	}
	
	//=========================================================================
	public RaceCampaignSave SaveData
	{
		get { return m_saveData; }
	}
	
	//=========================================================================
	void SetCampaign(RaceCampaign _campaign)
	{
		//Initialise
		//-----------
		m_campaign = _campaign;
		// Tour and race are cleared so that nothing from the previous campaign leaks into the new
		// one.
		m_tour = null;
		m_race = null;
		
		//Setup save data
		//-----------------
		m_saveData = m_saveManager.GetSave(m_campaign);
		
		// If the save manager holds no save for this campaign, a fresh RaceCampaignSave component
		// is added to this object. Cleanup later detects this case, because GetSave still returns
		// null, and destroys the component.
		if(m_saveData == null)
		{
			m_saveData = gameObject.AddComponent<RaceCampaignSave>();	
			m_saveData.SetCampaign(_campaign);
		}
	}

	//=========================================================================
	public void OnCampaignSelected(RaceCampaign _campaign)
	{
		SetCampaign(_campaign);
	
		// Each campaign type starts its own coroutine; a campaign type not listed here does
		// nothing after SetCampaign.
		switch(_campaign.m_type)
		{
			case RaceCampaign.Type.SinglePlayer:
				StartCoroutine(RunSinglePlayerRaceCampaign());
				break;
			case RaceCampaign.Type.Multiplayer:
				StartCoroutine(RunMultiplayerRaceCampaign());
				break;
			case RaceCampaign.Type.TurnBased:
				// Without a TurnBasedMatchManager or current match data, a turn-based campaign
				// starts no coroutine.
				if(m_turnBasedMatchManager != null && m_turnBasedMatchManager.CurrentMatchData != null)
				{
					// A match with no races yet, on this player's turn, opens match selection; any
					// other state opens the match view.
					if(m_turnBasedMatchManager.CurrentMatchData.NumRaces == 0 && m_turnBasedMatchManager.IsCurrentPlayersTurn())
					{
						StartCoroutine(StartNewTurnBasedRaceCampaign());
					}			
					else
					{
						StartCoroutine(ResumeTurnBasedRaceCampaign());
					}
				}
				break;
		}
	}
	
	//=========================================================================
	public void StartLoadTest(RaceCampaign _campaign)
	{
		// Skips the save manager lookup and always creates a new save component.
		m_campaign = _campaign;
		m_saveData = gameObject.AddComponent<RaceCampaignSave>();
		m_saveData.SetCampaign(_campaign);
		
		StartCoroutine(RunLoadTest());
	}
	
	//=========================================================================
	System.Collections.IEnumerator RunLoadTest()
	{
		// Loads the base and extra scenes of every race in every tour, in order, without running
		// any of them.
		foreach(RaceTour tour in m_campaign.m_tours)
		{
			foreach(RaceEvent race in tour.m_races)
			{
				yield return StartCoroutine(LoadRaceBase(race));
				yield return StartCoroutine(LoadRaceExtras(race));
			}
		}
	}
	
	
	
	//=========================================================================
	public void StartSoakTest(RaceCampaign _campaign, RaceTour _tour)
	{
		m_campaign = _campaign;
		m_saveData = gameObject.AddComponent<RaceCampaignSave>();
		m_saveData.SetCampaign(_campaign);
		
		if(_tour != null)
		{
			// With a tour, the soak test runs 50 races from it. Without one, it cycles through
			// every tour forever.
			StartCoroutine(RunSoakTest(_tour, 50));
		}
		else
		{
			StartCoroutine(RunSoakTest());
		}
	}
	
	//=========================================================================
	System.Collections.IEnumerator RunSoakTest(RaceTour _tour, int _numTests)
	{
		PersistentState persistentState = PersistentState.Get();
		// Humans are driven by hard AI and races finish automatically; both settings are restored
		// after the loop.
		persistentState.m_aiControlHumans = true;
		persistentState.aiDifficulty = AIDifficulty.Hard;
			
		m_raceManager.AutoFinish = true;
		
		m_tour = _tour;
		// With None, RunRaceEvent's HandleNextScreen changes nothing between races.
		m_nextScreen = ScreenType.None;

		// _numTests of 0 means one pass over the tour's races.
		int numTests = _numTests > 0 ? _numTests : _tour.m_races.Length;
		for(int i = 0 ; i < numTests ; ++i)
		{
			// The index wraps with modulo. For example, 50 tests on a 6-race tour visit races 0 to
			// 5 eight times, then races 0 and 1.
			int raceIndex = i % _tour.m_races.Length;
			RaceEvent race = _tour.m_races[raceIndex];
			switch(race.m_objective)
			{
				case RaceEvent.ObjectiveType.Pickups:
				case RaceEvent.ObjectiveType.Tutorial:
					// Pickup and tutorial races are skipped, but each skip still uses up one of
					// numTests.
					continue;
			}
			
			yield return StartCoroutine(RunSinglePlayerRaceEvent(race, false));
		}

		persistentState.m_aiControlHumans = false;	
		m_raceManager.AutoFinish = false;
	}
	
	//=========================================================================
	System.Collections.IEnumerator RunSoakTest()
	{
		// Never ends; each inner call sets and restores the AI and auto-finish flags for its own
		// tour.
		while(true)
		{
			foreach(RaceTour tour in m_campaign.m_tours)
			{
				yield return StartCoroutine(RunSoakTest(tour, 0));
			}
		}
	}
	
	//=========================================================================
	public void OnOptionsSelected()
	{
	    // Fades to a colour and waits m_fadeOutDelay before the options scene loads.
	    StartCoroutine(GotoScreenSimple("OptionsScreen", true, m_fadeOutDelay));
	}
	
	//=========================================================================
	public void OnCreditsSelected()
	{
	    StartCoroutine(GotoScreenSimple("CreditsScreen", true, m_fadeOutDelay));
	}
	
	//=========================================================================
	public void BootToTitleScreen()
	{
		PlatformSettings.ApplyResolution();
		// Boot uses no colour fade and no delay.
		StartCoroutine(GotoScreenSimple("TitleScreen", false, 0));
	}
	
	//=========================================================================
	public void OnOptionsReturnToMainMenu()
	{
		StartCoroutine(GotoTitleScreen());
	}
	
	//=========================================================================
	public void OnFreeplayOptionsGoBack()
	{
		StartCoroutine(GotoTitleScreen());
	}
	
	//=========================================================================
	public bool OnAccessAllAreas()
	{
		// Returns false, with no change, when there is no save manager.
		if(m_saveManager == null)
			return false;
	
		m_saveManager.OnAccessAllAreas();
		
		// Drops the pre-race snapshot and unlock bits so that no stale fanfare plays against the
		// changed save data.
		m_previousSaveState = null;
		m_unlocks = 0;
		
		// Reloads whichever selection screen is open, detected by the controller component on the
		// UIController object; any other screen is left as it is.
		GameObject go = GameObject.FindGameObjectWithTag("UIController");
		if(go != null)
		{
			if(go.GetComponent<PipeGUI_RaceSelectionUIController>())
			{
				StartCoroutine(RunRaceSelection(m_tour));
			}
			else if(go.GetComponent<PipeGUI_TourPlateSelection>())
			{
				StartCoroutine(RunSinglePlayerRaceCampaign());
			}
		}
		
		return true;
	}
	
	//=========================================================================
	public bool OnRevokeAccessAllAreas()
	{
		if(m_saveManager == null)
			return false;
	
		// Same flow as OnAccessAllAreas: reset the snapshot and unlocks, then reload the open
		// selection screen.
		m_saveManager.OnRevokeAccessAllAreas();
		
		m_previousSaveState = null;
		m_unlocks = 0;
		
		GameObject go = GameObject.FindGameObjectWithTag("UIController");
		if(go != null)
		{
			if(go.GetComponent<PipeGUI_RaceSelectionUIController>())
			{
				StartCoroutine(RunRaceSelection(m_tour));
			}
			else if(go.GetComponent<PipeGUI_TourPlateSelection>())
			{
				StartCoroutine(RunSinglePlayerRaceCampaign());
			}
		}
		
		return true;
	}
	
	//=========================================================================
	public void OnUnlockFullVersion()
	{
		// Resets the snapshot and unlocks and reloads the open selection screen, like the access
		// handlers, but without their return value.
		m_previousSaveState = null;
		m_unlocks = 0;
		
		if(m_saveManager != null)
		{
			m_saveManager.OnUpdateSaveData(null);
		}
		
		GameObject go = GameObject.FindGameObjectWithTag("UIController");
		if(go != null)
		{
			if(go.GetComponent<PipeGUI_RaceSelectionUIController>())
			{
				StartCoroutine(RunRaceSelection(m_tour));
			}
			else if(go.GetComponent<PipeGUI_TourPlateSelection>())
			{
				StartCoroutine(RunSinglePlayerRaceCampaign());
			}
		}
	}
	
	//=========================================================================
	bool FindChallengeData(string _id, out RaceCampaign _campaign, out RaceTour _tour, out RaceEvent _race)
	{
		// An empty id or a missing save manager returns false. Otherwise the search returns the
		// first race, across all campaigns and tours, whose leaderboard id equals the id.
		if(_id.Length > 0 && m_saveManager != null)
		{
			foreach(RaceCampaign campaign in m_saveManager.m_campaigns)
			{
				foreach(RaceTour tour in campaign.m_tours)
				{
					foreach(RaceEvent race in tour.m_races)
					{
						if(race.m_leaderboard != null && race.m_leaderboard.m_gameCenterID == _id)
						{
							_campaign = campaign;
							_tour = tour;
							_race = race;
							return true;
						}
					}
				}
			}
		}
		
		// On failure all out parameters are null, so callers must check the return value before
		// using them.
		_campaign = null;
		_tour = null;
		_race = null;
		return false;
	}
	
	//-------------------------------------------------------------------------
	public static bool IsChallengeSupported(GameCenterChallenge _challenge)
	{
		// Every challenge passes this check.
		return true;
	}
	
	//-------------------------------------------------------------------------
	public void OnChallengeSelected(GameCenterChallenge _challenge)
	{
		if(!IsChallengeSupported(_challenge))
		{
			return;
		}
	
	    // RunRaceEvent2 sets RespondToChallenges to false for the whole race loop, so a challenge
	    // picked mid-race goes to the RaceManager instead of changing screens.
	    if(RespondToChallenges)
	    {
	    	Debug.Log("Responding to challenge");
	        RaceEvent_GotoChallenge(_challenge);
	    }
	    else if(m_raceManager != null)
	    {   
	    	Debug.Log("Deferring challenge");
	        m_raceManager.OnChallengeSelected(_challenge);
	    }
	}

	//-------------------------------------------------------------------------
	IEnumerator RunRace(RaceEvent _raceEvent, bool _quickStart)
	{		
		// RunRaceEvent2 clears m_raceCompleted just before this call, so normally the start
		// message is always sent.
		if(!m_raceCompleted)
		{
			//Send a RaceEvent_StartRace message to buddies to start the race
			BroadcastMessage("RaceEvent_StartRace", _quickStart);
		}
		
		// Polled once per frame until a RaceEvent_* handler sets the flag.
		while(!m_raceCompleted)
		{
			yield return null;
		}
		
		// Save data is updated after every run, including restarts.
		UpdateSaveData();
	}
	
	//-------------------------------------------------------------------------
	void UpdateSaveData()
	{
		if(m_saveData != null)
		{
			// Flags are OR-ed, so several saves between two race selections keep every unlock bit.
			m_unlocks |= m_saveData.UpdateSaveData();
		}
	}
	
	
	//-------------------------------------------------------------------------
	void RaceEvent_Replay()
	{
		// Ends the run without setting m_nextRace, so RunRaceEvent2 loops and restarts the same
		// event.
		m_raceCompleted = true;
	}
	
	//-------------------------------------------------------------------------
	void RaceEvent_ShowReplay()
	{
		// Ends the run and makes the next loop iteration play the recorded replay event.
		m_raceCompleted = true;
		m_showReplay = true;
	}
	
	//-------------------------------------------------------------------------
	void RaceEvent_NextScreen()
	{
		// Ends the run and leaves the race loop; RunRaceEvent then calls HandleNextScreen.
		m_raceCompleted = true;
		m_nextRace = true;
	}

	//-------------------------------------------------------------------------
	void RaceEvent_LeaveRace()
	{
		m_raceCompleted = true;
		m_nextRace = true;
		// Also stops a freeplay sequence after the current race.
		m_freeplayRunning = false;
	}
	
	//-------------------------------------------------------------------------
	void RaceEvent_ReturnToMainMenu()
	{
		StartMusic();
		FlushSocialUpdates();
		
		m_raceCompleted = true;
		m_nextRace = true;
		m_freeplayRunning = false;
		// Overrides whatever next screen the flow had set, so the race loop's HandleNextScreen
		// goes to the title screen.
		m_nextScreen = ScreenType.MainMenu;
	}
	
	//-------------------------------------------------------------------------
	void RaceEvent_GotoChallenge(GameCenterChallenge _challenge)
	{
		// Only challenges that carry a score are handled; any other challenge is ignored.
		if(_challenge != null && _challenge.score != null)
		{
			GotoScoreChallenge(_challenge);
		}
	}
	
	//-------------------------------------------------------------------------
	void GotoScoreChallenge(GameCenterChallenge _challenge)
	{	
		RaceCampaign campaign;
		RaceTour tour;
		RaceEvent race;
		// The score's category is matched against leaderboard ids to find the challenge's race.
		if(FindChallengeData(_challenge.score.category, out campaign, out tour, out race))
		{
			bool locked = false;
			// The lock check uses the challenge campaign's own save from the save manager, not
			// m_saveData.
			RaceCampaignSave save = m_saveManager.GetSave(campaign);
			if(save != null)
			{
				RaceCampaignSave.RaceEventSaveData eventData = save.GetSaveData(tour, race);
				if(eventData != null && eventData.Locked)
				{
					locked = true;
				}
			}
		
			// Stops every coroutine on this component, including a race loop or screen transition
			// in progress, before navigating.
			StopAllCoroutines();
			FlushSocialUpdates();
			
			// A locked race opens race selection for its tour instead of starting the race.
			if(locked)
			{
				Cleanup();
				
				SetCampaign(campaign);
				m_tour = tour;
				StartCoroutine(RunRaceSelection(tour));
			}
			else
			{
				StartCoroutine(GotoScoreChallenge(_challenge, campaign, tour, race));
			}
		}
		else
		{
			// For an unknown leaderboard id, the same flags as a main-menu request are set.
			RaceEvent_ReturnToMainMenu();
		}
	}
	
	//=========================================================================
	IEnumerator LoadRaceBase(RaceEvent _raceEvent)
	{		
		// Load blank screen to get rid of old scene as quickly as possible
		// so the player has an excuse to wait for the new scene.
		{
			AsyncOperation asyncOp = Application.LoadLevelAsync("BlankScene");
			yield return asyncOp;
		}
	
		// Reversal needs the layout to allow it, and either the layout or the event to ask for it.
		m_reverseTrack = _raceEvent.m_layout.CanReverse && (_raceEvent.m_layout.m_reverseTrack || _raceEvent.m_forceReverseTrack);
		
		bool async = true;

		bool firstScene = true;
		for(int i = 0 ; i < _raceEvent.m_layout.NumScenes ; ++i)
		{
			string scene = _raceEvent.m_layout.GetScene(i, _raceEvent.m_variant);
			if(async)
			{
				// A scene already loaded under the same name is not loaded again.
				if(Application.loadedLevelName != scene)
				{
					// The first scene replaces BlankScene; every later scene is added on top of
					// it.
					AsyncOperation asyncOp = firstScene ? Application.LoadLevelAsync(scene) : Application.LoadLevelAdditiveAsync(scene);
					yield return asyncOp;
				}
			}
			else
			{
				if(firstScene)
				{
					Application.LoadLevel(scene);
				}
				else
				{
					Application.LoadLevelAdditive(scene);
				}
				yield return null;
			}
			
			// Cleared after the first scene, so OnLevelWasLoaded reverses the track only while
			// that scene loads.
			m_reverseTrack = false;
			firstScene = false;
		}
		
		if(async)
		{
			// The race GUI scene is always loaded last, additively.
			AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync(_raceEvent.GUIScene);
			yield return asyncOp;
		}
		else
		{
			Application.LoadLevelAdditive(_raceEvent.GUIScene);
			yield return null;
		}	
	}
	
	//=========================================================================
	IEnumerator LoadRaceExtras(RaceEvent _raceEvent)
	{
		bool async = true;
		
		// Each extra scene is loaded additively, followed by one more frame of waiting.
		foreach(string scene in _raceEvent.m_extraScenes)
		{
			if(async)
			{
				AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync(scene);
				yield return asyncOp;
			}
			else
			{
				Application.LoadLevelAdditive(scene);
				yield return null;
			}
			
			yield return null;
		}
	}

	//=========================================================================
	IEnumerator PrepareRace(RaceEvent _raceEvent, bool _quickStart)
	{
		RaceCampaignSave.RaceEventSaveData saveData = null;
		// Uses the tour's stored data for this event when both a tour and save data exist.
		if(m_tour != null && m_saveData != null)
		{
			saveData = m_saveData.GetSaveData(m_tour, _raceEvent);
		}
		
		if(saveData == null)
		{
			// Freeplay, replays or a missing tour get default save data, initialised with a null
			// first argument.
			saveData = new RaceCampaignSave.RaceEventSaveData();
			saveData.InitSaveData(null, _raceEvent);
		}
	
		m_raceManager.PrepareRace(_raceEvent, saveData, _quickStart);

		//Wait for all objects to init
		yield return null;
		
		//Batch and warmup
		SceneSettings.RenderSettings.MeshBatcher.Batch();
		// Shader warmup runs after batching, once the race objects have initialised, so first-use
		// stalls happen behind the loading screen.
		Shader.WarmupAllShaders();

		//Wait for renderer to clear meshes
		yield return null;
	}
	
	//-------------------------------------------------------------------------
	IEnumerator RunTour(RaceTour _tour)
	{		
		// None keeps each race's HandleNextScreen from leaving the tour; tour selection is opened
		// only after the last race.
		m_nextScreen = ScreenType.None;
		for(int i = 0 ; i < _tour.m_races.Length ; ++i)
		{			
			RaceEvent raceEvent = _tour.m_races[i];
			
			//Check if locked
			if(m_saveData != null)
			{
				RaceCampaignSave.RaceEventSaveData saveData = m_saveData.GetSaveData(_tour, raceEvent);
				if(saveData.Locked)
				{
					// Locked races are skipped.
					continue;
				}
			}
			
			yield return StartCoroutine(RunSinglePlayerRaceEvent(raceEvent, false));
		}
		
		m_nextScreen = ScreenType.TourSelection;
		HandleNextScreen();
		
		yield return null;
	}
	
	//-------------------------------------------------------------------------
	IEnumerator RunSinglePlayerRaceEvent(RaceEvent _raceEvent, bool _quickStart)
	{
		//Want to get ai by colour index.
		int humanMask = 0x01 << Settings.PlayerColour;
		int aiMask = 0;
		// AIs take the lowest colour indices other than the player's. For example, with colour 2
		// and 4 racers, aiCount is 3, bits 0, 1 and 3 are set, so aiMask is 11 and humanMask is 4.
		int aiCount = _raceEvent.m_numRacers-1;
		{
			int index = 0;
			while(aiCount > 0)
			{
				if(Settings.PlayerColour != index)
				{
					aiMask |= 0x01 << index;
					aiCount--;
				}
				
				index++;
			}
		}
		
		_raceEvent.m_humanMask = humanMask;
		_raceEvent.m_aiMask = aiMask;
		
		// A plain method returning the iterator rather than an iterator itself, so the masks are
		// written as soon as it is called, before StartCoroutine runs anything.
		return RunRaceEvent(_raceEvent, _quickStart);
	}
	
	//-------------------------------------------------------------------------
	IEnumerator RunRaceEvent(RaceEvent _raceEvent, bool _quickStart)
	{
		// Freeplay, tournament replay and ghost replay call RunRaceEvent2 directly, so they can
		// set their own next screen first.
		yield return StartCoroutine(RunRaceEvent2(_raceEvent, _quickStart));
		HandleNextScreen();
	}

	//-------------------------------------------------------------------------
	IEnumerator RunRaceEvent2(RaceEvent _raceEvent, bool _quickStart)
	{
		// Challenges stay deferred until the loop ends.
		RespondToChallenges = false;
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_loadScreenFadeTime, false, 0));

		// Both values are handed over before loading; they are null for plain single-player races
		// unless a challenge was set.
		m_raceManager.TournamentScores = m_tournamentScores;
		m_raceManager.CurrentChallenge = m_challenge;	
		
		// load race and extras
		yield return StartCoroutine(LoadRaceBase(_raceEvent));
		
		Analytics.LogState("InRace");
		
		bool haveRaced = false;
		m_nextRace = false;
		m_showReplay = false;
		
		// Replays run on a clone with no human slots and flags that keep them from scoring or
		// giving upgrades. Its four player slots are indexed by vehicle colour.
		RaceEvent replayRaceEvent = Instantiate(_raceEvent) as RaceEvent;
		replayRaceEvent.name = _raceEvent.name;
		replayRaceEvent.m_humanMask = 0;
		replayRaceEvent.m_runFlags = RaceEvent.RunFlags.DontTrackTournamentPoints | RaceEvent.RunFlags.DontAddRacePoints | RaceEvent.RunFlags.NoUpgrades;
		replayRaceEvent.m_playerData = new RaceEvent.PlayerData[4];
		
		// Each iteration is one run: the first race, a restart, or a replay.
		while(!m_nextRace)
		{		
			RaceEvent activeEvent = m_showReplay ? replayRaceEvent : _raceEvent;
			
			// Load extra scenes if we're doing a restart
			if(haveRaced)
			{
				//Fade down before unloading as it will look messy if we don't
				yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0));
				
				// From the second run onward, the race is reset and DeleteOnReplay-tagged objects
				// are removed behind the loading screen.
				m_raceManager.PrepareToReplayRace();
				
				GameObject[] objectsToDelete = GameObject.FindGameObjectsWithTag("DeleteOnReplay");
				if(objectsToDelete != null)
				{
					foreach(GameObject obj in objectsToDelete)
					{
						Destroy(obj);
					}
				}
				yield return null;
			}
			
			if(m_showReplay)
			{
				Analytics.LogEvent("RaceReplay", "name", activeEvent.name);
			}
			else
			{
				Analytics.LogEvent("RaceStarted", "name", activeEvent.name, "restarted", haveRaced.ToString());
			}

			// Static flag telling FleePursuer whether this run is a replay.
			FleePursuer.s_replayPlay = m_showReplay;
		
			// Extras are loaded on every run, the first included.
			yield return StartCoroutine(LoadRaceExtras(activeEvent));
			
			BroadcastMessage("Event_ConfigureForHumanPlayers", activeEvent.m_humanMask, SendMessageOptions.DontRequireReceiver);

			// Restarts and callers may ask for a quick start, but an event with
			// m_disableQuickStart never gets one.
			bool quickStart = (activeEvent.m_disableQuickStart ? false : (haveRaced || _quickStart));
			yield return StartCoroutine(PrepareRace(activeEvent, quickStart));

			//Don't fade in the first time, but do any subsequent times
			float fadeTime = haveRaced ? m_blankScreenFadeTime : m_loadScreenToRaceFadeTime;
			bool fadeToColour = haveRaced;
			yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, fadeTime, fadeToColour, m_fadeInDelay));
			
			m_raceCompleted = false;
			// m_showReplay is cleared before the run, so it is true afterwards only if
			// RaceEvent_ShowReplay was received during this run.
			bool wasReplay = m_showReplay;
			m_showReplay = false;
			yield return StartCoroutine(RunRace(activeEvent, quickStart));
			
			// After a real run that ended with a replay request, each racer's ghost is copied into
			// the replay slot for its vehicle colour. For example, racer 0 in colour 2 sets bit 4
			// of aiMask and fills m_playerData[2]. Replaying a replay keeps the ghosts already
			// captured.
			if(m_showReplay && !wasReplay)
			{
				replayRaceEvent.m_aiMask = 0;

				for(int i = 0 ; i < replayRaceEvent.m_playerData.Length ; ++i)
				{
					// Only the first m_numRacers of the four slots hold vehicles.
					if(i < activeEvent.m_numRacers)
					{
						Vehicle vehicle = m_raceManager.GetVehicle(i);
						int colourIndex = vehicle.ColourIndex;
					
						replayRaceEvent.m_aiMask |= 1 << colourIndex;
						replayRaceEvent.m_playerData[colourIndex].m_ghostData = m_raceManager.GetGhostData(i);
						replayRaceEvent.m_playerData[colourIndex].m_name = m_raceManager.GetPlayerName(i);
						replayRaceEvent.m_playerData[colourIndex].m_playerIndex = i;
						replayRaceEvent.m_playerData[colourIndex].m_gridIndex = m_raceManager.GetGridIndex(i);
						replayRaceEvent.m_playerData[colourIndex].m_localPlayer = true;
					}
				}
			}
			
			if(activeEvent.m_replaysRemaining > 0)
			{
				// The count stops at zero and never goes negative.
				activeEvent.m_replaysRemaining--;
			}
			
			haveRaced = true;
		}
		
		// Cleared so the challenge does not carry over into the next race.
		m_challenge = null;
		
		// The replay clone lives only as long as this event's loop.
		Destroy(replayRaceEvent);
		
		RespondToChallenges = true;
	}
	
	//=========================================================================
	void SetFreePlayVehicles()
	{
		int numHumans = BitUtils.BitCount(m_freeplayHumanPlayerMask);
		int numAis = BitUtils.BitCount(m_freeplayAIPlayerMask);
		
		int numRacers = numHumans + numAis;
		
		// Up to eight styles. Unlocked ones are packed at the front of the array; any entries
		// beyond them stay 0.
		int[] vehicleIndices = new int[8];
		int numUnlockedVehicles = 0;
		
		//Build list of unlocked vehicles
		//--------------------------------
		{
			for(int i = 0 ; i < 8 ; ++i)
			{
				if(GlobalSave.IsVehicleStyleUnlocked(i))
				{
					vehicleIndices[numUnlockedVehicles++] = i;
				}
			}
		}
		
		//Shuffle cars
		//--------------
		{
			// Fisher-Yates shuffle over the unlocked styles only; Random.Range with int arguments
			// excludes its upper bound.
			int len = numUnlockedVehicles;
			for (int i = 0; i < len; i++) 
			{
				int tmp = vehicleIndices[i];
				int r = UnityEngine.Random.Range(i, len);
				vehicleIndices[i] = vehicleIndices[r];
				vehicleIndices[r] = tmp;
			}
		}
		
		//For one player we want to ensure we pick the one they last drove
		//-----------------------------------------------------------------
		if(numHumans == 1)
		{
			//Find index in vehicle indices
			for(int i = 0 ; i < numUnlockedVehicles ; ++i)
			{
				if(vehicleIndices[i] == Settings.VehicleStyleIndex)
				{
					//Zero swap
					int tmp = vehicleIndices[0];
					vehicleIndices[0] = vehicleIndices[i];
					vehicleIndices[i] = tmp;
					break;
				}
			}
		}
		
		//Assign vehicles
		//---------------
		for(int i = 0 ; i < numRacers ; ++i)
		{
			VehicleFactory.SetStyle(i, vehicleIndices[i]);
		}
	}
	
	//-------------------------------------------------------------------------
	IEnumerator RunFreeplayRaceSequence()
	{
		// One score entry per set bit across the human and AI masks.
		int numPlayers = BitUtils.BitCount(m_freeplayHumanPlayerMask | m_freeplayAIPlayerMask);
		m_tournamentScores = new TournamentScores[numPlayers];

		m_freeplayRunning = true;	
		
		SetFreePlayVehicles();
		
		int raceCount = 0;
		// (-1, -1) is the neutral race count, also restored after the loop and in Cleanup.
		m_raceManager.SetRaceCount(-1, -1);
		// Ends when the sequence runs out or a leave/main-menu handler clears m_freeplayRunning;
		// the sequence must be set before this runs.
		while(m_freeplayRunning && !m_freeplayRaceSequence.IsEmpty)
		{
			RaceEvent nextEvent = m_freeplayRaceSequence.NextEvent;
			// Each race runs on a clone, so the freeplay overrides never change the source event;
			// the clone is destroyed after the race.
			RaceEvent raceEvent = Instantiate(nextEvent) as RaceEvent;
			raceEvent.name = nextEvent.name;
			raceEvent.m_aiDifficulty = m_freeplayAiDifficulty;
			raceEvent.m_allAIsTheSame = true;
			raceEvent.m_humanMask = m_freeplayHumanPlayerMask;
			raceEvent.m_aiMask = m_freeplayAIPlayerMask;
			// The same controller array is shared by every cloned event.
			raceEvent.m_controllers = m_freeplayControllers;
			raceEvent.m_numRacers = BitUtils.BitCount(m_freeplayHumanPlayerMask) + BitUtils.BitCount(m_freeplayAIPlayerMask);
			raceEvent.m_runFlags = RaceEvent.RunFlags.NoUpgrades;
			
			// Only finite sequences report progress. For example, the third race of five calls
			// SetRaceCount(3, 5).
			if(m_freeplayRaceSequence.IsFinite)
			{
				raceCount++;
				m_raceManager.SetRaceCount(raceCount, m_freeplayRaceSequence.NumEvents);
			}

			yield return StartCoroutine(RunRaceEvent2(raceEvent, false));
			
			Destroy(raceEvent);
		}
		
		m_raceManager.SetRaceCount(-1, -1);
		m_tournamentScores = null;

		
		// The sequence always returns to track selection, even when left early.
		m_nextScreen = ScreenType.FreeplayTrackSelection;
		HandleNextScreen();
	}
	
	//=========================================================================
	IEnumerator RunTournamentReplay(RaceEvent _raceEvent, int _raceIndex, int _raceCount, TournamentScores[] _scores)
	{		
		m_tournamentScores = _scores;
		// The race position is shown during the replay and reset to (-1, -1) afterwards.
		m_raceManager.SetRaceCount(_raceIndex, _raceCount);
		yield return StartCoroutine(RunRaceEvent2(_raceEvent, false));
		m_raceManager.SetRaceCount(-1, -1);
		m_tournamentScores = null;
		
		// Tournament replays always return to the async match view.
		m_nextScreen = ScreenType.AsyncMatchView;
		HandleNextScreen();
	}
	
	//=========================================================================
	IEnumerator RunReplay(RaceEvent _raceEvent, RaceEvent.GhostType _ghostType)
	{
		byte[] ghostData = _raceEvent.GetGhostData(_ghostType);
		// With no ghost of that type, the method goes straight back to race selection.
		if(ghostData != null)
		{
			// Save data is detached so the replay's UpdateSaveData records nothing and PrepareRace
			// uses default data; it is restored afterwards.
			RaceCampaignSave prevSaveData = m_saveData;
			m_saveData = null;
			
			//Run Race
			//---------
			RaceEvent newEvent = Instantiate(_raceEvent) as RaceEvent;
			int colourIndex = Settings.PlayerColour;			

			newEvent.m_humanMask = 0; 
			// A single AI slot at the player's colour drives the ghost; no human takes part.
			newEvent.m_aiMask = 1 << colourIndex; 
			newEvent.m_runFlags = RaceEvent.RunFlags.DontTrackTournamentPoints;
			newEvent.m_playerData = new RaceEvent.PlayerData[4];
			newEvent.m_playerData[colourIndex].m_ghostData = ghostData;
			newEvent.m_playerData[colourIndex].m_name = "Replay";
			newEvent.m_playerData[colourIndex].m_playerIndex = 0; 
			
			yield return StartCoroutine(RunRaceEvent2(newEvent, false));
			
			Destroy(newEvent);
			
			m_saveData = prevSaveData;
		}
		
		m_nextScreen = ScreenType.RaceSelection;
		HandleNextScreen();
	}
	
	//=========================================================================
	IEnumerator RunRaceSelection(RaceTour _tour)
	{
		bool fadeToColour = false;
		float fadeTime = m_loadScreenFadeTime;
		// Race selection fades without a colour.
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, fadeTime, fadeToColour, 0));

		//Load race selection scene
		//--------------------------
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		if(m_saveData != null)
		{
			// Campaign and global saves are cloud-synced while the screen is blank, before the
			// selection scene loads.
			m_saveData.CloudSync();
		}
		
		GlobalSave.DoCloudSync();
		
		Application.LoadLevel(c_raceSelectionScene);
		Analytics.LogState(c_raceSelectionScene);
		
		//Let stuff warm up
		yield return null;
		
		// Going back from race selection reopens tour selection.
		m_prevScreen = ScreenType.TourSelection;
		
		//Force set up
		PipeGUI_RaceSelectionUIController gui = GameObjectUtils.FindComponentWithTag<PipeGUI_RaceSelectionUIController>("UIController");
		RaceCampaignSave.RaceTourSaveData saveData;
		// The snapshot is used only if it belongs to the tour being shown, so the screen first
		// shows the pre-race state.
		if(m_previousSaveState != null && m_previousSaveState.Tour == m_tour)
		{
			saveData = m_previousSaveState;
		}
		else
		{
			m_previousSaveState = null;
			saveData = m_saveData.GetSaveData(m_tour);
		}
		gui.SetCampaign(m_campaign, m_saveData, m_tour, saveData);
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, fadeTime, fadeToColour, m_fadeInDelay));
		
		// A snapshot exists only when returning from a single-player race, so the fanfare plays
		// only then. A tour unlock also passes the highest unlocked tour.
		if(m_previousSaveState != null)
		{
			RaceTour unlockedTour = null;
			if((m_unlocks & RaceCampaignSave.UnlockFlags.Tour) != 0)
			{
				unlockedTour = m_saveData.GetHighestUnlockedTour();
			}
			
			gui.PlayFanfare(m_saveData.GetSaveData(m_tour), m_busyIcon, unlockedTour);
		}

		// Cleared so the fanfare plays once.
		m_previousSaveState = null;
	}
	
	//=========================================================================
	void SetSinglePlayerVehicles()
	{	
		// Slot 0 always gets the player's style. Slots 1 to 3 get the lowest other styles; for
		// example, a player style of 1 gives 0, 2 and 3.
		VehicleFactory.SetStyle(0, Settings.VehicleStyleIndex);
		
		int styleIndex = 0;
		for(int i = 1 ; i < 4 ; ++i)
		{
			if(styleIndex == Settings.VehicleStyleIndex)
			{
				styleIndex++;
			}
			
			VehicleFactory.SetStyle(i, styleIndex);
			styleIndex++;
		}
	}
	
	//-------------------------------------------------------------------------
	IEnumerator RunSinglePlayerRaceCampaign()
	{
		//De-ref current race
		m_race = null;
	
	    yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, m_fadeOutDelay));

		//Load tour selection scene
		//--------------------------
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		if(m_saveData != null)
		{
			m_saveData.CloudSync();
		}
		
		GlobalSave.DoCloudSync();
		
		Application.LoadLevel(c_tourSelectionScene);
		Analytics.LogState(c_tourSelectionScene);
		
		//Let stuff warm up
		yield return null;
		
		// Going back from tour selection goes to the main menu.
		m_prevScreen = ScreenType.MainMenu;
		
		//Force set up
		//-------------
		PipeGUI_TourPlateSelection gui = GameObjectUtils.FindComponentWithTag<PipeGUI_TourPlateSelection>("UIController");
		
		// m_saveData must be set here; SetCampaign guarantees that for campaigns opened through
		// it.
		gui.SetCampaign(m_campaign, m_saveData, m_tour);
		gui.PlayFanfare(m_saveData, m_busyIcon);
		
		// Vehicles are reassigned every time tour selection is shown.
		SetSinglePlayerVehicles();
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	
	//=========================================================================
	IEnumerator RunMultiplayerRaceCampaign()
	{
		yield return StartCoroutine(GotoFreeplayPlayerSelection());		
	}
	
	//=========================================================================
	IEnumerator GotoFreeplayPlayerSelection()
	{
	    yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, m_fadeOutDelay));
	
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		// The gamepad variant is a different scene, but both are logged under the same analytics
		// state.
		if(UIGamepadManager.IsGamepadActive)
		{
        	Application.LoadLevel("FreeplayPlayerSelectionGamepad");		
		}
		else
		{
			Application.LoadLevel("FreeplayPlayerSelection");
		}
		Analytics.LogState("FreeplayPlayerSelection");
		
		//Let stuff warm up
		yield return null;
		
		m_prevScreen = ScreenType.MainMenu;
		// Going forward from player selection opens track selection.
		m_nextScreen = ScreenType.FreeplayTrackSelection;
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	//=========================================================================
	IEnumerator GotoFreeplayTrackSelection()
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, m_fadeOutDelay));
		
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		Application.LoadLevel("FreeplayTrackSelection");
		Analytics.LogState("FreeplayTrackSelection");
		
		//Let stuff warm up
		yield return null;
		
		m_prevScreen = ScreenType.FreeplayPlayerSelection;
		// Going forward from track selection starts the freeplay race sequence.
		m_nextScreen = ScreenType.FreeplayRaceSequence;
		
		//Force set up
		//-------------
		PipeGUI_TournamentTrackSelection gui = GameObjectUtils.FindComponentWithTag<PipeGUI_TournamentTrackSelection>("UIController");
		// Track selection always lists the campaign's first tour.
		gui.SetTour(m_campaign.m_tours[0]);
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}

	//=========================================================================
	IEnumerator StartNewTurnBasedRaceCampaign()
	{
		yield return StartCoroutine(GotoAsyncMatchSelection());
	}
	
	//=========================================================================
	IEnumerator GotoAsyncMatchSelection()
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, m_fadeOutDelay));
		
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		Application.LoadLevel("AsyncMatchSelection");
		Analytics.LogState("AsyncMatchSelection");
		
		//Let stuff warm up
		yield return null;
		
		m_prevScreen = ScreenType.MainMenu;
		// Going forward from match selection opens the match view.
		m_nextScreen = ScreenType.AsyncMatchView;
		
		//Force set up
		//-------------
		PipeGUI_TournamentTrackSelection gui = GameObjectUtils.FindComponentWithTag<PipeGUI_TournamentTrackSelection>("UIController");
		// Match selection uses the same track-selection controller, with the campaign's first
		// tour.
		gui.SetTour(m_campaign.m_tours[0]);
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	//=========================================================================
	IEnumerator ResumeTurnBasedRaceCampaign()
	{
		yield return StartCoroutine(GotoAsyncMatchView());
	}
	
	//=========================================================================
	IEnumerator GotoAsyncMatchView()
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, m_fadeOutDelay));
		
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		Application.LoadLevel("AsyncMatchView");
		Analytics.LogState("AsyncMatchView");
		
		//Let stuff warm up
		yield return null;
		
		m_prevScreen = ScreenType.MainMenu;
		// Going forward from the match view reloads the match view.
		m_nextScreen = ScreenType.AsyncMatchView;
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	//=========================================================================
	void Cleanup()
	{
		//If save manager doesn't know about the save, we will need to do more work ourselves
		if(m_saveData && m_saveManager.GetSave(m_campaign) == null)
		{
			//Force a save to ensure anything we unlock is saved
			m_saveData.UpdateSaveData();
			Destroy(m_saveData);
		}
		// Saves owned by the save manager are never destroyed, only unreferenced.
		m_saveData = null;

		m_campaign = null;
		m_tour = null;
		m_previousSaveState = null;
		m_unlocks = 0;

		m_challenge = null;

		m_raceManager.SetRaceCount(-1, -1);
		m_tournamentScores = null;

		// Cleared through the property setter.
		FreeplayRaceSequence = null;
	}
	
	//-------------------------------------------------------------------------
	IEnumerator GotoTitleScreen()
	{
	    yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, m_fadeOutDelay));
	
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		Application.LoadLevel("TitleScreen");
		Analytics.LogState("TitleScreen");
		
		//Let stuff warm up
		yield return null;
		
		// Cleanup runs once the title scene is loaded, while the loading screen still covers it.
		Cleanup();
		RespondToChallenges = true;
			
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	//-------------------------------------------------------------------------
	IEnumerator GotoScreenSimple(string _levelName, bool _useColourFade, float _fadeOutDelay)
	{
	    yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, _useColourFade, _fadeOutDelay));
	
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		Application.LoadLevel(_levelName);
		Analytics.LogState(_levelName);
		
		// Two frames of waiting instead of one before fading out.
		yield return null;
		yield return null;

		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, _useColourFade, m_fadeInDelay));
	}
	
	//-------------------------------------------------------------------------
	bool RespondToChallenges
	{
		// False until Start sets it; toggled around every race loop.
		get; set;
	}
	
	//-------------------------------------------------------------------------
	IEnumerator GotoScoreChallenge(GameCenterChallenge _challenge, RaceCampaign _campaign, RaceTour _tour, RaceEvent _race)
	{
	    yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, m_fadeOutDelay));
	
		if(m_loadBlankScreen)
		{
			Application.LoadLevel("BlankScene");
			yield return null;
		}
		
		// Cleanup runs behind the blank screen before switching to the challenge's campaign.
		Cleanup();

		SetCampaign(_campaign);

		RespondToChallenges = true;
		// Set before RaceSelected, so RunRaceEvent2 passes this challenge to the RaceManager.
		m_challenge = _challenge;
		RaceSelected(_tour, _race);
	}
	
	//-------------------------------------------------------------------------
	public void GoForward()
	{
		HandleNextScreen();
	}
	
	//-------------------------------------------------------------------------
	public void GoBack()
	{
		HandlePrevScreen();
	}

	//-------------------------------------------------------------------------
	public void GotoUnlockedTour()
	{
		// If a tour was unlocked since the last race selection, the highest unlocked tour becomes
		// current before going back.
		if(m_saveData != null && (m_unlocks & RaceCampaignSave.UnlockFlags.Tour) != 0)
		{
			m_tour = m_saveData.GetHighestUnlockedTour();
		}
	
		HandlePrevScreen();
	}
	
	//-------------------------------------------------------------------------
	public void TournamentReplaySelected(RaceEvent _race, int _raceIndex, int _raceCount, TournamentScores[] _scores)
	{
		StartCoroutine(RunTournamentReplay(_race, _raceIndex, _raceCount, _scores));
	}
	
	//-------------------------------------------------------------------------
	public void ShowReplay(RaceEvent _race)
	{
		StartCoroutine(RunReplay(_race, RaceEvent.GhostType.Gold));
	}
	
	//-------------------------------------------------------------------------
	public void RaceSelected(RaceEvent _race)
	{ 
		RaceSelected(_race, false);
	}	
	
	//-------------------------------------------------------------------------
	public void RaceSelected(RaceTour _tour, RaceEvent _race)
	{
		m_tour = _tour;
		RaceSelected(_race, false);
	}
	
	//-------------------------------------------------------------------------
	public void RaceSelected(RaceEvent _race, bool _quickStart)
	{
		// Every overload ends here; m_tour must already be set for single-player races with save
		// data.
		m_race = _race;
		
		//No campaign, so it's single player
		if(m_campaign == null || m_campaign.m_type == RaceCampaign.Type.SinglePlayer)
		{
			//Copy save data so we can see what we unlock (Likely medals/nuts)
			if(m_saveData)
			{
				m_previousSaveState = m_saveData.GetSaveData(m_tour).Clone();
			}
			m_unlocks = 0;
			
			// A single-player race returns to race selection afterwards.
			m_nextScreen = ScreenType.RaceSelection;
			StartCoroutine(RunSinglePlayerRaceEvent(_race, _quickStart));
		}
		else if(m_campaign.m_type == RaceCampaign.Type.TurnBased)
		{
			// A turn-based race returns to the match view afterwards.
			m_nextScreen = ScreenType.AsyncMatchView;
			StartCoroutine(RunRaceEvent(_race, _quickStart));
		}
		else if(m_campaign.m_type == RaceCampaign.Type.Multiplayer)
		{
			m_nextScreen = ScreenType.FreeplayTrackSelection;
			// Multiplayer always uses the campaign's first tour and returns to track selection.
			m_tour = m_campaign.m_tours[0];

			int numHumans = Settings.FreePlayNumPlayers;
			int numLaps = Settings.FreePlayNumLaps;
			// With AIs enabled, they fill the slots left of four.
			int numAIs = Settings.FreePlayEnableAIs ? (4-numHumans) : 0;

			// Humans take the low bits and AIs the bits above them. For example, 2 humans with AIs
			// give a human mask of 3 and an AI mask of 15 - 3 = 12.
			int freeplayHumanPlayerMask = (1 << numHumans) - 1;
			int freeplayAIPlayerMask = ((1 << (numAIs + numHumans)) - 1) - freeplayHumanPlayerMask;

			// overwrite non-restarting values
			_race.m_numLaps = numLaps;
			_race.m_humanMask = freeplayHumanPlayerMask;
			_race.m_aiMask = freeplayAIPlayerMask;

			StartCoroutine(RunRaceEvent(_race, _quickStart));
		}
	}
	
	//-------------------------------------------------------------------------
	public void TourSelected(RaceTour _tour)
	{
		m_tour = _tour;
		
		//If tour is a tutorial and has only one race, skip straight to that race
		if(_tour.m_type == RaceTour.Type.Tutorial && _tour.m_races.Length == 1)
		{
			RaceSelected(_tour.m_races[0]);
			// Set after RaceSelected, which set RaceSelection, so a single-race tutorial returns
			// to tour selection instead.
			m_nextScreen = ScreenType.TourSelection;
		}
		else
		{
			m_race = null;
			// The race is cleared because only the tour is chosen so far.
			m_nextScreen = ScreenType.RaceSelection;
			StartCoroutine(RunRaceSelection(_tour));
		}
	}
	
	//-------------------------------------------------------------------------
	void HandleNextScreen()
	{
		HandleScreen(m_nextScreen);
	}
	
	//-------------------------------------------------------------------------
	void HandlePrevScreen()
	{
		HandleScreen(m_prevScreen);
	}
	
	//-------------------------------------------------------------------------
	void HandleScreen(ScreenType type)
	{
		// Every screen change, including None, switches to the menu playlist and flushes social
		// updates.
		bool changeMusic = true;
		
		switch(type)
		{
			case ScreenType.MainMenu:
			{
				StartCoroutine(GotoTitleScreen());
				break;
			}
			case ScreenType.None:
			{
				break;
			}
			case ScreenType.TourSelection:
			{
				StartCoroutine(RunSinglePlayerRaceCampaign());
				break;
			}
			case ScreenType.FreeplayPlayerSelection:
			{
				StartCoroutine(GotoFreeplayPlayerSelection());
				break;
			}
			case ScreenType.FreeplayTrackSelection:
			{
				StartCoroutine(GotoFreeplayTrackSelection());
				break;
			}
			case ScreenType.FreeplayRaceSequence:
			{
				StartCoroutine(RunFreeplayRaceSequence());
				break;
			}
			case ScreenType.AsyncMatchSelection:
			{
				StartCoroutine(GotoAsyncMatchSelection());
				break;
			}
			case ScreenType.AsyncMatchView:
			{
				StartCoroutine(GotoAsyncMatchView());
				break;
			}
			default:
			{
				StartCoroutine(RunRaceSelection(m_tour));
				break;
			}
		}

		if(changeMusic)
		{
			StartMusic();
		}

		// ensure we get new social updates next time
		FlushSocialUpdates();
	}

	//=========================================================================
	void StartMusic()
	{
		if(m_musicPlayerGO != null)
		{
			//Start game music
			//-----------------
			m_musicPlayerGO.BroadcastMessage("TryTransitionToPlaylist", m_menuPlaylist);
		}
	}

	//=========================================================================
	void FlushSocialUpdates()
	{	
		// The SocialManager is optional; without it there is nothing to flush.
		SocialManager socialManager = GetComponent<SocialManager>();
		if(socialManager == null)
		{
			return;
		}
	
		socialManager.FlushUpdates();
	}

	//-----------------------------------------------------------------------
	public void UpdateTourAchievements()
	{
		UpdateTourAchievementsForTour(m_tour);
	}

	//-----------------------------------------------------------------------
	public void UpdateTourAchievementsForTour(RaceTour _tour)
	{
		SocialManager socialManager = GetComponent<SocialManager>();
		// A null tour, or a tour without save data, unlocks nothing; m_saveData must be set.
		if(_tour == null)
		{
			return;
		}
		
		RaceCampaignSave.RaceTourSaveData data = m_saveData.GetSaveData(_tour);
		if(data == null)
		{
			return;
		}
		
		RaceCampaignSave.AwardType award = data.Award;

		// Awards are compared by order. Bronze or better unlocks the completion achievement, and
		// Gold also unlocks mastery.
		if(award >= RaceCampaignSave.AwardType.Bronze)
		{
			if(_tour.m_allCompleteAchievement != null)
			{
				if(socialManager != null)
				{
	        		socialManager.UnlockAchievement(_tour.m_allCompleteAchievement);
				}
				
				// Analytics is logged whenever the achievement is set, even without a
				// SocialManager.
				Analytics.LogEvent("TourCompleted", "name", _tour.name, "displayName", _tour.DisplayName);
			}
		}
		
		if(award >= RaceCampaignSave.AwardType.Gold)
		{
			if(_tour.m_allMasteredAchievement != null)
			{
				if(socialManager != null)
				{
	        		socialManager.UnlockAchievement(_tour.m_allMasteredAchievement);
				}
				
				Analytics.LogEvent("TourMastered", "name", _tour.name, "displayName", _tour.DisplayName);
			}
		}
	}
	
	//=========================================================================
	public void OnUpdateTotalNuts(long _numNuts)
	{
		if(m_saveData == null)
		{
			return;
		}
	
		// Only saves that contribute to the total pass it on to the save manager.
		if(m_saveData.ContributesTotalNuts)
		{
			m_saveManager.UpdateTotalNuts(_numNuts);
		}
	}
	
	//=========================================================================
	public bool ReverseTrack { get { return m_reverseTrack; } }
	
	//=========================================================================
	public IFreeplayRaceSequence FreeplayRaceSequence
	{
		set
		{
			// Write-only; it must be set before the freeplay race sequence starts.
			m_freeplayRaceSequence = value;
		}
	}
	
	//=========================================================================
	public AIDifficulty FreeplayAiDifficulty
	{
		get { return m_freeplayAiDifficulty; }
		set
		{
			m_freeplayAiDifficulty = value;
		}
	}
	
	//=========================================================================
	public int FreeplayHumanPlayerMask
	{
		get { return m_freeplayHumanPlayerMask; }
		set
		{
			m_freeplayHumanPlayerMask = value;
		}
	}
	
	//=========================================================================
	public int FreeplayAIPlayerMask
	{
		get { return m_freeplayAIPlayerMask; }
		set
		{
			m_freeplayAIPlayerMask = value;
		}
	}
	
	//=========================================================================
	public int[] FreeplayControllers
	{
		get { return m_freeplayControllers; }
		set
		{	
			// The array reference is stored as given and shared with every freeplay race event.
			m_freeplayControllers = value;
		}
	}

	//=========================================================================
	public RaceTour CurrentTour
	{
		get { return m_tour; }
	}

	//=========================================================================
	public RaceEvent CurrentRace
	{
		get { return m_race; }
	}

	//=========================================================================
	public RaceCampaign CurrentCampaign
	{
		get { return m_campaign; }
	}

	//=========================================================================
	public SaveManager SaveManager
	{
		get { return m_saveManager; }
	}
}
