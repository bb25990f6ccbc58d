/*
 * Immutable balance records for homes and era progression. HomeNeedSet holds the needs one home
 * level requires, including a per-resource goods demand array indexed by ResourceIds.ToIndex.
 * HomeLevelBalance bundles those needs with capacity, upgrade cost and tick timers for one level.
 * EraTransitionBalance and EraTransitionProgress describe the thresholds for moving between eras
 * and a snapshot of how many are met. HomeNeedSet values can only be built through Create, which
 * fixes the goods array at exactly ResourceIds.Count entries; the other structs store their
 * constructor arguments unchanged and derive a few flags and percentages from them.
 */
using System;

namespace RiseOfAges.SimCore
{
    /// <summary>
    /// Needs a home must meet at one level. The constructor is private, so callers must go through
    /// Create, and Goods therefore always has the normalized length.
    /// </summary>
    public readonly struct HomeNeedSet
    {
        private HomeNeedSet(bool water, bool foodAny, int foodTypes, bool marketAccess, bool tools, bool healerCoverage, bool firewatchCoverage, int[] goods)
        {
            Water = water;
            FoodAny = foodAny;
            FoodTypes = foodTypes;
            MarketAccess = marketAccess;
            Tools = tools;
            HealerCoverage = healerCoverage;
            FirewatchCoverage = firewatchCoverage;
            Goods = goods ?? Array.Empty<int>();
        }

        public bool Water { get; }
        public bool FoodAny { get; }
        public int FoodTypes { get; }
        public bool MarketAccess { get; }
        public bool Tools { get; }
        public bool HealerCoverage { get; }
        public bool FirewatchCoverage { get; }
        /// <summary>
        /// Demand per resource, in ResourceIds.ToIndex order; GetGoodDemand and HasGoods treat a
        /// zero entry as no demand for that good.
        /// </summary>
        public int[] Goods { get; }

        public int GetGoodDemand(ResourceId resource)
        {
            int index = ResourceIds.ToIndex(resource);
            // An index at or past the end of Goods reads as 0 instead of throwing.
            return index < Goods.Length ? Goods[index] : 0;
        }

        /// <summary>
        /// Returns true as soon as any entry is positive. All-zero or negative-only arrays report
        /// false, including the all-zero array Create builds when goods is omitted.
        /// </summary>
        public bool HasGoods
        {
            get
            {
                for (int index = 0; index < Goods.Length; index++)
                {
                    if (Goods[index] > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Copies goods into a new array of exactly ResourceIds.Count entries. A null goods gives
        /// all zeros, and a wrong length throws ArgumentException. A correct array is copied, so
        /// later edits to the caller's array do not change this set. Example: with 5 resources, an
        /// array of 4 throws and null gives five zeros.
        /// </summary>
        public static HomeNeedSet Create(
            bool water,
            bool foodAny,
            int foodTypes,
            bool marketAccess,
            bool tools,
            bool healerCoverage,
            bool firewatchCoverage,
            int[] goods = null)
        {
            int[] normalized = new int[ResourceIds.Count];
            if (goods != null)
            {
                if (goods.Length != ResourceIds.Count)
                {
                    throw new ArgumentException("Home goods need length does not match resource count.", nameof(goods));
                }

                Array.Copy(goods, normalized, normalized.Length);
            }

            return new HomeNeedSet(water, foodAny, foodTypes, marketAccess, tools, healerCoverage, firewatchCoverage, normalized);
        }
    }

    /// <summary>
    /// Balance for one home level. UpgradeCost is stored as the given reference with no copy or
    /// length check, unlike HomeNeedSet goods.
    /// </summary>
    public readonly struct HomeLevelBalance
    {
        public HomeLevelBalance(int level, int capacity, HomeNeedSet needs, int[] upgradeCost, int degradeGraceTicks = 0, int burningDurationTicks = 0)
        {
            Level = level;
            Capacity = capacity;
            Needs = needs;
            UpgradeCost = upgradeCost;
            DegradeGraceTicks = degradeGraceTicks;
            BurningDurationTicks = burningDurationTicks;
        }

        public int Level { get; }
        public int Capacity { get; }
        public HomeNeedSet Needs { get; }
        public int[] UpgradeCost { get; }
        public int DegradeGraceTicks { get; }
        public int BurningDurationTicks { get; }
    }

    public readonly struct ResourceStorageCapacity
    {
        public ResourceStorageCapacity(ResourceId resource, int capacity)
        {
            Resource = resource;
            Capacity = capacity;
        }

        public ResourceId Resource { get; }
        public int Capacity { get; }
    }

    public readonly struct ProfessionWage
    {
        public ProfessionWage(string professionId, Fix wagePerMinute)
        {
            ProfessionId = professionId;
            WagePerMinute = wagePerMinute;
        }

        public string ProfessionId { get; }
        public Fix WagePerMinute { get; }
    }

    public readonly struct EraTransitionBalance
    {
        public EraTransitionBalance(
            int fromEraIndex,
            int toEraIndex,
            int requiredTownHallLevel,
            int requiredPopulation,
            int requiredHomeLevel,
            int requiredHomeLevelPercent,
            Fix requiredTreasury,
            int requiredTools)
        {
            FromEraIndex = fromEraIndex;
            ToEraIndex = toEraIndex;
            RequiredTownHallLevel = requiredTownHallLevel;
            RequiredPopulation = requiredPopulation;
            RequiredHomeLevel = requiredHomeLevel;
            RequiredHomeLevelPercent = requiredHomeLevelPercent;
            RequiredTreasury = requiredTreasury;
            RequiredTools = requiredTools;
        }

        public int FromEraIndex { get; }
        public int ToEraIndex { get; }
        public int RequiredTownHallLevel { get; }
        public int RequiredPopulation { get; }
        public int RequiredHomeLevel { get; }
        public int RequiredHomeLevelPercent { get; }
        public Fix RequiredTreasury { get; }
        public int RequiredTools { get; }
        /// <summary>
        /// A transition counts as enabled only when it moves forward to a higher era index.
        /// </summary>
        public bool IsEnabled => ToEraIndex > FromEraIndex;

        /// <summary>
        /// Builds a placeholder with ToEraIndex 0 and every threshold zero. For an eraIndex of 0 or
        /// more, IsEnabled is false; for example, Disabled(2) gives 0 &gt; 2, which is false.
        /// </summary>
        public static EraTransitionBalance Disabled(int eraIndex)
        {
            return new EraTransitionBalance(eraIndex, 0, 0, 0, 0, 0, Fix.Zero, 0);
        }
    }

    /// <summary>
    /// Snapshot of current values against each threshold of the next era transition. The caller
    /// supplies the fulfilled and total counts; they are not computed here.
    /// </summary>
    public readonly struct EraTransitionProgress
    {
        public EraTransitionProgress(
            int currentEraIndex,
            int nextEraIndex,
            int fulfilledThresholds,
            int totalThresholds,
            int townHallLevel,
            int requiredTownHallLevel,
            int population,
            int requiredPopulation,
            int homeLevel,
            int homesAtRequiredLevel,
            int totalHomes,
            int requiredHomeLevelPercent,
            Fix treasury,
            Fix requiredTreasury,
            int tools,
            int requiredTools)
        {
            CurrentEraIndex = currentEraIndex;
            NextEraIndex = nextEraIndex;
            FulfilledThresholds = fulfilledThresholds;
            TotalThresholds = totalThresholds;
            TownHallLevel = townHallLevel;
            RequiredTownHallLevel = requiredTownHallLevel;
            Population = population;
            RequiredPopulation = requiredPopulation;
            HomeLevel = homeLevel;
            HomesAtRequiredLevel = homesAtRequiredLevel;
            TotalHomes = totalHomes;
            RequiredHomeLevelPercent = requiredHomeLevelPercent;
            Treasury = treasury;
            RequiredTreasury = requiredTreasury;
            Tools = tools;
            RequiredTools = requiredTools;
        }

        public int CurrentEraIndex { get; }
        public int NextEraIndex { get; }
        public int FulfilledThresholds { get; }
        public int TotalThresholds { get; }
        /// <summary>
        /// Requires at least one threshold, so a progress with TotalThresholds 0 never reports
        /// unlocked even though 0 equals 0.
        /// </summary>
        public bool IsUnlocked => TotalThresholds > 0 && FulfilledThresholds == TotalThresholds;
        public int TownHallLevel { get; }
        public int RequiredTownHallLevel { get; }
        public int Population { get; }
        public int RequiredPopulation { get; }
        public int HomeLevel { get; }
        public int HomesAtRequiredLevel { get; }
        public int TotalHomes { get; }
        /// <summary>
        /// Integer percentage rounded down, with 0 when there are no homes so there is no division
        /// by zero. Example: 2 of 3 homes at the required level gives 200 / 3 = 66.
        /// </summary>
        public int HomeLevelPercent => TotalHomes <= 0 ? 0 : (HomesAtRequiredLevel * 100) / TotalHomes;
        public int RequiredHomeLevelPercent { get; }
        public Fix Treasury { get; }
        public Fix RequiredTreasury { get; }
        public int Tools { get; }
        public int RequiredTools { get; }
    }
}
