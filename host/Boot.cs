// The engine's part of starting the game: the first scene's objects, the prefab assets they name and the levels that the
// boot path loads, as the game's code implies them (there are no scene files). Program.cs and the boot test run this.
using UnityEngine;

public static class Boot
{
	public const string c_blankScene = "BlankScene";
	public const string c_titleScreen = "TitleScreen";

	static RaceCampaign s_singlePlayerCampaign;
	static RaceCampaign s_bonusCampaign;
	static RaceCampaign s_freePlayCampaign;
	static RaceCampaign s_turnBasedCampaign;
	static GameObject s_raceControlPrefab;

	//=========================================================================
	// The campaigns (RaceCampaign assets), the race control prefab, the levels, then the first scene:
	// __SaveManager (writes a save file a campaign) and MoviePlayer (instantiates the race control, boots to the title).
	public static void Start()
	{
		s_singlePlayerCampaign = MakeCampaign("SinglePlayer", RaceCampaign.Type.SinglePlayer, MakeTour("Tour1", 0, 1, 1, "Race1", "Race2"));
		s_bonusCampaign = MakeCampaign("SinglePlayerBonus", RaceCampaign.Type.SinglePlayer, MakeTour("BonusTour1", 0, 1, 1, "BonusRace1"));
		s_freePlayCampaign = MakeCampaign("FreePlay", RaceCampaign.Type.Multiplayer, MakeTour("FreePlayTour", 0, 1, 1, "Race1", "Race2"));
		s_turnBasedCampaign = MakeCampaign("TurnBased", RaceCampaign.Type.TurnBased, MakeTour("TurnBasedTour", 0, 1, 1, "Race1", "Race2"));

		s_raceControlPrefab = MakeRaceControlPrefab();

		Engine.RegisterLevel(c_blankScene, BuildBlankScene);
		Engine.RegisterLevel(c_titleScreen, BuildTitleScreen);

		GameObject saveManagerGO = new GameObject("__SaveManager");
		saveManagerGO.SetActive(false);
		SaveManager saveManager = saveManagerGO.AddComponent<SaveManager>();
		saveManager.m_campaigns = new RaceCampaign[] { s_singlePlayerCampaign, s_bonusCampaign, s_freePlayCampaign, s_turnBasedCampaign };
		saveManagerGO.SetActive(true);

		GameObject moviePlayerGO = new GameObject("MoviePlayer");
		moviePlayerGO.SetActive(false);
		MoviePlayer moviePlayer = moviePlayerGO.AddComponent<MoviePlayer>();
		moviePlayer.m_raceControlPrefab = s_raceControlPrefab;
		moviePlayerGO.SetActive(true);
	}

	//=========================================================================
	// The title screen is up: TitleScreen is the loaded level, its TitleScreenGUI has run Start (the turns-available
	// icon hidden or destroyed) and the load screen has faded away (its input disabler is off again).
	public static bool IsTitleScreenUp()
	{
		if (Application.loadedLevelName != c_titleScreen)
			return false;
		TitleScreenGUI gui = Object.FindObjectOfType(typeof(TitleScreenGUI)) as TitleScreenGUI;
		if (gui == null || (gui.m_turnsAvailable != null && gui.m_turnsAvailable.activeSelf))
			return false;
		GameObject persistentGUI = GameObject.Find("PersistentGUI");
		if (persistentGUI == null)
			return false;
		LoadscreenManager loadScreen = persistentGUI.GetComponent<PersistentGUI>().m_loadscreen;
		return !loadScreen.m_inputDisabler.activeSelf;
	}

	//=========================================================================
	static RaceCampaign MakeCampaign(string _name, RaceCampaign.Type _type, params RaceTour[] _tours)
	{
		RaceCampaign campaign = ScriptableObject.CreateInstance<RaceCampaign>();
		campaign.name = _name;
		campaign.m_displayName = _name;
		campaign.m_type = _type;
		campaign.m_eventUnlockType = RaceCampaign.EventUnlockType.None;
		campaign.m_tours = _tours;
		campaign.m_maxUnlockPointsInDemo = 0;
		return campaign;
	}

