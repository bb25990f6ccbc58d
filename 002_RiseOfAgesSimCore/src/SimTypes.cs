/*
 * Defines read-only records that capture simulation state at one moment: a world-level snapshot
 * plus economy, queued-command, trade nation, trade route, trade caravan and building snapshots
 * that it holds. Each type is filled only through its constructor and exposes get-only properties,
 * with no other methods. SimWorldSnapshot takes a long list of required arguments followed by
 * optional ones for later feature areas. It turns null optional arrays into empty arrays and null
 * optional strings into string.Empty, so readers of those members need no null checks. Arrays and
 * child snapshots are kept as the same instances the caller passed in, not copied.
 */
using System;

namespace RiseOfAges.SimCore
{
    /// <summary>
    /// Gathers the whole simulation state into one object: scalar counters and totals, one economy
    /// snapshot, and arrays of per-entity snapshots. Every property is get-only and is set only in
    /// the constructor. The arrays are still the caller's own instances, so any later change the
    /// caller makes to their elements shows through this snapshot.
    /// </summary>
    public sealed class SimWorldSnapshot
    {
        /// <summary>
        /// Parameters up to unitTrainingJobs have no default and must always be supplied;
        /// heroRpgActive and everything after it are optional. Omitting an optional array or string
        /// gives the same result as passing null. Non-zero defaults: nextWorldMissionId and
        /// nextAidMissionId are 1, allianceMemberLimit is 10 and rebellionRequired is 100.
        /// localAllianceRole defaults to SimAllianceRole.None. Every other optional number is 0 and
        /// every other optional flag is false.
        /// </summary>
        public SimWorldSnapshot(
            int tick,
            int currentEraIndex,
            int nextBuildingId,
            int nextJobId,
            int nextWalkerId,
            int nextTrainingJobId,
            int nextCitizenId,
            int nextCitizenToServe,
            int nextTradeRouteId,
            int nextTradeCaravanId,
            int nextBattleEventId,
            int nextExpeditionId,
            ulong prngState,
            long treasuryRaw,
            long incomeTaxRateRaw,
            int birthCount,
            int deathCount,
            int immigrationCount,
            int emigrationCount,
            int appliedCommandCount,
            int rejectedCommandCount,
            long nextCommandSequence,
            int nextRaidTick,
            int raidCount,
            int lastRaidTick,
            uint lastRaidHash,
            BattleWinner lastRaidWinner,
            int lastRaidAttackerLosses,
            int lastRaidDefenderLosses,
            int lastRaidLootedResources,
            int lastRaidKilledCitizens,
            int lastRaidDamagedBuildings,
            SimEconomySnapshot economy,
            int[] garrisonCounts,
            Int2[] roadTiles,
            Int2[] tradeArteryTiles,
            SimTradeNationSnapshot[] tradeNations,
            SimTradeRouteSnapshot[] tradeRoutes,
            SimTradeCaravanSnapshot[] tradeCaravans,
            SimBattleEventSnapshot[] battleEvents,
            SimExpeditionSnapshot[] expeditions,
            SimHeroSnapshot hero,
            SimQueuedCommandSnapshot[] queuedCommands,
            SimBuildingSnapshot[] buildings,
            SimCitizenSnapshot[] citizens,
            SimLogisticsJobSnapshot[] logisticsJobs,
            SimServiceWalkerSnapshot[] serviceWalkers,
            SimUnitTrainingJobSnapshot[] unitTrainingJobs,
            bool heroRpgActive = false,
            SimHeroSnapshot[]? heroRoster = null,
            string[]? heroInventory = null,
            int[]? clearedHeroCamps = null,
            SimPossessionSnapshot? possession = null,
            SimHeroCraftJobSnapshot[]? heroCraftJobs = null,
            bool worldMapActive = false,
            int nextWorldMissionId = 1,
            SimWorldNodeSnapshot[]? worldNodes = null,
            SimWorldRouteSnapshot[]? worldRoutes = null,
            SimWorldPoiSnapshot[]? worldPois = null,
            SimWorldHeroMissionSnapshot[]? worldHeroMissions = null,
            bool singularityVictoryAchieved = false,
            int singularityVictoryTick = 0,
            bool socialCoreActive = false,
            int nextAidMissionId = 1,
            int prestigeRating = 0,
            SimAidMissionSnapshot[]? aidMissions = null,
            SimCyberUpgradeSnapshot[]? cyberUpgrades = null,
            bool allianceActive = false,
            string? allianceId = "",
            string? allianceName = "",
            SimAllianceRole localAllianceRole = SimAllianceRole.None,
            int allianceMemberLimit = 10,
            int alliancePrestige = 0,
            int allianceSeasonId = 0,
            string? allianceSeasonName = "",
            int allianceSeasonEndTick = 0,
            int allianceClanRank = 0,
            int alliancePlayerContribution = 0,
            SimAllianceMemberSnapshot[]? allianceMembers = null,
            SimJointWarContributionSnapshot[]? jointWarContributions = null,
            SimJointWarResultSnapshot[]? jointWarResults = null,
            SimAllianceEventSnapshot[]? allianceEvents = null,
            bool highStakesOptIn = false,
            int highStakesOptOutCooldownUntilTick = 0,
            bool isVassal = false,
            string? suzerainNodeId = "",
            int tributePercent = 0,
            int tributePaidRaw = 0,
            int rebellionStrength = 0,
            int rebellionRequired = 100,
            int rebellionDefeats = 0,
            int vassalShieldUntilTick = 0,
            bool capitalMigrated = false,
            int migratedTreasuryRaw = 0,
            SimVassalRecordSnapshot[]? vassals = null,
            SimVassalageEventSnapshot[]? vassalageEvents = null,
            bool earthActive = false,
            string? earthCitizenshipCountryId = "",
            string? earthCapitalSquareId = "",
            int earthVoiceWeight = 0,
            int earthCitizenshipCooldownUntilTick = 0,
            int earthCountryTaxRatePercent = 0,
            int earthCountryTaxPaidRaw = 0,
            int earthLandPurchaseTotalRaw = 0,
            int earthLandSaleReturnRaw = 0,
            int earthSanctionsPenaltyRaw = 0,
            SimEarthLandSnapshot[]? earthLands = null,
            SimEarthCountrySnapshot[]? earthCountries = null,
            SimEarthProposalSnapshot[]? earthProposals = null,
            SimEarthWarSnapshot[]? earthWars = null,
            SimEarthEventSnapshot[]? earthEvents = null)
        {
            // Required arguments are stored as given, with no null, range or consistency checks. A
            // null required array such as buildings or citizens therefore stays null in the
            // matching property.
            Tick = tick;
            CurrentEraIndex = currentEraIndex;
            NextBuildingId = nextBuildingId;
            NextJobId = nextJobId;
            NextWalkerId = nextWalkerId;
            NextTrainingJobId = nextTrainingJobId;
            NextCitizenId = nextCitizenId;
            NextCitizenToServe = nextCitizenToServe;
            NextTradeRouteId = nextTradeRouteId;
            NextTradeCaravanId = nextTradeCaravanId;
            NextBattleEventId = nextBattleEventId;
            NextExpeditionId = nextExpeditionId;
            // The generator state is stored as a ulong, so all 64 bits are kept unchanged,
            // including a set high bit.
            PrngState = prngState;
            TreasuryRaw = treasuryRaw;
            IncomeTaxRateRaw = incomeTaxRateRaw;
            BirthCount = birthCount;
            DeathCount = deathCount;
            ImmigrationCount = immigrationCount;
            EmigrationCount = emigrationCount;
            AppliedCommandCount = appliedCommandCount;
            RejectedCommandCount = rejectedCommandCount;
            NextCommandSequence = nextCommandSequence;
            NextRaidTick = nextRaidTick;
            RaidCount = raidCount;
            LastRaidTick = lastRaidTick;
            LastRaidHash = lastRaidHash;
            LastRaidWinner = lastRaidWinner;
            LastRaidAttackerLosses = lastRaidAttackerLosses;
            LastRaidDefenderLosses = lastRaidDefenderLosses;
            LastRaidLootedResources = lastRaidLootedResources;
            LastRaidKilledCitizens = lastRaidKilledCitizens;
            LastRaidDamagedBuildings = lastRaidDamagedBuildings;
            // Economy, like the required arrays below it, is held by reference and not checked for
            // null.
            Economy = economy;
            GarrisonCounts = garrisonCounts;
            RoadTiles = roadTiles;
            TradeArteryTiles = tradeArteryTiles;
            TradeNations = tradeNations;
            TradeRoutes = tradeRoutes;
            TradeCaravans = tradeCaravans;
            BattleEvents = battleEvents;
            Expeditions = expeditions;
            Hero = hero;
            QueuedCommands = queuedCommands;
            Buildings = buildings;
            Citizens = citizens;
            LogisticsJobs = logisticsJobs;
            ServiceWalkers = serviceWalkers;
            UnitTrainingJobs = unitTrainingJobs;
            HeroRpgActive = heroRpgActive;
            // With no roster argument, HeroRoster becomes a one-element array holding the hero
            // argument, so HeroRoster[0] matches Hero in that case. A roster that is passed in is
            // kept as it is: it may be empty and need not contain Hero.
            HeroRoster = heroRoster ?? new[] { hero };
            // An omitted inventory or camp list becomes an empty array rather than null, so
            // HeroInventory and ClearedHeroCamps can be iterated directly.
            HeroInventory = heroInventory ?? Array.Empty<string>();
            ClearedHeroCamps = clearedHeroCamps ?? Array.Empty<int>();
            // Without a possession argument, a placeholder snapshot is built: both kinds are None,
            // every number is 0, the two Int2 slots are default, and the resource slot is
            // ResourceId.Wood. Wood is a real resource value, so check the body or action kind
            // before treating the resource as meaningful.
            Possession = possession ?? new SimPossessionSnapshot(
                PossessionBodyKind.None, 0,
                default, default,
                0, 0,
                PossessionActionKind.None,
                ResourceId.Wood, 0, 0, 0);
            // HeroCraftJobs follows the same null-to-empty rule whether or not HeroRpgActive is
            // set.
            HeroCraftJobs = heroCraftJobs ?? Array.Empty<SimHeroCraftJobSnapshot>();
            WorldMapActive = worldMapActive;
            NextWorldMissionId = nextWorldMissionId;
            // World-map collections become empty arrays when null, independent of WorldMapActive.
            // An inactive world map can carry data, and an active one can carry empty arrays; the
            // constructor checks neither.
            WorldNodes = worldNodes ?? Array.Empty<SimWorldNodeSnapshot>();
            WorldRoutes = worldRoutes ?? Array.Empty<SimWorldRouteSnapshot>();
            WorldPois = worldPois ?? Array.Empty<SimWorldPoiSnapshot>();
            WorldHeroMissions = worldHeroMissions ?? Array.Empty<SimWorldHeroMissionSnapshot>();
            // The victory flag and its tick are stored separately. Nothing here requires the tick
            // to be non-zero when the flag is true.
            SingularityVictoryAchieved = singularityVictoryAchieved;
            SingularityVictoryTick = singularityVictoryTick;
            SocialCoreActive = socialCoreActive;
            NextAidMissionId = nextAidMissionId;
            PrestigeRating = prestigeRating;
            // Aid missions and cyber upgrades use the same normalization, regardless of
            // SocialCoreActive.
            AidMissions = aidMissions ?? Array.Empty<SimAidMissionSnapshot>();
            CyberUpgrades = cyberUpgrades ?? Array.Empty<SimCyberUpgradeSnapshot>();
            AllianceActive = allianceActive;
            // The alliance strings default to "" in the signature, and null is also mapped to
            // string.Empty. Omitting them, passing null and passing "" all give the same empty
            // value.
            AllianceId = allianceId ?? string.Empty;
            AllianceName = allianceName ?? string.Empty;
            LocalAllianceRole = localAllianceRole;
            AllianceMemberLimit = allianceMemberLimit;
            AlliancePrestige = alliancePrestige;
            AllianceSeasonId = allianceSeasonId;
            AllianceSeasonName = allianceSeasonName ?? string.Empty;
            AllianceSeasonEndTick = allianceSeasonEndTick;
            AllianceClanRank = allianceClanRank;
            AlliancePlayerContribution = alliancePlayerContribution;
            // Alliance member, joint-war and event arrays are never null after construction,
            // whatever AllianceActive says.
            AllianceMembers = allianceMembers ?? Array.Empty<SimAllianceMemberSnapshot>();
            JointWarContributions = jointWarContributions ?? Array.Empty<SimJointWarContributionSnapshot>();
            JointWarResults = jointWarResults ?? Array.Empty<SimJointWarResultSnapshot>();
            AllianceEvents = allianceEvents ?? Array.Empty<SimAllianceEventSnapshot>();
            HighStakesOptIn = highStakesOptIn;
            HighStakesOptOutCooldownUntilTick = highStakesOptOutCooldownUntilTick;
            IsVassal = isVassal;
            // IsVassal and SuzerainNodeId are set independently. The constructor neither requires
            // an id when IsVassal is true nor clears it when IsVassal is false.
            SuzerainNodeId = suzerainNodeId ?? string.Empty;
            TributePercent = tributePercent;
            TributePaidRaw = tributePaidRaw;
            RebellionStrength = rebellionStrength;
            // RebellionRequired defaults to 100 while RebellionStrength defaults to 0. The
            // constructor does not compare the two or clamp strength to the requirement.
            RebellionRequired = rebellionRequired;
            RebellionDefeats = rebellionDefeats;
            VassalShieldUntilTick = vassalShieldUntilTick;
            CapitalMigrated = capitalMigrated;
            MigratedTreasuryRaw = migratedTreasuryRaw;
            // Vassal records and vassalage events become empty arrays when omitted, so a snapshot
            // built without them still exposes non-null collections.
            Vassals = vassals ?? Array.Empty<SimVassalRecordSnapshot>();
            VassalageEvents = vassalageEvents ?? Array.Empty<SimVassalageEventSnapshot>();
            EarthActive = earthActive;
            // Earth identifiers use the same null-to-string.Empty handling as the alliance and
            // suzerain ids.
            EarthCitizenshipCountryId = earthCitizenshipCountryId ?? string.Empty;
            EarthCapitalSquareId = earthCapitalSquareId ?? string.Empty;
            EarthVoiceWeight = earthVoiceWeight;
            EarthCitizenshipCooldownUntilTick = earthCitizenshipCooldownUntilTick;
            EarthCountryTaxRatePercent = earthCountryTaxRatePercent;
            EarthCountryTaxPaidRaw = earthCountryTaxPaidRaw;
            EarthLandPurchaseTotalRaw = earthLandPurchaseTotalRaw;
            EarthLandSaleReturnRaw = earthLandSaleReturnRaw;
            EarthSanctionsPenaltyRaw = earthSanctionsPenaltyRaw;
            // The Earth collections are normalized the same way and are independent of
            // EarthActive.
            EarthLands = earthLands ?? Array.Empty<SimEarthLandSnapshot>();
            EarthCountries = earthCountries ?? Array.Empty<SimEarthCountrySnapshot>();
            EarthProposals = earthProposals ?? Array.Empty<SimEarthProposalSnapshot>();
            EarthWars = earthWars ?? Array.Empty<SimEarthWarSnapshot>();
            EarthEvents = earthEvents ?? Array.Empty<SimEarthEventSnapshot>();
        }

