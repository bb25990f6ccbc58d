/*
 * Holds the state of an Earth campaign layer: land squares, countries, proposals, wars and events.
 * The mutable state classes accept raw values, replace null strings with empty ones and floor most
 * integers at zero; their methods then update that state in place. Each read-model struct copies
 * one state object's properties when it is built, and SimEarthReadModel gathers arrays of these
 * copies with player-level totals. The snapshot classes repeat the state constructors' clamping
 * but take raw values, not state objects, and allow no changes afterwards. The two economy read
 * models at the end carry fixed-point figures unchanged, except for a null resource array.
 */
using System;
using System.Linq;

namespace RiseOfAges.SimCore
{
    /// <summary>
    /// Mutable record of one land square. SquareId is its fixed key; every other property can be
    /// replaced through Sync.
    /// </summary>
    public sealed class SimEarthLandState
    {
        /// <summary>
        /// Inputs are normalized rather than rejected: a null id becomes empty, and a negative
        /// price, tick or compensation becomes 0. For example, purchasePriceRaw -40 is stored as 0.
        /// </summary>
        public SimEarthLandState(string squareId, string countryId, int purchasePriceRaw, int acquiredTick, bool owned, int lastCompensationRaw)
        {
            SquareId = squareId ?? string.Empty;
            CountryId = countryId ?? string.Empty;
            PurchasePriceRaw = Math.Max(0, purchasePriceRaw);
            AcquiredTick = Math.Max(0, acquiredTick);
            Owned = owned;
            LastCompensationRaw = Math.Max(0, lastCompensationRaw);
        }

        /// <summary>
        /// The only property with no setter, so it stays the same across Sync calls.
        /// </summary>
        public string SquareId { get; }
        public string CountryId { get; private set; }
        public int PurchasePriceRaw { get; private set; }
        public int AcquiredTick { get; private set; }
        public bool Owned { get; private set; }
        public int LastCompensationRaw { get; private set; }

        /// <summary>
        /// Overwrites every property except SquareId in one call, using the same null and negative
        /// rules as the constructor. Fields are not merged, so callers pass the full current values
        /// even when only one of them changes.
        /// </summary>
        public void Sync(string countryId, int purchasePriceRaw, int tick, bool owned, int compensationRaw)
        {
            CountryId = countryId ?? string.Empty;
            PurchasePriceRaw = Math.Max(0, purchasePriceRaw);
            // The tick argument becomes AcquiredTick on every Sync, including syncs where
            // ownership does not change.
            AcquiredTick = Math.Max(0, tick);
            Owned = owned;
            LastCompensationRaw = Math.Max(0, compensationRaw);
        }
    }

    /// <summary>
    /// Mutable economic record of one country, keyed by the fixed CountryId. Bulk updates go
    /// through SyncEconomy. Small changes go through the Add, Set and Capture methods, which keep
    /// the zero floors.
    /// </summary>
    public sealed class SimEarthCountryState
    {
        public SimEarthCountryState(string countryId, string displayName, string continent, int citizenCount, int totalPower, int ownedSquares, int freeSquares, int averagePriceRaw, int treasuryRaw, int taxRatePercent, int gdpRaw, int tradeBalanceRaw, int militarySpendingRaw, bool embargoActive)
        {
            CountryId = countryId ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
            Continent = continent ?? string.Empty;
            CitizenCount = Math.Max(0, citizenCount);
            TotalPower = Math.Max(0, totalPower);
            OwnedSquares = Math.Max(0, ownedSquares);
            FreeSquares = Math.Max(0, freeSquares);
            AveragePriceRaw = Math.Max(0, averagePriceRaw);
            TreasuryRaw = Math.Max(0, treasuryRaw);
            TaxRatePercent = Math.Max(0, taxRatePercent);
            GdpRaw = Math.Max(0, gdpRaw);
            // The only integer input passed through without a zero floor, so a trade deficit can
            // be stored as a negative value.
            TradeBalanceRaw = tradeBalanceRaw;
            MilitarySpendingRaw = Math.Max(0, militarySpendingRaw);
            EmbargoActive = embargoActive;
        }

