using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldErasTests
{
    private const ulong Seed = 42;

    private static readonly string BalanceRoot = Path.Combine(FindSolutionRoot(), "003_RiseOfAgesUnity", "Assets", "RiseOfAges", "Balance");

    [Fact]
    public void AdvanceEraClimbsTheCatalogWhileTheTransitionHoldsAndStopsAtTheLastEra()
    {
        var world = CreateWorldWithHut(LoadCatalogWithEasyTransitions());
        var progress = world.EraTransitionProgress;
        Assert.True(progress.IsUnlocked);
        Assert.Equal((1, 2, 3), (progress.CurrentEraIndex, progress.NextEraIndex, progress.TotalThresholds));
        Assert.False(world.IsBuildingUnlocked(BuildingKind.CopperMine));

        world.EnqueueCommand(SimCommand.AdvanceEra());
        world.AdvanceTicks(1);
        Assert.Equal(2, world.CurrentEraIndex);
        Assert.True(world.IsBuildingUnlocked(BuildingKind.CopperMine));

        for (var era = 3; era <= 6; era++)
        {
            world.EnqueueCommand(SimCommand.AdvanceEra());
            world.AdvanceTicks(1);
        }

        Assert.Equal(6, world.CurrentEraIndex);
        Assert.Equal(0, world.RejectedCommandCount);
        Assert.True(world.IsBuildingUnlocked(BuildingKind.Spaceport));
        // The last era has no next one: no thresholds, and a further request is refused.
        Assert.Equal((6, 0), (world.EraTransitionProgress.NextEraIndex, world.EraTransitionProgress.TotalThresholds));
        world.EnqueueCommand(SimCommand.AdvanceEra());
        world.AdvanceTicks(1);
        Assert.Equal((6, 1), (world.CurrentEraIndex, world.RejectedCommandCount));
    }

    [Fact]
    public void AdvanceEraIsRefusedWhileAThresholdFailsOrTheCatalogHasNoNextEra()
    {
        var catalog = BalanceCsvLoader.LoadEraCatalog(BalanceRoot);
        var world = SimWorld.CreateStoneAgeSeed(catalog[0], Seed, catalog);
        var progress = world.EraTransitionProgress;
        // The shipped transition asks for a grown village: the town hall and the starting treasury
        // hold, the people, the share of homes at level 3 and the tools do not.
        Assert.Equal((2, 5, 0), (progress.FulfilledThresholds, progress.TotalThresholds, progress.HomeLevelPercent));
        world.EnqueueCommand(SimCommand.AdvanceEra());
        world.AdvanceTicks(1);
        Assert.Equal((1, 1), (world.CurrentEraIndex, world.RejectedCommandCount));

        // Without a catalog the fallback's own transition leads nowhere.
        var lone = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        Assert.Equal((1, 0), (lone.EraTransitionProgress.NextEraIndex, lone.EraTransitionProgress.TotalThresholds));
        lone.EnqueueCommand(SimCommand.AdvanceEra());
        lone.AdvanceTicks(1);
        Assert.Equal((1, 1), (lone.CurrentEraIndex, lone.RejectedCommandCount));
    }

    [Fact]
    public void TheFirstSpacecraftSetsTheSingularityMilestoneOnceAndTheGameGoesOn()
    {
        var world = CreateSingularityWorld();
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Spaceport, new Int2(12, 12)));
        world.AdvanceTicks(2);
        Assert.Equal(0, world.SingularityVictoryTick);
        Assert.DoesNotContain("MilestoneTick", world.BuildSummary());

        world.Buildings.Single(b => b.Kind == BuildingKind.Spaceport).Add(ResourceId.Spacecraft, 1);
        world.AdvanceTicks(1);
        var launchTick = world.Tick;
        world.AdvanceTicks(5);

        Assert.Equal(launchTick, world.SingularityVictoryTick);
        Assert.Contains("MilestoneTick " + launchTick, world.BuildSummary());
        Assert.Equal(launchTick + 5, world.Tick);
    }

    [Fact]
    public void CyberUpgradesNeedTheSocialCoreTheirPrerequisiteAndGoodsAndRaisePrestigeAndPower()
    {
        var world = CreateSingularityWorld();
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5)));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, new Int2(11, 9)));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.AiCore, new Int2(-12, 16)));
        world.AdvanceTicks(80 - world.Tick);
        world.EnqueueCommand(SimCommand.TrainUnit("clubman", 3));
        world.AdvanceTicks(50);
        Assert.Equal(3, world.GetGarrisonCount("clubman"));
        var aiCore = world.Buildings.Single(b => b.Kind == BuildingKind.AiCore);
        aiCore.Add(ResourceId.Data, 3);
        aiCore.Add(ResourceId.Chips, 3);
        aiCore.Add(ResourceId.AiCore, 2);

        world.EnqueueCommand(SimCommand.BuyCyberUpgrade("eco_autoflow"));
        world.AdvanceTicks(1);
        Assert.Equal(1, world.RejectedCommandCount);
        Assert.False(world.SocialPrestige.Active);

        world.EnqueueCommand(SimCommand.ActivateSocialCore());
        world.EnqueueCommand(SimCommand.ActivateSocialCore());
        world.EnqueueCommand(SimCommand.BuyCyberUpgrade("eco_predictive"));
        world.EnqueueCommand(SimCommand.BuyCyberUpgrade("eco_autoflow"));
        world.EnqueueCommand(SimCommand.BuyCyberUpgrade("inf_protocol"));
        // Two AI cores pay for two upgrades; the third finds nothing to pay with.
        world.EnqueueCommand(SimCommand.BuyCyberUpgrade("war_implants"));
        world.AdvanceTicks(1);
        Assert.Equal(4, world.RejectedCommandCount);
        aiCore.Add(ResourceId.AiCore, 1);
        world.EnqueueCommand(SimCommand.BuyCyberUpgrade("war_implants"));
        world.AdvanceTicks(1);

        var social = world.SocialPrestige;
        Assert.Equal(4, world.RejectedCommandCount);
        Assert.True(social.Active);
        // The whole tree is listed, with the level owned and the next level's price.
        Assert.Equal(EraOneBalance.CreateFallback().CyberUpgrades.Select(u => u.Id), social.Upgrades.Select(u => u.Id));
        Assert.Equal(new[] { ("eco_autoflow", 1), ("war_implants", 1), ("inf_protocol", 1) }, social.Upgrades.Where(u => u.Level > 0).Select(u => (u.Id, u.Level)));
        Assert.Equal((0, 7, "eco_autoflow"), social.Upgrades.Where(u => u.Id == "eco_predictive").Select(u => (u.Level, u.DataCost, u.PrerequisiteId)).Single());
        Assert.Equal((3, 3, 2, 2), (social.EconomyBonusPercent, social.WarfareBonusPercent, social.InfluenceBonus, social.PrestigeRating));
        // Three clubmen (6 + 2 + 10 each) raised by 3 %, and each citizen counts for the sixth era.
        Assert.Equal((54 * 103 / 100) + (world.Citizens.Count * 6), social.PlayerPowerRating);
        Assert.Equal((0, 0, 0), (aiCore.Get(ResourceId.Data), aiCore.Get(ResourceId.Chips), aiCore.Get(ResourceId.AiCore)));
    }

    [Fact]
    public void ChipsGoToTheConsumerWithFewestInHandUpToTwoCyclesAndNotToABackedUpOne()
    {
        var world = CreateSingularityWorld();
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ChipFab, new Int2(5, 4)));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.DataCenter, new Int2(10, 5)));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.AiCore, new Int2(22, 5)));
        world.AdvanceTicks(1);
        Assert.Equal(0, world.RejectedCommandCount);
        var chipFab = world.Buildings.Single(b => b.Kind == BuildingKind.ChipFab);
        var dataCenter = world.Buildings.Single(b => b.Kind == BuildingKind.DataCenter);
        var aiCore = world.Buildings.Single(b => b.Kind == BuildingKind.AiCore);

        // Neither consumer has the electricity to work, so the chips stay where they are brought:
        // the near data center gets the first, the farther AI core the second.
        chipFab.Add(ResourceId.Chips, 2);
        world.AdvanceTicks(60);
        Assert.Equal((1, 1), (dataCenter.Get(ResourceId.Chips), aiCore.Get(ResourceId.Chips)));

        // With two cycles of data waiting that the stocked AI core cannot take, the data center
        // takes no more chips; the AI core stops at two cycles' worth and the rest wait at the fab.
        aiCore.Add(ResourceId.Data, 2);
        dataCenter.Add(ResourceId.Data, 2);
        chipFab.Add(ResourceId.Chips, 4);
        world.AdvanceTicks(60);
        Assert.Equal((1, 2, 3), (dataCenter.Get(ResourceId.Chips), aiCore.Get(ResourceId.Chips), chipFab.Get(ResourceId.Chips)));
    }

    [Fact]
    public void TheSingularityWinScriptReachesTheMilestoneOnTheFastLadder()
    {
        // The client's fast ladder: easy transitions and every building free (SetBuildingBuildCost is
        // internal; the client's smoke sets it by reflection too).
        var catalog = LoadCatalogWithEasyTransitions();
        var setBuildCost = typeof(EraOneBalance).GetMethod("SetBuildingBuildCost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        foreach (var era in catalog)
        {
            foreach (var kind in Enum.GetValues<BuildingKind>())
            {
                setBuildCost.Invoke(era, new object[] { kind, new int[ResourceIds.Count] });
            }
        }

        var world = SimWorld.CreateStoneAgeSeed(catalog[0], SimDeterminismChecks.StoneAgeReplaySeed, catalog);
        SimDeterminismChecks.EnqueueSingularityWinScript(world);
        world.AdvanceTicks(8000);

        Assert.Equal((6, 0), (world.CurrentEraIndex, world.RejectedCommandCount));
        Assert.InRange(world.SingularityVictoryTick, SimDeterminismChecks.FastSingularityAdvanceTargetTick, 8000);
    }

    private static SimWorld CreateSingularityWorld()
    {
        var world = CreateWorldWithHut(LoadCatalogWithEasyTransitions());
        for (var era = 2; era <= 6; era++)
        {
            world.EnqueueCommand(SimCommand.AdvanceEra());
            world.AdvanceTicks(1);
        }

        Assert.Equal(6, world.CurrentEraIndex);
        return world;
    }

    private static SimWorld CreateWorldWithHut(EraOneBalance[] catalog)
    {
        var world = SimWorld.CreateStoneAgeSeed(catalog[0], Seed, catalog);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5)));
        world.AdvanceTicks(1);
        return world;
    }

    /// <summary>
    /// The shipped catalog with every transition asking only for the starting town, one person and
    /// half the homes at level 1, so a test reaches the last era without the growth the other
    /// subsystems bring (the shipped transitions are the real ones; the client's fast ladders ease
    /// them too).
    /// </summary>
    internal static EraOneBalance[] LoadCatalogWithEasyTransitions() => EaseTransitions(BalanceCsvLoader.LoadEraCatalog(BalanceRoot));

    /// <summary>Sets each enabled transition by reflection, as the client's smoke does (SetEraTransition is internal).</summary>
    internal static EraOneBalance[] EaseTransitions(EraOneBalance[] catalog)
    {
        var setTransition = typeof(EraOneBalance).GetMethod("SetEraTransition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        foreach (var era in catalog.Where(era => era.EraTransition.IsEnabled))
        {
            setTransition.Invoke(era, new object[] { new EraTransitionBalance(era.EraIndex, era.EraTransition.ToEraIndex, 1, 1, 1, 50, Fix.Zero, 0) });
        }

        return catalog;
    }

    private static string FindSolutionRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory!.FullName, "RiseOfAges.sln")))
        {
            directory = directory.Parent;
        }

        return directory.FullName;
    }
}
