using System;
using System.Collections;
using System.Collections.Generic;
using ParseHelpers;
using UnityEngine;

[RequireComponent( typeof( SocialManager ) )]
[AddComponentMenu( "Gameplay/Turn Based Match Manager" )]
public class TurnBasedMatchManager : MonoBehaviour
{
  public event Action OnGotoMatchEvent;
  public event Action OnGotoMatchFailedEvent;
  public event Action OnMatchDataUpdatedEvent;
  public event Action OnDisconnectedEvent;
  public event Action<string> OnFailureEvent;
  public event Action<string> OnPlayerTurnInOtherMatch;
  public event Action<string> OnOtherMatchEnded;
  public event Action<int/*numTurnsAvailable*/> OnCountedAvailableTurns;

  private const int c_retryCount = 1;
  public static readonly string[] s_playerIDs = new string[2] { "00000001", "00000002" };
  public static readonly string[] s_playerNames = new string[2] { "Player1", "Player2" };
  private RaceManager m_raceManager;
  private MatchState m_currentMatchState;
  private bool m_isSupported;

  /// <summary>
  /// Called by the editor when the script instance is being loaded.
  /// </summary>
  private void Awake()
  {
    m_raceManager = GetComponent<RaceManager>();

  }

  /// <summary>
  /// Called be Unity. Called after all Awake()'s have fired.
  /// </summary>
  void Start()
  {
    m_isSupported = true;
    if( m_raceManager != null )
    {
      m_raceManager.OnGhostRecorded += OnGhostRecorded;
    }
  }

  /// <summary>
  /// Called by Unity when the object is destroyed.
  /// </summary>
  void OnDestroy()
  {
    if( m_raceManager != null )
    {
      m_raceManager.OnGhostRecorded -= OnGhostRecorded;
    }
  }

  /// <summary>
  /// Called by Unity when the application is paused.
  /// </summary>
  /// <param name="_pause">Whether the application is being paused.</param>
  private void OnApplicationPause( bool _pause )
  {
    if( !IsSupported )
    {
      return;
    }
    if( !_pause )
    {
      var matchDataFound = CurrentMatchData != null;
      if( matchDataFound )
      {
        ClearCurrentMatch();
        if( OnDisconnectedEvent != null )
        {
          OnDisconnectedEvent();
        }
      }
    }
  }

  /// <summary>
  /// Called by Unity when a new level has been loaded.
  /// </summary>
  private void OnLevelWasLoaded()
  {
    if( Application.loadedLevelName == "TitleScreen" )
    {
      ClearCurrentMatch();
    }
  }

  public void CountAvailableTurns()
  {
    if( !IsSupported )
    {
      return;
    }
    if( OnCountedAvailableTurns == null )
    {
      Debug.LogError( "Async: OnCountedAvailableTurns callback not set" );
      return;
    }
  }
  
  /// <summary>
  /// Sets the current match from a match ID.
  /// </summary>
  /// <param name="_matchID">Match ID.</param>
  public void GotoMatch( string _matchID )
  {
    if( !IsSupported )
    {
      return;
    }

    ClearCurrentMatch();

    Debug.LogError( "Async: GotoMatch only supported with game center" );
  }

  public void FindMatch()
  {
    if( !IsSupported )
    {
      return;
    }

    ClearCurrentMatch();

    m_currentMatchState = new MatchState( new TurnBasedMatchData( this, null ), s_playerIDs[0], true );
    for( var index = 0; index < s_playerIDs.Length; ++index )
    {
      var playerData = m_currentMatchState.MatchData.AddPlayerData( s_playerIDs[index] );
      playerData.Name = s_playerNames[index];
      playerData.TBPlayerIndex = index;
    }
    if( OnGotoMatchEvent != null )
    {
      OnGotoMatchEvent();
    }
  }

  /// <summary>
  /// Queries whether it's the current players turn.
  /// </summary>
  /// <returns>True if it's the current players turn, false otherwise.</returns>
  public bool IsCurrentPlayersTurn()
  {
    // NOTE: We are always a player 1
    return true;
  }

  /// <summary>
  /// Queries whether the manager is asynchronously waiting for an update from the server.
  /// </summary>
  /// <returns>True if the manager is waiting for an update from the server, false otherwise.</returns>
  public bool IsWaitingForServer()
  {
    return false;
  }

  /// <summary>
  /// Uses the current match and replay data to remove the local player from the current match.
  /// </summary>
  /// <returns>True if the quit local player was successful, false otherwise.</returns>
  public bool QuitLocalPlayer()
  {
    var result = QuitLocalPlayerInternal();

    return result;
  }

