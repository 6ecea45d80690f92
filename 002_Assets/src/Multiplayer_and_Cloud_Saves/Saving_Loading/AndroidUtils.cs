// Google Play services stand behind the Google Play games calls (PlayGameServices, GPGManager) that
// GPCloudStore makes; here those calls reach the Google Play games stand-in, which is always there.
public static class AndroidUtils
{
	public static bool IsGooglePlayServicesAvailable
	{
		get { return true; }
	}
}
