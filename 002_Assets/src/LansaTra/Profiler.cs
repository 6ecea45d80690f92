/*
 * Profiler API whose sampling methods have empty bodies; calls to them are compiled out unless
 * ENABLE_PROFILER_REPLACEMENT is defined, and Enabled is fixed at false.
 */
using System.Diagnostics;


namespace LansaTra
{
	class Profiler
	{
		static public bool Enabled { get { return false; } }

		/// <summary>
		/// Plain data holder for per-sample timing fields; nothing in this class reads or writes
		/// them.
		/// </summary>
		public class Timer
		{
			public string m_name;
			public bool m_started;
			public long m_startTime;
			public long m_peakTime;
			public long m_lastPeakTime;
			public long m_maxPeakTime;
			public long m_time;
			public long m_lastTime;
			public long m_totalTime;
			public int m_count;
			public int m_lastCount;
			public int m_totalCount;
		}

		[Conditional("ENABLE_PROFILER_REPLACEMENT")]
		static public void BeginSample(string name)
		{
		}

		[Conditional("ENABLE_PROFILER_REPLACEMENT")]
		static public void BeginSample(Timer timer)
		{
		}

		[Conditional("ENABLE_PROFILER_REPLACEMENT")]
		static public void EndSample()
		{
		}

		[Conditional("ENABLE_PROFILER_REPLACEMENT")]
		static public void Update()
		{
		}
	}
}
