/*
 * Runs a small, seeded simulation of released eggs, sperm, milt puffs, fertilisation rings and
 * flow tracers, and redraws all of them after every Advance. Restart must run first: it builds the
 * two flow fields, sizes every pool and prepares each ManualParticleLayer. Emit calls write into
 * ring-buffered pools, and Advance then does several things in order. It copies the fish wakes and
 * steps every pool in fixed sub-steps. It moves releases still held by their fish by that fish's
 * motion. Last, it writes each pool into its layer's buffer and hands it to the particle system.
 */
using System;
using UnityEngine;

namespace BIO_CHA_2.Spawning
{
    // Eggs, milt, the puffs of milt in the water, the rings that ripple out when an
    // egg is fertilised, and the tracers that make the water's own motion visible.
    //
    // Every layer builds its own particle buffer on the CPU and hands it to its
    // ParticleSystem through SetParticles.
    //
    // The flow comes from WaterFlowField. On top of it a fine turbulence acts on the
    // eggs, the sperm and the milt but not on the tracers: it is what spreads a
    // released cloud out instead of carrying it away as one ribbon.
    [DisallowMultipleComponent]
    public sealed class GameteSimulation : MonoBehaviour
    {
        /// <summary>
        /// Must stay a power of two, because Hash folds any cell triple into a bucket with a mask
        /// of GridSize - 1.
        /// </summary>
        private const int GridSize = 2048;

        [Header("Particle layers")]
        [SerializeField] private ManualParticleLayer eggLayer = new ManualParticleLayer();
        [SerializeField] private ManualParticleLayer spermLayer = new ManualParticleLayer();
        [SerializeField] private ManualParticleLayer hazeLayer = new ManualParticleLayer();
        [SerializeField] private ManualParticleLayer ringLayer = new ManualParticleLayer();
        [SerializeField] private ManualParticleLayer tracerLayer = new ManualParticleLayer();

        [Header("Capacity")]
        [SerializeField, Min(1)] private int eggCapacity = 640;
        [SerializeField, Min(1)] private int spermCapacity = 1500;
        [SerializeField, Min(1)] private int hazeCapacity = 96;
        [SerializeField, Min(1)] private int ringCapacity = 240;
        [Tooltip("Number of drifting tracer streaks that make the water's motion visible. 0 turns them off.")]
        [SerializeField, Min(0)] private int tracerCount = 150;

        [Header("Eggs")]
        [Tooltip("Drawn size of an egg in water-space units. Real eggs are far smaller than the fish; this is enlarged to be seen.")]
        [SerializeField, Min(0.002f)] private float eggDiameter = 0.016f;
        [SerializeField, Min(0f)] private float eggSinkSpeed = 0.015f;
        [Tooltip("Seconds an egg takes to be swept up to the speed of the water around it.")]
        [SerializeField, Min(0.05f)] private float eggResponseTime = 1f;

        [Header("Sperm")]
        [SerializeField, Min(0.001f)] private float spermSize = 0.0065f;
        [SerializeField, Min(0f)] private float spermSwimSpeed = 0.14f;
        [Tooltip("How far away a sperm can sense an unfertilised egg and turn toward it.")]
        [SerializeField, Min(0.02f)] private float sensingRange = 0.1f;
        [Tooltip("Sperm are still when released and only start swimming, and fertilising, this long after meeting the water.")]
        [SerializeField, Min(0f)] private float spermActivationDelay = 0.8f;
        [SerializeField, Min(1f)] private float spermLifeMin = 9f;
        [SerializeField, Min(1f)] private float spermLifeMax = 12f;

        [Header("Fertilisation")]
        [Tooltip("A sperm this close to an unfertilised egg fertilises it.")]
        [SerializeField, Min(0.002f)] private float contactDistance = 0.014f;
        [SerializeField, Min(0.1f)] private float swellSeconds = 1.1f;
        [SerializeField, Range(0f, 1f)] private float swellAmount = 0.4f;
        [SerializeField, Min(0.01f)] private float ringSize = 0.075f;
        [SerializeField, Min(0.1f)] private float ringSeconds = 0.7f;

        [Header("Carried by the fish")]
        [Tooltip("A freshly released egg, sperm or puff of milt rides rigidly in the local space of the fish that released it for this many seconds, so a release stays with the fish while they fight. 0 and 0 = free in the water at once.")]
        [SerializeField, Min(0f)] private float carryHoldSeconds = 0.8f;
        [Tooltip("Then it is handed over to the water over this many seconds, keeping its own motion.")]
        [SerializeField, Min(0f)] private float carryFadeSeconds = 1.6f;

        [Header("Water")]
        [SerializeField] private WaterFlowSettings flow = WaterFlowSettings.Default;
        [Tooltip("Small, quick eddies that act on eggs, sperm and milt only. They are what spreads a released cloud out instead of carrying it away as one ribbon (units per second).")]
        [SerializeField, Min(0f)] private float fineTurbulence = 0.1f;
        [SerializeField, Min(0.03f)] private float fineEddySize = 0.11f;

