using UnityEngine;

public static class Vector3Utils
{
	public static Vector3 LerpNoClamp(Vector3 _from, Vector3 _to, float _t)
	{
		return new Vector3(
			_from.x + (_to.x - _from.x) * _t,
			_from.y + (_to.y - _from.y) * _t,
			_from.z + (_to.z - _from.z) * _t);
	}

	// Normalises in place; a vector too short to have a direction becomes zero, as Vector3.Normalize does.
	public static void Normalise(ref Vector3 io_vector)
	{
		float magnitude = Mathf.Sqrt(io_vector.x * io_vector.x + io_vector.y * io_vector.y + io_vector.z * io_vector.z);
		if (magnitude > 1e-05f)
		{
			float scale = 1.0f / magnitude;
			io_vector.x *= scale;
			io_vector.y *= scale;
			io_vector.z *= scale;
		}
		else
		{
			io_vector = Vector3.zero;
		}
	}

	public static float DistanceSqr(Vector3 _a, Vector3 _b)
	{
		float x = _a.x - _b.x;
		float y = _a.y - _b.y;
		float z = _a.z - _b.z;
		return x * x + y * y + z * z;
	}

	public static Vector3 Min(Vector3 _a, Vector3 _b, Vector3 _c, Vector3 _d)
	{
		return Vector3.Min(Vector3.Min(_a, _b), Vector3.Min(_c, _d));
	}

	public static Vector3 Max(Vector3 _a, Vector3 _b, Vector3 _c, Vector3 _d)
	{
		return Vector3.Max(Vector3.Max(_a, _b), Vector3.Max(_c, _d));
	}

	// Each component picked at random between the two vectors' components.
	public static Vector3 RandomRange(Vector3 _min, Vector3 _max)
	{
		return new Vector3(
			Random.Range(_min.x, _max.x),
			Random.Range(_min.y, _max.y),
			Random.Range(_min.z, _max.z));
	}
}
