/*
 * Collects per-race driving statistics for one physics vehicle, from its movement, lap, boost,
 * grapple and oil-slick events and from its own collisions. Each statistic is kept twice: a total
 * for finished laps and a running value for the current lap. OnNewLap folds the lap value into the
 * total and resets it, and the public totals combine the two, so they stay correct mid-lap.
 * Grapple points are tracked as a 32-bit mask rather than a count, so using the same point twice
 * counts once.
 */
using UnityEngine;

[RequireComponent(typeof(Vehicle))]
public class VehicleStats : MonoBehaviour
{
    private PhysicsVehicle m_vehicle;

    private int m_trackLayer;

    private int m_numOtherCollisions;
    private int m_numOtherCollisionsThisLap;

    private int m_numVehicleCollisions;
    private int m_numVehicleCollisionsThisLap;

    private int m_numBoostsHit;
    private int m_numBoostsHitThisLap;

    private int m_numGrapplesFired;
    private int m_numGrapplesFiredThisLap;

    /// <summary>
    /// Bit masks of grapple points used, one bit per global index modulo 32.
    /// </summary>
    private int m_grapplePointsUsed;
    private int m_grapplePointsUsedThisLap;

    private int m_numOilSlicksHit;
    private int m_numOilSlicksHitThisLap;

    private float m_distanceTravelled;
    private float m_distanceTravelledThisLap;

    private float m_distanceTravelledInRumbleArea;
    private float m_distanceTravelledInRumbleAreaThisLap;

    private float m_maxSpeed;
    private float m_maxSpeedThisLap;

    public int NumOtherCollisions 
    { 
		get 
		{ 
			return m_numOtherCollisions + m_numOtherCollisionsThisLap; 
		} 
	}

	public int NumOtherCollisionsThisLap 
	{ 
		get 
		{ 
			return m_numOtherCollisionsThisLap; 
		} 
	}

    public int NumVehicleCollisions 
	{ 
		get 
		{ 
			return m_numVehicleCollisions + m_numVehicleCollisionsThisLap; 
		} 
	}

	public int NumVehicleCollisionsThisLap 
	{ 
		get 
		{ 
			return m_numVehicleCollisionsThisLap; 
		} 
	}

	public int NumBoostsHit 
	{ 
		get 
		{ 
			return m_numBoostsHit + m_numBoostsHitThisLap; 
		} 
	}

	public int NumBoostsHitThisLap 
	{ 
		get 
		{ 
			return m_numBoostsHitThisLap; 
		} 
	}

	public int NumGrapplesFired 
	{ 
		get 
		{ 
			return m_numGrapplesFired + m_numGrapplesFiredThisLap; 
		} 
	}

	public int NumGrapplesFiredThisLap 
	{ 
		get 
		{ 
			return m_numGrapplesFiredThisLap; 
		} 
	}

    public int GrapplePointsUsedMask
    {
        get
        {
            // Combined with OR rather than addition, so a point used both in earlier laps and in
            // this lap is a single bit.
            return m_grapplePointsUsed | m_grapplePointsUsedThisLap;
        }
    }

    public int GrapplePointsUsedMaskThisLap
    {
        get
        {
            return m_grapplePointsUsedThisLap;
        }
    }

    public int NumGrapplePointsUsed
    {
        get
        {
            return BitCount(GrapplePointsUsedMask);
        }
    }

    public int NumGrapplePointsUsedThisLap
    {
        get
        {
            return BitCount(GrapplePointsUsedMaskThisLap);
        }
    }

	public int NumOilSlicksHit 
	{ 
		get 
		{ 
			return m_numOilSlicksHit + m_numOilSlicksHitThisLap; 
		} 
	}

	public int NumOilSlicksHitThisLap 
	{ 
		get 
		{ 
			return m_numOilSlicksHitThisLap; 
		} 
	}

	public float DistanceTravelled 
	{ 
		get 
		{ 
			return m_distanceTravelled + m_distanceTravelledThisLap; 
		} 
	}

	public float DistanceTravelledThisLap 
	{ 
		get 
		{ 
			return m_distanceTravelledThisLap; 
		} 
	}

	public float DistanceTravelledInRumbleArea 
	{ 
		get 
		{ 
			return m_distanceTravelledInRumbleArea + m_distanceTravelledInRumbleAreaThisLap; 
		} 
	}

	public float DistanceTravelledInRumbleAreaThisLap 
	{ 
		get 
		{ 
			return m_distanceTravelledInRumbleAreaThisLap; 
		} 
	}

	public float MaxSpeed 
	{ 
		get 
		{ 
			return Mathf.Max(m_maxSpeed, m_maxSpeedThisLap); 
		} 
	}
	
	public float MaxSpeedThisLap 
	{ 
		get 
		{ 
			return m_maxSpeedThisLap; 
		} 
	}

