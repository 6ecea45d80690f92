using System.Collections;
using UnityEngine;

// A passing slow motion: time slows to _timeScale over _blendInTime seconds, then returns to normal speed
// over _blendOutTime seconds (both in real seconds, not slowed ones). It goes through TimeEx.TimeScale so
// that pausing during it still stops time. A new call restarts it from the current speed.
[AddComponentMenu("Gameplay/Slow Motion")]
public class SlowMotion : MonoBehaviour
{
	private float m_timeScale;
	private float m_blendInTime;
	private float m_blendOutTime;
	private bool m_running;

	//=========================================================================
	public static void DoSlowMotion(GameObject _gameObject, float _timeScale, float _blendInTime, float _blendOutTime)
	{
		SlowMotion slowMotion = _gameObject.GetComponent<SlowMotion>();
		if (slowMotion == null)
		{
			slowMotion = _gameObject.AddComponent<SlowMotion>();
		}
		slowMotion.Begin(_timeScale, _blendInTime, _blendOutTime);
	}

	//=========================================================================
	private void Begin(float _timeScale, float _blendInTime, float _blendOutTime)
	{
		m_timeScale = _timeScale;
		m_blendInTime = _blendInTime;
		m_blendOutTime = _blendOutTime;

		StopAllCoroutines();
		m_running = true;
		StartCoroutine(Run());
	}

	//=========================================================================
	private IEnumerator Run()
	{
		float startScale = TimeEx.TimeScale;

		float elapsed = 0.0f;
		while (elapsed < m_blendInTime)
		{
			TimeEx.TimeScale = Mathf.Lerp(startScale, m_timeScale, elapsed / m_blendInTime);
			yield return null;
			elapsed += UnscaledDeltaTime();
		}
		TimeEx.TimeScale = m_timeScale;

		elapsed = 0.0f;
		while (elapsed < m_blendOutTime)
		{
			TimeEx.TimeScale = Mathf.Lerp(m_timeScale, 1.0f, elapsed / m_blendOutTime);
			yield return null;
			elapsed += UnscaledDeltaTime();
		}

		TimeEx.TimeScale = 1.0f;
		m_running = false;
	}

	//=========================================================================
	// The frame's time in real seconds; nothing while the game is paused.
	private static float UnscaledDeltaTime()
	{
		return (Time.timeScale > 0.0f) ? Time.deltaTime / Time.timeScale : 0.0f;
	}

	//=========================================================================
	void OnDisable()
	{
		// Never leave the game slowed down.
		if (m_running)
		{
			m_running = false;
			StopAllCoroutines();
			TimeEx.TimeScale = 1.0f;
		}
	}
}
