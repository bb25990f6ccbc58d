/*
 * Holds the simulation's tunable balance data and answers questions derived from it. The data
 * covers prices, wages, recipe cycle lengths, citizen timing, per-building storage, costs,
 * footprints and unlock eras, home levels, and catalogs of battle units, trade partners, hero gear
 * and cyber upgrades. CreateFallback builds a complete default instance. It sets EraIndex to 1
 * first, then fills the tables through the same internal setters that SetEconomyValue,
 * SetCitizenValue, SetRecipeCycle and the other setters offer to the rest of the assembly.
 * Per-building tables are indexed by the BuildingKind value and per-resource tables by
 * ResourceIds.ToIndex, so every resource vector passed in must be exactly ResourceIds.Count long.
 * Array getters return fresh copies, while setters clamp or validate input so that derived values
 * such as age ticks, slots and footprints stay in range.
 */
using System;
using System.Collections.Generic;

namespace RiseOfAges.SimCore
{
    /// <summary>
    /// Sealed, with a private constructor and private property setters, so code outside the
    /// assembly can only read balance values; changes go through the internal Set* methods.
    /// </summary>
    public sealed class EraOneBalance
    {
        /// <summary>
        /// Conversion factor for every minute-based value. Fallback values are written as N *
        /// TicksPerMinute, and ToMinuteTicks multiplies configured minutes by it, so 15 minutes
        /// becomes 900 ticks.
        /// </summary>
        private const int TicksPerMinute = 60;
        /// <summary>
        /// Size of every per-building array. Each BuildingKind value is used directly as an index,
        /// so the size follows the highest value: kinds that no era configures stay locked instead
        /// of throwing IndexOutOfRangeException in the getters and setters.
        /// </summary>
        private static readonly int BuildingKindCount = (int)Enum.GetValues<BuildingKind>().Max() + 1;
        /// <summary>
        /// Length of _homeLevels. GetHomeLevel clamps to at least 1 and SetHomeLevel rejects level
        /// 0, so slot 0 is never read by level and the configurable levels run from 1 to 8.
        /// </summary>
        private const int MaxHomeLevels = 9;
        // Maximum player-triggered building upgrade level.
        private const int MaxManualBuildingLevels = 3;
        /// <summary>
        /// Upgrade ceiling for the Town Hall alone, returned by GetMaxManualBuildingLevel. Worker
        /// slots, speed and upgrade cost follow it up to level 4, but ScaleByManualLevel clamps
        /// storage bonuses at MaxManualBuildingLevels, so Town Hall storage stops growing after
        /// level 3.
        /// </summary>
        private const int MaxTownHallBuildingLevels = 4;
        /// <summary>
        /// Speed gain for each level above 1. GetManualProductionSpeedPercent turns this into 125
        /// percent at level 2, 150 at level 3 and 175 for a level-4 Town Hall.
        /// </summary>
        private const int ManualUpgradeSpeedBonusPercentPerLevel = 25;
        /// <summary>
        /// Storage gain for each level above 1. ScaleByManualLevel applies it with rounding up to
        /// the total capacity and to each positive per-resource cap.
        /// </summary>
        private const int ManualUpgradeStorageBonusPercentPerLevel = 25;

        /// <summary>
        /// Base price per resource, indexed through ResourceIds.ToIndex. Entries that SetBasePrice
        /// never touches keep the array's default value.
        /// </summary>
        private readonly Fix[] _basePrices = new Fix[ResourceIds.Count];
        /// <summary>
        /// Total storage ceiling per building kind, shared by all resources. SetBuildingStorage
        /// checks each per-resource cap against this value one by one, but the caps may add up to
        /// more than the total, as the Town Hall's do.
        /// </summary>
        private readonly int[] _buildingStorageCapacities = new int[BuildingKindCount];
        /// <summary>
        /// Service radius per kind. It is zero unless SetBuildingServiceRadius sets it, and the
        /// fallback does that for only four kinds.
        /// </summary>
        private readonly int[] _buildingServiceRadii = new int[BuildingKindCount];
        /// <summary>
        /// Base worker count per kind. A zero here also makes CanManuallyUpgrade return false, so
        /// kinds without workers, such as Wall and WatchTower, cannot be upgraded.
        /// </summary>
        private readonly int[] _buildingWorkerSlots = new int[BuildingKindCount];
        /// <summary>
        /// Per-kind priority number. It is 500 for every kind not listed in
        /// CreateDefaultWorkerPriorities, and SetBuildingWorkerPriority can override it with any
        /// value of zero or more.
        /// </summary>
        private readonly int[] _buildingWorkerPriorities = CreateDefaultWorkerPriorities();
        /// <summary>
        /// Each dimension array comes from its own call, so widths and heights are separate
        /// instances. Both start at 1, the smallest footprint SetBuildingFootprint allows.
        /// </summary>
        private readonly int[] _buildingFootprintWidths = CreateDefaultBuildingDimensions();
        private readonly int[] _buildingFootprintHeights = CreateDefaultBuildingDimensions();
        /// <summary>
        /// Era from which each kind counts as unlocked. Zero means the kind was never configured,
        /// and IsBuildingUnlocked treats it as locked. SetBuildingStorage fills a zero entry with
        /// the current EraIndex, and SetBuildingUnlockEra overwrites the entry with a value of at
        /// least 1.
        /// </summary>
        private readonly int[] _buildingUnlockEras = new int[BuildingKindCount];
        /// <summary>
        /// Build cost per kind as a vector of resource counts. It reuses the storage-cap factory
        /// because both tables are [kind][resource] grids that start at zero.
        /// </summary>
        private readonly int[][] _buildingBuildCosts = CreateBuildingResourceStorageCapacities();
        /// <summary>
        /// Per-resource storage cap per kind. A zero entry means that resource has no room in the
        /// building, except when SetBuildingStorage found no explicit cap at all; then every entry
        /// equals the total.
        /// </summary>
        private readonly int[][] _buildingResourceStorageCapacities = CreateBuildingResourceStorageCapacities();
        /// <summary>
        /// Starts with MaxHomeLevels placeholder entries, so GetHomeLevel returns a usable value
        /// even for levels never passed to SetHomeLevel.
        /// </summary>
        private readonly HomeLevelBalance[] _homeLevels = CreateHomeLevels();
        /// <summary>
        /// Catalog fields start from built-in fallbacks, so a balance works before any data is
        /// loaded. The hero and cyber setters fall back again on null or empty input; the battle
        /// and trade setters reject null instead.
        /// </summary>
        private BattleUnitCatalog _battleUnits = CreateFallbackBattleUnits();
        private TradeNationDefinition[] _tradeNations = CreateFallbackTradeNations();
        private TradeTransportDefinition[] _tradeTransports = CreateFallbackTradeTransports();
        private HeroItemDefinition[] _heroItems = CreateFallbackHeroItems();
        private HeroRecipeDefinition[] _heroRecipes = CreateFallbackHeroRecipes();
        private HeroAbilityDefinition[] _heroAbilities = CreateFallbackHeroAbilities();
        private CyberUpgradeDefinition[] _cyberUpgrades = CreateFallbackCyberUpgrades();
        /// <summary>
        /// Age thresholds in years, kept next to their tick equivalents. RecomputeAgeTicks
        /// multiplies them by YearTicks whenever one of the four age inputs changes through
        /// SetCitizenValue.
        /// </summary>
        private int _childAgeYears = 16;
        private int _elderAgeYears = 60;
        private int _maxLifespanYears = 75;
        /// <summary>
        /// Starts empty, so until SetWages runs every working profession gets the default of 1 per
        /// minute from GetWagePerMinute.
        /// </summary>
        private ProfessionWage[] _wages = Array.Empty<ProfessionWage>();
        /// <summary>
        /// Highest level GetHomeLevel will return. It starts at 3 and SetHomeLevel only raises it,
        /// so it never falls below 3; the fallback's five levels lift it to 5.
        /// </summary>
        private int _maxHomeLevel = 3;

        /// <summary>
        /// Private, so instances are obtained through CreateFallback, whose object initializer and
        /// setter calls fill in every value.
        /// </summary>
        private EraOneBalance()
        {
        }

        /// <summary>
        /// Money values are Fix fixed-point numbers. The economy keys in SetEconomyValue store them
        /// without clamping, unlike the integer starting stocks, which are floored and kept at zero
        /// or more.
        /// </summary>
        public Fix IncomeTaxRate { get; private set; }
        public Fix RentPerResidentMinute { get; private set; }
        public Fix StartingTreasury { get; private set; }
        public Fix StartingCitizenMoney { get; private set; }
        public int StartingWood { get; private set; }
        public int StartingStone { get; private set; }
        public int StartingWheat { get; private set; }
        public int StartingBread { get; private set; }
        public int StartingBerries { get; private set; }
        public int StartingTools { get; private set; }
        /// <summary>
        /// Fraction added on top of base prices by GetMarketPrice. It is zero in the fallback, so
        /// market price equals base price there.
        /// </summary>
        public Fix MarketMarkup { get; private set; }

        /// <summary>
        /// Kept at 1 or more when set through the key carry_capacity_era1.
        /// </summary>
        public int CarryCapacity { get; private set; }
        /// <summary>
        /// Recipe cycle lengths in ticks. SetRecipeCycle fills them from r_* ids and stores the
        /// number exactly as given.
        /// </summary>
        public int WheatCycleTicks { get; private set; }
        public int FlourCycleTicks { get; private set; }
        public int BreadCycleTicks { get; private set; }
        public int ToolsCycleTicks { get; private set; }
        public int BronzeToolsCycleTicks { get; private set; }
        public int CopperCycleTicks { get; private set; }
        public int TinCycleTicks { get; private set; }
        public int BronzeCycleTicks { get; private set; }
        public int ClayCycleTicks { get; private set; }
        public int PotteryCycleTicks { get; private set; }
        public int IronCycleTicks { get; private set; }
        public int CoalCycleTicks { get; private set; }
        public int SteelCycleTicks { get; private set; }
        public int SteelToolsCycleTicks { get; private set; }
        public int FlaxCycleTicks { get; private set; }
        public int ClothCycleTicks { get; private set; }
        public int MachinePartsCycleTicks { get; private set; }
        public int MachinesCycleTicks { get; private set; }
        public int AppliancesCycleTicks { get; private set; }
        public int OilCycleTicks { get; private set; }
        public int FuelCycleTicks { get; private set; }
        public int PlasticsCycleTicks { get; private set; }
        public int ElectricityCycleTicks { get; private set; }
        public int ElectronicsCycleTicks { get; private set; }
        public int SiliconCycleTicks { get; private set; }
        public int ChipsCycleTicks { get; private set; }
        public int DataCycleTicks { get; private set; }
        public int AiCoreCycleTicks { get; private set; }
        public int SpacecraftCycleTicks { get; private set; }
        public int BerriesCycleTicks { get; private set; }
        public int WoodCycleTicks { get; private set; }
        public int StoneCycleTicks { get; private set; }
        /// <summary>
        /// Fixed at 15 ticks in the fallback; no string key in this class changes it.
        /// </summary>
        public int MarketDeliveryTicks { get; private set; }

        /// <summary>
        /// Citizen timing in ticks. SetCitizenValue receives these values as minutes and converts
        /// them with ToMinuteTicks, so a configured value is never below 1 tick.
        /// </summary>
        public int FoodIntervalTicks { get; private set; }
        public int WaterIntervalTicks { get; private set; }
        public int ToolsIntervalTicks { get; private set; }
        public int HungerGraceTicks { get; private set; }
        public int ThirstGraceTicks { get; private set; }
        public int SicknessGraceTicks { get; private set; }
        /// <summary>
        /// Stored at one tenth of the configured number: the key happiness_emigrate_threshold
        /// divides by 10, so a config value of 25 becomes 2.5, the same as the fallback.
        /// </summary>
        public Fix HappinessEmigrateThreshold { get; private set; }
        public int EmigrationGraceTicks { get; private set; }
        /// <summary>
        /// Fix rate whose raw value GetImmigrationIntervalTicks divides into a constant to get the
        /// spacing between arrivals; zero or less turns arrivals off.
        /// </summary>
        public Fix ImmigrationBasePerMinute { get; private set; }
        public Fix ImmigrationHappinessMultiplier { get; private set; }
        /// <summary>
        /// Read only by IsImmigrationBlockedByTradeArtery, together with
        /// UnconnectedImmigrationMultiplier, which SetCitizenValue clamps to the range 0 to 1.
        /// </summary>
        public bool ImmigrationRequiresTradeArtery { get; private set; }
        public Fix UnconnectedImmigrationMultiplier { get; private set; }
        /// <summary>
        /// Integer capacities and intervals in this group are floored and kept at 1 or more when
        /// configured, except the courtier count, which may be 0.
        /// </summary>
        public int BaseHomeCapacity { get; private set; }
        public int BaseFillIntervalTicks { get; private set; }
        public int TownHallCourtierCapacityPerLevel { get; private set; }

