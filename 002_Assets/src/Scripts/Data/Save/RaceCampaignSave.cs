/*
 * Keeps a race campaign's progress for each tour and race event, plus a campaign-wide nut count,
 * and writes it to and reads it from a node graph through the CloudSave base. Progress means best
 * position, best lap and total time, and lock state. SetCampaign builds one RaceTourSaveData per
 * campaign tour and one RaceEventSaveData per race before loading, because loading can only fill
 * entries that already exist. UpdateSaveData then sums points from each race's best position,
 * unlocks tours and races whose point thresholds are met, totals the points still available and
 * saves. An additive load merges another save by keeping the better of each stored value instead
 * of overwriting it.
 */
using System;
using System.IO;
using UnityEngine;

[AddComponentMenu("Gameplay/Race Campaign Save")]
public class RaceCampaignSave : CloudSave
{
    private const string c_saveDataTagName = "SaveData";
    private const string c_tourDataTagName = "TourData";
    private const string c_raceDataTagName = "RaceData";
    private const string c_namePropertyName = "Name";
    private const string c_totalNutsPropertyName = "TotalNuts";
    private const string c_disabledLocksPropertyName = "DisableLocks";

    private const string c_bestPositionPropertyName = "BestPosition";
    private const string c_bonusTasksPropertyName = "BonusTasks";
    private const string c_bestLapTimePropertyName = "BestLapTime";
    private const string c_bestTotalTimePropertyName = "BestTotalTime";
    private const int c_saveVersion = 1;

    public static int MaxPosition { get { return 100; } }
    /// <summary>
    /// Sentinel for a time that has never been recorded; new event records start both time fields
    /// here.
    /// </summary>
    public static float MaxTime { get { return 100000.0f; } }
    /// <summary>
    /// Times at or above 99999 count as unset in Played, TryUpdateBestTotalTime and
    /// GetPositionForInvTime.
    /// </summary>
    public static float MaxTimeThreshold { get { return MaxTime - 1.0f; } }

    /// <summary>
    /// Length of the lazily allocated bonus-objective arrays below, so valid indices are 0 to 5.
    /// </summary>
    public static int MaxBonusObjectives { get { return 6; } }

    /// <summary>
    /// Bits returned by the unlock updates; Race and Tour can both be set when one update opens a
    /// tour and its races.
    /// </summary>
    [System.Flags]
    public enum UnlockFlags
    {
        Race = 1,
        Tour = 2,
    }

    public interface IManager
    {
        void OnUpdateSaveData(RaceCampaignSave _save);
        int GetTotalPointsScored(RaceCampaignSave _save);
        int GetTotalPointsAvailable(RaceCampaignSave _save);
    }

    /// <summary>
    /// Result of one race run, fed to RaceEventSaveData.UpdateSave. The bonus array is created on
    /// the first Set, so Get returns false for every index until then, and an index outside 0–5
    /// throws. Because this is a struct, a copy made after the first Set shares the same array.
    /// </summary>
    public struct VehicleRaceSummary
    {
        public int FinishPosition { get; set; }
        public float BestLap { get; set; }
        public float TotalTime { get; set; }

        private bool[] m_bonusObjectives;

        public void SetBonusObjectiveCompleted(int _index, bool _completed)
        {
            if (m_bonusObjectives == null)
                m_bonusObjectives = new bool[RaceCampaignSave.MaxBonusObjectives];

            m_bonusObjectives[_index] = _completed;
        }
        public bool GetBonusObjectiveCompleted(int _index)
        {
            return m_bonusObjectives != null ? m_bonusObjectives[_index] : false;
        }
    }

    /// <summary>
    /// Answer from UpdateSave saying which stored bests a run beat; its bonus flags work like those
    /// of VehicleRaceSummary but UpdateSave never sets them.
    /// </summary>
    public class RaceStatsImproved
    {
        public bool ImprovedPosition { get; set; }
        public bool ImprovedBestLap { get; set; }
        public bool ImprovedTotalTime { get; set; }

        private bool[] m_bonusObjectives;

        public void SetBonusObjectiveImproved(int _index, bool _completed)
        {
            if (m_bonusObjectives == null)
                m_bonusObjectives = new bool[RaceCampaignSave.MaxBonusObjectives];

            m_bonusObjectives[_index] = _completed;
        }
        public bool GetBonusObjectiveImproved(int _index)
        {
            return m_bonusObjectives != null ? m_bonusObjectives[_index] : false;
        }
    }

    /// <summary>
    /// The numeric order matters: the tour Award takes the minimum value across races, and
    /// PointsAvailable subtracts Bronze from Platinum.
    /// </summary>
    public enum AwardType
    {
        None,
        Bronze,
        Silver,
        Gold,
        Platinum
    }

    /// <summary>
    /// Stored record for one race event. It starts locked and at the never-played sentinels
    /// (position 100, times 100000), and only better values replace them.
    /// </summary>
    public class RaceEventSaveData
    {
        private RaceCampaignSave m_owner;
        private RaceEvent m_race;
        private int m_bonusTasks;

        private bool m_locked = true;
        private RaceCampaign.EventUnlockType m_unlockType;