	static RaceTour MakeTour(string _name, int _pointsToUnlock, int _major, int _minor, params string[] _races)
	{
		RaceTour tour = ScriptableObject.CreateInstance<RaceTour>();
		tour.name = _name;
		tour.m_pointsToUnlock = _pointsToUnlock;
		tour.m_major = _major;
		tour.m_minor = _minor;
		tour.m_type = RaceTour.Type.Standard;
		tour.m_races = new RaceEvent[_races.Length];
		for (int ii = 0; ii < _races.Length; ++ii)
		{
			RaceLayout layout = ScriptableObject.CreateInstance<RaceLayout>();
			layout.name = _races[ii] + "Layout";
			layout.m_scenes = new string[] { _races[ii] + "_Blockout" };

			RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
			race.name = _races[ii];
			race.m_layout = layout;
			race.m_extraScenes = new string[0];
			race.m_raceControlPrefabs = new GameObject[0];
			race.m_bonusObjectives = new BonusObjective[0];
			race.m_numLaps = 3;
			race.m_numRacers = 4;
			race.m_objective = RaceEvent.ObjectiveType.RacePosition;
			race.m_times = new float[] { 60.0f, 70.0f, 80.0f };
			tour.m_races[ii] = race;
		}
		return tour;
	}

	//=========================================================================
	// The race control prefab, tagged "RaceControl": it persists between scenes and carries the game's managers.
	// GameManager instantiates its load screen (PersistentGUI with the load screen and busy icon under it) and music player.
	// GameObserver counts plays; the review prompt watches the races; the store (Google Play, as IAPHandler names it)
	// answers unpaid, its products sent to IAPHandler's handlers.
	static GameObject MakeRaceControlPrefab()
	{
		GameObject prefab = Engine.CreateAsset("RaceControl");
		prefab.tag = "RaceControl";
		prefab.AddComponent<PersistBetweenScenes>();
		prefab.AddComponent<SocialManager>();
		RaceManager raceManager = prefab.AddComponent<RaceManager>();
		raceManager.m_touchInputManager = prefab.AddComponent<TouchInputManager>();
		raceManager.DynamicCamera = MakeDynamicCameraPrefab();
		prefab.AddComponent<TurnBasedMatchManager>();
		GameManager gameManager = prefab.AddComponent<GameManager>();
		gameManager.m_loadScreenPrefab = MakeLoadScreenPrefab();
		gameManager.m_musicPlayerPrefab = MakeMusicPlayerPrefab();
		gameManager.m_menuPlaylist = MakePlaylist("MenuPlaylist", "MenuTheme");
		gameManager.m_loadScreenFadeTime = 0.5f;
		gameManager.m_blankScreenFadeTime = 0.25f;
		prefab.AddComponent<GameObserver>();
		prefab.AddComponent<RateAppPrompt>().m_reviewContext = "Race";
		RateAppRacePrompt racePrompt = prefab.AddComponent<RateAppRacePrompt>();
		racePrompt.m_minTimeBetweenPrompts = 600.0f;
		racePrompt.m_maxTimeBetweenPrompts = 1800.0f;
		racePrompt.m_minEarnedBolts = 9;
		racePrompt.m_dialogDelayTime = 1.0f;
		prefab.AddComponent<InAppPurchaseManager_GooglePlay>().m_products = new ProductInfo[]
		{
			MakeProduct("AccessAllAreas", "RevokeAccessAllAreas"), MakeProduct("UnlockFullVersion", "RevokeUnlockFullVersion"),
			MakeProduct("UnlockVehicleE", "RevokeVehicleE"), MakeProduct("UnlockVehicleF", "RevokeVehicleF"),
			MakeProduct("UnlockVehicleG", "RevokeVehicleG"), MakeProduct("UnlockVehicleH", "RevokeVehicleH"),
			MakeProduct("UnlockPickupsStrategyGuide", ""), MakeProduct("UnlockTimeTrialStrategyGuide", ""),
		};
		prefab.AddComponent<IAPHandler>().m_singlePlayerCampaigns = new RaceCampaign[] { s_singlePlayerCampaign, s_bonusCampaign };
		return prefab;
	}

	// A store product, its id named after the IAPHandler method that a purchase calls.
	static ProductInfo MakeProduct(string _handlerMethod, string _revokeMethod)
	{
		ProductInfo product = ScriptableObject.CreateInstance<ProductInfo>();
		product.name = _handlerMethod;
		product.m_storeKitID = _handlerMethod;
		product.m_handlerMethod = _handlerMethod;
		product.m_revokeMethod = _revokeMethod;
		return product;
	}

	// The race's camera, which takes the place of the track's main camera.
	static GameObject MakeDynamicCameraPrefab()
	{
		GameObject prefab = Engine.CreateAsset("DynamicCamera");
		prefab.tag = "MainCamera";
		prefab.AddComponent<Camera>();
		prefab.AddComponent<DynamicCamera>();
		return prefab;
	}

