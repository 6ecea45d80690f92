// GrappleRacerNative, the game's own native library: TrackUtils_* (TrackUtilsBase), spline queries over world-space TrackNodeCache[] and the arc-length table.
#include "GrappleRacerNative.h"

// TrackUtilsBase constants
#define c_maxIterations			16
#define c_convergenceStepSize	0.01f
#define c_splineCurveThreshold	0.0001f

//=============================================================================
// Cubic Hermite segment (SplineUtils.CubicHermite, DT, DT2)

static Vector3 Hermite(const Vector3* _p0, const Vector3* _m0, const Vector3* _p1, const Vector3* _m1, float _t)
{
	float t2 = _t * _t;
	float t3 = t2 * _t;
	float h00 = 2.0f * t3 - 3.0f * t2 + 1.0f;
	float h10 = t3 - 2.0f * t2 + _t;
	float h01 = -2.0f * t3 + 3.0f * t2;
	float h11 = t3 - t2;
	return v3(h00 * _p0->x + h10 * _m0->x + h01 * _p1->x + h11 * _m1->x,
			  h00 * _p0->y + h10 * _m0->y + h01 * _p1->y + h11 * _m1->y,
			  h00 * _p0->z + h10 * _m0->z + h01 * _p1->z + h11 * _m1->z);
}

static Vector3 HermiteDT(const Vector3* _p0, const Vector3* _m0, const Vector3* _p1, const Vector3* _m1, float _t)
{
	float t2 = _t * _t;
	float h00 = 6.0f * t2 - 6.0f * _t;
	float h10 = 3.0f * t2 - 4.0f * _t + 1.0f;
	float h01 = -6.0f * t2 + 6.0f * _t;
	float h11 = 3.0f * t2 - 2.0f * _t;
	return v3(h00 * _p0->x + h10 * _m0->x + h01 * _p1->x + h11 * _m1->x,
			  h00 * _p0->y + h10 * _m0->y + h01 * _p1->y + h11 * _m1->y,
			  h00 * _p0->z + h10 * _m0->z + h01 * _p1->z + h11 * _m1->z);
}

static Vector3 HermiteDT2(const Vector3* _p0, const Vector3* _m0, const Vector3* _p1, const Vector3* _m1, float _t)
{
	float h00 = 12.0f * _t - 6.0f;
	float h10 = 6.0f * _t - 4.0f;
	float h01 = -12.0f * _t + 6.0f;
	float h11 = 6.0f * _t - 2.0f;
	return v3(h00 * _p0->x + h10 * _m0->x + h01 * _p1->x + h11 * _m1->x,
			  h00 * _p0->y + h10 * _m0->y + h01 * _p1->y + h11 * _m1->y,
			  h00 * _p0->z + h10 * _m0->z + h01 * _p1->z + h11 * _m1->z);
}

// Up: the nodes' ups blended linearly and renormalised
static Vector3 Up(const Vector3* _u0, const Vector3* _u1, float _t)
{
	return v3_normalize(v3_lerpNoClamp(*_u0, *_u1, _t));
}

// Normal: the unit sideways vector to the right of the track, Cross(up, tangent) (Unity's right = Cross(up, forward))
static Vector3 Normal2(const Vector3* _tangent, const Vector3* _up)
{
	return v3_normalize(v3_cross(*_up, *_tangent));
}

// Curve: signed turn rate of the heading about up, in radians per unit t; positive turns left, negative right
static float Curve(const Vector3* _p0, const Vector3* _m0, const Vector3* _u0, const Vector3* _p1, const Vector3* _m1, const Vector3* _u1, float _t)
{
	Vector3 tangent = HermiteDT(_p0, _m0, _p1, _m1, _t);
	Vector3 tangentDT = HermiteDT2(_p0, _m0, _p1, _m1, _t);
	Vector3 up = Up(_u0, _u1, _t);
	Vector3 normal = Normal2(&tangent, &up);
	float dsdt = v3_mag(tangent);
	if (!(dsdt > c_splineCurveThreshold))
		return 0.0f;
	return -v3_dot(tangentDT, normal) / dsdt;
}

//=============================================================================
// Public per-segment functions

GRN_EXPORT void TrackUtils_SplinePoint(Vector3* o_ret, const Vector3* _p0, const Vector3* _m0, const Vector3* _p1, const Vector3* _m1, const float* _unitT)
{
	*o_ret = Hermite(_p0, _m0, _p1, _m1, *_unitT);
}

GRN_EXPORT void TrackUtils_SplineTangent(Vector3* o_ret, const Vector3* _p0, const Vector3* _m0, const Vector3* _p1, const Vector3* _m1, const float* _unitT)
{
	*o_ret = HermiteDT(_p0, _m0, _p1, _m1, *_unitT);
}

