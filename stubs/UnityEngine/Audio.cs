// Stand-in for the Unity engine (UnityEngine, Unity 4 API): audio types (AudioSource, AudioClip, AudioListener); no sound is made, the play position follows Time.time.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object
	{
		int m_samples;
		int m_frequency;

		public int samples { get { return m_samples; } }
		public int frequency { get { return m_frequency; } }
		public float length { get { return m_frequency > 0 ? (float)m_samples / m_frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.m_samples = lengthSamples;
			clip.m_frequency = frequency;
			return clip;
		}
	}

	public sealed class AudioListener : Behaviour
	{
		static float s_volume = 1f;

		public static float volume { get { return s_volume; } set { s_volume = value; } }
	}

	public sealed class AudioSource : Behaviour
	{
		const float c_delaySampleRate = 44100f;

		AudioClip m_clip;
		float m_pitch = 1f;
		bool m_loop;
		bool m_playing;
		bool m_paused;
		float m_startTime;
		float m_startOffset;
		float m_pausedPosition;
		float m_pendingOffset;

		public float volume = 1f;
		public int priority = 128;
		public float panLevel = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public bool playOnAwake = true;
		public bool ignoreListenerVolume;
		public bool bypassEffects;

		public AudioClip clip
		{
			get { return m_clip; }
			set
			{
				if (!ReferenceEquals(value, m_clip))
					Stop();
				m_clip = value;
			}
		}

		public float pitch
		{
			get { return m_pitch; }
			set { Rebase(); m_pitch = value; }
		}

		public bool loop
		{
			get { return m_loop; }
			set { Rebase(); m_loop = value; }
		}

		public bool isPlaying { get { Refresh(); return m_playing && !m_paused && m_clip != null; } }

		public float time
		{
			get
			{
				Refresh();
				if (m_clip == null)
					return 0f;
				float position = RawPosition();
				float length = m_clip.length;
				if (m_loop && length > 0f)
					position %= length;
				return position;
			}
			set
			{
				Refresh();
				float position = Mathf.Max(0f, value);
				if (!m_playing)
				{
					m_pendingOffset = position;
				}
				else if (m_paused)
				{
					m_pausedPosition = position;
				}
				else
				{
					m_startOffset = position;
					m_startTime = Mathf.Max(Time.time, m_startTime);
				}
			}
		}

		public int timeSamples
		{
			get { return m_clip == null ? 0 : (int)(time * m_clip.frequency); }
			set { if (m_clip != null && m_clip.frequency > 0) time = (float)value / m_clip.frequency; }
		}

		public void Play() { PlayAfter(0f); }
		public void Play(ulong delay) { PlayAfter(delay / c_delaySampleRate); }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_pendingOffset = 0f;
		}

		void PlayAfter(float _delay)
		{
			float offset = m_paused ? m_pausedPosition : m_pendingOffset;
			m_playing = true;
			m_paused = false;
			m_pendingOffset = 0f;
			m_startOffset = offset;
			m_startTime = Time.time + Mathf.Max(0f, _delay);
		}

		// Position in seconds since the start of the clip, not wrapped.
		float RawPosition()
		{
			if (!m_playing)
				return m_pendingOffset;
			if (m_paused)
				return m_pausedPosition;
			return m_startOffset + Mathf.Max(0f, Time.time - m_startTime) * m_pitch;
		}

		// A non-looping clip stops once its length has played.
		void Refresh()
		{
			if (m_playing && !m_paused && !m_loop && (m_clip == null || RawPosition() >= m_clip.length))
				Stop();
		}

		// Keeps the current position when pitch or loop change while playing.
		void Rebase()
		{
			Refresh();
			if (!m_playing || m_paused)
				return;
			float now = Time.time;
			if (now <= m_startTime)
				return;
			float position = RawPosition();
			if (m_clip != null && m_loop && m_clip.length > 0f)
				position %= m_clip.length;
			m_startOffset = position;
			m_startTime = now;
		}
	}
}
