using UnityEngine;

public class RotateAround : MonoBehaviour 
{
    public Vector3 m_rate = new Vector3(0, 0, 0);

	Transform	m_transform = null;

	// Use this for initialization
	void Start () {
		m_transform = transform;

		// Randomize current rotations in dimensions with faster rotation
		Vector3 rotation = m_transform.localEulerAngles; 
		for (int i = 0; i < 3; ++i)
		{
			// Only axes turning faster than 0.1 degrees per second get a random start angle, so
			// copies don't rotate in step.
			if (Mathf.Abs(m_rate[i]) > 0.1f){
				rotation[i] = UnityEngine.Random.Range(0.0f, 360.0f);
			}
		}
		m_transform.localEulerAngles = rotation;
	}
	
	// Update is called once per frame
	void Update () {
        // m_rate is in degrees per second.
        m_transform.Rotate(m_rate * Time.deltaTime);
	}
}
