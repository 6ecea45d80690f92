using UnityEngine;

[ AddComponentMenu("Vehicle/Boost Upgrade") ]
public class BoostUpgrade : MonoBehaviour, Vehicle.IUpgrade
{
	public			float			m_impluse			= 12.0f;
	public			float			m_chargeRate		= 0.25f;

	PhysicsVehicle	m_physicsVehicle;
	float			m_charge			= 1.0f;
	
	public void Initialise(PhysicsVehicle _physicsVehicle)
	{
		m_physicsVehicle = _physicsVehicle;
	}
	
	/// <summary>
	/// Refills at m_chargeRate per second; the default 0.25 takes 4 s to go from 0 to 1. Once full
	/// the component disables itself, so this stops running until Activate turns it back on.
	/// </summary>
	void FixedUpdate()
	{
		float dt = Time.deltaTime;
		
		m_charge += dt * m_chargeRate;
		
		if (m_charge >= 1.0f)
		{
			m_charge = 1.0f;

			// turn off the script we dont need updating
			this.enabled = false;
		}
	}
	
	public bool Expended
	{
		get
		{
			return false;	// boost never expends (although you need to wait for charge to reach 1)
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
	
	public void Activate()
	{
		// Charge is spent only if the vehicle accepted the boost.
		if (m_physicsVehicle.TriggerBoost(m_impluse))
		{
			m_charge = 0.0f;
			
			// turn on the script we need updating
			this.enabled = true;
		}
	}

}