	private static int BitCount (int n) 
    {
		int count = 0;
		// Counts set bits by clearing the lowest one on each pass: 0b1011 becomes 0b1010, then
		// 0b1000, then 0, giving 3. A mask with bit 31 set is negative but still reaches 0 after
		// at most 32 passes.
		while (n != 0) 
        {
			count++;
			n &= (n - 1) ;
		}

		return count;
	}


	// Use this for initialization
	void Awake ()
	{
		m_vehicle = gameObject.GetComponent<PhysicsVehicle>();
		// Needs a PhysicsVehicle on the same object; OnDestroy removes the same five handlers.
		m_vehicle.OnMovementEvent += OnMovement;
		m_vehicle.OnNewLapEvent += OnNewLap;
		m_vehicle.OnBoostEvent += OnBoost;
		m_vehicle.OnGrappleEvent += OnGrapple;
		m_vehicle.OnOilSlickEvent += OnOilSlick;
		// NameToLayer returns -1 when no layer has that name; no object is on layer -1, so every
		// non-vehicle hit would then count as other.
		m_trackLayer = LayerMask.NameToLayer( "Track" );
	}

	private void OnDestroy()
	{
		var vehicle = gameObject.GetComponent<PhysicsVehicle>();

		// Unity's overloaded boolean test also skips a vehicle that is already destroyed.
		if (vehicle)
		{
			vehicle.OnMovementEvent -= OnMovement;
			vehicle.OnNewLapEvent -= OnNewLap;
			vehicle.OnBoostEvent -= OnBoost;
			vehicle.OnGrappleEvent -= OnGrapple;
			vehicle.OnOilSlickEvent -= OnOilSlick;
		}
	}
	
	private void OnMovement( Vector3 _oldPos, Vector3 _newPos, float _time )
	{
		var delta = _newPos - _oldPos;
		// speed here is the distance moved since the last event; dividing by _time gives a rate,
		// so 0.5 units over 0.02 seconds records 25.
		var speed = delta.magnitude;
		m_distanceTravelledThisLap += speed;

		if (m_vehicle.InRumbleArea)
		{
			m_distanceTravelledInRumbleAreaThisLap += speed;
		}

		m_maxSpeedThisLap = Mathf.Max( m_maxSpeedThisLap, speed / _time );
	}

	void OnGrapple(GrapplePoint _grapplePoint)
	{
		// Index 33 sets 1 << 1, the same bit as index 1, so those two points count as one.
		m_numGrapplesFiredThisLap++;

        // Wrap the global index so that indices of 32 and above stay within the mask.
		m_grapplePointsUsedThisLap |= 1 << (_grapplePoint.GlobalIndex % 32);
	}
	
	void OnBoost()
	{
		m_numBoostsHitThisLap++;
	}
	
	void OnCollisionEnter ( Collision _collision )
	{
		GameObject go = _collision.gameObject;
		// Other vehicles get their own count; objects on the Track layer are not counted at all,
		// and everything else counts as an other collision.
		if (go.GetComponent<Vehicle>() != null )
		{
			m_numVehicleCollisionsThisLap++;
		}
		else if (go.layer != m_trackLayer )
		{
			m_numOtherCollisionsThisLap++;
		}
	}

	private void OnNewLap()
	{
		m_numOtherCollisions += m_numOtherCollisionsThisLap;
		m_numOtherCollisionsThisLap = 0;
		
		m_numVehicleCollisions += m_numVehicleCollisionsThisLap;
		m_numVehicleCollisionsThisLap = 0;

		m_numBoostsHit += m_numBoostsHitThisLap;
		m_numBoostsHitThisLap = 0;

		m_numGrapplesFired += m_numGrapplesFiredThisLap;
		m_numGrapplesFiredThisLap = 0;

		m_grapplePointsUsed |= m_grapplePointsUsedThisLap;
		m_grapplePointsUsedThisLap = 0;

		m_numOilSlicksHit += m_numOilSlicksHitThisLap;
		m_numOilSlicksHitThisLap = 0;

		m_distanceTravelled += m_distanceTravelledThisLap;
		m_distanceTravelledThisLap = 0.0f;

		m_distanceTravelledInRumbleArea += m_distanceTravelledInRumbleAreaThisLap;
		m_distanceTravelledInRumbleAreaThisLap = 0.0f;

		// Max speed is folded by taking the larger value, every other statistic by adding or
		// ORing, and each lap value is reset for the next lap.
		m_maxSpeed = Mathf.Max(m_maxSpeed, m_maxSpeedThisLap);
		m_maxSpeedThisLap = 0.0f;
	}

	void OnOilSlick( OilSlick _oilSlick )
	{
		m_numOilSlicksHitThisLap++;
	}
}
