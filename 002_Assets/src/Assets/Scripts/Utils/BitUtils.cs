public static class BitUtils
{
	// Number of set bits.
	public static int BitCount(int _bits)
	{
		uint bits = (uint)_bits;
		int count = 0;
		while (bits != 0)
		{
			bits &= bits - 1;
			++count;
		}
		return count;
	}

	// Index of the lowest clear bit; 32 when every bit is set.
	public static int LowestZeroBitIndex(int _bits)
	{
		uint bits = (uint)_bits;
		int index = 0;
		while (index < 32 && (bits & (1u << index)) != 0)
		{
			++index;
		}
		return index;
	}
}
