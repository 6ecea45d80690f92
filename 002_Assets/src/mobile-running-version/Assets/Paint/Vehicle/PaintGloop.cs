/*
 * Turns the object into a skinned mesh. It uses or adds a SkinnedMeshRenderer, assigns m_material,
 * binds the children Bone0 to Bone3 in that order and takes the MeshFilter's shared mesh.
 */
using UnityEngine;

public class PaintGloop : MonoBehaviour
{
	public Material m_material;

	private void Start()
	{
		MeshFilter meshFilter = base.GetComponent<MeshFilter>();
		SkinnedMeshRenderer skinnedMeshRenderer = base.GetComponent<SkinnedMeshRenderer>();
		if (skinnedMeshRenderer == null)
			skinnedMeshRenderer = base.gameObject.AddComponent<SkinnedMeshRenderer>();
		skinnedMeshRenderer.material = this.m_material;
		Transform[] bones = new Transform[]
		{
			base.transform.FindChild("Bone0"),
			base.transform.FindChild("Bone1"),
			base.transform.FindChild("Bone2"),
			base.transform.FindChild("Bone3")
		};
		skinnedMeshRenderer.bones = bones;
		skinnedMeshRenderer.sharedMesh = meshFilter.sharedMesh;
	}

	private void Update()
	{
	}
}
