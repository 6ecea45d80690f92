//
// Pipeline
// PipeGUI_Results_TimingPlate (MonoBehaviour)
// Sets timing plate stats.

using UnityEngine;
using System.Collections;

public class PipeGUI_Results_TimingPlate : MonoBehaviour {

private RaceManager   m_raceManager;
private PipeGUI_StampEffect m_stampEffect;
/// <summary>
/// Holds the total time and the best lap time, in that order; the fanfare stamps their improved
/// markers in this order.
/// </summary>
private Timing[]      m_timings;
private bool          m_inFanfare;
	
// Public	
public Timing         m_totalTimeGUI;
public Timing         m_bestLapTimeGUI;
public GameObject     m_stampEffectPrefab;
public GameObject     m_notifyOnFanfareComplete;
public PackedSprite   m_lapIcon;

/// <summary>
/// Serializable so each plate's text and improved marker can be set in the inspector.
/// </summary>
[System.Serializable]
public class Timing {
	private Vector3 m_improvedPos;
	
	public SpriteText m_text;
	
	public GameObject m_improved;
	
	/// <summary>
	/// In delta mode the value is shown with its sign and three decimals, so -1.5 gives "-1.500"
	/// and 0 gives "+0.000". Otherwise it is shown as m:ss.mmm, so 83.25 gives "1:23.250", and zero
	/// or a negative value gives dashes.
	/// </summary>
	public float Time {
		set {
			if (IsDeltaTime) {
				m_text.Text = string.Format("{0}{1:0.000}", value < 0 ? "-" : "+", Mathf.Abs(value));
			} else { 
				if (value > 0) {
					System.TimeSpan t = System.TimeSpan.FromSeconds(value);
	       			m_text.Text = string.Format("{0:D1}:{1:D2}.{2:D3}", t.Minutes, t.Seconds, t.Milliseconds);
				} else {
					m_text.Text = "--:--.---";
				}
			}
	   	}	
	}
		
	public bool Improved { get; set; }
	
	public bool IsDeltaTime { get; set; }
	
	/// <summary>
	/// Puts the marker back at the position saved in Start and shows it only when Improved is set
	/// and _forceOff is false.
	/// </summary>
	public void UpdateImprovedGUI(bool _forceOff) {
	   m_improved.transform.localPosition = m_improvedPos;
	   m_improved.renderer.enabled = !_forceOff && Improved;
	}
	
