namespace RiseOfAges.SimCore;

/// <summary>
/// Foreign trade: the nations' own economies, trade routes along the artery and the caravans on
/// them.
/// </summary>
public sealed partial class SimWorld
{
    private readonly List<SimTradeNationState> _tradeNations = new List<SimTradeNationState>();
    private readonly List<SimTradeRoute> _tradeRoutes = new List<SimTradeRoute>();
    private readonly List<SimTradeCaravan> _tradeCaravans = new List<SimTradeCaravan>();
    private int _nextTradeRouteId = 1;
    private int _nextTradeCaravanId = 1;

    public SimTradeReadModel Trade
    {
        get
        {
            // PENDING(issue 8)
            return new SimTradeReadModel(false, 0, Fix.Zero, Fix.Zero, Fix.Zero, Fix.Zero, null, null, null);
        }
    }

    /// <summary>
    /// Every nation of the starting balance exists from the first tick, seeded from the world's
    /// seed so two worlds with one seed trade with identical neighbours.
    /// </summary>
    private void InitializeTradeNations(ulong seed)
    {
        var definitions = _balance.TradeNations;
        for (var index = 0; index < definitions.Length; index++)
        {
            _tradeNations.Add(new SimTradeNationState(definitions[index], seed));
        }
    }

    private void TickTrade()
    {
        // PENDING(issue 8)
    }

    private bool ApplyCreateTradeRoute(SimCommand command)
    {
        // PENDING(issue 8)
        return false;
    }

    private bool ApplyCancelTradeRoute(SimCommand command)
    {
        // PENDING(issue 8)
        return false;
    }

    private bool ApplyAssignCaravanEscort(SimCommand command)
    {
        // PENDING(issue 8)
        return false;
    }

    private SimTradeNationSnapshot[] CaptureTradeNationSnapshots()
    {
        var snapshots = new SimTradeNationSnapshot[_tradeNations.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var n = _tradeNations[index];
            snapshots[index] = new SimTradeNationSnapshot(
                n.NationId, n.CurrencyId, n.EraIndex, n.Development.Raw, n.PriceLevel.Raw, n.ExchangeRate.Raw, n.PreviousExchangeRate.Raw,
                n.Treasury.Raw, n.Reserves.Raw, n.TradeBalance.Raw, n.PaymentBalance.Raw, n.TradePressure.Raw, n.CopyInventory(),
                n.CopyLastProduced(), n.CopyLastConsumed());
        }

        return snapshots;
    }

    private SimTradeRouteSnapshot[] CaptureTradeRouteSnapshots()
    {
        var snapshots = new SimTradeRouteSnapshot[_tradeRoutes.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var r = _tradeRoutes[index];
            snapshots[index] = new SimTradeRouteSnapshot(
                r.Id, r.NationId, r.Resource, r.Direction, r.RequestedVolumePerInterval, r.CaravanCount, r.TransportId, r.IntervalTicks,
                r.TransitTicks, r.NextDispatchTick, r.Active, r.DeliveredVolume, r.BlockedTicks, r.ExportValue.Raw, r.ImportValue.Raw,
                r.LastPrice.Raw, r.EscortUnitId, r.EscortCount);
        }

        return snapshots;
    }

    private SimTradeCaravanSnapshot[] CaptureTradeCaravanSnapshots()
    {
        var snapshots = new SimTradeCaravanSnapshot[_tradeCaravans.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var c = _tradeCaravans[index];
            snapshots[index] = new SimTradeCaravanSnapshot(
                c.Id, c.RouteId, c.NationId, c.Resource, c.Direction, c.Amount, c.PlayerValue.Raw, c.StartTick, c.ArrivalTick, c.ReturnTick,
                c.Stage);
        }

        return snapshots;
    }

    private void RestoreTrade(SimWorldSnapshot snapshot)
    {
        _tradeNations.Clear();
        foreach (var n in snapshot.TradeNations)
        {
            _tradeNations.Add(new SimTradeNationState(
                n.NationId, n.CurrencyId, n.EraIndex, n.DevelopmentRaw, n.PriceLevelRaw, n.ExchangeRateRaw, n.PreviousExchangeRateRaw,
                n.TreasuryRaw, n.ReservesRaw, n.TradeBalanceRaw, n.PaymentBalanceRaw, n.TradePressureRaw, n.Inventory, n.LastProduced,
                n.LastConsumed));
        }

        _tradeRoutes.Clear();
        foreach (var r in snapshot.TradeRoutes)
        {
            _tradeRoutes.Add(new SimTradeRoute(
                r.Id, r.NationId, r.Resource, r.Direction, r.RequestedVolumePerInterval, r.CaravanCount, r.TransportId, r.IntervalTicks,
                r.TransitTicks, r.NextDispatchTick, r.Active, r.DeliveredVolume, r.BlockedTicks, r.ExportValueRaw, r.ImportValueRaw,
                r.LastPriceRaw, r.EscortUnitId, r.EscortCount));
        }

        _tradeCaravans.Clear();
        foreach (var c in snapshot.TradeCaravans)
        {
            _tradeCaravans.Add(new SimTradeCaravan(
                c.Id, c.RouteId, c.NationId, c.Resource, c.Direction, c.Amount, c.PlayerValueRaw, c.StartTick, c.ArrivalTick, c.ReturnTick,
                c.Stage));
        }

        _nextTradeRouteId = snapshot.NextTradeRouteId;
        _nextTradeCaravanId = snapshot.NextTradeCaravanId;
    }
}
