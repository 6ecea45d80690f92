/*
 * Abstract base for race vehicles. It holds track-relative, pose and grapple state that subclasses
 * write through protected fields, and exposes that state through read-only properties and the
 * Location snapshot. It maps colour indices to display colours and raises gameplay notifications
 * through public events. Each event has a Send method that invokes it only when it has
 * subscribers, so callers need no null check; some senders are public so other components can
 * raise them, others are protected for subclasses. Upgrades are reached through SetUpgrade and the
 * nested IUpgrade interface.
 */
using UnityEngine;
using System;

public abstract class Vehicle : MonoBehaviour, DynamicCamera.Vehicle
{
    /// <summary>
    /// Values are explicit, so each member keeps its number if entries are reordered or added.
    /// </summary>
    public enum Upgrade
    {
        None = 0,
        ChomperShield = 1,
        Boost = 2,
        BatteringRam = 3,
        PassiveMagnet = 4,
        ActivatedMagnet = 5,
        Harpoon = 6,
        MiniRewardShield = 7,
        Heavy = 8,
        PassiveRepulsor = 9,
        ActivatedRepulsor = 10,
    }

    public const float c_vehicleLength = 3.6f;

    /// <summary>
    /// Both arrays hold eight entries at matching positions and are indexed by ColourIndex, so only
    /// 0 to 7 are valid; any other index throws IndexOutOfRangeException, with no range check in
    /// the lookups below.
    /// </summary>
    public static Color[] s_playerColours = new Color[]
	{
		new Color(0.5f, 0.1f, 0.1f),
		new Color(0.1f, 0.5f, 0.1f),
		new Color(0.1f, 0.1f, 0.5f),
		new Color(0.5f, 0.5f, 0.1f),
		new Color(0.5f, 0.1f, 0.5f),
		new Color(0.1f, 0.5f, 0.5f),
		new Color(0.5f, 0.5f, 0.5f),
		new Color(0.1f, 0.1f, 0.1f),
	};
    public static Color[] s_brightPlayerColours = new Color[]
	{
		new Color(0.78f, 0.0f, 0.0f),
		new Color(0.0f, 0.78f, 0.0f),
		new Color(0.0f, 0.0f, 0.78f),
		new Color(0.78f, 0.78f, 0.0f),
		new Color(0.78f, 0.0f, 0.78f),
		new Color(0.0f, 0.78f, 0.78f),
		new Color(0.78f, 0.78f, 0.78f),
		new Color(0.0f, 0.0f, 0.0f),
	};

    public static Color GetColourForPlayer(int _colourIndex)
    {
        return s_playerColours[_colourIndex];
    }

    public static Color GetBrightColourForPlayer(int _colourIndex)
    {
        return s_brightPlayerColours[_colourIndex];
    }

    public Color Colour
    {
        get
        {
            // Non-competitive vehicles are grey whatever their ColourIndex, and the index is not
            // read at all in that case.
            if (NonCompetitive)
            {
                return Color.grey;
            }

            // ColourIndex defaults to 0, so a vehicle whose index was never set shows the first
            // colour.
            return s_playerColours[ColourIndex];
        }
    }

    public Color BrightColour
    {
        get
        {
            if (NonCompetitive)
            {
                return Color.grey;
            }

            return s_brightPlayerColours[ColourIndex];
        }
    }

    public int ColourIndex
    {
        get;
        set;
    }

    public int PlayerIndex
    {
        get;
        set;
    }

    public bool NonCompetitive
    {
        get;
        set;
    }

    public bool IsGhost
    {
        get;
        set;
    }

    public abstract bool IsLocalHuman
    {
        get;
    }
    public abstract bool ScaleAudioVolume
    {
        get;
    }

    public abstract bool UsesHeadlights
    {
        get;
    }

    /// <summary>
    /// Set by SendDeathEvent; subclasses may also write it.
    /// </summary>
    public bool IsDead
    {
        get;
        protected set;
    }

    public int NumLapsDone
    {
        get;
        protected set;
    }

