using UnityEngine;


[AddComponentMenu("Debug/In Game FPS Display")]
[RequireComponent(typeof(SpriteText))]
public class InGameFPSDisplay : MonoBehaviour
{
	SpriteText m_text;

	/// <summary>
	/// Seconds of unscaled real time between refreshes.
	/// </summary>
	public float updateInterval = 1.0f;
	private float startTime;
	private int frames;

	void Start()
	{
		m_text = GetComponent<SpriteText>();
		startTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		// HACK: Since TextSprites don't work in stereo rendering currently, get
		// the first UI camera and use it if this instance isn't actually null.
		if(UIManager.Exists() && UIManager.instance.uiCameras.Length > 0)
		{
			Camera uiCamera = UIManager.instance.uiCameras[0].camera;
			// Assigned only when it changes, to avoid resetting it every frame.
			if(uiCamera != m_text.RenderCamera)
			{
				m_text.RenderCamera = uiCamera;
			}
		}

		++frames;

		if (Time.realtimeSinceStartup - startTime > updateInterval)
		{
			float elapsed = Time.realtimeSinceStartup - startTime;
			// Example: 45 frames over 1.5 s gives 30.0, which is shown green.
			float fps = frames / elapsed;

			string message = string.Format("{0:F1}", fps);

			// Below 10 is red, 10 up to 30 is yellow, and 30 or more is green.
			if (fps < 10.0f) 
				m_text.color = Color.red;
			else if (fps < 30.0f)
				m_text.color = Color.yellow;
			else
				m_text.color = Color.green;

			m_text.Text = message;
			frames = 0;
			startTime = Time.realtimeSinceStartup;
			
		}
	}
}
