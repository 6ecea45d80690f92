// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Material and Shader, keeping the properties and globals set on them.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, Vector4> s_globalVectors = new Dictionary<string, Vector4>();
		static readonly Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();
		static readonly Dictionary<string, Texture> s_globalTextures = new Dictionary<string, Texture>();
		static readonly HashSet<string> s_keywords = new HashSet<string>();
		static int s_globalMaximumLOD = int.MaxValue;

		Shader()
		{
		}

		internal static void ResetState()
		{
			s_shaders.Clear();
			s_globalVectors.Clear();
			s_globalFloats.Clear();
			s_globalTextures.Clear();
			s_keywords.Clear();
			s_globalMaximumLOD = int.MaxValue;
		}

		public static Shader Find(string _name)
		{
			Shader shader;
			if (!s_shaders.TryGetValue(_name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = _name;
				s_shaders[_name] = shader;
			}
			return shader;
		}

		public bool isSupported { get { return true; } }
		public int renderQueue { get { return 2000; } }

		public static int globalMaximumLOD { get { return s_globalMaximumLOD; } set { s_globalMaximumLOD = value; } }

		public static void WarmupAllShaders()
		{
		}

		public static void EnableKeyword(string _keyword) { s_keywords.Add(_keyword); }
		public static void DisableKeyword(string _keyword) { s_keywords.Remove(_keyword); }
		public static bool IsKeywordEnabled(string _keyword) { return s_keywords.Contains(_keyword); }

		public static void SetGlobalColor(string _propertyName, Color _color) { s_globalVectors[_propertyName] = Material.ToVector(_color); }
		public static void SetGlobalVector(string _propertyName, Vector4 _vec) { s_globalVectors[_propertyName] = _vec; }

		public static Vector4 GetGlobalVector(string _propertyName)
		{
			Vector4 v;
			return s_globalVectors.TryGetValue(_propertyName, out v) ? v : new Vector4(0, 0, 0, 0);
		}
	}

	public class Material : Object
	{
		const string c_color = "_Color";
		const string c_mainTex = "_MainTex";

		Shader m_shader;
		int m_renderQueue = -1;
		Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector4> m_textureScaleOffsets = new Dictionary<string, Vector4>();
		internal Renderer m_instanceOwner;

		public Material(Shader _shader)
		{
			m_shader = _shader;
			name = "";
		}

		public Material(Material _source)
		{
			name = _source.name;
			CopyPropertiesFromMaterial(_source);
		}

		internal static Vector4 ToVector(Color _c) { return new Vector4(_c.r, _c.g, _c.b, _c.a); }
		internal static Color ToColor(Vector4 _v) { return new Color(_v.x, _v.y, _v.z, _v.w); }

		public Shader shader { get { return m_shader; } set { m_shader = value; } }

		public int renderQueue
		{
			get { return m_renderQueue >= 0 ? m_renderQueue : (m_shader != null ? m_shader.renderQueue : 2000); }
			set { m_renderQueue = value; }
		}

		public Color color
		{
			get { return HasProperty(c_color) ? GetColor(c_color) : Color.white; }
			set { SetColor(c_color, value); }
		}

		public Texture mainTexture { get { return GetTexture(c_mainTex); } set { SetTexture(c_mainTex, value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset(c_mainTex); } set { SetTextureOffset(c_mainTex, value); } }

		public bool HasProperty(string _propertyName)
		{
			return m_vectors.ContainsKey(_propertyName) || m_floats.ContainsKey(_propertyName) || m_textures.ContainsKey(_propertyName);
		}

		public void SetColor(string _propertyName, Color _color) { m_vectors[_propertyName] = ToVector(_color); }
		public Color GetColor(string _propertyName) { return ToColor(GetVector(_propertyName)); }
		public void SetVector(string _propertyName, Vector4 _vector) { m_vectors[_propertyName] = _vector; }

		public Vector4 GetVector(string _propertyName)
		{
			Vector4 v;
			return m_vectors.TryGetValue(_propertyName, out v) ? v : new Vector4(0, 0, 0, 0);
		}

		public void SetFloat(string _propertyName, float _value) { m_floats[_propertyName] = _value; }

		public float GetFloat(string _propertyName)
		{
			float f;
			return m_floats.TryGetValue(_propertyName, out f) ? f : 0.0f;
		}

		public void SetTexture(string _propertyName, Texture _texture) { m_textures[_propertyName] = _texture; }

		public Texture GetTexture(string _propertyName)
		{
			Texture t;
			return m_textures.TryGetValue(_propertyName, out t) ? t : null;
		}

		Vector4 GetScaleOffset(string _propertyName)
		{
			Vector4 v;
			return m_textureScaleOffsets.TryGetValue(_propertyName, out v) ? v : new Vector4(1, 1, 0, 0);
		}

		public void SetTextureOffset(string _propertyName, Vector2 _offset)
		{
			Vector4 v = GetScaleOffset(_propertyName);
			m_textureScaleOffsets[_propertyName] = new Vector4(v.x, v.y, _offset.x, _offset.y);
		}

		public Vector2 GetTextureOffset(string _propertyName)
		{
			Vector4 v = GetScaleOffset(_propertyName);
			return new Vector2(v.z, v.w);
		}

		public bool SetPass(int _pass)
		{
			return true;
		}

		public void CopyPropertiesFromMaterial(Material _mat)
		{
			m_shader = _mat.m_shader;
			m_renderQueue = _mat.m_renderQueue;
			m_vectors = new Dictionary<string, Vector4>(_mat.m_vectors);
			m_floats = new Dictionary<string, float>(_mat.m_floats);
			m_textures = new Dictionary<string, Texture>(_mat.m_textures);
			m_textureScaleOffsets = new Dictionary<string, Vector4>(_mat.m_textureScaleOffsets);
		}
	}
}