    public bool EnableMiniRewards
    {
        get;
        protected set;
    }

    public bool EnableEasyRewards
    {
        get;
        set;
    }

    /// <summary>
    /// The track, pose and grapple fields below are only read in this class, so subclasses must
    /// keep them current for the properties and Location to be meaningful.
    /// </summary>
    protected VehicleVisuals m_visuals;
    protected Transform m_visualsTransform;
    protected TrackSpline m_currentTrackSpline;
    protected TrackHub m_currentTrackHub;
    protected float m_currentT;
    protected int m_currentHubSector;
    protected Vector3 m_position;
    protected Quaternion m_rotation;
    protected Vector3 m_forward;
    protected Vector3 m_up;
    protected Vector3 m_right;
    protected Vector3 m_trackPoint;
    protected Vector3 m_trackTangent;
    protected Vector3 m_trackNormal;
    protected float m_trackWidth;
    protected float m_trackCentreHeight;
    protected float m_trackForwardSpeed;
    protected GrapplePoint m_grapplePoint;
    protected float m_currentGrappleForce;
    protected float m_lapTime;
    protected int m_waypoint;

    public VehicleVisuals Visuals
    {
        get
        {
            return m_visuals;
        }
    }

    /// <summary>
    /// Write-only and writes through m_visuals, so SetVisualsGO must have run first.
    /// </summary>
    public bool EnableFrustumCulling
    {
        set
        {
            m_visuals.EnableFrustumCulling = value;
        }
    }

    /// <summary>
    /// _visualsGO must carry a VehicleVisuals component; the transform cached here belongs to that
    /// component.
    /// </summary>
    public void SetVisualsGO(GameObject _visualsGO)
    {
        m_visuals = _visualsGO.GetComponent<VehicleVisuals>();
        m_visualsTransform = m_visuals.transform;
    }

    public TrackSpline CurrentTrackSpline
    {
        get
        {
            return m_currentTrackSpline;
        }
    }

    public TrackHub CurrentTrackHub
    {
        get
        {
            return m_currentTrackHub;
        }
    }

    public float CurrentT
    {
        get
        {
            return m_currentT;
        }
    }

    public int CurrentHubSector
    {
        get
        {
            return m_currentHubSector;
        }
    }

    public int LastWaypoint
    {
        get
        {
            return m_waypoint;
        }
    }

    /// <summary>
    /// Pose properties are virtual, so a subclass can return live values instead of these cached
    /// fields.
    /// </summary>
    public virtual Vector3 Position
    {
        get
        {
            return m_position;
        }
    }

    public virtual Quaternion Rotation
    {
        get
        {
            return m_rotation;
        }
    }

    public virtual Vector3 Forward
    {
        get
        {
            return m_forward;
        }
    }

    public virtual Vector3 Up
    {
        get
        {
            return m_up;
        }
    }

    public virtual Vector3 Right
    {
        get
        {
            return m_right;
        }
    }

    public Vector3 TrackPoint
    {
        get
        {
            return m_trackPoint;
        }
    }

    public Vector3 TrackTangent
    {
        get
        {
            return m_trackTangent;
        }
    }

    public Vector3 TrackNormal
    {
        get
        {
            return m_trackNormal;
        }
    }

    public float TrackWidth
    {
        get
        {
            return m_trackWidth;
        }
    }

    public float TrackCentreHeight
    {
        get
        {
            return m_trackCentreHeight;
        }
    }

    public float TrackForwardSpeed
    {
        get
        {
            return m_trackForwardSpeed;
        }
    }

    public GrapplePoint GrapplePoint
    {
        get
        {
            return m_grapplePoint;
        }
    }

    public float GrappleForce
    {
        get
        {
            return m_currentGrappleForce;
        }
    }

    public abstract Vector3 Velocity
    {
        get;
    }

    public abstract Vector3 GrappleFrontPos
    {
        get;
    }

    public abstract float OilSlickTime
    {
        get;
    }

