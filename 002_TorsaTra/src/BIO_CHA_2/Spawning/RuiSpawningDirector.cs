using UnityEngine;

namespace BIO_CHA_2.Spawning
{
    /// <summary>
    /// Drives the rui spawning demo: the approach, the chase, the grapple, the
    /// release and the dispersal.
    ///
    /// The fish are posed from code every frame: the pivots are placed so each
    /// body lands on its track, the bodies are turned to their heading, and the
    /// swim Animator only has its speed set. An Animator on the pair's parent is
    /// switched off while this runs and restored afterwards.
    ///
    /// What makes the sequence read as a spawn:
    ///
    ///  - the chase: the male runs up on the female and strikes her flank with
    ///    little bumps, and she shies away.
    ///  - the grapple: the male on top, both fish facing into the current with
    ///    the shake turned up.
    ///  - the release: <see cref="GameteSimulation"/> is given eggs and milt from
    ///    the vent (payu_chiddro) in pulses.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(GameteSimulation))]
    public sealed class RuiSpawningDirector : MonoBehaviour
    {
        sealed class Fish
        {
            public Transform Pivot;
            public Transform Body;
            public Animator Swim;

            /// <summary>
            /// The body's origin, relative to the pivot. The pivot is moved by this
            /// much for the body's origin to land on the track.
            /// </summary>
            public Vector3 BodyOffset;

            /// <summary>
            /// The vent the gametes leave from: the payu_chiddro mesh's bone, so the
            /// point follows that mesh as the body swims, plus how far its drawn
            /// volume sits from that bone.
            /// </summary>
            public Transform ReleaseBone;
            public Vector3 ReleaseOffset;
            public Vector3 StartPivotLocalPosition;
            public Quaternion StartBodyLocalRotation;
            public float StartAnimatorSpeed;

            public Vector3 Velocity;
            public Vector3 Heading = Vector3.right;
            public float Bank;
        }

        const float StartAngle = Mathf.PI / 2f;

        [Header("Fish")]
        [Tooltip("Name of the female's pivot, a child of this object's parent.")]
        [SerializeField] string femaleName = "Female";

        [Tooltip("Name of the male's pivot, a child of this object's parent.")]
        [SerializeField] string maleName = "Male";

        [Tooltip("Axis of the fish model that points out of its mouth (the rui model's head points along -Z).")]
        [SerializeField] Vector3 headAxis = Vector3.back;

        [Tooltip("Name of the mesh the eggs and milt leave from: the vent (payu_chiddro). "
            + "The point follows that mesh’s bone, so it stays on the fish as the body swims.")]
        [SerializeField] string releaseMeshName = "payu_chiddro";

        [Header("Timeline (seconds)")]
        [SerializeField, Min(0.5f)] float approachSeconds = 2.4f;
        [SerializeField, Min(0.5f)] float chaseSeconds = 5.6f;

        [Tooltip("How long the pair take to close from the chase into the grapple.")]
        [SerializeField, Min(0.5f)] float clinchSeconds = 2.0f;

        [SerializeField, Min(0.5f)] float spawnSeconds = 2.4f;
        [SerializeField, Min(0.5f)] float disperseSeconds = 4.6f;

        /// <summary>
        /// Restart fires when the time reaches this, so every phase end (approach + chase + clinch
        /// + spawn = 12.4 s by default) should fall well short of it or the dispersal is cut off.
        /// </summary>
        [Tooltip("The sequence restarts after this long. Match it to how long the step is shown on screen.")]
        [SerializeField, Min(5f)] float cycleSeconds = 20f;

        [Header("Arena (water space)")]
        [Tooltip("Half-width, half-height and half-depth of the loop the fish chase around. "
            + "Keep the depth small: the action reads best flat on to the camera, and the loop "
            + "must stay wide enough for a fish to turn in.")]
        [SerializeField] Vector3 loopRadii = new Vector3(0.30f, 0.21f, 0.04f);

        [Tooltip("How far out to the side the fish start and finish, beyond the edge of the frame.")]
        [SerializeField, Min(0.5f)] float entryDistance = 2.4f;

