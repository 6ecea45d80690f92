using UnityEngine;

/// <summary>
/// Holds the busy icon and loadscreen controllers.
/// </summary>
public class PersistentGUI : MonoBehaviour
{
	/// <summary>
	/// Controller for the busy icon
	/// </summary>
	public BusyIcon m_busyIcon = null;

	/// <summary>
	/// Controller for the loadscreen
	/// </summary>
	public LoadscreenManager m_loadscreen = null;

	/// <summary>
	/// Renames the object to "PersistentGUI" so it can be looked up by name.
	/// </summary>
	void Awake()
	{
		// Make sure it is easy to find
		name = this.GetType().ToString();
	}
}
