/*
 * Simulates a rope as a chain of 2D particles in the world XZ plane using Verlet integration,
 * where each particle's velocity is the gap between m_positions and m_oldPositions. Init lays the
 * chain out between two points, Update steps it through a native plugin, and AddToLineMesh writes
 * it into a LineMesh as a ribbon, again through native code. Update_CSharp and UpdateMesh_CSharp
 * perform a comparable step and mesh build in managed code. The two position arrays are swapped
 * after each step, so their roles alternate.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class Rope
{
    Vector2[] m_positions;
    Vector2[] m_oldPositions;
    int       m_numParticles;

    /// <summary>
    /// Target spacing between neighbours, set to 0.8 of the initial segment length; the straighten
    /// pass and the native update can shrink it.
    /// </summary>
    float     m_restLength;

    /// <summary>
    /// Arrays are passed as ref to their first element, which gives the native code a pointer into
    /// the whole contiguous buffer.
    /// </summary>
    [DllImport("GrappleRacerNative")]
    private static extern void RopeUpdate(                            ref Vector2 particles, 
                                                                      ref Vector2 oldParticles, 
                                                                      ref RopeUpdateParams _params);

	[DllImport("GrappleRacerNative")]
	private static extern void RopeUpdateMesh2(                  out Vector3     vertices,
													              out Color32     colours,
																  ref Vector2     positions, ref Vector2 oldPositions,
																  ref RopeUpdateMeshParams job);

    public Rope(int _numParticles)
    {
        // At least two particles are needed, since Init and the mesh code divide by m_numParticles
        // - 1.
        m_numParticles = _numParticles;

        m_positions     = new Vector2[m_numParticles];
        m_oldPositions  = new Vector2[m_numParticles];
    }

    public void Init(Vector3 _pos0, Vector3 _vel0, Vector3 _pos1)
    {
        // Only x and z are kept; height is not simulated and is supplied again when the mesh is
        // built.
        Vector2 cpos0 = new Vector2(_pos0.x, _pos0.z);
        Vector2 cvel0 = new Vector2(_vel0.x, _vel0.z);
        Vector2 cpos1 = new Vector2(_pos1.x, _pos1.z);
        Vector2 cvel1 = Vector2.zero;

        float   dt  = Time.fixedDeltaTime;

        // Velocities become displacement per fixed step, as Verlet needs, and ease from the first
        // end's velocity to zero at the second end.
        cvel0 *= dt;
        cvel1 *= dt;

        Vector2 diff    = cpos1 - cpos0;
        Vector2 step    = diff / (m_numParticles - 1);

        // Example: 5 particles from (0,0) to (8,0) give step (2,0) and a rest length of 1.6.
        m_restLength    = step.magnitude * 0.8f;

        for (int i = 0; i < m_numParticles; ++i)
        {
            float   prop = (float)i / (m_numParticles - 1);

            Vector2 pos = cpos0 + diff * prop;
            Vector2 vel = Vector2.Lerp(cvel0, cvel1, prop);

            // Jitter is up to 10 percent of the rest length per axis, which is ±0.16 in the
            // example above.
            pos.x += UnityEngine.Random.Range(-1.0f, 1.0f) * m_restLength * 0.1f;
            pos.y += UnityEngine.Random.Range(-1.0f, 1.0f) * m_restLength * 0.1f;

            m_positions   [i] = pos;
            // The old position is one step behind, so the first update moves the particle by vel.
            m_oldPositions[i] = pos - vel;
        }
    }

    public void Update(float _grappleForce, Vector3 _pos0, ref Vector3 _pos1, float _radius1)
    {
        // Example: a grapple force of 400 gives straighten 0.5; a force of 800 or more saturates
        // at 1.
        float straighten = Mathf.Clamp(_grappleForce * 0.00125f, 0.0f, 1.0f);

        RopeUpdateParams _params = new RopeUpdateParams();

        // With no particles the native call is skipped, since m_positions[0] would not exist.
        if (m_numParticles > 0)
        {
            _params.m_numParticles  = (uint)m_numParticles;
            _params.m_restLength    = m_restLength;
            _params.m_straighten    = straighten;
            _params.m_radius1       = _radius1;

            _params.m_pos0.x        = _pos0.x;
            _params.m_pos0.y        = _pos0.z;
            _params.m_pos1.x        = _pos1.x;
            _params.m_pos1.y        = _pos1.z;

            RopeUpdate(ref m_positions[0], ref m_oldPositions[0], ref _params);

            // The native code may shorten the rest length and writes it back through the params
            // struct.
            m_restLength            = _params.m_restLength;

            // This is the same swap Update_CSharp performs after writing the next step into
            // m_oldPositions, so the buffer passed as oldParticles becomes the current positions.
            Vector2[] tmpPositions  = m_positions;
            m_positions             = m_oldPositions;
            m_oldPositions          = tmpPositions;
        }
    }
    
    void Update_CSharp(float _straighten, ref Vector3 _pos0, ref Vector3 _pos1, float _radius1)
    {
        // A damping of 1 keeps full velocity; a constraintLerp of 0.5 is the pair correction
        // strength when not straightening.
        float damping           = 1.0f;
        float constraintLerp    = 0.5f;

        // Calc velocity		
        for (int i = 0; i < m_numParticles; ++i)
        {
            Vector2 vel             = (m_positions[i] - m_oldPositions[i]) * damping;
            // Extrapolates pos + (pos - old) into the old buffer; the swap below makes it current
            // and leaves the previous positions as old.
            m_oldPositions[i]       = m_positions[i] + vel;
        }

        // Swap
        Vector2[] tmpPositions  = m_positions;
        m_positions             = m_oldPositions;
        m_oldPositions          = tmpPositions;
		
        Vector2 viPos0          = new Vector2(_pos0.x, _pos0.z);
        Vector2 viPos1          = new Vector2(_pos1.x, _pos1.z);

        if (_straighten > 0.0f)
        {
            // Straighten 1 drops the pair correction to zero, and 0.5 halves it to 0.25.
            constraintLerp = (1.0f - _straighten) * 0.5f;

            float   step        = 1.0f / (m_numParticles - 1);
            Vector2 diff        = (viPos1 - viPos0) * step;
            float   restLength  = diff.magnitude * 0.8f;

            // The rest length only shrinks toward 0.8 of the straight segment; it never grows
            // here.
            if (restLength < m_restLength)
            {
                m_restLength    = Mathf.Lerp(m_restLength, restLength, _straighten);
            }

            float   lerp        = Mathf.Clamp01(_straighten);

			Vector2 point       = viPos0;
            Vector2 velocity    = viPos0 - m_oldPositions[0];
            // The implied velocity tapers linearly from the first particle's motion to zero at the
            // far end.
            Vector2 velStep     = -velocity * step;

            for (int i = 0; i < m_numParticles; ++i)
            {
                // Each particle is pulled toward its evenly spaced point on the straight line, by
                // the straighten amount.
                m_positions[i]      = Vector2Utils.LerpNoClamp(m_positions[i], point, lerp);
                m_oldPositions[i]   = Vector2Utils.LerpNoClamp(m_oldPositions[i], m_positions[i] - velocity, lerp);
                point               += diff;
                velocity            += velStep;
            }
        }

        // Distances are kept squared to avoid square roots.
        float   minDist         = m_restLength * m_restLength;
        float   constraintNeg   = -2.0f * constraintLerp;
        for (int loop = 0; loop != 6; ++loop)
        {
            Vector2 accel   = m_positions[0];
            int     outi    = 0;
            for (int i = 1; i != m_numParticles; ++i, ++outi)
            {
                Vector2 pos     = m_positions[i];
                float   dX      = pos.x - accel.x;
				float   dY      = pos.y - accel.y;
				float   cDist    = dX * dX + dY * dY;
				// This is an approximate correction. At rest length the factor is 0. At a squared
				// distance of 3 times the rest length squared, with constraintLerp 0.5, it is
				// 0.25, so each end moves a quarter of the gap toward the other. Closer than rest
				// length, the factor is negative and pushes the pair apart.
				float	diff	= (minDist / (cDist + minDist) - 0.5f) * constraintNeg;
                float   dXDiff  = dX * diff;
                float   dYDiff  = dY * diff;

                m_positions[outi].x = accel.x + dXDiff;
                m_positions[outi].y = accel.y + dYDiff;

                // accel carries the corrected second particle forward, so the next pair starts
                // from its adjusted position.
                accel.x             = pos.x  - dXDiff;
                accel.y             = pos.y  - dYDiff;
            }

            m_positions[outi].x = accel.x;
            m_positions[outi].y = accel.y;

            // After each pass the first particle is pinned to the anchor.
            m_positions[0]      = viPos0;

            if (_straighten <= 0.0f)
            {
                // Without straightening, the last particle is held at its previous position.
                m_positions[outi] = m_oldPositions[outi];
            }
            else
            {
                Vector2 diff    = m_positions[outi] - viPos1;
                float   sqDist  = diff.sqrMagnitude;
                
                // Otherwise it is projected onto a circle of radius _radius1 around the far end,
                // unless it lies within 0.01 of the centre, where the direction is undefined.
                if (sqDist > 0.0001f)
                {
                    m_positions[outi] = viPos1 + diff * (_radius1 / Mathf.Sqrt(sqDist));
                }
            }
        }
    }

    public void AddToLineMesh(LineMesh _lineMesh, float _lerp, float _y0, float _y1, float _lengthProp, bool _lengthPropIncreasing, Vector3 _renderPos0, Color _colour)
    {
        _lerp = Mathf.Clamp01(_lerp);

        Vector3[]     points    = _lineMesh.AccessVertices();
        Color32[]     colours   = _lineMesh.AccessColours();

        float length = _lengthProp;
        // Eases the visible length: at 0.5, an extending rope shows 0.75 and a retracting one
        // 0.25.
        if (_lengthPropIncreasing)
            length = (1.0f - Mathf.Pow(1.0f - _lengthProp, 2.0f));
        else
            length = Mathf.Pow(_lengthProp, 2.0f);
		
		RopeUpdateMeshParams _params = new RopeUpdateMeshParams();

		_params.m_numParticles = (uint)m_numParticles;
		_params.m_frameLerp    = _lerp;
		_params.m_y0           = _y0;
		_params.m_y1           = _y1;
		_params.m_lengthProp   = length;

		// Only x and z of the render anchor are sent; height comes from m_y0 and m_y1.
		_params.m_renderPos0.x = _renderPos0.x;
		_params.m_renderPos0.y = _renderPos0.z;

		_params.m_colour       = _colour;

        // The native code writes straight into the LineMesh vertex and colour arrays;
        // UpdateMesh_CSharp writes two vertices per particle, which needs 2 * m_numParticles
        // entries.
        RopeUpdateMesh2(out points[0], out colours[0], ref m_positions[0], ref m_oldPositions[0], ref _params);
    }

    void UpdateMesh_CSharp(Vector3[] points, Color32[] colours, float _lerp, float _y0, float _y1, float _lengthProp, ref Vector3 _renderPos0, ref Color _colour)
    {
        Vector3 offset;
        Vector2 prevNormal;
        // The ribbon's side offset is perpendicular to the line from the anchor to the last
        // particle, 0.15 each way, for a width of 0.3.
        prevNormal.x = m_positions[m_numParticles - 1].y - _renderPos0.z;
        prevNormal.y = _renderPos0.x - m_positions[m_numParticles - 1].x;
        prevNormal.Normalize();
        offset.x = prevNormal.x * 0.15f;
        offset.y = 0.0f;
        offset.z = prevNormal.y * 0.15f;

        Vector2 renderPos0;
		renderPos0.x = _renderPos0.x;
		renderPos0.y = _renderPos0.z;

		Vector3     renderPos;
		renderPos.x = renderPos0.x;
        renderPos.y = _y0;
		renderPos.z = renderPos0.y;
		
		Color       curColour   = _colour;
        Color32     renderCol   = _colour;

        points  [0]     = renderPos - offset;
        points  [1]     = renderPos + offset;
        colours [0]     = renderCol;
        colours [1]     = renderCol;

        // This is the shift between the anchor and the interpolated first particle. It is applied
        // with weight 1 - t, so the ribbon starts at the anchor and the shift fades to zero at the
        // far end.
        Vector2     frameDiff   = renderPos0 - Vector2Utils.LerpNoClamp(m_oldPositions[0], m_positions[0], _lerp);

        float       step        = 1.0f / (m_numParticles - 1);

        float       ySeg        = (_y1 - _y0) * step;
        // Height steps from y0 toward y1, and colour from _colour toward white, in equal
        // increments per particle.
        float       colRSeg     = (1.0f - _colour.r) * step;
        float       colGSeg     = (1.0f - _colour.g) * step;
        float       colBSeg     = (1.0f - _colour.b) * step;

        // Example: 10 particles at length 0.55 give 5, so particles 1 to 4 are drawn fully.
        int         fullParticles = Mathf.Min(Mathf.FloorToInt(_lengthProp * m_numParticles), m_numParticles - 1);

        for (int i = 1; i < fullParticles; ++i)
        {
            renderPos .y     += ySeg;
            curColour .r     += colRSeg;
            curColour .g     += colGSeg;
            curColour .b     += colBSeg;

            float   tSeg    = i * step;
            Vector2 pos     = Vector2Utils.LerpNoClamp(m_oldPositions[i], m_positions[i], _lerp);
                    pos     += frameDiff * (1.0f - tSeg);
			renderPos   .x  = pos.x;
			renderPos   .z  = pos.y;
            renderCol       = curColour;

            points  [i * 2 + 0] = renderPos - offset;
            points  [i * 2 + 1] = renderPos + offset;
            colours [i * 2 + 0] = renderCol;
            colours [i * 2 + 1] = renderCol;
        }

        int     propIndex   = fullParticles;
		Vector3 endPos;
		endPos.x = renderPos.x;
		endPos.y = renderPos.y;
		endPos.z = renderPos.z;
        Color   endCol      = curColour;
        endPos  .y          += ySeg;
        endCol  .r          += colRSeg;
        endCol  .g          += colGSeg;
        endCol  .b          += colBSeg;

        float   propSeg = propIndex * step;
        Vector2 pos2    = Vector2Utils.LerpNoClamp(m_oldPositions[propIndex], m_positions[propIndex], _lerp);
                pos2    += frameDiff * (1.0f - propSeg);
		endPos  .x      = pos2.x;
		endPos  .z      = pos2.y;
        // Continuing the example, lerp is 5.5 - 5 = 0.5, which places the tip halfway between
        // particle 4's point and particle 5's.
        float   lerp    = _lengthProp * m_numParticles - fullParticles;
		renderPos       = Vector3Utils.LerpNoClamp(renderPos, endPos, lerp);
        curColour       = Color.Lerp(curColour, endCol, lerp);

        renderCol       = curColour;

        points  [propIndex * 2 + 0] = renderPos - offset;
        points  [propIndex * 2 + 1] = renderPos + offset;
        colours [propIndex * 2 + 0] = renderCol;
        colours [propIndex * 2 + 1] = renderCol;

        // The remaining pairs collapse onto the tip with zero width, so the unused part of the
        // ribbon draws nothing.
        for (int i = fullParticles + 1; i < m_numParticles; ++i)
        {
            points  [i * 2 + 0] = renderPos;
            points  [i * 2 + 1] = renderPos;
            colours [i * 2 + 0] = renderCol;
            colours [i * 2 + 1] = renderCol;
        }
    }
}
