/*
 * Drives a top-down race camera that keeps the tracked vehicles and the track ahead of them in
 * view while it stays over a playable area. Vehicles are registered through TrackObject and
 * UntrackObject. Each FixedUpdate picks a focus vehicle and samples its track path into
 * camera-relative points. Springs then push the camera sideways and forwards so those points sit
 * between four view planes, pull it back toward the playable-area centre points, and move its
 * height toward a desired zoom. UpdateCachedState must run before the first step, and again
 * whenever vehicle counts, aspect, field of view or rotation change, because it rebuilds the tilt,
 * planes and centre points that every step reads. Update then interpolates the rendered position
 * between the last fixed-step positions.
 */
using UnityEngine;
using System;

/* -----------------------------------------------------------------------------
Vehicle.CurrentTrackHub and Vehicle.CurrentTrackSpline are used when calculating a
future distance projection from a vehicle's progress around the track. By which
we mean, when you point a projectile launcher at a vehicle and ask "When will it
be in the middle of that hub" (or spline) it answers by using these parameters,
or nulls if the vehicle is not in a 'spline intersection'
----------------------------------------------------------------------------- */


[AddComponentMenu("Camera/Dynamic Camera")]
public class DynamicCamera : MainCamera
{
	/// <summary>
	/// Contract a tracked object exposes: its world position, its signed speed along the track, and
	/// its place on the track as a spline or a hub plus a parameter.
	/// </summary>
	public interface Vehicle
	{
		// Position
		Vector3 Position { get; }

		// Projected Position
		float TrackForwardSpeed { get; } // Forward speed, as projected along the track (may be -ve)

		// Spline Projection
		TrackSpline CurrentTrackSpline { get; }
		TrackHub CurrentTrackHub { get; }
		/// <summary>
		/// Used as the spline parameter when CurrentTrackSpline is set; ProjectVehiclePath reads it
		/// as a distance into the hub when CurrentTrackHub is set.
		/// </summary>
		float CurrentT { get; }
	};
	
	/// <summary>
	/// One tracking slot. The playable flag counts toward m_numPlayableVehicles and decides whether
	/// look-behind is kept when this vehicle is framed.
	/// </summary>
	private struct VehicleInfo
	{
		public Vehicle m_vehicle;
		public bool m_isPlayable;
	};

	/// <summary>
	/// A camera-relative sample of a track edge. Inner points lie within m_innerDist along the path
	/// and are held strictly inside the view.
	/// </summary>
	private struct PathPoint
	{
		public Vector3 position;
		public bool inner;
	}


	private const int c_maxClipPlanes = 6;
	private const int c_maxClipVertices = 4;
	/// <summary>
	/// Fixed size of m_vehicles, which TrackObject fills in order.
	/// </summary>
	private const int c_maxVehicles = 8;
	/// <summary>
	/// Starting size of m_pathPoints only; AddPathPoint doubles the array when it is full.
	/// </summary>
	private const int c_initialPathPoints = 128;

	/// <summary>
	/// Predicate holder for Array.FindIndex in UntrackObject; it matches a slot by vehicle
	/// reference.
	/// </summary>
	private class VehicleInfoFind
	{
		private Vehicle m_vehicle;
		public VehicleInfoFind( Vehicle _vehicle ) { m_vehicle = _vehicle; }
		public bool Predicate( VehicleInfo _vehicleInfo ) { return _vehicleInfo.m_vehicle == m_vehicle; }
	};

	/// <summary>
	/// Set by the first instance to wake; OnDestroy clears it only when the destroyed instance is
	/// the one held.
	/// </summary>
	public static DynamicCamera Get;
	
	/// <summary>
	/// Fraction of the remaining gap that the pre-launch easing in Update closes per 50fps frame.
	/// </summary>
	public float m_startLerpRate = 0.02f;
	public float m_quickStartLerpRate = 0.05f;
	
	public float m_minHeight = 25.0f;
	
	/// <summary>
	/// Height multiplier applied for a single vehicle on screens with an aspect of about 3:2 or
	/// wider.
	/// </summary>
	public float m_1pWideScreenHeightScale = 0.875f;
	/// <summary>
	/// Weight kept on the previous value each step. The in value applies when the height target
	/// drops, the out value when it rises, and the in value also smooths m_vehicleSpeed. Awake
	/// converts both to fixed-step terms.
	/// </summary>
	public float m_zoomInSmoothing = 0.95f;
	public float m_zoomOutSmoothing = 0.90f;
	public float m_zoomSpring = 8.0f;
	public float m_zoomDamping = 0.1f;
	
	public float m_1pMaxHeight = 40.0f;
	public float m_1pSpeedAtMinLookAhead = 20.0f;
	public float m_1pSpeedAtMaxLookAhead = 40.0f;
	public float m_1pSpeedAtMinHeight = 20.0f;
	public float m_1pSpeedAtMaxHeight = 80.0f;

	public float m_globalDamping = 0.05f;

	public float m_boundsSpring = 10.0f;
	public float m_boundsDamping = 0.2f;
	
	// Constrain by paths
	public float m_1pPathSpring = 3.0f;
	/// <summary>
	/// Spring strength that centres the sampled path between opposing view planes; the 1p value
	/// applies with one vehicle.
	/// </summary>
	public float m_pathSpring = 4.0f;
	public float m_pathExtraWidth = 1.0f;
	
	/// <summary>
	/// Awake multiplies this by the playable area's m_lookAheadScale.
	/// </summary>
	public float m_1pPathAheadDist = 60.0f;
	public float m_pathAheadDist = 45.0f;
	public float m_replayPathAheadDist = 45.0f;
	public float m_1pPathAroundDist = 10.0f;
	public float m_pathAroundDist = 10.0f;
	public float m_pathAheadStep = 10.0f;

	public float m_pathDamping = 0.2f;

	/// <summary>
	/// Safe-zone border as a fraction of screen height; it becomes a horizontal fraction when
	/// divided by aspect.
	/// </summary>
	public float m_1pVerticalBorder = 0.16667f;
	public float m_mpVerticalBorder = 0.05f;
	
	private TouchInputManager m_touchInputManager;
	
	
	private Transform m_transform;
	
	private Camera m_camera;
	/// <summary>
	/// Slot 0 holds the single-vehicle area and slot 1 the multi-vehicle one, chosen by object
	/// name; slot 1 falls back to slot 0.
	/// </summary>
	private PlayableArea[] m_playableAreas = new PlayableArea[2];
	private PlayableArea m_playableArea;
	private float m_1pTilt;
	private float m_tanOuterFov;
	private float m_touchBlend;
	
