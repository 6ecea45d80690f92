using UnityEngine;

/// <summary>
/// Bursts particles when a rigidbody enters faster than m_speedThreshold.
/// </summary>
[AddComponentMenu("Graphics/Shared Particle Trigger")]
[RequireComponent(typeof(Collider))]
public class SharedParticleTrigger : MonoBehaviour {
	// Editor
	public GameObject m_prefab;
	public Color m_colour = Color.white;
	public float m_radius;
	public float m_speedThreshold;
	public float m_minInterval;
	
	// Runtime
	private ParticleEmitter m_emitter;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
		SharedParticles sharedParticles = SharedParticles.Get();
		m_emitter = sharedParticles.GetEmitter(m_prefab);
	}
	
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="_collider">_collider.</param>
	private void OnTriggerEnter(Collider _collider) {
		// Check for a rigid body (must have)
		if (_collider.attachedRigidbody != null) {
			// Check speed heeds threshold
			if (_collider.attachedRigidbody.velocity.magnitude > m_speedThreshold) {
				// Emit
				ParticleUtils.Emit(m_emitter, transform, m_radius, m_colour);
				
				// Prevent re-entry until time interval has passed
				collider.enabled = false;
				// While disabled, no body can trigger, not just the one that entered.
				Invoke("EnableCollider", m_minInterval);
			}
		}
	}
	
	/// <summary>
	/// Called by name from Invoke; renaming it breaks re-enabling.
	/// </summary>
	private void EnableCollider() {
		collider.enabled = true;
	}
}
