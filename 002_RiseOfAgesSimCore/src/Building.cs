/*
 * Defines the fixed set of simulated resources and a per-building store that holds an amount and a
 * capacity for each one. ResourceId values double as array indexes: ResourceIds.Count sizes both
 * arrays in SimBuilding, and ToIndex guards every lookup so that no value outside 0..Count-1
 * reaches them. ResourceIds also converts between resources and lowercase CSV ids in both
 * directions. SimBuilding keeps two limits on stock, a total StorageCapacity and a capacity per
 * resource. It also tracks need visits, fire and sickness risk counters, and the burning and
 * ruined states, and it clears stock when fire starts or the building becomes a ruin.
 */
using System;

namespace RiseOfAges.SimCore;

/// <summary>
/// Simulation-side resource identifiers.
/// </summary>
public enum ResourceId
{
    /// <summary>
    /// Members are numbered from zero in order, and that number is the inventory slot index.
    /// Reordering members therefore changes which resource each slot of an inventory or capacity
    /// array stands for.
    /// </summary>
    Water,
    Wheat,
    Flour,
    Bread,
    Meat,
    Berries,
    Wood,
    Stone,
    Tools,
    Copper,
    Bronze,
    Tin,
    BronzeTools,
    Clay,
    Pottery,
    Iron,
    Coal,
    Steel,
    SteelTools,
    Flax,
    Cloth,
    MachineParts,
    Machines,
    Appliances,
    Oil,
    Fuel,
    Plastics,
    Electricity,
    Electronics,
    Silicon,
    Chips,
    Data,
    AiCore,
    Spacecraft,
    // Resources the client lists that no recipe makes yet; they hold inventory slots like the rest.
    Fish,
    Honey,
    Furs,
    Leather,
    Rope,
    Bricks,
    Pitch,
    Gold,
    Salt,
    Concrete,
    Glass,
    Gasoline,
    Chemicals,
    Aluminium,
    Components,
    Wire,
    Weapons,
    Ore,
    Coke,
    BuildPlan,
    FoodAle,
    Bandages,
    // Client names of the resources above (README, "Client names in SimCore"). They come last,
    // so no member after them is numbered from an alias.
    AiCores = AiCore,
    Clothing = Cloth,
    CookingFuel = Wood,
    DataPackets = Data,
    ElectricPower = Electricity,
    Food = Bread,
    FoodBread = Bread,
    Grain = Wheat,
    Instruments = Appliances,
    Linen = Cloth,
    Machinery = Machines,
    MechanicalParts = MachineParts,
    Planks = Wood,
    Plastic = Plastics,
    PlasticGoods = Plastics,
    SpaceModule = Spacecraft,
    SpaceModules = Spacecraft,
    StoneGoods = Stone,
}

/// <summary>
/// Count must equal the number of non-alias members: the 56 members Water through Bandages take the
/// values 0 to 55. A new resource has to go before the aliases, raise Count, and get a case in both
/// ToCsvId and TryFromCsvId, or ToIndex will reject it.
/// </summary>
public static class ResourceIds
{
    /// <summary>
    /// Number of simulated resource ids.
    /// </summary>
    public static int Count => 56;

    /// <summary>
    /// Size of the era-one legacy inventory layout.
    /// </summary>
    public static int LegacyEraOneCount => 9;

    public static int LegacyEraOneHashCount => 11;

    public static int LegacyEraThreeHashCount => 21;

    public static int LegacyEraFourHashCount => 24;

    /// <summary>
    /// Any int can be cast to ResourceId, so this range check keeps out-of-range values away from
    /// the inventory arrays. For example, (ResourceId)56 or (ResourceId)(-1) throws
    /// ArgumentOutOfRangeException here instead of IndexOutOfRangeException later.
    /// </summary>
    public static int ToIndex(ResourceId resource)
    {
        var index = (int)resource;
        if (index < 0 || index >= Count)
        {
            throw new ArgumentOutOfRangeException(nameof(resource), resource, "Resource id is outside the fixed inventory table.");
        }

        return index;
    }

