/*
 * Mirrors this city's standing in an alliance, in high-stakes vassalage and in the Earth campaign,
 * and changes it only through Apply* handlers that take a SimCommand and return whether the result
 * was accepted. Each handler reads the generic SimCommand fields (NationId, UnitId, Level, Count,
 * BuildingId, Position, EndPosition, TaxRate, RouteId, CaravanCount) with a meaning of its own.
 * Its checks come before any change, with a Try* spend or garrison removal as the last check. An
 * accepted result appends a tick-stamped event to the matching log. TickAlliance is the only
 * clock-driven step, the read-model properties copy the state outward, and the Capture*Snapshots
 * methods and RestoreAlliance save and rebuild it field for field.
 */
namespace RiseOfAges.SimCore;

/// <summary>
/// Mirrors of the outside services: the alliance, high-stakes vassalage and the Earth campaign.
/// Their results reach the world only as the Alliance* and *Sync/*Result commands, so a replay of
/// the command log rebuilds the same state.
/// </summary>
public sealed partial class SimWorld
{
    /// <summary>
    /// Alliance lists: the roster never holds this city, contributions stay listed after they
    /// resolve, and one result per war id closes that war to later contributions and results.
    /// </summary>
    private readonly List<SimAllianceMemberState> _allianceMembers = new List<SimAllianceMemberState>();
    private readonly List<SimJointWarContributionState> _jointWarContributions = new List<SimJointWarContributionState>();
    private readonly List<SimJointWarResultState> _jointWarResults = new List<SimJointWarResultState>();
    private readonly List<SimAllianceEventState> _allianceEvents = new List<SimAllianceEventState>();
    /// <summary>
    /// Records exist only for cities this city holds; this city's own vassalage lives in the scalar
    /// fields below, not in this list.
    /// </summary>
    private readonly List<SimVassalRecordState> _vassals = new List<SimVassalRecordState>();
    private readonly List<SimVassalageEventState> _vassalageEvents = new List<SimVassalageEventState>();
    /// <summary>
    /// Earth records are keyed by square, country, proposal and war id strings and found by linear
    /// scans in the Find* helpers.
    /// </summary>
    private readonly List<SimEarthLandState> _earthLands = new List<SimEarthLandState>();
    private readonly List<SimEarthCountryState> _earthCountries = new List<SimEarthCountryState>();
    private readonly List<SimEarthProposalState> _earthProposals = new List<SimEarthProposalState>();
    /// <summary>
    /// Holds both the open Gathering wars that passed declarations open and the Resolved battle
    /// records; FindOpenEarthWar sees only the former.
    /// </summary>
    private readonly List<SimEarthWarState> _earthWars = new List<SimEarthWarState>();
    private readonly List<SimEarthEventState> _earthEvents = new List<SimEarthEventState>();
    private bool _allianceActive;
    private string _allianceId = string.Empty;
    private string _allianceName = string.Empty;
    private SimAllianceRole _localAllianceRole = SimAllianceRole.None;
    /// <summary>
    /// The limit counts this city as one of the places, so with the default of 10
    /// ApplyAllianceMemberSync admits at most nine other members.
    /// </summary>
    private int _allianceMemberLimit = 10;
    private int _alliancePrestige;
    private int _allianceSeasonId;
    private string _allianceSeasonName = string.Empty;
    private int _allianceSeasonEndTick;
    private int _allianceClanRank;
    private int _alliancePlayerContribution;
    private bool _highStakesOptIn;
    /// <summary>
    /// Opting out is refused while Tick is below this value; opting in sets it, and opting out
    /// leaves it as it was.
    /// </summary>
    private int _highStakesOptOutCooldownUntilTick;
    private bool _isVassal;
    /// <summary>
    /// Empty when free; tribute export, rebellion and ransom are accepted only from the node stored
    /// here.
    /// </summary>
    private string _suzerainNodeId = string.Empty;
    private int _tributePercent;
    /// <summary>
    /// Running total of Fix raw units paid as tribute; release from a suzerain keeps it.
    /// </summary>
    private int _tributePaidRaw;
    private int _rebellionStrength;
    /// <summary>
    /// Strength a won rebellion must report; apart from RestoreAlliance, the code here never
    /// changes it from 100.
    /// </summary>
    private int _rebellionRequired = 100;
    private int _rebellionDefeats;
    /// <summary>
    /// While Tick is below this value, a capture result from a different suzerain is refused.
    /// </summary>
    private int _vassalShieldUntilTick;
    /// <summary>
    /// Set by a capital migration and left set by ReleaseFromSuzerain, so the migrating status
    /// keeps showing while the city is neither vassal nor suzerain.
    /// </summary>
    private bool _capitalMigrated;
    private int _migratedTreasuryRaw;
    private bool _earthActive;
    private string _earthCitizenshipCountryId = string.Empty;
    private string _earthCapitalSquareId = string.Empty;
    private int _earthVoiceWeight;
    private int _earthCitizenshipCooldownUntilTick;
    private int _earthCountryTaxRatePercent;
    /// <summary>
    /// The *Raw totals are Fix raw values summed under checked arithmetic, so an overflow throws
    /// instead of wrapping.
    /// </summary>
    private int _earthCountryTaxPaidRaw;
    private int _earthLandPurchaseTotalRaw;
    private int _earthLandSaleReturnRaw;
    private int _earthSanctionsPenaltyRaw;

    /// <summary>
    /// The servers name the local city "city" in every result (a capture of "city" is a capture of
    /// this world), so the alliance roster never lists it among the other members.
    /// </summary>
    private const string AllianceLocalPlayerId = CityNodeId;

    /// <summary>
    /// High stakes open with the fourth era, as the opt-in panel tells the player; the alliance
    /// itself is the server's to gate (its minimum era is 3), so the world mirrors it at any era.
    /// </summary>
    private const int HighStakesOptInEra = 4;

    /// <summary>
    /// Every read builds a new read model and new arrays from the lists, so callers get copies of
    /// the current state and the copy is paid on each access.
    /// </summary>
    public SimAllianceReadModel Alliance =>
        new SimAllianceReadModel(
            _allianceActive,
            _allianceId,
            _allianceName,
            AllianceLocalPlayerId,
            _localAllianceRole,
            _allianceMemberLimit,
            _alliancePrestige,
            _allianceSeasonId,
            _allianceSeasonName,
            _allianceSeasonEndTick,
            _allianceClanRank,
            _alliancePlayerContribution,
            _allianceMembers.Select(s => new SimAllianceMemberReadModel(s)).ToArray(),
            _jointWarContributions.Select(s => new SimJointWarContributionReadModel(s)).ToArray(),
            _jointWarResults.Select(s => new SimJointWarResultReadModel(s)).ToArray(),
            _allianceEvents.Select(s => new SimAllianceEventReadModel(s)).ToArray());

