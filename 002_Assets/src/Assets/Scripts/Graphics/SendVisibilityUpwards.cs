/*
 * Forwards this renderer's visibility changes to its ancestors as OnChildBecameVisible and
 * OnChildBecameInvisible messages that pass itself; missing receivers are ignored.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Send Visibility Upwards")]
public class SendVisibilityUpwards : MonoBehaviour {
	void OnBecameVisible() {
		SendMessageUpwards("OnChildBecameVisible", this, SendMessageOptions.DontRequireReceiver);
	}
	
	void OnBecameInvisible() {
		SendMessageUpwards("OnChildBecameInvisible", this, SendMessageOptions.DontRequireReceiver);
	}
}