        /// <summary>
        /// Every property returns the constructor value unchanged. The only exceptions are the
        /// optional arrays, strings and possession normalized above, and nothing is computed on
        /// read.
        /// </summary>
        public int Tick { get; }
        public int CurrentEraIndex { get; }
        public int NextBuildingId { get; }
        public int NextJobId { get; }
        public int NextWalkerId { get; }
        public int NextTrainingJobId { get; }
        public int NextCitizenId { get; }
        public int NextCitizenToServe { get; }
        public int NextTradeRouteId { get; }
        public int NextTradeCaravanId { get; }
        public int NextBattleEventId { get; }
        public int NextExpeditionId { get; }
        public ulong PrngState { get; }
        public long TreasuryRaw { get; }
        public long IncomeTaxRateRaw { get; }
        public int BirthCount { get; }
        public int DeathCount { get; }
        public int ImmigrationCount { get; }
        public int EmigrationCount { get; }
        public int AppliedCommandCount { get; }
        public int RejectedCommandCount { get; }
        public long NextCommandSequence { get; }
        public int NextRaidTick { get; }
        public int RaidCount { get; }
        public int LastRaidTick { get; }
        public uint LastRaidHash { get; }
        public BattleWinner LastRaidWinner { get; }
        public int LastRaidAttackerLosses { get; }
        public int LastRaidDefenderLosses { get; }
        public int LastRaidLootedResources { get; }
        public int LastRaidKilledCitizens { get; }
        public int LastRaidDamagedBuildings { get; }
        public SimEconomySnapshot Economy { get; }
        /// <summary>
        /// GarrisonCounts and the two tile arrays return the stored instances. Writing to an
        /// element through these properties changes the snapshot for every holder of the same
        /// reference.
        /// </summary>
        public int[] GarrisonCounts { get; }
        public Int2[] RoadTiles { get; }
        public Int2[] TradeArteryTiles { get; }
        public SimTradeNationSnapshot[] TradeNations { get; }
        public SimTradeRouteSnapshot[] TradeRoutes { get; }
        public SimTradeCaravanSnapshot[] TradeCaravans { get; }
        public SimBattleEventSnapshot[] BattleEvents { get; }
        public SimExpeditionSnapshot[] Expeditions { get; }
        /// <summary>
        /// The constructor does not check Hero, whereas HeroRoster, HeroInventory, ClearedHeroCamps
        /// and HeroCraftJobs are never null after construction.
        /// </summary>
        public SimHeroSnapshot Hero { get; }
        public SimQueuedCommandSnapshot[] QueuedCommands { get; }
        public SimBuildingSnapshot[] Buildings { get; }
        public SimCitizenSnapshot[] Citizens { get; }
        public SimLogisticsJobSnapshot[] LogisticsJobs { get; }
        public SimServiceWalkerSnapshot[] ServiceWalkers { get; }
        public SimUnitTrainingJobSnapshot[] UnitTrainingJobs { get; }
        public bool HeroRpgActive { get; }
        public SimHeroSnapshot[] HeroRoster { get; }
        public string[] HeroInventory { get; }
        public int[] ClearedHeroCamps { get; }
        /// <summary>
        /// Possession is never null, because an omitted argument is replaced by the placeholder
        /// built in the constructor.
        /// </summary>
        public SimPossessionSnapshot Possession { get; }
        public SimHeroCraftJobSnapshot[] HeroCraftJobs { get; }
        public bool WorldMapActive { get; }
        public int NextWorldMissionId { get; }
        public SimWorldNodeSnapshot[] WorldNodes { get; }
        public SimWorldRouteSnapshot[] WorldRoutes { get; }
        public SimWorldPoiSnapshot[] WorldPois { get; }
        public SimWorldHeroMissionSnapshot[] WorldHeroMissions { get; }
        public bool SingularityVictoryAchieved { get; }
        public int SingularityVictoryTick { get; }
        public bool SocialCoreActive { get; }
        public int NextAidMissionId { get; }
        public int PrestigeRating { get; }
        public SimAidMissionSnapshot[] AidMissions { get; }
        public SimCyberUpgradeSnapshot[] CyberUpgrades { get; }
        public bool AllianceActive { get; }
        /// <summary>
        /// These string properties never return null, since every null argument was turned into
        /// string.Empty.
        /// </summary>
        public string AllianceId { get; }
        public string AllianceName { get; }
        public SimAllianceRole LocalAllianceRole { get; }
        public int AllianceMemberLimit { get; }
        public int AlliancePrestige { get; }
        public int AllianceSeasonId { get; }
        public string AllianceSeasonName { get; }
        public int AllianceSeasonEndTick { get; }
        public int AllianceClanRank { get; }
        public int AlliancePlayerContribution { get; }
        public SimAllianceMemberSnapshot[] AllianceMembers { get; }
        public SimJointWarContributionSnapshot[] JointWarContributions { get; }
        public SimJointWarResultSnapshot[] JointWarResults { get; }
        public SimAllianceEventSnapshot[] AllianceEvents { get; }
        public bool HighStakesOptIn { get; }
        public int HighStakesOptOutCooldownUntilTick { get; }
        public bool IsVassal { get; }
        public string SuzerainNodeId { get; }
        public int TributePercent { get; }
        public int TributePaidRaw { get; }
        public int RebellionStrength { get; }
        public int RebellionRequired { get; }
        public int RebellionDefeats { get; }
        public int VassalShieldUntilTick { get; }
        public bool CapitalMigrated { get; }
        public int MigratedTreasuryRaw { get; }
        public SimVassalRecordSnapshot[] Vassals { get; }
        public SimVassalageEventSnapshot[] VassalageEvents { get; }
        public bool EarthActive { get; }
        public string EarthCitizenshipCountryId { get; }
        public string EarthCapitalSquareId { get; }
        public int EarthVoiceWeight { get; }
        public int EarthCitizenshipCooldownUntilTick { get; }
        public int EarthCountryTaxRatePercent { get; }
        public int EarthCountryTaxPaidRaw { get; }
        public int EarthLandPurchaseTotalRaw { get; }
        public int EarthLandSaleReturnRaw { get; }
        public int EarthSanctionsPenaltyRaw { get; }
        public SimEarthLandSnapshot[] EarthLands { get; }
        public SimEarthCountrySnapshot[] EarthCountries { get; }
        public SimEarthProposalSnapshot[] EarthProposals { get; }
        public SimEarthWarSnapshot[] EarthWars { get; }
        public SimEarthEventSnapshot[] EarthEvents { get; }
    }