        [Header("Flow tracers")]
        [Tooltip("Size of the box (water space, centred on the origin) the tracers drift through.")]
        [SerializeField] private Vector3 tracerBox = new Vector3(4.4f, 2f, 1f);
        [SerializeField, Min(1f)] private float tracerLifeMin = 4f;
        [SerializeField, Min(1f)] private float tracerLifeMax = 8f;
        [SerializeField, Min(0.001f)] private float tracerSize = 0.004f;
        [Tooltip("Streak length in seconds of travel; capped by Tracer Max Streak so a fast wake never draws a long scratch.")]
        [SerializeField, Min(0f)] private float tracerStreak = 1.6f;
        [SerializeField, Min(0.01f)] private float tracerMaxStreak = 0.2f;
        [SerializeField, Range(0f, 1f)] private float tracerAlpha = 0.2f;

        [Header("Colours")]
        [SerializeField] private Color eggColourA = new Color(1.000f, 0.74f, 0.20f, 0.95f);
        [SerializeField] private Color eggColourB = new Color(0.960f, 0.56f, 0.12f, 0.95f);
        [SerializeField] private Color fertilisedEggColour = new Color(1.000f, 0.90f, 0.55f, 0.80f);
        [SerializeField] private Color spermColour = new Color(0.82f, 0.95f, 1.000f, 1.00f);
        [SerializeField] private Color hazeColour = new Color(0.93f, 0.97f, 1.000f, 0.07f);
        [SerializeField] private Color ringColour = new Color(1.000f, 0.97f, 0.80f, 1.00f);
        [SerializeField] private Color tracerColour = new Color(0.72f, 0.88f, 1.000f, 1.00f);

        /// <summary>
        /// The pools stay empty until Restart, and Advance and Draw treat them as nothing to do.
        /// </summary>
        private Egg[] _eggs = Array.Empty<Egg>();
        private Sperm[] _sperm = Array.Empty<Sperm>();
        private Puff[] _puffs = Array.Empty<Puff>();
        private Ring[] _rings = Array.Empty<Ring>();
        private Tracer[] _tracers = Array.Empty<Tracer>();

        /// <summary>
        /// Bucket heads of a hashed spatial grid of unfertilised eggs; -1 marks an empty bucket.
        /// _gridNext links each egg index to the next egg in the same bucket, so it is sized to the
        /// egg pool.
        /// </summary>
        private readonly int[] _gridHead = new int[GridSize];
        private int[] _gridNext = Array.Empty<int>();

        /// <summary>
        /// Every random draw, including emission jitter and tracer respawns, comes from this one
        /// generator, so a run repeats exactly only if the same calls come in the same order after
        /// Restart with the same seed.
        /// </summary>
        private System.Random _rng = new System.Random(1);
        /// <summary>
        /// Next slot to write in each ring-buffered pool; each wraps with a modulo of the pool
        /// length.
        /// </summary>
        private int _eggNext;
        private int _spermNext;
        private int _puffNext;
        private int _ringNext;
        private WaterFlowField _flow;
        private WaterFlowField _fine;

        // Each fish's matrix as of the previous Advance. Together with the matrix
        // passed in now it gives the motion a carried release has to follow.
        private Matrix4x4[] _prevFrames = new Matrix4x4[4];
        /// <summary>
        /// Per-fish change of placement since the previous Advance, rebuilt in ApplyCarry. Like the
        /// other per-fish arrays it holds four entries, so only the first four fish carry releases
        /// or stir the water.
        /// </summary>
        private Matrix4x4[] _carry = new Matrix4x4[4];
        private bool _hasPrevFrames;
        /// <summary>
        /// Copied from the caller at the start of each Advance so the flow samples taken during the
        /// sub-steps and in Draw all see the same wakes.
        /// </summary>
        private FlowDisturbance[] _wakes = new FlowDisturbance[4];
        private int _wakeCount;
        private float _time;

        public float Time => _time;
        public int EggsReleased { get; private set; }
        public int EggsFertilised { get; private set; }
        public int SpermReleased { get; private set; }

        /// <summary>
        /// Counted by scanning the whole pool on each read, so the cost grows with capacity, not
        /// with how many eggs are alive.
        /// </summary>
        public int AliveEggs
        {
            get
            {
                var n = 0;
                for (var i = 0; i < _eggs.Length; i++) if (_eggs[i].Alive) n++;
                return n;
            }
        }

        public int AliveSperm
        {
            get
            {
                var n = 0;
                for (var i = 0; i < _sperm.Length; i++) if (_sperm[i].Alive) n++;
                return n;
            }
        }

