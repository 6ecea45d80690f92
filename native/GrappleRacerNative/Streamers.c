// GrappleRacerNative, the game's own native library: Streamers_UpdateParticles and Streamers_BuildVertices (Streamers.cs), ribbon streamers.
#include "GrappleRacerNative.h"

#define c_deg2Rad 0.0174532925f

// The normal made perpendicular to the axis and unit length; the fallback when that leaves nothing
static Vector3 Orthonormalise(Vector3 _normal, Vector3 _axis, Vector3 _fallback)
{
	Vector3 n = v3_normalize(v3_sub(_normal, v3_mul(_axis, v3_dot(_normal, _axis))));
	if (v3_dot(n, n) == 0.0f)
		return _fallback;
	return n;
}

// Rotation of a vector about a unit axis (Rodrigues)
static Vector3 Rotate(Vector3 _v, Vector3 _axis, float _angle)
{
	float c = (float)cos((double)_angle);
	float s = (float)sin((double)_angle);
	Vector3 r = v3_mul(_v, c);
	r = v3_add(r, v3_mul(v3_cross(_axis, _v), s));
	r = v3_add(r, v3_mul(_axis, v3_dot(_axis, _v) * (1.0f - c)));
	return r;
}

// One fixed step of every streamer: a chain of particles, head first, each following the one before it.
// Velocities gain the gravity step (blended from m_accel at the head to m_tailAccel at the tail) and the wind step,
// positions move by velocity * timeStep, then each particle after the head is pulled back towards m_segmentDistance
// from its (already moved) predecessor when further than m_segmentDistanceTest (0: always, i.e. incompressible),
// by m_constraintScale of the way; a pulled particle's velocity becomes its displacement over the step.
// Tangents run from each particle's predecessor to it (the head takes the second particle's); the head's normal
// spins about the tangent at the streamer's m_spinRate (degrees a second) and each following normal blends towards
// its predecessor's new one by m_normalLerp. Reads _particles, writes o_particles (the caller swaps them after).
GRN_EXPORT void Streamers_UpdateParticles(StreamerParticle* o_particles, const StreamerParticle* _particles, const Streamer* _streamers, const UpdateParticlesParams* _p)
{
	uint32_t perStreamer = _p->m_numParticlesPerStreamer;
	float dt = _p->m_timeStep;
	uint32_t s, k;

	if (perStreamer == 0)
		return;

	for (s = 0; s != _p->m_numStreamers; ++s)
	{
		const StreamerParticle* in = _particles + (size_t)s * perStreamer;
		StreamerParticle* out = o_particles + (size_t)s * perStreamer;
		float tailStep = perStreamer > 1 ? 1.0f / (float)(perStreamer - 1) : 0.0f;

		// Move and constrain
		for (k = 0; k != perStreamer; ++k)
		{
			Vector3 accel = v3_lerpNoClamp(_p->m_accel, _p->m_tailAccel, (float)k * tailStep);
			Vector3 vel = v3_add(v3_add(in[k].m_vel, accel), _p->m_wind);
			Vector3 pos = v3_add(in[k].m_pos, v3_mul(vel, dt));

			if (k > 0)
			{
				Vector3 prev = out[k - 1].m_pos;
				Vector3 d = v3_sub(pos, prev);
				float dist = v3_mag(d);
				if (dist > _p->m_segmentDistanceTest && dist > 1e-6f)
				{
					Vector3 target = v3_add(prev, v3_mul(d, _p->m_segmentDistance / dist));
					pos = v3_lerpNoClamp(pos, target, _p->m_constraintScale);
					if (dt > 0.0f)
						vel = v3_mul(v3_sub(pos, in[k].m_pos), 1.0f / dt);
				}
			}

			out[k].m_pos = pos;
			out[k].m_vel = vel;
		}

		// Tangents
		for (k = 1; k < perStreamer; ++k)
			out[k].m_tangent = v3_normalize(v3_sub(out[k].m_pos, out[k - 1].m_pos));
		out[0].m_tangent = perStreamer > 1 ? out[1].m_tangent : v3_normalize(out[0].m_vel);

		// Normals
		{
			Vector3 axis = out[0].m_tangent;
			Vector3 normal = in[0].m_normal;
			if (v3_dot(axis, axis) != 0.0f)
				normal = Orthonormalise(Rotate(normal, axis, _streamers[s].m_spinRate * c_deg2Rad * dt), axis, in[0].m_normal);
			out[0].m_normal = normal;
		}
		for (k = 1; k < perStreamer; ++k)
		{
			Vector3 normal = v3_lerpNoClamp(in[k].m_normal, out[k - 1].m_normal, _p->m_normalLerp);
			Vector3 axis = out[k].m_tangent;
			if (v3_dot(axis, axis) != 0.0f)
				normal = Orthonormalise(normal, axis, out[k - 1].m_normal);
			else
				normal = v3_normalize(normal);
			out[k].m_normal = normal;
		}
	}
}

// Two vertices a particle (uv x 0 then 1), at the particle's position blended from the previous step to the
// latest by m_renderLerp, m_halfWidth either side across the ribbon (Cross(normal, tangent), so that the mesh's
// triangles face the normal); vertex normals are the ribbon normal bent outwards by m_normalBlend.
GRN_EXPORT void Streamers_BuildVertices(Vector3* o_vertices, Vector3* o_normals, const StreamerParticle* _particles, const StreamerParticle* _particlesOld, const BuildVerticesParams* _p)
{
	float r = _p->m_renderLerp;
	uint32_t i;

	for (i = 0; i != _p->m_numParticles; ++i)
	{
		const StreamerParticle* a = _particlesOld + i;
		const StreamerParticle* b = _particles + i;
		Vector3 pos = v3_lerpNoClamp(a->m_pos, b->m_pos, r);
		Vector3 normal = v3_normalize(v3_lerpNoClamp(a->m_normal, b->m_normal, r));
		Vector3 tangent = v3_normalize(v3_lerpNoClamp(a->m_tangent, b->m_tangent, r));
		Vector3 side = v3_normalize(v3_cross(normal, tangent));

		if (v3_dot(normal, normal) == 0.0f)
			normal = v3(0.0f, 1.0f, 0.0f);
		if (v3_dot(side, side) == 0.0f)
		{
			// No tangent yet (all particles start at one point): any direction across the normal
			side = v3_normalize(v3_cross(normal, v3(0.0f, 0.0f, 1.0f)));
			if (v3_dot(side, side) == 0.0f)
				side = v3_normalize(v3_cross(normal, v3(1.0f, 0.0f, 0.0f)));
		}

		o_vertices[i * 2 + 0] = v3_sub(pos, v3_mul(side, _p->m_halfWidth));
		o_vertices[i * 2 + 1] = v3_add(pos, v3_mul(side, _p->m_halfWidth));
		o_normals[i * 2 + 0] = v3_normalize(v3_sub(normal, v3_mul(side, _p->m_normalBlend)));
		o_normals[i * 2 + 1] = v3_normalize(v3_add(normal, v3_mul(side, _p->m_normalBlend)));
	}
}
