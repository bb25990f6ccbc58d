/*
 * Builds and refreshes the Unity scene that mirrors a SimWorld. Build clears the root and runs
 * every creation and sync step once, in order; the public Sync methods can then be called again to
 * update the same hierarchy. Most syncs look up a named holder under the root, hide its children,
 * and reuse each child found by a deterministic name, creating a visual only when no child has
 * that name, so repeated calls move objects instead of duplicating them. Tile coordinates become
 * world positions through ToWorld. Walkers get road paths from RoadPathPlanner, with a straight
 * start-to-end fallback when no path is found.
 */
using System.Collections.Generic;
using System.Globalization;
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    /// <summary>Builds the playable city landscape, optionally using prefabs from a building catalog.</summary>
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// World units per simulation tile. ToWorld multiplies both tile axes by it, so tile (10,
        /// -3) lands at (18, 0, -5.4). It is also reused as a z offset inside neighbor vignettes.
        /// </summary>
        const float TileSize = 1.8f;
        /// <summary>
        /// Holder names are looked up with Find under the root, and GetLiveCityViewStats counts
        /// children by these names. Renaming one here separates it from objects already in a scene.
        /// </summary>
        const string LiveRoutesRootName = "LiveRoutes";
        const string TradeCaravansRootName = "TradeCaravans";
        const string WorksiteWorkersRootName = "WorksiteWorkers";
        const string CitizenCommutersRootName = "CitizenCommuters";
        const string HeroRootName = "Hero";
        const string HeroCampsRootName = "HeroCamps";
        const string SocialWorldRootName = "SocialWorld";
        const string WorldFogRootName = "WorldFog";
        const string StatusMarkerName = "StatusMarker";
        const float RiverBridgeX = -39f;
        const float RiverBridgeZ = -5.4f;

        static BlockoutMaterials _sharedMaterials;

        /// <summary>
        /// prefabCatalog may be null and is passed to every step that accepts it. The order
        /// matters: buildings must exist before SyncBuildingStatuses looks them up, and lighting
        /// and camera are set up last.
        /// </summary>
        public static void Build(Transform root, SimWorld world, BuildingPrefabCatalog prefabCatalog = null)
        {
            // Clearing first means the later syncs start from an empty root. Otherwise, leftover
            // children with matching names would be reused rather than rebuilt.
            Clear(root);
            var mats = GetMaterials(prefabCatalog);
            CreateEnvironment(root, mats, prefabCatalog);
            CreateRoads(root, world, mats, prefabCatalog);
            CreateHeroCamps(root, world, mats);
            CreateBuildings(root, world, mats, prefabCatalog);
            SyncSocialWorld(root, world, prefabCatalog);
            // This step skips any building whose holder is not found under the root, so it only
            // has an effect after CreateBuildings.
            SyncBuildingStatuses(root, world);
            SyncWorksiteWorkers(root, world, prefabCatalog);
            SyncCitizenCommuters(root, world, prefabCatalog);
            SyncWorkerRoutes(root, world, prefabCatalog);
            SyncHero(root, world, prefabCatalog);
            SyncWorldFog(root, world);
            CreateLightingAndCamera();
        }

        /// <summary>
        /// The WorldFogView is added once and then kept on the holder, so each later call reuses
        /// the same component and its state. ResetWorldFog clears discovery on that same component.
        /// </summary>
        public static void SyncWorldFog(Transform root, SimWorld world)
        {
            var holder = FindOrCreateChild(root, WorldFogRootName);
            var view = holder.GetComponent<WorldFogView>();
            if (view == null)
            {
                view = holder.gameObject.AddComponent<WorldFogView>();
            }
            view.Sync(world);
        }

        /// <summary>
        /// Uses Find rather than creating the holder, so this does nothing if fog was never synced.
        /// The null-conditional also tolerates a holder that has no view.
        /// </summary>
        public static void ResetWorldFog(Transform root)
        {
            var holder = root.Find(WorldFogRootName);
            if (holder != null)
            {
                holder.GetComponent<WorldFogView>()?.ResetDiscovery();
            }
        }

        /// <summary>
        /// The social layer exists only from era index 2 upward. Below that, the root is
        /// deactivated and the method returns before touching vignettes or aid armies, so earlier
        /// children stay as they were under the inactive root.
        /// </summary>
        public static void SyncSocialWorld(Transform root, SimWorld world, BuildingPrefabCatalog prefabCatalog = null)
        {
            var socialRoot = FindOrCreateChild(root, SocialWorldRootName);
            socialRoot.gameObject.SetActive(world.CurrentEraIndex >= 2);
            if (world.CurrentEraIndex < 2)
            {
                return;
            }

            var nodes = world.Trade.Nations;
            var mats = GetMaterials(prefabCatalog);
            // At most three nations get vignettes. The loop index chooses both the vignette's look
            // and its MapPositions slot, so nation order decides placement; with five nations,
            // only the first three are shown.
            int count = Mathf.Min(3, nodes.Length);
            for (int i = 0; i < count; i++)
            {
                var node = nodes[i];
                // The name is keyed by nation Id, so an existing vignette is found again by
                // nation. Its position, however, comes from the index and is reassigned on every
                // call.
                string name = "Neighbor_" + node.Id;
                var vignette = socialRoot.Find(name);
                if (vignette == null)
                {
                    vignette = CreateNeighborVignette(socialRoot, name, i, node.DisplayName, mats).transform;
                }

                vignette.position = ToWorld(WorldNeighborView.MapPositions[i]);
                vignette.gameObject.SetActive(true);
                // Vignettes created here always carry a WorldNeighborView. The null check covers
                // an object found under this name that lacks one.
                var view = vignette.GetComponent<WorldNeighborView>();
                if (view != null)
                {
                    view.Configure(node.Id, node.DisplayName);
                }
            }

            SyncAidArmies(socialRoot, world, mats, prefabCatalog);
        }

        /// <summary>
        /// Every army marker is hidden first and then reactivated for each listed mission. Markers
        /// for missions that are no longer listed remain as hidden children and are not destroyed.
        /// </summary>
        static void SyncAidArmies(Transform socialRoot, SimWorld world, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            var armyRoot = FindOrCreateChild(socialRoot, "AidArmies");
            for (int i = 0; i < armyRoot.childCount; i++)
            {
                armyRoot.GetChild(i).gameObject.SetActive(false);
            }

            foreach (var mission in world.SocialPrestige.AidMissions)
            {
                // The Id is padded to three digits, so mission 7 becomes "AidArmy_007". That keeps
                // names stable, so the marker is found again on the next call.
                string name = "AidArmy_" + mission.Id.ToString("000");
                var marker = armyRoot.Find(name);
                if (marker == null)
                {
                    marker = CreateAidArmyVisual(armyRoot, name, mission.Kind, materials, prefabCatalog).transform;
                }

                marker.gameObject.SetActive(true);
                marker.position = EvaluateAidArmyPosition(world, mission) + new Vector3(0f, 0.08f, 0f);
            }
        }

        /// <summary>
        /// Makes three soldiers, using the Worker general prefab when the catalog supplies one and
        /// a scaled capsule otherwise. Food missions use the WaterHighlight material and every
        /// other kind uses Marker; the banner shares that tint, but prefab soldiers keep their own
        /// materials.
        /// </summary>
        static GameObject CreateAidArmyVisual(Transform root, string name, SimAidMissionKind kind, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            var armyRoot = new GameObject(name);
            armyRoot.transform.SetParent(root, false);
            var soldierMat = kind == SimAidMissionKind.Food ? materials.WaterHighlight : materials.Marker;
            for (int i = 0; i < 3; i++)
            {
                GameObject soldier;
                if (!TryInstantiateGeneral(prefabCatalog, GeneralPrefabSlot.Worker, "Soldier_" + i, Vector3.zero, Quaternion.Euler(0f, 180f, 0f), armyRoot.transform, out soldier))
                {
                    soldier = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                    soldier.name = "Soldier_" + i;
                    soldier.transform.SetParent(armyRoot.transform, false);
                    soldier.transform.localScale = new Vector3(0.28f, 0.48f, 0.28f);
                    soldier.GetComponent<Renderer>().sharedMaterial = soldierMat;
                    ConfigureRendererShadows(soldier, ShadowCastingMode.On, true);
                }
                // This runs after either branch, so prefab and capsule soldiers line up the same
                // way. For i = 0, 1, 2, x is -0.42, 0, 0.42, and the middle soldier sits at z 0.2
                // while the other two sit at -0.15, forming a small wedge.
                soldier.transform.localPosition = new Vector3((i - 1) * 0.42f, 0.55f, i == 1 ? 0.2f : -0.15f);
            }

            Cube("BannerPole", new Vector3(0f, 0.9f, 0.3f), new Vector3(0.06f, 1.35f, 0.06f), materials.Wood, armyRoot.transform, ShadowCastingMode.On, true);
            Cube("Banner", new Vector3(0.24f, 1.35f, 0.3f), new Vector3(0.42f, 0.3f, 0.05f), soldierMat, armyRoot.transform, ShadowCastingMode.Off, true);
            return armyRoot;
        }

        /// <summary>
        /// Home is the tile of the first TownCenter in the building list, or (0, 0) if there is
        /// none. Food missions run from the neighbor to home and every other kind runs from home to
        /// the neighbor. A progress value from 0 to 1 along that route is handed to
        /// EvaluateArteryPath.
        /// </summary>
        static Vector3 EvaluateAidArmyPosition(SimWorld world, SimAidMissionReadModel mission)
        {
            Int2 home = new Int2(0, 0);
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Kind == BuildingKind.TownCenter)
                {
                    home = world.Buildings[i].Position;
                    break;
                }
            }

            Int2 node = GetNeighborTile(world, mission.NodeId);
            Int2 from = mission.Kind == SimAidMissionKind.Food ? node : home;
            Int2 to = mission.Kind == SimAidMissionKind.Food ? home : node;
            float progress;
            if (mission.Stage == SimAidMissionStage.AtNeighbor)
            {
                progress = 1f;
            }
            else if (mission.Stage == SimAidMissionStage.Returning)
            {
                // Returning progress runs backward over a leg as long as the outbound one, ending
                // at ReturnTick. For example, with start 100, arrival 140 and return 200,
                // upDuration is 40 and returnStart is 160, so tick 180 gives 1 - 20/40 = 0.5, and
                // tick 200 gives 0, back at from.
                int upDuration = Mathf.Max(1, mission.ArrivalTick - mission.StartTick);
                int returnStart = mission.ReturnTick - upDuration;
                progress = 1f - Mathf.Clamp01((float)(world.Tick - returnStart) / upDuration);
            }
            else
            {
                // Max(1, ...) avoids dividing by zero when arrival equals start. Clamp01 pins
                // ticks before the start to 0 and ticks past arrival to 1.
                progress = Mathf.Clamp01((float)(world.Tick - mission.StartTick) / Mathf.Max(1, mission.ArrivalTick - mission.StartTick));
            }

            return EvaluateArteryPath(world, from, to, progress);
        }

        /// <summary>
        /// Matches by index, stopping at whichever of the nation list or MapPositions is shorter.
        /// An unknown id falls back to the first map position.
        /// </summary>
        static Int2 GetNeighborTile(SimWorld world, string nodeId)
        {
            var nodes = world.Trade.Nations;
            for (int i = 0; i < nodes.Length && i < WorldNeighborView.MapPositions.Length; i++)
            {
                if (nodes[i].Id == nodeId)
                {
                    return WorldNeighborView.MapPositions[i];
                }
            }

            return WorldNeighborView.MapPositions[0];
        }

        /// <summary>
        /// Walks a four-point polyline in world space: from, column 28 on from's row, column 28 on
        /// the artery's row, then to. Only the artery tile's Y is used, with row 0 when the world
        /// reports none. For example, segments of 5, 10 and 5 total 20; progress 0.5 gives 10,
        /// which passes the first segment and leaves 5, so the result is halfway along the second.
        /// </summary>
        static Vector3 EvaluateArteryPath(SimWorld world, Int2 from, Int2 to, float progress)
        {
            Int2 artery;
            if (!world.TryGetTradeArteryConnectionTile(out artery))
            {
                artery = new Int2(27, 0);
            }

            Int2 a = new Int2(28, from.Y);
            Int2 b = new Int2(28, artery.Y);
            var points = new[] { ToWorld(from), ToWorld(a), ToWorld(b), ToWorld(to) };
            var lengths = new float[3];
            float total = 0f;
            for (int i = 0; i < lengths.Length; i++)
            {
                lengths[i] = Vector3.Distance(points[i], points[i + 1]);
                total += lengths[i];
            }

            // The total is floored at 0.01 so a route whose points all coincide still produces a
            // finite distance.
            float remaining = Mathf.Clamp01(progress) * Mathf.Max(0.01f, total);
            for (int i = 0; i < lengths.Length; i++)
            {
                // The last segment accepts any leftover from rounding. A segment of near-zero
                // length returns its end point rather than dividing by its length.
                if (remaining <= lengths[i] || i == lengths.Length - 1)
                {
                    return Vector3.Lerp(points[i], points[i + 1], lengths[i] <= 0.001f ? 1f : remaining / lengths[i]);
                }

                remaining -= lengths[i];
            }

            return points[points.Length - 1];
        }

        /// <summary>
        /// The index picks the materials: house bodies are Wood, Stone, then Field, and roofs are
        /// Straw except Bread for index 2. The four houses form a 2x2 grid at x ±2.3 and z -1.8 or
        /// TileSize, with roofs turned 45 degrees. The box collider spans slightly more than the
        /// 10.5 by 8.5 ground. SyncSocialWorld configures the WorldNeighborView added at the end.
        /// </summary>
        static GameObject CreateNeighborVignette(Transform root, string name, int index, string displayName, BlockoutMaterials materials)
        {
            var vignette = new GameObject(name);
            vignette.transform.SetParent(root, false);
            var roof = index == 0 ? materials.Wood : index == 1 ? materials.Stone : materials.Field;
            var accent = index == 2 ? materials.Bread : materials.Straw;
            Cube("VillageGround", new Vector3(0f, 0.04f, 0f), new Vector3(10.5f, 0.08f, 8.5f), materials.Grass, vignette.transform, ShadowCastingMode.Off, true);
            for (int i = 0; i < 4; i++)
            {
                float x = i % 2 == 0 ? -2.3f : 2.3f;
                float z = i < 2 ? -1.8f : TileSize;
                Cube("House_" + i, new Vector3(x, 0.72f, z), new Vector3(2.4f, 1.35f, 2f), roof, vignette.transform, ShadowCastingMode.On, true);
                Cube("Roof_" + i, new Vector3(x, 1.55f, z), new Vector3(2.9f, 0.35f, 2.45f), accent, vignette.transform, ShadowCastingMode.On, true).transform.rotation = Quaternion.Euler(0f, 45f, 0f);
            }
            Cube("Hall", new Vector3(0f, 1.05f, 0f), new Vector3(2.8f, 2f, 2.4f), materials.Wood, vignette.transform, ShadowCastingMode.On, true);
            Cube("Banner", new Vector3(0f, 2.45f, -1.28f), new Vector3(1.1f, 0.8f, 0.08f), materials.Marker, vignette.transform, ShadowCastingMode.Off, true);
            Label(displayName, new Vector3(0f, 3.25f, 0f), vignette.transform);
            var collider = vignette.AddComponent<BoxCollider>();
            collider.center = new Vector3(0f, 1.25f, 0f);
            collider.size = new Vector3(10.8f, 3f, 8.8f);
            vignette.AddComponent<WorldNeighborView>();
            return vignette;
        }

        /// <summary>
        /// All hero objects are hidden first. If the Heroes list is empty, the single world.Hero is
        /// shown instead. The first hero is always named "SimHero" whatever its Id, and later ones
        /// use a two-digit Id, so hero 5 becomes "SimHero_05".
        /// </summary>
        public static void SyncHero(Transform root, SimWorld world, BuildingPrefabCatalog prefabCatalog = null)
        {
            var heroRoot = FindOrCreateChild(root, HeroRootName);
            for (int i = 0; i < heroRoot.childCount; i++)
            {
                heroRoot.GetChild(i).gameObject.SetActive(false);
            }
            var mats = GetMaterials(prefabCatalog);
            var heroes = world.Heroes.Count > 0 ? world.Heroes : (IReadOnlyList<SimHero>)new[] { world.Hero };
            for (int i = 0; i < heroes.Count; i++)
            {
                var hero = heroes[i];
                string name = i == 0 ? "SimHero" : "SimHero_" + hero.Id.ToString("00");
                var heroTransform = heroRoot.Find(name);
                if (heroTransform == null)
                {
                    heroTransform = CreateHeroObject(heroRoot, mats, prefabCatalog).transform;
                    heroTransform.name = name;
                }

                // Fallen heroes stay hidden but are still positioned and configured, so they
                // reappear in place if they are no longer fallen.
                heroTransform.gameObject.SetActive(!hero.IsFallen);
                heroTransform.position = ToWorld(hero.TargetPosition) + new Vector3(0f, 0.05f, 0f);
                var cape = heroTransform.Find("HeroCape");
                if (cape != null)
                {
                    cape.gameObject.SetActive(hero.Level >= 1);
                    // The cape appears from level 1 and widens by 0.02 per level, so level 3 gives
                    // an x scale of 0.40.
                    cape.localScale = new Vector3(0.34f + hero.Level * 0.02f, 0.42f, 0.06f);
                }

                var actor = heroTransform.GetComponent<ViewActorAnimator>();
                if (actor == null)
                {
                    actor = heroTransform.gameObject.AddComponent<ViewActorAnimator>();
                }
                // The animator seed mixes hero Id and list index; hero 2 at index 1 gets 2 * 29 +
                // 1 = 59.
                actor.ConfigureHero(hero.Level, hero.Id * 29 + i);
            }
        }

        /// <summary>
        /// Hides every worker and then re-shows walkers for each read model that passes
        /// ShouldShowWorksiteWorkers. Each walker moves between a home offset and a target offset
        /// around its own building. After the buildings, market customers are synced into the same
        /// holder.
        /// </summary>
        public static void SyncWorksiteWorkers(Transform root, SimWorld world, BuildingPrefabCatalog prefabCatalog = null)
        {
            var workersRoot = FindOrCreateChild(root, WorksiteWorkersRootName);
            for (int i = 0; i < workersRoot.childCount; i++)
            {
                workersRoot.GetChild(i).gameObject.SetActive(false);
            }

            var mats = GetMaterials(prefabCatalog);
            foreach (var readModel in world.GetBuildingReadModels())
            {
                if (!ShouldShowWorksiteWorkers(readModel))
                {
                    continue;
                }

                // Shows no more workers than the building has slots: 3 slots with 5 assigned shows
                // 3, and 0 assigned shows none, though the work effect below still runs.
                int visibleWorkers = Mathf.Min(readModel.WorkerSlots, readModel.AssignedWorkers);
                for (int workerIndex = 0; workerIndex < visibleWorkers; workerIndex++)
                {
                    string name = GetWorksiteWorkerName(readModel.BuildingId, workerIndex);
                    var workerTransform = workersRoot.Find(name);
                    if (workerTransform == null)
                    {
                        workerTransform = CreateWorksiteWorker(workersRoot, name, prefabCatalog).transform;
                    }

                    var homeOffset = ToWorld(readModel.Position) + GetWorksiteHomeOffset(readModel.Kind, workerIndex);
                    var targetOffset = ToWorld(readModel.Position) + GetWorksiteTargetOffset(readModel.Kind, workerIndex);
                    workerTransform.name = name;
                    workerTransform.gameObject.SetActive(true);
                    ConfigureWorksiteWorkerVisual(workerTransform.gameObject, readModel.Kind, mats);
                    SyncWorksiteTargetProp(workersRoot, readModel, workerIndex, targetOffset, mats, prefabCatalog);
                    var walker = workerTransform.GetComponent<WorksiteWalker>();
                    Vector3[] path;
                    // Plans from the building to itself, using the two offsets as endpoints. If
                    // that fails, the walker is given just those two points.
                    if (RoadPathPlanner.TryBuildBuildingPath(world, readModel.Kind, readModel.Position, readModel.Kind, readModel.Position, homeOffset, targetOffset, out path))
                    {
                        // The seed is BuildingId * 17 + workerIndex * 31, so building 4, worker 2
                        // gives 68 + 62 = 130 and keeps each walker's variation stable across
                        // syncs.
                        walker.ConfigurePath(path, readModel.BuildingId * 17 + workerIndex * 31, readModel.Kind, workerIndex);
                    }
                    else
                    {
                        walker.Configure(homeOffset, targetOffset, readModel.BuildingId * 17 + workerIndex * 31, readModel.Kind, workerIndex);
                    }
                }

                SyncWorkEffect(workersRoot, readModel);
            }

            SyncMarketCustomers(workersRoot, world, prefabCatalog, mats);
        }

        /// <summary>
        /// Shows at most 72 commuters, taking citizens in list order, so later citizens are dropped
        /// once the cap is reached. A citizen qualifies only with positive home and work ids, a
        /// home that is a House, and a workplace that is not a House.
        /// </summary>
        public static void SyncCitizenCommuters(Transform root, SimWorld world, BuildingPrefabCatalog prefabCatalog = null)
        {
            var commutersRoot = FindOrCreateChild(root, CitizenCommutersRootName);
            for (int i = 0; i < commutersRoot.childCount; i++)
            {
                commutersRoot.GetChild(i).gameObject.SetActive(false);
            }

            var mats = GetMaterials(prefabCatalog);
            int activeCommuters = 0;
            for (int i = 0; i < world.Citizens.Count && activeCommuters < 72; i++)
            {
                var citizen = world.Citizens[i];
                if (citizen.WorkBuildingId <= 0 || citizen.HomeBuildingId <= 0)
                {
                    continue;
                }

                SimBuilding home;
                SimBuilding work;
                if (!TryFindBuilding(world, citizen.HomeBuildingId, out home) || !TryFindBuilding(world, citizen.WorkBuildingId, out work) || home.Kind != BuildingKind.House || work.Kind == BuildingKind.House)
                {
                    continue;
                }

                // The citizen Id is padded to four digits, so citizen 42 becomes "Commuter_0042".
                string name = string.Format("Commuter_{0:0000}", citizen.Id);
                var commuterTransform = commutersRoot.Find(name);
                if (commuterTransform == null)
                {
                    commuterTransform = CreateWorksiteWorker(commutersRoot, name, prefabCatalog).transform;
                }

                // Both offsets depend on the running count of shown commuters rather than on the
                // citizen alone, so a commuter's offset can shift when citizens before it start or
                // stop qualifying.
                int homeSlot = activeCommuters % 4;
                var homeOffset = GetCommuterHomeOffset(citizen.Id, homeSlot);
                var workOffset = GetCommuterWorkOffset(work.Kind, activeCommuters);
                commuterTransform.name = name;
                commuterTransform.gameObject.SetActive(true);
                ConfigureWorksiteWorkerVisual(commuterTransform.gameObject, work.Kind, mats);
                ConfigureCommuterReadableVisual(commuterTransform.gameObject, work.Kind, mats);
                // Commuters are created by CreateWorksiteWorker, so the CitizenPathWalker is added
                // here when it is missing.
                var walker = commuterTransform.GetComponent<CitizenPathWalker>();
                if (walker == null)
                {
                    walker = commuterTransform.gameObject.AddComponent<CitizenPathWalker>();
                }

                var homePosition = ToWorld(home.Position) + homeOffset;
                var workPosition = ToWorld(work.Position) + workOffset;
                Vector3[] path;
                if (RoadPathPlanner.TryBuildBuildingPath(world, home, work, homePosition, workPosition, out path))
                {
                    // The seed is citizen.Id * 31 + work.Id; citizen 3 working at building 8 gets
                    // 101.
                    walker.ConfigurePath(path, work.Kind, citizen.Id * 31 + work.Id);
                }
                else
                {
                    walker.Configure(homePosition, workPosition, work.Kind, citizen.Id * 31 + work.Id);
                }
                activeCommuters++;
            }
        }

        /// <summary>
        /// Counts active children under five of the holders, formatting numbers with the invariant
        /// culture so the digits do not depend on locale.
        /// </summary>
        public static string GetLiveCityViewStats(Transform root)
        {
            return "commuters " + CountActiveChildren(root, CitizenCommutersRootName).ToString(CultureInfo.InvariantCulture)
                + ", worksites " + CountActiveChildren(root, WorksiteWorkersRootName).ToString(CultureInfo.InvariantCulture)
                + ", routes " + CountActiveChildren(root, LiveRoutesRootName).ToString(CultureInfo.InvariantCulture)
                + ", caravans " + CountActiveChildren(root, TradeCaravansRootName).ToString(CultureInfo.InvariantCulture)
                + ", heroes " + CountActiveChildren(root, HeroRootName).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Logistics jobs and service walkers share one route pool on the routes holder. A route
        /// that is already active gets a freshly planned path. Any other route reuses a pooled
        /// walker of the same cargo or creates a new one, is renamed and reparented, receives its
        /// path, and is then registered under its id. Trade caravans are synced last.
        /// </summary>
        public static void SyncWorkerRoutes(Transform root, SimWorld world, BuildingPrefabCatalog prefabCatalog = null)
        {
            var routesRoot = FindOrCreateChild(root, LiveRoutesRootName);
            var pool = GetRoutePool(routesRoot);
            // This runs before both loops, against the current world, so any walkers it frees are
            // available to TryTakePooled in this same pass.
            pool.ReleaseCompleted(world);
            var mats = GetMaterials(prefabCatalog);
            foreach (var job in world.LogisticsJobs)
            {
                RouteWalker routeWalker;
                if (pool.TryGetActive(job.Id, out routeWalker))
                {
                    Vector3[] path;
                    if (RoadPathPlanner.TryBuildTilePath(world, job.From, job.To, ToWorld(job.From), ToWorld(job.To), out path))
                    {
                        routeWalker.SetJobPath(world, job, path);
                    }
                    else
                    {
                        routeWalker.SetJob(world, job, ToWorld(job.From), ToWorld(job.To));
                    }
                    continue;
                }

                if (!pool.TryTakePooled(job.Cargo, out routeWalker))
                {
                    routeWalker = CreateWorkerRoute(routesRoot, world, job, mats, prefabCatalog);
                }

                // Pooled walkers carry the name of their previous route, so the name is reset
                // before reuse.
                routeWalker.gameObject.name = GetRouteName(job);
                routeWalker.transform.SetParent(routesRoot, false);
                {
                    Vector3[] path;
                    if (RoadPathPlanner.TryBuildTilePath(world, job.From, job.To, ToWorld(job.From), ToWorld(job.To), out path))
                    {
                        routeWalker.SetJobPath(world, job, path);
                    }
                    else
                    {
                        routeWalker.SetJob(world, job, ToWorld(job.From), ToWorld(job.To));
                    }
                }
                pool.RegisterActive(job.Id, routeWalker);
            }

            foreach (var walker in world.ServiceWalkers)
            {
                // Service routes get their id from GetServiceRouteId and share the pool's id space
                // with job ids.
                int routeId = RouteWalker.GetServiceRouteId(walker);
                RouteWalker routeWalker;
                if (pool.TryGetActive(routeId, out routeWalker))
                {
                    Vector3[] path;
                    if (RoadPathPlanner.TryBuildTilePath(world, walker.From, walker.To, ToWorld(walker.From), ToWorld(walker.To), out path))
                    {
                        routeWalker.SetServiceWalkerPath(world, walker, path);
                    }
                    else
                    {
                        routeWalker.SetServiceWalker(world, walker, ToWorld(walker.From), ToWorld(walker.To));
                    }
                    continue;
                }

                // Pooled walkers are matched by cargo, so a service walker can only reuse a route
                // object created for the same cargo.
                ResourceId cargo = RouteWalker.GetServiceCargo(walker.ServiceKind);
                if (!pool.TryTakePooled(cargo, out routeWalker))
                {
                    routeWalker = CreateRouteObject(routesRoot, cargo, GetServiceRouteName(walker), mats, prefabCatalog);
                }

                routeWalker.gameObject.name = GetServiceRouteName(walker);
                routeWalker.transform.SetParent(routesRoot, false);
                {
                    Vector3[] path;
                    if (RoadPathPlanner.TryBuildTilePath(world, walker.From, walker.To, ToWorld(walker.From), ToWorld(walker.To), out path))
                    {
                        routeWalker.SetServiceWalkerPath(world, walker, path);
                    }
                    else
                    {
                        routeWalker.SetServiceWalker(world, walker, ToWorld(walker.From), ToWorld(walker.To));
                    }
                }
                pool.RegisterActive(routeId, routeWalker);
            }

            SyncTradeCaravans(root, world, mats, prefabCatalog);
        }

        /// <summary>
        /// Buildings whose holder is not found directly under the root are skipped. The status
        /// marker is created on first need and shown only when the status is not Active; its text
        /// and color are updated only while it is visible.
        /// </summary>
        public static void SyncBuildingStatuses(Transform root, SimWorld world)
        {
            foreach (var building in world.Buildings)
            {
                var buildingTransform = root.Find(GetBuildingHolderName(building));
                if (buildingTransform == null)
                {
                    continue;
                }

                var marker = buildingTransform.Find(StatusMarkerName);
                if (marker == null)
                {
                    marker = CreateStatusMarker(buildingTransform).transform;
                }

                bool showMarker = building.Status != SimBuildingStatus.Active;
                marker.gameObject.SetActive(showMarker);
                if (showMarker)
                {
                    var text = marker.GetComponent<TextMesh>();
                    text.text = GetStatusMarkerText(building.Status);
                    text.color = GetStatusMarkerColor(building.Status);
                }
            }
        }

        /// <summary>
        /// The tile's Y maps to world Z at ground height 0, so tile (3, -2) becomes (5.4, 0, -3.6).
        /// </summary>
        public static Vector3 ToWorld(Int2 position)
        {
            return new Vector3(position.X * TileSize, 0f, position.Y * TileSize);
        }
    }
}
