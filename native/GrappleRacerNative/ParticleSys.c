// GrappleRacerNative, the game's own native library: ParticleSys_* (ParticleSys.cs), particle update and vertex/colour building.
#include "GrappleRacerNative.h"

// Port of the managed loop in ParticleSys.LateUpdate_UpdateParticles (the branch without ids): ages the particles,
// removes the dead ones by moving the last particle into their slot, moves the rest. Returns the new count.
GRN_EXPORT uint32_t ParticleSys_UpdateParticles(ParticleSysParticle* _particles, uint32_t _numParticles, float _timeStep, float _velScale, float _sizeScale, const Vector3* _force)
{
	Vector3 forceDT = v3_mul(*_force, _timeStep);
	int64_t num = _numParticles;
	int64_t i;

	for (i = 0; i < num; ++i)
	{
		ParticleSysParticle* p = _particles + i;
		p->m_energy -= _timeStep;
		if (p->m_energy <= 0.0f)
		{
			if (i < num - 1)
			{
				*p = _particles[num - 1];
				--i;
			}
			--num;
		}
		else
		{
			p->m_vel = v3_add(p->m_vel, forceDT);
			p->m_vel = v3_mul(p->m_vel, _velScale);
			p->m_pos = v3_add(p->m_pos, v3_mul(p->m_vel, _timeStep));
			p->m_halfSize *= _sizeScale;

			if (p->m_angularVelocity != 0.0f)
			{
				p->m_rotation += p->m_angularVelocity * _timeStep;
				p->m_rightX = (float)cos((double)p->m_rotation);
				p->m_rightY = -(float)sin((double)p->m_rotation);
			}
		}
	}

	return (uint32_t)num;
}

// Camera-facing quads, 4 vertices a particle in the order of ParticleSys' uvs and indices:
// top-left (0,1), top-right (1,1), bottom-left (0,0), bottom-right (1,0). The quad's right axis is
// (rightX, rightY) in the camera's (right, up) plane, its up axis that turned a quarter anticlockwise.
GRN_EXPORT void ParticleSys_BuildVertices_Billboard(Vector3* o_vertices, const ParticleSysParticle* _particles, uint32_t _numParticles, const Vector3* _cameraRight, const Vector3* _cameraUp)
{
	uint32_t i;
	for (i = 0; i != _numParticles; ++i)
	{
		const ParticleSysParticle* p = _particles + i;
		float hs = p->m_halfSize;
		Vector3 right = v3_add(v3_mul(*_cameraRight, p->m_rightX * hs), v3_mul(*_cameraUp, p->m_rightY * hs));
		Vector3 up = v3_add(v3_mul(*_cameraRight, -p->m_rightY * hs), v3_mul(*_cameraUp, p->m_rightX * hs));
		Vector3* v = o_vertices + i * 4;
		v[0] = v3_add(v3_sub(p->m_pos, right), up);
		v[1] = v3_add(v3_add(p->m_pos, right), up);
		v[2] = v3_sub(v3_sub(p->m_pos, right), up);
		v[3] = v3_sub(v3_add(p->m_pos, right), up);
	}
}

// Quads stretched along the velocity (length = speed * velocityScale + lengthScale * halfSize either side of the
// particle), facing the camera's forward: the managed SolidStretch path with the camera forward as view direction.
GRN_EXPORT void ParticleSys_BuildVertices_Stretch(Vector3* o_vertices, const ParticleSysParticle* _particles, uint32_t _numParticles, const Vector3* _cameraForward, const float* _velocityScale, const float* _lengthScale)
{
	Vector3 cameraDir = v3_normalize(*_cameraForward);
	Vector3 fallbackU = v3_normalize(v3_cross(v3(0.0f, 1.0f, 0.0f), cameraDir));
	uint32_t i;

	if (v3_dot(fallbackU, fallbackU) == 0.0f)
		fallbackU = v3_normalize(v3_cross(v3(1.0f, 0.0f, 0.0f), cameraDir));

	for (i = 0; i != _numParticles; ++i)
	{
		const ParticleSysParticle* p = _particles + i;
		Vector3 normal = p->m_vel;
		float speed = v3_mag(normal);
		Vector3 u;

		if (speed > 1e-6f)
		{
			float stretch = speed * *_velocityScale + *_lengthScale * p->m_halfSize;
			normal = v3_mul(normal, 1.0f / speed);
			u = v3_normalize(v3_cross(normal, cameraDir));
			if (v3_dot(u, u) == 0.0f)
				u = fallbackU;
			normal = v3_mul(normal, stretch);
		}
		else
		{
			// No velocity: no direction to stretch along, the clamp below makes a square
			normal = v3(0.0f, 0.0f, 0.0f);
			u = fallbackU;
		}

		// Clamp the length such that it fills the particle
		{
			Vector3 v = v3_cross(cameraDir, u);
			float nDotU = v3_dot(normal, v);
			if (nDotU < p->m_halfSize)
				normal = v3_add(normal, v3_mul(v, p->m_halfSize - nDotU));
		}

		u = v3_mul(u, p->m_halfSize);

		{
			Vector3* o = o_vertices + i * 4;
			o[0] = v3_add(v3_add(p->m_pos, u), normal);
			o[1] = v3_sub(v3_add(p->m_pos, u), normal);
			o[2] = v3_add(v3_sub(p->m_pos, u), normal);
			o[3] = v3_sub(v3_sub(p->m_pos, u), normal);
		}
	}
}

// Colour over life, as Unity's ParticleAnimator: the 5 colours of colorAnimation spread evenly over the particle's
// life (normalised life = 1 - energy / start energy), blended linearly, times the particle's own colour.
#define c_numColourAnimation 5

GRN_EXPORT void ParticleSys_BuildColours(Color* o_colours, const ParticleSysParticle* _particles, uint32_t _numParticles, const Color* _colourAnimation)
{
	uint32_t i;
	for (i = 0; i != _numParticles; ++i)
	{
		const ParticleSysParticle* p = _particles + i;
		float life = grn_clamp01(1.0f - p->m_energy * p->m_startEnergyRecip);
		float f;
		int k;
		float frac;
		Color a, b, c;
		Color* o = o_colours + i * 4;

		if (!(life >= 0.0f))
			life = 0.0f;
		f = life * (float)(c_numColourAnimation - 1);
		k = (int)f;
		if (k > c_numColourAnimation - 2)
			k = c_numColourAnimation - 2;
		frac = grn_clamp01(f - (float)k);
		a = _colourAnimation[k];
		b = _colourAnimation[k + 1];
		c.r = (a.r + (b.r - a.r) * frac) * p->m_colour.r;
		c.g = (a.g + (b.g - a.g) * frac) * p->m_colour.g;
		c.b = (a.b + (b.b - a.b) * frac) * p->m_colour.b;
		c.a = (a.a + (b.a - a.a) * frac) * p->m_colour.a;
		o[0] = c;
		o[1] = c;
		o[2] = c;
		o[3] = c;
	}
}
