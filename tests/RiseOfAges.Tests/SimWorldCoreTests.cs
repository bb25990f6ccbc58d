/*
 * Checks the basic building and road rules of SimWorld: placement cost and road connection, the
 * placement failures the player sees, upgrades, priorities and demolition. It also checks that a
 * snapshot round trip through the codec keeps the world hash. CreateTownWithRoads applies the
 * starter road grid in one tick, so every test starts from the same connected town. Commands are
 * queued and only act on the next AdvanceTicks, after which the treasury, the building list and
 * RejectedCommandCount are compared.
 */
using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldCoreTests
{
    private const ulong Seed = 42;

    private static SimWorld CreateTownWithRoads()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        // One tick applies the queued road grid before any test command is added.
        world.AdvanceTicks(1);
        return world;
    }

    private static SimBuilding At(SimWorld world, Int2 tile) => world.Buildings.Single(b => b.Position == tile);

    [Fact]
    public void BuildingsAndRoadsArePlacedAndConnectedToTheTownHall()
    {
        var world = CreateTownWithRoads();
        var treasury = world.TreasuryCoins;
        // Costs are read before placing, so the treasury must drop by exactly their sum.
        var cost = world.GetBuildCost(BuildingKind.Hut) + world.GetBuildCost(BuildingKind.Storage);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5)));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5)));
        // The connector is queued in the same tick as the two buildings.
        SimDeterminismChecks.EnqueueTradeArteryConnector(world, 0);
        world.AdvanceTicks(1);

        Assert.Equal(0, world.RejectedCommandCount);
        Assert.Equal(treasury - cost, world.TreasuryCoins);
        Assert.True(world.IsBuildingRoadConnected(At(world, new Int2(5, -5))));
        Assert.True(world.IsBuildingRoadConnected(At(world, new Int2(-6, 5))));
        // Both tiles are expected to be part of the connected road network.
        Assert.True(world.IsRoadConnectedTile(new Int2(2, -10)));
        Assert.True(world.IsRoadConnectedTile(new Int2(7, -3)));
        // The connector ends on the artery, which joins the network without becoming a road tile.
        Assert.True(world.IsTradeArteryConnected());
        Assert.DoesNotContain(new Int2(28, 2), world.RoadTiles);
        // RoadTiles must hold each tile only once.
        Assert.Equal(world.RoadTiles.Count, world.RoadTiles.Distinct().Count());
    }

    [Fact]
    public void PlacementsAndRoadsBreakingTheRulesAreRejectedWithTheShownReason()
    {
        var world = CreateTownWithRoads();
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5)));
        world.AdvanceTicks(1);
        // Road count before the failing commands, to show that rejected roads add no tiles.
        var roadsBefore = world.RoadTiles.Count;

        // Failure texts are computed without queuing anything; the new hut is building #2 in each
        // message.
        Assert.Equal($"Blocked: overlaps {BuildingKind.Hut} #2.", world.GetBuildingPlacementFailure(BuildingKind.Well, new Int2(5, -5)));
        Assert.Equal("Blocked: footprint crosses road at (2,-6).", world.GetBuildingPlacementFailure(BuildingKind.Hut, new Int2(3, -5)));
        Assert.Equal($"Blocked: leave 1 tile gap from {BuildingKind.Hut} #2.", world.GetBuildingPlacementFailure(BuildingKind.Well, new Int2(6, -5)));
        Assert.Equal("Blocked: footprint crosses road at (28,10).", world.GetBuildingPlacementFailure(BuildingKind.Well, new Int2(28, 10)));
        Assert.Equal("Roads use the road tool.", world.GetBuildingPlacementFailure(BuildingKind.Road, new Int2(9, 9)));
        // The same three placements are now queued as real commands, plus two roads, and all five
        // are expected to be refused.
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Well, new Int2(5, -5)));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(3, -5)));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Well, new Int2(6, -5)));
        // Roads may not cross a building or run along the artery.
        world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-4, 0), new Int2(4, 0)));
        world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(26, 5), new Int2(28, 9)));
        world.AdvanceTicks(1);

        // Three buildings and two roads are refused, only the town hall and the hut remain, and no
        // road tile is added.
        Assert.Equal(5, world.RejectedCommandCount);
        Assert.Equal(2, world.Buildings.Count);
        Assert.Equal(roadsBefore, world.RoadTiles.Count);
    }

    [Fact]
    public void BuildingsAreUpgradedReprioritisedAndDemolished()
    {
        var world = CreateTownWithRoads();
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5)));
        world.AdvanceTicks(1);
        var storage = At(world, new Int2(-6, 5));
        var treasury = world.TreasuryCoins;
        // The upgrade cost is read before the upgrade so the treasury change can be matched.
        var cost = world.GetUpgradeCost(storage.Id);
        world.EnqueueCommand(SimCommand.UpgradeBuilding(storage.Id));
        world.EnqueueCommand(SimCommand.SetBuildingPriority(storage.Id, SimBuildingPriority.High));
        // The cast value 7 and the unknown id 99 are both expected to be refused, giving the 2
        // rejections counted below.
        world.EnqueueCommand(SimCommand.SetBuildingPriority(storage.Id, (SimBuildingPriority)7));
        world.EnqueueCommand(SimCommand.UpgradeBuilding(99));
        world.AdvanceTicks(1);

        Assert.Equal(2, storage.Level);
        Assert.Equal(treasury - cost, world.TreasuryCoins);
        // At level 2 the storage must hold more than the balance's base capacity for its kind.
        Assert.True(storage.StorageCapacity > EraOneBalance.CreateFallback().GetStorageCapacity(BuildingKind.Storage));
        Assert.Equal(SimBuildingPriority.High, storage.Priority);
        Assert.Equal(2, world.RejectedCommandCount);

        world.EnqueueCommand(SimCommand.DemolishBuilding(storage.Id));
        // The demolition of id 1 is refused, so only the storage goes and the rejection count
        // rises to 3.
        world.EnqueueCommand(SimCommand.DemolishBuilding(1));
        world.AdvanceTicks(1);

        Assert.Equal(new[] { BuildingKind.TownHall }, world.Buildings.Select(b => b.Kind));
        Assert.Equal(3, world.RejectedCommandCount);
        // An empty failure text means the cleared tile accepts a hut again.
        Assert.Equal(string.Empty, world.GetBuildingPlacementFailure(BuildingKind.Hut, new Int2(-6, 5)));
    }

    [Fact]
    public void SnapshotRoundTripThroughTheCodecKeepsTheHashAndTheRestOfTheScript()
    {
        var balance = EraOneBalance.CreateFallback();
        // After 120 ticks the command world may still hold part of its queued script.
        var source = SimDeterminismChecks.CreateStoneAgeCommandWorld(balance, Seed);
        source.AdvanceTicks(120);
        var bytes = SimWorldSnapshotCodec.Serialize(source.CaptureSnapshot());

        // Built from the same balance and seed, then fully replaced by the restored snapshot.
        var restored = SimDeterminismChecks.CreateStoneAgeCommandWorld(balance, Seed);
        restored.Restore(SimWorldSnapshotCodec.Deserialize(bytes));

        Assert.Equal(source.ComputeHash(), restored.ComputeHash());
        // The queued command counts must match, so pending commands travel inside the snapshot.
        Assert.Equal(source.QueuedCommands.Count, restored.QueuedCommands.Count);
        // Both worlds then run another 300 ticks, to check that the rest of the queue plays out
        // the same way.
        source.AdvanceTicks(300);
        restored.AdvanceTicks(300);
        Assert.Equal(source.ComputeHash(), restored.ComputeHash());
        Assert.Equal(source.Buildings.Count, restored.Buildings.Count);
    }

    [Fact]
    public void DeterminismReplaysAgree()
    {
        var balance = EraOneBalance.CreateFallback();
        // Each replay runs its own internal checks; the command replay's result must also equal
        // the result of the snapshot round trip.
        SimDeterminismChecks.RunStoneAgeReplay(600, balance);
        SimDeterminismChecks.RunStoneAgeCommandReplay(600, balance);
        Assert.Equal(
            SimDeterminismChecks.RunStoneAgeCommandReplay(600, balance),
            SimDeterminismChecks.RunCommandSnapshotRoundTrip(600, balance, SimDeterminismChecks.StoneAgeReplaySeed));
    }
}
