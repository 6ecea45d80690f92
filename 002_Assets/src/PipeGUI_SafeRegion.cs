/*
 * Holds two public float offsets, m_offsetX and m_offsetY, with no behaviour.
 */
using UnityEngine;

public class PipeGUI_SafeRegion : MonoBehaviour {

    public float m_offsetX;
    public float m_offsetY;

}
