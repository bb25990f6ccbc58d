namespace RiseOfAges.SimCore;

/// <summary>
/// Heroes: the roster, gear and inventory, camps, crafting, abilities, and direct control of a
/// hero or a citizen (possession).
/// </summary>
public sealed partial class SimWorld
{
    /// <summary>
    /// A walking body covers a tile in this many ticks, so the client's one step per 18 ticks
    /// always lands before the next step is asked for.
    /// </summary>
    private const int HeroTicksPerTile = 6;
    private const int HeroCampWaves = 3;
    private const string HeroCampUnitId = "hero";
    private const int HeroCampSpeed = 4;
    /// <summary>
    /// Per point of difficulty on a won camp (doubled at a boss), so a difficulty-4 camp lifts a
    /// new hero to level 2 and a boss after it to level 3.
    /// </summary>
    private const int HeroCampExperiencePerDifficulty = 10;
    private const int HeroCampCoinsPerDifficulty = 5;
    private const int HeroCampResourcesPerDifficulty = 2;
    /// <summary>
    /// Recovery per point of vigor lost in a camp, so a clean win leaves the hero ready at once.
    /// </summary>
    private const int HeroRecoveryTicksPerWound = 6;
    private const int HeroReviveCooldownTicks = 180;
    private const int HeroReviveRecoveryTicks = 60;

    /// <summary>
    /// The world's own camps: 002 has no camp catalog, so the tiles the scripts send the hero to
    /// and the HUD's dangerous camp (difficulty 8 or more), their difficulty, loot and boss flag
    /// live here. Ids are fixed for ClearedHeroCamps.
    /// </summary>
    private static readonly HeroCampDefinition[] HeroCamps =
    {
        new HeroCampDefinition(1, "Волчье логово", new Int2(-12, 14), 2, false, ResourceId.Berries, "lucky_charm"),
        new HeroCampDefinition(2, "Стоянка разбойников", new Int2(-18, 15), 4, false, ResourceId.Wood, "bronze_blade"),
        new HeroCampDefinition(3, "Лагерь вождя Клыка", new Int2(17, -14), 5, true, ResourceId.Stone, "iron_talisman"),
        new HeroCampDefinition(4, "Каменный острог", new Int2(22, -12), 6, false, ResourceId.Stone, "gear_halberd"),
        new HeroCampDefinition(5, "Курганный стан", new Int2(-22, 16), 6, false, ResourceId.Wood, "steam_plate"),
        new HeroCampDefinition(6, "Крепость Железного вождя", new Int2(24, 16), 7, true, ResourceId.Stone, "clockwork_seal"),
        new HeroCampDefinition(7, "Логово Костяного вождя", new Int2(-26, -20), 8, true, ResourceId.Stone, "iron_sword"),
    };

    private readonly List<SimHero> _heroes = new List<SimHero>();
    private readonly List<string> _heroInventory = new List<string>();
    private readonly List<int> _clearedHeroCamps = new List<int>();
    private readonly List<SimHeroCraftJob> _heroCraftJobs = new List<SimHeroCraftJob>();
    private SimPossessionState _possession = new SimPossessionState();
    private SimHero _hero = null!;
    private bool _heroRpgActive;

    /// <summary>
    /// The live primary hero; callers may act on it directly.
    /// </summary>
    public SimHero Hero => _hero;

    public IReadOnlyList<SimHero> Heroes => _heroes;

    public bool IsHeroRpgActive => _heroRpgActive;

    public IReadOnlyList<string> HeroInventory => _heroInventory;

    public IReadOnlyList<int> ClearedHeroCamps => _clearedHeroCamps;

    public IReadOnlyList<SimHeroCraftJob> HeroCraftJobs => _heroCraftJobs;

    public IReadOnlyList<HeroRecipeDefinition> HeroRecipes => _balance.HeroRecipes;

    public IReadOnlyList<HeroAbilityDefinition> HeroAbilities => _balance.HeroAbilities;

    public SimPossessionState Possession => _possession;

    /// <summary>
    /// Every standing hero base adds one roster slot per level, so upgrading the base is how the
    /// roster grows.
    /// </summary>
    public int HeroRosterCapacity
    {
        get
        {
            var capacity = 0;
            for (var index = 0; index < _buildings.Count; index++)
            {
                var building = _buildings[index];
                if (building.Kind == BuildingKind.HeroBase && !building.IsRuined)
                {
                    capacity = checked(capacity + building.Level);
                }
            }

            return capacity;
        }
    }

