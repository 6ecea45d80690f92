/*
 * Describes one race as a Unity asset: track layout, lap and racer counts, AI settings, medal
 * times, objective, bonus objectives and hint keys, all set in the editor and saved with the
 * asset. A second block of fields is marked NonSerialized and is filled at runtime before a race,
 * including the player list and the run-flag bitfield behind the boolean flag properties. The
 * objective type picks the in-race GUI scene, the scoring type, whether medals and results are
 * given, and how objective and description text are formatted. Text is built by composing
 * localisation keys for Language.Get, and ghost recordings are loaded from Resources by the
 * asset's own name.
 */
using UnityEngine;
using System;

public class RaceEvent : ScriptableObject                                           // Note: must be inside a folder called "Resources" to be able to load the event.
{
    /// <summary>
    /// Besides choosing behaviour in the switch properties below, member names are turned into
    /// localisation keys by GetRaceTypeText through ToString, so renaming a member changes which
    /// key is looked up.
    /// </summary>
    public enum ObjectiveType
    {
        RacePosition,
        Pickups,
        Tutorial,
        Overtake,
        TimeTrial,
        Survival,
        LastStanding,
        HeadsUp
    }
    
    public enum PointsType
    {
        Position,
        BestLap,
        TotalTime,
        InvTotalTime,
        None
    }

    public enum GhostType
    {
        Gold
    }
    
    // properties.
    public string DisplayName       { get { return(m_layout.DisplayName); } }
    
    /// <summary>
    /// A null array and an empty array both count as having no bonus objectives.
    /// </summary>
    public bool HasBonusObjectives  { get { return(m_bonusObjectives != null && m_bonusObjectives.Length > 0); } }
    
    public VehicleFactory.Type VehicleType  { get { return(m_vehicleType); } }
    
    /// <summary>
    /// Returns an empty string when the player list has not been filled yet or when _index is at or
    /// past its end.
    /// </summary>
    public string GetPlayerName(int _index) { return(m_playerData != null && _index < m_playerData.Length ? m_playerData[_index].m_name : string.Empty); }
    
    /// <summary>
    /// Each flag property tests one bit of m_runFlags. Because that field is not saved with the
    /// asset, every flag reads false on a freshly loaded event until runtime code assigns it.
    /// </summary>
    public bool RecordPlayerGhost   { get { return((m_runFlags & RunFlags.RecordPlayerGhost) != 0); } }
    public bool SameStartPosition   { get { return((m_runFlags & RunFlags.SameStartPosition) != 0); } }
    public bool NoGrade             { get { return((m_runFlags & RunFlags.NoGrade) != 0); } }
    public bool NoHelp              { get { return((m_runFlags & RunFlags.NoHelp) != 0); } }
    public bool NoMidRaceRestart    { get { return((m_runFlags & RunFlags.NoMidRaceRestart) != 0); } }
    public bool DontTrackTournamentPoints { get { return((m_runFlags & RunFlags.DontTrackTournamentPoints) != 0); } }
    public bool ReturnToMainMenuOnSuspend { get { return((m_runFlags & RunFlags.ReturnToMainMenuOnSuspend) != 0); } }
    public bool NoRaceReplay        { get { return((m_runFlags & RunFlags.NoRaceReplay) != 0); } }
    public bool DontAddRacePoints   { get { return((m_runFlags & RunFlags.DontAddRacePoints) != 0); } }
    public bool NoUpgrades          { get { return((m_runFlags & RunFlags.NoUpgrades) != 0); } }
    public bool NoWatchReplay       { get { return ((m_runFlags & RunFlags.NoWatchReplay) != 0); } }

    /// <summary>
    /// RacePosition and HeadsUp use the default full GUI, Tutorial has its own scene, and the other
    /// five objectives share the simple GUI.
    /// </summary>
    public string GUIScene          { get { switch(m_objective)
                                            {   default:
                                                    return("InRaceGUI");
                                                case(ObjectiveType.Tutorial):
                                                    return("InRaceGUI_Tutorial3");
                                                case(ObjectiveType.Pickups):
                                                case(ObjectiveType.Overtake):
                                                case(ObjectiveType.TimeTrial):
                                                case(ObjectiveType.Survival):
                                                case(ObjectiveType.LastStanding):
                                                    return("InRaceGUI_Simple");
                                            }}}
    
    /// <summary>
    /// RacePosition, LastStanding and HeadsUp take the default Position scoring.
    /// </summary>
    public PointsType AwardPointsType   { get { switch(m_objective)
                                                {   default:
                                                        return(PointsType.Position);
                                                    case(ObjectiveType.Survival):
                                                    case(ObjectiveType.Pickups):
                                                        return(PointsType.InvTotalTime);
                                                    case(ObjectiveType.Overtake):
                                                    case(ObjectiveType.TimeTrial):
                                                        return(PointsType.TotalTime);
                                                    case(ObjectiveType.Tutorial):
                                                        return(PointsType.None);
                                                }}}
    
