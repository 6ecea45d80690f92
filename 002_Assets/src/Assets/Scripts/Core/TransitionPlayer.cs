using UnityEngine;

// Plays the transitions of its store on this game object.
[AddComponentMenu("GUI/Transition Player")]
public class TransitionPlayer : TransitionStore
{
	//============================================================
	// Public interface
	//============================================================

	//-------------------------------------------
	//! Starts the transition at _index (the others are stopped unless _stopOthers is false).
	//-------------------------------------------
	public EZTransition Play(int _index, bool _stopOthers = true)
	{
		if (m_transitions == null || _index < 0 || _index >= m_transitions.Length)
		{
			return null;
		}

		if (_stopOthers)
		{
			for (int i = 0; i < m_transitions.Length; ++i)
			{
				if (i != _index && m_transitions[i] != null && m_transitions[i].IsRunning())
				{
					m_transitions[i].StopSafe();
				}
			}
		}

		EZTransition transition = m_transitions[_index];
		if (transition.MainSubject == null)
		{
			transition.MainSubject = gameObject;
		}
		transition.Start();
		return transition;
	}
}
