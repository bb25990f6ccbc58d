namespace RiseOfAges.SimCore;

/// <summary>
/// Heroes: the roster, gear and inventory, camps, crafting, abilities, and direct control of a
/// hero or a citizen (possession).
/// </summary>
public sealed partial class SimWorld
{
    private readonly List<SimHero> _heroes = new List<SimHero>();
    private readonly List<string> _heroInventory = new List<string>();
    private readonly List<int> _clearedHeroCamps = new List<int>();
    private readonly List<SimHeroCraftJob> _heroCraftJobs = new List<SimHeroCraftJob>();
    private SimPossessionState _possession = new SimPossessionState();
    private SimHero _hero = null!;
    private bool _heroRpgActive;

    /// <summary>
    /// The live primary hero; callers may act on it directly.
    /// </summary>
    public SimHero Hero => _hero;

    public IReadOnlyList<SimHero> Heroes => _heroes;

    public bool IsHeroRpgActive => _heroRpgActive;

    public IReadOnlyList<string> HeroInventory => _heroInventory;

    public IReadOnlyList<int> ClearedHeroCamps => _clearedHeroCamps;

    public IReadOnlyList<SimHeroCraftJob> HeroCraftJobs => _heroCraftJobs;

    public IReadOnlyList<HeroRecipeDefinition> HeroRecipes => _balance.HeroRecipes;

    public IReadOnlyList<HeroAbilityDefinition> HeroAbilities => _balance.HeroAbilities;

    public SimPossessionState Possession => _possession;

    public int HeroRosterCapacity
    {
        get
        {
            // PENDING(issue 10)
            return 0;
        }
    }

    public SimHeroCampReadModel[] GetHeroCampReadModels()
    {
        // PENDING(issue 10)
        return Array.Empty<SimHeroCampReadModel>();
    }

    public int GetHeroEffectiveAttack(int heroId)
    {
        // PENDING(issue 10)
        return 0;
    }

    public int GetHeroEffectiveDefense(int heroId)
    {
        // PENDING(issue 10)
        return 0;
    }

    public int GetHeroEffectiveHealth(int heroId)
    {
        // PENDING(issue 10)
        return 0;
    }

    public string GetHeroSetSummary(int heroId)
    {
        // PENDING(issue 10)
        return string.Empty;
    }

    public string GetHeroCraftFailure(string itemId)
    {
        // PENDING(issue 10)
        return string.Empty;
    }

    public string GetHeroAbilityFailure(int heroId, string abilityId)
    {
        // PENDING(issue 10)
        return string.Empty;
    }

    public bool CanLearnHeroAbility(int heroId, string abilityId)
    {
        // PENDING(issue 10)
        return false;
    }

    /// <summary>
    /// The primary hero always leads the roster.
    /// </summary>
    private void SetPrimaryHero(SimHero hero)
    {
        _hero = hero;
        _heroes.Remove(hero);
        _heroes.Insert(0, hero);
    }

    private void TickHeroes()
    {
        // PENDING(issue 10)
    }

    private bool ApplyMoveHero(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyEquipHeroItem(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyUnequipHeroItem(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplySetHeroStation(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyReviveHero(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyClearHeroCamp(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyExploreHeroCamp(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyCraftHeroItem(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyLearnHeroAbility(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyUseHeroAbility(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyPossessCitizen(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyPossessHero(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyReleasePossession(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyMoveControlled(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyControlledPickup(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyControlledDeliver(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyControlledConsume(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private bool ApplyControlledWorkShift(SimCommand command)
    {
        // PENDING(issue 10)
        return false;
    }

    private static SimHeroSnapshot CaptureHeroSnapshot(SimHero hero)
    {
        var learned = new string[hero.LearnedAbilityIds.Count];
        for (var index = 0; index < learned.Length; index++)
        {
            learned[index] = hero.LearnedAbilityIds[index];
        }

        return new SimHeroSnapshot(
            hero.Position, hero.TargetPosition, hero.MoveStartTick, hero.MoveDurationTicks, hero.Level, hero.Experience, hero.Health,
            hero.Attack, hero.Defense, hero.RecoveryUntilTick, hero.Id, hero.IsFallen, hero.ReviveCooldownUntilTick, hero.WeaponItemId,
            hero.ArmorItemId, hero.StationPosition, hero.HasStation, hero.AccessoryItemId, hero.AbilityPoints, learned,
            hero.ActiveAbilityId, hero.ActiveAbilityCooldownUntilTick);
    }

    private static SimHero CreateHero(SimHeroSnapshot s)
    {
        return new SimHero(
            s.Id, s.Position, s.TargetPosition, s.MoveStartTick, s.MoveDurationTicks, s.Level, s.Experience, s.Health, s.Attack,
            s.Defense, s.RecoveryUntilTick, s.IsFallen, s.ReviveCooldownUntilTick, s.WeaponItemId, s.ArmorItemId, s.StationPosition,
            s.HasStation, s.AccessoryItemId, s.AbilityPoints, s.LearnedAbilityIds, s.ActiveAbilityId, s.ActiveAbilityCooldownUntilTick);
    }

    private SimHeroSnapshot[] CaptureHeroRosterSnapshots()
    {
        var snapshots = new SimHeroSnapshot[_heroes.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            snapshots[index] = CaptureHeroSnapshot(_heroes[index]);
        }

        return snapshots;
    }

    private SimPossessionSnapshot CapturePossessionSnapshot()
    {
        var p = _possession;
        return new SimPossessionSnapshot(
            p.BodyKind, p.BodyId, p.Position, p.TargetPosition, p.MoveStartTick, p.MoveDurationTicks, p.ActionKind, p.HeldResource,
            p.HeldAmount, p.SourceBuildingId, p.TargetBuildingId);
    }

    private SimHeroCraftJobSnapshot[] CaptureHeroCraftJobSnapshots()
    {
        var snapshots = new SimHeroCraftJobSnapshot[_heroCraftJobs.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var job = _heroCraftJobs[index];
            snapshots[index] = new SimHeroCraftJobSnapshot(job.Id, job.ItemId, job.StartTick, job.DurationTicks, job.BuildingId);
        }

        return snapshots;
    }

    /// <summary>
    /// The roster entry with the primary hero's id becomes the same live object as Hero, as it is
    /// before a capture.
    /// </summary>
    private void RestoreHeroes(SimWorldSnapshot snapshot)
    {
        _hero = CreateHero(snapshot.Hero);
        _heroes.Clear();
        foreach (var s in snapshot.HeroRoster)
        {
            _heroes.Add(s.Id == _hero.Id ? _hero : CreateHero(s));
        }

        _heroRpgActive = snapshot.HeroRpgActive;
        _heroInventory.Clear();
        _heroInventory.AddRange(snapshot.HeroInventory);
        _clearedHeroCamps.Clear();
        _clearedHeroCamps.AddRange(snapshot.ClearedHeroCamps);
        var p = snapshot.Possession;
        _possession = new SimPossessionState(
            p.BodyKind, p.BodyId, p.Position, p.TargetPosition, p.MoveStartTick, p.MoveDurationTicks, p.ActionKind, p.HeldResource,
            p.HeldAmount, p.SourceBuildingId, p.TargetBuildingId);
        _heroCraftJobs.Clear();
        foreach (var s in snapshot.HeroCraftJobs)
        {
            _heroCraftJobs.Add(new SimHeroCraftJob(s.Id, s.ItemId, s.StartTick, s.DurationTicks, s.BuildingId));
        }
    }
}
