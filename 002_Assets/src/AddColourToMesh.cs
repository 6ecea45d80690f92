using UnityEngine;

[AddComponentMenu("Graphics/Add Colour To Mesh")]
[RequireComponent(typeof(MeshFilter))]
public class AddColourToMesh : MonoBehaviour 
{	
	public Color m_colour;

	// Use this for initialization
	void Start () 
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
	
		Mesh m = meshFilter.mesh;
		Color[] colors = new Color[m.vertexCount];
	
		for ( int i = 0;i < colors.Length;i++)
		{
			colors[i] = m_colour;
		}	
		
		m.colors = colors;
	}
	
}