  /// <summary>
  /// Uses the current match and replay data to remove the local player from the current match.
  /// </summary>
  /// <returns>True if the quit local player was successful, false otherwise.</returns>
  private bool QuitLocalPlayerInternal()
  {
    if( !IsSupported )
    {
      return false;
    }
    if( CurrentMatchData == null )
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Removes the current match.
  /// </summary>
  /// <returns>True if the match was removed, false otherwise</returns>
  public bool RemoveCurrentMatch()
  {
    if( !IsSupported )
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Clears the async match data.
  /// </summary>
  public void ClearCurrentMatch()
  {
    m_currentMatchState = new MatchState();
  }

  /// <summary>
  /// Sets the async race sequence.
  /// </summary>
  /// <param name="_raceSequence">Race sequence to set from.</param>
  /// <returns>True if the race sequence was added to the match data, false otherwise.</returns>
  public bool SetRaceSequence( ITBRaceSequence _raceSequence )
  {
    if( !IsSupported )
    {
      return false;
    }
    if( CurrentMatchData == null )
    {
      return false;
    }
    if( !IsCurrentPlayersTurn() )
    {
      return false;
    }
    if( CurrentMatchData.NumRaces != 0 )
    {
      return false;
    }

    for( var index = 0; index < _raceSequence.NumEvents; ++index )
    {
      var raceEvent = _raceSequence.GetEvent( index );
      if( CurrentMatchData.HasDataForRaceEvent( raceEvent.RaceEventName ) )
      {
        Debug.LogError( "Race event already exists" );
        continue;
      }
      var raceEventData = CurrentMatchData.AddRaceEventData( raceEvent.RaceEventName );
      raceEventData.TBRaceState = index == 0 ? TurnBasedMatchData.TBRaceState.Waiting : TurnBasedMatchData.TBRaceState.InActive;
      raceEventData.NumLaps = raceEvent.NumLaps;
      raceEventData.Reversed = raceEvent.Reversed;
      raceEventData.Variant = raceEvent.Variant;
    }
    return true;
  }

  /// <summary>
  /// Whether async matches are supported.
  /// </summary>
  public bool IsSupported
  {
    get
    {
      return m_isSupported;
    }
  }

  /// <summary>
  /// The current match data.
  /// </summary>
  public TurnBasedMatchData CurrentMatchData
  {
    get
    {
      return m_currentMatchState.MatchData;
    }
  }
  
  /// <summary>
  /// The player ID of the current match.
  /// </summary>
  public string CurrentPlayerID
  {
    get
    {
      return m_currentMatchState.CurrentPlayerID;
    }
  }

  /// <summary>
  /// Whether the local player in the current match.
  /// </summary>
  public bool CurrentLocalPlayerInMatch
  {
    get
    {
      return m_currentMatchState.LocalPlayerInMatch;
    }
  }

  /// <summary>
  /// Called after a vehicle has been setup for recording a ghost.
  /// </summary>
  /// <param name="_vehicle">Recording vehicle.</param>
  /// <param name="_saveData">Save data for the recorded event.</param>
  /// <param name="_ghostData">Ghost data provided from the vehicle.</param>
  private void OnGhostRecorded( Vehicle _vehicle, RaceCampaignSave.RaceEventSaveData _saveData, byte[] _ghostData )
  {
    var ghostRecordedData = new GhostRecordedData( _ghostData, _saveData.BestTotalTime, _saveData.BestLapTime );

    GhostRecordedInternal( ghostRecordedData );
  }

  /// <summary>
  /// Internal call for when a ghost has been recorded.
  /// </summary>
  /// <param name="_ghostRecordedData">Data provided from a recording vehicle.</param>
  private bool GhostRecordedInternal( GhostRecordedData _ghostRecordedData )
  {
    if( CurrentMatchData == null )
    {
      Debug.LogError( "Async: Match data missing" );
      return false;
    }
    if( !IsCurrentPlayersTurn() )
    {
      Debug.LogError( "Async: Ghost data received out of turn" );
      return false;
    }
    var matchData = CurrentMatchData.Clone();
    var raceData = matchData.CurrentRace;
    if( raceData == null )
    {
      Debug.LogError( "Async: No race to add ghost data" );
      return false;
    }
    var currentPlayerID = CurrentPlayerID;
    if( currentPlayerID == null || currentPlayerID.Length == 0 )
    {
      Debug.LogError( "Async: No local player" );
      return false;
    }
    if( raceData.HasResultsForPlayer( currentPlayerID ) )
    {
      Debug.LogError( "Async: Race already has data for player" );
      return false;
    }
    if( !matchData.HasDataForPlayer( currentPlayerID ) )
    {
      Debug.LogError( "Async: No data for local player" );
      return false;
    }

    var raceResults = raceData.AddPlayerResultsData( currentPlayerID );
    raceResults.GhostData = _ghostRecordedData.GhostData;
    raceResults.Position = 0;// NOTE: Position set after all players results have been obtained.
    raceResults.RaceTime = _ghostRecordedData.TotalTime;
    raceResults.BestLap = _ghostRecordedData.BestLapTime;

    bool raceCompleted = true;
    bool canContinueMatch = true;
    for( var index = 0; index < s_playerIDs.Length; ++index )
    {
      if( !raceData.HasResultsForPlayer( s_playerIDs[index] ) )
      {
        raceCompleted = false;
        break;
      }
    }
    if( raceCompleted )
    {
      raceData = DoRaceComplete( matchData, raceData, canContinueMatch );
    }
    matchData.IncrementSequence();
    
    var nextPlayerID = s_playerIDs[0];
    if( raceData != null )
    {
      for( var index = 0; index < s_playerIDs.Length; ++index )
      {
        if( !raceData.HasResultsForPlayer( s_playerIDs[index] ) )
        {
          nextPlayerID = s_playerIDs[index];
          break;
        }
      }
    }
    m_currentMatchState = new MatchState( matchData, nextPlayerID, raceData != null );
    if( OnMatchDataUpdatedEvent != null )
    {
      OnMatchDataUpdatedEvent();
    }
    return true;
  }

  private void LogMatchDataStats( TurnBasedMatchData _matchData, int _dataSize )
  {
    var ghostDataSize = _matchData.TotalGhostDataSize;
    Debug.Log( string.Format( "Async: Match data size: {0} bytes ({1} ghost, {2} other)", _dataSize, ghostDataSize, _dataSize - ghostDataSize ) );
  }

  /// <summary>
  /// Called after does the final update to the current match when all players have completed a race.
  /// </summary>
  /// <param name="_matchData">Current match.</param>
  /// <param name="_raceData">The current race data.</param>
  /// <param name="_canContinueMatch">Whether the match can start a new race.</param>
  private TurnBasedMatchData.RaceEventData DoRaceComplete( TurnBasedMatchData _matchData, TurnBasedMatchData.RaceEventData _raceData, bool _canContinueMatch )
  {
    var sortedResults = new TurnBasedMatchData.PlayerResultsData[_raceData.NumResultDatas];
    for( var index = 0; index < sortedResults.Length; ++index )
    {
      sortedResults[index] = _raceData.GetResultData( index );
    }
    Array.Sort( sortedResults, new ResultComparer() );
    for( var index = 0; index < sortedResults.Length; ++index )
    {
      sortedResults[index].Position = index + 1;
    }
    _raceData.TBRaceState = TurnBasedMatchData.TBRaceState.Completed;
    _raceData = _matchData.CurrentRace;
    if( _raceData != null && _canContinueMatch )
    {
      _raceData.TBRaceState = TurnBasedMatchData.TBRaceState.Waiting;
    }
    return _raceData;
  }

  class ResultComparer : IComparer<TurnBasedMatchData.PlayerResultsData>
  {
    public int Compare( TurnBasedMatchData.PlayerResultsData _lhs, TurnBasedMatchData.PlayerResultsData _rhs )
    {
      return _lhs.RaceTime.CompareTo( _rhs.RaceTime );
    }
  }

  private struct MatchState
  {
    private readonly TurnBasedMatchData m_matchData;
    private readonly string m_currentPlayerID;
    private readonly bool m_localPlayerInMatch;

    public MatchState( TurnBasedMatchData _matchData, string _currentPlayerID, bool _localPlayerInMatch )
    {
      m_matchData = _matchData;
      m_currentPlayerID = _currentPlayerID;
      m_localPlayerInMatch = _localPlayerInMatch;
    }

    public TurnBasedMatchData MatchData
    {
      get
      {
        return m_matchData;
      }
    }
    public string CurrentPlayerID
    {
      get
      {
        return m_currentPlayerID;
      }
    }
    public bool LocalPlayerInMatch
    {
      get
      {
        return m_localPlayerInMatch;
      }
    }
  }

  private struct GhostRecordedData
  {
    private readonly byte[] m_ghostData;
    private readonly float m_totalTime;
    private readonly float m_bestLapTime;

    public GhostRecordedData( byte[] _ghostData, float _totalTime, float _bestLapTime )
    {
      m_ghostData = _ghostData;
      m_totalTime = _totalTime;
      m_bestLapTime = _bestLapTime;
    }

    public byte[] GhostData
    {
      get
      {
        return m_ghostData;
      }
    }
    public float TotalTime
    {
      get
      {
        return m_totalTime;
      }
    }
    public float BestLapTime
    {
      get
      {
        return m_bestLapTime;
      }
    }
  }
}
