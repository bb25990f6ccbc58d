/*
 * Provides the hero's changing state together with its item, recipe and ability definitions, plus
 * crafting jobs, camp views, possession of a body, cargo transport jobs and a deterministic random
 * generator. Heroes and possessed bodies move the same way: a target, a start tick and a duration,
 * with Position jumping to the target when CompleteMoveIfDue finds the time has passed. Neither
 * stores a position partway along the path. Every tick value comes from the caller. Constructors
 * clamp their inputs, so stored values stay within fixed floors. SimHero handles falling,
 * reviving, equipping, gaining levels from experience and spending ability points on learned
 * abilities.
 */
using System;
using System.Collections.Generic;

namespace RiseOfAges.SimCore;

public sealed class SimHero
{
    /// <summary>
    /// Kept in ordinal sort order with no blanks or duplicates, and shown to callers only as a
    /// read-only list.
    /// </summary>
    private readonly List<string> _learnedAbilityIds = new List<string>();

    /// <summary>
    /// Creates a fresh hero: id 1, level 1, health 12, attack 6, defense 5, standing still at the
    /// given position with no items, station or abilities.
    /// </summary>
    public SimHero(Int2 position)
        : this(1, position, position, 0, 0, 1, 0, 12, 6, 5, 0, false, 0, string.Empty, string.Empty, position, false)
    {
    }

    /// <summary>
    /// Restores a hero's movement and stats. It fixes the id at 1, sets the hero as not fallen, and
    /// gives it no items and no station.
    /// </summary>
    public SimHero(Int2 position, Int2 targetPosition, int moveStartTick, int moveDurationTicks, int level, int experience, int health, int attack, int defense, int recoveryUntilTick)
        : this(1, position, targetPosition, moveStartTick, moveDurationTicks, level, experience, health, attack, defense, recoveryUntilTick, false, 0, string.Empty, string.Empty, position, false)
    {
    }

    /// <summary>
    /// Clamps each value to its floor. Health may be 0 only when the hero is fallen. Learned ids go
    /// through AddLearnedAbility, so blanks and duplicates are dropped, the stored list is sorted,
    /// and the caller's array is not kept.
    /// </summary>
    public SimHero(int id, Int2 position, Int2 targetPosition, int moveStartTick, int moveDurationTicks, int level, int experience, int health, int attack, int defense, int recoveryUntilTick, bool isFallen, int reviveCooldownUntilTick, string weaponItemId, string armorItemId, Int2 stationPosition, bool hasStation, string accessoryItemId = "", int abilityPoints = 0, string[] learnedAbilityIds = null, string activeAbilityId = "", int activeAbilityCooldownUntilTick = 0)
    {
        Id = Math.Max(1, id);
        Position = position;
        TargetPosition = targetPosition;
        MoveStartTick = Math.Max(0, moveStartTick);
        MoveDurationTicks = Math.Max(0, moveDurationTicks);
        Level = Math.Max(1, level);
        Experience = Math.Max(0, experience);
        Health = isFallen ? Math.Max(0, health) : Math.Max(1, health);
        Attack = Math.Max(1, attack);
        Defense = Math.Max(1, defense);
        RecoveryUntilTick = Math.Max(0, recoveryUntilTick);
        IsFallen = isFallen;
        ReviveCooldownUntilTick = Math.Max(0, reviveCooldownUntilTick);
        WeaponItemId = weaponItemId ?? string.Empty;
        ArmorItemId = armorItemId ?? string.Empty;
        AccessoryItemId = accessoryItemId ?? string.Empty;
        AbilityPoints = Math.Max(0, abilityPoints);
        StationPosition = stationPosition;
        HasStation = hasStation;
        ActiveAbilityId = activeAbilityId ?? string.Empty;
        ActiveAbilityCooldownUntilTick = Math.Max(0, activeAbilityCooldownUntilTick);
        if (learnedAbilityIds != null)
        {
            for (int i = 0; i < learnedAbilityIds.Length; i++)
                AddLearnedAbility(learnedAbilityIds[i]);
        }
    }

