namespace RiseOfAges.SimCore;

/// <summary>
/// Normal is 1, so a default value of 0 means Low, not Normal.
/// </summary>
public enum SimBuildingPriority
{
    Low = 0,
    Normal = 1,
    High = 2
}

public enum SimCitizenCohort
{
    Child = 0,
    Worker = 1,
    Elder = 2
}

/// <summary>
/// Working is zero, so a default status reports a working building.
/// </summary>
public enum SimBuildingStatus
{
    Working = 0,
    Ok = Working,
    Understaffed = 1,
    NoWorkers = 2,
    NoInput = 3,
    OutputFull = 4,
    NoRoad = 5,
    NoWater = 6,
    // Client names of the statuses above (README, "Client names in SimCore").
    Active = Working,
    Operational = Working,
    Running = Working,
    Slowed = Understaffed,
    UnderstaffedSlow = Understaffed,
    NeedsStaff = NoWorkers,
    NoWorker = NoWorkers,
    WaitingWorkers = NoWorkers,
    InputMissing = NoInput,
    StockMissing = NoInput,
    WaitingInput = NoInput,
    WaitingStorage = OutputFull,
    RoadMissing = NoRoad,
    WaitingRoad = NoRoad,
    WaterMissing = NoWater
}

public enum ProductionTier
{
    T0 = 0,
    T1 = 1,
    T2 = 2,
    T3 = 3,
    T4 = 4,
    T5 = 5
}

/// <summary>
/// Citizens, homes and needs, births, deaths and migration, and the money side of the economy:
/// wages, taxes and rent.
/// </summary>
public sealed partial class SimWorld
{
    /// <summary>
    /// The foods households eat, in the order ties are broken when choosing what to take.
    /// </summary>
    private static readonly ResourceId[] FoodResources = { ResourceId.Bread, ResourceId.Berries, ResourceId.Meat };

    /// <summary>
    /// The hunger at which SimCitizen.AddHunger stops counting up.
    /// </summary>
    private static readonly Fix CitizenMaxHunger = Fix.FromInt(10);

    private readonly List<SimCitizen> _citizens = new List<SimCitizen>();
    private readonly SimEconomyState _economy = new SimEconomyState();
    private int _nextCitizenId = 1;
    private int _nextCitizenToServe;
    private int _birthCount;
    private int _deathCount;
    private int _immigrationCount;
    private int _emigrationCount;
    private Fix _incomeTaxRate;

    public IReadOnlyList<SimCitizen> Citizens => _citizens;

    public int BirthCount => _birthCount;

    public int DeathCount => _deathCount;

    public int ImmigrationCount => _immigrationCount;

    public int EmigrationCount => _emigrationCount;

    public SimEconomyReadModel Economy => _economy.CreateReadModel(_balance, TreasuryCoins);

    /// <summary>
    /// Courtiers are the citizens whose home is the town hall.
    /// </summary>
    public int TownHallCourtiers
    {
        get
        {
            var townHall = FindOptional(BuildingKind.TownHall);
            return townHall == null ? 0 : CountCitizensInHome(townHall.Id);
        }
    }

    public int TownHallCourtierCapacity
    {
        get
        {
            var townHall = FindOptional(BuildingKind.TownHall);
            return townHall == null ? 0 : GetTownHallCourtierCapacity(townHall);
        }
    }

    /// <summary>
    /// Every standing hut at its level's capacity plus the town hall's courtier seats: the advisor
    /// compares it with all citizens, and courtiers are citizens too.
    /// </summary>
    public int HousingCapacity
    {
        get
        {
            var capacity = TownHallCourtierCapacity;
            for (var index = 0; index < _buildings.Count; index++)
            {
                if (IsStandingHome(_buildings[index]))
                {
                    capacity = checked(capacity + GetHomeCapacity(_buildings[index]));
                }
            }

            return capacity;
        }
    }

    /// <summary>
    /// Outputs in the order the HUD labels them: children, working age, elders.
    /// </summary>
    public void GetCitizenCohortCounts(out int children, out int workers, out int elders)
    {
        children = 0;
        workers = 0;
        elders = 0;
        for (var index = 0; index < _citizens.Count; index++)
        {
            switch (_citizens[index].GetCohort(_balance))
            {
                case SimCitizenCohort.Child:
                    children++;
                    break;
                case SimCitizenCohort.Elder:
                    elders++;
                    break;
                default:
                    workers++;
                    break;
            }
        }
    }

