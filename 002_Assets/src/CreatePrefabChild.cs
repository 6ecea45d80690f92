/*
 * Spawns one copy of m_prefab at start and parents it under this object.
 */
using UnityEngine;

public class CreatePrefabChild : MonoBehaviour
{
	public GameObject m_prefab;

	// Use this for initialization
	void Start()
	{
		GameObject obj = Instantiate(m_prefab) as GameObject;
		obj.transform.parent = transform;
		// Applied after parenting, so the prefab's saved offsets become relative to this object.
		obj.transform.localPosition = m_prefab.transform.localPosition;
		obj.transform.localRotation = m_prefab.transform.localRotation;
	}
}
