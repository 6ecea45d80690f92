/*
 * Holds one race challenge: a type, a single threshold in m_data1 and an optional requirement to
 * win. HasPassed compares the threshold against RaceStats in the way the type selects, and when
 * m_mustWin is set it also needs first place. GetDescription builds the matching localised text
 * with the threshold filled in.
 */
using UnityEngine;
using System;

[Serializable]
public class BonusObjective
{
	public enum Type
	{
		None,
		SingleLapTime,
		TotalRaceTime,
		UseNumBoostsLEq,
		UseNumBoostsGEq,
		MaxSpeed,
		NumGrapplesFiredLEq,
		NumVehicleCollisionsLEq,
		NumLapsLess,
		NumLapsLEq,
		NumLapsGEq,
		TutorialPerfectTraining,
		TutorialPerfectPractice
	}
	
	public Type m_type;
	
	public float m_data1;
	
	public bool  m_mustWin;
	
	private int IntData1
	{
		// Casting truncates toward zero, so an m_data1 of 2.9 is compared as 2.
		get { return (int)m_data1; }
	}
	
	private float FloatData1
	{
		get { return m_data1; }
	}
	
	public bool HasPassed(RaceStats _stats)
	{
		return HasPassedImpl(_stats) && WinCondition(_stats);
	}
	
	private bool HasPassedImpl(RaceStats _stats)
	{
		switch (m_type)
		{
			case Type.None:
			case Type.TutorialPerfectTraining:
			case Type.TutorialPerfectPractice:
				{
					// These types never pass this check, whatever the stats.
					return false;
				}
			case Type.SingleLapTime:
				{
					return _stats.m_bestLapTime <= FloatData1;
				}
			case Type.TotalRaceTime:
				{
					// The race must be fully completed, so a fast but unfinished run fails.
					return (_stats.m_numLapsRemaining == 0) && _stats.m_raceTime <= FloatData1;
				}
			case Type.UseNumBoostsLEq:
				{
					return _stats.m_stats.NumBoostsHit <= IntData1;
				}
			case Type.UseNumBoostsGEq:
				{
					return _stats.m_stats.NumBoostsHit >= IntData1;
				}
			case Type.NumGrapplesFiredLEq:
				{
					return _stats.m_stats.NumGrapplesFired <= IntData1;
				}
			case Type.NumVehicleCollisionsLEq:
				{
					return _stats.m_stats.NumVehicleCollisions <= IntData1;
				}
			case Type.MaxSpeed:
				{
					return _stats.m_stats.MaxSpeed >= FloatData1;
				}
			case Type.NumLapsLess:
				{
					return _stats.m_numLapsCompleted < IntData1;
				}
			case Type.NumLapsLEq:
				{
					return _stats.m_numLapsCompleted <= IntData1;
				}
			case Type.NumLapsGEq:
				{
					return _stats.m_numLapsCompleted >= IntData1;
				}
		}
		
		// Reached only when m_type holds a value outside the enum, such as a cast integer.
		Debug.LogError("Unrecognised type: " + m_type);
		return false;
	}
	
	public string GetDescription()
	{
		// The key is built from the enum name, for example ID_ObjectiveMaxSpeed. Types outside the
		// two groups below keep their text unformatted.
		string ret = Language.Get("ID_Objective" + m_type);
		switch (m_type)
		{
			case Type.SingleLapTime:
			case Type.TotalRaceTime:
			case Type.MaxSpeed:
				{
					ret = string.Format(ret, FloatData1);
					break;
				}
			case Type.UseNumBoostsLEq:
			case Type.UseNumBoostsGEq:
			case Type.NumGrapplesFiredLEq:
			case Type.NumVehicleCollisionsLEq:
			case Type.NumLapsLess:
			case Type.NumLapsLEq:
			case Type.NumLapsGEq:
				{					
					ret = string.Format(ret, IntData1);
					break;
				}
		}
		
		if (m_mustWin)
		{
			ret += Language.Get("ID_ObjectiveAndWin");
		}
		
		return ret;
	}
	
	private bool WinCondition(RaceStats _stats)
	{
		// Without m_mustWin any finish counts; with it, only position 1 passes.
		return !m_mustWin || _stats.m_finishPosition == 1;
	}
}
