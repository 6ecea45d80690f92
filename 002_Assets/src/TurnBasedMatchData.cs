/*
 * Holds one turn-based match: its race events, each with per-player results and optional ghost
 * byte data, plus its player list, and converts it to and from a versioned byte array. Each nested
 * race, player and result object keeps a reference to the owning match, and uses it to reach the
 * player list and the manager's current player ID. ToByteArray writes a header, the match ID, the
 * sequence, the races and then the players, and FromByteArray must read them back in exactly that
 * order. Ghost data is capped per result on load and in total on save, where the earliest races
 * lose their ghosts first. Clone builds a deep copy whose nested objects point at the copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Owns two lists: races and players, each kept in the order they were added. Indices into both are
/// list positions, so removing an entry shifts the indices of the entries after it.
/// </summary>
public class TurnBasedMatchData : ITBTournament
{
  /// <summary>
  /// One named race within the match: its lap count, layout variant, direction flag, turn state and
  /// the results recorded so far, with at most one result per player ID.
  /// </summary>
  public class RaceEventData : ITBRace
  {
    /// <summary>
    /// Used to forward player queries and to give new results the same owning match.
    /// </summary>
    private readonly TurnBasedMatchData m_matchData;
    private readonly string             m_raceEventName;

    private int            m_numLaps;
    private TBRaceState    m_tbRaceState;
    private bool           m_reversed;
    private RaceLayout.Variant  m_variant;

    /// <summary>
    /// Kept in insertion order; the owner's PlayerIndex relies on this order to rank finishers
    /// within a race.
    /// </summary>
    private List<PlayerResultsData> m_results;

    public RaceEventData(TurnBasedMatchData _matchData, string _raceEventName)
    {
      m_matchData    = _matchData; 
      m_raceEventName = _raceEventName;
      m_results       = new List<PlayerResultsData>();
    }

    /// <summary>
    /// Deep copy: the clone and every result in it are bound to _matchDataClone, not to this race's
    /// match. Copying a whole match must pass the new match in, as TurnBasedMatchData.Clone does.
    /// </summary>
    public RaceEventData Clone(TurnBasedMatchData _matchDataClone)
    {
      RaceEventData clone = new RaceEventData(_matchDataClone, RaceEventName);

      clone.NumLaps     = NumLaps;
      clone.TBRaceState = TBRaceState;
      clone.Reversed    = Reversed;
      clone.Variant     = Variant;
      
      for (int i=0; i<m_results.Count; ++i)
      {
        PlayerResultsData resultsClone = m_results[i].Clone(_matchDataClone);
        clone.m_results.Add(resultsClone);
      }

      return clone;
    }

    public string RaceEventName
    {
      get
      {
        return m_raceEventName;
      }
    }

    public int NumLaps
    {
      get
      {
        return m_numLaps;
      }

      set
      {
        m_numLaps = value;
      }
    }

    public bool Reversed
    {
      get
      {
        return m_reversed;
      }

      set
      {
        m_reversed = value;
      }
    }

    public RaceLayout.Variant Variant
    {
      get
      {
        return m_variant;
      }

      set
      {
        m_variant = value;
      }
    }

    #region ITBRace

    /// <summary>
    /// Maps the stored three-value state onto the interface state, and any unknown stored value
    /// falls to InActive. A completed race reports CompleteWithGhost only when it has at least one
    /// result and every result holds ghost bytes. For example, two results with 900 and 0 ghost
    /// bytes give Completed.
    /// </summary>
    public TurnBasedRaceState RaceState
    {
      get
      {
        switch (m_tbRaceState)
        {
        case TBRaceState.InActive:
        default:
          return TurnBasedRaceState.InActive;
        case TBRaceState.Waiting:
          return TurnBasedRaceState.WaitingLocalPlayer;
        case TBRaceState.Completed:
          // With no results, the loop below would fall straight through to CompleteWithGhost, so
          // an empty results list is handled first.
          if (m_results.Count == 0)
          {
            return TurnBasedRaceState.Completed;
          }
          for (int i=0; i<m_results.Count; ++i)
          {
            if (m_results[i].GhostDataSize == 0)
            {
              return TurnBasedRaceState.Completed;
            }
          }
          return TurnBasedRaceState.CompleteWithGhost;
        }
      }
    }

    public TBRaceState TBRaceState
    {
      get
      {
        return m_tbRaceState;
      }

      set
      {
        m_tbRaceState = value;
      }
    }

    /// <summary>
    /// Player queries forward to the owning match, so every race sees the same player list.
    /// </summary>
    public int NumPlayers
    {
      get
      {
        return m_matchData.NumPlayers;
      }
    }

    public ITBPlayer GetPlayer(int _playerIndex)
    {
      return m_matchData.GetPlayer(_playerIndex);
    }

    public ITBPlayer LocalPlayer
    {
      get
      {
        return m_matchData.LocalPlayer;
      }
    }

    public ITBPlayer CurrentPlayer
    {
      get
      {
        return m_matchData.CurrentPlayer;
      }
    }

    /// <summary>
    /// Compares player IDs by exact string equality, with a linear search over the results.
    /// </summary>
    public bool HasResultsForPlayer(string _playerID)
    {
      for (int i=0; i<m_results.Count; ++i)
      {
        PlayerResultsData resultsData = m_results[i];
        if (resultsData.PlayerID == _playerID)
        {
          return true;
        }
      }
      return false;
    }

    public PlayerResultsData FindResultsForPlayer(string _playerID)
    {
      for (int i=0; i<m_results.Count; ++i)
      {
        PlayerResultsData resultsData = m_results[i];
        if (resultsData.PlayerID == _playerID)
        {
          return resultsData;
        }
      }
      return null;
    }

    /// <summary>
    /// Allows at most one result per player ID: a second add for the same ID throws instead of
    /// replacing. The new entry is appended, so the order of calls decides its rank in PlayerIndex.
    /// </summary>
    public PlayerResultsData AddPlayerResultsData(string _playerID)
    {
      if (HasResultsForPlayer(_playerID))
      {
        throw new Exception("Player results already exists");
      }
      PlayerResultsData retVal = new PlayerResultsData(m_matchData, _playerID);
      m_results.Add(retVal);
      
      return retVal;
    }

    /// <summary>
    /// Results stay hidden from the interface until the race is Completed. Until then this reports
    /// zero and GetRaceResults returns null, even if entries were already added.
    /// </summary>
    public int NumRaceResults
    {
      get
      {
        return (TBRaceState == TBRaceState.Completed) ? m_results.Count : 0;
      }
    }

    /// <summary>
    /// The index must be below NumRaceResults; a bad index throws from the list.
    /// </summary>
    public ITBPlayerResults GetRaceResults(int _playerIndex)
    {
      if (TBRaceState != TBRaceState.Completed)
      {
        return null;
      }
      return m_results[_playerIndex];
    }

    /// <summary>
    /// Unlike NumRaceResults, this and GetResultData expose the raw list in any state, which ghost
    /// trimming and PlayerIndex need.
    /// </summary>
    public int NumResultDatas
    {
      get
      {
        return m_results.Count;
      }
    }

    public PlayerResultsData GetResultData(int _resultIndex)
    {
      return m_results[_resultIndex];
    }

    #endregion

    #region Serialisation

    /// <summary>
    /// Reads fields in the order Write emits them: name, laps, state, reversed flag, variant,
    /// result count, then each result. The state and variant are cast from integers without
    /// validation. The version is passed down so each result can decide whether to keep its ghost
    /// bytes.
    /// </summary>
    public static RaceEventData Read(TurnBasedMatchData _matchData, ReadSerialiser _serialiser, int _loadVersion)
    {
      string raceEventName = _serialiser.ReadString();

      RaceEventData raceEventData = new RaceEventData(_matchData, raceEventName);

      raceEventData.NumLaps     = _serialiser.ReadInt32();
      raceEventData.TBRaceState = (TBRaceState)_serialiser.ReadInt32();
      raceEventData.Reversed    = _serialiser.ReadBoolean();
      raceEventData.Variant     = (RaceLayout.Variant)_serialiser.ReadInt32();

      int resultsCount = _serialiser.ReadInt32();

      for (int resultIndex=0; resultIndex<resultsCount; ++resultIndex)
      {
        PlayerResultsData playerResultsData =
          PlayerResultsData.Read(_matchData, _serialiser, _loadVersion);
        raceEventData.m_results.Add(playerResultsData);
      }

      return raceEventData;
    }

    /// <summary>
    /// Enum values are written as their integer values, so reordering the members of TBRaceState or
    /// RaceLayout.Variant would change how saved data loads.
    /// </summary>
    public void Write(WriteSerialiser _serialiser)
    {
      _serialiser.Write(RaceEventName);
      _serialiser.Write(NumLaps);
      _serialiser.Write((int)TBRaceState);
      _serialiser.Write(Reversed);
      _serialiser.Write((int)Variant);

      _serialiser.Write(m_results.Count);
      for (int i=0; i<m_results.Count; ++i)
      {
        m_results[i].Write(_serialiser);
      }
    }

    /// <summary>
    /// Debug text only. Each result's text already ends in a newline and AppendLine adds another,
    /// so a blank line separates the results.
    /// </summary>
    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      builder.AppendFormat("RaceEventName: {0}\n", RaceEventName);
      builder.AppendFormat("NumLaps: {0}\n",       NumLaps);
      builder.AppendFormat("TBRaceState: {0}\n",   TBRaceState);
      builder.AppendFormat("Reversed: {0}\n",  Reversed);
      builder.AppendFormat("Variant: {0}\n", Variant);
      builder.AppendFormat("Number of results {0}:\n", m_results.Count);
      for (int i=0; i<m_results.Count; ++i)
      {
        builder.AppendLine(m_results[i].ToString());
      }

      return builder.ToString();
    }

    #endregion
  }

  /// <summary>
  /// One participant: the ID used to find them, a display name, a turn slot (TBPlayerIndex) and an
  /// optional explicit vehicle style.
  /// </summary>
  public class PlayerData : ITBPlayer
  {
    private readonly TurnBasedMatchData  m_matchData;
    private readonly string m_playerID;
    private          string m_name;
    private          int    m_tbPlayerIndex;
    /// <summary>
    /// -1 means no explicit style, in which case VehicleStyleIndex falls back to ColourIndex.
    /// </summary>
    private          int    m_vehicleStyleIndex = -1;

    public PlayerData(TurnBasedMatchData _matchData, string _playerID)
    {
      m_matchData       = _matchData;
      m_playerID        = _playerID;
    }

    /// <summary>
    /// Copies the raw style field rather than VehicleStyleIndex, so an unset style stays unset in
    /// the copy.
    /// </summary>
    public PlayerData Clone(TurnBasedMatchData _matchDataClone)
    {
      PlayerData clone = new PlayerData(_matchDataClone, PlayerID);

      clone.Name            = Name;
      clone.TBPlayerIndex   = TBPlayerIndex;
      clone.m_vehicleStyleIndex = m_vehicleStyleIndex;

      return clone;
    }

    #region ITBPlayer

    public string PlayerID
    {
      get
      {
        return m_playerID;
      }
    }

    /// <summary>
    /// The colour depends on how far this player's turn slot is from the local player's. With the
    /// local player in slot 2, Settings.PlayerColour at 1 and this player in slot 0, the difference
    /// is -2, so MathUtils.Repeat receives -1 with a length of 4. The local player itself always
    /// passes Settings.PlayerColour unchanged. Returns -1 when the current player ID matches no one
    /// in the match.
    /// </summary>
    public int ColourIndex
    {
      get
      {
        // local player always gets Settings.PlayerColour everyone else is merged around from
        // there
        TurnBasedMatchData.PlayerData localPlayer = m_matchData.LocalPlayer;
        if (localPlayer == null)
        {
          return -1;
        }

        int playerIndexDiff = TBPlayerIndex-localPlayer.TBPlayerIndex;

        return MathUtils.Repeat(Settings.PlayerColour+playerIndexDiff, 4);
      }
    }

    /// <summary>
    /// Not stored: the match's PlayerIndex recomputes it on every read from race results and turn
    /// slots, so it can change as races complete.
    /// </summary>
    public int PlayerIndex
    {
      get
      {
        return m_matchData.PlayerIndex(PlayerID);
      }
    }

    /// <summary>
    /// A stored value of zero or more wins; otherwise the colour is used, which is -1 when there is
    /// no local player.
    /// </summary>
    public int VehicleStyleIndex
    {
      get
      {
        if (m_vehicleStyleIndex >= 0)
        {
          return m_vehicleStyleIndex;
        }
        return ColourIndex;
      }
      set
      {
        m_vehicleStyleIndex = value;
      }
    }

    public int TBPlayerIndex
    {
      get
      {
        return m_tbPlayerIndex;
      }

      set
      {
        m_tbPlayerIndex = value;
      }
    }

    public string Name
    {
      get
      {
        return m_name;
      }

      set
      {
        m_name = value;
      }
    }

    #endregion

    #region Serialisation

    /// <summary>
    /// Version 1 data has no vehicle style field, so the style is left unset; version 2 and later
    /// read one more integer. The field order must match Write.
    /// </summary>
    public static PlayerData Read(TurnBasedMatchData _matchData, ReadSerialiser _serialiser, int _loadVersion)
    {
      string playerID      = _serialiser.ReadString();
      string name          = _serialiser.ReadString();
      int    playerIndex   = _serialiser.ReadInt32();

      PlayerData playerData = new PlayerData(_matchData, playerID);

      playerData.Name          = name;
      playerData.TBPlayerIndex = playerIndex;

      if (_loadVersion > 1)
      {
        int vehicleStyleIndex = _serialiser.ReadInt32();
        playerData.m_vehicleStyleIndex = vehicleStyleIndex;
      }
      else
      {
        playerData.m_vehicleStyleIndex = -1;
      }

      return playerData;
    }

    /// <summary>
    /// Writes the resolved VehicleStyleIndex. A player without an explicit style is therefore saved
    /// with its current colour index and loads back with that value fixed.
    /// </summary>
    public void Write(WriteSerialiser _serialiser)
    {
      _serialiser.Write(PlayerID);
      _serialiser.Write(Name);
      _serialiser.Write(TBPlayerIndex);
      _serialiser.Write(VehicleStyleIndex);
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      builder.AppendFormat("PlayerID: {0}\n",      PlayerID);
      builder.AppendFormat("TBPlayerIndex: {0}\n", TBPlayerIndex);
      builder.AppendFormat("Name: {0}\n",          Name);

      return builder.ToString();
    }

    #endregion
  }

  /// <summary>
  /// One player's outcome in one race: finishing position, race time, best lap and an optional
  /// ghost recording held as raw bytes.
  /// </summary>
  public class PlayerResultsData : ITBPlayerResults
  {
    private readonly TurnBasedMatchData m_matchData;
    private readonly string             m_playerID;
    private          int                m_position;
    private          float              m_raceTime;
    private          float              m_bestLap;
    /// <summary>
    /// Null means no ghost. GhostDataSize reports zero for it, and Write and
    /// RaceEventData.RaceState both rely on that.
    /// </summary>
    private          byte[]             m_ghostData;

    public PlayerResultsData(TurnBasedMatchData _matchData, string _playerID)
    {
      m_matchData = _matchData;
      m_playerID  = _playerID;
    }

    /// <summary>
    /// Ghost bytes are copied into a new array, so trimming or replacing the ghost on one copy
    /// leaves the other intact.
    /// </summary>
    public PlayerResultsData Clone(TurnBasedMatchData _matchDataClone)
    {
      PlayerResultsData clone = new PlayerResultsData(_matchDataClone, PlayerID);

      clone.Position = Position;
      clone.RaceTime = RaceTime;
      clone.BestLap  = BestLap;
      if (GhostData != null)
      {
        clone.GhostData = new byte[GhostData.Length];
        GhostData.CopyTo(clone.GhostData, 0);
      }
      
      return clone;
    }

    #region ITBPlayerResults

    public string PlayerID
    {
      get
      {
        return m_playerID;
      }
    }

    /// <summary>
    /// The setter stores the array reference as given, so later changes the caller makes to that
    /// array show up here.
    /// </summary>
    public byte[] GhostData
    {
      get
      {
        return m_ghostData;
      }

      set
      {
        m_ghostData  = value;
      }
    }

    public int GhostDataSize
    {
      get
      {
        return (m_ghostData == null) ? 0 : m_ghostData.Length;
      }
    }

    /// <summary>
    /// Looked up by ID on each access; it is null if that player is no longer in the match.
    /// </summary>
    public ITBPlayer Player
    {
      get
      {
        return m_matchData.FindPlayerData(PlayerID);
      }
    }

    public int Position
    {
      get
      {
        return m_position;
      }

      set
      {
        m_position = value;
      }
    }

    public float RaceTime
    {
      get
      {
        return m_raceTime;
      }

      set
      {
        m_raceTime = value;
      }
    }

    public float BestLap
    {
      get
      {
        return m_bestLap;
      }

      set
      {
        m_bestLap = value;
      }
    }

    #endregion

    #region Serialisation

    /// <summary>
    /// The size is checked against c_maxGhostDataSize before any bytes are read, so an oversized
    /// value throws instead of allocating; FromByteArray catches the throw and returns null. The
    /// ghost bytes are read whenever the size is positive so the stream stays aligned with the next
    /// record, but they are attached only when the load version is 2.
    /// </summary>
    public static PlayerResultsData Read(TurnBasedMatchData _matchData, ReadSerialiser _serialiser, int _loadVersion)
    {
      string playerID = _serialiser.ReadString();
      int    position = _serialiser.ReadInt32();
      float  raceTime = _serialiser.ReadSingle();
      float  bestLap  = _serialiser.ReadSingle();

      int ghostDataSize = _serialiser.ReadInt32();
      if (ghostDataSize > c_maxGhostDataSize)
      {
        throw new Exception("Ghost data size out of range");
      }
      byte[] ghostData = null;
      if (ghostDataSize > 0)
      {
        ghostData = _serialiser.ReadBytes(ghostDataSize);
      }

      PlayerResultsData resultsData = new PlayerResultsData(_matchData, playerID);

      resultsData.Position = position;
      resultsData.RaceTime = raceTime;
      resultsData.BestLap  = bestLap;

      if (_loadVersion == 2)
      {
        resultsData.GhostData = ghostData;
      }

      return resultsData;
    }

    /// <summary>
    /// The size is always written; the bytes follow only when it is positive, which is the layout
    /// Read expects.
    /// </summary>
    public void Write(WriteSerialiser _serialiser)
    {
      _serialiser.Write(PlayerID);
      _serialiser.Write(Position);
      _serialiser.Write(RaceTime);
      _serialiser.Write(BestLap);
      _serialiser.Write(GhostDataSize);
      if (GhostDataSize > 0)
      {
        _serialiser.Write(GhostData);
      }
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      builder.AppendFormat("PlayerID: {0}\n",  PlayerID);
      builder.AppendFormat("Position: {0}\n",  Position);
      builder.AppendFormat("RaceTime: {0}\n",  RaceTime);
      builder.AppendFormat("BestLap: {0}\n",   BestLap);
      builder.AppendFormat("GhostDataSize: {0}\n", GhostDataSize);

      return builder.ToString();
    }

    #endregion
  }

  /// <summary>
  /// The start of every saved match: a four-character tag, the format version and a sentinel. The
  /// same Serialise call handles both directions, reading into or writing from m_version through
  /// the ref parameter.
  /// </summary>
  private struct Header
  {
    private static readonly byte[] s_fourCC = CoreUtils.MakeFourCC("TBMD");

    private int m_version;

    public Header(int _version)
    {
      m_version = _version;
    }
    
    /// <summary>
    /// Returns false as soon as the tag does not match, so no version is read from data that is not
    /// a match record.
    /// </summary>
    public bool Serialise(ISerialiser _serialiser)
    {
      if (!_serialiser.FourCC(s_fourCC))
      {
        return false;
      }
      _serialiser.Serialise(ref m_version);
      return _serialiser.Sentinal();
    }

    public int Version
    {
      get
      {
        return m_version;
      }
    }
  }

  public enum TBRaceState
  {
    InActive,
    Waiting,
    Completed
  }

  /// <summary>
  /// Caps one result's ghost bytes on load, and the total across all results on save.
  /// </summary>
  private const int c_maxGhostDataSize = 61440;
  /// <summary>
  /// Written into every header. Loading rejects newer versions, and PlayerData and
  /// PlayerResultsData branch on the loaded version.
  /// </summary>
  private const int c_version          = 2;

  private readonly TurnBasedMatchManager m_manager;
  private readonly string    m_matchID;
  /// <summary>
  /// A counter that IncrementSequence raises by one; it is saved, loaded and cloned with the rest
  /// of the match.
  /// </summary>
  private          int       m_sequence;

  private List<RaceEventData> m_raceEvents;
  private List<PlayerData>    m_perPlayerData;

  public TurnBasedMatchData(TurnBasedMatchManager _manager,
                            string _matchID)
  {
    m_manager    = _manager;
    m_matchID    = _matchID;
    m_raceEvents = new List<RaceEventData>();
    m_perPlayerData = new List<PlayerData>();
  }

  /// <summary>
  /// The clone shares the manager and the match ID but gets its own race, result and player
  /// objects, each bound to the clone.
  /// </summary>
  public TurnBasedMatchData Clone()
  {
    TurnBasedMatchData clone = new TurnBasedMatchData(m_manager, m_matchID);

    clone.m_sequence = m_sequence;

    for (int i=0; i<m_raceEvents.Count; ++i)
    {
      RaceEventData raceEventClone = m_raceEvents[i].Clone(clone);
      clone.m_raceEvents.Add(raceEventClone);
    }

    for (int i=0; i<m_perPlayerData.Count; ++i)
    {
      PlayerData playerDataClone = m_perPlayerData[i].Clone(clone);
      clone.m_perPlayerData.Add(playerDataClone);
    }

    return clone;
  }

  #region Serialisation

  /// <summary>
  /// Returns null on any failure instead of throwing. Failures are an invalid serialiser, a bad
  /// header, a version newer than c_version, a failed end check, or any exception while reading,
  /// which is logged. Versions below c_version are accepted and passed down so older layouts still
  /// load.
  /// </summary>
  public static TurnBasedMatchData FromByteArray(TurnBasedMatchManager _manager, byte[] _bytes)
  {
    using (MemoryStream stream = new MemoryStream(_bytes, false))
    {
      using (ReadSerialiser serialiser = new ReadSerialiser(stream))
      {
        if (!serialiser.IsValid())
        {
          Debug.Log("TurnBasedMatchData: Unable to load");
          return null;
        }
        try
        {
          Header header;
          header = new Header();
          if (!header.Serialise(serialiser))
          {
            Debug.LogError("TurnBasedMatchData: Bad header");
            return null;
          }
          if (header.Version > c_version)
          {
            Debug.LogError("TurnBasedMatchData: Invalid version");
            return null;
          }

          string matchID = serialiser.ReadString();

          TurnBasedMatchData matchData = new TurnBasedMatchData(_manager, matchID);

          // Sequence, then races, then players: the same order ToByteArray writes them.
          matchData.m_sequence = serialiser.ReadInt32();

          int raceCount = serialiser.ReadInt32();
          for (int raceIdx=0; raceIdx<raceCount; ++raceIdx)
          {
            RaceEventData raceData = RaceEventData.Read(matchData, serialiser, header.Version);
            matchData.m_raceEvents.Add(raceData);
          }

          int perPlayerCount = serialiser.ReadInt32();
          for (int playerIdx=0; playerIdx<perPlayerCount; ++playerIdx)
          {
            PlayerData playerData = PlayerData.Read(matchData, serialiser, header.Version);
            matchData.m_perPlayerData.Add(playerData);
          }

          // Confirms the reader stopped where the writer ended, so truncated or trailing data
          // counts as a failed load.
          if (!serialiser.EndOfSerialise())
          {
            Debug.LogError("TurnBasedMatchData: Failed to end load");
            return null;
          }

          return matchData;
        }
        catch(Exception e)
        {
          Debug.LogError(e);
        }
        // failed to load
        return null;
      }
    }
  }

  /// <summary>
  /// Trims ghost data on this instance before writing, so saving can clear ghosts from the live
  /// object; to keep them, save a Clone instead. Returns null on any failure.
  /// </summary>
  public byte[] ToByteArray()
  {
    TrimGhostData();

    using (MemoryStream stream = new MemoryStream())
    {
      using (WriteSerialiser serialiser = new WriteSerialiser(stream))
      {
        if (!serialiser.IsValid())
        {
          Debug.Log("TurnBasedMatchData: Unable to save");
          return null;
        }
        try
        {
          Header header = new Header(c_version);
          if (!header.Serialise(serialiser))
          {
            Debug.LogError("TurnBasedMatchData: Bad header");
            return null;
          }

          serialiser.Write(MatchID);

          serialiser.Write(m_sequence);

          int raceCount = m_raceEvents.Count;
          serialiser.Write(raceCount);
          for (int i=0; i<raceCount; ++i)
          {
            m_raceEvents[i].Write(serialiser);
          }
          
          int perPlayerCount = m_perPlayerData.Count;
          serialiser.Write(perPlayerCount);
          for (int i = 0; i < perPlayerCount; ++i)
          {
            m_perPlayerData[i].Write(serialiser);
          }

          if (!serialiser.EndOfSerialise())
          {
            Debug.LogError("TurnBasedMatchData: Failed to end save");
            return null;
          }
          stream.Flush();

          return stream.ToArray();
        }
        catch (Exception e)
        {
          Debug.LogError(e);
        }
        // failed to save
        return null;
      }
    }
  }

  /// <summary>
  /// Clears ghosts one whole race at a time, from the front of the list, until the excess is
  /// covered, so it can remove more than needed. Example: 70000 total bytes against the 61440 cap
  /// leaves 8560 to remove. Clearing race 0's 5000 bytes leaves 3560; clearing race 1's 6000 bytes
  /// takes it to -2440, and the loop stops.
  /// </summary>
  private void TrimGhostData()
  {
    // if ghost data is too big remove some data
    int ghostDataSize = TotalGhostDataSize;
    if (ghostDataSize > c_maxGhostDataSize)
    {
      int sizeToRemove = ghostDataSize - c_maxGhostDataSize;

      // remove ghost data starting with the first race
      for (int raceIdx=0; raceIdx<m_raceEvents.Count; ++raceIdx)
      {
        RaceEventData raceData = m_raceEvents[raceIdx];
        for (int resultIdx=0; resultIdx<raceData.NumResultDatas; ++resultIdx)
        {
          PlayerResultsData resultsData = raceData.GetResultData(resultIdx);
          sizeToRemove -= resultsData.GhostDataSize;
          resultsData.GhostData = null;
        }

        // Checked only after a whole race is cleared, so every result in that race loses its
        // ghost.
        if(sizeToRemove <= 0)
        {
          break;
        }
      }
    }
  }

  #endregion

  #region ITBTournament

  /// <summary>
  /// Sums GhostDataSize over every result of every race, whatever the race state.
  /// </summary>
  public int TotalGhostDataSize
  {
    get
    {
      int ghostDataSize = 0;
      for (int raceIdx=0; raceIdx<m_raceEvents.Count; ++raceIdx)
      {
        RaceEventData raceData = m_raceEvents[raceIdx];
        for (int resultIdx=0; resultIdx<raceData.NumResultDatas; ++resultIdx)
        {
          PlayerResultsData resultsData = raceData.GetResultData(resultIdx);
          ghostDataSize += resultsData.GhostDataSize;
        }
      }
      return ghostDataSize;
    }
  }

  public TurnBasedMatchManager Manager
  {
    get
    {
      return m_manager;
    }
  }

  public string MatchID
  {
    get
    {
      return m_matchID;
    }
  }

  public int Sequence
  {
    get
    {
      return m_sequence;
    }
  }

  public void IncrementSequence()
  {
    ++m_sequence;
  }

  /// <summary>
  /// Only Waiting races become InActive; once none are Waiting, MatchState reports Ended. Completed
  /// races keep their results.
  /// </summary>
  public void SetMatchEnded()
  {
    for (int i=0; i<m_raceEvents.Count; ++i)
    {
      RaceEventData raceData = m_raceEvents[i];
      if (raceData.TBRaceState == TBRaceState.Waiting)
      {
        raceData.TBRaceState = TBRaceState.InActive;
      }
    }
  }

  public bool HasDataForRaceEvent(string _raceEventName)
  {
    for (int i=0; i<m_raceEvents.Count; ++i)
    {
      RaceEventData raceData = m_raceEvents[i];
      if (raceData.RaceEventName == _raceEventName)
      {
        return true;
      }
    }
    return false;
  }

  public RaceEventData FindRaceEventData(string _raceEventName)
  {
    for (int i=0; i<m_raceEvents.Count; ++i)
    {
      RaceEventData raceData = m_raceEvents[i];
      if (raceData.RaceEventName == _raceEventName)
      {
        return raceData;
      }
    }
    return null;
  }

  /// <summary>
  /// Race names are unique within a match, and a duplicate throws. New races are appended, and list
  /// order drives CurrentRace and PlayerIndex.
  /// </summary>
  public RaceEventData AddRaceEventData(string _raceEventName)
  {
    if (HasDataForRaceEvent(_raceEventName))
    {
      throw new Exception("Race event data already exists");
    }
    RaceEventData raceData = new RaceEventData(this, _raceEventName);
    m_raceEvents.Add(raceData);
    return raceData;
  }

  /// <summary>
  /// Removes only the first race with that name, and later races shift down one index.
  /// </summary>
  public bool RemoveRaceEventData(string _raceEventName)
  {
    for (int i=0; i<m_raceEvents.Count; ++i)
    {
      RaceEventData raceData = m_raceEvents[i];
      if (raceData.RaceEventName == _raceEventName)
      {
        m_raceEvents.RemoveAt(i);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// The first race in list order that is not Completed, which can be InActive as well as Waiting.
  /// It is null when every race is completed or there are no races.
  /// </summary>
  public RaceEventData CurrentRace
  {
    get
    {
      for (int i=0; i<m_raceEvents.Count; ++i)
      {
        RaceEventData raceData = m_raceEvents[i];
        if (raceData.TBRaceState != TBRaceState.Completed)
        {
          return raceData;
        }
      }
      return null;
    }
  }

  public int NumRaces
  {
    get
    {
      return m_raceEvents.Count;
    }
  }

  public ITBRace GetRace(int _index)
  {
    return m_raceEvents[_index];
  }

  /// <summary>
  /// InProgress only while at least one race is Waiting. A match with no races, or one whose races
  /// are all InActive or Completed, reports Ended.
  /// </summary>
  public TurnBasedMatchState MatchState
  {
    get
    {
      bool bFoundRaceWaiting = false;
      for (int i=0; i<m_raceEvents.Count; ++i)
      {
        if (m_raceEvents[i].TBRaceState == TBRaceState.Waiting)
        {
          bFoundRaceWaiting = true;
          break;
        }
      }
      if (!bFoundRaceWaiting)
      {
        return TurnBasedMatchState.Ended;
      }
      return TurnBasedMatchState.InProgress;
    }
  }

  public int NumRaceDatas
  {
    get
    {
      return m_raceEvents.Count;
    }
  }

  public RaceEventData GetRaceData(int _index)
  {
    return m_raceEvents[_index];
  }

  public bool HasDataForPlayer(string _playerID)
  {
    for (int i=0; i<m_perPlayerData.Count; ++i)
    {
      PlayerData playerData = m_perPlayerData[i];
      if (playerData.PlayerID == _playerID)
      {
        return true;
      }
    }
    return false;
  }

  public PlayerData FindPlayerData(string _playerID)
  {
    for (int i=0; i<m_perPlayerData.Count; ++i)
    {
      PlayerData playerData = m_perPlayerData[i];
      if (playerData.PlayerID == _playerID)
      {
        return playerData;
      }
    }
    return null;
  }

  /// <summary>
  /// Player IDs are unique, and a duplicate throws. TBPlayerIndex starts at zero until the caller
  /// sets it.
  /// </summary>
  public PlayerData AddPlayerData(string _playerID)
  {
    if (HasDataForPlayer(_playerID))
    {
      throw new Exception("Player data already exists");
    }
    PlayerData playerData = new PlayerData(this, _playerID);
    m_perPlayerData.Add(playerData);
    return playerData;
  }

  public bool RemovePlayerData(string _playerID)
  {
    for (int i=0; i<m_perPlayerData.Count; ++i)
    {
      PlayerData playerData = m_perPlayerData[i];
      if (playerData.PlayerID == _playerID)
      {
        m_perPlayerData.RemoveAt(i);
        return true;
      }
    }
    return false;
  }

  public int NumPlayers
  {
    get
    {
      return m_perPlayerData.Count;
    }
  }

  public PlayerData GetPlayer(int _playerIndex)
  {
    return m_perPlayerData[_playerIndex];
  }

  /// <summary>
  /// Searches the players in order for the manager's current player ID; null when that ID is not in
  /// this match.
  /// </summary>
  public PlayerData LocalPlayer
  {
    get
    {
      string name = Manager.CurrentPlayerID;
      for (int i=0; i<m_perPlayerData.Count; ++i)
      {
        PlayerData playerData = m_perPlayerData[i];
        if (playerData.PlayerID == name)
        {
          return playerData;
        }
      }
      return null;
    }
  }

  /// <summary>
  /// Uses the same lookup on the manager's current player ID as LocalPlayer.
  /// </summary>
  public PlayerData CurrentPlayer
  {
    get
    {
      string name = Manager.CurrentPlayerID;
      for (int i=0; i<m_perPlayerData.Count; ++i)
      {
        PlayerData playerData = m_perPlayerData[i];
        if (playerData.PlayerID == name)
        {
          return playerData;
        }
      }
      return null;
    }
  }

  public bool IsLocalPlayerInMatch
  {
    get
    {
      return Manager.CurrentLocalPlayerInMatch;
    }
  }

  /// <summary>
  /// Gives the player's display order relative to the local player, based on the last race of the
  /// leading run of completed races. Returns -1 when the player is unknown, when the local player
  /// is needed but absent, or when the player's turn slot lies outside the player count.
  /// </summary>
  public int PlayerIndex(string _playerID)
  {
    PlayerData playerData = FindPlayerData(_playerID);
    if (playerData == null)
    {
      return -1;
    }

    // Stops at the first race that is not Completed, so a completed race that comes after an
    // unfinished one is ignored.
    int raceEventIdx = -1;
    for (int i=0; i<m_raceEvents.Count; ++i)
    {
      if (m_raceEvents[i].TBRaceState == TBRaceState.Completed)
      {
        raceEventIdx = i;
      }
      else
      {
        break;
      }
    }

    // No completed race yet: players are ordered by their turn-slot offset from the local player,
    // passed to MathUtils.Repeat with the player count as length.
    if (raceEventIdx == -1)
    {
      PlayerData localPlayer = LocalPlayer;
      if (localPlayer == null)
      {
        return -1;
      }

      // sort them based on TurnIdx in LocalPlayer's coordinates
      int playerIndexDiff = playerData.TBPlayerIndex - localPlayer.TBPlayerIndex;
      return MathUtils.Repeat(playerIndexDiff, NumPlayers);
    }

    RaceEventData raceEvent = m_raceEvents[raceEventIdx];
    // The player finished the latest completed race, so the order is the offset between their
    // result position and the local player's. If the local player has no result there,
    // localResultIdx stays 0 and positions count from the first finisher.
    if (raceEvent.HasResultsForPlayer(_playerID))
    {
      PlayerData localPlayer = LocalPlayer;
      if (localPlayer == null)
      {
        return -1;
      }

      int numResultDatas = raceEvent.NumResultDatas;

      int localResultIdx  = 0;
      int playerResultIdx = 0;
      for (int i=0; i<numResultDatas; ++i)
      {
        PlayerResultsData resultsData = raceEvent.GetResultData(i);
        if (resultsData.PlayerID == _playerID)
        {
          playerResultIdx = i;
        }
        if (resultsData.PlayerID == localPlayer.PlayerID)
        {
          localResultIdx = i;
        }
      }

      int playerIndexDiff = playerResultIdx-localResultIdx;
      return MathUtils.Repeat(playerIndexDiff, numResultDatas);
    }
    // The player is missing from the latest completed race. Slots of players who finished it are
    // marked as taken, and this player ranks after all of that race's results.
    bool[] foundPlayers = new bool[NumPlayers];
    for (int j=0; j<NumPlayers; ++j)
    {
      PlayerData playerDesc = m_perPlayerData[j];
      int slot = playerDesc.TBPlayerIndex;
      if (slot >= 0 && slot < foundPlayers.Length)
      {
        foundPlayers[slot] = raceEvent.HasResultsForPlayer(playerDesc.PlayerID);
      }
    }

    // Numbering continues after the latest race's finishers. Example: 4 players, with race 1
    // completed by A and B and race 0 by C. For C the earlier-race loop returns 2, and D, with no
    // results, is reached by the final loop and gets 3.
    int playerIdx = raceEvent.NumResultDatas;
    // we exhausted all results in current race, so calculate the possible position of the
    // player in the results table
    for (int i = raceEventIdx-1; i>=0; --i)
    {
      RaceEventData raceEvent2 = m_raceEvents[i];
      // Within one race, players are taken in player-list order, not in that race's finishing
      // order.
      for (int j=0; j<NumPlayers; ++j)
      {
        PlayerData playerDesc = m_perPlayerData[j];
        if (playerDesc.TBPlayerIndex < 0 || playerDesc.TBPlayerIndex >= foundPlayers.Length)
        {
          continue;
        }
        if (!foundPlayers[playerDesc.TBPlayerIndex] && raceEvent2.HasResultsForPlayer(playerDesc.PlayerID))
        {
          if (playerDesc == playerData)
          {
            return playerIdx;
          }
          foundPlayers[playerDesc.TBPlayerIndex] = true;
          ++playerIdx;
        }
      }
    }
    // Players with no results in any completed race take the remaining indices in player-list
    // order.
    for (int j=0; j<NumPlayers; ++j)
    {
      PlayerData playerDesc = m_perPlayerData[j];
      if (playerDesc.TBPlayerIndex < 0 || playerDesc.TBPlayerIndex >= foundPlayers.Length)
      {
        continue;
      }
      if (!foundPlayers[playerDesc.TBPlayerIndex])
      {
        if (playerDesc == playerData)
        {
          return playerIdx;
        }
        foundPlayers[playerDesc.TBPlayerIndex] = true;
        ++playerIdx;
      }
    }
    return -1;
  }

  #endregion

  /// <summary>
  /// Debug text listing the players first and then the races, the reverse of the serialised order.
  /// </summary>
  public override string ToString()
  {
    StringBuilder builder = new StringBuilder();

    builder.AppendFormat("MatchID: {0}\n", m_matchID);
    builder.AppendFormat("Sequence: {0}\n", m_sequence);
    builder.AppendFormat("Number of players {0}:\n", m_perPlayerData.Count);
    for (int i=0; i<m_perPlayerData.Count; ++i)
    {
      builder.AppendLine(m_perPlayerData[i].ToString());
    }
    builder.AppendFormat("Number of races {0}:\n", m_raceEvents.Count);
    for (int i=0; i<m_raceEvents.Count; ++i)
    {
      builder.AppendLine(m_raceEvents[i].ToString());
    }

    return builder.ToString();
  }
}
