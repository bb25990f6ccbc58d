namespace RiseOfAges.SimCore;

/// <summary>
/// What the world map panel shows: nodes, routes, the sites a hero can be sent to (the panel's
/// DrawWorldPoi cards) and hero missions, handed out as their immutable records as the panel only
/// counts them. Null arrays become empty ones so readers can loop without checks.
/// </summary>
public sealed class SimWorldMapReadModel
{
    public SimWorldMapReadModel(SimWorldNodeReadModel[] nodes, SimWorldRouteReadModel[] routes, SimWorldPoiReadModel[] pois, SimWorldHeroMissionSnapshot[] heroMissions)
    {
        Nodes = nodes ?? Array.Empty<SimWorldNodeReadModel>();
        Routes = routes ?? Array.Empty<SimWorldRouteReadModel>();
        Pois = pois ?? Array.Empty<SimWorldPoiReadModel>();
        HeroMissions = heroMissions ?? Array.Empty<SimWorldHeroMissionSnapshot>();
    }

    public SimWorldNodeReadModel[] Nodes { get; }

    public SimWorldRouteReadModel[] Routes { get; }

    public SimWorldPoiReadModel[] Pois { get; }

    public SimWorldHeroMissionSnapshot[] HeroMissions { get; }
}

/// <summary>
/// One node with its diplomacy and, for trading nations, the macro figures of its economy.
/// </summary>
public readonly struct SimWorldNodeReadModel
{
    public SimWorldNodeReadModel(
        string id,
        string displayName,
        WorldRelationStatus status,
        int relation,
        int strength,
        ResourceId primaryExport,
        ResourceId primaryImport,
        Fix priceLevel,
        Fix exchangeRate,
        Fix treasury,
        Fix reserves,
        int primaryExportStock,
        Fix tradeBalance)
    {
        Id = id ?? string.Empty;
        DisplayName = displayName ?? string.Empty;
        Status = status;
        Relation = relation;
        Strength = strength;
        PrimaryExport = primaryExport;
        PrimaryImport = primaryImport;
        PriceLevel = priceLevel;
        ExchangeRate = exchangeRate;
        Treasury = treasury;
        Reserves = reserves;
        PrimaryExportStock = primaryExportStock;
        TradeBalance = tradeBalance;
    }

    public string Id { get; }
    public string DisplayName { get; }
    public WorldRelationStatus Status { get; }
    public int Relation { get; }
    public int Strength { get; }
    public ResourceId PrimaryExport { get; }
    public ResourceId PrimaryImport { get; }
    public Fix PriceLevel { get; }
    public Fix ExchangeRate { get; }
    public Fix Treasury { get; }
    public Fix Reserves { get; }
    public int PrimaryExportStock { get; }
    public Fix TradeBalance { get; }
}

/// <summary>
/// A struct, so a lookup that finds no route can return default, whose Id of 0 means "none".
/// </summary>
public readonly struct SimWorldRouteReadModel
{
    public SimWorldRouteReadModel(int id, string fromNodeId, string toNodeId, int distanceTicks, bool built, int health, int traffic)
    {
        Id = id;
        FromNodeId = fromNodeId ?? string.Empty;
        ToNodeId = toNodeId ?? string.Empty;
        DistanceTicks = distanceTicks;
        Built = built;
        Health = health;
        Traffic = traffic;
    }

    public int Id { get; }
    public string FromNodeId { get; }
    public string ToNodeId { get; }
    public int DistanceTicks { get; }
    public bool Built { get; }
    public int Health { get; }
    public int Traffic { get; }
}

public readonly struct SimWorldPoiReadModel
{
    public SimWorldPoiReadModel(
        string id,
        string displayName,
        WorldPoiKind kind,
        int difficulty,
        ResourceId rewardResource,
        int rewardAmount,
        string rewardItemId,
        bool cleared)
    {
        Id = id ?? string.Empty;
        DisplayName = displayName ?? string.Empty;
        Kind = kind;
        Difficulty = difficulty;
        RewardResource = rewardResource;
        RewardAmount = rewardAmount;
        RewardItemId = rewardItemId ?? string.Empty;
        Cleared = cleared;
    }

    public string Id { get; }
    public string DisplayName { get; }
    public WorldPoiKind Kind { get; }
    public int Difficulty { get; }
    public ResourceId RewardResource { get; }
    public int RewardAmount { get; }
    public string RewardItemId { get; }
    public bool Cleared { get; }
}