        public string CountryId { get; }
        public string DisplayName { get; private set; }
        public string Continent { get; private set; }
        public int CitizenCount { get; private set; }
        public int TotalPower { get; private set; }
        public int OwnedSquares { get; private set; }
        public int FreeSquares { get; private set; }
        public int AveragePriceRaw { get; private set; }
        public int TreasuryRaw { get; private set; }
        public int TaxRatePercent { get; private set; }
        public int GdpRaw { get; private set; }
        public int TradeBalanceRaw { get; private set; }
        public int MilitarySpendingRaw { get; private set; }
        public bool EmbargoActive { get; private set; }

        /// <summary>
        /// Replaces every property except CountryId, applying the same floors as the constructor;
        /// TradeBalanceRaw can still be negative.
        /// </summary>
        public void SyncEconomy(string displayName, string continent, int citizenCount, int totalPower, int ownedSquares, int freeSquares, int averagePriceRaw, int treasuryRaw, int taxRatePercent, int gdpRaw, int tradeBalanceRaw, int militarySpendingRaw, bool embargoActive)
        {
            DisplayName = displayName ?? string.Empty;
            Continent = continent ?? string.Empty;
            CitizenCount = Math.Max(0, citizenCount);
            TotalPower = Math.Max(0, totalPower);
            OwnedSquares = Math.Max(0, ownedSquares);
            FreeSquares = Math.Max(0, freeSquares);
            AveragePriceRaw = Math.Max(0, averagePriceRaw);
            TreasuryRaw = Math.Max(0, treasuryRaw);
            // Here and in the constructor the rate only has a floor at 0. The cap at 5 is applied
            // only by SetTaxRate.
            TaxRatePercent = Math.Max(0, taxRatePercent);
            GdpRaw = Math.Max(0, gdpRaw);
            TradeBalanceRaw = tradeBalanceRaw;
            MilitarySpendingRaw = Math.Max(0, militarySpendingRaw);
            EmbargoActive = embargoActive;
        }

        /// <summary>
        /// Adds a signed amount, so a negative value is a withdrawal. The sum is computed in a
        /// checked context, so a sum beyond int range throws OverflowException and leaves
        /// TreasuryRaw unchanged.
        /// </summary>
        public void AddTreasury(int amountRaw)
        {
            // A withdrawal larger than the balance stops at zero and is not recorded as debt. For
            // example, a treasury of 100 with amount -250 gives max(0, -150) = 0.
            TreasuryRaw = Math.Max(0, checked(TreasuryRaw + amountRaw));
        }

        /// <summary>
        /// Moves money from the treasury into military spending. A negative amount counts as 0, so
        /// the method can never lower spending or raise the treasury.
        /// </summary>
        public void AddMilitarySpending(int amountRaw)
        {
            // Spending increases by the full amount even when the treasury can't cover it. The
            // checked addition throws if the spending total would overflow, and in that case
            // neither property changes.
            MilitarySpendingRaw = checked(MilitarySpendingRaw + Math.Max(0, amountRaw));
            // The treasury floor hides any shortfall. For example, a treasury of 30 and an amount
            // of 50 raise spending by 50 but lower the treasury only to 0.
            TreasuryRaw = Math.Max(0, TreasuryRaw - Math.Max(0, amountRaw));
        }

        public void SetTaxRate(int ratePercent)
        {
            // Clamps to the range 0 to 5. For example, 9 becomes 5 and -2 becomes 0.
            TaxRatePercent = Math.Max(0, Math.Min(5, ratePercent));
        }

        /// <summary>
        /// Sets the flag and subtracts the penalty from the trade balance as two separate steps.
        /// The penalty is subtracted whichever value active has, and a negative penalty counts as
        /// 0.
        /// </summary>
        public void SetEmbargo(bool active, int tradePenaltyRaw)
        {
            EmbargoActive = active;
            // The trade balance has no floor, so it can go below zero. For example, a balance of
            // 10 with a penalty of 25 gives -15. Checked arithmetic throws OverflowException if
            // the result would pass int.MinValue.
            TradeBalanceRaw = checked(TradeBalanceRaw - Math.Max(0, tradePenaltyRaw));
        }

