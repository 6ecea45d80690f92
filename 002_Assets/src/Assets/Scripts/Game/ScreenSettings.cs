using UnityEngine;


/// <summary>
/// Global sources of screen settings
/// </summary>
public static class ScreenSettings  
{
	public static int AntiAliasingMode { get; set; }
	public static bool DisableAntiAliasing { get; set; }

	public static void Apply()
	{
		// DisableAntiAliasing overrides the mode; 0 turns multisampling off.
		QualitySettings.antiAliasing = DisableAntiAliasing? 0 : AntiAliasingMode;
	}
}
