/*
 * Writes the binary format that ReadSerialiser reads, through a UTF-8 BinaryWriter over a
 * caller-supplied stream. Write overloads map directly to BinaryWriter, and the ref Serialise
 * overloads forward to them so shared code can run in either direction. A property block is
 * gathered in a dictionary between BeginProperties and EndProperties and written as one block when
 * it ends. EndOfSerialise writes a closing marker and flushes, and it refuses while a block is
 * open.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;

public class WriteSerialiser : IDisposable, ISerialiser
{
	public WriteSerialiser(Stream _stream)
	{
		// Leaves m_writer null when the stream is null or not writable. Every write dereferences
		// m_writer, so check IsValid first.
		if (_stream != null && _stream.CanWrite)
		{
			m_writer = new System.IO.BinaryWriter(_stream, System.Text.Encoding.UTF8);
		}
	}

	public bool IsValid()
	{
		return m_writer != null;
	}

	public void Dispose()
	{
		if (m_writer != null)
		{
			// BinaryWriter.Close flushes and closes the underlying stream. Nulling the field makes
			// a repeat Dispose a no-op.
			m_writer.Close();
			m_writer = null;
		}
	}

	// Write the 4 bytes of the FourCC. The fourCC passed in must be 4 bytes.
	public bool FourCC(byte[] _fourCC)
	{
		// A wrong-length array returns false before anything is written.
		if (_fourCC.Length != 4)
		{
			return false;
		}

		this.Write(_fourCC[0]);
		this.Write(_fourCC[1]);
		this.Write(_fourCC[2]);
		this.Write(_fourCC[3]);
		return true;
	}

	// We write a BOB of this format, in little endian:
	//  uint32: number of properties
	//  properties: string (for the key), string (for the value)
	//  uint32 sentinal.
	public void Write(Dictionary<string, string> _properties)
	{
		// Count is an int, so this selects Write(Int32), matching ReadInt32 in
		// ReadSerialiser.Read.
		this.Write(_properties.Count);

		// Entries are written in the dictionary's enumeration order.
		foreach (KeyValuePair<string, string> pair in _properties)
		{
			this.Write(pair.Key);
			this.Write(pair.Value);
		}

		// The literal exceeds int range, so it is a uint and is written as four bytes for
		// ReadUInt32.
		this.Write(0xC0EDB4BE); // Sentinal
	}

	public void Write(bool _value)
	{
		m_writer.Write(_value);
	}

	public void Write(byte _value)
	{
		m_writer.Write(_value);
	}

	/// <summary>
	/// BinaryWriter writes only the raw bytes, with no length, so the reader must know the count to
	/// pass to ReadBytes.
	/// </summary>
	public void Write(byte[] _value)
	{
		m_writer.Write(_value);
	}

	public void Write(char _value)
	{
		m_writer.Write(_value);
	}

	public void Write(UInt16 _value)
	{
		m_writer.Write(_value);
	}

	public void Write(Int16 _value)
	{
		m_writer.Write(_value);
	}

	public void Write(UInt32 _value)
	{
		m_writer.Write(_value);
	}

	public void Write(Int32 _value)
	{
		m_writer.Write(_value);
	}

	public void Write(UInt64 _value)
	{
		m_writer.Write(_value);
	}

	public void Write(Int64 _value)
	{
		m_writer.Write(_value);
	}

	public void Write(float _value)
	{
		m_writer.Write(_value);
	}

	public void Write(double _value)
	{
		m_writer.Write(_value);
	}

	public void Write(string _value)
	{
		// BinaryWriter prefixes the UTF-8 bytes with a 7-bit-encoded length, which
		// BinaryReader.ReadString expects.
		m_writer.Write(_value);
	}

	public void Serialise(ref bool io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref byte io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref char io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref ushort io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref short io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref uint io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref int io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref ulong io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref long io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref float io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref double io_value)
	{
		this.Write(io_value);
	}

	public void Serialise(ref string io_value)
	{
		this.Write(io_value);
	}

	/// <summary>
	/// Always returns true, matching the bool signature of ReadSerialiser.Serialise, where the
	/// sentinel check can fail.
	/// </summary>
	public bool Serialise(Dictionary<string, string> _properties)
	{
		this.Write(_properties);
		return true;
	}

	public bool BeginProperties(out IPropertySerialiser o_propertySerialiser)
	{
		WritePropertySerialiser writePropertySerialiser;
		bool success = this.BeginWriteProperties(out writePropertySerialiser);
		o_propertySerialiser = writePropertySerialiser;
		return success;
	}

	public bool BeginWriteProperties(out WritePropertySerialiser o_writePropertySerialiser)
	{
		if (m_currentProperties != null)
		{
			o_writePropertySerialiser = null;
			return false;
		}

		// Nothing is written yet. Values added through the returned wrapper collect in this
		// dictionary until EndProperties.
		m_currentProperties = new Dictionary<string, string>();
		o_writePropertySerialiser = new WritePropertySerialiser(m_currentProperties);
		return true;
	}

	public bool EndProperties()
	{
		if (m_currentProperties == null)
		{
			return false;
		}

		// Count, entries and sentinel all go out here, after any bytes written while the block was
		// open.
		this.Write(m_currentProperties);
		m_currentProperties = null;
		return true;
	}

	public bool Sentinal()
	{
		// The cast makes the uint type explicit, so this always writes four bytes.
		this.Write((uint)0xC0EDB4BE);
		return true;
	}

	public bool EndOfSerialise()
	{
		// Returns false while a block is open, so its collected entries are not left behind the
		// end marker.
		if (m_currentProperties != null)
		{
			return false;
		}

		this.Write((uint)0xC4FEF00D);
		// Flushing ensures all written bytes reach the stream, even if the writer is never
		// disposed.
		m_writer.Flush(); // Flush the writer, so we know all are written.
		return true;
	}

	public bool IsReading
	{
		get { return false; }
	}

	public bool IsWriting
	{
		get { return true; }
	}

	public long Position
	{
		get { return m_writer.BaseStream.Position; }
	}

	private Dictionary<string, string> m_currentProperties;
	private BinaryWriter m_writer;
}