        private int m_bestPosition = RaceCampaignSave.MaxPosition;
        private float m_bestLapTime = RaceCampaignSave.MaxTime;
        private float m_bestTotalTime = RaceCampaignSave.MaxTime;

        /// <summary>
        /// Shallow copy: the clone shares the owner and RaceEvent references but has its own value
        /// fields.
        /// </summary>
        public RaceCampaignSave.RaceEventSaveData Clone()
        {
            return base.MemberwiseClone() as RaceCampaignSave.RaceEventSaveData;
        }

        /// <summary>
        /// Must run before anything that dereferences m_race, such as BestPosition, Award,
        /// NumBonusObjectives or TryUpdateBestTotalTime.
        /// </summary>
        public void InitSaveData(RaceCampaignSave _owner, RaceEvent _event)
        {
            m_owner = _owner;
            m_race = _event;
        }

        /// <summary>
        /// The same call writes or reads depending on the serialiser passed. Save hands it a writer
        /// and a non-additive Load hands it a reader; each field goes by ref, with no better-value
        /// checks.
        /// </summary>
        public void SerialiseProperties(IPropertySerialiser _serialiser)
        {
            _serialiser.TrySerialise(c_bestPositionPropertyName, ref m_bestPosition);
            _serialiser.TrySerialise(c_bestLapTimePropertyName, ref m_bestLapTime);
            _serialiser.TrySerialise(c_bestTotalTimePropertyName, ref m_bestTotalTime);
        }

        /// <summary>
        /// Merges another save: each property present is offered to the matching TryUpdate method
        /// and kept only if it beats the stored value; absent properties change nothing.
        /// </summary>
        public void LoadPropertiesAdditive(ReadPropertySerialiser _serialiser)
        {
            int position;
            if (_serialiser.TryRead(c_bestPositionPropertyName, out position))
            {
                TryUpdatePosition(position);
            }
            float bestLapTime;
            if (_serialiser.TryRead(c_bestLapTimePropertyName, out bestLapTime))
            {
                TryUpdateBestLapTime(bestLapTime);
            }
            float bestTotalTime;
            if (_serialiser.TryRead(c_bestTotalTimePropertyName, out bestTotalTime))
            {
                TryUpdateBestTotalTime(bestTotalTime);
            }
        }

