/*
 * Gamepad variant of freeplay setup. Each of four join buttons reports to this controller, and a
 * joined player takes the lowest free of four colours, which is also their player slot. Next is
 * enabled while any button is joined. It builds the masks by colour slot: a joined slot becomes
 * human and adds its controller index in slot order, and other slots become AI when AI is enabled.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/FreeplayPlayerSelectionGamepad")]
public class PipeGUI_FreeplayPlayerSelectionGamepad : MonoBehaviour
{
    private GameManager m_gameManager;
    private PipeGUI_PlayerSelectButtonGamepad[] m_playerButtons;
    /// <summary>
    /// m_colourMap[c] holds the button that owns colour c, or null if c is free, so no two buttons
    /// share a colour.
    /// </summary>
    private PipeGUI_PlayerSelectButtonGamepad[] m_colourMap;

    public UIButton m_nextButton;
    public PipeGUI_AIDifficultyButtonGamepad m_aiDifficultyButton;
    
    private void Start()
    {
        LoadSettings();

        m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");
        m_nextButton.controlIsEnabled = false;

        m_playerButtons = new PipeGUI_PlayerSelectButtonGamepad[4];
        m_colourMap = new PipeGUI_PlayerSelectButtonGamepad[4];
        m_playerButtons[0] = GameObject.Find("PipeGUI_PlayerSelectButtonGamepad_P1").GetComponent<PipeGUI_PlayerSelectButtonGamepad>();
        m_playerButtons[1] = GameObject.Find("PipeGUI_PlayerSelectButtonGamepad_P2").GetComponent<PipeGUI_PlayerSelectButtonGamepad>();
        m_playerButtons[2] = GameObject.Find("PipeGUI_PlayerSelectButtonGamepad_P3").GetComponent<PipeGUI_PlayerSelectButtonGamepad>();
        m_playerButtons[3] = GameObject.Find("PipeGUI_PlayerSelectButtonGamepad_P4").GetComponent<PipeGUI_PlayerSelectButtonGamepad>();

        for(int i = 0; i != 4; ++i)
        {
            m_playerButtons[i].Controller = this;
        }

        Refresh();
    }

    private void OnDestroy()
    {
        SaveSettings();
    }

    private void LoadSettings()
    {
    }

    private void SaveSettings()
    {
    }

    public void Refresh()
    {
        bool anyPlayers = false;
        for (int i = 0; i != 4; ++i)
        {
            anyPlayers |= m_playerButtons[i].Joined;
        }
        m_nextButton.controlIsEnabled = anyPlayers;
    }

    public void OnBackSelected()
    {
        if (m_gameManager != null)
        {
            m_gameManager.GoBack();
            m_gameManager = null;
        }
    }

    public void OnJoinedGame(PipeGUI_PlayerSelectButtonGamepad _button)
    {
        // If all four colours are taken, the button's colour is left unchanged.
        for(int nextColour = 0; nextColour != 4; ++nextColour)
        {
            if(m_colourMap[nextColour] == null)
            {
                m_colourMap[nextColour] = _button;
                _button.Colour = nextColour;
                break;
            }
        }
    }

    /// <summary>
    /// Frees the current colour, then tries the following colours in turn, wrapping at 4. The
    /// fourth step returns to the freed colour, so the button always ends with one. For example,
    /// holding 1 with 2 taken and 3 free gives 3; with 2, 3 and 0 taken it goes back to 1.
    /// </summary>
    public void NextColour(PipeGUI_PlayerSelectButtonGamepad _button)
    {
        int colour = _button.Colour;
        m_colourMap[colour] = null;
        for(int i = 0; i < 4; ++i)
        {
            ++colour;
            colour %= 4;
            if(m_colourMap[colour] == null)
            {
                m_colourMap[colour] = _button;
                _button.Colour = colour;
                break;
            }
        }
    }

    public void OnLeftGame(PipeGUI_PlayerSelectButtonGamepad _button)
    {
        // This relies on Colour still being the slot the button was given when it joined.
        m_colourMap[_button.Colour] = null;
    }

    void OnNextSelected()
    {
        if (m_gameManager != null)
        {
            int[] controllers = new int[4];
            bool  useAI       = m_aiDifficultyButton.AIEnabled;
            int   humanMask   = 0;
            int   aiMask      = 0;
            int   nextIndex   = 0;
            for (int i = 0; i != 4; ++i)
            {
                // A slot whose button is no longer Joined counts as empty and may become AI.
                if (m_colourMap[i] != null && m_colourMap[i].Joined)
                {
                    humanMask |= (1 << (i & 31));
                    // Controller indices are packed from the front in colour order. For example,
                    // colours 0 and 2 joined on controllers 3 and 1 give humanMask 5 and
                    // controllers {3, 1, 0, 0}. Unused entries stay 0.
                    controllers[nextIndex++] = m_colourMap[i].ControllerIndex;
                }
                else if(useAI)
                {
                    aiMask |= (1 << (i & 31));
                }
            }

            m_gameManager.FreeplayHumanPlayerMask = humanMask;
            m_gameManager.FreeplayAIPlayerMask = aiMask;
            m_gameManager.FreeplayAiDifficulty = m_aiDifficultyButton.Difficulty;
            m_gameManager.FreeplayControllers = controllers;

            m_gameManager.GoForward();
            m_gameManager = null;
        }
    }
}
