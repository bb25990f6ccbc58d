/*
 * Immutable records that capture one moment of simulation state: a citizen, a logistics job, a
 * service walker, a unit training job and a hero craft job. Each class takes every value through
 * its constructor and exposes it through get-only properties, so a snapshot cannot change after it
 * is built. The classes do not reference one another and contain no logic beyond storing what they
 * are given. Cross-references between them and to buildings are plain integer ids, and timed work
 * is described by a start tick plus a duration in ticks.
 */
namespace RiseOfAges.SimCore;

/// <summary>
/// Stores all fourteen constructor arguments as given, with no validation or range checks.
/// ProfessionId may therefore be null, unlike ItemId in the hero craft snapshot.
/// </summary>
public sealed class SimCitizenSnapshot
{
    public SimCitizenSnapshot(int id, int homeBuildingId, int workBuildingId, string professionId, long wagePerMinuteRaw, long hungerRaw, long happinessRaw, long coinsRaw, int ageTicks, int thirstTicks, int maxHungerTicks, int unhappyTicks, bool isSick, int sicknessTicks)
    {
        Id = id;
        HomeBuildingId = homeBuildingId;
        WorkBuildingId = workBuildingId;
        ProfessionId = professionId;
        WagePerMinuteRaw = wagePerMinuteRaw;
        HungerRaw = hungerRaw;
        HappinessRaw = happinessRaw;
        CoinsRaw = coinsRaw;
        AgeTicks = ageTicks;
        ThirstTicks = thirstTicks;
        MaxHungerTicks = maxHungerTicks;
        UnhappyTicks = unhappyTicks;
        IsSick = isSick;
        SicknessTicks = sicknessTicks;
    }
    public int Id { get; }
    public int HomeBuildingId { get; }
    public int WorkBuildingId { get; }
    public string ProfessionId { get; }
    /// <summary>
    /// The Raw long values are copied unchanged; the constructor applies no scaling or conversion
    /// to them.
    /// </summary>
    public long WagePerMinuteRaw { get; }
    public long HungerRaw { get; }
    public long HappinessRaw { get; }
    public long CoinsRaw { get; }
    public int AgeTicks { get; }
    public int ThirstTicks { get; }
    public int MaxHungerTicks { get; }
    public int UnhappyTicks { get; }
    public bool IsSick { get; }
    public int SicknessTicks { get; }
}

/// <summary>
/// Holds both the building ids and the grid positions of each end. Nothing here checks that the
/// positions belong to those buildings.
/// </summary>
public sealed class SimLogisticsJobSnapshot
{
    public SimLogisticsJobSnapshot(int id, ResourceId cargo, int amount, int fromBuildingId, int toBuildingId, Int2 from, Int2 to, int startTick, int durationTicks)
    {
        Id = id; Cargo = cargo; Amount = amount; FromBuildingId = fromBuildingId; ToBuildingId = toBuildingId; From = from; To = to; StartTick = startTick; DurationTicks = durationTicks;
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
}

/// <summary>
/// Same layout as the logistics job, with a service kind in place of cargo and amount.
/// </summary>
public sealed class SimServiceWalkerSnapshot
{
    public SimServiceWalkerSnapshot(int id, SimServiceKind serviceKind, int fromBuildingId, int targetBuildingId, Int2 from, Int2 to, int startTick, int durationTicks)
    {
        Id = id; ServiceKind = serviceKind; FromBuildingId = fromBuildingId; TargetBuildingId = targetBuildingId; From = from; To = to; StartTick = startTick; DurationTicks = durationTicks;
    }
    public int Id { get; }
    public SimServiceKind ServiceKind { get; }
    public int FromBuildingId { get; }
    public int TargetBuildingId { get; }
    public Int2 From { get; }
    public Int2 To { get; }
    public int StartTick { get; }
    public int DurationTicks { get; }
}

public sealed class SimUnitTrainingJobSnapshot
{
    /// <summary>
    /// UnitId is not null-coalesced and Count is not checked, so null, zero or negative values are
    /// stored as passed.
    /// </summary>
    public SimUnitTrainingJobSnapshot(int id, string unitId, int count, int startTick, int durationTicks)
    {
        Id = id; UnitId = unitId; Count = count; StartTick = startTick; DurationTicks = durationTicks;
    }
    public int Id { get; }
    public string UnitId { get; }
    public int Count { get; }
    public int StartTick { get; }
    public int DurationTicks { get; }
}

public sealed class SimHeroCraftJobSnapshot
{
    public SimHeroCraftJobSnapshot(int id, string itemId, int startTick, int durationTicks, int buildingId)
    {
        // A null itemId is replaced with an empty string, so ItemId is never null; this is the
        // only snapshot that normalizes a string argument.
        Id = id; ItemId = itemId ?? string.Empty; StartTick = startTick; DurationTicks = durationTicks; BuildingId = buildingId;
    }
    public int Id { get; }
    public string ItemId { get; }
    public int StartTick { get; }
    public int DurationTicks { get; }
    public int BuildingId { get; }
}
