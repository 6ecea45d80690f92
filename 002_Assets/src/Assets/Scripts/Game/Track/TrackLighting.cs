/*
 * Holds a coarse grid of colour samples and blends it into a lighting colour at any normalised
 * position, next to serialized lightmap index and tiling data. Samples sit row by row in one flat
 * array, so every accessor relies on m_numCoarseSamplesX being the grid width.
 */
using UnityEngine;

[AddComponentMenu("Track/Track Lighting")]
public class TrackLighting : MonoBehaviour
{
	bool m_reversed = false;
	public Color32[] m_coarseSamples = null;
	public int m_numCoarseSamplesX = 0;
	public int m_numCoarseSamplesY = 0;

	public int lightmapIndex;
	public Vector4 lightmapTilingOffset;
	public Vector4 trackUVScaleOffset;

	public float m_lightmapPadding = 0f;

	public bool HasCoarseSamples
	{
		get
		{
			return ((m_coarseSamples != null) && (m_coarseSamples.Length > 0));
		}
	}

	/// <summary>
	/// Row-major lookup: with 4 samples per row, (1,2) reads element 9.
	/// </summary>
	public Color32 GetCoarseSample( int _x, int _y )
	{
		int index = _x + (_y * m_numCoarseSamplesX);
		return m_coarseSamples[ index ];
	}

	public void SetCoarseSample( int _x, int _y, Color32 _colour )
	{
		int index = _x + (_y * m_numCoarseSamplesX);
		m_coarseSamples[ index ] = _colour;
	}

	/// <summary>
	/// Bilinear blend of the four surrounding samples; the blended alpha, times 4, scales
	/// brightness, so alpha 0.5 doubles the colour and output alpha is always 1.
	/// </summary>
	public Color	CoarseSample( float _u, float _v )
	{
		float numX = m_numCoarseSamplesX-1;
		float numY = m_numCoarseSamplesY-1;
		
		float x = _u * numX;
		float y = _v * numY;
		
		int	lastX = m_numCoarseSamplesX-2;
		int	lastY = m_numCoarseSamplesY-2;
		
		// Clamping to the second-last cell keeps x1 in range: with 5 columns and u=1, x0=3 and
		// frac_x=1 give the last sample.
		int	x0 = MathUtils.Clamp( (int)x, 0, lastX );
		int	y0 = MathUtils.Clamp( (int)y, 0, lastY );
		int	x1 = x0+1;
		int y1 = y0+1;
		
		float	frac_x = Mathf.Clamp01( x - x0 );
		float frac_y = Mathf.Clamp01( y - y0 );
		
		int	rowIndex0 = y0 * m_numCoarseSamplesX;
		int	rowIndex1 = y1 * m_numCoarseSamplesX;
		
		Color	h00 = (Color)m_coarseSamples[ x0 + rowIndex0 ];
		Color	h10 = (Color)m_coarseSamples[ x1 + rowIndex0 ];
		Color	h01 = (Color)m_coarseSamples[ x0 + rowIndex1 ];
		Color	h11 = (Color)m_coarseSamples[ x1 + rowIndex1 ];
		
		Color	h0X = ColourUtils.LerpNoClamp( h00, h10, frac_x );
		Color	h1X = ColourUtils.LerpNoClamp( h01, h11, frac_x );
		Color	hXX = ColourUtils.LerpNoClamp( h0X, h1X, frac_y );
		
		float	hdr_scale1 = hXX.a * 4f;
		Color output;
		output.r = hXX.r * hdr_scale1;
		output.g = hXX.g * hdr_scale1;
		output.b = hXX.b * hdr_scale1;
		output.a = 1.0f;
		
		return output;
	}

	public void OnReverseTrack()
	{
		m_reversed = true;
	}

	public bool Reversed
	{
		get
		{
			return m_reversed;
		}
	}
}
