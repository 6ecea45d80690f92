/*
 * Mixes the skid sounds of any number of registered objects into two looping positional audio
 * sources, one for the normal sound and one for cornering. Callers get the shared instance with
 * Get, register objects with AddClient, feed in position, speed and skid with UpdateClient, and
 * unregister with RemoveClient. The human and non-human counts decide when playback starts and
 * stops. While audio is enabled, InfrequentUpdate blends every client into weighted averages about
 * fifteen times a second. Each client's skid value splits its share between the two sources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Audio/Skid Mixer")]
public class SkidMixer : MonoBehaviour
{
	private const string c_skidMixerName = "__SkidMixer";
	/// <summary>
	/// The leading slash makes GameObject.Find match only a root-level object; c_skidMixerName is
	/// given to a newly instantiated prefab so that later lookups find it.
	/// </summary>
	private const string c_skidMixerFind = "/__SkidMixer";
	private const string c_skidMixerPrefab = "Prefabs/Audio/SkidMixer";

	private Transform m_normalTransform;
	private AudioSource m_normalAudioSource;
	private Transform m_corneringTransform;
	private AudioSource m_corneringAudioSource;

	/// <summary>
	/// Client state is keyed by the registering object's instance ID. The two counters track human
	/// and non-human entries, so audio can stop when both reach zero.
	/// </summary>
	private MapList<int, ClientData> m_clientData;
	private int m_numHumanClients;
	private int m_numNonHumanClients;

	/// <summary>
	/// Lower bound on every per-client weight. It keeps each weight sum above zero whenever at
	/// least one client exists, even if every client is silent or fully skidding, before
	/// InfrequentUpdate divides by the sums.
	/// </summary>
	private const float c_minWeight = 0.0001f;
	private const string c_infrequentUpdate = "InfrequentUpdate";
	private const float c_infrequentUpdateStep = 0.06666667f;

	public AudioClip m_normal;
	public float m_normalVolumeScale;
	public float m_normalPitchScale;
	public AudioClip m_cornering;
	public float m_corneringVolumeScale;
	public float m_corneringPitchScale;

	public AnimationCurve m_speedVolumeCurve;
	public AnimationCurve m_speedPitchCurve;
	public AnimationCurve m_skidCurve;
	/// <summary>
	/// Share given to human clients; non-human clients use one minus this value.
	/// </summary>
	public float m_humanPlayerBalance;
	public float m_panLevel;

	private void Awake()
	{
		// Normal
		{
			GameObject gameObject = new GameObject("Normal");
			m_normalTransform = gameObject.transform;
			m_normalTransform.parent = transform;

			m_normalAudioSource = gameObject.AddComponent<AudioSource>();
			m_normalAudioSource.playOnAwake = false;
			m_normalAudioSource.rolloffMode = AudioRolloffMode.Linear;
			m_normalAudioSource.minDistance = 0.0f;
			m_normalAudioSource.maxDistance = 200.0f;
			m_normalAudioSource.panLevel = m_panLevel;
			m_normalAudioSource.volume = 0.0f;
		}

		// Cornering
		{
			GameObject gameObject = new GameObject("Cornering");
			m_corneringTransform = gameObject.transform;
			m_corneringTransform.parent = transform;

			m_corneringAudioSource = gameObject.AddComponent<AudioSource>();
			m_corneringAudioSource.playOnAwake = false;
			m_corneringAudioSource.rolloffMode = AudioRolloffMode.Linear;
			m_corneringAudioSource.minDistance = 0.0f;
			m_corneringAudioSource.maxDistance = 200.0f;
			m_corneringAudioSource.panLevel = m_panLevel;
			m_corneringAudioSource.volume = 0.0f;
		}

		m_clientData = new MapList<int, ClientData>();
	}

	/// <summary>
	/// Clips are assigned here. Clients registered between Awake and Start, for example right after
	/// Get instantiates the prefab, get audio enabled again now that the clips are set.
	/// </summary>
	private void Start()
	{
		m_normalAudioSource.clip = m_normal;
		m_normalAudioSource.loop = true;

		m_corneringAudioSource.clip = m_cornering;
		m_corneringAudioSource.loop = true;

		if (m_numHumanClients + m_numNonHumanClients > 0)
		{
			EnableAudio();
		}
	}

	private void OnDestroy()
	{
		// Nulled references make DisableAudio skip its Stop calls on a destroyed mixer.
		m_normalAudioSource = null;
		m_corneringAudioSource = null;
		m_clientData = null;
	}

	private void EnableAudio()
	{
		if (!m_normalAudioSource.isPlaying)
		{
			m_normalAudioSource.Play();
		}

		if (!m_corneringAudioSource.isPlaying)
		{
			m_corneringAudioSource.Play();
		}

		// Keeps repeated AddClient calls from stacking several repeating invokes.
		if (!IsInvoking(c_infrequentUpdate))
		{
			InvokeRepeating(c_infrequentUpdate, c_infrequentUpdateStep, c_infrequentUpdateStep);
		}
	}

	private void DisableAudio()
	{
		CancelInvoke(c_infrequentUpdate);

		if (m_normalAudioSource != null)
		{
			m_normalAudioSource.Stop();
		}

		if (m_corneringAudioSource != null)
		{
			m_corneringAudioSource.Stop();
		}
	}

	/// <summary>
	/// The speed-curve volume, the balance and the skid amount t set each client's weights. The
	/// normal source gets the 1 - t part and the cornering source gets the t part. Position, volume
	/// and pitch are weighted averages, so the loudest clients dominate where each sound is heard.
	/// </summary>
	private void InfrequentUpdate()
	{
		float humanBalance = m_humanPlayerBalance;
		float aiBalance = 1.0f - m_humanPlayerBalance;

		float mainWeightSum = 0.0f;
		Vector3 mainPosition = Vector3.zero;
		float mainVolume = 0.0f;
		float mainPitch = 0.0f;

		float secWeightSum = 0.0f;
		Vector3 secPosition = Vector3.zero;
		float secVolume = 0.0f;
		float secPitch = 0.0f;

		for (int i = 0; i < m_clientData.Count; ++i)
		{
			ClientData client = m_clientData.GetValueByIndex(i);

			// Apply base level volume/pitch to each client

			float mainLevelVolume = m_speedVolumeCurve.Evaluate(client.m_speed);
			float mainLevelPitch = m_speedPitchCurve.Evaluate(client.m_speed);

			// Apply strength of skid volume to each client

			float t = Mathf.Clamp01(m_skidCurve.Evaluate(client.m_skid));
			float u = 1.0f - t;

			// Apply human/ai balance to clients

			float balance = client.m_isHuman ? humanBalance : aiBalance;

			// Accumulate the volume/pitch of each client

			float mainWeight = Mathf.Max(c_minWeight, u * (balance * mainLevelVolume));
			Vector3 mainWeightedPosition = client.m_position * mainWeight;
			float mainWeightedVolume = mainLevelVolume * u * mainWeight;
			float mainWeightedPitch = mainLevelPitch * mainWeight;

			mainWeightSum += mainWeight;
			mainPosition += mainWeightedPosition;
			mainVolume += mainWeightedVolume;
			mainPitch += mainWeightedPitch;

			float secWeight = Mathf.Max(c_minWeight, t * (balance * mainLevelVolume));
			Vector3 secWeightedPosition = client.m_position * secWeight;
			float secWeightedVolume = mainLevelVolume * t * secWeight;
			float secWeightedPitch = mainLevelPitch * secWeight;

			secWeightSum += secWeight;
			secPosition += secWeightedPosition;
			secVolume += secWeightedVolume;
			secPitch += secWeightedPitch;
		}

		// Apply the accumulated values to the audio

		float reciprocalMainWeightSum = 1.0f / mainWeightSum;
		float reciprocalSecWeightSum = 1.0f / secWeightSum;

		m_normalTransform.position = mainPosition * reciprocalMainWeightSum;
		m_normalAudioSource.volume = m_normalVolumeScale * mainVolume * reciprocalMainWeightSum;
		m_normalAudioSource.pitch = m_normalPitchScale * mainPitch * reciprocalMainWeightSum;

		m_corneringTransform.position = secPosition * reciprocalSecWeightSum;
		m_corneringAudioSource.volume = m_corneringVolumeScale * secVolume * reciprocalSecWeightSum;
		m_corneringAudioSource.pitch = m_corneringPitchScale * secPitch * reciprocalSecWeightSum;
	}

	public void AddClient(UnityEngine.Object _client, bool _isHuman)
	{
		// Clients are identified by instance ID, so the same object must be passed to UpdateClient
		// and RemoveClient. A new entry sits at zero position, speed and skid until UpdateClient
		// fills it in.
		int clientId = _client.GetInstanceID();

		ClientData clientData = new ClientData();
		clientData.m_isHuman = _isHuman;

		// Counters change and audio starts only when TryAdd returns true, so a repeated
		// registration is not counted twice.
		if (m_clientData.TryAdd(clientId, clientData))
		{
			if (_isHuman)
			{
				m_numHumanClients++;
			}
			else
			{
				m_numNonHumanClients++;
			}

			EnableAudio();
		}
	}

	public void RemoveClient(UnityEngine.Object _client)
	{
		int clientId = _client.GetInstanceID();
		int index = m_clientData.GetIndexOf(clientId);
		if (index < 0)
		{
			return;
		}

		if (m_clientData.GetValueByIndex(index).m_isHuman)
		{
			m_numHumanClients--;
		}
		else
		{
			m_numNonHumanClients--;
		}

		m_clientData.RemoveAt(index);

		// With the last client gone, both sources and the blend invoke stop.
		if (m_numHumanClients + m_numNonHumanClients == 0)
		{
			DisableAudio();
		}
	}

	public void UpdateClient(UnityEngine.Object _client, Vector3 _position, float _speed, float _skid)
	{
		int clientId = _client.GetInstanceID();
		int index = m_clientData.GetIndexOf(clientId);
		if (index < 0)
		{
			return;
		}

		// ClientData is a struct, so the modified copy has to be written back with
		// SetValueByIndex.
		ClientData clientData = m_clientData.GetValueByIndex(index);
		clientData.m_position = _position;
		clientData.m_speed = _speed;
		clientData.m_skid = _skid;
		m_clientData.SetValueByIndex(index, clientData);
	}

	public static SkidMixer Get()
	{
		// Returns the root-level mixer, creating it from the Resources prefab if none is found.
		// GameObject.Find skips inactive objects.
		GameObject gameObject = GameObject.Find(c_skidMixerFind);
		
		if (gameObject == null)
		{
			GameObject prefab = (GameObject)Resources.Load(c_skidMixerPrefab, typeof(GameObject));
			gameObject = (GameObject)UnityEngine.Object.Instantiate(prefab);
			gameObject.name = c_skidMixerName;
		}
		
		return gameObject.GetComponent<SkidMixer>();
	}

	private struct ClientData
	{
		public Vector3 m_position;
		public float m_speed;
		public float m_skid;
		public bool m_isHuman;
	}
}
