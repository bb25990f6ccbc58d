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
