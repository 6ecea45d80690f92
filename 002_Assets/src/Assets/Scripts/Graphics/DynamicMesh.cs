/*
 * Keeps two Unity meshes in step with one set of attribute arrays: writes go into the "new" mesh,
 * and reading Mesh flushes pending changes into it and swaps it with the "old" one, so the
 * returned mesh is always current. Two dirty masks record which attributes each mesh still lacks,
 * and SetDirty marks both. Attributes named in the dynamic mask keep permanently allocated arrays;
 * the caller edits them through the getters and then calls the matching SetDirty method. The other
 * attributes are read from the new mesh by a Lock call, edited, and then pushed to both meshes and
 * released by the matching Unlock call.
 */
using UnityEngine;

/// <summary>
/// A wrapper for the Unity mesh object that helps to keep geometry in sync
/// </summary>

public class DynamicMesh
{
	/// <summary>
	/// Bit flags combined into masks; Sync acts on Vertices, Colours, UV and UV1, while triangles
	/// are pushed only by UnlockTriangles.
	/// </summary>
	public enum Attributes
	{
		Triangles	= 1 << 0,
		Vertices	= 1 << 1,
		Colours		= 1 << 5,
		UV			= 1 << 6,
		UV1			= 1 << 7,
	}

	/// PUBLIC INTERFACE

	public DynamicMesh( int _numVertices, int _numTriangles, Attributes _dynamicMask )
	{
		m_oldMesh = new Mesh();
		m_dynamic = _dynamicMask;
		m_newMesh = new Mesh();

		m_numVertices = _numVertices;
		m_numTriangles = _numTriangles;

		// Arrays are allocated only for dynamic attributes, sized to the vertex count, and never
		// freed; triangles are never allocated here.
		if( ( m_dynamic & Attributes.Vertices ) != 0 )
		{
			m_vertices = new Vector3[ m_numVertices ];
		}
		if( ( m_dynamic & Attributes.Colours ) != 0 )
		{
			m_colours = new Color32[ m_numVertices ];
		}
		if( ( m_dynamic & Attributes.UV ) != 0 )
		{
			m_uvs = new Vector2[ m_numVertices ];
		}
		if( ( m_dynamic & Attributes.UV1 ) != 0 )
		{
			m_uv1 = new Vector2[ m_numVertices ];
		}

		// Marks every dynamic attribute dirty on both meshes, so the first two Mesh reads upload
		// the zeroed arrays to each mesh.
		SetDirty( m_dynamic );
	}

	public Mesh Mesh
	{
		get
		{
			// Example: SetDirtyColours makes both masks Colours; this read syncs colours into the
			// new mesh and swaps, leaving m_newDirty = Colours for the mesh just handed out; a
			// later SetDirtyVertices makes it Colours|Vertices, so the next read brings that mesh
			// fully up to date.
			if( m_oldDirty != 0 )
			{
				SyncNew();

				Mesh tempMesh = m_oldMesh;

				m_oldMesh = m_newMesh;
				m_newMesh = tempMesh;

				m_newDirty = m_oldDirty;
				m_oldDirty = 0;
			}
			return m_oldMesh;
		}
	}

	public Bounds Bounds
	{
		get
		{
			// Reads the new mesh, whose bounds RecalculateBounds sets and then copies to the old
			// one.
			return m_newMesh.bounds;
		}
		set
		{
			m_oldMesh.bounds = value;
			m_newMesh.bounds = value;
		}
	}

	public void SetDirty( Attributes _attributes )
	{
		m_newDirty |= _attributes;
		m_oldDirty |= _attributes;
	}

	public Vector3[] Vertices
	{
		get {  return m_vertices; }
	}
	public Color32[] Colours
	{
		get {  return m_colours; }
	}
	public Vector2[] UVs
	{
		get {  return m_uvs; }
	}
	public Vector2[] UV1
	{
		get {  return m_uv1; }
	}
	public void SetDirtyVertices()
	{
		SetDirty( Attributes.Vertices );
	}
	public void SetDirtyColours()
	{
		SetDirty( Attributes.Colours );
	}
	public void SetDirtyUVs()
	{
		SetDirty( Attributes.UV );
	}
	public void SetDirtyUV1()
	{
		SetDirty( Attributes.UV1 );
	}

	/// <summary>
	/// Reuses the live array if one exists; otherwise reads vertices back from the new mesh,
	/// allocating a zeroed array if that yields null.
	/// </summary>
	public Vector3[] LockVertices()
	{
		if( m_vertices == null )
		{
			m_vertices = m_newMesh.vertices;
			if( m_vertices == null )
			{
				m_vertices = new Vector3[ m_numVertices ];
			}
		}
		return m_vertices;
	}

	public Color32[] LockColours()
	{
		if( m_colours == null )
		{
			m_colours = m_newMesh.colors32;
			if( m_colours == null )
			{
				m_colours = new Color32[ m_numVertices ];
			}
		}
		return m_colours;
	}

