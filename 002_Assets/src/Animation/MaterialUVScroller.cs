/*
 * Gives renderers under this object a private copy of a material and slides its main texture
 * offset every frame at a fixed rate, leaving the shared asset untouched.
 */
using UnityEngine;

/// <summary>
/// Scrolls the main texture of a material.
/// </summary>
[AddComponentMenu("Graphics/Material UV Scroller")]
public class MaterialUVScroller : MonoBehaviour
{
    private Material m_clonedMaterial;

    public Material m_material;
    public Vector2 m_scrollRate;
    public Vector2 m_initialOffset;

    void Start()
    {
        // Only child renderers that share exactly m_material are switched to the copy.
        m_clonedMaterial = new Material(m_material);
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            if (renderer.sharedMaterial == m_material)
            {
                renderer.sharedMaterial = m_clonedMaterial;
            }
        }

        if (m_initialOffset != Vector2.zero)
        {
            m_clonedMaterial.mainTextureOffset = m_initialOffset;
        }
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        Vector2 meterialOffset = m_clonedMaterial.mainTextureOffset;
        // Repeat wraps the offset into [0,1): 0.95 plus 0.5 per second over 0.2 seconds gives
        // 1.05, stored as 0.05.
        meterialOffset.x = Mathf.Repeat(meterialOffset.x + (m_scrollRate.x * deltaTime), 1.0f);
        meterialOffset.y = Mathf.Repeat(meterialOffset.y + (m_scrollRate.y * deltaTime), 1.0f);
        m_clonedMaterial.mainTextureOffset = meterialOffset;
    }
}