    /// <summary>
    /// Status and the vassal cap are derived at read time, so they follow the current era and lists
    /// without stored fields of their own.
    /// </summary>
    public SimVassalageReadModel Vassalage =>
        new SimVassalageReadModel(
            _highStakesOptIn,
            HighStakesOptInEra,
            _highStakesOptOutCooldownUntilTick,
            GetVassalageStatus(),
            _suzerainNodeId,
            _tributePercent,
            _tributePaidRaw,
            _rebellionStrength,
            _rebellionRequired,
            _rebellionDefeats,
            _vassalShieldUntilTick,
            GetMaxVassals(),
            _capitalMigrated,
            _migratedTreasuryRaw,
            _vassals.Select(s => new SimVassalRecordReadModel(s)).ToArray(),
            _vassalageEvents.Select(s => new SimVassalageEventReadModel(s)).ToArray());

    /// <summary>
    /// The Earth campaign is the game after the last era, so it opens with the catalog's final era.
    /// </summary>
    public SimEarthReadModel Earth =>
        new SimEarthReadModel(
            _earthActive,
            _eraCatalog.Max(era => era.EraIndex),
            _earthCitizenshipCountryId,
            _earthCapitalSquareId,
            _earthVoiceWeight,
            _earthCitizenshipCooldownUntilTick,
            _earthCountryTaxRatePercent,
            _earthCountryTaxPaidRaw,
            _earthLandPurchaseTotalRaw,
            _earthLandSaleReturnRaw,
            _earthSanctionsPenaltyRaw,
            _earthLands.Select(s => new SimEarthLandReadModel(s)).ToArray(),
            _earthCountries.Select(s => new SimEarthCountryReadModel(s)).ToArray(),
            _earthProposals.Select(s => new SimEarthProposalReadModel(s)).ToArray(),
            _earthWars.Select(s => new SimEarthWarReadModel(s)).ToArray(),
            _earthEvents.Select(s => new SimEarthEventReadModel(s)).ToArray());

    /// <summary>
    /// A vassal is first of all a vassal; a city holding others is their suzerain; a city that
    /// fled to a new capital shows the move until it holds vassals again.
    /// </summary>
    private SimVassalageStatus GetVassalageStatus()
    {
        // Vassal wins over every other status, even for a city that still has vassal records of
        // its own.
        if (_isVassal)
        {
            return SimVassalageStatus.Vassal;
        }

        if (_vassals.Count > 0)
        {
            return SimVassalageStatus.Suzerain;
        }

        // A migrated city with no vassals reads CapitalMigrating, because release from the
        // suzerain leaves the migration flag set.
        return _capitalMigrated ? SimVassalageStatus.CapitalMigrating : SimVassalageStatus.Free;
    }

    /// <summary>
    /// One vassal at the opt-in era and one more for each later era; a city that wins a capture
    /// before that era (the server's call) may still hold the one.
    /// </summary>
    private int GetMaxVassals()
    {
        // Era 4 gives 1, era 6 gives 6 - 4 + 1 = 3, and era 2 gives -1, which the Math.Max lifts
        // to 1.
        return Math.Max(1, CurrentEraIndex - HighStakesOptInEra + 1);
    }

    /// <summary>
    /// Server results carry no clock of their own: the season ends and open votes close here, by
    /// the world's tick, so a replay closes them at the same step.
    /// </summary>
    private void TickAlliance()
    {
        // Equality, not greater-or-equal, so the season end is logged once and only when the world
        // steps through that exact tick in an alliance; the season fields stay until the next
        // season sync.
        if (_allianceActive && Tick == _allianceSeasonEndTick)
        {
            AddAllianceEvent(SimAllianceEventKind.Season, "Сезон завершён: " + _allianceSeasonName,
                $"место #{_allianceClanRank}, вклад {_alliancePlayerContribution}, престиж {_alliancePrestige}");
        }

        // Proposals close in list order, and a closing may open or resolve a war before the next
        // proposal is checked, so a declaration and a peace for the same pair closing together
        // depend on that order.
        for (var index = 0; index < _earthProposals.Count; index++)
        {
            var proposal = _earthProposals[index];
            // Executed proposals are skipped, so each vote closes once; ApplyVoteSync may already
            // have closed it from the server's result.
            if (proposal.Executed || Tick < proposal.ClosesTick)
            {
                continue;
            }

            // Quorum 100 with yes 60 and no 50 gives cast 110 and passes; yes 55 and no 55 reach
            // quorum but fail on the tie, since yes must strictly outweigh no.
            var cast = checked(proposal.YesWeight + proposal.NoWeight);
            proposal.Execute(cast >= proposal.QuorumWeight && proposal.YesWeight > proposal.NoWeight);
            // ApplyEarthProposalOutcome reads Passed, so it has to run after Execute.
            ApplyEarthProposalOutcome(proposal);
            AddEarthEvent(SimEarthEventKind.Vote, proposal.SourceCountryId, "Голосование закрыто: " + proposal.ProposalId,
                proposal.Passed ? "принято" : "не принято", 0);
        }
    }

    /// <summary>
    /// Joining another alliance drops the old roster; the member limit counts this city too, so it
    /// must leave room for the members already synced.
    /// </summary>
    private bool ApplyAllianceMembershipSync(SimCommand command)
    {
        // Count carries the local role, NationId the alliance id, UnitId the display name, Level
        // the member limit and BuildingId the prestige.
        var role = (SimAllianceRole)command.Count;
        // Re-syncing the same alliance keeps the roster, so the limit must exceed the members
        // already listed: 9 members accept a limit of 10 but refuse a limit of 9.
        var sameAlliance = _allianceActive && _allianceId == command.NationId;
        var members = sameAlliance ? _allianceMembers.Count : 0;
        // Enum.IsDefined rejects numbers outside SimAllianceRole, and None is refused, so an
        // accepted sync always leaves a defined role other than None.
        if (role == SimAllianceRole.None || !Enum.IsDefined(role) || command.Level <= members)
        {
            return false;
        }

        // Switching alliance, or joining from none, drops the old members only; contributions,
        // results and events stay.
        if (!sameAlliance)
        {
            _allianceMembers.Clear();
        }

        _allianceActive = true;
        _allianceId = command.NationId;
        // An empty name falls back to the alliance id, so the event title is never blank.
        _allianceName = command.UnitId.Length > 0 ? command.UnitId : command.NationId;
        _localAllianceRole = role;
        _allianceMemberLimit = command.Level;
        // Negative prestige from the command is clamped to zero.
        _alliancePrestige = Math.Max(0, command.BuildingId);
        AddAllianceEvent(SimAllianceEventKind.Sync, "Альянс " + _allianceName, $"роль {role}, мест {_allianceMemberLimit}, престиж {_alliancePrestige}");
        return true;
    }

