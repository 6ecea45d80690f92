using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Continued from MenuTests, split for size: the touch freeplay screen, the in-race HUD, the results
// screens, the instructor dialogs and the title screen's vehicle picker.
public class HudTests : MenuTestBase
{
	//=== the touch freeplay screen

	static UIStateToggleBtn LabelledToggle(string _name, MonoBehaviour _script, string _method, Transform _parent, params string[] _states)
	{
		UIStateToggleBtn toggle = Control<UIStateToggleBtn>(_name, _script, _method, _parent);
		toggle.states = _states.Select(n => new TextureAnim(n)).ToArray();
		Make<SpriteText>(_name + "Text", toggle.transform);
		return toggle;
	}

	[Fact]
	public void TouchFreeplaySelectionTogglesSeatsAndNeedsAHuman()
	{
		Languages();
		GameManager gameManager = MakeRaceControl();
		GameObject ui = UIController();
		PipeGUI_FreeplayPlayerSelection players = ui.AddComponent<PipeGUI_FreeplayPlayerSelection>();
		players.m_nextButton = Control<UIButton>("Next", players, "OnNextSelected", ui.transform);
		players.m_aiDifficultyButton = LabelledToggle("AIDifficulty", players, "RefreshAIText", ui.transform, "Easy", "Medium", "Hard");
		PipeGUI_FreeplayPlayerSelectButton[] seats = new string[] { "BL", "BR", "TL", "TR" }.Select(corner =>
		{
			PipeGUI_FreeplayPlayerSelectButton seat = Make<PipeGUI_FreeplayPlayerSelectButton>("PipeGUI_PlayerSelectButton_" + corner, ui.transform);
			seat.gameObject.AddComponent<PackedSprite>().SetSize(80f, 60f);
			seat.m_overlay = Toggle("Overlay", seat, "OnToggleActive", 3, seat.transform);
			seat.m_overlay.gameObject.AddComponent<BoxCollider>();
			return seat;
		}).ToArray();
		ui.SetActive(true);
		Engine.Frame();
		// the game manager's default: one human bottom left, AIs in the other corners
		Assert.Equal(new int[] { 2, 1, 1, 1 }, seats.Select(s => s.StateNum));
		Assert.Equal("ID_MediumAIDifficulty", players.m_aiDifficultyButton.GetComponentInChildren<SpriteText>().Text);
		Assert.Equal(new Vector3(80f, 60f, 0f), seats[0].m_overlay.GetComponent<BoxCollider>().size);

		Tap(seats[0].m_overlay);
		Assert.False(players.m_nextButton.controlIsEnabled);		// nobody to race
		Tap(seats[3].m_overlay);
		Assert.True(players.m_nextButton.controlIsEnabled);
		Tap(seats[1].m_overlay);
		Tap(seats[1].m_overlay);
		Tap(players.m_aiDifficultyButton);
		Tap(players.m_nextButton);
		Assert.Equal(0x8, gameManager.FreeplayHumanPlayerMask);
		Assert.Equal(0x4, gameManager.FreeplayAIPlayerMask);
		Assert.Equal(AIDifficulty.Hard, gameManager.FreeplayAiDifficulty);
		UnityEngine.Object.Destroy(ui);
		Engine.Frame();
		Assert.Equal(2, PlayerPrefs.GetInt("Freeplay_AIDifficulty"));
	}

	//=== in-race HUD

