/*
 * Reads typed values from a string-keyed dictionary of strings, parsing each stored text with the
 * target type's TryParse. The dictionary usually comes from a property block that ReadSerialiser
 * or SerialiseNode has already read, so no stream is touched here. TryRead overloads report a
 * missing key or unparsable text as false with a zeroed result. TrySerialise overloads share a ref
 * signature with the writing side, so one call site can serve both directions.
 */
using UnityEngine;

using System.Collections.Generic;

public class ReadPropertySerialiser : IPropertySerialiser
{
	/// <summary>
	/// Keeps a reference to the caller's dictionary, not a copy, so entries added to it later are
	/// visible to every lookup.
	/// </summary>
	public ReadPropertySerialiser(Dictionary<string, string> _properties)
	{
		m_properties = _properties;
	}

	/// <summary>
	/// Returns false with false when the key is absent. Otherwise the result is whatever
	/// bool.TryParse makes of the stored text.
	/// </summary>
	public bool TryRead(string _key, out bool o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = false;
			return false;
		}

		// bool.TryParse ignores case, so both "True" (the output of bool.ToString on the writing
		// side) and "true" parse.
		return bool.TryParse(value, out o_value);
	}

	/// <summary>
	/// Parse failure also covers overflow. For example, "42" yields 42 and true, but "300" exceeds
	/// byte range and yields 0 and false.
	/// </summary>
	public bool TryRead(string _key, out byte o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0;
			return false;
		}

		return byte.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out char o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = '\0';
			return false;
		}

		// char.TryParse succeeds only on a string of exactly one character, such as the output of
		// char.ToString.
		return char.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out ushort o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0;
			return false;
		}

		return ushort.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out short o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0;
			return false;
		}

		return short.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out uint o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0;
			return false;
		}

		return uint.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out int o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0;
			return false;
		}

		return int.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out ulong o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0;
			return false;
		}

		return ulong.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out long o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0;
			return false;
		}

		return long.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out float o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0.0f;
			return false;
		}

		return float.TryParse(value, out o_value);
	}

	public bool TryRead(string _key, out double o_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			o_value = 0.0;
			return false;
		}

		return double.TryParse(value, out o_value);
	}

	/// <summary>
	/// No parsing happens here. A missing key returns false and sets o_value to null, because that
	/// is the default TryGetValue writes.
	/// </summary>
	public bool TryRead(string _key, out string o_value)
	{
		return m_properties.TryGetValue(_key, out o_value);
	}

	/// <summary>
	/// A missing key returns false without touching io_value, so a caller's preset default
	/// survives. A key whose text fails to parse still overwrites io_value, because TryParse
	/// assigns its out argument the type's default on failure.
	/// </summary>
	public bool TrySerialise(string _key, ref bool io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return bool.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref byte io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		// For example, with io_value 7 and stored text "abc", this returns false and leaves
		// io_value as 0, not 7.
		return byte.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref char io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return char.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref ushort io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return ushort.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref short io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return short.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref uint io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return uint.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref int io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return int.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref ulong io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return ulong.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref long io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return long.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref float io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return float.TryParse(value, out io_value);
	}

	public bool TrySerialise(string _key, ref double io_value)
	{
		string value;
		if (!m_properties.TryGetValue(_key, out value))
		{
			return false;
		}

		return double.TryParse(value, out io_value);
	}

	/// <summary>
	/// Unlike the numeric overloads, a missing key here does overwrite io_value, setting it to null
	/// via TryGetValue.
	/// </summary>
	public bool TrySerialise(string _key, ref string io_value)
	{
		return m_properties.TryGetValue(_key, out io_value);
	}

	private readonly Dictionary<string, string> m_properties;
}
