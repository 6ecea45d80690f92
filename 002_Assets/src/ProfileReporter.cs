/*
 * Survives scene loads and runs an endless coroutine that only waits for the end of each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Debug/Profile Reporter")]
class ProfileReporter : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(this);

		StartCoroutine(UpdateLoop());
	}
	
	IEnumerator UpdateLoop()
	{
		for (; ; )
		{
			yield return YieldCache.WaitForEndOfFrame;
		}
	}
}
