/*
 * Singleton MonoBehaviour whose static OnEnterState and OnLeaveState calls forward to the live
 * instance; they are ignored when no instance exists.
 */
using UnityEngine;

public class AdManager : MonoBehaviour
{
	public enum State
	{
		TitleScreen,
	};

	private static AdManager s_instance = null;

	private void Awake()
	{
		// Only one instance is kept: a second one logs an error and destroys its whole GameObject.
		if (s_instance != null)
		{
			Debug.LogError("This shouldn't happen");
			Destroy(gameObject);
			return;
		}

		s_instance = this;
	}

	private void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	public static void OnEnterState(State _state)
	{
		if (s_instance != null)
		{
			s_instance.OnEnterStateImpl(_state);
		}
	}

	public static void OnLeaveState(State _state)
	{
		if (s_instance != null)
		{
			s_instance.OnLeaveStateImpl(_state);
		}
	}

	public void OnEnterStateImpl(State _state)
	{
	}

	public void OnLeaveStateImpl(State _state)
	{
	}
}
