/*
 * Plays one-shot colored particle bursts from a static pool holding up to 16 instances, all
 * parented under one persistent root object. SpawnMagicPoof reuses a pooled instance or builds one
 * with CreateInstance, and Play then moves, tints and restarts it. When the particles finish, the
 * Callback stop action fires OnParticleSystemStopped, which deactivates the instance and either
 * returns it to the pool or destroys it if the pool is full. The shared material, size curve and
 * fade gradient are created on first use and cleared by ResetStatics at the start of each play
 * session.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _TALTANOR.Script.Chemistry.Module1
{
    /// <summary>
    /// Plays a single "poof" burst of atoms at a given world position, tinted with the new
    /// compound's color, then returns itself to an internal pool when the particles finish.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    [DisallowMultipleComponent]
    public sealed class MagicAtomVFX : MonoBehaviour
    {
        // ── Burst Settings ──
        private const float Duration = 1f;
        private const float LifeMin = 0.5f;
        private const float LifeMax = 1f;
        private const float SpeedMin = 1f;
        private const float SpeedMax = 3f;
        private const float SizeMin = 0.1f;
        private const float SizeMax = 0.25f;
        /// <summary>
        /// ParticleSystem.Burst takes short counts, so each burst emits a random number of
        /// particles between 20 and 30.
        /// </summary>
        private const short BurstMin = 20;
        private const short BurstMax = 30;
        private const float EmitterRadius = 0.05f;
        private const int MaxPoolSize = 16;

        /// <summary>
        /// Instances in use are not held here; they re-enter the stack only when their particles
        /// stop.
        /// </summary>
        private static readonly Stack<MagicAtomVFX> Pool = new Stack<MagicAtomVFX>(MaxPoolSize);
        private static Transform _root;
        private static Material _sharedMaterial;
        private static AnimationCurve _sizeCurve;
        private static Gradient _fadeGradient;

        // ── Public API ──

        /// <summary>
        /// Optional material override. Left null, a shared procedurally-created unlit material is used.
        /// </summary>
        public static Material MaterialOverride { get; set; }

        public static void SpawnMagicPoof(Vector3 position, Color magicColor)
        {
            MagicAtomVFX instance = null;
            // Destroyed instances can remain in the stack but compare equal to null under Unity's
            // overloaded equality, so they are popped and discarded until a live one turns up or
            // the stack is empty.
            while (Pool.Count > 0 && instance == null)
                instance = Pool.Pop();
            if (instance == null)
                instance = CreateInstance();

            instance.Play(position, magicColor);
        }

        /// <summary>
        /// Pre-creates pooled instances so the first bursts don't pay the allocation cost mid-animation.
        /// </summary>
        public static void Prewarm(int count)
        {
            // This stops at the pool cap. For example, Prewarm(20) on an empty pool creates 16
            // instances, and a count of zero or less creates none.
            for (int i = 0; i < count && Pool.Count < MaxPoolSize; i++)
            {
                MagicAtomVFX instance = CreateInstance();
                instance.gameObject.SetActive(false);
                Pool.Push(instance);
            }
        }

        // ── Lifecycle ──

        void Play(Vector3 position, Color magicColor)
        {
            transform.position = position;
            gameObject.SetActive(true);
            // Module structs write through to their particle system, so this retints the system.
            // The color applies only to newly emitted particles.
            _main.startColor = magicColor;
            // Clearing first removes any particles left over from an earlier use before the burst
            // replays.
            _ps.Clear(withChildren: false);
            _ps.Play(withChildren: false);
        }

        void OnParticleSystemStopped()
        {
            gameObject.SetActive(false);
            // This callback fires only because CreateInstance sets stopAction to Callback.
            if (Pool.Count < MaxPoolSize)
                Pool.Push(this);
            else
                Destroy(gameObject);
        }

        // ── Lazy Shared Resources (reset on domain reload) ──

        static Transform Root
        {
            get
            {
                if (_root == null)
                {
                    GameObject rootGO = new GameObject("[MagicAtomVFX Pool]");
                    // Keeps the root, and so every pooled child, alive across scene loads.
                    DontDestroyOnLoad(rootGO);
                    _root = rootGO.transform;
                }
                return _root;
            }
        }

        static Material SharedMaterial
        {
            get
            {
                if (MaterialOverride != null)
                    return MaterialOverride;
                if (_sharedMaterial != null)
                    return _sharedMaterial;

                // Shader.Find returns null for a shader it cannot find, so each ?? falls through
                // to the next candidate in order.
                _sharedMaterial = new Material(
                    Shader.Find("Universal Render Pipeline/Particles/Unlit")
                    ?? Shader.Find("Particles/Standard Unlit")
                    ?? Shader.Find("Sprites/Default"))
                {
                    name = "MagicAtomPoof_Shared",
                    hideFlags = HideFlags.HideAndDontSave
                };
                if (_sharedMaterial.HasProperty("_Color"))
                    _sharedMaterial.SetColor("_Color", Color.white); // tint comes from startColor
                return _sharedMaterial;
            }
        }

        static AnimationCurve SizeCurve =>
            _sizeCurve ?? (_sizeCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));

        static Gradient FadeGradient
        {
            get
            {
                if (_fadeGradient != null)
                    return _fadeGradient;
                _fadeGradient = new Gradient();
                // White color keys leave the startColor tint unchanged, and alpha fades linearly
                // from 1 to 0 over each particle's life.
                _fadeGradient.SetKeys(
                    new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                    new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                return _fadeGradient;
            }
        }

        /// <summary>
        /// Runs before the first scene loads, so with domain reload disabled in the editor, no
        /// pooled objects or cached assets carry over from a previous play session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            Pool.Clear();
            _root = null;
            _sharedMaterial = null;
            _sizeCurve = null;
            _fadeGradient = null;
            MaterialOverride = null;
        }

        // ── Construction ──

        static MagicAtomVFX CreateInstance()
        {
            GameObject go = new GameObject("MagicAtomPoof");
            // The object stays inactive until Play activates it, so a pooled instance shows
            // nothing while it waits.
            go.SetActive(false);
            go.transform.SetParent(Root, false);

            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // Duration can only be set on a stopped system, so the system is stopped and cleared
            // before the main module is configured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.duration = Duration;
            main.loop = false;
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(LifeMin, LifeMax);
            main.startSpeed = new ParticleSystem.MinMaxCurve(SpeedMin, SpeedMax);
            main.startSize = new ParticleSystem.MinMaxCurve(SizeMin, SizeMax);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Capping particles at BurstMax matches the largest possible burst, 30.
            main.maxParticles = BurstMax;
            main.stopAction = ParticleSystemStopAction.Callback;
            main.cullingMode = ParticleSystemCullingMode.Automatic;

            ParticleSystem.EmissionModule emission = ps.emission;
            // With no continuous rate, the single burst at time 0 is the only emission, so each
            // Play yields one poof.
            emission.rateOverTime = 0f;
            emission.SetBurst(0, new ParticleSystem.Burst(0f, BurstMin, BurstMax));

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = EmitterRadius;

            // Particles shrink to nothing over their lifetime.
            ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // A multiplier of 1 on a curve running from 1 to 0 shrinks each particle from its
            // start size to nothing.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, SizeCurve);

            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            colorOverLifetime.color = FadeGradient;

            ParticleSystemRenderer psRenderer = go.GetComponent<ParticleSystemRenderer>();
            psRenderer.sharedMaterial = SharedMaterial;
            psRenderer.renderMode = ParticleSystemRenderMode.Billboard;
            psRenderer.alignment = ParticleSystemRenderSpace.View;

            // The component is added after the particle system is fully configured. The _ps and
            // _main fields are assigned only here, and Play depends on them.
            MagicAtomVFX component = go.AddComponent<MagicAtomVFX>();
            component._ps = ps;
            component._main = main;
            return component;
        }

        private ParticleSystem _ps;
        private ParticleSystem.MainModule _main;
    }
}
