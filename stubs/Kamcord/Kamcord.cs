// Stand-in for the Kamcord video-recording plugin: only its namespace, which the game imports (no member of it is called).
namespace Kamcord
{
	public static class Placeholder
	{
	}
}
