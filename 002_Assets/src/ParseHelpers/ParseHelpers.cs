// TurnBasedMatchManager imports this namespace but uses none of it; it needs only to exist.
namespace ParseHelpers
{
	internal static class ParseHelpersNamespace
	{
	}
}