        /// <summary>
        /// Resets time, counters, pools and carry history, and reseeds everything from one seed.
        /// The two flow fields get different derived seeds, so they do not move in step. The fine
        /// field has no current and no wake response of its own, and it evolves 2.5 times faster
        /// than the main flow.
        /// </summary>
        public void Restart(int seed)
        {
            _rng = new System.Random(seed);
            _flow = new WaterFlowField(seed ^ 49723857, flow);
            _fine = new WaterFlowField(seed ^ 5369127, new WaterFlowSettings
            {
                current = Vector3.zero,
                turbulence = fineTurbulence,
                eddySize = fineEddySize,
                evolution = flow.evolution * 2.5f,
                wakeStrength = 0f,
                wakeRadius = flow.wakeRadius,
            });
            _time = 0f;
            _eggNext = _spermNext = _puffNext = _ringNext = 0;
            EggsReleased = EggsFertilised = SpermReleased = 0;
            _wakeCount = 0;
            _hasPrevFrames = false;

            _eggs = new Egg[eggCapacity];
            _sperm = new Sperm[spermCapacity];
            _puffs = new Puff[hazeCapacity];
            _rings = new Ring[ringCapacity];
            _tracers = new Tracer[tracerCount];
            _gridNext = new int[eggCapacity];

            eggLayer.Prepare(eggCapacity);
            spermLayer.Prepare(spermCapacity);
            hazeLayer.Prepare(hazeCapacity);
            ringLayer.Prepare(ringCapacity);
            tracerLayer.Prepare(tracerCount);

            // Staggered birth times spread the first tracer respawns out instead of having every
            // tracer vanish at once. Draw at the end shows the tracers before the first Advance.
            for (var i = 0; i < _tracers.Length; i++) RespawnTracer(ref _tracers[i], stagger: true);
            eggLayer.Play();
            spermLayer.Play();
            hazeLayer.Play();
            ringLayer.Play();
            tracerLayer.Play();
            Draw();
        }

        /// <summary>Clears the drawn particles of every layer.</summary>
        public void Release()
        {
            eggLayer.Clear();
            spermLayer.Clear();
            hazeLayer.Clear();
            ringLayer.Clear();
            tracerLayer.Clear();
        }

        /// <summary>
        /// Needs Restart first: before it the pool is empty and the wrap below would take a modulo
        /// by zero. A count larger than the pool makes later eggs of the same call overwrite
        /// earlier ones. An anchor of -1, or an index past the frames given to Advance, leaves the
        /// egg free in the water at once.
        /// </summary>
        public void EmitEggs(Vector3 origin, Vector3 inherited, Vector3 away, int count, int anchor = -1)
        {
            for (var i = 0; i < count; i++)
            {
                ref var egg = ref _eggs[_eggNext];
                _eggNext = (_eggNext + 1) % _eggs.Length;
                // A random direction within 65 degrees of away. If away is near zero, Cone falls
                // back to Vector3.back.
                var jitter = Cone(away, 65f);
                egg.P = origin + RandomUnit() * 0.012f;
                // Keeps 40 percent of the fish's velocity and adds a spread speed between 0.10 and
                // 0.42 along the jittered direction. For example, inherited (1,0,0) with a draw of
                // 0.5 gives 0.4 along x plus 0.26 along the cone direction.
                egg.V = inherited * 0.4f + jitter * Mathf.Lerp(0.10f, 0.42f, Rand());
                egg.Born = _time;
                egg.FertilisedAt = -1f;
                egg.Seed = Rand();
                egg.Anchor = anchor;
                egg.Alive = true;
                EggsReleased++;
            }
        }

        /// <summary>
        /// Same ring-buffer rules as EmitEggs. The sperm cone is narrower (50 degrees) and slower,
        /// and each sperm gets its own life between spermLifeMin and spermLifeMax. The puffs share
        /// the same origin and anchor but are drawn as a separate haze.
        /// </summary>
        public void EmitMilt(Vector3 origin, Vector3 inherited, Vector3 away, int count, int puffs, int anchor = -1)
        {
            for (var i = 0; i < count; i++)
            {
                ref var s = ref _sperm[_spermNext];
                _spermNext = (_spermNext + 1) % _sperm.Length;
                var jitter = Cone(away, 50f);
                s.P = origin + RandomUnit() * 0.012f;
                s.V = inherited * 0.4f + jitter * Mathf.Lerp(0.08f, 0.26f, Rand());
                s.Dir = RandomUnit();
                s.Born = _time;
                s.Life = Mathf.Lerp(spermLifeMin, spermLifeMax, Rand());
                s.Seed = Rand();
                s.Anchor = anchor;
                s.Alive = true;
                SpermReleased++;
            }
            // Puffs take only 30 percent of the inherited velocity and drift slowly, and they live
            // 2.2 to 3.4 seconds at 0.05 to 0.095 units across before they grow.
            for (var i = 0; i < puffs; i++)
            {
                ref var p = ref _puffs[_puffNext];
                _puffNext = (_puffNext + 1) % _puffs.Length;
                p.P = origin + RandomUnit() * 0.01f;
                p.V = inherited * 0.3f + Cone(away, 60f) * Mathf.Lerp(0.03f, 0.10f, Rand());
                p.Born = _time;
                p.Life = Mathf.Lerp(2.2f, 3.4f, Rand());
                p.Size = Mathf.Lerp(0.05f, 0.095f, Rand());
                p.Anchor = anchor;
                p.Alive = true;
            }
        }