    /// <summary>
    /// Says honestly why a hut is not filling or growing, in the order the player has to fix it:
    /// road, base fill, settlers from the artery, the needs of its level, then those of the next.
    /// Empty for other kinds and for a full hut at the top level.
    /// </summary>
    public string GetHomeCapacityWaitText(int buildingId)
    {
        var home = FindByIdOrNull(buildingId);
        if (home == null || home.Kind != BuildingKind.Hut)
        {
            return string.Empty;
        }

        if (home.IsRuined || home.IsBurning)
        {
            return home.IsRuined ? "Дом разрушен: жильцы ушли." : "Дом горит: заселение остановлено.";
        }

        if (!IsBuildingRoadConnected(home))
        {
            return "Нет дороги: переселенцы не дойдут до дома.";
        }

        var residents = CountCitizensInHome(home.Id);
        var capacity = GetHomeCapacity(home);
        var foodTypes = CountFoodTypes();
        var missing = GetMissingHomeNeeds(home, _balance.GetHomeLevel(home.Level).Needs, foodTypes);
        if (residents < GetHomeBaseCapacity(home))
        {
            var interval = Math.Max(1, _balance.BaseFillIntervalTicks);
            return $"Заселение {residents}/{capacity}: следующий житель через {interval - (Tick % interval)} тик.";
        }

        if (residents < capacity && missing.Length == 0)
        {
            return _balance.IsImmigrationBlockedByTradeArtery(IsTradeArteryConnected())
                ? $"Заселение {residents}/{capacity}: город не подключён к тракту, переселенцы идут мимо."
                : $"Заселение {residents}/{capacity}: ждём переселенцев с тракта.";
        }

        if (residents < capacity)
        {
            var text = $"Дом ждёт: для {capacity} мест нужны {missing}.";
            return home.Level > 1
                ? text + $" Без них через {Math.Max(0, GetHomeDegradeGraceTicks(home) - home.NeedsFailedTicks)} тик. дом опустится до ур.{home.Level - 1}."
                : text;
        }

        if (home.Level >= _balance.MaxHomeLevel)
        {
            return string.Empty;
        }

        var nextMissing = GetMissingHomeNeeds(home, _balance.GetHomeLevel(home.Level + 1).Needs, foodTypes);
        return nextMissing.Length > 0 || missing.Length > 0
            ? $"Для роста до ур.{home.Level + 1} нужны: {(nextMissing.Length > 0 ? nextMissing : missing)}."
            : $"Дом растёт: ур.{home.Level + 1} через {Math.Max(0, _balance.HomeUpgradeStableTicks - home.NeedsSatisfiedTicks)} тик.";
    }

    /// <summary>
    /// Capacity a hut gains at its next home level; zero at the top level or for any other kind.
    /// </summary>
    public int GetHomeNextCapacityDelta(int buildingId)
    {
        var building = FindByIdOrNull(buildingId);
        if (building == null || building.Kind != BuildingKind.Hut || building.Level >= _balance.MaxHomeLevel)
        {
            return 0;
        }

        return _balance.GetHomeLevel(building.Level + 1).Capacity - _balance.GetHomeLevel(building.Level).Capacity;
    }

