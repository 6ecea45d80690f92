/*
 * A pooled, positioned sound voice owned by AudioManager. It plays either a bank's random clip or
 * a plain clip, then follows its AudioPlayer's position each frame. Once the AudioSource stops, a
 * repeating TryFreeObject check deactivates the voice and returns it to the manager's free list.
 */
using System;
using UnityEngine;

[AddComponentMenu("Audio/Audio Object")]
[RequireComponent(typeof(AudioSource))]
public class AudioObject : MonoBehaviour
{
	/// <summary>
	/// This is the interval in seconds between TryFreeObject checks.
	/// </summary>
	private const float c_tryFreeRate = 0.06666667f;
	private const int c_defaultPriority = 128;

	private Transform m_transform;
	private AudioManager m_manager;
	private AudioSource m_audioSource;
	private AudioPlayer m_player;

	//===============================================================

	private void Awake()
	{
		m_transform = transform;
		m_manager = AudioManager.Get();

		m_audioSource = audio;
		// With linear rolloff, the volume falls from full to silent across 0 to 200 units from the
		// listener.
		m_audioSource.rolloffMode = AudioRolloffMode.Linear;
		m_audioSource.minDistance = 0.0f;
		m_audioSource.maxDistance = 200.0f;
		m_audioSource.playOnAwake = false;
	}

	//===============================================================

	private void Update()
	{
		// Keeps the audio at the right location.
		if (m_player != null)
		{
			m_transform.position = m_player.Position;
		}
	}

	//===============================================================

	public bool PlayRandomClip(AudioPlayer _player, AudioBank _bank, float _volumeScale, float _pitch, bool _ignoreListenerVolume)
	{
		// Tracking and the free check start only if the bank accepted the request.
		if (_bank.PlayRandomClip(m_audioSource, _volumeScale, _pitch, _ignoreListenerVolume))
		{
			MonoBehaviourUtils.ReInvokeRepeating(this, "TryFreeObject", c_tryFreeRate, c_tryFreeRate);
			m_player = _player;

			if (m_player != null)
			{
				m_transform.position = m_player.Position;
			}

			return true;
		}

		return false;
	}

	//===============================================================

	public bool Play(AudioPlayer _player, AudioClip _clip)
	{
		if (m_audioSource.isPlaying)
		{
			// Only a sound more important than the default priority blocks a plain clip. One of
			// equal or lesser importance is stopped and replaced.
			if (m_audioSource.priority < c_defaultPriority)
			{
				return false;
			}

			m_audioSource.Stop();
		}

		m_audioSource.gameObject.active = true;
		m_audioSource.priority = c_defaultPriority;
		m_audioSource.pitch = 1.0f;
		m_audioSource.clip = _clip;
		m_audioSource.volume = 1.0f;
		m_audioSource.ignoreListenerVolume = false;
		m_audioSource.Play();

		MonoBehaviourUtils.ReInvokeRepeating(this, "TryFreeObject", c_tryFreeRate, c_tryFreeRate);
		m_player = _player;

		if (m_player != null)
		{
			m_transform.position = m_player.Position;
		}

		return true;
	}

	//===============================================================

	public int Priority
	{
		get { return m_audioSource.priority; }
	}

	//===============================================================

	private void TryFreeObject()
	{
		// The repeat is cancelled before the object is handed back, so a freed object is never
		// freed a second time by a late check.
		if (!m_audioSource.isPlaying)
		{
			CancelInvoke("TryFreeObject");
			
			m_audioSource.Stop();
			m_audioSource.clip = null;
			m_audioSource.gameObject.active = false;

			m_manager.ObjectFree(this);
			m_player = null;
		}
	}
}
