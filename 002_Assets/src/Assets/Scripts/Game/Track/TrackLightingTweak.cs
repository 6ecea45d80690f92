/*
 * Adds height bumps along the track parameter t, each tweak a parabola that peaks at m_height
 * mid-range and falls to zero at its ends, with overlapping tweaks summing. OnReverseTrack mirrors
 * every range about the spline's MaxT.
 */
using System;
using UnityEngine;

[AddComponentMenu("Track/Track Lighting Tweak")]
public class TrackLightingTweak : MonoBehaviour
{
	[Serializable]
	public class Tweak
	{
		public float m_startT;
		public float m_endT;
		public float m_height;		
	}
	
	public Tweak[] m_tweaks = null;
	
	
	public float HeightAt( float _t )
	{
		float height = 0.0f;
		
		if (m_tweaks != null)
		{
			for (int i=0; i<m_tweaks.Length; ++i)
			{
				Tweak tweak = m_tweaks[i];
				
				if ((_t >= tweak.m_startT) && (_t <= tweak.m_endT))
				{
					// convert 0-1 range to -1 to 1 range
					float half_scalar = (tweak.m_endT - tweak.m_startT) * 0.5f;
					float mid_t = (tweak.m_endT + tweak.m_startT) * 0.5f;					
					// With a range of 10 to 20, _t=17.5 gives t=0.5 and adds 0.75 of m_height.
					float t = (_t - mid_t) / half_scalar;
					
					// x^2 curve	
					height += (1f - t*t)*tweak.m_height;
				}
			}
		}
		
		return height;
	}
	
	public void OnReverseTrack()
	{
		if (m_tweaks != null && m_tweaks.Length > 0)
		{			
			// Mirroring needs a TrackSpline on this same object to supply MaxT.
			TrackSpline spline = GetComponent<TrackSpline>();
			
			int numTweaks = m_tweaks.Length;
			
			Tweak[] reversedTweaks = new Tweak[ numTweaks ];
			
			for (int i=0; i<numTweaks; ++i)
			{
				Tweak tweak = m_tweaks[i];
				
				Tweak reversedTweak = new Tweak();
				{
					// Start and end swap when mirrored: with MaxT 100, a 10 to 20 tweak becomes 80
					// to 90, and the array order is reversed to match.
					reversedTweak.m_startT = spline.MaxT - tweak.m_endT;
					reversedTweak.m_endT = spline.MaxT - tweak.m_startT;
					reversedTweak.m_height = tweak.m_height;
				}
				
				reversedTweaks[ (numTweaks - (i+1)) ] = reversedTweak;
			}
			
			m_tweaks = reversedTweaks;
		}	
	}
}
