// Stand-in for the Unity engine (UnityEngine, Unity 4 API): legacy particles (ParticleEmitter, ParticleAnimator, ParticleRenderer, Particle) and ParticleSystem (Shuriken).
// Particles are kept, not drawn; they only age with Time.time (energy counts down, they move by their velocity and die), checked whenever they are read or emitted.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Particle
	{
		Vector3 m_position;
		Vector3 m_velocity;
		float m_energy;
		float m_startEnergy;
		float m_size;
		float m_rotation;
		float m_angularVelocity;
		Color m_color;

		public Vector3 position { get { return m_position; } set { m_position = value; } }
		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }
		public float energy { get { return m_energy; } set { m_energy = value; } }
		public float startEnergy { get { return m_startEnergy; } set { m_startEnergy = value; } }
		public float size { get { return m_size; } set { m_size = value; } }
		public float rotation { get { return m_rotation; } set { m_rotation = value; } }
		public float angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }
		public Color color { get { return m_color; } set { m_color = value; } }
	}

	public class ParticleEmitter : Component
	{
		bool m_enabled = true;
		bool m_emit = true;
		float m_minSize = 0.1f;
		float m_maxSize = 0.1f;
		float m_minEnergy = 3.0f;
		float m_maxEnergy = 3.0f;
		float m_minEmission = 50.0f;
		float m_maxEmission = 50.0f;
		float m_emitterVelocityScale = 0.05f;
		Vector3 m_worldVelocity;
		Vector3 m_localVelocity;
		Vector3 m_rndVelocity;
		bool m_useWorldSpace = true;
		bool m_rndRotation;
		float m_rndAngularVelocity;
		Particle[] m_particles = new Particle[0];
		float m_ageTime;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool emit { get { return m_emit; } set { m_emit = value; } }
		public float minSize { get { return m_minSize; } set { m_minSize = value; } }
		public float maxSize { get { return m_maxSize; } set { m_maxSize = value; } }
		public float minEnergy { get { return m_minEnergy; } set { m_minEnergy = value; } }
		public float maxEnergy { get { return m_maxEnergy; } set { m_maxEnergy = value; } }
		public float minEmission { get { return m_minEmission; } set { m_minEmission = value; } }
		public float maxEmission { get { return m_maxEmission; } set { m_maxEmission = value; } }
		public float emitterVelocityScale { get { return m_emitterVelocityScale; } set { m_emitterVelocityScale = value; } }
		public Vector3 worldVelocity { get { return m_worldVelocity; } set { m_worldVelocity = value; } }
		public Vector3 localVelocity { get { return m_localVelocity; } set { m_localVelocity = value; } }
		public Vector3 rndVelocity { get { return m_rndVelocity; } set { m_rndVelocity = value; } }
		public bool useWorldSpace { get { return m_useWorldSpace; } set { m_useWorldSpace = value; } }
		public bool rndRotation { get { return m_rndRotation; } set { m_rndRotation = value; } }
		public float rndAngularVelocity { get { return m_rndAngularVelocity; } set { m_rndAngularVelocity = value; } }

		public int particleCount
		{
			get
			{
				Age();
				return m_particles.Length;
			}
		}

		public Particle[] particles
		{
			get
			{
				Age();
				return (Particle[])m_particles.Clone();
			}
			set
			{
				Age();
				List<Particle> alive = new List<Particle>();
				if (value != null)
					foreach (Particle p in value)
						if (p.energy > 0.0f)
							alive.Add(p);
				m_particles = alive.ToArray();
			}
		}

		void Age()
		{
			float now = Time.time;
			float dt = now - m_ageTime;
			m_ageTime = now;
			if (dt <= 0.0f || m_particles.Length == 0)
				return;
			List<Particle> alive = new List<Particle>(m_particles.Length);
			foreach (Particle particle in m_particles)
			{
				Particle p = particle;
				p.energy -= dt;
				if (p.energy <= 0.0f)
					continue;
				p.position += p.velocity * dt;
				p.rotation += p.angularVelocity * dt;
				alive.Add(p);
			}
			m_particles = alive.ToArray();
		}

		void Add(Particle[] _particles)
		{
			Age();
			Particle[] all = new Particle[m_particles.Length + _particles.Length];
			m_particles.CopyTo(all, 0);
			_particles.CopyTo(all, m_particles.Length);
			m_particles = all;
		}

		public void ClearParticles()
		{
			m_particles = new Particle[0];
			m_ageTime = Time.time;
		}

		public void Emit(Vector3 _pos, Vector3 _velocity, float _size, float _energy, Color _color)
		{
			Emit(_pos, _velocity, _size, _energy, _color, 0.0f, 0.0f);
		}

		public void Emit(Vector3 _pos, Vector3 _velocity, float _size, float _energy, Color _color, float _rotation, float _angularVelocity)
		{
			Particle p = new Particle();
			p.position = _pos;
			p.velocity = _velocity;
			p.size = _size;
			p.energy = _energy;
			p.startEnergy = _energy;
			p.color = _color;
			p.rotation = _rotation;
			p.angularVelocity = _angularVelocity;
			Add(new Particle[] { p });
		}
	}

	public sealed class ParticleAnimator : Component
	{
		bool m_doesAnimateColor = true;
		Color[] m_colorAnimation = new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white };
		float m_damping = 1.0f;
		float m_sizeGrow;
		Vector3 m_force;

		public bool doesAnimateColor { get { return m_doesAnimateColor; } set { m_doesAnimateColor = value; } }
		public Color[] colorAnimation { get { return (Color[])m_colorAnimation.Clone(); } set { m_colorAnimation = value == null ? new Color[0] : (Color[])value.Clone(); } }
		public float damping { get { return m_damping; } set { m_damping = value; } }
		public float sizeGrow { get { return m_sizeGrow; } set { m_sizeGrow = value; } }
		public Vector3 force { get { return m_force; } set { m_force = value; } }
	}

	public enum ParticleRenderMode
	{
		Billboard = 0,
		SortedBillboard = 2,
		Stretch = 3,
		HorizontalBillboard = 4,
		VerticalBillboard = 5,
	}

	public sealed class ParticleRenderer : Renderer
	{
		ParticleRenderMode m_particleRenderMode = ParticleRenderMode.Billboard;
		float m_lengthScale = 2.0f;
		float m_velocityScale;
		int m_uvAnimationXTile = 1;
		int m_uvAnimationYTile = 1;
		float m_uvAnimationCycles = 1.0f;

		public ParticleRenderMode particleRenderMode { get { return m_particleRenderMode; } set { m_particleRenderMode = value; } }
		public float lengthScale { get { return m_lengthScale; } set { m_lengthScale = value; } }
		public float velocityScale { get { return m_velocityScale; } set { m_velocityScale = value; } }
		public int uvAnimationXTile { get { return m_uvAnimationXTile; } set { m_uvAnimationXTile = value; } }
		public int uvAnimationYTile { get { return m_uvAnimationYTile; } set { m_uvAnimationYTile = value; } }
		public float uvAnimationCycles { get { return m_uvAnimationCycles; } set { m_uvAnimationCycles = value; } }
	}

	// Shuriken: keeps its settings and play state; emitted particles live startLifetime seconds of Time.time (no continuous emission is simulated).
	public sealed class ParticleSystem : Component
	{
		bool m_playOnAwake = true;
		bool m_started;
		bool m_playing;
		float m_duration = 5.0f;
		float m_emissionRate = 10.0f;
		Color m_startColor = Color.white;
		float m_startLifetime = 5.0f;
		int m_maxParticles = 1000;
		float[] m_deathTimes = new float[0];

		public bool playOnAwake { get { return m_playOnAwake; } set { m_playOnAwake = value; } }
		public bool isPlaying { get { return m_started ? m_playing : m_playOnAwake; } }
		public float duration { get { return m_duration; } }
		public float emissionRate { get { return m_emissionRate; } set { m_emissionRate = value; } }
		public Color startColor { get { return m_startColor; } set { m_startColor = value; } }
		public float startLifetime { get { return m_startLifetime; } set { m_startLifetime = value; } }

		public int particleCount
		{
			get
			{
				float now = Time.time;
				int alive = 0;
				foreach (float t in m_deathTimes)
					if (t > now)
						++alive;
				if (alive != m_deathTimes.Length)
				{
					float[] times = new float[alive];
					alive = 0;
					foreach (float t in m_deathTimes)
						if (t > now)
							times[alive++] = t;
					m_deathTimes = times;
				}
				return alive;
			}
		}

		ParticleSystem[] Systems(bool _withChildren)
		{
			return _withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		public void Play() { Play(true); }

		public void Play(bool _withChildren)
		{
			foreach (ParticleSystem system in Systems(_withChildren))
			{
				system.m_started = true;
				system.m_playing = true;
			}
		}

		public void Stop() { Stop(true); }

		public void Stop(bool _withChildren)
		{
			foreach (ParticleSystem system in Systems(_withChildren))
			{
				system.m_started = true;
				system.m_playing = false;
			}
		}

		public void Emit(int _count)
		{
			EmitFor(_count, m_startLifetime);
		}

		void EmitFor(int _count, float _lifetime)
		{
			int alive = particleCount;
			int count = Math.Min(_count, m_maxParticles - alive);
			if (count <= 0)
				return;
			float[] times = new float[alive + count];
			m_deathTimes.CopyTo(times, 0);
			for (int i = alive; i < times.Length; ++i)
				times[i] = Time.time + _lifetime;
			m_deathTimes = times;
		}
	}
}
