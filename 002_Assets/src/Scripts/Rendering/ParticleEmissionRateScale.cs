/*
 * Scales the legacy emitter's minimum and maximum emission once at startup by a factor chosen from
 * the platform's particle detail level.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Particle Emission Rate scale (ParticleEmitter)")]
[RequireComponent(typeof(ParticleEmitter))]
public class ParticleEmissionRateScale : MonoBehaviour 
{
    public float m_lowRateScale = 0.8f;
    public float m_mediumRateScale = 0.9f;
    public float m_highRateScale = 1.0f;
        
    //---------------------------------------------------------
    // MonoBehaviour implementation
    //---------------------------------------------------------
	void Start ()
    {
        ParticleEmitter emitter = particleEmitter;
        
        // The factors multiply the values already set on the emitter: at Low, min 10 and max 20
        // become 8 and 16.
        switch( PlatformSettings.ParticleEffects )
        {
        case PlatformSettings.ParticleDetail.Low:
            emitter.minEmission *= m_lowRateScale;
            emitter.maxEmission *= m_lowRateScale;
            break;
            
        case PlatformSettings.ParticleDetail.Medium:
            emitter.minEmission *= m_mediumRateScale;
            emitter.maxEmission *= m_mediumRateScale;
            break;
            
        // Unlisted detail levels use the high factor, which leaves emission unchanged at its
        // default of 1.
        default:
        case PlatformSettings.ParticleDetail.High:
            emitter.minEmission *= m_highRateScale;
            emitter.maxEmission *= m_highRateScale;
            break;
        }
	}
}
