/*
 * Reads values of 1 to 32 bits from a byte buffer laid out as big-endian 32-bit words, the layout
 * BitOutputStream.ToByteArray produces. The unread bits of the current word are kept left-aligned
 * in m_word, with m_numBits counting them. A new word is fetched only when a read needs more bits.
 */
using System;


//
// Single threaded.
// 
public class BitInputStream
{
	public BitInputStream(byte[] buf)
	{
		// Bytes past the last full group of four are not copied.
		m_buf = new uint[buf.Length/4];
		int buf32Pos = 0;
		int buf8Pos = 0;
		while(buf32Pos != m_buf.Length)
		{
			m_buf[buf32Pos] = (((uint)buf[buf8Pos]) << 24) | (((uint)buf[buf8Pos + 1]) << 16) | (((uint)buf[buf8Pos + 2]) << 8) | (((uint)buf[buf8Pos + 3]));
			buf32Pos++;
			buf8Pos += 4;
		}
		
		Reset();
	}
	
	public void Reset()
	{
		m_pos = 0;
		m_word = 0;
		m_numBits = 0;
	}

	public uint ReadUInt(uint numBits)
	{
		uint wTop = m_word >> (int)(32 - numBits);
		int numCarry = (int)m_numBits - (int)numBits;
		
		if( numCarry < 0 )
		{
			uint wBot = m_buf[m_pos++];
			// The two-step shift lets the total reach 32 and clear the word, because C# masks a
			// single shift count to 5 bits. For example, with 3 bits held, a 5-bit read takes 2
			// bits from the new word and leaves 30.
			m_word = wBot << (-1-numCarry) << 1;
			m_numBits = 32 + numCarry;
			return wTop | (wBot >> (int)(m_numBits));
		}
		
		m_word = m_word << (int)numBits;
		m_numBits = numCarry;
		
		return wTop;
	}
	
	public int ReadInt(uint numBits)
	{
		int shift = 32 - (int)numBits;
		uint bits = ReadUInt(numBits);
		
		// This sign-extends the field. For example, a 4-bit 1111 is shifted to the top and back
		// arithmetically, giving -1.
		return ((int)bits << shift) >> shift;
	}

	public uint ReadUInt()
	{ 
		uint wt = m_word;
		uint wb = m_buf[m_pos++];
		
		// A 32-bit read consumes exactly one word's worth of bits, so m_numBits does not change.
		m_word = wb << (31-(int)m_numBits) << 1;
		
		return wt | (wb >> (int)m_numBits);
	}

	public int ReadInt()
	{ 
		return (int)ReadUInt();
	}

	public ushort ReadUShort()
	{ 
		return (ushort)ReadUInt(16);
	}
	
	
	public short ReadShort()
	{
		return (short)ReadInt(16);
	}
	
	public byte ReadByte()
	{ 
		return (byte)ReadUInt(8);
	}
	
	public sbyte ReadSByte()
	{
		return (sbyte)ReadInt(8);
	}
	
	public float ReadFloat()
	{ 
		return FloatUtils.BitsToFloat(ReadUInt());	
	}

	public bool ReadBool()
	{ 
		return ReadUInt(1) != 0; 
	}

	private uint[] m_buf;
	private int m_pos;
	private uint m_word;
	private int m_numBits;
};
