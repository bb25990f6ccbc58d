/*
 * Drives a character's look with code-driven bone and prop motion layered over a Unity Animator. A
 * Configure method records what the actor is (worker, route walker, hero or manual), derives a
 * per-actor phase from a seed, caches the rig and picks a starting pose. SetWorkState,
 * SetRouteState or SetPose then change only the stored pose and intensity. Each LateUpdate reads
 * that shared state: it picks a Walk or Idle clip, overwrites the local rotations of every
 * classified bone, and animates tool, carry, tablet and cape props. It then either bobs the root's
 * scale or, when root posing is allowed, sets the root's rotation and position.
 */
using System;
using System.Collections.Generic;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    /// <summary>
    /// Bones and props are found by name under this object, so any model whose transforms use the
    /// expected names is animated without per-model setup.
    /// </summary>
    public sealed class ViewActorAnimator : MonoBehaviour
    {
        /// <summary>
        /// Bone categories produced by name matching in TryClassifyBone. No pose function returns
        /// an offset for Head outside Tech, Victory and Idle, or for either Hand at all, so those
        /// bones are put back to their cached rotation every frame.
        /// </summary>
        private enum BoneKind
        {
            Spine,
            Head,
            LeftArm,
            RightArm,
            LeftForearm,
            RightForearm,
            LeftHand,
            RightHand,
            LeftLeg,
            RightLeg,
            LeftFoot,
            RightFoot
        }

        /// <summary>
        /// Pairs a bone with its rest rotation captured when the rig was cached; per-frame offsets
        /// are multiplied onto this value rather than onto the current rotation, so they never
        /// accumulate.
        /// </summary>
        private struct Bone
        {
            public Transform Transform;
            public Quaternion BaseRotation;
            public BoneKind Kind;
        }

        /// <summary>
        /// Serialized so it can be set in the inspector; any Configure or Set call overwrites it.
        /// </summary>
        [SerializeField] private ViewActorPose pose;
        /// <summary>
        /// Multiplies swing amplitudes. SetPose clamps it to 0.25 to 2, but a value typed into the
        /// inspector is used unclamped.
        /// </summary>
        [SerializeField] private float intensity = 1f;

        private readonly List<Bone> _bones = new List<Bone>();
        private Animator _animator;
        private Transform _tool;
        private Transform _carry;
        private Transform _tablet;
        private Transform _cape;
        private Quaternion _toolBaseRotation;
        private Quaternion _carryBaseRotation;
        private Quaternion _tabletBaseRotation;
        private Quaternion _capeBaseRotation;
        private Vector3 _toolBaseScale;
        private Vector3 _carryBaseScale;
        private Vector3 _tabletBaseScale;
        private Vector3 _baseLocalScale;
        private Vector3 _baseLocalPosition;
        private Quaternion _baseLocalRotation;
        /// <summary>
        /// Set after the first RefreshRig, so bones, the Animator and the root's rest transform are
        /// captured once per component. Later calls, including every OnEnable, only re-scan the
        /// props.
        /// </summary>
        private bool _rigCached;
        private BuildingKind _workKind;
        private ResourceId _cargo = ResourceId.Food;
        /// <summary>
        /// Radians in [0, 2π) added to Time.time so actors built from different seeds do not swing
        /// in lockstep.
        /// </summary>
        private float _phase;
        private bool _isHero;
        private bool _isTradeCaravan;
        /// <summary>
        /// Selects between the two modes of AnimateRoot: scale bobbing when false, rotation and
        /// position posing when true.
        /// </summary>
        private bool _allowRootPose;
        /// <summary>
        /// Last clip name crossfaded to, so the crossfade is issued only when the requested clip
        /// changes.
        /// </summary>
        private string _currentState;
        /// <summary>
        /// Starts at -1, which no value from GetAnimatorSpeed equals, so the first
        /// PlayAnimatorState call always writes the Animator speed.
        /// </summary>
        private float _currentAnimatorSpeed = -1f;

        /// <summary>
        /// Mixes the slot into the seed so workers sharing a seed still differ; for example seed
        /// 10, slot 2 gives 84, a phase of 84/997·2π ≈ 0.53 rad. The actor starts walking until
        /// SetWorkState is called.
        /// </summary>
        public void ConfigureForWork(BuildingKind kind, int seed, int slot)
        {
            _workKind = kind;
            _isHero = false;
            _isTradeCaravan = false;
            _allowRootPose = false;
            _phase = PhaseFromSeed(seed + (slot * 37));
            RefreshRig();
            SetPose(ViewActorPose.Walk, 1f);
        }

        /// <summary>
        /// A trade caravan marches and always shows its carry prop; any other route walker walks.
        /// The cargo index is mixed into the seed with factor 19.
        /// </summary>
        public void ConfigureRoute(ResourceId cargo, bool tradeCaravan, int seed)
        {
            _cargo = cargo;
            _isHero = false;
            _isTradeCaravan = tradeCaravan;
            _allowRootPose = false;
            _phase = PhaseFromSeed(seed + ((int)cargo * 19));
            RefreshRig();
            SetPose(tradeCaravan ? ViewActorPose.UnitMarch : ViewActorPose.Walk, 1f);
        }

        /// <summary>
        /// Heroes of level 3 or more loop the ability pose, lower levels idle. Intensity grows 0.08
        /// per level, e.g. level 5 gives 1.4, and from level 13 the 2.0 clamp in SetPose takes
        /// over.
        /// </summary>
        public void ConfigureHero(int level, int seed)
        {
            _isHero = true;
            _isTradeCaravan = false;
            _allowRootPose = false;
            _phase = PhaseFromSeed(seed + (level * 23));
            RefreshRig();
            SetPose(level >= 3 ? ViewActorPose.HeroAbility : ViewActorPose.Idle, 1f + (level * 0.08f));
        }

        /// <summary>
        /// The hero and caravan flags are inferred from the pose here; they only affect which props
        /// are shown and which pose SetRouteState picks.
        /// </summary>
        public void ConfigureManual(ViewActorPose manualPose, int seed, bool allowRootPose)
        {
            _isHero = manualPose == ViewActorPose.HeroAttack || manualPose == ViewActorPose.HeroAbility || manualPose == ViewActorPose.HeroVictory;
            _isTradeCaravan = manualPose == ViewActorPose.UnitMarch;
            _allowRootPose = allowRootPose;
            _phase = PhaseFromSeed(seed);
            RefreshRig();
            SetPose(manualPose, 1f);
        }

        /// <summary>
        /// Being at work wins over returning. Work poses use a stronger 1.15 intensity. A returning
        /// worker shows the Carry pose only for building kinds listed in ShouldCarry; every other
        /// case walks.
        /// </summary>
        public void SetWorkState(bool atWork, bool returning)
        {
            if (atWork)
            {
                SetPose(GetWorkPose(_workKind), 1.15f);
                return;
            }

            if (returning && ShouldCarry(_workKind))
            {
                SetPose(ViewActorPose.Carry, 1f);
                return;
            }

            SetPose(ViewActorPose.Walk, 1f);
        }

        /// <summary>
        /// A stopped route actor idles; a moving one uses the same walk-or-march choice made in
        /// ConfigureRoute.
        /// </summary>
        public void SetRouteState(bool moving)
        {
            if (!moving)
            {
                SetPose(ViewActorPose.Idle, 1f);
                return;
            }

            SetPose(_isTradeCaravan ? ViewActorPose.UnitMarch : ViewActorPose.Walk, 1f);
        }

        /// <summary>
        /// Only stores values; nothing moves until the next LateUpdate reads them.
        /// </summary>
        public void SetPose(ViewActorPose nextPose, float nextIntensity)
        {
            pose = nextPose;
            intensity = Mathf.Clamp(nextIntensity, 0.25f, 2f);
        }

        /// <summary>
        /// Both Awake and OnEnable refresh: the first call caches the rig, and later calls pick up
        /// props that were added, removed or renamed since.
        /// </summary>
        private void Awake()
        {
            RefreshRig();
        }

        private void OnEnable()
        {
            RefreshRig();
        }

        private void RefreshRig()
        {
            if (!_rigCached)
            {
                // GetComponentInChildren also checks this object itself; the result may be null,
                // which PlayAnimatorState tolerates.
                _animator = GetComponentInChildren<Animator>();
                _bones.Clear();
                CacheBones(transform);
                // Rest values for AnimateRoot, captured before it changes the root's transform;
                // caching once keeps a bobbed scale from becoming the new rest scale on re-enable.
                _baseLocalScale = transform.localScale;
                _baseLocalPosition = transform.localPosition;
                _baseLocalRotation = transform.localRotation;
                _rigCached = true;
            }

            // A prop's rest rotation and scale are re-captured only when a different transform is
            // found, so repeated refreshes keep the original rest values.
            RefreshProp(ref _tool, "WorkTool", ref _toolBaseRotation, ref _toolBaseScale);
            RefreshProp(ref _carry, "WorkCarry", ref _carryBaseRotation, ref _carryBaseScale);
            RefreshProp(ref _tablet, "WorkTablet", ref _tabletBaseRotation, ref _tabletBaseScale);
            // Handled inline because the cape's scale is never animated, so only its rotation
            // needs a rest value.
            Transform nextCape = FindChild(transform, "HeroCape");
            if (_cape != nextCape)
            {
                _cape = nextCape;
                _capeBaseRotation = _cape != null ? _cape.localRotation : Quaternion.identity;
            }
        }

        /// <summary>
        /// On a missing prop the rest values fall back to identity and unit scale; they are unused
        /// while the reference is null.
        /// </summary>
        private void RefreshProp(ref Transform prop, string name, ref Quaternion baseRotation, ref Vector3 baseScale)
        {
            // The search includes inactive children, which matters because AnimateProps
            // deactivates the carry and tablet props.
            Transform next = FindChild(transform, name);
            if (prop == next)
            {
                return;
            }

            prop = next;
            baseRotation = prop != null ? prop.localRotation : Quaternion.identity;
            baseScale = prop != null ? prop.localScale : Vector3.one;
        }

        /// <summary>
        /// Runs after the Animator has evaluated for the frame, so the bone rotations written here
        /// replace the clip's output for every classified bone. Example: Walk turns at 6.2 rad/s,
        /// one full cycle roughly every 1.01 s.
        /// </summary>
        private void LateUpdate()
        {
            float time = Time.time + _phase;
            float cycle = time * GetPoseSpeed(pose);
            // Only two clips are used: every walking pose plays Walk, and every other pose,
            // including work and hero poses, plays Idle.
            PlayAnimatorState(
                pose == ViewActorPose.Walk || pose == ViewActorPose.Carry || pose == ViewActorPose.UnitMarch ? "metarig|Walk" : "metarig|Idle",
                GetAnimatorSpeed(pose));
            AnimateRig(cycle);
            AnimateProps(cycle);
            AnimateRoot(cycle);
        }

        /// <summary>
        /// Base amplitudes at intensity 1: work swing ±48° at 1.55 times the cycle rate, arm swing
        /// ±22°, and leg swing ±18° with the opposite sign to the arms.
        /// </summary>
        private void AnimateRig(float cycle)
        {
            float sin = Mathf.Sin(cycle);
            float cos = Mathf.Cos(cycle);
            float workSwing = Mathf.Sin(cycle * 1.55f) * 48f * intensity;
            float walkSwing = sin * 22f * intensity;
            float legSwing = -sin * 18f * intensity;
            for (int i = 0; i < _bones.Count; i++)
            {
                Bone bone = _bones[i];
                // Skips bones destroyed after caching; Unity's null check is true for destroyed
                // transforms.
                if (bone.Transform == null)
                {
                    continue;
                }

                // The offset is applied in the bone's rest frame, so the same Euler angles suit
                // differently oriented rigs.
                bone.Transform.localRotation = bone.BaseRotation * GetBoneRotation(bone.Kind, walkSwing, legSwing, workSwing, cos);
            }
        }

        /// <summary>
        /// Work poses share one arm routine and differ only in swing scale and arm lift. Chop, Mine
        /// and the attacks take the absolute swing, so strikes go one way only; e.g. Chop at peak
        /// 48 gives 43.2, and the right arm reaches -34 - 43.2 = -77.2°. Trade and Idle fall to the
        /// idle case, and UnitDeath returns every bone to rest.
        /// </summary>
        private Quaternion GetBoneRotation(BoneKind kind, float walkSwing, float legSwing, float workSwing, float cos)
        {
            switch (pose)
            {
                case ViewActorPose.Walk:
                case ViewActorPose.Carry:
                case ViewActorPose.UnitMarch:
                    return GetWalkBoneRotation(kind, walkSwing, legSwing);
                case ViewActorPose.Farm:
                    return GetWorkBoneRotation(kind, workSwing * 0.55f, 18f);
                case ViewActorPose.Chop:
                    return GetWorkBoneRotation(kind, Mathf.Abs(workSwing) * 0.9f, 34f);
                case ViewActorPose.Mine:
                    return GetWorkBoneRotation(kind, Mathf.Abs(workSwing) * 0.75f, 46f);
                case ViewActorPose.Hammer:
                case ViewActorPose.Cook:
                    return GetWorkBoneRotation(kind, workSwing * 0.45f, 24f);
                case ViewActorPose.Tech:
                    return GetTechBoneRotation(kind, cos);
                case ViewActorPose.HeroAttack:
                case ViewActorPose.UnitAttack:
                    return GetWorkBoneRotation(kind, Mathf.Abs(workSwing) * 1.05f, 54f);
                case ViewActorPose.HeroAbility:
                    return GetAbilityBoneRotation(kind, cos);
                case ViewActorPose.HeroVictory:
                    return GetVictoryBoneRotation(kind, cos);
                case ViewActorPose.UnitDeath:
                    return Quaternion.identity;
                default:
                    return GetIdleBoneRotation(kind, cos);
            }
        }

        /// <summary>
        /// The left arm swings against the left leg: at sin = 1 the left arm is at +29.7° and the
        /// left leg at -29.2°. Forearms use the absolute swing so they only bend one way.
        /// </summary>
        private static Quaternion GetWalkBoneRotation(BoneKind kind, float walkSwing, float legSwing)
        {
            switch (kind)
            {
                case BoneKind.LeftArm: return Quaternion.Euler(walkSwing * 1.35f, 0f, -4f);
                case BoneKind.RightArm: return Quaternion.Euler(-walkSwing * 1.35f, 0f, 4f);
                case BoneKind.LeftForearm: return Quaternion.Euler(Mathf.Abs(walkSwing) * 0.35f, 0f, 0f);
                case BoneKind.RightForearm: return Quaternion.Euler(Mathf.Abs(walkSwing) * 0.35f, 0f, 0f);
                case BoneKind.LeftLeg: return Quaternion.Euler(legSwing * 1.62f, 0f, 0f);
                case BoneKind.RightLeg: return Quaternion.Euler(-legSwing * 1.62f, 0f, 0f);
                case BoneKind.LeftFoot: return Quaternion.Euler(-legSwing * 0.46f, 0f, 0f);
                case BoneKind.RightFoot: return Quaternion.Euler(legSwing * 0.46f, 0f, 0f);
                case BoneKind.Spine: return Quaternion.Euler(Mathf.Abs(walkSwing) * 0.035f, 0f, walkSwing * 0.08f);
                default: return Quaternion.identity;
            }
        }

        /// <summary>
        /// The right arm carries the full swing and the left only 15% of it; forearms stay bent at
        /// least 16° and bend further with the swing.
        /// </summary>
        private static Quaternion GetWorkBoneRotation(BoneKind kind, float swing, float lift)
        {
            switch (kind)
            {
                case BoneKind.LeftArm: return Quaternion.Euler(-lift + swing * 0.15f, -6f, -8f);
                case BoneKind.RightArm: return Quaternion.Euler(-lift - swing, 6f, 10f);
                case BoneKind.LeftForearm:
                case BoneKind.RightForearm: return Quaternion.Euler(-16f - Mathf.Abs(swing) * 0.25f, 0f, 0f);
                case BoneKind.Spine: return Quaternion.Euler(Mathf.Abs(swing) * 0.05f, 0f, 0f);
                default: return Quaternion.identity;
            }
        }

        /// <summary>
        /// A mostly fixed holding pose with slight right-arm and head motion.
        /// </summary>
        private static Quaternion GetTechBoneRotation(BoneKind kind, float cos)
        {
            switch (kind)
            {
                case BoneKind.LeftArm: return Quaternion.Euler(-38f, -12f, -18f);
                case BoneKind.RightArm: return Quaternion.Euler(-26f + cos * 5f, 14f, 20f);
                case BoneKind.Head: return Quaternion.Euler(8f + cos * 2f, 0f, 0f);
                default: return Quaternion.identity;
            }
        }

        /// <summary>
        /// Both arms raised just past horizontal and mirrored, with a small opposite sway about Z.
        /// </summary>
        private static Quaternion GetAbilityBoneRotation(BoneKind kind, float cos)
        {
            switch (kind)
            {
                case BoneKind.LeftArm: return Quaternion.Euler(-92f, -20f, -28f + cos * 6f);
                case BoneKind.RightArm: return Quaternion.Euler(-92f, 20f, 28f - cos * 6f);
                case BoneKind.Spine: return Quaternion.Euler(-6f, 0f, 0f);
                default: return Quaternion.identity;
            }
        }

        /// <summary>
        /// Like the ability pose but with the arms raised higher, to 112°.
        /// </summary>
        private static Quaternion GetVictoryBoneRotation(BoneKind kind, float cos)
        {
            switch (kind)
            {
                case BoneKind.LeftArm: return Quaternion.Euler(-112f, -18f, -22f + cos * 4f);
                case BoneKind.RightArm: return Quaternion.Euler(-112f, 18f, 22f - cos * 4f);
                case BoneKind.Head: return Quaternion.Euler(-5f + cos * 2f, 0f, 0f);
                default: return Quaternion.identity;
            }
        }

        /// <summary>
        /// Breathing motion of ±1.2° on the spine and ±1.5° on the head.
        /// </summary>
        private static Quaternion GetIdleBoneRotation(BoneKind kind, float cos)
        {
            switch (kind)
            {
                case BoneKind.Spine: return Quaternion.Euler(cos * 1.2f, 0f, 0f);
                case BoneKind.Head: return Quaternion.Euler(cos * 1.5f, 0f, 0f);
                default: return Quaternion.identity;
            }
        }

        /// <summary>
        /// The tool swings ±42°·intensity during work poses and an unscaled ±7° otherwise; it
        /// pulses ±8% in size only during HeroAbility.
        /// </summary>
        private void AnimateProps(float cycle)
        {
            float swing = Mathf.Sin(cycle * 1.55f);
            if (_tool != null)
            {
                float toolAngle = IsWorkPose(pose) ? swing * 42f * intensity : Mathf.Sin(cycle) * 7f;
                _tool.localRotation = _toolBaseRotation * Quaternion.Euler(0f, 0f, toolAngle);
                _tool.localScale = _toolBaseScale * (1f + (pose == ViewActorPose.HeroAbility ? Mathf.Sin(cycle * 2.2f) * 0.08f : 0f));
            }

            if (_carry != null)
            {
                // The carry prop is toggled every frame, so its visibility always follows the
                // current pose and caravan flag.
                bool show = pose == ViewActorPose.Carry || pose == ViewActorPose.Trade || _isTradeCaravan;
                _carry.gameObject.SetActive(show);
                _carry.localRotation = _carryBaseRotation * Quaternion.Euler(Mathf.Sin(cycle) * 3f, Mathf.Cos(cycle) * 5f, 0f);
                _carry.localScale = _carryBaseScale * (show ? 1f + Mathf.Sin(cycle * 2f) * 0.025f : 1f);
            }

            if (_tablet != null)
            {
                bool show = pose == ViewActorPose.Tech || pose == ViewActorPose.HeroAbility;
                // For heroes the tablet stays active once it is active, even after leaving Tech or
                // HeroAbility; for everyone else it is hidden outside those poses.
                _tablet.gameObject.SetActive(show || (_tablet.gameObject.activeSelf && _isHero));
                _tablet.localRotation = _tabletBaseRotation * Quaternion.Euler(Mathf.Sin(cycle * 1.7f) * 4f, 0f, 0f);
                _tablet.localScale = _tabletBaseScale * (show ? 1f + Mathf.Sin(cycle * 2.6f) * 0.08f : 1f);
            }

            // The cape sways continuously in every pose; only its rotation is animated.
            if (_cape != null)
            {
                _cape.localRotation = _capeBaseRotation * Quaternion.Euler(Mathf.Sin(cycle * 1.4f) * 3.5f, 0f, Mathf.Cos(cycle * 1.2f) * 2.5f);
            }
        }

        /// <summary>
        /// Without root posing, walking poses squash: at a step peak x and z grow to 1.028 and y
        /// shrinks to 0.982 of rest, twice per cycle. Work poses only widen by up to 1.8%, and
        /// other poses get the rest scale back. This mode never touches rotation or position.
        /// </summary>
        private void AnimateRoot(float cycle)
        {
            if (!_allowRootPose)
            {
                if (pose == ViewActorPose.Walk || pose == ViewActorPose.Carry || pose == ViewActorPose.UnitMarch)
                {
                    float step = Mathf.Abs(Mathf.Sin(cycle));
                    transform.localScale = Vector3.Scale(_baseLocalScale, new Vector3(1f + step * 0.028f, 1f - step * 0.018f, 1f + step * 0.028f));
                    return;
                }

                if (IsWorkPose(pose))
                {
                    float work = Mathf.Abs(Mathf.Sin(cycle * 0.7f)) * 0.018f;
                    transform.localScale = Vector3.Scale(_baseLocalScale, new Vector3(1f + work, 1f, 1f + work));
                    return;
                }

                transform.localScale = _baseLocalScale;
                return;
            }

            // Death tips the actor 76° forward and 18° sideways and lowers it 0.42 units, always
            // measured from the cached rest transform.
            if (pose == ViewActorPose.UnitDeath)
            {
                transform.localRotation = _baseLocalRotation * Quaternion.Euler(76f, 0f, 18f);
                transform.localPosition = _baseLocalPosition + new Vector3(0f, -0.42f, 0f);
                return;
            }

            // Every other pose in root mode restores the rest rotation and position, undoing a
            // previous death pose.
            transform.localRotation = _baseLocalRotation;
            transform.localPosition = _baseLocalPosition;
            if (pose == ViewActorPose.HeroAbility || pose == ViewActorPose.HeroVictory)
            {
                transform.localScale = _baseLocalScale * (1f + Mathf.Sin(cycle * 1.8f) * 0.035f);
            }
        }

        /// <summary>
        /// Speed and clip are tracked separately so a speed change alone does not restart the
        /// crossfade.
        /// </summary>
        private void PlayAnimatorState(string stateName, float stateSpeed)
        {
            if (_animator == null)
            {
                return;
            }

            if (!Mathf.Approximately(_currentAnimatorSpeed, stateSpeed))
            {
                _animator.speed = stateSpeed;
                _currentAnimatorSpeed = stateSpeed;
            }

            if (string.Equals(_currentState, stateName, StringComparison.Ordinal))
            {
                return;
            }

            int hash = Animator.StringToHash(stateName);
            // If layer 0 lacks the state, _currentState is left unchanged and the lookup is
            // retried on the next frame.
            if (_animator.HasState(0, hash))
            {
                _animator.CrossFadeInFixedTime(hash, 0.12f);
                _currentState = stateName;
            }
        }

        /// <summary>
        /// Includes inactive children and skips the root. Every matching transform is added, so a
        /// rig can hold several bones of the same kind.
        /// </summary>
        private void CacheBones(Transform root)
        {
            Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
            foreach (Transform candidate in transforms)
            {
                if (candidate == root)
                {
                    continue;
                }

                BoneKind kind;
                if (!TryClassifyBone(candidate.name, out kind))
                {
                    continue;
                }

                _bones.Add(new Bone
                {
                    Transform = candidate,
                    BaseRotation = candidate.localRotation,
                    Kind = kind
                });
            }
        }

        /// <summary>
        /// The check order matters: spine and head come first, and forearm and hand come before the
        /// generic "arm" test, so "forearm" is never read as an upper arm. For example,
        /// "UpperArm.L" becomes "upperarm.l", which contains ".l" and "upperarm", giving LeftArm.
        /// When both side markers match, left wins; a name with no side marker is treated as right.
        /// </summary>
        private static bool TryClassifyBone(string rawName, out BoneKind kind)
        {
            string name = rawName.ToLowerInvariant();
            bool left = name.Contains("left") || name.Contains("_l") || name.Contains(".l") || name.EndsWith(" l");
            bool right = name.Contains("right") || name.Contains("_r") || name.Contains(".r") || name.EndsWith(" r");

            if (name.Contains("spine") || name.Contains("chest")) { kind = BoneKind.Spine; return true; }
            if (name.Contains("head")) { kind = BoneKind.Head; return true; }
            if (name.Contains("forearm") || name.Contains("lower_arm") || name.Contains("lowerarm")) { kind = left ? BoneKind.LeftForearm : right ? BoneKind.RightForearm : BoneKind.RightForearm; return true; }
            if (name.Contains("hand")) { kind = left ? BoneKind.LeftHand : right ? BoneKind.RightHand : BoneKind.RightHand; return true; }
            if (name.Contains("upper_arm") || name.Contains("upperarm") || name.Contains("arm")) { kind = left ? BoneKind.LeftArm : right ? BoneKind.RightArm : BoneKind.RightArm; return true; }
            // Names with "leg" match here first, so the shin line below only catches "shin" or
            // "calf" names. Lower legs therefore get a leg kind and the same rotation as the upper
            // leg.
            if (name.Contains("thigh") || name.Contains("upper_leg") || name.Contains("leg")) { kind = left ? BoneKind.LeftLeg : right ? BoneKind.RightLeg : BoneKind.RightLeg; return true; }
            if (name.Contains("shin") || name.Contains("calf") || name.Contains("lower_leg") || name.Contains("lowerleg")) { kind = left ? BoneKind.LeftLeg : right ? BoneKind.RightLeg : BoneKind.RightLeg; return true; }
            if (name.Contains("foot") || name.Contains("toe")) { kind = left ? BoneKind.LeftFoot : right ? BoneKind.RightFoot : BoneKind.RightFoot; return true; }

            // An out value must be assigned; callers ignore it when false is returned.
            kind = BoneKind.Spine;
            return false;
        }

        /// <summary>
        /// Returns the first case-insensitive match in the order GetComponentsInChildren returns,
        /// including this object and inactive children. It allocates a new array on every call.
        /// </summary>
        private static Transform FindChild(Transform root, string name)
        {
            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                if (string.Equals(children[i].name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return children[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Folds the seed into 997 steps around a full turn; e.g. seed -500 gives 500/997·2π ≈ 3.15
        /// rad. Negating int.MinValue overflows and leaves it negative, so that one seed yields a
        /// phase in (-2π, 0].
        /// </summary>
        private static float PhaseFromSeed(int seed)
        {
            int value = seed < 0 ? -seed : seed;
            return (value % 997) / 997f * Mathf.PI * 2f;
        }

        /// <summary>
        /// Angular rates in radians per second for the cycle: 6.2 gives about a 1.01 s cycle, 8.4
        /// about 0.75 s, 4.2 about 1.5 s, and 3 about 2.1 s.
        /// </summary>
        private static float GetPoseSpeed(ViewActorPose currentPose)
        {
            switch (currentPose)
            {
                case ViewActorPose.Walk:
                case ViewActorPose.Carry:
                case ViewActorPose.UnitMarch:
                    return 6.2f;
                case ViewActorPose.Chop:
                case ViewActorPose.Mine:
                case ViewActorPose.Hammer:
                case ViewActorPose.HeroAttack:
                case ViewActorPose.UnitAttack:
                    return 8.4f;
                case ViewActorPose.HeroAbility:
                    return 4.2f;
                default:
                    return 3f;
            }
        }

        /// <summary>
        /// Animator playback multipliers. Work poses play the Idle clip, so their 0.72 slows that
        /// clip.
        /// </summary>
        private static float GetAnimatorSpeed(ViewActorPose currentPose)
        {
            switch (currentPose)
            {
                case ViewActorPose.Walk:
                    return 1.08f;
                case ViewActorPose.Carry:
                    return 0.94f;
                case ViewActorPose.UnitMarch:
                    return 1.14f;
                case ViewActorPose.Farm:
                case ViewActorPose.Chop:
                case ViewActorPose.Mine:
                case ViewActorPose.Hammer:
                case ViewActorPose.Cook:
                    return 0.72f;
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// Decides whether the tool swings hard and the root widens. It includes Tech, the attacks
        /// and HeroAbility, but not Trade, Carry or the walking poses.
        /// </summary>
        private static bool IsWorkPose(ViewActorPose currentPose)
        {
            return currentPose == ViewActorPose.Farm || currentPose == ViewActorPose.Chop || currentPose == ViewActorPose.Mine || currentPose == ViewActorPose.Hammer || currentPose == ViewActorPose.Cook || currentPose == ViewActorPose.Tech || currentPose == ViewActorPose.HeroAttack || currentPose == ViewActorPose.UnitAttack || currentPose == ViewActorPose.HeroAbility;
        }

        /// <summary>
        /// Any building kind not listed, including workshops, hammers by default; Marketplace maps
        /// to Trade, which animates as idle apart from showing the carry prop.
        /// </summary>
        private static ViewActorPose GetWorkPose(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.Farm:
                case BuildingKind.Windmill:
                    return ViewActorPose.Farm;
                case BuildingKind.LumberCamp:
                    return ViewActorPose.Chop;
                case BuildingKind.Quarry:
                case BuildingKind.GoldMine:
                case BuildingKind.IronMine:
                case BuildingKind.CoalMine:
                case BuildingKind.BronzeMine:
                case BuildingKind.IridiumMine:
                case BuildingKind.StoneCutterWorkshop:
                case BuildingKind.OreHouse:
                    return ViewActorPose.Mine;
                case BuildingKind.HunterHut:
                    return ViewActorPose.Cook;
                case BuildingKind.SchoolOfTheologyUnit:
                case BuildingKind.SchoolOfDomainsUnit:
                case BuildingKind.SchoolOfStudiesUnit:
                case BuildingKind.SchoolOfSciencesUnit:
                case BuildingKind.SchoolOfArtsUnit:
                    return ViewActorPose.Tech;
                case BuildingKind.Marketplace:
                    return ViewActorPose.Trade;
                default:
                    return ViewActorPose.Hammer;
            }
        }

        /// <summary>
        /// Only these kinds switch a returning worker to the Carry pose and its visible carry prop;
        /// all others simply walk back.
        /// </summary>
        private static bool ShouldCarry(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.Farm:
                case BuildingKind.LumberCamp:
                case BuildingKind.Windmill:
                case BuildingKind.Quarry:
                case BuildingKind.BakeryWorkshop:
                case BuildingKind.GrindstoneWorkshop:
                case BuildingKind.GoldMine:
                case BuildingKind.IronMine:
                case BuildingKind.CoalMine:
                case BuildingKind.BronzeMine:
                case BuildingKind.IridiumMine:
                case BuildingKind.BarracksUnit:
                case BuildingKind.ArcheryRangeUnit:
                case BuildingKind.StableUnit:
                case BuildingKind.Marketplace:
                case BuildingKind.DocksUnit:
                case BuildingKind.CraftsConventionUnit:
                case BuildingKind.SchoolOfTheologyUnit:
                case BuildingKind.SchoolOfDomainsUnit:
                case BuildingKind.SchoolOfStudiesUnit:
                case BuildingKind.SchoolOfSciencesUnit:
                case BuildingKind.SchoolOfArtsUnit:
                case BuildingKind.GunpowderWorkshop:
                case BuildingKind.StoneCutterWorkshop:
                case BuildingKind.OreHouse:
                    return true;
                default:
                    return false;
            }
        }
    }
}
