using System;

// The IEEE 754 bits of a float, and back.
public static class FloatUtils
{
	public static uint FloatToBits(float _value)
	{
		return (uint)BitConverter.SingleToInt32Bits(_value);
	}

	public static float BitsToFloat(uint _bits)
	{
		return BitConverter.Int32BitsToSingle((int)_bits);
	}
}
