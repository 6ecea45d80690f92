using UnityEngine;

public static class BoundsUtils
{
	public static Bounds BoundsFromMinMax(Vector3 _min, Vector3 _max)
	{
		return new Bounds((_min + _max) * 0.5f, _max - _min);
	}

	public static void BoundsFromMinMax(Vector3 _min, Vector3 _max, out Bounds o_bounds)
	{
		o_bounds = new Bounds((_min + _max) * 0.5f, _max - _min);
	}
}
