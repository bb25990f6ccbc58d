/*
 * Get-only snapshot types that expose trade state for reading: one top-level model holding
 * balances and connection info, plus arrays of per-nation, per-route and per-caravan entries. The
 * constructors copy their arguments. The top-level model replaces null arrays with empty ones, and
 * the route entry normalizes its escort fields. Route and caravan entries mirror the fields of
 * SimTradeRoute and SimTradeCaravan, with Fix values in place of raw longs. Nothing in these types
 * reads from or writes back to live simulation objects.
 */
namespace RiseOfAges.SimCore;

public sealed class SimTradeReadModel
{
    public SimTradeReadModel(
        bool isConnectedToArtery,
        int connectionDistanceToMarket,
        Fix tradeBalance,
        Fix paymentBalance,
        Fix exportValue,
        Fix importValue,
        SimTradeNationReadModel[] nations,
        SimTradeRouteReadModel[] routes,
        SimTradeCaravanReadModel[] caravans)
    {
        IsConnectedToArtery = isConnectedToArtery;
        ConnectionDistanceToMarket = connectionDistanceToMarket;
        TradeBalance = tradeBalance;
        PaymentBalance = paymentBalance;
        ExportValue = exportValue;
        ImportValue = importValue;
        // Null arrays become empty arrays, so readers can iterate Nations, Routes and Caravans
        // without a null check. Non-null arrays are stored as passed, not copied, so changes to
        // their elements show through.
        Nations = nations ?? Array.Empty<SimTradeNationReadModel>();
        Routes = routes ?? Array.Empty<SimTradeRouteReadModel>();
        Caravans = caravans ?? Array.Empty<SimTradeCaravanReadModel>();
    }

    public bool IsConnectedToArtery { get; }

    public int ConnectionDistanceToMarket { get; }

    public Fix TradeBalance { get; }

    public Fix PaymentBalance { get; }

    public Fix ExportValue { get; }

    public Fix ImportValue { get; }

    public SimTradeNationReadModel[] Nations { get; }

    public SimTradeRouteReadModel[] Routes { get; }

    public SimTradeCaravanReadModel[] Caravans { get; }
}

/// <summary>
/// Per-nation entry. All sixteen values are copied unchanged, with no clamping or null replacement,
/// unlike the route entry's escort fields.
/// </summary>
public readonly struct SimTradeNationReadModel
{
    public SimTradeNationReadModel(
        string id,
        string displayName,
        string currencyId,
        string specialization,
        int eraIndex,
        Fix priceLevel,
        Fix exchangeRate,
        Fix previousExchangeRate,
        Fix treasury,
        Fix reserves,
        Fix tradeBalance,
        Fix paymentBalance,
        ResourceId primaryExport,
        ResourceId primaryImport,
        int primaryExportStock,
        int primaryImportDemand)
    {
        Id = id;
        DisplayName = displayName;
        CurrencyId = currencyId;
        Specialization = specialization;
        EraIndex = eraIndex;
        PriceLevel = priceLevel;
        ExchangeRate = exchangeRate;
        PreviousExchangeRate = previousExchangeRate;
        Treasury = treasury;
        Reserves = reserves;
        TradeBalance = tradeBalance;
        PaymentBalance = paymentBalance;
        PrimaryExport = primaryExport;
        PrimaryImport = primaryImport;
        PrimaryExportStock = primaryExportStock;
        PrimaryImportDemand = primaryImportDemand;
    }

    public string Id { get; }

    public string DisplayName { get; }

    public string CurrencyId { get; }

    public string Specialization { get; }

    public int EraIndex { get; }

    public Fix PriceLevel { get; }

    public Fix ExchangeRate { get; }

    public Fix PreviousExchangeRate { get; }

    public Fix Treasury { get; }

    public Fix Reserves { get; }

    public Fix TradeBalance { get; }

    public Fix PaymentBalance { get; }

    public ResourceId PrimaryExport { get; }

    public ResourceId PrimaryImport { get; }

    public int PrimaryExportStock { get; }

    public int PrimaryImportDemand { get; }
}