    /// <summary>
    /// CaravanCount packs contribution × 10 + role. A new member needs a free place beside this
    /// city; a known one is re-synced in place.
    /// </summary>
    private bool ApplyAllianceMemberSync(SimCommand command)
    {
        // CaravanCount 1253 gives role 3 and contribution 125.
        var role = (SimAllianceRole)(command.CaravanCount % 10);
        var member = FindAllianceMember(command.NationId);
        // The local id is refused so the roster never lists this city twice; a new member needs
        // Count + 1 below the limit, so limit 10 with 8 members admits a ninth and with 9 refuses.
        if (!_allianceActive
            || command.NationId == AllianceLocalPlayerId
            || role == SimAllianceRole.None
            || !Enum.IsDefined(role)
            || (member == null && _allianceMembers.Count + 1 >= _allianceMemberLimit))
        {
            return false;
        }

        // EndPosition.X 1 means online; Level, BuildingId and Count fill era, power and relation,
        // and EndPosition.Y, Resource and RouteId fill checkpoint age, export and import, in the
        // constructor's order.
        var online = command.EndPosition.X == 1;
        var contribution = command.CaravanCount / 10;
        var import = (ResourceId)command.RouteId;
        // A known member is updated in place, keeping its list position; only new ids face the
        // room check above.
        if (member == null)
        {
            member = new SimAllianceMemberState(command.NationId, command.UnitId, role, command.Level, command.BuildingId, command.Count,
                command.Position, online, command.EndPosition.Y, command.Resource, import, contribution);
            _allianceMembers.Add(member);
        }
        else
        {
            member.Sync(command.UnitId, role, command.Level, command.BuildingId, command.Count, command.Position, online, command.EndPosition.Y,
                command.Resource, import, contribution);
        }

        AddAllianceEvent(SimAllianceEventKind.Sync, member.DisplayName + " в альянсе", $"роль {role}, эпоха {member.EraIndex}, сила {member.PowerRating}");
        return true;
    }

    /// <summary>
    /// Export ships the goods from storage and is paid; import pays and needs room for the goods.
    /// Both check first, so a failed settlement leaves goods and coins untouched.
    /// </summary>
    private bool ApplyAllianceTradeResult(SimCommand command)
    {
        // TaxRate is the Fix coin amount; a negative price, a zero or negative quantity and a
        // partner missing from the roster are refused.
        var coins = command.TaxRate;
        if (!_allianceActive || FindAllianceMember(command.NationId) == null || command.Count <= 0 || coins < Fix.Zero)
        {
            return false;
        }

        if (command.TradeDirection == TradeDirection.Export)
        {
            // Goods leave storage before coins are credited; if storage lacks them, the method
            // returns before any change.
            if (!TryTakeStoredGoods(command.Resource, command.Count))
            {
                return false;
            }

            AddCoins(coins);
        }
        else
        {
            // The || short-circuits, so coins are spent only when room exists, and the goods go in
            // only after the spend succeeds.
            if (GetStorageRoom(command.Resource) < command.Count || !TrySpendCoins(coins))
            {
                return false;
            }

            AddStoredGoods(command.Resource, command.Count);
        }

        // The event records the direction, the resource's CSV id, the quantity and the coin
        // amount.
        AddAllianceEvent(SimAllianceEventKind.Trade, "Обмен с " + command.NationId, $"{command.TradeDirection} {ResourceIds.ToCsvId(command.Resource)} ×{command.Count} за {coins}");
        return true;
    }

    /// <summary>
    /// Closes the aid squad still standing at the member's city (the member's own server fought
    /// there): the survivors come home at once, the reward and prestige are credited.
    /// </summary>
    private bool ApplyAllianceAidResult(SimCommand command)
    {
        // NationId names the defended member, which must be on the roster and is matched against
        // the mission's NodeId.
        if (!_allianceActive || FindAllianceMember(command.NationId) == null)
        {
            return false;
        }

        SimAidMission? mission = null;
        // Takes the first matching mission in list order, so with two open missions to the same
        // member the one listed first is closed.
        for (var index = 0; index < _aidMissions.Count && mission == null; index++)
        {
            var candidate = _aidMissions[index];
            // Missions past ReadyForBattle are skipped, so a repeated result finds no mission and
            // is refused.
            if (candidate.Kind == SimAidMissionKind.PlayerDefendsNeighbor
                && candidate.NodeId == command.NationId
                && (candidate.Stage == SimAidMissionStage.TravelingOut || candidate.Stage == SimAidMissionStage.ReadyForBattle))
            {
                mission = candidate;
            }
        }

        if (mission == null)
        {
            return false;
        }

        // Level 1 is success; the reported survivors in Count are capped at the squad size, so a
        // squad of 20 with 25 reported brings back 20.
        var success = command.Level == 1;
        var survivors = Math.Min(mission.Count, command.Count);
        // The reward in BuildingId is paid only on success, but the prestige in RouteId is added
        // either way.
        var reward = success ? command.BuildingId : 0;
        // BeginReturn records outcome and reward, and Complete right after ends the mission in the
        // same step, so no travel stage follows.
        mission.BeginReturn(Tick, 0, survivors, success, reward);
        mission.Complete();
        AddGarrisonUnits(mission.UnitId, survivors);
        AddStoredGoods(command.Resource, reward);
        AddAlliancePrestige(command.RouteId);
        AddAllianceEvent(SimAllianceEventKind.Aid, (success ? "Помощь удалась: " : "Помощь не удалась: ") + command.NationId,
            $"вернулось {survivors}/{mission.Count}, награда {ResourceIds.ToCsvId(command.Resource)} ×{reward}, престиж +{command.RouteId}");
        return true;
    }

