using UnityEngine;

public static class MathUtils
{
	public static int Clamp(int _value, int _min, int _max)
	{
		if (_value < _min)
		{
			return _min;
		}
		if (_value > _max)
		{
			return _max;
		}
		return _value;
	}

	// _value modulo _length, always in [0, _length).
	public static int Repeat(int _value, int _length)
	{
		int result = _value % _length;
		return (result < 0) ? result + _length : result;
	}

	// Angle in degrees of the vector's XZ part, measured from +Z towards +X (a compass bearing),
	// so that DirectionOnXZ(AngleOnXZ(v)) points along v. In [-180, 180].
	public static float AngleOnXZ(Vector3 _vector)
	{
		return Mathf.Atan2(_vector.x, _vector.z) * Mathf.Rad2Deg;
	}

	// Unit vector on the XZ plane at the angle in degrees (0 is +Z, 90 is +X).
	public static Vector3 DirectionOnXZ(float _degrees)
	{
		float radians = _degrees * Mathf.Deg2Rad;
		return new Vector3(Mathf.Sin(radians), 0.0f, Mathf.Cos(radians));
	}

	// Whether _angle lies on the arc that goes from _start to _end with increasing angle (degrees, wrapping at 360).
	public static bool AngleInRange(float _angle, float _start, float _end)
	{
		float arc = Mathf.Repeat(_end - _start, 360.0f);
		float offset = Mathf.Repeat(_angle - _start, 360.0f);
		return offset <= arc;
	}
}
