/*
 * Gives lazy global access to a scene settings object and its RenderSettings. When none has
 * registered through Awake, it instantiates Prefabs/SceneSettings from Resources.
 */
using UnityEngine;

public class SceneSettings : MonoBehaviour 
{
	private static GameObject s_sceneSettingsGameObject = null;
    private static RenderSettings s_renderSettings;

    public static GameObject GetGameObject()
    {
		GameObject obj = s_sceneSettingsGameObject;

		if (obj == null){
			GameObject prefab = Resources.Load("Prefabs/SceneSettings") as GameObject;
			obj = GameObject.Instantiate(prefab) as GameObject;
		}

		return obj;
    }
    
	/// <summary>
	/// Relies on the new instance's Awake, which runs during Instantiate, to fill s_renderSettings.
	/// </summary>
	public static RenderSettings RenderSettings { get { if (s_renderSettings == null) { GetGameObject(); } return s_renderSettings; } }

    protected void Awake()
    {
		s_sceneSettingsGameObject = this.gameObject;
        s_renderSettings = this.GetComponent<RenderSettings>();
    }

	void OnDestroy()
	{
		// Only the registered object clears the static reference.
		if (s_sceneSettingsGameObject == this.gameObject){
			s_sceneSettingsGameObject = null;
		}
	}

    
}
