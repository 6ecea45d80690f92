/*
 * Builds and edits a strip mesh on top of LineMeshBase, with two vertices for each point along the
 * line. Create makes a new GameObject and adds this component, whose base Awake adds the
 * MeshFilter and MeshRenderer. It then calls Initialise to allocate and fill the mesh arrays, and
 * records the point count. Every setter writes straight into the base's vertex and colour arrays
 * and then calls MarkDirty. MarkDirty re-enables the component so the base can recalculate bounds
 * and upload the changed arrays before rendering.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Line Mesh")]
public class LineMesh : LineMeshBase
{
	public static LineMesh Create(Vector3 _initialPoint, Rect _uvRect, Color _initialColour, int _particleCount)
	{
		// Uses the same start and end and a zero half width, so every vertex sits on _initialPoint
		// until points are set.
		return Create(_initialPoint, _initialPoint, Vector3.zero, _uvRect, _initialColour, _particleCount);
	}

	public static LineMesh Create(Vector3 _initialStart, Vector3 _initialEnd, Vector3 _halfWidth, Rect _uvRect, Color _initialColour, int _numPoints)
	{
		GameObject newObject = new GameObject("LineMesh");
		LineMesh lineMesh = newObject.AddComponent<LineMesh>();
		lineMesh.Initialise(_initialStart, _initialEnd, _halfWidth, _uvRect, _initialColour, _numPoints, null);
		// SetAllVertices and both SetLine overloads loop over m_numPoints, so it must be set
		// before any of them is called.
		lineMesh.m_numPoints = _numPoints;

		return lineMesh;
	}

	// Properties

	public int PointCount
	{
		get { return m_numPoints; }
	}

	private int m_numPoints = 0;

	public Vector3[] AccessVertices()
	{
		// The live array is returned, so the flags are raised now because any later write lands
		// directly in the mesh data.
		MarkDirty(DirtyFlags.Vertices | DirtyFlags.Bounds); // We can't safely assume the user didn't move the vertices
		return m_vertices;
	}

	public Color32[] AccessColours()
	{
		MarkDirty(DirtyFlags.Colours);
		return m_colours;
	}

	public void SetPoint(int _pointIndex, Vector3 _point, Color32 _colour)
	{
		// Point i owns vertices 2i and 2i+1; for example, point 3 writes vertices 6 and 7.
		int vertexIndex = _pointIndex * 2;
		// Both vertices of the pair get the same position, so this point has zero width.
		m_vertices[vertexIndex] = _point;
		m_vertices[vertexIndex + 1] = _point;

		m_colours[vertexIndex] = _colour;
		m_colours[vertexIndex + 1] = _colour;

		MarkDirty(DirtyFlags.Vertices | DirtyFlags.Colours | DirtyFlags.Bounds);
	}

	public void SetPoint(int _pointIndex, Vector3 _point, Vector3 _halfWidth, Color32 _colour)
	{
		int vertexIndex = _pointIndex * 2;
		// The minus side goes to the even vertex and the plus side to the odd one, the same order
		// Initialise uses.
		m_vertices[vertexIndex] = _point - _halfWidth;
		m_vertices[vertexIndex + 1] = _point + _halfWidth;

		m_colours[vertexIndex] = _colour;
		m_colours[vertexIndex + 1] = _colour;

		MarkDirty(DirtyFlags.Vertices | DirtyFlags.Colours | DirtyFlags.Bounds);
	}

	public void SetAllVertices(Vector3 _point, Color32 _colour)
	{
		int vertex = 0;
		for (int pointIndex = 0; pointIndex < m_numPoints; pointIndex++)
		{
			m_vertices[vertex] = _point;
			m_colours[vertex] = _colour;
			++vertex;

			m_vertices[vertex] = _point;
			m_colours[vertex] = _colour;
			++vertex;
		}

		MarkDirty(DirtyFlags.Vertices | DirtyFlags.Colours | DirtyFlags.Bounds);
	}

	public void SetLine(Vector3 _start, Vector3 _end, float _halfWidth, Color32 _colour)
	{
		Vector3 delta = _end - _start;

		// The offset is perpendicular to the line in the horizontal plane. If delta is zero or
		// points straight up, the cross product is zero and the strip has no width.
		Vector3 pushOut = (Vector3.Cross(Vector3.up, delta).normalized) * _halfWidth;

		int vertex = 0;
		for (int pointIndex = 0; pointIndex < m_numPoints; pointIndex++)
		{
			// Spreads the points evenly from start to end; with 5 points, t is 0, 0.25, 0.5, 0.75
			// and 1.
			float t = (float)pointIndex / (float)(m_numPoints - 1);
			Vector3 point = Vector3.Lerp(_start, _end, t);

			m_vertices[vertex] = point - pushOut;
			m_colours[vertex] = _colour;
			++vertex;

			m_vertices[vertex] = point + pushOut;
			m_colours[vertex] = _colour;
			++vertex;
		}

		MarkDirty(DirtyFlags.Vertices | DirtyFlags.Colours | DirtyFlags.Bounds);
	}

	public void SetLine(Vector3 _start, Vector3 _end, float _halfWidth, Color _startColour, Color _endColour)
	{
		Vector3 delta = _end - _start;

		Vector3 pushOut = (Vector3.Cross(Vector3.up, delta).normalized) * _halfWidth;

		int vertex = 0;
		for (int pointIndex = 0; pointIndex < m_numPoints; pointIndex++)
		{
			float t = (float)pointIndex / (float)(m_numPoints - 1);
			Vector3 point = Vector3.Lerp(_start, _end, t);
			// Blends in float Color and then converts to Color32 for storage.
			Color32 colour = Color.Lerp(_startColour, _endColour, t);

			m_vertices[vertex] = point - pushOut;
			m_colours[vertex] = colour;
			++vertex;

			m_vertices[vertex] = point + pushOut;
			m_colours[vertex] = colour;
			++vertex;
		}

		MarkDirty(DirtyFlags.Vertices | DirtyFlags.Colours | DirtyFlags.Bounds);
	}
}