    /// <summary>
    /// Holds economy totals, per-minute rates and current and last resource tallies as plain
    /// values. It computes nothing, so relations such as Workers versus UnemployedWorkers, or the
    /// Current versus Last arrays, are only as consistent as the caller made them.
    /// </summary>
    public sealed class SimEconomySnapshot
    {
        /// <summary>
        /// All 24 parameters are required and stored without checks, normalization or copies.
        /// Unlike the world snapshot, a null array argument here stays null.
        /// </summary>
        public SimEconomySnapshot(
            long moneySupplyRaw,
            long citizenMoneyRaw,
            long storedGoodsValueRaw,
            long grossOutputValuePerMinuteRaw,
            long priceLevelRaw,
            long inflationPerMinuteRaw,
            long wagesPaidPerMinuteRaw,
            long taxIncomePerMinuteRaw,
            long rentIncomePerMinuteRaw,
            long marketIncomePerMinuteRaw,
            long unemploymentRateRaw,
            int workers,
            int unemployedWorkers,
            long currentWagesPaidRaw,
            long currentTaxIncomeRaw,
            long currentRentIncomeRaw,
            long currentMarketIncomeRaw,
            long referenceMoneySupplyRaw,
            long referenceGoodsValueRaw,
            int[] currentProduced,
            int[] currentConsumed,
            int[] lastProduced,
            int[] lastConsumed,
            int[] lastStored)
        {
            // Values are assigned one-to-one from the parameters of the same name. No rate, share
            // or total is derived from the others.
            MoneySupplyRaw = moneySupplyRaw;
            CitizenMoneyRaw = citizenMoneyRaw;
            StoredGoodsValueRaw = storedGoodsValueRaw;
            GrossOutputValuePerMinuteRaw = grossOutputValuePerMinuteRaw;
            PriceLevelRaw = priceLevelRaw;
            InflationPerMinuteRaw = inflationPerMinuteRaw;
            WagesPaidPerMinuteRaw = wagesPaidPerMinuteRaw;
            TaxIncomePerMinuteRaw = taxIncomePerMinuteRaw;
            RentIncomePerMinuteRaw = rentIncomePerMinuteRaw;
            MarketIncomePerMinuteRaw = marketIncomePerMinuteRaw;
            UnemploymentRateRaw = unemploymentRateRaw;
            Workers = workers;
            UnemployedWorkers = unemployedWorkers;
            CurrentWagesPaidRaw = currentWagesPaidRaw;
            CurrentTaxIncomeRaw = currentTaxIncomeRaw;
            CurrentRentIncomeRaw = currentRentIncomeRaw;
            CurrentMarketIncomeRaw = currentMarketIncomeRaw;
            ReferenceMoneySupplyRaw = referenceMoneySupplyRaw;
            ReferenceGoodsValueRaw = referenceGoodsValueRaw;
            // The five int arrays keep the caller's instances. If the caller clears or reuses such
            // a buffer after building the snapshot, the values seen here change too.
            CurrentProduced = currentProduced;
            CurrentConsumed = currentConsumed;
            LastProduced = lastProduced;
            LastConsumed = lastConsumed;
            LastStored = lastStored;
        }

