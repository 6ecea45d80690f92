using UnityEngine;

[ AddComponentMenu("Vehicle/Harpoon Upgrade") ]
public class HarpoonUpgrade : MonoBehaviour, Vehicle.IUpgrade
{
	public			float			m_radius				= 7.5f;
	public			float			m_refPointDistance		= 5.0f;
	public			float			m_rotateDistance		= 7.0f;
	public			float			m_chargeRate			= 0.25f;
	public			float			m_maxHarpoonDuration	= 1.0f;
	public			float			m_harpoonAcceleration	= 20.0f;
	
	RaceManager						m_raceManager;
	
	PhysicsVehicle					m_physicsVehicle;
	PhysicsVehicle					m_otherPhysicsVehicle;
	float							m_duration;
	float							m_charge				= 1.0f;
	
	LineMesh						m_lineMesh;
	GameObject						m_lineMeshGO;

	
	void Awake()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
	}
	
	void OnDestroy()
	{
		// clear the lightsaber mesh manually
		if (m_lineMesh != null)
			m_lineMesh.Destroy();
	}
	
	public void Initialise(PhysicsVehicle _physicsVehicle)
	{
		m_physicsVehicle = _physicsVehicle;
		
		// createStatic beam
		if (m_physicsVehicle.Visuals != null)
		{
			m_lineMesh = LineMesh.Create(m_physicsVehicle.Position, m_physicsVehicle.Visuals.m_grappleUVRect, Color.white, 2);
		
			// sort out the visual mesh
			m_lineMesh.renderer.sharedMaterial = (Material)Resources.Load("Materials/TrailGrapple");
			m_lineMeshGO = m_lineMesh.gameObject;
		}	
	}
	
	void LateUpdate()
	{
		// stretch the beam
		if (m_otherPhysicsVehicle != null && m_lineMesh != null)
		{		
			m_lineMesh.SetLine(m_otherPhysicsVehicle.Visuals.Position, m_physicsVehicle.Visuals.Position, 0.15f,
						(Color32)m_physicsVehicle.Visuals.CoarseLighting);
		}
	}
	
	/// <summary>
	/// Charge keeps refilling while a tether is active. At the default rate a new harpoon is ready
	/// 4 s after firing.
	/// </summary>
	void FixedUpdate()
	{
		float dt = Time.deltaTime;
		
		m_charge += dt * m_chargeRate;
				
		if (m_charge >= 1.0f)
		{
			m_charge = 1.0f;
		}
				
		if (m_otherPhysicsVehicle != null)
		{
			// A tether lasts at most m_maxHarpoonDuration seconds (1 s by default), then releases.
			if (m_duration < m_maxHarpoonDuration)
			{
				m_duration += dt;
				
				// we have a target, but it has to be in-front still to stick harpoon to it
				Vector3 vec = m_otherPhysicsVehicle.Position - m_physicsVehicle.Position;
				
				// Signed distance along the track tangent, not straight-line distance. Negative
				// means the target has fallen behind along the track.
				float dist = Vector3.Dot(m_physicsVehicle.TrackTangent, vec);
				
				if (dist < 0.0f)
				{
					// target behind, we are done
					if (m_lineMesh != null)
					{
						// m_lineMeshGO is only set when the mesh was created, so it is guarded by
						// the m_lineMesh check.
						m_lineMeshGO.active = false;
					}
						
					m_otherPhysicsVehicle = null;
					m_duration = 0;
					
				} else
				{								
					// calc the direction vector the vehicle must apply
					Vector3 dir;
				// Beyond m_rotateDistance (7 by default) pull straight at the target; closer than
				// that, pull sideways.
				if (dist > m_rotateDistance)
				{
					// we are in a straight line
					// don't need to worry about spline-relative stuff, so much.
					dir = vec.normalized;
				} else
				{
						// we are at parity (so dot != 1.0f), so work out direction relative to spline		
						// determine left-right side
						dir = Vector3.Cross(vec, m_physicsVehicle.Up).normalized;
						
						// The cross product gives a sideways axis. Its sign is flipped by which
						// side of the track normal the target is on.
						if (Vector3.Dot(m_physicsVehicle.TrackNormal, vec) < 0.0f)
						{
							dir = -dir;
						}
					}
					
					// work out direction to use 'cross'
					m_physicsVehicle.RigidBody.AddForce(dir * m_harpoonAcceleration, ForceMode.Acceleration);
					// Equal and opposite pulls. ForceMode.Acceleration ignores mass, so both cars
					// change speed by the same amount.
					m_otherPhysicsVehicle.RigidBody.AddForce(dir * -m_harpoonAcceleration, ForceMode.Acceleration);
				}
			} else
			{
				// timed out.
				if (m_lineMesh != null)
				{
					m_lineMeshGO.active = false;
				}
					
				m_otherPhysicsVehicle = null;
				m_duration = 0;
			}
		}
	}
	
	public bool Expended
	{
		get
		{
			return false;	// harpoon never expends (although you need to wait for charge to reach 1)
		}
	}
	
	public bool CanBeActivated
	{
		get
		{
			return m_charge >= 1.0f && !m_physicsVehicle.HandbrakeOn;
		}
	}
	
	public float Charge
	{
		get
		{
			return m_charge;
		}
	}
	
	// pick nearest vehicle in-front and within distance
	// best we have a reference point for picking best target
	public void Activate()
	{
		if (m_raceManager == null)
		{
			return;
		}
		
		// Candidates are ranked by distance to a point 5 units ahead along the track, and must lie
		// within m_radius (7.5) of it.
		Vector3 refPoint = m_physicsVehicle.Position + m_physicsVehicle.TrackTangent * m_refPointDistance;
		
		PhysicsVehicle bestTarget = null;
		float bestDist = m_radius;
		
		for (int i=0; i<m_raceManager.NumRacers; i++)
		{
			Vehicle veh = m_raceManager.GetVehicle(i);
			if (veh == null)
				continue;
			
			// check we are a physics vehicle
			PhysicsVehicle physVeh = veh.GetComponent<PhysicsVehicle>();
			if (physVeh == null || physVeh == m_physicsVehicle)
				continue;
			
			// target has to be in-front
			if (Vector3.Dot(m_physicsVehicle.Forward, physVeh.Position - m_physicsVehicle.Position) < 0.0f)
				continue;

			// check distance and save best
			float testDist = (physVeh.Position - refPoint).magnitude;
			
			if (testDist < bestDist)
			{
				bestDist = testDist;
				bestTarget = physVeh;
			}
		}
		
		// if we determined a nice target, start tether
		if (bestTarget != null)
		{
			m_otherPhysicsVehicle = bestTarget;
			m_duration = 0;
			// Charge is spent only when a target was found; a miss leaves the harpoon ready.
			m_charge = 0;
			
			if (m_lineMesh != null)
			{
				m_lineMeshGO.active = true;
			}
		}
	}
}