	[Fact]
	public void RaceTimerDigitsRollOverTheTimerNumbers()
	{
		// no RaceControl: the timer runs on its own from 1 s to 15 s
		RaceTimer timer = Make<RaceTimer>("RaceTimer");
		timer.gameObject.SetActive(false);
		timer.m_visuals = Make<MeshRenderer>("Visuals", timer.transform).gameObject;
		PipeGUI_TimerNumber[] numbers = new PipeGUI_TimerNumber[4];
		for (int i = 0; i < 4; ++i)
		{
			numbers[i] = Make<PipeGUI_TimerNumber>("Digit" + i, timer.transform);
			numbers[i].m_text = Make<SpriteText>("Text", numbers[i].transform);
			numbers[i].m_static = Make<MeshRenderer>("Static", numbers[i].transform);
			if (i != 3)
				numbers[i].m_anim = Make<MeshRenderer>("Anim", numbers[i].transform);		// the tenths have no roll animation
		}
		timer.m_minutes = numbers[0];
		timer.m_tens = numbers[1];
		timer.m_seconds = numbers[2];
		timer.m_tenths = numbers[3];
		timer.gameObject.SetActive(true);
		Engine.Frame();
		Assert.False(timer.m_visuals.renderer.enabled);

		Engine.Frames(30);		// started at 1 s
		Assert.True(timer.m_visuals.renderer.enabled);
		Assert.True(numbers[0].m_static.enabled);
		Engine.Frames(350);		// 11.7 s on the clock (0:11.7)
		Assert.Equal(new string[] { "0", "1", "1", "6" }, numbers.Select(n => n.m_text.Text));
		// the seconds digit rolls: its animation shows for a quarter second, then the new digit lands
		Assert.True(Engine.RunUntil(() => numbers[2].m_anim.enabled, 15));
		Engine.Frames(5);
		Assert.True(numbers[2].m_anim.enabled);
		Assert.Equal("1", numbers[2].m_text.Text);
		Assert.True(Engine.RunUntil(() => !numbers[2].m_anim.enabled, 5));
		Assert.Equal("2", numbers[2].m_text.Text);

		Engine.Frames(80);		// stopped at 15 s: hidden
		Assert.False(timer.m_visuals.renderer.enabled);
		Assert.False(numbers[1].m_static.enabled);
		Assert.Equal("0", numbers[1].m_text.Text);
	}

	[Fact]
	public void InRaceHelpShowsTheRaceAndBringsInTheGradesOrTheChallenge()
	{
		Languages();
		GameObject raceControl = new GameObject("RaceControl");
		raceControl.tag = "RaceControl";
		RaceManager raceManager = raceControl.AddComponent<RaceManager>();
		GameObject ui = UIController();
		InRaceHelp help = ui.AddComponent<InRaceHelp>();
		help.m_instructorSpeech = Speech("HelpSpeech", ui.transform);
		help.m_help = Make<PipeGUI_RaceHelp>("RaceHelp", ui.transform);
		help.m_help.m_raceName = Make<SpriteText>("Name", ui.transform);
		help.m_help.m_objectivesRoot = new GameObject("Objectives");
		help.m_help.m_objectives = Enumerable.Range(0, 3).Select(i => Make<SpriteText>("Objective" + i, help.m_help.m_objectivesRoot.transform)).ToArray();
		PipeGUI_RaceHelp_Grades grades = Make<PipeGUI_RaceHelp_Grades>("Grades", ui.transform);
		grades.m_speech = help.m_instructorSpeech;
		grades.m_panel = grades.gameObject.AddComponent<UIBistateInteractivePanel>();
		PipeGUI_RaceHelp_Challenge challenge = Make<PipeGUI_RaceHelp_Challenge>("Challenge", ui.transform);
		challenge.m_speech = help.m_instructorSpeech;
		challenge.m_panel = challenge.gameObject.AddComponent<UIBistateInteractivePanel>();
		ui.SetActive(true);
		Engine.Frames(2);
		Assert.False(grades.gameObject.activeSelf);		// both wait, hidden, for the help
		Assert.False(challenge.gameObject.activeSelf);

		// the race manager shows the help before the start: a time trial lists its medal times
		RaceEvent race = Race("Track0a", RaceEvent.ObjectiveType.TimeTrial);
		race.m_times = new float[] { 61.5f, 75f };
		raceManager.StartCoroutine(help.DisplayHelp(race));
		Engine.Frame();
		Assert.Equal("ID_Track0a", help.m_help.m_raceName.Text);
		Assert.Equal(new bool[] { true, true, false }, help.m_help.m_objectives.Select(o => o.gameObject.activeSelf));
		Assert.Equal("ID_MedalPrefixGold1:01.50", help.m_help.m_objectives[0].Text);
		Assert.Equal("ID_TapToRace", help.m_instructorSpeech.m_closePrompt.Text);
		Assert.True(grades.m_panel.IsShowing);
		Assert.False(challenge.gameObject.activeSelf);
		Close(help.m_instructorSpeech);
		Assert.False(grades.m_panel.IsShowing);

		// racing a Game Center challenge: its panel instead of the grades; an aborted race hides it at once
		raceManager.CurrentChallenge = new GameCenterChallenge { score = new GameCenterScore() };
		raceManager.StartCoroutine(help.DisplayHelp(race));
		Engine.Frame();
		Assert.True(challenge.m_panel.IsShowing);
		Assert.False(grades.m_panel.IsShowing);
		help.HideImmediate();
		Assert.False(challenge.m_panel.IsShowing);
		Assert.False(help.m_instructorSpeech.gameObject.activeSelf);
	}

