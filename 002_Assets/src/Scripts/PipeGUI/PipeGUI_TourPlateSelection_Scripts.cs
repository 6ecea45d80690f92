/*
 * Scripts for the tour selection screen. PipeGUI_TourPlateSelection fills a UIScrollList with one
 * PipeGUI_TourPlateWidget per tour in a RaceCampaign and subscribes to each plate's select and
 * info events. A locked selection opens a locked or IAP popup. Otherwise, after half a second, the
 * tour goes to GameManager.TourSelected. PlayFanfare walks the list, compares the stored save data
 * with new save data, and plays unlock fanfares one at a time, with input off on every plate and
 * on the list meanwhile. Smaller helpers swap toggle text by state, scroll steam UVs on a cloned
 * material and animate a timer digit.
 */
using System.Collections;
using UnityEngine;

//- The text to handle which selects a progress on state toggle
//- Used on PipeGUI_TourPlateWidget in PipeGUI_TourPlateSelection.prefab
[RequireComponent(typeof(UIStateToggleBtn))]
public class PipeGUI_StateToggle_Text : MonoBehaviour
{
	//-----------------------------------------
	//- Member Implementation
	private UIStateToggleBtn	m_toggle;

	//-----------------------------------------
	//- Public Member Variables 
	public SpriteText					m_text;
	/// <summary>
	/// Indexed by the toggle's StateNum, so it needs one entry for each state. Example: StateNum 2
	/// shows m_strings[2].Text.
	/// </summary>
	public LocString[]				m_strings;
	
	//-----------------------------------------	
	//- MonoBehaviour Wrapper Functions 
	void Awake()
	{
		m_toggle = GetComponent<UIStateToggleBtn>();
		m_toggle.AddValueChangedDelegate(new EZValueChangedDelegate (OnValueChanged));
	}
	void OnDestroy()
	{
		// A newly built delegate with the same target and method is equal to the one added in
		// Awake, so this removes that subscription.
		m_toggle.RemoveValueChangedDelegate(new EZValueChangedDelegate (OnValueChanged));
	}
	
	//-----------------------------------------
	//- Standard Event Callback Implementation
	public void OnValueChanged(IUIObject _obj)
	{
		m_text.Text = m_strings[m_toggle.StateNum].Text;
	}
}

//- The UV scrolling script for the steam in the PipeGUI_TourPlateSelection.prefab
[AddComponentMenu("GUI/PipeGUI/SteamUVScroller")]
public class PipeGUI_SteamUVScroller : MonoBehaviour
{
	//-----------------------------------------
	//- Private Member Variables 
	private Material	m_clonedMaterial;
	private Vector2		m_texOffset;
	/// <summary>
	/// Holds the _MainTex2_ST vector. Following Unity's _ST layout, x and y are tiling and z and w
	/// are offset. Only z and w are scrolled.
	/// </summary>
	private Vector4		m_tex2ST;
	
	//-----------------------------------------	
	//- Public Member Variables 
	public Material		m_material;
	public Vector2		m_scrollRate;
	public Vector2		m_scrollRate2;
	
	//-----------------------------------------

	//-----------------------------------------
	//- MonoBehaviour Wrapper Functions 

	private void Start()
	{
		// Each instance works on its own copy of the material. Only child renderers whose shared
		// material is exactly m_material are switched to the copy, so the asset and other
		// renderers are left unchanged.
		m_clonedMaterial = new Material(m_material);
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			if (renderer.sharedMaterial == m_material)
			{
				renderer.sharedMaterial = m_clonedMaterial;
			}
		}
		m_texOffset = m_clonedMaterial.mainTextureOffset;
		m_tex2ST = m_clonedMaterial.GetVector("_MainTex2_ST");
	}
	
	private void Update()
	{
		float deltaTime = Time.deltaTime;
		// Repeat wraps the offset into [0, 1). Example: 0.98 + 0.1 rate × 0.5 s = 1.03, which
		// becomes 0.03.
		m_texOffset.x = Mathf.Repeat(m_texOffset.x + m_scrollRate.x * deltaTime, 1.0f);
		m_texOffset.y = Mathf.Repeat(m_texOffset.y + m_scrollRate.y * deltaTime, 1.0f);
		m_clonedMaterial.mainTextureOffset = m_texOffset;

		m_tex2ST.z = Mathf.Repeat(m_tex2ST.z + m_scrollRate2.x * deltaTime, 1.0f);
		m_tex2ST.w = Mathf.Repeat(m_tex2ST.w + m_scrollRate2.y * deltaTime, 1.0f);
		m_clonedMaterial.SetVector("_MainTex2_ST", m_tex2ST);
	}	
}

