/*
 * A ScriptableObject asset holding a set of clips that plays one at random on a given AudioSource.
 * It applies its own priority, pitch and volume scales, and avoids repeating the previous pick.
 */
using System;
using UnityEngine;

public class AudioBank : ScriptableObject
{
	[Serializable]
	public class Clip
	{
		public AudioClip m_clip;
		public float m_volumeScale;
	}

	[HideInInspector]
	public AudioBank.Clip[] m_clips;

	public bool m_interuptEqualPriority;
	public int m_priority = 128;
	public float m_pitch = 1.0f;
	public float m_volumeScale = 1.0f;

	/// <summary>
	/// This is stored on the asset, so every caller sharing the bank shares the no-repeat history.
	/// </summary>
	private int m_lastClipPlayed = -1;

	public void PlayRandomClip(AudioSource _audioSource)
	{
		PlayRandomClip(_audioSource, 1.0f, 1.0f, false);
	}

	public bool PlayRandomClip(AudioSource _audioSource, float _volumeScale, float _pitch, bool _ignoreListenerVolume)
	{
		// Lower Unity priority numbers are more important. A playing source is interrupted only by
		// a strictly more important bank, or by an equal one when m_interuptEqualPriority is set.
		if (m_clips == null || m_clips.Length == 0 || (_audioSource.isPlaying && !m_interuptEqualPriority && m_priority >= _audioSource.priority) || (_audioSource.isPlaying && m_interuptEqualPriority && m_priority > _audioSource.priority))
		{
			return false;
		}

		// Make sure we don't play the same clip twice in a row.
		int index;
		if (m_clips.Length > 1 && m_lastClipPlayed >= 0)
		{
			// One slot is left out and indices at or above the last pick shift up. With 4 clips
			// and last pick 2, the range 0..2 becomes 0, 1 or 3.
			index = UnityEngine.Random.Range(0, m_clips.Length - 1);

			if (index >= m_lastClipPlayed)
			{
				++index;
			}
		}
		else
		{
			index = UnityEngine.Random.Range(0, m_clips.Length);
		}

		// The pick is recorded even if its clip turns out to be null.
		m_lastClipPlayed = index;

		AudioClip audioClip = m_clips[index].m_clip;
		if (audioClip == null)
		{
			return false;
		}

		if (_audioSource.isPlaying)
		{
			_audioSource.Stop();
		}

		_audioSource.gameObject.active = true;
		_audioSource.priority = m_priority;
		_audioSource.pitch = _pitch * m_pitch;
		_audioSource.clip = audioClip;
		// The final volume is the clip scale times the caller's scale times the bank scale.
		_audioSource.volume = (m_clips[index].m_volumeScale * _volumeScale) * m_volumeScale;
		_audioSource.ignoreListenerVolume = _ignoreListenerVolume;
		_audioSource.Play();

		return true;
	}
}
