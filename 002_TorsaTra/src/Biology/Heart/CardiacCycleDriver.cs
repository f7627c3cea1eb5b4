using UnityEngine;
using Utilities;

namespace Biology.Heart
{
    /// <summary>
    /// Drives one repeating <see cref="CardiacCycleTiming"/> beat and keeps the heart pose in step
    /// with it: a pose channel's blend shape follows the phase (not elapsed seconds), so whatever
    /// BeatDuration is set to, contraction always happens during systole and relaxation during
    /// diastole.
    ///
    /// <para>No per-frame allocations; everything is mesh weight writes and a timing read.</para>
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CardiacCycleDriver : MonoBehaviour
    {
        /// <summary>
        /// Update divides by beatDuration; the Min attribute keeps it from being zero.
        /// </summary>
        [Header("Rhythm")]
        [Tooltip("Seconds per heartbeat. A resting heart beats about every 0.8 s; it is slowed here so " +
                 "each phase can be followed by eye.")]
        [SerializeField, Min(0.5f)] private float beatDuration = 4f;

        [SerializeField] private CardiacCycleTiming timing = new CardiacCycleTiming();

        [Header("Heart pose")]
        [Tooltip("The heart mesh to deform. Left empty, it is resolved from the section root above this " +
                 "object.")]
        [SerializeField] private SkinnedMeshRenderer heartMesh;

        [Tooltip("Animator that used to play the heartbeat clip. It is switched off while this " +
                 "component runs so the two never fight over the blend shapes. Left empty, it is " +
                 "resolved automatically.")]
        [SerializeField] private Animator legacyHeartAnimator;

        [Tooltip("Multiplier on every pose channel. The authored blend shapes only move the walls by ~2% " +
                 "of the heart's height, so raising this exaggerates the squeeze; values above ~2 start to " +
                 "distort the valves.")]
        [SerializeField, Range(0f, 3f)] private float poseGain = 1f;

        [SerializeField] private PoseChannel[] poseChannels = System.Array.Empty<PoseChannel>();

        [System.Serializable]
        private struct PoseChannel
        {
            [Tooltip("Index of the blend shape on the heart mesh.")]
            public int blendShapeIndex;

            [Tooltip("Blend shape weight (0..100) over one beat; x = fraction of the beat.")]
            public AnimationCurve weightOverBeat;
        }

        private float _cycle01;
        private bool _animatorWasEnabled;
        private bool _poseReady;

        /// <summary>Length of one beat in seconds.</summary>
        public float BeatDuration => beatDuration;

        /// <summary>The valve timing this driver follows. Exposed for diagnostics.</summary>
        public CardiacCycleTiming Timing => timing;

        /// <summary>Position in the beat, 0..1.</summary>
        public float Cycle01 => _cycle01;

        /// <summary>State of the current beat.</summary>
        public CardiacState State { get; private set; }

        /// <summary>State at an arbitrary point in the beat, without touching the running beat. Used to
        /// verify the timing and to preview a phase from a button.</summary>
        public CardiacState EvaluateAt(float cycle01) => timing.Evaluate(cycle01);

        private void OnEnable() => Restart();

        private void OnDisable() => Release();

        private void Update()
        {
            // Advance by the beat's fraction and wrap, so _cycle01 stays in 0..1 with no growth
            // over long runs. At 4 s per beat and 0.02 s per frame it moves 0.005 per frame.
            _cycle01 += Time.deltaTime / beatDuration;
            _cycle01 -= Mathf.Floor(_cycle01);
            State = timing.Evaluate(_cycle01);
        }

        // Posing is deferred to LateUpdate so it overrides whatever an animator wrote this frame.
        private void LateUpdate() => ApplyPose(_cycle01);

        /// <summary>Restarts the beat at phase zero and re-takes the pose.</summary>
        public void Restart()
        {
            // Release first so a second Restart gives back the earlier pose and animator state
            // before ResolveHeart records them again.
            Release();
            ResolveHeart();
            _cycle01 = 0f;
            State = timing.Evaluate(_cycle01);
        }

        /// <summary>Hands the pose back: blend shapes are reset to zero (rest) and the legacy Animator
        /// gets back its previous enabled state, so nothing is left frozen once the section closes.</summary>
        public void Release()
        {
            // Without a resolved pose there is nothing to reset and no animator state saved to
            // restore.
            if (!_poseReady)
                return;

            for (int i = 0; i < poseChannels.Length; i++)
                heartMesh.SetBlendShapeWeight(poseChannels[i].blendShapeIndex, 0f);

            if (legacyHeartAnimator != null)
                legacyHeartAnimator.enabled = _animatorWasEnabled;

            _poseReady = false;
        }

        /// <summary>Applies the configured pose channels at <paramref name="cycle01"/>. Public so a preview
        /// can scrub the pose phase by phase from the inspector.</summary>
        public void ApplyPose(float cycle01)
        {
            if (!_poseReady)
                return;

            for (int i = 0; i < poseChannels.Length; i++)
            {
                ref PoseChannel channel = ref poseChannels[i];

                if (channel.weightOverBeat == null)
                    continue;

                // Clamp the curve to the blend shape range before the gain; with poseGain 3 a
                // weight of 100 is written as 300.
                float weight = Mathf.Clamp(channel.weightOverBeat.Evaluate(cycle01), 0f, 100f);
                heartMesh.SetBlendShapeWeight(channel.blendShapeIndex, weight * poseGain);
            }
        }

        private void ResolveHeart()
        {
            _poseReady = false;

            if (poseChannels.Length == 0)
                return;

            // The section root is the parent; an unparented driver searches its own children.
            Transform root = transform.parent != null ? transform.parent : transform;

            if (heartMesh == null)
                heartMesh = root.GetComponentInChildren<SkinnedMeshRenderer>(true);

            if (legacyHeartAnimator == null)
                legacyHeartAnimator = root.GetComponentInChildren<Animator>(true);

            // Missing mesh or bad indices leave _poseReady false, so ApplyPose and Release do
            // nothing.
            if (heartMesh == null || heartMesh.sharedMesh == null)
            {
                LogX.Warning("No heart SkinnedMeshRenderer found under the section root; the heart will " +
                             "not be posed (blood flow still runs).", this);
                return;
            }

            int shapes = heartMesh.sharedMesh.blendShapeCount;

            for (int i = 0; i < poseChannels.Length; i++)
            {
                // Every channel index is checked once here, so ApplyPose can write weights without
                // checking per frame.
                if (poseChannels[i].blendShapeIndex < 0 || poseChannels[i].blendShapeIndex >= shapes)
                {
                    LogX.Warning(
                        $"Pose channel {i} targets blend shape {poseChannels[i].blendShapeIndex}, but " +
                        $"'{heartMesh.sharedMesh.name}' only has {shapes}. Heart pose disabled.", this);
                    return;
                }
            }

            if (legacyHeartAnimator != null)
            {
                // Remember the animator's own enabled state, so Release restores it instead of
                // forcing it on.
                _animatorWasEnabled = legacyHeartAnimator.enabled;
                legacyHeartAnimator.enabled = false;
            }

            _poseReady = true;
        }
    }

