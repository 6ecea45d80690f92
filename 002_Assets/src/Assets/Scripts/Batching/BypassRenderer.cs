using System;
using System.Text;
using UnityEngine;

// We basically need to abuse Unity's camera::onPostRender to integrate with the rest of the rendering.
public class BypassRenderer : BypassRendererBase
{
	private BypassMaterial m_currMaterial;

	private struct MeshEntry
	{
		internal uint m_attributeMask;
		internal Mesh m_mesh;
	}
	
	private static MeshEntry[] s_meshes = new MeshEntry[0];
	
	/// <summary>
	/// Runs after the camera's normal rendering, drawing queued entries in the order they were
	/// queued.
	/// </summary>
	private void OnPostRender()
	{
		for(int i=0; i!=m_numActiveMeshes; ++i)
		{
			MeshState meshState = m_activeMeshes[i];
			
			// Note: ChangeState can draw a fake object (if this shader is encountered for the first time) so it's best to call it before the game-object itself if you can.
			ChangeState(meshState.material, meshState.matrix);
			meshState.mesh.DrawRange(meshState.material.m_attributeMask, meshState.startIndex, meshState.indexCount);
		}
		
		// Forces SetPass on the first entry of the next frame.
		m_currMaterial = null;
	}
	
	// Cache meshes, so that we can just avoid garbage in the simple path where we just bind what we'll use
	private static Mesh GetMesh(uint _attributeMask)
	{
		int numMeshes = s_meshes != null ? s_meshes.Length : 0;
		
		for(int i=0; i!=numMeshes; ++i)
		{
			if(s_meshes[i].m_attributeMask == _attributeMask)
			{
				return s_meshes[i].m_mesh;
			}
		}
		
		// Fallback : we need a new mesh
		Mesh newMesh = new Mesh();
		if((_attributeMask & (1U << 0)) != 0)
			newMesh.vertices = new Vector3[1];
		if((_attributeMask & (1U << 1)) != 0)
			newMesh.colors = new Color[1];
		if((_attributeMask & (1U << 2)) != 0)
			newMesh.normals = new Vector3[1];
		if((_attributeMask & (1U << 3)) != 0)
			newMesh.uv = new Vector2[1];
		// One triangle on vertex 0: enough to make the draw bind the attributes while covering no
		// area.
		newMesh.triangles = new int[3];
		
		Array.Resize(ref s_meshes, numMeshes+1);
		s_meshes[numMeshes].m_attributeMask = _attributeMask;
		s_meshes[numMeshes].m_mesh = newMesh;

		return newMesh;
	}
	
	private const string c_vertexAttribName = "_glesVertex";
	private const string c_colorAttribName = "_glesColor";
	private const string c_normalAttribName = "_glesNormal";
	private const string c_texCoordAttribName = "_glesMultiTexCoord0";
	
	private void ChangeState(BypassMaterial material, Matrix4x4 matrix)
	{
		// If we're not using this shader yet, set the pass
		if(m_currMaterial != material)
		{
			m_currMaterial = material;
			material.m_material.SetPass(0);
		}
		
		// If we don't know about this program yet, we need to query its attributes...
		if(material.m_program == 0)
		{
			// Draw a dummy mesh with all the attributes, to force the VBO to bind.
			Graphics.DrawMeshNow(GetMesh((uint)(1<<0) | (1<<1) | (1<<2) | (1<<3)), matrix);		// This makes sure all attributes are bound.
			
			// Fetch the bound program
			int currProgram;
			OpenGL.glGetIntegerv(OpenGL.GL_CURRENT_PROGRAM, out currProgram);
			material.m_program = currProgram;
			
			// For all the active attributes...
			int numActiveAttributes;
			OpenGL.glGetProgramiv((uint)currProgram, OpenGL.GL_ACTIVE_ATTRIBUTES, out numActiveAttributes);
			
			int maxAttributeLength;
			OpenGL.glGetProgramiv((uint)currProgram, OpenGL.GL_ACTIVE_ATTRIBUTE_MAX_LENGTH, out maxAttributeLength);
			
			// Bit n of the mask assumes the attribute sits at location n, which is what the native
			// draw relies on.
			for(int i=0; i!=numActiveAttributes; ++i)
			{
				int length;
				int attributeSize;
				uint type;
				StringBuilder sb = new StringBuilder(maxAttributeLength);
				OpenGL.glGetActiveAttrib((uint)currProgram, (uint)i, maxAttributeLength, out length, out attributeSize, out type, sb);
				
				// Get the name
				string attributeName = sb.ToString(0, length);
				
				// Is it a builtin unity attribute that doesn't get bound by default?
				if(attributeName == c_vertexAttribName)
				{
					int attributeLocation = OpenGL.glGetAttribLocation((uint)currProgram, attributeName);
					if(attributeLocation != 0)
					{
						Debug.LogError("Mismatched vertex attribute mapping, inform Dana she'll have to dynamically bind them!");
					}
					material.m_attributeMask |= (1U << 0);
				}
				else if(attributeName == c_colorAttribName)
				{
					int attributeLocation = OpenGL.glGetAttribLocation((uint)currProgram, attributeName);
					if(attributeLocation != 1)
					{
						Debug.LogError("Mismatched color attribute mapping, inform Dana she'll have to dynamically bind them!");
					}
					material.m_attributeMask |= (1U << 1);
				}
				else if(attributeName == c_normalAttribName)
				{
					int attributeLocation = OpenGL.glGetAttribLocation((uint)currProgram, attributeName);
					if(attributeLocation != 2)
					{
						Debug.LogError("Mismatched normal attribute mapping, inform Dana she'll have to dynamically bind them!");
					}
					material.m_attributeMask |= (1U << 2);
				}
				else if(attributeName == c_texCoordAttribName)
				{
					int attributeLocation = OpenGL.glGetAttribLocation((uint)currProgram, attributeName);
					if(attributeLocation != 3)
					{
						Debug.LogError("Mismatched texCoord attribute mapping, inform Dana she'll have to dynamically bind them!");
					}
					material.m_attributeMask |= (1U << 3);
				}
				else
				{
					Debug.LogError("Inform Dana there's an unknown attribute : " + attributeName);
				}
			}
			
			// Later draws bind only what this program uses.
			material.m_dummyMesh = GetMesh(material.m_attributeMask);
		}
		
		// At this point, all non-dynamically-set attributes should be bound - the program is properly activated and we can start to draw.
		Graphics.DrawMeshNow(material.m_dummyMesh, matrix);
		// With no buffers bound, the native draw reads the client-side arrays passed by reference.
		OpenGL.glBindBuffer(OpenGL.GL_ARRAY_BUFFER, 0);
		OpenGL.glBindBuffer(OpenGL.GL_ELEMENT_ARRAY_BUFFER, 0);
	}
}