    /// <summary>
    /// The troops leave the garrison when committed and wait for the war's result; a war already
    /// resolved takes no more.
    /// </summary>
    private bool ApplyAllianceWarContribution(SimCommand command)
    {
        // TryRemoveGarrisonUnits is the last check, so troops leave the garrison only once the
        // alliance and open-war checks have passed.
        if (!_allianceActive || FindJointWarResult(command.NationId) != null || !TryRemoveGarrisonUnits(command.UnitId, command.Count))
        {
            return false;
        }

        // Each commitment is a separate entry with zero survivors and unresolved; several
        // commitments to one war are settled in this order.
        _jointWarContributions.Add(new SimJointWarContributionState(command.NationId, command.UnitId, command.Count, 0, false));
        AddAllianceEvent(SimAllianceEventKind.JointWar, "Вклад в войну " + command.NationId, $"{command.UnitId} ×{command.Count}");
        return true;
    }

    /// <summary>
    /// Only a war this city sent troops to resolves here. The reported survivors fill the city's
    /// open contributions in the order they were committed and go back to the garrison.
    /// </summary>
    private bool ApplyJointWarResult(SimCommand command)
    {
        // Level is the winner and must be a defined BattleWinner; the war must still have an open
        // contribution from this city and no recorded result.
        var winner = (BattleWinner)command.Level;
        if (!_allianceActive || !Enum.IsDefined(winner) || FindJointWarResult(command.NationId) != null
            || !_jointWarContributions.Any(c => c.WarId == command.NationId && !c.Resolved))
        {
            return false;
        }

        // Commitments of 5 and then 3 with 6 survivors reported return 5 and 1, and the second
        // entry records 1 survivor.
        var remaining = command.Count;
        for (var index = 0; index < _jointWarContributions.Count; index++)
        {
            var contribution = _jointWarContributions[index];
            if (contribution.WarId != command.NationId || contribution.Resolved)
            {
                continue;
            }

            // Reported survivors beyond the committed troops are never added: 5 committed and 8
            // reported return 5 and leave 3 in remaining.
            var back = Math.Min(contribution.CommittedCount, remaining);
            contribution.Resolve(back);
            AddGarrisonUnits(contribution.UnitId, back);
            remaining -= back;
        }

        // Position.Y is coin loot in whole coins through Fix.FromInt, EndPosition.X the reward
        // goods of Resource, EndPosition.Y the prestige.
        var loot = command.Position.Y;
        var reward = command.EndPosition.X;
        var prestige = command.EndPosition.Y;
        AddCoins(Fix.FromInt(loot));
        AddStoredGoods(command.Resource, reward);
        AddAlliancePrestige(prestige);
        // Once recorded, the result blocks later contributions and results for this war id;
        // Contributed comes from Position.X, and the survivors are the troops actually returned.
        _jointWarResults.Add(new SimJointWarResultState(command.NationId, command.UnitId, winner, unchecked((uint)command.BuildingId), command.Position.X,
            command.Count - remaining, loot, command.Resource, reward, prestige, Tick));
        AddAllianceEvent(SimAllianceEventKind.JointWar, "Совместная война против " + command.UnitId,
            $"победитель {winner}, вернулось {command.Count - remaining}, добыча {loot}, престиж +{prestige}");
        return true;
    }

    /// <summary>
    /// The standing of the running season; a season never goes back to an older one.
    /// </summary>
    private bool ApplyAllianceSeasonSync(SimCommand command)
    {
        // An equal id re-syncs the running season; only a lower id is refused.
        if (!_allianceActive || command.Level < _allianceSeasonId)
        {
            return false;
        }

        // NationId is the season name, BuildingId the end tick that TickAlliance watches, Count
        // the clan rank; Position.X replaces prestige outright, where AddAlliancePrestige adds to
        // it.
        _allianceSeasonId = command.Level;
        _allianceSeasonName = command.NationId;
        _allianceSeasonEndTick = command.BuildingId;
        _allianceClanRank = command.Count;
        _alliancePrestige = command.Position.X;
        _alliancePlayerContribution = command.Position.Y;
        AddAllianceEvent(SimAllianceEventKind.Season, _allianceSeasonName,
            $"место #{_allianceClanRank}, вклад {_alliancePlayerContribution}, престиж {_alliancePrestige}");
        return true;
    }

    /// <summary>
    /// The player's own choice, so the world checks it: in from the opt-in era, out only after
    /// the cooldown that the opt-in set.
    /// </summary>
    private bool ApplySetHighStakesOptIn(SimCommand command)
    {
        // Level 1 asks to opt in; asking for the state already held is refused, so every accepted
        // command is a real switch.
        var enable = command.Level == 1;
        if (enable == _highStakesOptIn
            || (enable && CurrentEraIndex < HighStakesOptInEra)
            || (!enable && Tick < _highStakesOptOutCooldownUntilTick))
        {
            return false;
        }

        _highStakesOptIn = enable;
        if (enable)
        {
            // BuildingId gives the cooldown end, lifted to the current tick if it lies earlier.
            _highStakesOptOutCooldownUntilTick = Math.Max(Tick, command.BuildingId);
        }

        AddVassalageEvent(SimVassalageEventKind.OptIn, AllianceLocalPlayerId, enable ? "Высокие ставки включены" : "Высокие ставки выключены",
            enable ? $"выход не раньше тика {_highStakesOptOutCooldownUntilTick}" : string.Empty, 0);
        return true;
    }

