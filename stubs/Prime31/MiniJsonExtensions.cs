// Stand-in for Prime31's MiniJsonExtensions: Hashtable to and from JSON through the MiniJSON stand-in.
using System.Collections;

public static class MiniJsonExtensions
{
	public static Hashtable hashtableFromJson(this string json)
	{
		return MiniJSON.jsonDecode(json) as Hashtable;
	}

	public static string toJson(this Hashtable obj)
	{
		return MiniJSON.jsonEncode(obj);
	}
}
