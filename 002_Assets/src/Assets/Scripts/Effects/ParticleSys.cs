/*
 * Simulates and draws a particle effect as one quad mesh, reading its settings from legacy Unity
 * ParticleEmitter, ParticleAnimator and ParticleRenderer components on a prefab or on this object.
 * Start sizes the fixed arrays and the index buffer. Each LateUpdate then emits on a timer, ages
 * or removes live particles, and writes four vertices per particle, plus UVs and colours when
 * those are animated. It then submits the live range through a BypassRenderer for the current
 * camera. Live particles stay packed at the front of m_particles, and Emit can also be called
 * directly, returning ids for SetParticleData when MaintainIds is on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Sequential layout because arrays of this struct are passed by reference to the native functions
/// below, so this field order is the memory layout they receive; reordering or adding fields
/// changes what they see.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ParticleSysParticle
{
	public Vector3	m_pos;
	public Vector3	m_vel;
	/// <summary>
	/// Radians; Emit converts from degrees.
	/// </summary>
	public float	m_rotation;
	public float	m_angularVelocity;
	/// <summary>
	/// Remaining lifetime in seconds, reduced by the timestep each frame; at or below zero the
	/// particle is removed.
	/// </summary>
	public float	m_energy;
	/// <summary>
	/// One over the starting energy, so 1 - m_energy * this is the particle's age from 0 to 1, used
	/// to pick a sprite frame.
	/// </summary>
	public float	m_startEnergyRecip;
	/// <summary>
	/// Half the emitted size; the animator's size growth multiplies it every frame.
	/// </summary>
	public float	m_halfSize;
	/// <summary>
	/// m_rightX and m_rightY hold cos and -sin of m_rotation and are recomputed only when the
	/// rotation changes.
	/// </summary>
	public float	m_rightX;
	public float	m_rightY;
	public Color	m_colour;
};

[AddComponentMenu("Graphics/Particle System")]
public class ParticleSys : MonoBehaviour
{
	/// <summary>
	/// Both this enum and ParticleRenderMode are compared through one int in
	/// LateUpdate_BuildVertices; NoOverride defers to the ParticleRenderer.
	/// </summary>
	public enum OverrideRenderMode
	{
		NoOverride		= 0,
		SolidStretch	= 100,
	};


	/// <summary>
	/// When set, emitter, animator and renderer are read from this object and left enabled;
	/// otherwise they are read from this object, and its emitter and renderer are disabled.
	/// </summary>
	public GameObject		m_unityParticlePrefab;
	/// <summary>
	/// Zero or less lets Start derive the capacity from the emitter.
	/// </summary>
	public int				m_maxParticles;
	/// <summary>
	/// When false every particle's m_colour is white, though the vertex colours Emit writes still
	/// use the passed colour.
	/// </summary>
	public bool				m_combineColours;
	public OverrideRenderMode	m_overrideRenderMode;
	public float			m_angularVelocity;
	/// <summary>
	/// Per-axis radius of the random spawn offset used by automatic emission.
	/// </summary>
	public Vector3			m_ellipsoid;

	private BypassRenderer	m_renderer;
	private BypassMaterial	m_material;
	private BypassMesh		m_mesh;
	/// <summary>
	/// Capacity copied at the end of Start; Emit checks this instead of the public field, so a
	/// later change to m_maxParticles cannot index past m_particles.
	/// </summary>
	private int				m_maxParticlesCheck;
	private ParticleSysParticle[]	m_particles;
	/// <summary>
	/// Live particles occupy slots 0 to m_numParticles-1 with no gaps.
	/// </summary>
	private int				m_numParticles;

	//These members used if IDs are required
	private bool						m_maintainIds;
	/// <summary>
	/// Ids from Emit to current slots; entries are dropped or remapped as particles die and slots
	/// move.
	/// </summary>
	private Dictionary<int, int>		m_idToIndexMap;
	/// <summary>
	/// Only increases, so ids are never reused.
	/// </summary>
	private int							m_nextId;

	// Particle Animator
	private ParticleEmitter m_particleEmitter;
	private ParticleAnimator m_particleAnimator;
	private ParticleRenderer m_particleRenderer;
	private Rigidbody m_rigidbody;
	private bool m_animateColour;
	private Color[] m_colourAnimation;
	/// <summary>
	/// Time until the next automatic emission; negative when one or more emissions are overdue.
	/// </summary>
	private float m_emitTime;

	// Animated material
	int				m_numFramesX = 1;
	int				m_numFrames = 1;	// Number of frames in the sprite
	/// <summary>
	/// Frames advanced over one full lifetime: total frames times animation cycles.
	/// </summary>
	float			m_frameScale = 1;	// Scale applied to normalised life before modulo operation
	float			m_numFramesXRecip = 1.0f;
	float			m_numFramesYRecip = 1.0f;

	// These members created on initialisation
	private Camera			m_camera;
	/// <summary>
	/// Set whenever m_colours changes, so the mesh colour upload is skipped otherwise.
	/// </summary>
	private bool			m_coloursUpdated;
	private Vector3[]		m_vertices;
	private Vector2[]		m_texCoords;
	private Color[]			m_colours;


	/// <summary>
	/// Allocates every array that Emit and LateUpdate index, so it must run before either.
	/// </summary>
	void Start()
	{
		if( m_unityParticlePrefab!=null )
		{
			// Extract particle animator from separate game object
			m_particleEmitter = m_unityParticlePrefab.GetComponent<ParticleEmitter>();
			m_particleAnimator = m_unityParticlePrefab.GetComponent<ParticleAnimator>();
			m_particleRenderer = m_unityParticlePrefab.GetComponent<ParticleRenderer>();
		}
		else
		{
			// Extract particle animator locally
			m_particleEmitter = GetComponent<ParticleEmitter>();
			m_particleAnimator = GetComponent<ParticleAnimator>();
			m_particleRenderer = GetComponent<ParticleRenderer>();

			// Disable components after extraction
			if( m_particleEmitter != null )
			{
				m_particleEmitter.enabled = false;
			}
			if( m_particleRenderer != null )
			{
				m_particleRenderer.enabled = false;
			}
		}

		// Find rigid body attached to a parent (particle system is often a child of something else)
		Transform  transform = this.transform;
		// Walks up the parents until one with a Rigidbody is found; its velocity is used when
		// emitting.
		m_rigidbody = transform.rigidbody;
		while( m_rigidbody==null && transform.parent!=null )
		{
			m_rigidbody = transform.parent.rigidbody;
			transform = transform.parent;
		}

		// Check whether animation is used
		if( m_particleAnimator!=null )
		{
			if( m_particleAnimator.doesAnimateColor )
			{
				m_animateColour = true;
				m_colourAnimation = m_particleAnimator.colorAnimation;
			}
		}

		// Get UV animation settings
		if( m_particleRenderer!=null )
		{
			m_numFramesX = m_particleRenderer.uvAnimationXTile;
			m_numFrames = m_particleRenderer.uvAnimationXTile * m_particleRenderer.uvAnimationYTile;
			m_frameScale = m_numFrames * m_particleRenderer.uvAnimationCycles;
			m_numFramesXRecip = 1.0f / m_numFramesX;
			m_numFramesYRecip = 1.0f / m_particleRenderer.uvAnimationYTile;
		}

		// Create material
		if( m_particleRenderer!=null )
		{
			var sharedMat = m_particleRenderer.sharedMaterial;
			m_material = sharedMat ? new BypassMaterial(sharedMat) : null;
		}

		// Determine number of particles
		if( m_maxParticles <= 0 && m_particleEmitter!=null)
		{
			// Enough for emitting at the top rate over the longest lifetime, plus one; e.g.
			// maxEnergy 2 and maxEmission 10 give 21.
			m_maxParticles = Mathf.CeilToInt(m_particleEmitter.maxEnergy * m_particleEmitter.maxEmission) + 1;
		}
		m_particles = new ParticleSysParticle[m_maxParticles];

		// Create ID map
		if( m_maintainIds )
		{
			// Created only when MaintainIds was called before Start.
			m_idToIndexMap = new Dictionary<int, int>();
		}

		uint	numParticles	= (uint)m_maxParticles;
		uint	numVerts		= numParticles*4;

		m_mesh = new BypassMesh();
		m_vertices	= new Vector3[numVerts];
		m_texCoords	= new Vector2[numVerts];
		m_colours	= new Color[numVerts];

		// A single frame never changes its UVs, so they are written once here and LateUpdate never
		// rebuilds them.
		if( m_numFrames==1 )
		{
			uint vi = 0;
			for( int i = 0; i < m_maxParticles; ++i )
			{
				// Per quad: vertex 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right in
				// texture space.
				m_texCoords[vi].x = 0;m_texCoords[vi].y = 1;vi++;
				m_texCoords[vi].x = 1;m_texCoords[vi].y = 1;vi++;
				m_texCoords[vi].x = 0;m_texCoords[vi].y = 0;vi++;
				m_texCoords[vi].x = 1;m_texCoords[vi].y = 0;vi++;
			}
			m_mesh.uv = m_texCoords;
		}

		// Two triangles per quad, (0,1,2) and (2,1,3), for the whole capacity; LateUpdate draws
		// only the first m_numParticles*6 indices.
		ushort[]	indices = new ushort[numParticles*6];
		for (uint i = 0; i != numParticles; ++i)
		{
			indices[i*6]	= (ushort)(i*4);
			indices[i*6+1]	= (ushort)(i*4+1);
			indices[i*6+2]	= (ushort)(i*4+2);
			indices[i*6+3]	= (ushort)(i*4+2);
			indices[i*6+4]	= (ushort)(i*4+1);
			indices[i*6+5]	= (ushort)(i*4+3);
		}
		m_mesh.triangles = indices;

		// Copy max particles to check value, to ensure we never exceed the allowed number of particles
		m_maxParticlesCheck = m_maxParticles;
	}

	/// <summary>
	/// Appends one particle after the live range and returns its id, or -1 when full or when ids
	/// are not kept; angles are in degrees and energy is lifetime in seconds.
	/// </summary>
	public int Emit(Vector3 _pos, Vector3 _vel, float _size, float _energy, Color _colour, float _rotation, float _angularVelocity)
	{
		// Don't exceed the maximum number of particles
		if( m_numParticles >= m_maxParticlesCheck )
		{
			return -1;
		}

		int			particleIndex = m_numParticles;
		m_particles[particleIndex].m_pos				= _pos;
		m_particles[particleIndex].m_vel				= _vel;
		m_particles[particleIndex].m_energy				= _energy;
		m_particles[particleIndex].m_rotation			= _rotation * Mathf.Deg2Rad;
		m_particles[particleIndex].m_angularVelocity	= _angularVelocity * Mathf.Deg2Rad;
		m_particles[particleIndex].m_colour				= m_combineColours ? _colour : Color.white;
		m_particles[particleIndex].m_startEnergyRecip	= 1.0f / _energy;
		m_particles[particleIndex].m_halfSize			= _size*0.5f;
		m_particles[particleIndex].m_rightX = Mathf.Cos(m_particles[particleIndex].m_rotation);
		m_particles[particleIndex].m_rightY = -Mathf.Sin(m_particles[particleIndex].m_rotation);

		// Pack in vertex colours if no animation required
		if( !m_animateColour )
		{
			// Each particle owns four consecutive vertices starting at slot*4; with colour
			// animation on, these are rewritten every frame instead.
			uint		vi = (uint)( particleIndex << 2 );
			m_colours[vi++] = _colour;
			m_colours[vi++] = _colour;
			m_colours[vi++] = _colour;
			m_colours[vi++] = _colour;
			m_coloursUpdated = true;
		}

		m_numParticles++;
		if( m_maintainIds )
		{
			int		id = m_nextId;
			// Dictionary.Add throws on a duplicate key, which does not arise here since m_nextId
			// only grows.
			m_idToIndexMap.Add(id, particleIndex);
			m_nextId++;
			return id;
		}
		else
		{
			return -1;
		}
	}

	/// <summary>
	/// Returns false for an unknown id, which includes particles that have died, since their
	/// entries are removed.
	/// </summary>
	public bool SetParticleData(int _id, Vector3 _pos)
	{
		int		index = -1;
		if( m_idToIndexMap.TryGetValue(_id, out index) )
		{
			if( index==-1 )
			{
				return false;
			}
			m_particles[index].m_pos = _pos;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Prefers MainCamera.Get and falls back to the first entry of Camera.allCameras; the renderer
	/// is fetched again only when the chosen camera changes.
	/// </summary>
	void LateUpdate()
	{
		var camera = MainCamera.Get;
		if( camera==null )
		{
			var cameras = Camera.allCameras;
			if( cameras.Length>0 )
			{
				camera = cameras[0];
			}
		}
		if( camera != m_camera )
		{
			m_camera = camera;
			m_renderer = BypassRendererBase.Get(m_camera);
		}

		// Without a material or camera nothing is simulated, so particles neither age nor move.
		if( m_material != null && m_camera != null)
		{
			float	timeStep = Time.deltaTime;

			// Emitting and removal must finish before vertices are built, so the count used for
			// building and for DrawRange is the same.
			LateUpdate_EmitParticles(timeStep);
			LateUpdate_UpdateParticles(timeStep);
			LateUpdate_BuildVertices();
			if( m_numFrames != 1 )
			{
				LateUpdate_BuildUVs();
			}
			if( m_animateColour )
			{
				LateUpdate_BuildColours();
				m_coloursUpdated = true;
			}

			if ( m_numParticles > 0 )
			{
				m_mesh.vertices	= m_vertices;
				if( m_numFrames != 1 )
				{
					m_mesh.uv = m_texCoords;
				}
				if( m_coloursUpdated )
				{
					m_mesh.colors	= m_colours;
					m_coloursUpdated = false;
				}
				// Six indices per live particle; capacity past m_numParticles is not drawn.
				m_renderer.DrawRange(m_mesh, m_material, 0, (uint)(m_numParticles*6));
			}
		}
	}

	/// <summary>
	/// Emits at a fixed interval set by the mean of minEmission and maxEmission; e.g. 10 and 30
	/// give 0.05 s, so from 0 a 0.12 s frame goes to -0.12 and emits at -0.12, -0.07 and -0.02,
	/// stopping at 0.03.
	/// </summary>
	void LateUpdate_EmitParticles(float timeStep)
	{
		if( m_particleEmitter!=null && m_particleEmitter.emit )
		{
			m_emitTime -= timeStep;
			while( m_emitTime <= 0.0f )
			{
				// Compute random position offset
				Vector3		position = transform.position;
				// The offset is scaled in world axes and is not rotated by the transform.
				Vector3		rndPositionOffset = UnityEngine.Random.insideUnitSphere;
				rndPositionOffset.x *= m_ellipsoid.x;
				rndPositionOffset.y *= m_ellipsoid.y;
				rndPositionOffset.z *= m_ellipsoid.z;
				position += rndPositionOffset;

				// Compute velocity
				Vector3		velocity = m_particleEmitter.worldVelocity;
				// Local velocity is turned into world space by the transform; worldVelocity is
				// used as is.
				velocity += transform.TransformDirection(m_particleEmitter.localVelocity);
				Vector3		rndVelocityOffset = UnityEngine.Random.insideUnitSphere;
				rndVelocityOffset.x *= m_particleEmitter.rndVelocity.x;
				rndVelocityOffset.y *= m_particleEmitter.rndVelocity.y;
				rndVelocityOffset.z *= m_particleEmitter.rndVelocity.z;
				velocity += rndVelocityOffset;

				// Add emitter velocity
				if( m_rigidbody!=null )
				{
					// Extrapolate position according to how long particle was generated before. This is
					// because we normally only update the emitter once per variable timestep, so we have
					// to guess when the particle was actually in the correct place between variable timesteps.
					position += m_rigidbody.velocity * -m_emitTime;

					// Add rigidbody velocity
					velocity += m_rigidbody.velocity * m_particleEmitter.emitterVelocityScale;
				}

				// Compute miscellaneous parameters
				float			size		= UnityEngine.Random.Range(m_particleEmitter.minSize, m_particleEmitter.maxSize);
				float			energy		= UnityEngine.Random.Range(m_particleEmitter.minEnergy, m_particleEmitter.maxEnergy);
				float			rotation	= 0.0f;
				if( m_particleEmitter.rndRotation )
				{
					rotation = UnityEngine.Random.Range(0.0f, 360.0f);
				}
				float			angVel	= m_angularVelocity;
				// Base angular velocity plus a random spread of up to rndAngularVelocity either
				// way, in degrees per second.
				angVel	+= UnityEngine.Random.Range(-m_particleEmitter.rndAngularVelocity, m_particleEmitter.rndAngularVelocity );

				// Emit
				Emit(position, velocity, size, energy, Color.white, rotation, angVel);
				m_emitTime += 1.0f / ((m_particleEmitter.minEmission + m_particleEmitter.maxEmission) * 0.5f);
			}
		}
	}

	[DllImport("GrappleRacerNative")]
	static extern void ParticleSys_BuildVertices_Billboard(out Vector3 o_vertices, ref ParticleSysParticle particles, uint numParticles, ref Vector3 cameraRight, ref Vector3 cameraUp);
	[DllImport("GrappleRacerNative")]
	static extern void ParticleSys_BuildVertices_Stretch(out Vector3 o_vertices, ref ParticleSysParticle particles, uint numParticles, ref Vector3 cameraForward, ref float velocityScale, ref float lengthScale);
	[DllImport("GrappleRacerNative")]
	static extern void ParticleSys_BuildColours(out Color o_colours, ref ParticleSysParticle _particles, uint _numParticles, ref Color _colourAnimation);
	[DllImport("GrappleRacerNative")]
	static extern uint ParticleSys_UpdateParticles(ref ParticleSysParticle _particles, uint numParticles, float timeStep, float velScale, float sizeScale, ref Vector3 force);


	/// <summary>
	/// Damping and size growth are raised to the timestep so their effect per second does not
	/// depend on frame rate; damping 0.5 gives 0.707 on each of two 0.5 s frames, 0.5 in all.
	/// </summary>
	void LateUpdate_UpdateParticles(float timeStep)
	{
		if( m_numParticles == 0 )
		{
			return;
		}

		// Get particle animator
		float				velScale = 1.0f;
		float				sizeScale = 1.0f;
		Vector3				force = Vector3.zero;
		if( m_particleAnimator != null )
		{
			velScale = Mathf.Pow(m_particleAnimator.damping, timeStep);
			sizeScale = Mathf.Pow(1.0f + m_particleAnimator.sizeGrow, timeStep);
			force = m_particleAnimator.force;
		}

		if( m_maintainIds == false )
		{
			// Without ids the native routine advances the packed array and its return value
			// becomes the live count.
			m_numParticles = (int)ParticleSys_UpdateParticles(ref m_particles[0], (uint)m_numParticles, timeStep, velScale, sizeScale, ref force);
		}
		else
		{
			// With ids the loop runs here, so the id map can follow particles as they move between
			// slots.
			Vector3				forceDT = force * timeStep;

			for( int i = 0; i < m_numParticles; ++i )
			{
				// Remove particles at end of life
				m_particles[i].m_energy -= timeStep;
				// Removal copies the last live particle into this slot so the array stays packed.
				if( m_particles[i].m_energy <= 0.0f )
				{
					if( m_maintainIds )
					{
						if( i < m_numParticles-1 )
						{
							int		from = m_numParticles-1;
							// Non-terminal particle - move last particle into this slot

							// Replace particle
							m_particles[i] = m_particles[from];
							if( !m_animateColour )
							{
								// Vertex colours are kept outside the particle struct, so the
								// moved particle's four colours are copied as well.
								Array.Copy(m_colours, from*4, m_colours, i*4, 4);
								m_coloursUpdated = true;
							}

							// Remove old key
							foreach( var idIndex in m_idToIndexMap )
							{
								// Linear search for the id at this slot; breaking right after
								// Remove means the enumeration does not continue past the change.
								if( idIndex.Value==i )
								{
									int		key = idIndex.Key;
									m_idToIndexMap.Remove(key);
									break;
								}
							}

							// Remap key from 'from' to 'to'
							foreach( var idIndex in m_idToIndexMap )
							{
								// The id that pointed at the last slot now points at i, where its
								// particle was copied.
								if( idIndex.Value==from )
								{
									int		key = idIndex.Key;
									m_idToIndexMap.Remove(key);
									m_idToIndexMap.Add(key, i);
									break;
								}
							}

							// Reset index, such that we process this particle again
							--i;
						}
						else
						{
							// Remove key
							foreach( var idIndex in m_idToIndexMap )
							{
								if( idIndex.Value==i )
								{
									int		key = idIndex.Key;
									m_idToIndexMap.Remove(key);
									break;
								}
							}
						}
						--m_numParticles;
					}
					else
					{
						// Non-terminal particle - move last particle into this slot
						if( i < m_numParticles-1 )
						{
							m_particles[i] = m_particles[m_numParticles-1];

							// Reset index, such that we process this particle again
							--i;
						}
						--m_numParticles;
					}
				}
				// Update particle
				else
				{
					// Force is added as acceleration times dt, damping is applied, then position
					// moves by the new velocity.
					m_particles[i].m_vel += forceDT;
					m_particles[i].m_vel *= velScale;
					m_particles[i].m_pos += m_particles[i].m_vel * timeStep;
					m_particles[i].m_halfSize *= sizeScale;

					// Update rotation
					if( m_particles[i].m_angularVelocity != 0.0f )
					{
						// cos and sin are recomputed only for spinning particles.
						m_particles[i].m_rotation += m_particles[i].m_angularVelocity * timeStep;
						m_particles[i].m_rightX = Mathf.Cos(m_particles[i].m_rotation);
						m_particles[i].m_rightY = -Mathf.Sin(m_particles[i].m_rotation);
					}
				}
			}
		}
	}

	void LateUpdate_BuildVertices()
	{
		// Defaults to 0, Billboard, which also covers every renderer mode other than Stretch and
		// HorizontalBillboard and the case of no renderer.
		int					renderMode = 0;
		if( m_overrideRenderMode != OverrideRenderMode.NoOverride )
		{
			renderMode = (int)m_overrideRenderMode;
		}
		else if( m_particleRenderer != null )
		{
			if( m_particleRenderer.particleRenderMode == ParticleRenderMode.Stretch ||
				m_particleRenderer.particleRenderMode == ParticleRenderMode.HorizontalBillboard )
			{
				renderMode = (int)m_particleRenderer.particleRenderMode;
			}
		}

		if( renderMode == (int)ParticleRenderMode.Billboard || renderMode == (int)ParticleRenderMode.HorizontalBillboard )
		{
			// For HorizontalBillboard the fixed world right and up axes are passed instead of the
			// camera's.
			bool			vertical = renderMode == (int)ParticleRenderMode.HorizontalBillboard;

			Vector3			cameraRight = Vector3.right;
			Vector3			cameraUp = Vector3.up;

			if( vertical==false )
			{
				// Get camera unit vectors
				Quaternion		cameraRotation = m_camera.transform.rotation;
				// Rotating the world axes by the camera rotation gives the camera's right and up
				// vectors.
				QuaternionUtils.QuaternionMul(ref cameraRight, ref cameraRotation);
				QuaternionUtils.QuaternionMul(ref cameraUp, ref cameraRotation);
			}

			// Generate vertices
			ParticleSys_BuildVertices_Billboard(out m_vertices[0], ref m_particles[0], (uint)m_numParticles, ref cameraRight, ref cameraUp);
		}
		else if( renderMode == (int)ParticleRenderMode.Stretch )
		{
			float			velocityScale	= m_particleRenderer.velocityScale * 0.5f;
			float			lengthScale		= m_particleRenderer.lengthScale;

			Vector3			cameraForward = Vector3.forward;
			Quaternion		cameraRotation = m_camera.transform.rotation;
			QuaternionUtils.QuaternionMul(ref cameraForward, ref cameraRotation);

			// Generate vertices
			ParticleSys_BuildVertices_Stretch(out m_vertices[0], ref m_particles[0], (uint)m_numParticles, ref cameraForward, ref velocityScale, ref lengthScale);
		}
		else if( renderMode == (int)OverrideRenderMode.SolidStretch )
		{
			// Halved because the quad extends stretch on both sides of the position, giving a full
			// length of speed*velocityScale + 2*lengthScale*halfSize.
			float			velocityScale	= m_particleRenderer.velocityScale * 0.5f;
			float			lengthScale		= m_particleRenderer.lengthScale;

			Vector3			cameraPosition	= m_camera.transform.position;

			uint			vo = (uint)0;
			// Each quad is built per particle: u runs across the motion, perpendicular to the view
			// ray, and normal runs along the velocity.
			for( int i = 0; i < m_numParticles; ++i )
			{
				// Get direction from camera to particle
				Vector3		cameraDir = Vector3.Normalize(m_particles[i].m_pos - cameraPosition);

				// Cross velocity and camera direction
				Vector3		normal = m_particles[i].m_vel;
				float		speed = normal.magnitude;
				normal *= 1.0f / speed;				// Normalise vector
				float		stretch = speed * velocityScale + lengthScale * m_particles[i].m_halfSize;
				Vector3		u = Vector3.Normalize(Vector3.Cross(normal, cameraDir));
				normal *= stretch;

				// Clamp velocity such that it fills the particle
				Vector3		v = Vector3.Cross(cameraDir, u);
				// If the along-motion extent in the v direction is under halfSize, normal is
				// pushed along v; e.g. halfSize 0.5 with a projection of 0.2 adds 0.3.
				float		nDotU = Vector3.Dot(normal, v);
				if( nDotU < (float)m_particles[i].m_halfSize )
				{
					normal += v * ((float)m_particles[i].m_halfSize - nDotU);
				}

				// Scale to world space
				u *= m_particles[i].m_halfSize;

				// Write to vertex buffer
				m_vertices[vo+0] = m_particles[i].m_pos + u + normal;
				m_vertices[vo+1] = m_particles[i].m_pos + u - normal;
				m_vertices[vo+2] = m_particles[i].m_pos - u + normal;
				m_vertices[vo+3] = m_particles[i].m_pos - u - normal;
				vo += 4;
			}
		}
	}

	/// <summary>
	/// Picks a sprite-sheet cell from each particle's age, with tiles left to right, then top to
	/// bottom; e.g. 4x2 tiles over one cycle make 8 frames, so age 0.4 gives floor(3.2) = 3, xTile
	/// 3, yTile 0, u 0.75 to 1, v 0.5 to 1.
	/// </summary>
	void LateUpdate_BuildUVs()
	{
		uint		vo = 0;
		for( int i = 0; i < m_numParticles; ++i )
		{
			float normalisedLife 		= 1.0f - (m_particles[i].m_energy * m_particles[i].m_startEnergyRecip);

			int frameIndex				= Mathf.FloorToInt(normalisedLife * m_frameScale);
			// Wraps the index when the animation cycles more than once per lifetime.
			frameIndex					%= m_numFrames;

			int							xTile = frameIndex % m_numFramesX;
			int							yTile = frameIndex / m_numFramesX;

			float						uMin = xTile * m_numFramesXRecip;
			float						vMax = 1.0f - yTile * m_numFramesYRecip;
			float						uMax = uMin + m_numFramesXRecip;
			float						vMin = vMax - m_numFramesYRecip;

			m_texCoords[vo + 0].x = uMin;
			m_texCoords[vo + 0].y = vMax;

			m_texCoords[vo + 1].x = uMax;
			m_texCoords[vo + 1].y = vMax;

			m_texCoords[vo + 2].x = uMin;
			m_texCoords[vo + 2].y = vMin;

			m_texCoords[vo + 3].x = uMax;
			m_texCoords[vo + 3].y = vMin;

			vo+=4;
		}
	}

	void LateUpdate_BuildColours()
	{
		if( m_numParticles > 0 )
		{
			// Runs only with colour animation on; the first element of m_colourAnimation is passed
			// so the native side receives the whole colour array.
			ParticleSys_BuildColours(out m_colours[0], ref m_particles[0], (uint)m_numParticles, ref m_colourAnimation[0]);
		}
	}

	/// <summary>
	/// Must be called before Start runs, since Start creates the id map only when this flag is
	/// already set.
	/// </summary>
	public void MaintainIds()
	{
		m_maintainIds = true;
	}
}