        [Header("Courtship")]
        [Tooltip("How fast the female circles during the chase (radians per second).")]
        [SerializeField, Min(0.1f)] float chaseAngularSpeed = 1.7f;

        [Tooltip("Moments (seconds from the start) at which the male strikes the female's flank and she shies away.")]
        [SerializeField] float[] bumpTimes = { 5.6f, 6.3f, 6.9f, 7.5f };

        [Tooltip("Centre-to-centre distance between the two fish while the male is at her flank, "
            + "side on to the camera. A rui is about 0.09 deep, so keep this above that or the "
            + "bodies overlap.")]
        [SerializeField, Min(0.06f)] float flankGap = 0.095f;

        [Tooltip("Distance the female is shoved away from the male (towards the middle of the loop) by a strike.")]
        [SerializeField, Min(0f)] float shyDistance = 0.05f;

        [Header("Grapple")]
        [Tooltip("Where the pair wrestle, in water space. They hold around this point, the male on top.")]
        [SerializeField] Vector3 grappleCentre = new Vector3(-0.04f, 0.10f, 0f);

        [Tooltip("Direction both fish face while they wrestle: into the current, so the eggs and milt "
            + "stream away behind them.")]
        [SerializeField] Vector3 grappleFacing = Vector3.left;

        [Tooltip("Centre-to-centre distance when the male rides on the female's back. A rui is about "
            + "0.09 deep, so a smaller figure makes the bodies overlap.")]
        [SerializeField, Min(0.03f)] float grappleGap = 0.075f;

        [Tooltip("How far the male slides along her back.")]
        [SerializeField, Min(0f)] float grappleSlide = 0.035f;

        [Tooltip("Size of the shake that runs through both bodies while they wrestle.")]
        [SerializeField, Min(0f)] float thrashAmplitude = 0.008f;

        [Tooltip("Twist of the bodies while they wrestle: swing about the screen axis (yaw) and about "
            + "their own long axis (roll), in degrees.")]
        [SerializeField, Min(0f)] float thrashYaw = 20f;
        [SerializeField, Min(0f)] float thrashRoll = 32f;

        [Tooltip("Animator speed of the tail beat while they wrestle.")]
        [SerializeField, Min(0.1f)] float thrashSwimSpeed = 3.2f;

        [Header("Spawning")]
        [Tooltip("When each full release pulse starts, in seconds after the spawning phase begins. "
            + "Negative values fall in the clinch, so the release runs through the whole grapple.")]
        [SerializeField] float[] pulseOffsets = { -1.2f, -0.3f, 0.6f, 1.4f, 2.1f };
        [SerializeField, Min(0.05f)] float pulseSeconds = 0.35f;
        [SerializeField, Min(1)] int eggsPerPulse = 85;
        [SerializeField, Min(1)] int spermPerPulse = 200;
        [SerializeField, Min(0)] int hazePuffsPerPulse = 6;

        [Tooltip("Each strike in the fight also makes both fish release, this fraction of a full pulse, so the "
            + "eggs and milt are shed while they fight and not only after it. 0 releases only in the spawning phase.")]
        [SerializeField, Range(0f, 1f)] float strikeReleaseFraction = 0.45f;

        [Tooltip("Seconds after a strike's contact before its release starts.")]
        [SerializeField, Min(0f)] float strikeReleaseDelay = 0.10f;

        [Tooltip("Radius around the vent that gametes start within, in the fish’s own units.")]
        [SerializeField, Min(0f)] float releaseRadius = 0.012f;

        [Header("Swim animation")]
        [Tooltip("Animator speed of a fish that is gliding.")]
        [SerializeField, Min(0.1f)] float slowSwimSpeed = 0.9f;

        [Tooltip("Animator speed of a fish at full tilt.")]
        [SerializeField, Min(0.1f)] float fastSwimSpeed = 2.8f;

        [Tooltip("Swim speed (water-space units per second) that counts as full tilt.")]
        [SerializeField, Min(0.05f)] float fullTiltSpeed = 0.75f;

