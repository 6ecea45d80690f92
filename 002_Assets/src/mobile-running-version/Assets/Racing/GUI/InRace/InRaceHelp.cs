/*
 * Passes the race to the help panel, then shows the instructor's tap-to-race speech and waits
 * until that coroutine finishes. HideImmediate stops the wait and hides the speech.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("GUI/In Race Help")]
public class InRaceHelp : MonoBehaviour
{
	public PipeGUI_InstructorSpeech m_instructorSpeech;

	public PipeGUI_RaceHelp m_help;

	public IEnumerator DisplayHelp(RaceEvent _race)
	{
		if (this.m_help)
			this.m_help.SetRace(_race);
		if (this.m_instructorSpeech != null)
			yield return base.StartCoroutine(this.m_instructorSpeech.DisplayAndWait(string.Empty, Language.Get("ID_TapToRace"), false));
		yield break;
	}

	public void HideImmediate()
	{
		base.StopAllCoroutines();
		if (this.m_instructorSpeech != null)
			this.m_instructorSpeech.HideImmediate();
	}
}
