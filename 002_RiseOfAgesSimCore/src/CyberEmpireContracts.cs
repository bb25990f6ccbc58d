/*
 * Shared contracts for the simulation's city and world layers: building kinds, hero equipment
 * slots, possession body and action kinds, and point-of-interest, service and battle kinds. They
 * also hold immutable snapshots of a hero, a possession, an expedition, a world node, a route and
 * a point of interest. Each snapshot constructor copies its arguments into get-only properties and
 * swaps null strings and arrays for empty ones, so readers need no null checks. Many enums give
 * one number several names. Code that compares values, such as SimWorld's kind checks, treats all
 * names of a number as the same member.
 */
using System;

namespace RiseOfAges.SimCore;

/// <summary>
/// Three branches numbered 0 to 2; a zeroed value reads as Economy.
/// </summary>
public enum CyberUpgradeBranch
{
    Economy = 0,
    Warfare = 1,
    Influence = 2
}

/// <summary>
/// Each kind is stored by its explicit number, so a new kind needs a number no other member uses;
/// reusing one would make it an alias instead. SimWorld's home, market, healer and firewatch checks
/// compare Kind against one value, so every alias of that value passes them.
/// </summary>
public enum BuildingKind
{
    /// <summary>
    /// The zero kind, so a zeroed or unset BuildingKind reads as TownHall.
    /// </summary>
    TownHall = 0,
    /// <summary>
    /// The only kind SimWorld houses settlers in. House, HouseHut, HouseLink and Shack are the same
    /// number 1, so they count as homes too.
    /// </summary>
    Hut = 1,
    Storage = 2,
    ForagerCamp = 3,
    Field = 4,
    Mill = 5,
    Bakery = 6,
    Market = 7,
    Well = 8,
    FirewatchPost = 9,
    HealerHut = 10,
    Road = 11,
    Toolmaker = 12,
    StonePit = 13,
    BronzeSmelter = 14,
    CopperMine = 15,
    Barracks = 16,
    Woodcutter = 17,
    TinMine = 18,
    ClayPit = 19,
    PotteryWorkshop = 20,
    IronMine = 21,
    CoalMine = 22,
    SteelForge = 23,
    FlaxField = 24,
    Weaver = 25,
    Wall = 26,
    WatchTower = 27,
    HeroBase = 28,
    PartsWorkshop = 29,
    MachineFactory = 30,
    ApplianceWorkshop = 31,
    OilWell = 32,
    Refinery = 33,
    PowerPlant = 34,
    ElectronicsFactory = 35,
    SiliconMine = 36,
    ChipFab = 37,
    DataCenter = 38,
    AiCore = 39,
    Spaceport = 40,
    Kitchen = 41,
    // Kinds the client names that no era builds: they never unlock, and appending them keeps
    // every stored number.
    ArcheryRangeUnit = 42,
    Armory = 43,
    BarracksUnit = 44,
    BeeCreek = 45,
    BerryPatch = 46,
    Blacksmith = 47,
    BlacksmithWorkshop = 48,
    Bridge = 49,
    BronzeMine = 50,
    Bunker = 51,
    Campfire = 52,
    Campsite = 53,
    Castle = 54,
    Chapel = 55,
    ClothingShop = 56,
    CoalBoiler = 57,
    CoalBurner = 58,
    ConstructionSite = 59,
    Craft = 60,
    CraftsConventionUnit = 61,
    DeepMine = 62,
    DeerPasture = 63,
    Digsite = 64,
    Dock = 65,
    DocksUnit = 66,
    Empty = 67,
    EnginberyHall = 68,
    Farmstead = 69,
    FineForge = 70,
    Fish = 71,
    FishingNet = 72,
    FluxGenerator = 73,
    Foundry = 74,
    Generator = 75,
    GoldMine = 76,
    Granary = 77,
    GranaryPost = 78,
    GrindstoneWorkshop = 79,
    GunpowderWorkshop = 80,
    HerbGarden = 81,
    HideoutOffice = 82,
    HunterHut = 83,
    HuntingLodge = 84,
    HutHouse = 85,
    InkPress = 86,
    IridiumMine = 87,
    JewelerWorkshop = 88,
    Kiln = 89,
    KnowledgeAlcove = 90,
    LathePit = 91,
    LeatherShop = 92,
    MasterHouse = 93,
    MedicineStill = 94,
    MilitiaHall = 95,
    Mine = 96,
    Mint = 97,
    NomadTent = 98,
    OreHouse = 99,
    OreWorksite = 100,
    RadioAmplifier = 101,
    RefugeeLodge = 102,
    Sawmill = 103,
    Sawpit = 104,
    School = 105,
    SchoolOfArtsUnit = 106,
    SchoolOfDomainsUnit = 107,
    SchoolOfSciencesUnit = 108,
    SchoolOfStudiesUnit = 109,
    SchoolOfTheologyUnit = 110,
    SealingHouse = 111,
    Shipyard = 112,
    SignalRelay = 113,
    Stable = 114,
    StableUnit = 115,
    SteamEngine = 116,
    StoneCutterWorkshop = 117,
    StorageHouse = 118,
    Tavern = 119,
    Temple = 120,
    TrainingYard = 121,
    TrappingLodge = 122,
    University = 123,
    Vineyard = 124,
    Warehouse = 125,
    WatchPost = 126,
    WaterDitch = 127,
    WeaponWorkshop = 128,
    WirelessTower = 129,
    WireMill = 130,
    WorkshopAssembler = 131,
    // Client names of the kinds above (README, "Client names in SimCore").
    AlloyWorks = IronMine,
    BakeryWorkshop = Bakery,
    BattlescarFoundry = SteelForge,
    BreadBakery = Bakery,
    Brickworks = StonePit,
    Bronze = BronzeSmelter,
    BronzeForge = BronzeSmelter,
    BronzeFoundry = BronzeSmelter,
    CanningHouse = Refinery,
    CastingHouse = PotteryWorkshop,
    ChemistryWorkshop = ApplianceWorkshop,
    ChipFabrication = ChipFab,
    ChipFactory = ChipFab,
    ClockShed = ElectronicsFactory,
    ClockworkStudio = ChipFab,
    CoalPit = CoalMine,
    CompoundShed = PowerPlant,
    CopperFinery = PartsWorkshop,
    CopperZincWorks = TinMine,
    /// <summary>
    /// Several client names fold onto one kind: Farm, FarmHouse, FarmPlot, Fields and WheatField
    /// are all Field (4).
    /// </summary>
    Farm = Field,
    FarmHouse = Field,
    FarmPlot = Field,
    Fields = Field,
    FireBrigade = FirewatchPost,
    FireHouse = FirewatchPost,
    Firehouse = FirewatchPost,
    FireStation = FirewatchPost,
    Forager = ForagerCamp,
    Forge = SteelForge,
    ForgeShed = BronzeSmelter,
    GateTower = WatchTower,
    Gather = ForagerCamp,
    Gatherer = ForagerCamp,
    GauntStoneworks = CopperMine,
    Healer = HealerHut,
    Hearthhouse = Bakery,
    HeroHall = HeroBase,
    HeroHQ = HeroBase,
    Hospital = HealerHut,
    House = Hut,
    HouseHut = Hut,
    HouseLink = Hut,
    IndexHouse = AiCore,
    InstrumentShop = ApplianceWorkshop,
    InstrumentWorkshop = ApplianceWorkshop,
    IronOreMine = IronMine,
    IronsmithForge = SteelForge,
    IronSource = IronMine,
    JumpPad = Spaceport,
    KilnSmokehouse = PotteryWorkshop,
    KilnWorks = ClayPit,
    LinenField = FlaxField,
    LinenShed = FlaxField,
    LogCamp = Woodcutter,
    Loom = Weaver,
    Lumber = Woodcutter,
    LumberCamp = Woodcutter,
    Lumberjack = Woodcutter,
    Lumberyard = Woodcutter,
    MarigoldScullery = Weaver,
    Marketplace = Market,
    MechanicalWorkshop = PartsWorkshop,
    MedicHouse = HealerHut,
    MintStudy = CoalMine,
    MonitorNode = DataCenter,
    OilDerrick = OilWell,
    OilPump = OilWell,
    Palisade = Wall,
    Potter = PotteryWorkshop,
    Pottery = PotteryWorkshop,
    PotteryKiln = PotteryWorkshop,
    Quarry = StonePit,
    RiverMill = Mill,
    RopeyardWorkshop = Toolmaker,
    Shack = Hut,
    SkyDriveBench = OilWell,
    Smelter = BronzeSmelter,
    SpaceportGate = Spaceport,
    Steel = SteelForge,
    SteelSmelter = SteelForge,
    Steelworks = SteelForge,
    StoneCutter = StonePit,
    Stonecutter = StonePit,
    StoneMine = StonePit,
    StoneQuarry = StonePit,
    Storehouse = Storage,
    TeaGardenLodge = FlaxField,
    ThermalPlant = PowerPlant,
    ToolShop = Toolmaker,
    Toolsmith = Toolmaker,
    ToolWorkshop = Toolmaker,
    Tower = WatchTower,
    /// <summary>
    /// TownCenter and Townhall are 0, the same as TownHall, so they are also the zero value.
    /// </summary>
    TownCenter = TownHall,
    Townhall = TownHall,
    VerdantGristmill = SiliconMine,
    WallSegment = Wall,
    Watchtower = WatchTower,
    WaterMill = Mill,
    WheatField = Field,
    WindMill = Mill,
    Windmill = Mill,
    WoodCutter = Woodcutter,
    Woodshed = Woodcutter,
    Workshop = Toolmaker,
    ZincStampingShed = MachineFactory
}

