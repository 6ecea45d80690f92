/*
 * Bobs the object up and down between two offsets, period 2 / m_rate seconds, from a random
 * starting phase.
 */
using UnityEngine;

public class BobUpAndDown : MonoBehaviour
{
    public float m_rate = 1.0f;
    public float m_minOffset = -0.5f;
    public float m_maxOffset = 0.5f;

    private float m_offset = 0.0f;
    float m_randomStart = 0.0f;

    private void Start()
    {
        m_randomStart = UnityEngine.Random.Range(0.0f, 1.0f);
    }

    private void Update()
    {
        Vector3 position = transform.position;

        float t = Mathf.PingPong(m_randomStart + Time.time * m_rate, 1.0f);
        float newOffset = Mathf.SmoothStep(m_minOffset, m_maxOffset, t);

        // Only the change since last frame is applied, so other movement of the transform is kept.
        float deltaOffset = newOffset - m_offset;

        position.y += deltaOffset;

        transform.position = position;

        m_offset = newOffset;
    }
}
