// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Light, keeping its settings (nothing is lit).
namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3,
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2,
	}

	public sealed class Light : Behaviour
	{
		LightType m_type = LightType.Point;
		Color m_color = Color.white;
		float m_intensity = 1.0f;
		float m_range = 10.0f;
		float m_spotAngle = 30.0f;
		LightShadows m_shadows = LightShadows.None;
		float m_shadowStrength = 1.0f;
		int m_cullingMask = -1;

		public LightType type { get { return m_type; } set { m_type = value; } }
		public Color color { get { return m_color; } set { m_color = value; } }
		public float intensity { get { return m_intensity; } set { m_intensity = value; } }
		public float range { get { return m_range; } set { m_range = value; } }
		public float spotAngle { get { return m_spotAngle; } set { m_spotAngle = value; } }
		public LightShadows shadows { get { return m_shadows; } set { m_shadows = value; } }
		public float shadowStrength { get { return m_shadowStrength; } set { m_shadowStrength = value; } }
		public int cullingMask { get { return m_cullingMask; } set { m_cullingMask = value; } }
	}
}
