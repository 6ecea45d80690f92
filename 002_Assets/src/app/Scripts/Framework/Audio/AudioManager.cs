/*
 * Pools twelve AudioObjects under a single root object named "__AudioManager", which Get finds or
 * creates. A play request takes the top free object. If it is refused or none is free, the request
 * retries on the busiest-replaceable used object. AudioObjects hand themselves back through
 * ObjectFree when their sound ends. The free array works as a stack and the used array as an
 * unordered list, and together they always hold every pooled object once.
 */
using UnityEngine;

[AddComponentMenu("Audio/Audio Manager")]
public class AudioManager : MonoBehaviour
{
	private static readonly string c_name = "__AudioManager";
	private static readonly string c_find = "/" + c_name;

	private const int c_maxAudioObjects = 12;

	private int m_numFreeObjects = 0;
	private int m_numUsedObjects = 0;
	private AudioObject[] m_freeObjects = new AudioObject[c_maxAudioObjects];
	private AudioObject[] m_usedObjects = new AudioObject[c_maxAudioObjects];

	//===============================================================

	private void Awake()
	{
		m_numFreeObjects = m_freeObjects.Length;

		for (int i = 0; i < m_freeObjects.Length; ++i)
		{
			// Builds an audio object.
			GameObject audioObject = new GameObject("AudioObject");
			audioObject.transform.parent = transform;
			m_freeObjects[i] = audioObject.AddComponent<AudioObject>();
			// Each object is deactivated after AddComponent, so its Awake has already run and
			// configured the AudioSource.
			audioObject.active = false;
		}
	}

	private void OnDestroy()
	{
		m_freeObjects = null;
		m_usedObjects = null;
		m_numFreeObjects = 0;
		m_numUsedObjects = 0;
	}

	//===============================================================

	public bool PlayRandomClip(AudioPlayer _player, AudioBank _bank, float _volumeScale, float _pitch)
	{
		// The object moves to the used list only if it actually started playing. A refused object
		// stays free.
		if (m_numFreeObjects > 0)
		{
			AudioObject audioObject = m_freeObjects[m_numFreeObjects-1];
			if (audioObject.PlayRandomClip(_player, _bank, _volumeScale, _pitch, false))
			{
				m_freeObjects[--m_numFreeObjects] = null;
				m_usedObjects[m_numUsedObjects++] = audioObject;
				return true;
			}
		}

		if (m_numUsedObjects > 0)
		{
			// Reusing a used object needs no list change, since it is already counted as used.
			int lowestPriorityIndex = LowestPriorityIndex();
			AudioObject lowestPriorityAudioObject = m_usedObjects[lowestPriorityIndex];
			if (lowestPriorityAudioObject.PlayRandomClip(_player, _bank, _volumeScale, _pitch, false))
			{
				return true;
			}
		}

		return false;
	}

	//===============================================================

	public bool PlayRandomGUIClip(AudioPlayer _player, AudioBank _bank, float _volumeScale, float _pitch)
	{
		// GUI sounds follow the Settings sound volume and pass ignoreListenerVolume, so they
		// bypass the listener's volume.
		float volumeScale = _volumeScale * Settings.SoundVolume;

		if (m_numFreeObjects > 0)
		{
			AudioObject audioObject = m_freeObjects[m_numFreeObjects-1];
			if (audioObject.PlayRandomClip(_player, _bank, volumeScale, _pitch, true))
			{
				m_freeObjects[--m_numFreeObjects] = null;
				m_usedObjects[m_numUsedObjects++] = audioObject;
				return true;
			}
		}

		if (m_numUsedObjects > 0)
		{
			int lowestPriorityIndex = LowestPriorityIndex();
			AudioObject lowestPriorityAudioObject = m_usedObjects[lowestPriorityIndex];
			if (lowestPriorityAudioObject.PlayRandomClip(_player, _bank, volumeScale, _pitch, true))
			{
				return true;
			}
		}

		return false;
	}

	//===============================================================

	public bool Play(AudioPlayer _player, AudioClip _clip)
	{
		if (m_numFreeObjects > 0)
		{
			AudioObject audioObject = m_freeObjects[m_numFreeObjects-1];
			if (audioObject.Play(_player, _clip))
			{
				m_freeObjects[--m_numFreeObjects] = null;
				m_usedObjects[m_numUsedObjects++] = audioObject;
				return true;
			}
		}

		if (m_numUsedObjects > 0)
		{
			int lowestPriorityIndex = LowestPriorityIndex();
			AudioObject lowestPriorityAudioObject = m_usedObjects[lowestPriorityIndex];
			if (lowestPriorityAudioObject.Play(_player, _clip))
			{
				return true;
			}
		}

		return false;
	}

	//===============================================================

	public void ObjectFree(AudioObject _audioObject)
	{
		// The object is pushed back on the free stack, then swap-removed from the used list by
		// moving the last used entry into its slot.
		m_freeObjects[m_numFreeObjects++] = _audioObject;

		int index = -1;
		for (int i = 0; i < m_numUsedObjects; ++i)
		{
			if (_audioObject == m_usedObjects[i])
			{
				index = i;
				break;
			}
		}

		m_usedObjects[index] = m_usedObjects[--m_numUsedObjects];
		m_usedObjects[m_numUsedObjects] = null;
	}

	//===============================================================

	private int LowestPriorityIndex()
	{
		// Returns the used object with the highest priority number, which is the least important
		// in Unity's scale. It returns -1 when none are used.
		int index = -1;
		int lowestPriority = -1;

		for (int i = 0; i < m_numUsedObjects; ++i)
		{
			int priority = m_usedObjects[i].Priority;

			if (priority > lowestPriority)
			{
				index = i;
				lowestPriority = priority;
			}
		}
		return index;
	}

	//===============================================================

	public static AudioManager Get()
	{
		// The leading slash restricts Find to a root object with that exact name.
		GameObject go = GameObject.Find(c_find);

		if (go == null)
		{
			go = new GameObject(c_name);
			go.AddComponent<AudioManager>();
		}

		return go.GetComponent<AudioManager>();
	}
}