	[Fact]
	public void RaceHudPiecesFollowTheRaceManager()
	{
		GameObject raceControl = new GameObject("RaceControl");
		raceControl.tag = "RaceControl";
		RaceManager raceManager = raceControl.AddComponent<RaceManager>();

		// before the countdown the race button is in edit mode: a press picks the next upgrade
		PipeGUI_InRaceButton raceButton = Make<PipeGUI_InRaceButton>("RaceButton");
		raceButton.m_label = Make<SpriteText>("Label", raceButton.transform);
		UIButton press = Control<UIButton>("Press", raceButton, "OnButtonPressed", raceButton.transform);

		// the arrow over a racer fades in, idles, and goes when the race is replayed
		GameObject arrow = new GameObject("Arrow");
		Animation animation = arrow.AddComponent<Animation>();
		foreach (string clipName in new string[] { "AnimatedArrow", "AnimatedArrowQuick", "AnimatedArrowFadeOut", "AnimatedArrowIdle" })
		{
			AnimationClip clip = new AnimationClip();
			clip.SetCurve("", typeof(Transform), "localScale.x", AnimationCurve.Linear(0f, 0f, 0.5f, 1f));
			animation.AddClip(clip, clipName);
		}
		RaceIdentifier identifier = arrow.AddComponent<RaceIdentifier>();

		PipeGUI_SteamUVScroller steam = Make<PipeGUI_SteamUVScroller>("Steam");
		steam.m_material = new Material(Shader.Find("Steam"));
		steam.gameObject.AddComponent<MeshRenderer>().sharedMaterial = steam.m_material;
		steam.m_scrollRate = new Vector2(0.75f, 0f);
		steam.m_scrollRate2 = new Vector2(0f, 0.5f);
		GameObject banner = Make<PipeGUI_DelayedDeactivate>("Banner").gameObject;
		Engine.Frame();

		identifier.Init(raceManager, false);
		Assert.True(animation.IsPlaying("AnimatedArrow"));
		Engine.Frames(20);
		Assert.True(animation.IsPlaying("AnimatedArrowIdle"));
		Assert.Equal("None", raceButton.m_label.Text);
		Tap(press);
		Tap(press);
		Assert.Equal("Boost", raceButton.m_label.Text);
		Assert.False(banner.activeSelf);
		Material steamMaterial = steam.renderer.sharedMaterial;
		Assert.NotSame(steam.m_material, steamMaterial);		// scrolls its own copy
		Assert.Equal(Mathf.Repeat(0.75f * 21f / 30f, 1f), steamMaterial.mainTextureOffset.x, 3);
		Assert.Equal(0.5f * 21f / 30f, steamMaterial.GetVector("_MainTex2_ST").w, 3);

		raceManager.PrepareToReplayRace();
		Engine.Frame();
		Assert.True(arrow == null);
	}

