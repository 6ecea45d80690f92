// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Mesh, keeping its vertex data, triangles and bounds (nothing is drawn).
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector4[] m_tangents = new Vector4[0];
		Vector2[] m_uv = new Vector2[0];
		Vector2[] m_uv2 = new Vector2[0];
		Color[] m_colors = new Color[0];
		int[][] m_subMeshes = new int[][] { new int[0] };
		Bounds m_bounds;
		internal Object m_owner;

		public Mesh()
		{
		}

		static T[] Copy<T>(T[] _array)
		{
			return _array == null ? new T[0] : (T[])_array.Clone();
		}

		public Vector3[] vertices
		{
			get { return Copy(m_vertices); }
			set { m_vertices = Copy(value); }
		}

		public Vector3[] normals { get { return Copy(m_normals); } set { m_normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(m_tangents); } set { m_tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_uv); } set { m_uv = Copy(value); } }
		public Vector2[] uv1 { get { return Copy(m_uv2); } set { m_uv2 = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_uv2); } set { m_uv2 = Copy(value); } }
		public Color[] colors { get { return Copy(m_colors); } set { m_colors = Copy(value); } }

		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[m_colors.Length];
				for (int i = 0; i < result.Length; ++i)
					result[i] = Texture2D.ToColor32(m_colors[i]);
				return result;
			}
			set
			{
				Color[] colors = new Color[value == null ? 0 : value.Length];
				for (int i = 0; i < colors.Length; ++i)
					colors[i] = Texture2D.ToColor(value[i]);
				m_colors = colors;
			}
		}

		public int vertexCount { get { return m_vertices.Length; } }

		public int[] triangles
		{
			get
			{
				int count = 0;
				foreach (int[] subMesh in m_subMeshes)
					count += subMesh.Length;
				int[] result = new int[count];
				count = 0;
				foreach (int[] subMesh in m_subMeshes)
				{
					subMesh.CopyTo(result, count);
					count += subMesh.Length;
				}
				return result;
			}
			set { m_subMeshes = new int[][] { Copy(value) }; RecalculateBounds(); }
		}

		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool _keepVertexLayout)
		{
			m_vertices = new Vector3[0];
			m_normals = new Vector3[0];
			m_tangents = new Vector4[0];
			m_uv = new Vector2[0];
			m_uv2 = new Vector2[0];
			m_colors = new Color[0];
			m_subMeshes = new int[][] { new int[0] };
			m_bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				m_bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_vertices[0];
			Vector3 max = m_vertices[0];
			foreach (Vector3 v in m_vertices)
			{
				min.x = Math.Min(min.x, v.x); min.y = Math.Min(min.y, v.y); min.z = Math.Min(min.z, v.z);
				max.x = Math.Max(max.x, v.x); max.y = Math.Max(max.y, v.y); max.z = Math.Max(max.z, v.z);
			}
			m_bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals()
		{
			Vector3[] normals = new Vector3[m_vertices.Length];
			foreach (int[] subMesh in m_subMeshes)
			{
				for (int i = 0; i + 2 < subMesh.Length; i += 3)
				{
					int a = subMesh[i], b = subMesh[i + 1], c = subMesh[i + 2];
					Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
					normals[a] += face;
					normals[b] += face;
					normals[c] += face;
				}
			}
			for (int i = 0; i < normals.Length; ++i)
			{
				Vector3 n = normals[i];
				float length = (float)Math.Sqrt(n.x * n.x + n.y * n.y + n.z * n.z);
				normals[i] = length > 1e-20f ? n * (1.0f / length) : Vector3.zero;
			}
			m_normals = normals;
		}

		public void Optimize()
		{
		}

		internal Mesh Duplicate()
		{
			Mesh copy = new Mesh();
			copy.m_vertices = m_vertices;
			copy.m_normals = m_normals;
			copy.m_tangents = m_tangents;
			copy.m_uv = m_uv;
			copy.m_uv2 = m_uv2;
			copy.m_colors = m_colors;
			copy.m_subMeshes = m_subMeshes;
			copy.m_bounds = m_bounds;
			return copy;
		}
	}
}
