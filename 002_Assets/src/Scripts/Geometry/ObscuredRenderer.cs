using UnityEngine;

/// <summary>
/// Automatically toggles a renderer component based on whether or not it is inside one or more obscured
/// rendering zones.  Zones can be overlapping without issue.
/// The renderer will initially be deactivated regardless of whether it is placed inside one or not.
/// </summary>
[RequireComponent( typeof(Renderer) )]
[AddComponentMenu("Graphics/Obscured Renderer")]
public class ObscuredRenderer : MonoBehaviour
{
    //---------------------------------------------------------
    // MonoBehaviour implementation
    //---------------------------------------------------------
    private void Awake()
    {
        m_renderer = renderer;
        // The count is still zero here, so the renderer starts hidden wherever it is placed.
        m_renderer.enabled = m_obscuredZoneCount > 0;
    }
    
    public void EnterObscuredZone()
    {
        // A counter rather than a flag, so in overlapping zones the renderer stays on until every
        // entered zone has been exited.
        m_renderer.enabled = ++m_obscuredZoneCount > 0;
    }
    
    public void ExitObscuredZone()
    {
        m_renderer.enabled = --m_obscuredZoneCount > 0;
    }

    //---------------------------------------------------------
    // Members
    //---------------------------------------------------------
    private Renderer m_renderer;
    /// <summary>
    /// Number of zones that currently contain the object.
    /// </summary>
    private int m_obscuredZoneCount;
}
