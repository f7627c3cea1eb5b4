using System;
using DG.Tweening;
using Script.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsLab.Pulley
{
    /// <summary>
    /// Owns the state of the pulley demo: the mass-mass-pulley system, the
    /// slider parameters, the solved motion and the five presets.
    ///
    /// The maths comes from PulleySolver, this class just sequences it over
    /// time and broadcasts the result. Keeping the two apart means the solver
    /// stays trivially testable and the view never reimplements any maths.
    ///
    /// Layout rule:
    ///   Awake captures transform.position as the rest pose. Layout then
    ///   computes position = restPose + (offset * travelScale) and
    ///   writes that back. We never accumulate from the current position, so
    ///   rounding can never make anything drift off over time.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-100)]
    public sealed class PulleyLab : MonoBehaviour
    {
        /// <summary>
        /// The declaration order matters because UI rows map onto these values by name. GetParam
        /// treats anything past Mu as G.
        /// </summary>
        public enum ParamId { M0, M1, M2, Mu, G }

        [Header("System")]
        [SerializeField] SystemParams parameters = SystemParams.Default;

        [Header("Blocks")]
        [Tooltip("Block on the table. Only its X moves.")]
        [SerializeField] Transform blockM0;
        [Tooltip("Left hanging mass. Only its Y moves.")]
        [SerializeField] Transform blockM1;
        [Tooltip("Right hanging mass. Only its Y moves.")]
        [SerializeField] Transform blockM2;
        [Tooltip("Tick if the table block should slide the other way.")]
        [SerializeField] bool invertBlockX;
        [Tooltip("Tick if m1 should fall and m2 should rise instead.")]
        [SerializeField] bool invertHangY;

        [Header("Playback")]
        [SerializeField, Range(0.05f, 1f)] float timeScale = 0.35f;
        /// <summary>
        /// Displacement is clamped to plus or minus this value, in simulation units, before
        /// travelScale is applied.
        /// </summary>
        [SerializeField, Min(0.1f)] float travelLimit = 1.8f;

        [Header("Movement")]
        [Tooltip("World units of travel per unit of simulation displacement.")]
        [SerializeField] float travelScale = 1f;

        [Header("Mass to size")]
        [SerializeField] bool scaleWithMass = true;
        [Tooltip("At these masses the blocks keep exactly the scale you authored.")]
        [SerializeField] Vector3 referenceMasses = new Vector3(1f, 20f, 40f);
        [SerializeField, Min(0.05f)] float minScaleFactor = 0.25f;
        [SerializeField, Min(1f)] float maxScaleFactor = 2.5f;
        [SerializeField] bool hideAtZeroMass = true;

        // Rest tracking (block side)
        Vector3 _restM0, _restM1, _restM2;
        Vector3 _scaleM0, _scaleM1, _scaleM2;
        GameObject _goM0, _goM1, _goM2;

        // State the slides operate on
        float _velocity;
        /// <summary>
        /// Set before the capture runs so that the Recompute inside EnsureReady, and every Layout
        /// call, can proceed without going back into EnsureReady.
        /// </summary>
        bool _ready;

        /// <summary>Fired after anything visible changed: params, solution, play state.</summary>
        public event Action SolutionChanged;

        public SystemParams Params => parameters;
        public Solution Solution { get; private set; }
        public float Displacement { get; private set; }
        public bool Running { get; private set; }
        public bool AtLimit { get; private set; }

        public float TimeScale
        {
            get => timeScale;
            // Written to by the UI speed row, a live tuning knob with no
            // effect on the maths, so it never rewinds the move.
            set => timeScale = Mathf.Clamp(value, 0.05f, 1f);
        }

        void Awake() => EnsureReady();

        /// <summary>
        /// Grabs the rest poses and scales of the three blocks, once.
        /// Called from Awake, but also defensively whenever a parameter is
        /// read or written, so it still works when another script pokes a
        /// value into us before our own Awake has had a chance.
        /// </summary>
        void EnsureReady()
        {
            if (_ready) return;
            // The flag is raised first because Recompute calls Layout, which returns early while
            // _ready is false.
            _ready = true;

            Capture(blockM0, out _restM0, out _scaleM0, out _goM0);
            Capture(blockM1, out _restM1, out _scaleM1, out _goM1);
            Capture(blockM2, out _restM2, out _scaleM2, out _goM2);

            Recompute();
        }

        void Capture(Transform t, out Vector3 pos, out Vector3 scale, out GameObject go)
        {
            pos = Vector3.zero;
            scale = Vector3.one;
            go = null;
            if (t == null) return;

            pos = t.position;
            scale = t.localScale;
            go = t.gameObject;

            // Zero scales make the mass-to-size feature useless and very
            // confusing on screen, so fall back to 1 instead of going flat.
            if (scale.sqrMagnitude < 1e-8f)
            {
                Debug.LogWarning($"PulleyLab: '{t.name}' has a zero scale, falling back to 1. Set a real scale on it in the scene.", t);
                scale = Vector3.one;
                // The transform is rewritten as well as the cached value, so the block on screen
                // matches the scale that MassScale multiplies.
                t.localScale = scale;
            }
        }

        void Update()
        {
            // A static solution never moves, so no rolling sound plays and the displacement stays
            // at 0.
            if (!Running || AtLimit || Solution.Dir == 0) return;

            // Scaling dt slows the replay down without changing A, so the physics numbers shown
            // stay correct.
            float dt = Time.deltaTime * timeScale;

            // Velocity is a magnitude that grows by A each step. Dir supplies the sign when it is
            // integrated into Displacement.
            _velocity += Solution.A * dt;
            Displacement += _velocity * dt * Solution.Dir;

            // Clamp to the travel limit and stop, never bounce.
            if (Mathf.Abs(Displacement) >= travelLimit)
            {
                // The clamp snaps exactly onto the limit, so AtLimit always matches a displacement
                // of plus or minus travelLimit.
                Displacement = Mathf.Sign(Displacement) * travelLimit;
                _velocity = 0f;
                AtLimit = true;
                Running = false;
                // Fired before Layout, so listeners see the stopped state while the blocks still
                // sit at their previous frame position. Layout then runs just below.
                SolutionChanged?.Invoke();

                Sfx.Play(SoundType.Drop, 1f);
            }
            else
            {
                // A speed of 1.5 units per second or more gives full pitch and volume. Pitch runs
                // from 0.7 to 1.5 and volume from 0.35 to 1.
                float t = Mathf.Clamp01(Mathf.Abs(_velocity) / 1.5f);
                Sfx.Loop(SoundType.PulleyRoll, 0.7f + 0.8f * t, 0.35f + 0.65f * t);
            }

            Layout();
        }

        // ---------------------------------------------------------------
        // Parameters
        // ---------------------------------------------------------------

        public float GetParam(ParamId id)
        {
            EnsureReady();
            switch (id)
            {
                case ParamId.M0: return parameters.m0;
                case ParamId.M1: return parameters.m1;
                case ParamId.M2: return parameters.m2;
                case ParamId.Mu: return parameters.mu;
                default:         return parameters.g;
            }
        }

        public void SetParam(ParamId id, float value)
        {
            EnsureReady();
            // Negative values are floored to 0 here for every parameter. The solver itself does
            // not reject negatives.
            value = Mathf.Max(0f, value);

            switch (id)
            {
                case ParamId.M0:
                    // Unchanged values return early, so the motion is not rewound and
                    // SolutionChanged is not fired.
                    if (Mathf.Approximately(parameters.m0, value)) return;
                    parameters.m0 = value;
                    break;
                case ParamId.M1:
                    if (Mathf.Approximately(parameters.m1, value)) return;
                    parameters.m1 = value;
                    break;
                case ParamId.M2:
                    if (Mathf.Approximately(parameters.m2, value)) return;
                    parameters.m2 = value;
                    break;
                case ParamId.Mu:
                    if (Mathf.Approximately(parameters.mu, value)) return;
                    parameters.mu = value;
                    break;
                case ParamId.G:
                    if (Mathf.Approximately(parameters.g, value)) return;
                    parameters.g = value;
                    break;
            }

            // Rewind to rest and rebuild. A parameter change re-poses the
            // blocks at once so you always see the new starting geometry.
            Rewind();
            Recompute();
        }

        public void ApplyPreset(int index)
        {
            EnsureReady();
            if (index < 0 || index >= Preset.All.Length) return;

            // The whole struct is replaced even if it equals the current one, so applying a preset
            // always rewinds.
            parameters = Preset.All[index].Params;
            Rewind();
            Recompute();
        }

        public void TogglePlay()
        {
            EnsureReady();
            // A rewind is only needed at the limit, otherwise play would toggle on with AtLimit
            // still true and Update would do nothing.
            if (AtLimit) Rewind();          // Play after a limit starts over
            Running = !Running;
            SolutionChanged?.Invoke();
        }

        public void ResetMotion()
        {
            EnsureReady();
            Rewind();
            Running = false;
            // Rewind only clears the state, so Layout is called here to move the blocks back to
            // rest. Recompute is not needed because the parameters did not change.
            Layout();
            SolutionChanged?.Invoke();
        }

        void Rewind()
        {
            Displacement = 0f;
            _velocity = 0f;
            AtLimit = false;
        }

        void Recompute()
        {
            // Displacement is not clamped here, so call Rewind before Recompute whenever the
            // parameters change.
            Solution = PulleySolver.Solve(in parameters);
            Layout();
            SolutionChanged?.Invoke();
        }

        // ---------------------------------------------------------------
        // Layout
        // ---------------------------------------------------------------

        void Layout()
        {
            if (!_ready) return;

            // One signed simulation coordinate drives all three blocks.
            //   m0 goes along X, so invertBlockX flips which way it slides
            //   m1 and m2 go along Y, so invertHangY flips which one rises
            float s = Displacement * travelScale;
            // Positions are always rebuilt from the rest pose rather than added onto, so repeated
            // layouts never drift.
            float sx = invertBlockX ? -s : s;
            float sy = invertHangY ? -s : s;

            // Blocks: position from the rest pose, scale from the mass.
            if (blockM0 != null)
            {
                if (scaleWithMass)
                    blockM0.localScale = _scaleM0 * MassScale(parameters.m0, referenceMasses.x);
                blockM0.position = new Vector3(_restM0.x + sx, _restM0.y, _restM0.z);
                // The 0.001 threshold matches the floor in MassScale.
                Show(_goM0, !hideAtZeroMass || parameters.m0 > 0.001f);
            }

            if (blockM1 != null)
            {
                if (scaleWithMass)
                    blockM1.localScale = _scaleM1 * MassScale(parameters.m1, referenceMasses.y);
                blockM1.position = new Vector3(_restM1.x, _restM1.y + sy, _restM1.z);
                Show(_goM1, !hideAtZeroMass || parameters.m1 > 0.001f);
            }

            if (blockM2 != null)
            {
                if (scaleWithMass)
                    blockM2.localScale = _scaleM2 * MassScale(parameters.m2, referenceMasses.z);
                // Minus sy so that when m1 drops, m2 rises by the same amount, just as one rope
                // would make them.
                blockM2.position = new Vector3(_restM2.x, _restM2.y - sy, _restM2.z);
                Show(_goM2, !hideAtZeroMass || parameters.m2 > 0.001f);
            }
        }

        /// <summary>
        /// Cube root of the mass ratio, clamped.
        ///
        /// Scaling by mass directly would make heavy blocks huge and make
        /// every other element vanish from view. The cube root keeps the
        /// visual cue (bigger mass, bigger block) while staying legible.
        /// </summary>
        float MassScale(float mass, float reference)
        {
            // A zero or negative reference would mean dividing by zero, so the authored scale is
            // kept as is.
            if (reference <= 0.001f) return 1f;
            // The mass is floored so that a zero mass still gives a finite ratio, which the clamp
            // then raises to minScaleFactor. For example, mass 40 against reference 20 gives a
            // factor of 2^(1/3), about 1.26.
            float cube = Mathf.Pow(Mathf.Max(mass, 0.001f), 1f / 3f);
            float refCube = Mathf.Pow(reference, 1f / 3f);
            return Mathf.Clamp(cube / refCube, minScaleFactor, maxScaleFactor);
        }

        static void Show(GameObject go, bool on)
        {
            if (go != null && go.activeSelf != on) go.SetActive(on);
        }
    }
}
