/*
 * Holds player preferences in static fields that are backed by Unity PlayerPrefs and loaded on
 * first use. Every typed property, and every generic Get/Set helper, calls LazyLoad first, so Load
 * runs once before any value is read or written. A setter acts only when the new value differs
 * from the stored one. A change goes through SettingsUpdated, which runs Validate, writes every
 * typed field back to PlayerPrefs, flushes them, and then raises OnSettingsUpdated. The generic
 * helpers write arbitrary keys directly and trigger the same full save and notification.
 */
using System;
using UnityEngine;

// Acts as a persistent store of settings across levels, updates as data gets changed

public static class Settings
{
	/// <summary>
	/// Stays false until LazyLoad has run Load once. Nothing in this class resets it.
	/// </summary>
	private static bool m_loaded = false;
	/// <summary>
	/// These initialisers also serve as defaults, because Load passes each field's current value as
	/// the PlayerPrefs fallback. A key that was never saved keeps the value given here.
	/// </summary>
	private static bool m_cameraTrackAIPlayers = false;
	private static bool m_devFreeplay = false;
	private static bool m_freePlayEnableAIs = false;
	private static string m_vehicleType = "Default";
	private static bool m_dynamicCamera = true;
	private static int m_freePlayNumPlayers = 1;
	private static int m_freePlayNumLaps = -1;
	private static float m_soundVolume = 1f;
	private static float m_musicVolume = 1f;
	private static bool m_cloudSync = true;
	private static bool m_inRaceMusic = true;
	private static bool m_highlightPlayer = true;
	private static TouchInputManager.SinglePlayerMode m_singlePlayerInputMode = TouchInputManager.SinglePlayerMode.Screen;
	private static string m_lastVersion = string.Empty;
	private static int m_playedCount = 0;
	private static RatedType m_rated = RatedType.NotYetRated;
	private static bool m_raceButtonOnRight = false;
	/// <summary>
	/// A negative value tells Load that there is no stored style, so it falls back to the
	/// "PlayerColour" key before clamping into 0..VehicleFactory.NumStyles-1.
	/// </summary>
	private static int m_vehicleStyleIndex = -1;
	/// <summary>
	/// Holds one colour slot per vehicle style index, and each slot is saved under the key
	/// "VehicleColourIndex" plus its position (0 to 8). Get and set throw for any index outside
	/// 0..8.
	/// </summary>
	private static int[] m_vehicleColourIndices = new int[]{ 0, 1, 2, 3, 1, 0, 3, 2, 0 };
	private static float m_timeSinceReviewPrompt = 0f;
	private static bool m_reviewOffered = false;
	private static bool m_kamcordEnabled = true;

	public enum RatedType
	{
		NotYetRated,
		HasRated,
		WillNotRate
	}

	/// <summary>
	/// Raised with a null sender and null arguments, and only after the changed values have been
	/// written and flushed.
	/// </summary>
	public static event EventHandler OnSettingsUpdated;

	public static bool DynamicCamera
	{
		get
		{
			LazyLoad();
			return m_dynamicCamera;
		}
		set
		{
			LazyLoad();
			// Assigning the value already stored does nothing: no save and no event. The other
			// setters follow the same pattern.
			if(m_dynamicCamera != value)
			{
				m_dynamicCamera = value;
				SettingsUpdated();
			}
		}
	}

	public static bool DynamicCameraTrackAI
	{
		get
		{
			LazyLoad();
			return m_cameraTrackAIPlayers;
		}
		set
		{
			LazyLoad();
			if(m_cameraTrackAIPlayers != value)
			{
				m_cameraTrackAIPlayers = value;
				SettingsUpdated();
			}
		}
	}

	public static bool DevFreeplay
	{
		get
		{
			LazyLoad();
			return m_devFreeplay;
		}
		set
		{
			LazyLoad();
			if(m_devFreeplay != value)
			{
				m_devFreeplay = value;
				SettingsUpdated();
			}
		}
	}

