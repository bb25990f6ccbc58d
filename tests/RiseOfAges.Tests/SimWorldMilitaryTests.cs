using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldMilitaryTests
{
    private const ulong Seed = 42;
    private const string NoBarracks = "Нужны казармы с дорогой и тренером.";

    /// <summary>
    /// Town with roads, a hut and a storage; training is refused until a barracks stands, and
    /// production staffs the barracks placed on tick 3 with trainers at once.
    /// </summary>
    private static SimWorld CreateBarracksTown()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, 2));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5), 1, 2));
        world.EnqueueCommand(SimCommand.TrainUnit("clubman", 1, 2));
        world.AdvanceTicks(2);
        Assert.Equal(NoBarracks, world.GetTrainUnitFailure("clubman", 1));
        Assert.Equal(1, world.RejectedCommandCount);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, new Int2(11, 9), 1, 3));
        world.AdvanceTicks(1);
        Assert.Contains(world.Citizens, c => c.ProfessionId == "trainer");
        return world;
    }

    private static int TotalWood(SimWorld world) => world.Get(ResourceId.Wood) + world.GetInTransit(ResourceId.Wood);

    [Fact]
    public void TrainingTakesRecruitsCoinsAndGoodsAndCompletesIntoTheGarrison()
    {
        // Settlers fill the hut every 20 ticks; the first takes the last free job, the next are
        // recruits, and the storehouse's carriers bring it wood from the town hall.
        var world = CreateBarracksTown();
        world.AdvanceTicks(80 - world.Tick);
        Assert.Equal(string.Empty, world.GetTrainUnitFailure("clubman", 3));
        var recruits = world.GetAvailableRecruitCount();
        var treasury = world.TreasuryCoins;
        var citizens = world.Citizens.Count;
        var wood = TotalWood(world);

        world.EnqueueCommand(SimCommand.TrainUnit("clubman", 3));
        world.AdvanceTicks(1);

        var job = Assert.Single(world.UnitTrainingJobs);
        Assert.Equal(("clubman", 3, world.Tick + 45), (job.UnitId, job.Count, job.CompletionTick));
        Assert.Equal((citizens - 3, recruits - 3), (world.Citizens.Count, world.GetAvailableRecruitCount()));
        Assert.Equal(treasury - Fix.FromInt(36), world.TreasuryCoins);
        Assert.Equal(wood - 3, TotalWood(world));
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

        // The barracks work, but courtiers are not recruits and the hut is still empty.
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
        var deaths = open.DeathCount;
        open.AdvanceTicks(1);
        fortified.AdvanceTicks(open.Tick);

        var raid = Assert.Single(open.BattleEvents);
        Assert.Equal((SimBattleEventKind.Raid, BattleWinner.Attacker, open.Tick), (raid.Kind, raid.Winner, raid.Tick));
        Assert.Equal(new[] { "approach", "clash", "pursuit" }, raid.Stages.Select(s => s.StageId));
        Assert.Equal((1, open.Tick, BattleWinner.Attacker), (open.RaidCount, open.LastRaidTick, open.LastRaidWinner));
        Assert.True(open.LastRaidLootedResources > 0);
        Assert.Equal(goods - open.LastRaidLootedResources, Enumerable.Range(0, ResourceIds.Count).Sum(index => open.Get((ResourceId)index)));
        // The hungry town may lose others on the raid tick too; the raid's own dead are counted.
        Assert.Equal((balance.RaidCitizenLoss, balance.RaidCitizenLoss), (open.LastRaidKilledCitizens, raid.KilledCitizens));
        Assert.InRange(open.DeathCount - deaths, balance.RaidCitizenLoss, int.MaxValue);
        Assert.Equal(balance.RaidBuildingDamage, open.Buildings.Count(b => b.IsBurning));
        Assert.Equal(open.LastRaidDamagedBuildings, raid.DamagedBuildings);
        Assert.InRange(open.NextRaidTick, open.Tick + balance.RaidIntervalTicks - balance.RaidJitterTicks, open.Tick + balance.RaidIntervalTicks + balance.RaidJitterTicks);

        var held = Assert.Single(fortified.BattleEvents);
        Assert.Equal(Math.Min(held.AttackerStart, 12), held.FortificationLosses);
        Assert.Equal((BattleWinner.Defender, held.AttackerStart), (fortified.LastRaidWinner, fortified.LastRaidAttackerLosses));
        Assert.Equal((0, 0, 0), (fortified.LastRaidLootedResources, fortified.LastRaidKilledCitizens, fortified.LastRaidDamagedBuildings));
        Assert.DoesNotContain(fortified.Buildings, b => b.IsBurning);
    }

    [Fact]
    public void DamageTooSmallForAKillEndsAtTheUnitTypeItHits()
    {
        // One tough unit stands before ten frail ones in catalog order; each stage's damage is far
        // below its health, so what its kill roll leaves is used up there and the frail ones live.
        var catalog = new BattleUnitCatalog(new[]
        {
            new BattleUnitDefinition("wall", 1, 0, 1000, 1, Fix.Zero),
            new BattleUnitDefinition("frail", 1, 0, 1, 1, Fix.Zero),
            new BattleUnitDefinition("raider", 3, 0, 1000, 1, Fix.Zero),
        });

        var result = BattleResolver.Resolve(catalog, new[] { new BattleArmyStack("raider", 5) }, new[] { new BattleArmyStack("wall", 1), new BattleArmyStack("frail", 10) }, Seed);

        Assert.Equal(new[] { 1, 10, 0 }, result.DefenderRemaining);
    }
}
