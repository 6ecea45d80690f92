using UnityEngine;

/// <summary>
/// Emits continuously through the one shared emitter for m_prefab instead of its own.
/// </summary>
[AddComponentMenu("Graphics/Shared Particle Emitter")]
public class SharedParticleEmitter : MonoBehaviour {
	// Editor
	public GameObject m_prefab;
	public Color m_colour = Color.white;
	public float m_radius;

	// Runtime
	private Transform m_transform;
	private ParticleEmitter m_emitter;
	private float m_emissionRemainder = 0.0f;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() {
		m_transform = transform;
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
		SharedParticles sharedParticles = SharedParticles.Get();
		// m_prefab must be set; GetEmitter returns null for a null prefab.
		m_emitter = sharedParticles.GetEmitter(m_prefab);
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		// Determine number of particles to emit
		float emission = m_emissionRemainder + Random.Range(m_emitter.minEmission, m_emitter.maxEmission) * Time.deltaTime;
		// The fraction carries over: 30 per second at 0.05 seconds gives 1.5, so 1 now and 0.5
		// kept.
		int particlesToEmit = Mathf.FloorToInt(emission);
		
		// Emit
		if (particlesToEmit > 0) {
			ParticleUtils.Emit(m_emitter, m_transform, m_radius, m_colour, particlesToEmit);
		}
		
		// Store remainder
		m_emissionRemainder = emission - particlesToEmit;
	}

	public void ActivateOnLaunch_Replay() {
		// Clears the shared emitter, so particles from every other user go too.
		m_emitter.ClearParticles();
	}
}
