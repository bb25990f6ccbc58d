using System;
using System.Collections.Generic;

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

    /// <summary>
    /// Arrivals land first so goods and visits of this tick count; then fire and sickness, the
    /// workers, the recipes and statuses, and last the new carriers and walkers, which leave from
    /// the stock the recipes have just settled.
    /// </summary>
    private void TickProduction()
    {
        CompleteLogisticsJobs();
        CompleteServiceWalkers();
        TickBuildingRisks();
        var workplaces = new List<SimBuilding>();
        var workers = AssignWorkers(workplaces);
        for (var index = 0; index < _buildings.Count; index++)
        {
            RunBuilding(_buildings[index], workers);
        }

        DispatchLogisticsJobs(workplaces, workers);
        DispatchServiceWalkers(workers);
    }

    /// <summary>
    /// A carrier whose target burned, fell or vanished on the way unloads at any store with room;
    /// what no store can hold is lost, as the carrier cannot keep it.
    /// </summary>
    private void CompleteLogisticsJobs()
    {
        for (var index = 0; index < _logisticsJobs.Count;)
        {
            var job = _logisticsJobs[index];
            if (Tick < checked(job.StartTick + job.DurationTicks))
            {
                index++;
                continue;
            }

            _logisticsJobs.RemoveAt(index);
            var target = FindByIdOrNull(job.ToBuildingId);
            var delivered = target != null && !target.IsBurning && !target.IsRuined ? AddToBuilding(target, job.Cargo, job.Amount) : 0;
            if (delivered < job.Amount)
            {
                AddStoredGoods(job.Cargo, job.Amount - delivered);
            }
        }
    }

    /// <summary>
    /// A walker's visit is what the home needs and the risk counters read; a healer also cures the
    /// sick who live in the building it reaches.
    /// </summary>
    private void CompleteServiceWalkers()
    {
        for (var index = 0; index < _serviceWalkers.Count;)
        {
            var walker = _serviceWalkers[index];
            if (Tick < checked(walker.StartTick + walker.DurationTicks))
            {
                index++;
                continue;
            }

            _serviceWalkers.RemoveAt(index);
            var target = FindByIdOrNull(walker.TargetBuildingId);
            if (target == null || target.IsRuined)
            {
                continue;
            }

            switch (walker.ServiceKind)
            {
                case SimServiceKind.Water:
                    target.MarkWaterVisit(Tick);
                    break;
                case SimServiceKind.Firewatch:
                    target.MarkFirewatchVisit(Tick);
                    break;
                default:
                    target.MarkHealerVisit(Tick);
                    HealResidents(target.Id);
                    break;
            }
        }
    }

    private void HealResidents(int buildingId)
    {
        for (var index = 0; index < _citizens.Count; index++)
        {
            if (_citizens[index].HomeBuildingId == buildingId && _citizens[index].IsSick)
            {
                _citizens[index].Heal();
            }
        }
    }

    /// <summary>
    /// A building inside a firewatch post's or healer's circle is covered, as the needs table
    /// checks those services by coverage. Outside it the counters run: at the fire limit the
    /// building burns and after its burning time it is a ruin; each time the sickness counter
    /// passes another whole limit one more occupant falls sick, so an unserved building keeps
    /// making people ill without sickening everyone at once. Only homes have limits (see
    /// AddBuilding); a limit of 0 means no risk. A counter runs only while the home's level needs
    /// that service (the needs table asks for firewatch and healer coverage from level 3), so a
    /// plain hut is not at risk before it grows into a house that needs them.
    /// </summary>
    private void TickBuildingRisks()
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (building.IsRuined)
            {
                continue;
            }

            if (building.IsBurning)
            {
                building.TickRisks(false, false);
                if (building.BurningTicks >= GetBurningDurationTicks(building))
                {
                    building.BecomeRuin();
                }

                continue;
            }

            var needs = _balance.GetHomeLevel(building.Level).Needs;
            building.TickRisks(
                !needs.FirewatchCoverage || IsServiceCovered(building, BuildingKind.FirewatchPost),
                !needs.HealerCoverage || IsServiceCovered(building, BuildingKind.HealerHut));
            if (building.FireRiskLimitTicks > 0 && building.FireRiskTicks >= building.FireRiskLimitTicks)
            {
                building.StartBurning();
            }
            else if (building.SicknessRiskLimitTicks > 0 && building.SicknessRiskTicks > 0 && building.SicknessRiskTicks % building.SicknessRiskLimitTicks == 0)
            {
                MakeOccupantSick(building.Id);
            }
        }
    }

    /// <summary>
    /// Homes burn as long as their level's table says; every other building, and a level without
    /// its own figure, burns for the era's duration.
    /// </summary>
    private int GetBurningDurationTicks(SimBuilding building)
    {
        var homeTicks = building.Kind == BuildingKind.Hut ? _balance.GetHomeLevel(building.Level).BurningDurationTicks : 0;
        return homeTicks > 0 ? homeTicks : _balance.BurningDurationTicks;
    }

    private bool IsServiceCovered(SimBuilding building, BuildingKind serviceKind)
    {
        var radius = _balance.GetServiceRadius(serviceKind);
        for (var index = 0; index < _buildings.Count; index++)
        {
            var service = _buildings[index];
            if (service.Kind == serviceKind && !service.IsBurning && !service.IsRuined && DistanceSquared(service.Position, building.Position) <= radius * radius)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The lowest-id healthy resident or worker falls ill; the sick keep their place but take no
    /// new job until a healer cures them.
    /// </summary>
    private void MakeOccupantSick(int buildingId)
    {
        for (var index = 0; index < _citizens.Count; index++)
        {
            var citizen = _citizens[index];
            if (citizen.IsSick || (citizen.HomeBuildingId != buildingId && citizen.WorkBuildingId != buildingId))
            {
                continue;
            }

            citizen.MakeSick();
            return;
        }
    }

    /// <summary>
    /// Fills the open workplaces in rank order (see CompareWorkplaces): first with free healthy
    /// working-age citizens in id order, then by taking workers from the lowest workplace that
    /// ranks strictly below. Workers of closed workplaces, children and elders, and any beyond a
    /// building's slots are released first. Returns the workers per building id.
    /// </summary>
    private int[] AssignWorkers(List<SimBuilding> workplaces)
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            if (IsOpenWorkplace(_buildings[index]))
            {
                workplaces.Add(_buildings[index]);
            }
        }

        workplaces.Sort(CompareWorkplaces);
        var rankById = new int[_nextBuildingId];
        Array.Fill(rankById, -1);
        for (var rank = 0; rank < workplaces.Count; rank++)
        {
            rankById[workplaces[rank].Id] = rank;
        }

        var counts = new int[workplaces.Count];
        for (var index = 0; index < _citizens.Count; index++)
        {
            var citizen = _citizens[index];
            if (citizen.WorkBuildingId == 0)
            {
                continue;
            }

            var rank = citizen.WorkBuildingId < rankById.Length ? rankById[citizen.WorkBuildingId] : -1;
            var cohort = citizen.GetCohort(_balance);
            if (rank < 0 || cohort != SimCitizenCohort.Worker || counts[rank] >= workplaces[rank].WorkerSlots)
            {
                AssignCitizenWork(citizen.Id, 0, cohort == SimCitizenCohort.Child ? "child" : cohort == SimCitizenCohort.Elder ? "retired" : "unemployed");
            }
            else
            {
                counts[rank]++;
            }
        }

        var nextFree = 0;
        for (var rank = 0; rank < workplaces.Count; rank++)
        {
            var workplace = workplaces[rank];
            while (counts[rank] < workplace.WorkerSlots)
            {
                var citizen = FindFreeWorker(ref nextFree) ?? TakeWorkerBelow(rank, workplaces, counts);
                if (citizen == null)
                {
                    break;
                }

                AssignCitizenWork(citizen.Id, workplace.Id, GetWorkplaceProfession(workplace.Kind));
                counts[rank]++;
            }
        }

        var workersById = new int[_nextBuildingId];
        for (var rank = 0; rank < workplaces.Count; rank++)
        {
            workersById[workplaces[rank].Id] = counts[rank];
        }

        return workersById;
    }

    /// <summary>
    /// Workers reach only a standing building on the road network; the town hall always counts as
    /// connected.
    /// </summary>
    private bool IsOpenWorkplace(SimBuilding building)
    {
        return building.WorkerSlots > 0 && !building.IsBurning && !building.IsRuined && IsBuildingRoadConnected(building);
    }

    /// <summary>
    /// The player's priority first (High, Normal, Low), then the balance's worker priority
    /// (lower numbers first, food before industry), then the older building.
    /// </summary>
    private int CompareWorkplaces(SimBuilding a, SimBuilding b)
    {
        var order = CompareWorkplaceRanks(a, b);
        return order != 0 ? order : a.Id.CompareTo(b.Id);
    }

    private int CompareWorkplaceRanks(SimBuilding a, SimBuilding b)
    {
        var order = ((int)b.Priority).CompareTo((int)a.Priority);
        return order != 0 ? order : _balance.GetWorkerPriority(a.Kind).CompareTo(_balance.GetWorkerPriority(b.Kind));
    }

    private SimCitizen? FindFreeWorker(ref int nextFree)
    {
        for (; nextFree < _citizens.Count; nextFree++)
        {
            var citizen = _citizens[nextFree];
            if (citizen.WorkBuildingId == 0 && !citizen.IsSick && citizen.GetCohort(_balance) == SimCitizenCohort.Worker)
            {
                nextFree++;
                return citizen;
            }
        }

        return null;
    }

    /// <summary>
    /// The newest worker of the lowest-ranked staffed workplace moves up; workplaces of the same
    /// rank keep their people, so a direct assignment between equals stays put, and a possessed
    /// citizen stays on the shift the player gave it.
    /// </summary>
    private SimCitizen? TakeWorkerBelow(int rank, List<SimBuilding> workplaces, int[] counts)
    {
        for (var lower = workplaces.Count - 1; lower > rank; lower--)
        {
            if (counts[lower] == 0 || CompareWorkplaceRanks(workplaces[lower], workplaces[rank]) <= 0)
            {
                continue;
            }

            for (var index = _citizens.Count - 1; index >= 0; index--)
            {
                if (_citizens[index].WorkBuildingId == workplaces[lower].Id && !IsPossessedCitizen(_citizens[index].Id))
                {
                    counts[lower]--;
                    return _citizens[index];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The profession names the client shows for each workplace; the wage comes from the balance
    /// by this name.
    /// </summary>
    private static string GetWorkplaceProfession(BuildingKind kind)
    {
        return kind switch
        {
            BuildingKind.TownHall => "clerk",
            BuildingKind.Storage => "carrier",
            BuildingKind.ForagerCamp => "gatherer",
            BuildingKind.Field or BuildingKind.FlaxField => "farmer",
            BuildingKind.Mill => "miller",
            BuildingKind.Bakery => "baker",
            BuildingKind.Market => "vendor",
            BuildingKind.Well => "water_carrier",
            BuildingKind.FirewatchPost => "watchman",
            BuildingKind.HealerHut => "healer",
            BuildingKind.Toolmaker => "toolmaker",
            BuildingKind.StonePit => "stonecutter",
            BuildingKind.Woodcutter => "woodcutter",
            BuildingKind.BronzeSmelter => "smelter",
            BuildingKind.CopperMine or BuildingKind.TinMine or BuildingKind.ClayPit or BuildingKind.IronMine or BuildingKind.CoalMine or BuildingKind.SiliconMine => "miner",
            BuildingKind.PotteryWorkshop => "potter",
            BuildingKind.SteelForge => "forger",
            BuildingKind.Weaver => "weaver",
            BuildingKind.Barracks => "trainer",
            BuildingKind.HeroBase => "quartermaster",
            BuildingKind.OilWell => "oil_worker",
            BuildingKind.Refinery => "refinery_worker",
            BuildingKind.PowerPlant or BuildingKind.ElectronicsFactory => "electrician",
            BuildingKind.ChipFab => "chip_tech",
            BuildingKind.DataCenter or BuildingKind.AiCore => "data_engineer",
            _ => "engineer"
        };
    }

    /// <summary>
    /// Sets the status the client marks and, on a cycle boundary, runs the recipes. The reasons
    /// come in the order a player fixes them: road, workers, inputs, room for output. Homes are
    /// left to the citizens' tick, which judges their road, water and needs.
    /// A cycle completes when the tick reaches a multiple of its length, the phase the read model
    /// shows; fewer workers than slots stretch the cycle in proportion.
    /// </summary>
    private void RunBuilding(SimBuilding building, int[] workersById)
    {
        if (building.IsBurning || building.IsRuined || building.Kind == BuildingKind.Hut)
        {
            return;
        }

        if (building.WorkerSlots > 0 && !IsBuildingRoadConnected(building))
        {
            building.SetStatus(SimBuildingStatus.NoRoad);
            return;
        }

        var workers = workersById[building.Id];
        if (building.WorkerSlots > 0 && workers == 0)
        {
            building.SetStatus(SimBuildingStatus.NoWorkers);
            return;
        }

        var staffed = workers < building.WorkerSlots ? SimBuildingStatus.Understaffed : SimBuildingStatus.Ok;
        if (building.Kind == BuildingKind.Market)
        {
            building.SetStatus(HasMarketGoods(building) ? staffed : SimBuildingStatus.NoInput);
            return;
        }

        var runnable = false;
        var missingInput = false;
        for (var recipe = 0; recipe < 2; recipe++)
        {
            var baseTicks = recipe == 0 ? GetBaseProductionCycleTicks(building.Kind) : GetSecondaryCycleBaseTicks(building.Kind);
            if (baseTicks <= 0)
            {
                continue;
            }

            var inputs = recipe == 0 ? GetRecipeInputs(building.Kind) : GetSecondaryRecipeInputs(building.Kind);
            var outputs = recipe == 0 ? GetRecipeOutputs(building.Kind) : GetSecondaryRecipeOutputs(building.Kind);
            if (!HasInputs(building, inputs))
            {
                missingInput = true;
                continue;
            }

            if (!CanStoreOutputs(building, inputs, outputs))
            {
                continue;
            }

            runnable = true;
            var crew = Math.Max(1, building.WorkerSlots);
            var cycleTicks = GetProductionCycleTicks(building, checked(baseTicks * crew) / Math.Max(1, Math.Min(workers, crew)));
            if (Tick % cycleTicks == 0)
            {
                RunRecipe(building, inputs, outputs);
            }
        }

        var hasRecipe = GetBaseProductionCycleTicks(building.Kind) > 0;
        building.SetStatus(!hasRecipe || runnable ? staffed : missingInput ? SimBuildingStatus.NoInput : SimBuildingStatus.OutputFull);
    }

    private static bool HasInputs(SimBuilding building, SimResourceAmount[] inputs)
    {
        for (var index = 0; index < inputs.Length; index++)
        {
            if (building.Get(inputs[index].Resource) < inputs[index].Amount)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The inputs leave before the outputs arrive, so their room counts toward the total.
    /// </summary>
    private static bool CanStoreOutputs(SimBuilding building, SimResourceAmount[] inputs, SimResourceAmount[] outputs)
    {
        for (var index = 0; index < outputs.Length; index++)
        {
            if (building.FreeStorageFor(outputs[index].Resource) < outputs[index].Amount)
            {
                return false;
            }
        }

        return checked(building.FreeStorage + SumResourceAmounts(inputs)) >= SumResourceAmounts(outputs);
    }

    private void RunRecipe(SimBuilding building, SimResourceAmount[] inputs, SimResourceAmount[] outputs)
    {
        for (var index = 0; index < inputs.Length; index++)
        {
            building.TryConsume(inputs[index].Resource, inputs[index].Amount);
            _economy.RecordConsumed(inputs[index].Resource, inputs[index].Amount);
        }

        for (var index = 0; index < outputs.Length; index++)
        {
            building.Add(outputs[index].Resource, outputs[index].Amount);
            _economy.RecordProduced(outputs[index].Resource, outputs[index].Amount);
        }
    }

    private static bool HasMarketGoods(SimBuilding market)
    {
        var goods = GetMarketGoods();
        for (var index = 0; index < goods.Length; index++)
        {
            if (market.Get(goods[index].Resource) > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The market's stalls hold the foods households eat (the citizens' list); carriers bring one
    /// load at a time.
    /// </summary>
    private static SimResourceAmount[] GetMarketGoods()
    {
        return Array.ConvertAll(FoodResources, food => new SimResourceAmount(food, 1));
    }

    /// <summary>
    /// Second recipes whose cycle the balance carries: tools from the smelter and the forge and
    /// plastics from the refinery, each on its own cycle beside the main one.
    /// </summary>
    private int GetSecondaryCycleBaseTicks(BuildingKind kind)
    {
        return kind switch
        {
            BuildingKind.BronzeSmelter => _balance.BronzeToolsCycleTicks,
            BuildingKind.SteelForge => _balance.SteelToolsCycleTicks,
            BuildingKind.Refinery => _balance.PlasticsCycleTicks,
            _ => 0
        };
    }

    private static SimResourceAmount[] GetSecondaryRecipeInputs(BuildingKind kind)
    {
        return kind switch
        {
            BuildingKind.BronzeSmelter => new[] { new SimResourceAmount(ResourceId.Bronze, 1), new SimResourceAmount(ResourceId.Wood, 1) },
            BuildingKind.SteelForge => new[] { new SimResourceAmount(ResourceId.Steel, 1), new SimResourceAmount(ResourceId.Coal, 1) },
            BuildingKind.Refinery => GetPlasticsInputs(),
            _ => Array.Empty<SimResourceAmount>()
        };
    }

    private static SimResourceAmount[] GetSecondaryRecipeOutputs(BuildingKind kind)
    {
        return kind switch
        {
            BuildingKind.BronzeSmelter => new[] { new SimResourceAmount(ResourceId.BronzeTools, 1) },
            BuildingKind.SteelForge => new[] { new SimResourceAmount(ResourceId.SteelTools, 1) },
            BuildingKind.Refinery => GetPlasticsOutputs(),
            _ => Array.Empty<SimResourceAmount>()
        };
    }

    /// <summary>
    /// The carriers are the workers of the stores (town hall and storehouses), one load each.
    /// Workplaces are served in rank order: first their output beyond what their own second
    /// recipe needs goes to the staffed workplace that uses it and has the least of it (see
    /// TryCarryOutput), or else to the nearest store with room (flour, say, has no room in any
    /// store and waits for the bakery); then each input they do not make themselves (and the
    /// market's food) comes from the nearest store holding it, up to two cycles' worth. A building
    /// nobody works in is not supplied. Carriers left over stock the staffed storehouses from the
    /// town hall (see StockStorehouses).
    /// </summary>
    private void DispatchLogisticsJobs(List<SimBuilding> workplaces, int[] workersById)
    {
        var freeCarriers = -_logisticsJobs.Count;
        for (var index = 0; index < workplaces.Count; index++)
        {
            if (IsStorageBuilding(workplaces[index]))
            {
                freeCarriers = checked(freeCarriers + workersById[workplaces[index].Id]);
            }
        }

        for (var index = 0; index < workplaces.Count && freeCarriers > 0; index++)
        {
            var building = workplaces[index];
            if (IsStorageBuilding(building))
            {
                continue;
            }

            var outputs = GetAllRecipeOutputs(building.Kind);
            var ownInputs = GetSecondaryRecipeInputs(building.Kind);
            for (var output = 0; output < outputs.Length && freeCarriers > 0; output++)
            {
                var resource = outputs[output].Resource;
                var surplus = building.Get(resource) - CountAmount(ownInputs, resource);
                if (surplus > 0 && TryCarryOutput(building, resource, surplus, workplaces, workersById))
                {
                    freeCarriers--;
                }
            }

            var inputs = GetDeliveredInputs(building.Kind);
            for (var input = 0; input < inputs.Length && freeCarriers > 0; input++)
            {
                if (WantsDelivery(building, inputs[input].Resource, workersById) && TryCarryInput(building, inputs[input].Resource))
                {
                    freeCarriers--;
                }
            }
        }

        StockStorehouses(workplaces, workersById, freeCarriers);
    }

    /// <summary>
    /// The town hall holds the starting stock, but the barracks draw their gear from a storehouse
    /// (GetTrainUnitFailure checks one), so a staffed storehouse takes from the hall whatever it
    /// has room for; the hall keeps only the rest. Goods never go back, so no load shuttles.
    /// </summary>
    private void StockStorehouses(List<SimBuilding> workplaces, int[] workersById, int freeCarriers)
    {
        var townHall = FindOptional(BuildingKind.TownHall);
        for (var index = 0; index < workplaces.Count && freeCarriers > 0 && townHall != null; index++)
        {
            var store = workplaces[index];
            for (var resource = 0; store.Kind == BuildingKind.Storage && workersById[store.Id] > 0 && resource < ResourceIds.Count && freeCarriers > 0; resource++)
            {
                var amount = Math.Min(_balance.CarryCapacity, Math.Min(townHall.Get((ResourceId)resource), GetRoomFor(store, (ResourceId)resource)));
                if (amount > 0)
                {
                    townHall.TryConsume((ResourceId)resource, amount);
                    AddLogisticsJob((ResourceId)resource, amount, townHall, store);
                    freeCarriers--;
                }
            }
        }
    }

    private static SimResourceAmount[] GetAllRecipeOutputs(BuildingKind kind)
    {
        return Concat(GetRecipeOutputs(kind), GetSecondaryRecipeOutputs(kind));
    }

    private static SimResourceAmount[] GetDeliveredInputs(BuildingKind kind)
    {
        return kind == BuildingKind.Market ? GetMarketGoods() : Concat(GetRecipeInputs(kind), GetSecondaryRecipeInputs(kind));
    }

    private static SimResourceAmount[] Concat(SimResourceAmount[] first, SimResourceAmount[] second)
    {
        if (second.Length == 0)
        {
            return first;
        }

        var all = new SimResourceAmount[first.Length + second.Length];
        first.CopyTo(all, 0);
        second.CopyTo(all, first.Length);
        return all;
    }

    private static int CountAmount(SimResourceAmount[] amounts, ResourceId resource)
    {
        var total = 0;
        for (var index = 0; index < amounts.Length; index++)
        {
            if (amounts[index].Resource == resource)
            {
                total = checked(total + amounts[index].Amount);
            }
        }

        return total;
    }

    /// <summary>
    /// A staffed workplace that uses the resource and does not make it; stores take goods through
    /// their own rule.
    /// </summary>
    private static bool WantsDelivery(SimBuilding building, ResourceId resource, int[] workersById)
    {
        return !IsStorageBuilding(building)
            && workersById[building.Id] > 0
            && CountAmount(GetDeliveredInputs(building.Kind), resource) > 0
            && CountAmount(GetAllRecipeOutputs(building.Kind), resource) == 0
            && !HasOutputBacklog(building);
    }

    /// <summary>
    /// Every output of the workplace already waits two cycles' worth with nowhere to go (the data
    /// center's data while the AI core is full), so its inputs are better spent elsewhere.
    /// </summary>
    private static bool HasOutputBacklog(SimBuilding building)
    {
        var outputs = GetAllRecipeOutputs(building.Kind);
        var ownInputs = GetSecondaryRecipeInputs(building.Kind);
        for (var index = 0; index < outputs.Length; index++)
        {
            if (building.Get(outputs[index].Resource) - CountAmount(ownInputs, outputs[index].Resource) < 2 * outputs[index].Amount)
            {
                return false;
            }
        }

        return outputs.Length > 0;
    }

    /// <summary>
    /// What a consumer asks for of one input: a workplace two cycles' worth at most, counting what
    /// it holds and what is on the way, so a near workplace does not hoard what a farther one needs
    /// (electricity, say, that the chip fab and the spaceport's fuel wait for); the market fills
    /// its stalls, which feed the households, up to their caps.
    /// </summary>
    private int GetInputRoom(SimBuilding consumer, ResourceId resource)
    {
        var room = GetRoomFor(consumer, resource);
        var perCycle = CountAmount(GetDeliveredInputs(consumer.Kind), resource);
        return consumer.Kind == BuildingKind.Market
            ? room
            : Math.Min(room, checked((2 * perCycle) - consumer.Get(resource) - CountIncoming(consumer.Id, resource, false)));
    }

    private int GetInputCyclesInHand(SimBuilding consumer, ResourceId resource)
    {
        return checked(consumer.Get(resource) + CountIncoming(consumer.Id, resource, false)) / Math.Max(1, CountAmount(GetDeliveredInputs(consumer.Kind), resource));
    }

    /// <summary>
    /// Room for one resource under both of the building's caps, less what is already on the way.
    /// </summary>
    private int GetRoomFor(SimBuilding building, ResourceId resource)
    {
        return Math.Min(
            building.FreeStorageFor(resource) - CountIncoming(building.Id, resource, false),
            building.FreeStorage - CountIncoming(building.Id, resource, true));
    }

    /// <summary>
    /// The load goes to the consumer with the fewest cycles of it in hand, the nearest among
    /// equals, so a near workplace that has stocked up does not starve a farther one (chips reach
    /// the AI core while the data center still holds some); with no consumer it goes to the
    /// nearest store with room.
    /// </summary>
    private bool TryCarryOutput(SimBuilding building, ResourceId resource, int surplus, List<SimBuilding> workplaces, int[] workersById)
    {
        SimBuilding? target = null;
        var targetCycles = 0;
        for (var index = 0; index < workplaces.Count; index++)
        {
            var consumer = workplaces[index];
            if (!WantsDelivery(consumer, resource, workersById) || GetInputRoom(consumer, resource) <= 0)
            {
                continue;
            }

            var cycles = GetInputCyclesInHand(consumer, resource);
            if (target == null || cycles < targetCycles || (cycles == targetCycles && IsCloser(building, consumer, target)))
            {
                target = consumer;
                targetCycles = cycles;
            }
        }

        var consumerFound = target != null;
        for (var index = 0; index < _buildings.Count && !consumerFound; index++)
        {
            var store = _buildings[index];
            if (IsStorageBuilding(store) && IsBuildingRoadConnected(store) && GetRoomFor(store, resource) > 0 && (target == null || IsCloser(building, store, target)))
            {
                target = store;
            }
        }

        if (target == null)
        {
            return false;
        }

        var amount = Math.Min(_balance.CarryCapacity, Math.Min(surplus, GetRoomFor(target, resource)));
        building.TryConsume(resource, amount);
        AddLogisticsJob(resource, amount, building, target);
        return true;
    }

    private bool TryCarryInput(SimBuilding building, ResourceId resource)
    {
        var want = GetInputRoom(building, resource);
        if (want <= 0)
        {
            return false;
        }

        SimBuilding? source = null;
        for (var index = 0; index < _buildings.Count; index++)
        {
            var store = _buildings[index];
            if (IsStorageBuilding(store) && store.Get(resource) > 0 && IsBuildingRoadConnected(store) && (source == null || IsCloser(building, store, source)))
            {
                source = store;
            }
        }

        if (source == null)
        {
            return false;
        }

        var amount = Math.Min(_balance.CarryCapacity, Math.Min(want, source.Get(resource)));
        source.TryConsume(resource, amount);
        AddLogisticsJob(resource, amount, source, building);
        return true;
    }

    /// <summary>
    /// Goods already on the way to a building: of one resource, or of every resource when
    /// allCargo is set (for the building's total room).
    /// </summary>
    private int CountIncoming(int buildingId, ResourceId resource, bool allCargo)
    {
        var total = 0;
        for (var index = 0; index < _logisticsJobs.Count; index++)
        {
            var job = _logisticsJobs[index];
            if (job.ToBuildingId == buildingId && (allCargo || job.Cargo == resource))
            {
                total = checked(total + job.Amount);
            }
        }

        return total;
    }

    private static bool IsCloser(SimBuilding from, SimBuilding candidate, SimBuilding current)
    {
        return GetWalkTicks(from.Position, candidate.Position) < GetWalkTicks(from.Position, current.Position);
    }

    /// <summary>
    /// One tile per tick along the grid the roads follow, at least one tick.
    /// </summary>
    private static int GetWalkTicks(Int2 from, Int2 to)
    {
        return Math.Max(1, TileSteps(from, to));
    }

    /// <summary>
    /// The goods leave the source now and arrive after the walk; a delivery to the market takes
    /// the balance's market delivery time instead.
    /// </summary>
    private void AddLogisticsJob(ResourceId cargo, int amount, SimBuilding from, SimBuilding to)
    {
        var duration = to.Kind == BuildingKind.Market ? Math.Max(1, _balance.MarketDeliveryTicks) : GetWalkTicks(from.Position, to.Position);
        _logisticsJobs.Add(new SimLogisticsJob(_nextJobId, cargo, amount, from.Id, to.Id, from.Position, to.Position, Tick, duration));
        _nextJobId++;
    }

    /// <summary>
    /// Every service cycle each staffed, connected well, firewatch post and healer sends out a
    /// walker, at most one per worker, to the building in its circle that was visited longest
    /// ago and has no walker of that service on the way; wells visit only homes that need water,
    /// firewatch and healer walkers only the homes, the buildings that carry the risks.
    /// </summary>
    private void DispatchServiceWalkers(int[] workersById)
    {
        if (_balance.ServiceWalkerCycleTicks <= 0 || Tick % _balance.ServiceWalkerCycleTicks != 0)
        {
            return;
        }

        for (var index = 0; index < _buildings.Count; index++)
        {
            var service = _buildings[index];
            if (!TryGetServiceKind(service.Kind, out var serviceKind) || !IsOpenWorkplace(service) || CountWalkersFrom(service.Id) >= workersById[service.Id])
            {
                continue;
            }

            var target = FindServiceTarget(service, serviceKind);
            if (target != null)
            {
                _serviceWalkers.Add(new SimServiceWalker(_nextWalkerId, serviceKind, service.Id, target.Id, service.Position, target.Position, Tick, GetWalkTicks(service.Position, target.Position)));
                _nextWalkerId++;
            }
        }
    }

    private static bool TryGetServiceKind(BuildingKind kind, out SimServiceKind serviceKind)
    {
        serviceKind = kind == BuildingKind.Well ? SimServiceKind.Water : kind == BuildingKind.FirewatchPost ? SimServiceKind.Firewatch : SimServiceKind.Healer;
        return kind == BuildingKind.Well || kind == BuildingKind.FirewatchPost || kind == BuildingKind.HealerHut;
    }

    private int CountWalkersFrom(int buildingId)
    {
        var count = 0;
        for (var index = 0; index < _serviceWalkers.Count; index++)
        {
            if (_serviceWalkers[index].FromBuildingId == buildingId)
            {
                count++;
            }
        }

        return count;
    }

    private SimBuilding? FindServiceTarget(SimBuilding service, SimServiceKind serviceKind)
    {
        var radius = _balance.GetServiceRadius(service.Kind);
        SimBuilding? target = null;
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (building.Id == service.Id || building.IsBurning || building.IsRuined
                || DistanceSquared(service.Position, building.Position) > radius * radius
                || (serviceKind == SimServiceKind.Water ? !DoesBuildingNeedWater(building) : building.Kind != BuildingKind.Hut)
                || HasWalkerOnTheWay(building.Id, serviceKind))
            {
                continue;
            }

            if (target == null || GetLastVisitTick(building, serviceKind) < GetLastVisitTick(target, serviceKind))
            {
                target = building;
            }
        }

        return target;
    }

    private bool HasWalkerOnTheWay(int buildingId, SimServiceKind serviceKind)
    {
        for (var index = 0; index < _serviceWalkers.Count; index++)
        {
            if (_serviceWalkers[index].TargetBuildingId == buildingId && _serviceWalkers[index].ServiceKind == serviceKind)
            {
                return true;
            }
        }

        return false;
    }

    private static int GetLastVisitTick(SimBuilding building, SimServiceKind serviceKind)
    {
        return serviceKind switch
        {
            SimServiceKind.Water => building.LastWaterTick,
            SimServiceKind.Firewatch => building.LastFirewatchTick,
            _ => building.LastHealerTick
        };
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