    public SimHeroCampReadModel[] GetHeroCampReadModels()
    {
        var camps = new SimHeroCampReadModel[HeroCamps.Length];
        for (var index = 0; index < camps.Length; index++)
        {
            var camp = HeroCamps[index];
            var loot = $"{GetHeroCampCoins(camp, camp.Difficulty).FloorToInt()} монет, {ResourceIds.ToCsvId(camp.LootResource)} {GetHeroCampResources(camp, camp.Difficulty)}";
            if (_balance.TryGetHeroItem(camp.DropItemId, out _))
            {
                loot += ", " + camp.DropItemId;
            }

            camps[index] = new SimHeroCampReadModel(
                camp.Id, camp.Name, camp.Position, camp.Difficulty, loot, camp.IsBoss, _clearedHeroCamps.Contains(camp.Id));
        }

        return camps;
    }

    public int GetHeroEffectiveAttack(int heroId)
    {
        var hero = FindHero(heroId);
        return hero == null ? 0 : checked(hero.Attack + SumHeroBonuses(hero, 0) + GetHeroSetBonus(hero, out _, out _));
    }

    public int GetHeroEffectiveDefense(int heroId)
    {
        var hero = FindHero(heroId);
        return hero == null ? 0 : checked(hero.Defense + SumHeroBonuses(hero, 1) + GetHeroSetBonus(hero, out _, out _));
    }

    /// <summary>
    /// A fallen hero has no health to fight with until revived, whatever the gear adds.
    /// </summary>
    public int GetHeroEffectiveHealth(int heroId)
    {
        var hero = FindHero(heroId);
        if (hero == null || hero.IsFallen)
        {
            return 0;
        }

        return checked(hero.Health + SumHeroBonuses(hero, 2) + (2 * GetHeroSetBonus(hero, out _, out _)));
    }

    /// <summary>
    /// Names the rarity most of the equipped items share and how many of the three slots hold it;
    /// only a full set of three pays its bonus.
    /// </summary>
    public string GetHeroSetSummary(int heroId)
    {
        var hero = FindHero(heroId);
        if (hero == null)
        {
            return string.Empty;
        }

        var bonus = GetHeroSetBonus(hero, out var rarity, out var pieces);
        if (pieces == 0)
        {
            return "нет";
        }

        return bonus > 0
            ? $"{rarity} {pieces}/3: +{bonus} атака, +{bonus} защита, +{2 * bonus} здоровье"
            : $"{rarity} {pieces}/3";
    }

    /// <summary>
    /// Checked in the order the player can fix them: the recipe and its era, the hero base, the
    /// workshop that forges it, then each input in the city's storage.
    /// </summary>
    public string GetHeroCraftFailure(string itemId)
    {
        if (!_balance.TryGetHeroRecipe(itemId, out var recipe))
        {
            return $"Нет рецепта для {itemId}.";
        }

        if (recipe.RequiredEra > CurrentEraIndex)
        {
            return $"Нужна эпоха {recipe.RequiredEra}.";
        }

        if (!_heroRpgActive)
        {
            return "Нужна база героев.";
        }

        if (FindHeroWorkshop(recipe.RequiredBuildingLevel) == null)
        {
            return $"Нужна мастерская инструментов уровня {recipe.RequiredBuildingLevel}.";
        }

        for (var index = 0; index < recipe.Inputs.Length; index++)
        {
            var needed = recipe.Inputs[index];
            var stored = CountStoredGoods((ResourceId)index);
            if (needed > 0 && stored < needed)
            {
                return $"Не хватает {ResourceIds.ToCsvId((ResourceId)index)}: нужно {needed}, есть {stored}.";
            }
        }

        return string.Empty;
    }

    public string GetHeroAbilityFailure(int heroId, string abilityId)
    {
        var hero = FindHero(heroId);
        if (hero == null)
        {
            return $"Нет героя {heroId}.";
        }

        if (!_balance.TryGetHeroAbility(abilityId, out var ability))
        {
            return $"Нет способности {abilityId}.";
        }

        if (!_heroRpgActive)
        {
            return "Нужна база героев.";
        }

        if (hero.HasLearnedAbility(abilityId))
        {
            return "Уже изучено.";
        }

        if (hero.Level < ability.LevelRequirement)
        {
            return $"Нужен уровень {ability.LevelRequirement}.";
        }

        if (ability.PrerequisiteId.Length > 0 && !hero.HasLearnedAbility(ability.PrerequisiteId))
        {
            return $"Сначала изучи {ability.PrerequisiteId}.";
        }

        if (hero.AbilityPoints < ability.PointCost)
        {
            return $"Нужно очков способностей: {ability.PointCost}.";
        }

        return string.Empty;
    }

    public bool CanLearnHeroAbility(int heroId, string abilityId)
    {
        return GetHeroAbilityFailure(heroId, abilityId).Length == 0;
    }

    /// <summary>
    /// The primary hero always leads the roster.
    /// </summary>
    private void SetPrimaryHero(SimHero hero)
    {
        _hero = hero;
        _heroes.Remove(hero);
        _heroes.Insert(0, hero);
    }