    /// <summary>
    /// The CSV id for a resource.
    /// </summary>
    public static string ToCsvId(ResourceId resource)
    {
        // Only non-alias members have arms, and an alias matches its target's arm because the
        // values are equal. A value with no member, such as one cast from an out-of-range int,
        // falls to the throwing arm.
        return resource switch
        {
            ResourceId.Water => "water",
            ResourceId.Wheat => "wheat",
            ResourceId.Flour => "flour",
            ResourceId.Bread => "bread",
            ResourceId.Meat => "meat",
            ResourceId.Berries => "berries",
            ResourceId.Wood => "wood",
            ResourceId.Stone => "stone",
            ResourceId.Tools => "tools",
            ResourceId.Copper => "copper",
            ResourceId.Bronze => "bronze",
            ResourceId.Tin => "tin",
            ResourceId.BronzeTools => "bronze_tools",
            ResourceId.Clay => "clay",
            ResourceId.Pottery => "pottery",
            ResourceId.Iron => "iron",
            ResourceId.Coal => "coal",
            ResourceId.Steel => "steel",
            ResourceId.SteelTools => "steel_tools",
            ResourceId.Flax => "flax",
            ResourceId.Cloth => "cloth",
            ResourceId.MachineParts => "machine_parts",
            ResourceId.Machines => "machines",
            ResourceId.Appliances => "appliances",
            ResourceId.Oil => "oil",
            ResourceId.Fuel => "fuel",
            ResourceId.Plastics => "plastics",
            ResourceId.Electricity => "electricity",
            ResourceId.Electronics => "electronics",
            ResourceId.Silicon => "silicon",
            ResourceId.Chips => "chips",
            ResourceId.Data => "data",
            ResourceId.AiCore => "ai_core",
            ResourceId.Spacecraft => "spacecraft",
            ResourceId.Fish => "fish",
            ResourceId.Honey => "honey",
            ResourceId.Furs => "furs",
            ResourceId.Leather => "leather",
            ResourceId.Rope => "rope",
            ResourceId.Bricks => "bricks",
            ResourceId.Pitch => "pitch",
            ResourceId.Gold => "gold",
            ResourceId.Salt => "salt",
            ResourceId.Concrete => "concrete",
            ResourceId.Glass => "glass",
            ResourceId.Gasoline => "gasoline",
            ResourceId.Chemicals => "chemicals",
            ResourceId.Aluminium => "aluminium",
            ResourceId.Components => "components",
            ResourceId.Wire => "wire",
            ResourceId.Weapons => "weapons",
            ResourceId.Ore => "ore",
            ResourceId.Coke => "coke",
            ResourceId.BuildPlan => "build_plan",
            ResourceId.FoodAle => "food_ale",
            ResourceId.Bandages => "bandages",
            _ => throw new ArgumentOutOfRangeException(nameof(resource), resource, "Resource id has no CSV mapping."),
        };
    }

