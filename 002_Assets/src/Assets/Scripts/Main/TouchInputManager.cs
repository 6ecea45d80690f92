/*
 * Splits the screen into touch regions for the human players and feeds device touches into them
 * each frame. Event_ConfigureForHumanPlayers must run first: it builds one TouchRegion and one
 * CornerMask per human, indexed by the order of set bits in the corner mask rather than by player
 * slot. Update clears each region's current-frame state and then routes every live touch; with one
 * human it also tracks how far the innermost edge touches reach on each side, read through
 * TouchLeft and TouchRight. Event_ConfigureCutout carves the same corner out of every region.
 */
using UnityEngine;

public class TouchInputManager : MonoBehaviour
{
	//-----------------------------------------------------------------------
	// Public types
	//-----------------------------------------------------------------------
	public enum Corner
	{
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight,
	}

	public enum CornerMask
	{
		None	= 0,
		/// <summary>
		/// Each mask bit matches a Corner value, so bit n of a human-player mask means a player at
		/// Corner n.
		/// </summary>
		BottomLeft	= 1 << (int)Corner.BottomLeft,
		BottomRight	= 1 << (int)Corner.BottomRight,
		TopLeft	= 1 << (int)Corner.TopLeft,
		TopRight	= 1 << (int)Corner.TopRight,
		All		= BottomLeft | BottomRight | TopLeft | TopRight,
	}

	public enum Cutout
	{
		Disabled,
		BottomLeft,
		BottomRight,
	}
	
	public enum SinglePlayerMode
	{
		Screen,
		Edges,
	}

	//-----------------------------------------------------------------------
	// Public members
	//-----------------------------------------------------------------------
	public float					m_widescreenTouchScale = 4.0f / 3.0f;
	/// <summary>
	/// Fraction of screen height; TouchButtonSize derives the width so the button is square in
	/// pixels.
	/// </summary>
	public float                    m_touchButtonSize = 0.25f;
	public float					m_visibleButtonSize = 0.125f;
	/// <summary>
	/// Edge-zone threshold for a single player on the -1..1 horizontal scale; 0.5 means the outer
	/// quarter of each side.
	/// </summary>
	public float                    m_maxTouchBorder = 0.5f;

	//-----------------------------------------------------------------------
	// Private members
	//-----------------------------------------------------------------------
	private CornerMask[]	m_playerCorners;
	private TouchRegion[]	m_playerTouchRegions;
	private int 			m_numHumanPlayers;
	private float			m_touchLeft;
	private float			m_touchRight;

	//-----------------------------------------------------------------------
	public void Event_ConfigureForHumanPlayers(int _humanPlayerMask)
	{
		Vector2	size = TouchButtonSize();

		// Array slots follow set bits in corner order, so mask 0b1010 gives slot 0 to BottomRight
		// and slot 1 to TopRight.
		m_numHumanPlayers = BitUtils.BitCount(_humanPlayerMask);

		m_playerTouchRegions = new TouchRegion[m_numHumanPlayers];
		m_playerCorners = new CornerMask[m_numHumanPlayers];
		
		// Bits 0 and 2 are the left-hand corners and bits 1 and 3 the right-hand ones, so the
		// two-player branch below catches one human on each side.
		bool top = ((_humanPlayerMask & 0x05) != 0);
		bool bottom = ((_humanPlayerMask & 0x0a) != 0);
		if(m_numHumanPlayers == 1)
		{
			m_playerTouchRegions[0] = new TouchRegion(new Rect(0.0f, 0.0f, 1.0f, 1.0f));
			m_playerCorners[0] = CornerMask.All;
		}
		else if(m_numHumanPlayers == 2 && top && bottom)
		{
			// Put players across the bottom.
			
			int humanCount = 0;
			for(int cornerIndex = 0; cornerIndex != 4; cornerIndex ++)
			{
				if((_humanPlayerMask & (1 << cornerIndex)) != 0)
				{
					float x = 0.0f;
					CornerMask mask = CornerMask.None;
					switch((Corner)cornerIndex)
					{
					case Corner.BottomLeft:	// Fall through
					case Corner.TopLeft:
						x = 0.0f;
						mask = CornerMask.BottomLeft | CornerMask.TopLeft;
						break;
					case Corner.BottomRight:	// Fall through
					case Corner.TopRight:
						x = 1.0f - size.x;
						mask = CornerMask.BottomRight | CornerMask.TopRight;
						break;
					}
					
					// Each player gets a full-height strip one button wide at their side, and the
					// mask claims both corners of that side.
					m_playerTouchRegions[humanCount] = new TouchRegion(new Rect(x, 0.0f, size.x, 1.0f));
					m_playerCorners[humanCount] = mask;
					humanCount ++;
				}
			}
		}
		else//2 in same column or more
		{
			// Put players in each corner
			int humanCount = 0;
			for(int cornerIndex = (int)Corner.BottomLeft; cornerIndex != (int)Corner.TopRight + 1; cornerIndex ++)
			{
				if((_humanPlayerMask & (1 << cornerIndex)) != 0)
				{
					float x = 0.0f;
					float y = 0.0f;
					switch((Corner)cornerIndex)
					{
					case Corner.BottomLeft:
						x = 0.0f;
						y = 0.0f;
						break;
					case Corner.BottomRight:
						x = 1.0f - size.x;
						y = 0.0f;
						break;
					case Corner.TopLeft:
						x = 0.0f;
						y = 1.0f - size.y;
						break;
					case Corner.TopRight:
						x = 1.0f - size.x;
						y = 1.0f - size.y;
						break;
					}
					
					// Corner regions are one button in size, anchored to their screen corner.
					m_playerTouchRegions[humanCount] = new TouchRegion(new Rect(x, y, size.x, size.y));
					m_playerCorners[humanCount] = (CornerMask)(1 << cornerIndex);
					humanCount ++;
				}
			}
		}
		
		// A value of 1 means no edge touch yet on either side.
		m_touchLeft = 1;
		m_touchRight = 1;
	}
	