	public static string VehicleType
	{
		get
		{
			LazyLoad();
			return m_vehicleType;
		}
		set
		{
			LazyLoad();
			if(m_vehicleType != value)
			{
				m_vehicleType = value;
				SettingsUpdated();
			}
		}
	}

	public static int FreePlayNumPlayers
	{
		get
		{
			LazyLoad();
			return m_freePlayNumPlayers;
		}
		set
		{
			LazyLoad();
			if(m_freePlayNumPlayers != value)
			{
				m_freePlayNumPlayers = value;
				SettingsUpdated();
			}
		}
	}

	public static int FreePlayNumLaps
	{
		get
		{
			LazyLoad();
			return m_freePlayNumLaps;
		}
		set
		{
			LazyLoad();
			if(m_freePlayNumLaps != value)
			{
				m_freePlayNumLaps = value;
				SettingsUpdated();
			}
		}
	}

	public static bool FreePlayEnableAIs
	{
		get
		{
			LazyLoad();
			return m_freePlayEnableAIs;
		}
		set
		{
			LazyLoad();
			if(m_freePlayEnableAIs != value)
			{
				m_freePlayEnableAIs = value;
				SettingsUpdated();
			}
		}
	}

	public static float SoundVolume
	{
		get
		{
			LazyLoad();
			return m_soundVolume;
		}
		set
		{
			LazyLoad();
			// This is an exact float comparison, so even a tiny difference rewrites every setting.
			if(m_soundVolume != value)
			{
				m_soundVolume = value;
				SettingsUpdated();
			}
		}
	}

	public static float MusicVolume
	{
		get
		{
			LazyLoad();
			return m_musicVolume;
		}
		set
		{
			LazyLoad();
			if(m_musicVolume != value)
			{
				m_musicVolume = value;
				SettingsUpdated();
			}
		}
	}

	public static bool CloudSync
	{
		get
		{
			LazyLoad();
			return m_cloudSync;
		}
		set
		{
			LazyLoad();
			if(m_cloudSync != value)
			{
				m_cloudSync = value;
				SettingsUpdated();
			}
		}
	}

	public static bool InRaceMusic
	{
		get
		{
			LazyLoad();
			return m_inRaceMusic;
		}
		set
		{
			LazyLoad();
			if(m_inRaceMusic != value)
			{
				m_inRaceMusic = value;
				SettingsUpdated();
			}
		}
	}

	public static bool HighlightPlayer
	{
		get
		{
			LazyLoad();
			return m_highlightPlayer;
		}
		set
		{
			LazyLoad();
			if(m_highlightPlayer != value)
			{
				m_highlightPlayer = value;
				SettingsUpdated();
			}
		}
	}

	/// <summary>
	/// Reads or writes the colour slot of the current VehicleStyleIndex. Reading that property
	/// triggers LazyLoad before the array is touched.
	/// </summary>
	public static int PlayerColour
	{
		get
		{
			return GetVehicleColourIndex(VehicleStyleIndex);
		}
		set
		{
			SetVehicleColourIndex(VehicleStyleIndex, value);
		}
	}

	public static TouchInputManager.SinglePlayerMode SinglePlayerInputMode
	{
		get
		{
			LazyLoad();
			return m_singlePlayerInputMode;
		}
		set
		{
			LazyLoad();
			if(m_singlePlayerInputMode != value)
			{
				m_singlePlayerInputMode = value;
				SettingsUpdated();
			}
		}
	}

	public static string LastVersion
	{
		get
		{
			LazyLoad();
			return m_lastVersion;
		}
		set
		{
			LazyLoad();
			if(m_lastVersion != value)
			{
				m_lastVersion = value;
				SettingsUpdated();
			}
		}
	}

	public static int PlayedCount
	{
		get
		{
			LazyLoad();
			return m_playedCount;
		}
		set
		{
			LazyLoad();
			if(m_playedCount != value)
			{
				m_playedCount = value;
				SettingsUpdated();
			}
		}
	}

