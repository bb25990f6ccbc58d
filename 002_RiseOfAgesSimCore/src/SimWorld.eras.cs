namespace RiseOfAges.SimCore;

/// <summary>
/// Era progress and advance, the social core with prestige, cyber upgrades bought with data, and
/// the singularity victory.
/// </summary>
public sealed partial class SimWorld
{
    private readonly List<SimCyberUpgradeState> _cyberUpgrades = new List<SimCyberUpgradeState>();
    private bool _singularityVictoryAchieved;
    private int _singularityVictoryTick;
    private bool _socialCoreActive;
    private int _prestigeRating;

    public int SingularityVictoryTick => _singularityVictoryTick;

    /// <summary>
    /// Progress toward the next era of the catalog. Only requirements above zero count as
    /// thresholds; an era with no enabled transition, or whose next era the catalog lacks, has no
    /// thresholds, so it reads as the last era and is never unlocked.
    /// </summary>
    public EraTransitionProgress EraTransitionProgress
    {
        get
        {
            var transition = _balance.EraTransition;
            var townHall = FindOptional(BuildingKind.TownHall);
            var townHallLevel = townHall == null || townHall.IsRuined ? 0 : townHall.Level;
            var population = _citizens.Count;
            var tools = Get(ResourceId.Tools);
            var totalHomes = 0;
            var homesAtLevel = 0;
            for (var index = 0; index < _buildings.Count; index++)
            {
                var building = _buildings[index];
                if (building.Kind == BuildingKind.Hut && !building.IsRuined)
                {
                    totalHomes++;
                    if (building.Level >= transition.RequiredHomeLevel)
                    {
                        homesAtLevel++;
                    }
                }
            }

            var hasNextEra = transition.IsEnabled && FindCatalogEra(transition.ToEraIndex) != null;
            var total = 0;
            var fulfilled = 0;
            if (hasNextEra)
            {
                CountThreshold(transition.RequiredTownHallLevel > 0, townHallLevel >= transition.RequiredTownHallLevel, ref total, ref fulfilled);
                CountThreshold(transition.RequiredPopulation > 0, population >= transition.RequiredPopulation, ref total, ref fulfilled);
                var homePercent = totalHomes <= 0 ? 0 : (homesAtLevel * 100) / totalHomes;
                CountThreshold(transition.RequiredHomeLevelPercent > 0, homePercent >= transition.RequiredHomeLevelPercent, ref total, ref fulfilled);
                CountThreshold(transition.RequiredTreasury > Fix.Zero, TreasuryCoins >= transition.RequiredTreasury, ref total, ref fulfilled);
                CountThreshold(transition.RequiredTools > 0, tools >= transition.RequiredTools, ref total, ref fulfilled);
            }

            return new EraTransitionProgress(
                CurrentEraIndex,
                hasNextEra ? transition.ToEraIndex : CurrentEraIndex,
                fulfilled,
                total,
                townHallLevel,
                transition.RequiredTownHallLevel,
                population,
                transition.RequiredPopulation,
                transition.RequiredHomeLevel,
                homesAtLevel,
                totalHomes,
                transition.RequiredHomeLevelPercent,
                TreasuryCoins,
                transition.RequiredTreasury,
                tools,
                transition.RequiredTools);
        }
    }

    /// <summary>
    /// The social layer: prestige earned in the world plus the influence upgrades, the power other
    /// cities are matched against, the upgrade bonuses, the aid missions still under way and the
    /// whole cyber tree with the level owned (0 for one not bought yet) and the next level's cost.
    /// </summary>
    public SimSocialPrestigeReadModel SocialPrestige
    {
        get
        {
            var warfare = GetCyberBonusPercent(CyberUpgradeBranch.Warfare);
            var influence = GetCyberBonusPercent(CyberUpgradeBranch.Influence);
            var missions = new List<SimAidMissionReadModel>();
            for (var index = 0; index < _aidMissions.Count; index++)
            {
                if (_aidMissions[index].Stage != SimAidMissionStage.Complete)
                {
                    missions.Add(new SimAidMissionReadModel(_aidMissions[index]));
                }
            }

            var tree = _balance.CyberUpgrades;
            var upgrades = new SimCyberUpgradeReadModel[tree.Count];
            for (var index = 0; index < upgrades.Length; index++)
            {
                upgrades[index] = new SimCyberUpgradeReadModel(tree[index], FindCyberUpgrade(tree[index].Id)?.Level ?? 0);
            }

            return new SimSocialPrestigeReadModel(
                _socialCoreActive,
                GetPlayerPowerRating(warfare),
                checked(_prestigeRating + influence),
                GetCyberEconomyBonusPercent(),
                warfare,
                influence,
                missions.ToArray(),
                upgrades);
        }
    }

    /// <summary>
    /// The singularity milestone is the first spacecraft the city holds: the tick it is finished is
    /// its launch. The game goes on afterwards, so nothing stops or resets here.
    /// </summary>
    private void TickEras()
    {
        if (!_singularityVictoryAchieved && Get(ResourceId.Spacecraft) > 0)
        {
            _singularityVictoryAchieved = true;
            _singularityVictoryTick = Tick;
        }
    }