        [Tooltip("How far a fish banks into a turn, in degrees per radian-per-second of turning.")]
        [SerializeField, Min(0f)] float bankPerTurnRate = 14f;

        [Header("Seed")]
        [SerializeField] int seed = 7;

        readonly Fish _female = new Fish();
        readonly Fish _male = new Fish();

        // Handed to GameteSimulation every advance, so the water is stirred where
        // the fish are now.
        readonly FlowDisturbance[] _wakes = new FlowDisturbance[2];

        // One frame per body, from the fish body into water space.
        readonly Matrix4x4[] _frames = new Matrix4x4[2];

        System.Random _rng = new System.Random(1);

        Animator _legacyPairAnimator;
        bool _legacyWasEnabled;
        GameteSimulation _gametes;

        float _time;
        float _theta;
        int _run;

        float _eggCarry;
        float _spermCarry;
        float _puffCarry;

        bool _ready;

        float ChaseStart => approachSeconds;
        float ClinchStart => ChaseStart + chaseSeconds;
        float SpawnStart => ClinchStart + clinchSeconds;
        float DisperseStart => SpawnStart + spawnSeconds;

        public float Time => _time;
        public GameteSimulation Gametes => _gametes;
        public Animator FemaleSwimmer => _female.Swim;
        public Animator MaleSwimmer => _male.Swim;

        public SpawningPhase Phase
        {
            get
            {
                if (_time < ChaseStart)
                {
                    return SpawningPhase.Approach;
                }

                if (_time < ClinchStart)
                {
                    return SpawningPhase.Chase;
                }

                if (_time < SpawnStart)
                {
                    return SpawningPhase.Clinch;
                }

                return _time < DisperseStart ? SpawningPhase.Spawn : SpawningPhase.Disperse;
            }
        }

        void OnEnable()
        {
            Restart();
        }

        void OnDisable()
        {
            Release();
        }

        void LateUpdate()
        {
            Advance(UnityEngine.Time.deltaTime);
        }

        public bool Restart()
        {
            Release();

            _gametes = GetComponent<GameteSimulation>();

            var pair = transform.parent;
            if (pair == null
                || !Resolve(_female, pair, femaleName)
                || !Resolve(_male, pair, maleName))
            {
                Utilities.LogX.Warning(
                    $"{nameof(RuiSpawningDirector)} could not find '{femaleName}' and '{maleName}' "
                    + "(each with an Animator child) under this object's parent.",
                    this);
                return false;
            }

            // The pair's parent may carry an Animator too, and the two would fight
            // over the pivots. This director stands in for it.
            _legacyPairAnimator = pair.GetComponent<Animator>();
            if (_legacyPairAnimator != null)
            {
                _legacyWasEnabled = _legacyPairAnimator.enabled;
                _legacyPairAnimator.enabled = false;
            }

            // Each run gets a new seed (seed + 17 × run), so the scatter differs from loop to loop
            // but the same run count always plays the same.
            _run++;
            _rng = new System.Random(seed + (_run * 17));

            _time = 0f;
            _theta = StartAngle;
            _eggCarry = 0f;
            _spermCarry = 0f;
            _puffCarry = 0f;

            // A separate stride (31) keeps the gamete seed apart from this director's own, and it
            // is seeded again on every loop.
            _gametes.Restart(seed + (_run * 31));

            _ready = true;

            // Pose the fish before the first frame is drawn rather than waiting a
            // frame, so they do not flash at their authored pose.
            Advance(0f);
            return true;
        }

        public void Release()
        {
            // Release runs at the start of every Restart and again in OnDisable, so this guard
            // keeps a second call from restoring poses that were never captured.
            if (!_ready)
            {
                return;
            }

            Restore(_female);
            Restore(_male);

            if (_legacyPairAnimator != null)
            {
                _legacyPairAnimator.enabled = _legacyWasEnabled;
            }

            if (_gametes != null)
            {
                _gametes.Release();
            }

            _ready = false;
        }

