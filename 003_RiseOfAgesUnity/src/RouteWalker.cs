/*
 * Moves a game object along a polyline route, driven by simulation progress when bound to a
 * logistics job, service walker or trade caravan, or by a time-based back-and-forth loop when it
 * has no binding. Each Set method first resets the binding fields, then builds the path through
 * AssignRoute, configures the animator, and places the object once. Update then picks the mode
 * from whichever binding is present. It turns the progress into a 0..1 phase, samples a position
 * along the path's cumulative length, and faces the object along a short finite-difference
 * direction.
 */
using System;
using UnityEngine;
using RiseOfAges.SimCore;

namespace RiseOfAges.Unity
{
    public sealed class RouteWalker : MonoBehaviour
    {
        [SerializeField] private float speed = 2.0f;

        private SimWorld _world;
        private SimLogisticsJob _job;
        private SimServiceWalker _serviceWalker;
        private bool _usesTradeCaravan;
        /// <summary>
        /// Tick window for the current caravan leg; UpdateTradePosition maps it onto phase 0..1.
        /// </summary>
        private int _tradeStartTick;
        private int _tradeEndTick;
        private Vector3 _start;
        private Vector3 _end;
        private float _distance;
        /// <summary>
        /// Phase shift in [0,1); it desynchronises the idle loop and the vertical bob between
        /// walkers.
        /// </summary>
        private float _offset;
        private Vector3[] _pathPoints = new Vector3[2];
        /// <summary>
        /// Entry i-1 holds the length between path points i-1 and i.
        /// </summary>
        private float[] _pathSegmentLengths = new float[1];
        private ViewActorAnimator _actorAnimator;
        public int JobId => _job == null ? 0 : _job.Id;
        /// <summary>
        /// When no job is set, this falls back to the offset service id, which is 0 when there is
        /// no walker either.
        /// </summary>
        public int RouteId => _job == null ? GetServiceRouteId(_serviceWalker) : _job.Id;
        public ResourceId CargoResource { get; private set; }

        public void SetRoute(Vector3 start, Vector3 end)
        {
            SetRoute(start, end, UnityEngine.Random.value);
        }

        /// <summary>
        /// The sim bindings are cleared so Update runs the idle ping-pong loop; the offset also
        /// seeds the animator, so offset 0.5 gives seed 499.
        /// </summary>
        public void SetRoute(Vector3 start, Vector3 end, float offset)
        {
            _world = null;
            _job = null;
            _serviceWalker = null;
            _usesTradeCaravan = false;
            AssignRoute(start + Vector3.up * 0.75f, end + Vector3.up * 0.75f, offset);
            ConfigureActor(Mathf.RoundToInt(offset * 997f));
            TryApplyPosition(_start);
        }

        public void SetJobPath(SimWorld world, SimLogisticsJob job, Vector3[] points)
        {
            _world = world;
            _job = job;
            _serviceWalker = null;
            _usesTradeCaravan = false;
            CargoResource = job.Cargo;
            // Path points have their y replaced by 0.75 rather than raised, unlike the two-point
            // overloads, which add 0.75 to the given heights.
            AssignRouteWithHeight(points, 0.75f, 0.0f);
            ConfigureActor(job.Id);
            UpdatePosition(job.ProgressAt(world.Tick));
        }

        public void SetJob(SimWorld world, SimLogisticsJob job, Vector3 start, Vector3 end)
        {
            _world = world;
            _job = job;
            _serviceWalker = null;
            _usesTradeCaravan = false;
            // CargoResource must be set before ConfigureActor, which passes it to the animator.
            CargoResource = job.Cargo;
            AssignRoute(start + Vector3.up * 0.75f, end + Vector3.up * 0.75f, 0.0f);
            ConfigureActor(job.Id);
            UpdatePosition(job.ProgressAt(world.Tick));
        }

        public void SetServiceWalkerPath(SimWorld world, SimServiceWalker walker, Vector3[] points)
        {
            _world = world;
            _job = null;
            _serviceWalker = walker;
            _usesTradeCaravan = false;
            CargoResource = GetServiceCargo(walker.ServiceKind);
            AssignRouteWithHeight(points, 0.75f, 0.0f);
            ConfigureActor(walker.Id);
            UpdatePosition(walker.ProgressAt(world.Tick));
        }

        public void SetServiceWalker(SimWorld world, SimServiceWalker walker, Vector3 start, Vector3 end)
        {
            _world = world;
            _job = null;
            _serviceWalker = walker;
            _usesTradeCaravan = false;
            CargoResource = GetServiceCargo(walker.ServiceKind);
            AssignRoute(start + Vector3.up * 0.75f, end + Vector3.up * 0.75f, 0.0f);
            ConfigureActor(walker.Id);
            UpdatePosition(walker.ProgressAt(world.Tick));
        }