    public int Id { get; }

    public Int2 Position { get; private set; }

    public Int2 TargetPosition { get; private set; }

    public int MoveStartTick { get; private set; }

    public int MoveDurationTicks { get; private set; }

    public int Level { get; private set; }

    public int Experience { get; private set; }

    public int Health { get; private set; }

    public int Attack { get; private set; }

    public int Defense { get; private set; }

    public int RecoveryUntilTick { get; private set; }

    public bool IsFallen { get; private set; }

    public int ReviveCooldownUntilTick { get; private set; }

    public string WeaponItemId { get; private set; }

    public string ArmorItemId { get; private set; }

    public string AccessoryItemId { get; private set; }

    public int AbilityPoints { get; private set; }

    public IReadOnlyList<string> LearnedAbilityIds => _learnedAbilityIds;

    public string ActiveAbilityId { get; private set; }

    public int ActiveAbilityCooldownUntilTick { get; private set; }

    public Int2 StationPosition { get; private set; }

    public bool HasStation { get; private set; }

    /// <summary>
    /// A fallen hero never counts as moving, even if an old target is still recorded.
    /// </summary>
    public bool IsMoving => !IsFallen && MoveDurationTicks > 0 && !Position.Equals(TargetPosition);

    /// <summary>
    /// True while the hero is fallen or while either the recovery or the revive cooldown tick still
    /// lies ahead.
    /// </summary>
    public bool IsRecovering(int tick)
    {
        return IsFallen || RecoveryUntilTick > tick || ReviveCooldownUntilTick > tick;
    }

    /// <summary>
    /// Settles a leg that has already finished before setting the new target, so Position reflects
    /// the arrival. A leg still in progress is replaced, and Position stays at its old start. The
    /// duration is at least one tick. Calls on a fallen hero are ignored.
    /// </summary>
    public void MoveTo(Int2 target, int tick, int durationTicks)
    {
        if (IsFallen)
            return;
        CompleteMoveIfDue(tick);
        TargetPosition = target;
        MoveStartTick = Math.Max(0, tick);
        MoveDurationTicks = Math.Max(1, durationTicks);
    }

    /// <summary>
    /// A leg that starts at tick 10 and lasts 5 ticks lands from tick 15 onward. The duration is
    /// then set to zero, so later calls do nothing until MoveTo sets a new leg.
    /// </summary>
    public void CompleteMoveIfDue(int tick)
    {
        if (IsFallen)
            return;
        if (MoveDurationTicks <= 0 || tick < MoveStartTick + MoveDurationTicks)
            return;

        Position = TargetPosition;
        MoveStartTick = tick;
        MoveDurationTicks = 0;
    }

    /// <summary>
    /// Clears movement and the fallen flag but does not change Health or ReviveCooldownUntilTick.
    /// The recovery tick can only be pushed later, never earlier.
    /// </summary>
    public void RespawnAt(Int2 position, int recoveryUntilTick)
    {
        Position = position;
        TargetPosition = position;
        MoveStartTick = 0;
        MoveDurationTicks = 0;
        IsFallen = false;
        RecoveryUntilTick = Math.Max(RecoveryUntilTick, recoveryUntilTick);
    }

    /// <summary>
    /// Stops any leg in progress by pinning the target to the current position. The revive cooldown
    /// keeps whichever tick is later.
    /// </summary>
    public void Fall(int cooldownUntilTick)
    {
        IsFallen = true;
        Health = 0;
        MoveDurationTicks = 0;
        TargetPosition = Position;
        ReviveCooldownUntilTick = Math.Max(ReviveCooldownUntilTick, cooldownUntilTick);
    }

