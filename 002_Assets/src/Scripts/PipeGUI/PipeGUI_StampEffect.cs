/*
 * Plays an award effect on a given object. Play moves the object 3 units toward smaller z and runs
 * the "AwardFanfare" transition from the TransitionStore on it. Alongside it, StampEffect plays a
 * random GUI clip and spawns two particle prefabs at configured delays. Each spawned effect is
 * parented under a child "Deleter" object, so Stop can end the coroutines, halt the transition and
 * destroy any leftovers in one pass. Start must have run before Play or Stop, because it looks up
 * the transition and creates the Deleter.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioPlayer))]
public class PipeGUI_StampEffect : MonoBehaviour
{
	/// <summary>
	/// Child holder created in Start. Spawned stamp effects become its children, so
	/// DestroyAllChildren in Stop clears them together.
	/// </summary>
	GameObject m_deleter;
	
	EZTransition m_awardFanfare;
	Vector3[] m_awardPositions;

	//-----------------------------------------
	//- Public Member Variables 
	public TransitionStore m_transitions;
	public AudioBank m_awardFanfareAudioBank;

	public GameObject m_stampEffectPrefab1;
	public GameObject m_stampEffectPrefab2;

	/// <summary>
	/// Delays in seconds, counted from the start of StampEffect. Time builds up from deltaTime, so
	/// a value of 0 or less fires on the first frame.
	/// </summary>
	public float m_stampAudioTime;
	public float m_stampParticleTime1;
	public float m_stampParticleTime2;
	
	//-----------------------------------------
	//- MonoBehavior Member Implementation
	
	// Use this for initialization
	void Start () 
	{
		if(m_transitions != null)
		{
			m_awardFanfare = m_transitions.FindTransition("AwardFanfare");
		}

		// Given an identity local transform under this object, so it follows this object wherever
		// it moves.
		m_deleter = new GameObject();
		m_deleter.name = "Deleter";
		m_deleter.transform.parent = transform;
		m_deleter.transform.localPosition = Vector3.zero;
		m_deleter.transform.localRotation = Quaternion.identity;
		m_deleter.transform.localScale = Vector3.one;
	}
	
	//-----------------------------------------
	//- Coroutines
	public IEnumerator Play(GameObject _go)
	{
		_go.active = true;

		Transform goTransform = _go.transform;
		Vector3 originalPosition = goTransform.position;
		Vector3 fanfarePosition = originalPosition;
		// The object is pulled 3 units toward smaller z while the fanfare runs, and put back at
		// originalPosition once the transition ends.
		fanfarePosition.z -= 3.0f;
		goTransform.position = fanfarePosition;

		m_awardFanfare.MainSubject = _go;
		m_awardFanfare.Start();

		// Not awaited, so the stamp effect can still be running after Play returns. Stop ends
		// both.
		StartCoroutine(StampEffect(goTransform));	

		// Wait until the transition has finished to get the attached animation
		while(m_awardFanfare.IsRunning())
		{
			yield return null;
		}
		
		goTransform.position = originalPosition;
		m_awardFanfare.MainSubject = null;

		yield return YieldCache.WaitForSeconds(0.05f);
	}
	
	// Stop the running transition and remove the spawned effects
	public void Stop()
	{
		// Stops every coroutine started on this component, including StampEffect, so no particles
		// are spawned after the cleanup below.
		StopAllCoroutines();

		if(m_awardFanfare != null)
		{
			if(m_awardFanfare.IsRunning()) m_awardFanfare.StopSafe();
			m_awardFanfare.MainSubject = null;
			
			GameObjectUtils.DestroyAllChildren(m_deleter);
		}
	}
	
	/// <summary>
	/// Each effect goes through the same steps. It is spawned once its delay passes and left alone
	/// for one frame. After that its emission is switched off and it follows the object. It is
	/// destroyed when no particles remain. The loop exits only when both effects are finished.
	/// Example: at 60 fps with m_stampParticleTime1 = 0.5, prefab 1 appears on about frame 30.
	/// </summary>
	protected IEnumerator StampEffect(Transform _transform)
	{
		GameObject stampEffectGO = null;
		GameObject stampEffect2GO = null;
		bool firstFrame = true;
		bool firstFrame2 = true;
		bool finished = false;
		bool finished2 = false;
		bool playedAudio = false;

		AudioPlayer ap = GetComponent<AudioPlayer>();

		float timeSpent = 0.0f;

		while(!finished || !finished2)
		{
			timeSpent += Time.deltaTime;

			if(timeSpent >= m_stampAudioTime && !playedAudio)
			{
				ap.PlayRandomGUIClip(m_awardFanfareAudioBank, 1.0f, 1.0f);
				playedAudio = true;
			}

			// After Destroy, Unity compares the reference equal to null. The finished flag is what
			// stops the effect from being spawned again.
			if(timeSpent >= m_stampParticleTime1 && stampEffectGO == null && !finished)
			{
				Vector3 stampEffectPos = _transform.position;
				stampEffectPos.z += 0.05f;
				stampEffectGO = Instantiate(m_stampEffectPrefab1, stampEffectPos, Quaternion.identity) as GameObject;
				stampEffectGO.transform.parent = m_deleter.transform;
			}

			if(timeSpent >= m_stampParticleTime2 && stampEffect2GO == null && !finished2)
			{
				Vector3 stampEffectPos = _transform.position;
				stampEffectPos.z += 0.05f;
				stampEffect2GO = Instantiate(m_stampEffectPrefab2, stampEffectPos, Quaternion.identity) as GameObject;
				stampEffect2GO.transform.parent = m_deleter.transform;
			}

			if(stampEffectGO != null)
			{
				// The first frame after spawning is skipped, so the emitter gets one frame to emit
				// before emit is set to false.
				if(!firstFrame)
				{
					ParticleEmitter emitter = stampEffectGO.GetComponent<ParticleEmitter>();
					emitter.emit = false;
					
					Vector3 stampEffectPos = _transform.position;
					// The z offsets differ (0.15 here, 0.10 for the second effect, 0.05 at spawn),
					// so the two effects stay at separate depths while they track the object.
					stampEffectPos.z += 0.15f;
					stampEffectGO.transform.position = stampEffectPos;
					
					if(emitter.particleCount <= 0)
					{
						Destroy(stampEffectGO);
						finished = true;
					}
				}
				if(firstFrame)
				{
					firstFrame = false;
				}
			}

			if(stampEffect2GO != null)
			{
				if(!firstFrame2)
				{
					ParticleEmitter emitter = stampEffect2GO.GetComponent<ParticleEmitter>();
					emitter.emit = false;

					Vector3 stampEffectPos = _transform.position;
					stampEffectPos.z += 0.10f;
					stampEffect2GO.transform.position = stampEffectPos;
										
					if(emitter.particleCount <= 0)
					{
						Destroy(stampEffect2GO);
						finished2 = true;
					}
				}
				if(firstFrame2)
				{
					firstFrame2 = false;
				}
			}

			yield return null;
		}

		yield return null;
	}
}
