/*
 * Runs the traffic-light start sequence. It reveals the panel, plays light animations 0, 1 and 2
 * with sounds, two then one second apart, and hides the panel two seconds after the last. With
 * m_test set, it starts itself one second after Start.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Gameplay/Race Countdown")]
public class RaceCountdown : MonoBehaviour
{
    public UIBistateInteractivePanel m_panel;
    public PackedSprite m_trafficLights;
    public AudioClip m_countdownAudio;
    public AudioClip m_startRaceAudio;
    
    public bool m_test;

    IEnumerator Start()
    {
        if (m_test)
        {
            yield return YieldCache.WaitForOneSecond;
            StartCoroutine(Countdown());
        }
    }

    public IEnumerator Countdown()
    {
        m_panel.Reveal();
        if (m_countdownAudio != null)
        {
            AudioSource.PlayClipAtPoint(m_countdownAudio, Vector3.zero);
        }
        m_trafficLights.PlayAnim(0);

        yield return YieldCache.WaitForTwoSeconds;
        if (m_countdownAudio != null)
        {
            AudioSource.PlayClipAtPoint(m_countdownAudio, Vector3.zero);
        }
        m_trafficLights.PlayAnim(1);

        yield return YieldCache.WaitForOneSecond;
        if (m_startRaceAudio != null)
        {
            AudioSource.PlayClipAtPoint(m_startRaceAudio, Vector3.zero);
        }
        m_trafficLights.PlayAnim(2);

        StartCoroutine(DelayedHide());
    }

    /// <summary>
    /// Resets the lights to animation 0 and hides the panel; StopAllCoroutines also cancels a
    /// pending DelayedHide and any Countdown running on this component.
    /// </summary>
    public void AbortCountdown()
    {
        m_trafficLights.PlayAnim(0);
        m_panel.Hide();
        StopAllCoroutines();
    }

    IEnumerator DelayedHide()
    {
        yield return YieldCache.WaitForTwoSeconds;
        m_panel.Hide();
    }
}
