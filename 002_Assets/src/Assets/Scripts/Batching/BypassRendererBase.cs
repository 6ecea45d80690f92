/*
 * Queues meshes to draw this frame on a camera, each with a material, a transform and an index
 * range, in a growable array that Update resets. The subclass BypassRenderer, which Get finds or
 * adds on the camera, walks the queue in the camera's post-render callback. Because Update empties
 * the queue, a draw reaches this frame's render only if it is queued after this component's Update
 * has run, for example from LateUpdate.
 */
using UnityEngine;

// Renders bypass-meshes using code that bypasses unity's renderer completely.
// Setup a mesh and a material and call Draw to have the renderer draw said mesh (feature-limited to avoid hefty maintainence!).
public class BypassRendererBase : MonoBehaviour
{
	protected struct MeshState
	{
		public BypassMesh		mesh;
		public Matrix4x4		matrix;
		public BypassMaterial	material;
		/// <summary>
		/// Stored as ushort, so a start or count above 65535 is truncated.
		/// </summary>
		public ushort			startIndex;
		public ushort			indexCount;
		public bool				isIdentityMatrix;
	}
	
	protected int m_numActiveMeshes;
	/// <summary>
	/// Starts at 16 entries and doubles whenever full; it never shrinks.
	/// </summary>
	protected MeshState[] m_activeMeshes = new MeshState[16];
	
	/// <summary>
	/// Reuses a BypassRenderer already on the camera and adds one only when none is found.
	/// </summary>
	public static BypassRenderer Get(Camera _camera)
	{
		BypassRenderer renderer = _camera.gameObject.GetComponent<BypassRenderer>();
		
		if(renderer == null)
		{
			renderer = _camera.gameObject.AddComponent<BypassRenderer>();
		}
		
		return renderer;
	}
	
	/// <summary>
	/// Draws the whole mesh with the identity matrix. The index count is read now, so a later
	/// triangles assignment does not alter this entry.
	/// </summary>
	public void Draw(BypassMesh mesh, BypassMaterial material)
	{
		// Resize
		if(m_numActiveMeshes == m_activeMeshes.Length)
		{
			System.Array.Resize(ref m_activeMeshes, m_numActiveMeshes*2);
		}
		
		m_activeMeshes[m_numActiveMeshes].mesh = mesh;
		m_activeMeshes[m_numActiveMeshes].matrix = Matrix4x4.identity;
		m_activeMeshes[m_numActiveMeshes].material = material;
		m_activeMeshes[m_numActiveMeshes].startIndex = 0;
		m_activeMeshes[m_numActiveMeshes].indexCount = (ushort)mesh.NumIndices;
		m_activeMeshes[m_numActiveMeshes].isIdentityMatrix = true;
		m_numActiveMeshes++;
	}
	
	public void Draw(BypassMesh mesh, Matrix4x4 matrix, BypassMaterial material)
	{
		// Resize
		if(m_numActiveMeshes == m_activeMeshes.Length)
		{
			System.Array.Resize(ref m_activeMeshes, m_numActiveMeshes*2);
		}

		m_activeMeshes[m_numActiveMeshes].mesh = mesh;
		m_activeMeshes[m_numActiveMeshes].matrix = matrix;
		m_activeMeshes[m_numActiveMeshes].material = material;
		m_activeMeshes[m_numActiveMeshes].startIndex = 0;
		m_activeMeshes[m_numActiveMeshes].indexCount = (ushort)mesh.NumIndices;
		m_activeMeshes[m_numActiveMeshes].isIdentityMatrix = false;
		m_numActiveMeshes++;
	}
	
	/// <summary>
	/// An indexCount of 0 means "to the end of the mesh": with 600 indices and a startIndex of 120,
	/// it draws 480.
	/// </summary>
	public void DrawRange(BypassMesh mesh, BypassMaterial material, uint startIndex, uint indexCount)
	{
		// Resize
		if(m_numActiveMeshes == m_activeMeshes.Length)
		{
			System.Array.Resize(ref m_activeMeshes, m_numActiveMeshes*2);
		}
		
		m_activeMeshes[m_numActiveMeshes].mesh = mesh;
		m_activeMeshes[m_numActiveMeshes].matrix = Matrix4x4.identity;
		m_activeMeshes[m_numActiveMeshes].material = material;
		m_activeMeshes[m_numActiveMeshes].startIndex = (ushort)startIndex;
		m_activeMeshes[m_numActiveMeshes].indexCount = (ushort)(indexCount != 0 ? indexCount : (mesh.NumIndices - startIndex));
		m_activeMeshes[m_numActiveMeshes].isIdentityMatrix = true;
		m_numActiveMeshes++;
	}
	
	public void DrawRange(BypassMesh mesh, Matrix4x4 matrix, BypassMaterial material, uint startIndex, uint indexCount)
	{
		// Resize
		if(m_numActiveMeshes == m_activeMeshes.Length)
		{
			System.Array.Resize(ref m_activeMeshes, m_numActiveMeshes*2);
		}
		
		m_activeMeshes[m_numActiveMeshes].mesh = mesh;
		m_activeMeshes[m_numActiveMeshes].matrix = matrix;
		m_activeMeshes[m_numActiveMeshes].material = material;
		m_activeMeshes[m_numActiveMeshes].startIndex = (ushort)startIndex;
		m_activeMeshes[m_numActiveMeshes].indexCount = (ushort)(indexCount != 0 ? indexCount : (mesh.NumIndices - startIndex));
		m_activeMeshes[m_numActiveMeshes].isIdentityMatrix = false;
		m_numActiveMeshes++;
	}

	private void Update()
	{
		// Reset the active meshes
		m_numActiveMeshes = 0;
	}
}
