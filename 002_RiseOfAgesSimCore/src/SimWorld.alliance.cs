namespace RiseOfAges.SimCore;

/// <summary>
/// Mirrors of the outside services: the alliance, high-stakes vassalage and the Earth campaign.
/// Their results reach the world only as the Alliance* and *Sync/*Result commands, so a replay of
/// the command log rebuilds the same state.
/// </summary>
public sealed partial class SimWorld
{
    private readonly List<SimAllianceMemberState> _allianceMembers = new List<SimAllianceMemberState>();
    private readonly List<SimJointWarContributionState> _jointWarContributions = new List<SimJointWarContributionState>();
    private readonly List<SimJointWarResultState> _jointWarResults = new List<SimJointWarResultState>();
    private readonly List<SimAllianceEventState> _allianceEvents = new List<SimAllianceEventState>();
    private readonly List<SimVassalRecordState> _vassals = new List<SimVassalRecordState>();
    private readonly List<SimVassalageEventState> _vassalageEvents = new List<SimVassalageEventState>();
    private readonly List<SimEarthLandState> _earthLands = new List<SimEarthLandState>();
    private readonly List<SimEarthCountryState> _earthCountries = new List<SimEarthCountryState>();
    private readonly List<SimEarthProposalState> _earthProposals = new List<SimEarthProposalState>();
    private readonly List<SimEarthWarState> _earthWars = new List<SimEarthWarState>();
    private readonly List<SimEarthEventState> _earthEvents = new List<SimEarthEventState>();
    private bool _allianceActive;
    private string _allianceId = string.Empty;
    private string _allianceName = string.Empty;
    private SimAllianceRole _localAllianceRole = SimAllianceRole.None;
    private int _allianceMemberLimit = 10;
    private int _alliancePrestige;
    private int _allianceSeasonId;
    private string _allianceSeasonName = string.Empty;
    private int _allianceSeasonEndTick;
    private int _allianceClanRank;
    private int _alliancePlayerContribution;
    private bool _highStakesOptIn;
    private int _highStakesOptOutCooldownUntilTick;
    private bool _isVassal;
    private string _suzerainNodeId = string.Empty;
    private int _tributePercent;
    private int _tributePaidRaw;
    private int _rebellionStrength;
    private int _rebellionRequired = 100;
    private int _rebellionDefeats;
    private int _vassalShieldUntilTick;
    private bool _capitalMigrated;
    private int _migratedTreasuryRaw;
    private bool _earthActive;
    private string _earthCitizenshipCountryId = string.Empty;
    private string _earthCapitalSquareId = string.Empty;
    private int _earthVoiceWeight;
    private int _earthCitizenshipCooldownUntilTick;
    private int _earthCountryTaxRatePercent;
    private int _earthCountryTaxPaidRaw;
    private int _earthLandPurchaseTotalRaw;
    private int _earthLandSaleReturnRaw;
    private int _earthSanctionsPenaltyRaw;

    public SimAllianceReadModel Alliance
    {
        get
        {
            // PENDING(issue 12)
            return new SimAllianceReadModel(false, string.Empty, string.Empty, string.Empty, SimAllianceRole.None, 0, 0, 0, string.Empty, 0, 0, 0, null, null, null, null);
        }
    }

    public SimVassalageReadModel Vassalage
    {
        get
        {
            // PENDING(issue 12)
            return new SimVassalageReadModel(false, 0, 0, SimVassalageStatus.Free, string.Empty, 0, 0, 0, 1, 0, 0, 0, false, 0, null, null);
        }
    }

    public SimEarthReadModel Earth
    {
        get
        {
            // PENDING(issue 12)
            return new SimEarthReadModel(false, 1, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, 0, null, null, null, null, null);
        }
    }

    private void TickAlliance()
    {
        // PENDING(issue 12)
    }