//- Tour select timer script
public class PipeGUI_TimerNumber : MonoBehaviour
{
	//-----------------------------------------
	//- Private Member Variables 
	private int m_lastDigit = -1;
	
	//-----------------------------------------	
	//- Public Member Variables 
	public SpriteText	m_text;		
	public MeshRenderer	m_anim;	//- actually an anim
	public MeshRenderer	m_static;
	
	//-----------------------------------------
	//- MonoBehaviour Wrapper Functions 
	private void Start()
	{
		// Both renderers stay hidden until OnStart turns m_static on.
		if(m_anim != null)		m_anim.enabled = false;
		if(m_static != null)	m_static.enabled = false;
	}
	
	
	//- Game Interface
	public void Set(int _digit, bool _immediate)
	{
		// A repeated digit is ignored. SetAndAnimate records the digit before its delay, so
		// calling again with the same digit during the animation does nothing.
		if(_digit != m_lastDigit)
		{
			if(_immediate || m_anim == null)
			{
				SetImmediate(_digit);
			}
			else
			{
				// The text changes only after 0.25 s. A SetImmediate call in the meantime stops
				// this coroutine, so its late write never happens.
				StartCoroutine(SetAndAnimate(_digit));
			}
		}
	}
	public void OnStop()
	{
		if(m_anim != null) m_anim.enabled = false;
		if(m_static != null) m_static.enabled = false;
	}
	public void OnStart()
	{
		if(m_anim != null) m_anim.enabled = false;
		if(m_static != null) m_static.enabled = true;
	}
	public void Hide(bool _hide)
	{
		if(_hide)
		{
			// SetImmediate resets the digit to 0 and cancels any pending animation. Then every
			// MeshRenderer in the hierarchy is disabled.
			SetImmediate(0);
			foreach(MeshRenderer r in GetComponentsInChildren<MeshRenderer>())
			{
				r.enabled = false;
			}
		}
		else
		{
			// Re-enables all renderers, then turns m_anim and m_static off again, which matches
			// the state after Start.
			foreach(MeshRenderer r in GetComponentsInChildren<MeshRenderer>())
			{
				r.enabled = true;
			}
			if(m_anim != null)
				m_anim.enabled = false;
			
			if(m_static != null)
				m_static.enabled = false;
		}
	}
	
	
	private void SetImmediate(int _digit)
	{	
		// Cancels any pending SetAndAnimate so its delayed write can't overwrite this digit.
		StopAllCoroutines();
		m_lastDigit = _digit;
		if(m_anim != null)
			m_anim.enabled = false;
		m_text.Text = _digit.ToString();
	}
	
	private IEnumerator SetAndAnimate(int _digit)
	{
		if(m_anim != null)
			m_anim.enabled = true;
		m_lastDigit = _digit;
		yield return YieldCache.WaitForSeconds(0.25f);
		if(m_anim != null)
			m_anim.enabled = false;
		m_text.Text = _digit.ToString();
	}
}

/// <summary>
/// Runs standalone when no GameManager tagged "RaceControl" is found. In that case m_testCampaign,
/// if set, is shown with a save component created on the spot.
/// </summary>
public class PipeGUI_TourPlateSelection : MonoBehaviour
{
	AudioSource m_audioSource = null;
	
	GameManager m_gameManager;
	
	RaceCampaign m_campaign;
	RaceCampaignSave m_saveData;
	
	bool Standalone { get { return m_gameManager == null; } }

	//-----------------------------------------
	//- Public Member Variables 
	
