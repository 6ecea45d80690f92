/*
 * An asset holding normalised speed samples and a segment length for each named spline.
 */
using UnityEngine;

public class SpeedSchedule : ScriptableObject
{
	[System.Serializable]
	public class SplineData
	{
		public string m_name;
		public float[] m_normalisedSpeeds;
		public float m_segmentLength;
	}

	public SplineData[] m_splineData;
}
