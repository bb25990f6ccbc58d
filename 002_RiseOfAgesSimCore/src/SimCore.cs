/*
 * Holds the simulation's plain data carriers and the small rules they enforce, together with the
 * one stateful economy model, the per-nation trade state. Read models and snapshots copy values
 * from live objects so callers see a fixed picture. Definitions clamp bad input to safe defaults
 * when built. Live state objects such as SimAidMission, SimCyberUpgradeState and
 * SimTradeNationState change only through their own methods. SimTradeNationState is stepped once
 * per simulated minute through AdvanceMinute, and the Record methods change its balances and trade
 * pressure between steps; both feed the next minute's exchange rate.
 */
using System;

namespace RiseOfAges.SimCore
{
    /// <summary>
    /// Reports whether the population can grow, together with the separate blocking flags behind
    /// that answer and the home chosen as the candidate. The constructor stores every flag as given
    /// and derives nothing, so CanGrow may disagree with the individual flags if a caller passes
    /// them inconsistently.
    /// </summary>
    public sealed class SimPopulationGrowthStatus
    {
        public SimPopulationGrowthStatus(
            bool canGrow,
            bool noTradeArteryConnection,
            bool noFreeHousing,
            bool notEnoughFood,
            bool noWater,
            bool noJobs,
            bool houseNotRoadConnected,
            int candidateHomeId)
        {
            CanGrow = canGrow;
            NoTradeArteryConnection = noTradeArteryConnection;
            NoFreeHousing = noFreeHousing;
            NotEnoughFood = notEnoughFood;
            NoWater = noWater;
            NoJobs = noJobs;
            HouseNotRoadConnected = houseNotRoadConnected;
            CandidateHomeId = candidateHomeId;
        }

        public bool CanGrow { get; }
        /// <summary>
        /// Stricter than CanGrow: growth also needs food, water and jobs to be free of problems.
        /// Road and trade artery connection and free housing are not checked again here; only
        /// CanGrow reflects them. For example, CanGrow true with NoJobs true gives false.
        /// </summary>
        public bool QualityGrowthReady => CanGrow && !NotEnoughFood && !NoWater && !NoJobs;
        public bool NoTradeArteryConnection { get; }
        public bool NoFreeHousing { get; }
        public bool NotEnoughFood { get; }
        public bool NoWater { get; }
        public bool NoJobs { get; }
        public bool HouseNotRoadConnected { get; }
        public int CandidateHomeId { get; }
    }

    /// <summary>
    /// Records which tiles one well's water reaches. The tiles array is kept as the same instance
    /// the caller passed, so changing that array later also changes what this object reports.
    /// </summary>
    public sealed class SimWaterCoverage
    {
        public SimWaterCoverage(int wellBuildingId, int radius, Int2[] tiles)
        {
            WellBuildingId = wellBuildingId;
            Radius = radius;
            Tiles = tiles;
        }

        public int WellBuildingId { get; }
        public int Radius { get; }
        public Int2[] Tiles { get; }
    }

    /// <summary>
    /// Carries the singularity victory track for display: whether it is available, whether victory
    /// has happened and on which tick, how many of the total steps are done, and the current step
    /// and advisor text, all stored exactly as given.
    /// </summary>
    public sealed class SimSingularityProgress
    {
        public SimSingularityProgress(
            bool isAvailable,
            bool victoryAchieved,
            int victoryTick,
            int completedSteps,
            int totalSteps,
            string currentStepId,
            string currentStepName,
            string advisorText)
        {
            IsAvailable = isAvailable;
            VictoryAchieved = victoryAchieved;
            VictoryTick = victoryTick;
            CompletedSteps = completedSteps;
            TotalSteps = totalSteps;
            CurrentStepId = currentStepId;
            CurrentStepName = currentStepName;
            AdvisorText = advisorText;
        }
        public bool IsAvailable { get; }
        public bool VictoryAchieved { get; }
        public int VictoryTick { get; }
        public int CompletedSteps { get; }
        public int TotalSteps { get; }
        public string CurrentStepId { get; }
        public string CurrentStepName { get; }
        public string AdvisorText { get; }
    }

    /// <summary>
    /// Pairs a resource with a count. Amount is not clamped, so it can be zero or negative if a
    /// caller builds it that way.
    /// </summary>
    public readonly struct SimResourceAmount
    {
        public SimResourceAmount(ResourceId resource, int amount)
        {
            Resource = resource; Amount = amount;
        }
        public ResourceId Resource { get; }
        public int Amount { get; }
    }

