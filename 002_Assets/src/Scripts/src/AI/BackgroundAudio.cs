/*
 * Switches the scene's background sound once the race is prepared. With in-race music enabled, the
 * shared MusicPlayer moves to m_inGameMusic. Otherwise the music fades out and m_audioClip starts
 * looping on a newly added AudioSource. Without a RaceManager the switch happens at once from
 * Start, and the loop gives way to device music both when it starts and after the app resumes.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Audio/Background Audio")]
public class BackgroundAudio : MonoBehaviour
{
	public AudioClip m_audioClip;
	public float m_volume;
	
	public Playlist m_inGameMusic;

	private RaceManager m_raceManager;
	private AudioSource m_audioSource;
	
	private void Start()
	{
		// Find the race manager, if it exists, otherwise assume we're starting right away.
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
			m_raceManager.OnRacePrepared += OnRacePrepared;
		}
		else
		{
			OnRacePrepared();
		}
	}
	
	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRacePrepared -= OnRacePrepared;
		}
	}
	
	private void OnRacePrepared()
	{
		MusicPlayer player = MusicPlayer.Get();

		if (player != null && Settings.InRaceMusic)
		{
			player.TransitionToPlaylist(m_inGameMusic);
		}
		else if (player != null)
		{
			// The looping clip starts only from the fade-out callback, so it never overlaps the
			// fading music.
			player.FadeOut(OnMusicFadedOut);
		}
		else
		{
			OnMusicFadedOut();
		}

		if (m_raceManager != null)
		{
			// Unsubscribing here makes the handler run once, even if the race manager raises
			// OnRacePrepared again.
			m_raceManager.OnRacePrepared -= OnRacePrepared;
		}
	}

	private void OnMusicFadedOut()
	{
		m_audioSource = gameObject.AddComponent<AudioSource>();
		m_audioSource.clip = m_audioClip;
		m_audioSource.volume = m_volume;
		m_audioSource.bypassEffects = true;
		m_audioSource.loop = true;

		// The clip starts only when Platform reports no other music playing, so device music is
		// left alone.
		if (!Platform.IsMusicPlaying() && m_audioSource != null)
		{
			m_audioSource.Play();
		}
	}

	private IEnumerator OnApplicationPause(bool _pause)
	{
		// Only the resume case acts: after one frame, the loop restarts if nothing else is playing
		// and stops if device music now is.
		if (!_pause)
		{
			yield return null;

			if (m_audioSource == null)
			{
				yield break;
			}

			bool isMusicPlaying = Platform.IsMusicPlaying();

			if (!m_audioSource.isPlaying && !isMusicPlaying)
			{
				m_audioSource.Play();
			}

			// Stop if we're playing and the music player took focus
			if (m_audioSource.isPlaying && isMusicPlaying)
			{
				m_audioSource.Stop();
			}
		}
	}
}
