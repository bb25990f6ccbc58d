/*
 * Builds the fixed HUD panels (top bar, raid strip, tutorial box, alarm list, build menu, building
 * card and main menu) and refreshes them from the simulation each time RefreshHud runs. RefreshHud
 * is the single entry point. It first updates the top bar, which still works before a world
 * exists. Only with a world does it go on to the build menu, raid, alarm, tutorial, city and world
 * panels, in that order. Several panels rebuild their children only when a cached key changes
 * (alarm titles, affordable kinds, build category), so buttons keep their identity between
 * refreshes. The tutorial is loaded from a JSON file, advanced by tick-based conditions, and
 * drives the yellow highlighting that other refresh methods ask for through the IsTutorialTarget
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.UI;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        /// <summary>
        /// Joined with StreamingAssets and the RiseOfAges folder in LoadTutorialDatabase.
        /// </summary>
        private const string TutorialDatabaseFileName = "tutorial.json";

        /// <summary>
        /// Titles of the alarms the panel was last built from, plus the focused one; the panel is
        /// rebuilt only when this changes, so its buttons survive between refreshes.
        /// </summary>
        private string _lastAlarmKey;

        /// <summary>
        /// One bit per unlocked kind (all below 64) that the treasury covered at the last refresh. The
        /// build menu's own cache does not watch the treasury, so a card would stay greyed after
        /// the coins arrive.
        /// </summary>
        private long _lastAffordableBuildBits = -1;

        /// <summary>
        /// Toggled by RefreshRaidPanel, which shows the panel only while BuildRaidMessage returns
        /// non-empty text.
        /// </summary>
        private RectTransform _raidRoot;

        /// <summary>
        /// Creates a strip stretched across the top edge, 118 units tall, holding three status
        /// lines and a row of buttons. The texts and buttons kept in fields are the ones
        /// RefreshTopBar rewrites on every refresh.
        /// </summary>
        private void CreateTopBar()
        {
            RectTransform bar = CreatePanel("TopBar", GetUiRoot(), PanelColor);
            // Anchors span the full width at the top, with the pivot on the top edge; a zero x in
            // the size delta means exactly the parent's width.
            SetAnchor(bar, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f), Vector2.zero, new Vector2(0f, 118f));
            VerticalLayoutGroup layout = bar.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(14, 14, 6, 6);
            layout.spacing = 2f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            _topStatusText = CreateText("TopStatus", bar, string.Empty, 15, FontStyle.Bold, TextAnchor.MiddleLeft, TextColor);
            _resourceText = CreateText("TopResources", bar, string.Empty, 13, FontStyle.Normal, TextAnchor.MiddleLeft, TextColor);
            _cohortText = CreateText("TopCohorts", bar, string.Empty, 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);

            // The button row sits inside the vertical layout, so it lines up under the three text
            // lines without any explicit positions.
            RectTransform buttons = CreateLayoutPanel("TopButtons", bar, Color.clear);
            HorizontalLayoutGroup row = buttons.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = 6f;
            row.childForceExpandWidth = false;
            row.childForceExpandHeight = false;
            // The pause button itself is kept because RefreshTopBar recolours it; its text is kept
            // separately so the label can switch between pause and play.
            _pauseButton = CreateButton("Pause", buttons, "Пауза", 86f, 30f, TogglePause, ButtonColor, 13);
            _pauseButtonText = _pauseButton.GetComponentInChildren<Text>();
            // Only the labels of the speed buttons are kept: RefreshTopBar marks the current speed
            // by appending an asterisk, e.g. "x2*".
            _speedOneText = CreateButton("Speed1", buttons, "x1", 48f, 30f, () => SetSpeed(1), ButtonColor, 13).GetComponentInChildren<Text>();
            _speedTwoText = CreateButton("Speed2", buttons, "x2", 48f, 30f, () => SetSpeed(2), ButtonColor, 13).GetComponentInChildren<Text>();
            _speedThreeText = CreateButton("Speed3", buttons, "x3", 48f, 30f, () => SetSpeed(3), ButtonColor, 13).GetComponentInChildren<Text>();
            _waterOverlayButton = CreateButton("WaterOverlay", buttons, "Вода", 118f, 30f, ToggleWaterOverlay, ButtonColor, 13);
            _waterOverlayButtonText = _waterOverlayButton.GetComponentInChildren<Text>();
            _roadOverlayButton = CreateButton("RoadOverlay", buttons, "Сеть дорог", 138f, 30f, ToggleRoadOverlay, ButtonColor, 13);
            _roadOverlayButtonText = _roadOverlayButton.GetComponentInChildren<Text>();
            _roadToolButton = CreateButton("RoadTool", buttons, "Строить дорогу", 150f, 30f, ToggleRoadToolFromBar, ButtonColor, 13);
            _roadToolButtonText = _roadToolButton.GetComponentInChildren<Text>();
            _economyButton = CreateButton("Economy", buttons, "Экономика", 110f, 30f, ToggleEconomyPanel, ButtonColor, 13);
            _worldMapButton = CreateButton("WorldMap", buttons, "Карта мира", 124f, 30f, ToggleWorldMapPanel, ButtonColor, 13);
            _worldMapButtonText = _worldMapButton.GetComponentInChildren<Text>();
            // The menu button needs no field because nothing ever changes its label or colour.
            CreateButton("Menu", buttons, "Меню", 76f, 30f, OpenMainMenu, ButtonColor, 13);
        }

        /// <summary>
        /// The strip is centred just below the top bar: the bar is 118 tall, so an offset of -126
        /// leaves an 8-unit gap.
        /// </summary>
        private void CreateRaidPanel()
        {
            _raidRoot = CreatePanel("RaidPanel", GetUiRoot(), PanelSoftColor);
            SetAnchor(_raidRoot, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -126f), new Vector2(760f, 56f));
            VerticalLayoutGroup layout = _raidRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(12, 12, 6, 6);
            _raidText = CreateText("RaidText", _raidRoot, string.Empty, 13, FontStyle.Bold, TextAnchor.MiddleCenter, WarningColor);
            // Starts hidden; RefreshRaidPanel switches it on only while there is a raid message.
            _raidRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Placed at the left under the top bar at -126. At 150 tall it ends at -276, which is
        /// where the alarm panel below leaves a 10-unit gap.
        /// </summary>
        private void CreateTutorialPanel()
        {
            _tutorialRoot = CreatePanel("TutorialPanel", GetUiRoot(), PanelSoftColor);
            SetAnchor(_tutorialRoot, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(12f, -126f), new Vector2(380f, 150f));
            VerticalLayoutGroup layout = _tutorialRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(12, 12, 8, 8);
            layout.spacing = 4f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            _tutorialTitleText = CreateText("TutorialTitle", _tutorialRoot, string.Empty, 15, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            _tutorialInstructionText = CreateText("TutorialInstruction", _tutorialRoot, string.Empty, 13, FontStyle.Normal, TextAnchor.MiddleLeft, TextColor);
            _tutorialHintText = CreateText("TutorialHint", _tutorialRoot, string.Empty, 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            // Stays hidden until RefreshTutorialPanel finds a current step.
            _tutorialRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the empty container and its layout are made here. RefreshAlarmPanel clears and
        /// refills its children whenever the alarm key changes.
        /// </summary>
        private void CreateAlarmPanel()
        {
            _alarmRoot = CreatePanel("AlarmPanel", GetUiRoot(), PanelSoftColor);
            SetAnchor(_alarmRoot, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(12f, -286f), new Vector2(380f, 260f));
            VerticalLayoutGroup layout = _alarmRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(10, 10, 8, 8);
            layout.spacing = 5f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            _alarmRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// A full-width panel along the bottom edge, 212 tall, stacking title, category tabs, a
        /// grid of building cards and a footer.
        /// </summary>
        private void CreateBuildPanel()
        {
            RectTransform panel = CreatePanel("BuildPanel", GetUiRoot(), PanelColor);
            SetAnchor(panel, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 0f), Vector2.zero, new Vector2(0f, 212f));
            VerticalLayoutGroup layout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(14, 14, 8, 8);
            layout.spacing = 6f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            _buildTitleText = CreateText("BuildTitle", panel, "Строить", 16, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            // The category tabs and the cards are kept as roots because the build menu code
            // refills them; the contents are not created here.
            _categoryRoot = CreateLayoutPanel("BuildCategories", panel, Color.clear);
            HorizontalLayoutGroup categories = _categoryRoot.gameObject.AddComponent<HorizontalLayoutGroup>();
            categories.spacing = 6f;
            categories.childForceExpandWidth = false;
            categories.childForceExpandHeight = false;

            _buildCardsRoot = CreateLayoutPanel("BuildCards", panel, Color.clear);
            GridLayoutGroup cards = _buildCardsRoot.gameObject.AddComponent<GridLayoutGroup>();
            cards.cellSize = new Vector2(168f, 58f);
            cards.spacing = new Vector2(8f, 8f);
            // The preferred height of 124 is two rows of cards (58 + 8 + 58); the minimum of 58
            // keeps at least one row visible.
            LayoutElement cardsSize = _buildCardsRoot.gameObject.AddComponent<LayoutElement>();
            cardsSize.minHeight = 58f;
            cardsSize.preferredHeight = 124f;

            _buildFooterText = CreateText("BuildFooter", panel, string.Empty, 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
        }

        /// <summary>
        /// Placed top right, under the top bar, at the same -126 offset as the other side panels.
        /// Starts hidden and is filled when a building is selected.
        /// </summary>
        private void CreateBuildingCard()
        {
            _buildingCardRoot = CreatePanel("BuildingCard", GetUiRoot(), CardPanelColor);
            SetAnchor(_buildingCardRoot, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-12f, -126f), new Vector2(440f, 560f));
            VerticalLayoutGroup layout = _buildingCardRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(14, 14, 10, 10);
            layout.spacing = 5f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            _buildingCardRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// A centred 440 by 560 panel whose buttons each call one game action. Only the status line
        /// is kept, so later actions can rewrite it.
        /// </summary>
        private void CreateMainMenu()
        {
            _mainMenuRoot = CreatePanel("MainMenu", GetUiRoot(), PanelColor);
            SetAnchor(_mainMenuRoot, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(440f, 560f));
            VerticalLayoutGroup layout = _mainMenuRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(28, 28, 22, 22);
            layout.spacing = 9f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            CreateText("MainMenuTitle", _mainMenuRoot, "Путь цивилизации", 28, FontStyle.Bold, TextAnchor.MiddleCenter, AccentColor);
            CreateText("MainMenuSubtitle", _mainMenuRoot, "От каменного века до сингулярности", 14, FontStyle.Normal, TextAnchor.MiddleCenter, MutedTextColor);
            CreateButton("MenuNewGame", _mainMenuRoot, "Новая игра", 0f, 42f, CreateNewGameFromMenu, ButtonActiveColor, 16);
            CreateButton("MenuContinue", _mainMenuRoot, "Продолжить", 0f, 42f, CloseMainMenu, ButtonColor, 16);
            CreateButton("MenuSave", _mainMenuRoot, "Сохранить", 0f, 42f, SaveGameFromMenu, ButtonColor, 16);
            CreateButton("MenuLoad", _mainMenuRoot, "Загрузить", 0f, 42f, LoadGameFromMenu, ButtonColor, 16);
            CreateButton("MenuReplay", _mainMenuRoot, "Проверить и повторить сессию", 0f, 42f, ReplayGameFromMenu, ButtonColor, 16);
            CreateButton("MenuFullscreen", _mainMenuRoot, "Полный экран", 0f, 42f, ToggleFullscreen, ButtonColor, 16);
            CreateButton("MenuQuit", _mainMenuRoot, "Выход", 0f, 42f, QuitGame, ButtonColor, 16);
            // The default status tells the player the game is paused while the menu is open.
            _mainMenuStatusText = CreateText("MainMenuStatus", _mainMenuRoot, "Игра на паузе. Выбери новую игру, продолжи или загрузи сохранение.", 13, FontStyle.Normal, TextAnchor.MiddleCenter, MutedTextColor);
        }

        /// <summary>
        /// The bar's road button both starts and leaves the road tool, unlike the build card, so
        /// the player can get out of road mode without Escape.
        /// </summary>
        private void ToggleRoadToolFromBar()
        {
            // The current placement mode decides the direction: road mode is left, any other mode
            // enters road mode.
            if (_placementMode == PlacementMode.Road)
            {
                CancelRoadTool();
            }
            else
            {
                SelectRoadTool();
            }

            // A forced refresh updates the button label and colour at once, rather than waiting
            // for the next periodic refresh. It is skipped while there is no world.
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        /// <summary>
        /// With force set, the building card and the city and world panels are rebuilt even when
        /// their own caches see no change; the other panels use their own change checks.
        /// </summary>
        private void RefreshHud(SimWorld world, bool force)
        {
            // The top status text is created in CreateTopBar, so a null here means the HUD has not
            // been built yet and there is nothing to refresh.
            if (_topStatusText == null)
            {
                return;
            }

            RefreshTopBar(world);
            // Pause and speed reach here before the world exists (the menu's buttons), so only the
            // bar's own buttons are refreshed then.
            if (world == null)
            {
                return;
            }

            // The selected category is settled before the build menu is refreshed, so the menu is
            // drawn for a category that is actually shown.
            EnsureSelectedBuildCategoryVisible(world);
            // Example: if only the kinds with values 1 and 3 are affordable, the mask is binary
            // 1010, which is 10. Any kind becoming affordable or unaffordable changes the mask.
            long affordable = GetAffordableBuildBits(world);
            if (affordable != _lastAffordableBuildBits)
            {
                _lastAffordableBuildBits = affordable;
                // Resetting the last built category makes RefreshBuildMenu treat the menu as stale
                // and rebuild the cards with the new affordability.
                _lastBuiltCategory = (BuildCategory)(-1);
            }

            RefreshBuildMenu(world);
            RefreshBuildFooter(world);
            RefreshBuildingCard(world, force);
            RefreshRaidPanel(world);
            RefreshAlarmPanel(world);
            RefreshTutorialPanel();
            RefreshCityPanels(world, force);
            RefreshWorldPanels(world, force);
        }

        private void RefreshTopBar(SimWorld world)
        {
            // Without a bootstrap the bar shows running at speed 1.
            bool paused = _bootstrap != null && _bootstrap.IsPaused;
            int speed = _bootstrap != null ? _bootstrap.SimSpeed : 1;
            _pauseButtonText.text = paused ? "Пуск" : "Пауза";
            SetButtonColor(_pauseButton, paused ? ButtonNewColor : ButtonColor);
            _speedOneText.text = speed == 1 ? "x1*" : "x1";
            _speedTwoText.text = speed == 2 ? "x2*" : "x2";
            _speedThreeText.text = speed == 3 ? "x3*" : "x3";
            _waterOverlayButtonText.text = _waterOverlayEnabled ? "Вода: вкл" : "Вода: выкл";
            SetButtonColor(_waterOverlayButton, _waterOverlayEnabled ? ButtonActiveColor : ButtonColor);
            _roadOverlayButtonText.text = _roadOverlayEnabled ? "Сеть дорог: вкл" : "Сеть дорог: выкл";
            SetButtonColor(_roadOverlayButton, _roadOverlayEnabled ? ButtonActiveColor : ButtonColor);
            bool roadTool = _placementMode == PlacementMode.Road;
            _roadToolButtonText.text = roadTool ? "Дорога: отмена" : "Строить дорогу";
            // An active road tool wins over tutorial highlighting, so the button only shows the
            // tutorial colour while the tool is off.
            SetButtonColor(_roadToolButton, roadTool ? ButtonActiveColor : IsTutorialTarget("tool:road") ? TutorialTargetColor() : ButtonColor);
            SetButtonColor(_economyButton, _economyPanelVisible ? ButtonActiveColor : ButtonColor);
            _worldMapButtonText.text = _worldMapPanelVisible ? "Закрыть карту" : "Карта мира";
            SetButtonColor(_worldMapButton, _worldMapPanelVisible ? ButtonActiveColor : ButtonColor);

            // The short message is shown on a second line only until its expiry. Unscaled time is
            // used, so it still expires while the simulation is paused or sped up.
            string transient = !string.IsNullOrEmpty(_transientMessage) && Time.unscaledTime < _transientMessageUntil
                ? "\n" + _transientMessage
                : string.Empty;
            if (world == null)
            {
                _topStatusText.text = (paused ? "Пауза" : "Скорость x" + speed) + transient;
                UpdateTextLayout(_topStatusText);
                return;
            }

            bool connected = world.IsTradeArteryConnected();
            // The notice fires only on a change from disconnected to connected that was seen by an
            // earlier refresh. A world that is already connected on the first refresh, such as a
            // loaded game, only records the state.
            if (_tradeArteryConnectionStateInitialized && connected && !_lastTradeArteryConnected)
            {
                SetTransientMessage("Город подключён к тракту: по нему пойдут торговцы и переселенцы.", 5f);
                // The transient string was built before this message was set, so it is rebuilt
                // here to show the new message in this same refresh.
                transient = "\n" + _transientMessage;
            }

            _tradeArteryConnectionStateInitialized = true;
            _lastTradeArteryConnected = connected;
            // A confirmed tick of zero or below counts as no confirmation, so the server part is
            // left out.
            string server = _bootstrap != null && _bootstrap.LastServerConfirmedTick > 0
                ? "  |  сервер подтвердил тик " + _bootstrap.LastServerConfirmedTick
                : string.Empty;
            // Coins are floored for display, so a treasury of 12.9 shows as 12.
            _topStatusText.text = $"{GetEraName(world.CurrentEraIndex)}  |  тик {world.Tick}  |  казна {world.TreasuryCoins.FloorToInt()}  |  жители {world.Citizens.Count}/{world.HousingCapacity}  |  тракт {(connected ? "подключён" : "не подключён")}  |  {(paused ? "пауза" : "скорость x" + speed)}{server}{transient}";
            UpdateTextLayout(_topStatusText);

            // The shared builder is cleared before use; RefreshAlarmPanel uses the same builder
            // later in the same refresh.
            _builder.Length = 0;
            // Resources appear in KeyResources order, separated by three spaces, each as its
            // formatted name followed by the stored amount. ShouldShowResource filters out goods
            // the town has not touched.
            for (int i = 0; i < KeyResources.Length; i++)
            {
                ResourceId resource = KeyResources[i];
                if (!ShouldShowResource(world, resource))
                {
                    continue;
                }

                if (_builder.Length > 0)
                {
                    _builder.Append("   ");
                }

                _builder.Append(FormatResource(resource));
                _builder.Append(' ');
                _builder.Append(world.Get(resource));
            }

            // When no resource passes the filter, a placeholder saying there are no stocks yet is
            // shown instead of an empty line.
            _resourceText.text = _builder.Length > 0 ? _builder.ToString() : "Запасов пока нет";
            world.GetCitizenCohortCounts(out int children, out int workers, out int elders);
            _cohortText.text = $"Дети {children} / работники {workers} / старики {elders}  |  рожд. {world.BirthCount} / смерт. {world.DeathCount} / въезд {world.ImmigrationCount} / отъезд {world.EmigrationCount}";
        }

        /// <summary>
        /// Shows or hides the raid strip from the message text and picks its colour. Each call
        /// re-reads both the battle history and the raid count.
        /// </summary>
        private void RefreshRaidPanel(SimWorld world)
        {
            string message = BuildRaidMessage(world);
            // SetActive is only called when the state actually changes, so an unchanged panel is
            // left alone.
            if (_raidRoot.gameObject.activeSelf != (message.Length > 0))
            {
                _raidRoot.gameObject.SetActive(message.Length > 0);
            }

            _raidText.text = message;
            // Red once the town has a battle or a raid behind it; before the first fight the
            // countdown and the first-raid hint only warn.
            _raidText.color = GetRecentBattle(world) != null || world.RaidCount > 0 ? DangerColor : WarningColor;
            UpdateTextLayout(_raidText);
        }

        /// <summary>
        /// Rebuilds the alarm list only when the set of titles or the focused title changes.
        /// Clicking an alarm focuses the camera on it and shows what to do.
        /// </summary>
        private void RefreshAlarmPanel(SimWorld world)
        {
            List<HudAlarm> alarms = BuildAlarms(world);
            bool activeStillThere = false;
            _builder.Length = 0;
            for (int i = 0; i < alarms.Count; i++)
            {
                // Each title ends with a bar, so alarms "A" and "B" with "B" focused give the key
                // "A|B|B".
                _builder.Append(alarms[i].Title).Append('|');
                activeStillThere |= string.Equals(alarms[i].Title, _activeAlarmTitle, StringComparison.Ordinal);
            }

            // A solved problem leaves the list and takes its focused detail with it.
            if (!activeStillThere)
            {
                _activeAlarmTitle = null;
                _activeAlarmDetail = null;
            }

            // A null focused title appends nothing, so the same two alarms with nothing focused
            // give "A|B|".
            _builder.Append(_activeAlarmTitle);
            string key = _builder.ToString();
            if (key == _lastAlarmKey)
            {
                return;
            }

            _lastAlarmKey = key;
            // Every earlier button and text is destroyed before the new list is built, so the
            // panel never holds rows from an older key.
            ClearChildren(_alarmRoot);
            // With no alarms the panel is hidden and left empty. The key still changes when the
            // last alarm clears, so the old rows are removed.
            _alarmRoot.gameObject.SetActive(alarms.Count > 0);
            if (alarms.Count == 0)
            {
                return;
            }

            CreateText("AlarmTitle", _alarmRoot, "Проблемы города: " + alarms.Count, 15, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
            // Five rows fit the panel; the rest are counted so nothing is silently lost.
            int shown = Mathf.Min(alarms.Count, 5);
            for (int i = 0; i < shown; i++)
            {
                HudAlarm alarm = alarms[i];
                // The focused alarm uses the active button colour. The others blend 35% of their
                // own alarm colour into the plain button colour, so fires stay reddish without
                // being full red.
                Color color = string.Equals(alarm.Title, _activeAlarmTitle, StringComparison.Ordinal) ? ButtonActiveColor : Color.Lerp(ButtonColor, alarm.Color, 0.35f);
                // The loop variable is declared inside the loop, so each button's delegate
                // captures its own alarm.
                CreateButton("Alarm" + i, _alarmRoot, alarm.Title, 0f, 34f, delegate
                {
                    // The click handler reads the bootstrap's current world when it is clicked,
                    // not the world that was passed when the panel was built.
                    FocusAlarm(_bootstrap.World, alarm);
                    RefreshHud(_bootstrap.World, true);
                }, color, 12);
            }

            if (alarms.Count > shown)
            {
                // Example: eight alarms show five buttons and a line saying three more.
                CreateText("AlarmMore", _alarmRoot, "и ещё " + (alarms.Count - shown), 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            }

            // The detail comes from FocusAlarm and is cleared above once its alarm leaves the
            // list, so this line only appears for an alarm that still exists.
            if (!string.IsNullOrEmpty(_activeAlarmDetail))
            {
                CreateText("AlarmAction", _alarmRoot, "Что сделать: " + _activeAlarmDetail, 12, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            }
        }

        private void RefreshTutorialPanel()
        {
            // The tutorial counts as finished once the step index reaches the number of steps. An
            // empty step array hides the panel from the start.
            bool active = _tutorial != null && _tutorialStepIndex < _tutorial.steps.Length;
            if (_tutorialRoot.gameObject.activeSelf != active)
            {
                _tutorialRoot.gameObject.SetActive(active);
            }

            if (!active)
            {
                return;
            }

            TutorialStep step = _tutorial.steps[_tutorialStepIndex];
            // Steps are counted from one for the player: index 0 of 6 shows 1/6.
            _tutorialTitleText.text = $"Обучение {_tutorialStepIndex + 1}/{_tutorial.steps.Length}";
            _tutorialInstructionText.text = step.instruction;
            // After the step's stuck time has passed, the hint is replaced by the step's own stuck
            // hint in the warning colour.
            _tutorialHintText.text = _tutorialStuck ? step.stuckHint : "Цель подсвечена жёлтым.";
            _tutorialHintText.color = _tutorialStuck ? WarningColor : MutedTextColor;
            UpdateTextLayout(_tutorialInstructionText);
            UpdateTextLayout(_tutorialHintText);
        }

        /// <summary>
        /// Only kinds that are both unlocked and affordable set their bit, at position (int)kind.
        /// Locked kinds stay zero whatever the treasury holds.
        /// </summary>
        private long GetAffordableBuildBits(SimWorld world)
        {
            long bits = 0;
            for (int i = 0; i < BuildMenuBuildings.Length; i++)
            {
                BuildingKind kind = BuildMenuBuildings[i];
                if (world.IsBuildingUnlocked(kind) && world.TreasuryCoins >= world.GetBuildCost(kind))
                {
                    bits |= 1L << (int)kind;
                }
            }

            return bits;
        }

        /// <summary>
        /// Buildings come first in the world's order, then the town-wide problems, so the list is
        /// stable between refreshes and the first alarm is always the oldest building's.
        /// </summary>
        private List<HudAlarm> BuildAlarms(SimWorld world)
        {
            // A new list is built on every call; RefreshAlarmPanel compares titles, not list
            // identity.
            var alarms = new List<HudAlarm>();
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                SimBuilding building = world.Buildings[i];
                // The id is padded to two digits: id 7 gives "#07", and id 123 stays "#123".
                string name = FormatBuildingKind(building.Kind) + " #" + building.Id.ToString("00");
                // Fire is checked before ruin and before the status, and each check ends with
                // continue, so a building adds at most one alarm, the most severe.
                if (building.IsBurning)
                {
                    alarms.Add(new HudAlarm(name + ": пожар", "поставь пожарных рядом и подключи их дорогой, иначе здание сгорит.", building.Id, DangerColor));
                    continue;
                }

                if (building.IsRuined)
                {
                    alarms.Add(new HudAlarm(name + ": разрушено", "снеси руины в карточке здания и построй заново.", building.Id, DangerColor));
                    continue;
                }

                // An empty action means the status needs no attention, so such buildings add no
                // alarm.
                string action = GetAlarmAction(world, building);
                if (action.Length > 0)
                {
                    alarms.Add(new HudAlarm(name + ": " + FormatStatus(building.Kind, building.Status), action, building.Id, WarningColor));
                }
            }

            // The artery matters once the town has grown past its hall: settlers and traders only
            // arrive along it.
            if (world.Buildings.Count > 1 && world.TradeArteryTiles.Count > 0 && !world.IsTradeArteryConnected())
            {
                // This alarm points at a tile rather than a building, so FocusAlarm moves the
                // camera to the nearest artery tile instead of selecting a building.
                alarms.Add(new HudAlarm("Город не подключён к тракту", "выбери «Строить дорогу» и проведи дорогу от города до жёлтого тракта.", FindNearestTradeArteryTile(world), WarningColor));
            }

            return alarms;
        }

        /// <summary>
        /// Maps a building's status to the advice shown after the alarm is focused. Statuses not
        /// listed return empty text and produce no alarm.
        /// </summary>
        private static string GetAlarmAction(SimWorld world, SimBuilding building)
        {
            switch (building.Status)
            {
                case SimBuildingStatus.NoRoad:
                    return "выбери «Строить дорогу» и соедини здание с дорогой у ратуши.";
                case SimBuildingStatus.NoWater:
                    return "поставь колодец (раздел «Еда») так, чтобы дом попал в синюю зону воды.";
                case SimBuildingStatus.NoWorkers:
                    // The advice depends on housing: with free housing the player is told to raise
                    // worker priority or wait; without it, to build huts.
                    return HasFreeHousingForWorkers(world)
                        ? "подними приоритет рабочих в карточке или подожди переселенцев."
                        : "свободного жилья нет: построй хижины и подключи их дорогой.";
                case SimBuildingStatus.NoInput:
                    // Huts lack food, while production buildings lack raw materials, so the two
                    // get different advice.
                    return building.Kind == BuildingKind.Hut
                        ? "нужна еда: собиратели, поля, мельница и пекарня, а рядом рынок."
                        : "сырьё не доходит: построй поставщиков и склад и проверь дороги к ним.";
                case SimBuildingStatus.OutputFull:
                    return "выход заполнен: построй склад рядом или продай излишки.";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Records the alarm as focused, clears any other selection, and moves the camera. Its
        /// title and detail are what RefreshAlarmPanel highlights and prints.
        /// </summary>
        private void FocusAlarm(SimWorld world, HudAlarm alarm)
        {
            _activeAlarmTitle = alarm.Title;
            _activeAlarmDetail = alarm.Detail;
            _activeAlarmBuildingId = alarm.BuildingId;
            _activeAlarmHasTargetTile = alarm.HasTargetTile;
            _activeAlarmTargetTile = alarm.TargetTile;
            // The build selection and hero camp selection are dropped first, so a placement
            // preview does not stay attached to the cursor while the camera moves.
            CancelBuildSelection();
            _selectedHeroCampId = 0;
            // Both last-selected ids are set to -1, so the next refresh does not treat the
            // building or camp selection as unchanged.
            _lastSelectedBuildingId = -1;
            _lastSelectedHeroCampId = -1;
            // A tile-based alarm leaves no building selected. A building alarm selects the
            // building, which opens its card, and centres on the building's position.
            if (_activeAlarmHasTargetTile)
            {
                _selectedBuildingId = 0;
                FocusCameraOnGrid(_activeAlarmTargetTile);
            }
            else
            {
                _selectedBuildingId = _activeAlarmBuildingId;
                FocusCameraOnGrid(FindBuildingPosition(world, _activeAlarmBuildingId));
            }

            // The alarm and its advice are also shown on the top bar for five seconds.
            SetTransientMessage(alarm.Title + ": " + alarm.Detail, 5f);
        }

        /// <summary>
        /// Keeps the camera's height and view direction and slides it so the view centre lands on
        /// the tile. The camera controller eases towards a target of its own that it keeps
        /// private, so that target is moved too, or the camera would drift back.
        /// </summary>
        private void FocusCameraOnGrid(Int2 grid)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }

            // The view direction is unit length, so forward.y is the sine of the downward tilt.
            Vector3 forward = camera.transform.forward;
            // A view that is nearly level or points upward never reaches the ground plane, and
            // dividing by its small y would throw the camera far away, so nothing moves.
            if (forward.y > -0.05f)
            {
                return;
            }

            Vector3 target = CityBlockoutFactory.ToWorld(grid);
            // The camera steps back along its view ray by height / -forward.y. Example: height 20
            // and forward.y -0.5 place it 40 units back from the tile's world point, 20 above it.
            Vector3 position = target - forward * (camera.transform.position.y / -forward.y);
            camera.transform.position = position;
            CityCameraController controller = camera.GetComponent<CityCameraController>();
            if (controller != null)
            {
                // The null-conditional call means a missing field just skips the update, leaving
                // only the camera transform moved.
                typeof(CityCameraController).GetField("_targetPosition", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(controller, position);
            }
        }

        /// <summary>
        /// The first observation only records the era, so loading a later-era game shows no
        /// banner; a lower era (a new game) is recorded the same way.
        /// </summary>
        private void UpdateEraBanner(SimWorld world)
        {
            // Run with each world update. It compares the current era with the last one seen,
            // shows a banner on a rise, and hides the banner after its time is up.
            int era = world.CurrentEraIndex;
            // A last-seen index of 0 counts as no observation, so the first era seen never
            // triggers the banner.
            if (_lastObservedEraIndex > 0 && era > _lastObservedEraIndex)
            {
                ShowEraBanner(era);
            }

            if (era != _lastObservedEraIndex)
            {
                _lastObservedEraIndex = era;
                // The unlock mask folds kinds past bit 31 onto earlier bits, so an era's new kinds
                // may not change it: the menu is rebuilt on the era change itself.
                _lastBuiltCategory = (BuildCategory)(-1);
            }

            // The banner is hidden on unscaled time, so it disappears on schedule even while the
            // game is paused.
            if (_eraBannerRoot != null && _eraBannerRoot.gameObject.activeSelf && Time.unscaledTime >= _eraBannerUntil)
            {
                _eraBannerRoot.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing when the banner has not been created. Otherwise it fills the title and
        /// unlock summary and shows the banner for seven seconds of real time.
        /// </summary>
        private void ShowEraBanner(int eraIndex)
        {
            if (_eraBannerRoot == null)
            {
                return;
            }

            _eraBannerTitleText.text = $"Эпоха {eraIndex}: {GetEraName(eraIndex)}";
            _eraBannerDetailText.text = GetEraUnlockSummary(eraIndex);
            UpdateTextLayout(_eraBannerDetailText);
            _eraBannerRoot.gameObject.SetActive(true);
            _eraBannerUntil = Time.unscaledTime + 7f;
        }

        /// <summary>
        /// Reads StreamingAssets/RiseOfAges/tutorial.json. A step's condition is one of
        /// "build:Kind" (such a building stands), "road:Kind" / "water:Kind" (one of them has a
        /// road / water), "population:N" or "stock:Resource:N"; its target is "build:Kind",
        /// "tool:road" or "overlay:road". Without the file the tutorial is empty.
        /// </summary>
        private TutorialDatabase LoadTutorialDatabase()
        {
            // The file is read from the StreamingAssets folder, so it ships beside the built game
            // instead of being packed into it.
            string path = Path.Combine(Application.streamingAssetsPath, "RiseOfAges", TutorialDatabaseFileName);
            TutorialDatabase database = File.Exists(path) ? JsonUtility.FromJson<TutorialDatabase>(File.ReadAllText(path)) : null;
            // A file that parses to null or has no steps array is replaced with a fresh database,
            // so callers can read steps.Length without a null check on the parsed file.
            return database != null && database.steps != null ? database : new TutorialDatabase();
        }

        /// <summary>
        /// Called as the world advances. It moves to the next tutorial step when its condition
        /// holds and otherwise updates the stuck flag that RefreshTutorialPanel shows.
        /// </summary>
        private void AdvanceTutorial(SimWorld world)
        {
            if (_tutorial == null || _tutorialStepIndex >= _tutorial.steps.Length)
            {
                return;
            }

            // A new or loaded game restarts the clock below the step's start.
            if (world.Tick < _tutorialStepStartTick)
            {
                // Without this reset, a world whose tick went backwards would need to pass the old
                // start tick again before the step could complete.
                _tutorialStepStartTick = world.Tick;
            }

            TutorialStep step = _tutorial.steps[_tutorialStepIndex];
            // Only time that has passed since the step began can complete it, so a step forced
            // on a paused world stays on screen.
            if (world.Tick > _tutorialStepStartTick && IsTutorialConditionMet(world, step.condition))
            {
                // The steps after it that the city already meets complete with it, so a city that
                // outgrew the tutorial catches up at once, with one notice rather than one a tick.
                do
                {
                    // The do-while always advances at least once. Example: at index 1 with steps 2
                    // and 3 already met and step 4 not, the index lands on 4.
                    _tutorialStepIndex++;
                }
                while (_tutorialStepIndex < _tutorial.steps.Length && IsTutorialConditionMet(world, _tutorial.steps[_tutorialStepIndex].condition));

                // The next step's clock starts now, and its stuck flag is cleared so the old hint
                // does not carry over.
                _tutorialStepStartTick = world.Tick;
                _tutorialStuck = false;
                // The notice differs for the last step: finishing all steps shows the
                // tutorial-complete message instead of step-done.
                SetTransientMessage(_tutorialStepIndex < _tutorial.steps.Length ? "Шаг обучения выполнен." : "Обучение пройдено: дальше город твой.", 3f);
                return;
            }

            // Example: a step started at tick 100 with stuckAfterTicks 300 becomes stuck at tick
            // 401. Zero or negative values are raised to 1, so such a step is stuck two ticks
            // after it starts.
            _tutorialStuck = world.Tick - _tutorialStepStartTick > Mathf.Max(1, step.stuckAfterTicks);
        }

        private static bool IsTutorialConditionMet(SimWorld world, string condition)
        {
            // "stock:Wood:50" splits into three parts: the kind of test, a resource name and an
            // amount. Names are parsed ignoring case.
            string[] parts = condition.Split(':');
            BuildingKind kind;
            switch (parts[0])
            {
                case "build":
                    // Any building of the kind counts, in whatever state; a name that fails to
                    // parse gives false.
                    return parts.Length > 1 && Enum.TryParse(parts[1], true, out kind) && CountBuildings(world, kind) > 0;
                case "road":
                case "water":
                    if (parts.Length < 2 || !Enum.TryParse(parts[1], true, out kind))
                    {
                        return false;
                    }

                    SimBuildingReadModel[] buildings = world.GetBuildingReadModels();
                    for (int i = 0; i < buildings.Length; i++)
                    {
                        // A road test needs one building of that kind connected to a road. A water
                        // test needs one that both needs water and is covered, so kinds that never
                        // need water never pass it.
                        if (buildings[i].Kind == kind && (parts[0] == "road" ? buildings[i].RoadConnected : buildings[i].NeedsWater && buildings[i].WaterCovered))
                        {
                            return true;
                        }
                    }

                    return false;
                case "population":
                    // The population test compares against the full citizen count, children and
                    // elders included.
                    return parts.Length > 1 && int.TryParse(parts[1], out int population) && world.Citizens.Count >= population;
                case "stock":
                    // The stock test uses the amount held in store, as read by world.Get, not
                    // goods in transit.
                    return parts.Length > 2 && Enum.TryParse(parts[1], true, out ResourceId resource) && int.TryParse(parts[2], out int amount) && world.Get(resource) >= amount;
                // Unknown test names return false, so such a step can only end through its stuck
                // hint and never completes on its own.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null both before the tutorial loads and after the last step, so callers can
        /// check against a single null.
        /// </summary>
        private TutorialStep CurrentTutorialStep()
        {
            return _tutorial != null && _tutorialStepIndex >= 0 && _tutorialStepIndex < _tutorial.steps.Length ? _tutorial.steps[_tutorialStepIndex] : null;
        }

        private bool IsTutorialTarget(string target)
        {
            TutorialStep step = CurrentTutorialStep();
            // Targets match ignoring case, so "Tool:Road" in the file still highlights the road
            // button.
            return step != null && string.Equals(step.target, target, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsTutorialTargetBuild(BuildingKind kind)
        {
            TutorialStep step = CurrentTutorialStep();
            // Parsing gives the enum value, so a client alias in the file (House) matches Hut.
            return step != null && step.target.StartsWith("build:", StringComparison.OrdinalIgnoreCase) &&
                Enum.TryParse(step.target.Substring(6), true, out BuildingKind target) && target == kind;
        }

        /// <summary>
        /// Highlights the category tab that leads to the current target: the category of the target
        /// building for build targets, or Logistics for road targets.
        /// </summary>
        private bool IsTutorialTargetCategory(BuildCategory category)
        {
            TutorialStep step = CurrentTutorialStep();
            if (step == null)
            {
                return false;
            }

            if (step.target.StartsWith("build:", StringComparison.OrdinalIgnoreCase))
            {
                return Enum.TryParse(step.target.Substring(6), true, out BuildingKind target) && GetBuildCategory(target) == category;
            }

            // The road card lives in Logistics.
            return category == BuildCategory.Logistics && (IsTutorialTarget("tool:road") || IsTutorialTarget("overlay:road"));
        }

        /// <summary>
        /// The world's own rule, less an upgrade already waiting in the queue: a second click
        /// before the tick would pay twice.
        /// </summary>
        private bool IsUpgradeAvailableInUi(SimWorld world, SimBuilding building, SimBuildingReadModel read)
        {
            // A read model of null, a zero or negative upgrade cost, or the world refusing the
            // upgrade all hide the upgrade option.
            if (read == null || world.GetUpgradeCost(building.Id) <= Fix.Zero || !world.CanUpgradeBuilding(building.Id))
            {
                return false;
            }

            // Queued commands are scanned for an upgrade of this same building. Any match hides
            // the button until the queue has been processed.
            for (int i = 0; i < world.QueuedCommands.Count; i++)
            {
                SimCommand command = world.QueuedCommands[i].Command;
                if (command.Kind == SimCommandKind.UpgradeBuilding && command.BuildingId == building.Id)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A resource belongs on the bar once the town holds it or moved it in the last minute;
        /// later eras' goods stay off until their chains start.
        /// </summary>
        private bool ShouldShowResource(SimWorld world, ResourceId resource)
        {
            // Stock in storage or goods still in transit show the resource at once, without
            // waiting for the economy figures.
            if (HasStoredResource(world, resource) || world.GetInTransit(resource) > 0)
            {
                return true;
            }

            // Otherwise the resource needs an economy row with production or consumption in the
            // last minute. A resource with no row stays hidden.
            return TryGetEconomyResource(world.Economy, resource, out SimResourceEconomyReadModel row) &&
                (row.ProducedLastMinute > 0 || row.ConsumedLastMinute > 0);
        }

        private static bool HasStoredResource(SimWorld world, ResourceId resource)
        {
            return world.Get(resource) > 0;
        }

        /// <summary>
        /// Returns the one-line role text for a building's card. Kinds not listed fall back to a
        /// generic town-building line.
        /// </summary>
        private static string GetBuildingRoleText(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.TownHall:
                    return "Сердце города: казна, придворные и первые запасы.";
                case BuildingKind.Hut:
                    return "Жильё: дом растёт сам, когда есть дорога, вода и еда.";
                case BuildingKind.Storage:
                    return "Склад: носильщики свозят сюда товары города.";
                case BuildingKind.ForagerCamp:
                    return "Собиратели: ягоды из окрестностей без затрат.";
                case BuildingKind.Field:
                    return "Поле: пшеница для мельницы.";
                case BuildingKind.Mill:
                    return "Мельница: пшеница -> мука.";
                case BuildingKind.Bakery:
                    return "Пекарня: мука и дрова -> хлеб.";
                case BuildingKind.Market:
                    return "Рынок: жители покупают хлеб, ягоды и мясо.";
                case BuildingKind.Well:
                    return "Колодец: вода для домов в своей зоне.";
                case BuildingKind.FirewatchPost:
                    return "Пожарные: обходят дома и тушат пожары.";
                case BuildingKind.HealerHut:
                    return "Лекарь: обходит дома и лечит больных.";
                case BuildingKind.Toolmaker:
                    return "Мастерская: дерево и камень -> инструменты.";
                case BuildingKind.StonePit:
                    return "Каменоломня: добывает камень.";
                case BuildingKind.Woodcutter:
                    return "Лесоруб: дерево для стройки и топлива.";
                case BuildingKind.Barracks:
                    return "Казармы: обучают бойцов из свободных взрослых.";
                case BuildingKind.Wall:
                case BuildingKind.WatchTower:
                    return "Укрепление: принимает на себя удар налётчиков.";
                case BuildingKind.HeroBase:
                    return "База героев: ростер, экипировка, крафт и походы героя.";
                // All the raw-material extractors share one line, since each only feeds its era's
                // production chain.
                case BuildingKind.CopperMine:
                case BuildingKind.TinMine:
                case BuildingKind.ClayPit:
                case BuildingKind.IronMine:
                case BuildingKind.CoalMine:
                case BuildingKind.FlaxField:
                case BuildingKind.OilWell:
                case BuildingKind.SiliconMine:
                    return "Добыча сырья для цепочек своей эпохи, без затрат.";
                case BuildingKind.BronzeSmelter:
                    return "Бронзолитейня: медь, олово и дрова -> бронза и бронзовые орудия.";
                case BuildingKind.PotteryWorkshop:
                    return "Гончарня: глина и дрова -> посуда.";
                case BuildingKind.SteelForge:
                    return "Сталелитейня: железо и уголь -> сталь и стальные орудия.";
                case BuildingKind.Weaver:
                    return "Ткацкая: лен -> ткань.";
                case BuildingKind.PartsWorkshop:
                    return "Механическая мастерская: сталь и уголь -> детали.";
                case BuildingKind.MachineFactory:
                    return "Машинная фабрика: детали, сталь и уголь -> машины.";
                case BuildingKind.ApplianceWorkshop:
                    return "Мастерская приборов: детали, стальные орудия и ткань -> приборы.";
                case BuildingKind.Refinery:
                    return "НПЗ: нефть -> топливо и пластик.";
                case BuildingKind.PowerPlant:
                    return "Электростанция: топливо -> электричество.";
                case BuildingKind.ElectronicsFactory:
                    return "Завод электроники: пластик и детали -> электроника.";
                case BuildingKind.ChipFab:
                    return "Фабрика чипов: кремний и пластик -> чипы.";
                case BuildingKind.DataCenter:
                    return "Дата-центр: чипы и электричество -> данные.";
                case BuildingKind.AiCore:
                    return "ИИ-ядро: чипы и данные -> ИИ-ядра.";
                case BuildingKind.Spaceport:
                    return "Космопорт: ИИ-ядро, машины и топливо -> космический модуль.";
                default:
                    return "Здание города.";
            }
        }
    }
}