    /// <summary>
    /// Exactly one side is this city. A lost capture is only logged. A vassal under its shield
    /// cannot be taken by another suzerain, and a suzerain holds no more vassals than its era
    /// allows.
    /// </summary>
    private bool ApplyCaptureWarResult(SimCommand command)
    {
        // NationId is the suzerain side, UnitId the vassal side, and the BuildingId bits are kept
        // as the battle hash.
        var winner = (BattleWinner)command.Level;
        var suzerain = command.NationId;
        var vassal = command.UnitId;
        var hash = unchecked((uint)command.BuildingId);
        // Comparing the two tests rejects a result that names this city on both sides or on
        // neither.
        if (!Enum.IsDefined(winner) || (vassal == AllianceLocalPlayerId) == (suzerain == AllianceLocalPlayerId))
        {
            return false;
        }

        var captured = winner == BattleWinner.Attacker;
        if (vassal == AllianceLocalPlayerId)
        {
            // Under the shield, even a failed capture by another suzerain is refused outright
            // rather than logged.
            if (_isVassal && _suzerainNodeId != suzerain && Tick < _vassalShieldUntilTick)
            {
                return false;
            }

            if (captured)
            {
                // A new suzerain resets rebellion strength and defeats; a recapture by the same
                // suzerain keeps them.
                if (!_isVassal || _suzerainNodeId != suzerain)
                {
                    _rebellionStrength = 0;
                    _rebellionDefeats = 0;
                }

                _isVassal = true;
                _suzerainNodeId = suzerain;
                // Position.X is the tribute percent and Position.Y the shield end tick.
                _tributePercent = command.Position.X;
                _vassalShieldUntilTick = command.Position.Y;
            }

            AddVassalageEvent(SimVassalageEventKind.Capture, suzerain, captured ? "Город захвачен: " + suzerain : "Захват отбит: " + suzerain,
                captured ? $"дань {_tributePercent}%, щит до тика {_vassalShieldUntilTick}" : string.Empty, hash);
            return true;
        }

        // From here this city is the suzerain side; a failed capture returns true with only an
        // event.
        var record = FindVassal(vassal);
        // The cap applies only to new vassals: at era 5 (cap 2) with two held a third is refused,
        // but recapturing one already listed still updates its record.
        if (captured && record == null && _vassals.Count >= GetMaxVassals())
        {
            return false;
        }

        if (captured && record == null)
        {
            _vassals.Add(new SimVassalRecordState(vassal, AllianceLocalPlayerId, command.Position.X, command.Position.Y, Tick, 0, 0));
        }
        else if (captured)
        {
            record!.Capture(AllianceLocalPlayerId, command.Position.X, command.Position.Y);
        }

        AddVassalageEvent(SimVassalageEventKind.Capture, vassal, captured ? "Новый вассал: " + vassal : "Захват не удался: " + vassal,
            captured ? $"дань {command.Position.X}%" : string.Empty, hash);
        return true;
    }

    /// <summary>
    /// Export is tribute this vassal pays its suzerain, taken by force (it may overdraw the
    /// treasury); import is tribute a vassal of this city pays in.
    /// </summary>
    private bool ApplyTributeResult(SimCommand command)
    {
        // TaxRate is the amount; the checked cast throws if its raw value does not fit an int,
        // before any change.
        var amount = command.TaxRate;
        var raw = checked((int)amount.Raw);
        // Export: only the current suzerain may collect, and Count replaces the stored tribute
        // percent.
        if (command.TradeDirection == TradeDirection.Export)
        {
            if (!_isVassal || command.NationId != _suzerainNodeId)
            {
                return false;
            }

            // Coins are subtracted with no balance check.
            AddCoins(-amount);
            _tributePaidRaw = checked(_tributePaidRaw + raw);
            _tributePercent = command.Count;
            AddVassalageEvent(SimVassalageEventKind.Tribute, command.NationId, "Дань уплачена: " + command.NationId, $"{amount} ({command.Count}%)", 0);
            return true;
        }

        // Import: the payer must have a vassal record here; the coins are credited and added to
        // that record's tribute total.
        var record = FindVassal(command.NationId);
        if (record == null)
        {
            return false;
        }

        AddCoins(amount);
        record.AddTribute(raw);
        AddVassalageEvent(SimVassalageEventKind.Tribute, command.NationId, "Дань получена: " + command.NationId, $"{amount} ({command.Count}%)", 0);
        return true;
    }

    /// <summary>
    /// The city rebels as the attacker; it wins only at the strength its freedom requires, and a
    /// win frees it.
    /// </summary>
    private bool ApplyRebellionResult(SimCommand command)
    {
        // This city is the attacker, so Attacker means the rebellion won. With 100 required, a win
        // reported at strength 80 is refused, while a loss at 80 is accepted.
        var winner = (BattleWinner)command.Level;
        var won = winner == BattleWinner.Attacker;
        if (!Enum.IsDefined(winner) || !_isVassal || command.NationId != _suzerainNodeId || (won && command.Position.X < _rebellionRequired))
        {
            return false;
        }

        // Strength and defeats are the server's totals and are copied, not added.
        _rebellionStrength = command.Position.X;
        _rebellionDefeats = command.Position.Y;
        if (won)
        {
            // Release runs after the copy, so a won rebellion ends with strength 0 and its defeat
            // count kept; the event below still shows the reported strength.
            ReleaseFromSuzerain();
        }

        AddVassalageEvent(SimVassalageEventKind.Rebellion, command.NationId, won ? "Восстание победило" : "Восстание подавлено",
            $"сила {command.Position.X}/{_rebellionRequired}, поражений {command.Position.Y}", unchecked((uint)command.BuildingId));
        return true;
    }

    /// <summary>
    /// Buys freedom from the current suzerain at the TaxRate price; when TrySpendCoins refuses, the
    /// method returns before any change.
    /// </summary>
    private bool ApplyRansomFreedom(SimCommand command)
    {
        if (!_isVassal || command.NationId != _suzerainNodeId || !TrySpendCoins(command.TaxRate))
        {
            return false;
        }

        ReleaseFromSuzerain();
        AddVassalageEvent(SimVassalageEventKind.Ransom, command.NationId, "Свобода выкуплена у " + command.NationId, command.TaxRate.ToString(), 0);
        return true;
    }

    /// <summary>
    /// The emergency exit of a vassal: the capital moves away from its suzerain and only the
    /// migrated part of the treasury arrives; the rest stays in the old city.
    /// </summary>
    private bool ApplyCapitalMigrationResult(SimCommand command)
    {
        if (!_isVassal)
        {
            return false;
        }

        // Keeps the smaller of the request and the treasury, never below zero: treasury 500 with
        // 200 requested keeps 200 and removes 300, and a negative treasury migrates 0 and keeps
        // its debt.
        var migrated = Math.Min(command.TaxRate.Raw, Math.Max(0, TreasuryCoins.Raw));
        // The subtraction happens only when something stays behind; a treasury at or below the
        // request is left as it is.
        if (TreasuryCoins.Raw > migrated)
        {
            AddCoins(new Fix(migrated) - TreasuryCoins);
        }

        // The suzerain id is read before ReleaseFromSuzerain empties it, for the event text.
        var suzerain = _suzerainNodeId;
        ReleaseFromSuzerain();
        _capitalMigrated = true;
        _migratedTreasuryRaw = checked((int)migrated);
        AddVassalageEvent(SimVassalageEventKind.CapitalMigration, command.NationId, "Столица перенесена из " + command.NationId,
            $"ушли от {suzerain}, казна {new Fix(migrated)}", 0);
        return true;
    }

