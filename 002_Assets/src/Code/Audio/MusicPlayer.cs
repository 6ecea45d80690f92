/*
 * Plays playlists of multi-clip tracks through two AudioSources, so the next clip can be scheduled
 * on one source while the other finishes. Invoke-driven continuations move playback forward.
 * PlayNextTrack starts a track's first clip, QueueNextTrackSection chains the following clips, and
 * TrackComplete waits out the silence and advances to the next track. Fades, ducking and fanfares
 * run as coroutines; each starts with StopAllCoroutines, and StopTrack cancels every pending
 * invoke. The output level is the settings music volume times m_volumeScale times the fade
 * multiplier. Pausing or playing a fanfare saves the in-progress clip and sample position for
 * Resume.
 */
using System;
using System.Diagnostics;
using System.Collections;
using UnityEngine;

[AddComponentMenu("Audio/Music Player")]
public class MusicPlayer : MonoBehaviour
{
	private const string c_musicPlayerName = "__MusicPlayer";
	private const string c_musicPlayerFind = "/__MusicPlayer";
	/// <summary>
	/// Retry delay in seconds when no source is free; it is also used as padding after a fanfare.
	/// </summary>
	private const float c_queueRetryTime = 0.1f;
	private const float c_defaultFadeTime = 2.0f;

	private Playlist m_currentPlaylist;
	/// <summary>
	/// A value of -1 means no track is chosen, so PlayNextTrack picks a random one.
	/// </summary>
	private int m_currentTrackIndex = -1;
	/// <summary>
	/// Index of the last clip of the current track handed to a source; QueueNextTrackSection
	/// schedules the clip after it.
	/// </summary>
	private int m_queuedClipIndex = -1;
	/// <summary>
	/// Clip and sample position saved for Resume; -1 means nothing is saved.
	/// </summary>
	private int m_resumeClipIndex = -1;
	private int m_resumeClipTimeSamples = -1;
	private float m_volume;
	private float m_fade = 1.0f;
	/// <summary>
	/// Source is a struct, so methods are called on the array element itself. Calling them on a
	/// local copy would lose m_clipIndex changes.
	/// </summary>
	private Source[] m_sources = new Source[2];
	public float m_volumeScale;

	private void Awake()
	{
		// The rename lets Get's root-path lookup find this player.
		name = c_musicPlayerName;

		for (int i = 0; i < m_sources.Length; i++)
		{
			AudioSource audioSource = gameObject.AddComponent<AudioSource>();
			m_sources[i] = new Source(audioSource);
		}

		Volume = Settings.MusicVolume * m_volumeScale;
	}

	private void Start()
	{
		Settings.OnSettingsUpdated += OnSettingsUpdated;
	}

	private void OnDestroy()
	{
		Settings.OnSettingsUpdated -= OnSettingsUpdated;

		for (int i = 0; i < m_sources.Length; i++)
		{
			// A default Source has a null AudioSource, which IsOK reports to the unpause
			// coroutine.
			m_sources[i] = new Source();
		}
		m_currentPlaylist = null;
	}

	private void OnSettingsUpdated(object _sender, EventArgs _args)
	{
		Volume = Settings.MusicVolume * m_volumeScale;
	}

	private IEnumerator OnApplicationPause(bool _pause)
	{
		if (_pause)
		{
			// A mid-clip source is saved and stopped without clearing the track index, so Resume
			// can continue from it. Otherwise Stop resets the index, and a later Resume starts a
			// new random track.
			int inProgressSourceIndex = InProgressSourceIndex;
			if (inProgressSourceIndex >= 0)
			{
				m_resumeClipIndex = m_sources[inProgressSourceIndex].ClipIndex;
				m_resumeClipTimeSamples = m_sources[inProgressSourceIndex].TimeSamples;
				StopTrack();
			}
			else
			{
				m_resumeClipIndex = -1;
				m_resumeClipTimeSamples = -1;
				Stop();
			}
		}
		else
		{
			// After unpausing, waits a frame and gives up if OnDestroy has already cleared the
			// sources.
			yield return null;

			for (int i = 0; i < m_sources.Length; ++i)
			{
				if (!m_sources[i].IsOK)
				{
					yield break;
				}
			}

			bool isMusicPlaying = Platform.IsMusicPlaying();
			// Playback restarts only when no source plays and Platform.IsMusicPlaying is false.
			// When it returns true, playback is stopped instead.
			if (!AnySourcesPlaying && !isMusicPlaying)
			{
				Resume();
			}
			
			if (isMusicPlaying)
			{
				Stop();
			}
		}
	}

