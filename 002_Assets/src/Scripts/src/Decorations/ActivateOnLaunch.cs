using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//
// Will enable the children and connected game objects of a transform when started.
// Objects being disabled can be activated after a delay.
//
public class ActivateOnLaunch : MonoBehaviour
{
	RaceManager m_raceManager;
	List<Transform> m_activationList;

	public float m_delay;

	private void Start()
	{
		// Holds every inactive descendant at any depth, captured once at Start.
		m_activationList = new List<Transform>();
		Transform thisTransform = transform;

		// Build the activation list based on children that are disabled.
		int childCount = thisTransform.GetChildCount();
		for (int i = 0; i < childCount; ++i)
		{
			Transform child = thisTransform.GetChild(i);
			AddToActivationList(child);
		}

		// Find the race manager, if it exists, otherwise assume we're starting right away.
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent += OnRaceStart;
			m_raceManager.OnRaceReplayEvent += OnRaceReplay;
		}
		else
		{
			// Without a race manager, activation happens right away, after m_delay.
			OnRaceStart(null, null);
		}
	}

	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent -= OnRaceStart;
			m_raceManager.OnRaceReplayEvent -= OnRaceReplay;
		}
	}

	private void OnRaceStart(object _sender, System.EventArgs _args)
	{
		// Coroutines cannot start on an inactive GameObject.
		if (gameObject.active)
		{
			StartCoroutine(ActivateCoroutine(m_delay));
		}
	}

	private IEnumerator ActivateCoroutine(float _delay)
	{
		if (_delay > 0.0f)
		{
			yield return new WaitForSeconds(_delay);
		}

		SetActivationList(true);
		gameObject.BroadcastMessage("ActivateOnLaunch_Launch", SendMessageOptions.DontRequireReceiver);
	}

	private void OnRaceReplay(object _sender, System.EventArgs _args)
	{
		// Broadcast first, while listed objects are still active, because BroadcastMessage only
		// reaches active objects. Stopping coroutines cancels a pending delayed activation.
		gameObject.BroadcastMessage("ActivateOnLaunch_Replay", SendMessageOptions.DontRequireReceiver);
		SetActivationList(false);
		StopAllCoroutines();
	}

	private void AddToActivationList(Transform _transform)
	{
		// Children are searched even when this object is listed, so nested inactive objects are
		// each toggled.
		if (!_transform.gameObject.active)
		{
			m_activationList.Add(_transform);
		}

		int childCount = _transform.GetChildCount();
		for (int i = 0; i < childCount; ++i)
		{
			Transform child = _transform.GetChild(i);
			AddToActivationList(child);
		}
	}

	private void SetActivationList(bool _active)
	{
		int count = m_activationList.Count;
		for (int i = 0; i < count; ++i)
		{
			m_activationList[i].gameObject.active = _active;
		}
	}
}
