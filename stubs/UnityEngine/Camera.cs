// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Camera (settings kept; nothing is rendered).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public sealed class Camera : Behaviour
	{
		float m_fieldOfView = 60.0f;
		bool m_orthographic;
		float m_aspect = -1.0f;
		Rect m_rect = new Rect(0, 0, 1, 1);
		float m_depth;
		int m_cullingMask = -1;
		CameraClearFlags m_clearFlags = CameraClearFlags.Skybox;
		Color m_backgroundColor = new Color(49.0f / 255.0f, 77.0f / 255.0f, 121.0f / 255.0f, 5.0f / 255.0f);
		RenderTexture m_targetTexture;

		public float fieldOfView { get { return m_fieldOfView; } set { m_fieldOfView = value; } }
		public float fov { get { return m_fieldOfView; } set { m_fieldOfView = value; } }
		public bool orthographic { get { return m_orthographic; } set { m_orthographic = value; } }
		public float depth { get { return m_depth; } set { m_depth = value; } }
		public int cullingMask { get { return m_cullingMask; } set { m_cullingMask = value; } }
		public CameraClearFlags clearFlags { get { return m_clearFlags; } set { m_clearFlags = value; } }
		public Color backgroundColor { get { return m_backgroundColor; } set { m_backgroundColor = value; } }
		public RenderTexture targetTexture { get { return m_targetTexture; } set { m_targetTexture = value; } }

		// The size of what the camera draws into: its target texture, else the screen.
		float TargetWidth { get { return m_targetTexture != null ? m_targetTexture.width : Screen.width; } }
		float TargetHeight { get { return m_targetTexture != null ? m_targetTexture.height : Screen.height; } }

		public Rect pixelRect
		{
			get { return new Rect(m_rect.x * TargetWidth, m_rect.y * TargetHeight, m_rect.width * TargetWidth, m_rect.height * TargetHeight); }
			set
			{
				float w = TargetWidth, h = TargetHeight;
				if (w > 0 && h > 0)
					m_rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public float aspect
		{
			get
			{
				if (m_aspect > 0.0f)
					return m_aspect;
				Rect r = pixelRect;
				return r.height > 0 ? r.width / r.height : 1.0f;
			}
			set { m_aspect = value; }
		}

		public void CopyFrom(Camera _other)
		{
			m_fieldOfView = _other.m_fieldOfView;
			m_orthographic = _other.m_orthographic;
			m_aspect = _other.m_aspect;
			m_rect = _other.m_rect;
			m_depth = _other.m_depth;
			m_cullingMask = _other.m_cullingMask;
			m_clearFlags = _other.m_clearFlags;
			m_backgroundColor = _other.m_backgroundColor;
			m_targetTexture = _other.m_targetTexture;
			transform.position = _other.transform.position;
			transform.rotation = _other.transform.rotation;
			gameObject.layer = _other.gameObject.layer;
		}

		// The cameras in the scene, enabled and active, in the order the scene returns them.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
				{
					Camera camera = o as Camera;
					if (camera != null && camera.enabled)
						cameras.Add(camera);
				}
				return cameras.ToArray();
			}
		}

		public static Camera main
		{
			get
			{
				foreach (Camera camera in allCameras)
					if (camera.gameObject.tag == "MainCamera")
						return camera;
				return null;
			}
		}
	}
}
