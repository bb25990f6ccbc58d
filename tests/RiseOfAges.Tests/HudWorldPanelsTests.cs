using RiseOfAges.SimCore;
using RiseOfAges.Unity;
using UnityEngine;
using Xunit;

namespace RiseOfAges.Tests;

/// <summary>
/// The HUD's world panels as the player host joins them: bootstrap and HUD on one scene object, the
/// world set up by the scripts the smoke runner uses, then the panels' own buttons and keys.
/// </summary>
[Collection(nameof(EngineLoop))]
public sealed class HudWorldPanelsTests : ClientSceneTest
{
    /// <summary>The scene with the menu closed and the clock held, the world scripted up to the tick.</summary>
    private static (SimWorld World, StoneAgeHudCanvas Hud) Start(Action<SimWorld> script, int tick)
    {
        GameObject scene = EngineLoop.LoadScene("RiseOfAges", typeof(RiseOfAgesBootstrap), typeof(StoneAgeHudCanvas));
        var hud = scene.GetComponent<StoneAgeHudCanvas>();
        hud.CloseMainMenuForSmokeProof();
        scene.GetComponent<RiseOfAgesBootstrap>().SetPaused(true);
        SimWorld world = scene.GetComponent<RiseOfAgesBootstrap>().World;
        script(world);
        world.AdvanceTicks(tick - world.Tick);
        RunRefresh();
        return (world, hud);
    }

    /// <summary>A click, then the tick that applies what it queued and the HUD's next refresh.</summary>
    private static void Click(SimWorld world, string label)
    {
        Assert.True(EngineLoop.ClickButton(label), "no button " + label);
        world.AdvanceTicks(1);
        RunRefresh();
    }

    /// <summary>The HUD refreshes about eight times a second, so eight frames see one.</summary>
    private static void RunRefresh()
    {
        for (int frame = 0; frame < 8; frame++) EngineLoop.RunFrame();
    }

    private static string Screen() => string.Join("\n", EngineLoop.VisibleTexts());

    [Fact]
    public void WorldMapSelectsANodeBuildsItsRoadImprovesRelationsAndShowsTheRefusedExpedition()
    {
        var (world, _) = Start(w => SimDeterminismChecks.EnqueueWorldMapScript(w), 220);
        Click(world, "Карта мира");
        Click(world, "Каменная лига");
        int relation = world.WorldMap.Nodes.Single(node => node.Id == "stone_league").Relation;

        Assert.Contains($"Каменная лига  |  нейтрал  |  отношение {relation}", Screen());
        Assert.DoesNotContain("Лесные кланы  |", Screen());
        // A city with no army stands outside every node's corridor: the card says why and the
        // march button takes no click.
        Assert.Contains("Матчмейкинг: цель «Каменная лига» слишком сильна", Screen());
        Assert.False(EngineLoop.ClickButton("Поход"));

        Click(world, "Дорога");
        Click(world, "Улучшить");
        Assert.True(world.WorldMap.Routes.Single(route => route.ToNodeId == "stone_league").Built);
        Assert.Contains("дорога 100%", Screen());
        int improved = world.WorldMap.Nodes.Single(node => node.Id == "stone_league").Relation;
        Assert.True(improved > relation);
        Assert.Contains($"Каменная лига  |  нейтрал  |  отношение {improved}", Screen());
    }

    [Fact]
    public void TheHeroIsRecalledFromTheWorldAndSentToASite()
    {
        var (world, _) = Start(w => SimDeterminismChecks.EnqueueWorldMapScript(w), 220);
        Click(world, "Карта мира");
        Assert.Contains("Герой 1 → Разбойничий перевал: идет к цели", Screen());

        Click(world, "Отозвать");
        Assert.Equal(WorldHeroMissionStage.Recalled, world.WorldMap.HeroMissions.Single().Stage);
        Assert.Contains("Герой 1 → Разбойничий перевал: отозван", Screen());

        world.AdvanceTicks(world.WorldMap.HeroMissions.Single().ReturnTick - world.Tick);
        RunRefresh();
        Click(world, "Отправить");
        SimWorldHeroMissionSnapshot mission = world.WorldMap.HeroMissions.Last();
        Assert.Equal(("poi_bandit_pass", WorldHeroMissionStage.TravelingOut), (mission.TargetId, mission.Stage));
        Assert.True(world.IsHeroAwayInWorld(1));
    }

    [Fact]
    public void TheHeroCameraPossessesTheHeroThatTheKeysThenStep()
    {
        var (world, _) = Start(w => SimDeterminismChecks.EnqueueWorldMapScript(w), 180);
        Click(world, "Камера героя");
        Assert.Equal(PossessionBodyKind.Hero, world.Possession.BodyKind);
        Int2 start = world.Possession.TargetPosition;

        EngineLoop.PressKey(KeyCode.W);
        EngineLoop.RunFrame();
        world.AdvanceTicks(1);
        RunRefresh();
        Assert.Equal(new Int2(start.X, start.Y + 1), world.Hero.TargetPosition);
        Assert.Contains($"Герой 1: клетка {world.Possession.Position.X},{world.Possession.Position.Y}", Screen());

        Click(world, "Отпустить тело");
        Assert.False(world.Possession.IsActive);
    }

    [Fact]
    public void ACitizenBodyPicksUpGoodsAndDeliversThem()
    {
        var (world, _) = Start(w => SimDeterminismChecks.EnqueueVillageGrowthScript(w, 50), 600);
        Click(world, "Камера жителя");
        Assert.Equal(PossessionBodyKind.Citizen, world.Possession.BodyKind);

        Click(world, "Взять груз");
        Assert.Equal(1, world.Possession.HeldAmount);
        Assert.Contains("груз", Screen());

        Click(world, "Доставить");
        Assert.False(world.Possession.HasHeldCargo);
        Assert.True(world.Possession.TargetBuildingId > 0);
        Assert.Contains("руки свободны", Screen());
    }