	private bool AnySourcesPlaying
	{
		get
		{
			for (int i = 0; i < m_sources.Length; ++i)
			{
				if (m_sources[i].IsPlaying)
				{
					return true;
				}
			}
			return false;
		}
	}

	private int FreeSourceIndex
	{
		get
		{
			for (int i = 0; i < m_sources.Length; ++i)
			{
				if (!m_sources[i].IsPlaying)
				{
					return i;
				}
			}
			return -1;
		}
	}

	/// <summary>
	/// Among playing sources, picks the one furthest into its clip. A source whose queued clip has
	/// not started yet loses to the one still sounding.
	/// </summary>
	private int PlayingSourceIndex
	{
		get
		{
			int playingSourceIndex = -1;
			float maxTime = float.MinValue;

			for (int i = 0; i < m_sources.Length; ++i)
			{
				if (m_sources[i].IsPlaying && m_sources[i].Time > maxTime)
				{
					playingSourceIndex = i;
					maxTime = m_sources[i].Time;
				}
			}
			return playingSourceIndex;
		}
	}

	/// <summary>
	/// Only sources holding a track clip count, which excludes the fanfare (index -1) and stopped
	/// sources. The position must be strictly inside the clip.
	/// </summary>
	private int InProgressSourceIndex
	{
		get
		{
			int inProgressSourceIndex = -1;
			float maxTime = 0.0f;

			for (int i = 0; i < m_sources.Length; ++i)
			{
				float t = m_sources[i].Time;
				if (m_sources[i].ClipIndex >= 0 && t > maxTime && t < m_sources[i].Length)
				{
					inProgressSourceIndex = i;
					maxTime = t;
				}
			}
			return inProgressSourceIndex;
		}
	}

	private void PlayNextTrack()
	{
		if (!IsValidPlaylist(m_currentPlaylist))
		{
			StopPlaylist();
			return;
		}

		int trackCount = m_currentPlaylist.m_tracks.Length;
		int trackIndex;
		
		// The first track is random; later ones wrap, so with three tracks, index 2 is followed by
		// 0.
		if (m_currentTrackIndex < 0)
		{
			trackIndex = UnityEngine.Random.Range(0, trackCount);
		}
		else
		{
			trackIndex = (m_currentTrackIndex + 1) % trackCount;
		}

		if (trackIndex < trackCount)
		{
			StopTrack();

			// When Platform.IsMusicPlaying is true, nothing starts and the track index stays
			// unchanged.
			if (!Platform.IsMusicPlaying())
			{
				Fade = 1.0f;

				m_currentTrackIndex = trackIndex;

				MusicTrack track = m_currentPlaylist.m_tracks[m_currentTrackIndex];
				if (track.m_clips == null || track.m_clips.Length == 0)
				{
					Debug.LogError("Music track has no clips");
					return;
				}

				int sourceIndex = FreeSourceIndex;
				if (sourceIndex < 0)
				{
					Debug.LogError("No free sources");
					return;
				}

				// Only a one-clip track loops from the start; a multi-clip track loops its last
				// clip once QueueNextTrackSection reaches it.
				bool loop = track.m_loopLastClip && track.m_clips.Length == 1;
				m_sources[sourceIndex].Play(track, 0, loop, 0);
				m_queuedClipIndex = 0;

				if (!loop)
				{
					if (track.m_clips.Length > 1)
					{
						QueueNextTrackSection();
					}
					else
					{
						// A single non-looping clip advances after its length plus the playlist's
						// silence.
						Invoke("TrackComplete", m_sources[sourceIndex].Length + m_currentPlaylist.m_silenceBetweenTracks);
					}
				}
			}
		}
		else
		{
			Stop();			// reached the end of all tracks
		}
	}