	public Vector2[] LockUVs()
	{
		if( m_uvs == null )
		{
			m_uvs = m_newMesh.uv;
			if( m_uvs == null )
			{
				m_uvs = new Vector2[ m_numVertices ];
			}
		}
		return m_uvs;
	}

	public void UnlockVertices()
	{

		// For dynamic vertices this does nothing, and the array stays owned here. Otherwise
		// SyncBoth flushes every pending attribute into both meshes, not just vertices, and the
		// array is dropped so the next Lock reads it back.
		if( ( m_dynamic & Attributes.Vertices ) == 0 )
		{
			SetDirty( Attributes.Vertices );
			SyncBoth();
			m_vertices = null;
		}
	}

	public void UnlockColours()
	{
		if( ( m_dynamic & Attributes.Colours ) == 0 )
		{
			SetDirty( Attributes.Colours );
			SyncBoth();
			m_colours = null;
		}
	}

	public void UnlockUVs()
	{
		if( ( m_dynamic & Attributes.UV ) == 0 )
		{
			SetDirty( Attributes.UV );
			SyncBoth();
			m_uvs = null;
		}
	}

	public int[] LockTriangles()
	{
		if( m_triangles == null )
		{
			m_triangles = m_newMesh.triangles;
			// The index count must be three per triangle, e.g. 10 triangles need 30 entries; any
			// other length is replaced by a zeroed array.
			if( m_triangles.Length != m_numTriangles * 3 )
			{
				m_triangles = new int[ m_numTriangles * 3 ];
			}
		}
		return m_triangles;
	}

	public void UnlockTriangles()
	{
		// Flushes pending attributes first, then writes the same index array to both meshes
		// regardless of the dynamic mask.
		SyncBoth();
		m_newMesh.triangles = m_triangles;
		m_oldMesh.triangles = m_triangles;
		m_triangles = null;
	}

	public void RecalculateBounds()
	{
		// Only vertex positions are pushed before recalculating, since bounds depend on nothing
		// else; the old mesh just copies the result.
		SyncNewVertices();
		m_newMesh.RecalculateBounds();
		m_oldMesh.bounds = m_newMesh.bounds;
	}

	/// INTERNAL STUFF

	/// <summary>
	/// Removed duplicate logic if only one or the other needs to be synced
	/// </summary>
	private void SyncNewVertices()
	{
		if( ( m_newDirty & Attributes.Vertices ) != 0 )
		{
			m_newMesh.vertices = m_vertices;
			// Clears only the vertex bit, so other attributes stay pending for the next sync.
			m_newDirty &= ~Attributes.Vertices;
		}
	}

	private void SyncBoth()
	{
		SyncOld();
		SyncNew();
	}

	private void SyncNew()
	{
		if( m_newDirty != 0 )
		{
			Sync( m_newMesh, m_newDirty );
			m_newDirty = 0;
		}
	}

	private void SyncOld()
	{
		if( m_oldDirty != 0 )
		{
			Sync( m_oldMesh, m_oldDirty );
			m_oldDirty = 0;
		}
	}

	/// <summary>
	/// Writes each flagged attribute from its array into the given mesh; the caller clears the
	/// matching mask.
	/// </summary>
	private void Sync( Mesh mesh, Attributes dirty )
	{
		if( ( dirty & Attributes.Vertices ) != 0 )
		{
			mesh.vertices = m_vertices;
		}
		if( ( dirty & Attributes.Colours ) != 0 )
		{
			mesh.colors32 = m_colours;
		}
		if( ( dirty & Attributes.UV ) != 0 )
		{
			mesh.uv = m_uvs;
		}
		if( ( dirty & Attributes.UV1 ) != 0 )
		{
			mesh.uv1 = m_uv1;
		}
	}

	/// <summary>
	/// With Conditional, calls to this method are compiled only when UNITY_EDITOR is defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void Lock( Attributes _attribute )
	{
		m_locked |= _attribute;
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void Unlock( Attributes _attribute )
	{
		m_locked = m_locked & ~_attribute;
		SetDirty( _attribute );
	}

	/// <summary>
	/// Lets a DynamicMesh be passed where a Mesh is expected; it goes through the Mesh getter, so
	/// it also flushes and swaps.
	/// </summary>
	public static implicit operator Mesh( DynamicMesh _mesh )
	{
		return _mesh.Mesh;
	}

	///NON-ESSENTIAL STUFF

	Attributes m_locked;
	/// <summary>
	/// Attributes whose arrays stay allocated and are not released by Unlock.
	/// </summary>
	Attributes m_dynamic;
	Attributes m_newDirty;			// This is the mesh that receives the bulk of the attributes. This one isn't rendered
	Mesh m_newMesh;
	Attributes m_oldDirty;
	Mesh m_oldMesh;					// This is what's sent to the renderer. This will be updated (if necessary) when Mesh is accessed.

	/// <summary>
	/// Sizes used for every allocated attribute array and for the expected triangle count.
	/// </summary>
	int m_numVertices;
	int m_numTriangles;

	int[] m_triangles;
	Vector3[] m_vertices;
	Color32[] m_colours;
	Vector2[] m_uvs;
	Vector2[] m_uv1;
}
