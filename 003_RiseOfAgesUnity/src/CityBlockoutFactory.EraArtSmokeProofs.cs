/*
 * Builds fixed showcase scenes under named children of a given root. Each scene is made of
 * blockout cubes, labels, sample buildings, effects and looping workers at hard-coded coordinates.
 * All four entry points start the same way: look up or create their own child, pass it to Clear,
 * then fetch the material set for the optional prefab catalog. Ground strips are laid before
 * props. In the late and future scenes, buildings are described by SimBuilding records from
 * SmokeBuilding and handed to per-kind helpers, and effect positions reuse each building's grid
 * cell through ToWorld. Worker endpoints everywhere are literal vectors and have to be edited by
 * hand when a building moves.
 */
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// Builds a two-site scene beside a short road: a copper mine and a bronze smelter, each
        /// with one looping worker. The proof root is passed to Clear before any piece is added
        /// under it.
        /// </summary>
        public static void CreateEraTwoProfessionSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            Transform smokeRoot = FindOrCreateChild(root, "SmokeEra2ProfessionProof");
            Clear(smokeRoot);
            BlockoutMaterials materials = GetMaterials(prefabCatalog);
            // Both road strips hang directly off smokeRoot with shadows off. The dust strip is set
            // slightly higher (y 0.09 against 0.05) and narrower than the base, so the two read as
            // layered.
            Cube("ProofRoadBase", new Vector3(24f, 0.05f, -8f), new Vector3(9.0f, 0.06f, 2.4f), materials.Earth, smokeRoot, ShadowCastingMode.Off, true);
            Cube("ProofRoadDust", new Vector3(24f, 0.09f, -8f), new Vector3(8.2f, 0.03f, 1.5f), materials.RoadPatch, smokeRoot, ShadowCastingMode.Off, true);

            // SetParent with worldPositionStays false, followed by an assignment to
            // transform.position, puts the mine at world (20, 0, -8.6) whatever transform
            // smokeRoot has. The cubes below pass mine.transform as parent and use small
            // coordinates around its origin.
            GameObject mine = new GameObject("SmokeCopperMine");
            mine.transform.SetParent(smokeRoot, false);
            mine.transform.position = new Vector3(20f, 0f, -8.6f);
            Cube("MineBase", new Vector3(0f, 0.06f, 0f), new Vector3(3.6f, 0.12f, 2.7f), materials.Field, mine.transform, ShadowCastingMode.Off, true);
            Cube("OreFace", new Vector3(-0.7f, 0.42f, 0.15f), new Vector3(1.2f, 0.8f, 0.8f), materials.Stone, mine.transform, ShadowCastingMode.On, true);
            Cube("CopperVein", new Vector3(-0.72f, 0.86f, -0.2f), new Vector3(0.72f, 0.13f, 0.18f), materials.Bread, mine.transform, ShadowCastingMode.On, true);
            Cube("OrePile", new Vector3(0.9f, 0.25f, -0.48f), new Vector3(0.72f, 0.38f, 0.62f), materials.Bread, mine.transform, ShadowCastingMode.On, true);
            Cube("TimberBrace", new Vector3(0f, 0.72f, 0.92f), new Vector3(2.2f, 0.18f, 0.18f), materials.Wood, mine.transform, ShadowCastingMode.On, true);
            Label("Медный рудник", new Vector3(0f, 1.55f, 0f), mine.transform);

            // The second site is built the same way, 8 units along x from the mine (28 against
            // 20).
            GameObject smelter = new GameObject("SmokeBronzeSmelter");
            smelter.transform.SetParent(smokeRoot, false);
            smelter.transform.position = new Vector3(28f, 0f, -7.4f);
            Cube("StoneBase", new Vector3(0f, 0.32f, 0f), new Vector3(2.5f, 0.64f, 2.0f), materials.Stone, smelter.transform, ShadowCastingMode.On, true);
            Cube("Furnace", new Vector3(0f, 0.95f, 0f), new Vector3(1.25f, 0.88f, 1.15f), materials.Wood, smelter.transform, ShadowCastingMode.On, true);
            Cube("WarmMouth", new Vector3(0f, 1.0f, -0.6f), new Vector3(0.74f, 0.2f, 0.08f), materials.Bread, smelter.transform, ShadowCastingMode.On, true);
            Cube("OreBasket", new Vector3(-1.1f, 0.34f, 0.34f), new Vector3(0.62f, 0.38f, 0.62f), materials.Bread, smelter.transform, ShadowCastingMode.On, true);
            Cube("ToolRack", new Vector3(1.05f, 0.72f, 0.18f), new Vector3(0.18f, 0.9f, 0.9f), materials.Marker, smelter.transform, ShadowCastingMode.On, true);
            Label("Плавильня", new Vector3(0f, 1.95f, 0f), smelter.transform);

            // The effect is a child of smokeRoot, not of the smelter. Its world x of 28 matches
            // the smelter's, so moving the smelter means moving this position too.
            GameObject smelterEffect = CreateWorkEffect(smokeRoot, "SmokeBronzeSmelterEffect");
            smelterEffect.transform.position = new Vector3(28f, 1.58f, -7.2f);

            // The target prop is placed at (19.2, 0, -7.8), the same x and z as the second point
            // given to the miner's Configure below. Edit both together when moving either.
            GameObject minerTarget = CreateWorksiteTargetProp(
                smokeRoot,
                "SmokeCopperMineTarget",
                BuildingKind.CopperMine,
                0,
                materials,
                prefabCatalog);
            minerTarget.transform.position = new Vector3(19.2f, 0f, -7.8f);

            // The worker is created, restyled for its building kind and only then configured. The
            // GetComponent result is used without a check, so the object from CreateWorksiteWorker
            // must carry a WorksiteWalker.
            GameObject minerWorker = CreateWorksiteWorker(smokeRoot, "SmokeCopperMiner", prefabCatalog);
            ConfigureWorksiteWorkerVisual(minerWorker, BuildingKind.CopperMine, materials);
            WorksiteWalker minerWalker = minerWorker.GetComponent<WorksiteWalker>();
            minerWalker.Configure(
                new Vector3(20.6f, 0.03f, -9.8f),
                new Vector3(19.2f, 0.03f, -7.8f),
                11,
                BuildingKind.CopperMine,
                0);
            // ForceLoopForSmokeProof is called after Configure, on the already configured walker.
            // The two walkers get slightly different values (0.7 and 0.72).
            minerWalker.ForceLoopForSmokeProof(0.7f);

            GameObject smelterWorker = CreateWorksiteWorker(smokeRoot, "SmokeBronzeWorker", prefabCatalog);
            ConfigureWorksiteWorkerVisual(smelterWorker, BuildingKind.BronzeSmelter, materials);
            WorksiteWalker smelterWalker = smelterWorker.GetComponent<WorksiteWalker>();
            // The endpoints (29, -8.8) and (27.5, -7.15) lie on either side of the smelter's
            // origin at (28, -7.4) on both x and z. The trailing index is 1 here and 0 for the
            // miner.
            smelterWalker.Configure(
                new Vector3(29f, 0.03f, -8.8f),
                new Vector3(27.5f, 0.03f, -7.15f),
                29,
                BuildingKind.BronzeSmelter,
                1);
            smelterWalker.ForceLoopForSmokeProof(0.72f);
        }

        /// <summary>
        /// Lays out a late-era showcase: a town hall with an era banner, and a storage base. It
        /// adds five extraction sites on cells with second coordinate 1 and six workshops on cells
        /// with second coordinate -4, both rows spaced four cells apart in x. Smoke effects and
        /// seven looping workers follow.
        /// </summary>
        public static void CreateLateEraArtSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            Transform smokeRoot = FindOrCreateChild(root, "SmokeLateEraArtProof");
            Clear(smokeRoot);
            BlockoutMaterials materials = GetMaterials(prefabCatalog);
            Cube("ProofLateRoadBase", new Vector3(4f, 0.05f, -8.6f), new Vector3(36f, 0.06f, 2.5f), materials.Earth, smokeRoot, ShadowCastingMode.Off, true);
            Cube("ProofLateRoadDust", new Vector3(4f, 0.09f, -8.6f), new Vector3(35f, 0.03f, 1.55f), materials.RoadPatch, smokeRoot, ShadowCastingMode.Off, true);
            Cube("ProofLateYard", new Vector3(4f, 0.035f, -1.8f), new Vector3(36f, 0.04f, 10f), materials.Field, smokeRoot, ShadowCastingMode.Off, true);

            // SmokeBuilding returns a standalone record, and the first argument is distinct for
            // every building here (900 to 912). The hall's record is kept in a local because both
            // Building and EraBanner need it. Its fourth argument, 4, matches the banner value
            // passed next.
            SimBuilding proofHall = SmokeBuilding(900, BuildingKind.TownHall, new Int2(2, -9), 4, 4, 80);
            Building(smokeRoot, proofHall, "Ратуша", new Vector3(3.2f, 1.5f, 3.2f), materials.Stone, materials.Straw);
            EraBanner(smokeRoot, proofHall, 4, materials);
            // HeroBase gets a storage record at cell (17, 1), past the end of the extraction row.
            HeroBase(smokeRoot, SmokeBuilding(912, BuildingKind.StorageHouse, new Int2(17, 1), 1, 0, 32), materials);

            CopperMine(smokeRoot, SmokeBuilding(901, BuildingKind.CopperMine, new Int2(-7, 1), 2, 2, 40), materials);
            // OreMine is reused for three ore kinds, which differ only in label text and the two
            // materials passed. Copper has its own CopperMine helper instead.
            OreMine(smokeRoot, SmokeBuilding(902, BuildingKind.TinMine, new Int2(-3, 1), 2, 2, 40), materials, "Олово", materials.Stone, materials.Water);
            OreMine(smokeRoot, SmokeBuilding(903, BuildingKind.IronOreMine, new Int2(1, 1), 3, 2, 48), materials, "Железо", materials.Stone, materials.Marker);
            OreMine(smokeRoot, SmokeBuilding(904, BuildingKind.CoalMine, new Int2(5, 1), 3, 2, 48), materials, "Уголь", materials.Marker, materials.Stone);
            FlaxField(smokeRoot, SmokeBuilding(905, BuildingKind.FlaxField, new Int2(9, 1), 3, 2, 36), materials);

            // The workshops use the same x cells as the extraction row (-7 to 9), plus one more at
            // 13 for the appliance workshop.
            BronzeSmelter(smokeRoot, SmokeBuilding(906, BuildingKind.BronzeSmelter, new Int2(-7, -4), 2, 2, 50), materials);
            PotteryWorkshop(smokeRoot, SmokeBuilding(907, BuildingKind.PotteryWorkshop, new Int2(-3, -4), 2, 2, 45), materials);
            SteelForge(smokeRoot, SmokeBuilding(908, BuildingKind.SteelForge, new Int2(1, -4), 3, 3, 60), materials);
            PartsWorkshop(smokeRoot, SmokeBuilding(909, BuildingKind.PartsWorkshop, new Int2(5, -4), 4, 3, 60), materials);
            MachineFactory(smokeRoot, SmokeBuilding(910, BuildingKind.MachineFactory, new Int2(9, -4), 4, 4, 72), materials);
            ApplianceWorkshop(smokeRoot, SmokeBuilding(911, BuildingKind.ApplianceWorkshop, new Int2(13, -4), 4, 3, 60), materials);
            // Each effect is ToWorld of the same cell given to its building's SmokeBuilding, plus
            // a fixed offset. For example, the bronze smoke uses cell (-7, -4) like record 906.
            // Changing a building's cell without changing its effect's cell separates the two.
            AddSmokeEffect(smokeRoot, "ProofBronzeSmoke", ToWorld(new Int2(-7, -4)) + new Vector3(0.1f, 1.65f, 0.15f), BuildingKind.BronzeSmelter);
            AddSmokeEffect(smokeRoot, "ProofSteelSmoke", ToWorld(new Int2(1, -4)) + new Vector3(-0.2f, 2.4f, 0.2f), BuildingKind.SteelForge);
            AddSmokeEffect(smokeRoot, "ProofMachineSmoke", ToWorld(new Int2(9, -4)) + new Vector3(1.25f, 2.9f, 0.7f), BuildingKind.MachineFactory);

            // Worker endpoints are literal world vectors, not derived from ToWorld, so they do not
            // follow the building cells above. The numbers 41 to 47 are each distinct, and the
            // trailing index alternates 0, 1, 0 down the list.
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.IronOreMine, new Vector3(1.0f, 0.03f, 0.8f), new Vector3(2.9f, 0.03f, 2.4f), 41, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.CoalMine, new Vector3(8.0f, 0.03f, 0.7f), new Vector3(9.8f, 0.03f, 2.4f), 42, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.BronzeSmelter, new Vector3(-13.6f, 0.03f, -8.7f), new Vector3(-12.0f, 0.03f, -6.5f), 43, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.PotteryWorkshop, new Vector3(-6.8f, 0.03f, -8.7f), new Vector3(-5.0f, 0.03f, -6.4f), 44, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.SteelForge, new Vector3(0.5f, 0.03f, -8.8f), new Vector3(1.9f, 0.03f, -6.5f), 45, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.MachineFactory, new Vector3(15.0f, 0.03f, -8.7f), new Vector3(17.2f, 0.03f, -6.4f), 46, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.ApplianceWorkshop, new Vector3(22.0f, 0.03f, -8.7f), new Vector3(23.6f, 0.03f, -6.4f), 47, 0);
        }

        /// <summary>
        /// Builds the future-era showcase: two town halls with banners 5 and 6, and four energy and
        /// electronics sites on cells with second coordinate -26. It adds five high-tech sites on
        /// -33, a thin cable strip, four effects and nine looping workers.
        /// </summary>
        public static void CreateFutureEraArtSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            Transform smokeRoot = FindOrCreateChild(root, "SmokeFutureEraArtProof");
            Clear(smokeRoot);
            BlockoutMaterials materials = GetMaterials(prefabCatalog);
            // The ground sits around world z -23 to -30, well away from the late-era ground strips
            // at z -8.6 and -1.8.
            Cube("ProofFutureRoadBase", new Vector3(10f, 0.05f, -23f), new Vector3(42f, 0.06f, 2.8f), materials.Earth, smokeRoot, ShadowCastingMode.Off, true);
            Cube("ProofFutureRoadDust", new Vector3(10f, 0.09f, -23f), new Vector3(41f, 0.03f, 1.75f), materials.RoadPatch, smokeRoot, ShadowCastingMode.Off, true);
            Cube("ProofFutureYard", new Vector3(10f, 0.035f, -29.7f), new Vector3(42f, 0.04f, 11.6f), materials.Field, smokeRoot, ShadowCastingMode.Off, true);
            // The Marker strip lies at z -25.9, between the road (-23) and the yard (-29.7).
            Cube("ProofFutureCableSpine", new Vector3(10f, 0.17f, -25.9f), new Vector3(38f, 0.08f, 0.16f), materials.Marker, smokeRoot, ShadowCastingMode.Off, true);

            // The halls use records 930 and 931 at cells (1, -21) and (1, -35). Hall VI takes
            // WaterHighlight as its main material instead of Stone.
            SimBuilding proofHallV = SmokeBuilding(930, BuildingKind.TownHall, new Int2(1, -21), 5, 6, 120);
            Building(smokeRoot, proofHallV, "Ратуша V", new Vector3(3.4f, 1.65f, 3.3f), materials.Stone, materials.Marker);
            EraBanner(smokeRoot, proofHallV, 5, materials);
            SimBuilding proofHallVI = SmokeBuilding(931, BuildingKind.TownHall, new Int2(1, -35), 6, 8, 160);
            Building(smokeRoot, proofHallVI, "Ратуша VI", new Vector3(3.6f, 1.75f, 3.4f), materials.WaterHighlight, materials.Marker);
            EraBanner(smokeRoot, proofHallVI, 6, materials);

            // The fourth SmokeBuilding argument is 5 for every building on row -26 and 6 for every
            // building on row -33. These match the values passed to the two halls and their
            // EraBanner calls.
            OilWell(smokeRoot, SmokeBuilding(932, BuildingKind.OilWell, new Int2(4, -26), 5, 2, 48), materials);
            Refinery(smokeRoot, SmokeBuilding(933, BuildingKind.Refinery, new Int2(10, -26), 5, 3, 72), materials);
            PowerPlant(smokeRoot, SmokeBuilding(934, BuildingKind.PowerPlant, new Int2(16, -26), 5, 3, 72), materials);
            ElectronicsFactory(smokeRoot, SmokeBuilding(935, BuildingKind.ElectronicsFactory, new Int2(22, -26), 5, 3, 72), materials);

            SiliconMine(smokeRoot, SmokeBuilding(936, BuildingKind.SiliconMine, new Int2(4, -33), 6, 2, 48), materials);
            ChipFab(smokeRoot, SmokeBuilding(937, BuildingKind.ChipFab, new Int2(10, -33), 6, 3, 72), materials);
            DataCenter(smokeRoot, SmokeBuilding(938, BuildingKind.DataCenter, new Int2(16, -33), 6, 3, 80), materials);
            AiCore(smokeRoot, SmokeBuilding(939, BuildingKind.AiCore, new Int2(22, -33), 6, 2, 80), materials);
            Spaceport(smokeRoot, SmokeBuilding(940, BuildingKind.Spaceport, new Int2(28, -33), 6, 3, 96), materials);

            // Effects again reuse the building cells with individual offsets. The refinery flare
            // uses (10, -26), the same as record 933, and the fab vent uses (10, -33), the same as
            // record 937.
            AddSmokeEffect(smokeRoot, "ProofRefineryFlare", ToWorld(new Int2(10, -26)) + new Vector3(1.55f, 3.05f, -0.82f), BuildingKind.Refinery);
            AddSmokeEffect(smokeRoot, "ProofPowerSteam", ToWorld(new Int2(16, -26)) + new Vector3(1.55f, 3.05f, 0.68f), BuildingKind.PowerPlant);
            AddSmokeEffect(smokeRoot, "ProofFabVent", ToWorld(new Int2(10, -33)) + new Vector3(-1.42f, 2.28f, 0.72f), BuildingKind.ChipFab);
            AddSmokeEffect(smokeRoot, "ProofSpaceportVent", ToWorld(new Int2(28, -33)) + new Vector3(1.35f, 3.18f, 0.42f), BuildingKind.Spaceport);

            // These worker coordinates (z near -51 and -65) are fixed world values unrelated in
            // code to the cells above. Whether they line up with the buildings depends only on
            // what ToWorld returns. The numbers 501 to 509 are each distinct, and the index
            // alternates starting from 0.
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.OilWell, new Vector3(6.1f, 0.03f, -51.0f), new Vector3(4.8f, 0.03f, -49.4f), 501, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.Refinery, new Vector3(18.8f, 0.03f, -51.2f), new Vector3(20.3f, 0.03f, -49.3f), 502, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.PowerPlant, new Vector3(31.2f, 0.03f, -51.2f), new Vector3(32.7f, 0.03f, -49.2f), 503, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.ElectronicsFactory, new Vector3(44.0f, 0.03f, -51.2f), new Vector3(45.7f, 0.03f, -49.4f), 504, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.SiliconMine, new Vector3(6.0f, 0.03f, -65.0f), new Vector3(4.4f, 0.03f, -63.3f), 505, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.ChipFab, new Vector3(18.8f, 0.03f, -65.1f), new Vector3(20.2f, 0.03f, -63.3f), 506, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.DataCenter, new Vector3(31.3f, 0.03f, -65.1f), new Vector3(32.5f, 0.03f, -63.1f), 507, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.AiCore, new Vector3(44.0f, 0.03f, -65.1f), new Vector3(45.2f, 0.03f, -63.0f), 508, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.Spaceport, new Vector3(57.0f, 0.03f, -65.2f), new Vector3(58.1f, 0.03f, -63.0f), 509, 0);
        }

        /// <summary>
        /// Builds an animation showcase: six profession workers with five target props and six
        /// posed actors. It adds a hero in an ability pose, three combat units, a carrier route, a
        /// cart route and a construction proof. Three work effects, each paired with an animated
        /// cube, a caption and a log line complete it.
        /// </summary>
        public static void CreateAnimationOverhaulSmokeProof(Transform root, BuildingPrefabCatalog prefabCatalog = null)
        {
            Transform smokeRoot = FindOrCreateChild(root, "SmokeAnimationOverhaulProof");
            Clear(smokeRoot);
            // The root's local transform is set before the TransformPoint calls below, because
            // those calls turn root-local points into world points once, at call time. With the
            // root at local (0, 4, 0) under an identity parent, local (-9.8, 0.03, 11.1) becomes
            // world (-9.8, 4.03, 11.1). Moving the root later would shift children placed by
            // localPosition but not points already converted.
            smokeRoot.localPosition = new Vector3(0f, 4f, 0f);
            smokeRoot.localRotation = Quaternion.identity;
            smokeRoot.localScale = Vector3.one;
            BlockoutMaterials materials = GetMaterials(prefabCatalog);

            Cube("AnimationYardGround", new Vector3(6f, 0.035f, 12f), new Vector3(36f, 0.05f, 18f), materials.Field, smokeRoot, ShadowCastingMode.Off, true);
            Cube("AnimationRoadBase", new Vector3(6f, 0.08f, 5f), new Vector3(37f, 0.04f, 1.5f), materials.RoadPatch, smokeRoot, ShadowCastingMode.Off, true);
            Cube("AnimationRoadSpine", new Vector3(6f, 0.11f, 5f), new Vector3(36f, 0.035f, 0.65f), materials.Earth, smokeRoot, ShadowCastingMode.Off, true);

            // Walker endpoints go through TransformPoint, while the target props below are set by
            // localPosition with the same local x and z. For example, the farm end (-9.8, 0.03,
            // 11.1) pairs with the farm target (-9.8, 0, 11.1).
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.Farm, smokeRoot.TransformPoint(new Vector3(-11.5f, 0.03f, 9.0f)), smokeRoot.TransformPoint(new Vector3(-9.8f, 0.03f, 11.1f)), 701, 0);
            // RiverBridgeZ serves as the x of both this endpoint and the tree target below, so the
            // two stay aligned whatever that constant holds.
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.Lumberyard, smokeRoot.TransformPoint(new Vector3(-6.8f, 0.03f, 8.8f)), smokeRoot.TransformPoint(new Vector3(RiverBridgeZ, 0.03f, 11.4f)), 702, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.StoneQuarry, smokeRoot.TransformPoint(new Vector3(-2.2f, 0.03f, 8.9f)), smokeRoot.TransformPoint(new Vector3(-0.8f, 0.03f, 11.3f)), 703, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.Bakery, smokeRoot.TransformPoint(new Vector3(2.6f, 0.03f, 8.8f)), smokeRoot.TransformPoint(new Vector3(4.1f, 0.03f, 11.1f)), 704, 1);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.ToolWorkshop, smokeRoot.TransformPoint(new Vector3(7.2f, 0.03f, 8.8f)), smokeRoot.TransformPoint(new Vector3(8.8f, 0.03f, 11.2f)), 705, 0);
            CreateSmokeProofWorker(smokeRoot, prefabCatalog, materials, BuildingKind.DataCenter, smokeRoot.TransformPoint(new Vector3(11.8f, 0.03f, 8.8f)), smokeRoot.TransformPoint(new Vector3(13.5f, 0.03f, 11.1f)), 706, 1);

            // There is one prop for each of the first five workers, each repeating that worker's
            // second point with y 0. The DataCenter worker has no prop.
            CreateWorksiteTargetProp(smokeRoot, "AnimationFieldTarget", BuildingKind.Farm, 0, materials, prefabCatalog).transform.localPosition = new Vector3(-9.8f, 0f, 11.1f);
            CreateWorksiteTargetProp(smokeRoot, "AnimationTreeTarget", BuildingKind.Lumberyard, 0, materials, prefabCatalog).transform.localPosition = new Vector3(RiverBridgeZ, 0f, 11.4f);
            CreateWorksiteTargetProp(smokeRoot, "AnimationStoneTarget", BuildingKind.StoneQuarry, 0, materials, prefabCatalog).transform.localPosition = new Vector3(-0.8f, 0f, 11.3f);
            CreateWorksiteTargetProp(smokeRoot, "AnimationBakeryTarget", BuildingKind.Bakery, 0, materials, prefabCatalog).transform.localPosition = new Vector3(4.1f, 0f, 11.1f);
            CreateWorksiteTargetProp(smokeRoot, "AnimationToolTarget", BuildingKind.ToolWorkshop, 0, materials, prefabCatalog).transform.localPosition = new Vector3(8.8f, 0f, 11.2f);

            // The posed actors stand in a row at local z 15. Each shares its x with the matching
            // worker's first point (-11.5, -6.8, -2.2, 2.6, 7.2, 11.8), so each column shows one
            // profession.
            CreateAnimatedProofActor(smokeRoot, materials, "AnimationFarmerPose", new Vector3(-11.5f, 0.85f, 15.0f), ViewActorPose.Farm, 731, materials.Crop, materials.Marker, materials.Crop);
            CreateAnimatedProofActor(smokeRoot, materials, "AnimationLumberjackPose", new Vector3(-6.8f, 0.85f, 15.0f), ViewActorPose.Chop, 732, materials.Wood, materials.Marker, materials.Wood);
            CreateAnimatedProofActor(smokeRoot, materials, "AnimationMinerPose", new Vector3(-2.2f, 0.85f, 15.0f), ViewActorPose.Mine, 733, materials.Stone, materials.Marker, materials.Stone);
            CreateAnimatedProofActor(smokeRoot, materials, "AnimationBakerPose", new Vector3(2.6f, 0.85f, 15.0f), ViewActorPose.Cook, 734, materials.Bread, materials.Marker, materials.Bread);
            CreateAnimatedProofActor(smokeRoot, materials, "AnimationEngineerPose", new Vector3(7.2f, 0.85f, 15.0f), ViewActorPose.Hammer, 735, materials.Worker, materials.Marker, materials.Stone);
            CreateAnimatedProofActor(smokeRoot, materials, "AnimationTechPose", new Vector3(11.8f, 0.85f, 15.0f), ViewActorPose.Tech, 736, materials.WaterHighlight, materials.Marker, materials.WaterHighlight);

            // The hero is renamed and placed after creation. Its ViewActorAnimator is fetched or
            // added, so ConfigureManual always has a component to call, whatever CreateHeroObject
            // attached.
            GameObject hero = CreateHeroObject(smokeRoot, materials, prefabCatalog);
            hero.name = "AnimationHeroAbility";
            hero.transform.localPosition = new Vector3(-8f, 0.85f, 7.5f);
            ViewActorAnimator heroAnimator = hero.GetComponent<ViewActorAnimator>();
            if (heroAnimator == null)
            {
                heroAnimator = hero.AddComponent<ViewActorAnimator>();
            }

            heroAnimator.ConfigureManual(ViewActorPose.HeroAbility, 710, true);
            // The blade cube takes hero.transform as parent, so it is placed relative to the hero.
            Cube("AnimationHeroBlade", new Vector3(0.34f, 0.94f, 0.2f), new Vector3(0.08f, 0.82f, 0.08f), materials.Marker, hero.transform, ShadowCastingMode.On, true);

            // The three units stand side by side near local z 8. The first two use the attack pose
            // and the third the death pose, and both raiders use the Marker material.
            CreateCombatUnit(smokeRoot, prefabCatalog, materials, "AnimationGuardAttack", new Vector3(-3.6f, 0.85f, 7.8f), ViewActorPose.UnitAttack, 721, materials.Wood);
            CreateCombatUnit(smokeRoot, prefabCatalog, materials, "AnimationRaiderAttack", new Vector3(-1.2f, 0.85f, 8.0f), ViewActorPose.UnitAttack, 722, materials.Marker);
            CreateCombatUnit(smokeRoot, prefabCatalog, materials, "AnimationFallenRaider", new Vector3(1.0f, 0.85f, 8.0f), ViewActorPose.UnitDeath, 723, materials.Marker);

            // The carrier route runs along local z 5, the same line as the road cubes, from x 4.2
            // to 11.5. It is converted to world space through TransformPoint like the worker
            // endpoints.
            var carrier = CreateRouteObject(smokeRoot, ResourceId.Grain, "Sprint37CarrierRoute", materials, prefabCatalog);
            carrier.SetRoute(smokeRoot.TransformPoint(new Vector3(4.2f, 0f, 5.0f)), smokeRoot.TransformPoint(new Vector3(11.5f, 0f, 5.0f)), 0.18f);
            CreateCartRoute(smokeRoot, materials);
            CreateConstructionProof(smokeRoot, materials);
            // Each effect is positioned by localPosition after creation. The animated cubes below
            // reuse its x and z (4.4/13.1, 8.8/13.1, 13.4/13.2) a little higher up, giving each
            // effect a cube beside it.
            CreateWorkEffect(smokeRoot, "Sprint37BakerySmoke", BuildingKind.Bakery).transform.localPosition = new Vector3(4.4f, 1.35f, 13.1f);
            CreateWorkEffect(smokeRoot, "Sprint37ForgeSparks", BuildingKind.SteelForge).transform.localPosition = new Vector3(8.8f, 1.2f, 13.1f);
            CreateWorkEffect(smokeRoot, "Sprint37EnergyPulse", BuildingKind.AiCore).transform.localPosition = new Vector3(13.4f, 1.1f, 13.2f);
            AnimatedCube("AnimationSmokePuffProof", new Vector3(4.4f, 1.62f, 13.1f), new Vector3(0.46f, 0.46f, 0.46f), materials.Straw, smokeRoot, Vector3.zero, 0.06f, 2.2f, 0.12f, 4.8f, 0.2f, ShadowCastingMode.Off, false);
            AnimatedCube("AnimationSparkBurstProof", new Vector3(8.8f, 1.48f, 13.1f), new Vector3(0.4f, 0.4f, 0.4f), materials.Bread, smokeRoot, new Vector3(0f, 120f, 0f), 0.04f, 3.1f, 0.2f, 7.0f, 0.5f, ShadowCastingMode.Off, false);
            AnimatedCube("AnimationEnergyOrbProof", new Vector3(13.4f, 1.42f, 13.2f), new Vector3(0.52f, 0.52f, 0.52f), materials.WaterHighlight, smokeRoot, new Vector3(0f, -70f, 0f), 0.05f, 2.7f, 0.18f, 5.6f, 0.8f, ShadowCastingMode.Off, false);
            // The caption sits behind the posed-actor row (local z 17.2 against 15), at x 6, the
            // centre of the ground and road strips.
            Label("Sprint 37: живые профессии, герой, бой, караван, стройка и VFX", new Vector3(6f, 2.6f, 17.2f), smokeRoot);
            // Logs the root's world position and its direct child count once everything is built,
            // as a quick check that the proof ran and what it produced.
            Debug.Log("RiseOfAges Sprint37 animation proof created. Root=" + smokeRoot.position + " Children=" + smokeRoot.childCount);
        }
    }
}
