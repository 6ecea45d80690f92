using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Purchases, review prompt, sharing, video capture, leaderboards, links, ads and the Etcetera scripts.
public class SocialTests : GameTest
{
	const string c_testDeviceId = "test-device-0001";

	// A GameObject made inactive, so that the test fills its components' fields (as the inspector would) before Awake.
	static GameObject Inactive(string _name)
	{
		GameObject go = new GameObject(_name);
		go.SetActive(false);
		return go;
	}

	static T Asset<T>(Action<T> _fill) where T : ScriptableObject
	{
		T asset = ScriptableObject.CreateInstance<T>();
		_fill(asset);
		return asset;
	}

	static void Press(UIButton _button)
	{
		_button.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
	}

	static UIButton Button(MonoBehaviour _target, string _method)
	{
		GameObject go = new GameObject(_method + "Button");
		go.AddComponent<MeshRenderer>();
		UIButton button = go.AddComponent<UIButton>();
		button.scriptWithMethodToInvoke = _target;
		button.methodToInvoke = _method;
		return button;
	}

	// The race control of a scene: GameManager (with its load screen prefab; it requires RaceManager) and SocialManager.
	static GameObject RaceControl(RuntimePlatform _platform)
	{
		Engine.Platform = _platform;
		GameObject go = Inactive("RaceControl");
		go.tag = "RaceControl";
		go.AddComponent<GameManager>().m_loadScreenPrefab = Engine.CreateAsset("LoadScreen");
		go.AddComponent<SocialManager>();
		go.SetActive(true);
		return go;
	}

	static LeaderboardInfo Leaderboard(string _id)
	{
		return Asset<LeaderboardInfo>(l => { l.m_gameCenterID = "gc." + _id; l.m_googlePlayID = "gp." + _id; });
	}

	static ProductInfo Product(string _storeKitID, string _handler, string _revoke)
	{
		return Asset<ProductInfo>(p => { p.m_storeKitID = _storeKitID; p.m_handlerMethod = _handler; p.m_revokeMethod = _revoke; });
	}

	//============================================================
	// 1. In-app purchases
	//============================================================

