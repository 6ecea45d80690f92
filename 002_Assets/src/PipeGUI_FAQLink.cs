/*
 * Points the required web-link button at the FAQ address from AppSettings when it starts.
 */
using UnityEngine;

[RequireComponent(typeof(UIBtnWWW))]

public class PipeGUI_FAQLink : MonoBehaviour
{
	void Start()
	{
		UIBtnWWW b = GetComponent<UIBtnWWW>();
		b.URL = AppSettings.FAQURL;
	}
}
