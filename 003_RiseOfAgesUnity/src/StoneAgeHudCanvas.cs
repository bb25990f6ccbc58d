/*
 * Builds a screen-space HUD for the simulation at startup and keeps it in step with the world held
 * by the RiseOfAgesBootstrap on the same GameObject. Awake loads the tutorial data, builds the
 * main HUD canvas and a separate era-banner canvas, and opens the main menu with the game paused
 * unless smoke screenshot mode is on. Update handles input and per-frame world work in a fixed
 * order, returning early for camera-mode Escape, for opening the menu and while the menu is up,
 * and throttles the full text refresh to every 0.12 s of unscaled time. The public
 * ...ForSmokeProof methods set selection, panel or overlay fields directly and then force a
 * refresh, so scripted scenarios can stage a screen without input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RiseOfAges.SimCore;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        private const float TileSize = 1.8f;

        /// <summary>
        /// Name given to the root GameObject of the main HUD canvas.
        /// </summary>
        private const string HudRootName = "RiseOfAgesHUD";

        /// <summary>
        /// Fetched once in Awake and may be null; every path that touches the world checks both it
        /// and its World first.
        /// </summary>
        private RiseOfAgesBootstrap _bootstrap;
        private GameObject _canvasObject;
        /// <summary>
        /// Separate root for the era banner, so that it can sort far above the main HUD canvas.
        /// </summary>
        private GameObject _eraBannerCanvasObject;
        private Canvas _canvas;
        private RectTransform _safeAreaRoot;
        private Font _font;
        private RectTransform _categoryRoot;
        private RectTransform _buildCardsRoot;
        private RectTransform _buildingCardRoot;
        private RectTransform _mainMenuRoot;
        private RectTransform _economyRoot;
        private RectTransform _eraRoot;
        private RectTransform _singularityRoot;
        private RectTransform _tradeRoot;
        private RectTransform _worldMapRoot;
        private RectTransform _tutorialRoot;
        private RectTransform _alarmRoot;
        private RectTransform _possessionRoot;
        private RectTransform _eraBannerRoot;
        private RectTransform _victoryRoot;

        private Text _topStatusText;
        private Text _resourceText;
        private Text _cohortText;
        private Text _buildFooterText;
        private Text _raidText;
        private Text _tutorialTitleText;
        private Text _tutorialInstructionText;
        private Text _tutorialHintText;
        private Text _eraBannerTitleText;
        private Text _eraBannerDetailText;
        private Text _mainMenuStatusText;
        private Button _pauseButton;
        private Button _economyButton;
        private Button _worldMapButton;
        private Button _waterOverlayButton;
        private Button _roadOverlayButton;
        private Button _roadToolButton;
        private Text _pauseButtonText;
        private Text _worldMapButtonText;
        private Text _speedOneText;
        private Text _speedTwoText;
        private Text _speedThreeText;
        private Text _waterOverlayButtonText;
        private Text _roadOverlayButtonText;
        private Text _roadToolButtonText;
        private Text _buildTitleText;

        /// <summary>
        /// 0 means no building is selected; the panel and smoke selectors clear it to 0.
        /// </summary>
        private int _selectedBuildingId;

        /// <summary>
        /// 0 means no hero camp is selected, the same convention as the building id.
        /// </summary>
        private int _selectedHeroCampId;

        private BuildingKind _selectedBuildKind;

        private BuildCategory _selectedBuildCategory = BuildCategory.Houses;

        private PlacementMode _placementMode;

        private int _knownUnlockedBuildMask;

        private int _newUnlockedBuildMask;

        private bool _unlockTrackerInitialized;

        private bool _hasBuildSelection;

        private Int2 _hoverGrid;

        private bool _hasHoverGrid;

        private bool _hoverGridValid;

        private bool _lastTutorialStuckRefresh;

        private bool _lastRoadToolRefresh;

        private bool _tradePanelExpanded;

        private bool _victoryDismissed;

        private bool _victoryPauseApplied;

        private bool _heroCameraMode;

        private bool _npcCameraMode;

        private int _npcFocusCitizenId;

        private bool _mainMenuVisible;

        private bool _pauseStateBeforeMainMenu;

        private bool _economyPanelVisible;

        private bool _worldMapPanelVisible;

        private bool _alliancePanelVisible;

        private bool _earthPanelVisible;

        private EarthMapLayer _earthMapLayer;

        private bool _highStakesOptInConfirmArmed;

        private float _highStakesOptInConfirmUntil;

        private GameObject _buildPreview;

        private GameObject _overlayRoot;

        private GameObject _roadPreview;

        private Material _previewValidMaterial;

        private Material _previewInvalidMaterial;

        private Material _waterOverlayMaterial;

        private Material _waterPreviewMaterial;

        private Material _waterCoveredMaterial;

        private Material _waterMissingMaterial;

        private Material _roadConnectedMaterial;

        private Material _roadDisconnectedMaterial;

        private Material _roadGhostMaterial;

        private Material _tradeArteryOverlayMaterial;

        /// <summary>
        /// Text of the short-lived notice, set through SetTransientMessage together with a lifetime
        /// in seconds, for example 2.4 when observation mode ends.
        /// </summary>
        private string _transientMessage;

        private int _lastObservedEraIndex;

        private float _eraBannerUntil;

        private string _activeAlarmTitle;

        private string _activeAlarmDetail;

        private int _activeAlarmBuildingId;

        private bool _activeAlarmHasTargetTile;

        private Int2 _activeAlarmTargetTile;

        private float _transientMessageUntil;

        private bool _tradeArteryConnectionStateInitialized;

        private bool _lastTradeArteryConnected;

        /// <summary>
        /// Unscaled time of the next full HUD refresh. It starts at 0, so the first Update that has
        /// a world refreshes at once.
        /// </summary>
        private float _nextRefreshTime;

        /// <summary>
        /// Zeroing it, as the smoke overlay setters do, puts it at or before any clock reading.
        /// </summary>
        private float _nextOverlayRefreshTime;

        private bool _waterOverlayEnabled;

        private bool _roadOverlayEnabled;

        private bool _hasRoadStartGrid;

        /// <summary>
        /// Start tile of the road being drawn. It is only meaningful while _hasRoadStartGrid is
        /// set; the path runs from here to the hover tile.
        /// </summary>
        private Int2 _roadStartGrid;

        private bool _hasSmokePreviewGrid;

        /// <summary>
        /// Fixed tile for the build preview in smoke scenarios, used instead of a pointer position.
        /// </summary>
        private Int2 _smokePreviewGrid;

        private TutorialDatabase _tutorial;

        private int _tutorialStepIndex;

        /// <summary>
        /// World tick at which the current tutorial step began. Moving it back makes the step look
        /// as though it has been pending for longer.
        /// </summary>
        private int _tutorialStepStartTick;

        private bool _tutorialStuck;

        private bool _mobilePlacementPreviewArmed;

        private Int2 _mobilePlacementPreviewGrid;

        private Rect _lastSafeArea;

        private Vector2Int _lastScreenSize;

        private void Awake()
        {
            // May be null if no bootstrap is attached; the HUD is still built, but the
            // world-driven parts stay idle.
            _bootstrap = GetComponent<RiseOfAgesBootstrap>();
            _tutorial = LoadTutorialDatabase();
            BuildCanvas();
            // Smoke screenshot runs start without the menu, and so without the pause below.
            _mainMenuVisible = !IsSmokeScreenshotMode();
            if (_mainMenuRoot != null)
            {
                _mainMenuRoot.gameObject.SetActive(_mainMenuVisible);
            }

            // The simulation stays paused for as long as the opening menu is shown.
            if (_mainMenuVisible && _bootstrap != null)
            {
                _bootstrap.SetPaused(true);
            }
        }

        private void Update()
        {
            // Runs every frame, even before a world exists, along with the safe-area check.
            MobilePlatformTuner.EnsureApplied();
            UpdateSafeArea(false);

            // Without a world nothing else runs, neither input nor refresh.
            if (_bootstrap == null || _bootstrap.World == null)
            {
                return;
            }

            SimWorld world = _bootstrap.World;
            UpdateEraBanner(world);

            // Escape in hero or NPC camera mode is used up here. The return stops the Escape check
            // below from also opening the main menu in the same frame.
            if ((_heroCameraMode || _npcCameraMode) && UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                if (world.Possession.IsActive)
                {
                    _bootstrap.EnqueueCommand(SimCommand.ReleasePossession(0));
                }

                _heroCameraMode = false;
                _npcCameraMode = false;
                ApplyOverviewCamera();
                SetTransientMessage("Режим наблюдения выключен.", 2.4f);
                RefreshHud(world, true);
                return;
            }

            // Escape opens the menu only when no placement mode is active and nothing is picked to
            // build. Otherwise the key falls through to the handlers below in the same frame.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) &&
                !_mainMenuVisible &&
                _placementMode == PlacementMode.None &&
                !_hasBuildSelection)
            {
                OpenMainMenu();
                return;
            }

            // While the menu is up, only the menu is refreshed. Tutorial progress, world clicks,
            // previews and overlays all wait.
            if (_mainMenuVisible)
            {
                RefreshMainMenu();
                return;
            }

            UpdateUnlockedBuildingHighlights(world);
            AdvanceTutorial(world);
            HandleOverlayShortcuts();
            HandleWorldClick(world);
            HandleEarthGlobeShortcuts(world);
            HandleHeroCamera(world);
            HandleNpcCamera(world);
            UpdateBuildPreview(world);
            RefreshWorldOverlays(world);

            // Time.unscaledTime keeps advancing when Time.timeScale is zero, so the throttle keeps
            // working at any time scale. Example: a refresh at 5.00 s sets the next one to 5.12 s.
            if (Time.unscaledTime >= _nextRefreshTime)
            {
                _nextRefreshTime = Time.unscaledTime + 0.12f;
                RefreshHud(world, false);
            }
        }

        private void OnDestroy()
        {
            // The two canvases are created as parentless GameObjects, so destroying this
            // component's object would not remove them; they are destroyed here instead.
            DestroyBuildPreview();
            if (_canvasObject != null)
            {
                Destroy(_canvasObject);
                _canvasObject = null;
            }

            if (_eraBannerCanvasObject != null)
            {
                Destroy(_eraBannerCanvasObject);
                _eraBannerCanvasObject = null;
            }

            if (_overlayRoot != null)
            {
                Destroy(_overlayRoot);
                _overlayRoot = null;
            }
        }

        public void SelectBuildingForSmokeProof(int buildingId)
        {
            _selectedBuildingId = buildingId;
            _selectedHeroCampId = 0;
            CancelBuildSelection();
            // Setting the last-seen ids to -1 makes them differ from the new selection, so the
            // forced refresh rebuilds the card.
            _lastSelectedBuildingId = -1;
            _lastSelectedHeroCampId = -1;
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void SelectHeroCampForSmokeProof(int campId)
        {
            _selectedBuildingId = 0;
            _selectedHeroCampId = campId;
            CancelBuildSelection();
            _lastSelectedBuildingId = -1;
            _lastSelectedHeroCampId = -1;
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void SelectBuildKindForSmokeProof(BuildingKind kind, Int2 grid)
        {
            SelectBuildKind(kind);
            _hasSmokePreviewGrid = true;
            _smokePreviewGrid = grid;
            _hoverGrid = grid;
            _hasHoverGrid = true;
            // With no world the hover tile is marked invalid. Otherwise CanPlaceBuilding decides,
            // the same way the preview colour does.
            _hoverGridValid = _bootstrap != null && _bootstrap.World != null && _bootstrap.World.CanPlaceBuilding(kind, grid);
            EnsureBuildPreview();
            UpdateBuildPreviewTransform();
            // Casting -1 gives a category that no real value equals, so the next refresh rebuilds
            // the build cards.
            _lastBuiltCategory = (BuildCategory)(-1);
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }

            // Brings the era banner to the front of its own canvas and shows it, so it appears in
            // the same staged frame.
            if (_eraBannerRoot != null)
            {
                _eraBannerRoot.SetAsLastSibling();
                _eraBannerRoot.gameObject.SetActive(true);
            }

            // Forces the canvas layout to be rebuilt inside this call rather than at the end of
            // the frame.
            Canvas.ForceUpdateCanvases();
        }

        public void SelectBuildCategoryForSmokeProof(BuildingKind kind)
        {
            _selectedBuildCategory = GetBuildCategory(kind);
            _lastBuiltCategory = (BuildCategory)(-1);
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void ShowSmokeMessage(string message)
        {
            // The HUD first takes in the state the scenario built, so its own notices of it (a
            // tutorial step done, the artery connected) come before the caption, not over it.
            if (_bootstrap != null && _bootstrap.World != null)
            {
                // Like Update, the tutorial does not advance while the main menu is open.
                if (!_mainMenuVisible)
                {
                    AdvanceTutorial(_bootstrap.World);
                }

                RefreshHud(_bootstrap.World, true);
            }

            // Eight seconds keeps the caption visible across a capture; the second refresh puts it
            // on screen.
            SetTransientMessage(message, 8f);
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void CloseMainMenuForSmokeProof()
        {
            // Sets the saved pre-menu pause state to unpaused before closing, so leaving the menu
            // through this path keeps the game unpaused.
            _pauseStateBeforeMainMenu = false;
            CloseMainMenu();
        }

        public void SetHudVisibleForSmokeProof(bool visible)
        {
            if (_canvasObject != null)
            {
                _canvasObject.SetActive(visible);
            }

            if (_eraBannerCanvasObject != null)
            {
                _eraBannerCanvasObject.SetActive(visible);
            }

            if (_overlayRoot != null)
            {
                _overlayRoot.SetActive(visible);
            }
        }

        public void ShowEraBannerForSmokeProof(int eraIndex)
        {
            ShowEraBanner(eraIndex);
            _lastObservedEraIndex = eraIndex;
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void SelectUnitForSmokeProof(string unitId)
        {
            if (_bootstrap == null || _bootstrap.World == null)
            {
                return;
            }

            // Only a unit that the world reports as available becomes selected. An unknown id
            // leaves the current selection as it is, but the HUD still refreshes.
            if (_bootstrap.World.IsBattleUnitAvailable(unitId))
            {
                _selectedUnitId = unitId;
            }

            RefreshHud(_bootstrap.World, true);
        }

        public void SetWaterOverlayForSmokeProof(bool enabled)
        {
            _waterOverlayEnabled = enabled;
            _nextOverlayRefreshTime = 0f;
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshWorldOverlays(_bootstrap.World);
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void SetRoadOverlayForSmokeProof(bool enabled)
        {
            _roadOverlayEnabled = enabled;
            _nextOverlayRefreshTime = 0f;
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshWorldOverlays(_bootstrap.World);
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void SelectRoadToolForSmokeProof(Int2 start, Int2 hover)
        {
            SelectRoadTool();
            _roadStartGrid = start;
            _hasRoadStartGrid = true;
            _hoverGrid = hover;
            _hasHoverGrid = true;
            if (_bootstrap != null && _bootstrap.World != null)
            {
                // Validity is checked along the whole path from start to hover, not only at the
                // hover tile.
                _hoverGridValid = CanPlaceRoadPath(_bootstrap.World, start, hover);
                UpdateRoadPreview(_bootstrap.World);
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void ForceTutorialStepForSmokeProof(string id, bool showImmediateHint)
        {
            if (_tutorial == null || _tutorial.steps == null)
            {
                return;
            }

            // Step ids are matched without regard to case, and the first match wins. An id that
            // matches no step changes nothing and triggers no refresh.
            for (int index = 0; index < _tutorial.steps.Length; index++)
            {
                if (string.Equals(_tutorial.steps[index].id, id, StringComparison.OrdinalIgnoreCase))
                {
                    _tutorialStepIndex = index;
                    int currentTick = _bootstrap != null && _bootstrap.World != null ? _bootstrap.World.Tick : 0;
                    // To show the hint at once, the start tick is moved back past the stuck
                    // threshold. Example: at tick 500 with stuckAfterTicks 300, the start becomes
                    // 199, so 301 ticks have passed. A threshold of 0 or less counts as 1.
                    _tutorialStepStartTick = showImmediateHint
                        ? currentTick - Mathf.Max(1, _tutorial.steps[index].stuckAfterTicks) - 1
                        : currentTick;
                    _tutorialStuck = showImmediateHint;
                    // -1 makes the next refresh rebuild the tutorial's build highlights.
                    _lastTutorialBuildRefreshIndex = -1;
                    if (_bootstrap != null && _bootstrap.World != null)
                    {
                        RefreshHud(_bootstrap.World, true);
                    }

                    return;
                }
            }
        }

        public void RefreshNowForSmokeProof()
        {
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void ShowTradePanelForSmokeProof()
        {
            // Opening the trade panel closes the world map, alliance, earth and economy panels;
            // the economy and world-map openers below likewise close the others.
            _tradePanelExpanded = true;
            _worldMapPanelVisible = false;
            _alliancePanelVisible = false;
            _earthPanelVisible = false;
            _economyPanelVisible = false;
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void ShowEconomyPanelForSmokeProof()
        {
            _economyPanelVisible = true;
            _worldMapPanelVisible = false;
            _alliancePanelVisible = false;
            _earthPanelVisible = false;
            // The economy view also clears the building and camp selections and any pending build
            // choice, so no card sits over it.
            _selectedBuildingId = 0;
            _selectedHeroCampId = 0;
            CancelBuildSelection();
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void ShowWorldMapForSmokeProof()
        {
            // Starts the map unfiltered, and also drops the road tool along with the other
            // selections.
            _worldMapNodeFilter = string.Empty;
            _worldMapPanelVisible = true;
            _alliancePanelVisible = false;
            _earthPanelVisible = false;
            _economyPanelVisible = false;
            _selectedBuildingId = 0;
            _selectedHeroCampId = 0;
            CancelBuildSelection();
            CancelRoadTool();
            if (_bootstrap != null && _bootstrap.World != null)
            {
                RefreshHud(_bootstrap.World, true);
            }
        }

        public void OpenMainMenuForSmokeProof()
        {
            OpenMainMenu();
            RefreshMainMenu();
        }

        public void FocusFirstAlarmForSmokeProof()
        {
            if (_bootstrap == null || _bootstrap.World == null)
            {
                return;
            }

            // Alarms are taken in the order BuildAlarms returns them, and the first one is
            // focused. With no alarms, only the refresh happens.
            List<HudAlarm> alarms = BuildAlarms(_bootstrap.World);
            if (alarms.Count > 0)
            {
                FocusAlarm(_bootstrap.World, alarms[0]);
            }

            RefreshHud(_bootstrap.World, true);
        }

        public void EnableHeroCameraForSmokeProof()
        {
            // Toggles only when the mode is off, so calling this twice never switches it back off.
            if (!_heroCameraMode)
            {
                ToggleHeroCamera();
            }
        }

        public void EnableNpcCameraForSmokeProof()
        {
            if (!_npcCameraMode)
            {
                ToggleNpcCamera();
            }
        }

        private void BuildCanvas()
        {
            // An EventSystem is needed for the buttons on these canvases to receive clicks.
            EnsureEventSystem();
            MobilePlatformTuner.EnsureApplied();

            _font = LoadFont();
            _canvasObject = new GameObject(HudRootName);
            _canvas = _canvasObject.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Order 100 puts the HUD above lower overlays, but below the era-banner canvas at
            // 10000.
            _canvas.sortingOrder = 100;
            _canvasObject.AddComponent<GraphicRaycaster>();

            CanvasScaler scaler = _canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = GetCanvasReferenceResolution();
            // A value of 0.5 weights width and height equally when the canvas scales away from the
            // reference resolution.
            scaler.matchWidthOrHeight = 0.5f;

            _safeAreaRoot = new GameObject("SafeArea").AddComponent<RectTransform>();
            _safeAreaRoot.SetParent(_canvas.transform, false);
            // The safe-area root is sized before any panel is created under the canvas.
            UpdateSafeArea(true);

            CreateTopBar();
            CreateRaidPanel();
            CreateTutorialPanel();
            CreateAlarmPanel();
            CreatePossessionPanel();
            CreateEraPanel();
            CreateSingularityPanel();
            CreateTradePanel();
            CreateWorldMapPanel();
            CreateEconomyPanel();
            CreateBuildPanel();
            CreateBuildingCard();
            CreateEraBanner();
            CreateMainMenu();
            CreateVictoryPanel();
        }

        private void CreateEraBanner()
        {
            _eraBannerCanvasObject = new GameObject("RiseOfAgesEraBannerCanvas");
            Canvas canvas = _eraBannerCanvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // overrideSorting with order 10000 keeps the banner above the main HUD canvas and its
            // menus.
            canvas.overrideSorting = true;
            canvas.sortingOrder = 10000;
            _eraBannerCanvasObject.AddComponent<GraphicRaycaster>();

            CanvasScaler scaler = _eraBannerCanvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = GetCanvasReferenceResolution();
            scaler.matchWidthOrHeight = 0.5f;

            _eraBannerRoot = CreatePanel("EraBanner", _eraBannerCanvasObject.transform, new Color(0.08f, 0.07f, 0.045f, 0.96f));
            // Centred on the screen, raised 128 reference units, and sized 640 by 168 in reference
            // pixels, scaled by the CanvasScaler set just above.
            SetAnchor(_eraBannerRoot, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 128f), new Vector2(640f, 168f));
            VerticalLayoutGroup layout = _eraBannerRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(22, 22, 18, 18);
            layout.spacing = 7f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            _eraBannerTitleText = CreateText("EraBannerTitle", _eraBannerRoot, string.Empty, 28, FontStyle.Bold, TextAnchor.MiddleCenter, AccentColor);
            _eraBannerDetailText = CreateText("EraBannerDetail", _eraBannerRoot, string.Empty, 15, FontStyle.Bold, TextAnchor.MiddleCenter, TextColor);
            // Starts hidden; ShowEraBanner and the era tracking in Update bring it up.
            _eraBannerRoot.gameObject.SetActive(false);
        }
    }
}
