/*
 * Wraps a three-state player slot toggle (inactive, AI, human) and asks its owning selection
 * controller to refresh when the toggle changes. Update keeps the overlay's collider covering this
 * plate.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/FreeplayPlayerSelectionPlate")]

public class PipeGUI_FreeplayPlayerSelectButton : MonoBehaviour
{
    public enum State
    {
        Inactive = 0,
        AI,
        Human
    }
    
	public UIStateToggleBtn			m_overlay;
	
	private PipeGUI_FreeplayPlayerSelection m_controller;
	
	//
	// properties
	//
	
	public int StateNum
	{
		get { return m_overlay.StateNum; }
		set { m_overlay.SetToggleState(value); }
	}

	public PipeGUI_FreeplayPlayerSelection Controller
    {
        set { m_controller = value; }
    }
    
    //
    // functions
    //
	
	void Start()
	{		
	}
	
	void Update()
	{
		BoxCollider col = m_overlay.GetComponent<BoxCollider>();
		PackedSprite spr = GetComponent<PackedSprite>();

		// Negating the overlay's local offset centres the collider on this object, and the
		// sprite's width and height set its size.
		col.center = -m_overlay.transform.localPosition;
		col.size = new Vector3(spr.width, spr.height, 0);
	}
	
	// event functions
	
	private void OnToggleActive()
	{
		// Controller must be assigned before the toggle fires.
		m_controller.Refresh();
	}
}