	/// <summary>
	/// Must run before UpdateImprovedGUI so the saved position is valid; the plate's own Start
	/// calls it.
	/// </summary>
	public void Start() {
	    m_improvedPos = m_improved.transform.localPosition;
	}
}
	

// ----- PRIVATE ----- //
void Start() {
    m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
    if (m_raceManager != null) {
	    m_raceManager.OnFinalisedRaceStats += OnFinalisedRaceStats;    
	    m_raceManager.OnSaveUpdatedEvent += OnSaveUpdatedEvent;
	    m_raceManager.OnDisplayResults += OnDisplayResults;
	}
	
	if (m_stampEffectPrefab != null) {
	    GameObject go = Instantiate(m_stampEffectPrefab) as GameObject;
	    go.transform.parent = transform;
		m_stampEffect = go.GetComponent<PipeGUI_StampEffect>();
	}
	
	m_timings = new Timing[2];
	m_timings[0] = m_totalTimeGUI;
	m_timings[1] = m_bestLapTimeGUI;
	
	foreach (Timing timing in m_timings) {
	   timing.Start();	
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
    m_totalTimeGUI.Time = _raceStats.m_raceTime;
	
	// Position and best-lap races show the best lap time. Other races show the difference from a
	// target time in delta mode.
	if (UseBestLapTime) {
	    m_bestLapTimeGUI.IsDeltaTime = false;
		m_bestLapTimeGUI.Time = _raceStats.m_bestLapTime;
	} else {
	    RaceEvent race = m_raceManager.CurrentRace;
		float awardTime = 0;
		
		GameCenterChallenge challenge = m_raceManager.CurrentChallenge;
		if (challenge != null && challenge.score != null) {
			// A challenge score is divided by 1000, so a score of 75250 gives a target of 75.25.
			awardTime = challenge.score.value / 1000f;
		} else {
		    // No award targets m_times[2], Bronze targets m_times[1], and every other award
		    // targets m_times[0].
		    switch (_raceStats.m_award) {
		    case RaceCampaignSave.AwardType.None:
			    awardTime = race.m_times[2];
			    break;
		    case RaceCampaignSave.AwardType.Bronze:
			    awardTime = race.m_times[1];
			    break;
		    default:
			    awardTime = race.m_times[0];
			    break;
		    }
		}
		
		// A race time of 62.4 against a target of 60 shows "+2.400". InvTotalTime flips the sign.
		float delta = _raceStats.m_raceTime - awardTime;
		if (race.InvTotalTime) {
		    delta = -delta;	
		}
		
        m_bestLapTimeGUI.IsDeltaTime = true;
		m_bestLapTimeGUI.Time = delta;
	}
}

private void OnSaveUpdatedEvent(object _sender, RaceManager.SaveUpdatedArgs _args) {
    bool useBest = UseBestLapTime;
	
	m_totalTimeGUI.Improved = _args.Improvements.ImprovedTotalTime;
	// In delta mode the second slot shows the time difference, so its improved flag follows the
	// total time rather than the best lap.
	m_bestLapTimeGUI.Improved = useBest ? _args.Improvements.ImprovedBestLap : _args.Improvements.ImprovedTotalTime;
		
	// Turn the lap icon on
	int variant = (useBest ? 0 : 1);
    m_lapIcon.gameObject.active = true;
    m_lapIcon.PlayAnim(variant);
	m_lapIcon.defaultAnim = variant;
    
	// Keep the improved graphics hidden until the fanfare plays
	foreach (Timing timing in m_timings) {
	   // Hidden here so the fanfare can reveal the markers later.
	   timing.UpdateImprovedGUI(true);	
	}
}
	
/// <summary>
/// This handler does nothing for the Medals display. Any other display cancels the fanfare and
/// shows the improved markers at once.
/// </summary>
private void OnDisplayResults(RaceManager.DisplayResults _display) {
	if (_display != RaceManager.DisplayResults.Medals) {
		StopAllCoroutines();
		if (m_stampEffect != null && m_inFanfare) {
		    m_stampEffect.Stop();		
		}
		
		foreach (Timing timing in m_timings) {
		   timing.UpdateImprovedGUI(false);	
		}
	}
}
    
/// <summary>
/// Reached via BroadcastMessage, for example from the grade plate when its fanfare ends; this is
/// the only place this plate's fanfare starts.
/// </summary>
private void OnFanfareComplete() {
	if (m_stampEffect != null) {
	   	StartCoroutine(PlayFanfare());
	}   
}

/// <summary>
/// Waits 0.1 s, then reveals and stamps each improved marker in turn, then passes the chain on to
/// m_notifyOnFanfareComplete.
/// </summary>
IEnumerator PlayFanfare() {
    m_inFanfare = true;
    yield return YieldCache.WaitForSeconds(0.1f);
		
    m_stampEffect.gameObject.active = true;
    foreach (Timing timing in m_timings) {
        if (timing.Improved) {
            timing.m_improved.renderer.enabled = true;
		    yield return StartCoroutine(m_stampEffect.Play(timing.m_improved));
        }
	}
	
	m_inFanfare = false;
		
	if (m_notifyOnFanfareComplete != null) {
	    m_notifyOnFanfareComplete.active = true;
		m_notifyOnFanfareComplete.BroadcastMessage("OnFanfareComplete");
	}
}
	
/// <summary>
/// Reads the current race on each access, so m_raceManager must not be null.
/// </summary>
private bool UseBestLapTime {
    get { 
	    switch(m_raceManager.CurrentRace.AwardPointsType) {
		case RaceEvent.PointsType.Position: 
		case RaceEvent.PointsType.BestLap:
		    return true;
	    default:
		    return false;
		}
	}
}

}
