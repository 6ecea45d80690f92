/*
 * Keeps one root object at the top of the scene hierarchy that owns a single instance of each
 * particle prefab. Get finds that root by path or creates it. GetEmitter instantiates a prefab the
 * first time it is requested, parents it under the root and caches its emitter by the prefab's
 * instance ID, returning the cached emitter after that.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Graphics/Shared Particles")]
public class SharedParticles : MonoBehaviour {
	private static readonly string c_sharedParticleSystemsName = "__SharedParticleSystems";
	private static readonly string c_sharedParticleSystemsFind = "/" + c_sharedParticleSystemsName;
	
	private Dictionary<int, ParticleEmitter> m_emitters = new Dictionary<int, ParticleEmitter>();
	
	// API
	public ParticleEmitter GetEmitter(GameObject _prefab) {
		if (_prefab == null) {
			return null;
		}
		int id = _prefab.GetInstanceID();
		
		if (m_emitters.ContainsKey(id)) {
			return m_emitters[id];
		}
		
		// Create an instance
		GameObject go = (GameObject)Object.Instantiate(_prefab);
		go.transform.parent = this.transform;
		
		// Store emitter
		ParticleEmitter emitter = go.particleEmitter;
		// Automatic emission is off, so particles appear only when callers emit them explicitly.
		emitter.emit = false;
		m_emitters[id] = emitter;
		
		return emitter;
	}
	
	public static SharedParticles Get() {
		GameObject go = GameObject.Find(c_sharedParticleSystemsFind);
		if (go == null) {
			go = new GameObject(c_sharedParticleSystemsName);
			go.AddComponent<SharedParticles>();
		}
		return go.GetComponent<SharedParticles>();
	}
}