GRN_EXPORT void TrackUtils_SplineTangentDT(Vector3* o_ret, const Vector3* _p0, const Vector3* _m0, const Vector3* _p1, const Vector3* _m1, const float* _unitT)
{
	*o_ret = HermiteDT2(_p0, _m0, _p1, _m1, *_unitT);
}

GRN_EXPORT void TrackUtils_SplineUp(Vector3* o_ret, const Vector3* _u0, const Vector3* _u1, const float* _unitT)
{
	*o_ret = Up(_u0, _u1, *_unitT);
}

GRN_EXPORT void TrackUtils_SplineNormal(Vector3* o_ret, const Vector3* _p0, const Vector3* _m0, const Vector3* _u0, const Vector3* _p1, const Vector3* _m1, const Vector3* _u1, const float* _unitT)
{
	Vector3 tangent = HermiteDT(_p0, _m0, _p1, _m1, *_unitT);
	Vector3 up = Up(_u0, _u1, *_unitT);
	*o_ret = Normal2(&tangent, &up);
}

GRN_EXPORT void TrackUtils_SplineNormal2(Vector3* o_ret, const Vector3* _tangent, const Vector3* _up)
{
	*o_ret = Normal2(_tangent, _up);
}

GRN_EXPORT void TrackUtils_SplineWidth(float* o_ret, const float* _w0, const float* _w1, const float* _unitT)
{
	*o_ret = *_w0 + (*_w1 - *_w0) * *_unitT;
}

GRN_EXPORT void TrackUtils_SplineRoofHeight(float* o_ret, const float* _h0, const float* _h1, const float* _unitT)
{
	*o_ret = *_h0 + (*_h1 - *_h0) * *_unitT;
}

GRN_EXPORT void TrackUtils_SplineDsDt(float* o_ret, const Vector3* _p0, const Vector3* _m0, const Vector3* _p1, const Vector3* _m1, const float* _unitT)
{
	*o_ret = v3_mag(HermiteDT(_p0, _m0, _p1, _m1, *_unitT));
}

GRN_EXPORT void TrackUtils_SplineCurve(float* o_ret, const Vector3* _p0, const Vector3* _m0, const Vector3* _u0, const Vector3* _p1, const Vector3* _m1, const Vector3* _u1, const float* _unitT)
{
	*o_ret = Curve(_p0, _m0, _u0, _p1, _m1, _u1, *_unitT);
}

//=============================================================================
// Whole-spline functions: t in [0, numNodes - 1], segment i covers [i, i + 1] (TrackUtils.NodeInfoAtT)

static void NodeInfoAtT(const TrackNodeCache* _nodes, int _numNodes, float _t, const TrackNodeCache** o_n0, const TrackNodeCache** o_n1, float* o_unitT)
{
	int last = _numNodes - 2;
	int idx;
	if (last < 0)
	{
		// A single node: a degenerate segment
		*o_n0 = _nodes;
		*o_n1 = _nodes;
		*o_unitT = 0.0f;
		return;
	}
	if (!(_t >= 0.0f))
		idx = 0;
	else if (_t >= (float)last)
		idx = last;
	else
		idx = (int)_t;
	*o_unitT = grn_clamp01(_t - (float)idx);
	*o_n0 = _nodes + idx;
	*o_n1 = _nodes + idx + 1;
}

GRN_EXPORT void TrackUtils_PointAtT(Vector3* o_ret, const TrackNodeCache* _nodes, int _numNodes, float _t)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	*o_ret = Hermite(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
}

GRN_EXPORT void TrackUtils_TangentAtT(Vector3* o_ret, const TrackNodeCache* _nodes, int _numNodes, float _t)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	*o_ret = HermiteDT(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
}

GRN_EXPORT void TrackUtils_TangentDTAtT(Vector3* o_ret, const TrackNodeCache* _nodes, int _numNodes, float _t)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	*o_ret = HermiteDT2(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
}

GRN_EXPORT void TrackUtils_UpAtT(Vector3* o_ret, const TrackNodeCache* _nodes, int _numNodes, float _t)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	*o_ret = Up(&n0->m_up, &n1->m_up, unitT);
}

GRN_EXPORT void TrackUtils_NormalAtT(Vector3* o_ret, const TrackNodeCache* _nodes, int _numNodes, float _t)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	Vector3 tangent = HermiteDT(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
	Vector3 up = Up(&n0->m_up, &n1->m_up, unitT);
	*o_ret = Normal2(&tangent, &up);
}

GRN_EXPORT void TrackUtils_DsDtAtT(float* o_ret, const TrackNodeCache* _nodes, int _numNodes, float _t)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	*o_ret = v3_mag(HermiteDT(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT));
}

