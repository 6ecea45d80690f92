/*
 * Owns a DynamicMesh strip of vertex pairs and defers all mesh updates through a set of dirty
 * flags. Initialise allocates the arrays, fills positions, UVs and colours, and builds the
 * triangle list. After that, callers write the arrays directly and raise flags. LateUpdate
 * recalculates bounds, or disables the component when nothing is dirty. OnWillRenderObject
 * rebuilds UVs from the stored rect and slide, then uploads whichever arrays are flagged. The UV
 * setters raise flags without changing enabled.
 */
using UnityEngine;

[AddComponentMenu("")]
public class LineMeshBase : MonoBehaviour
{
	// Dirty Flags
	protected enum DirtyFlags
	{
		/// <summary>
		/// Each flag is a separate bit so they can be combined.
		/// </summary>
		Bounds 		= (1 << 0),
		Vertices 	= (1 << 1),
		Colours 	= (1 << 2),
		UVs 		= (1 << 3),
		UVRect 		= (1 << 4),
		UVSlide 	= (1 << 5),

		/// <summary>
		/// Mesh covers the arrays UpdateMesh uploads (value 14); Points is Vertices plus Bounds
		/// (value 3).
		/// </summary>
		Mesh = (Vertices | Colours | UVs),
		Points = (Vertices | Bounds),
		StaticUVs = UVs
	}

	// Components
	protected GameObject		m_gameObject;
	protected MeshFilter		m_meshFilter;
	protected MeshRenderer		m_meshRenderer;
	protected DynamicMesh		m_mesh;

	// Class Data
	protected Rect	m_uvRect;
	protected float m_uvSlide;
	/// <summary>
	/// Selects which UV layout rebuilds use; Initialise sets it true and SetUVRectHorizontal sets
	/// it false.
	/// </summary>
	protected bool	m_verticalUVRect;

	/// <summary>
	/// Passed to Bounds.Expand, which grows the box's size by this amount on each axis.
	/// </summary>
	private float	m_boundsPadding = 1f;
	private DirtyFlags m_dirtyFlags = 0;

	// Arrays
	protected Vector3[] 	m_vertices;
	protected Vector2[] 	m_uvs; 		// pointer to mesh UVs
	protected Color32[]		m_colours;	// pointer to mesh colors

	// ------------

	void Awake()
	{
		m_gameObject = gameObject;
		m_meshFilter = m_gameObject.AddComponent<MeshFilter>();
		m_meshRenderer = m_gameObject.AddComponent<MeshRenderer>();

		m_meshRenderer.castShadows = false;
		m_meshRenderer.receiveShadows = false;
	}

	void LateUpdate()
	{
		// With nothing dirty the component turns itself off so LateUpdate stops running until
		// MarkDirty enables it again.
		if (m_dirtyFlags == 0)
		{
			enabled = false;
		}
		else if ((m_dirtyFlags & DirtyFlags.Bounds) > 0)
		{
			// Only bounds are handled here; uploading the mesh waits for OnWillRenderObject.
			RecalculateBounds();
		}
	}

	void OnWillRenderObject()
	{
		// A rect rebuild already applies the current slide, so it takes precedence over a pending
		// slide and clears both flags.
		if ((m_dirtyFlags & DirtyFlags.UVRect) > 0)
		{
			if (m_verticalUVRect)
			{
				UpdateUVRectVertical();
			}
			else
			{
				UpdateUVRectHorizontal();
			}

			m_dirtyFlags &= ~(DirtyFlags.UVRect | DirtyFlags.UVSlide);
			m_dirtyFlags |= DirtyFlags.UVs;
		}
		else if ((m_dirtyFlags & DirtyFlags.UVSlide) > 0)
		{
			if (m_verticalUVRect)
			{
				UpdateUVSlideVertical();
			}
			else
			{
				UpdateUVSlideHorizontal();
			}

			m_dirtyFlags &= ~DirtyFlags.UVSlide;
			m_dirtyFlags |= DirtyFlags.UVs;
		}

		// Runs if any one of Vertices, Colours or UVs is set.
		if ((m_dirtyFlags & DirtyFlags.Mesh) > 0)
		{
			UpdateMesh();
		}
	}

	private void RecalculateBounds()
	{
		// Only the first and last vertex pairs are measured, so the box spans the two ends of the
		// strip and the padding covers the rest.
		var vert1 = m_vertices[0];
		var vert2 = m_vertices[1];
		var count = m_vertices.Length;
		var vert3 = m_vertices[count - 2];
		var vert4 = m_vertices[count - 1];

		var min = Vector3Utils.Min(vert1, vert2, vert3, vert4);
		var max = Vector3Utils.Max(vert1, vert2, vert3, vert4);

		Bounds bounds;
		BoundsUtils.BoundsFromMinMax(min, max, out bounds);
		bounds.Expand(m_boundsPadding);

		m_mesh.Bounds = bounds;

		m_dirtyFlags &= ~DirtyFlags.Bounds;
	}

