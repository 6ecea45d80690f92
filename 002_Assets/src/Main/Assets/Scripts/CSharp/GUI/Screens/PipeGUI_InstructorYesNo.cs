/*
 * Asks a yes/no question through the speech bubble on the same object and routes the answer to
 * callbacks that are held only while the question is shown. DisplayAndWait removes the GUI layer
 * from every UI camera mask, puts the instructor model, if any, in its talking stance, and waits
 * on the bubble. Once that ends, it restores the stance, clears both callbacks and adds the GUI
 * layer back. The confirm and cancel handlers call their callback, if set, with this component and
 * then hide the bubble.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PipeGUI_InstructorSpeech))]
public class PipeGUI_InstructorYesNo : MonoBehaviour
{
	public delegate void DialogDelegate(UnityEngine.Object _dialog);

	// The speech text bubble.
	private PipeGUI_InstructorSpeech                  m_speech;

	private PipeGUI_InstructorYesNo.DialogDelegate    m_confirm;
	private PipeGUI_InstructorYesNo.DialogDelegate    m_cancel;

	// The computer 3D model.
	public PipeGUI_Instructor                         m_instructor;

	// Called when the script instance is being loaded.
	private void Awake()
	{
		m_speech = GetComponent<PipeGUI_InstructorSpeech>();
	}

	public System.Collections.IEnumerator DisplayAndWait(string _message, PipeGUI_InstructorYesNo.DialogDelegate _confirm, PipeGUI_InstructorYesNo.DialogDelegate _cancel)
	{
		gameObject.active = true;
		DisableControls();
		m_confirm = _confirm;
		m_cancel = _cancel;
		if (m_instructor != null)
		{
			m_instructor.SetTalkingStance();
			m_instructor.PlayTalkAnim();
		}
		yield return StartCoroutine(m_speech.DisplayAndWait(_message, string.Empty, false));
		if (m_instructor != null)
		{
			m_instructor.SetDefaultStance();
		}
		m_confirm = null;
		m_cancel = null;
		EnableControls();
	}

	private void OnConfirmSelected()
	{
		if (m_confirm != null)
		{
			m_confirm.Invoke(this);
		}
		m_speech.Hide();
	}

	private void OnCancelSelected()
	{
		if (m_cancel != null)
		{
			m_cancel.Invoke(this);
		}
		m_speech.Hide();
	}

	private void DisableControls()
	{
		UIManager manager = UIManager.instance;
		// Each layer is one bit, so a layer index of 8 would give a mask of 256.
		int guiLayerMask = 1 << LayerMask.NameToLayer("GUI");
		for (int iii = 0; iii < manager.uiCameras.Length; ++iii)
		{
			EZCameraSettings settings = manager.uiCameras[iii];
			settings.mask &= ~guiLayerMask;
			manager.ReplaceCamera(iii, settings.camera);
		}
	}

	private void EnableControls()
	{
		UIManager manager = UIManager.instance;
		int guiLayerMask = 1 << LayerMask.NameToLayer("GUI");
		for (int iii = 0; iii < manager.uiCameras.Length; ++iii)
		{
			EZCameraSettings settings = manager.uiCameras[iii];
			settings.mask |= guiLayerMask;
			manager.ReplaceCamera(iii, settings.camera);
		}
	}
}
