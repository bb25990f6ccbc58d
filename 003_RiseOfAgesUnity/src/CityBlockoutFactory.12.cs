using RiseOfAges.SimCore;
using UnityEngine;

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
            // PENDING(issue 15): remove every child of root so a rebuild does not stack a copy.
        }

        private static void CreateEnvironment(Transform root, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            // PENDING(issue 15): ground, river, map edges, forest and surface breakup.
        }

        private static void CreateRoads(Transform root, SimWorld world, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            // PENDING(issue 15): a tile for each of world.RoadTiles, and the trade artery.
        }

        private static void CreateHeroCamps(Transform root, SimWorld world, BlockoutMaterials materials)
        {
            // PENDING(issue 15): a camp for each of world.GetHeroCampReadModels().
        }

        private static SimBuilding SmokeBuilding(int id, BuildingKind kind, Int2 position, int level, int workers, int storage)
        {
            // PENDING(issue 15): a detached building for the smoke scenes, in no world.
            return null;
        }

        private static void AddSmokeEffect(Transform root, string name, Vector3 position, BuildingKind kind)
        {
            // PENDING(issue 15): the kind's work effect at that world position.
        }

        private static void CreateAnimatedProofActor(Transform root, BlockoutMaterials materials, string name, Vector3 position, ViewActorPose pose, int seed, Material body, Material accent, Material prop)
        {
            // PENDING(issue 15): a figure playing pose, placed at the local position.
        }

        private static void CreateCartRoute(Transform root, BlockoutMaterials materials)
        {
            // PENDING(issue 15): a cart walking the proof road.
        }

        private static void CreateCombatUnit(Transform root, BuildingPrefabCatalog prefabCatalog, BlockoutMaterials materials, string name, Vector3 position, ViewActorPose pose, int seed, Material accent)
        {
            // PENDING(issue 15): a soldier playing pose, placed at the local position.
        }

        private static void CreateConstructionProof(Transform root, BlockoutMaterials materials)
        {
            // PENDING(issue 15): a building under construction.
        }

        private static void CreateSmokeProofWorker(Transform root, BuildingPrefabCatalog prefabCatalog, BlockoutMaterials materials, BuildingKind kind, Vector3 home, Vector3 work, int seed, int slot)
        {
            // PENDING(issue 15): a worksite worker looping between the two world points.
        }

        public static void CreateSprint48CharacterSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            // PENDING(issue 15): the character line-up scene.
        }

        public static void CreateSprint48CharacterCloseSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            // PENDING(issue 15): the character close-up scene.
        }

        public static void CreateSprint48LevelTriptychSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            // PENDING(issue 15): one building at three levels side by side.
        }
    }
}
