/*
 * Declares managed entry points for track spline maths implemented in the GrappleRacerNative
 * library, plus small helpers for a closest-point search by parabolic fitting. Each public wrapper
 * copies its arguments into parameters passed by ref to a native export, and the out value is
 * returned. The array-based calls hand the native side the first element of a TrackNodeCache or
 * ReParamNode array by reference. CPData samples are gathered three at a time in CPData3, sorted
 * by distance, and fed to NextSQuadratic to estimate where the distance is smallest.
 */
using UnityEngine;
using System.Runtime.InteropServices;
	
public class TrackUtilsBase
{
	/// <summary>
	/// Public, unlike the other tuning constants, which are protected and so visible only here and
	/// in derived classes.
	/// </summary>
	public const float c_searchStep = 0.01f;
	
	protected const int	c_maxIterations				= 16;
	protected const float	c_distThreshold				= 0.01f;
	protected const float	c_splineCurveThreshold		= 0.0001f;
	
	/// <summary>
	/// One sample of a search: a spline parameter t and the distance d measured at it.
	/// </summary>
	protected struct CPData
	{
		public float	t;
		public float	d;
		
		public CPData(float _t, float _d) { t = _t; d = _d; }
	}
	
	/// <summary>
	/// Holds three samples; only Sort imposes an order on them.
	/// </summary>
	protected struct CPData3
	{
		public CPData	m_0;
		public CPData	m_1;
		public CPData	m_2;
		
		/// <summary>
		/// Three-element insertion sort by ascending d. Strict less-than leaves equal distances in
		/// their current order. Example: d = 3, 1, 2 swaps the first pair to 1, 3, 2, then the last
		/// pair to 1, 2, 3; the final check 2 &lt; 1 fails, so the sort stops there.
		/// </summary>
		public void Sort()
		{
			CPData tmp;
			
			if (CPLess(m_1, m_0))
			{
				tmp = m_0; m_0 = m_1; m_1 = tmp;
			}
			
			if (CPLess(m_2, m_1))
			{
				tmp = m_1; m_1 = m_2; m_2 = tmp;
				
				if (CPLess(m_1, m_0))
				{
					tmp = m_0; m_0 = m_1; m_1 = tmp;
				}
			}
		}
	}

	/// <summary>
	/// Compares distance only; t plays no part in the ordering.
	/// </summary>
	protected static bool CPLess(CPData lhs, CPData rhs)
	{
		return lhs.d < rhs.d;
	}
	
	// Plot a parabola through triplet of distances and return the position of its
	// minimum relative to first point.
	protected static float NextSQuadratic(CPData3 cpData)
	{
		// Fits d = a·t² + b·t + c through the three samples and returns the vertex t = -b / 2a in
		// closed form. The sample order does not change the result, because swapping two samples
		// flips the sign of both numerator and denominator. Example: t = 1, 2, 3 with d = 1, 0, 1
		// gives numerator -8 and denominator -2, so 0.5 · 4 = 2, which is an absolute t. If d is
		// linear in t, the denominator is zero and the float division yields infinity or NaN.
		float tt0 = cpData.m_0.t * cpData.m_0.t;
		float tt1 = cpData.m_1.t * cpData.m_1.t;
		float tt2 = cpData.m_2.t * cpData.m_2.t;
		
		float fT1mT2 = tt1 - tt2;
		float fT2mT0 = tt2 - tt0;
		float fT0mT1 = tt0 - tt1;
		
		float fNumerator = fT1mT2 * cpData.m_0.d + fT2mT0 * cpData.m_1.d + fT0mT1 * cpData.m_2.d;
		
		float fT1dT2 = cpData.m_1.t - cpData.m_2.t;
		float fT2dT0 = cpData.m_2.t - cpData.m_0.t;
		float fT0dT1 = cpData.m_0.t - cpData.m_1.t;
		
		float fDenominator = fT1dT2 * cpData.m_0.d + fT2dT0 * cpData.m_1.d + fT0dT1 * cpData.m_2.d;
		
		return 0.5f * (fNumerator / fDenominator);
	}
	
#region	Native interfaces
	
	/// <summary>
	/// Plain layout struct in the native interop region; nothing in this class reads it.
	/// </summary>
	public struct NodeInfo
	{
		public int		i0;
		public float	unitT;
	}
	
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplinePoint(out Vector3 o_ret, ref Vector3 p0, ref Vector3 m0, ref Vector3 p1, ref Vector3 m1, ref float unitT);
	
