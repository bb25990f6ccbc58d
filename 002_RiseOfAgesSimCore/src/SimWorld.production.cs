namespace RiseOfAges.SimCore;

/// <summary>
/// Production cycles, storage and carriers, workers in buildings, service walkers (water,
/// firewatch, healer), fire and sickness of buildings.
/// </summary>
public sealed partial class SimWorld
{
    private readonly List<SimLogisticsJob> _logisticsJobs = new List<SimLogisticsJob>();
    private readonly List<SimServiceWalker> _serviceWalkers = new List<SimServiceWalker>();
    private int _nextJobId = 1;
    private int _nextWalkerId = 1;

    public IReadOnlyList<SimLogisticsJob> LogisticsJobs => _logisticsJobs;

    public IReadOnlyList<SimServiceWalker> ServiceWalkers => _serviceWalkers;

    private void TickProduction()
    {
        // PENDING(issue 5)
    }

    /// <summary>
    /// A well serves water while it stands unharmed; a burning or ruined well serves nobody.
    /// </summary>
    private bool IsActiveWaterWell(SimBuilding building)
    {
        return building.Kind == BuildingKind.Well && !building.IsBurning && !building.IsRuined;
    }

    /// <summary>
    /// One cycle fits the spaceport's caps twice over (AI cores 2, machines 4, fuel 10), like the
    /// other recipes whose inputs the building's storage holds for two cycles.
    /// </summary>
    private static SimResourceAmount[] GetSpacecraftInputs()
    {
        return new[] { new SimResourceAmount(ResourceId.AiCore, 1), new SimResourceAmount(ResourceId.Machines, 2), new SimResourceAmount(ResourceId.Fuel, 5) };
    }

    private static SimResourceAmount[] GetSpacecraftOutputs()
    {
        return new[] { new SimResourceAmount(ResourceId.Spacecraft, 1) };
    }

    private SimLogisticsJobSnapshot[] CaptureLogisticsJobSnapshots()
    {
        var snapshots = new SimLogisticsJobSnapshot[_logisticsJobs.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var job = _logisticsJobs[index];
            snapshots[index] = new SimLogisticsJobSnapshot(job.Id, job.Cargo, job.Amount, job.FromBuildingId, job.ToBuildingId, job.From, job.To, job.StartTick, job.DurationTicks);
        }

        return snapshots;
    }

    private SimServiceWalkerSnapshot[] CaptureServiceWalkerSnapshots()
    {
        var snapshots = new SimServiceWalkerSnapshot[_serviceWalkers.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var walker = _serviceWalkers[index];
            snapshots[index] = new SimServiceWalkerSnapshot(walker.Id, walker.ServiceKind, walker.FromBuildingId, walker.TargetBuildingId, walker.From, walker.To, walker.StartTick, walker.DurationTicks);
        }

        return snapshots;
    }

    private void RestoreProduction(SimWorldSnapshot snapshot)
    {
        _nextJobId = snapshot.NextJobId;
        _nextWalkerId = snapshot.NextWalkerId;
        _logisticsJobs.Clear();
        foreach (var s in snapshot.LogisticsJobs)
        {
            _logisticsJobs.Add(new SimLogisticsJob(s.Id, s.Cargo, s.Amount, s.FromBuildingId, s.ToBuildingId, s.From, s.To, s.StartTick, s.DurationTicks));
        }

        _serviceWalkers.Clear();
        foreach (var s in snapshot.ServiceWalkers)
        {
            _serviceWalkers.Add(new SimServiceWalker(s.Id, s.ServiceKind, s.FromBuildingId, s.TargetBuildingId, s.From, s.To, s.StartTick, s.DurationTicks));
        }
    }
}
