using System;

using UnityEngine;

/// <summary>
/// Supports emitting multiple particles at once.  As it emits particles once by default it cannot be used reliably
/// with it, so another component is needed to make particles when we need them.
/// </summary>
[AddComponentMenu("Graphics/Particle Multi Emitter")]
public class ParticleMultiEmitter : MonoBehaviour
{
    public ParticleEmitter  m_emitter;
    public float            m_radius;
    public Color            m_colour = Color.white;
    
    //---------------------------------------------------------
    // MonoBehaviour implementation
    //---------------------------------------------------------
    void Awake()
    {
        m_transform = transform;
    }
    
    void Update()
    {
        // Rate in particles per second times frame time, plus the fraction left from earlier
        // frames. For example, 30 per second at 0.02 s gives 0.6, so one particle comes out about
        // every other frame.
        float particleCountFloat = m_emissionRemainder + UnityEngine.Random.Range( m_emitter.minEmission, m_emitter.maxEmission ) * Time.deltaTime;
        int particleCount = Mathf.FloorToInt( particleCountFloat );
        
        if( particleCount > 0 )
        {
            ParticleUtils.Emit( m_emitter, m_transform, m_radius, m_colour, particleCount );
        }
        
        // Keeps the remainder in [0, 1) so low rates still emit over time.
        m_emissionRemainder = particleCountFloat - particleCount;
    }
    
    public void ActivateOnLaunch_Replay()
    {
        // Removes particles already emitted.
        m_emitter.ClearParticles();
    }
    
    private Transform m_transform;
    private float m_emissionRemainder;    
}