	public GameObject m_tourList;
	public GameObject m_listItemPrefab;
	public AudioBank m_lockedAudioBank;
	public AudioBank m_selectedAudioBank;
	public PipeGUI_InstructorSpeech m_tourInfo;
	public PipeGUI_InstructorIAP m_IAP;

	public RaceCampaign m_testCampaign;
	public bool m_testFanfare;
	
	//-----------------------------------------
	//- MonoBehaviour Wrapper Functions 
	
	//-----------------------------------------
	// Function to create the audio source
	// that is used to play all the voice
	// feedback of the race director
	//-----------------------------------------
	void Awake()
	{
		// Audio source for the locked and selected clips, with linear rolloff from 0 to 200.
		m_audioSource = gameObject.AddComponent<AudioSource>();
		if(m_audioSource != null)
		{	
			m_audioSource.rolloffMode = AudioRolloffMode.Linear;
			m_audioSource.minDistance = 0.0f;
			m_audioSource.maxDistance = 200.0f;
		}
	}
	
	void Start()
	{
		m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");
		
		if(Standalone)
		{
			if (m_testCampaign != null)
			{
				RaceCampaignSave save = gameObject.AddComponent<RaceCampaignSave>();
				// When m_testFanfare is set, the third argument is false and the fanfare plays
				// right after the list is built.
				save.SetCampaign(m_testCampaign, null, !m_testFanfare);
				SetCampaign(m_testCampaign, save, null);
				if (m_testFanfare)
				{
					PlayFanfare(save, null);
				}
			}
		}
	}
	
	
	//- Game Interface
	public void SetCampaign(RaceCampaign _campaign, RaceCampaignSave _saveData, RaceTour _selected)
	{
		m_campaign = _campaign;
		m_saveData = _saveData;
	
		// Find tour to scroll to
		int centerIndex = 0;
		if (_selected != null)
		{
			for (int i = 0; i < m_campaign.m_tours.Length; ++i)
			{
				if (m_campaign.m_tours[i] == _selected)
				{
					centerIndex = i;
					break;
				}
			}
		}
		else if (_saveData != null && _saveData.PointsScored > 0)
		{
			// The center tour is the next one we can play, if we've scored any points
			for (int i = 0; i < m_campaign.m_tours.Length; ++i)
			{
				RaceCampaignSave.RaceTourSaveData data = _saveData.GetSaveData(m_campaign.m_tours[i]);
				if (!data.Locked)
				{
					centerIndex = i;
					if (!data.Played)
					{
						break;
					}
				}
			}
		}
	
		
		PipeGUI_PulseSync pulse = GetComponent<PipeGUI_PulseSync>();
		UIScrollList scrollList = m_tourList.GetComponent<UIScrollList>();
		// Create entries
		for (int i = 0; i < m_campaign.m_tours.Length; ++i)
		{
			IUIListObject item = scrollList.CreateItem(m_listItemPrefab);
			PipeGUI_TourPlateWidget tourItem = item.gameObject.GetComponent<PipeGUI_TourPlateWidget>();
			if (tourItem != null)
			{
				// Without save data a plate gets null. The widget then treats it as unlocked with
				// a Platinum award.
				RaceCampaignSave.RaceTourSaveData oldSaveData = _saveData != null ? _saveData.GetSaveData(m_campaign.m_tours[i]) : null;
				tourItem.SetTourData(m_campaign.m_tours[i], oldSaveData);
				tourItem.OnTourSelectedEvent += OnTourSelected;
				tourItem.OnInformationSelectedEvent += OnInformationSelected;
				tourItem.AutoScroll = false;
				
				if (pulse != null)
				{
					PipeGUI_Pulse[] pulses = tourItem.GetComponentsInChildren<PipeGUI_Pulse>();
					if (pulses != null)
					{
						foreach (PipeGUI_Pulse p in pulses)
						{
							// Each plate's pulses are tied to the shared PipeGUI_PulseSync with
							// the plate's list index.
							p.SetSync(pulse, i);
						}
					}
				}
			}
		}
		
		// Scrolls to the chosen plate over a duration of 0.
		scrollList.ScrollToItem(centerIndex, 0f);
	}
	
