// Stand-in for the Google Play services of an Android device, which stand behind the Google Play games calls
// (PlayGameServices, GPGManager) that GPCloudStore makes; here those calls reach the Google Play games stand-in,
// which is always there, so the services answer available.
public static class AndroidUtils
{
	public static bool IsGooglePlayServicesAvailable
	{
		get { return true; }
	}
}
