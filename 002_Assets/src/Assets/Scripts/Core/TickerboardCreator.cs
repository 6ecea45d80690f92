/*
 * Spawns the tickerboard prefab as a child of this object; the parent is set before the new
 * object's Start runs, so a Tickerboard on it does not start its own countdown.
 */
using UnityEngine;

public class TickerboardCreator : MonoBehaviour
{

	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Scene links ------------------------------
    public GameObject m_tickerboardPrefab;
    

	//============================================================
	// Unity hooks
	//============================================================

	void Start () 
	{
		GameObject tickerboard = Instantiate(m_tickerboardPrefab) as GameObject;
		tickerboard.transform.parent = transform;
	}
}