    /// <summary>
    /// A purchase pays the price; a release returns the compensation. Either moves one square
    /// between the country's owned and free counts. Selling the capital square ends citizenship.
    /// </summary>
    private bool ApplyLandOwnershipSync(SimCommand command)
    {
        // NationId is the country, UnitId the square and Level 1 means buy; the price's raw value
        // is cast with overflow checking before the country is looked up.
        var country = FindEarthCountry(command.NationId);
        var land = FindEarthLand(command.UnitId);
        var owned = command.Level == 1;
        var price = checked((int)command.TaxRate.Raw);
        if (country == null)
        {
            return false;
        }

        if (owned)
        {
            // A square owned for any country is not bought again; a released square still on
            // record is reused and re-synced.
            if ((land != null && land.Owned) || !TrySpendCoins(command.TaxRate))
            {
                return false;
            }

            if (land == null)
            {
                // A new square records the price and the current tick as its acquisition tick,
                // with no compensation yet.
                _earthLands.Add(new SimEarthLandState(command.UnitId, command.NationId, price, Tick, true, 0));
            }
            else
            {
                land.Sync(command.NationId, price, Tick, true, 0);
            }

            _earthLandPurchaseTotalRaw = checked(_earthLandPurchaseTotalRaw + price);
            country.CaptureSquareDelta(1, -1);
        }
        else
        {
            // Only a square owned for this same country can be sold; BuildingId is the
            // compensation raw value.
            if (land == null || !land.Owned || land.CountryId != command.NationId)
            {
                return false;
            }

            // The square stays with the selling country but becomes unowned, and ReleaseEarthLand
            // pays the compensation.
            ReleaseEarthLand(land, command.NationId, command.BuildingId);
            country.CaptureSquareDelta(-1, 1);
        }

        // Any accepted land change marks the Earth campaign active.
        _earthActive = true;
        AddEarthEvent(SimEarthEventKind.Land, command.NationId, (owned ? "Куплен квадрат " : "Продан квадрат ") + command.UnitId,
            owned ? $"цена {command.TaxRate}" : $"компенсация {new Fix(command.BuildingId)}", 0);
        return true;
    }

    /// <summary>
    /// Citizenship is held through an owned square of that country (or none). Moving to another
    /// country waits for the cooldown, unless the old citizenship has already lapsed.
    /// </summary>
    private bool ApplyCitizenshipSync(SimCommand command)
    {
        // An empty UnitId grants citizenship without a capital square; otherwise the square must
        // be owned for that same country.
        var land = FindEarthLand(command.UnitId);
        // Re-syncing the same country is always allowed; a switch waits until Tick reaches the
        // cooldown end, and an empty current citizenship skips the wait.
        if (FindEarthCountry(command.NationId) == null
            || (command.UnitId.Length > 0 && (land == null || !land.Owned || land.CountryId != command.NationId))
            || (_earthCitizenshipCountryId.Length > 0 && _earthCitizenshipCountryId != command.NationId && Tick < _earthCitizenshipCooldownUntilTick))
        {
            return false;
        }

        _earthActive = true;
        _earthCitizenshipCountryId = command.NationId;
        _earthCapitalSquareId = command.UnitId;
        // Count is the voice weight, and BuildingId becomes the new cooldown end as given.
        _earthVoiceWeight = command.Count;
        _earthCitizenshipCooldownUntilTick = command.BuildingId;
        AddEarthEvent(SimEarthEventKind.Citizenship, command.NationId, "Гражданство: " + command.NationId,
            $"столица {command.UnitId}, голос {command.Count}", 0);
        return true;
    }

    /// <summary>
    /// UnitId is "name|continent"; the country's figures are the server's and replace ours.
    /// </summary>
    private bool ApplyCountryEconomySync(SimCommand command)
    {
        // Exactly one '|' yields two parts: a name with a '|' in it or a missing separator is
        // refused.
        var parts = command.UnitId.Split('|');
        if (parts.Length != 2)
        {
            return false;
        }

        // TaxRate carries the country treasury, and the Export direction means an embargo is on.
        var treasury = checked((int)command.TaxRate.Raw);
        var country = FindEarthCountry(command.NationId);
        var embargo = command.TradeDirection == TradeDirection.Export;
        // An unknown country is appended, a known one overwritten with the server's figures, so
        // list order follows first sight.
        if (country == null)
        {
            _earthCountries.Add(new SimEarthCountryState(command.NationId, parts[0], parts[1], command.Level, command.BuildingId, command.Position.X,
                command.Position.Y, command.EndPosition.X, treasury, command.EndPosition.Y, command.Count, command.RouteId, command.CaravanCount, embargo));
        }
        else
        {
            country.SyncEconomy(parts[0], parts[1], command.Level, command.BuildingId, command.Position.X, command.Position.Y, command.EndPosition.X,
                treasury, command.EndPosition.Y, command.Count, command.RouteId, command.CaravanCount, embargo);
        }

        _earthActive = true;
        return true;
    }

    /// <summary>
    /// UnitId is "proposal|target". Tallies only grow and a closed vote stays closed; a passed war
    /// or peace changes the wars between the two countries.
    /// </summary>
    private bool ApplyVoteSync(SimCommand command)
    {
        var kind = (SimEarthProposalKind)command.Level;
        var separator = command.UnitId.IndexOf('|');
        // IndexOf gives -1 without a separator and 0 for an empty proposal id, and both are
        // refused; everything after the first '|' is the target, even if it holds more separators.
        if (separator <= 0 || !Enum.IsDefined(kind) || FindEarthCountry(command.NationId) == null)
        {
            return false;
        }

        var proposalId = command.UnitId.Substring(0, separator);
        var proposal = _earthProposals.FirstOrDefault(p => p.ProposalId == proposalId);
        // Count and BuildingId are cumulative yes and no weights; a tally below the stored one, a
        // different kind or an executed proposal is refused.
        if (proposal != null && (proposal.Executed || proposal.Kind != kind || command.Count < proposal.YesWeight || command.BuildingId < proposal.NoWeight))
        {
            return false;
        }

        if (proposal == null)
        {
            // A new proposal opens at the current tick with Position.Y as closing tick and
            // Position.X as quorum, and zero tallies.
            proposal = new SimEarthProposalState(proposalId, kind, command.NationId, command.UnitId.Substring(separator + 1), Tick, command.Position.Y,
                command.Position.X, 0, 0, false, false, false);
            _earthProposals.Add(proposal);
        }

        // Only the increase is voted: stored yes 40 and no 10 with 55 and 10 reported gives
        // Vote(15, true) and Vote(0, false).
        proposal.Vote(command.Count - proposal.YesWeight, true);
        proposal.Vote(command.BuildingId - proposal.NoWeight, false);
        // RouteId 1 vetoes and takes precedence; otherwise EndPosition.X 1 closes the vote with
        // EndPosition.Y 1 as passed, and with neither the vote stays open for TickAlliance.
        if (command.RouteId == 1)
        {
            proposal.Veto();
        }
        else if (command.EndPosition.X == 1)
        {
            proposal.Execute(command.EndPosition.Y == 1);
        }

        // Runs on every accepted sync but does nothing unless Passed is set.
        ApplyEarthProposalOutcome(proposal);
        AddEarthEvent(SimEarthEventKind.Vote, command.NationId, "Голосование " + proposalId,
            $"за {proposal.YesWeight}, против {proposal.NoWeight}" + (proposal.Executed ? (proposal.Passed ? ", принято" : ", не принято") : string.Empty), 0);
        return true;
    }

