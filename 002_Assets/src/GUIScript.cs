using UnityEngine;

[ExecuteInEditMode]
public class GUIScript : MonoBehaviour
{
	public delegate void DoGUI();
	public event DoGUI DoGUIEvent;
	
	GUIContent m_menuButtonText;
	public GUISkin guiSkin;

	// Use this for initialization
	void Awake()
	{
		// don't use the GUI Layout invoked, as we don't use the GUILayout API (it's expensive)
		useGUILayout = false;
	}
	
	// Use this for initialization
	void Start()
	{
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Menu))
		{
			Application.LoadLevel("Menu");
		}
	}
	
	void OnDestroy()
	{
		// Clearing the subscribers stops this object holding on to registered callers after it is
		// destroyed.
		DoGUIEvent = null;
		guiSkin = null;
	}
	
	
	void OnGUI()
	{
		if (guiSkin == null)
		{
			return;
		}
		
		// make sure the GUI is conform to the correct aspect ratio (so textures don't go stretchy)
		GUI.skin = guiSkin;
		// Scales from a 1920x1200 layout. On a 960x600 screen both factors are 0.5.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / 1920f, Screen.height / 1200f, 1));
		
		if (DoGUIEvent != null)
		{
			DoGUIEvent();
		}
	}
	
	/// <summary>
	/// Register and Unregister only affect the instances that exist at call time. Instances created
	/// later get no earlier registrations.
	/// </summary>
	public static GUIScript[] Get()
	{
		return FindObjectsOfType(typeof(GUIScript)) as GUIScript[];
	}
	
	public static void Register(DoGUI _func)
	{
		GUIScript[] scripts = Get();
		if (scripts != null)
		{
			for(int i = 0; i < scripts.Length; i++)
			{
				scripts[i].DoGUIEvent += _func;
			}
		}
	}
	
	public static void Unregister(DoGUI _func)
	{
		GUIScript[] scripts = Get();
		if (scripts != null)
		{
			for(int i = 0; i < scripts.Length; i++)
			{
				scripts[i].DoGUIEvent -= _func;
			}
		}
	}
}