	private void Resume()
	{
		if (!IsValidPlaylist(m_currentPlaylist))
		{
			StopPlaylist();
			return;
		}

		if (m_currentTrackIndex < 0 || m_resumeClipIndex < 0)
		{
			// There's nothing to resume
			PlayNextTrack();
			return;
		}

		if (m_currentTrackIndex < m_currentPlaylist.m_tracks.Length)
		{
			StopTrack();

			if (!Platform.IsMusicPlaying())
			{
				MusicTrack track = m_currentPlaylist.m_tracks[m_currentTrackIndex];
				if (track.m_clips == null || track.m_clips.Length <= m_resumeClipIndex)
				{
					Debug.LogError("Unable to resume clip");
					return;
				}

				int sourceIndex = FreeSourceIndex;
				if (sourceIndex < 0)
				{
					Debug.LogError("No free sources");
					return;
				}

				// A resumed last clip that doesn't loop waits for its remaining time plus the
				// silence; earlier clips chain to the next section.
				bool isLastClip = m_resumeClipIndex == track.m_clips.Length - 1;
				bool loop = isLastClip && track.m_loopLastClip;

				m_sources[sourceIndex].Resume(track, m_resumeClipIndex, m_resumeClipTimeSamples, loop);
				m_queuedClipIndex = m_resumeClipIndex;

				if (!loop)
				{
					if (isLastClip)
					{
						float delay = Mathf.Max(0.0f, m_sources[sourceIndex].Length - m_sources[sourceIndex].Time);
						Invoke("TrackComplete", delay + m_currentPlaylist.m_silenceBetweenTracks);
					}
					else
					{
						QueueNextTrackSection();
					}
				}
			}
		}
		else
		{
			Stop();			// reached the end of all tracks
		}

		// Resume state is used once; clearing it makes a later Resume fall back to PlayNextTrack.
		m_resumeClipIndex = -1;
		m_resumeClipTimeSamples = -1;
	}

	private void QueueNextTrackSection()
	{
		// If both sources are busy, this retries every 0.1 s until one frees up.
		int sourceIndex = FreeSourceIndex;
		if (sourceIndex < 0)
		{
			Invoke("QueueNextTrackSection", c_queueRetryTime);
			return;
		}

		MusicTrack track = m_currentPlaylist.m_tracks[m_currentTrackIndex];

		int clipIndex = m_queuedClipIndex + 1;
		bool isLastClip = clipIndex == track.m_clips.Length - 1;
		bool loop = isLastClip && track.m_loopLastClip;

		AudioClip clip = track.m_clips[clipIndex];

		// Work out the delay we need to apply to seamless queue the next clip
		float delay;
		ulong skipSamples;

		int currentSource = PlayingSourceIndex;
		if (currentSource < 0)
		{
			delay = 0.0f;
			skipSamples = 0;
		}
		else
		{
			AudioClip currentClip = m_sources[currentSource].Clip;
			// The sounding clip's remaining samples are converted to the next clip's rate, plus
			// one. For example, 22050 samples left at 44100 Hz before a 48000 Hz clip gives 24001,
			// which is passed to Play as its delay.
			ulong timeSamples = (ulong)currentClip.samples - (ulong)m_sources[currentSource].TimeSamples;

			delay = Mathf.Max(0.0f, currentClip.length - m_sources[currentSource].Time);
			
			skipSamples = (ulong)((long)timeSamples * clip.frequency) / (ulong)currentClip.frequency + 1;
		}

		m_sources[sourceIndex].Play(track, clipIndex, loop, skipSamples);
		m_queuedClipIndex = clipIndex;

		// Setup the continuation
		if (!loop)
		{
			if (isLastClip)
			{
				Invoke("TrackComplete", delay + clip.length + m_currentPlaylist.m_silenceBetweenTracks);
			}
			else
			{
				// By the time this fires, the sounding source has stopped and is the free one for
				// the following clip.
				Invoke("QueueNextTrackSection", delay);
			}
		}
	}