    /// <summary>
    /// A flat, read-only view of one building for display. The constructor only assigns and checks
    /// nothing, so ranges such as assigned workers not exceeding worker slots hold only if the
    /// caller keeps them. The three SimResourceAmount arrays are stored as passed, not copied.
    /// </summary>
    public sealed class SimBuildingReadModel
    {
        public SimBuildingReadModel(
            int buildingId,
            BuildingKind kind,
            int level,
            Int2 position,
            SimBuildingStatus status,
            SimBuildingPriority priority,
            bool roadConnected,
            bool needsWater,
            bool waterCovered,
            Fix upgradeProgress,
            Fix productionProgress,
            Fix productionPerMinute,
            Fix nominalProductionPerMinute,
            int assignedWorkers,
            int workerSlots,
            int residents,
            int housingCapacity,
            int usedStorage,
            int storageCapacity,
            SimResourceAmount[] stocks,
            SimResourceAmount[] recipeInputs,
            SimResourceAmount[] recipeOutputs)
        {
            BuildingId = buildingId; Kind = kind; Level = level; Position = position; Status = status; Priority = priority;
            RoadConnected = roadConnected; NeedsWater = needsWater; WaterCovered = waterCovered; UpgradeProgress = upgradeProgress; ProductionProgress = productionProgress;
            ProductionPerMinute = productionPerMinute; NominalProductionPerMinute = nominalProductionPerMinute; AssignedWorkers = assignedWorkers; WorkerSlots = workerSlots;
            Residents = residents; HousingCapacity = housingCapacity; UsedStorage = usedStorage; StorageCapacity = storageCapacity;
            Stocks = stocks; RecipeInputs = recipeInputs; RecipeOutputs = recipeOutputs;
        }

        public int BuildingId { get; }
        public BuildingKind Kind { get; }
        public int Level { get; }
        public Int2 Position { get; }
        public SimBuildingStatus Status { get; }
        public SimBuildingPriority Priority { get; }
        public bool RoadConnected { get; }
        public bool NeedsWater { get; }
        public bool WaterCovered { get; }
        public Fix UpgradeProgress { get; }
        public Fix ProductionProgress { get; }
        public Fix ProductionPerMinute { get; }
        public Fix NominalProductionPerMinute { get; }
        public int AssignedWorkers { get; }
        public int WorkerSlots { get; }
        public int Residents { get; }
        public int HousingCapacity { get; }
        public int UsedStorage { get; }
        public int StorageCapacity { get; }
        public SimResourceAmount[] Stocks { get; }
        public SimResourceAmount[] RecipeInputs { get; }
        public SimResourceAmount[] RecipeOutputs { get; }
    }

    /// <summary>
    /// Describes one service trip from one building to another over a fixed tick window. Callers
    /// use IsActive and ProgressAt to place it along the From to To line.
    /// </summary>
    public sealed class SimServiceWalker
    {
        public SimServiceWalker(int id, SimServiceKind serviceKind, int fromBuildingId, int targetBuildingId, Int2 from, Int2 to, int startTick, int durationTicks)
        {
            // A zero or negative duration would make the active window empty and the progress
            // ratio divide by zero, so it is refused here.
            if (durationTicks <= 0)
                throw new ArgumentOutOfRangeException(nameof(durationTicks));
            Id = id;
            ServiceKind = serviceKind;
            FromBuildingId = fromBuildingId;
            TargetBuildingId = targetBuildingId;
            From = from;
            To = to;
            StartTick = startTick;
            DurationTicks = durationTicks;
        }

        public int Id { get; }
        public SimServiceKind ServiceKind { get; }
        public int FromBuildingId { get; }
        public int TargetBuildingId { get; }
        public Int2 From { get; }
        public Int2 To { get; }
        public int StartTick { get; }
        public int DurationTicks { get; }
        /// <summary>
        /// The window is half-open: with StartTick 100 and DurationTicks 40, ticks 100 through 139
        /// are active and tick 140 is not.
        /// </summary>
        public bool IsActive(int tick) => tick >= StartTick && tick < StartTick + DurationTicks;
        /// <summary>
        /// Gives progress as a fraction from zero to one, clamped at both ends. With StartTick 100
        /// and DurationTicks 40, tick 110 gives FromRatio(10, 40), one quarter. Tick 100 or earlier
        /// gives zero, and tick 140 or later gives one.
        /// </summary>
        public Fix ProgressAt(int tick)
        {
            if (DurationTicks <= 0 || tick <= StartTick)
                return Fix.Zero;
            if (tick >= StartTick + DurationTicks)
                return Fix.One;
            return Fix.FromRatio(tick - StartTick, DurationTicks);
        }
    }

