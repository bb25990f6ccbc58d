/*
 * Immutable snapshots of a resolved battle and its stages, plus the kinds of alliance events and
 * member roles. Each constructor copies its arguments into get-only properties. A null string
 * becomes an empty one and a null stage array becomes an empty array, so readers never see null.
 * Nothing is checked or clamped: negative damage, losses or ticks are stored as given.
 */
using System;

namespace RiseOfAges.SimCore;

public enum SimAllianceEventKind
{
    Sync = 0,
    Trade = 1,
    Aid = 2,
    JointWar = 3,
    Season = 4
}

public enum SimAllianceRole
{
    None = 0,
    Leader = 1,
    Officer = 2,
    Fighter = 3,
    /// <summary>
    /// An alias, not a fifth role: Member and Fighter are both 3, so a check for one matches the
    /// other.
    /// </summary>
    Member = Fighter
}

/// <summary>
/// One stage of a battle, holding attacker and defender damage and losses as plain ints under a
/// stage id.
/// </summary>
public sealed class SimBattleStageSnapshot
{
    public SimBattleStageSnapshot(
        string stageId,
        int attackerDamage,
        int defenderDamage,
        int attackerLosses,
        int defenderLosses)
    {
        StageId = stageId ?? string.Empty;
        AttackerDamage = attackerDamage;
        DefenderDamage = defenderDamage;
        AttackerLosses = attackerLosses;
        DefenderLosses = defenderLosses;
    }

    public string StageId { get; }

    public int AttackerDamage { get; }

    public int DefenderDamage { get; }

    public int AttackerLosses { get; }

    public int DefenderLosses { get; }
}

/// <summary>
/// A full record of one battle event. Every value is stored as passed, and the hero fields are kept
/// even when HeroParticipated is false.
/// </summary>
public sealed class SimBattleEventSnapshot
{
    public SimBattleEventSnapshot(
        int id,
        SimBattleEventKind kind,
        int tick,
        string nationId,
        BattleWinner winner,
        uint battleHash,
        int attackerStart,
        int defenderStart,
        int attackerLosses,
        int defenderLosses,
        int lootCoinsRaw,
        int lootResources,
        int killedCitizens,
        int damagedBuildings,
        int fortificationLosses,
        string escortUnitId,
        int escortCount,
        bool heroParticipated,
        int heroExperienceGained,
        SimBattleStageSnapshot[] stages)
    {
        Id = id;
        Kind = kind;
        Tick = tick;
        NationId = nationId ?? string.Empty;
        Winner = winner;
        BattleHash = battleHash;
        AttackerStart = attackerStart;
        DefenderStart = defenderStart;
        AttackerLosses = attackerLosses;
        DefenderLosses = defenderLosses;
        LootCoinsRaw = lootCoinsRaw;
        LootResources = lootResources;
        KilledCitizens = killedCitizens;
        DamagedBuildings = damagedBuildings;
        FortificationLosses = fortificationLosses;
        EscortUnitId = escortUnitId ?? string.Empty;
        EscortCount = escortCount;
        HeroParticipated = heroParticipated;
        HeroExperienceGained = heroExperienceGained;
        // The array is kept by reference, not copied, so changes the caller makes to it after
        // construction show through Stages.
        Stages = stages ?? Array.Empty<SimBattleStageSnapshot>();
    }

    public int Id { get; }

    public SimBattleEventKind Kind { get; }

    public int Tick { get; }

    public string NationId { get; }

    public BattleWinner Winner { get; }

    public uint BattleHash { get; }

    public int AttackerStart { get; }

    public int DefenderStart { get; }

    public int AttackerLosses { get; }

    public int DefenderLosses { get; }

    public int LootCoinsRaw { get; }

    public int LootResources { get; }

    public int KilledCitizens { get; }

    public int DamagedBuildings { get; }

    public int FortificationLosses { get; }

    public string EscortUnitId { get; }

    public int EscortCount { get; }

    public bool HeroParticipated { get; }

    public int HeroExperienceGained { get; }

    public SimBattleStageSnapshot[] Stages { get; }
}
