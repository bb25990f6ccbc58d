namespace RiseOfAges.SimCore;

/// <summary>
/// Garrison, unit training, raids on the city and the battle log every fight writes to.
/// </summary>
public sealed partial class SimWorld
{
    private readonly List<SimUnitTrainingJob> _unitTrainingJobs = new List<SimUnitTrainingJob>();
    private readonly List<SimBattleEvent> _battleEvents = new List<SimBattleEvent>();
    /// <summary>
    /// Idle troops by index in the current balance's BattleUnits catalog; it grows as units are
    /// added, so a missing index reads as zero.
    /// </summary>
    private int[] _garrisonCounts = Array.Empty<int>();
    private int _nextTrainingJobId = 1;
    private int _nextBattleEventId = 1;
    private int _nextRaidTick;
    private int _raidCount;
    private int _lastRaidTick;
    private uint _lastRaidHash;
    private BattleWinner _lastRaidWinner;
    private int _lastRaidAttackerLosses;
    private int _lastRaidDefenderLosses;
    private int _lastRaidLootedResources;
    private int _lastRaidKilledCitizens;
    private int _lastRaidDamagedBuildings;

    public IReadOnlyList<SimBattleEvent> BattleEvents => _battleEvents;

    public IReadOnlyList<SimUnitTrainingJob> UnitTrainingJobs => _unitTrainingJobs;

    public int NextRaidTick => _nextRaidTick;

    public int RaidCount => _raidCount;

    public int LastRaidTick => _lastRaidTick;

    public BattleWinner LastRaidWinner => _lastRaidWinner;

    public int LastRaidAttackerLosses => _lastRaidAttackerLosses;

    public int LastRaidDefenderLosses => _lastRaidDefenderLosses;

    public int LastRaidLootedResources => _lastRaidLootedResources;

    public int LastRaidKilledCitizens => _lastRaidKilledCitizens;

    public int LastRaidDamagedBuildings => _lastRaidDamagedBuildings;

    public int GarrisonTotal
    {
        get
        {
            var total = 0;
            for (var index = 0; index < _garrisonCounts.Length; index++)
            {
                total = checked(total + _garrisonCounts[index]);
            }

            return total;
        }
    }

    public int GetGarrisonCount(string unitId)
    {
        var index = _balance.BattleUnits.IndexOf(unitId);
        return index >= 0 && index < _garrisonCounts.Length ? _garrisonCounts[index] : 0;
    }

    public bool IsBattleUnitAvailable(string unitId)
    {
        // PENDING(issue 7)
        return false;
    }

    private bool HasAvailableBarracks()
    {
        // PENDING(issue 7)
        return false;
    }

    private void TickMilitary()
    {
        // PENDING(issue 7)
    }

    private bool ApplyTrainUnit(SimCommand command)
    {
        // PENDING(issue 7)
        return false;
    }

    /// <summary>
    /// Units unknown to the current catalog cannot be stationed, so they are refused.
    /// </summary>
    private bool AddGarrisonUnits(string unitId, int count)
    {
        var index = _balance.BattleUnits.IndexOf(unitId);
        if (index < 0 || count < 0)
        {
            return false;
        }

        if (index >= _garrisonCounts.Length)
        {
            Array.Resize(ref _garrisonCounts, _balance.BattleUnits.Count);
        }

        _garrisonCounts[index] = checked(_garrisonCounts[index] + count);
        return true;
    }

    /// <summary>
    /// All or nothing, so an order for more troops than stand idle leaves the garrison untouched.
    /// </summary>
    private bool TryRemoveGarrisonUnits(string unitId, int count)
    {
        if (count < 0 || GetGarrisonCount(unitId) < count)
        {
            return false;
        }

        if (count > 0)
        {
            _garrisonCounts[_balance.BattleUnits.IndexOf(unitId)] -= count;
        }

        return true;
    }