	public static RatedType Rated
	{
		get
		{
			LazyLoad();
			return m_rated;
		}
		set
		{
			LazyLoad();
			if(m_rated != value)
			{
				m_rated = value;
				SettingsUpdated();
			}
		}
	}

	public static bool RaceButtonOnRight
	{
		get
		{
			LazyLoad();
			return m_raceButtonOnRight;
		}
		set
		{
			LazyLoad();
			if(m_raceButtonOnRight != value)
			{
				m_raceButtonOnRight = value;
				SettingsUpdated();
			}
		}
	}

	public static int VehicleStyleIndex
	{
		get
		{
			LazyLoad();
			return m_vehicleStyleIndex;
		}
		set
		{
			LazyLoad();
			if(m_vehicleStyleIndex != value)
			{
				m_vehicleStyleIndex = value;
				// The event is logged before SettingsUpdated runs Validate. If the chosen style is
				// locked, the logged index can therefore differ from the 0 that ends up stored.
				Analytics.LogEvent("Settings",
								   "VehicleStyle",
								   value.ToString(),
								   "Unlocked",
								   GlobalSave.IsVehicleStyleUnlocked(value).ToString());
				SettingsUpdated();
			}
		}
	}

	public static float TimeSinceReviewPrompt
	{
		get
		{
			LazyLoad();
			return m_timeSinceReviewPrompt;
		}
		set
		{
			LazyLoad();
			if(m_timeSinceReviewPrompt != value)
			{
				m_timeSinceReviewPrompt = value;
				SettingsUpdated();
			}
		}
	}

	public static bool ReviewOffered
	{
		get
		{
			LazyLoad();
			return m_reviewOffered;
		}
		set
		{
			LazyLoad();
			if(m_reviewOffered != value)
			{
				m_reviewOffered = value;
				SettingsUpdated();
			}
		}
	}

	public static bool KamcordEnabled
	{
		get
		{
			LazyLoad();
			return m_kamcordEnabled;
		}
		set
		{
			LazyLoad();
			if(m_kamcordEnabled != value)
			{
				m_kamcordEnabled = value;
				SettingsUpdated();
			}
		}
	}

	public static int GetVehicleColourIndex(int _vehicleIndex)
	{
		LazyLoad();
		return m_vehicleColourIndices[_vehicleIndex];
	}

	public static void SetVehicleColourIndex(int _vehicleIndex, int _colourIndex)
	{
		LazyLoad();
		// The raw value is compared, but the clamped value is stored. For example, if slot 0 holds
		// 3 and 7 is passed, the values differ, 7 is clamped to 3, and a save and event still
		// happen.
		if(m_vehicleColourIndices[_vehicleIndex] != _colourIndex)
		{
			m_vehicleColourIndices[_vehicleIndex] = Mathf.Clamp(_colourIndex, 0, 3);
			SettingsUpdated();
		}
	}
	
	public static bool GetBool(string name, bool def)
	{
		LazyLoad();
		// Bools are stored as ints, and any nonzero stored int reads as true.
		return PlayerPrefs.GetInt(name, def ? 1 : 0) != 0;
	}
	
	public static void SetBool(string name, bool val)
	{
		LazyLoad();
		int intVal = val ? 1 : 0;
		// The HasKey check makes the first write of a key always persist. Without it, writing 0 to
		// a missing key would match GetInt's implicit default and be skipped.
		if(!PlayerPrefs.HasKey(name) || PlayerPrefs.GetInt(name) != intVal)
		{
			PlayerPrefs.SetInt(name, intVal);
			// SettingsUpdated also rewrites all typed fields and calls PlayerPrefs.Save, which
			// flushes this key as well.
			SettingsUpdated();
		}
	}
	
	public static int GetInt(string name, int def)
	{
		LazyLoad();
		return PlayerPrefs.GetInt(name, def);
	}
	
	public static void SetInt(string name, int val)
	{
		LazyLoad();
		if(!PlayerPrefs.HasKey(name) || PlayerPrefs.GetInt(name) != val)
		{
			PlayerPrefs.SetInt(name, val);
			SettingsUpdated();
		}
	}
	