    /// <summary>
    /// Recruits are healthy working-age citizens with no job who do not live at court: courtiers
    /// are never drafted, and a recruit leaves the population when training starts.
    /// </summary>
    public int GetAvailableRecruitCount()
    {
        var townHallId = FindOptional(BuildingKind.TownHall)?.Id ?? 0;
        var count = 0;
        for (var index = 0; index < _citizens.Count; index++)
        {
            if (IsAvailableRecruit(_citizens[index], townHallId))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Runs after production, so goods made this tick can feed the town. Homes are judged first so
    /// the citizens see this tick's home levels; money moves once a minute, and births, local
    /// settlers and artery immigrants come on their own balance intervals.
    /// </summary>
    private void TickCitizens()
    {
        FillCourtierSeats();
        var foodTypes = CountFoodTypes();
        for (var index = 0; index < _buildings.Count; index++)
        {
            if (IsStandingHome(_buildings[index]))
            {
                TickHome(_buildings[index], foodTypes);
            }
        }

        TickCitizenLives();
        if (_balance.ToolsIntervalTicks > 0 && Tick % _balance.ToolsIntervalTicks == 0)
        {
            ConsumeHomeGoods();
        }

        if (Tick % TicksPerMinute == 0)
        {
            FeedCitizens();
            PayWagesTaxesAndRent();
            EndEconomyMinute();
        }

        if (_balance.BirthCheckIntervalTicks > 0 && Tick % _balance.BirthCheckIntervalTicks == 0)
        {
            TryBirths();
        }

        if (_balance.BaseFillIntervalTicks > 0 && Tick % _balance.BaseFillIntervalTicks == 0)
        {
            FillHomesToBaseCapacity();
        }

        TryImmigration();
    }

    /// <summary>
    /// The rate is a share of income, kept between nothing and all of it.
    /// </summary>
    private bool ApplySetTaxRate(SimCommand command)
    {
        _incomeTaxRate = Fix.Max(Fix.Zero, Fix.Min(Fix.One, command.TaxRate));
        return true;
    }

    /// <summary>
    /// A standing hut takes newcomers up to the base capacity whatever its needs; the rest of its
    /// level's capacity opens only while that level's needs are met.
    /// </summary>
    private bool HasImmigrationCapacity(SimBuilding home)
    {
        if (!IsStandingHome(home))
        {
            return false;
        }

        var room = GetMissingHomeNeeds(home, _balance.GetHomeLevel(home.Level).Needs, CountFoodTypes()).Length == 0
            ? GetHomeCapacity(home)
            : GetHomeBaseCapacity(home);
        return CountCitizensInHome(home.Id) < room;
    }

    /// <summary>
    /// The stores must hold the newcomer's meal on top of the meals of everyone already waiting to
    /// eat, so growth never takes food from the hungry.
    /// </summary>
    private bool HasFoodForGrowth()
    {
        var meal = Fix.One;
        var mealHunger = GetMealHunger();
        for (var index = 0; index < _citizens.Count; index++)
        {
            if (_citizens[index].Hunger >= mealHunger)
            {
                meal += GetMealShare(_citizens[index]);
            }
        }

        var stored = 0;
        for (var index = 0; index < FoodResources.Length; index++)
        {
            stored = checked(stored + CountTownFood(FoodResources[index]));
        }

        return Fix.FromInt(stored) >= meal;
    }

    /// <summary>
    /// The open workplace production staffs next, in its own rank order, that still has a free
    /// slot.
    /// </summary>
    private bool TryFindVacancy(out int workBuildingId, out string professionId)
    {
        SimBuilding? best = null;
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (IsOpenWorkplace(building) && CountAssignedWorkers(building.Id) < building.WorkerSlots
                && (best == null || CompareWorkplaces(building, best) < 0))
            {
                best = building;
            }
        }

        workBuildingId = best?.Id ?? 0;
        professionId = best == null ? string.Empty : GetWorkplaceProfession(best.Kind);
        return best != null;
    }

    private static bool IsStandingHome(SimBuilding building)
    {
        return building.Kind == BuildingKind.Hut && !building.IsBurning && !building.IsRuined;
    }

    private int GetHomeCapacity(SimBuilding home)
    {
        return _balance.GetHomeLevel(home.Level).Capacity;
    }

    /// <summary>
    /// The part of a hut's capacity that local settlers fill without any needs met.
    /// </summary>
    private int GetHomeBaseCapacity(SimBuilding home)
    {
        return Math.Min(_balance.BaseHomeCapacity, GetHomeCapacity(home));
    }

    /// <summary>
    /// A level without its own grace is held as long as it takes to earn one.
    /// </summary>
    private int GetHomeDegradeGraceTicks(SimBuilding home)
    {
        var grace = _balance.GetHomeLevel(home.Level).DegradeGraceTicks;
        return Math.Max(1, grace > 0 ? grace : _balance.HomeUpgradeStableTicks);
    }

    /// <summary>
    /// Households eat from the stores and from the stalls of every standing market, where carriers
    /// bring the food.
    /// </summary>
    private int CountTownFood(ResourceId food)
    {
        var total = CountStoredGoods(food);
        for (var index = 0; index < _buildings.Count; index++)
        {
            if (IsStandingMarket(_buildings[index]))
            {
                total = checked(total + _buildings[index].Get(food));
            }
        }

        return total;
    }

    private static bool IsStandingMarket(SimBuilding building)
    {
        return building.Kind == BuildingKind.Market && !building.IsBurning && !building.IsRuined;
    }

    private int CountFoodTypes()
    {
        var types = 0;
        for (var index = 0; index < FoodResources.Length; index++)
        {
            if (CountTownFood(FoodResources[index]) > 0)
            {
                types++;
            }
        }

        return types;
    }

    /// <summary>
    /// Lists, as the player reads them, the needs of one level that the hut lacks; empty when all
    /// are met. Water and services count by coverage, food, tools and goods by the town's stock.
    /// </summary>
    private string GetMissingHomeNeeds(SimBuilding home, HomeNeedSet needs, int foodTypes)
    {
        var missing = string.Empty;
        var requiredFoodTypes = Math.Max(needs.FoodTypes, needs.FoodAny ? 1 : 0);
        if (needs.Water && !IsWaterCovered(home))
        {
            AppendNeed(ref missing, "вода");
        }

        if (foodTypes < requiredFoodTypes)
        {
            AppendNeed(ref missing, requiredFoodTypes > 1 ? $"{requiredFoodTypes} вида еды" : "еда");
        }

        if (needs.MarketAccess && !IsServiceCovered(home, BuildingKind.Market))
        {
            AppendNeed(ref missing, "рынок");
        }

        if (needs.Tools && CountStoredGoods(ResourceId.Tools) <= 0)
        {
            AppendNeed(ref missing, "инструменты");
        }

        if (needs.HealerCoverage && !IsServiceCovered(home, BuildingKind.HealerHut))
        {
            AppendNeed(ref missing, "лекарь");
        }

        if (needs.FirewatchCoverage && !IsServiceCovered(home, BuildingKind.FirewatchPost))
        {
            AppendNeed(ref missing, "пожарный пост");
        }

        for (var index = 0; needs.HasGoods && index < ResourceIds.Count; index++)
        {
            var demand = needs.GetGoodDemand((ResourceId)index);
            if (demand > 0 && CountStoredGoods((ResourceId)index) < demand)
            {
                AppendNeed(ref missing, ResourceIds.ToCsvId((ResourceId)index));
            }
        }

        return missing;
    }

    private static void AppendNeed(ref string missing, string need)
    {
        missing = missing.Length == 0 ? need : missing + ", " + need;
    }

    private bool IsAvailableRecruit(SimCitizen citizen, int townHallId)
    {
        return citizen.WorkBuildingId == 0
            && !citizen.IsSick
            && citizen.HomeBuildingId != townHallId
            && citizen.GetCohort(_balance) == SimCitizenCohort.Worker;
    }

    /// <summary>
    /// Children and elders eat the balance's dependent share of a working adult's meal.
    /// </summary>
    private Fix GetMealShare(SimCitizen citizen)
    {
        return citizen.GetCohort(_balance) == SimCitizenCohort.Worker ? Fix.One : _balance.DependentFoodShare;
    }

    /// <summary>
    /// Courtiers are appointed, not settlers: empty seats (a larger hall, a courtier who died) are
    /// filled at once and count as neither births nor immigration.
    /// </summary>
    private void FillCourtierSeats()
    {
        var townHall = FindOptional(BuildingKind.TownHall);
        if (townHall == null || townHall.IsRuined)
        {
            return;
        }

        for (var seats = GetTownHallCourtierCapacity(townHall) - CountCitizensInHome(townHall.Id); seats > 0; seats--)
        {
            AddCitizen(townHall, 0, "courtier", Fix.Zero, _balance.StartingCitizenMoney, CreateWorkerAgeTicks());
        }
    }

    /// <summary>
    /// A hut grows a level once the next level's needs (with its own) have held for the stable
    /// span, and drops one when its own needs have failed for the level's grace; residents above
    /// the lower capacity move away. The status tells the card what the hut is waiting for.
    /// </summary>
    private void TickHome(SimBuilding home, int foodTypes)
    {
        var roadConnected = IsBuildingRoadConnected(home);
        var needs = _balance.GetHomeLevel(home.Level).Needs;
        var missing = GetMissingHomeNeeds(home, needs, foodTypes);
        home.SetStatus(!roadConnected ? SimBuildingStatus.NoRoad
            : needs.Water && !IsWaterCovered(home) ? SimBuildingStatus.NoWater
            : missing.Length > 0 ? SimBuildingStatus.NoInput
            : SimBuildingStatus.Working);
        var failed = missing.Length > 0 ? checked(home.NeedsFailedTicks + 1) : 0;
        var nextReady = missing.Length == 0 && roadConnected && home.Level < _balance.MaxHomeLevel
            && GetMissingHomeNeeds(home, _balance.GetHomeLevel(home.Level + 1).Needs, foodTypes).Length == 0;
        var satisfied = nextReady ? checked(home.NeedsSatisfiedTicks + 1) : 0;
        if (satisfied >= Math.Max(1, _balance.HomeUpgradeStableTicks))
        {
            home.Upgrade();
            satisfied = 0;
        }
        else if (home.Level > 1 && failed >= GetHomeDegradeGraceTicks(home))
        {
            home.SetLevel(home.Level - 1);
            failed = 0;
            var excess = CountCitizensInHome(home.Id) - GetHomeCapacity(home);
            for (var index = _citizens.Count - 1; index >= 0 && excess > 0; index--)
            {
                if (_citizens[index].HomeBuildingId == home.Id)
                {
                    RemoveCitizenAt(index);
                    _emigrationCount++;
                    excess--;
                }
            }
        }

        home.SetNeedCounters(satisfied, failed);
    }

    /// <summary>
    /// One tick of every life: age and cohort, thirst and sickness, then whether the citizen
    /// leaves (home lost, or unhappy past the grace; courtiers never leave) or dies.
    /// </summary>
    private void TickCitizenLives()
    {
        var index = 0;
        while (index < _citizens.Count)
        {
            var citizen = _citizens[index];
            var home = FindByIdOrNull(citizen.HomeBuildingId);
            var courtier = home != null && home.Kind == BuildingKind.TownHall;
            citizen.AdvanceAge();
            UpdateCohortWork(citizen);
            // The hall keeps its own water; a hut drinks from a well whose circle covers it.
            citizen.AdvanceNeedCounters(_balance, courtier || (home != null && IsWaterCovered(home)));
            UpdateSickness(citizen);
            if (home == null || home.IsRuined
                || (!courtier && citizen.UnhappyTicks > 0 && citizen.UnhappyTicks >= _balance.EmigrationGraceTicks))
            {
                RemoveCitizenAt(index);
                _emigrationCount++;
            }
            else if (IsDying(citizen))
            {
                RemoveCitizenAt(index);
                _deathCount++;
            }
            else
            {
                index++;
            }
        }
    }

    /// <summary>
    /// A child who comes of age looks for work; an elder retires from any job.
    /// </summary>
    private void UpdateCohortWork(SimCitizen citizen)
    {
        var cohort = citizen.GetCohort(_balance);
        if (cohort == SimCitizenCohort.Worker && citizen.ProfessionId == "child")
        {
            citizen.AssignWork(0, "unemployed", Fix.Zero);
        }
        else if (cohort == SimCitizenCohort.Elder && citizen.ProfessionId != "retired")
        {
            citizen.AssignWork(0, "retired", Fix.Zero);
        }
    }

    /// <summary>
    /// Thirst past its grace makes a citizen sick; an unserved building's occupants fall sick and
    /// are cured through production's risk counters and healer walkers.
    /// </summary>
    private void UpdateSickness(SimCitizen citizen)
    {
        if (!citizen.IsSick && citizen.ThirstTicks > 0 && citizen.ThirstTicks >= _balance.ThirstGraceTicks)
        {
            citizen.MakeSick();
        }
    }

    /// <summary>
    /// Death comes at the lifespan, after starving or being sick past their graces, or by the
    /// elders' yearly chance, which rises from the base to the maximum across old age and is
    /// rolled once a minute.
    /// </summary>
    private bool IsDying(SimCitizen citizen)
    {
        if (citizen.AgeTicks >= _balance.MaxLifespanTicks
            || (citizen.MaxHungerTicks > 0 && citizen.MaxHungerTicks >= _balance.HungerGraceTicks)
            || (citizen.IsSick && citizen.SicknessTicks > 0 && citizen.SicknessTicks >= _balance.SicknessGraceTicks))
        {
            return true;
        }

        if (Tick % TicksPerMinute != 0 || citizen.GetCohort(_balance) != SimCitizenCohort.Elder)
        {
            return false;
        }

        var span = Math.Max(1, _balance.MaxLifespanTicks - _balance.ElderAgeTicks);
        var ticksIntoOldAge = Math.Min(span, citizen.AgeTicks - _balance.ElderAgeTicks);
        var rateRaw = _balance.ElderDeathBasePerYear.Raw
            + checked((_balance.ElderDeathMaxPerYear.Raw - _balance.ElderDeathBasePerYear.Raw) * ticksIntoOldAge / span);
        var roll = _prng.NextInt(0, (int)Math.Min(int.MaxValue, checked((long)Math.Max(1, _balance.YearTicks) * Fix.One.Raw)));
        return roll < checked(rateRaw * TicksPerMinute);
    }

    /// <summary>
    /// Once every tools interval, each lived-in hut whose level needs tools or goods uses one set
    /// of them from the stores.
    /// </summary>
    private void ConsumeHomeGoods()
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            var home = _buildings[index];
            if (!IsStandingHome(home) || CountCitizensInHome(home.Id) == 0)
            {
                continue;
            }

            var needs = _balance.GetHomeLevel(home.Level).Needs;
            if (needs.Tools && TryTakeStoredGoods(ResourceId.Tools, 1))
            {
                _economy.RecordConsumed(ResourceId.Tools, 1);
            }

            for (var resource = 0; needs.HasGoods && resource < ResourceIds.Count; resource++)
            {
                var demand = needs.GetGoodDemand((ResourceId)resource);
                if (demand > 0 && TryTakeStoredGoods((ResourceId)resource, demand))
                {
                    _economy.RecordConsumed((ResourceId)resource, demand);
                }
            }
        }
    }

    /// <summary>
    /// Hunger reaches the cap over the hunger grace, and a citizen eats once a food interval's
    /// worth has built up, most plentiful food first. A meal from a market stall is bought at the
    /// local price (market income); one from the stores is a ration. When food runs short the next
    /// round starts with the first citizen left hungry, so the same people do not always go without.
    /// </summary>
    private void FeedCitizens()
    {
        var step = GetHungerPerMinute();
        var mealHunger = GetMealHunger();
        var start = 0;
        for (var index = 0; index < _citizens.Count; index++)
        {
            _citizens[index].AddHunger(step);
            if (_citizens[index].Id < _nextCitizenToServe)
            {
                start = index + 1;
            }
        }

        var eaten = Fix.Zero;
        var taken = 0;
        var food = FoodResources[0];
        var bought = false;
        for (var offset = 0; offset < _citizens.Count; offset++)
        {
            var citizen = _citizens[(start + offset) % _citizens.Count];
            if (citizen.Hunger < mealHunger)
            {
                continue;
            }

            var share = GetMealShare(citizen);
            var needed = -(-(eaten + share)).FloorToInt();
            if (taken < needed && !TryTakeFood(out food, out bought))
            {
                _nextCitizenToServe = citizen.Id;
                return;
            }

            taken = Math.Max(taken, needed);
            eaten += share;
            citizen.Feed();
            var price = _economy.GetLocalPrice(food, _balance) * share;
            if (bought && price > Fix.Zero && citizen.TrySpendCoins(price))
            {
                AddCoins(price);
                _economy.RecordMarketIncome(price);
            }
        }
    }

    /// <summary>
    /// Hunger climbs from nothing to the cap over the hunger grace.
    /// </summary>
    private Fix GetHungerPerMinute()
    {
        return Fix.FromRatio(CitizenMaxHunger.FloorToInt() * TicksPerMinute, Math.Max(TicksPerMinute, _balance.HungerGraceTicks));
    }

    /// <summary>
    /// The hunger one food interval builds up, at which a citizen sits down to eat.
    /// </summary>
    private Fix GetMealHunger()
    {
        return Fix.Min(CitizenMaxHunger, GetHungerPerMinute() * Fix.FromInt(Math.Max(1, _balance.FoodIntervalTicks / TicksPerMinute)));
    }

    /// <summary>
    /// Takes one unit of the most plentiful food, from a market stall first (a purchase), else
    /// from the stores (a ration).
    /// </summary>
    private bool TryTakeFood(out ResourceId food, out bool bought)
    {
        food = FoodResources[0];
        bought = false;
        var best = 0;
        for (var index = 0; index < FoodResources.Length; index++)
        {
            var available = CountTownFood(FoodResources[index]);
            if (available > best)
            {
                best = available;
                food = FoodResources[index];
            }
        }

        if (best == 0)
        {
            return false;
        }

        for (var index = 0; index < _buildings.Count && !bought; index++)
        {
            bought = IsStandingMarket(_buildings[index]) && _buildings[index].TryConsume(food, 1);
        }

        if (!bought && !TryTakeStoredGoods(food, 1))
        {
            return false;
        }

        _economy.RecordConsumed(food, 1);
        return true;
    }

    /// <summary>
    /// Each job's wage is earned from the workplace's output, not drawn from the treasury (which
    /// only shows income; new money is what the price level weighs against the goods); the income
    /// tax on it goes to the treasury at the current rate, and every hut resident pays rent from
    /// their purse. A rate above the era's own makes wage earners unhappier each minute, one below
    /// it happier.
    /// </summary>
    private void PayWagesTaxesAndRent()
    {
        var townHallId = FindOptional(BuildingKind.TownHall)?.Id ?? 0;
        var taxMood = _balance.IncomeTaxRate - _incomeTaxRate;
        var rent = _balance.RentPerResidentMinute;
        for (var index = 0; index < _citizens.Count; index++)
        {
            var citizen = _citizens[index];
            var wage = citizen.WagePerMinute;
            if (citizen.WorkBuildingId != 0 && wage > Fix.Zero)
            {
                citizen.ReceiveCoins(wage);
                _economy.RecordWagesPaid(wage);
                var tax = wage * _incomeTaxRate;
                if (tax > Fix.Zero && citizen.TrySpendCoins(tax))
                {
                    AddCoins(tax);
                    _economy.RecordTaxIncome(tax);
                }

                citizen.AdjustHappiness(taxMood);
            }

            if (citizen.HomeBuildingId != townHallId && rent > Fix.Zero && citizen.TrySpendCoins(rent))
            {
                AddCoins(rent);
                _economy.RecordRentIncome(rent);
            }
        }
    }

    /// <summary>
    /// Courtiers serve the hall, so only working-age citizens outside it without a job count as
    /// unemployed. The town's stock includes the food on the market stalls, where carriers keep
    /// most of it, so the local price does not read it as scarce.
    /// </summary>
    private void EndEconomyMinute()
    {
        var stored = new int[ResourceIds.Count];
        for (var index = 0; index < stored.Length; index++)
        {
            stored[index] = CountTownFood((ResourceId)index);
        }

        var townHallId = FindOptional(BuildingKind.TownHall)?.Id ?? 0;
        var citizenMoney = Fix.Zero;
        var workers = 0;
        var unemployed = 0;
        for (var index = 0; index < _citizens.Count; index++)
        {
            var citizen = _citizens[index];
            citizenMoney += citizen.Coins;
            if (citizen.GetCohort(_balance) == SimCitizenCohort.Worker)
            {
                workers++;
                if (IsAvailableRecruit(citizen, townHallId))
                {
                    unemployed++;
                }
            }
        }

        _economy.EndMinute(_balance, TreasuryCoins, citizenMoney, stored, workers, unemployed);
    }

    /// <summary>
    /// Births need a fed and content town (average hunger and happiness gates); then each hut with
    /// room and two working-age residents has the balance's one-in-N chance of a child.
    /// </summary>
    private void TryBirths()
    {
        if (_citizens.Count == 0)
        {
            return;
        }

        var hunger = Fix.Zero;
        var happiness = Fix.Zero;
        for (var index = 0; index < _citizens.Count; index++)
        {
            hunger += _citizens[index].Hunger;
            happiness += _citizens[index].Happiness;
        }

        var count = Fix.FromInt(_citizens.Count);
        if (hunger / count > _balance.BirthMaxAverageHunger || happiness / count < _balance.BirthMinHappiness)
        {
            return;
        }

        for (var index = 0; index < _buildings.Count; index++)
        {
            var home = _buildings[index];
            if (HasImmigrationCapacity(home) && CountWorkingAgeResidents(home.Id) >= 2
                && _prng.NextInt(0, Math.Max(1, _balance.BirthChanceOneIn)) == 0)
            {
                AddCitizen(home, 0, "child", Fix.Zero, Fix.Zero, 0);
                _birthCount++;
            }
        }
    }

    private int CountWorkingAgeResidents(int homeId)
    {
        var count = 0;
        for (var index = 0; index < _citizens.Count; index++)
        {
            if (_citizens[index].HomeBuildingId == homeId && _citizens[index].GetCohort(_balance) == SimCitizenCohort.Worker)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Settlers from the countryside walk in by road, one per hut each fill interval, up to the
    /// base capacity; they need no artery, which is why an unconnected village still fills.
    /// </summary>
    private void FillHomesToBaseCapacity()
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            var home = _buildings[index];
            if (IsStandingHome(home) && IsBuildingRoadConnected(home) && CountCitizensInHome(home.Id) < GetHomeBaseCapacity(home))
            {
                AddSettler(home);
            }
        }
    }

    /// <summary>
    /// Immigrants come along the artery at the balance's interval: an unconnected town gets the
    /// unconnected multiplier of that rate (none while the artery is required and the multiplier
    /// is zero), and quality growth (food, water and jobs on top of room) multiplies it by the
    /// happiness multiplier. Each one moves into the first reachable hut with room, a watered one
    /// first.
    /// </summary>
    private void TryImmigration()
    {
        var interval = _balance.GetImmigrationIntervalTicks();
        var connected = IsTradeArteryConnected();
        if (interval == int.MaxValue || _balance.IsImmigrationBlockedByTradeArtery(connected))
        {
            return;
        }

        var rate = _balance.ImmigrationRequiresTradeArtery && !connected ? _balance.UnconnectedImmigrationMultiplier : Fix.One;
        var plainInterval = ScaleInterval(interval, rate);
        var qualityInterval = ScaleInterval(interval, rate * Fix.Max(Fix.One, _balance.ImmigrationHappinessMultiplier));
        if (Tick % plainInterval != 0 && Tick % qualityInterval != 0)
        {
            return;
        }

        var status = GetPopulationGrowthStatus();
        if (!status.CanGrow || (Tick % plainInterval != 0 && !status.QualityGrowthReady))
        {
            return;
        }

        SimBuilding? target = null;
        for (var index = 0; index < _buildings.Count; index++)
        {
            var home = _buildings[index];
            if (HasImmigrationCapacity(home) && IsBuildingRoadConnected(home) && (target == null || IsWaterCovered(home)))
            {
                target = home;
                if (IsWaterCovered(home))
                {
                    break;
                }
            }
        }

        if (target != null)
        {
            AddSettler(target);
        }
    }

    private static int ScaleInterval(int interval, Fix rate)
    {
        if (rate <= Fix.Zero)
        {
            return int.MaxValue;
        }

        return (int)Math.Max(1, Math.Min(int.MaxValue, checked((long)interval * Fix.One.Raw) / rate.Raw));
    }

    private void AddSettler(SimBuilding home)
    {
        AddCitizen(home, 0, "unemployed", Fix.Zero, _balance.StartingCitizenMoney, CreateWorkerAgeTicks());
        _immigrationCount++;
    }

    /// <summary>
    /// A citizen who leaves or dies takes any possession of their body with them.
    /// </summary>
    private void RemoveCitizenAt(int index)
    {
        if (_possession.BodyKind == PossessionBodyKind.Citizen && _possession.BodyId == _citizens[index].Id)
        {
            _possession.Release();
        }

        _citizens.RemoveAt(index);
    }

    /// <summary>
    /// Ids only grow, which keeps the citizen list in id order for FindCitizen.
    /// </summary>
    private SimCitizen AddCitizen(SimBuilding home, int workBuildingId, string professionId, Fix wagePerMinute, Fix startingCoins, int ageTicks)
    {
        var citizen = new SimCitizen(_nextCitizenId, home.Id, workBuildingId, professionId, wagePerMinute, startingCoins, ageTicks);
        _nextCitizenId++;
        _citizens.Add(citizen);
        return citizen;
    }

    /// <summary>
    /// An age drawn from the world's chance inside the working band, so seeded adults are neither
    /// children nor elders.
    /// </summary>
    private int CreateWorkerAgeTicks()
    {
        return _balance.ElderAgeTicks > _balance.ChildAgeTicks
            ? _prng.NextInt(_balance.ChildAgeTicks, _balance.ElderAgeTicks)
            : _balance.ChildAgeTicks;
    }

    private int GetTownHallCourtierCapacity(SimBuilding townHall)
    {
        return GetTownHallCourtierCapacityForLevel(townHall.Level);
    }

    private int GetTownHallCourtierCapacityForLevel(int level)
    {
        return checked(Math.Max(0, level) * _balance.TownHallCourtierCapacityPerLevel);
    }

    private int CountAssignedWorkers(int buildingId)
    {
        var count = 0;
        for (var index = 0; index < _citizens.Count; index++)
        {
            if (_citizens[index].WorkBuildingId == buildingId)
            {
                count++;
            }
        }

        return count;
    }

    private int CountCitizensInHome(int buildingId)
    {
        var count = 0;
        for (var index = 0; index < _citizens.Count; index++)
        {
            if (_citizens[index].HomeBuildingId == buildingId)
            {
                count++;
            }
        }

        return count;
    }

    private SimCitizenSnapshot[] CaptureCitizenSnapshots()
    {
        var snapshots = new SimCitizenSnapshot[_citizens.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var c = _citizens[index];
            snapshots[index] = new SimCitizenSnapshot(
                c.Id, c.HomeBuildingId, c.WorkBuildingId, c.ProfessionId, c.WagePerMinute.Raw, c.Hunger.Raw, c.Happiness.Raw,
                c.Coins.Raw, c.AgeTicks, c.ThirstTicks, c.MaxHungerTicks, c.UnhappyTicks, c.IsSick, c.SicknessTicks);
        }

        return snapshots;
    }

    private void RestoreCitizens(SimWorldSnapshot snapshot)
    {
        _citizens.Clear();
        foreach (var s in snapshot.Citizens)
        {
            _citizens.Add(new SimCitizen(
                s.Id, s.HomeBuildingId, s.WorkBuildingId, s.ProfessionId, new Fix(s.WagePerMinuteRaw), new Fix(s.HungerRaw),
                new Fix(s.HappinessRaw), new Fix(s.CoinsRaw), s.AgeTicks, s.ThirstTicks, s.MaxHungerTicks, s.UnhappyTicks, s.IsSick,
                s.SicknessTicks));
        }

        _nextCitizenId = snapshot.NextCitizenId;
        _nextCitizenToServe = snapshot.NextCitizenToServe;
        _birthCount = snapshot.BirthCount;
        _deathCount = snapshot.DeathCount;
        _immigrationCount = snapshot.ImmigrationCount;
        _emigrationCount = snapshot.EmigrationCount;
        _incomeTaxRate = new Fix(snapshot.IncomeTaxRateRaw);
        _economy.Restore(snapshot.Economy);
    }
}
