using UnityEngine;

using JsonValue = LitJson.JsonData; 
using JsonObject = LitJson.JsonData;

#if ULTINY
using Ionic.Zlib;
#else
using System.IO.Compression;
#endif
