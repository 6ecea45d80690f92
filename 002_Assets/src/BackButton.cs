// The device's back button. While Disabled (a loading screen is up) it must not act.
public static class BackButton
{
	private static bool s_disabled = false;

	public static bool Disabled
	{
		get { return s_disabled; }
		set { s_disabled = value; }
	}
}
