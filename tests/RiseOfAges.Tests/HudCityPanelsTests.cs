using RiseOfAges.SimCore;
using RiseOfAges.Unity;
using UnityEngine;
using Xunit;

namespace RiseOfAges.Tests;

/// <summary>
/// The HUD's city panels as the player host joins them (bootstrap and HUD on one scene object, run
/// from the client project's folder): each job clicked through its button, the world stepped, and
/// the screen read back.
/// </summary>
[Collection(nameof(EngineLoop))]
public sealed class HudCityPanelsTests : ClientSceneTest
{
    private readonly RiseOfAgesBootstrap _bootstrap;
    private readonly StoneAgeHudCanvas _hud;

    public HudCityPanelsTests()
    {
        GameObject scene = EngineLoop.LoadScene("RiseOfAges", typeof(RiseOfAgesBootstrap), typeof(StoneAgeHudCanvas));
        _bootstrap = scene.GetComponent<RiseOfAgesBootstrap>();
        _hud = scene.GetComponent<StoneAgeHudCanvas>();
        RunFrames(2);
        // Play starts from the menu; the ticks then come from the tests alone.
        _hud.CloseMainMenuForSmokeProof();
        _bootstrap.SetPaused(true);
    }

    private SimWorld World => _bootstrap.World;

    /// <summary>Steps the world, refreshes the HUD and lets the replaced panel rows leave at frame end.</summary>
    private void Advance(int ticks)
    {
        World.AdvanceTicks(ticks);
        _hud.RefreshNowForSmokeProof();
        RunFrames(1);
    }

    private void Click(string label)
    {
        Assert.True(EngineLoop.ClickButton(label), "no active button " + label);
        RunFrames(1);
    }

    private static bool Shows(string part) => EngineLoop.VisibleTexts().Any(text => text.Contains(part, StringComparison.Ordinal));

    /// <summary>The village script grows a city on the trade artery with a barracks, a garrison and free adults.</summary>
    private void GrowVillage()
    {
        SimDeterminismChecks.EnqueueVillageGrowthScript(World, 50);
        Advance(1800);
    }

