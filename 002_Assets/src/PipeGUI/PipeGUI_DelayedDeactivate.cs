/*
 * Waits two frames after Start begins, then deactivates this object and its children.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_DelayedDeactivate : MonoBehaviour
{
	IEnumerator Start()
	{
		yield return null;
		yield return null;
		
		gameObject.SetActiveRecursively(false);
	}
}