    /// <summary>
    /// Appends one fight to the log with the next event id at the current tick; raids,
    /// expeditions, ambushes and hero encounters all record themselves through here.
    /// </summary>
    private SimBattleEvent AddBattleEvent(
        SimBattleEventKind kind,
        string nationId,
        BattleWinner winner,
        uint battleHash,
        int attackerStart,
        int defenderStart,
        int attackerLosses,
        int defenderLosses,
        int lootCoinsRaw,
        int lootResources,
        int killedCitizens,
        int damagedBuildings,
        int fortificationLosses,
        string escortUnitId,
        int escortCount,
        bool heroParticipated,
        int heroExperienceGained,
        BattleStageResult[] stages)
    {
        var battleEvent = new SimBattleEvent(
            _nextBattleEventId, kind, Tick, nationId, winner, battleHash, attackerStart, defenderStart, attackerLosses, defenderLosses,
            lootCoinsRaw, lootResources, killedCitizens, damagedBuildings, fortificationLosses, escortUnitId, escortCount,
            heroParticipated, heroExperienceGained, stages);
        _nextBattleEventId++;
        _battleEvents.Add(battleEvent);
        return battleEvent;
    }

    private SimBattleEventSnapshot[] CaptureBattleEventSnapshots()
    {
        var snapshots = new SimBattleEventSnapshot[_battleEvents.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var e = _battleEvents[index];
            var stages = new SimBattleStageSnapshot[e.Stages.Length];
            for (var stage = 0; stage < stages.Length; stage++)
            {
                var s = e.Stages[stage];
                stages[stage] = new SimBattleStageSnapshot(s.StageId, s.AttackerDamage, s.DefenderDamage, s.AttackerLosses, s.DefenderLosses);
            }

            snapshots[index] = new SimBattleEventSnapshot(
                e.Id, e.Kind, e.Tick, e.NationId, e.Winner, e.BattleHash, e.AttackerStart, e.DefenderStart, e.AttackerLosses,
                e.DefenderLosses, e.LootCoinsRaw, e.LootResources, e.KilledCitizens, e.DamagedBuildings, e.FortificationLosses,
                e.EscortUnitId, e.EscortCount, e.HeroParticipated, e.HeroExperienceGained, stages);
        }

        return snapshots;
    }

    private SimUnitTrainingJobSnapshot[] CaptureUnitTrainingJobSnapshots()
    {
        var snapshots = new SimUnitTrainingJobSnapshot[_unitTrainingJobs.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var job = _unitTrainingJobs[index];
            snapshots[index] = new SimUnitTrainingJobSnapshot(job.Id, job.UnitId, job.Count, job.StartTick, job.DurationTicks);
        }

        return snapshots;
    }

    private void RestoreMilitary(SimWorldSnapshot snapshot)
    {
        _garrisonCounts = (int[])snapshot.GarrisonCounts.Clone();
        _unitTrainingJobs.Clear();
        foreach (var s in snapshot.UnitTrainingJobs)
        {
            _unitTrainingJobs.Add(new SimUnitTrainingJob(s.Id, s.UnitId, s.Count, s.StartTick, s.DurationTicks));
        }

        _battleEvents.Clear();
        foreach (var e in snapshot.BattleEvents)
        {
            var stages = new BattleStageResult[e.Stages.Length];
            for (var stage = 0; stage < stages.Length; stage++)
            {
                var s = e.Stages[stage];
                stages[stage] = new BattleStageResult(s.StageId, s.AttackerDamage, s.DefenderDamage, s.AttackerLosses, s.DefenderLosses);
            }

            _battleEvents.Add(new SimBattleEvent(
                e.Id, e.Kind, e.Tick, e.NationId, e.Winner, e.BattleHash, e.AttackerStart, e.DefenderStart, e.AttackerLosses,
                e.DefenderLosses, e.LootCoinsRaw, e.LootResources, e.KilledCitizens, e.DamagedBuildings, e.FortificationLosses,
                e.EscortUnitId, e.EscortCount, e.HeroParticipated, e.HeroExperienceGained, stages));
        }

        _nextTrainingJobId = snapshot.NextTrainingJobId;
        _nextBattleEventId = snapshot.NextBattleEventId;
        _nextRaidTick = snapshot.NextRaidTick;
        _raidCount = snapshot.RaidCount;
        _lastRaidTick = snapshot.LastRaidTick;
        _lastRaidHash = snapshot.LastRaidHash;
        _lastRaidWinner = snapshot.LastRaidWinner;
        _lastRaidAttackerLosses = snapshot.LastRaidAttackerLosses;
        _lastRaidDefenderLosses = snapshot.LastRaidDefenderLosses;
        _lastRaidLootedResources = snapshot.LastRaidLootedResources;
        _lastRaidKilledCitizens = snapshot.LastRaidKilledCitizens;
        _lastRaidDamagedBuildings = snapshot.LastRaidDamagedBuildings;
    }
}