        // frames are the fish's matrices as of now. The change since the previous
        // call is applied to the releases still carried by their fish.
        public void Advance(float dt, FlowDisturbance[] fish, int fishCount, Matrix4x4[] frames = null)
        {
            // _flow is null until Restart, so calls made before it, and calls with zero or
            // negative dt, change nothing and do not redraw.
            if (_flow == null || dt <= 0f) return;

            var previous = _time;
            _wakeCount = Mathf.Min(fishCount, _wakes.Length);
            for (var i = 0; i < _wakeCount; i++) _wakes[i] = fish[i];

            // Long frames are capped at 0.2 seconds and then cut into steps of at most 1/30
            // second. For example, dt = 0.5 becomes six steps of 1/30, and dt = 0.05 becomes one
            // step of 1/30 and one of 1/60. The small threshold stops rounding leftovers from
            // adding an extra tiny step.
            var remaining = Mathf.Min(dt, 0.2f);
            while (remaining > 0.00001f)
            {
                var step = Mathf.Min(remaining, 1f / 30f);
                _time += step;
                // The grid is rebuilt from egg positions at the start of each sub-step, before
                // eggs move, so sperm in this step search eggs bucketed as they were when the step
                // began.
                BuildEggGrid();
                StepEggs(step);
                StepSperm(step);
                StepPuffs(step);
                StepRings();
                StepTracers(step);
                remaining -= step;
            }

            // Carry is applied once per Advance after all sub-steps, using the time at which this
            // call began to decide which releases are old enough to be moved.
            if (frames != null)
                ApplyCarry(frames, Mathf.Min(fishCount, Mathf.Min(frames.Length, _carry.Length)), previous);

            Draw();
        }

        // Every release made before this call is moved by how its owner moved since
        // the previous call, faded out by its age. Releases made during this call are
        // left where they are.
        private void ApplyCarry(Matrix4x4[] frames, int count, float startTime)
        {
            if (_hasPrevFrames)
            {
                // A point fixed in the fish's local space sits at prev * l before and at frames *
                // l now, so frames * prev.inverse moves it from its old world place to its new
                // one.
                for (var f = 0; f < count; f++) _carry[f] = frames[f] * _prevFrames[f].inverse;

                // A release emitted between two Advance calls is stamped with this call's start
                // time, so it fails this test. It is first carried on the next call, when
                // _prevFrames holds the frame it was released in.
                for (var i = 0; i < _eggs.Length; i++)
                    if (_eggs[i].Alive && _eggs[i].Anchor >= 0 && _eggs[i].Anchor < count && _eggs[i].Born < startTime - 1e-4f)
                        _eggs[i].P = Carried(_eggs[i].P, _carry[_eggs[i].Anchor], _time - _eggs[i].Born);

                for (var i = 0; i < _sperm.Length; i++)
                    if (_sperm[i].Alive && _sperm[i].Anchor >= 0 && _sperm[i].Anchor < count && _sperm[i].Born < startTime - 1e-4f)
                        _sperm[i].P = Carried(_sperm[i].P, _carry[_sperm[i].Anchor], _time - _sperm[i].Born);

                for (var i = 0; i < _puffs.Length; i++)
                    if (_puffs[i].Alive && _puffs[i].Anchor >= 0 && _puffs[i].Anchor < count && _puffs[i].Born < startTime - 1e-4f)
                        _puffs[i].P = Carried(_puffs[i].P, _carry[_puffs[i].Anchor], _time - _puffs[i].Born);
            }
            // Frames are recorded even on the first call after Restart, which only primes the
            // history and moves nothing.
            for (var f = 0; f < count; f++) _prevFrames[f] = frames[f];
            _hasPrevFrames = true;
        }

        private Vector3 Carried(Vector3 p, Matrix4x4 delta, float age)
        {
            // The weight is 1 during the hold, then eases to 0 over the fade. With hold 0.8 and
            // fade 1.6, an age of 1.6 gives (1.6 - 0.8) / 1.6 = 0.5, Smooth01 of that is 0.5, and
            // the point moves halfway toward its carried place. With a fade near zero the carry
            // simply stops at the end of the hold.
            var a = carryFadeSeconds <= 1e-4f ? (age < carryHoldSeconds ? 1f : 0f) : 1f - Smooth01((age - carryHoldSeconds) / carryFadeSeconds);
            return a <= 0f ? p : Vector3.Lerp(p, delta.MultiplyPoint3x4(p), a);
        }

