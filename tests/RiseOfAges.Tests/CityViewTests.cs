/*
 * Builds the city view for simulated Stone Age worlds and checks three things: every building,
 * road, route, commuter, hero and camp gets a named object under the root; the live stats change
 * once the Sync calls bring the view up to a later tick; and the smoke scenes can be built again
 * in place. Each test gets its own persistent data folder through an environment variable, which
 * Dispose restores and then deletes, and the engine loop is reset in the constructor. Frames run
 * through RunFrames, which returns only the error lines the engine writes, so an empty string
 * means no Update failed.
 */
using RiseOfAges.SimCore;
using RiseOfAges.Unity;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace RiseOfAges.Tests;

/// <summary>The city view CityBlockoutFactory draws for a live world, and its smoke scenes, on the engine stand-in.</summary>
[Collection(nameof(EngineLoop))]
public sealed class CityViewTests : IDisposable
{
    private const string DataPathVariable = "RISE_OF_AGES_PERSISTENT_DATA_PATH";
    private readonly ITestOutputHelper _output;
    /// <summary>
    /// The previous value is kept so Dispose can restore it; when it was unset, restoring it clears
    /// the variable again.
    /// </summary>
    private readonly string _previousDataPath = Environment.GetEnvironmentVariable(DataPathVariable);
    /// <summary>
    /// Each test class instance gets a fresh temporary folder, so discovered fog tiles never carry
    /// over between tests.
    /// </summary>
    private readonly string _dataPath = Directory.CreateTempSubdirectory("cityview").FullName;

    public CityViewTests(ITestOutputHelper output)
    {
        _output = output;
        // The world fog keeps its discovered tiles in a file there.
        Environment.SetEnvironmentVariable(DataPathVariable, _dataPath);
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(DataPathVariable, _previousDataPath);
        Directory.Delete(_dataPath, true);
    }

    private static SimWorld StoneAgeWorld(int ticks)
    {
        // The fallback balance and the fixed replay seed give the same world on every run, so the
        // statuses checked at a given tick are stable.
        var world = SimDeterminismChecks.CreateStoneAgeCommandWorld(EraOneBalance.CreateFallback(), SimDeterminismChecks.StoneAgeReplaySeed);
        world.AdvanceTicks(ticks);
        return world;
    }

    /// <summary>Runs frames with the engine's error log captured: the stand-in logs a failing Update instead of throwing.</summary>
    private static string RunFrames(int frames)
    {
        var errors = new StringWriter();
        var previous = Console.Error;
        // Console.Error is redirected to capture the engine's error log, and the finally block
        // restores it even if a frame throws.
        Console.SetError(errors);
        try
        {
            for (int frame = 0; frame < frames; frame++) EngineLoop.RunFrame();
        }
        finally
        {
            Console.SetError(previous);
        }

        // Only lines starting with "Error:" are kept and joined, so any other output the frames
        // write does not fail the tests.
        return string.Join("\n", errors.ToString().Split('\n').Where(line => line.StartsWith("Error:")));
    }

    /// <summary>What a click straight above the tile hits first: the HUD opens the card of the building or camp it belongs to.</summary>
    private static Collider ClickedFromAbove(Int2 tile)
    {
        // The ray starts 30 units above the tile's world position and points straight down with a
        // range of 500; ~0 tests every layer and Collide includes trigger colliders. The assertion
        // fails if nothing is hit.
        Assert.True(Physics.Raycast(new Ray(CityBlockoutFactory.ToWorld(tile) + Vector3.up * 30f, -Vector3.up), out var hit, 500f, ~0, QueryTriggerInteraction.Collide));
        return hit.collider;
    }

    [Fact]
    public void BuildDrawsEveryBuildingRoadWalkerAndCampOfTheWorldWithTheIdleMarker()
    {
        var world = StoneAgeWorld(240);
        var root = new GameObject("RiseOfAgesBootstrap").transform;

        CityBlockoutFactory.Build(root, world);

        foreach (var building in world.Buildings)
        {
            // Building holders are named by kind plus an id padded to two digits, such as Well_03.
            var holder = root.Find($"{building.Kind}_{building.Id:00}");
            // A click from above the building's tile must resolve to that same building's view.
            Assert.Equal(building.Id, ClickedFromAbove(building.Position).GetComponentInParent<CityBuildingView>().BuildingId);
            // The status marker is active exactly when the building is not Working.
            Assert.Equal(building.Status != SimBuildingStatus.Working, holder.Find("StatusMarker").gameObject.activeSelf);
        }

        // The well has no workers yet at tick 240: its marker asks for them.
        var well = world.Buildings.Single(b => b.Kind == BuildingKind.Well);
        Assert.Equal(SimBuildingStatus.NoWorkers, well.Status);
        Assert.Equal("Рабочие", root.Find($"{well.Kind}_{well.Id:00}/StatusMarker").GetComponent<TextMesh>().text);

        Assert.NotEmpty(world.RoadTiles);
        for (int i = 0; i < world.RoadTiles.Count; i++)
        {
            var road = root.Find($"Roads/RoadTile_{i:000}");
            // Road tiles are placed 1.8 world units apart, with tile Y mapped to world z; tile
            // (3,-2) sits at x 5.4, z -3.6, compared to three decimals.
            Assert.Equal(world.RoadTiles[i].X * 1.8f, road.position.x, 3);
            Assert.Equal(world.RoadTiles[i].Y * 1.8f, road.position.z, 3);
        }

        Assert.NotEmpty(world.LogisticsJobs);
        foreach (var job in world.LogisticsJobs) Assert.True(root.Find($"LiveRoutes/RouteJob_{job.Id:000000}").gameObject.activeSelf);
        foreach (var walker in world.ServiceWalkers) Assert.True(root.Find($"LiveRoutes/ServiceRoute_{walker.ServiceKind}_{walker.Id:000000}").gameObject.activeSelf);
        // Only citizens who live in a house and work in a building other than a house count as
        // commuters, and each of them must have a visible commuter object.
        var commuters = world.Citizens.Where(c => world.Buildings.Any(b => b.Id == c.HomeBuildingId && b.Kind == BuildingKind.House)
            && world.Buildings.Any(b => b.Id == c.WorkBuildingId && b.Kind != BuildingKind.House)).ToList();
        Assert.NotEmpty(commuters);
        foreach (var citizen in commuters) Assert.True(root.Find($"CitizenCommuters/Commuter_{citizen.Id:0000}").gameObject.activeSelf);
        Assert.True(root.Find("Hero/SimHero").gameObject.activeSelf);

        var camps = world.GetHeroCampReadModels();
        Assert.NotEmpty(camps);
        Assert.Equal(camps.Length, root.Find("HeroCamps").childCount);
        // Camps must be clickable like buildings, each resolving to its own camp view.
        foreach (var camp in camps) Assert.Equal(camp.Id, ClickedFromAbove(camp.Position).GetComponentInParent<HeroCampView>().CampId);
        Assert.NotNull(root.Find("TradeArtery/TradeArteryTile_000"));
        Assert.NotNull(root.Find("Environment/RiverWaterBase"));
    }

