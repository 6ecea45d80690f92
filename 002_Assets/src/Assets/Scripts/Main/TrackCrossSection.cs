/*
 * Describes a track's sideways profile as an AnimationCurve over a width fraction and builds a
 * reduced set of x positions that best keep its shape. GetDistribution caches the result per point
 * count; ComputeApproximation samples the curve at 512 even steps, OptimiseSamples greedily drops
 * the points that bend the profile least, and the survivors are padded with the -1, 0 or 1 edges
 * the curve does not reach.
 */
using UnityEngine;

public class TrackCrossSection : ScriptableObject
{
	private class Sample
	{
		public Sample	prev;
		public Sample	next;
		public float	x;
		public float	y;
		public float	error;
		
		public void UpdateError()
		{
			// Twice the area of the triangle formed with the neighbours: points (0,0), (1,1),
			// (2,2) give 0, so collinear points are removed first.
			error = Mathf.Abs((prev.x - x) * (next.y - y) - (prev.y - y) * (next.x - x));
		}
	}
	
	private float[]	m_distribution;
	
	public AnimationCurve	curve;
	public bool				symmetric;
	public bool				mirror;
	
	private void OnEnable()
	{
		// Forces recomputation after the asset is loaded or its curve is edited.
		m_distribution = null;
	}
	
	public float Evaluate(float widthProp)
	{
		if(mirror)
			widthProp = -widthProp;
		// Symmetric profiles read the curve for x >= 0 only.
		if(symmetric)
			widthProp = Mathf.Abs(widthProp);
		
		return curve.Evaluate(widthProp);
	}
	
	public float[] GetDistribution(int _numPoints)
	{
		if(m_distribution == null || m_distribution.Length != _numPoints)
		{
			m_distribution = ComputeApproximation(_numPoints);
		}
		return m_distribution;
	}
	
	private float[] ComputeApproximation(int _numPoints)
	{
		int numSamples = 512;
		// A symmetric profile solves only one half and mirrors it, so 5 points need 3
		// half-samples.
		int numTargetSamples = symmetric ? (_numPoints + 1) / 2 : _numPoints;
		
		float startx = symmetric ? Mathf.Max(curve.keys[0].time, 0f) : curve.keys[0].time;
		float endx = curve.keys[curve.length - 1].time;
		
		Sample samples = MakeSamples(numSamples, startx, endx);
		// Each edge the curve stops short of is filled with a fixed value later, so one fewer
		// sample is kept for it.
		if(startx > (symmetric ? 0f : -1f))
			numTargetSamples--;
		if(endx < 1f)
			numTargetSamples--;
		
		samples = OptimiseSamples(samples, numSamples, numTargetSamples);
		
		int at = 0;
		float[] result = new float[_numPoints];
		
		if(symmetric)
		{
			// Fills outward from the centre: for 5 points, step 0 writes index 2 twice, step 1
			// indices 3 and 1, step 2 indices 4 and 0; for an even count the first step writes the
			// two middle slots.
			if(startx > 0f)
			{
				result[_numPoints / 2 + at] = 0f;
				result[(_numPoints + 1) / 2 - at - 1] = 0f;
				numTargetSamples++;
				at++;
			}
			Sample s = samples;
			while(s != null)
			{
				result[_numPoints / 2 + at] = s.x;
				result[(_numPoints + 1) / 2 - at - 1] = -s.x;
				s = s.next;
				at++;
			}
			if(endx < 1f)
			{
				result[_numPoints / 2 + at] = 1f;
				result[(_numPoints + 1) / 2 - at - 1] = -1f;
				numTargetSamples++;
				at++;
			}
		}
		else
		{
			if(startx > -1f)
			{
				result[at] = -1f;
				numTargetSamples++;
				at++;
			}
			Sample s = samples;
			while(s != null)
			{
				result[at] = s.x;
				s = s.next;
				at++;
			}
			if(endx < 1f)
			{
				result[at] = 1f;
				numTargetSamples++;
				at++;
			}
		}
		
		return result;
	}
	
	private Sample MakeSamples(int numSamples, float startx, float endx)
	{
		//linked list
		Sample header = new Sample();
		Sample end = header;
		
		//ensure the endpoint is included
		float	spacing = (endx - startx) / (numSamples - 1);
		float	pos = 0.0f;
		for(int i = 0; i != numSamples; i ++)
		{
			Sample	sample = new Sample();
			float	x = startx + pos * spacing;
			sample.x = x;
			sample.y = Evaluate(x);
			sample.prev = end;
			end.next = sample;
			end = sample;
			pos ++;
		}
		// Drops the dummy header so the first real sample has no prev.
		header.next.prev = null;
		return header.next;
	}

private Sample OptimiseSamples(Sample samples, int numSamples, int targetSamples)
	{
		//calculate errors
		Sample that_sample = samples.next;
		// The first and last samples never get an error and are never removed, so the profile
		// keeps its end points.
		while(that_sample.next != null)
		{
			that_sample.UpdateError();
			that_sample = that_sample.next;
		}
		
		Sample prevSample;
		Sample nextSample;
		while(numSamples > targetSamples)
		{
			//choose sample with lowest error
			float lowest = float.MaxValue;
			Sample doomed = null;
			that_sample = samples.next;
			while(that_sample.next != null)
			{
				if(that_sample.error < lowest)
				{
					doomed = that_sample;
					lowest = that_sample.error;
				}
				that_sample = that_sample.next;
			}
			
			//delete the chosen sample
			prevSample = doomed.prev;
			nextSample = doomed.next;
			// Unlinks the chosen sample; only its two neighbours' errors change, and those are
			// refreshed unless they are an end point.
			prevSample.next = nextSample;
			nextSample.prev = prevSample;
			
			//recompute the previous error
			//recompute the next error
			if(prevSample.prev != null)
				prevSample.UpdateError();
			if(nextSample.next != null)
				nextSample.UpdateError();
			
			//decrease the count
			numSamples--;
		}
		return samples;
	}
}
