/*
 * Gives each frontend list entry a FrontendBrace. After two frames it spawns the brace beside the
 * scroll list and passes on the list item and vehicle index. Each physics step then pulls the
 * brace's joints to the entry's position, and the brace is destroyed along with the entry.
 */
using UnityEngine;
using System.Collections;

public class FrontendListItem : MonoBehaviour
{
    private FrontendBrace m_brace;

    public GameObject m_prefab;
    public int VehicleIndex { get; set; }

    public FrontendBrace Brace { get { return m_brace; } }

    IEnumerator Start()
    {
        yield return null;
        yield return null;

        var item  = GetComponent<UIListItemContainer>();

        GameObject brace = Instantiate(m_prefab, transform.position, transform.rotation) as GameObject;
        // Parented to the scroll list's parent, so the brace follows the entry only through
        // SetPosition. Both properties are set before the brace's Start runs.
        brace.transform.parent = item.GetScrollList().transform.parent;

        m_brace = brace.GetComponent<FrontendBrace>();

        m_brace.ListItem = item;
        m_brace.VehicleIndex = VehicleIndex;
    }

    void FixedUpdate()
    {
        if (m_brace != null)
        {
            m_brace.SetPosition(transform.position);
        }
    }

    void OnDestroy()
    {
        if (m_brace != null)
        {
            Destroy(m_brace.gameObject);
            m_brace = null;
        }
    }
}