	void OnBackSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.GoBack();
			// Cleared after use, so later back or tour selections no longer reach the GameManager.
			m_gameManager = null;
		}
	}
	
	public void OnTourSelected(RaceTour _tour, RaceCampaignSave.RaceTourSaveData _saveData)
	{
		// Only plates with save data can count as locked.
		if (_saveData != null && _saveData.Locked)
		{
			if(m_lockedAudioBank != null)
			{
				m_lockedAudioBank.PlayRandomClip(m_audioSource);
			}
			
			StartCoroutine(DisplayLocked(_tour, _saveData));
		}
		else
		{
			if(m_selectedAudioBank != null)
			{
				m_selectedAudioBank.PlayRandomClip(m_audioSource);
			}
			
			if (m_gameManager != null)
			{
				// The manager is passed in because the field is cleared on the next line. Clearing
				// it also stops a second selection from starting another RunTour.
				StartCoroutine(RunTour(m_gameManager, _tour));
				m_gameManager = null;
			}
		}
	}
	
	IEnumerator RunTour(GameManager _gameManager, RaceTour _tour)
	{
		yield return YieldCache.WaitForHalfSecond;
		_gameManager.TourSelected(_tour);
	}
	
	public void OnInformationSelected(RaceTour _tour, RaceCampaignSave.RaceTourSaveData _saveData)
	{
		StartCoroutine(DisplayInformation(_tour, _saveData));
	}
	
	IEnumerator DisplayInformation(RaceTour _tour, RaceCampaignSave.RaceTourSaveData _saveData)
	{
		// Plates and list stay disabled until the popup's DisplayAndWait finishes.
		EnableInput = false;
		
		yield return YieldCache.WaitForSeconds(0.25f);
		
		bool locked = _saveData != null && _saveData.Locked;
		string text = _tour.GetFullDescription(locked);
		
		yield return StartCoroutine(m_tourInfo.DisplayAndWait(text, Language.Get("ID_TapToClose"), false));
		
		EnableInput = true;
	}
	
	IEnumerator DisplayLocked(RaceTour _tour, RaceCampaignSave.RaceTourSaveData _saveData)
	{
		EnableInput = false;

		yield return YieldCache.WaitForSeconds(0.25f);
		
		string messageForIAP;
		string messageForNoIAP;
		int product;
		
		// Demo case: not the full version and the tour needs more points than the campaign's demo
		// maximum. Example: a demo maximum of 30 and a tour needing 45 gives the demo messages and
		// product 1.
		if (GlobalSave.IsFullVersion() == false && _tour.m_pointsToUnlock > m_campaign.m_maxUnlockPointsInDemo)
		{
			messageForIAP = Language.Get("ID_Description_LockedTourDemoIAP");
			messageForNoIAP = Language.Get("ID_Description_LockedTourDemo");
			product = 1;
		}
		else
		{
			// The {0} placeholder in each string receives the points needed to unlock.
			messageForIAP = string.Format(Language.Get("ID_Description_LockedTourIAP"), _tour.m_pointsToUnlock);
			messageForNoIAP = string.Format(Language.Get("ID_Description_LockedTour"), _tour.m_pointsToUnlock);
			product = 0;
		}
		
		yield return StartCoroutine(m_IAP.DisplayAndWait(
			messageForIAP,
			messageForNoIAP,
			product));

		EnableInput = true;
	}
	
	// This is called by RaceDirector so that we can highlight the fanfare for newly unlocked tours
	public void PlayFanfare(RaceCampaignSave _saveData, BusyIcon _busyIcon)
	{
		StartCoroutine(PlayFanfareImpl(_saveData, _busyIcon));
	}
	
	/// <summary>
	/// List position i is matched to m_campaign.m_tours[i], the order SetCampaign created the items
	/// in. Old data comes from the stored m_saveData and new data from the argument. Plates missing
	/// either are skipped.
	/// </summary>
	IEnumerator PlayFanfareImpl(RaceCampaignSave _saveData, BusyIcon _busyIcon)
	{
		EnableInput = false;
		
		if (_busyIcon != null)
		{
			_busyIcon.ShowIcon();
		}
		
		yield return YieldCache.WaitForHalfSecond;
		
		UIScrollList scrollList = m_tourList.GetComponent<UIScrollList>();
		for (int i = 0; i < scrollList.Count; ++i)
		{
			IUIListObject item = scrollList.GetItem(i);
			PipeGUI_TourPlateWidget tourItem = item.gameObject.GetComponent<PipeGUI_TourPlateWidget>();
			if (tourItem != null)
			{
				RaceCampaignSave.RaceTourSaveData oldSaveData = m_saveData != null ? m_saveData.GetSaveData(m_campaign.m_tours[i]) : null;
				
				RaceCampaignSave.RaceTourSaveData newSaveData = _saveData != null ? _saveData.GetSaveData(m_campaign.m_tours[i]) : null;
				
				if(oldSaveData != null && newSaveData != null)
				{
					// m_testFanfare forces a fanfare on every plate that has both old and new save
					// data.
					bool widgetNeedsFanfare = tourItem.NeedsFanfare(newSaveData) || m_testFanfare;
					
					if (widgetNeedsFanfare)
					{
						// Scrolls over 1 s, waits 1 s, then waits for the plate's fanfare, so
						// fanfares play one after another.
						scrollList.ScrollToItem(item, 1f);
						yield return YieldCache.WaitForOneSecond;
						yield return StartCoroutine(tourItem.PlayFanfare(newSaveData));
					}
					else
					{
						// Plates without a fanfare are refreshed with the new data straight away.
						tourItem.SetTourData(newSaveData.Tour, newSaveData);
					}
				}
			}
		}
		
		if(_busyIcon != null)
		{
			_busyIcon.HideIcon();
		}

		EnableInput = true;
	}
	
	bool EnableInput
	{
		set
		{
			UIScrollList scrollList = m_tourList.GetComponent<UIScrollList>();
			for (int i = 0; i < scrollList.Count; ++i)
			{
				IUIListObject item = scrollList.GetItem(i);
				PipeGUI_TourPlateWidget tourItem = item.gameObject.GetComponent<PipeGUI_TourPlateWidget>();
				if (tourItem != null)
				{
					tourItem.EnableInput = value;
				}
			}
			scrollList.controlIsEnabled = value;
		}
	}
}