    /// <summary>
    /// Resolves a CSV id to its resource, or false when the id is unknown.
    /// </summary>
    public static bool TryFromCsvId(string? csvId, out ResourceId resource)
    {
        // Matching is exact and case-sensitive, so "Wood" and " wood" are rejected. Only canonical
        // ids are accepted, not alias names such as "grain", and a null id falls to the default
        // case.
        switch (csvId)
        {
            case "water": resource = ResourceId.Water; return true;
            case "wheat": resource = ResourceId.Wheat; return true;
            case "flour": resource = ResourceId.Flour; return true;
            case "bread": resource = ResourceId.Bread; return true;
            case "meat": resource = ResourceId.Meat; return true;
            case "berries": resource = ResourceId.Berries; return true;
            case "wood": resource = ResourceId.Wood; return true;
            case "stone": resource = ResourceId.Stone; return true;
            case "tools": resource = ResourceId.Tools; return true;
            case "copper": resource = ResourceId.Copper; return true;
            case "bronze": resource = ResourceId.Bronze; return true;
            case "tin": resource = ResourceId.Tin; return true;
            case "bronze_tools": resource = ResourceId.BronzeTools; return true;
            case "clay": resource = ResourceId.Clay; return true;
            case "pottery": resource = ResourceId.Pottery; return true;
            case "iron": resource = ResourceId.Iron; return true;
            case "coal": resource = ResourceId.Coal; return true;
            case "steel": resource = ResourceId.Steel; return true;
            case "steel_tools": resource = ResourceId.SteelTools; return true;
            case "flax": resource = ResourceId.Flax; return true;
            case "cloth": resource = ResourceId.Cloth; return true;
            case "machine_parts": resource = ResourceId.MachineParts; return true;
            case "machines": resource = ResourceId.Machines; return true;
            case "appliances": resource = ResourceId.Appliances; return true;
            case "oil": resource = ResourceId.Oil; return true;
            case "fuel": resource = ResourceId.Fuel; return true;
            case "plastics": resource = ResourceId.Plastics; return true;
            case "electricity": resource = ResourceId.Electricity; return true;
            case "electronics": resource = ResourceId.Electronics; return true;
            case "silicon": resource = ResourceId.Silicon; return true;
            case "chips": resource = ResourceId.Chips; return true;
            case "data": resource = ResourceId.Data; return true;
            case "ai_core": resource = ResourceId.AiCore; return true;
            case "spacecraft": resource = ResourceId.Spacecraft; return true;
            case "fish": resource = ResourceId.Fish; return true;
            case "honey": resource = ResourceId.Honey; return true;
            case "furs": resource = ResourceId.Furs; return true;
            case "leather": resource = ResourceId.Leather; return true;
            case "rope": resource = ResourceId.Rope; return true;
            case "bricks": resource = ResourceId.Bricks; return true;
            case "pitch": resource = ResourceId.Pitch; return true;
            case "gold": resource = ResourceId.Gold; return true;
            case "salt": resource = ResourceId.Salt; return true;
            case "concrete": resource = ResourceId.Concrete; return true;
            case "glass": resource = ResourceId.Glass; return true;
            case "gasoline": resource = ResourceId.Gasoline; return true;
            case "chemicals": resource = ResourceId.Chemicals; return true;
            case "aluminium": resource = ResourceId.Aluminium; return true;
            case "components": resource = ResourceId.Components; return true;
            case "wire": resource = ResourceId.Wire; return true;
            case "weapons": resource = ResourceId.Weapons; return true;
            case "ore": resource = ResourceId.Ore; return true;
            case "coke": resource = ResourceId.Coke; return true;
            case "build_plan": resource = ResourceId.BuildPlan; return true;
            case "food_ale": resource = ResourceId.FoodAle; return true;
            case "bandages": resource = ResourceId.Bandages; return true;
            // The out parameter must be assigned on every path, so a failed lookup sets Water;
            // callers must check the return value, not the resource.
            default: resource = ResourceId.Water; return false;
        }
    }
}

/// <summary>
/// Every mutator here keeps two invariants: each stored amount lies between 0 and its per-resource
/// capacity, and the sum of all amounts is at most StorageCapacity. After construction, capacities
/// can only grow.
/// </summary>
public sealed class SimBuilding
{
    /// <summary>
    /// Both arrays are indexed through ResourceIds.ToIndex and have exactly ResourceIds.Count
    /// slots. They are never replaced, only written in place.
    /// </summary>
    private readonly int[] _inventory = new int[ResourceIds.Count];
    private readonly int[] _resourceStorageCapacities = new int[ResourceIds.Count];

    /// <summary>
    /// Builds a new, empty building: inventory starts at zero, Priority at Normal and Status at
    /// Working. Level and WorkerSlots are stored without checks.
    /// </summary>
    public SimBuilding(
        int id,
        BuildingKind kind,
        Int2 position,
        int level,
        int workerSlots,
        int storageCapacity,
        int[] resourceStorageCapacities,
        int fireRiskLimitTicks,
        int sicknessRiskLimitTicks)
    {
        // Only the total is checked here; RestoreResourceStorageCapacities then checks each
        // per-resource capacity against it.
        if (storageCapacity < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(storageCapacity));
        }
        if (resourceStorageCapacities.Length != ResourceIds.Count)
        {
            throw new ArgumentException("Resource capacity length does not match resource count.", nameof(resourceStorageCapacities));
        }