        /// <summary>
        /// Applies signed changes to the owned and free counts. For a square that moves from free
        /// to owned, a caller would pass (+1, -1).
        /// </summary>
        public void CaptureSquareDelta(int ownedDelta, int freeDelta)
        {
            // Each count is floored separately after its delta, so an owned count of 3 with delta
            // -5 becomes 0. In that case the two counts no longer move by matching amounts.
            OwnedSquares = Math.Max(0, OwnedSquares + ownedDelta);
            FreeSquares = Math.Max(0, FreeSquares + freeDelta);
        }
    }

    /// <summary>
    /// Proposal whose identity, parties, timing and quorum are fixed at construction. Only the vote
    /// totals and the three outcome flags change after that.
    /// </summary>
    public sealed class SimEarthProposalState
    {
        public SimEarthProposalState(string proposalId, SimEarthProposalKind kind, string sourceCountryId, string targetCountryId, int createdTick, int closesTick, int quorumWeight, int yesWeight, int noWeight, bool executed, bool passed, bool vetoed)
        {
            ProposalId = proposalId ?? string.Empty;
            Kind = kind;
            SourceCountryId = sourceCountryId ?? string.Empty;
            TargetCountryId = targetCountryId ?? string.Empty;
            CreatedTick = Math.Max(0, createdTick);
            ClosesTick = Math.Max(0, closesTick);
            QuorumWeight = Math.Max(0, quorumWeight);
            YesWeight = Math.Max(0, yesWeight);
            NoWeight = Math.Max(0, noWeight);
            Executed = executed;
            Passed = passed;
            Vetoed = vetoed;
        }

        public string ProposalId { get; }
        public SimEarthProposalKind Kind { get; }
        public string SourceCountryId { get; }
        public string TargetCountryId { get; }
        public int CreatedTick { get; }
        public int ClosesTick { get; }
        /// <summary>
        /// Stored for callers. No method here compares it with the vote totals; Execute takes the
        /// outcome as an argument.
        /// </summary>
        public int QuorumWeight { get; }
        public int YesWeight { get; private set; }
        public int NoWeight { get; private set; }
        public bool Executed { get; private set; }
        public bool Passed { get; private set; }
        public bool Vetoed { get; private set; }

        /// <summary>
        /// Adds a voter's weight to the yes total or the no total. A negative weight counts as 0.
        /// The method reads neither the outcome flags nor ClosesTick, so deciding whether a vote is
        /// still allowed is left to the caller.
        /// </summary>
        public void Vote(int weight, bool support)
        {
            if (support)
            {
                // Checked addition, so a yes total above int.MaxValue throws and the total stays
                // unchanged.
                YesWeight = checked(YesWeight + Math.Max(0, weight));
                return;
            }

            NoWeight = checked(NoWeight + Math.Max(0, weight));
        }

        /// <summary>
        /// Records the outcome decided by the caller. Calling it again overwrites Passed, and it
        /// does not clear Vetoed.
        /// </summary>
        public void Execute(bool passed)
        {
            Executed = true;
            Passed = passed;
        }

        /// <summary>
        /// Sets Executed as well, so Executed alone cannot tell a veto from a finished vote. Read
        /// Vetoed to tell them apart. Passed is forced to false.
        /// </summary>
        public void Veto()
        {
            Vetoed = true;
            Executed = true;
            Passed = false;
        }
    }

    /// <summary>
    /// Immutable result of one resolved battle over a square. Every property is get-only, so a
    /// changed outcome needs a new instance.
    /// </summary>
    public sealed class SimEarthWarState
    {
        public SimEarthWarState(string warId, string squareId, string attackerCountryId, string defenderCountryId, BattleWinner winner, uint battleHash, int attackerContribution, int defenderContribution, int attackerLosses, int defenderLosses, int compensationRaw, int resolvedTick, SimEarthWarStatus status)
        {
            WarId = warId ?? string.Empty;
            SquareId = squareId ?? string.Empty;
            AttackerCountryId = attackerCountryId ?? string.Empty;
            DefenderCountryId = defenderCountryId ?? string.Empty;
            Winner = winner;
            // Stored as given, with no clamping, since it is unsigned and any value is valid here.
            BattleHash = battleHash;
            AttackerContribution = Math.Max(0, attackerContribution);
            DefenderContribution = Math.Max(0, defenderContribution);
            AttackerLosses = Math.Max(0, attackerLosses);
            DefenderLosses = Math.Max(0, defenderLosses);
            CompensationRaw = Math.Max(0, compensationRaw);
            ResolvedTick = Math.Max(0, resolvedTick);
            Status = status;
        }

