using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldProductionTests
{
    private const ulong Seed = 42;

    /// <summary>
    /// The seed's ten courtiers and the starter road grid, with the given buildings placed on tick 2.
    /// </summary>
    private static SimWorld CreateTown(params (BuildingKind Kind, Int2 Position)[] buildings)
    {
        return CreateTown(EraOneBalance.CreateFallback(), buildings);
    }

    private static SimWorld CreateTown(EraOneBalance balance, params (BuildingKind Kind, Int2 Position)[] buildings)
    {
        var world = SimWorld.CreateStoneAgeSeed(balance, Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        foreach (var (kind, position) in buildings)
        {
            world.EnqueueCommand(SimCommand.PlaceBuilding(kind, position, 1, 2));
        }

        world.AdvanceTicks(2);
        Assert.Equal(0, world.RejectedCommandCount);
        return world;
    }

    private static SimBuilding At(SimWorld world, Int2 tile) => world.Buildings.Single(b => b.Position == tile);

    private static int Total(SimWorld world, ResourceId resource) => world.Get(resource) + world.GetInTransit(resource);

    [Fact]
    public void FieldMillAndBakeryTurnWheatIntoBread()
    {
        // Field 3, mill 2, bakery 2 and three carriers in the storehouse take the ten courtiers.
        var world = CreateTown(
            (BuildingKind.Storage, new Int2(-6, 5)),
            (BuildingKind.Field, new Int2(-14, 10)),
            (BuildingKind.Mill, new Int2(11, 4)),
            (BuildingKind.Bakery, new Int2(16, 4)));
        world.AdvanceTicks(900);

        // Only the bakery uses wood here (one per cycle with two flour), and flour has no room in
        // any store, so it travels from the mill straight to the bakery.
        var bakeryCycles = 120 - Total(world, ResourceId.Wood);
        Assert.True(bakeryCycles > 4, $"bakery cycles {bakeryCycles}: the field's wheat must reach the bakery after the starting 8");
        Assert.Equal(0, world.Buildings.Where(b => b.Kind is BuildingKind.TownHall or BuildingKind.Storage).Sum(b => b.Get(ResourceId.Flour)));
        Assert.Equal(SimBuildingStatus.Ok, At(world, new Int2(-14, 10)).Status);
        Assert.Equal(3, world.GetBuildingReadModel(At(world, new Int2(-6, 5)).Id)!.AssignedWorkers);
        // Loads that arrived are handed over and gone; what remains is still on the way.
        Assert.All(world.LogisticsJobs, job => Assert.True(job.IsActive(world.Tick)));
    }

    [Fact]
    public void IdleBuildingsReportTheirReason()
    {
        var world = CreateTown(
            (BuildingKind.Storage, new Int2(-6, 5)),
            (BuildingKind.Bakery, new Int2(16, 4)),
            (BuildingKind.Woodcutter, new Int2(-20, -11)),
            (BuildingKind.Hut, new Int2(5, -5)),
            (BuildingKind.HealerHut, new Int2(20, 9)));
        world.AdvanceTicks(3);

        Assert.Equal(SimBuildingStatus.NoInput, At(world, new Int2(16, 4)).Status);
        Assert.Equal(SimBuildingStatus.NoRoad, At(world, new Int2(-20, -11)).Status);
        Assert.Equal(0, world.GetBuildingReadModel(At(world, new Int2(-20, -11)).Id)!.AssignedWorkers);
        Assert.Equal(SimBuildingStatus.NoWater, At(world, new Int2(5, -5)).Status);
        // Bakery 2 and storehouse 7 come first; the last courtier goes to the town hall, which
        // outranks the healer by id at the same worker priority.
        Assert.Equal(SimBuildingStatus.NoWorkers, At(world, new Int2(20, 9)).Status);
        Assert.Equal(SimBuildingStatus.Understaffed, At(world, new Int2(0, 0)).Status);
    }

    [Fact]
    public void HigherPriorityWorkplacesTakeWorkersFromTheLowest()
    {
        var world = CreateTown(
            (BuildingKind.Storage, new Int2(-6, 5)),
            (BuildingKind.Bakery, new Int2(16, 4)),
            (BuildingKind.HealerHut, new Int2(20, 9)));
        var healer = At(world, new Int2(20, 9));
        world.EnqueueCommand(SimCommand.SetBuildingPriority(healer.Id, SimBuildingPriority.High));
        world.EnqueueCommand(SimCommand.SetBuildingPriority(At(world, new Int2(16, 4)).Id, SimBuildingPriority.Low));
        world.AdvanceTicks(1);

        // The healer and then the town hall take the bakers, now ranked below everyone.
        Assert.Equal("healer", world.Citizens.Single(c => c.WorkBuildingId == healer.Id).ProfessionId);
        Assert.Equal(7, world.Citizens.Count(c => c.ProfessionId == "carrier"));
        Assert.Equal(2, world.Citizens.Count(c => c.ProfessionId == "clerk"));
        Assert.DoesNotContain(world.Citizens, c => c.ProfessionId == "baker");
        Assert.Equal(SimBuildingStatus.NoWorkers, At(world, new Int2(16, 4)).Status);

        // The staffed healer walks the homes only, and there is none in its circle.
        world.AdvanceTicks(EraOneBalance.CreateFallback().ServiceWalkerCycleTicks - world.Tick);
        Assert.Empty(world.ServiceWalkers);
    }

    [Fact]
    public void ServiceWalkersFireAndSicknessFollowTheBalance()
    {
        // The shipped stone age with the fire limit cut to a minute, shorter than the three minutes
        // a home keeps a level whose needs fail, so an upgraded home still needs firewatch then.
        var balance = LoadStoneAgeWithShortFireLimit();
        var world = CreateTown(
            balance,
            (BuildingKind.Hut, new Int2(5, -5)),
            (BuildingKind.Hut, new Int2(9, -5)),
            (BuildingKind.Well, new Int2(7, -2)),
            (BuildingKind.Hut, new Int2(-40, -40)),
            (BuildingKind.FirewatchPost, new Int2(-44, -40)));
        var hut = At(world, new Int2(5, -5));
        var home = At(world, new Int2(9, -5));
        var well = At(world, new Int2(7, -2));
        var guarded = At(world, new Int2(-40, -40));
        world.EnqueueCommand(SimCommand.SetBuildingPriority(well.Id, SimBuildingPriority.High));
        foreach (var id in new[] { home.Id, home.Id, guarded.Id, guarded.Id })
        {
            world.EnqueueCommand(SimCommand.UpgradeBuilding(id));
        }

        // From level 3 a home needs firewatch and healer coverage: the uncovered one burns at its
        // limit, the one in the post's circle gathers only sickness risk, and the plain hut none.
        world.AdvanceTicks(2 + home.FireRiskLimitTicks - world.Tick);
        Assert.Equal((3, true), (home.Level, home.IsBurning));
        Assert.Equal((0, true), (guarded.FireRiskTicks, guarded.SicknessRiskTicks > 0));
        Assert.Equal((1, 0, 0), (hut.Level, hut.FireRiskTicks, hut.SicknessRiskTicks));

        // A staffed well sends its water carrier at the service cycle, to the home that still
        // stands; the walk is 2 + 3 tiles.
        world.AdvanceTicks(balance.ServiceWalkerCycleTicks - world.Tick);
        var walker = Assert.Single(world.ServiceWalkers);
        Assert.Equal((SimServiceKind.Water, well.Id, hut.Id, 5), (walker.ServiceKind, walker.FromBuildingId, walker.TargetBuildingId, walker.DurationTicks));
        world.AdvanceTicks(5);
        Assert.Equal(balance.ServiceWalkerCycleTicks + 5, hut.LastWaterTick);

        // The home is a ruin after its level's burning time; only homes carry the risk, so the
        // well and the town hall have no limit.
        world.AdvanceTicks(2 + home.FireRiskLimitTicks + balance.GetHomeLevel(3).BurningDurationTicks - world.Tick);
        Assert.True(home.IsRuined);
        Assert.Equal((0, 0), (well.FireRiskLimitTicks, world.Buildings[0].FireRiskLimitTicks));
    }

    private static EraOneBalance LoadStoneAgeWithShortFireLimit()
    {
        var source = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "003_RiseOfAgesUnity", "Assets", "RiseOfAges", "Balance", "era_1");
        var era = Path.Combine(Path.GetTempPath(), "roa-fire-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(era);
        try
        {
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(era, Path.GetFileName(file)));
            }

            var citizens = Path.Combine(era, "citizens.csv");
            File.WriteAllText(citizens, File.ReadAllText(citizens).Replace("fire_risk_grace_min,120", "fire_risk_grace_min,1").Replace("fire_risk_jitter_min,30", "fire_risk_jitter_min,0"));
            return BalanceCsvLoader.LoadEraOne(era);
        }
        finally
        {
            Directory.Delete(era, true);
        }
    }
}