    /// <summary>
    /// Moves the world to the next era of the catalog once every threshold holds. Nothing is
    /// charged; the new balance brings its unlocks and units, storages take the new era's caps, and
    /// the idle troops follow their unit ids into the new unit table.
    /// </summary>
    private bool ApplyAdvanceEra(SimCommand command)
    {
        var progress = EraTransitionProgress;
        var next = FindCatalogEra(progress.NextEraIndex);
        if (!progress.IsUnlocked || next == null)
        {
            return false;
        }

        var previousUnits = _balance.BattleUnits;
        _balance = next;
        RemapGarrisonCounts(previousUnits);
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (building.StorageCapacity <= 0)
            {
                continue;
            }

            // A cap may never exceed the building's total, so the new era's caps are cut to it.
            var caps = _balance.CopyResourceStorageCapacitiesForLevel(building.Kind, building.Level);
            for (var resource = 0; resource < caps.Length; resource++)
            {
                caps[resource] = Math.Min(caps[resource], building.StorageCapacity);
            }

            building.ExpandStorageCapacities(caps);
        }

        return true;
    }

    /// <summary>
    /// The social core opens aid, prestige and the cyber tree; it is switched on once.
    /// </summary>
    private bool ApplyActivateSocialCore(SimCommand command)
    {
        if (_socialCoreActive)
        {
            return false;
        }

        _socialCoreActive = true;
        return true;
    }

    /// <summary>
    /// Buys the next level of an upgrade (UnitId) with data, chips and AI cores taken from any
    /// building of the city, as those goods never reach ordinary storage. The tree has no top
    /// level; a prerequisite must be owned first, and the social core must be on.
    /// </summary>
    private bool ApplyBuyCyberUpgrade(SimCommand command)
    {
        if (!_socialCoreActive || !_balance.TryGetCyberUpgrade(command.UnitId, out var definition))
        {
            return false;
        }

        var owned = FindCyberUpgrade(definition.Id);
        if (definition.PrerequisiteId.Length > 0 && (FindCyberUpgrade(definition.PrerequisiteId)?.Level ?? 0) <= 0)
        {
            return false;
        }

        var level = owned?.Level ?? 0;
        var data = definition.GetDataCost(level);
        var chips = definition.GetChipsCost(level);
        var aiCores = definition.GetAiCoreCost(level);
        if (Get(ResourceId.Data) < data || Get(ResourceId.Chips) < chips || Get(ResourceId.AiCore) < aiCores)
        {
            return false;
        }

        TakeCityGoods(ResourceId.Data, data);
        TakeCityGoods(ResourceId.Chips, chips);
        TakeCityGoods(ResourceId.AiCore, aiCores);
        if (owned == null)
        {
            owned = new SimCyberUpgradeState(definition.Id, 0);
            _cyberUpgrades.Add(owned);
        }

        owned.IncreaseLevel();
        return true;
    }

    private SimCyberUpgradeState? FindCyberUpgrade(string id)
    {
        for (var index = 0; index < _cyberUpgrades.Count; index++)
        {
            if (string.Equals(_cyberUpgrades[index].Id, id, StringComparison.Ordinal))
            {
                return _cyberUpgrades[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Takes from the buildings in id order (a burning or ruined one holds nothing); the caller has
    /// checked the city's total with Get, as the HUD does.
    /// </summary>
    private void TakeCityGoods(ResourceId resource, int amount)
    {
        for (var index = 0; index < _buildings.Count && amount > 0; index++)
        {
            var taken = Math.Min(amount, _buildings[index].Get(resource));
            _buildings[index].TryConsume(resource, taken);
            amount -= taken;
        }
    }

    /// <summary>
    /// The city's strength as other cities see it: the idle garrison's attack, defense and health,
    /// raised by the warfare upgrades, plus its people weighted by the era they live in.
    /// </summary>
    private int GetPlayerPowerRating(int warfareBonusPercent)
    {
        var army = 0;
        var units = _balance.BattleUnits;
        for (var index = 0; index < _garrisonCounts.Length && index < units.Count; index++)
        {
            army = checked(army + (_garrisonCounts[index] * GetWorldUnitPower(units.GetAt(index))));
        }

        return checked((army * (100 + warfareBonusPercent) / 100) + (_citizens.Count * CurrentEraIndex));
    }

    private static void CountThreshold(bool required, bool met, ref int total, ref int fulfilled)
    {
        if (required)
        {
            total++;
            if (met)
            {
                fulfilled++;
            }
        }
    }

    /// <summary>
    /// The summed bonus of every economy-branch upgrade the city owns, at its current level.
    /// </summary>
    private int GetCyberEconomyBonusPercent() => GetCyberBonusPercent(CyberUpgradeBranch.Economy);

    private int GetCyberBonusPercent(CyberUpgradeBranch branch)
    {
        var total = 0;
        for (var index = 0; index < _cyberUpgrades.Count; index++)
        {
            var upgrade = _cyberUpgrades[index];
            if (_balance.TryGetCyberUpgrade(upgrade.Id, out var definition) && definition.Branch == branch)
            {
                total = checked(total + definition.GetEffectiveBonus(upgrade.Level));
            }
        }

        return total;
    }

    private SimCyberUpgradeSnapshot[] CaptureCyberUpgradeSnapshots()
    {
        var snapshots = new SimCyberUpgradeSnapshot[_cyberUpgrades.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            snapshots[index] = new SimCyberUpgradeSnapshot(_cyberUpgrades[index].Id, _cyberUpgrades[index].Level);
        }

        return snapshots;
    }

    private void RestoreEras(SimWorldSnapshot snapshot)
    {
        _singularityVictoryAchieved = snapshot.SingularityVictoryAchieved;
        _singularityVictoryTick = snapshot.SingularityVictoryTick;
        _socialCoreActive = snapshot.SocialCoreActive;
        _prestigeRating = snapshot.PrestigeRating;
        _cyberUpgrades.Clear();
        foreach (var s in snapshot.CyberUpgrades)
        {
            _cyberUpgrades.Add(new SimCyberUpgradeState(s.Id, s.Level));
        }
    }
}
