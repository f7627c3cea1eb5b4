// Stand-in for UnityEngine (particle system module): ParticleSystem, its modules and ParticleSystemRenderer.
// Module setters store their values on the system; Play/Stop/Pause/Clear keep the state; Emit adds particles at
// their start values to a real list that GetParticles/SetParticles read and write. Nothing moves, ages or is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12 }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            private float _min, _multiplier;
            private AnimationCurve _curve;
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; _min = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; _multiplier = multiplier; _curve = curve; }
            public float Evaluate(float time) => Evaluate(time, 1f);
            /// <summary>
            /// TwoCurves mode is read here the same as Curve mode: one curve times the multiplier,
            /// with lerpFactor unused. Unity instead interpolates between its minimum and maximum
            /// curves by lerpFactor.
            /// </summary>
            public float Evaluate(float time, float lerpFactor) => mode switch
            {
                ParticleSystemCurveMode.Constant => constantMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(_min, constantMax, lerpFactor),
                _ => _curve != null ? _curve.Evaluate(time) * _multiplier : _multiplier,
            };
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            private Gradient _gradient;
            public Color color { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { _gradient = gradient; color = gradient.Evaluate(0f); }
            internal Color Evaluate(float time) => _gradient != null ? _gradient.Evaluate(time) : color;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public Burst(float time, short minCount, short maxCount) : this() { this.time = time; count = new MinMaxCurve(minCount, maxCount); }
            public Burst(float time, float count) : this() { this.time = time; this.count = new MinMaxCurve(count); }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public uint randomSeed { get; set; }
        }

        // Module values live in value-type fields so that Instantiate's copy of a system gets its own.
        internal struct MainValues
        {
            public float duration; public bool loop, prewarm, playOnAwake;
            public MinMaxCurve startDelay, startLifetime, startSpeed, startSize, startRotation, gravityModifier;
            public MinMaxGradient startColor; public int maxParticles;
            public ParticleSystemSimulationSpace simulationSpace; public ParticleSystemScalingMode scalingMode;
            public ParticleSystemStopAction stopAction; public ParticleSystemCullingMode cullingMode;
        }
        internal struct EmissionValues { public bool enabled; public MinMaxCurve rateOverTime, rateOverDistance; public Burst[] bursts; }
        internal struct ShapeValues { public bool enabled; public ParticleSystemShapeType shapeType; public float radius, angle; public Vector3 position, rotation, scale; }
        internal struct OverLifetimeValues { public bool enabled; public MinMaxCurve size; public MinMaxGradient color; }
        internal MainValues mainValues = new MainValues
        {
            duration = 5f, loop = true, playOnAwake = true, startDelay = 0f, startLifetime = 5f, startSpeed = 5f,
            startSize = 1f, startRotation = 0f, gravityModifier = 0f, startColor = Color.white, maxParticles = 1000,
        };
        internal EmissionValues emissionValues = new EmissionValues { enabled = true, rateOverTime = 10f, rateOverDistance = 0f, bursts = new Burst[0] };
        internal ShapeValues shapeValues = new ShapeValues { enabled = true, shapeType = ParticleSystemShapeType.Cone, radius = 1f, angle = 25f, scale = Vector3.one };
        internal OverLifetimeValues sizeValues = new OverLifetimeValues { size = 1f }, colorValues = new OverLifetimeValues { color = Color.white };
        internal bool noiseEnabled, trailsEnabled, velocityEnabled, forcesEnabled, inheritEnabled;

        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration { get => _ps.mainValues.duration; set => _ps.mainValues.duration = value; }
            public bool loop { get => _ps.mainValues.loop; set => _ps.mainValues.loop = value; }
            public bool prewarm { get => _ps.mainValues.prewarm; set => _ps.mainValues.prewarm = value; }
            public bool playOnAwake { get => _ps.mainValues.playOnAwake; set => _ps.mainValues.playOnAwake = value; }
            public MinMaxCurve startDelay { get => _ps.mainValues.startDelay; set => _ps.mainValues.startDelay = value; }
            public MinMaxCurve startLifetime { get => _ps.mainValues.startLifetime; set => _ps.mainValues.startLifetime = value; }
            public MinMaxCurve startSpeed { get => _ps.mainValues.startSpeed; set => _ps.mainValues.startSpeed = value; }
            public MinMaxCurve startSize { get => _ps.mainValues.startSize; set => _ps.mainValues.startSize = value; }
            public MinMaxCurve startRotation { get => _ps.mainValues.startRotation; set => _ps.mainValues.startRotation = value; }
            public MinMaxCurve gravityModifier { get => _ps.mainValues.gravityModifier; set => _ps.mainValues.gravityModifier = value; }
            public MinMaxGradient startColor { get => _ps.mainValues.startColor; set => _ps.mainValues.startColor = value; }
            public int maxParticles { get => _ps.mainValues.maxParticles; set => _ps.mainValues.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => _ps.mainValues.simulationSpace; set => _ps.mainValues.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => _ps.mainValues.scalingMode; set => _ps.mainValues.scalingMode = value; }
            public ParticleSystemStopAction stopAction { get => _ps.mainValues.stopAction; set => _ps.mainValues.stopAction = value; }
            public ParticleSystemCullingMode cullingMode { get => _ps.mainValues.cullingMode; set => _ps.mainValues.cullingMode = value; }
        }
        public struct EmissionModule
        {
            private readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.emissionValues.enabled; set => _ps.emissionValues.enabled = value; }
            public MinMaxCurve rateOverTime { get => _ps.emissionValues.rateOverTime; set => _ps.emissionValues.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => _ps.emissionValues.rateOverTime.constantMax; set { var c = _ps.emissionValues.rateOverTime; c.constantMax = value; _ps.emissionValues.rateOverTime = c; } }
            public MinMaxCurve rateOverDistance { get => _ps.emissionValues.rateOverDistance; set => _ps.emissionValues.rateOverDistance = value; }
            public void SetBurst(int index, Burst burst) { if (index >= _ps.emissionValues.bursts.Length) Array.Resize(ref _ps.emissionValues.bursts, index + 1); _ps.emissionValues.bursts[index] = burst; }
            public Burst GetBurst(int index) => _ps.emissionValues.bursts[index];
        }
        public struct ShapeModule
        {
            private readonly ParticleSystem _ps;
            internal ShapeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.shapeValues.enabled; set => _ps.shapeValues.enabled = value; }
            public ParticleSystemShapeType shapeType { get => _ps.shapeValues.shapeType; set => _ps.shapeValues.shapeType = value; }
            public float radius { get => _ps.shapeValues.radius; set => _ps.shapeValues.radius = value; }
            public float angle { get => _ps.shapeValues.angle; set => _ps.shapeValues.angle = value; }
            public Vector3 position { get => _ps.shapeValues.position; set => _ps.shapeValues.position = value; }
            public Vector3 rotation { get => _ps.shapeValues.rotation; set => _ps.shapeValues.rotation = value; }
            public Vector3 scale { get => _ps.shapeValues.scale; set => _ps.shapeValues.scale = value; }
        }
        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem _ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.sizeValues.enabled; set => _ps.sizeValues.enabled = value; }
            public MinMaxCurve size { get => _ps.sizeValues.size; set => _ps.sizeValues.size = value; }
        }
        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem _ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.colorValues.enabled; set => _ps.colorValues.enabled = value; }
            public MinMaxGradient color { get => _ps.colorValues.color; set => _ps.colorValues.color = value; }
        }
        public struct NoiseModule
        {
            private readonly ParticleSystem _ps;
            internal NoiseModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.noiseEnabled; set => _ps.noiseEnabled = value; }
        }
        public struct TrailModule
        {
            private readonly ParticleSystem _ps;
            internal TrailModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.trailsEnabled; set => _ps.trailsEnabled = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem _ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.velocityEnabled; set => _ps.velocityEnabled = value; }
        }
        public struct ExternalForcesModule
        {
            private readonly ParticleSystem _ps;
            internal ExternalForcesModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.forcesEnabled; set => _ps.forcesEnabled = value; }
        }
        public struct InheritVelocityModule
        {
            private readonly ParticleSystem _ps;
            internal InheritVelocityModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.inheritEnabled; set => _ps.inheritEnabled = value; }
        }

        public MainModule main => new MainModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ExternalForcesModule externalForces => new ExternalForcesModule(this);
        public InheritVelocityModule inheritVelocity => new InheritVelocityModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public TrailModule trails => new TrailModule(this);

        // Not started yet: a system with playOnAwake counts as playing while its object is active, as in the player.
        private enum State { Unstarted, Playing, Paused, Stopped }
        private State _state;
        private List<Particle> _particles = new List<Particle>();
        private uint _seed = 1;
        private State Current => _state == State.Unstarted ? (mainValues.playOnAwake && gameObject.activeInHierarchy ? State.Playing : State.Stopped) : _state;
        public bool isPlaying => Current == State.Playing;
        public bool isPaused => Current == State.Paused;
        public int particleCount => _particles.Count;

        private IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        public void Play() => Play(true);
        /// <summary>
        /// Playing only sets the state: nothing emits by rate or burst in this stub, so
        /// particleCount grows only through Emit and SetParticles. In Unity, a playing system emits
        /// particles over time.
        /// </summary>
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) p._state = State.Playing; }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) p._state = State.Paused; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in Systems(withChildren))
            {
                // Particles kept by StopEmitting never age or die in this stub, so they stay until
                // Clear and stopAction never runs. Unity applies the stop action once the last
                // particle has died.
                p._state = State.Stopped;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p._particles.Clear();
            }
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var p in Systems(withChildren)) p._particles.Clear(); }

        // Each emitted particle starts at the system's origin (world or local space), moving along its forward axis.
        public void Emit(int count)
        {
            var rng = new System.Random((int)_seed++);
            bool world = mainValues.simulationSpace == ParticleSystemSimulationSpace.World;
            for (int i = 0; i < count && _particles.Count < mainValues.maxParticles; i++)
            {
                // The shape module and startRotation are not read, so every particle starts from
                // one point with rotation 0. Unity places and aims each emitted particle by its
                // shape module and applies startRotation.
                float r = (float)rng.NextDouble(), life = mainValues.startLifetime.Evaluate(0f, r);
                _particles.Add(new Particle
                {
                    position = world ? transform.position : Vector3.zero,
                    velocity = (world ? transform.forward : Vector3.forward) * mainValues.startSpeed.Evaluate(0f, r),
                    startColor = mainValues.startColor.Evaluate(0f),
                    startSize = mainValues.startSize.Evaluate(0f, r),
                    startLifetime = life, remainingLifetime = life, randomSeed = (uint)rng.Next(),
                });
            }
        }
        public int GetParticles(Particle[] particles) => GetParticles(particles, particles.Length);
        public int GetParticles(Particle[] particles, int size)
        {
            int n = Math.Min(Math.Min(size, particles.Length), _particles.Count);
            _particles.CopyTo(0, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);
        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) _particles.Add(particles[i]);
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public Mesh mesh { get; set; }
    }
}
