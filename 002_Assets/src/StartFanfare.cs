using UnityEngine;

// The finish line's celebration when the race is launched: bursts its particle systems and plays a cheer.
[AddComponentMenu("Graphics/Start Fanfare")]
public class StartFanfare : MonoBehaviour
{
	private AudioPlayer m_audioPlayer;

	public ParticleSystem[] m_particleSystems;
	public AudioBank m_audioBank;

	public void LaunchFanfare()
	{
		if (m_particleSystems != null)
		{
			foreach (ParticleSystem particles in m_particleSystems)
			{
				if (particles != null)
				{
					particles.Play();
				}
			}
		}

		if (m_audioBank != null)
		{
			if (m_audioPlayer == null)
			{
				m_audioPlayer = GetComponent<AudioPlayer>();
				if (m_audioPlayer == null)
				{
					m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
				}
			}
			m_audioPlayer.PlayRandomClip(m_audioBank);
		}
	}
}
