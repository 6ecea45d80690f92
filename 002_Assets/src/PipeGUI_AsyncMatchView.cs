/*
 * Shows a turn-based match as a scrolling list of races, with a title, a resign-or-delete button
 * and a watch-replay button. Start finds the match manager on the object tagged RaceControl,
 * subscribes to its update event and passes the current match to SetTour. SetTour stores the match
 * and rebuilds everything through Refresh. Selection handlers then read the stored match to start
 * a turn, start a replay, resign, or delete. The private Find helpers each scan the races by
 * index, so Refresh and the handlers agree on positions.
 */
using UnityEngine;

public class PipeGUI_AsyncMatchView : MonoBehaviour
{
	public RaceCampaign							m_campaign;
	public UIScrollList							m_trackList;
	public GameObject							m_listItemPrefab;
	public SpriteText							m_title;
	public AudioBank							m_alertBank;
	public PackedSprite							m_resignDeleteSprite;
	public GameObject							m_watchReplayButton;
	
	private GameManager							m_gameManager;
	private TurnBasedMatchManager				m_turnBasedMatchManager;
	private ITBTournament						m_tournament;
	private AudioPlayer							m_audioPlayer;
	
	//
	// MonoBehaviour functions
	//
	
	void Awake()
	{
		// audio
		m_audioPlayer = GetComponent<AudioPlayer>();
		// Adds an AudioPlayer if none is attached, so PlayAlert always has a player to call.
		if(m_audioPlayer == null)
		{
			m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		}
	}
	
	void Start()
	{	
		// Stays null if there is no RaceControl object or it has no match manager; SetTour(null)
		// then leaves the list empty.
		ITBTournament tour = null;
		
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(raceControl != null)
		{
			m_gameManager = raceControl.GetComponent<GameManager>();
			m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
			if(m_turnBasedMatchManager != null)
			{
				tour = m_turnBasedMatchManager.CurrentMatchData;
				m_turnBasedMatchManager.OnMatchDataUpdatedEvent += OnMatchDataUpdated;
			}
		}

		SetTour (tour);
	}
	
	/// <summary>
	/// Unsubscribes so the manager's event no longer holds this component and calls Refresh after
	/// it has been destroyed.
	/// </summary>
	void OnDestroy()
	{
		if(m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnMatchDataUpdatedEvent -= OnMatchDataUpdated;
		}
	}

	//
	// Public functions
	//
    
    public void SetTour(ITBTournament _tour)
    {
        m_tournament = _tour;
        Refresh();
    }
    
    //
    // Private functions
    //
    
    // build up list of races
    private void Refresh()
    {
    	// Clears the list first, so a null match leaves an empty list rather than stale races.
    	m_trackList.ClearList(true);
    	
		if (m_tournament == null)
		{
			return;
		}
    	
    	ITBRace playerTurnRace = FindPlayerTurn();
    	ITBRace activeRace = FindActiveRace();
    	 
    	int numRaces = m_tournament.NumRaces;
    	
    	// create a widget for each race
        for(int i = 0; i < numRaces; ++i)
        {
			// All items are created before any are configured, because the second loop looks them
			// up by index with GetItem(i).
			PipeGUI_FreeplayTrackWidget widget = m_trackList.CreateItem(m_listItemPrefab).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
			widget.Manager = this;
        }
        
        // Race events are always looked up by name in the campaign's first tour.
        RaceTour tour = m_campaign.m_tours[0];
        // Defaults to the last race, so a fully finished match scrolls to the end; with zero races
        // this is -1 and no scroll happens.
        int scroll = numRaces-1;
        
        // configure UI for each race
        for(int i = 0; i < numRaces; ++i)
        {
			ITBRace race = m_tournament.GetRace(i);
        	IUIListObject item = m_trackList.GetItem(i);
			
			PipeGUI_FreeplayTrackWidget free = item.gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
        	if (free != null)
        	{
        		// leader board stuff is driven off the track name here instead of the raceindex 
				RaceEvent ev = tour.FindRace(race.RaceEventName);
				// The free-play widget gets the event found by the race's event name, plus the
				// list index.
				free.SetRaceData(ev, i);
        	}
        	
			PipeGUI_AsyncTrackWidget async = item.gameObject.GetComponent<PipeGUI_AsyncTrackWidget>();
			if(async != null)
			{
				async.SetData(race, i, numRaces);
			}

        	if(activeRace == race)
        	{
        		// Scrolls to the first race that is not finished, as found by FindActiveRace.
        		scroll = i;
        	}
        }
        
        if(scroll >= 0)
        {
        	m_trackList.ScrollToItem(scroll, 0);
        }
        
        // title text
        if(m_title != null)
        {
        	string tstr = string.Empty;
        	
			if (playerTurnRace != null)
			{
				tstr = Language.Get("ID_AsyncTitlePlayerTurn");
			}
			else
			{
				// A state other than these three leaves the title empty.
				switch (m_tournament.MatchState)
				{
				case TurnBasedMatchState.InProgress:
					tstr = Language.Get("ID_AsyncTitleInProgress");
					break;
					
				case TurnBasedMatchState.WaitingForPlayers:
					tstr = Language.Get("ID_AsyncTitleWaitingForPlayers");
					break;
					
				case TurnBasedMatchState.Ended:
					tstr = Language.Get("ID_AsyncTitleMatchFinished");
					break;
				}
			}
			
			m_title.Text = tstr;
        }
        
        if(m_resignDeleteSprite != null)
        {
       		m_resignDeleteSprite.gameObject.SetActiveRecursively(true);
			// A local player still in the match gets the Resign animation; otherwise the button
			// shows Delete. The index is also stored as the sprite's default animation.
			UVAnimation anim = m_resignDeleteSprite.GetAnim(m_tournament.IsLocalPlayerInMatch ? "Resign" : "Delete");
			if(anim != null)
			{
				m_resignDeleteSprite.PlayAnim(anim);
				m_resignDeleteSprite.defaultAnim = anim.index;
			}
        }
        
        // watch replay button
        if (m_watchReplayButton != null)
        {
			// Shown only when at least one race is complete with a ghost, the same check
			// OnWatchReplaySelected uses.
			m_watchReplayButton.SetActiveRecursively(FindLastCompleteWithGhost() != null);
        }
    }
    