	public void Event_ConfigureCutout(Cutout cutout)
	{
		Vector2 size = TouchButtonSize();
		switch(cutout)
		{
		// Relies on the regions built by Event_ConfigureForHumanPlayers; any unlisted value also
		// clears the cutout.
		case Cutout.Disabled:	// Fall through
		default:
			foreach(TouchRegion region in m_playerTouchRegions)
			{
				region.ClearCutout();
			}
			break;
			
		case Cutout.BottomLeft:
		{
			float x = 0.0f;
			float y = 0.0f;
			Rect cutoutRect = new Rect(x, y, size.x, size.y);
			
			foreach(TouchRegion region in m_playerTouchRegions)
			{
				region.SetCutout(cutoutRect);
			}
		}
			break;
		case Cutout.BottomRight:
		{
			float x = 1.0f - size.x;
			float y = 0.0f;
			Rect cutoutRect = new Rect(x, y, size.x, size.y);
			
			foreach(TouchRegion region in m_playerTouchRegions)
			{
				region.SetCutout(cutoutRect);
			}
		}
			break;
		}
	}
	
	private Vector2 TouchButtonSize()
	{
		float x = m_touchButtonSize * ((float)Screen.height / (float)Screen.width);
		float y = m_touchButtonSize;
		
		// Aspect ratios of about 3:2 and wider enlarge both sides; at 1920x1080 this gives 0.1875
		// by 0.333.
		if((float)Screen.width / (float)Screen.height >= 1.499f)
		{
			x *= m_widescreenTouchScale;
			y *= m_widescreenTouchScale;
		}
		
		return new Vector2(x, y);
	}
	
	private void Update()
	{
		if(m_playerTouchRegions != null)
		{
			// Update last frame's state
			foreach(TouchRegion region in m_playerTouchRegions)
			{
				// Must happen before any touch is routed, so GetTouchDown and GetTouchUp compare
				// against last frame.
				region.PreUpdate();
			}

			bool firstTouch = true;

			for(int i = 0;i < Input.touchCount;i++ )
			{
				Touch touch = Input.GetTouch(i);
				
				TouchPhase phase = touch.phase;
				// Touches that end this frame are skipped, so their region reads as released.
				if(phase != TouchPhase.Ended
				   && phase != TouchPhase.Canceled)
				{
					HandleTouch(ref firstTouch, touch.position);
				}
			}
		}
	}
	
	private void HandleTouch(ref bool firstTouch, Vector3 position)
	{
		if(m_numHumanPlayers == 1)
		{
			if(m_playerTouchRegions[0].Touch2(position))
			{
				// Only the first accepted touch of the frame resets the edge values; later touches
				// can only lower them, so the frame keeps the innermost edge touch.
				if(firstTouch)
				{
					firstTouch = false;
					m_touchLeft = 1f;
					m_touchRight = 1f;
				}

				// Maps pixels to -1..1; on a 1000-pixel screen a touch at 900 gives 0.8, which
				// beats 0.5 and sets TouchRight to 0.8, while one at 600 gives 0.2 and changes
				// nothing.
				float x = 2 * position.x / Screen.width - 1;
				if(x > m_maxTouchBorder)
				{
					if(x < m_touchRight)
					{
						m_touchRight = x;
					}
				}
				else if( -x > m_maxTouchBorder)
				{
					if( -x < m_touchLeft)
					{
						m_touchLeft = -x;
					}
				}
			}
		}
		else
		{
			// Every region sees every touch, so overlapping regions can both register it.
			foreach(TouchRegion region in m_playerTouchRegions)
			{
					region.Touch(position);
			}
		}	
	}
	
	//-----------------------------------------------------------------------
	// Public functions.
	//-----------------------------------------------------------------------
	
	public CornerMask GetCornerMask(int _playerIndex)
	{
		// The index is a slot in the configured arrays, not a player number.
		return m_playerCorners[_playerIndex];
	}
	
	public TouchRegion GetTouchRegion(int _playerIndex)
	{
		return m_playerTouchRegions[_playerIndex];	
	}

	//-----------------------------------------------------------------------
	// Public.
	//-----------------------------------------------------------------------
	
	public int NumHumans
	{
		get{ return m_numHumanPlayers; }
	}

	public float TouchLeft
    {
		get{ return m_touchLeft; }
    }
    public float TouchRight
    {
		get{ return m_touchRight; }
    }
}
