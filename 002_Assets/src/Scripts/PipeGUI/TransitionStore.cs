using UnityEngine;

// A named list of EZ GUI transitions that scripts look up by name or index.
[AddComponentMenu("GUI/Transition Store")]
public class TransitionStore : MonoBehaviour
{
	//-----------------------------------------
	//- Public Member Variables 
	public EZTransition[]	m_transitions;

	//-----------------------------------------
	//- Game Interface
	public int FindIndex(string _name)
	{
		if (m_transitions != null)
		{
			for (int i = 0; i < m_transitions.Length; ++i)
			{
				if (m_transitions[i] != null && m_transitions[i].name == _name)
				{
					return i;
				}
			}
		}
		return -1;
	}

	public EZTransition FindTransition(string _name)
	{
		int index = FindIndex(_name);
		return (index >= 0) ? m_transitions[index] : null;
	}
}