    /// <summary>
    /// The first standing hero base opens the hero game for good and hands the hero a starting kit;
    /// the roster then fills up to the bases' slots, and moves and forge jobs finish on their tick.
    /// </summary>
    private void TickHeroes()
    {
        var heroBase = FindHeroBase();
        if (!_heroRpgActive && heroBase != null)
        {
            _heroRpgActive = true;
            GrantHeroStarterKit();
        }

        if (_heroRpgActive && heroBase != null)
        {
            var capacity = HeroRosterCapacity;
            while (_heroes.Count < capacity)
            {
                _heroes.Add(CreateRecruitHero(heroBase.Position));
            }
        }

        for (var index = 0; index < _heroes.Count; index++)
        {
            _heroes[index].CompleteMoveIfDue(Tick);
        }

        if (_possession.BodyKind == PossessionBodyKind.Citizen && FindCitizen(_possession.BodyId) == null)
        {
            ReleasePossessedBody();
        }

        _possession.CompleteMoveIfDue(Tick);
        for (var index = 0; index < _heroCraftJobs.Count; index++)
        {
            if (_heroCraftJobs[index].IsComplete(Tick))
            {
                _heroInventory.Add(_heroCraftJobs[index].ItemId);
                _heroCraftJobs.RemoveAt(index);
                index--;
            }
        }
    }

    /// <summary>
    /// Moves the primary hero; a hero on a world mission or fallen cannot be steered.
    /// </summary>
    private bool ApplyMoveHero(SimCommand command)
    {
        if (_hero.IsFallen || IsHeroAwayInWorld(_hero.Id))
        {
            return false;
        }

        MoveHeroTo(_hero, command.Position);
        return true;
    }

    /// <summary>
    /// The item must be in the inventory, fit the slot and the hero's level; whatever the slot
    /// held goes back to the inventory.
    /// </summary>
    private bool ApplyEquipHeroItem(SimCommand command)
    {
        var hero = FindHero(command.BuildingId);
        var slot = (HeroItemSlot)command.Count;
        if (hero == null
            || hero.IsFallen
            || !_heroInventory.Contains(command.UnitId)
            || !_balance.TryGetHeroItem(command.UnitId, out var item)
            || item.Slot != slot
            || hero.Level < item.LevelRequirement)
        {
            return false;
        }

        _heroInventory.Remove(command.UnitId);
        var previous = hero.Unequip(slot);
        if (previous.Length > 0)
        {
            _heroInventory.Add(previous);
        }

        hero.Equip(slot, item.Id);
        return true;
    }

    private bool ApplyUnequipHeroItem(SimCommand command)
    {
        var hero = FindHero(command.BuildingId);
        if (hero == null || !Enum.IsDefined(typeof(HeroItemSlot), command.Count))
        {
            return false;
        }

        var removed = hero.Unequip((HeroItemSlot)command.Count);
        if (removed.Length == 0)
        {
            return false;
        }

        _heroInventory.Add(removed);
        return true;
    }

    /// <summary>
    /// The hero walks to the new station at once, where it stands guard and returns after camps.
    /// </summary>
    private bool ApplySetHeroStation(SimCommand command)
    {
        var hero = FindHero(command.BuildingId);
        if (hero == null || hero.IsFallen || IsHeroAwayInWorld(hero.Id))
        {
            return false;
        }

        hero.SetStation(command.Position);
        MoveHeroTo(hero, command.Position);
        return true;
    }

    /// <summary>
    /// A fallen hero comes back at its home once the revive cooldown is over, then needs a while
    /// to recover before it can fight again.
    /// </summary>
    private bool ApplyReviveHero(SimCommand command)
    {
        var hero = FindHero(command.BuildingId);
        if (hero == null || !hero.IsFallen || hero.ReviveCooldownUntilTick > Tick)
        {
            return false;
        }

        hero.ReviveAt(GetHeroHome(hero), checked(Tick + HeroReviveRecoveryTicks));
        return true;
    }

    private bool ApplyClearHeroCamp(SimCommand command)
    {
        return ResolveHeroCampEncounter(command, true);
    }

    private bool ApplyExploreHeroCamp(SimCommand command)
    {
        return ResolveHeroCampEncounter(command, false);
    }

    /// <summary>
    /// The inputs leave storage when the job starts, so the same goods cannot feed two jobs; the
    /// item reaches the inventory when the job completes.
    /// </summary>
    private bool ApplyCraftHeroItem(SimCommand command)
    {
        if (GetHeroCraftFailure(command.UnitId).Length > 0)
        {
            return false;
        }

        _balance.TryGetHeroRecipe(command.UnitId, out var recipe);
        for (var index = 0; index < recipe.Inputs.Length; index++)
        {
            TryTakeStoredGoods((ResourceId)index, recipe.Inputs[index]);
        }

        var jobId = 1;
        for (var index = 0; index < _heroCraftJobs.Count; index++)
        {
            jobId = Math.Max(jobId, _heroCraftJobs[index].Id + 1);
        }

        var workshop = FindHeroWorkshop(recipe.RequiredBuildingLevel)!;
        _heroCraftJobs.Add(new SimHeroCraftJob(jobId, recipe.ItemId, Tick, recipe.DurationTicks, workshop.Id));
        return true;
    }

