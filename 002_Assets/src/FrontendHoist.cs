/*
 * Drives one vehicle shown on a frontend hoist. It spawns the model for VehicleIndex, recolours it
 * through shader U offsets with an animated sweep, and shows a locked icon until the style is
 * unlocked. Unlocking goes through a purchase, the rating prompt or an instructor message,
 * depending on whether a product exists and a review is offered. Purchase and rating callbacks
 * refresh the icon and select the style. VehicleIndex and ListItem must be set before Start.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(RateAppPrompt))]
public class FrontendHoist : MonoBehaviour
{
    /// <summary>
    /// Indexed by colour index 0 to 3, the same order as the OnRed/Green/Blue/Yellow handlers.
    /// </summary>
    static string[] c_colourNames = new string[] { "red", "green", "blue", "yellow" };

    private InAppPurchaseManager m_iapManager;
    private RateAppPrompt m_rateAppPrompt;
    private Material m_vehicleMaterial;
    private int m_vehicleIndex;
    private LoadscreenManager m_loadscreen;
    /// <summary>
    /// Set before Purchase is called and cleared by OnPurchase. If the callback arrives during the
    /// Purchase call, the busy screen and input lock are not shown afterwards.
    /// </summary>
    private bool m_insideIAPBlock = false;
    private GameObject m_lockedIndicator = null;
    private float m_prevUOffset;
    private float m_nextUOffset;
    private float m_uOffsetLerp;
    private AudioPlayer m_audioPlayer;

    public Renderer[] m_colourIndexedRenderers;
    public GameObject[] m_vehiclePrefabs;
    public ProductInfo[] m_unlockProducts;
    public GameObject[] m_tins;
    public AudioBank m_paintCanClicked;
    public Transform m_iconAttach;
    public GameObject m_purchasePrefab;
    public GameObject m_mysteryPrefab;
    public GameObject m_reviewPrefab;
    public PipeGUI_InstructorWelcome m_instructor;

    public bool m_debugReviewOffered = false;

    void Awake()
    {
        m_audioPlayer = GetComponent<AudioPlayer>();
        if (m_audioPlayer == null)
        {
            m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
        }
    }

	void Start()
    {
        m_iapManager = InAppPurchaseManager.Get;
        m_rateAppPrompt = GetComponent<RateAppPrompt>();
        m_rateAppPrompt.OnRatingSelected += OnRatingSelected;

        GameObject newGO = Instantiate(m_vehiclePrefabs[m_vehicleIndex]) as GameObject;
        if (newGO != null)
        {
            // Keeps the prefab's own local rotation and scale, but places the model at the hoist's
            // origin on the hoist's layer.
            Quaternion rot = newGO.transform.localRotation;
            Vector3 localScale = newGO.transform.localScale;

            newGO.transform.parent = transform;
            newGO.transform.localPosition = Vector3.zero;
            newGO.transform.localRotation = rot;
            newGO.transform.localScale = localScale;
            newGO.layer = gameObject.layer;

            // Renderer.material gives this vehicle its own material instance, which Update
            // animates every frame.
            m_vehicleMaterial = newGO.GetComponent<Renderer>().material;

            ApplyVehicleColour();

            // Setting the previous offset to the target with the blend at 1 shows the saved colour
            // at once, with no sweep on first display.
            m_prevUOffset = m_nextUOffset;
            m_uOffsetLerp = 1f;
        }

        // Emergency unlock when vehicle purchases are not supported
        if (AppSettings.SupportsVehicleIAP == false &&
            GlobalSave.IsVehicleStyleUnlocked(m_vehicleIndex) == false &&
            m_unlockProducts[m_vehicleIndex] != null)
        {
            GlobalSave.UnlockVehicleStyle(m_vehicleIndex);
        }

        UpdateLockedIndicator();

        // Passing true includes inactive children, so every control gets the list container.
        ControlBase[] controls = transform.GetComponentsInChildren<ControlBase>(true);
        for (int i = 0; i < controls.Length; ++i)
        {
            controls[i].Container = ListItem;
        }
	}

    void OnDestroy()
    {
        m_rateAppPrompt.OnRatingSelected -= OnRatingSelected;
    }

    void OnRatingSelected(Settings.RatedType _type)
    {
        UpdateLockedIndicator();
        Settings.VehicleStyleIndex = m_vehicleIndex;
    }

    /// <summary>
    /// Creates one indicator while the style is locked, reusing an existing one, and destroys it
    /// once unlocked. A style with a product shows the purchase icon; otherwise the review icon if
    /// a review is offered, else the mystery icon.
    /// </summary>
    void UpdateLockedIndicator()
    {
        if (GlobalSave.IsVehicleStyleUnlocked(m_vehicleIndex) == false)
        {
            if (m_lockedIndicator == null)
            {
                GameObject prefabToSpawn = null;
                if (m_unlockProducts[m_vehicleIndex] != null)
                {
                    prefabToSpawn = m_purchasePrefab;
                }
                else
                {
                    prefabToSpawn = IsReviewOffered ? m_reviewPrefab : m_mysteryPrefab;
                }

                m_lockedIndicator = Instantiate(prefabToSpawn) as GameObject;
                m_lockedIndicator.transform.parent = m_iconAttach;
                m_lockedIndicator.transform.localPosition = Vector3.zero;
                m_lockedIndicator.transform.localRotation = Quaternion.identity;
            }
        }
        else if (m_lockedIndicator != null)
        {
            Destroy(m_lockedIndicator);
            m_lockedIndicator = null;
        }
    }

    void Update()
    {
        if (m_uOffsetLerp < 1f)
        {
            // The blend rises at 0.85 per second, so a full sweep takes about 1.18 seconds.
            m_uOffsetLerp += Time.deltaTime * 0.85f;
            m_uOffsetLerp = Mathf.Clamp01(m_uOffsetLerp);
        }

        m_vehicleMaterial.SetFloat("_UOffset", m_prevUOffset);
        m_vehicleMaterial.SetFloat("_UOffsetNext", m_nextUOffset);

        // The sweep runs along the hoist's backward axis: at blend 0 it sits 1.5 units in front,
        // and at blend 1 it has moved 4 units back, ending 2.5 behind. The shader gets the
        // position as a point (w=1) and the direction as a vector (w=0).
        Vector3 transitionPos = transform.position;
        Vector3 transitionDir = transform.rotation * Vector3.forward;
        transitionDir = -transitionDir;
        transitionPos += transitionDir * -1.5f;
        transitionPos += transitionDir * (m_uOffsetLerp * 4f);
        m_vehicleMaterial.SetVector("_TransitionPos", new Vector4(transitionPos.x, transitionPos.y, transitionPos.z, 1f));
        m_vehicleMaterial.SetVector("_TransitionDir", new Vector4(transitionDir.x, transitionDir.y, transitionDir.z, 0f));
    }

    public int VehicleIndex
    {
        get { return m_vehicleIndex; }
        set { m_vehicleIndex = value; }
    }

    public UIListItemContainer ListItem { get; set; }

    //
    // called from UI
    //
    public void PaintNextColour()
    {
        // Cycles through the four colours, wrapping from 3 back to 0.
        int index = Settings.GetVehicleColourIndex(m_vehicleIndex) + 1;
        if (index >= 4) index = 0;
        OnColourSelected(index);
    }

    void OnColourSelected(int _index)
    {
        Analytics.LogEvent("SetColour", "colour", c_colourNames[_index]);
        // The tin animation and sound play at once, while the colour change waits for
        // YieldCache.Wait10Hz.
        StartCoroutine(SetVehicleColourIndexDelayed(_index));
        TinPressed(_index);
    }
    void OnRedSelected() { OnColourSelected(0); }
    void OnGreenSelected() { OnColourSelected(1); }
    void OnBlueSelected() { OnColourSelected(2); }
    void OnYellowSelected() { OnColourSelected(3); }

    IEnumerator SetVehicleColourIndexDelayed(int _index)
    {
        yield return YieldCache.Wait10Hz;
        SetVehicleColourIndex(_index);
    }

    void ShowIAPPurchase()
    {
        if (GlobalSave.IsVehicleStyleUnlocked(m_vehicleIndex) == false &&
            m_unlockProducts != null && m_unlockProducts[m_vehicleIndex] != null &&
            m_iapManager != null)
        {
            FindLoadscreen();
            m_insideIAPBlock = true;

            // m_insideIAPBlock is still true here only if OnPurchase has not already run, and
            // OnPurchase later releases the busy screen and lock. A false return means no purchase
            // started, so the flag is reset.
            if (m_iapManager.Purchase(m_unlockProducts[m_vehicleIndex],
                                      OnPurchase))
            {
                if (m_insideIAPBlock && m_loadscreen != null)
                {
                    m_loadscreen.ShowSystemBusy(true);
                    UIManager.instance.LockInput();
                }
            }
            else
            {
                m_insideIAPBlock = false;
            }
        }
    }

    void OnUnlockSelected()
    {
        if (GlobalSave.IsVehicleStyleUnlocked(m_vehicleIndex) == false)
        {
            // Unlock routes in order: purchase when a product exists, else the rating dialog when
            // a review is offered, else an instructor message.
            if (m_unlockProducts != null && m_unlockProducts[m_vehicleIndex] != null)
            {
                ShowIAPPurchase();
            }
            else if (IsReviewOffered)
            {
                m_rateAppPrompt.PresentDialog(0.5f);
            }
            else if (m_instructor != null)
            {
                m_instructor.OpenDialog(Language.Get("ID_ReviewVehicleLocked"));
            }
        }
    }

    void FindLoadscreen()
    {
        // The loadscreen is found once through the PersistentGUI object and cached; it stays null
        // if either is missing.
        if (m_loadscreen == null)
        {
            GameObject persistentGUIGO = GameObject.Find("PersistentGUI");
            if (persistentGUIGO != null)
            {
                PersistentGUI persistentGUI = persistentGUIGO.GetComponent<PersistentGUI>();
                if (persistentGUI != null)
                {
                    m_loadscreen = persistentGUI.m_loadscreen;
                }
            }
        }
    }

    void OnPurchase(InAppPurchaseManager.PurchaseStatus _status)
    {
        if (m_loadscreen != null)
        {
            m_loadscreen.ShowSystemBusy(false);
            UIManager.instance.UnlockInput();
        }

        m_insideIAPBlock = false;

        // Selects this style whatever the status, then refreshes the indicator after 0.1 seconds
        // through Invoke, whose string must match the method name UpdateLockedIndicator.
        Settings.VehicleStyleIndex = m_vehicleIndex;
        Invoke("UpdateLockedIndicator", 0.1f);
    }

    void SetVehicleColourIndex(int _index)
    {
        Settings.SetVehicleColourIndex(m_vehicleIndex, _index);
        ApplyVehicleColour();
    }

    void ApplyVehicleColour()
    {
        int colourIndex = Settings.GetVehicleColourIndex(m_vehicleIndex);
        // Each colour is a quarter of the U range, so index 2 gives 0.5. The vehicle's sweep
        // starts from the previous target, while the extra renderers switch at once.
        float uOffset = colourIndex * 0.25f;

        m_prevUOffset = m_nextUOffset;
        m_nextUOffset = uOffset;
        m_uOffsetLerp = 0f;

        foreach (Renderer renderer in m_colourIndexedRenderers)
        {
            renderer.material.SetFloat("_UOffset", uOffset);
            renderer.material.SetFloat("_UOffsetNext", uOffset);
        }
    }

    void TinPressed(int _index)
    {
        // Restarts the pressed colour's tin animation if that tin exists, then plays a random
        // click from the bank.
        if (m_tins != null && _index < m_tins.Length)
        {
            Animation anim = m_tins[_index].GetComponent<Animation>();
            if (anim != null)
            {
                anim.Stop();
                anim.Play();
            }
        }

        if (m_paintCanClicked != null)
        {
            m_audioPlayer.PlayRandomGUIClip(m_paintCanClicked, 1f, 1f);
        }
    }

    bool IsReviewOffered
    {
        get
        {
            return Settings.ReviewOffered;
        }
    }
}
