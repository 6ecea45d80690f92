using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Menus, gamepad and touch input, HUD and results screens, driven through the EZ GUI stand-in; the scenes and
// prefabs they need are made here, a button press is the call the EZ control makes. The touch freeplay screen, the in-race HUD, the results screens, the instructor dialogs and the vehicle picker are in HudTests.
public abstract class MenuTestBase : GameTest
{
	//=== helpers

	protected static T Make<T>(string _name, Transform _parent = null) where T : Component
	{
		GameObject go = new GameObject(_name);
		if (_parent != null)
			go.transform.parent = _parent;
		return go.AddComponent<T>();
	}

	protected static void Tap(IUIObject _control)
	{
		_control.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
	}

	protected static T Control<T>(string _name, MonoBehaviour _script, string _method, Transform _parent = null) where T : AutoSpriteControlBase
	{
		T control = Make<T>(_name, _parent);
		typeof(T).GetField("scriptWithMethodToInvoke").SetValue(control, _script);
		typeof(T).GetField("methodToInvoke").SetValue(control, _method);
		return control;
	}

	protected static UIStateToggleBtn Toggle(string _name, MonoBehaviour _script, string _method, int _states, Transform _parent = null)
	{
		UIStateToggleBtn toggle = Control<UIStateToggleBtn>(_name, _script, _method, _parent);
		toggle.states = Enumerable.Range(0, _states).Select(i => new TextureAnim("State" + i)).ToArray();
		return toggle;
	}

