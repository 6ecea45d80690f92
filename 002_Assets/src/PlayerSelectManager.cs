/*
 * Drives a player-select screen where cars circle a centre grapple point and each of four corner
 * touch regions claims one. Start finds the five grapple points, places the cars evenly around the
 * centre and builds one touch region per screen corner. Update toggles a player on or off on
 * touch. FixedUpdate first steers every car and then updates every player. Cars move between the
 * centre circle and a corner circle by releasing the grapple, flying straight, and re-grappling
 * once the target point falls behind them.
 */
using UnityEngine;

/// <summary>
/// Manages the player select screen.
/// </summary>
[AddComponentMenu("GUI/Player Select Manager")]
public class PlayerSelectManager : MonoBehaviour
{
	public int m_maxPlayers = 4;
	public float m_circleRadius = 9f;
	public float m_extraRadius = 3f;
	public float m_grappleWindRate = 1f;
	public float m_targetInnerFactor = 0.5f;
	public float m_targetOuterFactor = 2f;

	/// <summary>
	/// Each value's ordinal indexes m_grapplePoints, c_grapplePointNames and m_validTargets; the
	/// four corners also serve as player indices.
	/// </summary>
	public enum Point
	{
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight,
		Centre
	}
	private float m_posAngle0;
	private float m_posAngle1;
	private float m_posAngle2;
	private float m_posAngle3;

	private class VehicleInfo
	{
		public PhysicsVehicle	m_component;
		public Point			m_currentPoint;
		public Point			m_targetPoint;
		public float m_circleRadius;
		public float m_angle;
		/// <summary>
		/// Indexed by Point and rebuilt every physics step; an entry is true when the car could
		/// leave its current circle for that point now.
		/// </summary>
		public bool[]			m_validTargets = new bool[5];
	};

	private class PlayerInfo
	{
		public bool				m_enabled;
		public TouchRegion		m_touchRegion;
		/// <summary>
		/// A value of -1 means the player holds no car.
		/// </summary>
		public int				m_vehicleIndex = -1;
	};

	private static string[] c_grapplePointNames = new string[]{"GrapplePoint_BL", "GrapplePoint_BR", "GrapplePoint_TL", "GrapplePoint_TR", "GrapplePoint_Centre"};
	
	/// <summary>
	/// Reference angle per corner player, used to rank candidate cars in the player step.
	/// </summary>
	private static float[]	c_baseAngles = new float[]{45f,135f,315f,225f};

	private GrapplePoint[]			m_grapplePoints = new GrapplePoint[5];

	private VehicleInfo[]	m_vehicles;
	
	private PlayerInfo[]	m_players = new PlayerInfo[4];

	void Start()
	{
		// Find the grapple points
		for ( int i = 0 ; i != 5 ; ++i )
		{
			// The order of names must match Point so that index 4 is the centre.
			m_grapplePoints[i] = GameObject.Find( c_grapplePointNames[i] ).GetComponent<GrapplePoint>();
		}
		GrapplePoint centreGrapplePoint = m_grapplePoints[4];

		// Create the vehicles
		m_vehicles = new VehicleInfo[m_maxPlayers];
		// With 4 players the spacing is 90, so car i starts at i*90 degrees, m_circleRadius from
		// the centre.
		float angleSpacing = 360.0f / (float)m_maxPlayers;
		for ( int i = 0 ; i != m_maxPlayers ; ++i )
		{
			// Create
			Quaternion rot = Quaternion.Euler( 0f, i * angleSpacing, 0f );
			Vector3 position = rot * Vector3.right * m_circleRadius + centreGrapplePoint.Position;
			
			PhysicsVehicle pv = VehicleFactory.Create( "PlayerSelect", i, i, position, rot ) as PhysicsVehicle;
			m_vehicles[i] = new VehicleInfo();
			m_vehicles[i].m_component = pv;
			m_vehicles[i].m_currentPoint = Point.Centre;
			m_vehicles[i].m_targetPoint = Point.Centre;
			
			// Set centre grapple point
			pv.GrapplePointOverride = centreGrapplePoint;
			pv.GrappleDistOverride = m_circleRadius;
			
			// Flick the motor on
			pv.ButtonDown();
		}
		
		// Create player info
		for ( int i = 0 ; i != 4 ; ++i )
		{
			// Each region is a 0.4 square in one corner, for example BottomRight at x 0.6, y 0.
			float sz = 0.4f;
			float x = 0f, y = 0f;
			switch ( (Point)i )
			{
			case Point.BottomLeft:		x = 0f;		y = 0f;		break;
			case Point.BottomRight:		x = 1-sz;	y = 0f;		break;
			case Point.TopLeft:			x = 0f;		y = 1-sz;	break;
			case Point.TopRight:		x = 1-sz;	y = 1-sz;	break;
			}
			
			m_players[i] = new PlayerInfo();
			m_players[i].m_touchRegion = new TouchRegion( new Rect(x,y,sz,sz) );
		}
	}