	private void TrackComplete()
	{
		int playingIndex = PlayingSourceIndex;
		if (playingIndex < 0)
		{
			// No sources playing, so skip straight to the next track
			PlayNextTrack();
		}
		else
		{
			// Some source(s) still playing! In theory we should only hit this condition
			// for a fraction of a frame, but whatever happens, avoid overlapping track playback
			// by waiting until the source finishes playing
			float delay = Mathf.Max(0.0f, m_sources[playingIndex].Length - m_sources[playingIndex].Time);
			Invoke("TrackComplete", delay + m_currentPlaylist.m_silenceBetweenTracks);
		}
	}

	public void Play(Playlist _playlist)
	{
		// Stop runs even for an invalid playlist; in that case the previous playlist stays set but
		// silent.
		Stop();

		if (IsValidPlaylist(_playlist))
		{
			m_currentPlaylist = _playlist;
			m_currentTrackIndex = -1;
			PlayNextTrack();
		}
	}

	public void Stop()
	{
		StopTrack();
		// Stop keeps the playlist, and the -1 index makes the next start pick a random track.
		m_currentTrackIndex = -1;
	}

	public void StopPlaylist()
	{
		Stop();
		m_currentPlaylist = null;
	}

	private void StopTrack()
	{
		for (int i = 0; i < m_sources.Length; i++)
		{
			m_sources[i].Stop();
		}

		m_queuedClipIndex = -1;

		// CancelInvoke with no arguments drops every pending QueueNextTrackSection and
		// TrackComplete; running coroutines are not affected.
		CancelInvoke();
	}

	public void TransitionToPlaylist(Playlist _playlist)
	{
		TransitionToPlaylist(_playlist, c_defaultFadeTime);
	}

	public void TransitionToPlaylist(Playlist _playlist, float _fadeTime)
	{
		if (!IsValidPlaylist(_playlist))
		{
			return;
		}

		// With nothing playing, the new playlist starts at once without a fade.
		if (m_currentPlaylist == null || m_currentTrackIndex < 0)
		{
			Play(_playlist);
		}
		else
		{
			StopAllCoroutines();
			StartCoroutine(FadeTransitionToPlaylist(_playlist, _fadeTime));
		}
	}

	public void TryTransitionToPlaylist(Playlist _playlist)
	{
		TryTransitionToPlaylist(_playlist, c_defaultFadeTime);
	}

	public void TryTransitionToPlaylist(Playlist _playlist, float _fadeTime)
	{
		if (!IsValidPlaylist(_playlist))
		{
			return;
		}

		// Unlike TransitionToPlaylist, requesting the current playlist does nothing here.
		if (_playlist == m_currentPlaylist)
		{
			return;
		}

		if (m_currentPlaylist == null || m_currentTrackIndex < 0)
		{
			Play(_playlist);
		}
		else
		{
			StopAllCoroutines();
			StartCoroutine(FadeTransitionToPlaylist(_playlist, _fadeTime));
		}
	}

	private IEnumerator FadeTransitionToPlaylist(Playlist _playlist, float _fadeTime)
	{
		float initialFade = Fade;
		float currentFadeTime = _fadeTime;
		while (currentFadeTime > 0.0f)
		{
			yield return null;
			currentFadeTime -= Time.smoothDeltaTime;
			// InverseLerp falls from 1 to 0 as time runs out, scaled by the starting fade. A 2 s
			// fade from 1 reaches 0.75 after 0.5 s. A fade time of zero or less jumps straight to
			// silence.
			float fade = Mathf.InverseLerp(0.0f, _fadeTime, currentFadeTime) * initialFade;
			Fade = fade;
		}

		Fade = 0.0f;

		// Allow the sources to fade out properly
		yield return null;

		Play(_playlist);
	}

	public void FadeOut(Action _onFadedOut)
	{
		FadeOut(_onFadedOut, c_defaultFadeTime);
	}