	[Fact]
	public void PlayerIdentifierMarksTheLocalHumanInItsColour()
	{
		Material material = new Material(Shader.Find("PlayerIdentifier"));
		Engine.RegisterResource("Materials/PlayerIdentifier", material);
		try
		{
			GameObject vehicle = new GameObject("Vehicle");
			PlayerIdentifier identifier = vehicle.AddComponent<PlayerIdentifier>();
			identifier.Index = 2;
			Engine.Frame();
			GameObject marker = GameObject.Find("PlayerIdentifier");
			Assert.Same(material, marker.renderer.sharedMaterial);
			Color colour = marker.GetComponent<MeshFilter>().sharedMesh.colors[0];
			Assert.Equal(0.6666f, colour.a);
			Assert.Equal(Vehicle.GetBrightColourForPlayer(2).r, colour.r);

			identifier.SetData(new Vector3(1f, 2f, 3f), Vector3.up, Vector3.forward);
			identifier.SetExtraData(0.5f, 10f, 20f);
			Assert.Equal(new Vector3(1f, 2f, 3f), marker.transform.position);
			Assert.Equal(new Vector4(0f, 0f, 0.5f, 0f), Shader.GetGlobalVector("g_playerIdentifierAlpha"));
			Assert.Equal(20f, Shader.GetGlobalVector("g_playerIdentifierHeight").z);
			identifier.enabled = false;
			Assert.False(marker.activeSelf);
			UnityEngine.Object.Destroy(vehicle);
			Engine.Frame();
			Assert.True(marker == null);
		}
		finally
		{
			foreach (string field in new string[] { "s_init", "s_material", "s_mesh", "s_data" })
			{
				FieldInfo info = typeof(PlayerIdentifier).GetField(field, BindingFlags.NonPublic | BindingFlags.Static);
				info.SetValue(null, info.FieldType.IsValueType ? Activator.CreateInstance(info.FieldType) : null);
			}
		}
	}

	//=== results screens

	static UIBistateInteractivePanel Panel(string _name, Transform _parent)
	{
		return Make<UIBistateInteractivePanel>(_name, _parent);
	}

	[Fact]
	public void ResultRowsFormatTimesLapsBehindAndPoints()
	{
		Languages();
		PipeGUI_NameTimeLapPoints[] rows = new PipeGUI_NameTimeLapPoints[3];
		for (int i = 0; i < 3; ++i)
		{
			PipeGUI_NameTimeLapPoints row = rows[i] = Make<PipeGUI_NameTimeLapPoints>("Row" + i);
			row.m_playerPlate = Make<PackedSprite>("Plate", row.transform);
			row.m_playerName = Make<SpriteText>("Name", row.transform);
			row.m_raceTime = new PipeGUI_NameTimeLapPoints.TextPlate { m_object = Make<SpriteText>("RaceTime", row.transform).gameObject };
			row.m_bestLapTime = new PipeGUI_NameTimeLapPoints.TextPlate { m_object = Make<SpriteText>("BestLap", row.transform).gameObject };
			row.m_points = new PipeGUI_NameTimeLapPoints.TextPlate { m_object = Make<SpriteText>("Points", row.transform).gameObject };
			row.m_displayName = Panel("NamePanel", row.transform);
			row.m_displayTimes = Panel("TimesPanel", row.transform);
			row.m_displayPoints = Panel("PointsPanel", row.transform);
		}
		Engine.Frame();
		rows[0].SetData("Ann", 2, -1, 83.456f, 27.5f, 3);		// the winner's own time
		rows[1].SetData("Bob", 0, 0, 1.234f, 0f, 2);			// the gap, and no lap set
		rows[2].SetData("Cat", 1, 2, 0f, 30f, 1);				// laps behind
		Func<PipeGUI_NameTimeLapPoints, string, string> text = (row, name) => row.transform.Find(name).GetComponent<SpriteText>().Text;
		Assert.Equal(new string[] { "1:23.456", "+1.234", "+2 ID_laps" }, rows.Select(r => text(r, "RaceTime")));
		Assert.Equal(new string[] { "0:27.500", "--:--.---", "0:30.000" }, rows.Select(r => text(r, "BestLap")));
		Assert.Equal("3", text(rows[0], "Points"));
		Assert.Equal(2, rows[0].m_playerPlate.defaultAnim);

		rows[0].ShowTimes();
		Assert.True(rows[0].m_displayTimes.IsShowing && rows[0].m_displayName.IsShowing);
		rows[0].ShowPoints();
		Assert.True(rows[0].m_displayPoints.IsShowing);
		Assert.False(rows[0].m_displayTimes.IsShowing);
		rows[0].Hide();
		Assert.False(rows[0].m_displayName.IsShowing || rows[0].m_displayPoints.IsShowing);
		rows[1].Invalidate();
		Assert.False(rows[1].IsValid);
	}