    /// <summary>
    /// Health restarts at 12 plus 2 for each level above 1, so a level 4 hero comes back with 18.
    /// The revive cooldown is overwritten with the given tick, while the recovery tick is only ever
    /// extended.
    /// </summary>
    public void ReviveAt(Int2 position, int cooldownUntilTick)
    {
        Position = position;
        TargetPosition = position;
        MoveStartTick = 0;
        MoveDurationTicks = 0;
        IsFallen = false;
        Health = Math.Max(1, 12 + (Level - 1) * 2);
        ReviveCooldownUntilTick = Math.Max(0, cooldownUntilTick);
        RecoveryUntilTick = Math.Max(RecoveryUntilTick, cooldownUntilTick);
    }

    /// <summary>
    /// Any slot other than Weapon or Armor counts as the accessory slot. No level or slot check is
    /// made against item definitions here.
    /// </summary>
    public void Equip(HeroItemSlot slot, string itemId)
    {
        if (slot == HeroItemSlot.Weapon)
            WeaponItemId = itemId ?? string.Empty;
        else if (slot == HeroItemSlot.Armor)
            ArmorItemId = itemId ?? string.Empty;
        else
            AccessoryItemId = itemId ?? string.Empty;
    }

    /// <summary>
    /// Returns the id that was in the slot, which may be empty, and leaves the slot empty.
    /// </summary>
    public string Unequip(HeroItemSlot slot)
    {
        if (slot == HeroItemSlot.Weapon)
        {
            string removed = WeaponItemId;
            WeaponItemId = string.Empty;
            return removed;
        }
        if (slot == HeroItemSlot.Armor)
        {
            string removed = ArmorItemId;
            ArmorItemId = string.Empty;
            return removed;
        }
        string removedAccessory = AccessoryItemId;
        AccessoryItemId = string.Empty;
        return removedAccessory;
    }

    public void SetStation(Int2 station)
    {
        StationPosition = station;
        HasStation = true;
    }

    /// <summary>
    /// Only the flag changes. StationPosition keeps its last value.
    /// </summary>
    public void ClearStation()
    {
        HasStation = false;
    }

    /// <summary>
    /// Can gain several levels in one call. For example, from 0 experience at level 1, adding 60
    /// passes the 35 needed for level 2 and leaves 25, which is below the 50 needed for level 3, so
    /// the call returns 1. Each level adds 1 attack, 1 defense, 2 health and 1 ability point. An
    /// amount of zero or less returns 0 with no change.
    /// </summary>
    public int AddExperience(int amount)
    {
        if (amount <= 0)
            return 0;

        Experience = checked(Experience + amount);
        int levelsGained = 0;
        while (Experience >= ExperienceForNextLevel(Level))
        {
            Experience -= ExperienceForNextLevel(Level);
            Level += 1;
            Attack += 1;
            Defense += 1;
            Health += 2;
            AbilityPoints += 1;
            levelsGained++;
        }
        return levelsGained;
    }

    public bool HasLearnedAbility(string abilityId)
    {
        return IndexOfLearnedAbility(abilityId) >= 0;
    }

    /// <summary>
    /// Checks only the point balance, a blank id and a duplicate. The check compares against the
    /// raw cost, but the amount deducted is at least one point.
    /// </summary>
    public bool LearnAbility(string abilityId, int pointCost)
    {
        if (AbilityPoints < pointCost || string.IsNullOrWhiteSpace(abilityId) || HasLearnedAbility(abilityId))
            return false;
        AbilityPoints -= Math.Max(1, pointCost);
        AddLearnedAbility(abilityId);
        return true;
    }

    /// <summary>
    /// Records the ability as active without checking whether it was learned. The cooldown tick can
    /// only move later.
    /// </summary>
    public void UseAbility(string abilityId, int cooldownUntilTick)
    {
        ActiveAbilityId = abilityId ?? string.Empty;
        ActiveAbilityCooldownUntilTick = Math.Max(ActiveAbilityCooldownUntilTick, cooldownUntilTick);
    }

    /// <summary>
    /// Sorting after every insert keeps the list order the same whatever order the abilities were
    /// learned in. Lookups scan the list linearly.
    /// </summary>
    private void AddLearnedAbility(string abilityId)
    {
        if (string.IsNullOrWhiteSpace(abilityId) || HasLearnedAbility(abilityId))
            return;
        _learnedAbilityIds.Add(abilityId);
        _learnedAbilityIds.Sort(StringComparer.Ordinal);
    }

