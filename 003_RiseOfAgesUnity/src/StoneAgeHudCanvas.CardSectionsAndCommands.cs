/*
 * Builds the hero, worker-priority, recipe and upgrade sections of the selected-building card
 * under _buildingCardRoot, and turns world clicks and card buttons into SimCommand values queued
 * on _bootstrap, each followed by a short on-screen message. Drawing reads the SimWorld and its
 * read models. Each button's enabled state and colour come from the same checks its command relies
 * on. Click lambdas capture the world and the ids as they were when the card was drawn. Placement
 * shares the hover-grid, road-start and mobile-preview fields: HandleWorldClick sets them first,
 * then the TryQueue methods read them. The high-stakes opt-in keeps a timed confirmation flag
 * between two clicks.
 */
using System;
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        /// <summary>
        /// Adds nothing unless the latest battle exists and the hero took part, so ordinary battles
        /// never show here; otherwise it writes a title, a one-line summary and one row per battle
        /// stage.
        /// </summary>
        private void DrawHeroRecentEncounter(SimWorld world)
        {
            var battle = GetRecentBattle(world);
            if (battle == null || !battle.HeroParticipated)
            {
                return;
            }

            CreateText("HeroRecentEncounterTitle", _buildingCardRoot, "Последний геройский бой", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            // Loot coins arrive as a raw fixed-point value; wrapping them in Fix and flooring
            // shows whole coins, so a raw amount worth 12.9 coins is shown as 12.
            CreateText("HeroRecentEncounterSummary", _buildingCardRoot,
                $"{FormatBattleKind(battle.Kind)}: {FormatBattleWinner(battle.Winner)} | герой +{battle.HeroExperienceGained} опыта | добыча {new Fix(battle.LootCoinsRaw).FloorToInt()} мон., {battle.LootResources} ресурсов",
                12, FontStyle.Bold, TextAnchor.MiddleLeft, TextColor);
            DrawBattleStageRows(battle, "HeroRecentEncounterStage");
        }

        /// <summary>
        /// The title turns to the warning colour for boss camps. The body shows either the real
        /// result of the last hero battle or a fixed three-wave plan.
        /// </summary>
        private void DrawHeroEncounterSection(SimWorld world, SimHeroCampReadModel camp)
        {
            CreateText("HeroEncounterTitle", _buildingCardRoot, camp.IsBoss ? "Encounter: волны лагеря вождя" : "Encounter: план лагеря", 14, FontStyle.Bold, TextAnchor.MiddleLeft, camp.IsBoss ? WarningColor : AccentColor);
            var battle = GetRecentBattle(world);
            // The result replaces the plan only when all three hold: a recent battle exists, the
            // hero took part, and this camp is already cleared. An uncleared camp always shows the
            // plan, even right after a hero battle elsewhere.
            if (battle != null && battle.HeroParticipated && camp.IsCleared)
            {
                CreateText("HeroEncounterResult", _buildingCardRoot,
                    $"Итог: {FormatBattleWinner(battle.Winner)} | враг -{battle.AttackerLosses}, герой/отряд -{battle.DefenderLosses} | добыча {new Fix(battle.LootCoinsRaw).FloorToInt()} мон., {battle.LootResources} ресурсов",
                    12, FontStyle.Bold, TextAnchor.MiddleLeft, TextColor);
                DrawBattleStageRows(battle, "HeroCampEncounterStage");
                return;
            }

            CreateText("HeroEncounterWaveA", _buildingCardRoot, $"Волна 1: разведка подхода, риск низкий, проверка атаки героя против сложности {camp.Difficulty}.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            CreateText("HeroEncounterWaveB", _buildingCardRoot, "Волна 2: основная схватка, чем выше атака/защита/здоровье и сет-бонус, тем меньше потери.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            CreateText("HeroEncounterWaveC", _buildingCardRoot, camp.IsBoss ? "Волна 3: вождь лагеря, редкий лут возможен только при победе." : "Волна 3: добивание и сбор добычи.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, camp.IsBoss ? WarningColor : MutedTextColor);
        }

        /// <summary>
        /// Names each row with the prefix plus the stage index, so the two callers' prefixes keep
        /// their rows apart. A row turns to the warning colour as soon as our side lost anyone in
        /// that stage.
        /// </summary>
        private void DrawBattleStageRows(SimBattleEvent battle, string namePrefix)
        {
            for (var i = 0; i < battle.Stages.Length; i++)
            {
                var stage = battle.Stages[i];
                CreateText($"{namePrefix}{i}", _buildingCardRoot, $"{FormatBattleStage(stage.StageId)}: враг -{stage.AttackerLosses}, наши -{stage.DefenderLosses}", 12, FontStyle.Bold, TextAnchor.MiddleLeft, stage.DefenderLosses > 0 ? WarningColor : MutedTextColor);
            }
        }

        /// <summary>
        /// Lays recipe buttons out in a fixed three-column grid of 132x36 cells, so six buttons
        /// fill two rows.
        /// </summary>
        private void DrawHeroCraftSection(SimWorld world)
        {
            CreateText("HeroCraftTitle", _buildingCardRoot, "Кузница героя", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            var buttons = CreateLayoutPanel("HeroCraftButtons", _buildingCardRoot, Color.clear);
            var grid = buttons.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(132f, 36f);
            grid.spacing = new Vector2(7f, 7f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 3;

            var count = 0;
            // The cap counts only recipes actually shown. Era-locked recipes are skipped before
            // counting, so if the first two are locked, list entries 2 to 7 fill the six cells.
            for (var i = 0; i < world.HeroRecipes.Count && count < 6; i++)
            {
                var recipe = world.HeroRecipes[i];
                if (recipe.RequiredEra > world.CurrentEraIndex)
                {
                    continue;
                }

                var itemId = recipe.ItemId;
                // The world's failure text doubles as the test: an empty string means crafting is
                // possible right now, and any text disables the button and greys it.
                var canCraft = world.GetHeroCraftFailure(itemId).Length == 0;
                // itemId is copied into a loop-local variable so each button's lambda queues its
                // own item rather than the last one.
                var button = CreateButton("CraftHeroItem" + itemId, buttons, FormatHeroItem(itemId) + "\n" + FormatHeroRecipeCost(recipe), 0f, 0f, () => QueueCraftHeroItem(world, itemId), canCraft ? ButtonActiveColor : ButtonDisabledColor, 10);
                button.interactable = canCraft;
                count++;
            }
        }

        private void DrawHeroAbilitySection(SimWorld world, SimHero hero)
        {
            CreateText("HeroAbilityTitle", _buildingCardRoot, "Способности героя", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            var buttons = CreateLayoutPanel("HeroAbilityButtons", _buildingCardRoot, Color.clear);
            var grid = buttons.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(132f, 34f);
            grid.spacing = new Vector2(7f, 7f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 3;

            // Unlike crafting, the six-button cap here counts list positions, so an ability past
            // index 5 is never shown.
            for (var i = 0; i < world.HeroAbilities.Count && i < 6; i++)
            {
                var ability = world.HeroAbilities[i];
                var abilityId = ability.Id;
                var learned = hero.HasLearnedAbility(abilityId);
                var canLearn = world.CanLearnHeroAbility(hero.Id, abilityId);
                // Using requires all four: the ability is learned, it is active rather than
                // passive, the hero is not recovering at the current tick, and its cooldown tick
                // has passed.
                var canUse = learned && ability.IsActive && !hero.IsRecovering(world.Tick) && hero.ActiveAbilityCooldownUntilTick <= world.Tick;
                // Remaining cooldown in ticks. For example, cooldown until tick 130 at tick 100
                // gives 30, shown as "кд 30". It is 0 for passive or unlearned abilities and once
                // the cooldown tick is reached.
                var cooldown = learned && ability.IsActive && hero.ActiveAbilityCooldownUntilTick > world.Tick ? Math.Max(0, hero.ActiveAbilityCooldownUntilTick - world.Tick) : 0;
                // The label has four forms: active on cooldown shows the tick count, active and
                // ready invites use, learned passive is marked passive, and unlearned shows its
                // level requirement and point cost.
                var label = learned
                    ? ability.IsActive
                        ? cooldown > 0 ? $"{FormatHeroAbility(abilityId)}\nкд {cooldown}" : FormatHeroAbility(abilityId) + "\nприменить"
                        : FormatHeroAbility(abilityId) + "\nпассив"
                    : $"{FormatHeroAbility(abilityId)}\nур.{ability.LevelRequirement}, {ability.PointCost} ОС";
                // Priority order: ready to use gets the active colour; learned but not usable is
                // greyed; unlearned gets the normal colour only if it can be learned now.
                var color = canUse ? ButtonActiveColor : learned ? ButtonDisabledColor : canLearn ? ButtonColor : ButtonDisabledColor;
                // learned and ability are captured as they were at draw time, so a click uses or
                // learns according to that snapshot. The card must be redrawn after learning
                // before the button switches to use.
                var button = CreateButton("HeroAbility" + abilityId, buttons, label, 0f, 0f, () =>
                {
                    if (learned && ability.IsActive)
                    {
                        QueueUseHeroAbility(world, hero.Id, abilityId);
                    }
                    else
                    {
                        QueueLearnHeroAbility(world, hero.Id, abilityId);
                    }
                }, color, 10);
                // A learned passive can neither be used nor learned, so its button is always
                // disabled. A learned active ability on cooldown is disabled until the cooldown
                // ends.
                button.interactable = canUse || canLearn;
            }
        }

        /// <summary>
        /// Lists every camp from the world's read models, with no cap, in the same three-column
        /// grid as crafting.
        /// </summary>
        private void DrawHeroCampList(SimWorld world, SimHero hero)
        {
            CreateText("HeroCampListTitle", _buildingCardRoot, "Лагеря на карте", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            var buttons = CreateLayoutPanel("HeroCampList", _buildingCardRoot, Color.clear);
            var grid = buttons.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(132f, 36f);
            grid.spacing = new Vector2(7f, 7f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 3;

            var camps = world.GetHeroCampReadModels();
            for (var i = 0; i < camps.Length; i++)
            {
                var camp = camps[i];
                // Sending needs the hero RPG mode active, the camp not yet cleared, and the hero
                // not recovering. Cleared camps stay listed as disabled buttons labelled as
                // cleared.
                var canSend = world.IsHeroRpgActive && !camp.IsCleared && !hero.IsRecovering(world.Tick);
                var label = camp.IsCleared ? $"{camp.Name}\nзачищен" : $"{camp.Name}\nсложн. {camp.Difficulty}";
                // camp is declared inside the loop, so each lambda queues its own read model for
                // that camp.
                var button = CreateButton("HeroCampList" + camp.Id, buttons, label, 0f, 0f, () => QueueHeroCamp(world, hero.Id, camp), canSend ? ButtonColor : ButtonDisabledColor, 10);
                button.interactable = canSend;
            }
        }

        private void DrawPrioritySection(SimWorld world, SimBuilding building, SimBuildingReadModel readModel)
        {
            // Buildings with no worker slots have no workers to prioritise, so the section is
            // skipped entirely.
            if (readModel.WorkerSlots <= 0)
            {
                return;
            }

            // High priority uses the accent colour, Low the warning colour, and any other value
            // the muted colour.
            CreateText("WorkerPriorityTitle", _buildingCardRoot, "Приоритет рабочих: " + FormatPriority(readModel.Priority), 13, FontStyle.Bold, TextAnchor.MiddleLeft, readModel.Priority == SimBuildingPriority.High ? AccentColor : readModel.Priority == SimBuildingPriority.Low ? WarningColor : MutedTextColor);
            // The hint turns to the warning colour while fewer workers are assigned than there are
            // slots, for example 2/4.
            CreateText("WorkerPriorityHint", _buildingCardRoot, $"Занято {readModel.AssignedWorkers}/{readModel.WorkerSlots}. Высокий приоритет первым забирает свободных взрослых; низкий отдаёт людей более важным цепочкам.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, readModel.AssignedWorkers < readModel.WorkerSlots ? WarningColor : MutedTextColor);
            var buttons = CreateLayoutPanel("WorkerPriorityButtons", _buildingCardRoot, Color.clear);
            // The three buttons share the row width equally because their width is force-expanded
            // and their height is not.
            var layout = buttons.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 6f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            CreatePriorityButton(world, buttons, building.Id, SimBuildingPriority.High, "Высокий", readModel.Priority);
            CreatePriorityButton(world, buttons, building.Id, SimBuildingPriority.Normal, "Обычный", readModel.Priority);
            CreatePriorityButton(world, buttons, building.Id, SimBuildingPriority.Low, "Низкий", readModel.Priority);
        }

        /// <summary>
        /// The button for the current priority is highlighted but stays clickable. Pressing it
        /// queues the same priority again.
        /// </summary>
        private void CreatePriorityButton(SimWorld world, Transform parent, int buildingId, SimBuildingPriority priority, string label, SimBuildingPriority current)
        {
            var color = priority == current ? ButtonActiveColor : ButtonColor;
            CreateButton("Priority" + priority, parent, label, 0f, 30f, () => QueueSetPriority(world, buildingId, priority), color, 12);
        }

        private void DrawRecipeSection(SimBuildingReadModel readModel)
        {
            // A building with neither recipe inputs nor outputs gets only a role line, with no
            // rate or progress bar.
            if (readModel.RecipeInputs.Length == 0 && readModel.RecipeOutputs.Length == 0)
            {
                CreateText("CardRecipeNone", _buildingCardRoot, "Роль: жилье, служба, склад или управление.", 13, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
                return;
            }

            // The worker count is added only for buildings that have slots; otherwise an empty
            // string keeps the rate line short.
            var workers = readModel.WorkerSlots > 0 ? $"  |  рабочие {readModel.AssignedWorkers}/{readModel.WorkerSlots}" : string.Empty;
            var idleReason = GetProductionIdleReason(readModel);
            CreateText("CardRecipe", _buildingCardRoot, "Рецепт: " + FormatResourceAmounts(readModel.RecipeInputs, "без затрат") + " -> " + FormatResourceAmounts(readModel.RecipeOutputs, "нет"), 13, FontStyle.Bold, TextAnchor.MiddleLeft);
            // The rate line takes the warning colour whenever actual production per minute falls
            // below the nominal rate, and the same condition makes the idle reason non-empty.
            CreateText("CardProductionRate", _buildingCardRoot, $"Производит: {readModel.ProductionPerMinute}/мин  |  номинал {readModel.NominalProductionPerMinute}/мин{workers}{idleReason}", 13, FontStyle.Bold, TextAnchor.MiddleLeft, readModel.ProductionPerMinute < readModel.NominalProductionPerMinute ? WarningColor : AccentColor);
            CreateProgressBar("ProductionProgress", _buildingCardRoot, GetFix01(readModel.ProductionProgress), new Color(0.36f, 0.63f, 0.92f, 1f), $"Производство {GetFixPercent(readModel.ProductionProgress)}%");
        }

        /// <summary>
        /// Returns a suffix ready to append to the rate line, with its own separator. It is empty
        /// when production meets the nominal rate or the status has no listed reason.
        /// </summary>
        private static string GetProductionIdleReason(SimBuildingReadModel readModel)
        {
            if (readModel.ProductionPerMinute >= readModel.NominalProductionPerMinute)
            {
                return string.Empty;
            }

            switch (readModel.Status)
            {
                case SimBuildingStatus.WaitingWorkers:
                    return "  |  простой: нет рабочих";
                case SimBuildingStatus.UnderstaffedSlow:
                    return "  |  медленнее: неполная бригада";
                case SimBuildingStatus.WaitingInput:
                    // WaitingInput is split further only for bakeries: an empty cooking-fuel stock
                    // gets a fuel message, and every other missing input gets the generic
                    // raw-material message.
                    return readModel.Kind == BuildingKind.Bakery && GetStock(readModel, ResourceId.CookingFuel) <= 0
                        ? "  |  простой: нет дров"
                        : "  |  простой: нет сырья";
                case SimBuildingStatus.WaitingStorage:
                    return "  |  простой: склад заполнен";
                case SimBuildingStatus.WaitingRoad:
                    return "  |  простой: нет дороги";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only one hint is shown, checked in order. Missing fuel wins over missing flour, and
        /// flour counts as missing below 2, so a stock of 1 still triggers the flour hint.
        /// </summary>
        private void DrawBakeryInputHint(SimBuildingReadModel readModel)
        {
            var fuel = GetStock(readModel, ResourceId.CookingFuel);
            var flour = GetStock(readModel, ResourceId.Flour);
            if (fuel <= 0)
            {
                CreateText("BakeryFuelHint", _buildingCardRoot, "Нет топлива: нужны дрова. Построй лесоруба, склад и дорогу к пекарне.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                return;
            }

            if (flour < 2)
            {
                CreateText("BakeryFlourHint", _buildingCardRoot, "Нет муки: нужна работающая мельница и доставка пшеницы.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                return;
            }

            CreateText("BakeryFuelOk", _buildingCardRoot, "Топливо есть: пекарня расходует 1 дерево на цикл выпечки.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
        }

        private void DrawUpgradeSection(SimWorld world, SimBuilding building, SimBuildingReadModel readModel)
        {
            // Every kind except HouseLink takes a manual upgrade path. A cost of zero or less from
            // the world marks the maximum level.
            if (building.Kind != BuildingKind.HouseLink)
            {
                var cost = world.GetUpgradeCost(building.Id);
                if (cost <= Fix.Zero)
                {
                    CreateText("UpgradeOther", _buildingCardRoot, "Улучшение: достигнут максимум этого здания.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
                    return;
                }

                // Only the affordability check decides the colour and the follow-up hint; the hint
                // repeats the floored cost the treasury has to reach.
                var can = world.CanUpgradeBuilding(building.Id);
                var color = can ? AccentColor : WarningColor;
                CreateText("UpgradeOther", _buildingCardRoot, $"Улучшение ур.{building.Level} -> ур.{building.Level + 1}: {world.GetUpgradeEffectText(building.Id)}. Стоимость {cost.FloorToInt()} монет.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, color);
                if (!can)
                {
                    CreateText("UpgradeOtherHint", _buildingCardRoot, $"Нужно пополнить казну до {cost.FloorToInt()} монет.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, WarningColor);
                }

                return;
            }

            // HouseLink buildings grow by themselves. The same zero-or-less cost check marks their
            // maximum, and below it the section shows growth conditions and a progress bar instead
            // of a cost.
            if (world.GetUpgradeCost(building.Id) <= Fix.Zero)
            {
                CreateText("UpgradeMax", _buildingCardRoot, "Дом растет сам: достигнут максимум этого среза.", 13, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
                return;
            }

            // Growth needs all three: a road connection, water (only if this house needs it), and
            // the Running status, which the label reports as food. A house that needs no water
            // counts as having water.
            var canGrow = readModel.RoadConnected && (!readModel.NeedsWater || readModel.WaterCovered) && building.Status == SimBuildingStatus.Running;
            var nextLevel = building.Level + 1;
            CreateText("UpgradeNeeds", _buildingCardRoot, $"Дом растет сам: ур.{building.Level} -> ур.{nextLevel}  |  дорога {(readModel.RoadConnected ? "есть" : "нет")}  вода {(!readModel.NeedsWater || readModel.WaterCovered ? "есть" : "нет")}  еда {(building.Status == SimBuildingStatus.Running ? "есть" : "ждем")}", 13, FontStyle.Bold, TextAnchor.MiddleLeft, canGrow ? AccentColor : WarningColor);
            CreateText("UpgradeHint", _buildingCardRoot, canGrow ? "Поддерживай нужды: ручная кнопка улучшения дому не нужна." : "Дома растут, когда дорога, вода и еда стабильны.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, canGrow ? MutedTextColor : WarningColor);
            CreateProgressBar("UpgradeProgress", _buildingCardRoot, GetFix01(readModel.UpgradeProgress), AccentColor, $"Стабильность дома {GetFixPercent(readModel.UpgradeProgress)}%");
        }

        /// <summary>
        /// Escape or a right mouse press cancels both the build selection and the road tool before
        /// any pointer handling, so the same frame cannot also place anything.
        /// </summary>
        private void HandleWorldClick(SimWorld world)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
            {
                CancelBuildSelection();
                CancelRoadTool();
                return;
            }

            if (!TryGetWorldPointerDown(out var screenPosition, out var isTouch))
            {
                return;
            }

            // Road mode takes precedence over a pending building choice, and plain building
            // selection happens only when neither tool is active.
            if (_placementMode == PlacementMode.Road)
            {
                if (!TryGetScreenGrid(screenPosition, out _hoverGrid))
                {
                    return;
                }

                _hasHoverGrid = true;
                // Before a start cell exists, the path is checked as a single cell from the hover
                // cell to itself. After that it runs from the stored start to the hover cell.
                _hoverGridValid = CanPlaceRoadPath(world, _hasRoadStartGrid ? _roadStartGrid : _hoverGrid, _hoverGrid);
                TryQueueRoad(world);
                return;
            }

            if (_hasBuildSelection)
            {
                TryQueuePlaceBuilding(world, screenPosition, isTouch);
                return;
            }

            TrySelectBuilding(screenPosition);
        }

        /// <summary>
        /// Refreshes the hover cell and its validity from this pointer position, then either arms a
        /// mobile preview or places at once.
        /// </summary>
        private void TryQueuePlaceBuilding(SimWorld world, Vector2 screenPosition, bool isTouch)
        {
            if (!TryGetScreenGrid(screenPosition, out _hoverGrid))
            {
                return;
            }

            _hasHoverGrid = true;
            _hoverGridValid = world.CanPlaceBuilding(_selectedBuildKind, _hoverGrid);
            if (isTouch && MobilePlatformTuner.UseMobileProfile)
            {
                // Compared before the armed cell is overwritten below, so it is true only when
                // this tap hits the same cell as the previous armed tap.
                var repeatedCell = _mobilePlacementPreviewArmed &&
                    _mobilePlacementPreviewGrid.X == _hoverGrid.X &&
                    _mobilePlacementPreviewGrid.Y == _hoverGrid.Y;
                _mobilePlacementPreviewArmed = true;
                _mobilePlacementPreviewGrid = _hoverGrid;
                // Tap once to preview the exact cell and ghost; tap the same
                // cell again to commit. Keep the ordinary one-tap flow on
                // desktop/mouse where pointer precision is already visible.
                EnsureBuildPreview();
                UpdateBuildPreviewTransform();
                // The first tap on a new cell only shows the ghost and a message and returns. Only
                // a second tap on that cell falls through to the actual placement.
                if (!repeatedCell)
                {
                    var previewMessage = _hoverGridValid
                        ? $"Призрак: {FormatBuildingKind(_selectedBuildKind)} {_hoverGrid.X},{_hoverGrid.Y}. Нажми еще раз, чтобы построить."
                        : "Здесь нельзя строить: призрак красный. Выбери другую клетку.";
                    SetTransientMessage(previewMessage, 3f);
                    return;
                }
            }
            TryQueuePlaceBuilding(world);
        }

        /// <summary>
        /// Relies on the caller having just set _hoverGrid and _hoverGridValid. It does no grid
        /// lookup of its own.
        /// </summary>
        private void TryQueuePlaceBuilding(SimWorld world)
        {
            if (!_hasHoverGrid || !_hoverGridValid)
            {
                SetTransientMessage("Клетка занята или в казне не хватает монет.", 2.6f);
                return;
            }

            _bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(_selectedBuildKind, _hoverGrid, 1, 0));
            SetTransientMessage($"{FormatBuildingKind(_selectedBuildKind)} поставлено в очередь: {_hoverGrid.X},{_hoverGrid.Y}.", 3.2f);
            // The selection is cleared right after queueing, so each successful placement needs
            // the building chosen again.
            CancelBuildSelection();
        }

        /// <summary>
        /// Road placement is a two-click flow. The first valid click stores the start cell and
        /// returns; the second valid click queues the road and resets the tool.
        /// </summary>
        private void TryQueueRoad(SimWorld world)
        {
            // An invalid path is rejected at either click. On the second click the start cell is
            // kept, so the player can pick another end cell.
            if (!_hasHoverGrid || !CanPlaceRoadPath(world, _hasRoadStartGrid ? _roadStartGrid : _hoverGrid, _hoverGrid))
            {
                SetTransientMessage("Путь дороги перекрыт зданием или другой дорогой.", 2.6f);
                return;
            }

            if (!_hasRoadStartGrid)
            {
                _roadStartGrid = _hoverGrid;
                _hasRoadStartGrid = true;
                SetTransientMessage($"Начало дороги {_roadStartGrid.X},{_roadStartGrid.Y}. Выбери конечную клетку.", 3f);
                return;
            }

            _bootstrap.EnqueueCommand(SimCommand.PlaceRoad(_roadStartGrid, _hoverGrid, 0));
            SetTransientMessage($"Дорога в очереди: {_roadStartGrid.X},{_roadStartGrid.Y} -> {_hoverGrid.X},{_hoverGrid.Y}.", 3.2f);
            CancelRoadTool();
        }

        /// <summary>
        /// The cost is read before queueing so the message can quote the price, floored to whole
        /// coins.
        /// </summary>
        private void QueueUpgrade(SimWorld world, int buildingId)
        {
            var cost = world.GetUpgradeCost(buildingId).FloorToInt();
            _bootstrap.EnqueueCommand(SimCommand.UpgradeBuilding(buildingId, 0));
            SetTransientMessage($"Улучшение в очереди. Цена из казны: {cost} монет.", 3.4f);
        }

        private void QueueDemolish(SimWorld world, int buildingId)
        {
            _bootstrap.EnqueueCommand(SimCommand.DemolishBuilding(buildingId, 0));
            // Clearing the selected building id keeps the card from pointing at a building that is
            // about to be removed.
            _selectedBuildingId = 0;
            SetTransientMessage("Снос поставлен в очередь.", 2.8f);
        }

        private void QueueSetPriority(SimWorld world, int buildingId, SimBuildingPriority priority)
        {
            _bootstrap.EnqueueCommand(SimCommand.SetBuildingPriority(buildingId, priority, 0));
            SetTransientMessage("Приоритет рабочих: " + FormatPriority(priority) + ".", 2.8f);
        }

        /// <summary>
        /// EnsureSelectedUnitAvailable runs first because the command and the message both read
        /// _selectedUnitId.
        /// </summary>
        private void QueueTrainUnit(SimWorld world)
        {
            EnsureSelectedUnitAvailable(world);
            _bootstrap.EnqueueCommand(SimCommand.TrainUnit(_selectedUnitId, 1, 0));
            SetTransientMessage("Обучение в очереди: " + FormatUnit(_selectedUnitId) + ".", 2.8f);
        }

        /// <summary>
        /// Checks run in a fixed order: a known nation, the trade artery connection, at least one
        /// selected unit in the garrison, and then the world's own launch check. The first failure
        /// shows its message and stops, so nothing is queued.
        /// </summary>
        private void QueueLaunchExpedition(SimWorld world)
        {
            EnsureSelectedUnitAvailable(world);
            var nationId = GetFirstAvailableNationId(world);
            if (nationId.Length == 0)
            {
                SetTransientMessage("Поход недоступен: нет известной нации.", 3.4f);
                return;
            }

            if (!world.IsTradeArteryConnected())
            {
                SetTransientMessage("Походы идут по тракту: сначала подключи город к тракту.", 4f);
                return;
            }

            if (world.GetGarrisonCount(_selectedUnitId) <= 0)
            {
                SetTransientMessage("В гарнизоне нет юнитов типа " + FormatUnit(_selectedUnitId) + ".", 3.4f);
                return;
            }

            // The world's failure text is shown unchanged, with a longer display time than the
            // checks above.
            if (!world.CanLaunchExpedition(nationId, _selectedUnitId, 1, out var failure))
            {
                SetTransientMessage(failure, 4.4f);
                return;
            }

            _bootstrap.EnqueueCommand(SimCommand.LaunchExpedition(nationId, _selectedUnitId, 1, 0));
            SetTransientMessage("Поход к " + FindNationName(world.Trade, nationId) + ": " + FormatUnit(_selectedUnitId) + " 1.", 4f);
            // A forced HUD refresh follows every successful launch so the card reflects the queued
            // command at once.
            RefreshHud(world, true);
        }

        /// <summary>
        /// Same checks as the overload above, but the nation comes from the caller. A null or empty
        /// id is rejected, and the destination name is looked up on the world map instead of the
        /// trade data.
        /// </summary>
        private void QueueLaunchExpedition(SimWorld world, string nationId)
        {
            EnsureSelectedUnitAvailable(world);
            if (string.IsNullOrEmpty(nationId))
            {
                SetTransientMessage("Поход недоступен: не выбрана нация.", 3.4f);
                return;
            }

            if (!world.IsTradeArteryConnected())
            {
                SetTransientMessage("Походы идут по тракту: сначала подключи город к тракту.", 4f);
                return;
            }

            if (world.GetGarrisonCount(_selectedUnitId) <= 0)
            {
                SetTransientMessage("В гарнизоне нет юнитов типа " + FormatUnit(_selectedUnitId) + ".", 3.4f);
                return;
            }

            if (!world.CanLaunchExpedition(nationId, _selectedUnitId, 1, out var failure))
            {
                SetTransientMessage(failure, 4.4f);
                return;
            }

            _bootstrap.EnqueueCommand(SimCommand.LaunchExpedition(nationId, _selectedUnitId, 1, 0));
            SetTransientMessage("Поход к " + FindWorldNodeName(world.WorldMap, nationId) + ": " + FormatUnit(_selectedUnitId) + " 1.", 4f);
            RefreshHud(world, true);
        }

        /// <summary>
        /// Queues without any client-side check, leaving acceptance to the simulation, then
        /// refreshes the HUD.
        /// </summary>
        private void QueueBuildWorldRoute(SimWorld world, string nodeId)
        {
            _bootstrap.EnqueueCommand(SimCommand.BuildWorldRoute(nodeId, 0));
            SetTransientMessage("Мировой маршрут к " + FindWorldNodeName(world.WorldMap, nodeId) + " поставлен в очередь.", 3.4f);
            RefreshHud(world, true);
        }

        private void QueueWorldDiplomacy(SimWorld world, string nodeId, WorldDiplomacyAction action)
        {
            _bootstrap.EnqueueCommand(SimCommand.SetWorldDiplomacy(nodeId, action, 0));
            SetTransientMessage(FormatWorldDiplomacyAction(action) + ": " + FindWorldNodeName(world.WorldMap, nodeId) + ".", 3.4f);
            RefreshHud(world, true);
        }

        /// <summary>
        /// The only local check is that the garrison holds at least one unit of the selected type;
        /// one unit is sent.
        /// </summary>
        private void QueueSendAid(SimWorld world, string nodeId)
        {
            EnsureSelectedUnitAvailable(world);
            if (world.GetGarrisonCount(_selectedUnitId) <= 0)
            {
                SetTransientMessage("Для помощи нужен свободный отряд в гарнизоне.", 3.8f);
                return;
            }

            _bootstrap.EnqueueCommand(SimCommand.SendAidTroops(nodeId, _selectedUnitId, 1, 0));
            SetTransientMessage("Отряд помощи отправлен к " + FindWorldNodeName(world.WorldMap, nodeId) + ". В пути он расходует хлеб и казну.", 4.4f);
            RefreshHud(world, true);
        }

        /// <summary>
        /// Queues the purchase without a local affordability check and refreshes the HUD.
        /// </summary>
        private void QueueBuyCyberUpgrade(SimWorld world, string upgradeId)
        {
            _bootstrap.EnqueueCommand(SimCommand.BuyCyberUpgrade(upgradeId, 0));
            SetTransientMessage("Кибер-улучшение поставлено в очередь. Престиж-лига продолжается без финала.", 4f);
            RefreshHud(world, true);
        }

        /// <summary>
        /// Turning the option on needs two clicks within 12 seconds of unscaled time, which a
        /// paused or slowed game clock does not affect. Turning it off is immediate and clears any
        /// pending confirmation.
        /// </summary>
        private void QueueHighStakesOptIn(SimWorld world, bool enabled)
        {
            if (enabled)
            {
                // The first click, or a click after the window has expired, only arms the
                // confirmation, refreshes the HUD and returns without queueing anything.
                if (!_highStakesOptInConfirmArmed || Time.unscaledTime > _highStakesOptInConfirmUntil)
                {
                    _highStakesOptInConfirmArmed = true;
                    _highStakesOptInConfirmUntil = Time.unscaledTime + 12f;
                    SetTransientMessage("Ещё раз нажми «Подтвердить»: высокая лига открывает захватные войны, дань и риск вассалитета.", 6f);
                    RefreshHud(world, true);
                    return;
                }

                _highStakesOptInConfirmArmed = false;
            }
            else
            {
                _highStakesOptInConfirmArmed = false;
            }

            // When enabling, the resume tick is set 10080 ticks after the current tick; when
            // disabling, it is 0.
            var resumeTick = enabled ? world.Tick + 10080 : 0;
            _bootstrap.EnqueueCommand(SimCommand.SetHighStakesOptIn(enabled, resumeTick, 0));
            SetTransientMessage(enabled
                ? "Вход в высокие ставки поставлен в очередь. Захват приходит только авторитетным результатом сервера."
                : "Выход из высоких ставок поставлен в очередь.", 4.2f);
            RefreshHud(world, true);
        }
    }
}