        bool Resolve(Fish fish, Transform pair, string pivotName)
        {
            fish.Pivot = pair.Find(pivotName);
            if (fish.Pivot == null)
            {
                return false;
            }

            fish.Swim = fish.Pivot.GetComponentInChildren<Animator>(true);
            if (fish.Swim == null)
            {
                return false;
            }

            fish.Body = fish.Swim.transform;
            // The offset is read from the authored pose at resolve time, and ApplyPose relies on
            // the body keeping it below the pivot.
            fish.BodyOffset = fish.Body.localPosition;

            fish.StartPivotLocalPosition = fish.Pivot.localPosition;
            fish.StartBodyLocalRotation = fish.Body.localRotation;
            fish.StartAnimatorSpeed = fish.Swim.speed;

            // Where the gametes leave from: the release mesh's bone, so the point
            // follows the mesh as the tail beats. If the mesh is not there, fall back
            // to a fixed offset from the body.
            fish.ReleaseBone = null;
            // This fallback offset is in the body's local units and is used when no mesh is named
            // releaseMeshName.
            fish.ReleaseOffset = new Vector3(0f, -0.015f, 0.05f);
            foreach (var renderer in fish.Body.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (renderer.name != releaseMeshName)
                {
                    continue;
                }

                // Skinned bounds are given relative to the root bone, so the offset below is
                // measured from that bone.
                fish.ReleaseBone = renderer.rootBone != null ? renderer.rootBone : renderer.transform;

                // The centre of the mesh's bounds, relative to that bone.
                fish.ReleaseOffset = renderer.localBounds.center;
                break;
            }

            return true;
        }

        static void Restore(Fish fish)
        {
            if (fish.Pivot == null)
            {
                return;
            }

            fish.Pivot.localPosition = fish.StartPivotLocalPosition;
            fish.Body.localRotation = fish.StartBodyLocalRotation;
            if (fish.Swim != null)
            {
                fish.Swim.speed = fish.StartAnimatorSpeed;
            }
        }

        // -------------------------------------------------------------------
        // Movement
        // -------------------------------------------------------------------

        public void Advance(float dt)
        {
            if (!_ready)
            {
                return;
            }

            // The step is capped at 0.1 s so a hitch does not jump the fish along the track or
            // dump a burst of gametes in one frame.
            dt = Mathf.Min(dt, 0.1f);

            _time += dt;
            _theta += AngularSpeed(_time) * dt;

            // Restart re-poses the fish with Advance(0), so nothing after this point may run on a
            // frame that restarted.
            if (_time >= cycleSeconds)
            {
                Restart();
                return;
            }

            // Two samples a little further along the angle give a velocity to aim by,
            // so the fish bank into each turn rather than skating sideways.
            const float probe = 0.05f;
            Pose(_time, _theta, out var female, out var male);
            // Both samples take the same time step, so the difference divided by probe is a
            // finite-difference velocity in water-space units per second.
            Pose(_time + probe, _theta + (AngularSpeed(_time) * probe), out var femaleAhead, out var maleAhead);

            float wrestle = WrestleAmount(_time);

            Orient(_female, (femaleAhead - female) / probe, dt, wrestle);
            Orient(_male, (maleAhead - male) / probe, dt, wrestle);

            ApplyPose(_female, female + Quiver(_time, 0f), Yaw(_time, 0f), Roll(_time, 0f, -1f));
            ApplyPose(_male, male + Quiver(_time, 2f), Yaw(_time, 2.1f), Roll(_time, 2.1f, 1f));

            DriveSwimAnimation(_female, wrestle);
            DriveSwimAnimation(_male, wrestle);

            Emit(dt);

            _wakes[0] = new FlowDisturbance(female, _female.Velocity);
            _wakes[1] = new FlowDisturbance(male, _male.Velocity);

            // With a near-zero scale the body frames are degenerate, so no frames are passed and
            // the simulation goes without them.
            if (transform.lossyScale.sqrMagnitude > 1e-4f)
            {
                // Body to world, then world to this object, which gives the body's frame in water
                // space.
                _frames[0] = transform.worldToLocalMatrix * _female.Body.localToWorldMatrix;
                _frames[1] = transform.worldToLocalMatrix * _male.Body.localToWorldMatrix;

                _gametes.Advance(dt, _wakes, 2, _frames);
            }
            else
            {
                _gametes.Advance(dt, _wakes, 2, null);
            }
        }

