using System;

public static class CoreUtils
{
	// The four ASCII characters of _code as the four bytes of a file tag.
	public static byte[] MakeFourCC(string _code)
	{
		if (_code == null || _code.Length != 4)
		{
			throw new ArgumentException("A FourCC needs exactly four characters: " + _code);
		}

		byte[] fourCC = new byte[4];
		for (int i = 0; i < 4; ++i)
		{
			fourCC[i] = (byte)_code[i];
		}
		return fourCC;
	}

	public static void Swap<T>(ref T io_a, ref T io_b)
	{
		T temp = io_a;
		io_a = io_b;
		io_b = temp;
	}
}
