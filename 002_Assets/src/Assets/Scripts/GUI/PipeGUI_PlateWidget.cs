using System.Collections;
using UnityEngine;

// Base of the race and tour plates: the plate picture, its lock and award bolts, the select and
// information buttons, and the fanfare played when a plate is unlocked or earns a better award.
public abstract class PipeGUI_PlateWidget : MonoBehaviour
{
	// The state shown before the save data changed, taken before the fanfare
	public class FanfareData
	{
		public RaceCampaignSave.AwardType	m_award;
		public bool							m_locked;
	}

	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Scene links ------------------------------
	public PackedSprite			m_plate;
	public GameObject			m_lock;
	public PackedSprite[]		m_awards;
	public UIButton				m_button;
	public UIButton				m_informationButton;

	//--------------- Scrolling --------------------------------
	public float				m_autoScrollTime = 0.5f;

	//--------------- Fanfare ----------------------------------
	public PipeGUI_StampEffect	m_stampEffect;

	//============================================================
	// Variables
	//============================================================
	protected EZTransition		m_awardFanfare;

	UIListItemContainer			m_listItem;
	UIScrollList				m_scrollList;
	bool						m_enableInput = true;
	bool						m_autoScroll = true;

	protected abstract RaceCampaignSave.AwardType Award { get; }
	protected abstract bool Locked { get; }
	protected abstract string PlateID { get; }

	//============================================================
	// Unity hooks
	//============================================================

	void Awake()
	{
		if (m_stampEffect != null && m_stampEffect.m_transitions != null)
		{
			m_awardFanfare = m_stampEffect.m_transitions.FindTransition("AwardFanfare");
		}
	}

	void Start()
	{
		m_listItem = GetComponent<UIListItemContainer>();
		if (m_listItem != null)
		{
			m_scrollList = m_listItem.GetScrollList();
			if (m_scrollList != null)
			{
				m_scrollList.AddItemSnappedDelegate(OnItemSnapped);
			}
		}
	}

	void OnDestroy()
	{
		if (m_scrollList != null)
		{
			m_scrollList.RemoveItemSnappedDelegate(OnItemSnapped);
			m_scrollList = null;
		}
	}

	//============================================================
	// Public interface
	//============================================================

	public bool EnableInput
	{
		set
		{
			m_enableInput = value;
			if (m_button != null)
			{
				m_button.controlIsEnabled = value;
			}
			if (m_informationButton != null)
			{
				m_informationButton.controlIsEnabled = value;
			}
		}
	}

	// Scroll the owning list to this plate when it is selected
	public bool AutoScroll
	{
		set { m_autoScroll = value; }
	}

	//============================================================
	// Updaters
	//============================================================

	protected virtual void Refresh()
	{
		if (m_plate != null)
		{
			UVAnimation anim = m_plate.GetAnim(PlateID);
			if (anim != null)
			{
				m_plate.PlayAnim(anim);
				m_plate.defaultAnim = anim.index;
			}
		}
		if (m_lock != null)
		{
			m_lock.SetActiveRecursively(Locked);
		}
		ShowAwards(Locked ? 0 : (int)Award);
	}

	void ShowAwards(int _count)
	{
		if (m_awards == null)
		{
			return;
		}
		for (int i = 0; i < m_awards.Length; ++i)
		{
			if (m_awards[i] != null)
			{
				m_awards[i].gameObject.active = (i < _count);
			}
		}
	}

	//============================================================
	// Event handlers (sent by the plate's buttons)
	//============================================================

	void OnSelected()
	{
		if (!m_enableInput)
		{
			return;
		}
		if (m_autoScroll && m_scrollList != null)
		{
			m_scrollList.ScrollToItem(m_listItem, m_autoScrollTime);
		}
		OnSelectedImpl();
	}

	void OnInformationSelected()
	{
		if (!m_enableInput)
		{
			return;
		}
		OnInformationSelectedImpl();
	}

	void OnItemSnapped(IUIListObject _item)
	{
		if (m_listItem != null && _item == (IUIListObject)m_listItem)
		{
			OnSnappedImpl();
		}
	}

	protected virtual void OnSelectedImpl()
	{
	}

	protected virtual void OnSnappedImpl()
	{
	}

	protected virtual void OnInformationSelectedImpl()
	{
	}

	//============================================================
	// Fanfare
	//============================================================

	// Call before the new save data is set
	protected FanfareData PrepareFanfare()
	{
		FanfareData data = new FanfareData();
		data.m_award = Award;
		data.m_locked = Locked;
		return data;
	}

	// Call after the new save data is set: the plate still shows the old state until the unlock and the new award bolts are played
	protected IEnumerator PlayFanfare(FanfareData _data)
	{
		bool unlocked = _data.m_locked && !Locked;
		int oldAwards = _data.m_locked ? 0 : (int)_data.m_award;
		int newAwards = Locked ? 0 : (int)Award;

		if (unlocked)
		{
			if (m_lock != null)
			{
				m_lock.SetActiveRecursively(false);
			}
			yield return StartCoroutine(PlayUnlockFanfare());
		}

		if (m_awards != null && m_awardFanfare != null)
		{
			for (int i = oldAwards; i < newAwards && i < m_awards.Length; ++i)
			{
				if (m_awards[i] != null)
				{
					yield return StartCoroutine(m_stampEffect.Play(m_awards[i].gameObject));
				}
			}
		}

		Refresh();
	}

	protected virtual IEnumerator PlayUnlockFanfare()
	{
		if (m_plate != null && m_awardFanfare != null)
		{
			yield return StartCoroutine(m_stampEffect.Play(m_plate.gameObject));
		}
	}

	// Only the stamp effect's particles and audio at _transform, for subclasses that move the stamped object themselves
	protected IEnumerator StampEffect(Transform _transform)
	{
		yield return m_stampEffect.StartCoroutine("StampEffect", _transform);
	}
}