/// <summary>
/// Hero state at one moment, with every field after recoveryUntilTick optional. A caller that
/// passes only the first ten arguments gets hero id 1, not fallen, no station, no items, no ability
/// points and no learned or active ability.
/// </summary>
public sealed class SimHeroSnapshot
{
    public SimHeroSnapshot(
        Int2 position,
        Int2 targetPosition,
        int moveStartTick,
        int moveDurationTicks,
        int level,
        int experience,
        int health,
        int attack,
        int defense,
        int recoveryUntilTick,
        int id = 1,
        bool isFallen = false,
        int reviveCooldownUntilTick = 0,
        string weaponItemId = "",
        string armorItemId = "",
        Int2 stationPosition = default,
        bool hasStation = false,
        string accessoryItemId = "",
        int abilityPoints = 0,
        string[]? learnedAbilityIds = null,
        string activeAbilityId = "",
        int activeAbilityCooldownUntilTick = 0)
    {
        Id = id;
        Position = position;
        TargetPosition = targetPosition;
        MoveStartTick = moveStartTick;
        MoveDurationTicks = moveDurationTicks;
        Level = level;
        Experience = experience;
        Health = health;
        Attack = attack;
        Defense = defense;
        RecoveryUntilTick = recoveryUntilTick;
        IsFallen = isFallen;
        ReviveCooldownUntilTick = reviveCooldownUntilTick;
        WeaponItemId = weaponItemId ?? string.Empty;
        ArmorItemId = armorItemId ?? string.Empty;
        StationPosition = stationPosition;
        HasStation = hasStation;
        AccessoryItemId = accessoryItemId ?? string.Empty;
        AbilityPoints = abilityPoints;
        // A null list becomes an empty array; a given array is kept by reference, not copied.
        LearnedAbilityIds = learnedAbilityIds ?? Array.Empty<string>();
        ActiveAbilityId = activeAbilityId ?? string.Empty;
        ActiveAbilityCooldownUntilTick = activeAbilityCooldownUntilTick;
    }

