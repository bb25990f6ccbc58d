/*
 * Converts a SimWorldSnapshot to a flat byte array and back, using BinaryWriter and BinaryReader,
 * which write numbers little-endian and strings as length-prefixed UTF-8. Serialize writes a magic
 * number and the current format version, then every scalar and section in one fixed order.
 * Deserialize checks both header fields, reads the same sequence into locals, and only then builds
 * the snapshot through its constructor. Each Write helper has a Read twin that must consume
 * exactly the bytes the writer produced, in the same order and width, so a field added on one side
 * needs the same change on the other. Deserialize accepts versions 8 through 16 and fills sections
 * an older stream lacks with defaults.
 */
using System.IO;
using System.Text;

namespace RiseOfAges.SimCore
{
    /// <summary>
    /// Holds only constants and static methods, so calls share no state; everything a call touches
    /// is the snapshot or byte array passed in and the stream it creates.
    /// </summary>
    public static class SimWorldSnapshotCodec
    {
        /// <summary>
        /// The first Int32 of every serialized snapshot. Deserialize compares it before reading
        /// anything else, so a byte array from another source fails with a clear message rather
        /// than a misparse deep inside a section.
        /// </summary>
        private const int Magic = 0x524F4153;
        /// <summary>
        /// Stamped into every stream by Serialize and used by Deserialize as the highest accepted
        /// version. Serialize has no older layout: it always writes every section. Deserialize
        /// carries branches for versions 8 and up, so raising this value means writing the new
        /// fields here and reading them in Deserialize behind a matching version check, while
        /// streams at the older numbers keep their shorter layout.
        /// </summary>
        private const int Version = 16;