    /// <summary>
    /// A cyber upgrade's static data. It holds the base costs in three currencies, how fast those
    /// costs grow per level and the bonus each level grants. The constructor replaces blanks and
    /// out-of-range numbers with safe values, so the cost and bonus formulas always get an id,
    /// non-negative costs and growth and effect of at least one.
    /// </summary>
    public readonly struct CyberUpgradeDefinition
    {
        public CyberUpgradeDefinition(
            string id,
            string displayName,
            CyberUpgradeBranch branch,
            int baseDataCost,
            int baseChipsCost,
            int baseAiCoreCost,
            int costGrowthPercent,
            int effectPerLevel,
            string prerequisiteId = "")
        {
            // A blank id falls back to a fixed default, and a blank display name falls back to the
            // resulting id, so neither is ever empty.
            Id = string.IsNullOrWhiteSpace(id) ? "cyber_upgrade" : id;
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? Id : displayName;
            Branch = branch;
            BaseDataCost = Math.Max(0, baseDataCost);
            BaseChipsCost = Math.Max(0, baseChipsCost);
            BaseAiCoreCost = Math.Max(0, baseAiCoreCost);
            CostGrowthPercent = Math.Max(1, costGrowthPercent);
            EffectPerLevel = Math.Max(1, effectPerLevel);
            // An empty prerequisite id means the upgrade has no prerequisite; null is turned into
            // empty so comparisons never meet null.
            PrerequisiteId = prerequisiteId ?? string.Empty;
        }

        public string Id { get; }
        public string DisplayName { get; }
        public CyberUpgradeBranch Branch { get; }
        public int BaseDataCost { get; }
        public int BaseChipsCost { get; }
        public int BaseAiCoreCost { get; }
        public int CostGrowthPercent { get; }
        public int EffectPerLevel { get; }
        public string PrerequisiteId { get; }

        /// <summary>
        /// Each cost is for buying the next level from currentLevel, and all three share the same
        /// growth percent.
        /// </summary>
        public int GetDataCost(int currentLevel) => GetCost(BaseDataCost, currentLevel);
        public int GetChipsCost(int currentLevel) => GetCost(BaseChipsCost, currentLevel);
        public int GetAiCoreCost(int currentLevel) => GetCost(BaseAiCoreCost, currentLevel);
        /// <summary>
        /// Levels one through ten each give the full EffectPerLevel, and every level past ten gives
        /// half of it, rounded down but never below one. With EffectPerLevel 4 and level 13: 10 * 4
        /// = 40, plus 3 * 2 = 6, total 46. With EffectPerLevel 1 the later levels still add 1 each.
        /// A negative level gives zero. The sum is checked, so overflow throws instead of wrapping.
        /// </summary>
        public int GetEffectiveBonus(int level)
        {
            int clampedLevel = Math.Max(0, level);
            int first = Math.Min(10, clampedLevel);
            int rest = Math.Max(0, level - 10);
            return checked(first * EffectPerLevel + rest * Math.Max(1, EffectPerLevel / 2));
        }
        /// <summary>
        /// Cost grows linearly: baseCost * (100 + level * growth%) / 100, using integer division.
        /// With base 50, growth 20 and level 3 the multiplier is 160 and the cost is 8000 / 100 =
        /// 80; at level 0 it is the base 50. A zero base stays free at every level, and a positive
        /// base never costs less than 1. Checked arithmetic throws on overflow at very high levels.
        /// </summary>
        private int GetCost(int baseCost, int currentLevel)
        {
            if (baseCost <= 0)
                return 0;
            int multiplier = checked(100 + Math.Max(0, currentLevel) * CostGrowthPercent);
            return Math.Max(1, checked(baseCost * multiplier) / 100);
        }
    }

    /// <summary>
    /// The player's owned level of one cyber upgrade, matched to its definition by Id. The level
    /// starts at no less than zero and only goes up, one step at a time.
    /// </summary>
    public sealed class SimCyberUpgradeState
    {
        public SimCyberUpgradeState(string id, int level)
        {
            Id = id ?? string.Empty;
            Level = Math.Max(0, level);
        }

        public string Id { get; }
        public int Level { get; private set; }
        public void IncreaseLevel()
            => Level = checked(Level + 1);
    }

    /// <summary>
    /// One aid mission sent to a node. It moves through stages as MarkReady, BeginReturn and
    /// Complete are called. The constructor keeps Id at least 1, counts and reward non-negative,
    /// and ticks ordered so StartTick &lt;= ArrivalTick &lt;= ReturnTick. For example, start 50,
    /// arrival 40 and return 30 become 50, 50 and 50.
    /// </summary>
    public sealed class SimAidMission
    {
        public SimAidMission(
            int id,
            SimAidMissionKind kind,
            string nodeId,
            string unitId,
            int count,
            int survivors,
            int startTick,
            int arrivalTick,
            int returnTick,
            SimAidMissionStage stage,
            bool success,
            int rewardAmount)
        {
            Id = Math.Max(1, id);
            Kind = kind;
            NodeId = nodeId ?? string.Empty;
            UnitId = unitId ?? string.Empty;
            Count = Math.Max(0, count);
            Survivors = Math.Max(0, survivors);
            StartTick = Math.Max(0, startTick);
            ArrivalTick = Math.Max(StartTick, arrivalTick);
            ReturnTick = Math.Max(ArrivalTick, returnTick);
            Stage = stage;
            Success = success;
            RewardAmount = Math.Max(0, rewardAmount);
        }

        public int Id { get; }
        public SimAidMissionKind Kind { get; }
        public string NodeId { get; }
        public string UnitId { get; }
        public int Count { get; }
        public int Survivors { get; private set; }
        public int StartTick { get; }
        public int ArrivalTick { get; }
        public int ReturnTick { get; private set; }
        public SimAidMissionStage Stage { get; private set; }
        public bool Success { get; private set; }
        public int RewardAmount { get; private set; }

        /// <summary>
        /// Only the stage changes; the method does not check which stage the mission was in before,
        /// so callers must call the stage methods in the right order.
        /// </summary>
        public void MarkReady()
            => Stage = SimAidMissionStage.ReadyForBattle;

