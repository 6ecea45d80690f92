using UnityEngine;
using System.Collections;

/// <summary>
/// Vehicle driven by frames pushed in through NewFrame, not by physics. Update interpolates between
/// the stored ticks.
/// </summary>
public class GhostVehicle : Vehicle
{
	Transform	m_transform;

	Vector3		m_velocity;
	/// <summary>
	/// Two older transforms are kept so Update can interpolate within the last tick or the one
	/// before it.
	/// </summary>
	Quaternion	m_prevRotation1		= Quaternion.identity;
	Quaternion	m_prevRotation2		= Quaternion.identity;
	Vector3		m_prevPosition1;
	Vector3		m_prevPosition2;
			
	float		m_prevDeltaT		= 0.0f;
	int			m_distributor;
	
	Vector3[]	m_wheelPositions	= new Vector3[2];
	
	void Awake()
	{
		m_transform = transform;	
	}
	
	void Start()
	{
		// initialising visuals is delayed until the vehicle has created its version (so we can copy customisation)
		m_visuals = GetComponentInChildren<VehicleVisuals>();	// we have to find the vehicles visuals which were created async
		if (m_visuals != null)
		{
			m_visuals.Init(this);
			
			// broadly fit underneath ghost's trail bar
			m_visuals.transform.localPosition = new Vector3(0.0f, -0.8f, 0.0f);
		}
		
		// wheels pairs from centre of vehicle
		m_wheelPositions[0] = new Vector3(0.8f, -0.9f, 1.2f);
		m_wheelPositions[1] = new Vector3(-0.8f, -0.9f, 1.2f);
		
		m_position = m_transform.position;
		m_rotation = m_transform.rotation;
		
		m_forward = QuaternionUtils.Mul00Z(m_rotation);
		m_up = QuaternionUtils.Mul0Y0(m_rotation);
		m_right = QuaternionUtils.MulX00(m_rotation);
		
		// assume we start on a spline.
		m_currentTrackSpline = TrackSpline.FindClosestToPoint(m_transform.position);
		m_currentTrackHub = null;
		// int.MaxValue marks "no hub sector".
		m_currentHubSector = int.MaxValue;
	
		// initialise current t by using a point just in front
		if (m_currentTrackSpline != null)
		{
			// 1.8 ahead matches the test point used by NewFrame and UpdateTrackLocation.
			Vector3 testPoint = m_position + m_forward * 1.8f;
			
			m_currentT = m_currentTrackSpline.ClosestTTo(testPoint);
		}
			
		// tick over twice to make a valid velocity and prev positions
		RepeatFrame();
		RepeatFrame();
	}
	
	// used before we're actually streaming-in new data
	public void RepeatFrame()
	{
		// store previous transform
		m_prevPosition2 = m_prevPosition1;
		m_prevRotation2 = m_prevRotation1;
		m_prevPosition1 = m_position;
		m_prevRotation1 = m_rotation;
	}
	