    public int Id { get; }
    public Int2 Position { get; }
    public Int2 TargetPosition { get; }
    public int MoveStartTick { get; }
    public int MoveDurationTicks { get; }
    public int Level { get; }
    public int Experience { get; }
    public int Health { get; }
    public int Attack { get; }
    public int Defense { get; }
    public int RecoveryUntilTick { get; }
    public bool IsFallen { get; }
    public int ReviveCooldownUntilTick { get; }
    public string WeaponItemId { get; }
    public string ArmorItemId { get; }
    /// <summary>
    /// Defaults to default(Int2) when no station is given, so HasStation, not the position, says
    /// whether one is set.
    /// </summary>
    public Int2 StationPosition { get; }
    public bool HasStation { get; }
    public string AccessoryItemId { get; }
    public int AbilityPoints { get; }
    public string[] LearnedAbilityIds { get; }
    public string ActiveAbilityId { get; }
    public int ActiveAbilityCooldownUntilTick { get; }
}

/// <summary>
/// Three equipment slots numbered 0 to 2; a zeroed value reads as Weapon.
/// </summary>
public enum HeroItemSlot
{
    Weapon = 0,
    Armor = 1,
    Accessory = 2
}

/// <summary>
/// None (0) is the zeroed value; Citizen and Hero say which id space a possession's BodyId belongs
/// to.
/// </summary>
public enum PossessionBodyKind
{
    None = 0,
    Citizen = 1,
    Hero = 2
}