    [Fact]
    public void LiveStatsFollowTheWorldOnceTheViewIsSynced()
    {
        var world = StoneAgeWorld(120);
        var root = new GameObject("RiseOfAgesBootstrap").transform;
        CityBlockoutFactory.Build(root, world);
        string before = CityBlockoutFactory.GetLiveCityViewStats(root);
        // Thirty frames after the build must produce no Update errors.
        Assert.Equal(string.Empty, RunFrames(30));

        world.AdvanceTicks(180);
        // The view does not follow the world by itself; these Sync calls bring it up to tick 300
        // before the stats are read again.
        CityBlockoutFactory.SyncSocialWorld(root, world);
        CityBlockoutFactory.SyncBuildingStatuses(root, world);
        CityBlockoutFactory.SyncWorksiteWorkers(root, world);
        CityBlockoutFactory.SyncCitizenCommuters(root, world);
        CityBlockoutFactory.SyncWorkerRoutes(root, world);
        CityBlockoutFactory.SyncHero(root, world);
        CityBlockoutFactory.SyncWorldFog(root, world);
        string after = CityBlockoutFactory.GetLiveCityViewStats(root);
        Assert.Equal(string.Empty, RunFrames(30));

        _output.WriteLine($"tick 120: {before}\ntick 300: {after}");
        // Only a difference in stats is asserted; both values go to the test output so they can be
        // inspected.
        Assert.NotEqual(before, after);
    }

    [Fact]
    public void SmokeScenesRebuildWithoutStackingAndAnimateWithoutErrors()
    {
        var root = new GameObject("RiseOfAgesBootstrap").transform;
        // Each scene builder takes the root and a prefab catalog, and null is passed for the
        // catalog in every case.
        Action<Transform, BuildingPrefabCatalog>[] scenes =
        {
            CityBlockoutFactory.CreateEraTwoProfessionSmokeProof, CityBlockoutFactory.CreateLateEraArtSmokeProof,
            CityBlockoutFactory.CreateFutureEraArtSmokeProof, CityBlockoutFactory.CreateAnimationOverhaulSmokeProof,
            CityBlockoutFactory.CreateCharacterLineupSmokeProof, CityBlockoutFactory.CreateCharacterCloseUpSmokeProof,
            CityBlockoutFactory.CreateLevelTriptychSmokeProof,
        };
        foreach (var scene in scenes) scene(root, null);
        // The child count of each top-level scene holder is recorded after the first build.
        var counts = Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).childCount).ToList();
        Assert.Equal(string.Empty, RunFrames(20));
        // Scenarios whose id starts with "sprint37_" build their scene again right before the shot.
        foreach (var scene in scenes) scene(root, null);
        // A second build must give the same counts, so building a scene again replaces its
        // children instead of adding more.
        Assert.Equal(counts, Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).childCount));
        Assert.Equal(string.Empty, RunFrames(20));

        // Level 1 has no upgrade pieces; levels 2 and 3 do, lifted with the scene 6 units over the city.
        var triptych = root.Find("SmokeSprint48LevelTriptych");
        var levels = Enumerable.Range(0, triptych.childCount).Select(triptych.GetChild).Where(c => c.GetComponent<CityBuildingView>() != null).ToList();
        // Nine views, six of them with upgrade details, fits three buildings at each of the three
        // levels.
        Assert.Equal(9, levels.Count);
        Assert.Equal(6, levels.Count(c => c.Find("LevelUpgradeDetails") != null));
        // Checking against 5.9 allows for float error around the lift of 6.
        Assert.All(levels, c => Assert.True(c.position.y > 5.9f));
        // The late-era workers hold at their work point (the second given point) for the shot.
        var ironMiner = root.Find("SmokeLateEraArtProof/SmokeWorker_" + BuildingKind.IronOreMine + "_041");
        // Positions are compared to one decimal place.
        Assert.Equal(2.9f, ironMiner.position.x, 1);
        Assert.Equal(2.4f, ironMiner.position.z, 1);
    }
}
