// Stand-in for EZ GUI's UIManager (the scene's one UI manager: cameras, input blocking and locking), EZCameraSettings and EZScreenPlacement.
using UnityEngine;

public class EZCameraSettings
{
	public Camera camera;
	public LayerMask mask = -1;
}

public class UIManager : MonoBehaviour
{
	private static UIManager s_instance;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];
	public bool blockInput;

	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
			{
				Object[] found = FindObjectsOfType(typeof(UIManager));
				s_instance = found.Length > 0 ? found[0] as UIManager : null;
			}
			return s_instance;
		}
	}

	public static bool Exists()
	{
		return s_instance != null;
	}

	void Awake()
	{
		if (s_instance == null)
			s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	// No input is routed through this stand-in's controls, so there is nothing for a lock to hold back.
	public void LockInput()
	{
	}

	public void UnlockInput()
	{
	}

	public void ReplaceCamera(int index, Camera cam)
	{
		if (uiCameras == null || index < 0 || index >= uiCameras.Length)
			return;
		if (uiCameras[index] == null)
			uiCameras[index] = new EZCameraSettings();
		uiCameras[index].camera = cam;
	}
}

public class EZScreenPlacement : MonoBehaviour
{
	public enum HORIZONTAL_ALIGN
	{
		NONE,
		SCREEN_LEFT,
		SCREEN_RIGHT,
		SCREEN_CENTER,
		OBJECT
	}

	public enum VERTICAL_ALIGN
	{
		NONE,
		SCREEN_TOP,
		SCREEN_BOTTOM,
		SCREEN_CENTER,
		OBJECT
	}

	public class RelativeTo
	{
		public HORIZONTAL_ALIGN horizontal = HORIZONTAL_ALIGN.SCREEN_LEFT;
		public VERTICAL_ALIGN vertical = VERTICAL_ALIGN.SCREEN_TOP;
	}

	public Vector3 screenPos = Vector3.zero;
	public RelativeTo relativeTo = new RelativeTo();

	// Stand-in only: the pixel position (y up) that the last PositionOnScreen computed from screenPos and relativeTo; the transform is left as it is.
	public Vector3 ScreenPosition { get; private set; }

	public void PositionOnScreen()
	{
		float x = screenPos.x;
		float y = screenPos.y;
		switch (relativeTo.horizontal)
		{
			case HORIZONTAL_ALIGN.SCREEN_RIGHT: x = Screen.width + screenPos.x; break;
			case HORIZONTAL_ALIGN.SCREEN_CENTER: x = Screen.width * 0.5f + screenPos.x; break;
		}
		switch (relativeTo.vertical)
		{
			case VERTICAL_ALIGN.SCREEN_TOP: y = Screen.height + screenPos.y; break;
			case VERTICAL_ALIGN.SCREEN_CENTER: y = Screen.height * 0.5f + screenPos.y; break;
		}
		ScreenPosition = new Vector3(x, y, screenPos.z);
	}
}
