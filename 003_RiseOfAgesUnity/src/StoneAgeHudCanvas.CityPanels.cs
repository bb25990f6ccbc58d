/*
 * Builds and refreshes the HUD's city panels: economy, trade, era, prestige/singularity and the
 * victory overlay. Each panel is a vertical list anchored to a screen corner under the UI root.
 * RefreshCityPanels runs from RefreshHud and hashes the world's tick, its command counters and the
 * panel toggle flags into a key. It clears and rebuilds every panel only when that key changes or
 * a refresh is forced. Buttons either queue a command through the bootstrap or flip a local flag,
 * and then force a full refresh. Era-advance requests and the victory pause are tracked in fields
 * that persist across refreshes until the world's state answers them.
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
        /// What the city panels were last built from; they are rebuilt only when it changes (or
        /// on a forced refresh), so a button is not replaced under the pointer between refreshes.
        /// </summary>
        private int _lastCityPanelsKey;

        /// <summary>
        /// The prestige panel (singularity, cyber tree, high stakes and vassalage) is opened from
        /// the era panel or by the smoke hook.
        /// </summary>
        private bool _prestigePanelVisible;

        /// <summary>
        /// The era the player asked to leave and the tick of the request, 0 when none is pending:
        /// the world answers an advance only by changing era or not, so the panel reads the
        /// answer once the request's tick has passed.
        /// </summary>
        private int _eraAdvanceRequestEra;

        /// <summary>
        /// Set together with _eraAdvanceRequestEra by the advance button. It is read only while
        /// that era is nonzero.
        /// </summary>
        private int _eraAdvanceRequestTick;

        private void CreateEconomyPanel()
        {
            // The economy panel is anchored top-right and starts hidden. RefreshEconomyPanel
            // receives _economyPanelVisible to decide whether it shows.
            _economyRoot = CreateCityPanel("EconomyPanel", new Vector2(1f, 1f), new Vector2(-12f, -126f), new Vector2(520f, 540f), PanelColor);
            _economyRoot.gameObject.SetActive(false);
        }

        private void CreateTradePanel()
        {
            // Its starting height of 84 matches the collapsed size that RefreshTradePanel sets, so
            // the first frame does not jump.
            _tradeRoot = CreateCityPanel("TradePanel", new Vector2(1f, 0f), new Vector2(-12f, 222f), new Vector2(520f, 84f), PanelSoftColor);
        }

        private void CreateEraPanel()
        {
            // The era panel is always shown. RefreshCityPanels uses it as the marker that the
            // panels have been created at all.
            _eraRoot = CreateCityPanel("EraPanel", new Vector2(0f, 0f), new Vector2(12f, 222f), new Vector2(380f, 170f), PanelSoftColor);
        }

        private void CreateSingularityPanel()
        {
            // Placed at x = 12 + 380 + 12, directly right of the era panel with a 12-pixel gap. It
            // starts hidden and follows _prestigePanelVisible.
            _singularityRoot = CreateCityPanel("SingularityPanel", new Vector2(0f, 0f), new Vector2(404f, 222f), new Vector2(480f, 470f), PanelColor);
            _singularityRoot.gameObject.SetActive(false);
        }

        private void CreateVictoryPanel()
        {
            // Centered on the screen and hidden until the singularity milestone is reached.
            _victoryRoot = CreateCityPanel("VictoryPanel", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(600f, 250f), CardPanelColor);
            _victoryRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each city panel is a vertical list anchored at one corner (pivot at the same corner).
        /// </summary>
        private RectTransform CreateCityPanel(string name, Vector2 corner, Vector2 position, Vector2 size, Color color)
        {
            // Because anchor and pivot sit on the same corner, position is measured inward from
            // that corner. For example, corner (1,1) with (-12,-126) puts the panel's top-right 12
            // pixels left of and 126 pixels below the screen's top-right.
            RectTransform panel = CreatePanel(name, GetUiRoot(), color);
            SetAnchor(panel, corner, corner, corner, position, size);
            // Rows stretch to the panel's width but keep their own height, so text rows and button
            // rows stack without being stretched vertically.
            VerticalLayoutGroup layout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(12, 12, 8, 8);
            layout.spacing = 5f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            return panel;
        }

        /// <summary>
        /// Called from RefreshHud, so the city panels follow the world with the rest of the HUD.
        /// </summary>
        private void RefreshCityPanels(SimWorld world, bool force)
        {
            // Does nothing when there is no world or the panels have not been created yet.
            if (world == null || _eraRoot == null)
            {
                return;
            }

            // The confirm window is measured in unscaled time, so it still expires while the game
            // is paused.
            bool highStakesArmed = _highStakesOptInConfirmArmed && Time.unscaledTime <= _highStakesOptInConfirmUntil;
            // The armed flag is part of the key. Without it, the high-stakes button would not
            // switch to and from its confirm label while the tick stands still.
            int key = HashCode.Combine(world.Tick, world.AppliedCommandCount, world.RejectedCommandCount, _economyPanelVisible, _tradePanelExpanded, _prestigePanelVisible, highStakesArmed);
            if (!force && key == _lastCityPanelsKey)
            {
                return;
            }

            // The key is stored before rebuilding, so an identical refresh in the same frame
            // returns early.
            _lastCityPanelsKey = key;
            RefreshEconomyPanel(world, _economyPanelVisible);
            RefreshTradePanel(world);
            RefreshEraPanel(world);
            RefreshSingularityPanel(world, highStakesArmed);
            RefreshVictoryPanel(world);
        }

        /// <summary>
        /// Hides the economy panel and clears the building and hero camp selections, so the
        /// prestige panel is the only detail panel shown. If no world exists yet, the flag simply
        /// waits for the next refresh.
        /// </summary>
        public void ShowPrestigePanelForSmokeProof()
        {
            _prestigePanelVisible = true;
            _economyPanelVisible = false;
            _selectedBuildingId = 0;
            _selectedHeroCampId = 0;
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        /// <summary>
        /// Collapsed, the panel is one line with its toggle; open, it lists the nations this era
        /// trades with and the routes still running (a cancelled route leaves the list).
        /// </summary>
        private void RefreshTradePanel(SimWorld world)
        {
            // The panel is rebuilt from nothing on every refresh; no child from the previous build
            // is reused.
            ClearChildren(_tradeRoot);
            // Expanded, the panel is 560 tall; collapsed, it is 84, which fits just the header
            // row.
            _tradeRoot.sizeDelta = _tradePanelExpanded ? new Vector2(520f, 560f) : new Vector2(520f, 84f);
            SimTradeReadModel trade = world.Trade;
            int activeRoutes = 0;
            // Only active routes are counted, so the header count matches the routes listed
            // further down.
            for (int i = 0; i < trade.Routes.Length; i++)
            {
                activeRoutes += trade.Routes[i].Active ? 1 : 0;
            }

            RectTransform header = CreateLayoutPanel("TradeHeader", _tradeRoot, Color.clear);
            HorizontalLayoutGroup headerLayout = header.gameObject.AddComponent<HorizontalLayoutGroup>();
            headerLayout.spacing = 8f;
            headerLayout.childForceExpandWidth = false;
            headerLayout.childForceExpandHeight = false;
            CreateText("TradeTitle", header, $"Торговля  |  маршрутов {activeRoutes}  |  баланс {FormatFixSigned(trade.TradeBalance)}", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            // The toggle flips a local flag only and forces a refresh; no command goes to the
            // world.
            CreateButton("TradeToggle", header, _tradePanelExpanded ? "Свернуть" : "Торговля", 104f, 32f, delegate
            {
                _tradePanelExpanded = !_tradePanelExpanded;
                RefreshHud(world, true);
            }, _tradePanelExpanded ? ButtonActiveColor : ButtonColor, 13);
            // Collapsed, only the header is built.
            if (!_tradePanelExpanded)
            {
                return;
            }

            // The closed-trade warning is added above the nations, but the nations are still
            // listed.
            if (!world.IsTradeArteryConnected())
            {
                CreateText("TradeClosed", _tradeRoot, "Торговля закрыта: тракт — дорога торговцев у края карты. Проведи к нему городскую дорогу, и нации начнут покупать и продавать.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
            }

            // The escort unit is whatever _selectedUnitId currently holds, and its garrison count
            // is read from the world for that unit.
            CreateText("TradeEscortUnit", _tradeRoot, $"Охрана караванов: {FormatUnit(_selectedUnitId)}, в гарнизоне {world.GetGarrisonCount(_selectedUnitId)} (выбор отряда — в казармах).", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            for (int i = 0; i < trade.Nations.Length; i++)
            {
                // A nation of a later era refuses routes, as the world does.
                if (trade.Nations[i].EraIndex <= world.CurrentEraIndex)
                {
                    DrawTradeNation(world, trade.Nations[i], i);
                }
            }

            // Newest first, so the route just opened sits at the top.
            for (int i = trade.Routes.Length - 1; i >= 0; i--)
            {
                if (trade.Routes[i].Active)
                {
                    DrawTradeRoute(world, trade.Routes[i]);
                }
            }
        }

        /// <summary>
        /// The next era's conditions as the world checks them (a requirement of zero is no
        /// condition); the advance button stays pressable while any is missing, so a request is
        /// refused by the world and the panel names what was missing.
        /// </summary>
        private void RefreshEraPanel(SimWorld world)
        {
            // Like the other panels, the era panel is cleared and rebuilt from the world's current
            // progress.
            ClearChildren(_eraRoot);
            EraTransitionProgress progress = world.EraTransitionProgress;
            // The missing list is built before the request checks, because the rejection message
            // includes it.
            string missing = FormatMissingEraConditions(progress);
            // A pending request is settled here. For example, a request made in era 2 at tick 100:
            // if the era is 3 on a later refresh, it is reported as done; if the era is still 2
            // once the tick exceeds 100, it is reported as refused along with what is missing.
            // While the tick stays at 100, neither branch runs and the request stays pending.
            if (_eraAdvanceRequestEra > 0 && world.CurrentEraIndex != _eraAdvanceRequestEra)
            {
                _eraAdvanceRequestEra = 0;
                SetTransientMessage($"Переход выполнен: {GetEraName(world.CurrentEraIndex)}.", 5f);
            }
            else if (_eraAdvanceRequestEra > 0 && world.Tick > _eraAdvanceRequestTick)
            {
                _eraAdvanceRequestEra = 0;
                SetTransientMessage($"Переход в эпоху {progress.NextEraIndex} отклонён: не хватает {missing}.", 6f);
            }

            CreateText("EraTitle", _eraRoot, $"Эпоха: {GetEraName(world.CurrentEraIndex)}", 15, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            // Zero thresholds means there is no next era, so the progress lines are replaced by
            // the last-era note and the advance button is left out.
            if (progress.TotalThresholds > 0)
            {
                CreateText("EraProgress", _eraRoot, $"Путь в эпоху {progress.NextEraIndex} ({GetEraName(progress.NextEraIndex)}): условий {progress.FulfilledThresholds}/{progress.TotalThresholds}", 12, FontStyle.Bold, TextAnchor.MiddleLeft, progress.IsUnlocked ? AccentColor : TextColor);
                CreateText("EraMissing", _eraRoot, progress.IsUnlocked ? "Все условия выполнены: можно переходить." : "Не хватает: " + missing, 11, FontStyle.Normal, TextAnchor.MiddleLeft, progress.IsUnlocked ? MutedTextColor : WarningColor);
            }
            else
            {
                CreateText("EraLast", _eraRoot, "Последняя эпоха: дальше — престиж-лига и кибер-древо.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            }

            RectTransform buttons = CreateLayoutPanel("EraButtons", _eraRoot, Color.clear);
            HorizontalLayoutGroup row = buttons.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = 8f;
            row.childForceExpandWidth = true;
            row.childForceExpandHeight = false;
            if (progress.TotalThresholds > 0)
            {
                // While a request is pending, the button is relabelled and disabled, so a second
                // advance cannot be queued before the world answers the first.
                bool pending = _eraAdvanceRequestEra > 0;
                Button advance = CreateButton("AdvanceEra", buttons, pending ? "Переход ждёт хода" : $"Перейти в эпоху {progress.NextEraIndex}", 0f, 34f, delegate
                {
                    // The era and tick are recorded before the command is queued. These are the
                    // values the settling checks above compare against.
                    _eraAdvanceRequestEra = world.CurrentEraIndex;
                    _eraAdvanceRequestTick = world.Tick;
                    QueueAdvanceEra(world);
                    RefreshHud(world, true);
                }, progress.IsUnlocked ? ButtonActiveColor : ButtonColor, 13);
                advance.interactable = !pending;
            }

            // The prestige toggle appears in every era, including the last.
            CreateButton("PrestigeToggle", buttons, _prestigePanelVisible ? "Скрыть престиж" : "Престиж и лига", 0f, 34f, delegate
            {
                _prestigePanelVisible = !_prestigePanelVisible;
                RefreshHud(world, true);
            }, _prestigePanelVisible ? ButtonActiveColor : ButtonColor, 13);
        }

        private static string FormatMissingEraConditions(EraTransitionProgress progress)
        {
            // Each condition is checked only when its requirement is nonzero and is appended with
            // a leading ", ". Substring(2) then strips the first separator. For example, town hall
            // 1/2 with tools 3/5 gives "ратуша ур. 1/2, инструменты 3/5". With nothing missing,
            // the result is "ничего".
            string missing = string.Empty;
            if (progress.RequiredTownHallLevel > 0 && progress.TownHallLevel < progress.RequiredTownHallLevel)
            {
                missing += $", ратуша ур. {progress.TownHallLevel}/{progress.RequiredTownHallLevel}";
            }

            if (progress.RequiredPopulation > 0 && progress.Population < progress.RequiredPopulation)
            {
                missing += $", жители {progress.Population}/{progress.RequiredPopulation}";
            }

            if (progress.RequiredHomeLevelPercent > 0 && progress.HomeLevelPercent < progress.RequiredHomeLevelPercent)
            {
                missing += $", дома ур. {progress.HomeLevel}: {progress.HomeLevelPercent}%/{progress.RequiredHomeLevelPercent}%";
            }

            if (progress.RequiredTreasury > Fix.Zero && progress.Treasury < progress.RequiredTreasury)
            {
                // Both sides are floored for display, so a treasury of 9.7 against a requirement
                // of 10 shows as 9/10.
                missing += $", казна {progress.Treasury.FloorToInt()}/{progress.RequiredTreasury.FloorToInt()}";
            }

            if (progress.RequiredTools > 0 && progress.Tools < progress.RequiredTools)
            {
                missing += $", инструменты {progress.Tools}/{progress.RequiredTools}";
            }

            return missing.Length > 0 ? missing.Substring(2) : "ничего";
        }

        /// <summary>
        /// Singularity milestone, prestige and the cyber tree (open once the social core is on),
        /// then vassalage: high stakes, and the ransom and capital migration of a vassal.
        /// </summary>
        private void RefreshSingularityPanel(SimWorld world, bool highStakesArmed)
        {
            // The active state is changed only when it differs, so a refresh does not toggle the
            // object's activation needlessly.
            if (_singularityRoot.gameObject.activeSelf != _prestigePanelVisible)
            {
                _singularityRoot.gameObject.SetActive(_prestigePanelVisible);
            }

            if (!_prestigePanelVisible)
            {
                return;
            }

            ClearChildren(_singularityRoot);
            SimSocialPrestigeReadModel prestige = world.SocialPrestige;
            // The resource counts are read once and used for both the header line and each
            // upgrade's canBuy check.
            int data = world.Get(ResourceId.Data);
            int chips = world.Get(ResourceId.Chips);
            int aiCores = world.Get(ResourceId.AiCore);
            CreateText("SingularityTitle", _singularityRoot, "Сингулярность и престиж", 17, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            // A victory tick above zero is how the panel knows the milestone has been reached.
            CreateText("SingularityMilestone", _singularityRoot, world.SingularityVictoryTick > 0
                ? $"Веха сингулярности пройдена на тике {world.SingularityVictoryTick}: игра продолжается в высшей лиге."
                : "Веха сингулярности: первый космический корабль с космопорта (эпоха 6).", 12, FontStyle.Bold, TextAnchor.MiddleLeft, world.SingularityVictoryTick > 0 ? AccentColor : MutedTextColor);
            CreateText("PrestigeRating", _singularityRoot, $"Престиж {prestige.PrestigeRating}  |  сила {prestige.PlayerPowerRating}  |  экономика +{prestige.EconomyBonusPercent}%  |  война +{prestige.WarfareBonusPercent}%  |  влияние +{prestige.InfluenceBonus}", 12, FontStyle.Normal, TextAnchor.MiddleLeft, TextColor);
            CreateText("CyberTitle", _singularityRoot, prestige.Active
                ? $"Кибер-древо  |  данные {data}, чипы {chips}, ИИ-ядра {aiCores}"
                : "Кибер-древо закрыто: социальное ядро не активно.", 13, FontStyle.Bold, TextAnchor.MiddleLeft, prestige.Active ? AccentColor : WarningColor);
            if (!prestige.Active)
            {
                // SimDeterminismChecks' scripts switch the core on before aid, prestige and purchases.
                CreateButton("ActivateSocialCore", _singularityRoot, "Включить социальное ядро", 0f, 34f, delegate
                {
                    _bootstrap.EnqueueCommand(SimCommand.ActivateSocialCore());
                    SetTransientMessage("Социальное ядро включается: помощь, престиж и кибер-древо.", 3f);
                    RefreshHud(world, true);
                }, ButtonActiveColor, 12);
            }

            for (int i = 0; i < prestige.Upgrades.Length; i++)
            {
                SimCyberUpgradeReadModel upgrade = prestige.Upgrades[i];
                RectTransform row = CreateLayoutPanel("CyberUpgrade" + upgrade.Id, _singularityRoot, Color.clear);
                HorizontalLayoutGroup layout = row.gameObject.AddComponent<HorizontalLayoutGroup>();
                layout.spacing = 7f;
                layout.childForceExpandWidth = false;
                layout.childForceExpandHeight = false;
                CreateText("CyberUpgradeLine", row, $"{upgrade.DisplayName} ур.{upgrade.Level} (+{upgrade.Bonus})\nследующий: данные {upgrade.DataCost}, чипы {upgrade.ChipsCost}, ИИ {upgrade.AiCoreCost}", 11, FontStyle.Normal, TextAnchor.MiddleLeft, TextColor);
                // The closure captures the string id rather than the read model, so each button
                // queues its own upgrade.
                string upgradeId = upgrade.Id;
                // The world pays the next level from the goods of every building, as counted here.
                bool canBuy = prestige.Active && data >= upgrade.DataCost && chips >= upgrade.ChipsCost && aiCores >= upgrade.AiCoreCost;
                // A button that cannot be bought is drawn in the disabled color and is also made
                // non-interactable.
                CreateButton("BuyCyberUpgrade" + upgradeId, row, "Купить: " + upgrade.DisplayName, 150f, 38f, delegate { QueueBuyCyberUpgrade(world, upgradeId); }, canBuy ? ButtonActiveColor : ButtonDisabledColor, 11).interactable = canBuy;
            }

            SimVassalageReadModel vassalage = world.Vassalage;
            string status = "Статус: " + FormatVassalageStatus(vassalage.Status);
            // A vassal sees its suzerain, tribute and rebellion progress, a suzerain sees its
            // vassal count against the limit, and any other status shows only its name.
            if (vassalage.Status == SimVassalageStatus.Vassal)
            {
                status += $"  |  сюзерен {FindWorldNodeName(world.WorldMap, vassalage.SuzerainNodeId)}  |  дань {vassalage.TributePercent}%  |  восстание {vassalage.RebellionStrength}/{vassalage.RebellionRequired}";
            }
            else if (vassalage.Status == SimVassalageStatus.Suzerain)
            {
                status += $"  |  вассалов {vassalage.Vassals.Length}/{vassalage.MaxVassals}";
            }

            CreateText("VassalageStatus", _singularityRoot, status, 12, FontStyle.Bold, TextAnchor.MiddleLeft, vassalage.Status == SimVassalageStatus.Vassal ? WarningColor : TextColor);
            // Opting in is allowed only once the current era has reached the era that opens it.
            bool canOptIn = world.CurrentEraIndex >= vassalage.OptInAvailableEra;
            CreateText("HighStakesStatus", _singularityRoot, vassalage.HighStakesOptIn
                ? $"Высокие ставки включены: выход не раньше тика {vassalage.OptOutCooldownUntilTick}."
                : canOptIn ? "Высокие ставки выключены: мирный город не атакуют." : $"Высокие ставки откроются с эпохи {vassalage.OptInAvailableEra}.", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);

            RectTransform buttons = CreateLayoutPanel("VassalageButtons", _singularityRoot, Color.clear);
            HorizontalLayoutGroup buttonRow = buttons.gameObject.AddComponent<HorizontalLayoutGroup>();
            buttonRow.spacing = 7f;
            buttonRow.childForceExpandWidth = true;
            buttonRow.childForceExpandHeight = false;
            // When high stakes are off, the button opts in and needs canOptIn. When they are on,
            // it opts out and needs the tick to have reached the cooldown. For example, with a
            // cooldown until tick 500 the button stays disabled at tick 499.
            bool enable = !vassalage.HighStakesOptIn;
            // The confirm label and its colour come from highStakesArmed, so they revert by
            // themselves when the confirm window in RefreshCityPanels expires.
            string highStakesLabel = !enable ? "Выйти из высоких ставок" : highStakesArmed ? "Подтвердить" : "Высокие ставки";
            CreateButton("HighStakes", buttons, highStakesLabel, 0f, 34f, delegate { QueueHighStakesOptIn(world, enable); }, highStakesArmed ? ButtonNewColor : ButtonColor, 12)
                .interactable = enable ? canOptIn : world.Tick >= vassalage.OptOutCooldownUntilTick;
            if (vassalage.Status == SimVassalageStatus.Vassal)
            {
                // The suzerain id is captured when the button is built, so the ransom targets the
                // suzerain shown in the status line.
                string suzerain = vassalage.SuzerainNodeId;
                CreateButton("RansomFreedom", buttons, "Выкуп свободы", 0f, 34f, delegate { QueueRansomFreedom(world, suzerain); }, ButtonActiveColor, 12);
                CreateButton("CapitalMigration", buttons, "Перенос столицы", 0f, 34f, delegate { QueueCapitalMigration(world); }, ButtonColor, 12);
            }
        }

        /// <summary>
        /// The milestone pauses the game once and covers the city; dismissing it runs the game on.
        /// A new or loaded game clears both flags, so its own milestone shows again.
        /// </summary>
        private void RefreshVictoryPanel(SimWorld world)
        {
            // The overlay shows from the milestone tick on until the player dismisses it.
            bool show = world.SingularityVictoryTick > 0 && !_victoryDismissed;
            if (_victoryRoot.gameObject.activeSelf != show)
            {
                _victoryRoot.gameObject.SetActive(show);
            }

            if (!show)
            {
                return;
            }

            // The pause is applied only once per milestone. If the player unpauses while the
            // overlay is still open, later refreshes do not pause again.
            if (!_victoryPauseApplied)
            {
                _victoryPauseApplied = true;
                if (_bootstrap != null)
                {
                    _bootstrap.SetPaused(true);
                }
            }

            // The overlay's contents are rebuilt on each refresh that shows it. The continue
            // button hands off to DismissVictoryOverlay.
            ClearChildren(_victoryRoot);
            CreateText("VictoryTitle", _victoryRoot, "Сингулярность достигнута", 26, FontStyle.Bold, TextAnchor.MiddleCenter, AccentColor);
            CreateText("VictoryDetail", _victoryRoot, $"Первый космический корабль запущен на тике {world.SingularityVictoryTick}. Это веха, а не финал: город живёт дальше в высшей лиге, престиж и кибер-древо ждут.", 14, FontStyle.Normal, TextAnchor.MiddleCenter, TextColor);
            CreateButton("VictoryContinue", _victoryRoot, "Продолжить игру", 0f, 42f, DismissVictoryOverlay, ButtonActiveColor, 16);
        }
    }
}
