using Xunit;

public class BitStreamTests : GameTest
{
	[Fact]
	public void WhatIsWrittenReadsBackInOrder()
	{
		BitOutputStream output = new BitOutputStream(16);
		output.Write(5u, 3);
		output.Write(-3, 4);
		output.Write(true);
		output.Write(1.5f);
		output.Write((ushort)40000);

		BitInputStream input = new BitInputStream(output.ToByteArray());
		Assert.Equal(5u, input.ReadUInt(3));
		Assert.Equal(-3, input.ReadInt(4));
		Assert.True(input.ReadBool());
		Assert.Equal(1.5f, input.ReadFloat());
		Assert.Equal((ushort)40000, input.ReadUShort());
	}
}