	/// <summary>
	/// Inward normals of the four constraint planes through the camera: 0 left, 1 right, 2 top, 3
	/// bottom. A dot product with a camera-relative point is positive inside.
	/// </summary>
	private Vector3[] m_cameraPlanes = new Vector3[4];
	/// <summary>
	/// Inward normals of the real view frustum sides, in the same index layout, used by
	/// IsSphereInClipFrustum.
	/// </summary>
	private Vector3[] m_clipPlanes = new Vector3[4];
	/// <summary>
	/// Secant of each plane's angle, which turns a perpendicular plane distance into a distance
	/// along that plane's axis.
	/// </summary>
	private float[] m_planeForceScale = new float[4];
	/// <summary>
	/// View width (index 0) and depth (index 1) on the ground per unit of height, each stored as
	/// the sum of its two edge tangents.
	/// </summary>
	private float[] m_distHeightScale = new float[2];
	
	private VehicleInfo[] m_vehicles = new VehicleInfo[c_maxVehicles];
	private float m_innerDist;
	private float m_vehicleSpeed;
	private int m_numVehicles;
	private int m_numPlayableVehicles;
	
	private Vector3 m_oldPosition2;		// May be ahead or behind actual position
	/// <summary>
	/// With m_oldPosition2, holds the positions from the previous two fixed steps that Update
	/// interpolates across.
	/// </summary>
	private Vector3 m_oldPosition1;
	private Vector3 m_position;
	/// <summary>
	/// Horizontal velocity in camera axes projected onto the ground: x runs along camera right and
	/// y along camera up.
	/// </summary>
	private Vector2 m_velocity;
	
	private float m_velocityY;
	/// <summary>
	/// Smoothed zoom target from the previous step. It is both the lerp source and the value that
	/// picks in or out smoothing.
	/// </summary>
	private float m_desiredHeight;
	
	private int m_cachedNumVehicles;
	private int m_cachedNumPlayableVehicles;

	/// <summary>
	/// m_maxHeight is the height of the higher centre point. The clamped value caps it at
	/// m_1pMaxHeight for a single vehicle, and m_heightScale is the widescreen factor.
	/// </summary>
	private float m_maxHeight, m_clampedMaxHeight, m_heightScale;
	
	/// <summary>
	/// Target fractions of the half-width usable on each side, read from touch input; 1 means the
	/// full half-width.
	/// </summary>
	private float m_touchLeft = 1.0f;
	private float m_touchRight = 1.0f;
	/// <summary>
	/// Blended toward the targets by m_touchBlend each time UpdateCameraPlanes runs.
	/// </summary>
	private float m_touchLeftUse = 1.0f;
	private float m_touchRightUse = 1.0f;
	
	/// <summary>
	/// Index 1 fits the area's depth into the vertical view. Index 0 is that point slid down the
	/// view axis and then backed off until the width fits. ConstrainByPlayableArea uses index 0 for
	/// the sideways axis and index 1 for the forward axis.
	/// </summary>
	private Vector3[] m_centrePoints = new Vector3[2];
	private Vector3 m_centrePoint;
	
	private float m_cachedAspect;
	private float m_cachedFov;
	
	private float m_verticalBorder;
	private float m_leftBorder;
	private float m_rightBorder;
	private float m_minLeftBorder;
	private float m_minRightBorder;

	private bool m_raceLaunched = true; // While false, use quick-start
	/// <summary>
	/// Set at the end of Start. Until then the border is zero and FixedUpdate runs even when the
	/// race is not launched.
	/// </summary>
	private bool m_started;
	
	Quaternion m_cachedRotation;
	Vector3[] m_boundingCorners;
	Vector3[][] m_boundingCorners2 = new Vector3[2][];
	/// <summary>
	/// Incremented once per GetDistanceAhead query. A hub that carries the current stamp has
	/// already been visited and is not walked again, which stops loops in the track graph.
	/// </summary>
	int m_currTraverseStamp;

	PathPoint[] m_pathPoints = new PathPoint[c_initialPathPoints];
	int m_numPathPoints;

	private void Awake()
	{
		base.Awake();
		TimeManager.Init();

		// Only the first instance becomes Get; later instances leave it unchanged.
		if (Get == null)
		{
			Get = this;
		}
	
		m_transform = transform;
		m_camera = camera;
		
		// Keeps the min speed at 1 or more and the max no lower than the min.
		m_1pSpeedAtMinHeight = Mathf.Max( 1.0f, m_1pSpeedAtMinHeight );
		m_1pSpeedAtMaxHeight = Mathf.Max( m_1pSpeedAtMaxHeight, m_1pSpeedAtMinHeight );
		
		GameObject[] playableAreas = GameObject.FindGameObjectsWithTag( "PlayableArea" );
		foreach( GameObject playableArea in playableAreas )
		{
			// An object named PlayableAreaMP fills slot 1. Every other tagged object writes slot
			// 0, so the last one found wins.
			int index = playableArea.name == "PlayableAreaMP" ? 1 : 0;
			
			PlayableArea pa = playableArea.GetComponent<PlayableArea>();
			m_playableAreas[index] = pa;
			
			// A unit square in the area's local XZ plane. Transforming it gives the area's four
			// world corners, scaled and rotated with the object.
			Vector3[] boundingCorners = new Vector3[] { new Vector3(-0.5f, 0.0f, 0.5f), new Vector3(-0.5f, 0.0f, -0.5f),
														new Vector3(0.5f, 0.0f, -0.5f), new Vector3(0.5f, 0.0f, 0.5f) };
			for( int corner = 0; corner != 4; ++corner )
			{
				boundingCorners[corner] = pa.transform.TransformPoint( boundingCorners[corner] );
			}
			
			m_boundingCorners2[index] = boundingCorners;
		}
		
		// Without a multi-vehicle area, the single-vehicle one serves both slots.
		if( m_playableAreas[1] == null )
		{
			m_playableAreas[1] = m_playableAreas[0];
			m_boundingCorners2[1] = m_boundingCorners2[0];
		}
		
		m_playableArea = m_playableAreas[0];
		m_boundingCorners = m_boundingCorners2[0];
		
		m_1pPathAheadDist *= m_playableArea.m_lookAheadScale;
		
		
		// Tilt in degrees, limited to 0..30 here; UpdateCachedState limits it further by field of
		// view.
		m_1pTilt = Mathf.Clamp( m_playableArea.m_1pCameraTilt, 0.0f, 30.0f );
		
		float dampingScaler = Time.fixedDeltaTime * 50.0f; // Damping calculations assume a 50fps update
		// Rescales a per-50fps-frame rate d to the fixed step as 1-(1-d)^(dt*50). With d 0.05 and
		// dt 0.01 the scaler is 0.5 and the rate becomes about 0.0253, so two steps damp as much
		// as one 50fps frame.
		m_globalDamping = 1.0f - Mathf.Pow( 1.0f - m_globalDamping, dampingScaler );
		m_zoomDamping = 1.0f - Mathf.Pow( 1.0f - m_zoomDamping, dampingScaler );
		m_pathDamping = 1.0f - Mathf.Pow( 1.0f - m_pathDamping, dampingScaler );
		m_boundsDamping = 1.0f - Mathf.Pow( 1.0f - m_boundsDamping, dampingScaler );
		// Smoothing weights keep the old value, so they are raised to the scaler directly: 0.95
		// with a scaler of 0.5 becomes about 0.975.
		m_zoomInSmoothing = Mathf.Pow( m_zoomInSmoothing, dampingScaler );
		m_zoomOutSmoothing = Mathf.Pow( m_zoomOutSmoothing, dampingScaler );
		
		// The touch blend closes 10% of the gap per 50fps frame, rescaled the same way.
		m_touchBlend = 1.0f - Mathf.Pow( 0.9f, dampingScaler );
		
		m_transform.position = Vector3.zero;
	}
	