	public void FadeOut(Action _onFadedOut, float _fadeTime)
	{
		// Without a playlist, the callback fires immediately.
		if (m_currentPlaylist == null)
		{
			Stop();
			if (_onFadedOut != null)
			{
				_onFadedOut();
			}
		}
		else
		{
			StopAllCoroutines();
			StartCoroutine(FadeOutImpl(_onFadedOut, _fadeTime));
		}
	}

	private IEnumerator FadeOutImpl(Action _onFadedOut, float _fadeTime)
	{
		float initialFade = Fade;
		float currentFadeTime = _fadeTime;
		while (currentFadeTime > 0.0f)
		{
			yield return null;
			currentFadeTime -= Time.smoothDeltaTime;
			float fade = Mathf.InverseLerp(0.0f, _fadeTime, currentFadeTime) * initialFade;
			Fade = fade;
		}

		Fade = 0.0f;

		// Allow the sources to fade out properly
		yield return null;

		Stop();

		if (_onFadedOut != null)
		{
			_onFadedOut();
		}
	}

	public void DuckVolume(float _fadeLevel, float _inDuration, float _duckDuration, float _outDuration)
	{
		if (m_currentPlaylist != null)
		{
			StopAllCoroutines();
			StartCoroutine(DuckVolumeImpl(_fadeLevel, _inDuration, _duckDuration, _outDuration));
		}
	}

	private IEnumerator DuckVolumeImpl(float _fadeLevel, float _inDuration, float _duckDuration, float _outDuration)
	{
		// Fade out
		{
			float fadeSize = Fade - _fadeLevel;
			float currentFadeTime = _inDuration;
			while (currentFadeTime > 0.0f)
			{
				yield return null;
				currentFadeTime -= Time.smoothDeltaTime;
				float fade = Mathf.InverseLerp(0.0f, _inDuration, currentFadeTime) * fadeSize;
				Fade = _fadeLevel + fade;
			}
		}
		Fade = _fadeLevel;

		// Hold at fade level
		yield return new WaitForSeconds(_duckDuration);

		// Fade in
		{
			float fadeSize = 1.0f - _fadeLevel;
			float currentFadeTime = _outDuration;
			while (currentFadeTime > 0.0f)
			{
				yield return null;
				currentFadeTime -= Time.smoothDeltaTime;
				// The reversed InverseLerp rises from 0 to 1 and clamps, so the final step lands
				// on 1.0. Ducking always returns to full fade rather than the starting level; a
				// level of 0.3 rises from 0.3 to 1.0.
				float fade = Mathf.InverseLerp(_outDuration, 0.0f, currentFadeTime) * fadeSize;
				Fade = _fadeLevel + fade;
			}
		}
	}

	public bool PlayFanfare()
	{
		MusicTrack track = CurrentTrack;
		if (track == null || track.m_fanfare == null)
		{
			return false;
		}

		StopAllCoroutines();
		StartCoroutine(PlayFanfareImpl(track, 0.066f));
		return true;
	}

	private IEnumerator FanfareFadeDown(float _fadeLevel, float _inDuration)
	{
		float fadeSize = Fade - _fadeLevel;
		float currentFadeTime = _inDuration;
		while (currentFadeTime > 0.0f)
		{
			yield return null;
			currentFadeTime -= Time.smoothDeltaTime;
			float fade = Mathf.InverseLerp(0.0f, _inDuration, currentFadeTime) * fadeSize;
			Fade = _fadeLevel + fade;
		}
		Fade = _fadeLevel;
	}

	/// <summary>
	/// Fades out, saves the resume point, stops the track and plays the fanfare (clip index -1) at
	/// full fade. The track index is kept, so TrackComplete, scheduled for the fanfare's length
	/// plus 0.1 s, moves on to the following track.
	/// </summary>
	private IEnumerator PlayFanfareImpl(MusicTrack _track, float _fadeDuration)
	{
		yield return StartCoroutine(FanfareFadeDown(0.0f, _fadeDuration));

		int inProgressSourceIndex = InProgressSourceIndex;
		if (inProgressSourceIndex >= 0)
		{
			m_resumeClipIndex = m_sources[inProgressSourceIndex].ClipIndex;
			m_resumeClipTimeSamples = m_sources[inProgressSourceIndex].TimeSamples;
		}
		StopTrack();

		yield return null;

		Fade = 1.0f;

		int sourceIndex = FreeSourceIndex;
		if (sourceIndex < 0)
		{
			Debug.LogError("No free sources");
			Resume();
			yield break;
		}

		m_sources[sourceIndex].Play(_track, -1, false, 0);

		Invoke("TrackComplete", m_sources[sourceIndex].Length + c_queueRetryTime);
	}

