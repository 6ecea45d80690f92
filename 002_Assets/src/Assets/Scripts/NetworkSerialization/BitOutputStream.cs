/*
 * Packs values of 1 to 32 bits, most significant bit first, into 32-bit words and finally into
 * big-endian bytes that BitInputStream can read back. Pending bits sit left-aligned in m_word,
 * with m_numUnusedBits free slots below them. A word is appended to m_buf whenever it fills, and
 * m_buf doubles in size when it is full. The constructor's capacity is in bytes and is rounded
 * down to whole words.
 */
using System;


//
// Single threaded, doesn't need locking.
//
public class BitOutputStream
{
	public BitOutputStream(int capacity)
	{
		m_capacity = capacity / 4;
		m_buf = new uint[m_capacity];
		m_numWords = 0;
		m_numUnusedBits = 32;
	}
	
	public void Reset()
	{
		m_numWords = 0;
		m_numUnusedBits = 32;
	}
	
	public void Write(uint val, uint numBits)
	{
		// val must have no bits set above numBits, because it is ORed in unmasked. For example,
		// with 4 free bits a 6-bit write gives carry 2: the top 4 bits complete the word and the
		// low 2 bits start the next one.
		int carry = (int)numBits - m_numUnusedBits;
		if( carry >= 0 )
		{
			if( m_capacity == m_numWords )
			{
				m_capacity <<= 1;
				uint[] nextBuf = new uint[m_capacity];
				m_buf.CopyTo(nextBuf, 0);
				m_buf = nextBuf;
			}
		
			// create 32-bit word
			m_buf[m_numWords++] = m_word | (val >> carry);
			
			// set 
			//	+-----------+------------+
			//	|  carry    | unusedBits |
			//	+-----------+------------+
			m_numUnusedBits = 32 - carry;
			// The two-step shift clears m_word when carry is 0, because a single shift by 32 would
			// be masked to a shift of 0.
			m_word = val << (m_numUnusedBits-1) << 1;
		}
		else
		{
			m_numUnusedBits = -carry;
			m_word |= (val << (m_numUnusedBits & 31) );
		}
	}
	
	public void Write(int val, uint numBits)
	{
		// Masking to numBits keeps the sign bits of negative values out of neighbouring fields.
		Write((uint)val & (((uint)1 << (int)numBits) - 1), numBits);	
	}
	
	public void Write(uint val)
	{
		if( m_capacity == m_numWords )
		{
			m_capacity <<= 1;
			uint[] nextBuf = new uint[m_capacity];
			m_buf.CopyTo(nextBuf, 0);
			m_buf = nextBuf;
		}

		// A 32-bit write always fills exactly one word, so m_numUnusedBits stays the same.
		int carry = 32 - m_numUnusedBits;		// desired_numBits == 32
		m_buf[m_numWords++] = m_word | (val >> carry);
		m_word = val << (m_numUnusedBits - 1) << 1;
	}
	
	public void Write(int val)
	{
		Write((uint)val);	
	}
	
	public void Write(ushort val)
	{
		Write((uint)val, 16);
	}
	
	public void Write(short val)
	{
		Write((uint)(val & 0xFFFF), 16);
	}
	
	public void Write(byte val)
	{
		Write((uint)val, 8);
	}
	
	public void Write(sbyte val)
	{
		Write((uint)(val & 0xFF), 8);
	}
	
	public void Write(float val)
	{
		Write(FloatUtils.FloatToBits(val));
	}
	
	public void Write(bool val)
	{
		Write((uint)(val ? 1 : 0), 1);
	}
	
	// On return from this call the m_buf has been converted to byte 
	// array doesn't have any other use...
	public byte[] ToByteArray() 
	{ 
		// Padding with zeros up to the word boundary pushes the partial word into m_buf.
		if(m_numUnusedBits < 32)
		{
			// add final m_word to m_buf...
			Write(0u, (uint) m_numUnusedBits);
		}
		
		byte[] res = new byte[m_numWords * 4];
		
		int buf32pos = 0;
		int buf8pos = 0;
		while(buf32pos != m_numWords)
		{
			uint newVal =  m_buf[buf32pos];
			
			// The most significant byte comes first, matching the order in which BitInputStream
			// reassembles each word.
			res[buf8pos] 	= (byte)(newVal >> 24);
			res[buf8pos + 1]= (byte)((newVal >> 16) & 0xFF);
			res[buf8pos + 2]= (byte)((newVal >> 8) & 0xFF);
			res[buf8pos + 3]= (byte)((newVal) & 0xFF);
			
			buf32pos++;
			buf8pos += 4;
		}
		
		return res;
	}

	uint[] m_buf;
	int m_capacity;
	int m_numWords;
	int m_numUnusedBits;
	uint m_word;
};