	static GameObject MakeLoadScreenPrefab()
	{
		GameObject prefab = Engine.CreateAsset("PersistentGUI");
		prefab.AddComponent<PersistBetweenScenes>();
		PersistentGUI persistentGUI = prefab.AddComponent<PersistentGUI>();

		GameObject busyIconGO = AddChild(prefab, "BusyIcon");
		busyIconGO.AddComponent<MeshRenderer>().sharedMaterial = MakeMaterial("BusyIcon");
		BusyIcon busyIcon = busyIconGO.AddComponent<BusyIcon>();
		busyIcon.m_colour = Color.white;

		GameObject loadScreenGO = AddChild(prefab, "Loadscreen");
		LoadscreenManager loadScreen = loadScreenGO.AddComponent<LoadscreenManager>();
		loadScreen.m_fadeColour = Color.black;
		loadScreen.m_solidColour = MakeMaterial("SolidColour");
		loadScreen.m_loadingScreen = MakeMaterial("LoadingScreen");
		loadScreen.m_backgroundRenderer = AddChild(loadScreenGO, "Background").AddComponent<MeshRenderer>();
		loadScreen.m_backgroundRenderer.sharedMaterial = loadScreen.m_solidColour;
		loadScreen.m_foregroundRenderer = AddChild(loadScreenGO, "Foreground").AddComponent<MeshRenderer>();
		loadScreen.m_foregroundRenderer.sharedMaterial = loadScreen.m_loadingScreen;
		loadScreen.m_inputDisabler = AddChild(loadScreenGO, "InputDisabler");
		loadScreen.m_busyIcon = busyIcon;

		persistentGUI.m_busyIcon = busyIcon;
		persistentGUI.m_loadscreen = loadScreen;
		return prefab;
	}

	static GameObject MakeMusicPlayerPrefab()
	{
		GameObject prefab = Engine.CreateAsset("MusicPlayer");
		prefab.AddComponent<PersistBetweenScenes>();
		prefab.AddComponent<MusicPlayer>().m_volumeScale = 1.0f;
		return prefab;
	}

	static Material MakeMaterial(string _name)
	{
		Material material = new Material(Shader.Find("Unlit/Transparent"));
		material.name = _name;
		return material;
	}

	static Playlist MakePlaylist(string _name, string _track)
	{
		MusicTrack track = ScriptableObject.CreateInstance<MusicTrack>();
		track.name = _track;
		track.m_clips = new AudioClip[] { AudioClip.Create(_track, 44100 * 120, 2, 44100, false, true) };
		Playlist playlist = ScriptableObject.CreateInstance<Playlist>();
		playlist.name = _name;
		playlist.m_tracks = new MusicTrack[] { track };
		return playlist;
	}

	//=========================================================================
	// BlankScene: an empty scene between two screens.
	static void BuildBlankScene()
	{
	}

	// TitleScreen: TitleScreenGUI with the campaigns, the single player and freeplay panels (the latter holding the
	// TurnBased button) and the turns-available icon with its number.
	static void BuildTitleScreen()
	{
		GameObject guiGO = new GameObject("TitleScreenGUI");
		guiGO.SetActive(false);
		TitleScreenGUI gui = guiGO.AddComponent<TitleScreenGUI>();
		gui.m_raceControlPrefab = s_raceControlPrefab;
		gui.m_singlePlayerCampaign = s_singlePlayerCampaign;
		gui.m_singlePlayerBonusCampaign = s_bonusCampaign;
		gui.m_freePlayCampaign = s_freePlayCampaign;
		gui.m_turnBasedCampaign = s_turnBasedCampaign;

		gui.m_singlePlayerPanel = AddChild(guiGO, "SinglePlayerPanel").AddComponent<UIBistateInteractivePanel>();
		AddChild(gui.m_singlePlayerPanel.gameObject, "Standard");
		AddChild(gui.m_singlePlayerPanel.gameObject, "Bonus");
		gui.m_freeplayPanel = AddChild(guiGO, "FreeplayPanel").AddComponent<UIBistateInteractivePanel>();
		AddChild(gui.m_freeplayPanel.gameObject, "Local");
		AddChild(gui.m_freeplayPanel.gameObject, "TurnBased");

		gui.m_turnsAvailable = AddChild(guiGO, "TurnsAvailable");
		gui.m_turnsAvailableText = AddChild(gui.m_turnsAvailable, "Count").AddComponent<SpriteText>();
		guiGO.SetActive(true);
	}

	// A child is made under its parent at once, so that a child of a prefab asset is an asset too.
	static GameObject AddChild(GameObject _parent, string _name)
	{
		GameObject child = new GameObject(_name);
		child.transform.parent = _parent.transform;
		return child;
	}
}
