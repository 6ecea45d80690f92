// The scenes, prefabs and resources that a race implies, made in code (there are no scene files): the campaign data, the
// tour and race selection screens, the freeplay screens, the track levels (a closed spline loop with its finish line and
// start grid), the in-race GUI levels, the vehicle and popup prefabs served by Resources, and the physics' part of
// driving round the loop. Used by RaceFlowTests, and the loop and the driving by the vehicle, AI, camera, ghost and
// network tests.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public static class RaceScenes
{
	public const float c_trackRadius = 40.0f;
	const int c_trackNodes = 9;

	//=========================================================================
	// Campaign data (RaceCampaign, RaceTour, RaceEvent, RaceLayout assets, as the inspector fills them)
	public static RaceCampaign MakeCampaign(string _name, RaceCampaign.Type _type, RaceCampaign.EventUnlockType _unlockType, params RaceTour[] _tours)
	{
		RaceCampaign campaign = ScriptableObject.CreateInstance<RaceCampaign>();
		campaign.name = _name;
		campaign.m_displayName = _name;
		campaign.m_type = _type;
		campaign.m_eventUnlockType = _unlockType;
		campaign.m_tours = _tours;
		return campaign;
	}

	public static RaceTour MakeTour(string _name, int _pointsToUnlock, params RaceEvent[] _races)
	{
		RaceTour tour = ScriptableObject.CreateInstance<RaceTour>();
		tour.name = _name;
		tour.m_pointsToUnlock = _pointsToUnlock;
		tour.m_major = 1;
		tour.m_minor = 1;
		tour.m_races = _races;
		return tour;
	}

	// A race on a track level named "<_track>_Blockout" (registered by Register), medal times gold, silver, bronze.
	public static RaceEvent MakeRace(string _name, string _track, RaceEvent.ObjectiveType _objective, int _numLaps, int _numRacers)
	{
		RaceLayout layout = ScriptableObject.CreateInstance<RaceLayout>();
		layout.name = _track + "Layout";
		layout.m_scenes = new string[] { _track + "_Blockout" };
		layout.m_noReverse = true;

		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.name = _name;
		race.m_layout = layout;
		race.m_extraScenes = new string[0];
		race.m_raceControlPrefabs = new GameObject[0];
		race.m_objective = _objective;
		race.m_numLaps = _numLaps;
		race.m_numRacers = _numRacers;
		race.m_aiDifficulty = AIDifficulty.Medium;
		race.m_times = new float[] { 30.0f, 40.0f, 50.0f };
		race.m_hintStringID = "";
		return race;
	}

	//=========================================================================
	// Registers the levels a race flow loads (after Boot.Start, which registers BlankScene and TitleScreen).
	public static void Register(params string[] _tracks)
	{
		Built.Clear();
		s_insideTriggers.Clear();
		Level("TourSelection", BuildTourSelection);
		Level("RaceSelection", BuildRaceSelection);
		Level("FreeplayPlayerSelectionGamepad", BuildPlayerSelection);
		Level("FreeplayTrackSelection", delegate { BuildTrackSelection(PipeGUI_TournamentTrackSelection.Mode.Freeplay); });
		Level("AsyncMatchSelection", delegate { BuildTrackSelection(PipeGUI_TournamentTrackSelection.Mode.TurnBased); });
		Level("AsyncMatchView", BuildAsyncMatchView);
		foreach (string track in _tracks)
		{
			Level(track + "_Blockout", delegate { BuildTrack(); });
			Level(track + "_Night", delegate { BuildTrack(); });
		}
		Level("InRaceGUI", delegate { BuildInRaceGUI(false); });
		Level("InRaceGUI_Simple", delegate { BuildInRaceGUI(false); });
		Level("InRaceGUI_Tutorial3", delegate { BuildInRaceGUI(true); });
		RegisterVehicles();
	}

	// The levels built since Register, in order (additive ones too).
	public static readonly List<string> Built = new List<string>();

	static void Level(string _name, System.Action _build)
	{
		Engine.RegisterLevel(_name, delegate
		{
			Built.Add(_name);
			_build();
		});
	}

	//=========================================================================
	// A track level: one closed spline loop (a circle of radius _radius, counter-clockwise seen from above; t runs 0 to 8
	// round it and wraps) with the finish line at t _finishT and its start grid (the race control brings the vehicles),
	// the playable area (_areaSize across), the scene settings and the main camera.
	public static TrackSpline BuildTrack(float _radius = c_trackRadius, float _finishT = 2.0f, float _areaSize = 120.0f)
	{
		GameObject splineGO = new GameObject("Loop");
		splineGO.tag = "TrackSpline";
		splineGO.SetActive(false);
		TrackSpline spline = splineGO.AddComponent<TrackSpline>();
		spline.disableRendering = true;
		spline.rumbleAvoidProp = 0.8f;
		spline.rumbleAreaProp = 0.9f;
		spline.nodes = new TrackNode[c_trackNodes];
		float step = 2.0f * Mathf.PI / (c_trackNodes - 1);
		for (int i = 0; i < c_trackNodes; ++i)
		{
			float angle = i * step;
			TrackNode node = new TrackNode();
			node.position = new Vector3(_radius * Mathf.Cos(angle), 0.0f, _radius * Mathf.Sin(angle));
			node.forward = new Vector3(-Mathf.Sin(angle), 0.0f, Mathf.Cos(angle));
			node.width = 8.0f;
			node.tangentScale = _radius * step;
			spline.nodes[i] = node;
		}
		splineGO.SetActive(true);

		GameObject finishGO = new GameObject("FinishLine");
		finishGO.tag = "Finish";
		finishGO.SetActive(false);
		finishGO.transform.position = spline.PointAtT(_finishT);
		FinishLine finishLine = finishGO.AddComponent<FinishLine>();
		finishLine.m_disableRendering = true;
		finishLine.m_spawnVehicles = false;
		finishGO.AddComponent<StartGrid>();
		finishGO.SetActive(true);

		GameObject playableAreaGO = new GameObject("PlayableArea");
		playableAreaGO.tag = "PlayableArea";
		playableAreaGO.transform.localScale = new Vector3(_areaSize, 1.0f, _areaSize);
		playableAreaGO.AddComponent<PlayableArea>();

		GameObject settingsGO = new GameObject("SceneSettings");
		settingsGO.AddComponent<RenderSettings>();
		settingsGO.AddComponent<SceneSettings>();

		GameObject cameraGO = new GameObject("Main Camera");
		cameraGO.tag = "MainCamera";
		cameraGO.AddComponent<Camera>();
		return spline;
	}

	// The point a fraction of the way round the loop, from its first node.
	public static Vector3 PointOnTrack(float _fraction)
	{
		float angle = _fraction * 2.0f * Mathf.PI;
		return new Vector3(c_trackRadius * Mathf.Cos(angle), 0.0f, c_trackRadius * Mathf.Sin(angle));
	}

	//=========================================================================
	// Physics' part: puts the vehicle's body at spline t _t, _side metres out from the centre line (outwards), facing
	// along the track at _speed metres a second, its wheels (if it has made them) on the ground.
	public static void Place(Vehicle _vehicle, float _t, float _side, float _speed)
	{
		Vector3 point, tangent, normal;
		float width;
		TrackSpline.All[0].InfoAtT(_t, out point, out tangent, out normal, out width);
		tangent.Normalize();
		Rigidbody body = _vehicle.rigidbody;
		body.position = point + normal * _side + Vector3.up;
		body.rotation = Quaternion.LookRotation(tangent);
		body.velocity = tangent * _speed;
		foreach (WheelCollider wheel in _vehicle.GetComponentsInChildren<WheelCollider>())
		{
			WheelHit hit = new WheelHit();
			hit.point = wheel.transform.TransformPoint(wheel.center) - Vector3.up * 0.5f;
			hit.normal = Vector3.up;
			wheel.SetGroundHit(hit);
		}
	}

	// Drives the vehicle round the loop for some frames from spline t _t, as the engine's physics would move its
	// rigidbody; after each frame, _eachFrame (if any) is called with its number. Returns the t reached.
	public static float Drive(Vehicle _vehicle, float _t, float _side, float _speed, int _frames, System.Action<int> _eachFrame = null)
	{
		for (int frame = 0; frame < _frames; ++frame)
		{
			_t = Along(_t, _speed);
			Place(_vehicle, _t, _side, _speed);
			Engine.Frame();
			if (_eachFrame != null)
				_eachFrame(frame);
		}
		return _t;
	}

	// Drives vehicles round the loop for one frame, each from where it is, on the centre line: vehicle i at _speeds[i]
	// metres a second (none past the end of the array). One that is gone, or has no rigidbody, stays.
	public static void Drive(Vehicle[] _vehicles, float[] _speeds)
	{
		for (int i = 0; i < _vehicles.Length && i < _speeds.Length; ++i)
		{
			Vehicle vehicle = _vehicles[i];
			if (vehicle == null || vehicle.rigidbody == null)
				continue;
			Place(vehicle, Along(TrackSpline.All[0].ClosestTTo(vehicle.rigidbody.position), _speeds[i]), 0.0f, _speeds[i]);
			TouchTriggers(vehicle);
		}
		Engine.Frame();
	}

	// The race's vehicles, for one frame.
	public static void Drive(RaceManager _raceManager, float[] _speeds)
	{
		Vehicle[] vehicles = new Vehicle[_raceManager.NumRacers];
		for (int i = 0; i < vehicles.Length; ++i)
			vehicles[i] = _raceManager.GetVehicle(i);
		Drive(vehicles, _speeds);
	}

	// The spline t a frame's way further round the loop at _speed metres a second.
	static float Along(float _t, float _speed)
	{
		TrackSpline spline = TrackSpline.All[0];
		return Mathf.Repeat(_t + _speed * Engine.DefaultDeltaTime / spline.DsDtAtT(_t), spline.MaxT);
	}

	// The physics engine's trigger callback: OnTriggerEnter on a trigger collider that a vehicle's trigger capsule has
	// just entered, with that capsule.
	static readonly HashSet<Collider> s_insideTriggers = new HashSet<Collider>();

	static void TouchTriggers(Vehicle _vehicle)
	{
		Transform capsule = _vehicle.transform.FindChild("Trigger");
		if (capsule == null)
			return;
		foreach (Collider trigger in Object.FindObjectsOfType(typeof(Collider)) as Collider[])
		{
			if (!trigger.isTrigger || trigger.transform.root == _vehicle.transform)
				continue;
			bool inside = trigger.bounds.Contains(_vehicle.rigidbody.position);
			if (inside && s_insideTriggers.Add(trigger))
				trigger.gameObject.SendMessage("OnTriggerEnter", capsule.collider, SendMessageOptions.DontRequireReceiver);
			else if (!inside)
				s_insideTriggers.Remove(trigger);
		}
	}

	//=========================================================================
	// The in-race GUI level: the UIController with the pause menu (pause and restart buttons, the options panel) and
	// TimeEx, the race timer (disabled until a TimeTrialManager enables it), the HUD and results pieces and, for the tutorial, RaceTutorial with its
	// grapple indicators, targets and the TutorialTriggers placed along the track.
	static void BuildInRaceGUI(bool _tutorial)
	{
		GameObject uiGO = new GameObject("InRaceGUI");
		uiGO.tag = "UIController";
		uiGO.SetActive(false);
		uiGO.AddComponent<TimeEx>();
		InRacePause pause = uiGO.AddComponent<InRacePause>();
		pause.m_pauseButton = AddChild(uiGO, "PauseButton");
		pause.m_restartButton = AddChild(uiGO, "RestartButton");
		pause.m_optionsPanel = AddChild(uiGO, "OptionsPanel").AddComponent<UIBistateInteractivePanel>();
		pause.m_delayFromPause = 0.5f;
		if (_tutorial)
		{
			RaceTutorial tutorial = uiGO.AddComponent<RaceTutorial>();
			tutorial.m_grappleIndicators = new PackedSprite[] { AddChild(uiGO, "GrappleIndicator").AddComponent<PackedSprite>() };
			tutorial.m_targets = new Transform[2];
			for (int i = 0; i < 2; ++i)
			{
				tutorial.m_targets[i] = AddChild(uiGO, "Target" + i).transform;
				tutorial.m_targets[i].position = PointOnTrack(0.5f + 0.25f * i);
			}
			MakeTutorialTrigger(uiGO, 0.375f, TutorialTrigger.GrappleZone.StartBegin, 0);
			MakeTutorialTrigger(uiGO, 0.625f, TutorialTrigger.GrappleZone.FinishBegin, 0);
			MakeTutorialTrigger(uiGO, 0.75f, TutorialTrigger.GrappleZone.FinishEnd, 1);
		}

		GameObject timerGO = AddChild(uiGO, "PipeGUI_Timer");
		RaceTimer timer = timerGO.AddComponent<RaceTimer>();
		timer.enabled = false;
		timer.m_visuals = AddChild(timerGO, "Visuals");
		timer.m_visuals.AddComponent<MeshRenderer>();
		timer.m_minutes = MakeTimerNumber(timerGO, "Minutes");
		timer.m_tens = MakeTimerNumber(timerGO, "Tens");
		timer.m_seconds = MakeTimerNumber(timerGO, "Seconds");
		timer.m_tenths = MakeTimerNumber(timerGO, "Tenths");
		BuildHudAndResults(uiGO, pause);
		uiGO.SetActive(true);
	}

	// The in-race GUI's HUD and results pieces: the race title, the identifier arrows (InRaceIdentifiers on the
	// UIController, as RaceManager finds it), the race button, the grade and timing plates, the leaderboard (four rows
	// and its panels beside it: the leaderboard hides its own object, Unity 3 style) and the end-race options.
	static void BuildHudAndResults(GameObject _ui, InRacePause _pause)
	{
		PipeGUI_RaceTitle title = AddChild(_ui, "RaceTitle").AddComponent<PipeGUI_RaceTitle>();
		title.m_text = AddChild(title.gameObject, "Text").AddComponent<SpriteText>();
		GameObject identifier = Engine.CreateAsset("Identifier");
		GameObject arrow = AddChild(identifier, "Arrow");
		Animation animation = arrow.AddComponent<Animation>();
		foreach (string clipName in new string[] { "AnimatedArrow", "AnimatedArrowQuick", "AnimatedArrowFadeOut", "AnimatedArrowIdle" })
			animation.AddClip(new AnimationClip(), clipName);
		arrow.AddComponent<MeshFilter>().mesh = new Mesh();
		arrow.AddComponent<AddColourToMesh>();
		arrow.AddComponent<RaceIdentifier>();
		_ui.AddComponent<InRaceIdentifiers>().m_identifierPrefab = identifier;
		PipeGUI_InRaceButton raceButton = AddChild(_ui, "RaceButton").AddComponent<PipeGUI_InRaceButton>();
		raceButton.m_label = AddChild(raceButton.gameObject, "Label").AddComponent<SpriteText>();
		raceButton.m_chargeText = AddChild(raceButton.gameObject, "Charge").AddComponent<SpriteText>();

		PipeGUI_Results_GradePlate grade = AddChild(_ui, "GradePlate").AddComponent<PipeGUI_Results_GradePlate>();
		grade.m_awards = new PackedSprite[3];
		for (int i = 0; i < 3; ++i)
			grade.m_awards[i] = Sprite(grade.gameObject, "Award" + i);
		grade.m_position = Sprite(grade.gameObject, "Position");
		grade.m_defaultGUI = AddChild(grade.gameObject, "Default");
		grade.m_challengesGUI = AddChild(grade.gameObject, "Challenges");
		PipeGUI_Results_TimingPlate timing = AddChild(_ui, "TimingPlate").AddComponent<PipeGUI_Results_TimingPlate>();
		timing.m_totalTimeGUI = Timing(timing.gameObject, "Total");
		timing.m_bestLapTimeGUI = Timing(timing.gameObject, "BestLap");
		timing.m_lapIcon = Sprite(timing.gameObject, "LapIcon");

		PipeGUI_RaceLeaderboard leaderboard = AddChild(_ui, "Leaderboard").AddComponent<PipeGUI_RaceLeaderboard>();
		leaderboard.m_icons = AddChild(_ui, "LeaderboardIcons").AddComponent<UIBistateInteractivePanel>();
		leaderboard.m_eventNumber = AddChild(_ui, "EventNumber").AddComponent<UIBistateInteractivePanel>();
		leaderboard.m_entries = new PipeGUI_NameTimeLapPoints[4];
		for (int i = 0; i < 4; ++i)
		{
			PipeGUI_NameTimeLapPoints row = leaderboard.m_entries[i] = AddChild(_ui, "LeaderboardRow" + i).AddComponent<PipeGUI_NameTimeLapPoints>();
			row.m_playerPlate = Sprite(row.gameObject, "Plate");
			row.m_playerName = AddChild(row.gameObject, "Name").AddComponent<SpriteText>();
			row.m_raceTime = new PipeGUI_NameTimeLapPoints.TextPlate { m_object = AddChild(row.gameObject, "RaceTime") };
			row.m_bestLapTime = new PipeGUI_NameTimeLapPoints.TextPlate { m_object = AddChild(row.gameObject, "BestLap") };
			row.m_points = new PipeGUI_NameTimeLapPoints.TextPlate { m_object = AddChild(row.gameObject, "Points") };
			foreach (GameObject plate in new GameObject[] { row.m_raceTime.m_object, row.m_bestLapTime.m_object, row.m_points.m_object })
			{
				plate.AddComponent<MeshRenderer>();
				plate.AddComponent<SpriteText>();
			}
			row.m_displayName = AddChild(row.gameObject, "NamePanel").AddComponent<UIBistateInteractivePanel>();
			row.m_displayTimes = AddChild(row.gameObject, "TimesPanel").AddComponent<UIBistateInteractivePanel>();
			row.m_displayPoints = AddChild(row.gameObject, "PointsPanel").AddComponent<UIBistateInteractivePanel>();
		}

		PipeGUI_EndRaceOptions options = AddChild(_ui, "EndRaceOptions").AddComponent<PipeGUI_EndRaceOptions>();
		options.m_pause = _pause;
		options.m_panel = AddChild(options.gameObject, "Panel").AddComponent<UIBistateInteractivePanel>();
		options.m_replayPanel = AddChild(options.gameObject, "ReplayPanel").AddComponent<UIBistateInteractivePanel>();
		options.m_replayButton = AddChild(options.m_panel.gameObject, "Replay");
		options.m_showReplayBusy = AddChild(options.m_replayPanel.gameObject, "Busy");
		options.m_showReplayButton = AddChild(options.m_replayPanel.gameObject, "ShowReplay").AddComponent<UIButton>();
	}

	static PackedSprite Sprite(GameObject _parent, string _name)
	{
		GameObject spriteGO = AddChild(_parent, _name);
		spriteGO.AddComponent<MeshRenderer>();
		return spriteGO.AddComponent<PackedSprite>();
	}

	static PipeGUI_Results_TimingPlate.Timing Timing(GameObject _parent, string _name)
	{
		PipeGUI_Results_TimingPlate.Timing timing = new PipeGUI_Results_TimingPlate.Timing();
		timing.m_text = AddChild(_parent, _name).AddComponent<SpriteText>();
		timing.m_improved = AddChild(_parent, _name + "Improved");
		timing.m_improved.AddComponent<MeshRenderer>();
		return timing;
	}

	static PipeGUI_TimerNumber MakeTimerNumber(GameObject _parent, string _name)
	{
		GameObject numberGO = AddChild(_parent, _name);
		PipeGUI_TimerNumber number = numberGO.AddComponent<PipeGUI_TimerNumber>();
		number.m_text = AddChild(numberGO, "Text").AddComponent<SpriteText>();
		return number;
	}

	// A trigger box across the track a fraction of the way round.
	static void MakeTutorialTrigger(GameObject _parent, float _fraction, TutorialTrigger.GrappleZone _zone, int _id)
	{
		GameObject triggerGO = AddChild(_parent, "TutorialTrigger_" + _zone);
		triggerGO.transform.position = PointOnTrack(_fraction);
		BoxCollider box = triggerGO.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(20.0f, 10.0f, 20.0f);
		TutorialTrigger trigger = triggerGO.AddComponent<TutorialTrigger>();
		trigger.m_zone = _zone;
		trigger.m_triggerID = _id;
	}

	//=========================================================================
	// A race camera prefab like the race control's, carrying a TickerboardCreator with the countdown tickerboard: the
	// tickerboard's own animation (events) and transitions, its visuals (a child "Tickerboard" with its animation) and
	// its jet streams.
	public static GameObject MakeCountdownCamera()
	{
		GameObject tickerboardPrefab = Engine.CreateAsset("TickerboardRoot");
		Tickerboard tickerboard = tickerboardPrefab.AddComponent<Tickerboard>();
		tickerboard.m_fastStartTime = 1.5f;
		tickerboard.m_tickerboardMaterial = new Material(Shader.Find("Unlit/Transparent"));
		tickerboard.m_jetstreamMaterial = new Material(Shader.Find("Unlit/Transparent"));
		Animation events = tickerboardPrefab.AddComponent<Animation>();
		AnimationClip eventsClip = new AnimationClip();
		eventsClip.name = "TickerboardEvents";
		events.AddClip(eventsClip, "TickerboardEvents");
		events.clip = eventsClip;
		TransitionPlayer transitions = tickerboardPrefab.AddComponent<TransitionPlayer>();
		transitions.m_transitions = new EZTransition[] { new EZTransition("ToWhite"), new EZTransition("Away") };
		transitions.m_transitions[1].duration = 0.5f;
		GameObject visuals = AddChild(tickerboardPrefab, "Tickerboard");
		Animation visualsAnim = visuals.AddComponent<Animation>();
		AnimationClip visualsClip = new AnimationClip();
		visualsClip.name = "TickerboardAnim";
		visualsAnim.AddClip(visualsClip, "TickerboardAnim");
		visualsAnim.clip = visualsClip;
		tickerboard.m_jetStreams = new GameObject[] { AddChild(tickerboardPrefab, "JetStream") };

		GameObject camera = Engine.CreateAsset("DynamicCamera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<DynamicCamera>();
		camera.AddComponent<TickerboardCreator>().m_tickerboardPrefab = tickerboardPrefab;
		return camera;
	}

	//=========================================================================
	// What Resources serves to a race: the vehicle prefab, its visuals in each style, the lap and position popups.
	public static void RegisterVehicles()
	{
		GameObject vehicle = Engine.CreateAsset("Default");
		vehicle.AddComponent<Rigidbody>();
		vehicle.AddComponent<PhysicsVehicle>();
		Engine.RegisterResource("Prefabs/Vehicles/Default", vehicle);

		Material chassis = new Material(Shader.Find("Diffuse"));
		GameObject particles = Engine.CreateAsset("Particles");
		particles.AddComponent<ParticleEmitter>();
		particles.AddComponent<ParticleSys>();
		foreach (string path in VehicleFactory.c_visualsPrefabPaths)
		{
			GameObject visuals = Engine.CreateAsset(path.Substring(path.LastIndexOf('/') + 1));
			VehicleVisuals vehicleVisuals = visuals.AddComponent<VehicleVisuals>();
			vehicleVisuals.m_launchSteamPrefab = particles;
			vehicleVisuals.m_snowBlastPrefab = particles;
			GameObject chassisGO = AddChild(visuals, "Chassis");
			chassisGO.AddComponent<MeshRenderer>().sharedMaterial = chassis;
			chassisGO.AddComponent<SendVisibilityUpwards>();
			Engine.RegisterResource(path, visuals);
		}

		SimpleAtlas atlas = ScriptableObject.CreateInstance<SimpleAtlas>();
		atlas.m_atlasResolution = 64;
		atlas.m_tileWidth = 16;
		atlas.m_tileHeight = 16;
		atlas.m_tilesX = 4;
		atlas.m_tilesY = 4;
		atlas.m_animations = new SimpleAtlas.Animation[] { new SimpleAtlas.Animation() };
		Engine.RegisterResource("Atlases/SnowSprayAtlas", atlas);

		GameObject skidMixer = Engine.CreateAsset("SkidMixer");
		SkidMixer mixer = skidMixer.AddComponent<SkidMixer>();
		mixer.m_speedVolumeCurve = AnimationCurve.Linear(0.0f, 0.0f, 50.0f, 1.0f);
		mixer.m_speedPitchCurve = AnimationCurve.Linear(0.0f, 0.5f, 50.0f, 1.5f);
		mixer.m_skidCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
		Engine.RegisterResource("Prefabs/Audio/SkidMixer", skidMixer);

		GameObject globalAI = Engine.CreateAsset("GlobalAI");
		globalAI.AddComponent<GlobalAI>();
		Engine.RegisterResource("Prefabs/AI/GlobalAI", globalAI);
		Engine.RegisterResource("AI/AISettings", ScriptableObject.CreateInstance<AISettings>());

		foreach (string popup in new string[] { "LapPopup", "PositionPopup", "GrudgePopup", "TutorialHintPopup" })
		{
			GameObject popupGO = Engine.CreateAsset(popup);
			popupGO.AddComponent<PositionPopup>();
			Engine.RegisterResource("Prefabs/Popups/" + popup, popupGO);
		}
	}

	//=========================================================================
	// TourSelection: the UIController with PipeGUI_TourPlateSelection, its tour list, the tour plate prefab and the
	// instructor that tells why a tour is locked.
	static void BuildTourSelection()
	{
		GameObject uiGO = new GameObject("PipeGUI_TourPlateSelection");
		uiGO.tag = "UIController";
		uiGO.SetActive(false);
		PipeGUI_TourPlateSelection gui = uiGO.AddComponent<PipeGUI_TourPlateSelection>();
		gui.m_tourList = AddChild(uiGO, "TourList");
		gui.m_tourList.AddComponent<UIScrollList>();
		gui.m_listItemPrefab = Engine.CreateAsset("TourPlate");
		gui.m_listItemPrefab.AddComponent<UIListItemContainer>();
		gui.m_listItemPrefab.AddComponent<PipeGUI_TourPlateWidget>();
		gui.m_IAP = MakeInstructorIAP(uiGO);
		gui.m_tourInfo = MakeSpeech(uiGO, "TourInfo");
		uiGO.SetActive(true);
		new GameObject("UIManager").AddComponent<UIManager>();
	}

	// RaceSelection: the UIController with PipeGUI_RaceSelectionUIController, its list of tours, the race plate
	// selection prefab (a plate widget a race) and its instructor.
	static void BuildRaceSelection()
	{
		GameObject uiGO = new GameObject("PipeGUI_RaceSelection");
		uiGO.tag = "UIController";
		uiGO.SetActive(false);
		PipeGUI_RaceSelectionUIController gui = uiGO.AddComponent<PipeGUI_RaceSelectionUIController>();
		gui.m_scrollList = AddChild(uiGO, "TourList").AddComponent<UIScrollList>();
		gui.m_tourName = AddChild(uiGO, "TourName").AddComponent<SpriteText>();

		GameObject platesPrefab = Engine.CreateAsset("RacePlates");
		platesPrefab.AddComponent<UIListItemContainer>();
		PipeGUI_RacePlateSelection plates = platesPrefab.AddComponent<PipeGUI_RacePlateSelection>();
		plates.m_plates = new PipeGUI_TrackPlateWidget[3];
		GameObject stampParticles = Engine.CreateAsset("StampParticles");
		stampParticles.AddComponent<ParticleEmitter>();
		for (int i = 0; i < plates.m_plates.Length; ++i)
		{
			GameObject plateGO = AddChild(platesPrefab, "Plate" + i);
			PipeGUI_StampEffect stamp = plateGO.AddComponent<PipeGUI_StampEffect>();
			stamp.m_transitions = plateGO.AddComponent<TransitionStore>();
			stamp.m_transitions.m_transitions = new EZTransition[] { new EZTransition("AwardFanfare") };
			stamp.m_transitions.m_transitions[0].duration = 0.25f;
			stamp.m_stampEffectPrefab1 = stampParticles;
			stamp.m_stampEffectPrefab2 = stampParticles;
			plates.m_plates[i] = plateGO.AddComponent<PipeGUI_TrackPlateWidget>();
			plates.m_plates[i].m_stampEffect = stamp;
			plates.m_plates[i].m_lock = AddChild(plateGO, "Lock");
			plates.m_plates[i].m_raceType = AddChild(plateGO, "RaceType").AddComponent<PackedSprite>();
		}
		plates.m_instructor = MakeInstructor(platesPrefab);
		plates.m_IAP = MakeInstructorIAP(platesPrefab);
		plates.m_newTourInfo = MakeSpeech(platesPrefab, "NewTourInfo");
		plates.m_raceInfo = MakeSpeech(platesPrefab, "RaceInfo");
		gui.m_listItemPrefab = platesPrefab;
		uiGO.SetActive(true);
		new GameObject("UIManager").AddComponent<UIManager>();
	}

	// FreeplayPlayerSelectionGamepad: the UIController with PipeGUI_FreeplayPlayerSelectionGamepad, a join button for
	// each controller (P1 to P4, controller index 0 to 3) and the AI difficulty button (its own button "AIDifficulty").
	static void BuildPlayerSelection()
	{
		GameObject uiGO = new GameObject("PipeGUI_FreeplayPlayerSelection");
		uiGO.tag = "UIController";
		uiGO.SetActive(false);
		PipeGUI_FreeplayPlayerSelectionGamepad gui = uiGO.AddComponent<PipeGUI_FreeplayPlayerSelectionGamepad>();
		gui.m_nextButton = AddChild(uiGO, "Next").AddComponent<UIButton>();
		GameObject aiGO = AddChild(uiGO, "AIDifficulty");
		gui.m_aiDifficultyButton = aiGO.AddComponent<PipeGUI_AIDifficultyButtonGamepad>();
		gui.m_aiDifficultyButton.m_buttonName = "AIDifficulty";
		gui.m_aiDifficultyButton.m_aiEnabledObjects = AddChild(aiGO, "Enabled");
		gui.m_aiDifficultyButton.m_aiDisabledObjects = AddChild(aiGO, "Disabled");
		gui.m_aiDifficultyButton.m_aiState = AddChild(aiGO, "State").AddComponent<UIStateToggleBtn>();
		gui.m_aiDifficultyButton.m_aiState.states = new TextureAnim[] { new TextureAnim("Easy"), new TextureAnim("Medium"), new TextureAnim("Hard") };
		AddChild(gui.m_aiDifficultyButton.m_aiState.gameObject, "Text").AddComponent<SpriteText>();
		for (int i = 0; i < 4; ++i)
		{
			GameObject buttonGO = AddChild(uiGO, "PipeGUI_PlayerSelectButtonGamepad_P" + (i + 1));
			PipeGUI_PlayerSelectButtonGamepad button = buttonGO.AddComponent<PipeGUI_PlayerSelectButtonGamepad>();
			button.m_controllerIndex = i;
			button.m_overlay = AddChild(buttonGO, "Overlay").AddComponent<UIStateToggleBtn>();
			button.m_colourSprite = AddChild(buttonGO, "Colour").AddComponent<PackedSprite>();
		}
		uiGO.SetActive(true);
	}

	// FreeplayTrackSelection and AsyncMatchSelection: the UIController with PipeGUI_TournamentTrackSelection, its buttons,
	// the track list and the track widget prefab, the lap counts for short, medium and long races, the IAP instructor.
	static void BuildTrackSelection(PipeGUI_TournamentTrackSelection.Mode _mode)
	{
		GameObject uiGO = new GameObject("PipeGUI_TournamentTrackSelection");
		uiGO.tag = "UIController";
		uiGO.SetActive(false);
		PipeGUI_TournamentTrackSelection gui = uiGO.AddComponent<PipeGUI_TournamentTrackSelection>();
		gui.m_mode = _mode;
		gui.m_selectAllButton = AddChild(uiGO, "SelectAll").AddComponent<UIButton>();
		gui.m_selectNoneButton = AddChild(uiGO, "SelectNone").AddComponent<UIButton>();
		gui.m_randomiseButton = AddChild(uiGO, "Randomise").AddComponent<UIButton>();
		gui.m_nextButton = AddChild(uiGO, "Next").AddComponent<UIButton>();
		gui.m_raceLengthButton = AddChild(uiGO, "RaceLength").AddComponent<UIStateToggleBtn>();
		gui.m_raceLengthButton.states = new TextureAnim[] { new TextureAnim("Short"), new TextureAnim("Medium"), new TextureAnim("Long") };
		AddChild(gui.m_raceLengthButton.gameObject, "Text").AddComponent<SpriteText>();
		gui.m_timeOfDayButton = AddChild(uiGO, "TimeOfDay").AddComponent<UIStateToggleBtn>();
		gui.m_timeOfDayButton.states = new TextureAnim[] { new TextureAnim("Random"), new TextureAnim("Day"), new TextureAnim("Night") };
		gui.m_trackDirectionButton = AddChild(uiGO, "TrackDirection").AddComponent<UIStateToggleBtn>();
		gui.m_trackDirectionButton.states = new TextureAnim[] { new TextureAnim("Random"), new TextureAnim("Forward"), new TextureAnim("Reverse") };
		gui.m_trackList = AddChild(uiGO, "TrackList").AddComponent<UIScrollList>();
		gui.m_lapCounts = new int[] { 1, 2, 3 };
		gui.m_instructor = MakeInstructor(uiGO);
		gui.m_instructorIAP = MakeInstructorIAP(uiGO);
		gui.m_listItemPrefab = MakeTrackWidget();
		uiGO.SetActive(true);
	}

	// The track widget prefab of the track selection and the match view: the track plate and its turn-based status.
	static GameObject MakeTrackWidget()
	{
		GameObject widgetPrefab = Engine.CreateAsset("TrackWidget");
		widgetPrefab.AddComponent<UIListItemContainer>();
		PipeGUI_FreeplayTrackWidget widget = widgetPrefab.AddComponent<PipeGUI_FreeplayTrackWidget>();
		widget.m_plate = AddChild(widgetPrefab, "Plate").AddComponent<PackedSprite>();
		widget.m_indexPlate = AddChild(widgetPrefab, "IndexPlate").AddComponent<PackedSprite>();
		widget.m_indexText = AddChild(widget.m_indexPlate.gameObject, "Index").AddComponent<SpriteText>();
		widget.m_reversedSprite = AddChild(widgetPrefab, "Reversed").AddComponent<PackedSprite>();
		widgetPrefab.AddComponent<PipeGUI_AsyncTrackWidget>().m_status = AddChild(widgetPrefab, "Status").AddComponent<SpriteText>();
		return widgetPrefab;
	}

	// AsyncMatchView: the UIController with PipeGUI_AsyncMatchView for the campaign being played (the turn-based campaign
	// that the scene's inspector names), its race list, title and resign/delete button, the disconnection handler and
	// the match's leaderboard (a slider and a name for each colour).
	static void BuildAsyncMatchView()
	{
		GameObject uiGO = new GameObject("PipeGUI_AsyncMatchView");
		uiGO.tag = "UIController";
		uiGO.SetActive(false);
		PipeGUI_AsyncMatchView gui = uiGO.AddComponent<PipeGUI_AsyncMatchView>();
		gui.m_campaign = GameObject.FindGameObjectWithTag("RaceControl").GetComponent<GameManager>().CurrentCampaign;
		gui.m_trackList = AddChild(uiGO, "TrackList").AddComponent<UIScrollList>();
		gui.m_listItemPrefab = MakeTrackWidget();
		gui.m_title = AddChild(uiGO, "Title").AddComponent<SpriteText>();
		gui.m_resignDeleteSprite = AddChild(uiGO, "ResignDelete").AddComponent<PackedSprite>();
		gui.m_resignDeleteSprite.animations = new UVAnimation[] { new UVAnimation("Resign"), new UVAnimation("Delete") };
		uiGO.AddComponent<PipeGUI_AsyncMatchDisconnection>();
		TrackLeaderboard leaderboard = uiGO.AddComponent<TrackLeaderboard>();
		leaderboard.m_sliders = new UISlider[4];
		leaderboard.m_playerNames = new SpriteText[4];
		for (int i = 0; i < 4; ++i)
		{
			leaderboard.m_sliders[i] = AddChild(uiGO, "Slider" + i).AddComponent<UISlider>();
			leaderboard.m_playerNames[i] = AddChild(uiGO, "Name" + i).AddComponent<SpriteText>();
		}
		uiGO.SetActive(true);
	}

	// A turn-based match as the game starts one from the title screen: its TurnBased button finds a match and opens the
	// track selection with the campaign's tour; these races are picked in order, to be driven forwards, and Next sets the
	// match's race sequence and goes on to the match view, which is returned.
	public static PipeGUI_AsyncMatchView StartTurnBasedMatch(TitleScreenGUI _title, params int[] _picks)
	{
		_title.SendMessage("OnTurnBasedFreeplaySelected");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "AsyncMatchSelection", 200));
		Engine.Frames(30);
		PipeGUI_TournamentTrackSelection tracks = Object.FindObjectOfType(typeof(PipeGUI_TournamentTrackSelection)) as PipeGUI_TournamentTrackSelection;
		foreach (int pick in _picks)
			tracks.m_trackList.GetItem(pick).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>().OnSelected();
		tracks.m_trackDirectionButton.SetToggleState(1);
		tracks.SendMessage("OnNextSelected");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "AsyncMatchView", 200));
		Engine.Frames(30);
		return Object.FindObjectOfType(typeof(PipeGUI_AsyncMatchView)) as PipeGUI_AsyncMatchView;
	}

	// The instructor: its sprite, and the talking stance with the moustache's talking transition.
	static PipeGUI_Instructor MakeInstructor(GameObject _parent)
	{
		GameObject instructorGO = AddChild(_parent, "Instructor");
		instructorGO.AddComponent<PackedSprite>().animations = new UVAnimation[] { new UVAnimation("Talking") };
		GameObject moustache = AddChild(AddChild(instructorGO, "Talking"), "Moustache");
		moustache.AddComponent<TransitionPlayer>().m_transitions = new EZTransition[] { new EZTransition("Talking") };
		return instructorGO.AddComponent<PipeGUI_Instructor>();
	}

	static PipeGUI_InstructorSpeech MakeSpeech(GameObject _parent, string _name)
	{
		GameObject speechGO = AddChild(_parent, _name);
		PipeGUI_InstructorSpeech speech = speechGO.AddComponent<PipeGUI_InstructorSpeech>();
		speech.m_text = AddChild(speechGO, "Text").AddComponent<SpriteText>();
		speech.m_closePrompt = AddChild(speechGO, "ClosePrompt").AddComponent<SpriteText>();
		return speech;
	}

	static PipeGUI_InstructorIAP MakeInstructorIAP(GameObject _parent)
	{
		PipeGUI_InstructorSpeech speech = MakeSpeech(_parent, "LockedIAP");
		PipeGUI_InstructorIAP iap = speech.gameObject.AddComponent<PipeGUI_InstructorIAP>();
		iap.m_purchaseButton = AddChild(speech.gameObject, "Purchase").AddComponent<UIButton>();
		iap.m_productInfo = new ProductInfo[2];
		for (int i = 0; i < iap.m_productInfo.Length; ++i)
		{
			iap.m_productInfo[i] = ScriptableObject.CreateInstance<ProductInfo>();
			iap.m_productInfo[i].m_storeKitID = "product" + i;
		}
		return iap;
	}

	// A child is made under its parent at once, so that a child of a prefab asset is an asset too.
	public static GameObject AddChild(GameObject _parent, string _name)
	{
		GameObject child = new GameObject(_name);
		child.transform.parent = _parent.transform;
		return child;
	}
}
