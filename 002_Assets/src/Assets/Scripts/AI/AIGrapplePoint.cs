/*
 * Works out, for each of four AI difficulty levels, inner and outer start and end track positions
 * (spline t values) for the GrapplePoint on the same object, plus a copy mirrored in t for the
 * reversed track. Awake calls EnsurePerDifficultyData, which fills any missing array by running
 * GenerateBasicData and then GenerateBasicReversedData, because the reversed values are computed
 * from the forward ones. GenerateBasicData starts from GetDefaultRange and narrows it according to
 * how the track curves over that range. OnReverseTrack swaps the two arrays and mirrors the scalar
 * t fields, so calling it twice restores the first state.
 */
using UnityEngine;

[RequireComponent(typeof(GrapplePoint))]
[AddComponentMenu("AI/AI Grapple Point")]
public class AIGrapplePoint : MonoBehaviour
{
	[HideInInspector] [SerializeField]
	private Data[] m_perDifficultyData = null;
	[HideInInspector] [SerializeField]
	private Data[] m_perDifficultyDataReversed = null;

	// Basic data
	private static readonly float[] s_difficultyOffset = new float[] { 0.75f, 0.5f, 0.25f, 0.0f };
	private static readonly float[] s_difficultyScale  = new float[] { 0.25f, 0.5f, 0.75f, 1.0f };

	/// <summary>
	/// Holds four t values along the track spline. GenerateBasicData clamps each one into the
	/// GrapplePoint's startProp to endProp range.
	/// </summary>
	[System.Serializable]
	public class Data
	{
		public float m_innerStartT;
		public float m_outerStartT;
		public float m_innerEndT;
		public float m_outerEndT;

		//------------------------------------------------------------------------//

		public Data Clone()
		{
			return new Data
			{
				m_innerStartT = m_innerStartT,
				m_outerStartT = m_outerStartT,
				m_innerEndT = m_innerEndT,
				m_outerEndT = m_outerEndT,
			};
		}
	}

	/// <summary>
	/// Each array is rebuilt only when it is null or not exactly four long. Both arrays are
	/// allocated before any generation runs, so the EnsurePerDifficultyData calls made inside the
	/// generators find valid arrays and return at once.
	/// </summary>
	public void EnsurePerDifficultyData()
	{
		bool generateBasic = false;
		if (m_perDifficultyData == null || m_perDifficultyData.Length != 4)
		{
			m_perDifficultyData = new Data[4];
			for (int i = 0; i < 4; ++i)
			{
				m_perDifficultyData[i] = new Data();
			}
			generateBasic = true;
		}

		bool generateReversed = false;
		if (m_perDifficultyDataReversed == null || m_perDifficultyDataReversed.Length != 4)
		{
			m_perDifficultyDataReversed = new Data[4];
			for (int i = 0; i < 4; ++i)
			{
				m_perDifficultyDataReversed[i] = new Data();
			}
			generateReversed = true;
		}

		if (generateBasic)
		{
			for (int i = 0; i < 4; ++i)
			{
				GenerateBasicData((AIDifficulty)i);
			}
		}

		// This must follow the basic pass, because every reversed value is mirrored from the
		// matching forward entry.
		if (generateReversed)
		{
			for (int i = 0; i < 4; ++i)
			{
				GenerateBasicReversedData((AIDifficulty)i);
			}
		}
	}

	private void Awake()
	{
		EnsurePerDifficultyData();
	}

	private void Start() {}

	private GrapplePoint m_cachedGrapplePoint = null;
	public GrapplePoint TargetGrapplePoint
	{
		get
		{
			// Caches the lookup. RequireComponent keeps a GrapplePoint on this object.
			if (m_cachedGrapplePoint == null)
			{
				m_cachedGrapplePoint = GetComponent<GrapplePoint>();
			}
			return m_cachedGrapplePoint;
		}
	}

	/// <summary>
	/// Seed t values for GetDefaultRange. OnReverseTrack mirrors these together with the core zone
	/// pair below.
	/// </summary>
	public float m_minT = 0.0f;
	public float m_maxT = 0.0f;

	public float m_coreZoneStartT = 0.0f;
	public float m_coreZoneEndT = 0.0f;

	/// <summary>
	/// Starts each end from m_minT or m_maxT and refines it four times. Each pass takes the track
	/// point and unit tangent at the current t, slides the point along the tangent by the grapple
	/// point's forward offset from it, re-finds the nearest t, and clamps that t to
	/// startProp..endProp. With no TrackSpline the seed values are returned unchanged.
	/// </summary>
	public void GetDefaultRange(out float o_startT, out float o_endT)
	{
		o_startT = m_minT;
		o_endT = m_maxT;
		TrackSpline trackSpline = TargetGrapplePoint.TargetTrackSpline;
		if (trackSpline != null)
		{
			for (int i = 0; i != 4; ++i)
			{
				Vector3 v = trackSpline.PointAtT(o_startT);
				Vector3 t = trackSpline.TangentAtT(o_startT).normalized;
				float fwdDist = Vector3.Dot(TargetGrapplePoint.Position - v, t);
				v += t * fwdDist;
				o_startT = trackSpline.ClosestTTo(v);
				o_startT = Mathf.Clamp(o_startT, TargetGrapplePoint.startProp, TargetGrapplePoint.endProp);

				v = trackSpline.PointAtT(o_endT);
				t = trackSpline.TangentAtT(o_endT).normalized;
				fwdDist = Vector3.Dot(TargetGrapplePoint.Position - v, t);
				v += t * fwdDist;
				o_endT = trackSpline.ClosestTTo(v);
				o_endT = Mathf.Clamp(o_endT, TargetGrapplePoint.startProp, TargetGrapplePoint.endProp);
			}
		}
	}