    private int IndexOfLearnedAbility(string abilityId)
    {
        for (int i = 0; i < _learnedAbilityIds.Count; i++)
        {
            if (string.Equals(_learnedAbilityIds[i], abilityId, StringComparison.Ordinal))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Level 1 needs 35 experience, level 3 needs 65, and any level below 1 is treated as 1.
    /// </summary>
    public static int ExperienceForNextLevel(int level)
    {
        return 20 + Math.Max(1, level) * 15;
    }
}

public readonly struct HeroItemDefinition
{
    /// <summary>
    /// Bonuses are floored at 0 and the level requirement at 1, like the ability definitions; a
    /// blank rarity reads as "common".
    /// </summary>
    public HeroItemDefinition(string id, HeroItemSlot slot, int attackBonus, int defenseBonus, int healthBonus, int levelRequirement, string rarity, Fix cost)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("Hero item id is required.", nameof(id));
        Id = id;
        Slot = slot;
        AttackBonus = Math.Max(0, attackBonus);
        DefenseBonus = Math.Max(0, defenseBonus);
        HealthBonus = Math.Max(0, healthBonus);
        LevelRequirement = Math.Max(1, levelRequirement);
        Rarity = string.IsNullOrWhiteSpace(rarity) ? "common" : rarity;
        // Cost is stored as given, with no floor.
        Cost = cost;
    }

    public string Id { get; }

    public HeroItemSlot Slot { get; }

    public int AttackBonus { get; }

    public int DefenseBonus { get; }

    public int HealthBonus { get; }

    public int LevelRequirement { get; }

    public string Rarity { get; }

    public Fix Cost { get; }
}

public readonly struct HeroRecipeDefinition
{
    /// <summary>
    /// inputs must have one entry per resource index. They are copied with negatives raised to
    /// zero, so later changes to the caller's array do not affect the definition.
    /// </summary>
    public HeroRecipeDefinition(string itemId, int[] inputs, int durationTicks, int requiredBuildingLevel, int requiredEra, string requiredTechId = "")
    {
        if (string.IsNullOrWhiteSpace(itemId))
            throw new ArgumentException("Hero recipe item id is required.", nameof(itemId));
        if (inputs == null || inputs.Length != ResourceIds.Count)
            throw new ArgumentException("Hero recipe inputs must match resource count.", nameof(inputs));
        ItemId = itemId;
        Inputs = new int[inputs.Length];
        for (int i = 0; i < inputs.Length; i++)
            Inputs[i] = Math.Max(0, inputs[i]);
        DurationTicks = Math.Max(1, durationTicks);
        RequiredBuildingLevel = Math.Max(1, requiredBuildingLevel);
        RequiredEra = Math.Max(1, requiredEra);
        RequiredTechId = requiredTechId ?? string.Empty;
    }

    public string ItemId { get; }

    /// <summary>
    /// This is the stored array itself. CopyInputs returns a separate array for callers that need
    /// to change it.
    /// </summary>
    public int[] Inputs { get; }

    public int DurationTicks { get; }

    public int RequiredBuildingLevel { get; }

    public int RequiredEra { get; }

    public string RequiredTechId { get; }

    public int[] CopyInputs()
    {
        int[] result = new int[Inputs.Length];
        Array.Copy(Inputs, result, result.Length);
        return result;
    }
}

public readonly struct HeroAbilityDefinition
{
    /// <summary>
    /// A blank branch becomes "general". Point cost and level requirement are at least 1, and every
    /// bonus and the cooldown are at least 0. A null prerequisite is stored as an empty string.
    /// </summary>
    public HeroAbilityDefinition(string id, string branch, bool isActive, int pointCost, int levelRequirement, string prerequisiteId, int attackBonus, int defenseBonus, int healthBonus, int campPowerBonus, int raidDefenseBonus, int presenceBonus, int cooldownTicks)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("Hero ability id is required.", nameof(id));
        Id = id;
        Branch = string.IsNullOrWhiteSpace(branch) ? "general" : branch;
        IsActive = isActive;
        PointCost = Math.Max(1, pointCost);
        LevelRequirement = Math.Max(1, levelRequirement);
        PrerequisiteId = prerequisiteId ?? string.Empty;
        AttackBonus = Math.Max(0, attackBonus);
        DefenseBonus = Math.Max(0, defenseBonus);
        HealthBonus = Math.Max(0, healthBonus);
        CampPowerBonus = Math.Max(0, campPowerBonus);
        RaidDefenseBonus = Math.Max(0, raidDefenseBonus);
        PresenceBonus = Math.Max(0, presenceBonus);
        CooldownTicks = Math.Max(0, cooldownTicks);
    }