        /// <summary>
        /// Sets the battle outcome and moves the mission into its return leg; survivors and reward
        /// are clamped to zero or more, as in the constructor.
        /// </summary>
        public void BeginReturn(int tick, int travelTicks, int survivors, bool success, int rewardAmount)
        {
            Survivors = Math.Max(0, survivors);
            Success = success;
            RewardAmount = Math.Max(0, rewardAmount);
            // The return takes at least one tick and never ends before ArrivalTick, the order the
            // constructor keeps, so a restored mission matches the one it was saved from.
            ReturnTick = Math.Max(ArrivalTick, checked(tick + Math.Max(1, travelTicks)));
            Stage = SimAidMissionStage.Returning;
        }

        /// <summary>
        /// Only the stage changes here; ticks, survivors and reward keep their last values.
        /// </summary>
        public void Complete()
            => Stage = SimAidMissionStage.Complete;
    }

    /// <summary>
    /// A display view of an upgrade at a given level. Costs are worked out for buying the next
    /// level from that level, and Bonus is the total effect at that level, both through the
    /// definition's formulas.
    /// </summary>
    public readonly struct SimCyberUpgradeReadModel
    {
        public SimCyberUpgradeReadModel(CyberUpgradeDefinition definition, int level)
        {
            Id = definition.Id;
            DisplayName = definition.DisplayName;
            Branch = definition.Branch;
            Level = level;
            DataCost = definition.GetDataCost(level);
            ChipsCost = definition.GetChipsCost(level);
            AiCoreCost = definition.GetAiCoreCost(level);
            Bonus = definition.GetEffectiveBonus(level);
            PrerequisiteId = definition.PrerequisiteId;
        }

        public string Id { get; }
        public string DisplayName { get; }
        public CyberUpgradeBranch Branch { get; }
        public int Level { get; }
        public int DataCost { get; }
        public int ChipsCost { get; }
        public int AiCoreCost { get; }
        public int Bonus { get; }
        public string PrerequisiteId { get; }
    }

    /// <summary>
    /// Copies every field of a mission at the moment it is built, so later stage changes on the
    /// mission do not show up in this view.
    /// </summary>
    public readonly struct SimAidMissionReadModel
    {
        public SimAidMissionReadModel(SimAidMission mission)
        {
            Id = mission.Id;
            Kind = mission.Kind;
            NodeId = mission.NodeId;
            UnitId = mission.UnitId;
            Count = mission.Count;
            Survivors = mission.Survivors;
            StartTick = mission.StartTick;
            ArrivalTick = mission.ArrivalTick;
            ReturnTick = mission.ReturnTick;
            Stage = mission.Stage;
            Success = mission.Success;
            RewardAmount = mission.RewardAmount;
        }

        public int Id { get; }
        public SimAidMissionKind Kind { get; }
        public string NodeId { get; }
        public string UnitId { get; }
        public int Count { get; }
        public int Survivors { get; }
        public int StartTick { get; }
        public int ArrivalTick { get; }
        public int ReturnTick { get; }
        public SimAidMissionStage Stage { get; }
        public bool Success { get; }
        public int RewardAmount { get; }
    }

    /// <summary>
    /// Summary of the prestige and cyber systems for display. Null mission or upgrade arrays are
    /// replaced with empty ones, so readers can loop over them without null checks.
    /// </summary>
    public sealed class SimSocialPrestigeReadModel
    {
        public SimSocialPrestigeReadModel(
            bool active,
            int playerPowerRating,
            int prestigeRating,
            int economyBonusPercent,
            int warfareBonusPercent,
            int influenceBonus,
            SimAidMissionReadModel[] aidMissions,
            SimCyberUpgradeReadModel[] upgrades)
        {
            Active = active;
            PlayerPowerRating = playerPowerRating;
            PrestigeRating = prestigeRating;
            EconomyBonusPercent = economyBonusPercent;
            WarfareBonusPercent = warfareBonusPercent;
            InfluenceBonus = influenceBonus;
            AidMissions = aidMissions ?? Array.Empty<SimAidMissionReadModel>();
            Upgrades = upgrades ?? Array.Empty<SimCyberUpgradeReadModel>();
        }

        public bool Active { get; }
        public int PlayerPowerRating { get; }
        public int PrestigeRating { get; }
        public int EconomyBonusPercent { get; }
        public int WarfareBonusPercent { get; }
        public int InfluenceBonus { get; }
        public SimAidMissionReadModel[] AidMissions { get; }
        public SimCyberUpgradeReadModel[] Upgrades { get; }
    }

    /// <summary>
    /// A save form of an aid mission. Unlike SimAidMission it stores numbers exactly as given,
    /// without clamping or tick ordering; only null strings become empty.
    /// </summary>
    public sealed class SimAidMissionSnapshot
    {
        public SimAidMissionSnapshot(
            int id,
            SimAidMissionKind kind,
            string nodeId,
            string unitId,
            int count,
            int survivors,
            int startTick,
            int arrivalTick,
            int returnTick,
            SimAidMissionStage stage,
            bool success,
            int rewardAmount)
        {
            Id = id;
            Kind = kind;
            NodeId = nodeId ?? string.Empty;
            UnitId = unitId ?? string.Empty;
            Count = count;
            Survivors = survivors;
            StartTick = startTick;
            ArrivalTick = arrivalTick;
            ReturnTick = returnTick;
            Stage = stage;
            Success = success;
            RewardAmount = rewardAmount;
        }

