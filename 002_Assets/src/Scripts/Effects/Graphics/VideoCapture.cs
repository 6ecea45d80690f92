/*
 * Records gameplay as a numbered PNG sequence in a named folder under the persistent data path,
 * toggled with Backspace or an on-screen button. While recording, Time.captureFramerate ties game
 * time to rendered frames, and each LateUpdate saves one screenshot. The controls appear only
 * while not recording. A notice label with a one-pixel dark shadow is drawn in the bottom-right
 * corner at all times.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

[AddComponentMenu("Graphics/Video Capture")]
public class VideoCapture : MonoBehaviour
{
	private void Start()
	{
		string directory = string.Format("{0}/{1}/", Application.persistentDataPath, this.m_name);
		if (!Directory.Exists(directory))
		{
			Directory.CreateDirectory(directory);
		}
		Debug.Log("Starting capture: " + directory);
		this.m_copyrightNotice = new GUIContent(string.Format("Copyright {0} Example Studio", DateTime.Now.Year));
		this.m_recordInfo = new GUIContent("Press backspace to toggle recording");
	}

	private void OnDestroy()
	{
		// Returns game time to real time once this object goes away.
		Time.captureFramerate = 0;
	}

	private void OnGUI()
	{
		GUIStyle style = GUI.skin.FindStyle("label");
		if (Time.captureFramerate == 0)
		{
			GUILayout.BeginVertical(new GUILayoutOption[0]);
			GUI.color = Color.red;
			GUILayout.Label(this.m_recordInfo, style, new GUILayoutOption[0]);
			if (GUILayout.Button("Record", new GUILayoutOption[0]))
			{
				// Time scale is forced back to 1, since a paused game would capture identical
				// frames.
				Time.timeScale = 1f;
				Time.captureFramerate = this.m_framerate;
			}
			if (Time.timeScale == 0f)
			{
				if (GUILayout.Button("Play", new GUILayoutOption[0]))
				{
					Time.timeScale = 1f;
				}
			}
			else if (GUILayout.Button("Pause", new GUILayoutOption[0]))
			{
				Time.timeScale = 0f;
			}
			GUILayout.EndVertical();
		}
		Vector2 size = style.CalcSize(this.m_copyrightNotice);
		Vector2 position = new Vector2((float)Screen.width - (size.x + 5f), (float)Screen.height - (size.y + 5f));
		GUI.color = Color.black;
		GUI.Label(new Rect(position.x + 1f, position.y + 1f, size.x, size.y), this.m_copyrightNotice, style);
		GUI.color = Color.red;
		GUI.Label(new Rect(position.x, position.y, size.x, size.y), this.m_copyrightNotice, style);
	}

	private void LateUpdate()
	{
		if (Input.GetKeyDown(KeyCode.Backspace))
		{
			// The frame on which the key toggles recording saves no screenshot.
			if (Time.captureFramerate == 0)
			{
				Time.timeScale = 1f;
				Time.captureFramerate = this.m_framerate;
			}
			else
			{
				Time.captureFramerate = 0;
			}
		}
		else if (Time.captureFramerate > 0)
		{
			// Frames use a six-digit zero-padded index, for example Frame000042.png. m_frameIndex
			// keeps counting across recording sessions.
			string path = string.Format("{0}/{1}/Frame{2:000000}.png", Application.persistentDataPath, this.m_name, this.m_frameIndex);
			Application.CaptureScreenshot(path);
			this.m_frameIndex++;
		}
	}

	public string m_name;

	public int m_framerate;

	private GUIContent m_copyrightNotice;

	private GUIContent m_recordInfo;

	private int m_frameIndex;
}
