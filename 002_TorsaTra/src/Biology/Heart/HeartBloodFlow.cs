using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

namespace Biology.Heart
{
    /// <summary>
    /// Drives a cloud of small coloured cells around the heart's blood circuits, and
    /// makes their speed follow the cardiac cycle.
    ///
    /// Each BloodRoute is built from path-marker objects: a number of inlet branches
    /// (veins), one trunk threaded through the atrium and ventricle, and a number of
    /// outlet branches (arteries). Three gates sit on the trunk: the AV valve, the
    /// ventricular fill limit and the semilunar valve. While a valve is closed, the
    /// cells behind it queue up in front of it.
    ///
    /// Cells are one particle each (simulationSpace = World), driven manually: the
    /// emission module is disabled and the particle array is written with
    /// ParticleSystem.SetParticles every LateUpdate.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class HeartBloodFlow : MonoBehaviour
    {
        [Header("Wiring")]
        [Tooltip("Clock to follow. Left empty, it is taken from this GameObject.")]
        [SerializeField] private CardiacCycleDriver cycle;

        [Tooltip("Particle system that draws the cells. It is driven manually: emission is unused.")]
        [SerializeField] private ParticleSystem cellParticles;

        [Tooltip("Optional second particle system fed the same cells, using a material that only draws where opaque geometry hides them, so blood stays faintly visible inside the vessel walls.")]
        [SerializeField] private ParticleSystem occludedParticles;

        [SerializeField] private BloodRoute[] routes = Array.Empty<BloodRoute>();

        [Header("Cells")]
        [SerializeField, Min(0.005f)] private float cellSize = 0.034f;

        [Tooltip("Closest two cells may get along a path, so chambers visibly fill rather than overlap.")]
        [SerializeField, Min(0.005f)] private float cellSpacing = 0.036f;

        [Tooltip("Upper limit on how far cells wander off the centre line inside vessels. The lumen radius of each waypoint (its Scale X) can only shrink this.")]
        [SerializeField, Range(0f, 0.1f)] private float vesselSpread = 0.012f;

        [Tooltip("Upper limit on how far cells wander off the centre line inside the atria and ventricles. The lumen radius of each waypoint (its Scale X) can only shrink this.")]
        [SerializeField, Range(0f, 0.15f)] private float chamberSpread = 0.045f;

        [Header("Lumen bounds")]
        [Tooltip("Lumen radius used by waypoints whose Scale X is left at 1 (unset).")]
        [SerializeField, Min(0.005f)] private float defaultLumenRadius = 0.05f;

        [Tooltip("Largest a cell's radius may be, as a fraction of the lumen radius. Keeps cells visibly inside narrow vessels instead of spilling through their walls.")]
        [SerializeField, Range(0.2f, 0.9f)] private float maxCellRadiusOfLumen = 0.5f;

        [Tooltip("Length of path, at each open end of a vein or artery, over which a cell fades in or out so it does not pop at the cut edge of the model. 0 turns the fade off.")]
        [SerializeField, Range(0f, 0.2f)] private float endFadeLength = 0.07f;

        [Header("Speeds (path units per second, at the reference beat)")]
        [Tooltip("The beat length the speeds below were tuned for. Speeds are scaled by this divided by the driver's beat duration, so changing the beat speeds the blood up or down with it.")]
        [SerializeField, Min(0.1f)] private float referenceBeatSeconds = 4.0f;

        [SerializeField, Min(0f)] private float veinSpeed           = 0.30f;
        [SerializeField, Min(0f)] private float atriumDrift         = 0.10f;
        [SerializeField, Min(0f)] private float atriumFillSpeed     = 0.55f;
        [SerializeField, Min(0f)] private float atriumKickSpeed     = 0.80f;
        [SerializeField, Min(0f)] private float ventricleFillSpeed  = 0.70f;
        [SerializeField, Min(0f)] private float ejectionBodySpeed   = 0.55f;
        [SerializeField, Min(0f)] private float ejectionOutletSpeed = 1.10f;
        [SerializeField, Min(0f)] private float arteryRunoffSpeed   = 0.28f;

        [Header("Start-up")]
        [Tooltip("Beats simulated off-screen when the section opens, so the first frame already shows a filled heart.")]
        [SerializeField, Range(1, 6)] private int prewarmBeats = 3;

        // Fixed simulation tick: small enough that closing valves reverse cleanly and
        // the visible flow rate tracks the cycle.
        private const float StepSeconds = 0.04f;
        // Gap kept between a cell and a closed valve.
        private const float GateMargin = 0.012f;
        // Distance over which the spread ramps between vessel and chamber.
        private const float RampLength = 0.05f;
        /// <summary>
        /// Tolerance for treating the front cell as having reached the far end of its outlet
        /// branch, so float rounding below the exact end still recycles it.
        /// </summary>
        private const float EndTolerance = 0.001f;

        /// <summary>
        /// One entry per route that passed validation in BuildRoute; skipped routes leave no gap,
        /// so indices here may not match the routes array.
        /// </summary>
        private RouteRuntime[] _runtime = Array.Empty<RouteRuntime>();
        /// <summary>
        /// Shared particle buffer sized to the total cell count; both particle systems are written
        /// from this same array.
        /// </summary>
        private ParticleSystem.Particle[] _particles = Array.Empty<ParticleSystem.Particle>();
        /// <summary>
        /// Simulation clock advanced only by Step; it drives the slow rotation of each cell's
        /// lateral offset.
        /// </summary>
        private float _time;
        private int _totalCells;
        private float _speedScale = 1f;

        // ------------------------------------------------------------------ lifecycle
        private void OnEnable()
        {
            // A failed restart disables the component so LateUpdate never runs against a missing
            // driver or particle system.
            if (!Restart())
            {
                enabled = false;
            }
        }

        private void OnDisable()
        {
            // Clears both particle systems and drops the runtime routes, so a later OnEnable
            // rebuilds from scratch.
            Release();
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            CardiacState state = cycle.State;
            Advance(dt, state);
        }

        // ------------------------------------------------------------------ public API
        /// <summary>
        /// Rebuilds the cells from the configured routes and the current cycle, discarding
        /// any previous flow. Returns false when the wiring is incomplete.
        /// </summary>
        public bool Restart()
        {
            Release();

            if (cycle == null)
            {
                cycle = GetComponent<CardiacCycleDriver>();
            }

            if (cycle == null)
            {
                LogX.Warning($"{nameof(HeartBloodFlow)} needs a {nameof(CardiacCycleDriver)} on the same GameObject.", this);
                return false;
            }

            if (cellParticles == null)
            {
                LogX.Warning($"{nameof(HeartBloodFlow)} has no cell {nameof(ParticleSystem)} assigned.", this);
                return false;
            }

            Build();
            if (_totalCells == 0)
            {
                return false;
            }

            // Pre-warm off-screen in equal steps so the first visible frame already
            // shows cells in the atrium, ventricle and both vessel runs.
            float span = prewarmBeats;
            // Tick count covering the prewarm span at the fixed step. Example: 3 beats of 4 s at
            // 0.04 s per tick gives 300 ticks.
            int ticks = Mathf.CeilToInt(span * cycle.BeatDuration / StepSeconds);
            for (int i = 0; i < ticks; i++)
            {
                // Runs the cycle clock from -span up to 0 in equal increments, so the last prewarm
                // tick lands on time 0.
                float time = (i + 1f) / ticks * span - span;
                const float dt = StepSeconds;
                // The fixed step is passed even though the sampled times advance by span / ticks;
                // each tick moves cells by a full StepSeconds.
                Step(dt, cycle.EvaluateAt(time));
            }

            WriteParticles();
            cellParticles.Play();
            if (occludedParticles != null)
            {
                occludedParticles.Play();
            }
            return true;
        }

        /// <summary>
        /// Removes all cells from the particle systems.
        /// </summary>
        public void Release()
        {
            if (cellParticles != null)
            {
                cellParticles.Clear();
            }

            if (occludedParticles != null)
            {
                occludedParticles.Clear();
            }

            _runtime = Array.Empty<RouteRuntime>();
            _totalCells = 0;
        }

        /// <summary>
        /// How many cells sit in each anatomical zone of a route, for tests.
        /// </summary>
        public RegionCount CountCells(int routeIndex)
        {
            RegionCount counts = default;
            // An out-of-range index returns all zero counts.
            if (routeIndex < 0 || routeIndex >= _runtime.Length)
            {
                return counts;
            }

            RouteRuntime route = _runtime[routeIndex];
            for (int i = 0; i < route.Cells.Length; i++)
            {
                float u = route.Cells[i].U;
                // Negative U means the cell is still on an inlet branch, so zone boundaries are
                // the three gate positions in order.
                if (u < 0f)
                {
                    counts.Veins++;
                }
                else if (u < route.AtrioventricularGate)
                {
                    counts.Atrium++;
                }
                else if (u < route.FillLimitGate)
                {
                    counts.VentricleInflow++;
                }
                else if (u < route.SemilunarGate)
                {
                    counts.VentricleOutflow++;
                }
                else
                {
                    counts.Artery++;
                }
            }

            return counts;
        }

        /// <summary>
        /// Steps the simulation for <paramref name="deltaTime"/> and rewrites the
        /// particle system. Called once per LateUpdate; public for tests.
        /// </summary>
        public void Advance(float deltaTime, in CardiacState state)
        {
            if (_totalCells == 0)
            {
                return;
            }

            // Caps a single frame's catch-up at 0.25 s, so a long hitch cannot push cells through
            // many beats in one frame.
            float remaining = Mathf.Min(deltaTime, 0.25f);
            // Splits the frame into sub-steps no longer than StepSeconds. Example: 0.1 s becomes
            // 0.04, 0.04 and 0.02.
            while (remaining > 1e-5f)
            {
                float step = Mathf.Min(remaining, StepSeconds);
                Step(step, state);
                remaining -= step;
            }

            WriteParticles();
        }

        // ------------------------------------------------------------------ build
        private void Build()
        {
            var built = new List<RouteRuntime>(routes.Length);
            for (int r = 0; r < routes.Length; r++)
            {
                RouteRuntime route = BuildRoute(routes[r]);
                if (route != null)
                {
                    built.Add(route);
                }
            }

            _runtime = built.ToArray();

            _totalCells = 0;
            for (int r = 0; r < _runtime.Length; r++)
            {
                _totalCells += _runtime[r].Cells.Length;
            }

            // Reallocated on every build because the cell total can change with the routes.
            _particles = new ParticleSystem.Particle[_totalCells];
            PrepareForManualDrive(cellParticles);
            if (occludedParticles != null)
            {
                PrepareForManualDrive(occludedParticles);
            }
        }

        /// <summary>
        /// Configures a particle system for use with one shared particle array: manual
        /// emission only, and room for every cell of the shared array.
        /// </summary>
        /// <param name="system">The system to configure.</param>
        private void PrepareForManualDrive(ParticleSystem system)
        {
            ParticleSystem.MainModule main = system.main;
            // Never lowers an existing particle limit, only raises it to fit every cell.
            main.maxParticles = Mathf.Max(main.maxParticles, _totalCells);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.playOnAwake = false;

            ParticleSystem.EmissionModule emission = system.emission;
            // With emission off, SetParticles is the only source of particles.
            emission.enabled = false;
        }

        private RouteRuntime BuildRoute(BloodRoute route)
        {
            // Every route needs at least one inlet and one outlet, since cells index them by
            // modulo and AverageLength divides by their count.
            if (route.Trunk == null || route.Inlets.Length == 0 || route.Outlets.Length == 0
                || route.AtrioventricularValve == null || route.VentricularFillLimit == null || route.SemilunarValve == null)
            {
                LogX.Warning($"Blood route '{route.Label}' is incomplete (needs inlets, trunk, outlets and all three valve markers) and was skipped.", this);
                return null;
            }

            FlowSpline trunk = FlowSpline.Bake(route.Trunk, transform, defaultLumenRadius);
            FlowSpline[] inlets = BakeAll(route.Inlets);
            FlowSpline[] outlets = BakeAll(route.Outlets);

            if (trunk == null || inlets == null || outlets == null)
            {
                LogX.Warning($"Blood route '{route.Label}' has a path with fewer than two waypoints and was skipped.", this);
                return null;
            }

            // Valve markers are reduced to arc-length positions on the trunk, in this component's
            // local space.
            float atrioventricularGate = trunk.Project(transform.InverseTransformPoint(route.AtrioventricularValve.position));
            float fillLimitGate        = trunk.Project(transform.InverseTransformPoint(route.VentricularFillLimit.position));
            float semilunarGate        = trunk.Project(transform.InverseTransformPoint(route.SemilunarValve.position));

            // A strict order is required; equal or reversed gates would make the zone tests in
            // SpeedAt and CountCells overlap.
            if (!(atrioventricularGate < fillLimitGate && fillLimitGate < semilunarGate))
            {
                LogX.Warning(
                    $"Blood route '{route.Label}': valve markers must run AV valve -> fill limit -> " +
                    $"semilunar valve along the trunk (got {atrioventricularGate:F2}, " +
                    $"{fillLimitGate:F2}, {semilunarGate:F2}). Route skipped.",
                    this);
                return null;
            }

            var runtime = new RouteRuntime
            {
                Color = route.Color,
                Trunk = trunk,
                Inlets = inlets,
                Outlets = outlets,
                TrunkLength = trunk.Length,
                InletLength = AverageLength(inlets),
                OutletLength = AverageLength(outlets),
                AtrioventricularGate = atrioventricularGate,
                FillLimitGate = fillLimitGate,
                SemilunarGate = semilunarGate,
                Cells = new Cell[route.CellCount]
            };

            // Spread the cells evenly over the whole route, front cell at the far end
            // of the outlet branches and the rest packed back through the inlet branches.
            float period = runtime.InletLength + runtime.TrunkLength + runtime.OutletLength;
            // Cell 0 starts at the outlet end and each following cell sits one period/count
            // further back. Example: with period 3 and 30 cells, cells are 0.1 apart and the last
            // one sits 0.1 short of the inlet start.
            for (int i = 0; i < runtime.Cells.Length; i++)
            {
                runtime.Cells[i] = new Cell
                {
                    U = runtime.TrunkLength + runtime.OutletLength - i * period / runtime.Cells.Length,
                    Inlet = i % inlets.Length,
                    Outlet = i % outlets.Length,
                    Seed = Hash01(i * 12.9898f + route.Label.Length * 78.233f)
                };
            }

            return runtime;
        }

        private FlowSpline[] BakeAll(Transform[] roots)
        {
            var splines = new FlowSpline[roots.Length];
            for (int i = 0; i < roots.Length; i++)
            {
                splines[i] = FlowSpline.Bake(roots[i], transform, defaultLumenRadius);
                if (splines[i] == null)
                {
                    return null;
                }
            }

            return splines;
        }

        private static float AverageLength(FlowSpline[] splines)
        {
            float total = 0f;
            for (int i = 0; i < splines.Length; i++)
            {
                total += splines[i].Length;
            }

            // Cells move in average-length units on the branches; WriteCell rescales that to each
            // branch's real length.
            return total / splines.Length;
        }

        // ------------------------------------------------------------------ simulation
        private void Step(float dt, in CardiacState state)
        {
            _time += dt;
            // Speeds were tuned against the reference beat length: scaling by the ratio
            // speeds the circulation up or down with the driver's beat.
            _speedScale = referenceBeatSeconds / Mathf.Max(cycle.BeatDuration, 0.1f);
            for (int r = 0; r < _runtime.Length; r++)
            {
                StepRoute(_runtime[r], dt, state);
            }
        }

        private void StepRoute(RouteRuntime route, float dt, in CardiacState state)
        {
            Cell[] cells = route.Cells;
            int n = cells.Length;
            // Cells stop at the far end of the outlet branches; only RecycleFront moves them back
            // to the inlet.
            float loopLength = route.TrunkLength + route.OutletLength;
            bool avOpen = state.AtrioventricularOpen < 0.5f;
            bool semilunarOpen = state.SemilunarOpen < 0.5f;

            // Front-to-back limits, so closing valves compress the queue behind them
            // while each cell keeps its distance from the one ahead.
            float leaderLimit = loopLength;
            // Walks from Head, the cell furthest along, backward through the ring, so each cell's
            // limit comes from the one just moved ahead of it.
            for (int k = 0; k < n; k++)
            {
                int idx = (route.Head + k) % n;
                float u = cells[idx].U;
                // The front cell is limited only by the loop end; every other cell stays at least
                // cellSpacing behind its leader.
                float limit = (k == 0) ? loopLength : (leaderLimit - cellSpacing);

                if (u < route.AtrioventricularGate && avOpen)
                {
                    limit = Mathf.Min(limit, route.AtrioventricularGate - GateMargin);
                }
                if (u < route.FillLimitGate && semilunarOpen)
                {
                    limit = Mathf.Min(limit, route.FillLimitGate - GateMargin);
                }

                if (u < route.SemilunarGate && semilunarOpen)
                {
                    limit = Mathf.Min(limit, route.SemilunarGate - GateMargin);
                }

                float v = SpeedAt(route, u, state) * _speedScale;
                // The outer Max means a limit behind the cell never moves it backward; a cell only
                // ever advances or holds.
                cells[idx].U = Mathf.Max(u, Mathf.Min(u + v * dt, limit));
                leaderLimit = cells[idx].U;
            }

            RecycleFront(route);
        }

        private void RecycleFront(RouteRuntime route)
        {
            Cell[] cells = route.Cells;
            int n = cells.Length;
            float top = route.TrunkLength + route.OutletLength;
            // Only the single front cell can recycle per step, so at most one cell re-enters each
            // tick.
            ref Cell front = ref cells[route.Head];

            if (front.U < top - EndTolerance)
            {
                return;
            }

            // The front cell re-enters at the start of an inlet branch once there is
            // room behind the last cell.
            float entryPoint = -route.InletLength;
            // Waits until the last cell has moved at least cellSpacing past the inlet start, so a
            // re-entering cell never lands on top of it.
            if (cells[(route.Head + n - 1) % n].U < entryPoint + cellSpacing)
            {
                return;
            }

            front.U = entryPoint;
            route.SpawnCounter++;
            // Inlet cycles every spawn, while outlet advances once per full round of inlets, so
            // over time every inlet and outlet pairing occurs.
            front.Inlet = route.SpawnCounter % route.Inlets.Length;
            front.Outlet = (route.SpawnCounter / route.Inlets.Length) % route.Outlets.Length;
            // The next cell in the ring becomes the front, which keeps the ring ordered front to
            // back.
            route.Head = (route.Head + 1) % n;
        }

        private float SpeedAt(RouteRuntime route, float u, in CardiacState state)
        {
            if (u < 0f)
            {
                // Vein flow is constant and does not depend on the cycle.
                return veinSpeed;
            }

            if (u < route.AtrioventricularGate)
            {
                return atriumDrift
                       + state.AtrioventricularOpen * atriumFillSpeed * state.VentricularFilling
                       + atriumKickSpeed * state.AtrialContraction;
            }

            if (u < route.FillLimitGate)
            {
                return ventricleFillSpeed * state.AtrioventricularOpen
                           * (state.VentricularFilling + 0.6f * state.AtrialContraction)
                       + ejectionBodySpeed * state.VentricularEjection;
            }

            if (u < route.SemilunarGate)
            {
                return ejectionOutletSpeed * state.VentricularEjection;
            }

            // Blood past the semilunar gate never slows below the runoff speed, even between
            // beats.
            return Mathf.Max(arteryRunoffSpeed, ejectionOutletSpeed * state.VentricularEjection);
        }

        // ------------------------------------------------------------------ rendering
        private void WriteParticles()
        {
            int p = 0;
            for (int r = 0; r < _runtime.Length; r++)
            {
                RouteRuntime route = _runtime[r];
                for (int i = 0; i < route.Cells.Length; i++)
                {
                    // Particle order follows route order, then each route's cell array, not the
                    // ring order from Head.
                    WriteCell(route, route.Cells[i], ref _particles[p++]);
                }
            }

            cellParticles.SetParticles(_particles, _totalCells);
            if (occludedParticles != null)
            {
                occludedParticles.SetParticles(_particles, _totalCells);
            }
        }

        private void WriteCell(RouteRuntime route, in Cell cell, ref ParticleSystem.Particle particle)
        {
            // Sample the spline the cell is currently on.
            Vector3 position;
            Vector3 tangent;
            float radius;
            float u = cell.U;
            float top = route.TrunkLength + route.OutletLength;

            if (u < 0f)
            {
                FlowSpline spline = route.Inlets[cell.Inlet];
                // Maps the cell's average-length position onto the chosen branch's real length.
                // Example: u = -InletLength/2 samples the midpoint of whichever inlet branch it
                // uses.
                spline.Sample((u + route.InletLength) / route.InletLength * spline.Length, out position, out tangent, out radius);
            }
            else if (u > route.TrunkLength)
            {
                FlowSpline spline = route.Outlets[cell.Outlet];
                spline.Sample((u - route.TrunkLength) / route.OutletLength * spline.Length, out position, out tangent, out radius);
            }
            else
            {
                route.Trunk.Sample(u, out position, out tangent, out radius);
            }

            float sizeJitter = 0.85f + 0.3f * Hash01(cell.Seed * 3.7f);
            // Cell radius is capped at a fraction of the lumen radius, so narrow vessels get
            // smaller cells.
            float size = Mathf.Min(cellSize * 0.5f * sizeJitter, radius * maxCellRadiusOfLumen);
            float lateralLimit = Mathf.Max(0f, radius - size);
            // Spread is further held to 85% of the room left between the cell edge and the wall.
            float spread = Mathf.Min(Mathf.Lerp(vesselSpread, chamberSpread, ChamberWeight(route, u)), lateralLimit * 0.85f);
            Vector3 world = transform.TransformPoint(position + Offset(cell.Seed, tangent, spread));

            float fade = 1f;
            if (endFadeLength > 1e-4f)
            {
                // Fades in over endFadeLength after the inlet start and out over the same length
                // before the outlet end; both are 1 in between.
                fade = Smooth01((u + route.InletLength) / endFadeLength)
                       * Smooth01((top - u) / endFadeLength);
            }

            // A touch of per-cell brightness variation keeps the cloud from reading as
            // one flat block once it is small.
            float brightness = 0.92f + 0.16f * Hash01(cell.Seed * 91.7f);
            Color cellColor = route.Color * brightness;
            cellColor.a = fade;

            particle.position = world;
            // Faded cells also shrink to 60% of full size at zero fade.
            particle.startSize = size * 2f * (0.6f + 0.4f * fade);
            particle.startColor = cellColor;
            particle.rotation = Hash01(cell.Seed * 17.1f) * 360f;
            // Long lifetimes keep the particle system from expiring cells between writes.
            particle.startLifetime = 1000f;
            particle.remainingLifetime = 1000f;
        }

        // 0 = vessel, 1 = chamber. Ramps up past the start of the trunk and down again
        // before the fill-limit gate.
        private static float ChamberWeight(RouteRuntime route, float u)
        {
            // Both smoothsteps saturate after RampLength, so chambers get full spread only between
            // 0.05 past the trunk start and 0.05 before the fill-limit gate.
            return Smooth01(u / RampLength) * Smooth01((route.FillLimitGate - u) / RampLength);
        }

        private Vector3 Offset(float seed, Vector3 tangent, float spread)
        {
            Vector3 a = Vector3.Cross(tangent, Vector3.up);
            // When the tangent is nearly vertical, its cross with up degenerates, so right is used
            // instead to keep a usable perpendicular.
            if (a.sqrMagnitude < 1e-4f)
            {
                a = Vector3.Cross(tangent, Vector3.right);
            }

            a.Normalize();
            Vector3 b = Vector3.Cross(tangent, a);
            float drift = (Hash01(seed * 5.3f) - 0.5f) * 1.2f;
            // Each cell circles the centre line at its own slow rate between -0.6 and 0.6 rad/s,
            // with a seed-based starting angle.
            float angle = seed * Mathf.PI * 2f + _time * drift;
            // Square root of a uniform value spreads cells evenly over the disc area instead of
            // bunching them at the centre.
            float radius = Mathf.Sqrt(Hash01(seed * 7.31f)) * spread;
            return (a * Mathf.Cos(angle) + b * Mathf.Sin(angle)) * radius;
        }

        private static float Smooth01(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        private static float Hash01(float x)
        {
            // Sine-based hash: deterministic per input and returns a value in [0, 1).
            float v = Mathf.Sin(x * 12.9898f) * 43758.5453f;
            return v - Mathf.Floor(v);
        }

        // ------------------------------------------------------------------ runtime state
        private sealed class RouteRuntime
        {
            public Color Color;
            public FlowSpline Trunk;
            public FlowSpline[] Inlets;
            public FlowSpline[] Outlets;
            public float TrunkLength;
            public float InletLength;
            public float OutletLength;
            public float AtrioventricularGate;
            public float FillLimitGate;
            public float SemilunarGate;
            public Cell[] Cells;
            /// <summary>
            /// Index of the cell furthest along; cells after it in ring order are progressively
            /// further back.
            /// </summary>
            public int Head;
            /// <summary>
            /// Counts re-entries only; it selects the branches each recycled cell takes.
            /// </summary>
            public int SpawnCounter;
        }

        private struct Cell
        {
            // Arc-length position along the circuit: 0 at the vein end of the trunk,
            // negative down an inlet branch, above the trunk length down an outlet branch.
            public float U;
            public int Inlet;
            public int Outlet;
            public float Seed;
        }

        /// <summary>Cell counts per anatomical zone of one route, for tests and debugging.</summary>
        public struct RegionCount
        {
            /// <summary>Cells still down an inlet branch, not yet in the atrium.</summary>
            public int Veins;

            /// <summary>Cells on the trunk before the AV gate.</summary>
            public int Atrium;

            /// <summary>Cells between the AV gate and the ventricular fill limit.</summary>
            public int VentricleInflow;

            /// <summary>Cells between the ventricular fill limit and the semilunar gate.</summary>
            public int VentricleOutflow;

            /// <summary>Cells past the semilunar gate.</summary>
            public int Artery;
        }
    }
}