    public abstract Vector3 GetWheelHitPosition(VehicleTypes.Wheel _wheel);
    public abstract bool IsWheelGrounded(VehicleTypes.Wheel _wheel);

    public delegate void OnBatteringRamDelegate(Vector3 _point, Vector3 _direction);

    /// <summary>
    /// Snow is the starting value and stays until UpdateTrackEdgeData finds edge data for the
    /// current spline.
    /// </summary>
    protected TrackEdgeType m_innerEdgeType = TrackEdgeType.Snow;
    protected TrackEdgeType m_outerEdgeType = TrackEdgeType.Snow;

    public TrackEdgeType InnerEdgeType
    {
        get { return m_innerEdgeType; }
    }

    public TrackEdgeType OuterEdgeType
    {
        get { return m_outerEdgeType; }
    }

    public delegate void OnVehicleCollisionDelegate(Vector3 point, Vector3 normal, Vector3 velocity, bool isMajor, bool playAudio);

    public event Action<Vehicle, float> OnLapEvent;
    public event Action OnBoostEvent;
    public event Action<GrapplePoint> OnGrappleEvent;
    public event Action<GrapplePoint> OnGrappleReleaseEvent;
    public event Action<GameObject> OnDeathEvent;
    public event Action<OilSlick> OnOilSlickEvent;
    public event Action<int> OnPickupEvent;
    public event Action<TrackObstacle> OnObstacleHitEvent;
    public event Action<bool> OnSurroundCollisionEvent;
    public event Action OnTrackCollisionEvent;
    public event Action OnShieldEvent;
    public event Action OnCollectMiniReward;
    public event Action OnDropMiniReward;
    public event Action<bool> OnDeployMiniReward;
    public event OnVehicleCollisionDelegate OnVehicleCollisionEvent;
    public event OnBatteringRamDelegate OnBatteringRamEvent;

    /// <summary>
    /// Will attempt to use the and either returns null if the upgrade is invalid (None) or 
    /// does not support the interface implied by <see cref="Vehicle.Upgrade"/> and will return null.
    /// </summary>
    /// <param name="_slot"><see cref="int"/></param>
    /// <param name="_type"><see cref="Vehicle.Upgrade"/></param>
    /// <returns><see cref="Vehicle.IUpgrade"/></returns>
    public virtual IUpgrade SetUpgrade(int _slot, Upgrade _type)
    {
        // The base supports no upgrades and returns null for every slot and type; subclasses
        // override this to supply them.
        return null;
    }

    protected virtual void OnDestroy()
    {
        // Only the lap listeners are dropped here; every other event keeps its subscribers.
        OnLapEvent = null;
    }

    public void SendPickupEvent(int _index)
    {
        if (OnPickupEvent != null)
        {
            OnPickupEvent(_index);
        }
    }

    public void SendBoostEvent()
    {
        if (OnBoostEvent != null)
        {
            OnBoostEvent();
        }
    }

    protected void SendLapEvent(Vehicle _v, float _t)
    {
        if (OnLapEvent != null)
        {
            OnLapEvent(_v, _t);
        }
    }

    protected void SendGrappleEvent(GrapplePoint _p)
    {
        if (OnGrappleEvent != null)
        {
            OnGrappleEvent(_p);
        }
    }

    protected void SendGrappleReleaseEvent(GrapplePoint _p)
    {
        if (OnGrappleReleaseEvent != null)
        {
            OnGrappleReleaseEvent(_p);
        }
    }

    public void SendDeathEvent()
    {
        // IsDead is set before listeners run, so they already see the vehicle as dead.
        IsDead = true;

        if (OnDeathEvent != null)
        {
            OnDeathEvent(gameObject);
        }

        // Deactivation happens only after every death listener has returned; it turns off this
        // object and its children, which also stops this component's per-frame callbacks.
        gameObject.SetActiveRecursively(false);
    }

    public void SendShieldEvent()
    {
        if (OnShieldEvent != null)
        {
            OnShieldEvent();
        }
    }

