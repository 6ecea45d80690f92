/*
 * Sprays a burst of paint particles from the PaintGloop child's Bone1, through the ParticleSys on
 * m_particleEmitter's object. Start must have run first.
 */
using UnityEngine;

public class PaintEmitter : MonoBehaviour
{
	private Vector3 m_pos;

	private Vector3 m_vel;

	private ParticleSys m_particleSys;

	public ParticleEmitter m_particleEmitter;

	public Color m_colour;

	private void Start()
	{
		this.m_particleSys = this.m_particleEmitter.gameObject.GetComponent<ParticleSys>();
	}

	private void Update()
	{
	}

	private void EmitPressedEffect()
	{
		Transform gloop = base.transform.FindChild("PaintGloop");
		if (gloop != null)
		{
			Transform bone = gloop.FindChild("Bone1");
			if (bone != null)
			{
				Vector3 position = bone.position;
				Vector3 direction = bone.rotation * Vector3.up;
				// Scaling y by 16 before normalising tilts the spray toward vertical. A bone up of
				// (1,0.1,0) becomes (1,1.6,0), about 58 degrees above horizontal.
				direction.y *= 16f;
				direction.Normalize();
				int numParticles = 32;
				for (int i = 0; i < numParticles; i++)
				{
					Vector3 emitPosition = position;
					emitPosition += RandomTables.InsideUnitSphere * 0.1f;
					Vector3 emitVelocity = direction;
					emitVelocity *= RandomTables.Value * 1.5f + 2f;
					emitVelocity += RandomTables.InsideUnitSphere * 0.75f;
					emitVelocity *= 1.05f;
					// Speed ramps with the index: 0.5 + 0.5*(i+0.5)/32 runs from about 0.51 for
					// the first particle to about 0.99 for the last.
					float spread = ((float)i + 0.5f) / (float)numParticles;
					spread = spread * 0.5f + 0.5f;
					emitVelocity *= spread;
					float size = RandomTables.Value * 0.04f + 0.085f;
					float lifeTime = RandomTables.Value * 0.4f + 0.8f;
					float startRotation = RandomTables.Value * 360f;
					float angularVelocity = (RandomTables.Value - 0.5f) * 100f;
					this.m_particleSys.Emit(emitPosition, emitVelocity, size, lifeTime, this.m_colour, startRotation, angularVelocity);
				}
			}
		}
	}
}