	[Fact]
	public void StampEffectStampsAMedalAndTheResultParticlesClearUp()
	{
		GameObject raceControl = new GameObject("RaceControl");
		raceControl.tag = "RaceControl";
		raceControl.AddComponent<RaceManager>();
		AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
		AudioClip clip = AudioClip.Create("stamp", 100, 1, 100, false, false);
		bank.m_clips = new AudioBank.Clip[] { new AudioBank.Clip { m_clip = clip, m_volumeScale = 1f } };
		PipeGUI_StampEffect stamp = StampEffect(Make<PipeGUI_StampEffect>("Stamp"), 0.3f);
		stamp.m_awardFanfareAudioBank = bank;
		stamp.m_stampAudioTime = 0.1f;
		stamp.m_stampParticleTime2 = 0.1f;
		GameObject medal = Make<PackedSprite>("Gold").gameObject;
		medal.SetActive(false);
		Engine.Frame();

		stamp.StartCoroutine(stamp.Play(medal));
		Assert.True(medal.activeSelf);
		Assert.Equal(-3f, medal.transform.position.z);
		Engine.Frames(2);
		Assert.Equal(1, stamp.transform.Find("Deleter").childCount);
		Engine.Frames(12);
		Assert.Equal(0f, medal.transform.position.z);
		Assert.Equal(0, stamp.transform.Find("Deleter").childCount);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>(), s => s.clip == clip);