	// == UI Events ==

	private void OnMatchDataUpdated()
	{
		if (m_turnBasedMatchManager != null)
		{
			ITBTournament newTour = m_turnBasedMatchManager.CurrentMatchData;
			// SetTour runs Refresh before the turn check below, so the list already matches the
			// new data.
			SetTour(newTour);
			
			// only alert when it's the player's turn
			if (newTour != null && FindPlayerTurn() != null)
			{
				PlayAlert();
			}
		}
		else
		{
			// refresh based on current data
			Refresh();
		}
	}
    
    private void OnWidgetSelected(PipeGUI_FreeplayTrackWidget _widget)
    {
		PipeGUI_AsyncTrackWidget widget  = _widget.GetComponent<PipeGUI_AsyncTrackWidget>();
		if(widget != null)
		{
			// Only two states act: a race waiting for the local player starts a turn, and one
			// complete with a ghost starts its replay. Inactive, network-waiting and plain
			// completed races do nothing.
			switch(widget.Race.RaceState)
			{
			case TurnBasedRaceState.InActive:
				break;
				
			case TurnBasedRaceState.WaitingLocalPlayer:
				if (m_gameManager != null)
				{
					RaceEvent ev = TurnBasedUtils.CreateTurn(widget.Race, m_campaign, true);
					m_gameManager.RaceSelected(ev);
				}
				break;
				
			case TurnBasedRaceState.WaitingNetworkPlayer:	
				break;
				
			case TurnBasedRaceState.CompleteWithGhost:
				if (m_gameManager != null)
				{
					RaceEvent ev = TurnBasedUtils.CreateReplay(widget.Race, m_campaign, true); 
					// Passes a 1-based race number; for example, index 2 of 5 races becomes race 3
					// of 5. Scores include only races before this one.
					m_gameManager.TournamentReplaySelected(ev, FindRaceIndex(widget.Race)+1, m_tournament.NumRaces, CalculateScores(widget.Race));
				}
				break;
			}
		}
    }
    
    private void OnBackSelected()
    {
    	if (m_gameManager != null)
		{
			m_gameManager.GoBack();
		}
    }
    
    private void OnResignDeleteSelected()
    {
		if (m_turnBasedMatchManager == null)
		{
			return;
		}
		
		// The same check as the sprite choice in Refresh, so the dialog always matches the
		// button's label.
		if (m_tournament.IsLocalPlayerInMatch)
		{
			Platform.ShowDialog(Language.Get("ID_AsyncResignTitle"), Language.Get("ID_AsyncResignBody"), Language.Get("ID_AsyncCancel"), Language.Get("ID_AsyncConfirm"), OnResignMatch);
		}
		else
		{
			Platform.ShowDialog(Language.Get("ID_AsyncDeleteTitle"), Language.Get("ID_AsyncDeleteBody"), Language.Get("ID_AsyncCancel"), Language.Get("ID_AsyncConfirm"), OnDeleteMatch);
		}
    }
    