    /// <summary>
    /// Tutorial is the only objective without medals. Because default shares the true branch, any
    /// enum member added later also awards medals.
    /// </summary>
    public bool AwardMedals      { get { switch (m_objective)
                                        {   case(ObjectiveType.Tutorial):
                                                return(false);
                                            default:
                                            case(ObjectiveType.RacePosition):
                                            case(ObjectiveType.Pickups):
                                            case(ObjectiveType.Overtake):
                                            case(ObjectiveType.TimeTrial):
                                            case(ObjectiveType.Survival):
                                            case(ObjectiveType.LastStanding):
                                            case(ObjectiveType.HeadsUp):
                                                return(true);
                                        }}}
    
    /// <summary>
    /// Uses the same mapping as AwardMedals: false only for Tutorial.
    /// </summary>
    public bool AwardResults    { get { switch (m_objective)
                                        {   case(ObjectiveType.Tutorial):
                                                return(false);
                                            default:
                                            case(ObjectiveType.RacePosition):
                                            case(ObjectiveType.Pickups):
                                            case(ObjectiveType.Overtake):
                                            case(ObjectiveType.TimeTrial):
                                            case(ObjectiveType.Survival):
                                            case(ObjectiveType.LastStanding):
                                            case(ObjectiveType.HeadsUp):
                                                return(true);
                                        }}}

    /// <summary>
    /// Survival, Pickups and LastStanding return true. This list is separate from AwardPointsType,
    /// which maps LastStanding to Position, so each must be edited on its own.
    /// </summary>
    public bool InvTotalTime    { get { switch (m_objective)
                                        {   default:
                                                return(false);
                                            case(ObjectiveType.Survival):
                                            case(ObjectiveType.Pickups):
                                            case(ObjectiveType.LastStanding):
                                                return(true);
                                        }}}

    // member methods.
    public string GetObjectiveText(int _index)               { return(GetObjectiveText(_index, false)); }
    
	/// <summary>
	/// When _prefixMedal is set, indices 0, 1 and 2 get the gold, silver and bronze prefix. Any
	/// other index gets no prefix.
	/// </summary>
	public string GetObjectiveText(int _index, bool _prefixMedal)
    {
        string prefix = string.Empty;
        
        if(_prefixMedal)
        {
            switch(_index)
            {
                case(0):
                    prefix = Language.Get("ID_MedalPrefixGold");
                    break;
                case(1):
                    prefix = Language.Get("ID_MedalPrefixSilver");
                    break;
                case(2):
                    prefix = Language.Get("ID_MedalPrefixBronze");
                    break;
            }
        }
        
		// RacePosition, LastStanding and HeadsUp take the default branch, which builds the key
		// "ID_Position" plus _index + 1, so index 0 looks up "ID_Position1". The timed objectives
		// instead read m_times[_index], so that array needs an entry for every index requested.
		switch(m_objective)
		{
            default:
                return(prefix + Language.Get("ID_Position" + (_index + 1)));
			
            case(ObjectiveType.Pickups):
            case(ObjectiveType.Tutorial):
            case(ObjectiveType.Overtake):
            case(ObjectiveType.TimeTrial):
            case(ObjectiveType.Survival):
                TimeSpan lapTime = TimeSpan.FromSeconds(m_times[_index]);
                // The minutes are unpadded, the seconds are two digits, and the milliseconds
                // divided by 10 give hundredths. For example, 83.456 seconds gives Minutes 1,
                // Seconds 23 and Milliseconds 456, which becomes 45, so the text is "1:23.45".
                return(string.Format("{0}{1:D0}:{2:D2}.{3:D2}", prefix, lapTime.Minutes, lapTime.Seconds, lapTime.Milliseconds / 10));
		}
	}
    
    public string GetRaceTypeText()
    {
        // The key is built from the objective name, e.g. "ID_DescriptionOvertake".
        string label = Language.Get("ID_Description" + m_objective.ToString());
        
        switch(m_objective)
        {
            default:
                return(label);
            
            case(ObjectiveType.RacePosition):
            case(ObjectiveType.HeadsUp):
            case(ObjectiveType.TimeTrial):
                // For these objectives the localised label is a format string whose {0} is filled
                // with the lap count. For Overtake, {0} is filled with the required overtakes
                // instead.
                return(string.Format(label, m_numLaps));
                
            case(ObjectiveType.Overtake):
                return(string.Format(label, m_overtakesRequired));
        }
    }
    
