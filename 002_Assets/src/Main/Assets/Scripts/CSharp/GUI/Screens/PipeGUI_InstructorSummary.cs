/*
 * Starts the assigned speech bubble's coroutine with empty text and a close prompt.
 */
using UnityEngine;

public class PipeGUI_InstructorSummary : MonoBehaviour
{
	// The speech text bubble.
	public PipeGUI_InstructorSpeech m_speech;

	private void Reveal()
	{
		if (m_speech != null)
		{
			StartCoroutine(m_speech.DisplayAndWait(string.Empty, "Tap to close", false));
		}
	}
}
