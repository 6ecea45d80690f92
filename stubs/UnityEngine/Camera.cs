// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Camera (settings kept, real projection maths from its transform; nothing is rendered).
using System;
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
		float m_nearClipPlane = 0.3f;
		float m_farClipPlane = 1000.0f;
		bool m_orthographic;
		float m_orthographicSize = 5.0f;
		float m_aspect = -1.0f;
		Rect m_rect = new Rect(0, 0, 1, 1);
		float m_depth;
		int m_cullingMask = -1;
		CameraClearFlags m_clearFlags = CameraClearFlags.Skybox;
		Color m_backgroundColor = new Color(49.0f / 255.0f, 77.0f / 255.0f, 121.0f / 255.0f, 5.0f / 255.0f);
		RenderTexture m_targetTexture;
		bool m_useOcclusionCulling = true;
		float[] m_layerCullDistances = new float[32];

		public float fieldOfView { get { return m_fieldOfView; } set { m_fieldOfView = value; } }
		public float fov { get { return m_fieldOfView; } set { m_fieldOfView = value; } }
		public float nearClipPlane { get { return m_nearClipPlane; } set { m_nearClipPlane = value; } }
		public float near { get { return m_nearClipPlane; } set { m_nearClipPlane = value; } }
		public float farClipPlane { get { return m_farClipPlane; } set { m_farClipPlane = value; } }
		public float far { get { return m_farClipPlane; } set { m_farClipPlane = value; } }
		public bool orthographic { get { return m_orthographic; } set { m_orthographic = value; } }
		public bool isOrthoGraphic { get { return m_orthographic; } set { m_orthographic = value; } }
		public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }
		public float depth { get { return m_depth; } set { m_depth = value; } }
		public int cullingMask { get { return m_cullingMask; } set { m_cullingMask = value; } }
		public CameraClearFlags clearFlags { get { return m_clearFlags; } set { m_clearFlags = value; } }
		public Color backgroundColor { get { return m_backgroundColor; } set { m_backgroundColor = value; } }
		public RenderTexture targetTexture { get { return m_targetTexture; } set { m_targetTexture = value; } }
		public bool useOcclusionCulling { get { return m_useOcclusionCulling; } set { m_useOcclusionCulling = value; } }
		public float[] layerCullDistances { get { return (float[])m_layerCullDistances.Clone(); } set { m_layerCullDistances = (float[])value.Clone(); } }

		public Rect rect
		{
			get { return m_rect; }
			set { m_rect = value; }
		}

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

		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }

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

		public void ResetAspect()
		{
			m_aspect = -1.0f;
		}

		public void CopyFrom(Camera _other)
		{
			m_fieldOfView = _other.m_fieldOfView;
			m_nearClipPlane = _other.m_nearClipPlane;
			m_farClipPlane = _other.m_farClipPlane;
			m_orthographic = _other.m_orthographic;
			m_orthographicSize = _other.m_orthographicSize;
			m_aspect = _other.m_aspect;
			m_rect = _other.m_rect;
			m_depth = _other.m_depth;
			m_cullingMask = _other.m_cullingMask;
			m_clearFlags = _other.m_clearFlags;
			m_backgroundColor = _other.m_backgroundColor;
			m_targetTexture = _other.m_targetTexture;
			m_useOcclusionCulling = _other.m_useOcclusionCulling;
			m_layerCullDistances = (float[])_other.m_layerCullDistances.Clone();
			transform.position = _other.transform.position;
			transform.rotation = _other.transform.rotation;
			gameObject.layer = _other.gameObject.layer;
		}

		public void Render()
		{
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

		public static int allCamerasCount { get { return allCameras.Length; } }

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

		public static Camera current { get { return null; } }

		//=== Projection: the camera looks down +Z of its transform (position and rotation, as Unity's view matrix).

		float HalfHeightAt(float _z)
		{
			return m_orthographic ? m_orthographicSize : (float)Math.Tan(m_fieldOfView * Math.PI / 360.0) * _z;
		}

		public Vector3 WorldToViewportPoint(Vector3 _position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (_position - transform.position);
			float halfHeight = HalfHeightAt(local.z);
			float halfWidth = halfHeight * aspect;
			if (halfHeight == 0.0f || halfWidth == 0.0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(0.5f + 0.5f * local.x / halfWidth, 0.5f + 0.5f * local.y / halfHeight, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 _position)
		{
			float halfHeight = HalfHeightAt(_position.z);
			float halfWidth = halfHeight * aspect;
			Vector3 local = new Vector3((_position.x * 2.0f - 1.0f) * halfWidth, (_position.y * 2.0f - 1.0f) * halfHeight, _position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 _position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + _position.x * r.width, r.y + _position.y * r.height, _position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 _position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0 ? (_position.x - r.x) / r.width : 0, r.height != 0 ? (_position.y - r.y) / r.height : 0, _position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 _position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(_position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 _position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(_position));
		}

		public Ray ViewportPointToRay(Vector3 _position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(_position.x, _position.y, m_nearClipPlane));
			Vector3 direction = m_orthographic ? transform.rotation * Vector3.forward : (origin - transform.position);
			return new Ray(origin, direction.normalized);
		}

		public Ray ScreenPointToRay(Vector3 _position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(_position));
		}
	}
}
