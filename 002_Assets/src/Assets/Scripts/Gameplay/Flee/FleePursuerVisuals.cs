/*
 * Presents the pursuer's look and sound. FleePursuer hands itself over through Init in its Start
 * and calls PursuerUpdate each frame. That call samples lightmap lighting at the pursuer's track
 * position to tint the particles and sets the audio pitch from EnginePitch. The first instance to
 * wake is published in s_this.
 */
using UnityEngine;

[AddComponentMenu( "Gameplay/Flee/Pursuer Visuals" )]
[RequireComponent(typeof(AudioSource))]
public class FleePursuerVisuals : MonoBehaviour
{
	public	static	FleePursuerVisuals	s_this;

	Transform			m_transform;
	AudioSource			m_audioSource;
	LightmapSampler		m_lightmapSampler;
	ParticleSystem		m_particleSystem;
	Animation			m_animation;
	FleePursuer			m_pursuer;
	bool				m_adjustPitch = true;

	public	AudioBank		m_catchPersonalAudioBank;
	public	float			m_enginePitchScale;
	public	float			m_enginePitchOffset;



	void Awake()
	{
		m_transform = transform;
		m_audioSource = audio;
		// The sampler is added at runtime rather than required on the object.
		m_lightmapSampler = gameObject.AddComponent<LightmapSampler>();
		m_particleSystem = GameObjectUtils.GetComponentInChildren<ParticleSystem>( gameObject );
		m_animation = GameObjectUtils.GetComponentInChildren<Animation>( gameObject );

		if (s_this == null)
		{
			s_this = this;
		}
	}


	void OnDestroy()
	{
		if (s_this == this)
		{
			s_this = null;
		}
	}


	public void Init( FleePursuer _pursuer )
	{
		m_pursuer = _pursuer;
	}


	public void PursuerUpdate()
	{
		if (m_pursuer.CurrentTrackSpline != null)
		{
			// A track spline takes precedence over a hub.
			m_lightmapSampler.UpdateForTrackSpline( m_pursuer.CurrentTrackSpline, m_pursuer.CurrentT, m_pursuer.TrackPoint, m_pursuer.TrackNormal, m_pursuer.TrackTangent, m_pursuer.TrackWidth );
		}
		else
		if (m_pursuer.CurrentTrackHub != null)
		{
			m_lightmapSampler.UpdateForTrackHub( m_pursuer.CurrentTrackHub );
		}
		m_particleSystem.startColor = m_lightmapSampler.CoarseLighting;

		if (m_adjustPitch)
		{
			// EnginePitch is 0..1, so the pitch ranges from the offset up to the offset plus the
			// scale.
			m_audioSource.pitch = m_pursuer.EnginePitch * m_enginePitchScale + m_enginePitchOffset;
		}
	}


	public void FleeManager_Go()
	{
		m_particleSystem.Play();
	}


	public void FleeManager_StopPursuit()
	{
		m_audioSource.Stop();
		if (m_catchPersonalAudioBank != null)
		{
			// m_adjustPitch is cleared so PursuerUpdate stops overriding the one-shot clip's pitch
			// of 1.
			m_audioSource.loop = false;
			m_audioSource.pitch = 1.0f;
			m_catchPersonalAudioBank.PlayRandomClip( m_audioSource );
			m_adjustPitch = false;
		}
		m_particleSystem.Stop();
		m_animation.Stop();
	}


	public Transform Transform
	{
		get
		{
			return m_transform;
		}
	}
}
