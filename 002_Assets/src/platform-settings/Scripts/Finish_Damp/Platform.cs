using System;
using UnityEngine;

// What the game asks of the device it runs on. This build runs on no phone or console: no app store,
// no full-screen movie player, no other app playing music, and no system dialogs.
public static class Platform
{
	private static bool s_disableSimd = false;

	// Set from the platform settings; the native code is built without SIMD paths here, so it changes nothing.
	public static bool DisableSimd
	{
		get { return s_disableSimd; }
		set { s_disableSimd = value; }
	}

	public static bool IsAmazonStore
	{
		get { return false; }
	}

	public static bool IsMoviePlayerAvailable
	{
		get { return false; }
	}

	// Whether another app (the device's music player) is playing music, in which case the game keeps its music off.
	public static bool IsMusicPlaying()
	{
		return false;
	}

	// A yes/no question to the player. With no dialog to show, it is written to the log and answered
	// with the cancel choice: _callback(false), so nothing is done that the player did not confirm.
	public static void ShowDialog(string _title, string _body, string _cancel, string _confirm, Action<bool> _callback)
	{
		Debug.Log("Platform.ShowDialog: \"" + _title + "\": \"" + _body + "\" [" + _cancel + "] [" + _confirm + "] -> " + _cancel);
		if (_callback != null)
		{
			_callback(false);
		}
	}
}
