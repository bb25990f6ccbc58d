/*
 * Tests world-map play: expeditions against nations, the limits on who may be attacked, diplomacy
 * and world routes, hero missions to sites, aid squads, and determinism of scripted runs. Most
 * tests start from a garrisoned town, built by editing a snapshot so some citizens become jobless
 * and can be trained into clubmen. They then queue commands through Apply and step to each
 * mission's midpoint, arrival or return tick. RejectedCommandCount is cumulative, so several tests
 * check its running total after each refused order.
 */
using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldWorldMapTests
{
    /// <summary>
    /// Every world starts from this seed, so rosters, ratings and battle results repeat between
    /// runs.
    /// </summary>
    private const ulong Seed = 42;

    /// <summary>
    /// A town on the artery with a barracks, whose courtiers move into a hut without work so the
    /// barracks can train them into the given number of clubmen.
    /// </summary>
    private static SimWorld CreateGarrisonedTown(int clubmen)
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        SimDeterminismChecks.EnqueueTradeArteryConnector(world, 1);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, 2));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5), 1, 2));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, new Int2(11, 9), 1, 2));
        // Two ticks let the placements take effect, so the hut, storage and barracks appear in the
        // snapshot.
        world.AdvanceTicks(2);
        var snapshot = world.CaptureSnapshot();
        var hut = world.Buildings.Single(b => b.Kind == BuildingKind.Hut).Id;
        // Citizens 1 through clubmen are moved into the hut with no job and zeroed counters, while
        // their hunger, happiness, coins and age are kept. Citizen 0 is left as it was so it can
        // become the trainer. The roster must hold more citizens than the requested count.
        for (var index = 1; index <= clubmen; index++)
        {
            var c = snapshot.Citizens[index];
            snapshot.Citizens[index] = new SimCitizenSnapshot(
                c.Id, hut, 0, "unemployed", 0, c.HungerRaw, c.HappinessRaw, c.CoinsRaw, c.AgeTicks, 0, 0, 0, false, 0);
        }

        var storage = snapshot.Buildings.Single(b => b.Kind == BuildingKind.Storage);
        // The inventory array is indexed by the ResourceId's integer value; one wood is stored per
        // recruit.
        storage.Inventory[(int)ResourceId.Wood] = clubmen;
        // Restore replaces the live state with the edited snapshot, so the lookups below see the
        // edited citizens and storage.
        world.Restore(snapshot);
        var barracks = world.Buildings.Single(b => b.Kind == BuildingKind.Barracks);
        // Asserting the returned bool stops setup here if the assignment fails, instead of
        // surfacing later as a short garrison.
        Assert.True(world.AssignCitizenWork(world.Citizens[0].Id, barracks.Id, "trainer"));
        world.EnqueueCommand(SimCommand.TrainUnit("clubman", clubmen));
        world.AdvanceTicks(46);
        // Confirms the 46 ticks were enough to train every clubman, so tests can rely on the exact
        // garrison size.
        Assert.Equal(clubmen, world.GetGarrisonCount("clubman"));
        return world;
    }

    /// <summary>
    /// Queues all the commands in order and applies them in one tick, so a test can send several
    /// orders and check their combined effect.
    /// </summary>
    private static void Apply(SimWorld world, params SimCommand[] commands)
    {
        foreach (var command in commands)
        {
            world.EnqueueCommand(command);
        }

        world.AdvanceTicks(1);
    }

    private static SimWorldNodeReadModel Node(SimWorld world, string id) => world.WorldMap.Nodes.Single(n => n.Id == id);

    /// <summary>
    /// Rebuilds the corridor text the refusal must contain. The minimum is half the player's rating
    /// but at least 1; the maximum is 180% of it but never below the minimum. A rating of 10 gives
    /// 5–18. A rating of 1 gives 0 by integer division, so both ends become 1.
    /// </summary>
    private static string Corridor(SimWorld world)
    {
        var player = world.SocialPrestige.PlayerPowerRating;
        var minimum = Math.Max(1, player * 50 / 100);
        return $"допустимый коридор {minimum}–{Math.Max(minimum, player * 180 / 100)}";
    }

    [Fact]
    public void ExpeditionFightsTheNodeHalfWayAndBringsItsSurvivorsHome()
    {
        var world = CreateGarrisonedTown(4);
        var treasury = world.TreasuryCoins;
        // Passing reason as the assertion message shows the refusal text if the check fails.
        Assert.True(world.CanLaunchExpedition("salt_marsh", "clubman", 4, out var reason), reason);

        Apply(world, SimCommand.LaunchExpedition("salt_marsh", "clubman", 4));

        var expedition = Assert.Single(world.Expeditions);
        Assert.Equal(("salt_marsh", "clubman", 4), (expedition.NationId, expedition.UnitId, expedition.Count));
        // All four clubmen leave the garrison at launch.
        Assert.Equal(0, world.GarrisonTotal);
        // Provisions cost half the troops' training price.
        Assert.Equal(treasury - Fix.FromInt(24), world.TreasuryCoins);

        // The battle happens at the midpoint between StartTick and ReturnTick; integer division
        // rounds down, so a start of 10 and a return of 31 put it at tick 20.
        world.AdvanceTicks(expedition.StartTick + ((expedition.ReturnTick - expedition.StartTick) / 2) - world.Tick);
        var battle = world.BattleEvents.Last();
        Assert.Equal((SimBattleEventKind.Expedition, "salt_marsh", 4), (battle.Kind, battle.NationId, battle.AttackerStart));
        Assert.Equal(WorldRelationStatus.War, Node(world, "salt_marsh").Status);
        var survivors = battle.AttackerStart - battle.AttackerLosses;
        // After the battle the expedition's Count is reduced to the survivors.
        Assert.Equal(survivors, world.Expeditions.Sum(e => e.Count));

        world.AdvanceTicks(expedition.ReturnTick - world.Tick);
        Assert.Empty(world.Expeditions);
        Assert.Equal(survivors, world.GetGarrisonCount("clubman"));
    }

    [Fact]
    public void AttacksOutsideThePowerCorridorOrOnAlliesAreRefused()
    {
        var world = CreateGarrisonedTown(4);

        // iron_crown is rated above the corridor. The reason names its rating and the corridor,
        // and the launch check returns the very same text.
        Assert.False(world.CanAttackWorldNode("iron_crown", out var reason));
        Assert.Contains($"слишком сильна (рейтинг {world.GetWorldNodePowerRating("iron_crown")})", reason);
        Assert.Contains(Corridor(world), reason);
        Assert.False(world.CanLaunchExpedition("iron_crown", "clubman", 1, out var launchReason));
        Assert.Equal(reason, launchReason);
        // With a target inside the corridor, asking for 5 clubmen when 4 are garrisoned fails on
        // the garrison size instead.
        Assert.False(world.CanLaunchExpedition("salt_marsh", "clubman", 5, out launchReason));
        Assert.Equal("В гарнизоне 4 из 5 юнитов типа clubman.", launchReason);

        // An ally is never a target, whatever its rating.
        Apply(world, SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.ImproveRelations));
        Apply(world, SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.FormAlliance));
        Assert.False(world.CanAttackWorldNode("forest_clans", out reason));
        Assert.Equal("Лесные кланы: союзник, атаковать нельзя.", reason);

        var rejected = world.RejectedCommandCount;
        Apply(world, SimCommand.LaunchExpedition("iron_crown", "clubman", 1), SimCommand.LaunchExpedition("forest_clans", "clubman", 1));
        // Both launches are refused when applied, so no expedition starts and all 4 clubmen stay
        // home.
        Assert.Equal(rejected + 2, world.RejectedCommandCount);
        Assert.Empty(world.Expeditions);
        Assert.Equal(4, world.GarrisonTotal);
    }

    [Fact]
    public void DiplomacyAndWorldRoutesFollowRelationsAndCost()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        world.AdvanceTicks(1);
        var treasury = world.TreasuryCoins;
        var route = world.WorldMap.Routes.Single(r => r.ToNodeId == "forest_clans");
        // The forest_clans route starts unbuilt and runs from the city node.
        Assert.Equal(("city", false), (route.FromNodeId, route.Built));

        Apply(world, SimCommand.BuildWorldRoute("forest_clans"));
        route = world.WorldMap.Routes.Single(r => r.ToNodeId == "forest_clans");
        Assert.Equal((true, 100), (route.Built, route.Health));
        // Wood and stone at base price for every tile of the route.
        var cost = Fix.FromInt(route.DistanceTicks / 8 * 4);
        Assert.Equal(treasury - cost, world.TreasuryCoins);

        // The alliance needs relation 50: the trade partners start at 30 and a gift adds 20.
        Apply(world, SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.FormAlliance));
        // Too early: the relation is still below what an alliance needs, which gives the first
        // rejection.
        Assert.Equal(1, world.RejectedCommandCount);
        Apply(world, SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.ImproveRelations));
        Assert.Equal(50, Node(world, "forest_clans").Relation);
        Apply(world, SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.FormAlliance));
        Assert.Equal(WorldRelationStatus.Allied, Node(world, "forest_clans").Status);

        Apply(world, SimCommand.SetWorldDiplomacy("stone_league", WorldDiplomacyAction.Embargo));
        // An embargo sets the status and lowers stone_league's relation to 15.
        Assert.Equal((WorldRelationStatus.Embargo, 15), (Node(world, "stone_league").Status, Node(world, "stone_league").Relation));
        Apply(world, SimCommand.SetWorldDiplomacy("stone_league", WorldDiplomacyAction.DeclareWar));
        Apply(world, SimCommand.BuildWorldRoute("stone_league"), SimCommand.BuildWorldRoute("forest_clans"));
        // The route to stone_league, now at war, and the second route to forest_clans, already
        // built, are both refused, so the total reaches 3.
        Assert.Equal(3, world.RejectedCommandCount);
        Apply(world, SimCommand.SetWorldDiplomacy("stone_league", WorldDiplomacyAction.MakePeace));
        // Peace returns the status to neutral, but the relation stays at -25, so the loss from
        // declaring war is not undone.
        Assert.Equal((WorldRelationStatus.Neutral, -25), (Node(world, "stone_league").Status, Node(world, "stone_league").Relation));
    }

    [Fact]
    public void HeroMissionClearsTheSiteAndPaysOnReturnAndARecalledHeroComesBackEmptyHanded()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.HeroBase, new Int2(11, 9), 1, 2));
        world.AdvanceTicks(2);
        var experience = world.Hero.Experience;

        // Hero 1 is marked away, and its target moves to the map position of the bandit pass.
        Apply(world, SimCommand.SendHeroToWorld(1, "poi_bandit_pass"));
        var mission = Assert.Single(world.WorldMap.HeroMissions);
        Assert.True(world.IsHeroAwayInWorld(1));
        Assert.Equal(new Int2(18, 24), world.Hero.TargetPosition);
        Apply(world, SimCommand.SendHeroToWorld(1, "poi_old_ruins"));
        // A second order while the hero is away is refused.
        Assert.Equal(1, world.RejectedCommandCount);

        world.AdvanceTicks(mission.ArrivalTick - world.Tick);
        Assert.Equal(WorldHeroMissionStage.Exploring, world.WorldMap.HeroMissions[0].Stage);
        // The encounter ends within these 120 ticks: the site is cleared, and the mission turns
        // for home with 15 loot coins and the lucky_charm.
        world.AdvanceTicks(120);
        mission = world.WorldMap.HeroMissions[0];
        Assert.Equal((WorldHeroMissionStage.Returning, true, 15, "lucky_charm"), (mission.Stage, mission.Success, mission.LootCoins, mission.RewardItemId));
        Assert.Equal((SimBattleEventKind.HeroEncounter, "poi_bandit_pass"), (world.BattleEvents.Last().Kind, world.BattleEvents.Last().NationId));
        Assert.True(world.WorldMap.Pois.Single(p => p.Id == "poi_bandit_pass").Cleared);

        world.AdvanceTicks(mission.ReturnTick - world.Tick);
        Assert.Equal(WorldHeroMissionStage.Complete, world.WorldMap.HeroMissions[0].Stage);
        Assert.False(world.IsHeroAwayInWorld(1));
        // Experience and the item are granted only when the mission completes back home, not at
        // the encounter.
        Assert.Equal(experience + mission.Experience, world.Hero.Experience);
        Assert.Contains("lucky_charm", world.HeroInventory);
        Apply(world, SimCommand.SendHeroToWorld(1, "poi_bandit_pass"));
        // A cleared site cannot be targeted again, bringing rejections to 2.
        Assert.Equal(2, world.RejectedCommandCount);

        Apply(world, SimCommand.SendHeroToWorld(1, "poi_old_ruins"));
        world.AdvanceTicks(10);
        Apply(world, SimCommand.RecallHeroFromWorld(1));
        var recalled = world.WorldMap.HeroMissions[1];
        // The way back takes as long as the way out so far.
        Assert.Equal((WorldHeroMissionStage.Recalled, world.Tick - recalled.StartTick), (recalled.Stage, recalled.ReturnTick - world.Tick));
        Assert.True(world.IsHeroAwayInWorld(1));
        world.AdvanceTicks(recalled.ReturnTick - world.Tick);
        Assert.False(world.IsHeroAwayInWorld(1));
        // A recalled mission never reaches its site, so the ruins stay uncleared.
        Assert.False(world.WorldMap.Pois.Single(p => p.Id == "poi_old_ruins").Cleared);
    }

    [Fact]
    public void AidSquadHoldsTheNeighbourAndReturnsItsSurvivors()
    {
        var world = CreateGarrisonedTown(2);
        Apply(world, SimCommand.SendAidTroops("forest_clans", "clubman", 2));
        // This first aid order is refused while no war is declared against salt_marsh and the
        // social core is inactive.
        Assert.Equal(1, world.RejectedCommandCount);

        Apply(world, SimCommand.ActivateSocialCore(), SimCommand.SetWorldDiplomacy("salt_marsh", WorldDiplomacyAction.DeclareWar));
        Apply(world, SimCommand.SendAidTroops("salt_marsh", "clubman", 2), SimCommand.SendAidTroops("forest_clans", "clubman", 2));
        // The order to aid salt_marsh, now the enemy, is refused; aid to forest_clans is accepted
        // and takes both clubmen.
        Assert.Equal(2, world.RejectedCommandCount);
        var mission = Assert.Single(world.SocialPrestige.AidMissions);
        Assert.Equal((SimAidMissionKind.PlayerDefendsNeighbor, "forest_clans", SimAidMissionStage.TravelingOut), (mission.Kind, mission.NodeId, mission.Stage));
        Assert.Equal(0, world.GarrisonTotal);

        world.AdvanceTicks(mission.ArrivalTick - world.Tick);
        Assert.Equal(SimAidMissionStage.ReadyForBattle, world.SocialPrestige.AidMissions[0].Stage);
        world.AdvanceTicks(120);
        mission = world.SocialPrestige.AidMissions[0];
        var battle = world.BattleEvents.Last();
        // The squad fights as the defender in a raid on forest_clans, and the mission counts as a
        // success only if the defender side wins.
        Assert.Equal((SimBattleEventKind.Raid, "forest_clans", 2), (battle.Kind, battle.NationId, battle.DefenderStart));
        Assert.Equal((SimAidMissionStage.Returning, battle.Winner == BattleWinner.Defender), (mission.Stage, mission.Success));
        // Survivors are the two sent minus the defender's losses, and only they rejoin the
        // garrison.
        Assert.Equal(2 - battle.DefenderLosses, mission.Survivors);

        world.AdvanceTicks(mission.ReturnTick - world.Tick);
        Assert.Empty(world.SocialPrestige.AidMissions);
        Assert.Equal(mission.Survivors, world.GetGarrisonCount("clubman"));
    }

    [Fact]
    public void WorldMapAndAlliedAidScriptsEndOnTheSameHashTwiceAndAcrossASnapshot()
    {
        // Each script runs in three worlds from the same seed. Two run straight through; the third
        // stops halfway, is serialized and decoded into a fresh world, then finishes the run. All
        // must end on the same hash. With an odd tick count such as 101, the restored world runs
        // 50 then 51 ticks, so the total still matches.
        foreach (var (script, ticks) in new (Action<SimWorld>, int)[]
        {
            (SimDeterminismChecks.EnqueueWorldMapScript, SimDeterminismChecks.WorldMapScriptTicks),
            (SimDeterminismChecks.EnqueueAlliedAidScript, SimDeterminismChecks.AlliedAidScriptTicks),
        })
        {
            var first = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
            var second = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
            var halfway = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
            script(first);
            script(second);
            script(halfway);
            first.AdvanceTicks(ticks);
            second.AdvanceTicks(ticks);
            halfway.AdvanceTicks(ticks / 2);
            var restored = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
            restored.Restore(SimWorldSnapshotCodec.Deserialize(SimWorldSnapshotCodec.Serialize(halfway.CaptureSnapshot())));
            restored.AdvanceTicks(ticks - (ticks / 2));
            Assert.Equal(first.ComputeHash(), second.ComputeHash());
            Assert.Equal(first.ComputeHash(), restored.ComputeHash());
        }
    }
}
