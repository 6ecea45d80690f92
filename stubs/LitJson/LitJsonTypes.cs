// Stand-in for the LitJson types that the repo's own LitJson files (002_Assets/src/ThirdPartyCode/LitJson) name but lack: IJsonWrapper, JsonWriter, JsonData (no member of them is called).
namespace LitJson
{
	public interface IJsonWrapper
	{
	}

	public class JsonWriter
	{
	}

	public class JsonData : IJsonWrapper
	{
	}
}
