// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Light, keeping its settings (nothing is lit).
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		Color m_color = Color.white;
		float m_intensity = 1.0f;
		float m_range = 10.0f;
		float m_spotAngle = 30.0f;

		public Color color { get { return m_color; } set { m_color = value; } }
		public float intensity { get { return m_intensity; } set { m_intensity = value; } }
		public float range { get { return m_range; } set { m_range = value; } }
		public float spotAngle { get { return m_spotAngle; } set { m_spotAngle = value; } }
	}
}
