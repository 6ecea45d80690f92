// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Graphics (draws nothing), QualitySettings, LightmapData/LightmapSettings, UnityEngine.RenderSettings, StaticBatchingUtility (marks what it would batch), GUILayer.
namespace UnityEngine
{
	public sealed class Graphics
	{
		// Puts every rendering static (shader globals, quality, lightmaps, render settings, render textures) back to its start value; for Engine.Reset.
		internal static void ResetState()
		{
			Shader.ResetState();
			RenderTexture.ResetState();
			QualitySettings.ResetState();
			LightmapSettings.lightmaps = null;
			RenderSettings.ResetState();
		}

		public static void Blit(Texture _source, RenderTexture _dest) { }
		public static void Blit(Texture _source, RenderTexture _dest, Material _mat) { }
		public static void Blit(Texture _source, RenderTexture _dest, Material _mat, int _pass) { }
		public static void Blit(Texture _source, Material _mat) { }
		public static void Blit(Texture _source, Material _mat, int _pass) { }
		public static void BlitMultiTap(Texture _source, RenderTexture _dest, Material _mat, params Vector2[] _offsets) { }
		public static void DrawMesh(Mesh _mesh, Vector3 _position, Quaternion _rotation, Material _material, int _layer) { }
		public static void DrawMesh(Mesh _mesh, Matrix4x4 _matrix, Material _material, int _layer) { }
		public static void DrawMeshNow(Mesh _mesh, Vector3 _position, Quaternion _rotation) { }
		public static void DrawMeshNow(Mesh _mesh, Vector3 _position, Quaternion _rotation, int _materialIndex) { }
		public static void DrawMeshNow(Mesh _mesh, Matrix4x4 _matrix) { }
		public static void DrawMeshNow(Mesh _mesh, Matrix4x4 _matrix, int _materialIndex) { }
		public static void DrawTexture(Rect _screenRect, Texture _texture) { }
	}

	public sealed class QualitySettings : Object
	{
		static readonly string[] s_names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_level = 3;
		static int s_antiAliasing;
		static int s_vSyncCount = 1;
		static int s_masterTextureLimit;
		static int s_pixelLightCount = 2;
		static float s_shadowDistance = 40.0f;
		static float s_lodBias = 1.0f;
		static int s_maximumLODLevel;

		QualitySettings()
		{
		}

		internal static void ResetState()
		{
			s_level = 3;
			s_antiAliasing = 0;
			s_vSyncCount = 1;
			s_masterTextureLimit = 0;
			s_pixelLightCount = 2;
			s_shadowDistance = 40.0f;
			s_lodBias = 1.0f;
			s_maximumLODLevel = 0;
		}

		public static string[] names { get { return (string[])s_names.Clone(); } }
		public static int GetQualityLevel() { return s_level; }
		public static void SetQualityLevel(int _index) { SetQualityLevel(_index, true); }

		public static void SetQualityLevel(int _index, bool _applyExpensiveChanges)
		{
			if (_index >= 0 && _index < s_names.Length)
				s_level = _index;
		}

		public static void IncreaseLevel() { SetQualityLevel(s_level + 1); }
		public static void DecreaseLevel() { SetQualityLevel(s_level - 1); }

		public static int antiAliasing { get { return s_antiAliasing; } set { s_antiAliasing = value; } }
		public static int vSyncCount { get { return s_vSyncCount; } set { s_vSyncCount = value; } }
		public static int masterTextureLimit { get { return s_masterTextureLimit; } set { s_masterTextureLimit = value; } }
		public static int pixelLightCount { get { return s_pixelLightCount; } set { s_pixelLightCount = value; } }
		public static float shadowDistance { get { return s_shadowDistance; } set { s_shadowDistance = value; } }
		public static float lodBias { get { return s_lodBias; } set { s_lodBias = value; } }
		public static int maximumLODLevel { get { return s_maximumLODLevel; } set { s_maximumLODLevel = value; } }
	}

	public sealed class LightmapData
	{
		Texture2D m_lightmapFar;
		Texture2D m_lightmapNear;

		public Texture2D lightmapFar { get { return m_lightmapFar; } set { m_lightmapFar = value; } }
		public Texture2D lightmapNear { get { return m_lightmapNear; } set { m_lightmapNear = value; } }
	}

	public sealed class LightmapSettings : Object
	{
		static LightmapData[] s_lightmaps = new LightmapData[0];

		LightmapSettings()
		{
		}

		public static LightmapData[] lightmaps
		{
			get { return (LightmapData[])s_lightmaps.Clone(); }
			set { s_lightmaps = value == null ? new LightmapData[0] : (LightmapData[])value.Clone(); }
		}
	}

	public sealed class RenderSettings : Object
	{
		static bool s_fog;
		static Color s_fogColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		static float s_fogDensity = 0.01f;
		static float s_fogStartDistance;
		static float s_fogEndDistance = 300.0f;
		static Color s_ambientLight = new Color(0.2f, 0.2f, 0.2f, 1.0f);
		static float s_haloStrength = 0.5f;
		static float s_flareStrength = 1.0f;
		static Material s_skybox;

		RenderSettings()
		{
		}

		internal static void ResetState()
		{
			s_fog = false;
			s_fogColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
			s_fogDensity = 0.01f;
			s_fogStartDistance = 0.0f;
			s_fogEndDistance = 300.0f;
			s_ambientLight = new Color(0.2f, 0.2f, 0.2f, 1.0f);
			s_haloStrength = 0.5f;
			s_flareStrength = 1.0f;
			s_skybox = null;
		}

		public static bool fog { get { return s_fog; } set { s_fog = value; } }
		public static Color fogColor { get { return s_fogColor; } set { s_fogColor = value; } }
		public static float fogDensity { get { return s_fogDensity; } set { s_fogDensity = value; } }
		public static float fogStartDistance { get { return s_fogStartDistance; } set { s_fogStartDistance = value; } }
		public static float fogEndDistance { get { return s_fogEndDistance; } set { s_fogEndDistance = value; } }
		public static Color ambientLight { get { return s_ambientLight; } set { s_ambientLight = value; } }
		public static float haloStrength { get { return s_haloStrength; } set { s_haloStrength = value; } }
		public static float flareStrength { get { return s_flareStrength; } set { s_flareStrength = value; } }
		public static Material skybox { get { return s_skybox; } set { s_skybox = value; } }
	}

	// Nothing is drawn, so nothing is combined: the renderers that would be batched (a MeshRenderer beside a MeshFilter
	// with a mesh) are only marked isPartOfStaticBatch.
	public sealed class StaticBatchingUtility
	{
		public static void Combine(GameObject _staticBatchRoot)
		{
			foreach (MeshFilter filter in _staticBatchRoot.GetComponentsInChildren<MeshFilter>())
				Mark(filter.gameObject);
		}

		public static void Combine(GameObject[] _gos, GameObject _staticBatchRoot)
		{
			foreach (GameObject go in _gos)
				if (go != null)
					Mark(go);
		}

		static void Mark(GameObject _go)
		{
			MeshFilter filter = _go.GetComponent<MeshFilter>();
			MeshRenderer renderer = _go.GetComponent<MeshRenderer>();
			if (filter != null && filter.sharedMesh != null && renderer != null)
				renderer.m_isPartOfStaticBatch = true;
		}
	}

	public sealed class GUILayer : Behaviour
	{
	}
}
