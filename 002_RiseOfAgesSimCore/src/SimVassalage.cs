/*
 * State, event and read-model types for vassalage. SimVassalRecordState is the mutable record of
 * one node held by a suzerain, and SimVassalageEventState stores one ticked event. The read-model
 * structs copy those into get-only values, and the snapshot classes repeat the same fields with
 * the same clamps but without mutators. Constructors turn null strings into empty ones and clamp
 * ticks and counters to at least 0. SimVassalageReadModel is the aggregate view, combining status,
 * tribute, rebellion and shield fields with arrays of vassal records and events.
 */
namespace RiseOfAges.SimCore;

public sealed class SimVassalRecordState
{
    public SimVassalRecordState(
        string nodeId,
        string suzerainNodeId,
        int tributePercent,
        int shieldUntilTick,
        int capturedTick,
        int tributePaidRaw,
        int rebellionDefeats)
    {
        NodeId = nodeId ?? string.Empty;
        SuzerainNodeId = suzerainNodeId ?? string.Empty;
        TributePercent = Math.Max(0, tributePercent);
        ShieldUntilTick = Math.Max(0, shieldUntilTick);
        CapturedTick = Math.Max(0, capturedTick);
        TributePaidRaw = Math.Max(0, tributePaidRaw);
        RebellionDefeats = Math.Max(0, rebellionDefeats);
    }

    public string NodeId { get; }

    public string SuzerainNodeId { get; private set; }

    public int TributePercent { get; private set; }

    public int ShieldUntilTick { get; private set; }

    public int CapturedTick { get; }

    public int TributePaidRaw { get; private set; }

    public int RebellionDefeats { get; private set; }

    /// <summary>
    /// Replaces the suzerain and tribute percent and resets the defeat counter to 0. The shield
    /// only extends: a current value of 200 with a new value of 150 stays 200. CapturedTick is
    /// get-only, so a recapture keeps the first capture tick.
    /// </summary>
    public void Capture(string suzerainNodeId, int tributePercent, int shieldUntilTick)
    {
        SuzerainNodeId = suzerainNodeId ?? string.Empty;
        TributePercent = Math.Max(0, tributePercent);
        ShieldUntilTick = Math.Max(ShieldUntilTick, shieldUntilTick);
        RebellionDefeats = 0;
    }

    public void AddTribute(int tributeRaw)
    {
        // Negative tribute counts as 0, so the total never decreases. checked throws
        // OverflowException rather than wrapping past int.MaxValue.
        TributePaidRaw = checked(TributePaidRaw + Math.Max(0, tributeRaw));
    }

    public void SetRebellionDefeats(int defeats)
    {
        // Overwrites the count rather than adding to it, and clamps negatives to 0.
        RebellionDefeats = Math.Max(0, defeats);
    }
}

public sealed class SimVassalageEventState
{
    public SimVassalageEventState(int tick, SimVassalageEventKind kind, string nodeId, string title, string detail, uint battleHash)
    {
        Tick = Math.Max(0, tick);
        Kind = kind;
        NodeId = nodeId ?? string.Empty;
        Title = title ?? string.Empty;
        Detail = detail ?? string.Empty;
        // BattleHash is the one field stored with no normalization.
        BattleHash = battleHash;
    }

    public int Tick { get; }

    public SimVassalageEventKind Kind { get; }

    public string NodeId { get; }

    public string Title { get; }

    public string Detail { get; }

    public uint BattleHash { get; }
}

public readonly struct SimVassalRecordReadModel
{
    /// <summary>
    /// Copies the record's current values, so later Capture or AddTribute calls on the state leave
    /// this struct unchanged. A null state throws NullReferenceException on the first property
    /// read.
    /// </summary>
    public SimVassalRecordReadModel(SimVassalRecordState state)
    {
        NodeId = state.NodeId;
        SuzerainNodeId = state.SuzerainNodeId;
        TributePercent = state.TributePercent;
        ShieldUntilTick = state.ShieldUntilTick;
        CapturedTick = state.CapturedTick;
        TributePaidRaw = state.TributePaidRaw;
        RebellionDefeats = state.RebellionDefeats;
    }

    public string NodeId { get; }

    public string SuzerainNodeId { get; }

    public int TributePercent { get; }

    public int ShieldUntilTick { get; }

    public int CapturedTick { get; }

    public int TributePaidRaw { get; }

    public int RebellionDefeats { get; }
}

public readonly struct SimVassalageEventReadModel
{
    /// <summary>
    /// Copies the event's values at construction. A null state throws NullReferenceException.
    /// </summary>
    public SimVassalageEventReadModel(SimVassalageEventState state)
    {
        Tick = state.Tick;
        Kind = state.Kind;
        NodeId = state.NodeId;
        Title = state.Title;
        Detail = state.Detail;
        BattleHash = state.BattleHash;
    }

    public int Tick { get; }

    public SimVassalageEventKind Kind { get; }

    public string NodeId { get; }

    public string Title { get; }

    public string Detail { get; }

    public uint BattleHash { get; }
}