        public void SetTradeCaravan(
            SimWorld world,
            SimTradeCaravanReadModel caravan,
            Vector3 start,
            Vector3 end)
        {
            _world = world;
            _job = null;
            _serviceWalker = null;
            _usesTradeCaravan = true;
            CargoResource = caravan.Resource;
            // A departing caravan runs StartTick to ArrivalTick; any other stage runs ArrivalTick
            // to ReturnTick over the same start and end points.
            _tradeStartTick = caravan.Stage == SimTradeCaravanStage.Departing
                ? caravan.StartTick
                : caravan.ArrivalTick;
            _tradeEndTick = caravan.Stage == SimTradeCaravanStage.Departing
                ? caravan.ArrivalTick
                : caravan.ReturnTick;
            AssignRoute(
                start + Vector3.up * 0.32f,
                end + Vector3.up * 0.32f,
                0.0f);
            ConfigureActor(caravan.Id);
            UpdateTradePosition();
        }

        /// <summary>
        /// Only the bindings are dropped, so the walker keeps its last path and cargo and switches
        /// to the idle loop.
        /// </summary>
        public void ClearJob()
        {
            _world = null;
            _job = null;
            _serviceWalker = null;
            _usesTradeCaravan = false;
        }

        private void OnEnable()
        {
            ConfigureActor(RouteId);
        }

        private void Update()
        {
            // Bindings are checked in priority order: job, then service walker, then caravan.
            if (_world != null && _job != null)
            {
                UpdatePosition(_job.ProgressAt(_world.Tick));
                return;
            }

            if (_world != null && _serviceWalker != null)
            {
                UpdatePosition(_serviceWalker.ProgressAt(_world.Tick));
                return;
            }

            if (_world != null && _usesTradeCaravan)
            {
                UpdateTradePosition();
                return;
            }

            // The fallback divisor keeps a degenerate path from dividing by zero or NaN.
            float divisor = IsFinite(_distance) && _distance > 0.001f ? _distance : 0.01f;
            // Example: distance 4, speed 2, time 3, offset 0.25 gives raw 1.75, so PingPong yields
            // phase 0.25 and Repeat 1.75 > 1 marks the return leg.
            float raw = Time.time * speed / divisor + _offset;
            float phase = IsFinite(raw) ? Mathf.PingPong(raw, 1.0f) : 0.0f;
            // On the return leg the facing direction is flipped so the walker looks back toward
            // the start.
            bool returning = IsFinite(raw) && Mathf.Repeat(raw, 2.0f) > 1.0f;
            TryApplyPosition(SamplePath(phase));
            SetActorMoving(true);
            Vector3 direction = SampleDirection(phase, returning);
            if (direction.sqrMagnitude > 0.001f)
            {
                transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            }
        }

        private void UpdateTradePosition()
        {
            // Duration is at least one tick, so equal start and end ticks cannot divide by zero;
            // start 100, end 140 and tick 110 give phase 0.25.
            int duration = Mathf.Max(1, _tradeEndTick - _tradeStartTick);
            float phase = Mathf.Clamp01(
                (float)(_world.Tick - _tradeStartTick) / duration);
            TryApplyPosition(SamplePath(phase));
            SetActorMoving(true);
            Vector3 direction = SampleDirection(phase, false);
            if (direction.sqrMagnitude > 0.001f)
            {
                transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            }
        }

        private void UpdatePosition(Fix progress)
        {
            // Progress is read on a thousandths scale, so Raw 500 gives phase 0.5, and values
            // outside 0..1000 are clamped.
            float phase = Mathf.Clamp01(progress.Raw / 1000f);
            TryApplyPosition(SamplePath(phase));
            SetActorMoving(true);
            Vector3 direction = SampleDirection(phase, false);
            if (direction.sqrMagnitude > 0.001f)
            {
                transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            }
        }

        public static int GetServiceRouteId(SimServiceWalker walker)
        {
            // Walker 7 reports 100000007.
            return walker == null ? 0 : 100000000 + walker.Id;
        }

        /// <summary>
        /// Unknown service kinds fall back to bread.
        /// </summary>
        public static ResourceId GetServiceCargo(SimServiceKind serviceKind)
        {
            switch (serviceKind)
            {
                case SimServiceKind.Bread:
                    return ResourceId.FoodBread;
                case SimServiceKind.Ale:
                    return ResourceId.FoodAle;
                case SimServiceKind.Bandages:
                    return ResourceId.Bandages;
                default:
                    return ResourceId.FoodBread;
            }
        }

