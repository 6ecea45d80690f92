// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Time (advanced by Engine.Frame, not by the wall clock).
using System;

namespace UnityEngine
{
	public sealed class Time
	{
		internal static double s_time, s_fixedTime, s_levelLoadTime, s_realtime;
		internal static float s_deltaTime, s_smoothDeltaTime, s_timeScale = 1f, s_fixedDeltaTime = 0.02f, s_maximumDeltaTime = 1f / 3f;
		internal static int s_frameCount, s_captureFramerate;
		internal static bool s_inFixedStep;

		public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
		public static float deltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; } }
		public static float fixedTime { get { return (float)s_fixedTime; } }
		public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = Math.Max(value, 0.0001f); } }
		public static float maximumDeltaTime { get { return s_maximumDeltaTime; } set { s_maximumDeltaTime = value; } }
		public static float smoothDeltaTime { get { return s_smoothDeltaTime; } }
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(value, 0f); } }
		public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }
		public static float realtimeSinceStartup { get { return (float)s_realtime; } }
		public static int frameCount { get { return s_frameCount; } }
		public static int captureFramerate { get { return s_captureFramerate; } set { s_captureFramerate = value; } }

		internal static void Advance(float _deltaTime)
		{
			float unscaled = s_captureFramerate > 0 ? 1f / s_captureFramerate : Math.Max(_deltaTime, 0f);
			s_realtime += unscaled;
			s_deltaTime = Math.Min(unscaled, s_maximumDeltaTime) * s_timeScale;
			s_time += s_deltaTime;
			s_smoothDeltaTime = s_frameCount == 0 ? s_deltaTime : s_smoothDeltaTime + (s_deltaTime - s_smoothDeltaTime) * 0.2f;
			++s_frameCount;
		}

		internal static void ResetState()
		{
			s_time = s_fixedTime = s_levelLoadTime = s_realtime = 0.0;
			s_deltaTime = s_smoothDeltaTime = 0f;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
			s_maximumDeltaTime = 1f / 3f;
			s_frameCount = s_captureFramerate = 0;
			s_inFixedStep = false;
		}
	}
}
