/*
 * Fills and animates one results row: a coloured player plate, the name, and text plates for race
 * time, best lap and points. Start must run FindText on each plate before data arrives, since a
 * plate without its SpriteText ignores every setter. SetData with times calls the points-only
 * overload first, and each overload marks the row valid until Invalidate. ShowTimes and ShowPoints
 * bring in the name panel with one data panel and dismiss the other; Hide dismisses all three.
 */
using System;
using UnityEngine;

public class PipeGUI_NameTimeLapPoints : MonoBehaviour
{
	/// <summary>
	/// Wraps a GameObject and the SpriteText found under it; the property setters format values
	/// into that text.
	/// </summary>
	[Serializable]
	public class TextPlate
	{
		public GameObject m_object;

		private SpriteText m_text;

		public void FindText()
		{
			m_text = (m_object != null) ? m_object.GetComponentInChildren<SpriteText>() : null;
		}

		// Prints time formatted for race time.
		public void SetTime(int _lapsBehind, float _time)
		{
			if (m_text != null)
			{
				// A negative lap count means an absolute time: 83.5 seconds prints 1:23.500.
				// span.Minutes drops the hours, so 3700 seconds prints 1:40.000.
				if (_lapsBehind < 0)
				{
					TimeSpan span = TimeSpan.FromSeconds(_time);
					m_text.Text = string.Format("{0:D1}:{1:D2}.{2:D3}", span.Minutes, span.Seconds, span.Milliseconds);
				}
				else if (_lapsBehind == 0)
				{
					// A zero lap count shows the time gap as a plus-prefixed best-lap-formatted
					// value; a positive count such as 2 shows "+2" followed by the localized laps
					// word.
					m_text.Text = "+" + UIUtils.FormatBestLapTime(_time);
				}
				else
				{
					m_text.Text = "+" + _lapsBehind.ToString() + " " + Language.Get("ID_laps");
				}
			}
		}
		
		// Prints time formatted for best lap time.
		public float Time
		{
			set
			{
				if (m_text != null)
				{
					// Zero or negative means no lap was recorded, shown as dashes.
					if (value > 0)
					{
						TimeSpan span = TimeSpan.FromSeconds(value);
						m_text.Text = string.Format("{0:D1}:{1:D2}.{2:D3}", span.Minutes, span.Seconds, span.Milliseconds);
					}
					else
					{
						m_text.Text = "--:--.---";
					}
				}
			}
		}

		public int Points
		{
			set
			{
				if (m_text != null)
				{
					m_text.Text = value.ToString();
				}
			}
		}

		/// <summary>
		/// Only the root object's renderer is toggled; child renderers keep their state.
		/// </summary>
		public bool Active { set { if (m_object != null) { m_object.renderer.enabled = value; } } }
	}

	// Label for the player.
	public PackedSprite                              m_playerPlate;
	public SpriteText                                m_playerName;

	// Race time position and points.
	public TextPlate                                 m_raceTime;
	public TextPlate                                 m_bestLapTime;
	public TextPlate                                 m_points;
	
	// Widget groups to display data.
	public UIBistateInteractivePanel                 m_displayName;
	public UIBistateInteractivePanel                 m_displayTimes;
	public UIBistateInteractivePanel                 m_displayPoints;
	
	private bool                                     m_dataValid;
	
	private void Start()
	{
		if (m_raceTime != null)
		{
			m_raceTime.FindText();
		}
		if (m_bestLapTime != null)
		{
			m_bestLapTime.FindText();
		}
		if (m_points != null)
		{
			m_points.FindText();
		}
	}
	
	public void SetData(string _name, int _colourIndex, int _points)
	{
		if (m_playerPlate != null)
		{
			m_playerPlate.gameObject.active = true;
			m_playerPlate.PlayAnim(_colourIndex);
			((SpriteBase)m_playerPlate).defaultAnim = _colourIndex;
		}
		if (m_playerName != null)
		{
			m_playerName.Text = _name;
		}
		if (m_points != null)
		{
			m_points.Points = _points;
		}
		m_dataValid = true;
	}

	public void SetData(string _name, int _colourIndex, int _lapsBehind, float _raceTime, float _bestLap, int _points)
	{
		SetData(_name, _colourIndex, _points);
		
		if (m_raceTime != null)
		{
			m_raceTime.SetTime(_lapsBehind, _raceTime);
		}
		if (m_bestLapTime != null)
		{
			m_bestLapTime.Time = _bestLap;
		}
		m_dataValid = true;
	}

	// Invalidates the data so that everything stops updating.
	public void Invalidate()
	{
		m_dataValid = false;
	}

	public void ShowTimes()
	{
		BringInHelper(m_displayName);
		BringInHelper(m_displayTimes);
		DismissHelper(m_displayPoints);
	}

	public void ShowPoints()
	{
		BringInHelper(m_displayName);
		BringInHelper(m_displayPoints);
		DismissHelper(m_displayTimes);
	}

	public void Hide()
	{
		DismissHelper(m_displayName);
		DismissHelper(m_displayTimes);
		DismissHelper(m_displayPoints);
	}
	
	private static void BringInHelper(UIBistateInteractivePanel _panel)
	{
		_panel.gameObject.active = true;
		_panel.SendMessage("BringIn");
	}
	
	private static void DismissHelper(UIBistateInteractivePanel _panel)
	{
		// Panels that were never activated get no Dismiss message.
		if (_panel.gameObject.active)
		{
			_panel.SendMessage("Dismiss");
		}
	}
	
	public bool IsValid { get { return m_dataValid; } }
}