        private void StepEggs(float dt)
        {
            // For dt = 1/30 and a response time of 1 second, k is about 0.033, so an egg closes
            // about 3 percent of the gap to the water speed per step.
            var k = 1f - Mathf.Exp(-dt / eggResponseTime);
            for (var i = 0; i < _eggs.Length; i++)
            {
                ref var e = ref _eggs[i];
                if (!e.Alive) continue;
                var target = Water(e.P);
                target.y -= eggSinkSpeed;
                e.V += (target - e.V) * k;
                // A small random nudge scaled by dt on top of the integrated velocity keeps eggs
                // released together from staying in lockstep.
                e.P += e.V * dt + RandomUnit() * (0.012f * dt);
            }
        }

        private void StepSperm(float dt)
        {
            const float SpermTurn = 0.25f;
            // With dt = 1/30, velocity turns toward its target by about 0.125 per step and heading
            // by about 0.21, both as exponential approaches whose rate does not depend on the step
            // length.
            var turn = 1f - Mathf.Exp(-dt / SpermTurn);
            var blend = 1f - Mathf.Exp(-dt * 7f);
            var contactSq = contactDistance * contactDistance;

            for (var i = 0; i < _sperm.Length; i++)
            {
                ref var s = ref _sperm[i];
                if (!s.Alive) continue;
                var age = _time - s.Born;
                if (age >= s.Life) { s.Alive = false; continue; }

                var nearest = -1;
                var nearestSq = 0f;
                // FindNearestEgg returns -1 when no unfertilised egg is strictly within
                // sensingRange, so a still-inactive sperm or one with nothing nearby both fall
                // through to wandering.
                if (age >= spermActivationDelay) nearest = FindNearestEgg(s.P, out nearestSq);
                // Contact uses the squared distance already found by the search; the sperm is used
                // up by the fertilisation and leaves its slot dead for later reuse.
                if (nearest >= 0 && nearestSq <= contactSq)
                {
                    Fertilise(nearest);
                    s.Alive = false;
                    continue;
                }

                Vector3 want;
                if (nearest >= 0)
                    want = (_eggs[nearest].P - s.P).normalized;
                else
                    want = (s.Dir + RandomUnit() * (3.2f * dt)).normalized;
                s.Dir = Vector3.Slerp(s.Dir, want, blend).normalized;

                var water = Water(s.P);
                // Each sperm keeps a fixed speed factor between 0.7 and 1.3 from its seed, so with
                // the default 0.14 the swimming speeds range from about 0.098 to 0.182.
                var speed = age < spermActivationDelay ? 0f : spermSwimSpeed * Mathf.Lerp(0.7f, 1.3f, s.Seed);
                // Sperm feel only 85 percent of the water plus their own swimming, so an active
                // sperm can make headway against the flow.
                var target = water * 0.85f + s.Dir * speed;
                s.V += (target - s.V) * turn;
                s.P += s.V * dt;
            }
        }

        private void StepPuffs(float dt)
        {
            // Puffs approach 60 percent of the local water speed with a 1.5 second time constant,
            // so milt haze lags behind the water more than eggs do.
            var k = 1f - Mathf.Exp(-dt / 1.5f);
            for (var i = 0; i < _puffs.Length; i++)
            {
                ref var p = ref _puffs[i];
                if (!p.Alive) continue;
                if (_time - p.Born >= p.Life) { p.Alive = false; continue; }
                var target = Water(p.P);
                p.V += (target * 0.6f - p.V) * k;
                p.P += p.V * dt;
            }
        }

        private void StepRings()
        {
            for (var i = 0; i < _rings.Length; i++)
                if (_rings[i].Alive && _time - _rings[i].Born >= ringSeconds)
                    _rings[i].Alive = false;
        }

        private void StepTracers(float dt)
        {
            for (var i = 0; i < _tracers.Length; i++)
            {
                ref var t = ref _tracers[i];
                // Tracers follow only the main flow, with its wakes, and none of the fine
                // turbulence; they jump straight to the water speed with no inertia.
                var v = _flow.Sample(t.P, _time, _wakes, _wakeCount);
                t.P += v * dt;
                var outside = Mathf.Abs(t.P.x) > tracerBox.x * 0.5f
                    || Mathf.Abs(t.P.y) > tracerBox.y * 0.5f
                    || Mathf.Abs(t.P.z) > tracerBox.z * 0.5f;
                // Leaving the box on any axis, or reaching the end of its life, sends a tracer to
                // a fresh random point inside the box.
                if (_time - t.Born >= t.Life || outside) RespawnTracer(ref t, stagger: false);
            }
        }

