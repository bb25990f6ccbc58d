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

    public int HousingCapacity
    {
        get
        {
            // PENDING(issue 6)
            return 0;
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

    public string GetHomeCapacityWaitText(int buildingId)
    {
        // PENDING(issue 6)
        return string.Empty;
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

    public int GetAvailableRecruitCount()
    {
        // PENDING(issue 6)
        return 0;
    }

    private void TickCitizens()
    {
        // PENDING(issue 6)
    }

    private bool ApplySetTaxRate(SimCommand command)
    {
        // PENDING(issue 6)
        return false;
    }

    private bool HasImmigrationCapacity(SimBuilding home)
    {
        // PENDING(issue 6)
        return false;
    }

    private bool HasFoodForGrowth()
    {
        // PENDING(issue 6)
        return false;
    }

    private bool TryFindVacancy(out int workBuildingId, out string professionId)
    {
        // PENDING(issue 6)
        workBuildingId = 0;
        professionId = string.Empty;
        return false;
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
