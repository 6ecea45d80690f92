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
		public static void BlitMultiTap(Texture _source, RenderTexture _dest, Material _mat, params Vector2[] _offsets) { }
		public static void DrawMeshNow(Mesh _mesh, Matrix4x4 _matrix) { }
	}

	public sealed class QualitySettings : Object
	{
		static int s_antiAliasing;
		static int s_vSyncCount = 1;

		QualitySettings()
		{
		}

		internal static void ResetState()
		{
			s_antiAliasing = 0;
			s_vSyncCount = 1;
		}

		public static int antiAliasing { get { return s_antiAliasing; } set { s_antiAliasing = value; } }
		public static int vSyncCount { get { return s_vSyncCount; } set { s_vSyncCount = value; } }
	}

	public sealed class LightmapData
	{
		Texture2D m_lightmapFar;

		public Texture2D lightmapFar { get { return m_lightmapFar; } set { m_lightmapFar = value; } }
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
		static Color s_ambientLight = new Color(0.2f, 0.2f, 0.2f, 1.0f);

		RenderSettings()
		{
		}

		internal static void ResetState()
		{
			s_ambientLight = new Color(0.2f, 0.2f, 0.2f, 1.0f);
		}

		public static Color ambientLight { get { return s_ambientLight; } set { s_ambientLight = value; } }
	}

	// Nothing is drawn, so nothing is combined: the renderers that would be batched (a MeshRenderer beside a MeshFilter
	// with a mesh) are only marked isPartOfStaticBatch.
	public sealed class StaticBatchingUtility
	{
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
