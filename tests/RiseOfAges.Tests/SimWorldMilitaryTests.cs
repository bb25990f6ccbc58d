using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldMilitaryTests
{
    private const ulong Seed = 42;
    private const string NoBarracks = "Нужны казармы с дорогой и тренером.";

    /// <summary>
    /// Town with roads, a hut, a storage and a barracks whose trainer is a courtier.
    /// </summary>
    private static SimWorld CreateBarracksTown()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, 2));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5), 1, 2));
        Assert.Equal(NoBarracks, world.GetTrainUnitFailure("clubman", 1));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, new Int2(11, 9), 1, 2));
        world.AdvanceTicks(2);
        Assert.Equal(NoBarracks, world.GetTrainUnitFailure("clubman", 1));
        return world;
    }

    private static void AssignTrainer(SimWorld world)
    {
        var barracks = world.Buildings.Single(b => b.Kind == BuildingKind.Barracks);
        Assert.True(world.AssignCitizenWork(world.Citizens[0].Id, barracks.Id, "trainer"));
    }

    [Fact]
    public void TrainingTakesRecruitsCoinsAndGoodsAndCompletesIntoTheGarrison()
    {
        var world = CreateBarracksTown();
        // Four courtiers move to the hut without a job, as immigrants would, and the storage gets wood.
        var snapshot = world.CaptureSnapshot();
        var hut = world.Buildings.Single(b => b.Kind == BuildingKind.Hut).Id;
        for (var index = 1; index <= 4; index++)
        {
            var c = snapshot.Citizens[index];
            snapshot.Citizens[index] = new SimCitizenSnapshot(
                c.Id, hut, 0, "unemployed", 0, c.HungerRaw, c.HappinessRaw, c.CoinsRaw, c.AgeTicks, 0, 0, 0, false, 0);
        }

        snapshot.Buildings.Single(b => b.Kind == BuildingKind.Storage).Inventory[(int)ResourceId.Wood] = 5;
        world.Restore(snapshot);
        AssignTrainer(world);
        var storage = world.Buildings.Single(b => b.Kind == BuildingKind.Storage);
        var treasury = world.TreasuryCoins;
        var citizens = world.Citizens.Count;
        Assert.Equal(string.Empty, world.GetTrainUnitFailure("clubman", 3));

        world.EnqueueCommand(SimCommand.TrainUnit("clubman", 3));
        world.AdvanceTicks(1);

        var job = Assert.Single(world.UnitTrainingJobs);
        Assert.Equal(("clubman", 3, world.Tick + 45), (job.UnitId, job.Count, job.CompletionTick));
        Assert.Equal(citizens - 3, world.Citizens.Count);
        Assert.Single(world.Citizens, c => c.HomeBuildingId == hut);
        Assert.Equal(treasury - Fix.FromInt(36), world.TreasuryCoins);
        Assert.Equal(2, storage.Get(ResourceId.Wood));
        Assert.Equal(0, world.GarrisonTotal);

        world.AdvanceTicks(45);

        Assert.Empty(world.UnitTrainingJobs);
        Assert.Equal(3, world.GetGarrisonCount("clubman"));
        Assert.Equal(3, world.GarrisonTotal);
    }

    [Fact]
    public void TrainingIsRefusedWithTheReasonGetTrainUnitFailureGives()
    {
        var world = CreateBarracksTown();
        var treasury = world.TreasuryCoins;
        world.EnqueueCommand(SimCommand.TrainUnit("clubman", 1));
        world.AdvanceTicks(1);
        Assert.Equal(1, world.RejectedCommandCount);

        // With a trainer the barracks work, but courtiers are not recruits.
        AssignTrainer(world);
        Assert.StartsWith("Нет свободных взрослых жителей", world.GetTrainUnitFailure("clubman", 1));
        // Units of later eras are not open yet.
        Assert.False(world.IsBattleUnitAvailable("drone_guard"));
        Assert.Equal("Этот тип войск пока не открыт.", world.GetTrainUnitFailure("drone_guard", 1));
        world.EnqueueCommand(SimCommand.TrainUnit("clubman", 1));
        world.EnqueueCommand(SimCommand.TrainUnit("drone_guard", 1));
        world.AdvanceTicks(1);

        Assert.Equal(3, world.RejectedCommandCount);
        Assert.Empty(world.UnitTrainingJobs);
        Assert.Equal(treasury, world.TreasuryCoins);
    }

    [Fact]
    public void RaidLootsKillsAndBurnsAnUndefendedTownButWatchTowersHoldItOff()
    {
        var balance = EraOneBalance.CreateFallback();
        var open = SimDeterminismChecks.CreateRaidCommandWorld(balance, Seed);
        var fortified = SimDeterminismChecks.CreateRaidCommandWorld(balance, Seed);
        // Each tower holds off as many raiders as its build cost pays for: 76 coins over 30 is 2.
        for (var index = 0; index < 6; index++)
        {
            fortified.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.WatchTower, new Int2(-24 + 4 * index, -20), 1, 140));
        }

        open.AdvanceTicks(open.NextRaidTick - 1);
        var goods = Enumerable.Range(0, ResourceIds.Count).Sum(index => open.Get((ResourceId)index));
        var citizens = open.Citizens.Count;
        open.AdvanceTicks(1);
        fortified.AdvanceTicks(open.Tick);

        var raid = Assert.Single(open.BattleEvents);
        Assert.Equal((SimBattleEventKind.Raid, BattleWinner.Attacker, open.Tick), (raid.Kind, raid.Winner, raid.Tick));
        Assert.Equal(new[] { "approach", "clash", "pursuit" }, raid.Stages.Select(s => s.StageId));
        Assert.Equal((1, open.Tick, BattleWinner.Attacker), (open.RaidCount, open.LastRaidTick, open.LastRaidWinner));
        Assert.True(open.LastRaidLootedResources > 0);
        Assert.Equal(goods - open.LastRaidLootedResources, Enumerable.Range(0, ResourceIds.Count).Sum(index => open.Get((ResourceId)index)));
        Assert.Equal((balance.RaidCitizenLoss, citizens - balance.RaidCitizenLoss), (open.LastRaidKilledCitizens, open.Citizens.Count));
        Assert.Equal(balance.RaidBuildingDamage, open.Buildings.Count(b => b.IsBurning));
        Assert.Equal(open.LastRaidDamagedBuildings, raid.DamagedBuildings);
        Assert.InRange(open.NextRaidTick, open.Tick + balance.RaidIntervalTicks - balance.RaidJitterTicks, open.Tick + balance.RaidIntervalTicks + balance.RaidJitterTicks);

        var held = Assert.Single(fortified.BattleEvents);
        Assert.Equal(Math.Min(held.AttackerStart, 12), held.FortificationLosses);
        Assert.Equal((BattleWinner.Defender, held.AttackerStart), (fortified.LastRaidWinner, fortified.LastRaidAttackerLosses));
        Assert.Equal((0, 0, 0), (fortified.LastRaidLootedResources, fortified.LastRaidKilledCitizens, fortified.LastRaidDamagedBuildings));
        Assert.DoesNotContain(fortified.Buildings, b => b.IsBurning);
    }
}
