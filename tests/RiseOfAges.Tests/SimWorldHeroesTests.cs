/*
 * Tests the hero RPG layer of SimWorld. It covers the hero base that unlocks heroes and roster
 * slots, gear swapped through a shared inventory, camp battles, defeat and revival, crafting,
 * ability trees with cooldowns, possession of a hero or a citizen, and deterministic replay of the
 * hero scripts. CreateHeroTown queues a road grid and a hero base and runs two ticks, so a hero
 * exists. Apply enqueues a batch and advances one tick, so the commands take effect together in
 * queue order. Most checks compare RejectedCommandCount before and after a batch, to pin down
 * exactly which commands the world refused.
 */
using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldHeroesTests
{
    private const ulong Seed = 42;
    /// <summary>
    /// The hero base tile; new and revived heroes are expected to stand here.
    /// </summary>
    private static readonly Int2 HeroBaseTile = new(11, 9);

    private static SimWorld CreateHeroTown()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.HeroBase, HeroBaseTile, 1, 2));
        // Two ticks are advanced before any test command is queued.
        world.AdvanceTicks(2);
        return world;
    }

    /// <summary>
    /// All commands take effect within the one tick, in the order given, so later ones see what
    /// earlier ones did.
    /// </summary>
    private static void Apply(SimWorld world, params SimCommand[] commands)
    {
        foreach (var command in commands)
        {
            world.EnqueueCommand(command);
        }

        world.AdvanceTicks(1);
    }

    /// <summary>
    /// Returns at once if the hero is not recovering; otherwise steps a tick at a time until
    /// recovery ends.
    /// </summary>
    private static void WaitUntilRecovered(SimWorld world)
    {
        while (world.Hero.IsRecovering(world.Tick))
        {
            world.AdvanceTicks(1);
        }
    }

    [Fact]
    public void HeroBaseOpensTheGameWithAStarterKitAndItsLevelsAreRosterSlots()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        world.AdvanceTicks(1);
        // Without a hero base the RPG layer is off and there are no roster slots.
        Assert.False(world.IsHeroRpgActive);
        Assert.Equal(0, world.HeroRosterCapacity);

        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 0);
        // Placing the base starts the RPG with the starter kit in the inventory and a single hero.
        Apply(world, SimCommand.PlaceBuilding(BuildingKind.HeroBase, HeroBaseTile));
        Assert.True(world.IsHeroRpgActive);
        Assert.Equal(new[] { "stone_axe", "hide_vest" }, world.HeroInventory);
        Assert.Single(world.Heroes);

        var heroBase = world.Buildings.Single(b => b.Kind == BuildingKind.HeroBase);
        // Level 2 gives two roster slots, filled by heroes 1 and 2; world.Hero is the same object
        // as the first entry, and the new hero starts on the base tile.
        Apply(world, SimCommand.UpgradeBuilding(heroBase.Id));
        Assert.Equal(2, world.HeroRosterCapacity);
        Assert.Equal(new[] { 1, 2 }, world.Heroes.Select(h => h.Id));
        Assert.Same(world.Hero, world.Heroes[0]);
        Assert.Equal(HeroBaseTile, world.Heroes[1].Position);
    }

    [Fact]
    public void GearIsSwappedThroughTheInventoryAndAddsToTheEffectiveStats()
    {
        var world = CreateHeroTown();
        Apply(world,
            SimCommand.EquipHeroItem(1, "stone_axe", HeroItemSlot.Weapon),
            SimCommand.EquipHeroItem(1, "hide_vest", HeroItemSlot.Weapon),
            SimCommand.EquipHeroItem(1, "lucky_charm", HeroItemSlot.Accessory));
        // Wrong slot, and an item the inventory does not hold.
        Assert.Equal(2, world.RejectedCommandCount);
        Assert.Equal("stone_axe", world.Hero.WeaponItemId);
        // Only the axe was equipped, adding 3 to attack.
        Assert.Equal(world.Hero.Attack + 3, world.GetHeroEffectiveAttack(1));

        // Equipping the vest as armor and unequipping the weapon sends the axe back to the
        // inventory; the vest then adds 2 defense and 4 health, and attack returns to base.
        Apply(world, SimCommand.EquipHeroItem(1, "hide_vest", HeroItemSlot.Armor), SimCommand.UnequipHeroItem(1, HeroItemSlot.Weapon));
        Assert.Equal(new[] { "stone_axe" }, world.HeroInventory);
        Assert.Equal(world.Hero.Attack, world.GetHeroEffectiveAttack(1));
        Assert.Equal(world.Hero.Defense + 2, world.GetHeroEffectiveDefense(1));
        Assert.Equal(world.Hero.Health + 4, world.GetHeroEffectiveHealth(1));
        Assert.Equal("common 1/3", world.GetHeroSetSummary(1));

        // 200 ticks must be enough for the hero to reach the station at (14,7) and stay there.
        Apply(world, SimCommand.SetHeroStation(1, new Int2(14, 7)));
        world.AdvanceTicks(200);
        Assert.True(world.Hero.HasStation);
        Assert.Equal(new Int2(14, 7), world.Hero.Position);
    }

    [Fact]
    public void CampIsFoughtInThreeWavesAndAWinClearsItWithLootAndExperience()
    {
        var world = CreateHeroTown();
        // Treasury before the fight, to be matched against the coin loot.
        var treasury = world.TreasuryCoins;
        // The gear is equipped in the same tick as the exploration, so it already counts in the
        // fight.
        Apply(world,
            SimCommand.EquipHeroItem(1, "stone_axe", HeroItemSlot.Weapon),
            SimCommand.EquipHeroItem(1, "hide_vest", HeroItemSlot.Armor),
            SimCommand.ExploreHeroCamp(1, 2, new Int2(-12, 14)));

        var battle = world.BattleEvents.Last();
        Assert.Equal(SimBattleEventKind.HeroEncounter, battle.Kind);
        Assert.True(battle.HeroParticipated);
        // The hero is on the defending side of this event: the defender wins, every attacker is
        // lost and the camp ends up cleared.
        Assert.Equal(BattleWinner.Defender, battle.Winner);
        Assert.Equal(new[] { "scouting", "waves", "rout" }, battle.Stages.Select(s => s.StageId));
        Assert.Equal(battle.AttackerStart, battle.AttackerLosses);
        Assert.Equal(new[] { 1 }, world.ClearedHeroCamps);
        Assert.True(world.GetHeroCampReadModels().Single(c => c.Id == 1).IsCleared);
        // Loot names a good by its id, not by an alias the enum may print (Wood as Planks).
        Assert.Equal("20 монет, wood 8, bronze_blade", world.GetHeroCampReadModels().Single(c => c.Id == 2).ExpectedLoot);
        // The win gives 20 experience, all the hero has, and the treasury gains exactly the raw
        // coin loot.
        Assert.Equal(20, battle.HeroExperienceGained);
        Assert.Equal(20, world.Hero.Experience);
        Assert.Equal(treasury + new Fix(battle.LootCoinsRaw), world.TreasuryCoins);
        Assert.Contains("lucky_charm", world.HeroInventory);

        // A cleared camp and a tile with no camp are not fought.
        WaitUntilRecovered(world);
        var rejected = world.RejectedCommandCount;
        Apply(world, SimCommand.ExploreHeroCamp(1, 2, new Int2(-12, 14)), SimCommand.ExploreHeroCamp(1, 2, new Int2(0, 30)));
        Assert.Equal(rejected + 2, world.RejectedCommandCount);
        // No new battle event was recorded for either refused exploration.
        Assert.Single(world.BattleEvents);
    }

    [Fact]
    public void LostExplorationRetreatsButALostClearingFallsUntilRevived()
    {
        var world = CreateHeroTown();
        // Here the attacker wins, so the hero has lost the exploration.
        Apply(world, SimCommand.ExploreHeroCamp(1, 12, new Int2(-18, 15)));
        Assert.Equal(BattleWinner.Attacker, world.BattleEvents.Last().Winner);
        // A lost exploration leaves the hero standing but recovering, and no camp is cleared.
        Assert.False(world.Hero.IsFallen);
        Assert.True(world.Hero.IsRecovering(world.Tick));
        Assert.Empty(world.ClearedHeroCamps);

        WaitUntilRecovered(world);
        // A lost clearing at the same camp makes the hero fall, with zero effective health.
        Apply(world, SimCommand.ClearHeroCamp(1, 12, new Int2(-18, 15)));
        Assert.True(world.Hero.IsFallen);
        Assert.Equal(0, world.GetHeroEffectiveHealth(1));

        var rejected = world.RejectedCommandCount;
        // Before the revive cooldown ends, both reviving and exploring with the fallen hero are
        // refused.
        Apply(world, SimCommand.ReviveHero(1), SimCommand.ExploreHeroCamp(1, 2, new Int2(-12, 14)));
        Assert.Equal(rejected + 2, world.RejectedCommandCount);

        // Advancing by the difference lands exactly on the cooldown tick; the revive then
        // succeeds, and the hero returns to the base tile, still recovering.
        world.AdvanceTicks(world.Hero.ReviveCooldownUntilTick - world.Tick);
        Apply(world, SimCommand.ReviveHero(1));
        Assert.False(world.Hero.IsFallen);
        Assert.Equal(HeroBaseTile, world.Hero.Position);
        Assert.True(world.Hero.IsRecovering(world.Tick));
    }

    [Fact]
    public void CraftTakesItsInputsAtOnceAndDeliversTheItemWhenDone()
    {
        var world = CreateHeroTown();
        // Failures are queried without spending anything: an unknown recipe, one from a later era,
        // and one needing a toolmaker.
        Assert.Equal("Нет рецепта для gear_halberd.", world.GetHeroCraftFailure("gear_halberd"));
        Assert.Equal("Нужна эпоха 3.", world.GetHeroCraftFailure("iron_sword"));
        Assert.Equal("Нужна мастерская инструментов уровня 1.", world.GetHeroCraftFailure("hide_vest"));

        Apply(world, SimCommand.PlaceBuilding(BuildingKind.Toolmaker, new Int2(16, 9)));
        // Each vest takes 2 berries, and the loop queues crafts + 1 commands: with 11 berries, 5
        // crafts succeed and the sixth is refused.
        var berries = world.Get(ResourceId.Berries);
        var crafts = berries / 2;
        for (var index = 0; index <= crafts; index++)
        {
            world.EnqueueCommand(SimCommand.CraftHeroItem("hide_vest"));
        }

        var rejected = world.RejectedCommandCount;
        world.AdvanceTicks(1);
        // The last craft finds no berries left and is refused with the reason shown to the player.
        Assert.Equal(rejected + 1, world.RejectedCommandCount);
        // Inputs are taken when a job starts, so both the job list and the berry drop show right
        // away.
        Assert.Equal(crafts, world.HeroCraftJobs.Count);
        Assert.Equal(berries - (2 * crafts), world.Get(ResourceId.Berries));
        Assert.StartsWith("Не хватает berries: нужно 2, есть ", world.GetHeroCraftFailure("hide_vest"));

        // Reaching the first job's completion tick empties the list, so all jobs queued in that
        // one tick finish together.
        world.AdvanceTicks(world.HeroCraftJobs[0].CompletionTick - world.Tick);
        Assert.Empty(world.HeroCraftJobs);
        // The starter vest plus one more per craft.
        Assert.Equal(1 + crafts, world.HeroInventory.Count(item => item == "hide_vest"));
    }

    [Fact]
    public void AbilitiesAreLearnedInTreeOrderAndActiveOnesWaitForTheirCooldown()
    {
        var world = CreateHeroTown();
        Assert.Equal("Нужен уровень 2.", world.GetHeroAbilityFailure(1, "shield_oath"));
        // The experience is added directly on the hero object rather than by a command, and lifts
        // it to level 3.
        world.Hero.AddExperience(100);
        Assert.Equal(3, world.Hero.Level);
        Assert.Equal("Сначала изучи shield_oath.", world.GetHeroAbilityFailure(1, "rally_guard"));

        // Both learns succeed and exactly one of the two uses is refused; the accepted use sets a
        // cooldown 600 ticks ahead.
        Apply(world,
            SimCommand.LearnHeroAbility(1, "shield_oath"),
            SimCommand.LearnHeroAbility(1, "rally_guard"),
            SimCommand.UseHeroAbility(1, "rally_guard"),
            SimCommand.UseHeroAbility(1, "shield_oath"));
        Assert.Equal(1, world.RejectedCommandCount);
        // The learned list puts rally_guard first, not in the order the abilities were learned.
        Assert.Equal(new[] { "rally_guard", "shield_oath" }, world.Hero.LearnedAbilityIds);
        Assert.Equal(0, world.Hero.AbilityPoints);
        Assert.Equal("Нужно очков способностей: 1.", world.GetHeroAbilityFailure(1, "warrior_drill"));
        Assert.Equal(world.Hero.Defense + 1, world.GetHeroEffectiveDefense(1));
        var readyTick = world.Tick + 600;
        Assert.Equal(readyTick, world.Hero.ActiveAbilityCooldownUntilTick);

        // A use during the cooldown is refused.
        Apply(world, SimCommand.UseHeroAbility(1, "rally_guard"));
        Assert.Equal(2, world.RejectedCommandCount);
        // Stops one tick short, so the next Apply lands exactly on readyTick, where the use is
        // accepted and the count stays at 2.
        world.AdvanceTicks(readyTick - world.Tick - 1);
        Apply(world, SimCommand.UseHeroAbility(1, "rally_guard"));
        Assert.Equal(2, world.RejectedCommandCount);
    }

    [Fact]
    public void PossessedHeroIsSteeredAlongWithItsBody()
    {
        var world = CreateHeroTown();
        // The move is accepted and sets the target, while one of the two possessions is refused.
        Apply(world, SimCommand.PossessHero(1), SimCommand.MoveControlled(new Int2(3, 2)), SimCommand.PossessHero(1));
        Assert.Equal(1, world.RejectedCommandCount);
        Assert.Equal(PossessionBodyKind.Hero, world.Possession.BodyKind);
        Assert.Equal(PossessionActionKind.Moving, world.Possession.ActionKind);
        Assert.Equal(new Int2(3, 2), world.Hero.TargetPosition);

        // 30 ticks cover the walk to (3,2), and the possession's position follows the hero's body.
        world.AdvanceTicks(30);
        Assert.Equal(new Int2(3, 2), world.Hero.Position);
        Assert.Equal(new Int2(3, 2), world.Possession.Position);
        // The second release finds nothing to release and is refused.
        Apply(world, SimCommand.ReleasePossession(), SimCommand.ReleasePossession());
        Assert.False(world.Possession.IsActive);
        Assert.Equal(2, world.RejectedCommandCount);
    }

    [Fact]
    public void PossessedCitizenWalksCarriesDeliversEatsAndWorks()
    {
        var world = CreateHeroTown();
        Apply(world, SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5)));
        var townHall = world.Buildings[0];
        var storage = world.Buildings.Single(b => b.Kind == BuildingKind.Storage);
        // A larger storehouse draws a worker up the ranks and leaves a slot that no free worker
        // fills, for the body's manual shift; the body is someone working elsewhere.
        Apply(world, SimCommand.UpgradeBuilding(storage.Id));
        // The first building with an unfilled worker slot becomes the workplace for the manual
        // shift.
        var workplace = world.Buildings.First(b => b.WorkerSlots > world.Citizens.Count(c => c.WorkBuildingId == b.Id));
        // The body is the last employed citizen who works somewhere else, and it starts at its own
        // workplace.
        var citizen = world.Citizens.Last(c => c.WorkBuildingId != 0 && c.WorkBuildingId != workplace.Id);
        var body = world.Buildings.Single(b => b.Id == citizen.WorkBuildingId);
        Apply(world, SimCommand.PossessCitizen(citizen.Id), SimCommand.MoveControlled(new Int2(3, 2)));
        Assert.Equal(body.Position, world.Possession.Position);
        // Advances to the end of the move, computed from its start tick and duration.
        world.AdvanceTicks(world.Possession.MoveStartTick + world.Possession.MoveDurationTicks - world.Tick);
        Assert.Equal(new Int2(3, 2), world.Possession.Position);
        Assert.Equal(PossessionActionKind.None, world.Possession.ActionKind);

        var hallWood = townHall.Get(ResourceId.Wood);
        // Of the two one-wood pickups only one is accepted, leaving one wood held.
        Apply(world, SimCommand.ControlledPickup(townHall.Id, ResourceId.Wood, 1), SimCommand.ControlledPickup(townHall.Id, ResourceId.Wood, 1));
        Assert.Equal(1, world.RejectedCommandCount);
        Assert.Equal(PossessionActionKind.Carrying, world.Possession.ActionKind);
        Assert.Equal((ResourceId.Wood, 1), (world.Possession.HeldResource, world.Possession.HeldAmount));
        Assert.Equal(hallWood - 1, townHall.Get(ResourceId.Wood));

        // The storehouse's carriers move wood in the same ticks, so the delivery shows as the town's
        // wood coming back whole rather than as the storehouse's own count.
        var townWood = world.Get(ResourceId.Wood) + world.GetInTransit(ResourceId.Wood);
        // Deliver, consume and shift start in one tick; consuming brings the citizen's hunger to
        // zero.
        Apply(world, SimCommand.ControlledDeliver(storage.Id), SimCommand.ControlledConsume(), SimCommand.ControlledWorkShift(workplace.Id));
        Assert.False(world.Possession.HasHeldCargo);
        Assert.Equal(townWood + 1, world.Get(ResourceId.Wood) + world.GetInTransit(ResourceId.Wood));
        Assert.Equal(Fix.Zero, citizen.Hunger);
        // The workplace the body left takes a worker back up the ranks, but not the possessed body.
        world.AdvanceTicks(1);
        Assert.Equal(workplace.Id, citizen.WorkBuildingId);
        Assert.Equal(PossessionActionKind.Working, world.Possession.ActionKind);
    }

    [Fact]
    public void HeroScriptsReplayToTheSameHashAcrossTheSnapshotCodec()
    {
        var scripts = new (Action<SimWorld> Script, int Ticks)[]
        {
            (SimDeterminismChecks.EnqueueHeroRpgScript, 900),
            (SimDeterminismChecks.EnqueueHeroDepthScript, 900),
            (SimDeterminismChecks.EnqueueHeroWaveSetScript, SimDeterminismChecks.HeroWaveSetScriptTicks),
            (SimDeterminismChecks.EnqueuePossessionScript, 400),
        };
        foreach (var (script, ticks) in scripts)
        {
            // A local factory, so the four worlds of one script share the same seed and queued
            // commands.
            SimWorld Create()
            {
                var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
                script(world);
                return world;
            }

            var first = Create();
            first.AdvanceTicks(ticks);
            var second = Create();
            second.AdvanceTicks(ticks);
            // The halfway world's snapshot is serialized and restored into a freshly scripted
            // world; any odd tick goes to the second half.
            var source = Create();
            source.AdvanceTicks(ticks / 2);
            var restored = Create();
            restored.Restore(SimWorldSnapshotCodec.Deserialize(SimWorldSnapshotCodec.Serialize(source.CaptureSnapshot())));
            restored.AdvanceTicks(ticks - (ticks / 2));

            // Two straight runs must agree, and the restored run must match them.
            Assert.Equal(first.ComputeHash(), second.ComputeHash());
            Assert.Equal(first.ComputeHash(), restored.ComputeHash());
        }
    }
}
