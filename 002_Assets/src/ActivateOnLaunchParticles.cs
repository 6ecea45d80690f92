using UnityEngine;

// A simple script for activating particles on launch,
// was used for replay launch effects, left it here cause it might be handy
// for future stuff

// Attach this to an object that has a particle emitter

[RequireComponent (typeof (ParticleEmitter))]
[AddComponentMenu ("Graphics/Activate On Launch Particles")]

public class ActivateOnLaunchParticles : MonoBehaviour {

	// Send the ActivateOnLaunch_Replay command to this gameobject to activate the particles
	public void ActivateOnLaunch_Replay()
	{
		particleEmitter.ClearParticles();
	}
}
