/*
 * Describes an atlas laid out as a grid of equal tiles and maps a frame index to that tile's
 * rectangle, in pixels or in UV space. Frames run row by row, and with m_flipY rows count from the
 * opposite edge, e.g. frame 5 on a 4x4 grid is column 1, row 1, flipped to row 2.
 */
using UnityEngine;

public class SimpleAtlas : ScriptableObject {
	[System.Serializable]
	public class Animation {
		// Indices
		public int m_beginFrame;
		public int m_endFrame;
		
		public int m_frameRate;	// Frames per second
	}
	
	public Animation[] m_animations;
	
	public int m_atlasResolution;	// e.g. 512
	
	public int m_tileWidth;
	public int m_tileHeight;
	
	public int m_tilesX;
	public int m_tilesY;
	
	public bool m_flipY;
	
	public Rect GetFrameRect(int _frameIndex) {
		int x = _frameIndex % m_tilesX;
		int y = _frameIndex / m_tilesX;
		
		if (m_flipY) {
			y = (m_tilesY - (1 + y));
		}
		
		
		// [0,1] -> pixel space
		return new Rect(x * m_tileWidth, y * m_tileHeight, m_tileWidth, m_tileHeight);
	}
	
	public Rect GetFrameUVRect(int _frameIndex) {
		int x = _frameIndex % m_tilesX;
		int y = _frameIndex / m_tilesX;
		
		if (m_flipY) {
			y = (m_tilesY - (1 + y));
		}
		
		// Both axes divide by m_atlasResolution, so 64-pixel tiles in a 512 atlas span 0.125.
		float uvDelta = 1.0f / (float)m_atlasResolution;
		
		float tileWidthUV = (float)m_tileWidth * uvDelta;
		float tileHeightUV = (float)m_tileHeight * uvDelta;
		
		// [0,1] -> UV space
		return new Rect(x * tileWidthUV, y * tileHeightUV, tileWidthUV, tileHeightUV);
	}
}
