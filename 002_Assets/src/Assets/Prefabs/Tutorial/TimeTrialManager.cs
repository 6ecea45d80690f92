/*
 * Turns on the race manager's timer in Start if a RaceManager is found on the object tagged
 * "RaceControl"; otherwise it does nothing.
 */
using UnityEngine;

//Specialised for time trial events.
[AddComponentMenu("Gameplay/Time Trial/Manager")]
public class TimeTrialManager : MonoBehaviour
{	
	#region member_data
	RaceManager						m_raceManager;
	#endregion
	
	#region member_functions	
	void Start ()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if(m_raceManager != null)
		{			
			m_raceManager.EnableTimer = true;
		}
	}
	
	void OnDestroy()
	{
	}
	#endregion
}
