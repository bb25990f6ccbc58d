using System;
using System.Collections.Generic;

namespace RiseOfAges.SimCore;

/// <summary>
/// The world's clock, balance, chance, treasury and command queue, plus the lookups and stock
/// helpers every subsystem shares. Each subsystem keeps its own state in its own SimWorld.*.cs
/// file; Step calls them in one fixed order so a replay always sees the same sequence.
/// </summary>
public sealed partial class SimWorld
{
    private const int TicksPerMinute = 60;

    /// <summary>
    /// The client reads this field by reflection under this exact name, so it must not be renamed.
    /// </summary>
    private readonly EraOneBalance[] _eraCatalog;
    private readonly List<SimQueuedCommand> _commandQueue = new List<SimQueuedCommand>();
    private EraOneBalance _balance;
    private SimPrng _prng;
    private long _nextCommandSequence = 1;

    private SimWorld(EraOneBalance balance, ulong seed, EraOneBalance[]? eraCatalog)
    {
        _balance = balance ?? throw new ArgumentNullException(nameof(balance));
        _eraCatalog = CreateEraCatalog(balance, eraCatalog);
        _prng = new SimPrng(seed);
        TreasuryCoins = balance.StartingTreasury;
        _incomeTaxRate = balance.IncomeTaxRate;
        _nextRaidTick = CreateInitialRaidTick(balance);
        InitializeTradeNations(seed);
    }

    public int Tick { get; private set; }

    public Fix TreasuryCoins { get; private set; }

    public int CurrentEraIndex => _balance.EraIndex;

    public IReadOnlyList<SimQueuedCommand> QueuedCommands => _commandQueue;

    public int AppliedCommandCount { get; private set; }

    public int RejectedCommandCount { get; private set; }

    /// <summary>
    /// One tick: the clock moves first, so a command queued for "next tick" runs in this step; then
    /// the due commands; then every subsystem in a fixed order. Production comes before citizens so
    /// goods made this tick can feed them, and the mirrors of outside services come last.
    /// </summary>
    private void Step()
    {
        Tick = checked(Tick + 1);
        ApplyDueCommands();
        TickProduction();
        TickCitizens();
        TickMilitary();
        TickTrade();
        TickEras();
        TickHeroes();
        TickWorldMap();
        TickAlliance();
    }

    /// <summary>
    /// Takes the due commands one at a time in (target tick, sequence) order. The queue keeps
    /// enqueue order, so the earliest due entry is searched for rather than assumed at the front.
    /// </summary>
    private void ApplyDueCommands()
    {
        while (true)
        {
            var next = -1;
            for (var index = 0; index < _commandQueue.Count; index++)
            {
                var queued = _commandQueue[index];
                if (queued.TargetTick > Tick)
                {
                    continue;
                }

                if (next < 0 || IsEarlier(queued, _commandQueue[next]))
                {
                    next = index;
                }
            }

            if (next < 0)
            {
                return;
            }

            var command = _commandQueue[next].Command;
            _commandQueue.RemoveAt(next);
            if (ApplyCommand(command))
            {
                AppliedCommandCount++;
            }
            else
            {
                RejectedCommandCount++;
            }
        }
    }

    private static bool IsEarlier(SimQueuedCommand a, SimQueuedCommand b)
    {
        return a.TargetTick != b.TargetTick ? a.TargetTick < b.TargetTick : a.Sequence < b.Sequence;
    }

