/*
 * Builds and queries a track made of TrackNode arrays joined by cubic Hermite segments, where the
 * integer part of a parameter t picks the segment and the fraction picks the position inside it.
 * Every sampler funnels through NodeInfoAtT, and the closest-point search, the subdivision and the
 * mesh builders are built on those samplers. Mesh output is a fixed sequence:
 * SplineTangentialDivisions chooses t values for rows, the *Requirements methods size arrays from
 * that row count, and the Append* methods fill those arrays at caller-given offsets. The distance
 * methods walk TrackLocation values across splines and hubs; the last methods broadcast a reversal
 * message and sample baked lighting.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class TrackUtils : TrackUtilsBase
{
    /// <summary>
    /// Step in unit t for the sum in SplineLength; 0.01 gives about 100 speed samples per segment.
    /// </summary>
    const float c_lengthIntegralStep = 0.01f;

    /// <summary>
    /// Spacing of the initial t samples, equal to 1/c_numDivisionsT; also reused as the uv.x margin
    /// in FillVertexData and as the outward edge push in AppendSplineCollisionGeometry.
    /// </summary>
    public const float c_splineIntervalT = 0.05f;
    /// <summary>
    /// Spacing of the default width proportions: 10 steps of 0.2 cover -1 to 1 across the
    /// c_numDivisionsW columns.
    /// </summary>
    public const float c_splineIntervalW = 0.2f;
    /// <summary>
    /// Texture repeats per unit of track length; FillVertexData rounds length times this, so 100
    /// units of length gives 20 repeats.
    /// </summary>
    public const float c_vScale = 0.2f;
    /// <summary>
    /// Lightmap distance placed before the first row and after the last row in FillVertexData's uv2
    /// layout.
    /// </summary>
    public const float c_defaultLightmapPadding = 6f;
    /// <summary>
    /// Default largest allowed distance, in world units, between a removed sample and the straight
    /// line through its neighbours.
    /// </summary>
    public const float c_maxDivisionError = 0.025f;
    /// <summary>
    /// Largest t gap between neighbours that still lets the middle sample be removed, so about five
    /// 0.05 steps can merge into one row gap.
    /// </summary>
    const float c_maxDivisionT = 0.25f;
    /// <summary>
    /// Initial samples per segment before pruning.
    /// </summary>
    public const int c_numDivisionsT = 20;
    /// <summary>
    /// Vertex columns across the track; the index builders hardcode 10 quads per row, which relies
    /// on this being 11.
    /// </summary>
    public const int c_numDivisionsW = 11;

    /// <summary>
    /// Built once by DefaultCrossSectionDistribution and then handed to every caller, so it must
    /// not be written to.
    /// </summary>
    static float[] s_defaultCrossSectionDistribution = null;
    /// <summary>
    /// Output buffer of CrossSectionDistributionAtT; each call overwrites it, so a caller keeping
    /// values across calls has to copy them first.
    /// </summary>
    static float[] s_crossSectionDistribution = new float[c_numDivisionsW];
    /// <summary>
    /// Blends the two cross-section heights at widthProp linearly by unitT; a null section counts
    /// as height 0, and a reversed track mirrors the lookup across the centreline. Example: heights
    /// 0.2 and 0.6 at unitT 0.25 give 0.3. When both ends share one section object the second
    /// evaluation is skipped.
    /// </summary>
    public static float SplineHeight(TrackCrossSection c0, TrackCrossSection c1, float widthProp, float unitT, bool _reversedTrack)
    {
        float lookupProp = _reversedTrack ? -widthProp : widthProp;

        float height = c0 == null ? 0f : c0.Evaluate(lookupProp);
        if (c1 != c0)
        {
            float otherHeight = c1 == null ? 0f : c1.Evaluate(lookupProp);
            height += (otherHeight - height) * unitT;    
        }

        return height;
    }

    /// <summary>
    /// Integrates speed with a left-endpoint sum in steps of c_lengthIntegralStep; the last step
    /// uses a full increment, so the sum can reach slightly past unitTMax. Gives 0 when unitTMin is
    /// not below unitTMax.
    /// </summary>
    public static float SplineLength(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float unitTMin, float unitTMax)
    {
        float length = 0f;
        float increment = c_lengthIntegralStep;
        for (float unitT = unitTMin; unitT < unitTMax; unitT += increment)
        {
            float dsdt = SplineDsDt(p0, m0, p1, m1, unitT);
            float subLength = dsdt * increment;

            length += subLength;
        }

        return length;
    }

    /// <summary>
    /// Sums the full 0..1 length of every segment; an array with fewer than two nodes gives 0.
    /// </summary>
    public static float SplineLength(TrackNode[] _nodes)
    {
        float length = 0f;
        for (int i = 1; i < _nodes.Length; ++i)
        {
            var n0 = _nodes[i - 1];
            var n1 = _nodes[i];

            length += SplineLength(n0.position, n0.tangent, n1.position, n1.tangent, 0f, 1f);
        }

        return length;
    }

    /// <summary>
    /// Starts at 0, so an empty array, or one holding only negative widths, gives 0.
    /// </summary>
    public static float MaxSplineWidth(TrackNode[] _nodes)
    {
        float maxWidth = 0f;
        for (int i = 0; i < _nodes.Length; ++i)
            maxWidth = Mathf.Max(maxWidth, _nodes[i].width);
        return maxWidth;
    }
  
    /// <summary>
    /// Squared distance from point to the curve at t. Outside 0..segments the curve is extended
    /// linearly along the end tangent (t = -0.5 uses node 0's position minus half its tangent), so
    /// the value keeps changing there instead of flattening as PointAtT's clamping would.
    /// </summary>
    static float DVal(TrackNode[] nodes, Vector3 point, float t)
    {
        float segments = nodes.Length - 1;
        Vector3 top;
        if (t < 0f)
        {
            top = nodes[0].position + nodes[0].tangent * t;
        }
        else if (t > segments)
        {
            int last = nodes.Length - 1;
            top = nodes[last].position + nodes[last].tangent * (t - segments);
        }
        else
        {
            top = PointAtT(nodes, t);
        }

        return Vector3Utils.DistanceSqr(point, top);
    }

    /// <summary>
    /// First derivative of the squared distance, 2(H - p)·H', with H the Hermite point and H' its
    /// derivative; the segment comes from NodeInfoAtT, so outside the track it is evaluated at the
    /// clamped end rather than on DVal's extension.
    /// </summary>
    static float DValDT(TrackNode[] nodes, Vector3 point, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;

        Vector3 hV = SplineUtils.CubicHermite(p0, m0, p1, m1, unitT);
        Vector3 hdVdt = SplineUtils.CubicHermiteDT(p0, m0, p1, m1, unitT);

        Vector3 res = Vector3.Scale(hV, hdVdt) - Vector3.Scale(point, hdVdt);
        return 2f * (res.x + res.y + res.z);
    }

    /// <summary>
    /// Gives the first derivative as DValDT does and the second, 2(H'·H' + (H - p)·H''), from a
    /// single segment lookup.
    /// </summary>
    static void DValDT_DValDT2(TrackNode[] nodes, Vector3 point, float t, out float o_dValDT, out float o_dValDT2)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;

        Vector3 hV = SplineUtils.CubicHermite(p0, m0, p1, m1, unitT);
        Vector3 hdVdt = SplineUtils.CubicHermiteDT(p0, m0, p1, m1, unitT);
        Vector3 hdVdt2 = SplineUtils.CubicHermiteDT2(p0, m0, p1, m1, unitT);

        Vector3 r0 = Vector3.Scale(hV, hdVdt) - Vector3.Scale(point, hdVdt);
        o_dValDT = 2f * (r0.x + r0.y + r0.z);

        Vector3 r1 = Vector3.Scale(hdVdt, hdVdt) + Vector3.Scale(hV, hdVdt2) - Vector3.Scale(point, hdVdt2);
        o_dValDT2 = 2f * (r1.x + r1.y + r1.z);
    }

    /// <summary>
    /// One Newton step toward a stationary point of the squared distance: the sample's t minus
    /// first derivative over second derivative. Only the t of cpData0 is read.
    /// </summary>
    static float NextSNewton(TrackNode[] nodes, CPData cpData0, Vector3 point)
    {
        float next = cpData0.t;

        float prevDVal, hdValdt;
        DValDT_DValDT2(nodes, point, next, out prevDVal, out hdValdt);

        next = next - prevDVal / hdValdt;
        return next;
    }

    /// <summary>
    /// Finds the t nearest point within a budget of 16 candidates shared by three phases: quadratic
    /// proposals from three samples, Newton steps from data.m_0, then fixed 0.01 steps downhill.
    /// Each phase stops at the first candidate that fails to lower the squared distance by more
    /// than convergenceStepSize, and every candidate is clamped to the bounds first. The result is
    /// the t of data.m_0.
    /// </summary>
    public static float ClosestTToPoint(TrackNode[] nodes, Vector3 point, float tHint, float _tHintSpread, float tLowerBound, float tUpperBound)
    {
        const int maxIterations = 16;
        const float convergenceStepSize = 0.01f;

        // Three starting samples around the hint
        CPData3 data = new CPData3();

        // The spread samples are clamped to the bounds but the hint itself is not, so a hint
        // outside them is still evaluated as given.
        float entrenched = Mathf.Clamp(tHint - _tHintSpread, tLowerBound, tUpperBound);
        float nominal = tHint;
        float adventurous = Mathf.Clamp(tHint + _tHintSpread, tLowerBound, tUpperBound);

        float firstSD = DVal(nodes, point, entrenched);
        float secondSD = DVal(nodes, point, nominal);
        float thirdSD = DVal(nodes, point, adventurous);
        data.m_0 = new CPData(entrenched, firstSD);
        data.m_1 = new CPData(nominal, secondSD);
        data.m_2 = new CPData(adventurous, thirdSD);
        // The loops below overwrite m_2 and step from m_0, so the order Sort leaves decides which
        // samples survive.
        data.Sort();

        // Quadratic steps, then Newton steps, then fixed steps along the derivative
        int iterations = 0;
        while (iterations < maxIterations)
        {
            ++iterations;
            // NextSQuadratic proposes the next t from the three current samples.
            float nextDebug = NextSQuadratic(data);

            // Clamp!
            nextDebug = Mathf.Clamp(nextDebug, tLowerBound, tUpperBound);

            float nextSD = DVal(nodes, point, nextDebug);

            // Accepts only a gain larger than convergenceStepSize; since d is squared distance,
            // this threshold is in squared units. An accepted sample replaces m_2 and the set is
            // re-sorted.
            if (nextSD < data.m_2.d - convergenceStepSize)
            {
                data.m_2 = new CPData(nextDebug, nextSD);
                data.Sort();
            }
            else
            {
                break;
            }
        }

        while (iterations < maxIterations)
        {
            ++iterations;
            float nextDebug = NextSNewton(nodes, data.m_0, point);

            // Clamp!
            nextDebug = Mathf.Clamp(nextDebug, tLowerBound, tUpperBound);

            float nextSD = DVal(nodes, point, nextDebug);
            // Newton candidates replace m_0 only when they beat it by the threshold, so no re-sort
            // is done.
            if (nextSD < data.m_0.d - convergenceStepSize)
            {
                data.m_0 = new CPData(nextDebug, nextSD);
            }
            else
            {
                break;
            }
        }

        // Step direction from the sign of the derivative
        float dt = (DValDT(nodes, point, data.m_0.t) > 0f) ? -convergenceStepSize : convergenceStepSize;

        // Walks in the direction where DValDT at m_0 is negative, one 0.01 step of t per
        // iteration, until a step no longer lowers the distance by the threshold or the budget
        // runs out. A derivative of exactly 0 steps toward larger t.
        while (iterations < maxIterations)
        {
            ++iterations;
            float nextDebug = data.m_0.t + dt;

            // Clamp!
            nextDebug = Mathf.Clamp(nextDebug, tLowerBound, tUpperBound);

            float nextSD = DVal(nodes, point, nextDebug);
            if (nextSD < data.m_0.d - convergenceStepSize)
            {
                data.m_0 = new CPData(nextDebug, nextSD);
            }
            else
            {
                break;
            }
        }

        return data.m_0.t;
    }

    /// <summary>
    /// Splits t into a segment and a 0..1 fraction. Example with 4 nodes: t = 2.3 gives nodes 2 and
    /// 3 at 0.3; t = 3 clamps to segment 2 at 1; t = -0.5 truncates to segment 0 and clamps to 0.
    /// Needs at least two nodes.
    /// </summary>
    public static void NodeInfoAtT(TrackNode[] nodes, float t, out TrackNode o_node0, out TrackNode o_node1, out float o_unitT)
    {
        int unitIdx = (int)t;
        unitIdx = MathUtils.Clamp(unitIdx, 0, nodes.Length - 2);

        o_unitT = Mathf.Clamp01(t - unitIdx); 
        o_node0 = nodes[unitIdx];
        o_node1 = nodes[unitIdx + 1];
    }

    /// <summary>
    /// Point on the segment's cubic Hermite curve; t outside 0..Length-1 is pinned to the nearest
    /// end.
    /// </summary>
    public static Vector3 PointAtT(TrackNode[] nodes, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;

        return SplineUtils.CubicHermite(p0, m0, p1, m1, unitT);
    }

    /// <summary>
    /// Derivative of position with respect to unitT, not normalised, so its length is the local
    /// speed.
    /// </summary>
    public static Vector3 TangentAtT(TrackNode[] nodes, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;

        return SplineUtils.CubicHermiteDT(p0, m0, p1, m1, unitT);
    }

    /// <summary>
    /// Second derivative of position with respect to unitT.
    /// </summary>
    public static Vector3 TangentDTAtT(TrackNode[] nodes, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;

        return SplineUtils.CubicHermiteDT2(p0, m0, p1, m1, unitT);
    }

    /// <summary>
    /// Blends the two node up vectors with SplineUp at the segment fraction.
    /// </summary>
    public static Vector3 UpAtT(TrackNode[] nodes, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 u0 = n0.up;
        Vector3 u1 = n1.up;

        return SplineUp(u0, u1, unitT);
    }

    public static Vector3 NormalAtT(TrackNode[] nodes, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 u0 = n0.up;

        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;
        Vector3 u1 = n1.up;

        return SplineNormal(p0, m0, u0, p1, m1, u1, unitT);
    }

    /// <summary>
    /// Blends node widths with SplineWidth at the segment fraction.
    /// </summary>
    public static float WidthAtT(TrackNode[] _nodes, float _t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(_nodes, _t, out n0, out n1, out unitT);

        return SplineWidth(n0.width, n1.width, unitT);
    }

    /// <summary>
    /// widthProp is a proportion across the track; in the default layout -1 is one edge and 1 the
    /// other.
    /// </summary>
    public static float HeightAtT(TrackNode[] nodes, float t, float widthProp, bool _reversedTrack)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        TrackCrossSection xSect0 = n0.crossSection;
        TrackCrossSection xSect1 = n1.crossSection;

        return SplineHeight(xSect0, xSect1, widthProp, unitT, _reversedTrack);
    }

    /// <summary>
    /// Builds once and caches i * 0.2 - 1 for 11 columns, giving -1, -0.8, ... , 1.
    /// </summary>
    public static float[] DefaultCrossSectionDistribution()
    {
        if (s_defaultCrossSectionDistribution == null)
        {
            s_defaultCrossSectionDistribution = new float[c_numDivisionsW];
            float interval = c_splineIntervalW;
            for (int i = 0; i != c_numDivisionsW; ++i)
            {
                s_defaultCrossSectionDistribution[i] = i * interval - 1f;
            }
        }

        return s_defaultCrossSectionDistribution;
    }

    public static float[] CrossSectionDistributionAtT(TrackNode[] nodes, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        TrackCrossSection xSect0 = n0.crossSection;
        TrackCrossSection xSect1 = n1.crossSection;

        // A missing cross section falls back to the evenly spaced default, so one end can use a
        // custom layout and the other the default.
        float[] dist0 = (xSect0 != null) ? xSect0.GetDistribution(c_numDivisionsW) : DefaultCrossSectionDistribution();
        float[] dist1 = (xSect1 != null) ? xSect1.GetDistribution(c_numDivisionsW) : DefaultCrossSectionDistribution();
        // Lerps column by column, so both arrays must hold at least c_numDivisionsW entries.
        for (int i = 0; i != c_numDivisionsW; ++i)
            s_crossSectionDistribution[i] = Mathf.Lerp(dist0[i], dist1[i], unitT);
 
        return s_crossSectionDistribution;
    }

    /// <summary>
    /// Curve speed at t, the same quantity SplineLength integrates.
    /// </summary>
    public static float DsDtAtT(TrackNode[] nodes, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;

        return SplineDsDt(p0, m0, p1, m1, unitT);
    }

    public static float CurveAtT(TrackNode[] nodes, float t)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 u0 = n0.up;

        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;
        Vector3 u1 = n1.up;

        return SplineCurve(p0, m0, u0, p1, m1, u1, unitT);
    }

    /// <summary>
    /// Computes point, tangent, side normal and width from one segment lookup; the normal comes
    /// from the tangent and the blended up vector via SplineNormal.
    /// </summary>
    public static void InfoAtT(TrackNode[] nodes, float t, out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 u0 = n0.up;

        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;
        Vector3 u1 = n1.up;

        Vector3 p = SplineUtils.CubicHermite(p0, m0, p1, m1, unitT);
        Vector3 m = SplineUtils.CubicHermiteDT(p0, m0, p1, m1, unitT);
        Vector3 u = SplineUp(u0, u1, unitT);

        o_point = p;
        o_tangent = m;
        o_normal = SplineNormal(m, u);
        o_width = SplineWidth(n0.width, n1.width, unitT);
    }

    /// <summary>
    /// Same as the overload above, plus roof height blended from the nodes' m_roofHeight.
    /// </summary>
    public static void InfoAtT(TrackNode[] nodes, float t, out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width, out float o_roofHeight)
    {
        TrackNode n0, n1;
        float unitT;
        NodeInfoAtT(nodes, t, out n0, out n1, out unitT);

        Vector3 p0 = n0.position;
        Vector3 m0 = n0.tangent;
        Vector3 u0 = n0.up;

        Vector3 p1 = n1.position;
        Vector3 m1 = n1.tangent;
        Vector3 u1 = n1.up;

        Vector3 p = SplineUtils.CubicHermite(p0, m0, p1, m1, unitT);
        Vector3 m = SplineUtils.CubicHermiteDT(p0, m0, p1, m1, unitT);
        Vector3 u = SplineUp(u0, u1, unitT);

        o_point = p;
        o_tangent = m;
        o_normal = SplineNormal(m, u);
        o_width = SplineWidth(n0.width, n1.width, unitT);
        o_roofHeight = SplineRoofHeight(n0.m_roofHeight, n1.m_roofHeight, unitT);
    }

    /// <summary>
    /// Uses c_maxDivisionError as the tolerance.
    /// </summary>
    public static float[] SplineTangentialDivisions(TrackNode[] nodes, TrackEdgeData _trackEdgeData = null)
    {
        return SplineTangentialDivisions(nodes, c_maxDivisionError, _trackEdgeData);
    }

    /// <summary>
    /// Chooses t values for mesh rows: starts with 20 samples per segment plus the last node's t,
    /// then walks the interior samples and removes each one whose point lies within
    /// _maxDivisionError of the straight line through its neighbours. With 3 nodes the list starts
    /// as 41 values, 0, 0.05, ... , 1.95, 2. The first and last values are never removed.
    /// </summary>
    public static float[] SplineTangentialDivisions(TrackNode[] nodes, float _maxDivisionError, TrackEdgeData _trackEdgeData = null)
    {
        List<float> divisions = new List<float>();

        for (int i = 0; i < nodes.Length - 1; ++i)
        {
            float current = i;
            for (int t = 0; t < c_numDivisionsT; ++t)
            {
                float cur = current + t / (float)c_numDivisionsT;
                divisions.Add(cur);
            }
        }

        // Closing with the last node's t puts the final row exactly on the last node.
        divisions.Add(nodes.Length - 1);

        // After a removal dI stays put, so the next sample is tested against the same prev;
        // straight runs keep merging until the neighbour gap exceeds c_maxDivisionT.
        int dI = 1;
        while (dI < divisions.Count - 1)
        {
            float prev = divisions[dI - 1];
            float next = divisions[dI + 1];
            // The gap test runs first, keeping any sample whose removal would leave neighbours
            // more than c_maxDivisionT apart.
            if (next - prev > c_maxDivisionT)
            {
                dI++;
                continue;
            }

            // Avoid silly transitions from solid to air
            if (_trackEdgeData != null)
            {
                // A sample counts as air when both walls are Air; a sample whose neighbours differ
                // in this is kept, so a row stays near the change.
                bool prevIsRamp = _trackEdgeData.GetInnerWallType(prev) == TrackEdgeType.Air
                    && _trackEdgeData.GetOuterWallType(prev) == TrackEdgeType.Air;
                bool nextIsRamp = _trackEdgeData.GetInnerWallType(next) == TrackEdgeType.Air
                    && _trackEdgeData.GetOuterWallType(next) == TrackEdgeType.Air;
                if (prevIsRamp != nextIsRamp)
                {
                    ++dI;
                    continue;
                }
            }

            float mid = divisions[dI];

            Vector3 exactPrev = PointAtT(nodes, prev);
            Vector3 exactMid = PointAtT(nodes, mid);
            Vector3 exactNext = PointAtT(nodes, next);

            // Projects the middle point onto the line through prev and next; err is its
            // perpendicular distance. If prev and next points coincide the direction is zero and
            // err becomes the distance from the middle point to prev.
            Vector3 inferredDir = (exactNext - exactPrev).normalized;
            float distA = Vector3.Dot(inferredDir, exactPrev);
            float distB = Vector3.Dot(inferredDir, exactMid);
            Vector3 inferred = exactPrev + inferredDir * (distB - distA);

            float err = Vector3.Distance(inferred, exactMid);
            if (err < _maxDivisionError)
            {
                divisions.RemoveAt(dI);
            }
            else
            {
                ++dI;
            }
        }

        return divisions.ToArray();
    }

    /// <summary>
    /// Sizes arrays for AppendSplineGeometry: 11 vertices per row and 10 quads of 6 indices between
    /// rows. Example: 41 divisions give 451 vertices and 2400 indices; a single division gives 0
    /// indices.
    /// </summary>
    public static void SplineGeometryRequirements(float[] tangentialDivisions, out int o_numVertices, out int o_numIndices)
    {
        int numTangentialDivisions = tangentialDivisions.Length;

        o_numVertices = numTangentialDivisions * c_numDivisionsW;
        o_numIndices = (numTangentialDivisions - 1) * 10 * 6;
    }

    /// <summary>
    /// Counts two extra rows, matching the Length + 2 rows that AppendSplineLightmapGeometry passes
    /// to FillTris.
    /// </summary>
    public static void SplineLightmapGeometryRequirements(float[] tangentialDivisions, out int o_numVertices, out int o_numIndices)
    {
        int numTangentialDivisions = tangentialDivisions.Length;

        o_numVertices = (numTangentialDivisions + 2) * c_numDivisionsW;
        o_numIndices = (numTangentialDivisions + 1) * 10 * 6;
    }

    /// <summary>
    /// Same counts as the render mesh; AppendSplineCollisionGeometry writes exactly these.
    /// </summary>
    public static void SplineCollisionGeometryRequirements(float[] tangentialDivisions, out int o_numVertices, out int o_numIndices)
    {
        int numTangentialDivisions = tangentialDivisions.Length;

        o_numVertices = (numTangentialDivisions) * c_numDivisionsW;
        o_numIndices = (numTangentialDivisions - 1) * 10 * 6;
    }

    /// <summary>
    /// Four vertices per row and three quads of 6 indices between rows, matching
    /// AppendSplineSurroundCollisionGeometry.
    /// </summary>
    public static void SplineSurroundCollisionGeometryRequirements(float[] tangentialDivisions, out int o_numVertices, out int o_numIndices)
    {
        int numTangentialDivisions = tangentialDivisions.Length;

        o_numVertices = (numTangentialDivisions) * 4;
        o_numIndices = (numTangentialDivisions - 1) * 3 * 6;
    }

    /// <summary>
    /// Four indices per quad, for AppendSplineGeometryQuad.
    /// </summary>
    public static void SplineGeometryRequirementsQuads(float[] tangentialDivisions, out int o_numVertices, out int o_numIndices)
    {
        int numTangentialDivisions = tangentialDivisions.Length;

        o_numVertices = numTangentialDivisions * c_numDivisionsW;
        o_numIndices = (numTangentialDivisions - 1) * 10 * 4;
    }

    /// <summary>
    /// vertexOffset is added to every written index and also places the vertex writes, while
    /// indexOffset places the index writes, so several splines can share one set of arrays.
    /// </summary>
    public static void AppendSplineGeometry(Transform transform, TrackNode[] nodes, float[] tangentialDivisions, int vertexOffset, int indexOffset, Vector3[] o_vertices, Vector2[] o_uv, Vector2[] o_uv2, int[] o_triangles, bool _reversedTrack)
    {
        FillVertexData(transform, nodes, tangentialDivisions, vertexOffset, o_vertices, o_uv, o_uv2, _reversedTrack);
        FillTris(nodes, tangentialDivisions.Length, vertexOffset, indexOffset, o_triangles);
    }

    /// <summary>
    /// Air-only strips are left out, but the index range is still padded to the full count, so the
    /// sizes from SplineGeometryRequirements still hold.
    /// </summary>
    public static void AppendSplineGeometry(Transform transform, TrackNode[] nodes, TrackEdgeData _trackEdgeData, float[] tangentialDivisions, int vertexOffset, int indexOffset, Vector3[] o_vertices, Vector2[] o_uv, Vector2[] o_uv2, int[] o_triangles, bool _reversedTrack)
    {
        FillVertexData(transform, nodes, tangentialDivisions, vertexOffset, o_vertices, o_uv, o_uv2, _reversedTrack);
        FillTris(nodes, _trackEdgeData, tangentialDivisions, tangentialDivisions.Length, vertexOffset, indexOffset, o_triangles);
    }

    /// <summary>
    /// Writes from offset 0 and builds triangles over Length + 2 rows, so arrays must be sized with
    /// SplineLightmapGeometryRequirements.
    /// </summary>
    public static void AppendSplineLightmapGeometry(TrackNode[] nodes, float[] tangentialDivisions, TrackLightingTweak _lightingTweak, Vector3[] o_vertices, Vector2[] o_uv2, int[] o_triangles, out Vector2 o_uvBounds)
    {
        FillLightmapVertexData(nodes, tangentialDivisions, _lightingTweak, o_vertices, o_uv2, out o_uvBounds);
        FillTris(nodes, tangentialDivisions.Length + 2, 0, 0, o_triangles);
    }

    public static void AppendSplineGeometryQuad(Transform transform, TrackNode[] nodes, float[] tangentialDivisions, int vertexOffset, int indexOffset, Vector3[] o_vertices, Vector2[] o_uv, Vector2[] o_uv2, int[] o_quads, bool _reversedTrack)
    {
        FillVertexData(transform, nodes, tangentialDivisions, vertexOffset, o_vertices, o_uv, o_uv2, _reversedTrack);
        FillQuads(nodes, tangentialDivisions.Length, vertexOffset, indexOffset, o_quads);
    }

    /// <summary>
    /// Writes 11 vertices per division row. uv.x maps width proportion -1..1 to 0.05..0.95, uv.y is
    /// accumulated chord length rescaled to whole texture repeats, and uv2 packs the lightmap with
    /// across-track on x and padded length on y. Null output arrays are skipped.
    /// </summary>
    static void FillVertexData(Transform transform, TrackNode[] nodes, float[] tangentialDivisions, int vertexOffset, Vector3[] o_vertices, Vector2[] o_uv, Vector2[] o_uv2, bool _reversedTrack)
    {
        int numVertices = tangentialDivisions.Length * c_numDivisionsW;

        float totalLength = 0f;
        float lightmapX = c_defaultLightmapPadding;
        float maxSectionHeight = 0f;

        int currentIndex = vertexOffset;
        // Starting at node 0 makes the first row's length step the distance from node 0 to the
        // first division, which is 0 when it starts at t = 0.
        Vector3 lastPosition = nodes[0].position;
        for (int tDivIdx = 0; tDivIdx < tangentialDivisions.Length; ++tDivIdx)
        {
            float t = tangentialDivisions[tDivIdx];

            Vector3 position, tangent, normal;
            float width;
            InfoAtT(nodes, t, out position, out tangent, out normal, out width);
            Vector3 up = UpAtT(nodes, t);
            // Widest width seen, used later to size the uv2 range.
            maxSectionHeight = Mathf.Max(maxSectionHeight, width);

            // Update running length
            Vector3 delta = position - lastPosition;
            float segmentLength = delta.magnitude;
            totalLength += segmentLength;
            lightmapX += segmentLength;
            lastPosition = position;

            float[] xSectDist = CrossSectionDistributionAtT(nodes, t);
            for (int wDivIdx = 0; wDivIdx < c_numDivisionsW; ++wDivIdx)
            {
                float w = xSectDist[wDivIdx];
                // Maps w from -1..1 to 0..1.
                float lightT = w * 0.5f + 0.5f;

                float uvX = lightT * 0.9f + c_splineIntervalT;

                float unitHeight = HeightAtT(nodes, t, w, _reversedTrack);

                // Offset by w times width along the normal, so the edges at w = ±1 sit width away
                // from the centreline, then lifted by the cross-section height along up.
                Vector3 vertex = position + w * width * normal + up * unitHeight;
                if (o_vertices != null)
                {
                    // Goes through transform when one is given; uv lengths still use the
                    // untransformed positions.
                    o_vertices[currentIndex] = (transform == null) ? vertex : transform.TransformPoint(vertex);
                }
                if (o_uv != null)
                    o_uv[currentIndex] = new Vector2(uvX, totalLength);
                if (o_uv2 != null)
                    o_uv2[currentIndex] = new Vector2(lightT, lightmapX);
                ++currentIndex;
            }
        }

        // The trailing padding only widens the range used to normalise uv2, leaving space after
        // the last row.
        lightmapX += c_defaultLightmapPadding;

        if (o_uv != null)
        {
            int numUvsIter = vertexOffset;
            // Rescales V so the whole track holds a whole number of texture repeats, at least 1.
            // Example: length 100 gives round(20) = 20, so V runs from 0 to 20.
            float targetCapacity = Mathf.Max(1f, Mathf.Round(totalLength * c_vScale));
            for (int n = 0; n < numVertices; ++n)
            {
                o_uv[numUvsIter].y = (o_uv[numUvsIter].y / totalLength) * targetCapacity;
                ++numUvsIter;
            }
        }


        if (o_uv2 != null)
        {
            int numUV2sIter = vertexOffset;
            // The uv2 range is the larger of twice the widest width and the padded length, and
            // both axes divide by it so the widest section keeps equal uv2 scale on both axes.
            // Example: widest width 5, length 100 gives lightmapX 112, so u = lightT * 10/112 and
            // v runs from 6/112 to 106/112.
            float maxUdeformation = (maxSectionHeight*2f);
            float lightmapXRange = Mathf.Max(maxUdeformation, lightmapX);

            float texelScale = maxUdeformation / lightmapXRange;
            float vScale = 1f / lightmapXRange;
            for (int n = 0; n < numVertices; ++n)
            {
                o_uv2[numUV2sIter].x = Mathf.Clamp01(o_uv2[numUV2sIter].x * texelScale);
                o_uv2[numUV2sIter].y = Mathf.Clamp01(o_uv2[numUV2sIter].y * vScale);
                
                ++numUV2sIter;
            }
        }
    }

    /// <summary>
    /// Two triangles per quad between rows i and i+1: (w, w+11, w+1) and (w+1, w+11, w+12); 10
    /// quads per row relies on 11 columns.
    /// </summary>
    static void FillTris(TrackNode[] nodes, int numTangentialDivisions, int vertexOffset, int indexOffset, int[] o_triangles)
    {
        int triangleIndices = (numTangentialDivisions - 1) * 10 * 6;

        int currentIndex = indexOffset;
        int startIndex = vertexOffset;
        for (int i = 0; i < numTangentialDivisions - 1; ++i)
        {
            for (int w = 0; w < 10; ++w)
            {
                o_triangles[currentIndex++] = startIndex + w;
                o_triangles[currentIndex++] = startIndex + w + c_numDivisionsW;
                o_triangles[currentIndex++] = startIndex + w + 1;

                o_triangles[currentIndex++] = startIndex + w + 1;
                o_triangles[currentIndex++] = startIndex + w + c_numDivisionsW;
                o_triangles[currentIndex++] = startIndex + w + c_numDivisionsW + 1;
            }

            startIndex += c_numDivisionsW;
        }
    }

    /// <summary>
    /// A strip is judged only by the edge data at its first row's t; skipped strips still advance
    /// startIndex so later strips keep pointing at their own rows. The unused tail up to the full
    /// count is filled with index 0, forming zero-area triangles.
    /// </summary>
    static void FillTris(TrackNode[] nodes, TrackEdgeData _trackEdgeData, float[] tangentialDivisions, int numTangentialDivisions, int vertexOffset, int indexOffset, int[] o_triangles)
    {
        int triangleIndices = (numTangentialDivisions - 1) * 10 * 6;

        int currentIndex = indexOffset;
        int startIndex = vertexOffset;
        for (int i = 0; i < numTangentialDivisions - 1; ++i)
        {
            float t = tangentialDivisions[i];

            // Skip sections where both inner and outer walls are air
            if (_trackEdgeData.GetInnerWallType(t) != TrackEdgeType.Air 
                || _trackEdgeData.GetOuterWallType(t) != TrackEdgeType.Air)
            {
                for (int w = 0; w < 10; ++w)
                {
                    o_triangles[currentIndex++] = startIndex + w;
                    o_triangles[currentIndex++] = startIndex + w + c_numDivisionsW;
                    o_triangles[currentIndex++] = startIndex + w + 1;

                    o_triangles[currentIndex++] = startIndex + w + 1;
                    o_triangles[currentIndex++] = startIndex + w + c_numDivisionsW;
                    o_triangles[currentIndex++] = startIndex + w + c_numDivisionsW + 1;
                }
            }

            startIndex += c_numDivisionsW;
        }

        // Fill any remaining indices with degenerate triangles
        for (int n = currentIndex; n < indexOffset + triangleIndices; ++n )
            o_triangles[currentIndex++] = 0;
    }

    /// <summary>
    /// Each cell is listed as w, w+11, w+12, w+1, the same winding FillTris uses.
    /// </summary>
    static void FillQuads(TrackNode[] nodes, int numTangentialDivisions, int vertexOffset, int indexOffset, int[] o_quads)
    {
        int quadIndices = (numTangentialDivisions - 1) * 10 * 4;

        int currentIndex = indexOffset;
        int startIndex = vertexOffset;
        for (int i = 0; i < numTangentialDivisions - 1; ++i)
        {
            for (int w = 0; w < 10; ++w)
            {
                o_quads[currentIndex++] = startIndex + w;
                o_quads[currentIndex++] = startIndex + w + c_numDivisionsW;
                o_quads[currentIndex++] = startIndex + w + c_numDivisionsW + 1;
                o_quads[currentIndex++] = startIndex + w + 1;
            }

            startIndex += c_numDivisionsW;
        }
    }

    /// <summary>
    /// Builds the driving-surface collision mesh in untransformed coordinates with FillTris's
    /// layout, and returns the lowest cross-section height sampled, or float.MaxValue when there
    /// are no divisions.
    /// </summary>
    public static float AppendSplineCollisionGeometry(TrackNode[] nodes, float[] tangentialDivisions, int vertexOffset, int indexOffset, Vector3[] o_vertices, int[] o_triangles, bool _reversedTrack)
    {
        int numVertices = tangentialDivisions.Length * c_numDivisionsW;
        int numTriangleIndices = (tangentialDivisions.Length - 1) * 10 * 6;

        // Keep track of the lowest point
        float minCollisionHeight = float.MaxValue;

        int currentIndex = vertexOffset;
        for (int tDivIdx = 0; tDivIdx < tangentialDivisions.Length; ++tDivIdx)
        {
            float t = tangentialDivisions[tDivIdx]; 

            Vector3 position, tangent, normal;
            float width, roofHeight;
            InfoAtT(nodes, t, out position, out tangent, out normal, out width, out roofHeight);
            Vector3 up = UpAtT(nodes, t);

            float[] xSectDist = CrossSectionDistributionAtT(nodes, t);
            for (int wDivIdx = 0; wDivIdx < c_numDivisionsW; ++wDivIdx)
            {
                float w = xSectDist[wDivIdx];

                float unitHeight = HeightAtT(nodes, t, w, _reversedTrack);

                // Recorded before the edge extension, so the pushed-out edge heights do not count.
                minCollisionHeight = Mathf.Min(minCollisionHeight, unitHeight);

                // Extend the edges outwards along their gradient to avoid steps
                if (wDivIdx == 0)
                {
                    // Continues the slope from the inner neighbour outward by c_splineIntervalT in
                    // w. Example: edge w = -1 height 0.2, neighbour -0.8 height 0.1 gives gradient
                    // -0.5, so the vertex moves to w = -1.05, height 0.225.
                    float nearEdgeW = xSectDist[1];
                    float nearEdgeUnitHeight = HeightAtT(nodes, t, nearEdgeW, _reversedTrack);

                    float gradient = (nearEdgeUnitHeight - unitHeight) / (nearEdgeW - w);

                    w -= c_splineIntervalT;
                    unitHeight -= c_splineIntervalT * gradient;
                }
                else if (wDivIdx == 10)
                {
                    // Mirror of the first column for the last, index 10, using column 9 as the
                    // neighbour.
                    float nearEdgeW = xSectDist[9];
                    float nearEdgeUnitHeight = HeightAtT(nodes, t, nearEdgeW, _reversedTrack);

                    float gradient = (nearEdgeUnitHeight - unitHeight) / (nearEdgeW - w);

                    w += c_splineIntervalT;
                    unitHeight += c_splineIntervalT * gradient;
                }

                Vector3 vertex = position + w * width * normal + up * unitHeight;
                o_vertices[currentIndex] = vertex;
                ++currentIndex;
            }
        }

        // index setting
        int currentTriIdx = indexOffset;
        int startVertIndex = vertexOffset;
        for (int tDivIdx = 0; tDivIdx < tangentialDivisions.Length - 1; ++tDivIdx)
        {
            // 10 quads wide
            for (int wDivIdx = 0; wDivIdx < 10; ++wDivIdx)
            {
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx;
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + c_numDivisionsW;
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + 1;

                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + 1;
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + c_numDivisionsW;
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + c_numDivisionsW + 1;
            }

            startVertIndex += c_numDivisionsW;
        }

        return minCollisionHeight;
    }

    /// <summary>
    /// Builds a U-shaped shell: each row has four vertices ordered bottom and top at the w = -1
    /// edge, then top and bottom at the w = 1 edge, so consecutive pairs form one wall, the roof
    /// and the other wall. Bottoms sit at the edges raised by minHeight along up; tops are moved
    /// along world Y by roofHeight, plus the edge's cross-section height above minHeight unless
    /// roofFromMinHeight is set.
    /// </summary>
    public static void AppendSplineSurroundCollisionGeometry(bool roofFromMinHeight, float minHeight, TrackNode[] nodes, float[] tangentialDivisions, int vertexOffset, int indexOffset, Vector3[] o_vertices, int[] o_triangles, bool _reversedTrack)
    {
        int numVertices = tangentialDivisions.Length * 4;
        int numTriangleIndices = (tangentialDivisions.Length - 1) * 3 * 6;

        int currentIndex = vertexOffset;
        for (int tDivIdx = 0; tDivIdx < tangentialDivisions.Length; ++tDivIdx)
        {
            // Vertices for inner and outer sections
            float t = tangentialDivisions[tDivIdx];
            Vector3 position, tangent, normal;
            float width, roofHeight;
            InfoAtT(nodes, t, out position, out tangent, out normal, out width, out roofHeight);
            Vector3 up = UpAtT(nodes, t);

            for (int side = 0; side < 2; ++side)
            {
                float sign = side;
                // side 0 gives edge proportion -1 and side 1 gives +1.
                float sidedEdgeDist = sign * 2f - 1f;
                float sidedEdgeHeight = HeightAtT(nodes, t, sidedEdgeDist, _reversedTrack);

                Vector3 innerVertex = position + sidedEdgeDist*width*normal + up*minHeight;
                Vector3 outerVertex = new Vector3(innerVertex.x, innerVertex.y 
                    + (roofFromMinHeight ? 0f : sidedEdgeHeight - minHeight) + roofHeight, innerVertex.z);

                // Writing top before bottom on side 1 keeps the ring order continuous around the
                // U.
                if (side == 1)
                {
                    o_vertices[currentIndex] = outerVertex;
                    ++currentIndex;
                }

                o_vertices[currentIndex] = innerVertex;
                ++currentIndex;

                if (side == 0)
                {
                    o_vertices[currentIndex] = outerVertex;
                    ++currentIndex;
                }
            }
        }

        // index setting
        int currentTriIdx = indexOffset;
        int startVertIndex = vertexOffset;
        for (int tDivIdx = 0; tDivIdx < tangentialDivisions.Length - 1; ++tDivIdx)
        {
            // 3 quads around
            for (int wDivIdx = 0; wDivIdx < 3; ++wDivIdx)
            {
                // Joins ring vertices k and k+1 to the same pair in the next ring, k+4 and k+5.
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx;
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + 1;
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + 4;

                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + 1;
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + 5;
                o_triangles[currentTriIdx++] = startVertIndex + wDivIdx + 4;
            }

            startVertIndex += 4;
        }
    }

    /// <summary>
    /// Uses c_defaultTraverseDepth hub branchings.
    /// </summary>
    public static float TrackLength(TrackLocation _location)
    {
        return TrackLength(_location, c_defaultTraverseDepth);
    }
    const int c_defaultTraverseDepth = 2;
    /// <summary>
    /// Forward distance from the location back to itself: the rest of its spline or sector, then
    /// the route onward until the same location comes round again. Returns NaN for a location with
    /// neither spline nor hub, or when no route is found within _maxDepth, since NaN carries
    /// through the additions.
    /// </summary>
    public static float TrackLength(TrackLocation _location, int _maxDepth)
    {
        if (_location.m_spline == null && _location.m_hub == null)
            return float.NaN;

        if (_location.m_spline != null)
        {
            float s = _location.m_spline.ReParamTtoS(_location.m_t);
            float remainingS = _location.m_spline.Length - s;

            if (_location.m_spline.HubAtTail == null)
            {
                // With no tail hub the lookup lands back on this spline's own location, so the
                // result is remainingS + s, the spline's Length.
                return remainingS + ForwardDistance(_location.m_spline, _location, _maxDepth);
            }

            return remainingS + ForwardDistance(_location.m_spline.HubAtTail, _location.m_spline.HubSectorAtTail, _location, _maxDepth);
        }

        if (_location.m_hub != null)
        {
            // Outgoing sectors lead onto their spline; incoming ones are measured from the sector
            // start, so the part already covered is subtracted.
            if (_location.m_hub.IsSectorOutgoing(_location.m_sector))
            {
                float maxT = _location.m_hub.MaxSectorT(_location.m_sector);
                float remainingT = maxT - _location.m_t;
                return remainingT + ForwardDistance(_location.m_hub.SplineAtSector(_location.m_sector), _location, _maxDepth);
            }
            else
            {
                float minT = _location.m_hub.MinSectorT(_location.m_sector);
                float completedT = _location.m_t - minT;
                return ForwardDistance(_location.m_hub, _location.m_sector, _location, _maxDepth) - completedT;
            }
        }

        return float.NaN;
    }

    public static float MinDistance(TrackLocation _from, TrackLocation _to)
    {
        return MinDistance(_from, _to, c_defaultTraverseDepth);
    }
    /// <summary>
    /// Signed distance: the forward distance when it is no longer than the backward one, otherwise
    /// the backward distance negated. If only one direction has a route it is used; if neither
    /// does, the result is NaN.
    /// </summary>
    public static float MinDistance(TrackLocation _from, TrackLocation _to, int _maxDepth)
    {
        float forward = ForwardDistance(_from, _to, _maxDepth);
        float backward = BackwardDistance(_from, _to, _maxDepth);

        if (float.IsNaN(forward))
            return -backward;
        if (float.IsNaN(backward))
            return forward;

        return (forward <= backward) ? forward : -backward;
    }

    public static float ForwardDistance(TrackLocation _from, TrackLocation _to)
    {
        return ForwardDistance(_from, _to, c_defaultTraverseDepth);
    }

    /// <summary>
    /// Distance along the track from _from forward to _to. Spline distances come from ReParamTtoS,
    /// while hub sector positions are added as t differences. A target on the same spline and not
    /// behind gives the S difference; otherwise the walk continues past the end of the current
    /// spline or sector.
    /// </summary>
    public static float ForwardDistance(TrackLocation _from, TrackLocation _to, int _maxDepth)
    {
        if (_from.m_spline == null && _from.m_hub == null)
            return float.NaN;
        if (_to.m_spline == null && _to.m_hub == null)
            return float.NaN;

        if (_from.m_spline != null)
        {
            float fromS = _from.m_spline.ReParamTtoS(_from.m_t);
            if (_to.m_spline == _from.m_spline && _to.m_t >= _from.m_t)
            {
                float toS = _to.m_spline.ReParamTtoS(_to.m_t);
                float delta = toS - fromS;
                return Mathf.Max(0f, delta);
            }

            // else keep walking
            if (_from.m_spline.HubAtTail == null)
            {
                float remainingS = _from.m_spline.Length - fromS;
                return remainingS + ForwardDistance(_from.m_spline, _to, _maxDepth);
            }
            else
            {
                float remainingS = _from.m_spline.Length - fromS;
                return remainingS + ForwardDistance(_from.m_spline.HubAtTail, _from.m_spline.HubSectorAtTail, _to, _maxDepth);
            }
        }
        
        if (_from.m_hub != null)
        {
            // Same hub and sector with the target ahead: the t difference is the distance.
            if (_to.m_hub == _from.m_hub && _to.m_sector == _from.m_sector
                    && _to.m_t >= _from.m_t)
            {
                float delta = _to.m_t - _from.m_t;
                return delta;
            }

            if (_from.m_hub.IsSectorOutgoing(_from.m_sector))
            {
                float maxT = _from.m_hub.MaxSectorT(_from.m_sector);
                float remainingT = maxT - _from.m_t;
                return remainingT + ForwardDistance(_from.m_hub.SplineAtSector(_from.m_sector), _to, _maxDepth);
            }
            else
            {
                float minT = _from.m_hub.MinSectorT(_from.m_sector);
                float completedT = _from.m_t - minT;
                return ForwardDistance(_from.m_hub, _from.m_sector, _to, _maxDepth) - completedT;
            }
        }

        return float.NaN;
    }

    /// <summary>
    /// Distance from the start of _sector of _hub to _to. Direct cases come first: a target in the
    /// same sector, a target in an outgoing sector of this hub, or a target on a spline leaving one
    /// of its outgoing sectors. Otherwise, while _maxDepth is above 0, every outgoing sector is
    /// tried with one less depth and the smallest result kept; a NaN result never replaces a
    /// number, and at depth 0 the result is NaN.
    /// </summary>
    public static float ForwardDistance(TrackHub _hub, int _sector, TrackLocation _to, int _maxDepth)
    {
        // Can we get there without a hub or sector change?
        if (_to.m_hub == _hub)
        {
            if (_to.m_sector == _sector)
            {
                float delta = _to.m_t - _hub.MinSectorT(_sector);
                return delta;
            }

            if (_hub.IsSectorOutgoing(_to.m_sector))
            {
                float thisSectorLength = _hub.SectorLength(_sector);
                float toSectorTravel = _to.m_t - _hub.MinSectorT(_to.m_sector);
                float totalTravel = thisSectorLength + toSectorTravel;
                return totalTravel;
            }
        }
        else if (_to.m_spline != null)
        {
            // Takes the first outgoing sector whose spline holds the target, without spending
            // depth.
            for (int i = 0; i < _hub.NumSectors; ++i)
            {
                if (_hub.IsSectorOutgoing(i) && _hub.SplineAtSector(i) == _to.m_spline)
                {
                    float fromSectorLength = _hub.SectorLength(_sector);
                    float toSectorLength = _hub.SectorLength(i);
                    float sectorTravel = fromSectorLength + toSectorLength;
                    return sectorTravel + ForwardDistance(_hub.SplineAtSector(i), _to, _maxDepth);
                }
            }
        }

        // Sector transition, find the minimal distance over all outgoing sectors
        float smallestDistance = float.NaN;
        if (_maxDepth > 0)
        {
            for (int sectorIdx = 0; sectorIdx < _hub.NumSectors; ++sectorIdx)
            {
                if (!_hub.IsSectorOutgoing(sectorIdx))
                    continue;

                float thisSectorLength = _hub.SectorLength(_sector);
                float targetSectorLength = _hub.SectorLength(sectorIdx);
                float sectorTravel = thisSectorLength + targetSectorLength;

                sectorTravel += ForwardDistance(_hub.SplineAtSector(sectorIdx), _to, _maxDepth - 1);
                if (float.IsNaN(smallestDistance) || sectorTravel < smallestDistance)
                    smallestDistance = sectorTravel;
            }
        }

        return smallestDistance;
    }

    /// <summary>
    /// A target on this spline gives its S from the spline start; otherwise the whole length is
    /// added and the search continues from the tail hub with the same depth.
    /// </summary>
    public static float ForwardDistance(TrackSpline _spline, TrackLocation _to, int _maxDepth)
    {
        if (_to.m_spline == _spline)
        {
            float toS = _spline.ReParamTtoS(_to.m_t);
            return toS;
        }

        float remainingS = _spline.Length;
        return remainingS + ForwardDistance(_spline.HubAtTail, _spline.HubSectorAtTail, _to, _maxDepth);
    }

    /// <summary>
    /// Backward distance is the forward distance with the ends swapped.
    /// </summary>
    public static float BackwardDistance(TrackLocation _from, TrackLocation _to)
    {
        return ForwardDistance(_to, _from, c_defaultTraverseDepth);
    }

    public static float BackwardDistance(TrackLocation _from, TrackLocation _to, int _maxDepth)
    {
        return ForwardDistance(_to, _from, _maxDepth);
    }

    /// <summary>
    /// Sends OnReverseTrack to every active object carrying one of four tags and to all of its
    /// children; an object that is tagged and also sits under another tagged object receives the
    /// message more than once.
    /// </summary>
    public static void ReverseTrack()
    {
        // Get _all_ components in the current level, the messages will do the needful
        GameObject[] hubs = GameObject.FindGameObjectsWithTag("TrackHub");
        foreach (GameObject hub in hubs)
            hub.BroadcastMessage("OnReverseTrack");
        GameObject[] splines = GameObject.FindGameObjectsWithTag("TrackSpline");
        foreach (GameObject spline in splines)
            spline.BroadcastMessage("OnReverseTrack");
        GameObject[] finishes = GameObject.FindGameObjectsWithTag("Finish");
        foreach (GameObject fin in finishes)
            fin.BroadcastMessage("OnReverseTrack");
        GameObject[] reversibles = GameObject.FindGameObjectsWithTag("Reversible");
        foreach (GameObject rev in reversibles)
            rev.BroadcastMessage("OnReverseTrack");
    }

    /// <summary>
    /// No vertical limit when looking for the closest spline.
    /// </summary>
    public static Color SampleTrackLighting(Vector3 _samplePoint)
    {
        return SampleTrackLighting(_samplePoint, float.MaxValue);
    }
    /// <summary>
    /// Returns white when no spline is found or the chosen piece has no coarse lighting samples. A
    /// closest t at or past either end of the spline switches to the hub attached there, if there
    /// is one.
    /// </summary>
    public static Color SampleTrackLighting(Vector3 _samplePoint, float _yRange)
    {
        TrackSpline spline = TrackSpline.FindClosestToPoint(_samplePoint, _yRange);
        if (spline == null)
            return Color.white;

        TrackHub hub = null;
        float closestT = spline.ClosestTTo(_samplePoint);
        int isAtEnd = 0;
        if (closestT <= 0f && spline.HubAtHead != null)
        {
            hub = spline.HubAtHead;
            spline = null;
            hub.ClosestInfoTo(_samplePoint, out closestT, out isAtEnd);
        }
        else if (closestT >= spline.MaxT && spline.HubAtTail != null)
        {
            hub = spline.HubAtTail;
            spline = null;
            hub.ClosestInfoTo(_samplePoint, out closestT, out isAtEnd);
        }
        
        if (spline != null)
        {
            TrackLighting lighting = spline.Lighting;
            if (lighting == null || !lighting.HasCoarseSamples)
                return Color.white;
            
            // Maps distance along the spline into the padded lightmap strip. Example: length 100,
            // padding 6, at S = 0 gives 6/112.
            float rStretched = spline.ReParamTtoS(closestT) + lighting.m_lightmapPadding;
            float rMax = spline.Length + 2 * lighting.m_lightmapPadding;
            float uvX = rStretched/rMax;

            Vector3 position, tangent, up;
            float width;
            spline.InfoAtT(closestT, out position, out up, out tangent, out width);

            // Reversed lighting flips the strip lengthwise and negates the cross axis.
            if (lighting.Reversed)
            {
                uvX = 1f - uvX;
                tangent = -tangent;
            }

            Vector3 blockPosition = _samplePoint - position;
            // The offset is dotted with the vector stored in tangent and divided by width, then
            // -1..1 is mapped to uvY 0..1.
            float proportion = Vector3.Dot(blockPosition, tangent) / width;
            float uvY = Mathf.Clamp01(proportion * 0.5f + 0.5f);

            // The across-track coordinate is passed first here, whereas the hub branch passes uvX
            // first.
            return lighting.CoarseSample(uvY, Mathf.Clamp01(uvX));
        }
        else
        {
            TrackLighting lighting = hub.Lighting;
            if (lighting == null || !lighting.HasCoarseSamples)
                return Color.white;

            // x and y of trackUVScaleOffset scale hub-local x and z, z and w offset them, and
            // results are clamped to 0..1.
            Vector4 coarseUVTransform = lighting.trackUVScaleOffset;

            Vector3 blockPosition = hub.transform.InverseTransformPoint(_samplePoint);
            float uvX = Mathf.Clamp01(blockPosition.x * coarseUVTransform.x + coarseUVTransform.z);
            float uvY = Mathf.Clamp01(blockPosition.z * coarseUVTransform.y + coarseUVTransform.w);

            return lighting.CoarseSample(uvX, uvY);
        }
    }
}
