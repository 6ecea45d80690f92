using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;


/// <summary>
/// Allows an item to be picked up by a race competitor.
/// </summary>
[AddComponentMenu("Gameplay/Pickups/Pickup")]
public class Pickup : MonoBehaviour
{
    public GameObject      m_visualsPrefab;
    public GameObject      m_dropShadowPrefab;
    public AudioBank       m_audioBank;
    public bool            m_suppressHeightSample;
    public float           m_visualsScale = 1f;

    private bool  m_triggered;
    public event Action<Pickup> OnCollected;

    /// <summary>
    /// Runs as a coroutine so the first frame passes before the floor raycast, letting every pickup
    /// and rigidbody exist first.
    /// </summary>
    private IEnumerator Start()
    {
        // wait a frame to be sure that all pickups/rigidbodies have been created
        yield return null;

        Vector3 rootPos = transform.position;

        // drop them onto the floor
        Vector3 floorPos = rootPos;
        int layerMask = 1 << LayerMask.NameToLayer("Track");
        RaycastHit hitInfo;
        // Only the Track layer is tested, straight down and at most 10 units; with no hit,
        // floorPos stays at the pickup's own position.
        bool hit = Physics.Raycast(transform.position, -Vector3.up, out hitInfo, 10f, layerMask);
        if (hit)
        {
            floorPos = hitInfo.point;
            floorPos.y += 0.05f; // must be raised above track- otherwise drop shadow projection doesn't work
        }

        // With the height sample suppressed the pickup keeps its placed height, but the shadow
        // below still goes to the sampled floor.
        if ( !m_suppressHeightSample )
        {
            rootPos = floorPos;
            transform.position = rootPos;
        }

        // add the visuals to the prefab.
        GameObject visuals = Instantiate(m_visualsPrefab) as GameObject;

        // The prefab is expected to hold a child named "Visuals" to carry the instantiated
        // visuals.
        AddChild(transform.FindChild("Visuals"), visuals);

        // add a drop shadow, if enabled
        if (m_dropShadowPrefab != null)
        {
            GameObject shadow = Instantiate(m_dropShadowPrefab) as GameObject;
            AddChild(transform, shadow);

            // place the shadow at the raised floor position
            shadow.transform.position = floorPos;
        }
    }

    /// The index into the sorted array of pickups.
    public int Index
    {
        get;

        set;
    }

    /// <summary>
    /// The rotation of the collector at the time of collection.
    /// </summary>
    public Quaternion CollectedRotation
    {
        get;
        private set;
    }

    /// <summary>
    /// Reached through BroadcastMessage from PickupManager; it replaces the local scale rather than
    /// multiplying it.
    /// </summary>
    void SetScale(Vector3 _scale)
    {
        transform.localScale = _scale;
    }

    /// <summary>
    /// A collider (plus its transform and those of its attachment points), intersects this pickup.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // Destroy only takes effect at the end of the frame, so this flag is what stops a second
        // trigger in the same frame from collecting again.
        if (!m_triggered)
        {
            // Filter this through a magnet first.
            MagnetUpgrade mag = other.GetComponent<MagnetUpgrade>();
            if (mag != null)
            {
                mag.OnEnter(this);
            }
            else
            {
                // Without a rigidbody the pickup's own transform stands in as collector, so
                // CollectedRotation is then the pickup's rotation.
                Transform t = other.attachedRigidbody ? other.attachedRigidbody.transform : transform;
                TriggerCollection(t);
            }
        }
    }

    /// <summary>
    /// A collider (plus its transform and those of its attachment points), stopped intersecting this pickup.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (!m_triggered)
        {
            // Filter collection through magnets.
            MagnetUpgrade m = other.GetComponent<MagnetUpgrade>();
            if (m != null)
            {
                m.OnExit(this);
            }
        }
    }

    public void TriggerCollection(Transform collector)
    {
        if (!m_triggered)
        {
            // Stored before any handler runs, because PickupCollected reads it to orient the
            // particles.
            CollectedRotation = collector.rotation;

            // Ensure any script holders are told this happened.
            if (OnCollected != null)
            {
                OnCollected.Invoke(this);
            }

            // Reaches OnCollected on this object and every ancestor, which is how PickupCollected
            // and PickupManager hear about it.
            SendMessageUpwards("OnCollected", this, SendMessageOptions.DontRequireReceiver);

            // Clean up.
            Destroy(gameObject);

            // Set after Destroy is safe, since the object survives until the end of the frame.
            m_triggered = true;
        }
    }

    void PlayCollected()
    {
        AudioPlayer audioPlayer = GetComponent<AudioPlayer>();
        if (audioPlayer != null)
        {
            audioPlayer.PlayRandomClip(m_audioBank, 1f, 1f);
        }
    }

    void PlayCollectedFinal()
    {
        AudioPlayer audioPlayer = GetComponent<AudioPlayer>();
        if (audioPlayer != null)
        {
            audioPlayer.PlayRandomClip(m_audioBank, 1f, 0.25f);
        }
    }

    /// <summary>
    /// Attach a child object, keeping its local rotation and applying the visuals scale.
    /// </summary>
    void AddChild(Transform _parent, GameObject _go)
    {
        // Override Unity's attempt to keep transform scale in parent's space.
        Vector3 scale = _go.transform.localScale;
        // Assigning a parent keeps the world transform, so the local rotation and scale are saved
        // first and restored afterwards; e.g. local scale 2 with m_visualsScale 0.5 ends at 1.
        Quaternion originalRot = _go.transform.localRotation;

        _go.transform.parent = _parent;

        _go.transform.localPosition = Vector3.zero;
        _go.transform.localRotation = originalRot;
        _go.transform.localScale = scale * m_visualsScale;
    }
}


