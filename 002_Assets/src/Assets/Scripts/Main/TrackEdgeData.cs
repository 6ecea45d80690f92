/*
 * Stores the wall type along the track's inner and outer edges as step changes keyed by spline
 * parameter. Each Get method returns the start type until the first keyframe below _t, then the
 * type of the last keyframe below it, so keyframes must be sorted by ascending m_t. OnReverseTrack
 * rewrites the data for travel in the opposite direction.
 */
using UnityEngine;
using System;

[AddComponentMenu("Track/Track Edge Data")]
[RequireComponent(typeof(TrackSpline))]
public class TrackEdgeData : MonoBehaviour
{
	[Serializable]
	public class KeyFrame
	{
		public TrackEdgeType	m_type;
		public float			m_t;
	}
	
	public KeyFrame[] m_innerWallData;
	public KeyFrame[] m_outerWallData;

	public TrackEdgeType m_startInnerType;
	public TrackEdgeType m_startOuterType;


	public TrackEdgeType GetInnerWallType(float _t)
	{
		TrackEdgeType wallType = m_startInnerType;
		int numKeyframes = 0;
		while(numKeyframes < m_innerWallData.Length)
		{
			// Strictly below: with start A and keys (10,B), (20,C), a _t of 10 gives A and 15
			// gives B.
			if(m_innerWallData[numKeyframes].m_t >= _t)
			{
				break;
			}
			wallType = m_innerWallData[numKeyframes++].m_type;
		}
		
		return wallType;
	}
	
	public TrackEdgeType GetOuterWallType(float _t)
	{
		TrackEdgeType wallType = m_startOuterType;
		int numKeyframes = 0;
		while(numKeyframes < m_outerWallData.Length)
		{
			if(m_outerWallData[numKeyframes].m_t >= _t)
			{
				break;
			}
			wallType = m_outerWallData[numKeyframes++].m_type;
		}
		
		return wallType;
	}
	
	public void OnReverseTrack()
	{
		TrackSpline trackSpline = GetComponent<TrackSpline>();
		// Driving the other way puts the inner wall on the outside.
		CoreUtils.Swap(ref m_innerWallData, ref m_outerWallData);
		CoreUtils.Swap(ref m_startInnerType, ref m_startOuterType);
		
		if(m_innerWallData != null && m_innerWallData.Length > 0)
		{
			int count = m_innerWallData.Length;
			KeyFrame[] data = new KeyFrame[count];
			TrackEdgeType lastType = m_startInnerType;
			for(int i = 0;i < count;i++ )
			{
				KeyFrame src = m_innerWallData[i];
				KeyFrame dest = new KeyFrame();

				// Each reversed key takes the type in force before the old key, and the last old
				// type becomes the new start; with MaxT 100, start A and keys (10,B), (20,C)
				// become start C and keys (80,B), (90,A).
				dest.m_type = lastType;

				dest.m_t = trackSpline.MaxT - src.m_t;
				
				data[count - (i + 1)] = dest;
				lastType = src.m_type;
			}
			
			m_innerWallData = data;
			m_startInnerType = lastType;
		}
		
		if(m_outerWallData != null && m_outerWallData.Length > 0)
		{
			int count = m_outerWallData.Length;
			KeyFrame[] data = new KeyFrame[count];
			TrackEdgeType lastType = m_startOuterType;
			for(int i = 0;i < count;i++ )
			{
				KeyFrame source = m_outerWallData[i];
				KeyFrame dest = new KeyFrame();

				dest.m_type = lastType;

				dest.m_t = trackSpline.MaxT - source.m_t;
				
				data[count - (i + 1)] = dest;
				lastType = source.m_type;
			}
			
			m_outerWallData = data;
			m_startOuterType = lastType;
		}
	}
}