    private bool ApplyAllianceMembershipSync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyAllianceMemberSync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyAllianceTradeResult(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyAllianceAidResult(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyAllianceWarContribution(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyJointWarResult(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyAllianceSeasonSync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplySetHighStakesOptIn(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyCaptureWarResult(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyTributeResult(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyRebellionResult(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyRansomFreedom(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyCapitalMigrationResult(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyLandOwnershipSync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyCitizenshipSync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyCountryEconomySync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyVoteSync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyTaxSync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplySanctionSync(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private bool ApplyTerritoryWarResult(SimCommand command)
    {
        // PENDING(issue 12)
        return false;
    }

    private SimAllianceMemberSnapshot[] CaptureAllianceMemberSnapshots()
    {
        var snapshots = new SimAllianceMemberSnapshot[_allianceMembers.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _allianceMembers[index];
            snapshots[index] = new SimAllianceMemberSnapshot(s.NodeId, s.DisplayName, s.Role, s.EraIndex, s.PowerRating, s.Relation, s.Position, s.Online,
                s.CheckpointAgeTicks, s.PrimaryExport, s.PrimaryImport, s.SeasonContribution);
        }

        return snapshots;
    }

    private SimJointWarContributionSnapshot[] CaptureJointWarContributionSnapshots()
    {
        var snapshots = new SimJointWarContributionSnapshot[_jointWarContributions.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _jointWarContributions[index];
            snapshots[index] = new SimJointWarContributionSnapshot(s.WarId, s.UnitId, s.CommittedCount, s.Survivors, s.Resolved);
        }

        return snapshots;
    }

    private SimJointWarResultSnapshot[] CaptureJointWarResultSnapshots()
    {
        var snapshots = new SimJointWarResultSnapshot[_jointWarResults.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _jointWarResults[index];
            snapshots[index] = new SimJointWarResultSnapshot(s.WarId, s.TargetNodeId, s.Winner, s.BattleHash, s.Contributed, s.Survivors, s.LootCoins,
                s.RewardResource, s.RewardAmount, s.Prestige, s.ResolvedTick);
        }

        return snapshots;
    }

    private SimAllianceEventSnapshot[] CaptureAllianceEventSnapshots()
    {
        var snapshots = new SimAllianceEventSnapshot[_allianceEvents.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _allianceEvents[index];
            snapshots[index] = new SimAllianceEventSnapshot(s.Tick, s.Kind, s.Title, s.Detail);
        }

        return snapshots;
    }

    private SimVassalRecordSnapshot[] CaptureVassalSnapshots()
    {
        var snapshots = new SimVassalRecordSnapshot[_vassals.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _vassals[index];
            snapshots[index] = new SimVassalRecordSnapshot(s.NodeId, s.SuzerainNodeId, s.TributePercent, s.ShieldUntilTick, s.CapturedTick, s.TributePaidRaw,
                s.RebellionDefeats);
        }

        return snapshots;
    }

    private SimVassalageEventSnapshot[] CaptureVassalageEventSnapshots()
    {
        var snapshots = new SimVassalageEventSnapshot[_vassalageEvents.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _vassalageEvents[index];
            snapshots[index] = new SimVassalageEventSnapshot(s.Tick, s.Kind, s.NodeId, s.Title, s.Detail, s.BattleHash);
        }

        return snapshots;
    }

    private SimEarthLandSnapshot[] CaptureEarthLandSnapshots()
    {
        var snapshots = new SimEarthLandSnapshot[_earthLands.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _earthLands[index];
            snapshots[index] = new SimEarthLandSnapshot(s.SquareId, s.CountryId, s.PurchasePriceRaw, s.AcquiredTick, s.Owned, s.LastCompensationRaw);
        }

        return snapshots;
    }

    private SimEarthCountrySnapshot[] CaptureEarthCountrySnapshots()
    {
        var snapshots = new SimEarthCountrySnapshot[_earthCountries.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _earthCountries[index];
            snapshots[index] = new SimEarthCountrySnapshot(s.CountryId, s.DisplayName, s.Continent, s.CitizenCount, s.TotalPower, s.OwnedSquares, s.FreeSquares,
                s.AveragePriceRaw, s.TreasuryRaw, s.TaxRatePercent, s.GdpRaw, s.TradeBalanceRaw, s.MilitarySpendingRaw,
                s.EmbargoActive);
        }

        return snapshots;
    }

    private SimEarthProposalSnapshot[] CaptureEarthProposalSnapshots()
    {
        var snapshots = new SimEarthProposalSnapshot[_earthProposals.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _earthProposals[index];
            snapshots[index] = new SimEarthProposalSnapshot(s.ProposalId, s.Kind, s.SourceCountryId, s.TargetCountryId, s.CreatedTick, s.ClosesTick,
                s.QuorumWeight, s.YesWeight, s.NoWeight, s.Executed, s.Passed, s.Vetoed);
        }

        return snapshots;
    }

    private SimEarthWarSnapshot[] CaptureEarthWarSnapshots()
    {
        var snapshots = new SimEarthWarSnapshot[_earthWars.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _earthWars[index];
            snapshots[index] = new SimEarthWarSnapshot(s.WarId, s.SquareId, s.AttackerCountryId, s.DefenderCountryId, s.Winner, s.BattleHash,
                s.AttackerContribution, s.DefenderContribution, s.AttackerLosses, s.DefenderLosses, s.CompensationRaw,
                s.ResolvedTick, s.Status);
        }

        return snapshots;
    }

    private SimEarthEventSnapshot[] CaptureEarthEventSnapshots()
    {
        var snapshots = new SimEarthEventSnapshot[_earthEvents.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var s = _earthEvents[index];
            snapshots[index] = new SimEarthEventSnapshot(s.Tick, s.Kind, s.CountryId, s.Title, s.Detail, s.Hash);
        }

        return snapshots;
    }

    private void RestoreAlliance(SimWorldSnapshot snapshot)
    {
        _allianceActive = snapshot.AllianceActive;
        _allianceId = snapshot.AllianceId;
        _allianceName = snapshot.AllianceName;
        _localAllianceRole = snapshot.LocalAllianceRole;
        _allianceMemberLimit = snapshot.AllianceMemberLimit;
        _alliancePrestige = snapshot.AlliancePrestige;
        _allianceSeasonId = snapshot.AllianceSeasonId;
        _allianceSeasonName = snapshot.AllianceSeasonName;
        _allianceSeasonEndTick = snapshot.AllianceSeasonEndTick;
        _allianceClanRank = snapshot.AllianceClanRank;
        _alliancePlayerContribution = snapshot.AlliancePlayerContribution;
        _highStakesOptIn = snapshot.HighStakesOptIn;
        _highStakesOptOutCooldownUntilTick = snapshot.HighStakesOptOutCooldownUntilTick;
        _isVassal = snapshot.IsVassal;
        _suzerainNodeId = snapshot.SuzerainNodeId;
        _tributePercent = snapshot.TributePercent;
        _tributePaidRaw = snapshot.TributePaidRaw;
        _rebellionStrength = snapshot.RebellionStrength;
        _rebellionRequired = snapshot.RebellionRequired;
        _rebellionDefeats = snapshot.RebellionDefeats;
        _vassalShieldUntilTick = snapshot.VassalShieldUntilTick;
        _capitalMigrated = snapshot.CapitalMigrated;
        _migratedTreasuryRaw = snapshot.MigratedTreasuryRaw;
        _earthActive = snapshot.EarthActive;
        _earthCitizenshipCountryId = snapshot.EarthCitizenshipCountryId;
        _earthCapitalSquareId = snapshot.EarthCapitalSquareId;
        _earthVoiceWeight = snapshot.EarthVoiceWeight;
        _earthCitizenshipCooldownUntilTick = snapshot.EarthCitizenshipCooldownUntilTick;
        _earthCountryTaxRatePercent = snapshot.EarthCountryTaxRatePercent;
        _earthCountryTaxPaidRaw = snapshot.EarthCountryTaxPaidRaw;
        _earthLandPurchaseTotalRaw = snapshot.EarthLandPurchaseTotalRaw;
        _earthLandSaleReturnRaw = snapshot.EarthLandSaleReturnRaw;
        _earthSanctionsPenaltyRaw = snapshot.EarthSanctionsPenaltyRaw;
        _allianceMembers.Clear();
        foreach (var s in snapshot.AllianceMembers)
        {
            _allianceMembers.Add(new SimAllianceMemberState(s.NodeId, s.DisplayName, s.Role, s.EraIndex, s.PowerRating, s.Relation, s.Position, s.Online,
                s.CheckpointAgeTicks, s.PrimaryExport, s.PrimaryImport, s.SeasonContribution));
        }

        _jointWarContributions.Clear();
        foreach (var s in snapshot.JointWarContributions)
        {
            _jointWarContributions.Add(new SimJointWarContributionState(s.WarId, s.UnitId, s.CommittedCount, s.Survivors, s.Resolved));
        }

        _jointWarResults.Clear();
        foreach (var s in snapshot.JointWarResults)
        {
            _jointWarResults.Add(new SimJointWarResultState(s.WarId, s.TargetNodeId, s.Winner, s.BattleHash, s.Contributed, s.Survivors, s.LootCoins,
                s.RewardResource, s.RewardAmount, s.Prestige, s.ResolvedTick));
        }

        _allianceEvents.Clear();
        foreach (var s in snapshot.AllianceEvents)
        {
            _allianceEvents.Add(new SimAllianceEventState(s.Tick, s.Kind, s.Title, s.Detail));
        }

        _vassals.Clear();
        foreach (var s in snapshot.Vassals)
        {
            _vassals.Add(new SimVassalRecordState(s.NodeId, s.SuzerainNodeId, s.TributePercent, s.ShieldUntilTick, s.CapturedTick, s.TributePaidRaw,
                s.RebellionDefeats));
        }

        _vassalageEvents.Clear();
        foreach (var s in snapshot.VassalageEvents)
        {
            _vassalageEvents.Add(new SimVassalageEventState(s.Tick, s.Kind, s.NodeId, s.Title, s.Detail, s.BattleHash));
        }

        _earthLands.Clear();
        foreach (var s in snapshot.EarthLands)
        {
            _earthLands.Add(new SimEarthLandState(s.SquareId, s.CountryId, s.PurchasePriceRaw, s.AcquiredTick, s.Owned, s.LastCompensationRaw));
        }

        _earthCountries.Clear();
        foreach (var s in snapshot.EarthCountries)
        {
            _earthCountries.Add(new SimEarthCountryState(s.CountryId, s.DisplayName, s.Continent, s.CitizenCount, s.TotalPower, s.OwnedSquares, s.FreeSquares,
                s.AveragePriceRaw, s.TreasuryRaw, s.TaxRatePercent, s.GdpRaw, s.TradeBalanceRaw, s.MilitarySpendingRaw,
                s.EmbargoActive));
        }

        _earthProposals.Clear();
        foreach (var s in snapshot.EarthProposals)
        {
            _earthProposals.Add(new SimEarthProposalState(s.ProposalId, s.Kind, s.SourceCountryId, s.TargetCountryId, s.CreatedTick, s.ClosesTick,
                s.QuorumWeight, s.YesWeight, s.NoWeight, s.Executed, s.Passed, s.Vetoed));
        }

        _earthWars.Clear();
        foreach (var s in snapshot.EarthWars)
        {
            _earthWars.Add(new SimEarthWarState(s.WarId, s.SquareId, s.AttackerCountryId, s.DefenderCountryId, s.Winner, s.BattleHash,
                s.AttackerContribution, s.DefenderContribution, s.AttackerLosses, s.DefenderLosses, s.CompensationRaw,
                s.ResolvedTick, s.Status));
        }

        _earthEvents.Clear();
        foreach (var s in snapshot.EarthEvents)
        {
            _earthEvents.Add(new SimEarthEventState(s.Tick, s.Kind, s.CountryId, s.Title, s.Detail, s.Hash));
        }
    }
}