	private void OnDestroy()
	{
		base.OnDestroy();
		if( Get == this )
		{
			Get = null;
		}
	}
	
	private void Start()
	{
		// Builds the tilt, planes and centre point so the camera can start at the centre of the
		// area.
		UpdateCachedState();
		
		m_position = m_centrePoint;
		m_oldPosition1 = m_position;
		m_oldPosition2 = m_position;
		m_transform.position = m_position;
		
		// Remembered so the rendered transform is put back here after the settling loop; only the
		// simulated m_position moves during it.
		Vector3 lerpTarget = m_position;
		// Runs fixed steps at once until horizontal and vertical speeds are 0.5 or below, so the
		// simulation starts settled. With no vehicles FixedUpdate returns straight away, the
		// velocities stay zero and the loop exits after one pass.
		do
		{
			FixedUpdate();
		}
		while( m_velocity.magnitude > 0.5f || Mathf.Abs( m_velocityY ) > 0.5f );

		m_transform.position = lerpTarget;
		
		// Clears the settling motion so the race starts from rest.
		m_velocityY = 0.0f;
		m_velocity = Vector2.zero;
		
		m_started = true;
		
		// Rebuilt now that m_started is set, which switches on the vertical border.
		UpdateCachedState();
	}
	
	/// <summary>
	/// While the race is not launched, FixedUpdate stops after Start and Update eases the transform
	/// toward the fixed m_position.
	/// </summary>
	public void PreRaceLaunch()
	{
		m_raceLaunched = false;
	}
	
	public void OnRaceLaunch()
	{
		m_raceLaunched = true;
	}
	
	/// <summary>
	/// Tests a world sphere against the four frustum sides only, with no near or far test. The
	/// sphere is rejected only when its centre lies further than radius outside a side plane, so a
	/// sphere straddling an edge counts as visible.
	/// </summary>
	public bool IsSphereInClipFrustum( Vector3 centre, float radius )
	{
		centre -= m_transform.position;
		for( int i = 0; i != 4; ++i )
		{
			float dist = Vector3.Dot( centre, m_clipPlanes[i] );
			if( dist < -radius )
			{
				return false;
			}
		}
		return true;
	}
	
	private void Update()
	{
		if( m_raceLaunched )
		{
			float prop = TimeManager.FrameProp;
			// A value in -1..0 is shifted by +1 and blends the two older positions. A prop of
			// -0.25 lands three quarters of the way from m_oldPosition2 to m_oldPosition1.
			if( prop < 0.0f )
			{
				// We're ahead of where we want to be
				m_transform.position = Vector3Utils.LerpNoClamp( m_oldPosition2, m_oldPosition1, prop + 1.0f ); // This slow-down actually looks quite cool
			}
			else
			{
				m_transform.position = Vector3Utils.LerpNoClamp( m_oldPosition1, m_position, prop );
			}
			
			// Touch extents are followed only with exactly one playable vehicle; otherwise the
			// last values stay.
			if( m_numPlayableVehicles == 1 && m_touchInputManager != null )
			{
				m_touchLeft = m_touchInputManager.TouchLeft;
				m_touchRight = m_touchInputManager.TouchRight;
			}
		}
		else
		{
			// Pre-launch exponential easing at m_startLerpRate per 50fps frame. It is scaled by
			// frame time, so the speed of approach does not depend on frame rate.
			m_transform.position = Vector3Utils.LerpNoClamp(
				m_transform.position, m_position,
				1.0f - Mathf.Pow( 1.0f - m_startLerpRate, TimeManager.DeltaTime * 50.0f ) );
		}
	}
	
	private void FixedUpdate()
	{
		// There is nothing to frame with no vehicles. After Start, the simulation is frozen until
		// OnRaceLaunch.
		if( m_numVehicles == 0 || (m_started && !m_raceLaunched) )
		{
			return;
		}
		
		// A change in vehicle counts, aspect or field of view, or a rotation set elsewhere,
		// invalidates the cached planes and centre points.
		bool stateChanged = m_numVehicles != m_cachedNumVehicles;
		stateChanged = stateChanged || m_numPlayableVehicles != m_cachedNumPlayableVehicles;
		stateChanged = stateChanged || m_camera.aspect != m_cachedAspect || m_camera.fov != m_cachedFov;
		stateChanged = stateChanged || m_transform.rotation != m_cachedRotation;
		
		if( stateChanged )
		{
			UpdateCachedState();
		}
		
		// With one playable vehicle, the left and right planes follow the blended touch extents
		// every step.
		if( m_numPlayableVehicles == 1 )
		{
			UpdateCameraPlanes();
		}
		
		// Velocity decays first; the path and area constraints then add their deltas.
		m_velocity *= 1.0f - m_globalDamping;
		
		float desiredHeight;
		bool disableZoom;
		Vector2 deltaVelocity = Vector2.zero;
		
		// ConstrainByPlayableArea can reduce this delta and damp m_velocity directly, so it must
		// run after the path constraint.
		deltaVelocity += ConstrainByVehiclePaths( out desiredHeight, out disableZoom );
		deltaVelocity = ConstrainByPlayableArea( deltaVelocity );

		// When there's only 1 vehicle, zoom specifically
		if( m_numVehicles <= 1 && m_vehicles[0].m_vehicle != null )
		{
			float vehicleSpeed = Mathf.Max( 0.0f, m_vehicles[0].m_vehicle.TrackForwardSpeed );
			float heightRange = m_minHeight + (m_1pMaxHeight - m_minHeight) * (vehicleSpeed - m_1pSpeedAtMinHeight) / (m_1pSpeedAtMaxHeight - m_1pSpeedAtMinHeight);
			
			float baseHeight = m_vehicles[0].m_vehicle.Position.y;
			desiredHeight = baseHeight + Mathf.Clamp( heightRange, m_minHeight, m_clampedMaxHeight ) * m_heightScale;
			
			// Smoothed speed for the next step's look-ahead; it keeps m_zoomInSmoothing of the old
			// value.
			m_vehicleSpeed = Mathf.Lerp( vehicleSpeed, m_vehicleSpeed, m_zoomInSmoothing );
		}
		
		m_velocity += deltaVelocity;
		
		// Project camera up and right into same 2D plane as distances
		Vector3 cameraUp = m_transform.up;
		Vector3 cameraRight = m_transform.right;
		// Flattened so this motion stays horizontal; height is handled separately through
		// m_velocityY.
		cameraUp.y = 0.0f;
		cameraRight.y = 0.0f;
		cameraUp.Normalize();
		cameraRight.Normalize();

		// Apply zoom velocity
		if( disableZoom )
		{
			// While an inner path point is outside the view, the camera may only rise.
			desiredHeight = Mathf.Max( desiredHeight, m_position.y );
		}
		
		// A lower target means zooming in, so it uses the in smoothing. The result is also stored
		// for the next step's comparison.
		float zoomSmoothing = (desiredHeight < m_desiredHeight ? m_zoomInSmoothing : m_zoomOutSmoothing);
		m_desiredHeight = desiredHeight = Mathf.Lerp( desiredHeight, m_desiredHeight, zoomSmoothing );
		
		// Damped spring on height: the vertical velocity gains m_zoomSpring times the height gap
		// per second.
		m_velocityY *= 1.0f - m_zoomDamping;
		float deltaHeight = m_desiredHeight - m_position.y;
		m_velocityY += m_zoomSpring * Time.fixedDeltaTime * deltaHeight;
		
		// Apply velocity
		m_oldPosition2 = m_oldPosition1;
		m_oldPosition1 = m_position;
		
		m_position += cameraRight * m_velocity.x * Time.fixedDeltaTime;
		m_position += cameraUp * m_velocity.y * Time.fixedDeltaTime;
		m_position.y += m_velocityY * Time.fixedDeltaTime;
	}
	
