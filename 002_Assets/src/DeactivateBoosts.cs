/*
 * At scene start, deactivates each BoostBox-tagged object that has no BoostBox component or whose
 * generation is at most m_generationsToDeactivate.
 */
using UnityEngine;

public class DeactivateBoosts : MonoBehaviour
{
	public int m_generationsToDeactivate;

	// Use this for initialization
	void Start()
	{
		GameObject[] roboBoosts = GameObject.FindGameObjectsWithTag("BoostBox");

		foreach (GameObject roboBooster in roboBoosts)
		{
			BoostBox booster = roboBooster.GetComponent<BoostBox>();
			if (booster == null || booster.m_generation <= m_generationsToDeactivate)
			{
				roboBooster.SetActiveRecursively(false);
			}
		}
	}
}
