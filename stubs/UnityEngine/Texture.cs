// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Texture, Texture2D (pixels kept in memory, real PNG load/encode), RenderTexture and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
	}

	public class Texture : Object
	{
		TextureWrapMode m_wrapMode = TextureWrapMode.Repeat;

		public virtual int width { get { return 0; } set { } }
		public virtual int height { get { return 0; } set { } }
		public TextureWrapMode wrapMode { get { return m_wrapMode; } set { m_wrapMode = value; } }
	}

	public sealed class Texture2D : Texture
	{
		int m_width;
		int m_height;
		TextureFormat m_format;
		Color[] m_pixels;

		public Texture2D(int _width, int _height) : this(_width, _height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int _width, int _height, TextureFormat _format, bool _mipmap)
		{
			m_width = Math.Max(_width, 0);
			m_height = Math.Max(_height, 0);
			m_format = _format;
			m_pixels = new Color[m_width * m_height];
			name = "";
		}

		public override int width { get { return m_width; } set { } }
		public override int height { get { return m_height; } set { } }
		public TextureFormat format { get { return m_format; } }

		internal static Color32 ToColor32(Color _c)
		{
			return new Color32(ToByte(_c.r), ToByte(_c.g), ToByte(_c.b), ToByte(_c.a));
		}

		internal static Color ToColor(Color32 _c)
		{
			return new Color(_c.r / 255.0f, _c.g / 255.0f, _c.b / 255.0f, _c.a / 255.0f);
		}

		static byte ToByte(float _f)
		{
			return (byte)Math.Round(Math.Min(Math.Max(_f, 0.0f), 1.0f) * 255.0f);
		}

		int Wrap(int _i, int _size)
		{
			if (wrapMode == TextureWrapMode.Clamp)
				return Math.Min(Math.Max(_i, 0), _size - 1);
			int r = _i % _size;
			return r < 0 ? r + _size : r;
		}

		public Color GetPixel(int _x, int _y)
		{
			if (m_width == 0 || m_height == 0)
				return new Color(0, 0, 0, 0);
			return m_pixels[Wrap(_y, m_height) * m_width + Wrap(_x, m_width)];
		}

		public void SetPixel(int _x, int _y, Color _color)
		{
			if (_x >= 0 && _y >= 0 && _x < m_width && _y < m_height)
				m_pixels[_y * m_width + _x] = _color;
		}

		public Color GetPixelBilinear(float _u, float _v)
		{
			float x = _u * m_width - 0.5f;
			float y = _v * m_height - 0.5f;
			int x0 = (int)Math.Floor(x);
			int y0 = (int)Math.Floor(y);
			float fx = x - x0;
			float fy = y - y0;
			Color c00 = GetPixel(x0, y0), c10 = GetPixel(x0 + 1, y0);
			Color c01 = GetPixel(x0, y0 + 1), c11 = GetPixel(x0 + 1, y0 + 1);
			return Lerp(Lerp(c00, c10, fx), Lerp(c01, c11, fx), fy);
		}

		static Color Lerp(Color _a, Color _b, float _t)
		{
			return new Color(_a.r + (_b.r - _a.r) * _t, _a.g + (_b.g - _a.g) * _t, _a.b + (_b.b - _a.b) * _t, _a.a + (_b.a - _a.a) * _t);
		}

		public Color32[] GetPixels32()
		{
			Color32[] result = new Color32[m_pixels.Length];
			for (int i = 0; i < result.Length; ++i)
				result[i] = ToColor32(m_pixels[i]);
			return result;
		}

		public void SetPixels32(Color32[] _colors)
		{
			for (int i = 0; i < m_pixels.Length && i < _colors.Length; ++i)
				m_pixels[i] = ToColor(_colors[i]);
		}

		public void Apply()
		{
		}

		public bool Resize(int _width, int _height)
		{
			m_width = Math.Max(_width, 0);
			m_height = Math.Max(_height, 0);
			m_pixels = new Color[m_width * m_height];
			return true;
		}

		// Nothing is rendered, so the screen (or the active render texture) reads as opaque black.
		public void ReadPixels(Rect _source, int _destX, int _destY)
		{
			ReadPixels(_source, _destX, _destY, true);
		}

		public void ReadPixels(Rect _source, int _destX, int _destY, bool _recalculateMipMaps)
		{
			int w = (int)_source.width;
			int h = (int)_source.height;
			for (int y = 0; y < h; ++y)
				for (int x = 0; x < w; ++x)
					SetPixel(_destX + x, _destY + y, new Color(0, 0, 0, 1));
		}

		public bool LoadImage(byte[] _data)
		{
			int w, h;
			Color32[] pixels = Png.Decode(_data, out w, out h);
			if (pixels == null)
			{
				Resize(8, 8);
				for (int i = 0; i < m_pixels.Length; ++i)
					m_pixels[i] = new Color(1, 0, 1, 1);
				return false;
			}
			Resize(w, h);
			SetPixels32(pixels);
			return true;
		}
	}

	public sealed class RenderTexture : Texture
	{
		static RenderTexture s_active;
		static readonly List<RenderTexture> s_temporaries = new List<RenderTexture>();

		int m_width;
		int m_height;
		int m_depth;

		public RenderTexture(int _width, int _height, int _depth)
		{
			m_width = _width;
			m_height = _height;
			m_depth = _depth;
			name = "";
		}

		public override int width { get { return m_width; } set { m_width = value; } }
		public override int height { get { return m_height; } set { m_height = value; } }
		public int depth { get { return m_depth; } set { m_depth = value; } }

		internal static void ResetState()
		{
			s_active = null;
			s_temporaries.Clear();
		}

		public static RenderTexture active { get { return s_active; } set { s_active = value; } }

		public static RenderTexture GetTemporary(int _width, int _height)
		{
			return GetTemporary(_width, _height, 0);
		}

		public static RenderTexture GetTemporary(int _width, int _height, int _depthBuffer)
		{
			for (int i = 0; i < s_temporaries.Count; ++i)
			{
				RenderTexture rt = s_temporaries[i];
				if (rt != null && rt.m_width == _width && rt.m_height == _height && rt.m_depth == _depthBuffer)
				{
					s_temporaries.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(_width, _height, _depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture _temp)
		{
			if (_temp != null && !s_temporaries.Contains(_temp))
				s_temporaries.Add(_temp);
		}
	}

	// Minimal PNG codec (8-bit, non-interlaced) behind Texture2D.LoadImage and Application.CaptureScreenshot; rows are bottom-up as in Unity.
	static class Png
	{
		static readonly byte[] c_signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] s_crcTable;

		static uint Crc(byte[] _data, int _offset, int _count)
		{
			if (s_crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; ++n)
				{
					uint c = n;
					for (int k = 0; k < 8; ++k)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				s_crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = _offset; i < _offset + _count; ++i)
				crc = s_crcTable[(crc ^ _data[i]) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		static void WriteUInt(Stream _s, uint _v)
		{
			_s.WriteByte((byte)(_v >> 24)); _s.WriteByte((byte)(_v >> 16)); _s.WriteByte((byte)(_v >> 8)); _s.WriteByte((byte)_v);
		}

		static uint ReadUInt(byte[] _d, int _o)
		{
			return ((uint)_d[_o] << 24) | ((uint)_d[_o + 1] << 16) | ((uint)_d[_o + 2] << 8) | _d[_o + 3];
		}

		static void WriteChunk(Stream _s, string _type, byte[] _data)
		{
			byte[] chunk = new byte[4 + _data.Length];
			for (int i = 0; i < 4; ++i)
				chunk[i] = (byte)_type[i];
			_data.CopyTo(chunk, 4);
			WriteUInt(_s, (uint)_data.Length);
			_s.Write(chunk, 0, chunk.Length);
			WriteUInt(_s, Crc(chunk, 0, chunk.Length));
		}

		public static byte[] Encode(Color32[] _pixels, int _width, int _height)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = _height - 1; y >= 0; --y)
			{
				raw.WriteByte(0);
				for (int x = 0; x < _width; ++x)
				{
					Color32 c = _pixels[y * _width + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
				raw.WriteTo(z);

			MemoryStream png = new MemoryStream();
			png.Write(c_signature, 0, c_signature.Length);
			MemoryStream header = new MemoryStream();
			WriteUInt(header, (uint)_width);
			WriteUInt(header, (uint)_height);
			header.WriteByte(8); header.WriteByte(6); header.WriteByte(0); header.WriteByte(0); header.WriteByte(0);
			WriteChunk(png, "IHDR", header.ToArray());
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		public static Color32[] Decode(byte[] _data, out int o_width, out int o_height)
		{
			o_width = 0;
			o_height = 0;
			try
			{
				if (_data == null || _data.Length < 8)
					return null;
				for (int i = 0; i < 8; ++i)
					if (_data[i] != c_signature[i])
						return null;
				int width = 0, height = 0, bitDepth = 0, colorType = 0, interlace = 0;
				byte[] palette = null, paletteAlpha = null;
				MemoryStream idat = new MemoryStream();
				int pos = 8;
				while (pos + 8 <= _data.Length)
				{
					int length = (int)ReadUInt(_data, pos);
					string type = System.Text.Encoding.ASCII.GetString(_data, pos + 4, 4);
					int start = pos + 8;
					if (type == "IHDR")
					{
						width = (int)ReadUInt(_data, start);
						height = (int)ReadUInt(_data, start + 4);
						bitDepth = _data[start + 8];
						colorType = _data[start + 9];
						interlace = _data[start + 12];
					}
					else if (type == "PLTE")
					{
						palette = new byte[length];
						Array.Copy(_data, start, palette, 0, length);
					}
					else if (type == "tRNS")
					{
						paletteAlpha = new byte[length];
						Array.Copy(_data, start, paletteAlpha, 0, length);
					}
					else if (type == "IDAT")
						idat.Write(_data, start, length);
					else if (type == "IEND")
						break;
					pos = start + length + 4;
				}
				if (width <= 0 || height <= 0 || bitDepth != 8 || interlace != 0)
					return null;
				int channels;
				switch (colorType)
				{
					case 0: channels = 1; break;
					case 2: channels = 3; break;
					case 3: channels = 1; break;
					case 4: channels = 2; break;
					case 6: channels = 4; break;
					default: return null;
				}
				if (colorType == 3 && palette == null)
					return null;

				int stride = width * channels;
				byte[] raw = new byte[(stride + 1) * height];
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
				{
					int read = 0;
					while (read < raw.Length)
					{
						int n = z.Read(raw, read, raw.Length - read);
						if (n <= 0)
							return null;
						read += n;
					}
				}

				byte[] prev = new byte[stride];
				byte[] line = new byte[stride];
				Color32[] pixels = new Color32[width * height];
				for (int y = 0; y < height; ++y)
				{
					int filter = raw[y * (stride + 1)];
					Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
					for (int i = 0; i < stride; ++i)
					{
						int a = i >= channels ? line[i - channels] : 0;
						int b = prev[i];
						int c = i >= channels ? prev[i - channels] : 0;
						int p;
						switch (filter)
						{
							case 1: p = a; break;
							case 2: p = b; break;
							case 3: p = (a + b) >> 1; break;
							case 4:
								int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
								p = (pa <= pb && pa <= pc) ? a : (pb <= pc ? b : c);
								break;
							default: p = 0; break;
						}
						line[i] = (byte)(line[i] + p);
					}
					int row = (height - 1 - y) * width;
					for (int x = 0; x < width; ++x)
					{
						int o = x * channels;
						Color32 col;
						switch (colorType)
						{
							case 0: col = new Color32(line[o], line[o], line[o], 255); break;
							case 2: col = new Color32(line[o], line[o + 1], line[o + 2], 255); break;
							case 3:
								int idx = line[o];
								byte alpha = (paletteAlpha != null && idx < paletteAlpha.Length) ? paletteAlpha[idx] : (byte)255;
								col = 3 * idx + 2 < palette.Length ? new Color32(palette[3 * idx], palette[3 * idx + 1], palette[3 * idx + 2], alpha) : new Color32(0, 0, 0, alpha);
								break;
							case 4: col = new Color32(line[o], line[o], line[o], line[o + 1]); break;
							default: col = new Color32(line[o], line[o + 1], line[o + 2], line[o + 3]); break;
						}
						pixels[row + x] = col;
					}
					byte[] t = prev; prev = line; line = t;
				}
				o_width = width;
				o_height = height;
				return pixels;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
