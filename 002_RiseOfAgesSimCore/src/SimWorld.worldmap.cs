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

    private const string CityNodeId = "city";
    /// <summary>
    /// A world route takes this many ticks per tile of map distance at the pace of a speed-5 unit;
    /// faster units cover it sooner, and an unbuilt or ruined route costs half as long again.
    /// </summary>
    private const int WorldRouteTicksPerTile = 8;
    private const int WorldBaselineUnitSpeed = 5;
    /// <summary>
    /// A hero travels light, twice as fast as a marching troop.
    /// </summary>
    private const int HeroWorldTicksPerTile = 4;
    private const int HeroWorldExploreTicks = 2 * TicksPerMinute;
    private const int HeroWorldCoinsPerDifficulty = 5;
    private const int HeroWorldExperiencePerDifficulty = 10;
    /// <summary>
    /// A built route loses one point of health (plus one per party on it) every ten minutes, so
    /// busy roads need repair sooner.
    /// </summary>
    private const int WorldRouteWearMinutes = 10;
    /// <summary>
    /// A node's standing army grows by its era for every twenty points of development.
    /// </summary>
    private const int WorldNodeDevelopmentPerStrength = 20;
    private const int TradeNationStartRelation = 30;
    private const int RouteFriendshipRelationCap = 60;
    private const int ImproveRelationStep = 20;
    private const int ImproveRelationGiftPerEra = 10;
    private const int AllianceMinRelation = 50;
    /// <summary>
    /// The client names the first allied node at this relation as the joint-attack helper, with
    /// Strength / 8 troops and never fewer than two.
    /// </summary>
    private const int JointAttackMinRelation = 65;
    private const int AllyDefenceMinRelation = 40;
    /// <summary>
    /// Scouts see a raid this far ahead; friendly neighbours set out then, wait in the city and go
    /// home after the raid, or when it has not come within the same span.
    /// </summary>
    private const int AllyDefenceWarningTicks = 20 * TicksPerMinute;
    /// <summary>
    /// Player aid stands at the neighbour this long before the raiders it came for strike.
    /// </summary>
    private const int AidStationTicks = 2 * TicksPerMinute;
    private const int MatchmakingMinPercent = 50;
    private const int MatchmakingMaxPercent = 180;

    /// <summary>
    /// The neighbours beyond the trade nations: the potters an expedition aims at, and the crown
    /// and the marsh of the vassalage wars. Strength here is the standing army at the start.
    /// </summary>
    private static readonly SimWorldNodeSnapshot[] WorldNodeTable =
    {
        new SimWorldNodeSnapshot("potter_guilds", "Гончарные гильдии", new Int2(38, 24), 2, 6, 0, WorldRelationStatus.Neutral, ResourceId.Pottery, ResourceId.Clay, 0),
        new SimWorldNodeSnapshot("salt_marsh", "Солёные топи", new Int2(40, -30), 2, 4, 10, WorldRelationStatus.Neutral, ResourceId.Salt, ResourceId.Tools, 0),
        new SimWorldNodeSnapshot("iron_crown", "Железная корона", new Int2(58, -4), 3, 12, -20, WorldRelationStatus.Neutral, ResourceId.Iron, ResourceId.Bread, 0),
    };

    /// <summary>
    /// One site of each kind the map panel knows; difficulty 0 is a peaceful visit.
    /// </summary>
    private static readonly SimWorldPoiSnapshot[] WorldPoiTable =
    {
        new SimWorldPoiSnapshot("poi_bandit_pass", "Разбойничий перевал", WorldPoiKind.BanditCamp, new Int2(18, 24), 3, ResourceId.Wood, 12, "lucky_charm", false, false),
        new SimWorldPoiSnapshot("poi_old_ruins", "Старые руины", WorldPoiKind.Ruins, new Int2(-24, 22), 2, ResourceId.Stone, 10, string.Empty, false, false),
        new SimWorldPoiSnapshot("poi_river_town", "Речной посёлок", WorldPoiKind.NeutralTown, new Int2(-20, -26), 0, ResourceId.Berries, 14, string.Empty, false, false),
    };

    public IReadOnlyList<SimExpedition> Expeditions => _expeditions;

    /// <summary>
    /// Alliance members are shown as allied nodes from their last sync; they are not stored here,
    /// as the alliance keeps their figures.
    /// </summary>
    public SimWorldMapReadModel WorldMap
    {
        get
        {
            var nodes = new List<SimWorldNodeReadModel>(_worldNodes.Count + _allianceMembers.Count);
            for (var index = 0; index < _worldNodes.Count; index++)
            {
                nodes.Add(CreateWorldNodeReadModel(_worldNodes[index]));
            }

            for (var index = 0; index < _allianceMembers.Count; index++)
            {
                if (FindWorldNodeIndex(_allianceMembers[index].NodeId) < 0)
                {
                    nodes.Add(CreateWorldNodeReadModel(CreateAllianceMemberNode(_allianceMembers[index])));
                }
            }

            var routes = new SimWorldRouteReadModel[_worldRoutes.Count];
            for (var index = 0; index < routes.Length; index++)
            {
                var r = _worldRoutes[index];
                routes[index] = new SimWorldRouteReadModel(r.Id, r.FromNodeId, r.ToNodeId, r.DistanceTicks, r.Built, r.Health, r.Traffic);
            }

            var pois = new SimWorldPoiReadModel[_worldPois.Count];
            for (var index = 0; index < pois.Length; index++)
            {
                var p = _worldPois[index];
                pois[index] = new SimWorldPoiReadModel(p.Id, p.DisplayName, p.Kind, p.Difficulty, p.RewardResource, p.RewardAmount, p.RewardItemId, p.Cleared);
            }

            return new SimWorldMapReadModel(nodes.ToArray(), routes, pois, _worldHeroMissions.ToArray());
        }
    }

    public bool CanLaunchExpedition(string nationId, string unitId, int count, out string reason)
    {
        reason = GetExpeditionFailure(nationId, unitId, count);
        return reason.Length == 0;
    }

    /// <summary>
    /// Matchmaking by power rating: the target must stand within 50-180% of the city's rating, the
    /// house rule of the alliance wars, and the refusal names that corridor. Allies are never
    /// targets.
    /// </summary>
    public bool CanAttackWorldNode(string nodeId, out string reason)
    {
        if (!TryFindWorldNode(nodeId, out var node))
        {
            reason = $"Неизвестная цель: {nodeId}.";
            return false;
        }

        if (node.Status == WorldRelationStatus.Allied)
        {
            reason = $"{node.DisplayName}: союзник, атаковать нельзя.";
            return false;
        }

        var player = SocialPrestige.PlayerPowerRating;
        var target = GetWorldNodePowerRating(node.Id);
        var minimum = Math.Max(1, checked(player * MatchmakingMinPercent) / 100);
        var maximum = Math.Max(minimum, checked(player * MatchmakingMaxPercent) / 100);
        if (target < minimum || target > maximum)
        {
            reason = $"Матчмейкинг: цель «{node.DisplayName}» слишком {(target > maximum ? "сильна" : "слаба")} (рейтинг {target}); "
                + $"допустимый коридор {minimum}–{maximum} ({MatchmakingMinPercent}–{MatchmakingMaxPercent}% от рейтинга города {player}).";
            return false;
        }

        reason = string.Empty;
        return true;
    }

    /// <summary>
    /// Counted like the city's own army: each soldier weighs its attack, defense and health; an
    /// alliance member brings the rating its server last reported.
    /// </summary>
    public int GetWorldNodePowerRating(string nodeId)
    {
        var index = FindWorldNodeIndex(nodeId);
        if (index >= 0)
        {
            var node = _worldNodes[index];
            return checked(node.Strength * GetWorldUnitPower(GetWorldNodeUnit(node.EraIndex)));
        }

        var member = FindAllianceMember(nodeId);
        return member == null ? 0 : member.PowerRating;
    }

    /// <summary>
    /// A hero is away from the first step of a mission until it is back home; a recalled hero
    /// until it reaches home.
    /// </summary>
    public bool IsHeroAwayInWorld(int heroId)
    {
        for (var index = 0; index < _worldHeroMissions.Count; index++)
        {
            var mission = _worldHeroMissions[index];
            if (mission.HeroId == heroId && mission.Stage != WorldHeroMissionStage.Complete
                && (mission.Stage != WorldHeroMissionStage.Recalled || Tick < mission.ReturnTick))
            {
                return true;
            }
        }

        return false;
    }

    private void TickWorldMap()
    {
        EnsureWorldMap();
        if (Tick % TicksPerMinute == 0)
        {
            TickWorldNodesMinute();
        }

        TickExpeditions();
        TickHeroWorldMissions();
        TickAidMissions();
    }

    /// <summary>
    /// The map is laid out on the first tick or command that needs it: the trade nations at the
    /// artery slots the client draws, then the world's own nodes and sites, one route from the
    /// city to each node.
    /// </summary>
    private void EnsureWorldMap()
    {
        if (_worldMapActive)
        {
            return;
        }

        _worldMapActive = true;
        for (var index = 0; index < _tradeNations.Count; index++)
        {
            var nation = _tradeNations[index];
            if (_balance.TryGetTradeNation(nation.NationId, out var definition))
            {
                var position = new Int2(24 + (14 * (index / 3)), 17 - (17 * (index % 3)));
                _worldNodes.Add(new SimWorldNodeSnapshot(
                    nation.NationId, definition.DisplayName, position, nation.EraIndex, GetWorldNodeBaseStrength(nation.NationId),
                    TradeNationStartRelation, WorldRelationStatus.Neutral, GetPrimaryTradeResource(definition.SurplusResources),
                    GetPrimaryTradeResource(definition.DemandResources), nation.Development.FloorToInt()));
            }
        }

        _worldNodes.AddRange(WorldNodeTable);
        _worldPois.AddRange(WorldPoiTable);
        for (var index = 0; index < _worldNodes.Count; index++)
        {
            var node = _worldNodes[index];
            _worldRoutes.Add(new SimWorldRouteSnapshot(index + 1, CityNodeId, node.Id, GetWorldRouteDistanceTicks(node.Position), false, 0, 0));
        }
    }

    /// <summary>
    /// Once a minute: nodes develop and rebuild their army by one soldier towards what their
    /// development supports, relations drift with status and road, routes count their traffic and
    /// wear.
    /// </summary>
    private void TickWorldNodesMinute()
    {
        for (var index = 0; index < _worldNodes.Count; index++)
        {
            var node = _worldNodes[index];
            var nation = FindTradeNation(node.Id);
            var era = nation == null ? node.EraIndex : nation.EraIndex;
            var development = nation == null ? checked(node.Development + 1) : nation.Development.FloorToInt();
            var target = checked(GetWorldNodeBaseStrength(node.Id) + (development * era / WorldNodeDevelopmentPerStrength));
            var strength = node.Strength < target ? node.Strength + 1 : target;
            _worldNodes[index] = CopyWorldNode(node, era, strength, GetDriftedRelation(node), node.Status, development);
        }

        var wear = Tick / TicksPerMinute % WorldRouteWearMinutes == 0;
        for (var index = 0; index < _worldRoutes.Count; index++)
        {
            var route = _worldRoutes[index];
            var traffic = CountWorldRouteTraffic(route.ToNodeId);
            var health = route.Built && wear ? Math.Max(0, route.Health - 1 - traffic) : route.Health;
            _worldRoutes[index] = new SimWorldRouteSnapshot(route.Id, route.FromNodeId, route.ToNodeId, route.DistanceTicks, route.Built, health, traffic);
        }
    }

    private int GetDriftedRelation(SimWorldNodeSnapshot node)
    {
        switch (node.Status)
        {
            case WorldRelationStatus.Allied:
                return Math.Min(100, node.Relation + 1);
            case WorldRelationStatus.War:
                return Math.Max(-100, node.Relation - 1);
            case WorldRelationStatus.Embargo:
                return node.Relation > -50 ? node.Relation - 1 : node.Relation;
            default:
                return IsWorldRoutePaved(node.Id) && node.Relation < RouteFriendshipRelationCap ? node.Relation + 1 : node.Relation;
        }
    }

    private int CountWorldRouteTraffic(string nodeId)
    {
        var traffic = 0;
        for (var index = 0; index < _tradeCaravans.Count; index++)
        {
            traffic += string.Equals(_tradeCaravans[index].NationId, nodeId, StringComparison.Ordinal) ? 1 : 0;
        }

        for (var index = 0; index < _expeditions.Count; index++)
        {
            traffic += string.Equals(_expeditions[index].NationId, nodeId, StringComparison.Ordinal) ? 1 : 0;
        }

        for (var index = 0; index < _aidMissions.Count; index++)
        {
            var mission = _aidMissions[index];
            traffic += mission.Stage != SimAidMissionStage.Complete && string.Equals(mission.NodeId, nodeId, StringComparison.Ordinal) ? 1 : 0;
        }

        return traffic;
    }

    /// <summary>
    /// Troops march out and meet the node's army half-way through the trip, then the survivors
    /// come home at ReturnTick; the expedition carries its survivors from the battle on.
    /// </summary>
    private void TickExpeditions()
    {
        for (var index = 0; index < _expeditions.Count; index++)
        {
            var expedition = _expeditions[index];
            if (Tick == expedition.StartTick + ((expedition.ReturnTick - expedition.StartTick) / 2))
            {
                expedition = ResolveExpeditionBattle(expedition);
                _expeditions[index] = expedition;
            }

            if (Tick >= expedition.ReturnTick || expedition.Count + expedition.AllyCount == 0)
            {
                AddGarrisonUnits(expedition.UnitId, expedition.Count);
                _expeditions.RemoveAt(index);
                index--;
            }
        }
    }

    /// <summary>
    /// The attack is an act of war: the node turns hostile whatever the outcome. A won battle
    /// pays the worth of the fallen defenders, some of the node's export and prestige.
    /// </summary>
    private SimExpedition ResolveExpeditionBattle(SimExpedition expedition)
    {
        var units = _balance.BattleUnits;
        var unitIndex = units.IndexOf(expedition.UnitId);
        if (unitIndex < 0 || !TryFindWorldNode(expedition.NationId, out var node))
        {
            return expedition;
        }

        var attackers = new List<BattleArmyStack> { new BattleArmyStack(expedition.UnitId, expedition.Count) };
        var allyUnitId = string.Empty;
        if (expedition.AllyCount > 0 && TryFindWorldNode(expedition.AllyNodeId, out var ally))
        {
            allyUnitId = GetWorldNodeUnit(ally.EraIndex).Id;
            attackers.Add(new BattleArmyStack(allyUnitId, expedition.AllyCount));
        }

        var allyStart = allyUnitId.Length > 0 ? expedition.AllyCount : 0;
        var defender = GetWorldNodeUnit(node.EraIndex);
        var result = BattleResolver.Resolve(units, attackers.ToArray(), new[] { new BattleArmyStack(defender.Id, node.Strength) }, _prng.NextUInt64());
        var remaining = result.AttackerRemaining[unitIndex];
        var survivors = remaining;
        var allySurvivors = 0;
        if (allyStart > 0 && string.Equals(allyUnitId, expedition.UnitId, StringComparison.Ordinal))
        {
            survivors = checked(remaining * expedition.Count) / (expedition.Count + allyStart);
            allySurvivors = remaining - survivors;
        }
        else if (allyStart > 0)
        {
            allySurvivors = result.AttackerRemaining[units.IndexOf(allyUnitId)];
        }

        var defenderLosses = node.Strength - result.DefenderRemaining[units.IndexOf(defender.Id)];
        var lootCoins = Fix.Zero;
        var lootGoods = 0;
        if (result.Winner == BattleWinner.Attacker)
        {
            lootCoins = defender.Cost * Fix.FromInt(defenderLosses);
            AddCoins(lootCoins);
            lootGoods = AddStoredGoods(node.PrimaryExport, checked(2 * defenderLosses));
            _prestigeRating = checked(_prestigeRating + defenderLosses + node.EraIndex);
        }

        var nodeIndex = FindWorldNodeIndex(node.Id);
        if (nodeIndex >= 0)
        {
            _worldNodes[nodeIndex] = CopyWorldNode(node, node.EraIndex, node.Strength - defenderLosses, Math.Max(-100, node.Relation - 30), WorldRelationStatus.War, node.Development);
        }

        var attackerStart = checked(expedition.Count + allyStart);
        AddBattleEvent(
            SimBattleEventKind.Expedition, node.Id, result.Winner, result.Hash, attackerStart, node.Strength, attackerStart - survivors - allySurvivors,
            defenderLosses, checked((int)lootCoins.Raw), lootGoods, 0, 0, 0, allyUnitId, allyStart, false, 0, result.Stages);
        return new SimExpedition(
            expedition.Id, expedition.NationId, expedition.UnitId, survivors, expedition.StartTick, expedition.ReturnTick, allySurvivors,
            allySurvivors > 0 ? expedition.AllyNodeId : string.Empty);
    }

    private string GetExpeditionFailure(string nodeId, string unitId, int count)
    {
        if (count <= 0)
        {
            return "В поход нужен хотя бы один боец.";
        }

        if (!_balance.BattleUnits.TryGet(unitId, out var unit))
        {
            return $"Юнит {unitId} недоступен в этой эпохе.";
        }

        var available = GetGarrisonCount(unitId);
        if (available < count)
        {
            return $"В гарнизоне {available} из {count} юнитов типа {unitId}.";
        }

        if (!IsTradeArteryConnected())
        {
            return "Походы идут по тракту: сначала подключи город к тракту.";
        }

        if (!CanAttackWorldNode(nodeId, out var reason))
        {
            return reason;
        }

        var supplies = GetExpeditionSupplies(unit, count);
        return TreasuryCoins < supplies ? $"Нужно {supplies.FloorToInt()} монет на припасы похода." : string.Empty;
    }

    /// <summary>
    /// Provisions for the march cost half of the troops' training price.
    /// </summary>
    private static Fix GetExpeditionSupplies(BattleUnitDefinition unit, int count) => unit.Cost * Fix.FromInt(count) / Fix.FromInt(2);

    private bool ApplyLaunchExpedition(SimCommand command)
    {
        EnsureWorldMap();
        if (GetExpeditionFailure(command.NationId, command.UnitId, command.Count).Length != 0
            || !TryFindWorldNode(command.NationId, out var node)
            || !_balance.BattleUnits.TryGet(command.UnitId, out var unit)
            || !TryRemoveGarrisonUnits(command.UnitId, command.Count)
            || !TrySpendCoins(GetExpeditionSupplies(unit, command.Count)))
        {
            return false;
        }

        var allyCount = 0;
        var allyNodeId = string.Empty;
        if (TryFindJointAttackAlly(node.Id, out var ally))
        {
            allyNodeId = ally.Id;
            allyCount = Math.Max(2, ally.Strength / 8);
        }

        var travel = GetWorldTravelTicks(node, unit);
        _expeditions.Add(new SimExpedition(_nextExpeditionId, node.Id, unit.Id, command.Count, Tick, checked(Tick + (2 * travel)), allyCount, allyNodeId));
        _nextExpeditionId++;
        return true;
    }

    /// <summary>
    /// A new route is paid for its full length in wood and stone at their base prices; a repair
    /// pays only for the health it restores. Nobody builds a road into a country at war.
    /// </summary>
    private bool ApplyBuildWorldRoute(SimCommand command)
    {
        EnsureWorldMap();
        var index = FindWorldRouteIndex(command.NationId);
        var nodeIndex = FindWorldNodeIndex(command.NationId);
        if (index < 0 || nodeIndex < 0 || _worldNodes[nodeIndex].Status == WorldRelationStatus.War)
        {
            return false;
        }

        var route = _worldRoutes[index];
        var missing = route.Built ? 100 - route.Health : 100;
        var fullCost = (_balance.GetBasePrice(ResourceId.Wood) + _balance.GetBasePrice(ResourceId.Stone)) * Fix.FromInt(route.DistanceTicks / WorldRouteTicksPerTile);
        if (missing <= 0 || !TrySpendCoins(fullCost * Fix.FromInt(missing) / Fix.FromInt(100)))
        {
            return false;
        }

        _worldRoutes[index] = new SimWorldRouteSnapshot(route.Id, route.FromNodeId, route.ToNodeId, route.DistanceTicks, true, 100, route.Traffic);
        return true;
    }

    /// <summary>
    /// Improving relations is a gift of the goods the node wants; an alliance needs good relations
    /// first; embargo and war sour them; peace ends either. Alliance members are the alliance's.
    /// </summary>
    private bool ApplySetWorldDiplomacy(SimCommand command)
    {
        EnsureWorldMap();
        var index = FindWorldNodeIndex(command.NationId);
        if (index < 0)
        {
            return false;
        }

        var node = _worldNodes[index];
        var relation = node.Relation;
        var status = node.Status;
        switch ((WorldDiplomacyAction)command.Count)
        {
            case WorldDiplomacyAction.ImproveRelations:
                var gift = _balance.GetBasePrice(node.PrimaryImport) * Fix.FromInt(checked(ImproveRelationGiftPerEra * node.EraIndex));
                if (status == WorldRelationStatus.War || relation >= 100 || !TrySpendCoins(gift))
                {
                    return false;
                }

                relation = Math.Min(100, relation + ImproveRelationStep);
                break;
            case WorldDiplomacyAction.FormAlliance:
                if (status != WorldRelationStatus.Neutral || relation < AllianceMinRelation)
                {
                    return false;
                }

                status = WorldRelationStatus.Allied;
                break;
            case WorldDiplomacyAction.Embargo:
                if (status == WorldRelationStatus.Embargo || status == WorldRelationStatus.War)
                {
                    return false;
                }

                status = WorldRelationStatus.Embargo;
                relation = Math.Max(-100, relation - 15);
                break;
            case WorldDiplomacyAction.DeclareWar:
                if (status == WorldRelationStatus.War)
                {
                    return false;
                }

                status = WorldRelationStatus.War;
                relation = Math.Max(-100, relation - 40);
                break;
            case WorldDiplomacyAction.MakePeace:
                if (status != WorldRelationStatus.War && status != WorldRelationStatus.Embargo)
                {
                    return false;
                }

                status = WorldRelationStatus.Neutral;
                break;
            default:
                return false;
        }

        _worldNodes[index] = CopyWorldNode(node, node.EraIndex, node.Strength, relation, status, node.Development);
        return true;
    }

    /// <summary>
    /// The hero walks to the target on the map, explores it, and walks home; an uncleared site or a
    /// node not at war are the only targets, and a hero in someone's hands stays.
    /// </summary>
    private bool ApplySendHeroToWorld(SimCommand command)
    {
        EnsureWorldMap();
        var hero = FindHero(command.BuildingId);
        if (!_heroRpgActive || hero == null || hero.IsRecovering(Tick) || IsHeroAwayInWorld(hero.Id)
            || (_possession.IsActive && _possession.BodyKind == PossessionBodyKind.Hero && _possession.BodyId == hero.Id))
        {
            return false;
        }

        var poiIndex = FindWorldPoiIndex(command.NationId);
        Int2 target;
        if (poiIndex >= 0 && !_worldPois[poiIndex].Cleared)
        {
            target = _worldPois[poiIndex].Position;
        }
        else if (poiIndex < 0 && TryFindWorldNode(command.NationId, out var node) && node.Status != WorldRelationStatus.War)
        {
            target = node.Position;
        }
        else
        {
            return false;
        }

        var travel = GetHeroWorldTravelTicks(hero.Position, target);
        hero.MoveTo(target, Tick, travel);
        _worldHeroMissions.Add(new SimWorldHeroMissionSnapshot(
            _nextWorldMissionId, hero.Id, command.NationId, poiIndex >= 0, Tick, checked(Tick + travel), checked(Tick + (2 * travel) + HeroWorldExploreTicks),
            WorldHeroMissionStage.TravelingOut, false, 0, default, 0, string.Empty, 0));
        _nextWorldMissionId++;
        return true;
    }

    /// <summary>
    /// A recalled hero turns back at once and takes as long home as it has walked out; a hero
    /// already returning cannot be recalled.
    /// </summary>
    private bool ApplyRecallHeroFromWorld(SimCommand command)
    {
        for (var index = 0; index < _worldHeroMissions.Count; index++)
        {
            var mission = _worldHeroMissions[index];
            if (mission.HeroId != command.BuildingId
                || (mission.Stage != WorldHeroMissionStage.TravelingOut && mission.Stage != WorldHeroMissionStage.Exploring))
            {
                continue;
            }

            var back = Math.Max(1, Math.Min(Tick, mission.ArrivalTick) - mission.StartTick);
            var hero = FindHero(mission.HeroId);
            hero?.MoveTo(GetHeroHome(hero), Tick, back);
            _worldHeroMissions[index] = CopyHeroMission(mission, WorldHeroMissionStage.Recalled, checked(Tick + back), false, 0, mission.RewardResource, 0, string.Empty, 0);
            return true;
        }

        return false;
    }

    private void TickHeroWorldMissions()
    {
        for (var index = 0; index < _worldHeroMissions.Count; index++)
        {
            var mission = _worldHeroMissions[index];
            if (mission.Stage == WorldHeroMissionStage.TravelingOut && Tick >= mission.ArrivalTick)
            {
                var poiIndex = FindWorldPoiIndex(mission.TargetId);
                if (mission.TargetIsPoi && poiIndex >= 0)
                {
                    _worldPois[poiIndex] = CopyWorldPoi(_worldPois[poiIndex], _worldPois[poiIndex].Cleared);
                }

                mission = CopyHeroMission(mission, WorldHeroMissionStage.Exploring, mission.ReturnTick, false, 0, mission.RewardResource, 0, string.Empty, 0);
            }

            if (mission.Stage == WorldHeroMissionStage.Exploring && Tick >= mission.ArrivalTick + HeroWorldExploreTicks)
            {
                mission = ResolveHeroWorldMission(mission);
            }
            else if (mission.Stage == WorldHeroMissionStage.Returning && Tick >= mission.ReturnTick)
            {
                CompleteHeroWorldMission(mission);
                mission = CopyHeroMission(
                    mission, WorldHeroMissionStage.Complete, mission.ReturnTick, mission.Success, mission.LootCoins, mission.RewardResource,
                    mission.RewardAmount, mission.RewardItemId, mission.Experience);
            }

            _worldHeroMissions[index] = mission;
        }
    }

    /// <summary>
    /// A site is fought for (a peaceful settlement only visited) and pays its reward once cleared;
    /// a node the hero visits warms to the city and sends gifts of its export home with it. The
    /// reward is carried home and paid on arrival.
    /// </summary>
    private SimWorldHeroMissionSnapshot ResolveHeroWorldMission(SimWorldHeroMissionSnapshot mission)
    {
        var hero = FindHero(mission.HeroId);
        var poiIndex = mission.TargetIsPoi ? FindWorldPoiIndex(mission.TargetId) : -1;
        var nodeIndex = mission.TargetIsPoi ? -1 : FindWorldNodeIndex(mission.TargetId);
        TryFindWorldNode(mission.TargetId, out var node);
        if (hero == null || (poiIndex < 0 && node == null))
        {
            return CopyHeroMission(mission, WorldHeroMissionStage.Returning, Tick, false, 0, mission.RewardResource, 0, string.Empty, 0);
        }

        var position = poiIndex >= 0 ? _worldPois[poiIndex].Position : node!.Position;
        var home = GetHeroHome(hero);
        var back = GetHeroWorldTravelTicks(position, home);
        hero.MoveTo(home, Tick, back);
        if (poiIndex < 0)
        {
            var welcome = node!.Status != WorldRelationStatus.War;
            if (welcome && nodeIndex >= 0)
            {
                _worldNodes[nodeIndex] = CopyWorldNode(node, node.EraIndex, node.Strength, Math.Min(100, node.Relation + 10), node.Status, node.Development);
            }

            return CopyHeroMission(
                mission, WorldHeroMissionStage.Returning, checked(Tick + back), welcome, 0, node.PrimaryExport, welcome ? checked(2 * node.EraIndex) : 0,
                string.Empty, welcome ? checked(node.EraIndex * HeroWorldExperiencePerDifficulty) : 0);
        }

        var poi = _worldPois[poiIndex];
        var difficulty = Math.Max(1, poi.Difficulty);
        var coins = poi.Difficulty * HeroWorldCoinsPerDifficulty;
        var won = !poi.Cleared && (poi.Difficulty <= 0 || FightWorldPoi(hero, poi, coins));
        if (won)
        {
            _worldPois[poiIndex] = CopyWorldPoi(poi, true);
        }

        var experience = won ? difficulty * HeroWorldExperiencePerDifficulty : difficulty * HeroWorldExperiencePerDifficulty / 3;
        return won
            ? CopyHeroMission(mission, WorldHeroMissionStage.Returning, checked(Tick + back), true, coins, poi.RewardResource, poi.RewardAmount, poi.RewardItemId, experience)
            : CopyHeroMission(mission, WorldHeroMissionStage.Returning, checked(Tick + back), false, 0, poi.RewardResource, 0, string.Empty, experience);
    }

    /// <summary>
    /// The hero storms the site: one unit per point of its effective health, against one guard
    /// more than the difficulty, each guard growing with the difficulty.
    /// </summary>
    private bool FightWorldPoi(SimHero hero, SimWorldPoiSnapshot poi, int coins)
    {
        var difficulty = poi.Difficulty;
        var catalog = new BattleUnitCatalog(new[]
        {
            new BattleUnitDefinition("hero", GetHeroEffectiveAttack(hero.Id), GetHeroEffectiveDefense(hero.Id), 1, WorldBaselineUnitSpeed + (hero.Level / 2), Fix.Zero),
            new BattleUnitDefinition("poi_guard", 2 + difficulty, 1 + (difficulty / 2), 4 + (2 * difficulty), 4, Fix.Zero),
        });
        var vigor = GetHeroEffectiveHealth(hero.Id);
        var guards = 1 + difficulty;
        var result = BattleResolver.Resolve(catalog, new[] { new BattleArmyStack("hero", vigor) }, new[] { new BattleArmyStack("poi_guard", guards) }, _prng.NextUInt64());
        var won = result.Winner == BattleWinner.Attacker;
        AddBattleEvent(
            SimBattleEventKind.HeroEncounter, poi.Id, result.Winner, result.Hash, vigor, guards, vigor - result.AttackerRemaining[0],
            guards - result.DefenderRemaining[1], won ? checked((int)Fix.FromInt(coins).Raw) : 0, won ? poi.RewardAmount : 0, 0, 0, 0, string.Empty, 0,
            true, won ? difficulty * HeroWorldExperiencePerDifficulty : difficulty * HeroWorldExperiencePerDifficulty / 3, result.Stages);
        return won;
    }

    /// <summary>
    /// Home again: the carried reward is paid; a hero beaten at a site rests a minute per point of
    /// its difficulty.
    /// </summary>
    private void CompleteHeroWorldMission(SimWorldHeroMissionSnapshot mission)
    {
        var hero = FindHero(mission.HeroId);
        if (mission.Success)
        {
            AddCoins(Fix.FromInt(mission.LootCoins));
            AddStoredGoods(mission.RewardResource, mission.RewardAmount);
            if (mission.RewardItemId.Length > 0 && _balance.TryGetHeroItem(mission.RewardItemId, out _))
            {
                _heroInventory.Add(mission.RewardItemId);
            }
        }

        if (hero == null)
        {
            return;
        }

        hero.AddExperience(mission.Experience);
        var poiIndex = mission.TargetIsPoi ? FindWorldPoiIndex(mission.TargetId) : -1;
        if (!mission.Success && poiIndex >= 0)
        {
            hero.RespawnAt(GetHeroHome(hero), checked(Tick + (_worldPois[poiIndex].Difficulty * TicksPerMinute)));
        }
    }

    /// <summary>
    /// Aid to a friendly neighbour: the squad leaves the garrison and eats bread (or its price from
    /// the treasury) every minute it is away. Alliance members and nodes at peace with relation at
    /// least zero can be helped; the social core opens this.
    /// </summary>
    private bool ApplySendAidTroops(SimCommand command)
    {
        EnsureWorldMap();
        if (!_socialCoreActive
            || !TryFindWorldNode(command.NationId, out var node)
            || node.Status == WorldRelationStatus.War
            || node.Status == WorldRelationStatus.Embargo
            || node.Relation < 0
            || !_balance.BattleUnits.TryGet(command.UnitId, out var unit)
            || !TryRemoveGarrisonUnits(command.UnitId, command.Count))
        {
            return false;
        }

        var travel = GetWorldTravelTicks(node, unit);
        _aidMissions.Add(new SimAidMission(
            _nextAidMissionId, SimAidMissionKind.PlayerDefendsNeighbor, node.Id, unit.Id, command.Count, command.Count, Tick, checked(Tick + travel),
            checked(Tick + (2 * travel) + AidStationTicks), SimAidMissionStage.TravelingOut, false, 0));
        _nextAidMissionId++;
        return true;
    }

    private void TickAidMissions()
    {
        var minute = Tick % TicksPerMinute == 0;
        for (var index = 0; index < _aidMissions.Count; index++)
        {
            var mission = _aidMissions[index];
            if (mission.Stage == SimAidMissionStage.Complete)
            {
                continue;
            }

            if (mission.Kind == SimAidMissionKind.AllyDefendsPlayer)
            {
                TickAllyDefenders(mission);
                continue;
            }

            if (minute)
            {
                PayAidProvisions(mission.Stage == SimAidMissionStage.Returning ? mission.Survivors : mission.Count);
            }

            if (mission.Stage == SimAidMissionStage.TravelingOut && Tick >= mission.ArrivalTick)
            {
                mission.MarkReady();
            }
            else if (mission.Stage == SimAidMissionStage.ReadyForBattle && Tick >= mission.ArrivalTick + AidStationTicks)
            {
                // An alliance member's own server fights there and reports the outcome.
                if (FindWorldNodeIndex(mission.NodeId) >= 0)
                {
                    ResolveNeighborDefence(mission);
                }
                else if (FindAllianceMember(mission.NodeId) == null)
                {
                    mission.BeginReturn(Tick, mission.ArrivalTick - mission.StartTick, mission.Count, false, 0);
                }
            }
            else if (mission.Stage == SimAidMissionStage.Returning && Tick >= mission.ReturnTick)
            {
                AddGarrisonUnits(mission.UnitId, mission.Survivors);
                mission.Complete();
            }
        }

        DispatchAllyDefenders();
    }

    private void PayAidProvisions(int troops)
    {
        if (troops > 0 && !TryTakeStoredGoods(ResourceId.Bread, troops))
        {
            AddCoins(-(_balance.GetBasePrice(ResourceId.Bread) * Fix.FromInt(troops)));
        }
    }

    /// <summary>
    /// The neighbour's raiders, one for every four of its soldiers and its era's unit, strike the
    /// squad. Holding them earns the soldiers' training worth, relation and prestige.
    /// </summary>
    private void ResolveNeighborDefence(SimAidMission mission)
    {
        var units = _balance.BattleUnits;
        var nodeIndex = FindWorldNodeIndex(mission.NodeId);
        var node = _worldNodes[nodeIndex];
        var travel = mission.ArrivalTick - mission.StartTick;
        if (!units.TryGet(mission.UnitId, out var unit))
        {
            mission.BeginReturn(Tick, travel, mission.Count, false, 0);
            return;
        }

        var raider = GetWorldNodeUnit(node.EraIndex);
        var raiders = 1 + (node.Strength / 4);
        var result = BattleResolver.Resolve(
            units, new[] { new BattleArmyStack(raider.Id, raiders) }, new[] { new BattleArmyStack(unit.Id, mission.Count) }, _prng.NextUInt64());
        var survivors = result.DefenderRemaining[units.IndexOf(unit.Id)];
        var success = result.Winner == BattleWinner.Defender;
        var reward = success ? unit.Cost * Fix.FromInt(mission.Count) : Fix.Zero;
        if (success)
        {
            AddCoins(reward);
            _prestigeRating = checked(_prestigeRating + (2 * mission.Count));
        }

        _worldNodes[nodeIndex] = CopyWorldNode(node, node.EraIndex, node.Strength, Math.Min(100, node.Relation + (success ? 10 : 3)), node.Status, node.Development);
        AddBattleEvent(
            SimBattleEventKind.Raid, node.Id, result.Winner, result.Hash, raiders, mission.Count, raiders - result.AttackerRemaining[units.IndexOf(raider.Id)],
            mission.Count - survivors, 0, 0, 0, 0, 0, unit.Id, mission.Count, false, 0, result.Stages);
        mission.BeginReturn(Tick, travel, survivors, success, reward.FloorToInt());
    }

    /// <summary>
    /// When a raid is in sight, the friendliest neighbour on a working route sends its soldiers
    /// (Strength / 8, at least two) to arrive before it.
    /// </summary>
    private void DispatchAllyDefenders()
    {
        var untilRaid = _nextRaidTick - Tick;
        if (!_socialCoreActive || _nextRaidTick == int.MaxValue || untilRaid <= 0 || untilRaid > AllyDefenceWarningTicks)
        {
            return;
        }

        var best = -1;
        for (var index = 0; index < _aidMissions.Count; index++)
        {
            if (_aidMissions[index].Kind == SimAidMissionKind.AllyDefendsPlayer && _aidMissions[index].Stage != SimAidMissionStage.Complete)
            {
                return;
            }
        }

        for (var index = 0; index < _worldNodes.Count; index++)
        {
            var node = _worldNodes[index];
            if ((node.Status == WorldRelationStatus.Neutral || node.Status == WorldRelationStatus.Allied)
                && node.Relation >= AllyDefenceMinRelation && IsWorldRoutePaved(node.Id) && (best < 0 || node.Relation > _worldNodes[best].Relation))
            {
                best = index;
            }
        }

        if (best < 0)
        {
            return;
        }

        var ally = _worldNodes[best];
        var unit = GetWorldNodeUnit(ally.EraIndex);
        var travel = GetWorldTravelTicks(ally, unit);
        var count = Math.Max(2, ally.Strength / 8);
        if (travel < untilRaid)
        {
            _aidMissions.Add(new SimAidMission(
                _nextAidMissionId, SimAidMissionKind.AllyDefendsPlayer, ally.Id, unit.Id, count, count, Tick, checked(Tick + travel),
                checked(_nextRaidTick + travel), SimAidMissionStage.TravelingOut, false, 0));
            _nextAidMissionId++;
        }
    }

    /// <summary>
    /// Allied defenders stand in the garrison, so the raid is fought with them; after it they take
    /// their share of the defenders' losses and go home.
    /// </summary>
    private void TickAllyDefenders(SimAidMission mission)
    {
        var travel = mission.ArrivalTick - mission.StartTick;
        if (mission.Stage == SimAidMissionStage.TravelingOut && Tick >= mission.ArrivalTick)
        {
            AddGarrisonUnits(mission.UnitId, mission.Count);
            mission.MarkReady();
        }
        else if (mission.Stage == SimAidMissionStage.ReadyForBattle
            && (_lastRaidTick > mission.ArrivalTick || Tick >= mission.ArrivalTick + AllyDefenceWarningTicks))
        {
            var fought = _lastRaidTick > mission.ArrivalTick;
            var start = checked(GarrisonTotal + _lastRaidDefenderLosses);
            var lost = fought && start > 0 ? (int)((((long)_lastRaidDefenderLosses * mission.Count) + start - 1) / start) : 0;
            var survivors = Math.Min(Math.Max(0, mission.Count - lost), GetGarrisonCount(mission.UnitId));
            TryRemoveGarrisonUnits(mission.UnitId, survivors);
            mission.BeginReturn(Tick, travel, survivors, fought && _lastRaidWinner == BattleWinner.Defender, 0);
        }
        else if (mission.Stage == SimAidMissionStage.Returning && Tick >= mission.ReturnTick)
        {
            mission.Complete();
        }
    }

    private bool TryFindJointAttackAlly(string targetId, out SimWorldNodeSnapshot ally)
    {
        for (var index = 0; index < _worldNodes.Count + _allianceMembers.Count; index++)
        {
            ally = index < _worldNodes.Count ? _worldNodes[index] : CreateAllianceMemberNode(_allianceMembers[index - _worldNodes.Count]);
            if (ally.Status == WorldRelationStatus.Allied && ally.Relation >= JointAttackMinRelation
                && !string.Equals(ally.Id, targetId, StringComparison.Ordinal) && !string.Equals(ally.Id, CityNodeId, StringComparison.Ordinal))
            {
                return true;
            }
        }

        ally = null!;
        return false;
    }

    private bool TryFindWorldNode(string nodeId, out SimWorldNodeSnapshot node)
    {
        var index = FindWorldNodeIndex(nodeId);
        var member = index < 0 ? FindAllianceMember(nodeId) : null;
        node = index >= 0 ? _worldNodes[index] : member != null ? CreateAllianceMemberNode(member) : null!;
        return node != null;
    }

    private int FindWorldNodeIndex(string nodeId)
    {
        for (var index = 0; index < _worldNodes.Count; index++)
        {
            if (string.Equals(_worldNodes[index].Id, nodeId, StringComparison.Ordinal))
            {
                return index;
            }
        }

        return -1;
    }

    private int FindWorldRouteIndex(string nodeId)
    {
        for (var index = 0; index < _worldRoutes.Count; index++)
        {
            if (string.Equals(_worldRoutes[index].ToNodeId, nodeId, StringComparison.Ordinal))
            {
                return index;
            }
        }

        return -1;
    }

    private int FindWorldPoiIndex(string poiId)
    {
        for (var index = 0; index < _worldPois.Count; index++)
        {
            if (string.Equals(_worldPois[index].Id, poiId, StringComparison.Ordinal))
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// A member's army is sized so that it rates as its server reported.
    /// </summary>
    private SimWorldNodeSnapshot CreateAllianceMemberNode(SimAllianceMemberState member)
    {
        var strength = member.PowerRating / GetWorldUnitPower(GetWorldNodeUnit(member.EraIndex));
        return new SimWorldNodeSnapshot(
            member.NodeId, member.DisplayName, member.Position, member.EraIndex, strength, member.Relation, WorldRelationStatus.Allied,
            member.PrimaryExport, member.PrimaryImport, 0);
    }

    /// <summary>
    /// Trading nations add the macro figures of their economy; other nodes have no market to show.
    /// </summary>
    private SimWorldNodeReadModel CreateWorldNodeReadModel(SimWorldNodeSnapshot node)
    {
        var nation = FindTradeNation(node.Id);
        return nation == null
            ? new SimWorldNodeReadModel(
                node.Id, node.DisplayName, node.Status, node.Relation, node.Strength, node.PrimaryExport, node.PrimaryImport, Fix.Zero, Fix.Zero, Fix.Zero,
                Fix.Zero, 0, Fix.Zero)
            : new SimWorldNodeReadModel(
                node.Id, node.DisplayName, node.Status, node.Relation, node.Strength, node.PrimaryExport, node.PrimaryImport, nation.PriceLevel,
                nation.ExchangeRate, nation.Treasury, nation.Reserves, nation.Get(node.PrimaryExport), nation.TradeBalance);
    }

    /// <summary>
    /// A trade nation's army starts from its era and reserves; the other nodes from the table.
    /// </summary>
    private int GetWorldNodeBaseStrength(string nodeId)
    {
        for (var index = 0; index < WorldNodeTable.Length; index++)
        {
            if (string.Equals(WorldNodeTable[index].Id, nodeId, StringComparison.Ordinal))
            {
                return WorldNodeTable[index].Strength;
            }
        }

        return _balance.TryGetTradeNation(nodeId, out var definition)
            ? 3 + (2 * definition.StartEra) + (definition.StartingReserves.FloorToInt() / 100)
            : 0;
    }

    /// <summary>
    /// A node fields the newest unit of its era, but never one the city's era does not know yet,
    /// so every battle stays within the current catalog.
    /// </summary>
    private BattleUnitDefinition GetWorldNodeUnit(int eraIndex)
    {
        var units = _balance.BattleUnits;
        var eraUnits = FindCatalogEra(Math.Max(1, Math.Min(eraIndex, CurrentEraIndex)))?.BattleUnits;
        var index = eraUnits == null ? -1 : units.IndexOf(eraUnits.GetAt(eraUnits.Count - 1).Id);
        return units.GetAt(index >= 0 ? index : units.Count - 1);
    }

    private static int GetWorldUnitPower(BattleUnitDefinition unit) => checked(unit.Attack + unit.Defense + unit.Health);

    private bool IsWorldRoutePaved(string nodeId)
    {
        var index = FindWorldRouteIndex(nodeId);
        return index >= 0 && _worldRoutes[index].Built && _worldRoutes[index].Health > 0;
    }

    private int GetWorldTravelTicks(SimWorldNodeSnapshot node, BattleUnitDefinition unit)
    {
        var index = FindWorldRouteIndex(node.Id);
        var distance = index >= 0 ? _worldRoutes[index].DistanceTicks : GetWorldRouteDistanceTicks(node.Position);
        var ticks = IsWorldRoutePaved(node.Id) ? distance : checked(distance * 3) / 2;
        return Math.Max(1, checked(ticks * WorldBaselineUnitSpeed) / unit.Speed);
    }

    private static int GetWorldRouteDistanceTicks(Int2 position) => checked(TileSteps(position, default) * WorldRouteTicksPerTile);

    private static int GetHeroWorldTravelTicks(Int2 from, Int2 to) => Math.Max(1, checked(TileSteps(from, to) * HeroWorldTicksPerTile));

    private static SimWorldNodeSnapshot CopyWorldNode(SimWorldNodeSnapshot node, int eraIndex, int strength, int relation, WorldRelationStatus status, int development) =>
        new SimWorldNodeSnapshot(
            node.Id, node.DisplayName, node.Position, eraIndex, Math.Max(0, strength), relation, status, node.PrimaryExport, node.PrimaryImport, development);

    private static SimWorldPoiSnapshot CopyWorldPoi(SimWorldPoiSnapshot poi, bool cleared) =>
        new SimWorldPoiSnapshot(poi.Id, poi.DisplayName, poi.Kind, poi.Position, poi.Difficulty, poi.RewardResource, poi.RewardAmount, poi.RewardItemId, true, cleared);

    private static SimWorldHeroMissionSnapshot CopyHeroMission(
        SimWorldHeroMissionSnapshot mission,
        WorldHeroMissionStage stage,
        int returnTick,
        bool success,
        int lootCoins,
        ResourceId rewardResource,
        int rewardAmount,
        string rewardItemId,
        int experience) =>
        new SimWorldHeroMissionSnapshot(
            mission.Id, mission.HeroId, mission.TargetId, mission.TargetIsPoi, mission.StartTick, mission.ArrivalTick, returnTick, stage, success,
            lootCoins, rewardResource, rewardAmount, rewardItemId, experience);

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
