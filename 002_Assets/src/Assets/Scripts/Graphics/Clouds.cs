/*
 * Hides this object and all its children at start when the platform settings turn clouds off.
 */
using UnityEngine;

public class Clouds : MonoBehaviour
{
	void Start()
	{
		if(!PlatformSettings.EnableClouds)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
