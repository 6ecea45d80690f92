/*
 * Campaign track plate: SetRaceData stores the race and its save record and redraws the plate,
 * showing the race objective sprite and, with DevFreeplay, the race name. Selection and
 * information clicks raise events carrying the race and its save record. When new save data brings
 * a better award or an unlock, PlayFanfare animates the change before the record is replaced.
 */
using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/Track Plate Widget")]
public class PipeGUI_TrackPlateWidget : PipeGUI_PlateWidget
{
	public delegate void OnRaceSelected(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData);
	public delegate void OnInformationSelected(RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData);
	
	public event OnRaceSelected OnRaceSelectedEvent;
	public event OnInformationSelected OnInformationSelectedEvent;

	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Scene links ------------------------------
	public PackedSprite m_raceType;
	public GameObject	m_debugTextPrefab;

	//============================================================
	// Variables
	//============================================================
	RaceEvent       		    m_race;
	RaceCampaignSave.RaceEventSaveData m_saveData;

	/// <summary>
	/// With no save record, the plate shows Platinum and unlocked.
	/// </summary>
	protected override RaceCampaignSave.AwardType Award { get { return m_saveData != null ? m_saveData.Award : RaceCampaignSave.AwardType.Platinum; } }
	protected override bool Locked { get { return (m_saveData != null && m_saveData.Locked); } }
	protected override string PlateID { get { return m_race.m_layout.ID; } }

	//============================================================
	// Public interface
	//============================================================

	public void     SetRaceData ( RaceEvent _race, RaceCampaignSave.RaceEventSaveData _saveData )
	{
		m_race = _race;
		m_saveData = _saveData;
		Refresh();
	}

	public bool     NeedsFanfare ( RaceCampaignSave.RaceEventSaveData _newSaveData )
	{
		// Needs an existing save record; true when the award value rises or the race goes from
		// locked to unlocked.
		if ((int)_newSaveData.Award > (int)m_saveData.Award || (!_newSaveData.Locked && m_saveData.Locked))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public IEnumerator	PlayFanfare( RaceCampaignSave.RaceEventSaveData _newSaveData )
	{
		// PrepareFanfare runs while m_saveData still holds the old record; the new one is stored
		// before the fanfare plays.
		FanfareData data = PrepareFanfare();
		m_saveData = _newSaveData;
		yield return StartCoroutine(PlayFanfare(data));
	}

	//============================================================
	// Updaters
	//============================================================

	protected override void Refresh()
	{
		base.Refresh();
		// Pick sprite from start pos
		if (m_raceType != null)
		{
			// The sprite animation is looked up by the objective's enum name; a missing one leaves
			// the sprite as it was.
			UVAnimation	parAnim = m_raceType.GetAnim(m_race.m_objective.ToString());
			if (parAnim != null)
			{
				m_raceType.PlayAnim(parAnim);
				m_raceType.defaultAnim = parAnim.index;
			}
			// Locked races hide the objective sprite.
			m_raceType.gameObject.active = !Locked;
		}
		if (Settings.DevFreeplay && m_debugTextPrefab != null)
		{
			Transform debugTextTransform = transform.FindChild("DebugText");
			// The debug label is created once and reused on later refreshes.
			if (debugTextTransform == null)
			{
				GameObject debugText = UnityEngine.Object.Instantiate(m_debugTextPrefab) as GameObject;
				debugText.name = "DebugText";
				debugTextTransform = debugText.transform;
				debugTextTransform.parent = transform;
				debugTextTransform.localPosition = new Vector3(0.0f, 40.0f, -0.1f);
			}
			debugTextTransform.GetComponent<SpriteText>().Text = m_race.name;
		}
	}

	//============================================================
	// Event handler overrides
	//============================================================

	protected override void OnSelectedImpl()
	{
		// Listeners hear the selection before the base handling; the information event is raised
		// after it.
		if (OnRaceSelectedEvent != null)
		{
			OnRaceSelectedEvent(m_race, m_saveData);
		}
		base.OnSelectedImpl();
	}

	protected override void OnInformationSelectedImpl()
	{
		base.OnInformationSelectedImpl();
		if (OnInformationSelectedEvent != null)
		{
			OnInformationSelectedEvent(m_race, m_saveData);
		}
	}

	protected override IEnumerator PlayUnlockFanfare()
	{
		yield return StartCoroutine(PlayUnlockFanfare(m_raceType.gameObject));
	}

	protected IEnumerator PlayUnlockFanfare(GameObject _gameObject)
	{
		_gameObject.active = true;
		Vector3 originalPosition = _gameObject.transform.localPosition;
		Vector3	fanfarePosition = originalPosition;
		// Moves the subject 3 units back on local z for the fanfare and restores the saved
		// position afterwards.
		fanfarePosition.z -= 3.0f;
		_gameObject.transform.localPosition = fanfarePosition;
		m_awardFanfare.MainSubject = _gameObject;
		m_awardFanfare.Start();
		// The stamp effect runs alongside the fanfare, and both must finish before the position is
		// restored.
		Coroutine effects = StartCoroutine(StampEffect(_gameObject.transform));
		while(m_awardFanfare.IsRunning())
		{
			yield return null;
		}
		yield return effects;
		_gameObject.transform.localPosition = originalPosition;
		m_awardFanfare.MainSubject = null;
	}
}