        private void RespawnTracer(ref Tracer t, bool stagger)
        {
            t.P = new Vector3(
                (Rand() - 0.5f) * tracerBox.x,
                (Rand() - 0.5f) * tracerBox.y,
                (Rand() - 0.5f) * tracerBox.z);
            t.Life = Mathf.Lerp(tracerLifeMin, tracerLifeMax, Rand());
            // When staggering, a random part of the life is treated as already spent, so a new
            // tracer can start anywhere in its fade cycle.
            t.Born = stagger ? _time - Rand() * t.Life : _time;
            t.Seed = Rand();
        }

        private void BuildEggGrid()
        {
            // Every bucket is emptied first, because buckets are rebuilt from scratch each
            // sub-step.
            for (var i = 0; i < GridSize; i++) _gridHead[i] = -1;
            for (var i = 0; i < _eggs.Length; i++)
            {
                // Only live, unfertilised eggs go into the grid, so sperm never steer toward an
                // egg that is already fertilised.
                if (!_eggs[i].Alive || _eggs[i].FertilisedAt >= 0f) continue;
                var cell = CellOf(_eggs[i].P);
                _gridNext[i] = _gridHead[cell];
                _gridHead[cell] = i;
            }
        }

        private int FindNearestEgg(Vector3 p, out float nearestSq)
        {
            // Starting from the square of the range makes the strict test below reject anything at
            // or beyond sensingRange.
            nearestSq = sensingRange * sensingRange;
            var best = -1;
            var cell = CellCoords(p);
            // Cells are sensingRange wide, so every egg within range lies in the 3x3x3 block
            // around the sperm's cell. Buckets shared through hash collisions only add candidates,
            // which the distance test then filters out.
            for (var dx = -1; dx <= 1; dx++)
            for (var dy = -1; dy <= 1; dy++)
            for (var dz = -1; dz <= 1; dz++)
            {
                var h = Hash(cell.x + dx, cell.y + dy, cell.z + dz);
                for (var i = _gridHead[h]; i >= 0; i = _gridNext[i])
                {
                    // An egg fertilised earlier in the same sub-step is still linked in the grid,
                    // so this check stops a second sperm from fertilising it again.
                    if (_eggs[i].FertilisedAt >= 0f) continue;
                    var d = (_eggs[i].P - p).sqrMagnitude;
                    if (d >= nearestSq) continue;
                    nearestSq = d;
                    best = i;
                }
            }
            return best;
        }

        private void Fertilise(int egg)
        {
            // Marks the egg and spawns a ring at its current position. The ring pool wraps like
            // the others, so a burst of fertilisations larger than ringCapacity overwrites the
            // oldest rings.
            _eggs[egg].FertilisedAt = _time;
            EggsFertilised++;
            ref var ring = ref _rings[_ringNext];
            _ringNext = (_ringNext + 1) % _rings.Length;
            ring.P = _eggs[egg].P;
            ring.Born = _time;
            ring.Alive = true;
        }

        /// <summary>
        /// FloorToInt keeps cells consistent across zero: x = -0.05 with a range of 0.1 falls in
        /// cell -1, not cell 0.
        /// </summary>
        private Vector3Int CellCoords(Vector3 p)
        {
            return new Vector3Int(
                Mathf.FloorToInt(p.x / sensingRange),
                Mathf.FloorToInt(p.y / sensingRange),
                Mathf.FloorToInt(p.z / sensingRange));
        }

        private int CellOf(Vector3 p)
        {
            var c = CellCoords(p);
            return Hash(c.x, c.y, c.z);
        }

        private static int Hash(int x, int y, int z)
        {
            // The multiplications are allowed to wrap, and masking with 2047 keeps the result in 0
            // to 2047 even when the XOR is negative.
            unchecked { return (x * 73856093 ^ y * 19349663 ^ z * 83492791) & (GridSize - 1); }
        }

        private void Draw()
        {
            DrawEggs();
            DrawSperm();
            DrawPuffs();
            DrawRings();
            DrawTracers();
        }

        private void DrawEggs()
        {
            eggLayer.Begin();
            for (var i = 0; i < _eggs.Length; i++)
            {
                ref var e = ref _eggs[i];
                if (!e.Alive) continue;
                // Swell eases from 0 to 1 over swellSeconds after fertilisation and drives both
                // the colour shift and the size growth.
                var swell = e.FertilisedAt < 0f ? 0f : Smooth01((_time - e.FertilisedAt) / swellSeconds);
                // This fades the egg in over its first 0.15 seconds after release.
                var deflate = Smooth01((_time - e.Born) / 0.15f);
                var col = Color.Lerp(Color.Lerp(eggColourA, eggColourB, e.Seed), fertilisedEggColour, swell);
                col.a *= deflate;
                // Each egg keeps a fixed size factor between 0.85 and 1.15 from its seed, and
                // fertilisation enlarges it by up to swellAmount. With the defaults, a factor of 1
                // and full swell give 0.016 * 1.4 = 0.0224.
                var size = eggDiameter * (0.85f + 0.30f * Hash01(e.Seed * 7.1f)) * (1f + swellAmount * swell);
                eggLayer.TryAdd(e.P, Vector3.zero, size, col, Hash01(e.Seed * 3.3f) * 360f);
            }
            eggLayer.Flush();
        }

