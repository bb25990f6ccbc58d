/*
 * Builds a new simulation world, answers read-only queries for the game interface, and holds the
 * production recipe tables. A new world is seeded in a fixed order: the trade artery first, then
 * the town hall, the hero, the starting stock and the courtiers. The failure queries run their
 * checks in a fixed order and return the first failing message, or an empty string on success;
 * each Can* wrapper treats an empty string as a yes. Road connectivity queries first refresh the
 * shared connected-road tile list, and per-building answers are cached until the road version
 * changes. Read models derive progress and rates from the global tick, the staffing and the recipe
 * tables below.
 */
using System;
using System.Collections.Generic;

namespace RiseOfAges.SimCore;

public sealed partial class SimWorld
{
    /// <summary>
    /// Seeds a fresh world in an order that matters: the trade artery exists before any building is
    /// placed, and the town hall exists before the hero is put on its tile, before stock is added
    /// and before the courtier capacity is read from it.
    /// </summary>
    public static SimWorld CreateStoneAgeSeed(EraOneBalance balance, ulong seed, EraOneBalance[]? eraCatalog = null)
    {
        var world = new SimWorld(balance, seed, eraCatalog);
        world.GenerateTradeArtery();
        var townHall = world.AddBuilding(BuildingKind.TownHall, new Int2(0, 0), 1, 2);
        world.SetPrimaryHero(new SimHero(townHall.Position));
        world.AddStartingStock(townHall);
        // The loop adds exactly as many courtiers as the town hall's capacity at its starting
        // level; a capacity of zero adds none.
        var courtierCount = world.GetTownHallCourtierCapacity(townHall);
        for (var index = 0; index < courtierCount; index++)
        {
            // Every courtier is tied to the town hall with the "courtier" profession, gets the
            // balance's starting money, and gets an age from CreateWorkerAgeTicks.
            world.AddCitizen(townHall, 0, "courtier", Fix.Zero, balance.StartingCitizenMoney, world.CreateWorkerAgeTicks());
        }

        return world;
    }

    /// <summary>
    /// Returns a single-entry catalog holding the starting balance when none is given. Otherwise it
    /// copies the array into a new one, rejects null entries, and requires some entry whose
    /// EraIndex equals the starting era's. Matching is by EraIndex, not by reference, and duplicate
    /// eras are not rejected.
    /// </summary>
    private static EraOneBalance[] CreateEraCatalog(EraOneBalance balance, EraOneBalance[]? eraCatalog)
    {
        if (eraCatalog == null || eraCatalog.Length == 0)
        {
            return new[] { balance };
        }

        var catalog = new EraOneBalance[eraCatalog.Length];
        var foundStartEra = false;
        for (var index = 0; index < eraCatalog.Length; index++)
        {
            // A null entry throws as soon as it is reached, before the start-era check runs; the
            // copy means later changes to the caller's array do not reach the world.
            catalog[index] = eraCatalog[index] ?? throw new ArgumentException("Era catalog cannot contain null entries.", nameof(eraCatalog));
            if (catalog[index].EraIndex == balance.EraIndex)
            {
                foundStartEra = true;
            }
        }

        if (!foundStartEra)
        {
            throw new ArgumentException("Era catalog must contain the starting era balance.", nameof(eraCatalog));
        }

        return catalog;
    }

    /// <summary>
    /// int.MaxValue means no raid tick is ever reached. Raids stay off unless both the first tick
    /// and the interval are positive, so a first tick of 600 with an interval of 0 still gives
    /// int.MaxValue.
    /// </summary>
    private static int CreateInitialRaidTick(EraOneBalance balance)
    {
        if (balance.RaidFirstTick <= 0 || balance.RaidIntervalTicks <= 0)
        {
            return int.MaxValue;
        }

        return balance.RaidFirstTick;
    }

    /// <summary>
    /// Clearing first means a second call rebuilds the artery rather than adding duplicate tiles.
    /// </summary>
    private void GenerateTradeArtery()
    {
        _tradeArteryTiles.Clear();
        // The artery is a single column at x = 28, running from TradeArteryMinY up to y = 28
        // inclusive; if TradeArteryMinY is above 28, no tiles are added.
        for (var y = TradeArteryMinY; y <= 28; y++)
        {
            _tradeArteryTiles.Add(new Int2(28, y));
        }
    }

    /// <summary>
    /// Totals one resource over the stock of every building. Cargo carried by logistics jobs is
    /// counted only by GetInTransit. The checked addition throws OverflowException instead of
    /// wrapping.
    /// </summary>
    public int Get(ResourceId resource)
    {
        var total = 0;
        for (var index = 0; index < _buildings.Count; index++)
        {
            total = checked(total + _buildings[index].Get(resource));
        }

        return total;
    }

    /// <summary>
    /// Adds up the amounts of logistics jobs whose cargo matches the resource. Jobs carrying other
    /// cargo are skipped, and overflow throws.
    /// </summary>
    public int GetInTransit(ResourceId resource)
    {
        var total = 0;
        for (var index = 0; index < _logisticsJobs.Count; index++)
        {
            if (_logisticsJobs[index].Cargo == resource)
            {
                total = checked(total + _logisticsJobs[index].Amount);
            }
        }

        return total;
    }