	public static string GetString(string name, string def)
	{
		LazyLoad();
		return PlayerPrefs.GetString(name, def);
	}
	
	public static void SetString(string name, string val)
	{
		LazyLoad();
		if(!PlayerPrefs.HasKey(name) || PlayerPrefs.GetString(name) != val)
		{
			PlayerPrefs.SetString(name, val);
			SettingsUpdated();
		}
	}
	
	/// <summary>
	/// Reads the field directly and does not call LazyLoad. It replaces a locked style with 0 but
	/// neither saves nor raises the event itself; its callers handle that.
	/// </summary>
	public static void Validate()
	{
		if(!GlobalSave.IsVehicleStyleUnlocked(m_vehicleStyleIndex))
		{
			Debug.Log("Vehicle style " + m_vehicleStyleIndex + " is locked");
			m_vehicleStyleIndex = 0;
		}
	}

	/// <summary>
	/// Validate runs before Save so that a corrected style is what gets persisted. The event fires
	/// last, so listeners see values that are already stored.
	/// </summary>
	static void SettingsUpdated()
	{
		Validate();
		Save();
		if(OnSettingsUpdated != null)
		{
			OnSettingsUpdated(null, null);
		}
	}

	/// <summary>
	/// Writes every typed field, not just the one that changed. PlayerPrefs.Save then flushes them
	/// all to storage.
	/// </summary>
	static void Save()
	{
		PlayerPrefs.SetInt("DynamicCamera", m_dynamicCamera?1:0);
		PlayerPrefs.SetInt("DynamicCameraTrackAI", m_cameraTrackAIPlayers?1:0);
		PlayerPrefs.SetInt("DevFreeplay", m_devFreeplay?1:0);
		PlayerPrefs.SetString("VehicleType", m_vehicleType);
		PlayerPrefs.SetInt("CloudSync", m_cloudSync?1:0);
		PlayerPrefs.SetInt("FreePlayNumPlayers", m_freePlayNumPlayers);
		PlayerPrefs.SetInt("FreePlayNumLaps", m_freePlayNumLaps);
		PlayerPrefs.SetInt("FreePlayEnableAIs", m_freePlayEnableAIs?1:0);
		PlayerPrefs.SetFloat("SoundVolume", m_soundVolume);
		PlayerPrefs.SetFloat("MusicVolume", m_musicVolume);
		PlayerPrefs.SetInt("InRaceMusic", m_inRaceMusic?1:0);
		PlayerPrefs.SetInt("HighlightPlayer", m_highlightPlayer?1:0);
		PlayerPrefs.SetInt("SinglePlayerInputMode", (int)m_singlePlayerInputMode);
		PlayerPrefs.SetString("LastVersion", m_lastVersion);
		PlayerPrefs.SetInt("PlayedCount", m_playedCount);
		PlayerPrefs.SetInt("Rated", (int)m_rated);
		PlayerPrefs.SetInt("RaceButtonOnRight", m_raceButtonOnRight ? 1 : 0);
		PlayerPrefs.SetInt("VehicleStyleIndex", m_vehicleStyleIndex);
		PlayerPrefs.SetFloat("TimeSinceReviewPrompt", m_timeSinceReviewPrompt);
		PlayerPrefs.SetInt("ReviewOffered", m_reviewOffered ? 1 : 0);
		PlayerPrefs.SetInt("KamcordEnabled", m_kamcordEnabled ? 1 : 0);
		for(int colourIndexIndex = 0; colourIndexIndex < m_vehicleColourIndices.Length; ++colourIndexIndex)
		{
			PlayerPrefs.SetInt("VehicleColourIndex" + colourIndexIndex, m_vehicleColourIndices[colourIndexIndex]);
		}
		PlayerPrefs.Save();
	}