        public string WarId { get; }
        public string SquareId { get; }
        public string AttackerCountryId { get; }
        public string DefenderCountryId { get; }
        public BattleWinner Winner { get; }
        public uint BattleHash { get; }
        public int AttackerContribution { get; }
        public int DefenderContribution { get; }
        public int AttackerLosses { get; }
        public int DefenderLosses { get; }
        public int CompensationRaw { get; }
        public int ResolvedTick { get; }
        public SimEarthWarStatus Status { get; }
    }

    /// <summary>
    /// Immutable log entry. A negative tick becomes 0 and null text becomes empty.
    /// </summary>
    public sealed class SimEarthEventState
    {
        public SimEarthEventState(int tick, SimEarthEventKind kind, string countryId, string title, string detail, uint hash)
        {
            Tick = Math.Max(0, tick);
            Kind = kind;
            CountryId = countryId ?? string.Empty;
            Title = title ?? string.Empty;
            Detail = detail ?? string.Empty;
            Hash = hash;
        }

        public int Tick { get; }
        public SimEarthEventKind Kind { get; }
        public string CountryId { get; }
        public string Title { get; }
        public string Detail { get; }
        public uint Hash { get; }
    }

    /// <summary>
    /// Value copy of a land state, taken when the struct is built. Later Sync calls on the source
    /// are not reflected here.
    /// </summary>
    public readonly struct SimEarthLandReadModel
    {
        /// <summary>
        /// The source state is dereferenced with no null check, so a null argument throws
        /// NullReferenceException. No clamping is done here because the state already applied it.
        /// </summary>
        public SimEarthLandReadModel(SimEarthLandState state)
        {
            SquareId = state.SquareId;
            CountryId = state.CountryId;
            PurchasePriceRaw = state.PurchasePriceRaw;
            AcquiredTick = state.AcquiredTick;
            Owned = state.Owned;
            LastCompensationRaw = state.LastCompensationRaw;
        }

        public string SquareId { get; }
        public string CountryId { get; }
        public int PurchasePriceRaw { get; }
        public int AcquiredTick { get; }
        public bool Owned { get; }
        public int LastCompensationRaw { get; }
    }

    /// <summary>
    /// Copies all fourteen country properties as they are at construction. TradeBalanceRaw keeps
    /// its sign.
    /// </summary>
    public readonly struct SimEarthCountryReadModel
    {
        public SimEarthCountryReadModel(SimEarthCountryState state)
        {
            CountryId = state.CountryId;
            DisplayName = state.DisplayName;
            Continent = state.Continent;
            CitizenCount = state.CitizenCount;
            TotalPower = state.TotalPower;
            OwnedSquares = state.OwnedSquares;
            FreeSquares = state.FreeSquares;
            AveragePriceRaw = state.AveragePriceRaw;
            TreasuryRaw = state.TreasuryRaw;
            TaxRatePercent = state.TaxRatePercent;
            GdpRaw = state.GdpRaw;
            TradeBalanceRaw = state.TradeBalanceRaw;
            MilitarySpendingRaw = state.MilitarySpendingRaw;
            EmbargoActive = state.EmbargoActive;
        }

        public string CountryId { get; }
        public string DisplayName { get; }
        public string Continent { get; }
        public int CitizenCount { get; }
        public int TotalPower { get; }
        public int OwnedSquares { get; }
        public int FreeSquares { get; }
        public int AveragePriceRaw { get; }
        public int TreasuryRaw { get; }
        public int TaxRatePercent { get; }
        public int GdpRaw { get; }
        public int TradeBalanceRaw { get; }
        public int MilitarySpendingRaw { get; }
        public bool EmbargoActive { get; }
    }

