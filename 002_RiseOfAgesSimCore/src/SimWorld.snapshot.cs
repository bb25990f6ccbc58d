/*
 * Turns the whole simulation state into one SimWorldSnapshot, puts that state back into a world,
 * and hashes it. CaptureSnapshot reads the core counters, the PRNG state, the treasury and the
 * command queue directly, and asks each subsystem's Capture method for its collections. Restore
 * works the other way: it sets the era balance and the core fields, then calls each subsystem's
 * Restore with the same snapshot. ComputeHash runs FNV-1a over the codec's serialization of a
 * fresh capture, so it and the save format depend on the same field set.
 */
using System;

namespace RiseOfAges.SimCore;

/// <summary>
/// Capture, restore and hash of the whole world. Each subsystem captures its own collections and
/// restores its own fields in its file; this file only assembles them, so every saved value has
/// exactly one owner.
/// </summary>
public sealed partial class SimWorld
{
    /// <summary>
    /// These are the standard 32-bit FNV offset basis and prime. Changing either one changes every
    /// hash that ComputeHash produces.
    /// </summary>
    private const uint FnvOffsetBasis = 2166136261u;
    private const uint FnvPrime = 16777619u;

    /// <summary>
    /// Every field passed here is saved and also hashed through ComputeHash. A field left out here
    /// is lost on restore and is never compared between worlds.
    /// </summary>
    public SimWorldSnapshot CaptureSnapshot()
    {
        // The queue is copied in index order, so Restore rebuilds it in the same order and the
        // pending commands run in the sequence they would have run.
        var queued = new SimQueuedCommandSnapshot[_commandQueue.Count];
        for (var index = 0; index < queued.Length; index++)
        {
            queued[index] = _commandQueue[index].ToSnapshot();
        }

        // garrisonCounts is cloned so that later ticks writing to _garrisonCounts cannot change a
        // snapshot that was already taken.
        return new SimWorldSnapshot(
            tick: Tick,
            currentEraIndex: CurrentEraIndex,
            nextBuildingId: _nextBuildingId,
            nextJobId: _nextJobId,
            nextWalkerId: _nextWalkerId,
            nextTrainingJobId: _nextTrainingJobId,
            nextCitizenId: _nextCitizenId,
            nextCitizenToServe: _nextCitizenToServe,
            nextTradeRouteId: _nextTradeRouteId,
            nextTradeCaravanId: _nextTradeCaravanId,
            nextBattleEventId: _nextBattleEventId,
            nextExpeditionId: _nextExpeditionId,
            prngState: _prng.State,
            treasuryRaw: TreasuryCoins.Raw,
            incomeTaxRateRaw: _incomeTaxRate.Raw,
            birthCount: _birthCount,
            deathCount: _deathCount,
            immigrationCount: _immigrationCount,
            emigrationCount: _emigrationCount,
            appliedCommandCount: AppliedCommandCount,
            rejectedCommandCount: RejectedCommandCount,
            nextCommandSequence: _nextCommandSequence,
            nextRaidTick: _nextRaidTick,
            raidCount: _raidCount,
            lastRaidTick: _lastRaidTick,
            lastRaidHash: _lastRaidHash,
            lastRaidWinner: _lastRaidWinner,
            lastRaidAttackerLosses: _lastRaidAttackerLosses,
            lastRaidDefenderLosses: _lastRaidDefenderLosses,
            lastRaidLootedResources: _lastRaidLootedResources,
            lastRaidKilledCitizens: _lastRaidKilledCitizens,
            lastRaidDamagedBuildings: _lastRaidDamagedBuildings,
            economy: _economy.CaptureSnapshot(),
            garrisonCounts: (int[])_garrisonCounts.Clone(),
            roadTiles: _roadTiles.ToArray(),
            tradeArteryTiles: _tradeArteryTiles.ToArray(),
            tradeNations: CaptureTradeNationSnapshots(),
            tradeRoutes: CaptureTradeRouteSnapshots(),
            tradeCaravans: CaptureTradeCaravanSnapshots(),
            battleEvents: CaptureBattleEventSnapshots(),
            expeditions: CaptureExpeditionSnapshots(),
            hero: CaptureHeroSnapshot(_hero),
            queuedCommands: queued,
            buildings: CaptureBuildingSnapshots(),
            citizens: CaptureCitizenSnapshots(),
            logisticsJobs: CaptureLogisticsJobSnapshots(),
            serviceWalkers: CaptureServiceWalkerSnapshots(),
            unitTrainingJobs: CaptureUnitTrainingJobSnapshots(),
            heroRpgActive: _heroRpgActive,
            heroRoster: CaptureHeroRosterSnapshots(),
            heroInventory: _heroInventory.ToArray(),
            clearedHeroCamps: _clearedHeroCamps.ToArray(),
            possession: CapturePossessionSnapshot(),
            heroCraftJobs: CaptureHeroCraftJobSnapshots(),
            worldMapActive: _worldMapActive,
            nextWorldMissionId: _nextWorldMissionId,
            worldNodes: _worldNodes.ToArray(),
            worldRoutes: _worldRoutes.ToArray(),
            worldPois: _worldPois.ToArray(),
            worldHeroMissions: _worldHeroMissions.ToArray(),
            singularityVictoryAchieved: _singularityVictoryAchieved,
            singularityVictoryTick: _singularityVictoryTick,
            socialCoreActive: _socialCoreActive,
            nextAidMissionId: _nextAidMissionId,
            prestigeRating: _prestigeRating,
            aidMissions: CaptureAidMissionSnapshots(),
            cyberUpgrades: CaptureCyberUpgradeSnapshots(),
            allianceActive: _allianceActive,
            allianceId: _allianceId,
            allianceName: _allianceName,
            localAllianceRole: _localAllianceRole,
            allianceMemberLimit: _allianceMemberLimit,
            alliancePrestige: _alliancePrestige,
            allianceSeasonId: _allianceSeasonId,
            allianceSeasonName: _allianceSeasonName,
            allianceSeasonEndTick: _allianceSeasonEndTick,
            allianceClanRank: _allianceClanRank,
            alliancePlayerContribution: _alliancePlayerContribution,
            allianceMembers: CaptureAllianceMemberSnapshots(),
            jointWarContributions: CaptureJointWarContributionSnapshots(),
            jointWarResults: CaptureJointWarResultSnapshots(),
            allianceEvents: CaptureAllianceEventSnapshots(),
            highStakesOptIn: _highStakesOptIn,
            highStakesOptOutCooldownUntilTick: _highStakesOptOutCooldownUntilTick,
            isVassal: _isVassal,
            suzerainNodeId: _suzerainNodeId,
            tributePercent: _tributePercent,
            tributePaidRaw: _tributePaidRaw,
            rebellionStrength: _rebellionStrength,
            rebellionRequired: _rebellionRequired,
            rebellionDefeats: _rebellionDefeats,
            vassalShieldUntilTick: _vassalShieldUntilTick,
            capitalMigrated: _capitalMigrated,
            migratedTreasuryRaw: _migratedTreasuryRaw,
            vassals: CaptureVassalSnapshots(),
            vassalageEvents: CaptureVassalageEventSnapshots(),
            earthActive: _earthActive,
            earthCitizenshipCountryId: _earthCitizenshipCountryId,
            earthCapitalSquareId: _earthCapitalSquareId,
            earthVoiceWeight: _earthVoiceWeight,
            earthCitizenshipCooldownUntilTick: _earthCitizenshipCooldownUntilTick,
            earthCountryTaxRatePercent: _earthCountryTaxRatePercent,
            earthCountryTaxPaidRaw: _earthCountryTaxPaidRaw,
            earthLandPurchaseTotalRaw: _earthLandPurchaseTotalRaw,
            earthLandSaleReturnRaw: _earthLandSaleReturnRaw,
            earthSanctionsPenaltyRaw: _earthSanctionsPenaltyRaw,
            earthLands: CaptureEarthLandSnapshots(),
            earthCountries: CaptureEarthCountrySnapshots(),
            earthProposals: CaptureEarthProposalSnapshots(),
            earthWars: CaptureEarthWarSnapshots(),
            earthEvents: CaptureEarthEventSnapshots());
    }

