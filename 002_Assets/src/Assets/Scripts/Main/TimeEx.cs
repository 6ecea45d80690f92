/*
 * Keeps a ref-counted pause for each PauseLevel and a delta time that keeps running while the game
 * is paused. RequestPause and RequestUnPause adjust a level's count and recompute the global
 * state, which zeroes Time.timeScale and mutes audio while any level is held. DeltaTime then gives
 * real elapsed time to levels at or below the first held level, and the normal, now zero, delta to
 * the rest.
 */
using UnityEngine;

public class TimeEx : MonoBehaviour
{
	private struct PauseData
	{
		public void AddRef()
		{
			m_refs ++;
		}
		
		public void Release()
		{
			m_refs --;
		}
		
		public int RefCount
		{
			get{ return m_refs; }
		}
		
		private int m_refs;
	}
	
	private static float s_lastTimeSinceStartup;
	private static float s_unscaledDeltaTime;
	private static float s_timeScale = 1.0f;
	private static PauseLevel s_highestPauseLevel;
	private static bool s_paused;
	private static int s_numPauseLevels = System.Enum.GetValues(typeof(PauseLevel)).Length;
	/// <summary>
	/// Elements are changed in place through the array indexer; copying a PauseData into a local
	/// first would lose the count change.
	/// </summary>
	private static PauseData[] s_pauseData = new PauseData[System.Enum.GetValues(typeof(PauseLevel)).Length];
	private static bool s_valid;
	
	private void Awake()
	{
		s_valid = true;
	}
	
	private void Update()
	{
		// Measured from real time so it keeps advancing while timeScale is zero; clamped so the
		// first frame or a long hitch gives at most maximumDeltaTime.
		s_unscaledDeltaTime = Mathf.Clamp(Time.realtimeSinceStartup - s_lastTimeSinceStartup, 0.0f, Time.maximumDeltaTime);
		s_lastTimeSinceStartup = Time.realtimeSinceStartup;
	}

	//-----------------------------------------------------------------------
	// Public functions
	//-----------------------------------------------------------------------

	public static void RequestPause(PauseLevel _level)
	{
		s_pauseData[(int)_level].AddRef();
		CalculatePauseLevels();	
	}
	
	public static void RequestUnPause(PauseLevel _level)
	{
		s_pauseData[(int)_level].Release();
		CalculatePauseLevels();
	}
	
	//-----------------------------------------------------------------------
	public static float DeltaTime(PauseLevel _level)
	{
		if(s_paused && (int)_level <= (int)s_highestPauseLevel)
		{
			return s_unscaledDeltaTime;
		}
		else
		{
			return Time.deltaTime;
		}
	}
	
	//-----------------------------------------------------------------------
	private static void CalculatePauseLevels()
	{
		s_paused = false;
		// Scans from index 0, so the lowest held enum value becomes s_highestPauseLevel.
		for(int i=0; i<s_numPauseLevels; i++)
		{
			if(s_pauseData[i].RefCount > 0)
			{
				s_paused = true;
				s_highestPauseLevel = (PauseLevel)i;
				break;
			}
		}
		Time.timeScale = s_paused ? 0.0f : s_timeScale;
				AudioListener.volume = s_paused ? 0.0f : Settings.SoundVolume;
	}

	//-----------------------------------------------------------------------
	// Public
	//-----------------------------------------------------------------------
	
	public static bool IsAvailable { get{ return s_valid;} }

	public static float TimeScale
	{
		get
		{
			return s_timeScale;
		}
		set
		{
			// Takes effect at once unless a pause is held, in which case it is applied when the
			// last pause is released.
			s_timeScale = value;
			CalculatePauseLevels();
		}
	}
};
