using UnityEngine;

public static class TurnBasedUtils
{
  // Helper function to do common tasks required when creating each individul turn for an asynchronous race sequence.
  public static RaceEvent CreateTurn( ITBRace _race, RaceCampaign _base, bool _setStyles )
  {
    RaceEvent baseRaceEvent = _base.m_tours[0].FindRace( _race.RaceEventName );
    if( baseRaceEvent == null )
    {
      return null;
    }
    RaceEvent raceEvent = Object.Instantiate( baseRaceEvent ) as RaceEvent; //This casting handles local prefab weirdness. 
    raceEvent.name = baseRaceEvent.name;
    raceEvent.m_numLaps = _race.NumLaps;
    raceEvent.m_numRacers = 1;
    raceEvent.m_humanMask = ( 1 << ( int ) Settings.PlayerColour );
    raceEvent.m_aiMask = 0;
    raceEvent.m_replaysRemaining = 0;
    raceEvent.m_variant = _race.Variant;
    raceEvent.m_forceReverseTrack = _race.Reversed;
    raceEvent.m_runFlags =
        RaceEvent.RunFlags.RecordPlayerGhost |
        RaceEvent.RunFlags.NoGrade |
        RaceEvent.RunFlags.NoHelp |
        RaceEvent.RunFlags.NoMidRaceRestart |
        RaceEvent.RunFlags.ReturnToMainMenuOnSuspend |
        RaceEvent.RunFlags.NoRaceReplay |
        RaceEvent.RunFlags.NoUpgrades |
        RaceEvent.RunFlags.NoWatchReplay;
    if( _setStyles )
    {
      VehicleFactory.SetStyle( 0, Settings.VehicleStyleIndex );
    }
    return raceEvent;
  }

  // Helper function to do common tasks required when creating each individul turn for an asynchronous race sequence.
  public static RaceEvent CreateReplay( ITBRace _race, RaceCampaign _base, bool _setStyles )
  {
    if( _race.RaceState != TurnBasedRaceState.CompleteWithGhost )
    {
      return null;
    }
    RaceEvent result = null;
    RaceEvent baseRaceEvent = _base.m_tours[0].FindRace( _race.RaceEventName );
    if( baseRaceEvent == null )
    {
      return null;
    }
    result = Object.Instantiate( baseRaceEvent ) as RaceEvent; //This casting handles local prefab weirdness. 
    result.name = baseRaceEvent.name;
    var numRaceResults = _race.NumRaceResults;
    result.m_numLaps = _race.NumLaps;
    result.m_numRacers = numRaceResults;
    result.m_humanMask = 0;
    result.m_aiMask = 0;
    result.m_runFlags =
        RaceEvent.RunFlags.SameStartPosition |
        RaceEvent.RunFlags.DontTrackTournamentPoints |
        RaceEvent.RunFlags.ReturnToMainMenuOnSuspend |
        RaceEvent.RunFlags.NoRaceReplay |
        RaceEvent.RunFlags.NoUpgrades |
        RaceEvent.RunFlags.NoWatchReplay;
    result.m_variant = _race.Variant;
    result.m_forceReverseTrack = _race.Reversed;
    result.m_playerData = new RaceEvent.PlayerData[4];
    for( var index = 0; index < numRaceResults; ++index )
    {
      var raceResult = _race.GetRaceResults( index );
      var turnBasedPlayer = raceResult.Player;
      result.m_aiMask |= 1 << turnBasedPlayer.ColourIndex;
      result.m_playerData[turnBasedPlayer.ColourIndex].m_ghostData = raceResult.GhostData;
      result.m_playerData[turnBasedPlayer.ColourIndex].m_name = turnBasedPlayer.Name;
      result.m_playerData[turnBasedPlayer.ColourIndex].m_playerIndex = turnBasedPlayer.PlayerIndex;
      result.m_playerData[turnBasedPlayer.ColourIndex].m_localPlayer = turnBasedPlayer.PlayerIndex == 0;
      if( _setStyles )
      {
        VehicleFactory.SetStyle( turnBasedPlayer.PlayerIndex, turnBasedPlayer.VehicleStyleIndex );
      }
    }

    return result;
  }
}