        /// <summary>
        /// Values with the Raw suffix are stored exactly as passed; this class applies no scaling
        /// or conversion to them.
        /// </summary>
        public long MoneySupplyRaw { get; }
        public long CitizenMoneyRaw { get; }
        public long StoredGoodsValueRaw { get; }
        public long GrossOutputValuePerMinuteRaw { get; }
        public long PriceLevelRaw { get; }
        public long InflationPerMinuteRaw { get; }
        public long WagesPaidPerMinuteRaw { get; }
        public long TaxIncomePerMinuteRaw { get; }
        public long RentIncomePerMinuteRaw { get; }
        public long MarketIncomePerMinuteRaw { get; }
        public long UnemploymentRateRaw { get; }
        public int Workers { get; }
        public int UnemployedWorkers { get; }
        public long CurrentWagesPaidRaw { get; }
        public long CurrentTaxIncomeRaw { get; }
        public long CurrentRentIncomeRaw { get; }
        public long CurrentMarketIncomeRaw { get; }
        public long ReferenceMoneySupplyRaw { get; }
        public long ReferenceGoodsValueRaw { get; }
        /// <summary>
        /// Array lengths are not checked against each other here, so the Current, Last and
        /// LastStored arrays may differ in length.
        /// </summary>
        public int[] CurrentProduced { get; }
        public int[] CurrentConsumed { get; }
        public int[] LastProduced { get; }
        public int[] LastConsumed { get; }
        public int[] LastStored { get; }
    }

