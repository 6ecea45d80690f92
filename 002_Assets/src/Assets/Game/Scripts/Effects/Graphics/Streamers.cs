/*
 * Simulates a burst of ribbon-like streamers as chains of particles and draws them as one mesh
 * each frame while a material and camera are available. Start gives every streamer a colour, spin
 * and launch velocity, fills two particle buffers, and builds the UV, colour and index data once.
 * LateUpdate picks a camera and advances the simulation at a fixed rate through a native call. A
 * second native call then rebuilds vertex positions and normals, blended between the previous and
 * current buffers, before drawing. The two particle arrays swap roles after each step, so
 * m_particles holds the newest state and m_particlesOld the one before it.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

[AddComponentMenu("Graphics/Streamers")]
public class Streamers : MonoBehaviour
{
	private void Start()
	{
		// The camera object is looked up by name and created only if absent, so several streamer
		// effects share one camera.
		GameObject cameraObject = GameObject.Find("Streamer Camera");
		if (cameraObject == null)
		{
			cameraObject = new GameObject("Streamer Camera");
			cameraObject.AddComponent<Camera>();
		}
		this.m_streamerCamera = cameraObject.GetComponent<Camera>();
		Renderer rendererComponent = base.GetComponent<Renderer>();
		if (rendererComponent != null)
		{
			Material sharedMaterial = rendererComponent.sharedMaterial;
			// Without a renderer or shared material m_material stays null, and LateUpdate then
			// skips simulation and drawing.
			this.m_material = ((!sharedMaterial) ? null : new BypassMaterial(sharedMaterial));
		}
		// Particles start at the object's current world position, and the transform is then reset
		// to origin and identity.
		Vector3 startPosition = base.transform.position;
		base.transform.position = Vector3.zero;
		base.transform.rotation = Quaternion.identity;
		this.m_fixedTimeStep = 1f / this.m_updateRate;
		this.m_streamers = new StreamerStructs.Streamer[this.m_numStreamers];
		// Particles are stored streamer by streamer: streamer i owns the block starting at i *
		// m_numParticlesPerStreamer.
		this.m_particles = new StreamerStructs.StreamerParticle[this.m_numStreamers * this.m_numParticlesPerStreamer];
		this.m_particlesOld = new StreamerStructs.StreamerParticle[this.m_numStreamers * this.m_numParticlesPerStreamer];
		for (int i = 0; i < this.m_streamers.Length; i++)
		{
			bool hasColour = false;
			if (this.m_streamerColours != null && this.m_streamerColours.Length > 0)
			{
				this.m_streamers[i].m_colour = this.m_streamerColours[UnityEngine.Random.Range(0, this.m_streamerColours.Length)];
				hasColour = true;
			}
			if (!hasColour)
			{
				// The random colour's channels sum to 2. For example, red 0.7 leaves 1.3, a green
				// draw of 0.5 gives 0.65, and blue takes the remaining 0.65.
				float remaining = 2f;
				float red = UnityEngine.Random.value;
				remaining -= red;
				float green = UnityEngine.Random.value * remaining;
				remaining -= green;
				float blue = remaining;
				this.m_streamers[i].m_colour = new Color(red, green, blue, 1f);
			}
			this.m_streamers[i].m_spinRate = this.m_spinRate + (UnityEngine.Random.value - 0.5f) * this.m_spinRandom;
			Vector3 velocity = Vector3.zero;
			// Each streamer draws x from its own slice of [0, 1] before mapping to [-1, 1], which
			// spreads the streamers evenly. With 16 streamers, streamer 0 gets x in [-1, -0.875].
			float rangeStart = (float)i / (float)this.m_streamers.Length;
			float rangeEnd = (float)(i + 1) / (float)this.m_streamers.Length;
			velocity.x = UnityEngine.Random.value * (rangeEnd - rangeStart) + rangeStart;
			velocity.x = velocity.x * 2f - 1f;
			bool valid = false;
			int attempts = 6;
			while (!valid && attempts > 0)
			{
				// y and z are sampled inside a circle of radius sqrt(1 - x²), so the direction
				// lies within the unit ball, and the clamp keeps the root positive at x = ±1. Up
				// to six draws try for an x-z length above 0.05, and the last draw is kept either
				// way.
				float radius = Mathf.Sqrt(Mathf.Max(1f - velocity.x * velocity.x, 1E-06f));
				Vector2 circle = UnityEngine.Random.insideUnitCircle * radius;
				velocity.y = circle.x;
				velocity.z = circle.y;
				Vector2 horizontal = new Vector2(velocity.x, velocity.z);
				valid = (horizontal.magnitude > 0.05f);
				attempts--;
			}
			if (this.m_absVelZ)
			{
				velocity.z = -Mathf.Abs(velocity.z);
			}
			// The direction is stretched per axis by the ellipse scales; with the default zero
			// scale only m_velocityYAdd remains.
			velocity.x *= this.m_velocityRandomEllipse.x;
			velocity.y *= this.m_velocityRandomEllipse.y;
			velocity.z *= this.m_velocityRandomEllipse.z;
			velocity.y += this.m_velocityYAdd;
			// Two tangents perpendicular to the velocity form a plane, and the normal is a random
			// unit direction in it, shared by all particles of the streamer.
			Vector3 tangentA = Vector3.Cross(velocity.normalized, Vector3.right).normalized;
			Vector3 tangentB = Vector3.Cross(tangentA, velocity.normalized).normalized;
			Vector2 direction = UnityEngine.Random.insideUnitCircle.normalized;
			Vector3 normal = tangentA * direction.x + tangentB * direction.y;
			int particleIndex = i * this.m_numParticlesPerStreamer;
			int p = 0;
			while (p != this.m_numParticlesPerStreamer)
			{
				// Speed falls from full at the head (t = 0) to zero at the last particle. With
				// power 2 and 16 particles, particle 5 has t = 1/3 and keeps (2/3)² ≈ 0.44 of the
				// velocity.
				float t = (float)p / (float)(this.m_numParticlesPerStreamer - 1);
				this.m_particles[particleIndex].m_pos = startPosition;
				this.m_particles[particleIndex].m_vel = velocity * Mathf.Pow(1f - t, this.m_particleVelocityDistributionPower);
				this.m_particles[particleIndex].m_normal = normal;
				this.m_particles[particleIndex].m_tangent = Vector3.zero;
				// Both buffers start identical, so the first blended frame has no jump.
				this.m_particlesOld[particleIndex] = this.m_particles[particleIndex];
				p++;
				particleIndex++;
			}
		}
		uint segmentsPerStreamer = (uint)(this.m_numParticlesPerStreamer - 1);
		// Each particle becomes two vertices, one per ribbon edge. The defaults give 512 vertices,
		// 15 segments per streamer, 240 segments and 1440 indices.
		uint vertexCount = (uint)(this.m_numStreamers * this.m_numParticlesPerStreamer * 2);
		uint segmentCount = (uint)this.m_numStreamers * segmentsPerStreamer;
		this.m_numIndices = segmentCount * 6u;
		this.m_mesh = new BypassMesh();
		this.m_vertices = new Vector3[vertexCount];
		this.m_normals = new Vector3[vertexCount];
		Vector2[] uvs = new Vector2[vertexCount];
		uint uvIndex = 0u;
		for (int s = 0; s < this.m_streamers.Length; s++)
		{
			for (int p = 0; p < this.m_numParticlesPerStreamer; p++)
			{
				// U is 0 on one edge and 1 on the other, and V runs from 0 at the head to 1 at the
				// tail.
				float v = (float)p / (float)(this.m_numParticlesPerStreamer - 1);
				uvs[uvIndex].x = 0f;
				uvs[uvIndex].y = v;
				uvIndex += 1u;
				uvs[uvIndex].x = 1f;
				uvs[uvIndex].y = v;
				uvIndex += 1u;
			}
		}
		this.m_mesh.uv = uvs;
		ColourRGBA32[] colours = new ColourRGBA32[vertexCount];
		uint colourIndex = 0u;
		for (int s = 0; s < this.m_streamers.Length; s++)
		{
			ColourRGBA32 colour = (ColourRGBA32)this.m_streamers[s].m_colour;
			for (int p = 0; p < this.m_numParticlesPerStreamer; p++)
			{
				colours[(int)colourIndex] = colour;
				colours[(int)(colourIndex + 1u)] = colour;
				colourIndex += 2u;
			}
		}
		this.m_mesh.colors32 = colours;
		// Indices are 16-bit, so this layout relies on the vertex count fitting in a ushort.
		ushort[] indices = new ushort[this.m_numIndices];
		int index = 0;
		int vertex = 0;
		for (int s = 0; s < this.m_numStreamers; s++)
		{
			for (uint segment = 0u; segment != segmentsPerStreamer; segment += 1u)
			{
				// Each segment joins the pair (v, v+1) to the next pair with triangles (v, v+2,
				// v+1) and (v+1, v+2, v+3).
				indices[index] = (ushort)vertex;
				index++;
				indices[index] = (ushort)(vertex + 2);
				index++;
				indices[index] = (ushort)(vertex + 1);
				index++;
				indices[index] = (ushort)(vertex + 1);
				index++;
				indices[index] = (ushort)(vertex + 2);
				index++;
				indices[index] = (ushort)(vertex + 3);
				index++;
				vertex += 2;
			}
			// Skipping each streamer's last pair stops triangles from bridging one streamer's tail
			// to the next one's head.
			vertex += 2;
		}
		this.m_mesh.triangles = indices;
	}

	private void LateUpdate()
	{
		Camera camera = null;
		// In GUI mode the private camera copies the first UI camera, with an empty culling mask
		// and one lower depth. CopyFrom restores the depth each frame, so the offset does not
		// drift.
		if (this.m_renderInGUI)
		{
			if (UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 && this.m_streamerCamera)
			{
				this.m_streamerCamera.CopyFrom(UIManager.instance.uiCameras[0].camera);
				this.m_streamerCamera.cullingMask = 0;
				this.m_streamerCamera.depth -= 1f;
				camera = this.m_streamerCamera;
			}
		}
		else
		{
			camera = Camera.main;
			if (camera == null && Camera.allCameras != null)
			{
				camera = ((Camera.allCameras.Length <= 0) ? null : Camera.allCameras[0]);
			}
		}
		// The renderer lookup is repeated only when the chosen camera changes, including a change
		// to null.
		if (camera != this.m_camera)
		{
			this.m_camera = camera;
			this.m_renderer = BypassRendererBase.Get(this.m_camera);
		}
		if (this.m_material != null && this.m_camera != null)
		{
			float deltaTime = Time.deltaTime;
			this.m_timeLeft += deltaTime;
			// At most two fixed steps run per frame, and further whole steps are discarded rather
			// than queued. For example, with a step of 1/30 and a 0.1 s frame, two steps run and
			// about one more step's time is dropped.
			int steps = 2;
			while (this.m_timeLeft >= this.m_fixedTimeStep && steps > 0)
			{
				this.LateUpdate_UpdateParticles();
				this.m_timeLeft -= this.m_fixedTimeStep;
				steps--;
			}
			if (this.m_timeLeft >= this.m_fixedTimeStep)
			{
				int skipped = Mathf.FloorToInt(this.m_timeLeft / this.m_fixedTimeStep);
				this.m_timeLeft -= (float)skipped * this.m_fixedTimeStep;
			}
			// m_renderLerp is the elapsed fraction of the next step, in [0, 1), used to blend old
			// and new particle positions.
			this.m_renderLerp = this.m_timeLeft / this.m_fixedTimeStep;
			if (this.m_streamers.Length > 0)
			{
				this.LateUpdate_BuildVertices();
				this.m_mesh.vertices = this.m_vertices;
				this.m_mesh.normals = this.m_normals;
				this.m_renderer.DrawRange(this.m_mesh, this.m_material, 0u, this.m_numIndices);
			}
		}
	}

	private void LateUpdate_UpdateParticles()
	{
		StreamerStructs.UpdateParticlesParams updateParticlesParams = default(StreamerStructs.UpdateParticlesParams);
		updateParticlesParams.m_numStreamers = (uint)this.m_numStreamers;
		updateParticlesParams.m_numParticlesPerStreamer = (uint)this.m_numParticlesPerStreamer;
		// Gravity and wind are multiplied by the step, giving per-step velocity changes; the tail
		// gravity can be scaled separately.
		updateParticlesParams.m_accel = new Vector3(0f, this.m_gravity * this.m_fixedTimeStep, 0f);
		updateParticlesParams.m_tailAccel = updateParticlesParams.m_accel * this.m_tailGravityScale;
		updateParticlesParams.m_wind = this.m_wind * this.m_fixedTimeStep;
		updateParticlesParams.m_timeStep = this.m_fixedTimeStep;
		updateParticlesParams.m_normalLerp = this.m_normalLerp;
		updateParticlesParams.m_segmentDistance = this.m_segmentDistance;
		// With the incompressible option the test distance is zero; otherwise it is the segment
		// length.
		updateParticlesParams.m_segmentDistanceTest = ((!this.m_incompressibleConstraint) ? this.m_segmentDistance : 0f);
		updateParticlesParams.m_constraintScale = this.m_constraintScale;
		// Arrays are passed to native code by reference to their first element. The new state
		// comes back through the out parameter into m_particlesOld, and the swap below makes that
		// buffer current.
		Streamers.Streamers_UpdateParticles(out this.m_particlesOld[0], ref this.m_particles[0], ref this.m_streamers[0], ref updateParticlesParams);
		StreamerStructs.StreamerParticle[] particlesOld = this.m_particlesOld;
		this.m_particlesOld = this.m_particles;
		this.m_particles = particlesOld;
	}

	private void LateUpdate_BuildVertices()
	{
		StreamerStructs.BuildVerticesParams buildVerticesParams;
		buildVerticesParams.m_numParticles = (uint)(this.m_numStreamers * this.m_numParticlesPerStreamer);
		buildVerticesParams.m_renderLerp = this.m_renderLerp;
		buildVerticesParams.m_halfWidth = this.m_streamerWidth * 0.5f;
		buildVerticesParams.m_normalBlend = this.m_renderNormalBend;
		// The native call fills two vertices and two normals per particle, and LateUpdate then
		// assigns both arrays to the mesh.
		Streamers.Streamers_BuildVertices(out this.m_vertices[0], out this.m_normals[0], ref this.m_particles[0], ref this.m_particlesOld[0], ref buildVerticesParams);
	}

	[DllImport("GrappleRacerNative", EntryPoint = "Streamers_UpdateParticles")]
	private static extern void Streamers_UpdateParticles(out StreamerStructs.StreamerParticle o_particles, ref StreamerStructs.StreamerParticle particles, ref StreamerStructs.Streamer streamers, ref StreamerStructs.UpdateParticlesParams p);

	[DllImport("GrappleRacerNative", EntryPoint = "Streamers_BuildVertices")]
	private static extern void Streamers_BuildVertices(out Vector3 o_vertices, out Vector3 o_normals, ref StreamerStructs.StreamerParticle particles, ref StreamerStructs.StreamerParticle particlesOld, ref StreamerStructs.BuildVerticesParams p);

	private Camera m_streamerCamera;

	private Camera m_camera;

	private BypassRenderer m_renderer;

	private BypassMaterial m_material;

	private BypassMesh m_mesh;

	/// <summary>
	/// Index count handed to DrawRange, six per segment.
	/// </summary>
	private uint m_numIndices;

	private StreamerStructs.Streamer[] m_streamers;

	private StreamerStructs.StreamerParticle[] m_particles;

	private StreamerStructs.StreamerParticle[] m_particlesOld;

	private Vector3[] m_vertices;

	private Vector3[] m_normals;

	public int m_numStreamers = 16;

	public int m_numParticlesPerStreamer = 16;

	public float m_segmentDistance = 2f;

	public float m_streamerWidth = 2f;

	public float m_updateRate = 30f;

	public bool m_absVelZ;

	public Vector3 m_velocityRandomEllipse = Vector3.zero;

	public float m_velocityYAdd = 20f;

	public float m_particleVelocityDistributionPower = 2f;

	public float m_spinRate = 360f;

	public float m_spinRandom;

	public float m_constraintScale = 1f;

	public bool m_incompressibleConstraint;

	public float m_normalLerp = 0.15f;

	public float m_gravity = -30f;

	public float m_tailGravityScale = 1f;

	public Vector3 m_wind = Vector3.zero;

	public float m_renderNormalBend = 0.5f;

	public bool m_renderInGUI = true;

	/// <summary>
	/// Replaced in Start by 1 / m_updateRate.
	/// </summary>
	private float m_fixedTimeStep = 0.033333335f;

	/// <summary>
	/// Unsimulated time carried over between frames.
	/// </summary>
	private float m_timeLeft;

	private float m_renderLerp;

	/// <summary>
	/// When null or empty, each streamer gets a random colour instead.
	/// </summary>
	public Color[] m_streamerColours;
}