        // During the chase the circling speed wobbles a little, so the pair do not
        // turn round the loop at an even rate.
        float AngularSpeed(float t)
        {
            // The wobble has a mean close to zero over the chase, so about ±30% swings the speed
            // without much change to the total distance covered. Outside the chase the speed stays
            // constant.
            float wobble = t >= ChaseStart && t < ClinchStart
                ? 0.3f * Mathf.Sin(2.3f * (t - ChaseStart))
                : 0f;

            return chaseAngularSpeed * (1f + wobble);
        }

        // A point on the loop at angle theta, flat on to the camera.
        Vector3 Orbit(float theta, float scale)
        {
            return new Vector3(
                loopRadii.x * Mathf.Cos(theta),
                loopRadii.y * Mathf.Sin(theta),
                loopRadii.z * Mathf.Sin(theta)) * scale;
        }

        // Towards the middle of the loop: where a strike shoves the female to.
        Vector3 Inward(float theta)
        {
            // For an ellipse point (a·cosθ, b·sinθ) the outward normal is along (b·cosθ, a·sinθ),
            // so this is the inward normal flattened onto the screen plane.
            return new Vector3(
                -loopRadii.y * Mathf.Cos(theta),
                -loopRadii.x * Mathf.Sin(theta),
                0f).normalized;
        }

        float ClinchAmount(float t)
        {
            return Smooth((t - ClinchStart) / clinchSeconds);
        }

        // Everything "on" during the grapple itself: the joined position, the matched
        // heading, the shake, and the tail beat.
        float WrestleAmount(float t)
        {
            // The grapple fades out over 0.8 s after DisperseStart. Before ClinchStart,
            // ClinchAmount is 0, so this is 0 too.
            return ClinchAmount(t) * (1f - Smooth((t - DisperseStart) / 0.8f));
        }

        // A strike also shakes the pair rather than only bumping one of them.
        float ThrashAmount(float t)
        {
            return Mathf.Max(WrestleAmount(t), 0.5f * Strike(t));
        }

        void Pose(float t, float theta, out Vector3 female, out Vector3 male)
        {
            // Where the pair meet for the grapple, with the male on top of the
            // female's back.
            Vector3 held = grappleCentre + new Vector3(
                0.05f * Mathf.Sin(2.1f * t),
                0.02f * Mathf.Sin(3.3f * t),
                0f) + (grappleFacing.normalized * (0.06f * PulseKick(t)));

            // When wrestle is 0 the male sits two gaps off her back, and during a pulse kick he
            // presses 0.018 closer.
            float grappleMaleGap = Mathf.Lerp(grappleGap * 2f, grappleGap - 0.018f * PulseKick(t), WrestleAmount(t));
            Vector3 heldFemale = held;
            // The male is set back in depth by 0.035 so the two bodies do not cross in the camera
            // view.
            Vector3 heldMale = held + new Vector3(grappleSlide * Mathf.Sin(6.1f * t + 0.6f), grappleMaleGap, -0.035f);

            Vector3 femaleChase = Orbit(theta, 1f + 0.05f * Mathf.Sin(1.1f * t))
                                  + (Inward(theta) * (shyDistance * Strike(t)));

            float maleTheta = theta - Lead(t);
            Vector3 maleChase = Orbit(maleTheta, 1f) - (Inward(maleTheta) * Gap(t));

            float clinch = ClinchAmount(t);

            // Both blends are 0 before the clinch and 1 after it, so the chase track is gone for
            // the whole grapple.
            femaleChase = Vector3.Lerp(femaleChase, heldFemale, clinch);
            maleChase = Vector3.Lerp(maleChase, heldMale, clinch);

            // Arriving from and leaving to well beyond the frame.
            Vector3 outside = new Vector3(entryDistance, loopRadii.y, 0f);
            Vector3 opposite = new Vector3(-entryDistance, -loopRadii.y, 0f);
            Vector3 apart = new Vector3(entryDistance * 1.2f, 0.30f, 0.10f);
            Vector3 apartMale = new Vector3(-entryDistance * 1.2f, -0.28f, -0.10f);

            // The approach and dispersal blends are nested: the dispersal factor stays 0 until
            // DisperseStart, so the chase and grapple pose is left as it is until then.
            female = Vector3.Lerp(Vector3.Lerp(outside, femaleChase, Smooth(t / approachSeconds)),
                apart, Smooth((t - DisperseStart) / disperseSeconds));
            male = Vector3.Lerp(Vector3.Lerp(opposite, maleChase, Smooth(t / approachSeconds)),
                apartMale, Smooth((t - DisperseStart) / disperseSeconds));
        }

