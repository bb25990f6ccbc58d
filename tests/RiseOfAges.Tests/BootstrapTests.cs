using System.Reflection;
using RiseOfAges.SimCore;
using RiseOfAges.Unity;
using UnityEngine;
using Xunit;

namespace RiseOfAges.Tests;

/// <summary>
/// The client's start as the player host joins it: one scene object with the bootstrap and the HUD,
/// run from the client project's folder with its own save folder.
/// </summary>
[Collection(nameof(EngineLoop))]
public sealed class BootstrapTests : ClientSceneTest
{
    private static RiseOfAgesBootstrap LoadScene()
    {
        GameObject scene = EngineLoop.LoadScene("RiseOfAges", typeof(RiseOfAgesBootstrap), typeof(StoneAgeHudCanvas));
        return scene.GetComponent<RiseOfAgesBootstrap>();
    }

    /// <summary>The city view names a building's object by its kind (as .NET prints it) and id.</summary>
    private static string HolderName(SimBuilding building) => $"{building.Kind}_{building.Id:00}";

    [Fact]
    public void StartsTheStoneAgeWorldBehindTheMenuAndAdvancesItsTicksAndViewOnceRunning()
    {
        RiseOfAgesBootstrap bootstrap = LoadScene();
        RunFrames(120);

        // The main menu holds the world at tick 0. Its catalog holds every era folder (the smoke
        // runner reads it by reflection too); the built-in fallback is era 1 alone.
        SimWorld world = bootstrap.World;
        Assert.True(bootstrap.IsPaused);
        Assert.Equal(0, world.Tick);
        Assert.Equal(1, world.CurrentEraIndex);
        var catalog = (EraOneBalance[])typeof(SimWorld).GetField("_eraCatalog", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(world)!;
        Assert.Equal(Directory.GetDirectories("Assets/RiseOfAges/Balance", "era_*").Length, catalog.Length);
        Assert.NotNull(bootstrap.transform.Find(HolderName(world.Buildings[0])));

        // Closing the menu unpauses: a tick a second at speed 1, two at speed 2.
        bootstrap.SetPaused(false);
        bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.House, new Int2(5, -5)));
        RunFrames(125);
        Assert.Equal(2, world.Tick);
        bootstrap.SetSimSpeed(2);
        RunFrames(120);
        Assert.Equal(6, world.Tick);

        // The hut the command placed has a view of its own, built without a direct rebuild.
        SimBuilding hut = world.Buildings.Single(building => building.Kind == BuildingKind.House);
        Assert.NotNull(bootstrap.transform.Find(HolderName(hut)));
    }

    [Fact]
    public void APlacementKeepsTheCameraWherePannedAndANewGameStartsAtTheWorkingPreset()
    {
        RiseOfAgesBootstrap bootstrap = LoadScene();
        bootstrap.SetPaused(false);
        for (int frame = 0; frame < 60; frame++)
        {
            EngineLoop.PressKey(KeyCode.D);
            EngineLoop.RunFrame();
        }

        RunFrames(120);
        // A second of D moves the working preset's x of 13 by 16 units.
        Vector3 panned = Camera.main.transform.position;
        Assert.Equal(29f, panned.x, 1);

        // Checked in the frame of the rebuild, then once settled: neither the camera nor the
        // controller's target went back to the preset.
        bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.House, new Int2(5, -5)));
        while (bootstrap.World.Buildings.Count < 2) RunFrames(1);
        Assert.Equal(panned.x, Camera.main.transform.position.x, 2);
        RunFrames(120);
        Assert.Equal(panned, Camera.main.transform.position);

        bootstrap.CreateNewGame();
        Assert.Equal(new Vector3(13f, 14.5f, -17.5f), Camera.main.transform.position);
    }

    [Fact]
    public void SaveNewGameAndLoadBringBackTheSavedTickAndBuildings()
    {
        RiseOfAgesBootstrap bootstrap = LoadScene();
        RunFrames(2);
        Assert.False(bootstrap.TryLoadGame(out string missing));
        Assert.Contains("не найдено", missing);

        bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.House, new Int2(5, -5)));
        bootstrap.World.AdvanceTicks(30);
        uint savedHash = bootstrap.World.ComputeHash();
        string path = bootstrap.SaveGame();
        Assert.StartsWith(SaveDirectory, path);

        bootstrap.CreateNewGame();
        Assert.Equal(0, bootstrap.World.Tick);
        Assert.Single(bootstrap.World.Buildings);

        Assert.True(bootstrap.TryLoadGame(out string message));
        Assert.Equal(30, bootstrap.World.Tick);
        Assert.Equal(2, bootstrap.World.Buildings.Count);
        Assert.Equal(savedHash, bootstrap.World.ComputeHash());
        Assert.Contains("тик 30", message);

        File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
        Assert.False(bootstrap.TryLoadGame(out string broken));
        Assert.Contains("не загружено", broken);
        Assert.Equal(30, bootstrap.World.Tick);
    }
}