	private bool IsValidPlaylist(Playlist _playlist)
	{
		if (_playlist == null)
		{
			return false;
		}
		if (_playlist.m_tracks == null)
		{
			return false;
		}
		return _playlist.m_tracks.Length > 0;
	}

	public float Volume
	{
		get
		{
			return m_volume;
		}
		set
		{
			m_volume = value;
			ApplyVolume();
		}
	}
	
	public float Fade
	{
		get
		{
			return m_fade;
		}
		set
		{
			m_fade = value;
			ApplyVolume();
		}
	}

	private MusicTrack CurrentTrack
	{
		get
		{
			if (m_currentPlaylist != null && m_currentTrackIndex >= 0)
			{
				return m_currentPlaylist.m_tracks[m_currentTrackIndex];
			}
			return null;
		}
	}
	
	private void ApplyVolume()
	{
		for (int i = 0; i < m_sources.Length; i++)
		{
			m_sources[i].SetVolume(m_volume * m_fade);
		}
	}

	/// <summary>
	/// Returns null when no player exists; it never creates one.
	/// </summary>
	public static MusicPlayer Get()
	{
		var gameObject = GameObject.Find(c_musicPlayerFind);
		if (gameObject == null)
		{
			return null;
		}
		return gameObject.GetComponent<MusicPlayer>();
	}

	private struct Source
	{
		public Source(AudioSource _source)
		{
			m_audioSource = _source;
			m_audioSource.playOnAwake = false;
			m_audioSource.bypassEffects = true;
			// Volume is set per source from Volume times Fade, independent of
			// AudioListener.volume.
			m_audioSource.ignoreListenerVolume = true;
			m_audioSource.loop = false;
			m_audioSource.volume = 0.0f;
			m_clipIndex = -1;
		}
		
		public void Play(MusicTrack _track, int _clipIndex, bool _loop, ulong _delay)
		{
			m_clipIndex = _clipIndex;
			m_audioSource.clip = _clipIndex < 0 ? _track.m_fanfare : _track.m_clips[_clipIndex];
			m_audioSource.loop = _loop;
			m_audioSource.Play(_delay);
		}

		public void Resume(MusicTrack _track, int _clipIndex, int _timeSamples, bool _loop)
		{
			m_clipIndex = _clipIndex;
			m_audioSource.clip = _track.m_clips[_clipIndex];
			m_audioSource.loop = _loop;
			m_audioSource.Play();
			// timeSamples is set after Play to jump to the saved position.
			m_audioSource.timeSamples = _timeSamples;
		}

		public void Stop()
		{
			m_audioSource.Stop();
			// Clearing the clip makes Length 0 and ClipIndex -1, which removes this source from
			// InProgressSourceIndex.
			m_audioSource.clip = null;
			m_clipIndex = -1;
		}

		public void SetVolume(float _volume)
		{
			m_audioSource.volume = _volume;
		}

		public bool IsOK
		{
			get
			{
				return m_audioSource != null;
			}
		}

		public bool IsPlaying
		{
			get
			{
				return m_audioSource.isPlaying;
			}
		}

		public AudioClip Clip
		{
			get
			{
				return m_audioSource.clip;
			}
		}

		public float Length
		{
			get
			{
				return m_audioSource.clip == null ? 0.0f : m_audioSource.clip.length;
			}
		}

		public int ClipIndex
		{
			get
			{
				return m_clipIndex;
			}
		}

		public float Time
		{
			get
			{
				return m_audioSource.time;
			}
		}

		public int TimeSamples
		{
			get
			{
				return m_audioSource.timeSamples;
			}
		}

		private AudioSource m_audioSource;
		private int m_clipIndex;
	}
}