    /// <summary>
    /// A single flat record for every command kind, holding building, position, tax, unit, trade
    /// and route fields side by side. Nothing here marks which fields a given Kind uses.
    /// </summary>
    public sealed class SimQueuedCommandSnapshot
    {
        /// <summary>
        /// All 16 parameters must be passed whatever the Kind. unitId and nationId are stored
        /// without null replacement, unlike the escort id on trade routes.
        /// </summary>
        public SimQueuedCommandSnapshot(
            long sequence,
            SimCommandKind kind,
            int targetTick,
            BuildingKind buildingKind,
            Int2 position,
            Int2 endPosition,
            int level,
            int buildingId,
            long taxRateRaw,
            string unitId,
            int count,
            string nationId,
            ResourceId resource,
            TradeDirection tradeDirection,
            int routeId,
            int caravanCount)
        {
            // Fields are copied straight from the parameters, with no validation of Kind against
            // the other values.
            Sequence = sequence;
            Kind = kind;
            TargetTick = targetTick;
            BuildingKind = buildingKind;
            Position = position;
            EndPosition = endPosition;
            Level = level;
            BuildingId = buildingId;
            TaxRateRaw = taxRateRaw;
            UnitId = unitId;
            Count = count;
            NationId = nationId;
            Resource = resource;
            TradeDirection = tradeDirection;
            RouteId = routeId;
            CaravanCount = caravanCount;
        }

