namespace RiseOfAges.SimCore;

/// <summary>
/// A command waiting in the world's queue. The sequence number is handed out by the world at
/// enqueue time, so commands that share a target tick still run in a fixed order on every machine.
/// </summary>
public sealed class SimQueuedCommand
{
    public SimQueuedCommand(long sequence, SimCommand command, int targetTick)
    {
        Sequence = sequence;
        Command = command;
        TargetTick = targetTick;
    }

    public long Sequence { get; }
    public SimCommand Command { get; }
    public int TargetTick { get; }

    /// <summary>
    /// The snapshot holds only the resolved target tick, so the rebuilt command carries that tick
    /// and a restored queue runs each command when the original would have.
    /// </summary>
    public SimQueuedCommandSnapshot ToSnapshot()
    {
        return new SimQueuedCommandSnapshot(
            Sequence, Command.Kind, TargetTick, Command.BuildingKind, Command.Position, Command.EndPosition, Command.Level,
            Command.BuildingId, Command.TaxRate.Raw, Command.UnitId, Command.Count, Command.NationId, Command.Resource,
            Command.TradeDirection, Command.RouteId, Command.CaravanCount);
    }

    public static SimQueuedCommand FromSnapshot(SimQueuedCommandSnapshot snapshot)
    {
        var command = new SimCommand(
            snapshot.Kind, snapshot.TargetTick, snapshot.BuildingKind, snapshot.Position, snapshot.EndPosition, snapshot.Level,
            snapshot.BuildingId, new Fix(snapshot.TaxRateRaw), snapshot.UnitId, snapshot.Count, snapshot.NationId, snapshot.Resource,
            snapshot.TradeDirection, snapshot.RouteId, snapshot.CaravanCount);
        return new SimQueuedCommand(snapshot.Sequence, command, snapshot.TargetTick);
    }
}
