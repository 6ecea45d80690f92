//
// Pipeline
// PipeGUI_Results_ParticleTrigger (MonoBehaviour)
// Apply particle effects to the grade plate.

using UnityEngine;
using System.Collections;

public class PipeGUI_Results_ParticleTrigger : MonoBehaviour {

private RaceManager m_raceManager;
/// <summary>
/// Holder object for every spawned effect. Because each effect is parented here, one
/// DestroyAllChildren call clears them all.
/// </summary>
private GameObject m_deleter;

// Public
public GameObject m_effectPrefab1;
public GameObject m_effectPrefab2;
public GameObject m_effectPrefab3;
public GameObject m_streamersPrefab;



// ----- PRIVATE ----- //
void Start() {
    m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
	if (m_raceManager != null) {
		m_raceManager.OnDisplayResults += OnDisplayResults;
		m_raceManager.OnRacePrepared += OnRacePrepared;
	}

	// Created at an identity local transform under this object. Effects are spawned at world
	// positions and then reparented to it.
	m_deleter = new GameObject();
	m_deleter.name = "ParticleDeleter";
	m_deleter.transform.parent = transform;
	m_deleter.transform.localPosition = Vector3.zero;
	m_deleter.transform.localRotation = Quaternion.identity;
	m_deleter.transform.localScale = Vector3.one;
}

private void OnDestroy() {
    if (m_raceManager != null) {
	    m_raceManager.OnDisplayResults -= OnDisplayResults;
		m_raceManager.OnRacePrepared -= OnRacePrepared;
    }
}


// ----- CALLBACKS ----- //
private void OnDisplayResults(RaceManager.DisplayResults _display) {
	// The Medals display shows this object and fires the particles after a 0.75 s delay. Any other
	// display cancels pending work and removes every spawned effect.
	if (_display == RaceManager.DisplayResults.Medals) {
	    gameObject.active = true;
		StartCoroutine(OnDisplayParticles());
	} else {
		StopAllCoroutines();
		GameObjectUtils.DestroyAllChildren(m_deleter);
	}
}
    
/// <summary>
/// Preparing a new race clears any effects left over from the previous results.
/// </summary>
private void OnRacePrepared() {
    GameObjectUtils.DestroyAllChildren(m_deleter);
}
    
IEnumerator OnDisplayParticles() {
    yield return YieldCache.WaitForSeconds(0.75f);
	FireParticles();
}
    
/// <summary>
/// Fires straight away, skipping the 0.75 s delay, after clearing any sequence that is already
/// running.
/// </summary>
public void TriggerForCapture() {
    StopAllCoroutines();
    GameObjectUtils.DestroyAllChildren(m_deleter);
	FireParticles();
}
    
private void FireParticles() {
    // No effects play without a race manager, or while a challenge is active but not completed.
    if (m_raceManager == null || (m_raceManager.CurrentChallenge != null && !m_raceManager.CompletedChallenge)) {
	    return;		
	}
	
    // Fire particle effects
    StartCoroutine(StartEffect());
}

/// <summary>
/// Waits one frame, then spawns effect 3 at once, and effects 1 and 2 and the streamers after 0.1
/// s. It polls every frame until effects 1 to 3 have no particles left, then waits half a second
/// and clears the holder.
/// </summary>
protected IEnumerator StartEffect() {
    yield return null;

    // Set up effect instantiation
    Vector3 pos = transform.position;

    float time1 = 0.1f;
    Vector3 pos1 = pos;
    GameObject effectGO1 = null;
    bool firstFrame1 = true;
    bool finished1 = false;
    
    float time2 = 0.1f;
    Vector3 pos2 = pos;
    Quaternion rotation2 = Quaternion.Euler(-90, 0, 0);
    // Effect 2 sits 12 units back along z and is tilted -90 degrees about x. Effect 3 sits 1 unit
    // back along z.
    pos2.z -= 12;
    GameObject effectGO2 = null;
    bool firstFrame2 = true;
    bool finished2 = false;
    
    Vector3 pos3 = pos;
    pos3.z--;
    GameObject effectGO3 = Instantiate(m_effectPrefab3, pos3, Quaternion.identity) as GameObject;
	effectGO3.transform.parent = m_deleter.transform;
    bool firstFrame3 = true;
    bool finished3 = false;

    float time4 = 0.1f;
	float endTime4 = 2;
    Vector3 pos4 = pos;
    Quaternion rotation4 = Quaternion.identity;
    GameObject effectGO4 = null;
    // With no streamers prefab, effect 4 starts out finished and is never spawned.
    bool finished4 = m_streamersPrefab == null ? true : false;
    
    // Instantiate when it's time
    float timeSpent = 0;
    // The loop ends on effects 1 to 3 only. The streamers are not waited for and are removed by
    // the final DestroyAllChildren.
    while (!finished1 || !finished2 || !finished3) {
        timeSpent += Time.deltaTime;

        // After Destroy, Unity reports effectGO1 as null, so the !finished1 check is what stops a
        // second spawn.
        if (timeSpent >= time1 && effectGO1 == null && !finished1) {
            effectGO1 = Instantiate(m_effectPrefab1, pos1, Quaternion.identity) as GameObject;
			effectGO1.transform.parent = m_deleter.transform;
        }

        if (timeSpent >= time2 && effectGO2 == null && !finished2) {
            effectGO2 = Instantiate(m_effectPrefab2, pos2, rotation2) as GameObject;
			effectGO2.transform.parent = m_deleter.transform;
		    ParticleSystem particle = effectGO2.GetComponent<ParticleSystem>();
		    // Emits a burst of 20 particles as soon as the effect spawns.
		    particle.Emit(20);
        }

        if (timeSpent >= time4 && effectGO4 == null && !finished4) {
            effectGO4 = Instantiate(m_streamersPrefab, pos4, rotation4) as GameObject;
			effectGO4.transform.parent = m_deleter.transform;
        }

        // Monitor the particle effects, once they're done destroy the effects
        if (effectGO1 != null) {
            // Particle counts are checked only from the frame after spawning, so an emitter that
            // has not emitted yet is not taken as done.
            if (!firstFrame1) {
                ParticleEmitter emitter = effectGO1.GetComponent<ParticleEmitter>();
                if (emitter.particleCount <= 0) {
                    Destroy(effectGO1);
                    finished1 = true;
                }
            }
            if (firstFrame1) {
                firstFrame1 = false;
            }
        }

        if (effectGO2 != null) {
            if (!firstFrame2) {
                ParticleSystem particle = effectGO2.GetComponent<ParticleSystem>();
                if (particle.particleCount <= 0) {
                    Destroy(effectGO2);
                    finished2 = true;
                }
            }
            if (firstFrame2) {
                firstFrame2 = false;
            }
        }

        if (effectGO3 != null) {
            if (!firstFrame3) {
                ParticleEmitter emitter = effectGO3.GetComponent<ParticleEmitter>();
                if (emitter.particleCount <= 0) {
                    Destroy(effectGO3);
                    finished3 = true;
                }
            }
            if (firstFrame3) {
                firstFrame3 = false;
            }
        }

        if (effectGO4 != null) {
			// The streamers count as finished once 2 s have passed in total.
			if (timeSpent >= endTime4) {
	            finished4 = true;
			}
        }

        yield return null;
    }
	
	// Waits half a second more, then removes everything left, streamers included.
	yield return YieldCache.WaitForHalfSecond;
	GameObjectUtils.DestroyAllChildren(m_deleter);
}
	
}
