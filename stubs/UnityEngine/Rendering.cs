// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, LineRenderer) and MeshFilter; they keep what is set, nothing is drawn.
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
		internal bool m_isPartOfStaticBatch;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		// Nothing is rendered, so no camera ever sees a renderer.
		public bool isVisible { get { return false; } }

		public bool castShadows { get { return m_castShadows; } set { m_castShadows = value; } }
		public bool receiveShadows { get { return m_receiveShadows; } set { m_receiveShadows = value; } }
		public int lightmapIndex { get { return m_lightmapIndex; } set { m_lightmapIndex = value; } }
		public Vector4 lightmapTilingOffset { get { return m_lightmapTilingOffset; } set { m_lightmapTilingOffset = value; } }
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
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		Mesh m_sharedMesh;
		Transform[] m_bones = new Transform[0];

		public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; } }
		public Transform[] bones { get { return (Transform[])m_bones.Clone(); } set { m_bones = value == null ? new Transform[0] : (Transform[])value.Clone(); } }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public void SetPosition(int _index, Vector3 _position)
		{
			if (_index < 0 || _index >= m_positions.Length)
				return;
			Vector3[] positions = (Vector3[])m_positions.Clone();
			positions[_index] = _position;
			m_positions = positions;
		}

		public void SetColors(Color _start, Color _end)
		{
		}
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