/// <summary>
/// Emits the collection particle effects at a pickup when it is collected.
/// </summary>
public class PickupCollected : MonoBehaviour
{
    ParticleEmitter[] m_emitters;

    void Awake()
    {
        UnityEngine.Object prefab = Resources.Load("Prefabs/PickupCollected");
        GameObject go = Instantiate(prefab) as GameObject;
        go.transform.parent = transform;
        go.transform.position = Vector3.zero;
        go.transform.rotation = Quaternion.identity;

        // Find the emitters.
        m_emitters = go.GetComponentsInChildren<ParticleEmitter>();
    }

    /// <summary>
    /// Called through SendMessageUpwards from Pickup.TriggerCollection while the pickup still
    /// exists.
    /// </summary>
    void OnCollected(Pickup _pickup)
    {
        Quaternion prot = _pickup.CollectedRotation;
        Vector3 ppos = _pickup.transform.position;
        foreach (ParticleEmitter e in m_emitters)
        {
            ParticleUtils.Emit(e, ppos, prot, 0f);
        }
    }
}


/// <summary>
/// Manages the collection of all pickups and the catching up of scale based on the race time.
/// </summary>
[AddComponentMenu("Gameplay/Pickups/Manager")]
public class PickupManager : MonoBehaviour
{
    private class PickupOrdering
    {
        /// <summary>
        /// Orders by x, then by z; y is ignored, so two pickups sharing x and z compare equal.
        /// </summary>
        public static int Compare(Pickup left, Pickup right)
        {
            Vector3 lpos = left.transform.position;
            Vector3 rpos = right.transform.position;
            if (lpos.x != rpos.x)
            {
                return lpos.x < rpos.x ? -1 : 1;
            }
            else if (lpos.z != rpos.z)
            {
                return lpos.z < rpos.z ? -1 : 1;
            }
            return 0;
        }
    }

    private static PickupManager s_this;
    private RaceManager m_raceManager;
    private RaceTimer m_raceTimer;
    private bool m_raceActive;
    private Vehicle m_vehicle;
    private PositionPopup[] m_pickupPopups;
    private Pickup[] m_pickups;
    private int m_nextPopup;

    private float m_maxRaceDuration;
    private float m_timeToStartScaling;
    private float m_timeToComplete;
    private float m_currentScale;

    // display strings
    private string m_finalCogText;
    private string m_finishedText;

    private int m_numActivePickups;
    private int m_totalPickups;

    public static PickupManager Get
    {
        get
        {
            return s_this;
        }
    }

    void Awake()
    {
        // get a reference to the RaceManager.
        m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
        if (m_raceManager != null)
        {
            m_raceManager.OnRaceStartCountdownEvent += this.OnStart;
            m_raceManager.OnRaceLaunchEvent += this.OnLaunch;
            m_raceManager.OnUpdateRaceStats += this.OnUpdateRaceStats;
        }

        // We need to add this because not all prefabs derive from the Pickup.prefab
        if (GetComponent<PickupCollected>() == null)
        {
            // Must sit on this object so the pickups' SendMessageUpwards finds it.
            gameObject.AddComponent<PickupCollected>();
        }

        // The first manager to wake keeps the static slot; later ones do not replace it.
        if(s_this == null)
        {
            s_this = this;
        }
    }

