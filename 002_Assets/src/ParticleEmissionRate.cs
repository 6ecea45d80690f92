/*
 * Picks one of three configured emission rates for the attached particle system from the
 * platform's particle detail setting, once at startup, so later setting changes are not applied.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Particle Emission Rate (ParticleSystem)")]
[RequireComponent( typeof(ParticleSystem) )]
public class ParticleEmissionRate : MonoBehaviour
{
    public float m_lowRate;
    public float m_mediumRate;
    public float m_highRate;

    //---------------------------------------------------------
    // MonoBehaviour implementation
    //---------------------------------------------------------
    void Start()
    {
        ParticleSystem system = GetComponent<ParticleSystem>();

        switch( PlatformSettings.ParticleEffects )
        {
        case PlatformSettings.ParticleDetail.Low:
            system.emissionRate = m_lowRate;
            break;

        case PlatformSettings.ParticleDetail.Medium:
            system.emissionRate = m_mediumRate;
            break;

        // Any detail level not listed here gets the high rate.
        default:
        case PlatformSettings.ParticleDetail.High:
            system.emissionRate = m_highRate;
            break;
        }
    }
}
