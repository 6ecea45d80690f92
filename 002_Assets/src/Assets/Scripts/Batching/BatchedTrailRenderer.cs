using UnityEngine;

[AddComponentMenu("Graphics/Batched Trail Renderer")]
public class BatchedTrailRenderer : BatchedLineRendererBase
{
	/// <summary>
	/// Manages the position of a trail.
	/// As the trail's position is already stored in its vertex buffer, position information is duplicated here for convenience.
	/// </summary>
	public class Trail : LineBase
	{
		/// <summary>
		/// Holds point 0, the front of the trail.
		/// </summary>
		Vector3	m_position;
		
		BatchedTrailRenderer m_renderer;
		
		internal Trail(BatchedTrailRenderer _renderer, Vector3 _position)
		{
			m_position = _position;
			m_renderer = _renderer;
		}
		
		public void AddParticle(Vector3 _point, Vector3 _halfWidth, Color _colour)
		{
			m_position = _point;
			m_renderer.AddParticle(this, _point, _halfWidth, _colour);
		}
		
		public void Destroy()
		{
			if(m_renderer != null)
			{
				m_renderer.DestroyLine(this);
			}
		}
		
		/// <summary>
		/// Called by the renderer when it releases the trail, so a later Destroy() does not call
		/// back into it.
		/// </summary>
		public override void OnDestroy()
		{
			m_renderer = null;
		}
		
		public Vector3 Position
		{
			get
			{
				return m_position;
			}
		}
	}
	
	/// <summary>
	/// All points start at one spot with zero width, so the trail is invisible until particles push
	/// real points in.
	/// </summary>
	public Trail CreateTrail(Vector3 _initialPoint, Rect _uvRect, Color _initialColour, int _particleCount)
	{
		return CreateTrail(_initialPoint, _initialPoint, Vector3.zero, _uvRect, _initialColour, _particleCount);
	}
	
	public Trail CreateTrail(Vector3 _initialStart, Vector3 _initialEnd, Vector3 _halfWidth, Rect _uvRect, Color _initialColour, int _particleCount)
	{
		// Point 0 is placed at _initialEnd, so that is the trail's starting position.
		Trail newTrail = new Trail(this, _initialEnd);
		InitialiseLine(newTrail, _initialStart, _initialEnd, _halfWidth, _uvRect, _initialColour, _particleCount, null);
		return newTrail;
	}

	private void AddParticle(Trail _trail, Vector3 _point, Vector3 _halfWidth, Color _colour)
	{
        // Shift the vertex positions & colours along by one point and put the new point at the front

		int startIdx = _trail.m_vertexOffset;
		int vertCount = _trail.m_pointCount;

		// Walks from the back so each pair is read before it is overwritten. The oldest pair falls
		// off the end. With 4 points: 3←2, 2←1, 1←0, then slot 0 takes the new point.
		for(int i=vertCount-1; i>0; --i)
		{
			int idxA = startIdx+i*2;
			int idxB = startIdx+i*2+1;
			
			m_vertices[idxA] = m_vertices[idxA-2];
			m_vertices[idxB] = m_vertices[idxB-2];
			m_colours[idxA] = m_colours[idxA-2];
			m_colours[idxB] = m_colours[idxB-2];
		}
		
		m_vertices[startIdx] = _point - _halfWidth;
		m_vertices[startIdx+1] = _point + _halfWidth;
		m_colours[startIdx] = _colour;
		m_colours[startIdx+1] = _colour;
		
		// UVs are not shifted, so each slot keeps its place along the texture while positions
		// scroll through it.
		m_verticesDirty = true;
	}
}
