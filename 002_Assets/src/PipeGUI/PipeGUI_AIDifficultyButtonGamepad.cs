/*
 * Cycles an AI opponent setting with one gamepad button. A press while AI is off turns it on at
 * toggle state 0, and a press while it is on moves to the next state, or turns AI off when that
 * state would be 3. The AIEnabled setter swaps which of two object groups is active, and
 * RefreshAIText relabels the toggle from its state name.
 */
using UnityEngine;

public class PipeGUI_AIDifficultyButtonGamepad : MonoBehaviour
{
	public GameObject m_aiEnabledObjects;
	public GameObject m_aiDisabledObjects;
	public UIStateToggleBtn m_aiState;
	public string m_buttonName;
	
	private bool									m_aiEnabled;
	
	//
	// MonoBehaviour functions
	//
	
	void Start()
	{
	}
	
	void Update()
	{
		if (InputEx.GetButtonDown(m_buttonName))
		{
			if(AIEnabled)
			{
				int state = m_aiState.StateNum+1;
				if (state==3)
				{
					AIEnabled = false;
				}
				else
				{
					m_aiState.SetToggleState (state);
					RefreshAIText();
				}
			}
			else
			{
				AIEnabled = true;
				m_aiState.SetToggleState (0);
				RefreshAIText();
			}
		}
	}
	
	void RefreshAIText()
	{
		SpriteText text = m_aiState.GetComponentInChildren<SpriteText>();
		if(text != null)
		{
			string lang = "ID_" + m_aiState.StateName + "AIDifficulty";
			text.Text = Language.Get(lang);
		}		
	}
	
	public bool AIEnabled
	{
		get { return m_aiEnabled; }
		private set
		{
			m_aiEnabled = value;
			m_aiEnabledObjects.SetActiveRecursively(m_aiEnabled);
			m_aiDisabledObjects.SetActiveRecursively(!m_aiEnabled);
		}
	}
	
	public AIDifficulty Difficulty
	{
		get { return (AIDifficulty)m_aiState.StateNum;}
	}
} 
