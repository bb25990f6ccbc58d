/*
 * Builds blockout models for eight modern-era building kinds, each from one SimBuilding. Every
 * builder runs the same sequence: create a named GameObject, parent it under root, move it to the
 * world point that ToWorld gives for the building's position, add child cubes at local offsets,
 * add a label and a status marker, and finally call RegisterBuildingView with a size vector chosen
 * per kind. All parts are children placed relative to that node, so moving the node moves the
 * whole model. Several parts go through AnimatedCube, and its last numeric argument is often
 * scaled by the building id.
 */
using System.Collections.Generic;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// Builds the appliance workshop on a stone floor whose top is at 0.16. The floor is
        /// centered at y 0.08 and is 0.16 high, so it spans 0 to 0.16, and every other part sits on
        /// it or above it.
        /// </summary>
        private static void ApplianceWorkshop(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            // The name is the kind's and pads the id to at least two digits, as
            // GetBuildingHolderName looks it up: id 7 gives "<kind>_07", id 123 "<kind>_123". Two
            // buildings with the same id get the same object name.
            var node = new GameObject($"{building.Kind}_{building.Id:00}");
            // SetParent with false keeps the node's local values. The next line then overwrites
            // the world position, so the node lands on the building's spot wherever root itself is
            // placed.
            node.transform.SetParent(root, false);
            node.transform.position = ToWorld(building.Position);
            Cube("WorkshopFloor", new Vector3(0, 0.08f, 0), new Vector3(3.5f, 0.16f, 2.55f), materials.Stone, node.transform);
            // The body is centered at y 0.76 and is 1.08 high, so it spans 0.22 to 1.30. The roof
            // is centered at 1.5 and is 0.3 high, so it spans 1.35 to 1.65, leaving a gap of 0.05
            // between body and roof.
            Cube("CleanBody", new Vector3(-0.18f, 0.76f, 0.08f), new Vector3(2.3f, 1.08f, 1.7f), materials.Wood, node.transform);
            // The 45 degree turn is set on the object Cube returns, so it is local to the node. A
            // 2.85 by 2.1 box turned this way reaches out past the 2.3 by 1.7 body at its corners.
            Cube("SlateRoof", new Vector3(-0.18f, 1.5f, 0.08f), new Vector3(2.85f, 0.3f, 2.1f), materials.Straw, node.transform).transform.localRotation = Quaternion.Euler(0, 45f, 0);
            Cube("AssemblyTable", new Vector3(0.92f, 0.46f, -1.02f), new Vector3(1.35f, 0.3f, 0.46f), materials.Wood, node.transform);
            Cube("ApplianceBoxA", new Vector3(0.45f, 0.86f, -1.05f), new Vector3(0.42f, 0.42f, 0.32f), materials.WaterHighlight, node.transform);
            Cube("ApplianceBoxB", new Vector3(1.12f, 0.82f, -1.06f), new Vector3(0.38f, 0.36f, 0.3f), materials.Marker, node.transform);
            Cube("ClothRoll", new Vector3(-1.22f, 0.38f, -0.85f), new Vector3(0.3f, 0.62f, 0.3f), materials.Grass, node.transform);
            Cube("PartsShelf", new Vector3(1.38f, 0.88f, 0.72f), new Vector3(0.24f, 0.85f, 0.92f), materials.Stone, node.transform);
            Cube("SmallPipe", new Vector3(-0.9f, 1.84f, 0.42f), new Vector3(0.24f, 0.62f, 0.24f), materials.Stone, node.transform);
            Cube("GaugePanel", new Vector3(-0.72f, 1.04f, -0.84f), new Vector3(0.58f, 0.38f, 0.08f), materials.WaterHighlight, node.transform);
            Cube("WireRack", new Vector3(1.38f, 1.28f, 0.08f), new Vector3(0.16f, 0.76f, 0.58f), materials.Marker, node.transform);
            Cube("FinishedAppliance", new Vector3(1.55f, 0.42f, -0.82f), new Vector3(0.42f, 0.52f, 0.32f), materials.WaterHighlight, node.transform);
            // The label sits at 2.38, well above the roof top at 1.65.
            Label("Мастерская приборов", new Vector3(0, 2.38f, 0), node.transform);
            CreateStatusMarker(node.transform);
            // The size vector, 3.8 by 3.0 in x and z, is larger than the 3.5 by 2.55 floor. Each
            // builder passes its own vector here.
            RegisterBuildingView(node, building, new Vector3(3.8f, 2.6f, 3.0f));
        }

        /// <summary>
        /// Builds the oil well. Its two derricks are 2.0 tall and centered at 1.02, so they span
        /// 0.02 to 2.02, and the top beam centered at 2.02 straddles both tops.
        /// </summary>
        private static void OilWell(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var node = new GameObject($"{building.Kind}_{building.Id:00}");
            node.transform.SetParent(root, false);
            node.transform.position = ToWorld(building.Position);
            Cube("PumpBase", new Vector3(0, 0.08f, 0), new Vector3(3.4f, 0.16f, 3.2f), materials.Stone, node.transform);
            Cube("DerrickA", new Vector3(-0.52f, 1.02f, 0), new Vector3(0.18f, 2.0f, 0.18f), materials.Marker, node.transform);
            Cube("DerrickB", new Vector3(0.52f, 1.02f, 0), new Vector3(0.18f, 2.0f, 0.18f), materials.Marker, node.transform);
            Cube("TopBeam", new Vector3(0, 2.02f, 0), new Vector3(1.35f, 0.18f, 0.22f), materials.Marker, node.transform);
            // The last argument grows by 0.07 per id: id 3 gives 0.21 and id 10 gives 0.70, so
            // wells with different ids pass different values. The pump jack, counterweight, horse
            // head and brace all share z -0.78, which lines them up in one row.
            AnimatedCube("PumpJack", new Vector3(0, 1.28f, -0.78f), new Vector3(1.55f, 0.22f, 0.22f), materials.Wood, node.transform, new Vector3(28f, 0, 0), 0.04f, 2.6f, 0f, 1f, building.Id * 0.07f);
            Cube("CounterWeight", new Vector3(-0.86f, 1.05f, -0.78f), new Vector3(0.34f, 0.46f, 0.26f), materials.Stone, node.transform);
            Cube("HorseHead", new Vector3(0.92f, 1.04f, -0.78f), new Vector3(0.34f, 0.58f, 0.18f), materials.Marker, node.transform);
            Cube("WalkingBeamBrace", new Vector3(0, 1.02f, -0.78f), new Vector3(0.12f, 0.92f, 0.12f), materials.Marker, node.transform);
            // The tank spans y 0.12 to 1.04. The bands at 0.82 and 0.38 are 0.9 wide against the
            // tank's 0.82, so each stands out 0.04 on every side.
            Cube("OilTank", new Vector3(1.25f, 0.58f, 0.82f), new Vector3(0.82f, 0.92f, 0.82f), materials.Marker, node.transform);
            Cube("OilTankBandA", new Vector3(1.25f, 0.82f, 0.82f), new Vector3(0.9f, 0.08f, 0.9f), materials.Stone, node.transform);
            Cube("OilTankBandB", new Vector3(1.25f, 0.38f, 0.82f), new Vector3(0.9f, 0.08f, 0.9f), materials.Stone, node.transform);
            Cube("OilPool", new Vector3(-1.05f, 0.13f, 1.05f), new Vector3(0.88f, 0.045f, 0.62f), materials.Marker, node.transform, ShadowCastingMode.Off);
            Cube("PipeRun", new Vector3(0.2f, 0.32f, -1.22f), new Vector3(2.2f, 0.22f, 0.22f), materials.Stone, node.transform);
            // The valve steps by 0.13 per id rather than the pump jack's 0.07, so the two animated
            // parts of one well get different values. For id 2 that is 0.26 here and 0.14 above.
            AnimatedCube("PipeValve", new Vector3(-0.75f, 0.45f, -1.22f), new Vector3(0.28f, 0.28f, 0.28f), materials.Bread, node.transform, new Vector3(0f, 0f, 120f), 0f, 1f, 0f, 1f, building.Id * 0.13f);
            Label("Нефтяная скважина", new Vector3(0, 2.55f, 0), node.transform);
            CreateStatusMarker(node.transform);
            RegisterBuildingView(node, building, new Vector3(3.8f, 2.8f, 3.6f));
        }

        private static void Refinery(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            // The prefix here is the literal text Refinery, not building.Kind as in the workshop.
            // The name therefore matches the kind's form only while the kind prints as that text.
            var node = new GameObject($"Refinery_{building.Id:00}");
            node.transform.SetParent(root, false);
            node.transform.position = ToWorld(building.Position);
            Cube("RefineryPad", new Vector3(0, 0.08f, 0), new Vector3(4.8f, 0.16f, 3.3f), materials.Stone, node.transform);
            // The hall's depth is taken from TileSize, so changing that constant resizes this part
            // while its centre stays fixed.
            Cube("RefineryHall", new Vector3(-0.55f, 0.82f, 0), new Vector3(2.35f, 1.25f, TileSize), materials.Wood, node.transform);
            Cube("CrackingTowerA", new Vector3(1.05f, 1.45f, -0.55f), new Vector3(0.45f, 2.4f, 0.45f), materials.Marker, node.transform);
            Cube("CrackingTowerB", new Vector3(1.65f, 1.1f, 0.55f), new Vector3(0.38f, 1.7f, 0.38f), materials.Stone, node.transform);
            Cube("FlareStack", new Vector3(1.92f, 1.78f, -1.08f), new Vector3(0.22f, 2.9f, 0.22f), materials.Stone, node.transform);
            // The flare stack spans y 0.33 to 3.23. The cap is centered at 3.28 and is 0.2 high,
            // so it spans 3.18 to 3.38 and overlaps the stack top by 0.05. Its last argument steps
            // by 0.11 per id.
            AnimatedCube("FlareCap", new Vector3(1.92f, 3.28f, -1.08f), new Vector3(0.46f, 0.2f, 0.46f), materials.Bread, node.transform, Vector3.zero, 0.04f, 5.4f, 0.12f, 8f, building.Id * 0.11f, ShadowCastingMode.Off, false);
            Cube("FuelTank", new Vector3(-1.85f, 0.62f, 1.0f), new Vector3(0.88f, 0.95f, 0.88f), materials.Marker, node.transform);
            Cube("PlasticCrates", new Vector3(1.45f, 0.34f, 1.32f), new Vector3(1.05f, 0.38f, 0.46f), materials.WaterHighlight, node.transform);
            Cube("PipeRunA", new Vector3(0.55f, 1.08f, -0.55f), new Vector3(1.2f, 0.12f, 0.12f), materials.Stone, node.transform);
            Cube("PipeRunB", new Vector3(1.38f, 0.92f, 0), new Vector3(0.12f, 0.12f, 1.15f), materials.Stone, node.transform);
            Cube("FuelGauge", new Vector3(-1.85f, 1.18f, 0.5f), new Vector3(0.3f, 0.3f, 0.08f), materials.WaterHighlight, node.transform);
            // The label at 3.0 sits below the flare cap's top at 3.38, so the cap rises above the
            // label.
            Label("НПЗ", new Vector3(0, 3.0f, 0), node.transform);
            CreateStatusMarker(node.transform);
            RegisterBuildingView(node, building, new Vector3(5.2f, 3.2f, 3.8f));
        }

        private static void PowerPlant(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            // Like the refinery, this uses a fixed prefix instead of building.Kind.
            var node = new GameObject($"PowerPlant_{building.Id:00}");
            node.transform.SetParent(root, false);
            node.transform.position = ToWorld(building.Position);
            Cube("PlantPad", new Vector3(0, 0.08f, 0), new Vector3(4.7f, 0.16f, 3.2f), materials.Stone, node.transform);
            Cube("TurbineHall", new Vector3(-0.55f, 0.92f, 0), new Vector3(2.65f, 1.45f, 2.0f), materials.Wood, node.transform);
            // The generator's last argument steps by 0.08 per id, so id 5 gives 0.40.
            AnimatedCube("GeneratorCore", new Vector3(0.95f, 0.72f, -1.08f), new Vector3(1.30f, 0.72f, 0.58f), materials.WaterHighlight, node.transform, new Vector3(0, 0, 180), 0f, 1f, 0.04f, 5.6f, building.Id * 0.08f);
            Cube("Stack", new Vector3(1.35f, 2.0f, 0.68f), new Vector3(0.42f, 2.30f, 0.42f), materials.Marker, node.transform);
            Cube("CoolingTower", new Vector3(1.85f, 1.15f, -0.42f), new Vector3(0.84f, 1.85f, 0.84f), materials.Stone, node.transform);
            // The tower spans 0.225 to 2.075. The rim is centered at 2.15 and is 0.18 high, so it
            // spans 2.06 to 2.24; it sits on the tower top and is 0.18 wider.
            Cube("CoolingTowerRim", new Vector3(1.85f, 2.15f, -0.42f), new Vector3(1.02f, 0.18f, 1.02f), materials.Stone, node.transform);
            Cube("CableRun", new Vector3(0.2f, 0.32f, 1.35f), new Vector3(3.2f, 0.18f, 0.18f), materials.Marker, node.transform);
            Cube("PowerSign", new Vector3(-0.7f, 1.35f, -1.08f), new Vector3(0.62f, 0.62f, 0.08f), materials.Bread, node.transform);
            // Unlike the other animated parts in this method, TransformerA's last argument is the
            // constant 0.21. Every power plant therefore passes the same value, whatever its id.
            AnimatedCube("TransformerA", new Vector3(-1.85f, 0.62f, 1.05f), new Vector3(0.56f, 0.84f, 0.56f), materials.WaterHighlight, node.transform, Vector3.zero, 0f, 1f, 0.04f, 4.2f, 0.21f, ShadowCastingMode.Off, false);
            Cube("TransformerB", new Vector3(-1.18f, 0.52f, 1.08f), new Vector3(0.42f, 0.66f, 0.42f), materials.WaterHighlight, node.transform);
            Cube("PowerPole", new Vector3(2.15f, 1.05f, 1.45f), new Vector3(0.12f, 1.95f, 0.12f), materials.Wood, node.transform);
            // The pole spans 0.075 to 2.025, so this crossarm at 1.95 lies within the top 0.075 of
            // the pole.
            Cube("PowerPoleCross", new Vector3(2.15f, 1.95f, 1.45f), new Vector3(1.04f, 0.10f, 0.10f), materials.Wood, node.transform);
            Label("Электростанция", new Vector3(0, 3.0f, 0), node.transform);
            CreateStatusMarker(node.transform);
            RegisterBuildingView(node, building, new Vector3(5.1f, 3.15f, 3.7f));
        }

        /// <summary>
        /// Builds the electronics factory. Its name uses building.Kind, so the kind's text decides
        /// the prefix.
        /// </summary>
        private static void ElectronicsFactory(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var node = new GameObject($"{building.Kind}_{building.Id:00}");
            node.transform.SetParent(root, false);
            node.transform.position = ToWorld(building.Position);
            Cube("CleanPad", new Vector3(0, 0.08f, 0), new Vector3(4.7f, 0.16f, 3.2f), materials.Stone, node.transform);
            Cube("CleanRoom", new Vector3(-0.55f, 0.86f, 0), new Vector3(2.8f, 1.22f, 2.05f), materials.WaterHighlight, node.transform);
            // The assembly line's top is at 0.60. The crates at y 0.78 are 0.35 high and span
            // 0.605 to 0.955, so they rest on the line.
            Cube("AssemblyLine", new Vector3(1.02f, 0.48f, -1.25f), new Vector3(2.25f, 0.24f, 0.45f), materials.Marker, node.transform);
            Cube("CircuitCrateA", new Vector3(0.45f, 0.78f, -1.28f), new Vector3(0.42f, 0.35f, 0.34f), materials.Grass, node.transform);
            Cube("CircuitCrateB", new Vector3(1.24f, 0.78f, -1.28f), new Vector3(0.42f, 0.35f, 0.34f), materials.Bread, node.transform);
            Cube("Antenna", new Vector3(1.58f, 1.85f, 0.82f), new Vector3(0.12f, 1.2f, 0.12f), materials.Marker, node.transform);
            // The clean room is 2.05 deep and centered at z 0, so its front face is at -1.025. The
            // window is centered at -1.06 and is 0.08 thick, so it spans -1.10 to -1.02 and shows
            // just outside that face.
            Cube("CleanRoomWindow", new Vector3(-0.55f, 0.98f, -1.06f), new Vector3(1.42f, 0.42f, 0.08f), materials.Water, node.transform, ShadowCastingMode.Off);
            Cube("StaticGate", new Vector3(1.82f, 0.86f, 0.24f), new Vector3(0.18f, 1.14f, 0.92f), materials.Marker, node.transform);
            // The cable tray shares the assembly line's x and z and hangs above it at y 1.38.
            Cube("CableTray", new Vector3(1.02f, 1.38f, -1.25f), new Vector3(2.12f, 0.10f, 0.16f), materials.Stone, node.transform);
            Label("Завод электроники", new Vector3(0, 2.55f, 0), node.transform);
            CreateStatusMarker(node.transform);
            RegisterBuildingView(node, building, new Vector3(5.1f, 2.9f, 3.7f));
        }

        private static void SiliconMine(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            // Fixed prefix again, as in the refinery and power plant.
            var node = new GameObject($"SiliconMine_{building.Id:00}");
            node.transform.SetParent(root, false);
            node.transform.position = ToWorld(building.Position);
            // The base uses the Field material and is 0.12 high, so its top is at 0.12, lower than
            // the 0.16 pads of the other builders.
            Cube("WhiteQuarryBase", new Vector3(0, 0.06f, 0), new Vector3(3.8f, 0.12f, 3.2f), materials.Field, node.transform, ShadowCastingMode.Off);
            Cube("QuartzPileA", new Vector3(-0.75f, 0.36f, -0.36f), new Vector3(0.86f, 0.56f, 0.72f), materials.WaterHighlight, node.transform);
            Cube("QuartzPileB", new Vector3(0.28f, 0.30f, 0.20f), new Vector3(0.78f, 0.46f, 0.66f), materials.Stone, node.transform);
            Cube("QuartzShardA", new Vector3(0.98f, 0.42f, -0.32f), new Vector3(0.28f, 0.68f, 0.18f), materials.WaterHighlight, node.transform);
            Cube("QuartzShardB", new Vector3(1.30f, 0.32f, 0.18f), new Vector3(0.22f, 0.52f, 0.16f), materials.WaterHighlight, node.transform);
            Cube("ShaftMouth", new Vector3(0f, 0.48f, -1.08f), new Vector3(1.28f, 0.86f, 0.18f), materials.Marker, node.transform);
            Cube("SortingTable", new Vector3(1.12f, 0.42f, -1.02f), new Vector3(0.92f, 0.30f, 0.46f), materials.Wood, node.transform);
            Cube("CrystalCrate", new Vector3(1.14f, 0.78f, -1.04f), new Vector3(0.42f, 0.28f, 0.36f), materials.WaterHighlight, node.transform);
            // The two tracks are 0.48 apart in x. They run 1.22 long, from z -1.33 to -0.11, and
            // pass under the shaft mouth at -1.08.
            Cube("MineTrackA", new Vector3(-0.24f, 0.16f, -0.72f), new Vector3(0.08f, 0.08f, 1.22f), materials.Stone, node.transform);
            Cube("MineTrackB", new Vector3(0.24f, 0.16f, -0.72f), new Vector3(0.08f, 0.08f, 1.22f), materials.Stone, node.transform);
            // The tallest part is the shaft mouth, whose top is at 0.91. That lets this label sit
            // lower, at 1.42, than in the other builders.
            Label("Кремниевый карьер", new Vector3(0, 1.42f, 0), node.transform);
            CreateStatusMarker(node.transform);
            // The size vector's height of 1.6 is the smallest in this file, which fits the low
            // model.
            RegisterBuildingView(node, building, new Vector3(4.1f, 1.6f, 3.5f));
        }

        private static void ChipFab(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            var node = new GameObject($"{building.Kind}_{building.Id:00}");
            node.transform.SetParent(root, false);
            node.transform.position = ToWorld(building.Position);
            Cube("FabPad", new Vector3(0, 0.08f, 0), new Vector3(4.7f, 0.16f, 3.2f), materials.Stone, node.transform);
            Cube("FabBody", new Vector3(-0.5f, 0.9f, 0), new Vector3(2.9f, 1.35f, 2.1f), materials.WaterHighlight, node.transform);
            // The wafer table's width comes from TileSize, so changing that constant widens or
            // narrows it.
            Cube("WaferTable", new Vector3(1.02f, 0.55f, -1.22f), new Vector3(TileSize, 0.28f, 0.55f), materials.Marker, node.transform);
            Cube("WaferStack", new Vector3(1.02f, 0.86f, -1.22f), new Vector3(0.62f, 0.18f, 0.44f), materials.Bread, node.transform);
            Cube("AirFilterA", new Vector3(-1.42f, 1.78f, 0.72f), new Vector3(0.52f, 0.42f, 0.52f), materials.Stone, node.transform);
            Cube("AirFilterB", new Vector3(0.42f, 1.78f, 0.72f), new Vector3(0.52f, 0.42f, 0.52f), materials.Stone, node.transform);
            // The light shares the wafer table's x and z and sits at 1.16, above the wafer stack.
            // Its last argument steps by 0.05 per id.
            AnimatedCube("YellowCleanLight", new Vector3(1.02f, 1.16f, -1.22f), new Vector3(1.42f, 0.08f, 0.12f), materials.Bread, node.transform, Vector3.zero, 0f, 1f, 0.08f, 7.2f, building.Id * 0.05f, ShadowCastingMode.Off, false);
            Cube("RobotArmBase", new Vector3(1.72f, 0.62f, -0.62f), new Vector3(0.32f, 0.34f, 0.32f), materials.Marker, node.transform);
            // The arm steps by 0.09 per id. For id 4, the light gets 0.20 and the arm 0.36, so the
            // two animated parts differ.
            AnimatedCube("RobotArm", new Vector3(1.48f, 0.96f, -0.8f), new Vector3(0.74f, 0.10f, 0.10f), materials.Marker, node.transform, new Vector3(0, 0, 30), 0.03f, 3.4f, 0f, 1f, building.Id * 0.09f);
            Cube("WaferCassette", new Vector3(1.82f, 0.72f, -1.30f), new Vector3(0.34f, 0.42f, 0.28f), materials.WaterHighlight, node.transform);
            Label("Фабрика чипов", new Vector3(0, 2.7f, 0), node.transform);
            CreateStatusMarker(node.transform);
            RegisterBuildingView(node, building, new Vector3(5.1f, 3.0f, 3.7f));
        }

        private static void DataCenter(Transform root, SimBuilding building, BlockoutMaterials materials)
        {
            // Builds the data center. It has the largest pad here, 4.8 by 4.2.
            var node = new GameObject($"{building.Kind}_{building.Id:00}");
            node.transform.SetParent(root, false);
            node.transform.position = ToWorld(building.Position);
            Cube("DataPad", new Vector3(0, 0.08f, 0), new Vector3(4.8f, 0.16f, 4.2f), materials.Stone, node.transform);
            Cube("ServerHall", new Vector3(0, 0.92f, 0), new Vector3(3.2f, 1.5f, 2.6f), materials.WaterHighlight, node.transform);
            // The racks are 1.05 apart in x and centered at z -1.55 with a depth of 0.32. Their
            // front faces are at -1.71, outside the hall's front face at -1.3.
            Cube("ServerRackA", new Vector3(-1.05f, 0.95f, -1.55f), new Vector3(0.42f, 1.15f, 0.32f), materials.Marker, node.transform);
            Cube("ServerRackB", new Vector3(0, 0.95f, -1.55f), new Vector3(0.42f, 1.15f, 0.32f), materials.Marker, node.transform);
            Cube("ServerRackC", new Vector3(1.05f, 0.95f, -1.55f), new Vector3(0.42f, 1.15f, 0.32f), materials.Marker, node.transform);
            Cube("Cooler", new Vector3(1.55f, 1.62f, 0.75f), new Vector3(0.74f, 0.35f, 0.74f), materials.Stone, node.transform);
            // The fan's last argument steps by 0.13 per id, so id 3 gives 0.39.
            AnimatedCube("CoolingFan", new Vector3(1.55f, 1.62f, 0.35f), new Vector3(0.62f, 0.07f, 0.62f), materials.Marker, node.transform, new Vector3(0, 0, 240), 0f, 1f, 0.02f, 6f, building.Id * 0.13f, ShadowCastingMode.Off, false);
            // The three rack lights sit at z -1.73, just in front of the rack faces at -1.71, each
            // at its rack's x. Their last arguments, 0.15, 0.50 and 0.85, are constants, so the
            // lights differ from one another but repeat in every data center.
            AnimatedCube("RackLightA", new Vector3(-1.05f, 1.25f, -1.73f), new Vector3(0.28f, 0.08f, 0.08f), materials.Grass, node.transform, Vector3.zero, 0f, 1f, 0.2f, 8f, 0.15f, ShadowCastingMode.Off, false);
            AnimatedCube("RackLightB", new Vector3(0, 1.10f, -1.73f), new Vector3(0.28f, 0.08f, 0.08f), materials.Bread, node.transform, Vector3.zero, 0f, 1f, 0.18f, 6.7f, 0.50f, ShadowCastingMode.Off, false);
            AnimatedCube("RackLightC", new Vector3(1.05f, 1.34f, -1.73f), new Vector3(0.28f, 0.08f, 0.08f), materials.Water, node.transform, Vector3.zero, 0f, 1f, 0.22f, 7.4f, 0.85f, ShadowCastingMode.Off, false);
            Cube("CableBundleA", new Vector3(-0.56f, 0.30f, 1.72f), new Vector3(1.30f, 0.12f, 0.12f), materials.Marker, node.transform);
            Cube("CableBundleB", new Vector3(0.78f, 0.30f, 1.72f), new Vector3(1.30f, 0.12f, 0.12f), materials.WaterHighlight, node.transform);
            Cube("RoofAntenna", new Vector3(0, 2.05f, 0.98f), new Vector3(0.12f, 0.72f, 0.12f), materials.Marker, node.transform);
            Label("Дата-центр", new Vector3(0, 2.82f, 0), node.transform);
            CreateStatusMarker(node.transform);
            // The size vector, 5.2 by 4.6 in x and z, exceeds the 4.8 by 4.2 pad, as in the other
            // builders.
            RegisterBuildingView(node, building, new Vector3(5.2f, 3.1f, 4.6f));
        }
    }
}