        /// <summary>
        /// Sequence is a long, matching the type of NextCommandSequence on the world snapshot.
        /// TargetTick is an int, like the world Tick.
        /// </summary>
        public long Sequence { get; }
        public SimCommandKind Kind { get; }
        public int TargetTick { get; }
        public BuildingKind BuildingKind { get; }
        /// <summary>
        /// Position and EndPosition are two separate Int2 values, and no relation between them is
        /// enforced here.
        /// </summary>
        public Int2 Position { get; }
        public Int2 EndPosition { get; }
        public int Level { get; }
        public int BuildingId { get; }
        public long TaxRateRaw { get; }
        public string UnitId { get; }
        public int Count { get; }
        public string NationId { get; }
        public ResourceId Resource { get; }
        public TradeDirection TradeDirection { get; }
        public int RouteId { get; }
        public int CaravanCount { get; }
    }

    /// <summary>
    /// One trade nation's state: currency and era, raw money and rate figures, and three resource
    /// arrays. The current and previous exchange rates are stored side by side; their difference is
    /// not precomputed here.
    /// </summary>
    public sealed class SimTradeNationSnapshot
    {
        /// <summary>
        /// All 15 parameters are required, with no normalization. nationId and currencyId stay null
        /// if null is passed.
        /// </summary>
        public SimTradeNationSnapshot(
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
            // Each value is assigned as given, with no derived balances or pressure computed from
            // the others.
            NationId = nationId;
            CurrencyId = currencyId;
            EraIndex = eraIndex;
            DevelopmentRaw = developmentRaw;
            PriceLevelRaw = priceLevelRaw;
            ExchangeRateRaw = exchangeRateRaw;
            PreviousExchangeRateRaw = previousExchangeRateRaw;
            TreasuryRaw = treasuryRaw;
            ReservesRaw = reservesRaw;
            TradeBalanceRaw = tradeBalanceRaw;
            PaymentBalanceRaw = paymentBalanceRaw;
            TradePressureRaw = tradePressureRaw;
            // Inventory, LastProduced and LastConsumed keep the caller's array instances.
            Inventory = inventory;
            LastProduced = lastProduced;
            LastConsumed = lastConsumed;
        }

