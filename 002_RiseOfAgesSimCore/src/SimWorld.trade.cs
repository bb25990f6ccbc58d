using System;
using System.Collections.Generic;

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

    /// <summary>
    /// Share of trips in percent that bandits attack on a neutral artery; relations, war and a
    /// built world route move it, and it never passes the cap, so trade stays worth running.
    /// </summary>
    private const int CaravanAmbushBasePercent = 10;
    private const int CaravanAmbushMaxPercent = 40;

    public SimTradeReadModel Trade
    {
        get
        {
            var connected = TryGetTradeArteryConnectionTile(out var connection);
            var tradeBalance = Fix.Zero;
            var paymentBalance = Fix.Zero;
            var nations = new List<SimTradeNationReadModel>(_tradeNations.Count);
            foreach (var nation in _tradeNations)
            {
                tradeBalance += nation.TradeBalance;
                paymentBalance += nation.PaymentBalance;
                if (!_balance.TryGetTradeNation(nation.NationId, out var definition))
                {
                    continue;
                }

                var export = GetPrimaryTradeResource(definition.SurplusResources);
                var import = GetPrimaryTradeResource(definition.DemandResources);
                nations.Add(new SimTradeNationReadModel(
                    nation.NationId, definition.DisplayName, nation.CurrencyId, definition.Specialization, nation.EraIndex, nation.PriceLevel,
                    nation.ExchangeRate, nation.PreviousExchangeRate, nation.Treasury, nation.Reserves, nation.TradeBalance,
                    nation.PaymentBalance, export, import, nation.Get(export), definition.DemandResources[ResourceIds.ToIndex(import)]));
            }

            var exportValue = Fix.Zero;
            var importValue = Fix.Zero;
            var routes = new SimTradeRouteReadModel[_tradeRoutes.Count];
            for (var index = 0; index < routes.Length; index++)
            {
                var r = _tradeRoutes[index];
                exportValue += r.ExportValue;
                importValue += r.ImportValue;
                var maxVolume = checked(r.CaravanCount * FindTradeTransport(r.TransportId).CapacityPerTrip);
                routes[index] = new SimTradeRouteReadModel(
                    r.Id, r.NationId, r.Resource, r.Direction, r.RequestedVolumePerInterval, maxVolume, r.CaravanCount, r.TransportId,
                    r.IntervalTicks, r.TransitTicks, r.NextDispatchTick, r.Active, r.DeliveredVolume, r.BlockedTicks, r.ExportValue,
                    r.ImportValue, r.LastPrice, r.EscortUnitId, r.EscortCount);
            }

            var caravans = new SimTradeCaravanReadModel[_tradeCaravans.Count];
            for (var index = 0; index < caravans.Length; index++)
            {
                var c = _tradeCaravans[index];
                caravans[index] = new SimTradeCaravanReadModel(
                    c.Id, c.RouteId, c.NationId, c.Resource, c.Direction, c.Amount, c.PlayerValue, c.StartTick, c.ArrivalTick, c.ReturnTick,
                    c.Stage);
            }

            return new SimTradeReadModel(
                connected, connected ? GetConnectionDistanceToMarket(connection) : 0, tradeBalance, paymentBalance, exportValue, importValue,
                nations.ToArray(), routes, caravans);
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

    /// <summary>
    /// Each minute the nations' own economies move; then caravans that reached the nation or came
    /// home are settled, and routes whose interval is up send their free carts.
    /// </summary>
    private void TickTrade()
    {
        var connected = TryGetTradeArteryConnectionTile(out var connection);
        if (Tick % TicksPerMinute == 0)
        {
            AdvanceTradeNations();
            for (var index = 0; index < _tradeRoutes.Count && connected; index++)
            {
                var route = _tradeRoutes[index];
                route.SetTransitTicks(ComputeTradeTransitTicks(route.NationId, FindTradeTransport(route.TransportId), connection));
            }
        }

        for (var index = 0; index < _tradeCaravans.Count;)
        {
            if (AdvanceTradeCaravan(_tradeCaravans[index]))
            {
                index++;
            }
            else
            {
                _tradeCaravans.RemoveAt(index);
            }
        }

        foreach (var route in _tradeRoutes)
        {
            if (route.Active && Tick >= route.NextDispatchTick)
            {
                DispatchTradeRoute(route, connected);
            }
        }
    }

    private void AdvanceTradeNations()
    {
        foreach (var nation in _tradeNations)
        {
            if (_balance.TryGetTradeNation(nation.NationId, out var definition))
            {
                GetWorldTradeTerms(nation.NationId, out var relation, out var status, out var routeBuilt, out var routeHealth);
                nation.AdvanceMinute(definition, _economy.PriceLevel, relation, status, routeBuilt, routeHealth, ref _prng);
            }
        }
    }

    /// <summary>
    /// Every free cart leaves with up to its capacity until the interval's volume is on the road.
    /// A due route whose carts are all out simply waits; one that cannot load anything (no artery,
    /// embargo or war, no goods, coins, stock or room) counts a blocked tick and tries again.
    /// </summary>
    private void DispatchTradeRoute(SimTradeRoute route, bool connected)
    {
        var inFlight = 0;
        foreach (var caravan in _tradeCaravans)
        {
            inFlight += caravan.RouteId == route.Id ? 1 : 0;
        }

        var nation = FindTradeNation(route.NationId);
        if (inFlight >= route.CaravanCount || nation == null)
        {
            return;
        }

        GetWorldTradeTerms(route.NationId, out _, out var status, out _, out _);
        var open = connected && status != WorldRelationStatus.Embargo && status != WorldRelationStatus.War;
        var capacity = FindTradeTransport(route.TransportId).CapacityPerTrip;
        var price = _balance.GetBasePrice(route.Resource) * nation.PriceLevel * nation.ExchangeRate;
        var remaining = route.RequestedVolumePerInterval;
        for (; open && remaining > 0 && inFlight < route.CaravanCount; inFlight++)
        {
            var amount = GetTradeLoad(route, nation, Math.Min(remaining, capacity), price);
            if (amount <= 0)
            {
                break;
            }

            var value = price * Fix.FromInt(amount);
            if (route.Direction == TradeDirection.Export)
            {
                TakeExportGoods(route.Resource, amount);
            }
            else
            {
                TrySpendCoins(value);
                nation.TryRemove(route.Resource, amount);
            }

            _tradeCaravans.Add(new SimTradeCaravan(
                _nextTradeCaravanId, route.Id, route.NationId, route.Resource, route.Direction, amount, value.Raw, Tick,
                checked(Tick + route.TransitTicks), checked(Tick + (2 * route.TransitTicks)), SimTradeCaravanStage.ToNation));
            _nextTradeCaravanId++;
            remaining -= amount;
        }

        if (remaining < route.RequestedVolumePerInterval)
        {
            route.ScheduleNext(Tick);
        }
        else
        {
            route.RecordBlocked();
        }
    }

    /// <summary>
    /// How much one cart can carry now: an export is bounded by the city's stock (the stores and,
    /// as carts load at the market, the food on its stalls) and by what the nation's treasury pays
    /// at its exchange rate, an import by the nation's stock, the city's free storage and the
    /// treasury.
    /// </summary>
    private int GetTradeLoad(SimTradeRoute route, SimTradeNationState nation, int amount, Fix price)
    {
        if (route.Direction == TradeDirection.Export)
        {
            amount = Math.Min(amount, CountTownFood(route.Resource));
            return price > Fix.Zero ? Math.Min(amount, (nation.Treasury * nation.ExchangeRate / price).FloorToInt()) : amount;
        }

        amount = Math.Min(amount, Math.Min(GetStorageRoom(route.Resource), nation.Get(route.Resource)));
        return price > Fix.Zero ? Math.Min(amount, (TreasuryCoins / price).FloorToInt()) : amount;
    }

    /// <summary>
    /// The stores give first; the rest comes off the market stalls, where carriers keep the food.
    /// </summary>
    private void TakeExportGoods(ResourceId resource, int amount)
    {
        var fromStores = Math.Min(amount, CountStoredGoods(resource));
        TryTakeStoredGoods(resource, fromStores);
        amount -= fromStores;
        foreach (var building in _buildings)
        {
            var fromStall = IsStandingMarket(building) ? Math.Min(amount, building.Get(resource)) : 0;
            building.TryConsume(resource, fromStall);
            amount -= fromStall;
        }
    }

    /// <summary>
    /// At the nation an export is sold and an import paid for, unless bandits take the cart on the
    /// way; back home the goods go to storage or the payment to the treasury. Returns false once
    /// the caravan's trip is over.
    /// </summary>
    private bool AdvanceTradeCaravan(SimTradeCaravan caravan)
    {
        var route = FindTradeRoute(caravan.RouteId);
        var nation = FindTradeNation(caravan.NationId);
        if (route == null || nation == null)
        {
            return false;
        }

        if (caravan.Stage == SimTradeCaravanStage.ToNation)
        {
            if (Tick < caravan.ArrivalTick)
            {
                return true;
            }

            var survived = SurvivesCaravanAmbush(caravan, route);
            if (caravan.Direction == TradeDirection.Export && survived)
            {
                nation.Add(caravan.Resource, caravan.Amount);
                nation.RecordExportReceipt(caravan.PlayerValue);
                route.RecordDelivery(caravan.Amount, caravan.PlayerValue, caravan.PlayerValue / Fix.FromInt(caravan.Amount));
            }
            else if (survived)
            {
                nation.RecordImportPayment(caravan.PlayerValue);
            }
            else if (caravan.Direction == TradeDirection.Import)
            {
                // The payment is looted; the goods set aside for the cart stay with the nation.
                nation.Add(caravan.Resource, caravan.Amount);
            }

            caravan.MarkReturning();
            return survived;
        }

        if (Tick < caravan.ReturnTick)
        {
            return true;
        }

        if (caravan.Direction == TradeDirection.Export)
        {
            AddCoins(caravan.PlayerValue);
        }
        else
        {
            var stored = AddStoredGoods(caravan.Resource, caravan.Amount);
            route.RecordDelivery(stored, caravan.PlayerValue, caravan.PlayerValue / Fix.FromInt(caravan.Amount));
        }

        return false;
    }

    /// <summary>
    /// Bandits strike a share of trips; the route's escort fights them through the battle
    /// resolver and its dead leave the escort. The fight is logged either way; the cart and its
    /// cargo or payment are lost only when the bandits win.
    /// </summary>
    private bool SurvivesCaravanAmbush(SimTradeCaravan caravan, SimTradeRoute route)
    {
        GetWorldTradeTerms(caravan.NationId, out var relation, out var status, out var routeBuilt, out var routeHealth);
        var risk = CaravanAmbushBasePercent - (relation / 10) - (routeBuilt ? routeHealth / 10 : 0)
            + (status == WorldRelationStatus.War ? 2 * CaravanAmbushBasePercent : status == WorldRelationStatus.Allied ? -CaravanAmbushBasePercent / 2 : 0);
        if (_prng.NextInt(0, 100) >= Math.Clamp(risk, 0, CaravanAmbushMaxPercent))
        {
            return true;
        }

        // Bandits fight as the town's raiders.
        var units = _balance.BattleUnits;
        var banditUnit = GetRaiderUnit().Id;
        var bandits = Math.Max(1, checked(_balance.RaidBaseUnitCount * caravan.Amount) / (2 * FindTradeTransport(route.TransportId).CapacityPerTrip));
        var escortUnit = route.EscortUnitId;
        var escortCount = route.EscortCount;
        var escort = escortCount > 0 ? new[] { new BattleArmyStack(escortUnit, escortCount) } : Array.Empty<BattleArmyStack>();
        var result = BattleResolver.Resolve(units, new[] { new BattleArmyStack(banditUnit, bandits) }, escort, _prng.NextUInt64());
        var banditsLeft = 0;
        var escortLeft = 0;
        for (var index = 0; index < units.Count; index++)
        {
            banditsLeft = checked(banditsLeft + result.AttackerRemaining[index]);
            escortLeft = checked(escortLeft + result.DefenderRemaining[index]);
        }

        route.ReduceEscort(escortCount - escortLeft);
        var lost = result.Winner == BattleWinner.Attacker;
        var export = caravan.Direction == TradeDirection.Export;
        AddBattleEvent(
            SimBattleEventKind.CaravanAmbush, caravan.NationId, result.Winner, result.Hash, bandits, escortCount, bandits - banditsLeft,
            escortCount - escortLeft, lost && !export ? checked((int)caravan.PlayerValue.Raw) : 0, lost && export ? caravan.Amount : 0, 0, 0, 0,
            escortUnit, escortCount, false, 0, result.Stages);
        return !lost;
    }

    /// <summary>
    /// A route needs the city on the artery, a nation the player's era has met that sells (import)
    /// or buys (export) the resource, and coins for the carts of the era's best transport.
    /// </summary>
    private bool ApplyCreateTradeRoute(SimCommand command)
    {
        if (!TryGetTradeArteryConnectionTile(out var connection)
            || FindTradeNation(command.NationId) == null
            || !_balance.TryGetTradeNation(command.NationId, out var definition)
            || definition.StartEra > CurrentEraIndex
            || (int)command.Resource < 0
            || (int)command.Resource >= ResourceIds.Count
            || !(command.TradeDirection == TradeDirection.Export ? definition.CanBuy(command.Resource) : definition.CanSell(command.Resource)))
        {
            return false;
        }

        var transport = _balance.GetBestTradeTransport(CurrentEraIndex);
        var caravans = Math.Max(1, command.CaravanCount);
        if (!TrySpendCoins(transport.Cost * Fix.FromInt(caravans)))
        {
            return false;
        }

        _tradeRoutes.Add(new SimTradeRoute(
            _nextTradeRouteId, command.NationId, command.Resource, command.TradeDirection, command.Count, caravans, transport.Id,
            _balance.TradeIntervalTicks, ComputeTradeTransitTicks(command.NationId, transport, connection), Tick, true, 0, 0, 0, 0, 0));
        _nextTradeRouteId++;
        return true;
    }

    /// <summary>
    /// The route stops sending carts and its escort goes back to the garrison; carts on the road
    /// finish their trips.
    /// </summary>
    private bool ApplyCancelTradeRoute(SimCommand command)
    {
        var route = FindTradeRoute(command.RouteId);
        if (route == null || !route.Active)
        {
            return false;
        }

        ReturnCaravanEscort(route);
        route.Cancel();
        return true;
    }

    /// <summary>
    /// Sets the route's escort to Count units of UnitId taken from the garrison (0 sends it home);
    /// the escort it had returns first, so only the difference leaves the garrison.
    /// </summary>
    private bool ApplyAssignCaravanEscort(SimCommand command)
    {
        var route = FindTradeRoute(command.RouteId);
        if (route == null || !route.Active)
        {
            return false;
        }

        var same = string.Equals(route.EscortUnitId, command.UnitId, StringComparison.Ordinal);
        var needed = command.Count - (same ? route.EscortCount : 0);
        if (!TryRemoveGarrisonUnits(command.UnitId, Math.Max(0, needed)))
        {
            return false;
        }

        if (same)
        {
            AddGarrisonUnits(command.UnitId, Math.Max(0, -needed));
        }
        else
        {
            ReturnCaravanEscort(route);
        }

        route.AssignEscort(command.UnitId, command.Count);
        return true;
    }

    private void ReturnCaravanEscort(SimTradeRoute route)
    {
        if (route.EscortCount > 0)
        {
            AddGarrisonUnits(route.EscortUnitId, route.EscortCount);
        }

        route.AssignEscort(string.Empty, 0);
    }

    /// <summary>
    /// The artery tiles from the city's connection to the nation's end of it, plus the road from
    /// the market to the connection, at the transport's speed. Nations alternate between the
    /// south and the north end in catalog order.
    /// </summary>
    private int ComputeTradeTransitTicks(string nationId, TradeTransportDefinition transport, Int2 connection)
    {
        var nationIndex = _tradeNations.FindIndex(n => string.Equals(n.NationId, nationId, StringComparison.Ordinal));
        var end = _tradeArteryTiles[nationIndex % 2 == 0 ? 0 : _tradeArteryTiles.Count - 1];
        var tiles = checked(GetConnectionDistanceToMarket(connection) + TileSteps(end, connection));
        return (Fix.FromInt(checked(tiles * TicksPerMinute)) / transport.SpeedTilesPerMinute).FloorToInt() + 1;
    }

    /// <summary>
    /// Carts load at the market, or at the town hall while the city has no standing market.
    /// </summary>
    private int GetConnectionDistanceToMarket(Int2 connection)
    {
        var hub = FindOptional(BuildingKind.Market) ?? FindOptional(BuildingKind.TownHall);
        return hub == null ? 0 : TileSteps(hub.Position, connection);
    }

    /// <summary>
    /// The nation's relation, status and world route as the world map holds them; a nation the
    /// map does not know is neutral with no route.
    /// </summary>
    private void GetWorldTradeTerms(string nationId, out int relation, out WorldRelationStatus status, out bool routeBuilt, out int routeHealth)
    {
        var node = FindWorldNodeIndex(nationId);
        relation = node >= 0 ? _worldNodes[node].Relation : 0;
        status = node >= 0 ? _worldNodes[node].Status : WorldRelationStatus.Neutral;
        var route = FindWorldRouteIndex(nationId);
        routeBuilt = route >= 0 && _worldRoutes[route].Built;
        routeHealth = routeBuilt ? _worldRoutes[route].Health : 0;
    }

    private static ResourceId GetPrimaryTradeResource(int[] profile)
    {
        var best = 0;
        for (var index = 1; index < profile.Length; index++)
        {
            best = profile[index] > profile[best] ? index : best;
        }

        return (ResourceId)best;
    }

    private TradeTransportDefinition FindTradeTransport(string transportId)
    {
        foreach (var transport in _balance.TradeTransports)
        {
            if (string.Equals(transport.Id, transportId, StringComparison.Ordinal))
            {
                return transport;
            }
        }

        return _balance.GetBestTradeTransport(CurrentEraIndex);
    }

    private SimTradeNationState? FindTradeNation(string nationId)
    {
        return _tradeNations.Find(n => string.Equals(n.NationId, nationId, StringComparison.Ordinal));
    }

    private SimTradeRoute? FindTradeRoute(int routeId)
    {
        return _tradeRoutes.Find(r => r.Id == routeId);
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
