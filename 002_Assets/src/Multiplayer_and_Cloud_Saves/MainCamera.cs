/*
 * Keeps the scene's main Camera and its Transform in static fields so callers avoid repeated
 * lookups: Awake stores this object's camera, the Get and Transform getters fall back to
 * Camera.main when the cache is empty, and OnDestroy or Refresh clear the cache.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MainCamera : MonoBehaviour
{
	private static Camera s_camera;
	private static Transform s_transform;

	public static Camera Get
	{
		get
		{
			if (s_camera == null)
			{
				s_camera = Camera.main;
				if (s_camera != null)
				{
					s_transform = s_camera.transform;
				}
			}
			return s_camera;
		}
	}

	public static Transform Transform
	{
		get
		{
			// Only s_camera is tested, so a missing transform is filled in again only when the
			// camera itself is uncached.
			if (s_camera == null)
			{
				s_camera = Camera.main;
				if (s_camera != null)
				{
					s_transform = s_camera.transform;
				}
			}

			return s_transform;
		}
	}

	protected void Awake()
	{
		s_camera = camera;
		s_transform = s_camera.transform;
	}

	protected void OnDestroy()
	{
		if (s_camera == this)
		{
			s_camera = null;
			s_transform = null;
		}
	}

	protected void Refresh()
	{
		s_camera = null;
		s_transform = null;
	}
}
