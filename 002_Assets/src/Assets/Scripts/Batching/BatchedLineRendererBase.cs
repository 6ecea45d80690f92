/*
 * Packs many strip-shaped lines into one shared mesh so they draw as a single batch. Each line
 * owns a contiguous run of the shared vertex and index arrays, recorded in its offsets.
 * InitialiseLine appends a run, and DestroyLine compacts the arrays and rewrites the offsets and
 * indices of every remaining line. Subclasses edit vertices and colours in place and set
 * m_verticesDirty, while adding or removing a line sets m_rebuildMesh. LateUpdate then sends
 * whichever change is pending to the mesh once per frame.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public class BatchedLineRendererBase : MonoBehaviour
{
	/// <summary>
	/// Subclasses derive from this to get a slot in the shared arrays; only the renderer writes the
	/// three fields.
	/// </summary>
	public class LineBase
	{
		/// <summary>
		/// First vertex of this line in the shared arrays, or -1 once the line is destroyed.
		/// </summary>
		internal int m_vertexOffset;
		/// <summary>
		/// First triangle index of this line, or -1 once destroyed.
		/// </summary>
		internal int m_indexOffset;
		/// <summary>
		/// Each point is two vertices, and each gap between two points is two triangles.
		/// </summary>
		internal int m_pointCount;

		/// <summary>
		/// The renderer calls this when the line is removed or the renderer is destroyed, before
		/// the offsets are invalidated.
		/// </summary>
		public virtual void OnDestroy()
		{
		}
	}
	
	protected MeshFilter		m_meshFilter;
	protected MeshRenderer		m_meshRenderer;
	protected Mesh				m_mesh;
	protected List<LineBase>	m_activeLines;
	
	protected Vector3[]			m_vertices;
	protected Vector2[]			m_uvs;
	protected Color[]			m_colours;
	protected int[]				m_triangles;
	
	protected bool				m_rebuildMesh;
	protected bool				m_verticesDirty;

	public Material				m_material;

	private void Awake()
	{
		m_meshFilter = gameObject.AddComponent<MeshFilter>();
		m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
		m_meshRenderer.castShadows = false;
		m_meshRenderer.receiveShadows = false;

		// Reading .mesh creates a mesh for the newly added filter, which this component then fills
		// and rewrites.
		m_mesh = m_meshFilter.mesh;
		
		m_activeLines = new List<LineBase>();
	}
	
	private void Start()
	{
		// The material is applied in Start rather than Awake, so a value assigned to m_material
		// after the component is added still takes effect.
		m_meshRenderer.sharedMaterial = m_material;
	}
	
	private void LateUpdate()
	{
		// A rebuild replaces every stream because the vertex and index counts changed. It also
		// carries any pending vertex edits, which is why both flags are cleared.
		if(m_rebuildMesh)
		{
			// Clearing first drops the old triangles, so they are never checked against a shorter
			// vertex array.
			m_mesh.Clear();
			
			// After the last line is destroyed the arrays are null and the mesh stays empty.
			if(m_vertices != null && m_triangles != null)
			{
				m_mesh.vertices = m_vertices;
				m_mesh.uv = m_uvs;
				m_mesh.colors = m_colours;
				m_mesh.triangles = m_triangles;
			}
			
			m_rebuildMesh = false;
			m_verticesDirty = false;
		}
		
		// In-place edits keep the counts the same, so only positions and colours are re-sent and
		// the bounds recomputed to follow the moved vertices.
		if(m_verticesDirty)
		{
			m_mesh.vertices = m_vertices;
			m_mesh.colors = m_colours;
			m_mesh.RecalculateBounds();
			m_verticesDirty = false;
		}
	}
	
	private void OnDestroy()
	{
		// Mark the lines as invalid for any external owners so that they don't try to destroy them.
		int lineCount = m_activeLines.Count;
		for(int i=0; i<lineCount; ++i)
		{
			LineBase line = m_activeLines[i];
			line.OnDestroy();

			line.m_vertexOffset = -1;
			line.m_indexOffset = -1;
			line.m_pointCount = 0;
		}

		m_activeLines.Clear();
		m_activeLines = null;

		m_vertices = null;
		m_uvs = null;
		m_colours = null;
		m_triangles = null;

		m_meshFilter = null;
		m_meshRenderer = null;
		m_mesh.Clear();
		m_mesh = null;

		m_material = null;
	}
	
	/// <summary>
	/// Appends a line of _pointCount points running from _initialEnd (point 0) to _initialStart
	/// (the last point), each point a pair of vertices at -_halfWidth and +_halfWidth. The arrays
	/// are reallocated one line larger and the old contents copied in, so the line's offsets equal
	/// the old array lengths. A non-null o_points receives the point positions and must hold at
	/// least _pointCount entries.
	/// </summary>
	protected void InitialiseLine(LineBase _line, Vector3 _initialStart, Vector3 _initialEnd, Vector3 _halfWidth, Rect _uvRect, Color _initialColour, int _pointCount, Vector3[] o_points)
	{
		int oldVertexCount = m_vertices == null ? 0 : m_vertices.Length;
		int oldTriangleIndexCount = m_triangles == null ? 0 : m_triangles.Length;

		_line.m_vertexOffset = oldVertexCount;
		_line.m_indexOffset = oldTriangleIndexCount;
		_line.m_pointCount = _pointCount;
		m_activeLines.Add(_line);
		
		int numNewVertices = VertexCount(_pointCount);
		int numNewTriangles = IndexCount(_pointCount);
		
		int newVertexCount = oldVertexCount + numNewVertices;
		int newTriangleIndexCount = oldTriangleIndexCount + numNewTriangles;
		
		Vector3[] newVertices = new Vector3[newVertexCount];
		Vector2[] newUVs = new Vector2[newVertexCount];
		Color[] newColours = new Color[newVertexCount];
		int[] newTriangles = new int[newTriangleIndexCount];
		
		if(m_vertices != null)
		{
			m_vertices.CopyTo(newVertices, 0);
		}
		
		if(m_uvs != null)
		{
			m_uvs.CopyTo(newUVs, 0);
		}

		if(m_colours != null)
		{
			m_colours.CopyTo(newColours, 0);
		}
		
		if(m_triangles != null)
		{
			m_triangles.CopyTo(newTriangles, 0);
		}
	
		int vertexIndex = _line.m_vertexOffset;
		
		for(int i=0; i<_pointCount; ++i)
		{
			// ratio falls from 1 to 0 along the line. With 3 points it is 1, 0.5 and 0, so point 0
			// sits at _initialEnd and the UV v runs from the top of _uvRect down to its bottom.
			float ratio = 1.0f - (float)i / (float)(_pointCount-1);
			Vector3 pos = Vector3.Lerp(_initialStart, _initialEnd, ratio);
			
			if(o_points != null)
			{
				o_points[i] = pos;
			}
			
			// Center
			newVertices[vertexIndex] = pos - _halfWidth;
			newUVs[vertexIndex] = new Vector2(_uvRect.x, _uvRect.y + _uvRect.height * ratio);
			newColours[vertexIndex] = _initialColour;
			vertexIndex++;
			
			// Outside
			newVertices[vertexIndex] = pos + _halfWidth;
			newUVs[vertexIndex] = new Vector2(_uvRect.x + _uvRect.width, _uvRect.y + _uvRect.height * ratio);
			newColours[vertexIndex] = _initialColour;
			vertexIndex++;	
		}
	
		int currVertex = _line.m_vertexOffset;
		int currIndex = _line.m_indexOffset;

		// Each segment joins point i to point i+1 with triangles (v, v+1, v+2) and (v+2, v+1,
		// v+3), where v is the first vertex of point i. Three points give 6 vertices and 12
		// indices.
		for(int i=0; i<_pointCount-1; ++i)
		{
			newTriangles[currIndex+0] = currVertex+0;
			newTriangles[currIndex+1] = currVertex+1;
			newTriangles[currIndex+2] = currVertex+2;
			newTriangles[currIndex+3] = currVertex+2;
			newTriangles[currIndex+4] = currVertex+1;
			newTriangles[currIndex+5] = currVertex+3;
			
			currVertex += 2;
			currIndex += 6;
		}
		
		m_vertices = newVertices;
		m_uvs = newUVs;
		m_colours = newColours;
		m_triangles = newTriangles;
		// Only the arrays change here; the mesh itself is updated in the next LateUpdate.
		m_rebuildMesh = true;
	}

	/// <summary>
	/// Removes a line and rebuilds the arrays without it, keeping the other lines in list order.
	/// The line must still belong to this renderer: otherwise IndexOf returns -1 and RemoveAt
	/// throws.
	/// </summary>
	protected void DestroyLine(LineBase _line)
	{
		// The remaining sizes are taken before m_pointCount is reset below.
		int remainingVertCount = m_vertices.Length - VertexCount(_line.m_pointCount);
		int remainingIndexCount = m_triangles.Length - IndexCount(_line.m_pointCount);
		
		int lineIndex = m_activeLines.IndexOf(_line);

		_line.OnDestroy();

		_line.m_vertexOffset = -1;
		_line.m_indexOffset = -1;
		_line.m_pointCount = 0;
		
		m_activeLines.RemoveAt(lineIndex);

		if(m_activeLines.Count <= 0)
		{
			// No more lines left, clear out the arrays
			m_vertices = null;
			m_uvs = null;
			m_colours = null;
			m_triangles = null;
			m_rebuildMesh = true;
			return;
		}

		Vector3[] newVertices = new Vector3[remainingVertCount];
		Vector2[] newUVs = new Vector2[remainingVertCount];
		Color[] newColours = new Color[remainingVertCount];
		int[] newTriangles = new int[remainingIndexCount];

		int currVertex = 0;
		int currIndex = 0;
		int lineCount = m_activeLines.Count;

		for(int lineIdx=0; lineIdx<lineCount; ++lineIdx)
		{
			LineBase line = m_activeLines[lineIdx];
			
			int srcVertexOffset = line.m_vertexOffset;
			int srcIndexOffset = line.m_indexOffset;
			// vertexShift is how far this line's vertices move down. For example, line A has 3
			// points at vertices 0-5 and line B has 2 points at vertices 6-9. Destroying A moves B
			// to 0-3 with a shift of 6, so B's index 6 becomes 0.
			int vertexShift = srcVertexOffset - currVertex;
			
			line.m_vertexOffset = currVertex;
			line.m_indexOffset = currIndex;
			
			int numVertices = VertexCount(line.m_pointCount);
			int numIndices = IndexCount(line.m_pointCount);

			for(int i=0; i<numVertices; ++i)
			{
				newVertices[currVertex] = m_vertices[srcVertexOffset];
				newUVs[currVertex] = m_uvs[srcVertexOffset];
				newColours[currVertex] = m_colours[srcVertexOffset];

				currVertex++;
				srcVertexOffset++;
			}
			
			// Indices need to be offset by the number of removed vertices
			for(int i=0; i<numIndices; ++i)
			{
				newTriangles[currIndex] = m_triangles[srcIndexOffset] - vertexShift;
				currIndex++;
				srcIndexOffset++;
			}
		}
		
		m_vertices = newVertices;
		m_uvs = newUVs;
		m_colours = newColours;
		m_triangles = newTriangles;
		m_rebuildMesh = true;
	}
	
	/// <summary>
	/// Two vertices per point.
	/// </summary>
	private static int VertexCount(int _pointCount)
	{
		return _pointCount * 2;
	}
	
	/// <summary>
	/// Six indices per segment, and one segment fewer than points, so a single point gives zero.
	/// </summary>
	private static int IndexCount(int _pointCount)
	{
		return (_pointCount - 1) * 6;
	}
}