	// The first scene's RaceControl (tagged, kept across levels) with its GameManager and the load screen prefab it
	// instantiates, kept across levels: the screen (LoadscreenManager, its renderers and input blocker) and the busy icon.
	protected static GameManager MakeRaceControl()
	{
		GameObject loadScreen = Engine.CreateAsset("LoadScreen");
		loadScreen.AddComponent<PersistBetweenScenes>();
		PersistentGUI persistentGUI = loadScreen.AddComponent<PersistentGUI>();
		GameObject screen = AssetChild<Transform>("Screen", loadScreen).gameObject;
		LoadscreenManager loadscreenManager = screen.AddComponent<LoadscreenManager>();
		loadscreenManager.m_backgroundRenderer = AssetChild<MeshRenderer>("Background", screen);
		loadscreenManager.m_foregroundRenderer = AssetChild<MeshRenderer>("Foreground", screen);
		loadscreenManager.m_inputDisabler = AssetChild<Transform>("InputDisabler", screen).gameObject;
		loadscreenManager.m_busyIcon = AssetChild<BusyIcon>("BusyIcon", loadScreen);
		loadscreenManager.m_busyIcon.gameObject.AddComponent<MeshRenderer>();
		loadscreenManager.m_busyIcon.m_colour = Color.white;
		persistentGUI.m_loadscreen = loadscreenManager;
		persistentGUI.m_busyIcon = loadscreenManager.m_busyIcon;
		foreach (MeshRenderer renderer in loadScreen.GetComponentsInChildren<MeshRenderer>(true))
			renderer.sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));

		GameObject raceControl = new GameObject("RaceControl");
		raceControl.tag = "RaceControl";
		raceControl.SetActive(false);
		raceControl.AddComponent<PersistBetweenScenes>();
		raceControl.AddComponent<SocialManager>();
		GameManager gameManager = raceControl.AddComponent<GameManager>();
		gameManager.m_loadScreenPrefab = loadScreen;
		gameManager.m_blankScreenFadeTime = 0.1f;
		gameManager.m_fadeOutDelay = 0f;
		raceControl.SetActive(true);
		return gameManager;
	}

	// A stamp effect as the inspector fills it: its award fanfare transition and its two particle prefabs.
	protected static PipeGUI_StampEffect StampEffect(PipeGUI_StampEffect _stamp, float _duration)
	{
		_stamp.m_transitions = _stamp.gameObject.AddComponent<TransitionStore>();
		_stamp.m_transitions.m_transitions = new EZTransition[] { new EZTransition("AwardFanfare") { duration = _duration } };
		_stamp.m_stampEffectPrefab1 = Engine.CreateAsset("Dust");
		_stamp.m_stampEffectPrefab1.AddComponent<ParticleEmitter>();
		_stamp.m_stampEffectPrefab2 = Engine.CreateAsset("Sparks");
		_stamp.m_stampEffectPrefab2.AddComponent<ParticleEmitter>();
		return _stamp;
	}

	protected static T AssetChild<T>(string _name, GameObject _parent) where T : Component
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent.transform;
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// A speech bubble (hidden at Start) with its text, its close prompt and the tap-to-close button.
	protected static PipeGUI_InstructorSpeech Speech(string _name, Transform _parent, GameObject _speechObject = null)
	{
		GameObject go = _speechObject ?? new GameObject(_name);
		go.transform.parent = _parent;
		PipeGUI_InstructorSpeech speech = go.GetComponent<PipeGUI_InstructorSpeech>() ?? go.AddComponent<PipeGUI_InstructorSpeech>();
		speech.m_text = Make<SpriteText>("Text", go.transform);
		speech.m_closePrompt = Make<SpriteText>("ClosePrompt", go.transform);
		Control<UIButton>("CloseButton", speech, "OnClicked", go.transform);
		return speech;
	}

	protected static void Close(PipeGUI_InstructorSpeech _speech)
	{
		Tap(_speech.transform.Find("CloseButton").GetComponent<UIButton>());
		Engine.Frames(10);
	}

	protected static RaceEvent Race(string _track, RaceEvent.ObjectiveType _objective)
	{
		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.name = _track + "_Event";
		race.m_layout = ScriptableObject.CreateInstance<RaceLayout>();
		race.m_layout.m_scenes = new string[] { _track };
		race.m_objective = _objective;
		race.m_numLaps = 3;
		race.m_times = new float[] { 60f, 70f, 80f };
		return race;
	}

	// A single player campaign, its tours unlocking at the points given, two races a tour.
	protected static RaceCampaign Campaign(params int[] _pointsToUnlock)
	{
		RaceCampaign campaign = ScriptableObject.CreateInstance<RaceCampaign>();
		campaign.name = "Campaign";
		campaign.m_maxUnlockPointsInDemo = 1000;
		campaign.m_tours = new RaceTour[_pointsToUnlock.Length];
		for (int i = 0; i < _pointsToUnlock.Length; ++i)
		{
			RaceTour tour = campaign.m_tours[i] = ScriptableObject.CreateInstance<RaceTour>();
			tour.name = "Tour" + (char)('A' + i);
			tour.m_major = 1;
			tour.m_minor = i + 1;
			tour.m_pointsToUnlock = _pointsToUnlock[i];
			tour.m_races = new RaceEvent[] { Race("Track" + i + "a", RaceEvent.ObjectiveType.RacePosition), Race("Track" + i + "b", RaceEvent.ObjectiveType.TimeTrial) };
		}
		return campaign;
	}

	protected static SaveManager MakeSaveManager(params RaceCampaign[] _campaigns)
	{
		GameObject go = new GameObject("SaveManager");
		go.SetActive(false);
		SaveManager saveManager = go.AddComponent<SaveManager>();
		saveManager.m_campaigns = _campaigns;
		go.SetActive(true);
		return saveManager;
	}

	protected static void Press(string _button)
	{
		Input.SetButton(_button, true);
		Engine.Frame();
		Input.SetButton(_button, false);
		Engine.Frame();
	}

	protected static void Touch(params Vector2[] _positions)
	{
		Input.SetTouches(_positions.Select((p, i) => new Touch(i, p, TouchPhase.Stationary)).ToArray());
		Engine.Frame();
	}

	protected static void Languages()
	{
		Engine.RegisterResource("Languages/EN", new TextAsset("ID_Lap=Lap {0} of {1}\nID_On=Music on\nID_Off=Music off\n"));
		Engine.RegisterResource("Languages/FR", new TextAsset("ID_Lap=Tour {0} sur {1}\nID_On=Musique\n"));
	}

	protected static LocString Loc(string _id, int _numArgs = 0)
	{
		LocString loc = new LocString();
		loc.ID = _id;
		loc.NumArgs = _numArgs;
		return loc;
	}

	protected static GameObject UIController()
	{
		GameObject ui = new GameObject("UIController");
		ui.tag = "UIController";
		ui.SetActive(false);
		return ui;
	}

	protected static T PlateButtons<T>(GameObject _plate) where T : PipeGUI_PlateWidget
	{
		T widget = _plate.AddComponent<T>();
		widget.m_lock = AssetChild<Transform>("Lock", _plate).gameObject;
		widget.m_button = AssetChild<UIButton>("Button", _plate);
		widget.m_button.scriptWithMethodToInvoke = widget;
		widget.m_button.methodToInvoke = "OnSelected";
		widget.m_informationButton = AssetChild<UIButton>("Info", _plate);
		widget.m_informationButton.scriptWithMethodToInvoke = widget;
		widget.m_informationButton.methodToInvoke = "OnInformationSelected";
		widget.m_plate = AssetChild<PackedSprite>("Plate", _plate);
		widget.m_plate.animations = new UVAnimation[] { new UVAnimation("Plate1"), new UVAnimation("Track0a"), new UVAnimation("Track0b") };
		widget.m_awards = new PackedSprite[] { AssetChild<PackedSprite>("Bronze", _plate), AssetChild<PackedSprite>("Silver", _plate), AssetChild<PackedSprite>("Gold", _plate) };
		return widget;
	}

	// The instructor model: its base sprite, the talking stance and the moustache's talking transition.
	protected static PipeGUI_Instructor Instructor(Transform _parent)
	{
		GameObject go = new GameObject("Instructor");
		go.transform.parent = _parent;
		go.AddComponent<PackedSprite>().animations = new UVAnimation[] { new UVAnimation("Idle"), new UVAnimation("Talking") };
		GameObject talking = new GameObject("Talking");
		talking.transform.parent = go.transform;
		GameObject moustache = new GameObject("Moustache");
		moustache.transform.parent = talking.transform;
		moustache.AddComponent<TransitionPlayer>().m_transitions = new EZTransition[] { new EZTransition("Talking") };
		return go.AddComponent<PipeGUI_Instructor>();
	}

	protected static PipeGUI_InstructorIAP IAP(Transform _parent)
	{
		GameObject go = new GameObject("IAP");
		go.SetActive(false);
		PipeGUI_InstructorIAP iap = go.AddComponent<PipeGUI_InstructorIAP>();
		iap.m_productInfo = new ProductInfo[2];
		iap.m_purchaseButton = Control<UIButton>("Purchase", iap, "OnIAPPurchased", go.transform);
		Speech("IAP", _parent, go).m_optionalButton = iap.m_purchaseButton;
		go.SetActive(true);
		return iap;
	}

	// The TourSelection level: its UIController lists the tours on plates made from the tour plate prefab.
	protected static void RegisterTourSelection(Action<PipeGUI_TourPlateSelection> _built)
	{
		GameObject tourPlate = Engine.CreateAsset("TourPlate");
		tourPlate.AddComponent<UIListItemContainer>();
		PipeGUI_TourPlateWidget tourWidget = PlateButtons<PipeGUI_TourPlateWidget>(tourPlate);
		tourWidget.m_label = AssetChild<SpriteText>("Label", tourPlate);
		tourWidget.m_unlockPoints = AssetChild<SpriteText>("UnlockPoints", tourPlate);
		tourWidget.m_identifier = AssetChild<PackedSprite>("Identifier", tourPlate);
		tourWidget.m_identifier.animations = new UVAnimation[] { new UVAnimation("1_1") };		// no "1_2": that plate keeps its sprite
		PipeGUI_StampEffect stamp = StampEffect(AssetChild<PipeGUI_StampEffect>("Stamp", tourPlate), 0.5f);
		stamp.m_stampParticleTime1 = 0.1f;
		stamp.m_stampParticleTime2 = 0.2f;
		tourWidget.m_stampEffect = stamp;
		Engine.RegisterLevel("TourSelection", () =>
		{
			GameObject ui = UIController();
			PipeGUI_TourPlateSelection tours = ui.AddComponent<PipeGUI_TourPlateSelection>();
			tours.m_tourList = Make<UIScrollList>("TourList", ui.transform).gameObject;
			tours.m_listItemPrefab = tourPlate;
			tours.m_tourInfo = Speech("TourInfo", ui.transform);
			tours.m_IAP = IAP(ui.transform);
			ui.SetActive(true);
			_built(tours);
		});
	}
}

