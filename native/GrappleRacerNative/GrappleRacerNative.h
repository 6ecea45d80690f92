// GrappleRacerNative, the game's own native library: C layouts of the structs the C# side passes by ref, and small vector helpers.
#ifndef GRAPPLERACERNATIVE_H
#define GRAPPLERACERNATIVE_H

#include <math.h>
#include <stddef.h>
#include <stdint.h>

#if defined(_WIN32)
#define GRN_EXPORT __declspec(dllexport)
#else
#define GRN_EXPORT __attribute__((visibility("default")))
#endif

// UnityEngine value types: float / byte fields only, sequential, so every struct below is blittable
typedef struct { float x, y; } Vector2;								// 8 bytes
typedef struct { float x, y, z; } Vector3;							// 12 bytes
typedef struct { float r, g, b, a; } Color;							// 16 bytes
typedef struct { uint8_t r, g, b, a; } Color32;						// 4 bytes (also the game's ColourRGBA32)

// TrackSpline.cs
typedef struct
{
	Vector3	m_position;
	Vector3	m_tangent;
	Vector3	m_up;
	float	m_width;
} TrackNodeCache;													// 40 bytes

// SRace/Plugins/Misc.cs
typedef struct
{
	float	s;
	float	t;
	float	dsdt;
	float	dtds;
} ReParamNode;														// 16 bytes

typedef struct
{
	uint32_t	m_numParticles;
	float		m_restLength;
	float		m_straighten;
	float		m_radius1;
	Vector2		m_pos0;
	Vector2		m_pos1;
} RopeUpdateParams;													// 32 bytes

typedef struct
{
	uint32_t	m_numParticles;
	float		m_frameLerp;
	float		m_y0;
	float		m_y1;
	float		m_lengthProp;
	Vector2		m_renderPos0;
	Color		m_colour;
} RopeUpdateMeshParams;												// 44 bytes

// Assets/Scripts/Effects/ParticleSys.cs
typedef struct
{
	Vector3	m_pos;
	Vector3	m_vel;
	float	m_rotation;
	float	m_angularVelocity;
	float	m_energy;
	float	m_startEnergyRecip;
	float	m_halfSize;
	float	m_rightX;
	float	m_rightY;
	Color	m_colour;
} ParticleSysParticle;												// 68 bytes

// Final/SRace/Core/Physics/StreamerStructs.cs
typedef struct
{
	Color	m_colour;
	float	m_spinRate;
} Streamer;															// 20 bytes

typedef struct
{
	Vector3	m_pos;
	Vector3	m_normal;
	Vector3	m_tangent;
	Vector3	m_vel;
} StreamerParticle;													// 48 bytes

typedef struct
{
	uint32_t	m_numStreamers;
	uint32_t	m_numParticlesPerStreamer;
	Vector3		m_accel;
	Vector3		m_tailAccel;
	Vector3		m_wind;
	float		m_timeStep;
	float		m_normalLerp;
	float		m_segmentDistance;
	float		m_segmentDistanceTest;
	float		m_constraintScale;
} UpdateParticlesParams;											// 64 bytes

typedef struct
{
	uint32_t	m_numParticles;
	float		m_renderLerp;
	float		m_halfWidth;
	float		m_normalBlend;
} BuildVerticesParams;												// 16 bytes

//=============================================================================
// Helpers, with Unity's semantics (Mathf, Vector3)

static inline float grn_clamp(float _v, float _min, float _max)
{
	if (_v < _min)
		_v = _min;
	else if (_v > _max)
		_v = _max;
	return _v;
}

static inline float grn_clamp01(float _v) { return grn_clamp(_v, 0.0f, 1.0f); }
static inline float grn_sqrt(float _v) { return (float)sqrt((double)_v); }

static inline Vector3 v3(float _x, float _y, float _z) { Vector3 r; r.x = _x; r.y = _y; r.z = _z; return r; }
static inline Vector3 v3_add(Vector3 _a, Vector3 _b) { return v3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
static inline Vector3 v3_sub(Vector3 _a, Vector3 _b) { return v3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
static inline Vector3 v3_mul(Vector3 _a, float _s) { return v3(_a.x * _s, _a.y * _s, _a.z * _s); }
static inline float v3_dot(Vector3 _a, Vector3 _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z; }
static inline Vector3 v3_cross(Vector3 _a, Vector3 _b)
{
	return v3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x);
}
static inline float v3_mag(Vector3 _a) { return grn_sqrt(v3_dot(_a, _a)); }
static inline Vector3 v3_lerpNoClamp(Vector3 _a, Vector3 _b, float _t) { return v3(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t, _a.z + (_b.z - _a.z) * _t); }

// Vector3.Normalize: zero for a vector shorter than 1e-5
static inline Vector3 v3_normalize(Vector3 _a)
{
	float mag = v3_mag(_a);
	if (mag > 1e-5f)
		return v3(_a.x / mag, _a.y / mag, _a.z / mag);
	return v3(0.0f, 0.0f, 0.0f);
}

static inline Vector2 v2(float _x, float _y) { Vector2 r; r.x = _x; r.y = _y; return r; }
static inline Vector2 v2_lerpNoClamp(Vector2 _a, Vector2 _b, float _t) { return v2(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t); }

#endif
