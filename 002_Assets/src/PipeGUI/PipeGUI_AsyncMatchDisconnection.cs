/*
 * Returns the game to the previous screen when a turn-based match reports a disconnection. Start
 * finds the RaceControl object and subscribes to the match manager's disconnect event, and
 * OnDestroy unsubscribes. OnDisconnected clears the game manager reference after calling GoBack,
 * so later disconnect events do nothing.
 */
using UnityEngine;

public class PipeGUI_AsyncMatchDisconnection : MonoBehaviour
{
	private GameManager									m_gameManager;
	private TurnBasedMatchManager						m_turnBasedMatchManager;

	//
	// MonoBehaviour functions
	//
	
	void Start()
	{	
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(raceControl != null)
		{
			m_gameManager = raceControl.GetComponent<GameManager>();
			m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
			if(m_turnBasedMatchManager != null)
			{
				m_turnBasedMatchManager.OnDisconnectedEvent += OnDisconnected;
			}
		}
	}
	
	void OnDestroy()
	{
		if(m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnDisconnectedEvent -= OnDisconnected;
		}
	}
	
	void OnDisconnected()
	{
		// give the rest of the UI chance to close
		if(m_gameManager != null)
		{
			m_gameManager.GoBack();
			m_gameManager = null;
		}
	}
}
