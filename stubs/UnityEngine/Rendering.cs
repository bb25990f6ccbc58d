// A stand-in for the Unity engine (no engine on these machines): rendering types as data holders.
// Nothing is drawn; meshes keep bounds so renderers can report theirs.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _materials = Array.Empty<Material>();
        private bool _ownsMaterials;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                Material[] materials = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
                materials[0] = value;
                _materials = materials;
                _ownsMaterials = false;
            }
        }

        /// <summary>A copy of the array: changing it needs assigning it back.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set
            {
                _materials = (Material[])value.Clone();
                _ownsMaterials = false;
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get
            {
                OwnMaterials();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _ownsMaterials = true;
            }
        }

        /// <summary>The renderer's own copies of its materials, so changing one leaves other renderers alone.</summary>
        public Material[] materials
        {
            // There is only a getter here. Unity's Renderer.materials can also be assigned.
            get
            {
                OwnMaterials();
                return sharedMaterials;
            }
        }

        /// <summary>The world-space box around the mesh, through the object's full transform.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.LocalBounds;
                var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                {
                    var point = new Vector3(
                        (corner & 1) != 0 ? local.max.x : local.min.x,
                        (corner & 2) != 0 ? local.max.y : local.min.y,
                        (corner & 4) != 0 ? local.max.z : local.min.z);
                    world.Encapsulate(transform.TransformPoint(point));
                }
                return world;
            }
        }

        private void OwnMaterials()
        {
            if (_ownsMaterials) return;
            _materials = Array.ConvertAll(_materials, shared => shared == null ? null : new Material(shared));
            _ownsMaterials = true;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        internal Bounds LocalBounds;

        /// <summary>
        /// These getters hand back the stored array itself, so editing it in place changes the
        /// mesh. Unity's Mesh.vertices, triangles and colors32 return copies, so there a change
        /// must be assigned back.
        /// </summary>
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        /// <summary>
        /// Setting triangles leaves LocalBounds as it was, so RecalculateBounds must be called
        /// before the bounds mean anything. In Unity, assigning triangles recalculates the bounds
        /// by itself.
        /// </summary>
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Color32[] colors32 { get; set; } = Array.Empty<Color32>();
        public IndexFormat indexFormat { get; set; }

        public void Clear()
        {
            vertices = Array.Empty<Vector3>();
            triangles = Array.Empty<int>();
            colors32 = Array.Empty<Color32>();
        }

        /// <summary>A hint for the GPU buffers, which the stand-in does not have.</summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            LocalBounds = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 vertex in vertices) LocalBounds.Encapsulate(vertex);
        }

        /// <summary>The unit primitives: cube and sphere 1 across, capsule and cylinder 2 tall, plane 10 by 10.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            Vector3 size = type switch
            {
                PrimitiveType.Plane => new Vector3(10f, 0f, 10f),
                PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(1f, 2f, 1f),
                _ => Vector3.one,
            };
            return new Mesh { name = type.ToString(), LocalBounds = new Bounds(Vector3.zero, size) };
        }
    }

    /// <summary>The built-in shaders the stand-in knows by name, with the properties materials read back.</summary>
    public sealed class Shader : Object
    {
        private static readonly string[] PipelineProperties = { "_BaseColor", "_BaseMap", "_BumpMap", "_Surface", "_AlphaClip", "_SrcBlend", "_DstBlend", "_ZWrite" };
        private static readonly string[] StandardProperties = { "_Color", "_MainTex", "_BumpMap", "_SrcBlend", "_DstBlend", "_ZWrite" };
        private static readonly Dictionary<string, Shader> BuiltIn = new Dictionary<string, Shader>
        {
            ["Universal Render Pipeline/Lit"] = new Shader("Universal Render Pipeline/Lit", PipelineProperties),
            ["Universal Render Pipeline/Unlit"] = new Shader("Universal Render Pipeline/Unlit", PipelineProperties),
            ["Universal Render Pipeline/Particles/Lit"] = new Shader("Universal Render Pipeline/Particles/Lit", PipelineProperties),
            ["Universal Render Pipeline/Particles/Unlit"] = new Shader("Universal Render Pipeline/Particles/Unlit", PipelineProperties),
            ["Standard"] = new Shader("Standard", StandardProperties),
        };

        private readonly string[] _properties;

        private Shader(string name, string[] properties)
        {
            this.name = name;
            _properties = properties;
        }

        /// <summary>Null for a name the stand-in does not ship (project shaders such as the fog overlay).</summary>
        public static Shader Find(string name) => name != null && BuiltIn.TryGetValue(name, out Shader shader) ? shader : null;

        internal bool Has(string property) => Array.IndexOf(_properties, property) >= 0;
    }

    /// <summary>A shader with property values; nothing reads them but the client itself.</summary>
    public sealed class Material : Object
    {
        internal static readonly Material Default = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };
        private readonly Shader _shader;
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            _shader = shader ?? throw new ArgumentNullException(nameof(shader));
            name = shader.name;
        }

        internal Material(Material source)
        {
            _shader = source._shader;
            name = source.name + " (Instance)";
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
            _offsets = new Dictionary<string, Vector2>(source._offsets);
            _keywords = new HashSet<string>(source._keywords);
            renderQueue = source.renderQueue;
        }

        /// <summary>The shader's main colour: _BaseColor on the pipeline shaders, _Color otherwise.</summary>
        public Color color
        {
            get => GetColor(MainColor);
            set => SetColor(MainColor, value);
        }

        public int renderQueue { get; set; } = 2000;

        private string MainColor => _shader.Has("_BaseColor") ? "_BaseColor" : "_Color";

        /// <summary>
        /// Any name ever passed to SetFloat, SetColor or SetTextureOffset counts as a property
        /// here, even if the shader lacks it. Unity's HasProperty goes by the shader alone.
        /// </summary>
        public bool HasProperty(string name) => _shader.Has(name) || _floats.ContainsKey(name) || _colors.ContainsKey(name) || _offsets.ContainsKey(name);
        /// <summary>
        /// A shader property counts as a colour only by its name ending in "Color", so _BaseColor
        /// and _Color do and _MainTex does not. Unity decides by the property's declared type
        /// instead.
        /// </summary>
        public bool HasColor(string name) => _colors.ContainsKey(name) || (_shader.Has(name) && name.EndsWith("Color", StringComparison.Ordinal));
        public Color GetColor(string name) => _colors.TryGetValue(name, out Color value) ? value : Color.white;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => _offsets[name] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);

        internal override Object CloneAsset() => new Material(this);
    }

    public enum LightType { Spot, Directional, Point }

    public enum LightShadows { None, Hard, Soft }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; }
        public float shadowNormalBias { get; set; }
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static float reflectionIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>Recomputes ambient lighting in the engine; with no renderer there is nothing to recompute.</summary>
        public static void UpdateEnvironment() { }
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public enum ShadowResolution { Low, Medium, High }

    public enum AnisotropicFiltering { Disable, Enable }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int pixelLightCount { get; set; } = 4;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowDistance { get; set; } = 50f;
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static bool softParticles { get; set; } = true;
        public static float lodBias { get; set; } = 1f;
        public static int globalTextureMipmapLimit { get; set; }
    }

    public enum ParticleSystemShapeType { Sphere, Cone }

    public enum ParticleSystemRenderMode { Billboard }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    /// <summary>Emitter settings as data; the modules write through to the system like the engine's.</summary>
    public sealed class ParticleSystem : Component
    {
        private bool _loop = true;
        private int _maxParticles = 1000;
        private MinMaxCurve _startLifetime = 5f, _startSpeed = 5f, _startSize = 1f, _rateOverTime = 10f;
        private MinMaxGradient _startColor = Color.white;
        private ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;
        private float _angle = 25f, _radius = 1f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        internal override void AddRequiredComponents()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.Attach(new ParticleSystemRenderer());
        }

        public struct MinMaxCurve
        {
            /// <summary>
            /// Only a constant is kept. Unity's MinMaxCurve also holds a mode, curves and a min/max
            /// pair.
            /// </summary>
            internal float constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MinMaxGradient
        {
            /// <summary>
            /// Only a single colour is kept. Unity's MinMaxGradient also holds a mode, gradients
            /// and a two-colour range.
            /// </summary>
            internal Color color;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) { _system = system; }

            public bool loop { get => _system._loop; set => _system._loop = value; }
            public int maxParticles { get => _system._maxParticles; set => _system._maxParticles = value; }
            public MinMaxCurve startLifetime { get => _system._startLifetime; set => _system._startLifetime = value; }
            public MinMaxCurve startSpeed { get => _system._startSpeed; set => _system._startSpeed = value; }
            public MinMaxCurve startSize { get => _system._startSize; set => _system._startSize = value; }
            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) { _system = system; }

            public MinMaxCurve rateOverTime { get => _system._rateOverTime; set => _system._rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system) { _system = system; }

            public ParticleSystemShapeType shapeType { get => _system._shapeType; set => _system._shapeType = value; }
            public float angle { get => _system._angle; set => _system._angle = value; }
            public float radius { get => _system._radius; set => _system._radius = value; }
        }
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms }

    public enum AnimatorUpdateMode { Normal }

    /// <summary>An animator with no controller: the stand-in loads no animation assets, so it has no states.</summary>
    public sealed class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.CullUpdateTransforms;
        public AnimatorUpdateMode updateMode { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>The CRC-32 of the name, so equal names give equal ids.</summary>
        public static int StringToHash(string name) => (int)Crc32.Compute(Encoding.UTF8.GetBytes(name));

        public bool HasState(int layerIndex, int stateID) => false;

        /// <summary>There is no state to fade to without a controller.</summary>
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum TextAlignment { Left, Center, Right }

    /// <summary>World-space text as data.</summary>
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1f;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// <summary>A UI root; disabling it hides its texts from EngineLoop.VisibleTexts.</summary>
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }

        /// <summary>Lays out pending canvases in the engine; the stand-in lays out no UI.</summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox, Flat }

    public enum BlendMode { SrcAlpha, OneMinusSrcAlpha }

    public enum IndexFormat { UInt16, UInt32 }

    public enum LightProbeUsage { BlendProbes }

    public enum ReflectionProbeUsage { BlendProbes }

    /// <summary>Queue numbers: transparent objects draw after the opaque ones (2000).</summary>
    public enum RenderQueue { Transparent = 3000 }

    public enum ShadowCastingMode { Off, On }

    public sealed class VolumeProfile : ScriptableObject { }

    public sealed class Volume : Behaviour
    {
        public bool isGlobal { get; set; }
        public float priority { get; set; }
        public float weight { get; set; } = 1f;
        public VolumeProfile sharedProfile { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, SubpixelMorphologicalAntiAliasing }

    public enum AntialiasingQuality { Low, Medium, High }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; }
        public LayerMask volumeLayerMask { get; set; } = 1;
        public bool renderPostProcessing { get; set; }
        public bool requiresColorTexture { get; set; }
        public bool requiresDepthTexture { get; set; }
    }
}
