/*
 * Builds placeholder scene objects for several building kinds and for the worker figures that
 * carry goods along logistics jobs. Each building method creates an empty holder under the given
 * root and moves it to the simulation position converted by ToWorld. It then hangs primitive
 * cubes, some of them animated, beneath the holder in local coordinates, and finishes with a
 * label, a status marker and RegisterBuildingView. Worker creation first tries a catalog prefab
 * and falls back to a primitive capsule, then makes sure the needed movement and animation
 * components are present. CreateWorkerRoutes walks each logistics job of a SimWorld and builds one
 * configured RouteWalker for it.
 */
using RiseOfAges.SimCore;
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// Builds the AI-core blockout: a stone pad, a hall, animated glow, spire, crossed rings
        /// and crown parts, plus static side nodes joined by thin bridges.
        /// </summary>
        private static void AiCore(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            // The format ":00" pads the Id to two digits, so Id 7 becomes "<kind>_07", the name
            // GetBuildingHolderName looks up. Ids of 100 or more simply print in full.
            GameObject go = new GameObject($"{building.Kind}_{building.Id:00}");
            // Parenting with worldPositionStays false leaves the holder at identity relative to
            // root. The world position is assigned only afterward, so the holder ends exactly at
            // ToWorld(building.Position) whatever root's own offset. Every building method repeats
            // this order.
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);

            // Child offsets are local to the holder. The pad is 0.16 high and centred at y 0.08,
            // so its underside rests on the holder's origin. The other bases follow the same
            // half-height rule, for example 0.08 at 0.04 and 0.12 at 0.06.
            Cube("CorePad", new Vector3(0f, 0.08f, 0f), new Vector3(4.8f, 0.16f, 4.2f), materials.Stone, go.transform, ShadowCastingMode.On, true);
            Cube("CoreHall", new Vector3(0f, 0.9f, 0f), new Vector3(2.9f, 1.35f, 2.35f), materials.Marker, go.transform, ShadowCastingMode.On, true);
            // The Id-scaled argument differs between buildings of the same kind, so Id 3 passes
            // 0.27 here and 0.21 to DataSpire. RingA and RingB pass the fixed values 0.1 and 0.42
            // instead.
            AnimatedCube("CoreGlow", new Vector3(0f, 1.12f, -1.22f), new Vector3(1.15f, 1.15f, 0.16f), materials.WaterHighlight, go.transform, Vector3.zero, 0f, 1f, 0.08f, 4.6f, building.Id * 0.09f, ShadowCastingMode.Off, false);
            AnimatedCube("DataSpire", new Vector3(0f, 2.35f, 0.34f), new Vector3(0.48f, 2.1f, 0.48f), materials.WaterHighlight, go.transform, new Vector3(0f, 22f, 0f), 0.03f, 1.7f, 0.035f, 3f, building.Id * 0.07f, ShadowCastingMode.On, true);
            // RingA is long on x and RingB is long on z at the same centre, which forms a cross.
            // Their y components of 80 and -80 have opposite signs.
            AnimatedCube("RingA", new Vector3(0f, 1.82f, 0.34f), new Vector3(1.75f, 0.16f, 0.16f), materials.Bread, go.transform, new Vector3(0f, 80f, 0f), 0f, 1f, 0.02f, 3.2f, 0.1f, ShadowCastingMode.Off, false);
            AnimatedCube("RingB", new Vector3(0f, 1.82f, 0.34f), new Vector3(0.16f, 0.16f, 1.75f), materials.Bread, go.transform, new Vector3(0f, -80f, 0f), 0f, 1f, 0.02f, 3.2f, 0.42f, ShadowCastingMode.Off, false);
            Cube("CoreNodeA", new Vector3(-1.36f, 0.82f, -1.18f), new Vector3(0.52f, 0.72f, 0.52f), materials.WaterHighlight, go.transform, ShadowCastingMode.On, true);
            Cube("CoreNodeB", new Vector3(1.36f, 0.82f, -1.18f), new Vector3(0.52f, 0.72f, 0.52f), materials.WaterHighlight, go.transform, ShadowCastingMode.On, true);
            Cube("DataBridgeA", new Vector3(-0.72f, 1.22f, -1.18f), new Vector3(1.18f, 0.1f, 0.1f), materials.Bread, go.transform, ShadowCastingMode.Off, true);
            Cube("DataBridgeB", new Vector3(0.72f, 1.22f, -1.18f), new Vector3(1.18f, 0.1f, 0.1f), materials.Bread, go.transform, ShadowCastingMode.Off, true);
            AnimatedCube("CoreCrown", new Vector3(0f, 3.36f, 0.34f), new Vector3(1.05f, 0.16f, 1.05f), materials.Bread, go.transform, new Vector3(0f, -36f, 0f), 0.04f, 2.1f, 0.04f, 4.4f, 0.28f, ShadowCastingMode.Off, false);

            // At y 3.52 the label clears the crown, whose top is 3.36 + 0.08 = 3.44.
            Label("ИИ-ядро", new Vector3(0f, 3.52f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            // As in the other methods, the x and z of this vector exceed the pad footprint (5.2 by
            // 4.6 against 4.8 by 4.2), and its y of 3.8 lies above the label height.
            RegisterBuildingView(go, building, new Vector3(5.2f, 3.8f, 4.6f));
        }

        /// <summary>
        /// Builds the spaceport blockout: a launch pad with a hangar, a rocket in a gantry, a
        /// mission-control block with an animated dish, a fuel line, and an animated flame and
        /// readiness ring.
        /// </summary>
        private static void Spaceport(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            GameObject go = new GameObject($"{building.Kind}_{building.Id:00}");
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);

            Cube("LaunchPad", new Vector3(0f, 0.08f, 0f), new Vector3(6.2f, 0.16f, 4.8f), materials.Stone, go.transform, ShadowCastingMode.On, true);
            Cube("Hangar", new Vector3(-1.45f, 0.82f, 0.15f), new Vector3(2.2f, 1.35f, 2.6f), materials.Wood, go.transform, ShadowCastingMode.On, true);
            // Every rocket part sits on the column x 1.35, z -0.35. The fins sit at ±0.32 on x and
            // the gantry legs at ±0.8, so they flank the body symmetrically.
            Cube("RocketBody", new Vector3(1.35f, 1.45f, -0.35f), new Vector3(0.62f, 2.4f, 0.62f), materials.WaterHighlight, go.transform, ShadowCastingMode.On, true);
            Cube("RocketNose", new Vector3(1.35f, 2.82f, -0.35f), new Vector3(0.48f, 0.46f, 0.48f), materials.Bread, go.transform, ShadowCastingMode.On, true);
            Cube("RocketFinA", new Vector3(1.03f, 0.44f, -0.35f), new Vector3(0.18f, 0.54f, 0.38f), materials.Bread, go.transform, ShadowCastingMode.On, true);
            Cube("RocketFinB", new Vector3(1.67f, 0.44f, -0.35f), new Vector3(0.18f, 0.54f, 0.38f), materials.Bread, go.transform, ShadowCastingMode.On, true);
            Cube("RocketWindow", new Vector3(1.35f, 2.02f, -0.68f), new Vector3(0.24f, 0.24f, 0.08f), materials.Water, go.transform, ShadowCastingMode.Off, true);
            Cube("GantryA", new Vector3(2.15f, 1.45f, -0.35f), new Vector3(0.22f, 2.65f, 0.22f), materials.Marker, go.transform, ShadowCastingMode.On, true);
            Cube("GantryB", new Vector3(0.55f, 1.45f, -0.35f), new Vector3(0.22f, 2.65f, 0.22f), materials.Marker, go.transform, ShadowCastingMode.On, true);
            Cube("GantryDeck", new Vector3(1.35f, 2.28f, -0.35f), new Vector3(1.85f, 0.14f, 0.92f), materials.Marker, go.transform, ShadowCastingMode.On, true);
            Cube("MissionControl", new Vector3(-2.58f, 0.66f, -1.42f), new Vector3(1.08f, 1.12f, 0.82f), materials.WaterHighlight, go.transform, ShadowCastingMode.On, true);
            AnimatedCube("RadarDish", new Vector3(-2.58f, 1.48f, -1.92f), new Vector3(0.72f, 0.12f, 0.72f), materials.Stone, go.transform, new Vector3(0f, 95f, 0f), 0f, 1f, 0.03f, 2.4f, 0.2f, ShadowCastingMode.On, true);
            Cube("FuelLine", new Vector3(1.35f, 0.34f, 1.7f), new Vector3(3.1f, 0.2f, 0.2f), materials.Marker, go.transform, ShadowCastingMode.On, true);
            // This part scales its argument by building.Id (0.05 per Id), and the ring below uses
            // 0.12 per Id. Neighbouring spaceports therefore get different values.
            AnimatedCube("LaunchFlame", new Vector3(1.35f, 0.16f, -0.35f), new Vector3(0.42f, 0.2f, 0.42f), materials.Bread, go.transform, new Vector3(0f, 160f, 0f), 0.05f, 7f, 0.18f, 9f, building.Id * 0.05f, ShadowCastingMode.Off, false);
            AnimatedCube("LaunchReadinessRing", new Vector3(1.35f, 0.26f, -0.35f), new Vector3(1.18f, 0.04f, 1.18f), materials.WaterHighlight, go.transform, new Vector3(0f, -58f, 0f), 0f, 1f, 0.06f, 3.3f, building.Id * 0.12f, ShadowCastingMode.Off, false);

            Label("Космопорт", new Vector3(0f, 3.65f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(6.6f, 3.95f, 5.2f));
        }

        /// <summary>
        /// Builds a flax field: a flat base, six long rows and two drying bundles at opposite
        /// corners.
        /// </summary>
        private static void FlaxField(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            GameObject go = new GameObject($"{building.Kind}_{building.Id:00}");
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);

            Cube("FlaxFieldBase", new Vector3(0f, 0.04f, 0f), new Vector3(4.9f, 0.08f, 4.9f), materials.Field, go.transform, ShadowCastingMode.Off, true);
            // Rows are spaced 0.82 apart starting at -2.05. For i = 0 through 5 this gives -2.05,
            // -1.23, -0.41, 0.41, 1.23, 2.05, which is symmetric about the centre and inside the
            // 4.9-wide base.
            for (int i = 0; i < 6; i++)
            {
                Cube($"FlaxRow_{i:00}", new Vector3(-2.05f + i * 0.82f, 0.16f, 0f), new Vector3(0.28f, 0.28f, 4.25f), materials.Grass, go.transform, ShadowCastingMode.On, true);
            }
            Cube("DryBundleA", new Vector3(-1.7f, 0.28f, -2.05f), new Vector3(0.62f, 0.34f, 0.42f), materials.Straw, go.transform, ShadowCastingMode.On, true);
            Cube("DryBundleB", new Vector3(1.65f, 0.28f, 2.05f), new Vector3(0.62f, 0.34f, 0.42f), materials.Straw, go.transform, ShadowCastingMode.On, true);

            Label("Льняное поле", new Vector3(0f, 1.1f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(5.2f, 1.2f, 5.2f));
        }

        /// <summary>
        /// Fixed copper-mine layout with three piles, a brace, a shaft face, a pair of rails and a
        /// cart. Unlike OreMine, its materials are not parameters.
        /// </summary>
        private static void CopperMine(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            GameObject go = new GameObject($"{building.Kind}_{building.Id:00}");
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);

            Cube("MineBase", new Vector3(0f, 0.06f, 0f), new Vector3(3.8f, 0.12f, 3.2f), materials.Field, go.transform, ShadowCastingMode.Off, true);
            Cube("CopperPile_00", new Vector3(-0.85f, 0.35f, -0.45f), new Vector3(0.8f, 0.55f, 0.7f), materials.Bread, go.transform, ShadowCastingMode.On, true);
            Cube("CopperPile_01", new Vector3(0.2f, 0.28f, 0.2f), new Vector3(0.7f, 0.45f, 0.65f), materials.Marker, go.transform, ShadowCastingMode.On, true);
            Cube("CopperPile_02", new Vector3(0.95f, 0.23f, -0.2f), new Vector3(0.55f, 0.38f, 0.5f), materials.Bread, go.transform, ShadowCastingMode.On, true);
            Cube("TimberBrace", new Vector3(0f, 0.55f, 1.15f), new Vector3(2.4f, 0.18f, 0.18f), materials.Wood, go.transform, ShadowCastingMode.On, true);
            Cube("MineShaft", new Vector3(0f, 0.48f, -1.12f), new Vector3(1.38f, 0.82f, 0.18f), materials.Marker, go.transform, ShadowCastingMode.On, true);
            // The two rails sit at ±0.28 on x. The cart at x 0.82 stands beside them rather than
            // on them.
            Cube("CartTrackA", new Vector3(-0.28f, 0.16f, -0.82f), new Vector3(0.08f, 0.08f, 1.35f), materials.Stone, go.transform, ShadowCastingMode.On, true);
            Cube("CartTrackB", new Vector3(0.28f, 0.16f, -0.82f), new Vector3(0.08f, 0.08f, 1.35f), materials.Stone, go.transform, ShadowCastingMode.On, true);
            Cube("OreCart", new Vector3(0.82f, 0.26f, -0.96f), new Vector3(0.62f, 0.28f, 0.46f), materials.Wood, go.transform, ShadowCastingMode.On, true);

            Label("Медный рудник", new Vector3(0f, 1.25f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(4.1f, 1.4f, 3.5f));
        }

        /// <summary>
        /// One mine layout shared by several ore kinds. The caller supplies the label text and two
        /// materials: ore colours the first pile, and accent colours the second pile and the crate.
        /// </summary>
        private static void OreMine(Transform root, SimBuilding building, BlockoutMaterials materials, string label, Material ore, Material accent)
        {
            GameObject go = new GameObject($"{building.Kind}_{building.Id:00}");
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);

            Cube("MineBase", new Vector3(0f, 0.06f, 0f), new Vector3(3.6f, 0.12f, 3.0f), materials.Field, go.transform, ShadowCastingMode.Off, true);
            Cube("OrePile_00", new Vector3(-0.75f, 0.34f, -0.38f), new Vector3(0.8f, 0.52f, 0.7f), ore, go.transform, ShadowCastingMode.On, true);
            Cube("OrePile_01", new Vector3(0.35f, 0.28f, 0.2f), new Vector3(0.72f, 0.44f, 0.66f), accent, go.transform, ShadowCastingMode.On, true);
            Cube("TimberBrace", new Vector3(0f, 0.56f, 1.1f), new Vector3(2.35f, 0.18f, 0.18f), materials.Wood, go.transform, ShadowCastingMode.On, true);
            Cube("ShaftMouth", new Vector3(0f, 0.48f, -1.06f), new Vector3(1.25f, 0.86f, 0.18f), materials.Marker, go.transform, ShadowCastingMode.On, true);
            Cube("SupportLeft", new Vector3(-0.72f, 0.58f, -1.02f), new Vector3(0.18f, 0.82f, 0.18f), materials.Wood, go.transform, ShadowCastingMode.On, true);
            Cube("SupportRight", new Vector3(0.72f, 0.58f, -1.02f), new Vector3(0.18f, 0.82f, 0.18f), materials.Wood, go.transform, ShadowCastingMode.On, true);
            Cube("MineTrackA", new Vector3(-0.24f, 0.16f, -0.72f), new Vector3(0.08f, 0.08f, 1.22f), materials.Stone, go.transform, ShadowCastingMode.On, true);
            Cube("MineTrackB", new Vector3(0.24f, 0.16f, -0.72f), new Vector3(0.08f, 0.08f, 1.22f), materials.Stone, go.transform, ShadowCastingMode.On, true);
            Cube("OreMarkerCrate", new Vector3(1.08f, 0.28f, -0.88f), new Vector3(0.52f, 0.30f, 0.42f), accent, go.transform, ShadowCastingMode.On, true);

            // The caller's label string is shown as given, at the same height CopperMine uses.
            Label(label, new Vector3(0f, 1.25f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(4f, 1.45f, 3.4f));
        }

        /// <summary>
        /// One workshop layout shared by several crafts. The caller chooses the label, the body
        /// material and the accent used for the craft pile.
        /// </summary>
        private static void Workshop(Transform root, SimBuilding building, BlockoutMaterials materials, string label, Material body, Material accent)
        {
            GameObject go = new GameObject($"{building.Kind}_{building.Id:00}");
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);

            Cube("WorkshopBody", new Vector3(0f, 0.78f, 0f), new Vector3(2.25f, 1.1f, 1.85f), body, go.transform, ShadowCastingMode.On, true);
            GameObject roof = Cube("WorkshopRoof", new Vector3(0f, 1.55f, 0f), new Vector3(2.75f, 0.34f, 2.25f), materials.Straw, go.transform, ShadowCastingMode.On, true);
            // This assigns world rotation rather than localRotation. The roof therefore gets a
            // fixed 45-degree yaw in world space, while the other cubes keep whatever orientation
            // their parent gives them.
            roof.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
            Cube("WorkBench", new Vector3(-0.85f, 0.35f, -1.05f), new Vector3(0.95f, 0.28f, 0.42f), materials.Wood, go.transform, ShadowCastingMode.On, true);
            Cube("CraftPile", new Vector3(0.82f, 0.36f, -1.02f), new Vector3(0.7f, 0.38f, 0.55f), accent, go.transform, ShadowCastingMode.On, true);
            // The chimney top at 1.85 + 0.375 = 2.225 stays below the label at 2.35.
            Cube("Chimney", new Vector3(0.7f, 1.85f, 0.32f), new Vector3(0.32f, 0.75f, 0.32f), materials.Stone, go.transform, ShadowCastingMode.On, true);

            Label(label, new Vector3(0f, 2.35f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(3.2f, 2.55f, 2.7f));
        }

        /// <summary>
        /// Builds a crop field with five cube rows and asks the prefab catalog for a detail object
        /// at each of the four corners.
        /// </summary>
        private static void Field(Transform root, SimBuilding building, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            GameObject go = new GameObject($"{building.Kind}_{building.Id:00}");
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);

            Cube("FieldBase", new Vector3(0f, 0.04f, 0f), new Vector3(5.8f, 0.08f, 5.8f), materials.Field, go.transform, ShadowCastingMode.Off, true);
            // The 1.1 spacing from -2.2 gives rows at -2.2, -1.1, 0, 1.1 and 2.2 inside the
            // 5.8-wide base.
            for (int i = 0; i < 5; i++)
            {
                Cube($"CropRow_{i:00}", new Vector3(-2.2f + i * 1.1f, 0.15f, 0f), new Vector3(0.35f, 0.22f, 5.2f), materials.Crop, go.transform, ShadowCastingMode.On, true);
            }
            for (int i = 0; i < 4; i++)
            {
                // i < 2 chooses the left or right side and i % 2 chooses the near or far side.
                // This yields the corners (-2.2,-2.2), (-2.2,2.2), (2.2,-2.2) and (2.2,2.2), each
                // yawed by a further 90 degrees.
                Vector3 position = new Vector3(i < 2 ? -2.2f : 2.2f, 0.18f, i % 2 == 0 ? -2.2f : 2.2f);
                // The result of the instantiation attempt is not checked, so no fallback object is
                // built for a corner here.
                TryInstantiateGeneralChild(prefabCatalog, GeneralPrefabSlot.FieldDetail, $"FieldDetail_{i:00}", position, Quaternion.Euler(0f, i * 90f, 0f), go.transform);
            }

            Label("Поле", new Vector3(0f, 1.1f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(6f, 1.2f, 6f));
        }

        private static void Market(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            GameObject go = new GameObject($"{building.Kind}_{building.Id:00}");
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);

            // The table top is at 0.55 + 0.175 = 0.725. The crates, centred at 0.95 with a
            // half-height of 0.225, start exactly at that height and so rest on the table. The
            // awning sits higher, at 1.35.
            Cube("Awning", new Vector3(0f, 1.35f, 0f), new Vector3(4.4f, 0.28f, 3.2f), materials.Straw, go.transform, ShadowCastingMode.On, true);
            Cube("Table", new Vector3(0f, 0.55f, 0f), new Vector3(3.8f, 0.35f, 1.6f), materials.Wood, go.transform, ShadowCastingMode.On, true);
            Cube("BreadCrate", new Vector3(-1.1f, 0.95f, 0f), new Vector3(0.8f, 0.45f, 0.8f), materials.Bread, go.transform, ShadowCastingMode.On, true);
            Cube("WheatCrate", new Vector3(1.1f, 0.95f, 0f), new Vector3(0.8f, 0.45f, 0.8f), materials.Crop, go.transform, ShadowCastingMode.On, true);

            Label("Рынок", new Vector3(0f, 2f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(4.8f, 2.2f, 3.6f));
        }

        /// <summary>
        /// Unlike the building methods, this adds a single spinning cylinder directly under root,
        /// with no holder, label, status marker or view registration.
        /// </summary>
        private static void MarkerWheel(Transform root, SimBuilding building)
        {
            GameObject wheel = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            wheel.name = "MillMarkerWheel";
            wheel.transform.SetParent(root, false);
            // The world position is set after parenting, so the wheel sits 2.5 above and 1.25
            // toward -z of the building's world point, regardless of root's offset.
            wheel.transform.position = ToWorld(building.Position) + new Vector3(0f, 2.5f, -1.25f);
            wheel.transform.localScale = new Vector3(0.08f, 0.55f, 0.55f);
            wheel.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            ConfigureRendererShadows(wheel, ShadowCastingMode.On, true);
            wheel.AddComponent<SpinMarker>();
        }

        private static void CreateWorkerRoutes(Transform root, SimWorld world, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            // Each job gets its own walker, and the returned walkers are not kept.
            foreach (SimLogisticsJob job in world.LogisticsJobs)
            {
                CreateWorkerRoute(root, world, job, materials, prefabCatalog);
            }
        }

        /// <summary>
        /// Builds the figure for one job, then hands it the world and job together with both
        /// endpoints converted by ToWorld. No position is assigned to the figure before SetJob.
        /// </summary>
        private static RouteWalker CreateWorkerRoute(Transform root, SimWorld world, SimLogisticsJob job, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            // The same routeName becomes the object name, the caravan test and the animation seed
            // in CreateRouteObject.
            string routeName = GetRouteName(job);
            RouteWalker walker = CreateRouteObject(root, job.Cargo, routeName, materials, prefabCatalog);
            walker.SetJob(world, job, ToWorld(job.From), ToWorld(job.To));
            return walker;
        }

        /// <summary>
        /// The catalog prefab is used when available, otherwise a capsule. Either way a cargo piece
        /// is attached, and one RouteWalker and one ViewActorAnimator are guaranteed.
        /// </summary>
        private static RouteWalker CreateRouteObject(Transform root, ResourceId cargoResource, string routeName, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            // The material is looked up before the prefab attempt, but it is used only by the
            // fallback cargo cube.
            Material cargoMaterial = GetCargoMaterial(cargoResource, materials);
            GameObject worker;
            if (!TryInstantiateGeneral(prefabCatalog, GeneralPrefabSlot.Worker, routeName, Vector3.zero, Quaternion.identity, root, out worker))
            {
                worker = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                worker.name = routeName;
                worker.transform.SetParent(root, false);
                worker.transform.localScale = new Vector3(0.45f, 0.75f, 0.45f);
                Renderer workerRenderer = worker.GetComponent<Renderer>();
                workerRenderer.sharedMaterial = materials.Worker;
                ConfigureRendererShadows(workerRenderer, ShadowCastingMode.On, true);
            }

            // Cargo is parented to the worker whichever body was chosen. The fallback cube sits at
            // local y 1.05 and is turned 45 degrees locally.
            if (!TryInstantiateCargoPrefab(prefabCatalog, cargoResource, worker.transform))
            {
                GameObject cargo = Cube("Cargo", new Vector3(0f, 1.05f, 0f), new Vector3(0.42f, 0.28f, 0.42f), cargoMaterial, worker.transform, ShadowCastingMode.On, true);
                cargo.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            }

            // A prefab may already carry these components. Reusing an existing component instead
            // of always adding one keeps a single instance on the object.
            RouteWalker walker = worker.GetComponent<RouteWalker>();
            if (walker == null)
            {
                walker = worker.AddComponent<RouteWalker>();
            }

            ViewActorAnimator animator = worker.GetComponent<ViewActorAnimator>();
            if (animator == null)
            {
                animator = worker.AddComponent<ViewActorAnimator>();
            }
            // Routes whose name begins with "TradeCaravan" pass true. The seed comes from the
            // name, so a given route always gets the same value.
            animator.ConfigureRoute(cargoResource, routeName.StartsWith("TradeCaravan"), StableNameSeed(routeName));

            return walker;
        }

        /// <summary>
        /// Multiply-by-31 string hash starting at 17. A null or empty value returns 17, and "A"
        /// gives 17 * 31 + 65 = 592.
        /// </summary>
        private static int StableNameSeed(string value)
        {
            int seed = 17;
            if (!string.IsNullOrEmpty(value))
            {
                for (int i = 0; i < value.Length; i++)
                {
                    // C# int arithmetic is unchecked by default, so long names wrap around instead
                    // of throwing. The result depends only on the characters.
                    seed = seed * 31 + value[i];
                }
            }
            return seed;
        }

        /// <summary>
        /// Builds a worksite figure with the same prefab-or-capsule choice as route workers, but
        /// scaled up. It ensures a WorksiteWalker and a ViewActorAnimator exist and returns the
        /// GameObject without configuring either.
        /// </summary>
        private static GameObject CreateWorksiteWorker(Transform root, string name, BuildingPrefabCatalog prefabCatalog)
        {
            // Materials are fetched here rather than passed in, and they are used only by the
            // capsule fallback.
            BlockoutMaterials materials = GetMaterials(null);
            GameObject worker;
            if (TryInstantiateGeneral(prefabCatalog, GeneralPrefabSlot.Worker, name, Vector3.zero, Quaternion.identity, root, out worker))
            {
                // The prefab keeps its own proportions and is multiplied by 1.18 on every axis.
                // For example, a unit scale becomes 1.18.
                worker.transform.localScale = Vector3.Scale(worker.transform.localScale, new Vector3(1.18f, 1.18f, 1.18f));
            }
            else
            {
                worker = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                worker.name = name;
                worker.transform.SetParent(root, false);
                // The fallback capsule is larger than a route worker's 0.45 by 0.75 by 0.45,
                // roughly 1.24 times on each axis.
                worker.transform.localScale = new Vector3(0.56f, 0.94f, 0.56f);
                Renderer workerRenderer = worker.GetComponent<Renderer>();
                workerRenderer.sharedMaterial = materials.Worker;
                ConfigureRendererShadows(workerRenderer, ShadowCastingMode.On, true);
            }

            // As in CreateRouteObject, a component the prefab already has is reused rather than
            // duplicated.
            if (worker.GetComponent<WorksiteWalker>() == null)
            {
                worker.AddComponent<WorksiteWalker>();
            }
            if (worker.GetComponent<ViewActorAnimator>() == null)
            {
                worker.AddComponent<ViewActorAnimator>();
            }

            return worker;
        }
    }
}