        /// <summary>
        /// Writes the whole snapshot in one pass into an in-memory stream and returns the bytes.
        /// Only the snapshot itself is null-checked; the section arrays are read through .Length
        /// directly, and strings go through BinaryWriter.Write(string), which rejects null. So
        /// every array and every plain string property reached here must be non-null, except
        /// elements of string arrays, which WriteStringArray replaces with empty strings.
        /// </summary>
        public static byte[] Serialize(SimWorldSnapshot snapshot)
        {
            if (snapshot == null)
            {
                throw new System.ArgumentNullException(nameof(snapshot));
            }

            using var stream = new MemoryStream();
            // The writer is created with leaveOpen true, so disposing it does not close the
            // MemoryStream. The stream has its own using and is released when the method ends,
            // after ToArray has copied its contents.
            using var writer = new BinaryWriter(stream, Encoding.UTF8, true);
            // Magic then Version: the 8-byte header that Deserialize checks before anything else.
            writer.Write(Magic);
            writer.Write(Version);
            // The scalars from Tick to LastRaidDamagedBuildings are written in exactly the order
            // Deserialize reads them. The writer picks its byte width from each property's type,
            // and the reader fixes the width it expects, so property types must match it.
            // Deserialize reads the twelve values from Tick to NextExpeditionId as Int32,
            // PrngState as UInt64, and TreasuryRaw and IncomeTaxRateRaw as Int64.
            writer.Write(snapshot.Tick);
            writer.Write(snapshot.CurrentEraIndex);
            writer.Write(snapshot.NextBuildingId);
            writer.Write(snapshot.NextJobId);
            writer.Write(snapshot.NextWalkerId);
            writer.Write(snapshot.NextTrainingJobId);
            writer.Write(snapshot.NextCitizenId);
            writer.Write(snapshot.NextCitizenToServe);
            writer.Write(snapshot.NextTradeRouteId);
            writer.Write(snapshot.NextTradeCaravanId);
            writer.Write(snapshot.NextBattleEventId);
            writer.Write(snapshot.NextExpeditionId);
            // Read back as a UInt64, so the full 8-byte state round-trips unchanged.
            writer.Write(snapshot.PrngState);
            writer.Write(snapshot.TreasuryRaw);
            writer.Write(snapshot.IncomeTaxRateRaw);
            // The six counters from BirthCount to RejectedCommandCount are read back as Int32, and
            // NextCommandSequence after them as Int64.
            writer.Write(snapshot.BirthCount);
            writer.Write(snapshot.DeathCount);
            writer.Write(snapshot.ImmigrationCount);
            writer.Write(snapshot.EmigrationCount);
            writer.Write(snapshot.AppliedCommandCount);
            writer.Write(snapshot.RejectedCommandCount);
            writer.Write(snapshot.NextCommandSequence);
            writer.Write(snapshot.NextRaidTick);
            writer.Write(snapshot.RaidCount);
            writer.Write(snapshot.LastRaidTick);
            // Read back as UInt32: the same 4 bytes, but unsigned.
            writer.Write(snapshot.LastRaidHash);
            // Enum values are stored as their Int32. Deserialize casts them back without checking,
            // so a number that matches no BattleWinner member decodes as an undefined enum value
            // instead of failing.
            writer.Write((int)snapshot.LastRaidWinner);
            writer.Write(snapshot.LastRaidAttackerLosses);
            writer.Write(snapshot.LastRaidDefenderLosses);
            writer.Write(snapshot.LastRaidLootedResources);
            writer.Write(snapshot.LastRaidKilledCitizens);
            writer.Write(snapshot.LastRaidDamagedBuildings);
            // From here on come variable-length sections. Economy through battle events are read
            // the same way for every accepted version. Expeditions and the primary hero have
            // version-dependent layouts, handled inside their Read helpers.
            WriteEconomy(writer, snapshot.Economy);
            // An int array is an Int32 count followed by its elements. Three garrison entries take
            // 4 + 3 × 4 = 16 bytes.
            WriteIntArray(writer, snapshot.GarrisonCounts);
            // Tile lists are Int2 arrays: a count, then X and Y pairs. Two tiles take 4 + 2 × 8 =
            // 20 bytes.
            WriteInt2Array(writer, snapshot.RoadTiles);
            WriteInt2Array(writer, snapshot.TradeArteryTiles);
            WriteTradeNations(writer, snapshot.TradeNations);
            WriteTradeRoutes(writer, snapshot.TradeRoutes);
            WriteTradeCaravans(writer, snapshot.TradeCaravans);
            WriteBattleEvents(writer, snapshot.BattleEvents);
            WriteExpeditions(writer, snapshot.Expeditions);
            // The primary hero uses the same record layout as each roster entry, because
            // WriteHeroes calls WriteHero for every element.
            WriteHero(writer, snapshot.Hero);
            // HeroRpgActive and the four sections after it are read back only when the stream
            // version is at least 9. HeroCraftJobs needs at least 10. Serialize writes them all
            // anyway, because it always stamps the current Version.
            writer.Write(snapshot.HeroRpgActive);
            WriteHeroes(writer, snapshot.HeroRoster);
            WriteStringArray(writer, snapshot.HeroInventory);
            WriteIntArray(writer, snapshot.ClearedHeroCamps);
            WritePossession(writer, snapshot.Possession);
            WriteHeroCraftJobs(writer, snapshot.HeroCraftJobs);
            // Six blocks follow: world map, singularity victory, social and prestige, alliance,
            // vassalage and Earth. Deserialize reads them only when the version is at least 11,
            // 12, 13, 14, 15 and 16 respectively. They all sit between the hero data and the
            // entity tail, so in an older stream the tail comes right after the last block that
            // stream has.
            WriteWorldMap(writer, snapshot);
            // The singularity pair is written inline, not through a helper: a boolean flag, then
            // the tick. Deserialize's version 12 branch reads both.
            writer.Write(snapshot.SingularityVictoryAchieved);
            writer.Write(snapshot.SingularityVictoryTick);
            WriteSocialPrestige(writer, snapshot);
            WriteAlliance(writer, snapshot);
            WriteVassalage(writer, snapshot);
            WriteEarth(writer, snapshot);
            // The entity tail: queued commands, buildings, citizens, logistics jobs, service
            // walkers and unit training jobs. Deserialize reads it after every version-gated
            // block, for every accepted version. Any new versioned block must therefore go before
            // this point on both sides.
            WriteQueuedCommands(writer, snapshot.QueuedCommands);
            WriteBuildings(writer, snapshot.Buildings);
            WriteCitizens(writer, snapshot.Citizens);
            WriteLogisticsJobs(writer, snapshot.LogisticsJobs);
            WriteServiceWalkers(writer, snapshot.ServiceWalkers);
            WriteUnitTrainingJobs(writer, snapshot.UnitTrainingJobs);
            // Flush pushes out anything the writer holds before ToArray copies the stream. ToArray
            // returns a new array sized to the stream's length, not to its internal buffer
            // capacity.
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// Rebuilds a snapshot from bytes made by Serialize at versions 8 to 16. A null argument
        /// throws ArgumentNullException. Wrong magic, out-of-range version, a negative count or
        /// leftover bytes throw InvalidDataException. Input that ends too soon surfaces as
        /// EndOfStreamException from BinaryReader. The snapshot is built only after every read
        /// succeeds, so a failure never yields a partial result.
        /// </summary>
        public static SimWorldSnapshot Deserialize(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException(nameof(data));
            }

            // Wraps the caller's array without copying it. Passing false makes the stream
            // read-only, so decoding cannot modify the input.
            using var stream = new MemoryStream(data, false);
            using var reader = new BinaryReader(stream, Encoding.UTF8, true);
            // The magic is checked before the version, so foreign data is reported as a magic
            // mismatch rather than as an unsupported version.
            if (reader.ReadInt32() != Magic)
            {
                throw new InvalidDataException("Snapshot magic does not match Rise Of Ages.");
            }

            // The version chooses which gated blocks and record layouts are read. Version 7 or 17
            // throws here. Version 12 passes and takes the checks for 9, 10, 11 and 12, but skips
            // the social, alliance, vassalage and Earth blocks and reads expeditions without ally
            // fields.
            var version = reader.ReadInt32();
            if (version < 8 || version > Version)
            {
                throw new InvalidDataException($"Unsupported snapshot version {version}.");
            }

            // Header scalars go into locals in stream order. SimWorldSnapshot's constructor wants
            // them in a different arrangement, so decoding fully before construction lets stream
            // order and parameter order differ.
            var currentTick = reader.ReadInt32();
            var currentEraIndex = reader.ReadInt32();
            var nextBuildingId = reader.ReadInt32();
            var nextJobId = reader.ReadInt32();
            var nextWalkerId = reader.ReadInt32();
            var nextTrainingJobId = reader.ReadInt32();
            var nextCitizenId = reader.ReadInt32();
            var nextCitizenToServe = reader.ReadInt32();
            var nextTradeRouteId = reader.ReadInt32();
            var nextTradeCaravanId = reader.ReadInt32();
            var nextBattleEventId = reader.ReadInt32();
            var nextExpeditionId = reader.ReadInt32();
            // PRNG state is read as UInt64, and the treasury and income tax rate as Int64. All
            // other header values up to the raid block are Int32, except NextCommandSequence,
            // which is also Int64.
            var prngState = reader.ReadUInt64();
            var treasuryRaw = reader.ReadInt64();
            var incomeTaxRateRaw = reader.ReadInt64();
            var birthCount = reader.ReadInt32();
            var deathCount = reader.ReadInt32();
            var immigrationCount = reader.ReadInt32();
            var emigrationCount = reader.ReadInt32();
            var appliedCommandCount = reader.ReadInt32();
            var rejectedCommandCount = reader.ReadInt32();
            var nextCommandSequence = reader.ReadInt64();
            var nextRaidTick = reader.ReadInt32();
            var raidCount = reader.ReadInt32();
            var lastRaidTick = reader.ReadInt32();
            var lastRaidHash = reader.ReadUInt32();
            // Unchecked cast: any Int32 becomes a BattleWinner value, defined or not.
            var lastRaidWinner = (BattleWinner)reader.ReadInt32();
            var lastRaidAttackerLosses = reader.ReadInt32();
            var lastRaidDefenderLosses = reader.ReadInt32();
            var lastRaidLootedResources = reader.ReadInt32();
            var lastRaidKilledCitizens = reader.ReadInt32();
            var lastRaidDamagedBuildings = reader.ReadInt32();
            // These sections have one layout for every accepted version, so they take no version
            // argument.
            var economy = ReadEconomy(reader);
            var garrisonCounts = ReadIntArray(reader);
            var roadTiles = ReadInt2Array(reader);
            var tradeArteryTiles = ReadInt2Array(reader);
            var tradeNations = ReadTradeNations(reader);
            var tradeRoutes = ReadTradeRoutes(reader);
            var tradeCaravans = ReadTradeCaravans(reader);
            var battleEvents = ReadBattleEvents(reader);
            // Expeditions and the hero are read with the version because their records grow at
            // versions 13, 9 and 10. Reading the wrong layout would shift every following byte.
            var expeditions = ReadExpeditions(reader, version);
            var hero = ReadHero(reader, version);
            // The && short-circuits, so below version 9 no byte is consumed and the flag is false.
            var heroRpgActive = version >= 9 && reader.ReadBoolean();
            // Below version 9 the stream has no roster. The roster becomes a one-element array
            // holding the primary hero just read, so it is not empty for such streams.
            var heroRoster = version >= 9 ? ReadHeroes(reader, version) : new[] { hero };
            var heroInventory = version >= 9 ? ReadStringArray(reader) : System.Array.Empty<string>();
            var clearedHeroCamps = version >= 9 ? ReadIntArray(reader) : System.Array.Empty<int>();
            // Below version 9 the stream has no possession record. The placeholder values here
            // stand in, with body and action kinds None and every number zero.
            var possession = version >= 9 ? ReadPossession(reader) :
                new SimPossessionSnapshot(PossessionBodyKind.None, 0, new Int2(), new Int2(), 0, 0, PossessionActionKind.None, ResourceId.Wood, 0, 0, 0);
            // Craft jobs start at version 10. A version 9 stream decodes to an empty job array.
            var heroCraftJobs = version >= 10 ? ReadHeroCraftJobs(reader) : System.Array.Empty<SimHeroCraftJobSnapshot>();
            // Defaults for streams below version 11. For example, the next world mission id starts
            // at 1, not 0, when the stream has no world map block.
            var worldMapActive = false;
            var nextWorldMissionId = 1;
            var worldNodes = System.Array.Empty<SimWorldNodeSnapshot>();
            var worldRoutes = System.Array.Empty<SimWorldRouteSnapshot>();
            var worldPois = System.Array.Empty<SimWorldPoiSnapshot>();
            var worldHeroMissions = System.Array.Empty<SimWorldHeroMissionSnapshot>();
            // Must read in WriteWorldMap's order: flag, next mission id, nodes, routes, points of
            // interest, hero missions.
            if (version >= 11)
            {
                worldMapActive = reader.ReadBoolean();
                nextWorldMissionId = reader.ReadInt32();
                worldNodes = ReadWorldNodes(reader);
                worldRoutes = ReadWorldRoutes(reader);
                worldPois = ReadWorldPois(reader);
                worldHeroMissions = ReadWorldHeroMissions(reader);
            }
            // Below version 12 the singularity flag is false and its tick is zero.
            var singularityAchieved = false;
            var singularityTick = 0;
            if (version >= 12)
            {
                singularityAchieved = reader.ReadBoolean();
                singularityTick = reader.ReadInt32();
            }
            // Defaults for streams below version 13: social core off, next aid mission id 1,
            // prestige zero, no aid missions or upgrades.
            var socialCoreActive = false;
            var nextAidMissionId = 1;
            var prestigeRating = 0;
            var aidMissions = System.Array.Empty<SimAidMissionSnapshot>();
            var cyberUpgrades = System.Array.Empty<SimCyberUpgradeSnapshot>();
            // Mirrors WriteSocialPrestige: flag, next aid mission id and prestige rating, then the
            // two arrays.
            if (version >= 13)
            {
                socialCoreActive = reader.ReadBoolean();
                nextAidMissionId = reader.ReadInt32();
                prestigeRating = reader.ReadInt32();
                aidMissions = ReadAidMissions(reader);
                cyberUpgrades = ReadCyberUpgrades(reader);
            }
            // Defaults for streams below version 14: no alliance, empty strings, role None, member
            // limit 10, every counter zero, all lists empty.
            var allianceActive = false;
            var allianceId = string.Empty;
            var allianceName = string.Empty;
            var localAllianceRole = SimAllianceRole.None;
            var allianceMemberLimit = 10;
            var alliancePrestige = 0;
            var allianceSeasonId = 0;
            var allianceSeasonName = string.Empty;
            var allianceSeasonEndTick = 0;
            var allianceClanRank = 0;
            var alliancePlayerContribution = 0;
            var allianceMembers = System.Array.Empty<SimAllianceMemberSnapshot>();
            var jointWarContributions = System.Array.Empty<SimJointWarContributionSnapshot>();
            var jointWarResults = System.Array.Empty<SimJointWarResultSnapshot>();
            var allianceEvents = System.Array.Empty<SimAllianceEventSnapshot>();
            // Mirrors WriteAlliance field by field. The three strings sit between the Int32
            // fields, and the role is cast without checking. The four arrays follow in the
            // writer's order: members, contributions, results, events.
            if (version >= 14)
            {
                allianceActive = reader.ReadBoolean();
                allianceId = reader.ReadString();
                allianceName = reader.ReadString();
                localAllianceRole = (SimAllianceRole)reader.ReadInt32();
                allianceMemberLimit = reader.ReadInt32();
                alliancePrestige = reader.ReadInt32();
                allianceSeasonId = reader.ReadInt32();
                allianceSeasonName = reader.ReadString();
                allianceSeasonEndTick = reader.ReadInt32();
                allianceClanRank = reader.ReadInt32();
                alliancePlayerContribution = reader.ReadInt32();
                allianceMembers = ReadAllianceMembers(reader);
                jointWarContributions = ReadJointWarContributions(reader);
                jointWarResults = ReadJointWarResults(reader);
                allianceEvents = ReadAllianceEvents(reader);
            }
            // Defaults for streams below version 15: not a vassal, rebellion requirement 100,
            // other values zero, false or empty.
            var vassalageHsOptIn = false;
            var vassalageHsCooldown = 0;
            var isVassal = false;
            var suzerainNodeId = string.Empty;
            var vassalageTributePercent = 0;
            var vassalageTributePaidRaw = 0;
            var vassalageRebellionStrength = 0;
            var vassalageRebellionRequired = 100;
            var vassalageRebellionDefeats = 0;
            var vassalageShieldUntilTick = 0;
            var vassalageCapitalMigrated = false;
            var vassalageMigratedTreasuryRaw = 0;
            var vassals = System.Array.Empty<SimVassalRecordSnapshot>();
            var vassalageEvents = System.Array.Empty<SimVassalageEventSnapshot>();
            // Mirrors WriteVassalage. The first two values are written from HighStakesOptIn and
            // HighStakesOptOutCooldownUntilTick. TributePaidRaw and MigratedTreasuryRaw are read
            // as Int32 here, unlike the Int64 treasury in the header, so their properties must be
            // 4-byte types.
            if (version >= 15)
            {
                vassalageHsOptIn = reader.ReadBoolean();
                vassalageHsCooldown = reader.ReadInt32();
                isVassal = reader.ReadBoolean();
                suzerainNodeId = reader.ReadString();
                vassalageTributePercent = reader.ReadInt32();
                vassalageTributePaidRaw = reader.ReadInt32();
                vassalageRebellionStrength = reader.ReadInt32();
                vassalageRebellionRequired = reader.ReadInt32();
                vassalageRebellionDefeats = reader.ReadInt32();
                vassalageShieldUntilTick = reader.ReadInt32();
                vassalageCapitalMigrated = reader.ReadBoolean();
                vassalageMigratedTreasuryRaw = reader.ReadInt32();
                vassals = ReadVassals(reader);
                vassalageEvents = ReadVassalageEvents(reader);
            }
            // Defaults for streams below version 16: Earth mode off, empty ids, zero amounts, all
            // five lists empty.
            var earthActive = false;
            var earthCitizenshipCountryId = string.Empty;
            var earthCapitalSquareId = string.Empty;
            var earthVoiceWeight = 0;
            var earthCitizenshipCooldownUntilTick = 0;
            var earthCountryTaxRatePercent = 0;
            var earthCountryTaxPaidRaw = 0;
            var earthLandPurchaseTotalRaw = 0;
            var earthLandSaleReturnRaw = 0;
            var earthSanctionsPenaltyRaw = 0;
            var earthLands = System.Array.Empty<SimEarthLandSnapshot>();
            var earthCountries = System.Array.Empty<SimEarthCountrySnapshot>();
            var earthProposals = System.Array.Empty<SimEarthProposalSnapshot>();
            var earthWars = System.Array.Empty<SimEarthWarSnapshot>();
            var earthEvents = System.Array.Empty<SimEarthEventSnapshot>();
            // Mirrors WriteEarth: flag, two strings, seven Int32 values, then lands, countries,
            // proposals, wars and events.
            if (version >= 16)
            {
                earthActive = reader.ReadBoolean();
                earthCitizenshipCountryId = reader.ReadString();
                earthCapitalSquareId = reader.ReadString();
                earthVoiceWeight = reader.ReadInt32();
                earthCitizenshipCooldownUntilTick = reader.ReadInt32();
                earthCountryTaxRatePercent = reader.ReadInt32();
                earthCountryTaxPaidRaw = reader.ReadInt32();
                earthLandPurchaseTotalRaw = reader.ReadInt32();
                earthLandSaleReturnRaw = reader.ReadInt32();
                earthSanctionsPenaltyRaw = reader.ReadInt32();
                earthLands = ReadEarthLands(reader);
                earthCountries = ReadEarthCountries(reader);
                earthProposals = ReadEarthProposals(reader);
                earthWars = ReadEarthWars(reader);
                earthEvents = ReadEarthEvents(reader);
            }
            // The entity tail is read for every accepted version, right after the last gated block
            // this version carries.
            var queuedCommands = ReadQueuedCommands(reader);
            var buildings = ReadBuildings(reader);
            var citizens = ReadCitizens(reader);
            var logisticsJobs = ReadLogisticsJobs(reader);
            var serviceWalkers = ReadServiceWalkers(reader);
            var unitTrainingJobs = ReadUnitTrainingJobs(reader);
            // After the last section, the stream position must equal its length. A valid snapshot
            // with extra bytes appended is rejected rather than silently accepted.
            if (stream.Position != stream.Length)
            {
                throw new InvalidDataException("Snapshot has unread trailing bytes.");
            }

            // The argument order differs from the stream: the six tail sections come right after
            // hero here, and the version-gated values come after them. Many arguments share types
            // such as int and string, so a misordered argument would compile and swap values
            // silently. Check each position against the constructor when adding fields.
            return new SimWorldSnapshot(
                currentTick,
                currentEraIndex,
                nextBuildingId,
                nextJobId,
                nextWalkerId,
                nextTrainingJobId,
                nextCitizenId,
                nextCitizenToServe,
                nextTradeRouteId,
                nextTradeCaravanId,
                nextBattleEventId,
                nextExpeditionId,
                prngState,
                treasuryRaw,
                incomeTaxRateRaw,
                birthCount,
                deathCount,
                immigrationCount,
                emigrationCount,
                appliedCommandCount,
                rejectedCommandCount,
                nextCommandSequence,
                nextRaidTick,
                raidCount,
                lastRaidTick,
                lastRaidHash,
                lastRaidWinner,
                lastRaidAttackerLosses,
                lastRaidDefenderLosses,
                lastRaidLootedResources,
                lastRaidKilledCitizens,
                lastRaidDamagedBuildings,
                economy,
                garrisonCounts,
                roadTiles,
                tradeArteryTiles,
                tradeNations,
                tradeRoutes,
                tradeCaravans,
                battleEvents,
                expeditions,
                hero,
                queuedCommands,
                buildings,
                citizens,
                logisticsJobs,
                serviceWalkers,
                unitTrainingJobs,
                heroRpgActive,
                heroRoster,
                heroInventory,
                clearedHeroCamps,
                possession,
                heroCraftJobs,
                worldMapActive,
                nextWorldMissionId,
                worldNodes,
                worldRoutes,
                worldPois,
                worldHeroMissions,
                singularityAchieved,
                singularityTick,
                socialCoreActive,
                nextAidMissionId,
                prestigeRating,
                aidMissions,
                cyberUpgrades,
                allianceActive,
                allianceId,
                allianceName,
                localAllianceRole,
                allianceMemberLimit,
                alliancePrestige,
                allianceSeasonId,
                allianceSeasonName,
                allianceSeasonEndTick,
                allianceClanRank,
                alliancePlayerContribution,
                allianceMembers,
                jointWarContributions,
                jointWarResults,
                allianceEvents,
                vassalageHsOptIn,
                vassalageHsCooldown,
                isVassal,
                suzerainNodeId,
                vassalageTributePercent,
                vassalageTributePaidRaw,
                vassalageRebellionStrength,
                vassalageRebellionRequired,
                vassalageRebellionDefeats,
                vassalageShieldUntilTick,
                vassalageCapitalMigrated,
                vassalageMigratedTreasuryRaw,
                vassals,
                vassalageEvents,
                earthActive,
                earthCitizenshipCountryId,
                earthCapitalSquareId,
                earthVoiceWeight,
                earthCitizenshipCooldownUntilTick,
                earthCountryTaxRatePercent,
                earthCountryTaxPaidRaw,
                earthLandPurchaseTotalRaw,
                earthLandSaleReturnRaw,
                earthSanctionsPenaltyRaw,
                earthLands,
                earthCountries,
                earthProposals,
                earthWars,
                earthEvents);
        }