        // Angle the male trails the female by, in radians. He starts opposite her —
        // coming in from the far side of the loop — and runs up until he is close
        // behind her.
        float Lead(float t)
        {
            float close = Smooth((t - ChaseStart) / (chaseSeconds * 0.7f));
            // Lead runs from π (opposite her) down to 0.70 rad by 70% of the chase, and each
            // strike pulls him 0.2 rad closer.
            return Mathf.Lerp(Mathf.PI, 0.70f, close) - (0.2f * Strike(t));
        }

        // Distance between the two fish's own centres, along the radius.
        float Gap(float t)
        {
            float close = Smooth((t - ChaseStart) / (chaseSeconds * 0.7f));
            // Gap starts at 1.7 × flankGap (0.16 with the default 0.095) and closes to flankGap. A
            // strike takes off up to 0.02, which can bring it below the fish's depth for a moment.
            return Mathf.Lerp(flankGap * 1.7f, flankGap, close)
                   + (0.015f * Mathf.Sin(2.9f * (t - ChaseStart)) * close)
                   - (0.02f * Strike(t));
        }

        // 1 at the moment of a strike, falling away over a second or two — so she is
        // shoved back and then settles, rather than being displaced for good.
        float Strike(float t)
        {
            float strength = 0f;

            for (int i = 0; i < bumpTimes.Length; i++)
            {
                // Age counts in units of 0.22 s. The window from -3 to 4 runs from about 0.66 s
                // before contact to 0.88 s after it, and outside that the curve is close to zero.
                float age = (t - bumpTimes[i]) / 0.22f;
                if (age < -3f || age > 4f)
                {
                    continue;
                }

                // A quick rise up to the contact and a slower fall after it.
                float settle = age < 0f ? Mathf.Exp(-age * age) : Mathf.Exp(-age * 1.2f);
                // Max is used rather than a sum, so strikes that overlap never push the strength
                // past 1.
                strength = Mathf.Max(strength, settle);
            }

            return strength;
        }

        // The opening beat of each broadcast pulse, over and above the steady shake.
        float PulseKick(float t)
        {
            float kick = 0f;

            for (int i = 0; i < pulseOffsets.Length; i++)
            {
                // The kick rises linearly over the 0.18 s before each pulse start and then decays
                // over about 0.7 s. Negative offsets fall inside the clinch.
                float age = (t - (SpawnStart + pulseOffsets[i])) / 0.18f;
                if (age < -1f || age > 4f)
                {
                    continue;
                }

                kick = Mathf.Max(kick, age < 0f ? 1f + age : Mathf.Exp(-age));
            }

            return kick;
        }

        // The thrash: small, fast, irregular, sinusoidal in several frequencies so
        // it never settles into a clean back-and-forth.
        Vector3 Quiver(float t, float phase)
        {
            float amount = Mathf.Max(WrestleAmount(t), 0.6f * Strike(t));
            if (amount <= 0f)
            {
                return Vector3.zero;
            }

            return new Vector3(
                Mathf.Sin((41f * t) + phase),
                Mathf.Sin((37f * t) + 1.0f + phase),
                Mathf.Sin((29f * t) + 2.0f + phase)) * (thrashAmplitude * amount);
        }

