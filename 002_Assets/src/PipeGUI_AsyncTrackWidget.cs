/*
 * Shows one turn-based race's status as an entry in a list. SetData stores the race, its
 * zero-based index and the total race count, then Refresh rewrites the labels from them. Refresh
 * maps the race state to a localized status, or to the current player's name while a network
 * player is expected. It turns child pulse effects on only while the local player must act, and
 * shows the replay indicator only for a race completed with a ghost.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/AsyncTrackWidget")]

public class PipeGUI_AsyncTrackWidget : MonoBehaviour
{
	public SpriteText				m_status;
	public SpriteText				m_raceNumber;
	public SpriteText				m_lapCount;
	public GameObject				m_replayIndicator;	// active if complete and has ghost
	
	private ITBRace					m_race;
	private int						m_raceIndex;
	private int						m_numRaces;
	
	
	public ITBRace Race
	{
		get
		{
			return m_race;
		}
	}
	
	//
    // Public
    //
    
	public void SetData(ITBRace _race, int _raceIndex, int _numRaces)
	{
		m_race = _race;
		m_raceIndex = _raceIndex;
		m_numRaces = _numRaces;
		Refresh();
	}
	
	//
	// Private
	//

	private void Refresh()
	{
		bool playerPulse = false;
		string statusStr = string.Empty;
		// A state with no case here leaves the status text empty.
		switch(m_race.RaceState)
		{
		case TurnBasedRaceState.InActive:
			statusStr = Language.Get("ID_AsyncRaceInactive");
			break;
			
		case TurnBasedRaceState.WaitingLocalPlayer:
			statusStr = Language.Get("ID_AsyncRaceWaitingLocalPlayer");
			playerPulse = true;
			break;
			
		case TurnBasedRaceState.WaitingNetworkPlayer:
			// With no current player known, the generic waiting message is shown instead of a
			// name.
			ITBPlayer player = m_race.CurrentPlayer;
			if(player != null)
			{
				statusStr = player.Name;
			}
			else
			{
				statusStr = Language.Get("ID_AsyncRaceWaitingNetworkPlayer");
			}
			break;
			
		case TurnBasedRaceState.WaitingServer:
			statusStr = Language.Get("ID_AsyncRaceWaitingServer");
			break;
			
		case TurnBasedRaceState.Completed:
			statusStr = Language.Get("ID_AsyncRaceCompleted");
			break;
			
		case TurnBasedRaceState.CompleteWithGhost:
			statusStr = Language.Get("ID_AsyncRaceCompletedWithGhost");
			break;
		}
		
		// pulse
		PipeGUI_Pulse[] pulses = GetComponentsInChildren<PipeGUI_Pulse>();
        if(pulses != null)
        {
            foreach(PipeGUI_Pulse p in pulses)
            {
                p.enabled = playerPulse;
            }
        }
		
		m_status.Text = statusStr;
        
        // race info
		if(m_raceNumber != null)
		{
			// The index is shown one-based: index 0 of 5 races passes 1 and 5 into the localized
			// format.
			m_raceNumber.Text = string.Format(Language.Get("ID_Summary_RaceNumber"), m_raceIndex+1, m_numRaces);
		}
		
		if (m_lapCount != null)
		{
			// The lap count comes first, then the localized word, as in "3 laps".
			m_lapCount.Text = string.Format("{0} {1}", m_race.NumLaps, Language.Get("ID_laps"));
		}
		
		// replay
		if(m_replayIndicator != null)
		{
			m_replayIndicator.SetActiveRecursively(m_race.RaceState == TurnBasedRaceState.CompleteWithGhost);
		}
	}
}
