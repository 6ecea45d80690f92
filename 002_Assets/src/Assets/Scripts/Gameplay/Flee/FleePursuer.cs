/*
 * Drives a track-bound chaser that follows the race's vehicles and kills vehicles it touches. Each
 * fixed step it integrates m_speed, scales the distance moved by a per-spline speed schedule and a
 * respite factor, and moves through a TrackTraverser. It then places the rigidbody on the
 * resulting track point. Every other step while started and not stopped, InfrequentUpdate measures
 * forward distances to live vehicles and runs the state handlers, which only set m_acceleration
 * through TendToSpeed or TendToAcceleration. GotoState applies each state's entry and exit
 * effects. Live positions are appended to static arrays and replayed one per step when
 * s_replayPlay is set, while Update blends the visuals between the last two fixed-step poses.
 */
using UnityEngine;

[AddComponentMenu( "Gameplay/Flee/Pursuer" )]
public class FleePursuer : MonoBehaviour, DynamicCamera.Vehicle
{
	enum State
	{
		CatchUp = 0,
		Survival,
		CoolDown,
		Cruise,
		StoppedPursuit,
		Shielded,
	};

	/// <summary>
	/// Entering camera tracking needs the nearest human within 30, but leaving needs more than 40,
	/// so tracking does not flip every check while the distance hovers near one value.
	/// </summary>
	const float c_trackingThresholdEnter = 30.0f; // there's a little extra space, due to the rate the numbers are changing over time and ignoring smoother state representation
	const float c_trackingThresholdExit  = 40.0f;

	/// <summary>
	/// OnTriggerEnter only calls TryKill on a touching vehicle whose forward distance from the
	/// pursuer is at most this.
	/// </summary>
	const float c_killDistance = 20.0f;


	Transform			m_transform;
	Rigidbody			m_rigidBody;
	TrackTraverser		m_traverser;
	FleePursuerVisuals	m_visuals;
	RaceManager			m_raceManager;

	Vector3	m_prevPosition;
	Quaternion	m_prevRotation;

	/// <summary>
	/// Update adds dt/fixedDeltaTime per frame and FixedUpdate subtracts one per step, so this is
	/// how far the visuals are from the previous fixed pose toward the current one.
	/// </summary>
	float m_interpolation;

	float m_speed;
	float m_acceleration;

	State	m_state;
	float	m_timeInState;
	float	m_lastDistance;
	/// <summary>
	/// Survival tier kept from earlier Survival stays so a return to Survival resumes it; CoolDown
	/// and Cruise clear it.
	/// </summary>
	float	m_accumulatedSurvivalTier;

	/// <summary>
	/// Equals m_respiteScale raised to m_respiteLevel; each active respite adds one level for
	/// m_respiteTime seconds.
	/// </summary>
	float	m_respiteSpeedScale = 1.0f;
	int		m_respiteLevel;

	bool	m_cameraTracking;

	bool	m_started;
	bool	m_stopped;

	/// <summary>
	/// Fixed-step counter: InfrequentUpdate runs only on even values, and race start resets it to 0
	/// so the first step runs it.
	/// </summary>
	int		m_distributer;

	Vector3 m_trackPoint;
	Vector3 m_trackTangent;
	Vector3 m_trackNormal;
	float	m_trackWidth;

	TrackSpline		m_speedSpline;
	/// <summary>
	/// Entry in m_speedSchedule.m_splineData for the current spline, or -1 when none matches, which
	/// leaves the schedule factor at 1.
	/// </summary>
	int				m_speedSplineIndex = -1;

	public	static	Vector3[]	s_replayPositions;
	public	static	bool		s_replayPlay;
	public	static	int			s_replaySize;
	public	static	int			s_replayIndex;