        float Yaw(float t, float phase)
        {
            return thrashYaw * ThrashAmount(t) * Mathf.Sin((18.5f * t) + phase);
        }

        // Rotation about the fish's own long axis — the body rolling under the other.
        float Roll(float t, float phase, float side)
        {
            return (thrashRoll * ThrashAmount(t) * Mathf.Sin((25f * t) + phase))
                   + (side * 18f * PulseKick(t));
        }

        void Orient(Fish fish, Vector3 velocity, float dt, float wrestle)
        {
            fish.Velocity = velocity;

            float speed = velocity.magnitude;
            // Below 0.02 units/s the direction is too noisy, so the last heading is kept.
            Vector3 wanted = speed > 0.02f ? velocity / speed : fish.Heading;

            if (wrestle > 0f)
            {
                wanted = Vector3.Slerp(wanted, grappleFacing.normalized, wrestle);
            }

            // The vertical part is capped so a fish never points straight up or down, where
            // LookRotation with Vector3.up would break down.
            wanted.y = Mathf.Clamp(wanted.y, -0.75f, 0.75f);
            wanted.Normalize();

            Vector3 before = fish.Heading;
            // This is frame-rate independent easing: at 60 fps about 21% of the gap to the wanted
            // heading is closed each frame.
            fish.Heading = Vector3.Slerp(fish.Heading, wanted, 1f - Mathf.Exp(-dt * 14f)).normalized;

            if (dt <= 1e-4f)
            {
                return;
            }

            // The turn rate is measured in the horizontal plane, in radians per second. With dt
            // clamped to at least 1e-4 by the check above, this never divides by zero.
            float turn = Vector3.SignedAngle(Flatten(before), Flatten(fish.Heading), Vector3.up) * Mathf.Deg2Rad / dt;
            // For example, 1.7 rad/s × 14 gives a bank of 23.8°, and the bank is clamped to ±35°.
            float targetBank = Mathf.Clamp(turn * bankPerTurnRate, -35f, 35f);

            fish.Bank = Mathf.Lerp(fish.Bank, targetBank, 1f - Mathf.Exp(-dt * 6f));
        }

        static Vector3 Flatten(Vector3 v)
        {
            // If the heading is almost vertical it has no horizontal direction, so a fixed axis
            // stands in and no NaN comes out.
            v.y = 0f; return v.sqrMagnitude < 1e-6f ? Vector3.right : v.normalized;
        }

        void ApplyPose(Fish fish, Vector3 waterPosition, float yawDegrees, float rollDegrees)
        {
            // This maps the model's head axis onto the heading, so models authored facing along
            // any axis line up.
            Quaternion headward = Quaternion.LookRotation(fish.Heading, Vector3.up)
                                  * Quaternion.Inverse(Quaternion.LookRotation(headAxis, Vector3.up));

            Quaternion local = Quaternion.AngleAxis(yawDegrees, Vector3.forward)
                               * headward
                               * Quaternion.AngleAxis(fish.Bank + rollDegrees, headAxis);

            fish.Body.rotation = transform.rotation * local;

            Vector3 world = transform.TransformPoint(waterPosition);
            // The pivot is placed so that pivot position plus the rotated, scaled BodyOffset lands
            // on the target. This assumes the body is a direct child with the pivot's rotation.
            fish.Pivot.position = world - (fish.Pivot.rotation * Vector3.Scale(fish.BodyOffset, fish.Pivot.lossyScale));
        }

        void DriveSwimAnimation(Fish fish, float wrestle)
        {
            float tilt = Mathf.Clamp01(fish.Velocity.magnitude / fullTiltSpeed);
            fish.Swim.speed = Mathf.Lerp(Mathf.Lerp(slowSwimSpeed, fastSwimSpeed, tilt), thrashSwimSpeed, wrestle);
        }

        // -------------------------------------------------------------------
        // Release
        // -------------------------------------------------------------------

