/*
 * Collects typed values into a string-keyed dictionary as text, using each type's ToString.
 * ReadPropertySerialiser parses that text back with the matching TryParse. Keys are write-once:
 * any overload refuses a key that already exists and leaves the old value in place. The dictionary
 * is shared with whoever built this wrapper, such as WriteSerialiser or a SerialiseNode, and that
 * owner writes it out.
 */
using UnityEngine;

using System.Collections.Generic;

public class WritePropertySerialiser : IPropertySerialiser
{
	/// <summary>
	/// Stores a reference to the caller's dictionary, so every write lands in the owner's
	/// dictionary immediately.
	/// </summary>
	public WritePropertySerialiser(Dictionary<string, string> _properties)
	{
		m_properties = _properties;
	}

	public bool TryWrite(string _key, bool _value)
	{
		// A duplicate key returns false and keeps the first value. Dictionary.ContainsKey throws
		// ArgumentNullException on a null key.
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		// bool.ToString gives "True" or "False", which bool.TryParse reads back.
		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, byte _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, char _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		// A char becomes a one-character string, the only form char.TryParse accepts.
		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, ushort _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, short _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, uint _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, int _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, ulong _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, long _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, float _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		// Stored with the default float ToString, and read back with the default float.TryParse.
		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, double _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, _value.ToString());
		return true;
	}

	public bool TryWrite(string _key, string _value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		// The string is stored without conversion.
		m_properties.Add(_key, _value);
		return true;
	}

	/// <summary>
	/// Writes io_value without changing it. The ref parameter matches
	/// ReadPropertySerialiser.TrySerialise, so the same call site reads or writes depending on
	/// which serialiser it holds.
	/// </summary>
	public bool TrySerialise(string _key, ref bool io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref byte io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref char io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref ushort io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref short io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref uint io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref int io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref ulong io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref long io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref float io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref double io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value.ToString());
		return true;
	}

	public bool TrySerialise(string _key, ref string io_value)
	{
		if (m_properties.ContainsKey(_key))
		{
			return false;
		}

		m_properties.Add(_key, io_value);
		return true;
	}

	private readonly Dictionary<string, string> m_properties;
}
