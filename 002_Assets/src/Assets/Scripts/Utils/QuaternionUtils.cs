using System.Runtime.CompilerServices;
using UnityEngine;

// Rotations of vectors by unit quaternions, written out so that axis vectors cost only the terms they need.
public static class QuaternionUtils
{
	// _q * (0, 0, _z)
	public static Vector3 Mul00Z(Quaternion _q, float _z)
	{
		return new Vector3(
			2.0f * (_q.x * _q.z + _q.w * _q.y) * _z,
			2.0f * (_q.y * _q.z - _q.w * _q.x) * _z,
			(1.0f - 2.0f * (_q.x * _q.x + _q.y * _q.y)) * _z);
	}

	public static Vector3 Mul00Z(Quaternion _q)
	{
		return Mul00Z(_q, 1.0f);
	}

	// _q * (0, _y, 0)
	public static Vector3 Mul0Y0(Quaternion _q, float _y)
	{
		return new Vector3(
			2.0f * (_q.x * _q.y - _q.w * _q.z) * _y,
			(1.0f - 2.0f * (_q.x * _q.x + _q.z * _q.z)) * _y,
			2.0f * (_q.y * _q.z + _q.w * _q.x) * _y);
	}

	public static Vector3 Mul0Y0(Quaternion _q)
	{
		return Mul0Y0(_q, 1.0f);
	}

	// _q * (_x, 0, 0)
	public static Vector3 MulX00(Quaternion _q, float _x)
	{
		return new Vector3(
			(1.0f - 2.0f * (_q.y * _q.y + _q.z * _q.z)) * _x,
			2.0f * (_q.x * _q.y + _q.w * _q.z) * _x,
			2.0f * (_q.x * _q.z - _q.w * _q.y) * _x);
	}

	public static Vector3 MulX00(Quaternion _q)
	{
		return MulX00(_q, 1.0f);
	}

	public static Quaternion Normalise(Quaternion _q)
	{
		float magnitude = Mathf.Sqrt(_q.x * _q.x + _q.y * _q.y + _q.z * _q.z + _q.w * _q.w);
		if (magnitude < 1e-06f)
		{
			return Quaternion.identity;
		}

		float scale = 1.0f / magnitude;
		return new Quaternion(_q.x * scale, _q.y * scale, _q.z * scale, _q.w * scale);
	}

	// io_vector = _q * io_vector
	public static void QuaternionMul(ref Vector3 io_vector, ref Quaternion _q)
	{
		Rotate(ref io_vector.x, ref io_vector.y, ref io_vector.z, ref _q);
	}

	// Rotates in place the three consecutive floats that start at io_x, as in
	// QuaternionMul(ref v.x, ref q) on a Vector3 or on the xyz of a Vector4.
	public static void QuaternionMul(ref float io_x, ref Quaternion _q)
	{
		Rotate(ref io_x, ref Unsafe.Add(ref io_x, 1), ref Unsafe.Add(ref io_x, 2), ref _q);
	}

	private static void Rotate(ref float io_x, ref float io_y, ref float io_z, ref Quaternion _q)
	{
		// v' = v + w * t + (q.xyz x t), with t = 2 * (q.xyz x v)
		float tx = 2.0f * (_q.y * io_z - _q.z * io_y);
		float ty = 2.0f * (_q.z * io_x - _q.x * io_z);
		float tz = 2.0f * (_q.x * io_y - _q.y * io_x);

		float x = io_x + _q.w * tx + (_q.y * tz - _q.z * ty);
		float y = io_y + _q.w * ty + (_q.z * tx - _q.x * tz);
		float z = io_z + _q.w * tz + (_q.x * ty - _q.y * tx);

		io_x = x;
		io_y = y;
		io_z = z;
	}
}
