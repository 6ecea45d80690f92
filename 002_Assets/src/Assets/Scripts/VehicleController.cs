using UnityEngine;
using System;

/// <summary>
/// Vehicle controller.
/// </summary>
[RequireComponent(typeof(Vehicle))]
public class VehicleController : MonoBehaviour
{
    private GlobalAI m_globalAI;
    private PhysicsVehicle m_vehicle;
    private bool m_suppressControls;

    public TouchRegion touch;

    public string buttonName;
    public int controllerID;

    public event EventHandler OnButtonDownEvent;
    public event EventHandler OnButtonUpEvent;

    private void Awake()
    {
        // AddComponent runs Awake immediately, so a touch region set by VehicleFactory after
        // adding the component replaces this full-rect default.
        touch = new TouchRegion(new Rect(0.0f, 0.0f, 1.0f, 1.0f));

        // Requires a PhysicsVehicle on the object. RequireComponent only guarantees a Vehicle.
        m_vehicle = gameObject.GetComponent<PhysicsVehicle>();
    }

    void Start()
    {
        m_globalAI = GlobalAI.Get();
        if (m_globalAI != null)
        {
            m_globalAI.RegisterHuman(m_vehicle);
        }
    }

    private void OnDestroy()
    {
        // m_globalAI is set only in Start, so a controller destroyed before Start never
        // unregisters.
        if (m_globalAI != null)
        {
            m_globalAI.UnregisterHuman(m_vehicle);
        }
    }

    void Update ()
    {
        // NOTES: touch input is now an overlay that can be used together with whatever the main input is.
        // This allows flexibility with regards to how the game is played, e.g. trigger buttons, steering wheel accessory etc.


        if (touch.GetTouchDown() || InputEx.GetButtonDown(buttonName, controllerID))
        {
            // Suppression blocks input to the vehicle only; the events below still fire. Down and
            // up can both fire in the same frame.
            if (!m_suppressControls)
            {
                m_vehicle.ButtonDown();
            }
            if (OnButtonDownEvent != null)
            {
                OnButtonDownEvent(this, EventArgs.Empty);
            }
        }

        if (touch.GetTouchUp() || InputEx.GetButtonUp(buttonName, controllerID))
        {
            if (!m_suppressControls)
            {
                m_vehicle.ButtonUp();
            }
            if (OnButtonUpEvent != null)
            {
                OnButtonUpEvent(this, EventArgs.Empty);
            }
        }
    }

    public bool SuppressControls
    {
        get
        {
            return m_suppressControls;
        }
        set
        {
            m_suppressControls = value;
        }
    }
}
