using UnityEngine;

[AddComponentMenu("Graphics/Skid Mark")]
public class SkidMark : LineMeshBase {
	/// <summary>
	/// Twenty steps of 12 remove 240 alpha, leaving 15 of a fully opaque 255 before the mark is
	/// hidden.
	/// </summary>
	private const int c_numFadeOutSteps = 20;
	private const int c_fadeOutStepAmount = 12;
	
	private Vector3 m_position;
	private float m_vCoord;
	private int m_currentPointIndex;
	private int m_pointCount;
	private float m_fadeOutStepTime;
	private int m_fadeOutStep;
	
	/// <summary>
	/// Initialise the specified _pointCount.
	/// </summary>
	/// <param name="_pointCount">_point count.</param>
	public void Initialise(int _pointCount) {
		Rect uvRect = new Rect(0, 0, 1, 1);    // i.e. no change from input uvs
		Initialise(Vector3.zero, Vector3.zero, Vector3.zero, uvRect, Color.black, _pointCount, null);
		// Starts hidden; Begin shows it when the pool hands it out.
		gameObject.active = false;
		m_pointCount = _pointCount;
	}
	
	/// <summary>
	/// Gets a value indicating whether this <see cref="SkidMark"/> is active.
	/// </summary>
	/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
	public bool IsActive {
		get {
			return gameObject.active;
		}
	}
	
	/// <summary>
	/// Begin the specified _point, _halfWidth and _colour.
	/// </summary>
	/// <param name="_point">_point.</param>
	/// <param name="_halfWidth">_half width.</param>
	/// <param name="_colour">_colour.</param>
	public void Begin(Vector3 _point, Vector3 _halfWidth, Color32 _colour) {
		// Activate
		gameObject.active = true;
		
		// Alpha off
		_colour.a = 0;
		
		// End points
		Vector3 end1 = _point - _halfWidth;
		// The first pair has zero alpha, so the strip fades in from its start.
		Vector3 end2 = _point + _halfWidth;
		
		// Initial fade-in
		m_vertices[0] = end1;
		m_vertices[1] = end2;
		m_colours[0] = _colour;
		m_colours[1] = _colour;
		m_uvs[0].y = 0.0f;
		m_uvs[1].y = 0.0f;
		
		// All subsequent points match the first for fade-in
		Color32 nullColour = new Color32(255, 255, 255, 0);
		// Every later vertex sits on the start point with zero alpha, giving invisible, degenerate
		// triangles until NextPoint places it.
		for (int i = 2; i < m_vertices.Length; i++) {
			m_vertices[i] = _point;
			m_colours[i] = nullColour;
		}
		
		// Inform clients of changes
		MarkDirty(DirtyFlags.Mesh);
		
		// Compute bounds
		Vector3 boundsMin = Vector3.Min(end1, end2);
		Vector3 boundsMax = Vector3.Max(end1, end2);
		// Bounds start at the first pair and only grow in NextPoint.
		m_mesh.Bounds = BoundsUtils.BoundsFromMinMax(boundsMin, boundsMax);
		
		// Remember position for next steps
		m_position = _point;
		
		// Zero v coordinate
		m_vCoord = 0.0f;
		m_currentPointIndex = 0;
	}
	
	/// <summary>
	/// Nexts the point.
	/// </summary>
	/// <returns><c>true</c>, if point was nexted, <c>false</c> otherwise.</returns>
	/// <param name="_point">_point.</param>
	/// <param name="_halfWidth">_half width.</param>
	/// <param name="_segmentSize">_segment size.</param>
	/// <param name="_colour">_colour.</param>
	public bool NextPoint(Vector3 _point, Vector3 _halfWidth, float _segmentSize, Color32 _colour) {
		int lastPointIndex = m_pointCount - 1;
		
		// Once full, further calls change nothing and keep reporting full.
		if (m_currentPointIndex == lastPointIndex) {
			// Ignore
			return true;
		}
		
		Vector3 delta = _point - m_position;
		
		// A point is placed only after moving more than _segmentSize. v advances by _segmentSize,
		// not the true distance.
		if (delta.sqrMagnitude > _segmentSize * _segmentSize) {
			// Increment points and v coordinate
			m_currentPointIndex++;
			m_position = _point;
			m_vCoord += _segmentSize;
			
			// First index
			int i = m_currentPointIndex * 2;
			
			// End points
			Vector3 end1 = _point - _halfWidth;
			Vector3 end2 = _point + _halfWidth;
			
			// Wire
			m_vertices[i] = end1;
			m_vertices[i + 1] = end2;
			// Pulls the next pair onto this point so the following segment stays degenerate. The
			// last pair has no successor and gets zero alpha instead, fading the tail.
			if (m_currentPointIndex < lastPointIndex) {
				m_vertices[i + 2] = _point;
				m_vertices[i + 3] = _point;
			} else {
				// 'Fade-out'
				_colour.a = 0;
			}
			
			m_colours[i] = _colour;
			m_colours[i + 1] = _colour;
			m_uvs[i].y = m_vCoord;
			m_uvs[i + 1].y = m_vCoord;
			
			// Inform clients of changes
			MarkDirty(DirtyFlags.Mesh);
			
			// Expand bounds
			Bounds bounds = m_mesh.Bounds;
			bounds.Encapsulate(end1);
			bounds.Encapsulate(end2);
			m_mesh.Bounds = bounds;
		}
		
		// True once the strip is full, so the caller can End it.
		return m_currentPointIndex == lastPointIndex;
	}
	
	/// <summary>
	/// End the specified _fadeOutTime.
	/// </summary>
	/// <param name="_fadeOutTime">_fade out time.</param>
	public void End(float _fadeOutTime) {
		// For example, a 2 second fade gives one step every 0.1 seconds.
		m_fadeOutStepTime = _fadeOutTime / (float)c_numFadeOutSteps;
		m_fadeOutStep = 0;
		
		FadeOutStep();
	}
	
	/// <summary>
	/// Fades the out step.
	/// </summary>
	private void FadeOutStep() {
		if (m_fadeOutStep < c_numFadeOutSteps) {
			for (int i = 0; i < m_colours.Length; i++) {
				// Clamps at zero so the byte never wraps.
				m_colours[i].a = (byte)(m_colours[i].a > c_fadeOutStepAmount ? m_colours[i].a - c_fadeOutStepAmount : 0);
			}
			
			MarkDirty(DirtyFlags.Colours);
			
			m_fadeOutStep++;
			// Called by name, so renaming the method breaks the schedule.
			Invoke("FadeOutStep", m_fadeOutStepTime);
		} else {
			// Hiding it and sending the message returns it to the parent's free pool.
			gameObject.active = false;
			
			if (transform.parent != null) {
				transform.parent.SendMessage("SkidMark_FadedOut", this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
