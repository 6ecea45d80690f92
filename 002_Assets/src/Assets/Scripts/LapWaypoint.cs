using UnityEngine;

// No longer used, but track geo still uses it to guide track snapshots.
public class LapWaypoint : MonoBehaviour
{
	// Ordinal position in local cyclic sequence (N-1 = end of loop)
	public int m_sequence = 0;

	void Start()
	{
		// Passing this lets the log entry point at the object.
		Debug.LogWarning( "LapWaypoint is obselete", this );
	}
}