    /// <summary>
    /// The one place each kind is dispatched. A handler returns false when the command breaks its
    /// rule; nothing here throws for a rule failure, so a bad command only counts as rejected.
    /// </summary>
    private bool ApplyCommand(SimCommand command)
    {
        switch (command.Kind)
        {
            case SimCommandKind.PlaceBuilding: return ApplyPlaceBuilding(command);
            case SimCommandKind.UpgradeBuilding: return ApplyUpgradeBuilding(command);
            case SimCommandKind.DemolishBuilding: return ApplyDemolishBuilding(command);
            case SimCommandKind.PlaceRoad: return ApplyPlaceRoad(command);
            case SimCommandKind.SetBuildingPriority: return ApplySetBuildingPriority(command);
            case SimCommandKind.SetTaxRate: return ApplySetTaxRate(command);
            case SimCommandKind.TrainUnit: return ApplyTrainUnit(command);
            case SimCommandKind.CreateTradeRoute: return ApplyCreateTradeRoute(command);
            case SimCommandKind.CancelTradeRoute: return ApplyCancelTradeRoute(command);
            case SimCommandKind.AssignCaravanEscort: return ApplyAssignCaravanEscort(command);
            case SimCommandKind.AdvanceEra: return ApplyAdvanceEra(command);
            case SimCommandKind.ActivateSocialCore: return ApplyActivateSocialCore(command);
            case SimCommandKind.BuyCyberUpgrade: return ApplyBuyCyberUpgrade(command);
            case SimCommandKind.MoveHero: return ApplyMoveHero(command);
            case SimCommandKind.EquipHeroItem: return ApplyEquipHeroItem(command);
            case SimCommandKind.UnequipHeroItem: return ApplyUnequipHeroItem(command);
            case SimCommandKind.SetHeroStation: return ApplySetHeroStation(command);
            case SimCommandKind.ReviveHero: return ApplyReviveHero(command);
            case SimCommandKind.ClearHeroCamp: return ApplyClearHeroCamp(command);
            case SimCommandKind.ExploreHeroCamp: return ApplyExploreHeroCamp(command);
            case SimCommandKind.CraftHeroItem: return ApplyCraftHeroItem(command);
            case SimCommandKind.LearnHeroAbility: return ApplyLearnHeroAbility(command);
            case SimCommandKind.UseHeroAbility: return ApplyUseHeroAbility(command);
            case SimCommandKind.PossessCitizen: return ApplyPossessCitizen(command);
            case SimCommandKind.PossessHero: return ApplyPossessHero(command);
            case SimCommandKind.ReleasePossession: return ApplyReleasePossession(command);
            case SimCommandKind.MoveControlled: return ApplyMoveControlled(command);
            case SimCommandKind.ControlledPickup: return ApplyControlledPickup(command);
            case SimCommandKind.ControlledDeliver: return ApplyControlledDeliver(command);
            case SimCommandKind.ControlledConsume: return ApplyControlledConsume(command);
            case SimCommandKind.ControlledWorkShift: return ApplyControlledWorkShift(command);
            case SimCommandKind.LaunchExpedition: return ApplyLaunchExpedition(command);
            case SimCommandKind.BuildWorldRoute: return ApplyBuildWorldRoute(command);
            case SimCommandKind.SetWorldDiplomacy: return ApplySetWorldDiplomacy(command);
            case SimCommandKind.SendHeroToWorld: return ApplySendHeroToWorld(command);
            case SimCommandKind.RecallHeroFromWorld: return ApplyRecallHeroFromWorld(command);
            case SimCommandKind.SendAidTroops: return ApplySendAidTroops(command);
            case SimCommandKind.AllianceMembershipSync: return ApplyAllianceMembershipSync(command);
            case SimCommandKind.AllianceMemberSync: return ApplyAllianceMemberSync(command);
            case SimCommandKind.AllianceTradeResult: return ApplyAllianceTradeResult(command);
            case SimCommandKind.AllianceAidResult: return ApplyAllianceAidResult(command);
            case SimCommandKind.AllianceWarContribution: return ApplyAllianceWarContribution(command);
            case SimCommandKind.JointWarResult: return ApplyJointWarResult(command);
            case SimCommandKind.AllianceSeasonSync: return ApplyAllianceSeasonSync(command);
            case SimCommandKind.SetHighStakesOptIn: return ApplySetHighStakesOptIn(command);
            case SimCommandKind.CaptureWarResult: return ApplyCaptureWarResult(command);
            case SimCommandKind.TributeResult: return ApplyTributeResult(command);
            case SimCommandKind.RebellionResult: return ApplyRebellionResult(command);
            case SimCommandKind.RansomFreedom: return ApplyRansomFreedom(command);
            case SimCommandKind.CapitalMigrationResult: return ApplyCapitalMigrationResult(command);
            case SimCommandKind.LandOwnershipSync: return ApplyLandOwnershipSync(command);
            case SimCommandKind.CitizenshipSync: return ApplyCitizenshipSync(command);
            case SimCommandKind.CountryEconomySync: return ApplyCountryEconomySync(command);
            case SimCommandKind.VoteSync: return ApplyVoteSync(command);
            case SimCommandKind.TaxSync: return ApplyTaxSync(command);
            case SimCommandKind.SanctionSync: return ApplySanctionSync(command);
            case SimCommandKind.TerritoryWarResult: return ApplyTerritoryWarResult(command);
            default: return false;
        }
    }