    /// <summary>
    /// Replaces every part of the state, the command queue included: the target may already hold a
    /// whole script, and keeping it would run commands the snapshot had already applied. The
    /// balance becomes the catalog era the snapshot was in.
    /// </summary>
    public void Restore(SimWorldSnapshot snapshot)
    {
        // A null snapshot is refused before any field is touched.
        if (snapshot == null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        // The era lookup comes first, so an unknown era throws before Tick or any other state is
        // overwritten, and the world keeps its previous state.
        _balance = FindCatalogEra(snapshot.CurrentEraIndex)
            ?? throw new ArgumentException($"Era {snapshot.CurrentEraIndex} is not in this world's era catalog.", nameof(snapshot));
        Tick = snapshot.Tick;
        // The generator is rebuilt from its saved state, so the random draws after a restore
        // continue the exact sequence the captured world would have drawn.
        _prng = SimPrng.FromState(snapshot.PrngState);
        TreasuryCoins = new Fix(snapshot.TreasuryRaw);
        AppliedCommandCount = snapshot.AppliedCommandCount;
        RejectedCommandCount = snapshot.RejectedCommandCount;
        _nextCommandSequence = snapshot.NextCommandSequence;
        // The queue is cleared before it is refilled, so commands already queued in this world are
        // dropped rather than merged with the saved ones.
        _commandQueue.Clear();
        foreach (var queued in snapshot.QueuedCommands)
        {
            _commandQueue.Add(SimQueuedCommand.FromSnapshot(queued));
        }

        // These calls run after the core fields, the era balance and the queue are already in
        // place. Each one reads only the parts of the snapshot that its subsystem owns.
        RestoreBuildings(snapshot);
        RestoreProduction(snapshot);
        RestoreCitizens(snapshot);
        RestoreMilitary(snapshot);
        RestoreTrade(snapshot);
        RestoreEras(snapshot);
        RestoreHeroes(snapshot);
        RestoreWorldMap(snapshot);
        RestoreAlliance(snapshot);
    }

    /// <summary>
    /// FNV-1a over the saved bytes, so everything that the hash covers also survives a save and a
    /// restore, and two worlds with the same hash restore to the same state.
    /// </summary>
    public uint ComputeHash()
    {
        // The hash starts from the offset basis. Each serialized value is XORed in and the result
        // is multiplied by the prime. This is FNV-1a, which is sensitive to order, so the same
        // values in a different order give a different hash.
        var hash = FnvOffsetBasis;
        foreach (var value in SimWorldSnapshotCodec.Serialize(CaptureSnapshot()))
        {
            // unchecked lets the multiplication wrap modulo 2^32 instead of throwing when the
            // build checks arithmetic overflow.
            hash = unchecked((hash ^ value) * FnvPrime);
        }

        return hash;
    }

    /// <summary>
    /// A linear scan that returns the first catalog entry whose EraIndex matches, so a duplicate
    /// index resolves to its earlier entry. It returns null when nothing matches, and Restore turns
    /// that null into an ArgumentException.
    /// </summary>
    private EraOneBalance? FindCatalogEra(int eraIndex)
    {
        for (var index = 0; index < _eraCatalog.Length; index++)
        {
            if (_eraCatalog[index].EraIndex == eraIndex)
            {
                return _eraCatalog[index];
            }
        }

        return null;
    }
}