    public string Id { get; }

    public string Branch { get; }

    public bool IsActive { get; }

    public int PointCost { get; }

    public int LevelRequirement { get; }

    public string PrerequisiteId { get; }

    public int AttackBonus { get; }

    public int DefenseBonus { get; }

    public int HealthBonus { get; }

    public int CampPowerBonus { get; }

    public int RaidDefenseBonus { get; }

    public int PresenceBonus { get; }

    public int CooldownTicks { get; }
}

public sealed class SimHeroCraftJob
{
    /// <summary>
    /// The id and duration are at least 1. For example, a job starting at tick 100 that lasts 30
    /// ticks reports IsComplete from tick 130 onward.
    /// </summary>
    public SimHeroCraftJob(int id, string itemId, int startTick, int durationTicks, int buildingId)
    {
        Id = Math.Max(1, id);
        ItemId = itemId ?? string.Empty;
        StartTick = Math.Max(0, startTick);
        DurationTicks = Math.Max(1, durationTicks);
        BuildingId = Math.Max(0, buildingId);
    }

    public int Id { get; }

    public string ItemId { get; }

    public int StartTick { get; }

    public int DurationTicks { get; }

    public int BuildingId { get; }

    public int CompletionTick => StartTick + DurationTicks;

    public bool IsComplete(int tick)
    {
        return tick >= CompletionTick;
    }
}

public readonly struct SimHeroCampReadModel
{
    /// <summary>
    /// Difficulty is at least 1, and null name or loot text becomes an empty string.
    /// </summary>
    public SimHeroCampReadModel(int id, string name, Int2 position, int difficulty, string expectedLoot, bool isBoss, bool isCleared)
    {
        Id = id;
        Name = name ?? string.Empty;
        Position = position;
        Difficulty = Math.Max(1, difficulty);
        ExpectedLoot = expectedLoot ?? string.Empty;
        IsBoss = isBoss;
        IsCleared = isCleared;
    }

    public int Id { get; }

    public string Name { get; }

    public Int2 Position { get; }

    public int Difficulty { get; }

    public string ExpectedLoot { get; }

    public bool IsBoss { get; }

    public bool IsCleared { get; }
}

public sealed class SimPossessionState
{
    /// <summary>
    /// Starts released, the same state Release produces.
    /// </summary>
    public SimPossessionState()
    {
        Release();
    }

    public SimPossessionState(PossessionBodyKind bodyKind, int bodyId, Int2 position, Int2 targetPosition, int moveStartTick, int moveDurationTicks, PossessionActionKind actionKind, ResourceId heldResource, int heldAmount, int sourceBuildingId, int targetBuildingId)
    {
        BodyKind = bodyKind;
        BodyId = Math.Max(0, bodyId);
        Position = position;
        TargetPosition = targetPosition;
        MoveStartTick = Math.Max(0, moveStartTick);
        MoveDurationTicks = Math.Max(0, moveDurationTicks);
        ActionKind = actionKind;
        HeldResource = heldResource;
        HeldAmount = Math.Max(0, heldAmount);
        SourceBuildingId = Math.Max(0, sourceBuildingId);
        TargetBuildingId = Math.Max(0, targetBuildingId);
    }

    public PossessionBodyKind BodyKind { get; private set; }

