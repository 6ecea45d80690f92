/*
 * Shows instructor speech-bubble messages one at a time as coroutines that the caller yields on.
 * Each public DisplayAndWait variant calls Enable, runs DisplayAndWaitImpl once per message or per
 * text line, and then calls Disable. DisplayAndWaitImpl scales the bubble in and pulses the prompt
 * alpha every frame while m_active is true. When Hide, HideSmoothly or an allowed click clears
 * m_active, it scales the bubble out. OnStateChange listeners get Show and Hide for each message,
 * and HideImmediate when the coroutines are stopped.
 */
using System.Collections;
using UnityEngine;

public class PipeGUI_InstructorSpeech : MonoBehaviour
{
    private bool m_active;
    private bool m_allowClickToClose;

    public SpriteText m_text;
    public SpriteText m_closePrompt;
    public UIButton m_optionalButton;
    public PipeGUI_Instructor m_instructor;
    public GameObject m_objectToScale;
    public bool m_dontActivateRecursively;

    public delegate void StateChange(State _state);
    public event StateChange OnStateChange;

    public enum State
    {
        Hide = 0,
        HideImmediate = 1,
        Show = 2,
    }

    void Start()
    {
        // The bubble stays inactive until a DisplayAndWait call runs Enable.
        gameObject.SetActiveRecursively(false);    
    }

    public IEnumerator DisplayAndWaitBreakLines(string _message, string _closePrompt, bool _showOptionalButton = false)
    {
        Enable(_showOptionalButton);
        // Each line becomes its own bubble and must be dismissed separately. For example, "A\nB"
        // shows A, waits, then shows B.
        string[] messages = _message.Split('\n');
        foreach(string message in messages)
        {
            yield return StartCoroutine(DisplayAndWaitImpl(message, _closePrompt));
        }
        Disable();
    }

    public IEnumerator DisplayAndWaitBreakLines(LocString[] _messages, string _closePrompt, bool _showOptionalButton = false)
    {
        Enable(_showOptionalButton);
        foreach (LocString message in _messages)
        {
            foreach (string line in message.Text.Split('\n'))
            {
                yield return StartCoroutine(DisplayAndWaitImpl(line, _closePrompt));
            }
        }
        Disable();
    }

    public IEnumerator DisplayAndWait(LocString[] _messages, string _closePrompt, bool _showOptionalButton = false)
    {
        Enable(_showOptionalButton);
        foreach(LocString message in _messages)
        {
            yield return StartCoroutine(DisplayAndWaitImpl(message.Text, _closePrompt));
        }
        Disable();
    }

    public IEnumerator DisplayAndWait(string _message, string _closePrompt, bool _showOptionalButton = false)
    {
        Enable(_showOptionalButton);
        yield return StartCoroutine(DisplayAndWaitImpl(_message, _closePrompt));
        Disable();
    }

    private void Enable(bool _showOptionalButton)
    {
        if (m_instructor != null)
        {
            m_instructor.ShowTalking();
        }
        if (m_dontActivateRecursively)
        {
            // With this flag set, only this object is activated, so children keep their own active
            // states.
            gameObject.active = true;
        }
        else
        {
            gameObject.SetActiveRecursively(true);
        }
        if (m_optionalButton != null)
        {
            m_optionalButton.gameObject.SetActiveRecursively(_showOptionalButton);
        }
    }

    private void Disable()
    {
        if (m_instructor != null)
        {
            m_instructor.Hide();
        }
        gameObject.SetActiveRecursively(false);
        // The exit animation leaves the scale at zero. Resetting it here leaves the object at
        // normal size the next time it is activated.
        GameObject scaledObject = (m_objectToScale != null) ? m_objectToScale : gameObject;
        scaledObject.transform.localScale = Vector3.one;
    }

    private IEnumerator DisplayAndWaitImpl(string _message, string _closePrompt)
    {
        if(OnStateChange != null) OnStateChange(State.Show);
        m_active = true;
        GameObject scaledObject = (m_objectToScale != null) ? m_objectToScale : gameObject;
        AnimateScale.Do(scaledObject, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, Vector3.one, EZAnimation.cubicOut, 0.2f);

        if (m_text != null)
        {
            m_text.Text = _message;
        }

        if (m_instructor != null)
        {
            m_instructor.PlayTalkAnim();
        }

        // An empty prompt turns off click-to-close, so the message ends only through Hide,
        // HideImmediate or a later AllowClickToClose = true. A null prompt would throw here.
        m_allowClickToClose = _closePrompt.Length > 0;
        Color promptColour = Color.black;
        if(m_closePrompt != null)
        {
            m_closePrompt.Text = _closePrompt;
            promptColour = m_closePrompt.Color;
        }

        while(m_active)
        {
            // Alpha runs from 0.2 to 1.0 and back over about 2.3 s. For example, at t = 0.5 s,
            // PingPong(0.35, 0.8) = 0.35, giving 0.55.
            promptColour.a = 0.2f + Mathf.PingPong(Time.timeSinceLevelLoad * 0.7f, 0.8f);
            if (m_allowClickToClose && m_closePrompt != null)
            {
                m_closePrompt.SetColor(promptColour);
            }
            if (m_optionalButton != null && m_optionalButton.spriteText != null)
            {
                m_optionalButton.spriteText.SetColor(promptColour);
            }
            yield return null;
        }
        if(OnStateChange != null) OnStateChange(State.Hide);
        AnimateScale.Do(scaledObject, EZAnimation.ANIM_MODE.To, Vector3.zero, EZAnimation.cubicOut, 0.2f);
        // Waiting the same 0.2 s as the scale-out lets the next message or Disable start only
        // after the bubble has shrunk.
        yield return YieldCache.WaitForSeconds(0.2f);
    }

    public void HideImmediate()
    {
        // This stops the coroutines started on this component, including DisplayAndWaitImpl, so no
        // Hide state event follows. HideImmediate is raised instead.
        StopAllCoroutines();
        m_active = false;
        gameObject.SetActiveRecursively(false);
        if (m_instructor != null)
        {
            m_instructor.HideImmediate();
        }
        if(OnStateChange != null)
        {
            OnStateChange(State.HideImmediate);
        }
    }

    public void Hide()
    {
        m_active = false;
    }

    public void HideSmoothly()
    {
        Hide();
    }

    public bool AllowClickToClose
    { 
        set
        {
            m_allowClickToClose = value;
        }
    }

    void OnClicked()
    {
        // Clicks are ignored while the frame delta is zero, such as when game time is stopped.
        if (Time.deltaTime > 0 && m_allowClickToClose)
        {
            m_active = false;
        }
    }
}
