/*
 * Reads the binary format that WriteSerialiser produces, through a UTF-8 BinaryReader over a
 * caller-supplied stream. Primitive reads map one-to-one onto BinaryReader calls, and the ref
 * Serialise overloads assign from them so shared code can run in either direction. Property blocks
 * are read whole into a dictionary and exposed through a ReadPropertySerialiser. Only one block
 * may be open between BeginProperties and EndProperties, and EndOfSerialise refuses while one is
 * open. Read calls must follow the exact order in which the writer emitted the data.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;

public class ReadSerialiser : IDisposable, ISerialiser
{
	/// <summary>
	/// Leaves m_reader null when the stream is null or not readable. Every read dereferences
	/// m_reader, so check IsValid before reading.
	/// </summary>
	public ReadSerialiser(Stream _stream)
	{
		if (_stream != null && _stream.CanRead)
		{
			m_reader = new System.IO.BinaryReader(_stream, System.Text.Encoding.UTF8);
		}
	}

	public bool IsValid()
	{
		return m_reader != null;
	}

	/// <summary>
	/// BinaryReader.Close also closes the underlying stream. Nulling the field makes a second
	/// Dispose a no-op and makes IsValid report false.
	/// </summary>
	public void Dispose()
	{
		if (m_reader != null)
		{
			m_reader.Close();
			m_reader = null;
		}
	}

	// Read the FourCC from the stream, returning true if it matches.
	public bool FourCC(byte[] _fourCC)
	{
		if (_fourCC.Length != 4)
		{
			return false;
		}

		// All four bytes are consumed even when they do not match, so the stream position moves on
		// in either case.
		byte a = ReadByte();
		byte b = ReadByte();
		byte c = ReadByte();
		byte d = ReadByte();

		return a == _fourCC[0] && b == _fourCC[1] && c == _fourCC[2] && d == _fourCC[3];
	}

	// We read a BOB of this format, in little endian:
	//  uint32: number of properties
	//  properties: string (for the key), string (for the value)
	//  uint32 sentinal.
	public bool Read(Dictionary<string, string> _properties)
	{
		// The count is a signed Int32, matching how WriteSerialiser writes Dictionary.Count. A
		// zero or negative count reads no entries, but the sentinel is still read.
		int propertyCount = this.ReadInt32();
		for (int i = 0; i < propertyCount; ++i)
		{
			string key = this.ReadString();
			string value = this.ReadString();
			// Dictionary.Add throws on a duplicate key, and entries added before the throw stay in
			// the dictionary.
			_properties.Add(key, value);
		}

		uint sentinal = this.ReadUInt32();
		// A mismatch means the block did not end where expected. The entries read so far remain in
		// _properties regardless.
		return sentinal == 0xC0EDB4BE;
	}

	public bool ReadBoolean()
	{
		return m_reader.ReadBoolean();
	}

	public byte ReadByte()
	{
		return m_reader.ReadByte();
	}

	public byte[] ReadBytes(Int32 _count)
	{
		return m_reader.ReadBytes(_count);
	}

	public char ReadChar()
	{
		return m_reader.ReadChar();
	}

	public UInt16 ReadUInt16()
	{
		return m_reader.ReadUInt16();
	}

	public Int16 ReadInt16()
	{
		return m_reader.ReadInt16();
	}

	public UInt32 ReadUInt32()
	{
		return m_reader.ReadUInt32();
	}

	public Int32 ReadInt32()
	{
		return m_reader.ReadInt32();
	}

	public UInt64 ReadUInt64()
	{
		return m_reader.ReadUInt64();
	}

	public Int64 ReadInt64()
	{
		return m_reader.ReadInt64();
	}

	public float ReadSingle()
	{
		return m_reader.ReadSingle();
	}

	public double ReadDouble()
	{
		return m_reader.ReadDouble();
	}

	public string ReadString()
	{
		// BinaryReader.ReadString reads a 7-bit-encoded length prefix, then that many UTF-8 bytes.
		return m_reader.ReadString();
	}

	public void Serialise(ref bool io_value)
	{
		io_value = this.ReadBoolean();
	}

	public void Serialise(ref byte io_value)
	{
		io_value = this.ReadByte();
	}

	public void Serialise(ref char io_value)
	{
		io_value = this.ReadChar();
	}

	public void Serialise(ref ushort io_value)
	{
		io_value = this.ReadUInt16();
	}

	public void Serialise(ref short io_value)
	{
		io_value = this.ReadInt16();
	}

	public void Serialise(ref uint io_value)
	{
		io_value = this.ReadUInt32();
	}

	public void Serialise(ref int io_value)
	{
		io_value = this.ReadInt32();
	}

	public void Serialise(ref ulong io_value)
	{
		io_value = this.ReadUInt64();
	}

	public void Serialise(ref long io_value)
	{
		io_value = this.ReadInt64();
	}

	public void Serialise(ref float io_value)
	{
		io_value = this.ReadSingle();
	}

	public void Serialise(ref double io_value)
	{
		io_value = this.ReadDouble();
	}

	public void Serialise(ref string io_value)
	{
		io_value = this.ReadString();
	}

	public bool Serialise(Dictionary<string, string> _properties)
	{
		return this.Read(_properties);
	}

	public bool BeginProperties(out IPropertySerialiser o_propertySerialiser)
	{
		ReadPropertySerialiser readPropertySerialiser;
		bool success = this.BeginReadProperties(out readPropertySerialiser);
		o_propertySerialiser = readPropertySerialiser;
		return success;
	}

	public bool BeginReadProperties(out ReadPropertySerialiser o_readPropertySerialiser)
	{
		// Refuses to open a second block while one is still open.
		if (m_currentProperties != null)
		{
			o_readPropertySerialiser = null;
			return false;
		}

		m_currentProperties = new Dictionary<string, string>();
		// The whole block is read from the stream here, unlike the writer, which defers output
		// until EndProperties. EndProperties therefore reads nothing.
		if (!this.Serialise(m_currentProperties))
		{
			// Clearing the field lets a later BeginReadProperties try again instead of being
			// blocked by the failed block.
			m_currentProperties = null;
			o_readPropertySerialiser = null;
			return false;
		}

		o_readPropertySerialiser = new ReadPropertySerialiser(m_currentProperties);
		return true;
	}

	/// <summary>
	/// Only releases the open block and reads no bytes. It returns false if no block was open.
	/// </summary>
	public bool EndProperties()
	{
		if (m_currentProperties == null)
		{
			return false;
		}

		m_currentProperties = null;
		return true;
	}

	public bool Sentinal()
	{
		uint sentinal = this.ReadUInt32();
		return sentinal == 0xC0EDB4BE;
	}

	public bool EndOfSerialise()
	{
		// Returns false without reading while a block is open, so the stream position stays
		// unchanged.
		if (m_currentProperties != null)
		{
			return false;
		}

		uint sentinal = this.ReadUInt32();
		return sentinal == 0xC4FEF00D;
	}

	public bool IsReading
	{
		get { return true; }
	}

	public bool IsWriting
	{
		get { return false; }
	}

	public long Position
	{
		get { return m_reader.BaseStream.Position; }
	}

	private Dictionary<string, string> m_currentProperties;
	private BinaryReader m_reader;
}
