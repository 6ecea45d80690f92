/*
 * Gives vehicles entering the trigger a boost. Directional boxes scale the impulse by alignment
 * with the box's forward direction, so 60° off gives half and facing backwards gives none.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class BoostBox : MonoBehaviour
{
	public int m_generation;
	public float m_impulse = 12.0f;
	public bool m_isDirectional = true;

	private Vector3 m_forward;

	private void Awake()
	{
		m_forward = transform.forward;
	}

	private void OnTriggerEnter(Collider _collider)
	{
		PhysicsVehicle vehicle = _collider.transform.root.GetComponent<PhysicsVehicle>();
		if (vehicle != null)
		{
			float impulse = m_impulse;
			if (m_isDirectional)
			{
				impulse *= Mathf.Clamp01(Vector3.Dot(vehicle.Forward, m_forward));
			}
			
			vehicle.TriggerBoost(impulse);
		}
	}
}
