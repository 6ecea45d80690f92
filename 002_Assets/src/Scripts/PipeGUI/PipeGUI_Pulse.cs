using UnityEngine;

//- Pulses the scale of its transform while enabled, on its own clock or on a PipeGUI_PulseSync
[AddComponentMenu("GUI/PipeGUI/Pulse")]
public class PipeGUI_Pulse : MonoBehaviour
{
	//-----------------------------------------
	//- Private Member Variables 
	private Transform			m_transform;
	private Vector3				m_baseScale;
	private PipeGUI_PulseSync	m_sync;
	private int					m_syncIndex;
	private float				m_startTime;

	//-----------------------------------------	
	//- Public Member Variables 
	public float m_period = 1.0f;
	public float m_scale = 0.1f;

	//-----------------------------------------
	//- MonoBehaviour Wrapper Functions 
	private void Awake()
	{
		m_transform = transform;
		m_baseScale = m_transform.localScale;
	}

	private void OnEnable()
	{
		m_startTime = Time.realtimeSinceStartup;
	}

	private void OnDisable()
	{
		if (m_transform != null)
		{
			m_transform.localScale = m_baseScale;
		}
	}

	private void Update()
	{
		float phase;
		if (m_sync != null)
		{
			phase = m_sync.GetPhase(m_syncIndex);
		}
		else
		{
			phase = Mathf.Repeat((Time.realtimeSinceStartup - m_startTime) / Mathf.Max(m_period, 0.001f), 1.0f);
		}
		float pulse = 0.5f - 0.5f * Mathf.Cos(phase * 2.0f * Mathf.PI);
		m_transform.localScale = m_baseScale * (1.0f + m_scale * pulse);
	}

	//- Game Interface
	public void SetSync(PipeGUI_PulseSync _sync, int _index)
	{
		m_sync = _sync;
		m_syncIndex = _index;
	}
}