    protected void SendOilSlickEvent(OilSlick _os)
    {
        if (OnOilSlickEvent != null)
        {
            OnOilSlickEvent(_os);
        }
    }

    public void SendCollectMiniRewardEvent()
    {
        if (OnCollectMiniReward != null)
        {
            OnCollectMiniReward();
        }
    }

    public void SendDropMiniRewardEvent()
    {
        if (OnDropMiniReward != null)
        {
            OnDropMiniReward();
        }
    }

    public void SendDeployMiniRewardEvent(bool _dischargeAll)
    {
        if (OnDeployMiniReward != null)
        {
            OnDeployMiniReward(_dischargeAll);
        }
    }

    protected void SendObstacleHitEvent(TrackObstacle _obstacle)
    {
        if (OnObstacleHitEvent != null)
        {
            OnObstacleHitEvent(_obstacle);
        }
    }

    public void SendSurroundCollisionEvent(bool isMajor)
    {
        if (OnSurroundCollisionEvent != null)
        {
            OnSurroundCollisionEvent(isMajor);
        }
    }
    public void SendTrackCollisionEvent()
    {
        if (OnTrackCollisionEvent != null)
        {
            OnTrackCollisionEvent();
        }
    }

    public void SendVehicleCollisionEvent(Vector3 point, Vector3 normal, Vector3 velocity, bool isMajor, bool playAudio)
    {
        if (OnVehicleCollisionEvent != null)
        {
            OnVehicleCollisionEvent(point, normal, velocity, isMajor, playAudio);
        }
    }

    public void SendBatteringRamEvent(Vector3 _point, Vector3 _direction)
    {
        if (OnBatteringRamEvent != null)
        {
            OnBatteringRamEvent(_point, _direction);
        }
    }

    protected void UpdateTrackEdgeData()
    {
        // Reads the wall types at the current spline position. With no spline, or a spline without
        // edge data, the previous types are left as they were.
        if (CurrentTrackSpline != null)
        {
            TrackEdgeData ed = CurrentTrackSpline.EdgeData;

            if (ed != null)
            {
                float t = CurrentT;
                m_innerEdgeType = ed.GetInnerWallType(t);
                m_outerEdgeType = ed.GetOuterWallType(t);
            }
        }
    }

    public TrackLocation Location
    {
        get
        {
            // TrackLocation is filled field by field on an unassigned local, which the language
            // allows only for a value type, so each read returns a separate snapshot.
            TrackLocation location;
            location.m_spline = m_currentTrackSpline;
            location.m_hub = m_currentTrackHub;
            location.m_t = m_currentT;
            location.m_sector = m_currentHubSector;

            return location;
        }
    }

    //--------------------------------------------------------------------------
    public virtual void RaceEvent_Launch()
    {
        // Restarts the lap clock from zero when the race launches.
        m_lapTime = 0.0f;
    }

    //--------------------------------------------------------------------------
    public float CurrentLapTime
    {
        get
        {
            // Subtracts a random amount between zero and one fixed timestep, clamped so the result
            // never drops below zero. With m_lapTime 10.0 and fixedDeltaTime 0.02 the value lies
            // between 9.98 and 10.0; with m_lapTime 0.01 it can come out as 0.
            return Mathf.Max(0.0f, m_lapTime - UnityEngine.Random.Range(0.0f, Time.fixedDeltaTime));
        }
    }

    /// <summary>
    /// IUpgrade Interface for use with <see cref="Vehicle.Upgrade"/>
    /// </summary>
    public interface IUpgrade
    {
        /// <summary>
        /// Whether or not the Upgrade behaviour is complete and no longer required.
        /// </summary>
        bool Expended { get; }
        /// <summary>
        /// Requests from the upgrade that it now wishes to act on the request.
        /// </summary>
        bool CanBeActivated { get; }
        /// <summary>
        /// Current charge level of upgrade. 
        /// </summary>
        float Charge { get; }
        /// <summary>
        /// Informs the upgrade it should now act after a successful Activation request. 
        /// </summary>
        void Activate();
    }
}