    /// <summary>
    /// The tax goes to this city's own country only and is levied, so it may overdraw the
    /// treasury; the country's treasury becomes the server's figure.
    /// </summary>
    private bool ApplyTaxSync(SimCommand command)
    {
        var country = FindEarthCountry(command.NationId);
        // Only the country of this city's citizenship can tax it, so a city without citizenship
        // pays none.
        if (country == null || command.NationId != _earthCitizenshipCountryId)
        {
            return false;
        }

        // The tax is subtracted with no balance check, and its raw value is cast and summed inside
        // the checked expression.
        AddCoins(-command.TaxRate);
        _earthCountryTaxPaidRaw = checked(_earthCountryTaxPaidRaw + (int)command.TaxRate.Raw);
        // The shown rate is read back from the country after SetTaxRate, so it holds whatever rate
        // the country keeps.
        country.SetTaxRate(command.Level);
        _earthCountryTaxRatePercent = country.TaxRatePercent;
        // Adding the difference lands the treasury on BuildingId: treasury 1000 with a server
        // figure of 1200 adds 200.
        country.AddTreasury(checked(command.BuildingId - country.TreasuryRaw));
        AddEarthEvent(SimEarthEventKind.Tax, command.NationId, "Налог страны", $"{command.TaxRate} при ставке {country.TaxRatePercent}%", 0);
        return true;
    }

    /// <summary>
    /// The embargo lies on the target country and can only be switched, not repeated; its trade
    /// penalty counts against this city when its own country is a party.
    /// </summary>
    private bool ApplySanctionSync(SimCommand command)
    {
        var target = FindEarthCountry(command.UnitId);
        var enable = command.Level == 1;
        // NationId imposes and UnitId is the target; a country cannot sanction itself, and a
        // target already in the requested state is refused.
        if (FindEarthCountry(command.NationId) == null || target == null || command.NationId == command.UnitId || target.EmbargoActive == enable)
        {
            return false;
        }

        target.SetEmbargo(enable, command.Count);
        // Count joins the penalty total when this city's country imposes or is the target, on
        // lifting as well as on imposing.
        if (_earthCitizenshipCountryId == command.NationId || _earthCitizenshipCountryId == command.UnitId)
        {
            _earthSanctionsPenaltyRaw = checked(_earthSanctionsPenaltyRaw + command.Count);
        }

        AddEarthEvent(SimEarthEventKind.Sanction, command.NationId, (enable ? "Эмбарго против " : "Эмбарго снято с ") + command.UnitId,
            $"штраф {new Fix(command.Count)}", 0);
        return true;
    }

    /// <summary>
    /// UnitId is "war|square|defender". Squares are fought over only in a declared war; the
    /// attacker pays the war, and a captured square of this city is lost for its compensation.
    /// </summary>
    private bool ApplyTerritoryWarResult(SimCommand command)
    {
        // Level is the winner and must be a defined BattleWinner.
        var parts = command.UnitId.Split('|');
        var winner = (BattleWinner)command.Level;
        if (parts.Length != 3 || !Enum.IsDefined(winner))
        {
            return false;
        }

        var attacker = FindEarthCountry(command.NationId);
        var defender = FindEarthCountry(parts[2]);
        // The pair needs an open Gathering war in either direction and the battle needs a war id
        // not yet recorded, so one declaration can host many battles, each under its own id, while
        // the Gathering war stays open.
        if (attacker == null || defender == null || attacker == defender || FindOpenEarthWar(command.NationId, parts[2]) < 0
            || _earthWars.Any(w => w.WarId == parts[0]))
        {
            return false;
        }

        // TaxRate is the compensation raw value; Count goes to the attacker's military spending
        // whatever the outcome.
        var compensation = checked((int)command.TaxRate.Raw);
        attacker.AddMilitarySpending(command.Count);
        // Only an attacker win moves a square between the two countries' counts; a draw or a
        // defender win moves nothing.
        if (winner == BattleWinner.Attacker)
        {
            attacker.CaptureSquareDelta(1, -1);
            defender.CaptureSquareDelta(-1, 1);
            var land = FindEarthLand(parts[1]);
            // This city loses the square only if it owns it for the defender; the record then
            // passes to the attacker, unowned, and the compensation is paid.
            if (land != null && land.Owned && land.CountryId == parts[2])
            {
                ReleaseEarthLand(land, command.NationId, compensation);
            }
        }

        var hash = unchecked((uint)command.BuildingId);
        // Position holds the two contributions and EndPosition the two losses, stored as Resolved
        // at the current tick.
        _earthWars.Add(new SimEarthWarState(parts[0], parts[1], command.NationId, parts[2], winner, hash, command.Position.X, command.Position.Y,
            command.EndPosition.X, command.EndPosition.Y, compensation, Tick, SimEarthWarStatus.Resolved));
        AddEarthEvent(SimEarthEventKind.TerritoryWar, command.NationId, $"Битва за {parts[1]}: {command.NationId} против {parts[2]}",
            $"победитель {winner}, потери {command.EndPosition.X}/{command.EndPosition.Y}", hash);
        return true;
    }

