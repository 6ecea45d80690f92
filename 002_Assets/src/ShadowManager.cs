using UnityEngine;

// Owns the one mesh that draws every vehicle's Shadow: each registered shadow writes a quad (4 vertices, two uv
// sets for the two blended angle frames, and colours) into the shared arrays every frame it is visible, and the
// manager uploads the quads written that frame in LateUpdate.
public class ShadowManager : MonoBehaviour
{
	private static readonly string c_shadowManagerName = "__ShadowManager";
	private const int c_verticesPerShadow = 4;
	private const int c_indicesPerShadow = 6;

	private static ShadowManager s_this = null;

	private int m_numRegistered = 0;
	private int m_vertexCount = 0;
	private int m_uploadedVertexCount = -1;

	private Vector3[] m_vertices = new Vector3[0];
	private Vector2[] m_uvs0 = new Vector2[0];
	private Vector2[] m_uvs1 = new Vector2[0];
	private Color32[] m_colours = new Color32[0];

	private Mesh m_mesh;

	// Adds one shadow to the manager, creating the manager if needed
	public static ShadowManager Register()
	{
		if (s_this == null)
		{
			GameObject go = new GameObject(c_shadowManagerName);
			s_this = go.AddComponent<ShadowManager>();
		}
		++s_this.m_numRegistered;
		s_this.Reserve(s_this.m_numRegistered * c_verticesPerShadow);
		return s_this;
	}

	// Removes one shadow; the manager goes with the last one
	public void Unregister()
	{
		if (--m_numRegistered <= 0)
		{
			m_numRegistered = 0;
			if (s_this == this)
			{
				s_this = null;
			}
			Destroy(gameObject);
		}
	}

	// Hands out the shared arrays and the first vertex of a free quad in them, for this frame
	public int AddShadow(out Vector3[] _vertices, out Vector2[] _uvs0, out Vector2[] _uvs1, out Color32[] _colours)
	{
		Reserve(m_vertexCount + c_verticesPerShadow);
		int cachedVertexCount = m_vertexCount;
		m_vertexCount += c_verticesPerShadow;

		_vertices = m_vertices;
		_uvs0 = m_uvs0;
		_uvs1 = m_uvs1;
		_colours = m_colours;
		return cachedVertexCount;
	}

	private void Awake()
	{
		m_mesh = new Mesh();
		m_mesh.name = c_shadowManagerName;

		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		meshFilter.sharedMesh = m_mesh;
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
		meshRenderer.sharedMaterial = Resources.Load("Materials/Shadow") as Material;
	}

	private void OnDestroy()
	{
		if (s_this == this)
		{
			s_this = null;
		}
	}

	private void LateUpdate()
	{
		// Collapse the quads nobody wrote this frame
		for (int i = m_vertexCount; i < m_vertices.Length; ++i)
		{
			m_vertices[i] = Vector3.zero;
		}

		if (m_uploadedVertexCount != m_vertices.Length)
		{
			// The arrays changed size: rebuild the index list
			m_mesh.Clear();
			m_mesh.vertices = m_vertices;
			int numShadows = m_vertices.Length / c_verticesPerShadow;
			int[] triangles = new int[numShadows * c_indicesPerShadow];
			for (int i = 0; i < numShadows; ++i)
			{
				int vertex = i * c_verticesPerShadow;
				int index = i * c_indicesPerShadow;
				triangles[index] = vertex;
				triangles[index + 1] = vertex + 1;
				triangles[index + 2] = vertex + 2;
				triangles[index + 3] = vertex + 2;
				triangles[index + 4] = vertex + 1;
				triangles[index + 5] = vertex + 3;
			}
			m_mesh.triangles = triangles;
			m_uploadedVertexCount = m_vertices.Length;
		}
		else
		{
			m_mesh.vertices = m_vertices;
		}
		m_mesh.uv = m_uvs0;
		m_mesh.uv2 = m_uvs1;
		m_mesh.colors32 = m_colours;
		m_mesh.RecalculateBounds();

		m_vertexCount = 0;
	}

	private void Reserve(int _numVertices)
	{
		if (_numVertices <= m_vertices.Length)
		{
			return;
		}
		System.Array.Resize(ref m_vertices, _numVertices);
		System.Array.Resize(ref m_uvs0, _numVertices);
		System.Array.Resize(ref m_uvs1, _numVertices);
		System.Array.Resize(ref m_colours, _numVertices);
	}
}
