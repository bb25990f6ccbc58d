/*
 * Drives the Stone Age canvas HUD as a player would and checks both the simulation and the
 * on-screen text. Each test loads the RiseOfAges scene with the bootstrap and HUD, starts a game
 * from the menu, then presses labelled buttons or screen pixels. Click fails the test if no button
 * has that label, then runs ten frames. ClickPixel presses the mouse and by default lets about a
 * game second pass, so queued commands reach a tick. Shows matches visible HUD text ordinally.
 */
using RiseOfAges.SimCore;
using RiseOfAges.Unity;
using UnityEngine;
using Xunit;

namespace RiseOfAges.Tests;

/// <summary>
/// The canvas HUD's own panels driven as a player drives them: button clicks by label and mouse
/// presses on the map, on the scene object that carries the bootstrap and the HUD.
/// </summary>
[Collection(nameof(EngineLoop))]
public sealed class HudCoreTests : ClientSceneTest
{
    /// <summary>
    /// Pixel (1453, 503) maps to this tile in the start camera, as the housing test checks.
    /// </summary>
    private static readonly Int2 HutTile = new Int2(5, -1);
    private readonly RiseOfAgesBootstrap _bootstrap;

    public HudCoreTests()
    {
        _bootstrap = EngineLoop.LoadScene("RiseOfAges", typeof(RiseOfAgesBootstrap), typeof(StoneAgeHudCanvas)).GetComponent<RiseOfAgesBootstrap>();
        RunFrames(5);
    }

    private SimWorld World => _bootstrap.World;

    private static void Click(string label)
    {
        // ClickButton returns false when no visible button carries the label, so a renamed or
        // hidden button fails here, not at a later assert.
        Assert.True(EngineLoop.ClickButton(label), "no button " + label);
        RunFrames(10);
    }

    /// <summary>Presses the left button at the screen pixel (as the player host's "mouse X Y") and lets a game second pass.</summary>
    private static void ClickPixel(float x, float y, int frames = 70)
    {
        EngineLoop.PressMouse(new Vector2(x, y));
        RunFrames(frames);
    }

    private static bool Shows(string text) => EngineLoop.VisibleTexts().Any(line => line.Contains(text, StringComparison.Ordinal));

    private void StartNewGame()
    {
        Click("Новая игра");
    }

    [Fact]
    public void MainMenuHoldsTheWorldAtStartAndItsButtonsStartPauseResumeAndQuit()
    {
        Assert.True(Shows("Путь цивилизации"));
        Assert.True(_bootstrap.IsPaused);
        // The world stays paused until the menu is dismissed, so these frames must leave the tick
        // at 0.
        RunFrames(120);
        Assert.Equal(0, World.Tick);

        StartNewGame();
        Assert.False(Shows("Путь цивилизации"));
        // At normal speed a tick takes about sixty frames, so 125 frames reach tick 2.
        RunFrames(125);
        Assert.Equal(2, World.Tick);
        Assert.True(Shows("тик 2  |  казна"));

        // The bar's menu button pauses again; continuing restores the running state.
        Click("Меню");
        Assert.True(Shows("Путь цивилизации"));
        Assert.True(_bootstrap.IsPaused);
        Click("Продолжить");
        Assert.False(_bootstrap.IsPaused);
        Click("Меню");
        Click("Выход");
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void HousingTabAndHutCardPlaceAHutOnTheClickedTileAndTheTutorialMovesOn()
    {
        StartNewGame();
        Assert.True(Shows("Обучение 1/12"));
        Fix treasury = World.TreasuryCoins;
        Fix cost = World.GetBuildCost(BuildingKind.Hut);

        Click("Жилье");
        Click("Хижина");
        ClickPixel(1453, 503); // the hut tile (5,-1) in the start camera

        SimBuilding hut = World.Buildings.Single(building => building.Kind == BuildingKind.Hut);
        Assert.Equal(HutTile, hut.Position);
        // The treasury must drop by exactly the hut's build cost, read before placing it.
        Assert.Equal(treasury - cost, World.TreasuryCoins);
        Assert.True(Shows("Обучение 2/12"));
        Assert.True(Shows("Хижина #02: нет дороги"));
    }

    [Fact]
    public void RoadToolLaysTheClickedPathAndTheHutsAlarmClears()
    {
        StartNewGame();
        // Placing the hut by command skips the housing tab, so the test starts from a hut with no
        // road.
        _bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, HutTile));
        RunFrames(70);
        Assert.True(Shows("Хижина #02: нет дороги"));

        Click("Строить дорогу");
        ClickPixel(1178, 718, 2); // tile (2,0)
        ClickPixel(1218, 612); // tile (3,-1)

        Assert.Equal(3, World.RoadTiles.Count);
        // Buildings[1] is the hut; index 0 is the town hall at (0,0).
        Assert.True(World.GetBuildingReadModel(World.Buildings[1].Id).RoadConnected);
        Assert.False(Shows("нет дороги"));
        Assert.True(Shows("Обучение 3/12"));
    }

    [Fact]
    public void BuildingCardOpensOnClickAndItsUpgradeAndDemolishButtonsReachTheWorld()
    {
        StartNewGame();
        _bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, HutTile));
        RunFrames(70);

        // The town hall upgrades for coins; the hut grows by itself and only offers demolition.
        ClickPixel(992, 799, 10); // the town hall (0,0)
        Assert.True(Shows("Ратуша #01"));
        Click("Улучшить");
        RunFrames(60);
        // The town hall is Buildings[0]; level 2 shows the card's upgrade reached the world.
        Assert.Equal(2, World.Buildings[0].Level);

        ClickPixel(1453, 503, 10);
        Assert.True(Shows("Хижина #02"));
        // A hut's card offers no upgrade button, only demolition.
        Assert.True(Shows("Дом растет сам"));
        Click("Снести");
        RunFrames(60);
        Assert.DoesNotContain(World.Buildings, building => building.Kind == BuildingKind.Hut);
    }

    [Fact]
    public void PauseAndSpeedButtonsSetTheWorldsPace()
    {
        StartNewGame();
        Click("Пауза");
        int tick = World.Tick;
        RunFrames(180);
        // While paused, 180 frames must not move the tick.
        Assert.Equal(tick, World.Tick);
        Assert.True(Shows("пауза"));

        Click("Пуск");
        Click("x3");
        tick = World.Tick;
        RunFrames(120);
        // At x3, 120 frames give six ticks instead of the two at normal speed.
        Assert.Equal(tick + 6, World.Tick);
        Assert.True(Shows("x3*"));
    }

    [Fact]
    public void AlarmButtonOpensTheBuildingsCardAndNamesTheAction()
    {
        StartNewGame();
        _bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, HutTile));
        RunFrames(70);

        // The alarm line is itself a button; clicking it opens the hut's card with the advised
        // action.
        Click("Хижина #02: нет дороги");

        Assert.True(Shows("Что сделать: выбери «Строить дорогу»"));
        Assert.True(Shows("Уровень 1  |  нет дороги"));
    }
}
