//
// Pipeline
// PipeGUI_Results_GradePlate (MonoBehaviour)
// Sets grade plate ranking sprite animations and colors.

using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioPlayer))]
public class PipeGUI_Results_GradePlate : MonoBehaviour {

private RaceManager m_raceManager;
    
private RaceCampaignSave.AwardType m_award;
private PipeGUI_StampEffect m_stampEffect;
/// <summary>
/// Holds the local position of each award sprite, index for index, as it was in Awake.
/// OnDisplayResults restores these positions when it shows the final state without the fanfare.
/// </summary>
private Vector3[] m_awardPositions;
/// <summary>
/// True only while PlayFanfare is stamping. OnDisplayResults uses it to stop the stamp effect only
/// when a fanfare is cut short.
/// </summary>
private bool m_inFanfare;

private Renderer[] m_challengeSuccess;
private Renderer[] m_challengeFailure;

// Public 
public PackedSprite[] m_awards;
public PackedSprite m_position;
public GameObject m_stampEffectPrefab;
public GameObject m_notifyOnFanfareComplete;

public GameObject m_defaultGUI;
public GameObject m_challengesGUI;
	
	
	
// ----- PRIVATE ----- //
void Awake() {
    // The three handlers attached here are removed again in OnDestroy, so the race manager keeps
    // no reference to a destroyed plate.
    m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
    if (m_raceManager != null) {
	    m_raceManager.OnFinalisedRaceStats += OnFinalisedRaceStats;    
	    m_raceManager.OnSaveUpdatedEvent += OnSaveUpdatedEvent;
	    m_raceManager.OnDisplayResults += OnDisplayResults;
	}
		
	m_awardPositions = new Vector3[m_awards.Length];
	for (int i = 0; i < m_awards.Length; i++) {
	    m_awardPositions[i] = m_awards[i].transform.localPosition;		
	}
	
	if (m_stampEffectPrefab != null) {
	    GameObject go = Instantiate(m_stampEffectPrefab) as GameObject;
	    go.transform.parent = transform;
		m_stampEffect = go.GetComponent<PipeGUI_StampEffect>();
	}
}

/// <summary>
/// Start keeps one of the two layouts: the challenge layout when the current challenge has a score,
/// otherwise the default one. If no race manager was found, neither layout is destroyed.
/// </summary>
void Start() {
	if (m_raceManager != null) {
		GameCenterChallenge challenge = m_raceManager.CurrentChallenge;
		if (challenge != null && challenge.score != null) {
			Destroy(m_defaultGUI);
			m_defaultGUI = null;
			
			// The Success and Failure renderers are cached here so OnFinalisedRaceStats can switch
			// between them later.
			m_challengeSuccess = m_challengesGUI.transform.FindChild("Success").GetComponentsInChildren<Renderer>();
			m_challengeFailure = m_challengesGUI.transform.FindChild("Failure").GetComponentsInChildren<Renderer>();	
		} else {
			Destroy(m_challengesGUI);
			m_challengesGUI = null;	
		}
	}
}

private void OnDestroy() {
    if (m_raceManager != null) {
	    m_raceManager.OnFinalisedRaceStats -= OnFinalisedRaceStats;    
	    m_raceManager.OnSaveUpdatedEvent -= OnSaveUpdatedEvent;
	    m_raceManager.OnDisplayResults -= OnDisplayResults;
    }
}
	
	
// ----- CALLBACKS ----- //
private void OnFinalisedRaceStats(RaceStats _raceStats) {
    GameCenterChallenge challenge = m_raceManager.CurrentChallenge;
	m_award = _raceStats.m_award;
		
	if (m_awards != null) {
		foreach (PackedSprite award in m_awards) {
			award.renderer.enabled = false;
		}
	}
		
	if (challenge == null && m_position != null) {
		if (_raceStats.Race.AwardPointsType == RaceEvent.PointsType.Position) {
			m_position.gameObject.active = true;
			m_position.renderer.enabled = true;
			// The finish position counts from 1 but animation indices count from 0, so first place
			// plays animation 0.
			m_position.PlayAnim(_raceStats.m_finishPosition-1);
			m_position.defaultAnim = _raceStats.m_finishPosition-1;
		} else {
			m_position.renderer.enabled = false;
		}
	}
		
	// Exactly one of the two groups is visible: the success renderers when the challenge was
	// completed, otherwise the failure renderers.
	if (challenge != null && challenge.score != null) {
		bool success = m_raceManager.CompletedChallenge;
		foreach (Renderer r in m_challengeSuccess) {
			r.enabled = success;		
		}
			
		foreach (Renderer r in m_challengeFailure) {
			r.enabled = !success;
		}
	}
}

private void OnSaveUpdatedEvent(object _sender, RaceManager.SaveUpdatedArgs _args) {

}
	
/// <summary>
/// The Medals display starts the stamp fanfare. Any other display cancels the fanfare and sets the
/// final award state at once.
/// </summary>
private void OnDisplayResults(RaceManager.DisplayResults _display) {
    if (_display == RaceManager.DisplayResults.Medals) {
	    if (m_stampEffect != null) {
		   	gameObject.active = true;
		   	StartCoroutine(PlayFanfare());
		}
	} else {
	    StopAllCoroutines();
	    if (m_stampEffect != null && m_inFanfare) {
		    m_stampEffect.Stop();		
		}

		// The award's integer value is the number of lit sprites, because sprite i is on only when
		// typeInt > i. With a value of 2, sprites 0 and 1 are on and the rest are off.
		int typeInt = (int)m_award;
		for (int i = 0; i < m_awards.Length; i++) {
		    bool on = typeInt > i;
			m_awards[i].gameObject.active = on;
			m_awards[i].renderer.enabled = on;
		 	m_awards[i].transform.localPosition = m_awardPositions[i];
		}
	}
}
    
/// <summary>
/// After one second, stamps each earned award in index order, waiting for each stamp to finish
/// before the next. It then activates m_notifyOnFanfareComplete and broadcasts OnFanfareComplete to
/// it; PipeGUI_Results_TimingPlate has a handler with that name that starts its own fanfare.
/// </summary>
IEnumerator PlayFanfare() {
    m_inFanfare = true;
    yield return YieldCache.WaitForOneSecond;
    m_stampEffect.gameObject.active = true;
	
	int typeInt = (int)m_award;
	for (int i = 0; i < m_awards.Length; i++) {
	    bool on = typeInt > i;
		if (on) {
		    m_awards[i].renderer.enabled = true;
			yield return StartCoroutine(m_stampEffect.Play(m_awards[i].gameObject));
		}
	}
	
	m_inFanfare = false;
		
	if (m_notifyOnFanfareComplete != null) {
	    m_notifyOnFanfareComplete.active = true;
		m_notifyOnFanfareComplete.BroadcastMessage("OnFanfareComplete");
	}
}
	
}