    /// <summary>
    /// Freezes the vote totals and outcome flags at the moment of the copy, so later Vote, Execute
    /// or Veto calls on the state don't update this value.
    /// </summary>
    public readonly struct SimEarthProposalReadModel
    {
        public SimEarthProposalReadModel(SimEarthProposalState state)
        {
            ProposalId = state.ProposalId;
            Kind = state.Kind;
            SourceCountryId = state.SourceCountryId;
            TargetCountryId = state.TargetCountryId;
            CreatedTick = state.CreatedTick;
            ClosesTick = state.ClosesTick;
            QuorumWeight = state.QuorumWeight;
            YesWeight = state.YesWeight;
            NoWeight = state.NoWeight;
            Executed = state.Executed;
            Passed = state.Passed;
            Vetoed = state.Vetoed;
        }

        public string ProposalId { get; }
        public SimEarthProposalKind Kind { get; }
        public string SourceCountryId { get; }
        public string TargetCountryId { get; }
        public int CreatedTick { get; }
        public int ClosesTick { get; }
        public int QuorumWeight { get; }
        public int YesWeight { get; }
        public int NoWeight { get; }
        public bool Executed { get; }
        public bool Passed { get; }
        public bool Vetoed { get; }
    }

    /// <summary>
    /// Copies a war state. The source is already immutable, so this copy only changes the type from
    /// class to struct.
    /// </summary>
    public readonly struct SimEarthWarReadModel
    {
        public SimEarthWarReadModel(SimEarthWarState state)
        {
            WarId = state.WarId;
            SquareId = state.SquareId;
            AttackerCountryId = state.AttackerCountryId;
            DefenderCountryId = state.DefenderCountryId;
            Winner = state.Winner;
            BattleHash = state.BattleHash;
            AttackerContribution = state.AttackerContribution;
            DefenderContribution = state.DefenderContribution;
            AttackerLosses = state.AttackerLosses;
            DefenderLosses = state.DefenderLosses;
            CompensationRaw = state.CompensationRaw;
            ResolvedTick = state.ResolvedTick;
            Status = state.Status;
        }

        public string WarId { get; }
        public string SquareId { get; }
        public string AttackerCountryId { get; }
        public string DefenderCountryId { get; }
        public BattleWinner Winner { get; }
        public uint BattleHash { get; }
        public int AttackerContribution { get; }
        public int DefenderContribution { get; }
        public int AttackerLosses { get; }
        public int DefenderLosses { get; }
        public int CompensationRaw { get; }
        public int ResolvedTick { get; }
        public SimEarthWarStatus Status { get; }
    }

    /// <summary>
    /// Copies an event state field by field, with the same null-argument behaviour as the other
    /// read-model constructors.
    /// </summary>
    public readonly struct SimEarthEventReadModel
    {
        public SimEarthEventReadModel(SimEarthEventState state)
        {
            Tick = state.Tick;
            Kind = state.Kind;
            CountryId = state.CountryId;
            Title = state.Title;
            Detail = state.Detail;
            Hash = state.Hash;
        }

        public int Tick { get; }
        public SimEarthEventKind Kind { get; }
        public string CountryId { get; }
        public string Title { get; }
        public string Detail { get; }
        public uint Hash { get; }
    }