	[Fact]
	public void StoreAnswersUnpaidAndTheButtonsOfferNothing()
	{
		ProductInfo vehicle = Product("com.slingshot.VehicleE", "UnlockVehicleE", "RevokeVehicleE");
		ProductInfo guide = Product("com.slingshot.PickupsGuide", "UnlockPickupsStrategyGuide", "");
		GameObject store = Inactive("IAP");
		InAppPurchaseManager_GooglePlay manager = store.AddComponent<InAppPurchaseManager_GooglePlay>();
		manager.m_products = new[] { vehicle, guide };
		manager.m_trustedDevices = Asset<TrustedDeviceList>(t => t.m_deviceIDs = new[] { c_testDeviceId });
		store.AddComponent<IAPHandler>();
		store.SetActive(true);

		GameObject debugGO = Inactive("DebugPurchase");
		UIButton debugButton = debugGO.AddComponent<UIButton>();
		debugGO.AddComponent<DebugPurchaseButton>().m_productInfo = vehicle;
		debugButton.scriptWithMethodToInvoke = debugGO.GetComponent<DebugPurchaseButton>();
		debugButton.methodToInvoke = "OnClick";
		debugGO.SetActive(true);
		Engine.Frame();

		Assert.Contains("InAppPurchase: Device is not trusted", Engine.Logged);
		Assert.Same(manager, InAppPurchaseManager.Get);
		Assert.False(manager.IsProductAvailable(vehicle));
		Assert.False(manager.IsPurchased(guide));
		Assert.Equal("Unavailable", debugButton.Text);
		Press(debugButton);
		Assert.Equal("Unavailable", debugButton.Text);
		Assert.False(manager.Purchase(vehicle, null));
		Assert.False(manager.RestoreCompletedTransactions(null));
		Assert.False(GlobalSave.IsVehicleStyleUnlocked(4));
		Assert.False(GlobalSave.IsPickupsStrategyGuideUnlocked());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void DebugPurchaseButtonWithoutAStoreSaysSo()
	{
		GameObject debugGO = Inactive("DebugPurchase");
		UIButton debugButton = debugGO.AddComponent<UIButton>();
		debugGO.AddComponent<DebugPurchaseButton>().m_productInfo = Product("com.slingshot.VehicleF", "UnlockVehicleF", "RevokeVehicleF");
		debugButton.scriptWithMethodToInvoke = debugGO.GetComponent<DebugPurchaseButton>();
		debugButton.methodToInvoke = "OnClick";
		debugGO.SetActive(true);
		Press(debugButton);
		Assert.Equal("No IAP Manager", debugButton.Text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void InstructorOffersTheAlternateMessageWhenTheProductIsUnavailable()
	{
		GameObject store = Inactive("IAP");
		InAppPurchaseManager manager = store.AddComponent<InAppPurchaseManager_iOS>();
		manager.m_products = new[] { Product("com.slingshot.AccessAllAreas", "AccessAllAreas", "RevokeAccessAllAreas") };
		store.SetActive(true);

		GameObject go = Inactive("InstructorIAP");
		SpriteText text = new GameObject("Text").AddComponent<SpriteText>();
		text.transform.parent = go.transform;
		PipeGUI_InstructorIAP iap = go.AddComponent<PipeGUI_InstructorIAP>();
		go.GetComponent<PipeGUI_InstructorSpeech>().m_text = text;
		iap.m_productInfo = manager.m_products;
		iap.m_purchaseButton = Button(iap, "OnIAPPurchased");
		// Unity leaves open the order of Start among one object's components; the offer needs the IAP's Start (which finds
		// the speech) before the speech's Start (which hides the object until the offer shows it).
		PipeGUI_InstructorSpeech speech = go.GetComponent<PipeGUI_InstructorSpeech>();
		speech.enabled = false;
		go.SetActive(true);
		Engine.Frame();
		speech.enabled = true;
		Engine.Frame();
		Assert.False(go.activeSelf);

		// The tour selection screen runs the offer as its own coroutine.
		new GameObject("TourSelection").AddComponent<SpriteText>().StartCoroutine(iap.DisplayAndWait("Buy all areas?", "Keep racing to unlock", 0));
		Engine.Frame();
		Assert.False(iap.IAPAvailable);
		Assert.Equal("Keep racing to unlock", text.Text);
		Assert.False(iap.m_purchaseButton.controlIsEnabled);

		// The disabled purchase button does nothing; a tap on the speech closes it.
		Press(iap.m_purchaseButton);
		Engine.Frames(10);
		Assert.True(go.activeSelf);
		go.SendMessage("OnClicked");
		Engine.Frames(10);
		Assert.False(go.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	// A purchase set by the test's own call: the handler method that the product names, sent to IAPHandler as the store's
	// platform class would after a purchase (the game's platform classes are empty: nothing else ever sends it).
	[Fact]
	public void APurchasedVehicleUnlocksItsStyleAndARevokeLocksIt()
	{
		GameObject store = Inactive("IAP");
		store.AddComponent<InAppPurchaseManager_GooglePlay>().m_products = new[] { Product("com.slingshot.vehicle", "UnlockVehicleF", "RevokeVehicleF") };
		store.AddComponent<IAPHandler>();
		store.SetActive(true);
		Engine.Frame();
		ProductInfo product = InAppPurchaseManager.Get.m_products[0];

		store.SendMessage(product.m_handlerMethod, 1);
		Assert.True(GlobalSave.IsVehicleStyleUnlocked(5));
		Assert.Equal(1, Enumerable.Range(4, 4).Count(GlobalSave.IsVehicleStyleUnlocked));
		store.SendMessage(product.m_revokeMethod);
		Assert.False(GlobalSave.IsVehicleStyleUnlocked(5));
		Assert.Empty(Engine.Exceptions);
	}

	// "Access all areas" lifts the locks of the single-player campaigns' saves: through the race control's GameManager
	// where there is one, else straight on the save manager's saves; the revoke puts them back.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void APurchasedAccessAllAreasLiftsTheCampaignLocks(bool _raceControl)
	{
		GameObject saves = Inactive("Saves");
		SaveManager saveManager = saves.AddComponent<SaveManager>();
		saveManager.m_campaigns = new[]
		{
			Asset<RaceCampaign>(c => { c.name = "SinglePlayer"; c.m_type = RaceCampaign.Type.SinglePlayer; c.m_tours = new RaceTour[0]; }),
			Asset<RaceCampaign>(c => { c.name = "Multiplayer"; c.m_type = RaceCampaign.Type.Multiplayer; c.m_tours = new RaceTour[0]; }),
		};
		saves.SetActive(true);
		if (_raceControl)
			RaceControl(RuntimePlatform.Android);
		GameObject store = new GameObject("IAP");
		store.AddComponent<IAPHandler>();
		Engine.Frame();
		Assert.All(saveManager.Saves, save => Assert.False(save.LocksDisabled));

		store.SendMessage("AccessAllAreas", 1);
		Assert.Equal(new[] { true, !_raceControl }, saveManager.Saves.Select(save => save.LocksDisabled));
		store.SendMessage("RevokeAccessAllAreas");
		Assert.All(saveManager.Saves, save => Assert.False(save.LocksDisabled));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PurchasedGuidesUnlockTheirGuides()
	{
		GameObject store = new GameObject("IAP");
		store.AddComponent<IAPHandler>();
		store.SendMessage("UnlockPickupsStrategyGuide", 1);
		Assert.True(GlobalSave.IsPickupsStrategyGuideUnlocked());
		Assert.False(GlobalSave.IsTimeTrialStrategyGuideUnlocked());
		store.SendMessage("UnlockTimeTrialStrategyGuide", 1);
		Assert.True(GlobalSave.IsTimeTrialStrategyGuideUnlocked());
	}

	//============================================================
	// 2. App review prompt
	//============================================================

	[Fact]
	public void ReviewPromptGrantsItsUnlockAndIsNeverAskedWhereReviewsAreUnsupported()
	{
		Engine.Platform = RuntimePlatform.Android;
		GameObject go = new GameObject("RaceControl");
		RateAppPrompt prompt = go.AddComponent<RateAppPrompt>();
		prompt.m_reviewContext = "Race";
		Engine.Frame();
		Assert.True(GlobalSave.IsVehicleStyleUnlocked(8));
		Assert.True(Settings.ReviewOffered);

		// The debug options' reset takes the unlock back; then the prompt is refused offline, and refused on target HW
		// because this build supports no app reviews (AppSettings.SupportsAppReviews): nothing is asked.
		RateAppPrompt.Reset();
		Assert.False(GlobalSave.IsVehicleStyleUnlocked(8));
		Assert.False(prompt.PresentDialog(0f));
		Assert.False(Settings.ReviewOffered);
		Engine.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Assert.False(prompt.PresentDialog(0f));
		Assert.True(Settings.ReviewOffered);
		Engine.Frames(2);
		Assert.Equal(0, EtceteraAndroid.askForReviewCount);

		prompt.OpenAppStoreRatingLink();
		Assert.Equal("http://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=YOUR_APP_ID", Engine.LastOpenedURL);
		Assert.Empty(Engine.Exceptions);
	}

	//============================================================
	// 3. Share a result
	//============================================================

	PipeGUI_ShareResult ShareScreen(bool _trustedList)
	{
		GameObject go = Inactive("ShareResult");
		PipeGUI_ShareResult share = go.AddComponent<PipeGUI_ShareResult>();
		share.m_shareButton = Button(share, "OnPicture");
		share.m_twitterButton = Button(share, "OnTwitter");
		share.m_facebookButton = Button(share, "OnFacebook");
		share.m_twitterPanel = new GameObject("TwitterPanel").AddComponent<UIBistateInteractivePanel>();
		share.m_facebookPanel = new GameObject("FacebookPanel").AddComponent<UIBistateInteractivePanel>();
		share.m_picturePanel = new GameObject("PicturePanel").AddComponent<UIBistateInteractivePanel>();
		GameObject movie = Inactive("MoviePanel");
		KamcordRaceRecorder recorder = movie.AddComponent<KamcordRaceRecorder>();
		recorder.m_panel = movie.AddComponent<UIBistateInteractivePanel>();
		movie.SetActive(true);
		share.m_moviePanel = recorder;
		share.m_maxCaptureWidth = 64;
		if (_trustedList)
			share.m_trustedDevices = Asset<TrustedDeviceList>(t => t.m_deviceIDs = new[] { "other-device", c_testDeviceId.ToUpperInvariant() });
		go.SetActive(true);
		Engine.Frame();
		return share;
	}

	// Width and height from a baseline JPEG's frame header.
	static (int, int) JpegSize(byte[] _jpeg)
	{
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, _jpeg.Take(2));
		int i = 2;
		while (_jpeg[i + 1] != 0xC0)
			i += 2 + (_jpeg[i + 2] << 8 | _jpeg[i + 3]);
		return (_jpeg[i + 7] << 8 | _jpeg[i + 8], _jpeg[i + 5] << 8 | _jpeg[i + 6]);
	}

	// The screen (128x80) is captured, scaled down to the capture width (64x40), encoded as JPEG and posted.
	[Fact]
	public void ShareCapturesTheScreenAndPostsItToTwitterAndFacebook()
	{
		Engine.RegisterResource("Languages/EN", new TextAsset("ID_ShareResultTwitter=I raced {0}!\nID_ShareResultFacebook=Look: {0}"));
		Engine.DeviceUniqueIdentifier = c_testDeviceId;
		Screen.SetResolution(128, 80, true);
		RaceControl(RuntimePlatform.Android);
		PipeGUI_ShareResult share = ShareScreen(true);
		Assert.True(share.gameObject.activeSelf);
		Assert.False(share.m_twitterButton.controlIsEnabled);

		Press(share.m_shareButton);
		Assert.True(Engine.RunUntil(() => share.m_twitterButton.controlIsEnabled, 200));
		Assert.True(share.m_facebookButton.controlIsEnabled);
		Assert.Equal("ShareScreenshot.png", Engine.LastScreenshot);
		string[] shots = Directory.GetFiles(Application.temporaryCachePath, "*.jpg");
		Assert.Single(shots);

		Press(share.m_twitterButton);
		Press(share.m_facebookButton);
		TwitterAndroid.Post tweet = Assert.Single(TwitterAndroid.posts);
		Assert.Equal("I raced Slingshot Racing!", tweet.status);
		Assert.Equal(File.ReadAllBytes(shots[0]), tweet.image);
		Assert.Equal((64, 40), JpegSize(tweet.image));
		Facebook.Post post = Assert.Single(Facebook.posts);
		Assert.Equal("Look: Slingshot Racing", post.message);
		Assert.Equal(new[] { "publish_actions" }, FacebookAndroid.grantedPermissions);
		Assert.False(share.m_twitterButton.controlIsEnabled);
		Assert.False(share.m_facebookButton.controlIsEnabled);

		// Posted once: the buttons' messages do nothing more.
		share.SendMessage("OnTwitter");
		Assert.Single(TwitterAndroid.posts);
		Assert.Empty(Engine.Exceptions);
	}

	// The gate: sharing needs Twitter or Facebook (set up on Android) and, where the screen has a trusted-device list,
	// this device on it. A refused screen hides itself and takes no screenshot.
	[Theory]
	[InlineData(RuntimePlatform.Android, "unlisted-device")]
	[InlineData(RuntimePlatform.LinuxPlayer, c_testDeviceId)]
	public void ShareIsRefusedOffTheTrustedListOrWithoutASocialService(RuntimePlatform _platform, string _device)
	{
		Engine.DeviceUniqueIdentifier = _device;
		RaceControl(_platform);
		PipeGUI_ShareResult share = ShareScreen(true);
		Assert.False(share.gameObject.activeSelf);
		Assert.False(share.m_shareButton.controlIsEnabled);

		share.OnPicture();
		share.OnTwitter();
		Engine.Frames(30);
		Assert.Null(Engine.LastScreenshot);
		Assert.Empty(TwitterAndroid.posts);
		Assert.Empty(Engine.Exceptions);
	}

	// The capture's own checks: a screen no wider than the capture is re-encoded at its size; a screenshot too small to
	// be a real one (16 pixels or less a side) is refused, and no post button comes up.
	[Theory]
	[InlineData(48, 30, true)]
	[InlineData(16, 17, false)]
	public void ShareCaptureReencodesOrRefusesTheScreenshot(int _width, int _height, bool _captured)
	{
		Engine.DeviceUniqueIdentifier = c_testDeviceId;
		Screen.SetResolution(_width, _height, true);
		RaceControl(RuntimePlatform.Android);
		PipeGUI_ShareResult share = ShareScreen(true);
		Press(share.m_shareButton);
		Engine.RunUntil(() => share.m_shareButton.controlIsEnabled, 200);
		Assert.Equal(_captured, share.m_twitterButton.controlIsEnabled);
		string[] shots = Directory.GetFiles(Application.temporaryCachePath, "*.jpg");
		Assert.Equal(_captured ? 1 : 0, shots.Length);
		if (_captured)
			Assert.Equal((_width, _height), JpegSize(File.ReadAllBytes(shots[0])));
		Assert.Equal(!_captured, Engine.Logged.Contains("Failed to load texture. Bad dimensions"));
		Assert.Empty(Engine.Exceptions);
	}

	//============================================================
	// 4. Video capture
	//============================================================

	[Fact]
	public void KamcordCannotBeEnabledSoItsButtonGoesAndAntiAliasingStays()
	{
		Settings.KamcordEnabled = true;
		KamcordGameSettings.Init();
		Assert.False(Settings.KamcordEnabled);
		Assert.False(ScreenSettings.DisableAntiAliasing);
		Assert.Contains("AA disabled is: False", Engine.Logged);

		GameObject go = Inactive("MoviePanel");
		KamcordRaceRecorder recorder = go.AddComponent<KamcordRaceRecorder>();
		GameObject button = new GameObject("KamcordButton");
		GameObject panel = Inactive("Panel");
		recorder.m_button = button;
		recorder.m_panel = panel.AddComponent<UIBistateInteractivePanel>();
		recorder.m_panel.deactivateAllOnDismiss = true;
		go.SetActive(true);
		Engine.Frame();
		Assert.True(button == null);
		Assert.Null(recorder.m_button);

		recorder.BringIn();
		Assert.True(panel.activeSelf);
		recorder.Dismiss();
		Assert.False(panel.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	//============================================================
	// 5. Leaderboards, achievements and challenges
	//============================================================

	static void RaiseRaceEvent(RaceManager _race, string _event, params object[] _args)
	{
		Delegate handler = (Delegate)typeof(RaceManager).GetField(_event, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_race);
		if (handler != null)
			handler.DynamicInvoke(_args);
	}

	// A race's score (its time in milliseconds) goes to the race's leaderboard on the device's service, queued until the
	// results' leaderboard button flushes it; the button shows the leaderboard once the service reports the score.
	[Theory]
	[InlineData(RuntimePlatform.Android, 61.2346f, "gp.track1", 61235)]
	[InlineData(RuntimePlatform.IPhonePlayer, 47.5f, "gc.track1", 47500)]
	[InlineData(RuntimePlatform.Android, 0f, null, 0)]
	public void ARaceSubmitsItsTimeAndTheLeaderboardButtonShowsIt(RuntimePlatform _platform, float _raceTime, string _id, long _score)
	{
		GameObject control = RaceControl(_platform);
		RaceManager raceManager = control.GetComponent<RaceManager>();
		RaceEvent race = Asset<RaceEvent>(r => r.m_leaderboard = Leaderboard("track1"));
		typeof(RaceManager).GetField("m_currentRace", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(raceManager, race);
		GameObject buttonGO = new GameObject("LeaderboardButton");
		PipeGUI_LeaderboardButton button = buttonGO.AddComponent<PipeGUI_LeaderboardButton>();
		Engine.Frame();
		Assert.False(buttonGO.activeSelf);

		// The race's end: complete, its stats finalised (the callback RaceManager hands to the save update), the medals shown.
		RaiseRaceEvent(raceManager, "OnRaceCompleteEvent", raceManager, EventArgs.Empty);
		RaceStats stats = new RaceStats(race);
		stats.m_raceTime = _raceTime;
		control.SendMessage("OnFinalisedRaceStatsInternal", stats);
		Assert.Empty(PlayGameServices.submittedScores);
		RaiseRaceEvent(raceManager, "OnDisplayResults", RaceManager.DisplayResults.Medals);
		Assert.True(buttonGO.activeSelf);

		button.OnLeaderboard();
		string view = _platform == RuntimePlatform.Android ? PlayGameServices.lastShownView : GameCenterBinding.lastShownView;
		if (_id == null)
		{
			Assert.Empty(PlayGameServices.submittedScores);
			Assert.Null(view);
		}
		else
		{
			var sent = _platform == RuntimePlatform.Android
				? PlayGameServices.submittedScores.Select(s => (s.Key, s.Value))
				: GameCenterBinding.reportedScores.Select(s => (s.category, s.value));
			Assert.Equal(new[] { (_id, _score) }, sent);
			Assert.Equal("Leaderboard:" + _id, view);
		}
		Assert.False(control.GetComponent<SocialManager>().IsUpdating(race.m_leaderboard));
		Assert.Empty(Engine.Exceptions);
	}

	// Queued scores (the last per leaderboard) and achievements wait for the sign-in; a leaderboard without an ID for this
	// service is dropped.
	[Fact]
	public void SocialManagerQueuesUntilSignedIn()
	{
		SocialManager social = RaceControl(RuntimePlatform.Android).GetComponent<SocialManager>();
		Engine.Frame();
		Assert.True(social.IsPlayerAuthenticated);
		Assert.Equal("LocalPlayer", social.PlayerAlias);
		Assert.True(SocialManager.IsTwitterInitialised && SocialManager.IsFacebookInitialised);
		PlayGameServices.signOut();

		AchievementInfo achievement = Asset<AchievementInfo>(a => { a.m_gameCenterID = "gc.ach"; a.m_googlePlayID = "gp.ach"; });
		LeaderboardInfo nuts = Leaderboard("nuts");
		LeaderboardInfo iosOnly = Asset<LeaderboardInfo>(l => l.m_gameCenterID = "gc.only");
		social.UpdateScore(nuts, 120, true);
		social.UpdateScore(nuts, 150, false);
		social.UpdateScore(iosOnly, 7, false);
		social.UnlockAchievement(achievement);
		Assert.Empty(PlayGameServices.submittedScores);
		Assert.True(social.IsUpdating(nuts));

		social.AuthenticatePlayer();
		Assert.Equal(new[] { new System.Collections.Generic.KeyValuePair<string, long>("gp.nuts", 150) }, PlayGameServices.submittedScores);
		Assert.Equal(new[] { "gp.ach" }, PlayGameServices.unlockedAchievements);
		Assert.False(social.IsUpdating(nuts));
		Assert.Empty(Engine.Exceptions);
	}

	// The Google Play buttons live where Google Play games is the service (Android) and follow the sign-in; elsewhere they
	// remove themselves. The challenge list button always removes itself.
	[Theory]
	[InlineData(RuntimePlatform.Android, true)]
	[InlineData(RuntimePlatform.IPhonePlayer, false)]
	public void GooglePlayButtonsShowTheServiceViewsOnlyOnAndroid(RuntimePlatform _platform, bool _kept)
	{
		RaceControl(_platform);
		GameObject achievementsGO = new GameObject("ShowAchievements");
		achievementsGO.AddComponent<MeshRenderer>();
		UIButton uiButton = achievementsGO.AddComponent<UIButton>();
		achievementsGO.AddComponent<PipeGUI_ShowAchievementsButton>();
		GameObject leaderboardsGO = new GameObject("ShowLeaderboards");
		PipeGUI_ShowLeaderboardsButton leaderboards = leaderboardsGO.AddComponent<PipeGUI_ShowLeaderboardsButton>();
		leaderboards.m_sprite = leaderboardsGO.AddComponent<PackedSprite>();
		GameObject challengesGO = new GameObject("Challenges");
		challengesGO.AddComponent<PipeGUI_ChallengeListButton>();
		Engine.Frames(2);
		Assert.True(challengesGO == null);
		Assert.Equal(_kept, achievementsGO != null);
		Assert.Equal(_kept, leaderboardsGO != null);
		if (!_kept)
			return;

		Assert.True(achievementsGO.renderer.enabled);
		Assert.True(uiButton.controlIsEnabled);
		Assert.Equal(1, leaderboards.m_sprite.defaultAnim);
		achievementsGO.SendMessage("OnSelected");
		Assert.Equal("Achievements", PlayGameServices.lastShownView);
		leaderboardsGO.SendMessage("OnSelected");
		Assert.Equal("Leaderboards", PlayGameServices.lastShownView);

		// Signed out: the buttons follow within half a second; the leaderboards button then signs in instead.
		PlayGameServices.signOut();
		Engine.Frames(20);
		Assert.False(achievementsGO.renderer.enabled);
		Assert.False(uiButton.controlIsEnabled);
		Assert.Equal(0, leaderboards.m_sprite.defaultAnim);
		PlayGameServices.lastShownView = null;
		leaderboardsGO.SendMessage("OnSelected");
		Assert.Null(PlayGameServices.lastShownView);
		Assert.True(PlayGameServices.isSignedIn());
		Assert.Empty(Engine.Exceptions);
	}

	//============================================================
	// 6. External links
	//============================================================

	[Fact]
	public void LinkButtonsOpenTheirAddresses()
	{
		GameObject store = new GameObject("StoreLink");
		OpenURLButton open = store.AddComponent<OpenURLButton>();
		open.m_url = "market://details?id=com.example.slingshot";
		UIButton storeButton = store.AddComponent<UIButton>();
		storeButton.scriptWithMethodToInvoke = open;
		storeButton.methodToInvoke = "OpenURL";
		GameObject faq = new GameObject("FAQ");
		faq.AddComponent<PipeGUI_FAQLink>();
		GameObject publisher = new GameObject("MoreGames");
		publisher.AddComponent<PipeGUI_SYVOLIALink>();
		Engine.Frame();

		Press(storeButton);
		Assert.Equal("market://details?id=com.example.slingshot", Engine.LastOpenedURL);
		Press(faq.GetComponent<UIBtnWWW>());
		Assert.Equal("http://www.studio.example/slingshotandroidfaq.htm", Engine.LastOpenedURL);
		Press(publisher.GetComponent<UIBtnWWW>());
		Assert.Equal("http://publisher.example/wordpress/other-games/", Engine.LastOpenedURL);

		// A disabled link button opens nothing.
		Engine.LastOpenedURL = null;
		faq.GetComponent<UIBtnWWW>().controlIsEnabled = false;
		Press(faq.GetComponent<UIBtnWWW>());
		Assert.Null(Engine.LastOpenedURL);
		Assert.Empty(Engine.Exceptions);
	}

	//============================================================
	// 7. Ads
	//============================================================

	[Fact]
	public void AdManagerKeepsOneInstanceAndTakesStateChanges()
	{
		AdManager.OnEnterState(AdManager.State.TitleScreen);
		GameObject first = new GameObject("AdManager");
		first.AddComponent<AdManager>();
		GameObject second = new GameObject("AdManager2");
		second.AddComponent<AdManager>();
		Engine.Frame();
		Assert.Contains("Error: This shouldn't happen", Engine.Logged);
		Assert.True(second == null);
		Assert.True(first != null);
		AdManager.OnEnterState(AdManager.State.TitleScreen);
		AdManager.OnLeaveState(AdManager.State.TitleScreen);

		// Once the first is gone, the next one takes its place without complaint.
		UnityEngine.Object.Destroy(first);
		Engine.Frame();
		Engine.Logged.Clear();
		new GameObject("AdManager3").AddComponent<AdManager>();
		Engine.Frame();
		Assert.DoesNotContain("Error: This shouldn't happen", Engine.Logged);
		Assert.Empty(Engine.Exceptions);
	}

	//============================================================
	// 8. CubeRotator (the Etcetera scripts in 001_Scripts are empty MonoBehaviours)
	//============================================================

	[Fact]
	public void CubeRotatesAboutZUntilPaused()
	{
		GameObject cube = new GameObject("Cube");
		CubeRotator rotator = cube.AddComponent<CubeRotator>();
		rotator.speed = 20f;
		Engine.Frames(3, 0.1f);
		Assert.Equal(6f, cube.transform.eulerAngles.z, 3);
		Assert.Equal(0f, cube.transform.eulerAngles.x, 3);

		rotator.togglePauseRotation();
		Engine.Frames(3, 0.1f);
		Assert.Equal(6f, cube.transform.eulerAngles.z, 3);
		Assert.Contains("toggle pause", Engine.Logged);
		rotator.togglePauseRotation();
		Engine.Frame(0.1f);
		Assert.Equal(8f, cube.transform.eulerAngles.z, 3);
	}
}