        /// <summary>
        /// Writes the alliance block read by Deserialize's version 14 branch. Scalars come first,
        /// then four arrays, each as an Int32 count followed by fixed-layout records. AllianceId,
        /// AllianceName, AllianceSeasonName and every string field of the records go through
        /// BinaryWriter.Write(string), so they must be non-null.
        /// </summary>
        private static void WriteAlliance(BinaryWriter writer, SimWorldSnapshot snapshot)
        {
            writer.Write(snapshot.AllianceActive);
            writer.Write(snapshot.AllianceId);
            writer.Write(snapshot.AllianceName);
            writer.Write((int)snapshot.LocalAllianceRole);
            writer.Write(snapshot.AllianceMemberLimit);
            writer.Write(snapshot.AlliancePrestige);
            writer.Write(snapshot.AllianceSeasonId);
            writer.Write(snapshot.AllianceSeasonName);
            writer.Write(snapshot.AllianceSeasonEndTick);
            writer.Write(snapshot.AllianceClanRank);
            writer.Write(snapshot.AlliancePlayerContribution);
            // Each member record has twelve fields in the order ReadAllianceMembers passes them to
            // its constructor. Position takes 8 bytes through WriteInt2.
            writer.Write(snapshot.AllianceMembers.Length);
            for (var index = 0; index < snapshot.AllianceMembers.Length; index++)
            {
                var member = snapshot.AllianceMembers[index];
                writer.Write(member.NodeId);
                writer.Write(member.DisplayName);
                // The role and the two resource fields are stored as Int32 and read back with
                // unchecked casts.
                writer.Write((int)member.Role);
                writer.Write(member.EraIndex);
                writer.Write(member.PowerRating);
                writer.Write(member.Relation);
                WriteInt2(writer, member.Position);
                writer.Write(member.Online);
                writer.Write(member.CheckpointAgeTicks);
                writer.Write((int)member.PrimaryExport);
                writer.Write((int)member.PrimaryImport);
                writer.Write(member.SeasonContribution);
            }
            // Contribution records: war id and unit id strings, committed count and survivors as
            // Int32, then the resolved flag. ReadJointWarContributions reads them back.
            writer.Write(snapshot.JointWarContributions.Length);
            for (var index = 0; index < snapshot.JointWarContributions.Length; index++)
            {
                var contribution = snapshot.JointWarContributions[index];
                writer.Write(contribution.WarId);
                writer.Write(contribution.UnitId);
                writer.Write(contribution.CommittedCount);
                writer.Write(contribution.Survivors);
                writer.Write(contribution.Resolved);
            }
            // Result records: war and target ids, winner, a 4-byte battle hash read back as
            // UInt32, three Int32 amounts, the reward resource, then reward amount, prestige and
            // resolved tick.
            writer.Write(snapshot.JointWarResults.Length);
            for (var index = 0; index < snapshot.JointWarResults.Length; index++)
            {
                var result = snapshot.JointWarResults[index];
                writer.Write(result.WarId);
                writer.Write(result.TargetNodeId);
                writer.Write((int)result.Winner);
                writer.Write(result.BattleHash);
                writer.Write(result.Contributed);
                writer.Write(result.Survivors);
                writer.Write(result.LootCoins);
                writer.Write((int)result.RewardResource);
                writer.Write(result.RewardAmount);
                writer.Write(result.Prestige);
                writer.Write(result.ResolvedTick);
            }
            // Event records: tick, kind as Int32, then title and detail strings.
            writer.Write(snapshot.AllianceEvents.Length);
            for (var index = 0; index < snapshot.AllianceEvents.Length; index++)
            {
                var record = snapshot.AllianceEvents[index];
                writer.Write(record.Tick);
                writer.Write((int)record.Kind);
                writer.Write(record.Title);
                writer.Write(record.Detail);
            }
        }

        /// <summary>
        /// Reads members straight into the constructor. C# evaluates arguments left to right, so
        /// each constructor parameter must line up with the stream order of the matching field in
        /// WriteAlliance. The same rule holds for every Read helper that builds a record inline. A
        /// count of zero gives an empty array without reading any record.
        /// </summary>
        private static SimAllianceMemberSnapshot[] ReadAllianceMembers(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var members = new SimAllianceMemberSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                members[index] = new SimAllianceMemberSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    (SimAllianceRole)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    ReadInt2(reader),
                    reader.ReadBoolean(),
                    reader.ReadInt32(),
                    (ResourceId)reader.ReadInt32(),
                    (ResourceId)reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return members;
        }

