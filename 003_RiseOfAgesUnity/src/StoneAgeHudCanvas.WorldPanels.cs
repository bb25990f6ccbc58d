/*
 * Builds and refreshes two HUD panels from the simulation: a tabbed world panel (neighbours map,
 * alliance, Earth globe) and a small body panel for the possessed hero or citizen, along with text
 * helpers for hero items. RefreshWorldPanels is the entry point and calls RefreshPossessionPanel
 * first. Each panel keeps a string key of everything it shows and is destroyed and rebuilt only
 * when that key changes or a forced refresh comes in. Buttons and hotkeys never touch the world
 * directly. They change view fields such as the tab flags, node filter, map layer, zoom, pan and
 * selection, or queue commands, and then call RefreshHud with force set so the new state is drawn
 * at once.
 */
using System;
using System.Text;
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.UI;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        /// <summary>
        /// Pixels a globe cell takes at zoom 1; the globe window is the panel's width by this height.
        /// </summary>
        private const float EarthCellPixels = 56f;
        private const float EarthGlobeHeight = 280f;
        /// <summary>
        /// Squares are culled against this half width and half the globe height, each reduced by
        /// half a cell, so a whole button stays inside the window.
        /// </summary>
        private const float EarthGlobeHalfWidth = 360f;
        /// <summary>
        /// Pixels the pan moves per arrow press; the pan itself has no limit, so squares can be
        /// scrolled fully out of view.
        /// </summary>
        private const float EarthPanStep = 48f;

        /// <summary>
        /// What the world panel and the body panel were last built from. They are rebuilt only when
        /// this changes or a refresh is forced, so their buttons live between throttled refreshes.
        /// </summary>
        private string _lastWorldPanelKey = string.Empty;
        private string _lastPossessionKey = string.Empty;

        /// <summary>
        /// The panel is centred on the screen at 760 by 640, lifted 10 pixels. Its vertical layout
        /// lets each Draw method just add rows in order. It starts hidden, and RefreshWorldPanels
        /// switches it on or off from the three tab flags.
        /// </summary>
        private void CreateWorldMapPanel()
        {
            _worldMapRoot = CreatePanel("WorldMapPanel", GetUiRoot(), PanelColor);
            SetAnchor(_worldMapRoot, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 10f), new Vector2(760f, 640f));
            VerticalLayoutGroup layout = _worldMapRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(14, 14, 10, 10);
            layout.spacing = 5f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            _worldMapRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Anchored at the bottom left, 12 by 222 pixels in, at 440 by 112. Unlike the world panel
        /// it is never hidden here, so the camera buttons are always reachable.
        /// </summary>
        private void CreatePossessionPanel()
        {
            _possessionRoot = CreatePanel("PossessionPanel", GetUiRoot(), PanelSoftColor);
            SetAnchor(_possessionRoot, Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(12f, 222f), new Vector2(440f, 112f));
            VerticalLayoutGroup layout = _possessionRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(10, 10, 6, 6);
            layout.spacing = 4f;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
        }

        /// <summary>
        /// Called from RefreshHud, so the world panels follow the world with the rest of the HUD.
        /// </summary>
        private void RefreshWorldPanels(SimWorld world, bool force)
        {
            // A missing world or a world panel that was never created skips both panels, the body
            // panel included.
            if (world == null || _worldMapRoot == null)
            {
                return;
            }

            // The body panel refreshes before the visibility check, so it keeps updating while
            // every world tab is closed.
            RefreshPossessionPanel(world, force);
            bool visible = _worldMapPanelVisible || _alliancePanelVisible || _earthPanelVisible;
            if (_worldMapRoot.gameObject.activeSelf != visible)
            {
                _worldMapRoot.gameObject.SetActive(visible);
            }

            if (!visible)
            {
                // Clearing the key means the next time the panel opens it always rebuilds, even if
                // nothing in the key has changed.
                _lastWorldPanelKey = string.Empty;
                return;
            }

            // Commands reach the world on its ticks, so the tick stands for every change the panel
            // shows; the rest is the panel's own view state.
            string key = $"{_worldMapPanelVisible}|{_alliancePanelVisible}|{world.Tick}|{_worldMapNodeFilter}|{_selectedUnitId}|{_earthMapLayer}|{_earthMapZoom}|{_earthMapPan.x},{_earthMapPan.y}|{_selectedEarthSquareId}|{_selectedEarthCountryId}";
            // The key has no Earth flag: once the panel is visible and the map and alliance flags
            // are both false, Earth is the only tab left. Because world.Tick is part of the key,
            // an open panel rebuilds on every new tick even without force.
            if (!force && key == _lastWorldPanelKey)
            {
                return;
            }

            _lastWorldPanelKey = key;
            // Every row is destroyed before redrawing. Any button created earlier is gone, and the
            // Draw methods below assume an empty root.
            ClearChildren(_worldMapRoot);
            DrawWorldPanelTabs(world);
            // The map comes first, so the top bar's map button shows it over an open alliance or
            // Earth tab.
            if (_worldMapPanelVisible)
            {
                DrawWorldMapContent(world);
            }
            else if (_alliancePanelVisible)
            {
                DrawAllianceContent(world);
            }
            else
            {
                DrawEarthContent(world);
            }
        }

        private void DrawWorldPanelTabs(SimWorld world)
        {
            RectTransform tabs = CreateLayoutPanel("WorldPanelTabs", _worldMapRoot, Color.clear);
            HorizontalLayoutGroup row = tabs.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = 6f;
            row.childForceExpandWidth = false;
            row.childForceExpandHeight = false;
            // The active colours copy the tab priority in RefreshWorldPanels: map wins over
            // alliance, and Earth is lit only when neither of the others is set.
            CreateButton("WorldTabMap", tabs, "Соседи", 120f, 30f, () => ShowWorldPanelTab(world, true, false, false), _worldMapPanelVisible ? ButtonActiveColor : ButtonColor, 13);
            CreateButton("WorldTabAlliance", tabs, "Альянс", 120f, 30f, () => ShowWorldPanelTab(world, false, true, false), !_worldMapPanelVisible && _alliancePanelVisible ? ButtonActiveColor : ButtonColor, 13);
            CreateButton("WorldTabEarth", tabs, "Земля", 120f, 30f, () => ShowWorldPanelTab(world, false, false, true), !_worldMapPanelVisible && !_alliancePanelVisible ? ButtonActiveColor : ButtonColor, 13);
            // Closing sets all three flags false, so RefreshWorldPanels hides the root and clears
            // its key.
            CreateButton("WorldTabClose", tabs, "Скрыть", 100f, 30f, () => ShowWorldPanelTab(world, false, false, false), ButtonColor, 13);
        }

        /// <summary>
        /// Sets the three tab flags exactly as given, which keeps at most one tab on when it is
        /// called from the tab row.
        /// </summary>
        private void ShowWorldPanelTab(SimWorld world, bool map, bool alliance, bool earth)
        {
            _worldMapPanelVisible = map;
            _alliancePanelVisible = alliance;
            _earthPanelVisible = earth;
            // Opening any world tab closes the economy panel. Closing the world panel leaves the
            // economy flag as it was.
            if (map || alliance || earth)
            {
                _economyPanelVisible = false;
            }

            // Force is needed because the key usually would not change until the next tick;
            // without it the click would show nothing until then.
            RefreshHud(world, true);
        }

        private void DrawWorldMapContent(SimWorld world)
        {
            // Counts built routes by adding one for each route whose Built flag is set. For
            // example, 5 routes with 2 built gives "2/5" in the summary.
            SimWorldMapReadModel map = world.WorldMap;
            int builtRoutes = 0;
            for (int i = 0; i < map.Routes.Length; i++)
            {
                builtRoutes += map.Routes[i].Built ? 1 : 0;
            }

            CreateText("WorldMapTitle", _worldMapRoot, "Карта мира", 20, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            // Has to run before the summary line, which reads _selectedUnitId to name the unit and
            // its garrison count.
            EnsureSelectedUnitAvailable(world);
            CreateText("WorldMapSummary", _worldMapRoot, $"Соседей {map.Nodes.Length}  |  дорог построено {builtRoutes}/{map.Routes.Length}  |  отряд {FormatUnit(_selectedUnitId)}: в гарнизоне {world.GetGarrisonCount(_selectedUnitId)}", 12, FontStyle.Bold, TextAnchor.MiddleLeft, MutedTextColor);
            if (map.Nodes.Length == 0)
            {
                CreateText("WorldMapEmpty", _worldMapRoot, "Соседи ещё не открыты: земли за трактом откроются с ростом города.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, WarningColor);
            }

            // A node picked here narrows the cards to it, the same filter the smoke hook sets.
            RectTransform selector = CreateLayoutPanel("WorldNodeSelector", _worldMapRoot, Color.clear);
            // Four fixed columns of 174 by 28 pixel buttons. The "all" button takes the first
            // cell, so the node buttons wrap after the first three.
            GridLayoutGroup grid = selector.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(174f, 28f);
            grid.spacing = new Vector2(6f, 6f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 4;
            // An empty filter means every node card is shown; the "all" button is lit only in that
            // case.
            CreateButton("WorldNodeAll", selector, "Все соседи", 0f, 0f, () => SelectWorldNode(world, string.Empty), _worldMapNodeFilter.Length == 0 ? ButtonActiveColor : ButtonColor, 11);
            for (int i = 0; i < map.Nodes.Length; i++)
            {
                // Copying the id into a local created inside the loop gives each button's lambda
                // its own id. Reading map.Nodes[i] inside the lambda would use the shared loop
                // counter's value at click time instead.
                string nodeId = map.Nodes[i].Id;
                bool selected = string.Equals(nodeId, _worldMapNodeFilter, StringComparison.Ordinal);
                CreateButton("WorldNodeSelect" + nodeId, selector, map.Nodes[i].DisplayName, 0f, 0f, () => SelectWorldNode(world, nodeId), selected ? ButtonActiveColor : ButtonColor, 11);
            }

            for (int i = 0; i < map.Nodes.Length; i++)
            {
                // When the filter names an id that no node has, no card is drawn, but the selector
                // still shows every node to choose from.
                if (_worldMapNodeFilter.Length == 0 || string.Equals(map.Nodes[i].Id, _worldMapNodeFilter, StringComparison.Ordinal))
                {
                    DrawWorldNode(world, map, map.Nodes[i]);
                }
            }

            // A narrowed view shows only the node cards; places and hero missions appear only in
            // the unfiltered view.
            if (_worldMapNodeFilter.Length > 0)
            {
                return;
            }

            CreateText("WorldPoiTitle", _worldMapRoot, "Места для героя", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            for (int i = 0; i < map.Pois.Length; i++)
            {
                DrawWorldPoi(world, map.Pois[i]);
            }

            DrawWorldHeroMissions(world, map);
        }

        /// <summary>
        /// A null id is stored as empty, which means "all neighbours".
        /// </summary>
        private void SelectWorldNode(SimWorld world, string nodeId)
        {
            _worldMapNodeFilter = nodeId ?? string.Empty;
            RefreshHud(world, true);
        }

        /// <summary>
        /// The last few missions, newest last; one still on its way out can be called back.
        /// </summary>
        private void DrawWorldHeroMissions(SimWorld world, SimWorldMapReadModel map)
        {
            // The title changes wording only for an empty mission list; the loop below then draws
            // nothing.
            CreateText("WorldMissionTitle", _worldMapRoot, map.HeroMissions.Length == 0 ? "Герой в мире: походов не было" : "Герой в мире", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            // Starts four from the end, or at zero when there are fewer. With 10 missions, indices
            // 6 to 9 are drawn.
            for (int i = Math.Max(0, map.HeroMissions.Length - 4); i < map.HeroMissions.Length; i++)
            {
                SimWorldHeroMissionSnapshot mission = map.HeroMissions[i];
                // Missions aimed at a place look up the place list and others the node list. Both
                // lookups fall back to the raw id when no name is found.
                string target = mission.TargetIsPoi ? FindWorldPoiName(map, mission.TargetId) : FindWorldNodeName(map, mission.TargetId);
                // Only the outbound and exploring stages count as away. These rows get the warning
                // colour and a recall button; returning or finished missions do not.
                bool away = mission.Stage == WorldHeroMissionStage.TravelingOut || mission.Stage == WorldHeroMissionStage.Exploring;
                // Any unfinished stage shows its ReturnTick. A finished mission shows its loot,
                // with the item part added only when RewardItemId is not empty, or a no-loot line
                // when it failed.
                string result = mission.Stage != WorldHeroMissionStage.Complete
                    ? $", дома к тику {mission.ReturnTick}"
                    : mission.Success
                        ? $": +{mission.LootCoins} мон., {FormatResource(mission.RewardResource)} {mission.RewardAmount}{(mission.RewardItemId.Length > 0 ? ", " + FormatHeroItem(mission.RewardItemId) : string.Empty)}, +{mission.Experience} опыта"
                        : ": без добычи";
                RectTransform row = CreateLayoutPanel("WorldMission" + mission.Id, _worldMapRoot, Color.clear);
                HorizontalLayoutGroup layout = row.gameObject.AddComponent<HorizontalLayoutGroup>();
                layout.spacing = 8f;
                layout.childForceExpandWidth = true;
                layout.childForceExpandHeight = false;
                CreateText("WorldMissionText", row, $"Герой {mission.HeroId} → {target}: {FormatWorldMissionStage(mission.Stage)}{result}", 11, FontStyle.Bold, TextAnchor.MiddleLeft, away ? WarningColor : MutedTextColor);
                if (away)
                {
                    // The hero id is copied before the lambda is built, so the recall button
                    // queues the recall for the hero of this row.
                    int heroId = mission.HeroId;
                    CreateButton("RecallHero" + mission.Id, row, "Отозвать", 110f, 30f, () => QueueRecallHeroFromWorld(world, heroId), ButtonActiveColor, 11);
                }
            }
        }

        /// <summary>
        /// Linear search by ordinal id. The first match wins, and an unknown id is returned as its
        /// own name.
        /// </summary>
        private static string FindWorldPoiName(SimWorldMapReadModel map, string poiId)
        {
            for (int i = 0; i < map.Pois.Length; i++)
            {
                if (string.Equals(map.Pois[i].Id, poiId, StringComparison.Ordinal))
                {
                    return map.Pois[i].DisplayName;
                }
            }

            return poiId;
        }

        /// <summary>
        /// The alliance as the servers last synced it into the world; joining and leaving happen on
        /// the alliance server, so the panel only reads.
        /// </summary>
        private void DrawAllianceContent(SimWorld world)
        {
            // All values are read from world.Alliance as last synced; no button in this view
            // changes alliance state.
            SimAllianceReadModel alliance = world.Alliance;
            CreateText("AllianceTitle", _worldMapRoot, alliance.Active ? "Альянс «" + alliance.AllianceName + "»" : "Альянс", 20, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            if (!alliance.Active)
            {
                // The era hint reads AllianceApi.MinimumEra from the server library, so the text
                // follows that constant rather than a number written here.
                CreateText("AllianceNone", _worldMapRoot, $"Город не в альянсе. Альянс создаётся с эпохи {AllianceApi.MinimumEra} (сейчас эпоха {world.CurrentEraIndex}), вступают по коду приглашения; состав, роли и сезон приходят с сервера альянсов.", 13, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
            }
            else
            {
                // The member count adds one to Members.Length, while the roster below lists only
                // the entries in Members.
                CreateText("AllianceSummary", _worldMapRoot, $"Код {alliance.AllianceId}  |  ваша роль: {FormatAllianceRole(alliance.LocalRole)}  |  участников {alliance.Members.Length + 1}/{alliance.MemberLimit}  |  престиж {alliance.AlliancePrestige}", 13, FontStyle.Bold, TextAnchor.MiddleLeft, TextColor);
                // An empty season name falls back to a generic word. The ticks left are clamped at
                // zero, so a finished season shows 0 and never a negative count.
                CreateText("AllianceSeason", _worldMapRoot, $"{(alliance.SeasonName.Length > 0 ? alliance.SeasonName : "Сезон")}: место #{alliance.ClanRank}, ваш вклад {alliance.PlayerContribution}, до конца {Math.Max(0, alliance.SeasonEndTick - world.Tick)} т", 12, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
                CreateText("AllianceRosterTitle", _worldMapRoot, "Состав", 14, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
                for (int i = 0; i < alliance.Members.Length; i++)
                {
                    SimAllianceMemberReadModel member = alliance.Members[i];
                    CreateText("AllianceMember" + member.NodeId, _worldMapRoot, $"{member.DisplayName} — {FormatAllianceRole(member.Role)}, эпоха {member.EraIndex}, сила {member.PowerRating}, {(member.Online ? "в сети" : "не в сети")}, чекпойнт {member.CheckpointAgeTicks} т назад, вклад {member.SeasonContribution}", 12, FontStyle.Normal, TextAnchor.MiddleLeft, member.Online ? TextColor : MutedTextColor);
                }

                for (int i = 0; i < alliance.Contributions.Length; i++)
                {
                    SimJointWarContributionReadModel contribution = alliance.Contributions[i];
                    // The survivors count appears only once a contribution is resolved; until then
                    // the row says the troops are on the way.
                    CreateText("AllianceContribution" + i, _worldMapRoot, $"Совместная война {contribution.WarId}: {FormatUnit(contribution.UnitId)} {contribution.CommittedCount}{(contribution.Resolved ? ", вернулось " + contribution.Survivors : ", в пути")}", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
                }

                for (int i = 0; i < alliance.WarResults.Length; i++)
                {
                    SimJointWarResultReadModel war = alliance.WarResults[i];
                    // The target node's name comes from the world map, and an unknown node shows
                    // its id.
                    CreateText("AllianceWar" + i, _worldMapRoot, $"Итог {war.WarId} против {FindWorldNodeName(world.WorldMap, war.TargetNodeId)}: {FormatBattleWinner(war.Winner)}, выжило {war.Survivors}/{war.Contributed}, добыча {war.LootCoins}, {FormatResource(war.RewardResource)} {war.RewardAmount}, престиж +{war.Prestige}", 12, FontStyle.Normal, TextAnchor.MiddleLeft, TextColor);
                }
            }

            // The server status text comes from _bootstrap when there is one. When there is none,
            // or the text is empty, the line is left out.
            string server = _bootstrap != null ? _bootstrap.AllianceStatusText : string.Empty;
            if (!string.IsNullOrEmpty(server))
            {
                CreateText("AllianceServer", _worldMapRoot, "Сервер: " + server, 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            }

            // Only the last five alliance events are shown, in stored order.
            for (int i = Math.Max(0, alliance.Events.Length - 5); i < alliance.Events.Length; i++)
            {
                SimAllianceEventReadModel entry = alliance.Events[i];
                CreateText("AllianceEvent" + i, _worldMapRoot, $"т{entry.Tick} {entry.Title}: {entry.Detail}", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            }
        }

        /// <summary>
        /// The campaign the servers sync into the world, over the globe read from the Earth grid.
        /// </summary>
        private void DrawEarthContent(SimWorld world)
        {
            SimEarthReadModel earth = world.Earth;
            // The grid is loaded through LoadCached on every rebuild, and SelectEarthSquare goes
            // through the same call when looking up a square's country.
            EarthGeoGrid grid = EarthGeoGrid.LoadCached();
            CreateText("EarthTitle", _worldMapRoot, "Земля", 20, FontStyle.Bold, TextAnchor.MiddleLeft, AccentColor);
            // With an active campaign, the citizenship part shows the country name, capital and
            // voice weight, or a "none" word when CitizenshipCountryId is empty. Money totals are
            // raw values wrapped in Fix for display.
            CreateText("EarthStatus", _worldMapRoot, earth.Active
                ? $"Гражданство: {(earth.CitizenshipCountryId.Length > 0 ? $"{FindEarthCountryName(earth, grid, earth.CitizenshipCountryId)}, столица {earth.CapitalSquareId}, голос {earth.VoiceWeight}" : "нет")}  |  налог {earth.CountryTaxRatePercent}%, уплачено {FormatFix(new Fix(earth.CountryTaxPaidRaw))}  |  земля куплена на {FormatFix(new Fix(earth.LandPurchaseTotalRaw))}, возвращено {FormatFix(new Fix(earth.LandSaleReturnRaw))}, санкции {FormatFix(new Fix(earth.SanctionsPenaltyRaw))}"
                : $"Кампания Земли откроется после эпохи {earth.UnlockEra} (сейчас эпоха {world.CurrentEraIndex}); глобус уже показывает страны.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, earth.Active ? TextColor : WarningColor);
            // A grid that failed to load shows its error, or a default line when the error is
            // empty. The rest of the tab is still drawn, just with no squares or country buttons.
            if (!grid.IsLoaded)
            {
                CreateText("EarthGridError", _worldMapRoot, grid.Error.Length > 0 ? grid.Error : "Карта Земли пуста.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, WarningColor);
            }

            RectTransform controls = CreateLayoutPanel("EarthControls", _worldMapRoot, Color.clear);
            HorizontalLayoutGroup row = controls.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = 6f;
            row.childForceExpandWidth = false;
            row.childForceExpandHeight = false;
            // The three layer buttons and Tab in HandleEarthGlobeShortcuts all go through
            // SetEarthMapLayer.
            CreateButton("EarthLayerOwnership", controls, "Владения", 110f, 28f, () => SetEarthMapLayer(world, EarthMapLayer.Ownership), _earthMapLayer == EarthMapLayer.Ownership ? ButtonActiveColor : ButtonColor, 12);
            CreateButton("EarthLayerEconomy", controls, "Экономика стран", 130f, 28f, () => SetEarthMapLayer(world, EarthMapLayer.Economy), _earthMapLayer == EarthMapLayer.Economy ? ButtonActiveColor : ButtonColor, 12);
            CreateButton("EarthLayerWar", controls, "Войны", 100f, 28f, () => SetEarthMapLayer(world, EarthMapLayer.War), _earthMapLayer == EarthMapLayer.War ? ButtonActiveColor : ButtonColor, 12);
            // Zoom steps are 1.25 and 0.8, whose product is 1, so one step in and one step out
            // return to the same zoom unless the clamp stepped in.
            CreateButton("EarthZoomIn", controls, "Масштаб +", 100f, 28f, () => ZoomEarthMap(world, 1.25f), ButtonColor, 12);
            CreateButton("EarthZoomOut", controls, "Масштаб −", 100f, 28f, () => ZoomEarthMap(world, 0.8f), ButtonColor, 12);
            CreateText("EarthView", _worldMapRoot, $"Слой: {FormatEarthMapLayer(_earthMapLayer)}  |  масштаб x{_earthMapZoom:0.##}, сдвиг {_earthMapPan.x:0},{_earthMapPan.y:0}  |  Tab — слой, +/− — масштаб, стрелки — сдвиг", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            DrawEarthGlobe(world, earth, grid);

            RectTransform countries = CreateLayoutPanel("EarthCountries", _worldMapRoot, Color.clear);
            HorizontalLayoutGroup countryRow = countries.gameObject.AddComponent<HorizontalLayoutGroup>();
            countryRow.spacing = 6f;
            countryRow.childForceExpandWidth = false;
            countryRow.childForceExpandHeight = false;
            // One button per grid country in a single row. Choosing one clears the selected square
            // through SelectEarthCountry.
            for (int i = 0; i < grid.Countries.Length; i++)
            {
                string countryId = grid.Countries[i].Id;
                CreateButton("EarthCountry" + countryId, countries, grid.Countries[i].DisplayName, 130f, 28f, () => SelectEarthCountry(world, countryId), string.Equals(countryId, _selectedEarthCountryId, StringComparison.Ordinal) ? ButtonActiveColor : ButtonColor, 12);
            }

            DrawEarthSelection(earth, grid);
            // Only the last four Earth events are listed, below the selection details.
            for (int i = Math.Max(0, earth.Events.Length - 4); i < earth.Events.Length; i++)
            {
                SimEarthEventReadModel entry = earth.Events[i];
                CreateText("EarthEvent" + i, _worldMapRoot, $"т{entry.Tick} {FormatEarthEventKind(entry.Kind)}: {entry.Title}. {entry.Detail}", 11, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
            }
        }

        /// <summary>
        /// Squares are laid out by longitude and latitude around the grid's middle, scaled by the
        /// zoom and moved by the pan; those that fall outside the window are left out.
        /// </summary>
        private void DrawEarthGlobe(SimWorld world, SimEarthReadModel earth, EarthGeoGrid grid)
        {
            // A LayoutElement holds the window at EarthGlobeHeight inside the vertical layout.
            // Squares are placed by hand on middle anchors, so (0,0) is the window's centre.
            RectTransform globe = CreateLayoutPanel("EarthGlobe", _worldMapRoot, new Color(0.03f, 0.07f, 0.11f, 0.95f));
            LayoutElement size = globe.gameObject.AddComponent<LayoutElement>();
            size.minHeight = EarthGlobeHeight;
            size.preferredHeight = EarthGlobeHeight;
            float middleLon = 0f;
            float middleLat = 0f;
            for (int i = 0; i < grid.Squares.Length; i++)
            {
                // Each coordinate is divided by the count before it is added, which makes the sum
                // the mean longitude and latitude of all squares. An empty grid leaves both at
                // zero and the loop below draws nothing.
                middleLon += grid.Squares[i].Longitude / grid.Squares.Length;
                middleLat += grid.Squares[i].Latitude / grid.Squares.Length;
            }

            // Cell size in pixels. At zoom 1.5 it is 84, and buttons are cell minus 4, leaving a 4
            // pixel gap between neighbours.
            float cell = EarthCellPixels * _earthMapZoom;
            for (int i = 0; i < grid.Squares.Length; i++)
            {
                EarthGeoSquare square = grid.Squares[i];
                // The grid stores cell size in hundredths of a degree. For example, 500 becomes 5
                // degrees, so a square 10 degrees east of the middle at zoom 1 sits 2 cells, or
                // 112 pixels, right of centre before the pan.
                float degrees = square.CellDegreesTimes100 / 100f;
                Vector2 position = new Vector2((square.Longitude - middleLon) / degrees * cell + _earthMapPan.x, (square.Latitude - middleLat) / degrees * cell + _earthMapPan.y);
                // At zoom 1 with no pan, the limits are ±332 pixels across and ±112 up and down.
                // Squares on whole cells from the middle therefore fit 11 columns (±5 cells) and 5
                // rows (±2 cells, since 112 is not over the limit).
                if (Mathf.Abs(position.x) > EarthGlobeHalfWidth - cell * 0.5f || Mathf.Abs(position.y) > EarthGlobeHeight * 0.5f - cell * 0.5f)
                {
                    continue;
                }

                string squareId = square.Id;
                // The selected square takes the highlight colour on every layer; all other squares
                // are coloured by the current layer.
                Color color = string.Equals(squareId, _selectedEarthSquareId, StringComparison.Ordinal) ? ButtonNewColor : GetEarthSquareColor(earth, square);
                Button button = CreateButton("EarthSquare" + squareId, globe, squareId, 0f, 0f, () => SelectEarthSquare(world, squareId), color, 10);
                Vector2 middle = new Vector2(0.5f, 0.5f);
                // Anchor and pivot at the middle make the computed position an offset from the
                // globe's centre.
                SetAnchor((RectTransform)button.transform, middle, middle, middle, position, new Vector2(cell - 4f, cell - 4f));
            }
        }

        /// <summary>
        /// Picks one square's colour for the current layer. Any layer value other than Economy or
        /// War falls to the ownership colours.
        /// </summary>
        private Color GetEarthSquareColor(SimEarthReadModel earth, EarthGeoSquare square)
        {
            switch (_earthMapLayer)
            {
                case EarthMapLayer.Economy:
                    // Countries shade by their share of the largest economy the servers reported.
                    int largest = 0;
                    // Minus one marks a country the servers have not synced, and minus two marks
                    // one under embargo. Both are checked before the share is used.
                    int gdp = -1;
                    for (int i = 0; i < earth.Countries.Length; i++)
                    {
                        // The largest GDP is taken over every synced country, embargoed ones
                        // included, so a high embargoed economy still lowers the others' shading.
                        largest = Math.Max(largest, earth.Countries[i].GdpRaw);
                        if (string.Equals(earth.Countries[i].CountryId, square.CountryId, StringComparison.Ordinal))
                        {
                            gdp = earth.Countries[i].EmbargoActive ? -2 : earth.Countries[i].GdpRaw;
                        }
                    }

                    // Shares run from ButtonColor to ButtonActiveColor. With a largest GDP of 200
                    // and a country at 50, the colour is a quarter of the way; a largest of zero
                    // gives the plain button colour.
                    return gdp == -2 ? WarningColor : gdp < 0 ? ButtonDisabledColor : Color.Lerp(ButtonColor, ButtonActiveColor, largest > 0 ? (float)gdp / largest : 0f);
                // A square is red if any war record names it. Wars without a square never match
                // here.
                case EarthMapLayer.War:
                    for (int i = 0; i < earth.Wars.Length; i++)
                    {
                        if (string.Equals(earth.Wars[i].SquareId, square.Id, StringComparison.Ordinal))
                        {
                            return DangerColor;
                        }
                    }

                    return ButtonColor;
                default:
                    // An owned land on this square wins. Otherwise squares of the citizenship
                    // country are lit and all others are plain.
                    for (int i = 0; i < earth.Lands.Length; i++)
                    {
                        if (earth.Lands[i].Owned && string.Equals(earth.Lands[i].SquareId, square.Id, StringComparison.Ordinal))
                        {
                            return AccentColor;
                        }
                    }

                    return string.Equals(square.CountryId, earth.CitizenshipCountryId, StringComparison.Ordinal) ? ButtonActiveColor : ButtonColor;
            }
        }

        /// <summary>
        /// The selected square and its country, with what the current layer is about: land on
        /// ownership, the country's economy and votes, or the wars over its squares.
        /// </summary>
        private void DrawEarthSelection(SimEarthReadModel earth, EarthGeoGrid grid)
        {
            // The square card appears only when the selected square exists in the grid; an empty
            // or unknown id shows no card.
            if (grid.SquareById.TryGetValue(_selectedEarthSquareId, out EarthGeoSquare square))
            {
                CreateText("EarthSquareCard", _worldMapRoot, $"Квадрат {square.Id}: {FindEarthCountryName(earth, grid, square.CountryId)}  |  {square.Latitude:0.0}° ш., {square.Longitude:0.0}° д.  |  {(square.Coastal ? "побережье" : "суша")}  |  соседи {string.Join(", ", square.Neighbors)}", 13, FontStyle.Bold, TextAnchor.MiddleLeft, TextColor);
            }

            // Without a country there is nothing layer-specific to show, so the method stops after
            // the prompt.
            if (_selectedEarthCountryId.Length == 0)
            {
                CreateText("EarthPick", _worldMapRoot, "Выбери квадрат на глобусе или страну.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
                return;
            }

            // The name is resolved even for a country the servers have not synced, so the fallback
            // lines below can still name it.
            string countryName = FindEarthCountryName(earth, grid, _selectedEarthCountryId);
            // When the country is not found, it is left at its default and only the not-synced
            // text is used, so none of its fields are read.
            bool synced = TryFindEarthCountry(earth, _selectedEarthCountryId, out SimEarthCountryReadModel country);
            switch (_earthMapLayer)
            {
                case EarthMapLayer.Economy:
                    CreateText("EarthEconomy", _worldMapRoot, synced
                        ? $"{countryName}: ВВП {FormatFix(new Fix(country.GdpRaw))}, казна {FormatFix(new Fix(country.TreasuryRaw))}, налог {country.TaxRatePercent}%, торговый баланс {FormatFixSigned(new Fix(country.TradeBalanceRaw))}, военные расходы {FormatFix(new Fix(country.MilitarySpendingRaw))}{(country.EmbargoActive ? ", под эмбарго" : string.Empty)}"
                        : $"{countryName}: экономика страны ещё не пришла с сервера.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, synced ? TextColor : MutedTextColor);
                    for (int i = 0; i < earth.Proposals.Length; i++)
                    {
                        SimEarthProposalReadModel vote = earth.Proposals[i];
                        if (string.Equals(vote.SourceCountryId, _selectedEarthCountryId, StringComparison.Ordinal) || string.Equals(vote.TargetCountryId, _selectedEarthCountryId, StringComparison.Ordinal))
                        {
                            // A veto outranks everything else. An executed vote shows passed or
                            // rejected, and any other vote shows the tick its voting closes.
                            string outcome = vote.Vetoed ? "вето" : vote.Executed ? vote.Passed ? "принято" : "отклонено" : $"идёт до тика {vote.ClosesTick}";
                            CreateText("EarthVote" + i, _worldMapRoot, $"Голосование: {FormatEarthProposalKind(vote.Kind)} {FindEarthCountryName(earth, grid, vote.SourceCountryId)} → {FindEarthCountryName(earth, grid, vote.TargetCountryId)}: за {vote.YesWeight}, против {vote.NoWeight}, кворум {vote.QuorumWeight}, {outcome}", 12, FontStyle.Normal, TextAnchor.MiddleLeft, TextColor);
                        }
                    }

                    break;
                case EarthMapLayer.War:
                    // Counts the wars that involve the selected country, either as attacker or
                    // defender. When none are found, a single "no wars" line is shown.
                    int wars = 0;
                    for (int i = 0; i < earth.Wars.Length; i++)
                    {
                        SimEarthWarReadModel war = earth.Wars[i];
                        if (string.Equals(war.AttackerCountryId, _selectedEarthCountryId, StringComparison.Ordinal) || string.Equals(war.DefenderCountryId, _selectedEarthCountryId, StringComparison.Ordinal))
                        {
                            wars++;
                            // A war the countries voted for has no square: it gathers troops until a
                            // peace vote ends it; a battle over a square comes as its own record.
                            string sides = $"{FindEarthCountryName(earth, grid, war.AttackerCountryId)} → {FindEarthCountryName(earth, grid, war.DefenderCountryId)}";
                            CreateText("EarthWar" + i, _worldMapRoot, war.SquareId.Length == 0
                                ? $"Война: {sides}, {(war.Status == SimEarthWarStatus.Resolved ? "закончена миром" : "объявлена, войска собираются")}"
                                : $"Война за {war.SquareId}: {sides}, {FormatBattleWinner(war.Winner)}, силы {war.AttackerContribution}/{war.DefenderContribution}, потери {war.AttackerLosses}/{war.DefenderLosses}, компенсация {FormatFix(new Fix(war.CompensationRaw))}", 12, FontStyle.Normal, TextAnchor.MiddleLeft, WarningColor);
                        }
                    }

                    // Both declared wars and battles over squares count, so the "no wars" line
                    // appears only when the country has neither.
                    if (wars == 0)
                    {
                        CreateText("EarthNoWar", _worldMapRoot, countryName + ": войн за квадраты нет.", 12, FontStyle.Normal, TextAnchor.MiddleLeft, MutedTextColor);
                    }

                    break;
                default:
                    CreateText("EarthCountryLand", _worldMapRoot, synced
                        ? $"{countryName}: граждан {country.CitizenCount}, сила {country.TotalPower}, квадратов занято {country.OwnedSquares}, свободно {country.FreeSquares}, средняя цена {FormatFix(new Fix(country.AveragePriceRaw))}"
                        : $"{countryName}: данные страны ещё не пришли с сервера.", 12, FontStyle.Bold, TextAnchor.MiddleLeft, synced ? TextColor : MutedTextColor);
                    // Lists this country's land records, owned and sold alike. Sold plots show
                    // their last compensation in the muted colour.
                    for (int i = 0; i < earth.Lands.Length; i++)
                    {
                        SimEarthLandReadModel land = earth.Lands[i];
                        if (string.Equals(land.CountryId, _selectedEarthCountryId, StringComparison.Ordinal))
                        {
                            CreateText("EarthLand" + i, _worldMapRoot, land.Owned
                                ? $"Участок {land.SquareId}: ваш с тика {land.AcquiredTick}, куплен за {FormatFix(new Fix(land.PurchasePriceRaw))}"
                                : $"Участок {land.SquareId}: продан, возврат {FormatFix(new Fix(land.LastCompensationRaw))}", 12, FontStyle.Normal, TextAnchor.MiddleLeft, land.Owned ? AccentColor : MutedTextColor);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Linear search by ordinal id, and the first match wins. When nothing matches, the out
        /// value is the default and the result is false.
        /// </summary>
        private static bool TryFindEarthCountry(SimEarthReadModel earth, string countryId, out SimEarthCountryReadModel country)
        {
            for (int i = 0; i < earth.Countries.Length; i++)
            {
                if (string.Equals(earth.Countries[i].CountryId, countryId, StringComparison.Ordinal))
                {
                    country = earth.Countries[i];
                    return true;
                }
            }

            country = default;
            return false;
        }

        /// <summary>
        /// The grid's name first, then the name the servers synced, then the id itself.
        /// </summary>
        private static string FindEarthCountryName(SimEarthReadModel earth, EarthGeoGrid grid, string countryId)
        {
            // A null id is looked up as empty. A grid name that is empty does not count, so the
            // synced name or the id is used instead.
            if (grid.CountryById.TryGetValue(countryId ?? string.Empty, out EarthGeoCountry country) && country.DisplayName.Length > 0)
            {
                return country.DisplayName;
            }

            return TryFindEarthCountry(earth, countryId, out SimEarthCountryReadModel synced) && synced.DisplayName.Length > 0 ? synced.DisplayName : countryId;
        }

        private static string FormatEarthMapLayer(EarthMapLayer layer)
        {
            switch (layer)
            {
                case EarthMapLayer.Economy:
                    return "экономика стран";
                case EarthMapLayer.War:
                    return "войны";
                default:
                    return "владения";
            }
        }

        /// <summary>
        /// Every change to the view state below ends in a forced RefreshHud, because the tick in
        /// the panel key alone would not have changed.
        /// </summary>
        private void SetEarthMapLayer(SimWorld world, EarthMapLayer layer)
        {
            _earthMapLayer = layer;
            RefreshHud(world, true);
        }

        private void ZoomEarthMap(SimWorld world, float factor)
        {
            // Zoom stays between 0.5 and 3. From 1, steps in give 1.25, 1.5625, 1.95, 2.44 and
            // then 3; steps out give 0.8, 0.64, 0.512 and then 0.5.
            _earthMapZoom = Mathf.Clamp(_earthMapZoom * factor, 0.5f, 3f);
            RefreshHud(world, true);
        }

        private void SelectEarthSquare(SimWorld world, string squareId)
        {
            _selectedEarthSquareId = squareId ?? string.Empty;
            // A square found in the grid also selects its country. An unknown or empty id leaves
            // the country selection as it was.
            if (EarthGeoGrid.LoadCached().SquareById.TryGetValue(_selectedEarthSquareId, out EarthGeoSquare square))
            {
                _selectedEarthCountryId = square.CountryId;
            }

            // The world may be null when the globe hook calls this before showing the panel; it
            // then skips the refresh and lets the hook refresh once.
            if (world != null)
            {
                RefreshHud(world, true);
            }
        }

        private void SelectEarthCountry(SimWorld world, string countryId)
        {
            _selectedEarthCountryId = countryId ?? string.Empty;
            // Choosing a country directly drops the square selection, so the square card no longer
            // shows a square from another country.
            _selectedEarthSquareId = string.Empty;
            RefreshHud(world, true);
        }

        /// <summary>
        /// Hotkeys for the Earth globe: Tab changes layer, plus and minus zoom, and the arrow keys
        /// pan.
        /// </summary>
        private void HandleEarthGlobeShortcuts(SimWorld world)
        {
            // The keys belong to the globe only while the Earth tab is the one on screen.
            if (!_earthPanelVisible || _worldMapPanelVisible || _alliancePanelVisible)
            {
                return;
            }

            // Input.GetKeyDown is true only in the frame a key goes down, so holding a key acts
            // once.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Cycles the layer through enum values 0, 1 and 2 and back to 0, the same range
                // the globe hook clamps to.
                SetEarthMapLayer(world, (EarthMapLayer)(((int)_earthMapLayer + 1) % 3));
            }

            // With both keys pressed in the same frame, the else makes zoom in win.
            if (Input.GetKeyDown(KeyCode.Equals))
            {
                ZoomEarthMap(world, 1.25f);
            }
            else if (Input.GetKeyDown(KeyCode.Minus))
            {
                ZoomEarthMap(world, 0.8f);
            }

            // An arrow looks that way, so the squares move the other.
            float panX = Input.GetKeyDown(KeyCode.LeftArrow) ? EarthPanStep : Input.GetKeyDown(KeyCode.RightArrow) ? -EarthPanStep : 0f;
            // With opposite arrows in the same frame, the first test wins: left over right, and
            // down over up.
            float panY = Input.GetKeyDown(KeyCode.DownArrow) ? EarthPanStep : Input.GetKeyDown(KeyCode.UpArrow) ? -EarthPanStep : 0f;
            if (panX != 0f || panY != 0f)
            {
                // Both axes are added in one step and refreshed once, so a diagonal press costs a
                // single rebuild.
                _earthMapPan = new Vector2(_earthMapPan.x + panX, _earthMapPan.y + panY);
                RefreshHud(world, true);
            }
        }

        /// <summary>
        /// The camera buttons are always at hand; a possessed body adds its state and, for a
        /// citizen, the hand actions the body can take.
        /// </summary>
        private void RefreshPossessionPanel(SimWorld world, bool force)
        {
            if (_possessionRoot == null)
            {
                return;
            }

            // The world is not null here, because RefreshWorldPanels already returned for a null
            // world before calling this.
            SimPossessionState body = world.Possession;
            // The key covers the body, its cell and target, action and cargo, and both camera
            // modes. Walking or a change in cargo rebuilds the panel, and a tick alone does not.
            string key = $"{body.BodyKind}|{body.BodyId}|{body.Position.X},{body.Position.Y}|{body.TargetPosition.X},{body.TargetPosition.Y}|{body.ActionKind}|{body.HeldResource}|{body.HeldAmount}|{_heroCameraMode}|{_npcCameraMode}";
            if (!force && key == _lastPossessionKey)
            {
                return;
            }

            _lastPossessionKey = key;
            ClearChildren(_possessionRoot);
            // An inactive body gets a hint line. An active one names the hero or citizen, adds the
            // target cell only while moving, and shows cargo or empty hands.
            string line = !body.IsActive
                ? "Тело: никто. Камера героя вселяет в героя, камера жителя — в жителя у работы."
                : $"{(body.BodyKind == PossessionBodyKind.Hero ? "Герой " + body.BodyId : "Житель #" + body.BodyId)}: клетка {body.Position.X},{body.Position.Y}{(body.IsMoving ? $" → {body.TargetPosition.X},{body.TargetPosition.Y}" : string.Empty)}, {FormatPossessionAction(body.ActionKind)}, {(body.HasHeldCargo ? $"груз {FormatResource(body.HeldResource)} x{body.HeldAmount}" : "руки свободны")}. WASD — шаг, Esc — отпустить.";
            CreateText("PossessionState", _possessionRoot, line, 12, FontStyle.Bold, TextAnchor.MiddleLeft, body.IsActive ? AccentColor : MutedTextColor);
            RectTransform actions = CreateLayoutPanel("PossessionActions", _possessionRoot, Color.clear);
            GridLayoutGroup grid = actions.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(136f, 30f);
            grid.spacing = new Vector2(6f, 6f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 3;
            // With no body, only the two camera toggles are shown, lit by their current modes, and
            // the release button is not created.
            if (!body.IsActive)
            {
                CreateButton("HeroCamera", actions, "Камера героя", 0f, 0f, ToggleHeroCamera, _heroCameraMode ? ButtonActiveColor : ButtonColor, 12);
                CreateButton("NpcCamera", actions, "Камера жителя", 0f, 0f, ToggleNpcCamera, _npcCameraMode ? ButtonActiveColor : ButtonColor, 12);
                return;
            }

            // Hand actions are built only for a citizen; a possessed hero gets the release button
            // alone.
            if (body.BodyKind == PossessionBodyKind.Citizen)
            {
                CreateButton("ControlledPickup", actions, "Взять груз", 0f, 0f, () =>
                {
                    // The pickup source and resource are looked up at click time, so the queued
                    // pickup uses the world as it is then, not as it was when the panel was built.
                    int source = FindControlledPickupSource(world, out ResourceId resource);
                    QueueControlledPickup(world, source, resource);
                }, body.HasHeldCargo ? ButtonDisabledColor : ButtonColor, 12);
                // The deliver target is looked up at click time from world.Possession, not from
                // the body captured when the panel was drawn, so cargo picked up since then
                // counts.
                CreateButton("ControlledDeliver", actions, "Доставить", 0f, 0f, () => QueueControlledDeliver(world, FindControlledDeliverTarget(world, world.Possession.HeldResource, world.Possession.SourceBuildingId)), body.HasHeldCargo ? ButtonActiveColor : ButtonDisabledColor, 12);
                CreateButton("ControlledConsume", actions, "Поесть", 0f, 0f, () => QueueControlledConsume(world), ButtonColor, 12);
                CreateButton("ControlledWorkShift", actions, "Смена работы", 0f, 0f, () => QueueControlledWorkShift(world, FindControlledWorkTarget(world)), ButtonColor, 12);
            }

            // Available for any active body, hero or citizen.
            CreateButton("ReleasePossession", actions, "Отпустить тело", 0f, 0f, () => QueueReleasePossession(world), ButtonActiveColor, 12);
        }

        private static string FormatHeroInventory(SimWorld world)
        {
            // An empty inventory gives a fixed word instead of an empty string.
            if (world.HeroInventory.Count == 0)
            {
                return "пусто";
            }

            // Items are joined with ", ", the separator added before every item except the first.
            StringBuilder builder = new StringBuilder(64);
            for (int i = 0; i < world.HeroInventory.Count; i++)
            {
                builder.Append(i > 0 ? ", " : string.Empty).Append(FormatHeroItem(world.HeroInventory[i]));
            }

            return builder.ToString();
        }

        private static string FormatHeroCraftJobs(SimWorld world)
        {
            if (world.HeroCraftJobs.Count == 0)
            {
                return "нет";
            }

            StringBuilder builder = new StringBuilder(64);
            for (int i = 0; i < world.HeroCraftJobs.Count; i++)
            {
                SimHeroCraftJob job = world.HeroCraftJobs[i];
                // Each job shows its item and the ticks left, clamped at zero. A job finishing at
                // tick 120 when the world is at tick 100 shows "20т".
                builder.Append(i > 0 ? ", " : string.Empty).Append(FormatHeroItem(job.ItemId)).Append(' ').Append(Math.Max(0, job.CompletionTick - world.Tick)).Append('т');
            }

            return builder.ToString();
        }

        /// <summary>
        /// The item's bonuses less those of what the hero wears in the same slot; only the
        /// differences are named.
        /// </summary>
        private static string FormatHeroItemCompare(SimHero hero, string itemId)
        {
            // A missing hero or an empty item id gives an empty string, so callers can append the
            // result without checking.
            if (hero == null || string.IsNullOrEmpty(itemId))
            {
                return string.Empty;
            }

            HeroItemSlot slot = GetHeroItemSlot(itemId);
            // The slot is guessed from the item id's words by GetHeroItemSlot, and the worn item
            // for that slot is compared against.
            string worn = slot == HeroItemSlot.Weapon ? hero.WeaponItemId : slot == HeroItemSlot.Armor ? hero.ArmorItemId : hero.AccessoryItemId;
            // Wearing this very item short-circuits before any bonus math.
            if (string.Equals(worn, itemId, StringComparison.Ordinal))
            {
                return "надето";
            }

            // An empty slot is compared as an empty id, so the full bonuses of the item count as
            // the difference.
            worn = worn ?? string.Empty;
            // For example, an attack bonus of 8 against a worn 5, with defense and health equal,
            // leaves only the attack part.
            int attack = GetHeroItemAttack(itemId) - GetHeroItemAttack(worn);
            int defense = GetHeroItemDefense(itemId) - GetHeroItemDefense(worn);
            int health = GetHeroItemHealth(itemId) - GetHeroItemHealth(worn);
            string compare = (attack != 0 ? " атк " + FormatSignedInt(attack) : string.Empty)
                + (defense != 0 ? " защ " + FormatSignedInt(defense) : string.Empty)
                + (health != 0 ? " зд " + FormatSignedInt(health) : string.Empty);
            // Each part starts with a space, so Substring(1) drops the first one. When all three
            // differences are zero, a fixed "same as worn" word is returned.
            return compare.Length > 0 ? compare.Substring(1) : "как надетое";
        }

        /// <summary>
        /// Maps an item's rarity to its display word through FormatHeroRarity.
        /// </summary>
        private static string FormatHeroItemRarity(string itemId)
        {
            return FormatHeroRarity(GetHeroItemRarity(itemId));
        }

        /// <summary>
        /// Only the three known rarity words are translated; any other value, an empty one
        /// included, gets the "no rarity" word.
        /// </summary>
        private static string FormatHeroRarity(string rarity)
        {
            switch (rarity)
            {
                case "common":
                    return "обычный";
                case "uncommon":
                    return "необычный";
                case "rare":
                    return "редкий";
                default:
                    return "без редкости";
            }
        }

        /// <summary>
        /// The world words the summary as "rarity pieces/3" plus the bonus once the set is full;
        /// the rarity is put into Russian and the rest kept.
        /// </summary>
        private static string FormatHeroSetSummary(string summary)
        {
            // The world's own "none" word and an empty summary both turn into a hint about wearing
            // three items of one rarity.
            if (string.IsNullOrEmpty(summary) || summary == "нет")
            {
                return "нет: надень три предмета одной редкости";
            }

            // Only the first word is treated as the rarity. For example, "rare 3/3: bonus" keeps "
            // 3/3: bonus" and only translates "rare". With no space, or a space at the start, the
            // summary is returned unchanged.
            int space = summary.IndexOf(' ');
            return space > 0 ? FormatHeroRarity(summary.Substring(0, space)) + summary.Substring(space) : summary;
        }

        /// <summary>
        /// Picks the summary colour: muted for no set, accent once the bonus is shown, and plain
        /// text for a partial set.
        /// </summary>
        private static Color FormatHeroSetColor(string summary)
        {
            if (string.IsNullOrEmpty(summary) || summary == "нет")
            {
                return MutedTextColor;
            }

            // Only a full set carries its bonus after the colon.
            return summary.IndexOf(':') >= 0 ? AccentColor : TextColor;
        }

        /// <summary>
        /// Frames an item panel in its rarity colour.
        /// </summary>
        private static Color GetHeroItemPanelColor(string itemId)
        {
            switch (GetHeroItemRarity(itemId))
            {
                case "common":
                    return HeroCommonColor;
                case "uncommon":
                    return HeroUncommonColor;
                case "rare":
                    return HeroRareColor;
                default:
                    // Unknown rarities split on the id: an empty slot gets the soft panel colour,
                    // and a real item without a rarity gets the button colour.
                    return string.IsNullOrEmpty(itemId) ? PanelSoftColor : ButtonColor;
            }
        }

        /// <summary>
        /// By the words of the id, like the inventory finders; what is neither weapon nor armour is
        /// an accessory.
        /// </summary>
        private static HeroItemSlot GetHeroItemSlot(string itemId)
        {
            // Matching is case-insensitive on substrings anywhere in the id. The weapon words are
            // checked first, so an id with both a weapon word and an armour word is a weapon.
            string id = itemId ?? string.Empty;
            if (id.IndexOf("axe", StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf("blade", StringComparison.OrdinalIgnoreCase) >= 0
                || id.IndexOf("sword", StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf("halberd", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return HeroItemSlot.Weapon;
            }

            // These are substrings too, so any id containing "mail" or "plate" counts as armour.
            if (id.IndexOf("vest", StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf("mail", StringComparison.OrdinalIgnoreCase) >= 0
                || id.IndexOf("armor", StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf("plate", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return HeroItemSlot.Armor;
            }

            return HeroItemSlot.Accessory;
        }

        /// <summary>
        /// Shows the alliance tab alone for the smoke hook.
        /// </summary>
        public void ShowAlliancePanelForSmokeProof()
        {
            ShowWorldPanelForSmokeProof(false, true, false);
        }

        public void ShowWorldMapNodeForSmokeProof(string nodeId)
        {
            // The node filter is set before the panel is shown, so the first rebuild already draws
            // only that node. A null id means all nodes.
            _worldMapNodeFilter = nodeId ?? string.Empty;
            // The road tool is cancelled here as well, on top of what ShowWorldPanelForSmokeProof
            // closes.
            CancelRoadTool();
            ShowWorldPanelForSmokeProof(true, false, false);
        }

        /// <summary>
        /// Shows the Earth tab alone, keeping the current layer and selection.
        /// </summary>
        public void ShowEarthPanelForSmokeProof()
        {
            ShowWorldPanelForSmokeProof(false, false, true);
        }

        public void ShowEarthGlobeForSmokeProof(string squareId, int layer)
        {
            // Layers outside 0 to 2 are clamped, the same range that Tab cycles through.
            _earthMapLayer = (EarthMapLayer)Mathf.Clamp(layer, 0, 2);
            // Passing a null world stores the square and its country without refreshing, so the
            // single refresh below draws the final state.
            SelectEarthSquare(null, squareId);
            ShowWorldPanelForSmokeProof(false, false, true);
        }

        /// <summary>
        /// Like the other panel hooks: the one panel shown, the card and any placement closed.
        /// </summary>
        private void ShowWorldPanelForSmokeProof(bool map, bool alliance, bool earth)
        {
            _worldMapPanelVisible = map;
            _alliancePanelVisible = alliance;
            _earthPanelVisible = earth;
            // The economy panel is always closed here, unlike ShowWorldPanelTab, which closes it
            // only when a tab opens.
            _economyPanelVisible = false;
            _selectedBuildingId = 0;
            _selectedHeroCampId = 0;
            CancelBuildSelection();
            // RefreshNowForSmokeProof then draws the chosen panel with the selections already
            // cleared.
            RefreshNowForSmokeProof();
        }
    }
}
