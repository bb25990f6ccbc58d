/*
 * Holds alliance data in three forms. Immutable snapshot classes store values as given, mutable
 * state classes clamp values into range, and read-model structs copy a state object's current
 * values. A read model is filled once from a state object and does not follow later changes such
 * as Sync or Resolve. SimAllianceReadModel gathers the member, contribution, war-result and event
 * read models along with the alliance and season fields. Snapshots and most state types turn null
 * strings into empty strings, and null arrays become empty arrays.
 */
using System;

namespace RiseOfAges.SimCore;

/// <summary>
/// Snapshot of a single alliance member's state.
/// </summary>
public sealed class SimAllianceMemberSnapshot
{
    /// <summary>
    /// Only null strings are replaced; numbers such as Relation and EraIndex are kept as given,
    /// unlike SimAllianceMemberState.Sync, which clamps them.
    /// </summary>
    public SimAllianceMemberSnapshot(
        string nodeId,
        string displayName,
        SimAllianceRole role,
        int eraIndex,
        int powerRating,
        int relation,
        Int2 position,
        bool online,
        int checkpointAgeTicks,
        ResourceId primaryExport,
        ResourceId primaryImport,
        int seasonContribution)
    {
        NodeId = nodeId ?? string.Empty;
        DisplayName = displayName ?? string.Empty;
        Role = role;
        EraIndex = eraIndex;
        PowerRating = powerRating;
        Relation = relation;
        Position = position;
        Online = online;
        CheckpointAgeTicks = checkpointAgeTicks;
        PrimaryExport = primaryExport;
        PrimaryImport = primaryImport;
        SeasonContribution = seasonContribution;
    }

    public string NodeId { get; }
    public string DisplayName { get; }
    public SimAllianceRole Role { get; }
    public int EraIndex { get; }
    public int PowerRating { get; }
    public int Relation { get; }
    public Int2 Position { get; }
    public bool Online { get; }
    public int CheckpointAgeTicks { get; }
    public ResourceId PrimaryExport { get; }
    public ResourceId PrimaryImport { get; }
    public int SeasonContribution { get; }
}

/// <summary>
/// Snapshot of one member's committed contribution to a joint-war.
/// </summary>
public sealed class SimJointWarContributionSnapshot
{
    /// <summary>
    /// Survivors is not bounded by CommittedCount here; SimJointWarContributionState applies that
    /// bound.
    /// </summary>
    public SimJointWarContributionSnapshot(
        string warId,
        string unitId,
        int committedCount,
        int survivors,
        bool resolved)
    {
        WarId = warId ?? string.Empty;
        UnitId = unitId ?? string.Empty;
        CommittedCount = committedCount;
        Survivors = survivors;
        Resolved = resolved;
    }

    public string WarId { get; }
    public string UnitId { get; }
    public int CommittedCount { get; }
    public int Survivors { get; }
    public bool Resolved { get; }
}

/// <summary>
/// Snapshot of a joint-war's resolution.
/// </summary>
public sealed class SimJointWarResultSnapshot
{
    /// <summary>
    /// Numbers are stored unclamped; SimJointWarResultState is the variant that floors them at
    /// zero.
    /// </summary>
    public SimJointWarResultSnapshot(
        string warId,
        string targetNodeId,
        BattleWinner winner,
        uint battleHash,
        int contributed,
        int survivors,
        int lootCoins,
        ResourceId rewardResource,
        int rewardAmount,
        int prestige,
        int resolvedTick)
    {
        WarId = warId ?? string.Empty;
        TargetNodeId = targetNodeId ?? string.Empty;
        Winner = winner;
        BattleHash = battleHash;
        Contributed = contributed;
        Survivors = survivors;
        LootCoins = lootCoins;
        RewardResource = rewardResource;
        RewardAmount = rewardAmount;
        Prestige = prestige;
        ResolvedTick = resolvedTick;
    }

    public string WarId { get; }
    public string TargetNodeId { get; }
    public BattleWinner Winner { get; }
    public uint BattleHash { get; }
    public int Contributed { get; }
    public int Survivors { get; }
    public int LootCoins { get; }
    public ResourceId RewardResource { get; }
    public int RewardAmount { get; }
    public int Prestige { get; }
    public int ResolvedTick { get; }
}

