/*
 * Scene-side helpers for the city blockout. They spawn prefabs from a catalog slot, find or create
 * named hierarchy roots, decorate buildings with extra geometry based on their level, attach view,
 * animator and selection components, and map building statuses to marker text and colours. The
 * methods keep no state of their own; all state lives in the Unity hierarchy. Repeat calls reuse
 * existing objects by looking up components or child names before adding new ones. In
 * RegisterBuildingView the order matters: level details are built before the selection collider,
 * so the collider bounds include them.
 */
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// Spawns a catalog prefab at a world-space position and rotation. When the catalog is null
        /// or has no binding for the slot, it returns false and leaves instance null. On success
        /// the binding's scale replaces the prefab's own scale, an ArtSourceTag records where the
        /// art came from, shadows are turned on, and worker pawns get extra character setup.
        /// </summary>
        private static bool TryInstantiateGeneral(
            BuildingPrefabCatalog prefabCatalog,
            GeneralPrefabSlot slot,
            string name,
            Vector3 position,
            Quaternion rotation,
            Transform parent,
            out GameObject instance)
        {
            instance = null;
            if (prefabCatalog == null || !prefabCatalog.TryGetGeneralPrefab(slot, out GeneralPrefabBinding binding))
            {
                return false;
            }

            instance = Object.Instantiate(binding.Prefab, position, rotation, parent);
            instance.name = name;
            instance.transform.localScale = binding.LocalScale;
            instance.AddComponent<ArtSourceTag>().Apply(binding.SourceAssetId, binding.Address, binding.Status);
            ConfigureRendererShadows(instance, ShadowCastingMode.On, true);
            ConfigureCharacterPresentation(instance, slot, binding.SourceAssetId);
            return true;
        }

        /// <summary>
        /// Same as TryInstantiateGeneral, except that the object is parented first and then given a
        /// local position and rotation, so the values are relative to parent. The new object is not
        /// returned, so callers can only see whether it succeeded.
        /// </summary>
        private static bool TryInstantiateGeneralChild(
            BuildingPrefabCatalog prefabCatalog,
            GeneralPrefabSlot slot,
            string name,
            Vector3 localPosition,
            Quaternion localRotation,
            Transform parent)
        {
            if (prefabCatalog == null || !prefabCatalog.TryGetGeneralPrefab(slot, out GeneralPrefabBinding binding))
            {
                return false;
            }

            GameObject instance = Object.Instantiate(binding.Prefab, parent);
            instance.name = name;
            instance.transform.localPosition = localPosition;
            instance.transform.localRotation = localRotation;
            instance.transform.localScale = binding.LocalScale;
            instance.AddComponent<ArtSourceTag>().Apply(binding.SourceAssetId, binding.Address, binding.Status);
            ConfigureRendererShadows(instance, ShadowCastingMode.On, true);
            ConfigureCharacterPresentation(instance, slot, binding.SourceAssetId);
            return true;
        }

        /// <summary>
        /// Only runs for WorkerPawn slots whose instance contains a SkinnedMeshRenderer; every
        /// other slot is left as ConfigureRendererShadows set it. The sourceAssetId parameter is
        /// not read here.
        /// </summary>
        private static void ConfigureCharacterPresentation(GameObject instance, GeneralPrefabSlot slot, string sourceAssetId)
        {
            if (instance == null || slot != GeneralPrefabSlot.WorkerPawn || !HasSkinnedCharacter(instance))
            {
                return;
            }

            // Passing true to the search includes inactive children. AlwaysAnimate keeps the
            // animator updating even when its renderers are off screen.
            Animator animator = instance.GetComponentInChildren<Animator>(true);
            if (animator != null)
            {
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                animator.updateMode = AnimatorUpdateMode.Normal;
            }

            Renderer[] renderers = instance.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                // TextMesh renderers, such as labels, are skipped so they keep their own shadow
                // and probe settings.
                if (renderer == null || renderer.GetComponent<TextMesh>() != null)
                {
                    continue;
                }

                // Settings made here replace the earlier ConfigureRendererShadows values on these
                // renderers and add blended light and reflection probe sampling.
                renderer.shadowCastingMode = ShadowCastingMode.On;
                renderer.receiveShadows = true;
                renderer.lightProbeUsage = LightProbeUsage.BlendProbes;
                renderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
            }
        }

        private static bool HasSkinnedCharacter(GameObject instance)
        {
            return instance != null && instance.GetComponentInChildren<SkinnedMeshRenderer>(true) != null;
        }

        /// <summary>
        /// Transform.Find with a plain name searches direct children only. A name that contains '/'
        /// is treated as a path. The new child keeps its identity local transform under root.
        /// </summary>
        private static Transform FindOrCreateChild(Transform root, string name)
        {
            Transform child = root.Find(name);
            if (child != null)
            {
                return child;
            }

            GameObject go = new GameObject(name);
            go.transform.SetParent(root, false);
            return go.transform;
        }

        /// <summary>
        /// GameObject.Find only returns active objects, so an inactive object with this name is
        /// missed and a second root gets created. A found object is moved to the scene root with
        /// worldPositionStays false, so its former local position, rotation and scale become its
        /// world values.
        /// </summary>
        private static Transform FindOrCreateWorldRoot(string name)
        {
            GameObject existing = GameObject.Find(name);
            if (existing != null)
            {
                existing.transform.SetParent(null, false);
                return existing.transform;
            }

            GameObject go = new GameObject(name);
            go.transform.SetParent(null, false);
            return go.transform;
        }

        /// <summary>
        /// Joins the enum name of Kind with Id padded to at least two digits. For example, a House
        /// with Id 7 becomes "House_07", and Id 123 stays "123".
        /// </summary>
        private static string GetBuildingHolderName(SimBuilding building)
        {
            return building.Kind + "_" + building.Id.ToString("00");
        }

        /// <summary>
        /// Builds the status label above a building: 2.65 units up, tilted 62° about X, and
        /// inactive with empty text until something fills it in, for example from
        /// GetStatusMarkerText and GetStatusMarkerColor. Shadows are off so the text casts and
        /// receives none.
        /// </summary>
        private static GameObject CreateStatusMarker(Transform parent)
        {
            GameObject marker = new GameObject(StatusMarkerName);
            marker.transform.SetParent(parent, false);
            marker.transform.localPosition = new Vector3(0f, 2.65f, 0f);
            marker.transform.localRotation = Quaternion.Euler(62f, 0f, 0f);
            marker.SetActive(false);

            TextMesh textMesh = marker.AddComponent<TextMesh>();
            textMesh.text = string.Empty;
            textMesh.anchor = TextAnchor.MiddleCenter;
            textMesh.alignment = TextAlignment.Center;
            textMesh.characterSize = 0.24f;
            textMesh.color = Color.white;
            ConfigureRendererShadows(marker, ShadowCastingMode.Off, false);
            return marker;
        }

        /// <summary>
        /// Gets or adds each view component on holder, so calling this again on the same holder
        /// does not stack duplicates. Level details come before EnsureSelectionCollider because the
        /// collider is sized from the child renderers that exist when it runs.
        /// </summary>
        private static void RegisterBuildingView(GameObject holder, SimBuilding building, Vector3 fallbackSize)
        {
            CityBuildingView view = holder.GetComponent<CityBuildingView>();
            if (view == null)
            {
                view = holder.AddComponent<CityBuildingView>();
            }

            view.Initialize(building.Id, building.Kind);
            // Materials come from GetMaterials(null). If that returns null, AddLevelUpgradeDetails
            // adds nothing.
            AddLevelUpgradeDetails(holder.transform, building, GetMaterials(null));
            EnsureSelectionCollider(holder, fallbackSize);
            ViewBuildingAnimator animator = holder.GetComponent<ViewBuildingAnimator>();
            if (animator == null)
            {
                animator = holder.AddComponent<ViewBuildingAnimator>();
            }

            // Configure runs on every registration, so the animator picks up the building's
            // current kind and id even when the component already existed.
            animator.Configure(building.Kind, building.Id);
            ViewConstructionAnimator constructionAnimator = holder.GetComponent<ViewConstructionAnimator>();
            if (constructionAnimator == null)
            {
                constructionAnimator = holder.AddComponent<ViewConstructionAnimator>();
                // Only configured when the component is first added. The argument is Id modulo 19
                // times 0.035, which stays between 0 and 0.63. For example, Id 25 gives 6 × 0.035
                // = 0.21.
                constructionAnimator.Configure(building.Id % 19 * 0.035f);
            }
        }

        /// <summary>
        /// Adds geometry for buildings above level 1, except temples. The child named
        /// "LevelUpgradeDetails" works as a guard: once it exists, later calls change nothing, even
        /// if the level has risen since.
        /// </summary>
        private static void AddLevelUpgradeDetails(Transform holder, SimBuilding building, BlockoutMaterials materials)
        {
            if (holder == null || materials == null || building.Level <= 1 || building.Kind == BuildingKind.Temple)
            {
                return;
            }

            if (holder.Find("LevelUpgradeDetails") != null)
            {
                return;
            }

            GameObject detailsHolder = new GameObject("LevelUpgradeDetails");
            detailsHolder.transform.SetParent(holder, false);
            detailsHolder.transform.localPosition = Vector3.zero;

            // Fields and vineyards get their own set: irrigation strips on both sides, a
            // scarecrow, and a glow from level 3. They return early, so they never get the porch,
            // loft or silhouette parts below.
            if (building.Kind == BuildingKind.Fields || building.Kind == BuildingKind.Vineyard)
            {
                Cube("LevelIrrigationLeft", new Vector3(-2.55f, 0.13f, 0f), new Vector3(0.12f, 0.1f, 4.9f), materials.Water, detailsHolder.transform, ShadowCastingMode.Off, true);
                Cube("LevelIrrigationRight", new Vector3(2.55f, 0.13f, 0f), new Vector3(0.12f, 0.1f, 4.9f), materials.Water, detailsHolder.transform, ShadowCastingMode.Off, true);
                Cube("LevelScarecrowPole", new Vector3(1.85f, 0.66f, -1.85f), new Vector3(0.09f, 1.2f, 0.09f), materials.Wood, detailsHolder.transform, ShadowCastingMode.On, true);
                Cube("LevelScarecrowArms", new Vector3(1.85f, 1.18f, -1.85f), new Vector3(0.86f, 0.08f, 0.08f), materials.Straw, detailsHolder.transform, ShadowCastingMode.On, true);
                if (building.Level >= 3)
                {
                    // The value before the shadow arguments changes with Id (Id 5 passes 0.55), so
                    // fields with different ids do not share that value.
                    AnimatedCube("LevelHarvestGlow", new Vector3(0f, 0.32f, 0f), new Vector3(0.64f, 0.14f, 0.64f), materials.Crop, detailsHolder.transform, Vector3.zero, 0.02f, 2.2f, 0.08f, 3.8f, building.Id * 0.11f, ShadowCastingMode.Off, false);
                }

                return;
            }

            // Most offsets below scale the kind's footprint from GetLevelDetailScale, and negative
            // z is the front face. For a House, with scale (2.1, 0.95, 2), the stone footing sits
            // at z = −1.08 and is 1.722 wide.
            Vector3 buildingScale = GetLevelDetailScale(building.Kind);
            AddLevelSilhouetteVariant(detailsHolder.transform, building, materials, buildingScale);
            Cube("LevelStoneFooting", new Vector3(0f, 0.16f, -buildingScale.z * 0.54f), new Vector3(buildingScale.x * 0.82f, 0.18f, 0.18f), materials.Stone, detailsHolder.transform, ShadowCastingMode.On, true);
            Cube("LevelFrontPorch", new Vector3(0f, 0.42f, -buildingScale.z * 0.61f), new Vector3(buildingScale.x * 0.72f, 0.22f, 0.46f), materials.Wood, detailsHolder.transform, ShadowCastingMode.On, true);
            Cube("LevelDoorTrim", new Vector3(0f, 0.98f, -buildingScale.z * 0.72f), new Vector3(0.72f, 0.68f, 0.08f), materials.Marker, detailsHolder.transform, ShadowCastingMode.On, true);
            Cube("LevelWindowLeft", new Vector3(-buildingScale.x * 0.34f, 1.08f, -buildingScale.z * 0.72f), new Vector3(0.36f, 0.34f, 0.06f), materials.Water, detailsHolder.transform, ShadowCastingMode.Off, true);
            Cube("LevelWindowRight", new Vector3(buildingScale.x * 0.34f, 1.08f, -buildingScale.z * 0.72f), new Vector3(0.36f, 0.34f, 0.06f), materials.Water, detailsHolder.transform, ShadowCastingMode.Off, true);
            Cube("LevelFrontAwning", new Vector3(0f, 1.54f, -buildingScale.z * 0.8f), new Vector3(buildingScale.x * 0.72f, 0.12f, 0.38f), materials.Straw, detailsHolder.transform, ShadowCastingMode.On, true);
            Cube("LevelTierFlagPole", new Vector3(buildingScale.x * 0.54f, 1.78f, -buildingScale.z * 0.76f), new Vector3(0.06f, 1.04f, 0.06f), materials.Wood, detailsHolder.transform, ShadowCastingMode.On, true);
            Cube("LevelTierFlag", new Vector3(buildingScale.x * 0.42f, 2.06f, -buildingScale.z * 0.76f), new Vector3(0.42f, 0.3f, 0.06f), materials.Marker, detailsHolder.transform, ShadowCastingMode.Off, true);

            if (building.Level >= 2)
            {
                // Heights are measured from buildingScale.y, the footprint height, so the loft,
                // roof, chimney and spark sit above the base body. The roofs are turned 45° about
                // Y.
                Cube("LevelLoft", new Vector3(0f, buildingScale.y + 0.96f, -buildingScale.z * 0.1f), new Vector3(buildingScale.x * 0.76f, 0.78f, buildingScale.z * 0.62f), materials.Wood, detailsHolder.transform, ShadowCastingMode.On, true);
                GameObject loftRoof = Cube("LevelLoftRoof", new Vector3(0f, buildingScale.y + 1.54f, -buildingScale.z * 0.1f), new Vector3(buildingScale.x * 0.92f, 0.3f, buildingScale.z * 0.76f), materials.Straw, detailsHolder.transform, ShadowCastingMode.On, true);
                loftRoof.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                Cube("LevelChimney", new Vector3(buildingScale.x * 0.38f, buildingScale.y + 1.98f, buildingScale.z * 0.2f), new Vector3(0.34f, 1.12f, 0.34f), materials.Stone, detailsHolder.transform, ShadowCastingMode.On, true);
                AnimatedCube("LevelUpgradeSpark", new Vector3(buildingScale.x * 0.4f, buildingScale.y + 2.66f, -buildingScale.z * 0.26f), new Vector3(0.48f, 0.48f, 0.48f), materials.Bread, detailsHolder.transform, Vector3.zero, 0.08f, 4.8f, 0.18f, 5.6f, building.Id * 0.13f, ShadowCastingMode.Off, false);
            }

            // Level 4 and above adds a banner pole and banner on the front-left, at the loft's
            // height.
            if (building.Level >= 4)
            {
                Cube("LevelBannerPole", new Vector3(-buildingScale.x * 0.55f, buildingScale.y + 1.14f, -buildingScale.z * 0.52f), new Vector3(0.07f, 1.12f, 0.07f), materials.Wood, detailsHolder.transform, ShadowCastingMode.On, true);
                Cube("LevelBanner", new Vector3(-buildingScale.x * 0.42f, buildingScale.y + 1.46f, -buildingScale.z * 0.52f), new Vector3(0.46f, 0.3f, 0.06f), materials.Marker, detailsHolder.transform, ShadowCastingMode.Off, true);
            }
        }

        /// <summary>
        /// Adds kind-specific extensions at level 2, plus a larger upper structure at level 3.
        /// Kinds are checked in order (residential, production, service), and any other kind gets a
        /// generic annex and, from level 3, a stone tower. Temples, Fields and Vineyard are
        /// filtered out by the caller before this runs.
        /// </summary>
        private static void AddLevelSilhouetteVariant(Transform details, SimBuilding building, BlockoutMaterials materials, Vector3 buildingScale)
        {
            if (details == null || building == null || building.Level <= 1)
            {
                return;
            }

            if (IsResidentialLevelVariant(building.Kind))
            {
                Cube("LevelL2SideRoom", new Vector3(buildingScale.x * 0.46f, 0.92f, 0.18f), new Vector3(1.25f, 1.06f, 1.56f), materials.Wood, details, ShadowCastingMode.On, true);
                // The roof's depth uses TileSize, while its width and height are fixed. Like the
                // other roofs it is turned 45° about Y.
                GameObject sideRoof = Cube("LevelL2SideRoof", new Vector3(buildingScale.x * 0.46f, 1.62f, 0.18f), new Vector3(1.48f, 0.28f, TileSize), materials.Straw, details, ShadowCastingMode.On, true);
                sideRoof.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                Cube("LevelL2BackFence", new Vector3(-buildingScale.x * 0.48f, 0.52f, buildingScale.z * 0.56f), new Vector3(0.18f, 0.92f, 1.45f), materials.Wood, details, ShadowCastingMode.On, true);
                if (building.Level >= 3)
                {
                    Cube("LevelL3UpperHouse", new Vector3(0f, buildingScale.y + 1.18f, 0.06f), new Vector3(buildingScale.x * 0.88f, 1.06f, buildingScale.z * 0.72f), materials.Wood, details, ShadowCastingMode.On, true);
                    GameObject upperRoof = Cube("LevelL3UpperRoof", new Vector3(0f, buildingScale.y + 1.94f, 0.06f), new Vector3(buildingScale.x * 1.08f, 0.4f, buildingScale.z * 0.92f), materials.Straw, details, ShadowCastingMode.On, true);
                    upperRoof.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                    Cube("LevelL3Balcony", new Vector3(0f, buildingScale.y + 1.2f, -buildingScale.z * 0.58f), new Vector3(buildingScale.x * 0.72f, 0.18f, 0.34f), materials.Wood, details, ShadowCastingMode.On, true);
                    Cube("LevelL3ChimneyTall", new Vector3(buildingScale.x * 0.42f, buildingScale.y + 2.34f, buildingScale.z * 0.18f), new Vector3(0.28f, 1.16f, 0.28f), materials.Stone, details, ShadowCastingMode.On, true);
                }

                return;
            }

            if (IsProductionLevelVariant(building.Kind))
            {
                Cube("LevelL2WorkshopWing", new Vector3(-buildingScale.x * 0.48f, 0.86f, 0.18f), new Vector3(1.4f, 1.1f, 1.85f), materials.Wood, details, ShadowCastingMode.On, true);
                Cube("LevelL2KilnBase", new Vector3(buildingScale.x * 0.48f, 0.58f, buildingScale.z * 0.42f), new Vector3(0.82f, 0.82f, 0.82f), materials.Stone, details, ShadowCastingMode.On, true);
                // The glow sits above the kiln base at the same x and z. Its Id-based value is
                // scaled by 0.07, so it differs from the other animated parts on the same
                // building.
                AnimatedCube("LevelL2SmokeGlow", new Vector3(buildingScale.x * 0.48f, 1.3f, buildingScale.z * 0.42f), new Vector3(0.34f, 0.34f, 0.34f), materials.Bread, details, Vector3.zero, 0.07f, 2.8f, 0.08f, 4.2f, building.Id * 0.07f, ShadowCastingMode.Off, false);
                if (building.Level >= 3)
                {
                    Cube("LevelL3WorkshopHall", new Vector3(0f, buildingScale.y + 0.88f, 0.2f), new Vector3(buildingScale.x * 1.04f, 1.25f, buildingScale.z * 0.78f), materials.Wood, details, ShadowCastingMode.On, true);
                    GameObject roof = Cube("LevelL3WorkshopRoof", new Vector3(0f, buildingScale.y + 1.82f, 0.2f), new Vector3(buildingScale.x * 1.22f, 0.42f, buildingScale.z * 0.96f), materials.Straw, details, ShadowCastingMode.On, true);
                    roof.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                    Cube("LevelL3TwinChimneyA", new Vector3(-buildingScale.x * 0.34f, buildingScale.y + 2.28f, buildingScale.z * 0.28f), new Vector3(0.28f, 1.18f, 0.28f), materials.Stone, details, ShadowCastingMode.On, true);
                    Cube("LevelL3TwinChimneyB", new Vector3(buildingScale.x * 0.34f, buildingScale.y + 2.12f, buildingScale.z * 0.28f), new Vector3(0.28f, 0.92f, 0.28f), materials.Stone, details, ShadowCastingMode.On, true);
                    Cube("LevelL3CraneArm", new Vector3(buildingScale.x * 0.18f, buildingScale.y + 2.36f, -buildingScale.z * 0.5f), new Vector3(1.45f, 0.1f, 0.1f), materials.Wood, details, ShadowCastingMode.On, true);
                }

                return;
            }

            if (IsServiceLevelVariant(building.Kind))
            {
                Cube("LevelL2ServiceCanopy", new Vector3(0f, 1.34f, -buildingScale.z * 0.52f), new Vector3(buildingScale.x * 0.96f, 0.2f, 0.62f), materials.Straw, details, ShadowCastingMode.On, true);
                Cube("LevelL2SignalPost", new Vector3(buildingScale.x * 0.46f, 1.3f, -buildingScale.z * 0.44f), new Vector3(0.12f, 1.35f, 0.12f), materials.Wood, details, ShadowCastingMode.On, true);
                Cube("LevelL2SignalFlag", new Vector3(buildingScale.x * 0.34f, 1.84f, -buildingScale.z * 0.44f), new Vector3(0.46f, 0.3f, 0.06f), materials.Marker, details, ShadowCastingMode.Off, true);
                if (building.Level >= 3)
                {
                    Cube("LevelL3ServiceTower", new Vector3(-buildingScale.x * 0.38f, buildingScale.y + 0.92f, buildingScale.z * 0.3f), new Vector3(0.86f, 1.75f, 0.86f), materials.Wood, details, ShadowCastingMode.On, true);
                    GameObject towerRoof = Cube("LevelL3ServiceTowerRoof", new Vector3(-buildingScale.x * 0.38f, buildingScale.y + 2.02f, buildingScale.z * 0.3f), new Vector3(1.12f, 0.32f, 1.12f), materials.Straw, details, ShadowCastingMode.On, true);
                    towerRoof.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                    // The lamp shares x and z with the service tower and sits just above the tower
                    // roof.
                    AnimatedCube("LevelL3ServiceLamp", new Vector3(-buildingScale.x * 0.38f, buildingScale.y + 2.42f, buildingScale.z * 0.3f), new Vector3(0.28f, 0.28f, 0.28f), materials.Bread, details, Vector3.zero, 0.04f, 2.2f, 0.12f, 4.4f, building.Id * 0.09f, ShadowCastingMode.Off, false);
                }

                return;
            }

            // Any kind not in the three lists gets this, including Market, because only
            // Marketplace is in the service list.
            Cube("LevelL2Annex", new Vector3(buildingScale.x * 0.48f, 0.82f, 0.16f), new Vector3(1.2f, 1.04f, 1.55f), materials.Wood, details, ShadowCastingMode.On, true);
            if (building.Level >= 3)
            {
                Cube("LevelL3Tower", new Vector3(-buildingScale.x * 0.38f, buildingScale.y + 0.95f, 0.2f), new Vector3(0.92f, 1.65f, 0.92f), materials.Stone, details, ShadowCastingMode.On, true);
            }
        }

        private static bool IsResidentialLevelVariant(BuildingKind kind)
        {
            return kind == BuildingKind.House || kind == BuildingKind.Farmstead;
        }

        /// <summary>
        /// Only these fourteen kinds get the workshop wing, kiln and, from level 3, the
        /// twin-chimney hall.
        /// </summary>
        private static bool IsProductionLevelVariant(BuildingKind kind)
        {
            return kind == BuildingKind.Sawmill
                || kind == BuildingKind.StoneQuarry
                || kind == BuildingKind.Smelter
                || kind == BuildingKind.Brickworks
                || kind == BuildingKind.Kiln
                || kind == BuildingKind.Mint
                || kind == BuildingKind.Forge
                || kind == BuildingKind.Armory
                || kind == BuildingKind.FineForge
                || kind == BuildingKind.WeaponWorkshop
                || kind == BuildingKind.JewelerWorkshop
                || kind == BuildingKind.StoneCutter
                || kind == BuildingKind.Sawpit
                || kind == BuildingKind.Dock;
        }

        /// <summary>
        /// Market is not in this list, so it falls through to the generic annex in
        /// AddLevelSilhouetteVariant.
        /// </summary>
        private static bool IsServiceLevelVariant(BuildingKind kind)
        {
            return kind == BuildingKind.Well
                || kind == BuildingKind.Castle
                || kind == BuildingKind.Chapel
                || kind == BuildingKind.Barracks
                || kind == BuildingKind.Marketplace
                || kind == BuildingKind.University
                || kind == BuildingKind.NomadTent;
        }

        /// <summary>
        /// Gives an approximate base body size per kind, which the detail offsets scale from. Kinds
        /// that are not listed share the default (2.5, 1.15, 2.2). House and Barracks are the
        /// smallest footprint, at 2.1 × 2.
        /// </summary>
        private static Vector3 GetLevelDetailScale(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.Farmstead:
                    return new Vector3(3.2f, 1.5f, 3.2f);
                case BuildingKind.Market:
                    return new Vector3(2.8f, 1.35f, 2.4f);
                case BuildingKind.Sawmill:
                case BuildingKind.StoneQuarry:
                case BuildingKind.Well:
                    return new Vector3(2.6f, 1.25f, 2.5f);
                case BuildingKind.House:
                case BuildingKind.Barracks:
                    return new Vector3(2.1f, 0.95f, 2f);
                default:
                    return new Vector3(2.5f, 1.15f, 2.2f);
            }
        }

        /// <summary>
        /// Gets or adds a HeroCampView, passes it the camp's read-model values on every call, and
        /// then sizes the selection collider the same way buildings are sized.
        /// </summary>
        private static void RegisterHeroCampView(GameObject holder, SimHeroCampReadModel camp, Vector3 fallbackSize)
        {
            HeroCampView view = holder.GetComponent<HeroCampView>();
            if (view == null)
            {
                view = holder.AddComponent<HeroCampView>();
            }

            view.Initialize(camp.Id, camp.Name, camp.Position, camp.Difficulty, camp.ExpectedLoot, camp.IsBoss, camp.IsCleared);
            EnsureSelectionCollider(holder, fallbackSize);
        }

        /// <summary>
        /// Fits a trigger BoxCollider around holder's active child renderers. Inactive objects are
        /// left out because false is passed to the search. TextMesh labels are also left out, so
        /// status text does not enlarge the pick area. Renderer bounds with NaN or infinite values
        /// are skipped. When no usable renderer remains, the box is centred at max(0.6, half the
        /// fallback height) above holder with the fallback size.
        /// </summary>
        private static void EnsureSelectionCollider(GameObject holder, Vector3 fallbackSize)
        {
            Bounds bounds = new Bounds(holder.transform.position + new Vector3(0f, 1f, 0f), fallbackSize);
            bool hasVisualBounds = false;
            Renderer[] renderers = holder.GetComponentsInChildren<Renderer>(false);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].GetComponent<TextMesh>() != null)
                {
                    continue;
                }

                Bounds rendererBounds = renderers[i].bounds;
                if (!IsFiniteBounds(rendererBounds))
                {
                    continue;
                }

                if (!hasVisualBounds)
                {
                    // The first valid renderer replaces the starting box outright rather than
                    // being merged into it, so the fallback box never inflates real visual bounds.
                    bounds = rendererBounds;
                    hasVisualBounds = true;
                }
                else
                {
                    bounds.Encapsulate(rendererBounds);
                }
            }

            if (!hasVisualBounds || !IsFiniteBounds(bounds))
            {
                bounds = new Bounds(holder.transform.position + new Vector3(0f, Mathf.Max(0.6f, fallbackSize.y * 0.5f), 0f), fallbackSize);
            }

            BoxCollider collider = holder.GetComponent<BoxCollider>();
            if (collider == null)
            {
                collider = holder.AddComponent<BoxCollider>();
            }

            collider.isTrigger = true;
            // The centre is converted from world space into holder's local space, which
            // BoxCollider.center expects. If the conversion gives NaN or infinity, for example
            // under a degenerate scale, the centre falls back to the local fallback height.
            Vector3 localCenter = holder.transform.InverseTransformPoint(bounds.center);
            if (!IsFiniteVector(localCenter))
            {
                localCenter = new Vector3(0f, Mathf.Max(0.6f, fallbackSize.y * 0.5f), 0f);
            }

            // Each axis is at least 1.2 so thin objects can still be clicked. For example, bounds
            // sized (0.5, 2, 3) become (1.2, 2, 3). The size is taken from world-space bounds
            // without correcting for holder's scale.
            Vector3 size = new Vector3(Mathf.Max(1.2f, bounds.size.x), Mathf.Max(1.2f, bounds.size.y), Mathf.Max(1.2f, bounds.size.z));
            if (!IsFiniteVector(size))
            {
                size = new Vector3(Mathf.Max(1.2f, fallbackSize.x), Mathf.Max(1.2f, fallbackSize.y), Mathf.Max(1.2f, fallbackSize.z));
            }

            collider.center = localCenter;
            collider.size = size;
        }

        private static bool IsFiniteBounds(Bounds bounds)
        {
            return IsFiniteVector(bounds.center) && IsFiniteVector(bounds.size);
        }

        private static bool IsFiniteVector(Vector3 value)
        {
            return IsFiniteFloat(value.x) && IsFiniteFloat(value.y) && IsFiniteFloat(value.z);
        }

        /// <summary>
        /// A value is finite when it is neither NaN nor positive or negative infinity.
        /// </summary>
        private static bool IsFiniteFloat(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>
        /// Maps each problem status to a short Russian label. Any other status maps to an empty
        /// string.
        /// </summary>
        private static string GetStatusMarkerText(SimBuildingStatus status)
        {
            switch (status)
            {
                case SimBuildingStatus.NeedsStaff:
                    return "Рабочие";
                case SimBuildingStatus.Understaffed:
                    return "Медленно";
                case SimBuildingStatus.StockMissing:
                    return "Сырье";
                case SimBuildingStatus.OutputFull:
                    return "Полно";
                case SimBuildingStatus.RoadMissing:
                    return "Дорога";
                case SimBuildingStatus.WaterMissing:
                    return "Вода";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Colours paired with the labels above. Any status without a label maps to white, the same
        /// default colour CreateStatusMarker uses.
        /// </summary>
        private static Color GetStatusMarkerColor(SimBuildingStatus status)
        {
            switch (status)
            {
                case SimBuildingStatus.NeedsStaff:
                    return new Color(0.95f, 0.62f, 0.25f);
                case SimBuildingStatus.Understaffed:
                    return new Color(1f, 0.78f, 0.34f);
                case SimBuildingStatus.StockMissing:
                    return new Color(0.75f, 0.85f, 1f);
                case SimBuildingStatus.OutputFull:
                    return new Color(1f, 0.84f, 0.32f);
                case SimBuildingStatus.RoadMissing:
                    return new Color(0.98f, 0.76f, 0.28f);
                case SimBuildingStatus.WaterMissing:
                    return new Color(0.25f, 0.62f, 0.95f);
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Gets or adds the WorkerRoutePool on routesRoot, so a given root carries one pool that
        /// later calls reuse.
        /// </summary>
        private static WorkerRoutePool GetRoutePool(Transform routesRoot)
        {
            WorkerRoutePool pool = routesRoot.GetComponent<WorkerRoutePool>();
            if (pool == null)
            {
                pool = routesRoot.gameObject.AddComponent<WorkerRoutePool>();
            }

            return pool;
        }
    }
}
