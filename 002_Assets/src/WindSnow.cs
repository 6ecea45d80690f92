using UnityEngine;

// The wind-blown snow effect; platform settings turn it on or off before a level loads.
[AddComponentMenu("Graphics/Wind Snow")]
public class WindSnow : MonoBehaviour
{
	public static bool s_windSnowEnabled = true;
}
