using UnityEngine;

[AddComponentMenu("Camera/Static Camera")]
public class StaticCamera : MainCamera
{
	private PlayableArea m_playableArea;
	/// <summary>
	/// Starts at 0, so the first Update that finds a playable area positions the camera.
	/// </summary>
	private float m_lastAspect;

	private void Start()
	{
		// Cache our playable area by just searching for the object
		var obj = GameObject.FindGameObjectWithTag("PlayableArea");
		if (obj != null)
		{
			m_playableArea = obj.GetComponent<PlayableArea>();
		}
	}

	private void Update()
	{
		if (m_playableArea != null)
		{
			var camera = this.camera;

			// Monitors aspect changes so we can readjust the camera position correctly 
			if (m_lastAspect != camera.aspect)
			{
				// Update our camera position to match the playable area aspect ratio
				var tm = this.transform;
				// The playable area's local scale is used as the size of the bounds.
				var bounds = new Bounds(m_playableArea.transform.position, m_playableArea.transform.localScale);
				var distance = CameraUtils.CalculateDistanceToBounds(bounds, Vector3.up, camera, 1.0f, 1000.0f);

				tm.position = bounds.center + Vector3.up * distance;
				tm.LookAt(bounds.center, Vector3.forward);
				// This two-argument RotateAround takes radians, hence Deg2Rad.
				tm.RotateAround(Vector3.up, m_playableArea.transform.eulerAngles.y * Mathf.Deg2Rad);

				m_lastAspect = camera.aspect;
			}
		}
	}
}
