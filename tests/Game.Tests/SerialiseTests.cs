using System;
using System.IO;
using Xunit;

// The binary node serialisation that the saves are written in (WriteSerialiser, ReadSerialiser,
// SerialiseNodeWriter, SerialiseNode and the property serialisers).
public class SerialiseTests : GameTest
{
	// A header as CloudSave writes it, then a graph as RaceCampaignSave writes it, then the end marker.
	static byte[] WriteSample(bool _twoRoots = false)
	{
		MemoryStream stream = new MemoryStream();
		using (WriteSerialiser writer = new WriteSerialiser(stream))
		{
			int version = 3;
			writer.FourCC(CoreUtils.MakeFourCC("TEST"));
			writer.Serialise(ref version);
			writer.Sentinal();

			SerialiseNodeWriter nodes = new SerialiseNodeWriter(writer);
			nodes.BeginGraph();
			nodes.BeginNode("Root");
			WritePropertySerialiser properties;
			nodes.BeginProperties(out properties);
			properties.TryWrite("Bool", true);
			properties.TryWrite("Byte", (byte)200);
			properties.TryWrite("Char", 'x');
			properties.TryWrite("UShort", (ushort)65000);
			properties.TryWrite("Short", (short)-5);
			properties.TryWrite("UInt", 4000000000u);
			properties.TryWrite("Long", -9000000000L);
			properties.TryWrite("ULong", 18000000000000000000ul);
			properties.TryWrite("Float", 95.25f);
			properties.TryWrite("Double", 0.1);
			properties.TryWrite("Name", "Tour \u00e9 \u2713");
			nodes.EndProperties();
			for (int i = 0; i < 2; ++i)
			{
				nodes.BeginNode("Child");
				nodes.BeginProperties(out properties);
				int position = i + 1;
				((IPropertySerialiser)properties).TrySerialise("BestPosition", ref position);
				nodes.EndProperties();
				nodes.EndNode();
			}
			nodes.EndNode();
			if (_twoRoots)
			{
				nodes.BeginNode("Second");
				nodes.EndNode();
			}
			nodes.EndGraph();
			writer.EndOfSerialise();
		}
		return stream.ToArray();
	}

	static bool ReadSample(byte[] _bytes, out SerialiseNode o_root, out bool o_end)
	{
		using (ReadSerialiser reader = new ReadSerialiser(new MemoryStream(_bytes)))
		{
			int version = 0;
			Assert.True(reader.FourCC(CoreUtils.MakeFourCC("TEST")));
			reader.Serialise(ref version);
			Assert.Equal(3, version);
			Assert.True(reader.Sentinal());
			bool read = SerialiseNode.ReadGraph(reader, out o_root);
			o_end = read && reader.EndOfSerialise();
			return read;
		}
	}

	[Fact]
	public void AGraphWrittenReadsBackTheSame()
	{
		byte[] bytes = WriteSample();

		SerialiseNode root;
		bool end;
		Assert.True(ReadSample(bytes, out root, out end));
		Assert.True(end);
		Assert.Equal("Root", root.Tag);
		ReadPropertySerialiser properties = root.ReadProperties;
		bool b; byte by; char c; ushort us; short sh; uint ui; long l; ulong ul; float f; double d; string s;
		Assert.True(properties.TryRead("Bool", out b) && b);
		Assert.True(properties.TryRead("Byte", out by) && by == 200);
		Assert.True(properties.TryRead("Char", out c) && c == 'x');
		Assert.True(properties.TryRead("UShort", out us) && us == 65000);
		Assert.True(properties.TryRead("Short", out sh) && sh == -5);
		Assert.True(properties.TryRead("UInt", out ui) && ui == 4000000000u);
		Assert.True(properties.TryRead("Long", out l) && l == -9000000000L);
		Assert.True(properties.TryRead("ULong", out ul) && ul == 18000000000000000000ul);
		Assert.True(properties.TryRead("Float", out f) && f == 95.25f);
		Assert.True(properties.TryRead("Double", out d) && d == 0.1);
		Assert.True(properties.TryRead("Name", out s) && s == "Tour \u00e9 \u2713");
		Assert.False(properties.TryRead("Missing", out l));
		Assert.False(properties.TryRead("Name", out l));
		Assert.Equal(2, root.Children.Count);
		int position = 0;
		Assert.True(root.Children[1].ReadProperties.TrySerialise("BestPosition", ref position));
		Assert.Equal(2, position);

		// SerialiseNode writes the graph it read as it was written.
		MemoryStream again = new MemoryStream();
		using (WriteSerialiser writer = new WriteSerialiser(again))
		{
			Assert.True(root.WriteGraph(writer));
			writer.EndOfSerialise();
		}
		Assert.Equal(new ArraySegment<byte>(bytes, 12, bytes.Length - 12).ToArray(), again.ToArray());
	}

