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

    /// <summary>
    /// The catalogs list the raiders' own troop among the units; a catalog without it sends its
    /// last unit.
    /// </summary>
    private const string RaiderUnitId = "raider";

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

    /// <summary>
    /// Troops come with the era: a unit is open once the current era's catalog lists it and the
    /// barracks that train it are unlocked in that era.
    /// </summary>
    public bool IsBattleUnitAvailable(string unitId)
    {
        return _balance.BattleUnits.IndexOf(unitId) >= 0 && _balance.IsBuildingUnlocked(BuildingKind.Barracks);
    }

    /// <summary>
    /// A barracks trains only while it stands, reaches the town by road and has a trainer, that
    /// is at least one worker assigned to it.
    /// </summary>
    private bool HasAvailableBarracks()
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (building.Kind == BuildingKind.Barracks && !building.IsBurning && !building.IsRuined
                && IsBuildingRoadConnected(building) && CountAssignedWorkers(building.Id) > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Finished batches join the garrison, then a due raid strikes. Training first lets troops
    /// that finish on the raid tick defend.
    /// </summary>
    private void TickMilitary()
    {
        for (var index = 0; index < _unitTrainingJobs.Count; index++)
        {
            var job = _unitTrainingJobs[index];
            if (job.IsComplete(Tick))
            {
                AddGarrisonUnits(job.UnitId, job.Count);
                _unitTrainingJobs.RemoveAt(index);
                index--;
            }
        }

        if (Tick < _nextRaidTick)
        {
            return;
        }

        ResolveRaid();
        _nextRaidTick = _balance.RaidIntervalTicks <= 0
            ? int.MaxValue
            : checked(Tick + Math.Max(1, _balance.RaidIntervalTicks + _prng.NextInt(-_balance.RaidJitterTicks, _balance.RaidJitterTicks + 1)));
    }

    /// <summary>
    /// The recruits leave the population when training starts, so a batch in training is never
    /// counted as free adults again; coins and the unit's goods are paid up front.
    /// </summary>
    private bool ApplyTrainUnit(SimCommand command)
    {
        if (GetTrainUnitFailure(command.UnitId, command.Count).Length != 0)
        {
            return false;
        }

        _balance.BattleUnits.TryGet(command.UnitId, out var unit);
        var townHallId = FindOptional(BuildingKind.TownHall)?.Id ?? 0;
        var recruits = new List<int>();
        for (var index = 0; index < _citizens.Count && recruits.Count < command.Count; index++)
        {
            if (IsAvailableRecruit(_citizens[index], townHallId))
            {
                recruits.Add(index);
            }
        }

        if (recruits.Count < command.Count || !TrySpendCoins(unit.Cost * Fix.FromInt(command.Count)))
        {
            return false;
        }

        var storage = FindOptional(BuildingKind.Storage)!;
        var inputs = unit.CopyResourceCost();
        for (var index = 0; index < inputs.Length; index++)
        {
            storage.TryConsume((ResourceId)index, checked(inputs[index] * command.Count));
            _economy.RecordConsumed((ResourceId)index, checked(inputs[index] * command.Count));
        }

        for (var index = recruits.Count - 1; index >= 0; index--)
        {
            RemoveCitizenAt(recruits[index]);
        }

        _unitTrainingJobs.Add(new SimUnitTrainingJob(_nextTrainingJobId, command.UnitId, command.Count, Tick, unit.TrainingTicks));
        _nextTrainingJobId++;
        return true;
    }

    /// <summary>
    /// Raiders come in numbers that grow with the treasury. Standing walls and towers strike first,
    /// each holding off as many raiders as its build cost would pay for (at least one, times its
    /// level); the rest fight the whole garrison. If the raiders win, the survivors carry off goods,
    /// kill citizens and set buildings on fire.
    /// </summary>
    private void ResolveRaid()
    {
        var units = _balance.BattleUnits;
        var raider = GetRaiderUnit();
        var attackerStart = checked(_balance.RaidBaseUnitCount + Math.Max(0, (TreasuryCoins / Fix.FromInt(_balance.RaidWealthDivisor)).FloorToInt()));
        if (attackerStart <= 0)
        {
            return;
        }

        var fortificationLosses = 0;
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if ((building.Kind == BuildingKind.Wall || building.Kind == BuildingKind.WatchTower) && !building.IsBurning && !building.IsRuined)
            {
                var held = raider.Cost > Fix.Zero ? (GetBuildCost(building.Kind) / raider.Cost).FloorToInt() : 0;
                fortificationLosses = checked(fortificationLosses + Math.Max(1, held) * building.Level);
            }
        }

        fortificationLosses = Math.Min(fortificationLosses, attackerStart);
        var defenders = new List<BattleArmyStack>();
        for (var index = 0; index < _garrisonCounts.Length && index < units.Count; index++)
        {
            if (_garrisonCounts[index] > 0)
            {
                defenders.Add(new BattleArmyStack(units.GetAt(index).Id, _garrisonCounts[index]));
            }
        }

        var defenderStart = GarrisonTotal;
        var result = BattleResolver.Resolve(
            units, new[] { new BattleArmyStack(raider.Id, attackerStart - fortificationLosses) }, defenders.ToArray(), _prng.NextUInt64());
        _garrisonCounts = (int[])result.DefenderRemaining.Clone();
        var attackersLeft = result.AttackerRemaining[units.IndexOf(raider.Id)];
        var winner = attackersLeft == 0 ? BattleWinner.Defender : result.Winner;
        var looted = 0;
        var killed = 0;
        var damaged = 0;
        if (winner == BattleWinner.Attacker)
        {
            looted = LootStoredGoods(checked(_balance.RaidResourceLoot * attackersLeft));
            for (; killed < _balance.RaidCitizenLoss && _citizens.Count > 0; killed++)
            {
                RemoveCitizenAt(_prng.NextInt(0, _citizens.Count));
                _deathCount++;
            }

            damaged = SetRaidFires(_balance.RaidBuildingDamage);
        }

        _raidCount++;
        _lastRaidTick = Tick;
        _lastRaidHash = result.Hash;
        _lastRaidWinner = winner;
        _lastRaidAttackerLosses = attackerStart - attackersLeft;
        _lastRaidDefenderLosses = defenderStart - GarrisonTotal;
        _lastRaidLootedResources = looted;
        _lastRaidKilledCitizens = killed;
        _lastRaidDamagedBuildings = damaged;
        AddBattleEvent(
            SimBattleEventKind.Raid, string.Empty, winner, result.Hash, attackerStart, defenderStart, _lastRaidAttackerLosses,
            _lastRaidDefenderLosses, 0, looted, killed, damaged, fortificationLosses, string.Empty, 0, false, 0, result.Stages);
    }

    /// <summary>
    /// The troop that raids the town and ambushes caravans on the artery.
    /// </summary>
    private BattleUnitDefinition GetRaiderUnit()
    {
        var units = _balance.BattleUnits;
        var raiderIndex = units.IndexOf(RaiderUnitId);
        return units.GetAt(raiderIndex >= 0 ? raiderIndex : units.Count - 1);
    }

    /// <summary>
    /// Raiders grab the most plentiful goods first (the lower resource id on a tie) until they
    /// carry the amount or the storages are empty.
    /// </summary>
    private int LootStoredGoods(int amount)
    {
        var looted = 0;
        while (looted < amount)
        {
            var richest = ResourceId.Wood;
            var richestCount = 0;
            for (var index = 0; index < ResourceIds.Count; index++)
            {
                var count = CountStoredGoods((ResourceId)index);
                if (count > richestCount)
                {
                    richest = (ResourceId)index;
                    richestCount = count;
                }
            }

            if (richestCount == 0)
            {
                break;
            }

            var take = Math.Min(richestCount, amount - looted);
            TryTakeStoredGoods(richest, take);
            looted = checked(looted + take);
        }

        return looted;
    }

    /// <summary>
    /// Fires are set on buildings drawn by chance among those still standing; the town hall is
    /// spared, so the city always keeps its heart.
    /// </summary>
    private int SetRaidFires(int count)
    {
        var damaged = 0;
        var candidates = new List<SimBuilding>();
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (building.Kind != BuildingKind.TownHall && !building.IsBurning && !building.IsRuined)
            {
                candidates.Add(building);
            }
        }

        for (; damaged < count && candidates.Count > 0; damaged++)
        {
            var pick = _prng.NextInt(0, candidates.Count);
            candidates[pick].StartBurning();
            candidates.RemoveAt(pick);
        }

        return damaged;
    }

    /// <summary>
    /// A new era brings a new catalog whose indices may differ; troops keep their unit id. Units
    /// the new catalog lacks cannot be stationed and are lost.
    /// </summary>
    private void RemapGarrisonCounts(BattleUnitCatalog previousUnits)
    {
        var counts = new int[_balance.BattleUnits.Count];
        for (var index = 0; index < _garrisonCounts.Length && index < previousUnits.Count; index++)
        {
            var newIndex = _balance.BattleUnits.IndexOf(previousUnits.GetAt(index).Id);
            if (newIndex >= 0)
            {
                counts[newIndex] = checked(counts[newIndex] + _garrisonCounts[index]);
            }
        }

        _garrisonCounts = counts;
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
