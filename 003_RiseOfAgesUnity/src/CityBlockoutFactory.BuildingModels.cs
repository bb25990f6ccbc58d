/*
 * Builds placeholder 3D models for individual simulation buildings out of named, scaled cubes and
 * a floating text label. Each method creates one GameObject named from the building's kind (or a
 * fixed prefix) and its two-digit id, parents it under root, moves it to the world point from
 * ToWorld, then adds child parts positioned relative to that object. Every method finishes the
 * same way: a label, a status marker, then RegisterBuildingView with an extent vector sized for
 * that model. Storage alone consults a prefab catalog, falling back to cubes for two of its three
 * decor slots when a prefab cannot be instantiated.
 */
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// Raised lookout with four corner legs, a wooden platform, an overhanging straw roof and a
        /// marker-material rack; its label sits at 3 and its registered extent is 3.2 tall.
        /// </summary>
        private static void WatchTower(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            // The {1:00} format zero-pads the id to at least two digits, so id 5 gives a name
            // ending in _05, while id 123 stays 123.
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            // Passing false keeps the object's local values instead of preserving its world pose;
            // the world position is set explicitly right after, so the model ends up at
            // ToWorld(building.Position) whatever root's transform is.
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            // Legs sit at plus or minus 0.62 on x and z, one per corner; each is 1.9 tall and
            // centred at 0.95, so with centred cubes they span 0 to 1.9 and the platform centred
            // at 1.92 rests on their tops.
            Cube("TowerLegA", new Vector3(-0.62f, 0.95f, -0.62f), new Vector3(0.2f, 1.9f, 0.2f), materials.Wood, go.transform);
            Cube("TowerLegB", new Vector3(0.62f, 0.95f, -0.62f), new Vector3(0.2f, 1.9f, 0.2f), materials.Wood, go.transform);
            Cube("TowerLegC", new Vector3(-0.62f, 0.95f, 0.62f), new Vector3(0.2f, 1.9f, 0.2f), materials.Wood, go.transform);
            Cube("TowerLegD", new Vector3(0.62f, 0.95f, 0.62f), new Vector3(0.2f, 1.9f, 0.2f), materials.Wood, go.transform);
            Cube("Platform", new Vector3(0f, 1.92f, 0f), new Vector3(1.75f, 0.26f, 1.75f), materials.Wood, go.transform);
            // The roof is 2.05 wide against the platform's 1.75, so it overhangs by 0.15 on each
            // side.
            Cube("Roof", new Vector3(0f, 2.42f, 0f), new Vector3(2.05f, 0.34f, 2.05f), materials.Straw, go.transform);
            Cube("ArrowRack", new Vector3(0f, 2.12f, -0.88f), new Vector3(0.92f, 0.12f, 0.14f), materials.Marker, go.transform);
            Label("Башня", new Vector3(0f, 3f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(2.4f, 3.2f, 2.4f));
        }

        /// <summary>
        /// Generic box-plus-roof model whose label text, size and both materials come from the
        /// caller; every other measurement is derived from size, so callers only pick dimensions.
        /// </summary>
        private static void Building(
            Transform root,
            SimBuilding building,
            string label,
            Vector3 size,
            Material body,
            Material roof)
        {
            var pos = ToWorld(building.Position);
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = pos;

            // Centring the body at half its height makes a size.y-tall box span from 0 to size.y
            // when the cube is centred on its position.
            Cube("Body", new Vector3(0f, size.y * 0.5f, 0f), size, body, go.transform);
            // The roof is 0.45 wider and deeper than the body and centred 0.35 above its top; for
            // size (2, 1.5, 2) that gives a 2.45 x 0.45 x 2.45 roof at y 1.85 and a label at y
            // 2.5.
            var roofObj = Cube("Roof", new Vector3(0f, size.y + 0.35f, 0f), new Vector3(size.x + 0.45f, 0.45f, size.z + 0.45f), roof, go.transform);
            // This sets world rotation rather than localRotation, so the 45 degree turn is
            // measured against world axes instead of being added to root's rotation.
            roofObj.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
            Label(label, new Vector3(0f, size.y + 1.0f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            // The extent adds 0.6 on x and z and 1.1 on y, covering the 0.45 roof overhang and
            // reaching just past the label at size.y + 1.0; for size (2, 1.5, 2) it is 2.6 on
            // every axis.
            RegisterBuildingView(go, building, new Vector3(size.x + 0.6f, size.y + 1.1f, size.z + 0.6f));
        }

        /// <summary>
        /// Warehouse on a stone footing with a rotated straw roof, front door and sign, plus decor
        /// that prefers catalog prefabs over cubes.
        /// </summary>
        private static void Storage(Transform root, SimBuilding building, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            // Unlike the other models, the name uses the literal prefix Storage_ instead of
            // building.Kind, so id 3 gives Storage_03.
            var go = new GameObject(string.Format("Storage_{0:00}", building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            Cube("StoneFooting", new Vector3(0f, 0.12f, 0f), new Vector3(3.25f, 0.24f, 2.85f), materials.Stone, go.transform);
            Cube("WarehouseBody", new Vector3(0f, 0.82f, 0f), new Vector3(2.75f, 1.34f, 2.28f), materials.Wood, go.transform);
            var roof = Cube("WarehouseRoof", new Vector3(0f, 1.68f, 0f), new Vector3(3.35f, 0.46f, 2.88f), materials.Straw, go.transform);
            // Here the 45 degree turn uses localRotation, so it is relative to the parent object.
            roof.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            Cube("WideDoor", new Vector3(0f, 0.58f, -1.17f), new Vector3(0.98f, 0.92f, 0.08f), materials.Stone, go.transform);
            Cube("SignBoard", new Vector3(0f, 1.28f, -1.24f), new Vector3(1.16f, 0.34f, 0.08f), materials.Marker, go.transform);
            // A false return means the catalog could not supply the crate, and a cube of the same
            // name is built instead; the cube is centred at 0.42 rather than the prefab's 0.45.
            if (!TryInstantiateGeneralChild(prefabCatalog, GeneralPrefabSlot.DecorCrate, "CrateStack_00", new Vector3(-1.15f, 0.45f, -1.35f), Quaternion.Euler(0f, 18f, 0f), go.transform))
            {
                Cube("CrateStack_00", new Vector3(-1.15f, 0.42f, -1.35f), new Vector3(0.55f, 0.45f, 0.55f), materials.Wood, go.transform);
            }
            // Same prefab-or-cube fallback for the hay, with the cube built from the crop
            // material.
            if (!TryInstantiateGeneralChild(prefabCatalog, GeneralPrefabSlot.DecorHay, "HayBundle", new Vector3(1.14f, 0.36f, -1.32f), Quaternion.Euler(0f, -18f, 0f), go.transform))
            {
                Cube("HayBundle", new Vector3(1.14f, 0.32f, -1.32f), new Vector3(0.72f, 0.36f, 0.5f), materials.Crop, go.transform);
            }
            // The cart has no fallback, so its return value is ignored and the warehouse simply
            // lacks a cart when the slot yields nothing.
            TryInstantiateGeneralChild(prefabCatalog, GeneralPrefabSlot.DecorCart, "HandCart", new Vector3(1.65f, 0.04f, 0.72f), Quaternion.Euler(0f, -34f, 0f), go.transform);
            Label("Склад", new Vector3(0f, 2.35f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(3.8f, 2.5f, 3.4f));
        }

        /// <summary>
        /// Quarry model: a flat ground slab, three stone piles of decreasing size and a timber
        /// brace.
        /// </summary>
        private static void StonePit(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            // The base is only 0.12 thick and passes ShadowCastingMode.Off, so the flat ground
            // piece casts no shadow onto the terrain around it.
            Cube("PitBase", new Vector3(0f, 0.06f, 0f), new Vector3(3.8f, 0.12f, 3.2f), materials.Field, go.transform, ShadowCastingMode.Off);
            Cube("StonePile_00", new Vector3(-0.8f, 0.35f, -0.45f), new Vector3(0.8f, 0.55f, 0.7f), materials.Stone, go.transform);
            Cube("StonePile_01", new Vector3(0.25f, 0.28f, 0.2f), new Vector3(0.7f, 0.45f, 0.65f), materials.Stone, go.transform);
            Cube("StonePile_02", new Vector3(0.95f, 0.23f, -0.2f), new Vector3(0.55f, 0.38f, 0.5f), materials.Stone, go.transform);
            Cube("TimberBrace", new Vector3(0f, 0.55f, 1.15f), new Vector3(2.4f, 0.18f, 0.18f), materials.Wood, go.transform);
            Label("Каменоломня", new Vector3(0f, 1.25f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(4.1f, 1.4f, 3.5f));
        }

        /// <summary>
        /// Workshop built from a bench, anvil, tool rack and a tilted lean-to roof.
        /// </summary>
        private static void Toolmaker(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            Cube("Bench", new Vector3(0f, 0.5f, 0f), new Vector3(2.2f, 0.45f, 1.35f), materials.Wood, go.transform);
            Cube("Anvil", new Vector3(-0.45f, 0.92f, 0f), new Vector3(0.55f, 0.32f, 0.55f), materials.Stone, go.transform);
            Cube("ToolRack", new Vector3(0.75f, 0.98f, 0f), new Vector3(0.18f, 0.95f, 1.1f), materials.Marker, go.transform);
            // The roof depth uses the shared TileSize constant instead of a literal, so it follows
            // whatever tile size the factory defines.
            var leanTo = Cube("LeanToRoof", new Vector3(0f, 1.55f, 0f), new Vector3(2.7f, 0.28f, TileSize), materials.Straw, go.transform);
            // A world-space 8 degree roll about z tilts the lean-to along its 2.7 length, lifting
            // one end and lowering the other.
            leanTo.transform.rotation = Quaternion.Euler(0f, 0f, 8f);
            Label("Мастерская", new Vector3(0f, 2.05f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(3f, 2.25f, 2.2f));
        }

        /// <summary>
        /// Smelter made of a stone base and furnace, a tall chimney, ore and charcoal piles, a
        /// mold, bellows and an ore cart.
        /// </summary>
        private static void BronzeSmelter(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            Cube("StoneBase", new Vector3(0f, 0.35f, 0f), new Vector3(2.4f, 0.7f, 2f), materials.Stone, go.transform);
            // The furnace, centred at 0.95 and 0.85 tall, spans about 0.53 to 1.38, so it overlaps
            // the 0.7-tall base instead of floating above it.
            Cube("FurnaceBody", new Vector3(0f, 0.95f, 0f), new Vector3(1.35f, 0.85f, 1.2f), materials.Stone, go.transform);
            Cube("Chimney", new Vector3(0.48f, 1.72f, 0.22f), new Vector3(0.34f, 1f, 0.34f), materials.Stone, go.transform);
            Cube("PouringMold", new Vector3(0.92f, 0.55f, -0.72f), new Vector3(0.74f, 0.22f, 0.42f), materials.Marker, go.transform);
            Cube("OrePile", new Vector3(-1.15f, 0.35f, 0.35f), new Vector3(0.65f, 0.42f, 0.65f), materials.Stone, go.transform);
            Cube("CharcoalBin", new Vector3(1.15f, 0.32f, 0.32f), new Vector3(0.65f, 0.36f, 0.65f), materials.Marker, go.transform);
            // Both glow strips reuse the bread material, and the thin 0.08 depth keeps the front
            // strip a flat panel on the furnace face.
            Cube("WarmGlow", new Vector3(0f, 1.12f, -0.62f), new Vector3(0.72f, 0.18f, 0.08f), materials.Bread, go.transform);
            // The casting channel is only 0.08 thick and lies near the ground, so its shadow is
            // turned off like the other flat pieces.
            Cube("CastingChannel", new Vector3(0.44f, 0.49f, -0.82f), new Vector3(1.18f, 0.08f, 0.14f), materials.Bread, go.transform, ShadowCastingMode.Off);
            Cube("Bellows", new Vector3(-0.82f, 0.82f, -0.54f), new Vector3(0.48f, 0.34f, 0.28f), materials.Wood, go.transform);
            Cube("OreCart", new Vector3(-1.38f, 0.30f, -0.72f), new Vector3(0.58f, 0.28f, 0.42f), materials.Wood, go.transform);
            Label("Бронза", new Vector3(0f, 1.95f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(3.2f, 2.15f, 2.6f));
        }

        /// <summary>
        /// Pottery yard with a kiln and its glow panel, pot stacks, a drying shelf, a wheel and a
        /// clay tub on a shadowless ground slab.
        /// </summary>
        private static void PotteryWorkshop(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            // The yard slab is 0.1 thick and turns shadows off, matching the quarry's ground
            // piece.
            Cube("ClayYard", new Vector3(0f, 0.05f, 0f), new Vector3(3f, 0.1f, 2.8f), materials.Field, go.transform, ShadowCastingMode.Off);
            Cube("Kiln", new Vector3(-0.55f, 0.72f, 0f), new Vector3(1f, 1.25f, 1f), materials.Stone, go.transform);
            Cube("KilnGlow", new Vector3(-0.55f, 0.58f, -0.54f), new Vector3(0.52f, 0.24f, 0.08f), materials.Bread, go.transform);
            Cube("PotStackA", new Vector3(0.74f, 0.32f, -0.54f), new Vector3(0.42f, 0.46f, 0.42f), materials.Bread, go.transform);
            Cube("PotStackB", new Vector3(1.05f, 0.24f, 0.12f), new Vector3(0.32f, 0.36f, 0.32f), materials.Bread, go.transform);
            Cube("DryingShelf", new Vector3(0.72f, 0.78f, 0.78f), new Vector3(1.25f, 0.18f, 0.42f), materials.Wood, go.transform);
            Cube("PotterWheel", new Vector3(0.58f, 0.24f, 0f), new Vector3(0.62f, 0.12f, 0.62f), materials.Wood, go.transform);
            Cube("ClayTub", new Vector3(1.18f, 0.28f, 0.78f), new Vector3(0.58f, 0.32f, 0.44f), materials.Field, go.transform);
            Label("Гончарня", new Vector3(0f, 1.85f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(3.4f, 2f, 3.2f));
        }

        /// <summary>
        /// Forge on a stone floor with a glowing forge body, tall chimney, anvil, coal bin, slag
        /// channel, ingot rack and hammer stand.
        /// </summary>
        private static void SteelForge(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            Cube("StoneFloor", new Vector3(0f, 0.08f, 0f), new Vector3(3.4f, 0.16f, 2.8f), materials.Stone, go.transform);
            Cube("ForgeBody", new Vector3(-0.45f, 0.78f, 0f), new Vector3(1.35f, 1.25f, 1.25f), materials.Marker, go.transform);
            Cube("ForgeGlow", new Vector3(-0.45f, 0.62f, -0.66f), new Vector3(0.74f, 0.22f, 0.08f), materials.Bread, go.transform);
            // The chimney, centred at 1.85 and 1.42 tall, reaches about 2.56, so the label at 2.70
            // is placed just above its top.
            Cube("TallChimney", new Vector3(0.18f, 1.85f, 0.18f), new Vector3(0.38f, 1.42f, 0.38f), materials.Stone, go.transform);
            Cube("Anvil", new Vector3(0.92f, 0.48f, -0.42f), new Vector3(0.68f, 0.32f, 0.52f), materials.Stone, go.transform);
            Cube("CoalBin", new Vector3(1.1f, 0.34f, 0.58f), new Vector3(0.72f, 0.42f, 0.62f), materials.Marker, go.transform);
            Cube("SlagChannel", new Vector3(0.12f, 0.30f, -0.72f), new Vector3(1.5f, 0.10f, 0.18f), materials.Bread, go.transform, ShadowCastingMode.Off);
            // The ingot rack reuses the water highlight material, which sets it apart from the
            // stone and marker parts around it.
            Cube("SteelIngotRack", new Vector3(1.25f, 0.38f, -1.02f), new Vector3(0.88f, 0.20f, 0.36f), materials.WaterHighlight, go.transform);
            Cube("HammerStand", new Vector3(1.48f, 0.86f, 0.06f), new Vector3(0.18f, 0.92f, 0.18f), materials.Wood, go.transform);
            Label("Сталелитейня", new Vector3(0f, 2.70f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(3.8f, 3.0f, 3.2f));
        }

        /// <summary>
        /// Parts workshop with a wooden body under a rotated marker-material roof, a bench with two
        /// trays, a chimney and a small gear sign.
        /// </summary>
        private static void PartsWorkshop(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            Cube("StoneFloor", new Vector3(0f, 0.08f, 0f), new Vector3(3.4f, 0.16f, 2.8f), materials.Stone, go.transform);
            Cube("WorkshopBody", new Vector3(-0.25f, 0.78f, 0.08f), new Vector3(2.25f, 1.12f, 1.65f), materials.Wood, go.transform);
            var roof = Cube("TinRoof", new Vector3(-0.25f, 1.55f, 0.08f), new Vector3(2.75f, 0.28f, 2.05f), materials.Marker, go.transform);
            // The roof is turned by localRotation, the same as the warehouse and factory roofs.
            roof.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            Cube("WorkBench", new Vector3(1.05f, 0.52f, -1.02f), new Vector3(1.25f, 0.34f, 0.48f), materials.Wood, go.transform);
            Cube("PartsTrayA", new Vector3(0.75f, 0.86f, -1.05f), new Vector3(0.42f, 0.16f, 0.34f), materials.Marker, go.transform);
            Cube("PartsTrayB", new Vector3(1.32f, 0.86f, -1.05f), new Vector3(0.42f, 0.16f, 0.34f), materials.Stone, go.transform);
            // The sign is 0.62 deep and centred at z -0.82, so its front face lies near z -1.13,
            // where the first tooth is placed.
            Cube("GearSign", new Vector3(0.02f, 1.24f, -0.82f), new Vector3(0.62f, 0.10f, 0.62f), materials.Marker, go.transform);
            Cube("SmallChimney", new Vector3(-0.98f, 2.02f, 0.45f), new Vector3(0.32f, 0.82f, 0.32f), materials.Stone, go.transform);
            // Tooth A sits on the sign's front edge at x 0.02, while B and C sit 0.26 to either
            // side and 0.1 further back, all at the sign's height of 1.24.
            Cube("GearToothA", new Vector3(0.02f, 1.24f, -1.13f), new Vector3(0.12f, 0.12f, 0.16f), materials.Stone, go.transform);
            Cube("GearToothB", new Vector3(0.28f, 1.24f, -1.03f), new Vector3(0.12f, 0.12f, 0.16f), materials.Stone, go.transform);
            Cube("GearToothC", new Vector3(-0.24f, 1.24f, -1.03f), new Vector3(0.12f, 0.12f, 0.16f), materials.Stone, go.transform);
            Label("Мех. мастерская", new Vector3(0f, 2.55f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(3.8f, 2.75f, 3.2f));
        }

        /// <summary>
        /// Largest model: a wide stone floor, main hall with a rotated iron roof, two smoke stacks,
        /// a conveyor line with machine blocks, pipes, a coal bin and a crane.
        /// </summary>
        private static void MachineFactory(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var go = new GameObject(string.Format("{0}_{1:00}", building.Kind, building.Id));
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            Cube("FactoryFloor", new Vector3(0f, 0.08f, 0f), new Vector3(4.8f, 0.16f, 3.3f), materials.Stone, go.transform);
            Cube("MainHall", new Vector3(-0.45f, 0.92f, 0f), new Vector3(3.0f, 1.55f, 2.35f), materials.Wood, go.transform);
            var roof = Cube("IronRoof", new Vector3(-0.45f, 1.87f, 0f), new Vector3(3.55f, 0.34f, 2.85f), materials.Marker, go.transform);
            roof.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            // Stack A is 1.55 tall and centred at 2.20, topping out near 2.98; stack B is shorter
            // and reaches about 2.43.
            Cube("TallStackA", new Vector3(1.35f, 2.20f, 0.72f), new Vector3(0.34f, 1.55f, 0.34f), materials.Stone, go.transform);
            Cube("TallStackB", new Vector3(1.78f, 1.88f, -0.42f), new Vector3(0.30f, 1.10f, 0.30f), materials.Stone, go.transform);
            Cube("Conveyor", new Vector3(1.25f, 0.45f, -1.50f), new Vector3(2.4f, 0.26f, 0.42f), materials.Marker, go.transform);
            Cube("MachineBlockA", new Vector3(0.62f, 0.78f, -1.52f), new Vector3(0.55f, 0.45f, 0.50f), materials.Stone, go.transform);
            Cube("MachineBlockB", new Vector3(1.45f, 0.82f, -1.52f), new Vector3(0.70f, 0.52f, 0.54f), materials.Marker, go.transform);
            Cube("CoalBin", new Vector3(-1.95f, 0.42f, 1.28f), new Vector3(0.82f, 0.50f, 0.68f), materials.Marker, go.transform);
            Cube("PipeRunA", new Vector3(0.72f, 1.72f, -1.18f), new Vector3(1.82f, 0.14f, 0.14f), materials.Stone, go.transform);
            Cube("PipeRunB", new Vector3(1.70f, 1.28f, -0.62f), new Vector3(0.14f, 0.92f, 0.14f), materials.Stone, go.transform);
            // The crane arm is 1.24 long and centred at x 1.38, so it spans about 0.76 to 2.0 at a
            // height of 2.58.
            Cube("CraneArm", new Vector3(1.38f, 2.58f, -0.24f), new Vector3(1.24f, 0.12f, 0.12f), materials.Wood, go.transform);
            // The hook hangs near the arm's outer end at x 1.94; its top at about 2.53 meets the
            // arm's underside at 2.52.
            Cube("HangingHook", new Vector3(1.94f, 2.24f, -0.24f), new Vector3(0.10f, 0.58f, 0.10f), materials.Marker, go.transform);
            Label("Машинная фабрика", new Vector3(0f, 2.95f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            // The extent is 0.4 wider and 0.5 deeper than the 4.8 x 3.3 floor, and its 3.15 height
            // sits above the label at 2.95.
            RegisterBuildingView(go, building, new Vector3(5.2f, 3.15f, 3.8f));
        }
    }
}