/// <summary>
/// Snapshot of one alliance event.
/// </summary>
public sealed class SimAllianceEventSnapshot
{
    /// <summary>
    /// Tick may be negative here; SimAllianceEventState floors it at 0.
    /// </summary>
    public SimAllianceEventSnapshot(int tick, SimAllianceEventKind kind, string title, string detail)
    {
        Tick = tick;
        Kind = kind;
        Title = title ?? string.Empty;
        Detail = detail ?? string.Empty;
    }

    public int Tick { get; }
    public SimAllianceEventKind Kind { get; }
    public string Title { get; }
    public string Detail { get; }
}

/// <summary>
/// Mutable ally state. Sync() replaces all fields, clamping them to valid ranges.
/// </summary>
public sealed class SimAllianceMemberState
{
    /// <summary>
    /// Runs Sync for every field except NodeId, so a new member gets the same clamping as an
    /// update.
    /// </summary>
    public SimAllianceMemberState(
        string nodeId,
        string displayName,
        SimAllianceRole role,
        int eraIndex,
        int powerRating,
        int relation,
        Int2 position,
        bool online,
        int checkpointAgeTicks,
        ResourceId primaryExport,
        ResourceId primaryImport,
        int seasonContribution)
    {
        // NodeId must be set before Sync, because Sync falls back to it for a blank display name.
        // A blank id becomes "player_unknown", which then also becomes the display name if none is
        // given.
        NodeId = string.IsNullOrWhiteSpace(nodeId) ? "player_unknown" : nodeId;
        Sync(displayName, role, eraIndex, powerRating, relation, position, online, checkpointAgeTicks,
            primaryExport, primaryImport, seasonContribution);
    }

    /// <summary>
    /// The only field Sync cannot change, so it identifies the member across updates.
    /// </summary>
    public string NodeId { get; }
    public string DisplayName { get; private set; } = string.Empty;
    public SimAllianceRole Role { get; private set; }
    public int EraIndex { get; private set; }
    public int PowerRating { get; private set; }
    public int Relation { get; private set; }
    public Int2 Position { get; private set; }
    public bool Online { get; private set; }
    public int CheckpointAgeTicks { get; private set; }
    public ResourceId PrimaryExport { get; private set; }
    public ResourceId PrimaryImport { get; private set; }
    public int SeasonContribution { get; private set; }

    /// <summary>
    /// Overwrites all other fields at once; there is no partial update.
    /// </summary>
    public void Sync(
        string displayName,
        SimAllianceRole role,
        int eraIndex,
        int powerRating,
        int relation,
        Int2 position,
        bool online,
        int checkpointAgeTicks,
        ResourceId primaryExport,
        ResourceId primaryImport,
        int seasonContribution)
    {
        // A null, empty or whitespace-only name falls back to the id.
        DisplayName = string.IsNullOrWhiteSpace(displayName) ? NodeId : displayName;
        Role = role;
        // EraIndex is kept at 1 or more, while the rating, checkpoint age and contribution below
        // are kept at 0 or more.
        EraIndex = Math.Max(1, eraIndex);
        PowerRating = Math.Max(0, powerRating);
        // Relation is clamped into -100..100: 150 becomes 100, -250 becomes -100, and 40 stays 40.
        Relation = Math.Max(-100, Math.Min(100, relation));
        Position = position;
        Online = online;
        CheckpointAgeTicks = Math.Max(0, checkpointAgeTicks);
        PrimaryExport = primaryExport;
        PrimaryImport = primaryImport;
        SeasonContribution = Math.Max(0, seasonContribution);
    }
}

/// <summary>
/// Mutable committed-contribution state for one joint-war.
/// </summary>
public sealed class SimJointWarContributionState
{
    public SimJointWarContributionState(
        string warId,
        string unitId,
        int committedCount,
        int survivors,
        bool resolved)
    {
        WarId = warId ?? string.Empty;
        UnitId = unitId ?? string.Empty;
        // CommittedCount is clamped first because the survivor bound uses it. Survivors end up in
        // 0..CommittedCount: with 10 committed, 12 becomes 10 and -3 becomes 0.
        CommittedCount = Math.Max(0, committedCount);
        Survivors = Math.Max(0, Math.Min(CommittedCount, survivors));
        Resolved = resolved;
    }

