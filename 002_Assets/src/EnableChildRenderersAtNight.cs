/*
 * At start, enables every renderer on this object and its active children, but only when scene
 * render settings mark night.
 */
using UnityEngine;

public class EnableChildRenderersAtNight : MonoBehaviour
{
	void Start()
	{
		if (SceneSettings.RenderSettings.m_night)
		{
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; ++i)
			{
				renderers[i].enabled = true;
			}
		}
	}
}