	// The writers refuse what would make a stream that cannot be read back.
	[Fact]
	public void WritersRefuseStepsOutOfOrder()
	{
		using (WriteSerialiser writer = new WriteSerialiser(new MemoryStream()))
		{
			SerialiseNodeWriter nodes = new SerialiseNodeWriter(writer);
			WritePropertySerialiser properties, refused;
			Assert.False(nodes.BeginNode("Root"));
			Assert.True(nodes.BeginGraph());
			Assert.False(nodes.BeginGraph());
			Assert.False(nodes.BeginProperties(out refused));
			Assert.False(nodes.EndNode());
			Assert.True(nodes.BeginNode("Root"));
			Assert.True(nodes.BeginProperties(out properties));
			Assert.False(nodes.BeginProperties(out refused));
			Assert.True(properties.TryWrite("Name", "a"));
			Assert.False(properties.TryWrite("Name", "b"));
			Assert.False(writer.EndOfSerialise());
			Assert.True(nodes.EndProperties());
			Assert.False(nodes.EndProperties());
			Assert.False(nodes.EndGraph());
			Assert.True(nodes.EndNode());
			Assert.True(nodes.EndGraph());
			Assert.True(writer.EndOfSerialise());
		}
		Assert.False(new WriteSerialiser(new MemoryStream(new byte[4], false)).IsValid());
		Assert.False(new ReadSerialiser(null).IsValid());
	}

	// The stream's markers after the 12 byte header, each (its first occurrence) replaced by another value: the graph (or its end) is refused.
	[Theory]
	[InlineData(0xC0DE0000u, 0xC0DE0100u, false)]   // graph tag
	[InlineData(1u, 2u, false)]                     // format version (the first 1 after the graph tag)
	[InlineData(0xC0DE0003u, 0xC0DE0103u, false)]   // end node tag of the first child
	[InlineData(0xC0EDB4BEu, 0xC0EDB5BEu, false)]   // sentinel after the root's properties
	[InlineData(0xC4FEF00Du, 0u, true)]             // end marker
	public void AStreamWithAWrongTagOrVersionIsRefused(uint _marker, uint _replacement, bool _graphRead)
	{
		byte[] bytes = WriteSample();
		int at = IndexOf(bytes, BitConverter.GetBytes(_marker), 12);
		BitConverter.GetBytes(_replacement).CopyTo(bytes, at);

		SerialiseNode root;
		bool end;
		Assert.Equal(_graphRead, ReadSample(bytes, out root, out end));
		Assert.False(end);
	}

	[Fact]
	public void AGraphWithTwoRootsIsRefused()
	{
		SerialiseNode root;
		bool end;
		Assert.False(ReadSample(WriteSample(true), out root, out end));
	}

	static int IndexOf(byte[] _bytes, byte[] _pattern, int _from)
	{
		for (int i = _from; i + _pattern.Length <= _bytes.Length; ++i)
		{
			int j = 0;
			while (j < _pattern.Length && _bytes[i + j] == _pattern[j])
				++j;
			if (j == _pattern.Length)
				return i;
		}
		throw new InvalidOperationException("marker not found");
	}
}