        /// <summary>
        /// Lower is better, and zero or negative positions are rejected. Example: stored 100,
        /// offered 3 → stores 3; then offered 5 → unchanged, returns false.
        /// </summary>
        private bool TryUpdatePosition(int _position)
        {
            if (_position > 0 && _position < m_bestPosition)
            {
                m_bestPosition = _position;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lower lap time wins; non-positive times are rejected.
        /// </summary>
        private bool TryUpdateBestLapTime(float _bestLapTime)
        {
            if (_bestLapTime > 0.0f && _bestLapTime < m_bestLapTime)
            {
                m_bestLapTime = _bestLapTime;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts only times strictly between 0 and 99999. With the race's InvTotalTime set a
        /// larger time is better, otherwise a smaller one. The third condition lets the first real
        /// time replace the 100000 sentinel even in inverted mode, where the sentinel would
        /// otherwise beat everything. Example: stored 100000, offered 42 with InvTotalTime → 42 is
        /// stored.
        /// </summary>
        private bool TryUpdateBestTotalTime(float _bestTotalTime)
        {
            if (_bestTotalTime > 0.0f && _bestTotalTime < RaceCampaignSave.MaxTimeThreshold)
            {
                bool descTime = m_race.InvTotalTime;
                if ((_bestTotalTime < m_bestTotalTime && !(descTime)) ||
                    (_bestTotalTime > m_bestTotalTime && descTime) ||
                    m_bestTotalTime >= RaceCampaignSave.MaxTimeThreshold)
                {
                    m_bestTotalTime = _bestTotalTime;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Offers all three results independently, so a run can improve its lap without improving
        /// its position; the summary's bonus flags are not read.
        /// </summary>
        public RaceCampaignSave.RaceStatsImproved UpdateSave(RaceCampaignSave.VehicleRaceSummary _summary)
        {
            return new RaceCampaignSave.RaceStatsImproved() { ImprovedPosition = TryUpdatePosition(_summary.FinishPosition), ImprovedBestLap = TryUpdateBestLapTime(_summary.BestLap), ImprovedTotalTime = TryUpdateBestTotalTime(_summary.TotalTime) };
        }

        /// <summary>
        /// Reads as unlocked whenever the owner has locks disabled, without touching m_locked, so
        /// turning that off restores the stored state. Setting false also resets LockReason to
        /// None.
        /// </summary>
        public bool Locked
        {
            get { return (m_owner == null || m_owner.LocksDisabled == false) && m_locked; }

            set
            {
                m_locked = value;
                if (value == false)
                {
                    m_unlockType = RaceCampaign.EventUnlockType.None;
                }
            }
        }

        /// <summary>
        /// Why the event stays locked, for example FullVersion or LockLast, as written by
        /// RaceTourSaveData.UpdateUnlocks.
        /// </summary>
        public RaceCampaign.EventUnlockType LockReason
        {
            get
            {
                return m_unlockType;
            }
            set
            {
                m_unlockType = value;
            }
        }

        public float BestLapTime { get { return m_bestLapTime; } }
        public float BestTotalTime { get { return m_bestTotalTime; } }
        /// <summary>
        /// Not the raw stored position: GetPosition recomputes it from the stored position, total
        /// time and lap time according to the race's AwardPointsType.
        /// </summary>
        public int BestPosition { get { return GetPosition( m_bestPosition, m_bestTotalTime, m_bestLapTime ); } }

        public RaceEvent Race
        {
            get { return m_race; }
        }

        public int NumBonusObjectives
        {
            get { return m_race.m_bonusObjectives != null ? m_race.m_bonusObjectives.Length : 0; }
        }

        /// <summary>
        /// Tests bit _index of m_bonusTasks. The setter only ORs bits in, so passing false never
        /// clears one, and it masks the index to 0–31.
        /// </summary>
        public bool GetBonusTaskComplete(int _index)
        {
            return (m_bonusTasks & (1 << _index)) != 0;
        }
        public void SetBonusTaskComplete(int _index, bool _completed)
        {
            if (_completed) m_bonusTasks |= (1 << (_index & 31));
        }

        public bool AllBonusTasksComplete
        {
            get { return true; }
        }

        public int NumBonusObjectivesComplete
        {
            get { return 0; }
        }

        /// <summary>
        /// Positions 1, 2 and 3 give Gold, Silver and Bronze; anything else, including the unplayed
        /// 100, gives None.
        /// </summary>
        public AwardType Award
        {
            get
            {
                int bestPosition = BestPosition;

                switch (bestPosition)
                {
                    case 1:
                        return AwardType.Gold;
                    case 2:
                        return AwardType.Silver;
                    case 3:
                        return AwardType.Bronze;
                    default:
                        return AwardType.None;
                }
            }
        }

        /// <summary>
        /// Position-based races and unrecognised types use the position as given. Time-based types
        /// rank the time against the race's m_times table. None returns 100, which earns no award.
        /// </summary>
        public int GetPosition(int _position, float _raceTime, float _bestLapTime)
        {
            switch (m_race.AwardPointsType)
            {
                case RaceEvent.PointsType.Position:
                default:
                    return _position;

                case RaceEvent.PointsType.BestLap:
                    return GetPositionForTime(_bestLapTime);

                case RaceEvent.PointsType.TotalTime:
                    return GetPositionForTime(_raceTime);

                case RaceEvent.PointsType.InvTotalTime:
                    return GetPositionForInvTime(_raceTime);

                case RaceEvent.PointsType.None:
                    return RaceCampaignSave.MaxPosition;
            }
        }

        /// <summary>
        /// Same award mapping as Award, applied to the values passed in rather than to the stored
        /// bests.
        /// </summary>
        public AwardType GetAwardType(int _position, float _raceTime, float _bestLapTime)
        {
            switch (GetPosition(_position, _raceTime, _bestLapTime))
            {
                case 1:
                    return AwardType.Gold;
                case 2:
                    return AwardType.Silver;
                case 3:
                    return AwardType.Bronze;
                default:
                    return AwardType.None;

            }
        }

        /// <summary>
        /// Points that RaceCampaign.GetPointsForPosition gives for the recomputed BestPosition;
        /// RaceTourSaveData.UpdatePointsScored sums these per tour.
        /// </summary>
        public int PointsScored
        {
            get 
            {
                int pointsScored = RaceCampaign.GetPointsForPosition(BestPosition);
                return pointsScored;
            }
        }

        /// <summary>
        /// Position 1 counts 100, 2 counts 66, 3 counts 33 and anything else 0; the tour averages
        /// these.
        /// </summary>
        public float PercentageComplete
        {
            get
            {
                switch (BestPosition)
                {
                    case 1: return 100.0f;
                    case 2: return 66.0f;
                    case 3: return 33.0f;
                    default: return 0.0f;
                }
            }
        }

        /// <summary>
        /// True once any valid total time has been stored, since only the sentinel sits at or above
        /// 99999.
        /// </summary>
        public bool Played { get { return m_bestTotalTime < RaceCampaignSave.MaxTimeThreshold; } }

        /// <summary>
        /// Returns one more than the index of the first threshold the time does not exceed.
        /// Example: times {60, 70, 80} with 65 → 2; with 90 → 4, which is Length + 1.
        /// </summary>
        private int GetPositionForTime(float _time)
        {
            for (int i = 0; i < m_race.m_times.Length; ++i)
            {
                if (_time <= m_race.m_times[i])
                {
                    return i + 1;
                }
            }
            return m_race.m_times.Length + 1;
        }

        /// <summary>
        /// Inverted ranking where a higher time is better: the first threshold the time reaches.
        /// Example: times {80, 70, 60} with 75 → 2. An unset time at or above 99999 skips the loop
        /// and gets Length + 1.
        /// </summary>
        private int GetPositionForInvTime(float _time)
        {
            if (_time < RaceCampaignSave.MaxTimeThreshold)
            {
                for (int i = 0; i < m_race.m_times.Length; ++i)
                {
                    if (_time >= m_race.m_times[i])
                    {
                        return i + 1;
                    }
                }
            }
            return m_race.m_times.Length + 1;
        }
    }


    /// <summary>
    /// Holds the event records of one tour keyed by race name, plus the tour's own lock, its last
    /// points sum and a NewUnlock flag.
    /// </summary>
    public class RaceTourSaveData
    {
        /// <summary>
        /// Unlike the event Clone, this builds a new race map and clones each event record, so
        /// editing the copy's events leaves the original alone. NewUnlock and PointsScored start at
        /// their defaults in the copy.
        /// </summary>
        public RaceCampaignSave.RaceTourSaveData Clone()
        {
            RaceCampaignSave.RaceTourSaveData campaign = new RaceCampaignSave.RaceTourSaveData();
            campaign.m_raceTour = m_raceTour;
            campaign.m_locked = m_locked;
            campaign.m_owner = m_owner;
            campaign.m_raceSaves = new MapList<string, RaceCampaignSave.RaceEventSaveData>(m_raceSaves.Count);

            foreach (MapList<string, RaceCampaignSave.RaceEventSaveData>.Item raceSave in m_raceSaves)
            {
                campaign.m_raceSaves.Add(raceSave.Key, raceSave.Value.Clone());
            }

            return campaign;
        }

        private RaceTour m_raceTour;
        private MapList<string, RaceCampaignSave.RaceEventSaveData> m_raceSaves;

        private RaceCampaignSave m_owner;
        private bool m_locked = true;

        /// <summary>
        /// Looks up by the event's asset name and returns null for a race not in this tour.
        /// </summary>
        public RaceCampaignSave.RaceEventSaveData GetSaveData(RaceEvent _event)
        {
            RaceCampaignSave.RaceEventSaveData saveData = null;
            m_raceSaves.TryGetValue(_event.name, out saveData);
            return saveData;
        }

        /// <summary>
        /// Reuses existing records and adds any race not yet present, then rebinds every record to
        /// this owner and its race. Records for races no longer in the tour are not removed.
        /// </summary>
        public void InitSaveData(RaceCampaignSave _owner, RaceTour _tour)
        {
            m_raceTour = _tour;
            m_owner = _owner;

            if (m_raceSaves == null)
                m_raceSaves = new MapList<string, RaceCampaignSave.RaceEventSaveData>(_tour.m_races.Length);

            foreach (RaceEvent race in _tour.m_races)
            {
                RaceCampaignSave.RaceEventSaveData saveData = null;
                if (!m_raceSaves.TryGetValue(race.name, out saveData))
                {
                    saveData = new RaceCampaignSave.RaceEventSaveData();
                    m_raceSaves.Add(race.name, saveData);
                }
                saveData.InitSaveData(_owner, race);
            }
        }

        /// <summary>
        /// Writes one RaceData child node per event, each with a Name property followed by the
        /// event's own properties, inside the TourData node the caller has opened.
        /// </summary>
        public void Save(SerialiseNodeWriter _nodeWriter)
        {
            foreach (MapList<string, RaceCampaignSave.RaceEventSaveData>.Item item in m_raceSaves)
            {
                _nodeWriter.BeginNode(c_raceDataTagName);

                WritePropertySerialiser serialiser;
                _nodeWriter.BeginProperties(out serialiser);
                {
                    serialiser.TryWrite(c_namePropertyName, item.Key);
                    item.Value.SerialiseProperties(serialiser);
                }
                _nodeWriter.EndProperties();

                _nodeWriter.EndNode();
            }
        }

        /// <summary>
        /// Matches RaceData children to existing records by Name; names with no record are skipped
        /// and other tags are logged. Additive mode merges through the better-value checks;
        /// otherwise the stored values are read straight in.
        /// </summary>
        public void Load(SerialiseNode _node, bool _additive)
        {
            foreach (var subChild in _node.Children)
            {
                if (subChild.Tag == c_raceDataTagName)
                {
                    string name = subChild.Properties[c_namePropertyName];
                    RaceCampaignSave.RaceEventSaveData raceSaveData;
                    if (m_raceSaves.TryGetValue(name, out raceSaveData))
                    {
                        if (_additive)
                        {
                            raceSaveData.LoadPropertiesAdditive(subChild.ReadProperties);
                        }
                        else
                        {
                            raceSaveData.SerialiseProperties(subChild.ReadProperties);
                        }
                    }
                }
                else
                {
                    Debug.LogError(string.Format("RCSave: Unknown tag '{0}'", subChild.Tag));
                }
            }
        }

        /// <summary>
        /// Must run before PointsScored is read, since that property holds the last computed sum
        /// rather than a live total.
        /// </summary>
        public void UpdatePointsScored()
        {
            int pointsScored = 0;
            foreach (MapList<string, RaceCampaignSave.RaceEventSaveData>.Item item in m_raceSaves)
            {
                RaceCampaignSave.RaceEventSaveData raceSaveData = item.Value;
                pointsScored += raceSaveData.PointsScored;
            }
            PointsScored = pointsScored;
        }

        /// <summary>
        /// Once the campaign total reaches m_pointsToUnlock (and the type isn't FullVersion), the
        /// tour opens. None or a one-race tour opens every race. LockLast opens all but the last
        /// race, and the last only if every other race has a best position of 3 or better;
        /// otherwise it is tagged LockLast. Any other type opens only the tour. FullVersion just
        /// tags every race. Flags report only locks that were closed before.
        /// </summary>
        public RaceCampaignSave.UnlockFlags UpdateUnlocks(int _totalPoints, RaceCampaign.EventUnlockType _unlockType)
        {
            RaceCampaignSave.UnlockFlags unlockFlags = (RaceCampaignSave.UnlockFlags)0;
            
            if (_totalPoints >= m_raceTour.m_pointsToUnlock &&
                _unlockType != RaceCampaign.EventUnlockType.FullVersion)
            {
                if (Locked)
                {
                    unlockFlags |= RaceCampaignSave.UnlockFlags.Tour;
                    // NewUnlock stays set until a caller clears it; SetCampaign and Reload clear
                    // it right after updating.
                    NewUnlock = true;
                }
                // Set on the field directly because the tour's Locked has no setter and may read
                // false only because locks are disabled.
                m_locked = false;

                if (_unlockType == RaceCampaign.EventUnlockType.None || m_raceTour.m_races.Length == 1)
                {
                    foreach (MapList<string, RaceCampaignSave.RaceEventSaveData>.Item item in m_raceSaves)
                    {
                        RaceCampaignSave.RaceEventSaveData raceSaveData = item.Value;
                        if (raceSaveData.Locked)
                        {
                            unlockFlags |= RaceCampaignSave.UnlockFlags.Race;
                        }
                        raceSaveData.Locked = false;
                    }
                }
                else if (_unlockType == RaceCampaign.EventUnlockType.LockLast)
                {
                    // Tracks the worst (largest) best position among the earlier races. Example:
                    // 1, 3, 2 → 3, so the last race opens; 1, 4 → 4, so it stays locked. An
                    // unplayed race counts as 100.
                    int bestPos = 0;
                    for (int i = 0; i < m_raceTour.m_races.Length - 1; ++i)
                    {
                        RaceCampaignSave.RaceEventSaveData raceSaveData = this.GetSaveData(m_raceTour.m_races[i]);
                        if (raceSaveData.Locked)
                        {
                            unlockFlags |= RaceCampaignSave.UnlockFlags.Race;
                        }
                        raceSaveData.Locked = false;
                        bestPos = Math.Max(bestPos, raceSaveData.BestPosition);
                    }

                    RaceCampaignSave.RaceEventSaveData lastRace = this.GetSaveData(m_raceTour.m_races[m_raceTour.m_races.Length - 1]);
                    if (bestPos <= 3)
                    {
                        if (lastRace.Locked)
                        {
                            unlockFlags |= RaceCampaignSave.UnlockFlags.Race;
                        }
                        lastRace.Locked = false;
                    }
                    else
                    {
                        lastRace.LockReason = _unlockType;
                    }
                }
            }
            else if (_unlockType == RaceCampaign.EventUnlockType.FullVersion)
            {
                foreach (MapList<string, RaceCampaignSave.RaceEventSaveData>.Item item in m_raceSaves)
                {
                    RaceCampaignSave.RaceEventSaveData raceSaveData = item.Value;
                    raceSaveData.LockReason = _unlockType;
                }
            }
            return unlockFlags;
        }

        public RaceTour Tour
        {
            get { return m_raceTour; }
        }

        public bool NewUnlock { get; set; }

        public int PointsScored { get; private set; }

        public int PointsAvailable
        {
            get
            {
                int pointsAvailable = 0;
                if (!Locked)
                {
                    foreach (RaceEvent race in m_raceTour.m_races)
                    {
                        if (race.AwardPointsType != RaceEvent.PointsType.None)
                        {
                            // Platinum minus Bronze is 4 − 1 = 3, so each scoring race in an
                            // unlocked tour adds 3 points; races of type None add nothing and a
                            // locked tour contributes 0.
                            pointsAvailable += RaceCampaignSave.AwardType.Platinum - RaceCampaignSave.AwardType.Bronze;
                        }
                    }
                }
                return pointsAvailable;
            }
        }

        public bool Locked
        {
            get { return (m_owner == null || m_owner.LocksDisabled == false) && m_locked; }
        }

        /// <summary>
        /// Worst award across the tour's races: it starts at Gold and keeps the lowest enum value,
        /// so one race off the podium gives None. Example: Gold, Silver, Bronze → Bronze. A tour
        /// with no races stays Gold.
        /// </summary>
        public AwardType Award
        {
            get
            {
                AwardType bestAward = AwardType.Gold;
                foreach (MapList<string, RaceCampaignSave.RaceEventSaveData>.Item item in m_raceSaves)
                {
                    RaceCampaignSave.RaceEventSaveData raceSaveData = item.Value;
                    bestAward = (AwardType)(Math.Min((int) bestAward, (int)raceSaveData.Award));
                }
                return bestAward;
            }
        }

        /// <summary>
        /// Mean of the events' percentages. Example: positions 1, 2 and unplayed → (100 + 66 + 0) /
        /// 3 ≈ 55.3.
        /// </summary>
        public float PercentageComplete
        {
            get
            {
                float percentage = 0.0f;
                foreach (MapList<string, RaceCampaignSave.RaceEventSaveData>.Item item in m_raceSaves)
                {
                    RaceCampaignSave.RaceEventSaveData raceSaveData = item.Value;
                    percentage += raceSaveData.PercentageComplete;
                }
                return percentage / m_raceSaves.Count;
            }
        }

        /// <summary>
        /// True if any event in the tour has a recorded total time.
        /// </summary>
        public bool Played
        {
            get
            {
                foreach (var item in m_raceSaves)
                {
                    RaceCampaignSave.RaceEventSaveData raceSaveData = item.Value;
                    if (raceSaveData.Played)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    RaceCampaign m_campaign;
    IManager m_manager;

    string m_savedGameFilename;
    /// <summary>
    /// Tour records keyed by tour name. SetCampaign and Reload null this and rebuild it, so it must
    /// exist before any update or lookup.
    /// </summary>
    MapList<string, RaceTourSaveData> m_tourSaves;
    /// <summary>
    /// Campaign-wide nut count. It grows through UpdateTotalNuts, and an additive load keeps the
    /// larger of the two values.
    /// </summary>
    long m_totalNuts;
    /// <summary>
    /// Per-save lock override stored with the save data; see LocksDisabled.
    /// </summary>
    bool m_disableLocks;

    /// <summary>
    /// Reads the whole graph and requires the reader to be at its end, reporting Corrupted
    /// otherwise, before changing any field. Root properties hold the nut count and lock override.
    /// Each TourData child is matched to an existing tour by Name and passed to that tour's Load.
    /// Additive loads keep the larger nut count and ignore the lock override.
    /// </summary>
    protected override LoadStatus Load( ReadSerialiser _serialiser, bool _additive )
    {
        SerialiseNode graph;
        if (!SerialiseNode.ReadGraph(_serialiser, out graph))
        {
            Debug.LogError(("RCSave: Unable to load data"));
            return LoadStatus.Corrupted;
        }

        if (!_serialiser.EndOfSerialise())
        {
            Debug.LogError(("RCSave: Failed to end load"));
            return LoadStatus.Corrupted;
        }

        var rootProperties = graph.ReadProperties;
        long totalNuts;
        if (rootProperties.TryRead( c_totalNutsPropertyName, out totalNuts))
        {
            if (_additive)
            {
                m_totalNuts = Math.Max(m_totalNuts, totalNuts);
            }
            else
            {
                m_totalNuts = totalNuts;
            }
        }

        bool disableLocks;
        if (rootProperties.TryRead(c_disabledLocksPropertyName, out disableLocks))
        {
            if (!_additive)
            {
                m_disableLocks = disableLocks;
            }
        }

        foreach (SerialiseNode child in graph.Children)
        {
            if (child.Tag == c_tourDataTagName)
            {
                string name = child.Properties[c_namePropertyName];
                RaceTourSaveData tourData;
                if (m_tourSaves.TryGetValue(name, out tourData))
                {
                    tourData.Load(child, _additive);
                }
            }
            else
            {
                Debug.LogError(string.Format("RCSave: Unknown tag '{0}'", child.Tag));
            }
        }

        return LoadStatus.Success;
    }

    /// <summary>
    /// Writes a SaveData node holding the nut count and lock override, then one TourData child per
    /// tour with its Name and the tour's RaceData nodes. Each node's properties are written before
    /// its children, and only the start and end of the graph are checked for failure.
    /// </summary>
    protected override bool Save(WriteSerialiser _serialiser)
    {
        SerialiseNodeWriter nodeWriter = new SerialiseNodeWriter(_serialiser);

        if (!nodeWriter.BeginGraph())
        {
            Debug.LogError(("RCSave: Failed to begin save data"));
            return false;
        }

        nodeWriter.BeginNode(c_saveDataTagName);
        WritePropertySerialiser serialiser;
        nodeWriter.BeginProperties(out serialiser);
        {
            serialiser.TryWrite(c_totalNutsPropertyName, m_totalNuts);
            serialiser.TryWrite(c_disabledLocksPropertyName, m_disableLocks);
        }
        nodeWriter.EndProperties();

        foreach (MapList<string, RaceTourSaveData>.Item item in m_tourSaves)
        {
            nodeWriter.BeginNode(c_tourDataTagName);

            nodeWriter.BeginProperties(out serialiser);
            {
                serialiser.TryWrite(c_namePropertyName, item.Key);
            }
            nodeWriter.EndProperties();

            item.Value.Save(nodeWriter);
            nodeWriter.EndNode();
        }


        nodeWriter.EndNode();

        if (!nodeWriter.EndGraph())
        {
            Debug.LogError(("RCSave: Failed to end save data"));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Starts a download of this campaign's save file only when the cloud document store is
    /// available; otherwise it does nothing.
    /// </summary>
    public static void StartCloudDownloadForCampaign(RaceCampaign _campaign)
    {
        if (CloudUtils.DocumentStoreAvailable)
        {
            string filename = CalculateSavedGameFilename(_campaign);
            Debug.Log(string.Format("RCSave: Starting campaign download {0}", filename));
            CloudUtils.StartDownload(filename);
        }
    }

    /// <summary>
    /// Deletes the local copy if it exists, then asks the cloud layer to evict the file either way.
    /// </summary>
    public static void DeleteSaveForCampaign(RaceCampaign _campaign)
    {
        string filename = CalculateSavedGameFilename(_campaign);
        Debug.Log(string.Format("RCSave: Deleting save {0}", filename));

        string path = CloudUtils.LocalFilePath(filename);
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        CloudUtils.EvictCloudFile(filename);
    }

    /// <summary>
    /// The campaign asset name plus ".rcsv", so campaigns with the same name map to the same file.
    /// </summary>
    private static string CalculateSavedGameFilename(RaceCampaign _campaign)
    {
        return string.Format("{0}.rcsv", _campaign.name);
    }

    /// <summary>
    /// Session-wide switch: after DisableAllLocks every instance reports LocksDisabled, and nothing
    /// in this class resets it.
    /// </summary>
    private static bool s_ignoreLocks = false;

    public static void DisableAllLocks()
    {
        s_ignoreLocks = true;
    }

    /// <summary>
    /// The setter changes only this save's flag, so setting false cannot undo DisableAllLocks.
    /// </summary>
    public bool LocksDisabled
    {
        get { return s_ignoreLocks || m_disableLocks; }
        set { m_disableLocks = value; }
    }

    public void SetCampaign(RaceCampaign _campaign, IManager _manager = null)
    {
        SetCampaign(_campaign, _manager, true);
    }

    /// <summary>
    /// The order matters: InitSaveData creates a record for every tour and race, and Load can only
    /// fill records that exist. UpdateSaveData then recomputes points and unlocks from the loaded
    /// bests and saves. With _clearNewUnlocks, tours opened by that update end up not flagged as
    /// new.
    /// </summary>
    public void SetCampaign(RaceCampaign _campaign, IManager _manager, bool _clearNewUnlocks)
    {
        m_campaign = _campaign;
        m_tourSaves = null;

        m_manager = _manager;

        m_savedGameFilename = CalculateSavedGameFilename(m_campaign);
        Debug.Log("Game saved in: " + m_savedGameFilename);

        InitSaveData();
        Load();
        UpdateSaveData();

        if (_clearNewUnlocks)
        {
            // Clear all non-locked races - they have been seen.
            foreach (MapList<string, RaceTourSaveData>.Item tourSaveItem in m_tourSaves)
            {
                RaceTourSaveData tourSaveData = tourSaveItem.Value;
                tourSaveData.NewUnlock = false;
            }
        }
    }

    // YUCK! This is a hack to fix scene save loaded.
    //       Really the campaign shouldn't load itself, that should be up to the manager class.
    public void Reload()
    {
        // Same rebuild, load and update sequence as SetCampaign with NewUnlock clearing, except
        // that the nut count survives and the lock override is reset first.
        m_tourSaves = null;
        // The in-memory nut count is put back after Load, so the loaded value does not replace it.
        long before = m_totalNuts;
        // Cleared first so that a save without the DisableLocks property leaves locks enabled
        // instead of keeping the previous value.
        m_disableLocks = false;
        InitSaveData();
        Load();
        m_totalNuts = before;
        UpdateSaveData();

        bool clearNewUnlocks = true;
        if (clearNewUnlocks)
        {
            // Clear all non-locked races - they have been seen.
            foreach (MapList<string, RaceTourSaveData>.Item tourSaveItem in m_tourSaves)
            {
                RaceTourSaveData tourSaveData = tourSaveItem.Value;
                tourSaveData.NewUnlock = false;
            }
        }
    }

    /// <summary>
    /// Creates the tour map if needed and makes sure every campaign tour has a record, then binds
    /// each record to this save and its tour, which in turn fills that tour's race records.
    /// </summary>
    private void InitSaveData()
    {
        if (m_tourSaves == null)
        {
            m_tourSaves = new MapList<string, RaceTourSaveData>( m_campaign.m_tours.Length );
        }

        foreach (RaceTour tour in m_campaign.m_tours)
        {
            RaceTourSaveData saveData = null;
            if (!m_tourSaves.TryGetValue( tour.name, out saveData))
            {
                saveData = new RaceTourSaveData();
                m_tourSaves.Add( tour.name, saveData );
            }

            saveData.InitSaveData( this, tour );
        }
    }

    protected override void OnSaveDataUpdated()
    {
        UpdateSaveData();
    }

    protected override int SaveVersion
    {
        get { return c_saveVersion; }
    }

    protected override string Filename
    {
        get { return m_savedGameFilename; }
    }

    protected override bool ReadyForCloudSync
    {
        get { return m_campaign != null; }
    }

    /// <summary>
    /// Runs the managed update without clearing NewUnlock, then lets the manager react to the new
    /// totals.
    /// </summary>
    public UnlockFlags UpdateSaveData()
    {
        UnlockFlags unlockFlags = UpdateSaveDataManaged(false);
        if (m_manager != null)
        {
            m_manager.OnUpdateSaveData(this);
        }

        return unlockFlags;
    }

    /// <summary>
    /// Runs three passes in order. First it sums each tour's points into PointsScored; then it
    /// unlocks tours against the total; then it sums PointsAvailable, which depends on the locks
    /// just updated. Outside the full version, a tour whose threshold exceeds the campaign's demo
    /// maximum gets FullVersion and stays locked. It saves before returning the combined flags.
    /// </summary>
    public UnlockFlags UpdateSaveDataManaged(bool _clearNewUnlocks)
    {
        UnlockFlags unlockFlags = (UnlockFlags)0;

        int totalPointsScored = 0;
        foreach (MapList<string, RaceTourSaveData>.Item tourSaveItem in m_tourSaves)
        {
            RaceTourSaveData tourSaveData = tourSaveItem.Value;
            tourSaveData.UpdatePointsScored();
            totalPointsScored += tourSaveData.PointsScored;
        }
        PointsScored = totalPointsScored;

        // When a manager is set its total replaces the local sum for unlocking only; PointsScored
        // keeps this save's own sum.
        totalPointsScored = m_manager != null ? m_manager.GetTotalPointsScored(this) : totalPointsScored;
        foreach (MapList<string, RaceTourSaveData>.Item tourSaveItem in m_tourSaves)
        {
            RaceTourSaveData tourSaveData = tourSaveItem.Value;
            RaceCampaign.EventUnlockType unlockType = m_campaign.m_eventUnlockType;
            if (!GlobalSave.IsFullVersion() &&
                tourSaveData.Tour.m_pointsToUnlock > m_campaign.m_maxUnlockPointsInDemo)
            {
                unlockType = RaceCampaign.EventUnlockType.FullVersion;
            }
            unlockFlags |= tourSaveData.UpdateUnlocks(totalPointsScored, unlockType);
        }

        int totalPointsAvailable = 0;
        foreach (MapList<string, RaceTourSaveData>.Item item in m_tourSaves)
        {
            RaceTourSaveData tourSaveData = item.Value;
            totalPointsAvailable += tourSaveData.PointsAvailable;
        }
        PointsAvailable = totalPointsAvailable;

        Save();

        if (_clearNewUnlocks)
        {
            // Clear all non-locked races - they have been seen.
            foreach (MapList<string, RaceTourSaveData>.Item tourSaveItem in m_tourSaves)
            {
                RaceTourSaveData tourSaveData = tourSaveItem.Value;
                tourSaveData.NewUnlock = false;                
            }      
        }

        return unlockFlags;
    }

    public RaceEventSaveData GetSaveData(RaceTour _tour, RaceEvent _event)
    {
        RaceTourSaveData saveData = GetSaveData(_tour);
        if (saveData != null)
        {
            return saveData.GetSaveData(_event);
        }
        return null;
    }

    public RaceTourSaveData GetSaveData(RaceTour _tour)
    {
        RaceTourSaveData saveData = null;
        m_tourSaves.TryGetValue(_tour.name, out saveData);
        return saveData;
    }

    /// <summary>
    /// Walks tours in campaign order and stops at the first locked one, so an unlocked tour after a
    /// locked one is never returned. Returns null if the first tour is locked or there are no
    /// tours.
    /// </summary>
    public RaceTour GetHighestUnlockedTour()
    {
        RaceTour highestUnlockedTour = null;
        foreach (RaceTour tour in m_campaign.m_tours)
        {
            if (GetSaveData(tour).Locked)
            {
                break;
            }
            highestUnlockedTour = tour;
        }
        return highestUnlockedTour;
    }

    /// <summary>
    /// Only positive amounts are added; zero or negative amounts return false and leave the count
    /// unchanged. Nothing here saves the change.
    /// </summary>
    public bool UpdateTotalNuts(long _numNuts)
    {
        if (_numNuts > 0)
        {
            m_totalNuts += _numNuts;
            return true;
        }
        return false;
    }

    public long TotalNuts
    {
        get
        {
            return m_totalNuts;
        }
    }

    /// <summary>
    /// The manager's total when a manager is set, otherwise this save's last computed sum.
    /// </summary>
    public int TotalPointsScored
    {
        get
        {
            return m_manager != null ? m_manager.GetTotalPointsScored(this) : PointsScored;
        }
    }

    public int TotalPointsAvailable
    {
        get
        {
            return m_manager != null ? m_manager.GetTotalPointsAvailable(this) : PointsAvailable;
        }
    }

    /// <summary>
    /// Last values computed by UpdateSaveDataManaged; both stay 0 until the first update.
    /// </summary>
    public int PointsScored { get; private set; }
    public int PointsAvailable { get; private set; }

    public RaceCampaign Campaign { get { return m_campaign; } }
    /// <summary>
    /// True only for single-player campaigns.
    /// </summary>
    public bool ContributesTotalNuts { get { return Campaign.m_type == RaceCampaign.Type.SinglePlayer; } }
}