	private void UpdateCachedState()
	{
		// Tilt applies only with at most one playable vehicle. For a 60 degree field of view the
		// limits are 50 and 30, so a 30 degree area tilt survives.
		float tilt = m_numPlayableVehicles <= 1 ? m_1pTilt : 0.0f;
		tilt = Mathf.Min( tilt, 80.0f - m_camera.fov * 0.5f ); // Never look at more than 80 degrees up
		tilt = Mathf.Min( tilt, m_camera.fov * 0.5f ); // and never look up more than half-FOV
		// A pitch of 90 looks straight down; yaw follows the playable area.
		m_transform.rotation = Quaternion.Euler( 90.0f - tilt, m_playableArea.transform.eulerAngles.y, 0.0f );
		
		// Cope with wide screens - calculate how much we can in-/de- crease the FOV by
		m_heightScale = m_numVehicles <= 1 && m_camera.aspect >= 1.4999f ? m_1pWideScreenHeightScale : 1.0f;
		
		// Calculate horizontal safe zone - fixed size
		m_verticalBorder = m_numVehicles > 1 ? m_mpVerticalBorder : m_1pVerticalBorder;
		// The border is zero until Start has finished, and while no playable vehicle exists.
		m_verticalBorder *= m_started && m_numPlayableVehicles > 0 ? 1.0f : 0.0f;
		// The horizontal border is the vertical one divided by aspect, but never less than the
		// room reserved for touch buttons.
		m_leftBorder = Mathf.Max( m_minLeftBorder, m_verticalBorder / m_camera.aspect );
		m_rightBorder = Mathf.Max( m_minRightBorder, m_verticalBorder / m_camera.aspect );
		
		float tanInnerFov = Mathf.Tan( m_camera.fov * Mathf.Deg2Rad * 0.5f );
		// Tangent of the horizontal half-angle, taken as the vertical tangent times aspect.
		m_tanOuterFov = tanInnerFov * m_camera.aspect;
		
		float halfFov = m_camera.fov * Mathf.Deg2Rad * 0.5f;
		float tilt2 = tilt * Mathf.Deg2Rad;
		float minTan = Mathf.Tan( halfFov + tilt2 ); // Tangent of top edge to horizontal (i.e. vertical FOV)
		float maxTan = Mathf.Tan( halfFov - tilt2 ); //  "     " bottom edge to horizontal
		
		// Border in terispace
		float terraBorder = (minTan + maxTan) * 0.5f * m_verticalBorder;
		// Both edge tangents shrink by the border share of their mean; the bottom one is not
		// allowed below zero.
		minTan -= terraBorder;
		maxTan = Mathf.Max( 0.0f, maxTan - terraBorder );
		
		// Outer horizontal tangent, reduced by the horizontal border fraction.
		float outerTan = m_tanOuterFov - m_tanOuterFov * m_verticalBorder / m_camera.aspect;
		
		// Calculate location of playable-area centres
		Vector3 playableAreaUp = m_transform.up;
		playableAreaUp.y = 0.0f;
		playableAreaUp.Normalize();
		Vector3 playableAreaRight = m_transform.right;
		
		// Extents of the area's corners along the flattened camera up and along camera right.
		float minDistAhead = float.MaxValue, maxDistAhead = float.MinValue;
		float minDistRight = float.MaxValue, maxDistRight = float.MinValue;
		for( int corner = 0; corner != 4; ++corner )
		{
			float distAhead = Vector3.Dot( m_boundingCorners[corner], playableAreaUp );
			float distRight = Vector3.Dot( m_boundingCorners[corner], playableAreaRight );
			
			minDistAhead = Mathf.Min( minDistAhead, distAhead );
			maxDistAhead = Mathf.Max( maxDistAhead, distAhead );
			minDistRight = Mathf.Min( minDistRight, distRight );
			maxDistRight = Mathf.Max( maxDistRight, distRight );
		}
		
		// Height at which the vertical view spans the area's depth. With a depth of 100 and both
		// tangents at 0.577, the height is 100/1.155 = 86.6.
		m_centrePoint = new Vector3( 0.0f, (maxDistAhead - minDistAhead) / (minTan + maxTan), 0.0f );
		// Centred sideways, and placed forward so that the bottom edge of the view meets the near
		// side of the area.
		m_centrePoint += (maxDistRight + minDistRight) * 0.5f * playableAreaRight;
		m_centrePoint += (minDistAhead + m_centrePoint.y * maxTan) * playableAreaUp;
		m_centrePoints[1] = m_centrePoint;
		
		// Constrain centrePoint to be in-bounds (only works when height > min)
		Vector3 cameraForward = m_transform.forward;
		// Slides a third of the way along the view ray toward the y=0 plane, which the ray meets
		// after y / -forward.y units.
		m_centrePoint += cameraForward * (m_centrePoint.y / -cameraForward.y * 0.33f);
		
		// For any corner whose rightward offset exceeds outerTan times its forward distance, backs
		// the point up the view axis by exactly enough to put that corner on the view edge.
		for( int corner = 0; corner != 4; ++corner )
		{
			Vector3 dist = m_boundingCorners[corner] - m_centrePoint;
			
			float forwardDist = Vector3.Dot( dist, cameraForward );
			float rightDist = Vector3.Dot( dist, playableAreaRight );
			if( rightDist > outerTan * forwardDist )
			{
				m_centrePoint += cameraForward * (forwardDist - rightDist / outerTan);
			}
		}
		
		// Store the 2 centre points and clamped max height
		m_centrePoints[0] = m_centrePoint;
		// The higher of the two points is the one that shows the whole area, and its height
		// becomes the zoom ceiling.
		m_centrePoint = m_centrePoints[0].y > m_centrePoints[1].y ? m_centrePoints[0] : m_centrePoints[1];
		
		m_maxHeight = m_centrePoint.y;
		m_clampedMaxHeight = m_numVehicles <= 1 ? Mathf.Min( m_maxHeight, m_1pMaxHeight ) : m_maxHeight;
		
		// Calculate force scale for cut-off planes
		float angleMax = Mathf.Atan( minTan );
		float angleMin = Mathf.Atan( maxTan );
		
		// Secants of the top and bottom edge angles.
		m_planeForceScale[2] = 1.0f / Mathf.Cos( angleMax );
		m_planeForceScale[3] = 1.0f / Mathf.Cos( angleMin );
		
		// Calculate upper and lower camera planes
		m_cameraPlanes[2] = Quaternion.AngleAxis( ((tilt2 + angleMin) * Mathf.Rad2Deg), m_transform.right ) * m_transform.up;
		m_cameraPlanes[3] = Quaternion.AngleAxis( ((tilt2 - angleMax) * Mathf.Rad2Deg), m_transform.right ) * -m_transform.up;
		
		// Distance ahead lies either side of the centre, at distances corresponding to the top and bottom angles force vectors
		m_distHeightScale[1] = Mathf.Tan( angleMax ) + Mathf.Tan( angleMin );
		
		// Calculate clip planes
		float halfFovDegrees = m_camera.fov * 0.5f;
		float halfHFovDegrees = halfFovDegrees * m_camera.aspect;
		// Frustum side normals: camera right rotated toward forward by the horizontal half-angle,
		// and likewise for each of the other sides.
		m_clipPlanes[0] = Quaternion.AngleAxis( -halfHFovDegrees, m_transform.up ) * m_transform.right;
		m_clipPlanes[1] = Quaternion.AngleAxis( halfHFovDegrees, m_transform.up ) * -m_transform.right;
		m_clipPlanes[2] = Quaternion.AngleAxis( halfFovDegrees, m_transform.right ) * m_transform.up;
		m_clipPlanes[3] = Quaternion.AngleAxis( -halfFovDegrees, m_transform.right ) * -m_transform.up;
		
		// Runs before the counts are cached below, so it still sees the change.
		if( m_numPlayableVehicles != m_cachedNumPlayableVehicles )
		{
			// New chief joined/left - reset old touch state
			m_touchLeft = 1.0f;
			m_touchRight = 1.0f;
		}
		
		// The left and right planes depend on the borders set above.
		UpdateCameraPlanes();
		
		// FixedUpdate compares against these cached values to detect changes.
		m_cachedAspect = m_camera.aspect;
		m_cachedFov = m_camera.fov;
		m_cachedRotation = m_transform.rotation;
		m_cachedNumVehicles = m_numVehicles;
		m_cachedNumPlayableVehicles = m_numPlayableVehicles;
	}
	