        // Full weight inside a broadcast pulse, nothing between the pulses.
        float ReleaseWeight()
        {
            float weight = 0f;

            for (int i = 0; i < pulseOffsets.Length; i++)
            {
                float start = SpawnStart + pulseOffsets[i];
                // Pulses that overlap still give a weight of 1 and are not added together.
                if (_time >= start && _time < start + pulseSeconds)
                {
                    weight = 1f;
                }
            }

            // And each strike of the fight releases a little, a beat after impact:
            // the gametes are shed through the fighting, with the full broadcast at
            // the end. Weighted so a fight does not release as much as a pulse.
            for (int i = 0; i < bumpTimes.Length; i++)
            {
                float start = bumpTimes[i] + strikeReleaseDelay;
                if (_time >= start && _time < start + pulseSeconds)
                {
                    weight = Mathf.Max(weight, strikeReleaseFraction);
                }
            }

            return weight;
        }

        void Emit(float dt)
        {
            float weight = ReleaseWeight();
            if (weight <= 0f || dt <= 0f)
            {
                return;
            }

            // With the defaults this is 85 eggs / 0.35 s ≈ 243 per second at full weight. The
            // fractional remainder is carried over so whole counts add up exactly over frames.
            _eggCarry += eggsPerPulse / pulseSeconds * dt * weight;
            _spermCarry += spermPerPulse / pulseSeconds * dt * weight;
            _puffCarry += hazePuffsPerPulse / pulseSeconds * dt * weight;

            int eggs = Mathf.FloorToInt(_eggCarry);
            int sperm = Mathf.FloorToInt(_spermCarry);
            int puffs = Mathf.FloorToInt(_puffCarry);

            _eggCarry -= eggs;
            _spermCarry -= sperm;
            _puffCarry -= puffs;

            // Eggs stream out behind the female, with a little drop.
            Vector3 eggDirection = (-_female.Heading + Vector3.down * 0.35f).normalized;

            // Milt streams out behind the male and towards the egg cloud.
            Vector3 towardEggs = (ReleaseCentre(_female) - ReleaseCentre(_male)).normalized;
            // The direction mixes the male's reverse heading with the direction toward the
            // female's vent, so milt is aimed at the eggs.
            Vector3 milt = (-_male.Heading + towardEggs * 0.9f + Vector3.down * 0.15f).normalized;

            for (int i = 0; i < eggs; i++)
            {
                _gametes.EmitEggs(ReleasePoint(_female), _female.Velocity, eggDirection, 1, 0);
            }

            for (int i = 0; i < sperm; i++)
            {
                _gametes.EmitMilt(ReleasePoint(_male), _male.Velocity, milt, 1, 0, 1);
            }

            for (int i = 0; i < puffs; i++)
            {
                _gametes.EmitMilt(ReleasePoint(_male), _male.Velocity, milt, 0, 1, 1);
            }
        }

        // The vent, in water space, without any scatter.
        Vector3 ReleaseCentre(Fish fish)
        {
            Vector3 world = fish.ReleaseBone != null
                ? fish.ReleaseBone.TransformPoint(fish.ReleaseOffset)
                : fish.Body.TransformPoint(fish.ReleaseOffset);

            return transform.InverseTransformPoint(world);
        }

        Vector3 ReleasePoint(Fish fish)
        {
            Vector3 world = fish.ReleaseBone != null
                ? fish.ReleaseBone.TransformPoint(fish.ReleaseOffset)
                : fish.Body.TransformPoint(fish.ReleaseOffset);

            // The jitter is a cube in body space (±releaseRadius on each axis), so it scales and
            // turns with the fish.
            world += fish.Body.TransformVector(new Vector3(Jitter(releaseRadius), Jitter(releaseRadius), Jitter(releaseRadius)));

            return transform.InverseTransformPoint(world);
        }

        float Jitter(float half)
        {
            // This is uniform in [-half, half), drawn from the per-run RNG so a run plays the same
            // each time.
            return (float)(_rng.NextDouble() * 2.0 - 1.0) * half;
        }

        static float Smooth(float x)
        {
            // Clamping makes this 0 before its window and 1 after, so the phase blends built on it
            // hold their ends.
            x = Mathf.Clamp01(x); return x * x * (3f - (2f * x));
        }
    }
}