	public void GenerateBasicData(AIDifficulty _difficulty)
	{
		EnsurePerDifficultyData();
		Data data = m_perDifficultyData[(int)_difficulty];
		TrackSpline trackSpline = TargetGrapplePoint.TargetTrackSpline;
		if (trackSpline != null)
		{
			float startT;
			float endT;
			GetDefaultRange(out startT, out endT);

			float defaultRange = endT - startT;

			float totalCurvature = 0.0f;
			// Sums the curvature at the four interior fifths of the range (props 0.2 to 0.8) and
			// skips both ends. A sum within ±0.5 counts as straight and leaves both mods at zero
			// before the offset is added.
			for (int i = 1; i < 5; ++i)
			{
				float prop = i/5.0f;
				float t = startT + prop * defaultRange;
				totalCurvature += trackSpline.CurveAtT(t);
			}

			float basicProp = defaultRange * 0.1f;

			float startModProp = 0.0f;
			float endModProp = 0.0f;
			if (totalCurvature < -0.5f)
			{
				// Turning right
				startModProp =  basicProp;
				endModProp = -basicProp;
			}

			if (totalCurvature > 0.5f)
			{
				// Turning left
				startModProp = -basicProp;
				endModProp =  basicProp;
			}

			float scaleProp = s_difficultyScale[(int)_difficulty];
			float offsetProp = s_difficultyOffset[(int)_difficulty];

			// Example: a default range of 1.0 gives basicProp 0.1. A right turn at index 0 gives a
			// start mod of 0.75·0.1 + 0.25·0.1 = 0.1 and an end mod of 0.075 − 0.025 = 0.05.
			startModProp = offsetProp * basicProp + scaleProp * startModProp;
			endModProp = offsetProp * basicProp + scaleProp * endModProp;

			float startProp = TargetGrapplePoint.startProp;
			float endProp = TargetGrapplePoint.endProp;

			// A positive mod pulls an end inward (start later, end earlier). At index 3, a right
			// turn gives a negative end mod, which pushes the outer pair outward before clamping.
			data.m_innerStartT = Mathf.Clamp(startT + startModProp, startProp, endProp);
			data.m_outerStartT = Mathf.Clamp(startT + endModProp,   startProp, endProp);
			data.m_innerEndT   = Mathf.Clamp(endT   - startModProp, startProp, endProp);
			data.m_outerEndT   = Mathf.Clamp(endT   - endModProp,   startProp, endProp);
		}
		else
		{
			// Without a TrackSpline every value is zeroed.
			data.m_innerStartT = 0.0f;
			data.m_outerStartT = 0.0f;
			data.m_innerEndT = 0.0f;
			data.m_outerEndT = 0.0f;
		}
	}

	public void GenerateBasicReversedData(AIDifficulty _difficulty)
	{
		EnsurePerDifficultyData();
		Data reversedData = m_perDifficultyDataReversed[(int)_difficulty];
		Data basicData = m_perDifficultyData[(int)_difficulty];
		if (reversedData != null && basicData != null)
		{
			// Mirrors each t as maxT minus t and swaps start with end. For example, an interval
			// from 2 to 5 on a spline with MaxT 10 becomes 5 to 8. maxT is 0 when no spline is
			// set.
			float maxT = TargetGrapplePoint.TargetTrackSpline != null ? TargetGrapplePoint.TargetTrackSpline.MaxT : 0.0f;
			reversedData.m_innerStartT = maxT - basicData.m_innerEndT;
			reversedData.m_outerStartT = maxT - basicData.m_outerEndT;
			reversedData.m_innerEndT = maxT - basicData.m_innerStartT;
			reversedData.m_outerEndT = maxT - basicData.m_outerStartT;
		}
	}

	public Data GetData(AIDifficulty _difficulty)
	{
		int dif = (int)_difficulty;
		return m_perDifficultyData[dif];
	}

	public void SetData(AIDifficulty _difficulty, Data _data)
	{
		int dif = (int)_difficulty;
		m_perDifficultyData[dif] = _data;
	}

	public Data GetReversedData(AIDifficulty _difficulty)
	{
		int dif = (int)_difficulty;
		return m_perDifficultyDataReversed[dif];
	}

	public void SetReversedData(AIDifficulty _difficulty, Data _data)
	{
		int dif = (int)_difficulty;
		m_perDifficultyDataReversed[dif] = _data;
	}

	public void OnReverseTrack()
	{
		// Swap forward and reverse data
		Data[] tmp = m_perDifficultyData;
		// Swapping lets the reversed entries become the forward ones without regenerating
		// anything.
		m_perDifficultyData = m_perDifficultyDataReversed;
		m_perDifficultyDataReversed = tmp;

		// Reverse basic ts
		float maxT = TargetGrapplePoint.TargetTrackSpline != null ? TargetGrapplePoint.TargetTrackSpline.MaxT : 0.0f;

		// The originals are saved first because each mirrored start comes from the old end and
		// each mirrored end from the old start. For example, min 2 and max 5 with MaxT 10 become 5
		// and 8.
		float origMinT = m_minT;
		float origMaxT = m_maxT;
		float origCoreZoneStartT = m_coreZoneStartT;
		float origCoreZoneEndT = m_coreZoneEndT;

		m_minT = maxT - origMaxT;
		m_maxT = maxT - origMinT;
		m_coreZoneStartT = maxT - origCoreZoneEndT;
		m_coreZoneEndT = maxT - origCoreZoneStartT;
	}
}