    /// <summary>One beat, reduced to what the visuals need. The valve and contraction values each run
    /// 0..1.</summary>
    public readonly struct CardiacState
    {
        public readonly CardiacPhase Phase;

        /// <summary>Target openness of the two AV valves (tricuspid + mitral).</summary>
        public readonly float AtrioventricularOpen;

        /// <summary>Target openness of the two semilunar valves (pulmonary + aortic).</summary>
        public readonly float SemilunarOpen;

        /// <summary>How hard the atria are squeezing right now, 0..1.</summary>
        public readonly float AtrialContraction;

        /// <summary>How hard the ventricles are ejecting right now, 0..1. Zero outside the ejection
        /// phase.</summary>
        public readonly float VentricularEjection;

        /// <summary>How fast blood is settling into the ventricle, 0..1 (slow tail flow in diastasis).</summary>
        public readonly float VentricularFilling;

        public CardiacState(CardiacPhase phase, float atrioventricularOpen, float semilunarOpen,
            float atrialContraction, float ventricularEjection, float ventricularFilling)
        {
            Phase = phase;
            AtrioventricularOpen = atrioventricularOpen;
            SemilunarOpen = semilunarOpen;
            AtrialContraction = atrialContraction;
            VentricularEjection = ventricularEjection;
            VentricularFilling = ventricularFilling;
        }
    }

    /// <summary>
    /// Ventricular valve timing as six phases. The values are proportional and are rescaled to sum
    /// to 1, so any beat length keeps the same proportions.
    /// </summary>
    [System.Serializable]
    public sealed class CardiacCycleTiming
    {
        /// <summary>Filling level held through diastasis, after rapid filling has ended.</summary>
        private const float DiastasisLevel = 0.18f;

        [Tooltip("Atria contract and top up the ventricles. AV valves open, semilunar valves closed.")]
        [SerializeField, Min(0.01f)] private float atrialSystole = 0.143f;

        [Tooltip("Ventricles contract against closed valves: AV valves slam shut, pressure builds, " +
                 "no volume moves.")]
        [SerializeField, Min(0.01f)] private float isovolumetricContraction = 0.057f;

        [Tooltip("Ventricular pressure exceeds the arteries: semilunar valves open and blood is ejected.")]
        [SerializeField, Min(0.01f)] private float ventricularEjection = 0.34f;

        [Tooltip("Ventricles relax against closed valves: semilunar valves snap shut, no volume moves.")]
        [SerializeField, Min(0.01f)] private float isovolumetricRelaxation = 0.06f;

