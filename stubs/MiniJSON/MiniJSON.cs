// Stand-in for the classic MiniJSON script (class MiniJSON): JSON decoding to Hashtable, ArrayList, string, double, bool and null, and encoding of those (and of other dictionaries, lists and numbers) back to JSON.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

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
		Parser parser = new Parser(json);
		try
		{
			object value = parser.ParseValue();
			parser.SkipWhitespace();
			if (parser.m_index != json.Length)
				throw new FormatException("trailing characters");
			return value;
		}
		catch (FormatException)
		{
			s_lastErrorIndex = parser.m_index;
			return null;
		}
	}

	public static string jsonEncode(object json)
	{
		StringBuilder builder = new StringBuilder();
		return SerializeValue(json, builder) ? builder.ToString() : null;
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

	//===========================================================================
	private class Parser
	{
		private readonly string m_json;
		public int m_index;

		public Parser(string _json)
		{
			m_json = _json;
		}

		public void SkipWhitespace()
		{
			while (m_index < m_json.Length && char.IsWhiteSpace(m_json[m_index]))
				++m_index;
		}

		public object ParseValue()
		{
			SkipWhitespace();
			if (m_index >= m_json.Length)
				throw new FormatException("unexpected end");
			char c = m_json[m_index];
			switch (c)
			{
				case '{': return ParseObject();
				case '[': return ParseArray();
				case '"': return ParseString();
				case 't': ExpectWord("true"); return true;
				case 'f': ExpectWord("false"); return false;
				case 'n': ExpectWord("null"); return null;
			}
			if (c == '-' || (c >= '0' && c <= '9'))
				return ParseNumber();
			throw new FormatException("unexpected character");
		}

		private Hashtable ParseObject()
		{
			Hashtable table = new Hashtable();
			++m_index;
			SkipWhitespace();
			if (Peek() == '}')
			{
				++m_index;
				return table;
			}
			while (true)
			{
				SkipWhitespace();
				if (Peek() != '"')
					throw new FormatException("expected a key");
				string key = ParseString();
				SkipWhitespace();
				Expect(':');
				table[key] = ParseValue();
				SkipWhitespace();
				char c = Peek();
				++m_index;
				if (c == '}')
					return table;
				if (c != ',')
				{
					--m_index;
					throw new FormatException("expected , or }");
				}
			}
		}

		private ArrayList ParseArray()
		{
			ArrayList list = new ArrayList();
			++m_index;
			SkipWhitespace();
			if (Peek() == ']')
			{
				++m_index;
				return list;
			}
			while (true)
			{
				list.Add(ParseValue());
				SkipWhitespace();
				char c = Peek();
				++m_index;
				if (c == ']')
					return list;
				if (c != ',')
				{
					--m_index;
					throw new FormatException("expected , or ]");
				}
			}
		}

		private string ParseString()
		{
			Expect('"');
			StringBuilder builder = new StringBuilder();
			while (true)
			{
				if (m_index >= m_json.Length)
					throw new FormatException("unterminated string");
				char c = m_json[m_index++];
				if (c == '"')
					return builder.ToString();
				if (c != '\\')
				{
					builder.Append(c);
					continue;
				}
				if (m_index >= m_json.Length)
					throw new FormatException("unterminated escape");
				char e = m_json[m_index++];
				switch (e)
				{
					case '"': builder.Append('"'); break;
					case '\\': builder.Append('\\'); break;
					case '/': builder.Append('/'); break;
					case 'b': builder.Append('\b'); break;
					case 'f': builder.Append('\f'); break;
					case 'n': builder.Append('\n'); break;
					case 'r': builder.Append('\r'); break;
					case 't': builder.Append('\t'); break;
					case 'u':
						if (m_index + 4 > m_json.Length)
							throw new FormatException("bad unicode escape");
						int code;
						if (!int.TryParse(m_json.Substring(m_index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
							throw new FormatException("bad unicode escape");
						builder.Append((char)code);
						m_index += 4;
						break;
					default:
						--m_index;
						throw new FormatException("bad escape");
				}
			}
		}

		private double ParseNumber()
		{
			int start = m_index;
			if (Peek() == '-')
				++m_index;
			while (m_index < m_json.Length && "0123456789+-.eE".IndexOf(m_json[m_index]) >= 0)
				++m_index;
			double value;
			if (!double.TryParse(m_json.Substring(start, m_index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				m_index = start;
				throw new FormatException("bad number");
			}
			return value;
		}

		private void ExpectWord(string _word)
		{
			if (string.CompareOrdinal(m_json, m_index, _word, 0, _word.Length) != 0)
				throw new FormatException("unexpected word");
			m_index += _word.Length;
		}

		private void Expect(char _c)
		{
			if (Peek() != _c)
				throw new FormatException("expected " + _c);
			++m_index;
		}

		private char Peek()
		{
			return m_index < m_json.Length ? m_json[m_index] : '\0';
		}
	}

	//===========================================================================
	private static bool SerializeValue(object _value, StringBuilder _builder)
	{
		if (_value == null)
		{
			_builder.Append("null");
		}
		else if (_value is string || _value is char)
		{
			SerializeString(_value.ToString(), _builder);
		}
		else if (_value is bool)
		{
			_builder.Append((bool)_value ? "true" : "false");
		}
		else if (_value is IDictionary)
		{
			IDictionary dictionary = (IDictionary)_value;
			_builder.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in dictionary)
			{
				if (!first)
					_builder.Append(',');
				first = false;
				SerializeString(entry.Key.ToString(), _builder);
				_builder.Append(':');
				if (!SerializeValue(entry.Value, _builder))
					return false;
			}
			_builder.Append('}');
		}
		else if (_value is IList)
		{
			_builder.Append('[');
			bool first = true;
			foreach (object item in (IList)_value)
			{
				if (!first)
					_builder.Append(',');
				first = false;
				if (!SerializeValue(item, _builder))
					return false;
			}
			_builder.Append(']');
		}
		else if (_value is sbyte || _value is byte || _value is short || _value is ushort || _value is int || _value is uint || _value is long || _value is ulong)
		{
			_builder.Append(Convert.ToString(_value, CultureInfo.InvariantCulture));
		}
		else if (_value is float || _value is double || _value is decimal)
		{
			double number = Convert.ToDouble(_value, CultureInfo.InvariantCulture);
			if (double.IsNaN(number) || double.IsInfinity(number))
				return false;
			_builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
		}
		else if (_value is Enum)
		{
			SerializeString(_value.ToString(), _builder);
		}
		else
		{
			return false;
		}
		return true;
	}

	private static void SerializeString(string _str, StringBuilder _builder)
	{
		_builder.Append('"');
		foreach (char c in _str)
		{
			switch (c)
			{
				case '"': _builder.Append("\\\""); break;
				case '\\': _builder.Append("\\\\"); break;
				case '\b': _builder.Append("\\b"); break;
				case '\f': _builder.Append("\\f"); break;
				case '\n': _builder.Append("\\n"); break;
				case '\r': _builder.Append("\\r"); break;
				case '\t': _builder.Append("\\t"); break;
				default:
					if (c < ' ' || c > '~')
						_builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
					else
						_builder.Append(c);
					break;
			}
		}
		_builder.Append('"');
	}
}