public readonly struct SimVassalageReadModel
{
    public SimVassalageReadModel(
        bool highStakesOptIn,
        int optInAvailableEra,
        int optOutCooldownUntilTick,
        SimVassalageStatus status,
        string suzerainNodeId,
        int tributePercent,
        int tributePaidRaw,
        int rebellionStrength,
        int rebellionRequired,
        int rebellionDefeats,
        int shieldUntilTick,
        int maxVassals,
        bool capitalMigrated,
        int migratedTreasuryRaw,
        SimVassalRecordReadModel[] vassals,
        SimVassalageEventReadModel[] events)
    {
        HighStakesOptIn = highStakesOptIn;
        OptInAvailableEra = optInAvailableEra;
        OptOutCooldownUntilTick = optOutCooldownUntilTick;
        Status = status;
        SuzerainNodeId = suzerainNodeId ?? string.Empty;
        TributePercent = Math.Max(0, tributePercent);
        TributePaidRaw = Math.Max(0, tributePaidRaw);
        RebellionStrength = Math.Max(0, rebellionStrength);
        // RebellionRequired is at least 1 while RebellionStrength may be 0, so strength divided by
        // required never divides by zero. For example, (0, 0) becomes (0, 1).
        RebellionRequired = Math.Max(1, rebellionRequired);
        RebellionDefeats = Math.Max(0, rebellionDefeats);
        ShieldUntilTick = Math.Max(0, shieldUntilTick);
        MaxVassals = Math.Max(0, maxVassals);
        CapitalMigrated = capitalMigrated;
        MigratedTreasuryRaw = Math.Max(0, migratedTreasuryRaw);
        // Null arrays become empty, so Vassals and Events can be iterated without a null check.
        // Non-null arrays are stored as passed.
        Vassals = vassals ?? Array.Empty<SimVassalRecordReadModel>();
        Events = events ?? Array.Empty<SimVassalageEventReadModel>();
    }

    public bool HighStakesOptIn { get; }

    public int OptInAvailableEra { get; }

    public int OptOutCooldownUntilTick { get; }

    public SimVassalageStatus Status { get; }

    public string SuzerainNodeId { get; }

    public int TributePercent { get; }

    public int TributePaidRaw { get; }

    public int RebellionStrength { get; }

    public int RebellionRequired { get; }

    public int RebellionDefeats { get; }

    public int ShieldUntilTick { get; }

    public int MaxVassals { get; }

    public bool CapitalMigrated { get; }

    public int MigratedTreasuryRaw { get; }

    public SimVassalRecordReadModel[] Vassals { get; }

    public SimVassalageEventReadModel[] Events { get; }
}

/// <summary>
/// Same fields and clamps as SimVassalRecordState, but every property is get-only, so there is no
/// Capture, AddTribute or SetRebellionDefeats.
/// </summary>
public sealed class SimVassalRecordSnapshot
{
    public SimVassalRecordSnapshot(
        string nodeId,
        string suzerainNodeId,
        int tributePercent,
        int shieldUntilTick,
        int capturedTick,
        int tributePaidRaw,
        int rebellionDefeats)
    {
        NodeId = nodeId ?? string.Empty;
        SuzerainNodeId = suzerainNodeId ?? string.Empty;
        TributePercent = Math.Max(0, tributePercent);
        ShieldUntilTick = Math.Max(0, shieldUntilTick);
        CapturedTick = Math.Max(0, capturedTick);
        TributePaidRaw = Math.Max(0, tributePaidRaw);
        RebellionDefeats = Math.Max(0, rebellionDefeats);
    }

    public string NodeId { get; }

    public string SuzerainNodeId { get; }

    public int TributePercent { get; }

    public int ShieldUntilTick { get; }

    public int CapturedTick { get; }

    public int TributePaidRaw { get; }

    public int RebellionDefeats { get; }
}

/// <summary>
/// Same fields and normalization as SimVassalageEventState: the tick is clamped to 0 and null
/// strings become empty.
/// </summary>
public sealed class SimVassalageEventSnapshot
{
    public SimVassalageEventSnapshot(int tick, SimVassalageEventKind kind, string nodeId, string title, string detail, uint battleHash)
    {
        Tick = Math.Max(0, tick);
        Kind = kind;
        NodeId = nodeId ?? string.Empty;
        Title = title ?? string.Empty;
        Detail = detail ?? string.Empty;
        BattleHash = battleHash;
    }

    public int Tick { get; }

    public SimVassalageEventKind Kind { get; }

    public string NodeId { get; }

    public string Title { get; }

    public string Detail { get; }

    public uint BattleHash { get; }
}