	public void NewFrame(Vector3 _position, Quaternion _rotation, Vector3 _velocity, 
			GrapplePoint _grapplePoint, float _grappleForce,
			TrackSpline _currentTrackSpline, TrackHub _currentTrackHub, int _waypoint, bool _reset)
	{
		// store previous transform (unless we're resetting)
		if (_reset)
		{
			// save as if we've already seen this frame (avoids first frame of silly velocity)
			m_prevPosition2 = m_prevPosition1 = _position;
			m_prevRotation2 = m_prevRotation1 = _rotation;
		}
		else
		{
			m_prevPosition2 = m_prevPosition1;
			m_prevRotation2 = m_prevRotation1;
			m_prevPosition1 = m_position;
			m_prevRotation1 = m_rotation;
		}
		
		// delta t between different splines is not smooth, so has to be discarded
		if (m_currentTrackSpline != _currentTrackSpline ||
			m_currentTrackHub != _currentTrackHub)
		{
			// throw away current delta-t measurement since spline is now void
			m_prevDeltaT = 0;
			
			// set new spline position - and determine t-value based on where car currently is
			if (_currentTrackSpline != null)
			{
				// m_currentTrackHub and m_currentHubSector still hold the previous frame's values
				// here; they are overwritten only below. The old sector decides whether we enter
				// the spline at its head or its tail.
				if (m_currentTrackHub != null)
				{
					// moving onto a spline must be from a hub
					if (m_currentTrackHub.IsSectorOutgoing(m_currentHubSector))
					{
						m_currentT = 0;
					}
					else
					{
						m_currentT = _currentTrackSpline.MaxT;
					}
				}
				else
				{
					// must be us starting on a track
					m_currentT = 0;
				}
				
				m_currentHubSector = int.MaxValue;
				
			} else if (_currentTrackHub != null)
			{
				// m_position and m_forward are still the previous frame's values at this point.
				Vector3 testPoint = m_position + m_forward * 1.8f;
				
				// this will find us our T-value for the hub
				float cloestHubT;
				int closestHubSector;
				_currentTrackHub.ClosestInfoTo(testPoint, out cloestHubT, out closestHubSector);
				
				m_currentT = cloestHubT;
				m_currentHubSector = closestHubSector;
			} else
			{
				// normally when loading the track, create the mesh, some time to setup
				// streamed cars, or during a red mist reset
				m_currentT = 0;
				m_currentHubSector = int.MaxValue;
			}
		}

		// Captured before overwriting, so a grapple start or release is detected by comparing the
		// previous and new points.
		GrapplePoint prevGrapplePoint = m_grapplePoint;
			
		m_position = _position;
		m_rotation = _rotation;
		m_velocity = _velocity;
		m_grapplePoint = _grapplePoint;
		m_currentGrappleForce = _grappleForce;
		m_currentTrackSpline = _currentTrackSpline;
		m_currentTrackHub = _currentTrackHub;
		m_waypoint = _waypoint;

		// calculate locals for future time (based on new rotation)
		m_forward = QuaternionUtils.Mul00Z(_rotation);
		m_up = QuaternionUtils.Mul0Y0(_rotation);
		m_right = QuaternionUtils.MulX00(_rotation);
	
		if (_grapplePoint != null)
		{
			if (prevGrapplePoint == null)
			{
				// start new one
				// send start message to vehicle visuals
				if (m_visuals != null)
				{
					m_visuals.StartGrapple(m_grapplePoint, GrappleFrontPos, _velocity);
				}
				SendGrappleEvent(_grapplePoint);
			}
		} else
		{		
			if (prevGrapplePoint != null)
			{
				// release
				SendGrappleReleaseEvent(prevGrapplePoint);
			}
		}
	}
	
	public void SendLapEvent(float _lapTime)
	{
		// this is normally called after an onUpdate of the vehicle
		// e.g. we pass the finish line (or in ghosts case we are stopped)
		// we use this event besides updating the lap Time
		// to subtract from our fixed Update Lap time
		// to prevent it from miscounting the lap time after the fixed Update.
		m_lapTime -= _lapTime;
		// Calls the base overload with this vehicle, not this method recursively.
		SendLapEvent(this, _lapTime);
	}
	
	public void StopPlayback(float _time)
	{
		// start coroutine start to fade out and hide object
		StartCoroutine(FadeAndHide(_time));
	}
	
	void Update()
	{
		// calculate the frame proportion (0 == new, -1 == old)
		float prop = TimeManager.FrameProp;
		
		// for rotations we want to do the lerp in-terms of angle rather than per axis
		if (prop < 0)
		{
			// prop + 1 maps [-1,0) onto [0,1) between the two older ticks. e.g. prop -0.25 gives
			// 0.75 of the way from prev2 to prev1.
			m_transform.rotation = Quaternion.Lerp(m_prevRotation2, m_prevRotation1, prop + 1);
			m_transform.position = Vector3Utils.LerpNoClamp(m_prevPosition2, m_prevPosition1, prop + 1);
		} else
		{
			// lerp between from and destination rotations (from last tick)
			m_transform.rotation = Quaternion.Lerp(m_prevRotation1, m_rotation, prop);
			// Position uses LerpNoClamp, so prop above 1 extrapolates; Quaternion.Lerp clamps, so
			// rotation holds at m_rotation.
			m_transform.position = Vector3Utils.LerpNoClamp(m_prevPosition1, m_position, prop);
		}
		
		// get visuals to update from the new position
		if (m_visuals != null)
		{
			m_visuals.VehicleUpdate(prop);
		}

			
	}
	
	void FixedUpdate()
	{
		m_distributor++;
						
		UpdateTrackLocation();
		UpdateTrackEdgeData();
		
		// visuals can be fixedupdated as well to keep everyone in-sync!
		if (m_visuals != null)
		{
			m_visuals.VehicleFixedUpdate(m_distributor);			
		}
		
		m_lapTime += Time.fixedDeltaTime;
	}
	