        public int Id { get; }
        public SimAidMissionKind Kind { get; }
        public string NodeId { get; }
        public string UnitId { get; }
        public int Count { get; }
        public int Survivors { get; }
        public int StartTick { get; }
        public int ArrivalTick { get; }
        public int ReturnTick { get; }
        public SimAidMissionStage Stage { get; }
        public bool Success { get; }
        public int RewardAmount { get; }
    }

    /// <summary>
    /// Save form of an upgrade level; the level is kept as given, and a negative value is clamped
    /// only when a SimCyberUpgradeState is built from it.
    /// </summary>
    public sealed class SimCyberUpgradeSnapshot
    {
        public SimCyberUpgradeSnapshot(string id, int level)
        {
            Id = id ?? string.Empty;
            Level = level;
        }

        public string Id { get; }
        public int Level { get; }
    }

    /// <summary>
    /// Static profile of a trading nation. It holds a surplus and a demand amount for each
    /// resource, indexed by ResourceIds.ToIndex, plus the starting economy values. Both arrays must
    /// have exactly ResourceIds.Count entries, and the constructor copies them so a caller's later
    /// edits do not change the definition.
    /// </summary>
    public readonly struct TradeNationDefinition
    {
        public TradeNationDefinition(
            string id,
            string displayName,
            string currencyId,
            string specialization,
            int startEra,
            Fix developmentRatePerMinute,
            Fix basePriceLevel,
            Fix startingTreasury,
            Fix startingReserves,
            int[] surplusResources,
            int[] demandResources)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Nation id is required.", nameof(id));
            if (surplusResources.Length != ResourceIds.Count || demandResources.Length != ResourceIds.Count)
                throw new ArgumentException("Nation resource profile length does not match resource count.");

            Id = id;
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? id : displayName;
            // Blank text fields get defaults: the display name falls back to the id, the currency
            // to the id with a coin suffix, and the specialization to a general label.
            CurrencyId = string.IsNullOrWhiteSpace(currencyId) ? id + "_coin" : currencyId;
            Specialization = string.IsNullOrWhiteSpace(specialization) ? "general" : specialization;
            StartEra = Math.Max(1, startEra);
            DevelopmentRatePerMinute = developmentRatePerMinute;
            // The base price level has a floor of one quarter, so price and exchange-rate targets
            // built on it stay positive.
            BasePriceLevel = Fix.Max(Fix.FromRatio(1, 4), basePriceLevel);
            StartingTreasury = startingTreasury;
            StartingReserves = startingReserves;
            SurplusResources = Copy(surplusResources);
            DemandResources = Copy(demandResources);
        }

        public string Id { get; }
        public string DisplayName { get; }
        public string CurrencyId { get; }
        public string Specialization { get; }
        public int StartEra { get; }
        public Fix DevelopmentRatePerMinute { get; }
        public Fix BasePriceLevel { get; }
        public Fix StartingTreasury { get; }
        public Fix StartingReserves { get; }
        public int[] SurplusResources { get; }
        public int[] DemandResources { get; }

        /// <summary>
        /// A resource is on offer only when its surplus entry is above zero, and wanted only when
        /// its demand entry is above zero; zero or negative entries both mean no.
        /// </summary>
        public bool CanSell(ResourceId resource) => SurplusResources[ResourceIds.ToIndex(resource)] > 0;
        public bool CanBuy(ResourceId resource) => DemandResources[ResourceIds.ToIndex(resource)] > 0;

