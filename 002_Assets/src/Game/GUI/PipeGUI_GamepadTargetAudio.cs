/*
 * Plays a random clip from m_targetMovedAudio each time UIGamepadManager raises its target-moved
 * event. Start subscribes and reuses or adds an AudioPlayer, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class PipeGUI_GamepadTargetAudio : MonoBehaviour 
{
    public AudioBank m_targetMovedAudio;
    private AudioPlayer m_audioPlayer;

    // Use this for initialization
    void Start()
    {
        m_audioPlayer = GetComponent<AudioPlayer>();
        if (m_audioPlayer == null)
        {
            m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
        }

        UIGamepadManager.OnTargetMovedEvent += OnTargetMoved;
    }

    void OnDestroy()
    {
        UIGamepadManager.OnTargetMovedEvent -= OnTargetMoved;
    }

    void OnTargetMoved()
    {
        m_audioPlayer.PlayRandomGUIClip(m_targetMovedAudio, 1.0f, 1.0f);
    }
}
