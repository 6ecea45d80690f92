using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/Options Screen")]
[RequireComponent(typeof(AudioSource))]
public class PipeGUI_OptionsScreen : MonoBehaviour
{
	private const float c_audioLoopTimeout = 0.5f;	// Amount of time to keep looping audio when a slider is moved.

	// Cached objects.
	private GameManager m_gameManager;
	private AudioSource m_audio;
	private bool m_insideIAPBlock;

	// Sliders.
	public UISlider m_soundVolume;
	public UISlider m_musicVolume;
	
	// Toggles.
	public UIStateToggleBtn m_inRaceMusic;
	public UIStateToggleBtn m_playerMarker;
	public UIStateToggleBtn m_playerColour;
	public UIStateToggleBtn m_flipRaceGUI;
	public UIStateToggleBtn m_movieCapture;

	// Confirmation dialog.
	public PipeGUI_InstructorYesNo m_confirmationDialog;
	
	// Available languages.
	public LanguageCode[] m_languages;
	public SpriteText m_languageText;
	
	// These are specific to the desktop build.
	[SerializeField] private GameObject m_restoreIAPButton;
	[SerializeField] private GameObject m_debugButton;
	
	// Screen captures.
	[SerializeField] private GameObject m_kamcordPrefab = null;

	// Called before the first update.
	private IEnumerator Start()
	{
		float soundVolume = Settings.SoundVolume;
		// Setting the default as well as the value makes the saved volume the slider's reset
		// point.
		m_soundVolume.defaultValue = soundVolume;
		m_soundVolume.Value = soundVolume;
		
		float musicVolume = Settings.MusicVolume;
		m_musicVolume.defaultValue = musicVolume;
		m_musicVolume.Value = musicVolume;

		m_inRaceMusic.SetToggleState(Settings.InRaceMusic ? 1 : 0);
		
		if (m_playerMarker != null)
		{
			m_playerMarker.SetToggleState(Settings.HighlightPlayer ? 1 : 0);
		}
		
		if (m_playerColour != null)
		{
			m_playerColour.SetToggleState(Settings.PlayerColour);
		}

		if (m_flipRaceGUI != null)
		{
			m_flipRaceGUI.SetToggleState(Settings.RaceButtonOnRight ? 1 : 0);
		}
		
		if (m_movieCapture != null)
		{
			if (KamcordGameSettings.CanBeEnabled == false)
			{
				// When capture is unsupported, the whole toggle row, meaning the toggle's parent,
				// is removed.
				Destroy(m_movieCapture.transform.parent.gameObject);
				m_movieCapture = null; // Just to be safe.
			}
			else
			{
				m_movieCapture.SetToggleState(Settings.KamcordEnabled ? 1 : 0);
			}
		}
		
		GameObject go2 = GameObject.FindGameObjectWithTag("RaceControl");
		if (go2 != null)
		{
			m_gameManager = go2.GetComponent<GameManager>();
		}

		GameObject go3 = GameObject.Find("PersistentGUI");
		if (go3 != null)
		{
			PersistentGUI gui = go3.GetComponent<PersistentGUI>();
			if (gui != null)
			{
			}
		}

		if (m_restoreIAPButton != null)
		{
			m_restoreIAPButton.SetActiveRecursively(false);
		}
		if (m_debugButton != null)
		{
			m_debugButton.SetActiveRecursively(false);
		}

		// Wait a frame to initialize the audio object.
		yield return null;

		// Taken one frame later, so slider moves in the first frame play no sound.
		m_audio = audio;
	}
	
	// Called when the "Reset Game Data" button is clicked.
	private void OnResetGameSelected()
	{
		// Cancel passes null, so declining does nothing beyond closing.
		StartCoroutine(m_confirmationDialog.DisplayAndWait(Language.Get("ID_ConfirmReset"), OnConfirmResetGame, null));
	}
	
	// Called when the "Reset Game Data" menu is confirmed.
	private void OnConfirmResetGame(UnityEngine.Object _dialog)
	{
		SaveManager saveManager = SaveManager.Find();
		if (saveManager != null)
		{
			saveManager.ResetSaveData();
		}
	}
	
