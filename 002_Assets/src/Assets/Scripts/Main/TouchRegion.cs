/*
 * Tracks whether a screen rectangle, minus an optional cutout, is touched this frame and last
 * frame, to report press and release edges. Both rects are converted to pixels from the Screen
 * size at the moment they are set.
 */
using UnityEngine;

public class TouchRegion
{
	public TouchRegion(Rect _region)
	{
		m_hitRect = new Rect(_region.xMin * Screen.width, _region.yMin * Screen.height, _region.xMax * Screen.width, _region.yMax * Screen.height);
		m_isDownThisFrame = false;
		m_isDownLastFrame = false;
	}
	
	public void SetCutout(Rect _region)
	{
		m_cutoutRect = new Rect(_region.xMin * Screen.width, _region.yMin * Screen.height, _region.xMax * Screen.width, _region.yMax * Screen.height);
		m_hasCutout = true;
	}
	
	public void ClearCutout()
	{
		m_hasCutout = false;
	}
	
	public void PreUpdate()
	{
		m_isDownLastFrame = m_isDownThisFrame;
		m_isDownThisFrame = false;
	}
	
	public void Touch(Vector3 position)
	{
		// Only the first hit in a frame counts; later ones change nothing.
		if(!m_isDownThisFrame && m_hitRect.Contains(position) != false)
		{
			if(!m_hasCutout || m_cutoutRect.Contains(position) == false)
			{
				m_isDownThisFrame = true;
			}
		}
	}
	
	/// <summary>
	/// Unlike Touch, it reports whether the position was accepted, which TouchInputManager uses to
	/// decide whether to track edge distances.
	/// </summary>
	public bool Touch2(Vector3 position)
	{
		if(m_hitRect.Contains(position) != false)
		{
			if(!m_hasCutout || m_cutoutRect.Contains(position) == false)
			{
				m_isDownThisFrame = true;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// True only on the frame the region first becomes touched.
	/// </summary>
	public bool GetTouchDown()
	{
		return m_isDownThisFrame && !m_isDownLastFrame;
	}
	
	public bool GetTouchUp()
	{
		return !m_isDownThisFrame && m_isDownLastFrame;
	}
	
	private Rect	m_hitRect;
	private Rect	m_cutoutRect;
	private bool	m_hasCutout;
	private bool	m_isDownThisFrame;
	private bool	m_isDownLastFrame;
}
