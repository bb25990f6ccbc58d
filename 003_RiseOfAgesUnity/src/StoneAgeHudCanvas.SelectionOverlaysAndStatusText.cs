/*
 * Turns pointer input into world and grid picks, switches between building placement, road
 * placement and plain selection, draws flat tile-plate overlays for water coverage and road
 * connectivity, and formats the HUD's status strings. Picking goes through raycasts from the main
 * camera, and the selection and placement methods then set shared fields such as the selected
 * building and hero camp ids, _placementMode and the overlay flags. RefreshWorldOverlays reads
 * those fields to rebuild all plates under one root object, and it is throttled by
 * _nextOverlayRefreshTime, which the toggles reset. Several formatters share the _builder buffer:
 * each clears it first and returns a new string, so a result stays valid after the next formatter
 * runs.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        /// <summary>
        /// Returns the grid cell under a screen point. It first raycasts against non-trigger
        /// colliders on all layers within 500 units, and falls back to the flat ground plane at y =
        /// 0. World x and z are divided by TileSize and rounded to the nearest integer, with halves
        /// going to the even neighbour. For example, with a tile size of 2, a hit at x = 5.2 gives
        /// 2.6, which becomes column 3.
        /// </summary>
        private bool TryGetScreenGrid(Vector2 screenPosition, out SimCore.Int2 grid)
        {
            // Out parameters must be assigned before the early returns below.
            grid = default;
            Camera camera = Camera.main;
            // Camera.main is null when no enabled camera is tagged MainCamera, so there is nothing
            // to pick with.
            if (camera == null)
            {
                return false;
            }

            Ray ray = camera.ScreenPointToRay(screenPosition);
            Vector3 point;
            if (Physics.Raycast(ray, out RaycastHit raycastHit, 500f, ~0, QueryTriggerInteraction.Ignore))
            {
                point = raycastHit.point;
            }
            else
            {
                // The fallback lets a pick land on empty ground even where no collider exists.
                Plane plane = new Plane(Vector3.up, Vector3.zero);
                // Plane.Raycast fails when the ray is parallel to the ground or points away from
                // it, for example when the camera looks above the horizon.
                if (!plane.Raycast(ray, out float enter))
                {
                    return false;
                }

                point = ray.GetPoint(enter);
            }

            grid = new SimCore.Int2(
                Mathf.RoundToInt(point.x / TileSize),
                Mathf.RoundToInt(point.z / TileSize));
            return true;
        }

        /// <summary>
        /// Reports a world click or tap that is not on UI, and sets isTouch to tell the caller
        /// which kind it was. Touches take priority, and a tap counts on release (phase Ended), not
        /// on contact. A mouse click counts on the press frame of the left button.
        /// </summary>
        private bool TryGetWorldPointerDown(out Vector2 screenPosition, out bool isTouch)
        {
            screenPosition = default;
            isTouch = false;
            if (Input.touchCount > 0)
            {
                // The first finger that lifted this frame away from UI wins, and any others that
                // lifted in the same frame are ignored.
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    if (touch.phase == TouchPhase.Ended && !IsTouchOverUi(touch.fingerId))
                    {
                        screenPosition = touch.position;
                        isTouch = true;
                        return true;
                    }
                }

                // While any touch is active, the mouse branch is skipped entirely, so a frame with
                // touches never also yields a mouse click.
                return false;
            }

            if (!Input.GetMouseButtonDown(0) || IsPointerOverUi())
            {
                return false;
            }

            screenPosition = Input.mousePosition;
            return true;
        }

        /// <summary>
        /// Convenience overload that picks at the current mouse position.
        /// </summary>
        private void TrySelectBuilding()
        {
            TrySelectBuilding(Input.mousePosition);
        }

        /// <summary>
        /// Resolves what a click hit, in priority order: hero camp, then world neighbour, then city
        /// building. Unlike grid picking, this raycast also includes trigger colliders. Components
        /// are looked up in the hit collider's parents, so a child mesh of a view still selects it.
        /// </summary>
        private void TrySelectBuilding(Vector2 screenPosition)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }

            Ray ray = camera.ScreenPointToRay(screenPosition);
            if (Physics.Raycast(ray, out RaycastHit hit, 500f, ~0, QueryTriggerInteraction.Collide))
            {
                HeroCampView heroCamp = hit.collider.GetComponentInParent<HeroCampView>();
                if (heroCamp != null)
                {
                    // A hero camp and a building are never selected together; picking one zeroes
                    // the other.
                    _selectedHeroCampId = heroCamp.CampId;
                    _selectedBuildingId = 0;
                    _lastSelectedBuildingId = -1;
                    _lastSelectedHeroCampId = -1;
                    return;
                }

                // A neighbour is not kept as a selection. Instead, only the world map panel is
                // shown, a three-second message appears, and the HUD refreshes immediately.
                WorldNeighborView worldNeighbor = hit.collider.GetComponentInParent<WorldNeighborView>();
                if (worldNeighbor != null)
                {
                    _selectedBuildingId = 0;
                    _selectedHeroCampId = 0;
                    _economyPanelVisible = false;
                    _worldMapPanelVisible = true;
                    _alliancePanelVisible = false;
                    _earthPanelVisible = false;
                    SetTransientMessage("Открыта карточка соседа: " + worldNeighbor.DisplayName, 3f);
                    RefreshHud(_bootstrap.World, true);
                    return;
                }

                // Any other collider, such as terrain, leaves _selectedBuildingId at 0, so
                // clicking empty ground deselects.
                CityBuildingView buildingView = hit.collider.GetComponentInParent<CityBuildingView>();
                _selectedBuildingId = buildingView != null ? buildingView.BuildingId : 0;
                _selectedHeroCampId = 0;
                _lastSelectedBuildingId = -1;
                _lastSelectedHeroCampId = -1;
                return;
            }

            // A miss clears both selections, the same as clicking terrain.
            _selectedBuildingId = 0;
            _selectedHeroCampId = 0;
            _lastSelectedBuildingId = -1;
            _lastSelectedHeroCampId = -1;
        }

        /// <summary>
        /// Enters building placement for one kind. It clears the current selection, the road start
        /// and any pending mobile preview, and creates the ghost preview if needed.
        /// </summary>
        private void SelectBuildKind(SimCore.BuildingKind kind)
        {
            _selectedBuildKind = kind;
            _selectedBuildCategory = GetBuildCategory(kind);
            _selectedBuildingId = 0;
            _selectedHeroCampId = 0;
            _hasBuildSelection = true;
            _placementMode = PlacementMode.Building;
            _hasRoadStartGrid = false;
            _hasSmokePreviewGrid = false;
            _mobilePlacementPreviewArmed = false;
            ClearNewForKind(kind);
            // Choosing a well switches the water overlay flag on. CancelBuildSelection does not
            // switch it off, so the overlay stays visible after placement ends until it is
            // toggled.
            if (kind == SimCore.BuildingKind.Well)
            {
                _waterOverlayEnabled = true;
            }
            EnsureBuildPreview();
            // -1 cast to the enum is stored here, as in the cancel and road-tool methods.
            _lastBuiltCategory = (BuildCategory)(-1);
        }

        /// <summary>
        /// Leaves building placement. The mode is reset only when it is Building, so an active road
        /// tool is not switched off by this call.
        /// </summary>
        private void CancelBuildSelection()
        {
            _hasBuildSelection = false;
            _hasHoverGrid = false;
            _hasSmokePreviewGrid = false;
            _mobilePlacementPreviewArmed = false;
            if (_placementMode == PlacementMode.Building)
            {
                _placementMode = PlacementMode.None;
            }
            DestroyBuildPreview();
            _lastBuiltCategory = (BuildCategory)(-1);
        }

        /// <summary>
        /// Switches to road placement. A road is entered as two clicks, start then end, so any
        /// stored start is cleared. The building ghost is destroyed and the road ghost is created.
        /// The road overlay flag is forced on.
        /// </summary>
        private void SelectRoadTool()
        {
            _placementMode = PlacementMode.Road;
            _hasBuildSelection = false;
            _hasSmokePreviewGrid = false;
            _mobilePlacementPreviewArmed = false;
            _selectedBuildingId = 0;
            _selectedBuildCategory = BuildCategory.Logistics;
            _roadOverlayEnabled = true;
            _hasRoadStartGrid = false;
            DestroyBuildPreview();
            EnsureRoadPreview();
            SetTransientMessage("Инструмент дороги: выбери начало, затем конец.", 4f);
            _lastBuiltCategory = (BuildCategory)(-1);
        }

        /// <summary>
        /// Leaves road mode. The road preview is only deactivated, not destroyed, so
        /// EnsureRoadPreview can reuse the same object later.
        /// </summary>
        private void CancelRoadTool()
        {
            if (_placementMode == PlacementMode.Road)
            {
                _placementMode = PlacementMode.None;
            }
            _hasRoadStartGrid = false;
            if (_roadPreview != null)
            {
                _roadPreview.SetActive(false);
            }
            _lastBuiltCategory = (BuildCategory)(-1);
        }

        /// <summary>
        /// Creates the valid and invalid preview materials together on first use, then creates the
        /// ghost cube once. Later calls return early while the ghost exists.
        /// </summary>
        private void EnsureBuildPreview()
        {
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
            // The collider is removed so the picking raycasts in this class cannot hit the ghost
            // itself. Destroy takes effect at the end of the frame.
            Collider collider = _buildPreview.GetComponent<Collider>();
            if (collider != null)
            {
                Destroy(collider);
            }
        }

        /// <summary>
        /// Destroy is deferred by Unity, so the field is nulled at once and the next
        /// EnsureBuildPreview builds a fresh cube instead of reusing a dying one.
        /// </summary>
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
        /// Makes sure the overlay materials exist first, then creates the road ghost cube once,
        /// without a collider, for the same reason as the build ghost.
        /// </summary>
        private void EnsureRoadPreview()
        {
            EnsureOverlayMaterials();
            if (_roadPreview != null)
            {
                return;
            }

            _roadPreview = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _roadPreview.name = "RoadPreview";
            Collider collider = _roadPreview.GetComponent<Collider>();
            if (collider != null)
            {
                Destroy(collider);
            }
        }

        /// <summary>
        /// Resetting _nextOverlayRefreshTime to 0 lets the next RefreshWorldOverlays call redraw
        /// straight away instead of waiting out the throttle.
        /// </summary>
        private void ToggleWaterOverlay()
        {
            _waterOverlayEnabled = !_waterOverlayEnabled;
            _nextOverlayRefreshTime = 0f;
            RefreshHud(_bootstrap.World, true);
        }

        private void ToggleRoadOverlay()
        {
            _roadOverlayEnabled = !_roadOverlayEnabled;
            _nextOverlayRefreshTime = 0f;
            RefreshHud(_bootstrap.World, true);
        }

        /// <summary>
        /// GetKeyDown is true only on the frame the key is pressed, so holding V or R toggles once.
        /// </summary>
        private void HandleOverlayShortcuts()
        {
            if (Input.GetKeyDown(KeyCode.V))
            {
                ToggleWaterOverlay();
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                ToggleRoadOverlay();
            }
        }

        /// <summary>
        /// Rebuilds every overlay plate from the current world state. Water appears when its flag
        /// is on or while a well is being placed, and roads appear when their flag is on or in road
        /// mode.
        /// </summary>
        private void RefreshWorldOverlays(SimCore.SimWorld world)
        {
            bool showWater = _waterOverlayEnabled || (_placementMode == PlacementMode.Building && _selectedBuildKind == SimCore.BuildingKind.Well);
            bool showRoads = _roadOverlayEnabled || _placementMode == PlacementMode.Road;
            // With nothing to show, plates are removed at once, outside the throttle, so switching
            // an overlay off is never delayed.
            if (!showWater && !showRoads)
            {
                ClearOverlayRoot();
                return;
            }

            // Redraws at most every 0.35 s of unscaled time, so the throttle also works while the
            // game is paused or time-scaled. For example, a redraw at 10.00 s blocks calls until
            // 10.35 s, and the old plates stay visible in between.
            if (Time.unscaledTime < _nextOverlayRefreshTime)
            {
                return;
            }

            _nextOverlayRefreshTime = Time.unscaledTime + 0.35f;
            EnsureOverlayRoot();
            ClearChildren(_overlayRoot.transform);
            // DrawTilePlate assigns these materials, and this pass may run before the road tool
            // has ever created them.
            EnsureOverlayMaterials();

            if (showWater)
            {
                DrawWaterOverlay(world);
            }

            if (showRoads)
            {
                DrawRoadOverlay(world);
            }
        }

        /// <summary>
        /// Draws each well's coverage disc, sampled every second tile at 0.88 of a tile. While a
        /// well is being placed and a grid cell is hovered, a preview disc of radius 25 is drawn
        /// there. Finally, a marker is placed under every building that needs water.
        /// </summary>
        private void DrawWaterOverlay(SimCore.SimWorld world)
        {
            SimCore.SimWaterCoverage[] coverages = world.GetWaterCoverages();
            for (int i = 0; i < coverages.Length; i++)
            {
                SimCore.SimWaterCoverage coverage = coverages[i];
                DrawCoverageTiles("WaterCoverage" + coverage.WellBuildingId, FindBuildingPosition(world, coverage.WellBuildingId), coverage.Radius, _waterOverlayMaterial, 2, 0.88f);
            }

            if (_placementMode == PlacementMode.Building && _selectedBuildKind == SimCore.BuildingKind.Well && _hasHoverGrid)
            {
                DrawCoverageTiles("WaterPreviewCoverage", _hoverGrid, 25, _waterPreviewMaterial, 2, 0.92f);
            }

            SimCore.SimBuildingReadModel[] buildings = world.GetBuildingReadModels();
            for (int i = 0; i < buildings.Length; i++)
            {
                SimCore.SimBuildingReadModel building = buildings[i];
                if (!building.NeedsWater)
                {
                    continue;
                }

                Material material = building.WaterCovered ? _waterCoveredMaterial : _waterMissingMaterial;
                // Uncovered buildings get a larger plate (1.58 against 1.22 tiles) raised slightly
                // higher (0.2 against 0.16), so a missing-water marker draws over a covered one.
                DrawTilePlate("WaterNeed_" + building.BuildingId, building.Position, material, building.WaterCovered ? 0.16f : 0.2f, building.WaterCovered ? 1.22f : 1.58f);
            }
        }

        /// <summary>
        /// Draws three layers at different heights so they don't z-fight: trade artery tiles at
        /// 0.15, road tiles at 0.1, coloured by network connection, and a status plate under each
        /// non-road building at 0.18.
        /// </summary>
        private void DrawRoadOverlay(SimCore.SimWorld world)
        {
            IReadOnlyList<SimCore.Int2> artery = world.TradeArteryTiles;
            for (int i = 0; i < artery.Count; i++)
            {
                DrawTilePlate("TradeArteryTile_" + i, artery[i], _tradeArteryOverlayMaterial, 0.15f, 1.56f);
            }

            IReadOnlyList<SimCore.Int2> tiles = world.RoadTiles;
            for (int i = 0; i < tiles.Count; i++)
            {
                DrawTilePlate("RoadTile_" + i, tiles[i], world.IsRoadConnectedTile(tiles[i]) ? _roadConnectedMaterial : _roadDisconnectedMaterial, 0.1f, 0.82f);
            }

            SimCore.SimBuildingReadModel[] buildings = world.GetBuildingReadModels();
            for (int i = 0; i < buildings.Length; i++)
            {
                SimCore.SimBuildingReadModel building = buildings[i];
                // Road buildings are skipped because their tiles were already drawn in the road
                // tile pass.
                if (building.Kind == SimCore.BuildingKind.Road)
                {
                    continue;
                }

                DrawTilePlate("RoadStatus_" + building.BuildingId, building.Position, building.RoadConnected ? _roadConnectedMaterial : _roadDisconnectedMaterial, 0.18f, 1.35f);
            }
        }

        /// <summary>
        /// Places plates on a Euclidean disc. The square around the center is walked in steps of
        /// stride, and points with dx² + dy² above radius² are dropped. For example, with radius 2
        /// and stride 2 around (0,0), the corners (±2,±2) give 8 &gt; 4, which leaves 5 plates. A
        /// radius of 0 gives only the center, and a negative radius draws nothing.
        /// </summary>
        private void DrawCoverageTiles(string name, SimCore.Int2 center, int radius, Material material, int stride, float size)
        {
            // A stride of zero or below is clamped to 1, because a zero step would never advance
            // the loops.
            int step = Mathf.Max(1, stride);
            int radiusSquared = radius * radius;
            for (int x = center.X - radius; x <= center.X + radius; x += step)
            {
                for (int y = center.Y - radius; y <= center.Y + radius; y += step)
                {
                    int dx = x - center.X;
                    int dy = y - center.Y;
                    if (dx * dx + dy * dy > radiusSquared)
                    {
                        continue;
                    }

                    DrawTilePlate(string.Format("{0}_{1}_{2}", name, x, y), new SimCore.Int2(x, y), material, 0.12f, size);
                }
            }
        }

        /// <summary>
        /// Creates one thin cube, 0.035 high and size tiles wide, lifted y above the tile's world
        /// position. It must be called only after EnsureOverlayRoot, because it parents the plate
        /// to _overlayRoot.
        /// </summary>
        private void DrawTilePlate(string name, SimCore.Int2 tile, Material material, float y, float size)
        {
            GameObject plate = GameObject.CreatePrimitive(PrimitiveType.Cube);
            plate.name = name;
            plate.transform.SetParent(_overlayRoot.transform, false);
            // The world position is set after parenting, so the root's own transform does not
            // offset the plate.
            plate.transform.position = CityBlockoutFactory.ToWorld(tile) + new Vector3(0f, y, 0f);
            plate.transform.localScale = new Vector3(TileSize * size, 0.035f, TileSize * size);
            Collider collider = plate.GetComponent<Collider>();
            if (collider != null)
            {
                // Removing the collider keeps overlay plates out of the picking raycasts.
                Destroy(collider);
            }
            Renderer renderer = plate.GetComponent<Renderer>();
            if (renderer != null)
            {
                // sharedMaterial makes all plates use the one cached material, instead of the
                // per-renderer copy that the material property would create.
                renderer.sharedMaterial = material;
            }
        }

        /// <summary>
        /// Creates the overlay parent object once, on first use.
        /// </summary>
        private void EnsureOverlayRoot()
        {
            if (_overlayRoot != null)
            {
                return;
            }

            _overlayRoot = new GameObject("RiseOfAgesWorldOverlays");
        }

        /// <summary>
        /// Removes the plates but keeps the root object for reuse.
        /// </summary>
        private void ClearOverlayRoot()
        {
            if (_overlayRoot == null)
            {
                return;
            }

            ClearChildren(_overlayRoot.transform);
        }

        private void EnsureOverlayMaterials()
        {
            // All eight materials are created together below, so checking one of them stands for
            // the whole set.
            if (_waterOverlayMaterial != null)
            {
                return;
            }

            _waterOverlayMaterial = CreatePreviewMaterial(new Color(0.22f, 0.56f, 0.96f, 0.18f));
            _waterPreviewMaterial = CreatePreviewMaterial(new Color(0.30f, 0.75f, 1f, 0.26f));
            _waterCoveredMaterial = CreatePreviewMaterial(new Color(0.18f, 0.72f, 1f, 0.46f));
            _waterMissingMaterial = CreatePreviewMaterial(new Color(1f, 0.20f, 0.12f, 0.72f));
            _roadConnectedMaterial = CreatePreviewMaterial(new Color(0.25f, 0.92f, 0.48f, 0.5f));
            _roadDisconnectedMaterial = CreatePreviewMaterial(new Color(1f, 0.28f, 0.2f, 0.52f));
            _roadGhostMaterial = CreatePreviewMaterial(new Color(0.92f, 0.72f, 0.34f, 0.45f));
            _tradeArteryOverlayMaterial = CreatePreviewMaterial(new Color(1f, 0.86f, 0.16f, 0.76f));
        }

        /// <summary>
        /// Picks a single raid line by priority. A battle from the last 1200 ticks comes first,
        /// then a raid summary from the last 900 ticks. If no raid is scheduled, the result is
        /// empty. Otherwise it gives a warning when the next raid is 1 to 700 ticks away, or a
        /// barracks hint before the first raid. For example, at tick 3000 with the next raid at
        /// 3500, the warning shows 500 ticks.
        /// </summary>
        private string BuildRaidMessage(SimCore.SimWorld world)
        {
            SimCore.SimBattleEvent latestBattle = GetRecentBattle(world);
            if (latestBattle != null && world.Tick - latestBattle.Tick <= 1200)
            {
                return FormatBattleEvent(world, latestBattle);
            }

            if (world.RaidCount > 0 && world.Tick - world.LastRaidTick <= 900)
            {
                return string.Format(
                    "Итог налета: {0} | потери налетчиков {1}, защитников {2} | добыча {3}, погибло {4}, повреждено {5}",
                    FormatBattleWinner(world.LastRaidWinner),
                    world.LastRaidAttackerLosses,
                    world.LastRaidDefenderLosses,
                    world.LastRaidLootedResources,
                    world.LastRaidKilledCitizens,
                    world.LastRaidDamagedBuildings);
            }

            // int.MaxValue in NextRaidTick means no raid is scheduled, so neither the warning nor
            // the hint applies.
            if (world.NextRaidTick == int.MaxValue)
            {
                return string.Empty;
            }

            int ticksUntilRaid = world.NextRaidTick - world.Tick;
            // A raid tick at or before the current tick gives zero or fewer ticks, so no warning
            // appears for it.
            if (ticksUntilRaid <= 700 && ticksUntilRaid > 0)
            {
                return string.Format("Предупреждение о налете: разведчики ждут врагов через {0} тиков. Построй казармы и обучи гарнизон.", ticksUntilRaid);
            }

            if (world.RaidCount == 0 && !HasBuilding(world, SimCore.BuildingKind.Barracks))
            {
                return "Подсказка: первый налет около тика 2400. Построй казармы заранее.";
            }

            return string.Empty;
        }

        /// <summary>
        /// Treats the last BattleEvents entry as the most recent battle, and returns null when the
        /// list is empty.
        /// </summary>
        private static SimCore.SimBattleEvent GetRecentBattle(SimCore.SimWorld world)
        {
            if (world.BattleEvents.Count <= 0)
            {
                return null;
            }

            return world.BattleEvents[world.BattleEvents.Count - 1];
        }

        /// <summary>
        /// Builds up to three lines in _builder. The first is a summary with the optional nation,
        /// winner, losses, fortification losses, hero experience and loot. The second lists each
        /// stage's losses separated by dots. The third is the previous battle when there is more
        /// than one.
        /// </summary>
        private string FormatBattleEvent(SimCore.SimWorld world, SimCore.SimBattleEvent battle)
        {
            _builder.Length = 0;
            _builder.Append(FormatBattleKind(battle.Kind));
            // An empty NationId means the battle is not tied to a nation, so that segment is left
            // out.
            if (battle.NationId.Length > 0)
            {
                _builder.Append(" · ");
                _builder.Append(FindNationName(world.Trade, battle.NationId));
            }

            _builder.Append(": ");
            _builder.Append(FormatBattleWinner(battle.Winner));
            _builder.Append(" | потери врага ");
            _builder.Append(battle.AttackerLosses);
            _builder.Append(", наши ");
            _builder.Append(battle.DefenderLosses);
            if (battle.FortificationLosses > 0)
            {
                _builder.Append(" | стены/башни сняли ");
                _builder.Append(battle.FortificationLosses);
            }

            if (battle.HeroParticipated)
            {
                _builder.Append(" | герой +");
                _builder.Append(battle.HeroExperienceGained);
                _builder.Append(" опыта");
            }

            if (battle.LootCoinsRaw > 0 || battle.LootResources > 0)
            {
                _builder.Append(" | добыча ");
                // Coin loot is stored as a raw fixed-point value, and it is wrapped in Fix and
                // floored for display.
                _builder.Append(new SimCore.Fix(battle.LootCoinsRaw).FloorToInt());
                _builder.Append(" мон., ");
                _builder.Append(battle.LootResources);
                _builder.Append(" ресурсов");
            }

            // When raw coin loot is zero or less, a damage clause is added whenever resources,
            // killed citizens or damaged buildings are positive.
            if (battle.LootCoinsRaw <= 0 && (battle.LootResources > 0 || battle.KilledCitizens > 0 || battle.DamagedBuildings > 0))
            {
                _builder.Append(" | ущерб: ресурсы ");
                _builder.Append(battle.LootResources);
                _builder.Append(", погибло ");
                _builder.Append(battle.KilledCitizens);
                _builder.Append(", повреждено ");
                _builder.Append(battle.DamagedBuildings);
            }

            _builder.Append('\n');
            for (int i = 0; i < battle.Stages.Length; i++)
            {
                if (i > 0)
                {
                    _builder.Append("  ·  ");
                }

                SimCore.BattleStageResult stage = battle.Stages[i];
                _builder.Append(FormatBattleStage(stage.StageId));
                _builder.Append(": враг -");
                _builder.Append(stage.AttackerLosses);
                _builder.Append(", наши -");
                _builder.Append(stage.DefenderLosses);
            }

            if (world.BattleEvents.Count > 1)
            {
                SimCore.SimBattleEvent previous = world.BattleEvents[Mathf.Max(0, world.BattleEvents.Count - 2)];
                _builder.Append("\nИстория: пред. ");
                _builder.Append(FormatBattleKind(previous.Kind));
                _builder.Append(" тик ");
                _builder.Append(previous.Tick);
                _builder.Append(" ");
                _builder.Append(FormatBattleWinner(previous.Winner));
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Lists queued training as unit, count and completion tick, comma-separated, or the
        /// fallback text when the queue is empty. It clears and reuses _builder.
        /// </summary>
        private string FormatTrainingJobs(SimCore.SimWorld world)
        {
            if (world.UnitTrainingJobs.Count == 0)
            {
                return "нет";
            }

            _builder.Length = 0;
            for (int i = 0; i < world.UnitTrainingJobs.Count; i++)
            {
                if (i > 0)
                {
                    _builder.Append(", ");
                }

                SimCore.SimUnitTrainingJob job = world.UnitTrainingJobs[i];
                _builder.Append(FormatUnit(job.UnitId));
                _builder.Append(" x");
                _builder.Append(job.Count);
                _builder.Append(" @");
                _builder.Append(job.CompletionTick);
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Lists expeditions as unit, count, target nation and ticks until return. Remaining time
        /// is clamped at 0, so an expedition past its return tick shows 0 rather than a negative
        /// number.
        /// </summary>
        private string FormatExpeditions(SimCore.SimWorld world)
        {
            if (world.Expeditions.Count == 0)
            {
                return "нет";
            }

            _builder.Length = 0;
            for (int i = 0; i < world.Expeditions.Count; i++)
            {
                SimCore.SimExpedition expedition = world.Expeditions[i];
                if (i > 0)
                {
                    _builder.Append(", ");
                }

                _builder.Append(FormatUnit(expedition.UnitId));
                _builder.Append(' ');
                _builder.Append(expedition.Count);
                _builder.Append(" к ");
                _builder.Append(FindNationName(world.Trade, expedition.NationId));
                _builder.Append(" (");
                _builder.Append(Mathf.Max(0, expedition.ReturnTick - world.Tick));
                _builder.Append("т)");
            }

            return _builder.ToString();
        }

        /// <summary>
        /// The hero can be sent only while the RPG layer is active, the hero is not recovering at
        /// the current tick, and the hero is not already away on the world map.
        /// </summary>
        private static bool CanSendHeroToWorld(SimCore.SimWorld world)
        {
            return world.IsHeroRpgActive && !world.Hero.IsRecovering(world.Tick) && !world.IsHeroAwayInWorld(world.Hero.Id);
        }

        /// <summary>
        /// Finds the first allied node, in node order, with relation of at least 65. The target
        /// node and the node with id "city" are skipped. Its estimated contribution is strength / 8
        /// with a floor of 2: strength 40 gives 5, and strength 10 gives 1, raised to 2.
        /// </summary>
        private static string GetJointAttackContribution(SimCore.SimWorld world, string targetNodeId)
        {
            SimCore.SimWorldMapReadModel map = world.WorldMap;
            for (int i = 0; i < map.Nodes.Length; i++)
            {
                SimCore.SimWorldNodeReadModel node = map.Nodes[i];
                if (string.Equals(node.Id, targetNodeId, System.StringComparison.Ordinal) || string.Equals(node.Id, "city", System.StringComparison.Ordinal))
                {
                    continue;
                }

                if (node.Status == SimCore.WorldRelationStatus.Alliance && node.Relation >= 65)
                {
                    return string.Format("{0}, ~{1}", node.DisplayName, UnityEngine.Mathf.Max(2, node.Strength / 8));
                }
            }

            return "нет";
        }

        /// <summary>
        /// EnsureSelectedUnitAvailable runs first, so the garrison count is read for whatever unit
        /// id it leaves selected. A launch also needs a connected trade artery.
        /// </summary>
        private bool CanLaunchWorldExpedition(SimCore.SimWorld world)
        {
            EnsureSelectedUnitAvailable(world);
            return world.IsTradeArteryConnected() && world.GetGarrisonCount(_selectedUnitId) > 0;
        }

        /// <summary>
        /// Returns the first route touching the node at either end. When none matches, it returns
        /// default, which callers must treat as not found.
        /// </summary>
        private static SimCore.SimWorldRouteReadModel FindWorldRoute(SimCore.SimWorldMapReadModel map, string nodeId)
        {
            for (int i = 0; i < map.Routes.Length; i++)
            {
                SimCore.SimWorldRouteReadModel route = map.Routes[i];
                if (string.Equals(route.ToNodeId, nodeId, System.StringComparison.Ordinal) || string.Equals(route.FromNodeId, nodeId, System.StringComparison.Ordinal))
                {
                    return route;
                }
            }

            return default;
        }

        /// <summary>
        /// Falls back to the raw id, or to a placeholder when the id is null or empty.
        /// </summary>
        private static string FindWorldNodeName(SimCore.SimWorldMapReadModel map, string nodeId)
        {
            for (int i = 0; i < map.Nodes.Length; i++)
            {
                if (string.Equals(map.Nodes[i].Id, nodeId, System.StringComparison.Ordinal))
                {
                    return map.Nodes[i].DisplayName;
                }
            }

            return string.IsNullOrEmpty(nodeId) ? "неизвестный узел" : nodeId;
        }

        /// <summary>
        /// Any status not listed, including future ones, falls through to the neutral label.
        /// </summary>
        private static string FormatWorldStatus(SimCore.WorldRelationStatus status)
        {
            switch (status)
            {
                case SimCore.WorldRelationStatus.Alliance:
                    return "союз";
                case SimCore.WorldRelationStatus.Embargo:
                    return "эмбарго";
                case SimCore.WorldRelationStatus.War:
                    return "война";
                default:
                    return "нейтрал";
            }
        }

        private static string FormatWorldDiplomacyAction(SimCore.WorldDiplomacyAction action)
        {
            switch (action)
            {
                case SimCore.WorldDiplomacyAction.ImproveRelation:
                    return "Улучшение отношений";
                case SimCore.WorldDiplomacyAction.Alliance:
                    return "Союз";
                case SimCore.WorldDiplomacyAction.Embargo:
                    return "Эмбарго";
                case SimCore.WorldDiplomacyAction.War:
                    return "Война";
                case SimCore.WorldDiplomacyAction.Peace:
                    return "Мир";
                default:
                    return "Дипломатия";
            }
        }

        private static string FormatWorldPoiKind(SimCore.WorldPoiKind kind)
        {
            switch (kind)
            {
                case SimCore.WorldPoiKind.Bandit:
                    return "разбойники";
                case SimCore.WorldPoiKind.Settlement:
                    return "поселение";
                default:
                    return "руины";
            }
        }

        /// <summary>
        /// Any stage not listed falls through to the generic in-transit label.
        /// </summary>
        private static string FormatWorldMissionStage(SimCore.WorldHeroMissionStage stage)
        {
            switch (stage)
            {
                case SimCore.WorldHeroMissionStage.TravelingToTarget:
                    return "идет к цели";
                case SimCore.WorldHeroMissionStage.Scouting:
                    return "разведывает";
                case SimCore.WorldHeroMissionStage.Returning:
                    return "возвращается";
                case SimCore.WorldHeroMissionStage.Recalled:
                    return "отозван";
                case SimCore.WorldHeroMissionStage.Completed:
                    return "завершено";
                default:
                    return "в пути";
            }
        }

        /// <summary>
        /// Uses its own local StringBuilder rather than _builder, because the method is static. It
        /// goes through UnitIds in order, skipping units that are not available in battle or have
        /// no garrison.
        /// </summary>
        private static string FormatGarrisonSummary(SimCore.SimWorld world)
        {
            StringBuilder builder = new StringBuilder(64);
            for (int i = 0; i < UnitIds.Length; i++)
            {
                if (!world.IsBattleUnitAvailable(UnitIds[i]))
                {
                    continue;
                }

                int count = world.GetGarrisonCount(UnitIds[i]);
                if (count <= 0)
                {
                    continue;
                }

                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }
                builder.Append(FormatUnit(UnitIds[i]));
                builder.Append(' ');
                builder.Append(count);
            }

            return builder.Length == 0 ? "нет" : builder.ToString();
        }

        /// <summary>
        /// Lists the building's positive amounts in InventoryResources order, and returns the
        /// empty-stock text when none are positive. It clears and reuses _builder.
        /// </summary>
        private string FormatInventory(SimCore.SimBuilding building)
        {
            _builder.Length = 0;
            for (int i = 0; i < InventoryResources.Length; i++)
            {
                SimCore.ResourceId resourceId = InventoryResources[i];
                int amount = building.Get(resourceId);
                if (amount <= 0)
                {
                    continue;
                }

                if (_builder.Length > 0)
                {
                    _builder.Append(", ");
                }

                _builder.Append(FormatResource(resourceId));
                _builder.Append(' ');
                _builder.Append(amount);
            }

            return _builder.Length == 0 ? "пусто" : _builder.ToString();
        }

        /// <summary>
        /// For a valid hovered cell, shows the coordinates and the floored build cost of the
        /// selected kind. For an invalid one, shows the formatted reason from the world's placement
        /// check.
        /// </summary>
        private string FormatHoverGrid(SimCore.SimWorld world)
        {
            if (!_hasHoverGrid)
            {
                return "нет клетки";
            }

            string validText = _hoverGridValid ? "готово" : "нельзя";
            return _hoverGridValid
                ? string.Format("{0} {1},{2}  цена {3}  |  к дороге можно вплотную", validText, _hoverGrid.X, _hoverGrid.Y, world.GetBuildCost(_selectedBuildKind).FloorToInt())
                : string.Format("{0} {1},{2}  |  {3}", validText, _hoverGrid.X, _hoverGrid.Y, FormatPlacementFailure(world.GetBuildingPlacementFailure(_selectedBuildKind, _hoverGrid)));
        }

        /// <summary>
        /// Before a start point is chosen, it checks a one-tile path from the hovered cell to
        /// itself. Afterwards, it checks the path from the stored start to the hovered cell.
        /// </summary>
        private string FormatRoadHover(SimCore.SimWorld world)
        {
            if (!_hasHoverGrid)
            {
                return "нет клетки";
            }

            SimCore.Int2 startGrid = _hasRoadStartGrid ? _roadStartGrid : _hoverGrid;
            string validText = CanPlaceRoadPath(world, startGrid, _hoverGrid) ? "готово" : "нельзя";
            return string.Format("{0} {1},{2}", validText, _hoverGrid.X, _hoverGrid.Y);
        }
    }
}