	/// <summary>
	/// The parameters are value-type copies, so the native side can write through its ref arguments
	/// without touching the caller's values.
	/// </summary>
	public static Vector3 SplinePoint(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float unitT)
	{
		Vector3 output;
		TrackUtils_SplinePoint(out output, ref p0, ref m0, ref p1, ref m1, ref unitT);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineTangent(out Vector3 o_ret, ref Vector3 p0, ref Vector3 m0, ref Vector3 p1, ref Vector3 m1, ref float unitT);
	
	public static Vector3 SplineTangent(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float unitT)
	{
		Vector3 output;
		TrackUtils_SplineTangent(out output, ref p0, ref m0, ref p1, ref m1, ref unitT);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineTangentDT(out Vector3 o_ret, ref Vector3 p0, ref Vector3 m0, ref Vector3 p1, ref Vector3 m1, ref float unitT);
	
	public static Vector3 SplineTangentDT(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float unitT)
	{
		Vector3 output;
		TrackUtils_SplineTangentDT(out output, ref p0, ref m0, ref p1, ref m1, ref unitT);
		return output;
	}

	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineUp(out Vector3 o_ret, ref Vector3 u0, ref Vector3 u1, ref float unitT);
	
	/// <summary>
	/// Takes only the two up vectors and the parameter, with no positions or tangents.
	/// </summary>
	public static Vector3 SplineUp(Vector3 u0, Vector3 u1, float unitT)
	{
		Vector3 output;
		TrackUtils_SplineUp(out output, ref u0, ref u1, ref unitT);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineNormal(out Vector3 o_ret, ref Vector3 p0, ref Vector3 m0, ref Vector3 u0, ref Vector3 p1, ref Vector3 m1, ref Vector3 u1, ref float unitT);
	
	public static Vector3 SplineNormal(Vector3 p0, Vector3 m0, Vector3 u0, Vector3 p1, Vector3 m1, Vector3 u1, float unitT)
	{
		Vector3 output;
		TrackUtils_SplineNormal(out output, ref p0, ref m0, ref u0, ref p1, ref m1, ref u1, ref unitT);
		return output;
	}
	
	/// <summary>
	/// Exposed under a different native name because it shares the managed name SplineNormal with
	/// the segment-based overload.
	/// </summary>
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineNormal2(out Vector3 o_ret, ref Vector3 tangent, ref Vector3 up);
	
	/// <summary>
	/// Takes an already evaluated tangent and up vector instead of segment end data.
	/// </summary>
	public static Vector3 SplineNormal(Vector3 tangent, Vector3 up)
	{
		Vector3 output;
		TrackUtils_SplineNormal2(out output, ref tangent, ref up);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineWidth(out float o_ret, ref float w0, ref float w1, ref float unitT);
	
	public static float SplineWidth(float w0, float w1, float unitT)
	{
		float output;
		TrackUtils_SplineWidth(out output, ref w0, ref w1, ref unitT);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineRoofHeight(out float o_ret, ref float h0, ref float h1, ref float unitT);
	
	public static float SplineRoofHeight(float h0, float h1, float unitT)
	{
		float output;
		TrackUtils_SplineRoofHeight(out output, ref h0, ref h1, ref unitT);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineDsDt(out float o_ret, ref Vector3 p0, ref Vector3 m0, ref Vector3 p1, ref Vector3 m1, ref float unitT);
	
	public static float SplineDsDt(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float unitT)
	{
		float output;
		TrackUtils_SplineDsDt(out output, ref p0, ref m0, ref p1, ref m1, ref unitT);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	public static extern void TrackUtils_SplineCurve(out float o_ret, ref Vector3 p0, ref Vector3 m0, ref Vector3 u0, ref Vector3 p1, ref Vector3 m1, ref Vector3 u1, ref float unitT);
	
	public static float SplineCurve(Vector3 p0, Vector3 m0, Vector3 u0, Vector3 p1, Vector3 m1, Vector3 u1, float unitT)
	{
		float output;
		TrackUtils_SplineCurve(out output, ref p0, ref m0, ref u0, ref p1, ref m1, ref u1, ref unitT);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern void TrackUtils_PointAtT(out Vector3 ret, ref TrackNodeCache nodes, int numNodes, float t);
	
	public static Vector3 PointAtT(TrackNodeCache[] nodes, float t)
	{
		Vector3 output;
		TrackUtils_PointAtT(out output, ref nodes[0], nodes.Length, t);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern void TrackUtils_TangentAtT(out Vector3 ret, ref TrackNodeCache nodes, int numNodes, float t);
	
	public static Vector3 TangentAtT(TrackNodeCache[] nodes, float t)
	{
		Vector3 output;
		TrackUtils_TangentAtT(out output, ref nodes[0], nodes.Length, t);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern void TrackUtils_TangentDTAtT(out Vector3 ret, ref TrackNodeCache nodes, int numNodes, float t);
	
	public static Vector3 TangentDTAtT(TrackNodeCache[] nodes, float t)
	{
		Vector3 output;
		TrackUtils_TangentDTAtT(out output, ref nodes[0], nodes.Length, t);
		return output;
	}

	[DllImport ("GrappleRacerNative")]
	private static extern void TrackUtils_UpAtT(out Vector3 ret, ref TrackNodeCache nodes, int numNodes, float t);
	
	public static Vector3 UpAtT(TrackNodeCache[] nodes, float t)
	{
		Vector3 output;
		TrackUtils_UpAtT(out output, ref nodes[0], nodes.Length, t);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern void TrackUtils_NormalAtT(out Vector3 ret, ref TrackNodeCache nodes, int numNodes, float t);
	
	public static Vector3 NormalAtT(TrackNodeCache[] nodes, float t)
	{
		Vector3 output;
		TrackUtils_NormalAtT(out output, ref nodes[0], nodes.Length, t);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern void TrackUtils_DsDtAtT(out float ret, ref TrackNodeCache nodes, int numNodes, float t);
	
	public static float DsDtAtT(TrackNodeCache[] nodes, float t)
	{
		float output;
		TrackUtils_DsDtAtT(out output, ref nodes[0], nodes.Length, t);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern void TrackUtils_CurveAtT(out float ret, ref TrackNodeCache nodes, int numNodes, float t);
	
	public static float CurveAtT(TrackNodeCache[] nodes, float t)
	{
		float output;
		TrackUtils_CurveAtT(out output, ref nodes[0], nodes.Length, t);
		return output;
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern void TrackUtils_InfoAtT(ref TrackNodeCache _nodes, int _numNodes, float _t, out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width);
	
	/// <summary>
	/// One native call fills point, tangent, normal and width, so callers need not make separate
	/// per-quantity calls at the same t.
	/// </summary>
	public static void InfoAtT(TrackNodeCache[] nodes, float _t, out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width)
	{
		TrackUtils_InfoAtT(ref nodes[0], nodes.Length, _t, out o_point, out o_tangent, out o_normal, out o_width);
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern float TrackUtils_ClosestTToPoint(ref TrackNodeCache nodes, int numNodes, ref Vector3 point, float tHint, float tHintSpread, float tLowerBound, float tUpperBound);
	
	/// <summary>
	/// The hint, spread and lower and upper bounds go to the native search unchanged; this wrapper
	/// does not validate or clamp them.
	/// </summary>
	public static float ClosestTToPoint(TrackNodeCache[] nodes, Vector3 _point, float _tHint, float _tHintSpread, float _tLowerBound, float _tUpperBound)
	{
		return TrackUtils_ClosestTToPoint(ref nodes[0], nodes.Length, ref _point, _tHint, _tHintSpread, _tLowerBound, _tUpperBound);
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern float TrackUtils_ReParamStoT(ref ReParamNode nodes, float clampedS);
	
	public static float ReParamStoT(ReParamNode[] nodes, float clampedS)
	{
		return TrackUtils_ReParamStoT(ref nodes[0], clampedS);
	}
	
	[DllImport ("GrappleRacerNative")]
	private static extern float TrackUtils_ReParamTtoS(ref ReParamNode nodes, float clampedT);

	/// <summary>
	/// The inverse direction of ReParamStoT over the same node array; the argument is likewise
	/// passed through without clamping here.
	/// </summary>
	public static float ReParamTtoS(ReParamNode[] nodes, float clampedT)
	{
		return TrackUtils_ReParamTtoS(ref nodes[0], clampedT);
	}
		
#endregion
}
