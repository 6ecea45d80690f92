/*
 * Draws up to eight short-lived steam quads as one mesh through a BypassRenderer, on a single
 * shared object that Get finds or creates. Callers write a slot's position, direction and colour
 * with SetData and start it with Emit. Each active slot then plays a 0.15 s, 4x4 flipbook, and
 * LateUpdate packs the active slots into the leading vertices and draws only those. The component
 * disables itself when no slot is active or no material or camera is available, and Emit turns it
 * back on.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Grapple Steam Renderer")]
public class GrappleSteamRenderer : MonoBehaviour
{
	/// <summary>
	/// One slot; a time of c_maxTime or more means idle.
	/// </summary>
	struct Data
	{
		public Vector3 m_pos;
		public Vector3 m_dir;
		public Color m_colour;
		public float m_time;
	};

	const uint	c_maxQuads = 8u;
	const float c_maxTime = 0.15f;
	const int	c_numFramesX = 4;
	const int	c_numFramesY = 4;
	const float c_halfWidth = 1.5f;
	const float c_length = 3.0f;

	/// <summary>
	/// Total flipbook frames, 4 x 4 = 16.
	/// </summary>
	const int	c_numFrames = c_numFramesX * c_numFramesY;
	const float	c_numFramesF = (float)c_numFrames;
	const float	c_numFramesXRecip = 1.0f / (float)c_numFramesX;
	const float	c_numFramesYRecip = 1.0f / (float)c_numFramesY;

	public static bool s_enabled = true;

	private Data[] m_data = null;
	private Camera m_camera;
	private BypassRenderer m_renderer;
	private BypassMaterial m_material;
	private BypassMesh m_mesh;

	private Vector3[] m_vertices;
	private Vector2[] m_texCoords;
	private Color[] m_colours;

	static readonly private string c_name = "__GrappleSteamRenderer";
	/// <summary>
	/// A leading '/' makes GameObject.Find match only a root-level object with this name.
	/// </summary>
	static readonly private string c_find = '/' + c_name;

	void Awake()
	{
		// Pins the object at the origin with no rotation; quad corners are built directly from the
		// positions given to SetData.
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;

		if( m_data == null )
		{
			m_data = new Data[ c_maxQuads ];

			for( uint i=0u; i<c_maxQuads; ++i )
			{
				// Every slot starts idle.
				m_data[ i ].m_time = c_maxTime;
			}
		}
	}

	void Start()
	{
		Material material = (Material)Resources.Load( "Materials/GrappleSteam" );
		// Unity's null test on the loaded asset; without a material, LateUpdate disables the
		// component.
		m_material = ( material ) ? new BypassMaterial( material ) : null;

		uint maxQuads = c_maxQuads;
		uint maxVertices = maxQuads * 4u;

		m_mesh = new BypassMesh();
		m_vertices = new Vector3[ maxVertices ];
		m_texCoords = new Vector2[ maxVertices ];
		m_colours = new Color[ maxVertices ];

		ushort[] triangles = new ushort[ maxQuads * 6u ];
		// Two triangles per quad share corners 1 and 2, e.g. quad 1 gives 4,5,6 and 6,5,7; this is
		// built once because active quads always fill the leading vertex slots.
		for( uint i=0u; i!=maxQuads; ++i )
		{
			triangles[ i * 6u ] = (ushort)(i * 4u);
			triangles[ i * 6u + 1u ] = (ushort)(i * 4u + 1u);
			triangles[ i * 6u + 2u ] = (ushort)(i * 4u + 2u);
			triangles[ i * 6u + 3u ] = (ushort)(i * 4u + 2u);
			triangles[ i * 6u + 4u ] = (ushort)(i * 4u + 1u);
			triangles[ i * 6u + 5u ] = (ushort)(i * 4u + 3u);
		}

		m_mesh.triangles = triangles;

		// Stays off until Emit activates a slot.
		enabled = false;
	}

	public void Emit( int _index )
	{
		// The index must be 0 to 7; restarting at zero replays the flipbook from its first frame.
		m_data[ _index ].m_time = 0.0f;
		enabled = true;
	}

	/// <summary>
	/// Does not change the slot's time, so it can be called every frame to move a slot while it
	/// plays.
	/// </summary>
	public void SetData( int _index, Vector3 _pos, Vector3 _dir, Color _colour )
	{
		m_data[ _index ].m_pos = _pos;
		m_data[ _index ].m_dir = _dir;
		m_data[ _index ].m_colour = _colour;
	}

	public bool IsActive( int _index )
	{
		return m_data[ _index ].m_time < c_maxTime;
	}

	void LateUpdate()
	{
		Camera newCamera = MainCamera.Get;

		// Falls back to the first camera when MainCamera has none; the renderer is fetched again
		// only when the camera changes.
		if( newCamera == null )
		{
			Camera[]	cameras = Camera.allCameras;
			if( cameras.Length > 0 )
			{
				newCamera = cameras[ 0 ];
			}
		}

		if( newCamera != m_camera )
		{
			m_camera = newCamera;
			m_renderer = BypassRendererBase.Get( m_camera );
		}

		if( m_material != null && m_camera != null )
		{
			float timeDelta = Time.deltaTime;
			uint numQuads = 0u;
			uint numVertices = 0u;

			for( uint i=0u; i<c_maxQuads; ++i )
			{
				// Advance each slot
				if( m_data[ i ].m_time < c_maxTime )
				{
					// Example: time 0.05 gives floor(0.05 / 0.15 * 16) = 5, so x = 1 and y = 1,
					// giving u from 0.25 to 0.5 and v from 0.75 down to 0.5.
					int index = Mathf.FloorToInt( m_data[ i ].m_time / c_maxTime * c_numFramesF );
					int x = index % c_numFramesX;
					int y = index / c_numFramesY;

					float left = x * c_numFramesXRecip;
					float top = 1.0f - y * c_numFramesYRecip;
					float right = left + c_numFramesXRecip;
					float bottom = top - c_numFramesYRecip;

					// (dir.z, 0, -dir.x) lies flat in XZ at right angles to the direction, e.g.
					// dir (0,0,1) gives width (1,0,0).
					Vector3 width = Vector3.zero;
					width.x = m_data[ i ].m_dir.z;
					width.z = -m_data[ i ].m_dir.x;

					// The far edge sits c_length along the direction and the near edge at the
					// position, each spread c_halfWidth either side.
					m_vertices[ numVertices     ] = m_data[ i ].m_pos + m_data[ i ].m_dir * c_length + width * c_halfWidth;
					m_vertices[ numVertices + 1u] = m_data[ i ].m_pos + m_data[ i ].m_dir * c_length + width * -c_halfWidth; 
					m_vertices[ numVertices + 2u] = m_data[ i ].m_pos + width * c_halfWidth;
					m_vertices[ numVertices + 3u] = m_data[ i ].m_pos + width * -c_halfWidth;

					m_texCoords[ numVertices     ].x = left;  
					m_texCoords[ numVertices     ].y = top;
					m_texCoords[ numVertices + 1u].x = right;  
					m_texCoords[ numVertices + 1u].y = top;
					m_texCoords[ numVertices + 2u].x = left;  
					m_texCoords[ numVertices + 2u].y = bottom;
					m_texCoords[ numVertices + 3u].x = right;  
					m_texCoords[ numVertices + 3u].y = bottom;

					m_colours[ numVertices     ] = m_data[ i ].m_colour;
					m_colours[ numVertices + 1u] = m_data[ i ].m_colour;  
					m_colours[ numVertices + 2u] = m_data[ i ].m_colour;
					m_colours[ numVertices + 3u] = m_data[ i ].m_colour;

					// Time advances after the quad is built, so a fresh emit shows frame 0 first.
					m_data[ i ].m_time += timeDelta;
					numQuads++;
					numVertices += 4u;
				}
			}

			if( numQuads > 0 )
			{
				m_mesh.vertices = m_vertices;
				m_mesh.uv = m_texCoords;
				m_mesh.colors = m_colours;

				// Only numQuads * 6 indices are drawn, so stale vertices beyond the packed quads
				// are ignored.
				m_renderer.DrawRange( m_mesh, m_material, 0u, numQuads * 6u );
			}
			else
			{
				enabled = false;
			}
		}
		else
		{
			enabled = false;
		}
	}

	/// <summary>
	/// Returns null when s_enabled is false; otherwise it returns the shared instance, creating it
	/// on first use.
	/// </summary>
	static public GrappleSteamRenderer Get()
	{
		if( s_enabled )
		{
			GameObject gameobject = GameObject.Find( c_find );
			if( gameobject == null )
			{
				gameobject = new GameObject( c_name );
				gameobject.AddComponent<GrappleSteamRenderer>();
			}

			return gameobject.GetComponent<GrappleSteamRenderer>();
		}
		return null;
	}
}