    private bool ApplyLearnHeroAbility(SimCommand command)
    {
        if (GetHeroAbilityFailure(command.BuildingId, command.UnitId).Length > 0)
        {
            return false;
        }

        _balance.TryGetHeroAbility(command.UnitId, out var ability);
        return FindHero(command.BuildingId)!.LearnAbility(ability.Id, ability.PointCost);
    }

    /// <summary>
    /// Only a learned active ability, off cooldown, on a hero fit to act; its bonuses hold while
    /// the cooldown runs.
    /// </summary>
    private bool ApplyUseHeroAbility(SimCommand command)
    {
        var hero = FindHero(command.BuildingId);
        if (hero == null
            || !_balance.TryGetHeroAbility(command.UnitId, out var ability)
            || !ability.IsActive
            || !hero.HasLearnedAbility(ability.Id)
            || hero.IsRecovering(Tick)
            || hero.ActiveAbilityCooldownUntilTick > Tick)
        {
            return false;
        }

        hero.UseAbility(ability.Id, checked(Tick + ability.CooldownTicks));
        return true;
    }

    /// <summary>
    /// The body starts where the citizen works, or at home when it has no work. One body at a
    /// time: a held body must be released first.
    /// </summary>
    private bool ApplyPossessCitizen(SimCommand command)
    {
        var citizen = FindCitizen(command.BuildingId);
        if (citizen == null || _possession.IsActive)
        {
            return false;
        }

        var place = FindByIdOrNull(citizen.WorkBuildingId) ?? FindByIdOrNull(citizen.HomeBuildingId);
        if (place == null)
        {
            return false;
        }

        _possession.Possess(PossessionBodyKind.Citizen, citizen.Id, place.Position, Tick);
        return true;
    }

    /// <summary>
    /// A hero already walking keeps walking; the body follows the same path.
    /// </summary>
    private bool ApplyPossessHero(SimCommand command)
    {
        var hero = FindHero(command.BuildingId);
        if (hero == null || hero.IsFallen || IsHeroAwayInWorld(hero.Id) || _possession.IsActive)
        {
            return false;
        }

        hero.CompleteMoveIfDue(Tick);
        _possession.Possess(PossessionBodyKind.Hero, hero.Id, hero.Position, Tick);
        if (hero.IsMoving)
        {
            _possession.MoveTo(hero.TargetPosition, Tick, hero.MoveStartTick + hero.MoveDurationTicks - Tick);
        }

        return true;
    }

    private bool ApplyReleasePossession(SimCommand command)
    {
        if (!_possession.IsActive)
        {
            return false;
        }

        ReleasePossessedBody();
        return true;
    }

    private bool ApplyMoveControlled(SimCommand command)
    {
        if (!_possession.IsActive)
        {
            return false;
        }

        if (_possession.BodyKind == PossessionBodyKind.Hero)
        {
            var hero = FindHero(_possession.BodyId);
            if (hero == null || hero.IsFallen)
            {
                return false;
            }

            MoveHeroTo(hero, command.Position);
            return true;
        }

        _possession.MoveTo(command.Position, Tick, GetHeroTravelTicks(_possession.Position, command.Position));
        return true;
    }

    /// <summary>
    /// The body carries what a carrier carries, in one hand: empty hands and a standing building
    /// that holds the goods.
    /// </summary>
    private bool ApplyControlledPickup(SimCommand command)
    {
        var source = FindByIdOrNull(command.BuildingId);
        if (!_possession.IsActive
            || _possession.HasHeldCargo
            || source == null
            || source.IsBurning
            || source.IsRuined
            || command.Count > Math.Max(1, _balance.CarryCapacity)
            || !source.TryConsume(command.Resource, command.Count))
        {
            return false;
        }

        _possession.Pickup(command.Resource, command.Count, source.Id);
        return true;
    }

    /// <summary>
    /// All of the cargo must fit the target, or the body keeps it.
    /// </summary>
    private bool ApplyControlledDeliver(SimCommand command)
    {
        var target = FindByIdOrNull(command.BuildingId);
        if (!_possession.IsActive
            || !_possession.HasHeldCargo
            || target == null
            || target.IsBurning
            || target.IsRuined
            || !target.TryAdd(_possession.HeldResource, _possession.HeldAmount))
        {
            return false;
        }

        _possession.ClearCargo(target.Id);
        return true;
    }

