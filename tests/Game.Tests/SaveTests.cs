using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

// Campaign saves (SaveManager, RaceCampaignSave), GlobalSave, Settings/GameObserver, PlatformSettings and cloud saves.
public class SaveTests : GameTest
{
	// A new launch of the game for a static class: it loads or initialises again on first use.
	static void Relaunch(Type _staticClass, string _flag)
	{
		_staticClass.GetField(_flag, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
	}

	//=== campaigns made in code, as the inspector fills them

	static RaceEvent Race(string _name, RaceEvent.ObjectiveType _objective = RaceEvent.ObjectiveType.RacePosition, params float[] _times)
	{
		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.name = _name;
		race.m_objective = _objective;
		race.m_times = _times;
		race.m_numLaps = 3;
		return race;
	}

	static RaceTour Tour(string _name, int _pointsToUnlock, params RaceEvent[] _races)
	{
		RaceTour tour = ScriptableObject.CreateInstance<RaceTour>();
		tour.name = _name;
		tour.m_pointsToUnlock = _pointsToUnlock;
		tour.m_races = _races;
		return tour;
	}

	static RaceCampaign Campaign(string _name, RaceCampaign.Type _type, RaceCampaign.EventUnlockType _unlockType, params RaceTour[] _tours)
	{
		RaceCampaign campaign = ScriptableObject.CreateInstance<RaceCampaign>();
		campaign.name = _name;
		campaign.m_type = _type;
		campaign.m_eventUnlockType = _unlockType;
		campaign.m_tours = _tours;
		campaign.m_maxUnlockPointsInDemo = 100;
		return campaign;
	}

	static RaceCampaign Career()
	{
		return Campaign("Career", RaceCampaign.Type.SinglePlayer, RaceCampaign.EventUnlockType.None,
			Tour("Tour1", 0, Race("T1R1"), Race("T1R2", RaceEvent.ObjectiveType.TimeTrial, 60f, 70f, 80f)),
			Tour("Tour2", 3, Race("T2R1")),
			Tour("Tour3", 6, Race("T3R1")));
	}

	// The first scene's save manager: made inactive, its campaigns filled in, then woken and started.
	static SaveManager StartSaveManager(params RaceCampaign[] _campaigns)
	{
		GameObject go = new GameObject("SaveManager");
		go.SetActive(false);
		SaveManager manager = go.AddComponent<SaveManager>();
		manager.m_campaigns = _campaigns;
		go.SetActive(true);
		Engine.Frame();
		return manager;
	}

	static SaveManager RestartSaveManager(SaveManager _manager)
	{
		RaceCampaign[] campaigns = _manager.m_campaigns;
		UnityEngine.Object.DestroyImmediate(_manager.gameObject);
		return StartSaveManager(campaigns);
	}

	// What RaceManager and GameManager do when a race ends: the race's save data takes the result, then the save is updated.
	static RaceCampaignSave.UnlockFlags Finish(RaceCampaignSave _save, int _tour, int _race, int _position, float _bestLap, float _total)
	{
		RaceTour tour = _save.Campaign.m_tours[_tour];
		RaceCampaignSave.VehicleRaceSummary summary = new RaceCampaignSave.VehicleRaceSummary();
		summary.FinishPosition = _position;
		summary.BestLap = _bestLap;
		summary.TotalTime = _total;
		_save.GetSaveData(tour, tour.m_races[_race]).UpdateSave(summary);
		return _save.UpdateSaveData();
	}

	static RaceCampaignSave.RaceEventSaveData RaceSave(RaceCampaignSave _save, int _tour, int _race)
	{
		RaceTour tour = _save.Campaign.m_tours[_tour];
		return _save.GetSaveData(tour, tour.m_races[_race]);
	}

	static bool[] TourLocks(RaceCampaignSave _save)
	{
		List<bool> locks = new List<bool>();
		foreach (RaceTour tour in _save.Campaign.m_tours)
			locks.Add(_save.GetSaveData(tour).Locked);
		return locks.ToArray();
	}

	static string LocalPath(string _fileName)
	{
		return CloudUtils.LocalFilePath(_fileName);
	}

	//=== campaign progress

	[Fact]
	public void CampaignProgressIsSavedEncryptedAndReadBackOnTheNextLaunch()
	{
		SaveManager manager = StartSaveManager(Career());
		RaceCampaignSave save = manager.GetSave(manager.m_campaigns[0]);
		Assert.Equal(new[] { false, true, true }, TourLocks(save));

		RaceCampaignSave.UnlockFlags unlocks = Finish(save, 0, 0, 1, 30.5f, 95.25f);
		Assert.Equal((RaceCampaignSave.UnlockFlags)0, Finish(save, 0, 1, 1, 21f, 65f));
		Finish(save, 0, 0, 3, 29f, 99f);
		manager.UpdateTotalNuts(40);
		manager.UpdateTotalNuts(2);
		save.UpdateSaveData();

		Assert.Equal(RaceCampaignSave.UnlockFlags.Tour | RaceCampaignSave.UnlockFlags.Race, unlocks);
		Assert.Equal(5, save.PointsScored);
		byte[] file = File.ReadAllBytes(LocalPath("Career.rcsv"));
		Assert.DoesNotContain("TourData", Encoding.UTF8.GetString(file));

		manager = RestartSaveManager(manager);
		save = manager.GetSave(manager.m_campaigns[0]);
		Assert.Equal(1, RaceSave(save, 0, 0).BestPosition);
		Assert.Equal(29f, RaceSave(save, 0, 0).BestLapTime);
		Assert.Equal(95.25f, RaceSave(save, 0, 0).BestTotalTime);
		Assert.Equal(2, RaceSave(save, 0, 1).BestPosition);
		Assert.Equal(65f, RaceSave(save, 0, 1).BestTotalTime);
		Assert.Equal(100, RaceSave(save, 1, 0).BestPosition);
		Assert.Equal(42L, save.TotalNuts);
		Assert.Equal(5, save.TotalPointsScored);
		Assert.Equal(new[] { false, false, true }, TourLocks(save));
		Assert.False(RaceSave(save, 1, 0).Locked);
		Assert.Same(manager, SaveManager.Find());
	}
	// LockLast: a tour's last race opens once every other race of the tour has a podium finish.
	[Theory]
	[InlineData(1, 3, false)]
	[InlineData(2, 4, true)]
	[InlineData(1, 0, true)]
	public void LockLastKeepsTheLastRaceShutUntilEveryOtherRaceIsOnThePodium(int _first, int _second, bool _lastLocked)
	{
		RaceCampaign campaign = Campaign("Career", RaceCampaign.Type.SinglePlayer, RaceCampaign.EventUnlockType.LockLast,
			Tour("Tour1", 0, Race("R1"), Race("R2"), Race("Final")));
		RaceCampaignSave save = StartSaveManager(campaign).GetSave(campaign);

		Finish(save, 0, 0, _first, 30f, 90f);
		if (_second > 0)
			Finish(save, 0, 1, _second, 30f, 90f);

		Assert.False(RaceSave(save, 0, 1).Locked);
		Assert.Equal(_lastLocked, RaceSave(save, 0, 2).Locked);
		Assert.Equal(_lastLocked ? RaceCampaign.EventUnlockType.LockLast : RaceCampaign.EventUnlockType.None, RaceSave(save, 0, 2).LockReason);
	}

	// Points of all single player campaigns count together; a multiplayer campaign counts its own.
	[Fact]
	public void SinglePlayerCampaignsSharePointsAndOtherCampaignsDoNot()
	{
		RaceCampaign career = Career();
		RaceCampaign bonus = Campaign("Bonus", RaceCampaign.Type.SinglePlayer, RaceCampaign.EventUnlockType.None,
			Tour("B1", 0, Race("B1R1")), Tour("B2", 3, Race("B2R1")));
		RaceCampaign online = Campaign("Online", RaceCampaign.Type.Multiplayer, RaceCampaign.EventUnlockType.None,
			Tour("M1", 0, Race("M1R1")), Tour("M2", 3, Race("M2R1")));
		SaveManager manager = StartSaveManager(career, bonus, online);

		Finish(manager.GetSave(career), 0, 0, 1, 30f, 90f);
		Finish(manager.GetSave(bonus), 0, 0, 2, 30f, 90f);

		Assert.Equal(new[] { false, false, true }, TourLocks(manager.GetSave(career)));
		Assert.Equal(new[] { false, false }, TourLocks(manager.GetSave(bonus)));
		Assert.Equal(new[] { false, true }, TourLocks(manager.GetSave(online)));
		Assert.Equal(5, manager.GetSave(bonus).TotalPointsScored);
		Assert.Equal(0, manager.GetSave(online).TotalPointsScored);

		Finish(manager.GetSave(online), 0, 0, 3, 30f, 90f);
		Assert.Equal(1, manager.GetSave(online).TotalPointsScored);
		Assert.Equal(5, manager.GetSave(career).TotalPointsScored);
	}

	[Fact]
	public void LocksCanBeLiftedAndSaveDataReset()
	{
		RaceCampaign career = Career();
		RaceCampaign online = Campaign("Online", RaceCampaign.Type.Multiplayer, RaceCampaign.EventUnlockType.None,
			Tour("M1", 0, Race("M1R1")), Tour("M2", 3, Race("M2R1")));
		SaveManager manager = StartSaveManager(career, online);

		// Access all areas (bought): single player only, kept in the save.
		manager.OnAccessAllAreas();
		manager = RestartSaveManager(manager);
		Assert.Equal(new[] { false, false, false }, TourLocks(manager.GetSave(career)));
		Assert.Equal(new[] { false, true }, TourLocks(manager.GetSave(online)));
		manager.OnRevokeAccessAllAreas();
		manager = RestartSaveManager(manager);
		Assert.Equal(new[] { false, true, true }, TourLocks(manager.GetSave(career)));

		// The debug option: every lock of every campaign, for this run only.
		RaceCampaignSave.DisableAllLocks();
		Assert.Equal(new[] { false, false, false }, TourLocks(manager.GetSave(career)));
		Assert.Equal(new[] { false, false }, TourLocks(manager.GetSave(online)));
		Relaunch(typeof(RaceCampaignSave), "s_ignoreLocks");

		// Reset game data: progress goes, the file is written afresh; the nuts counted so far are kept (Reload keeps them).
		RaceCampaignSave save = manager.GetSave(career);
		Finish(save, 0, 0, 1, 30f, 90f);
		manager.UpdateTotalNuts(7);
		manager.ResetSaveData();
		Assert.Equal(100, RaceSave(save, 0, 0).BestPosition);
		Assert.Equal(RaceCampaignSave.MaxTime, RaceSave(save, 0, 0).BestLapTime);
		Assert.Equal(new[] { false, true, true }, TourLocks(save));
		Assert.Contains("RCSave: Deleting save Career.rcsv", Engine.Logged);
		manager = RestartSaveManager(manager);
		Assert.Equal(100, RaceSave(manager.GetSave(career), 0, 0).BestPosition);
		Assert.Equal(7L, manager.GetSave(career).TotalNuts);
	}

	// A save that cannot be read is left behind: the campaign starts fresh and the next save replaces the file.
	[Theory]
	[InlineData("garbage")]
	[InlineData("truncated")]
	[InlineData("empty")]
	[InlineData("version")]
	public void ADamagedSaveStartsAFreshOne(string _damage)
	{
		SaveManager manager = StartSaveManager(Career());
		Finish(manager.GetSave(manager.m_campaigns[0]), 0, 0, 1, 30f, 90f);
		UnityEngine.Object.DestroyImmediate(manager.gameObject);
		string path = LocalPath("Career.rcsv");
		byte[] good = File.ReadAllBytes(path);
		if (_damage == "garbage")
			File.WriteAllBytes(path, Encoding.ASCII.GetBytes("not a save, just some bytes."));
		else if (_damage == "truncated")
			File.WriteAllBytes(path, new ArraySegment<byte>(good, 0, good.Length / 2).ToArray());
		else if (_damage == "empty")
			File.WriteAllBytes(path, new byte[0]);
		else
			WriteSaveVersion(path, 2);

		manager = StartSaveManager(manager.m_campaigns);
		RaceCampaignSave save = manager.GetSave(manager.m_campaigns[0]);
		Assert.Equal(100, RaceSave(save, 0, 0).BestPosition);
		Assert.Equal(new[] { false, true, true }, TourLocks(save));
		Assert.Empty(Engine.Exceptions);

		Finish(save, 0, 0, 2, 31f, 91f);
		manager = RestartSaveManager(manager);
		Assert.Equal(2, RaceSave(manager.GetSave(manager.m_campaigns[0]), 0, 0).BestPosition);
	}

	// The same save with another version number in its header (bytes 4 to 7 of the decrypted file).
	static void WriteSaveVersion(string _path, int _version)
	{
		TripleDES des = TripleDES.Create();
		byte[] plain = des.CreateDecryptor(Crypto.s_key, Crypto.s_IV).TransformFinalBlock(File.ReadAllBytes(_path), 0, (int)new FileInfo(_path).Length);
		BitConverter.GetBytes(_version).CopyTo(plain, 4);
		File.WriteAllBytes(_path, des.CreateEncryptor(Crypto.s_key, Crypto.s_IV).TransformFinalBlock(plain, 0, plain.Length));
	}

	//=== global unlocks, tied to the device

	static void RestartGlobalSave()
	{
		UnityEngine.Object.DestroyImmediate(GameObject.Find("__GlobalSave"));
	}

	[Fact]
	public void GlobalUnlocksAreKeptOnThisDeviceAndRefusedOnAnother()
	{
		Engine.DeviceUniqueIdentifier = "device-A";
		GlobalSave.UnlockVehicleStyle(6);
		GlobalSave.RevokeVehicleStyle(2);
		GlobalSave.UnlockPickupsStrategyGuide();
		RestartGlobalSave();
		Assert.True(File.Exists(LocalPath("GameData.gsv")));

		Assert.True(GlobalSave.IsVehicleStyleUnlocked(6));
		Assert.False(GlobalSave.IsVehicleStyleUnlocked(2));
		Assert.True(GlobalSave.IsPickupsStrategyGuideUnlocked());
		Assert.False(GlobalSave.IsTimeTrialStrategyGuideUnlocked());
		RestartGlobalSave();

		Engine.DeviceUniqueIdentifier = "device-B";
		Assert.False(GlobalSave.IsVehicleStyleUnlocked(6));
		Assert.True(GlobalSave.IsVehicleStyleUnlocked(2));
		Assert.False(GlobalSave.IsPickupsStrategyGuideUnlocked());
	}
	//=== settings over PlayerPrefs, and play tracking

	// A new launch: Settings loads PlayerPrefs again on first use.
	static void RelaunchSettings()
	{
		PlayerPrefs.Save();
		Relaunch(typeof(Settings), "m_loaded");
	}

	static GameObserver StartGameObserver()
	{
		GameObserver observer = new GameObject("GameObserver").AddComponent<GameObserver>();
		Engine.Frame();
		return observer;
	}

	[Fact]
	public void GameObserverCountsPlaysOfThisVersion()
	{
		StartGameObserver();
		Assert.Equal(AppSettings.Version, Settings.LastVersion);
		Assert.Equal(0, Settings.PlayedCount);

		RelaunchSettings();
		GameObserver observer = StartGameObserver();
		Assert.Equal(1, Settings.PlayedCount);
		observer.gameObject.SendMessage("OnApplicationPause", true);
		Assert.Equal(1, Settings.PlayedCount);
		observer.gameObject.SendMessage("OnApplicationPause", false);
		Assert.Equal(2, PlayerPrefs.GetInt("PlayedCount"));

		// An update: the count starts again.
		PlayerPrefs.SetString("LastVersion", "1.3.3");
		RelaunchSettings();
		StartGameObserver();
		Assert.Equal(0, Settings.PlayedCount);
		Assert.Equal("1.3.4.1", PlayerPrefs.GetString("LastVersion"));
	}

	// The stored vehicle style is clamped to the styles there are, and a locked one falls back to style 0.
	[Theory]
	[InlineData(3, 3)]
	[InlineData(5, 0)]
	[InlineData(9, 0)]
	[InlineData(-4, 0)]
	public void SettingsLoadFromPlayerPrefsAndValidateTheVehicleStyle(int _storedStyle, int _style)
	{
		PlayerPrefs.SetInt("VehicleStyleIndex", _storedStyle);
		PlayerPrefs.SetFloat("SoundVolume", 0.25f);
		PlayerPrefs.SetInt("VehicleColourIndex3", 1);
		PlayerPrefs.SetInt("DynamicCamera", 0);

		Assert.Equal(_style, Settings.VehicleStyleIndex);
		Assert.Equal(0.25f, Settings.SoundVolume);
		Assert.Equal(1, Settings.GetVehicleColourIndex(3));
		Assert.False(Settings.DynamicCamera);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void SettingsChangesAreSavedAndAnnounced()
	{
		int updates = 0;
		Settings.OnSettingsUpdated += (_sender, _args) => ++updates;
		Settings.MusicVolume = 0.5f;
		Settings.MusicVolume = 0.5f;
		Settings.SetVehicleColourIndex(2, 7);
		Settings.VehicleStyleIndex = 6;
		Assert.Equal(0, Settings.VehicleStyleIndex);
		GlobalSave.UnlockVehicleStyle(6);
		Settings.VehicleStyleIndex = 6;
		Settings.SetBool("ShownHelp", true);

		Assert.Equal(5, updates);
		RelaunchSettings();
		Assert.Equal(0.5f, Settings.MusicVolume);
		Assert.Equal(3, Settings.GetVehicleColourIndex(2));
		Assert.Equal(6, Settings.VehicleStyleIndex);
		Assert.True(Settings.GetBool("ShownHelp", false));
		Assert.Contains("Analytics: event Settings VehicleStyle=6, Unlocked=True", Engine.Logged);
	}
	//=== platform quality settings

	static string Rules(int _version, params string[] _rules)
	{
		return "{\"version\": " + _version + ", \"platformSettings\": [" + string.Join(", ", _rules) + "]}";
	}

	static string Rule(string _matches, string _settings)
	{
		return "{\"match\": [" + _matches + "], \"settings\": " + _settings + "}";
	}

	[Fact]
	public void PlatformSettingsComeFromResourcesWhileTheDownloadFails()
	{
		Engine.RegisterResource("slingshotsettings_android", new TextAsset(Rules(7,
			Rule("{}", "{\"frameRate\": 30, \"antiAliasing\": 2}"),
			Rule("{\"device\": \"Nexus 7\"}, {\"device\": \"PC\", \"resolution\": \"high\"}", "{\"particleEffects\": \"low\", \"clouds\": false, \"shaderLod\": \"Medium\"}"),
			Rule("{\"gpu\": \"Adreno 320\"}", "{\"windSnow\": false}"))));

		PlatformSettings.Init();
		PlatformSettings.ApplySettings();

		Assert.Equal(7, PlatformSettings.SettingsVersion);
		Assert.Equal(30, Application.targetFrameRate);
		Assert.Equal(0, QualitySettings.vSyncCount);
		Assert.Equal(2, QualitySettings.antiAliasing);
		Assert.Equal(PlatformSettings.ParticleDetail.Low, PlatformSettings.ParticleEffects);
		Assert.False(PlatformSettings.EnableClouds);
		Assert.Equal(200, Shader.globalMaximumLOD);
		Assert.True(WindSnow.s_windSnowEnabled);
		Assert.True(Shader.IsKeywordEnabled("DISABLE_CONSTANT_EXTRACTION"));
		Assert.Contains("Loading default platform settings", Engine.Logged);
		Assert.DoesNotContain("Retrieved live platform settings", Engine.Logged);
		Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "slingshotsettings.txt")));
	}

	[Fact]
	public void CachedPlatformSettingsComeBeforeResources()
	{
		Engine.RegisterResource("slingshotsettings_android", new TextAsset(Rules(7, Rule("{}", "{\"particleEffects\": \"Low\"}"))));
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "slingshotsettings.txt"), Rules(9, Rule("{}", "{\"particleEffects\": \"Medium\"}")));

		PlatformSettings.Init();

		Assert.Equal(9, PlatformSettings.SettingsVersion);
		Assert.Equal(PlatformSettings.ParticleDetail.Medium, PlatformSettings.ParticleEffects);
		Assert.Contains("Loading cached live platform settings", Engine.Logged);
		Assert.DoesNotContain("Loading default platform settings", Engine.Logged);
	}

	// A rule applies when every key of one of its match tables equals this device's value (case aside).
	[Theory]
	[InlineData("{}", 1280, true)]
	[InlineData("{\"device\": \"Nexus 7\"}", 1280, false)]
	[InlineData("{\"gpu\": \"Stand-in Renderer\", \"gpuVendor\": \"STAND-IN\"}", 1280, true)]
	[InlineData("{\"resolution\": \"high\"}", 1280, true)]
	[InlineData("{\"resolution\": \"medium\"}", 800, true)]
	[InlineData("{\"resolution\": \"extrahigh\"}", 1920, true)]
	[InlineData("{\"cpu\": \"arm\"}", 1280, false)]
	[InlineData("{\"device\": ", 1280, false)]
	public void PlatformRulesMatchTheDevice(string _match, int _screenWidth, bool _applied)
	{
		Screen.SetResolution(_screenWidth, 480, true);
		Engine.RegisterResource("slingshotsettings_android", new TextAsset(Rules(1, Rule(_match, "{\"particleEffects\": \"Low\"}"))));

		PlatformSettings.Init();

		Assert.Equal(_applied ? PlatformSettings.ParticleDetail.Low : PlatformSettings.ParticleDetail.High, PlatformSettings.ParticleEffects);
	}

	// Values are taken only for known keys and of the default's type (a whole number for an int, a name or number for an enum).
	[Theory]
	[InlineData("{\"maxBackbufferPixels\": 518400}", 960, 540)]
	[InlineData("{\"width\": 1024, \"height\": 576}", 1024, 576)]
	[InlineData("{\"width\": \"1024\", \"height\": 576}", 1280, 720)]
	public void PlatformSettingsValuesAndResolution(string _settings, int _width, int _height)
	{
		Engine.RegisterResource("slingshotsettings_android", new TextAsset(Rules(3,
			"{\"match\": {}, \"settings\": {\"clouds\": false}}",
			Rule("{}", "{\"particleEffects\": 1, \"clouds\": \"no\", \"fog\": true, \"disableSimd\": true}"),
			Rule("{}", _settings))));

		PlatformSettings.Init();
		PlatformSettings.ApplyResolution();

		Assert.Equal(_width, Screen.width);
		Assert.Equal(_height, Screen.height);
		Assert.Equal(PlatformSettings.ParticleDetail.Medium, PlatformSettings.ParticleEffects);
		Assert.True(PlatformSettings.EnableClouds);
		Assert.True(Platform.DisableSimd);
		Assert.Contains("Bad platformSettings entry", Engine.Logged);
		Assert.Contains("Unknown settings key 'fog'", Engine.Logged);
		Assert.Contains("Bad type for 'clouds: no", Engine.Logged);
	}
	//=== cloud saves

	// The game's CloudUtils offers no document store: saves stay local on every platform, and a cloud sync does nothing.
	[Fact]
	public void CloudSyncLeavesSavesLocalAsCloudUtilsHasNoStore()
	{
		Engine.Platform = RuntimePlatform.Android;
		SaveManager manager = StartSaveManager(Career());
		RaceCampaignSave save = manager.GetSave(manager.m_campaigns[0]);
		Finish(save, 0, 0, 1, 30f, 90f);

		save.CloudSync();
		GlobalSave.DoCloudSync();

		Assert.Contains("Save: Cloud saving is disabled", Engine.Logged);
		Assert.DoesNotContain(Engine.Logged, _line => _line.StartsWith("RCSave: Starting campaign download") || _line.Contains("copy file to cloud"));
		Assert.Empty(PlayGameServices.cloudData);
		Assert.True(File.Exists(LocalPath("Career.rcsv")));
	}

	// GPCloudStore, started as the Android layer would start it, keeps a save in Google Play games slots and
	// brings it back on a device that has none.
	[Fact]
	public void GPCloudStoreUploadsASaveAndDownloadsItOnAnotherDevice()
	{
		SaveManager manager = StartSaveManager(Career());
		Finish(manager.GetSave(manager.m_campaigns[0]), 0, 0, 1, 30.5f, 90f);
		byte[] local = File.ReadAllBytes(LocalPath("Career.rcsv"));

		GPCloudStore.Startup();
		Assert.False(GPCloudStore.documentStoreAvailable());
		PlayGameServices.authenticate();
		Assert.True(GPCloudStore.documentStoreAvailable());
		Assert.True(GPCloudStore.CopyFileToCloud(LocalPath("Career.rcsv"), "Career.rcsv"));
		Assert.Equal(1.0, PlayGameServices.cloudData[0].hashtableFromJson()["Career.rcsv"]);
		Assert.Equal(Convert.ToBase64String(local), PlayGameServices.cloudData[1]);

		// Another device: signed out, no files of its own, then started and signed in.
		PlayGameServices.signOut();
		Assert.False(GPCloudStore.isFileInCloud("Career.rcsv"));
		UnityEngine.Object.DestroyImmediate(manager.gameObject);
		Directory.Delete(Application.persistentDataPath, true);
		GPCloudStore.Shutdown();
		GPCloudStore.Startup();
		PlayGameServices.authenticate();

		string cloudPath = Path.Combine(GPCloudStore.documentsDirectory(), "Career.rcsv");
		Assert.True(GPCloudStore.isFileInCloud("Career.rcsv"));
		Assert.True(GPCloudStore.isFileDownloaded("Career.rcsv"));
		Assert.Equal(local, File.ReadAllBytes(cloudPath));
		File.Copy(cloudPath, LocalPath("Career.rcsv"));
		manager = StartSaveManager(manager.m_campaigns);
		Assert.Equal(30.5f, RaceSave(manager.GetSave(manager.m_campaigns[0]), 0, 0).BestLapTime);
	}

	// A slot named in the look-up table but empty in the cloud is dropped; only three slots hold files.
	[Fact]
	public void GPCloudStoreDropsEmptySlotsAndRunsOutOfSlots()
	{
		PlayGameServices.cloudData[0] = "{\"Career.rcsv\": 1, \"Gone.rcsv\": 2}";
		PlayGameServices.cloudData[1] = Convert.ToBase64String(Encoding.UTF8.GetBytes("career"));
		GPCloudStore.Startup();
		PlayGameServices.authenticate();

		Assert.True(GPCloudStore.documentStoreAvailable());
		Assert.True(GPCloudStore.isFileInCloud("Career.rcsv"));
		Assert.False(GPCloudStore.isFileInCloud("Gone.rcsv"));
		Assert.Equal("career", File.ReadAllText(Path.Combine(GPCloudStore.documentsDirectory(), "Career.rcsv")));

		Assert.True(GPCloudStore.addFile("GameData.gsv"));
		Assert.True(GPCloudStore.addFile("Bonus.rcsv"));
		Assert.False(GPCloudStore.addFile("Online.rcsv"));
		Assert.Contains(Engine.Logged, _line => _line.StartsWith("Warning: GPCloudStore:") && _line.Contains("Online.rcsv"));
		Assert.Equal(3, PlayGameServices.cloudData[0].hashtableFromJson().Count);

		GPCloudStore.evictFile("Bonus.rcsv");
		Assert.False(GPCloudStore.isFileInCloud("Bonus.rcsv"));
		Assert.True(GPCloudStore.addFile("Online.rcsv"));
		Assert.Equal(3.0, PlayGameServices.cloudData[0].hashtableFromJson()["Online.rcsv"]);
	}
}