    /// <summary>
    /// A passed declaration opens a war (gathering) between the two countries; a passed peace
    /// closes the open one as a draw.
    /// </summary>
    private void ApplyEarthProposalOutcome(SimEarthProposalState proposal)
    {
        // A proposal that did not pass changes no war.
        if (!proposal.Passed)
        {
            return;
        }

        var open = FindOpenEarthWar(proposal.SourceCountryId, proposal.TargetCountryId);
        // A declaration while the pair already has an open war adds nothing. The new war takes the
        // proposal id as war id and starts with Draw and zero figures.
        if (proposal.Kind == SimEarthProposalKind.DeclareWar && open < 0)
        {
            _earthWars.Add(new SimEarthWarState(proposal.ProposalId, string.Empty, proposal.SourceCountryId, proposal.TargetCountryId, BattleWinner.Draw, 0,
                0, 0, 0, 0, 0, Tick, SimEarthWarStatus.Gathering));
        }
        else if (proposal.Kind == SimEarthProposalKind.MakePeace && open >= 0)
        {
            // Peace replaces the entry at the same index with a copy marked Resolved and Draw at
            // the current tick, keeping its other figures; without an open war it does nothing.
            var war = _earthWars[open];
            _earthWars[open] = new SimEarthWarState(war.WarId, war.SquareId, war.AttackerCountryId, war.DefenderCountryId, BattleWinner.Draw, war.BattleHash,
                war.AttackerContribution, war.DefenderContribution, war.AttackerLosses, war.DefenderLosses, war.CompensationRaw, Tick, SimEarthWarStatus.Resolved);
        }
    }

    /// <summary>
    /// Returns the index of the first Gathering war between the two countries in either direction,
    /// or -1 from FindIndex when there is none; resolved records never match.
    /// </summary>
    private int FindOpenEarthWar(string countryA, string countryB)
    {
        return _earthWars.FindIndex(w => w.Status == SimEarthWarStatus.Gathering
            && ((w.AttackerCountryId == countryA && w.DefenderCountryId == countryB) || (w.AttackerCountryId == countryB && w.DefenderCountryId == countryA)));
    }

    /// <summary>
    /// The square passes to the given country and this city is paid out; losing the capital square
    /// ends the citizenship held through it.
    /// </summary>
    private void ReleaseEarthLand(SimEarthLandState land, string countryId, int compensationRaw)
    {
        // The record keeps its purchase price, becomes unowned with the compensation as its last
        // payout, and takes the current tick as acquisition tick.
        land.Sync(countryId, land.PurchasePriceRaw, Tick, false, compensationRaw);
        // Compensation is credited in Fix raw units and summed into the sale-return total.
        AddCoins(new Fix(compensationRaw));
        _earthLandSaleReturnRaw = checked(_earthLandSaleReturnRaw + compensationRaw);
        // Losing the capital square clears citizenship and voice but leaves the cooldown tick,
        // which ApplyCitizenshipSync ignores once the citizenship id is empty.
        if (land.SquareId == _earthCapitalSquareId)
        {
            _earthCitizenshipCountryId = string.Empty;
            _earthCapitalSquareId = string.Empty;
            _earthVoiceWeight = 0;
        }
    }

    /// <summary>
    /// Ransom, a won rebellion and a capital migration all end vassalage the same way.
    /// </summary>
    private void ReleaseFromSuzerain()
    {
        // Clears only the current bond; tribute paid, rebellion defeats, the required strength and
        // the migration flag are kept.
        _isVassal = false;
        _suzerainNodeId = string.Empty;
        _tributePercent = 0;
        _rebellionStrength = 0;
        _vassalShieldUntilTick = 0;
    }

    /// <summary>
    /// Prestige the city earns for the alliance counts for the city, the clan and the player's
    /// season contribution alike.
    /// </summary>
    private void AddAlliancePrestige(int prestige)
    {
        // Each sum is checked and throws on int overflow; all three totals rise by the same
        // amount.
        _prestigeRating = checked(_prestigeRating + prestige);
        _alliancePrestige = checked(_alliancePrestige + prestige);
        _alliancePlayerContribution = checked(_alliancePlayerContribution + prestige);
    }

    /// <summary>
    /// Each Find helper returns the first match or null by a linear scan, so a duplicate id after
    /// the first is never seen.
    /// </summary>
    private SimAllianceMemberState? FindAllianceMember(string nodeId) => _allianceMembers.FirstOrDefault(m => m.NodeId == nodeId);

    private SimJointWarResultState? FindJointWarResult(string warId) => _jointWarResults.FirstOrDefault(r => r.WarId == warId);

    private SimVassalRecordState? FindVassal(string nodeId) => _vassals.FirstOrDefault(v => v.NodeId == nodeId);

    private SimEarthCountryState? FindEarthCountry(string countryId) => _earthCountries.FirstOrDefault(c => c.CountryId == countryId);

    private SimEarthLandState? FindEarthLand(string squareId) => _earthLands.FirstOrDefault(l => l.SquareId == squareId);

    /// <summary>
    /// Events take the world's tick, so replaying the same commands at the same ticks rebuilds the
    /// same logs.
    /// </summary>
    private void AddAllianceEvent(SimAllianceEventKind kind, string title, string detail) =>
        _allianceEvents.Add(new SimAllianceEventState(Tick, kind, title, detail));

    private void AddVassalageEvent(SimVassalageEventKind kind, string nodeId, string title, string detail, uint battleHash) =>
        _vassalageEvents.Add(new SimVassalageEventState(Tick, kind, nodeId, title, detail, battleHash));

    private void AddEarthEvent(SimEarthEventKind kind, string countryId, string title, string detail, uint hash) =>
        _earthEvents.Add(new SimEarthEventState(Tick, kind, countryId, title, detail, hash));

    /// <summary>
    /// Each Capture* method copies one list into an array in list order, field for field;
    /// RestoreAlliance rebuilds from the same fields in the same order, so a new field must be
    /// added on both sides.
    /// </summary>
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

    /// <summary>
    /// Survivors and the resolved flag are copied, so unresolved contributions can still settle
    /// after a restore.
    /// </summary>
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

    /// <summary>
    /// Tallies and the Executed, Passed and Vetoed flags are copied, so a restored vote closes, or
    /// stays closed, as before.
    /// </summary>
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

    /// <summary>
    /// Status is copied, so Gathering wars stay visible to FindOpenEarthWar after a restore.
    /// </summary>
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

    /// <summary>
    /// Replaces all alliance, vassalage and Earth state with the snapshot's, scalars first and then
    /// each list cleared and refilled in order, so nothing of the current state survives.
    /// </summary>
    private void RestoreAlliance(SimWorldSnapshot snapshot)
    {
        _allianceActive = snapshot.AllianceActive;
        _allianceId = snapshot.AllianceId;
        _allianceName = snapshot.AllianceName;
        _localAllianceRole = snapshot.LocalAllianceRole;
        // The member limit here and the rebellion requirement below come from the snapshot, not
        // from their field defaults.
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
        // Clearing first keeps restore from appending to the current roster; new state objects are
        // built from the snapshot values instead of sharing the snapshot's records.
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
