using System.Collections.Generic;
using UnityEngine;

public class PipeGUI_InstructorWelcome : MonoBehaviour
{
	// The speech text bubble.
	public PipeGUI_InstructorSpeech m_speech;

	// Messages displayed by the instructor.
	public LocString[] m_messages;

	// Has this panel been displayed during play session?
	private static bool s_openedThisPlaythrough;

	// Have we opened the advice dialog?
	private bool m_isOpen;

	private void Start()
	{
		if (UIGamepadManager.IsGamepadActive)
		{
			// On gamepad, the second message switches to its gamepad string with the button name
			// as its one argument. This needs at least two messages.
			m_messages[1].ID += AppSettings.LocSuffixGamepad;
			string tapString = "A";
			m_messages[1].NumArgs = 1;
			m_messages[1][0] = tapString;
		}

		if (!s_openedThisPlaythrough)
		{
			// Waits half a second before checking. This is skipped once any instance has shown the
			// panel this session.
			Invoke("CheckForOpen", 0.5f);
		}
	}
	
	private void CheckForOpen()
	{
		// Open single time per game session
		if (!s_openedThisPlaythrough && Settings.PlayedCount <= 1)
		{
			// The static flag is set before opening, so later instances of this screen in the same
			// session never reopen it.
			s_openedThisPlaythrough = true;
			OpenDialog();
		}
	}

	private void OpenDialog()
	{
		if (!m_isOpen)
		{
			// m_isOpen clears only when the speech coroutine ends, so opens requested while a
			// message is showing are ignored.
			m_isOpen = true;
			StartCoroutine(OpenDialogAndWait());
		}
	}

	private System.Collections.IEnumerator OpenDialogAndWait()
	{
		yield return StartCoroutine(m_speech.DisplayAndWait(m_messages, "Tap", false));
		m_isOpen = false;
	}

	private System.Collections.IEnumerator OpenDialogAndWait(string _text)
	{
		yield return StartCoroutine(m_speech.DisplayAndWait(_text, "Tap", false));
		m_isOpen = false;
	}

	public void OpenDialog(string _text)
	{
		if (!m_isOpen)
		{
			m_isOpen = true;
			StartCoroutine(OpenDialogAndWait(_text));
		}
	}
}