	public	SpeedSchedule	m_speedSchedule;
	/// <summary>
	/// Schedule factor = lerped normalised speed * scale + offset, so with these defaults 0 gives
	/// 0.5 and 1 gives 1.0.
	/// </summary>
	public	float			m_speedScheduleScale		= 0.5f;
	public	float			m_speedScheduleOffset		= 0.5f;
	public	float			m_respiteScale				= 0.8f;
	public	float			m_respiteTime				= 1.0f;
	public	float			m_coolDownDistanceThreshold	= 60.0f;
	public	float			m_survivalInDistanceThreshold	= 30.0f;
	public	float			m_survivalOutDistanceThreshold	= 40.0f;
	public	float			m_chomperPushDistanceThreshold	= 20.0f; // about the same as the kill distance
	public	float			m_boredomDistanceThreshold		= 110.0f;
	public	float			m_coolDownSpeed					= 30.0f;
	public	float			m_catchupSpeed					= 45.0f;
	public	float			m_shieldedSpeed					= 10.0f;
	public	float			m_survivalCatchupTierSpeed		= 1.0f;
	public	float			m_survivalCatchupTierTime		= 10.0f;
	public	float			m_reactionTime					= 1.0f;
	public	float			m_maxAcceleration				= 10.0f;
	public	float			m_shutdownTime					= 2.0f;



	void Awake()
	{
		m_transform = transform;
		m_rigidBody = rigidbody;
		m_visuals   = GetComponentInChildren<FleePursuerVisuals>();

		m_traverser = new TrackTraverser(m_transform.position);


		// When no RaceManager is found, Start begins the chase at once instead of waiting for race
		// events.
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");


		m_prevPosition = m_transform.position;
		m_prevRotation = m_transform.rotation;
	}


