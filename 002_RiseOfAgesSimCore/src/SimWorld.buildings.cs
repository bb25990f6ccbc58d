using System;
using System.Collections.Generic;

namespace RiseOfAges.SimCore;

/// <summary>
/// Buildings, roads and the trade artery: placement, upgrade, demolition, priorities and the road
/// network reachable from the town hall. Roads are tiles, not buildings, and cost nothing.
/// </summary>
public sealed partial class SimWorld
{
    /// <summary>
    /// The artery runs from here up to y = 28 along x = 28, so it passes the town's main east-west
    /// road at y = 2 and the connector road ending at (28, 2) joins it.
    /// </summary>
    private const int TradeArteryMinY = -28;

    /// <summary>
    /// Buildings keep one free tile between the sides of their footprints, so a road can pass
    /// between neighbours; footprints may still meet corner to corner.
    /// </summary>
    private const int BuildingGapTiles = 1;

    private readonly List<SimBuilding> _buildings = new List<SimBuilding>();
    private readonly List<Int2> _roadTiles = new List<Int2>();
    /// <summary>
    /// Lookup twin of _roadTiles; never iterated, so its order cannot reach the state or the hash.
    /// </summary>
    private readonly HashSet<Int2> _roadTileSet = new HashSet<Int2>();
    private readonly List<Int2> _tradeArteryTiles = new List<Int2>();
    private readonly List<Int2> _connectedRoadTiles = new List<Int2>();
    private readonly Dictionary<int, bool> _buildingRoadConnectivityCache = new Dictionary<int, bool>();
    private int _nextBuildingId = 1;
    private int _roadVersion;
    private int _connectedRoadTilesVersion = -1;
    private int _buildingRoadConnectivityCacheVersion;

    public IReadOnlyList<SimBuilding> Buildings => _buildings;

    public IReadOnlyList<Int2> RoadTiles => _roadTiles;

    public IReadOnlyList<Int2> TradeArteryTiles => _tradeArteryTiles;

    /// <summary>
    /// Storage, slots and caps come from the balance for the given level. Only homes carry fire
    /// and sickness limits (their level table has the burning time, their needs the firewatch and
    /// healer); a limit of 0 keeps every other building out of the risk. The fire limit gets a
    /// random extra within the balance's jitter, so homes placed together do not all catch fire on
    /// the same tick.
    /// </summary>
    private SimBuilding AddBuilding(BuildingKind kind, Int2 position, int level, int workerSlots)
    {
        var home = kind == BuildingKind.Hut;
        var fireJitter = home && _balance.FireRiskJitterTicks > 0 ? _prng.NextInt(0, _balance.FireRiskJitterTicks + 1) : 0;
        var building = new SimBuilding(
            _nextBuildingId,
            kind,
            position,
            level,
            workerSlots,
            _balance.GetStorageCapacityForLevel(kind, level),
            _balance.CopyResourceStorageCapacitiesForLevel(kind, level),
            home ? checked(_balance.FireRiskGraceTicks + fireJitter) : 0,
            home ? _balance.SicknessGraceTicks : 0);
        _nextBuildingId++;
        _buildings.Add(building);
        _roadVersion++;
        return building;
    }

    /// <summary>
    /// The placement rules are exactly those the player is shown by GetBuildingPlacementFailure;
    /// the coin cost is paid from the treasury. The requested level is kept within the kind's own
    /// maximum.
    /// </summary>
    private bool ApplyPlaceBuilding(SimCommand command)
    {
        var kind = command.BuildingKind;
        if (GetBuildingPlacementFailure(kind, command.Position).Length > 0 || !TrySpendCoins(GetBuildCost(kind)))
        {
            return false;
        }

        var maxLevel = kind == BuildingKind.Hut
            ? _balance.MaxHomeLevel
            : _balance.CanManuallyUpgrade(kind) ? _balance.GetMaxManualBuildingLevel(kind) : 1;
        var level = Math.Max(1, Math.Min(command.Level, maxLevel));
        AddBuilding(kind, command.Position, level, _balance.GetWorkerSlotsForLevel(kind, level));
        return true;
    }

