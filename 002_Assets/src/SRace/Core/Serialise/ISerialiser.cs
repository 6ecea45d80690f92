using System.Collections.Generic;

using UnityEngine;
using JsonValue = LitJson.JsonData;
using JsonObject = LitJson.JsonData;

#if ULTINY
using Ionic.Zlib;
#else
using System.IO.Compression;
#endif

public interface ISerialiser
{
	bool IsValid();

	bool FourCC( byte[] _fourCC );

	// Binary methods
	void Serialise( ref bool io_value );
	void Serialise( ref byte io_value );
	void Serialise( ref char io_value );
	void Serialise( ref ushort io_value );
	void Serialise( ref short io_value );
	void Serialise( ref uint io_value );
	void Serialise( ref int io_value );
	void Serialise( ref ulong io_value );
	void Serialise( ref long io_value );
	void Serialise( ref float io_value );
	void Serialise( ref double io_value );
	void Serialise( ref string io_value );

	// Get/Set properties
	bool Serialise( Dictionary< string, string > _properties );
	bool BeginProperties( out IPropertySerialiser o_propertySerialiser );
	bool EndProperties();

	bool IsReading { get; }
	bool IsWriting { get; }

	bool Sentinal();
    bool EndOfSerialise();

	long Position { get; }
};
