/*
 * Fixed application constants exposed as static read-only properties: version strings, app and
 * store identifiers, help and publisher links, a gamepad localization suffix, and feature
 * switches.
 */
using System;

public static class AppSettings
{
	public static string Version { get { return "1.3.4.1"; } }
	public static string VersionTrimmed { get { return "1.3.4.1"; } }

	public static string AppID { get { return "YOUR_APP_ID"; } }
	public static string AndroidPublicKey { get { return "YOUR_ANDROID_PUBLIC_KEY"; } }

	public static string FAQURL { get { return "http://www.studio.example/slingshotandroidfaq.htm"; } }
	public static string CMGURL { get { return "http://publisher.example/wordpress/other-games/"; } }

	/// <summary>
	/// All four feature switches return false, so any code gated on them takes its disabled path.
	/// </summary>
	public static bool SupportsResultSharing { get { return false; } }
	public static bool SupportsWebBrowser { get { return false; } }
	public static bool SupportsAppReviews { get { return false; } }
	public static bool SupportsVehicleIAP { get { return false; } }
	public static string LocSuffixGamepad { get { return "_Gamepad"; } }
}
