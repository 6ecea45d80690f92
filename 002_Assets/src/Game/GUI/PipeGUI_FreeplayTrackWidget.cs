/*
 * A list entry for one freeplay race. SetRaceData stores the race and its position in a tour, then
 * Refresh shows the layout's plate animation, a reversed-track marker and, in dev freeplay, the
 * layout name. Start finds the list container and clears the index badge. OnSelected scrolls the
 * owning list to this entry, then passes the widget to the manager through an "OnWidgetSelected"
 * message.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/FreeplayTrackWidget")]
public class PipeGUI_FreeplayTrackWidget : MonoBehaviour 
{
    private MonoBehaviour m_manager;
    private UIListItemContainer m_listItemContainer;
    private int m_index;
    private RaceEvent m_race;
    private int m_indexInTour;

	public PackedSprite m_plate;
	public UIButton3D m_button;
    public AudioBank m_selectedAudioBank;
    public PackedSprite m_indexPlate;
    public SpriteText m_indexText;
    public PackedSprite m_reversedSprite;
    public bool m_autoScroll = true;
    public float m_autoScrollTime = 0.5f;
    public SpriteText m_debugText;

	void Start () {
        m_listItemContainer = GetComponent<UIListItemContainer>();
        // A zero index hides the index plate, so the widget starts with no number badge.
        Index = 0;
	}

    public RaceEvent RaceEvent
    {
        get
        {
            return m_race;
        }
    }

    public int IndexInTour
    {
        get
        {
            return m_indexInTour;
        }
    }

    public int Index
    {
        set
        {
            // Zero leaves the old text in place and only hides the plate. For example, Index = 3
            // writes "3" and shows the plate.
            if(value != 0 && m_indexText != null)
            {
                m_indexText.Text = value.ToString();
            }
            if (m_indexPlate != null)
            {
                m_indexPlate.gameObject.SetActiveRecursively(value != 0);
            }
            m_index = value;
        }
        get
        {
            return m_index;
        }
    }

    public MonoBehaviour Manager
    {
        set
        {
            m_manager = value;
        }
    }

    /// <summary>
    /// Refresh reads m_race.m_layout, m_plate and m_reversedSprite without null checks, so the race
    /// passed here needs a layout.
    /// </summary>
    public void SetRaceData(RaceEvent _race, int _indexInTour)
    {
        m_race = _race;
        m_indexInTour = _indexInTour;
        Refresh();
    }
    
    public void OnSelected()
    {
        if(m_autoScroll)
        {
            if(m_listItemContainer != null)
            {
                UIScrollList list = m_listItemContainer.GetScrollList();
                if(list != null)
                {
                    list.ScrollToItem(m_listItemContainer, m_autoScrollTime);
                }
            }
        }

        if(m_manager != null)
        {
            // SendMessage calls any method named OnWidgetSelected on the manager's GameObject and
            // passes this widget as the argument.
            m_manager.SendMessage("OnWidgetSelected", this);
        }
    }

    void Refresh()
    {
        // The layout ID is the animation key on the plate. If the plate has no animation for that
        // key, it keeps its current one.
        var layoutIDHash = m_race.m_layout.ID;
		UVAnimation anim = m_plate.GetAnim(layoutIDHash);
		if(anim != null)
        {
			m_plate.PlayAnim(anim);
			// Storing the index as the default animation keeps the plate on this layout's frame
			// after the animation is reset.
			m_plate.defaultAnim = anim.index;
		}

        // Hide(true) hides the marker, so it shows only on reversed layouts.
        m_reversedSprite.Hide(!m_race.m_layout.m_reverseTrack);

        if(m_debugText != null)
        {
            if(Settings.DevFreeplay)
            {
                m_debugText.gameObject.active = true;
                m_debugText.Text = m_race.m_layout.name;
            }
            else
            {
                m_debugText.gameObject.active = false;
            }
        }
    }
}
