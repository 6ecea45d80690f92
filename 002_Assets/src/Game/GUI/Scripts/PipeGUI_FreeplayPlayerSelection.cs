/*
 * Freeplay setup with four seat buttons, each set to human or AI, plus an AI difficulty toggle.
 * Start restores the saved difficulty, finds the GameManager and the seat buttons, and seeds each
 * seat from the GameManager's player masks. Refresh enables Next only when at least one seat is
 * human. Next packs the seat states into bit masks and hands them, with the difficulty, to the
 * GameManager before moving forward. The difficulty is saved to Settings when the screen is
 * destroyed.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/FreeplayPlayerSelection")]
public class PipeGUI_FreeplayPlayerSelection : MonoBehaviour
{
    private GameManager m_gameManager;
    private PipeGUI_FreeplayPlayerSelectButton[] m_playerButtons;

    public UIButton m_nextButton;
    public UIStateToggleBtn m_aiDifficultyButton;

    private static readonly string s_freeplayAIDifficulty = "Freeplay_AIDifficulty";
    private void Start()
    {
        LoadSettings();

        m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");
        // Next stays disabled until Refresh at the end of Start checks for a human seat.
        m_nextButton.controlIsEnabled = false;

        // Array index i is seat bit i: 0 bottom-left, 1 bottom-right, 2 top-left, 3 top-right. A
        // missing button object would throw on GetComponent.
        m_playerButtons = new PipeGUI_FreeplayPlayerSelectButton[4];
        m_playerButtons[0] = GameObject.Find("PipeGUI_PlayerSelectButton_BL").GetComponent<PipeGUI_FreeplayPlayerSelectButton>();
        m_playerButtons[1] = GameObject.Find("PipeGUI_PlayerSelectButton_BR").GetComponent<PipeGUI_FreeplayPlayerSelectButton>();
        m_playerButtons[2] = GameObject.Find("PipeGUI_PlayerSelectButton_TL").GetComponent<PipeGUI_FreeplayPlayerSelectButton>();
        m_playerButtons[3] = GameObject.Find("PipeGUI_PlayerSelectButton_TR").GetComponent<PipeGUI_FreeplayPlayerSelectButton>();

        int humanMask = (m_gameManager != null) ? m_gameManager.FreeplayHumanPlayerMask : 0;
        // Without a GameManager there are no humans and all four seats are AI (15 = binary 1111).
        int aiMask = (m_gameManager != null) ? m_gameManager.FreeplayAIPlayerMask : 15;

        for (int i = 0; i != 4; ++i)
        {
            m_playerButtons[i].Controller = this;
            // Human wins if a seat's bit is in both masks. For example, humanMask 5 (0101) makes
            // seats 0 and 2 human. A seat in neither mask keeps its button's current state.
            if ((humanMask & (1 << i)) != 0)
            {
                m_playerButtons[i].StateNum = (int)PipeGUI_FreeplayPlayerSelectButton.State.Human;
            }
            else if((aiMask & (1 << i)) != 0)
            {
                m_playerButtons[i].StateNum = (int)PipeGUI_FreeplayPlayerSelectButton.State.AI;
            }

            PipeGUI_Audio.EnableAudioInChildren(m_playerButtons[i].gameObject);
        }

        PipeGUI_Audio.EnableAudioInChildren(m_aiDifficultyButton.gameObject);
        PipeGUI_PunchAnim.EnableInChildren(m_aiDifficultyButton.gameObject);

        Refresh();
    }

    private void OnDestroy()
    {
        SaveSettings();
    }

    private void LoadSettings()
    {
        // Toggle state 1 is used when no difficulty has been saved.
        m_aiDifficultyButton.SetToggleState(Settings.GetInt(s_freeplayAIDifficulty, 1));
        RefreshAIText();
    }

    private void SaveSettings()
    {
        Settings.SetInt(s_freeplayAIDifficulty, m_aiDifficultyButton.StateNum);
    }

    public void Refresh()
    {
        bool anyPlayers = false;
        for(int i = 0; i != 4; ++i)
        {
            anyPlayers |= m_playerButtons[i].StateNum == (int)PipeGUI_FreeplayPlayerSelectButton.State.Human;
        }
        m_nextButton.controlIsEnabled = anyPlayers;
    }

    void OnBackSelected()
    {
        if (m_gameManager != null)
        {
            m_gameManager.GoBack();
            // Clearing the reference makes later Back or Next presses do nothing, so a double
            // press cannot navigate twice.
            m_gameManager = null;
        }
    }

    private void RefreshAIText()
    {
        SpriteText spriteText = m_aiDifficultyButton.GetComponentInChildren<SpriteText>();
        if(spriteText != null)
        {
            // The localisation key is built from the toggle's current state name.
            string localKey = "ID_" + m_aiDifficultyButton.StateName + "AIDifficulty";
            spriteText.Text = Language.Get(localKey);
        }
    }

    void OnNextSelected()
    {
        if (m_gameManager != null)
        {
            int humanMask = 0;
            int aiMask = 0;
            for (int i = 0; i != 4; ++i)
            {
                if (m_playerButtons[i].StateNum == (int)PipeGUI_FreeplayPlayerSelectButton.State.Human)
                {
                    // For example, seat 0 human and seat 3 AI give humanMask 1 and aiMask 8. Seats
                    // in any other state are left out of both masks.
                    humanMask |= (1 << (i & 31));
                }
                else if(m_playerButtons[i].StateNum == (int)PipeGUI_FreeplayPlayerSelectButton.State.AI)
                {
                    aiMask |= (1 << (i & 31));
                }
            }

            m_gameManager.FreeplayHumanPlayerMask = humanMask;
            m_gameManager.FreeplayAIPlayerMask = aiMask;
            m_gameManager.FreeplayAiDifficulty = (AIDifficulty)m_aiDifficultyButton.StateNum;
            m_gameManager.FreeplayControllers = null;

            m_gameManager.GoForward();
            m_gameManager = null;
        }
    }
}