    /// <summary>
    /// Buildings stay in id order (ids only grow and a restore keeps the saved order), so a binary
    /// search finds one without scanning the whole town.
    /// </summary>
    private SimBuilding? FindByIdOrNull(int id)
    {
        var low = 0;
        var high = _buildings.Count - 1;
        while (low <= high)
        {
            var middle = low + ((high - low) / 2);
            var candidateId = _buildings[middle].Id;
            if (candidateId == id)
            {
                return _buildings[middle];
            }

            if (candidateId < id)
            {
                low = middle + 1;
            }
            else
            {
                high = middle - 1;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches any tile under a building's footprint, not just its anchor tile, so the lowest id
    /// wins where footprints would overlap.
    /// </summary>
    private SimBuilding? FindAtPosition(Int2 tile)
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (FootprintContains(building.Kind, building.Position, tile))
            {
                return building;
            }
        }

        return null;
    }

    /// <summary>
    /// The first building of the kind in id order that is not a ruin: a ruin serves as nothing
    /// (training would otherwise keep checking a burnt storehouse while a new one stands).
    /// </summary>
    private SimBuilding? FindOptional(BuildingKind kind)
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            if (_buildings[index].Kind == kind && !_buildings[index].IsRuined)
            {
                return _buildings[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Citizens are kept in id order like buildings, so the same binary search applies.
    /// </summary>
    private SimCitizen? FindCitizen(int id)
    {
        var low = 0;
        var high = _citizens.Count - 1;
        while (low <= high)
        {
            var middle = low + ((high - low) / 2);
            var candidateId = _citizens[middle].Id;
            if (candidateId == id)
            {
                return _citizens[middle];
            }

            if (candidateId < id)
            {
                low = middle + 1;
            }
            else
            {
                high = middle - 1;
            }
        }

        return null;
    }

    /// <summary>
    /// Pays only when the treasury covers the whole amount, so a failed payment leaves it as it was.
    /// </summary>
    private bool TrySpendCoins(Fix amount)
    {
        if (amount <= Fix.Zero)
        {
            return true;
        }

        if (TreasuryCoins < amount)
        {
            return false;
        }

        TreasuryCoins -= amount;
        return true;
    }

    /// <summary>
    /// Income, rewards and mirrored transfers; a negative amount is a charge that may not be
    /// refused, so it can take the treasury below zero.
    /// </summary>
    private void AddCoins(Fix amount)
    {
        TreasuryCoins += amount;
    }

    /// <summary>
    /// The town hall and storehouses hold the city's common stock; burning or ruined ones hold
    /// nothing usable.
    /// </summary>
    private static bool IsStorageBuilding(SimBuilding building)
    {
        return (building.Kind == BuildingKind.TownHall || building.Kind == BuildingKind.Storage)
            && !building.IsBurning
            && !building.IsRuined;
    }

    private int CountStoredGoods(ResourceId resource)
    {
        var total = 0;
        for (var index = 0; index < _buildings.Count; index++)
        {
            if (IsStorageBuilding(_buildings[index]))
            {
                total = checked(total + _buildings[index].Get(resource));
            }
        }

        return total;
    }

    /// <summary>
    /// All or nothing across the storage buildings in id order, so a cost is never half paid.
    /// </summary>
    private bool TryTakeStoredGoods(ResourceId resource, int amount)
    {
        if (amount < 0 || CountStoredGoods(resource) < amount)
        {
            return false;
        }

        var remaining = amount;
        for (var index = 0; index < _buildings.Count && remaining > 0; index++)
        {
            var building = _buildings[index];
            if (!IsStorageBuilding(building))
            {
                continue;
            }

            var taken = Math.Min(remaining, building.Get(resource));
            building.TryConsume(resource, taken);
            remaining -= taken;
        }

        return true;
    }

    /// <summary>
    /// Fills the storage buildings in id order up to their caps and returns how much found room;
    /// the caller decides what happens to the rest.
    /// </summary>
    private int AddStoredGoods(ResourceId resource, int amount)
    {
        var stored = 0;
        for (var index = 0; index < _buildings.Count && stored < amount; index++)
        {
            var building = _buildings[index];
            if (IsStorageBuilding(building))
            {
                stored += AddToBuilding(building, resource, amount - stored);
            }
        }

        return stored;
    }

    /// <summary>
    /// How much AddStoredGoods would place now, so a settlement can check before it pays.
    /// </summary>
    private int GetStorageRoom(ResourceId resource)
    {
        var room = 0;
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (IsStorageBuilding(building))
            {
                room = checked(room + Math.Max(0, Math.Min(building.FreeStorage, building.FreeStorageFor(resource))));
            }
        }

        return room;
    }

    /// <summary>
    /// Adds as much as both of the building's caps allow and returns that amount.
    /// </summary>
    private static int AddToBuilding(SimBuilding building, ResourceId resource, int amount)
    {
        var fits = Math.Max(0, Math.Min(amount, Math.Min(building.FreeStorage, building.FreeStorageFor(resource))));
        if (fits > 0)
        {
            building.Add(resource, fits);
        }

        return fits;
    }

    /// <summary>
    /// A balance whose starting stock exceeds the town hall's caps loses the excess instead of
    /// failing the seed.
    /// </summary>
    private void AddStartingStock(SimBuilding townHall)
    {
        AddToBuilding(townHall, ResourceId.Wood, _balance.StartingWood);
        AddToBuilding(townHall, ResourceId.Stone, _balance.StartingStone);
        AddToBuilding(townHall, ResourceId.Wheat, _balance.StartingWheat);
        AddToBuilding(townHall, ResourceId.Bread, _balance.StartingBread);
        AddToBuilding(townHall, ResourceId.Berries, _balance.StartingBerries);
        AddToBuilding(townHall, ResourceId.Tools, _balance.StartingTools);
    }
}
