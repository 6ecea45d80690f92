using UnityEngine;

//- A shared clock for PipeGUI_Pulse components, so that a row of items pulses together
//- (each item can lag the one before it by m_stagger seconds)
[AddComponentMenu("GUI/PipeGUI/Pulse Sync")]
public class PipeGUI_PulseSync : MonoBehaviour
{
	//-----------------------------------------
	//- Private Member Variables 
	private float m_startTime;

	//-----------------------------------------	
	//- Public Member Variables 
	public float m_period = 1.0f;
	public float m_stagger = 0.0f;

	//-----------------------------------------
	//- MonoBehaviour Wrapper Functions 
	private void Awake()
	{
		m_startTime = Time.realtimeSinceStartup;
	}

	//- Game Interface
	//- Position in the pulse cycle (0 to 1) of the item at _index
	public float GetPhase(int _index)
	{
		float time = Time.realtimeSinceStartup - m_startTime - _index * m_stagger;
		return Mathf.Repeat(time / Mathf.Max(m_period, 0.001f), 1.0f);
	}
}