GRN_EXPORT void TrackUtils_CurveAtT(float* o_ret, const TrackNodeCache* _nodes, int _numNodes, float _t)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	*o_ret = Curve(&n0->m_position, &n0->m_tangent, &n0->m_up, &n1->m_position, &n1->m_tangent, &n1->m_up, unitT);
}

GRN_EXPORT void TrackUtils_InfoAtT(const TrackNodeCache* _nodes, int _numNodes, float _t, Vector3* o_point, Vector3* o_tangent, Vector3* o_normal, float* o_width)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	Vector3 tangent = HermiteDT(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
	Vector3 up = Up(&n0->m_up, &n1->m_up, unitT);
	*o_point = Hermite(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
	*o_tangent = tangent;
	*o_normal = Normal2(&tangent, &up);
	*o_width = n0->m_width + (n1->m_width - n0->m_width) * unitT;
}

//=============================================================================
// Closest point search: the algorithm of TrackUtils.ClosestTToPoint (quadratic steps, Newton steps, fixed steps)

typedef struct { float t; float d; } CPData;
typedef struct { CPData m_0, m_1, m_2; } CPData3;

static CPData CP(float _t, float _d) { CPData r; r.t = _t; r.d = _d; return r; }

static void CPSort(CPData3* _data)
{
	CPData tmp;
	if (_data->m_1.d < _data->m_0.d)
	{
		tmp = _data->m_0; _data->m_0 = _data->m_1; _data->m_1 = tmp;
	}
	if (_data->m_2.d < _data->m_1.d)
	{
		tmp = _data->m_1; _data->m_1 = _data->m_2; _data->m_2 = tmp;
		if (_data->m_1.d < _data->m_0.d)
		{
			tmp = _data->m_0; _data->m_0 = _data->m_1; _data->m_1 = tmp;
		}
	}
}

static float NextSQuadratic(const CPData3* _d)
{
	float tt0 = _d->m_0.t * _d->m_0.t;
	float tt1 = _d->m_1.t * _d->m_1.t;
	float tt2 = _d->m_2.t * _d->m_2.t;

	float fT1mT2 = tt1 - tt2;
	float fT2mT0 = tt2 - tt0;
	float fT0mT1 = tt0 - tt1;

	float fNumerator = fT1mT2 * _d->m_0.d + fT2mT0 * _d->m_1.d + fT0mT1 * _d->m_2.d;

	float fT1dT2 = _d->m_1.t - _d->m_2.t;
	float fT2dT0 = _d->m_2.t - _d->m_0.t;
	float fT0dT1 = _d->m_0.t - _d->m_1.t;

	float fDenominator = fT1dT2 * _d->m_0.d + fT2dT0 * _d->m_1.d + fT0dT1 * _d->m_2.d;

	return 0.5f * (fNumerator / fDenominator);
}

// Squared distance to the spline, extended beyond its ends along the end tangents
static float DVal(const TrackNodeCache* _nodes, int _numNodes, const Vector3* _point, float _t)
{
	float segments = (float)(_numNodes - 1);
	Vector3 top;
	if (_t < 0.0f)
	{
		top = v3_add(_nodes[0].m_position, v3_mul(_nodes[0].m_tangent, _t));
	}
	else if (_t > segments)
	{
		const TrackNodeCache* last = _nodes + (_numNodes - 1);
		top = v3_add(last->m_position, v3_mul(last->m_tangent, _t - segments));
	}
	else
	{
		TrackUtils_PointAtT(&top, _nodes, _numNodes, _t);
	}
	Vector3 d = v3_sub(*_point, top);
	return v3_dot(d, d);
}

static float DValDT(const TrackNodeCache* _nodes, int _numNodes, const Vector3* _point, float _t)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _t, &n0, &n1, &unitT);
	Vector3 hV = Hermite(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
	Vector3 hdVdt = HermiteDT(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
	Vector3 res = v3(hV.x * hdVdt.x - _point->x * hdVdt.x, hV.y * hdVdt.y - _point->y * hdVdt.y, hV.z * hdVdt.z - _point->z * hdVdt.z);
	return 2.0f * (res.x + res.y + res.z);
}

static float NextSNewton(const TrackNodeCache* _nodes, int _numNodes, CPData _cpData0, const Vector3* _point)
{
	const TrackNodeCache *n0, *n1;
	float unitT;
	NodeInfoAtT(_nodes, _numNodes, _cpData0.t, &n0, &n1, &unitT);
	Vector3 hV = Hermite(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
	Vector3 hdVdt = HermiteDT(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
	Vector3 hdVdt2 = HermiteDT2(&n0->m_position, &n0->m_tangent, &n1->m_position, &n1->m_tangent, unitT);
	const Vector3* p = _point;

	Vector3 r0 = v3(hV.x * hdVdt.x - p->x * hdVdt.x, hV.y * hdVdt.y - p->y * hdVdt.y, hV.z * hdVdt.z - p->z * hdVdt.z);
	float dValDT = 2.0f * (r0.x + r0.y + r0.z);

	Vector3 r1 = v3(hdVdt.x * hdVdt.x + hV.x * hdVdt2.x - p->x * hdVdt2.x,
					hdVdt.y * hdVdt.y + hV.y * hdVdt2.y - p->y * hdVdt2.y,
					hdVdt.z * hdVdt.z + hV.z * hdVdt2.z - p->z * hdVdt2.z);
	float dValDT2 = 2.0f * (r1.x + r1.y + r1.z);

	return _cpData0.t - dValDT / dValDT2;
}

GRN_EXPORT float TrackUtils_ClosestTToPoint(const TrackNodeCache* _nodes, int _numNodes, const Vector3* _point, float _tHint, float _tHintSpread, float _tLowerBound, float _tUpperBound)
{
	CPData3 data;
	int iterations = 0;
	float dt;

	if (_numNodes < 1)
		return _tHint;

	// Three starting samples around the hint
	float entrenched = grn_clamp(_tHint - _tHintSpread, _tLowerBound, _tUpperBound);
	float nominal = _tHint;
	float adventurous = grn_clamp(_tHint + _tHintSpread, _tLowerBound, _tUpperBound);

	data.m_0 = CP(entrenched, DVal(_nodes, _numNodes, _point, entrenched));
	data.m_1 = CP(nominal, DVal(_nodes, _numNodes, _point, nominal));
	data.m_2 = CP(adventurous, DVal(_nodes, _numNodes, _point, adventurous));
	CPSort(&data);

	// Quadratic steps
	while (iterations < c_maxIterations)
	{
		++iterations;
		float next = grn_clamp(NextSQuadratic(&data), _tLowerBound, _tUpperBound);
		float nextSD = DVal(_nodes, _numNodes, _point, next);
		if (nextSD < data.m_2.d - c_convergenceStepSize)
		{
			data.m_2 = CP(next, nextSD);
			CPSort(&data);
		}
		else
		{
			break;
		}
	}

	// Newton steps
	while (iterations < c_maxIterations)
	{
		++iterations;
		float next = grn_clamp(NextSNewton(_nodes, _numNodes, data.m_0, _point), _tLowerBound, _tUpperBound);
		float nextSD = DVal(_nodes, _numNodes, _point, next);
		if (nextSD < data.m_0.d - c_convergenceStepSize)
			data.m_0 = CP(next, nextSD);
		else
			break;
	}

	// Fixed steps down the derivative
	dt = (DValDT(_nodes, _numNodes, _point, data.m_0.t) > 0.0f) ? -c_convergenceStepSize : c_convergenceStepSize;
	while (iterations < c_maxIterations)
	{
		++iterations;
		float next = grn_clamp(data.m_0.t + dt, _tLowerBound, _tUpperBound);
		float nextSD = DVal(_nodes, _numNodes, _point, next);
		if (nextSD < data.m_0.d - c_convergenceStepSize)
			data.m_0 = CP(next, nextSD);
		else
			break;
	}

	return data.m_0.t;
}

//=============================================================================
// Arc-length reparameterisation (TrackSpline.SetupLengthAndReParam): a table of (s, t) samples, increasing in both,
// whose last entry is (Length, numNodes - 1). The table has no count: callers clamp s to [0, Length] and t to
// [0, MaxT], so the walk stops at the first entry at or beyond the value, the last entry at the latest.
// Between entries the mapping is linear, so StoT and TtoS are exact inverses.

GRN_EXPORT float TrackUtils_ReParamStoT(const ReParamNode* _nodes, float _clampedS)
{
	int i = 1;
	if (!(_nodes[0].s < _clampedS))
		return _nodes[0].t;
	while (_nodes[i].s < _clampedS)
		++i;
	{
		const ReParamNode* a = _nodes + (i - 1);
		const ReParamNode* b = _nodes + i;
		float ds = b->s - a->s;
		if (!(ds > 0.0f))
			return b->t;
		return a->t + (b->t - a->t) * ((_clampedS - a->s) / ds);
	}
}

GRN_EXPORT float TrackUtils_ReParamTtoS(const ReParamNode* _nodes, float _clampedT)
{
	int i = 1;
	if (!(_nodes[0].t < _clampedT))
		return _nodes[0].s;
	while (_nodes[i].t < _clampedT)
		++i;
	{
		const ReParamNode* a = _nodes + (i - 1);
		const ReParamNode* b = _nodes + i;
		float dt = b->t - a->t;
		if (!(dt > 0.0f))
			return b->s;
		return a->s + (b->s - a->s) * ((_clampedT - a->t) / dt);
	}
}