	private void UpdateCameraPlanes()
	{
		// Moves the touch extents one blend step toward their targets on every call, so calls from
		// both FixedUpdate and UpdateCachedState advance it.
		m_touchLeftUse = Mathf.Lerp( m_touchLeftUse, m_touchLeft, m_touchBlend );
		m_touchRightUse = Mathf.Lerp( m_touchRightUse, m_touchRight, m_touchBlend );
		
		// Usable side tangent is the full horizontal tangent times the touch extent less the
		// border. With a tangent of 1, an extent of 1 and a border of 0.1 it is 0.9, about 42
		// degrees.
		float tanLeft = m_tanOuterFov * (m_touchLeftUse - m_leftBorder);
		float tanRight = m_tanOuterFov * (m_touchRightUse - m_rightBorder);
		
		float left = Mathf.Atan( tanLeft );
		float right = Mathf.Atan( tanRight );
		
		m_planeForceScale[0] = 1.0f / Mathf.Cos( left );
		m_planeForceScale[1] = 1.0f / Mathf.Cos( right );
		
		// Inward normals: camera right rotated toward forward by the left angle, and minus right
		// rotated by the right angle.
		m_cameraPlanes[0] = Quaternion.AngleAxis( -left * Mathf.Rad2Deg, m_transform.up ) * m_transform.right;
		m_cameraPlanes[1] = Quaternion.AngleAxis( right * Mathf.Rad2Deg, m_transform.up ) * -m_transform.right;

		m_distHeightScale[0] = tanLeft + tanRight;
	}
	
	/// <summary>
	/// Chooses which vehicle's path to frame and how far ahead and behind to sample it, then hands
	/// off to ConstrainByVehiclePath.
	/// </summary>
	private Vector2 ConstrainByVehiclePaths( out float o_desiredHeight, out bool o_disableZoom )
	{
		float aheadDist = 0.0f;
		float pathAheadDist = m_pathAheadDist;
		float pathAroundDist = m_pathAroundDist;
		
		Vehicle vehicle = m_vehicles[0].m_vehicle;
		
		bool closestIsPlayable = false;
		if( m_numVehicles > 1 )
		{
			// For each vehicle, finds the furthest forward track distance to any other vehicle.
			// The vehicle with the smallest such value reaches all the others soonest, so sampling
			// its path ahead by that distance covers every vehicle.
			float smallestThreatDist = float.MaxValue;

			for( int vehicleIndex = 0; vehicleIndex != m_numVehicles; ++vehicleIndex )
			{
				Vehicle otherVehicle = m_vehicles[vehicleIndex].m_vehicle;
				
				float threatDist = float.MinValue;
				for( int distIndex = 0; distIndex != m_numVehicles; ++distIndex )
				{
					if( distIndex != vehicleIndex )
					{
						float dist = GetDistanceAhead( m_vehicles[distIndex].m_vehicle, otherVehicle );
						if( dist > threatDist )
						{
							threatDist = dist;
						}
					}
				}
				
				if( threatDist < smallestThreatDist )
				{
					smallestThreatDist = threatDist;
					vehicle = otherVehicle;
					closestIsPlayable = m_vehicles[vehicleIndex].m_isPlayable;
				}
			}
			
			// This spread widens both the sampled path and the inner region.
			aheadDist = smallestThreatDist;
			
			if( m_numPlayableVehicles > 0 )
			{
				// When the framed vehicle is not playable, nothing behind it is sampled.
				if( !closestIsPlayable )
				{
					pathAroundDist = 0.0f;
				}
			}
			else
			{
				// Replay mode
				pathAheadDist = m_replayPathAheadDist;
			}
		}
		else
		{
			// With a scaled look-ahead of 60 and speeds of 20/40, a speed of 30 gives 60*30/40 =
			// 45, and a speed of 10 clamps to 60*20/40 = 30. The smoothed speed is the one left by
			// the previous step.
			pathAheadDist = m_1pPathAheadDist * Mathf.Max( m_vehicleSpeed, m_1pSpeedAtMinLookAhead ) / m_1pSpeedAtMaxLookAhead;
			pathAroundDist = m_1pPathAroundDist;
		}
		
		return ConstrainByVehiclePath( out o_desiredHeight, out o_disableZoom, vehicle, pathAheadDist, pathAroundDist, aheadDist );
	}
	