    public int BodyId { get; private set; }

    public Int2 Position { get; private set; }

    public Int2 TargetPosition { get; private set; }

    public int MoveStartTick { get; private set; }

    public int MoveDurationTicks { get; private set; }

    public PossessionActionKind ActionKind { get; private set; }

    public ResourceId HeldResource { get; private set; }

    public int HeldAmount { get; private set; }

    public int SourceBuildingId { get; private set; }

    public int TargetBuildingId { get; private set; }

    /// <summary>
    /// Both a body kind and a positive body id are required. Release sets both back so this becomes
    /// false.
    /// </summary>
    public bool IsActive => BodyKind != PossessionBodyKind.None && BodyId > 0;

    public bool IsMoving => IsActive && MoveDurationTicks > 0 && !Position.Equals(TargetPosition);

    public bool HasHeldCargo => HeldAmount > 0;

    /// <summary>
    /// The body id is at least 1, so possession is active unless the kind is None. Any previous
    /// cargo, movement and action are discarded, leaving zero Wood held.
    /// </summary>
    public void Possess(PossessionBodyKind bodyKind, int bodyId, Int2 position, int tick)
    {
        BodyKind = bodyKind;
        BodyId = Math.Max(1, bodyId);
        Position = position;
        TargetPosition = position;
        MoveStartTick = Math.Max(0, tick);
        MoveDurationTicks = 0;
        ActionKind = PossessionActionKind.None;
        HeldResource = ResourceId.Wood;
        HeldAmount = 0;
        SourceBuildingId = 0;
        TargetBuildingId = 0;
    }

    /// <summary>
    /// Ignored when nothing is possessed. As with the hero, a leg that has already finished is
    /// settled first. The action becomes Moving until the move completes.
    /// </summary>
    public void MoveTo(Int2 target, int tick, int durationTicks)
    {
        if (!IsActive)
            return;
        CompleteMoveIfDue(tick);
        TargetPosition = target;
        MoveStartTick = Math.Max(0, tick);
        MoveDurationTicks = Math.Max(1, durationTicks);
        ActionKind = PossessionActionKind.Moving;
    }

    /// <summary>
    /// Unlike the hero version, this does not check for an active body. On arrival the action
    /// becomes Carrying if cargo is held and None otherwise.
    /// </summary>
    public void CompleteMoveIfDue(int tick)
    {
        if (MoveDurationTicks <= 0 || tick < MoveStartTick + MoveDurationTicks)
            return;
        Position = TargetPosition;
        MoveStartTick = Math.Max(0, tick);
        MoveDurationTicks = 0;
        ActionKind = HasHeldCargo ? PossessionActionKind.Carrying : PossessionActionKind.None;
    }

    /// <summary>
    /// Replaces any cargo already held instead of adding to it. The destination building is
    /// cleared.
    /// </summary>
    public void Pickup(ResourceId resource, int amount, int sourceBuildingId)
    {
        HeldResource = resource;
        HeldAmount = Math.Max(0, amount);
        SourceBuildingId = Math.Max(0, sourceBuildingId);
        TargetBuildingId = 0;
        ActionKind = HeldAmount > 0 ? PossessionActionKind.Carrying : PossessionActionKind.None;
    }

    /// <summary>
    /// Records where the cargo went. HeldResource keeps its previous value while the amount drops
    /// to zero.
    /// </summary>
    public void ClearCargo(int targetBuildingId)
    {
        HeldAmount = 0;
        TargetBuildingId = Math.Max(0, targetBuildingId);
        ActionKind = PossessionActionKind.None;
    }

    /// <summary>
    /// Sets the action without touching cargo or movement.
    /// </summary>
    public void WorkAt(int targetBuildingId)
    {
        TargetBuildingId = Math.Max(0, targetBuildingId);
        ActionKind = PossessionActionKind.Working;
    }