/// <summary>
/// The last three members are aliases of Moving, Carrying and Working, so MoveToTile is 1 and
/// compares equal to Moving.
/// </summary>
public enum PossessionActionKind
{
    None = 0,
    Moving = 1,
    Carrying = 2,
    Working = 3,
    MoveToTile = Moving,
    CarryToBuilding = Carrying,
    PerformNearbyWork = Working
}

/// <summary>
/// Which body is possessed and what it is doing. BodyId must be read with BodyKind: citizen ids
/// count up from 1 and a hero's id defaults to 1, so the same number can name either.
/// </summary>
public sealed class SimPossessionSnapshot
{
    public SimPossessionSnapshot(
        PossessionBodyKind bodyKind,
        int bodyId,
        Int2 position,
        Int2 targetPosition,
        int moveStartTick,
        int moveDurationTicks,
        PossessionActionKind actionKind,
        ResourceId heldResource,
        int heldAmount,
        int sourceBuildingId,
        int targetBuildingId)
    {
        BodyKind = bodyKind;
        BodyId = bodyId;
        Position = position;
        TargetPosition = targetPosition;
        MoveStartTick = moveStartTick;
        MoveDurationTicks = moveDurationTicks;
        ActionKind = actionKind;
        HeldResource = heldResource;
        HeldAmount = heldAmount;
        SourceBuildingId = sourceBuildingId;
        TargetBuildingId = targetBuildingId;
    }

    public PossessionBodyKind BodyKind { get; }
    public int BodyId { get; }
    public Int2 Position { get; }
    public Int2 TargetPosition { get; }
    public int MoveStartTick { get; }
    public int MoveDurationTicks { get; }
    public PossessionActionKind ActionKind { get; }
    public ResourceId HeldResource { get; }
    public int HeldAmount { get; }
    public int SourceBuildingId { get; }
    public int TargetBuildingId { get; }
}

/// <summary>
/// An expedition's unit, count and start and return ticks. The two ally parameters are optional and
/// default to 0 and an empty node id, and a null nation, unit or node id is stored as empty.
/// </summary>
public sealed class SimExpeditionSnapshot
{
    public SimExpeditionSnapshot(
        int id,
        string nationId,
        string unitId,
        int count,
        int startTick,
        int returnTick,
        int allyCount = 0,
        string allyNodeId = "")
    {
        Id = id;
        NationId = nationId ?? string.Empty;
        UnitId = unitId ?? string.Empty;
        Count = count;
        StartTick = startTick;
        ReturnTick = returnTick;
        AllyCount = allyCount;
        AllyNodeId = allyNodeId ?? string.Empty;
    }

    public int Id { get; }
    public string NationId { get; }
    public string UnitId { get; }
    public int Count { get; }
    public int StartTick { get; }
    public int ReturnTick { get; }

    // Ally-aid defenders returning home alongside (0 when not a merged return).
    public int AllyCount { get; }
    /// <summary>
    /// Empty when no ally node was given or a null one was passed.
    /// </summary>
    public string AllyNodeId { get; }
}

/// <summary>
/// A world node's position, era, strength, relation value and status, trade goods and development,
/// stored as passed; only the two strings are changed, null to empty.
/// </summary>
public sealed class SimWorldNodeSnapshot
{
    public SimWorldNodeSnapshot(
        string id,
        string displayName,
        Int2 position,
        int eraIndex,
        int strength,
        int relation,
        WorldRelationStatus status,
        ResourceId primaryExport,
        ResourceId primaryImport,
        int development)
    {
        Id = id ?? string.Empty;
        DisplayName = displayName ?? string.Empty;
        Position = position;
        EraIndex = eraIndex;
        Strength = strength;
        Relation = relation;
        Status = status;
        PrimaryExport = primaryExport;
        PrimaryImport = primaryImport;
        Development = development;
    }

