/*
 * On-screen upgrade button for vehicle 0. Before the race (edit mode), each press cycles the
 * upgrade type and shows it on the label. At countdown the chosen type is fitted with SetUpgrade,
 * and later presses activate it. FixedUpdate shows the charge as a percentage and, once the
 * upgrade is used up, hides the button and broadcasts a disabled touch cutout. RaceManager events
 * drive each stage, and races marked NoUpgrades hide the button.
 */
using System;
using UnityEngine;

public class PipeGUI_InRaceButton : MonoBehaviour
{
    private GameObject m_raceControl;
    private RaceManager m_raceManager;
    private bool m_editMode;
    private int m_numUpgrades;
    private Vehicle.Upgrade m_upgradeType;
    private Vehicle.IUpgrade m_upgrade;
    private float m_charge;

    public SpriteText m_label;
    public SpriteText m_chargeText;
    public Vehicle.Upgrade m_defaultUpgradeType;
    
    // Use this for initialization
    void Start ()
    {
        m_raceControl = GameObject.FindGameObjectWithTag("RaceControl");
        if (m_raceControl != null)
        {
            m_raceManager = m_raceControl.GetComponent<RaceManager>();
            if (m_raceManager != null)
            {
                m_raceManager.OnRaceStartCountdownEvent += OnRaceStartCountdown;
                m_raceManager.OnRacePrepared += OnRacePrepared;
                m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
            }
        }

        m_editMode = true;
        // The press handler wraps back to None once the type value reaches this member count.
        m_numUpgrades = Enum.GetValues(typeof(Vehicle.Upgrade)).Length;
        OnChangeUpgradeType();
    }

    void OnDestroy()
    {
        if(m_raceManager != null)
        {
            m_raceManager.OnRaceStartCountdownEvent -= OnRaceStartCountdown;
            m_raceManager.OnRacePrepared -= OnRacePrepared;
            m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
        }
    }
    
    void FixedUpdate()
    {
        if(m_upgrade != null)
        {
            if(m_upgrade.Expended)
            {
                gameObject.SetActiveRecursively(false);
                m_upgrade = null;
                if(m_raceManager != null)
                {
                    m_raceManager.BroadcastMessage("Event_ConfigureCutout", TouchInputManager.Cutout.Disabled);
                }
            }
            else
            {
                float charge = m_upgrade.Charge;
                // The label is rewritten only when the charge changes; for example, 0.456 shows as
                // "45".
                if(charge != m_charge)
                {
                    m_charge = charge;
                    m_chargeText.Text = ((int)(charge * 100)).ToString();
                }
            }
        }
    }

    void OnRacePrepared()
    {
        if (m_raceManager.CurrentRace.NoUpgrades)
        {
            gameObject.SetActiveRecursively(false);
        }
    }

    void OnRaceStartCountdown(object _sender, EventArgs _args)
    {
        m_editMode = false;
        m_upgrade = null;
        // Setting -1 makes the next FixedUpdate write the label for any real charge.
        m_charge = -1;
        if (!m_raceManager.CurrentRace.NoUpgrades)
        {
            Vehicle vehicle = m_raceManager.GetVehicle(0);
            if (vehicle != null)
            {
                m_upgrade = vehicle.SetUpgrade(0, m_upgradeType);
            }
            if (m_upgrade != null)
            {
                if (m_raceManager != null)
                {
                    // The cutout goes on the side that matches the button-placement setting.
                    m_raceManager.BroadcastMessage("Event_ConfigureCutout", Settings.RaceButtonOnRight ? TouchInputManager.Cutout.BottomRight : TouchInputManager.Cutout.BottomLeft);
                }
            }
        }
        // The button stays visible only if an upgrade was fitted.
        gameObject.SetActiveRecursively(m_upgrade != null);
    }

    private void OnRaceComplete(object _sender, EventArgs _args)
    {
        m_upgrade = null;
        gameObject.SetActiveRecursively(false);
    }

    void OnButtonPressed()
    {
        if(m_editMode)
        {
            // For example, with 4 members, value 3 + 1 = 4 reaches the count and wraps to None.
            m_upgradeType = (Vehicle.Upgrade)((int)m_upgradeType + 1);
            if((int)m_upgradeType >= m_numUpgrades)
            {
                m_upgradeType = Vehicle.Upgrade.None;
            }
            OnChangeUpgradeType();
        }
        else
        {
            // Outside edit mode, a press fires only when the fitted upgrade reports
            // CanBeActivated.
            if(m_upgrade != null && m_upgrade.CanBeActivated)
            {
                m_upgrade.Activate();
            }
        }
    }

    void OnChangeUpgradeType()
    {
        m_label.Text = m_upgradeType.ToString();
    }
}
