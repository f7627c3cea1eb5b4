/*
 * Drives the scroll speed of two sets of texture-scrolling electricity lines from the primary and
 * secondary currents held by a TransformerManager. Start records each scroller's configured
 * scrollSpeedY as its base speed, subscribes UpdateFlowSpeeds to the manager's OnValuesChanged
 * event and applies it once, and OnDestroy unsubscribes. Each update multiplies a line's base
 * speed by the current (optionally square-rooted) and by speedMultiplier, then clamps the result.
 * In the "V_n" mode the lines are switched off instead.
 */
using Utilities;
using UnityEngine;

namespace _TALTANOR.Script.Physic.Chapter12
{
    public class TransformerCurrentFlow : MonoBehaviour
    {
        [Header("References")] [SerializeField]
        private TransformerManager transformerManager;

        [SerializeField] private TextureScroller[] primaryElectricityLines;
        [SerializeField] private TextureScroller[] secondaryElectricityLines;

        [SerializeField] private float speedMultiplier = 1f;
        [SerializeField] private float maxScrollSpeed = 5f;
        [SerializeField] private bool useSmoothScaling = true;

        private readonly bool _isPlaying = true;

        /// <summary>
        /// Base speeds are indexed like the scroller arrays, so those arrays must keep their length
        /// and order after Start.
        /// </summary>
        private float[] _baseScrollPrimary;
        private float[] _baseScrollSecondary;

        private void Start()
        {
            // The bases are read before the first UpdateFlowSpeeds writes scrollSpeedY, so every
            // later update scales the configured value instead of compounding on the previous
            // result. A null entry gets base 0 and is skipped later.
            _baseScrollPrimary = new float[primaryElectricityLines.Length];
            for (var i = 0; i < primaryElectricityLines.Length; i++)
            {
                _baseScrollPrimary[i] = primaryElectricityLines[i] != null ? primaryElectricityLines[i].scrollSpeedY : 0f;
            }

            _baseScrollSecondary = new float[secondaryElectricityLines.Length];
            for (var i = 0; i < secondaryElectricityLines.Length; i++)
            {
                _baseScrollSecondary[i] = secondaryElectricityLines[i] != null ? secondaryElectricityLines[i].scrollSpeedY : 0f;
            }

            if (transformerManager == null)
            {
                return;
            }

            transformerManager.OnValuesChanged += UpdateFlowSpeeds;
            // Applied once right away rather than waiting for the event. If the manager's Start
            // has not run yet, GetMode falls back to "V_I" and the data holds its defaults; the
            // manager's own Start raises the event again later.
            UpdateFlowSpeeds();
        }

        private void OnDestroy()
        {
            if (transformerManager != null)
            {
                transformerManager.OnValuesChanged -= UpdateFlowSpeeds;
            }
        }

        private void UpdateFlowSpeeds()
        {
            if (transformerManager == null)
            {
                return;
            }

            // Any mode other than "V_n" counts as showing currents. In "V_n" the scrollers are
            // disabled and their speeds are left as they were, and they are enabled again once the
            // mode changes.
            var isCurrentMode = transformerManager.GetMode() != "V_n";

            var ip = isCurrentMode ? transformerManager.GetIp() : 0f;
            // The square root compresses large currents. With base 1 and multiplier 1, Ip 5 gives
            // about 2.24 and Is 2.5 about 1.58; without it, Ip 5 gives 5, which already sits at
            // the default clamp of 5.
            var scaledIp = useSmoothScaling ? Mathf.Sqrt(ip) : ip;

            for (var i = 0; i < primaryElectricityLines.Length; i++)
            {
                if (primaryElectricityLines[i] == null)
                {
                    continue;
                }

                primaryElectricityLines[i].enabled = isCurrentMode;

                if (!isCurrentMode)
                {
                    continue;
                }

                var targetSpeed = _isPlaying ? _baseScrollPrimary[i] * scaledIp * speedMultiplier : 0f;
                // The clamp bounds both directions, so a line with a negative base speed keeps its
                // direction.
                primaryElectricityLines[i].scrollSpeedY = Mathf.Clamp(targetSpeed, -maxScrollSpeed, maxScrollSpeed);
            }

            var iSec = isCurrentMode ? transformerManager.GetIs() : 0f;
            var scaledIs = useSmoothScaling ? Mathf.Sqrt(iSec) : iSec;

            for (var i = 0; i < secondaryElectricityLines.Length; i++)
            {
                if (secondaryElectricityLines[i] == null)
                {
                    continue;
                }

                secondaryElectricityLines[i].enabled = isCurrentMode;

                if (!isCurrentMode)
                {
                    continue;
                }

                var targetSpeed = _isPlaying ? _baseScrollSecondary[i] * scaledIs * speedMultiplier : 0f;
                secondaryElectricityLines[i].scrollSpeedY = Mathf.Clamp(targetSpeed, -maxScrollSpeed, maxScrollSpeed);
            }
        }
    }
}
