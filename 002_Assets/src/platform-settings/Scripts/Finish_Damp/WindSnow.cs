using UnityEngine;

// The wind-blown snow effect. Platform settings can turn it off: it is set before a level loads,
// and the effect's object then hides itself.
[AddComponentMenu("Graphics/Wind Snow")]
public class WindSnow : MonoBehaviour
{
	public static bool s_windSnowEnabled = true;

	void Start()
	{
		if (!s_windSnowEnabled)
		{
			gameObject.SetActive(false);
		}
	}
}
