/*
 * Draws an IMGUI overlay over a running SimWorld and turns mouse input into queued simulation
 * commands. OnGUI draws a stats and controls panel, an inspector for one selected building and a
 * bottom build dock. Each draw records its screen rect, and Update uses those rects to ignore
 * world clicks over the overlay. Picking a card in the dock enters build mode, in which Update
 * moves a tinted cube preview to the grid cell under the cursor and queues a placement on left
 * click. Outside build mode, a left click picks a building view under the cursor for the
 * inspector. The world is never changed directly; every action goes through the bootstrap's
 * command queue.
 */
using System;
using System.Text;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    /// <summary>
    /// Needs a RiseOfAgesBootstrap on the same GameObject; every method that touches the world
    /// returns early until that bootstrap and its World exist.
    /// </summary>
    public sealed class StoneAgeHud : MonoBehaviour
    {
        /// <summary>
        /// World units per grid cell, used to turn a hit point into grid coordinates (a hit at x
        /// 4.0 gives 4.0 / 1.8 ≈ 2.22, which rounds to cell 2).
        /// </summary>
        private const float TileSize = 1.8f;
        /// <summary>
        /// Dock height, also subtracted from the screen height when sizing the main panel so the
        /// two do not overlap.
        /// </summary>
        private const float BuildDockHeight = 188f;

        /// <summary>
        /// Set once in Awake, so a bootstrap added later is not picked up.
        /// </summary>
        private RiseOfAgesBootstrap _bootstrap;
        /// <summary>
        /// All styles are built together on the first OnGUI call; a null _panelStyle means none of
        /// them exist yet.
        /// </summary>
        private GUIStyle _panelStyle;
        private GUIStyle _dockStyle;
        private GUIStyle _titleStyle;
        private GUIStyle _sectionStyle;
        private GUIStyle _labelStyle;
        private GUIStyle _mutedStyle;
        private GUIStyle _buttonStyle;
        private GUIStyle _tabStyle;
        private GUIStyle _tabActiveStyle;
        private GUIStyle _tabNewStyle;
        private GUIStyle _buildCardStyle;
        private GUIStyle _buildCardSelectedStyle;
        private GUIStyle _buildCardNewStyle;
        /// <summary>
        /// Screen rects from the last OnGUI pass, in GUI coordinates with y measured down from the
        /// top; Update reads them to decide whether a click landed on the overlay.
        /// </summary>
        private Rect _mainPanelRect;
        private Rect _buildingPanelRect;
        private Rect _buildDockRect;
        /// <summary>
        /// Id of the building shown in the inspector; 0 or below means no building is selected.
        /// </summary>
        private int _selectedBuildingId;
        /// <summary>
        /// Meaningful only while _hasBuildSelection is true.
        /// </summary>
        private BuildingKind _selectedBuildKind;
        /// <summary>
        /// Starts at the enum default, Housing, and is moved to a non-empty category while the dock
        /// is drawn.
        /// </summary>
        private BuildCategory _selectedBuildCategory;
        /// <summary>
        /// Bit set of the unlocked kinds seen on the last check, one bit per BuildingKind from
        /// GetBuildMask.
        /// </summary>
        private int _knownUnlockedBuildMask;
        /// <summary>
        /// Bits of kinds that became unlocked after the first check and have not yet been
        /// acknowledged by selecting the kind or opening its tab.
        /// </summary>
        private int _newUnlockedBuildMask;
        private bool _unlockTrackerInitialized;
        private bool _hasBuildSelection;
        /// <summary>
        /// Grid cell under the cursor in build mode; _hasHoverGrid says whether the cursor resolved
        /// to a cell, and _hoverGridValid whether the world allows the selected kind there.
        /// </summary>
        private Int2 _hoverGrid;
        private bool _hasHoverGrid;
        private bool _hoverGridValid;
        /// <summary>
        /// Single reusable cube, created on demand and destroyed when build mode ends or the
        /// component is disabled.
        /// </summary>
        private GameObject _buildPreview;
        private Material _previewValidMaterial;
        private Material _previewInvalidMaterial;
        /// <summary>
        /// Width of the top-left panel in pixels, editable in the inspector.
        /// </summary>
        [SerializeField] private int panelWidth = 420;
        /// <summary>
        /// Shared by FormatKeyResources and FormatInventory; each clears it and turns it into a
        /// string before returning, so the two never interleave.
        /// </summary>
        private readonly StringBuilder _builder = new StringBuilder(256);
        /// <summary>
        /// Shown in this order; FormatKeyResources puts a line break before the fourth entry, so
        /// moving entries changes how the row wraps.
        /// </summary>
        private static readonly ResourceId[] KeyResources =
        {
            ResourceId.Wood,
            ResourceId.Stone,
            ResourceId.Wheat,
            ResourceId.Flour,
            ResourceId.Bread,
            ResourceId.Tools,
            ResourceId.Copper,
            ResourceId.Bronze
        };

        /// <summary>
        /// Order in which a building's stock is listed; resources absent from this array are never
        /// shown in the inspector.
        /// </summary>
        private static readonly ResourceId[] InventoryResources =
        {
            ResourceId.Water,
            ResourceId.Wheat,
            ResourceId.Flour,
            ResourceId.Bread,
            ResourceId.Meat,
            ResourceId.Berries,
            ResourceId.Wood,
            ResourceId.Stone,
            ResourceId.Tools,
            ResourceId.Copper,
            ResourceId.Bronze
        };
        /// <summary>
        /// Kinds offered in the dock and tracked for unlock highlights, in card order; kinds left
        /// out here, such as Townhall, never get a card.
        /// </summary>
        private static readonly BuildingKind[] BuildMenuBuildings =
        {
            BuildingKind.Hut,
            BuildingKind.Gatherer,
            BuildingKind.Farm,
            BuildingKind.Mill,
            BuildingKind.Bakery,
            BuildingKind.Lumber,
            BuildingKind.Workshop,
            BuildingKind.Market,
            BuildingKind.Well,
            BuildingKind.Firehouse,
            BuildingKind.Healer,
            BuildingKind.Warehouse,
            BuildingKind.Barracks,
            BuildingKind.CopperMine,
            BuildingKind.BronzeForge
        };
        /// <summary>
        /// Order of the category tabs in the dock, and the order in which a fallback category is
        /// chosen.
        /// </summary>
        private static readonly BuildCategory[] BuildCategories =
        {
            BuildCategory.Housing,
            BuildCategory.Food,
            BuildCategory.Industry,
            BuildCategory.Civic,
            BuildCategory.Logistics,
            BuildCategory.Military
        };

        private void Awake()
        {
            _bootstrap = GetComponent<RiseOfAgesBootstrap>();
        }

        private void Update()
        {
            // Input is ignored until the bootstrap has a world to command.
            if (_bootstrap == null || _bootstrap.World == null)
            {
                return;
            }

            // The preview follows the cursor before the cancel check, so hover state is current
            // even on the frame build mode ends.
            if (_hasBuildSelection)
            {
                UpdateBuildPreview(_bootstrap.World);
                // Escape or a right click leaves build mode, and the early return stops the same
                // frame's left click from placing or selecting.
                if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
                {
                    CancelBuildSelection();
                    return;
                }
            }

            // Only a fresh left click that is not over any HUD rect reaches the world; the rects
            // come from the last OnGUI pass.
            if (!Input.GetMouseButtonDown(0) || IsPointerInsideHud())
            {
                return;
            }

            // In build mode a left click only tries placement and never changes the inspected
            // building.
            if (_hasBuildSelection)
            {
                TryQueuePlaceBuilding(_bootstrap.World);
                return;
            }

            TrySelectBuilding();
        }

        private void OnDisable()
        {
            // Removes the preview cube so it does not stay in the scene while the HUD is inactive.
            DestroyBuildPreview();
        }

        /// <summary>
        /// Sets the inspected building from code instead of a click, also leaving build mode and
        /// removing the preview so the inspector is the only active selection.
        /// </summary>
        public void SelectBuildingForSmokeProof(int buildingId)
        {
            _selectedBuildingId = buildingId;
            _hasBuildSelection = false;
            _hasHoverGrid = false;
            DestroyBuildPreview();
        }

        private void OnGUI()
        {
            if (_bootstrap == null || _bootstrap.World == null)
            {
                return;
            }

            // Style creation is deferred to here because GUI.skin may only be read inside OnGUI.
            EnsureStyles();
            // Runs before the dock is drawn so new unlocks are already flagged when tabs and cards
            // pick their styles; repeated OnGUI calls in one frame change nothing once the masks
            // agree.
            UpdateUnlockedBuildingHighlights(_bootstrap.World);
            DrawMainPanel(_bootstrap.World);
            DrawSelectedBuilding(_bootstrap.World);
            DrawBuildDock(_bootstrap.World);
        }

        private void DrawMainPanel(SimWorld world)
        {
            // Fills the screen height above the dock, at least 320 and at most 520 pixels: a
            // 720-pixel screen gives 720 - 188 - 44 = 488, and a 1080-pixel screen gives 848,
            // capped to 520.
            var height = Mathf.Max(320f, Screen.height - BuildDockHeight - 44f);
            _mainPanelRect = new Rect(16, 16, panelWidth, Mathf.Min(height, 520f));
            GUILayout.BeginArea(_mainPanelRect, GUIContent.none, _panelStyle);

            GUILayout.Label("Путь цивилизации", _titleStyle);
            // The world hash is printed as eight hex digits, so two runs can be compared at a
            // glance.
            GUILayout.Label($"Эпоха {world.CurrentEraIndex} | Тик {world.Tick} | Хеш {world.ComputeHash():X8}", _mutedStyle);
            GUILayout.Space(8f);

            world.GetCitizenCohortCounts(out var children, out var workers, out var elders);
            // Dependents are children plus elders, shown against working-age citizens: 5 children
            // and 3 elders with 10 workers read "8:10".
            var workload = elders + children;
            var workloadLabel = workers > 0 ? $"{workload}:{workers}" : $"{workload}:0";
            DrawEraProgress(world.EraTransitionProgress);
            GUILayout.Space(6f);
            DrawRow("Население", $"{world.Citizens.Count}  дети {children} / раб. {workers} / стар. {elders}");
            DrawRow("Нагрузка", workloadLabel);
            DrawRow("События", $"рожд. {world.BirthCount} / смерт. {world.DeathCount} / въезд {world.ImmigrationCount} / отъезд {world.EmigrationCount}");
            DrawRow("Казна", world.TreasuryCoins.ToString());
            DrawRow("Ресурсы", FormatKeyResources(world));
            // Counts logistics jobs and service walkers together as active routes.
            DrawRow("Маршруты", (world.LogisticsJobs.Count + world.ServiceWalkers.Count).ToString());

            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            // The label shows the action a click would take, the inverse of the current pause
            // state.
            if (GUILayout.Button(_bootstrap.IsPaused ? "Пуск" : "Пауза", _buttonStyle, GUILayout.Width(82f), GUILayout.Height(30f)))
            {
                _bootstrap.SetPaused(!_bootstrap.IsPaused);
            }
            DrawSpeedButton(1);
            DrawSpeedButton(2);
            DrawSpeedButton(3);
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);
            // Drawn last in the panel and omitted entirely when the era has no thresholds.
            DrawAdvanceEraButton(world);
            GUILayout.EndArea();
        }

        private void DrawBuildDock(SimWorld world)
        {
            // Moves the tab selection off an empty category before any tab or card is drawn.
            EnsureSelectedBuildCategoryVisible(world);

            // The dock is 32 pixels narrower than the screen, clamped to 640..1060 and centred: on
            // a 1280-wide screen it is 1060 wide and starts at x 110.
            var dockWidth = Mathf.Clamp(Screen.width - 32f, 640f, 1060f);
            _buildDockRect = new Rect((Screen.width - dockWidth) * 0.5f, Screen.height - BuildDockHeight - 16f, dockWidth, BuildDockHeight);
            GUILayout.BeginArea(_buildDockRect, GUIContent.none, _dockStyle);

            GUILayout.BeginHorizontal();
            GUILayout.Label("Строить", _sectionStyle, GUILayout.Width(86f), GUILayout.Height(30f));
            for (var i = 0; i < BuildCategories.Length; i++)
            {
                var category = BuildCategories[i];
                var unlockedCount = CountUnlockedInCategory(world, category);
                // Categories with nothing unlocked get no tab, so the tab row grows as the game
                // progresses.
                if (unlockedCount <= 0)
                {
                    continue;
                }

                var hasNew = HasNewInCategory(category);
                // The active style outranks the new-unlock highlight, so a selected tab never
                // looks new.
                var style = _selectedBuildCategory == category
                    ? _tabActiveStyle
                    : hasNew ? _tabNewStyle : _tabStyle;
                if (GUILayout.Button($"{GetCategoryLabel(category)}  {unlockedCount}", style, GUILayout.Height(30f)))
                {
                    _selectedBuildCategory = category;
                    // Opening a tab counts as acknowledging every new kind in it, which removes
                    // their highlights.
                    ClearNewInCategory(category);
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.Space(8f);
            DrawBuildCards(world);
            GUILayout.Space(6f);
            // The footer shows the chosen kind together with the hover cell status, coordinates
            // and cost from FormatHoverGrid.
            GUILayout.Label(_hasBuildSelection ? $"Выбрано: {FormatBuildingKind(_selectedBuildKind)} | {FormatHoverGrid(world)}" : "Выбрано: ничего", _mutedStyle);
            GUILayout.EndArea();
        }

        private void DrawBuildCards(SimWorld world)
        {
            var cardWidth = 164f;
            // Fits as many 164-pixel cards plus 8 pixels of spacing as the dock allows, at least
            // two: a 1060 dock gives floor(1026 / 172) = 5 columns, a 640 dock gives 3.
            var columns = Mathf.Max(2, Mathf.FloorToInt((_buildDockRect.width - 34f) / (cardWidth + 8f)));
            var itemIndex = 0;
            var drewAny = false;
            for (var i = 0; i < BuildMenuBuildings.Length; i++)
            {
                var kind = BuildMenuBuildings[i];
                if (!world.IsBuildingUnlocked(kind))
                {
                    continue;
                }
                if (GetBuildCategory(kind) != _selectedBuildCategory)
                {
                    continue;
                }

                // A horizontal group opens at the start of each row and closes once it holds
                // columns cards; the check after the loop closes a partly filled last row so Begin
                // and End calls stay paired.
                if (itemIndex == 0)
                {
                    GUILayout.BeginHorizontal();
                }
                var cost = world.GetBuildCost(kind);
                var selected = _hasBuildSelection && _selectedBuildKind == kind;
                var isNew = IsNewlyUnlocked(kind);
                var canAfford = world.TreasuryCoins >= cost;
                // Selected outranks new, which outranks the plain card style.
                var style = selected ? _buildCardSelectedStyle : isNew ? _buildCardNewStyle : _buildCardStyle;
                // A new kind shows the new label instead of its price; otherwise the price line
                // changes wording with affordability against the treasury.
                var badge = isNew ? "\nНОВОЕ" : canAfford ? $"\nЦена {cost}" : $"\nНужно {cost}";
                // The button call comes first in the condition so the card is always drawn; a
                // click on an unaffordable card is drawn and then ignored.
                if (GUILayout.Button($"{FormatBuildingKind(kind)}{badge}", style, GUILayout.Width(cardWidth), GUILayout.Height(58f)) && canAfford)
                {
                    SelectBuildKind(kind);
                }

                drewAny = true;
                itemIndex++;
                if (itemIndex >= columns)
                {
                    GUILayout.EndHorizontal();
                    itemIndex = 0;
                }
            }

            if (itemIndex > 0)
            {
                GUILayout.EndHorizontal();
            }
            // Shown only when the selected category has no unlocked kinds at all, which happens
            // when no category does.
            if (!drewAny)
            {
                GUILayout.Label("В этой группе пока нет зданий", _mutedStyle);
            }
        }

        private void DrawAdvanceEraButton(SimWorld world)
        {
            var progress = world.EraTransitionProgress;
            // Eras without thresholds get no advance button at all.
            if (progress.TotalThresholds <= 0)
            {
                return;
            }

            // Blocks a second advance command while one is still waiting in the world's queue.
            var hasQueuedAdvance = HasQueuedCommand(world, SimCommandKind.AdvanceEra);
            var canAdvance = progress.IsUnlocked && !hasQueuedAdvance;
            var label = canAdvance
                ? $"Перейти в эпоху {progress.NextEraIndex}"
                : $"Эпоха {progress.NextEraIndex} закрыта";
            // The button is drawn in both states and only enqueues when advancing is allowed.
            if (GUILayout.Button(label, _buttonStyle, GUILayout.Height(30f)) && canAdvance)
            {
                _bootstrap.EnqueueCommand(SimCommand.AdvanceEra(0));
            }
        }

        private void DrawEraProgress(EraTransitionProgress progress)
        {
            DrawRow("Эпоха", FormatEraSummary(progress));
            // The detail rows appear only when the next era has thresholds; the summary row is
            // always shown.
            if (progress.TotalThresholds <= 0)
            {
                return;
            }

            DrawRow("Ратуша/нас.", $"{progress.TownHallLevel}/{progress.RequiredTownHallLevel}  {progress.Population}/{progress.RequiredPopulation}");
            DrawRow("Дома ур.3", $"{progress.HomesAtRequiredLevel}/{progress.TotalHomes}  {progress.HomeLevelPercent}%/{progress.RequiredHomeLevelPercent}%");
            // Treasury values are floored for display.
            DrawRow("Монеты/инстр.", $"{progress.Treasury.FloorToInt()}/{progress.RequiredTreasury.FloorToInt()}  {progress.Tools}/{progress.RequiredTools}");
        }

        private void DrawSelectedBuilding(SimWorld world)
        {
            var building = FindBuilding(world, _selectedBuildingId);
            // A missing or stale id clears the panel rect to zero size, so it no longer blocks
            // clicks in the top-right corner.
            if (building == null)
            {
                _buildingPanelRect = Rect.zero;
                return;
            }

            // Fixed 340x272 panel anchored 16 pixels from the top-right corner; its size does not
            // depend on its content.
            _buildingPanelRect = new Rect(Screen.width - 356f, 16f, 340f, 272f);
            GUILayout.BeginArea(_buildingPanelRect, GUIContent.none, _panelStyle);
            // The id is padded to at least two digits.
            GUILayout.Label($"{FormatBuildingKind(building.Kind)} #{building.Id:00}", _titleStyle);
            GUILayout.Label($"Уровень {building.Level} | {FormatStatus(building.Status)}", _labelStyle);
            DrawRow("Рабочие", $"{CountWorkers(world, building.Id)} / {building.WorkerSlots}");
            DrawRow("Склад", $"{building.UsedStorage} / {building.StorageCapacity}");
            DrawRow("Запасы", FormatInventory(building));
            GUILayout.Space(8f);
            DrawBuildingCommands(world, building);
            // Burning takes precedence, so a building that is both burning and ruined shows only
            // the fire label.
            if (building.IsBurning)
            {
                GUILayout.Label("Пожар", _labelStyle);
            }
            else if (building.IsRuined)
            {
                GUILayout.Label("Разрушено", _labelStyle);
            }
            GUILayout.EndArea();
        }

        private void DrawBuildingCommands(SimWorld world, SimBuilding building)
        {
            GUILayout.BeginHorizontal();
            // The upgrade cost is shown even when the upgrade is not allowed; the click is ignored
            // in that case.
            var upgradeCost = world.GetUpgradeCost(building.Id);
            var canUpgrade = world.CanUpgradeBuilding(building.Id);
            if (GUILayout.Button($"Улучшить {upgradeCost}", _buttonStyle, GUILayout.Height(30f)) && canUpgrade)
            {
                _bootstrap.EnqueueCommand(SimCommand.UpgradeBuilding(building.Id, 0));
            }

            var canDemolish = world.CanDemolishBuilding(building.Id);
            if (GUILayout.Button("Снести", _buttonStyle, GUILayout.Height(30f)) && canDemolish)
            {
                _bootstrap.EnqueueCommand(SimCommand.DemolishBuilding(building.Id, 0));
                // Clearing the id closes the inspector at once instead of waiting for the building
                // to leave the world.
                _selectedBuildingId = 0;
            }
            GUILayout.EndHorizontal();
        }

        private void DrawSpeedButton(int speed)
        {
            // An asterisk marks the speed the bootstrap currently runs at.
            var label = _bootstrap.SimSpeed == speed ? $"x{speed}*" : $"x{speed}";
            if (GUILayout.Button(label, _buttonStyle, GUILayout.Width(52f), GUILayout.Height(30f)))
            {
                _bootstrap.SetSimSpeed(speed);
            }
        }

        private void DrawRow(string name, string value)
        {
            GUILayout.BeginHorizontal();
            // Fixed-width name column so values line up across rows.
            GUILayout.Label(name, _mutedStyle, GUILayout.Width(104f));
            GUILayout.Label(value, _labelStyle);
            GUILayout.EndHorizontal();
        }

        private string FormatKeyResources(SimWorld world)
        {
            // Reset before reuse; the text from the previous call is discarded.
            _builder.Length = 0;
            for (var i = 0; i < KeyResources.Length; i++)
            {
                if (i > 0)
                {
                    // The first three resources share one line and the rest wrap onto a second,
                    // keeping the panel narrow.
                    _builder.Append(i == 3 ? "\n" : "  ");
                }

                var resource = KeyResources[i];
                _builder.Append(FormatResource(resource));
                _builder.Append(' ');
                _builder.Append(world.Get(resource));
            }

            return _builder.ToString();
        }

        private string FormatInventory(SimBuilding building)
        {
            _builder.Length = 0;
            for (var i = 0; i < InventoryResources.Length; i++)
            {
                var resource = InventoryResources[i];
                var amount = building.Get(resource);
                // Zero and negative amounts are skipped, so the list holds only goods actually in
                // stock.
                if (amount <= 0)
                {
                    continue;
                }

                if (_builder.Length > 0)
                {
                    _builder.Append(", ");
                }

                _builder.Append(FormatResource(resource));
                _builder.Append(' ');
                _builder.Append(amount);
            }

            // Returns a fixed empty-stock label when nothing was appended.
            return _builder.Length == 0 ? "пусто" : _builder.ToString();
        }

        private static string FormatEraSummary(EraTransitionProgress progress)
        {
            // Without thresholds only the current era index is shown; otherwise the current and
            // next era, fulfilled thresholds out of the total and a ready or in-progress word.
            if (progress.TotalThresholds <= 0)
            {
                return $"Эпоха {progress.CurrentEraIndex}";
            }

            var status = progress.IsUnlocked ? "готово" : "в работе";
            return $"{progress.CurrentEraIndex} -> {progress.NextEraIndex}  {progress.FulfilledThresholds}/{progress.TotalThresholds} {status}";
        }

        private string FormatHoverGrid(SimWorld world)
        {
            // A cursor that resolved to no cell shows a placeholder instead of coordinates and
            // cost.
            if (!_hasHoverGrid)
            {
                return "нет клетки";
            }

            var cost = world.GetBuildCost(_selectedBuildKind);
            var status = _hoverGridValid ? "готово" : "нельзя";
            return $"{status}  {_hoverGrid.X},{_hoverGrid.Y}  {cost}";
        }

        /// <summary>
        /// Enters build mode for a kind; called only from an affordable card click.
        /// </summary>
        private void SelectBuildKind(BuildingKind kind)
        {
            _selectedBuildKind = kind;
            // Jumps the dock to the kind's own category in case it differs from the open tab.
            _selectedBuildCategory = GetBuildCategory(kind);
            _hasBuildSelection = true;
            // Build mode and the inspector are exclusive, so the inspected building is dropped.
            _selectedBuildingId = 0;
            ClearNewForKind(kind);
            EnsureBuildPreview();
        }

        private void UpdateUnlockedBuildingHighlights(SimWorld world)
        {
            // Compares this frame's unlocked set with the last one to find kinds that just became
            // available.
            var unlockedMask = BuildUnlockedMask(world);
            // The first call only records a baseline, so kinds already unlocked at start are never
            // flagged as new.
            if (!_unlockTrackerInitialized)
            {
                _knownUnlockedBuildMask = unlockedMask;
                _newUnlockedBuildMask = 0;
                _unlockTrackerInitialized = true;
                return;
            }

            // Bits set now but not last time: with Hut and Farm known and Mill newly unlocked,
            // added holds only the Mill bit, which is then flagged as new.
            var added = unlockedMask & ~_knownUnlockedBuildMask;
            if (added != 0)
            {
                _newUnlockedBuildMask |= added;
            }

            _knownUnlockedBuildMask = unlockedMask;
            // Drops new flags for kinds that are no longer unlocked, so the new mask stays a
            // subset of the unlocked mask.
            _newUnlockedBuildMask &= unlockedMask;
        }

        /// <summary>
        /// Folds the unlock state of every dock kind into one int, one bit per kind via
        /// GetBuildMask.
        /// </summary>
        private static int BuildUnlockedMask(SimWorld world)
        {
            var mask = 0;
            for (var i = 0; i < BuildMenuBuildings.Length; i++)
            {
                var kind = BuildMenuBuildings[i];
                if (world.IsBuildingUnlocked(kind))
                {
                    mask |= GetBuildMask(kind);
                }
            }

            return mask;
        }

        private void EnsureSelectedBuildCategoryVisible(SimWorld world)
        {
            // Keeps the current tab if it still has cards; otherwise picks the first non-empty
            // category in tab order, and leaves the selection unchanged when none qualifies.
            if (CountUnlockedInCategory(world, _selectedBuildCategory) > 0)
            {
                return;
            }

            for (var i = 0; i < BuildCategories.Length; i++)
            {
                if (CountUnlockedInCategory(world, BuildCategories[i]) <= 0)
                {
                    continue;
                }

                _selectedBuildCategory = BuildCategories[i];
                return;
            }
        }

        /// <summary>
        /// Counts dock kinds that are both unlocked and mapped to the category; it is also the
        /// number printed on the tab.
        /// </summary>
        private static int CountUnlockedInCategory(SimWorld world, BuildCategory category)
        {
            var count = 0;
            for (var i = 0; i < BuildMenuBuildings.Length; i++)
            {
                var kind = BuildMenuBuildings[i];
                if (!world.IsBuildingUnlocked(kind) || GetBuildCategory(kind) != category)
                {
                    continue;
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// True when any kind of the category still carries a new flag; locked kinds never do,
        /// because their flags are masked off.
        /// </summary>
        private bool HasNewInCategory(BuildCategory category)
        {
            for (var i = 0; i < BuildMenuBuildings.Length; i++)
            {
                var kind = BuildMenuBuildings[i];
                if (GetBuildCategory(kind) == category && IsNewlyUnlocked(kind))
                {
                    return true;
                }
            }
            return false;
        }

        private void ClearNewInCategory(BuildCategory category)
        {
            for (var i = 0; i < BuildMenuBuildings.Length; i++)
            {
                var kind = BuildMenuBuildings[i];
                if (GetBuildCategory(kind) == category)
                {
                    ClearNewForKind(kind);
                }
            }
        }

        private bool IsNewlyUnlocked(BuildingKind kind)
        {
            // A kind counts as new while its bit is set in the new mask.
            return (_newUnlockedBuildMask & GetBuildMask(kind)) != 0;
        }

        private void ClearNewForKind(BuildingKind kind)
        {
            // Clears only this kind's bit, leaving other new flags untouched.
            _newUnlockedBuildMask &= ~GetBuildMask(kind);
        }

        private static int GetBuildMask(BuildingKind kind)
        {
            // Each kind gets the bit at its enum value, so the masks depend on the numeric values
            // of BuildingKind.
            return 1 << (int)kind;
        }

        /// <summary>
        /// Maps each dock kind to its tab; unlisted kinds fall back to Industry.
        /// </summary>
        private static BuildCategory GetBuildCategory(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.Hut:
                    return BuildCategory.Housing;
                case BuildingKind.Gatherer:
                case BuildingKind.Farm:
                case BuildingKind.Mill:
                case BuildingKind.Bakery:
                    return BuildCategory.Food;
                case BuildingKind.Lumber:
                case BuildingKind.Workshop:
                case BuildingKind.CopperMine:
                case BuildingKind.BronzeForge:
                    return BuildCategory.Industry;
                case BuildingKind.Well:
                case BuildingKind.Firehouse:
                case BuildingKind.Healer:
                    return BuildCategory.Civic;
                case BuildingKind.Market:
                case BuildingKind.Warehouse:
                    return BuildCategory.Logistics;
                case BuildingKind.Barracks:
                    return BuildCategory.Military;
                default:
                    return BuildCategory.Industry;
            }
        }

        private static string GetCategoryLabel(BuildCategory category)
        {
            switch (category)
            {
                case BuildCategory.Housing:
                    return "Жилье";
                case BuildCategory.Food:
                    return "Еда";
                case BuildCategory.Industry:
                    return "Ремесло";
                case BuildCategory.Civic:
                    return "Службы";
                case BuildCategory.Logistics:
                    return "Логистика";
                case BuildCategory.Military:
                    return "Оборона";
                default:
                    // Categories without a label fall back to the enum name.
                    return category.ToString();
            }
        }

        private static string FormatBuildingKind(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.Townhall:
                    return "Ратуша";
                case BuildingKind.Hut:
                    return "Хижина";
                case BuildingKind.Gatherer:
                    return "Собиратели";
                case BuildingKind.Farm:
                    return "Поле";
                case BuildingKind.Mill:
                    return "Мельница";
                case BuildingKind.Bakery:
                    return "Пекарня";
                case BuildingKind.Lumber:
                    return "Лесоруб";
                case BuildingKind.Firehouse:
                    return "Пожарные";
                case BuildingKind.Healer:
                    return "Лекарь";
                case BuildingKind.Barracks:
                    return "Казармы";
                case BuildingKind.CopperMine:
                    return "Медный рудник";
                case BuildingKind.BronzeForge:
                    return "Бронза";
                case BuildingKind.Workshop:
                    return "Мастерская";
                case BuildingKind.Market:
                    return "Рынок";
                case BuildingKind.Well:
                    return "Колодец";
                case BuildingKind.Warehouse:
                    return "Склад";
                default:
                    // Kinds without a label fall back to the enum name.
                    return kind.ToString();
            }
        }

        private static string FormatResource(ResourceId resource)
        {
            switch (resource)
            {
                case ResourceId.Water:
                    return "вода";
                case ResourceId.Wheat:
                    return "пшеница";
                case ResourceId.Flour:
                    return "мука";
                case ResourceId.Bread:
                    return "хлеб";
                case ResourceId.Meat:
                    return "мясо";
                case ResourceId.Berries:
                    return "ягоды";
                case ResourceId.Wood:
                    return "дерево";
                case ResourceId.Stone:
                    return "камень";
                case ResourceId.Tools:
                    return "инструменты";
                case ResourceId.Copper:
                    return "медь";
                case ResourceId.Bronze:
                    return "бронза";
                default:
                    // Resources without a label fall back to their CSV id from ResourceIds.
                    return ResourceIds.ToCsvId(resource);
            }
        }

        private static string FormatStatus(SimBuildingStatus status)
        {
            switch (status)
            {
                case SimBuildingStatus.Active:
                    return "работает";
                case SimBuildingStatus.Slowed:
                    return "работает медленнее";
                case SimBuildingStatus.NoRoad:
                    return "нет дороги";
                case SimBuildingStatus.NoWater:
                    return "нет воды";
                case SimBuildingStatus.NoWorker:
                    return "нет рабочих";
                case SimBuildingStatus.NoInput:
                    return "нет сырья";
                case SimBuildingStatus.OutputFull:
                    return "выход заполнен";
                default:
                    // Statuses without a label fall back to the enum name.
                    return status.ToString();
            }
        }

        private static bool HasQueuedCommand(SimWorld world, SimCommandKind commandKind)
        {
            // Linear scan of the world's pending commands, matching only on the command kind.
            for (var i = 0; i < world.QueuedCommands.Count; i++)
            {
                if (world.QueuedCommands[i].Command.Kind == commandKind)
                {
                    return true;
                }
            }

            return false;
        }

        private void UpdateBuildPreview(SimWorld world)
        {
            // Leaving build mode from here removes the preview as well.
            if (!_hasBuildSelection)
            {
                DestroyBuildPreview();
                return;
            }

            // When the cursor resolves to no cell the preview is hidden, not destroyed, so it can
            // reappear on a later frame without being rebuilt.
            if (!TryGetMouseGrid(out _hoverGrid))
            {
                _hasHoverGrid = false;
                if (_buildPreview != null)
                {
                    _buildPreview.SetActive(false);
                }
                return;
            }

            _hasHoverGrid = true;
            // Validity is asked of the world every frame, so the tint follows changes in the world
            // even when the cursor is still.
            _hoverGridValid = world.CanPlaceBuilding(_selectedBuildKind, _hoverGrid);
            // Recreates the cube if it was destroyed while build mode stayed on.
            EnsureBuildPreview();
            _buildPreview.SetActive(true);
            // Lifted slightly above the cell's world position.
            _buildPreview.transform.position = CityBlockoutFactory.ToWorld(_hoverGrid) + new Vector3(0f, 0.08f, 0f);
            _buildPreview.transform.localScale = GetPreviewScale(_selectedBuildKind);
            var renderer = _buildPreview.GetComponent<Renderer>();
            if (renderer != null)
            {
                // Swaps shared materials instead of editing the material's colour, so no
                // per-renderer material copy is made each frame.
                renderer.sharedMaterial = _hoverGridValid ? _previewValidMaterial : _previewInvalidMaterial;
            }
        }

        private void TryQueuePlaceBuilding(SimWorld world)
        {
            // Placement is queued only when the cursor is over a cell the world accepted on this
            // frame's preview check, and build mode stays on afterward so more buildings can be
            // placed.
            if (!_hasHoverGrid || !_hoverGridValid)
            {
                return;
            }

            _bootstrap.EnqueueCommand(SimCommand.PlaceBuilding(_selectedBuildKind, _hoverGrid, 1, 0));
        }

        private bool TryGetMouseGrid(out Int2 grid)
        {
            // Grid is zeroed first so callers get a defined value when false is returned.
            grid = default(Int2);
            var mainCamera = Camera.main;
            if (mainCamera == null)
            {
                return false;
            }

            var ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            Vector3 worldPoint;
            RaycastHit hit;
            // Trigger colliders are ignored, so only solid geometry decides the hit point; the
            // preview cube has no collider and is never hit.
            if (Physics.Raycast(ray, out hit, 500f, ~0, QueryTriggerInteraction.Ignore))
            {
                worldPoint = hit.point;
            }
            else
            {
                // Without a physics hit, the ray is intersected with the horizontal plane at y =
                // 0; that fails when the ray runs parallel to the plane or points away from it.
                var groundPlane = new Plane(Vector3.up, Vector3.zero);
                if (!groundPlane.Raycast(ray, out var distance))
                {
                    return false;
                }
                worldPoint = ray.GetPoint(distance);
            }

            // Rounds to the nearest cell centre on each axis: x 4.0 and z -2.8 give 2.22 and
            // -1.56, so cell (2, -2).
            grid = new Int2(Mathf.RoundToInt(worldPoint.x / TileSize), Mathf.RoundToInt(worldPoint.z / TileSize));
            return true;
        }

        private void EnsureBuildPreview()
        {
            // Both materials are created together, so checking the valid one is enough; they live
            // as long as this component and are reused by every later preview.
            if (_previewValidMaterial == null)
            {
                _previewValidMaterial = CreatePreviewMaterial(new Color(0.18f, 0.85f, 0.32f, 0.45f));
                _previewInvalidMaterial = CreatePreviewMaterial(new Color(0.92f, 0.18f, 0.12f, 0.45f));
            }

            if (_buildPreview != null)
            {
                return;
            }

            _buildPreview = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _buildPreview.name = "BuildPreview";
            // The cube's collider is removed so the cursor ray passes through it to the ground
            // instead of hitting the preview.
            var collider = _buildPreview.GetComponent<Collider>();
            if (collider != null)
            {
                Destroy(collider);
            }
        }

        /// <summary>
        /// Leaves build mode; the selected kind stays stored but is unused until a card is clicked
        /// again.
        /// </summary>
        private void CancelBuildSelection()
        {
            _hasBuildSelection = false;
            _hasHoverGrid = false;
            DestroyBuildPreview();
        }

        private void DestroyBuildPreview()
        {
            if (_buildPreview == null)
            {
                return;
            }

            Destroy(_buildPreview);
            _buildPreview = null;
        }

        /// <summary>
        /// Scale only approximates each kind's footprint; kinds not listed share the default box.
        /// </summary>
        private static Vector3 GetPreviewScale(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.Farm:
                    return new Vector3(5.8f, 0.12f, 5.8f);
                case BuildingKind.Townhall:
                case BuildingKind.Warehouse:
                    return new Vector3(3.2f, 0.16f, 3.2f);
                case BuildingKind.BronzeForge:
                case BuildingKind.CopperMine:
                case BuildingKind.Barracks:
                    return new Vector3(2.8f, 0.16f, 2.4f);
                default:
                    return new Vector3(2.2f, 0.16f, 2f);
            }
        }

        private static Material CreatePreviewMaterial(Color color)
        {
            // Uses the URP Lit shader when the project has it and falls back to the built-in
            // Standard shader.
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null)
            {
                shader = Shader.Find("Standard");
            }

            var material = new Material(shader);
            material.color = color;
            // These URP surface properties, the transparent keyword and the transparent render
            // queue together make the 0.45 alpha colours blend over the scene without writing
            // depth.
            material.SetFloat("_Surface", 1f);
            material.SetFloat("_AlphaClip", 0f);
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetFloat("_ZWrite", 0f);
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            return material;
        }

        private bool IsPointerInsideHud()
        {
            var mouse = Input.mousePosition;
            // Input.mousePosition counts y from the bottom while GUI rects count from the top, so
            // y is flipped before the hit test.
            var point = new Vector2(mouse.x, Screen.height - mouse.y);
            // A zero-size rect contains no point, so an inspector that is not shown blocks
            // nothing.
            return _mainPanelRect.Contains(point) || _buildingPanelRect.Contains(point) || _buildDockRect.Contains(point);
        }

        private void TrySelectBuilding()
        {
            var camera = Camera.main;
            if (camera == null)
            {
                return;
            }

            var ray = camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // Unlike placement, this ray also hits trigger colliders, so a building view clickable
            // only through a trigger can still be selected.
            if (Physics.Raycast(ray, out hit, 500f, ~0, QueryTriggerInteraction.Collide))
            {
                // Searches upward from the hit collider so clicking any child mesh resolves to the
                // owning building view.
                var marker = hit.collider.GetComponentInParent<CityBuildingView>();
                // Hitting anything without a building view, or hitting nothing, clears the
                // selection.
                _selectedBuildingId = marker != null ? marker.BuildingId : 0;
            }
            else
            {
                _selectedBuildingId = 0;
            }
        }

        private static SimBuilding FindBuilding(SimWorld world, int buildingId)
        {
            // Ids of zero or below mean no selection and skip the scan.
            if (buildingId <= 0)
            {
                return null;
            }

            for (var i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Id == buildingId)
                {
                    return world.Buildings[i];
                }
            }

            return null;
        }

        private static int CountWorkers(SimWorld world, int buildingId)
        {
            var count = 0;
            // Workers are found by scanning all citizens for a matching work building, so the cost
            // grows with population and runs on every OnGUI call while a building is inspected.
            for (var i = 0; i < world.Citizens.Count; i++)
            {
                if (world.Citizens[i].WorkBuildingId == buildingId)
                {
                    count++;
                }
            }

            return count;
        }

        private void EnsureStyles()
        {
            if (_panelStyle != null)
            {
                return;
            }

            _panelStyle = new GUIStyle(GUI.skin.box)
            {
                normal = { background = MakeTexture(new Color(0.08f, 0.09f, 0.075f, 0.9f)) },
                padding = new RectOffset(14, 14, 12, 12)
            };
            // Copies the panel style and only changes the background opacity and tint.
            _dockStyle = new GUIStyle(_panelStyle)
            {
                normal = { background = MakeTexture(new Color(0.065f, 0.075f, 0.07f, 0.94f)) },
                padding = new RectOffset(14, 14, 12, 12)
            };
            _titleStyle = new GUIStyle(GUI.skin.label)
            {
                normal = { textColor = new Color(0.98f, 0.91f, 0.72f) },
                fontSize = 22,
                fontStyle = FontStyle.Bold
            };
            _sectionStyle = new GUIStyle(GUI.skin.label)
            {
                normal = { textColor = new Color(0.86f, 0.8f, 0.58f) },
                fontSize = 16,
                fontStyle = FontStyle.Bold
            };
            _labelStyle = new GUIStyle(GUI.skin.label)
            {
                normal = { textColor = new Color(0.94f, 0.9f, 0.8f) },
                fontSize = 14,
                wordWrap = true
            };
            // Inherits the label's font size and word wrap, changing only the text colour.
            _mutedStyle = new GUIStyle(_labelStyle)
            {
                normal = { textColor = new Color(0.64f, 0.69f, 0.61f) }
            };
            _buttonStyle = CreateButtonStyle(
                new Color(0.22f, 0.25f, 0.2f, 0.96f),
                new Color(0.3f, 0.34f, 0.26f, 0.98f),
                new Color(0.42f, 0.36f, 0.2f, 0.98f),
                new Color(0.96f, 0.91f, 0.78f),
                14,
                FontStyle.Bold,
                TextAnchor.MiddleCenter);
            _tabStyle = CreateButtonStyle(
                new Color(0.12f, 0.145f, 0.13f, 0.95f),
                new Color(0.18f, 0.22f, 0.18f, 0.98f),
                new Color(0.26f, 0.28f, 0.18f, 0.98f),
                new Color(0.9f, 0.88f, 0.76f),
                13,
                FontStyle.Bold,
                TextAnchor.MiddleCenter);
            _tabActiveStyle = CreateButtonStyle(
                new Color(0.35f, 0.31f, 0.16f, 0.98f),
                new Color(0.42f, 0.37f, 0.19f, 1f),
                new Color(0.45f, 0.39f, 0.2f, 1f),
                new Color(1f, 0.95f, 0.76f),
                13,
                FontStyle.Bold,
                TextAnchor.MiddleCenter);
            _tabNewStyle = CreateButtonStyle(
                new Color(0.24f, 0.31f, 0.2f, 0.98f),
                new Color(0.32f, 0.42f, 0.25f, 1f),
                new Color(0.38f, 0.43f, 0.22f, 1f),
                new Color(0.95f, 1f, 0.78f),
                13,
                FontStyle.Bold,
                TextAnchor.MiddleCenter);
            _buildCardStyle = CreateButtonStyle(
                new Color(0.105f, 0.12f, 0.11f, 0.96f),
                new Color(0.17f, 0.2f, 0.17f, 0.98f),
                new Color(0.25f, 0.24f, 0.16f, 1f),
                new Color(0.94f, 0.91f, 0.8f),
                13,
                FontStyle.Bold,
                TextAnchor.MiddleLeft);
            _buildCardSelectedStyle = CreateButtonStyle(
                new Color(0.38f, 0.32f, 0.16f, 0.98f),
                new Color(0.46f, 0.38f, 0.18f, 1f),
                new Color(0.5f, 0.41f, 0.2f, 1f),
                new Color(1f, 0.96f, 0.78f),
                13,
                FontStyle.Bold,
                TextAnchor.MiddleLeft);
            _buildCardNewStyle = CreateButtonStyle(
                new Color(0.18f, 0.28f, 0.18f, 0.98f),
                new Color(0.24f, 0.36f, 0.22f, 1f),
                new Color(0.3f, 0.4f, 0.24f, 1f),
                new Color(0.96f, 1f, 0.78f),
                13,
                FontStyle.Bold,
                TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Builds a button style whose on-states reuse the normal-state textures, so toggled and
        /// plain buttons look the same, and whose focused states reuse the hover texture.
        /// </summary>
        private static GUIStyle CreateButtonStyle(
            Color normalBackground,
            Color hoverBackground,
            Color activeBackground,
            Color textColor,
            int fontSize,
            FontStyle fontStyle,
            TextAnchor alignment)
        {
            var style = new GUIStyle(GUI.skin.button)
            {
                fontSize = fontSize,
                fontStyle = fontStyle,
                alignment = alignment,
                wordWrap = true,
                padding = new RectOffset(10, 10, 4, 4),
                margin = new RectOffset(4, 4, 3, 3)
            };
            // Each call creates three new textures; the focused and on-state backgrounds share
            // them.
            style.normal.background = MakeTexture(normalBackground);
            style.hover.background = MakeTexture(hoverBackground);
            style.active.background = MakeTexture(activeBackground);
            style.focused.background = style.hover.background;
            style.onNormal.background = style.normal.background;
            style.onHover.background = style.hover.background;
            style.onActive.background = style.active.background;
            style.onFocused.background = style.hover.background;
            SetTextColor(style, textColor);
            return style;
        }

        /// <summary>
        /// Uses one text colour for every state so hover and press change only the background.
        /// </summary>
        private static void SetTextColor(GUIStyle style, Color textColor)
        {
            style.normal.textColor = textColor;
            style.hover.textColor = textColor;
            style.active.textColor = textColor;
            style.focused.textColor = textColor;
            style.onNormal.textColor = textColor;
            style.onHover.textColor = textColor;
            style.onActive.textColor = textColor;
            style.onFocused.textColor = textColor;
        }

        private static Texture2D MakeTexture(Color color)
        {
            // A 1x1 texture holding a single colour; Apply uploads the pixel so the style can
            // stretch it over any rect.
            var texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, color);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Private grouping for the dock tabs; the tab order comes from BuildCategories, not from
        /// this declaration order.
        /// </summary>
        private enum BuildCategory
        {
            Housing,
            Food,
            Industry,
            Civic,
            Logistics,
            Military
        }
    }
}