    /// <summary>
    /// Set up the race timer, the labels and the popups.
    /// </summary>
    void Start()
    {
        if (m_raceManager != null)
        {
            // get the timer.
            m_raceTimer = m_raceManager.Timer;
            if (m_raceTimer != null)
            {
                // set it to countdown for this mode.
                m_raceTimer.enabled = true;
                m_raceTimer.CountDown = true;
            }
        }

        // Read the labels we need.
        m_finalCogText = Language.Get("ID_Popup_FinalCog");
        m_finishedText = Language.Get("ID_Popup_Finished");

        // Load the popup for use during collection - ensures we have no GC.
        m_pickupPopups = new PositionPopup[4]; // a value that works well.
        for (int i = 0; i != m_pickupPopups.Length; ++i)
        {
            // Load a popup.
            UnityEngine.Object popupResource = Resources.Load("Prefabs/Popups/PickupPopup");
            GameObject popupGo = (GameObject) Instantiate(popupResource);
            PositionPopup popup = popupGo.GetComponent<PositionPopup>();
            m_pickupPopups[i] = popup;
        }
    }

    void OnStart(object _sender, EventArgs _args)
    {
        m_vehicle = m_raceManager.GetVehicle(0);

        // Inactive pickups are left out, so they get no index and are not counted.
        m_pickups = GetComponentsInChildren<Pickup>(false);
        m_numActivePickups = m_pickups != null ? m_pickups.Length : 0;

        m_totalPickups = m_numActivePickups;

        // Sort the pickups so each has a stable index the network can look up.
        Array.Sort(m_pickups, PickupOrdering.Compare);
        for (int i = 0; i != m_numActivePickups; ++i)
        {
            m_pickups[i].Index = i;
        }

        for (int i = 0; i != m_pickupPopups.Length; ++i)
        {
            m_pickupPopups[i].Colour = m_vehicle.Colour;
            m_pickupPopups[i].Target = m_vehicle;
        }

        // Calculate when to start scaling the pickups.
        RaceEvent evt = m_raceManager.CurrentRace;
        m_maxRaceDuration = evt.m_maxDuration;
        // Scaling begins when half the maximum duration remains, e.g. 60 s left of 120 s.
        m_timeToStartScaling = m_maxRaceDuration - m_maxRaceDuration * 0.5f;

        // start the race timer.
        if (m_raceTimer != null)
        {
            // tell the time we're doing a countdown, and what from.
            m_raceTimer.SetStartTime(m_maxRaceDuration);
            m_raceTimer.Reset();
        }

        // Make sure we're the correct scale upon start.
        m_currentScale = 1f;
    }

    void OnLaunch(object _sender, EventArgs _args)
    {
        m_raceActive = true;
    }

    void OnUpdateRaceStats(RaceStats _raceStats)
    {
        // Reports the time left on the clock, not the time taken; 0 after a timeout.
        _raceStats.m_raceTime = m_timeToComplete;
    }