    public string WarId { get; }
    public string UnitId { get; }
    public int CommittedCount { get; }
    public int Survivors { get; private set; }
    public bool Resolved { get; private set; }

    /// <summary>
    /// Can be called again: each call overwrites Survivors with the same clamp, and Resolved never
    /// returns to false.
    /// </summary>
    public void Resolve(int survivors)
    {
        Survivors = Math.Max(0, Math.Min(CommittedCount, survivors));
        Resolved = true;
    }
}

/// <summary>
/// Numeric results are floored at 0 and fixed after construction, while Winner, BattleHash and
/// RewardResource are kept as given.
/// </summary>
public sealed class SimJointWarResultState
{
    public SimJointWarResultState(
        string warId,
        string targetNodeId,
        BattleWinner winner,
        uint battleHash,
        int contributed,
        int survivors,
        int lootCoins,
        ResourceId rewardResource,
        int rewardAmount,
        int prestige,
        int resolvedTick)
    {
        WarId = warId ?? string.Empty;
        TargetNodeId = targetNodeId ?? string.Empty;
        Winner = winner;
        BattleHash = battleHash;
        Contributed = Math.Max(0, contributed);
        Survivors = Math.Max(0, survivors);
        LootCoins = Math.Max(0, lootCoins);
        RewardResource = rewardResource;
        RewardAmount = Math.Max(0, rewardAmount);
        Prestige = Math.Max(0, prestige);
        ResolvedTick = Math.Max(0, resolvedTick);
    }

    public string WarId { get; }
    public string TargetNodeId { get; }
    public BattleWinner Winner { get; }
    public uint BattleHash { get; }
    public int Contributed { get; }
    public int Survivors { get; }
    public int LootCoins { get; }
    public ResourceId RewardResource { get; }
    public int RewardAmount { get; }
    public int Prestige { get; }
    public int ResolvedTick { get; }
}

/// <summary>
/// Immutable after construction; Tick is the only clamped value.
/// </summary>
public sealed class SimAllianceEventState
{
    public SimAllianceEventState(int tick, SimAllianceEventKind kind, string title, string detail)
    {
        Tick = Math.Max(0, tick);
        Kind = kind;
        Title = title ?? string.Empty;
        Detail = detail ?? string.Empty;
    }

    public int Tick { get; }
    public SimAllianceEventKind Kind { get; }
    public string Title { get; }
    public string Detail { get; }
}

/// <summary>
/// Read-only view of the alliance.
/// </summary>
public sealed class SimAllianceReadModel
{
    /// <summary>
    /// Stores the given arrays themselves, not copies, so later changes a caller makes to them show
    /// through. Scalar values are stored without clamping.
    /// </summary>
    public SimAllianceReadModel(
        bool active,
        string allianceId,
        string allianceName,
        string localPlayerId,
        SimAllianceRole localRole,
        int memberLimit,
        int alliancePrestige,
        int seasonId,
        string seasonName,
        int seasonEndTick,
        int clanRank,
        int playerContribution,
        SimAllianceMemberReadModel[] members,
        SimJointWarContributionReadModel[] contributions,
        SimJointWarResultReadModel[] warResults,
        SimAllianceEventReadModel[] events)
    {
        Active = active;
        AllianceId = allianceId ?? string.Empty;
        AllianceName = allianceName ?? string.Empty;
        LocalPlayerId = localPlayerId ?? string.Empty;
        LocalRole = localRole;
        MemberLimit = memberLimit;
        AlliancePrestige = alliancePrestige;
        SeasonId = seasonId;
        SeasonName = seasonName ?? string.Empty;
        SeasonEndTick = seasonEndTick;
        ClanRank = clanRank;
        PlayerContribution = playerContribution;
        Members = members ?? Array.Empty<SimAllianceMemberReadModel>();
        Contributions = contributions ?? Array.Empty<SimJointWarContributionReadModel>();
        WarResults = warResults ?? Array.Empty<SimJointWarResultReadModel>();
        Events = events ?? Array.Empty<SimAllianceEventReadModel>();
    }