    private void OnResignMatch(bool _confirmed)
    {
		if (_confirmed)
		{
			if (m_turnBasedMatchManager.QuitLocalPlayer())
			{
				// After a successful resign the button is hidden, since the local player can no
				// longer resign.
				m_resignDeleteSprite.gameObject.SetActiveRecursively(false);
			}
			else
			{
				Debug.LogError("Failed to resign match");
			}
		}
    }

    private void OnDeleteMatch(bool _confirmed)
    {
		if (_confirmed)
		{
			if (m_turnBasedMatchManager.RemoveCurrentMatch())
			{
				if (m_gameManager != null)
				{
					// The match no longer exists, so the view leaves for the main menu.
					m_gameManager.OnOptionsReturnToMainMenu();
				}
			}
			else
			{
				Debug.LogError("Failed to remove match");
			}
		}
    }

    private void OnWatchReplaySelected()
    {
    	ITBRace raceToWatch = FindLastCompleteWithGhost();
    	if(raceToWatch != null)
    	{
			// Scrolls the list to the replayed race before the replay opens.
			m_trackList.ScrollToItem(FindRaceIndex(raceToWatch), 0.5f);
			if (m_gameManager != null)
			{
				RaceEvent ev = TurnBasedUtils.CreateReplay(raceToWatch, m_campaign, true);
				m_gameManager.TournamentReplaySelected(ev, FindRaceIndex(raceToWatch)+1, m_tournament.NumRaces, CalculateScores(raceToWatch));
			}
    	}
    }
    
    // tournament helpers
    
    private ITBRace FindPlayerTurn()
    {
		for(int i = 0; i < m_tournament.NumRaces; ++i)
        {
			ITBRace race = m_tournament.GetRace(i);
			if(race.RaceState == TurnBasedRaceState.WaitingLocalPlayer)
			{
				return race;
			}
		}
		
		return null;
    }
    
    private ITBRace FindActiveRace()
    {
		// Returns the first race that is neither Completed nor CompleteWithGhost; inactive and
		// waiting races both count as active.
		for(int i = 0; i < m_tournament.NumRaces; ++i)
        {
			ITBRace race = m_tournament.GetRace(i);
			if(race.RaceState != TurnBasedRaceState.Completed
				&& race.RaceState != TurnBasedRaceState.CompleteWithGhost)
			{
				return race;
			}
		}
		
		return null;
    }
    
    private ITBRace FindLastCompleteWithGhost()
    {
    	// go backwards through the list looking for the last race that is complete with a ghost
		for(int i = m_tournament.NumRaces-1; i >= 0; --i)
        {
			ITBRace race = m_tournament.GetRace(i);
			if(race.RaceState == TurnBasedRaceState.CompleteWithGhost)
			{
				return race;
			}
		}
		
		return null;
    }
    
    private int FindRaceIndex(ITBRace _race)
    {
		for(int i = 0; i < m_tournament.NumRaces; ++i)
        {
			if(_race == m_tournament.GetRace(i))
			{
				return i;
			}
		}
		
		// An unknown race maps to index 0, so callers still get a valid position.
		return 0;
    }
    
    private GameManager.TournamentScores[] CalculateScores(ITBRace _race)
    {
    	// There is one slot per player index, and results are added by each player's PlayerIndex.
    	GameManager.TournamentScores[] scores = new GameManager.TournamentScores[4];
    	
		for(int i = 0; i < m_tournament.NumRaces; ++i)
        {
			ITBRace race = m_tournament.GetRace(i);
			
			// stop at the selected race
			if(race == _race)
			{
				// Races from the selected one onward are excluded, so the scores are the totals
				// before that race. For example, selecting race index 2 sums only races 0 and 1,
				// and only if they are completed.
				break;
			}
			
        	if (race.RaceState == TurnBasedRaceState.Completed || race.RaceState == TurnBasedRaceState.CompleteWithGhost)
        	{
            	for(int pi = 0; pi < race.NumRaceResults; ++pi)
            	{
	               	ITBPlayerResults results = race.GetRaceResults(pi);
    	           	
        	       	// Null result entries are skipped, so missing results add no points.
        	       	if (results != null)
            	   	{
						int points = RaceCampaign.GetPointsForPosition(results.Position);
						scores[results.Player.PlayerIndex].m_points += points;
					}
    	       	}
       		}
    	}
    	
    	return scores; 	
    }
    
    // sfx
    
    private void PlayAlert()
	{
		if (m_alertBank != null)
		{
			// Plays a random clip from the alert bank; a missing bank means no alert sound.
			m_audioPlayer.PlayRandomGUIClip(m_alertBank, 1f, 1f);
		}
	}
}
