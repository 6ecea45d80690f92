/*
 * Holds the vertex streams for a mesh drawn by a native routine instead of through a Unity Mesh.
 * The write-only properties store each array and keep m_flags recording which optional streams
 * exist; setting colors or colors32 drops the other. DrawRange checks the material's attribute
 * needs against those flags. It then passes element 0 of each array by reference, so the native
 * side reads the arrays in place.
 */
using System.Runtime.InteropServices;
using UnityEngine;

// We really want to use OpenGL.glDrawArrays (drawing everything at the 'SetPass' stage),
// but that won't work with multiple meshes and matrices, so we need to call glDrawElements per active-mesh instead.
public class BypassMesh : BypassMeshBase
{
	/// <summary>
	/// Bit 0 is colors32, bit 1 colors, bit 2 normals and bit 3 uv.
	/// </summary>
	private uint m_flags;

	/// <summary>
	/// One-element arrays passed for absent optional streams, because a ref to element 0 needs a
	/// real array. m_flags tells the native side which streams hold data.
	/// </summary>
	private static Vector2[] s_dummyVector2 = new Vector2[1];
	private static Vector3[] s_dummyVector3 = new Vector3[1];
	private static Color[] s_dummyColor = new Color[1];
	private static ColourRGBA32[] s_dummyColourRGBA32 = new ColourRGBA32[1];
	
	/// <summary>
	/// Draws nothing when indexCount is 0. Otherwise m_indices and m_vertices must be non-empty,
	/// since element 0 of each is taken.
	/// </summary>
	public void DrawRange(uint matAttributeMask, uint startIndex, uint indexCount)
	{
		if(indexCount > 0)
		{
			// Error-check
			if((matAttributeMask & (1U << 2)) != 0 && (m_flags & (1U << 2)) == 0)
			{
				Debug.LogError("Material requires normals but BypassMesh doesn't provide them");
			}
			// A colour requirement is met by either float colours or 32-bit colours.
			if(((matAttributeMask & (1U << 1)) != 0 && (m_flags & (1U << 1)) == 0 && (m_flags & (1U << 0)) == 0))
			{
				Debug.LogError("Material requires colours but BypassMesh doesn't provide them");
			}
			if(((matAttributeMask & (1U << 3)) != 0 && (m_flags & (1U << 3)) == 0))
			{
				Debug.LogError("Material requires uvs but BypassMesh doesn't provide them");
			}
			
			uint sanitisedMeshFlags = 0;
			if(m_normals != null)
				sanitisedMeshFlags |= (1U << 2);
			if(m_colours != null)
				sanitisedMeshFlags |= (1U << 1);
			if(m_colour32s != null)
				sanitisedMeshFlags |= (1U << 0);
			if(m_texCoords != null)
				sanitisedMeshFlags |= (1U << 2);
			
			BypassMesh_DrawRange(
				ref m_indices[0],
				ref m_vertices[0],
				ref (m_normals != null ? m_normals : s_dummyVector3)[0],
				ref (m_colours != null ? m_colours : s_dummyColor)[0],
				ref (m_colour32s != null ? m_colour32s : s_dummyColourRGBA32)[0],
				ref (m_texCoords != null ? m_texCoords : s_dummyVector2)[0],
				matAttributeMask,
				m_flags,
				startIndex,
				indexCount
				);
		}
	}
	
	[DllImport("GrappleRacerNative")]
	private static extern void BypassMesh_DrawRange(
		ref ushort indices,
		ref Vector3 vertices,
		ref Vector3 normals,
		ref Color colours,
		ref ColourRGBA32 colours32,
		ref Vector2 texCoords,
		uint matAttributeMask,
		uint meshFlags,
		uint startIndex,
		uint indexCount
		);
	
	#region Properties
	/// <summary>
	/// Setting triangles also caches the index count that BypassRendererBase uses for whole-mesh
	/// draws; null gives 0.
	/// </summary>
	public ushort[] triangles { set { m_indices = value; m_numIndices = (uint)(m_indices != null ? m_indices.Length : 0); } }	
	public Vector3[] vertices { set { m_vertices = value; } }
	
	public Vector3[] normals
	{
		set
		{
			m_normals = value;
			m_flags = value == null ? (m_flags &~(1U << 2)) : (m_flags | (1U << 2));
		}
	}
	
	public Color[] colors
	{
		set
		{
			m_colours = value;
			m_colour32s = null;
			m_flags = (m_flags &~(1U << 0));
			m_flags = value == null ? (m_flags &~(1U << 1)) : (m_flags | (1U << 1));
		}
	}
	
	public ColourRGBA32[] colors32
	{
		set
		{
			m_colour32s = value;
			m_colours = null;
			m_flags = (m_flags &~(1U << 1));
			m_flags = value == null ? (m_flags &~(1U << 0)) : (m_flags | (1U << 0));
		}
	}
	
	public Vector2[] uv
	{
		set
		{
			m_texCoords = value;
			m_flags = value == null ? (m_flags &~(1U << 3)) : (m_flags | (1U << 3));
		}
	}
	#endregion
}
