using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/PlayerSelectButtonGamepad")]
public class PipeGUI_PlayerSelectButtonGamepad : MonoBehaviour
{
	public enum State
	{
		Waiting = 0,
		Joined
	}
	
	public UIStateToggleBtn			m_overlay;
	public SpriteRoot				m_colourSprite;
	public int						m_controllerIndex;
	public string					m_joinButtonName = "Grapple";
	public string					m_colourButtonName = "Grapple";
	public string					m_leaveButtonName = "Back";
	
	private PipeGUI_FreeplayPlayerSelectionGamepad m_controller;
	private bool					m_joined;
	private int						m_colour = -1;
	
	//
	// properties
	//
	
	public int Colour
	{
		get { return m_colour; }
		set
		{
			m_colour = value;
			RefreshColour();
		}
	}
	
	public PipeGUI_FreeplayPlayerSelectionGamepad Controller
	{
		set { m_controller = value; }
	}
	
	public int ControllerIndex
	{
		get { return m_controllerIndex; }
	}
	
	public bool Joined
	{
		get { return m_joined; }
	}
	
	//
	// functions
	//
	
	void Start()
	{
		SetJoined(false);
	}
	
	void Update()
	{
		if (m_controller == null)
		{
			return;
		}
		
		if (!m_joined)
		{
			if (InputEx.GetButtonDown(m_joinButtonName, m_controllerIndex))
			{
				SetJoined(true);
				m_controller.OnJoinedGame(this);
				m_controller.Refresh();
			}
		}
		else if (InputEx.GetButtonDown(m_leaveButtonName, m_controllerIndex))
		{
			m_controller.OnLeftGame(this);
			SetJoined(false);
			m_controller.Refresh();
		}
		else if (InputEx.GetButtonDown(m_colourButtonName, m_controllerIndex))
		{
			m_controller.NextColour(this);
		}
	}
	
	private void SetJoined(bool _joined)
	{
		m_joined = _joined;
		if (!m_joined)
		{
			m_colour = -1;
		}
		if (m_overlay != null)
		{
			m_overlay.SetToggleState((int)(m_joined ? State.Joined : State.Waiting));
		}
		RefreshColour();
	}
	
	private void RefreshColour()
	{
		if (m_colourSprite != null)
		{
			m_colourSprite.Hide(m_colour < 0);
			if (m_colour >= 0)
			{
				m_colourSprite.SetColor(Vehicle.GetBrightColourForPlayer(m_colour));
			}
		}
	}
}
