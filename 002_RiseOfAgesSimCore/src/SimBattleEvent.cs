/*
 * Records one battle's outcome as an immutable object. Counts and the tick are floored at zero,
 * null strings become empty, and the per-stage results are copied. Winner, Kind, BattleHash and
 * HeroParticipated are kept as given.
 */
using System;

namespace RiseOfAges.SimCore;

/// <summary>
/// One simulated attacker/defender exchange, with its per-stage results.
/// </summary>
public sealed class SimBattleEvent
{
    public SimBattleEvent(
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
        BattleStageResult[] stages)
    {
        // Negative inputs become 0 instead of throwing, so a negative loss or loot count reads as
        // none.
        Id = Math.Max(0, id);
        Kind = kind;
        Tick = Math.Max(0, tick);
        NationId = nationId ?? string.Empty;
        Winner = winner;
        BattleHash = battleHash;
        AttackerStart = Math.Max(0, attackerStart);
        DefenderStart = Math.Max(0, defenderStart);
        AttackerLosses = Math.Max(0, attackerLosses);
        DefenderLosses = Math.Max(0, defenderLosses);
        LootCoinsRaw = Math.Max(0, lootCoinsRaw);
        LootResources = Math.Max(0, lootResources);
        KilledCitizens = Math.Max(0, killedCitizens);
        DamagedBuildings = Math.Max(0, damagedBuildings);
        FortificationLosses = Math.Max(0, fortificationLosses);
        EscortUnitId = escortUnitId ?? string.Empty;
        EscortCount = Math.Max(0, escortCount);
        HeroParticipated = heroParticipated;
        HeroExperienceGained = Math.Max(0, heroExperienceGained);
        // Clone makes a shallow copy, so later changes to the caller's array are not seen here.
        // The Stages property returns this internal array, though, so writes through it do change
        // the event. A null array becomes empty.
        Stages = stages != null ? (BattleStageResult[])stages.Clone() : Array.Empty<BattleStageResult>();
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
    public BattleStageResult[] Stages { get; }
}
