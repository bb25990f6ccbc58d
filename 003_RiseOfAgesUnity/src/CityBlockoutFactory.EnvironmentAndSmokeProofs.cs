using System.Collections.Generic;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// The one source of the blockout materials. A catalog's map material wins for its slot;
        /// every other material is a plain colour, so the blockout draws without any art. The set
        /// is cached and shared until a different catalog is asked for.
        /// </summary>
        private static BlockoutMaterials GetMaterials(BuildingPrefabCatalog prefabCatalog)
        {
            if (_sharedMaterials != null && _sharedMaterials.Catalog == prefabCatalog)
            {
                return _sharedMaterials;
            }

            _sharedMaterials = new BlockoutMaterials
            {
                Catalog = prefabCatalog,
                Grass = GetMapMaterial(prefabCatalog, MapMaterialSlot.Ground, "BlockoutGrass", new Color(0.36f, 0.55f, 0.27f)),
                GrassPatch = GetMapMaterial(prefabCatalog, MapMaterialSlot.GroundPatch, "BlockoutGrassPatch", new Color(0.43f, 0.61f, 0.3f)),
                Earth = GetMapMaterial(prefabCatalog, MapMaterialSlot.Road, "BlockoutEarth", new Color(0.55f, 0.43f, 0.29f)),
                RoadPatch = GetMapMaterial(prefabCatalog, MapMaterialSlot.RoadPatch, "BlockoutRoadPatch", new Color(0.64f, 0.53f, 0.38f)),
                Field = GetMapMaterial(prefabCatalog, MapMaterialSlot.Field, "BlockoutField", new Color(0.62f, 0.55f, 0.34f)),
                Water = GetMapMaterial(prefabCatalog, MapMaterialSlot.Water, "BlockoutWater", new Color(0.2f, 0.42f, 0.58f)),
                WaterHighlight = GetMapMaterial(prefabCatalog, MapMaterialSlot.WaterHighlight, "BlockoutWaterHighlight", new Color(0.46f, 0.73f, 0.86f)),
                Wood = CreateBlockoutMaterial("BlockoutWood", new Color(0.47f, 0.32f, 0.19f)),
                Straw = CreateBlockoutMaterial("BlockoutStraw", new Color(0.8f, 0.7f, 0.42f)),
                Stone = CreateBlockoutMaterial("BlockoutStone", new Color(0.56f, 0.55f, 0.52f)),
                Crop = CreateBlockoutMaterial("BlockoutCrop", new Color(0.86f, 0.74f, 0.3f)),
                Bread = CreateBlockoutMaterial("BlockoutBread", new Color(0.86f, 0.52f, 0.22f)),
                Worker = CreateBlockoutMaterial("BlockoutWorker", new Color(0.72f, 0.58f, 0.44f)),
                Marker = CreateBlockoutMaterial("BlockoutMarker", new Color(0.78f, 0.22f, 0.16f))
            };
            return _sharedMaterials;
        }

        private static Material GetMapMaterial(BuildingPrefabCatalog prefabCatalog, MapMaterialSlot slot, string name, Color color)
        {
            if (prefabCatalog != null && prefabCatalog.TryGetMapMaterial(slot, out Material material))
            {
                return material;
            }

            return CreateBlockoutMaterial(name, color);
        }

        private static Material CreateBlockoutMaterial(string name, Color color)
        {
            // Falls back to the built-in Standard shader when URP Lit is not available; URP Lit
            // reads its tint from _BaseColor, so both colour properties are set.
            Shader shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null)
            {
                shader = Shader.Find("Standard");
            }

            var material = new Material(shader) { name = name };
            material.color = color;
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", color);
            }

            return material;
        }


        private static void Clear(Transform root)
        {
            // Destroy waits for the end of the frame, so each child first leaves the hierarchy:
            // the rebuild that follows in the same frame then finds by name only its own new
            // children, and a scene built twice never stacks a second copy.
            for (int childIndex = root.childCount - 1; childIndex >= 0; childIndex--)
            {
                Transform child = root.GetChild(childIndex);
                child.SetParent(null, false);
                Object.Destroy(child.gameObject);
            }
        }

        private static void CreateEnvironment(Transform root, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            Transform environment = FindOrCreateChild(root, "Environment");
            // A plane is ten units a side at scale one, so this covers the map out to the cliff
            // rows of CreateMapEdges (x -50 to 59, z -50 to 50).
            Plane("Ground", new Vector3(4.5f, 0f, 0f), new Vector3(11.4f, 1f, 10.4f), materials.Grass, environment).isStatic = true;
            for (int patchIndex = 0; patchIndex < 8; patchIndex++)
            {
                // Lighter patches break up the single ground colour. The jitter is the seeded
                // EdgeJitter, so every rebuild lays them out the same way, and none reaches the
                // river's east bank at x -33.
                float x = -26f + (patchIndex % 4) * 19f + EdgeJitter(patchIndex + 41, 6f);
                float z = -30f + (patchIndex / 4) * 44f + EdgeJitter(patchIndex + 47, 8f);
                GameObject patch = Plane($"GroundPatch_{patchIndex:00}", new Vector3(x, 0.012f, z), new Vector3(0.9f + (patchIndex % 3) * 0.35f, 1f, 0.7f + (patchIndex % 2) * 0.4f), materials.GrassPatch, environment);
                patch.transform.localRotation = Quaternion.Euler(0f, patchIndex * 23f, 0f);
                patch.isStatic = true;
            }

            CreateGroundSurfaceBreakup(environment, materials, prefabCatalog);
            CreateRiver(environment, materials, prefabCatalog);
            CreateWaterSurfaceBreakup(environment, materials);
            // A catalog water tile takes the river's own material, so the prefab and the blockout
            // river read as one water.
            if (TryInstantiateGeneral(prefabCatalog, GeneralPrefabSlot.WaterTile, "RiverWaterTile", new Vector3(RiverBridgeX, 0.03f, 0f), Quaternion.identity, environment, out GameObject waterTile))
            {
                ApplyMaterialToRenderers(waterTile, materials.Water);
            }

            CreateMapEdges(environment, prefabCatalog);
            for (int treeIndex = 0; treeIndex < 30; treeIndex++)
            {
                // A wood south-west of the town, between the river bank (x -32) and the starter
                // roads (z -18 and up), where no hero camp stands; a tree without a catalog prefab
                // is the primitive trunk and crown.
                Vector3 position = new Vector3(-30.5f + (treeIndex % 6) * 3.3f + EdgeJitter(treeIndex + 51, 1.4f), 0f, -40f + (treeIndex / 6) * 4.2f + EdgeJitter(treeIndex + 83, 1.6f));
                string name = $"ForestTree_{treeIndex:00}";
                if (!TryInstantiateForestTree(prefabCatalog, treeIndex, name, position, environment))
                {
                    Tree(name, position, environment, materials);
                }
            }

            for (int rockIndex = 0; rockIndex < 6; rockIndex++)
            {
                // Rocks line the wood's northern edge.
                Vector3 position = new Vector3(-29f + rockIndex * 4.1f + EdgeJitter(rockIndex + 97, 1.2f), 0.02f, -20.2f + EdgeJitter(rockIndex + 103, 1.4f));
                Quaternion rotation = Quaternion.Euler(0f, rockIndex * 53f, 0f);
                if (!TryInstantiateGeneral(prefabCatalog, GetRockSlot(rockIndex), $"ForestRock_{rockIndex:00}", position, rotation, environment))
                {
                    GameObject rock = Cube($"ForestRock_{rockIndex:00}", position + new Vector3(0f, 0.2f, 0f), new Vector3(0.9f + (rockIndex % 3) * 0.2f, 0.42f, 0.7f), materials.Stone, environment);
                    rock.transform.localRotation = rotation;
                    rock.isStatic = true;
                }
            }

            CreateForestDetails(environment, prefabCatalog);
        }

        private static void CreateRoads(Transform root, SimWorld world, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            Transform roadsRoot = FindOrCreateChild(root, "Roads");
            IReadOnlyList<Int2> roadTiles = world.RoadTiles;
            for (int tileIndex = 0; tileIndex < roadTiles.Count; tileIndex++)
            {
                Vector3 tileCenter = ToWorld(roadTiles[tileIndex]);
                // A whole tile wide, so neighbouring pieces join into one lane. The top at 0.085
                // lies just under the dust patches of CreateRoadSurfaceBreakup (0.086 to 0.098).
                Cube($"RoadTile_{tileIndex:000}", tileCenter + new Vector3(0f, 0.045f, 0f), new Vector3(TileSize, 0.08f, TileSize), materials.Earth, roadsRoot, ShadowCastingMode.Off).isStatic = true;
                if (tileIndex % 5 == 0)
                {
                    TryInstantiateGeneral(prefabCatalog, GeneralPrefabSlot.RoadPebble, $"RoadPebble_{tileIndex:000}", tileCenter + new Vector3(0.62f, 0.09f, -0.58f), Quaternion.Euler(0f, tileIndex * 29f, 0f), roadsRoot);
                }
            }

            CreateRoadSurfaceBreakup(roadsRoot, world, materials);
            CreateTradeArtery(root, world, materials, prefabCatalog);
        }

        private static void CreateHeroCamps(Transform root, SimWorld world, BlockoutMaterials materials)
        {
            Transform campsRoot = FindOrCreateChild(root, HeroCampsRootName);
            SimHeroCampReadModel[] camps = world.GetHeroCampReadModels();
            for (int campIndex = 0; campIndex < camps.Length; campIndex++)
            {
                SimHeroCampReadModel camp = camps[campIndex];
                var holder = new GameObject($"HeroCamp_{camp.Id:00}");
                holder.transform.SetParent(campsRoot, false);
                holder.transform.position = ToWorld(camp.Position);
                // A chief's camp has the bigger tent, a totem and the marker banner. A cleared camp
                // stays on the map as a mark of the win: its fire is out and its banner turns to the
                // trophy colour.
                Material banner = camp.IsCleared ? materials.Bread : camp.IsBoss ? materials.Marker : materials.Straw;
                float tentScale = camp.IsBoss ? 1.35f : 1f;
                Cube("CampGround", new Vector3(0f, 0.05f, 0f), new Vector3(3.4f, 0.1f, 3f), materials.Field, holder.transform, ShadowCastingMode.Off);
                Cube("Tent", new Vector3(-0.55f, 0.1f + 0.5f * tentScale, 0.35f), new Vector3(1.3f, 1f, 1.3f) * tentScale, materials.Straw, holder.transform).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                Cube("Palisade", new Vector3(0f, 0.45f, 1.38f), new Vector3(3.1f, 0.8f, 0.16f), materials.Wood, holder.transform);
                Cube("CampfireRing", new Vector3(0.85f, 0.16f, -0.6f), new Vector3(0.7f, 0.12f, 0.7f), materials.Stone, holder.transform);
                if (!camp.IsCleared)
                {
                    AnimatedCube("CampfireGlow", new Vector3(0.85f, 0.36f, -0.6f), new Vector3(0.34f, 0.32f, 0.34f), materials.Bread, holder.transform, new Vector3(0f, 90f, 0f), 0.04f, 4f, 0.11f, 5f, camp.Id * 0.13f, ShadowCastingMode.Off, false);
                }

                Cube("BannerPole", new Vector3(1.3f, 0.95f, 0.8f), new Vector3(0.08f, 1.7f, 0.08f), materials.Wood, holder.transform);
                Cube("Banner", new Vector3(1.55f, 1.5f, 0.8f), new Vector3(0.46f, 0.34f, 0.05f), banner, holder.transform, ShadowCastingMode.Off);
                if (camp.IsBoss)
                {
                    Cube("ChiefTotem", new Vector3(-1.35f, 0.85f, -0.9f), new Vector3(0.26f, 1.6f, 0.26f), materials.Marker, holder.transform);
                }

                // The loot piles grow with the difficulty, one per four points up to three.
                int lootPiles = Mathf.Clamp(1 + camp.Difficulty / 4, 1, 3);
                for (int lootIndex = 0; lootIndex < lootPiles; lootIndex++)
                {
                    Cube($"LootCrate_{lootIndex:00}", new Vector3(-1.2f + lootIndex * 0.5f, 0.24f, -1.05f), new Vector3(0.38f, 0.28f, 0.34f), materials.Wood, holder.transform);
                }

                // The same two lines as the camp's button in the hero panel's camp list.
                Label(camp.IsCleared ? $"{camp.Name}\nзачищен" : $"{camp.Name}\nсложн. {camp.Difficulty}", new Vector3(0f, 2.3f, 0f), holder.transform);
                RegisterHeroCampView(holder, camp, new Vector3(3.6f, 2.4f, 3.2f));
            }
        }

        private static SimBuilding SmokeBuilding(int id, BuildingKind kind, Int2 position, int level, int workers, int storage)
        {
            // A building in no world, only drawn. Each resource may fill the whole store, and the
            // zero risk limits mean it never burns or sickens.
            int[] capacities = new int[ResourceIds.Count];
            for (int resourceIndex = 0; resourceIndex < capacities.Length; resourceIndex++)
            {
                capacities[resourceIndex] = storage;
            }

            return new SimBuilding(id, kind, position, level, workers, storage, capacities, 0, 0);
        }

        private static void AddSmokeEffect(Transform root, string name, Vector3 position, BuildingKind kind)
        {
            // The callers give world points (a building's cell plus its chimney offset).
            CreateWorkEffect(root, name, kind).transform.position = position;
        }

        private static void CreateAnimatedProofActor(Transform root, BlockoutMaterials materials, string name, Vector3 position, ViewActorPose pose, int seed, Material body, Material accent, Material prop)
        {
            GameObject actor = CreateProofFigure(root, materials.Catalog, name, position, body);
            // The accent badge names the trade. The prop sits where the pose uses it, at the
            // places a worksite worker carries the same props: a tablet is held out, a load rides
            // on the shoulder, and every other pose swings it as a tool.
            PlaceProp(FindOrCreateWorkerProp(actor.transform, "WorkRoleBadge", PrimitiveType.Cube, accent), new Vector3(-0.34f, 1.16f, 0.24f), new Vector3(8f, -22f, 0f), new Vector3(0.16f, 0.16f, 0.08f));
            switch (pose)
            {
                case ViewActorPose.Tech:
                    PlaceProp(FindOrCreateWorkerProp(actor.transform, "WorkTablet", PrimitiveType.Cube, prop), new Vector3(-0.30f, 0.90f, 0.28f), new Vector3(24f, -18f, 0f), new Vector3(0.32f, 0.06f, 0.40f));
                    break;
                case ViewActorPose.Carry:
                case ViewActorPose.Trade:
                    PlaceProp(FindOrCreateWorkerProp(actor.transform, "WorkCarry", PrimitiveType.Cube, prop), new Vector3(0f, 1.00f, 0.23f), new Vector3(18f, 28f, 0f), new Vector3(0.38f, 0.30f, 0.34f));
                    break;
                default:
                    PlaceProp(FindOrCreateWorkerProp(actor.transform, "WorkTool", PrimitiveType.Cube, prop), new Vector3(0.34f, 0.82f, 0.10f), new Vector3(0f, 0f, -44f), new Vector3(0.13f, 0.64f, 0.10f));
                    break;
            }

            actor.GetComponent<ViewActorAnimator>().ConfigureManual(pose, seed, true);
        }

        private static void CreateCartRoute(Transform root, BlockoutMaterials materials)
        {
            // The cart rolls along the proof road's centre line (local z 5) on the stretch west of
            // the carrier's, so the two never overlap. The route takes world points.
            CreateTradeArteryCart("AnimationCartRoute", root.TransformPoint(new Vector3(-10.5f, 0f, 5f)), root.TransformPoint(new Vector3(3.2f, 0f, 5f)), 0.3f, materials, root);
        }

        private static void CreateCombatUnit(Transform root, BuildingPrefabCatalog prefabCatalog, BlockoutMaterials materials, string name, Vector3 position, ViewActorPose pose, int seed, Material accent)
        {
            GameObject unit = CreateProofFigure(root, prefabCatalog, name, position, materials.Worker);
            // Helmet and spear are the same on every side; the tabard and the shield carry the
            // side's colour.
            PlaceProp(FindOrCreateWorkerProp(unit.transform, "WorkHelmet", PrimitiveType.Cube, materials.Stone), new Vector3(0f, 1.36f, 0f), Vector3.zero, new Vector3(0.58f, 0.14f, 0.46f));
            PlaceProp(FindOrCreateWorkerProp(unit.transform, "UnitTabard", PrimitiveType.Cube, accent), new Vector3(0f, 0.2f, 0.3f), Vector3.zero, new Vector3(0.62f, 0.7f, 0.1f));
            PlaceProp(FindOrCreateWorkerProp(unit.transform, "UnitShield", PrimitiveType.Cube, accent), new Vector3(-0.42f, 0.3f, 0.18f), new Vector3(0f, -12f, 0f), new Vector3(0.1f, 0.62f, 0.5f));
            PlaceProp(FindOrCreateWorkerProp(unit.transform, "WorkTool", PrimitiveType.Cube, materials.Wood), new Vector3(0.38f, 0.6f, 0.12f), new Vector3(0f, 0f, -18f), new Vector3(0.08f, 1.3f, 0.08f));
            unit.GetComponent<ViewActorAnimator>().ConfigureManual(pose, seed, true);
        }

        private static void CreateConstructionProof(Transform root, BlockoutMaterials materials)
        {
            GameObject site = new GameObject("AnimationConstructionSite");
            site.transform.SetParent(root, false);
            site.transform.localPosition = new Vector3(18.4f, 0f, 12.2f);
            Cube("Foundation", new Vector3(0f, 0.08f, 0f), new Vector3(3f, 0.16f, 2.6f), materials.Stone, site.transform);
            if (!TryInstantiateGeneralChild(materials.Catalog, GeneralPrefabSlot.Frame, "ConstructionFrame", new Vector3(0f, 0.16f, 0f), Quaternion.identity, site.transform))
            {
                for (int postIndex = 0; postIndex < 4; postIndex++)
                {
                    Cube($"FramePost_{postIndex:00}", new Vector3(postIndex < 2 ? -1.3f : 1.3f, 1f, postIndex % 2 == 0 ? -1.1f : 1.1f), new Vector3(0.14f, 1.7f, 0.14f), materials.Wood, site.transform);
                }

                Cube("FrameBeamFront", new Vector3(0f, 1.82f, -1.1f), new Vector3(2.74f, 0.12f, 0.12f), materials.Wood, site.transform);
                Cube("FrameBeamBack", new Vector3(0f, 1.82f, 1.1f), new Vector3(2.74f, 0.12f, 0.12f), materials.Wood, site.transform);
            }

            // The walls grow inside the frame the way a new building rises in the city, and a
            // load bobs on the crane rope above them.
            Cube("RisingWalls", new Vector3(0f, 0.62f, 0f), new Vector3(2.4f, 0.9f, 2f), materials.Wood, site.transform).AddComponent<ViewConstructionAnimator>().Configure(0.4f);
            Cube("CraneMast", new Vector3(-1.7f, 1.4f, 1.3f), new Vector3(0.16f, 2.8f, 0.16f), materials.Wood, site.transform);
            Cube("CraneJib", new Vector3(-0.9f, 2.75f, 1.3f), new Vector3(1.8f, 0.1f, 0.1f), materials.Wood, site.transform);
            AnimatedCube("HoistedLoad", new Vector3(-0.2f, 2.1f, 1.3f), new Vector3(0.4f, 0.3f, 0.4f), materials.Stone, site.transform, Vector3.zero, 0.18f, 1.6f, 0f, 1f, 0.3f);
            Cube("PlankStack", new Vector3(1.2f, 0.28f, -1.55f), new Vector3(1.1f, 0.22f, 0.5f), materials.Straw, site.transform);
            Label("Стройка", new Vector3(0f, 2.6f, 0f), site.transform);
            CreateAnimatedProofActor(root, materials, "AnimationBuilderPose", new Vector3(17f, 0.85f, 10.4f), ViewActorPose.Hammer, 737, materials.Worker, materials.Marker, materials.Wood);
        }

        private static void CreateSmokeProofWorker(Transform root, BuildingPrefabCatalog prefabCatalog, BlockoutMaterials materials, BuildingKind kind, Vector3 home, Vector3 work, int seed, int slot)
        {
            // Every caller gives each worker its own seed, so the names never clash in a scene.
            GameObject worker = CreateWorksiteWorker(root, $"SmokeWorker_{kind}_{seed:000}", prefabCatalog);
            ConfigureWorksiteWorkerVisual(worker, kind, materials);
            WorksiteWalker walker = worker.GetComponent<WorksiteWalker>();
            walker.Configure(home, work, seed, kind, slot);
            // Held inside the at-work part of the walk cycle (0.62 to 0.83), spread by the seed so
            // neighbours stand at different moments of their stroke.
            walker.ForceLoopForSmokeProof(0.64f + (seed % 7) * 0.025f);
        }

        public static void CreateCharacterLineupSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            Transform smokeRoot = LiftedSmokeRoot(root, "SmokeCharacterLineupProof");
            BlockoutMaterials materials = GetMaterials(prefabCatalog);
            Cube("CharacterLineupGround", new Vector3(4.2f, 0.035f, 28.2f), new Vector3(17f, 0.05f, 7.2f), materials.Field, smokeRoot, ShadowCastingMode.Off, true);

            // The back row has one figure per trade, each with its own pose, colours and prop.
            CreateAnimatedProofActor(smokeRoot, materials, "LineupFarmer", new Vector3(-1.8f, 0.85f, 29.6f), ViewActorPose.Farm, 801, materials.Crop, materials.Grass, materials.Crop);
            CreateAnimatedProofActor(smokeRoot, materials, "LineupLumberjack", new Vector3(0.6f, 0.85f, 29.6f), ViewActorPose.Chop, 802, materials.Wood, materials.Marker, materials.Wood);
            CreateAnimatedProofActor(smokeRoot, materials, "LineupMiner", new Vector3(3f, 0.85f, 29.6f), ViewActorPose.Mine, 803, materials.Stone, materials.Marker, materials.Stone);
            CreateAnimatedProofActor(smokeRoot, materials, "LineupBaker", new Vector3(5.4f, 0.85f, 29.6f), ViewActorPose.Cook, 804, materials.Bread, materials.Straw, materials.Bread);
            CreateAnimatedProofActor(smokeRoot, materials, "LineupSmith", new Vector3(7.8f, 0.85f, 29.6f), ViewActorPose.Hammer, 805, materials.Worker, materials.Marker, materials.Stone);
            CreateAnimatedProofActor(smokeRoot, materials, "LineupEngineer", new Vector3(10.2f, 0.85f, 29.6f), ViewActorPose.Tech, 806, materials.WaterHighlight, materials.Marker, materials.WaterHighlight);

            // The front row: a commuter in the city's readable dress, a trader with goods, the
            // hero, a marching guard and an attacking raider.
            CreateProofCommuter(smokeRoot, prefabCatalog, materials, "LineupCommuter", new Vector3(-1.2f, 0.85f, 26.8f), BuildingKind.Farm, 807);
            CreateAnimatedProofActor(smokeRoot, materials, "LineupTrader", new Vector3(1.4f, 0.85f, 26.8f), ViewActorPose.Trade, 808, materials.Straw, materials.WaterHighlight, materials.Bread);
            CreateProofHero(smokeRoot, materials, prefabCatalog, "LineupHero", new Vector3(4.2f, 0.85f, 26.6f), ViewActorPose.HeroVictory, 810);
            CreateCombatUnit(smokeRoot, prefabCatalog, materials, "LineupGuard", new Vector3(7f, 0.85f, 26.8f), ViewActorPose.UnitMarch, 811, materials.Wood);
            CreateCombatUnit(smokeRoot, prefabCatalog, materials, "LineupRaider", new Vector3(9.6f, 0.85f, 26.8f), ViewActorPose.UnitAttack, 812, materials.Marker);
            Label("Sprint 48: профессии, горожанин, торговец, герой и воины в одном ряду", new Vector3(4.2f, 2.6f, 31.4f), smokeRoot);
            Debug.Log("RiseOfAges Sprint48 character proof created. Root=" + smokeRoot.position + " Children=" + smokeRoot.childCount);
        }

        public static void CreateCharacterCloseUpSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            Transform smokeRoot = LiftedSmokeRoot(root, "SmokeCharacterCloseUpProof");
            BlockoutMaterials materials = GetMaterials(prefabCatalog);
            Cube("CharacterCloseGround", new Vector3(-12f, 0.035f, 10.55f), new Vector3(4.6f, 0.05f, 2.6f), materials.Field, smokeRoot, ShadowCastingMode.Off, true);
            // Close enough to read each figure's props: the smith's tool and badge, the
            // commuter's dress, the hero's cape and blade.
            CreateAnimatedProofActor(smokeRoot, materials, "CloseUpSmith", new Vector3(-13.1f, 0.85f, 10.7f), ViewActorPose.Hammer, 821, materials.Worker, materials.Marker, materials.Stone);
            CreateProofCommuter(smokeRoot, prefabCatalog, materials, "CloseUpCommuter", new Vector3(-12f, 0.85f, 10.55f), BuildingKind.Bakery, 822);
            CreateProofHero(smokeRoot, materials, prefabCatalog, "CloseUpHero", new Vector3(-10.9f, 0.85f, 10.7f), ViewActorPose.HeroAbility, 823);
            Debug.Log("RiseOfAges Sprint48 character close proof created. Root=" + smokeRoot.position + " Children=" + smokeRoot.childCount);
        }

        public static void CreateLevelTriptychSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            // The building pieces place themselves in world space, so the scene is built at
            // ground level and lifted afterwards, which carries every piece up with its root.
            Transform smokeRoot = LiftedSmokeRoot(root, "SmokeSprint48LevelTriptych");
            smokeRoot.localPosition = Vector3.zero;
            BlockoutMaterials materials = GetMaterials(prefabCatalog);
            Cube("TriptychYard", new Vector3(1.8f, 0.035f, -27f), new Vector3(18f, 0.05f, 16.5f), materials.Field, smokeRoot, ShadowCastingMode.Off, true);
            // The three kinds the upgrade scenes raise, each in a row at levels 1, 2 and 3.
            BuildingKind[] kinds = { BuildingKind.House, BuildingKind.Bakery, BuildingKind.Mill };
            string[] labels = { "Хижина", "Пекарня", "Мельница" };
            Vector3[] sizes = { new Vector3(2.1f, 0.95f, 2f), new Vector3(2.4f, 1.2f, 2.2f), new Vector3(2.4f, 1.4f, 2.4f) };
            Material[] bodies = { materials.Wood, materials.Bread, materials.Wood };
            for (int row = 0; row < kinds.Length; row++)
            {
                for (int level = 1; level <= 3; level++)
                {
                    SimBuilding building = SmokeBuilding(950 + row * 3 + level, kinds[row], new Int2(-7 + level * 4, -12 - row * 3), level, level, 20 * level);
                    Building(smokeRoot, building, labels[row] + " ур. " + level, sizes[row], bodies[row], materials.Straw);
                    if (kinds[row] == BuildingKind.Mill)
                    {
                        MarkerWheel(smokeRoot, building);
                    }
                }
            }

            Label("Sprint 48: уровни 1, 2 и 3 — пристройки, этажи и флаги", new Vector3(1.8f, 3.6f, -18.6f), smokeRoot);
            smokeRoot.localPosition = new Vector3(0f, 6f, 0f);
            Debug.Log("RiseOfAges Sprint48 level triptych created. Root=" + smokeRoot.position + " Children=" + smokeRoot.childCount);
        }

        /// <summary>
        /// The character and level scenes stand 6 units above the live city, lifted like the
        /// animation scene, so the town's own figures never stand in front of them. Rotation and
        /// scale are reset so local offsets map one to one.
        /// </summary>
        private static Transform LiftedSmokeRoot(Transform root, string name)
        {
            Transform smokeRoot = FindOrCreateChild(root, name);
            Clear(smokeRoot);
            smokeRoot.localPosition = new Vector3(0f, 6f, 0f);
            smokeRoot.localRotation = Quaternion.identity;
            smokeRoot.localScale = Vector3.one;
            return smokeRoot;
        }

        /// <summary>
        /// A standing figure for the view-only scenes: the catalog's worker where one is given,
        /// else the worker capsule in the body colour. The animator is added once the figure is
        /// placed, because the pose it wakes in is the rest pose its root poses return to.
        /// </summary>
        private static GameObject CreateProofFigure(Transform root, BuildingPrefabCatalog prefabCatalog, string name, Vector3 position, Material body)
        {
            if (!TryInstantiateGeneral(prefabCatalog, GeneralPrefabSlot.Worker, name, root.TransformPoint(position), Quaternion.identity, root, out GameObject figure))
            {
                figure = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                figure.name = name;
                figure.transform.SetParent(root, false);
                figure.transform.localPosition = position;
                figure.transform.localScale = new Vector3(0.56f, 0.94f, 0.56f);
                Renderer renderer = figure.GetComponent<Renderer>();
                renderer.sharedMaterial = body;
                ConfigureRendererShadows(renderer, ShadowCastingMode.On, true);
            }

            if (figure.GetComponent<ViewActorAnimator>() == null)
            {
                figure.AddComponent<ViewActorAnimator>();
            }

            return figure;
        }

        private static void CreateProofHero(Transform root, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog, string name, Vector3 position, ViewActorPose pose, int seed)
        {
            GameObject hero = CreateHeroObject(root, materials, prefabCatalog);
            hero.name = name;
            hero.transform.localPosition = position;
            ViewActorAnimator animator = hero.GetComponent<ViewActorAnimator>();
            if (animator == null)
            {
                animator = hero.AddComponent<ViewActorAnimator>();
            }

            animator.ConfigureManual(pose, seed, true);
        }

        /// <summary>
        /// A commuter dressed as the city draws one walking to work at a building of that kind.
        /// </summary>
        private static void CreateProofCommuter(Transform root, BuildingPrefabCatalog prefabCatalog, BlockoutMaterials materials, string name, Vector3 position, BuildingKind workKind, int seed)
        {
            GameObject commuter = CreateWorksiteWorker(root, name, prefabCatalog);
            commuter.transform.localPosition = position;
            ConfigureWorksiteWorkerVisual(commuter, workKind, materials);
            ConfigureCommuterReadableVisual(commuter, workKind, materials);
            commuter.GetComponent<ViewActorAnimator>().ConfigureManual(ViewActorPose.Walk, seed, false);
        }

        private static void PlaceProp(GameObject prop, Vector3 localPosition, Vector3 localEuler, Vector3 localScale)
        {
            prop.SetActive(true);
            prop.transform.localPosition = localPosition;
            prop.transform.localRotation = Quaternion.Euler(localEuler);
            prop.transform.localScale = localScale;
        }
    }
}
