/*
 * Sets the required web-link button's address from AppSettings.CMGURL when it starts.
 */
using UnityEngine;

[RequireComponent(typeof(UIBtnWWW))]

public class PipeGUI_SYVOLIALink : MonoBehaviour
{
	void Start()
	{
		UIBtnWWW b = GetComponent<UIBtnWWW>();
		b.URL = AppSettings.CMGURL;
	}
}