    public string Id { get; }
    public string DisplayName { get; }
    public Int2 Position { get; }
    public int EraIndex { get; }
    public int Strength { get; }
    public int Relation { get; }
    /// <summary>
    /// Relation is a number and Status an enum, both kept as given; nothing here derives one from
    /// the other.
    /// </summary>
    public WorldRelationStatus Status { get; }
    public ResourceId PrimaryExport { get; }
    public ResourceId PrimaryImport { get; }
    public int Development { get; }
}

/// <summary>
/// A route between two node ids with its travel time in ticks, whether it is built, its health and
/// its traffic; null ids become empty.
/// </summary>
public sealed class SimWorldRouteSnapshot
{
    public SimWorldRouteSnapshot(int id, string fromNodeId, string toNodeId, int distanceTicks, bool built, int health, int traffic)
    {
        Id = id;
        FromNodeId = fromNodeId ?? string.Empty;
        ToNodeId = toNodeId ?? string.Empty;
        DistanceTicks = distanceTicks;
        Built = built;
        Health = health;
        Traffic = traffic;
    }

    public int Id { get; }
    public string FromNodeId { get; }
    public string ToNodeId { get; }
    public int DistanceTicks { get; }
    public bool Built { get; }
    public int Health { get; }
    public int Traffic { get; }
}

/// <summary>
/// Bandit and Settlement are aliases of BanditCamp (1) and NeutralTown (2), not further kinds;
/// Ruins is the zeroed value.
/// </summary>
public enum WorldPoiKind
{
    Ruins = 0,
    BanditCamp = 1,
    NeutralTown = 2,
    Bandit = BanditCamp,
    Settlement = NeutralTown
}

/// <summary>
/// A point of interest with its difficulty, its reward of a resource amount and an item id, and
/// whether it is discovered and cleared. The two flags are separate, so any mix of them can be
/// stored.
/// </summary>
public sealed class SimWorldPoiSnapshot
{
    public SimWorldPoiSnapshot(
        string id,
        string displayName,
        WorldPoiKind kind,
        Int2 position,
        int difficulty,
        ResourceId rewardResource,
        int rewardAmount,
        string rewardItemId,
        bool discovered,
        bool cleared)
    {
        Id = id ?? string.Empty;
        DisplayName = displayName ?? string.Empty;
        Kind = kind;
        Position = position;
        Difficulty = difficulty;
        RewardResource = rewardResource;
        RewardAmount = rewardAmount;
        RewardItemId = rewardItemId ?? string.Empty;
        Discovered = discovered;
        Cleared = cleared;
    }

    public string Id { get; }
    public string DisplayName { get; }
    public WorldPoiKind Kind { get; }
    public Int2 Position { get; }
    public int Difficulty { get; }
    public ResourceId RewardResource { get; }
    public int RewardAmount { get; }
    public string RewardItemId { get; }
    public bool Discovered { get; }
    public bool Cleared { get; }
}

/// <summary>
/// Bandages is Healer (2) under another name, so Bread starts at 3 and no two distinct services
/// share a number.
/// </summary>
public enum SimServiceKind
{
    Water = 0,
    Firewatch = 1,
    Healer = 2,
    Bandages = Healer,
    // Services the client draws that no building offers yet.
    Bread = 3,
    Ale = 4
}

/// <summary>
/// March and Ambush are aliases of Expedition (1) and CaravanAmbush (2), so a battle kind given as
/// March compares equal to Expedition.
/// </summary>
public enum SimBattleEventKind
{
    Raid = 0,
    Expedition = 1,
    CaravanAmbush = 2,
    HeroEncounter = 3,
    March = Expedition,
    Ambush = CaravanAmbush
}

/// <summary>
/// Draw is 0, so a zeroed or unset winner reads as a draw rather than a win for either side.
/// </summary>
public enum BattleWinner
{
    Draw = 0,
    Attacker = 1,
    Defender = 2
}
