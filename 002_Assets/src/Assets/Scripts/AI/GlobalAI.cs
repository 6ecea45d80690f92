/*
 * A single scene-wide object that sets each AI racer's rubber banding from how far registered
 * humans and AIs have progressed around the track. Get finds the root object named __GlobalAI or
 * creates it from a prefab, and vehicles then register with it. Registering the first AI starts
 * InfrequentUpdate every two seconds, and unregistering the last one cancels it. Each update
 * converts positions into 60 m segments, reads biases from the race manager's AI schedule, and
 * picks a global banding from the gaps between the packs. The highest- and lowest-difficulty AI
 * each get their own biased banding.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu ("AI/Global AI")]
public class GlobalAI : MonoBehaviour
{
	private const string c_globalAIName = "__GlobalAI";
	private const string c_globalAIFind = "/__GlobalAI";
	private const string c_globalAIPrefab = "Prefabs/AI/GlobalAI";

	/// <summary>
	/// In seconds, used as both the first delay and the repeat interval of InfrequentUpdate.
	/// </summary>
	private const float c_interval = 2.0f;
	private const float c_segmentSize = 60.0f; // 60 meters long

	private TrackLocation m_finishLocation;
	private RaceManager m_raceManager = null;
	private RubberBanding m_globalRubberBanding = RubberBanding.None;

	/// <summary>
	/// Track length divided by 60, e.g. a 1200 m lap gives 20. Falls back to 1 when the track
	/// length is NaN.
	/// </summary>
	private float m_segmentsPerLap = 0.0f;

	private List< Vehicle > m_ais = null;
	private List< Vehicle > m_humans = null;

	void Awake()
	{
		m_ais = new List< Vehicle >();
		m_humans = new List< Vehicle >();

		m_globalRubberBanding = RubberBanding.None;

		// Located by the RaceControl tag. When it is null, CalculateAIBias leaves every bias at
		// zero.
		m_raceManager = GameObjectUtils.FindComponentWithTag< RaceManager >("RaceControl");
	}

	void Start()
	{
		m_finishLocation = FinishLine.Get().Location;
		float trackLength = TrackUtils.TrackLength(m_finishLocation);
		if (float.IsNaN(trackLength))
		{
			m_segmentsPerLap = 1.0f;
		}
		else
		{
			m_segmentsPerLap = trackLength / c_segmentSize;
		}
	}

	void OnDestroy()
	{
		m_ais = null;
		m_humans = null;
	}

	void BeginInfrequentUpdate()
	{
		m_globalRubberBanding = RubberBanding.None;
		// The global banding is reset first, so the +1 adjustments in InfrequentUpdate start from
		// None.
		InvokeRepeating("InfrequentUpdate", c_interval, c_interval);
	}

	void InfrequentUpdate()
	{
		if (m_humans.Count > 0)
		{
			// Work out the best and worst human (note best and worst can be the same human in single human races)
			float bestHumanSegment = float.MaxValue;
			float worstHumanSegment = 0.0f;
			// Progress is completed laps plus the covered fraction of the lap, fwd/(fwd+back),
			// times segments per lap. For example, 1 lap done and 300 m past the finish on a 1200
			// m lap at 20 segments per lap gives (1 + 0.25) × 20 = 25. NaN distances or a
			// zero-length loop leave only the completed laps. bestHumanSegment ends as the
			// smallest value and worstHumanSegment as the largest.
			for (int i = 0; i < m_humans.Count; ++i)
			{
				TrackLocation loc = m_humans[i].Location;
				float segment = m_humans[i].NumLapsDone;
				float fwd = TrackUtils.ForwardDistance(m_finishLocation, loc);
				float back = TrackUtils.ForwardDistance(loc, m_finishLocation);
				if (!float.IsNaN(fwd) && !float.IsNaN(back))
				{
					float length = fwd + back;
					if (length > float.Epsilon)
					{
						segment += fwd / length;
					}
				}
				segment *= m_segmentsPerLap;
				bestHumanSegment = Mathf.Min(bestHumanSegment, segment);
				worstHumanSegment = Mathf.Max(worstHumanSegment, segment);
			}

			// Work out the best and worst AI
			float bestAISegment = float.MaxValue;
			float worstAISegment = 0.0f;
			for (int i = 0; i < m_ais.Count; ++i)
			{
				TrackLocation loc = m_ais[i].Location;
				float segment = m_ais[i].NumLapsDone;
				float fwd = TrackUtils.ForwardDistance(m_finishLocation, loc);
				float back = TrackUtils.ForwardDistance(loc, m_finishLocation);
				if (!float.IsNaN(fwd) && !float.IsNaN(back))
				{
					float length = fwd + back;
					if (length > float.Epsilon)
					{
						segment += fwd / length;
					}
				}
				segment *= m_segmentsPerLap;
				bestAISegment = Mathf.Min(bestAISegment, segment);
				worstAISegment = Mathf.Max(worstAISegment, segment);
			}

			// Work out rubber banding
			int globalAIBias;
			int bestAIBias;
			int worstAIBias;
			// Passes the largest value of each pack, i.e. the furthest-along human and the
			// furthest-along AI.
			CalculateAIBias(worstHumanSegment, worstAISegment, out globalAIBias, out bestAIBias, out worstAIBias);

			// Work out who's best and worst
			VehicleAIController bestAI = null;
			VehicleAIController worstAI = null;
			AIDifficulty bestDifficulty = AIDifficulty.Easy;
			AIDifficulty worstDifficulty = AIDifficulty.Optimal;
			// bestAI is the first AI with the highest m_difficulty and worstAI the first with the
			// lowest. If all AIs share one difficulty, both are the same controller, and the loop
			// below gives it the best-AI banding.
			for (int i = 0; i < m_ais.Count; ++i)
			{
				VehicleAIController ctrl = m_ais[i].GetComponent< VehicleAIController >();
				if (bestAI == null || ctrl.m_difficulty > bestDifficulty)
				{
					bestAI = ctrl;
					bestDifficulty = ctrl.m_difficulty;
				}
				if (worstAI == null || ctrl.m_difficulty < worstDifficulty)
				{
					worstAI = ctrl;
					worstDifficulty = ctrl.m_difficulty;
				}
			}

			// Work out rubber banding
			int bestHumanGap = Mathf.RoundToInt(bestAISegment - worstHumanSegment);
			if (m_globalRubberBanding < RubberBanding.Slow)
				++bestHumanGap; // bias to favour speed up
			// The mirror case compares the rearmost human with the frontmost AI. Its +1 applies
			// when the current banding is above Fast.
			int worstHumanGap = Mathf.RoundToInt(bestHumanSegment - worstAISegment);
			if (m_globalRubberBanding > RubberBanding.Fast)
				++worstHumanGap; // bias to favour speed down

			// A gap above 1 selects VerySlow or VeryFast, and a gap of exactly 1 selects Slow or
			// Fast. The schedule's global bias is then added and the result clamped. Slowing wins
			// when both gaps are positive.
			if (bestHumanGap > 0)
			{
				// The worst human is behind the best AI (swap best AI with global AI as they would speed up)
				m_globalRubberBanding = BiasRubberBanding((bestHumanGap > 1 ? RubberBanding.VerySlow : RubberBanding.Slow), globalAIBias);
			}
			else if (worstHumanGap > 0)
			{
				// The best human is in front of the worst AI (swap worst AI with global AI as they would slow down)
				m_globalRubberBanding = BiasRubberBanding((worstHumanGap > 1 ? RubberBanding.VeryFast : RubberBanding.Fast), globalAIBias);
			}
			else
			{
				// The whole pack of AI should be genuinely helping rubber banding
				m_globalRubberBanding = BiasRubberBanding(RubberBanding.None, globalAIBias);

				// The best AI are those at the back who should help overtake, and the worst AI are those at the front helping people stay in the lead
				bestAIBias += Mathf.Max(0, Mathf.RoundToInt(worstHumanSegment - worstAISegment));
				// Together with the line above, the best-AI bias rises by the rounded lead of the
				// frontmost human over the frontmost AI, and the worst-AI bias falls by how far
				// the rearmost human trails the rearmost AI. For example, a lead of 2.3 segments
				// adds 2.
				worstAIBias += Mathf.Min(0, Mathf.RoundToInt(bestHumanSegment - bestAISegment));
			}

			// Apply biases
			RubberBanding bestAIRubberBanding = BiasRubberBanding(m_globalRubberBanding, bestAIBias);
			RubberBanding worstAIRubberBanding = BiasRubberBanding(m_globalRubberBanding, worstAIBias);

			// Update all AI
			for (int i = 0; i < m_ais.Count; ++i)
			{
				VehicleAIController ctrl = m_ais[i].GetComponent< VehicleAIController >();
				if (ctrl == bestAI)
				{
					ctrl.UpdateRubberBanding(bestAIRubberBanding);
				}
				else if (ctrl == worstAI)
				{
					ctrl.UpdateRubberBanding(worstAIRubberBanding);
				}
				else
				{
					ctrl.UpdateRubberBanding(m_globalRubberBanding);
				}
			}
		}
		else
		{
			// If there are no humans, then the AI does not rubber band
			for (int i = 0; i < m_ais.Count; ++i)
			{
				VehicleAIController ctrl = m_ais[i].GetComponent< VehicleAIController >();
				ctrl.UpdateRubberBanding(RubberBanding.None);
			}
		}
	}

	/// <summary>
	/// Moves a banding level by a whole number of enum steps and clamps it to the VerySlow–VeryFast
	/// range, so a large bias saturates at the end of the range.
	/// </summary>
	private RubberBanding BiasRubberBanding(RubberBanding _rubberBanding, int _bias)
	{
		int rubberBanding = (int)_rubberBanding + _bias;
		rubberBanding = MathUtils.Clamp(rubberBanding, (int)RubberBanding.VerySlow, (int)RubberBanding.VeryFast);
		return (RubberBanding)rubberBanding;
	}

	/// <summary>
	/// Scans keyframes in order and stops at the first whose m_propThroughRace exceeds the leading
	/// human's progress. It keeps the last keyframe before that point whose condition holds, so
	/// keyframes must be sorted by progress. With no race manager, no schedule or no match, every
	/// bias stays zero.
	/// </summary>
	private void CalculateAIBias(float _maxHumanSegment, float _maxAISegment, out int o_globalAIBias, out int o_bestAIBias, out int o_worstAIBias)
	{
		o_globalAIBias = 0;
		o_bestAIBias = 0;
		o_worstAIBias = 0;

		if (m_raceManager != null)
		{
			RaceAISchedule schedule = m_raceManager.AISchedule;
			if (schedule != null)
			{
				bool humanInFront = (_maxHumanSegment > _maxAISegment);
				bool aiInFront = (_maxAISegment > _maxHumanSegment);
				// Tied means less than one segment apart, so it can be true together with
				// humanInFront or aiInFront.
				bool tied = Mathf.Abs(_maxHumanSegment - _maxAISegment) < 1.0f;

				float totalRaceLength = m_raceManager.NumLaps * m_segmentsPerLap;
				// The leading human's progress as a fraction of the race. For example, 25 segments
				// in a 3-lap race at 20 segments per lap gives 25/60 ≈ 0.42.
				float propThroughRace = _maxHumanSegment / totalRaceLength;

				RaceAISchedule.KeyFrame keyFrame = null;
				for (int i = 0; i < schedule.m_keyFrames.Length; ++i)
				{
					RaceAISchedule.KeyFrame kf = schedule.m_keyFrames[i];

					if (kf.m_propThroughRace > propThroughRace)
						break;

					bool conditionMatch = false;
					switch (kf.m_condition)
					{
						case RaceAISchedule.Condition.None:
							conditionMatch = true;
							break;
						case RaceAISchedule.Condition.HumanInFront:
							conditionMatch = humanInFront;
							break;
						case RaceAISchedule.Condition.AIInFront:
							conditionMatch = aiInFront;
							break;
						case RaceAISchedule.Condition.Tie:
							conditionMatch = tied;
							break;
						case RaceAISchedule.Condition.TieOrHumanInFront:
							conditionMatch = tied || humanInFront;
							break;
						case RaceAISchedule.Condition.TieOrAIInFront:
							conditionMatch = tied || aiInFront;
							break;
					}

					if (conditionMatch)
					{
						keyFrame = kf;
					}
				}

				if (keyFrame != null)
				{
					o_globalAIBias = keyFrame.m_globalAIBias;
					o_bestAIBias = keyFrame.m_bestAIBias;
					o_worstAIBias = keyFrame.m_worstAIBias;
				}
			}
		}
	}

	/// <summary>
	/// A vehicle that is already registered is ignored. The update cycle starts only when the list
	/// goes from empty to one AI.
	/// </summary>
	public void RegisterAI(Vehicle _vehicle)
	{
		if (!m_ais.Contains(_vehicle))
		{
			m_ais.Add(_vehicle);

			if (m_ais.Count == 1)
			{
				BeginInfrequentUpdate();
			}
		}
	}

	/// <summary>
	/// Removing the last AI cancels every Invoke on this component, which stops InfrequentUpdate.
	/// </summary>
	public void UnregisterAI(Vehicle _vehicle)
	{
		if (m_ais.Contains(_vehicle))
		{
			m_ais.Remove(_vehicle);

			if (m_ais.Count == 0)
			{
				CancelInvoke();
			}
		}
	}

	public void RegisterHuman(Vehicle _vehicle)
	{
		if (!m_humans.Contains(_vehicle))
			m_humans.Add(_vehicle);
	}

	public void UnregisterHuman(Vehicle _vehicle)
	{
		if (m_humans.Contains(_vehicle))
			m_humans.Remove(_vehicle);
	}

	/// <summary>
	/// Reuses a root-level __GlobalAI object if one exists; otherwise it instantiates the prefab
	/// and renames it so that later calls find it.
	/// </summary>
	public static GlobalAI Get()
	{
		GameObject globalAIGO = GameObject.Find(c_globalAIFind);
		if (globalAIGO == null)
		{
			Object prefab = Resources.Load(c_globalAIPrefab, typeof(GameObject));
			globalAIGO = (GameObject)GameObject.Instantiate(prefab);
			globalAIGO.name = c_globalAIName;
		}
		return globalAIGO.GetComponent< GlobalAI >();
	}
}