    /// <summary>
    /// Player-level view of the Earth layer, combining scalar totals with arrays of the per-entity
    /// read models.
    /// </summary>
    public readonly struct SimEarthReadModel
    {
        public SimEarthReadModel(bool active, int unlockEra, string citizenshipCountryId, string capitalSquareId, int voiceWeight, int citizenshipCooldownUntilTick, int countryTaxRatePercent, int countryTaxPaidRaw, int landPurchaseTotalRaw, int landSaleReturnRaw, int sanctionsPenaltyRaw, SimEarthLandReadModel[] lands, SimEarthCountryReadModel[] countries, SimEarthProposalReadModel[] proposals, SimEarthWarReadModel[] wars, SimEarthEventReadModel[] events)
        {
            Active = active;
            // UnlockEra has a floor of 1 rather than 0, so an era of 0 or below is reported as 1.
            UnlockEra = Math.Max(1, unlockEra);
            CitizenshipCountryId = citizenshipCountryId ?? string.Empty;
            CapitalSquareId = capitalSquareId ?? string.Empty;
            VoiceWeight = Math.Max(0, voiceWeight);
            CitizenshipCooldownUntilTick = Math.Max(0, citizenshipCooldownUntilTick);
            CountryTaxRatePercent = Math.Max(0, countryTaxRatePercent);
            CountryTaxPaidRaw = Math.Max(0, countryTaxPaidRaw);
            LandPurchaseTotalRaw = Math.Max(0, landPurchaseTotalRaw);
            LandSaleReturnRaw = Math.Max(0, landSaleReturnRaw);
            SanctionsPenaltyRaw = Math.Max(0, sanctionsPenaltyRaw);
            // A null array becomes a shared empty array, so readers never need a null check. A
            // non-null array is kept by reference: the struct being readonly does not stop writes
            // to its elements through the caller's reference.
            Lands = lands ?? Array.Empty<SimEarthLandReadModel>();
            Countries = countries ?? Array.Empty<SimEarthCountryReadModel>();
            Proposals = proposals ?? Array.Empty<SimEarthProposalReadModel>();
            Wars = wars ?? Array.Empty<SimEarthWarReadModel>();
            Events = events ?? Array.Empty<SimEarthEventReadModel>();
        }

        public bool Active { get; }
        public int UnlockEra { get; }
        public string CitizenshipCountryId { get; }
        public string CapitalSquareId { get; }
        public int VoiceWeight { get; }
        public int CitizenshipCooldownUntilTick { get; }
        public int CountryTaxRatePercent { get; }
        public int CountryTaxPaidRaw { get; }
        public int LandPurchaseTotalRaw { get; }
        public int LandSaleReturnRaw { get; }
        public int SanctionsPenaltyRaw { get; }
        public SimEarthLandReadModel[] Lands { get; }
        public SimEarthCountryReadModel[] Countries { get; }
        public SimEarthProposalReadModel[] Proposals { get; }
        public SimEarthWarReadModel[] Wars { get; }
        public SimEarthEventReadModel[] Events { get; }
    }

    /// <summary>
    /// Immutable land record built from raw values rather than from a state object. It uses the
    /// same null and negative rules as SimEarthLandState's constructor.
    /// </summary>
    public sealed class SimEarthLandSnapshot
    {
        public SimEarthLandSnapshot(string squareId, string countryId, int purchasePriceRaw, int acquiredTick, bool owned, int lastCompensationRaw)
        {
            SquareId = squareId ?? string.Empty;
            CountryId = countryId ?? string.Empty;
            PurchasePriceRaw = Math.Max(0, purchasePriceRaw);
            AcquiredTick = Math.Max(0, acquiredTick);
            Owned = owned;
            LastCompensationRaw = Math.Max(0, lastCompensationRaw);
        }

        public string SquareId { get; }
        public string CountryId { get; }
        public int PurchasePriceRaw { get; }
        public int AcquiredTick { get; }
        public bool Owned { get; }
        public int LastCompensationRaw { get; }
    }

    /// <summary>
    /// Applies the same clamping as SimEarthCountryState's constructor, including the tax rate
    /// having a floor at 0 but no cap at 5.
    /// </summary>
    public sealed class SimEarthCountrySnapshot
    {
        public SimEarthCountrySnapshot(string countryId, string displayName, string continent, int citizenCount, int totalPower, int ownedSquares, int freeSquares, int averagePriceRaw, int treasuryRaw, int taxRatePercent, int gdpRaw, int tradeBalanceRaw, int militarySpendingRaw, bool embargoActive)
        {
            CountryId = countryId ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
            Continent = continent ?? string.Empty;
            CitizenCount = Math.Max(0, citizenCount);
            TotalPower = Math.Max(0, totalPower);
            OwnedSquares = Math.Max(0, ownedSquares);
            FreeSquares = Math.Max(0, freeSquares);
            AveragePriceRaw = Math.Max(0, averagePriceRaw);
            TreasuryRaw = Math.Max(0, treasuryRaw);
            TaxRatePercent = Math.Max(0, taxRatePercent);
            GdpRaw = Math.Max(0, gdpRaw);
            // As in the state class, the trade balance keeps its sign.
            TradeBalanceRaw = tradeBalanceRaw;
            MilitarySpendingRaw = Math.Max(0, militarySpendingRaw);
            EmbargoActive = embargoActive;
        }

