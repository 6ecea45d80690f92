/*
 * Single scene instance that builds gamepad button icons. Awake stores itself as the instance that
 * Get returns, and OnDestroy clears it only if it is still that instance. CreateIcon clones the
 * prefab and sets its PackedSprite's default animation to the one named.
 */
using UnityEngine;

public class UIGamepadIconManager : MonoBehaviour
{
	private static UIGamepadIconManager s_instance;
	
	public GameObject m_iconPrefabGamestick;
	public GameObject m_iconPrefabOuya;
	
	// ---------------------------------------------
	
	void Awake()
	{
		if (s_instance != null)
		{
			Debug.LogError("Only one instance of UIGamepadIconManager is permitted");
		}
		// A second instance logs an error but still replaces the first one.
		s_instance = this;
	}
	
	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}
	
	public static UIGamepadIconManager Get
	{
		get
		{
			return s_instance;
		}
	}
	
	public GameObject CreateIcon(string _name)
	{
		GameObject icon = Instantiate(Prefab) as GameObject;
		PackedSprite sprite = icon.GetComponent<PackedSprite>();
		
		UVAnimation anim = sprite.GetAnim(_name);
		sprite.defaultAnim = anim.index;
		
		return icon;
	}
	
	// Internal ------------------------------------
	
	private GameObject Prefab
	{
		get
		{
			return m_iconPrefabGamestick;
		}
	}
}
