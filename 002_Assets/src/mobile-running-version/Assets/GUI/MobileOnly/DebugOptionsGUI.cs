/*
 * Debug options screen. Start copies the current Settings into the toggles, the vehicle radio
 * buttons and the volume sliders, and the private On handlers write changes back to Settings or
 * run debug actions. It also finds GameManager and TurnBasedMatchManager on the RaceControl-tagged
 * object and subscribes to the go-to-match event, which OnDestroy removes again.
 */
using UnityEngine;

[AddComponentMenu("GUI/Debug Options GUI")]
public class DebugOptionsGUI : MonoBehaviour
{
	private GameManager m_gameManager;

	public GameObject m_vehicleSelect;

	public UIStateToggleBtn m_dynamicCamera;

	public UIStateToggleBtn m_cameraTrackAI;

	public UIStateToggleBtn m_devFreeplay;

	public UISlider m_soundVolume;

	public UISlider m_musicVolume;

	private TurnBasedMatchManager m_turnBasedMatchManager;

	public void Start()
	{
		this.m_dynamicCamera.SetToggleState(Settings.DynamicCamera ? 1 : 0);
		this.m_cameraTrackAI.SetToggleState(Settings.DynamicCameraTrackAI ? 1 : 0);
		this.m_devFreeplay.SetToggleState(Settings.DevFreeplay ? 1 : 0);
		// Vehicle options are children of UIControllerVehicleSelect. A child without a UITextField
		// is a fixed choice matched by its label, and a child with one is a free-text entry.
		bool vehicleSelected = false;
		string vehicleType = Settings.VehicleType;
		GameObject vehicleSelect = GameObject.Find("UIControllerVehicleSelect");
		if (vehicleSelect != null)
		{
			int childCount = vehicleSelect.transform.GetChildCount();
			for (int i = 0; i != childCount; i++)
			{
				GameObject option = vehicleSelect.transform.GetChild(i).gameObject;
				UIRadioBtn radio = option.GetComponent<UIRadioBtn>();
				UITextField textField = option.GetComponentInChildren<UITextField>();
				if (textField == null)
				{
					// Only the first fixed label that equals the saved vehicle type gets selected.
					if (!vehicleSelected && radio.Text == vehicleType)
					{
						vehicleSelected = true;
						radio.Value = true;
					}
				}
				else
				{
					// Selected when no earlier fixed option matched. Its field shows the saved
					// type either way.
					if (!vehicleSelected)
						radio.Value = true;
					textField.Text = vehicleType;
				}
			}
		}
		if (this.m_soundVolume != null)
		{
			float soundVolume = Settings.SoundVolume;
			this.m_soundVolume.defaultValue = soundVolume;
			this.m_soundVolume.Value = soundVolume;
		}
		if (this.m_musicVolume != null)
		{
			float musicVolume = Settings.MusicVolume;
			this.m_musicVolume.defaultValue = musicVolume;
			this.m_musicVolume.Value = musicVolume;
		}
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceControl != null)
		{
			this.m_gameManager = raceControl.GetComponent<GameManager>();
			this.m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
		}
		// Subscribed only when RaceControl carried a TurnBasedMatchManager. OnDestroy removes an
		// equal delegate (same target and method), so the manager keeps no reference to this menu.
		if (this.m_turnBasedMatchManager != null)
			this.m_turnBasedMatchManager.OnGotoMatchEvent += new System.Action(this.OnGotoMatch);
	}

	private void OnDestroy()
	{
		if (this.m_turnBasedMatchManager != null)
			this.m_turnBasedMatchManager.OnGotoMatchEvent -= new System.Action(this.OnGotoMatch);
	}

	private void OnBackSelected()
	{
		if (this.m_gameManager != null)
		{
			this.m_gameManager.OnOptionsReturnToMainMenu();
			// Cleared so that a second back press does nothing.
			this.m_gameManager = null;
		}
	}

	private void OnToggleDynamicCamera()
	{
		// Toggle state 1 means on, and any other state means off.
		Settings.DynamicCamera = (this.m_dynamicCamera.StateNum == 1);
	}

	private void OnToggleCameraTrackAI()
	{
		Settings.DynamicCameraTrackAI = (this.m_cameraTrackAI.StateNum == 1);
	}

	private void OnToggleDevFreeplay()
	{
		Settings.DevFreeplay = (this.m_devFreeplay.StateNum == 1);
	}

	private void OnRunSoakTest()
	{
		Application.LoadLevel("SoakTest");
	}

	private void OnSelectVehicle()
	{
		GameObject vehicleSelect = GameObject.Find("UIControllerVehicleSelect");
		if (vehicleSelect != null)
		{
			int childCount = vehicleSelect.transform.GetChildCount();
			for (int i = 0; i != childCount; i++)
			{
				GameObject option = vehicleSelect.transform.GetChild(i).gameObject;
				UIRadioBtn radio = option.GetComponent<UIRadioBtn>();
				// Takes the first selected option: a free-text entry saves its typed Content, and
				// a fixed one saves its label.
				if (radio && radio.Value)
				{
					UITextField textField = option.GetComponentInChildren<UITextField>();
					if (textField != null)
						Settings.VehicleType = textField.Content;
					else
						Settings.VehicleType = radio.Text;
					break;
				}
			}
		}
	}

	private void OnDebugMenuSelected()
	{
		GameObject[] raceControls = GameObject.FindGameObjectsWithTag("RaceControl");
		if (raceControls != null)
		{
			for (int i = 0; i < raceControls.Length; i++)
			{
				GameObject raceControl = raceControls[i];
				UnityEngine.Object.Destroy(raceControl);
			}
		}
		Application.LoadLevel("Menu");
	}

	private void OnDisableLocksSelected()
	{
		RaceCampaignSave.DisableAllLocks();
	}

	private void OnUpdateSoundVolume()
	{
		Settings.SoundVolume = this.m_soundVolume.Value;
	}

	private void OnUpdateMusicVolume()
	{
		Settings.MusicVolume = this.m_musicVolume.Value;
	}

	private void OnResetAchievements()
	{
		// Looks for a SocialManager on a RaceControl-tagged object and does nothing if none is
		// found.
		SocialManager socialManager = GameObjectUtils.FindComponentWithTag<SocialManager>("RaceControl");
		if (socialManager != null)
			socialManager.ResetAllAchievements();
	}

	private void OnResetReview()
	{
		RateAppPrompt.Reset();
	}

	private void OnRestoreTransactions()
	{
		InAppPurchaseManager instance = InAppPurchaseManager.Get;
		if (instance != null)
			instance.RestoreCompletedTransactions(null);
	}

	private void OnEasyCaptureSelected()
	{
		// Capture mode unlocks all campaign content, hides the pause-menu options, removes the FPS
		// display object and suppresses the FPS display on the title screen.
		RaceCampaignSave.DisableAllLocks();
		InRacePause.HidePauseMenuOptions = true;
		GameObject gameObject = GameObject.Find("__FPSDisplay");
		if (gameObject != null)
			UnityEngine.Object.Destroy(gameObject);
		TitleScreenGUI.SuppressFPS = true;
	}

	private void OnAsyncMultiplayerTest()
	{
		// Starts matchmaking only where turn-based matches are supported.
		if (this.m_turnBasedMatchManager.IsSupported)
		{
			Debug.Log("Async: Finding match");
			this.m_turnBasedMatchManager.FindMatch();
		}
	}

	private void OnGotoMatch()
	{
		Debug.Log("Multiplay: Started new match");
		// A match with no races yet, where it is this player's turn, goes to level selection.
		// Otherwise the match view opens.
		if (this.m_turnBasedMatchManager.CurrentMatchData.NumRaces == 0 && this.m_turnBasedMatchManager.IsCurrentPlayersTurn())
			Application.LoadLevel("AsyncLevelSelectTest");
		else
			Application.LoadLevel("AsyncMatchViewTest");
	}
}
