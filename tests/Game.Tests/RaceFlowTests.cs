using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The race flow from the title screen (where the start program's boot ends) to the results, driven as the game's
// buttons drive GameManager and RaceManager; the scenes a race loads come from RaceScenes. Vehicles are moved round the
// track as the physics would move them (RaceScenes.Drive); laps are counted by the game's own track following.
public class RaceFlowTests : GameTest
{
	const string c_track = "Loop";

	TitleScreenGUI m_title;
	GameManager m_game;
	RaceManager m_race;
	readonly List<string> m_levels = new List<string>();
	readonly List<string> m_results = new List<string>();
	readonly List<RaceManager.DisplayResults> m_displays = new List<RaceManager.DisplayResults>();
	int m_launches;
	RaceStats m_stats;
	readonly HashSet<string> m_popups = new HashSet<string>();

	//=========================================================================
	// Boots as the start program does, then registers the race scenes and listens to the race manager as its GUI does.
	void BootToTitle()
	{
		Boot.Start();
		Assert.True(Engine.RunUntil(Boot.IsTitleScreenUp, 200));
		RaceScenes.Register(c_track, "Race1", "Race2");
		m_title = Object.FindObjectOfType(typeof(TitleScreenGUI)) as TitleScreenGUI;
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		m_game = raceControl.GetComponent<GameManager>();
		m_race = raceControl.GetComponent<RaceManager>();
		m_race.OnRaceLaunchEvent += delegate { ++m_launches; };
		m_race.OnAddRaceResult += delegate(int _position, string _name, int _player, int _colour, int _lapsBehind, float _time, float _bestLap, int _points)
		{
			m_results.Add(string.Format("{0}:p{1} laps{2} pts{3}", _position, _player, _lapsBehind, _points));
		};
		m_race.OnDisplayResults += delegate(RaceManager.DisplayResults _display) { m_displays.Add(_display); };
		m_race.OnFinalisedRaceStats += delegate(RaceStats _stats) { m_stats = _stats; };
	}

	// Runs frames until the level is loaded, noting each level loaded on the way.
	bool RunToLevel(string _level, int _maxFrames)
	{
		return Engine.RunUntil(delegate
		{
			string level = Application.loadedLevelName;
			if (m_levels.Count == 0 || m_levels[m_levels.Count - 1] != level)
				m_levels.Add(level);
			return level == _level;
		}, _maxFrames);
	}

	// Waits for the race's launch (the _count-th since the boot).
	void WaitForLaunch(int _count)
	{
		Assert.True(Engine.RunUntil(() => m_launches >= _count, 400));
	}

	// Drives until the condition holds.
	bool Drive(float[] _speeds, System.Func<bool> _until, int _maxFrames)
	{
		for (int i = 0; i < _maxFrames; ++i)
		{
			if (_until())
				return true;
			RaceScenes.Drive(m_race, _speeds);
			foreach (PositionPopup popup in Object.FindObjectsOfType(typeof(PositionPopup)) as PositionPopup[])
				m_popups.Add(popup.name + ":" + popup.GetComponent<SpriteText>().Text);
		}
		return _until();
	}

	// The results added so far, by position.
	string Results()
	{
		List<string> results = new List<string>(m_results);
		results.Sort();
		return string.Join("|", results);
	}

	// The results screen's Next button, pressed until the results are hidden.
	void PressNextUntilHidden()
	{
		for (int i = 0; i < 4 && m_displays[m_displays.Count - 1] != RaceManager.DisplayResults.Hide; ++i)
		{
			m_race.BroadcastMessage("UIEvent_NextScreen");
			Engine.Frame();
		}
	}

	static RaceCampaign TestCampaign(RaceCampaign.EventUnlockType _unlockType, params RaceTour[] _tours)
	{
		return RaceScenes.MakeCampaign("TestCampaign", RaceCampaign.Type.SinglePlayer, _unlockType, _tours);
	}

	static RaceEvent Race(string _name, RaceEvent.ObjectiveType _objective, int _numRacers)
	{
		return RaceScenes.MakeRace(_name, c_track, _objective, 2, _numRacers);
	}

	// Starts a one-tour campaign from the title screen and its race as the race plate does; returns once prepared.
	RaceEvent StartRace(RaceEvent.ObjectiveType _objective, int _numRacers)
	{
		RaceEvent race = Race("Race1", _objective, _numRacers);
		RaceTour tour = RaceScenes.MakeTour("TourA", 0, race);
		m_title.m_singlePlayerCampaign = TestCampaign(RaceCampaign.EventUnlockType.None, tour);
		m_title.SendMessage("OnStandardSinglePlayerSelected");
		Assert.True(RunToLevel("TourSelection", 200));
		m_game.RaceSelected(tour, race);
		Assert.True(RunToLevel(c_track + "_Blockout", 200));
		Assert.True(Engine.RunUntil(() => m_race.CurrentRace == race, 200));
		return race;
	}

	//=========================================================================
	// Each title-screen button sends its mode on: the campaign's screen is loaded; a second button pressed
	// while the first is handled (a harmless mistake) is ignored. Credits are reached from the options screen.
	[Theory]
	[InlineData("OnStandardSinglePlayerSelected", "TourSelection", "SinglePlayer")]
	[InlineData("OnBonusSinglePlayerSelected", "TourSelection", "SinglePlayerBonus")]
	[InlineData("OnFreePlaySelected", "FreeplayPlayerSelectionGamepad", "FreePlay")]
	[InlineData("OnTurnBasedFreeplaySelected", "AsyncMatchSelection", "TurnBased")]
	[InlineData("OnOptionsSelected", "OptionsScreen", null)]
	public void TitleScreenSendsEachModeOn(string _button, string _screen, string _campaign)
	{
		BootToTitle();
		m_title.SendMessage(_button);
		m_title.SendMessage(_button == "OnOptionsSelected" ? "OnFreePlaySelected" : "OnOptionsSelected");

		Assert.True(RunToLevel(_screen, 200));
		RunToLevel(null, 60);
		Assert.Equal(new[] { "TitleScreen", "BlankScene", _screen }, m_levels);
		Assert.Equal(_campaign, m_game.CurrentCampaign != null ? m_game.CurrentCampaign.name : null);
		if (_screen == "OptionsScreen")
		{
			m_game.OnCreditsSelected();
			Assert.True(RunToLevel("CreditsScreen", 200));
		}
		Assert.Empty(Engine.Exceptions);
	}

	//=========================================================================
	// The single-player campaign: tour selection, race selection, a race and back, as the plates' buttons drive
	// GameManager. A locked tour and a locked race are refused (the instructor says why); after the race the save
	// unlocks the last race of the tour (LockLast: a podium elsewhere in the tour) and the next tour (3 points), and
	// the race selection shows it: the race plate loses its lock, the instructor announces the new tour.
	[Fact]
	public void SinglePlayerCampaignGoesThroughToursAndRacesAndShowsUnlocks()
	{
		BootToTitle();
		RaceEvent race1 = Race("Race1", RaceEvent.ObjectiveType.RacePosition, 4);
		RaceEvent race2 = Race("Race2", RaceEvent.ObjectiveType.RacePosition, 4);
		RaceTour tourA = RaceScenes.MakeTour("TourA", 0, race1, race2);
		RaceTour tourB = RaceScenes.MakeTour("TourB", 3, Race("Race3", RaceEvent.ObjectiveType.RacePosition, 4));
		m_title.m_singlePlayerCampaign = TestCampaign(RaceCampaign.EventUnlockType.LockLast, tourA, tourB);
		m_title.SendMessage("OnStandardSinglePlayerSelected");
		Assert.True(RunToLevel("TourSelection", 200));
		Engine.Frames(40);

		PipeGUI_TourPlateWidget[] tours = Object.FindObjectsOfType(typeof(PipeGUI_TourPlateWidget)) as PipeGUI_TourPlateWidget[];
		Assert.Equal(2, tours.Length);
		tours[1].SendMessage("OnSelected");
		Engine.Frames(30);
		Assert.Equal("TourSelection", Application.loadedLevelName);
		PipeGUI_TourPlateSelection tourSelection = Object.FindObjectOfType(typeof(PipeGUI_TourPlateSelection)) as PipeGUI_TourPlateSelection;
		Assert.Equal("ID_Description_LockedTour", tourSelection.m_IAP.GetComponent<PipeGUI_InstructorSpeech>().m_text.Text);
		tourSelection.m_IAP.SendMessage("OnClicked");
		Engine.Frames(10);

		tours[0].SendMessage("OnSelected");
		Assert.True(RunToLevel("RaceSelection", 200));
		Engine.Frames(40);
		PipeGUI_RacePlateSelection plates = Object.FindObjectOfType(typeof(PipeGUI_RacePlateSelection)) as PipeGUI_RacePlateSelection;
		Assert.False(plates.m_plates[0].m_lock.activeSelf);
		Assert.True(plates.m_plates[1].m_lock.activeSelf);
		Assert.False(plates.m_plates[2].gameObject.activeSelf);
		plates.m_plates[1].SendMessage("OnSelected");
		Engine.Frames(30);
		Assert.Equal("RaceSelection", Application.loadedLevelName);
		Assert.Equal("ID_Description_UnlockLockLast", plates.m_IAP.GetComponent<PipeGUI_InstructorSpeech>().m_text.Text);
		plates.m_IAP.SendMessage("OnClicked");
		Engine.Frames(10);

		plates.m_plates[0].SendMessage("OnSelected");
		Assert.True(RunToLevel(c_track + "_Blockout", 200));
		Assert.Same(race1, m_game.CurrentRace);
		WaitForLaunch(1);
		Assert.True(Drive(new float[] { 60.0f, 50.0f, 40.0f, 30.0f }, () => m_displays.Count > 0, 600));
		PressNextUntilHidden();
		Assert.True(RunToLevel("RaceSelection", 200));
		Engine.Frames(120);

		RaceCampaignSave save = m_game.SaveData;
		Assert.Equal(1, save.GetSaveData(tourA, race1).BestPosition);
		Assert.False(save.GetSaveData(tourA, race2).Locked);
		Assert.False(save.GetSaveData(tourB).Locked);
		plates = Object.FindObjectOfType(typeof(PipeGUI_RacePlateSelection)) as PipeGUI_RacePlateSelection;
		Assert.False(plates.m_plates[1].m_lock.activeSelf);
		Assert.Equal("ID_NewTourUnlocked_Gamepad", plates.m_newTourInfo.m_text.Text);
		Assert.Empty(Engine.Exceptions);
	}

	//=========================================================================
	// A race from the grid to the results, started as a race plate starts it: four racers (the human with the
	// player's controller, three AIs), the race camera in place of the track's, position popups; held on the
	// grid through the countdown, launched, laps counted as the vehicles cross the finish line, positions ordered by
	// progress; once the human finishes, every other vehicle finishes at its next crossing (laps behind counted), the
	// results and points are shown (medals, then times), and the save keeps the best position and time. A human who
	// finishes last, a lap down (the mistake here), is given no award, no points and no race time.
	[Theory]
	[InlineData(new[] { 60.0f, 50.0f, 40.0f, 14.0f }, "0123", 1, RaceCampaignSave.AwardType.Gold, "1:p0 laps-1 pts3|2:p1 laps0 pts2|3:p2 laps0 pts1|4:p3 laps1 pts0")]
	[InlineData(new[] { 20.0f, 60.0f, 50.0f, 40.0f }, "1230", 4, RaceCampaignSave.AwardType.None, "1:p1 laps-1 pts3|2:p2 laps0 pts2|3:p3 laps0 pts1|4:p0 laps1 pts0")]
	public void RaceRunsFromGridToResultsAndUpdatesTheSave(float[] _speeds, string _order, int _position, RaceCampaignSave.AwardType _award, string _results)
	{
		BootToTitle();
		RaceEvent race = StartRace(RaceEvent.ObjectiveType.RacePosition, 4);
		RaceTour tour = m_game.CurrentTour;
		bool heldAtCountdown = true;
		float countdownTime = -1.0f, launchTime = -1.0f;
		m_race.OnRaceStartCountdownEvent += delegate
		{
			countdownTime = Time.time;
			for (int i = 0; i < m_race.NumRacers; ++i)
				heldAtCountdown &= m_race.GetVehicle(i).rigidbody.isKinematic;
		};
		m_race.OnRaceLaunchEvent += delegate { launchTime = Time.time; };

		Assert.Equal(4, m_race.NumRacers);
		Assert.Equal(1, m_race.NumHumans);
		Assert.NotNull(m_race.GetVehicle(0).GetComponent<VehicleController>());
		for (int i = 1; i < 4; ++i)
			Assert.NotNull(m_race.GetVehicle(i).GetComponent<VehicleAIController>());
		Assert.Same(Camera.main.GetComponent<DynamicCamera>(), DynamicCamera.Get);
		Assert.Null(GameObject.Find("Main Camera"));
		Assert.Single(GameObject.FindGameObjectsWithTag("MainCamera"));

		WaitForLaunch(1);
		Assert.True(Drive(_speeds, () => Time.time > launchTime + 3.0f, 200));
		Assert.True(heldAtCountdown);
		Assert.InRange(countdownTime, 0.0f, launchTime);
		Assert.False(m_race.GetVehicle(0).rigidbody.isKinematic);
		char[] order = new char[4];
		for (int i = 0; i < 4; ++i)
			order[m_race.GetVehicleRacePosition(i)] = (char)('0' + i);
		Assert.Equal(_order, new string(order));

		Assert.True(Drive(_speeds, () => m_results.Count == 4 && m_displays.Count > 0, 800));
		Assert.Equal(RaceManager.DisplayResults.Medals, m_displays[0]);
		Assert.Equal(_results, Results());
		Assert.Equal(_position, m_stats.m_finishPosition);
		Assert.Equal(_award, m_stats.m_award);
		Assert.Contains("PositionPopup(Clone):ID_Position4", m_popups);
		PressNextUntilHidden();
		Assert.Equal(new[] { RaceManager.DisplayResults.Medals, RaceManager.DisplayResults.Times, RaceManager.DisplayResults.Hide }, m_displays);
		Assert.True(RunToLevel("RaceSelection", 200));

		RaceCampaignSave.RaceEventSaveData saved = m_game.SaveData.GetSaveData(tour, race);
		Assert.Equal(_position, saved.BestPosition);
		Assert.Equal(_position == 1, saved.Played);
		if (_position == 1)
			Assert.Equal(m_stats.m_raceTime, saved.BestTotalTime, 3);
		Assert.Equal((long)_award, m_game.SaveManager.Saves[0].TotalNuts);
		Assert.Empty(Engine.Exceptions);
	}

	//=========================================================================
	// Pause, resume, restart and leave a race with the in-race pause menu. The pause button shows only while
	// the race runs (not during the countdown: pressing pause there is the mistake the menu prevents); pausing stops
	// game time; an option keeps the game paused for the menu's delay, counted in TimeEx's unpaused time, then
	// resumes and sends the option on: resume goes on racing, restart runs the race again from the grid, leave goes
	// back to the race selection, main menu to the title screen.
	[Theory]
	[InlineData("OnLeaveRaceSelected", "RaceSelection")]
	[InlineData("OnMainMenuSelected", "TitleScreen")]
	public void PauseRestartAndLeaveARace(string _option, string _screen)
	{
		BootToTitle();
		StartRace(RaceEvent.ObjectiveType.RacePosition, 4);
		InRacePause pause = Object.FindObjectOfType(typeof(InRacePause)) as InRacePause;
		Assert.False(pause.PauseEnabled);
		WaitForLaunch(1);
		Assert.True(pause.PauseEnabled);
		Assert.True(pause.m_restartButton.activeSelf);
		float[] speeds = { 40.0f, 30.0f, 20.0f, 10.0f };
		Drive(speeds, () => false, 30);

		pause.SendMessage("OnPauseGame");
		float pausedAt = Time.time;
		Drive(speeds, () => false, 10);
		Assert.Equal(0.0f, Time.timeScale);
		Assert.Equal(pausedAt, Time.time);
		Assert.False(pause.PauseEnabled);
		Assert.Equal(UIBistateInteractivePanel.STATE.SHOWING, pause.m_optionsPanel.State);
		Assert.Equal(1.0f / 30.0f, TimeEx.DeltaTime(PauseLevel.Game), 4);
		pause.SendMessage("OnResumeSelected");
		Engine.Frames(5);
		Assert.Equal(0.0f, Time.timeScale);
		Engine.Frames(15);
		Assert.Equal(1.0f, Time.timeScale);
		Assert.True(pause.PauseEnabled);

		Vehicle first = m_race.GetVehicle(0);
		pause.SendMessage("OnRestartGame");
		WaitForLaunch(2);
		Assert.True(first == null);
		Assert.Contains("Analytics: event RaceStarted name=Race1, restarted=True", Engine.Logged);
		Assert.Equal(2, m_launches);
		Drive(speeds, () => false, 30);

		pause = Object.FindObjectOfType(typeof(InRacePause)) as InRacePause;
		pause.SendMessage("OnPauseGame");
		pause.SendMessage(_option);
		Assert.True(RunToLevel(_screen, 300));
		Assert.Equal(1.0f, Time.timeScale);
		Assert.Empty(m_results);
		Assert.Empty(Engine.Exceptions);
	}

	//=========================================================================
	// A time trial graded by its medal times. The race camera carries a TickerboardCreator: the countdown waits
	// for the tickerboard's start signal (its animation event) and the vehicle stays held on the grid until then; the
	// race's TimeTrialManager (a race control prefab of the event) turns on the race timer, which runs from the launch
	// to the finish; lap popups show the time; the race stats give the award and the bonus objectives passed.
	[Theory]
	[InlineData(60.0f, RaceCampaignSave.AwardType.Gold, 1, true)]
	[InlineData(40.0f, RaceCampaignSave.AwardType.Silver, 2, false)]
	[InlineData(20.0f, RaceCampaignSave.AwardType.None, 4, false)]
	public void TimeTrialIsTimedAndGradedByItsMedalTimes(float _speed, RaceCampaignSave.AwardType _award, int _bestPosition, bool _fastObjectives)
	{
		BootToTitle();
		m_race.DynamicCamera = RaceScenes.MakeCountdownCamera();
		RaceEvent race = Race("Trial", RaceEvent.ObjectiveType.TimeTrial, 1);
		race.m_times = new float[] { 10.0f, 15.0f, 20.0f };
		GameObject timeTrialPrefab = Engine.CreateAsset("TimeTrialStartManager");
		timeTrialPrefab.AddComponent<TimeTrialManager>();
		race.m_raceControlPrefabs = new GameObject[] { timeTrialPrefab };
		race.m_bonusObjectives = new BonusObjective[]
		{
			new BonusObjective { m_type = BonusObjective.Type.TotalRaceTime, m_data1 = 10.0f },
			new BonusObjective { m_type = BonusObjective.Type.SingleLapTime, m_data1 = 5.0f, m_mustWin = true },
			new BonusObjective { m_type = BonusObjective.Type.NumLapsGEq, m_data1 = 2.0f },
		};
		RaceTour tour = RaceScenes.MakeTour("TourA", 0, race);
		m_title.m_singlePlayerCampaign = TestCampaign(RaceCampaign.EventUnlockType.None, tour);
		m_title.SendMessage("OnStandardSinglePlayerSelected");
		Assert.True(RunToLevel("TourSelection", 200));
		bool countingDown = false;
		m_race.OnRaceStartCountdownEvent += delegate { countingDown = true; };
		m_game.RaceSelected(tour, race);
		Assert.True(Engine.RunUntil(() => countingDown, 400));

		Tickerboard tickerboard = Camera.main.GetComponentInChildren<Tickerboard>();
		Assert.NotNull(tickerboard);
		Engine.Frames(90);
		Assert.Equal(0, m_launches);
		Assert.True(m_race.GetVehicle(0).rigidbody.isKinematic);
		Assert.True(tickerboard.animation.IsPlaying("TickerboardEvents"));
		tickerboard.SendMessage("StartRace");
		Engine.Frame();
		Assert.Equal(1, m_launches);
		Assert.Same(m_race.Timer, Object.FindObjectOfType(typeof(RaceTimer)));
		Assert.True(m_race.Timer.enabled);

		Assert.True(Drive(new float[] { _speed }, () => m_displays.Count > 0, 900));
		Assert.False(tickerboard.transform.FindChild("Tickerboard").gameObject.activeSelf);
		Assert.Equal(_award, m_stats.m_award);
		Assert.InRange(m_race.Timer.GetCurrentTime() - m_stats.m_raceTime, 0.0f, 0.15f);
		Assert.Contains(string.Format("LapPopup(Clone):{0:0.00}s", m_stats.m_raceTime), m_popups);
		RaceCampaignSave.VehicleRaceSummary summary = m_stats.SaveSummary;
		Assert.Equal(_fastObjectives, summary.GetBonusObjectiveCompleted(0));
		Assert.Equal(_fastObjectives, summary.GetBonusObjectiveCompleted(1));
		Assert.True(summary.GetBonusObjectiveCompleted(2));
		Assert.Equal(_bestPosition, m_game.SaveData.GetSaveData(tour, race).BestPosition);
		Assert.Empty(Engine.Exceptions);
	}

	// The tutorial: RaceTutorial listens to the race; the TutorialTriggers along the track tell it when the
	// player's vehicle drives through them (as physics calls OnTriggerEnter): the first shows the grapple hint over
	// the vehicle (the gamepad's wording). The player leaves the tutorial from the pause menu.
	[Fact]
	public void TutorialTriggersShowTheGrappleHint()
	{
		BootToTitle();
		StartRace(RaceEvent.ObjectiveType.Tutorial, 1);
		WaitForLaunch(1);
		PositionPopup hint = GameObject.Find("TutorialHintPopup(Clone)") == null ? null : GameObject.Find("TutorialHintPopup(Clone)").GetComponent<PositionPopup>();
		Assert.Null(hint);
		Vehicle vehicle = m_race.GetVehicle(0);
		Assert.True(Drive(new float[] { 40.0f }, () => m_popups.Count > 0, 300));
		Assert.Equal(new[] { "TutorialHintPopup(Clone):ID_TutorialTouchToGrapple_Gamepad" }, m_popups);
		Assert.InRange(Mathf.Atan2(vehicle.Position.z, vehicle.Position.x), 0.6f * Mathf.PI, 0.75f * Mathf.PI);

		InRacePause pause = Object.FindObjectOfType(typeof(InRacePause)) as InRacePause;
		pause.SendMessage("OnPauseGame");
		pause.SendMessage("OnLeaveRaceSelected");
		Assert.True(RunToLevel("RaceSelection", 300));
		Assert.Empty(Engine.Exceptions);
	}

	// RaceCountdown, on its own (m_test): the panel shows, the traffic lights step red, amber, green a second
	// apart, the panel hides two seconds later; it has no audio clips, which it allows.
	[Fact]
	public void RaceCountdownStepsTheTrafficLights()
	{
		GameObject countdownGO = new GameObject("RaceCountdown");
		countdownGO.SetActive(false);
		RaceCountdown countdown = countdownGO.AddComponent<RaceCountdown>();
		countdown.m_panel = RaceScenes.AddChild(countdownGO, "Panel").AddComponent<UIBistateInteractivePanel>();
		countdown.m_panel.Hide();
		countdown.m_trafficLights = RaceScenes.AddChild(countdownGO, "Lights").AddComponent<PackedSprite>();
		countdown.m_test = true;
		countdownGO.SetActive(true);

		List<string> steps = new List<string>();
		for (int i = 0; i < 240; ++i)
		{
			Engine.Frame(0.05f);
			string step = countdown.m_panel.State + "/" + countdown.m_trafficLights.CurAnimIndex;
			if (steps.Count == 0 || steps[steps.Count - 1] != step)
				steps.Add(step);
		}
		Assert.Equal(new[] { "HIDDEN/-1", "SHOWING/0", "SHOWING/1", "SHOWING/2", "HIDDEN/2" }, steps);
		Assert.Empty(Engine.Exceptions);
	}

	//=========================================================================
	// A freeplay tournament. On the player selection, controllers 1 and 3 join with their grapple buttons (they
	// take the first two colours; controller 2 joins, takes the next free colour with a second press and leaves with
	// Back) and the AI button turns two AIs on at medium; Next is refused until someone joins. On the track selection (a
	// selection saved for another track set is not restored) three tracks are picked and one unpicked again (the others
	// move up), and Next saves the picks; the sequence then runs those two races in picked order with two humans and two
	// AIs, the tournament points adding up (the second grid set by the first race's results), results showing times then
	// points, and returns to the track selection.
	[Fact]
	public void FreeplayTournamentRunsTheChosenRacesAndAddsUpPoints()
	{
		BootToTitle();
		PlayerPrefs.SetString("Standard_TrackSelection", "12345,0,2");
		RaceEvent[] races = { Race("TrackA", RaceEvent.ObjectiveType.RacePosition, 4), Race("TrackB", RaceEvent.ObjectiveType.RacePosition, 4),
			Race("TrackC", RaceEvent.ObjectiveType.RacePosition, 4) };
		m_title.m_freePlayCampaign = RaceScenes.MakeCampaign("TestFreePlay", RaceCampaign.Type.Multiplayer, RaceCampaign.EventUnlockType.None,
			RaceScenes.MakeTour("FreePlayTour", 0, races));
		m_title.SendMessage("OnFreePlaySelected");
		Assert.True(RunToLevel("FreeplayPlayerSelectionGamepad", 200));
		Engine.Frames(5);
		PipeGUI_FreeplayPlayerSelectionGamepad players = Object.FindObjectOfType(typeof(PipeGUI_FreeplayPlayerSelectionGamepad)) as PipeGUI_FreeplayPlayerSelectionGamepad;
		Assert.False(players.m_nextButton.controlIsEnabled);
		PipeGUI_PlayerSelectButtonGamepad pad2 = GameObject.Find("PipeGUI_PlayerSelectButtonGamepad_P2").GetComponent<PipeGUI_PlayerSelectButtonGamepad>();
		foreach (string button in new[] { "Grapple_P1", "Grapple_P3", "Grapple_P2", "Grapple_P2", "Back_P2", "AIDifficulty", "AIDifficulty" })
		{
			if (button == "Back_P2")
				Assert.Equal(3, pad2.Colour);
			Input.SetButton(button, true);
			Engine.Frame();
			Input.SetButton(button, false);
			Engine.Frame();
		}
		Assert.Equal(-1, pad2.Colour);
		Assert.True(players.m_nextButton.controlIsEnabled);
		players.SendMessage("OnNextSelected");
		Assert.True(RunToLevel("FreeplayTrackSelection", 200));
		Assert.Equal(3, m_game.FreeplayHumanPlayerMask);
		Assert.Equal(12, m_game.FreeplayAIPlayerMask);
		Assert.Equal(AIDifficulty.Medium, m_game.FreeplayAiDifficulty);
		Engine.Frames(5);

		PipeGUI_TournamentTrackSelection tracks = Object.FindObjectOfType(typeof(PipeGUI_TournamentTrackSelection)) as PipeGUI_TournamentTrackSelection;
		PipeGUI_FreeplayTrackWidget[] widgets = new PipeGUI_FreeplayTrackWidget[3];
		for (int i = 0; i < 3; ++i)
			widgets[i] = tracks.m_trackList.GetItem(i).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
		foreach (int pick in new[] { 1, 2, 0, 1 })
			widgets[pick].OnSelected();
		Assert.Equal(new[] { 2, 0, 1 }, new[] { widgets[0].Index, widgets[1].Index, widgets[2].Index });
		tracks.SendMessage("OnNextSelected");
		Assert.EndsWith(",2,0", PlayerPrefs.GetString("Standard_TrackSelection"));

		string[] expected =
		{
			"1:p1 laps-1 pts3|2:p3 laps0 pts2|3:p2 laps0 pts1|4:p0 laps1 pts0",
			"1:p0 laps-1 pts3|2:p3 laps0 pts4|3:p2 laps0 pts2|4:p1 laps1 pts3",
		};
		float[][] speeds = { new[] { 30.0f, 60.0f, 45.0f, 50.0f }, new[] { 60.0f, 30.0f, 45.0f, 50.0f } };
		for (int race = 0; race < 2; ++race)
		{
			m_results.Clear();
			m_displays.Clear();
			WaitForLaunch(race + 1);
			Assert.Equal(race == 0 ? "TrackC" : "TrackA", m_race.CurrentRace.name);
			Assert.Equal(race + 1, m_race.RaceNumber);
			Assert.Equal(2, m_race.NumRaces);
			Assert.Equal(2, m_race.NumHumans);
			Assert.Equal(2, m_race.GetVehicle(1).GetComponent<VehicleController>().controllerID);
			Assert.Equal(AIDifficulty.Medium, m_race.GetVehicle(3).GetComponent<VehicleAIController>().m_difficulty);
			if (race == 1)
				Assert.Equal(new[] { 0, 3, 1, 2 }, new[] { m_race.GetGridIndex(0), m_race.GetGridIndex(1), m_race.GetGridIndex(2), m_race.GetGridIndex(3) });
			Assert.True(Drive(speeds[race], () => m_results.Count == 4 && m_displays.Count > 0, 900));
			Assert.Equal(expected[race], Results());
			PressNextUntilHidden();
			Assert.Equal(new[] { RaceManager.DisplayResults.Times, RaceManager.DisplayResults.Points, RaceManager.DisplayResults.Hide }, m_displays);
		}
		Assert.True(RunToLevel("FreeplayTrackSelection", 300));
		Assert.Equal(-1, m_race.RaceNumber);
		Assert.Equal(2, RaceScenes.Built.FindAll(l => l.StartsWith(c_track + "_")).Count);
		Assert.Empty(Engine.Exceptions);
	}

	//=========================================================================
	// The soak test, loaded as the debug options' button loads it, with the race control already up: after half
	// a second it runs the campaign's races over and over (pickups and tutorial races skipped), the human's vehicle
	// driven by a hard AI (PersistentState, kept across the levels), each race left by itself five seconds after its
	// results.
	[Fact]
	public void SoakTestRunsTheCampaignRacesOverAndOver()
	{
		BootToTitle();
		RaceTour tour = RaceScenes.MakeTour("SoakTour", 0, Race("Pickups", RaceEvent.ObjectiveType.Pickups, 4), Race("RaceA", RaceEvent.ObjectiveType.RacePosition, 4),
			Race("Tutorial", RaceEvent.ObjectiveType.Tutorial, 1), Race("RaceB", RaceEvent.ObjectiveType.RacePosition, 2));
		RaceCampaign campaign = TestCampaign(RaceCampaign.EventUnlockType.None, tour);
		GameObject raceControlPrefab = m_title.m_raceControlPrefab;
		Engine.RegisterLevel("SoakTest", delegate
		{
			SoakTest soakTest = new GameObject("SoakTest").AddComponent<SoakTest>();
			soakTest.m_raceControlPrefab = raceControlPrefab;
			soakTest.m_campaign = campaign;
		});
		Application.LoadLevel("SoakTest");

		List<string> raced = new List<string>();
		PersistentState state = null;
		for (int race = 0; race < 3; ++race)
		{
			WaitForLaunch(race + 1);
			raced.Add(m_race.CurrentRace.name);
			if (state == null)
				state = PersistentState.Get();
			Assert.Same(state, PersistentState.Get());
			Assert.True(state.m_aiControlHumans);
			Assert.Null(m_race.GetVehicle(0).GetComponent<VehicleController>());
			Assert.Equal(AIDifficulty.Hard, m_race.GetVehicle(0).GetComponent<VehicleAIController>().m_difficulty);
			if (race < 2)
				Assert.True(Drive(new[] { 60.0f, 50.0f, 40.0f, 30.0f }, () => m_launches > race + 1, 900));
		}
		Assert.Equal(new[] { "RaceA", "RaceB", "RaceA" }, raced);
		Assert.Single(GameObject.FindGameObjectsWithTag("RaceControl"));
		Assert.Empty(Engine.Exceptions);
	}

	// The load test loads each race of the campaign in turn (track, in-race GUI) and prepares none of them.
	[Fact]
	public void LoadTestLoadsEveryRaceOfTheCampaign()
	{
		BootToTitle();
		RaceCampaign campaign = TestCampaign(RaceCampaign.EventUnlockType.None,
			RaceScenes.MakeTour("TourA", 0, Race("Race1", RaceEvent.ObjectiveType.RacePosition, 4)),
			RaceScenes.MakeTour("TourB", 0, Race("Trial", RaceEvent.ObjectiveType.TimeTrial, 1), Race("Tutorial", RaceEvent.ObjectiveType.Tutorial, 1)));
		m_game.StartLoadTest(campaign);
		Engine.Frames(60);

		Assert.Equal(new[] { "Loop_Blockout", "InRaceGUI", "Loop_Blockout", "InRaceGUI_Simple", "Loop_Blockout", "InRaceGUI_Tutorial3" }, RaceScenes.Built);
		Assert.Null(m_race.CurrentRace);
		Assert.Empty(Object.FindObjectsOfType(typeof(Vehicle)));
		Assert.Empty(Engine.Exceptions);
	}

	// RaceControlTest, in a track level opened on its own (no race control yet): it makes the race control and
	// starts its race at once (a quick start), which runs to its results. Where a
	// race control is already up (the mistake of leaving it in a level the game loads) it does nothing.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void RaceControlTestStartsItsRaceWhenAloneInALevel(bool _raceControlUp)
	{
		BootToTitle();
		RaceEvent race = Race("TestEvent", RaceEvent.ObjectiveType.RacePosition, 2);
		GameObject raceControlPrefab = m_title.m_raceControlPrefab;
		Engine.RegisterLevel("RaceControlTest", delegate
		{
			RaceScenes.BuildTrack();
			RaceControlTest test = new GameObject("RaceControlTest").AddComponent<RaceControlTest>();
			test.m_raceControlPrefab = raceControlPrefab;
			test.m_testEvent = race;
		});
		GameObject first = m_race.gameObject;
		if (!_raceControlUp)
		{
			Object.Destroy(first);
			Engine.Frame();
		}
		Application.LoadLevel("RaceControlTest");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "RaceControlTest" && GameObject.FindGameObjectWithTag("RaceControl") != null, 10));

		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		Assert.Equal(_raceControlUp, raceControl == first);
		m_race = raceControl.GetComponent<RaceManager>();
		bool launched = false;
		m_race.OnRaceLaunchEvent += delegate { launched = true; };
		m_race.OnDisplayResults += delegate(RaceManager.DisplayResults _display) { m_displays.Add(_display); };
		if (_raceControlUp)
		{
			Engine.Frames(60);
			Assert.Null(m_race.CurrentRace);
			Assert.Equal("RaceControlTest", Application.loadedLevelName);
		}
		else
		{
			Assert.True(Engine.RunUntil(() => launched, 200));
			Assert.Equal("TestEvent", m_race.CurrentRace.name);
			Assert.Equal(1, m_race.NumHumans);
			Assert.True(Drive(new[] { 60.0f, 40.0f }, () => m_displays.Count > 0, 600));
			Assert.Equal(RaceManager.DisplayResults.Medals, m_displays[0]);
		}
		Assert.Empty(Engine.Exceptions);
	}


	//=========================================================================
	// A turn-based match on the boot's own TurnBased campaign, started from the title screen (RaceScenes).
	PipeGUI_AsyncMatchView StartTurnBasedMatch(params int[] _picks)
	{
		BootToTitle();
		return RaceScenes.StartTurnBasedMatch(m_title, _picks);
	}

	// Races the turn waiting on the match view (its first race) until the match has recorded it, then leaves the results
	// for the match view again, which it returns.
	PipeGUI_AsyncMatchView RaceTurn(PipeGUI_AsyncMatchView _view, int _launch)
	{
		TurnBasedMatchManager matches = m_game.GetComponent<TurnBasedMatchManager>();
		bool recorded = false;
		System.Action onRecorded = delegate { recorded = true; };
		matches.OnMatchDataUpdatedEvent += onRecorded;
		m_displays.Clear();
		_view.m_trackList.GetItem(0).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>().OnSelected();
		WaitForLaunch(_launch);
		Assert.Equal(1, m_race.NumRacers);
		Assert.True(Drive(new[] { 50.0f }, () => recorded, 900));
		matches.OnMatchDataUpdatedEvent -= onRecorded;
		PressNextUntilHidden();
		Assert.True(RunToLevel("AsyncMatchView", 300));
		Engine.Frames(5);
		return Object.FindObjectOfType(typeof(PipeGUI_AsyncMatchView)) as PipeGUI_AsyncMatchView;
	}

	// The match view lists the picked races in order, the first waiting for the player; that turn, picked on the view, is
	// raced from the grid to its result; the match records the player's time and passes the turn on, the view comes back
	// showing it, and the race counts towards the review prompt. The app coming back from the background drops the match
	// and goes back to the title screen.
	[Fact]
	public void TurnBasedMatchRacesAPlayersTurnToItsResult()
	{
		PipeGUI_AsyncMatchView view = StartTurnBasedMatch(1, 0);
		TurnBasedMatchManager matches = m_game.GetComponent<TurnBasedMatchManager>();
		Assert.Equal("ID_AsyncTitlePlayerTurn", view.m_title.Text);
		Assert.Equal("Race2", view.m_trackList.GetItem(0).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>().RaceEvent.name);
		Assert.Equal("ID_AsyncRaceInactive", view.m_trackList.GetItem(1).gameObject.GetComponent<PipeGUI_AsyncTrackWidget>().m_status.Text);
		Assert.Same(view.m_trackList.GetItem(0), view.m_trackList.SnappedItem);
		view = RaceTurn(view, 1);

		TurnBasedMatchData.RaceEventData race = matches.CurrentMatchData.GetRaceData(0);
		Assert.Equal("Race2", race.RaceEventName);
		Assert.Equal(RaceManager.DisplayResults.Hide, m_displays[m_displays.Count - 1]);
		Assert.Equal(m_stats.m_raceTime, race.FindResultsForPlayer(TurnBasedMatchManager.s_playerIDs[0]).RaceTime, 3);
		Assert.Equal(TurnBasedMatchManager.s_playerIDs[1], matches.CurrentPlayerID);
		Assert.Equal("ID_AsyncRaceWaitingLocalPlayer", view.m_trackList.GetItem(0).gameObject.GetComponent<PipeGUI_AsyncTrackWidget>().m_status.Text);
		Assert.InRange(Settings.TimeSinceReviewPrompt, 1.0f, Time.time);

		m_game.SendMessage("OnApplicationPause", false);
		Assert.True(RunToLevel("TitleScreen", 200));
		Assert.Null(matches.CurrentMatchData);
		Assert.Empty(Engine.Exceptions);
	}

	// The match view's resign button (the player is in the match) and, once both players have raced, its delete button
	// ask the device's dialog (the leaderboard now names both players). Confirmed, resign runs the game's OnResignMatch
	// (the button goes; the local match manager keeps the match, as it records no resignation) and delete removes the
	// match and returns to the title screen; cancelled, both leave the match as it was.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TurnBasedMatchResignsAndDeletesOnlyWhenConfirmed(bool _confirm)
	{
		PipeGUI_AsyncMatchView view = StartTurnBasedMatch(0);
		TurnBasedMatchManager matches = m_game.GetComponent<TurnBasedMatchManager>();
		TurnBasedMatchData match = matches.CurrentMatchData;
		Platform.s_dialogAnswer = _confirm;
		view.SendMessage("OnResignDeleteSelected");
		Assert.Equal(!_confirm, view.m_resignDeleteSprite.gameObject.activeSelf);
		Assert.Same(match, matches.CurrentMatchData);
		Assert.True(matches.CurrentLocalPlayerInMatch);

		view = RaceTurn(RaceTurn(view, 1), 2);
		Assert.Equal(TurnBasedMatchState.Ended, matches.CurrentMatchData.MatchState);
		Assert.Equal(view.m_resignDeleteSprite.GetAnim("Delete").index, view.m_resignDeleteSprite.defaultAnim);
		Assert.Equal(new[] { "Player1", "Player2", "", "" }, System.Array.ConvertAll(view.GetComponent<TrackLeaderboard>().m_playerNames, n => n.Text));
		match = matches.CurrentMatchData;
		view.SendMessage("OnResignDeleteSelected");
		RunToLevel("TitleScreen", 200);
		Assert.Equal(_confirm ? "TitleScreen" : "AsyncMatchView", Application.loadedLevelName);
		Assert.Same(_confirm ? null : match, matches.CurrentMatchData);
		Assert.Contains(Engine.Logged, l => l.StartsWith("Platform.ShowDialog: \"ID_AsyncDeleteTitle\""));
		Assert.DoesNotContain(Engine.Logged, l => l.StartsWith("Error"));
		Assert.Empty(Engine.Exceptions);
	}
}