/// <summary>
/// One tour plate. It feeds the base plate widget its award, lock state and plate ID from a tour
/// and its save data, and raises select and info events for the selection screen.
/// </summary>
[AddComponentMenu("GUI/PipeGUI/Tour Plate Widget")]
public class PipeGUI_TourPlateWidget : PipeGUI_PlateWidget
{
	public delegate void OnTourSelected(RaceTour _Tour, RaceCampaignSave.RaceTourSaveData _saveData);
	public delegate void OnInformationSelected(RaceTour _Tour, RaceCampaignSave.RaceTourSaveData _saveData);
	
	//-----------------------------------------
	//- Member Implementation	
	RaceTour m_tour;
	RaceCampaignSave.RaceTourSaveData m_saveData;
	
	//-----------------------------------------
	//- Overrides of PipeGUI_PlateWidget
	
	protected override RaceCampaignSave.AwardType Award
	{
		get
		{
			// With no save data a plate reports Platinum, and Refresh also shows it as completed.
			return m_saveData != null ? m_saveData.Award : RaceCampaignSave.AwardType.Platinum;
		}
	}
	
	protected override bool Locked
	{
		get
		{
			// NewUnlock counts as locked, so a newly unlocked plate keeps its locked look until
			// PlayFanfare clears the flag.
			return m_saveData != null && (m_saveData.Locked || m_saveData.NewUnlock);
		}
	}
	
	protected override string PlateID
	{
		get
		{
			// Example: major 3 gives "Plate3".
			return "Plate" + m_tour.m_major;
		}
	}
	
	//-----------------------------------------

	//-----------------------------------------
	//- Game Interface
	public void SetTourData(RaceTour _tour, RaceCampaignSave.RaceTourSaveData _saveData)
	{
		m_tour = _tour;
		m_saveData = _saveData;
		
		Refresh();
	}
	
