/*
 * Holds a fixed number of quads in one mesh whose index buffer is built once in Initialise.
 * Callers place, texture and colour each quad by index through the Set methods, which only write
 * the arrays and mark that stream dirty. LateUpdate then uploads each dirty stream at most once
 * per frame. Instances are built through Create, which sizes the arrays right after AddComponent
 * has run Awake and made the mesh.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Billboard Mesh")]
public class BillboardMesh : MonoBehaviour
{
	private MeshFilter		m_meshFilter;
	private MeshRenderer	m_meshRenderer;
	private Mesh			m_mesh;
	
	private Vector3[]		m_vertices;
	private Vector2[]		m_uvs;
	private Color[]			m_colours;
	private int[]			m_triangles;
	
	private int m_billboardCount;
	private bool m_verticesDirty;
	private bool m_uvsDirty;
	private bool m_coloursDirty;
	
	public static BillboardMesh Create(int _billboardCount)
	{
	    GameObject go = new GameObject("BillboardMesh");
		
		BillboardMesh renderer = go.AddComponent<BillboardMesh>();
		renderer.Initialise(_billboardCount);
		
		return renderer;
	}
	
	private void Awake()
	{
		m_meshFilter = gameObject.AddComponent<MeshFilter>();
		m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
		m_meshRenderer.castShadows = false;
		m_meshRenderer.receiveShadows = false;

		m_mesh = m_meshFilter.mesh;
	}
	
	private void LateUpdate()
	{
		if(m_verticesDirty)
		{
			m_mesh.vertices = m_vertices;
			m_mesh.RecalculateBounds();
			m_verticesDirty = false;
		}

		if(m_uvsDirty)
		{
			m_mesh.uv = m_uvs;
			m_uvsDirty = false;
		}

		if(m_coloursDirty)
		{
			m_mesh.colors = m_colours;
			m_coloursDirty = false;
		}
	}
	
	private void OnDestroy()
	{
		m_vertices = null;
		m_uvs = null;
		m_colours = null;
		m_triangles = null;

		m_meshFilter = null;
		m_meshRenderer = null;
		m_mesh.Clear();
		m_mesh = null;
	}
	
	/// <summary>
	/// The corners are position ± up ± right, so _up and _right are half extents. Position (0,0,0)
	/// with up (0,1,0) and right (1,0,0) gives a 2×2 quad from (-1,-1) to (1,1). The vertex order
	/// is top-left, top-right, bottom-left, bottom-right. The index must be below the count passed
	/// to Create, or the array write throws.
	/// </summary>
	public void SetBillboard(int _billboardIndex, Vector3 _position, Vector3 _up, Vector3 _right)
	{
		int baseVertexIndex = BaseVertexIndex(_billboardIndex);

		m_vertices[baseVertexIndex + 0] = _position + _up - _right;
		m_vertices[baseVertexIndex + 1] = _position + _up + _right;
		m_vertices[baseVertexIndex + 2] = _position - _up - _right;
		m_vertices[baseVertexIndex + 3] = _position - _up + _right;
		
		m_verticesDirty = true;
	}

	public void SetBillboardUVs(int _billboardIndex, Rect _uvRect)
	{
		int baseVertexIndex = BaseVertexIndex(_billboardIndex);

		// The UVs follow the same corner order, so the rectangle's top edge (yMax) maps to the top
		// vertices.
		m_uvs[baseVertexIndex + 0] = new Vector2(_uvRect.xMin, _uvRect.yMax);
		m_uvs[baseVertexIndex + 1] = new Vector2(_uvRect.xMax, _uvRect.yMax);
		m_uvs[baseVertexIndex + 2] = new Vector2(_uvRect.xMin, _uvRect.yMin);
		m_uvs[baseVertexIndex + 3] = new Vector2(_uvRect.xMax, _uvRect.yMin);
		
		m_uvsDirty = true;
	}
	
	public void SetBillboardColour(int _billboardIndex, Color _colour)
	{
		int baseVertexIndex = BaseVertexIndex(_billboardIndex);

		m_colours[baseVertexIndex + 0] = _colour;
		m_colours[baseVertexIndex + 1] = _colour;
		m_colours[baseVertexIndex + 2] = _colour;
		m_colours[baseVertexIndex + 3] = _colour;
		
		m_coloursDirty = true;
	}
	
	/// <summary>
	/// Top vertices 0 and 1 take the first colour and bottom vertices 2 and 3 the second, which
	/// gives a vertical gradient across the quad.
	/// </summary>
	public void SetBillboardColour(int _billboardIndex, Color _colourAtTop, Color _colourAtBottom)
	{
		int baseVertexIndex = BaseVertexIndex(_billboardIndex);

		m_colours[baseVertexIndex + 0] = _colourAtTop;
		m_colours[baseVertexIndex + 1] = _colourAtTop;
		m_colours[baseVertexIndex + 2] = _colourAtBottom;
		m_colours[baseVertexIndex + 3] = _colourAtBottom;
		
		m_coloursDirty = true;
	}
	
	public void Destroy()
	{
		GameObject.Destroy(gameObject);
	}
	
	/// <summary>
	/// All streams start zeroed, so each quad is degenerate until its Set calls run. This full
	/// upload is the only time the triangles are sent.
	/// </summary>
	private void Initialise(int _billboardCount)
	{		
		int vertCount = VertexCount(_billboardCount);
        m_vertices = new Vector3[vertCount];
        m_uvs = new Vector2[vertCount];
        m_colours = new Color[vertCount];

        int triangleIndexCount = IndexCount(_billboardCount);        
		m_triangles = new int[triangleIndexCount];
        
		int idx = 0;
		int tri = 0;
        for(int i=0; i<_billboardCount; ++i)
        {
			// Two triangles per quad, (0,2,1) and (1,2,3), share the diagonal between the
			// top-right and bottom-left corners.
			m_triangles[tri+0] = idx;
			m_triangles[tri+1] = idx+2;
			m_triangles[tri+2] = idx+1;
			m_triangles[tri+3] = idx+1;
			m_triangles[tri+4] = idx+2;
			m_triangles[tri+5] = idx+3;
			
			idx += 4;
			tri += 6;
        }

        m_mesh.vertices = m_vertices;
        m_mesh.uv = m_uvs;
        m_mesh.colors = m_colours;
        m_mesh.triangles = m_triangles;
	}
	
	/// <summary>
	/// Four vertices per billboard, so billboard 3 starts at vertex 12.
	/// </summary>
	private static int BaseVertexIndex(int _billboardIndex)
	{
		return _billboardIndex * 4;
	}

	private static int VertexCount(int _billboardCount)
	{
		return _billboardCount * 4;
	}
	
	private static int IndexCount(int _billboardCount)
	{
		return _billboardCount * 6;
	}
}