        public string CountryId { get; }
        public string DisplayName { get; }
        public string Continent { get; }
        public int CitizenCount { get; }
        public int TotalPower { get; }
        public int OwnedSquares { get; }
        public int FreeSquares { get; }
        public int AveragePriceRaw { get; }
        public int TreasuryRaw { get; }
        public int TaxRatePercent { get; }
        public int GdpRaw { get; }
        public int TradeBalanceRaw { get; }
        public int MilitarySpendingRaw { get; }
        public bool EmbargoActive { get; }
    }

    /// <summary>
    /// Unlike the proposal state, every property is get-only, including the vote totals and outcome
    /// flags.
    /// </summary>
    public sealed class SimEarthProposalSnapshot
    {
        public SimEarthProposalSnapshot(string proposalId, SimEarthProposalKind kind, string sourceCountryId, string targetCountryId, int createdTick, int closesTick, int quorumWeight, int yesWeight, int noWeight, bool executed, bool passed, bool vetoed)
        {
            ProposalId = proposalId ?? string.Empty;
            Kind = kind;
            SourceCountryId = sourceCountryId ?? string.Empty;
            TargetCountryId = targetCountryId ?? string.Empty;
            CreatedTick = Math.Max(0, createdTick);
            ClosesTick = Math.Max(0, closesTick);
            QuorumWeight = Math.Max(0, quorumWeight);
            YesWeight = Math.Max(0, yesWeight);
            NoWeight = Math.Max(0, noWeight);
            Executed = executed;
            Passed = passed;
            Vetoed = vetoed;
        }

        public string ProposalId { get; }
        public SimEarthProposalKind Kind { get; }
        public string SourceCountryId { get; }
        public string TargetCountryId { get; }
        public int CreatedTick { get; }
        public int ClosesTick { get; }
        public int QuorumWeight { get; }
        public int YesWeight { get; }
        public int NoWeight { get; }
        public bool Executed { get; }
        public bool Passed { get; }
        public bool Vetoed { get; }
    }

    /// <summary>
    /// Same fields and clamping as SimEarthWarState, built from raw values.
    /// </summary>
    public sealed class SimEarthWarSnapshot
    {
        public SimEarthWarSnapshot(string warId, string squareId, string attackerCountryId, string defenderCountryId, BattleWinner winner, uint battleHash, int attackerContribution, int defenderContribution, int attackerLosses, int defenderLosses, int compensationRaw, int resolvedTick, SimEarthWarStatus status)
        {
            WarId = warId ?? string.Empty;
            SquareId = squareId ?? string.Empty;
            AttackerCountryId = attackerCountryId ?? string.Empty;
            DefenderCountryId = defenderCountryId ?? string.Empty;
            Winner = winner;
            BattleHash = battleHash;
            AttackerContribution = Math.Max(0, attackerContribution);
            DefenderContribution = Math.Max(0, defenderContribution);
            AttackerLosses = Math.Max(0, attackerLosses);
            DefenderLosses = Math.Max(0, defenderLosses);
            CompensationRaw = Math.Max(0, compensationRaw);
            ResolvedTick = Math.Max(0, resolvedTick);
            Status = status;
        }

        public string WarId { get; }
        public string SquareId { get; }
        public string AttackerCountryId { get; }
        public string DefenderCountryId { get; }
        public BattleWinner Winner { get; }
        public uint BattleHash { get; }
        public int AttackerContribution { get; }
        public int DefenderContribution { get; }
        public int AttackerLosses { get; }
        public int DefenderLosses { get; }
        public int CompensationRaw { get; }
        public int ResolvedTick { get; }
        public SimEarthWarStatus Status { get; }
    }

