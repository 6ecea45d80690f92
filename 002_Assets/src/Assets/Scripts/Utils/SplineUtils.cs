using UnityEngine;

// Cubic Hermite segment from _p0 (tangent _m0) at _t = 0 to _p1 (tangent _m1) at _t = 1.
public static class SplineUtils
{
	public static Vector3 CubicHermite(Vector3 _p0, Vector3 _m0, Vector3 _p1, Vector3 _m1, float _t)
	{
		float t2 = _t * _t;
		float t3 = t2 * _t;

		float h00 = 2.0f * t3 - 3.0f * t2 + 1.0f;
		float h10 = t3 - 2.0f * t2 + _t;
		float h01 = -2.0f * t3 + 3.0f * t2;
		float h11 = t3 - t2;

		return _p0 * h00 + _m0 * h10 + _p1 * h01 + _m1 * h11;
	}

	// d/dt of CubicHermite
	public static Vector3 CubicHermiteDT(Vector3 _p0, Vector3 _m0, Vector3 _p1, Vector3 _m1, float _t)
	{
		float t2 = _t * _t;

		float h00 = 6.0f * t2 - 6.0f * _t;
		float h10 = 3.0f * t2 - 4.0f * _t + 1.0f;
		float h01 = -6.0f * t2 + 6.0f * _t;
		float h11 = 3.0f * t2 - 2.0f * _t;

		return _p0 * h00 + _m0 * h10 + _p1 * h01 + _m1 * h11;
	}

	// d2/dt2 of CubicHermite
	public static Vector3 CubicHermiteDT2(Vector3 _p0, Vector3 _m0, Vector3 _p1, Vector3 _m1, float _t)
	{
		float h00 = 12.0f * _t - 6.0f;
		float h10 = 6.0f * _t - 4.0f;
		float h01 = -12.0f * _t + 6.0f;
		float h11 = 6.0f * _t - 2.0f;

		return _p0 * h00 + _m0 * h10 + _p1 * h01 + _m1 * h11;
	}
}