        private void AssignRoute(Vector3 start, Vector3 end, float offset)
        {
            // Non-finite inputs fall back to the current position, or to the start for the end
            // point.
            Vector3 current = IsFinite(transform.position) ? transform.position : Vector3.zero;
            Vector3 safeStart = IsFinite(start) ? start : current;
            Vector3 safeEnd = IsFinite(end) ? end : safeStart;
            AssignRoute(new Vector3[] { safeStart, safeEnd }, offset);
        }

        private void AssignRouteWithHeight(Vector3[] points, float height, float offset)
        {
            if (points == null || points.Length == 0)
            {
                // An empty path becomes a one-unit forward segment at the given height.
                AssignRoute(Vector3.zero + Vector3.up * height, Vector3.forward * 1.0f + Vector3.up * height, offset);
                return;
            }

            var raised = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 p = points[i];
                p.y = height;
                raised[i] = p;
            }
            AssignRoute(raised, offset);
        }

        private void AssignRoute(Vector3[] points, float offset)
        {
            if (points == null || points.Length == 0)
            {
                points = new Vector3[] { Vector3.zero, Vector3.forward };
            }
            else if (points.Length == 1)
            {
                // A single point gets a 0.05 tail forward, so the path has a real segment to
                // sample.
                points = new Vector3[] { points[0], points[0] + Vector3.forward * 0.05f };
            }

            _pathPoints = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                _pathPoints[i] = IsFinite(points[i]) ? points[i] : Vector3.zero;
            }

            _start = _pathPoints[0];
            _end = _pathPoints[_pathPoints.Length - 1];
            // The array keeps at least one entry, which matches the one segment the path always
            // has after padding.
            _pathSegmentLengths = new float[Mathf.Max(1, _pathPoints.Length - 1)];
            _distance = 0.0f;
            for (int i = 1; i < _pathPoints.Length; i++)
            {
                float segment = Vector3.Distance(_pathPoints[i - 1], _pathPoints[i]);
                _pathSegmentLengths[i - 1] = segment;
                _distance += segment;
            }
            // The floor of 0.01 guards the idle loop's division and makes phase scaling defined
            // for zero-length paths.
            _distance = Mathf.Max(0.01f, _distance);
            if (!IsFinite(_distance)) _distance = 0.01f;
            _offset = IsFinite(offset) ? Mathf.Repeat(offset, 1.0f) : 0.0f;
        }

        /// <summary>
        /// Walks the segments, subtracting each length from the target distance until the target
        /// falls inside one; the last segment takes any remainder. With lengths 3 and 1 and phase
        /// 0.9, target 3.6 passes the first segment and lerps 0.6 into the second.
        /// </summary>
        private Vector3 SamplePath(float phase)
        {
            float target = Mathf.Clamp01(phase) * _distance;
            for (int i = 1; i < _pathPoints.Length; i++)
            {
                float segment = _pathSegmentLengths[i - 1];
                if (target <= segment || i == _pathPoints.Length - 1)
                {
                    // Segments of 0.001 or shorter snap to their end point instead of dividing by
                    // a near-zero length.
                    return Vector3.Lerp(_pathPoints[i - 1], _pathPoints[i], segment <= 0.001f ? 1.0f : target / segment);
                }
                target -= segment;
            }
            return _end;
        }

        private Vector3 SampleDirection(float phase, bool returning)
        {
            // Samples 0.01 of phase on either side; clamping at the ends still leaves a one-sided
            // difference.
            Vector3 behind = SamplePath(Mathf.Clamp01(phase - 0.01f));
            Vector3 ahead = SamplePath(Mathf.Clamp01(phase + 0.01f));
            Vector3 direction = returning ? behind - ahead : ahead - behind;
            // Flattening removes the tilt so LookRotation only yaws the walker.
            direction.y = 0.0f;
            return direction;
        }

        private void ConfigureActor(int seed)
        {
            // Reuses an existing animator or adds one, then passes it the current cargo and
            // caravan flag.
            _actorAnimator = GetComponent<ViewActorAnimator>();
            if (_actorAnimator == null)
            {
                _actorAnimator = gameObject.AddComponent<ViewActorAnimator>();
            }

            _actorAnimator.ConfigureRoute(CargoResource, _usesTradeCaravan, seed);
        }

        private void SetActorMoving(bool moving)
        {
            if (_actorAnimator != null)
            {
                _actorAnimator.SetRouteState(moving);
            }
        }

        private void TryApplyPosition(Vector3 position)
        {
            if (!IsFinite(position))
            {
                return;
            }

            // Vertical bob with 0.035 amplitude; adding _offset to time keeps walkers out of step.
            float bob = Mathf.Sin((Time.time + _offset) * 12.0f) * 0.035f;
            transform.position = position + Vector3.up * bob;
        }

        private static bool IsFinite(Vector3 value)
        {
            return IsFinite(value.x) && IsFinite(value.y) && IsFinite(value.z);
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}