	/// <summary>
	/// Measures the sampled path against the four camera planes. It returns a spring velocity
	/// change per axis, plus the height at which the path would just fit.
	/// </summary>
	private Vector2 ConstrainByVehiclePath( out float o_desiredHeight, out bool o_disableZoom, Vehicle _vehicle, float _pathAheadDist, float _pathAroundDist, float _spread )
	{
		o_disableZoom = false;
		o_desiredHeight = 0.0f;
		// Points sampled within this distance of the start count as inner: the look-behind, one
		// step, and the spread to the other vehicles.
		m_innerDist = _pathAroundDist + m_pathAheadStep + _spread;
		
		ProjectVehiclePath( _vehicle, _pathAroundDist, _pathAheadDist + _spread, m_pathAheadStep );
		// No track under the vehicle gives no points and no push, and the desired height then
		// stays zero.
		if( m_numPathPoints == 0 )
		{
			return Vector2.zero;
		}
		
		Vector2 deltaVelocity = Vector2.zero;
		float maxClampHeight = m_position.y;
		
		// Axis 0 uses the left and right planes; axis 1 uses the top and bottom planes.
		for( int dimen = 0; dimen != 2; ++dimen )
		{
			float axisMin = float.MaxValue;
			float axisMax = float.MaxValue;
			float forwardMin = float.MaxValue;
			float forwardMax = float.MaxValue;
			for( int i = 0; i != m_numPathPoints; ++i )
			{
				// Positive values are margin inside each plane, and the minimum over all points is
				// the tightest margin.
				float dist0 = Vector3.Dot( m_cameraPlanes[dimen*2], m_pathPoints[i].position );
				float dist1 = Vector3.Dot( m_cameraPlanes[dimen*2+1], m_pathPoints[i].position );
				
				if( m_pathPoints[i].inner )
				{
					axisMin = Mathf.Min( axisMin, dist0 );
					axisMax = Mathf.Min( axisMax, dist1 );
				}
				else
				{
					forwardMin = Mathf.Min( forwardMin, dist0 );
					forwardMax = Mathf.Min( forwardMax, dist1 );
				}
			}
			// The overall margins also take in the inner points.
			forwardMin = Mathf.Min( forwardMin, axisMin );
			forwardMax = Mathf.Min( forwardMax, axisMax );
			
			// Converts plane distance into distance along the axis.
			forwardMin *= m_planeForceScale[dimen*2];
			forwardMax *= m_planeForceScale[dimen*2+1];
			
			float pathSpring = m_numVehicles > 1 ? m_pathSpring : m_1pPathSpring;
			// Pushes toward the side with more room. More left margin than right gives a positive,
			// rightward push, which centres the path.
			float delta = pathSpring * (forwardMin - forwardMax) * Time.fixedDeltaTime;
			
			// A negative inner margin means an inner point is outside the view on that side. For
			// one vehicle, the push may then only head back toward that side, and velocity away
			// from it is damped. Zooming in is blocked in either case.
			if( axisMin < axisMax )
			{
				if( axisMin < 0.0f )
				{
					if( m_numVehicles <= 1 )
					{
						if( m_velocity[dimen] > 0.0f )
						{
							m_velocity[dimen] *= 1.0f - m_pathDamping;
						}
						delta = Mathf.Min( 0.0f, delta );
					}
					o_disableZoom = true;
				}
			}
			else if( axisMax < 0.0f )
			{
				if( m_numVehicles <= 1 )
				{
					if( m_velocity[dimen] < 0.0f )
					{
						m_velocity[dimen] *= 1.0f - m_pathDamping;
					}
					delta = Mathf.Max( 0.0f, delta );
				}
				o_disableZoom = true;
			}
			
			deltaVelocity[dimen] = delta;
			
			// Finds the height at which the view would just cover the width in use. With a height
			// of 40, a width scale of 2 and spare margin of 20, the view spans 80 and the result
			// is 40*60/80 = 30. Clamping to the previous axis result keeps the larger of the two
			// axes, capped at m_maxHeight.
			float disToHeight = (forwardMin + forwardMax);
			float dist = maxClampHeight * m_distHeightScale[dimen];
			o_desiredHeight = Mathf.Clamp( maxClampHeight * (dist - disToHeight) / dist, o_desiredHeight, m_maxHeight );
		}
		
		return deltaVelocity;
	}
	
	/// <summary>
	/// Pushes the camera back when it strays past the centre point that shows the whole area on an
	/// axis; an axis where it has not strayed is left alone.
	/// </summary>
	private Vector2 ConstrainByPlayableArea( Vector2 deltaVelocity )
	{
		for( int dimen = 0; dimen != 2; ++dimen )
		{
			Vector3 centreDelta = m_position - m_centrePoints[dimen];
			
			// Positive when the camera sits beyond the centre toward that plane's side. A camera
			// higher than the centre point raises both values, because the normals lean down along
			// forward.
			float dist0 = -Vector3.Dot( centreDelta, m_cameraPlanes[dimen*2] ) * m_planeForceScale[dimen*2];
			float dist1 = -Vector3.Dot( centreDelta, m_cameraPlanes[dimen*2+1] ) * m_planeForceScale[dimen*2+1];
			
			if( dist0 > 0.0f || dist1 > 0.0f )
			{
				dist0 *= m_planeForceScale[dimen*2];
				dist1 *= m_planeForceScale[dimen*2+1];
				
				float deltaVel = deltaVelocity[dimen];
				float vel = m_velocity[dimen];
				
				dist0 = Mathf.Max( dist0, 0.0f );
				dist1 = Mathf.Max( dist1, 0.0f );
				// The force is positive when the camera strays toward the second plane's side, and
				// the spring then subtracts from the velocity change to pull it back. Before that,
				// any delta or velocity still heading further out is cut. The delta is cut in
				// proportion to force, fully at 5 or more, and the velocity by m_boundsDamping.
				float force = (dist1 - dist0);
				
				if( force >= 0.0f )
				{
					if( deltaVel > 0.0f )
					{
						deltaVel -= deltaVel * Mathf.Min( 1.0f, force / 5.0f );
					}
					if( vel > 0.0f )
					{
						vel *= 1.0f - m_boundsDamping;
					}
				}
				else
				{
					if( deltaVel < 0.0f )
					{
						deltaVel -= deltaVel * Mathf.Min( 1.0f, -force / 5.0f );
					}
					if( vel < 0.0f )
					{
						vel *= 1.0f - m_boundsDamping;
					}
				}

				deltaVel -= force * Time.fixedDeltaTime * m_boundsSpring;
				deltaVelocity[dimen] = deltaVel;
				m_velocity[dimen] = vel;
			}
		}
		
		return deltaVelocity;
	}
	