    /// <summary>
    /// Huts move up the home-level table, whose capacity the citizens read from the level; every
    /// other kind takes the next manual level's slots and storage, which only ever grow.
    /// </summary>
    private bool ApplyUpgradeBuilding(SimCommand command)
    {
        var building = FindByIdOrNull(command.BuildingId);
        if (building == null || !CanUpgradeBuilding(building.Id) || !TrySpendCoins(GetUpgradeCost(building.Id)))
        {
            return false;
        }

        if (building.Kind == BuildingKind.Hut)
        {
            building.Upgrade();
            return true;
        }

        var nextLevel = building.Level + 1;
        building.Upgrade(
            _balance.GetWorkerSlotsForLevel(building.Kind, nextLevel),
            Math.Max(building.StorageCapacity, _balance.GetStorageCapacityForLevel(building.Kind, nextLevel)),
            _balance.CopyResourceStorageCapacitiesForLevel(building.Kind, nextLevel));
        return true;
    }

    /// <summary>
    /// Removes the building with everything that points at it: its workers lose the job, its
    /// residents leave the city (a citizen's home cannot change), and carriers and walkers to or
    /// from it vanish with their cargo. Stock inside is lost, as nothing refunds a demolition.
    /// </summary>
    private bool ApplyDemolishBuilding(SimCommand command)
    {
        if (!CanDemolishBuilding(command.BuildingId))
        {
            return false;
        }

        var building = FindByIdOrNull(command.BuildingId)!;
        var id = building.Id;
        _buildings.Remove(building);
        for (var index = _citizens.Count - 1; index >= 0; index--)
        {
            var citizen = _citizens[index];
            if (citizen.HomeBuildingId == id)
            {
                RemoveCitizenAt(index);
                _emigrationCount++;
            }
            else if (citizen.WorkBuildingId == id)
            {
                UnassignCitizenWork(citizen.Id);
            }
        }

        _logisticsJobs.RemoveAll(job => job.FromBuildingId == id || job.ToBuildingId == id);
        _serviceWalkers.RemoveAll(walker => walker.FromBuildingId == id || walker.TargetBuildingId == id);
        _roadVersion++;
        return true;
    }

    /// <summary>
    /// Lays the L-shaped path the client draws: along the start row to the end column, then along
    /// that column to the end. Tiles already road are reused and artery tiles are allowed only at
    /// the two ends, where they join the artery without being stored as road. A path crossing a
    /// building, or running along the artery, is rejected whole.
    /// </summary>
    private bool ApplyPlaceRoad(SimCommand command)
    {
        var from = command.Position;
        var to = command.EndPosition;
        var path = CollectRoadPath(from, to);
        for (var index = 0; index < path.Count; index++)
        {
            var tile = path[index];
            if (HasTradeArtery(tile) ? !tile.Equals(from) && !tile.Equals(to) : FindAtPosition(tile) != null)
            {
                return false;
            }
        }

        for (var index = 0; index < path.Count; index++)
        {
            var tile = path[index];
            if (!HasTradeArtery(tile) && _roadTileSet.Add(tile))
            {
                _roadTiles.Add(tile);
                _roadVersion++;
            }
        }

        return true;
    }

    private static List<Int2> CollectRoadPath(Int2 from, Int2 to)
    {
        var path = new List<Int2>();
        var stepX = from.X <= to.X ? 1 : -1;
        for (var x = from.X; ; x += stepX)
        {
            path.Add(new Int2(x, from.Y));
            if (x == to.X)
            {
                break;
            }
        }

        var stepY = from.Y <= to.Y ? 1 : -1;
        for (var y = from.Y; y != to.Y;)
        {
            y += stepY;
            path.Add(new Int2(to.X, y));
        }

        return path;
    }

    /// <summary>
    /// The priority rides in Count; values outside the enum are rejected rather than stored.
    /// </summary>
    private bool ApplySetBuildingPriority(SimCommand command)
    {
        var building = FindByIdOrNull(command.BuildingId);
        if (building == null || !Enum.IsDefined(typeof(SimBuildingPriority), command.Count))
        {
            return false;
        }

        building.SetPriority((SimBuildingPriority)command.Count);
        return true;
    }

