/*
 * Builds the static scenery and building views of the city under a shared root transform. It
 * places cliffs and rock walls along the four map edges, forest clutter, road dust decals, river
 * highlight strips, and one view per simulated building. Most pieces first try a prefab from the
 * catalog through TryInstantiateGeneral. If that fails, cliffs, trees and details are skipped,
 * while buildings and the hero fall back to procedural cubes or a capsule. Placement noise comes
 * from EdgeJitter, which is a pure function of its seed, so every run produces the same layout.
 * The EraBanner helper only decorates a holder that already exists under the root, so it depends
 * on running after that holder's creation.
 */
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// Rings the map with two staggered rows of cliff prefabs on every side and then an inner
        /// ring of rock walls. West and east use 12 steps along z; for example, i = 0 starts near z
        /// = -43 and i = 11 near z = 42.8 before jitter. North and south use 10 steps along x. Only
        /// the west side skips pieces near the river bridge, via IsBridgeGateway. Each row passes a
        /// different offset to its slot picker and jitter seed, so neighbouring pieces at the same
        /// i differ in prefab and offset.
        /// </summary>
        private static void CreateMapEdges(Transform root, BuildingPrefabCatalog prefabCatalog)
        {
            for (var i = 0; i < 12; i++)
            {
                // Base z shared by the west back row and both east rows. The jitter of ±0.45 keeps
                // the spacing of 7.8 from looking like a grid.
                var z = -43f + i * 7.8f + EdgeJitter(i, 0.9f);
                // Leaves a gap in the west back row where it would block the bridge approach. The
                // east side has no such check.
                if (!IsBridgeGateway(z))
                {
                    // Scale and yaw both vary with i. For i = 4 the yaw is 87 + 36 = 123° and the
                    // scale is 1.06 + (4 % 3) * 0.08 = 1.14.
                    PlaceCliff(prefabCatalog, GetCliffSlot(i), $"WestCliff_Back_{i:00}",
                        new Vector3(-49.5f + EdgeJitter(i + 1, 0.45f), -0.28f, z),
                        Quaternion.Euler(0f, 87f + i * 9f, 0f),
                        1.06f + (i % 3) * 0.08f, root);
                }

                // The front row gets its own z offset of up to ±0.55, so the gateway test is
                // repeated on this shifted value rather than reusing the back-row result.
                var innerZ = z + EdgeJitter(i + 8, 1.1f);
                if (!IsBridgeGateway(innerZ))
                {
                    PlaceCliff(prefabCatalog, GetCliffSlot(i + 5), $"WestCliff_Front_{i:00}",
                        new Vector3(-46.7f + EdgeJitter(i + 4, 0.35f), -0.18f, innerZ),
                        Quaternion.Euler(0f, 102f - i * 7f, 0f),
                        0.78f + (i % 4) * 0.05f, root);
                }

                // East rows mirror the west positions and yaw with negated angles, and are always
                // attempted because the gateway check is absent here.
                PlaceCliff(prefabCatalog, GetCliffSlot(i + 2), $"EastCliff_Back_{i:00}",
                    new Vector3(58.5f + EdgeJitter(i + 2, 0.45f), -0.28f, z),
                    Quaternion.Euler(0f, -87f - i * 9f, 0f),
                    1.04f + (i % 4) * 0.07f, root);

                PlaceCliff(prefabCatalog, GetCliffSlot(i + 7), $"EastCliff_Front_{i:00}",
                    new Vector3(55.6f + EdgeJitter(i + 5, 0.35f), -0.18f, z + EdgeJitter(i + 9, 1.1f)),
                    Quaternion.Euler(0f, -104f + i * 7f, 0f),
                    0.76f + (i % 3) * 0.06f, root);
            }

            // North and south edges share one x per column, from about -32 to 31 before jitter.
            // The front rows add up to ±0.5 more x jitter so they do not line up with the back
            // rows.
            for (var i = 0; i < 10; i++)
            {
                var x = -32f + i * 7f + EdgeJitter(i + 11, 0.9f);
                PlaceCliff(prefabCatalog, GetCliffSlot(i + 3), $"NorthCliff_Back_{i:00}",
                    new Vector3(x, -0.28f, 49.6f + EdgeJitter(i + 12, 0.45f)),
                    Quaternion.Euler(0f, 175f + i * 10f, 0f),
                    1.05f + (i % 4) * 0.08f, root);

                PlaceCliff(prefabCatalog, GetCliffSlot(i + 8), $"NorthCliff_Front_{i:00}",
                    new Vector3(x + EdgeJitter(i + 16, 1.0f), -0.18f, 46.7f + EdgeJitter(i + 14, 0.35f)),
                    Quaternion.Euler(0f, 188f - i * 6f, 0f),
                    0.78f + (i % 3) * 0.06f, root);

                PlaceCliff(prefabCatalog, GetCliffSlot(i + 5), $"SouthCliff_Back_{i:00}",
                    new Vector3(x, -0.28f, -49.6f + EdgeJitter(i + 13, 0.45f)),
                    Quaternion.Euler(0f, 5f - i * 10f, 0f),
                    1.08f + (i % 3) * 0.08f, root);

                PlaceCliff(prefabCatalog, GetCliffSlot(i + 9), $"SouthCliff_Front_{i:00}",
                    new Vector3(x + EdgeJitter(i + 17, 1.0f), -0.18f, -46.7f + EdgeJitter(i + 15, 0.35f)),
                    Quaternion.Euler(0f, -12f + i * 6f, 0f),
                    0.76f + (i % 4) * 0.05f, root);
            }

            // Inner ring of rock walls, spaced 7.1 apart along z and starting from RiverBridgeX.
            // As with the cliffs, only the west wall is checked against the bridge gateway.
            for (var i = 0; i < 12; i++)
            {
                // The z value here begins at the RiverBridgeX constant, not at a fixed edge
                // coordinate, so changing that constant moves this whole column.
                var z = RiverBridgeX + i * 7.1f + EdgeJitter(i + 21, 0.8f);
                if (!IsBridgeGateway(z))
                {
                    PlaceCliff(prefabCatalog, GetCliffRockWallSlot(i), $"WestRockWall_{i:00}",
                        new Vector3(-44.4f + EdgeJitter(i + 22, 0.4f), -0.02f, z),
                        Quaternion.Euler(0f, 72f + i * 11f, 0f),
                        0.82f + (i % 3) * 0.09f, root);
                }

                PlaceCliff(prefabCatalog, GetCliffRockWallSlot(i + 1), $"EastRockWall_{i:00}",
                    new Vector3(53.8f + EdgeJitter(i + 23, 0.4f), -0.02f, z),
                    Quaternion.Euler(0f, -72f - i * 11f, 0f),
                    0.82f + (i % 4) * 0.07f, root);
            }

            // North and south rock walls sit at |z| ≈ 44.4, inside the north and south cliff rows
            // at 46.7 and 49.6.
            for (var i = 0; i < 10; i++)
            {
                var x = -31f + i * 6.9f + EdgeJitter(i + 31, 0.8f);
                PlaceCliff(prefabCatalog, GetCliffRockWallSlot(i + 2), $"NorthRockWall_{i:00}",
                    new Vector3(x, -0.02f, 44.4f + EdgeJitter(i + 32, 0.4f)),
                    Quaternion.Euler(0f, 162f + i * 8f, 0f),
                    0.78f + (i % 4) * 0.07f, root);

                PlaceCliff(prefabCatalog, GetCliffRockWallSlot(i + 3), $"SouthRockWall_{i:00}",
                    new Vector3(x, -0.02f, -44.4f + EdgeJitter(i + 33, 0.4f)),
                    Quaternion.Euler(0f, -18f - i * 8f, 0f),
                    0.8f + (i % 3) * 0.08f, root);
            }
        }

        /// <summary>
        /// Picks one of three tree prefabs by index % 3, rotates by index * 29° and scales the
        /// prefab's own scale by a factor from 0.92 to 1.06. For example, index 7 gives
        /// TreeVariantA and a factor of 0.92 + 2 * 0.035 = 0.99. Returns false and changes nothing
        /// when the prefab cannot be instantiated.
        /// </summary>
        private static bool TryInstantiateForestTree(
            BuildingPrefabCatalog prefabCatalog,
            int index,
            string name,
            Vector3 position,
            Transform root)
        {
            var slot = GeneralPrefabSlot.Tree;
            // Index % 3 of 0, and negative remainders from a negative index, keep the default Tree
            // slot.
            switch (index % 3)
            {
                case 1:
                    slot = GeneralPrefabSlot.TreeVariantA;
                    break;
                case 2:
                    slot = GeneralPrefabSlot.TreeVariantC;
                    break;
            }

            var rotation = Quaternion.Euler(0f, index * 29f, 0f);
            if (!TryInstantiateGeneral(prefabCatalog, slot, name, position, rotation, root, out var tree))
            {
                return false;
            }

            var scale = 0.92f + (index % 5) * 0.035f;
            // Multiplies rather than assigns, so any scale set on the prefab itself is preserved.
            tree.transform.localScale = Vector3.Scale(tree.transform.localScale, new Vector3(scale, scale, scale));
            return true;
        }

        /// <summary>
        /// Cycles three rock variants by index % 3. A negative index gives a negative remainder in
        /// C# and falls to the default Rock.
        /// </summary>
        private static GeneralPrefabSlot GetRockSlot(int index)
        {
            switch (index % 3)
            {
                case 1:
                    return GeneralPrefabSlot.RockVariantA;
                case 2:
                    return GeneralPrefabSlot.RockVariantB;
                default:
                    return GeneralPrefabSlot.Rock;
            }
        }

        /// <summary>
        /// Same three-way cycle as GetRockSlot, applied to river bank rocks.
        /// </summary>
        private static GeneralPrefabSlot GetRiverBankRockSlot(int index)
        {
            switch (index % 3)
            {
                case 1:
                    return GeneralPrefabSlot.RiverBankRockVariantA;
                case 2:
                    return GeneralPrefabSlot.RiverBankRockVariantB;
                default:
                    return GeneralPrefabSlot.RiverBankRock;
            }
        }

        /// <summary>
        /// Spreads cliff pieces over ten prefab variants by index % 10. Callers add different
        /// offsets to i, so, for instance, the west back and front pieces at i = 0 get CliffEdge
        /// and CliffEdgeVariantE.
        /// </summary>
        private static GeneralPrefabSlot GetCliffSlot(int index)
        {
            switch (index % 10)
            {
                case 1:
                    return GeneralPrefabSlot.CliffEdgeVariantA;
                case 2:
                    return GeneralPrefabSlot.CliffEdgeVariantB;
                case 3:
                    return GeneralPrefabSlot.CliffEdgeVariantC;
                case 4:
                    return GeneralPrefabSlot.CliffEdgeVariantD;
                case 5:
                    return GeneralPrefabSlot.CliffEdgeVariantE;
                case 6:
                    return GeneralPrefabSlot.CliffEdgeVariantF;
                case 7:
                    return GeneralPrefabSlot.CliffEdgeVariantG;
                case 8:
                    return GeneralPrefabSlot.CliffEdgeVariantH;
                case 9:
                    return GeneralPrefabSlot.CliffEdgeVariantI;
                default:
                    return GeneralPrefabSlot.CliffEdge;
            }
        }

        /// <summary>
        /// Alternates two rock wall prefabs by parity. Odd and negative odd indices both give
        /// CliffRockWallB.
        /// </summary>
        private static GeneralPrefabSlot GetCliffRockWallSlot(int index)
        {
            return index % 2 == 0
                ? GeneralPrefabSlot.CliffRockWallA
                : GeneralPrefabSlot.CliffRockWallB;
        }

        /// <summary>
        /// Instantiates a cliff, marks it static and scales it uniformly by scaleMultiplier on top
        /// of the prefab scale. A failed instantiation is silently skipped, which leaves a gap in
        /// the edge.
        /// </summary>
        private static void PlaceCliff(
            BuildingPrefabCatalog prefabCatalog,
            GeneralPrefabSlot slot,
            string name,
            Vector3 position,
            Quaternion rotation,
            float scaleMultiplier,
            Transform root)
        {
            if (!TryInstantiateGeneral(prefabCatalog, slot, name, position, rotation, root, out var cliff))
            {
                return;
            }

            // Cliffs never move, so they are flagged static right after creation. Unity can then
            // treat them as fixed scenery.
            cliff.isStatic = true;
            cliff.transform.localScale = Vector3.Scale(
                cliff.transform.localScale,
                new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier));
        }

        /// <summary>
        /// True when z lies strictly within 5.8 units of RiverBridgeZ, which gives a clear band
        /// about 11.6 units wide. Callers use it to keep the bridge approach free of edge pieces.
        /// </summary>
        private static bool IsBridgeGateway(float z)
        {
            return Mathf.Abs(z - RiverBridgeZ) < 5.8f;
        }

        /// <summary>
        /// Deterministic pseudo-random offset in [-amount/2, amount/2): it takes the fractional
        /// part of a scaled sine of the seed and recentres it on zero. Seed 0 gives sin(0) = 0, a
        /// fraction of 0 and so -0.5 * amount. Equal seeds always give equal offsets, which is why
        /// callers pass distinct seed offsets per row and axis.
        /// </summary>
        private static float EdgeJitter(int seed, float amount)
        {
            var value = Mathf.Sin(seed * 12.9898f) * 43758.5453f;
            return (value - Mathf.Floor(value) - 0.5f) * amount;
        }

        /// <summary>
        /// Three-way grass detail cycle, with remainder 0 mapping to GrassDetailA.
        /// </summary>
        private static GeneralPrefabSlot GetGrassDetailSlot(int index)
        {
            switch (index % 3)
            {
                case 1:
                    return GeneralPrefabSlot.GrassDetailB;
                case 2:
                    return GeneralPrefabSlot.GrassDetailC;
                default:
                    return GeneralPrefabSlot.GrassDetailA;
            }
        }

        /// <summary>
        /// Scatters 26 small props over a 6-column grid of 5 rows; i / 6 is integer division, so
        /// the last row holds only i = 24 and 25. For i = 7 the column is 1 and the row is 1,
        /// giving x = -22.8 + 3.1 + 0.55 = -19.15 and z = 13.6 + 3.55 + 0.4 = 17.55.
        /// </summary>
        private static void CreateForestDetails(Transform root, BuildingPrefabCatalog prefabCatalog)
        {
            for (var i = 0; i < 26; i++)
            {
                var x = -22.8f + (i % 6) * 3.1f + (i % 2) * 0.55f;
                var z = 13.6f + (i / 6) * 3.55f + (i % 3) * 0.4f;
                // Tests run in order, so the first match wins: i = 0 and 20 give Frame although
                // they also divide by 4 or 5. The value 12 gives Worker through % 6, 15 gives
                // Grass, 8 gives Worker through % 4 and 9 gives Stone. Remaining indices such as 7
                // use GetGrassDetailSlot, here GrassDetailB.
                var slot = i % 10 == 0
                    ? GeneralPrefabSlot.Frame
                    : i % 6 == 0
                        ? GeneralPrefabSlot.Worker
                        : i % 5 == 0
                            ? GeneralPrefabSlot.Grass
                            : i % 4 == 0
                                ? GeneralPrefabSlot.Worker
                                : i % 3 == 0
                                    ? GeneralPrefabSlot.Stone
                                    : GetGrassDetailSlot(i);

                if (TryInstantiateGeneral(
                    prefabCatalog,
                    slot,
                    $"ForestDetail_{i:00}",
                    new Vector3(x, 0.04f, z),
                    Quaternion.Euler(0f, i * 41f, 0f),
                    root,
                    out var detail))
                {
                    // Only successfully created details are flagged static; failed slots leave no
                    // object.
                    detail.isStatic = true;
                }
            }
        }

        /// <summary>
        /// Lays one thin, shadowless dust patch on every road tile in world.RoadTiles. Each patch
        /// is nudged by -0.16, 0 or 0.16 in x, by ±0.15 in z by parity, and yawed between -16° and
        /// 16°, so repeated tiles do not look identical. An empty tile list creates nothing.
        /// </summary>
        private static void CreateRoadSurfaceBreakup(Transform root, SimWorld world, BlockoutMaterials materials)
        {
            var roadTiles = world.RoadTiles;
            for (var i = 0; i < roadTiles.Count; i++)
            {
                // The y of 0.092 lifts the patch slightly above the tile surface.
                var dustPosition = ToWorld(roadTiles[i]) + new Vector3((i % 3 - 1) * 0.16f, 0.092f, i % 2 == 0 ? 0.15f : -0.15f);
                var dust = Cube($"RoadDust_{i:000}", dustPosition, new Vector3(0.86f, 0.012f, 0.42f), materials.RoadPatch, root, ShadowCastingMode.Off, true);
                dust.transform.localRotation = Quaternion.Euler(0f, (i % 5 - 2) * 8f, 0f);
            }
        }

        /// <summary>
        /// Adds seven flat highlight strips along the river near x = -39, spaced 7.4 apart in z
        /// from -23 to 21.4. Their yaw steps from -9° to 15°.
        /// </summary>
        private static void CreateWaterSurfaceBreakup(Transform root, BlockoutMaterials materials)
        {
            for (var i = 0; i < 7; i++)
            {
                var zPos = -23f + i * 7.4f;
                var highlight = Cube($"RiverHighlight_{i:00}", new Vector3(-39.2f + (i % 3) * 0.6f, 0.064f, zPos), new Vector3(6.7f, 0.014f, 0.34f), materials.WaterHighlight, root, ShadowCastingMode.Off, true);
                highlight.transform.localRotation = Quaternion.Euler(0f, -9f + i * 4f, 0f);
                highlight.isStatic = true;
            }
        }

        /// <summary>
        /// Creates a view for every simulated building. The catalog prefab is tried first, and only
        /// on failure is a procedural blockout chosen by building kind. Kinds without a case get no
        /// view at all. The town hall's era banner is also only added on this fallback path.
        /// </summary>
        private static void CreateBuildings(Transform root, SimWorld world, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            foreach (var building in world.Buildings)
            {
                if (!TryInstantiateBuildingPrefab(root, building, prefabCatalog))
                {
                    switch (building.Kind)
                    {
                        case BuildingKind.TownHall:
                            Building(root, building, "Ратуша", new Vector3(3.2f, 1.5f, 3.2f), materials.Stone, materials.Straw);
                            // EraBanner looks up an existing child of root by name and adds
                            // nothing if none is found. It therefore has to come after the town
                            // hall blockout, as it does here.
                            EraBanner(root, building, world.CurrentEraIndex, materials);
                            break;
                        case BuildingKind.Storage:
                            Storage(root, building, materials, prefabCatalog);
                            break;
                        case BuildingKind.House:
                            Building(root, building, "Хижина", new Vector3(2.1f, 0.95f, 2f), materials.Wood, materials.Straw);
                            break;
                        case BuildingKind.Gatherer:
                            Building(root, building, "Собиратели", new Vector3(2.4f, 0.8f, 2.2f), materials.Wood, materials.Straw);
                            break;
                        case BuildingKind.Woodcutter:
                            Building(root, building, "Лесоруб", new Vector3(2.2f, 0.9f, 2f), materials.Wood, materials.Straw);
                            // The log pile is placed in the same space as the building position
                            // plus a fixed offset, beside the hut rather than under its holder.
                            Cube("LogPile", ToWorld(building.Position) + new Vector3(1.35f, 0.22f, -0.75f), new Vector3(0.9f, 0.32f, 0.55f), materials.Wood, root);
                            break;
                        case BuildingKind.StoneMine:
                            StonePit(root, building, materials);
                            break;
                        case BuildingKind.CopperMine:
                            CopperMine(root, building, materials);
                            break;
                        case BuildingKind.TinMine:
                            OreMine(root, building, materials, "Оловянный рудник", materials.Stone, materials.Water);
                            break;
                        case BuildingKind.ClayPit:
                            OreMine(root, building, materials, "Глиняный карьер", materials.Field, materials.Bread);
                            break;
                        case BuildingKind.IronMine:
                            OreMine(root, building, materials, "Железный рудник", materials.Stone, materials.Marker);
                            break;
                        case BuildingKind.CoalMine:
                            OreMine(root, building, materials, "Угольная шахта", materials.Marker, materials.Stone);
                            break;
                        case BuildingKind.Farm:
                            Field(root, building, materials, prefabCatalog);
                            break;
                        case BuildingKind.FlaxField:
                            FlaxField(root, building, materials);
                            break;
                        case BuildingKind.Mill:
                            Building(root, building, "Мельница", new Vector3(2.4f, 1.4f, 2.4f), materials.Wood, materials.Straw);
                            MarkerWheel(root, building);
                            break;
                        case BuildingKind.Bakery:
                            Building(root, building, "Пекарня", new Vector3(2.4f, 1.2f, 2.2f), materials.Bread, materials.Straw);
                            break;
                        case BuildingKind.Toolsmith:
                            Toolmaker(root, building, materials);
                            break;
                        case BuildingKind.BronzeSmelter:
                            BronzeSmelter(root, building, materials);
                            break;
                        case BuildingKind.PotteryKiln:
                            PotteryWorkshop(root, building, materials);
                            break;
                        case BuildingKind.IronsmithForge:
                            SteelForge(root, building, materials);
                            break;
                        case BuildingKind.Weaver:
                            Workshop(root, building, materials, "Ткацкая", materials.Wood, materials.Grass);
                            break;
                        case BuildingKind.PartsWorkshop:
                            PartsWorkshop(root, building, materials);
                            break;
                        case BuildingKind.MachineFactory:
                            MachineFactory(root, building, materials);
                            break;
                        case BuildingKind.ApplianceWorkshop:
                            ApplianceWorkshop(root, building, materials);
                            break;
                        case BuildingKind.OilWell:
                            OilWell(root, building, materials);
                            break;
                        case BuildingKind.Refinery:
                            Refinery(root, building, materials);
                            break;
                        case BuildingKind.PowerPlant:
                            PowerPlant(root, building, materials);
                            break;
                        case BuildingKind.ElectronicsFactory:
                            ElectronicsFactory(root, building, materials);
                            break;
                        case BuildingKind.SiliconMine:
                            SiliconMine(root, building, materials);
                            break;
                        case BuildingKind.ChipFab:
                            ChipFab(root, building, materials);
                            break;
                        case BuildingKind.DataCenter:
                            DataCenter(root, building, materials);
                            break;
                        case BuildingKind.AiCore:
                            AiCore(root, building, materials);
                            break;
                        case BuildingKind.Spaceport:
                            Spaceport(root, building, materials);
                            break;
                        case BuildingKind.Market:
                            Market(root, building, materials);
                            break;
                        case BuildingKind.Well:
                            Building(root, building, "Колодец", new Vector3(1.6f, 0.8f, 1.6f), materials.Stone, materials.Water);
                            break;
                        case BuildingKind.FireBrigade:
                            Building(root, building, "Пожарные", new Vector3(1.4f, 1.4f, 1.4f), materials.Wood, materials.Marker);
                            break;
                        case BuildingKind.Healer:
                            Building(root, building, "Лекарь", new Vector3(1.9f, 0.9f, 1.8f), materials.Wood, materials.Grass);
                            break;
                        case BuildingKind.Barracks:
                            Building(root, building, "Казармы", new Vector3(2.8f, 1.2f, 2.4f), materials.Wood, materials.Marker);
                            break;
                        case BuildingKind.HeroBase:
                            HeroBase(root, building, materials);
                            break;
                        case BuildingKind.Wall:
                            Wall(root, building, materials);
                            break;
                        case BuildingKind.WatchTower:
                            WatchTower(root, building, materials);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the hero object, built from the Worker prefab when available and otherwise from
        /// a capsule primitive. Both start at the zero position with identity rotation, so
        /// placement is left to the caller. Cape, armour, blade, marker and label are then attached
        /// under the hero transform so they follow its movement.
        /// </summary>
        private static GameObject CreateHeroObject(Transform root, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            GameObject hero;
            if (!TryInstantiateGeneral(prefabCatalog, GeneralPrefabSlot.Worker, "SimHero", Vector3.zero, Quaternion.identity, root, out hero))
            {
                hero = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                hero.name = "SimHero";
                // Passing false keeps the capsule's local values instead of preserving a world
                // pose, so it sits at root's origin.
                hero.transform.SetParent(root, false);
                hero.transform.localScale = new Vector3(0.55f, 0.92f, 0.55f);

                var renderer = hero.GetComponent<Renderer>();
                // Material and shadows are only set when the primitive actually has a Renderer.
                if (renderer != null)
                {
                    renderer.sharedMaterial = materials.Worker;
                    ConfigureRendererShadows(renderer, ShadowCastingMode.On, true);
                }
            }

            // Enlarges by 1.22 only when HasSkinnedCharacter reports a skinned model. The capsule
            // fallback keeps its own 0.55 × 0.92 scale unchanged.
            var heroScale = HasSkinnedCharacter(hero) ? new Vector3(1.22f, 1.22f, 1.22f) : Vector3.one;
            hero.transform.localScale = Vector3.Scale(hero.transform.localScale, heroScale);

            Cube("HeroCape", new Vector3(0f, 0.98f, -0.34f), new Vector3(0.46f, 0.68f, 0.06f), materials.Marker, hero.transform);
            Cube("HeroShoulderLeft", new Vector3(-0.26f, 1.18f, 0.03f), new Vector3(0.22f, 0.12f, 0.24f), materials.Stone, hero.transform);
            Cube("HeroShoulderRight", new Vector3(0.26f, 1.18f, 0.03f), new Vector3(0.22f, 0.12f, 0.24f), materials.Stone, hero.transform);
            // The blade is tilted 28° about z so it reads as a held weapon rather than a vertical
            // bar.
            Cube("HeroBlade", new Vector3(0.34f, 0.84f, 0.2f), new Vector3(0.08f, 0.86f, 0.08f), materials.WaterHighlight, hero.transform).transform.localRotation = Quaternion.Euler(0f, 0f, -28f);
            Cube("HeroMarker", new Vector3(0f, 1.82f, 0f), new Vector3(0.38f, 0.1f, 0.38f), materials.Bread, hero.transform, ShadowCastingMode.Off);
            Label("Герой", new Vector3(0f, 2.08f, 0f), hero.transform);

            return hero;
        }

        /// <summary>
        /// Builds the hero base blockout under an empty container: yard, hall with a 45°-turned
        /// roof, quest board, map table, weapon rack, trophy banner and campfire, plus two animated
        /// pieces. The base is then registered through RegisterBuildingView with a footprint size
        /// of 5.1 × 2.7 × 4.5.
        /// </summary>
        private static void HeroBase(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var go = new GameObject($"HeroBase_{building.Id:00}");
            go.transform.SetParent(root, false);
            // Position is assigned after parenting, so the container lands at the building's world
            // position whatever root's transform is.
            go.transform.position = ToWorld(building.Position);

            Cube("HeroYard", new Vector3(0f, 0.06f, 0f), new Vector3(4.7f, 0.12f, 4.1f), materials.Field, go.transform, ShadowCastingMode.Off);
            Cube("HeroHall", new Vector3(-0.55f, 0.82f, 0.25f), new Vector3(2.65f, 1.25f, 2.05f), materials.Stone, go.transform);
            Cube("HeroHallRoof", new Vector3(-0.55f, 1.56f, 0.25f), new Vector3(3.15f, 0.34f, 2.45f), materials.Marker, go.transform).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            Cube("QuestBoard", new Vector3(1.45f, 0.72f, -1.18f), new Vector3(1.25f, 0.95f, 0.16f), materials.Wood, go.transform);
            // The last numeric argument is derived from building.Id, so each hero base gets a
            // different value for its quest marker animation.
            AnimatedCube("QuestMarker", new Vector3(1.45f, 1.42f, -1.3f), new Vector3(0.32f, 0.32f, 0.06f), materials.Bread, go.transform, new Vector3(0f, 0f, 0f), 0.05f, 3.1f, 0.08f, 4.3f, building.Id * 0.17f, ShadowCastingMode.Off, false);
            Cube("MapTable", new Vector3(0.8f, 0.42f, 0.58f), new Vector3(1.25f, 0.24f, 0.82f), materials.Wood, go.transform);
            Cube("MapScroll", new Vector3(0.8f, 0.58f, 0.58f), new Vector3(1.05f, 0.05f, 0.62f), materials.Straw, go.transform, ShadowCastingMode.Off);
            Cube("WeaponRack", new Vector3(1.95f, 0.86f, 0.82f), new Vector3(0.2f, 1.2f, 1.25f), materials.Marker, go.transform);
            Cube("TrophyPole", new Vector3(-1.95f, 1.08f, -1.05f), new Vector3(0.16f, 1.9f, 0.16f), materials.Wood, go.transform);
            Cube("TrophyBanner", new Vector3(-1.72f, 1.78f, -1.05f), new Vector3(0.58f, 0.46f, 0.06f), materials.Bread, go.transform);
            Cube("CampfireRing", new Vector3(1.62f, 0.16f, 1.42f), new Vector3(0.86f, 0.12f, 0.86f), materials.Stone, go.transform);
            AnimatedCube("CampfireGlow", new Vector3(1.62f, 0.38f, 1.42f), new Vector3(0.42f, 0.38f, 0.42f), materials.Bread, go.transform, new Vector3(0f, 90f, 0f), 0.04f, 4f, 0.11f, 5f, building.Id * 0.11f, ShadowCastingMode.Off, false);
            Label("База героев", new Vector3(0f, 2.38f, 0f), go.transform);

            // Status marker and view registration come last, after every child exists.
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(5.1f, 2.7f, 4.5f));
        }

        /// <summary>
        /// Decorates the town hall holder with a flagpole, flag and trims, an emblem from era 2
        /// onward, and an era label. The accent colour is chosen by era index. For era 3 the flag
        /// uses Marker and the emblem Stone; for era 5 the flag uses WaterHighlight and the emblem
        /// Marker.
        /// </summary>
        private static void EraBanner(Transform root, SimBuilding building, int eraIndex, BlockoutMaterials materials)
        {
            // Finds the holder by its generated name directly under root. A missing holder makes
            // the whole banner a no-op.
            var holder = root.Find(GetBuildingHolderName(building));
            if (holder == null)
            {
                return;
            }

            // Thresholds are checked from the top down. Era 6 and above share Bread with era 2,
            // eras 4 and 5 both give WaterHighlight, and eras 0, 1 and negative values fall back
            // to Grass.
            var accent = eraIndex >= 6
                ? materials.Bread
                : eraIndex >= 5
                    ? materials.WaterHighlight
                    : eraIndex >= 4
                        ? materials.WaterHighlight
                        : eraIndex >= 3
                            ? materials.Marker
                            : eraIndex == 2
                                ? materials.Bread
                                : materials.Grass;

            Cube("EraFlagPole", new Vector3(1.85f, 2.35f, -1.35f), new Vector3(0.08f, 1.3f, 0.08f), materials.Wood, holder);
            Cube("EraFlag", new Vector3(2.25f, 2.82f, -1.35f), new Vector3(0.8f, 0.42f, 0.06f), accent, holder);
            Cube("EraFlagTrimTop", new Vector3(2.25f, 3.06f, -1.35f), new Vector3(0.86f, 0.06f, 0.07f), materials.Wood, holder);
            Cube("EraFlagTrimBottom", new Vector3(2.25f, 2.58f, -1.35f), new Vector3(0.86f, 0.06f, 0.07f), materials.Wood, holder);

            if (eraIndex >= 2)
            {
                Cube("EraEmblem", new Vector3(2.25f, 2.82f, -1.4f), new Vector3(0.26f, 0.26f, 0.04f), eraIndex >= 4 ? materials.Marker : materials.Stone, holder);
                // The glow sits slightly in front of the emblem (z -1.45 against -1.4) so the two
                // do not overlap in depth.
                AnimatedCube("EraEmblemGlow", new Vector3(2.25f, 2.82f, -1.45f), new Vector3(0.34f, 0.34f, 0.035f), accent, holder, new Vector3(0f, 0f, 0f), 0f, 1f, 0.08f, 3.2f, eraIndex * 0.31f, ShadowCastingMode.Off, false);
            }

            Label(GetEraMarkerLabel(eraIndex), new Vector3(0f, 3.18f, 0f), holder);
        }

        /// <summary>
        /// Maps era indices 2 through 6 to their own labels. Every other value, including 0, 1 and
        /// anything above 6, gets the default label.
        /// </summary>
        private static string GetEraMarkerLabel(int eraIndex)
        {
            switch (eraIndex)
            {
                case 2:
                    return "Бронза";
                case 3:
                    return "Железо";
                case 4:
                    return "Индустрия";
                case 5:
                    return "Нефть";
                case 6:
                    return "ИИ";
                default:
                    return "Камень";
            }
        }

        /// <summary>
        /// Builds a wall segment from a stone base, a wider stone cap and a wooden brace. It is
        /// named from kind and id, with the id padded to two digits. It is then given a label, a
        /// status marker and a registered view size of 2.1 × 1.6 × 1.2.
        /// </summary>
        private static void Wall(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var wall = new GameObject($"{building.Kind}_{building.Id:00}");
            wall.transform.SetParent(root, false);
            // As with HeroBase, the world position is set after SetParent so it does not depend on
            // root's offset.
            wall.transform.position = ToWorld(building.Position);

            Cube("WallBase", new Vector3(0f, 0.42f, 0f), new Vector3(1.72f, 0.84f, 0.42f), materials.Stone, wall.transform);
            Cube("WallCap", new Vector3(0f, 0.94f, 0f), new Vector3(1.86f, 0.22f, 0.52f), materials.Stone, wall.transform);
            Cube("WoodBrace", new Vector3(0f, 0.54f, 0.26f), new Vector3(1.52f, 0.1f, 0.1f), materials.Wood, wall.transform);

            Label("Стена", new Vector3(0f, 1.45f, 0f), wall.transform);
            CreateStatusMarker(wall.transform);
            RegisterBuildingView(wall, building, new Vector3(2.1f, 1.6f, 1.2f));
        }
    }
}
