using UnityEngine;

// This class lets us cache the material's attributes and shader program.
public class BypassMaterial
{
	public Material m_material;
	/// <summary>
	/// 0 until the renderer first queries this shader.
	/// </summary>
	public int m_program;
	/// <summary>
	/// Bit 0 vertex, 1 colour, 2 normal, 3 texcoord, as filled by BypassRenderer.
	/// </summary>
	public uint m_attributeMask;

	// Dummy mesh used for the binding our builtin attributes to the appropriate material ones.
	public Mesh  m_dummyMesh;

	public BypassMaterial(Material material)
	{
		m_material = material;
	}
}