	// Called when the credits are selected.
	private void OnCreditsSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.OnCreditsSelected();
			// Cleared after use so a second click cannot trigger another transition.
			m_gameManager = null;
		}
	}
	
	// Called when the language string is selected.
	private void OnLanguageSelected()
	{
		// Find the current language and select the next one in the list.
		LanguageCode language = Language.CurrentLanguage();
		// Cycles to the next listed language, wrapping at the end. With three languages, index 2
		// goes to 0. If the current language is not listed, nothing happens.
		for (int iii = 0; iii < m_languages.Length; ++iii)
		{
			if (language == m_languages[iii])
			{
				// The loop index is advanced here; the break below stops the loop from using it
				// again.
				if (++iii >= m_languages.Length)
				{
					iii = 0;
				}
				
				// Switch the language and then reload the options scene.
				Language.SwitchLanguage(m_languages[iii]);
				
				// Save the preferences.
				PlayerPrefs.Save();
				
				// Cancelling first means rapid taps reload only once, 0.25 s after the last tap.
				CancelInvoke("ReloadLevel");
				Invoke("ReloadLevel", 0.25f);
				break;
			}
		}
	}
	
	private void ReloadLevel()
	{
		if (m_gameManager != null)
		{
			m_gameManager.OnOptionsSelected();
		}
		else
		{
			// Without a game manager, the options scene is loaded directly.
			Application.LoadLevel("OptionsScreen");
		}
	}
	
	// Called when the back arrow is clicked.
	private void OnBackSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.OnOptionsReturnToMainMenu();
			m_gameManager = null;
		}
	}
	
	// Called when the debug options button is clicked.
	private void OnDebugOptionsSelected()
	{
	}
	
	// Called when the disable locking mechanism is clicked.
	private void OnDisableLocksSelected()
	{
		RaceCampaignSave.DisableAllLocks();
	}
	
	// Called when the sound volume is updated.
	private void OnUpdateSoundVolume()
	{
		Settings.SoundVolume = m_soundVolume.Value;
		AudioListener.volume = m_soundVolume.Value;
		
		if (m_audio != null)
		{
			// Plays audio.
			m_audio.loop = true;
			// Each slider move pushes the stop back by c_audioLoopTimeout. Looping ends 0.5 s
			// after the last move and the clip then finishes normally.
			MonoBehaviourUtils.ReInvoke(this, "StopAudioLooping", c_audioLoopTimeout);
			if (m_audio.isPlaying == false)
			{
				m_audio.Play();
			}
		}
	}
	
	// Called when the audio timeout expires.
	private void StopAudioLooping()
	{
		if (m_audio != null)
		{
			m_audio.loop = false;
		}
	}
	
	// Called when the music volume is updated.
	private void OnUpdateMusicVolume()
	{
		Settings.MusicVolume = m_musicVolume.Value;
	}

	// Called when the in-race music toggle is updated.
	private void OnUpdateInRaceMusicToggle()
	{
		// State 1 means on; any other state means off.
		Settings.InRaceMusic = m_inRaceMusic.StateNum == 1;
	}
	
	// Called when the player marker is updated.
	private void OnUpdatePlayerMarkerToggle()
	{
		Settings.HighlightPlayer = m_playerMarker.StateNum == 1;
	}
	
	// Called when the flip race GUI is updated.
	private void OnUpdateFlipRaceGUIToggle()
	{
		Settings.RaceButtonOnRight = m_flipRaceGUI.StateNum == 1;
	}

	// Called when the player colour toggle is updated.
	private void OnUpdatePlayerColour()
	{
		// Stores the raw toggle state index, not a bool.
		Settings.PlayerColour = m_playerColour.StateNum;
	}

	// Called when the movie capture is toggled.
	private void OnUpdateMovieCaptureToggle()
	{
		Settings.KamcordEnabled = (m_movieCapture.StateNum == 1);
		StartCoroutine(ManageKamcord());
	}
	
	// Updates whether or not Kamcord is running.
	// Waiting for two frames before running the Kamcord instance to ensure that the Kamcord instance deinitializes properly.
	private IEnumerator ManageKamcord()
	{
		GameObject kamcordObject = GameObject.Find("KamcordPrefab");
		if (Settings.KamcordEnabled)
		{
			if (kamcordObject == null)
			{
				// Settings are re-initialised and applied before creation. The two-frame wait
				// comes before instantiating.
				KamcordGameSettings.Init();
				ScreenSettings.Apply();
				yield return null;
				yield return null;
				Instantiate(m_kamcordPrefab);
			}
		}
		else
		{
			if (kamcordObject != null)
			{
				// Destroy completes at end of frame, so two frames pass before settings are
				// re-initialised.
				Destroy(kamcordObject);
				yield return null;
				yield return null;
				
				KamcordGameSettings.Init();
				ScreenSettings.Apply();
			}
		}
	}
	
	// Restores the In-App Purchases.
	private void OnRestoreIAP()
	{
		InAppPurchaseManager iapm = InAppPurchaseManager.Get;
		if (iapm != null)
		{
		}
	}
	
	// Called when the In-App Purchases restore action is complete.
	private void OnRestoreIAPComplete(bool _success)
	{
	}
}