        private static int[] Copy(int[] source)
        {
            int[] result = new int[source.Length];
            Array.Copy(source, result, result.Length);
            return result;
        }
    }

    /// <summary>
    /// A transport option for trade. The constructor clamps its values: era at least 1, capacity at
    /// least 1 per trip, speed at least one tenth of a tile per minute, and cost not below zero;
    /// blank ids and names get defaults.
    /// </summary>
    public readonly struct TradeTransportDefinition
    {
        public TradeTransportDefinition(string id, string displayName, int requiredEra, int capacityPerTrip, Fix speedTilesPerMinute, Fix cost)
        {
            Id = string.IsNullOrWhiteSpace(id) ? "caravan" : id;
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? Id : displayName;
            RequiredEra = Math.Max(1, requiredEra);
            CapacityPerTrip = Math.Max(1, capacityPerTrip);
            SpeedTilesPerMinute = Fix.Max(Fix.FromRatio(1, 10), speedTilesPerMinute);
            Cost = Fix.Max(Fix.Zero, cost);
        }

        public string Id { get; }
        public string DisplayName { get; }
        public int RequiredEra { get; }
        public int CapacityPerTrip { get; }
        public Fix SpeedTilesPerMinute { get; }
        public Fix Cost { get; }
    }

    /// <summary>
    /// Live economy of one trading nation. It holds inventory, recent output, price level, exchange
    /// rate against the player's prices, money and trade pressure. AdvanceMinute is the per-minute
    /// step. The Record methods apply player trades and hostile acts between steps. The three
    /// arrays have one slot per resource and are only copied out, never handed out directly.
    /// </summary>
    public sealed class SimTradeNationState
    {
        private readonly int[] _inventory = new int[ResourceIds.Count];
        private readonly int[] _lastProduced = new int[ResourceIds.Count];
        private readonly int[] _lastConsumed = new int[ResourceIds.Count];

        /// <summary>
        /// Rebuilds a nation from saved raw Fix values and arrays. Each array must have
        /// ResourceIds.Count entries or construction throws, and the arrays are copied into this
        /// object's own storage. The era is raised to at least 1; the other values are taken as
        /// saved.
        /// </summary>
        public SimTradeNationState(
            string nationId,
            string currencyId,
            int eraIndex,
            long developmentRaw,
            long priceLevelRaw,
            long exchangeRateRaw,
            long previousExchangeRateRaw,
            long treasuryRaw,
            long reservesRaw,
            long tradeBalanceRaw,
            long paymentBalanceRaw,
            long tradePressureRaw,
            int[] inventory,
            int[] lastProduced,
            int[] lastConsumed)
        {
            NationId = nationId;
            CurrencyId = currencyId;
            EraIndex = Math.Max(1, eraIndex);
            Development = new Fix(developmentRaw);
            PriceLevel = new Fix(priceLevelRaw);
            ExchangeRate = new Fix(exchangeRateRaw);
            PreviousExchangeRate = new Fix(previousExchangeRateRaw);
            Treasury = new Fix(treasuryRaw);
            Reserves = new Fix(reservesRaw);
            TradeBalance = new Fix(tradeBalanceRaw);
            PaymentBalance = new Fix(paymentBalanceRaw);
            TradePressure = new Fix(tradePressureRaw);
            RestoreArray(inventory, _inventory);
            RestoreArray(lastProduced, _lastProduced);
            RestoreArray(lastConsumed, _lastConsumed);
        }

        /// <summary>
        /// Starts a fresh nation from its definition. It begins with zero development and balances,
        /// and its price level and both exchange rates equal the base price level. Each resource's
        /// opening stock is six times its surplus plus a seed bonus from 1 to 7. For example, with
        /// seed 10 and an id of length 5, 10 XOR 5 = 15, 15 % 7 = 1, so the bonus is 2.
        /// </summary>
        public SimTradeNationState(TradeNationDefinition definition, ulong seed)
        {
            NationId = definition.Id;
            CurrencyId = definition.CurrencyId;
            EraIndex = definition.StartEra;
            Development = Fix.Zero;
            PriceLevel = definition.BasePriceLevel;
            ExchangeRate = definition.BasePriceLevel;
            PreviousExchangeRate = definition.BasePriceLevel;
            Treasury = definition.StartingTreasury;
            Reserves = definition.StartingReserves;
            TradeBalance = Fix.Zero;
            PaymentBalance = Fix.Zero;
            TradePressure = Fix.Zero;
            int seedBonus = (int)(((ulong)seed ^ (ulong)definition.Id.Length) % 7UL + 1UL);
            for (int index = 0; index < ResourceIds.Count; index++)
                _inventory[index] = checked(definition.SurplusResources[index] * 6 + seedBonus);
        }

        public string NationId { get; }
        public string CurrencyId { get; }
        public int EraIndex { get; private set; }
        public Fix Development { get; private set; }
        public Fix PriceLevel { get; private set; }
        public Fix ExchangeRate { get; private set; }
        public Fix PreviousExchangeRate { get; private set; }
        public Fix Treasury { get; private set; }
        public Fix Reserves { get; private set; }
        public Fix TradeBalance { get; private set; }
        public Fix PaymentBalance { get; private set; }
        public Fix TradePressure { get; private set; }

        public int Get(ResourceId resource) => _inventory[ResourceIds.ToIndex(resource)];
        public int GetLastProduced(ResourceId resource) => _lastProduced[ResourceIds.ToIndex(resource)];
        public int GetLastConsumed(ResourceId resource) => _lastConsumed[ResourceIds.ToIndex(resource)];
        public int[] CopyInventory() => Copy(_inventory);
        public int[] CopyLastProduced() => Copy(_lastProduced);
        public int[] CopyLastConsumed() => Copy(_lastConsumed);

        /// <summary>
        /// A negative amount is refused rather than treated as adding stock, so TryRemove cannot
        /// raise inventory.
        /// </summary>
        public bool CanRemove(ResourceId resource, int amount) => amount >= 0 && _inventory[ResourceIds.ToIndex(resource)] >= amount;

        public bool TryRemove(ResourceId resource, int amount)
        {
            if (!CanRemove(resource, amount))
                return false;
            _inventory[ResourceIds.ToIndex(resource)] -= amount;
            return true;
        }

        /// <summary>
        /// Negative amounts throw instead of being quietly ignored, and the checked sum throws on
        /// overflow.
        /// </summary>
        public void Add(ResourceId resource, int amount)
        {
            if (amount < 0)
                throw new ArgumentOutOfRangeException(nameof(amount));
            _inventory[ResourceIds.ToIndex(resource)] = checked(_inventory[ResourceIds.ToIndex(resource)] + amount);
        }

        /// <summary>
        /// Steps the nation with neutral diplomacy: zero relation, Neutral status and no route.
        /// Neutral matches no case in the diplomacy helpers, so price pressure comes only from
        /// supply and demand, and the exchange multiplier is exactly one.
        /// </summary>
        public void AdvanceMinute(TradeNationDefinition definition, Fix playerPriceLevel, ref SimPrng prng)
        {
            AdvanceMinute(definition, playerPriceLevel, 0, WorldRelationStatus.Neutral, false, 0, ref prng);
        }

        /// <summary>
        /// One minute of the nation's economy. It first produces and consumes each resource and
        /// adds development, which can raise the era. It then moves the price level and exchange
        /// rate part of the way toward their targets. Finally it books production into the treasury
        /// and lets trade pressure fade. The order matters: the exchange rate target uses the price
        /// level just updated, and the pressure multiplier uses TradePressure before this minute's
        /// decay.
        /// </summary>
        public void AdvanceMinute(
            TradeNationDefinition definition,
            Fix playerPriceLevel,
            int relation,
            WorldRelationStatus status,
            bool routeBuilt,
            int routeHealth,
            ref SimPrng prng)
        {
            Fix production = Fix.Zero;
            Fix consumption = Fix.Zero;
            for (int index = 0; index < ResourceIds.Count; index++)
            {
                int produced = definition.SurplusResources[index];
                if (produced > 0)
                {
                    // Only resources with a positive surplus get production and random extra; for
                    // others the surplus entry is recorded as produced unchanged, and nothing is
                    // added.
                    produced += prng.NextInt(0, 2);
                    _inventory[index] = checked(_inventory[index] + produced);
                }

                // Consumption is capped by stock on hand, after this minute's production is added,
                // so inventory never goes negative. For example, stock 3 with demand 5 consumes 3.
                int consumed = Math.Min(_inventory[index], definition.DemandResources[index]);
                if (consumed > 0)
                    _inventory[index] -= consumed;

                _lastProduced[index] = produced;
                _lastConsumed[index] = consumed;
                production += Fix.FromInt(produced);
                consumption += Fix.FromInt(consumed);
            }

            Development += definition.DevelopmentRatePerMinute;
            // Every 100 whole points of development add one era over the start era, capped at 3,
            // and the era never moves down. For example, StartEra 1 with development 250 gives 1 +
            // 2 = 3.
            int nextEra = definition.StartEra + Development.FloorToInt() / 100;
            if (nextEra > EraIndex)
                EraIndex = Math.Min(3, nextEra);

            // Demand pressure appears only when consumption beats production: the shortfall,
            // rounded down, plus one, over 20. A shortfall of 18 gives 19/20. Diplomacy pressure,
            // which can be negative, is then added, and the target is floored at one half.
            Fix demandPressure = consumption > production ? Fix.FromRatio((consumption - production).FloorToInt() + 1, 20) : Fix.Zero;
            demandPressure += GetDiplomacyPricePressure(relation, status, routeBuilt, routeHealth);
            Fix priceTarget = Fix.Max(Fix.FromRatio(1, 2), definition.BasePriceLevel + demandPressure);
            // Moves the price level one sixth of the way toward its target each minute, working on
            // raw values, so one jump in demand shows up in prices over several minutes.
            PriceLevel = new Fix(checked(PriceLevel.Raw * 5L + priceTarget.Raw) / 6L);

            PreviousExchangeRate = ExchangeRate;
            // The base rate is the nation's price level over the player's; a zero or negative
            // player level falls back to the nation's own level. Trade pressure and diplomacy then
            // scale it, and the result is clamped between one quarter and five before smoothing.
            Fix rateTarget = playerPriceLevel > Fix.Zero ? PriceLevel / playerPriceLevel : PriceLevel;
            Fix pressureMultiplier = Fix.One + TradePressure;
            Fix diplomacyMultiplier = GetDiplomacyExchangeMultiplier(relation, status, routeBuilt, routeHealth);
            Fix targetWithPressure = Clamp(rateTarget * pressureMultiplier * diplomacyMultiplier, Fix.FromRatio(1, 4), Fix.FromInt(5));
            // The exchange rate moves one eighth of the way toward its target each minute, slower
            // than the price level, and PreviousExchangeRate keeps the value from before this
            // step.
            ExchangeRate = new Fix(checked(ExchangeRate.Raw * 7L + targetWithPressure.Raw) / 8L);

            // The treasury gains the minute's total produced units as value. PaymentBalance is
            // reset to the running trade balance. Trade pressure keeps seven eighths of its size
            // and so fades toward zero when nothing new is recorded.
            Treasury += production;
            PaymentBalance = TradeBalance;
            TradePressure = new Fix(TradePressure.Raw * 7L / 8L);
        }

        /// <summary>
        /// The player buying from this nation. The payment reaches the treasury converted to nation
        /// currency at the current exchange rate, and reaches reserves in player value. The trade
        /// balance falls, and pressure rises by value/200, at least 1/200, clamped to plus or minus
        /// three quarters. A payment of 30 adds 30/200 = 0.15.
        /// </summary>
        public void RecordImportPayment(Fix playerValue)
        {
            Treasury += ToNationCurrency(playerValue);
            Reserves += playerValue;
            TradeBalance -= playerValue;
            PaymentBalance = TradeBalance;
            TradePressure = Clamp(TradePressure + Fix.FromRatio(Math.Max(1, playerValue.FloorToInt()), 200), Fix.FromRatio(-3, 4), Fix.FromRatio(3, 4));
        }

        /// <summary>
        /// The player selling to this nation. It mirrors import payments, except treasury and
        /// reserves stop at zero instead of going negative. Pressure falls by value/200, at least
        /// 1/200, within the same plus or minus three quarters band.
        /// </summary>
        public void RecordExportReceipt(Fix playerValue)
        {
            Fix nationValue = ToNationCurrency(playerValue);
            Treasury = Fix.Max(Fix.Zero, Treasury - nationValue);
            Reserves = Fix.Max(Fix.Zero, Reserves - playerValue);
            TradeBalance += playerValue;
            PaymentBalance = TradeBalance;
            TradePressure = Clamp(TradePressure - Fix.FromRatio(Math.Max(1, playerValue.FloorToInt()), 200), Fix.FromRatio(-3, 4), Fix.FromRatio(3, 4));
        }

        /// <summary>
        /// Severity is added to pressure as given, so a negative severity lowers it; the result
        /// stays within plus or minus three quarters like the trade records.
        /// </summary>
        public void RecordHostileAction(Fix severity)
        {
            TradePressure = Clamp(TradePressure + severity, Fix.FromRatio(-3, 4), Fix.FromRatio(3, 4));
        }

        /// <summary>
        /// Divides by the exchange rate to turn a player amount into nation currency, and passes
        /// the value through unchanged if the rate is zero or less, so there is no division by
        /// zero.
        /// </summary>
        private Fix ToNationCurrency(Fix playerValue)
        {
            return ExchangeRate > Fix.Zero ? playerValue / ExchangeRate : playerValue;
        }

        private static Fix Clamp(Fix value, Fix min, Fix max)
        {
            return Fix.Max(min, Fix.Min(max, value));
        }

        /// <summary>
        /// Price pressure from diplomacy: Allied lowers it by 1/20, Embargo raises it by 3/20 and
        /// War by 1/4. Relation adds or removes up to 1/10 at relation/1000, so a relation of 40
        /// removes 0.04. A built route removes up to 1/12 at health/1200, with negative health
        /// treated as zero.
        /// </summary>
        private static Fix GetDiplomacyPricePressure(int relation, WorldRelationStatus status, bool routeBuilt, int routeHealth)
        {
            Fix pressure = Fix.Zero;
            switch (status)
            {
                case WorldRelationStatus.Allied:
                    pressure -= Fix.FromRatio(1, 20);
                    break;
                case WorldRelationStatus.Embargo:
                    pressure += Fix.FromRatio(3, 20);
                    break;
                case WorldRelationStatus.War:
                    pressure += Fix.FromRatio(1, 4);
                    break;
            }
            if (relation > 0)
                pressure -= Fix.Min(Fix.FromRatio(1, 10), Fix.FromRatio(relation, 1000));
            else if (relation < 0)
                pressure += Fix.Min(Fix.FromRatio(1, 10), Fix.FromRatio(-relation, 1000));
            if (routeBuilt)
                pressure -= Fix.Min(Fix.FromRatio(1, 12), Fix.FromRatio(Math.Max(0, routeHealth), 1200));
            return pressure;
        }

        /// <summary>
        /// Exchange multiplier from diplomacy, using the same inputs as the price pressure but with
        /// smaller steps: relation counts up to 1/20 at relation/2000, and route health up to 1/25
        /// at health/2500. The sum is clamped to 0.7 through 1.3, so diplomacy alone can shift the
        /// rate target by at most 30 percent.
        /// </summary>
        private static Fix GetDiplomacyExchangeMultiplier(int relation, WorldRelationStatus status, bool routeBuilt, int routeHealth)
        {
            Fix multiplier = Fix.One;
            switch (status)
            {
                case WorldRelationStatus.Allied:
                    multiplier -= Fix.FromRatio(1, 20);
                    break;
                case WorldRelationStatus.Embargo:
                    multiplier += Fix.FromRatio(1, 10);
                    break;
                case WorldRelationStatus.War:
                    multiplier += Fix.FromRatio(1, 5);
                    break;
            }
            if (relation > 0)
                multiplier -= Fix.Min(Fix.FromRatio(1, 20), Fix.FromRatio(relation, 2000));
            else if (relation < 0)
                multiplier += Fix.Min(Fix.FromRatio(1, 20), Fix.FromRatio(-relation, 2000));
            if (routeBuilt)
                multiplier -= Fix.Min(Fix.FromRatio(1, 25), Fix.FromRatio(Math.Max(0, routeHealth), 2500));
            return Clamp(multiplier, Fix.FromRatio(7, 10), Fix.FromRatio(13, 10));
        }

        private static int[] Copy(int[] source)
        {
            int[] result = new int[source.Length];
            Array.Copy(source, result, result.Length);
            return result;
        }

        /// <summary>
        /// Length must match exactly, because indexes are resource positions; a shorter or longer
        /// saved array throws instead of shifting resources into the wrong slots.
        /// </summary>
        private static void RestoreArray(int[] source, int[] target)
        {
            if (source.Length != target.Length)
                throw new ArgumentException("Trade array length does not match resource count.", nameof(source));
            Array.Copy(source, target, target.Length);
        }
    }
}