    /// <summary>
    /// The citizen eats one unit of the first food the stores hold and drinks; with no food in
    /// store there is nothing to eat.
    /// </summary>
    private bool ApplyControlledConsume(SimCommand command)
    {
        var citizen = _possession.BodyKind == PossessionBodyKind.Citizen ? FindCitizen(_possession.BodyId) : null;
        if (citizen == null)
        {
            return false;
        }

        var foods = new[] { ResourceId.Bread, ResourceId.Meat, ResourceId.Berries };
        for (var index = 0; index < foods.Length; index++)
        {
            if (TryTakeStoredGoods(foods[index], 1))
            {
                citizen.Feed();
                citizen.ResetThirst();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The citizen takes a free place at the building under the profession that workplace hires.
    /// </summary>
    private bool ApplyControlledWorkShift(SimCommand command)
    {
        var citizen = _possession.BodyKind == PossessionBodyKind.Citizen ? FindCitizen(_possession.BodyId) : null;
        var building = FindByIdOrNull(command.BuildingId);
        if (citizen == null
            || building == null
            || building.IsBurning
            || building.IsRuined
            || building.WorkerSlots <= 0
            || (citizen.WorkBuildingId != building.Id && CountAssignedWorkers(building.Id) >= building.WorkerSlots))
        {
            return false;
        }

        AssignCitizenWork(citizen.Id, building.Id, GetWorkplaceProfession(building.Kind));
        _possession.WorkAt(building.Id);
        return true;
    }

    /// <summary>
    /// Three waves fought with the battle resolver: the camp attacks, the hero defends with its
    /// vigor (one unit per point of effective health) carried from wave to wave. The command may
    /// ask for a harder fight than the camp's own difficulty, never an easier one. A won camp is
    /// cleared and pays coins, goods, its item and experience; a lost wave ends the fight, and
    /// the hero falls when its vigor is gone or when it was sent to clear the camp at any cost.
    /// </summary>
    private bool ResolveHeroCampEncounter(SimCommand command, bool fightToTheEnd)
    {
        var hero = FindHero(command.BuildingId);
        var campIndex = FindHeroCampIndex(command.Position);
        if (!_heroRpgActive
            || hero == null
            || campIndex < 0
            || _clearedHeroCamps.Contains(HeroCamps[campIndex].Id)
            || hero.IsRecovering(Tick)
            || IsHeroAwayInWorld(hero.Id))
        {
            return false;
        }

        var camp = HeroCamps[campIndex];
        var difficulty = Math.Max(camp.Difficulty, command.Count);
        var catalog = CreateHeroCampCatalog(hero, difficulty);
        var vigorStart = GetHeroEffectiveHealth(hero.Id);
        var vigor = vigorStart;
        var stages = new List<BattleStageResult>(HeroCampWaves);
        var enemyStart = 0;
        var enemyLosses = 0;
        var wavesWon = 0;
        var hash = FnvOffsetBasis;
        for (var wave = 0; wave < HeroCampWaves && vigor > 0; wave++)
        {
            var enemies = CreateHeroCampWave(camp, difficulty, wave);
            var result = BattleResolver.Resolve(catalog, enemies, new[] { new BattleArmyStack(HeroCampUnitId, vigor) }, _prng.NextUInt64());
            var attackerDamage = 0;
            var defenderDamage = 0;
            var waveEnemyLosses = 0;
            for (var stage = 0; stage < result.Stages.Length; stage++)
            {
                attackerDamage = checked(attackerDamage + result.Stages[stage].AttackerDamage);
                defenderDamage = checked(defenderDamage + result.Stages[stage].DefenderDamage);
                waveEnemyLosses = checked(waveEnemyLosses + result.Stages[stage].AttackerLosses);
            }

            for (var index = 0; index < enemies.Length; index++)
            {
                enemyStart = checked(enemyStart + enemies[index].Count);
            }

            var vigorLeft = result.DefenderRemaining[0];
            var stageId = wave == 0 ? "scouting" : wave == 1 ? "waves" : camp.IsBoss ? "boss" : "rout";
            stages.Add(new BattleStageResult(stageId, attackerDamage, defenderDamage, waveEnemyLosses, vigor - vigorLeft));
            enemyLosses = checked(enemyLosses + waveEnemyLosses);
            vigor = vigorLeft;
            hash = unchecked((hash ^ result.Hash) * FnvPrime);
            if (result.Winner != BattleWinner.Defender)
            {
                break;
            }

            wavesWon++;
        }

        var won = wavesWon == HeroCampWaves;
        var bossFactor = camp.IsBoss ? 2 : 1;
        var experience = won
            ? checked(difficulty * HeroCampExperiencePerDifficulty * bossFactor)
            : checked(difficulty * HeroCampExperiencePerDifficulty * wavesWon / HeroCampWaves);
        var coins = Fix.Zero;
        var goods = 0;
        if (won)
        {
            _clearedHeroCamps.Add(camp.Id);
            coins = GetHeroCampCoins(camp, difficulty);
            AddCoins(coins);
            goods = AddStoredGoods(camp.LootResource, GetHeroCampResources(camp, difficulty));
            if (_balance.TryGetHeroItem(camp.DropItemId, out _))
            {
                _heroInventory.Add(camp.DropItemId);
            }
        }

        hero.AddExperience(experience);
        if (vigor <= 0 || (!won && fightToTheEnd))
        {
            hero.Fall(checked(Tick + HeroReviveCooldownTicks));
        }
        else
        {
            hero.RespawnAt(GetHeroHome(hero), checked(Tick + ((vigorStart - vigor) * HeroRecoveryTicksPerWound)));
        }

        if (_possession.BodyKind == PossessionBodyKind.Hero && _possession.BodyId == hero.Id)
        {
            ReleasePossessedBody();
        }

        AddBattleEvent(
            SimBattleEventKind.HeroEncounter, "hero_camp_" + camp.Id, won ? BattleWinner.Defender : BattleWinner.Attacker, hash,
            enemyStart, vigorStart, enemyLosses, vigorStart - vigor, checked((int)coins.Raw), goods, 0, 0, 0, string.Empty, 0, true,
            experience, stages.ToArray());
        return true;
    }

    /// <summary>
    /// The hero's camp strength is its effective attack plus the camp power of what it learned;
    /// each camp unit grows with the difficulty, and the chief is a double-strength bandit.
    /// </summary>
    private BattleUnitCatalog CreateHeroCampCatalog(SimHero hero, int difficulty)
    {
        var campPower = 0;
        for (var index = 0; index < hero.LearnedAbilityIds.Count; index++)
        {
            if (_balance.TryGetHeroAbility(hero.LearnedAbilityIds[index], out var ability))
            {
                campPower = checked(campPower + ability.CampPowerBonus);
            }
        }

        var attack = checked(2 + difficulty);
        var defense = 1 + (difficulty / 2);
        var health = checked(4 + (2 * difficulty));
        return new BattleUnitCatalog(new[]
        {
            new BattleUnitDefinition(
                HeroCampUnitId, checked(GetHeroEffectiveAttack(hero.Id) + campPower), GetHeroEffectiveDefense(hero.Id), 1,
                HeroCampSpeed + (hero.Level / 2), Fix.Zero),
            new BattleUnitDefinition("camp_bandit", attack, defense, health, HeroCampSpeed, Fix.Zero),
            new BattleUnitDefinition("camp_chief", 2 * attack, 2 * defense, 2 * health, HeroCampSpeed, Fix.Zero),
        });
    }

    /// <summary>
    /// Scouts first, then the main body, then the chief with guards at a boss camp or the
    /// stragglers elsewhere.
    /// </summary>
    private static BattleArmyStack[] CreateHeroCampWave(HeroCampDefinition camp, int difficulty, int wave)
    {
        if (wave == 0)
        {
            return new[] { new BattleArmyStack("camp_bandit", 1 + (difficulty / 2)) };
        }

        if (wave == 1)
        {
            return new[] { new BattleArmyStack("camp_bandit", 2 + difficulty) };
        }

        return camp.IsBoss
            ? new[] { new BattleArmyStack("camp_chief", 1), new BattleArmyStack("camp_bandit", difficulty / 2) }
            : new[] { new BattleArmyStack("camp_bandit", 1 + (difficulty / 2)) };
    }

    private static Fix GetHeroCampCoins(HeroCampDefinition camp, int difficulty)
    {
        return Fix.FromInt(checked(difficulty * HeroCampCoinsPerDifficulty * (camp.IsBoss ? 2 : 1)));
    }

    private static int GetHeroCampResources(HeroCampDefinition camp, int difficulty)
    {
        return checked(difficulty * HeroCampResourcesPerDifficulty * (camp.IsBoss ? 2 : 1));
    }

    private static int FindHeroCampIndex(Int2 position)
    {
        for (var index = 0; index < HeroCamps.Length; index++)
        {
            if (HeroCamps[index].Position == position)
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sums one stat over the equipped items, the passive abilities learned and the active
    /// ability while its cooldown runs. Stat 0 is attack, 1 defense, 2 health.
    /// </summary>
    private int SumHeroBonuses(SimHero hero, int stat)
    {
        var total = 0;
        var items = new[] { hero.WeaponItemId, hero.ArmorItemId, hero.AccessoryItemId };
        for (var index = 0; index < items.Length; index++)
        {
            if (_balance.TryGetHeroItem(items[index], out var item))
            {
                total = checked(total + (stat == 0 ? item.AttackBonus : stat == 1 ? item.DefenseBonus : item.HealthBonus));
            }
        }

        for (var index = 0; index < hero.LearnedAbilityIds.Count; index++)
        {
            if (_balance.TryGetHeroAbility(hero.LearnedAbilityIds[index], out var ability)
                && (!ability.IsActive || (hero.ActiveAbilityId == ability.Id && hero.ActiveAbilityCooldownUntilTick > Tick)))
            {
                total = checked(total + (stat == 0 ? ability.AttackBonus : stat == 1 ? ability.DefenseBonus : ability.HealthBonus));
            }
        }

        return total;
    }

    /// <summary>
    /// The rarity held by most equipped slots (the earlier slot wins a tie) and its count; three of
    /// a kind give a bonus equal to the lowest level any of them asks for.
    /// </summary>
    private int GetHeroSetBonus(SimHero hero, out string rarity, out int pieces)
    {
        var items = new[] { hero.WeaponItemId, hero.ArmorItemId, hero.AccessoryItemId };
        var definitions = new List<HeroItemDefinition>(items.Length);
        for (var index = 0; index < items.Length; index++)
        {
            if (_balance.TryGetHeroItem(items[index], out var item))
            {
                definitions.Add(item);
            }
        }

        rarity = string.Empty;
        pieces = 0;
        var bonus = 0;
        for (var index = 0; index < definitions.Count; index++)
        {
            var count = 0;
            var lowestLevel = int.MaxValue;
            for (var other = 0; other < definitions.Count; other++)
            {
                if (string.Equals(definitions[other].Rarity, definitions[index].Rarity, StringComparison.Ordinal))
                {
                    count++;
                    lowestLevel = Math.Min(lowestLevel, definitions[other].LevelRequirement);
                }
            }

            if (count > pieces)
            {
                rarity = definitions[index].Rarity;
                pieces = count;
                bonus = count == items.Length ? lowestLevel : 0;
            }
        }

        return bonus;
    }

    private SimHero? FindHero(int heroId)
    {
        for (var index = 0; index < _heroes.Count; index++)
        {
            if (_heroes[index].Id == heroId)
            {
                return _heroes[index];
            }
        }

        return null;
    }

    private SimBuilding? FindHeroBase()
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            if (_buildings[index].Kind == BuildingKind.HeroBase && !_buildings[index].IsRuined)
            {
                return _buildings[index];
            }
        }

        return null;
    }

    /// <summary>
    /// The hero's gear is forged in a toolmaker's workshop of at least the recipe's level.
    /// </summary>
    private SimBuilding? FindHeroWorkshop(int minimumLevel)
    {
        for (var index = 0; index < _buildings.Count; index++)
        {
            var building = _buildings[index];
            if (building.Kind == BuildingKind.Toolmaker && !building.IsBurning && !building.IsRuined && building.Level >= minimumLevel)
            {
                return building;
            }
        }

        return null;
    }

    /// <summary>
    /// Where the hero returns to: its station, else the hero base, else the town hall.
    /// </summary>
    private Int2 GetHeroHome(SimHero hero)
    {
        if (hero.HasStation)
        {
            return hero.StationPosition;
        }

        return (FindHeroBase() ?? FindOptional(BuildingKind.TownHall))?.Position ?? hero.Position;
    }

    /// <summary>
    /// The first weapon and the first armor of the level-one gear in the balance, so a new hero
    /// can be equipped before anything is forged or looted.
    /// </summary>
    private void GrantHeroStarterKit()
    {
        var slots = new[] { HeroItemSlot.Weapon, HeroItemSlot.Armor };
        for (var slot = 0; slot < slots.Length; slot++)
        {
            for (var index = 0; index < _balance.HeroItems.Count; index++)
            {
                var item = _balance.HeroItems[index];
                if (item.Slot == slots[slot] && item.LevelRequirement <= 1)
                {
                    _heroInventory.Add(item.Id);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A recruit starts with the same stats as the primary hero had at the seed, at the base.
    /// </summary>
    private SimHero CreateRecruitHero(Int2 position)
    {
        var id = 1;
        for (var index = 0; index < _heroes.Count; index++)
        {
            id = Math.Max(id, _heroes[index].Id + 1);
        }

        var recruit = new SimHero(position);
        return new SimHero(
            id, position, position, 0, 0, recruit.Level, 0, recruit.Health, recruit.Attack, recruit.Defense, 0, false, 0, string.Empty,
            string.Empty, position, false);
    }

    /// <summary>
    /// A possessed hero's body walks the same path, so the camera stays on the hero.
    /// </summary>
    private void MoveHeroTo(SimHero hero, Int2 target)
    {
        hero.CompleteMoveIfDue(Tick);
        var duration = GetHeroTravelTicks(hero.Position, target);
        hero.MoveTo(target, Tick, duration);
        if (_possession.BodyKind == PossessionBodyKind.Hero && _possession.BodyId == hero.Id)
        {
            _possession.MoveTo(target, Tick, duration);
        }
    }

    private static int GetHeroTravelTicks(Int2 from, Int2 to)
    {
        return checked(TileSteps(from, to) * HeroTicksPerTile);
    }

    private bool IsPossessedCitizen(int citizenId)
    {
        return _possession.BodyKind == PossessionBodyKind.Citizen && _possession.BodyId == citizenId;
    }

    /// <summary>
    /// Cargo still in the body's hands goes back to where it was picked up, if it fits there.
    /// </summary>
    private void ReleasePossessedBody()
    {
        var source = FindByIdOrNull(_possession.SourceBuildingId);
        if (_possession.HasHeldCargo && source != null)
        {
            AddToBuilding(source, _possession.HeldResource, _possession.HeldAmount);
        }

        _possession.Release();
    }

    private static SimHeroSnapshot CaptureHeroSnapshot(SimHero hero)
    {
        var learned = new string[hero.LearnedAbilityIds.Count];
        for (var index = 0; index < learned.Length; index++)
        {
            learned[index] = hero.LearnedAbilityIds[index];
        }

        return new SimHeroSnapshot(
            hero.Position, hero.TargetPosition, hero.MoveStartTick, hero.MoveDurationTicks, hero.Level, hero.Experience, hero.Health,
            hero.Attack, hero.Defense, hero.RecoveryUntilTick, hero.Id, hero.IsFallen, hero.ReviveCooldownUntilTick, hero.WeaponItemId,
            hero.ArmorItemId, hero.StationPosition, hero.HasStation, hero.AccessoryItemId, hero.AbilityPoints, learned,
            hero.ActiveAbilityId, hero.ActiveAbilityCooldownUntilTick);
    }

    private static SimHero CreateHero(SimHeroSnapshot s)
    {
        return new SimHero(
            s.Id, s.Position, s.TargetPosition, s.MoveStartTick, s.MoveDurationTicks, s.Level, s.Experience, s.Health, s.Attack,
            s.Defense, s.RecoveryUntilTick, s.IsFallen, s.ReviveCooldownUntilTick, s.WeaponItemId, s.ArmorItemId, s.StationPosition,
            s.HasStation, s.AccessoryItemId, s.AbilityPoints, s.LearnedAbilityIds, s.ActiveAbilityId, s.ActiveAbilityCooldownUntilTick);
    }

    private SimHeroSnapshot[] CaptureHeroRosterSnapshots()
    {
        var snapshots = new SimHeroSnapshot[_heroes.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            snapshots[index] = CaptureHeroSnapshot(_heroes[index]);
        }

        return snapshots;
    }

    private SimPossessionSnapshot CapturePossessionSnapshot()
    {
        var p = _possession;
        return new SimPossessionSnapshot(
            p.BodyKind, p.BodyId, p.Position, p.TargetPosition, p.MoveStartTick, p.MoveDurationTicks, p.ActionKind, p.HeldResource,
            p.HeldAmount, p.SourceBuildingId, p.TargetBuildingId);
    }

    private SimHeroCraftJobSnapshot[] CaptureHeroCraftJobSnapshots()
    {
        var snapshots = new SimHeroCraftJobSnapshot[_heroCraftJobs.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            var job = _heroCraftJobs[index];
            snapshots[index] = new SimHeroCraftJobSnapshot(job.Id, job.ItemId, job.StartTick, job.DurationTicks, job.BuildingId);
        }

        return snapshots;
    }

    /// <summary>
    /// The roster entry with the primary hero's id becomes the same live object as Hero, as it is
    /// before a capture.
    /// </summary>
    private void RestoreHeroes(SimWorldSnapshot snapshot)
    {
        _hero = CreateHero(snapshot.Hero);
        _heroes.Clear();
        foreach (var s in snapshot.HeroRoster)
        {
            _heroes.Add(s.Id == _hero.Id ? _hero : CreateHero(s));
        }

        _heroRpgActive = snapshot.HeroRpgActive;
        _heroInventory.Clear();
        _heroInventory.AddRange(snapshot.HeroInventory);
        _clearedHeroCamps.Clear();
        _clearedHeroCamps.AddRange(snapshot.ClearedHeroCamps);
        var p = snapshot.Possession;
        _possession = new SimPossessionState(
            p.BodyKind, p.BodyId, p.Position, p.TargetPosition, p.MoveStartTick, p.MoveDurationTicks, p.ActionKind, p.HeldResource,
            p.HeldAmount, p.SourceBuildingId, p.TargetBuildingId);
        _heroCraftJobs.Clear();
        foreach (var s in snapshot.HeroCraftJobs)
        {
            _heroCraftJobs.Add(new SimHeroCraftJob(s.Id, s.ItemId, s.StartTick, s.DurationTicks, s.BuildingId));
        }
    }

    private readonly struct HeroCampDefinition
    {
        public HeroCampDefinition(int id, string name, Int2 position, int difficulty, bool isBoss, ResourceId lootResource, string dropItemId)
        {
            Id = id;
            Name = name;
            Position = position;
            Difficulty = difficulty;
            IsBoss = isBoss;
            LootResource = lootResource;
            DropItemId = dropItemId;
        }

        public int Id { get; }

        public string Name { get; }

        public Int2 Position { get; }

        public int Difficulty { get; }

        public bool IsBoss { get; }

        public ResourceId LootResource { get; }

        public string DropItemId { get; }
    }
}