/// <summary>
/// Per-route entry. Unlike SimTradeRoute it also carries MaxVolumePerInterval. Apart from the two
/// escort fields, it keeps every value exactly as passed.
/// </summary>
public readonly struct SimTradeRouteReadModel
{
    /// <summary>
    /// Overload for callers with no escort data. It delegates with an empty escort id and a count
    /// of 0, so both constructors go through the same normalization.
    /// </summary>
    public SimTradeRouteReadModel(
        int id,
        string nationId,
        ResourceId resource,
        TradeDirection direction,
        int requestedVolumePerInterval,
        int maxVolumePerInterval,
        int caravanCount,
        string transportId,
        int intervalTicks,
        int transitTicks,
        int nextDispatchTick,
        bool active,
        int deliveredVolume,
        int blockedTicks,
        Fix exportValue,
        Fix importValue,
        Fix lastPrice)
        : this(
            id,
            nationId,
            resource,
            direction,
            requestedVolumePerInterval,
            maxVolumePerInterval,
            caravanCount,
            transportId,
            intervalTicks,
            transitTicks,
            nextDispatchTick,
            active,
            deliveredVolume,
            blockedTicks,
            exportValue,
            importValue,
            lastPrice,
            string.Empty,
            0)
    {
    }

    public SimTradeRouteReadModel(
        int id,
        string nationId,
        ResourceId resource,
        TradeDirection direction,
        int requestedVolumePerInterval,
        int maxVolumePerInterval,
        int caravanCount,
        string transportId,
        int intervalTicks,
        int transitTicks,
        int nextDispatchTick,
        bool active,
        int deliveredVolume,
        int blockedTicks,
        Fix exportValue,
        Fix importValue,
        Fix lastPrice,
        string escortUnitId,
        int escortCount)
    {
        Id = id;
        NationId = nationId;
        Resource = resource;
        Direction = direction;
        RequestedVolumePerInterval = requestedVolumePerInterval;
        MaxVolumePerInterval = maxVolumePerInterval;
        CaravanCount = caravanCount;
        TransportId = transportId;
        IntervalTicks = intervalTicks;
        TransitTicks = transitTicks;
        NextDispatchTick = nextDispatchTick;
        Active = active;
        DeliveredVolume = deliveredVolume;
        BlockedTicks = blockedTicks;
        ExportValue = exportValue;
        ImportValue = importValue;
        LastPrice = lastPrice;
        // A null escort id becomes empty and a negative count becomes 0, so (null, -2) stores ("",
        // 0). The id is kept even when the count is 0.
        EscortUnitId = escortUnitId ?? string.Empty;
        EscortCount = Math.Max(0, escortCount);
    }

    public int Id { get; }

    public string NationId { get; }

    public ResourceId Resource { get; }

    public TradeDirection Direction { get; }

    public int RequestedVolumePerInterval { get; }

    public int MaxVolumePerInterval { get; }

    public int CaravanCount { get; }

    public string TransportId { get; }

    public int IntervalTicks { get; }

    public int TransitTicks { get; }

    public int NextDispatchTick { get; }

    public bool Active { get; }

    public string EscortUnitId { get; }

    public int EscortCount { get; }

    public int DeliveredVolume { get; }

    public int BlockedTicks { get; }

    public Fix ExportValue { get; }

    public Fix ImportValue { get; }

    public Fix LastPrice { get; }
}

/// <summary>
/// Per-caravan entry. It copies all eleven values as given, without the Amount and tick clamps
/// SimTradeCaravan applies, so the tick order holds here only if the source values already kept it.
/// </summary>
public readonly struct SimTradeCaravanReadModel
{
    public SimTradeCaravanReadModel(
        int id,
        int routeId,
        string nationId,
        ResourceId resource,
        TradeDirection direction,
        int amount,
        Fix playerValue,
        int startTick,
        int arrivalTick,
        int returnTick,
        SimTradeCaravanStage stage)
    {
        Id = id;
        RouteId = routeId;
        NationId = nationId;
        Resource = resource;
        Direction = direction;
        Amount = amount;
        PlayerValue = playerValue;
        StartTick = startTick;
        ArrivalTick = arrivalTick;
        ReturnTick = returnTick;
        Stage = stage;
    }

    public int Id { get; }

    public int RouteId { get; }

    public string NationId { get; }

    public ResourceId Resource { get; }

    public TradeDirection Direction { get; }

    public int Amount { get; }

    public Fix PlayerValue { get; }

    public int StartTick { get; }

    public int ArrivalTick { get; }

    public int ReturnTick { get; }

    /// <summary>
    /// Stage is get-only here, while SimTradeCaravan changes it in MarkReturning. The entry keeps
    /// whatever stage was passed when it was built.
    /// </summary>
    public SimTradeCaravanStage Stage { get; }
}
