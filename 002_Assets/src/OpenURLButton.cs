/*
 * Opens the URL held in m_url with the system's URL handler.
 */
using UnityEngine;

public class OpenURLButton : MonoBehaviour
{
	public string	m_url = null;

	public void OpenURL()
	{
		Application.OpenURL( m_url );
	}
}
