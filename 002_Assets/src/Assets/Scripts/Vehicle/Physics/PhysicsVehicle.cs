/*
 * Drives a grapple-steered race vehicle along a track made of splines and hubs, using Unity
 * rigidbody physics. Start builds child capsule colliders, four WheelColliders and a kinematic
 * constraint body joined by a ConfigurableJoint, then places the vehicle on the nearest spline.
 * Each FixedUpdate first copies the rigidbody pose, then finds the vehicle's place on the track,
 * switching between splines and hubs and counting waypoints and laps. After that it applies
 * suspension, drag, straightening, grapple, thrust and boost forces in a fixed order, because
 * later steps read the track frame and flags the earlier steps produce. Collision between the
 * vehicle's capsules and each track piece is switched on only for the pieces near the vehicle, and
 * Update blends the visuals between physics poses.
 */
#define DYNAMIC_TRACK_SEGMENTS

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhysicsVehicle : Vehicle
{
	private const float c_minorCollisionVelocity = 2f;
	/// <summary>
	/// The squared thresholds let the collision code compare sqrMagnitude without a square root: 2
	/// squared is 4 and 4 squared is 16.
	/// </summary>
	private const float c_minorCollisionVelocitySq = 4f;
	private const float c_majorCollisionVelocity = 4f;
	private const float c_majorCollisionVelocitySq = 16f;
	/// <summary>
	/// Brake torque given to every wheel while the handbrake is on.
	/// </summary>
	private const float c_handbrakeTorque = 0.05f;
	private const float c_handbrakeFriction = 5f;

	private float m_grappleDistOverride;
	private GrapplePoint m_grapplePointOverride;
	private Vector3 m_grapplePointPos;
	private bool m_handbrakeOn;
	private Vector3 m_oldPosition;
	private Quaternion m_oldRotation;
	private Transform m_transform;
	private Rigidbody m_rigidbody;
	/// <summary>
	/// Step counter that starts at PlayerIndex and rises by one each fixed step. Its low bit gates
	/// work that runs every other step, so vehicles with adjacent indices do that work on alternate
	/// steps.
	/// </summary>
	private int m_distributor;
	private Vector3 m_surfaceNormal;
	private bool m_isOnSurface;
	private bool m_isFacingForwards;
	private float m_centerOfMassY;
	/// <summary>
	/// Change in spline T over the last located step. The next lookup uses it both as a search hint
	/// and as the size of the search window.
	/// </summary>
	private float m_prevDeltaT;
	/// <summary>
	/// Pending boost impulse, applied once and cleared by the next ApplyBoost.
	/// </summary>
	private float m_boostImpulse;
	/// <summary>
	/// While positive, TriggerBoost refuses new boosts. It is set to 0.25 s on each accepted boost.
	/// </summary>
	private float m_allowBoostCountdown;
	private int m_enteredBoost;
	private bool m_isInRumbleArea;
	private float m_rumbleAreaProp;
	private bool m_isOnTrackEdge;
	private bool m_isButtonDown;
	private float m_distToVehicleFront;
	/// <summary>
	/// Kinematic body that the ConfigurableJoint connects to. UpdateSuspension turns it to face the
	/// surface normal each step, so the joint's angle limits follow the ground.
	/// </summary>
	private Rigidbody m_constraint;
	/// <summary>
	/// Rest length of the grapple rope, measured in the horizontal plane only. Winding shortens it,
	/// but never below the grapple point's minGrappleLength.
	/// </summary>
	private float m_grappleDist;
	private bool m_grapplePriming;
	private float m_buttonDownTime;
	private CapsuleCollider m_trackCollider;
	private CapsuleCollider m_surroundCollider;
	private float m_respawnTimer;
	private float m_fastTurnTimer;
	private int m_numMiniRewards;
	private GrapplePoint m_previousGrapplePoint;
	private float m_grappleStartSpeed;
	private bool m_validGrappleMiniReward;
	private float m_proximityWeight;
	private WheelFrictionCurve m_wheelFrictionCurve;
	private WheelCollider[] m_wheels;
	private FinishLine m_finishLine;
	/// <summary>
	/// Seconds of launch thrust left after RaceEvent_Launch. ApplyThrust counts it down.
	/// </summary>
	private float m_launchThrustRemaining;
	private bool m_AIControlled;
	private float m_oilSlickTime;
	private float m_obstacleEffectTime;
	private int m_trackSurroundLayer;
	private bool m_dropMiniReward;
	private bool m_triggerPowerBox;
	private bool m_powerBoxDischargeAll;
	private bool m_shieldActive;
	/// <summary>
	/// Cooldown that stops the battering ram from firing again within 0.25 s.
	/// </summary>
	private float m_batteringRamCountdown;
	public float m_grappleRampUpTime;
	public float m_quadraticDrag;
	private bool m_backGrappleEnabled = true;
	/// <summary>
	/// Reciprocal of m_grappleRampUpTime. The huge default means no ramp-up, and ApplyGrappling
	/// skips the ramp whenever this is 9999 or more.
	/// </summary>
	private float m_grappleRampUpScale = 100000000f;
	/// <summary>
	/// Set to -1 until SplineSegmentInit picks the real segment.
	/// </summary>
	private int m_currentTrackSegment = -1;
	/// <summary>
	/// Indexed by wheel: bit 0 clear means right and bit 1 clear means front, so 0=FR, 1=FL, 2=BR,
	/// 3=BL. Holds local-space hit points.
	/// </summary>
	private Vector3[] m_wheelHitPositions = new Vector3[4];
	/// <summary>
	/// Filled in contact order, not wheel order, so only the first numContacts entries of the
	/// current step are valid.
	/// </summary>
	private Vector3[] m_groundContactPositions = new Vector3[4];
	private bool[] m_wheelIsGrounded = new bool[4];
	/// <summary>
	/// Three upgrade slots. A slot holding Upgrade.None counts as free for SetUpgrade and
	/// UseUpgrade(int).
	/// </summary>
	private Upgrade[] m_upgradeSlots = new Upgrade[3];
	/// <summary>
	/// Distance from the centre of mass to the front and back rope anchors. Awake doubles the
	/// inspector value.
	/// </summary>
	public float m_grappleHalfSpread = 1f;
	public float m_grappleSteering = 1f;
	public float m_grappleForce = 25f;
	public float m_grappleDamping = 10f;
	public float m_backGrappleForceScale = 1f;
	public float m_grappleWindInRumbleZone = 0.005f;
	/// <summary>
	/// Awake doubles this inspector value, so the effective base thrust is twice what is set: 6
	/// becomes 12.
	/// </summary>
	public float m_forwardForce = 6f;
	public float m_thrustScale = 1f;
	public float m_downforce = 0.005f;
	public float m_suspensionSpringStrength = 0.3f;
	public float m_wheelFriction = 0.375f;
	public float m_launchThrustScale = 3f;
	public float m_launchThrustTime = 0.75f;
	public float m_launchImpulse = 2f;
	public float m_shieldDuration = 0.5f;
	public float m_shieldBoostImpluse = 12f;
	public float m_batteringRamSpeedLateral = 12f;
	public float m_batteringRamSpeedBack = 2f;
	public float m_batteringRamSpin = 90f;
	public float m_batteringRamObstacleScale = 0.5f;

	public static bool DebugSurroundColliders = false;

	public event Action OnNewLapEvent;

	public event Action<Vehicle> OnRumbleAreaEvent;

	public event Action<Vehicle> OnTrackEdgeEvent;

	/// <summary>
	/// Called with the previous step's position, the new rigidbody position and the fixed delta
	/// time, before the stored pose is overwritten.
	/// </summary>
	public event Action<Vector3, Vector3, float> OnMovementEvent;

	/// <summary>
	/// Called with the collision, this vehicle and the other vehicle for any collision with a body
	/// that carries a Vehicle, whatever the impact speed.
	/// </summary>
	public event Action<Collision, Vehicle, Vehicle> OnHitByOtherVehicleEvent;

	/// <summary>
	/// Enabling removes the ignore flag between this vehicle's track and surround capsules and that
	/// segment's track and surround colliders. Disabling sets the flag again. Because of the
	/// Conditional attribute, calls to this and the other segment methods compile only while
	/// DYNAMIC_TRACK_SEGMENTS is defined. Without it, SplineSegmentInit never runs and every piece
	/// keeps colliding.
	/// </summary>
	[System.Diagnostics.Conditional("DYNAMIC_TRACK_SEGMENTS")]
	private void ActivateSplineSegment(TrackSpline spline, int segment, bool enable)
	{
		Physics.IgnoreCollision(m_trackCollider, spline.TrackColliders[segment], !enable);
		Physics.IgnoreCollision(m_surroundCollider, spline.SurroundColliders[segment], !enable);
	}

	/// <summary>
	/// Same pairing as ActivateSplineSegment, but for a hub's single track collider and single
	/// surround collider.
	/// </summary>
	[System.Diagnostics.Conditional("DYNAMIC_TRACK_SEGMENTS")]
	private void ActivateHub(TrackHub hub, bool enable)
	{
		Physics.IgnoreCollision(m_trackCollider, hub.TrackCollider, !enable);
		Physics.IgnoreCollision(m_surroundCollider, hub.SurroundCollider, !enable);
	}

	/// <summary>
	/// First ignores collision with every tagged spline segment and hub, then enables the two
	/// pieces around the current T. It must run after m_currentTrackSpline and m_currentT are set.
	/// The segment is T rounded to nearest, so T=3.4 gives segment 3 and enables segments 2 and 3.
	/// </summary>
	[System.Diagnostics.Conditional("DYNAMIC_TRACK_SEGMENTS")]
	private void SplineSegmentInit()
	{
		GameObject[] trackSplineObjects = GameObject.FindGameObjectsWithTag("TrackSpline");
		for (int i = 0; i != trackSplineObjects.Length; i++)
		{
			TrackSpline trackSpline = trackSplineObjects[i].GetComponent<TrackSpline>();
			Collider[] surroundColliders = trackSpline.SurroundColliders;
			Collider[] trackColliders = trackSpline.TrackColliders;
			// The track and surround arrays share one segment index, so the loop length from
			// SurroundColliders is also used for TrackColliders.
			for (int j = 0; j != surroundColliders.Length; j++)
			{
				Physics.IgnoreCollision(m_trackCollider, trackColliders[j]);
				Physics.IgnoreCollision(m_surroundCollider, surroundColliders[j]);
			}
		}
		GameObject[] trackHubObjects = GameObject.FindGameObjectsWithTag("TrackHub");
		for (int k = 0; k != trackHubObjects.Length; k++)
		{
			TrackHub trackHub = trackHubObjects[k].GetComponent<TrackHub>();
			Physics.IgnoreCollision(m_trackCollider, trackHub.TrackCollider);
			Physics.IgnoreCollision(m_surroundCollider, trackHub.SurroundCollider);
		}
		int numSegments = m_currentTrackSpline.SurroundColliders.Length;
		m_currentTrackSegment = (int)(m_currentT + 0.5f);
		// At the start of the spline, the piece behind is the head hub. On a spline with no head
		// hub, it is the spline's last segment, which treats the spline as a loop.
		if (m_currentTrackSegment <= 0)
		{
			if (m_currentTrackSpline.HubAtHead != null)
			{
				ActivateHub(m_currentTrackSpline.HubAtHead, true);
			}
			else
			{
				ActivateSplineSegment(m_currentTrackSpline, numSegments - 1, true);
			}
			ActivateSplineSegment(m_currentTrackSpline, 0, true);
		}
		else if (m_currentTrackSegment >= numSegments)
		{
			if (m_currentTrackSpline.HubAtTail != null)
			{
				ActivateHub(m_currentTrackSpline.HubAtTail, true);
			}
			else
			{
				ActivateSplineSegment(m_currentTrackSpline, 0, true);
			}
			ActivateSplineSegment(m_currentTrackSpline, numSegments - 1, true);
		}
		else
		{
			ActivateSplineSegment(m_currentTrackSpline, m_currentTrackSegment - 1, true);
			ActivateSplineSegment(m_currentTrackSpline, m_currentTrackSegment, true);
		}
	}

	/// <summary>
	/// On entering a hub, enables the hub-side end segment of every spline that joins it. Whichever
	/// spline the vehicle leaves by then already collides.
	/// </summary>
	[System.Diagnostics.Conditional("DYNAMIC_TRACK_SEGMENTS")]
	private void SplineSegmentToHubTransition()
	{
		foreach (TrackSpline incomingSpline in m_currentTrackHub.incomingSplines)
		{
			ActivateSplineSegment(incomingSpline, incomingSpline.SurroundColliders.Length - 1, true);
		}
		foreach (TrackSpline outgoingSpline in m_currentTrackHub.outgoingSplines)
		{
			ActivateSplineSegment(outgoingSpline, 0, true);
		}
	}

	/// <summary>
	/// On leaving a hub, sets the segment to 0 when going forwards, or to the last segment when
	/// going backwards. It then disables the hub-side segments of every joined spline except the
	/// one being entered. The hub's own colliders stay enabled; SplineSegmentTransition disables
	/// them later.
	/// </summary>
	[System.Diagnostics.Conditional("DYNAMIC_TRACK_SEGMENTS")]
	private void HubToSplineSegmentTransition(bool forwards)
	{
		m_currentTrackSegment = (forwards ? 0 : (m_currentTrackSpline.SurroundColliders.Length - 1));
		foreach (TrackSpline incomingSpline in m_currentTrackHub.incomingSplines)
		{
			if (m_currentTrackSpline != incomingSpline || m_currentTrackSegment == 0)
			{
				ActivateSplineSegment(incomingSpline, incomingSpline.SurroundColliders.Length - 1, false);
			}
		}
		foreach (TrackSpline outgoingSpline in m_currentTrackHub.outgoingSplines)
		{
			if (m_currentTrackSpline != outgoingSpline || m_currentTrackSegment != 0)
			{
				ActivateSplineSegment(outgoingSpline, 0, false);
			}
		}
	}

	/// <summary>
	/// Keeps the window {nextSegment-1, nextSegment} enabled. Moving forwards enables the new
	/// segment and drops the one two behind; moving backwards enables the one behind and drops the
	/// one ahead. At the ends of a spline with hubs, a hub takes the place of the missing segment.
	/// A spline with no tail hub wraps modulo numSegments. For example, with 10 segments going from
	/// 9 to 10, segment 0 is enabled and segment 8 is disabled, leaving {9, 0}.
	/// </summary>
	[System.Diagnostics.Conditional("DYNAMIC_TRACK_SEGMENTS")]
	private void SplineSegmentTransition(int nextSegment)
	{
		int numSegments = m_currentTrackSpline.SurroundColliders.Length;
		if (m_currentTrackSpline.HubAtTail != null)
		{
			if (nextSegment <= 0)
			{
				ActivateHub(m_currentTrackSpline.HubAtHead, true);
				ActivateSplineSegment(m_currentTrackSpline, 1, false);
			}
			else if (nextSegment >= numSegments)
			{
				ActivateHub(m_currentTrackSpline.HubAtTail, true);
				ActivateSplineSegment(m_currentTrackSpline, numSegments - 2, false);
			}
			else if (nextSegment > m_currentTrackSegment)
			{
				ActivateSplineSegment(m_currentTrackSpline, nextSegment, true);
				if (nextSegment > 1)
				{
					ActivateSplineSegment(m_currentTrackSpline, nextSegment - 2, false);
				}
				else
				{
					ActivateHub(m_currentTrackSpline.HubAtHead, false);
				}
			}
			else
			{
				ActivateSplineSegment(m_currentTrackSpline, nextSegment - 1, true);
				if (nextSegment < numSegments - 1)
				{
					ActivateSplineSegment(m_currentTrackSpline, nextSegment + 1, false);
				}
				else
				{
					ActivateHub(m_currentTrackSpline.HubAtTail, false);
				}
			}
		}
		else
		{
			// Wrapping makes segment numbers past the end of a looping spline land back at the
			// start.
			nextSegment %= numSegments;
			if (nextSegment != m_currentTrackSegment % numSegments)
			{
				if ((m_currentTrackSegment + 1) % numSegments == nextSegment)
				{
					ActivateSplineSegment(m_currentTrackSpline, nextSegment, true);
					ActivateSplineSegment(m_currentTrackSpline, (numSegments + nextSegment - 2) % numSegments, false);
				}
				else
				{
					ActivateSplineSegment(m_currentTrackSpline, (numSegments + nextSegment - 1) % numSegments, true);
					ActivateSplineSegment(m_currentTrackSpline, (nextSegment + 1) % numSegments, false);
				}
			}
		}
	}

	/// <summary>
	/// Spline position when on a spline, otherwise hub position in the current sector. One of the
	/// two is expected to be set.
	/// </summary>
	public Vector3 GetTrackPoint()
	{
		if (m_currentTrackSpline != null)
		{
			return m_currentTrackSpline.PointAtT(m_currentT);
		}
		return m_currentTrackHub.PointAt(m_currentT, CurrentHubSector);
	}

	/// <summary>
	/// Fills the track frame at the current T. The spline tangent is normalised here; the hub's is
	/// used as returned. When on neither piece, it returns a fixed frame at the origin with a wide
	/// width of 1000.
	/// </summary>
	public void GetTrackInfo(out Vector3 point, out Vector3 tangent, out Vector3 normal, out float width, out float centreHeight)
	{
		if (m_currentTrackSpline != null)
		{
			m_currentTrackSpline.InfoAtT(m_currentT, out point, out tangent, out normal, out width);
			Vector3Utils.Normalise(ref tangent);
			centreHeight = m_currentTrackSpline.HeightAt(m_currentT, 0f);
		}
		else if (m_currentTrackHub != null)
		{
			m_currentTrackHub.InfoAt(m_currentT, CurrentHubSector, out point, out tangent, out normal, out width);
			centreHeight = m_currentTrackHub.HeightAt(0f);
		}
		else
		{
			point = Vector3.zero;
			tangent = Vector3.forward;
			normal = Vector3.right;
			width = 1000f;
			centreHeight = 0f;
		}
	}

	/// <summary>
	/// Priority order: the override, then the spline's point at T, then the hub's start point.
	/// After that, if the hub keeps continuity, the grapple point already held is returned;
	/// otherwise null. The override test uses Unity's object-to-bool conversion.
	/// </summary>
	public GrapplePoint GetTrackGrapplePoint()
	{
		if (m_grapplePointOverride)
		{
			return m_grapplePointOverride;
		}
		if (m_currentTrackSpline != null)
		{
			return m_currentTrackSpline.GrapplePointAt(m_currentT);
		}
		if (m_currentTrackHub.m_allowGrapplePointStart != null)
		{
			return m_currentTrackHub.m_allowGrapplePointStart;
		}
		return (!m_currentTrackHub.m_grappleContinuity) ? null : m_grapplePoint;
	}

	/// <summary>
	/// Hubs count as fully covered by the rumble proportion (1).
	/// </summary>
	public float GetTrackRumbleAreaProp()
	{
		if (m_currentTrackSpline != null)
		{
			return m_currentTrackSpline.rumbleAreaProp;
		}
		return 1f;
	}

	public float GetTrackRumbleAvoidProp()
	{
		if (m_currentTrackSpline != null)
		{
			return m_currentTrackSpline.rumbleAvoidProp;
		}
		return 1f;
	}

	/// <summary>
	/// Decides whether a grapple already held may continue. The override always counts, a spline
	/// checks its own grapple area at T, and a hub only allows the current point when it keeps
	/// continuity.
	/// </summary>
	public bool IsInGrapplePoint(GrapplePoint gp)
	{
		if (gp == m_grapplePointOverride)
		{
			return true;
		}
		if (m_currentTrackSpline != null)
		{
			return m_currentTrackSpline.IsInGrappleArea(gp, m_currentT);
		}
		return m_currentTrackHub.m_grappleContinuity && gp == m_grapplePoint;
	}

	/// <summary>
	/// Queues an impulse of twice m_launchImpulse for the next ApplyBoost and starts the
	/// launch-thrust window. With defaults, impulse 4 and 0.75 s of thrust tripled.
	/// </summary>
	public override void RaceEvent_Launch()
	{
		base.RaceEvent_Launch();
		HandbrakeOn = false;
		m_boostImpulse = m_launchImpulse * 2f;
		m_launchThrustRemaining = m_launchThrustTime;
	}

	/// <summary>
	/// Front rope anchor: half spread ahead of the centre of mass, at the centre-of-mass height
	/// along the vehicle's up axis. UpdateGrapplePoint and ApplyGrappling compute the same point.
	/// </summary>
	public override Vector3 GrappleFrontPos
	{
		get
		{
			Vector3 frontPos = m_position;
			frontPos += m_forward * m_grappleHalfSpread;
			frontPos += m_up * m_centerOfMassY;
			return frontPos;
		}
	}

	/// <summary>
	/// Bodies without a rigidbody are static scenery. Hits on the track-surround layer send
	/// surround events, and other heavy vertical hits send a track event. Hits with a rigidbody are
	/// treated as vehicle collisions.
	/// </summary>
	private void OnCollisionEnter(Collision _collision)
	{
		Vehicle otherVehicle = null;
		if (_collision.rigidbody == null)
		{
			if (_collision.gameObject.layer == m_trackSurroundLayer)
			{
				// Only the speed along the track normal counts, that is the sideways part of the
				// impact. Above 2 it is minor and above 4 it is major.
				float impactSpeed = Mathf.Abs(Vector3.Dot(_collision.relativeVelocity, TrackNormal));
				if (impactSpeed > c_minorCollisionVelocity)
				{
					SendSurroundCollisionEvent(impactSpeed > c_majorCollisionVelocity);
				}
				// Any surround contact, however soft, makes the vehicle drop its mini rewards next
				// step and cancels the reward for the current grapple.
				m_dropMiniReward = true;
				m_validGrappleMiniReward = false;
			}
			else if (_collision.impactForceSum.y > 5f)
			{
				SendTrackCollisionEvent();
			}
		}
		else
		{
			otherVehicle = _collision.gameObject.GetComponent<Vehicle>();
			float relativeSpeedSq = _collision.relativeVelocity.sqrMagnitude;
			if (m_visuals != null && _collision.contacts.Length > 0 && relativeSpeedSq > c_minorCollisionVelocitySq)
			{
				ContactPoint[] contacts = _collision.contacts;
				// Average of the two bodies' velocities, passed to the collision event.
				Vector3 averageVelocity = (_collision.rigidbody.velocity + m_rigidbody.velocity) * 0.5f;
				Vector3 contactPoint = contacts[0].point;
				Vector3 contactNormal = contacts[0].normal;
				// Contact points are averaged and normals summed then normalised. Two contacts at
				// x=0 and x=2 give a point at x=1.
				if (contacts.Length > 1)
				{
					for (int i = 1; i != contacts.Length; i++)
					{
						contactPoint += contacts[i].point;
						contactNormal += contacts[i].normal;
					}
					contactPoint *= 1f / (float)contacts.Length;
					contactNormal.Normalize();
				}
				bool isMajor = relativeSpeedSq > c_majorCollisionVelocitySq;
				// This vehicle counts as the loudest if the other has no visuals, its volume scale
				// is not above ours, or its PlayerIndex is higher.
				bool isLoudest = otherVehicle == null || otherVehicle.Visuals == null || otherVehicle.Visuals.VolumeScale <= m_visuals.VolumeScale || otherVehicle.PlayerIndex > PlayerIndex;
				SendVehicleCollisionEvent(contactPoint, contactNormal, averageVelocity, isMajor, isLoudest);
				// The battering ram acts at most once every 0.25 s. It only affects bodies ahead
				// along the track tangent, pushing them sideways away from this vehicle's side and
				// backwards, and spinning them. VelocityChange mode ignores their mass.
				if (HasUpgrade(Upgrade.BatteringRam) && m_batteringRamCountdown <= 0f)
				{
					m_batteringRamCountdown = 0.25f;
					Vector3 offset = _collision.rigidbody.position - m_rigidbody.position;
					float along = Vector3.Dot(offset, m_trackTangent);
					if (along >= 0f)
					{
						float across = Vector3.Dot(offset, m_trackNormal);
						Vector3 pushDirection;
						Vector3 spinAxis;
						if (across >= 0f)
						{
							pushDirection = m_trackNormal;
							spinAxis = Vector3.up;
						}
						else
						{
							pushDirection = -m_trackNormal;
							spinAxis = Vector3.down;
						}
						_collision.rigidbody.AddForce(pushDirection * m_batteringRamSpeedLateral - m_trackTangent * m_batteringRamSpeedBack, ForceMode.VelocityChange);
						_collision.rigidbody.AddTorque(spinAxis * m_batteringRamSpin, ForceMode.VelocityChange);
						SendBatteringRamEvent(contactPoint, pushDirection);
					}
				}
			}
		}
		// Fires for every rigidbody collision where the other object has a Vehicle, even below the
		// speed thresholds above.
		if (otherVehicle != null && this.OnHitByOtherVehicleEvent != null)
		{
			this.OnHitByOtherVehicleEvent(_collision, this, otherVehicle);
		}
	}

	/// <summary>
	/// Priming is taken up by the next UpdateGrapplePoint. With the handbrake on, the button is
	/// recorded but no grapple starts. Resetting the hold time restarts the grapple ramp-up.
	/// </summary>
	public void ButtonDown()
	{
		if (!HandbrakeOn)
		{
			m_grapplePriming = true;
		}
		m_isButtonDown = true;
		m_buttonDownTime = 0f;
	}

	/// <summary>
	/// Clearing m_isButtonDown makes the next UpdateGrapplePoint release any held grapple.
	/// </summary>
	public void ButtonUp()
	{
		m_grapplePriming = false;
		m_isButtonDown = false;
		m_buttonDownTime = 0f;
	}

	/// <summary>
	/// Doubling runs after serialized values are applied, so the inspector values for thrust and
	/// anchor spread are half of the effective ones. m_finishLine is read later by Start and
	/// UpdateTrackLocation.
	/// </summary>
	private void Awake()
	{
		m_transform = base.transform;
		m_rigidbody = base.rigidbody;
		m_forwardForce *= 2f;
		m_grappleHalfSpread *= 2f;
		m_trackSurroundLayer = LayerMask.NameToLayer("TrackSurround");
		m_finishLine = FinishLine.Get();
	}

	/// <summary>
	/// Direction 2 is the Z axis, so each capsule lies along the vehicle's forward axis, centred on
	/// the vehicle.
	/// </summary>
	private CapsuleCollider CreateChildCapsuleCollider(string name)
	{
		GameObject childObject = new GameObject(name);
		childObject.transform.parent = m_transform;
		childObject.transform.localPosition = Vector3.zero;
		childObject.transform.localRotation = Quaternion.identity;
		CapsuleCollider capsuleCollider = childObject.AddComponent<CapsuleCollider>();
		capsuleCollider.center = Vector3.zero;
		capsuleCollider.direction = 2;
		return capsuleCollider;
	}

	/// <summary>
	/// Order matters here: the capsules must exist before SplineSegmentInit toggles their collision
	/// pairs, and the front distance must be known before the vehicle's T is measured at its front.
	/// </summary>
	private void Start()
	{
		m_distributor = PlayerIndex;
		// Trigger capsule on the TriggerActivators layer, used for trigger volumes rather than
		// solid contact.
		CapsuleCollider triggerCollider = CreateChildCapsuleCollider("Trigger");
		triggerCollider.gameObject.layer = LayerMask.NameToLayer("TriggerActivators");
		triggerCollider.center = Vector3.zero;
		triggerCollider.radius = 0.88f;
		triggerCollider.height = c_vehicleLength;
		triggerCollider.isTrigger = true;
		PhysicMaterial vehicleMaterial = (PhysicMaterial)Resources.Load("PhysicsMaterials/Vehicle");
		string[] capsuleNames = new string[] { "Left Capsule", "Right Capsule" };
		for (int i = 0; i != capsuleNames.Length; i++)
		{
			CapsuleCollider sideCapsule = CreateChildCapsuleCollider(capsuleNames[i]);
			// i=0 places the left-named capsule at x=+0.4, and i=1 places the right-named capsule
			// at x=-0.4.
			sideCapsule.center = new Vector3((i != 0) ? (-0.4f) : 0.4f, -0.2f, 0f);
			sideCapsule.radius = 0.6f;
			sideCapsule.height = c_vehicleLength;
			sideCapsule.sharedMaterial = vehicleMaterial;
		}
		// Inner capsule on VehicleInner. It is the collider paired against each segment's track
		// collider. The larger surround capsule on VehicleOuter is paired against surround
		// colliders.
		m_trackCollider = CreateChildCapsuleCollider("Track Capsule");
		m_trackCollider.center = new Vector3(0f, -0.2f, 0f);
		m_trackCollider.radius = 0.6f;
		m_trackCollider.height = c_vehicleLength;
		m_trackCollider.sharedMaterial = vehicleMaterial;
		m_trackCollider.gameObject.layer = LayerMask.NameToLayer("VehicleInner");
		m_surroundCollider = CreateChildCapsuleCollider("Surround Capsule");
		m_surroundCollider.center = new Vector3(0f, -0.4f, 0f);
		m_surroundCollider.radius = 1f;
		m_surroundCollider.height = 3.8f;
		m_surroundCollider.sharedMaterial = vehicleMaterial;
		m_surroundCollider.gameObject.layer = LayerMask.NameToLayer("VehicleOuter");
		float suspensionDistance = 0.25f;
		JointSpring suspensionSpring = default(JointSpring);
		// Spring strength is twice the field: 0.3 gives 0.6.
		suspensionSpring.spring = m_suspensionSpringStrength * 2f;
		suspensionSpring.damper = 0.2f;
		suspensionSpring.targetPosition = 0f;
		m_wheels = new WheelCollider[4];
		for (int j = 0; j < 4; j++)
		{
			// Decodes the wheel index. For example j=3 gives back-left "BL" with centre (-0.8,
			// -0.4, -1.2), since the offsets are 0.4*2 sideways and 0.6*2 lengthwise.
			bool isRight = (j & 1) == 0;
			bool isFront = (j & 2) == 0;
			float rightSign = ((!isRight) ? (-1f) : 1f);
			float frontSign = ((!isFront) ? (-1f) : 1f);
			GameObject wheelObject = new GameObject(((!isFront) ? "B" : "F") + ((!isRight) ? "L" : "R") + " Wheel");
			wheelObject.transform.parent = m_transform;
			wheelObject.transform.localPosition = Vector3.zero;
			wheelObject.transform.localRotation = Quaternion.identity;
			wheelObject.transform.localScale = Vector3.one;
			wheelObject.layer = LayerMask.NameToLayer("Wheels");
			WheelCollider wheelCollider = wheelObject.AddComponent<WheelCollider>();
			wheelCollider.suspensionDistance = suspensionDistance;
			wheelCollider.center = new Vector3(0.4f * rightSign * 2f, -0.4f, 0.6f * frontSign * 2f);
			wheelCollider.radius = 0.5f;
			wheelCollider.mass = 0f;
			wheelCollider.suspensionSpring = suspensionSpring;
			m_wheels[j] = wheelCollider;
			// With the handbrake off, forward stiffness is 0 so wheels roll freely, while sideways
			// stiffness is m_wheelFriction for grip. With it on, both are 5. The curve left in the
			// field afterwards holds the sideways value, which UpdateHandbrake later blends from.
			m_wheelFrictionCurve = default(WheelFrictionCurve);
			m_wheelFrictionCurve.extremumSlip = 2f;
			m_wheelFrictionCurve.extremumValue = 1000f;
			m_wheelFrictionCurve.asymptoteSlip = 4f;
			m_wheelFrictionCurve.asymptoteValue = 500f;
			m_wheels[j].brakeTorque = ((!m_handbrakeOn) ? 0f : c_handbrakeTorque);
			m_wheelFrictionCurve.stiffness = ((!m_handbrakeOn) ? 0f : 5f);
			wheelCollider.forwardFriction = m_wheelFrictionCurve;
			m_wheelFrictionCurve.stiffness = ((!m_handbrakeOn) ? m_wheelFriction : 5f);
			wheelCollider.sidewaysFriction = m_wheelFrictionCurve;
		}
		m_rigidbody.inertiaTensor = new Vector3(1.17f, 1.33f, 0.34f);
		// The constraint body is a separate root object at the origin, facing up. OnEnable,
		// OnDisable and OnDestroy therefore manage it explicitly.
		GameObject constraintObject = new GameObject("VehicleConstraint");
		constraintObject.transform.position = Vector3.zero;
		constraintObject.transform.rotation = Quaternion.LookRotation(Vector3.up);
		Rigidbody constraintBody = constraintObject.AddComponent<Rigidbody>();
		constraintBody.isKinematic = true;
		m_constraint = constraintBody;
		// Linear motion and yaw about the joint axis (up) are free. Rotation about the secondary
		// axis (right) is limited to 45 degrees and about the remaining axis to 20 degrees,
		// relative to the constraint body's orientation.
		ConfigurableJoint configurableJoint = base.gameObject.AddComponent<ConfigurableJoint>();
		configurableJoint.connectedBody = constraintBody;
		configurableJoint.axis = Vector3.up;
		configurableJoint.secondaryAxis = Vector3.right;
		configurableJoint.xMotion = ConfigurableJointMotion.Free;
		configurableJoint.yMotion = ConfigurableJointMotion.Free;
		configurableJoint.zMotion = ConfigurableJointMotion.Free;
		configurableJoint.angularXMotion = ConfigurableJointMotion.Free;
		configurableJoint.angularYMotion = ConfigurableJointMotion.Limited;
		configurableJoint.angularZMotion = ConfigurableJointMotion.Limited;
		SoftJointLimit softJointLimit = default(SoftJointLimit);
		softJointLimit.limit = 45f;
		configurableJoint.angularYLimit = softJointLimit;
		softJointLimit.limit = 20f;
		configurableJoint.angularZLimit = softJointLimit;
		// Half the capsule length, so the track is tracked at the vehicle's nose.
		m_distToVehicleFront = m_trackCollider.height * 0.5f;
		m_centerOfMassY = m_rigidbody.centerOfMass.y;
		m_currentTrackSpline = TrackSpline.FindClosestToPoint(m_transform.position);
		m_currentTrackHub = null;
		// int.MaxValue marks "no hub sector" while on a spline.
		m_currentHubSector = int.MaxValue;
		if (m_currentTrackSpline != null)
		{
			// Turns the vehicle to the spline tangent at its centre, then measures T again at the
			// nose, which is the point UpdateTrackLocation will use.
			m_currentT = m_currentTrackSpline.ClosestTTo(m_transform.position);
			m_transform.forward = m_currentTrackSpline.TangentAtT(m_currentT).normalized;
			m_currentT = m_currentTrackSpline.ClosestTTo(m_transform.position + m_transform.forward * m_distToVehicleFront);
			GetTrackInfo(out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth, out m_trackCentreHeight);
			SplineSegmentInit();
		}
		// Old and current poses start equal, so the first interpolation does not jump.
		m_oldPosition = (m_position = m_transform.position);
		m_oldRotation = (m_rotation = m_transform.rotation);
		m_right = m_transform.right;
		m_up = m_transform.up;
		m_forward = m_transform.forward;
		m_AIControlled = GetComponent<VehicleAIController>() != null;
		if (m_visuals == null)
		{
			m_visuals = GetComponentInChildren<VehicleVisuals>();
			m_visualsTransform = (m_visuals != null) ? m_visuals.transform : null;
		}
		if (m_visuals != null)
		{
			m_visuals.Init(this);
			m_visualsTransform.rotation = m_rotation;
			m_visualsTransform.position = m_position - m_up * 0.8f;
		}
		// A ramp-up time of 0.5 gives a scale of 2, so the grapple reaches full force 0.5 s after
		// the press. A zero or negative time means no ramp.
		m_grappleRampUpScale = ((!(m_grappleRampUpTime > 0f)) ? 100000000f : (1f / m_grappleRampUpTime));
		m_waypoint = 0;
		// On a looping spline, each wrap across the end moves the waypoint counter by 2. If the
		// vehicle starts on the far side of the wrap from the finish line, the counter starts
		// offset by that 2 so the first lap is counted alike. For example, maxT 40, finish at 5
		// and vehicle at 35 gives -2.
		if (m_currentTrackSpline.HubAtTail == null)
		{
			float trackSplineT = m_finishLine.TrackSplineT;
			float maxT = m_finishLine.TrackSpline.MaxT;
			if (trackSplineT < 0.25f * maxT && m_currentT > 0.75f * maxT)
			{
				m_waypoint = -2;
			}
			else if (trackSplineT > 0.75f * maxT && m_currentT < 0.25f * maxT)
			{
				m_waypoint = 2;
			}
		}
		// Mini rewards are enabled only on tracks that contain a PowerBox-tagged object.
		if (GameObject.FindGameObjectWithTag("PowerBox") != null)
		{
			EnableMiniRewards = true;
		}
		// When TimeManager smoothing is off, Unity's rigidbody interpolation is used; otherwise
		// Update blends the visuals itself.
		m_rigidbody.interpolation = ((!TimeManager.EnableSmoothing) ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None);
	}

	/// <summary>
	/// The constraint is not a child object, so its active state has to follow this component's.
	/// </summary>
	private void OnEnable()
	{
		if (m_constraint != null)
		{
			m_constraint.gameObject.active = true;
		}
	}

	private void OnDisable()
	{
		if (m_constraint != null)
		{
			m_constraint.gameObject.active = false;
		}
	}

	/// <summary>
	/// Drops rumble subscribers and destroys the constraint. A human vehicle still holding a
	/// grapple also gives back its count on the grapple point; AI vehicles never add to it.
	/// </summary>
	protected override void OnDestroy()
	{
		OnRumbleAreaEvent = null;
		if (m_constraint != null)
		{
			UnityEngine.Object.Destroy(m_constraint.gameObject);
		}
		if (m_grapplePoint != null && !m_AIControlled)
		{
			m_grapplePoint.NumGrapplingObjects--;
		}
	}

	/// <summary>
	/// frameProp says how far the rendered moment lies between physics poses. The visuals get it
	/// even when the blending here is done by Unity.
	/// </summary>
	private void Update()
	{
		float frameProp = 1f;
		if (m_rigidbody.interpolation != RigidbodyInterpolation.None)
		{
			Vector3 movement = m_rigidbody.position - m_position;
			float movementSq = movement.sqrMagnitude;
			if (movementSq > 1E-06f)
			{
				// Projects the interpolated transform onto the step movement. Stored z=0, body z=2
				// and transform z=1.5 give 0.75. Movement below 1e-6 squared keeps 1.
				frameProp = Vector3.Dot(m_transform.position - m_position, movement) / movementSq;
			}
		}
		else
		{
			frameProp = TimeManager.FrameProp;
			if (m_visualsTransform != null)
			{
				// A negative value means the render time comes before the last physics step, so
				// the blend uses the old and current poses. For example, -0.25 blends 0.75 of the
				// way from old to current.
				if (frameProp < 0f)
				{
					m_visualsTransform.rotation = Quaternion.Lerp(m_oldRotation, m_rotation, frameProp + 1f);
					// Visuals sit 0.8 below the body along their own up, the same offset Start
					// uses.
					m_visualsTransform.position = Vector3Utils.LerpNoClamp(m_oldPosition, m_position, frameProp + 1f) - m_visualsTransform.up * 0.8f;
				}
				else
				{
					m_visualsTransform.rotation = Quaternion.Lerp(m_rotation, m_rigidbody.rotation, frameProp);
					m_visualsTransform.position = Vector3Utils.LerpNoClamp(m_position, m_rigidbody.position, frameProp) - m_visualsTransform.up * 0.8f;
				}
			}
		}
		if (m_visuals != null)
		{
			m_visuals.VehicleUpdate(frameProp);
		}
	}

	private void FixedUpdate()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		m_distributor++;
		m_buttonDownTime += fixedDeltaTime;
		// Subscribers see the previous stored position and the new body position before the
		// snapshot below replaces them.
		if (this.OnMovementEvent != null)
		{
			this.OnMovementEvent(m_position, m_rigidbody.position, fixedDeltaTime);
		}
		// Everything after this reads the stored pose and axes, not the live body, so all forces
		// in one step agree on the pose.
		m_oldPosition = m_position;
		m_oldRotation = m_rotation;
		m_position = m_rigidbody.position;
		m_rotation = m_rigidbody.rotation;
		m_right = m_rotation * Vector3.right;
		m_up = m_rotation * Vector3.up;
		m_forward = m_rotation * Vector3.forward;
		// Track location must come first: every later step reads the track point, tangent, normal
		// and width it caches.
		UpdateTrackLocation();
		UpdateSuspension();
		// The rumble check runs every other step, but the events below fire every step using the
		// last computed flags.
		if ((m_distributor & 1) == 0)
		{
			UpdateInRumbleArea();
		}
		DispatchRumbleAreaEvent();
		UpdateGrapplePoint();
		ApplyDragAndDownforce();
		if (!IsDead && (m_currentTrackSpline != null || m_currentTrackHub != null))
		{
			ApplyStraightening(fixedDeltaTime);
		}
		UpdateTrackEdgeData();
		// When both track edges are air, a yaw-only torque (gain 400, damping 50) turns the nose
		// toward the tangent, and a quarter of the sideways velocity is removed each step.
		if (m_visuals != null && InnerEdgeType == TrackEdgeType.Air && OuterEdgeType == TrackEdgeType.Air)
		{
			Vector3 alignTorque = Vector3.Cross(m_forward, m_trackTangent);
			alignTorque.x = 0f;
			alignTorque.z = 0f;
			Vector3 torqueAxis = alignTorque.normalized;
			alignTorque *= 400f;
			alignTorque -= torqueAxis * Vector3.Dot(m_rigidbody.angularVelocity, torqueAxis) * 50f;
			m_rigidbody.AddTorque(alignTorque);
			Vector3 bodyVelocity = m_rigidbody.velocity;
			Vector3 lateralVelocityChange = m_trackNormal * (Vector3.Dot(bodyVelocity, m_trackNormal) * -0.25f);
			m_rigidbody.AddForce(lateralVelocityChange, ForceMode.VelocityChange);
		}
		ApplyGrappleSteering();
		// The front rope force is stored so ApplyThrust can scale thrust while the rope pulls.
		m_currentGrappleForce = ((!(m_grapplePoint != null)) ? 0f : ApplyGrappling());
		if (m_handbrakeOn)
		{
			UpdateHandbrake(fixedDeltaTime);
		}
		else
		{
			ApplyThrust(fixedDeltaTime);
		}
		ApplyBoost(fixedDeltaTime);
		if (m_visuals != null)
		{
			m_visuals.VehicleFixedUpdate(m_distributor);
		}
		// The respawn timer runs every other step, so it gets double the delta to count real time.
		// After more than 2.5 s facing against the track, the body is lifted 2 units, faced along
		// the tangent and stopped.
		if ((m_distributor & 1) == 0 && !IsDead)
		{
			UpdateRespawnTimer(fixedDeltaTime * 2f);
			if (m_respawnTimer > 2.5f)
			{
				Vector3 position = m_rigidbody.position;
				position.y += 2f;
				m_rigidbody.MovePosition(position);
				Quaternion respawnRotation = Quaternion.LookRotation(m_trackTangent, m_surfaceNormal);
				m_rigidbody.MoveRotation(respawnRotation);
				m_rigidbody.velocity = Vector3.zero;
				m_respawnTimer = 0f;
				m_fastTurnTimer = 0f;
			}
		}
		m_lapTime += fixedDeltaTime;
		if (m_batteringRamCountdown > 0f)
		{
			m_batteringRamCountdown = Mathf.Max(0f, m_batteringRamCountdown - fixedDeltaTime);
		}
	}

	/// <summary>
	/// Runs up to two passes, so that crossing from a spline into a hub, or from a hub onto a
	/// spline, can be followed in the same step. The lookup point is the vehicle's nose.
	/// </summary>
	private void UpdateTrackLocation()
	{
		Vector3 vehicleFront = m_position + m_forward * m_distToVehicleFront;
		for (int i = 0; i < 2; i++)
		{
			if (m_currentTrackSpline != null)
			{
				// The search starts where the last step's motion predicts and stays within plus or
				// minus 0.5 of the current T. For example, T 3.0 with previous delta 0.2 gives
				// hint 3.2, window 0.2 and bounds 2.5 to 3.5.
				float tHint = m_currentT + m_prevDeltaT;
				float maxDistance = Mathf.Clamp(Mathf.Abs(m_prevDeltaT), 0.05f, 0.5f);
				float newT = m_currentTrackSpline.ClosestTTo(vehicleFront, tHint, maxDistance, m_currentT - 0.5f, m_currentT + 0.5f);
				m_prevDeltaT = newT - m_currentT;
				// On a looping spline a wrap needs no second pass. On a spline with a tail hub, a
				// pass that ends in a hub leaves the result unresolved.
				bool isResolved = m_currentTrackSpline.HubAtTail == null;
				TrackSpline currentTrackSpline = m_currentTrackSpline;
				if (newT > m_currentTrackSpline.MaxT)
				{
					if (m_currentTrackSpline.HubAtTail != null)
					{
						// Leaving by the tail moves the counter on only if it equals this spline's
						// waypoint number.
						if (m_waypoint == m_currentTrackSpline.Waypoint)
						{
							m_waypoint++;
						}
						m_currentTrackHub = m_currentTrackSpline.HubAtTail;
						m_currentHubSector = m_currentTrackSpline.HubSectorAtTail;
						m_currentT = m_currentTrackHub.MinSectorT(CurrentHubSector);
						m_currentTrackSpline = null;
						m_prevDeltaT = 0f;
					}
					else
					{
						// Wrapping forward on a loop: maxT 40 and newT 40.3 give T 0.3 and a
						// waypoint counter 2 higher.
						m_waypoint += 2;
						m_currentT = newT - m_currentTrackSpline.MaxT;
					}
				}
				else if (newT < 0f)
				{
					if (m_currentTrackSpline.HubAtHead != null)
					{
						// A counter equal to NumWaypoints is read as 0 before comparing, so
						// reversing out of a lap's last spline matches its waypoint.
						int wrappedWaypoint = ((m_waypoint != m_finishLine.NumWaypoints) ? m_waypoint : 0);
						if (wrappedWaypoint == m_currentTrackSpline.Waypoint)
						{
							m_waypoint--;
						}
						m_currentTrackHub = m_currentTrackSpline.HubAtHead;
						m_currentHubSector = m_currentTrackSpline.HubSectorAtHead;
						m_currentT = m_currentTrackHub.MaxSectorT(CurrentHubSector);
						m_currentTrackSpline = null;
						m_prevDeltaT = 0f;
					}
					else
					{
						m_waypoint -= 2;
						m_currentT = newT + m_currentTrackSpline.MaxT;
					}
				}
				else
				{
					m_currentT = newT;
					isResolved = true;
				}
				// Uses the spline from before this pass. CompleteLap resets the counter to 0, so a
				// crossing counts only once.
				if (m_finishLine != null && currentTrackSpline == m_finishLine.TrackSpline && m_waypoint >= m_finishLine.NumWaypoints && m_currentT > m_finishLine.TrackSplineT)
				{
					CompleteLap(m_currentT - m_finishLine.TrackSplineT, m_prevDeltaT);
				}
				if (m_currentTrackHub != null)
				{
					SplineSegmentToHubTransition();
					m_currentTrackSegment = 0;
				}
				else
				{
					// The segment changes once T passes n-0.667: T=2.3 gives 2 and T=2.4 gives 3.
					int nextSegment = (int)(m_currentT + 0.667f);
					if (nextSegment != m_currentTrackSegment)
					{
						SplineSegmentTransition(nextSegment);
						m_currentTrackSegment = nextSegment;
					}
				}
				if (isResolved)
				{
					break;
				}
				continue;
			}
			if (m_currentTrackHub != null)
			{
				float closestT;
				int closestHubSector;
				m_currentTrackHub.ClosestInfoTo(vehicleFront, out closestT, out closestHubSector);
				// Leaving the hub through an outgoing sector past its maximum T starts that spline
				// at T 0. Leaving through an incoming sector below its minimum T enters that
				// spline at its end, going backwards. Otherwise the vehicle stays in the hub.
				bool isOutgoing = m_currentTrackHub.IsSectorOutgoing(closestHubSector);
				if (isOutgoing && closestT > m_currentTrackHub.MaxSectorT(closestHubSector))
				{
					m_currentTrackSpline = m_currentTrackHub.SplineAtSector(closestHubSector);
					HubToSplineSegmentTransition(true);
					m_currentT = 0f;
					m_currentTrackHub = null;
					m_currentHubSector = int.MaxValue;
					// The expected next waypoint wraps to 0 after the last one.
					int nextWaypoint = ((m_waypoint + 1 != m_finishLine.NumWaypoints) ? (m_waypoint + 1) : 0);
					if (nextWaypoint == m_currentTrackSpline.Waypoint)
					{
						m_waypoint++;
					}
				}
				else if (!isOutgoing && closestT < m_currentTrackHub.MinSectorT(closestHubSector))
				{
					m_currentTrackSpline = m_currentTrackHub.SplineAtSector(closestHubSector);
					HubToSplineSegmentTransition(false);
					m_currentT = m_currentTrackSpline.MaxT;
					m_currentTrackHub = null;
					m_currentHubSector = int.MaxValue;
					if (m_waypoint - 1 == m_currentTrackSpline.Waypoint)
					{
						m_waypoint--;
					}
				}
				else
				{
					m_currentT = closestT;
					m_currentHubSector = closestHubSector;
					break;
				}
			}
		}
		// Refreshes the cached track frame and the speed along the tangent. Straightening,
		// grappling and the rumble check read them.
		GetTrackInfo(out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth, out m_trackCentreHeight);
		m_trackForwardSpeed = Vector3.Dot(m_rigidbody.velocity, m_trackTangent);
	}

	/// <summary>
	/// Reads ground hits wheel pair by wheel pair, stores local hit positions and counts contacts.
	/// It then works out a surface normal and turns the constraint body to face it. With no
	/// grounded wheel the normal is world up.
	/// </summary>
	private void UpdateSuspension()
	{
		bool anyWheelGrounded = false;
		Vector3 up = Vector3.up;
		Quaternion inverseRotation = Quaternion.Inverse(m_rotation);
		int numContacts = 0;
		for (int i = 0; i != 2; i++)
		{
			int rightIndex = i * 2;
			int leftIndex = i * 2 + 1;
			WheelCollider rightWheel = m_wheels[rightIndex];
			WheelCollider leftWheel = m_wheels[leftIndex];
			WheelHit rightHit;
			bool rightGrounded = rightWheel.GetGroundHit(out rightHit);
			WheelHit leftHit;
			bool leftGrounded = leftWheel.GetGroundHit(out leftHit);
			anyWheelGrounded |= rightGrounded || leftGrounded;
			m_wheelIsGrounded[rightIndex] = rightGrounded;
			m_wheelIsGrounded[leftIndex] = leftGrounded;
			if (rightGrounded)
			{
				// Hit normals are added to world up. The one- and two-contact case later subtracts
				// that world up again. For example, normals n1 and n2 give normalize(n1+n2).
				up += rightHit.normal;
				Vector3 rightHitLocal = inverseRotation * (rightHit.point - m_position);
				m_wheelHitPositions[rightIndex] = rightHitLocal;
				m_groundContactPositions[numContacts++] = rightHit.point;
			}
			if (leftGrounded)
			{
				up += leftHit.normal;
				Vector3 leftHitLocal = inverseRotation * (leftHit.point - m_position);
				m_wheelHitPositions[leftIndex] = leftHitLocal;
				m_groundContactPositions[numContacts++] = leftHit.point;
			}
		}
		m_isOnSurface = anyWheelGrounded;
		if (anyWheelGrounded)
		{
			// With three or more contacts, the normal comes from triangle cross products flipped
			// to point upward. The second triangle, when present, uses contacts 1 and 2 against
			// contact 3. A single triangle's normal is already unit length.
			int numTriangles = numContacts - 2;
			if (numTriangles > 0)
			{
				up = Vector3.zero;
				for (int j = 0; j != numTriangles; j++)
				{
					Vector3 lhs = m_groundContactPositions[1] - m_groundContactPositions[j * 3];
					Vector3 rhs = m_groundContactPositions[2] - m_groundContactPositions[j * 3];
					Vector3 triangleNormal = Vector3.Cross(lhs, rhs).normalized;
					if (triangleNormal.y < 0f)
					{
						up -= triangleNormal;
					}
					else
					{
						up += triangleNormal;
					}
				}
				if (numTriangles > 1)
				{
					up.Normalize();
				}
			}
			else
			{
				up = (up - Vector3.up).normalized;
			}
		}
		m_surfaceNormal = up;
		// Turning the constraint to the surface normal keeps the joint's angle limits relative to
		// the ground under the wheels.
		m_constraint.MoveRotation(Quaternion.LookRotation(m_surfaceNormal));
	}

	/// <summary>
	/// Measures the vehicle's sideways offset from the track centre along the track normal, pushed
	/// 0.9 outward, and maps it into the rumble band near the edge. The edge flag follows the band.
	/// The rumble flag is kept only when the track bends away from that side strongly enough, that
	/// is when the vehicle is on the outside of a tight bend.
	/// </summary>
	private void UpdateInRumbleArea()
	{
		if (m_currentTrackSpline != null)
		{
			float trackLateral = Vector3.Dot(m_trackPoint, m_trackNormal);
			float vehicleLateral = Vector3.Dot(m_position, m_trackNormal);
			float lateralOffset = vehicleLateral - trackLateral;
			float edgeMargin = 0.9f;
			// The band runs from width*prop to width. Width 10, prop 0.8 and offset 8.6 give
			// (8.6+0.9-8)/2 = 0.75.
			float rumbleStart = m_trackWidth * GetTrackRumbleAreaProp();
			float rumbleRange = m_trackWidth - rumbleStart;
			if (lateralOffset < 0f)
			{
				float outerOffset = lateralOffset - edgeMargin;
				m_rumbleAreaProp = Mathf.Clamp01((0f - outerOffset - rumbleStart) / rumbleRange);
				m_isInRumbleArea = m_rumbleAreaProp > 0f;
				m_isOnTrackEdge = m_isInRumbleArea;
				// Dividing the tangent derivative by ds/dt gives its rate of change per unit
				// length. The dot with the normal must pass 0.5 toward the side away from the
				// vehicle.
				Vector3 curvature = m_currentTrackSpline.TangentDTAtT(m_currentT);
				float dsDt = m_currentTrackSpline.DsDtAtT(m_currentT);
				curvature /= dsDt;
				if (Vector3.Dot(curvature, m_trackNormal) <= 0.5f)
				{
					m_isInRumbleArea = false;
					m_rumbleAreaProp = 0f;
				}
			}
			else
			{
				float outerOffset = lateralOffset + edgeMargin;
				m_rumbleAreaProp = Mathf.Clamp01((outerOffset - rumbleStart) / rumbleRange);
				m_isInRumbleArea = m_rumbleAreaProp > 0f;
				m_isOnTrackEdge = m_isInRumbleArea;
				Vector3 curvature = m_currentTrackSpline.TangentDTAtT(m_currentT);
				float dsDt = m_currentTrackSpline.DsDtAtT(m_currentT);
				curvature /= dsDt;
				if (Vector3.Dot(curvature, m_trackNormal) >= -0.5f)
				{
					m_isInRumbleArea = false;
					m_rumbleAreaProp = 0f;
				}
			}
		}
		else
		{
			m_isInRumbleArea = false;
			m_isOnTrackEdge = false;
		}
	}

	/// <summary>
	/// Fires every fixed step while the flags are set, not only when they change.
	/// </summary>
	private void DispatchRumbleAreaEvent()
	{
		if (m_isInRumbleArea && this.OnRumbleAreaEvent != null)
		{
			this.OnRumbleAreaEvent(this);
		}
		if (m_isOnTrackEdge && this.OnTrackEdgeEvent != null)
		{
			this.OnTrackEdgeEvent(this);
		}
	}

	/// <summary>
	/// Facing against the tangent builds up the timer; facing forwards resets it at once.
	/// ApplyStraightening reads the timer to start fast turns.
	/// </summary>
	private void UpdateRespawnTimer(float deltaTime)
	{
		m_isFacingForwards = Vector3.Dot(m_forward, m_trackTangent) > 0f;
		if (!m_isFacingForwards)
		{
			m_respawnTimer += deltaTime;
		}
		else
		{
			m_respawnTimer = 0f;
		}
	}

	/// <summary>
	/// Starts, ends and rewards grapples once per step, then settles any pending power-box or drop
	/// requests. Those requests are flags set by collisions and triggers since the last step.
	/// </summary>
	private void UpdateGrapplePoint()
	{
		// While priming, any held point is given back before a new one is looked up. If none is
		// found, priming stays on and the lookup repeats each step until ButtonUp.
		if (m_grapplePriming)
		{
			if (m_grapplePoint != null && !m_AIControlled)
			{
				m_grapplePoint.NumGrapplingObjects--;
			}
			m_grapplePoint = GetTrackGrapplePoint();
			if (m_grapplePoint != null)
			{
				m_grapplePriming = false;
				m_grapplePointPos = m_grapplePoint.Position;
				Vector3 frontOffset = m_forward * m_grappleHalfSpread;
				Vector3 centreOfMass = m_position + m_up * m_centerOfMassY;
				Vector3 frontPos = centreOfMass + frontOffset;
				Vector3 toGrapplePoint = m_grapplePointPos - frontPos;
				// Rope length is the horizontal distance from the front anchor, with
				// minGrappleLength as the lower bound.
				m_grappleDist = Mathf.Sqrt(toGrapplePoint.x * toGrapplePoint.x + toGrapplePoint.z * toGrapplePoint.z);
				m_grappleDist = Mathf.Max(m_grappleDist, m_grapplePoint.minGrappleLength);
				// The back rope stays off until ApplyGrappling sees the back anchor no longer
				// closing on the point.
				m_backGrappleEnabled = false;
				if (m_visuals != null)
				{
					float grappleSide = Mathf.Sign(Vector3.Dot(toGrapplePoint, m_right));
					m_visuals.m_grappleGunOffset.x = Mathf.Abs(m_visuals.m_grappleGunOffset.x) * grappleSide;
					m_visuals.StartGrapple(m_grapplePoint, frontPos, m_rigidbody.GetPointVelocity(frontPos));
				}
				if (EnableMiniRewards)
				{
					m_grappleStartSpeed = m_rigidbody.velocity.magnitude;
					// A grapple only earns a reward when it uses a different point from the last
					// one released.
					m_validGrappleMiniReward = m_grapplePoint != m_previousGrapplePoint;
				}
				if (!m_AIControlled)
				{
					m_grapplePoint.NumGrapplingObjects++;
				}
				SendGrappleEvent(m_grapplePoint);
			}
		}
		else if (m_grapplePoint != null && ((!m_isButtonDown || (!IsInGrapplePoint(m_grapplePoint) && !m_grapplePoint.m_noEnd)) || m_trackForwardSpeed < 0f))
		{
			// Release happens when the button is up, when the vehicle leaves the point's area
			// (unless the point never ends), or when it moves backwards along the track.
			SendGrappleReleaseEvent(m_grapplePoint);
			if (!m_AIControlled)
			{
				m_grapplePoint.NumGrapplingObjects--;
			}
			m_previousGrapplePoint = m_grapplePoint;
			// A reward needs a valid grapple, fewer than 2 rewards held, and either easy rewards
			// or a finishing speed above 85% of the starting speed. A start at 20 needs more than
			// 17.
			if (EnableMiniRewards && m_validGrappleMiniReward && m_numMiniRewards < 2 && (EnableEasyRewards || m_rigidbody.velocity.magnitude > m_grappleStartSpeed * 0.85f))
			{
				SendCollectMiniRewardEvent();
				m_numMiniRewards++;
			}
			m_grapplePoint = null;
		}
		if (m_numMiniRewards > 0)
		{
			// A power box boosts by 2 per held reward: 2 rewards give TriggerBoost(4). It then
			// spends all rewards or one.
			if (m_triggerPowerBox)
			{
				SendDeployMiniRewardEvent(m_powerBoxDischargeAll);
				TriggerBoost((float)m_numMiniRewards * 2f);
				m_numMiniRewards = (m_powerBoxDischargeAll ? 0 : (m_numMiniRewards - 1));
			}
			else if (m_dropMiniReward && !HasUpgrade(Upgrade.MiniRewardShield))
			{
				SendDropMiniRewardEvent();
				m_numMiniRewards = 0;
			}
		}
		// Requests last one step only, so a flag set between steps is handled at most once.
		m_triggerPowerBox = false;
		m_powerBoxDischargeAll = false;
		m_dropMiniReward = false;
	}

	/// <summary>
	/// Quadratic drag grows up to four times with the sine of the slip angle, and the rumble band
	/// adds up to three times more. Speed 10, drag 0.01 and fully sideways motion give 0.04 * 100 =
	/// 4. Downforce grows with speed squared and is greatest when moving parallel to the vehicle's
	/// floor.
	/// </summary>
	private void ApplyDragAndDownforce()
	{
		Vector3 bodyVelocity = m_rigidbody.velocity;
		float speedSq = bodyVelocity.sqrMagnitude;
		if (speedSq > 1E-06f)
		{
			Vector3 moveDir = bodyVelocity / Mathf.Sqrt(speedSq);
			float slipCos = Vector3.Dot(moveDir, m_forward);
			float slipSin = Mathf.Sqrt(Mathf.Max(0f, 1f - slipCos * slipCos));
			float dragCoeff = m_quadraticDrag * (1f + 3f * slipSin);
			float dragForce = speedSq * dragCoeff;
			if (m_isInRumbleArea)
			{
				dragForce += dragForce * m_rumbleAreaProp * 3f;
			}
			m_rigidbody.AddForce(moveDir * (0f - dragForce));
			float planarFactor = 1f - Mathf.Abs(Vector3.Dot(m_up, moveDir));
			float downforceAmount = planarFactor * planarFactor * speedSq * m_downforce;
			m_rigidbody.AddForce(m_up * (0f - downforceAmount));
		}
		// Without a grapple, spin is damped by -(2 + |w|) * w, so fast spins are damped harder.
		if (m_grapplePoint == null)
		{
			Vector3 angularVelocity = m_rigidbody.angularVelocity;
			float angularSpeed = angularVelocity.magnitude;
			m_rigidbody.AddTorque(angularVelocity * (-2f - angularSpeed * 1f));
		}
		// Pitch torque about the right axis grows with how far the nose points along the surface
		// normal.
		float pitch = Vector3.Dot(m_forward, m_surfaceNormal);
		float pitchTorque = 15f * pitch;
		m_rigidbody.AddTorque(m_right * pitchTorque);
	}

	/// <summary>
	/// Turns the vehicle back toward the track direction. A fast turn runs for 0.5 s and restarts
	/// every step that the vehicle has faced backwards for more than 1 s. Otherwise it acts only
	/// when not grappling and when heading away from the centre line.
	/// </summary>
	private void ApplyStraightening(float deltaTime)
	{
		bool fastTurn = false;
		if (m_respawnTimer > 1f)
		{
			m_fastTurnTimer = 0.5f;
		}
		m_fastTurnTimer -= deltaTime;
		if (m_fastTurnTimer > 0f)
		{
			fastTurn = true;
		}
		else
		{
			m_fastTurnTimer = 0f;
		}
		if (!(m_grapplePoint != null) || fastTurn)
		{
			float lateralOffset = Vector3.Dot(m_position - m_trackPoint, m_trackNormal);
			float lateralHeading = Vector3.Dot(m_forward, m_trackNormal);
			if (fastTurn || lateralOffset * lateralHeading > 0f)
			{
				// Normal strength is 30 - 1.5*min(speed, 15): speed 10 gives 15 and speed 15 or
				// more gives 7.5. A fast turn uses 600.
				float turnStrength = ((!fastTurn) ? (30f - 1.5f * Mathf.Min(m_trackForwardSpeed, 15f)) : 600f);
				m_rigidbody.AddTorque(m_up * (0f - turnStrength * lateralHeading));
			}
		}
	}

	/// <summary>
	/// Steers the front wheels (indices 0 and 1) toward a grapple point behind the vehicle. Points
	/// ahead of the vehicle, or no grapple, give 0.
	/// </summary>
	private void ApplyGrappleSteering()
	{
		float steerAngle = 0f;
		if (m_grapplePoint != null)
		{
			Vector3 localGrapplePos = Quaternion.Inverse(m_rotation) * (m_grapplePointPos - m_position);
			if (localGrapplePos.z < 0f)
			{
				// A point at local (3, 0, -3) gives atan2(3, 3) = 45 degrees toward +x. 57.29578
				// converts radians to degrees.
				float steerRadians = Mathf.Sign(localGrapplePos.x) * Mathf.Atan2(0f - localGrapplePos.z, Mathf.Abs(localGrapplePos.x));
				steerAngle = steerRadians * m_grappleSteering * 57.29578f;
			}
		}
		for (int i = 0; i != 2; i++)
		{
			WheelCollider wheelCollider = m_wheels[i];
			wheelCollider.steerAngle = steerAngle;
		}
	}

	/// <summary>
	/// Models the rope as two one-way springs, from anchors half a spread ahead of and behind the
	/// centre of mass, to the grapple point in the horizontal plane. It returns the front spring's
	/// force.
	/// </summary>
	private float ApplyGrappling()
	{
		float windRate = m_grapplePoint.windRate;
		if (m_isInRumbleArea && m_grappleWindInRumbleZone > windRate)
		{
			windRate = m_grappleWindInRumbleZone;
		}
		// Winding shortens the rope by windRate of its length each fixed step: 20 at 0.005 becomes
		// 19.9. In the rumble band the rate is at least m_grappleWindInRumbleZone.
		if (windRate > 0f)
		{
			m_grappleDist -= m_grappleDist * windRate;
			m_grappleDist = Mathf.Max(m_grapplePoint.minGrappleLength, m_grappleDist);
		}
		Vector3 frontOffset = m_forward * m_grappleHalfSpread;
		Vector3 centreOfMass = m_position + m_up * m_centerOfMassY;
		Vector3 frontPos = centreOfMass + frontOffset;
		Vector3 backPos = centreOfMass - frontOffset;
		Vector3 toGrappleFront;
		toGrappleFront.x = m_grapplePointPos.x - frontPos.x;
		toGrappleFront.y = 0f;
		toGrappleFront.z = m_grapplePointPos.z - frontPos.z;
		Vector3 toGrappleBack;
		toGrappleBack.x = m_grapplePointPos.x - backPos.x;
		toGrappleBack.y = 0f;
		toGrappleBack.z = m_grapplePointPos.z - backPos.z;
		Vector3 frontDir = Vector3.zero;
		float frontDist = Mathf.Sqrt(toGrappleFront.x * toGrappleFront.x + toGrappleFront.z * toGrappleFront.z);
		float invFrontDist = 1f / frontDist;
		frontDir.x = toGrappleFront.x * invFrontDist;
		frontDir.y = 0f;
		frontDir.z = toGrappleFront.z * invFrontDist;
		Vector3 backDir = Vector3.zero;
		float backDist = Mathf.Sqrt(toGrappleBack.x * toGrappleBack.x + toGrappleBack.z * toGrappleBack.z);
		float invBackDist = 1f / backDist;
		backDir.x = toGrappleBack.x * invBackDist;
		backDir.y = 0f;
		backDir.z = toGrappleBack.z * invBackDist;
		Vector3 frontVelocity = m_rigidbody.GetPointVelocity(frontPos);
		Vector3 backVelocity = m_rigidbody.GetPointVelocity(backPos);
		float rampUp = 1f;
		if (m_grappleRampUpScale < 9999f)
		{
			rampUp = Mathf.Clamp01(m_buttonDownTime * m_grappleRampUpScale);
		}
		// Spring force is the stretch times m_grappleForce: distance 22 against rest 20 with force
		// 25 gives 50. Damping only adds force when the anchor moves away from the point;
		// approaching adds nothing.
		float frontForce = (frontDist - m_grappleDist) * m_grappleForce;
		float frontDamping = Vector3.Dot(frontVelocity, frontDir) * m_grappleDamping;
		if (frontDamping > 0f)
		{
			frontDamping = 0f;
		}
		frontForce -= frontDamping;
		frontForce *= rampUp;
		// Scales the pull down near the point: it is 0 inside grappleForceRadius and ramps to full
		// over 1/grappleForceRamp beyond it.
		frontForce *= Mathf.Clamp01((frontDist - m_grapplePoint.grappleForceRadius) * m_grapplePoint.grappleForceRamp);
		// A rope can only pull, so negative force is never applied.
		if (frontForce > 0f)
		{
			m_rigidbody.AddForceAtPosition(frontDir * frontForce, frontPos);
		}
		float backForce = (backDist - m_grappleDist) * m_grappleForce * m_backGrappleForceScale;
		float backDamping = Vector3.Dot(backVelocity, backDir) * m_grappleDamping * m_backGrappleForceScale;
		if (backDamping > 0f)
		{
			backDamping = 0f;
		}
		else
		{
			// Once the back anchor is not closing on the point, the back spring stays on until the
			// next grapple starts.
			m_backGrappleEnabled = true;
		}
		backForce -= backDamping;
		backForce *= rampUp;
		backForce *= Mathf.Clamp01((backDist - m_grapplePoint.grappleForceRadius) * m_grapplePoint.grappleForceRamp);
		if (m_backGrappleEnabled && backForce > 0f)
		{
			// When the point lies behind the nose, the back pull is scaled by 1 plus the cosine
			// between forward and the front direction. A point straight behind gives 0.
			float forwardAlignment = frontDir.x * m_forward.x + frontDir.z * m_forward.z;
			if (forwardAlignment < 0f)
			{
				forwardAlignment = 1f + forwardAlignment / Mathf.Sqrt(m_forward.x * m_forward.x + m_forward.z * m_forward.z);
				backForce *= forwardAlignment;
			}
			m_rigidbody.AddForceAtPosition(backDir * backForce, backPos);
		}
		return frontForce;
	}

	/// <summary>
	/// With the handbrake on, both frictions ease toward stiffness 5 at deltaTime*0.125 per call,
	/// and brake torque is applied. The setter calls this with 0, which applies the brake without
	/// moving stiffness. With it off, forward stiffness goes back to 0 and sideways stiffness to
	/// m_wheelFriction.
	/// </summary>
	private void UpdateHandbrake(float deltaTime)
	{
		if (m_wheels != null)
		{
			if (m_handbrakeOn)
			{
				m_wheelFrictionCurve.stiffness = Mathf.Lerp(m_wheelFrictionCurve.stiffness, 5f, deltaTime * 0.125f);
				for (int i = 0; i < 4; i++)
				{
					m_wheels[i].forwardFriction = m_wheelFrictionCurve;
					m_wheels[i].sidewaysFriction = m_wheelFrictionCurve;
					m_wheels[i].brakeTorque = c_handbrakeTorque;
				}
			}
			else
			{
				m_wheelFrictionCurve.stiffness = 0f;
				for (int j = 0; j != 4; j++)
				{
					m_wheels[j].forwardFriction = m_wheelFrictionCurve;
					m_wheels[j].brakeTorque = 0f;
				}
				m_wheelFrictionCurve.stiffness = m_wheelFriction;
				for (int k = 0; k != 4; k++)
				{
					m_wheels[k].sidewaysFriction = m_wheelFrictionCurve;
				}
			}
		}
	}

	/// <summary>
	/// Thrust needs at least one grounded wheel. With the default base of 12 after Awake, launch
	/// thrust is 36, and while the rope pulls thrust is multiplied by the grapple point's scale.
	/// </summary>
	private void ApplyThrust(float deltaTime)
	{
		if (m_isOnSurface)
		{
			float thrust = m_forwardForce * m_thrustScale;
			if (m_launchThrustRemaining > 0f)
			{
				m_launchThrustRemaining -= deltaTime;
				thrust *= m_launchThrustScale;
			}
			if (m_currentGrappleForce > 0f)
			{
				thrust *= m_grapplePoint.grappleThrustScale;
			}
			m_rigidbody.AddForce(m_forward * thrust);
		}
	}

	/// <summary>
	/// The queued impulse is applied once and then cleared. With the handbrake on it is dropped
	/// without effect. The vector pushes along the horizontal forward parts and adds a fixed
	/// downward 4.
	/// </summary>
	private void ApplyBoost(float deltaTime)
	{
		if (m_allowBoostCountdown > 0f)
		{
			m_allowBoostCountdown -= deltaTime;
			if (m_allowBoostCountdown < 0f)
			{
				m_allowBoostCountdown = 0f;
			}
		}
		if (m_boostImpulse > 0f)
		{
			if (!HandbrakeOn)
			{
				Vector3 force = new Vector3(m_forward.x * m_boostImpulse, -2f, m_forward.z * m_boostImpulse) * 2f;
				m_rigidbody.AddForce(force, ForceMode.Impulse);
			}
			m_boostImpulse = 0f;
		}
	}

	/// <summary>
	/// Refused within 0.25 s of the last accepted boost. The impulse is scaled by the current
	/// thrust scale, so Heavy and oil slicks change it. Returns whether it was accepted.
	/// </summary>
	public bool TriggerBoost(float _impulse)
	{
		if (m_allowBoostCountdown <= 1E-06f)
		{
			m_allowBoostCountdown = 0.25f;
			m_boostImpulse = _impulse * m_thrustScale;
			SendBoostEvent();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only one slick coroutine runs; further slicks while it runs just add their time to it.
	/// </summary>
	public void OilSlick(OilSlick _oilSlick)
	{
		if (m_oilSlickTime <= 0f)
		{
			m_oilSlickTime = _oilSlick.m_time;
			StartCoroutine(DoOilSlick());
		}
		else
		{
			m_oilSlickTime += _oilSlick.m_time;
		}
		SendOilSlickEvent(_oilSlick);
	}

	/// <summary>
	/// Cuts thrust to 1% until the slick time runs out, counting in half-second waits and then
	/// frame by frame. Afterwards it puts back the scale saved at the start.
	/// </summary>
	private IEnumerator DoOilSlick()
	{
		float oldThrustScale = m_thrustScale;
		m_thrustScale = oldThrustScale * 0.01f;
		while (m_oilSlickTime > 0f)
		{
			if (m_oilSlickTime > 0.5f)
			{
				yield return YieldCache.WaitForHalfSecond;
				m_oilSlickTime -= 0.5f;
			}
			else
			{
				yield return null;
				m_oilSlickTime -= Time.deltaTime;
			}
		}
		m_thrustScale = oldThrustScale;
		m_oilSlickTime = 0f;
	}

	/// <summary>
	/// Each hit adds 0.15 s of extra drag. The battering ram scales the drag multiplier by 0.5, so
	/// 4 becomes 2. A hit also makes the vehicle drop its mini rewards next step.
	/// </summary>
	public void TriggerObstacleHit(TrackObstacle _obstacle, float _dragScalar)
	{
		if (HasUpgrade(Upgrade.BatteringRam))
		{
			_dragScalar *= m_batteringRamObstacleScale;
		}
		m_dropMiniReward = true;
		m_validGrappleMiniReward = false;
		if (m_obstacleEffectTime <= 0f)
		{
			m_obstacleEffectTime = 0.15f;
			StartCoroutine(DoTrackObstacle(_dragScalar));
		}
		else
		{
			m_obstacleEffectTime += 0.15f;
		}
		SendObstacleHitEvent(_obstacle);
	}

	/// <summary>
	/// Checks in order: already dead, shield running, then a ChomperShield upgrade. The upgrade
	/// uses up its slot, boosts and shields for m_shieldDuration. Otherwise the vehicle dies, its
	/// grapple is released on the next step and the handbrake stops it.
	/// </summary>
	public TryKillResult TryKill()
	{
		if (IsDead)
		{
			return TryKillResult.None;
		}
		if (m_shieldActive)
		{
			return TryKillResult.Shielded;
		}
		if (HasUpgrade(Upgrade.ChomperShield))
		{
			UseUpgrade(Upgrade.ChomperShield);
			SendShieldEvent();
			TriggerBoost(m_shieldBoostImpluse);
			m_shieldActive = true;
			Invoke("StopShielding", m_shieldDuration);
			return TryKillResult.Shielded;
		}
		SendDeathEvent();
		ButtonUp();
		HandbrakeOn = true;
		return TryKillResult.Killed;
	}

	private void StopShielding()
	{
		m_shieldActive = false;
	}

	/// <summary>
	/// Multiplies drag for as long as obstacle time remains, then restores the drag saved at the
	/// start.
	/// </summary>
	private IEnumerator DoTrackObstacle(float _dragScalar)
	{
		float oldQuadraticDrag = m_quadraticDrag;
		m_quadraticDrag *= _dragScalar;
		while (m_obstacleEffectTime > 0f)
		{
			yield return null;
			m_obstacleEffectTime -= Time.deltaTime;
		}
		m_quadraticDrag = oldQuadraticDrag;
		m_obstacleEffectTime = 0f;
	}

	/// <summary>
	/// Only sets flags for the next UpdateGrapplePoint. A discharge-all request is kept if any
	/// trigger in the step asked for it.
	/// </summary>
	public void TriggerPowerBox(float _impulse, bool _dischargeAll)
	{
		m_triggerPowerBox = true;
		m_powerBoxDischargeAll |= _dischargeAll;
	}

	/// <summary>
	/// The lap time is corrected by the part of the last step spent past the line, and that part
	/// goes into the next lap. For example, overshoot 0.05 in T with a step delta of 0.2 and a 0.02
	/// s step moves 0.005 s.
	/// </summary>
	private void CompleteLap(float _diffT, float _deltaT)
	{
		NumLapsDone++;
		float overshootTime = 0f;
		float finishedLapTime = m_lapTime;
		if (_deltaT > 1E-06f)
		{
			overshootTime = _diffT / _deltaT * Time.deltaTime;
			finishedLapTime -= overshootTime;
		}
		m_waypoint = 0;
		m_lapTime = overshootTime;
		SendLapEvent(this, finishedLapTime);
		if (this.OnNewLapEvent != null)
		{
			this.OnNewLapEvent();
		}
	}

	/// <summary>
	/// An occupied slot is refused with an error and null. Most types spawn a prefab parented to
	/// the vehicle. An IUpgrade is returned only for Boost, ActivatedMagnet, Harpoon and
	/// ActivatedRepulsor. Heavy changes mass and thrust scale directly.
	/// </summary>
	public override IUpgrade SetUpgrade(int _slot, Upgrade _type)
	{
		if (m_upgradeSlots[_slot] != Upgrade.None)
		{
			Debug.LogError("Upgrade slot already set");
			return null;
		}
		m_upgradeSlots[_slot] = _type;
		switch (_type)
		{
		default:
			return null;
		case Upgrade.Boost:
		{
			GameObject prefab = Resources.Load("Prefabs/Upgrades/Boost") as GameObject;
			GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
			instance.transform.parent = base.transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			BoostUpgrade boostUpgrade = instance.GetComponent<BoostUpgrade>();
			boostUpgrade.Initialise(this);
			return boostUpgrade;
		}
		case Upgrade.PassiveMagnet:
		{
			GameObject prefab = Resources.Load("Prefabs/Upgrades/PassiveMagnet") as GameObject;
			GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
			instance.transform.parent = base.transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			return null;
		}
		case Upgrade.ActivatedMagnet:
		{
			GameObject prefab = Resources.Load("Prefabs/Upgrades/ActivatedMagnet") as GameObject;
			GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
			instance.transform.parent = base.transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			return instance.GetComponent<MagnetUpgrade>();
		}
		case Upgrade.Harpoon:
		{
			GameObject prefab = Resources.Load("Prefabs/Upgrades/Harpoon") as GameObject;
			GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
			instance.transform.parent = base.transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			HarpoonUpgrade harpoonUpgrade = instance.GetComponent<HarpoonUpgrade>();
			harpoonUpgrade.Initialise(this);
			return harpoonUpgrade;
		}
		case Upgrade.MiniRewardShield:
		{
			GameObject prefab = Resources.Load("Prefabs/Upgrades/MiniRewardShield") as GameObject;
			GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
			instance.transform.parent = base.transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			return null;
		}
		case Upgrade.Heavy:
			m_rigidbody.mass *= 1.5f;
			m_thrustScale *= 1.6f;
			return null;
		case Upgrade.PassiveRepulsor:
		{
			GameObject prefab = Resources.Load("Prefabs/Upgrades/PassiveRepulsor") as GameObject;
			GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
			instance.transform.parent = base.transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			RepulsorUpgrade repulsorUpgrade = instance.GetComponent<RepulsorUpgrade>();
			repulsorUpgrade.Initialise(this);
			return null;
		}
		case Upgrade.ActivatedRepulsor:
		{
			GameObject prefab = Resources.Load("Prefabs/Upgrades/ActivatedRepulsor") as GameObject;
			GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
			instance.transform.parent = base.transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			RepulsorUpgrade repulsorUpgrade = instance.GetComponent<RepulsorUpgrade>();
			repulsorUpgrade.Initialise(this);
			return repulsorUpgrade;
		}
		}
	}

	/// <summary>
	/// Searches all three slots.
	/// </summary>
	public bool HasUpgrade(Upgrade _type)
	{
		for (int i = 0; i < m_upgradeSlots.Length; i++)
		{
			if (_type == m_upgradeSlots[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Frees the first slot holding the type and returns its index, or -1 if none does.
	/// </summary>
	public int UseUpgrade(Upgrade _type)
	{
		for (int i = 0; i < m_upgradeSlots.Length; i++)
		{
			if (_type == m_upgradeSlots[i])
			{
				m_upgradeSlots[i] = Upgrade.None;
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns false for a slot already holding Upgrade.None.
	/// </summary>
	public bool UseUpgrade(int _slotIndex)
	{
		if (m_upgradeSlots[_slotIndex] != Upgrade.None)
		{
			m_upgradeSlots[_slotIndex] = Upgrade.None;
			return true;
		}
		return false;
	}

	public bool InRumbleArea
	{
		get
		{
			return m_isInRumbleArea;
		}
	}

	public bool IsPressing
	{
		get
		{
			return m_isButtonDown;
		}
	}

	public bool IsGrappling
	{
		get
		{
			return m_grapplePoint != null;
		}
	}

	/// <summary>
	/// These read the live rigidbody, which can differ from the pose stored at the start of the
	/// fixed step.
	/// </summary>
	public override Quaternion Rotation
	{
		get
		{
			return m_rigidbody.rotation;
		}
	}

	public override Vector3 Position
	{
		get
		{
			return m_rigidbody.position;
		}
	}

	public override Vector3 Forward
	{
		get
		{
			return QuaternionUtils.Mul00Z(m_rigidbody.rotation, 1f);
		}
	}

	public override Vector3 Right
	{
		get
		{
			return QuaternionUtils.MulX00(m_rigidbody.rotation, 1f);
		}
	}

	public override Vector3 Up
	{
		get
		{
			return QuaternionUtils.Mul0Y0(m_rigidbody.rotation, 1f);
		}
	}

	public override Vector3 Velocity
	{
		get
		{
			return m_rigidbody.velocity;
		}
	}

	public Rigidbody RigidBody
	{
		get
		{
			return m_rigidbody;
		}
	}

	public Vector3 GrapplePointPosition
	{
		get
		{
			return m_grapplePointPos;
		}
	}

	public override bool IsLocalHuman
	{
		get
		{
			return !m_AIControlled;
		}
	}

	/// <summary>
	/// AI vehicles have their audio volume scaled; the local human does not.
	/// </summary>
	public override bool ScaleAudioVolume
	{
		get
		{
			return !IsLocalHuman;
		}
	}

	public override bool UsesHeadlights
	{
		get
		{
			return IsLocalHuman;
		}
	}

	/// <summary>
	/// Setting null clears the override. While set, it is always chosen as the grapple point and
	/// always counts as inside.
	/// </summary>
	public GrapplePoint GrapplePointOverride
	{
		set
		{
			m_grapplePointOverride = value;
		}
	}

	/// <summary>
	/// Reads and writes the current rope rest length directly.
	/// </summary>
	public float GrappleDistOverride
	{
		get
		{
			return m_grappleDist;
		}
		set
		{
			m_grappleDist = value;
		}
	}

	public float Speed { get; private set; }

	/// <summary>
	/// Friction and brake are updated only when the value actually changes.
	/// </summary>
	public bool HandbrakeOn
	{
		get
		{
			return m_handbrakeOn;
		}
		set
		{
			if (m_handbrakeOn != value)
			{
				m_handbrakeOn = value;
				UpdateHandbrake(0f);
			}
		}
	}

	public Vector3 SurfaceNormal
	{
		get
		{
			return m_surfaceNormal;
		}
	}

	public WheelCollider GetWheel(VehicleTypes.Wheel _wheel)
	{
		return m_wheels[(int)_wheel];
	}

	/// <summary>
	/// Converts the stored local hit into world space with the current transform. An ungrounded
	/// wheel returns its last hit.
	/// </summary>
	public override Vector3 GetWheelHitPosition(VehicleTypes.Wheel _wheel)
	{
		return m_transform.TransformPoint(m_wheelHitPositions[(int)_wheel]);
	}

	public override bool IsWheelGrounded(VehicleTypes.Wheel _wheel)
	{
		return m_wheelIsGrounded[(int)_wheel];
	}

	public bool AIControlled
	{
		get
		{
			return m_AIControlled;
		}
	}

	public override float OilSlickTime
	{
		get
		{
			return m_oilSlickTime;
		}
	}

	/// <summary>
	/// The raw waypoint counter, including the wrap offsets of 2 and the negative values used near
	/// the finish.
	/// </summary>
	public int LapSequence
	{
		get
		{
			return m_waypoint;
		}
	}

	public enum TryKillResult
	{
		None,
		Shielded,
		Killed
	}
}