	void UpdateTrackLocation()
	{
		// near front of kart	
		Vector3 testPoint = m_position + m_forward * 1.8f;
			
		if (m_currentTrackSpline != null)
		{
			// take just taking closest of all directions doesnt work
			// especially releasing grapple between hubs
			
			// since we know we have moved forward by 'deltaT' (maybe even negative delta-t)
			// use that as our best guess, but since the vehicle may do something odd
			// we want maximum distance away limits, and a max T lead so that on the outgoing end of the hub
			// we can still pick the new track, or fall back on dead reckoning
			// since people can still jump spurs when they are far away from the hub etc
			if (float.IsNaN(m_prevDeltaT))
			{
				m_currentT = m_currentTrackSpline.ClosestTTo(testPoint);
				m_prevDeltaT = 0.0f;
			} else
			{
				// find closest t to position, but keep the new value where possible
				float tHint = m_currentT + m_prevDeltaT;
				float tSpreadRadius = Mathf.Clamp(Mathf.Abs(m_prevDeltaT), 0.05f, 0.5f);
				float newT = m_currentTrackSpline.ClosestTTo(testPoint, tHint, tSpreadRadius, m_currentT - 0.5f, m_currentT + 0.5f);
								
				// Measured before wrapping, so the step stays small across the seam of a looped
				// spline.
				m_prevDeltaT = newT - m_currentT;
				
				// clamp-loop t to spline t range
				// if we are loop (over) spline, just wrap
				// otherwise if there is a hub hold back at ends
				float maxT = m_currentTrackSpline.MaxT;
				// With no hub at the end the spline loops and t wraps, e.g. maxT 10 and newT 10.3
				// give 0.3; with a hub, t holds at the end.
				if (newT > maxT)
				{
					if (m_currentTrackSpline.HubAtTail == null)
					{
						m_currentT = newT - maxT;
					} else
					{
						m_currentT = maxT;
					}
				} else if (newT < 0.0f)
				{
					if (m_currentTrackSpline.HubAtHead == null)
					{
						m_currentT = newT + maxT;
					} else
					{
						m_currentT = 0.0f;
					}
				} else
				{
					m_currentT = newT;
				}
			}
			
			m_currentTrackSpline.InfoAtT(m_currentT, out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth);
			Vector3Utils.Normalise(ref m_trackTangent);
			
			m_trackCentreHeight = m_currentTrackSpline.HeightAt(m_currentT, 0);
			
		} else if (m_currentTrackHub != null)
		{
			// this will find us our T-value for the hub
			m_currentTrackHub.ClosestInfoTo(testPoint, out m_currentT, out m_currentHubSector);

			// get us some testing information directly from the spline we are on			
			m_currentTrackHub.InfoAt(m_currentT, m_currentHubSector, out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth);
			Vector3Utils.Normalise(ref m_trackTangent);

			m_trackCentreHeight = m_currentTrackHub.HeightAt(0);
		} else
		{
			// not expected generally
			m_trackPoint = Vector3.zero;
			m_trackTangent = Vector3.forward;
			m_trackNormal = Vector3.right;
			// A huge width keeps edge checks from triggering when off all track.
			m_trackWidth = 1000;
		}
		
		// Uses the streamed velocity, not a physics body.
		m_trackForwardSpeed = Vector3.Dot(m_trackTangent, m_velocity);

	}
	
	// fade out and hide ghost vehicle over given amount of time
	IEnumerator FadeAndHide(float _time)
	{
		float alpha = 1.0f;
		// e.g. _time 2 fades alpha by 0.5 per second. do/while means at least one frame runs
		// before hiding.
		float rate = 1.0f / _time;
    	do
		{
			alpha = Mathf.Max(alpha - Time.deltaTime * rate, 0.0f);
			if (m_visuals != null)
			{
				m_visuals.Alpha = alpha;
			}
        	yield return null;
    	} while (alpha > 0);
    	
		// Deactivates the whole hierarchy once alpha reaches zero.
		gameObject.SetActiveRecursively(false);
  	}

	public override Vector3 GetWheelHitPosition(VehicleTypes.Wheel _wheel)
	{	
		// Only two wheel positions exist, so only wheel values 0 and 1 index the array.
		return m_transform.TransformPoint(m_wheelPositions[(int)_wheel]);
	}
	
	public override bool IsWheelGrounded(VehicleTypes.Wheel _wheel)
	{
		return true;
	}
	
	public override bool IsLocalHuman
	{
		get { return false; }
	}
	
	public override bool ScaleAudioVolume
	{
		get { return IsGhost; }
	}
	
	public override bool UsesHeadlights
	{
		get
		{
			// disable headlights on ghost for now as they 'wobble' distractingly
			// as the ghost vehicle lerps angle (and also as we cant matrix transform along (0,0,1)
			return !IsGhost;
		}
	}
	
	public override float OilSlickTime
	{
		get
		{
			return 0.0f;	// not important for ghosts
		}
	}

	public override Vector3 GrappleFrontPos
	{
		get
		{
			Vector3 position = m_position;
			
			position += m_forward * 1.0f;
			position += m_up * -0.2f;
			
			return position;
		}		
	}
	
	public override Vector3 Velocity
	{
		get
		{
			return m_velocity;
		}
	}
}
