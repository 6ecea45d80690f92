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
		Transform transform = base.transform.FindChild("PaintGloop");
		if (transform != null)
		{
			Transform transform2 = transform.FindChild("Bone1");
			if (transform2 != null)
			{
				Vector3 position = transform2.position;
				Vector3 vector = transform2.rotation * Vector3.up;
				vector.y *= 16f;
				vector.Normalize();
				int num = 32;
				for (int i = 0; i < num; i++)
				{
					Vector3 vector2 = position;
					vector2 += RandomTables.InsideUnitSphere * 0.1f;
					Vector3 vector3 = vector;
					vector3 *= RandomTables.Value * 1.5f + 2f;
					vector3 += RandomTables.InsideUnitSphere * 0.75f;
					vector3 *= 1.05f;
					float num2 = ((float)i + 0.5f) / (float)num;
					num2 = num2 * 0.5f + 0.5f;
					vector3 *= num2;
					float size = RandomTables.Value * 0.04f + 0.085f;
					float lifeTime = RandomTables.Value * 0.4f + 0.8f;
					float startRotation = RandomTables.Value * 360f;
					float angularVelocity = (RandomTables.Value - 0.5f) * 100f;
					this.m_particleSys.Emit(vector2, vector3, size, lifeTime, this.m_colour, startRotation, angularVelocity);
				}
			}
		}
	}
}
