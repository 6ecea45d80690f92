using UnityEngine;

// PowerBoxes provide an external force to the vehicle that has encountered this object.
// Mode m_isDirectional controls whether the impulse applied is of the strength m_impulse,
// or a local space blend between impulse and the dot product of the vehicle entering the
// trigger and the power box's forward vector.
[RequireComponent (typeof (Collider))]	// PowerBoxes must have a collider. This should be a trigger
public class PowerBox : MonoBehaviour {

	// Public variables
	public float			m_impulse			= 2f;	// The strength of the impulse given to the vehicle if the orientation is matched
	public bool				m_isDirectional		= true;	// Whether direction matters when entering the trigger or whether just entering gives a boost
	public bool				m_dischargeAll		= true;	// Whether penetrating both triggers discharges batteries
	
	// Private vars
	private Vector3 m_forward;
	
	void Awake()
	{
		// The direction is cached at Awake, so rotating the box afterwards does not change the
		// facing test.
		m_forward = transform.forward;
	}
	
	void OnTriggerEnter(Collider collider)
	{			
		// Any colliders that are attached to visual parts have rigidbodies, which raises onTriggerEnter()
		// The following ensures only the root rigidbody comes through.
		PhysicsVehicle veh = collider.transform.root.GetComponent<PhysicsVehicle>();
		if(veh != null)	{
			float impulse = m_impulse;
			if (m_isDirectional)
				impulse *= Mathf.Clamp01(Vector3.Dot(veh.Forward, m_forward));
			
			veh.TriggerPowerBox(impulse, m_dischargeAll);
		}
	}
}
