/*
 * Shares reusable yield instructions so coroutines need not allocate a new one for every wait.
 * Fixed durations are built once as statics. WaitForSeconds(float) rounds each request to a 10ms
 * step and caches one instance per step, holding up to 128 entries; once full, it hands out
 * uncached instances, and Evict empties the cache. WaitForRealSeconds is a separate coroutine that
 * counts TimeEx frame time when available, and otherwise wall-clock time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

static public class YieldCache
{
	const float c_waitForSecondsGranularity = 0.01f; // granularity is 10ms
	const float c_rcpWaitForSecondsGranularity = 1.0f / c_waitForSecondsGranularity;
	const int c_maxCapacity = 128; // prevent unbounded cache growth

	/// <summary>
	/// Keyed by duration in 10ms steps, e.g. 0.25s is stored under key 25.
	/// </summary>
	static Dictionary<int, WaitForSeconds> s_waitForSeconds = new Dictionary<int, WaitForSeconds>();
	static WaitForSeconds		s_wait15Hz						= new WaitForSeconds(1.0f / 15.0f);
	static WaitForSeconds		s_wait10Hz						= new WaitForSeconds(1.0f / 10.0f);
	static WaitForSeconds		s_wait5Hz						= new WaitForSeconds(1.0f / 5.0f);
	static WaitForSeconds		s_waitForHalfSecond				= new WaitForSeconds(0.5f);			
	static WaitForSeconds		s_waitForOneSecond				= new WaitForSeconds(1.0f);			
	static WaitForSeconds		s_waitForTwoSeconds				= new WaitForSeconds(2.0f);			
	static WaitForSeconds		s_waitForThreeSeconds			= new WaitForSeconds(3.0f);			
	static WaitForSeconds		s_waitForFourSeconds			= new WaitForSeconds(4.0f);			
	static WaitForSeconds		s_waitForFiveSeconds			= new WaitForSeconds(5.0f);			
	static WaitForSeconds		s_waitForTenSeconds				= new WaitForSeconds(10.0f);
	static WaitForSeconds		s_waitForThirtySeconds			= new WaitForSeconds(30.0f);
	static WaitForSeconds		s_waitForOneMinute				= new WaitForSeconds(60.0f);
	static WaitForEndOfFrame	s_waitForEndOfFrame				= new WaitForEndOfFrame();
	static WaitForFixedUpdate	s_waitForFixedUpdate			= new WaitForFixedUpdate();

	static public WaitForSeconds WaitForSeconds(float _seconds)
	{
		int key = WaitForSecondsKey(_seconds);

		if (s_waitForSeconds.ContainsKey(key))
		{
			return s_waitForSeconds[key];
		}
		else if (s_waitForSeconds.Count < c_maxCapacity)
		{
			// Built from the rounded key, not the request, so a cached wait can differ from
			// _seconds by up to 5ms: 0.123s gives key 12 and waits 0.12s.
			WaitForSeconds waitForSeconds = new WaitForSeconds(WaitForSecondsDuration(key));
			s_waitForSeconds[key] = waitForSeconds;
			return waitForSeconds;
		}
		else
		{
			// With the cache full, any unseen duration gets a fresh, unrounded instance, allocated
			// again on every call.
			return new WaitForSeconds(_seconds);
		}
	}

	static public IEnumerator WaitForRealSeconds(float _seconds, PauseLevel _level)
	{ 
		if (TimeEx.IsAvailable)
		{
			float startTime = 0.0f;
			// Sums TimeEx's per-frame delta for the given pause level after each yielded frame; a
			// zero or negative duration ends before yielding at all.
			while (startTime < _seconds)
			{
				yield return null;
				startTime += TimeEx.DeltaTime(_level);
			}
		}
		else
		{
			// Falls back to realtimeSinceStartup, which ignores Time.timeScale, and checks it once
			// per frame.
			float startTime = Time.realtimeSinceStartup;
			float endTime = startTime + _seconds;
			float time = startTime;
			while (time < endTime)
			{
				yield return null;
				time = Time.realtimeSinceStartup;
			}
		}
	}

	static public WaitForSeconds Wait15Hz { get { return s_wait15Hz; } }
	static public WaitForSeconds Wait10Hz { get { return s_wait10Hz; } }
	static public WaitForSeconds Wait5Hz { get { return s_wait5Hz; } }
	static public WaitForSeconds WaitForHalfSecond { get { return s_waitForHalfSecond; } }
	static public WaitForSeconds WaitForOneSecond { get { return s_waitForOneSecond; } }
	static public WaitForSeconds WaitForTwoSeconds { get { return s_waitForTwoSeconds; } }
	static public WaitForSeconds WaitForThreeSeconds { get { return s_waitForThreeSeconds; } }
	static public WaitForSeconds WaitForFourSeconds { get { return s_waitForFourSeconds; } }
	static public WaitForSeconds WaitForFiveSeconds { get { return s_waitForFiveSeconds; } }
	static public WaitForSeconds WaitForTenSeconds { get { return s_waitForTenSeconds; } }
	static public WaitForSeconds WaitForThirtySeconds { get { return s_waitForThirtySeconds; } }
	static public WaitForSeconds WaitForOneMinute { get { return s_waitForOneMinute; } }
	static public WaitForEndOfFrame WaitForEndOfFrame { get { return s_waitForEndOfFrame; } }
	static public WaitForFixedUpdate WaitForFixedUpdate { get { return s_waitForFixedUpdate; } }

	/// <summary>
	/// Clears only the per-duration cache; the fixed static instances are kept, and instances
	/// already handed out remain usable by their holders.
	/// </summary>
	static public void Evict()
	{
		s_waitForSeconds.Clear();
	}

	static private int WaitForSecondsKey(float _seconds)
	{
		// Rounds to the nearest 10ms step, e.g. 1.234s becomes 123.4 and then key 123.
		return Mathf.RoundToInt(_seconds * c_rcpWaitForSecondsGranularity);
	}

	static private float WaitForSecondsDuration(int _key)
	{
		return (float)_key * c_waitForSecondsGranularity;
	}
}
