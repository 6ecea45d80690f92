using UnityEngine;

public class PlayableArea : MonoBehaviour
{
	public float m_1pCameraTilt = 10.0f;
	public float m_lookAheadScale = 1.0f;

	/// <summary>
	/// Only yaw is kept, so the zone stays level whatever tilt it was placed with.
	/// </summary>
	void Awake()
	{
		// Remove pitch and roll bank from zone rotation
		transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
	}
	
}
