// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, LineRenderer) and MeshFilter; they keep what is set, nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_enabled = true;
		Material[] m_sharedMaterials = new Material[0];
		bool m_castShadows = true;
		bool m_receiveShadows = true;
		int m_lightmapIndex = -1;
		Vector4 m_lightmapTilingOffset = new Vector4(1, 1, 0, 0);
		int m_sortingOrder;
		internal bool m_isPartOfStaticBatch;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		// Nothing is rendered, so no camera ever sees a renderer.
		public bool isVisible { get { return false; } }

		public bool castShadows { get { return m_castShadows; } set { m_castShadows = value; } }
		public bool receiveShadows { get { return m_receiveShadows; } set { m_receiveShadows = value; } }
		public int lightmapIndex { get { return m_lightmapIndex; } set { m_lightmapIndex = value; } }
		public Vector4 lightmapTilingOffset { get { return m_lightmapTilingOffset; } set { m_lightmapTilingOffset = value; } }
		public int sortingOrder { get { return m_sortingOrder; } set { m_sortingOrder = value; } }
		public bool isPartOfStaticBatch { get { return m_isPartOfStaticBatch; } }

		public Material sharedMaterial
		{
			get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
			set
			{
				Material[] materials = m_sharedMaterials.Length > 0 ? (Material[])m_sharedMaterials.Clone() : new Material[1];
				materials[0] = value;
				m_sharedMaterials = materials;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_sharedMaterials.Clone(); }
			set { m_sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// As in Unity, reading material makes this renderer's own copy of the shared material once.
		public Material material
		{
			get
			{
				if (m_sharedMaterials.Length == 0 || m_sharedMaterials[0] == null)
					return null;
				Instance(0);
				return m_sharedMaterials[0];
			}
			set
			{
				sharedMaterial = value;
				if (value != null)
					value.m_instanceOwner = this;
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_sharedMaterials.Length; ++i)
					if (m_sharedMaterials[i] != null)
						Instance(i);
				return (Material[])m_sharedMaterials.Clone();
			}
			set
			{
				sharedMaterials = value;
				foreach (Material m in m_sharedMaterials)
					if (m != null)
						m.m_instanceOwner = this;
			}
		}

		void Instance(int _index)
		{
			Material shared = m_sharedMaterials[_index];
			if (ReferenceEquals(shared.m_instanceOwner, this))
				return;
			Material copy = new Material(shared);
			copy.name = shared.name + " (Instance)";
			copy.m_instanceOwner = this;
			Material[] materials = (Material[])m_sharedMaterials.Clone();
			materials[_index] = copy;
			m_sharedMaterials = materials;
		}

		internal virtual Mesh BoundsMesh { get { return null; } }

		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh;
				if (mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Vector3 c = local.center;
				Vector3 e = local.size * 0.5f;
				Vector3 min = Vector3.zero, max = Vector3.zero;
				for (int i = 0; i < 8; ++i)
				{
					Vector3 corner = new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z));
					Vector3 p = transform.TransformPoint(corner);
					if (i == 0)
					{
						min = p;
						max = p;
					}
					min.x = Math.Min(min.x, p.x); min.y = Math.Min(min.y, p.y); min.z = Math.Min(min.z, p.z);
					max.x = Math.Max(max.x, p.x); max.y = Math.Max(max.y, p.y); max.z = Math.Max(max.z, p.z);
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Mesh BoundsMesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		Mesh m_sharedMesh;
		Transform[] m_bones = new Transform[0];
		bool m_updateWhenOffscreen;

		public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; } }
		public Transform[] bones { get { return (Transform[])m_bones.Clone(); } set { m_bones = value == null ? new Transform[0] : (Transform[])value.Clone(); } }
		public bool updateWhenOffscreen { get { return m_updateWhenOffscreen; } set { m_updateWhenOffscreen = value; } }

		internal override Mesh BoundsMesh { get { return m_sharedMesh; } }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];
		Color m_startColor = Color.white;
		Color m_endColor = Color.white;
		float m_startWidth = 1.0f;
		float m_endWidth = 1.0f;
		bool m_useWorldSpace = true;

		public bool useWorldSpace { get { return m_useWorldSpace; } set { m_useWorldSpace = value; } }

		public void SetVertexCount(int _count)
		{
			Vector3[] positions = new Vector3[Math.Max(_count, 0)];
			Array.Copy(m_positions, positions, Math.Min(m_positions.Length, positions.Length));
			m_positions = positions;
		}

		public void SetPosition(int _index, Vector3 _position)
		{
			if (_index < 0 || _index >= m_positions.Length)
				return;
			Vector3[] positions = (Vector3[])m_positions.Clone();
			positions[_index] = _position;
			m_positions = positions;
		}

		public Vector3 GetPosition(int _index)
		{
			return m_positions[_index];
		}

		public int positionCount { get { return m_positions.Length; } set { SetVertexCount(value); } }

		public void SetColors(Color _start, Color _end)
		{
			m_startColor = _start;
			m_endColor = _end;
		}

		public Color startColor { get { return m_startColor; } set { m_startColor = value; } }
		public Color endColor { get { return m_endColor; } set { m_endColor = value; } }

		public void SetWidth(float _start, float _end)
		{
			m_startWidth = _start;
			m_endWidth = _end;
		}

		public float startWidth { get { return m_startWidth; } set { m_startWidth = value; } }
		public float endWidth { get { return m_endWidth; } set { m_endWidth = value; } }
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_sharedMesh;

		public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; } }

		// As in Unity, reading mesh makes this filter's own copy of the shared mesh once (or a new mesh if there is none).
		public Mesh mesh
		{
			get
			{
				if (m_sharedMesh == null)
				{
					m_sharedMesh = new Mesh();
					m_sharedMesh.m_owner = this;
				}
				else if (!ReferenceEquals(m_sharedMesh.m_owner, this))
				{
					Mesh copy = m_sharedMesh.Duplicate();
					copy.name = m_sharedMesh.name + " Instance";
					copy.m_owner = this;
					m_sharedMesh = copy;
				}
				return m_sharedMesh;
			}
			set
			{
				m_sharedMesh = value;
				if (value != null)
					value.m_owner = this;
			}
		}
	}
}