    public bool Active { get; }
    public string AllianceId { get; }
    public string AllianceName { get; }
    public string LocalPlayerId { get; }
    public SimAllianceRole LocalRole { get; }
    public int MemberLimit { get; }
    public int AlliancePrestige { get; }
    public int SeasonId { get; }
    public string SeasonName { get; }
    public int SeasonEndTick { get; }
    public int ClanRank { get; }
    public int PlayerContribution { get; }
    public SimAllianceMemberReadModel[] Members { get; }
    public SimJointWarContributionReadModel[] Contributions { get; }
    public SimJointWarResultReadModel[] WarResults { get; }
    public SimAllianceEventReadModel[] Events { get; }
}

/// <summary>
/// Copies every field of the state at construction, and a null state throws NullReferenceException.
/// A default instance skips the constructor, so its strings are null.
/// </summary>
public readonly struct SimAllianceMemberReadModel
{
    public SimAllianceMemberReadModel(SimAllianceMemberState state)
    {
        NodeId = state.NodeId;
        DisplayName = state.DisplayName;
        Role = state.Role;
        EraIndex = state.EraIndex;
        PowerRating = state.PowerRating;
        Relation = state.Relation;
        Position = state.Position;
        Online = state.Online;
        CheckpointAgeTicks = state.CheckpointAgeTicks;
        PrimaryExport = state.PrimaryExport;
        PrimaryImport = state.PrimaryImport;
        SeasonContribution = state.SeasonContribution;
    }

    public string NodeId { get; }
    public string DisplayName { get; }
    public SimAllianceRole Role { get; }
    public int EraIndex { get; }
    public int PowerRating { get; }
    public int Relation { get; }
    public Int2 Position { get; }
    public bool Online { get; }
    public int CheckpointAgeTicks { get; }
    public ResourceId PrimaryExport { get; }
    public ResourceId PrimaryImport { get; }
    public int SeasonContribution { get; }
}

/// <summary>
/// Survivors and Resolved are copied as they stand at construction, so a read model made before
/// Resolve still shows the earlier values.
/// </summary>
public readonly struct SimJointWarContributionReadModel
{
    public SimJointWarContributionReadModel(SimJointWarContributionState state)
    {
        WarId = state.WarId;
        UnitId = state.UnitId;
        CommittedCount = state.CommittedCount;
        Survivors = state.Survivors;
        Resolved = state.Resolved;
    }

    public string WarId { get; }
    public string UnitId { get; }
    public int CommittedCount { get; }
    public int Survivors { get; }
    public bool Resolved { get; }
}

/// <summary>
/// Field-by-field copy of a result state, taken once at construction.
/// </summary>
public readonly struct SimJointWarResultReadModel
{
    public SimJointWarResultReadModel(SimJointWarResultState state)
    {
        WarId = state.WarId;
        TargetNodeId = state.TargetNodeId;
        Winner = state.Winner;
        BattleHash = state.BattleHash;
        Contributed = state.Contributed;
        Survivors = state.Survivors;
        LootCoins = state.LootCoins;
        RewardResource = state.RewardResource;
        RewardAmount = state.RewardAmount;
        Prestige = state.Prestige;
        ResolvedTick = state.ResolvedTick;
    }

    public string WarId { get; }
    public string TargetNodeId { get; }
    public BattleWinner Winner { get; }
    public uint BattleHash { get; }
    public int Contributed { get; }
    public int Survivors { get; }
    public int LootCoins { get; }
    public ResourceId RewardResource { get; }
    public int RewardAmount { get; }
    public int Prestige { get; }
    public int ResolvedTick { get; }
}

/// <summary>
/// Field-by-field copy of an event state, taken once at construction.
/// </summary>
public readonly struct SimAllianceEventReadModel
{
    public SimAllianceEventReadModel(SimAllianceEventState state)
    {
        Tick = state.Tick;
        Kind = state.Kind;
        Title = state.Title;
        Detail = state.Detail;
    }

    public int Tick { get; }
    public SimAllianceEventKind Kind { get; }
    public string Title { get; }
    public string Detail { get; }
}
