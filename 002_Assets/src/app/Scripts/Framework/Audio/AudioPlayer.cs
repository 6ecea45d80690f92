/*
 * A component that lets its GameObject request sounds from the shared AudioManager. It passes
 * itself so the playing AudioObject tracks its Position. A null bank or clip returns false without
 * reaching the manager.
 */
using UnityEngine;

[AddComponentMenu("Audio/Audio Player")]
public class AudioPlayer : MonoBehaviour
{
	private Transform m_transform;
	private AudioManager m_manager;

	//===============================================================

	private void Awake()
	{
		m_transform = transform;
		m_manager = AudioManager.Get();
	}

	//===============================================================

	public void Refresh()
	{
		// Fetches the manager again through AudioManager.Get, which creates a new one if the root
		// object is gone.
		m_manager = AudioManager.Get();
	}

	//===============================================================

	public bool PlayRandomClip(AudioBank _bank, float _volumeScale = 1.0f, float _pitch = 1.0f)
	{
		if (_bank == null)
		{
			return false;
		}

		return m_manager.PlayRandomClip(this, _bank, _volumeScale, _pitch);
	}

	//===============================================================

	public bool PlayRandomGUIClip(AudioBank _bank, float _volumeScale = 1.0f, float _pitch = 1.0f)
	{
		if (_bank == null)
		{
			return false;
		}

		// Routes through the GUI path, which scales by the sound-volume setting and ignores the
		// listener volume.
		return m_manager.PlayRandomGUIClip(this, _bank, _volumeScale, _pitch);
	}

	//===============================================================

	public bool Play(AudioClip _clip)
	{
		if (_clip == null)
		{
			return false;
		}

		return m_manager.Play(this, _clip);
	}

	//===============================================================

	public Vector3 Position
	{
		// AudioObject reads this every frame to follow the player.
		get { return m_transform.position; }
	}
}