    /// <summary>
    /// The footprint rules in the order the player reads them: a road or the artery under the
    /// footprint, then another building's footprint, then the free tile each building keeps
    /// around it. The English texts are the ones the client translates.
    /// </summary>
    private string GetFootprintPlacementFailure(BuildingKind kind, Int2 position)
    {
        GetFootprintBounds(kind, position, out var minX, out var minY, out var maxX, out var maxY);
        for (var y = minY; y <= maxY; y++)
        {
            for (var x = minX; x <= maxX; x++)
            {
                var tile = new Int2(x, y);
                if (HasRoad(tile) || HasTradeArtery(tile))
                {
                    return $"Blocked: footprint crosses road at {tile}.";
                }
            }
        }

        for (var gap = 0; gap <= BuildingGapTiles; gap += BuildingGapTiles)
        {
            for (var index = 0; index < _buildings.Count; index++)
            {
                var other = _buildings[index];
                GetFootprintBounds(other.Kind, other.Position, out var otherMinX, out var otherMinY, out var otherMaxX, out var otherMaxY);
                var acrossX = minX - gap <= otherMaxX && otherMinX <= maxX + gap && minY <= otherMaxY && otherMinY <= maxY;
                var acrossY = minX <= otherMaxX && otherMinX <= maxX && minY - gap <= otherMaxY && otherMinY <= maxY + gap;
                if (acrossX || acrossY)
                {
                    return gap == 0
                        ? $"Blocked: overlaps {other.Kind} #{other.Id}."
                        : $"Blocked: leave 1 tile gap from {other.Kind} #{other.Id}.";
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// The footprint is centred on the position with the extra tile of an even size on the
    /// negative side, the same box the client draws: width 4 at x = 0 covers -2..1.
    /// </summary>
    private void GetFootprintBounds(BuildingKind kind, Int2 position, out int minX, out int minY, out int maxX, out int maxY)
    {
        var width = Math.Max(1, _balance.GetFootprintWidth(kind));
        var height = Math.Max(1, _balance.GetFootprintHeight(kind));
        minX = position.X - (width / 2);
        minY = position.Y - (height / 2);
        maxX = minX + width - 1;
        maxY = minY + height - 1;
    }

    private bool FootprintContains(BuildingKind kind, Int2 position, Int2 tile)
    {
        GetFootprintBounds(kind, position, out var minX, out var minY, out var maxX, out var maxY);
        return tile.X >= minX && tile.X <= maxX && tile.Y >= minY && tile.Y <= maxY;
    }

    private bool HasRoad(Int2 tile)
    {
        return _roadTileSet.Contains(tile);
    }

    private bool HasTradeArtery(Int2 tile)
    {
        return ContainsTile(_tradeArteryTiles, tile);
    }

    private bool HasAdjacentTradeArtery(Int2 tile)
    {
        return HasTradeArtery(new Int2(tile.X + 1, tile.Y))
            || HasTradeArtery(new Int2(tile.X - 1, tile.Y))
            || HasTradeArtery(new Int2(tile.X, tile.Y + 1))
            || HasTradeArtery(new Int2(tile.X, tile.Y - 1));
    }

    /// <summary>
    /// Flood fill over road tiles from those touching the town hall, redone only when a road or
    /// building changed since the last fill. The list keeps fill order, which is why lookups in it
    /// use ContainsUnsortedTile.
    /// </summary>
    private void EnsureRoadConnectivity()
    {
        if (_connectedRoadTilesVersion == _roadVersion)
        {
            return;
        }

        _connectedRoadTilesVersion = _roadVersion;
        _connectedRoadTiles.Clear();
        var townHall = FindOptional(BuildingKind.TownHall);
        if (townHall == null)
        {
            return;
        }

        CollectAdjacentRoadTiles(townHall, _connectedRoadTiles);
        var reached = new HashSet<Int2>(_connectedRoadTiles);
        for (var index = 0; index < _connectedRoadTiles.Count; index++)
        {
            var tile = _connectedRoadTiles[index];
            ReachRoad(new Int2(tile.X + 1, tile.Y), reached);
            ReachRoad(new Int2(tile.X - 1, tile.Y), reached);
            ReachRoad(new Int2(tile.X, tile.Y + 1), reached);
            ReachRoad(new Int2(tile.X, tile.Y - 1), reached);
        }
    }

    private void ReachRoad(Int2 tile, HashSet<Int2> reached)
    {
        if (HasRoad(tile) && reached.Add(tile))
        {
            _connectedRoadTiles.Add(tile);
        }
    }

    /// <summary>
    /// Road tiles sharing an edge with the footprint, side by side along each edge; corners do
    /// not count, as a carrier cannot step in diagonally.
    /// </summary>
    private void CollectAdjacentRoadTiles(SimBuilding building, List<Int2> tiles)
    {
        GetFootprintBounds(building.Kind, building.Position, out var minX, out var minY, out var maxX, out var maxY);
        for (var x = minX; x <= maxX; x++)
        {
            AddIfRoad(new Int2(x, minY - 1), tiles);
            AddIfRoad(new Int2(x, maxY + 1), tiles);
        }

        for (var y = minY; y <= maxY; y++)
        {
            AddIfRoad(new Int2(minX - 1, y), tiles);
            AddIfRoad(new Int2(maxX + 1, y), tiles);
        }
    }

    private void AddIfRoad(Int2 tile, List<Int2> tiles)
    {
        if (HasRoad(tile))
        {
            tiles.Add(tile);
        }
    }

    private bool TryGetCachedBuildingRoadConnectivity(int buildingId, out bool connected)
    {
        return _buildingRoadConnectivityCache.TryGetValue(buildingId, out connected);
    }

    private void CacheBuildingRoadConnectivity(int buildingId, bool connected)
    {
        _buildingRoadConnectivityCache[buildingId] = connected;
    }

    private static bool ContainsUnsortedTile(List<Int2> tiles, Int2 tile)
    {
        for (var index = 0; index < tiles.Count; index++)
        {
            if (tiles[index].Equals(tile))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Binary search over a list sorted by X, then Y, as the artery is generated.
    /// </summary>
    private static bool ContainsTile(List<Int2> tiles, Int2 tile)
    {
        var low = 0;
        var high = tiles.Count - 1;
        while (low <= high)
        {
            var middle = low + ((high - low) / 2);
            var candidate = tiles[middle];
            var order = candidate.X != tile.X ? candidate.X.CompareTo(tile.X) : candidate.Y.CompareTo(tile.Y);
            if (order == 0)
            {
                return true;
            }

            if (order < 0)
            {
                low = middle + 1;
            }
            else
            {
                high = middle - 1;
            }
        }

        return false;
    }

    /// <summary>
    /// Steps along the grid the roads follow, which times every walk, march and cart.
    /// </summary>
    private static int TileSteps(Int2 a, Int2 b) => checked(Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y));

    private static int DistanceSquared(Int2 a, Int2 b)
    {
        var dx = a.X - b.X;
        var dy = a.Y - b.Y;
        return checked((dx * dx) + (dy * dy));
    }

    private SimBuildingSnapshot[] CaptureBuildingSnapshots()
    {
        var snapshots = new SimBuildingSnapshot[_buildings.Count];
        for (var index = 0; index < _buildings.Count; index++)
        {
            var b = _buildings[index];
            snapshots[index] = new SimBuildingSnapshot(
                b.Id, b.Kind, b.Position, b.Level, b.WorkerSlots, b.StorageCapacity, b.CopyResourceStorageCapacities(),
                b.Priority, b.Status, b.CopyInventory(), b.LastWaterTick, b.LastBreadTick, b.LastBerriesTick, b.LastMeatTick,
                b.LastHealerTick, b.LastFirewatchTick, b.NeedsSatisfiedTicks, b.NeedsFailedTicks, b.FireRiskTicks,
                b.SicknessRiskTicks, b.IsBurning, b.IsRuined, b.BurningTicks, b.FireRiskLimitTicks, b.SicknessRiskLimitTicks);
        }

        return snapshots;
    }

    /// <summary>
    /// Replaces buildings, roads and artery, and drops every connectivity cache so the next query
    /// recomputes from the restored tiles.
    /// </summary>
    private void RestoreBuildings(SimWorldSnapshot snapshot)
    {
        _buildings.Clear();
        foreach (var s in snapshot.Buildings)
        {
            _buildings.Add(new SimBuilding(
                s.Id, s.Kind, s.Position, s.Level, s.WorkerSlots, s.StorageCapacity, s.ResourceStorageCapacities, s.Priority,
                s.Status, s.Inventory, s.LastWaterTick, s.LastBreadTick, s.LastBerriesTick, s.LastMeatTick, s.LastHealerTick,
                s.LastFirewatchTick, s.NeedsSatisfiedTicks, s.NeedsFailedTicks, s.FireRiskTicks, s.SicknessRiskTicks, s.IsBurning,
                s.IsRuined, s.BurningTicks, s.FireRiskLimitTicks, s.SicknessRiskLimitTicks));
        }

        _nextBuildingId = snapshot.NextBuildingId;
        _roadTiles.Clear();
        _roadTileSet.Clear();
        foreach (var tile in snapshot.RoadTiles)
        {
            if (_roadTileSet.Add(tile))
            {
                _roadTiles.Add(tile);
            }
        }

        _tradeArteryTiles.Clear();
        _tradeArteryTiles.AddRange(snapshot.TradeArteryTiles);
        _roadVersion++;
        _connectedRoadTilesVersion = -1;
        _buildingRoadConnectivityCache.Clear();
    }
}
