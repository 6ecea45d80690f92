/*
 * Runs a soak test. Awake finds the RaceControl-tagged object, or spawns one from the prefab, and
 * takes its GameManager. Start waits half a second and then starts the test with m_campaign.
 * Update aborts to the debug options scene on five or more touches or Shift+Q.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Debug/Soak Test")]
public class SoakTest : MonoBehaviour
{
	GameManager m_gameManager;
	public GameObject m_raceControlPrefab;
	public RaceCampaign m_campaign;

	void Awake()
	{
		// find or create the race control
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(raceControl == null)
		{
			raceControl = Instantiate(m_raceControlPrefab) as GameObject;
		}
		
		GameManager gameManager = raceControl.GetComponent<GameManager>();
		m_gameManager = gameManager;
	}

	IEnumerator Start()
	{
		yield return YieldCache.WaitForHalfSecond;

		if(m_gameManager != null)
		{
			m_gameManager.StartSoakTest(m_campaign, null);
		}
	}

	void OnApplicationQuit()
	{
		// Clears the shared m_aiControlHumans flag on quit, just as the abort path does.
		PersistentState.Get().m_aiControlHumans = false;
	}

	void Update()
	{
		if(Input.touchCount > 4
		   || (Input.GetKeyDown(KeyCode.Q) && Input.GetKey(KeyCode.LeftShift)))
		{
			// Without a GameManager, the abort input is ignored and this object stays.
			if(m_gameManager != null)
			{
				m_gameManager.StopAllCoroutines();

				Application.LoadLevel("OptionsScreenDebug");

				Destroy(m_gameManager.gameObject);
				PersistentState.Get().m_aiControlHumans = false;
				Destroy(gameObject);
			}
		}
	}
}
