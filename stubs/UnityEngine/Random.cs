// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Random (a seeded System.Random behind it, so runs are repeatable).
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		static int s_seed = 0;
		static System.Random s_random = new System.Random(0);

		public static int seed
		{
			get { return s_seed; }
			set
			{
				s_seed = value;
				s_random = new System.Random(value);
			}
		}

		// Uniform in [0, 1], both ends included.
		public static float value { get { return (float)(s_random.Next(0x1000001) / (double)0x1000000); } }

		public static float Range(float min, float max)
		{
			float t = value;
			return min + (max - min) * t;
		}

		public static int Range(int min, int max)
		{
			if (min < max)
				return (int)(min + (long)(NextUInt() % (ulong)((long)max - min)));
			if (min > max)
				return (int)(min - (long)(NextUInt() % (ulong)((long)min - max)));
			return min;
		}

		static uint NextUInt() { return (uint)s_random.Next(0x10000) << 16 | (uint)s_random.Next(0x10000); }

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); } }

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(value);
				return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
			}
		}
	}
}
