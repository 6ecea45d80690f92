/*
 * Init forces the recording setting off whenever CanBeEnabled is false, which it always is here,
 * and then disables anti-aliasing only if recording is still enabled.
 */
using UnityEngine;
using Kamcord;


public class KamcordGameSettings : MonoBehaviour
{
	public static void Init()
	{
		if ( ! CanBeEnabled )
		{
			Settings.KamcordEnabled = false;
		}
		ScreenSettings.DisableAntiAliasing = Settings.KamcordEnabled;
		Debug.Log("AA disabled is: " + ScreenSettings.DisableAntiAliasing);
	}



	// -------------------------------- Properties ---------------------------------
	
	public static bool CanBeEnabled
	{
		get
		{
            return false;
		}
	}
}