	void Start()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnTrackingCameraReadyEvent += OnTrackingCameraReady;
			m_raceManager.OnRaceLaunchEvent          += OnRaceStart;
			m_raceManager.OnRaceReplayEvent          += OnRaceStop;
			m_raceManager.OnRaceAbortedEvent         += OnRaceStop;
		}
		else
		{
			// m_state starts as CatchUp, the enum's zero value, so this call changes nothing; the
			// first InfrequentUpdate sets the acceleration.
			GotoState( State.CatchUp );
			m_started = true;
			m_distributer = 0;
			EnableCameraTrack();
	
		}


		// Snaps onto the track before the first fixed step, using the same placement FixedUpdate
		// repeats.
		m_traverser.GetInfo( out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth );
		Vector3 up = m_traverser.GetUp();
		m_rigidBody.MovePosition( m_trackPoint + m_traverser.GetHeight( 0.0f ) * up );
		m_rigidBody.MoveRotation( Quaternion.LookRotation( m_trackTangent, up ) );

		// Set to 1 so the visuals show the current pose rather than blending from the pose stored
		// in Awake.
		m_interpolation = 1.0f;


		if (m_visuals != null)
		{
			m_visuals.Init( this );
		}
	}


	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnTrackingCameraReadyEvent -= OnTrackingCameraReady;
			m_raceManager.OnRaceLaunchEvent          -= OnRaceStart;
			m_raceManager.OnRaceReplayEvent          -= OnRaceStop;
			m_raceManager.OnRaceAbortedEvent         -= OnRaceStop;
		}
	}


	void Update()
	{
		float dt = Time.deltaTime;
		// With a 0.02 s fixed step and a 0.01 s frame, each frame adds 0.5, clamped to 1 until the
		// next fixed step.
		m_interpolation = Mathf.Clamp01( m_interpolation + dt / Time.fixedDeltaTime );
		if (m_visuals != null)
		{
			m_visuals.Transform.position = Vector3Utils.LerpNoClamp( m_prevPosition, m_transform.position, m_interpolation );
			m_visuals.Transform.rotation = Quaternion.Slerp( m_prevRotation, m_transform.rotation, m_interpolation );
			m_visuals.PursuerUpdate();
		}
	}


	void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime returns the fixed step length.
		float deltaTime = Time.deltaTime;

		m_prevPosition = m_transform.position;
		m_prevRotation = m_transform.rotation;
		// The subtraction keeps any frame time already past this step, so the blend continues
		// smoothly from the new previous pose.
		m_interpolation--;

		Vector3 newPos = m_prevPosition;
		if (s_replayPlay)
		{
			if (m_started && s_replayIndex < s_replaySize)
			{
				newPos = s_replayPositions[s_replayIndex++];
				// In playback m_speed is the displacement along the track tangent during this
				// step.
				m_speed = Vector3.Dot( m_trackTangent, newPos - m_prevPosition );
			}
			else
			{
				m_speed = 0.0f;
			}
		}
		else
		{
			if (m_started && !m_stopped)
			{
				if ((m_distributer&1) == 0)
				{
					// Runs every other step, so it is given twice the step time.
					InfrequentUpdate( deltaTime * 2.0f );
				}
			}


			// The schedule entry is looked up by name only when the traverser changes spline.
			if (m_traverser.CurrentTrackSpline != m_speedSpline)
			{
				m_speedSpline = m_traverser.CurrentTrackSpline;
				UpdateSpeedSplineIndex();
			}			
			float speedSplineFactor = 1.0f;
			if (m_speedSplineIndex >= 0)
			{
				float distTraveled = m_speedSpline.ReParamTtoS( m_traverser.CurrentT );
				SpeedSchedule.SplineData speedSplineData = m_speedSchedule.m_splineData[m_speedSplineIndex];
				// Example: 250 travelled over a 100 segment gives normDist 2.5, index 2, alpha
				// 0.5, halfway between entries 2 and 3. Index is capped at Length-2 so index+1
				// stays in range, and Mathf.Lerp clamps alpha, which holds the last entry past the
				// end.
				float normDist = distTraveled / speedSplineData.m_segmentLength;
				int index = System.Math.Min( Mathf.FloorToInt( normDist ), speedSplineData.m_normalisedSpeeds.Length-2);
				float alpha = normDist - index;
				float speed0 = speedSplineData.m_normalisedSpeeds[index];
				float speed1 = speedSplineData.m_normalisedSpeeds[index+1];
				speedSplineFactor = Mathf.Lerp( speed0, speed1, alpha ) * m_speedScheduleScale + m_speedScheduleOffset;
			}

			m_timeInState += deltaTime;

			m_speed += m_acceleration * deltaTime;

			// The schedule and respite scale only the distance moved; m_speed, reported as
			// TrackForwardSpeed, stays unscaled.
			float speed = m_speed * speedSplineFactor * m_respiteSpeedScale;

			newPos += m_transform.forward * (deltaTime*speed);

			// in-game record
			if (m_started || m_speed != 0.0f) // record when actually moving, or the race has started
			{
				if (s_replayPositions == null)
					s_replayPositions = new Vector3[4096];

				// A full buffer is doubled, for example 4096 to 8192, keeping the recorded
				// entries.
				if (s_replaySize == s_replayPositions.Length)
				{
					Vector3[] a = new Vector3[s_replaySize * 2];
					System.Array.Copy( s_replayPositions, a, s_replaySize );
					s_replayPositions = a;
				}

				s_replayPositions[s_replaySize++] = newPos;
			}
		}

		// The traverser takes the free position, and the body is then placed at track height above
		// the track point, facing along the tangent.
		m_traverser.Move( newPos );
		m_traverser.GetInfo( out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth );

		Vector3 up = m_traverser.GetUp();
		m_rigidBody.MovePosition( m_trackPoint + m_traverser.GetHeight( 0.0f ) * up );
		m_rigidBody.MoveRotation( Quaternion.LookRotation( m_trackTangent, up ) );

		m_distributer++;
	}


	void OnTrackingCameraReady( object _sender, System.EventArgs _args )
	{
		EnableCameraTrack();
	}


	/// <summary>
	/// Live launch clears the recording, while playback keeps it and only rewinds the read index.
	/// </summary>
	void OnRaceStart( object _sender, System.EventArgs _args )
	{
		if (!s_replayPlay)
		{
			GotoState( State.CatchUp );
		}
		m_started = true;
		m_distributer = 0;
		if (!s_replayPlay)
			s_replaySize = 0;
		s_replayIndex = 0;
	}


	void OnRaceStop( object _sender, System.EventArgs _args )
	{
		// Blocks InfrequentUpdate, so m_speed keeps changing at the last acceleration.
		m_stopped = true;
	}


	void OnTriggerEnter( Collider _collider )
	{
		if (m_state == State.StoppedPursuit)
			return;

		PhysicsVehicle physaVehicle = _collider.transform.root.GetComponent<PhysicsVehicle>();

		if (physaVehicle != null)
		{
			float dist = TrackUtils.ForwardDistance( m_traverser.Location, physaVehicle.Location );
			if (!float.IsNaN( dist ) && dist <= c_killDistance)
			{
				PhysicsVehicle.TryKillResult pvr = physaVehicle.TryKill();
				// Other TryKill results do nothing, and neither reaction changes state while in
				// Cruise.
				switch (pvr)
				{
					case PhysicsVehicle.TryKillResult.Shielded:
						if (m_state != State.Cruise && m_state != State.StoppedPursuit)
						{
							GotoState( State.Shielded );
						}
						break;
					case PhysicsVehicle.TryKillResult.Killed:
						if (m_state != State.Cruise && m_state != State.StoppedPursuit)
						{
							GotoState( State.CoolDown );
						}
						break;
				}
			}
		}
	}


	/// <summary>
	/// Respites stack: two overlapping ones with scale 0.8 give 0.64, and each one is undone by its
	/// own delayed EndRespite.
	/// </summary>
	void OnRespite()
	{
		m_respiteLevel++;
		UpdateRespiteSpeedScale();

		Invoke( "EndRespite", m_respiteTime );
	}


	void EndRespite()
	{
		m_respiteLevel--;
		UpdateRespiteSpeedScale();
	}


	void UpdateRespiteSpeedScale()
	{
		m_respiteSpeedScale = Mathf.Pow( m_respiteScale, m_respiteLevel );
	}


	void EnableCameraTrack()
	{
		DynamicCamera dc = DynamicCamera.Get;
		if (dc != null)
		{
			dc.TrackObject( this, false );
		}
		// Set even when no DynamicCamera exists, so the range check below does not keep retrying.
		m_cameraTracking = true;
	}


	void DisableCameraTrack()
	{
		DynamicCamera dc = DynamicCamera.Get;
		if (dc != null)
		{
			dc.UntrackObject( this );
		}
		m_cameraTracking = false;
	}


	void InfrequentUpdate( float deltaTime )
	{
		if (m_state == State.StoppedPursuit)
			return;

		float minHumanDistance  = float.MaxValue;
		float minDistance       = float.MaxValue;
		float furtherestVehicle = 0;
		Vehicle furtherestPhysaVehicle = null;
		bool humansLeft = false;

		// Only live PhysicsVehicles with a non-NaN forward distance count; the first NumHumans
		// racer indices are humans.
		for (int vehicle = 0; m_raceManager != null && vehicle < m_raceManager.NumRacers; ++vehicle)
		{
			PhysicsVehicle physaVehicle = m_raceManager.GetVehicle( vehicle ) as PhysicsVehicle;
			if (physaVehicle != null && !physaVehicle.IsDead)
			{
				bool isHuman = vehicle < m_raceManager.NumHumans;
				humansLeft |= isHuman;

				float dist = TrackUtils.ForwardDistance( m_traverser.Location, physaVehicle.Location );
				if (!float.IsNaN( dist ))
				{
					// nearest human
					if (isHuman)
					{
						if (dist < minHumanDistance)
						{
							minHumanDistance = dist;
						}
					}

					if (dist < minDistance)
					{
						minDistance = dist;
					}
					if (dist > furtherestVehicle)
					{
						furtherestVehicle = dist;
						furtherestPhysaVehicle = physaVehicle;
					}
				}
			}
		}

		float pursuerTrackDistance = float.MaxValue;
		if (furtherestPhysaVehicle != null)
		{
			// Forward distance from the vehicle furthest ahead back round to the pursuer.
			pursuerTrackDistance = TrackUtils.ForwardDistance( furtherestPhysaVehicle.Location, m_traverser.Location );
		}

		// assume that the distance has just been updated
		float closingSpeed = 0.0f;
		if (!float.IsNaN( m_lastDistance ) && !float.IsNaN( minDistance ))
		{
			// Positive while the gap to the nearest vehicle shrinks: 50 then 46 over 0.04 s gives
			// 100.
			closingSpeed = (m_lastDistance - minDistance) / deltaTime;
		}
		m_lastDistance = minDistance;

		// Being too close behind the leading vehicle, or humans being too far ahead, overrides the
		// state handlers and drives toward catch-up speed. Only CoolDown is switched to CatchUp.
		if (pursuerTrackDistance < m_chomperPushDistanceThreshold || (humansLeft && minHumanDistance > m_boredomDistanceThreshold))
		{
			if (m_state == State.CoolDown)
			{
				GotoState( State.CatchUp );
			}
			TendToSpeed( m_catchupSpeed );
		}
		else
		{
			switch (m_state)
			{
				case State.Shielded:
					DoShielded();
					break;

				case State.CatchUp:
					DoCatchup( minDistance );
					break;

				case State.Survival:
					DoSurvival( minDistance, closingSpeed );
					break;

				case State.CoolDown:
					DoCoolDown( minDistance );
					break;

				case State.Cruise:
					TendToSpeed( m_coolDownSpeed );
					break;
			}
		}


		// update camera tracking
		float dynamicCameraThreshold = m_cameraTracking ? c_trackingThresholdExit : c_trackingThresholdEnter;
		// The threshold depends on whether tracking is on, which gives the enter and exit gap.
		bool  inCameraRange = minHumanDistance < dynamicCameraThreshold;
		if (inCameraRange != m_cameraTracking)
		{
			if (inCameraRange)
			{
				EnableCameraTrack();
			}
			else
			{
				DisableCameraTrack();
			}
		}
	}


	/// <summary>
	/// Brakes toward zero until speed drops below m_shieldedSpeed, then resumes the chase.
	/// </summary>
	void DoShielded()
	{
		if (m_speed < m_shieldedSpeed)
		{
			GotoState( State.CatchUp );
			return;
		}
		TendToSpeed( 0.0f );
	}


	void DoCatchup( float _distance )
	{
		if (_distance < m_survivalInDistanceThreshold)
		{
			GotoState( State.Survival );
			return;
		}
		TendToSpeed( m_catchupSpeed );
	}


	void DoSurvival( float _distance, float _relativeSpeed )
	{
		if (_distance > m_survivalOutDistanceThreshold)
		{
			GotoState( State.CatchUp );
			return;
		}


		// The tier grows by one every m_survivalCatchupTierTime seconds: with defaults, 20 s gives
		// tier 2 and a target speed of 32. At or above target, acceleration aims for a closing
		// speed equal to surivalSpeed.
		float survivalTier = m_timeInState / m_survivalCatchupTierTime + m_accumulatedSurvivalTier;

		float surivalSpeed = survivalTier * m_survivalCatchupTierSpeed;

		float targetSpeed = m_coolDownSpeed + surivalSpeed;
		if (m_speed < targetSpeed)
		{
			TendToSpeed( targetSpeed ); // speed up to base survival speed
		}
		else
		{
			float targetAcc = (surivalSpeed - _relativeSpeed) / m_reactionTime;
			TendToAcceleration( targetAcc ); // additional speed ramp for survival speed
		}
	}


	void DoCoolDown( float _distance )
	{
		if (_distance > m_coolDownDistanceThreshold)
		{
			GotoState( State.CatchUp );
			return;
		}
		TendToSpeed( m_coolDownSpeed );
	}


	/// <summary>
	/// Proportional control: target 45 from 30 with a 1 s reaction asks for 15, which is clamped to
	/// 10.
	/// </summary>
	void TendToSpeed( float _speed )
	{
		float deltaSpeed = _speed - m_speed;
		float targetAcc  = deltaSpeed / m_reactionTime;

		TendToAcceleration( targetAcc );
	}


	void TendToAcceleration( float _acceleration )
	{
		m_acceleration = Mathf.Clamp( _acceleration, -m_maxAcceleration, m_maxAcceleration );
	}


	void UpdateSpeedSplineIndex()
	{
		m_speedSplineIndex = -1;
		if (m_speedSchedule == null || m_speedSpline == null)
			return;

		for (int i = 0; i < m_speedSchedule.m_splineData.Length; ++i)
		{
			if (m_speedSchedule.m_splineData[i].m_name == m_speedSpline.name)
			{
				m_speedSplineIndex = i;
				break;
			}
		}
	}


	/// <summary>
	/// Ignored during playback, where recorded positions drive motion.
	/// </summary>
	public void FleeManager_StopPursuit()
	{
		if (!s_replayPlay)
		{
			GotoState( State.StoppedPursuit );
		}
	}


	public void FleeManager_Cruise()
	{
		if (!s_replayPlay)
		{
			GotoState( State.Cruise );
		}
	}


	/// <summary>
	/// Leaving Survival saves its tier. Entering StoppedPursuit also sets m_stopped and decelerates
	/// linearly to zero: from speed 40 over 2 s, acceleration is -20. EndShutdown then zeroes both
	/// values to stop any overshoot.
	/// </summary>
	void GotoState( State _state )
	{
		if (m_state != _state)
		{
			switch (m_state)
			{
				case State.Survival:
					m_accumulatedSurvivalTier = m_timeInState / m_survivalCatchupTierTime;
					break;
			}

			switch (_state)
			{
				case State.Shielded:
					m_acceleration = -m_maxAcceleration;
					break;

				case State.CatchUp:
					m_acceleration = m_maxAcceleration;
					break;

				case State.Survival:
					m_acceleration = 0.0f;
					break;

				case State.CoolDown:
					m_accumulatedSurvivalTier = 0.0f;
					m_lastDistance = float.NaN;
					m_acceleration = -m_maxAcceleration;
					break;

				case State.Cruise:
					m_accumulatedSurvivalTier = 0.0f;
					m_lastDistance = float.NaN;
					m_acceleration = 0.0f;
					break;

				case State.StoppedPursuit:
					m_stopped = true;
					m_acceleration = -m_speed / m_shutdownTime;
					Invoke( "EndShutdown", m_shutdownTime );
					break;
			}

			m_state = _state;
			m_timeInState = 0.0f;
		}
	}


	void EndShutdown()
	{
		m_speed = 0.0f;
		m_acceleration = 0.0f;
	}


#region Vehicle
	public Vector3 Position
	{
		get
		{
			return m_transform.position;
		}
	}


	public float TrackForwardSpeed
	{
		get
		{
			return m_speed;
		}
	}


	public TrackSpline CurrentTrackSpline
	{
		get
		{
			return m_traverser.CurrentTrackSpline;
		}
	}


	public TrackHub CurrentTrackHub
	{
		get
		{
			return m_traverser.CurrentTrackHub;
		}
	}


	public float CurrentT
	{
		get
		{
			return m_traverser.CurrentT;
		}
	}
	

	public int CurrentHubSector
	{
		get
		{
			return m_traverser.CurrentHubSector;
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


	/// <summary>
	/// Maps speed linearly from cool-down speed to catch-up speed, 30 to 45 by default, into 0..1;
	/// InverseLerp clamps values outside that range.
	/// </summary>
	public float EnginePitch
	{
		get
		{
			return Mathf.InverseLerp( m_coolDownSpeed, m_catchupSpeed, m_speed );
		}
	}
#endregion
}
