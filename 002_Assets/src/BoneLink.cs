/*
 * Makes a set of named transforms follow another set. Start turns both name lists into transforms
 * by a depth-first search below this object or its parent. Each frame, Update copies each source's
 * world position, plus m_offset, onto the destination at the same index.
 */
using UnityEngine;

public class BoneLink : MonoBehaviour 
{
    private Transform[] m_srcTransform;
    private Transform[] m_dstTransform;

    public string[] m_srcName;
    public string[] m_dstName;

    public bool m_searchFromParent = false;
    public Vector3 m_offset = Vector3.zero;

	void Start () 
	{
        m_srcTransform = new Transform[m_srcName.Length];
        m_dstTransform = new Transform[m_dstName.Length];

        // With m_searchFromParent set, the search starts one level up, so siblings and their
        // descendants can match as well as this object's own children.
        Transform  searchParent = this.transform;
        if (m_searchFromParent)
        {
            searchParent = this.transform.parent;
        }

        for(int i=0 ; i<m_srcName.Length ;++i)
        {
            m_srcTransform[i] = FindChild(searchParent, m_srcName[i]);
        }
        for(int j=0 ; j<m_dstName.Length ;++j)
        {
            m_dstTransform[j] = FindChild(searchParent, m_dstName[j]);
        }
	}
	
	void Update () 
	{
        // Pairs are matched by index over the source count, so the destination list needs at least
        // as many entries as the source list.
        for (int i = 0; i < m_srcTransform.Length; ++i)
        {
            m_dstTransform[i].position = m_srcTransform[i].position + m_offset;
        }
	}

    /// <summary>
    /// Pre-order search: each child is tested by name, then its whole subtree is searched before
    /// the next sibling, and the first match wins. The start transform itself is never tested, and
    /// null means no match.
    /// </summary>
    static Transform FindChild(Transform _parent, string _name)
    {
        for (int i = 0; i < _parent.childCount; ++i)
        {
            Transform child = _parent.GetChild(i);
            if (child.name == _name)
            {
                return child;
            }
            else
            {
                Transform found = FindChild(child, _name);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }
}