	public bool NeedsFanfare(RaceCampaignSave.RaceTourSaveData _newSaveData)
	{
		if (_newSaveData.NewUnlock)
		{
			return true;
		}
		return false;
	}
	
	public IEnumerator PlayFanfare(RaceCampaignSave.RaceTourSaveData _newSaveData)
	{
		// PrepareFanfare is called while m_saveData still holds the old data. NewUnlock is then
		// cleared on the passed object itself, so anything else holding that object sees the
		// change.
		PipeGUI_PlateWidget.FanfareData data = PrepareFanfare();
		m_saveData = _newSaveData;
		m_saveData.NewUnlock = false;
		yield return StartCoroutine(PlayFanfare(data));
	}
	
	//-----------------------------------------
	//- Public Member Variables 
	
	public PackedSprite m_completed;
	public PackedSprite m_identifier;
	public PackedSprite m_newTour;
	public SpriteText m_label;
	public SpriteText m_unlockPoints;
	
	public SpriteText m_debugText;
	//-----------------------------------------

	//-----------------------------------------
	//- Utility Functions Implementation
	protected override void Refresh()
	{
		base.Refresh();
		
		if (m_completed != null)
		{
			bool completed = m_saveData == null || m_saveData.Award == RaceCampaignSave.AwardType.Gold;
			m_completed.gameObject.SetActiveRecursively(completed);
		}
		if (m_identifier != null)
		{
			// The identifier animation is named "major_minor", for example "2_3". It is shown only
			// when both numbers are above 0.
			if (m_tour.m_major > 0 && m_tour.m_minor > 0)
			{
				m_identifier.gameObject.SetActiveRecursively(true);
				UVAnimation anim = m_identifier.GetAnim(string.Format("{0}_{1}", m_tour.m_major, m_tour.m_minor));
				if (anim != null)
				{
					m_identifier.PlayAnim(anim);
					m_identifier.defaultAnim = anim.index;
				}
			}
			else
			{
				m_identifier.gameObject.SetActiveRecursively(false);
			}
		}
		
		if (m_label != null)
		{
			m_label.Text = m_tour.DisplayName.ToUpper();
		}
		// Uses Locked, so newly unlocked plates also show their unlock points.
		if (m_unlockPoints != null && Locked)
		{
			m_unlockPoints.Text = m_tour.m_pointsToUnlock.ToString();
		}
		if (m_newTour != null)
		{
			// The new-tour badge appears only on unlocked plates whose tour has not been played.
			if (m_saveData != null && !m_saveData.Locked && !m_saveData.Played)
			{
				m_newTour.gameObject.SetActiveRecursively(true);
			}
			else
			{
				m_newTour.gameObject.SetActiveRecursively(false);
			}
		}
		if (m_debugText != null)
		{
			if (Settings.DevFreeplay)
			{
				m_debugText.gameObject.active = true;
				string debugText = string.Empty;
				// In dev freeplay, lists the tour's race names one per line.
				foreach(RaceEvent race in m_tour.m_races)
				{
					debugText = debugText + race.name + "\n";
				}
				m_debugText.Text = debugText;
			}
			else
			{
				m_debugText.gameObject.active = false;
			}
		}
	}
	
	//-----------------------------------------

	//-----------------------------------------
	//- Event Handlers Implementation
	protected override void OnSelectedImpl()
	{
		// The tour event fires before the base handling. For information, the base handling runs
		// first.
		if (OnTourSelectedEvent != null)
		{
			OnTourSelectedEvent(m_tour, m_saveData);
		}
		
		base.OnSelectedImpl();
	}
	
	protected override void OnSnappedImpl()
	{
		base.OnSnappedImpl();
	}
	
	protected override void OnInformationSelectedImpl()
	{	
		base.OnInformationSelectedImpl();
		
		if (OnInformationSelectedEvent != null)
		{
			OnInformationSelectedEvent(m_tour, m_saveData);
		}
	}
	
	//-----------------------------------------
	//- Events Implementation
	public event OnTourSelected OnTourSelectedEvent;
	public event OnInformationSelected OnInformationSelectedEvent;
}