        /// <summary>
        /// Length of one in-game year in ticks. ChildAgeTicks, ElderAgeTicks and MaxLifespanTicks
        /// are derived from it and are recomputed on every year or age key.
        /// </summary>
        public int YearTicks { get; private set; }
        public int ChildAgeTicks { get; private set; }
        public int ElderAgeTicks { get; private set; }
        public int MaxLifespanTicks { get; private set; }
        /// <summary>
        /// Per-year probabilities, clamped to the range 0 to 1 by ClampUnit when set from config.
        /// </summary>
        public Fix ElderDeathBasePerYear { get; private set; }
        public Fix ElderDeathMaxPerYear { get; private set; }
        public int BirthCheckIntervalTicks { get; private set; }
        /// <summary>
        /// Integer N of at least 1 when configured; the fallback uses 8.
        /// </summary>
        public int BirthChanceOneIn { get; private set; }
        public Fix BirthMaxAverageHunger { get; private set; }
        public Fix BirthMinHappiness { get; private set; }
        /// <summary>
        /// Clamped to the range 0 to 1 when configured; the fallback uses Fix.One.
        /// </summary>
        public Fix DependentFoodShare { get; private set; }

        /// <summary>
        /// Current era, always 1 or more. IsBuildingUnlocked compares each kind's unlock era
        /// against it, and SetBuildingStorage copies it into kinds that have no unlock era yet.
        /// </summary>
        public int EraIndex { get; private set; }

        public EraTransitionBalance EraTransition { get; private set; }

        public int HomeUpgradeStableTicks { get; private set; }

        public int ServiceWalkerCycleTicks { get; private set; }

        public int FireRiskGraceTicks { get; private set; }
        public int FireRiskJitterTicks { get; private set; }
        public int BurningDurationTicks { get; private set; }

        /// <summary>
        /// Raid tunables in ticks and counts. SetEconomyValue floors them and keeps them at zero or
        /// more, except RaidWealthDivisor, which stays at 1 or more so it never becomes zero.
        /// </summary>
        public int RaidFirstTick { get; private set; }
        public int RaidIntervalTicks { get; private set; }
        public int RaidJitterTicks { get; private set; }
        public int RaidBaseUnitCount { get; private set; }
        public int RaidWealthDivisor { get; private set; }
        public int RaidResourceLoot { get; private set; }
        public int RaidCitizenLoss { get; private set; }
        public int RaidBuildingDamage { get; private set; }
        /// <summary>
        /// Catalog accessors hand out the stored instances, not copies. The trade arrays are
        /// exposed directly, and the hero and cyber arrays through IReadOnlyList views of the same
        /// arrays.
        /// </summary>
        public BattleUnitCatalog BattleUnits => _battleUnits;
        public TradeNationDefinition[] TradeNations => _tradeNations;
        public TradeTransportDefinition[] TradeTransports => _tradeTransports;
        public int TradeIntervalTicks { get; private set; }
        public IReadOnlyList<HeroItemDefinition> HeroItems => _heroItems;
        public IReadOnlyList<HeroRecipeDefinition> HeroRecipes => _heroRecipes;
        public IReadOnlyList<HeroAbilityDefinition> HeroAbilities => _heroAbilities;
        public IReadOnlyList<CyberUpgradeDefinition> CyberUpgrades => _cyberUpgrades;

