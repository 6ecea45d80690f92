using System;
using UnityEngine;

// Stand-in for the device the game runs on (the phone or console and its system services): this build runs on none,
// so there is no app store, no full-screen movie player, no other app playing music and no system dialog. A dialog is
// answered with s_dialogAnswer: cancel (false) by default; only a test or the start program sets it.
public static class Platform
{
	private static bool s_disableSimd = false;

	// The player's answer to a system dialog: true picks the confirm choice, false the cancel choice.
	public static bool s_dialogAnswer = false;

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
	// with s_dialogAnswer: _callback(false) unless the player's answer was set to confirm.
	public static void ShowDialog(string _title, string _body, string _cancel, string _confirm, Action<bool> _callback)
	{
		Debug.Log("Platform.ShowDialog: \"" + _title + "\": \"" + _body + "\" [" + _cancel + "] [" + _confirm + "] -> " + (s_dialogAnswer ? _confirm : _cancel));
		if (_callback != null)
		{
			_callback(s_dialogAnswer);
		}
	}
}