	void Update()
	{
		for ( int i = 0 ; i != m_players.Length ; ++i )
		{
			PlayerInfo player = m_players[i];
			if ( player.m_touchRegion.GetTouchDown() )
			{
				player.m_enabled = !player.m_enabled;

				// Select animation (Kind of hacky and wrong place I know...)
				if ( player.m_enabled )
				{
					m_grapplePoints[i].transform.localScale = Vector3.one * 4f;
				}
				else
				{
					m_grapplePoints[i].transform.localScale = Vector3.one * 2f;
				}
			}
		}
	}

	void FixedUpdate()
	{
		// Update the vehicles
		for ( int i = 0 ; i != m_vehicles.Length ; ++i )
		{
			FixedUpdate( m_vehicles[i] );
		}
		
		// Update the players
		for ( int i = 0 ; i != m_players.Length ; ++i )
		{
			FixedUpdate( i, m_players[i] );
		}
	}

	/// <summary>
	/// Assigns a free centre-circling car to a newly enabled player, or sends a disabled player's
	/// car back to the centre once it has reached its corner.
	/// </summary>
	void FixedUpdate( int p, PlayerInfo player )
	{
		// If we're waiting on turn on
		if ( player.m_vehicleIndex == -1 && player.m_enabled )
		{
			// Look for a default vehicle
			int bestIndex = -1;
			float bestAngle = -1f;
			for ( int i = 0 ; i != m_vehicles.Length ; ++i )
			{
				if ( m_vehicles[i].m_targetPoint == Point.Centre
				  && m_vehicles[i].m_currentPoint == Point.Centre
				  && m_vehicles[i].m_validTargets[p] )
				{
					// The candidate with the largest wrapped angle past the corner's base angle
					// wins; for base 45, angles 50 and 40 give 5 and 355, so the car at 40 is
					// chosen.
					float angle = Mod360( m_vehicles[i].m_angle - c_baseAngles[p] );
					if ( angle > bestAngle )
					{
						bestAngle = angle;
						bestIndex = i;
					}
				}
			}
			if ( bestIndex != -1 )
			{
				player.m_vehicleIndex = bestIndex;
				m_vehicles[bestIndex].m_targetPoint = (Point)p;

				// Selection animation (Hacky, again wrong place)
				m_grapplePoints[p].transform.localScale = Vector3.one * 3f;
			}
		}
		// If we're waiting to turn off
		else if ( player.m_vehicleIndex != -1 && !player.m_enabled )
		{
			VehicleInfo vehicle = m_vehicles[player.m_vehicleIndex];
			if ( vehicle.m_currentPoint == vehicle.m_targetPoint && vehicle.m_targetPoint != Point.Centre )
			{
				vehicle.m_targetPoint = Point.Centre;
				player.m_vehicleIndex = -1;
			}
		}
	}