    public void Release()
    {
        BodyKind = PossessionBodyKind.None;
        BodyId = 0;
        Position = default;
        TargetPosition = default;
        MoveStartTick = 0;
        MoveDurationTicks = 0;
        ActionKind = PossessionActionKind.None;
        HeldResource = ResourceId.Wood;
        HeldAmount = 0;
        SourceBuildingId = 0;
        TargetBuildingId = 0;
    }
}

public sealed class SimLogisticsJob
{
    /// <summary>
    /// The amount and the duration must be positive, or the constructor throws
    /// ArgumentOutOfRangeException. Ids and positions are stored as given.
    /// </summary>
    public SimLogisticsJob(
        int id,
        ResourceId cargo,
        int amount,
        int fromBuildingId,
        int toBuildingId,
        Int2 from,
        Int2 to,
        int startTick,
        int durationTicks)
    {
        if (amount <= 0)
            throw new ArgumentOutOfRangeException(nameof(amount));
        if (durationTicks <= 0)
            throw new ArgumentOutOfRangeException(nameof(durationTicks));

        Id = id;
        Cargo = cargo;
        Amount = amount;
        FromBuildingId = fromBuildingId;
        ToBuildingId = toBuildingId;
        From = from;
        To = to;
        StartTick = startTick;
        DurationTicks = durationTicks;
    }

    public int Id { get; }

    public ResourceId Cargo { get; }

    public int Amount { get; }

    public int FromBuildingId { get; }

    public int ToBuildingId { get; }

    public Int2 From { get; }

    public Int2 To { get; }

    public int StartTick { get; }

    public int DurationTicks { get; }

    /// <summary>
    /// The window includes the start tick but not the end tick. A job at tick 10 lasting 4 ticks is
    /// active on ticks 10 through 13.
    /// </summary>
    public bool IsActive(int tick)
    {
        return tick >= StartTick && tick < StartTick + DurationTicks;
    }

    /// <summary>
    /// With the same job, tick 11 gives 1/4 and tick 14 or later gives 1. Progress is already 1 on
    /// the first tick where IsActive is false.
    /// </summary>
    public Fix ProgressAt(int tick)
    {
        if (DurationTicks <= 0 || tick <= StartTick)
            return Fix.Zero;
        if (tick >= StartTick + DurationTicks)
            return Fix.One;
        return Fix.FromRatio(tick - StartTick, DurationTicks);
    }
}

/// <summary>
/// This is a struct, so copying it copies its state, and each copy then produces the same numbers
/// independently. To advance the shared sequence it must be kept in a field or passed by reference.
/// </summary>
public struct SimPrng
{
    private ulong _state;

    public SimPrng(ulong seed)
    {
        // A seed of zero is replaced with a fixed nonzero value, because this shift-and-xor update
        // turns a zero state into zero forever.
        _state = seed == 0 ? 0x9E3779B97F4A7C15UL : seed;
    }

    public ulong State => _state;

    /// <summary>
    /// Runs one xorshift step, shifting 13 left, 7 right and 17 left, and keeps the state away from
    /// zero. The value returned is the new state.
    /// </summary>
    public ulong NextUInt64()
    {
        ulong x = _state;
        x ^= x << 13;
        x ^= x >> 7;
        x ^= x << 17;
        _state = x == 0 ? 0x9E3779B97F4A7C15UL : x;
        return _state;
    }

    /// <summary>
    /// Maps the next value onto the range from minInclusive up to but not including maxExclusive by
    /// taking a remainder. For example, 3 and 7 give a range of 4, so results fall in 3 to 6. An
    /// empty or reversed range throws.
    /// </summary>
    public int NextInt(int minInclusive, int maxExclusive)
    {
        if (maxExclusive <= minInclusive)
            throw new ArgumentOutOfRangeException(nameof(maxExclusive));
        ulong range = (ulong)(maxExclusive - minInclusive);
        return minInclusive + (int)(NextUInt64() % range);
    }

    /// <summary>
    /// Passing in a saved State resumes the same sequence, because a nonzero state is kept
    /// unchanged.
    /// </summary>
    public static SimPrng FromState(ulong state)
    {
        return new SimPrng(state);
    }
}
