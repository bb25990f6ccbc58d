/*
 * Holds one caravan's fixed cargo, value and tick schedule on a trade route. After construction
 * only its stage can change, through MarkReturning.
 */
namespace RiseOfAges.SimCore;

public sealed class SimTradeCaravan
{
    public SimTradeCaravan(
        int id,
        int routeId,
        string nationId,
        ResourceId resource,
        TradeDirection direction,
        int amount,
        long playerValueRaw,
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
        Amount = Math.Max(1, amount);
        PlayerValue = new Fix(playerValueRaw);
        StartTick = Math.Max(0, startTick);
        // The clamps chain the ticks so that StartTick <= ArrivalTick <= ReturnTick; for example,
        // start 10, arrival 5 and return 8 become 10, 10 and 10.
        ArrivalTick = Math.Max(StartTick, arrivalTick);
        ReturnTick = Math.Max(ArrivalTick, returnTick);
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

    public SimTradeCaravanStage Stage { get; private set; }

    public void MarkReturning()
    {
        // Exports come back carrying payment and imports carry goods. The choice depends only on
        // Direction, not on the current stage.
        Stage = Direction == TradeDirection.Export
            ? SimTradeCaravanStage.ReturningPayment
            : SimTradeCaravanStage.ReturningGoods;
    }
}
