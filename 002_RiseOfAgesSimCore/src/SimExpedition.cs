/*
 * Holds an immutable expedition record: which nation sent how many of a unit, the tick it left,
 * the tick it returns, and an optional count of allies and the node they came from.
 */
using System;

namespace RiseOfAges.SimCore;

public sealed class SimExpedition
{
    /// <summary>
    /// Negative numbers become zero and null strings become empty. ReturnTick is raised to at least
    /// StartTick, so an expedition never returns before it starts.
    /// </summary>
    public SimExpedition(int id, string nationId, string unitId, int count, int startTick, int returnTick, int allyCount = 0, string allyNodeId = "")
    {
        Id = Math.Max(0, id);
        NationId = nationId ?? string.Empty;
        UnitId = unitId ?? string.Empty;
        Count = Math.Max(0, count);
        StartTick = Math.Max(0, startTick);
        ReturnTick = Math.Max(StartTick, returnTick);
        AllyCount = Math.Max(0, allyCount);
        AllyNodeId = allyNodeId ?? string.Empty;
    }

    public int Id { get; }

    public string NationId { get; }

    public string UnitId { get; }

    public int Count { get; }

    public int StartTick { get; }

    public int ReturnTick { get; }

    public int AllyCount { get; }

    public string AllyNodeId { get; }
}
