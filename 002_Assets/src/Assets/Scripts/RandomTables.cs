using UnityEngine;

// Cheap random values for visual effects: tables filled once from a fixed seed and cycled through,
// so that effects never draw on (and never disturb) UnityEngine.Random, which gameplay uses.
public static class RandomTables
{
	private const int c_tableSize = 1024;
	private const int c_tableMask = c_tableSize - 1;
	private const int c_seed = 0x5EED;

	private static float[] s_values;
	private static Vector2[] s_insideUnitCircle;
	private static Vector2[] s_onUnitCircle;
	private static Vector3[] s_insideUnitSphere;

	private static int s_valueIndex;
	private static int s_insideUnitCircleIndex;
	private static int s_onUnitCircleIndex;
	private static int s_insideUnitSphereIndex;

	static RandomTables()
	{
		System.Random random = new System.Random(c_seed);

		s_values = new float[c_tableSize];
		s_insideUnitCircle = new Vector2[c_tableSize];
		s_onUnitCircle = new Vector2[c_tableSize];
		s_insideUnitSphere = new Vector3[c_tableSize];

		for (int i = 0; i < c_tableSize; ++i)
		{
			s_values[i] = (float)random.NextDouble();

			Vector2 circle;
			do
			{
				circle = new Vector2(Signed(random), Signed(random));
			}
			while (circle.sqrMagnitude > 1.0f);
			s_insideUnitCircle[i] = circle;

			float angle = (float)(random.NextDouble() * 2.0 * System.Math.PI);
			s_onUnitCircle[i] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

			Vector3 sphere;
			do
			{
				sphere = new Vector3(Signed(random), Signed(random), Signed(random));
			}
			while (sphere.sqrMagnitude > 1.0f);
			s_insideUnitSphere[i] = sphere;
		}
	}

	private static float Signed(System.Random _random)
	{
		return (float)(_random.NextDouble() * 2.0 - 1.0);
	}

	// In [0, 1).
	public static float Value
	{
		get
		{
			s_valueIndex = (s_valueIndex + 1) & c_tableMask;
			return s_values[s_valueIndex];
		}
	}

	public static Vector2 InsideUnitCircle
	{
		get
		{
			s_insideUnitCircleIndex = (s_insideUnitCircleIndex + 1) & c_tableMask;
			return s_insideUnitCircle[s_insideUnitCircleIndex];
		}
	}

	public static Vector2 OnUnitCircle
	{
		get
		{
			s_onUnitCircleIndex = (s_onUnitCircleIndex + 1) & c_tableMask;
			return s_onUnitCircle[s_onUnitCircleIndex];
		}
	}

	public static Vector3 InsideUnitSphere
	{
		get
		{
			s_insideUnitSphereIndex = (s_insideUnitSphereIndex + 1) & c_tableMask;
			return s_insideUnitSphere[s_insideUnitSphereIndex];
		}
	}
}
