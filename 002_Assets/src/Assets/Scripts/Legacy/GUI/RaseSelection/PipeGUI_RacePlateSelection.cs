/*
 * Drives one tour's page of track plates. Each plate shows one race of the tour with its save
 * data, and a tap starts the race, opens an information panel, or shows a locked message with a
 * purchase offer. SetTour stores the tour and save data, and Refresh copies them onto the plates,
 * either at once or on the next OnEnable. The coroutines that show panels or play the unlock
 * fanfare turn plate input off for their whole run and back on at the end. PlayFanfareImpl
 * compares the stored save data with new data for each race and only then replaces it.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_RacePlateSelection : MonoBehaviour
{
    private AudioSource m_audioSource = null;
    private RaceTour m_tour = null;
    private RaceCampaignSave.RaceTourSaveData m_saveData = null;
    private GameManager m_gameManager = null;
	private bool m_hasRefreshed = false;
	
    public PipeGUI_TrackPlateWidget[] m_plates = null;
	
	public AudioBank m_lockedAudioBank = null;
	public AudioBank m_raceAudioBank = null;
    public PipeGUI_InstructorSpeech m_raceInfo = null;
    public PipeGUI_InstructorSpeech m_newTourInfo = null;
    public PipeGUI_Instructor m_instructor = null;
    public UIButton m_leaderboardButton = null;
    public SpriteText m_tourName = null;
    public SpriteText m_raceName = null;
    public SpriteText m_raceDescription = null;
    public SpriteText m_raceTime = null;
    public GameObject m_raceTimeLabel = null;
    public SpriteText m_lapTime = null;
    public GameObject m_lapTimeLabel = null;
	public PipeGUI_InstructorIAP m_IAP = null;
	
	public RaceTour m_testTour = null;
	public RaceCampaign m_testCampaign = null;
	public bool m_testFanfare = false;
	
	public static LeaderboardInfo Leaderboard { get; private set; }
	
    private void Awake()
    {
        // The audio banks in OnRaceSelected play through this added source, with linear rolloff
        // from 0 to 200 units.
        m_audioSource = this.gameObject.AddComponent<AudioSource>();
        m_audioSource.rolloffMode = AudioRolloffMode.Linear;
        m_audioSource.minDistance = 0.0f;
        m_audioSource.maxDistance = 200.0f;
    }
    
    private void Start()
    {
        m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");
		
		// Standalone means no GameManager was found on the RaceControl object, so the page sets
		// itself up from the test tour and the optional test campaign.
		if (Standalone && m_testTour != null)
		{
			RaceCampaignSave.RaceTourSaveData saveData = null;
			if (m_testCampaign != null)
			{
				RaceCampaignSave campaign = this.gameObject.AddComponent<RaceCampaignSave>();
				campaign.SetCampaign(m_testCampaign, null);
				saveData = campaign.GetSaveData(m_testTour);
			}
			SetTour(m_testTour, saveData);
			if (m_testFanfare)
			{
				PlayFanfare(saveData, null, m_testTour);
			}
		}
    }
    
    private void OnEnable()
    {
        // Applies a tour that SetTour stored while the object was inactive.
        Refresh();
    }
    
    public void SetTour(RaceTour _tour, RaceCampaignSave.RaceTourSaveData _saveData)
    {
        m_tour = _tour;
        m_saveData = _saveData;
        // When the object is inactive, Refresh is deferred to OnEnable.
        if (this.gameObject.active)
        {
            Refresh();
        }
    }
    
    private void Refresh()
    {
        if (m_tour == null)
        {
            return;
        }
		
		// Plate i shows race i. Plates past the tour's race count are deactivated, and a plate's
		// save data is null when no tour save data was given.
		for (int i = 0; i < m_plates.Length; ++i)
		{
			PipeGUI_TrackPlateWidget widget = m_plates[i];
			if (widget != null)
			{
				if (i < m_tour.m_races.Length)
				{
					widget.gameObject.SetActiveRecursively(true);
					RaceCampaignSave.RaceEventSaveData saveData = (m_saveData != null) ? m_saveData.GetSaveData(m_tour.m_races[i]) : null;
					widget.SetRaceData(m_tour.m_races[i], saveData);
					// Handlers are attached on the first Refresh only, so later refreshes do not
					// add them again.
					if (!m_hasRefreshed)
					{
						widget.OnRaceSelectedEvent += OnRaceSelected;
						widget.OnInformationSelectedEvent += OnInformationSelected;
					}
				}
				else
				{
					widget.gameObject.SetActiveRecursively(false);
				}
			}
		}
		if (m_tourName != null)
		{
        	m_tourName.Text = m_tour.DisplayName.ToUpper();
		}
		
		m_hasRefreshed = true;
    }
    
    public void OnRaceSelected(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
    {
		// A locked race plays the locked sound and shows the lock message instead of starting.
		if (_saveData != null && _saveData.Locked)
		{
			if (m_lockedAudioBank != null)
	        {
	            m_lockedAudioBank.PlayRandomClip(m_audioSource);
	        }
			StartCoroutine(DisplayLocked(_race, _saveData));
			return;
		}
		
		if (m_raceAudioBank != null)
        {
            m_raceAudioBank.PlayRandomClip(m_audioSource);
        }
        
        if (m_gameManager != null)
        {
            StartCoroutine(RunRace(m_gameManager, _race));
            // Clearing m_gameManager makes further race selections, back requests and jump
            // requests do nothing once a race is chosen; UI input is switched off as well.
            m_gameManager = null;
			UIManager.instance.enabled = false;
        }
    }
	
	public void OnInformationSelected(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
	{
		if (_saveData != null && _saveData.Locked)
		{
			StartCoroutine(DisplayLocked(_race, _saveData));
			return;
		}
		
		StartCoroutine(DisplayInformation(_race, _saveData));
	}
	
	private IEnumerator DisplayInformation(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
	{
		// Plate input stays off from here until the panel closes.
		EnableInput = false;
		yield return YieldCache.WaitForSeconds(0.25f);
		string raceName = _race.DisplayName;
		string description = _race.GetRaceTypeText();
		string raceTime = string.Empty;
		string lapTime = string.Empty;
		if (_saveData != null)
		{
			float bestTime = (_saveData != null) ? _saveData.BestTotalTime : RaceCampaignSave.MaxTime;
			float bestLapTime = (_saveData != null) ? _saveData.BestLapTime : RaceCampaignSave.MaxTime;
			raceTime = UIUtils.FormatBestRaceTime(bestTime);
			lapTime = UIUtils.FormatBestLapTime(bestLapTime);
		}
		m_raceName.Text = raceName;
		m_raceTime.Text = raceTime;
		m_lapTime.Text = lapTime;
		// Without save data both strings stay empty and their labels are hidden.
		m_raceTimeLabel.active = raceTime.Length > 0;
		m_lapTimeLabel.active = lapTime.Length > 0;
		m_raceDescription.Text = description;
		m_instructor.SetTalkingStance();
		m_instructor.PlayTalkAnim();
		
		// The static Leaderboard is set only while this panel is open, and
		// PipeGUI_RaceSelectionUIController.OnLeaderboardToggle reads it.
		Leaderboard = _race.m_leaderboard;
		
		bool isPlayerAuthenticated = false;
		bool isGameCenterSupported = false;
		if (m_gameManager != null)
		{
			SocialManager socialManager = m_gameManager.GetComponent<SocialManager>();
			if (socialManager != null)
			{
				isPlayerAuthenticated = socialManager.IsPlayerAuthenticated;
				isGameCenterSupported = socialManager.IsGameCenterSupported || socialManager.IsGoogleGameServicesSupported;
			}
		}
		// The button needs an authenticated player, a supported score service and a race
		// leaderboard, so in standalone mode it is never shown.
		bool showLeaderboardButton = isPlayerAuthenticated && isGameCenterSupported && (_race.m_leaderboard != null);
		
		yield return StartCoroutine(m_raceInfo.DisplayAndWait(string.Empty, Language.Get("ID_TapToClose"), showLeaderboardButton));
		
		Leaderboard = null;
		
		m_instructor.SetDefaultStance();
		EnableInput = true;
	}
	
	private IEnumerator DisplayLocked(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData)
	{
		EnableInput = false;
		yield return YieldCache.WaitForSeconds(0.25f);
		string messageForIAP = string.Empty;
		string messageForNoIAP = string.Empty;
		// The product stays ID_PowerUps except for the FullVersion lock, which offers ID_Lower_1.
		IAPNumber product = IAPNumber.ID_PowerUps;
		
		if (_saveData != null && _saveData.LockReason == RaceCampaign.EventUnlockType.LockLast)
		{
			messageForIAP = Language.Get("ID_Description_UnlockLockLastIAP");
			messageForNoIAP = Language.Get("ID_Description_UnlockLockLast");
		}
		else if (_saveData != null && _saveData.LockReason == RaceCampaign.EventUnlockType.FullVersion)
		{
			messageForIAP = Language.Get("ID_Description_LockedTourDemoIAP");
			messageForNoIAP = Language.Get("ID_Description_LockedTourDemo");
			product = IAPNumber.ID_Lower_1;
		}
		else
		{
			// Any other lock reason formats the tour's m_pointsToUnlock into the message's first
			// placeholder.
			messageForIAP = string.Format(Language.Get("ID_Description_LockedTourIAP"), m_tour.m_pointsToUnlock);
			messageForNoIAP = string.Format(Language.Get("ID_Description_LockedTour"), m_tour.m_pointsToUnlock);
		}
		
		m_instructor.SetTalkingStance();
        m_instructor.PlayTalkAnim();
		
		yield return StartCoroutine(m_IAP.DisplayAndWait(messageForIAP, messageForNoIAP, (int)product));
		
		m_instructor.SetDefaultStance();
		EnableInput = true;
	}
    
    private IEnumerator RunRace(GameManager _gameManager, RaceEvent _race)
    {
        // Waits half a second, then hands the tour and race to GameManager.RaceSelected.
        yield return YieldCache.WaitForHalfSecond;
        _gameManager.RaceSelected(m_tour, _race);
    }
    
    public void PlayFanfare(RaceCampaignSave.RaceTourSaveData _saveData, BusyIcon _busyIcon, RaceTour _unlockedTour)
    {
        StartCoroutine(PlayFanfareImpl(_saveData, _busyIcon, _unlockedTour));
    }
    
    public IEnumerator PlayFanfareImpl(RaceCampaignSave.RaceTourSaveData _saveData, BusyIcon _busyIcon, RaceTour _unlockedTour)
    {
        EnableInput = false;
		if (_busyIcon != null)
		{
			_busyIcon.ShowIcon();
		}
        
        yield return YieldCache.WaitForHalfSecond;
        for (int i = 0; i < m_plates.Length; ++i)
        {
            PipeGUI_TrackPlateWidget widget = m_plates[i].gameObject.GetComponent<PipeGUI_TrackPlateWidget>();
            if (widget != null && i < m_tour.m_races.Length)
            {
                // The old data is the stored m_saveData, which is replaced only after the loop, so
                // each plate compares before and after.
                RaceCampaignSave.RaceEventSaveData oldSaveData = (m_saveData != null) ? m_saveData.GetSaveData(m_tour.m_races[i]) : null;
                RaceCampaignSave.RaceEventSaveData newSaveData = (_saveData != null) ? _saveData.GetSaveData(m_tour.m_races[i]) : null;
				// Plates missing either old or new save data are left untouched.
				if (oldSaveData != null && newSaveData != null)
				{
	                bool widgetNeedsFanfare = widget.NeedsFanfare(newSaveData) || m_testFanfare;
	                if (widgetNeedsFanfare)
	                {
	                    // Yielding on each plate's fanfare plays them one after another. The test
	                    // flag passes null save data instead of the new data.
	                    yield return StartCoroutine(widget.PlayFanfare((m_testFanfare) ? null : newSaveData));
	                }
	                else
	                {
	                    widget.SetRaceData(newSaveData.Race, newSaveData);
	                }
				}
            }
        }
        
        m_saveData = _saveData;
		if (_busyIcon != null)
		{
			_busyIcon.HideIcon();
		}
        
        if (_unlockedTour != null)
        {
            yield return YieldCache.WaitForHalfSecond;
            string locID = "ID_NewTourUnlocked";
			if (UIGamepadManager.IsGamepadActive)
			{
				// When a gamepad is active, the gamepad variant of the message key is used.
				locID += AppSettings.LocSuffixGamepad;
			}
            yield return StartCoroutine(m_newTourInfo.DisplayAndWait(Language.Get(locID), Language.Get("ID_TapToClose"), false));
        }
		
        EnableInput = true;
    }
	
	private bool EnableInput
	{
		set
		{
			// This property is set-only and applies the value to every non-null plate.
			for (int i = 0; i < m_plates.Length; ++i)
			{
				PipeGUI_TrackPlateWidget widget = m_plates[i];
				if (widget != null)
				{
					widget.EnableInput = value;
				}
			}
		}
	}
    
    private void OnBackSelected()
    {
        if (m_gameManager != null)
        {
            m_gameManager.GoBack();
            // Cleared so that a repeated back request does not call GoBack again.
            m_gameManager = null;
        }
    }
    
    private void OnJumpToTour()
    {
        if (m_gameManager != null)
        {
            m_gameManager.GotoUnlockedTour();
            m_gameManager = null;
        }
    }
	
	private bool Standalone
	{
		// This also becomes true once m_gameManager is cleared after a race, back or jump request.
		get { return (m_gameManager == null); }
	}
	
	/// <summary>
	/// The selection controller reads this to match the snapped page's tour against fanfare save
	/// data.
	/// </summary>
	public RaceTour Tour
	{
		get { return m_tour; }
	}
}
