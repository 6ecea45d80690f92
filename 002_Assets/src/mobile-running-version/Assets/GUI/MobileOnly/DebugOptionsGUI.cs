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
		bool flag = false;
		string vehicleType = Settings.VehicleType;
		GameObject gameObject = GameObject.Find("UIControllerVehicleSelect");
		if (gameObject != null)
		{
			int childCount = gameObject.transform.GetChildCount();
			for (int i = 0; i != childCount; i++)
			{
				GameObject gameObject2 = gameObject.transform.GetChild(i).gameObject;
				UIRadioBtn component = gameObject2.GetComponent<UIRadioBtn>();
				UITextField componentInChildren = gameObject2.GetComponentInChildren<UITextField>();
				if (componentInChildren == null)
				{
					if (!flag && component.Text == vehicleType)
					{
						flag = true;
						component.Value = true;
					}
				}
				else
				{
					if (!flag)
						component.Value = true;
					componentInChildren.Text = vehicleType;
				}
			}
		}
		if (this.m_soundVolume != null)
		{
			float num = Settings.SoundVolume;
			this.m_soundVolume.defaultValue = num;
			this.m_soundVolume.Value = num;
		}
		if (this.m_musicVolume != null)
		{
			float num2 = Settings.MusicVolume;
			this.m_musicVolume.defaultValue = num2;
			this.m_musicVolume.Value = num2;
		}
		GameObject gameObject3 = GameObject.FindGameObjectWithTag("RaceControl");
		if (gameObject3 != null)
		{
			this.m_gameManager = gameObject3.GetComponent<GameManager>();
			this.m_turnBasedMatchManager = gameObject3.GetComponent<TurnBasedMatchManager>();
		}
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
			this.m_gameManager = null;
		}
	}

	private void OnToggleDynamicCamera()
	{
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
		GameObject gameObject = GameObject.Find("UIControllerVehicleSelect");
		if (gameObject != null)
		{
			int childCount = gameObject.transform.GetChildCount();
			for (int i = 0; i != childCount; i++)
			{
				GameObject gameObject2 = gameObject.transform.GetChild(i).gameObject;
				UIRadioBtn component = gameObject2.GetComponent<UIRadioBtn>();
				if (component && component.Value)
				{
					UITextField componentInChildren = gameObject2.GetComponentInChildren<UITextField>();
					if (componentInChildren != null)
						Settings.VehicleType = componentInChildren.Content;
					else
						Settings.VehicleType = component.Text;
					break;
				}
			}
		}
	}

	private void OnDebugMenuSelected()
	{
		GameObject[] array = GameObject.FindGameObjectsWithTag("RaceControl");
		if (array != null)
		{
			GameObject[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				GameObject obj = array2[i];
				UnityEngine.Object.Destroy(obj);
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
		RaceCampaignSave.DisableAllLocks();
		InRacePause.HidePauseMenuOptions = true;
		GameObject gameObject = GameObject.Find("__FPSDisplay");
		if (gameObject != null)
			UnityEngine.Object.Destroy(gameObject);
		TitleScreenGUI.SuppressFPS = true;
	}

	private void OnAsyncMultiplayerTest()
	{
		if (this.m_turnBasedMatchManager.IsSupported)
		{
			Debug.Log("Async: Finding match");
			this.m_turnBasedMatchManager.FindMatch();
		}
	}

	private void OnGotoMatch()
	{
		Debug.Log("Multiplay: Started new match");
		if (this.m_turnBasedMatchManager.CurrentMatchData.NumRaces == 0 && this.m_turnBasedMatchManager.IsCurrentPlayersTurn())
			Application.LoadLevel("AsyncLevelSelectTest");
		else
			Application.LoadLevel("AsyncMatchViewTest");
	}
}