        /// <summary>
        /// Builds the default balance in a fixed order: scalar properties through the object
        /// initializer (including EraIndex = 1), then prices, wages, building tables and home
        /// levels. EraIndex must be set before the SetBuildingStorage calls, because each call
        /// records the current era as the kind's unlock era. Kinds later passed to
        /// SetBuildingUnlockEra move to eras 2 to 6; the rest stay at era 1. Farm and Kitchen are
        /// never configured here, so they stay locked with no slots.
        /// </summary>
        public static EraOneBalance CreateFallback()
        {
            // Minute-based fields are written as multiples of TicksPerMinute. The three age tick
            // values equal the private 16, 60 and 75 years times the 720-tick year, which is
            // exactly what RecomputeAgeTicks would produce.
            EraOneBalance balance = new EraOneBalance
            {
                IncomeTaxRate = Fix.FromRatio(12, 100),
                RentPerResidentMinute = Fix.FromRatio(65, 1000),
                StartingTreasury = Fix.FromInt(2000),
                StartingCitizenMoney = Fix.FromInt(20),
                StartingWood = 120,
                StartingStone = 60,
                StartingWheat = 8,
                StartingBread = 8,
                StartingBerries = 8,
                StartingTools = 0,
                MarketMarkup = Fix.Zero,
                CarryCapacity = 1,
                WheatCycleTicks = 22,
                FlourCycleTicks = 22,
                BreadCycleTicks = 44,
                ToolsCycleTicks = 90,
                BronzeToolsCycleTicks = 120,
                CopperCycleTicks = 50,
                TinCycleTicks = 55,
                BronzeCycleTicks = 90,
                ClayCycleTicks = 35,
                PotteryCycleTicks = 70,
                IronCycleTicks = 65,
                CoalCycleTicks = 29,
                SteelCycleTicks = 72,
                SteelToolsCycleTicks = 140,
                FlaxCycleTicks = 34,
                ClothCycleTicks = 80,
                MachinePartsCycleTicks = 65,
                MachinesCycleTicks = 210,
                AppliancesCycleTicks = 180,
                OilCycleTicks = 70,
                FuelCycleTicks = 95,
                PlasticsCycleTicks = 110,
                ElectricityCycleTicks = 80,
                ElectronicsCycleTicks = 180,
                SiliconCycleTicks = 90,
                ChipsCycleTicks = 240,
                DataCycleTicks = 300,
                AiCoreCycleTicks = 420,
                SpacecraftCycleTicks = 600,
                BerriesCycleTicks = 30,
                WoodCycleTicks = 28,
                StoneCycleTicks = 40,
                MarketDeliveryTicks = 15,
                FoodIntervalTicks = 15 * TicksPerMinute,
                WaterIntervalTicks = 10 * TicksPerMinute,
                ToolsIntervalTicks = 60 * TicksPerMinute,
                HungerGraceTicks = 30 * TicksPerMinute,
                ThirstGraceTicks = 15 * TicksPerMinute,
                SicknessGraceTicks = 20 * TicksPerMinute,
                HappinessEmigrateThreshold = Fix.FromRatio(25, 10),
                EmigrationGraceTicks = 10 * TicksPerMinute,
                ImmigrationBasePerMinute = Fix.FromRatio(1, 2),
                ImmigrationHappinessMultiplier = Fix.FromInt(2),
                ImmigrationRequiresTradeArtery = true,
                UnconnectedImmigrationMultiplier = Fix.Zero,
                BaseHomeCapacity = 10,
                BaseFillIntervalTicks = 20,
                TownHallCourtierCapacityPerLevel = 10,
                YearTicks = 720,
                ChildAgeTicks = 11520,
                ElderAgeTicks = 43200,
                MaxLifespanTicks = 54000,
                ElderDeathBasePerYear = Fix.FromRatio(2, 100),
                ElderDeathMaxPerYear = Fix.FromRatio(45, 100),
                BirthCheckIntervalTicks = 360,
                BirthChanceOneIn = 8,
                BirthMaxAverageHunger = Fix.FromInt(3),
                BirthMinHappiness = Fix.Zero,
                DependentFoodShare = Fix.One,
                EraIndex = 1,
                EraTransition = new EraTransitionBalance(
                    1,
                    2,
                    1,
                    30,
                    3,
                    25,
                    Fix.FromInt(1000),
                    10),
                HomeUpgradeStableTicks = 3 * TicksPerMinute,
                ServiceWalkerCycleTicks = 2 * TicksPerMinute,
                FireRiskGraceTicks = 120 * TicksPerMinute,
                FireRiskJitterTicks = 30 * TicksPerMinute,
                BurningDurationTicks = 5 * TicksPerMinute,
                RaidFirstTick = 40 * TicksPerMinute,
                RaidIntervalTicks = 90 * TicksPerMinute,
                RaidJitterTicks = 10 * TicksPerMinute,
                RaidBaseUnitCount = 5,
                RaidWealthDivisor = 1000,
                RaidResourceLoot = 8,
                RaidCitizenLoss = 1,
                RaidBuildingDamage = 1,
                TradeIntervalTicks = 5 * TicksPerMinute,
            };

            // Water costs nothing. These prices feed GetMarketPrice and GetResourceCostCoinValue;
            // any resource not listed keeps the array default.
            balance.SetBasePrice(ResourceId.Water, Fix.Zero);
            balance.SetBasePrice(ResourceId.Wheat, Fix.FromInt(1));
            balance.SetBasePrice(ResourceId.Flour, Fix.FromInt(2));
            balance.SetBasePrice(ResourceId.Bread, Fix.FromInt(4));
            balance.SetBasePrice(ResourceId.Meat, Fix.FromInt(6));
            balance.SetBasePrice(ResourceId.Berries, Fix.FromInt(3));
            balance.SetBasePrice(ResourceId.Wood, Fix.FromInt(2));
            balance.SetBasePrice(ResourceId.Stone, Fix.FromInt(2));
            balance.SetBasePrice(ResourceId.Tools, Fix.FromInt(15));
            balance.SetBasePrice(ResourceId.Copper, Fix.FromInt(3));
            balance.SetBasePrice(ResourceId.Bronze, Fix.FromInt(12));
            balance.SetBasePrice(ResourceId.Tin, Fix.FromInt(4));
            balance.SetBasePrice(ResourceId.BronzeTools, Fix.FromInt(22));
            balance.SetBasePrice(ResourceId.Clay, Fix.FromInt(2));
            balance.SetBasePrice(ResourceId.Pottery, Fix.FromInt(9));
            balance.SetBasePrice(ResourceId.Iron, Fix.FromInt(5));
            balance.SetBasePrice(ResourceId.Coal, Fix.FromInt(3));
            balance.SetBasePrice(ResourceId.Steel, Fix.FromInt(18));
            balance.SetBasePrice(ResourceId.SteelTools, Fix.FromInt(30));
            balance.SetBasePrice(ResourceId.Flax, Fix.FromInt(2));
            balance.SetBasePrice(ResourceId.Cloth, Fix.FromInt(12));
            balance.SetBasePrice(ResourceId.MachineParts, Fix.FromInt(24));
            balance.SetBasePrice(ResourceId.Machines, Fix.FromInt(60));
            balance.SetBasePrice(ResourceId.Appliances, Fix.FromInt(42));
            balance.SetBasePrice(ResourceId.Oil, Fix.FromInt(8));
            balance.SetBasePrice(ResourceId.Fuel, Fix.FromInt(18));
            balance.SetBasePrice(ResourceId.Plastics, Fix.FromInt(16));
            balance.SetBasePrice(ResourceId.Electricity, Fix.FromInt(7));
            balance.SetBasePrice(ResourceId.Electronics, Fix.FromInt(54));
            balance.SetBasePrice(ResourceId.Silicon, Fix.FromInt(10));
            balance.SetBasePrice(ResourceId.Chips, Fix.FromInt(80));
            balance.SetBasePrice(ResourceId.Data, Fix.FromInt(120));
            balance.SetBasePrice(ResourceId.AiCore, Fix.FromInt(300));
            balance.SetBasePrice(ResourceId.Spacecraft, Fix.FromInt(900));
            // GetWagePerMinute matches these ids ordinally and case-sensitively. A working
            // profession missing from this list earns the default of 1 per minute.
            balance.SetWages(new[]
            {
                new ProfessionWage("farmer", Fix.FromInt(1)),
                new ProfessionWage("miller", Fix.FromRatio(12, 10)),
                new ProfessionWage("baker", Fix.FromRatio(12, 10)),
                new ProfessionWage("gatherer", Fix.FromRatio(8, 10)),
                new ProfessionWage("woodcutter", Fix.FromRatio(9, 10)),
                new ProfessionWage("carrier", Fix.FromRatio(8, 10)),
                new ProfessionWage("stonecutter", Fix.FromRatio(9, 10)),
                new ProfessionWage("toolmaker", Fix.FromRatio(14, 10)),
                new ProfessionWage("miner", Fix.FromRatio(11, 10)),
                new ProfessionWage("smelter", Fix.FromRatio(16, 10)),
                new ProfessionWage("potter", Fix.FromRatio(13, 10)),
                new ProfessionWage("forger", Fix.FromRatio(18, 10)),
                new ProfessionWage("weaver", Fix.FromRatio(13, 10)),
                new ProfessionWage("oil_worker", Fix.FromRatio(22, 10)),
                new ProfessionWage("refinery_worker", Fix.FromRatio(24, 10)),
                new ProfessionWage("engineer", Fix.FromRatio(26, 10)),
                new ProfessionWage("electrician", Fix.FromRatio(24, 10)),
                new ProfessionWage("chip_tech", Fix.FromRatio(30, 10)),
                new ProfessionWage("data_engineer", Fix.FromRatio(34, 10)),
                new ProfessionWage("vendor", Fix.FromInt(1)),
            });
            // Every Town Hall per-resource cap is at most 256, as SetBuildingStorage requires.
            // Together they exceed 256, so the total works as a shared ceiling rather than a sum
            // of the caps.
            balance.SetBuildingStorage(
                BuildingKind.TownHall,
                256,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wheat, 32),
                    new ResourceStorageCapacity(ResourceId.Bread, 32),
                    new ResourceStorageCapacity(ResourceId.Berries, 32),
                    new ResourceStorageCapacity(ResourceId.Wood, 128),
                    new ResourceStorageCapacity(ResourceId.Stone, 80),
                    new ResourceStorageCapacity(ResourceId.Tools, 16),
                    new ResourceStorageCapacity(ResourceId.Copper, 16),
                    new ResourceStorageCapacity(ResourceId.Bronze, 16),
                    new ResourceStorageCapacity(ResourceId.Tin, 16),
                    new ResourceStorageCapacity(ResourceId.BronzeTools, 12),
                    new ResourceStorageCapacity(ResourceId.Clay, 16),
                    new ResourceStorageCapacity(ResourceId.Pottery, 16),
                    new ResourceStorageCapacity(ResourceId.Iron, 16),
                    new ResourceStorageCapacity(ResourceId.Coal, 16),
                    new ResourceStorageCapacity(ResourceId.Steel, 12),
                    new ResourceStorageCapacity(ResourceId.SteelTools, 8),
                    new ResourceStorageCapacity(ResourceId.Flax, 16),
                    new ResourceStorageCapacity(ResourceId.Cloth, 12),
                    new ResourceStorageCapacity(ResourceId.MachineParts, 12),
                    new ResourceStorageCapacity(ResourceId.Machines, 8),
                    new ResourceStorageCapacity(ResourceId.Appliances, 8)));
            // The Town Hall's build cost also prices its upgrades: CopyBuildingUpgradeCost
            // multiplies it by the current level, giving 120 wood and 60 stone to go from level 3
            // to level 4.
            balance.SetBuildingBuildCost(
                BuildingKind.TownHall,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 40),
                    new ResourceStorageCapacity(ResourceId.Stone, 20)));
            balance.SetBuildingWorkerSlots(BuildingKind.TownHall, 2);
            // A zero total with an empty cap list leaves every resource cap at zero. The call
            // still matters because it gives the Hut unlock era 1.
            balance.SetBuildingStorage(BuildingKind.Hut, 0, CreateResourceCapacities());
            balance.SetBuildingBuildCost(
                BuildingKind.Hut,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 10)));
            // With zero slots, and being excluded by name in CanManuallyUpgrade, the Hut never
            // takes part in manual upgrades.
            balance.SetBuildingWorkerSlots(BuildingKind.Hut, 0);
            balance.SetBuildingStorage(
                BuildingKind.Storage,
                192,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wheat, 64),
                    new ResourceStorageCapacity(ResourceId.Wood, 96),
                    new ResourceStorageCapacity(ResourceId.Stone, 32),
                    new ResourceStorageCapacity(ResourceId.Tools, 24),
                    new ResourceStorageCapacity(ResourceId.Copper, 24),
                    new ResourceStorageCapacity(ResourceId.Bronze, 16),
                    new ResourceStorageCapacity(ResourceId.Tin, 24),
                    new ResourceStorageCapacity(ResourceId.BronzeTools, 16),
                    new ResourceStorageCapacity(ResourceId.Clay, 24),
                    new ResourceStorageCapacity(ResourceId.Pottery, 24),
                    new ResourceStorageCapacity(ResourceId.Iron, 24),
                    new ResourceStorageCapacity(ResourceId.Coal, 24),
                    new ResourceStorageCapacity(ResourceId.Steel, 16),
                    new ResourceStorageCapacity(ResourceId.SteelTools, 12),
                    new ResourceStorageCapacity(ResourceId.Flax, 24),
                    new ResourceStorageCapacity(ResourceId.Cloth, 16),
                    new ResourceStorageCapacity(ResourceId.MachineParts, 16),
                    new ResourceStorageCapacity(ResourceId.Machines, 12),
                    new ResourceStorageCapacity(ResourceId.Appliances, 12)));
            balance.SetBuildingBuildCost(
                BuildingKind.Storage,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 30)));
            // Storage can be upgraded by hand. At level 3 its total becomes 288, its wood cap 144,
            // and its worker slots 9.
            balance.SetBuildingWorkerSlots(BuildingKind.Storage, 7);
            balance.SetBuildingStorage(
                BuildingKind.ForagerCamp,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Berries, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.ForagerCamp,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 10)));
            balance.SetBuildingWorkerSlots(BuildingKind.ForagerCamp, 2);
            // Footprint calls clamp each side to at least 1; kinds never given one stay 1 by 1.
            balance.SetBuildingFootprint(BuildingKind.ForagerCamp, 2, 2);
            balance.SetBuildingStorage(
                BuildingKind.Woodcutter,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.Woodcutter,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 10)));
            balance.SetBuildingWorkerSlots(BuildingKind.Woodcutter, 2);
            balance.SetBuildingFootprint(BuildingKind.Woodcutter, 2, 2);
            balance.SetBuildingStorage(
                BuildingKind.StonePit,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Stone, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.StonePit,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 15)));
            balance.SetBuildingWorkerSlots(BuildingKind.StonePit, 2);
            balance.SetBuildingFootprint(BuildingKind.StonePit, 3, 3);
            // The Field has 3 base slots, so GetWorkerSlotsForLevel gives 4 at level 2 and 5 at
            // level 3.
            balance.SetBuildingStorage(
                BuildingKind.Field,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wheat, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.Field,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 20)));
            balance.SetBuildingWorkerSlots(BuildingKind.Field, 3);
            balance.SetBuildingFootprint(BuildingKind.Field, 4, 4);
            balance.SetBuildingStorage(
                BuildingKind.Mill,
                8,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wheat, 4),
                    new ResourceStorageCapacity(ResourceId.Flour, 4)));
            // Upgrading the Mill costs this vector times the current level: 25 wood and 10 stone
            // from level 1, and 50 and 20 from level 2. At the cap of 3, CopyBuildingUpgradeCost
            // returns all zeros.
            balance.SetBuildingBuildCost(
                BuildingKind.Mill,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 25),
                    new ResourceStorageCapacity(ResourceId.Stone, 10)));
            balance.SetBuildingWorkerSlots(BuildingKind.Mill, 2);
            balance.SetBuildingFootprint(BuildingKind.Mill, 3, 3);
            balance.SetBuildingStorage(
                BuildingKind.Bakery,
                12,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Flour, 4),
                    new ResourceStorageCapacity(ResourceId.Wood, 4),
                    new ResourceStorageCapacity(ResourceId.Bread, 4)));
            balance.SetBuildingBuildCost(
                BuildingKind.Bakery,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 20),
                    new ResourceStorageCapacity(ResourceId.Stone, 15)));
            balance.SetBuildingWorkerSlots(BuildingKind.Bakery, 2);
            balance.SetBuildingFootprint(BuildingKind.Bakery, 3, 3);
            balance.SetBuildingStorage(
                BuildingKind.Toolmaker,
                8,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 3),
                    new ResourceStorageCapacity(ResourceId.Stone, 3),
                    new ResourceStorageCapacity(ResourceId.Tools, 2)));
            balance.SetBuildingBuildCost(
                BuildingKind.Toolmaker,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 20),
                    new ResourceStorageCapacity(ResourceId.Stone, 10)));
            balance.SetBuildingWorkerSlots(BuildingKind.Toolmaker, 2);
            balance.SetBuildingFootprint(BuildingKind.Toolmaker, 2, 2);
            balance.SetBuildingStorage(
                BuildingKind.BronzeSmelter,
                8,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Copper, 3),
                    new ResourceStorageCapacity(ResourceId.Tin, 3),
                    new ResourceStorageCapacity(ResourceId.Wood, 3),
                    new ResourceStorageCapacity(ResourceId.Bronze, 2),
                    new ResourceStorageCapacity(ResourceId.BronzeTools, 2)));
            balance.SetBuildingBuildCost(
                BuildingKind.BronzeSmelter,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 30),
                    new ResourceStorageCapacity(ResourceId.Stone, 25)));
            balance.SetBuildingWorkerSlots(BuildingKind.BronzeSmelter, 2);
            balance.SetBuildingFootprint(BuildingKind.BronzeSmelter, 2, 2);
            // Overrides the era 1 that SetBuildingStorage recorded above. Until EraIndex reaches 2
            // this kind is locked, so CanManuallyUpgrade is false and its upgrade cost is all
            // zeros.
            balance.SetBuildingUnlockEra(BuildingKind.BronzeSmelter, 2);
            balance.SetBuildingStorage(
                BuildingKind.CopperMine,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Copper, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.CopperMine,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 25),
                    new ResourceStorageCapacity(ResourceId.Stone, 20)));
            balance.SetBuildingWorkerSlots(BuildingKind.CopperMine, 2);
            balance.SetBuildingFootprint(BuildingKind.CopperMine, 2, 2);
            balance.SetBuildingUnlockEra(BuildingKind.CopperMine, 2);
            balance.SetBuildingStorage(
                BuildingKind.TinMine,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Tin, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.TinMine,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 25),
                    new ResourceStorageCapacity(ResourceId.Stone, 20)));
            balance.SetBuildingWorkerSlots(BuildingKind.TinMine, 2);
            balance.SetBuildingFootprint(BuildingKind.TinMine, 2, 2);
            balance.SetBuildingUnlockEra(BuildingKind.TinMine, 2);
            balance.SetBuildingStorage(
                BuildingKind.ClayPit,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Clay, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.ClayPit,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 15)));
            balance.SetBuildingWorkerSlots(BuildingKind.ClayPit, 2);
            balance.SetBuildingFootprint(BuildingKind.ClayPit, 2, 2);
            balance.SetBuildingUnlockEra(BuildingKind.ClayPit, 2);
            balance.SetBuildingStorage(
                BuildingKind.PotteryWorkshop,
                10,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Clay, 6),
                    new ResourceStorageCapacity(ResourceId.Wood, 3),
                    new ResourceStorageCapacity(ResourceId.Pottery, 4)));
            balance.SetBuildingBuildCost(
                BuildingKind.PotteryWorkshop,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 25),
                    new ResourceStorageCapacity(ResourceId.Stone, 12)));
            balance.SetBuildingWorkerSlots(BuildingKind.PotteryWorkshop, 2);
            balance.SetBuildingFootprint(BuildingKind.PotteryWorkshop, 2, 2);
            balance.SetBuildingUnlockEra(BuildingKind.PotteryWorkshop, 2);
            balance.SetBuildingStorage(
                BuildingKind.IronMine,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Iron, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.IronMine,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 30),
                    new ResourceStorageCapacity(ResourceId.Stone, 25)));
            balance.SetBuildingWorkerSlots(BuildingKind.IronMine, 2);
            balance.SetBuildingFootprint(BuildingKind.IronMine, 2, 2);
            // Era-3 kinds: iron, coal, steel, flax and cloth production stays locked until
            // SetEraIndex(3) or higher.
            balance.SetBuildingUnlockEra(BuildingKind.IronMine, 3);
            balance.SetBuildingStorage(
                BuildingKind.CoalMine,
                8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Coal, 8)));
            balance.SetBuildingBuildCost(
                BuildingKind.CoalMine,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 30),
                    new ResourceStorageCapacity(ResourceId.Stone, 20)));
            balance.SetBuildingWorkerSlots(BuildingKind.CoalMine, 2);
            balance.SetBuildingFootprint(BuildingKind.CoalMine, 2, 2);
            balance.SetBuildingUnlockEra(BuildingKind.CoalMine, 3);
            balance.SetBuildingStorage(
                BuildingKind.SteelForge,
                12,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Iron, 4),
                    new ResourceStorageCapacity(ResourceId.Coal, 4),
                    new ResourceStorageCapacity(ResourceId.Steel, 3),
                    new ResourceStorageCapacity(ResourceId.SteelTools, 2)));
            // The first build cost that needs a processed good (bronze) besides wood and stone.
            balance.SetBuildingBuildCost(
                BuildingKind.SteelForge,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 35),
                    new ResourceStorageCapacity(ResourceId.Stone, 30),
                    new ResourceStorageCapacity(ResourceId.Bronze, 3)));
            balance.SetBuildingWorkerSlots(BuildingKind.SteelForge, 2);
            balance.SetBuildingFootprint(BuildingKind.SteelForge, 3, 3);
            balance.SetBuildingUnlockEra(BuildingKind.SteelForge, 3);
            balance.SetBuildingStorage(BuildingKind.FlaxField, 8,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Flax, 8)));
            balance.SetBuildingBuildCost(BuildingKind.FlaxField,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 20)));
            balance.SetBuildingWorkerSlots(BuildingKind.FlaxField, 2);
            balance.SetBuildingFootprint(BuildingKind.FlaxField, 3, 3);
            balance.SetBuildingUnlockEra(BuildingKind.FlaxField, 3);
            balance.SetBuildingStorage(BuildingKind.Weaver, 10,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Flax, 5), new ResourceStorageCapacity(ResourceId.Cloth, 4)));
            balance.SetBuildingBuildCost(BuildingKind.Weaver,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 25), new ResourceStorageCapacity(ResourceId.Stone, 10)));
            balance.SetBuildingWorkerSlots(BuildingKind.Weaver, 2);
            balance.SetBuildingFootprint(BuildingKind.Weaver, 2, 2);
            balance.SetBuildingUnlockEra(BuildingKind.Weaver, 3);
            balance.SetBuildingStorage(BuildingKind.PartsWorkshop, 16,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 4), new ResourceStorageCapacity(ResourceId.Coal, 4), new ResourceStorageCapacity(ResourceId.MachineParts, 6)));
            balance.SetBuildingBuildCost(BuildingKind.PartsWorkshop,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 35), new ResourceStorageCapacity(ResourceId.Stone, 35), new ResourceStorageCapacity(ResourceId.Steel, 4)));
            balance.SetBuildingWorkerSlots(BuildingKind.PartsWorkshop, 1);
            balance.SetBuildingFootprint(BuildingKind.PartsWorkshop, 3, 3);
            // Era-4 kinds, including the first with a single base worker slot; upgrades add one
            // slot per level on top.
            balance.SetBuildingUnlockEra(BuildingKind.PartsWorkshop, 4);
            balance.SetBuildingStorage(BuildingKind.MachineFactory, 18,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.MachineParts, 6), new ResourceStorageCapacity(ResourceId.Steel, 4), new ResourceStorageCapacity(ResourceId.Coal, 4), new ResourceStorageCapacity(ResourceId.Machines, 4)));
            balance.SetBuildingBuildCost(BuildingKind.MachineFactory,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 45), new ResourceStorageCapacity(ResourceId.Stone, 45), new ResourceStorageCapacity(ResourceId.Steel, 6), new ResourceStorageCapacity(ResourceId.MachineParts, 2)));
            balance.SetBuildingWorkerSlots(BuildingKind.MachineFactory, 2);
            // Footprints need not be square; width 4 and height 3 are stored independently.
            balance.SetBuildingFootprint(BuildingKind.MachineFactory, 4, 3);
            balance.SetBuildingUnlockEra(BuildingKind.MachineFactory, 4);
            balance.SetBuildingStorage(BuildingKind.ApplianceWorkshop, 16,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.MachineParts, 4), new ResourceStorageCapacity(ResourceId.SteelTools, 3), new ResourceStorageCapacity(ResourceId.Cloth, 3), new ResourceStorageCapacity(ResourceId.Appliances, 4)));
            balance.SetBuildingBuildCost(BuildingKind.ApplianceWorkshop,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 35), new ResourceStorageCapacity(ResourceId.Stone, 25), new ResourceStorageCapacity(ResourceId.MachineParts, 2)));
            balance.SetBuildingWorkerSlots(BuildingKind.ApplianceWorkshop, 1);
            balance.SetBuildingFootprint(BuildingKind.ApplianceWorkshop, 3, 2);
            balance.SetBuildingUnlockEra(BuildingKind.ApplianceWorkshop, 4);
            balance.SetBuildingStorage(BuildingKind.OilWell, 20,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Oil, 20)));
            // From era 5 on, build costs use processed goods only, with no wood or stone.
            balance.SetBuildingBuildCost(BuildingKind.OilWell,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 4), new ResourceStorageCapacity(ResourceId.Machines, 1)));
            balance.SetBuildingWorkerSlots(BuildingKind.OilWell, 2);
            balance.SetBuildingFootprint(BuildingKind.OilWell, 3, 3);
            balance.SetBuildingUnlockEra(BuildingKind.OilWell, 5);
            balance.SetBuildingStorage(BuildingKind.Refinery, 28,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Oil, 8), new ResourceStorageCapacity(ResourceId.Fuel, 8), new ResourceStorageCapacity(ResourceId.Plastics, 8)));
            balance.SetBuildingBuildCost(BuildingKind.Refinery,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 6), new ResourceStorageCapacity(ResourceId.MachineParts, 4), new ResourceStorageCapacity(ResourceId.Machines, 1)));
            balance.SetBuildingWorkerSlots(BuildingKind.Refinery, 3);
            balance.SetBuildingFootprint(BuildingKind.Refinery, 4, 3);
            balance.SetBuildingUnlockEra(BuildingKind.Refinery, 5);
            balance.SetBuildingStorage(BuildingKind.PowerPlant, 24,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Fuel, 8), new ResourceStorageCapacity(ResourceId.Electricity, 12)));
            balance.SetBuildingBuildCost(BuildingKind.PowerPlant,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 8), new ResourceStorageCapacity(ResourceId.Machines, 1)));
            balance.SetBuildingWorkerSlots(BuildingKind.PowerPlant, 2);
            balance.SetBuildingFootprint(BuildingKind.PowerPlant, 4, 3);
            balance.SetBuildingUnlockEra(BuildingKind.PowerPlant, 5);
            balance.SetBuildingStorage(BuildingKind.ElectronicsFactory, 28,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Plastics, 8), new ResourceStorageCapacity(ResourceId.MachineParts, 4), new ResourceStorageCapacity(ResourceId.Electricity, 8), new ResourceStorageCapacity(ResourceId.Electronics, 6)));
            balance.SetBuildingBuildCost(BuildingKind.ElectronicsFactory,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 6), new ResourceStorageCapacity(ResourceId.Machines, 2), new ResourceStorageCapacity(ResourceId.Plastics, 2)));
            balance.SetBuildingWorkerSlots(BuildingKind.ElectronicsFactory, 3);
            balance.SetBuildingFootprint(BuildingKind.ElectronicsFactory, 4, 3);
            balance.SetBuildingUnlockEra(BuildingKind.ElectronicsFactory, 5);
            balance.SetBuildingStorage(BuildingKind.SiliconMine, 20,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Silicon, 20)));
            balance.SetBuildingBuildCost(BuildingKind.SiliconMine,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 6), new ResourceStorageCapacity(ResourceId.Machines, 1)));
            balance.SetBuildingWorkerSlots(BuildingKind.SiliconMine, 2);
            balance.SetBuildingFootprint(BuildingKind.SiliconMine, 3, 3);
            // Era-6 kinds form the highest unlock tier set in the fallback.
            balance.SetBuildingUnlockEra(BuildingKind.SiliconMine, 6);
            balance.SetBuildingStorage(BuildingKind.ChipFab, 30,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Silicon, 8), new ResourceStorageCapacity(ResourceId.Plastics, 6), new ResourceStorageCapacity(ResourceId.Electricity, 8), new ResourceStorageCapacity(ResourceId.Chips, 6)));
            balance.SetBuildingBuildCost(BuildingKind.ChipFab,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 8), new ResourceStorageCapacity(ResourceId.Electronics, 2), new ResourceStorageCapacity(ResourceId.Plastics, 4)));
            balance.SetBuildingWorkerSlots(BuildingKind.ChipFab, 3);
            balance.SetBuildingFootprint(BuildingKind.ChipFab, 4, 3);
            balance.SetBuildingUnlockEra(BuildingKind.ChipFab, 6);
            balance.SetBuildingStorage(BuildingKind.DataCenter, 28,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Chips, 6), new ResourceStorageCapacity(ResourceId.Electricity, 10), new ResourceStorageCapacity(ResourceId.Data, 8)));
            balance.SetBuildingBuildCost(BuildingKind.DataCenter,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 8), new ResourceStorageCapacity(ResourceId.Electronics, 4), new ResourceStorageCapacity(ResourceId.Chips, 1)));
            balance.SetBuildingWorkerSlots(BuildingKind.DataCenter, 2);
            balance.SetBuildingFootprint(BuildingKind.DataCenter, 4, 4);
            balance.SetBuildingUnlockEra(BuildingKind.DataCenter, 6);
            balance.SetBuildingStorage(BuildingKind.AiCore, 32,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Chips, 6), new ResourceStorageCapacity(ResourceId.Data, 8), new ResourceStorageCapacity(ResourceId.Electricity, 10), new ResourceStorageCapacity(ResourceId.AiCore, 2)));
            balance.SetBuildingBuildCost(BuildingKind.AiCore,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Electronics, 6), new ResourceStorageCapacity(ResourceId.Chips, 2), new ResourceStorageCapacity(ResourceId.Data, 2)));
            balance.SetBuildingWorkerSlots(BuildingKind.AiCore, 2);
            balance.SetBuildingFootprint(BuildingKind.AiCore, 4, 4);
            balance.SetBuildingUnlockEra(BuildingKind.AiCore, 6);
            balance.SetBuildingStorage(BuildingKind.Spaceport, 36,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.AiCore, 2), new ResourceStorageCapacity(ResourceId.Machines, 4), new ResourceStorageCapacity(ResourceId.Fuel, 10), new ResourceStorageCapacity(ResourceId.Spacecraft, 1)));
            balance.SetBuildingBuildCost(BuildingKind.Spaceport,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Steel, 12), new ResourceStorageCapacity(ResourceId.Machines, 3), new ResourceStorageCapacity(ResourceId.Electronics, 4)));
            balance.SetBuildingWorkerSlots(BuildingKind.Spaceport, 3);
            balance.SetBuildingFootprint(BuildingKind.Spaceport, 5, 4);
            balance.SetBuildingUnlockEra(BuildingKind.Spaceport, 6);
            // Military and defensive kinds with zero storage still get unlock era 1 from
            // SetBuildingStorage. Barracks has workers, so it can be upgraded; Wall and WatchTower
            // have none.
            balance.SetBuildingStorage(BuildingKind.Barracks, 0, CreateResourceCapacities());
            balance.SetBuildingBuildCost(
                BuildingKind.Barracks,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 35),
                    new ResourceStorageCapacity(ResourceId.Stone, 15)));
            balance.SetBuildingWorkerSlots(BuildingKind.Barracks, 2);
            balance.SetBuildingFootprint(BuildingKind.Barracks, 3, 3);

            balance.SetBuildingStorage(BuildingKind.Wall, 0, CreateResourceCapacities());
            balance.SetBuildingBuildCost(
                BuildingKind.Wall,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Stone, 8)));
            balance.SetBuildingWorkerSlots(BuildingKind.Wall, 0);
            balance.SetBuildingFootprint(BuildingKind.Wall, 1, 1);

            balance.SetBuildingStorage(BuildingKind.WatchTower, 0, CreateResourceCapacities());
            balance.SetBuildingBuildCost(
                BuildingKind.WatchTower,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 20),
                    new ResourceStorageCapacity(ResourceId.Stone, 18)));
            balance.SetBuildingWorkerSlots(BuildingKind.WatchTower, 0);
            balance.SetBuildingFootprint(BuildingKind.WatchTower, 2, 2);
            balance.SetBuildingStorage(
                BuildingKind.HeroBase,
                24,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 12),
                    new ResourceStorageCapacity(ResourceId.Stone, 6),
                    new ResourceStorageCapacity(ResourceId.Bread, 6)));
            balance.SetBuildingBuildCost(
                BuildingKind.HeroBase,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 40),
                    new ResourceStorageCapacity(ResourceId.Stone, 20)));
            balance.SetBuildingWorkerSlots(BuildingKind.HeroBase, 1);
            balance.SetBuildingFootprint(BuildingKind.HeroBase, 3, 3);
            balance.SetBuildingStorage(
                BuildingKind.Market,
                64,
                CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Bread, 48),
                    new ResourceStorageCapacity(ResourceId.Berries, 16),
                    new ResourceStorageCapacity(ResourceId.Meat, 16)));
            balance.SetBuildingBuildCost(
                BuildingKind.Market,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 25)));
            balance.SetBuildingWorkerSlots(BuildingKind.Market, 4);
            balance.SetBuildingFootprint(BuildingKind.Market, 3, 3);

            // Service buildings without storage. Their workers make them upgradeable, and their
            // radius is set further down.
            balance.SetBuildingStorage(BuildingKind.Well, 0, CreateResourceCapacities());
            balance.SetBuildingBuildCost(
                BuildingKind.Well,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Stone, 15)));
            balance.SetBuildingWorkerSlots(BuildingKind.Well, 2);
            balance.SetBuildingFootprint(BuildingKind.Well, 1, 1);

            balance.SetBuildingStorage(BuildingKind.FirewatchPost, 0, CreateResourceCapacities());
            balance.SetBuildingBuildCost(
                BuildingKind.FirewatchPost,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 10)));
            balance.SetBuildingWorkerSlots(BuildingKind.FirewatchPost, 2);
            balance.SetBuildingFootprint(BuildingKind.FirewatchPost, 1, 1);

            balance.SetBuildingStorage(BuildingKind.HealerHut, 0, CreateResourceCapacities());
            balance.SetBuildingBuildCost(
                BuildingKind.HealerHut,
                CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 15)));
            balance.SetBuildingWorkerSlots(BuildingKind.HealerHut, 1);
            balance.SetBuildingFootprint(BuildingKind.HealerHut, 2, 2);

            // The Road's build cost is all zero, and CanManuallyUpgrade excludes it by name.
            balance.SetBuildingStorage(BuildingKind.Road, 0, CreateResourceCapacities());
            balance.SetBuildingBuildCost(BuildingKind.Road, CreateResourceCapacities());
            balance.SetBuildingWorkerSlots(BuildingKind.Road, 0);
            balance.SetBuildingFootprint(BuildingKind.Road, 1, 1);
            // Footprints for kinds configured earlier. The order does not matter, because
            // SetBuildingFootprint only writes the two arrays.
            balance.SetBuildingFootprint(BuildingKind.Hut, 2, 2);
            balance.SetBuildingFootprint(BuildingKind.Storage, 4, 4);
            balance.SetBuildingFootprint(BuildingKind.TownHall, 4, 4);

            // Only these four kinds get a non-zero service radius; every other kind reports 0 from
            // GetServiceRadius.
            balance.SetBuildingServiceRadius(BuildingKind.Well, 25);
            balance.SetBuildingServiceRadius(BuildingKind.Market, 30);
            balance.SetBuildingServiceRadius(BuildingKind.FirewatchPost, 35);
            balance.SetBuildingServiceRadius(BuildingKind.HealerHut, 35);

            // Levels 1 to 5 replace the placeholders from CreateHomeLevels and raise MaxHomeLevel
            // to 5. Levels 6 to 8 keep their placeholders and stay out of reach of GetHomeLevel.
            balance.SetHomeLevel(
                new HomeLevelBalance(
                    1,
                    10,
                    HomeNeedSet.Create(true, true, 1, false, false, false, false),
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 5)),
                    burningDurationTicks: 10 * TicksPerMinute));
            balance.SetHomeLevel(
                new HomeLevelBalance(
                    2,
                    16,
                    HomeNeedSet.Create(true, false, 2, true, false, false, false),
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 15)),
                    burningDurationTicks: 10 * TicksPerMinute));
            balance.SetHomeLevel(
                new HomeLevelBalance(
                    3,
                    24,
                    HomeNeedSet.Create(true, false, 2, false, true, true, true),
                    CreateResourceCapacities(
                        new ResourceStorageCapacity(ResourceId.Wood, 25),
                        new ResourceStorageCapacity(ResourceId.Stone, 10)),
                    burningDurationTicks: 10 * TicksPerMinute));
            // Levels 4 and 5 pass an extra resource vector to HomeNeedSet.Create, and their own
            // vectors list goods beyond wood and stone.
            balance.SetHomeLevel(
                new HomeLevelBalance(
                    4,
                    32,
                    HomeNeedSet.Create(true, false, 2, true, true, true, true,
                        CreateResourceCapacities(
                            new ResourceStorageCapacity(ResourceId.BronzeTools, 1),
                            new ResourceStorageCapacity(ResourceId.Pottery, 1))),
                    CreateResourceCapacities(
                        new ResourceStorageCapacity(ResourceId.Wood, 35),
                        new ResourceStorageCapacity(ResourceId.Stone, 20),
                        new ResourceStorageCapacity(ResourceId.Tools, 2),
                        new ResourceStorageCapacity(ResourceId.BronzeTools, 2),
                        new ResourceStorageCapacity(ResourceId.Pottery, 2)),
                    burningDurationTicks: 10 * TicksPerMinute));
            balance.SetHomeLevel(
                new HomeLevelBalance(
                    5,
                    44,
                    HomeNeedSet.Create(true, false, 2, true, true, true, true,
                        CreateResourceCapacities(
                            new ResourceStorageCapacity(ResourceId.SteelTools, 1),
                            new ResourceStorageCapacity(ResourceId.Cloth, 1))),
                    CreateResourceCapacities(
                        new ResourceStorageCapacity(ResourceId.Wood, 45),
                        new ResourceStorageCapacity(ResourceId.Stone, 30),
                        new ResourceStorageCapacity(ResourceId.BronzeTools, 3),
                        new ResourceStorageCapacity(ResourceId.SteelTools, 2),
                        new ResourceStorageCapacity(ResourceId.Cloth, 2)),
                    burningDurationTicks: 10 * TicksPerMinute));

            return balance;
        }

        /// <summary>
        /// Reads the price slot for the resource without bounds handling beyond the array's own.
        /// </summary>
        public Fix GetBasePrice(ResourceId resource)
        {
            return _basePrices[ResourceIds.ToIndex(resource)];
        }

        /// <summary>
        /// Applies the markup as a multiplier: a base price of 4 with a markup of 0.25 gives 4 ×
        /// 1.25 = 5. With the fallback markup of zero, the result equals the base price.
        /// </summary>
        public Fix GetMarketPrice(ResourceId resource)
        {
            return GetBasePrice(resource) * (Fix.One + MarketMarkup);
        }

        /// <summary>
        /// professionId must not be null, because its Length is read first. The empty string and
        /// the ids child, unemployed and retired return zero before any lookup.
        /// </summary>
        public Fix GetWagePerMinute(string professionId)
        {
            // Children, unemployed and retired citizens earn no wage.
            if (professionId.Length == 0 ||
                string.Equals(professionId, "child", StringComparison.Ordinal) ||
                string.Equals(professionId, "unemployed", StringComparison.Ordinal) ||
                string.Equals(professionId, "retired", StringComparison.Ordinal))
            {
                return Fix.Zero;
            }

            // Linear ordinal search, so if two entries share an id the first one wins.
            for (int i = 0; i < _wages.Length; i++)
            {
                if (string.Equals(_wages[i].ProfessionId, professionId, StringComparison.Ordinal))
                {
                    return _wages[i].WagePerMinute;
                }
            }

            // Any profession not in the wage list earns 1 per minute, the same as farmer and
            // vendor in the fallback.
            return Fix.FromInt(1);
        }

        public int GetStorageCapacity(BuildingKind kind)
        {
            return _buildingStorageCapacities[ToBuildingKindIndex(kind)];
        }

        /// <summary>
        /// For an upgradeable kind, this scales the base total by level. Storage's 192 becomes 240
        /// at level 2 and 288 at level 3, and levels outside 1 to 3 are clamped by
        /// ScaleByManualLevel.
        /// </summary>
        public int GetStorageCapacityForLevel(BuildingKind kind, int level)
        {
            int baseCapacity = GetStorageCapacity(kind);
            // Kinds that can't be upgraded, or that have no storage (a total of 0), keep their
            // base value at any level.
            if (!CanManuallyUpgrade(kind) || baseCapacity <= 0)
            {
                return baseCapacity;
            }
            return ScaleByManualLevel(baseCapacity, level, ManualUpgradeStorageBonusPercentPerLevel);
        }

        /// <summary>
        /// Returns a new array, so callers may change it without touching the balance's table.
        /// </summary>
        public int[] CopyResourceStorageCapacities(BuildingKind kind)
        {
            int[] source = _buildingResourceStorageCapacities[ToBuildingKindIndex(kind)];
            int[] copy = new int[ResourceIds.Count];
            Array.Copy(source, copy, copy.Length);
            return copy;
        }

        /// <summary>
        /// Scales each positive per-resource cap by level, then trims it to the scaled total. For
        /// Storage at level 2, wood 96 becomes 120 with a total of 240. For the Town Hall at level
        /// 3, wood 128 becomes 192 with a total of 384.
        /// </summary>
        public int[] CopyResourceStorageCapacitiesForLevel(BuildingKind kind, int level)
        {
            int[] copy = CopyResourceStorageCapacities(kind);
            // Non-upgradeable kinds get the plain copy, so their caps never change with level.
            if (!CanManuallyUpgrade(kind))
            {
                return copy;
            }
            int totalCapacity = GetStorageCapacityForLevel(kind, level);
            for (int i = 0; i < copy.Length; i++)
            {
                // Zero caps stay zero, so a resource a building can't hold never gains room
                // through upgrades.
                if (copy[i] > 0)
                {
                    // The Min keeps any single resource from exceeding the scaled total. Both
                    // values use the same percentage, so the trim only matters for a cap that
                    // already equalled the total, where rounding is identical anyway.
                    copy[i] = Math.Min(
                        totalCapacity,
                        ScaleByManualLevel(copy[i], level, ManualUpgradeStorageBonusPercentPerLevel));
                }
            }
            return copy;
        }

        public int GetServiceRadius(BuildingKind kind)
        {
            return _buildingServiceRadii[ToBuildingKindIndex(kind)];
        }

        public int GetWorkerSlots(BuildingKind kind)
        {
            return _buildingWorkerSlots[ToBuildingKindIndex(kind)];
        }

        /// <summary>
        /// Adds one slot per level above 1, up to the kind's own ceiling. Field with 3 slots gives
        /// 5 at level 3, and a level-4 Town Hall gives 2 + 3 = 5. Level 0 or below gives the base
        /// count.
        /// </summary>
        public int GetWorkerSlotsForLevel(BuildingKind kind, int level)
        {
            int baseSlots = GetWorkerSlots(kind);
            // A zero base blocks upgrades already (CanManuallyUpgrade needs slots), but the check
            // keeps the result at the base for such kinds as well.
            if (!CanManuallyUpgrade(kind) || baseSlots <= 0)
            {
                return baseSlots;
            }
            return baseSlots + Math.Max(
                0,
                Math.Min(GetMaxManualBuildingLevel(kind), level) - 1);
        }

        /// <summary>
        /// Returns a whole-number percent. Non-upgradeable kinds run at 100. Others get 25 per
        /// level above 1 up to their ceiling, so a level-3 Mill reports 150 and a level-9 input is
        /// treated as the ceiling.
        /// </summary>
        public int GetManualProductionSpeedPercent(BuildingKind kind, int level)
        {
            if (!CanManuallyUpgrade(kind))
            {
                return 100;
            }
            return 100 + Math.Max(
                0,
                Math.Min(GetMaxManualBuildingLevel(kind), level) - 1) *
                ManualUpgradeSpeedBonusPercentPerLevel;
        }

        /// <summary>
        /// The stored number from CreateDefaultWorkerPriorities or SetBuildingWorkerPriority; kinds
        /// never listed report 500.
        /// </summary>
        public int GetWorkerPriority(BuildingKind kind)
        {
            return _buildingWorkerPriorities[ToBuildingKindIndex(kind)];
        }

        public int GetFootprintWidth(BuildingKind kind)
        {
            return _buildingFootprintWidths[ToBuildingKindIndex(kind)];
        }

        public int GetFootprintHeight(BuildingKind kind)
        {
            return _buildingFootprintHeights[ToBuildingKindIndex(kind)];
        }

        /// <summary>
        /// Fresh copy of the stored build cost, full resource length, so callers can change it
        /// freely.
        /// </summary>
        public int[] CopyBuildingBuildCost(BuildingKind kind)
        {
            int[] source = _buildingBuildCosts[ToBuildingKindIndex(kind)];
            int[] copy = new int[ResourceIds.Count];
            Array.Copy(source, copy, copy.Length);
            return copy;
        }

        /// <summary>
        /// Cost to go from currentLevel to the next level: the build cost times currentLevel. Mill
        /// from level 2 costs 50 wood and 20 stone, and GetResourceCostCoinValue values that at 140
        /// with fallback prices.
        /// </summary>
        public int[] CopyBuildingUpgradeCost(BuildingKind kind, int currentLevel)
        {
            int[] copy = CopyBuildingBuildCost(kind);
            // Returns an all-zero vector when no upgrade applies: a locked or non-upgradeable
            // kind, a level below 1, or a kind already at its ceiling (3, or 4 for the Town Hall).
            if (!CanManuallyUpgrade(kind) ||
                currentLevel < 1 ||
                currentLevel >= GetMaxManualBuildingLevel(kind))
            {
                Array.Clear(copy, 0, copy.Length);
                return copy;
            }
            int multiplier = currentLevel;
            for (int i = 0; i < copy.Length; i++)
            {
                // Multiplication is checked, so an overflowing product throws OverflowException
                // instead of wrapping to a negative cost.
                checked
                {
                    copy[i] *= multiplier;
                }
            }
            return copy;
        }

        /// <summary>
        /// Hut, Road, Farm and Kitchen are excluded by name. Every other kind must have at least
        /// one worker slot and be unlocked in the current era, so the answer can change when
        /// SetEraIndex runs.
        /// </summary>
        public bool CanManuallyUpgrade(BuildingKind kind)
        {
            if (kind == BuildingKind.Hut || kind == BuildingKind.Road ||
                kind == BuildingKind.Farm || kind == BuildingKind.Kitchen)
            {
                return false;
            }
            return GetWorkerSlots(kind) > 0 && IsBuildingUnlocked(kind);
        }

        /// <summary>
        /// A stored era of 0 means the kind was never configured and stays locked. Otherwise the
        /// kind unlocks once EraIndex reaches it: CopperMine (era 2) is locked at era 1 and open
        /// after SetEraIndex(2).
        /// </summary>
        public bool IsBuildingUnlocked(BuildingKind kind)
        {
            int unlockEra = _buildingUnlockEras[ToBuildingKindIndex(kind)];
            return unlockEra > 0 && unlockEra <= EraIndex;
        }

        /// <summary>
        /// Values a resource vector in coins using base prices, not market prices. Mill's build
        /// cost of 25 wood and 10 stone at price 2 each comes to 70. The vector must be exactly
        /// ResourceIds.Count long or an ArgumentException is thrown.
        /// </summary>
        public Fix GetResourceCostCoinValue(int[] cost)
        {
            if (cost.Length != ResourceIds.Count)
            {
                throw new ArgumentException("Cost length does not match resource count.", nameof(cost));
            }

            Fix total = Fix.Zero;
            for (int i = 0; i < cost.Length; i++)
            {
                // Zero and negative counts are skipped, so they add nothing to the total.
                if (cost[i] > 0)
                {
                    // Treats position i as the ResourceId with that numeric value and passes it
                    // back through GetBasePrice.
                    total += GetBasePrice((ResourceId)i) * Fix.FromInt(cost[i]);
                }
            }
            return total;
        }

        /// <summary>
        /// Raises value by bonusPercentPerLevel for each level above 1, with level clamped to 1
        /// through MaxManualBuildingLevels, and rounds up. Zero or negative input returns 0.
        /// </summary>
        private static int ScaleByManualLevel(int value, int level, int bonusPercentPerLevel)
        {
            if (value <= 0)
            {
                return 0;
            }
            // The clamp uses the shared ceiling of 3 for every kind, including the Town Hall.
            int clampedLevel = Math.Max(1, Math.Min(MaxManualBuildingLevels, level));
            int percent = 100 + (clampedLevel - 1) * bonusPercentPerLevel;
            // Adding 99 before dividing by 100 rounds up: 10 at level 2 gives (1250 + 99) / 100 =
            // 13. The Max keeps the result from ever dropping below the input.
            return Math.Max(value, (value * percent + 99) / 100);
        }

        public int MaxHomeLevel => _maxHomeLevel;

        /// <summary>
        /// Shared ceiling for ordinary kinds; GetMaxManualBuildingLevel gives the per-kind value,
        /// which is 4 for the Town Hall.
        /// </summary>
        public int MaxManualBuildingLevel => MaxManualBuildingLevels;

        public int GetMaxManualBuildingLevel(BuildingKind kind)
        {
            return kind == BuildingKind.TownHall
                ? MaxTownHallBuildingLevels
                : MaxManualBuildingLevels;
        }

        /// <summary>
        /// Linear ordinal search by id; the first match wins. On a miss, item is set to its default
        /// and false is returned.
        /// </summary>
        public bool TryGetHeroItem(string itemId, out HeroItemDefinition item)
        {
            for (int i = 0; i < _heroItems.Length; i++)
            {
                if (string.Equals(_heroItems[i].Id, itemId, StringComparison.Ordinal))
                {
                    item = _heroItems[i];
                    return true;
                }
            }
            item = default(HeroItemDefinition);
            return false;
        }

        /// <summary>
        /// Matches on the recipe's ItemId, so a recipe is found through the id of the item it
        /// makes. In the fallback, every hero item has exactly one recipe.
        /// </summary>
        public bool TryGetHeroRecipe(string itemId, out HeroRecipeDefinition recipe)
        {
            for (int i = 0; i < _heroRecipes.Length; i++)
            {
                if (string.Equals(_heroRecipes[i].ItemId, itemId, StringComparison.Ordinal))
                {
                    recipe = _heroRecipes[i];
                    return true;
                }
            }
            recipe = default(HeroRecipeDefinition);
            return false;
        }

        /// <summary>
        /// Same lookup pattern as the item search, keyed by ability id.
        /// </summary>
        public bool TryGetHeroAbility(string abilityId, out HeroAbilityDefinition ability)
        {
            for (int i = 0; i < _heroAbilities.Length; i++)
            {
                if (string.Equals(_heroAbilities[i].Id, abilityId, StringComparison.Ordinal))
                {
                    ability = _heroAbilities[i];
                    return true;
                }
            }
            ability = default(HeroAbilityDefinition);
            return false;
        }

        /// <summary>
        /// Same lookup pattern again, keyed by upgrade id.
        /// </summary>
        public bool TryGetCyberUpgrade(string upgradeId, out CyberUpgradeDefinition upgrade)
        {
            for (int i = 0; i < _cyberUpgrades.Length; i++)
            {
                if (string.Equals(_cyberUpgrades[i].Id, upgradeId, StringComparison.Ordinal))
                {
                    upgrade = _cyberUpgrades[i];
                    return true;
                }
            }
            upgrade = default(CyberUpgradeDefinition);
            return false;
        }

        /// <summary>
        /// Clamps the level into the range 1 to MaxHomeLevel before indexing. With the fallback's
        /// maximum of 5, level 0 returns level 1 and level 7 returns level 5, so callers never get
        /// an out-of-range index.
        /// </summary>
        public HomeLevelBalance GetHomeLevel(int level)
        {
            int index = Math.Max(1, Math.Min(MaxHomeLevel, level));
            return _homeLevels[index];
        }

        /// <summary>
        /// A rate of zero or less returns int.MaxValue, meaning no arrival interval is ever
        /// reached. Otherwise a fixed constant is divided by the raw fixed-point rate, so doubling
        /// the rate halves the interval; the result is at least 1 tick.
        /// </summary>
        public int GetImmigrationIntervalTicks()
        {
            if (ImmigrationBasePerMinute <= Fix.Zero)
            {
                return int.MaxValue;
            }

            long intervalTicks = 60000L / ImmigrationBasePerMinute.Raw;
            return Math.Max(1, (int)intervalTicks);
        }

        /// <summary>
        /// Blocks only when an artery is required, the city is not connected, and the unconnected
        /// multiplier is zero or less. The fallback requires an artery with a multiplier of zero,
        /// so an unconnected city gets no immigrants.
        /// </summary>
        public bool IsImmigrationBlockedByTradeArtery(bool isTradeArteryConnected)
        {
            return ImmigrationRequiresTradeArtery
                && !isTradeArteryConnected
                && UnconnectedImmigrationMultiplier <= Fix.Zero;
        }

        /// <summary>
        /// Throwing lookup: an unknown id raises an ArgumentException that names the id. Use
        /// TryGetTradeNation where a miss is expected.
        /// </summary>
        public TradeNationDefinition GetTradeNation(string nationId)
        {
            for (int i = 0; i < _tradeNations.Length; i++)
            {
                if (string.Equals(_tradeNations[i].Id, nationId, StringComparison.Ordinal))
                {
                    return _tradeNations[i];
                }
            }
            throw new ArgumentException("Unknown trade nation " + nationId + ".", nameof(nationId));
        }

        /// <summary>
        /// Non-throwing form of GetTradeNation; on a miss, definition is set to its default.
        /// </summary>
        public bool TryGetTradeNation(string nationId, out TradeNationDefinition definition)
        {
            for (int i = 0; i < _tradeNations.Length; i++)
            {
                if (string.Equals(_tradeNations[i].Id, nationId, StringComparison.Ordinal))
                {
                    definition = _tradeNations[i];
                    return true;
                }
            }
            definition = default(TradeNationDefinition);
            return false;
        }

        /// <summary>
        /// Picks the unlocked transport with the largest capacity per trip. Scanning in order with
        /// &gt;=, a later entry with equal capacity replaces an earlier one. With capacities 6, 12
        /// and 24 needing eras 1, 2 and 3, era 2 returns the 12-capacity entry.
        /// </summary>
        public TradeTransportDefinition GetBestTradeTransport(int eraIndex)
        {
            // The first entry is the starting candidate whatever its RequiredEra. An empty array
            // falls back to the first built-in transport, so the method always returns a value.
            TradeTransportDefinition best = _tradeTransports.Length > 0
                ? _tradeTransports[0]
                : CreateFallbackTradeTransports()[0];
            for (int i = 0; i < _tradeTransports.Length; i++)
            {
                TradeTransportDefinition transport = _tradeTransports[i];
                if (transport.RequiredEra <= eraIndex && transport.CapacityPerTrip >= best.CapacityPerTrip)
                {
                    best = transport;
                }
            }
            return best;
        }

        /// <summary>
        /// Applies one economy value by string key. Unknown keys are ignored without error. Integer
        /// counts are floored from Fix and clamped, while money values and the markup are stored as
        /// given.
        /// </summary>
        internal void SetEconomyValue(string id, Fix value)
        {
            switch (id)
            {
                case "income_tax": IncomeTaxRate = value; break;
                case "rent_per_resident_min": RentPerResidentMinute = value; break;
                case "starting_treasury": StartingTreasury = value; break;
                case "starting_citizen_money": StartingCitizenMoney = value; break;
                case "starting_wood": StartingWood = Math.Max(0, value.FloorToInt()); break;
                case "starting_stone": StartingStone = Math.Max(0, value.FloorToInt()); break;
                case "starting_wheat": StartingWheat = Math.Max(0, value.FloorToInt()); break;
                case "starting_bread": StartingBread = Math.Max(0, value.FloorToInt()); break;
                // starting_food and starting_berries both write StartingBerries; if both keys
                // appear, the later one wins.
                case "starting_food":
                case "starting_berries":
                    StartingBerries = Math.Max(0, value.FloorToInt()); break;
                case "starting_tools": StartingTools = Math.Max(0, value.FloorToInt()); break;
                case "market_markup": MarketMarkup = value; break;
                case "carry_capacity_era1": CarryCapacity = Math.Max(1, value.FloorToInt()); break;
                // Event-system tunables
                case "raid_first_tick": RaidFirstTick = Math.Max(0, value.FloorToInt()); break;
                case "raid_interval_ticks": RaidIntervalTicks = Math.Max(0, value.FloorToInt()); break;
                case "raid_jitter_ticks": RaidJitterTicks = Math.Max(0, value.FloorToInt()); break;
                case "raid_base_unit_count": RaidBaseUnitCount = Math.Max(0, value.FloorToInt()); break;
                // Kept at 1 or more, so the value can always be used as a divisor.
                case "raid_wealth_divisor": RaidWealthDivisor = Math.Max(1, value.FloorToInt()); break;
                case "raid_resource_loot": RaidResourceLoot = Math.Max(0, value.FloorToInt()); break;
                case "raid_citizen_loss": RaidCitizenLoss = Math.Max(0, value.FloorToInt()); break;
                case "raid_building_damage": RaidBuildingDamage = Math.Max(0, value.FloorToInt()); break;
                // Given in minutes and converted to ticks, at least 1.
                case "trade_interval_min": TradeIntervalTicks = ToMinuteTicks(value); break;
            }
        }

        /// <summary>
        /// Applies one citizen value by string key, ignoring unknown keys. Minute keys become
        /// ticks, probabilities are clamped to the range 0 to 1, and every year or age key triggers
        /// RecomputeAgeTicks so the tick values stay in step.
        /// </summary>
        internal void SetCitizenValue(string id, Fix value)
        {
            switch (id)
            {
                case "food_interval_min": FoodIntervalTicks = ToMinuteTicks(value); break;
                case "water_interval_min": WaterIntervalTicks = ToMinuteTicks(value); break;
                case "tools_interval_min": ToolsIntervalTicks = ToMinuteTicks(value); break;
                case "hunger_grace_min": HungerGraceTicks = ToMinuteTicks(value); break;
                case "thirst_grace_min": ThirstGraceTicks = ToMinuteTicks(value); break;
                case "sickness_grace_min": SicknessGraceTicks = ToMinuteTicks(value); break;
                // Divides by 10, so the configured number is ten times the stored threshold.
                case "happiness_emigrate_threshold": HappinessEmigrateThreshold = value / Fix.FromInt(10); break;
                case "immigration_base_per_min": ImmigrationBasePerMinute = value; break;
                case "immigration_happiness_mult": ImmigrationHappinessMultiplier = value; break;
                // Any positive value means true; zero or a negative value means false.
                case "immigration_requires_trade_artery": ImmigrationRequiresTradeArtery = value > Fix.Zero; break;
                case "unconnected_immigration_mult": UnconnectedImmigrationMultiplier = ClampUnit(value); break;
                case "base_home_capacity": BaseHomeCapacity = Math.Max(1, value.FloorToInt()); break;
                case "base_fill_interval_ticks": BaseFillIntervalTicks = Math.Max(1, value.FloorToInt()); break;
                case "townhall_courtiers_per_level":
                    TownHallCourtierCapacityPerLevel = Math.Max(0, value.FloorToInt()); break;
                // Changing the year length rescales all three age tick values at once.
                case "year_ticks":
                    YearTicks = Math.Max(1, value.FloorToInt());
                    RecomputeAgeTicks();
                    break;
                // Clamped only to be non-negative, not against the elder age. Setting it after
                // elder_age_years can therefore leave ChildAgeTicks at or above ElderAgeTicks.
                // Setting child, then elder, then lifespan keeps the three rising.
                case "child_age_years":
                    _childAgeYears = Math.Max(0, value.FloorToInt());
                    RecomputeAgeTicks();
                    break;
                // Forced to at least one year past the current child age: with a child age of 16,
                // a configured 10 becomes 17.
                case "elder_age_years":
                    _elderAgeYears = Math.Max(_childAgeYears + 1, value.FloorToInt());
                    RecomputeAgeTicks();
                    break;
                // Forced to at least one year past the current elder age; RecomputeAgeTicks
                // applies the same guard again in case the elder age rises later.
                case "max_lifespan_years":
                    _maxLifespanYears = Math.Max(_elderAgeYears + 1, value.FloorToInt());
                    RecomputeAgeTicks();
                    break;
                case "elder_death_base_per_year": ElderDeathBasePerYear = ClampUnit(value); break;
                case "elder_death_max_per_year": ElderDeathMaxPerYear = ClampUnit(value); break;
                case "birth_check_interval_min": BirthCheckIntervalTicks = ToMinuteTicks(value); break;
                // Floored and kept at 1 or more.
                case "birth_chance_per_check": BirthChanceOneIn = Math.Max(1, value.FloorToInt()); break;
                case "birth_max_average_hunger": BirthMaxAverageHunger = value; break;
                case "birth_min_happiness": BirthMinHappiness = value; break;
                case "dependent_food_share": DependentFoodShare = ClampUnit(value); break;
                case "emigration_grace_min": EmigrationGraceTicks = ToMinuteTicks(value); break;
                case "home_upgrade_stable_min": HomeUpgradeStableTicks = ToMinuteTicks(value); break;
                case "service_walker_cycle_min": ServiceWalkerCycleTicks = ToMinuteTicks(value); break;
                case "fire_risk_grace_min": FireRiskGraceTicks = ToMinuteTicks(value); break;
                case "fire_risk_jitter_min": FireRiskJitterTicks = ToMinuteTicks(value); break;
                case "burning_duration_min": BurningDurationTicks = ToMinuteTicks(value); break;
            }
        }

        /// <summary>
        /// Maps r_* recipe ids to their cycle fields; unknown ids are ignored. The value is stored
        /// without clamping.
        /// </summary>
        internal void SetRecipeCycle(string recipeId, int cycleTicks)
        {
            switch (recipeId)
            {
                case "r_wheat": WheatCycleTicks = cycleTicks; break;
                case "r_flour": FlourCycleTicks = cycleTicks; break;
                case "r_bread": BreadCycleTicks = cycleTicks; break;
                case "r_tools": ToolsCycleTicks = cycleTicks; break;
                case "r_bronze_tools": BronzeToolsCycleTicks = cycleTicks; break;
                case "r_copper": CopperCycleTicks = cycleTicks; break;
                case "r_tin": TinCycleTicks = cycleTicks; break;
                case "r_bronze": BronzeCycleTicks = cycleTicks; break;
                case "r_clay": ClayCycleTicks = cycleTicks; break;
                case "r_pottery": PotteryCycleTicks = cycleTicks; break;
                case "r_iron": IronCycleTicks = cycleTicks; break;
                case "r_coal": CoalCycleTicks = cycleTicks; break;
                case "r_steel": SteelCycleTicks = cycleTicks; break;
                case "r_steel_tools": SteelToolsCycleTicks = cycleTicks; break;
                case "r_flax": FlaxCycleTicks = cycleTicks; break;
                case "r_cloth": ClothCycleTicks = cycleTicks; break;
                case "r_machine_parts": MachinePartsCycleTicks = cycleTicks; break;
                case "r_machines": MachinesCycleTicks = cycleTicks; break;
                case "r_appliances": AppliancesCycleTicks = cycleTicks; break;
                case "r_oil": OilCycleTicks = cycleTicks; break;
                case "r_fuel": FuelCycleTicks = cycleTicks; break;
                case "r_plastics": PlasticsCycleTicks = cycleTicks; break;
                case "r_electricity": ElectricityCycleTicks = cycleTicks; break;
                case "r_electronics": ElectronicsCycleTicks = cycleTicks; break;
                case "r_silicon": SiliconCycleTicks = cycleTicks; break;
                case "r_chips": ChipsCycleTicks = cycleTicks; break;
                case "r_data": DataCycleTicks = cycleTicks; break;
                case "r_ai_core": AiCoreCycleTicks = cycleTicks; break;
                case "r_spacecraft": SpacecraftCycleTicks = cycleTicks; break;
                case "r_berries": BerriesCycleTicks = cycleTicks; break;
                case "r_wood": WoodCycleTicks = cycleTicks; break;
                case "r_stone": StoneCycleTicks = cycleTicks; break;
            }
        }

        /// <summary>
        /// Writes one price slot; the resource is mapped through ResourceIds.ToIndex, the same
        /// mapping GetBasePrice uses.
        /// </summary>
        internal void SetBasePrice(ResourceId resource, Fix price)
        {
            _basePrices[ResourceIds.ToIndex(resource)] = price;
        }

        /// <summary>
        /// Stores the caller's array itself rather than a copy, so later changes to that array show
        /// up in GetWagePerMinute.
        /// </summary>
        internal void SetWages(ProfessionWage[] wages)
        {
            _wages = wages;
        }

        /// <summary>
        /// Null is rejected with ArgumentNullException. Unlike the hero setters, there is no
        /// fallback here.
        /// </summary>
        internal void SetBattleUnits(BattleUnitCatalog battleUnits)
        {
            _battleUnits = battleUnits ?? throw new ArgumentNullException("battleUnits");
        }

        /// <summary>
        /// A null or empty array restores the built-in fallback items, so TryGetHeroItem always has
        /// entries to search.
        /// </summary>
        internal void SetHeroItems(HeroItemDefinition[] heroItems)
        {
            _heroItems = heroItems == null || heroItems.Length == 0 ? CreateFallbackHeroItems() : heroItems;
        }

        /// <summary>
        /// Same fallback rule as the item setter.
        /// </summary>
        internal void SetHeroRecipes(HeroRecipeDefinition[] heroRecipes)
        {
            _heroRecipes = heroRecipes == null || heroRecipes.Length == 0 ? CreateFallbackHeroRecipes() : heroRecipes;
        }

        /// <summary>
        /// Same fallback rule as the item setter.
        /// </summary>
        internal void SetHeroAbilities(HeroAbilityDefinition[] heroAbilities)
        {
            _heroAbilities = heroAbilities == null || heroAbilities.Length == 0
                ? CreateFallbackHeroAbilities()
                : heroAbilities;
        }

        /// <summary>
        /// Same fallback rule as the item setter.
        /// </summary>
        internal void SetCyberUpgrades(CyberUpgradeDefinition[] cyberUpgrades)
        {
            _cyberUpgrades = cyberUpgrades == null || cyberUpgrades.Length == 0
                ? CreateFallbackCyberUpgrades()
                : cyberUpgrades;
        }

        /// <summary>
        /// Null is rejected, but an empty array is accepted; GetTradeNation then throws for every
        /// id.
        /// </summary>
        internal void SetTradeNations(TradeNationDefinition[] tradeNations)
        {
            _tradeNations = tradeNations ?? throw new ArgumentNullException("tradeNations");
        }

        /// <summary>
        /// Null is rejected. An empty array is accepted, and GetBestTradeTransport then returns the
        /// first built-in transport.
        /// </summary>
        internal void SetTradeTransports(TradeTransportDefinition[] tradeTransports)
        {
            _tradeTransports = tradeTransports ?? throw new ArgumentNullException("tradeTransports");
        }

        /// <summary>
        /// Eras start at 1, and lower values throw. Raising the era leaves stored unlock eras
        /// unchanged; it only changes what IsBuildingUnlocked and CanManuallyUpgrade report, and
        /// the default era for kinds first configured afterwards.
        /// </summary>
        internal void SetEraIndex(int eraIndex)
        {
            if (eraIndex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(eraIndex));
            }

            EraIndex = eraIndex;
        }

        internal void SetEraTransition(EraTransitionBalance transition)
        {
            EraTransition = transition;
        }

        /// <summary>
        /// Sets a kind's total storage and per-resource caps. The total must be zero or more. Each
        /// cap must be zero or more and no larger than the total, and the vector must be
        /// ResourceIds.Count long.
        /// </summary>
        internal void SetBuildingStorage(BuildingKind kind, int storageCapacity, int[] resourceStorageCapacities)
        {
            if (storageCapacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(storageCapacity));
            }
            if (resourceStorageCapacities.Length != ResourceIds.Count)
            {
                throw new ArgumentException(
                    "Resource capacity length does not match resource count.",
                    nameof(resourceStorageCapacities));
            }

            int buildingIndex = ToBuildingKindIndex(kind);
            _buildingStorageCapacities[buildingIndex] = storageCapacity;
            // Only fills an unlock era that is still 0, so calling SetBuildingUnlockEra before or
            // after this call gives the same result.
            if (_buildingUnlockEras[buildingIndex] == 0)
            {
                _buildingUnlockEras[buildingIndex] = EraIndex;
            }
            // Writes into the stored row in place. Checks run inside the loop, so a bad entry
            // throws after the total and earlier entries have already been written.
            int[] target = _buildingResourceStorageCapacities[buildingIndex];
            bool hasExplicitResourceCap = false;
            for (int i = 0; i < resourceStorageCapacities.Length; i++)
            {
                if (resourceStorageCapacities[i] < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(resourceStorageCapacities));
                }
                // Rejects a single cap larger than the total, naming the kind and resource in the
                // InvalidOperationException message. Caps are not checked as a sum.
                if (resourceStorageCapacities[i] > storageCapacity)
                {
                    throw new InvalidOperationException(
                        string.Format("{0} {1} storage cap exceeds total storage cap.", kind, (ResourceId)i));
                }
                hasExplicitResourceCap |= resourceStorageCapacities[i] > 0;
                target[i] = resourceStorageCapacities[i];
            }

            // When no cap is positive but the total is, every resource may use the whole total. A
            // kind with total 20 and an empty list can then hold up to 20 of any resource, which
            // ScaleByManualLevel later scales evenly.
            if (!hasExplicitResourceCap && storageCapacity > 0)
            {
                for (int i = 0; i < target.Length; i++)
                {
                    target[i] = storageCapacity;
                }
            }
        }

        /// <summary>
        /// Copies the cost into the stored row after checking its length; a negative entry throws
        /// after earlier entries have already been written.
        /// </summary>
        internal void SetBuildingBuildCost(BuildingKind kind, int[] buildCost)
        {
            if (buildCost.Length != ResourceIds.Count)
            {
                throw new ArgumentException("Build cost length does not match resource count.", nameof(buildCost));
            }

            int[] target = _buildingBuildCosts[ToBuildingKindIndex(kind)];
            for (int i = 0; i < buildCost.Length; i++)
            {
                if (buildCost[i] < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(buildCost));
                }
                target[i] = buildCost[i];
            }
        }

        /// <summary>
        /// Negative counts become 0, which also makes the kind non-upgradeable.
        /// </summary>
        internal void SetBuildingWorkerSlots(BuildingKind kind, int workerSlots)
        {
            _buildingWorkerSlots[ToBuildingKindIndex(kind)] = Math.Max(0, workerSlots);
        }

        /// <summary>
        /// Negative priorities become 0.
        /// </summary>
        internal void SetBuildingWorkerPriority(BuildingKind kind, int priority)
        {
            _buildingWorkerPriorities[ToBuildingKindIndex(kind)] = Math.Max(0, priority);
        }

        /// <summary>
        /// Each side is clamped to at least 1, so a footprint never has zero area.
        /// </summary>
        internal void SetBuildingFootprint(BuildingKind kind, int width, int height)
        {
            int index = ToBuildingKindIndex(kind);
            _buildingFootprintWidths[index] = Math.Max(1, width);
            _buildingFootprintHeights[index] = Math.Max(1, height);
        }

        /// <summary>
        /// Clamped to at least 1, so this setter cannot put a kind back into the never-configured 0
        /// state.
        /// </summary>
        internal void SetBuildingUnlockEra(BuildingKind kind, int unlockEra)
        {
            _buildingUnlockEras[ToBuildingKindIndex(kind)] = Math.Max(1, unlockEra);
        }

        /// <summary>
        /// Negative radii become 0.
        /// </summary>
        internal void SetBuildingServiceRadius(BuildingKind kind, int radius)
        {
            _buildingServiceRadii[ToBuildingKindIndex(kind)] = Math.Max(0, radius);
        }

        /// <summary>
        /// homeLevel.Level must be from 1 to MaxHomeLevels − 1 (8). The entry replaces that slot,
        /// and a level above the current maximum raises MaxHomeLevel, which is never lowered.
        /// </summary>
        internal void SetHomeLevel(HomeLevelBalance homeLevel)
        {
            if (homeLevel.Level <= 0 || homeLevel.Level >= _homeLevels.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(homeLevel));
            }

            _homeLevels[homeLevel.Level] = homeLevel;
            _maxHomeLevel = Math.Max(_maxHomeLevel, homeLevel.Level);
        }

        /// <summary>
        /// Builds a full-length resource vector from (resource, amount) pairs. Unlisted resources
        /// are 0, and a resource listed twice keeps the last amount. No range check happens here;
        /// the building setters reject negatives.
        /// </summary>
        internal static int[] CreateResourceCapacities(params ResourceStorageCapacity[] capacities)
        {
            int[] copy = new int[ResourceIds.Count];
            for (int i = 0; i < capacities.Length; i++)
            {
                copy[ResourceIds.ToIndex(capacities[i].Resource)] = capacities[i].Capacity;
            }
            return copy;
        }

        /// <summary>
        /// Uses the enum's numeric value directly; BuildingKindCount is sized from the largest
        /// value, so every defined kind is in range.
        /// </summary>
        private static int ToBuildingKindIndex(BuildingKind kind)
        {
            return (int)kind;
        }

        /// <summary>
        /// Allocates one zeroed resource row per building kind; it is used for both the storage-cap
        /// table and the build-cost table.
        /// </summary>
        private static int[][] CreateBuildingResourceStorageCapacities()
        {
            int[][] copy = new int[BuildingKindCount][];
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i] = new int[ResourceIds.Count];
            }
            return copy;
        }

        /// <summary>
        /// Creates a fresh array of ones for each call, so widths and heights never share storage.
        /// </summary>
        private static int[] CreateDefaultBuildingDimensions()
        {
            int[] dimensions = new int[BuildingKindCount];
            for (int i = 0; i < dimensions.Length; i++)
            {
                dimensions[i] = 1;
            }
            return dimensions;
        }

        /// <summary>
        /// Every kind starts at 500, then the listed kinds get their own numbers. Kinds missing
        /// from this list, and kinds added to BuildingKind later, keep 500.
        /// </summary>
        private static int[] CreateDefaultWorkerPriorities()
        {
            int[] priorities = new int[BuildingKindCount];
            for (int i = 0; i < priorities.Length; i++)
            {
                priorities[i] = 500;
            }
            // Values are assigned by kind, so the order of these lines does not matter; Market,
            // for example, sits after Barracks in the code but has a smaller number.
            priorities[(int)BuildingKind.Field] = 10;
            priorities[(int)BuildingKind.Mill] = 20;
            priorities[(int)BuildingKind.Bakery] = 22;
            priorities[(int)BuildingKind.Woodcutter] = 30;
            priorities[(int)BuildingKind.Toolmaker] = 32;
            priorities[(int)BuildingKind.Storage] = 40;
            priorities[(int)BuildingKind.HeroBase] = 45;
            priorities[(int)BuildingKind.StonePit] = 55;
            priorities[(int)BuildingKind.CopperMine] = 65;
            priorities[(int)BuildingKind.TinMine] = 68;
            priorities[(int)BuildingKind.ClayPit] = 75;
            priorities[(int)BuildingKind.ForagerCamp] = 78;
            priorities[(int)BuildingKind.FlaxField] = 85;
            priorities[(int)BuildingKind.IronMine] = 90;
            priorities[(int)BuildingKind.CoalMine] = 91;
            priorities[(int)BuildingKind.PotteryWorkshop] = 92;
            priorities[(int)BuildingKind.BronzeSmelter] = 93;
            priorities[(int)BuildingKind.SteelForge] = 94;
            priorities[(int)BuildingKind.Weaver] = 95;
            priorities[(int)BuildingKind.PartsWorkshop] = 96;
            priorities[(int)BuildingKind.MachineFactory] = 97;
            priorities[(int)BuildingKind.ApplianceWorkshop] = 98;
            priorities[(int)BuildingKind.Barracks] = 99;
            priorities[(int)BuildingKind.Market] = 86;
            priorities[(int)BuildingKind.OilWell] = 110;
            priorities[(int)BuildingKind.Refinery] = 111;
            priorities[(int)BuildingKind.PowerPlant] = 112;
            priorities[(int)BuildingKind.ElectronicsFactory] = 113;
            priorities[(int)BuildingKind.SiliconMine] = 120;
            priorities[(int)BuildingKind.ChipFab] = 121;
            priorities[(int)BuildingKind.DataCenter] = 122;
            priorities[(int)BuildingKind.AiCore] = 123;
            priorities[(int)BuildingKind.Spaceport] = 124;
            return priorities;
        }

        /// <summary>
        /// Fills every slot with a placeholder that has the same capacity and need set as the
        /// fallback's level 1 and an empty resource vector. Each slot's Level equals its index,
        /// except slot 0, which gets 1 through Math.Max.
        /// </summary>
        private static HomeLevelBalance[] CreateHomeLevels()
        {
            const int defaultBurningDurationTicks = 10 * TicksPerMinute;
            HomeLevelBalance[] levels = new HomeLevelBalance[MaxHomeLevels];
            for (int i = 0; i < levels.Length; i++)
            {
                levels[i] = new HomeLevelBalance(
                    Math.Max(1, i),
                    10,
                    HomeNeedSet.Create(true, true, 1, false, false, false, false),
                    CreateResourceCapacities(),
                    burningDurationTicks: defaultBurningDurationTicks);
            }
            return levels;
        }

        /// <summary>
        /// Five built-in unit definitions, each with a resource vector built by
        /// CreateResourceCapacities. This catalog stays in use until SetBattleUnits replaces it.
        /// </summary>
        private static BattleUnitCatalog CreateFallbackBattleUnits()
        {
            return new BattleUnitCatalog(new[]
            {
                new BattleUnitDefinition("clubman", 6, 2, 10, 5, Fix.FromInt(12), 45,
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 1))),
                new BattleUnitDefinition("slinger", 4, 1, 7, 7, Fix.FromInt(16), 55,
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Stone, 1))),
                new BattleUnitDefinition("spearman", 5, 5, 12, 4, Fix.FromInt(18), 70,
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 1),
                        new ResourceStorageCapacity(ResourceId.Tools, 1))),
                new BattleUnitDefinition("archer", 7, 2, 8, 6, Fix.FromInt(22), 80,
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 2),
                        new ResourceStorageCapacity(ResourceId.Tools, 1))),
                new BattleUnitDefinition("raider", 8, 3, 10, 8, Fix.FromInt(30), 90,
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 1),
                        new ResourceStorageCapacity(ResourceId.Tools, 1))),
            });
        }

        /// <summary>
        /// Eight built-in items. Their ids match the ItemId of the fallback recipes one to one, so
        /// TryGetHeroRecipe succeeds for each of them.
        /// </summary>
        private static HeroItemDefinition[] CreateFallbackHeroItems()
        {
            return new[]
            {
                new HeroItemDefinition("stone_axe", HeroItemSlot.Weapon, 3, 0, 0, 1, "common", Fix.FromInt(20)),
                new HeroItemDefinition("hide_vest", HeroItemSlot.Armor, 0, 2, 4, 1, "common", Fix.FromInt(18)),
                new HeroItemDefinition("lucky_charm", HeroItemSlot.Accessory, 1, 1, 2, 1, "common", Fix.FromInt(25)),
                new HeroItemDefinition("bronze_blade", HeroItemSlot.Weapon, 6, 1, 0, 2, "uncommon", Fix.FromInt(60)),
                new HeroItemDefinition("guard_mail", HeroItemSlot.Armor, 0, 4, 8, 2, "uncommon", Fix.FromInt(70)),
                new HeroItemDefinition("amber_seal", HeroItemSlot.Accessory, 2, 2, 4, 2, "uncommon", Fix.FromInt(70)),
                new HeroItemDefinition("iron_talisman", HeroItemSlot.Accessory, 3, 3, 6, 3, "rare", Fix.FromInt(110)),
                new HeroItemDefinition("iron_sword", HeroItemSlot.Weapon, 9, 2, 0, 3, "rare", Fix.FromInt(120))
            };
        }

        /// <summary>
        /// One recipe per fallback item, each with an ingredient vector. The recipes for the last
        /// items use era-3 goods such as iron and steel.
        /// </summary>
        private static HeroRecipeDefinition[] CreateFallbackHeroRecipes()
        {
            return new[]
            {
                new HeroRecipeDefinition("stone_axe", CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 4), new ResourceStorageCapacity(ResourceId.Stone, 2)), 90, 1, 1),
                new HeroRecipeDefinition("hide_vest", CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 2), new ResourceStorageCapacity(ResourceId.Berries, 2)), 90, 1, 1),
                new HeroRecipeDefinition("lucky_charm", CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Wood, 3), new ResourceStorageCapacity(ResourceId.Stone, 3)), 120, 1, 1),
                new HeroRecipeDefinition("bronze_blade", CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Bronze, 2), new ResourceStorageCapacity(ResourceId.Wood, 2)), 150, 1, 2),
                new HeroRecipeDefinition("guard_mail", CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Bronze, 2), new ResourceStorageCapacity(ResourceId.Stone, 2)), 170, 1, 2),
                new HeroRecipeDefinition("amber_seal", CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Bronze, 1), new ResourceStorageCapacity(ResourceId.Pottery, 1)), 180, 1, 2),
                new HeroRecipeDefinition("iron_sword", CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Iron, 2), new ResourceStorageCapacity(ResourceId.Steel, 1), new ResourceStorageCapacity(ResourceId.Wood, 2)), 220, 1, 3),
                new HeroRecipeDefinition("iron_talisman", CreateResourceCapacities(
                    new ResourceStorageCapacity(ResourceId.Iron, 2), new ResourceStorageCapacity(ResourceId.Coal, 1)), 220, 1, 3)
            };
        }

        /// <summary>
        /// Six abilities in two groups. Four of them name another ability id from this list in
        /// their string argument, while the first two leave it empty.
        /// </summary>
        private static HeroAbilityDefinition[] CreateFallbackHeroAbilities()
        {
            return new[]
            {
                new HeroAbilityDefinition("warrior_drill", "warrior", false, 1, 2, string.Empty, 1, 0, 0, 2, 1, 0, 0),
                new HeroAbilityDefinition("shield_oath", "guardian", false, 1, 2, string.Empty, 0, 1, 2, 0, 2, 1, 0),
                new HeroAbilityDefinition("camp_breaker", "warrior", false, 1, 3, "warrior_drill", 1, 0, 0, 4, 0, 0, 0),
                new HeroAbilityDefinition("rally_guard", "guardian", true, 1, 3, "shield_oath", 0, 0, 0, 0, 4, 2, 600),
                new HeroAbilityDefinition("veteran_scout", "warrior", false, 1, 4, "camp_breaker", 1, 1, 0, 3, 1, 0, 0),
                new HeroAbilityDefinition("warding_banner", "guardian", false, 1, 4, "shield_oath", 0, 2, 4, 0, 3, 2, 0)
            };
        }

        /// <summary>
        /// Three branches of three upgrades. The optional last string names the previous id in the
        /// same branch, so each branch forms a chain of three that starts with an entry naming
        /// none.
        /// </summary>
        private static CyberUpgradeDefinition[] CreateFallbackCyberUpgrades()
        {
            return new[]
            {
                new CyberUpgradeDefinition("eco_autoflow", "Автономная логистика", CyberUpgradeBranch.Economy, 1, 1, 1, 40, 3),
                new CyberUpgradeDefinition("eco_predictive", "Предиктивное производство", CyberUpgradeBranch.Economy, 7, 4, 2, 45, 4, "eco_autoflow"),
                new CyberUpgradeDefinition("eco_synthesis", "Синтез ресурсов", CyberUpgradeBranch.Economy, 11, 7, 3, 50, 5, "eco_predictive"),
                new CyberUpgradeDefinition("war_implants", "Боевые импланты", CyberUpgradeBranch.Warfare, 1, 1, 1, 40, 3),
                new CyberUpgradeDefinition("war_coordination", "Роевая координация", CyberUpgradeBranch.Warfare, 6, 5, 2, 45, 4, "war_implants"),
                new CyberUpgradeDefinition("war_overmind", "Стратегический сверхразум", CyberUpgradeBranch.Warfare, 10, 8, 4, 50, 5, "war_coordination"),
                new CyberUpgradeDefinition("inf_protocol", "Протокол доверия", CyberUpgradeBranch.Influence, 1, 1, 1, 40, 2),
                new CyberUpgradeDefinition("inf_consensus", "Машина консенсуса", CyberUpgradeBranch.Influence, 7, 4, 2, 45, 3, "inf_protocol"),
                new CyberUpgradeDefinition("inf_resonance", "Культурный резонанс", CyberUpgradeBranch.Influence, 11, 6, 3, 50, 4, "inf_consensus")
            };
        }

        /// <summary>
        /// Three fallback nations, each with two resource vectors built by
        /// CreateResourceCapacities. Their ids are what GetTradeNation and TryGetTradeNation match
        /// against.
        /// </summary>
        private static TradeNationDefinition[] CreateFallbackTradeNations()
        {
            return new[]
            {
                new TradeNationDefinition("forest_clans", "Лесные кланы", "листень", "лес и ягоды", 1,
                    Fix.FromRatio(4, 10), Fix.FromRatio(95, 100), Fix.FromInt(900), Fix.FromInt(180),
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Wood, 4),
                        new ResourceStorageCapacity(ResourceId.Berries, 2)),
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Tools, 1),
                        new ResourceStorageCapacity(ResourceId.Stone, 1))),
                new TradeNationDefinition("stone_league", "Каменная лига", "скальный", "камень и инструменты", 1,
                    Fix.FromRatio(3, 10), Fix.One, Fix.FromInt(1100), Fix.FromInt(220),
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Stone, 4),
                        new ResourceStorageCapacity(ResourceId.Tools, 1)),
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Bread, 2),
                        new ResourceStorageCapacity(ResourceId.Wood, 1))),
                new TradeNationDefinition("copper_tribes", "Медные племена", "медяк", "медь и бронза", 2,
                    Fix.FromRatio(5, 10), Fix.FromRatio(115, 100), Fix.FromInt(1300), Fix.FromInt(260),
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Copper, 3),
                        new ResourceStorageCapacity(ResourceId.Bronze, 1)),
                    CreateResourceCapacities(new ResourceStorageCapacity(ResourceId.Bread, 2),
                        new ResourceStorageCapacity(ResourceId.Tools, 1))),
            };
        }

        /// <summary>
        /// Three fallback transports. GetBestTradeTransport also uses the first one when the
        /// configured list is empty.
        /// </summary>
        private static TradeTransportDefinition[] CreateFallbackTradeTransports()
        {
            return new[]
            {
                new TradeTransportDefinition("cart", "Повозка", 1, 6, Fix.FromInt(6), Fix.FromInt(20)),
                new TradeTransportDefinition("caravan", "Караван", 2, 12, Fix.FromInt(8), Fix.FromInt(45)),
                new TradeTransportDefinition("river_boat", "Лодка", 3, 24, Fix.FromInt(10), Fix.FromInt(90)),
            };
        }

        /// <summary>
        /// Derives the three age tick values from year counts and YearTicks. The checked
        /// multiplications throw OverflowException instead of wrapping; for example, a
        /// 30,000,000-tick year times 75 years is too large for int.
        /// </summary>
        private void RecomputeAgeTicks()
        {
            ChildAgeTicks = checked(_childAgeYears * YearTicks);
            ElderAgeTicks = checked(_elderAgeYears * YearTicks);
            // Lifespan is taken as at least one year past the elder age. With an elder age of 80
            // and a stored lifespan of 75, the result is 81 years of ticks.
            MaxLifespanTicks = checked(
                Math.Max(_maxLifespanYears, _elderAgeYears + 1) * YearTicks);
        }

        /// <summary>
        /// Clamps into the range 0 to 1: an input of 1.3 becomes 1 and −0.2 becomes 0.
        /// </summary>
        private static Fix ClampUnit(Fix value)
        {
            return Fix.Max(Fix.Zero, Fix.Min(Fix.One, value));
        }

        /// <summary>
        /// Converts minutes to ticks, rounding down and keeping at least 1: 0.5 minutes gives 30,
        /// 2.75 gives 165, and zero or a negative value gives 1.
        /// </summary>
        private static int ToMinuteTicks(Fix minutes)
        {
            return Math.Max(1, (minutes * Fix.FromInt(TicksPerMinute)).FloorToInt());
        }
    }
}