        public string NationId { get; }
        public string CurrencyId { get; }
        public int EraIndex { get; }
        public long DevelopmentRaw { get; }
        public long PriceLevelRaw { get; }
        public long ExchangeRateRaw { get; }
        public long PreviousExchangeRateRaw { get; }
        public long TreasuryRaw { get; }
        public long ReservesRaw { get; }
        public long TradeBalanceRaw { get; }
        public long PaymentBalanceRaw { get; }
        public long TradePressureRaw { get; }
        /// <summary>
        /// These arrays are exposed as stored, so a reader can modify the nation's figures in
        /// place.
        /// </summary>
        public int[] Inventory { get; }
        public int[] LastProduced { get; }
        public int[] LastConsumed { get; }
    }

    /// <summary>
    /// Configuration and running totals of one trade route, including an optional escort given by a
    /// unit id and a count.
    /// </summary>
    public sealed class SimTradeRouteSnapshot
    {
        /// <summary>
        /// Shorter constructor for routes without an escort. It forwards its 16 arguments unchanged
        /// and adds string.Empty as the escort unit id and 0 as the escort count. For example, a
        /// route built this way reports EscortUnitId equal to string.Empty and EscortCount equal to
        /// 0.
        /// </summary>
        public SimTradeRouteSnapshot(
            int id,
            string nationId,
            ResourceId resource,
            TradeDirection direction,
            int requestedVolumePerInterval,
            int caravanCount,
            string transportId,
            int intervalTicks,
            int transitTicks,
            int nextDispatchTick,
            bool active,
            int deliveredVolume,
            int blockedTicks,
            long exportValueRaw,
            long importValueRaw,
            long lastPriceRaw)
            : this(id, nationId, resource, direction, requestedVolumePerInterval, caravanCount, transportId, intervalTicks, transitTicks,
                nextDispatchTick, active, deliveredVolume, blockedTicks, exportValueRaw, importValueRaw, lastPriceRaw, string.Empty, 0)
        {
        }

        /// <summary>
        /// Full constructor. Only escortUnitId accepts null; nationId and transportId are stored as
        /// given.
        /// </summary>
        public SimTradeRouteSnapshot(
            int id,
            string nationId,
            ResourceId resource,
            TradeDirection direction,
            int requestedVolumePerInterval,
            int caravanCount,
            string transportId,
            int intervalTicks,
            int transitTicks,
            int nextDispatchTick,
            bool active,
            int deliveredVolume,
            int blockedTicks,
            long exportValueRaw,
            long importValueRaw,
            long lastPriceRaw,
            string? escortUnitId,
            int escortCount)
        {
            // Values are copied straight across, with no check that intervals, counts or volumes
            // are positive.
            Id = id;
            NationId = nationId;
            Resource = resource;
            Direction = direction;
            RequestedVolumePerInterval = requestedVolumePerInterval;
            CaravanCount = caravanCount;
            TransportId = transportId;
            IntervalTicks = intervalTicks;
            TransitTicks = transitTicks;
            NextDispatchTick = nextDispatchTick;
            Active = active;
            DeliveredVolume = deliveredVolume;
            BlockedTicks = blockedTicks;
            ExportValueRaw = exportValueRaw;
            ImportValueRaw = importValueRaw;
            LastPriceRaw = lastPriceRaw;
            // A null escort id becomes string.Empty, so both constructors leave EscortUnitId
            // non-null. EscortCount is stored independently, so an empty id with a non-zero count
            // is not rejected here.
            EscortUnitId = escortUnitId ?? string.Empty;
            EscortCount = escortCount;
        }

        public int Id { get; }
        public string NationId { get; }
        public ResourceId Resource { get; }
        public TradeDirection Direction { get; }
        public int RequestedVolumePerInterval { get; }
        public int CaravanCount { get; }
        public string TransportId { get; }
        /// <summary>
        /// IntervalTicks, TransitTicks and NextDispatchTick are plain tick numbers. Nothing here
        /// checks that NextDispatchTick falls on an interval boundary or lies ahead of any current
        /// tick.
        /// </summary>
        public int IntervalTicks { get; }
        public int TransitTicks { get; }
        public int NextDispatchTick { get; }
        public bool Active { get; }
        public int DeliveredVolume { get; }
        public int BlockedTicks { get; }
        /// <summary>
        /// Export value, import value and last price are separate totals stored as given; none of
        /// them is derived from DeliveredVolume.
        /// </summary>
        public long ExportValueRaw { get; }
        public long ImportValueRaw { get; }
        public long LastPriceRaw { get; }
        public string EscortUnitId { get; }
        public int EscortCount { get; }
    }