	/// <summary>
	/// Track distance through a hub to the target. It is zero if the target is in this hub or the
	/// hub was already walked in this query; otherwise it is the hub's diameter plus the shortest
	/// route along any outgoing spline.
	/// </summary>
	private float GetDistanceAheadHub( TrackHub _hub, Vehicle _to )
	{
		if( _hub == _to.CurrentTrackHub || _hub.TraverseStamp == m_currTraverseStamp )
		{
			return 0.0f;
		}
		_hub.TraverseStamp = m_currTraverseStamp;
		
		float minDist = float.MaxValue;
		for( int sector = 0; sector != _hub.NumSectors; ++sector )
		{
			if( _hub.IsSectorOutgoing( sector ) )
			{
				TrackSpline spline = _hub.SplineAtSector( sector );
				float dist = GetDistanceAheadSpline( spline, 0.0f, _to );
				minDist = Mathf.Min( minDist, dist );
			}
		}
		
		return _hub.Radius * 2.0f + minDist;
	}
	
	/// <summary>
	/// Distance from a parameter on a spline forward to the target. If the target is later on the
	/// same spline, it is the arc-length difference; otherwise it is the rest of the spline plus
	/// whatever follows its tail.
	/// </summary>
	private float GetDistanceAheadSpline( TrackSpline _spline, float _startT, Vehicle _to )
	{
		if( _to.CurrentTrackSpline == _spline && _startT <= _to.CurrentT )
		{
			return _spline.ReParamTtoS( _to.CurrentT ) - _spline.ReParamTtoS( _startT );
		}
		
		// Without a tail hub, the walk continues from the start of the same spline.
		float distAfterSpline = _spline.HubAtTail != null ? GetDistanceAheadHub( _spline.HubAtTail, _to ) : GetDistanceAheadSpline( _spline, 0.0f, _to );
		return _spline.Length - _spline.ReParamTtoS( _startT ) + distAfterSpline;
	}
	
