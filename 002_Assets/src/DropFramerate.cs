/*
 * Slows the game on purpose by blocking the main thread for a set number of milliseconds in every
 * Update and every FixedUpdate.
 */
using System;
using System.Threading;

using UnityEngine;

[AddComponentMenu("Debug/Drop Framerate")]
public class DropFramerate : MonoBehaviour
{
	private TimeSpan m_updateDelay;
	private TimeSpan m_fixedUpdateDelay;

	public int m_updateMilliseconds;
	public int m_fixedUpdateMilliseconds;

	// Use this for initialization
	void Awake()
	{
		// Delays are fixed here, so editing the millisecond fields during play has no effect.
		m_updateDelay = new TimeSpan(0, 0, 0, 0, m_updateMilliseconds);
		m_fixedUpdateDelay = new TimeSpan(0, 0, 0, 0, m_fixedUpdateMilliseconds);
	}

	// Update is called once per frame
	void Update()
	{
		Thread.Sleep(m_updateDelay);
	}

	void FixedUpdate()
	{
		Thread.Sleep(m_fixedUpdateDelay);
	}
}
