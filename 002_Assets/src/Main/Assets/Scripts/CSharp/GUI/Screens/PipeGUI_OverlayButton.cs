/*
 * Each frame sizes a box collider from this object or its children to the sprite, centring it
 * against its own local offset.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/OverlayButton")]
public class PipeGUI_OverlayButton : MonoBehaviour
{
	// Called every frame.
	private void Update()
	{
		BoxCollider    col  = GetComponentInChildren<BoxCollider>();
		PackedSprite   ps   = GetComponent<PackedSprite>();
		
		col.center = -col.transform.localPosition;
		col.size   = new Vector3(ps.width, ps.height, 0.0f);
	}
}