    /// <summary>
    /// Update the scale of the pickups.
    /// </summary>
    void FixedUpdate()
    {
        if (m_raceActive)
        {
            if(m_raceTimer != null)
            {
                // check to see if we need to start scaling.
                if (m_raceTimer.GetCurrentTime() <= m_timeToStartScaling)
                {
                    // must make sure we do not go over 100%, hence the Mathf.Min clamp
                    m_currentScale = 1;
                    // Grows linearly from 1 to 1.5 as the clock runs from m_timeToStartScaling to
                    // 0; e.g. start 60, 30 left gives 1.25. The clamp holds 1.5 if the clock
                    // passes 0.
                    m_currentScale += 0.5f * Mathf.Min(1, (m_timeToStartScaling - m_raceTimer.GetCurrentTime()) / m_timeToStartScaling);

                    // Scale the object
                    Vector3 newScale = new Vector3(m_currentScale, m_currentScale, m_currentScale);
                    BroadcastMessage("SetScale", newScale);
                }

                if(m_raceManager != null)
                {
                    // Running out of time ends the race for vehicle 0 with no time to store.
                    if (m_raceTimer.GetCurrentTime() <= 0)
                    {
                        // We failed to collect everything :(
                        m_raceManager.VehicleFinished(0,0);

                        // no longer active
                        m_raceActive = false;

                        // we want to store the time of completion (for leaderboards)
                        m_timeToComplete = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Need to unsubscribe from events when destroyed if we subscribed at all
    /// </summary>
    void OnDestroy()
    {
        if (m_raceManager != null)
        {
            m_raceManager.OnRaceStartCountdownEvent -= this.OnStart;
            m_raceManager.OnRaceLaunchEvent -= this.OnLaunch;
            m_raceManager.OnUpdateRaceStats -= this.OnUpdateRaceStats;
        }

        if (m_pickupPopups != null)
        {
            for (int i = 0; i != m_pickupPopups.Length; ++i)
            {
                if (m_pickupPopups[i])
                {
                    Destroy(m_pickupPopups[i].gameObject);
                }
            }
        }

        if(s_this == this)
        {
            s_this = null;
        }
    }

    void OnCollected(Pickup _object)
    {
        if (m_raceActive && m_raceManager != null)
        {
            // Only counted while the race is active, so collections before launch or after the
            // finish change nothing.
            m_numActivePickups--;

            // Select suitable text to display.
            string displayMessage;
            // With 10 pickups, 9 remaining shows "1/10 ", 1 remaining the final-cog text, and 0
            // the finished text.
            if (m_numActivePickups > 1)
            {
                displayMessage = string.Format ("{0}/{1} ", m_totalPickups - m_numActivePickups, m_totalPickups);
            }
            else if (m_numActivePickups == 1)
            {
                displayMessage = m_finalCogText;
            }
            else
            {
                displayMessage = m_finishedText;
            }

            // Display the popup.
            PositionPopup popup = m_pickupPopups[m_nextPopup];
            // Wraps after the last popup, cycling through all four.
            if (++m_nextPopup == m_pickupPopups.Length)
            {
                m_nextPopup = 0;
            }
            popup.Popup(displayMessage);

            // check to see if all the pickups are done.
            if (m_numActivePickups == 0)
            {
                // Store the time left on the clock (for leaderboards).
                m_timeToComplete = m_maxRaceDuration - m_raceManager.GetVehicleTimeSinceStart(0); 
                m_raceManager.VehicleFinished(0,0);
                m_raceActive = false;

                // The pickup can still receive messages here because its Destroy has not taken
                // effect yet.
                _object.SendMessage("PlayCollectedFinal");
            }
            else
            {
                _object.SendMessage("PlayCollected");
            }

            // For multiplayer, this response needs to be sent from the client.
            m_vehicle.SendPickupEvent(_object.Index);
        }
    }


    /// <summary>
    /// _index must be within the sorted array built in OnStart.
    /// </summary>
    public void TriggerCollection(int _index)
    {
        m_pickups[_index].TriggerCollection(m_vehicle.transform);
    }
}

/// Class providing the playernames to visible elements.
public static class PlayerNames
{
    private static string[] s_names;
    private static string[,] s_aiNames;

    public static string GetName(int _colourIndex)
    {
        // Load fills both tables at once, so either getter triggers it.
        if (s_names == null) { Load(); }

        // Valid colour indices are 0 to 3.
        return s_names[_colourIndex];
    }

    public static string GetName(int _colourIndex, AIDifficulty _difficulty)
    {
        if (s_aiNames == null) { Load(); }

        // Rows follow Enum.GetNames order, so this cast lines up only when AIDifficulty values run
        // 0, 1, 2 without gaps.
        return s_aiNames[(int)_difficulty, _colourIndex];
    }

    private static void Load()
    {
        s_names = new string[4];
        for (int i = 0; i < s_names.Length; ++i)
        {
            s_names[i] = Language.Get("ID_PlayerName_" + i);
        }

        string[] diffNames = Enum.GetNames(typeof(AIDifficulty));
        int diffCount = diffNames.Length;

        s_aiNames = new string[diffCount, 4];
        for (int diff = 0; diff < diffCount; diff++)
        {
            for (int player = 0; player < 4; player++)
            {
                // The key is the prefix, the difficulty's enum name and the player digit run
                // together.
                s_aiNames[diff, player] = Language.Get("ID_PlayerName_" + diffNames[diff] + player);
            }
        }
    }
}
