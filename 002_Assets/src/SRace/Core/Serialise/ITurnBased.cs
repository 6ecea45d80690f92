/*
 * Read-only interfaces describe turn-based play. A tournament exposes its races by index, along
 * with its match state and whether the local player is in it. Each race exposes its event
 * settings, players, whose turn it is, its state and per-player results, which carry times and
 * ghost bytes. A race sequence lists the events to play, with turn and retry limits.
 */
using UnityEngine;


public enum TurnBasedRaceState
{
    InActive,
    WaitingLocalPlayer,
    WaitingNetworkPlayer,
    WaitingServer,
	Completed,
	CompleteWithGhost,	// new state for RecordedRace
};

public interface ITBRace
{
	// Event parameters
	string RaceEventName { get; }
	int NumLaps { get; }
	bool Reversed { get; }
	RaceLayout.Variant Variant { get; }

	int NumPlayers { get; }
	ITBPlayer GetPlayer( int _playerIndex );
	ITBPlayer LocalPlayer { get; }
	ITBPlayer CurrentPlayer { get; }	// Player to play next (waiting)

	TurnBasedRaceState RaceState { get; }
    int NumRaceResults { get; }
    /// <summary>
    /// Results have their own count, NumRaceResults, separate from NumPlayers, even though the
    /// argument is named as a player index.
    /// </summary>
    ITBPlayerResults GetRaceResults(int _playerIndex);
};

public interface ITBPlayer
{
	int ColourIndex { get; }
	int PlayerIndex { get; }
	int VehicleStyleIndex { get; }
	string Name { get; }
};

public enum TurnBasedMatchState
{
    WaitingForPlayers,
    InProgress,
    Ended,
};

public interface ITBTournament
{
    int NumRaces { get; }
    ITBRace GetRace( int _index );
	TurnBasedMatchState MatchState { get; }
	bool IsLocalPlayerInMatch { get; }
};

public interface ITBPlayerResults
{
	ITBPlayer Player { get; }
	int Position { get; }
	float RaceTime { get; }
	float BestLap { get; }
    byte[] GhostData { get; }
};


/// <summary>
/// Carries the same four event settings as ITBRace, but without players, state or results.
/// </summary>
public interface ITBRaceEvent
{
	string RaceEventName { get; }
	int NumLaps { get; }
	bool Reversed { get; }
	RaceLayout.Variant Variant { get; }
};

public interface ITBRaceSequence
{
    int NumTurns { get; }   // num turns in the match(es) - multiplayer is players * this
    int MaxRetries { get; }
    int NumEvents { get; }
	ITBRaceEvent GetEvent( int _eventIndex );
};
