using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioPlayer))]
public class PipeGUI_Panel_Audio : MonoBehaviour
{
	private AudioPlayer m_audioPlayer;

	public AudioBank m_audioBankBringIn;	// Bank to play when bringing in the panel.
	public float m_delayBringIn;			// Additional delay on top of the base delay for the type of panel.

	public AudioBank m_audioBankDismiss;	// Bank to play when dismissing the panel.
	public float m_delayDismiss;			// Additional delay on top of the base delay for the type of panel.

	private void Start()
	{
		m_audioPlayer = GetComponent<AudioPlayer>();
	}

	// Called when the props are brought in.
	private void BringIn()
	{
		// Stops any pending delayed sound, so quick bring-in/dismiss pairs play only the latest
		// bank.
		StopAllCoroutines();
		if (m_audioBankBringIn != null)
		{
			StartCoroutine(PlayAudio(m_audioBankBringIn, m_delayBringIn));
		}
	}

	// Called when the props are dismissed.
	private void Dismiss()
	{
		StopAllCoroutines();
		if (m_audioBankDismiss != null)
		{
			StartCoroutine(PlayAudio(m_audioBankDismiss, m_delayDismiss));
		}
	}

	private System.Collections.IEnumerator PlayAudio(AudioBank _bank, float _delay)
	{
		// The delay counts real time at the given pause level, not scaled game time. With zero
		// delay, the clip still plays after the wait yields.
		yield return StartCoroutine(YieldCache.WaitForRealSeconds(_delay, PauseLevel.Game));

		m_audioPlayer.PlayRandomGUIClip(_bank, 1f, 1f);
	}
}
