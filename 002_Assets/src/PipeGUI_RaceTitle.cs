//
// Pipeline
// PipeGUI_RaceTitle (MonoBehaviour)
// Sets the text on the title screen.

using UnityEngine;

public class PipeGUI_RaceTitle : MonoBehaviour {

private GameManager       m_gameManager;
private RaceManager       m_raceManager;
	
	
// Public
public SpriteText m_text;
	
	
	
// ----- PRIVATE ----- //
	
void Start() {
    // The race manager is found by the "RaceControl" tag; if none is found, no handler is attached
    // and the title text is never set.
    m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
	if (m_raceManager != null) {
		m_raceManager.OnRacePrepared += OnRacePreparedEvent;
    	m_gameManager = m_raceManager.GetComponent<GameManager>();
	}
}
	
	
// ----- CALLBACKS ----- //
private void OnDestroy() {
    if (m_raceManager != null) {
	    m_raceManager.OnRacePrepared -= OnRacePreparedEvent;
    }
}

/// <summary>
/// Runs once the race is prepared and writes the current tour's display name for the current race,
/// upper-cased, into m_text. It does nothing if the game manager or the tour is missing.
/// </summary>
private void OnRacePreparedEvent() {
    if (m_gameManager != null) {
	    RaceTour tour = m_gameManager.CurrentTour;
        if (tour != null) {
	        m_text.Text = tour.DisplayRaceName(m_gameManager.CurrentRace).ToUpper();
        }
    }
}
	
}