	static void Load()
	{
		// Each read falls back to the field's current value, so an absent key leaves the
		// initialiser's default in place.
		m_dynamicCamera = PlayerPrefs.GetInt("DynamicCamera", m_dynamicCamera?1:0) != 0;
		m_cameraTrackAIPlayers = PlayerPrefs.GetInt("DynamicCameraTrackAI", m_cameraTrackAIPlayers?1:0) != 0;
		m_devFreeplay = PlayerPrefs.GetInt("DevFreeplay", m_devFreeplay?1:0) != 0;
		m_vehicleType = PlayerPrefs.GetString("VehicleType", m_vehicleType);
		m_cloudSync = PlayerPrefs.GetInt("CloudSync", m_cloudSync?1:0) != 0;
		// Read only as a fallback for the style index below. Save never writes this key.
		int playerColour = PlayerPrefs.GetInt("PlayerColour", 0);
		m_freePlayNumPlayers = PlayerPrefs.GetInt("FreePlayNumPlayers", m_freePlayNumPlayers);
		m_freePlayNumLaps = PlayerPrefs.GetInt("FreePlayNumLaps", m_freePlayNumLaps);
		m_freePlayEnableAIs = PlayerPrefs.GetInt("FreePlayEnableAIs", m_freePlayEnableAIs?1:0) != 0;
		m_soundVolume = PlayerPrefs.GetFloat("SoundVolume", m_soundVolume);
		m_musicVolume = PlayerPrefs.GetFloat("MusicVolume", m_musicVolume);
		m_inRaceMusic = PlayerPrefs.GetInt("InRaceMusic", m_inRaceMusic?1:0) != 0;
		m_highlightPlayer = PlayerPrefs.GetInt("HighlightPlayer", m_highlightPlayer?1:0) != 0;
		// Enums are stored as their underlying int and cast back here.
		m_singlePlayerInputMode = (TouchInputManager.SinglePlayerMode)PlayerPrefs.GetInt("SinglePlayerInputMode", (int)m_singlePlayerInputMode);
		m_lastVersion = PlayerPrefs.GetString("LastVersion", m_lastVersion);
		m_playedCount = PlayerPrefs.GetInt("PlayedCount", m_playedCount);
		m_rated = (RatedType)PlayerPrefs.GetInt("Rated", (int)m_rated);
		m_raceButtonOnRight = PlayerPrefs.GetInt("RaceButtonOnRight", m_raceButtonOnRight ? 1 : 0) != 0;
		// On a first run there is no "VehicleStyleIndex" key and the field is -1, so the fallback
		// is playerColour (0 if that key is also absent). The result is then clamped; for example,
		// a stored 5 with four styles becomes 3.
		m_vehicleStyleIndex = Mathf.Clamp(PlayerPrefs.GetInt("VehicleStyleIndex", m_vehicleStyleIndex < 0 ? playerColour : m_vehicleStyleIndex), 0, VehicleFactory.NumStyles - 1);
		m_timeSinceReviewPrompt = PlayerPrefs.GetFloat("TimeSinceReviewPrompt", m_timeSinceReviewPrompt);
		m_reviewOffered = PlayerPrefs.GetInt("ReviewOffered", m_reviewOffered ? 1 : 0) != 0;
		m_kamcordEnabled = PlayerPrefs.GetInt("KamcordEnabled", m_kamcordEnabled ? 1 : 0) != 0;
		for(int colourIndexIndex = 0; colourIndexIndex < m_vehicleColourIndices.Length; ++colourIndexIndex)
		{
			// Unlike SetVehicleColourIndex, loaded colour values are not clamped.
			m_vehicleColourIndices[colourIndexIndex] = PlayerPrefs.GetInt("VehicleColourIndex" + colourIndexIndex, m_vehicleColourIndices[colourIndexIndex]);
		}
	}

	/// <summary>
	/// m_loaded is set before Validate runs, so any Settings access reached during Validate does
	/// not run Load again.
	/// </summary>
	static void LazyLoad()
	{
		if(!m_loaded)
		{
			Load();
			m_loaded = true;
			Validate();
		}
	}
}