	private void UpdateMesh()
	{
		// Copy sub-arrays
		if ((m_dirtyFlags & DirtyFlags.Vertices) > 0)
		{
			m_mesh.SetDirtyVertices();
		}

		if ((m_dirtyFlags & DirtyFlags.Colours) > 0)
		{
			m_mesh.SetDirtyColours();
		}

		if ((m_dirtyFlags & DirtyFlags.UVs) > 0)
		{
			m_mesh.SetDirtyUVs();
		}

		m_meshFilter.sharedMesh = m_mesh;

		// Clears only the array bits; Bounds is left for LateUpdate.
		m_dirtyFlags &= ~DirtyFlags.Mesh;
	}

	void OnDestroy()
	{
		m_vertices 	= null;
		m_uvs 		= null;
		m_colours 	= null;

		m_meshFilter = null;
		m_meshRenderer = null;
		m_mesh = null;
	}

	public void Destroy()
	{
		// Destroys the whole GameObject, not only this component; OnDestroy then drops the cached
		// references.
		Object.Destroy(gameObject);
	}

	private void UpdateUVRectVertical()
	{
		// Calc
		float xMin = m_uvRect.x;
		float yMin = m_uvRect.y;
		float	xMax = xMin + m_uvRect.width;
		float yMax = yMin + m_uvRect.height;

		// Initial two verts
		m_uvs[0].x = xMin;
		m_uvs[0].y = yMax;

		m_uvs[1].x = xMax;
		m_uvs[1].y = yMax;

		// Following verts
		int numVertices = m_uvs.Length;
		int numPoints = numVertices >> 1;

		// Spaces points evenly down the rect; with height 1 and 5 points each step is 0.25.
		float pointHeight = m_uvRect.height / (numPoints - 1);

		// The slide shifts every point after the first. With slide 0.5 and a step of 0.25, point 1
		// starts at yMax minus 0.375, and later points are clamped at yMin.
		float currentY = (yMax - (m_uvSlide * pointHeight)) - (1.0f * pointHeight);

		// The != test relies on the vertex count being even, which VertexCount guarantees.
		for (int v = 2; v != numVertices; v += 2) // start from the second point and step by 2
		{
			// Crop at the bottom?
			if (currentY < yMin) currentY = yMin;

			m_uvs[v].x = xMin;
			m_uvs[v].y = currentY;

			m_uvs[v + 1].x = xMax;
			m_uvs[v + 1].y = currentY;

			currentY -= pointHeight;
		}
	}

	private void UpdateUVRectHorizontal()
	{
		// Calc
		float xMin = m_uvRect.x;
		float yMin = m_uvRect.y;
		float	xMax = xMin + m_uvRect.width;
		float yMax = yMin + m_uvRect.height;

		// Initial two verts
		m_uvs[0].x = xMin;
		m_uvs[0].y = yMin;

		m_uvs[1].x = xMin;
		m_uvs[1].y = yMax;

		int numVertices = m_uvs.Length;
		int numPoints = numVertices >> 1;

		// Following verts
		float pointWidth = m_uvRect.width / (numPoints - 1);

		// With width 1, 5 points and slide 1, the step is 0.25, so point 1 starts at xMin plus
		// 0.5; values past xMax are clamped.
		float currentX = xMin + (m_uvSlide * pointWidth) + (1.0f * pointWidth);

		for (int v = 2; v != numVertices; v+=2) // start from the second point and step by 2
		{
			// Crop at the right?
			if (currentX > xMax) currentX = xMax;

			m_uvs[v].x = currentX;
			m_uvs[v].y = yMin;

			m_uvs[v + 1].x = currentX;
			m_uvs[v + 1].y = yMax;

			currentX += pointWidth;
		}
	}

	private void UpdateUVSlideVertical()
	{
		// Rewrites only V and keeps the U values from the last rect rebuild.
		float yMin = m_uvRect.y;
		float yMax = yMin + m_uvRect.height;

		int numVertices = m_uvs.Length;
		int numPoints = numVertices >> 1;

		// Initial two verts
		m_uvs[0].y = yMax;
		m_uvs[1].y = yMax;

		float pointHeight = m_uvRect.height / (numPoints - 1);
		float currentY = (yMax - (m_uvSlide * pointHeight)) - (1.0f * pointHeight);

		for (int v = 2; v != numVertices; v += 2)
		{
			// Crop at the bottom?
			if (currentY < yMin) currentY = yMin;

			m_uvs[v].y = currentY;

			m_uvs[v + 1].y = currentY;

			currentY -= pointHeight;
		}
	}

	private void UpdateUVSlideHorizontal()
	{
		// Rewrites only U and keeps the V values from the last rect rebuild.
		float xMin = m_uvRect.x;
		float xMax = xMin + m_uvRect.width;

		// Initial two verts
		m_uvs[0].x = xMin;
		m_uvs[1].x = xMin;

		int numVertices = m_uvs.Length;
		int numPoints = numVertices >> 1;

		// Following verts
		float pointWidth = m_uvRect.width / (numPoints - 1);
		float currentX = xMin + (m_uvSlide * pointWidth) + (1.0f * pointWidth);

		for (int v = 2; v != numVertices; v+=2) // start from second point, step by 2
		{
			// Crop at the right?
			if (currentX > xMax) currentX = xMax;

			m_uvs[v].x = currentX;

			m_uvs[v + 1].x = currentX;

			currentX += pointWidth;
		}
	}