    /// <summary>
    /// Runs Step once per tick in sequence; zero ticks does nothing, and a negative count throws
    /// before any step runs.
    /// </summary>
    public void AdvanceTicks(int ticks)
    {
        if (ticks < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(ticks));
        }

        for (var index = 0; index < ticks; index++)
        {
            Step();
        }
    }

    public string BuildSummary()
    {
        // The milestone tick is shown only after the singularity victory has been reached.
        var milestone = _singularityVictoryAchieved ? $" | MilestoneTick {_singularityVictoryTick}" : string.Empty;
        // Each resource figure rescans all buildings, and the hash is computed on the spot and
        // printed as eight uppercase hex digits.
        return $"Tick {Tick} | Wood {Get(ResourceId.Wood)} | Stone {Get(ResourceId.Stone)} | Wheat {Get(ResourceId.Wheat)} | Flour {Get(ResourceId.Flour)} | Bread {Get(ResourceId.Bread)} | Tools {Get(ResourceId.Tools)} | Treasury {TreasuryCoins}{milestone} | Hash {ComputeHash():X8}";
    }

    /// <summary>
    /// Returns false only when the citizen is unknown or a nonzero building id matches no building.
    /// A building id of 0 is accepted without lookup, and the wage is read from the balance for the
    /// given profession id.
    /// </summary>
    public bool AssignCitizenWork(int citizenId, int workBuildingId, string professionId)
    {
        var citizen = FindCitizen(citizenId);
        if (citizen == null || (workBuildingId != 0 && FindByIdOrNull(workBuildingId) == null))
        {
            return false;
        }

        citizen.AssignWork(workBuildingId, professionId, _balance.GetWagePerMinute(professionId));
        return true;
    }

    public bool UnassignCitizenWork(int citizenId)
    {
        // Goes through AssignCitizenWork with building 0, which is never looked up, so this fails
        // only when the citizen is unknown.
        return AssignCitizenWork(citizenId, 0, "unemployed");
    }

    public void EnqueueCommand(SimCommand command)
    {
        // A target tick of 0 or less means the next tick. Tick + 1 is checked, so it throws at
        // int.MaxValue instead of wrapping. A target tick already in the past is not rejected
        // here.
        var targetTick = command.TargetTick > 0 ? command.TargetTick : checked(Tick + 1);
        // Each queued command carries the current sequence number, which then increases by one.
        // This gives every command a distinct, increasing number, even when several share a target
        // tick.
        _commandQueue.Add(new SimQueuedCommand(_nextCommandSequence, command, targetTick));
        _nextCommandSequence++;
    }

    public Fix GetBuildCost(BuildingKind kind)
    {
        // The build cost is the coin value of the kind's resource cost, and placement compares it
        // with the treasury.
        return _balance.GetResourceCostCoinValue(_balance.CopyBuildingBuildCost(kind));
    }

    public bool IsBuildingUnlocked(BuildingKind kind)
    {
        return _balance.IsBuildingUnlocked(kind);
    }

    public bool CanPlaceBuilding(BuildingKind kind, Int2 position)
    {
        // An empty failure string means placement is allowed.
        return GetBuildingPlacementFailure(kind, position).Length == 0;
    }

    /// <summary>
    /// Checks run in this order and the first failure wins: roads are refused, then locked kinds,
    /// then an unaffordable cost, then the footprint. A building that is both locked and too costly
    /// therefore reports only the lock.
    /// </summary>
    public string GetBuildingPlacementFailure(BuildingKind kind, Int2 position)
    {
        if (kind == BuildingKind.Road)
        {
            return "Roads use the road tool.";
        }

        if (!_balance.IsBuildingUnlocked(kind))
        {
            return $"{kind} is not unlocked yet.";
        }

        var cost = GetBuildCost(kind);
        if (TreasuryCoins < cost)
        {
            // The cost is floored for display, so a cost of 12.7 shows as "Need 12 coins." while
            // the comparison above uses the exact value.
            return $"Need {cost.FloorToInt()} coins.";
        }

        return GetFootprintPlacementFailure(kind, position);
    }

    public bool CanPlaceRoad(Int2 position)
    {
        // A road tile must be free of buildings, existing roads and the trade artery. No cost or
        // unlock check is made here.
        return FindAtPosition(position) == null && !HasRoad(position) && !HasTradeArtery(position);
    }

    public int GetFootprintWidth(BuildingKind kind)
    {
        return _balance.GetFootprintWidth(kind);
    }

    public int GetFootprintHeight(BuildingKind kind)
    {
        return _balance.GetFootprintHeight(kind);
    }

    /// <summary>
    /// Returns zero for a missing building, a hut at MaxHomeLevel, or a kind that cannot be
    /// upgraded by hand or is at its maximum manual level. Zero therefore also means "not
    /// upgradable", so callers should use CanUpgradeBuilding rather than test for a free upgrade.
    /// </summary>
    public Fix GetUpgradeCost(int buildingId)
    {
        var building = FindByIdOrNull(buildingId);
        if (building == null)
        {
            return Fix.Zero;
        }

        if (building.Kind == BuildingKind.Hut)
        {
            if (building.Level >= _balance.MaxHomeLevel)
            {
                return Fix.Zero;
            }

            // For huts, the cost comes from the home-level table entry for the current level, not
            // the next one.
            return _balance.GetResourceCostCoinValue(_balance.GetHomeLevel(building.Level).UpgradeCost);
        }

        if (!_balance.CanManuallyUpgrade(building.Kind) || building.Level >= _balance.GetMaxManualBuildingLevel(building.Kind))
        {
            return Fix.Zero;
        }

        return _balance.GetResourceCostCoinValue(_balance.CopyBuildingUpgradeCost(building.Kind, building.Level));
    }

    /// <summary>
    /// Unlike GetUpgradeCost, this also refuses burning or ruined buildings, and it requires the
    /// treasury to cover the cost. The hut branch does not consult CanManuallyUpgrade.
    /// </summary>
    public bool CanUpgradeBuilding(int buildingId)
    {
        var building = FindByIdOrNull(buildingId);
        if (building == null || building.IsBurning || building.IsRuined)
        {
            return false;
        }

        if (building.Kind == BuildingKind.Hut)
        {
            return building.Level < _balance.MaxHomeLevel && TreasuryCoins >= GetUpgradeCost(buildingId);
        }

        return _balance.CanManuallyUpgrade(building.Kind)
            && building.Level < _balance.GetMaxManualBuildingLevel(building.Kind)
            && TreasuryCoins >= GetUpgradeCost(buildingId);
    }

    /// <summary>
    /// Builds the Russian-language upgrade preview shown to the player. It returns an empty string
    /// for an unknown id and a maximum-level message when no upgrade is possible.
    /// </summary>
    public string GetUpgradeEffectText(int buildingId)
    {
        var building = FindByIdOrNull(buildingId);
        if (building == null)
        {
            return string.Empty;
        }

        if (building.Kind == BuildingKind.Hut)
        {
            if (building.Level >= _balance.MaxHomeLevel)
            {
                return "максимальный уровень жилья";
            }

            // A hut's preview compares home capacity at the current level with the next level.
            var from = _balance.GetHomeLevel(building.Level).Capacity;
            var to = _balance.GetHomeLevel(building.Level + 1).Capacity;
            return $"вместимость {from}->{to}";
        }

        if (!_balance.CanManuallyUpgrade(building.Kind) || building.Level >= _balance.GetMaxManualBuildingLevel(building.Kind))
        {
            return "максимальный уровень здания";
        }

        var nextLevel = building.Level + 1;
        var nextWorkers = _balance.GetWorkerSlotsForLevel(building.Kind, nextLevel);
        // Speed is shown only for the next level, while workers and storage are shown as current
        // -> next.
        var nextSpeed = _balance.GetManualProductionSpeedPercent(building.Kind, nextLevel);
        var nextStorage = _balance.GetStorageCapacityForLevel(building.Kind, nextLevel);
        if (building.Kind == BuildingKind.TownHall)
        {
            // The town hall preview also shows courtier capacity, taking the current value from
            // the building and the next from the level-based helper.
            return $"придворные {GetTownHallCourtierCapacity(building)}->{GetTownHallCourtierCapacityForLevel(nextLevel)}, рабочие {building.WorkerSlots}->{nextWorkers}, склад {building.StorageCapacity}->{nextStorage}";
        }

        return $"рабочие {building.WorkerSlots}->{nextWorkers}, скорость {nextSpeed}%, склад {building.StorageCapacity}->{nextStorage}";
    }

    /// <summary>
    /// Checks run in a fixed order and return the first Russian message that applies: the unit is
    /// known and available, a barracks is usable, enough free adults exist, the treasury covers the
    /// cost, a road-connected storage exists, and that storage holds the per-unit inputs times the
    /// count. An empty string means training can proceed.
    /// </summary>
    public string GetTrainUnitFailure(string unitId, int count)
    {
        // A count of zero or less gets the same message as a locked unit type.
        if (count <= 0 || !_balance.BattleUnits.TryGet(unitId, out var unit) || !IsBattleUnitAvailable(unitId))
        {
            return "Этот тип войск пока не открыт.";
        }

        if (!HasAvailableBarracks())
        {
            return "Нужны казармы с дорогой и тренером.";
        }

        var available = GetAvailableRecruitCount();
        if (available < count)
        {
            return "Нет свободных взрослых жителей: все работают или уже учатся. Построй дома или поставь низкий приоритет второстепенным зданиям.";
        }

        // The coin cost scales linearly, so a unit costing 15 coins trained three at a time needs
        // 45.
        var coinCost = unit.Cost * Fix.FromInt(count);
        if (TreasuryCoins < coinCost)
        {
            return $"В казне нужно {coinCost.FloorToInt()} монет.";
        }

        // Only the storage returned by FindOptional is checked, both for its road link and for its
        // stock.
        var storage = FindOptional(BuildingKind.Storage);
        if (storage == null || !IsBuildingRoadConnected(storage))
        {
            return "Нужен склад, соединённый дорогой.";
        }

        // The resource cost array is indexed by ResourceId ordinal, which is why the index is cast
        // back to a ResourceId below.
        var inputs = unit.CopyResourceCost();
        for (var index = 0; index < inputs.Length; index++)
        {
            // The per-unit input times the count, with overflow throwing. For example, 2 wood per
            // unit for 3 units needs 6, and a storage holding 5 wood returns the shortage message.
            // Entries of zero or less are skipped.
            var needed = checked(inputs[index] * count);
            if (needed <= 0)
            {
                continue;
            }

            var resource = (ResourceId)index;
            if (storage.Get(resource) < needed)
            {
                return $"На складе не хватает {resource}: нужно {needed}.";
            }
        }

        return string.Empty;
    }

    public bool CanTrainUnit(string unitId, int count)
    {
        return GetTrainUnitFailure(unitId, count).Length == 0;
    }

    /// <summary>
    /// Any existing building except the town hall may be demolished, including burning or ruined
    /// ones.
    /// </summary>
    public bool CanDemolishBuilding(int buildingId)
    {
        var building = FindByIdOrNull(buildingId);
        return building != null && building.Kind != BuildingKind.TownHall;
    }

    /// <summary>
    /// Scans the huts that are not burning or ruined and still have immigration capacity. It
    /// records whether any exist, whether any is road-connected, and whether a road-connected one
    /// is water-covered. The candidate is the first eligible hut unless a road-connected,
    /// water-covered one is found, which replaces it and ends the scan.
    /// </summary>
    public SimPopulationGrowthStatus GetPopulationGrowthStatus()
    {
        var hasImmigrationHut = false;
        var hasRoadConnectedImmigrationHut = false;
        var hasWaterCoveredImmigrationHut = false;
        var candidateHutId = 0;

        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (building.Kind != BuildingKind.Hut || building.IsBurning || building.IsRuined || !HasImmigrationCapacity(building))
            {
                continue;
            }

            hasImmigrationHut = true;
            if (candidateHutId == 0)
            {
                candidateHutId = building.Id;
            }

            // A hut without a road link is never checked for water, so the water flag depends on
            // road connection.
            if (!IsBuildingRoadConnected(building))
            {
                continue;
            }

            hasRoadConnectedImmigrationHut = true;
            if (IsWaterCovered(building))
            {
                hasWaterCoveredImmigrationHut = true;
                candidateHutId = building.Id;
                break;
            }
        }

        // Food, vacancy and water are reported to the caller as separate flags, but they do not
        // feed into canGrow.
        var foodAvailable = HasFoodForGrowth();
        var vacancyAvailable = TryFindVacancy(out _, out _);
        var tradeArteryConnected = IsTradeArteryConnected();
        var blockedByTradeArtery = _balance.IsImmigrationBlockedByTradeArtery(tradeArteryConnected);
        var noImmigrationHut = !hasImmigrationHut;
        // These flags nest: no road-connected hovel is reported only when an eligible hut exists,
        // and no water-covered hovel only when a road-connected one exists, so at most one of the
        // three holds.
        var noRoadConnectedHovel = hasImmigrationHut && !hasRoadConnectedImmigrationHut;
        var noWaterCoveredHovel = hasRoadConnectedImmigrationHut && !hasWaterCoveredImmigrationHut;
        // Growth needs only a road-connected eligible hut and no blocking by the trade artery, as
        // the balance decides from the artery's connection state.
        var canGrow = hasRoadConnectedImmigrationHut && !blockedByTradeArtery;

        return new SimPopulationGrowthStatus(
            canGrow,
            blockedByTradeArtery,
            noImmigrationHut,
            !foodAvailable,
            noWaterCoveredHovel,
            !vacancyAvailable,
            noRoadConnectedHovel,
            candidateHutId);
    }

    public bool IsRoadConnectedTile(Int2 tile)
    {
        // The connected-road list is refreshed before the linear search, so the answer reflects
        // the current roads.
        EnsureRoadConnectivity();
        return ContainsUnsortedTile(_connectedRoadTiles, tile);
    }

    public bool IsTradeArteryTile(Int2 tile)
    {
        return ContainsTile(_tradeArteryTiles, tile);
    }

    public bool IsTradeArteryConnected()
    {
        return TryGetTradeArteryConnectionTile(out _);
    }

    /// <summary>
    /// Returns the first connected road tile, in list order, that touches the artery. With no such
    /// tile the out value is default and the result is false.
    /// </summary>
    public bool TryGetTradeArteryConnectionTile(out Int2 connectionTile)
    {
        EnsureRoadConnectivity();
        for (var index = 0; index < _connectedRoadTiles.Count; index++)
        {
            var tile = _connectedRoadTiles[index];
            if (HasAdjacentTradeArtery(tile))
            {
                connectionTile = tile;
                return true;
            }
        }

        connectionTile = default;
        return false;
    }

    /// <summary>
    /// The town hall always counts as connected. Without a town hall nothing else does, and that
    /// answer is returned before the cache is touched.
    /// </summary>
    public bool IsBuildingRoadConnected(SimBuilding building)
    {
        if (building.Kind == BuildingKind.TownHall)
        {
            return true;
        }

        if (FindOptional(BuildingKind.TownHall) == null)
        {
            return false;
        }

        // The cache is stamped with the road version it was built under; any change to that
        // version clears every cached answer before the lookup.
        if (_buildingRoadConnectivityCacheVersion != _roadVersion)
        {
            _buildingRoadConnectivityCache.Clear();
            _buildingRoadConnectivityCacheVersion = _roadVersion;
        }

        if (TryGetCachedBuildingRoadConnectivity(building.Id, out var cached))
        {
            return cached;
        }

        // Connection is decided through road tiles next to the building. A building with no
        // adjacent road is cached as unconnected without refreshing the network.
        var adjacentTiles = new List<Int2>();
        CollectAdjacentRoadTiles(building, adjacentTiles);
        if (adjacentTiles.Count == 0)
        {
            CacheBuildingRoadConnectivity(building.Id, false);
            return false;
        }

        // The connected list is refreshed only when some adjacent road exists; if the list is
        // empty, nothing can match.
        EnsureRoadConnectivity();
        if (_connectedRoadTiles.Count == 0)
        {
            CacheBuildingRoadConnectivity(building.Id, false);
            return false;
        }

        // The first adjacent tile found in the connected list settles the answer as true. Both
        // true and false results are cached under the building id.
        for (var index = 0; index < adjacentTiles.Count; index++)
        {
            if (ContainsUnsortedTile(_connectedRoadTiles, adjacentTiles[index]))
            {
                CacheBuildingRoadConnectivity(building.Id, true);
                return true;
            }
        }

        CacheBuildingRoadConnectivity(building.Id, false);
        return false;
    }

    /// <summary>
    /// Only huts can need water, and whether they do depends on the needs entry for the hut's
    /// current home level.
    /// </summary>
    public bool DoesBuildingNeedWater(SimBuilding building)
    {
        if (building.Kind != BuildingKind.Hut)
        {
            return false;
        }

        return _balance.GetHomeLevel(building.Level).Needs.Water;
    }

    public bool IsWaterCovered(SimBuilding building)
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            var well = _buildings[index];
            if (!IsActiveWaterWell(well))
            {
                continue;
            }

            // Compares squared distances, so there is no square root: with a radius of 3 the limit
            // is 9. Only the two Position values are compared, not the buildings' footprints.
            if (DistanceSquared(well.Position, building.Position) <= _balance.GetServiceRadius(BuildingKind.Well) * _balance.GetServiceRadius(BuildingKind.Well))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// For each active well, scans the square of side 2 * radius + 1 around it and keeps the tiles
    /// within the squared radius. Tiles covered by several wells appear in each well's list.
    /// </summary>
    public SimWaterCoverage[] GetWaterCoverages()
    {
        var coverages = new List<SimWaterCoverage>();
        for (var index = 0; index < _buildings.Count; index++)
        {
            var well = _buildings[index];
            if (!IsActiveWaterWell(well))
            {
                continue;
            }

            var radius = _balance.GetServiceRadius(BuildingKind.Well);
            var tiles = new List<Int2>();
            for (var x = well.Position.X - radius; x <= well.Position.X + radius; x++)
            {
                for (var y = well.Position.Y - radius; y <= well.Position.Y + radius; y++)
                {
                    var tile = new Int2(x, y);
                    if (DistanceSquared(well.Position, tile) <= radius * radius)
                    {
                        tiles.Add(tile);
                    }
                }
            }

            coverages.Add(new SimWaterCoverage(well.Id, radius, tiles.ToArray()));
        }

        return coverages.ToArray();
    }

    /// <summary>
    /// Read models come back in the same order as the internal building list.
    /// </summary>
    public SimBuildingReadModel[] GetBuildingReadModels()
    {
        var models = new SimBuildingReadModel[_buildings.Count];
        for (var index = 0; index < _buildings.Count; index++)
        {
            models[index] = CreateBuildingReadModel(_buildings[index]);
        }

        return models;
    }

    public SimBuildingReadModel? GetBuildingReadModel(int buildingId)
    {
        var building = FindByIdOrNull(buildingId);
        return building == null ? null : CreateBuildingReadModel(building);
    }

    /// <summary>
    /// Gathers one building's display state. Cycle progress is taken from the global tick, not from
    /// the building's own state. The expected rate is output per minute at full staffing, and the
    /// actual rate scales that by staffing and is zero unless the status is Ok or Understaffed.
    /// </summary>
    private SimBuildingReadModel CreateBuildingReadModel(SimBuilding building)
    {
        var cycleTicks = GetProductionCycleTicks(building);
        var outputs = GetRecipeOutputs(building.Kind);
        // Progress is Tick modulo the cycle over the cycle; with a 40-tick cycle at tick 130 it is
        // 10/40 = 0.25. Non-producing kinds have a cycle of 0 and show zero.
        var progress = cycleTicks > 0 ? Fix.FromRatio(Tick % cycleTicks, cycleTicks) : Fix.Zero;
        var assigned = CountAssignedWorkers(building.Id);
        var residents = building.Kind == BuildingKind.Hut ? CountCitizensInHome(building.Id) : 0;
        var homeCapacity = building.Kind == BuildingKind.Hut ? _balance.GetHomeLevel(building.Level).Capacity : 0;
        var expectedRate = cycleTicks > 0 ? Fix.FromRatio(SumResourceAmounts(outputs) * TicksPerMinute, cycleTicks) : Fix.Zero;
        // The actual rate is the expected rate times min(assigned, slots) / slots, with slots
        // floored at 1. With 3 slots and 2 workers it is two thirds of expected. With 0 slots, one
        // worker gives the full rate and none gives zero.
        var actualRate = building.Status is SimBuildingStatus.Ok or SimBuildingStatus.Understaffed
            && cycleTicks > 0
            ? Fix.FromRatio(SumResourceAmounts(outputs) * TicksPerMinute * Math.Min(assigned, Math.Max(1, building.WorkerSlots)), cycleTicks * Math.Max(1, building.WorkerSlots))
            : Fix.Zero;

        return new SimBuildingReadModel(
            building.Id,
            building.Kind,
            building.Level,
            building.Position,
            building.Status,
            building.Priority,
            IsBuildingRoadConnected(building),
            DoesBuildingNeedWater(building),
            IsWaterCovered(building),
            ComputeUpgradeProgress(building),
            progress,
            actualRate,
            expectedRate,
            assigned,
            building.WorkerSlots,
            residents,
            homeCapacity,
            building.UsedStorage,
            building.StorageCapacity,
            GetStocks(building),
            GetRecipeInputs(building.Kind),
            outputs);
    }

    /// <summary>
    /// Defined only for huts below the maximum level when the stable-tick requirement is positive.
    /// Satisfied ticks are clamped to the requirement, so with a requirement of 300, 150 ticks
    /// gives 0.5 and 450 ticks gives 1.
    /// </summary>
    private Fix ComputeUpgradeProgress(SimBuilding building)
    {
        if (building.Kind != BuildingKind.Hut || building.Level >= _balance.MaxHomeLevel || _balance.HomeUpgradeStableTicks <= 0)
        {
            return Fix.Zero;
        }

        var ticks = Math.Min(building.NeedsSatisfiedTicks, _balance.HomeUpgradeStableTicks);
        return Fix.FromRatio(ticks, _balance.HomeUpgradeStableTicks);
    }

    /// <summary>
    /// Adds the amounts with overflow checking; an empty array gives 0.
    /// </summary>
    private static int SumResourceAmounts(SimResourceAmount[] amounts)
    {
        var total = 0;
        for (var index = 0; index < amounts.Length; index++)
        {
            total = checked(total + amounts[index].Amount);
        }

        return total;
    }

    /// <summary>
    /// Makes two passes over the resource ordinals, 0 up to ResourceIds.Count: one to size the
    /// array and one to fill it. Only positive stocks appear, in ordinal order.
    /// </summary>
    private static SimResourceAmount[] GetStocks(SimBuilding building)
    {
        var count = 0;
        for (var resourceIndex = 0; resourceIndex < ResourceIds.Count; resourceIndex++)
        {
            if (building.Get((ResourceId)resourceIndex) > 0)
            {
                count++;
            }
        }

        var stocks = new SimResourceAmount[count];
        var target = 0;
        for (var resourceIndex = 0; resourceIndex < ResourceIds.Count; resourceIndex++)
        {
            var amount = building.Get((ResourceId)resourceIndex);
            if (amount > 0)
            {
                stocks[target] = new SimResourceAmount((ResourceId)resourceIndex, amount);
                target++;
            }
        }

        return stocks;
    }

    /// <summary>
    /// Divides the base cycle by the speed percent (the level's manual speed plus the cyber economy
    /// bonus) using integer arithmetic. A base of 60 at 150% gives 40 ticks. Speed is floored at 1%
    /// and the result at 1 tick, so a base of 2 at 300% gives 1, not 0.
    /// </summary>
    private int GetProductionCycleTicks(SimBuilding building)
    {
        var baseTicks = GetBaseProductionCycleTicks(building.Kind);
        if (baseTicks <= 0)
        {
            return 0;
        }

        var speedPercent = _balance.GetManualProductionSpeedPercent(building.Kind, building.Level) + GetCyberEconomyBonusPercent();
        return Math.Max(1, baseTicks * 100 / Math.Max(1, speedPercent));
    }

    /// <summary>
    /// Same scaling as the overload above, but the caller supplies the base ticks instead of
    /// looking them up by kind.
    /// </summary>
    private int GetProductionCycleTicks(SimBuilding building, int baseTicks)
    {
        if (baseTicks <= 0)
        {
            return 0;
        }

        var speedPercent = _balance.GetManualProductionSpeedPercent(building.Kind, building.Level) + GetCyberEconomyBonusPercent();
        return Math.Max(1, baseTicks * 100 / Math.Max(1, speedPercent));
    }

    /// <summary>
    /// Kinds not listed have a base of 0, which makes them non-producers for cycle progress and
    /// rates.
    /// </summary>
    private int GetBaseProductionCycleTicks(BuildingKind kind)
    {
        return kind switch
        {
            BuildingKind.Field => _balance.WheatCycleTicks,
            BuildingKind.ForagerCamp => _balance.BerriesCycleTicks,
            BuildingKind.Woodcutter => _balance.WoodCycleTicks,
            BuildingKind.StonePit => _balance.StoneCycleTicks,
            BuildingKind.CopperMine => _balance.CopperCycleTicks,
            BuildingKind.TinMine => _balance.TinCycleTicks,
            BuildingKind.ClayPit => _balance.ClayCycleTicks,
            BuildingKind.PotteryWorkshop => _balance.PotteryCycleTicks,
            BuildingKind.IronMine => _balance.IronCycleTicks,
            BuildingKind.CoalMine => _balance.CoalCycleTicks,
            BuildingKind.SteelForge => _balance.SteelCycleTicks,
            BuildingKind.FlaxField => _balance.FlaxCycleTicks,
            BuildingKind.Weaver => _balance.ClothCycleTicks,
            BuildingKind.PartsWorkshop => _balance.MachinePartsCycleTicks,
            BuildingKind.MachineFactory => _balance.MachinesCycleTicks,
            BuildingKind.ApplianceWorkshop => _balance.AppliancesCycleTicks,
            BuildingKind.OilWell => _balance.OilCycleTicks,
            BuildingKind.Refinery => _balance.FuelCycleTicks,
            BuildingKind.PowerPlant => _balance.ElectricityCycleTicks,
            BuildingKind.ElectronicsFactory => _balance.ElectronicsCycleTicks,
            BuildingKind.SiliconMine => _balance.SiliconCycleTicks,
            BuildingKind.ChipFab => _balance.ChipsCycleTicks,
            BuildingKind.DataCenter => _balance.DataCycleTicks,
            BuildingKind.AiCore => _balance.AiCoreCycleTicks,
            BuildingKind.Spaceport => _balance.SpacecraftCycleTicks,
            BuildingKind.Mill => _balance.FlourCycleTicks,
            BuildingKind.Bakery => _balance.BreadCycleTicks,
            BuildingKind.Toolmaker => _balance.ToolsCycleTicks,
            BuildingKind.BronzeSmelter => _balance.BronzeCycleTicks,
            _ => 0
        };
    }

    /// <summary>
    /// Inputs consumed per production cycle. Raw producers and unlisted kinds get an empty array,
    /// which the read model shows as no inputs.
    /// </summary>
    private static SimResourceAmount[] GetRecipeInputs(BuildingKind kind)
    {
        return kind switch
        {
            BuildingKind.Mill => new[] { new SimResourceAmount(ResourceId.Wheat, 1) },
            BuildingKind.Bakery => new[] { new SimResourceAmount(ResourceId.Flour, 2), new SimResourceAmount(ResourceId.Wood, 1) },
            BuildingKind.Toolmaker => new[] { new SimResourceAmount(ResourceId.Wood, 1), new SimResourceAmount(ResourceId.Stone, 1) },
            BuildingKind.BronzeSmelter => GetBronzeInputs(),
            BuildingKind.PotteryWorkshop => GetPotteryInputs(),
            BuildingKind.SteelForge => GetSteelInputs(),
            BuildingKind.Weaver => GetClothInputs(),
            BuildingKind.PartsWorkshop => GetMachinePartsInputs(),
            BuildingKind.MachineFactory => GetMachinesInputs(),
            BuildingKind.ApplianceWorkshop => GetAppliancesInputs(),
            BuildingKind.Refinery => GetFuelInputs(),
            BuildingKind.PowerPlant => GetElectricityInputs(),
            BuildingKind.ElectronicsFactory => GetElectronicsInputs(),
            BuildingKind.ChipFab => GetChipsInputs(),
            BuildingKind.DataCenter => GetDataInputs(),
            BuildingKind.AiCore => GetAiCoreInputs(),
            BuildingKind.Spaceport => GetSpacecraftInputs(),
            _ => Array.Empty<SimResourceAmount>()
        };
    }

    /// <summary>
    /// Outputs made per cycle. SumResourceAmounts over these gives the per-cycle figure used in the
    /// rates, for example 2 for the bakery's bread.
    /// </summary>
    private static SimResourceAmount[] GetRecipeOutputs(BuildingKind kind)
    {
        return kind switch
        {
            BuildingKind.Field => new[] { new SimResourceAmount(ResourceId.Wheat, 1) },
            BuildingKind.ForagerCamp => new[] { new SimResourceAmount(ResourceId.Berries, 1) },
            BuildingKind.Woodcutter => new[] { new SimResourceAmount(ResourceId.Wood, 1) },
            BuildingKind.StonePit => new[] { new SimResourceAmount(ResourceId.Stone, 1) },
            BuildingKind.CopperMine => new[] { new SimResourceAmount(ResourceId.Copper, 1) },
            BuildingKind.TinMine => new[] { new SimResourceAmount(ResourceId.Tin, 1) },
            BuildingKind.ClayPit => new[] { new SimResourceAmount(ResourceId.Clay, 1) },
            BuildingKind.IronMine => new[] { new SimResourceAmount(ResourceId.Iron, 1) },
            BuildingKind.CoalMine => new[] { new SimResourceAmount(ResourceId.Coal, 1) },
            BuildingKind.FlaxField => new[] { new SimResourceAmount(ResourceId.Flax, 1) },
            BuildingKind.Mill => new[] { new SimResourceAmount(ResourceId.Flour, 1) },
            BuildingKind.Bakery => new[] { new SimResourceAmount(ResourceId.Bread, 2) },
            BuildingKind.Toolmaker => new[] { new SimResourceAmount(ResourceId.Tools, 1) },
            BuildingKind.BronzeSmelter => GetBronzeOutputs(),
            BuildingKind.PotteryWorkshop => GetPotteryOutputs(),
            BuildingKind.SteelForge => GetSteelOutputs(),
            BuildingKind.Weaver => GetClothOutputs(),
            BuildingKind.PartsWorkshop => GetMachinePartsOutputs(),
            BuildingKind.MachineFactory => GetMachinesOutputs(),
            BuildingKind.ApplianceWorkshop => GetAppliancesOutputs(),
            BuildingKind.OilWell => new[] { new SimResourceAmount(ResourceId.Oil, 1) },
            BuildingKind.Refinery => GetFuelOutputs(),
            BuildingKind.PowerPlant => GetElectricityOutputs(),
            BuildingKind.ElectronicsFactory => GetElectronicsOutputs(),
            BuildingKind.SiliconMine => new[] { new SimResourceAmount(ResourceId.Silicon, 1) },
            BuildingKind.ChipFab => GetChipsOutputs(),
            BuildingKind.DataCenter => GetDataOutputs(),
            BuildingKind.AiCore => GetAiCoreOutputs(),
            BuildingKind.Spaceport => GetSpacecraftOutputs(),
            _ => Array.Empty<SimResourceAmount>()
        };
    }

    /// <summary>
    /// Each helper returns a new array on every call, so callers can modify the result without
    /// affecting later calls.
    /// </summary>
    private static SimResourceAmount[] GetBronzeInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Copper, 1), new SimResourceAmount(ResourceId.Tin, 1), new SimResourceAmount(ResourceId.Wood, 1) };
    }

    private static SimResourceAmount[] GetBronzeOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Bronze, 1) };
    }

    private static SimResourceAmount[] GetPotteryInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Clay, 1), new SimResourceAmount(ResourceId.Wood, 1) };
    }

    private static SimResourceAmount[] GetPotteryOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Pottery, 1) };
    }

    /// <summary>
    /// Steel is the one metal recipe that doubles its output: one iron and one coal make two steel.
    /// </summary>
    private static SimResourceAmount[] GetSteelInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Iron, 1), new SimResourceAmount(ResourceId.Coal, 1) };
    }

    private static SimResourceAmount[] GetSteelOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Steel, 2) };
    }

    private static SimResourceAmount[] GetClothInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Flax, 1) };
    }

    private static SimResourceAmount[] GetClothOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Cloth, 1) };
    }

    /// <summary>
    /// Parts take steel and coal and yield two, and machines below use two of those parts per
    /// cycle.
    /// </summary>
    private static SimResourceAmount[] GetMachinePartsInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Steel, 1), new SimResourceAmount(ResourceId.Coal, 1) };
    }

    private static SimResourceAmount[] GetMachinePartsOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.MachineParts, 2) };
    }

    private static SimResourceAmount[] GetMachinesInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.MachineParts, 2), new SimResourceAmount(ResourceId.Steel, 1), new SimResourceAmount(ResourceId.Coal, 1) };
    }

    private static SimResourceAmount[] GetMachinesOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Machines, 1) };
    }

    /// <summary>
    /// Appliances draw on steel tools and cloth as well as machine parts.
    /// </summary>
    private static SimResourceAmount[] GetAppliancesInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.MachineParts, 1), new SimResourceAmount(ResourceId.SteelTools, 1), new SimResourceAmount(ResourceId.Cloth, 1) };
    }

    private static SimResourceAmount[] GetAppliancesOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Appliances, 1) };
    }

    private static SimResourceAmount[] GetFuelInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Oil, 1) };
    }

    private static SimResourceAmount[] GetFuelOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Fuel, 1) };
    }

    /// <summary>
    /// Plastics come from oil one for one, the same ratio as fuel.
    /// </summary>
    private static SimResourceAmount[] GetPlasticsInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Oil, 1) };
    }

    private static SimResourceAmount[] GetPlasticsOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Plastics, 1) };
    }

    /// <summary>
    /// One fuel yields two electricity, which the electronics, chip, data and AI core recipes then
    /// consume.
    /// </summary>
    private static SimResourceAmount[] GetElectricityInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Fuel, 1) };
    }

    private static SimResourceAmount[] GetElectricityOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Electricity, 2) };
    }

    private static SimResourceAmount[] GetElectronicsInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Plastics, 1), new SimResourceAmount(ResourceId.MachineParts, 1), new SimResourceAmount(ResourceId.Electricity, 1) };
    }

    private static SimResourceAmount[] GetElectronicsOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Electronics, 1) };
    }

    private static SimResourceAmount[] GetChipsInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Silicon, 1), new SimResourceAmount(ResourceId.Plastics, 1), new SimResourceAmount(ResourceId.Electricity, 1) };
    }

    private static SimResourceAmount[] GetChipsOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Chips, 1) };
    }

    /// <summary>
    /// Data costs a chip and two electricity per unit, and the AI core below needs a chip, a unit
    /// of data and two more electricity.
    /// </summary>
    private static SimResourceAmount[] GetDataInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Chips, 1), new SimResourceAmount(ResourceId.Electricity, 2) };
    }

    private static SimResourceAmount[] GetDataOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Data, 1) };
    }

    private static SimResourceAmount[] GetAiCoreInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Chips, 1), new SimResourceAmount(ResourceId.Data, 1), new SimResourceAmount(ResourceId.Electricity, 2) };
    }

    private static SimResourceAmount[] GetAiCoreOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.AiCore, 1) };
    }
}