public class MenuTests : MenuTestBase
{
	//=== gamepad navigation

	[Fact]
	public void GamepadMovesFocusPressesTargetsAndHotkeysByLayer()
	{
		Make<UIManager>("UIManager");
		AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
		AudioClip clip = AudioClip.Create("tick", 100, 1, 100, false, false);
		bank.m_clips = new AudioBank.Clip[] { new AudioBank.Clip { m_clip = clip, m_volumeScale = 1f } };
		UIGamepadManager manager = Make<UIGamepadManager>("GamepadManager");
		manager.gameObject.AddComponent<PipeGUI_GamepadTargetAudio>().m_targetMovedAudio = bank;

		GameObject iconPrefab = Engine.CreateAsset("Icon");
		iconPrefab.AddComponent<PackedSprite>().animations = new UVAnimation[] { new UVAnimation("A"), new UVAnimation("X") };
		Make<UIGamepadIconManager>("Icons").m_iconPrefabGamestick = iconPrefab;

		UIStateToggleBtn[] buttons = new UIStateToggleBtn[3];
		UIGamepadTargetSimple[] targets = new UIGamepadTargetSimple[3];
		for (int i = 0; i < 3; ++i)
		{
			GameObject go = new GameObject("Button" + i);
			go.SetActive(false);
			buttons[i] = go.AddComponent<UIStateToggleBtn>();
			targets[i] = go.AddComponent<UIGamepadTargetSimple>();
		}
		targets[0].m_validStart = true;
		targets[0].m_right = targets[1].gameObject;
		targets[1].m_left = targets[0].gameObject;
		targets[1].m_right = targets[2].gameObject;
		UISlider slider = Make<UISlider>("Slider");
		UIGamepadHotkeySlider sliderKey = Make<UIGamepadHotkeySlider>("SliderKey");
		sliderKey.m_hotkeyName = "Shoulder";
		sliderKey.m_slider = slider;
		sliderKey.m_increment = 0.25f;
		targets[1].m_hotkeys = new UIGamepadHotkey[] { sliderKey };
		UIGamepadIconPlacer placer = Make<UIGamepadIconPlacer>("Placer", buttons[1].transform);
		placer.m_iconName = "X";
		placer.m_target = targets[1];
		foreach (UIStateToggleBtn b in buttons)
			b.gameObject.SetActive(true);

		Engine.Frame(1f);
		Assert.InRange(buttons[0].transform.localScale.x, 1.07f, 1.13f);
		GameObject icon = placer.transform.GetChild(0).gameObject;
		Assert.Equal(1, icon.GetComponent<PackedSprite>().defaultAnim);
		Assert.False(icon.activeSelf);

		Input.SetAxis("Horizontal", 1f);
		Engine.Frames(2);
		Input.SetAxis("Horizontal", 0f);
		Assert.Equal(1f, buttons[0].transform.localScale.x, 2);
		Assert.True(icon.activeSelf);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>(), s => s.clip == clip);