	public void SetUVRectVertical(Rect _uvRect)
	{
		// The flag is applied at the next OnWillRenderObject; the component's enabled state is not
		// touched.
		m_uvRect = _uvRect;

		m_verticalUVRect = true;

		m_dirtyFlags |= DirtyFlags.UVRect;
	}

	public void SetUVRectHorizontal(Rect _uvRect)
	{
		m_uvRect = _uvRect;

		m_verticalUVRect = false;

		m_dirtyFlags |= DirtyFlags.UVRect;
	}

	public void SetUVSlide(float _uvSlide)
	{
		m_uvSlide = _uvSlide;

		m_dirtyFlags |= DirtyFlags.UVSlide;
	}

	/// <summary>
	/// Needs m_meshFilter from Awake. If o_points is given, it must hold at least _pointCount
	/// entries and receives each point's position.
	/// </summary>
	protected void Initialise(Vector3 _initialStart, Vector3 _initialEnd, Vector3 _halfWidth, Rect _uvRect, Color32 _initialColour, int _pointCount, Vector3[] o_points)
	{
		int numVerts = VertexCount(_pointCount);
		// For n points, 2n vertices and (n - 1) * 6 indices; the index count divided by 3 is
		// passed as the triangle count.
		int numIndices = IndexCount(_pointCount);
		// Create vertex arrays
		m_mesh = new DynamicMesh(numVerts, numIndices / 3, DynamicMesh.Attributes.Vertices | DynamicMesh.Attributes.UV | DynamicMesh.Attributes.Colours);
		m_vertices = m_mesh.Vertices;
		m_uvs = m_mesh.UVs;
		m_colours = m_mesh.Colours;

		float xMin = _uvRect.x;
		float yMin = _uvRect.y;
		float	width = _uvRect.width;
		float height = _uvRect.height;
		float xMax = xMin + width;

		// V runs from yMax at the first point to yMin at the last, with U at xMin and xMax, the
		// same layout a vertical rebuild produces with zero slide.
		int vert = 0;

		for (int pointIndex = 0; pointIndex < _pointCount; pointIndex++)
		{
			float t = (float)pointIndex / (float)(_pointCount - 1);
			float invT = 1.0f - t;
			invT = Mathf.Clamp01(invT);

			Vector3 point = Vector3.Lerp(_initialStart, _initialEnd, t);
            
            if(o_points != null )
            {
                o_points[pointIndex] = point;
            }

			// Positions
			m_vertices[vert] = point - _halfWidth;
			// UVs
			m_uvs[vert] = new Vector2(xMin, yMin + (height * invT));
			// Colours
			m_colours[vert] = _initialColour;
			++vert;

			// Positions
			m_vertices[vert] = point + _halfWidth;
			// UVs
			m_uvs[vert] = new Vector2(xMax, yMin + (height * invT));
			// Colours
			m_colours[vert] = _initialColour;
			++vert;
		}

		// Triangles
		int[] triangles = m_mesh.LockTriangles();

		int vertInd = 0;
		int triInd = 0;

		// Each segment adds two triangles, (v, v+1, v+2) and (v+2, v+1, v+3); segment 0 uses 0, 1,
		// 2 and 2, 1, 3.
		for (int pointIndex = 0; pointIndex < _pointCount - 1; pointIndex++)
		{
			triangles[triInd + 0] = vertInd + 0;
			triangles[triInd + 1] = vertInd + 1;
			triangles[triInd + 2] = vertInd + 2;

			triangles[triInd + 3] = vertInd + 2;
			triangles[triInd + 4] = vertInd + 1;
			triangles[triInd + 5] = vertInd + 3;

			vertInd += 2;
			triInd += 6;
		}

		m_mesh.UnlockTriangles();

		// Cache
		m_uvRect = _uvRect;
		m_uvSlide = 0;
		// Matches the vertical UV layout the loop above wrote.
		m_verticalUVRect = true;

		m_meshFilter.sharedMesh = m_mesh;
	}

	// -----------

	private static int VertexCount(int _pointCount)
	{
		// Two vertices per point.
		return _pointCount << 1;
	}

	private static int IndexCount(int _pointCount)
	{
		// Six indices, two triangles, for each of the n - 1 segments between points.
		return (_pointCount - 1) * 6;
	}

	// ------------

	public float BoundsPadding
	{
		get { return m_boundsPadding; }
		set { m_boundsPadding = value; MarkDirty(DirtyFlags.Bounds); }
	}

	protected void MarkDirty(DirtyFlags _flags)
	{
		m_dirtyFlags |= _flags;
		// Re-enables the component so LateUpdate runs again after it disabled itself.
		enabled = true;
	}
}
