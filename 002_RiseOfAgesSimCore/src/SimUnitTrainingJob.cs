/*
 * Tracks one batch of units in training. Completion is StartTick plus a duration clamped to at
 * least 1, so a job started at tick 50 with duration 0 completes at tick 51.
 */
namespace RiseOfAges.SimCore;

public sealed class SimUnitTrainingJob
{
    public SimUnitTrainingJob(int id, string unitId, int count, int startTick, int durationTicks)
    {
        Id = id;
        UnitId = unitId;
        Count = count;
        StartTick = startTick;
        DurationTicks = durationTicks < 1 ? 1 : durationTicks;
    }

    public int Id { get; }

    public string UnitId { get; }

    public int Count { get; }

    public int StartTick { get; }

    public int DurationTicks { get; }

    public int CompletionTick => StartTick + DurationTicks;

    public bool IsComplete(int tick)
    {
        return tick >= CompletionTick;
    }
}
