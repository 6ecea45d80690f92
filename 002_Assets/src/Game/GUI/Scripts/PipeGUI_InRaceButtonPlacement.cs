/*
 * When Settings.RaceButtonOnRight is set, re-anchors the EZScreenPlacement to the right screen
 * edge and mirrors m_child's local x so the button sits on the right. Otherwise the layout stays
 * as authored.
 */
using UnityEngine;

[RequireComponent(typeof(EZScreenPlacement))]
public class PipeGUI_InRaceButtonPlacement : MonoBehaviour 
{
    public Transform m_child;

    // Use this for initialization
    void Start () 
    {
        EZScreenPlacement screenPlacement = GetComponent<EZScreenPlacement>();
        if (Settings.RaceButtonOnRight)
        {
            screenPlacement.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
            screenPlacement.PositionOnScreen();

            Vector3 localPos = m_child.localPosition;
            localPos.x = -localPos.x;
            m_child.localPosition = localPos;
        }
    }
}