        private void DrawSperm()
        {
            spermLayer.Begin();
            for (var i = 0; i < _sperm.Length; i++)
            {
                ref var s = ref _sperm[i];
                if (!s.Alive) continue;
                var age = _time - s.Born;
                // Sperm fade in over 0.1 seconds and fade out over the last 1.5 seconds of their
                // life. The velocity handed to the particle comes from the simulation.
                var fade = Smooth01(age / 0.1f) * Smooth01((s.Life - age) / 1.5f);
                var col = spermColour;
                col.a *= fade;
                spermLayer.TryAdd(s.P, s.V, spermSize * Mathf.Lerp(0.8f, 1.2f, s.Seed), col, 0f);
            }
            spermLayer.Flush();
        }

        private void DrawPuffs()
        {
            hazeLayer.Begin();
            for (var i = 0; i < _puffs.Length; i++)
            {
                ref var p = ref _puffs[i];
                if (!p.Alive) continue;
                var frac = (_time - p.Born) / p.Life;
                var col = hazeColour;
                // Alpha rises over the first 12 percent of life and then falls as (1 - frac)^1.5.
                // At frac 0.5 this gives 1 * 0.35, so about a third of the haze colour's alpha.
                col.a *= Smooth01(frac / 0.12f) * Mathf.Pow(1f - frac, 1.5f);
                // The puff eases from its emitted size to 3.2 times that size over its life.
                hazeLayer.TryAdd(p.P, Vector3.zero, Mathf.Lerp(p.Size, p.Size * 3.2f, Smooth01(frac)), col);
            }
            hazeLayer.Flush();
        }

        private void DrawRings()
        {
            ringLayer.Begin();
            for (var i = 0; i < _rings.Length; i++)
            {
                ref var r = ref _rings[i];
                if (!r.Alive) continue;
                var frac = (_time - r.Born) / ringSeconds;
                var col = ringColour;
                col.a *= 1f - frac;
                // Alpha falls linearly while the size eases out from egg size to ringSize. Halfway
                // through, the ring is at 0.75 of that growth and half its alpha.
                ringLayer.TryAdd(r.P, Vector3.zero, Mathf.Lerp(eggDiameter, ringSize, 1f - (1f - frac) * (1f - frac)), col);
            }
            ringLayer.Flush();
        }

        private void DrawTracers()
        {
            tracerLayer.Begin();
            for (var i = 0; i < _tracers.Length; i++)
            {
                ref var t = ref _tracers[i];
                var frac = Mathf.Clamp01((_time - t.Born) / t.Life);
                var col = tracerColour;
                // Sine of the life fraction makes a tracer invisible at birth and at death, so
                // respawns do not pop.
                col.a = tracerAlpha * Mathf.Sin(frac * Mathf.PI);
                // The streak is the flow velocity times tracerStreak seconds, clamped to
                // tracerMaxStreak. For example, a speed of 0.5 gives 0.8, which is cut down to
                // 0.2.
                var v = Vector3.ClampMagnitude(_flow.Sample(t.P, _time, _wakes, _wakeCount) * tracerStreak, tracerMaxStreak);
                tracerLayer.TryAdd(t.P, v, tracerSize * Mathf.Lerp(0.7f, 1.3f, t.Seed), col);
            }
            tracerLayer.Flush();
        }

        /// <summary>
        /// The main flow plus the fine eddies; the fine field is sampled without the fish wakes.
        /// </summary>
        private Vector3 Water(Vector3 p) => _flow.Sample(p, _time, _wakes, _wakeCount) + _fine.Sample(p, _time);

        private float Rand() => (float)_rng.NextDouble();

        private Vector3 RandomUnit()
        {
            // Drawing z evenly in [-1, 1] and the angle evenly gives directions spread evenly over
            // the unit sphere.
            var z = Rand() * 2f - 1f;
            var a = Rand() * Mathf.PI * 2f;
            var r = Mathf.Sqrt(1f - z * z);
            return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
        }

