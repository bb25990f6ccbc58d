/*
 * Renders the HUD's build footer and the selection card shown when a building or a hero camp is
 * picked. The card is rebuilt from scratch out of the current SimWorld state each time.
 * RefreshBuildingCard is the entry point. It skips work unless the selection, the command counters
 * or the tick changed; otherwise it clears _buildingCardRoot and draws either a hero-camp card or
 * a building card, with extra sections chosen by building kind. Buttons never change the world
 * themselves: their delegates call Queue* helpers. Selector buttons write fields such as
 * _selectedUnitId and call RefreshHud with force true, so the card redraws at once.
 */
using System;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.UI;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        /// <summary>
        /// Road placement takes precedence over a ghost building selection; with neither active the
        /// footer shows a muted hint. In both active modes the colour follows _hoverGridValid, so
        /// it tells whether the hovered cell is usable, not whether a selection exists.
        /// </summary>
        private void RefreshBuildFooter(SimWorld world)
        {
            // The early return keeps the ghost branch from running even if _hasBuildSelection is
            // still set while road mode is on.
            if (_placementMode == PlacementMode.Road)
            {
                // Before the first click only the hover info is shown; afterwards the stored start
                // cell is prefixed, so the player sees which end of the road is fixed.
                _buildFooterText.text = _hasRoadStartGrid
                    ? "Дорога: начало " + _roadStartGrid.X + "," + _roadStartGrid.Y + "; выбери конец. " + FormatRoadHover(world)
                    : "Дорога: выбери начальную клетку. " + FormatRoadHover(world);
                _buildFooterText.color = _hoverGridValid ? AccentColor : WarningColor;
                return;
            }

            if (_hasBuildSelection)
            {
                _buildFooterText.text = "Призрак: " + FormatBuildingKind(_selectedBuildKind) + "  |  " + FormatHoverGrid(world);
                _buildFooterText.color = _hoverGridValid ? AccentColor : WarningColor;
            }
            else
            {
                _buildFooterText.text = "Выбери раздел, затем здание и свободную клетку.";
                _buildFooterText.color = MutedTextColor;
            }
        }

        /// <summary>
        /// Rebuilds the card under _buildingCardRoot for the selected hero camp or building. Pass
        /// forceCard true to bypass the change check, for example after a selector button changes
        /// local UI state that the world counters would not reflect.
        /// </summary>
        private void RefreshBuildingCard(SimWorld world, bool forceCard)
        {
            // Without forceCard the card is kept unless one of these five values changed. Example:
            // with tick 120 and the same applied and rejected counts and selection ids, the
            // existing widgets stay. Any single difference triggers a full rebuild.
            if (!forceCard &&
                _lastSelectedBuildingId == _selectedBuildingId &&
                _lastSelectedHeroCampId == _selectedHeroCampId &&
                _lastCardAppliedCommands == world.AppliedCommandCount &&
                _lastCardRejectedCommands == world.RejectedCommandCount &&
                _lastCardTick == world.Tick)
            {
                return;
            }

            // The snapshot is stored before drawing, even when the card ends up hidden. Repeated
            // calls with nothing selected therefore return early at the check above.
            _lastSelectedBuildingId = _selectedBuildingId;
            _lastSelectedHeroCampId = _selectedHeroCampId;
            _lastCardAppliedCommands = world.AppliedCommandCount;
            _lastCardRejectedCommands = world.RejectedCommandCount;
            _lastCardTick = world.Tick;
            // Every widget is recreated on each rebuild; without clearing, new sections would pile
            // up under the old ones.
            ClearChildren(_buildingCardRoot);
            // A selected hero camp wins over a selected building; if both ids are set, only the
            // camp card is drawn.
            if (TryFindHeroCamp(world, _selectedHeroCampId, out SimHeroCampReadModel selectedCamp))
            {
                _buildingCardRoot.gameObject.SetActive(true);
                DrawHeroCampCard(world, selectedCamp);
                return;
            }

            SimBuilding building = FindBuilding(world, _selectedBuildingId);
            // An id that matches no building, such as 0 or a demolished one, hides the whole card
            // and draws nothing.
            _buildingCardRoot.gameObject.SetActive(building != null);
            if (building == null)
            {
                return;
            }
            // The read model may be null. The else branch below then falls back to raw SimBuilding
            // fields and skips the priority, recipe and upgrade sections.
            SimBuildingReadModel read = world.GetBuildingReadModel(building.Id);

            // The "00" format pads ids to at least two digits: id 7 shows "#07" and id 123 shows
            // "#123".
            CreateText("CardTitle", _buildingCardRoot, FormatBuildingKind(building.Kind) + " #" + building.Id.ToString("00"), 21, FontStyle.Bold, TextAnchor.MiddleLeft);
            CreateText("CardStatus", _buildingCardRoot, "Уровень " + building.Level + "  |  " + FormatStatus(building.Kind, building.Status), 14, FontStyle.Bold, TextAnchor.MiddleLeft, building.Status == SimBuildingStatus.Operational ? AccentColor : WarningColor);
            CreateText("CardRole", _buildingCardRoot, GetBuildingRoleText(building.Kind), 13, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            if (read != null)
            {
                // There are three states: water not required, required and covered, or required
                // and missing.
                string water = read.NeedsWater
                    ? (read.WaterCovered ? "вода есть" : "нужна вода")
                    : "вода не нужна";
                // Accent colour needs both a road and a satisfied water rule. A connected building
                // with NeedsWater true and no coverage still shows the warning colour.
                CreateText("CardConnectivity", _buildingCardRoot, "Дорога " + (read.RoadConnected ? "есть" : "нет") + "  |  " + water, 13, FontStyle.Bold, TextAnchor.MiddleLeft, read.RoadConnected && (!read.NeedsWater || read.WaterCovered) ? AccentColor : WarningColor);
                // Warning only when the building has slots and is understaffed; buildings with
                // zero slots always use normal text.
                CreateText("CardWorkers", _buildingCardRoot, FormatWorkerLine(read), 14, FontStyle.Normal, TextAnchor.MiddleLeft, read.WorkerSlots > 0 && read.AssignedWorkers < read.WorkerSlots ? WarningColor : TextColor);
                DrawPrioritySection(world, building, read);
                if (building.Kind == BuildingKind.HouseHut)
                {
                    // A delta of zero or less is read as the hut being at its top housing level.
                    int nextCapacity = world.GetHomeNextCapacityDelta(building.Id);
                    string expansion = nextCapacity > 0 ? "  |  следующий уровень: +" + nextCapacity + " мест" : "  |  максимум жилья";
                    // Strictly more residents than capacity gives the overcrowding text. The
                    // colour on the next call uses >=, so a full hut (4/4) keeps the normal text
                    // in warning colour, while 5/4 shows the overcrowding message.
                    string housingText = read.Residents > read.HousingCapacity
                        ? "Перенаселён: " + read.Residents + "/" + read.HousingCapacity + ". Построй ещё хижины и подключи их дорогой."
                        : "Жители " + read.Residents + "/" + read.HousingCapacity + expansion;
                    CreateText("CardHousing", _buildingCardRoot, housingText, 14, FontStyle.Bold, TextAnchor.MiddleLeft, read.Residents >= read.HousingCapacity ? WarningColor : AccentColor);
                    // The extra line is drawn only when the sim returns a non-empty wait text.
                    string housingWait = world.GetHomeCapacityWaitText(building.Id);
                    if (!string.IsNullOrEmpty(housingWait))
                    {
                        CreateText("CardHousingWait", _buildingCardRoot, housingWait, 13, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                    }
                }
                CreateText("CardStorage", _buildingCardRoot, "Склад " + read.UsedStorage + " / " + read.StorageCapacity + "  |  " + FormatResourceAmounts(read.Stocks, "пусто"), 13, FontStyle.Normal, TextAnchor.MiddleLeft);
                if (building.Kind == BuildingKind.TownHall)
                {
                    CreateText("CardCourtiers", _buildingCardRoot, "Придворные " + world.TownHallCourtiers + "/" + world.TownHallCourtierCapacity + ". Гарантированная рабочая опора города: живут в ратуше, не уходят и не забираются в армию.", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
                }
                if (building.Kind == BuildingKind.BreadBakery)
                {
                    DrawBakeryInputHint(read);
                }
                DrawRecipeSection(read);
                DrawUpgradeSection(world, building, read);
            }
            else
            {
                // Fallback without a read model: the worker count comes from CountWorkers rather
                // than from read-model fields.
                CreateText("CardWorkers", _buildingCardRoot, "Рабочие " + CountWorkers(world, building.Id) + " / " + building.WorkerSlots, 14, FontStyle.Normal, TextAnchor.MiddleLeft);
                CreateText("CardStorage", _buildingCardRoot, "Склад " + building.UsedStorage + " / " + building.StorageCapacity, 14, FontStyle.Normal, TextAnchor.MiddleLeft);
                CreateText("CardInventory", _buildingCardRoot, "Запасы: " + FormatInventory(building), 13, FontStyle.Normal, TextAnchor.MiddleLeft, TextColor);
            }

            // The horizontal row forces the buttons to share its width evenly; heights keep their
            // requested 36.
            RectTransform commandRow = CreateLayoutPanel("CardCommands", _buildingCardRoot, Color.clear);
            HorizontalLayoutGroup row = commandRow.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = 8f;
            row.childForceExpandWidth = true;
            row.childForceExpandHeight = false;

            // Huts get no upgrade button here; their growth is shown through the housing line
            // above.
            if (building.Kind != BuildingKind.HouseHut)
            {
                // The label depends only on the cost: zero shows "Максимум", and a positive cost
                // is floored for display, so 12.7 reads as 12. Whether the button works comes
                // separately from IsUpgradeAvailableInUi, so a priced upgrade can still be greyed
                // out.
                Fix upgradeCost = world.GetUpgradeCost(building.Id);
                bool canUpgradeUi = IsUpgradeAvailableInUi(world, building, read);
                string upgradeLabel = upgradeCost > Fix.Zero ? "Улучшить " + upgradeCost.FloorToInt() : "Максимум";
                // Colour and interactable come from the same flag, so a disabled button both looks
                // grey and cannot fire its queued command.
                Button upgrade = CreateButton("Upgrade", commandRow, upgradeLabel, 0f, 36f, delegate { QueueUpgrade(world, building.Id); }, canUpgradeUi ? ButtonActiveColor : ButtonDisabledColor, 14);
                upgrade.interactable = canUpgradeUi;
            }

            // Demolition follows the same pattern, with availability decided by the world.
            bool canDemolishUi = world.CanDemolishBuilding(building.Id);
            Button demolish = CreateButton("Demolish", commandRow, "Снести", 0f, 36f, delegate { QueueDemolish(world, building.Id); }, canDemolishUi ? ButtonColor : ButtonDisabledColor, 14);
            demolish.interactable = canDemolishUi;

            // Kind-specific sections are created after the command row, so they appear below the
            // Upgrade and Demolish buttons.
            if (building.Kind == BuildingKind.Barracks)
            {
                DrawBarracksSection(world);
            }
            if (building.Kind == BuildingKind.HeroBase)
            {
                DrawHeroBaseSection(world, building);
            }

            // Burning is checked first, so a building that is both burning and ruined shows only
            // the fire warning.
            if (building.IsBurning)
            {
                CreateText("CardBurning", _buildingCardRoot, "Пожар: нужна пожарная служба.", 13, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
            }
            else if (building.IsRuined)
            {
                CreateText("CardRuined", _buildingCardRoot, "Разрушено.", 13, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
            }
        }

        /// <summary>
        /// The acting hero is the first entry of world.Heroes, or world.Hero when that list is
        /// empty. Sending needs an active hero RPG mode, an uncleared camp and a hero not
        /// recovering at the current tick. The status lines test the same conditions in the same
        /// order, so the text explains why the send button is disabled.
        /// </summary>
        private void DrawHeroCampCard(SimWorld world, SimHeroCampReadModel camp)
        {
            SimHero hero = world.Heroes.Count > 0 ? world.Heroes[0] : world.Hero;
            bool canSend = world.IsHeroRpgActive && !camp.IsCleared && !hero.IsRecovering(world.Tick);
            CreateText("HeroCampTitle", _buildingCardRoot, camp.IsBoss ? "Лагерь вождя" : "Лагерь героя", 21, FontStyle.Bold, TextAnchor.MiddleLeft, camp.IsBoss ? WarningColor : AccentColor);
            CreateText("HeroCampName", _buildingCardRoot, camp.Name + "  |  сложность " + camp.Difficulty, 15, FontStyle.Bold, TextAnchor.MiddleLeft, camp.IsCleared ? MutedTextColor : TextColor);
            CreateText("HeroCampTile", _buildingCardRoot, "Место: " + camp.Position.X + "," + camp.Position.Y + "  |  награда: " + camp.ExpectedLoot, 13, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);

            if (!world.IsHeroRpgActive)
            {
                CreateText("HeroCampNeedsBase", _buildingCardRoot, "Нужна база героев: построй её в разделе военных зданий, затем отправь героя.", 13, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
            }
            else if (camp.IsCleared)
            {
                CreateText("HeroCampCleared", _buildingCardRoot, "Этот лагерь уже зачищен. На карте он оставлен как отметка победы.", 13, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            }
            else if (hero.IsRecovering(world.Tick))
            {
                // Shows the later of the two limits: recovery until tick 300 with a revive
                // cooldown until 340 prints "до тика 340".
                CreateText("HeroCampRecover", _buildingCardRoot, "Герой восстанавливается до тика " + Math.Max(hero.RecoveryUntilTick, hero.ReviveCooldownUntilTick) + ".", 13, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
            }
            else
            {
                CreateText("HeroCampReady", _buildingCardRoot, "Герой " + hero.Id + ": атака " + world.GetHeroEffectiveAttack(hero.Id) + ", защита " + world.GetHeroEffectiveDefense(hero.Id) + ", здоровье " + world.GetHeroEffectiveHealth(hero.Id) + ".", 13, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            }

            DrawHeroEncounterSection(world, camp);

            RectTransform actions = CreateLayoutPanel("HeroCampActions", _buildingCardRoot, Color.clear);
            HorizontalLayoutGroup layout = actions.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 8f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            // The label switches to "Зачищено" for cleared camps; the button stays disabled
            // through canSend.
            Button send = CreateButton("HeroCampSend", actions, camp.IsCleared ? "Зачищено" : "Отправить героя", 0f, 38f, delegate { QueueHeroCamp(world, hero.Id, camp); }, canSend ? ButtonActiveColor : ButtonDisabledColor, 14);
            send.interactable = canSend;
            // Closing sets the selection to 0 and the cached id to -1, so the cached value cannot
            // equal the new selection and the card rebuilds; RefreshHud is also forced.
            CreateButton("HeroCampClose", actions, "Закрыть", 0f, 38f, delegate
            {
                _selectedHeroCampId = 0;
                _lastSelectedHeroCampId = -1;
                RefreshHud(world, true);
            }, ButtonColor, 14);
        }

        /// <summary>
        /// EnsureSelectedUnitAvailable runs first so that the failure query, the labels and the
        /// buttons below all use a valid _selectedUnitId.
        /// </summary>
        private void DrawBarracksSection(SimWorld world)
        {
            EnsureSelectedUnitAvailable(world);
            string trainingFailure = world.GetTrainUnitFailure(_selectedUnitId, 1);
            // An empty failure string for training one unit means training is allowed. A non-empty
            // string is shown as the warning text below.
            bool canTrainUnit = trainingFailure.Length == 0;
            CreateText("BarracksTitle", _buildingCardRoot, "Казармы", 16, FontStyle.Bold, TextAnchor.MiddleLeft);
            CreateText("Garrison", _buildingCardRoot, "Гарнизон: " + FormatGarrisonSummary(world), 13, FontStyle.Normal, TextAnchor.MiddleLeft);
            CreateText("TrainingJobs", _buildingCardRoot, "Обучение: " + FormatTrainingJobs(world), 13, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            CreateText("Expeditions", _buildingCardRoot, "Походы: " + FormatExpeditions(world), 13, FontStyle.Normal, TextAnchor.MiddleLeft, world.Expeditions.Count > 0 ? AccentColor : MutedTextColor);
            CreateText("TrainingRecruits", _buildingCardRoot, "Доступно рекрутов: " + world.GetAvailableRecruitCount() + "  |  рекрут становится солдатом и уходит из населения.", 13, FontStyle.Bold, TextAnchor.MiddleLeft, world.GetAvailableRecruitCount() > 0 ? AccentColor : WarningColor);
            CreateText("TrainingHelp", _buildingCardRoot, canTrainUnit
                ? "Готово: обучение снимет одного свободного взрослого из населения, после таймера он станет солдатом гарнизона."
                : trainingFailure, 12, FontStyle.Bold, TextAnchor.MiddleLeft,
                canTrainUnit ? MutedTextColor : WarningColor);

            // Unit selector grid with four fixed columns of 82×32 cells; rows grow as needed.
            RectTransform unitRow = CreateLayoutPanel("UnitSelector", _buildingCardRoot, Color.clear);
            GridLayoutGroup layout = unitRow.gameObject.AddComponent<GridLayoutGroup>();
            layout.cellSize = new Vector2(82f, 32f);
            layout.spacing = new Vector2(7f, 7f);
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = 4;
            // Ids the world reports as unavailable are skipped, so the grid can hold fewer buttons
            // than UnitIds has entries.
            for (int i = 0; i < UnitIds.Length; i++)
            {
                string unitId = UnitIds[i];
                if (!world.IsBattleUnitAvailable(unitId))
                {
                    continue;
                }
                // This per-iteration local is what the click delegate captures, so each button
                // selects its own unit.
                string unitCopy = unitId;
                // Two-line label: the unit name, then its current garrison count.
                string label = FormatUnit(unitId) + "\n" + world.GetGarrisonCount(unitId);
                Color color = string.Equals(_selectedUnitId, unitId, StringComparison.Ordinal) ? ButtonActiveColor : ButtonColor;
                CreateButton("Unit" + unitId, unitRow, label, 0f, 0f, delegate
                {
                    _selectedUnitId = unitCopy;
                    RefreshHud(world, true);
                }, color, 12);
            }

            Button train = CreateButton("TrainUnit", _buildingCardRoot, "Обучить: " + FormatUnit(_selectedUnitId), 0f, 36f, delegate { QueueTrainUnit(world); }, canTrainUnit ? ButtonActiveColor : ButtonDisabledColor, 14);
            train.interactable = canTrainUnit;
            // An expedition needs a connected trade artery and at least one garrisoned unit of the
            // selected type. With zero of that unit the button is disabled even when the artery is
            // connected.
            bool canLaunchExpedition = world.IsTradeArteryConnected() && world.GetGarrisonCount(_selectedUnitId) > 0;
            Button launch = CreateButton("LaunchExpedition", _buildingCardRoot, "Поход: " + FormatUnit(_selectedUnitId), 0f, 36f, delegate { QueueLaunchExpedition(world); }, canLaunchExpedition ? ButtonActiveColor : ButtonDisabledColor, 14);
            launch.interactable = canLaunchExpedition;
        }

        /// <summary>
        /// Lists one status block per hero, then an action grid and subsections. The actions all
        /// act on the first hero, or world.Hero when the roster is empty, not on each listed row.
        /// </summary>
        private void DrawHeroBaseSection(SimWorld world, SimBuilding building)
        {
            CreateText("HeroBaseTitle", _buildingCardRoot, "Ростер героев", 16, FontStyle.Bold, TextAnchor.MiddleLeft);
            CreateText("HeroBaseSlots", _buildingCardRoot, "Слоты " + world.Heroes.Count + "/" + world.HeroRosterCapacity + "  |  Инвентарь: " + FormatHeroInventory(world) + "  |  Крафт: " + FormatHeroCraftJobs(world) + "  |  Лагеря: " + world.ClearedHeroCamps.Count, 13, FontStyle.Bold, TextAnchor.MiddleLeft, world.IsHeroRpgActive ? AccentColor : WarningColor);
            for (int i = 0; i < world.Heroes.Count; i++)
            {
                SimHero row = world.Heroes[i];
                // Precedence is fallen, then recovering at the current tick, then ready.
                string status = row.IsFallen ? "пал" : row.IsRecovering(world.Tick) ? "восстановление" : "готов";
                string stationText = row.HasStation ? "стоянка " + row.StationPosition.X + "," + row.StationPosition.Y : "стоянка не задана";
                string equipmentSummary = "оруж. " + FormatHeroItem(row.WeaponItemId) + " / броня " + FormatHeroItem(row.ArmorItemId) + " / акс. " + FormatHeroItem(row.AccessoryItemId);
                CreateText("HeroRow" + row.Id, _buildingCardRoot, "Герой " + row.Id + ": ур." + row.Level + ", XP " + row.Experience + ", ОC " + row.AbilityPoints + ", " + status + " | атака " + world.GetHeroEffectiveAttack(row.Id) + ", защита " + world.GetHeroEffectiveDefense(row.Id) + ", здоровье " + world.GetHeroEffectiveHealth(row.Id) + " | " + stationText, 12, FontStyle.Bold, TextAnchor.MiddleLeft, row.IsFallen ? WarningColor : AccentColor);
                // GetHeroSetSummary is called twice: once for the text and once for the colour.
                CreateText("HeroSet" + row.Id, _buildingCardRoot, "Сет-бонус: " + FormatHeroSetSummary(world.GetHeroSetSummary(row.Id)), 12, FontStyle.Bold, TextAnchor.MiddleLeft, FormatHeroSetColor(world.GetHeroSetSummary(row.Id)));
                DrawHeroEquipmentSlots(row);
                CreateText("HeroEquipmentLine" + row.Id, _buildingCardRoot, "Кратко: " + equipmentSummary, 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            }
            // Same acting-hero choice as the camp card, so the base and the camp card target the
            // same hero.
            SimHero hero = world.Heroes.Count > 0 ? world.Heroes[0] : world.Hero;
            RectTransform heroActions = CreateLayoutPanel("HeroBaseActions", _buildingCardRoot, Color.clear);
            // Three fixed columns of 138×34 cells hold the equip, station, camp, revive and
            // possession buttons.
            GridLayoutGroup layout = heroActions.gameObject.AddComponent<GridLayoutGroup>();
            layout.cellSize = new Vector2(138f, 34f);
            layout.spacing = new Vector2(7f, 7f);
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = 3;
            // An empty id is treated as no item: the label reads "нет" and the button is disabled.
            // The same check applies to armor and accessory below.
            string weapon = FindHeroInventoryWeapon(world);
            Button equipWeapon = CreateButton("EquipHeroWeapon", heroActions, weapon.Length > 0 ? "Оружие\n" + FormatHeroItem(weapon) : "Оружие\nнет", 0f, 0f, delegate { QueueEquipHeroItem(world, hero.Id, weapon, HeroItemSlot.Weapon); }, weapon.Length > 0 ? ButtonActiveColor : ButtonDisabledColor, 11);
            equipWeapon.interactable = weapon.Length > 0;
            string armor = FindHeroInventoryArmor(world);
            Button equipArmor = CreateButton("EquipHeroArmor", heroActions, armor.Length > 0 ? "Броня\n" + FormatHeroItem(armor) : "Броня\nнет", 0f, 0f, delegate { QueueEquipHeroItem(world, hero.Id, armor, HeroItemSlot.Armor); }, armor.Length > 0 ? ButtonActiveColor : ButtonDisabledColor, 11);
            equipArmor.interactable = armor.Length > 0;
            string accessory = FindHeroInventoryAccessory(world);
            Button equipAccessory = CreateButton("EquipHeroAccessory", heroActions, accessory.Length > 0 ? "Аксессуар\n" + FormatHeroItem(accessory) : "Аксессуар\nнет", 0f, 0f, delegate { QueueEquipHeroItem(world, hero.Id, accessory, HeroItemSlot.Accessory); }, accessory.Length > 0 ? ButtonActiveColor : ButtonDisabledColor, 11);
            equipAccessory.interactable = accessory.Length > 0;
            // The station is set to this building's position, captured when the card is drawn.
            CreateButton("HeroStation", heroActions, "Стоянка\nу базы", 0f, 0f, delegate { QueueHeroStation(world, hero.Id, building.Position); }, ButtonColor, 11);
            // These two buttons pass the fixed numbers 2 and 8 to the QueueHeroCamp overload,
            // while the camp card passes the selected camp itself.
            CreateButton("HeroCamp", heroActions, "Лагерь\nразведать", 0f, 0f, delegate { QueueHeroCamp(world, hero.Id, 2); }, ButtonColor, 11);
            CreateButton("HeroDangerCamp", heroActions, "Лагерь\nопасный", 0f, 0f, delegate { QueueHeroCamp(world, hero.Id, 8); }, ButtonColor, 11);
            SimHero fallenHero = FindFallenHero(world);
            // Revive targets FindFallenHero. With no fallen hero the delegate would pass 0, but
            // the button is then not interactable.
            Button reviveHero = CreateButton("HeroRevive", heroActions, fallenHero != null ? "Возродить\nгероя " + fallenHero.Id : "Возродить\nникого", 0f, 0f, delegate { QueueReviveHero(world, fallenHero?.Id ?? 0); }, fallenHero != null ? ButtonActiveColor : ButtonDisabledColor, 11);
            reviveHero.interactable = fallenHero != null;
            // One button toggles possession; label and colour follow world.Possession.IsActive,
            // and both states call QueueHeroPossession.
            string possessLabel = world.Possession.IsActive ? "Отпустить\nтело" : "Вселиться\nв героя";
            CreateButton("HeroPossess", heroActions, possessLabel, 0f, 0f, delegate { QueueHeroPossession(world, hero.Id); }, world.Possession.IsActive ? ButtonActiveColor : ButtonColor, 11);
            // The subsections follow the action grid in this fixed order on the card.
            DrawHeroInventoryCompare(world, hero);
            DrawHeroRecentEncounter(world);
            DrawHeroCraftSection(world);
            DrawHeroAbilitySection(world, hero);
            DrawHeroCampList(world, hero);
        }

        /// <summary>
        /// Draws a title and a row of three slots in the order weapon, armor, accessory. The row is
        /// pinned to 52 px so its single row of 46 px cells keeps its height. Object names include
        /// the hero id so each hero's widgets stay distinct.
        /// </summary>
        private void DrawHeroEquipmentSlots(SimHero hero)
        {
            CreateText("HeroEquipmentTitle" + hero.Id, _buildingCardRoot, "Экипировка", 13, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            RectTransform slotRow = CreateLayoutPanel("HeroEquipmentSlots" + hero.Id, _buildingCardRoot, Color.clear);
            LayoutElement rowSize = slotRow.gameObject.AddComponent<LayoutElement>();
            rowSize.preferredHeight = 52f;
            rowSize.minHeight = 52f;
            GridLayoutGroup grid = slotRow.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(136f, 46f);
            grid.spacing = new Vector2(7f, 7f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 3;
            DrawHeroEquipmentSlot(slotRow, "Weapon" + hero.Id, "Оружие", hero.WeaponItemId);
            DrawHeroEquipmentSlot(slotRow, "Armor" + hero.Id, "Броня", hero.ArmorItemId);
            DrawHeroEquipmentSlot(slotRow, "Accessory" + hero.Id, "Аксессуар", hero.AccessoryItemId);
        }

        /// <summary>
        /// The panel colour comes from the item. A null or empty id shows "пусто" in muted colour;
        /// otherwise the text is the item name and its rarity joined by a dot.
        /// </summary>
        private void DrawHeroEquipmentSlot(Transform parent, string suffix, string slotLabel, string itemId)
        {
            RectTransform panel = CreateLayoutPanel("HeroSlot" + suffix, parent, GetHeroItemPanelColor(itemId));
            VerticalLayoutGroup layout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(6, 6, 3, 3);
            layout.spacing = 0f;
            CreateText("HeroSlotTitle" + suffix, panel, slotLabel, 11, FontStyle.Bold, TextAnchor.MiddleLeft, TextColor);
            CreateText("HeroSlotItem" + suffix, panel, string.IsNullOrEmpty(itemId) ? "пусто" : FormatHeroItem(itemId) + " · " + FormatHeroItemRarity(itemId), 10, FontStyle.Bold, TextAnchor.MiddleLeft, string.IsNullOrEmpty(itemId) ? MutedTextColor : TextColor);
        }

        /// <summary>
        /// An empty inventory shows a hint and returns before any grid is created. Otherwise items
        /// become buttons in a three-column grid. Each label pairs the item name with a comparison
        /// against the hero's current gear. A click equips the item into the slot that
        /// GetHeroItemSlot derives from its id.
        /// </summary>
        private void DrawHeroInventoryCompare(SimWorld world, SimHero hero)
        {
            CreateText("HeroInventoryTitle", _buildingCardRoot, "Инвентарь и сравнение", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            if (world.HeroInventory.Count == 0)
            {
                CreateText("HeroInventoryEmpty", _buildingCardRoot, "Пусто: отправь героя в лагерь или скрафти предмет в кузнице героя.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
                return;
            }
            RectTransform inventory = CreateLayoutPanel("HeroInventoryButtons", _buildingCardRoot, Color.clear);
            LayoutElement size = inventory.gameObject.AddComponent<LayoutElement>();
            // Height grows to two rows when there are more than three items. The loop shows up to
            // nine items (three rows), so with seven to nine items a third row is reserved.
            size.preferredHeight = world.HeroInventory.Count > 6 ? 153f : world.HeroInventory.Count > 3 ? 102f : 50f;
            size.minHeight = size.preferredHeight;
            GridLayoutGroup grid = inventory.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(136f, 44f);
            grid.spacing = new Vector2(7f, 7f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 3;
            int shown = 0;
            // i and shown advance together, so the cap of nine ends the loop: with 11 items only
            // the first nine get buttons.
            for (int i = 0; i < world.HeroInventory.Count && shown < 9; i++, shown++)
            {
                string itemId = world.HeroInventory[i];
                HeroItemSlot slot = GetHeroItemSlot(itemId);
                // Per-iteration copies are what each click delegate captures, so every button
                // equips its own item and slot.
                string itemCopy = itemId;
                HeroItemSlot slotCopy = slot;
                string label = FormatHeroItem(itemId) + "\n" + FormatHeroItemCompare(hero, itemId);
                // Appending shown keeps object names distinct when the inventory holds the same id
                // twice; the two copies end in 0 and 1.
                Button button = CreateButton("HeroInventory" + itemId + shown, inventory, label, 0f, 0f, delegate { QueueEquipHeroItem(world, hero.Id, itemCopy, slotCopy); }, GetHeroItemPanelColor(itemId), 10);
                // A null or empty id gives a button that cannot be clicked.
                button.interactable = !string.IsNullOrEmpty(itemId);
            }
        }
    }
}