	/// <summary>
	/// Handles the grapple release and re-attach when a car changes circle, sets its circle radius
	/// and angle, rebuilds its valid targets and winds the grapple length.
	/// </summary>
	void FixedUpdate( VehicleInfo vehicle )
	{
		PhysicsVehicle pv = vehicle.m_component;
		Vector2 xzPos = XZPos(pv.Position);
		Vector2 xzRight = XZDir(pv.Right);
		Vector2 xzForward = XZDir(pv.Forward);
		Point current = vehicle.m_currentPoint;
		Point target = vehicle.m_targetPoint;

		// Prepare to exit the circular motion
		if ( current != target )
		{
			// Releases only while the target is reachable, so the car flies off in the right
			// direction.
			if ( pv.IsPressing )
			{
				if ( vehicle.m_validTargets[(int)target] )
				{
					pv.GrapplePointOverride = null;
					pv.ButtonUp();
				}
			}
			else
			{
				// Mid air invisible collision detection
				GrapplePoint waypoint = m_grapplePoints[(int)target];
				Vector2 deltaPos = XZPos(waypoint.Position) - xzPos;
				float forwardDist = Vector3.Dot(xzForward,deltaPos);
				// A negative dot means the target is now behind the car, so it grapples it and
				// counts as arrived.
				if ( forwardDist < 0f )
				{
					pv.GrapplePointOverride = waypoint;
					pv.ButtonDown();
					vehicle.m_currentPoint = target;
				}
			}
		}

		// Calculate the radius the vehicle should circle at
		vehicle.m_circleRadius = m_circleRadius;
		if ( current == Point.Centre && target == Point.Centre )
		{
			// Avoidance is determined by which direction car closer to us is going (-ve becomes +ve)
			float minPos = 360f;
			float minNeg = 360f;
			for ( int i = 0 ; i != m_vehicles.Length ; ++i )
			{
				VehicleInfo otherVehicle = m_vehicles[i];
				if ( otherVehicle != vehicle
				  && otherVehicle.m_currentPoint == Point.Centre
				  && otherVehicle.m_targetPoint == Point.Centre )
				{
					float posAngle = Mod360( vehicle.m_angle - otherVehicle.m_angle );
					float negAngle = Mod360( otherVehicle.m_angle - vehicle.m_angle );
					minPos = Mathf.Min( minPos, posAngle );
					minNeg = Mathf.Min( minNeg, negAngle );

				}
			}
			// Cars drift inward or outward depending on which neighbour is nearer; minPos 30 and
			// minNeg 50 give -2, clamped to -1, so radius 9 becomes 6. With no other circling car
			// both stay 360 and the radius is unchanged.
			float dir = Mathf.Clamp( ( minPos - minNeg ) / 10f, -1f, 1f );
			vehicle.m_circleRadius += m_extraRadius * dir;
		}

		// Calculate the circle vehicle is currently using
		GrapplePoint currentGrapplePoint = m_grapplePoints[(int)current];
		Vector2 deltaCurrent = XZPos(currentGrapplePoint.Position) - xzPos;
		// Corner circles are driven the other way round, hence the sign flip below and the flipped
		// right vector when picking targets.
		float angleCurrent = Mathf.Atan2( deltaCurrent.x, -deltaCurrent.y ) * Mathf.Rad2Deg;
		if ( current != Point.Centre )
		{
			angleCurrent = -angleCurrent;
		}
		vehicle.m_angle = Mod360(angleCurrent);

		// Calculate the valid targets for this point
		for ( Point point = Point.BottomLeft ; point <= Point.Centre ; ++point )
		{
			vehicle.m_validTargets[(int)point] = false;
			// Only centre-to-corner or corner-to-centre moves can be valid.
			if ( current == Point.Centre && point != Point.Centre || current != Point.Centre && point == Point.Centre )
			{
				// Make sure it's in front of us...
				GrapplePoint waypoint = m_grapplePoints[(int)point];
				Vector2 deltaWaypoint = XZPos(waypoint.Position) - xzPos;
				Vector2 right = current == Point.Centre ? xzRight : -xzRight;
				if ( Vector2.Dot( deltaWaypoint, xzForward ) > 0f )
				{
					float dotRight = Vector3.Dot( deltaWaypoint, right );
					// With the defaults the target must sit between 4.5 and 18 units to the car's
					// side.
					if ( dotRight >= m_circleRadius * m_targetInnerFactor
						&& dotRight <= m_circleRadius * m_targetOuterFactor )
					{
						vehicle.m_validTargets[(int)point] = true;
					}
				}
			}
		}

		// Move the out/inner ring smoothly
		float curValue = pv.GrappleDistOverride;
		float dist = vehicle.m_circleRadius - curValue;
		// The step is capped at m_grappleWindRate per second; from 9 toward 6 at rate 1 and a 0.02
		// step, the length becomes 8.98.
		float delta = Mathf.Min( Mathf.Abs(dist), m_grappleWindRate * Time.deltaTime );
		curValue += Mathf.Sign(dist) * delta;
		pv.GrappleDistOverride = curValue;
	}

	private static Vector2 XZDir( Vector3 vec )
	{
		return new Vector2( vec.x, vec.z ).normalized;
	}

	private static Vector2 XZPos( Vector3 vec )
	{
		return new Vector2( vec.x, vec.z );
	}

	/// <summary>
	/// Wraps into the range 0 to 360 inclusive; 360 itself is kept.
	/// </summary>
	private static float Mod360( float angle )
	{
		while ( angle > 360f ) angle -= 360f;
		while ( angle < 0f ) angle += 360f;
		return angle;
	}
}
