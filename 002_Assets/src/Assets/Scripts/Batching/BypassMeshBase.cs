/*
 * Shared storage for BypassMesh's index and vertex streams, with the index count cached for draw
 * calls.
 */
using System.Diagnostics;
using UnityEngine;

public class BypassMeshBase
{
	protected uint m_numIndices;
	protected ushort[] m_indices;
	protected Vector3[] m_vertices;
	protected Vector3[] m_normals;
	protected Color[] m_colours;
	protected ColourRGBA32[] m_colour32s;
	protected Vector2[] m_texCoords;
	
	// Properties
	public uint NumIndices { get { return m_numIndices; } }
	
	/// <summary>
	/// Calls to this exist only in builds that define DEBUG.
	/// </summary>
	[Conditional("DEBUG")]
	protected void CheckDraw(uint startIndex, uint indexCount)
	{
		uint maxIndex = (uint)m_indices.Length;
		uint maxVertex = (uint)m_vertices.Length;
		
		for(uint i=0; i!=maxIndex; ++i)
		{
		}
	}
}