    /// <summary>
    /// Same fields and rules as SimEarthEventState.
    /// </summary>
    public sealed class SimEarthEventSnapshot
    {
        public SimEarthEventSnapshot(int tick, SimEarthEventKind kind, string countryId, string title, string detail, uint hash)
        {
            Tick = Math.Max(0, tick);
            Kind = kind;
            CountryId = countryId ?? string.Empty;
            Title = title ?? string.Empty;
            Detail = detail ?? string.Empty;
            Hash = hash;
        }

        public int Tick { get; }
        public SimEarthEventKind Kind { get; }
        public string CountryId { get; }
        public string Title { get; }
        public string Detail { get; }
        public uint Hash { get; }
    }

    /// <summary>
    /// Per-resource economy figures are stored exactly as passed. Stored and the per-minute counts
    /// get no zero floor here, unlike the Earth records.
    /// </summary>
    public readonly struct SimResourceEconomyReadModel
    {
        public SimResourceEconomyReadModel(ResourceId resource, Fix basePrice, Fix localPrice, int stored, int producedLastMinute, int consumedLastMinute)
        {
            Resource = resource;
            BasePrice = basePrice;
            LocalPrice = localPrice;
            Stored = stored;
            ProducedLastMinute = producedLastMinute;
            ConsumedLastMinute = consumedLastMinute;
        }

        public ResourceId Resource { get; }
        public Fix BasePrice { get; }
        public Fix LocalPrice { get; }
        public int Stored { get; }
        public int ProducedLastMinute { get; }
        public int ConsumedLastMinute { get; }
    }

    /// <summary>
    /// Economy-wide figures for one reading, kept as Fix values with no clamping. Only the resource
    /// array gets a default.
    /// </summary>
    public sealed class SimEconomyReadModel
    {
        public SimEconomyReadModel(Fix moneySupply, Fix treasury, Fix citizenMoney, Fix storedGoodsValue, Fix grossOutputValuePerMinute, Fix priceLevel, Fix inflationPerMinute, Fix wagesPaidPerMinute, Fix taxIncomePerMinute, Fix rentIncomePerMinute, Fix marketIncomePerMinute, Fix unemploymentRate, int workers, int unemployedWorkers, SimResourceEconomyReadModel[] resources)
        {
            MoneySupply = moneySupply;
            Treasury = treasury;
            CitizenMoney = citizenMoney;
            StoredGoodsValue = storedGoodsValue;
            GrossOutputValuePerMinute = grossOutputValuePerMinute;
            PriceLevel = priceLevel;
            InflationPerMinute = inflationPerMinute;
            WagesPaidPerMinute = wagesPaidPerMinute;
            TaxIncomePerMinute = taxIncomePerMinute;
            RentIncomePerMinute = rentIncomePerMinute;
            MarketIncomePerMinute = marketIncomePerMinute;
            UnemploymentRate = unemploymentRate;
            Workers = workers;
            UnemployedWorkers = unemployedWorkers;
            // A null array becomes an empty one; a non-null array is kept by reference.
            Resources = resources ?? Array.Empty<SimResourceEconomyReadModel>();
        }

        public Fix MoneySupply { get; }
        public Fix Treasury { get; }
        public Fix CitizenMoney { get; }
        public Fix StoredGoodsValue { get; }
        public Fix GrossOutputValuePerMinute { get; }
        public Fix PriceLevel { get; }
        public Fix InflationPerMinute { get; }
        public Fix WagesPaidPerMinute { get; }
        public Fix TaxIncomePerMinute { get; }
        public Fix RentIncomePerMinute { get; }
        public Fix MarketIncomePerMinute { get; }
        /// <summary>
        /// Computed on every read from the three stored income parts using Fix addition, so it
        /// always matches them. For example, tax 5, rent 2 and market 3 give 10. Wages are not
        /// subtracted.
        /// </summary>
        public Fix TreasuryIncomePerMinute => TaxIncomePerMinute + RentIncomePerMinute + MarketIncomePerMinute;
        public Fix UnemploymentRate { get; }
        public int Workers { get; }
        public int UnemployedWorkers { get; }
        public SimResourceEconomyReadModel[] Resources { get; }
    }
}
