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
	public TransitionStore		m_transitions;
	public AudioBank			m_awardFanfareAudioBank;
	public GameObject			m_stampEffectPrefab1;
	public GameObject			m_stampEffectPrefab2;
	public float				m_stampAudioTime;
	public float				m_stampParticleTime1;
	public float				m_stampParticleTime2;

	//============================================================
	// Variables
	//============================================================
	protected EZTransition		m_awardFanfare;

	GameObject					m_deleter;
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
		if (m_transitions != null)
		{
			m_awardFanfare = m_transitions.FindTransition("AwardFanfare");
		}

		m_deleter = new GameObject();
		m_deleter.name = "Deleter";
		m_deleter.transform.parent = transform;
		m_deleter.transform.localPosition = Vector3.zero;
		m_deleter.transform.localRotation = Quaternion.identity;
		m_deleter.transform.localScale = Vector3.one;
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
					yield return StartCoroutine(PlayAwardFanfare(m_awards[i].gameObject));
				}
			}
		}

		Refresh();
	}

	protected virtual IEnumerator PlayUnlockFanfare()
	{
		if (m_plate != null && m_awardFanfare != null)
		{
			yield return StartCoroutine(PlayAwardFanfare(m_plate.gameObject));
		}
	}

	IEnumerator PlayAwardFanfare(GameObject _gameObject)
	{
		_gameObject.active = true;
		Transform goTransform = _gameObject.transform;
		Vector3 originalPosition = goTransform.localPosition;
		Vector3 fanfarePosition = originalPosition;
		fanfarePosition.z -= 3.0f;
		goTransform.localPosition = fanfarePosition;
		m_awardFanfare.MainSubject = _gameObject;
		m_awardFanfare.Start();
		Coroutine effects = StartCoroutine(StampEffect(goTransform));
		while (m_awardFanfare.IsRunning())
		{
			yield return null;
		}
		yield return effects;
		goTransform.localPosition = originalPosition;
		m_awardFanfare.MainSubject = null;
	}

	protected IEnumerator StampEffect(Transform _transform)
	{
		GameObject stampEffectGO = null;
		GameObject stampEffect2GO = null;
		bool firstFrame = true;
		bool firstFrame2 = true;
		bool finished = m_stampEffectPrefab1 == null;
		bool finished2 = m_stampEffectPrefab2 == null;
		bool playedAudio = m_awardFanfareAudioBank == null;

		AudioPlayer ap = GetComponent<AudioPlayer>();
		if (ap == null)
		{
			ap = gameObject.AddComponent<AudioPlayer>();
		}

		float timeSpent = 0.0f;

		while (!finished || !finished2 || !playedAudio)
		{
			timeSpent += Time.deltaTime;

			if (timeSpent >= m_stampAudioTime && !playedAudio)
			{
				ap.PlayRandomGUIClip(m_awardFanfareAudioBank, 1.0f, 1.0f);
				playedAudio = true;
			}

			if (timeSpent >= m_stampParticleTime1 && stampEffectGO == null && !finished)
			{
				Vector3 stampEffectPos = _transform.position;
				stampEffectPos.z += 0.05f;
				stampEffectGO = Instantiate(m_stampEffectPrefab1, stampEffectPos, Quaternion.identity) as GameObject;
				stampEffectGO.transform.parent = m_deleter.transform;
			}

			if (timeSpent >= m_stampParticleTime2 && stampEffect2GO == null && !finished2)
			{
				Vector3 stampEffectPos = _transform.position;
				stampEffectPos.z += 0.05f;
				stampEffect2GO = Instantiate(m_stampEffectPrefab2, stampEffectPos, Quaternion.identity) as GameObject;
				stampEffect2GO.transform.parent = m_deleter.transform;
			}

			if (stampEffectGO != null)
			{
				if (!firstFrame)
				{
					ParticleEmitter emitter = stampEffectGO.GetComponent<ParticleEmitter>();
					emitter.emit = false;

					Vector3 stampEffectPos = _transform.position;
					stampEffectPos.z += 0.15f;
					stampEffectGO.transform.position = stampEffectPos;

					if (emitter.particleCount <= 0)
					{
						Destroy(stampEffectGO);
						stampEffectGO = null;
						finished = true;
					}
				}
				firstFrame = false;
			}

			if (stampEffect2GO != null)
			{
				if (!firstFrame2)
				{
					ParticleEmitter emitter = stampEffect2GO.GetComponent<ParticleEmitter>();
					emitter.emit = false;

					Vector3 stampEffectPos = _transform.position;
					stampEffectPos.z += 0.10f;
					stampEffect2GO.transform.position = stampEffectPos;

					if (emitter.particleCount <= 0)
					{
						Destroy(stampEffect2GO);
						stampEffect2GO = null;
						finished2 = true;
					}
				}
				firstFrame2 = false;
			}

			yield return null;
		}

		yield return null;
	}
}
