using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Through a real race: the in-race HUD (race title, identifier arrows, the race button's
// upgrade) and the results screens (grade and timing plates, leaderboard, end-race options and the results pages), as
// RaceScenes builds them into the in-race GUI level. The race is started from the title screen as RaceFlowTests does.
public class ResultsTests : GameTest
{
	const string c_track = "Loop";

	TitleScreenGUI m_title;
	GameManager m_game;
	RaceManager m_race;
	int m_launches;
	readonly List<RaceManager.DisplayResults> m_displays = new List<RaceManager.DisplayResults>();
	RaceStats m_stats;

	//=========================================================================
	// Boots to the title screen, then starts a one-race campaign tour as the race plate does; returns once the
	// in-race GUI is up (its pieces started).
	RaceEvent StartRace(RaceEvent.ObjectiveType _objective, int _numRacers, RaceEvent.RunFlags _flags)
	{
		Boot.Start();
		Assert.True(Engine.RunUntil(Boot.IsTitleScreenUp, 200));
		RaceScenes.Register(c_track);
		GameObject boost = Engine.CreateAsset("Boost");
		boost.AddComponent<BoostUpgrade>();
		Engine.RegisterResource("Prefabs/Upgrades/Boost", boost);
		m_title = Object.FindObjectOfType(typeof(TitleScreenGUI)) as TitleScreenGUI;
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		m_game = raceControl.GetComponent<GameManager>();
		m_race = raceControl.GetComponent<RaceManager>();
		m_race.OnRaceLaunchEvent += delegate { ++m_launches; };
		m_race.OnDisplayResults += delegate(RaceManager.DisplayResults _display) { m_displays.Add(_display); };
		m_race.OnFinalisedRaceStats += delegate(RaceStats _stats) { m_stats = _stats; };
		m_race.DynamicCamera = RaceScenes.MakeCountdownCamera();

		RaceEvent race = RaceScenes.MakeRace("Race1", c_track, _objective, 2, _numRacers);
		race.m_runFlags = _flags;
		RaceTour tour = RaceScenes.MakeTour("TourA", 0, race);
		m_title.m_singlePlayerCampaign = RaceScenes.MakeCampaign("TestCampaign", RaceCampaign.Type.SinglePlayer, RaceCampaign.EventUnlockType.None, tour);
		m_title.SendMessage("OnStandardSinglePlayerSelected");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "TourSelection", 200));
		m_game.RaceSelected(tour, race);
		Assert.True(Engine.RunUntil(() => m_race.CurrentRace == race && Gui<PipeGUI_InRaceButton>("RaceButton").m_label.Text != "", 300));
		return race;
	}

	// A piece of the in-race GUI, found in the level even when inactive.
	static T Gui<T>(string _path) where T : Component
	{
		GameObject ui = GameObject.Find("InRaceGUI");
		return ui == null ? null : ui.transform.Find(_path).GetComponent<T>();
	}

	static string Clock(float _seconds)
	{
		System.TimeSpan time = System.TimeSpan.FromSeconds(_seconds);
		return string.Format("{0:D1}:{1:D2}.{2:D3}", time.Minutes, time.Seconds, time.Milliseconds);
	}

	// The countdown tickerboard's animation event that launches the race.
	void Launch()
	{
		System.Func<Tickerboard> tickerboard = () => Camera.main == null ? null : Camera.main.GetComponentInChildren<Tickerboard>();
		Assert.True(Engine.RunUntil(() => tickerboard() != null && tickerboard().animation.IsPlaying("TickerboardEvents"), 300));
		tickerboard().SendMessage("StartRace");
		Assert.True(Engine.RunUntil(() => m_launches > 0, 10));
	}

	bool Drive(float[] _speeds, System.Func<bool> _until, int _maxFrames)
	{
		for (int i = 0; i < _maxFrames && !_until(); ++i)
			RaceScenes.Drive(m_race, _speeds);
		return _until();
	}

	//=========================================================================
	// The race title names the tour's race; at the countdown the identifier arrow appears over the human's
	// vehicle in its colour and fades at the launch; the race button, switched to Boost before the countdown, shows
	// the boost's charge, fires it, and goes at the finish. A one-racer race without upgrades (the inspector's flag)
	// gets no arrow and no button.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void RaceHudShowsTitleArrowAndRaceButton(bool _solo)
	{
		StartRace(RaceEvent.ObjectiveType.RacePosition, _solo ? 1 : 4, _solo ? RaceEvent.RunFlags.NoUpgrades : 0);
		Assert.Equal("ID_TOUR_TOURA - ID_TOURRACENAME", Gui<PipeGUI_RaceTitle>("RaceTitle").m_text.Text);
		PipeGUI_InRaceButton button = Gui<PipeGUI_InRaceButton>("RaceButton");
		Assert.Equal(!_solo, button.gameObject.activeSelf);
		for (int i = 0; i < 2 && !_solo; ++i)
			button.SendMessage("OnButtonPressed");
		Assert.Equal(_solo ? "None" : "Boost", button.m_label.Text);

		Vehicle vehicle = m_race.GetVehicle(0);
		Assert.True(Engine.RunUntil(() => m_launches > 0 || vehicle.GetComponentInChildren<RaceIdentifier>() != null, 200) || _solo);
		RaceIdentifier arrow = vehicle.GetComponentInChildren<RaceIdentifier>();
		Assert.Equal(_solo, arrow == null);
		Assert.Equal(!_solo, button.gameObject.activeSelf);
		if (_solo)
			return;
		Assert.Equal(0, m_launches);
		Assert.True(arrow.animation.IsPlaying("AnimatedArrow"));
		Assert.Equal(vehicle.BrightColour, arrow.GetComponent<AddColourToMesh>().m_colour);
		Assert.Equal("100", button.m_chargeText.Text);
		Launch();
		Engine.Frame();
		Assert.True(arrow == null);

		button.SendMessage("OnButtonPressed");
		Engine.Frames(2);
		Assert.Equal("1", button.m_chargeText.Text);		// fired, charging again at a quarter a second
		Assert.True(Drive(new float[] { 60.0f, 50.0f, 40.0f, 30.0f }, () => m_displays.Count > 0, 600));
		Assert.False(button.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	//=========================================================================
	// A race won (position race, four racers): the grade plate shows the position, the timing plate the times
	// and the lap icon, the leaderboard the rows; Continue on the end-race options steps the pages (medals, times,
	// then hidden) and the awards stand on the grade plate; then back to the race selection.
	static readonly float[] c_speeds = { 60.0f, 30.0f, 50.0f, 40.0f };		// finishing order 0, 2, 3, 1

	[Fact]
	public void ResultsShowPlatesLeaderboardAndStepThroughThePages()
	{
		StartRace(RaceEvent.ObjectiveType.RacePosition, 4, 0);
		Launch();
		PipeGUI_EndRaceOptions options = Gui<PipeGUI_EndRaceOptions>("EndRaceOptions");
		Assert.True(Drive(c_speeds, () => options.m_panel.IsShowing, 900));
		Engine.Frame();
		Assert.Equal(new[] { RaceManager.DisplayResults.Medals }, m_displays);
		PipeGUI_Results_GradePlate grade = Gui<PipeGUI_Results_GradePlate>("GradePlate");
		Assert.Equal(0, grade.m_position.defaultAnim);
		Assert.True(grade.m_position.renderer.enabled);
		Assert.True(grade.m_challengesGUI == null);		// no Game Center challenge: the default GUI stays
		PipeGUI_Results_TimingPlate timing = Gui<PipeGUI_Results_TimingPlate>("TimingPlate");
		Assert.Equal(Clock(m_stats.m_raceTime), timing.m_totalTimeGUI.m_text.Text);
		Assert.Equal(Clock(m_stats.m_bestLapTime), timing.m_bestLapTimeGUI.m_text.Text);
		Assert.InRange(m_stats.m_bestLapTime, 4.0f, m_stats.m_raceTime / 2.0f);
		Assert.True(timing.m_lapIcon.gameObject.activeSelf);
		Assert.Equal(0, timing.m_lapIcon.defaultAnim);
		PipeGUI_RaceLeaderboard leaderboard = Gui<PipeGUI_RaceLeaderboard>("Leaderboard");
		Assert.Equal("ID_PlayerName_0", leaderboard.m_entries[0].m_playerName.Text);
		Assert.False(leaderboard.m_entries[1].IsValid);
		Assert.True(options.m_replayPanel.IsShowing);
		Assert.False(options.m_showReplayButton.controlIsEnabled);		// the replay waits for the others to finish
		Assert.True(options.m_showReplayBusy.activeSelf);
		Assert.True(Drive(c_speeds, () => options.m_showReplayButton.controlIsEnabled, 900));
		Assert.False(options.m_showReplayBusy.activeSelf);
		Assert.Equal("ID_PlayerName_0 0:08.383|ID_PlayerName_Medium2 +1.185|ID_PlayerName_Medium3 +3.685|ID_PlayerName_Easy1 +1 ID_laps",
			string.Join("|", System.Array.ConvertAll(leaderboard.m_entries, e => e.m_playerName.Text + " " + e.m_raceTime.m_object.GetComponent<SpriteText>().Text)));

		options.SendMessage("OnContinueSelected");
		Engine.Frame();
		Assert.Equal(RaceManager.DisplayResults.Times, m_displays[m_displays.Count - 1]);
		Assert.Equal(new[] { true, true, true }, System.Array.ConvertAll(grade.m_awards, a => a.gameObject.activeSelf));
		Assert.Equal(new[] { true, true, true }, System.Array.ConvertAll(grade.m_awards, a => a.renderer.enabled));		// no fanfare ran (no stamp effect): shown all the same
		Assert.True(leaderboard.m_icons.IsShowing);
		Assert.True(leaderboard.m_entries[3].m_displayTimes.IsShowing);
		options.SendMessage("OnContinueSelected");
		Engine.Frame();
		Assert.Equal(RaceManager.DisplayResults.Hide, m_displays[m_displays.Count - 1]);
		Assert.False(options.m_panel.IsShowing || options.m_replayPanel.IsShowing);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "RaceSelection", 300));
		Assert.Empty(Engine.Exceptions);
	}

	// A time trial is graded by time: the timing plate's second line is the gap to the medal time that the award
	// asks (gold's when won, the last medal's when missed, "-" under it), the position stays hidden, the lap icon
	// shows the time variant. Replay on the end-race options hides the results and runs the race again.
	[Theory]
	[InlineData(60.0f, RaceCampaignSave.AwardType.Gold, 10.0f)]
	[InlineData(20.0f, RaceCampaignSave.AwardType.None, 20.0f)]
	public void TimeTrialResultsShowTheGapToTheMedalTimeAndReplay(float _speed, RaceCampaignSave.AwardType _award, float _awardTime)
	{
		RaceEvent race = StartRace(RaceEvent.ObjectiveType.TimeTrial, 1, 0);
		race.m_times = new float[] { 10.0f, 15.0f, 20.0f };
		int replays = 0;
		m_race.OnRaceReplayEvent += delegate { ++replays; };
		Launch();
		PipeGUI_EndRaceOptions options = Gui<PipeGUI_EndRaceOptions>("EndRaceOptions");
		Assert.True(Drive(new float[] { _speed }, () => options.m_panel.IsShowing && options.m_showReplayButton.controlIsEnabled, 1200));
		Assert.Equal(_award, m_stats.m_award);
		float gap = m_stats.m_raceTime - _awardTime;
		PipeGUI_Results_TimingPlate timing = Gui<PipeGUI_Results_TimingPlate>("TimingPlate");
		Assert.Equal(string.Format("{0}{1:0.000}", gap < 0 ? "-" : "+", Mathf.Abs(gap)), timing.m_bestLapTimeGUI.m_text.Text);
		Assert.Equal(1, timing.m_lapIcon.defaultAnim);
		Assert.False(Gui<PipeGUI_Results_GradePlate>("GradePlate").m_position.renderer.enabled);
		Assert.True(options.m_replayButton.activeSelf);

		options.SendMessage("OnReplaySelected");
		Engine.Frame();
		Assert.Equal(RaceManager.DisplayResults.Hide, m_displays[m_displays.Count - 1]);
		Assert.False(options.m_panel.IsShowing);
		Assert.True(Engine.RunUntil(() => replays > 0, 60));
		Assert.Empty(Engine.Exceptions);
	}

}