        /// <summary>
        /// Contribution layout: two strings, two Int32 values, one boolean, matching the writer.
        /// </summary>
        private static SimJointWarContributionSnapshot[] ReadJointWarContributions(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var contributions = new SimJointWarContributionSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                contributions[index] = new SimJointWarContributionSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadBoolean());
            }
            return contributions;
        }

        /// <summary>
        /// The battle hash is read with ReadUInt32 and the reward resource with an unchecked cast.
        /// The other numeric fields are Int32.
        /// </summary>
        private static SimJointWarResultSnapshot[] ReadJointWarResults(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var results = new SimJointWarResultSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                results[index] = new SimJointWarResultSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    (BattleWinner)reader.ReadInt32(),
                    reader.ReadUInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    (ResourceId)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return results;
        }

        /// <summary>
        /// Alliance events: tick, unchecked kind, title, detail.
        /// </summary>
        private static SimAllianceEventSnapshot[] ReadAllianceEvents(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var records = new SimAllianceEventSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                records[index] = new SimAllianceEventSnapshot(
                    reader.ReadInt32(),
                    (SimAllianceEventKind)reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadString());
            }
            return records;
        }

        /// <summary>
        /// Writes the vassalage block read by Deserialize's version 15 branch. The snapshot's own
        /// values come first, then the vassal records and the vassalage events. SuzerainNodeId and
        /// every record string must be non-null for BinaryWriter.Write(string).
        /// </summary>
        private static void WriteVassalage(BinaryWriter writer, SimWorldSnapshot snapshot)
        {
            writer.Write(snapshot.HighStakesOptIn);
            writer.Write(snapshot.HighStakesOptOutCooldownUntilTick);
            writer.Write(snapshot.IsVassal);
            writer.Write(snapshot.SuzerainNodeId);
            writer.Write(snapshot.TributePercent);
            writer.Write(snapshot.TributePaidRaw);
            writer.Write(snapshot.RebellionStrength);
            writer.Write(snapshot.RebellionRequired);
            writer.Write(snapshot.RebellionDefeats);
            writer.Write(snapshot.VassalShieldUntilTick);
            writer.Write(snapshot.CapitalMigrated);
            writer.Write(snapshot.MigratedTreasuryRaw);
            // Vassal records: node id and suzerain id strings, then five Int32 values in the order
            // ReadVassals passes them on.
            writer.Write(snapshot.Vassals.Length);
            for (var index = 0; index < snapshot.Vassals.Length; index++)
            {
                var record = snapshot.Vassals[index];
                writer.Write(record.NodeId);
                writer.Write(record.SuzerainNodeId);
                writer.Write(record.TributePercent);
                writer.Write(record.ShieldUntilTick);
                writer.Write(record.CapturedTick);
                writer.Write(record.TributePaidRaw);
                writer.Write(record.RebellionDefeats);
            }
            // Event records end with the battle hash, which ReadVassalageEvents reads as UInt32.
            writer.Write(snapshot.VassalageEvents.Length);
            for (var index = 0; index < snapshot.VassalageEvents.Length; index++)
            {
                var record = snapshot.VassalageEvents[index];
                writer.Write(record.Tick);
                writer.Write((int)record.Kind);
                writer.Write(record.NodeId);
                writer.Write(record.Title);
                writer.Write(record.Detail);
                writer.Write(record.BattleHash);
            }
        }

        /// <summary>
        /// Vassal record layout: two strings, then tribute percent, shield tick, captured tick,
        /// tribute paid and rebellion defeats, all Int32.
        /// </summary>
        private static SimVassalRecordSnapshot[] ReadVassals(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var records = new SimVassalRecordSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                records[index] = new SimVassalRecordSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return records;
        }

        /// <summary>
        /// Vassalage event layout: tick, unchecked kind, node id, title, detail, then the UInt32
        /// battle hash.
        /// </summary>
        private static SimVassalageEventSnapshot[] ReadVassalageEvents(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var records = new SimVassalageEventSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                records[index] = new SimVassalageEventSnapshot(
                    reader.ReadInt32(),
                    (SimVassalageEventKind)reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadUInt32());
            }
            return records;
        }

        /// <summary>
        /// Writes the Earth block read by Deserialize's version 16 branch: ten scalars, then five
        /// arrays. Every raw money value in the block is read back as Int32. The id strings must be
        /// non-null.
        /// </summary>
        private static void WriteEarth(BinaryWriter writer, SimWorldSnapshot snapshot)
        {
            writer.Write(snapshot.EarthActive);
            writer.Write(snapshot.EarthCitizenshipCountryId);
            writer.Write(snapshot.EarthCapitalSquareId);
            writer.Write(snapshot.EarthVoiceWeight);
            writer.Write(snapshot.EarthCitizenshipCooldownUntilTick);
            writer.Write(snapshot.EarthCountryTaxRatePercent);
            writer.Write(snapshot.EarthCountryTaxPaidRaw);
            writer.Write(snapshot.EarthLandPurchaseTotalRaw);
            writer.Write(snapshot.EarthLandSaleReturnRaw);
            writer.Write(snapshot.EarthSanctionsPenaltyRaw);
            // Land records: square id, country id, purchase price, acquired tick, owned flag, last
            // compensation.
            writer.Write(snapshot.EarthLands.Length);
            for (var index = 0; index < snapshot.EarthLands.Length; index++)
            {
                var land = snapshot.EarthLands[index];
                writer.Write(land.SquareId);
                writer.Write(land.CountryId);
                writer.Write(land.PurchasePriceRaw);
                writer.Write(land.AcquiredTick);
                writer.Write(land.Owned);
                writer.Write(land.LastCompensationRaw);
            }
            // Country records: three strings, ten Int32 figures from citizen count to military
            // spending, then the embargo flag. ReadEarthCountries expects all ten as Int32.
            writer.Write(snapshot.EarthCountries.Length);
            for (var index = 0; index < snapshot.EarthCountries.Length; index++)
            {
                var country = snapshot.EarthCountries[index];
                writer.Write(country.CountryId);
                writer.Write(country.DisplayName);
                writer.Write(country.Continent);
                writer.Write(country.CitizenCount);
                writer.Write(country.TotalPower);
                writer.Write(country.OwnedSquares);
                writer.Write(country.FreeSquares);
                writer.Write(country.AveragePriceRaw);
                writer.Write(country.TreasuryRaw);
                writer.Write(country.TaxRatePercent);
                writer.Write(country.GdpRaw);
                writer.Write(country.TradeBalanceRaw);
                writer.Write(country.MilitarySpendingRaw);
                writer.Write(country.EmbargoActive);
            }
            // Proposal records: id, kind, source and target countries, five Int32 values for ticks
            // and vote weights, then three flags in the order executed, passed, vetoed.
            writer.Write(snapshot.EarthProposals.Length);
            for (var index = 0; index < snapshot.EarthProposals.Length; index++)
            {
                var proposal = snapshot.EarthProposals[index];
                writer.Write(proposal.ProposalId);
                writer.Write((int)proposal.Kind);
                writer.Write(proposal.SourceCountryId);
                writer.Write(proposal.TargetCountryId);
                writer.Write(proposal.CreatedTick);
                writer.Write(proposal.ClosesTick);
                writer.Write(proposal.QuorumWeight);
                writer.Write(proposal.YesWeight);
                writer.Write(proposal.NoWeight);
                writer.Write(proposal.Executed);
                writer.Write(proposal.Passed);
                writer.Write(proposal.Vetoed);
            }
            // War records: four strings, the winner, a UInt32 battle hash, six Int32 values, then
            // the status stored as Int32.
            writer.Write(snapshot.EarthWars.Length);
            for (var index = 0; index < snapshot.EarthWars.Length; index++)
            {
                var war = snapshot.EarthWars[index];
                writer.Write(war.WarId);
                writer.Write(war.SquareId);
                writer.Write(war.AttackerCountryId);
                writer.Write(war.DefenderCountryId);
                writer.Write((int)war.Winner);
                writer.Write(war.BattleHash);
                writer.Write(war.AttackerContribution);
                writer.Write(war.DefenderContribution);
                writer.Write(war.AttackerLosses);
                writer.Write(war.DefenderLosses);
                writer.Write(war.CompensationRaw);
                writer.Write(war.ResolvedTick);
                writer.Write((int)war.Status);
            }
            // Event records end with a hash that ReadEarthEvents reads as UInt32.
            writer.Write(snapshot.EarthEvents.Length);
            for (var index = 0; index < snapshot.EarthEvents.Length; index++)
            {
                var record = snapshot.EarthEvents[index];
                writer.Write(record.Tick);
                writer.Write((int)record.Kind);
                writer.Write(record.CountryId);
                writer.Write(record.Title);
                writer.Write(record.Detail);
                writer.Write(record.Hash);
            }
        }

        /// <summary>
        /// Land layout: two strings, two Int32 values, the owned flag, one more Int32.
        /// </summary>
        private static SimEarthLandSnapshot[] ReadEarthLands(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var lands = new SimEarthLandSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                lands[index] = new SimEarthLandSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadBoolean(),
                    reader.ReadInt32());
            }
            return lands;
        }

        /// <summary>
        /// Country layout: three strings, ten Int32 values, one boolean. Miscounting the Int32
        /// reads would shift the embargo flag and every following record.
        /// </summary>
        private static SimEarthCountrySnapshot[] ReadEarthCountries(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var countries = new SimEarthCountrySnapshot[count];
            for (var index = 0; index < count; index++)
            {
                countries[index] = new SimEarthCountrySnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadBoolean());
            }
            return countries;
        }

        /// <summary>
        /// Proposal layout: string, unchecked kind, two strings, five Int32 values, three booleans.
        /// </summary>
        private static SimEarthProposalSnapshot[] ReadEarthProposals(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var proposals = new SimEarthProposalSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                proposals[index] = new SimEarthProposalSnapshot(
                    reader.ReadString(),
                    (SimEarthProposalKind)reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadBoolean(),
                    reader.ReadBoolean(),
                    reader.ReadBoolean());
            }
            return proposals;
        }

        /// <summary>
        /// War layout: four strings, winner, UInt32 hash, six Int32 values, unchecked status.
        /// </summary>
        private static SimEarthWarSnapshot[] ReadEarthWars(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var wars = new SimEarthWarSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                wars[index] = new SimEarthWarSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadString(),
                    (BattleWinner)reader.ReadInt32(),
                    reader.ReadUInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    (SimEarthWarStatus)reader.ReadInt32());
            }
            return wars;
        }

        /// <summary>
        /// Earth event layout: tick, unchecked kind, country id, title, detail, UInt32 hash.
        /// </summary>
        private static SimEarthEventSnapshot[] ReadEarthEvents(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var events = new SimEarthEventSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                events[index] = new SimEarthEventSnapshot(
                    reader.ReadInt32(),
                    (SimEarthEventKind)reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadUInt32());
            }
            return events;
        }

        /// <summary>
        /// Writes economy figures in the order ReadEconomy expects: eleven values read as Int64,
        /// then Workers and UnemployedWorkers read as Int32, then six more read as Int64, then five
        /// int arrays.
        /// </summary>
        private static void WriteEconomy(BinaryWriter writer, SimEconomySnapshot economy)
        {
            writer.Write(economy.MoneySupplyRaw);
            writer.Write(economy.CitizenMoneyRaw);
            writer.Write(economy.StoredGoodsValueRaw);
            writer.Write(economy.GrossOutputValuePerMinuteRaw);
            writer.Write(economy.PriceLevelRaw);
            writer.Write(economy.InflationPerMinuteRaw);
            writer.Write(economy.WagesPaidPerMinuteRaw);
            writer.Write(economy.TaxIncomePerMinuteRaw);
            writer.Write(economy.RentIncomePerMinuteRaw);
            writer.Write(economy.MarketIncomePerMinuteRaw);
            writer.Write(economy.UnemploymentRateRaw);
            writer.Write(economy.Workers);
            writer.Write(economy.UnemployedWorkers);
            writer.Write(economy.CurrentWagesPaidRaw);
            writer.Write(economy.CurrentTaxIncomeRaw);
            writer.Write(economy.CurrentRentIncomeRaw);
            writer.Write(economy.CurrentMarketIncomeRaw);
            writer.Write(economy.ReferenceMoneySupplyRaw);
            writer.Write(economy.ReferenceGoodsValueRaw);
            WriteIntArray(writer, economy.CurrentProduced);
            WriteIntArray(writer, economy.CurrentConsumed);
            WriteIntArray(writer, economy.LastProduced);
            WriteIntArray(writer, economy.LastConsumed);
            WriteIntArray(writer, economy.LastStored);
        }

        /// <summary>
        /// The fixed part is 11 × 8 + 2 × 4 + 6 × 8 = 144 bytes. Each of the five arrays then adds
        /// 4 + 4n bytes. For example, five empty arrays add 20 bytes, giving 164 in total.
        /// </summary>
        private static SimEconomySnapshot ReadEconomy(BinaryReader reader)
        {
            return new SimEconomySnapshot(
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                reader.ReadInt64(),
                ReadIntArray(reader),
                ReadIntArray(reader),
                ReadIntArray(reader),
                ReadIntArray(reader),
                ReadIntArray(reader));
        }

        /// <summary>
        /// Every queued command writes every field, whatever its Kind, so one record layout covers
        /// all command kinds. Fields a kind does not use are still stored. UnitId and NationId are
        /// strings and must be non-null.
        /// </summary>
        private static void WriteQueuedCommands(BinaryWriter writer, SimQueuedCommandSnapshot[] commands)
        {
            writer.Write(commands.Length);
            for (var index = 0; index < commands.Length; index++)
            {
                var command = commands[index];
                writer.Write(command.Sequence);
                writer.Write((int)command.Kind);
                writer.Write(command.TargetTick);
                writer.Write((int)command.BuildingKind);
                WriteInt2(writer, command.Position);
                WriteInt2(writer, command.EndPosition);
                writer.Write(command.Level);
                writer.Write(command.BuildingId);
                writer.Write(command.TaxRateRaw);
                writer.Write(command.UnitId);
                writer.Write(command.Count);
                writer.Write(command.NationId);
                writer.Write((int)command.Resource);
                writer.Write((int)command.TradeDirection);
                writer.Write(command.RouteId);
                writer.Write(command.CaravanCount);
            }
        }

        /// <summary>
        /// Sequence and TaxRateRaw are read as Int64. The three enums are cast without checks, and
        /// UnitId and NationId are strings. All other fields are Int32, with the two positions as
        /// Int2 pairs.
        /// </summary>
        private static SimQueuedCommandSnapshot[] ReadQueuedCommands(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var commands = new SimQueuedCommandSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                commands[index] = new SimQueuedCommandSnapshot(
                    reader.ReadInt64(),
                    (SimCommandKind)reader.ReadInt32(),
                    reader.ReadInt32(),
                    (BuildingKind)reader.ReadInt32(),
                    ReadInt2(reader),
                    ReadInt2(reader),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt64(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadString(),
                    (ResourceId)reader.ReadInt32(),
                    (TradeDirection)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return commands;
        }

        /// <summary>
        /// Nation records: nation and currency id strings, era index, nine raw figures read back as
        /// Int64, then inventory and last produced and consumed arrays.
        /// </summary>
        private static void WriteTradeNations(BinaryWriter writer, SimTradeNationSnapshot[] nations)
        {
            writer.Write(nations.Length);
            for (var index = 0; index < nations.Length; index++)
            {
                var nation = nations[index];
                writer.Write(nation.NationId);
                writer.Write(nation.CurrencyId);
                writer.Write(nation.EraIndex);
                writer.Write(nation.DevelopmentRaw);
                writer.Write(nation.PriceLevelRaw);
                writer.Write(nation.ExchangeRateRaw);
                writer.Write(nation.PreviousExchangeRateRaw);
                writer.Write(nation.TreasuryRaw);
                writer.Write(nation.ReservesRaw);
                writer.Write(nation.TradeBalanceRaw);
                writer.Write(nation.PaymentBalanceRaw);
                writer.Write(nation.TradePressureRaw);
                WriteIntArray(writer, nation.Inventory);
                WriteIntArray(writer, nation.LastProduced);
                WriteIntArray(writer, nation.LastConsumed);
            }
        }

        /// <summary>
        /// Nation layout: two strings, one Int32, nine Int64 values, three int arrays.
        /// </summary>
        private static SimTradeNationSnapshot[] ReadTradeNations(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var nations = new SimTradeNationSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                nations[index] = new SimTradeNationSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    ReadIntArray(reader),
                    ReadIntArray(reader),
                    ReadIntArray(reader));
            }
            return nations;
        }

        /// <summary>
        /// Route records carry three strings (nation, transport and escort unit id), which must be
        /// non-null. The three value figures before the escort fields are read back as Int64.
        /// </summary>
        private static void WriteTradeRoutes(BinaryWriter writer, SimTradeRouteSnapshot[] routes)
        {
            writer.Write(routes.Length);
            for (var index = 0; index < routes.Length; index++)
            {
                var route = routes[index];
                writer.Write(route.Id);
                writer.Write(route.NationId);
                writer.Write((int)route.Resource);
                writer.Write((int)route.Direction);
                writer.Write(route.RequestedVolumePerInterval);
                writer.Write(route.CaravanCount);
                writer.Write(route.TransportId);
                writer.Write(route.IntervalTicks);
                writer.Write(route.TransitTicks);
                writer.Write(route.NextDispatchTick);
                writer.Write(route.Active);
                writer.Write(route.DeliveredVolume);
                writer.Write(route.BlockedTicks);
                writer.Write(route.ExportValueRaw);
                writer.Write(route.ImportValueRaw);
                writer.Write(route.LastPriceRaw);
                writer.Write(route.EscortUnitId);
                writer.Write(route.EscortCount);
            }
        }

        /// <summary>
        /// Route layout: Int32 id, nation string, two unchecked enums, two Int32 values, transport
        /// string, three Int32 values, active flag, two Int32 values, three Int64 values, escort
        /// string, escort count.
        /// </summary>
        private static SimTradeRouteSnapshot[] ReadTradeRoutes(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var routes = new SimTradeRouteSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                routes[index] = new SimTradeRouteSnapshot(
                    reader.ReadInt32(),
                    reader.ReadString(),
                    (ResourceId)reader.ReadInt32(),
                    (TradeDirection)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadBoolean(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadString(),
                    reader.ReadInt32());
            }
            return routes;
        }

        /// <summary>
        /// Each event is followed by its own stage count and stage records. Events vary in size, so
        /// the reader must walk every stage to find the next event.
        /// </summary>
        private static void WriteBattleEvents(BinaryWriter writer, SimBattleEventSnapshot[] events)
        {
            writer.Write(events.Length);
            for (var index = 0; index < events.Length; index++)
            {
                var battle = events[index];
                writer.Write(battle.Id);
                writer.Write((int)battle.Kind);
                writer.Write(battle.Tick);
                writer.Write(battle.NationId);
                writer.Write((int)battle.Winner);
                writer.Write(battle.BattleHash);
                writer.Write(battle.AttackerStart);
                writer.Write(battle.DefenderStart);
                writer.Write(battle.AttackerLosses);
                writer.Write(battle.DefenderLosses);
                writer.Write(battle.LootCoinsRaw);
                writer.Write(battle.LootResources);
                writer.Write(battle.KilledCitizens);
                writer.Write(battle.DamagedBuildings);
                writer.Write(battle.FortificationLosses);
                writer.Write(battle.EscortUnitId);
                writer.Write(battle.EscortCount);
                writer.Write(battle.HeroParticipated);
                writer.Write(battle.HeroExperienceGained);
                // Stage records: stage id string, then four Int32 values for damage and losses on
                // each side.
                writer.Write(battle.Stages.Length);
                for (var stageIndex = 0; stageIndex < battle.Stages.Length; stageIndex++)
                {
                    var stage = battle.Stages[stageIndex];
                    writer.Write(stage.StageId);
                    writer.Write(stage.AttackerDamage);
                    writer.Write(stage.DefenderDamage);
                    writer.Write(stage.AttackerLosses);
                    writer.Write(stage.DefenderLosses);
                }
            }
        }

        /// <summary>
        /// Reads each event's fields into locals, then the stages, then builds the event. This
        /// keeps the stream order visible and has the stage array ready before construction.
        /// </summary>
        private static SimBattleEventSnapshot[] ReadBattleEvents(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var events = new SimBattleEventSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                var id = reader.ReadInt32();
                var kind = (SimBattleEventKind)reader.ReadInt32();
                var tick = reader.ReadInt32();
                var nationId = reader.ReadString();
                var winner = (BattleWinner)reader.ReadInt32();
                var battleHash = reader.ReadUInt32();
                var attackerStart = reader.ReadInt32();
                var defenderStart = reader.ReadInt32();
                var attackerLosses = reader.ReadInt32();
                var defenderLosses = reader.ReadInt32();
                var lootCoins = reader.ReadInt32();
                var lootResources = reader.ReadInt32();
                var killedCitizens = reader.ReadInt32();
                var damagedBuildings = reader.ReadInt32();
                var fortificationLosses = reader.ReadInt32();
                var escortUnitId = reader.ReadString();
                var escortCount = reader.ReadInt32();
                var heroParticipated = reader.ReadBoolean();
                var heroExperienceGained = reader.ReadInt32();
                // Inner counts go through ReadCount as well, so a negative stage count fails the
                // same way as a negative outer count.
                var stageCount = ReadCount(reader);
                var stages = new SimBattleStageSnapshot[stageCount];
                for (var stageIndex = 0; stageIndex < stageCount; stageIndex++)
                {
                    stages[stageIndex] = new SimBattleStageSnapshot(
                        reader.ReadString(),
                        reader.ReadInt32(),
                        reader.ReadInt32(),
                        reader.ReadInt32(),
                        reader.ReadInt32());
                }
                events[index] = new SimBattleEventSnapshot(
                    id,
                    kind,
                    tick,
                    nationId,
                    winner,
                    battleHash,
                    attackerStart,
                    defenderStart,
                    attackerLosses,
                    defenderLosses,
                    lootCoins,
                    lootResources,
                    killedCitizens,
                    damagedBuildings,
                    fortificationLosses,
                    escortUnitId,
                    escortCount,
                    heroParticipated,
                    heroExperienceGained,
                    stages);
            }
            return events;
        }

        /// <summary>
        /// Always writes AllyCount and AllyNodeId. ReadExpeditions skips them for streams below
        /// version 13.
        /// </summary>
        private static void WriteExpeditions(BinaryWriter writer, SimExpeditionSnapshot[] expeditions)
        {
            writer.Write(expeditions.Length);
            for (var index = 0; index < expeditions.Length; index++)
            {
                var expedition = expeditions[index];
                writer.Write(expedition.Id);
                writer.Write(expedition.NationId);
                writer.Write(expedition.UnitId);
                writer.Write(expedition.Count);
                writer.Write(expedition.StartTick);
                writer.Write(expedition.ReturnTick);
                writer.Write(expedition.AllyCount);
                writer.Write(expedition.AllyNodeId);
            }
        }

        /// <summary>
        /// Below version 13 a record ends after the return tick: an Int32 id, two strings, four
        /// Int32 values. Ally count becomes 0 and ally node id an empty string. From version 13 an
        /// Int32 and a string follow.
        /// </summary>
        private static SimExpeditionSnapshot[] ReadExpeditions(BinaryReader reader, int version)
        {
            var count = ReadCount(reader);
            var expeditions = new SimExpeditionSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                var id = reader.ReadInt32();
                var nationId = reader.ReadString();
                var unitId = reader.ReadString();
                var unitCount = reader.ReadInt32();
                var startTick = reader.ReadInt32();
                var returnTick = reader.ReadInt32();
                // Both ally reads use the same version test, so they are either both present or
                // both absent.
                var allyCount = version >= 13 ? reader.ReadInt32() : 0;
                var allyNodeId = version >= 13 ? reader.ReadString() : string.Empty;
                expeditions[index] = new SimExpeditionSnapshot(id, nationId, unitId, unitCount, startTick, returnTick, allyCount, allyNodeId);
            }
            return expeditions;
        }

        /// <summary>
        /// Writes the social block read by Deserialize's version 13 branch: flag, next aid mission
        /// id, prestige, aid missions, then cyber upgrades.
        /// </summary>
        private static void WriteSocialPrestige(BinaryWriter writer, SimWorldSnapshot snapshot)
        {
            writer.Write(snapshot.SocialCoreActive);
            writer.Write(snapshot.NextAidMissionId);
            writer.Write(snapshot.PrestigeRating);
            writer.Write(snapshot.AidMissions.Length);
            for (var index = 0; index < snapshot.AidMissions.Length; index++)
            {
                // Mission records: id, kind, node and unit id strings, five Int32 values, stage,
                // success flag, reward amount.
                var mission = snapshot.AidMissions[index];
                writer.Write(mission.Id);
                writer.Write((int)mission.Kind);
                writer.Write(mission.NodeId);
                writer.Write(mission.UnitId);
                writer.Write(mission.Count);
                writer.Write(mission.Survivors);
                writer.Write(mission.StartTick);
                writer.Write(mission.ArrivalTick);
                writer.Write(mission.ReturnTick);
                writer.Write((int)mission.Stage);
                writer.Write(mission.Success);
                writer.Write(mission.RewardAmount);
            }

            // Upgrades are stored as pairs of an id string and an Int32 level.
            writer.Write(snapshot.CyberUpgrades.Length);
            for (var index = 0; index < snapshot.CyberUpgrades.Length; index++)
            {
                writer.Write(snapshot.CyberUpgrades[index].Id);
                writer.Write(snapshot.CyberUpgrades[index].Level);
            }
        }

        /// <summary>
        /// Aid mission layout: Int32, unchecked kind, two strings, five Int32 values, unchecked
        /// stage, boolean, Int32.
        /// </summary>
        private static SimAidMissionSnapshot[] ReadAidMissions(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var missions = new SimAidMissionSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                missions[index] = new SimAidMissionSnapshot(
                    reader.ReadInt32(),
                    (SimAidMissionKind)reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    (SimAidMissionStage)reader.ReadInt32(),
                    reader.ReadBoolean(),
                    reader.ReadInt32());
            }
            return missions;
        }

        /// <summary>
        /// Each upgrade is one string followed by one Int32.
        /// </summary>
        private static SimCyberUpgradeSnapshot[] ReadCyberUpgrades(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var upgrades = new SimCyberUpgradeSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                upgrades[index] = new SimCyberUpgradeSnapshot(reader.ReadString(), reader.ReadInt32());
            }
            return upgrades;
        }

        /// <summary>
        /// Always writes the full layout that ReadHero expects for version 10 and up. Id comes
        /// first in the stream but is the eleventh constructor argument on read. The three item-id
        /// strings and the active ability id must be non-null.
        /// </summary>
        private static void WriteHero(BinaryWriter writer, SimHeroSnapshot hero)
        {
            writer.Write(hero.Id);
            WriteInt2(writer, hero.Position);
            WriteInt2(writer, hero.TargetPosition);
            writer.Write(hero.MoveStartTick);
            writer.Write(hero.MoveDurationTicks);
            writer.Write(hero.Level);
            writer.Write(hero.Experience);
            writer.Write(hero.Health);
            writer.Write(hero.Attack);
            writer.Write(hero.Defense);
            writer.Write(hero.RecoveryUntilTick);
            writer.Write(hero.IsFallen);
            writer.Write(hero.ReviveCooldownUntilTick);
            writer.Write(hero.WeaponItemId);
            writer.Write(hero.ArmorItemId);
            WriteInt2(writer, hero.StationPosition);
            writer.Write(hero.HasStation);
            writer.Write(hero.AccessoryItemId);
            writer.Write(hero.AbilityPoints);
            // Null ability ids are written as empty strings, so they read back as "", not null.
            WriteStringArray(writer, hero.LearnedAbilityIds);
            writer.Write(hero.ActiveAbilityId);
            writer.Write(hero.ActiveAbilityCooldownUntilTick);
        }

        /// <summary>
        /// Reads one of three hero layouts. Below version 9 the stream has no id, and the record
        /// ends after recoveryUntilTick. Version 9 adds a leading id and the fields from the fallen
        /// flag to hasStation. Version 10 and up add accessory, ability points, learned abilities,
        /// active ability and its cooldown. A version 9 record is 66 fixed bytes plus its two item
        /// strings.
        /// </summary>
        private static SimHeroSnapshot ReadHero(BinaryReader reader, int version)
        {
            // Streams below version 9 carry no id, and the hero gets id 1.
            var id = version >= 9 ? reader.ReadInt32() : 1;
            var position = ReadInt2(reader);
            var targetPosition = ReadInt2(reader);
            var moveStartTick = reader.ReadInt32();
            var moveDurationTicks = reader.ReadInt32();
            var level = reader.ReadInt32();
            var experience = reader.ReadInt32();
            var health = reader.ReadInt32();
            var attack = reader.ReadInt32();
            var defense = reader.ReadInt32();
            var recoveryUntilTick = reader.ReadInt32();
            // Early return for streams below version 9. The positional arguments after id fill the
            // missing fields with false, zero, empty strings, a default station and null for the
            // learned-ability list.
            if (version < 9)
            {
                return new SimHeroSnapshot(
                    position,
                    targetPosition,
                    moveStartTick,
                    moveDurationTicks,
                    level,
                    experience,
                    health,
                    attack,
                    defense,
                    recoveryUntilTick,
                    id,
                    false,
                    0,
                    "",
                    "",
                    default,
                    false,
                    "",
                    0,
                    null,
                    "",
                    0);
            }
            var isFallen = reader.ReadBoolean();
            var reviveCooldownUntilTick = reader.ReadInt32();
            var weaponItemId = reader.ReadString();
            var armorItemId = reader.ReadString();
            var stationPosition = ReadInt2(reader);
            var hasStation = reader.ReadBoolean();
            // Version 9 return: fields up to hasStation come from the stream, and the later ones
            // get empty strings, zero and null.
            if (version < 10)
            {
                return new SimHeroSnapshot(
                    position, targetPosition, moveStartTick, moveDurationTicks, level, experience, health,
                    attack, defense, recoveryUntilTick, id, isFallen, reviveCooldownUntilTick,
                    weaponItemId, armorItemId, stationPosition, hasStation, "", 0, null, "", 0);
            }
            var accessoryItemId = reader.ReadString();
            var abilityPoints = reader.ReadInt32();
            var learnedAbilityIds = ReadStringArray(reader);
            var activeAbilityId = reader.ReadString();
            var activeAbilityCooldownUntilTick = reader.ReadInt32();
            return new SimHeroSnapshot(
                position, targetPosition, moveStartTick, moveDurationTicks, level, experience, health,
                attack, defense, recoveryUntilTick, id, isFallen, reviveCooldownUntilTick,
                weaponItemId, armorItemId, stationPosition, hasStation,
                accessoryItemId, abilityPoints, learnedAbilityIds, activeAbilityId,
                activeAbilityCooldownUntilTick);
        }

        /// <summary>
        /// Stores the roster as a count followed by full hero records, each in WriteHero's layout.
        /// </summary>
        private static void WriteHeroes(BinaryWriter writer, SimHeroSnapshot[] heroes)
        {
            writer.Write(heroes.Length);
            for (var index = 0; index < heroes.Length; index++)
            {
                WriteHero(writer, heroes[index]);
            }
        }

        /// <summary>
        /// Passes the version down so each roster hero is read with the stream's hero layout.
        /// Deserialize calls this only for version 9 and up.
        /// </summary>
        private static SimHeroSnapshot[] ReadHeroes(BinaryReader reader, int version)
        {
            var count = ReadCount(reader);
            var heroes = new SimHeroSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                heroes[index] = ReadHero(reader, version);
            }
            return heroes;
        }

        /// <summary>
        /// Possession state: body kind, body id, two positions, move timing, action kind, held
        /// resource and amount, source and target building ids.
        /// </summary>
        private static void WritePossession(BinaryWriter writer, SimPossessionSnapshot possession)
        {
            writer.Write((int)possession.BodyKind);
            writer.Write(possession.BodyId);
            WriteInt2(writer, possession.Position);
            WriteInt2(writer, possession.TargetPosition);
            writer.Write(possession.MoveStartTick);
            writer.Write(possession.MoveDurationTicks);
            writer.Write((int)possession.ActionKind);
            writer.Write((int)possession.HeldResource);
            writer.Write(possession.HeldAmount);
            writer.Write(possession.SourceBuildingId);
            writer.Write(possession.TargetBuildingId);
        }

        /// <summary>
        /// Three enums are cast without checks. The rest are Int32 values and two Int2 positions.
        /// Deserialize calls this only for version 9 and up.
        /// </summary>
        private static SimPossessionSnapshot ReadPossession(BinaryReader reader)
        {
            return new SimPossessionSnapshot(
                (PossessionBodyKind)reader.ReadInt32(),
                reader.ReadInt32(),
                ReadInt2(reader),
                ReadInt2(reader),
                reader.ReadInt32(),
                reader.ReadInt32(),
                (PossessionActionKind)reader.ReadInt32(),
                (ResourceId)reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32());
        }

        /// <summary>
        /// Caravan records: Int32 id and route id, nation string, resource and direction, amount,
        /// player value, three ticks, then stage.
        /// </summary>
        private static void WriteTradeCaravans(BinaryWriter writer, SimTradeCaravanSnapshot[] caravans)
        {
            writer.Write(caravans.Length);
            for (var index = 0; index < caravans.Length; index++)
            {
                var caravan = caravans[index];
                writer.Write(caravan.Id);
                writer.Write(caravan.RouteId);
                writer.Write(caravan.NationId);
                writer.Write((int)caravan.Resource);
                writer.Write((int)caravan.Direction);
                writer.Write(caravan.Amount);
                writer.Write(caravan.PlayerValueRaw);
                writer.Write(caravan.StartTick);
                writer.Write(caravan.ArrivalTick);
                writer.Write(caravan.ReturnTick);
                writer.Write((int)caravan.Stage);
            }
        }

        /// <summary>
        /// Caravan layout: PlayerValueRaw is the one Int64 field. Stage and the two trade enums are
        /// cast without checks.
        /// </summary>
        private static SimTradeCaravanSnapshot[] ReadTradeCaravans(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var caravans = new SimTradeCaravanSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                caravans[index] = new SimTradeCaravanSnapshot(
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadString(),
                    (ResourceId)reader.ReadInt32(),
                    (TradeDirection)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt64(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    (SimTradeCaravanStage)reader.ReadInt32());
            }
            return caravans;
        }

        /// <summary>
        /// Building records mix fixed fields with two int arrays, storage capacities and inventory,
        /// so records vary in size. The arrays must be non-null.
        /// </summary>
        private static void WriteBuildings(BinaryWriter writer, SimBuildingSnapshot[] buildings)
        {
            writer.Write(buildings.Length);
            for (var index = 0; index < buildings.Length; index++)
            {
                var building = buildings[index];
                writer.Write(building.Id);
                writer.Write((int)building.Kind);
                WriteInt2(writer, building.Position);
                writer.Write(building.Level);
                writer.Write(building.WorkerSlots);
                writer.Write(building.StorageCapacity);
                WriteIntArray(writer, building.ResourceStorageCapacities);
                writer.Write((int)building.Priority);
                writer.Write((int)building.Status);
                WriteIntArray(writer, building.Inventory);
                writer.Write(building.LastWaterTick);
                writer.Write(building.LastBreadTick);
                writer.Write(building.LastBerriesTick);
                writer.Write(building.LastMeatTick);
                writer.Write(building.LastHealerTick);
                writer.Write(building.LastFirewatchTick);
                writer.Write(building.NeedsSatisfiedTicks);
                writer.Write(building.NeedsFailedTicks);
                writer.Write(building.FireRiskTicks);
                writer.Write(building.SicknessRiskTicks);
                writer.Write(building.IsBurning);
                writer.Write(building.IsRuined);
                writer.Write(building.BurningTicks);
                writer.Write(building.FireRiskLimitTicks);
                writer.Write(building.SicknessRiskLimitTicks);
            }
        }

        /// <summary>
        /// Building layout: id, kind, position, three Int32 values, capacity array, priority and
        /// status, inventory array, ten Int32 values, burning and ruined flags, three more Int32
        /// values.
        /// </summary>
        private static SimBuildingSnapshot[] ReadBuildings(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var buildings = new SimBuildingSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                buildings[index] = new SimBuildingSnapshot(
                    reader.ReadInt32(),
                    (BuildingKind)reader.ReadInt32(),
                    ReadInt2(reader),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    ReadIntArray(reader),
                    (SimBuildingPriority)reader.ReadInt32(),
                    (SimBuildingStatus)reader.ReadInt32(),
                    ReadIntArray(reader),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadBoolean(),
                    reader.ReadBoolean(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return buildings;
        }

        /// <summary>
        /// ProfessionId is the only string in a citizen record and must be non-null.
        /// </summary>
        private static void WriteCitizens(BinaryWriter writer, SimCitizenSnapshot[] citizens)
        {
            writer.Write(citizens.Length);
            for (var index = 0; index < citizens.Length; index++)
            {
                var citizen = citizens[index];
                writer.Write(citizen.Id);
                writer.Write(citizen.HomeBuildingId);
                writer.Write(citizen.WorkBuildingId);
                writer.Write(citizen.ProfessionId);
                writer.Write(citizen.WagePerMinuteRaw);
                writer.Write(citizen.HungerRaw);
                writer.Write(citizen.HappinessRaw);
                writer.Write(citizen.CoinsRaw);
                writer.Write(citizen.AgeTicks);
                writer.Write(citizen.ThirstTicks);
                writer.Write(citizen.MaxHungerTicks);
                writer.Write(citizen.UnhappyTicks);
                writer.Write(citizen.IsSick);
                writer.Write(citizen.SicknessTicks);
            }
        }

        /// <summary>
        /// Citizen layout: three Int32 ids, profession string, four Int64 values (wage, hunger,
        /// happiness, coins), four Int32 values, sick flag, sickness ticks.
        /// </summary>
        private static SimCitizenSnapshot[] ReadCitizens(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var citizens = new SimCitizenSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                citizens[index] = new SimCitizenSnapshot(
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadBoolean(),
                    reader.ReadInt32());
            }
            return citizens;
        }

        /// <summary>
        /// Logistics jobs: id, cargo resource, amount, source and target building ids, source and
        /// target positions, start tick and duration.
        /// </summary>
        private static void WriteLogisticsJobs(BinaryWriter writer, SimLogisticsJobSnapshot[] jobs)
        {
            writer.Write(jobs.Length);
            for (var index = 0; index < jobs.Length; index++)
            {
                var job = jobs[index];
                writer.Write(job.Id);
                writer.Write((int)job.Cargo);
                writer.Write(job.Amount);
                writer.Write(job.FromBuildingId);
                writer.Write(job.ToBuildingId);
                WriteInt2(writer, job.From);
                WriteInt2(writer, job.To);
                writer.Write(job.StartTick);
                writer.Write(job.DurationTicks);
            }
        }

        /// <summary>
        /// Logistics layout: Int32 id, unchecked cargo resource, three Int32 values, two Int2
        /// positions, two Int32 values.
        /// </summary>
        private static SimLogisticsJobSnapshot[] ReadLogisticsJobs(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var jobs = new SimLogisticsJobSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                jobs[index] = new SimLogisticsJobSnapshot(
                    reader.ReadInt32(),
                    (ResourceId)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    ReadInt2(reader),
                    ReadInt2(reader),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return jobs;
        }

        /// <summary>
        /// Walker records: id, service kind, source and target building ids, two positions, start
        /// tick and duration.
        /// </summary>
        private static void WriteServiceWalkers(BinaryWriter writer, SimServiceWalkerSnapshot[] walkers)
        {
            writer.Write(walkers.Length);
            for (var index = 0; index < walkers.Length; index++)
            {
                var walker = walkers[index];
                writer.Write(walker.Id);
                writer.Write((int)walker.ServiceKind);
                writer.Write(walker.FromBuildingId);
                writer.Write(walker.TargetBuildingId);
                WriteInt2(writer, walker.From);
                WriteInt2(writer, walker.To);
                writer.Write(walker.StartTick);
                writer.Write(walker.DurationTicks);
            }
        }

        /// <summary>
        /// Walker layout: Int32, unchecked service kind, two Int32 values, two Int2 positions, two
        /// Int32 values.
        /// </summary>
        private static SimServiceWalkerSnapshot[] ReadServiceWalkers(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var walkers = new SimServiceWalkerSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                walkers[index] = new SimServiceWalkerSnapshot(
                    reader.ReadInt32(),
                    (SimServiceKind)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    ReadInt2(reader),
                    ReadInt2(reader),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return walkers;
        }

        /// <summary>
        /// Training jobs: Int32 id, unit id string, then count, start tick and duration.
        /// </summary>
        private static void WriteUnitTrainingJobs(BinaryWriter writer, SimUnitTrainingJobSnapshot[] jobs)
        {
            writer.Write(jobs.Length);
            for (var index = 0; index < jobs.Length; index++)
            {
                var job = jobs[index];
                writer.Write(job.Id);
                writer.Write(job.UnitId);
                writer.Write(job.Count);
                writer.Write(job.StartTick);
                writer.Write(job.DurationTicks);
            }
        }

        /// <summary>
        /// Training job layout: Int32, string, three Int32 values.
        /// </summary>
        private static SimUnitTrainingJobSnapshot[] ReadUnitTrainingJobs(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var jobs = new SimUnitTrainingJobSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                jobs[index] = new SimUnitTrainingJobSnapshot(
                    reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return jobs;
        }

        /// <summary>
        /// Craft jobs: Int32 id, item id string, start tick, duration, building id.
        /// </summary>
        private static void WriteHeroCraftJobs(BinaryWriter writer, SimHeroCraftJobSnapshot[] jobs)
        {
            writer.Write(jobs.Length);
            for (var index = 0; index < jobs.Length; index++)
            {
                var job = jobs[index];
                writer.Write(job.Id);
                writer.Write(job.ItemId);
                writer.Write(job.StartTick);
                writer.Write(job.DurationTicks);
                writer.Write(job.BuildingId);
            }
        }

        /// <summary>
        /// Deserialize calls this only for version 10 and up. Its layout is Int32, string, three
        /// Int32 values.
        /// </summary>
        private static SimHeroCraftJobSnapshot[] ReadHeroCraftJobs(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var jobs = new SimHeroCraftJobSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                jobs[index] = new SimHeroCraftJobSnapshot(
                    reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return jobs;
        }

        /// <summary>
        /// Writes the block read by Deserialize's version 11 branch, in the same order: flag, next
        /// mission id, nodes, routes, points of interest, hero missions.
        /// </summary>
        private static void WriteWorldMap(BinaryWriter writer, SimWorldSnapshot snapshot)
        {
            writer.Write(snapshot.WorldMapActive);
            writer.Write(snapshot.NextWorldMissionId);
            WriteWorldNodes(writer, snapshot.WorldNodes);
            WriteWorldRoutes(writer, snapshot.WorldRoutes);
            WriteWorldPois(writer, snapshot.WorldPois);
            WriteWorldHeroMissions(writer, snapshot.WorldHeroMissions);
        }

        /// <summary>
        /// Node records: id and display name strings, position, three Int32 values, relation
        /// status, two resources, development.
        /// </summary>
        private static void WriteWorldNodes(BinaryWriter writer, SimWorldNodeSnapshot[] nodes)
        {
            writer.Write(nodes.Length);
            for (var index = 0; index < nodes.Length; index++)
            {
                var node = nodes[index];
                writer.Write(node.Id);
                writer.Write(node.DisplayName);
                WriteInt2(writer, node.Position);
                writer.Write(node.EraIndex);
                writer.Write(node.Strength);
                writer.Write(node.Relation);
                writer.Write((int)node.Status);
                writer.Write((int)node.PrimaryExport);
                writer.Write((int)node.PrimaryImport);
                writer.Write(node.Development);
            }
        }

        /// <summary>
        /// Node layout: two strings, Int2, three Int32 values, three unchecked enums, one Int32.
        /// </summary>
        private static SimWorldNodeSnapshot[] ReadWorldNodes(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var nodes = new SimWorldNodeSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                nodes[index] = new SimWorldNodeSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    ReadInt2(reader),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    (WorldRelationStatus)reader.ReadInt32(),
                    (ResourceId)reader.ReadInt32(),
                    (ResourceId)reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return nodes;
        }

        /// <summary>
        /// Route records: Int32 id, two node id strings, distance, built flag, health, traffic.
        /// </summary>
        private static void WriteWorldRoutes(BinaryWriter writer, SimWorldRouteSnapshot[] routes)
        {
            writer.Write(routes.Length);
            for (var index = 0; index < routes.Length; index++)
            {
                var route = routes[index];
                writer.Write(route.Id);
                writer.Write(route.FromNodeId);
                writer.Write(route.ToNodeId);
                writer.Write(route.DistanceTicks);
                writer.Write(route.Built);
                writer.Write(route.Health);
                writer.Write(route.Traffic);
            }
        }

        /// <summary>
        /// World route layout: Int32, two strings, Int32, boolean, two Int32 values.
        /// </summary>
        private static SimWorldRouteSnapshot[] ReadWorldRoutes(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var routes = new SimWorldRouteSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                routes[index] = new SimWorldRouteSnapshot(
                    reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt32(),
                    reader.ReadBoolean(),
                    reader.ReadInt32(),
                    reader.ReadInt32());
            }
            return routes;
        }

        /// <summary>
        /// POI records include RewardItemId, a third string, which must be non-null like the id and
        /// display name.
        /// </summary>
        private static void WriteWorldPois(BinaryWriter writer, SimWorldPoiSnapshot[] pois)
        {
            writer.Write(pois.Length);
            for (var index = 0; index < pois.Length; index++)
            {
                var poi = pois[index];
                writer.Write(poi.Id);
                writer.Write(poi.DisplayName);
                writer.Write((int)poi.Kind);
                WriteInt2(writer, poi.Position);
                writer.Write(poi.Difficulty);
                writer.Write((int)poi.RewardResource);
                writer.Write(poi.RewardAmount);
                writer.Write(poi.RewardItemId);
                writer.Write(poi.Discovered);
                writer.Write(poi.Cleared);
            }
        }

        /// <summary>
        /// POI layout: two strings, unchecked kind, Int2, difficulty, unchecked reward resource,
        /// reward amount, item id string, discovered and cleared flags.
        /// </summary>
        private static SimWorldPoiSnapshot[] ReadWorldPois(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var pois = new SimWorldPoiSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                pois[index] = new SimWorldPoiSnapshot(
                    reader.ReadString(),
                    reader.ReadString(),
                    (WorldPoiKind)reader.ReadInt32(),
                    ReadInt2(reader),
                    reader.ReadInt32(),
                    (ResourceId)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadBoolean(),
                    reader.ReadBoolean());
            }
            return pois;
        }

        /// <summary>
        /// Mission records: Int32 mission and hero ids, target id string, target-is-POI flag, three
        /// ticks, stage, success flag, loot, reward resource and amount, reward item string,
        /// experience.
        /// </summary>
        private static void WriteWorldHeroMissions(BinaryWriter writer, SimWorldHeroMissionSnapshot[] missions)
        {
            writer.Write(missions.Length);
            for (var index = 0; index < missions.Length; index++)
            {
                var mission = missions[index];
                writer.Write(mission.Id);
                writer.Write(mission.HeroId);
                writer.Write(mission.TargetId);
                writer.Write(mission.TargetIsPoi);
                writer.Write(mission.StartTick);
                writer.Write(mission.ArrivalTick);
                writer.Write(mission.ReturnTick);
                writer.Write((int)mission.Stage);
                writer.Write(mission.Success);
                writer.Write(mission.LootCoins);
                writer.Write((int)mission.RewardResource);
                writer.Write(mission.RewardAmount);
                writer.Write(mission.RewardItemId);
                writer.Write(mission.Experience);
            }
        }

        /// <summary>
        /// World hero mission layout: two Int32 values, string, boolean, three Int32 values,
        /// unchecked stage, boolean, Int32, unchecked resource, Int32, string, Int32.
        /// </summary>
        private static SimWorldHeroMissionSnapshot[] ReadWorldHeroMissions(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var missions = new SimWorldHeroMissionSnapshot[count];
            for (var index = 0; index < count; index++)
            {
                missions[index] = new SimWorldHeroMissionSnapshot(
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadBoolean(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadInt32(),
                    (WorldHeroMissionStage)reader.ReadInt32(),
                    reader.ReadBoolean(),
                    reader.ReadInt32(),
                    (ResourceId)reader.ReadInt32(),
                    reader.ReadInt32(),
                    reader.ReadString(),
                    reader.ReadInt32());
            }
            return missions;
        }

        /// <summary>
        /// X then Y as two Int32 values, 8 bytes with no prefix. ReadInt2 reads them back in the
        /// same order.
        /// </summary>
        private static void WriteInt2(BinaryWriter writer, Int2 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
        }

        /// <summary>
        /// The constructor's arguments are evaluated left to right, so the first Int32 read becomes
        /// X.
        /// </summary>
        private static Int2 ReadInt2(BinaryReader reader)
        {
            return new Int2(reader.ReadInt32(), reader.ReadInt32());
        }

        /// <summary>
        /// Count, then 8 bytes per point. An empty array writes only a zero count.
        /// </summary>
        private static void WriteInt2Array(BinaryWriter writer, Int2[] values)
        {
            writer.Write(values.Length);
            for (var index = 0; index < values.Length; index++)
            {
                WriteInt2(writer, values[index]);
            }
        }

        /// <summary>
        /// A zero count returns an empty array and reads nothing more.
        /// </summary>
        private static Int2[] ReadInt2Array(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var values = new Int2[count];
            for (var index = 0; index < count; index++)
            {
                values[index] = ReadInt2(reader);
            }

            return values;
        }

        /// <summary>
        /// Count, then each element. {5, 7, 9} becomes 16 bytes: count 3, then the three values.
        /// </summary>
        private static void WriteIntArray(BinaryWriter writer, int[] values)
        {
            writer.Write(values.Length);
            for (var index = 0; index < values.Length; index++)
            {
                writer.Write(values[index]);
            }
        }

        /// <summary>
        /// A zero count gives an empty array, not null.
        /// </summary>
        private static int[] ReadIntArray(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var values = new int[count];
            for (var index = 0; index < count; index++)
            {
                values[index] = reader.ReadInt32();
            }

            return values;
        }

        /// <summary>
        /// Null elements are written as empty strings, so {"a", null} reads back as {"a", ""}. The
        /// array itself must be non-null because its Length is read.
        /// </summary>
        private static void WriteStringArray(BinaryWriter writer, string[] values)
        {
            writer.Write(values.Length);
            for (var index = 0; index < values.Length; index++)
            {
                writer.Write(values[index] ?? string.Empty);
            }
        }

        /// <summary>
        /// Each element is a length-prefixed UTF-8 string as BinaryReader reads it. A zero count
        /// gives an empty array.
        /// </summary>
        private static string[] ReadStringArray(BinaryReader reader)
        {
            var count = ReadCount(reader);
            var values = new string[count];
            for (var index = 0; index < count; index++)
            {
                values[index] = reader.ReadString();
            }

            return values;
        }

        /// <summary>
        /// Validates every count read in this codec. A negative value throws InvalidDataException
        /// before any array is created, so a damaged count such as bytes FF FF FF FF (read as −1)
        /// is reported as bad snapshot data. Without this check, the array allocation would throw
        /// OverflowException.
        /// </summary>
        private static int ReadCount(BinaryReader reader)
        {
            var value = reader.ReadInt32();
            if (value < 0)
            {
                throw new InvalidDataException("Snapshot count cannot be negative.");
            }

            return value;
        }
    }
}
