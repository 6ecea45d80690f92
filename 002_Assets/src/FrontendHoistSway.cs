/*
 * Sways a frontend hoist with torque on its rigidbody, in cycles of random length that each follow
 * one full sine period. At the start of every cycle, the torque vector is nudged toward a new
 * random direction and given a new magnitude.
 */
using UnityEngine;

public class FrontendHoistSway : MonoBehaviour 
{
    [System.Serializable]
    public class MinMaxFloat
    {
        public float m_min;
        public float m_max;
        public float Value { get { return Random.Range(m_min, m_max); } }
    }

    [System.Serializable]
    public class MinMaxVector3
    {
        public Vector3 m_min;
        public Vector3 m_max;
        
        public Vector3 Value 
        {
            get
            {
                // A random point in the box is normalised to a direction, then scaled
                // component-wise by m_max, so m_min only shapes the direction.
                Vector3 abs = Vector3Utils.RandomRange(m_min, m_max).normalized;
                return Vector3.Scale(abs, m_max);
            }
        }
    }

    private float m_activeTime = 0f;
    private float m_activeTimeRemaining = 0f;
    private Vector3 m_currentForce;

    public MinMaxFloat   m_activeTimeRange = new MinMaxFloat();
    public MinMaxFloat   m_forceRange      = new MinMaxFloat();
    public MinMaxVector3 m_changeRange     = new MinMaxVector3();

	void  Start()
    {
        // The initial torque is horizontal, with y zero.
        m_currentForce = m_forceRange.Value * Vector3Utils.RandomRange(new Vector3(-1f, 0f, -1f), new Vector3(1f, 0f, 1f)).normalized;
	}
	
	void FixedUpdate () 
    {
        m_activeTimeRemaining -= Time.deltaTime;

        // Remaining time starts at zero, so the first FixedUpdate begins a cycle.
        if (m_activeTimeRemaining < 0f)
		{
            m_activeTime = m_activeTimeRange.Value;
            m_activeTimeRemaining = m_activeTime;

            m_currentForce = (m_currentForce.normalized + m_changeRange.Value) * m_forceRange.Value;
		}

        if (rigidbody != null && m_activeTime > 0f)
        {
            float activeTimeSoFar = m_activeTime - m_activeTimeRemaining;
            float prop = activeTimeSoFar / m_activeTime;
            // In a 2-second cycle the torque peaks at 0.5 s, is zero at 1 s and reverses fully at
            // 1.5 s. The m_activeTime check above avoids dividing by zero.
            float t = Mathf.Sin(2f * Mathf.PI * prop);

            rigidbody.AddTorque(m_currentForce * t);
        }
	}
}