    [Fact]
    public void TheAllianceTabShowsTheSyncedAllianceRosterAndSeason()
    {
        var (world, _) = Start(w => SimDeterminismChecks.EnqueueAllianceScript(w), 3600);
        Click(world, "Карта мира");
        Click(world, "Альянс");

        string screen = Screen();
        Assert.Contains("Альянс «Аврора»", screen);
        Assert.Contains("ваша роль: офицер", screen);
        Assert.Contains("Алина — лидер", screen);
        Assert.Contains($"{world.Alliance.SeasonName}: место #{world.Alliance.ClanRank}", screen);
    }

    [Fact]
    public void TheEarthGlobeSelectsASquareAndSwitchesLayersByButtonAndKey()
    {
        var (world, _) = Start(w => SimDeterminismChecks.EnqueueTerritoryWarScript(w), 5000);
        Click(world, "Карта мира");
        Click(world, "Земля");
        Assert.DoesNotContain("Файл карты Земли", Screen());

        Click(world, "FR-043");
        Assert.Contains("Квадрат FR-043: Франкия", Screen());
        Click(world, "Войны");
        Assert.Contains("Война за FR-043: Германия → Франкия", Screen());

        // Tab steps from the war layer round to ownership, where the land the city holds shows.
        EngineLoop.PressKey(KeyCode.Tab);
        EngineLoop.RunFrame();
        Assert.Contains("Слой: владения", Screen());
        Assert.Contains("Участок FR-042", Screen());
        Click(world, "Масштаб +");
        Assert.Contains("масштаб x1.25", Screen());
    }

    /// <summary>The hero base card, here of the wave-set world: three rare pieces worn, a full inventory.</summary>
    private static SimWorld OpenHeroBaseCard(Action<SimWorld> script, int tick)
    {
        var (world, hud) = Start(script, tick);
        hud.SelectBuildingForSmokeProof(world.Buildings.First(building => building.Kind == BuildingKind.HeroBase).Id);
        return world;
    }

    [Fact]
    public void HeroCardNamesRarityCompareAndSetAndEquipsFromTheInventory()
    {
        SimWorld world = OpenHeroBaseCard(w => SimDeterminismChecks.EnqueueHeroWaveSetScript(w), 1500);
        string screen = Screen();
        Assert.Contains("шестерённая алебарда · редкий", screen);
        Assert.Contains("Сет-бонус: редкий 3/3: +3 атака, +3 защита, +6 здоровье", screen);
        // The bronze blade against the worn halberd: 6 - 12 attack, 1 - 3 defence.
        Assert.Contains("бронзовый клинок\nатк -6 защ -2", screen);

        Click(world, "бронзовый клинок");
        Assert.Equal("bronze_blade", world.Hero.WeaponItemId);
        Assert.Contains("бронзовый клинок · необычный", Screen());
        Assert.Contains("Сет-бонус: редкий 2/3", Screen());
    }

    [Fact]
    public void HeroCardCraftsAnItemAndListsTheJob()
    {
        SimWorld world = OpenHeroBaseCard(w => SimDeterminismChecks.EnqueueHeroWaveSetScript(w), 1500);
        Click(world, "дерево 3 камень 3");
        SimHeroCraftJob job = world.HeroCraftJobs.Single();
        Assert.Equal("lucky_charm", job.ItemId);
        Assert.Contains($"Крафт: оберег удачи {job.CompletionTick - world.Tick}т", Screen());
    }

    [Fact]
    public void HeroCardLearnsAnAbilityAndUsesTheActiveOne()
    {
        SimWorld world = OpenHeroBaseCard(w => SimDeterminismChecks.EnqueueHeroWaveSetScript(w), 1500);
        Click(world, "клятва щита");
        Click(world, "сбор стражи");
        Assert.True(world.Hero.HasLearnedAbility("rally_guard"));
        Assert.Contains("сбор стражи\nприменить", Screen());

        Click(world, "применить");
        Assert.True(world.Hero.ActiveAbilityCooldownUntilTick > world.Tick);
        Assert.Contains("сбор стражи\nкд", Screen());
    }

    [Fact]
    public void HeroCardSendsTheHeroToACamp()
    {
        // The hero depth world before its own first camp: none is cleared yet.
        SimWorld world = OpenHeroBaseCard(w => SimDeterminismChecks.EnqueueHeroDepthScript(w), 220);
        int battles = world.BattleEvents.Count;

        Click(world, "разведать");
        Assert.Equal(battles + 1, world.BattleEvents.Count);
        Assert.True(world.BattleEvents[^1].HeroParticipated);
        // The card turns to the camp the hero went to, with the fight's outcome.
        Assert.Contains("Лагерь героя", Screen());
        Assert.Contains("Итог: победа защитников", Screen());
        Assert.Contains("Место: -12,14  |  награда: 10 монет, berries 4, lucky_charm", Screen());
    }

    [Fact]
    public void HeroCardSendsTheHeroToADangerousCamp()
    {
        // «Лагерь опасный» asks for the first camp of difficulty 8 or more.
        SimWorld world = OpenHeroBaseCard(w => SimDeterminismChecks.EnqueueHeroDepthScript(w), 220);
        Click(world, "опасный");
        Assert.Contains("поход к лагерю \"Логово Костяного вождя\" сложн. 8", Screen());
        Assert.Equal("hero_camp_7", world.BattleEvents[^1].NationId);
    }
}
