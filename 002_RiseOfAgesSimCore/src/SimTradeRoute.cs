/*
 * Mutable state of one trade route: which resource moves to or from which nation, how often
 * caravans are dispatched, and running totals of delivered volume, blocked ticks and value. The
 * constructors clamp volume, caravan count and tick intervals to at least 1 and the other counters
 * to at least 0, and they default a blank transport id. ScheduleNext, RecordBlocked and
 * RecordDelivery advance the schedule and totals. Cancel, AssignEscort and ReduceEscort change the
 * route's activity and escort.
 */
namespace RiseOfAges.SimCore;

public sealed class SimTradeRoute
{
    /// <summary>
    /// Overload without escort data. It delegates with an empty escort id and a count of 0.
    /// </summary>
    public SimTradeRoute(
        int id,
        string nationId,
        ResourceId resource,
        TradeDirection direction,
        int requestedVolumePerInterval,
        int caravanCount,
        string transportId,
        int intervalTicks,
        int transitTicks,
        int nextDispatchTick,
        bool active,
        int deliveredVolume,
        int blockedTicks,
        long exportValueRaw,
        long importValueRaw,
        long lastPriceRaw)
        : this(
            id,
            nationId,
            resource,
            direction,
            requestedVolumePerInterval,
            caravanCount,
            transportId,
            intervalTicks,
            transitTicks,
            nextDispatchTick,
            active,
            deliveredVolume,
            blockedTicks,
            exportValueRaw,
            importValueRaw,
            lastPriceRaw,
            string.Empty,
            0)
    {
    }

    public SimTradeRoute(
        int id,
        string nationId,
        ResourceId resource,
        TradeDirection direction,
        int requestedVolumePerInterval,
        int caravanCount,
        string transportId,
        int intervalTicks,
        int transitTicks,
        int nextDispatchTick,
        bool active,
        int deliveredVolume,
        int blockedTicks,
        long exportValueRaw,
        long importValueRaw,
        long lastPriceRaw,
        string escortUnitId,
        int escortCount)
    {
        Id = id;
        NationId = nationId;
        Resource = resource;
        Direction = direction;
        RequestedVolumePerInterval = Math.Max(1, requestedVolumePerInterval);
        CaravanCount = Math.Max(1, caravanCount);
        // A null, empty or whitespace-only transport id falls back to "caravan".
        TransportId = string.IsNullOrWhiteSpace(transportId) ? "caravan" : transportId;
        IntervalTicks = Math.Max(1, intervalTicks);
        TransitTicks = Math.Max(1, transitTicks);
        NextDispatchTick = Math.Max(0, nextDispatchTick);
        Active = active;
        DeliveredVolume = Math.Max(0, deliveredVolume);
        BlockedTicks = Math.Max(0, blockedTicks);
        ExportValue = new Fix(exportValueRaw);
        ImportValue = new Fix(importValueRaw);
        LastPrice = new Fix(lastPriceRaw);
        EscortUnitId = escortUnitId ?? string.Empty;
        EscortCount = Math.Max(0, escortCount);
    }

    public int Id { get; }

    public string NationId { get; }

    public ResourceId Resource { get; }

    public TradeDirection Direction { get; }

    public int RequestedVolumePerInterval { get; }

    public int CaravanCount { get; }

    public string TransportId { get; }

    public int IntervalTicks { get; }

    public int TransitTicks { get; private set; }

    public int NextDispatchTick { get; private set; }

    public bool Active { get; private set; }

    public int DeliveredVolume { get; private set; }

    public int BlockedTicks { get; private set; }

    public Fix ExportValue { get; private set; }

    public Fix ImportValue { get; private set; }

    public Fix LastPrice { get; private set; }

    public string EscortUnitId { get; private set; }

    public int EscortCount { get; private set; }

    public void SetTransitTicks(int ticks)
    {
        TransitTicks = Math.Max(1, ticks);
    }

    public void ScheduleNext(int tick)
    {
        // The next dispatch is measured from the given tick, not from the old NextDispatchTick.
        // With IntervalTicks 30 and tick 100 it becomes 130, so a late call shifts the schedule
        // rather than catching up.
        NextDispatchTick = tick + IntervalTicks;
    }

    public void Cancel()
    {
        Active = false;
    }

    public void AssignEscort(string unitId, int count)
    {
        // A count of 0 or less clears the unit id even when one is supplied, so ("u1", 0) stores
        // ("", 0).
        EscortUnitId = count <= 0 ? string.Empty : unitId ?? string.Empty;
        EscortCount = Math.Max(0, count);
    }

    public void ReduceEscort(int losses)
    {
        // Zero or negative losses, or an escort already at 0, leave the state untouched, so a
        // negative value cannot add escorts.
        if (losses <= 0 || EscortCount <= 0)
        {
            return;
        }

        EscortCount = Math.Max(0, EscortCount - losses);
        // When the last escort is lost, the unit id is cleared, matching AssignEscort's rule that
        // a count of 0 means no unit. For example, a count of 3 with losses of 5 gives 0 and an
        // empty id.
        if (EscortCount == 0)
        {
            EscortUnitId = string.Empty;
        }
    }

    public void RecordBlocked()
    {
        BlockedTicks++;
    }

    public void RecordDelivery(int amount, Fix playerValue, Fix price)
    {
        // checked makes an int overflow throw OverflowException instead of wrapping. The amount is
        // added without clamping.
        DeliveredVolume = checked(DeliveredVolume + amount);
        LastPrice = price;
        // The value goes to ExportValue for export routes and to ImportValue for every other
        // direction. LastPrice is overwritten either way.
        if (Direction == TradeDirection.Export)
        {
            ExportValue = ExportValue + playerValue;
        }
        else
        {
            ImportValue = ImportValue + playerValue;
        }
    }
}