	/// <summary>
	/// Forward track distance from _from to _to. A fresh stamp per call lets the hub walk mark its
	/// visits. The result is zero if _from is on neither a spline nor a hub.
	/// </summary>
	private float GetDistanceAhead( Vehicle _to, Vehicle _from )
	{
		m_currTraverseStamp++;
		TrackSpline spline = _from.CurrentTrackSpline;
		if( spline != null )
		{
			return GetDistanceAheadSpline( spline, _from.CurrentT, _to );
		}
		
		TrackHub hub = _from.CurrentTrackHub;
		if( hub != null )
		{
			return GetDistanceAheadHub( hub, _to );
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// Signed distance that takes the shorter way round: 30 ahead and 70 behind gives 30, while 80
	/// ahead and 20 behind gives -20.
	/// </summary>
	private float GetRelativeDistance( Vehicle _vehicle, Vehicle _relativeTo )
	{
		float maxDist = GetDistanceAhead( _vehicle, _relativeTo );
		float minDist = GetDistanceAhead( _relativeTo, _vehicle );
		return maxDist < minDist ? maxDist : -minDist;
	}
	
	/// <summary>
	/// Fills m_pathPoints with edge samples along the track, from a little behind the vehicle out
	/// to the look-ahead distance, after resetting the count.
	/// </summary>
	private void ProjectVehiclePath( Vehicle _vehicle, float _lookBehindDist, float _lookAheadDist, float _step )
	{
		TrackSpline spline = _vehicle.CurrentTrackSpline;
		TrackHub hub = _vehicle.CurrentTrackHub;
		
		// The step becomes a whole number of at least 1: 10.7 gives 10 and 0.3 gives 1.
		_step = Mathf.Max( 1.0f, Mathf.Floor( _step ) );
		m_numPathPoints = 0;
		
		if( spline != null )
		{
			float distAlongSpline = spline.ReParamTtoS( _vehicle.CurrentT );
			// Look-behind stops at the spline start. The look-ahead is extended by whatever was
			// taken behind, so the reach ahead of the vehicle is unchanged.
			float splineBackDist = Mathf.Min( _lookBehindDist, distAlongSpline );
			float splineLookAheadDist = _lookAheadDist + splineBackDist;
			
			// With look-behind the first sample sits exactly at the start; otherwise it is snapped
			// to the step grid.
			HandleSpline( spline, (_lookBehindDist > 0.0f), distAlongSpline - splineBackDist, _step, -splineBackDist, splineLookAheadDist );
		}
		
		if( hub != null )
		{
			// In a hub, the parameter is treated as the distance travelled into it.
			float backHubDist = _vehicle.CurrentT;
			float size = Mathf.Min( _lookBehindDist, backHubDist );
			float lookAheadDist = _lookAheadDist + size;
			
			HandleHub( hub, backHubDist - size, _step, -size, lookAheadDist );
		}
	}
	
	/// <summary>
	/// Walks a spline in steps, adding two edge points per sample. currDistance tracks distance
	/// from the vehicle for the inner test.
	/// </summary>
	private void HandleSpline( TrackSpline _spline, bool noQuantise, float splineDistance, float increment, float currDistance, float remainingDistance )
	{
		for(;;)
		{
			// Skip if spline off the end
			if( splineDistance > _spline.Length )
			{
				// The overshoot carries on into the tail hub, or restarts at the beginning of this
				// spline when there is no tail hub.
				float hubDistance = splineDistance - _spline.Length;
				if( _spline.HubAtTail != null )
				{
					HandleHub( _spline.HubAtTail, hubDistance, increment, currDistance, remainingDistance );
				}
				else
				{
					HandleSpline( _spline, noQuantise, hubDistance, increment, currDistance, remainingDistance );
				}
				return;
			}
			
			// Snaps the sample down to a multiple of the step and adds the amount snapped back to
			// the remaining distance, so the end point does not move. A step of 10, distance 37
			// and remaining 50 become 30 and 57.
			if( remainingDistance > increment && !noQuantise )
			{
				float quantised = Mathf.Floor( splineDistance / increment ) * increment;
				remainingDistance += splineDistance - quantised;
				splineDistance = quantised;
			}
			noQuantise = false;
			
			float t = _spline.ReParamStoT( splineDistance );

			Vector3 local;
			Vector3 tangent, normal;
			float halfWidth;
			_spline.InfoAtT( t, out local, out tangent, out normal, out halfWidth );

			// Offset to each edge along the normal, widened by m_pathExtraWidth.
			Vector3 edgeProject = normal * (halfWidth + m_pathExtraWidth);
			
			AddPathPoint( local + edgeProject, currDistance );
			AddPathPoint( local - edgeProject, currDistance ); // Having two smaller "looser" boxes leaves gaps in the middle
			
			// Stops after a sample taken with nothing left; since the last step is shortened to
			// what remains, the final sample lands exactly at the end.
			if( remainingDistance <= 0.0f )
			{
				return;
			}

			increment = Mathf.Min( increment, remainingDistance );

			splineDistance += increment;
			currDistance += increment;
			remainingDistance -= increment;
		}
	}
	
	/// <summary>
	/// Steps through a hub as a square of side twice its radius. Once the distance passes the
	/// diameter, the walk fans out into every outgoing spline, each with the full remaining
	/// distance.
	/// </summary>
	private void HandleHub( TrackHub _hub, float _hubDistance, float _increment, float _currDistance, float _remainingDistance )
	{
		float hubSize = 2.0f * _hub.Radius;
		if( _hubDistance < hubSize )
		{
			Vector3 local = _hub.transform.position;
			
			// Two opposite corners of an axis-aligned world square around the hub centre.
			Vector3 edge = new Vector3( _hub.Radius, 0.0f, _hub.Radius );
			
			AddPathPoint( local + edge, _currDistance );
			AddPathPoint( local - edge, _currDistance );
			
			if( _remainingDistance > 0.0f )
			{
				float increment = Mathf.Min( _increment, _remainingDistance );
				HandleHub( _hub, _hubDistance + increment, increment, _currDistance + increment, _remainingDistance - increment );
			}
		}
		else
		{
			float splineDist = _hubDistance - hubSize;
			for( int sector = 0; sector < _hub.NumSectors; ++sector )
			{
				if( _hub.IsSectorOutgoing( sector ) )
				{
					HandleSpline( _hub.SplineAtSector( sector ), false, splineDist, _increment, _currDistance, _remainingDistance );
				}
			}
		}
	}
	
	/// <summary>
	/// Appends a point relative to the camera position, doubling the array when it is full.
	/// </summary>
	private void AddPathPoint( Vector3 _point, float _dist )
	{
		if( m_numPathPoints >= m_pathPoints.Length )
		{
			PathPoint[] newPathPoints = new PathPoint[m_pathPoints.Length * 2];
			m_pathPoints.CopyTo( newPathPoints, 0 );
			m_pathPoints = newPathPoints;
		}
		
		m_pathPoints[m_numPathPoints].position = _point - m_position;
		// Inner points lie within m_innerDist along the path; ConstrainByVehiclePath holds them
		// strictly inside the view.
		m_pathPoints[m_numPathPoints].inner = _dist < m_innerDist;
		m_numPathPoints++;
	}
	
	/// <summary>
	/// Appends a vehicle and switches to the multi-vehicle playable area once a second one is
	/// added. The next FixedUpdate sees the count change and rebuilds the cached state.
	/// </summary>
	public void TrackObject( Vehicle _vehicle, bool _isPlayable )
	{
		int index = m_numVehicles;
		m_vehicles[index].m_vehicle = _vehicle;
		m_vehicles[index].m_isPlayable = _isPlayable;
		
		++m_numVehicles;
		if( _isPlayable )
		{
			++m_numPlayableVehicles;
		}
		
		int index2 = m_numVehicles == 1 ? 0 : 1;
		m_playableArea = m_playableAreas[index2];
		m_boundingCorners = m_boundingCorners2[index2];
	}
	
	/// <summary>
	/// Removes a vehicle by swapping the last entry into the freed slot, so order is not kept and
	/// m_vehicles[0] can change. A vehicle that is not tracked is ignored. At one or zero vehicles
	/// the camera drops back to the single-vehicle area.
	/// </summary>
	public void UntrackObject( Vehicle _vehicle )
	{
		VehicleInfoFind find = new VehicleInfoFind( _vehicle );
		int index0 = System.Array.FindIndex( m_vehicles, find.Predicate );
		
		if( index0 >= 0 )
		{
			if( m_vehicles[index0].m_isPlayable )
			{
				--m_numPlayableVehicles;
			}
			
			int lastIndex = --m_numVehicles;
			m_vehicles[index0] = m_vehicles[lastIndex];
			m_vehicles[lastIndex] = default(VehicleInfo);
			
			int index2 = m_numVehicles <= 1 ? 0 : 1;
			m_playableArea = m_playableAreas[index2];
			m_boundingCorners = m_boundingCorners2[index2];
		}
	}
	
	public TouchInputManager TouchInputManager
	{
		get
		{
			return m_touchInputManager;
		}
		
		// Reserves side room for on-screen buttons when more than one human plays; a side gets a
		// border if any player's corner is on it. The border is the button size times 2/aspect, so
		// a size of 0.1 at aspect 1.5 gives 0.133. Zeroing m_cachedFov makes FixedUpdate rebuild
		// the cached state.
		set
		{
			m_touchInputManager = value;
			
			m_minLeftBorder = 0.0f;
			m_minRightBorder = 0.0f;
			m_cachedFov = 0.0f;
			
			int numHumans = m_touchInputManager.NumHumans;
			if( numHumans > 1 )
			{
				TouchInputManager.CornerMask cornerMask = TouchInputManager.CornerMask.None;
				for( int player = 0; player != numHumans; ++player )
				{
					cornerMask |= m_touchInputManager.GetCornerMask( player );
				}
				
				if( (cornerMask & (TouchInputManager.CornerMask.TopLeft | TouchInputManager.CornerMask.BottomLeft)) != 0 )
				{
					m_minLeftBorder = 1.0f;
				}
				
				if( (cornerMask & (TouchInputManager.CornerMask.TopRight | TouchInputManager.CornerMask.BottomRight)) != 0 )
				{
					m_minRightBorder = 1.0f;
				}
			}
			
			float buttonVmin = m_touchInputManager.m_visibleButtonSize * (2.0f / m_camera.aspect);
			m_minLeftBorder *= buttonVmin;
			m_minRightBorder *= buttonVmin;
		}
	}
};
