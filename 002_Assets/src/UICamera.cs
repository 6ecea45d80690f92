using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("GUI/UI Camera")]
public class UICamera : MonoBehaviour
{	
	// Use this for initialization
	void Start ()
	{
		if (SystemInfo.supportsImageEffects)
		{
			gameObject.AddComponent<ScreenCapture>();
		}
		
		// With only one camera there is nothing to layer over or conflict with.
		if (Camera.allCameras.Length > 1)
		{
			GameObject[] cameras = GameObject.FindGameObjectsWithTag("MainCamera");
			
			if (cameras != null)
			{
				int numNonRenderTexture = 0;
				for(int i = 0; i < cameras.Length; i++)
				{
					if (cameras[i].camera.targetTexture == null)
					{
						numNonRenderTexture++;
					}
				}
				
				// When more than one MainCamera-tagged camera draws to the screen, this one keeps
				// what they drew instead of clearing it.
				if (numNonRenderTexture > 1)
				{
					camera.clearFlags = CameraClearFlags.Nothing;
				}
	
				if (cameras.Length > 1)
				{
					this.gameObject.tag = "Untagged"; // otherwise we end up with two main cameras, which Unity doesn't really like (it picks one and renders that, which isn't what you want)
				}
			}
		}
	}
}
