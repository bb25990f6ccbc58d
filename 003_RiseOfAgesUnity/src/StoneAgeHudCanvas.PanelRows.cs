/*
 * Builds the HUD panels for world map nodes and points of interest, the economy table with its
 * advisor hint, trade nations and trade routes, and the build menu. Each Draw method creates new
 * UI objects under a root transform, sets up a layout group, and fills text from the sim read
 * models. Buttons are wired to Queue and Select callbacks that run on click. Each button's colour
 * and its interactable flag come from the same checks, so a highlighted button is also clickable.
 * RefreshEconomyPanel clears and rebuilds its root on every visible call, while RefreshBuildMenu
 * remembers the inputs of its last rebuild and skips the work when none have changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RiseOfAges.SimCore;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        private void DrawWorldNode(SimWorld world, SimWorldMapReadModel map, SimWorldNodeReadModel node)
        {
            // A route with Id 0 or less counts as absent. The route line then reads "not built"
            // and the road button below is disabled, while an existing but unbuilt route still
            // allows building.
            SimWorldRouteReadModel route = FindWorldRoute(map, node.Id);
            string routeLine = route.Id > 0 && route.Built
                ? $"дорога {route.Health}%  трафик {route.Traffic}  путь {route.DistanceTicks}т"
                : "дорога не построена";
            var panel = CreateLayoutPanel($"WorldNode{node.Id}", _worldMapRoot, new Color(0.065f, 0.08f, 0.09f, 0.86f));
            var layout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(10, 10, 8, 8);
            layout.spacing = 4f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            // The name line colour depends on relation. At 50 or more it uses the accent colour,
            // below -30 the warning colour, and anything in between uses plain text. For example,
            // -30 shows plain and -31 shows as a warning.
            CreateText("WorldNodeLine", panel, $"{node.DisplayName}  |  {FormatWorldStatus(node.Status)}  |  отношение {node.Relation}  |  сила {node.Strength}", 12, FontStyle.Bold, TextAnchor.MiddleLeft, node.Relation >= 50 ? AccentColor : node.Relation < -30 ? WarningColor : TextColor);
            int targetPower = world.GetWorldNodePowerRating(node.Id);
            // The result drives the power line colour and whether the attack reason line is added.
            // powerReason is only displayed when an attack is not allowed.
            bool canAttack = world.CanAttackWorldNode(node.Id, out string powerReason);
            string jointContribution = GetJointAttackContribution(world, node.Id);
            CreateText("WorldNodePower", panel, $"Рейтинг цели {targetPower}  |  рейтинг города {world.SocialPrestige.PlayerPowerRating}  |  союзники в походе: {jointContribution}", 11, FontStyle.Bold, TextAnchor.MiddleLeft, canAttack ? AccentColor : WarningColor);
            if (!canAttack)
            {
                CreateText("WorldNodeAttackReason", panel, powerReason, 10, FontStyle.Normal, TextAnchor.MiddleLeft, WarningColor);
            }
            CreateText("WorldNodeTrade", panel, $"{routeLine}  |  продаёт {FormatResource(node.PrimaryExport)}, покупает {FormatResource(node.PrimaryImport)}", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            CreateText("WorldNodeEconomy", panel, $"Макро: цена {FormatFix(node.PriceLevel)}  курс {FormatFix(node.ExchangeRate)}  казна {node.Treasury.FloorToInt()}  резерв {node.Reserves.FloorToInt()}  запас {FormatResource(node.PrimaryExport)} {node.PrimaryExportStock}  баланс {FormatFixSigned(node.TradeBalance)}", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            // The grid uses four fixed columns of 96x30 cells. The seven buttons created below
            // wrap into rows of four and three.
            var row = CreateLayoutPanel($"WorldNodeButtons{node.Id}", panel, Color.clear);
            var grid = row.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(96f, 30f);
            grid.spacing = new Vector2(6f, 6f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 4;
            // The label reads "Repair" once the route is built and "Road" otherwise. Either way,
            // the button is clickable only when a route record exists.
            CreateButton($"BuildWorldRoute{node.Id}", row, route.Id > 0 && route.Built ? "Ремонт" : "Дорога", 0f, 0f, () => QueueBuildWorldRoute(world, node.Id), ButtonColor, 11).interactable = route.Id > 0;
            CreateButton($"ImproveWorld{node.Id}", row, "Улучшить", 0f, 0f, () => QueueWorldDiplomacy(world, node.Id, WorldDiplomacyAction.Improve), ButtonColor, 11);
            // Alliance is highlighted at relation 50 or more, and Embargo below when the node is
            // hostile. Both stay clickable either way, because the highlight is only a hint.
            CreateButton($"AllianceWorld{node.Id}", row, "Союз", 0f, 0f, () => QueueWorldDiplomacy(world, node.Id, WorldDiplomacyAction.SignAlliance), node.Relation >= 50 ? ButtonActiveColor : ButtonColor, 11);
            CreateButton($"EmbargoWorld{node.Id}", row, "Эмбарго", 0f, 0f, () => QueueWorldDiplomacy(world, node.Id, WorldDiplomacyAction.Embargo), node.Status == WorldRelationStatus.Hostile ? ButtonActiveColor : ButtonColor, 11);
            CreateButton($"WorldHeroNode{node.Id}", row, "Герой", 0f, 0f, () => QueueSendHeroToWorld(world, node.Id), CanSendHeroToWorld(world) ? ButtonActiveColor : ButtonDisabledColor, 11).interactable = CanSendHeroToWorld(world);
            // This checks an expedition of one unit of the selected unit type against this node.
            // launchReason is kept for the hint line below.
            bool canAfford = world.CanLaunchExpedition(node.Id, _selectedUnitId, 1, out string launchReason);
            var expeditionBtn = CreateButton($"WorldExpedition{node.Id}", row, "Поход", 0f, 0f, () => QueueLaunchExpedition(world, node.Id), CanLaunchWorldExpedition(world) && canAfford ? ButtonActiveColor : ButtonDisabledColor, 11);
            expeditionBtn.interactable = CanLaunchWorldExpedition(world) && canAfford;
            // The launch reason appears only when the expedition is blocked, an attack is
            // otherwise allowed (so it never duplicates the attack reason line), and the text is
            // not blank. Because it is added after the button grid, it shows beneath the buttons.
            if (!(CanLaunchWorldExpedition(world) && canAfford) && canAttack && !string.IsNullOrWhiteSpace(launchReason))
            {
                CreateText($"WorldNodeLaunchReason{node.Id}", panel, launchReason, 10, FontStyle.Normal, TextAnchor.MiddleLeft, WarningColor);
            }
            // Aid needs Ally status plus the general expedition availability. It does not use the
            // per-node affordability check above.
            bool canAid = node.Status == WorldRelationStatus.Ally && CanLaunchWorldExpedition(world);
            CreateButton($"WorldAid{node.Id}", row, "Помощь", 0f, 0f, () => QueueSendAid(world, node.Id), canAid ? ButtonActiveColor : ButtonDisabledColor, 11).interactable = canAid;
        }
        private void DrawWorldPoi(SimWorld world, SimWorldPoiReadModel poi)
        {
            var panel = CreateLayoutPanel($"WorldPoi{poi.Id}", _worldMapRoot, new Color(0.06f, 0.068f, 0.058f, 0.82f));
            var layout = panel.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.padding = new RectOffset(10, 10, 7, 7);
            layout.spacing = 8f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            // The hero item is appended only when RewardItemId is non-empty; otherwise just the
            // resource and amount are shown.
            string reward = poi.RewardItemId.Length > 0
                ? $"{FormatResource(poi.RewardResource)} {poi.RewardAmount}, {FormatHeroItem(poi.RewardItemId)}"
                : $"{FormatResource(poi.RewardResource)} {poi.RewardAmount}";
            string status = poi.Cleared ? "зачищено" : $"сложн. {poi.Difficulty}";
            CreateText("WorldPoiText", panel, $"{poi.DisplayName}  |  {FormatWorldPoiKind(poi.Kind)}  |  {status}\nНаграда: {reward}", 11, FontStyle.Bold, TextAnchor.MiddleLeft, poi.Cleared ? MutedTextColor : TextColor);
            // The same hero-sending callback used for nodes gets the POI id here. It stays
            // disabled once the POI is cleared, even if a hero is available.
            bool canSend = CanSendHeroToWorld(world) && !poi.Cleared;
            CreateButton($"SendWorldHeroPoi{poi.Id}", panel, poi.Cleared ? "Готово" : "Отправить", 96f, 40f, () => QueueSendHeroToWorld(world, poi.Id), canSend ? ButtonActiveColor : ButtonDisabledColor, 11).interactable = canSend;
        }

        private void RefreshEconomyPanel(SimWorld world, bool visible)
        {
            // Without a root there is nothing to show or hide.
            if (_economyRoot == null)
            {
                return;
            }

            // SetActive is called only when the state actually differs.
            if (_economyRoot.gameObject.activeSelf != visible)
            {
                _economyRoot.gameObject.SetActive(visible);
            }

            // When hidden, the old children are left in place; they are replaced on the next
            // visible refresh.
            if (!visible)
            {
                return;
            }

            // The whole table is rebuilt from scratch on every visible refresh.
            ClearChildren(_economyRoot);

            SimEconomyReadModel economy = world.Economy;
            CreateText("EconomyTitle", _economyRoot, "Экономика", 20, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            CreateText("EconomySummary", _economyRoot, $"Казна {economy.Treasury.FloorToInt()}  |  доход/мин {FormatFix(economy.TreasuryIncomePerMinute)}  |  безработные {economy.UnemployedWorkers}", 12, FontStyle.Bold, TextAnchor.MiddleLeft, MutedTextColor);

            // The header widths 92, 66, 66, 72, 58 and 76 must match the cell widths in
            // DrawEconomyResourceRow, or the columns will not line up.
            var header = CreateLayoutPanel("EconomyHeader", _economyRoot, new Color(0.08f, 0.095f, 0.105f, 0.86f));
            AddEconomyRowLayout(header);
            AddEconomyCell(header, "Ресурс", 92f, FontStyle.Bold, TextAnchor.MiddleLeft, TextColor);
            AddEconomyCell(header, "+/мин", 66f, FontStyle.Bold, TextAnchor.MiddleRight, TextColor);
            AddEconomyCell(header, "-/мин", 66f, FontStyle.Bold, TextAnchor.MiddleRight, TextColor);
            AddEconomyCell(header, "Баланс", 72f, FontStyle.Bold, TextAnchor.MiddleRight, TextColor);
            AddEconomyCell(header, "Запас", 58f, FontStyle.Bold, TextAnchor.MiddleRight, TextColor);
            AddEconomyCell(header, "Хватит", 76f, FontStyle.Bold, TextAnchor.MiddleRight, TextColor);

            // Rows follow the order of KeyResources, filtered by ShouldShowResource. Resources
            // absent from the read model are skipped inside DrawEconomyResourceRow.
            for (int i = 0; i < KeyResources.Length; i++)
            {
                ResourceId resource = KeyResources[i];
                if (!ShouldShowResource(world, resource))
                {
                    continue;
                }

                DrawEconomyResourceRow(economy, resource);
            }

            DrawEconomyAdvisor(world, economy);
        }

        private void DrawEconomyResourceRow(SimEconomyReadModel economy, ResourceId resource)
        {
            if (!TryGetEconomyResource(economy, resource, out SimResourceEconomyReadModel row))
            {
                return;
            }

            // net is produced minus consumed over the last minute. For example, 5 produced and 8
            // consumed gives -3, which turns the row background reddish and colours the balance
            // and "lasts" cells as warnings.
            int net = row.ProducedLastMinute - row.ConsumedLastMinute;
            Color rowColor = net < 0
                ? new Color(0.13f, 0.08f, 0.055f, 0.84f)
                : new Color(0.062f, 0.074f, 0.08f, 0.8f);
            var rowPanel = CreateLayoutPanel($"EconomyRow{resource}", _economyRoot, rowColor);
            AddEconomyRowLayout(rowPanel);
            AddEconomyCell(rowPanel, FormatResource(resource), 92f, FontStyle.Bold, TextAnchor.MiddleLeft, TextColor);
            AddEconomyCell(rowPanel, row.ProducedLastMinute.ToString(), 66f, FontStyle.Normal, TextAnchor.MiddleRight, AccentColor);
            // Consumption is coloured as a warning only when it is above zero.
            AddEconomyCell(rowPanel, row.ConsumedLastMinute.ToString(), 66f, FontStyle.Normal, TextAnchor.MiddleRight, row.ConsumedLastMinute > 0 ? WarningColor : MutedTextColor);
            AddEconomyCell(rowPanel, FormatSignedInt(net), 72f, FontStyle.Bold, TextAnchor.MiddleRight, net < 0 ? WarningColor : AccentColor);
            AddEconomyCell(rowPanel, row.Stored.ToString(), 58f, FontStyle.Normal, TextAnchor.MiddleRight, TextColor);
            AddEconomyCell(rowPanel, FormatLasts(row.Stored, net), 76f, FontStyle.Normal, TextAnchor.MiddleRight, net < 0 ? WarningColor : MutedTextColor);
        }

        /// <summary>
        /// Only the first matching hint is shown, in priority order: bread deficit, low wood, wheat
        /// deficit, low stone without a quarry, full housing, no vacancies, negative trade, then a
        /// calm fallback.
        /// </summary>
        private void DrawEconomyAdvisor(SimWorld world, SimEconomyReadModel economy)
        {
            CreateText("EconomyAdvisorTitle", _economyRoot, "Советник", 15, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);

            if (TryGetEconomyResource(economy, ResourceId.Bread, out SimResourceEconomyReadModel bread) && bread.ProducedLastMinute < bread.ConsumedLastMinute)
            {
                int shortage = bread.ConsumedLastMinute - bread.ProducedLastMinute;
                // This rounds half the shortage up, with a minimum of 1. A shortage of 1 gives 1,
                // 3 gives 2, and 4 gives 2. The same count is suggested for bakeries, mills and
                // fields.
                int bakeryNeed = Mathf.Max(1, (shortage + 1) / 2);
                CreateText("EconomyBreadHint", _economyRoot, $"Хлеб уходит в минус на {shortage}/мин: построй примерно {bakeryNeed} пекарн., {bakeryNeed} мельниц и {bakeryNeed} полей. Проверь дрова, склад и рабочих.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                return;
            }

            // This fires only when at most 2 wood is stored and some is being consumed. The
            // suggestion is the deficit with a floor of 1: consuming 3 while producing 5 gives
            // max(1, -2) = 1.
            if (TryGetEconomyResource(economy, ResourceId.Wood, out SimResourceEconomyReadModel wood) && wood.Stored <= 2 && wood.ConsumedLastMinute > 0)
            {
                int woodNeed = Mathf.Max(1, wood.ConsumedLastMinute - wood.ProducedLastMinute);
                CreateText("EconomyWoodHint", _economyRoot, $"Дров почти нет: нужен ещё {woodNeed} лесоруб или импорт дерева. Без дров пекарни и мастерские встанут.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                return;
            }

            if (TryGetEconomyResource(economy, ResourceId.Wheat, out SimResourceEconomyReadModel wheat) && wheat.ProducedLastMinute < wheat.ConsumedLastMinute)
            {
                int shortage = wheat.ConsumedLastMinute - wheat.ProducedLastMinute;
                // shortage is at least 1 here, so the Max only guards the displayed field count.
                CreateText("EconomyWheatHint", _economyRoot, $"Пшеница в минусе на {shortage}/мин: добавь {Mathf.Max(1, shortage)} полей или временно останови лишние мельницы.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                return;
            }

            // The stone hint needs both a small stock (4 or less) and no quarry at all.
            if (TryGetEconomyResource(economy, ResourceId.Stone, out SimResourceEconomyReadModel stone) && stone.Stored <= 4 && CountBuildings(world, BuildingKind.Quarry) == 0)
            {
                CreateText("EconomyStoneHint", _economyRoot, "Камня почти нет: поставь каменоломню у выхода камня или купи камень у Каменной лиги.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                return;
            }

            // Spare housing is clamped at 0. The threshold is a tenth of capacity but never below
            // 2: capacity 50 gives a threshold of 5, so 45 citizens triggers the hint; capacity 15
            // gives 15/10 = 1, raised to 2.
            int spareHousing = Mathf.Max(0, world.HousingCapacity - world.Citizens.Count);
            if (spareHousing <= Mathf.Max(2, world.HousingCapacity / 10))
            {
                CreateText("EconomyHousingHint", _economyRoot, "Жильё почти заполнено: построй хижины, иначе миграция и рабочие быстро упрутся в потолок.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                return;
            }

            int vacancies = CountWorkerVacancies(world);
            // Zero or negative vacancies both count as no open jobs.
            if (vacancies <= 0)
            {
                CreateText("EconomyJobsHint", _economyRoot, "Нет свободных рабочих мест: миграция качества остановится. Построй производство, склад, рынок или службу, затем заселятся новые рабочие.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
                return;
            }

            SimTradeReadModel trade = world.Trade;
            // A negative balance is reported only when at least one trade route exists.
            if (trade.Routes.Length > 0 && trade.TradeBalance < Fix.Zero)
            {
                CreateText("EconomyTradeHint", _economyRoot, $"Торговый баланс {FormatFixSigned(trade.TradeBalance)}: импорт помогает городу, но казну надо поддержать экспортом хлеба, камня или инструментов.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
                return;
            }

            // This is the fallback when no problem matched; it also reports the vacancy count
            // found above.
            CreateText("EconomyStableHint", _economyRoot, $"Контуры спокойные: свободных рабочих мест {vacancies}, строй жильё, еду и ремесло небольшими шагами.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
        }

        /// <summary>
        /// Economy rows are a fixed 30 units tall. Children are not force-expanded, so each cell's
        /// width comes from its own LayoutElement.
        /// </summary>
        private void AddEconomyRowLayout(RectTransform row)
        {
            var layout = row.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.padding = new RectOffset(8, 8, 4, 4);
            layout.spacing = 5f;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;
            var element = row.gameObject.AddComponent<LayoutElement>();
            element.minHeight = 30f;
            element.preferredHeight = 30f;
        }

        /// <summary>
        /// The text object created here is expected to carry a LayoutElement. Fixing min and
        /// preferred width with zero flexible width keeps every row's columns aligned with the
        /// header.
        /// </summary>
        private void AddEconomyCell(Transform parent, string value, float width, FontStyle style, TextAnchor alignment, Color color)
        {
            Text text = CreateText("Cell", parent, value, 11, style, alignment, color);
            LayoutElement element = text.GetComponent<LayoutElement>();
            element.minWidth = width;
            element.preferredWidth = width;
            element.flexibleWidth = 0f;
        }

        /// <summary>
        /// This does a linear search and returns the first row for the resource. When there is
        /// none, it outputs a default row and false, and callers then skip their row or hint.
        /// </summary>
        private static bool TryGetEconomyResource(SimEconomyReadModel economy, ResourceId resource, out SimResourceEconomyReadModel row)
        {
            for (int i = 0; i < economy.Resources.Length; i++)
            {
                if (economy.Resources[i].Resource == resource)
                {
                    row = economy.Resources[i];
                    return true;
                }
            }

            row = default;
            return false;
        }

        private void DrawTradeNation(SimWorld world, SimTradeNationReadModel nation, int index)
        {
            var panel = CreateLayoutPanel($"TradeNation{index}", _tradeRoot, new Color(0.1f, 0.12f, 0.12f, 0.72f));
            var layout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(9, 9, 7, 7);
            layout.spacing = 4f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            // The trend comes from the raw fixed-point difference from the previous rate: positive
            // reads rising, negative falling, and zero flat.
            long rateDelta = nation.ExchangeRate.Raw - nation.PreviousExchangeRate.Raw;
            string trend = rateDelta > 0 ? "растёт" : rateDelta < 0 ? "падает" : "ровно";
            CreateText("NationLine", panel, $"{nation.DisplayName}  |  {nation.CurrencyId} {FormatFix(nation.ExchangeRate)} ({trend})", 12, FontStyle.Bold, TextAnchor.MiddleLeft);
            CreateText("NationSpec", panel, $"{nation.Specialization}: продаёт {FormatResource(nation.PrimaryExport)} ({nation.PrimaryExportStock}), покупает {FormatResource(nation.PrimaryImport)}", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            CreateText("NationEconomy", panel, $"Цена {FormatFix(nation.PriceLevel)}  |  казна {nation.Treasury.FloorToInt()}  |  резерв {nation.Reserves.FloorToInt()}  |  баланс {FormatFixSigned(nation.TradeBalance)}", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);

            var row = CreateLayoutPanel("NationButtons", panel, Color.clear);
            var layoutRow = row.gameObject.AddComponent<HorizontalLayoutGroup>();
            layoutRow.spacing = 7f;
            layoutRow.childForceExpandWidth = true;
            layoutRow.childForceExpandHeight = false;
            // The directions are swapped on purpose. Import buys what the nation exports, and
            // Export sells what the nation imports.
            ResourceId importResource = nation.PrimaryExport;
            ResourceId exportResource = nation.PrimaryImport;
            var impBtn = CreateButton($"Import{nation.Id}", row, "Купить\n" + FormatResource(importResource), 0f, 38f, () => QueueTradeRoute(world, nation.Id, importResource, TradeDirection.Import), ButtonActiveColor, 11);
            // Buying is possible only while the nation has stock of its export.
            impBtn.interactable = nation.PrimaryExportStock > 0;
            var expBtn = CreateButton($"Export{nation.Id}", row, "Продать\n" + FormatResource(exportResource), 0f, 38f, () => QueueTradeRoute(world, nation.Id, exportResource, TradeDirection.Export), ButtonColor, 11);
            // Selling is enabled if the city holds the resource directly or HasStoredResource
            // finds it.
            expBtn.interactable = world.Get(exportResource) > 0 || HasStoredResource(world, exportResource);
        }

        private void DrawTradeRoute(SimWorld world, SimTradeRouteReadModel route)
        {
            var panel = CreateLayoutPanel($"TradeRoute{route.Id}", _tradeRoot, new Color(0.075f, 0.088f, 0.096f, 0.76f));
            var layout = panel.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.padding = new RectOffset(8, 8, 5, 5);
            layout.spacing = 7f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            // An escorted route shows the escort unit type and count; otherwise it reads "no
            // escort".
            string escortText = route.EscortCount > 0 ? $"охрана {FormatUnit(route.EscortUnitId)} {route.EscortCount}" : "без охраны";
            string label = $"{FormatTradeDirection(route.Direction)} {FormatResource(route.Resource)}  {FindNationName(world.Trade, route.NationId)}\n{route.DeliveredVolume} ед.  |  лимит {route.MaxVolumePerInterval}/{route.IntervalTicks}т  |  {escortText}  |  блок {route.BlockedTicks}";
            // The label turns to the warning colour while BlockedTicks is above zero.
            CreateText("TradeRouteLabel", panel, label, 11, FontStyle.Normal, TextAnchor.MiddleLeft, route.BlockedTicks > 0 ? WarningColor : TextColor);
            string escortLabel = route.EscortCount > 0 ? "Снять" : "Охрана";
            // The button acts as a toggle. It reads "Remove" while escorted, and the whole route
            // model is passed to the callback.
            var escortBtn = CreateButton($"EscortTradeRoute{route.Id}", panel, escortLabel, 66f, 34f, () => QueueEscortRoute(world, route), route.EscortCount > 0 ? ButtonActiveColor : ButtonColor, 11);
            // It is clickable only on an active route, either to remove an existing escort or when
            // the garrison holds units of the selected type.
            escortBtn.interactable = route.Active && (route.EscortCount > 0 || world.GetGarrisonCount(_selectedUnitId) > 0);
            var cancelBtn = CreateButton($"CancelTradeRoute{route.Id}", panel, "Отмена", 74f, 34f, () => QueueCancelTradeRoute(world, route.Id), ButtonColor, 11);
            // Only active routes can be cancelled.
            cancelBtn.interactable = route.Active;
        }

        private void RefreshBuildMenu(SimWorld world)
        {
            int unlockedMask = BuildUnlockedMask(world);
            // The menu is rebuilt only when one of these six inputs differs from the last rebuild.
            // Any new input that should change the menu must be added to this check and stored
            // below.
            if (unlockedMask == _lastBuildMenuMask && _newUnlockedBuildMask == _lastNewBuildMask && _selectedBuildCategory == _lastBuiltCategory && _tutorialStepIndex == _lastTutorialBuildRefreshIndex && _tutorialStuck == _lastTutorialStuckRefresh && (_placementMode == PlacementMode.Road) == _lastRoadToolRefresh)
            {
                return;
            }

            // The snapshot is stored before rebuilding, so the next call with the same inputs
            // returns early.
            _lastBuildMenuMask = unlockedMask;
            _lastNewBuildMask = _newUnlockedBuildMask;
            _lastBuiltCategory = _selectedBuildCategory;
            _lastTutorialBuildRefreshIndex = _tutorialStepIndex;
            _lastTutorialStuckRefresh = _tutorialStuck;
            _lastRoadToolRefresh = _placementMode == PlacementMode.Road;

            ClearChildren(_categoryRoot);
            ClearChildren(_buildCardsRoot);

            int totalUnlocked = 0;
            // Categories with no unlocked buildings get no button. The counts of the shown
            // categories add up to the title total.
            for (int i = 0; i < BuildCategories.Length; i++)
            {
                BuildCategory category = BuildCategories[i];
                int count = CountUnlockedInCategory(world, category);
                if (count <= 0)
                {
                    continue;
                }

                totalUnlocked += count;
                // The loop variable is copied so each click handler keeps its own category.
                BuildCategory categoryCopy = category;
                bool selectedCategory = category == _selectedBuildCategory;
                bool tutorialCategory = IsTutorialTargetCategory(category);
                Color categoryColor = selectedCategory ? ButtonActiveColor : HasNewInCategory(category) ? ButtonNewColor : ButtonColor;
                string label = $"{GetCategoryLabel(category)}  {count}";
                // The "!" marker flags a tutorial target category unless it is already selected.
                if (tutorialCategory && !selectedCategory)
                {
                    label += " !";
                }

                CreateButton($"Category{category}", _categoryRoot, label, 0f, 36f, () =>
                {
                    _selectedBuildCategory = categoryCopy;
                    ClearNewInCategory(categoryCopy);
                    // An out-of-range category value guarantees the cache check fails. That way
                    // RefreshHud rebuilds the menu even when the already selected category is
                    // clicked again, for example to drop its new badges.
                    _lastBuiltCategory = (BuildCategory)(-1);
                    RefreshHud(world, true);
                }, categoryColor, 14);
            }

            _buildTitleText.text = $"Строить  ({totalUnlocked} доступно)";

            bool shown = false;
            for (int i = 0; i < BuildMenuBuildings.Length; i++)
            {
                BuildingKind kind = BuildMenuBuildings[i];
                // Only unlocked buildings of the selected category get a card.
                if (!world.IsBuildingUnlocked(kind) || GetBuildCategory(kind) != _selectedBuildCategory)
                {
                    continue;
                }

                shown = true;
                BuildingKind kindCopy = kind;
                Fix cost = world.GetBuildCost(kind);
                // Affordability compares treasury coins with the build cost, and switches the
                // label between "Price" and "Need".
                bool canAfford = world.TreasuryCoins >= cost;
                bool selected = _hasBuildSelection && _selectedBuildKind == kind;
                bool isNew = IsNewlyUnlocked(kind);
                string eraBadge = GetBuildingEraBadge(kind);
                string label = $"{FormatBuildingKind(kind)}{eraBadge}\n{(canAfford ? "Цена" : "Нужно")} {cost.FloorToInt()}";
                if (isNew)
                {
                    label += "  НОВОЕ";
                }

                bool targeted = IsTutorialTargetBuild(kind);
                // The colour priority runs selected, then tutorial target, then newly unlocked,
                // then affordable or disabled.
                Color buttonColor = selected ? ButtonActiveColor : targeted ? TutorialTargetColor() : isNew ? ButtonNewColor : (canAfford ? ButtonColor : ButtonDisabledColor);
                var btn = CreateButton($"Build{kind}", _buildCardsRoot, label, 0f, 0f, () => SelectBuildKind(kindCopy), buttonColor, 14);
                // Cards stay unclickable while unaffordable, even when highlighted by the tutorial
                // or marked new.
                btn.interactable = canAfford;
            }

            // Logistics always gets the free road tool, so that category is never empty.
            if (_selectedBuildCategory == BuildCategory.Logistics)
            {
                shown = true;
                Color roadColor = _placementMode == PlacementMode.Road ? ButtonActiveColor : IsTutorialTarget("tool:road") || IsTutorialTarget("overlay:road") ? TutorialTargetColor() : ButtonColor;
                CreateButton("BuildRoadTool", _buildCardsRoot, "Дорога\nбесплатно", 0f, 0f, SelectRoadTool, roadColor, 14);
            }

            // The placeholder appears only when neither a building card nor the road tool was
            // added.
            if (!shown)
            {
                CreateText("NoBuilds", _buildCardsRoot, "В этой группе пока нет зданий.", 14, FontStyle.Normal, TextAnchor.MiddleCenter, MutedTextColor);
            }
        }
    }
}
