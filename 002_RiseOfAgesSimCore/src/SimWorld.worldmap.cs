namespace RiseOfAges.SimCore;

/// <summary>
/// The world beyond the city: nodes, world routes and points of interest, hero missions into the
/// world, troop expeditions and aid missions. Nodes, routes, POIs and missions have no live
/// classes, so they are kept as immutable records and replaced when they change.
/// </summary>
public sealed partial class SimWorld
{
    private readonly List<SimWorldNodeSnapshot> _worldNodes = new List<SimWorldNodeSnapshot>();
    private readonly List<SimWorldRouteSnapshot> _worldRoutes = new List<SimWorldRouteSnapshot>();
    private readonly List<SimWorldPoiSnapshot> _worldPois = new List<SimWorldPoiSnapshot>();
    private readonly List<SimWorldHeroMissionSnapshot> _worldHeroMissions = new List<SimWorldHeroMissionSnapshot>();
    private readonly List<SimExpedition> _expeditions = new List<SimExpedition>();
    private readonly List<SimAidMission> _aidMissions = new List<SimAidMission>();
    private bool _worldMapActive;
    private int _nextWorldMissionId = 1;
    private int _nextExpeditionId = 1;
    private int _nextAidMissionId = 1;

    public IReadOnlyList<SimExpedition> Expeditions => _expeditions;

    public SimWorldMapReadModel WorldMap
    {
        get
        {
            // PENDING(issue 11)
            return new SimWorldMapReadModel(null, null, null);
        }
    }

    public bool CanLaunchExpedition(string nationId, string unitId, int count, out string reason)
    {
        // PENDING(issue 11)
        reason = string.Empty;
        return false;
    }

    public bool CanAttackWorldNode(string nodeId, out string reason)
    {
        // PENDING(issue 11)
        reason = string.Empty;
        return false;
    }

    public int GetWorldNodePowerRating(string nodeId)
    {
        // PENDING(issue 11)
        return 0;
    }

    /// <summary>
    /// A hero is away from the first step of a mission until it is back home.
    /// </summary>
    public bool IsHeroAwayInWorld(int heroId)
    {
        for (var index = 0; index < _worldHeroMissions.Count; index++)
        {
            var mission = _worldHeroMissions[index];
            if (mission.HeroId == heroId && mission.Stage != WorldHeroMissionStage.Complete)
            {
                return true;
            }
        }

        return false;
    }

    private void TickWorldMap()
    {
        // PENDING(issue 11)
    }

    private bool ApplyLaunchExpedition(SimCommand command)
    {
        // PENDING(issue 11)
        return false;
    }

    private bool ApplyBuildWorldRoute(SimCommand command)
    {
        // PENDING(issue 11)
        return false;
    }

    private bool ApplySetWorldDiplomacy(SimCommand command)
    {
        // PENDING(issue 11)
        return false;
    }

    private bool ApplySendHeroToWorld(SimCommand command)
    {
        // PENDING(issue 11)
        return false;
    }

    private bool ApplyRecallHeroFromWorld(SimCommand command)
    {
        // PENDING(issue 11)
        return false;
    }

    private bool ApplySendAidTroops(SimCommand command)
    {
        // PENDING(issue 11)
        return false;
    }

    private SimExpeditionSnapshot[] CaptureExpeditionSnapshots()
    {
        var snapshots = new SimExpeditionSnapshot[_expeditions.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var e = _expeditions[index];
            snapshots[index] = new SimExpeditionSnapshot(e.Id, e.NationId, e.UnitId, e.Count, e.StartTick, e.ReturnTick, e.AllyCount, e.AllyNodeId);
        }

        return snapshots;
    }

    private SimAidMissionSnapshot[] CaptureAidMissionSnapshots()
    {
        var snapshots = new SimAidMissionSnapshot[_aidMissions.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var m = _aidMissions[index];
            snapshots[index] = new SimAidMissionSnapshot(
                m.Id, m.Kind, m.NodeId, m.UnitId, m.Count, m.Survivors, m.StartTick, m.ArrivalTick, m.ReturnTick, m.Stage, m.Success, m.RewardAmount);
        }

        return snapshots;
    }

    private void RestoreWorldMap(SimWorldSnapshot snapshot)
    {
        _worldMapActive = snapshot.WorldMapActive;
        _nextWorldMissionId = snapshot.NextWorldMissionId;
        _nextExpeditionId = snapshot.NextExpeditionId;
        _nextAidMissionId = snapshot.NextAidMissionId;
        _worldNodes.Clear();
        _worldNodes.AddRange(snapshot.WorldNodes);
        _worldRoutes.Clear();
        _worldRoutes.AddRange(snapshot.WorldRoutes);
        _worldPois.Clear();
        _worldPois.AddRange(snapshot.WorldPois);
        _worldHeroMissions.Clear();
        _worldHeroMissions.AddRange(snapshot.WorldHeroMissions);
        _expeditions.Clear();
        foreach (var e in snapshot.Expeditions)
        {
            _expeditions.Add(new SimExpedition(e.Id, e.NationId, e.UnitId, e.Count, e.StartTick, e.ReturnTick, e.AllyCount, e.AllyNodeId));
        }

        _aidMissions.Clear();
        foreach (var m in snapshot.AidMissions)
        {
            _aidMissions.Add(new SimAidMission(
                m.Id, m.Kind, m.NodeId, m.UnitId, m.Count, m.Survivors, m.StartTick, m.ArrivalTick, m.ReturnTick, m.Stage, m.Success, m.RewardAmount));
        }
    }
}
