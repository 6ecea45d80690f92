// Stand-in for the classic MiniJSON script (class MiniJSON): JSON decoding to Hashtable, ArrayList, string, double, bool and null, and encoding of those (and of other dictionaries, lists and numbers) back to JSON, both done by System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class MiniJSON
{
	private static int s_lastErrorIndex = -1;
	private static string s_lastDecode = "";

	// Returns a Hashtable, ArrayList, string, double, bool or null; null also on a parse error (see getLastErrorSnippet).
	public static object jsonDecode(string json)
	{
		s_lastDecode = json ?? "";
		s_lastErrorIndex = -1;
		if (json == null)
			return null;
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
				return ToValue(document.RootElement);
		}
		catch (JsonException e)
		{
			// JsonException tells the line and the byte within it; the index counts characters from the start.
			int index = 0;
			for (long line = 0; line < e.LineNumber.GetValueOrDefault(); ++line)
				index = json.IndexOf('\n', index) + 1;
			s_lastErrorIndex = Math.Min(json.Length, index + (int)e.BytePositionInLine.GetValueOrDefault());
		}
		catch (InvalidOperationException)
		{
			// A string escape holding half of a surrogate pair, which System.Text.Json does not read.
			s_lastErrorIndex = 0;
		}
		return null;
	}

	public static string jsonEncode(object json)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				if (!Write(writer, json))
					return null;
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	// The text around the place where the last jsonDecode failed ("" after a successful one).
	public static string getLastErrorSnippet()
	{
		if (s_lastErrorIndex == -1)
			return "";
		int start = Math.Max(0, s_lastErrorIndex - 5);
		int end = Math.Min(s_lastDecode.Length, s_lastErrorIndex + 15);
		return s_lastDecode.Substring(start, end - start);
	}

	private static object ToValue(JsonElement _element)
	{
		switch (_element.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty property in _element.EnumerateObject())
					table[property.Name] = ToValue(property.Value);
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in _element.EnumerateArray())
					list.Add(ToValue(item));
				return list;
			case JsonValueKind.String:
				return _element.GetString();
			case JsonValueKind.Number:
				return double.Parse(_element.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture);
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	// False for what JSON cannot hold (NaN, infinities, other types).
	private static bool Write(Utf8JsonWriter _writer, object _value)
	{
		if (_value == null)
		{
			_writer.WriteNullValue();
		}
		else if (_value is string || _value is char || _value is Enum)
		{
			_writer.WriteStringValue(_value.ToString());
		}
		else if (_value is bool)
		{
			_writer.WriteBooleanValue((bool)_value);
		}
		else if (_value is IDictionary)
		{
			_writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)_value)
			{
				_writer.WritePropertyName(entry.Key.ToString());
				if (!Write(_writer, entry.Value))
					return false;
			}
			_writer.WriteEndObject();
		}
		else if (_value is IList)
		{
			_writer.WriteStartArray();
			foreach (object item in (IList)_value)
			{
				if (!Write(_writer, item))
					return false;
			}
			_writer.WriteEndArray();
		}
		else if (_value is sbyte || _value is byte || _value is short || _value is ushort || _value is int || _value is uint || _value is long || _value is ulong)
		{
			_writer.WriteNumberValue(Convert.ToDecimal(_value, CultureInfo.InvariantCulture));
		}
		else if (_value is float || _value is double || _value is decimal)
		{
			double number = Convert.ToDouble(_value, CultureInfo.InvariantCulture);
			if (double.IsNaN(number) || double.IsInfinity(number))
				return false;
			_writer.WriteNumberValue(number);
		}
		else
		{
			return false;
		}
		return true;
	}
}
