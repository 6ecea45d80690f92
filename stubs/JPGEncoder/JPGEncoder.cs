// Stand-in for the JPGEncoder script (Unity wiki): baseline JPEG encoding of Unity pixels (Color32[], rows bottom-up) handed to BitMiracle.LibJpeg.NET, 8 scanlines at a time, yielding between blocks.
using System;
using System.Collections;
using System.IO;
using BitMiracle.LibJpeg.Classic;
using UnityEngine;

public class JPGEncoder
{
	private readonly Color32[] m_pixels;
	private readonly int m_width;
	private readonly int m_height;
	private readonly int m_quality;
	private IEnumerator m_encoding;
	private byte[] m_bytes;

	public bool isDone;

	public JPGEncoder(Texture2D texture, float quality)
		: this(texture.GetPixels32(), texture.width, texture.height, quality)
	{
	}

	public JPGEncoder(Color32[] pixels, int width, int height, float quality)
	{
		if (pixels == null || width <= 0 || height <= 0 || pixels.Length < width * height)
			throw new ArgumentException("JPGEncoder: the pixels do not fill " + width + "x" + height);
		m_pixels = pixels;
		m_width = width;
		m_height = height;
		m_quality = Math.Max(1, Math.Min(100, (int)Math.Round(quality)));
	}

	// A coroutine: encodes the image, yielding null after each blocksPerFrame 8x8 blocks (never if blocksPerFrame <= 0).
	public IEnumerator doEncoding(int blocksPerFrame)
	{
		if (isDone)
			yield break;
		if (m_encoding == null)
			m_encoding = Encode(blocksPerFrame);
		while (m_encoding.MoveNext())
			yield return null;
	}

	// The JPEG file's bytes; finishes the encoding first where doEncoding has not.
	public byte[] GetBytes()
	{
		if (!isDone)
		{
			IEnumerator rest = doEncoding(0);
			while (rest.MoveNext())
			{
			}
		}
		return m_bytes;
	}

	private IEnumerator Encode(int _blocksPerFrame)
	{
		MemoryStream stream = new MemoryStream();
		jpeg_compress_struct compressor = new jpeg_compress_struct(new jpeg_error_mgr());
		compressor.jpeg_stdio_dest(stream);
		compressor.Image_width = m_width;
		compressor.Image_height = m_height;
		compressor.Input_components = 3;
		compressor.In_color_space = J_COLOR_SPACE.JCS_RGB;
		compressor.jpeg_set_defaults();
		compressor.jpeg_set_quality(m_quality, true);
		compressor.jpeg_start_compress(true);

		int blocksPerStrip = (m_width + 7) / 8;
		int blocksSinceYield = 0;
		byte[][] rows = new byte[8][];
		for (int i = 0; i < rows.Length; ++i)
			rows[i] = new byte[m_width * 3];

		for (int top = 0; top < m_height; top += 8)
		{
			int count = Math.Min(8, m_height - top);
			for (int i = 0; i < count; ++i)
			{
				byte[] row = rows[i];
				int src = (m_height - 1 - (top + i)) * m_width;
				for (int x = 0; x < m_width; ++x)
				{
					Color32 pixel = m_pixels[src + x];
					row[x * 3] = pixel.r;
					row[x * 3 + 1] = pixel.g;
					row[x * 3 + 2] = pixel.b;
				}
			}
			compressor.jpeg_write_scanlines(rows, count);

			blocksSinceYield += blocksPerStrip;
			if (_blocksPerFrame > 0 && blocksSinceYield >= _blocksPerFrame && top + 8 < m_height)
			{
				blocksSinceYield = 0;
				yield return null;
			}
		}

		compressor.jpeg_finish_compress();
		m_bytes = stream.ToArray();
		isDone = true;
	}
}
