/*
 * Fixes the draw order of child mesh renderers by name: after sorting, each shared material's
 * render queue is set just below its shader's, rising with sort position. E.g. three renderers on
 * a queue-3000 shader get 2997, 2998 and 2999.
 */
using System;
using UnityEngine;

[AddComponentMenu("Graphics/Render Order Manager")]
public class RenderOrderManager : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		MeshRenderer[]	meshRenderers = GameObjectUtils.GetComponentsInChildren<MeshRenderer>(gameObject);
		Array.Sort<UnityEngine.Object>(meshRenderers, new GameObjectUtils.CompareByName());
		for( int i = 0; i != meshRenderers.Length; ++i )
		{
			Material	mat = meshRenderers[i].sharedMaterial;
			// Writes the shared material, so when children share one, the last in sort order
			// decides its queue.
			mat.renderQueue = mat.shader.renderQueue + i - meshRenderers.Length;
		}
	}
}