        private Vector3 Cone(Vector3 axis, float halfAngle)
        {
            // Drawing z evenly between cos(halfAngle) and 1 spreads directions evenly over the
            // spherical cap around the axis.
            axis = axis.sqrMagnitude < 1e-6f ? Vector3.back : axis.normalized;
            var cos = Mathf.Cos(halfAngle * Mathf.Deg2Rad);
            var z = Mathf.Lerp(1f, cos, Rand());
            var s = Mathf.Sqrt(1f - z * z);
            var a = Rand() * Mathf.PI * 2f;
            // The helper axis is switched when the axis is nearly vertical, so the cross product
            // never collapses to zero.
            var helper = Mathf.Abs(axis.y) < 0.9f ? Vector3.up : Vector3.right;
            var u = Vector3.Cross(axis, helper).normalized;
            var v = Vector3.Cross(axis, u);
            return axis * z + (u * Mathf.Cos(a) + v * Mathf.Sin(a)) * s;
        }

        private static float Smooth01(float x)
        {
            x = Mathf.Clamp01(x);
            // Smoothstep on the clamped input, so it returns 0 below 0 and 1 above 1, with zero
            // slope at both ends.
            return x * x * (3f - 2f * x);
        }

        private static float Hash01(float x)
        {
            // Gives a repeatable value in [0, 1) from a seed by keeping the fractional part of a
            // scaled sine.
            var v = Mathf.Sin(x * 12.9898f) * 43758.5453f;
            return v - Mathf.Floor(v);
        }

        /// <summary>
        /// FertilisedAt is -1 until fertilisation. Eggs have no lifetime of their own and stay
        /// alive until their slot is overwritten by a new release.
        /// </summary>
        private struct Egg
        {
            public Vector3 P;
            public Vector3 V;
            public float Born;
            public float FertilisedAt;
            public float Seed;
            /// <summary>
            /// Index of the fish whose frame carries this release, or -1 for a free release.
            /// </summary>
            public int Anchor;
            public bool Alive;
        }

        private struct Puff
        {
            public Vector3 P;
            public Vector3 V;
            public float Born;
            public float Life;
            public float Size;
            public int Anchor;
            public bool Alive;
        }

        private struct Ring
        {
            public Vector3 P;
            public float Born;
            public bool Alive;
        }

        private struct Sperm
        {
            public Vector3 P;
            public Vector3 V;
            public Vector3 Dir;
            public float Born;
            public float Life;
            public float Seed;
            public int Anchor;
            public bool Alive;
        }

        /// <summary>
        /// Tracers have no Alive flag: every slot is always in use and is respawned instead of
        /// dying.
        /// </summary>
        private struct Tracer
        {
            public Vector3 P;
            public float Born;
            public float Life;
            public float Seed;
        }
    }

    // Drives a ParticleSystem "manually", only through SetParticles.
    //
    // Prepare sets the system to:
    //   simulationSpace = Local
    //   scalingMode     = Hierarchy
    // and turns off its own emission, so the buffer written here is all it shows.
    [Serializable]
    public sealed class ManualParticleLayer
    {
        [SerializeField] private ParticleSystem system;

        /// <summary>
        /// Reused across frames; _count marks how much of it Flush hands over.
        /// </summary>
        private ParticleSystem.Particle[] _buffer = Array.Empty<ParticleSystem.Particle>();
        private int _count;

        public bool IsAssigned => system != null;

        /// <summary>
        /// Does nothing when no system is assigned, and the other calls also do nothing without
        /// one. A capacity of 0 still gets a one-slot buffer, so TryAdd and Flush work on an empty
        /// layer.
        /// </summary>
        public void Prepare(int capacity)
        {
            if (system == null) return;
            _buffer = new ParticleSystem.Particle[Mathf.Max(capacity, 1)];
            _count = 0;
            var main = system.main;
            // Raised if needed but never lowered, so a smaller capacity later keeps the larger
            // limit.
            main.maxParticles = Mathf.Max(main.maxParticles, capacity);
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.playOnAwake = false;
            var emission = system.emission;
            emission.enabled = false;
        }

        /// <summary>Start a new frame of particles. TryAdd then writes into the buffer.</summary>
        public void Begin() => _count = 0;

        public bool TryAdd(Vector3 position, Vector3 velocity, float size, Color color, float rotationDegrees = 0f)
        {
            // Once the buffer is full, further particles this frame are dropped and the call
            // returns false.
            if (_count >= _buffer.Length) return false;
            ref var p = ref _buffer[_count++];
            p.position = position;
            p.velocity = velocity;
            p.startSize = size;
            p.startColor = color;
            p.rotation = rotationDegrees;
            // A long lifetime keeps the system from expiring particles between two SetParticles
            // calls.
            p.startLifetime = 1000f;
            p.remainingLifetime = 1000f;
            return true;
        }

        public void Flush()
        {
            if (system == null) return;
            // Replaces all the system's particles with the first _count entries of the buffer.
            system.SetParticles(_buffer, _count);
        }

        public void Play()
        {
            if (system != null) system.Play();
        }

        public void Clear()
        {
            _count = 0;
            // Only the drawn particles and the pending count are cleared; a later Flush or Draw
            // fills the system again.
            if (system != null) system.Clear();
        }
    }
}