        [Tooltip("Ventricular pressure drops below the atria: AV valves open and the ventricles fill " +
                 "quickly.")]
        [SerializeField, Min(0.01f)] private float rapidFilling = 0.16f;

        [Tooltip("Slow filling until the next atrial contraction.")]
        [SerializeField, Min(0.01f)] private float diastasis = 0.24f;

        [Tooltip("How long a valve takes to swing open or shut, as a fraction of the beat.")]
        [SerializeField, Range(0.005f, 0.05f)] private float valveSettle = 0.02f;

        /// <summary>Phase containing <paramref name="cycle01"/> (0..1, wrapped).</summary>
        public CardiacPhase PhaseAt(float cycle01)
        {
            Boundaries(out float b1, out float b2, out float b3, out float b4, out float b5);

            float c = Wrap01(cycle01);

            // The six durations split the unit beat in order; whatever is past b5 is diastasis.
            if (c < b1) return CardiacPhase.AtrialSystole;
            if (c < b2) return CardiacPhase.IsovolumetricContraction;
            if (c < b3) return CardiacPhase.VentricularEjection;
            if (c < b4) return CardiacPhase.IsovolumetricRelaxation;
            if (c < b5) return CardiacPhase.RapidFilling;

            return CardiacPhase.Diastasis;
        }

        /// <summary>Full pose of the beat at <paramref name="cycle01"/> (0..1, wrapped at both ends).</summary>
        public CardiacState Evaluate(float cycle01)
        {
            Boundaries(out float b1, out float b2, out float b3, out float b4, out float b5);

            float d = Wrap01(cycle01);
            float settle = valveSettle;

            // AV valves: open through atrial systole, swing shut after it, and open again once
            // isovolumetric relaxation ends.
            float av;
            // Each valve changes over valveSettle after its boundary, so closing overlaps the
            // start of the next phase instead of ending before it. With defaults, b1 is 0.143 and
            // the AV valves are fully shut by 0.163.
            if (d < b1)
                av = 1f;
            else if (d < b1 + settle)
                av = 1f - Smooth((d - b1) / settle);
            else if (d < b4)
                av = 0f;
            else if (d < b4 + settle)
                av = Smooth((d - b4) / settle);
            else
                av = 1f;

            // Semilunar valves: closed until ejection begins, open for ejection, closed again after it.
            float sl;
            // The semilunar ramps start at b2 and b3; a settle longer than the ejection window
            // overlaps the close ramp with the open ramp.
            if (d < b2)
                sl = 0f;
            else if (d < b2 + settle)
                sl = Smooth((d - b2) / settle);
            else if (d < b3)
                sl = 1f;
            else if (d < b3 + settle)
                sl = 1f - Smooth((d - b3) / settle);
            else
                sl = 0f;

            // Atrial squeeze: one half-sine over atrial systole.
            float atrial = d < b1 ? Mathf.Sin(Mathf.PI * (d / b1)) : 0f;

            // Ventricular ejection: one half-sine over the ejection window.
            float ejection = d >= b2 && d < b3 ? Mathf.Sin(Mathf.PI * ((d - b2) / (b3 - b2))) : 0f;

            // Filling: a half-sine over rapid filling, then a steady low level through diastasis.
            float filling;
            // The rapid-filling half-sine falls to zero at b5 and then steps up to DiastasisLevel,
            // not joining it smoothly.
            if (d >= b4 && d < b5)
                filling = Mathf.Sin(Mathf.PI * ((d - b4) / (b5 - b4)));
            else if (d >= b5)
                filling = DiastasisLevel;
            else
                filling = 0f;

            // Phase comes from the already wrapped d; PhaseAt wraps again, which leaves it
            // unchanged.
            return new CardiacState(PhaseAt(d), av, sl, atrial, ejection, filling);
        }

        private void Boundaries(out float b1, out float b2, out float b3, out float b4, out float b5)
        {
            // Each duration has Min 0.01, so the sum is never zero and inv is finite. With
            // defaults the sum is 1.0, so b1 = 0.143, b2 = 0.2, b3 = 0.54, b4 = 0.6 and b5 = 0.76.
            float sum = atrialSystole + isovolumetricContraction + ventricularEjection
                + isovolumetricRelaxation + rapidFilling + diastasis;
            float inv = 1f / sum;

            b1 = atrialSystole * inv;
            b2 = b1 + isovolumetricContraction * inv;
            b3 = b2 + ventricularEjection * inv;
            b4 = b3 + isovolumetricRelaxation * inv;
            b5 = b4 + rapidFilling * inv;
        }

        /// <summary>
        /// Maps any input into 0..1, negatives too: -0.25 becomes 0.75.
        /// </summary>
        private static float Wrap01(float v) => v - Mathf.Floor(v);

        /// <summary>
        /// Smoothstep: zero slope at both ends, so valves ease in and out instead of snapping.
        /// </summary>
        private static float Smooth(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }
    }
}
