/*
 * Plays a random clip from an assigned audio bank when a control on the same object changes value.
 * Start registers OnValueChanged with the ControlBase and AutoSpriteControlBase found on the
 * object. It also adds an AudioPlayer if the object has none.
 */
using UnityEngine;

public class PipeGUI_Audio : MonoBehaviour
{
	public AudioBank				m_audioBank;
	
	private ControlBase				m_control;
	private AutoSpriteControlBase 	m_spriteControl;
	private AudioPlayer				m_audioPlayer;
	
	//
	// static functions
	//
	
	public static void EnableAudioInChildren(GameObject gameObject)
    {
        // enable sound in children
        PipeGUI_Audio[] audio = GameObjectUtils.GetComponentsInChildren<PipeGUI_Audio>(gameObject);
        // EnableAudioInChildren re-enables each PipeGUI_Audio found under the given object.
        foreach(PipeGUI_Audio a in audio)
        {
            a.enabled = true;
        }        
    }
	
	//
	// MonoBehaviour functions
	//
	
	void Start()
	{
		m_control = GetComponent<ControlBase>();
		if(m_control != null)
		{
			m_control.AddValueChangedDelegate(OnValueChanged);
		}
		
		m_spriteControl = GetComponent<AutoSpriteControlBase>();
		if(m_spriteControl != null)
		{
			m_spriteControl.AddValueChangedDelegate(OnValueChanged);
		}
		
		// audio
		m_audioPlayer = GetComponent<AudioPlayer>();
		if(m_audioPlayer == null)
		{
			m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		}
	}
	
	//
	// Private functions events
	//
	
	void OnValueChanged(IUIObject obj)
	{
		GameObject gameObject = obj.gameObject;
			
		UIRadioBtn toggle = gameObject.GetComponent<UIRadioBtn>();
		if(toggle != null)
		{
			if(!toggle.Value)
			{
				// For radio buttons, only the change to on plays a sound.
				return; // ignore toggle off
			}
		}
	
		if(m_audioBank != null)
		{
			// Without an assigned bank the change is silent.
			m_audioPlayer.PlayRandomGUIClip(m_audioBank, 1, 1);
		}
	}
}
