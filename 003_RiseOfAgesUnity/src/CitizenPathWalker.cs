/*
 * Moves a citizen figure around a repeating commute: it walks out along a polyline to the work
 * point, pauses there, walks back along the same polyline and pauses at home. ConfigurePath,
 * called directly or through Configure, stores the path and its segment lengths, finds or adds a
 * ViewActorAnimator and looks up optional child transforms for legs and pack. Update then
 * repositions the figure each frame once configured. Position, facing, animator state and prop
 * motion are all computed from Time.time plus a seed-derived phase offset, so citizens with
 * different seeds move out of step.
 */
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed class CitizenPathWalker : MonoBehaviour
    {
        [SerializeField] private float speed = 0.22f;

        /// <summary>
        /// Path points at a fixed height, with at least two entries once AssignPath has run.
        /// </summary>
        private Vector3[] _points = new Vector3[4];
        private float _totalDistance;
        private float[] _segmentLengths = new float[3];
        /// <summary>
        /// Fraction in [0, 1) from the seed, added to both the commute cycle and the bob and swing
        /// timing.
        /// </summary>
        private float _phaseOffset;
        private BuildingKind _workKind;
        private ViewActorAnimator _actorAnimator;
        private Transform _leftLeg;
        private Transform _rightLeg;
        private Transform _pack;
        private bool _configured;

        public void Configure(Vector3 home, Vector3 work, BuildingKind workKind, int seed)
        {
            // Builds a path along two edges of the rectangle spanned by home and work, so the
            // walk out ends at work.
            ConfigurePath(new[]
            {
                home,
                new Vector3(home.x, 0f, work.z),
                work
            }, workKind, seed);
        }

        public void ConfigurePath(Vector3[] points, BuildingKind workKind, int seed)
        {
            _workKind = workKind;
            // C# remainder keeps the sign of the seed, so Abs makes negative seeds usable; seed
            // 1000 gives 3 / 997, about 0.003.
            _phaseOffset = Mathf.Abs(seed % 997) / 997f;
            AssignPath(points);
            // Reuses an existing animator, so calling ConfigurePath again does not add a second
            // component.
            _actorAnimator = GetComponent<ViewActorAnimator>();
            if (_actorAnimator == null)
            {
                _actorAnimator = gameObject.AddComponent<ViewActorAnimator>();
            }
            _actorAnimator.ConfigureForWork(workKind, seed, seed % 3);
            _leftLeg = transform.Find("CommuterLegL");
            _rightLeg = transform.Find("CommuterLegR");
            _pack = transform.Find("CommuterPack");
            _configured = true;
            // Places the figure at once instead of leaving it at its spawn spot until the first
            // Update.
            UpdatePosition();
        }

        private void AssignPath(Vector3[] points)
        {
            // A null or empty path gets a short default, and a single point gets a 0.05 step
            // forward, so there are always at least two points and one segment.
            if (points == null || points.Length == 0)
            {
                points = new[] { Vector3.zero, Vector3.forward };
            }
            else if (points.Length == 1)
            {
                points = new[] { points[0], points[0] + Vector3.forward * 0.05f };
            }

            _points = new Vector3[points.Length];
            for (var i = 0; i < points.Length; i++)
            {
                var point = points[i];
                point.y = 0.66f;
                _points[i] = point;
            }

            _segmentLengths = new float[Mathf.Max(1, _points.Length - 1)];
            _totalDistance = 0f;
            for (var i = 1; i < _points.Length; i++)
            {
                var length = Vector3.Distance(_points[i - 1], _points[i]);
                _segmentLengths[i - 1] = length;
                _totalDistance += length;
            }

            // A path whose points all coincide still gets a nonzero total length.
            _totalDistance = Mathf.Max(0.01f, _totalDistance);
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
            // At speed 0.22 one cycle lasts about 4.5 seconds: walk out for phase 0 to 0.42, work
            // until 0.58, walk back until 0.88, then rest at home. For phase 0.73, t = 1 - 0.15 /
            // 0.30 = 0.5, halfway home.
            var phase = Mathf.Repeat(Time.time * speed + _phaseOffset, 1f);
            if (phase < 0.42f)
            {
                MoveAlong(phase / 0.42f, false);
            }
            else if (phase < 0.58f)
            {
                transform.position = _points[_points.Length - 1] + WorkBob();
                Face(SampleDirection(1f, false));
                SetActorState(true, false);
            }
            else if (phase < 0.88f)
            {
                MoveAlong(1f - (phase - 0.58f) / 0.30f, true);
            }
            else
            {
                transform.position = _points[0] + IdleBob();
                Face(SampleDirection(0f, false));
                SetActorState(false, false);
            }
        }

        private void MoveAlong(float t, bool returning)
        {
            // Smoothstep slows the start and end of each walk; t 0.5 stays 0.5, while t 0.25
            // becomes about 0.156.
            var eased = t * t * (3f - 2f * t);
            transform.position = SamplePath(eased) + WalkBob();
            Face(SampleDirection(eased, returning));
            SetActorState(false, returning);
        }

        private Vector3 SamplePath(float phase)
        {
            // Subtracts segment lengths until the remaining distance fits, and the last segment
            // takes any leftover. With segments 3 and 4, phase 0.5 gives 3.5, which passes the
            // first and lands 0.5 / 4 along the second.
            var traveled = Mathf.Clamp01(phase) * _totalDistance;
            for (var i = 1; i < _points.Length; i++)
            {
                var segment = _segmentLengths[i - 1];
                if (traveled <= segment || i == _points.Length - 1)
                {
                    // A near-zero segment jumps to its end point, so no division by a tiny length
                    // happens.
                    return Vector3.Lerp(_points[i - 1], _points[i], segment <= 0.001f ? 1f : traveled / segment);
                }
                traveled -= segment;
            }

            return _points[_points.Length - 1];
        }

        private Vector3 SampleDirection(float phase, bool returning)
        {
            // Samples the path just before and after the phase; on the way back the difference is
            // reversed so the figure faces home, and near either end the clamp makes the sample
            // one-sided.
            var before = SamplePath(Mathf.Clamp01(phase - 0.012f));
            var after = SamplePath(Mathf.Clamp01(phase + 0.012f));
            var direction = returning ? before - after : after - before;
            direction.y = 0f;
            return direction;
        }

        private void Face(Vector3 direction)
        {
            direction.y = 0f;
            // Below this threshold the previous rotation is kept, so a near-zero direction never
            // produces a bad rotation.
            if (direction.sqrMagnitude > 0.001f)
            {
                transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            }
        }

        private void SetActorState(bool atWork, bool returning)
        {
            if (_actorAnimator != null)
            {
                _actorAnimator.SetWorkState(atWork, returning);
            }

            AnimateReadableProps(atWork, returning);
        }

        private void AnimateReadableProps(bool atWork, bool returning)
        {
            // At work the rhythm is slower and the leg swing smaller (7.5 and 12 degrees) than in
            // the other states (13.5 and 32 degrees).
            var rhythm = (Time.time + _phaseOffset) * (atWork ? 7.5f : 13.5f);
            var swing = Mathf.Sin(rhythm) * (atWork ? 12f : 32f);
            if (returning)
            {
                swing = -swing;
            }

            if (_leftLeg != null)
            {
                _leftLeg.localRotation = Quaternion.Euler(swing, 0f, -6f);
            }
            if (_rightLeg != null)
            {
                _rightLeg.localRotation = Quaternion.Euler(-swing, 0f, 6f);
            }
            if (_pack != null)
            {
                // The absolute sine makes the pack only rise above its base height, never drop
                // below it.
                var bounce = Mathf.Abs(Mathf.Sin(rhythm)) * (atWork ? 0.018f : 0.055f);
                _pack.localPosition = new Vector3(0.36f, 0.92f + bounce, 0.18f);
                _pack.localRotation = Quaternion.Euler(6f, 18f, returning ? 8f : -8f);
            }
        }

        private Vector3 WalkBob()
        {
            return new Vector3(0f, Mathf.Sin((Time.time + _phaseOffset) * 13f) * 0.06f, 0f);
        }

        private Vector3 WorkBob()
        {
            // A granary worker gets a small vertical bob; any other kind sways sideways and back
            // and forth at two different frequencies.
            if (_workKind == BuildingKind.Granary)
            {
                return new Vector3(0f, Mathf.Sin((Time.time + _phaseOffset) * 5.5f) * 0.018f, 0f);
            }

            return new Vector3(
                Mathf.Sin((Time.time + _phaseOffset) * 11f) * 0.075f,
                0f,
                Mathf.Cos((Time.time + _phaseOffset) * 7f) * 0.025f);
        }

        private Vector3 IdleBob()
        {
            return new Vector3(0f, Mathf.Sin((Time.time + _phaseOffset) * 4f) * 0.018f, 0f);
        }
    }
}