    /// <summary>
    /// One caravan in transit on a trade route, with its cargo, value, timing and current stage.
    /// </summary>
    public sealed class SimTradeCaravanSnapshot
    {
        /// <summary>
        /// All 11 parameters are required. NationId, resource and direction appear here alongside
        /// RouteId, so they can be read without looking up the route, but they are not checked
        /// against it.
        /// </summary>
        public SimTradeCaravanSnapshot(
            int id,
            int routeId,
            string nationId,
            ResourceId resource,
            TradeDirection direction,
            int amount,
            long playerValueRaw,
            int startTick,
            int arrivalTick,
            int returnTick,
            SimTradeCaravanStage stage)
        {
            // Fields are assigned directly, including the three tick values, with no ordering
            // enforced between them.
            Id = id;
            RouteId = routeId;
            NationId = nationId;
            Resource = resource;
            Direction = direction;
            Amount = amount;
            PlayerValueRaw = playerValueRaw;
            StartTick = startTick;
            ArrivalTick = arrivalTick;
            ReturnTick = returnTick;
            Stage = stage;
        }

        public int Id { get; }
        public int RouteId { get; }
        public string NationId { get; }
        public ResourceId Resource { get; }
        public TradeDirection Direction { get; }
        public int Amount { get; }
        public long PlayerValueRaw { get; }
        /// <summary>
        /// StartTick, ArrivalTick and ReturnTick are stored with no check that they run in
        /// increasing order.
        /// </summary>
        public int StartTick { get; }
        public int ArrivalTick { get; }
        public int ReturnTick { get; }
        /// <summary>
        /// Stage is stored separately from the ticks. The constructor does not check that the stage
        /// agrees with them.
        /// </summary>
        public SimTradeCaravanStage Stage { get; }
    }

    /// <summary>
    /// Full state of one building: identity, level and capacity, inventory, supply ticks, risk
    /// counters and fire status.
    /// </summary>
    public sealed class SimBuildingSnapshot
    {
        /// <summary>
        /// All 25 parameters are required and stored without checks. The two array arguments are
        /// kept by reference and are not null-normalized.
        /// </summary>
        public SimBuildingSnapshot(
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
        {
            // Each value is copied one-to-one. No status, risk or burning state is recomputed from
            // the tick counters.
            Id = id;
            Kind = kind;
            Position = position;
            Level = level;
            WorkerSlots = workerSlots;
            StorageCapacity = storageCapacity;
            // Both a single StorageCapacity and a per-resource capacity array are stored. They are
            // not reconciled here, so their sum need not equal the single value.
            ResourceStorageCapacities = resourceStorageCapacities;
            Priority = priority;
            Status = status;
            Inventory = inventory;
            // The Last*Tick values record the tick of each supply or service kind as passed. This
            // class does not compare them to any current tick.
            LastWaterTick = lastWaterTick;
            LastBreadTick = lastBreadTick;
            LastBerriesTick = lastBerriesTick;
            LastMeatTick = lastMeatTick;
            LastHealerTick = lastHealerTick;
            LastFirewatchTick = lastFirewatchTick;
            NeedsSatisfiedTicks = needsSatisfiedTicks;
            NeedsFailedTicks = needsFailedTicks;
            // The fire and sickness risk counters are stored next to their own limit values. The
            // snapshot only carries both numbers and does not compare them.
            FireRiskTicks = fireRiskTicks;
            SicknessRiskTicks = sicknessRiskTicks;
            // IsBurning, IsRuined and BurningTicks are independent values. A building can be
            // recorded as ruined and burning at once, or with a non-zero BurningTicks while not
            // burning.
            IsBurning = isBurning;
            IsRuined = isRuined;
            BurningTicks = burningTicks;
            FireRiskLimitTicks = fireRiskLimitTicks;
            SicknessRiskLimitTicks = sicknessRiskLimitTicks;
        }

        public int Id { get; }
        public BuildingKind Kind { get; }
        public Int2 Position { get; }
        public int Level { get; }
        public int WorkerSlots { get; }
        public int StorageCapacity { get; }
        public int[] ResourceStorageCapacities { get; }
        public SimBuildingPriority Priority { get; }
        public SimBuildingStatus Status { get; }
        public int[] Inventory { get; }
        public int LastWaterTick { get; }
        public int LastBreadTick { get; }
        public int LastBerriesTick { get; }
        public int LastMeatTick { get; }
        public int LastHealerTick { get; }
        public int LastFirewatchTick { get; }
        public int NeedsSatisfiedTicks { get; }
        public int NeedsFailedTicks { get; }
        /// <summary>
        /// FireRiskTicks pairs with FireRiskLimitTicks and SicknessRiskTicks with
        /// SicknessRiskLimitTicks; each pair is read as two separate numbers.
        /// </summary>
        public int FireRiskTicks { get; }
        public int SicknessRiskTicks { get; }
        public bool IsBurning { get; }
        public bool IsRuined { get; }
        public int BurningTicks { get; }
        public int FireRiskLimitTicks { get; }
        public int SicknessRiskLimitTicks { get; }
    }
}