    public string GetUnlockText()
    {
        return("TODO");
    }
    
    public string GetHintText()
    {
        string hint = string.Empty;
        
        // The track hint key is the layout ID (its first scene name) plus "Hint". Two newlines
        // separate it from the event hint that follows.
        if(m_hasTrackHint)
            hint += Language.Get(m_layout.ID + "Hint") + "\n\n";
            
        // Length is read directly, so m_hintStringID must not be null. If both parts are absent,
        // the result is an empty string.
        if(m_hintStringID.Length > 0)
        {
            string id = m_hintStringID;
            // With a gamepad active, the key gets the gamepad suffix and the localised text is
            // formatted with "A" as its {0} button name.
            if(m_hasGamepadHint && UIGamepadManager.IsGamepadActive)
            {
                id += AppSettings.LocSuffixGamepad;
                string buttonName = "A";
                hint += string.Format(Language.Get(id), buttonName);
            }
            else
            {
                hint += Language.Get(id);
            }
        }
        
        return(hint);
    }

    public byte[] GetGhostData(GhostType _type)
    {
        string ghostTypeName = Enum.GetName(typeof(GhostType), _type);
        // Uses the asset's own name, so an event asset named Race01 loads "Ghosts/Race01_Gold"
        // from a Resources folder. Renaming the asset breaks this lookup.
        string filePath = string.Format("Ghosts/{0}_{1}", name, ghostTypeName);
        TextAsset asset = Resources.Load(filePath) as TextAsset;        
        // Returns null when no asset exists at that path or the asset is not a TextAsset.
        return((asset != null) ? asset.bytes : null);
    }

    /// <summary>
    /// One entry per racer. It is kept in m_playerData, whose m_name is what GetPlayerName returns.
    /// </summary>
    public struct PlayerData
    {
        public string   m_name;
        public int      m_playerIndex;
        public int      m_gridIndex;
        public bool     m_localPlayer;
        public byte[]   m_ghostData;
    };
    
    /// <summary>
    /// Each member is a distinct single bit, so several can be combined in m_runFlags and tested
    /// independently by the flag properties.
    /// </summary>
    [Flags]
    public enum RunFlags
    {
        RecordPlayerGhost           = 1<<0,
        SameStartPosition           = 1<<1,
        NoGrade                     = 1<<2,
        NoHelp                      = 1<<3,
        NoMidRaceRestart            = 1<<4,
        DontTrackTournamentPoints   = 1<<5,
        ReturnToMainMenuOnSuspend   = 1<<6,
        NoRaceReplay                = 1<<7,
        DontAddRacePoints           = 1<<8,
        NoUpgrades                  = 1<<9,
        NoWatchReplay               = 1<<10
    };
    
	// attribs.
    public RaceLayout       m_layout;
    [HideInInspector]
    public string[]         m_extraScenes;
    public GameObject[]     m_raceControlPrefabs;
    public int              m_numLaps;
    public int              m_numRacers;
    public AIDifficulty     m_aiDifficulty;
    public RaceAISchedule   m_aiSchedule;
    public bool             m_allAIsTheSame;
    public bool             m_noAIMistakes;
    /// <summary>
    /// The entry order matches the medal prefixes in GetObjectiveText: index 0 gold, 1 silver, 2
    /// bronze.
    /// </summary>
    public float[]          m_times;                                    // Medal times.
    public float            m_maxDuration;                              // For objective types that have one.
    public int              m_overtakesRequired;                        // Required for ObjectiveType.Overtake.
    public ObjectiveType    m_objective;
    public BonusObjective[] m_bonusObjectives;
    public VehicleFactory.Type m_vehicleType;
    public bool             m_hasTrackHint;
    public bool             m_disableQuickStart;
    public bool             m_forceReverseTrack;
    public bool             m_enableEasyRewards;

    [HideInInspector]
    public string           m_hintStringID;
    public bool             m_hasGamepadHint;
    public LeaderboardInfo  m_leaderboard;
    /// <summary>
    /// Defaults to Standard for event assets that never set a variant.
    /// </summary>
    public RaceLayout.Variant m_variant = RaceLayout.Variant.Standard;
    
    // below data calculated by event manager.
    [NonSerialized] public int           m_humanMask;           // (1<<num) + (1<<num) ...
    [NonSerialized] public int           m_aiMask;
    [NonSerialized] public int[]         m_controllers;
    [NonSerialized] public PlayerData[]  m_playerData;
    [NonSerialized] public RunFlags      m_runFlags;
    /// <summary>
    /// Starts at -1 and is not saved, so the -1 is reapplied each time the asset is freshly loaded.
    /// </summary>
    [NonSerialized] public int           m_replaysRemaining = -1;
}
