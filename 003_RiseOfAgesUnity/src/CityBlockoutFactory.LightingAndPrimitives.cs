/*
 * Builds the scene's lighting, post-process volume and main camera, and supplies the small
 * primitive builders (cubes, planes, trees, labels) that the rest of the blockout factory uses to
 * assemble a city. CreateLightingAndCamera reuses whatever directional light, camera, volume and
 * camera controller already exist and creates only the missing ones, so running it twice
 * reconfigures rather than duplicates. Every primitive builder parents with worldPositionStays
 * false and routes its renderers through ConfigureRendererShadows, which forces text renderers to
 * neither cast nor receive shadows. The two MonoBehaviours at the end carry the building or
 * hero-camp data handed to them through Initialize.
 */
using System;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        /// <summary>
        /// Bundle of shared materials handed to the builders, which assign them as sharedMaterial,
        /// so one material asset is used by many renderers and editing it changes all of them; Tree
        /// reads only Wood and Grass from it.
        /// </summary>
        private sealed class BlockoutMaterials
        {
            public BuildingPrefabCatalog Catalog;
            public Material Grass;
            public Material Earth;
            public Material Field;
            public Material Water;
            public Material Wood;
            public Material Straw;
            public Material Stone;
            public Material Crop;
            public Material Bread;
            public Material Worker;
            public Material Marker;
            public Material GrassPatch;
            public Material RoadPatch;
            public Material WaterHighlight;
        }

        private static void CreateLightingAndCamera()
        {
            // LoadSkyboxMaterial returns the skybox already in RenderSettings, so this branch only
            // decides whether ambient light comes from that skybox or, when none is set, from a
            // flat greenish colour.
            Material skyboxMaterial = LoadSkyboxMaterial();
            if (skyboxMaterial != null)
            {
                RenderSettings.skybox = skyboxMaterial;
                RenderSettings.ambientMode = AmbientMode.Skybox;
            }
            else
            {
                RenderSettings.ambientMode = AmbientMode.Flat;
                RenderSettings.ambientLight = new Color(0.62f, 0.68f, 0.56f);
            }

            RenderSettings.ambientIntensity = 1.22f;
            RenderSettings.reflectionIntensity = 0.42f;
            // Recomputes the environment lighting so the ambient mode and intensities set above
            // take effect now.
            DynamicGI.UpdateEnvironment();

            // Reuses the first active directional light found and creates one only when none
            // exists; every setting below is applied either way.
            Light light = FindDirectionalLight();
            if (light == null)
            {
                var sun = new GameObject("Sun");
                light = sun.AddComponent<Light>();
            }

            // Renaming the component renames its GameObject, so an adopted light is also called
            // Sun afterwards.
            light.name = "Sun";
            light.type = LightType.Directional;
            light.intensity = 1.22f;
            light.color = new Color(1f, 0.945f, 0.855f);
            light.shadows = LightShadows.Soft;
            light.shadowStrength = .62f;
            light.shadowBias = .05f;
            light.shadowNormalBias = .42f;
            // Pitched 54 degrees downward with a -36 degree yaw, close to the camera's -38 yaw, so
            // the light travels roughly the way the camera looks and comes from behind the viewer.
            light.transform.rotation = Quaternion.Euler(54f, -36f, 0f);

            CreateOrUpdateGlobalVolume();

            // Camera.main looks up the MainCamera tag, so a created camera gets that tag to let
            // later Camera.main calls find it.
            Camera camera = Camera.main;
            if (camera == null)
            {
                var camObject = new GameObject("Main Camera");
                camera = camObject.AddComponent<Camera>();
                camObject.tag = "MainCamera";
            }

            // This pose equals the controller's default working preset, so with default values the
            // ApplyWorkingPreset call below finds the camera already at its target and nothing
            // glides.
            camera.transform.position = new Vector3(13f, 14.5f, -17.5f);
            camera.transform.rotation = Quaternion.Euler(43f, -38f, 0f);
            camera.fieldOfView = 38f;
            camera.allowHDR = true;
            camera.allowMSAA = true;
            ConfigureCameraRendering(camera);

            // Adds the controller only if missing; the preset call then resets its target pose
            // whether the controller is new or existing.
            CityCameraController controller = camera.GetComponent<CityCameraController>();
            if (controller == null)
            {
                controller = camera.gameObject.AddComponent<CityCameraController>();
            }

            controller.ApplyWorkingPreset();
        }

        /// <summary>
        /// Returns the first directional light among Light components in the order Unity returns
        /// them, or null when there is none; lights on inactive GameObjects are skipped, so an
        /// inactive sun leads to a second Sun being created.
        /// </summary>
        private static Light FindDirectionalLight()
        {
            Light[] lights = UnityEngine.Object.FindObjectsByType<Light>(FindObjectsInactive.Exclude);
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i].type == LightType.Directional)
                {
                    return lights[i];
                }
            }

            return null;
        }

        /// <summary>
        /// GameObject.Find sees only active objects, so an inactive Global Volume is not found and
        /// a new one is made. The volume is global with weight 1 so it applies everywhere at full
        /// strength. The profile is replaced only when LoadPostProcessProfile yields one; otherwise
        /// whatever profile the volume already holds stays in place.
        /// </summary>
        private static void CreateOrUpdateGlobalVolume()
        {
            GameObject volumeObject = GameObject.Find("Global Volume");
            if (volumeObject == null)
            {
                volumeObject = new GameObject("Global Volume");
            }

            Volume volume = volumeObject.GetComponent<Volume>();
            if (volume == null)
            {
                volume = volumeObject.AddComponent<Volume>();
            }

            volume.isGlobal = true;
            volume.priority = 0f;
            volume.weight = 1f;

            VolumeProfile profile = LoadPostProcessProfile();
            if (profile != null)
            {
                volume.sharedProfile = profile;
            }
        }

        /// <summary>
        /// Public so other cameras can get the same URP setup. Adds UniversalAdditionalCameraData
        /// when missing, turns on post-processing with high-quality SMAA, and asks for a depth
        /// texture but not an opaque colour copy.
        /// </summary>
        public static void ConfigureCameraRendering(Camera camera)
        {
            UniversalAdditionalCameraData cameraData = camera.GetComponent<UniversalAdditionalCameraData>();
            if (cameraData == null)
            {
                cameraData = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            }

            cameraData.renderPostProcessing = true;
            cameraData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            cameraData.antialiasingQuality = UnityEngine.Rendering.Universal.AntialiasingQuality.High;

            cameraData.requiresDepthTexture = true;
            cameraData.requiresColorTexture = false;
            // 0xffffffff cast to int is -1 with every bit set, so volumes on all 32 layers affect
            // this camera; unchecked lets the constant wrap into int without a compile error.
            cameraData.volumeLayerMask = unchecked((int)0xffffffffu);
        }

        private static VolumeProfile LoadPostProcessProfile()
        {
            return null;
        }

        private static Material LoadSkyboxMaterial()
        {
            return RenderSettings.skybox;
        }

        /// <summary>
        /// The cube primitive is 1 unit per side and comes with a BoxCollider, so scale is the
        /// final size in units; parenting with worldPositionStays false makes localPosition and
        /// scale relative to parent.
        /// </summary>
        private static GameObject Cube(string name, Vector3 localPosition, Vector3 scale, Material material, Transform parent, ShadowCastingMode shadowCastingMode = ShadowCastingMode.On, bool receiveShadows = true)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localScale = scale;
            Renderer renderer = go.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            ConfigureRendererShadows(renderer, shadowCastingMode, receiveShadows);
            return go;
        }

        /// <summary>
        /// Builds the same cube as Cube, then attaches and configures a ViewLoopAnimator from the
        /// remaining arguments.
        /// </summary>
        private static GameObject AnimatedCube(
            string name,
            Vector3 localPosition,
            Vector3 scale,
            Material material,
            Transform parent,
            Vector3 rotationDegreesPerSecond,
            float bobAmplitude = 0f,
            float bobSpeed = 1f,
            float pulseAmplitude = 0f,
            float pulseSpeed = 1f,
            float phase = 0f,
            ShadowCastingMode shadowCastingMode = ShadowCastingMode.On,
            bool receiveShadows = true)
        {
            GameObject go = Cube(name, localPosition, scale, material, parent, shadowCastingMode, receiveShadows);
            ConfigureViewLoop(go, rotationDegreesPerSecond, bobAmplitude, bobSpeed, pulseAmplitude, pulseSpeed, phase);
            return go;
        }

        /// <summary>
        /// Returns silently on a null target. An existing ViewLoopAnimator is reconfigured instead
        /// of adding another, so calling this twice on one object leaves one animator with the
        /// latest values.
        /// </summary>
        private static void ConfigureViewLoop(
            GameObject target,
            Vector3 rotationDegreesPerSecond,
            float bobAmplitude = 0f,
            float bobSpeed = 1f,
            float pulseAmplitude = 0f,
            float pulseSpeed = 1f,
            float phase = 0f)
        {
            if (target == null)
            {
                return;
            }

            ViewLoopAnimator loop = target.GetComponent<ViewLoopAnimator>();
            if (loop == null)
            {
                loop = target.AddComponent<ViewLoopAnimator>();
            }

            loop.Configure(rotationDegreesPerSecond, bobAmplitude, bobSpeed, pulseAmplitude, pulseSpeed, phase);
        }

        /// <summary>
        /// Unity's plane primitive is 10 by 10 units in X and Z at scale 1, so scale 0.1 gives a
        /// 1-unit tile; unlike Cube it defaults to casting no shadows while still receiving them.
        /// </summary>
        private static GameObject Plane(string name, Vector3 localPosition, Vector3 scale, Material material, Transform parent, ShadowCastingMode shadowCastingMode = ShadowCastingMode.Off, bool receiveShadows = true)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Plane);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localScale = scale;
            Renderer renderer = go.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            ConfigureRendererShadows(renderer, shadowCastingMode, receiveShadows);
            return go;
        }

        /// <summary>
        /// The root is placed by world position after parenting, so position is in world space,
        /// unlike Cube and Plane. The default cylinder is 2 units tall, so Y scale 0.55 makes a
        /// 1.1-unit trunk centred at 0.55 with its base at the root. The 1-unit sphere scaled to
        /// 1.2 high at 1.35 spans 0.75 to 1.95, overlapping the trunk top at 1.1 so no gap shows.
        /// </summary>
        private static void Tree(string name, Vector3 position, Transform root, BlockoutMaterials materials)
        {
            GameObject tree = new GameObject(name);
            tree.transform.SetParent(root, false);
            tree.transform.position = position;

            GameObject trunk = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            trunk.name = "Trunk";
            trunk.transform.SetParent(tree.transform, false);
            trunk.transform.localPosition = new Vector3(0, .55f, 0);
            trunk.transform.localScale = new Vector3(.28f, .55f, .28f);
            Renderer trunkRenderer = trunk.GetComponent<Renderer>();
            trunkRenderer.sharedMaterial = materials.Wood;
            ConfigureRendererShadows(trunkRenderer, ShadowCastingMode.On, true);

            GameObject crown = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            crown.name = "Crown";
            crown.transform.SetParent(tree.transform, false);
            crown.transform.localPosition = new Vector3(0, 1.35f, 0);
            crown.transform.localScale = new Vector3(1.4f, 1.2f, 1.4f);
            Renderer crownRenderer = crown.GetComponent<Renderer>();
            crownRenderer.sharedMaterial = materials.Grass;
            ConfigureRendererShadows(crownRenderer, ShadowCastingMode.On, true);
        }

        /// <summary>
        /// Adding TextMesh also adds the MeshRenderer it needs, which ConfigureRendererShadows then
        /// finds and sets to no shadows.
        /// </summary>
        private static void Label(string text, Vector3 localPosition, Transform parent)
        {
            GameObject labelObject = new GameObject("Label");
            labelObject.transform.SetParent(parent, false);
            labelObject.transform.localPosition = localPosition;
            labelObject.transform.localRotation = Quaternion.Euler(62f, 0f, 0f);

            TextMesh mesh = labelObject.AddComponent<TextMesh>();
            mesh.text = text;
            mesh.anchor = TextAnchor.MiddleCenter;
            mesh.alignment = TextAlignment.Center;
            mesh.characterSize = .28f;
            mesh.color = new Color(.12f, .09f, .05f);
            ConfigureRendererShadows(labelObject, ShadowCastingMode.Off, false);
        }

        /// <summary>
        /// Applies one shadow setting to every renderer under root, inactive children included.
        /// </summary>
        private static void ConfigureRendererShadows(GameObject root, ShadowCastingMode shadowCastingMode, bool receiveShadows)
        {
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                ConfigureRendererShadows(renderers[i], shadowCastingMode, receiveShadows);
            }
        }

        /// <summary>
        /// Replaces every material slot on every renderer under root, inactive ones included, with
        /// one material. The slot count is kept, so a renderer with three submeshes ends with three
        /// copies; a renderer with no slots gets one. Text renderers are skipped so labels keep
        /// their font material. A null root or material does nothing.
        /// </summary>
        private static void ApplyMaterialToRenderers(GameObject root, Material material)
        {
            if (root == null || material == null)
            {
                return;
            }

            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || renderer.GetComponent<TextMesh>() != null)
                {
                    continue;
                }

                // sharedMaterials returns a copy of the array, so the edited array must be
                // assigned back below for the change to take effect.
                Material[] materials = renderer.sharedMaterials;
                if (materials == null || materials.Length == 0)
                {
                    renderer.sharedMaterial = material;
                    continue;
                }

                for (int materialIndex = 0; materialIndex < materials.Length; materialIndex++)
                {
                    materials[materialIndex] = material;
                }

                renderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// Gives every renderer under root, inactive ones included, a WaterUvScroller set to the
        /// two velocities; an existing scroller is reconfigured rather than duplicated, so repeat
        /// calls do not stack components.
        /// </summary>
        private static void AttachWaterUvScroller(GameObject root, Vector2 normalVelocity, Vector2 baseVelocity)
        {
            if (root == null)
            {
                return;
            }

            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null)
                {
                    continue;
                }

                WaterUvScroller scroller = renderer.GetComponent<WaterUvScroller>();
                if (scroller == null)
                {
                    scroller = renderer.gameObject.AddComponent<WaterUvScroller>();
                }

                scroller.Configure(normalVelocity, baseVelocity);
            }
        }

        /// <summary>
        /// Null renderers are ignored. A renderer sharing its GameObject with a TextMesh is forced
        /// to neither cast nor receive shadows, whatever the caller asked for.
        /// </summary>
        private static void ConfigureRendererShadows(Renderer renderer, ShadowCastingMode shadowCastingMode, bool receiveShadows)
        {
            if (renderer == null)
            {
                return;
            }

            if (renderer.GetComponent<TextMesh>() != null)
            {
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                return;
            }

            renderer.shadowCastingMode = shadowCastingMode;
            renderer.receiveShadows = receiveShadows;
        }
    }

    /// <summary>
    /// Tags a spawned building object with its id and kind; both are serialized, so they are saved
    /// with the scene and copied by Instantiate, and change only through Initialize.
    /// </summary>
    public sealed class CityBuildingView : MonoBehaviour
    {
        [SerializeField] private int buildingId;
        [SerializeField] private BuildingKind buildingKind;

        public int BuildingId => buildingId;
        public BuildingKind BuildingKind => buildingKind;

        public void Initialize(int id, BuildingKind kind)
        {
            buildingId = id;
            buildingKind = kind;
        }
    }

    public sealed class HeroCampView : MonoBehaviour
    {
        [SerializeField] private int campId;
        [SerializeField] private string campName;
        /// <summary>
        /// Has no SerializeField, so unlike the other fields Unity neither saves it nor copies it
        /// on Instantiate; it holds only what Initialize set on this instance.
        /// </summary>
        private Int2 position;
        [SerializeField] private int difficulty;
        [SerializeField] private string expectedLoot;
        [SerializeField] private bool boss;
        [SerializeField] private bool cleared;

        public int CampId => campId;
        public string CampName => campName;
        public Int2 Position => position;
        public int Difficulty => difficulty;
        public string ExpectedLoot => expectedLoot;
        public bool IsBoss => boss;
        public bool IsCleared => cleared;

        /// <summary>
        /// A null name or loot becomes an empty string, so CampName and ExpectedLoot are not null
        /// after Initialize.
        /// </summary>
        public void Initialize(int id, string name, Int2 campPosition, int campDifficulty, string loot, bool isBoss, bool isCleared)
        {
            campId = id;
            campName = name ?? string.Empty;
            position = campPosition;
            difficulty = campDifficulty;
            expectedLoot = loot ?? string.Empty;
            boss = isBoss;
            cleared = isCleared;
        }
    }
}
