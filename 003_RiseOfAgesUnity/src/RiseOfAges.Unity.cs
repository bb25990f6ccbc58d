/*
 * Drives visual motion for the simulation view: animated building parts, a grow-in effect for new
 * construction, generic spin, bob and pulse loops, scrolling water textures, a pool of route
 * walkers, and workers walking to a worksite and back. Each animator records a base pose and then
 * rewrites transforms every Update from Time.time plus a per-instance phase, so motion never
 * builds on its own earlier output. Callers set components up through their Configure methods,
 * which derive phases from integer seeds or delays. The route pool is driven by a SimWorld and
 * parks walkers whose ids no longer appear among its jobs and service walkers.
 */
using System.Collections.Generic;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    /// <summary>
    /// Animates named child parts of a building model, with each part's motion picked by keywords
    /// in its name and its speed picked by the building kind.
    /// </summary>
    public sealed class ViewBuildingAnimator : MonoBehaviour
    {
        private BuildingKind _kind;
        /// <summary>
        /// Offset in seconds added to Time.time, between 0 and just under 2π, so buildings built
        /// from different seeds do not move in step.
        /// </summary>
        private float _phase;
        /// <summary>
        /// Update does nothing until Configure has run, so a building placed without a kind stays
        /// still.
        /// </summary>
        private bool _configured;
        private readonly List<Part> _parts = new List<Part>();

        public void Configure(BuildingKind kind, int seed)
        {
            _kind = kind;
            // The absolute seed is reduced modulo 997 and mapped onto a full sine period. For
            // example, seed 500 gives 500/997·2π ≈ 3.15 s of offset, and seed 1994 gives 0.
            _phase = (Mathf.Abs(seed) % 997) / 997f * Mathf.PI * 2f;
            CacheParts();
            _configured = true;
        }

        /// <summary>
        /// Rebuilds the part list when the object is re-enabled after configuration. The pose each
        /// child has at that moment becomes its new base pose.
        /// </summary>
        private void OnEnable()
        {
            if (_configured)
            {
                CacheParts();
            }
        }

        /// <summary>
        /// Collects every descendant, inactive ones included, whose name matches a keyword, and
        /// stores its current local rotation and scale as the rest pose that Update multiplies
        /// against.
        /// </summary>
        private void CacheParts()
        {
            _parts.Clear();
            foreach (var child in GetComponentsInChildren<Transform>(true))
            {
                // The root itself and any child carrying a TextMesh are never animated, so labels
                // keep a fixed pose.
                if (child == transform || child.GetComponent<TextMesh>() != null)
                {
                    continue;
                }

                if (!TryClassify(child.name, out var kind))
                {
                    continue;
                }

                _parts.Add(new Part
                {
                    Transform = child,
                    BaseRotation = child.localRotation,
                    BaseScale = child.localScale,
                    Kind = kind,
                });
            }
        }

        private void Update()
        {
            // Skips all work when unconfigured or when no child matched a keyword.
            if (!_configured || _parts.Count == 0)
            {
                return;
            }

            var time = Time.time + _phase;
            var speed = GetBuildingSpeed(_kind);
            for (var i = 0; i < _parts.Count; i++)
            {
                var part = _parts[i];
                // Children destroyed after caching compare equal to null in Unity and are skipped
                // instead of throwing.
                if (part.Transform == null)
                {
                    continue;
                }

                switch (part.Kind)
                {
                    case PartKind.Wheel:
                        // Continuous spin about local Z at speed·55 degrees per second, for
                        // example 2.4·55 = 132 °/s for a WindMill and 1.4·55 = 77 °/s for the
                        // default kinds.
                        part.Transform.localRotation = part.BaseRotation * Quaternion.Euler(0f, 0f, time * speed * 55f);
                        break;
                    case PartKind.Pump:
                        part.Transform.localRotation = part.BaseRotation * Quaternion.Euler(Mathf.Sin(time * speed) * 8f, 0f, 0f);
                        break;
                    case PartKind.Glow:
                        // Glow ignores building speed. The scale breathes ±6.5% with a period of
                        // 2π/4.6 ≈ 1.37 s.
                        part.Transform.localScale = part.BaseScale * (1f + Mathf.Sin(time * 4.6f) * 0.065f);
                        break;
                    case PartKind.Banner:
                        // Banners sway on two axes at slightly different rates (1.9 and 2.2
                        // rad/s), so the motion does not repeat in a simple loop.
                        part.Transform.localRotation = part.BaseRotation * Quaternion.Euler(0f, Mathf.Sin(time * 1.9f) * 3f, Mathf.Sin(time * 2.2f) * 2f);
                        break;
                    case PartKind.Door:
                        part.Transform.localRotation = part.BaseRotation * Quaternion.Euler(0f, Mathf.Sin(time * 0.95f) * 2.2f, 0f);
                        break;
                    case PartKind.Machine:
                        // Machines combine a ±5° yaw wobble with a ±2.5% scale throb running at
                        // 1.8 times the wobble rate.
                        part.Transform.localRotation = part.BaseRotation * Quaternion.Euler(0f, Mathf.Sin(time * speed) * 5f, 0f);
                        part.Transform.localScale = part.BaseScale * (1f + Mathf.Sin(time * speed * 1.8f) * 0.025f);
                        break;
                }
            }
        }

        /// <summary>
        /// Matches lowercase substrings in a fixed order, and the first group that matches wins. A
        /// child named "WheelGlow" becomes a Wheel, not a Glow. Names matching no group return
        /// false and are left out of the part list.
        /// </summary>
        private static bool TryClassify(string rawName, out PartKind kind)
        {
            var name = rawName.ToLowerInvariant();
            if (name.Contains("wheel") || name.Contains("rotor") || name.Contains("fan") || name.Contains("ring"))
            {
                kind = PartKind.Wheel;
                return true;
            }

            if (name.Contains("pump") || name.Contains("piston") || name.Contains("arm"))
            {
                kind = PartKind.Pump;
                return true;
            }

            if (name.Contains("glow") || name.Contains("light") || name.Contains("core") || name.Contains("emblem") || name.Contains("fire") || name.Contains("window"))
            {
                kind = PartKind.Glow;
                return true;
            }

            if (name.Contains("flag") || name.Contains("banner") || name.Contains("cloth"))
            {
                kind = PartKind.Banner;
                return true;
            }

            if (name.Contains("door") || name.Contains("gate") || name.Contains("shutter"))
            {
                kind = PartKind.Door;
                return true;
            }

            if (name.Contains("generator") || name.Contains("machine") || name.Contains("press") || name.Contains("console") || name.Contains("antenna"))
            {
                kind = PartKind.Machine;
                return true;
            }

            // The Glow value here is only a placeholder for the out parameter, because the false
            // return makes CacheParts ignore it.
            kind = PartKind.Glow;
            return false;
        }

        /// <summary>
        /// Multiplier applied to the Wheel, Pump and Machine timings. Kinds not listed fall back to
        /// 1.4.
        /// </summary>
        private static float GetBuildingSpeed(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.WindMill:
                    return 2.4f;
                case BuildingKind.ThermalPlant:
                case BuildingKind.CoalBoiler:
                case BuildingKind.FluxGenerator:
                    return 3.1f;
                case BuildingKind.WirelessTower:
                case BuildingKind.SignalRelay:
                case BuildingKind.RadioAmplifier:
                    return 2f;
                default:
                    return 1.4f;
            }
        }

        /// <summary>
        /// Cached per-child state. Transform is a reference, so writing through a copy of this
        /// struct still moves the real child.
        /// </summary>
        private struct Part
        {
            public Transform Transform;
            public Quaternion BaseRotation;
            public Vector3 BaseScale;
            public PartKind Kind;
        }

        private enum PartKind
        {
            Wheel,
            Pump,
            Glow,
            Banner,
            Door,
            Machine,
        }
    }

    /// <summary>
    /// Grows a newly placed object up from a squashed, slightly sunken pose to its recorded scale
    /// and position, then turns itself off.
    /// </summary>
    public sealed class ViewConstructionAnimator : MonoBehaviour
    {
        /// <summary>
        /// Seconds for the grow-in. Update treats anything below 0.05 as 0.05, so zero or negative
        /// values cannot divide by zero.
        /// </summary>
        [SerializeField] private float duration = 1.25f;
        private Vector3 _baseScale;
        private Vector3 _basePosition;
        private float _startTime;
        private bool _configured;

        /// <summary>
        /// Records the current pose as the final pose and schedules the start up to 1.5 s ahead.
        /// Setting enabled restarts a component that already finished and disabled itself.
        /// </summary>
        public void Configure(float delay)
        {
            _baseScale = transform.localScale;
            _basePosition = transform.localPosition;
            _startTime = Time.time + Mathf.Clamp(delay, 0f, 1.5f);
            _configured = true;
            enabled = true;
        }

        /// <summary>
        /// Falls back to starting at once from the current pose when Configure has not run before
        /// Awake. A later Configure call overwrites these values.
        /// </summary>
        private void Awake()
        {
            if (!_configured)
            {
                _baseScale = transform.localScale;
                _basePosition = transform.localPosition;
                _startTime = Time.time;
                _configured = true;
            }
        }

        private void Update()
        {
            if (!_configured)
            {
                return;
            }

            var normalized = (Time.time - _startTime) / Mathf.Max(0.05f, duration);
            if (normalized < 0f)
            {
                // During the delay the object is held at 18% of its height, so it does not show at
                // full size before growing.
                transform.localScale = new Vector3(_baseScale.x, _baseScale.y * 0.18f, _baseScale.z);
                return;
            }

            var t = Mathf.Clamp01(normalized);
            // Example: 0.625 s into a 1.25 s run, t = 0.5, eased = 0.5 and energyBurst peaks at
            // 0.04, so height is lerp(0.22, 1.04, 0.5) = 0.63 of the base and the drop is 0.02.
            var eased = t * t * (3f - 2f * t); // SmoothStep: slow on both ends
            // Overshoot of up to 4% that is zero at both ends, so the final frame still lands
            // exactly on the base scale.
            var energyBurst = Mathf.Sin(t * Mathf.PI) * 0.04f;
            transform.localScale = Vector3.Lerp(
                new Vector3(_baseScale.x * 0.88f, _baseScale.y * 0.22f, _baseScale.z * 0.88f),
                _baseScale * (1f + energyBurst),
                eased);
            transform.localPosition = _basePosition + Vector3.up * ((1f - eased) * -0.04f);
            // On completion the exact base pose is written back and Update stops running. Other
            // code can then set the transform without being overwritten.
            if (t >= 1f)
            {
                transform.localScale = _baseScale;
                transform.localPosition = _basePosition;
                enabled = false;
            }
        }
    }
    /// <summary>
    /// Applies an endless spin, an optional vertical bob and an optional scale pulse around a base
    /// pose captured once.
    /// </summary>
    public sealed class ViewLoopAnimator : MonoBehaviour
    {
        /// <summary>
        /// Euler degrees per second on each axis. Rotation is computed as rate·time from the base
        /// rotation, not added each frame.
        /// </summary>
        [SerializeField] private Vector3 localRotationDegreesPerSecond;
        [SerializeField] private float bobAmplitude;
        [SerializeField] private float bobSpeed = 1f;
        [SerializeField] private float pulseAmplitude;
        [SerializeField] private float pulseSpeed = 1f;
        /// <summary>
        /// Seconds added to Time.time, shifting every motion this component drives.
        /// </summary>
        [SerializeField] private float phaseOffset;

        private Vector3 _baseLocalPosition;
        private Vector3 _baseLocalScale;
        private Quaternion _baseLocalRotation;
        /// <summary>
        /// Once true, only a forced capture replaces the base pose.
        /// </summary>
        private bool _hasBaseTransform;

        /// <summary>
        /// Forces a fresh capture, so whatever pose the object has at this call becomes the base.
        /// Both speeds are clamped to at least 0.01. Amplitudes are stored as given.
        /// </summary>
        public void Configure(Vector3 rotationDegreesPerSecond, float bobAmplitudeValue, float bobSpeedValue, float pulseAmplitudeValue, float pulseSpeedValue, float phase)
        {
            CaptureBaseTransform(force: true);
            localRotationDegreesPerSecond = rotationDegreesPerSecond;
            bobAmplitude = bobAmplitudeValue;
            bobSpeed = Mathf.Max(0.01f, bobSpeedValue);
            pulseAmplitude = pulseAmplitudeValue;
            pulseSpeed = Mathf.Max(0.01f, pulseSpeedValue);
            phaseOffset = phase;
        }

        private void Awake()
        {
            CaptureBaseTransform();
        }

        private void OnEnable()
        {
            CaptureBaseTransform();
        }

        private void Update()
        {
            // No-op once a base exists, and a cheap guard in case Update runs before Awake or
            // OnEnable captured one.
            CaptureBaseTransform();

            var t = Time.time + phaseOffset;
            // Example: a rate of (0, 90, 0) at t = 2 s gives a 180° turn about local Y from the
            // base rotation.
            transform.localRotation = _baseLocalRotation * Quaternion.Euler(localRotationDegreesPerSecond * t);

            // Amplitudes at or below 0.0001 leave position untouched, so other code can move an
            // object that only spins or pulses.
            if (bobAmplitude > 0.0001f)
            {
                transform.localPosition = _baseLocalPosition + Vector3.up * (Mathf.Sin(t * bobSpeed) * bobAmplitude);
            }

            if (pulseAmplitude > 0.0001f)
            {
                var scale = 1f + Mathf.Sin(t * pulseSpeed) * pulseAmplitude;
                // The scale factor is floored at 0.05 of base, so an amplitude of 1 or more cannot
                // collapse or invert the object.
                transform.localScale = _baseLocalScale * Mathf.Max(0.05f, scale);
            }
        }

        private void CaptureBaseTransform(bool force = false)
        {
            if (_hasBaseTransform && !force)
            {
                return;
            }

            _baseLocalPosition = transform.localPosition;
            _baseLocalScale = transform.localScale;
            _baseLocalRotation = transform.localRotation;
            _hasBaseTransform = true;
        }
    }
    /// <summary>
    /// Scrolls texture offsets on every material of this object's renderer to fake flowing water.
    /// </summary>
    public sealed class WaterUvScroller : MonoBehaviour
    {
        [SerializeField] private Vector2 normalVelocity = new Vector2(0.018f, 0.011f);
        [SerializeField] private Vector2 baseVelocity = new Vector2(0.006f, 0.004f);

        /// <summary>
        /// Unity's Renderer.materials returns per-renderer instances, so these offsets do not
        /// change the shared material assets.
        /// </summary>
        private Material[] materials;

        /// <summary>
        /// Changes only the scroll rates. The material list is fixed in Awake.
        /// </summary>
        public void Configure(Vector2 normalOffsetPerSecond, Vector2 baseOffsetPerSecond)
        {
            normalVelocity = normalOffsetPerSecond;
            baseVelocity = baseOffsetPerSecond;
        }

        private void Awake()
        {
            var renderer = GetComponent<Renderer>();
            materials = renderer != null ? renderer.materials : null;
        }

        private void Update()
        {
            if (materials == null)
            {
                return;
            }

            // Offsets are rate·Time.time, not accumulated, so changing a velocity makes the
            // texture jump to the new rate's position at once.
            var normalOffset = normalVelocity * Time.time;
            var baseOffset = baseVelocity * Time.time;
            for (var i = 0; i < materials.Length; i++)
            {
                var material = materials[i];
                if (material == null)
                {
                    continue;
                }

                // The normal map uses its own rate, separate from the colour map's, so the two
                // layers drift apart. Materials without a property are skipped.
                if (material.HasProperty("_BumpMap"))
                {
                    material.SetTextureOffset("_BumpMap", normalOffset);
                }

                if (material.HasProperty("_BaseMap"))
                {
                    material.SetTextureOffset("_BaseMap", baseOffset);
                }

                // _BaseMap and _MainTex both get the base offset, which covers materials that use
                // either name for the colour texture.
                if (material.HasProperty("_MainTex"))
                {
                    material.SetTextureOffset("_MainTex", baseOffset);
                }
            }
        }
    }
    /// <summary>
    /// Tracks route walkers by job id and keeps idle walkers for reuse, matched by the cargo they
    /// carry.
    /// </summary>
    public sealed class WorkerRoutePool : MonoBehaviour
    {
        private readonly Dictionary<int, RouteWalker> _activeRoutes = new Dictionary<int, RouteWalker>();
        /// <summary>
        /// Scratch set rebuilt by each ReleaseCompleted call, reused to avoid allocating every
        /// call.
        /// </summary>
        private readonly HashSet<int> _liveRouteIds = new HashSet<int>();
        private readonly List<RouteWalker> _pooledRoutes = new List<RouteWalker>();
        /// <summary>
        /// Holds ids to release after the dictionary scan, because removing entries while
        /// enumerating a Dictionary throws.
        /// </summary>
        private readonly List<int> _completedRouteIds = new List<int>();

        public bool TryGetActive(int jobId, out RouteWalker route)
        {
            return _activeRoutes.TryGetValue(jobId, out route);
        }

        /// <summary>
        /// Scans from the end so RemoveAt does not shift unvisited entries. It returns the most
        /// recently pooled walker with matching cargo and reactivates it. The walker is not tracked
        /// as active until RegisterActive is called.
        /// </summary>
        public bool TryTakePooled(ResourceId cargo, out RouteWalker route)
        {
            for (var i = _pooledRoutes.Count - 1; i >= 0; i--)
            {
                if (_pooledRoutes[i].CargoResource != cargo)
                {
                    continue;
                }

                route = _pooledRoutes[i];
                _pooledRoutes.RemoveAt(i);
                route.gameObject.SetActive(true);
                return true;
            }

            route = null;
            return false;
        }

        /// <summary>
        /// Stores or replaces the walker for this id.
        /// </summary>
        public void RegisterActive(int jobId, RouteWalker route)
        {
            _activeRoutes[jobId] = route;
        }

        /// <summary>
        /// Collects the ids of every current logistics job and service walker, then releases each
        /// active route whose id is not among them.
        /// </summary>
        public void ReleaseCompleted(SimWorld world)
        {
            _liveRouteIds.Clear();
            for (var i = 0; i < world.LogisticsJobs.Count; i++)
            {
                _liveRouteIds.Add(world.LogisticsJobs[i].Id);
            }
            for (var i = 0; i < world.ServiceWalkers.Count; i++)
            {
                _liveRouteIds.Add(RouteWalker.GetServiceRouteId(world.ServiceWalkers[i]));
            }

            _completedRouteIds.Clear();
            foreach (var kvp in _activeRoutes)
            {
                if (!_liveRouteIds.Contains(kvp.Key))
                {
                    _completedRouteIds.Add(kvp.Key);
                }
            }

            for (var i = 0; i < _completedRouteIds.Count; i++)
            {
                Release(_completedRouteIds[i]);
            }
        }

        /// <summary>
        /// Unknown ids are ignored. A released walker has its job cleared, is deactivated and is
        /// added to the pool for TryTakePooled.
        /// </summary>
        private void Release(int jobId)
        {
            if (!_activeRoutes.TryGetValue(jobId, out var route))
            {
                return;
            }

            _activeRoutes.Remove(jobId);
            route.ClearJob();
            route.gameObject.SetActive(false);
            _pooledRoutes.Add(route);
        }
    }
    /// <summary>
    /// Moves a worker along a path from home to a worksite, pauses there working, and walks back,
    /// looping forever with props and facing updated along the way.
    /// </summary>
    public sealed class WorksiteWalker : MonoBehaviour
    {
        /// <summary>
        /// Loop phase units per second. One full loop spans 1.25 units, so the default takes about
        /// 1.25 / 0.72 ≈ 1.74 s.
        /// </summary>
        [SerializeField] private float speed = 0.72f;
        private Vector3[] _pathPoints = new Vector3[2];
        /// <summary>
        /// Length of each segment between consecutive path points, always at least one entry.
        /// </summary>
        private float[] _pathSegmentLengths = new float[1];
        private Vector3 _home;
        private Vector3 _target;
        /// <summary>
        /// Sum of segment lengths, floored at 0.01.
        /// </summary>
        private float _pathDistance;
        /// <summary>
        /// Fraction of a loop (0 to just under 1) added to the phase, taken from the seed modulo
        /// 997.
        /// </summary>
        private float _phaseOffset;
        private bool _configured;
        private BuildingKind _kind;
        /// <summary>
        /// Worker index at the site, used to offset hammer timing so workers at one building do not
        /// swing together.
        /// </summary>
        private int _slot;
        private Transform _carry;
        private Transform _tool;
        private ViewActorAnimator _actorAnimator;
        private bool _hasSmokeLoopOverride;
        /// <summary>
        /// Fixed phase used instead of time once set. _hasSmokeLoopOverride is only ever set to
        /// true.
        /// </summary>
        private float _smokeLoopOverride;

        public void Configure(Vector3 home, Vector3 target, int seed)
        {
            // Two-point path with no building-specific work animation and slot 0.
            Configure(home, target, seed, BuildingKind.Empty, 0);
        }

        public void Configure(Vector3 home, Vector3 target, int seed, BuildingKind kind, int slot)
        {
            ConfigurePath(new[] { home, target }, seed, kind, slot);
        }

        /// <summary>
        /// Flattens the path, finds the optional WorkCarry and WorkTool children, adds a
        /// ViewActorAnimator if none is present, and places the worker at once so it is in position
        /// before the first Update.
        /// </summary>
        public void ConfigurePath(Vector3[] points, int seed, BuildingKind kind, int slot)
        {
            AssignPath(points, 0.64f);
            _phaseOffset = (Mathf.Abs(seed % 997) / 997f);
            _kind = kind;
            _slot = slot;
            _carry = transform.Find("WorkCarry");
            _tool = transform.Find("WorkTool");
            _actorAnimator = GetComponent<ViewActorAnimator>();
            if (_actorAnimator == null)
            {
                _actorAnimator = gameObject.AddComponent<ViewActorAnimator>();
            }
            _actorAnimator.ConfigureForWork(kind, seed, slot);
            _configured = true;
            UpdatePosition();
        }

        public void ForceLoopForSmokeProof(float loop)
        {
            // Wraps the given value into [0, 1.25) and freezes the loop there. The pose is applied
            // immediately.
            _smokeLoopOverride = Mathf.Repeat(loop, 1.25f);
            _hasSmokeLoopOverride = true;
            UpdatePosition();
        }

        private void Update()
        {
            if (!_configured)
            {
                return;
            }

            UpdatePosition();
        }

        private void UpdatePosition()
        {
            var phase = _hasSmokeLoopOverride
                ? _smokeLoopOverride
                : Mathf.Repeat(Time.time * speed + _phaseOffset, 1.25f);
            // Phase 0 to 0.62 walks out, 0.62 to 0.83 holds at the site, and 0.83 to 1.25 walks
            // back. Example: phase 0.31 gives 0.5 outbound, and phase 1.04 gives 1 − 0.21/0.42 =
            // 0.5 on the way home.
            var outbound = phase < 0.62f ? phase / 0.62f : 1f - Mathf.Clamp01((phase - 0.83f) / 0.42f);
            var eased = outbound * outbound * (3f - 2f * outbound);
            var atWork = phase >= 0.62f && phase < 0.83f;
            var returning = phase >= 0.83f;
            // The path is sampled at the smoothstepped fraction, so the worker eases in and out at
            // both ends.
            var position = SamplePath(eased);

            if (atWork && ShouldAnimateWork(_kind))
            {
                // Side-to-side jitter of ±0.045 at 12 rad/s, with a small forward lean, shown only
                // while at work and only for kinds in ShouldAnimateWork.
                var hammer = Mathf.Sin((Time.time + _slot * 0.23f) * 12f) * 0.045f;
                position += new Vector3(hammer, 0f, Mathf.Abs(hammer) * 0.35f);
            }
            transform.position = position;

            UpdateProps(atWork, returning);

            if (_actorAnimator != null)
            {
                _actorAnimator.SetWorkState(atWork, returning);
            }

            // Facing comes from neighbouring samples on the path. A near-zero direction, as on a
            // degenerate path, keeps the previous rotation.
            var direction = SampleDirection(eased, returning);
            if (direction.sqrMagnitude > 0.001f)
            {
                transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            }
        }

        /// <summary>
        /// An empty or null path becomes a one-unit step forward from the origin, and a single
        /// point gets a 0.05 stub, so there is always at least one segment. Every point is forced
        /// to the given height.
        /// </summary>
        private void AssignPath(Vector3[] points, float height)
        {
            if (points == null || points.Length == 0)
            {
                points = new[] { Vector3.zero, Vector3.forward };
            }
            else if (points.Length == 1)
            {
                points = new[] { points[0], points[0] + Vector3.forward * 0.05f };
            }

            _pathPoints = new Vector3[points.Length];
            for (var i = 0; i < points.Length; i++)
            {
                var point = points[i];
                point.y = height;
                _pathPoints[i] = point;
            }

            _home = _pathPoints[0];
            _target = _pathPoints[_pathPoints.Length - 1];
            _pathSegmentLengths = new float[Mathf.Max(1, _pathPoints.Length - 1)];
            _pathDistance = 0f;
            for (var i = 1; i < _pathPoints.Length; i++)
            {
                var length = Vector3.Distance(_pathPoints[i - 1], _pathPoints[i]);
                _pathSegmentLengths[i - 1] = length;
                _pathDistance += length;
            }
            _pathDistance = Mathf.Max(0.01f, _pathDistance);
        }

        /// <summary>
        /// Walks the segments, subtracting each length until the remaining distance fits. The last
        /// segment takes any remainder. Example: points at x = 0, 1, 3 and phase 0.5 give distance
        /// 1.5, which passes the first segment and lands at 0.5/2 of the second, x = 1.5.
        /// </summary>
        private Vector3 SamplePath(float phase)
        {
            var distance = Mathf.Clamp01(phase) * _pathDistance;
            for (var i = 1; i < _pathPoints.Length; i++)
            {
                var segmentLength = _pathSegmentLengths[i - 1];
                if (distance <= segmentLength || i == _pathPoints.Length - 1)
                {
                    // A zero-length segment returns its end point instead of dividing by zero.
                    return Vector3.Lerp(_pathPoints[i - 1], _pathPoints[i], segmentLength <= 0.001f ? 1f : distance / segmentLength);
                }
                distance -= segmentLength;
            }
            return _target;
        }

        private Vector3 SampleDirection(float phase, bool returning)
        {
            // Samples 0.015 either side of the current fraction. At the site the fraction is 1, so
            // the clamped pair still spans the last stretch and the worker faces the target.
            var previous = SamplePath(Mathf.Clamp01(phase - 0.015f));
            var next = SamplePath(Mathf.Clamp01(phase + 0.015f));
            // Reversed on the way back so the worker faces home. Y is zeroed so the worker never
            // tilts.
            var direction = returning ? previous - next : next - previous;
            direction.y = 0f;
            return direction;
        }

        private void UpdateProps(bool atWork, bool returning)
        {
            if (_carry != null)
            {
                // The carried item shows only on the return leg, and only for kinds in
                // ShouldCarry.
                _carry.gameObject.SetActive(returning && ShouldCarry(_kind));
            }

            // The tool swings only if its object is already active, from −78° to −10° about Z at
            // 16 rad/s. It keeps its last angle outside work.
            if (_tool != null && _tool.gameObject.activeSelf && atWork)
            {
                var hammer = Mathf.Sin((Time.time + _slot * 0.17f) * 16f) * 34f;
                _tool.localRotation = Quaternion.Euler(0f, 0f, -44f + hammer);
            }
        }

        /// <summary>
        /// Kinds whose workers carry something home. Unlike ShouldAnimateWork it includes
        /// WoodCutter and leaves out Toolsmith and Bakery.
        /// </summary>
        private static bool ShouldCarry(BuildingKind kind)
        {
            return kind == BuildingKind.Storage
                || kind == BuildingKind.WoodCutter
                || kind == BuildingKind.Kiln
                || kind == BuildingKind.Smelter
                || kind == BuildingKind.Mint
                || kind == BuildingKind.CoalBurner
                || kind == BuildingKind.ClayPit
                || kind == BuildingKind.Brickworks
                || kind == BuildingKind.IronMine
                || kind == BuildingKind.HerbGarden
                || kind == BuildingKind.MedicineStill
                || kind == BuildingKind.RefugeeLodge
                || kind == BuildingKind.MilitiaHall
                || kind == BuildingKind.WaterMill
                || kind == BuildingKind.ThermalPlant
                || kind == BuildingKind.OilPump
                || kind == BuildingKind.CoalBoiler
                || kind == BuildingKind.InkPress
                || kind == BuildingKind.FluxGenerator
                || kind == BuildingKind.KnowledgeAlcove
                || kind == BuildingKind.WorkshopAssembler
                || kind == BuildingKind.EnginberyHall
                || kind == BuildingKind.WirelessTower
                || kind == BuildingKind.SignalRelay
                || kind == BuildingKind.RadioAmplifier;
        }

        /// <summary>
        /// Kinds whose workers jitter at the worksite. It adds Toolsmith and Bakery to the
        /// ShouldCarry set and leaves out WoodCutter.
        /// </summary>
        private static bool ShouldAnimateWork(BuildingKind kind)
        {
            return kind == BuildingKind.Storage
                || kind == BuildingKind.Toolsmith
                || kind == BuildingKind.Kiln
                || kind == BuildingKind.Bakery
                || kind == BuildingKind.Smelter
                || kind == BuildingKind.Mint
                || kind == BuildingKind.CoalBurner
                || kind == BuildingKind.ClayPit
                || kind == BuildingKind.Brickworks
                || kind == BuildingKind.IronMine
                || kind == BuildingKind.HerbGarden
                || kind == BuildingKind.MedicineStill
                || kind == BuildingKind.RefugeeLodge
                || kind == BuildingKind.MilitiaHall
                || kind == BuildingKind.WaterMill
                || kind == BuildingKind.ThermalPlant
                || kind == BuildingKind.OilPump
                || kind == BuildingKind.CoalBoiler
                || kind == BuildingKind.InkPress
                || kind == BuildingKind.FluxGenerator
                || kind == BuildingKind.KnowledgeAlcove
                || kind == BuildingKind.WorkshopAssembler
                || kind == BuildingKind.EnginberyHall
                || kind == BuildingKind.WirelessTower
                || kind == BuildingKind.SignalRelay
                || kind == BuildingKind.RadioAmplifier;
        }
    }
}