        Id = id;
        Kind = kind;
        Position = position;
        Level = level;
        WorkerSlots = workerSlots;
        // StorageCapacity must be assigned before RestoreResourceStorageCapacities runs, because
        // each per-resource capacity is compared with it. If that call ran earlier, the comparison
        // would be against zero and any positive capacity would be rejected.
        StorageCapacity = storageCapacity;
        FireRiskLimitTicks = fireRiskLimitTicks;
        SicknessRiskLimitTicks = sicknessRiskLimitTicks;
        Priority = SimBuildingPriority.Normal;
        Status = SimBuildingStatus.Working;
        RestoreResourceStorageCapacities(resourceStorageCapacities);
    }

    /// <summary>
    /// Rebuilds a building from saved state. The chained constructor first validates and sets the
    /// capacities, and these assignments then overwrite the Normal and Working defaults. The
    /// inventory is restored last because RestoreInventory checks every amount against the
    /// capacities already set. Tick and counter values are stored as given, without range checks.
    /// </summary>
    internal SimBuilding(
        int id,
        BuildingKind kind,
        Int2 position,
        int level,
        int workerSlots,
        int storageCapacity,
        int[] resourceStorageCapacities,
        SimBuildingPriority priority,
        SimBuildingStatus status,
        int[] inventory,
        int lastWaterTick,
        int lastBreadTick,
        int lastBerriesTick,
        int lastMeatTick,
        int lastHealerTick,
        int lastFirewatchTick,
        int needsSatisfiedTicks,
        int needsFailedTicks,
        int fireRiskTicks,
        int sicknessRiskTicks,
        bool isBurning,
        bool isRuined,
        int burningTicks,
        int fireRiskLimitTicks,
        int sicknessRiskLimitTicks)
        : this(
            id,
            kind,
            position,
            level,
            workerSlots,
            storageCapacity,
            resourceStorageCapacities,
            fireRiskLimitTicks,
            sicknessRiskLimitTicks)
    {
        Priority = priority;
        Status = status;
        LastWaterTick = lastWaterTick;
        LastBreadTick = lastBreadTick;
        LastBerriesTick = lastBerriesTick;
        LastMeatTick = lastMeatTick;
        LastHealerTick = lastHealerTick;
        LastFirewatchTick = lastFirewatchTick;
        NeedsSatisfiedTicks = needsSatisfiedTicks;
        NeedsFailedTicks = needsFailedTicks;
        FireRiskTicks = fireRiskTicks;
        SicknessRiskTicks = sicknessRiskTicks;
        IsBurning = isBurning;
        IsRuined = isRuined;
        BurningTicks = burningTicks;
        RestoreInventory(inventory);
    }

    public int Id { get; }
    public BuildingKind Kind { get; }
    public Int2 Position { get; }
    public int Level { get; private set; }
    public int WorkerSlots { get; private set; }
    public int StorageCapacity { get; private set; }
    public SimBuildingPriority Priority { get; private set; }
    public SimBuildingStatus Status { get; private set; }
    public int LastWaterTick { get; private set; }
    public int LastBreadTick { get; private set; }
    public int LastBerriesTick { get; private set; }
    public int LastMeatTick { get; private set; }
    public int LastHealerTick { get; private set; }
    public int LastFirewatchTick { get; private set; }
    public int NeedsSatisfiedTicks { get; private set; }
    public int NeedsFailedTicks { get; private set; }
    public int FireRiskTicks { get; private set; }
    public int SicknessRiskTicks { get; private set; }
    public int BurningTicks { get; private set; }
    public int FireRiskLimitTicks { get; }
    public int SicknessRiskLimitTicks { get; }
    public bool IsBurning { get; private set; }
    public bool IsRuined { get; private set; }

    /// <summary>
    /// Recomputed on every read by summing all slots, so its cost grows with ResourceIds.Count. The
    /// checked addition makes an overflowing sum throw OverflowException instead of wrapping to a
    /// negative number.
    /// </summary>
    public int UsedStorage
    {
        get
        {
            var used = 0;
            foreach (var amount in _inventory)
            {
                used = checked(used + amount);
            }

            return used;
        }
    }

    /// <summary>
    /// With valid stock this ranges from 0 to StorageCapacity.
    /// </summary>
    public int FreeStorage => StorageCapacity - UsedStorage;

    /// <summary>
    /// Gives per-resource room only and ignores the shared total. The real room for an add is the
    /// smaller of this value and FreeStorage, which is what CanAdd checks.
    /// </summary>
    public int FreeStorageFor(ResourceId resource)
    {
        return _resourceStorageCapacities[ResourceIds.ToIndex(resource)] - Get(resource);
    }

    public int GetResourceStorageCapacity(ResourceId resource)
    {
        return _resourceStorageCapacities[ResourceIds.ToIndex(resource)];
    }

    public int Get(ResourceId resource)
    {
        return _inventory[ResourceIds.ToIndex(resource)];
    }

    /// <summary>
    /// Both limits must hold. Example: StorageCapacity 100 with 90 used, and a Wood capacity of 50
    /// holding 20. FreeStorage is 10 and FreeStorageFor(Wood) is 30, so CanAdd(Wood, 15) is false
    /// and CanAdd(Wood, 10) is true. A zero amount passes while stock is valid.
    /// </summary>
    public bool CanAdd(ResourceId resource, int amount)
    {
        if (amount < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(amount));
        }

        return amount <= FreeStorage && amount <= FreeStorageFor(resource);
    }

    /// <summary>
    /// Returns false and leaves stock unchanged when the amount does not fit. A negative amount
    /// still throws, through CanAdd.
    /// </summary>
    public bool TryAdd(ResourceId resource, int amount)
    {
        if (!CanAdd(resource, amount))
        {
            return false;
        }

        // Once CanAdd has passed, the new amount is at most the per-resource capacity, so the
        // checked addition cannot overflow here.
        _inventory[ResourceIds.ToIndex(resource)] = checked(Get(resource) + amount);
        return true;
    }

    /// <summary>
    /// Throwing form of TryAdd: an amount that does not fit becomes an InvalidOperationException
    /// instead of a false result.
    /// </summary>
    public void Add(ResourceId resource, int amount)
    {
        if (amount < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(amount));
        }

        if (!TryAdd(resource, amount))
        {
            throw new InvalidOperationException($"Building {Id} cannot store {amount} {resource}.");
        }
    }

    /// <summary>
    /// All-or-nothing: if the slot holds less than the amount, nothing is taken and false is
    /// returned. With 7 Flour, TryConsume(Flour, 10) leaves 7 and returns false, while
    /// TryConsume(Flour, 7) leaves 0. Taking stock away can never break a capacity limit, so no
    /// capacity check is needed.
    /// </summary>
    public bool TryConsume(ResourceId resource, int amount)
    {
        if (amount < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(amount));
        }

        var index = ResourceIds.ToIndex(resource);
        if (_inventory[index] < amount)
        {
            return false;
        }

        _inventory[index] -= amount;
        return true;
    }

    public void SetStatus(SimBuildingStatus status)
    {
        Status = status;
    }

    public void SetPriority(SimBuildingPriority priority)
    {
        Priority = priority;
    }

    /// <summary>
    /// Raises only the level; worker slots and capacities stay as they are, and no bound is
    /// checked.
    /// </summary>
    public void Upgrade()
    {
        Level += 1;
    }

    /// <summary>
    /// Levels up and grows storage in one call. A negative worker count is stored as 0. The new
    /// totals go through ExpandStorage, so the total may not shrink and no per-resource capacity
    /// goes down.
    /// </summary>
    public void Upgrade(int workerSlots, int storageCapacity, int[] resourceStorageCapacities)
    {
        Level += 1;
        WorkerSlots = Math.Max(0, workerSlots);
        ExpandStorage(storageCapacity, resourceStorageCapacities);
    }

    /// <summary>
    /// Sets the level directly; values below 1 throw, so levels start at 1.
    /// </summary>
    public void SetLevel(int level)
    {
        if (level < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(level));
        }

        Level = level;
    }

    public void MarkWaterVisit(int tick)
    {
        LastWaterTick = tick;
    }

    /// <summary>
    /// Only Bread, Berries and Meat have a timestamp, and any other resource is ignored without
    /// error. Aliases equal to Bread, such as Food and FoodBread, update LastBreadTick.
    /// </summary>
    public void MarkFoodVisit(ResourceId resource, int tick)
    {
        switch (resource)
        {
            case ResourceId.Bread:
                LastBreadTick = tick;
                break;
            case ResourceId.Berries:
                LastBerriesTick = tick;
                break;
            case ResourceId.Meat:
                LastMeatTick = tick;
                break;
        }
    }

    /// <summary>
    /// A healer visit also resets the sickness counter, the same reset that TickRisks applies when
    /// healer coverage is present.
    /// </summary>
    public void MarkHealerVisit(int tick)
    {
        LastHealerTick = tick;
        SicknessRiskTicks = 0;
    }

    /// <summary>
    /// A firewatch visit resets the fire counter in the same way that firewatch coverage does in
    /// TickRisks.
    /// </summary>
    public void MarkFirewatchVisit(int tick)
    {
        LastFirewatchTick = tick;
        FireRiskTicks = 0;
    }

    /// <summary>
    /// Stores both counters as given; nothing here derives or checks them.
    /// </summary>
    public void SetNeedCounters(int satisfiedTicks, int failedTicks)
    {
        NeedsSatisfiedTicks = satisfiedTicks;
        NeedsFailedTicks = failedTicks;
    }

    /// <summary>
    /// Advances risk by one tick. A ruin changes nothing. While the building burns, only
    /// BurningTicks grows and both risk counters stay frozen. Otherwise each counter is reset to 0
    /// by its coverage or grows by 1: FireRiskTicks 5 with no firewatch becomes 6, and with
    /// firewatch becomes 0.
    /// </summary>
    public void TickRisks(bool hasFirewatchCoverage, bool hasHealerCoverage)
    {
        if (IsRuined)
        {
            return;
        }

        if (IsBurning)
        {
            BurningTicks = checked(BurningTicks + 1);
            return;
        }

        FireRiskTicks = hasFirewatchCoverage ? 0 : checked(FireRiskTicks + 1);
        SicknessRiskTicks = hasHealerCoverage ? 0 : checked(SicknessRiskTicks + 1);
    }

    /// <summary>
    /// Fire destroys all stock at once, while capacities, level and the risk counters are kept.
    /// BurningTicks restarts at 0, so it counts the ticks since this fire began.
    /// </summary>
    public void StartBurning()
    {
        IsBurning = true;
        BurningTicks = 0;
        ClearInventory();
    }

    /// <summary>
    /// After this call TickRisks does nothing. Burning stops, stock is cleared again, and
    /// capacities stay as they were.
    /// </summary>
    public void BecomeRuin()
    {
        IsBurning = false;
        IsRuined = true;
        BurningTicks = 0;
        ClearInventory();
    }

    /// <summary>
    /// Returns a new array, so the caller can change or keep it without touching the building's
    /// stock.
    /// </summary>
    internal int[] CopyInventory()
    {
        var inventory = new int[ResourceIds.Count];
        Array.Copy(_inventory, inventory, inventory.Length);
        return inventory;
    }

    /// <summary>
    /// Returns a new array in the same way as CopyInventory, detached from the building's
    /// capacities.
    /// </summary>
    internal int[] CopyResourceStorageCapacities()
    {
        var capacities = new int[ResourceIds.Count];
        Array.Copy(_resourceStorageCapacities, capacities, capacities.Length);
        return capacities;
    }

    /// <summary>
    /// Keeps the current total and only raises per-resource capacities; each new value must still
    /// be at most StorageCapacity.
    /// </summary>
    internal void ExpandStorageCapacities(int[] resourceStorageCapacities)
    {
        ExpandStorage(StorageCapacity, resourceStorageCapacities);
    }

    /// <summary>
    /// Each new capacity is checked against the new total, not the old one. A value lower than the
    /// current capacity is accepted but ignored, because only raises are written: with Wood at 40,
    /// passing 30 keeps 40 and passing 60 sets 60. Kept capacities stay within the total because
    /// the total may not shrink.
    /// </summary>
    private void ExpandStorage(int storageCapacity, int[] resourceStorageCapacities)
    {
        if (storageCapacity < StorageCapacity)
        {
            throw new ArgumentOutOfRangeException(nameof(storageCapacity));
        }
        if (resourceStorageCapacities.Length != ResourceIds.Count)
        {
            throw new ArgumentException("Resource capacity length does not match resource count.", nameof(resourceStorageCapacities));
        }

        for (var index = 0; index < resourceStorageCapacities.Length; index++)
        {
            if (resourceStorageCapacities[index] < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(resourceStorageCapacities));
            }

            if (resourceStorageCapacities[index] > storageCapacity)
            {
                throw new InvalidOperationException($"Building {Id} {(ResourceId)index} capacity exceeds total storage capacity.");
            }

            if (resourceStorageCapacities[index] > _resourceStorageCapacities[index])
            {
                _resourceStorageCapacities[index] = resourceStorageCapacities[index];
            }
        }

        // The total is assigned after the loop, so every per-resource check above ran against the
        // requested value.
        StorageCapacity = storageCapacity;
    }

    /// <summary>
    /// Called only from the constructor, after the length check. Unlike ExpandStorage, it copies
    /// every value outright instead of keeping the larger one.
    /// </summary>
    private void RestoreResourceStorageCapacities(int[] resourceStorageCapacities)
    {
        for (var index = 0; index < resourceStorageCapacities.Length; index++)
        {
            if (resourceStorageCapacities[index] < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(resourceStorageCapacities));
            }

            if (resourceStorageCapacities[index] > StorageCapacity)
            {
                throw new InvalidOperationException($"Building {Id} {(ResourceId)index} capacity exceeds total storage capacity.");
            }
        }

        Array.Copy(resourceStorageCapacities, _resourceStorageCapacities, _resourceStorageCapacities.Length);
    }

    /// <summary>
    /// Validates the whole array before copying any of it, so a rejected inventory leaves the stock
    /// untouched. Example: with a total of 100 and capacities of Wood 50 and Stone 80, an inventory
    /// of Wood 40 and Stone 70 passes each slot check, then fails on the sum of 110.
    /// </summary>
    private void RestoreInventory(int[] inventory)
    {
        if (inventory.Length != ResourceIds.Count)
        {
            throw new ArgumentException("Inventory length does not match resource count.", nameof(inventory));
        }

        var total = 0;
        for (var index = 0; index < inventory.Length; index++)
        {
            if (inventory[index] < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(inventory));
            }

            total = checked(total + inventory[index]);
            if (inventory[index] > _resourceStorageCapacities[index])
            {
                throw new InvalidOperationException($"Building {Id} inventory exceeds {(ResourceId)index} capacity.");
            }
        }

        if (total > StorageCapacity)
        {
            throw new InvalidOperationException($"Building {Id} inventory exceeds storage capacity.");
        }

        Array.Copy(inventory, _inventory, _inventory.Length);
    }

    /// <summary>
    /// Zeros each slot in place; the readonly array itself is kept.
    /// </summary>
    private void ClearInventory()
    {
        for (var index = 0; index < _inventory.Length; index++)
        {
            _inventory[index] = 0;
        }
    }
}
