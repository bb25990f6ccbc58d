/*
 * Builds and repositions the primitive props that make worksite workers, commuters and their work
 * targets readable for each BuildingKind in the city blockout. Every prop is a named child, so
 * FindOrCreateWorkerProp and the root.Find lookup in SyncWorksiteTargetProp reuse an existing
 * child on later calls instead of stacking duplicates, and each call rewrites the transforms it
 * owns. Two lookup tables, GetWorksiteRoleMaterial and GetWorksiteCarryMaterial, map a kind to one
 * of the shared BlockoutMaterials and fall back to Marker for unlisted kinds. Worker and commuter
 * layouts branch on HasSkinnedCharacter and use smaller or shifted props when it reports true.
 * Target props are built once per building and slot, then only reactivated and moved on each sync.
 */
using System;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// Dresses a worker with kind-specific props: it creates or reuses five named children,
        /// hides every prop that depends on the kind, then lets the switch re-enable and place only
        /// the ones that kind uses. Because every prop is hidden before the switch runs, calling
        /// this again on the same worker with a different kind leaves no props over from the
        /// earlier kind. Kinds with no case in the switch end up with only the role badge, plus the
        /// role pack when skinned.
        /// </summary>
        static void ConfigureWorksiteWorkerVisual(GameObject worker, BuildingKind kind, BlockoutMaterials materials)
        {
            // A null worker is ignored silently, so callers may pass an object that was not
            // spawned without checking it first.
            if (worker == null)
            {
                return;
            }

            // All props are unit cubes scaled per kind below; the lookups by name mean repeated
            // calls reuse the same five children instead of adding new ones each time.
            GameObject toolProp = FindOrCreateWorkerProp(worker.transform, "WorkTool", PrimitiveType.Cube, materials.Marker);
            GameObject carryProp = FindOrCreateWorkerProp(worker.transform, "WorkCarry", PrimitiveType.Cube, GetWorksiteCarryMaterial(kind, materials));
            GameObject helmetProp = FindOrCreateWorkerProp(worker.transform, "WorkHelmet", PrimitiveType.Cube, materials.Bread);
            GameObject tabletProp = FindOrCreateWorkerProp(worker.transform, "WorkTablet", PrimitiveType.Cube, materials.WaterHighlight);
            GameObject roleBadge = FindOrCreateWorkerProp(worker.transform, "WorkRoleBadge", PrimitiveType.Cube, GetWorksiteRoleMaterial(kind, materials));
            // Computed once and reused for the badge and pack layouts, which differ between a
            // skinned character and the primitive fallback body.
            bool skinned = HasSkinnedCharacter(worker);

            // Reset step: everything except the role badge starts hidden. The switch reactivates
            // tool, helmet and tablet for the kinds that use them, while carryProp is only
            // positioned there and is not switched on by this method.
            toolProp.SetActive(false);
            carryProp.SetActive(false);
            helmetProp.SetActive(false);
            tabletProp.SetActive(false);
            roleBadge.SetActive(true);
            // The skinned layout pulls the badge slightly inward and lower, from (-0.34, 1.16,
            // 0.24) to (-0.28, 1.12, 0.28), and makes it narrower and taller so it sits on the
            // skinned body.
            roleBadge.transform.localPosition = skinned ? new Vector3(-0.28f, 1.12f, 0.28f) : new Vector3(-0.34f, 1.16f, 0.24f);
            roleBadge.transform.localRotation = Quaternion.Euler(8f, -22f, 0f);
            roleBadge.transform.localScale = skinned ? new Vector3(0.11f, 0.18f, 0.06f) : new Vector3(0.16f, 0.16f, 0.08f);
            Renderer roleRenderer = roleBadge.GetComponent<Renderer>();
            if (roleRenderer != null)
            {
                roleRenderer.sharedMaterial = GetWorksiteRoleMaterial(kind, materials);
            }

            // The role pack exists on every worker but is shown only when a skinned character is
            // present; on the primitive body it stays as a hidden child.
            GameObject rolePack = FindOrCreateWorkerProp(worker.transform, "WorkRolePack", PrimitiveType.Cube, GetWorksiteCarryMaterial(kind, materials));
            rolePack.SetActive(skinned);
            rolePack.transform.localPosition = new Vector3(0.26f, 0.92f, -0.24f);
            rolePack.transform.localRotation = Quaternion.Euler(-6f, 24f, 4f);
            rolePack.transform.localScale = new Vector3(0.20f, 0.24f, 0.12f);

            // Positions are local to the worker root, so Y around 0.8 to 1.0 is roughly hand and
            // chest height and 1.36 is the helmet on top of the head.
            switch (kind)
            {
                case BuildingKind.FarmHouse:
                    toolProp.SetActive(true);
                    toolProp.transform.localPosition = new Vector3(0.32f, 0.78f, 0.16f);
                    toolProp.transform.localRotation = Quaternion.Euler(0f, 0f, -28f);
                    toolProp.transform.localScale = new Vector3(0.10f, 0.64f, 0.10f);
                    carryProp.transform.localPosition = new Vector3(0f, 1.02f, 0.22f);
                    carryProp.transform.localRotation = Quaternion.Euler(0f, 28f, 0f);
                    carryProp.transform.localScale = new Vector3(0.5f, 0.28f, 0.34f);
                    break;
                case BuildingKind.Woodshed:
                    toolProp.SetActive(true);
                    toolProp.transform.localPosition = new Vector3(0.36f, 0.78f, 0.08f);
                    toolProp.transform.localRotation = Quaternion.Euler(0f, 0f, -42f);
                    toolProp.transform.localScale = new Vector3(0.13f, 0.72f, 0.10f);
                    carryProp.transform.localPosition = new Vector3(0f, 0.98f, 0.26f);
                    carryProp.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                    carryProp.transform.localScale = new Vector3(0.20f, 0.86f, 0.20f);
                    break;
                // These eight kinds share one layout: the tool tilted 52 degrees about Z and a
                // carried block pitched 18 degrees forward; only the carry material from
                // GetWorksiteCarryMaterial tells them apart.
                case BuildingKind.Brickworks:
                case BuildingKind.GauntStoneworks:
                case BuildingKind.CopperZincWorks:
                case BuildingKind.KilnWorks:
                case BuildingKind.AlloyWorks:
                case BuildingKind.MintStudy:
                case BuildingKind.SkyDriveBench:
                case BuildingKind.VerdantGristmill:
                    toolProp.SetActive(true);
                    toolProp.transform.localPosition = new Vector3(0.34f, 0.82f, 0.08f);
                    toolProp.transform.localRotation = Quaternion.Euler(0f, 0f, -52f);
                    toolProp.transform.localScale = new Vector3(0.12f, 0.70f, 0.12f);
                    carryProp.transform.localPosition = new Vector3(0f, 1.00f, 0.23f);
                    carryProp.transform.localRotation = Quaternion.Euler(18f, 28f, 0f);
                    carryProp.transform.localScale = new Vector3(0.38f, 0.30f, 0.34f);
                    break;
                // Workshop kinds add a flat helmet cube on the head and a tablet held on the left
                // side, alongside the tool in the right hand.
                case BuildingKind.RopeyardWorkshop:
                case BuildingKind.ForgeShed:
                case BuildingKind.CastingHouse:
                case BuildingKind.BattlescarFoundry:
                case BuildingKind.MarigoldScullery:
                case BuildingKind.CopperFinery:
                case BuildingKind.ZincStampingShed:
                case BuildingKind.ChemistryWorkshop:
                case BuildingKind.CanningHouse:
                case BuildingKind.CompoundShed:
                case BuildingKind.ClockShed:
                case BuildingKind.ClockworkStudio:
                    toolProp.SetActive(true);
                    toolProp.transform.localPosition = new Vector3(0.34f, 0.82f, 0.10f);
                    toolProp.transform.localRotation = Quaternion.Euler(0f, 0f, -44f);
                    toolProp.transform.localScale = new Vector3(0.13f, 0.56f, 0.10f);
                    helmetProp.SetActive(true);
                    helmetProp.transform.localPosition = new Vector3(0f, 1.36f, 0f);
                    helmetProp.transform.localRotation = Quaternion.identity;
                    helmetProp.transform.localScale = new Vector3(0.58f, 0.14f, 0.46f);
                    tabletProp.SetActive(true);
                    tabletProp.transform.localPosition = new Vector3(-0.30f, 0.90f, 0.28f);
                    tabletProp.transform.localRotation = Quaternion.Euler(24f, -18f, 0f);
                    tabletProp.transform.localScale = new Vector3(0.32f, 0.06f, 0.40f);
                    break;
                // Same three props as the workshop group, but with a slightly thinner helmet and a
                // larger tablet held a little further left and tilted 28 degrees instead of 24.
                case BuildingKind.MonitorNode:
                case BuildingKind.IndexHouse:
                case BuildingKind.JumpPad:
                    toolProp.SetActive(true);
                    toolProp.transform.localPosition = new Vector3(0.34f, 0.82f, 0.10f);
                    toolProp.transform.localRotation = Quaternion.Euler(0f, 0f, -44f);
                    toolProp.transform.localScale = new Vector3(0.13f, 0.56f, 0.10f);
                    helmetProp.SetActive(true);
                    helmetProp.transform.localPosition = new Vector3(0f, 1.36f, 0f);
                    helmetProp.transform.localRotation = Quaternion.identity;
                    helmetProp.transform.localScale = new Vector3(0.56f, 0.12f, 0.44f);
                    tabletProp.SetActive(true);
                    tabletProp.transform.localPosition = new Vector3(-0.34f, 0.86f, 0.24f);
                    tabletProp.transform.localRotation = Quaternion.Euler(28f, -22f, 0f);
                    tabletProp.transform.localScale = new Vector3(0.38f, 0.06f, 0.48f);
                    break;
                // Hearthhouse gets no tool, helmet or tablet; only the carry block is
                // repositioned, so it inherits the inactive state set by the reset above.
                case BuildingKind.Hearthhouse:
                    carryProp.transform.localPosition = new Vector3(0f, 0.98f, 0.22f);
                    carryProp.transform.localRotation = Quaternion.Euler(0f, 20f, 0f);
                    carryProp.transform.localScale = new Vector3(0.36f, 0.28f, 0.36f);
                    break;
            }
        }

        /// <summary>
        /// Makes a commuter readable by kind. A non-skinned commuter gets a whole primitive body
        /// (tunic, head, hat, two legs) and has its other renderers recoloured, while every
        /// commuter, skinned or not, gets a kind-coloured pack and sash. Children are reused by
        /// name, so calling this every frame or after a change of kind updates the same objects.
        /// </summary>
        static void ConfigureCommuterReadableVisual(GameObject commuter, BuildingKind kind, BlockoutMaterials materials)
        {
            // Unlike the worksite worker method, this one also needs materials to be non-null,
            // because it reads materials fields before any prop is created.
            if (commuter == null || materials == null)
            {
                return;
            }

            bool skinned = HasSkinnedCharacter(commuter);
            // The primitive body is built only for the fallback model; a skinned character keeps
            // its own mesh and materials and gets just the pack and sash below.
            if (!skinned)
            {
                // Passing false skips inactive children, so hidden parts of the model keep their
                // current material.
                Renderer[] renderers = commuter.GetComponentsInChildren<Renderer>(false);
                for (int i = 0; i < renderers.Length; i++)
                {
                    Transform child = renderers[i].transform;
                    string childName = child != null ? child.name : string.Empty;
                    // Ordinal prefix checks keep the props this file creates (named "Commuter..."
                    // or "Work...") out of the recolour, so a second call does not paint the
                    // tunic, head or hat back to Marker. Everything else, including a renderer on
                    // the commuter root itself, becomes Marker.
                    if (!childName.StartsWith("Commuter", StringComparison.Ordinal) &&
                        !childName.StartsWith("Work", StringComparison.Ordinal))
                    {
                        renderers[i].sharedMaterial = materials.Marker;
                    }
                }

                // Only the tunic is coloured by role; the hat uses Straw and the head uses Bread
                // whatever the kind, so the tunic, sash and pack carry the kind signal.
                GameObject tunic = FindOrCreateWorkerProp(commuter.transform, "CommuterTunic", PrimitiveType.Cube, GetWorksiteRoleMaterial(kind, materials));
                tunic.SetActive(true);
                tunic.transform.localPosition = new Vector3(0f, 0.86f, -0.02f);
                tunic.transform.localRotation = Quaternion.identity;
                tunic.transform.localScale = new Vector3(0.58f, 0.62f, 0.40f);

                // The head is a sphere of diameter 0.30 centred at 1.28, so its top reaches 1.43,
                // close to the hat disc centred at 1.48.
                GameObject head = FindOrCreateWorkerProp(commuter.transform, "CommuterHead", PrimitiveType.Sphere, materials.Bread);
                head.SetActive(true);
                head.transform.localPosition = new Vector3(0f, 1.28f, 0.02f);
                head.transform.localRotation = Quaternion.identity;
                head.transform.localScale = new Vector3(0.30f, 0.30f, 0.30f);

                GameObject hat = FindOrCreateWorkerProp(commuter.transform, "CommuterHat", PrimitiveType.Cylinder, materials.Straw);
                hat.SetActive(true);
                hat.transform.localPosition = new Vector3(0f, 1.48f, 0.02f);
                hat.transform.localRotation = Quaternion.identity;
                hat.transform.localScale = new Vector3(0.56f, 0.07f, 0.56f);

                // The legs mirror each other: X of -0.13 and 0.13 and Z rotations of -6 and 6
                // degrees splay them slightly outward from the hips.
                GameObject legL = FindOrCreateWorkerProp(commuter.transform, "CommuterLegL", PrimitiveType.Cube, materials.Marker);
                legL.SetActive(true);
                legL.transform.localPosition = new Vector3(-0.13f, 0.34f, 0.03f);
                legL.transform.localRotation = Quaternion.Euler(0f, 0f, -6f);
                legL.transform.localScale = new Vector3(0.15f, 0.62f, 0.15f);

                GameObject legR = FindOrCreateWorkerProp(commuter.transform, "CommuterLegR", PrimitiveType.Cube, materials.Marker);
                legR.SetActive(true);
                legR.transform.localPosition = new Vector3(0.13f, 0.34f, 0.03f);
                legR.transform.localRotation = Quaternion.Euler(0f, 0f, 6f);
                legR.transform.localScale = new Vector3(0.15f, 0.62f, 0.15f);
            }

            // Created for both body types; only its position and size depend on skinning, with the
            // skinned pack about 0.18 wide against 0.30 on the primitive body.
            GameObject pack = FindOrCreateWorkerProp(
                commuter.transform,
                "CommuterPack",
                PrimitiveType.Cube,
                GetWorksiteCarryMaterial(kind, materials));
            pack.SetActive(true);
            // Both choices are computed from the same skinned flag used earlier, so the pack
            // matches whichever body was kept or built.
            pack.transform.localPosition = skinned ? new Vector3(0.30f, 0.98f, 0.24f) : new Vector3(0.36f, 0.92f, 0.18f);
            pack.transform.localRotation = Quaternion.Euler(6f, 18f, -8f);
            pack.transform.localScale = skinned ? new Vector3(0.18f, 0.22f, 0.18f) : new Vector3(0.30f, 0.34f, 0.30f);

            // Named "CommuterRoleSash" rather than reusing the worker's "WorkRoleBadge" name, so a
            // commuter and a worksite worker keep separate badge children even when they share a
            // transform.
            GameObject roleBadge = FindOrCreateWorkerProp(
                commuter.transform,
                "CommuterRoleSash",
                PrimitiveType.Cube,
                GetWorksiteRoleMaterial(kind, materials));
            roleBadge.SetActive(true);
            roleBadge.transform.localPosition = new Vector3(-0.18f, 1.02f, 0.24f);
            roleBadge.transform.localRotation = Quaternion.Euler(12f, -18f, -18f);
            // The sash is a tall thin strip (Y scale 0.36 to 0.42) tilted across the chest with
            // rotation (12, -18, -18).
            roleBadge.transform.localScale = skinned ? new Vector3(0.10f, 0.36f, 0.06f) : new Vector3(0.13f, 0.42f, 0.08f);
        }

        /// <summary>
        /// Maps a kind to the colour that marks its role; kinds that are not listed, including
        /// workshop kinds such as ForgeShed, fall through to Marker. TeaGardenLodge and
        /// SealingHouse appear here even though the worker switch above has no case for them, so
        /// they still get a distinct badge colour.
        /// </summary>
        static Material GetWorksiteRoleMaterial(BuildingKind kind, BlockoutMaterials materials)
        {
            switch (kind)
            {
                case BuildingKind.FarmHouse:
                case BuildingKind.TeaGardenLodge:
                    return materials.Grass;
                case BuildingKind.Woodshed:
                    return materials.Wood;
                case BuildingKind.Brickworks:
                case BuildingKind.CopperZincWorks:
                case BuildingKind.AlloyWorks:
                case BuildingKind.MintStudy:
                    return materials.Stone;
                case BuildingKind.SealingHouse:
                case BuildingKind.GauntStoneworks:
                case BuildingKind.KilnWorks:
                case BuildingKind.CastingHouse:
                    return materials.Bread;
                case BuildingKind.Hearthhouse:
                    return materials.Crop;
                case BuildingKind.ClockShed:
                case BuildingKind.VerdantGristmill:
                case BuildingKind.ClockworkStudio:
                case BuildingKind.MonitorNode:
                case BuildingKind.IndexHouse:
                case BuildingKind.JumpPad:
                    return materials.WaterHighlight;
                default:
                    return materials.Marker;
            }
        }

        /// <summary>
        /// Returns the direct child named name under parent, creating a primitive of primitiveType
        /// when none exists. The material and shadow settings are applied on both paths, so a
        /// reused prop is recoloured on every call; the primitive type applies only at creation, so
        /// an existing child keeps its shape even if a different type is requested later.
        /// </summary>
        static GameObject FindOrCreateWorkerProp(Transform parent, string name, PrimitiveType primitiveType, Material material)
        {
            // Transform.Find without a slash searches only direct children, so a prop with the
            // same name nested deeper is not found and a new one is created beside it.
            Transform existing = parent.Find(name);
            GameObject prop;
            if (existing != null)
            {
                prop = existing.gameObject;
            }
            else
            {
                prop = GameObject.CreatePrimitive(primitiveType);
                prop.name = name;
                // Passing false keeps the primitive's unit local transform under the parent
                // instead of preserving its world placement, so the callers' localPosition and
                // localScale values are exact.
                prop.transform.SetParent(parent, false);
                // Primitives come with a collider; it is removed so purely visual props do not
                // block raycasts or physics. Object.Destroy takes effect at the end of the frame,
                // not immediately.
                Collider collider = prop.GetComponent<Collider>();
                if (collider != null)
                {
                    UnityEngine.Object.Destroy(collider);
                }
            }

            // sharedMaterial assigns the shared asset rather than creating a per-renderer copy, so
            // all props of one role share a single material.
            Renderer renderer = prop.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.sharedMaterial = material;
                ConfigureRendererShadows(renderer, ShadowCastingMode.On, true);
            }

            return prop;
        }

        /// <summary>
        /// Maps a kind to the colour of what its workers carry and of the role pack; several kinds
        /// return Marker explicitly, which is also the default for every kind not listed.
        /// </summary>
        static Material GetWorksiteCarryMaterial(BuildingKind kind, BlockoutMaterials materials)
        {
            switch (kind)
            {
                case BuildingKind.FarmHouse:
                    return materials.Crop;
                case BuildingKind.Woodshed:
                    return materials.Wood;
                case BuildingKind.Brickworks:
                    return materials.Stone;
                case BuildingKind.GauntStoneworks:
                    return materials.Bread;
                case BuildingKind.CopperZincWorks:
                case BuildingKind.AlloyWorks:
                    return materials.Stone;
                case BuildingKind.KilnWorks:
                    return materials.Field;
                case BuildingKind.MintStudy:
                    return materials.Marker;
                case BuildingKind.SkyDriveBench:
                    return materials.Marker;
                case BuildingKind.VerdantGristmill:
                    return materials.WaterHighlight;
                case BuildingKind.CastingHouse:
                    return materials.Bread;
                case BuildingKind.BattlescarFoundry:
                    return materials.Marker;
                case BuildingKind.CopperFinery:
                case BuildingKind.ZincStampingShed:
                case BuildingKind.CompoundShed:
                case BuildingKind.MonitorNode:
                    return materials.Stone;
                case BuildingKind.ChemistryWorkshop:
                case BuildingKind.ClockShed:
                case BuildingKind.ClockworkStudio:
                case BuildingKind.IndexHouse:
                case BuildingKind.JumpPad:
                    return materials.WaterHighlight;
                case BuildingKind.CanningHouse:
                    return materials.Bread;
                case BuildingKind.TeaGardenLodge:
                case BuildingKind.MarigoldScullery:
                    return materials.Grass;
                case BuildingKind.Hearthhouse:
                    return materials.Bread;
                default:
                    return materials.Marker;
            }
        }

        /// <summary>
        /// Keeps one target prop per building and worker slot at the given world position. It
        /// returns early for kinds that ShouldShowWorksiteTarget rejects, creates the prop on first
        /// use, and on every later call only reactivates and moves it.
        /// </summary>
        static void SyncWorksiteTargetProp(
            Transform root,
            SimBuildingReadModel model,
            int slot,
            Vector3 target,
            BlockoutMaterials materials,
            BuildingPrefabCatalog prefabCatalog)
        {
            // Filtering happens before any lookup, so rejected kinds never get a child under root.
            if (!ShouldShowWorksiteTarget(model.Kind))
            {
                return;
            }

            // The name acts as the key for reuse: building 7, slot 2 gives "WorkTarget_07_02". The
            // :00 format pads to at least two digits but does not truncate, so building 123 gives
            // "WorkTarget_123_02", and the underscore keeps ids and slots from running together.
            string name = $"WorkTarget_{model.BuildingId:00}_{slot:00}";
            // Like FindOrCreateWorkerProp this checks only direct children of root, so targets
            // must stay parented directly to root to be found again.
            Transform existing = root.Find(name);
            if (existing == null)
            {
                // The slot is passed in only at creation; it sets the stump rotation and the
                // animation offsets, and those are kept for the life of the prop.
                existing = CreateWorksiteTargetProp(root, name, model.Kind, slot, materials, prefabCatalog).transform;
            }

            // Activated on every sync, so a target that was deactivated elsewhere shows up again
            // the next time this runs for its slot.
            existing.gameObject.SetActive(true);
            // Sets the world position rather than the local one, so the target lands on target
            // whatever transform root has.
            existing.position = target;
        }

        /// <summary>
        /// Builds an empty parent named name under root and adds kind-specific children to it.
        /// Kinds without a case still return the empty parent, which keeps the lookup by name
        /// working and stops the prop being recreated on each sync.
        /// </summary>
        static GameObject CreateWorksiteTargetProp(
            Transform root,
            string name,
            BuildingKind kind,
            int slot,
            BlockoutMaterials materials,
            BuildingPrefabCatalog prefabCatalog)
        {
            // An empty GameObject has no renderer or collider of its own; all visible geometry
            // comes from the children added below.
            GameObject go = new GameObject(name);
            go.transform.SetParent(root, false);

            switch (kind)
            {
                case BuildingKind.FarmHouse:
                    Cube("HarvestBundle", new Vector3(0f, 0.13f, 0f), new Vector3(0.50f, 0.26f, 0.34f), materials.Crop, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.Woodshed:
                    // Tries the catalogue stump prefab first and falls back to a wooden cube with
                    // the same name when that fails. The yaw slot * 47 degrees turns neighbouring
                    // slots differently; slot 2 gives 94 degrees.
                    if (!TryInstantiateGeneralChild(prefabCatalog, GeneralPrefabSlot.Stump, "ChopStump", Vector3.zero, Quaternion.Euler(0f, slot * 47f, 0f), go.transform))
                    {
                        Cube("ChopStump", new Vector3(0f, 0.22f, 0f), new Vector3(0.42f, 0.44f, 0.42f), materials.Wood, go.transform, ShadowCastingMode.On, true);
                    }
                    // The log is added in both branches; rotating it 82 degrees about Z turns the
                    // tall cube so it lies nearly flat beside the stump.
                    GameObject log = Cube("FelledLog", new Vector3(0.42f, 0.12f, 0.16f), new Vector3(0.18f, 0.64f, 0.18f), materials.Wood, go.transform, ShadowCastingMode.On, true);
                    log.transform.localRotation = Quaternion.Euler(0f, 0f, 82f);
                    break;
                case BuildingKind.Brickworks:
                    Cube("RockFace", new Vector3(0f, 0.25f, 0f), new Vector3(0.62f, 0.48f, 0.44f), materials.Stone, go.transform, ShadowCastingMode.On, true);
                    Cube("RockChip", new Vector3(0.42f, 0.12f, -0.18f), new Vector3(0.24f, 0.18f, 0.20f), materials.Stone, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.GauntStoneworks:
                    Cube("OreFace", new Vector3(0f, 0.25f, 0f), new Vector3(0.62f, 0.48f, 0.44f), materials.Stone, go.transform, ShadowCastingMode.On, true);
                    Cube("CopperChip", new Vector3(0.42f, 0.12f, -0.18f), new Vector3(0.24f, 0.18f, 0.20f), materials.Bread, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.CopperZincWorks:
                case BuildingKind.AlloyWorks:
                    Cube("OreFace", new Vector3(0f, 0.25f, 0f), new Vector3(0.62f, 0.48f, 0.44f), materials.Stone, go.transform, ShadowCastingMode.On, true);
                    Cube("OreChip", new Vector3(0.42f, 0.12f, -0.18f), new Vector3(0.24f, 0.18f, 0.20f), materials.Stone, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.KilnWorks:
                    Cube("ClayBank", new Vector3(0f, 0.18f, 0f), new Vector3(0.72f, 0.32f, 0.50f), materials.Field, go.transform, ShadowCastingMode.On, true);
                    Cube("ClayBlock", new Vector3(0.38f, 0.12f, -0.18f), new Vector3(0.28f, 0.20f, 0.24f), materials.Bread, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.MintStudy:
                    Cube("CoalFace", new Vector3(0f, 0.25f, 0f), new Vector3(0.62f, 0.48f, 0.44f), materials.Marker, go.transform, ShadowCastingMode.On, true);
                    Cube("CoalChip", new Vector3(0.42f, 0.12f, -0.18f), new Vector3(0.24f, 0.18f, 0.20f), materials.Marker, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.SkyDriveBench:
                    // The puddle is the only static piece here with shadow casting off, as a thin
                    // flat slab on the ground.
                    Cube("OilPuddle", new Vector3(0f, 0.04f, 0f), new Vector3(0.72f, 0.08f, 0.48f), materials.Marker, go.transform, ShadowCastingMode.Off, true);
                    Cube("ValveWheel", new Vector3(0.36f, 0.34f, -0.12f), new Vector3(0.30f, 0.08f, 0.30f), materials.Bread, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.VerdantGristmill:
                    Cube("QuartzFace", new Vector3(0f, 0.25f, 0f), new Vector3(0.62f, 0.48f, 0.44f), materials.WaterHighlight, go.transform, ShadowCastingMode.On, true);
                    Cube("QuartzChip", new Vector3(0.42f, 0.12f, -0.18f), new Vector3(0.24f, 0.18f, 0.20f), materials.WaterHighlight, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.TeaGardenLodge:
                    Cube("FlaxBundle", new Vector3(0f, 0.16f, 0f), new Vector3(0.46f, 0.30f, 0.36f), materials.Grass, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.RopeyardWorkshop:
                case BuildingKind.CopperFinery:
                case BuildingKind.ZincStampingShed:
                case BuildingKind.ChemistryWorkshop:
                    Cube("Workbench", new Vector3(0f, 0.28f, 0f), new Vector3(0.82f, 0.26f, 0.46f), materials.Wood, go.transform, ShadowCastingMode.On, true);
                    Cube("BenchParts", new Vector3(0.16f, 0.52f, -0.04f), new Vector3(0.30f, 0.14f, 0.22f), materials.Marker, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.ForgeShed:
                case BuildingKind.CastingHouse:
                case BuildingKind.BattlescarFoundry:
                case BuildingKind.CanningHouse:
                case BuildingKind.CompoundShed:
                    Cube("HotStation", new Vector3(0f, 0.36f, 0f), new Vector3(0.72f, 0.54f, 0.48f), materials.Stone, go.transform, ShadowCastingMode.On, true);
                    // The glow pieces pass ShadowCastingMode.Off and false, unlike the static
                    // pieces. The value slot * 0.23 differs per slot, so slot 0 gets 0 and slot 3
                    // gets 0.69, which keeps neighbouring targets of one building from matching
                    // exactly.
                    AnimatedCube("WorkGlow", new Vector3(0f, 0.66f, -0.26f), new Vector3(0.46f, 0.12f, 0.08f), materials.Bread, go.transform, Vector3.zero, 0f, 1f, 0.12f, 6.5f, slot * 0.23f, ShadowCastingMode.Off, false);
                    break;
                case BuildingKind.MarigoldScullery:
                    Cube("LoomFrame", new Vector3(0f, 0.38f, 0f), new Vector3(0.82f, 0.62f, 0.42f), materials.Wood, go.transform, ShadowCastingMode.On, true);
                    Cube("ClothStrip", new Vector3(0f, 0.48f, -0.24f), new Vector3(0.62f, 0.12f, 0.08f), materials.Grass, go.transform, ShadowCastingMode.On, true);
                    break;
                case BuildingKind.ClockShed:
                case BuildingKind.ClockworkStudio:
                    Cube("CleanDesk", new Vector3(0f, 0.28f, 0f), new Vector3(0.82f, 0.24f, 0.46f), materials.WaterHighlight, go.transform, ShadowCastingMode.On, true);
                    AnimatedCube("CircuitLight", new Vector3(0.12f, 0.52f, -0.06f), new Vector3(0.36f, 0.08f, 0.22f), materials.Bread, go.transform, Vector3.zero, 0f, 1f, 0.10f, 7.2f, slot * 0.31f, ShadowCastingMode.Off, false);
                    break;
                case BuildingKind.MonitorNode:
                    Cube("ServerTerminal", new Vector3(0f, 0.42f, 0f), new Vector3(0.62f, 0.72f, 0.32f), materials.Marker, go.transform, ShadowCastingMode.On, true);
                    AnimatedCube("TerminalBlink", new Vector3(0f, 0.62f, -0.18f), new Vector3(0.42f, 0.08f, 0.06f), materials.Grass, go.transform, Vector3.zero, 0f, 1f, 0.14f, 7.8f, slot * 0.19f, ShadowCastingMode.Off, false);
                    break;
                case BuildingKind.IndexHouse:
                    Cube("CoreConsole", new Vector3(0f, 0.36f, 0f), new Vector3(0.74f, 0.48f, 0.42f), materials.Marker, go.transform, ShadowCastingMode.On, true);
                    // IndexHouse and JumpPad pass non-zero values (0.02 with 3 or 4.8) where the
                    // other animated pieces pass 0 and 1, so their animation arguments differ from
                    // the glow and blink pieces.
                    AnimatedCube("ConsolePulse", new Vector3(0f, 0.72f, -0.22f), new Vector3(0.50f, 0.10f, 0.08f), materials.WaterHighlight, go.transform, Vector3.zero, 0.02f, 3f, 0.16f, 5.2f, slot * 0.29f, ShadowCastingMode.Off, false);
                    break;
                case BuildingKind.JumpPad:
                    Cube("LaunchConsole", new Vector3(0f, 0.38f, 0f), new Vector3(0.82f, 0.48f, 0.46f), materials.Marker, go.transform, ShadowCastingMode.On, true);
                    AnimatedCube("LaunchButton", new Vector3(0.18f, 0.66f, -0.22f), new Vector3(0.22f, 0.08f, 0.08f), materials.Bread, go.transform, Vector3.zero, 0.02f, 4.8f, 0.18f, 8f, slot * 0.17f, ShadowCastingMode.Off, false);
                    break;
            }

            // The root is returned even when no child was added, so SyncWorksiteTargetProp can
            // always take its transform.
            return go;
        }
    }
}
