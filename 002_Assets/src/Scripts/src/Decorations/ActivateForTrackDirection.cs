using UnityEngine;

//
// Activates the decorations associated with our expected track direction.
// Assumes the original prefab is created in its forward direction, and
// both directions are children of this transform.
//
public class ActivateForTrackDirection : MonoBehaviour
{
	/// <summary>
	/// Set only by OnReverseTrack, which must run before Start to take effect.
	/// </summary>
	bool m_reverseTrack = false;

	public bool m_recursiveActivate = true;

	private void Start()
	{
		string activateName = m_reverseTrack ? "Reverse" : "Forward";
		string deactivateName = !m_reverseTrack ? "Reverse" : "Forward";

		Transform activateTransform = transform.FindChild(activateName);
		if (activateTransform != null)
		{
			if (m_recursiveActivate)
			{
				// Turning the subtree off first makes every object, including ones already active,
				// go through enable again.
				activateTransform.gameObject.SetActiveRecursively(false);
				activateTransform.gameObject.SetActiveRecursively(true);
			}
			else
			{
				activateTransform.gameObject.active = true;
			}
		}

		Transform deactivateTransform = transform.FindChild(deactivateName);
		if (deactivateTransform != null)
		{
			deactivateTransform.gameObject.SetActiveRecursively(false);
		}
	}

	public void OnReverseTrack()
	{
		m_reverseTrack = true;
	}
}
