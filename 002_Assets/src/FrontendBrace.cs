/*
 * Builds a physical hanger for a frontend list entry. Start spawns the hoist prefab at this
 * object's pose, passes it the list item and vehicle index, and connects every joint under the
 * brace to the hoist's rigidbody. SetPosition then moves each joint's rigidbody to a new anchor
 * while keeping its starting offset. Before Start runs, SetPosition does nothing.
 */
using UnityEngine;

public class FrontendBrace : MonoBehaviour
{
    private Joint[] m_joints;
    private Vector3[] m_offsets;

    public GameObject m_prefab;
    
	void Start()
    {
        Vector3 pos = transform.position;
        Quaternion rot = transform.rotation;

        GameObject newGO = Instantiate(m_prefab, pos, rot) as GameObject;
        if (newGO != null)
        {
            FrontendHoist hoist = newGO.GetComponent<FrontendHoist>();
            if (ListItem != null)
            {
                hoist.ListItem = ListItem;
            }
            hoist.VehicleIndex = VehicleIndex;
            Hoist = hoist;
        }
        newGO.transform.parent = transform;

        // The hoist is parented before this search, so joints under it are collected and driven
        // too. Offsets are measured from the brace's position at spawn.
        m_joints = gameObject.GetComponentsInChildren<Joint>();
        m_offsets = new Vector3[m_joints.Length];
        for (int i = 0; i < m_joints.Length; ++i)
        {
            Joint joint = m_joints[i];
            m_offsets[i] = joint.transform.position - pos;
            joint.connectedBody = newGO.rigidbody;
        }
	}

    public int VehicleIndex { get; set; }
    public UIListItemContainer ListItem { get; set; }


    public FrontendHoist Hoist { get; private set; }

    public void SetPosition(Vector3 _position)
    {
        if (m_joints != null)
        {
            for (int i = 0; i < m_joints.Length; ++i)
            {
                Joint joint = m_joints[i];
                joint.rigidbody.MovePosition(_position + m_offsets[i]);
            }
        }
    }
}
