// Spreads work over fixed updates: a counter that goes up by one each fixed update is tested against
// these bits, so work guarded by FixedUpdate0 runs on every other fixed update.
public static class ObjectDistributor
{
	[System.Flags]
	public enum Distributor
	{
		FixedUpdate0 = 1 << 0
	}
}