    /// <summary>
    /// A late city reached with easy transitions, saved and loaded through the bootstrap as the
    /// menu's "Загрузить" does: the last era, the social core on with one cyber upgrade and goods
    /// for the next level.
    /// </summary>
    private void LoadLateCity(bool withSpacecraft)
    {
        EraOneBalance[] catalog = SimWorldErasTests.LoadCatalogWithEasyTransitions();
        SimWorld city = SimWorld.CreateStoneAgeSeed(catalog[0], SimDeterminismChecks.StoneAgeReplaySeed, catalog);
        city.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5)));
        city.AdvanceTicks(1);
        for (int era = 2; era <= 6; era++)
        {
            city.EnqueueCommand(SimCommand.AdvanceEra());
            city.AdvanceTicks(1);
        }

        city.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Spaceport, new Int2(12, 12)));
        city.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.AiCore, new Int2(12, 20)));
        city.EnqueueCommand(SimCommand.ActivateSocialCore());
        city.AdvanceTicks(1);
        SimBuilding spaceport = city.Buildings.Single(b => b.Kind == BuildingKind.Spaceport);
        SimBuilding aiCore = city.Buildings.Single(b => b.Kind == BuildingKind.AiCore);
        aiCore.Add(ResourceId.Data, 4);
        aiCore.Add(ResourceId.Chips, 4);
        spaceport.Add(ResourceId.AiCore, 2);
        city.EnqueueCommand(SimCommand.BuyCyberUpgrade("eco_autoflow"));
        city.AdvanceTicks(1);
        if (withSpacecraft) spaceport.Add(ResourceId.Spacecraft, 1);
        Directory.CreateDirectory(SaveDirectory);
        File.WriteAllBytes(Path.Combine(SaveDirectory, "riseofages-save.bytes"), SimWorldSnapshotCodec.Serialize(city.CaptureSnapshot()));
        Assert.True(_bootstrap.TryLoadGame(out string message), message);
        _hud.RefreshNowForSmokeProof();
        RunFrames(1);
    }

    [Fact]
    public void EconomyPanelListsResourcesWithTheirRatesAndTheAdvisorsHint()
    {
        Advance(60);
        _hud.ShowEconomyPanelForSmokeProof();
        RunFrames(1);

        Assert.True(Shows("+/мин") && Shows("Хватит") && Shows("доход/мин"));
        Assert.True(Shows("дерево"));
        Assert.True(Shows("Советник"));
        Assert.True(Shows("Камня почти нет") || Shows("Жильё почти заполнено") || Shows("Контуры спокойные"));
    }

    [Fact]
    public void TradePanelBuysARouteEscortsItAndCancelsIt()
    {
        GrowVillage();
        int routes = World.Trade.Routes.Length;
        int garrison = World.GetGarrisonCount("clubman");
        Assert.True(garrison > 0);
        Click("Торговля");

        Click("Купить\n");
        Advance(1);
        SimTradeRouteReadModel bought = World.Trade.Routes[^1];
        Assert.Equal((routes + 1, TradeDirection.Import, 4, true), (World.Trade.Routes.Length, bought.Direction, bought.RequestedVolumePerInterval, bought.Active));

        // The newest route is on top, so its buttons are the first of their label.
        Click("Охрана");
        Advance(1);
        Assert.Equal(("clubman", 1, garrison - 1), (World.Trade.Routes[^1].EscortUnitId, World.Trade.Routes[^1].EscortCount, World.GetGarrisonCount("clubman")));
        Assert.True(Shows("охрана Дубинщик 1"));

        Click("Отмена");
        Advance(1);
        Assert.False(World.Trade.Routes[^1].Active);
        Assert.Equal(garrison, World.GetGarrisonCount("clubman"));
        Assert.False(Shows("охрана Дубинщик 1"));
    }

    [Fact]
    public void BarracksCardTrainsAUnitAndLaunchesAnExpedition()
    {
        GrowVillage();
        _hud.SelectBuildingForSmokeProof(World.Buildings.First(b => b.Kind == BuildingKind.Barracks).Id);
        RunFrames(1);
        int jobs = World.UnitTrainingJobs.Count;
        int expeditions = World.Expeditions.Count;

        Click("Обучить: Дубинщик");
        Click("Поход: Дубинщик");
        Advance(1);

        Assert.Equal(jobs + 1, World.UnitTrainingJobs.Count);
        Assert.Equal(expeditions + 1, World.Expeditions.Count);
        Assert.True(Shows("Походы: Дубинщик 1"));
    }

    [Fact]
    public void EraAdvanceIsRefusedWithWhatIsMissingThenGrantedOnceAHomeStands()
    {
        // The shipped transition asks for a grown village; eased on the world's own catalog, as the
        // client's fast ladders do, it asks only for a home.
        SimWorldErasTests.EaseTransitions((EraOneBalance[])typeof(SimWorld).GetField("_eraCatalog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(World)!);
        _hud.RefreshNowForSmokeProof();
        RunFrames(1);
        Assert.True(Shows("Не хватает: дома"));
        Click("Перейти в эпоху 2");
        Assert.True(Shows("Переход ждёт хода"));
        Advance(1);
        Assert.Equal((1, 1), (World.CurrentEraIndex, World.RejectedCommandCount));
        // The answer is read by the era panel after the top bar, which shows it a refresh later.
        RunFrames(10);
        Assert.True(Shows("Переход в эпоху 2 отклонён: не хватает дома"));
        Assert.True(Shows("Перейти в эпоху 2"));

        _bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5)));
        Advance(1);
        Assert.True(Shows("Все условия выполнены"));
        Click("Перейти в эпоху 2");
        Advance(1);
        Assert.Equal(2, World.CurrentEraIndex);
        Assert.True(Shows("Эпоха: Бронзовый век"));
    }

    [Fact]
    public void PrestigePanelSwitchesTheSocialCoreOn()
    {
        Click("Престиж и лига");
        Assert.True(Shows("Кибер-древо закрыто"));

        Click("Включить социальное ядро");
        Advance(1);
        Assert.True(World.SocialPrestige.Active);
        Assert.True(Shows("Кибер-древо  |  данные 0"));
        Assert.False(EngineLoop.ClickButton("Включить социальное ядро"));
    }

    [Fact]
    public void PrestigePanelBuysTheNextCyberLevel()
    {
        LoadLateCity(false);
        _hud.ShowPrestigePanelForSmokeProof();
        RunFrames(1);
        Assert.True(Shows("Автономная логистика ур.1"));

        Click("Купить: Автономная логистика");
        Advance(1);
        Assert.Equal(2, World.SocialPrestige.Upgrades.Single(u => u.Id == "eco_autoflow").Level);
        Assert.True(Shows("Автономная логистика ур.2"));
    }

    [Fact]
    public void HighStakesNeedsASecondConfirmPress()
    {
        LoadLateCity(false);
        Click("Престиж и лига");

        Click("Высокие ставки");
        Advance(1);
        Assert.False(World.Vassalage.HighStakesOptIn);
        Click("Подтвердить");
        Advance(1);
        Assert.True(World.Vassalage.HighStakesOptIn);
        Assert.True(Shows("Высокие ставки включены"));
    }

    [Fact]
    public void AVassalRansomsItsFreedomFromThePrestigePanel()
    {
        _bootstrap.EnqueueCommand(SimCommand.CaptureWarResult("iron_crown", "city", BattleWinner.Attacker, 0x41CA9E11u, 15, 400));
        Advance(1);
        Click("Престиж и лига");
        Assert.True(Shows("город в подданстве"));
        Fix treasury = World.TreasuryCoins;

        Click("Выкуп свободы");
        Advance(1);
        Assert.Equal(SimVassalageStatus.Free, World.Vassalage.Status);
        Assert.Equal(treasury - Fix.FromInt(12), World.TreasuryCoins);
        Assert.True(Shows("Статус: свободный город"));
    }

    [Fact]
    public void SingularityMilestonePausesUnderItsOverlayAndPlayGoesOnOnceDismissed()
    {
        LoadLateCity(true);
        _bootstrap.SetPaused(false);
        Advance(1);
        Assert.True(World.SingularityVictoryTick > 0);
        Assert.True(Shows("Сингулярность достигнута"));
        Assert.True(_bootstrap.IsPaused);

        Click("Продолжить игру");
        int tick = World.Tick;
        RunFrames(130);
        Assert.False(Shows("Сингулярность достигнута"));
        Assert.Equal(tick + 2, World.Tick);
    }
}
