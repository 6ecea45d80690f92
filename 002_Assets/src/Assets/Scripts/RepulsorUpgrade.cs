/*
 * Pushes other physics vehicles sideways, away from the vehicle that owns this upgrade, while
 * their rigidbodies overlap its trigger collider. In passive mode the collider and any child
 * particle system stay on from Awake. In manual mode they start off: Activate switches them on,
 * and Update counts down m_activatedDuration, switches them off again and refills m_charge. The
 * owner is set through Initialise; it is never pushed itself, and its position and facing set the
 * push direction.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
[AddComponentMenu("Vehicle/Repulsor Upgrade")]
public class RepulsorUpgrade : MonoBehaviour, Vehicle.IUpgrade
{
	#region Variables

	/// <summary>
	/// Starts full, so a manual repulsor can fire at once. Activate empties it and Update refills
	/// it at m_chargeRate per second, capped at 1, which takes 10 seconds at the default rate of
	/// 0.1.
	/// </summary>
	private float m_charge = 1.0f;

	private Collider m_collider;
	private PhysicsVehicle m_physicsVehicle;
	private ParticleSystem m_particleSystem;

	/// <summary>
	/// Seconds left in the current manual activation; zero means inactive.
	/// </summary>
	private float m_activatedTime = 0.0f;
	public float m_force = 100.0f;

	public bool m_manualActivation;

	public float m_chargeRate = 0.1f;
	public float m_activatedDuration = 3.0f;

	#endregion

	//--------------------------------------------------------------------------------------------
	private void Awake()
	{
		m_collider = GetComponent<Collider>();
		// The trigger collider is the on/off switch for the effect, so it starts enabled only for
		// passive repulsors.
		m_collider.enabled = !m_manualActivation;

		m_particleSystem = GetComponentInChildren<ParticleSystem>();

		if (m_particleSystem != null)
		{
			m_particleSystem.gameObject.SetActiveRecursively(!m_manualActivation);
		}
	}

	//--------------------------------------------------------------------------------------------
	public void Initialise(PhysicsVehicle _physicsVehicle)
	{
		m_physicsVehicle = _physicsVehicle;
	}
	
	//--------------------------------------------------------------------------------------------
	private void Update()
	{
		if (m_manualActivation)
		{
			var dt = Time.deltaTime;
			m_charge = Mathf.Min(1.0f, m_charge + dt * m_chargeRate);

			if (m_activatedTime > 0.0f)
			{
				m_activatedTime -= dt;

				if (m_activatedTime <= 0.0f)
				{
					m_activatedTime = 0.0f;
					m_collider.enabled = false;

					if (m_particleSystem != null)
					{
						m_particleSystem.gameObject.SetActiveRecursively(false);
					}
				}
			}
		}	
	}

	//------------------------------------------------------------------------------------------------
	/// <summary>
	/// The repulsor is never used up.
	/// </summary>
	public bool Expended
	{ 
		get 
		{ 
			return false; 
		} 
	}

	//------------------------------------------------------------------------------------------------
	public bool CanBeActivated
	{ 
		get 
		{ 
			// Dereferences m_physicsVehicle, so Initialise must have run before this is read.
			return m_charge >= 1.0f && m_manualActivation && !m_physicsVehicle.HandbrakeOn; 
		} 
	}

	//------------------------------------------------------------------------------------------------
	public float Charge
	{
		get
		{
			return m_charge;
		}
	}


	//------------------------------------------------------------------------------------------------
	public void Activate()
	{
		if (m_manualActivation)
		{
			m_activatedTime = m_activatedDuration;
			m_charge = 0.0f;
			m_collider.enabled = true;

			if (m_particleSystem != null)
			{
				m_particleSystem.gameObject.SetActiveRecursively(true);
			}
		}
	}

	//------------------------------------------------------------------------------------------------
	// Called when collider enters repulsor radius
	private void OnTriggerEnter(Collider _collider)
	{
		DoRepulsion(_collider);
	}

	//------------------------------------------------------------------------------------------------
	// Called when collider exits repulsor radius
	private void OnTriggerExit(Collider _collider)
	{
		// Exit and stay push as well as enter, so a vehicle is pushed on every physics step it
		// overlaps the trigger and once more as it leaves.
		DoRepulsion(_collider);
	}

	//------------------------------------------------------------------------------------------------
	// Called while collider is residing within repulsor radius
	private void OnTriggerStay(Collider _collider)
	{
		DoRepulsion(_collider);
	}

	//------------------------------------------------------------------------------------------------
	/// <summary>
	/// DoRepulsion
	/// </summary>
	/// <param name="_collider"><see cref="Collider"/></param>
	private void DoRepulsion(Collider _collider)
	{
		// If the collider has no rigid body components, we cannot get the PhysicsVehicle 
		//	componenet from it, so return
		if (_collider.attachedRigidbody == null)
		{
			return;
		}

		var vehicle = _collider.attachedRigidbody.GetComponent<PhysicsVehicle>();

		// The lookup goes through the attached rigidbody, so a hit on any child collider of
		// another vehicle counts, and the owner's own colliders are skipped.
		if (vehicle != null && vehicle != m_physicsVehicle)
		{
			var direction = vehicle.Position - m_physicsVehicle.Position;
			var projected = m_physicsVehicle.Forward;

			// Removing the part along the owner's forward leaves a sideways push: owner at the
			// origin facing +z and other at (2,0,5) gives (2,0,0), normalised to (1,0,0) and
			// scaled by m_force. A vehicle exactly ahead or behind gives a zero vector and gets no
			// force.
			direction -= Vector3.Project(direction, projected);

			var normalisedDirection = direction.normalized;

			vehicle.RigidBody.AddForce(normalisedDirection * m_force);
		}
	}
}
