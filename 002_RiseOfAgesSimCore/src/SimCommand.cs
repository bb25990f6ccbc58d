/*
 * SimCommand is an immutable value type that describes one scheduled simulation command: a kind,
 * the tick it targets, and a fixed set of payload slots. Every static factory checks its own
 * arguments and then calls the single internal constructor, passing all fifteen slots by position.
 * The slots are shared between kinds and change meaning with Kind, so whatever reads a command
 * must branch on Kind before it interprets any slot. Many factories also pack two values into an
 * Int2, store an enum as an int, or join strings with '|'. Slots that a kind does not set are
 * given fixed values and carry no information for that kind.
 */
using System;

namespace RiseOfAges.SimCore;

public readonly struct SimCommand
{
    /// <summary>
    /// Being internal, this constructor can only be reached from inside the assembly, so the static
    /// factories are the public way to build a command. Note that default(SimCommand) never runs
    /// this constructor: such a value has TargetTick 0 and null UnitId and NationId.
    /// </summary>
    internal SimCommand(SimCommandKind kind, int targetTick, BuildingKind buildingKind, Int2 position, Int2 endPosition, int level, int buildingId, Fix taxRate, string unitId, int count, string nationId, ResourceId resource, TradeDirection tradeDirection, int routeId, int caravanCount)
    {
        // A negative tick is rejected here, while 0, the default in every factory, is accepted.
        // Factories check their own arguments first, so their exceptions are raised before this
        // one.
        if (targetTick < 0) throw new ArgumentOutOfRangeException(nameof(targetTick));
        Kind = kind;
        TargetTick = targetTick;
        BuildingKind = buildingKind;
        Position = position;
        EndPosition = endPosition;
        Level = level;
        BuildingId = buildingId;
        TaxRate = taxRate;
        // Null is turned into the empty string for UnitId and NationId, so both strings are
        // non-null on any command built through this constructor.
        UnitId = unitId ?? string.Empty;
        Count = count;
        NationId = nationId ?? string.Empty;
        Resource = resource;
        TradeDirection = tradeDirection;
        RouteId = routeId;
        CaravanCount = caravanCount;
    }

    public SimCommandKind Kind { get; }
    public int TargetTick { get; }
    public BuildingKind BuildingKind { get; }
    public Int2 Position { get; }
    public Int2 EndPosition { get; }
    /// <summary>
    /// This slot is reused by other kinds: the caravan count, a member limit, a success or opt-in
    /// or owned flag (0/1), an era index, a BattleWinner or SimEarthProposalKind cast to int, a
    /// season id, a tax percent or a citizen count.
    /// </summary>
    public int Level { get; }
    /// <summary>
    /// This slot holds a building id, a hero id or a citizen id, and also a prestige or power
    /// value, a reward amount, a battle hash cast to int, a season end tick, a cooldown tick, a
    /// compensation, a treasury amount or a no-vote weight.
    /// </summary>
    public int BuildingId { get; }
    public Fix TaxRate { get; }
    /// <summary>
    /// This slot holds a unit id, a hero item or ability id, a cyber upgrade id, a display name, a
    /// node id, a square id, or '|'-joined metadata, depending on Kind.
    /// </summary>
    public string UnitId { get; }
    /// <summary>
    /// This slot holds a count, an enum cast to int (priority, item slot, diplomacy action,
    /// alliance role), a camp difficulty, a relation, a survivor count, a volume, an amount, a
    /// weight, or a raw economic figure.
    /// </summary>
    public int Count { get; }
    /// <summary>
    /// Beyond nations, this slot holds world node ids, war ids, country ids, alliance ids, a
    /// suzerain id or a season name.
    /// </summary>
    public string NationId { get; }
    public ResourceId Resource { get; }
    public TradeDirection TradeDirection { get; }
    /// <summary>
    /// Besides route ids, this slot carries a ResourceId cast to int, a prestige value, a veto flag
    /// or a trade balance that may be negative.
    /// </summary>
    public int RouteId { get; }
    /// <summary>
    /// For AllianceMemberSync this holds a packed value, seasonContribution * 10 + role. For
    /// CountryEconomySync it holds military spending.
    /// </summary>
    public int CaravanCount { get; }

    /// <summary>
    /// EndPosition is set equal to Position. Neither level nor position is range-checked here.
    /// </summary>
    public static SimCommand PlaceBuilding(BuildingKind buildingKind, Int2 position, int level = 1, int targetTick = 0) =>
        new(SimCommandKind.PlaceBuilding, targetTick, buildingKind, position, position, level, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// Passing the same tile as both ends describes a road of a single tile. The two-point overload
    /// below gives a segment.
    /// </summary>
    public static SimCommand PlaceRoad(Int2 position, int targetTick = 0) =>
        new(SimCommandKind.PlaceRoad, targetTick, BuildingKind.Road, position, position, 1, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// The road runs from Position to EndPosition. Level is always 1, and BuildingKind is Road
    /// whatever the caller wants.
    /// </summary>
    public static SimCommand PlaceRoad(Int2 from, Int2 to, int targetTick = 0) =>
        new(SimCommandKind.PlaceRoad, targetTick, BuildingKind.Road, from, to, 1, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// Only BuildingId identifies the building. BuildingKind is TownHall and the positions are
    /// default for every upgrade, whatever the real building is.
    /// </summary>
    public static SimCommand UpgradeBuilding(int buildingId, int targetTick = 0) =>
        new(SimCommandKind.UpgradeBuilding, targetTick, BuildingKind.TownHall, default, default, 0, buildingId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// This uses the same slot layout as UpgradeBuilding and differs only in Kind.
    /// </summary>
    public static SimCommand DemolishBuilding(int buildingId, int targetTick = 0) =>
        new(SimCommandKind.DemolishBuilding, targetTick, BuildingKind.TownHall, default, default, 0, buildingId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// Ids of zero or below are rejected, and the priority enum is stored as an int in Count.
    /// Readers must cast Count back to SimBuildingPriority.
    /// </summary>
    public static SimCommand SetBuildingPriority(int buildingId, SimBuildingPriority priority, int targetTick = 0)
    {
        if (buildingId <= 0) throw new ArgumentOutOfRangeException(nameof(buildingId));
        return new SimCommand(SimCommandKind.SetBuildingPriority, targetTick, BuildingKind.TownHall, default, default, 0, buildingId, Fix.Zero, string.Empty, (int)priority, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// The rate travels only in TaxRate and is passed through without any range check.
    /// </summary>
    public static SimCommand SetTaxRate(Fix taxRate, int targetTick = 0) =>
        new(SimCommandKind.SetTaxRate, targetTick, BuildingKind.TownHall, default, default, 0, 0, taxRate, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    public static SimCommand AdvanceEra(int targetTick = 0) =>
        new(SimCommandKind.AdvanceEra, targetTick, BuildingKind.TownHall, default, default, 0, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// A blank unit id or a count of zero or below throws. The id goes into UnitId and the count
    /// into Count.
    /// </summary>
    public static SimCommand TrainUnit(string unitId, int count, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(unitId)) throw new ArgumentException("Unit id is required.", nameof(unitId));
        if (count <= 0) throw new ArgumentOutOfRangeException(nameof(count));
        return new SimCommand(SimCommandKind.TrainUnit, targetTick, BuildingKind.Barracks, default, default, 0, 0, Fix.Zero, unitId, count, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// volumePerInterval is stored in Count, not in a slot of its own. caravanCount is written
    /// twice, into Level and into CaravanCount, so either slot yields the same value.
    /// </summary>
    public static SimCommand CreateTradeRoute(string nationId, ResourceId resource, TradeDirection direction, int volumePerInterval, int caravanCount, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(nationId)) throw new ArgumentException("Nation id is required.", nameof(nationId));
        if (volumePerInterval <= 0) throw new ArgumentOutOfRangeException(nameof(volumePerInterval));
        if (caravanCount <= 0) throw new ArgumentOutOfRangeException(nameof(caravanCount));
        return new SimCommand(SimCommandKind.CreateTradeRoute, targetTick, BuildingKind.Market, default, default, caravanCount, 0, Fix.Zero, string.Empty, volumePerInterval, nationId, resource, direction, 0, caravanCount);
    }

    /// <summary>
    /// Only RouteId is set. It must be positive, which means route ids start at 1.
    /// </summary>
    public static SimCommand CancelTradeRoute(int routeId, int targetTick = 0)
    {
        if (routeId <= 0) throw new ArgumentOutOfRangeException(nameof(routeId));
        return new SimCommand(SimCommandKind.CancelTradeRoute, targetTick, BuildingKind.Market, default, default, 0, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, routeId, 0);
    }

    /// <summary>
    /// The target nation goes in NationId and the troops in UnitId and Count. TradeDirection is set
    /// to Export here, while most non-trade kinds use Import.
    /// </summary>
    public static SimCommand LaunchExpedition(string nationId, string unitId, int count, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(nationId)) throw new ArgumentException("Nation id is required.", nameof(nationId));
        if (string.IsNullOrWhiteSpace(unitId)) throw new ArgumentException("Unit id is required.", nameof(unitId));
        if (count <= 0) throw new ArgumentOutOfRangeException(nameof(count));
        return new SimCommand(SimCommandKind.LaunchExpedition, targetTick, BuildingKind.Barracks, default, default, 0, 0, Fix.Zero, unitId, count, nationId, ResourceId.Wood, TradeDirection.Export, 0, 0);
    }

    /// <summary>
    /// Unlike TrainUnit and LaunchExpedition, a count of zero is accepted here and only negative
    /// values throw.
    /// </summary>
    public static SimCommand AssignCaravanEscort(int routeId, string unitId, int count, int targetTick = 0)
    {
        if (routeId <= 0) throw new ArgumentOutOfRangeException(nameof(routeId));
        if (string.IsNullOrWhiteSpace(unitId)) throw new ArgumentException("Unit id is required.", nameof(unitId));
        if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
        return new SimCommand(SimCommandKind.AssignCaravanEscort, targetTick, BuildingKind.Barracks, default, default, 0, 0, Fix.Zero, unitId, count, string.Empty, ResourceId.Wood, TradeDirection.Export, routeId, 0);
    }

    /// <summary>
    /// No hero id is carried. The target tile is copied into both Position and EndPosition.
    /// </summary>
    public static SimCommand MoveHero(Int2 target, int targetTick = 0) =>
        new(SimCommandKind.MoveHero, targetTick, BuildingKind.TownHall, target, target, 0, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// The hero id is stored in BuildingId, the item id in UnitId, and the slot enum as an int in
    /// Count.
    /// </summary>
    public static SimCommand EquipHeroItem(int heroId, string itemId, HeroItemSlot slot, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        if (string.IsNullOrWhiteSpace(itemId)) throw new ArgumentException("Hero item id is required.", nameof(itemId));
        return new SimCommand(SimCommandKind.EquipHeroItem, targetTick, BuildingKind.HeroBase, default, default, 0, heroId, Fix.Zero, itemId, (int)slot, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// This uses the same layout as EquipHeroItem but leaves UnitId empty, so only the hero and the
    /// slot identify what to remove.
    /// </summary>
    public static SimCommand UnequipHeroItem(int heroId, HeroItemSlot slot, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        return new SimCommand(SimCommandKind.UnequipHeroItem, targetTick, BuildingKind.HeroBase, default, default, 0, heroId, Fix.Zero, string.Empty, (int)slot, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// The station tile is written to both positions, and the hero id goes in BuildingId.
    /// </summary>
    public static SimCommand SetHeroStation(int heroId, Int2 station, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        return new SimCommand(SimCommandKind.SetHeroStation, targetTick, BuildingKind.HeroBase, station, station, 0, heroId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// Only the hero id in BuildingId is set. It must be positive.
    /// </summary>
    public static SimCommand ReviveHero(int heroId, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        return new SimCommand(SimCommandKind.ReviveHero, targetTick, BuildingKind.HeroBase, default, default, 0, heroId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// The camp difficulty goes in Count and the camp tile in both positions. Both the hero id and
    /// the difficulty must be positive.
    /// </summary>
    public static SimCommand ClearHeroCamp(int heroId, int campDifficulty, Int2 campTile, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        if (campDifficulty <= 0) throw new ArgumentOutOfRangeException(nameof(campDifficulty));
        return new SimCommand(SimCommandKind.ClearHeroCamp, targetTick, BuildingKind.HeroBase, campTile, campTile, 0, heroId, Fix.Zero, string.Empty, campDifficulty, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// No hero id is carried. Only the item id in UnitId identifies what to craft.
    /// </summary>
    public static SimCommand CraftHeroItem(string itemId, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(itemId)) throw new ArgumentException("Hero item id is required.", nameof(itemId));
        return new SimCommand(SimCommandKind.CraftHeroItem, targetTick, BuildingKind.HeroBase, default, default, 0, 0, Fix.Zero, itemId, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// The ability id goes in UnitId and the hero id in BuildingId. UseHeroAbility uses the same
    /// layout with a different Kind.
    /// </summary>
    public static SimCommand LearnHeroAbility(int heroId, string abilityId, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        if (string.IsNullOrWhiteSpace(abilityId)) throw new ArgumentException("Hero ability id is required.", nameof(abilityId));
        return new SimCommand(SimCommandKind.LearnHeroAbility, targetTick, BuildingKind.HeroBase, default, default, 0, heroId, Fix.Zero, abilityId, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// The slot layout is identical to LearnHeroAbility, so only Kind tells the two apart.
    /// </summary>
    public static SimCommand UseHeroAbility(int heroId, string abilityId, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        if (string.IsNullOrWhiteSpace(abilityId)) throw new ArgumentException("Hero ability id is required.", nameof(abilityId));
        return new SimCommand(SimCommandKind.UseHeroAbility, targetTick, BuildingKind.HeroBase, default, default, 0, heroId, Fix.Zero, abilityId, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// This is laid out exactly like ClearHeroCamp, with only Kind differing.
    /// </summary>
    public static SimCommand ExploreHeroCamp(int heroId, int campDifficulty, Int2 campTile, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        if (campDifficulty <= 0) throw new ArgumentOutOfRangeException(nameof(campDifficulty));
        return new SimCommand(SimCommandKind.ExploreHeroCamp, targetTick, BuildingKind.HeroBase, campTile, campTile, 0, heroId, Fix.Zero, string.Empty, campDifficulty, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// The world node id is stored in NationId. BuildingKind is Road for this kind.
    /// </summary>
    public static SimCommand BuildWorldRoute(string nodeId, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(nodeId)) throw new ArgumentException("World node id is required.", nameof(nodeId));
        return new SimCommand(SimCommandKind.BuildWorldRoute, targetTick, BuildingKind.Road, default, default, 0, 0, Fix.Zero, string.Empty, 0, nodeId, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// The action enum is stored as an int in Count, and the node id goes in NationId.
    /// </summary>
    public static SimCommand SetWorldDiplomacy(string nodeId, WorldDiplomacyAction action, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(nodeId)) throw new ArgumentException("World node id is required.", nameof(nodeId));
        return new SimCommand(SimCommandKind.SetWorldDiplomacy, targetTick, BuildingKind.TownHall, default, default, 0, 0, Fix.Zero, string.Empty, (int)action, nodeId, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// The world target id goes in NationId, the same slot that other world commands use for node
    /// ids.
    /// </summary>
    public static SimCommand SendHeroToWorld(int heroId, string targetId, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        if (string.IsNullOrWhiteSpace(targetId)) throw new ArgumentException("World target id is required.", nameof(targetId));
        return new SimCommand(SimCommandKind.SendHeroToWorld, targetTick, BuildingKind.HeroBase, default, default, 0, heroId, Fix.Zero, string.Empty, 0, targetId, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// Only the hero id is carried, so the destination to return from is not part of the command.
    /// </summary>
    public static SimCommand RecallHeroFromWorld(int heroId, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        return new SimCommand(SimCommandKind.RecallHeroFromWorld, targetTick, BuildingKind.HeroBase, default, default, 0, heroId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// This command carries no arguments beyond its kind and tick.
    /// </summary>
    public static SimCommand ActivateSocialCore(int targetTick = 0) =>
        new(SimCommandKind.ActivateSocialCore, targetTick, BuildingKind.TownHall, default, default, 0, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// The node goes in NationId and the troops in UnitId and Count. Resource is set to Bread,
    /// which this factory and AllianceWarContribution share.
    /// </summary>
    public static SimCommand SendAidTroops(string nodeId, string unitId, int count, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(nodeId)) throw new ArgumentException("World node id is required.", nameof(nodeId));
        if (string.IsNullOrWhiteSpace(unitId)) throw new ArgumentException("Unit id is required.", nameof(unitId));
        if (count <= 0) throw new ArgumentOutOfRangeException(nameof(count));
        return new SimCommand(SimCommandKind.SendAidTroops, targetTick, BuildingKind.Barracks, default, default, 0, 0, Fix.Zero, unitId, count, nodeId, ResourceId.Bread, TradeDirection.Export, 0, 0);
    }

    /// <summary>
    /// Count is always 1 and Resource is Data. The upgrade is named only by UnitId.
    /// </summary>
    public static SimCommand BuyCyberUpgrade(string upgradeId, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(upgradeId)) throw new ArgumentException("Cyber upgrade id is required.", nameof(upgradeId));
        return new SimCommand(SimCommandKind.BuyCyberUpgrade, targetTick, BuildingKind.AiCore, default, default, 0, 0, Fix.Zero, upgradeId, 1, string.Empty, ResourceId.Data, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// Only allianceId is validated. memberLimit goes into Level and alliancePrestige into
    /// BuildingId, both unclamped, while the role enum goes into Count and a null name becomes
    /// empty.
    /// </summary>
    public static SimCommand AllianceMembershipSync(string allianceId, string allianceName, SimAllianceRole localRole, int memberLimit, int alliancePrestige, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(allianceId)) throw new ArgumentException("Alliance id is required.", nameof(allianceId));
        return new SimCommand(SimCommandKind.AllianceMembershipSync, targetTick, BuildingKind.TownHall, default, default, memberLimit, alliancePrestige, Fix.Zero, allianceName ?? string.Empty, (int)localRole, allianceId, ResourceId.Data, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// Several values are packed into single slots. EndPosition holds (online flag, checkpoint age
    /// clamped to 0 or more), and Level is the era with a minimum of 1. Relation goes into Count
    /// unclamped, and primaryImport is stored as an int in RouteId. CaravanCount packs contribution
    /// and role. For example, contribution 37 with role 2 gives 372, which decodes as 372 / 10 = 37
    /// and 372 % 10 = 2. Roles above 9 become 9, and contributions up to 214748364 keep the product
    /// within int.
    /// </summary>
    public static SimCommand AllianceMemberSync(string nodeId, string displayName, SimAllianceRole role, int eraIndex, int powerRating, int relation, Int2 position, bool online, int checkpointAgeTicks, ResourceId primaryExport, ResourceId primaryImport, int seasonContribution, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(nodeId)) throw new ArgumentException("Alliance member node id is required.", nameof(nodeId));
        return new SimCommand(
            SimCommandKind.AllianceMemberSync,
            targetTick,
            BuildingKind.TownHall,
            position,
            new Int2(online ? 1 : 0, Math.Max(0, checkpointAgeTicks)),
            Math.Max(1, eraIndex),
            Math.Max(0, powerRating),
            Fix.Zero,
            displayName ?? string.Empty,
            relation,
            nodeId,
            primaryExport,
            TradeDirection.Import,
            (int)primaryImport,
            Math.Max(0, seasonContribution) * 10 + Math.Max(0, Math.Min(9, (int)role)));
    }

    /// <summary>
    /// The coin amount travels in TaxRate, a Fix, rather than a coin slot. amount goes in Count and
    /// must be positive, and the member node goes in NationId.
    /// </summary>
    public static SimCommand AllianceTradeResult(string memberNodeId, ResourceId resource, int amount, Fix coins, TradeDirection direction, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(memberNodeId)) throw new ArgumentException("Alliance member node id is required.", nameof(memberNodeId));
        if (amount <= 0) throw new ArgumentOutOfRangeException(nameof(amount));
        return new SimCommand(SimCommandKind.AllianceTradeResult, targetTick, BuildingKind.Market, default, default, 0, 0, coins, string.Empty, amount, memberNodeId, resource, direction, 0, 0);
    }

    /// <summary>
    /// Level stores success as 1 or 0. Reward amount (BuildingId), survivors (Count) and prestige
    /// (RouteId) are each clamped so they are never negative.
    /// </summary>
    public static SimCommand AllianceAidResult(string memberNodeId, int survivors, bool success, ResourceId rewardResource, int rewardAmount, int prestige, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(memberNodeId)) throw new ArgumentException("Alliance member node id is required.", nameof(memberNodeId));
        return new SimCommand(SimCommandKind.AllianceAidResult, targetTick, BuildingKind.Barracks, default, default, success ? 1 : 0, Math.Max(0, rewardAmount), Fix.Zero, string.Empty, Math.Max(0, survivors), memberNodeId, rewardResource, TradeDirection.Import, Math.Max(0, prestige), 0);
    }

    /// <summary>
    /// The war id is stored in NationId and the unit id in UnitId. Resource and direction are set
    /// exactly as in SendAidTroops.
    /// </summary>
    public static SimCommand AllianceWarContribution(string warId, string unitId, int count, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(warId)) throw new ArgumentException("Joint war id is required.", nameof(warId));
        if (string.IsNullOrWhiteSpace(unitId)) throw new ArgumentException("Battle unit id is required.", nameof(unitId));
        if (count <= 0) throw new ArgumentOutOfRangeException(nameof(count));
        return new SimCommand(SimCommandKind.AllianceWarContribution, targetTick, BuildingKind.Barracks, default, default, 0, 0, Fix.Zero, unitId, count, warId, ResourceId.Bread, TradeDirection.Export, 0, 0);
    }

    /// <summary>
    /// Position packs (contributed, lootCoins) and EndPosition packs (rewardAmount, prestige), each
    /// clamped to 0 or more. The unchecked cast keeps all 32 bits of the hash: 4294967295 is stored
    /// as -1, and unchecked((uint)BuildingId) gives it back. The target node goes in UnitId and the
    /// war id in NationId.
    /// </summary>
    public static SimCommand JointWarResult(string warId, string targetNodeId, BattleWinner winner, uint battleHash, int contributed, int survivors, int lootCoins, ResourceId rewardResource, int rewardAmount, int prestige, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(warId)) throw new ArgumentException("Joint war id is required.", nameof(warId));
        return new SimCommand(
            SimCommandKind.JointWarResult,
            targetTick,
            BuildingKind.Barracks,
            new Int2(Math.Max(0, contributed), Math.Max(0, lootCoins)),
            new Int2(Math.Max(0, rewardAmount), Math.Max(0, prestige)),
            (int)winner,
            unchecked((int)battleHash),
            Fix.Zero,
            targetNodeId ?? string.Empty,
            Math.Max(0, survivors),
            warId,
            rewardResource,
            TradeDirection.Import,
            0,
            0);
    }

    /// <summary>
    /// Position packs (clanPrestige, playerContribution). The season id goes in Level, the end tick
    /// in BuildingId, the rank in Count and the name in NationId, with every number clamped to 0 or
    /// more.
    /// </summary>
    public static SimCommand AllianceSeasonSync(int seasonId, string seasonName, int seasonEndTick, int clanRank, int clanPrestige, int playerContribution, int targetTick = 0) =>
        new(
            SimCommandKind.AllianceSeasonSync,
            targetTick,
            BuildingKind.TownHall,
            new Int2(Math.Max(0, clanPrestige), Math.Max(0, playerContribution)),
            default,
            Math.Max(0, seasonId),
            Math.Max(0, seasonEndTick),
            Fix.Zero,
            string.Empty,
            Math.Max(0, clanRank),
            seasonName ?? string.Empty,
            ResourceId.Data,
            TradeDirection.Import,
            0,
            0);

    /// <summary>
    /// Level is 1 when opting in and 0 otherwise. The cooldown tick, clamped to 0 or more, goes in
    /// BuildingId.
    /// </summary>
    public static SimCommand SetHighStakesOptIn(bool enabled, int optOutCooldownUntilTick, int targetTick = 0) =>
        new(
            SimCommandKind.SetHighStakesOptIn,
            targetTick,
            BuildingKind.TownHall,
            default,
            default,
            enabled ? 1 : 0,
            Math.Max(0, optOutCooldownUntilTick),
            Fix.Zero,
            string.Empty,
            0,
            string.Empty,
            ResourceId.Data,
            TradeDirection.Import,
            0,
            0);

    /// <summary>
    /// Position packs (tributePercent, shieldUntilTick). The vassal goes in UnitId and the suzerain
    /// in NationId. The hash is cast unchecked as in JointWarResult, and Count is always 1.
    /// </summary>
    public static SimCommand CaptureWarResult(string suzerainNodeId, string vassalNodeId, BattleWinner winner, uint battleHash, int tributePercent, int shieldUntilTick, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(suzerainNodeId)) throw new ArgumentException("Suzerain node id is required.", nameof(suzerainNodeId));
        if (string.IsNullOrWhiteSpace(vassalNodeId)) throw new ArgumentException("Vassal node id is required.", nameof(vassalNodeId));
        return new SimCommand(
            SimCommandKind.CaptureWarResult,
            targetTick,
            BuildingKind.Barracks,
            new Int2(Math.Max(0, tributePercent), Math.Max(0, shieldUntilTick)),
            default,
            (int)winner,
            unchecked((int)battleHash),
            Fix.Zero,
            vassalNodeId,
            1,
            suzerainNodeId,
            ResourceId.Data,
            TradeDirection.Import,
            0,
            0);
    }

    /// <summary>
    /// The clamped raw int is handed straight to new Fix(...) for TaxRate. The direction encodes
    /// the flag: outgoing becomes Export and incoming becomes Import.
    /// </summary>
    public static SimCommand TributeResult(string counterpartyNodeId, int tributeRaw, int tributePercent, bool outgoing, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(counterpartyNodeId)) throw new ArgumentException("Tribute counterparty node id is required.", nameof(counterpartyNodeId));
        return new SimCommand(
            SimCommandKind.TributeResult,
            targetTick,
            BuildingKind.TownHall,
            default,
            default,
            0,
            0,
            new Fix(Math.Max(0, tributeRaw)),
            string.Empty,
            Math.Max(0, tributePercent),
            counterpartyNodeId,
            ResourceId.Data,
            outgoing ? TradeDirection.Export : TradeDirection.Import,
            0,
            0);
    }

    /// <summary>
    /// Position packs (rebellionStrength, rebellionDefeats). The hash keeps its bits through the
    /// unchecked cast, and the suzerain goes in NationId.
    /// </summary>
    public static SimCommand RebellionResult(string suzerainNodeId, BattleWinner winner, uint battleHash, int rebellionStrength, int rebellionDefeats, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(suzerainNodeId)) throw new ArgumentException("Suzerain node id is required.", nameof(suzerainNodeId));
        return new SimCommand(
            SimCommandKind.RebellionResult,
            targetTick,
            BuildingKind.Barracks,
            new Int2(Math.Max(0, rebellionStrength), Math.Max(0, rebellionDefeats)),
            default,
            (int)winner,
            unchecked((int)battleHash),
            Fix.Zero,
            string.Empty,
            0,
            suzerainNodeId,
            ResourceId.Data,
            TradeDirection.Export,
            0,
            0);
    }

    /// <summary>
    /// Only the suzerain id and the ransom (in TaxRate, built from the clamped raw int) are
    /// carried.
    /// </summary>
    public static SimCommand RansomFreedom(string suzerainNodeId, int ransomRaw, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(suzerainNodeId)) throw new ArgumentException("Suzerain node id is required.", nameof(suzerainNodeId));
        return new SimCommand(
            SimCommandKind.RansomFreedom,
            targetTick,
            BuildingKind.TownHall,
            default,
            default,
            0,
            0,
            new Fix(Math.Max(0, ransomRaw)),
            string.Empty,
            0,
            suzerainNodeId,
            ResourceId.Data,
            TradeDirection.Export,
            0,
            0);
    }

    /// <summary>
    /// This has the same shape as RansomFreedom. The old city id goes in NationId and the treasury
    /// moves in TaxRate.
    /// </summary>
    public static SimCommand CapitalMigrationResult(string oldCityNodeId, int migratedTreasuryRaw, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(oldCityNodeId)) throw new ArgumentException("Old city node id is required.", nameof(oldCityNodeId));
        return new SimCommand(
            SimCommandKind.CapitalMigrationResult,
            targetTick,
            BuildingKind.TownHall,
            default,
            default,
            0,
            0,
            new Fix(Math.Max(0, migratedTreasuryRaw)),
            string.Empty,
            0,
            oldCityNodeId,
            ResourceId.Data,
            TradeDirection.Export,
            0,
            0);
    }

    /// <summary>
    /// The owned flag is written three times: to Level and Count as 1 or 0, and to TradeDirection
    /// as Import when owned and Export when not. The price goes in TaxRate and the compensation in
    /// BuildingId.
    /// </summary>
    public static SimCommand LandOwnershipSync(string countryId, string squareId, int priceRaw, bool owned, int compensationRaw = 0, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(countryId)) throw new ArgumentException("Country id is required.", nameof(countryId));
        if (string.IsNullOrWhiteSpace(squareId)) throw new ArgumentException("Square id is required.", nameof(squareId));
        return new SimCommand(
            SimCommandKind.LandOwnershipSync,
            targetTick,
            BuildingKind.TownHall,
            default,
            default,
            owned ? 1 : 0,
            Math.Max(0, compensationRaw),
            new Fix(Math.Max(0, priceRaw)),
            squareId,
            owned ? 1 : 0,
            countryId,
            ResourceId.Data,
            owned ? TradeDirection.Import : TradeDirection.Export,
            0,
            0);
    }

    /// <summary>
    /// Only countryId is required. A null or blank squareId is kept, with null turned into the
    /// empty string. The voice weight goes in Count and the cooldown tick in BuildingId.
    /// </summary>
    public static SimCommand CitizenshipSync(string countryId, string squareId, int voiceWeight, int cooldownUntilTick, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(countryId)) throw new ArgumentException("Country id is required.", nameof(countryId));
        return new SimCommand(
            SimCommandKind.CitizenshipSync,
            targetTick,
            BuildingKind.TownHall,
            default,
            default,
            0,
            Math.Max(0, cooldownUntilTick),
            Fix.Zero,
            squareId ?? string.Empty,
            Math.Max(0, voiceWeight),
            countryId,
            ResourceId.Data,
            TradeDirection.Import,
            0,
            0);
    }

    /// <summary>
    /// The name and continent are joined as name|continent, so "A" and "B" become "A|B", and a null
    /// part becomes empty. Position packs (ownedSquares, freeSquares) and EndPosition packs
    /// (averagePrice, taxPercent). tradeBalanceRaw is the only value not clamped, so RouteId may be
    /// negative. An active embargo is encoded as Export.
    /// </summary>
    public static SimCommand CountryEconomySync(string countryId, string displayName, string continent, int citizenCount, int totalPower, int ownedSquares, int freeSquares, int averagePriceRaw, int treasuryRaw, int taxRatePercent, int gdpRaw, int tradeBalanceRaw, int militarySpendingRaw, bool embargoActive, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(countryId)) throw new ArgumentException("Country id is required.", nameof(countryId));
        string metadata = (displayName ?? string.Empty) + "|" + (continent ?? string.Empty);
        return new SimCommand(
            SimCommandKind.CountryEconomySync,
            targetTick,
            BuildingKind.TownHall,
            new Int2(Math.Max(0, ownedSquares), Math.Max(0, freeSquares)),
            new Int2(Math.Max(0, averagePriceRaw), Math.Max(0, taxRatePercent)),
            Math.Max(0, citizenCount),
            Math.Max(0, totalPower),
            new Fix(Math.Max(0, treasuryRaw)),
            metadata,
            Math.Max(0, gdpRaw),
            countryId,
            ResourceId.Data,
            embargoActive ? TradeDirection.Export : TradeDirection.Import,
            tradeBalanceRaw,
            Math.Max(0, militarySpendingRaw));
    }

    /// <summary>
    /// UnitId becomes proposalId|targetCountryId. Position packs (quorum, closesTick) and
    /// EndPosition packs (executed, passed) as 0/1 flags. Yes and no weights are split between
    /// Count and BuildingId, and the veto flag goes in RouteId.
    /// </summary>
    public static SimCommand VoteSync(string proposalId, SimEarthProposalKind kind, string sourceCountryId, string targetCountryId, int quorumWeight, int closesTick, int yesWeight, int noWeight, bool executed, bool passed, bool vetoed, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(proposalId)) throw new ArgumentException("Proposal id is required.", nameof(proposalId));
        if (string.IsNullOrWhiteSpace(sourceCountryId)) throw new ArgumentException("Source country id is required.", nameof(sourceCountryId));
        string metadata = proposalId + "|" + (targetCountryId ?? string.Empty);
        return new SimCommand(
            SimCommandKind.VoteSync,
            targetTick,
            BuildingKind.TownHall,
            new Int2(Math.Max(0, quorumWeight), Math.Max(0, closesTick)),
            new Int2(executed ? 1 : 0, passed ? 1 : 0),
            (int)kind,
            Math.Max(0, noWeight),
            Fix.Zero,
            metadata,
            Math.Max(0, yesWeight),
            sourceCountryId,
            ResourceId.Data,
            TradeDirection.Import,
            vetoed ? 1 : 0,
            0);
    }

    /// <summary>
    /// The tax percent is written to both Level and Count. The treasury goes in BuildingId and the
    /// collected tax in TaxRate.
    /// </summary>
    public static SimCommand TaxSync(string countryId, int taxRatePercent, int taxRaw, int countryTreasuryRaw, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(countryId)) throw new ArgumentException("Country id is required.", nameof(countryId));
        return new SimCommand(
            SimCommandKind.TaxSync,
            targetTick,
            BuildingKind.TownHall,
            default,
            default,
            Math.Max(0, taxRatePercent),
            Math.Max(0, countryTreasuryRaw),
            new Fix(Math.Max(0, taxRaw)),
            string.Empty,
            Math.Max(0, taxRatePercent),
            countryId,
            ResourceId.Data,
            TradeDirection.Export,
            0,
            0);
    }

    /// <summary>
    /// The penalty is written to both TaxRate (as Fix) and Count. enabled is stored as Level 1/0
    /// and also as the direction, Export when enabled. The target country goes in UnitId and the
    /// source in NationId.
    /// </summary>
    public static SimCommand SanctionSync(string sourceCountryId, string targetCountryId, bool enabled, int tradePenaltyRaw, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(sourceCountryId)) throw new ArgumentException("Source country id is required.", nameof(sourceCountryId));
        if (string.IsNullOrWhiteSpace(targetCountryId)) throw new ArgumentException("Target country id is required.", nameof(targetCountryId));
        return new SimCommand(
            SimCommandKind.SanctionSync,
            targetTick,
            BuildingKind.Market,
            default,
            default,
            enabled ? 1 : 0,
            0,
            new Fix(Math.Max(0, tradePenaltyRaw)),
            targetCountryId,
            Math.Max(0, tradePenaltyRaw),
            sourceCountryId,
            ResourceId.Data,
            enabled ? TradeDirection.Export : TradeDirection.Import,
            0,
            0);
    }

    /// <summary>
    /// UnitId becomes warId|squareId|defender, with a null defender turned into the empty string.
    /// Position packs the two contributions and EndPosition the two loss counts. Compensation goes
    /// in TaxRate and war cost in Count. The hash is kept bit for bit through the unchecked cast.
    /// </summary>
    public static SimCommand TerritoryWarResult(string warId, string squareId, string attackerCountryId, string defenderCountryId, BattleWinner winner, uint battleHash, int attackerContribution, int defenderContribution, int attackerLosses, int defenderLosses, int compensationRaw, int warCostRaw, int targetTick = 0)
    {
        if (string.IsNullOrWhiteSpace(warId)) throw new ArgumentException("War id is required.", nameof(warId));
        if (string.IsNullOrWhiteSpace(squareId)) throw new ArgumentException("Square id is required.", nameof(squareId));
        if (string.IsNullOrWhiteSpace(attackerCountryId)) throw new ArgumentException("Attacker country id is required.", nameof(attackerCountryId));
        string metadata = warId + "|" + squareId + "|" + (defenderCountryId ?? string.Empty);
        return new SimCommand(
            SimCommandKind.TerritoryWarResult,
            targetTick,
            BuildingKind.Barracks,
            new Int2(Math.Max(0, attackerContribution), Math.Max(0, defenderContribution)),
            new Int2(Math.Max(0, attackerLosses), Math.Max(0, defenderLosses)),
            (int)winner,
            unchecked((int)battleHash),
            new Fix(Math.Max(0, compensationRaw)),
            metadata,
            Math.Max(0, warCostRaw),
            attackerCountryId,
            ResourceId.Data,
            TradeDirection.Import,
            0,
            0);
    }

    /// <summary>
    /// The citizen id goes in BuildingId and must be positive.
    /// </summary>
    public static SimCommand PossessCitizen(int citizenId, int targetTick = 0)
    {
        if (citizenId <= 0) throw new ArgumentOutOfRangeException(nameof(citizenId));
        return new SimCommand(SimCommandKind.PossessCitizen, targetTick, BuildingKind.TownHall, default, default, 0, citizenId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// This uses the same BuildingId slot as PossessCitizen, and only Kind tells a hero id from a
    /// citizen id.
    /// </summary>
    public static SimCommand PossessHero(int heroId, int targetTick = 0)
    {
        if (heroId <= 0) throw new ArgumentOutOfRangeException(nameof(heroId));
        return new SimCommand(SimCommandKind.PossessHero, targetTick, BuildingKind.HeroBase, default, default, 0, heroId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// No id is carried, so this command only names the action.
    /// </summary>
    public static SimCommand ReleasePossession(int targetTick = 0) =>
        new(SimCommandKind.ReleasePossession, targetTick, BuildingKind.TownHall, default, default, 0, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// No id is carried, and the target tile fills both positions.
    /// </summary>
    public static SimCommand MoveControlled(Int2 target, int targetTick = 0) =>
        new(SimCommandKind.MoveControlled, targetTick, BuildingKind.TownHall, target, target, 0, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// The source building id goes in BuildingId and the amount in Count. Both must be positive,
    /// and the resource goes in Resource.
    /// </summary>
    public static SimCommand ControlledPickup(int sourceBuildingId, ResourceId resource, int amount, int targetTick = 0)
    {
        if (sourceBuildingId <= 0) throw new ArgumentOutOfRangeException(nameof(sourceBuildingId));
        if (amount <= 0) throw new ArgumentOutOfRangeException(nameof(amount));
        return new SimCommand(SimCommandKind.ControlledPickup, targetTick, BuildingKind.Storage, default, default, 0, sourceBuildingId, Fix.Zero, string.Empty, amount, string.Empty, resource, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// Only the target building id is carried. The resource and amount are not repeated here.
    /// </summary>
    public static SimCommand ControlledDeliver(int targetBuildingId, int targetTick = 0)
    {
        if (targetBuildingId <= 0) throw new ArgumentOutOfRangeException(nameof(targetBuildingId));
        return new SimCommand(SimCommandKind.ControlledDeliver, targetTick, BuildingKind.Storage, default, default, 0, targetBuildingId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }

    /// <summary>
    /// No arguments are carried. BuildingKind for this kind is Hut.
    /// </summary>
    public static SimCommand ControlledConsume(int targetTick = 0) =>
        new(SimCommandKind.ControlledConsume, targetTick, BuildingKind.Hut, default, default, 0, 0, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);

    /// <summary>
    /// The building id goes in BuildingId and must be positive.
    /// </summary>
    public static SimCommand ControlledWorkShift(int buildingId, int targetTick = 0)
    {
        if (buildingId <= 0) throw new ArgumentOutOfRangeException(nameof(buildingId));
        return new SimCommand(SimCommandKind.ControlledWorkShift, targetTick, BuildingKind.TownHall, default, default, 0, buildingId, Fix.Zero, string.Empty, 0, string.Empty, ResourceId.Wood, TradeDirection.Import, 0, 0);
    }
}