		// the trigger fires the results particles and clears them once spent
		PipeGUI_Results_ParticleTrigger particles = Make<PipeGUI_Results_ParticleTrigger>("Particles");
		particles.m_effectPrefab1 = stamp.m_stampEffectPrefab1;
		particles.m_effectPrefab2 = Engine.CreateAsset("Burst");
		particles.m_effectPrefab2.AddComponent<ParticleSystem>();
		particles.m_effectPrefab3 = stamp.m_stampEffectPrefab2;
		Engine.Frame();
		particles.TriggerForCapture();
		Engine.Frames(6);
		Transform deleter = particles.transform.Find("ParticleDeleter");
		Assert.True(deleter.childCount > 0);
		Engine.Frames(25, 0.3f);		// the burst's particles live for five seconds
		Assert.Equal(0, deleter.childCount);
	}

	[Fact]
	public void ResultScreenButtonsAndPanelsFollowTheirControls()
	{
		GameObject raceControl = new GameObject("RaceControl");
		raceControl.tag = "RaceControl";
		raceControl.AddComponent<RaceManager>();
		PipeGUI_NextButton next = Make<PipeGUI_NextButton>("Next");
		next.m_button = Make<UIButton>("Button", next.transform);
		next.m_objects = new GameObject("Arrows");
		PipeGUI_OverlayButton overlay = Make<PipeGUI_OverlayButton>("Overlay");
		overlay.gameObject.AddComponent<PackedSprite>().SetSize(120f, 40f);
		BoxCollider box = Make<BoxCollider>("Hit", overlay.transform);
		box.transform.localPosition = new Vector3(5f, 2f, 0f);
		GameObject awardsObject = new GameObject("Awards");
		awardsObject.SetActive(false);
		PipeGUI_Awards awards = awardsObject.AddComponent<PipeGUI_Awards>();
		awards.m_awards = new PackedSprite[] { Make<PackedSprite>("Bronze"), Make<PackedSprite>("Silver") };
		awards.m_improvedResult = new GameObject("Improved");
		awardsObject.SetActive(true);
		PipeGUI_RaceResults_Panel promo = Make<PipeGUI_RaceResults_Panel>("Promo");
		promo.m_delayedDeactivate = true;
		PipeGUI_RaceLeaderboard leaderboard = Make<PipeGUI_RaceLeaderboard>("Leaderboard");
		Engine.Frames(3);
		Assert.Equal(new Vector3(120f, 40f, 0f), box.size);
		Assert.Equal(new Vector3(-5f, -2f, 0f), box.center);
		Assert.False(awards.m_awards[0].gameObject.activeSelf || awards.m_improvedResult.activeSelf);		// no race: no award
		Assert.False(promo.gameObject.activeSelf);		// both wait hidden for the race's results
		Assert.False(leaderboard.gameObject.activeSelf);

		next.m_button.controlIsEnabled = false;
		Engine.Frame();
		Assert.False(next.m_objects.activeSelf);
		next.m_button.controlIsEnabled = true;
		Engine.Frame();
		Assert.True(next.m_objects.activeSelf);
	}

	//=== instructor dialogs

	[Fact]
	public void ResetGameDataAsksYesOrNoWithTheGuiLayerOff()
	{
		Languages();
		RaceCampaign campaign = Campaign(0);
		RaceCampaignSave save = MakeSaveManager(campaign).GetSave(campaign);
		save.GetSaveData(campaign.m_tours[0], campaign.m_tours[0].m_races[0]).UpdateSave(new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 1 });
		save.UpdateSaveData();
		UIManager uiManager = Make<UIManager>("UIManager");
		uiManager.uiCameras = new EZCameraSettings[] { new EZCameraSettings { camera = Make<Camera>("UICamera") } };
		int guiLayer = 1 << LayerMask.NameToLayer("GUI");
		PipeGUI_OptionsScreen options = Make<PipeGUI_OptionsScreen>("OptionsScreen");
		options.m_soundVolume = Make<UISlider>("Sound");
		options.m_musicVolume = Make<UISlider>("Music");
		options.m_inRaceMusic = Toggle("InRaceMusic", null, "", 2);
		GameObject dialog = new GameObject("YesNo");
		dialog.SetActive(false);
		PipeGUI_InstructorYesNo yesNo = options.m_confirmationDialog = dialog.AddComponent<PipeGUI_InstructorYesNo>();
		Speech("YesNo", null, dialog);
		UIButton yes = Control<UIButton>("Yes", yesNo, "OnConfirmSelected", dialog.transform);
		UIButton no = Control<UIButton>("No", yesNo, "OnCancelSelected", dialog.transform);
		yesNo.m_instructor = Instructor(null);
		dialog.SetActive(true);
		UIButton reset = Control<UIButton>("Reset", options, "OnResetGameSelected");
		Engine.Frames(2);
		Assert.False(dialog.activeSelf);

		Tap(reset);
		Engine.Frame();
		Assert.Equal("ID_ConfirmReset", dialog.GetComponent<PipeGUI_InstructorSpeech>().m_text.Text);
		Assert.Equal(0, uiManager.uiCameras[0].mask & guiLayer);
		Assert.True(yesNo.m_instructor.transform.Find("Talking").gameObject.activeSelf);
		Tap(no);
		Engine.Frames(10);
		Assert.Equal(guiLayer, uiManager.uiCameras[0].mask & guiLayer);
		Assert.Equal(3, save.PointsScored);

		Tap(reset);
		Engine.Frame();
		Tap(yes);
		Engine.Frames(10);
		Assert.Equal(0, save.PointsScored);
		Assert.False(dialog.activeSelf);
		Assert.False(yesNo.m_instructor.transform.Find("Talking").gameObject.activeSelf);
		Assert.Equal(guiLayer, uiManager.uiCameras[0].mask & guiLayer);
	}

	[Fact]
	public void TheWelcomeOpensOncePerSessionOnTheFirstPlays()
	{
		Languages();
		FieldInfo opened = typeof(PipeGUI_InstructorWelcome).GetField("s_openedThisPlaythrough", BindingFlags.NonPublic | BindingFlags.Static);
		try
		{
			PipeGUI_InstructorWelcome[] welcomes = new PipeGUI_InstructorWelcome[2];
			for (int i = 0; i < 2; ++i)
			{
				welcomes[i] = Make<PipeGUI_InstructorWelcome>("Welcome" + i);
				welcomes[i].m_speech = Speech("Speech" + i, null);
				welcomes[i].m_messages = new LocString[] { Loc("ID_Welcome1"), Loc("ID_Welcome2") };
			}
			Settings.PlayedCount = 1;
			Engine.Frames(20);
			Assert.Equal("ID_Welcome1", welcomes[0].m_speech.m_text.Text);
			Close(welcomes[0].m_speech);
			Assert.Equal("ID_Welcome2_Gamepad", welcomes[0].m_speech.m_text.Text);		// the gamepad build's wording
			Close(welcomes[0].m_speech);
			Assert.False(welcomes[0].m_speech.gameObject.activeSelf);
			Assert.Equal("", welcomes[1].m_speech.m_text.Text);		// once a session

			welcomes[1].OpenDialog("ID_SelectVehicleHint");
			Engine.Frame();
			Assert.Equal("ID_SelectVehicleHint", welcomes[1].m_speech.m_text.Text);
			Assert.Equal("Tap", welcomes[1].m_speech.m_closePrompt.Text);

			// the summary panel's reveal shows its bubble with nothing but the close prompt
			PipeGUI_InstructorSummary summary = Make<PipeGUI_InstructorSummary>("Summary");
			summary.m_speech = Speech("SummarySpeech", null);
			Engine.Frame();
			summary.SendMessage("Reveal");
			Assert.Equal("Tap to close", summary.m_speech.m_closePrompt.Text);
			Assert.True(summary.m_speech.gameObject.activeSelf);
		}
		finally
		{
			opened.SetValue(null, false);
		}
	}

	//=== title-screen vehicle picker and paint

	// A hoist: the vehicle of its style in its colour, the locked sign, four paint tins.
	static GameObject HoistPrefab()
	{
		GameObject hoistPrefab = Engine.CreateAsset("Hoist");
		hoistPrefab.AddComponent<Rigidbody>();
		hoistPrefab.AddComponent<FrontendHoistSway>().m_forceRange.m_max = 1f;
		FrontendHoist hoist = hoistPrefab.AddComponent<FrontendHoist>();
		hoist.m_vehiclePrefabs = Enumerable.Range(0, 9).Select(i =>
		{
			GameObject vehicle = Engine.CreateAsset("Vehicle" + i);
			vehicle.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Vehicle"));
			GameObject gloop = AssetChild<MeshFilter>("Gloop", vehicle).gameObject;
			gloop.GetComponent<MeshFilter>().sharedMesh = new Mesh();
			gloop.AddComponent<PaintGloop>().m_material = vehicle.renderer.sharedMaterial;
			for (int b = 0; b < 4; ++b)
				AssetChild<Transform>("Bone" + b, gloop);
			return vehicle;
		}).ToArray();
		hoist.m_unlockProducts = new ProductInfo[9];		// no style is for sale
		hoist.m_iconAttach = AssetChild<Transform>("Icon", hoistPrefab);
		hoist.m_mysteryPrefab = Engine.CreateAsset("Mystery");
		hoist.m_reviewPrefab = Engine.CreateAsset("Review");
		hoist.m_tins = new string[] { "OnRedSelected", "OnGreenSelected", "OnBlueSelected", "OnYellowSelected" }.Select(method =>
		{
			UIButton tin = AssetChild<UIButton>(method, hoistPrefab);
			tin.scriptWithMethodToInvoke = hoist;
			tin.methodToInvoke = method;
			tin.gameObject.AddComponent<FrontendPaintTin>();
			AnimationClip wobble = new AnimationClip();
			wobble.SetCurve("", typeof(Transform), "localScale.y", AnimationCurve.Linear(0f, 1f, 1f, 1f));
			tin.gameObject.AddComponent<Animation>().clip = wobble;
			return tin.gameObject;
		}).ToArray();
		hoist.m_colourIndexedRenderers = new Renderer[] { AssetChild<MeshRenderer>("Hook", hoistPrefab) };
		hoist.m_colourIndexedRenderers[0].sharedMaterial = new Material(Shader.Find("Hook"));
		return hoistPrefab;
	}

	[Fact]
	public void TheTitleRailPicksAndPaintsVehiclesAndALockedStyleStaysLocked()
	{
		Languages();
		Make<UIGamepadManager>("GamepadManager");
		GameObject bracePrefab = Engine.CreateAsset("Brace");
		bracePrefab.AddComponent<FrontendBrace>().m_prefab = HoistPrefab();
		AssetChild<Rigidbody>("Chain", bracePrefab).gameObject.AddComponent<ConfigurableJoint>();
		GameObject itemPrefab = Engine.CreateAsset("RailItem");
		itemPrefab.AddComponent<UIListItemContainer>();
		itemPrefab.AddComponent<FrontendListItem>().m_prefab = bracePrefab;
		GameObject title = new GameObject("TitleScreen");
		GameObject railObject = new GameObject("Rail");
		railObject.SetActive(false);
		railObject.transform.parent = title.transform;
		UIScrollList list = railObject.AddComponent<UIScrollList>();
		FrontendVehicleList rail = railObject.AddComponent<FrontendVehicleList>();
		rail.m_listItemPrefab = itemPrefab;
		rail.m_vehicleOrder = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
		rail.m_signRenderer = Make<MeshRenderer>("Sign", title.transform);
		rail.m_instructor = Make<PipeGUI_InstructorWelcome>("Welcome", title.transform);
		rail.m_instructor.m_speech = Speech("WelcomeSpeech", title.transform);
		rail.m_instructor.m_messages = new LocString[] { Loc("ID_Welcome1"), Loc("ID_Welcome2") };
		Settings.PlayedCount = 5;
		rail.m_changeColourHotkey = new FrontendVehicleList.ButtonHandler { m_keyName = "Colour" };
		railObject.SetActive(true);
		Engine.Frames(5);

		FrontendHoist[] hoists = title.GetComponentsInChildren<FrontendHoist>().OrderBy(h => h.VehicleIndex).ToArray();
		Assert.Equal(Enumerable.Range(0, 9), hoists.Select(h => h.VehicleIndex));
		// styles 4 to 7 are locked (8, the review reward, is the game's own unlock where reviews are not supported)
		Assert.Equal(new int[] { 0, 0, 0, 0, 1, 1, 1, 1, 0 }, hoists.Select(h => h.m_iconAttach.childCount));
		Assert.Equal(4, hoists[2].GetComponentsInChildren<SkinnedMeshRenderer>()[0].bones.Length);

		list.ScrollToItem(2, 0f);
		Assert.Equal(2, Settings.VehicleStyleIndex);
		Press("Colour");		// the gamepad's colour button paints the picked vehicle the next colour
		Engine.Frames(4);
		Assert.Equal(3, Settings.GetVehicleColourIndex(2));
		Assert.True(hoists[2].m_tins[3].animation.isPlaying);
		Assert.Equal(0.75f, hoists[2].transform.GetChild(hoists[2].transform.childCount - 1).renderer.material.GetFloat("_UOffsetNext"));
		Tap(hoists[2].m_tins[1].GetComponent<UIButton>());
		Engine.Frames(4);
		Assert.Equal(1, PlayerPrefs.GetInt("VehicleColourIndex2"));
		Assert.Equal(0.25f, hoists[2].m_colourIndexedRenderers[0].material.GetFloat("_UOffset"));

		// a locked style: picking it puts the settings back on the first style, and asking to unlock it unlocks nothing
		list.ScrollToItem(5, 0f);
		Assert.Equal(0, Settings.VehicleStyleIndex);
		hoists[5].SendMessage("OnUnlockSelected");
		Engine.Frames(30);
		Assert.False(GlobalSave.IsVehicleStyleUnlocked(5));
		Assert.Equal(1, hoists[5].m_iconAttach.childCount);
	}

	[Fact]
	public void SpriteVariationsMoveOnTogether()
	{
		PipeGUI_SpriteVariationManager manager = Make<PipeGUI_SpriteVariationManager>("Variants");
		PackedSprite[] sprites = Enumerable.Range(0, 2).Select(i => Make<PackedSprite>("Sprite" + i, manager.transform)).ToArray();
		sprites[0].animations = new UVAnimation[] { new UVAnimation("A"), new UVAnimation("B"), new UVAnimation("C") };
		sprites[1].animations = new UVAnimation[] { new UVAnimation("A"), new UVAnimation("B") };
		foreach (PackedSprite sprite in sprites)
			sprite.gameObject.AddComponent<PipeGUI_SpriteVariation>();
		Engine.Frame();
		manager.SelectNewVariant();
		manager.SelectNewVariant();
		Assert.Equal(new int[] { 2, 0 }, sprites.Select(s => s.defaultAnim));		// each wraps at its own count
		sprites[1].gameObject.SetActive(false);
		sprites[1].defaultAnim = 1;
		sprites[1].gameObject.SetActive(true);
		Assert.Equal(0, sprites[1].defaultAnim);
	}
}