		Press("Confirm");
		Assert.Equal(1, buttons[1].StateNum);
		Assert.Equal(0, buttons[0].StateNum);
		Press("Shoulder");
		Assert.Equal(0.25f, slider.Value);

		// a back hotkey on layer 1 takes the input from the targets
		UIGamepadHotkey back = Make<UIGamepadHotkey>("Back");
		back.m_hotkeyName = "Cancel";
		back.m_hotkeyLayer = 1;
		back.m_target = buttons[2].gameObject;
		Engine.Frame();
		Press("Confirm");
		Press("Cancel");
		Assert.Equal(1, UIGamepadManager.ActiveLayer);
		Assert.Equal(1, buttons[1].StateNum);
		Assert.Equal(1, buttons[2].StateNum);
	}

	[Fact]
	public void GamepadPanelForwardsToScrollListItemsAndLetsGoWhenHidden()
	{
		Make<UIManager>("UIManager");
		Make<UIGamepadManager>("GamepadManager");
		GameObject itemPrefab = Engine.CreateAsset("Item");
		itemPrefab.AddComponent<UIListItemContainer>();
		GameObject itemButton = new GameObject("ItemButton");
		itemButton.transform.parent = itemPrefab.transform;
		itemButton.AddComponent<UIStateToggleBtn>();
		itemButton.AddComponent<UIGamepadTargetSimple>();
		itemPrefab.AddComponent<UIGamepadTargetScrollItem>().m_focus = itemButton;
		UIStateToggleBtn below = Make<UIStateToggleBtn>("Below");
		below.gameObject.AddComponent<UIGamepadTargetSimple>();

		GameObject panelObject = new GameObject("Panel");
		panelObject.SetActive(false);
		UIBistateInteractivePanel panel = panelObject.AddComponent<UIBistateInteractivePanel>();
		UIScrollList list = Make<UIScrollList>("List", panelObject.transform);
		list.gameObject.AddComponent<UIGamepadTargetScrollList>().m_down = below.gameObject;
		UIGamepadTargetPanel panelTarget = panelObject.AddComponent<UIGamepadTargetPanel>();
		panelTarget.m_focus = list.gameObject;
		panelTarget.m_validStart = true;
		panelObject.SetActive(true);
		below.GetComponent<UIGamepadTargetSimple>().m_up = list.gameObject;
		for (int i = 0; i < 3; ++i)
			list.CreateItem(itemPrefab);
		Engine.Frame(1f);
		Assert.Null(list.SnappedItem);		// a hidden panel is no start

		panel.BringIn();
		Engine.Frame(1f);
		Assert.Same(list.GetItem(0), list.SnappedItem);
		Input.SetAxis("Horizontal", -1f);
		Engine.Frame(1f);
		Assert.Same(list.GetItem(0), list.SnappedItem);		// clamped at the first item
		Input.SetAxis("Horizontal", 1f);
		Engine.Frame(1f);
		Input.SetAxis("Horizontal", 0f);
		Press("Confirm");
		Assert.Same(list.GetItem(1), list.SnappedItem);
		Assert.Equal(new int[] { 0, 1, 0 }, Enumerable.Range(0, 3).Select(i => list.GetItem(i).gameObject.GetComponentInChildren<UIStateToggleBtn>().StateNum));

		Input.SetAxis("Vertical", -1f);
		Engine.Frame(1f);
		Input.SetAxis("Vertical", 0f);
		Press("Confirm");
		Assert.Equal(1, below.StateNum);
		Assert.Equal(1f, list.GetItem(1).transform.GetChild(0).localScale.x);

		// an item whose confirm dismisses (and deactivates) its panel: the focus is let go during the press
		panel.deactivateAllOnDismiss = true;
		UIStateToggleBtn item = list.GetItem(1).gameObject.GetComponentInChildren<UIStateToggleBtn>();
		item.scriptWithMethodToInvoke = panel;
		item.methodToInvoke = "Dismiss";
		Input.SetAxis("Vertical", 1f);
		Engine.Frame(1f);
		Input.SetAxis("Vertical", 0f);
		Press("Confirm");
		Assert.False(panelObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	//=== touch input

	[Fact]
	public void TouchRegionsSplitTheScreenForTwoHumansAndHonourTheCutout()
	{
		GameObject raceControl = new GameObject("RaceControl");
		TouchInputManager touch = Make<TouchInputManager>("TouchInput", raceControl.transform);
		raceControl.BroadcastMessage("Event_ConfigureForHumanPlayers", 0x3, SendMessageOptions.DontRequireReceiver);
		Assert.Equal(2, touch.NumHumans);
		Assert.Equal(TouchInputManager.CornerMask.BottomLeft | TouchInputManager.CornerMask.TopLeft, touch.GetCornerMask(0));
		TouchRegion left = touch.GetTouchRegion(0), right = touch.GetTouchRegion(1);

		Touch(new Vector2(100f, 600f));
		Assert.True(left.GetTouchDown());
		Assert.False(right.GetTouchDown());
		Touch(new Vector2(100f, 600f), new Vector2(1200f, 100f));
		Assert.False(left.GetTouchDown());
		Assert.True(right.GetTouchDown());
		Touch(new Vector2(640f, 300f));
		Assert.True(left.GetTouchUp());
		Assert.True(right.GetTouchUp());

		// the race button's corner (bottom left, 240 pixels square at 1280x720) no longer counts as the left player's
		raceControl.BroadcastMessage("Event_ConfigureCutout", TouchInputManager.Cutout.BottomLeft);
		Touch(new Vector2(100f, 100f));
		Assert.False(left.GetTouchDown());
		Touch(new Vector2(100f, 300f));
		Assert.True(left.GetTouchDown());
		raceControl.BroadcastMessage("Event_ConfigureCutout", TouchInputManager.Cutout.Disabled);
		Touch();
		Touch(new Vector2(100f, 100f));
		Assert.True(left.GetTouchDown());

		// with two humans the gamepad build (IsGamepadActive) makes no on-screen grapple buttons
		InRaceGrappleButtons buttons = Make<InRaceGrappleButtons>("InRaceGUI");
		buttons.m_grappleButton = Engine.CreateAsset("GrappleButton");
		buttons.m_grappleButton.AddComponent<PackedSprite>();
		buttons.Configure(Make<RaceManager>("RaceManager", raceControl.transform), touch);
		Assert.Equal(0, buttons.transform.childCount);
	}

	[Fact]
	public void OneHumanTouchesTheWholeScreenAndTheOuterEdgesSteer()
	{
		TouchInputManager touch = Make<TouchInputManager>("TouchInput");
		touch.Event_ConfigureForHumanPlayers(0x4);
		Assert.Equal(TouchInputManager.CornerMask.All, touch.GetCornerMask(0));
		Touch(new Vector2(1216f, 360f), new Vector2(64f, 10f), new Vector2(640f, 700f));
		Assert.True(touch.GetTouchRegion(0).GetTouchDown());
		Assert.Equal(0.9f, touch.TouchRight, 3);
		Assert.Equal(0.9f, touch.TouchLeft, 3);
		Input.SetTouches(new Touch(0, new Vector2(1216f, 360f), TouchPhase.Ended));
		Engine.Frame();
		Assert.True(touch.GetTouchRegion(0).GetTouchUp());
	}

	//=== localised text

	[Fact]
	public void LocalisedTextAndToggleTextComeFromTheLanguageTable()
	{
		Languages();
		SpriteText label = Make<SpriteText>("LapLabel");
		LocalisedText lap = label.gameObject.AddComponent<LocalisedText>();
		lap.m_locString = Loc("ID_Lap", 2);
		SpriteText debugLabel = Make<SpriteText>("DebugLabel");
		debugLabel.gameObject.AddComponent<LocalisedText>().m_locString = Loc("ID_Dbg_Physics");
		UIStateToggleBtn toggle = Make<UIStateToggleBtn>("MusicToggle");
		toggle.states = new TextureAnim[] { new TextureAnim("On"), new TextureAnim("Off") };
		PipeGUI_StateToggle_Text toggleText = toggle.gameObject.AddComponent<PipeGUI_StateToggle_Text>();
		toggleText.m_text = Make<SpriteText>("MusicLabel", toggle.transform);
		toggleText.m_strings = new LocString[] { Loc("ID_On"), Loc("ID_Off") };
		Engine.Frame();

		lap[0] = 2;
		lap[1] = 3;
		Assert.Equal("Lap 2 of 3", label.Text);
		Assert.Equal("#Physics", debugLabel.Text);
		toggle.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
		Assert.Equal("Music off", toggleText.m_text.Text);
		toggle.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
		Assert.Equal("Music on", toggleText.m_text.Text);

		try
		{
			Language.SwitchLanguage(LanguageCode.FR);
			lap.SetTextID("ID_Lap");
			Assert.Equal("Tour 2 sur 3", label.Text);
			lap.SetTextID("ID_Missing");		// a key the table lacks shows the key
			Assert.Equal("ID_Missing", label.Text);
		}
		finally
		{
			Language.SwitchLanguage(LanguageCode.EN);
		}
	}

	[Fact]
	public void UIUtilsSizesListsAndFormatsTimes()
	{
		GameObject itemPrefab = Engine.CreateAsset("Row");
		itemPrefab.AddComponent<UIListItemContainer>();
		UIScrollList list = Make<UIScrollList>("List");
		list.prefabItems = new PrefabListItem[] { new PrefabListItem { item = itemPrefab } };
		UIUtils.MakeListCountEqual(list, 3);
		Assert.Equal(3, list.Count);
		IUIListObject first = list.GetItem(0);
		UIUtils.MakeListCountEqual(list, 1);
		Engine.Frame();
		Assert.Equal(1, list.Count);
		Assert.Same(first, list.GetItem(0));
		Assert.Equal(1, list.transform.childCount);

		Assert.Equal("12.346", UIUtils.FormatBestLapTime(12.3456f));
		Assert.Equal("-.---", UIUtils.FormatBestLapTime(RaceCampaignSave.MaxTimeThreshold));
		Assert.Equal("01:15.500", UIUtils.FormatBestRaceTime(75.5f));
		Assert.Equal("--:--.---", UIUtils.FormatBestRaceTime(RaceCampaignSave.MaxTimeThreshold + 0.5f));
	}

	//=== options, credits and debug options

	[Fact]
	public void OptionsScreenShowsTheSettingsAndWritesTheChanges()
	{
		PlayerPrefs.SetFloat("SoundVolume", 0.3f);
		PlayerPrefs.SetInt("InRaceMusic", 0);
		PlayerPrefs.SetInt("VehicleColourIndex0", 2);
		Languages();
		Engine.RegisterLevel("OptionsScreen", null);
		PipeGUI_OptionsScreen options = Make<PipeGUI_OptionsScreen>("OptionsScreen");
		options.audio.clip = AudioClip.Create("slide", 44100, 1, 44100, false, false);
		options.m_soundVolume = Control<UISlider>("Sound", options, "OnUpdateSoundVolume");
		options.m_musicVolume = Control<UISlider>("Music", options, "OnUpdateMusicVolume");
		options.m_inRaceMusic = Toggle("InRaceMusic", options, "OnUpdateInRaceMusicToggle", 2);
		options.m_playerColour = Toggle("Colour", options, "OnUpdatePlayerColour", 4);
		options.m_flipRaceGUI = Toggle("Flip", options, "OnUpdateFlipRaceGUIToggle", 2);
		GameObject movieRow = new GameObject("MovieRow");
		options.m_movieCapture = Toggle("Movie", options, "OnUpdateMovieCaptureToggle", 2, movieRow.transform);
		options.m_languages = new LanguageCode[] { LanguageCode.EN, LanguageCode.FR, LanguageCode.DE };
		UIButton language = Control<UIButton>("Language", options, "OnLanguageSelected");
		Engine.Frames(2);
		Assert.Equal(0.3f, options.m_soundVolume.Value);
		Assert.Equal(1f, options.m_musicVolume.Value);
		Assert.Equal(0, options.m_inRaceMusic.StateNum);
		Assert.Equal(2, options.m_playerColour.StateNum);
		Assert.True(movieRow == null);		// Kamcord cannot be enabled: the row goes

		options.m_soundVolume.Value = 0.8f;
		Assert.Equal(0.8f, AudioListener.volume);
		Assert.True(options.audio.isPlaying && options.audio.loop);
		Engine.Frames(20);
		Assert.False(options.audio.loop);
		options.m_musicVolume.Value = 0.5f;
		Tap(options.m_inRaceMusic);
		Tap(options.m_flipRaceGUI);
		Tap(options.m_playerColour);
		Assert.Equal(0.8f, PlayerPrefs.GetFloat("SoundVolume"));
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("MusicVolume"));
		Assert.Equal(1, PlayerPrefs.GetInt("InRaceMusic"));
		Assert.Equal(1, PlayerPrefs.GetInt("RaceButtonOnRight"));
		Assert.Equal(3, PlayerPrefs.GetInt("VehicleColourIndex0"));

		// the race button moves to the right edge, its child mirrored
		GameObject raceButton = new GameObject("RaceButton");
		raceButton.SetActive(false);
		PipeGUI_InRaceButtonPlacement placement = raceButton.AddComponent<PipeGUI_InRaceButtonPlacement>();
		placement.m_child = new GameObject("Graphic").transform;
		placement.m_child.parent = raceButton.transform;
		placement.m_child.localPosition = new Vector3(-40f, 10f, 0f);
		raceButton.SetActive(true);
		Engine.Frame();
		Assert.Equal(EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT, raceButton.GetComponent<EZScreenPlacement>().relativeTo.horizontal);
		Assert.Equal(40f, placement.m_child.localPosition.x);

		// the next language, and the screen reloads
		Tap(language);
		Assert.Equal(LanguageCode.FR, Language.CurrentLanguage());
		Engine.Frames(10);
		Assert.Equal("OptionsScreen", Application.loadedLevelName);
	}

	[Fact]
	public void CreditsShowTheVersionAndGoBackToTheOptions()
	{
		Languages();
		GameManager gameManager = MakeRaceControl();
		List<string> levels = new List<string>();
		foreach (string level in new string[] { "BlankScene", "OptionsScreen", "CreditsScreen" })
		{
			string name = level;
			Engine.RegisterLevel(name, () => levels.Add(name));
		}
		PipeGUI_CreditsScreen credits = Make<PipeGUI_CreditsScreen>("CreditsScreen");
		credits.m_creditsText = Make<SpriteText>("CreditsText", credits.transform);
		UIButton back = Control<UIButton>("Back", credits, "OnBackSelected");
		Engine.Frame();
		Assert.StartsWith("ID_GameTitle 1.3.4.1\n", credits.m_creditsText.Text);

		Tap(back);
		Engine.Frames(3);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(LoadscreenManager)));		// fading out
		Engine.Frames(30);
		Assert.Equal(new string[] { "BlankScene", "OptionsScreen" }, levels);
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(LoadscreenManager)));
		Assert.Equal(1f, AudioListener.volume);
	}

	[Fact]
	public void DebugOptionsToggleSettingsAndPickTheVehicleType()
	{
		PlayerPrefs.SetString("VehicleType", "Prototype");
		DebugOptionsGUI debug = Make<DebugOptionsGUI>("DebugOptions");
		debug.m_dynamicCamera = Toggle("DynamicCamera", debug, "OnToggleDynamicCamera", 2);
		debug.m_cameraTrackAI = Toggle("TrackAI", debug, "OnToggleCameraTrackAI", 2);
		debug.m_devFreeplay = Toggle("DevFreeplay", debug, "OnToggleDevFreeplay", 2);
		debug.m_soundVolume = Control<UISlider>("Sound", debug, "OnUpdateSoundVolume");
		Transform vehicles = new GameObject("UIControllerVehicleSelect").transform;
		UIRadioBtn[] radios = new UIRadioBtn[3];
		for (int i = 0; i < 3; ++i)
		{
			radios[i] = Control<UIRadioBtn>("Vehicle" + i, debug, "OnSelectVehicle", vehicles);
			radios[i].Text = new string[] { "Default", "Heavy", "" }[i];
		}
		UITextField custom = Make<UITextField>("Custom", radios[2].transform);
		Engine.Frame();
		// "Prototype" is none of the named types: the custom entry takes it
		Assert.Equal(1, debug.m_dynamicCamera.StateNum);
		Assert.True(radios[2].Value);
		Assert.Equal("Prototype", custom.Text);

		Tap(radios[1]);
		Assert.Equal("Heavy", Settings.VehicleType);
		Assert.False(radios[2].Value);
		custom.Text = "Light";
		Tap(radios[2]);
		Assert.Equal("Light", PlayerPrefs.GetString("VehicleType"));
		Tap(debug.m_dynamicCamera);
		Tap(debug.m_cameraTrackAI);
		Tap(debug.m_devFreeplay);
		debug.m_soundVolume.Value = 0.25f;
		Assert.False(Settings.DynamicCamera);
		Assert.True(Settings.DynamicCameraTrackAI);
		Assert.True(Settings.DevFreeplay);
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("SoundVolume"));
	}

	//=== tour and race selection

	[Fact]
	public void TourAndRaceSelectionShowLocksInformationAndLeadOn()
	{
		Languages();
		RaceCampaign campaign = Campaign(0, 3);
		MakeSaveManager(campaign);
		GameManager gameManager = MakeRaceControl();
		Engine.RegisterLevel("BlankScene", null);

		PipeGUI_TourPlateSelection tours = null;
		RegisterTourSelection(t => tours = t);

		GameObject racePage = Engine.CreateAsset("RacePage");
		racePage.AddComponent<UIListItemContainer>();
		PipeGUI_RacePlateSelection page = racePage.AddComponent<PipeGUI_RacePlateSelection>();
		page.m_raceInfo = Speech("RaceInfo", racePage.transform);
		page.m_instructor = Instructor(racePage.transform);
		page.m_raceName = AssetChild<SpriteText>("RaceName", racePage);
		page.m_raceDescription = AssetChild<SpriteText>("RaceDescription", racePage);
		page.m_raceTime = AssetChild<SpriteText>("RaceTime", racePage);
		page.m_lapTime = AssetChild<SpriteText>("LapTime", racePage);
		page.m_raceTimeLabel = AssetChild<Transform>("RaceTimeLabel", racePage).gameObject;
		page.m_lapTimeLabel = AssetChild<Transform>("LapTimeLabel", racePage).gameObject;
		page.m_IAP = IAP(racePage.transform);
		page.m_plates = new PipeGUI_TrackPlateWidget[] { PlateButtons<PipeGUI_TrackPlateWidget>(AssetChild<Transform>("Race0", racePage).gameObject), PlateButtons<PipeGUI_TrackPlateWidget>(AssetChild<Transform>("Race1", racePage).gameObject), PlateButtons<PipeGUI_TrackPlateWidget>(AssetChild<Transform>("Race2", racePage).gameObject) };
		PipeGUI_RaceSelectionUIController races = null;
		Engine.RegisterLevel("RaceSelection", () =>
		{
			GameObject ui = UIController();
			races = ui.AddComponent<PipeGUI_RaceSelectionUIController>();
			races.m_scrollList = Make<UIScrollList>("RaceList", ui.transform);
			races.m_listItemPrefab = racePage;
			races.m_tourName = Make<SpriteText>("TourName", ui.transform);
			ui.SetActive(true);
		});

		gameManager.OnCampaignSelected(campaign);
		Engine.Frames(60);
		UIScrollList tourList = tours.m_tourList.GetComponent<UIScrollList>();
		Assert.Equal(2, tourList.Count);
		PipeGUI_TourPlateWidget tourA = tourList.GetItem(0).gameObject.GetComponent<PipeGUI_TourPlateWidget>();
		PipeGUI_TourPlateWidget tourB = tourList.GetItem(1).gameObject.GetComponent<PipeGUI_TourPlateWidget>();
		Assert.Equal("ID_TOUR_TOURA", tourA.m_label.Text);
		Assert.False(tourA.m_lock.activeSelf);
		Assert.True(tourB.m_lock.activeSelf);
		Assert.Equal("3", tourB.m_unlockPoints.Text);
		Assert.Equal(0, tourA.m_identifier.defaultAnim);

		// a locked tour says what unlocks it (no store product: the plain message)
		Tap(tourB.m_button);
		Engine.Frames(10);
		PipeGUI_InstructorSpeech iapSpeech = tours.m_IAP.GetComponent<PipeGUI_InstructorSpeech>();
		Assert.Equal("ID_Description_LockedTour", iapSpeech.m_text.Text);
		Assert.False(tourA.m_button.controlIsEnabled);
		Close(iapSpeech);
		Assert.True(tourA.m_button.controlIsEnabled);
		Tap(tourA.m_informationButton);
		Engine.Frames(10);
		Assert.Equal("1-1: ID_TOUR_TourA\n\n", tours.m_tourInfo.m_text.Text);
		Close(tours.m_tourInfo);

		Tap(tourA.m_button);
		Engine.Frames(40);
		Assert.NotNull(races);
		Assert.Equal(2, races.m_scrollList.Count);
		Assert.Equal("ID_TOUR_TOURA", races.m_tourName.Text);
		PipeGUI_RacePlateSelection pageA = races.m_scrollList.GetItem(0).gameObject.GetComponent<PipeGUI_RacePlateSelection>();
		PipeGUI_RacePlateSelection pageB = races.m_scrollList.GetItem(1).gameObject.GetComponent<PipeGUI_RacePlateSelection>();
		Assert.Same(races.m_scrollList.GetItem(0), races.m_scrollList.SnappedItem);
		Assert.Equal(new bool[] { true, true, false }, pageA.m_plates.Select(p => p.gameObject.activeSelf));
		Assert.Equal(new bool[] { false, false }, pageA.m_plates.Take(2).Select(p => p.m_lock.activeSelf));
		Assert.Equal(new bool[] { true, true }, pageB.m_plates.Take(2).Select(p => p.m_lock.activeSelf));
		Assert.Equal(1, pageA.m_plates[0].m_plate.defaultAnim);

		// a race's information: its name, type and best times (none yet)
		Tap(pageA.m_plates[0].m_informationButton);
		Engine.Frames(10);
		Assert.Equal("ID_Track0a", pageA.m_raceName.Text);
		Assert.Equal("ID_DescriptionRacePosition", pageA.m_raceDescription.Text);
		Assert.Equal(new string[] { "--:--.---", "-.---" }, new string[] { pageA.m_raceTime.Text, pageA.m_lapTime.Text });
		Assert.True(pageA.m_raceInfo.gameObject.activeSelf);
		Assert.False(pageA.m_plates[1].m_button.controlIsEnabled);
		Close(pageA.m_raceInfo);
		Assert.True(pageA.m_plates[1].m_button.controlIsEnabled);
		Assert.False(pageA.m_instructor.transform.Find("Talking").gameObject.activeSelf);

		// a race of a locked tour
		races.m_scrollList.ScrollToItem(1, 0f);
		Assert.Equal("ID_TOUR_TOURB", races.m_tourName.Text);
		Tap(pageB.m_plates[1].m_button);
		Engine.Frames(10);
		Assert.Equal("ID_Description_LockedTour", pageB.m_IAP.GetComponent<PipeGUI_InstructorSpeech>().m_text.Text);
	}

	[Fact]
	public void ANewlyUnlockedTourPlaysItsFanfareBehindTheBusyIcon()
	{
		Languages();
		RaceCampaign campaign = Campaign(0, 6, 50);
		RaceCampaignSave save = MakeSaveManager(campaign).GetSave(campaign);
		save.GetSaveData(campaign.m_tours[0], campaign.m_tours[0].m_races[0]).UpdateSave(new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 1, BestLap = 20f, TotalTime = 65f });
		save.GetSaveData(campaign.m_tours[0], campaign.m_tours[0].m_races[1]).UpdateSave(new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 4, BestLap = 20f, TotalTime = 59f });
		Assert.Equal(RaceCampaignSave.UnlockFlags.Tour, save.UpdateSaveData() & RaceCampaignSave.UnlockFlags.Tour);		// 6 points: tour B is new
		GameManager gameManager = MakeRaceControl();
		Engine.RegisterLevel("BlankScene", null);
		PipeGUI_TourPlateSelection tours = null;
		RegisterTourSelection(t => tours = t);

		gameManager.OnCampaignSelected(campaign);
		Assert.True(Engine.RunUntil(() => tours != null && UnityEngine.Object.FindObjectOfType(typeof(BusyIcon)) != null, 30));
		UIScrollList list = tours.m_tourList.GetComponent<UIScrollList>();
		PipeGUI_TourPlateWidget tourB = list.GetItem(1).gameObject.GetComponent<PipeGUI_TourPlateWidget>();
		PipeGUI_TourPlateWidget tourC = list.GetItem(2).gameObject.GetComponent<PipeGUI_TourPlateWidget>();
		Assert.True(tourB.m_lock.activeSelf);
		Assert.False(tourB.m_button.controlIsEnabled);
		Assert.True(Engine.RunUntil(() => !tourB.m_lock.activeSelf, 60));
		Assert.Same(list.GetItem(1), list.SnappedItem);
		Assert.True(tourB.m_plate.transform.localPosition.z < -2f);		// stamped forward while the fanfare runs
		Assert.True(Engine.RunUntil(() => tourB.m_button.controlIsEnabled, 60));
		Assert.Equal(0f, tourB.m_plate.transform.localPosition.z);
		Assert.True(tourC.m_lock.activeSelf);
		Assert.False(save.GetSaveData(campaign.m_tours[1]).NewUnlock);
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(BusyIcon)) == null, 30));
		Assert.Empty(Engine.Exceptions);
	}
}
