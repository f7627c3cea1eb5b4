/*
 * Animates primary and secondary electricity lines from the currents of a TransformerPowerManager.
 * Start captures base scroll speeds, subscribes UpdateFlowSpeeds to OnValuesChanged and runs it
 * once. Each update scales the primary lines by Ip and the secondary lines by Is, then clamps the
 * speed. There is no mode check here, so the lines are never disabled.
 */
using Utilities;
using UnityEngine;

namespace _TALTANOR.Script.Physic.Chapter12
{
    public class TransformerPowerCurrentFlow : MonoBehaviour
    {
        [Header("References")] [SerializeField]
        private TransformerPowerManager transformerManager;

        [SerializeField] private TextureScroller[] primaryElectricityLines;
        [SerializeField] private TextureScroller[] secondaryElectricityLines;

        [SerializeField] private float speedMultiplier = 1f;
        [SerializeField] private float maxScrollSpeed = 5f;
        [SerializeField] private bool useSmoothScaling = true;

        private readonly bool _isPlaying = true;

        private float[] _baseScrollPrimary;
        private float[] _baseScrollSecondary;

        private void Start()
        {
            // Captured before the first update overwrites scrollSpeedY, so scaling always starts
            // from the configured value. Null scrollers get base 0 and are skipped later.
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

            var ip = transformerManager.GetIp();
            var is_ = transformerManager.GetIs();

            // With smoothing on, a base speed of 2 and Ip of 4 give 2·2 = 4. With it off, 2·4 = 8,
            // which is clamped to the default maxScrollSpeed of 5.
            var scaledIp = useSmoothScaling ? Mathf.Sqrt(ip) : ip;
            var scaledIs = useSmoothScaling ? Mathf.Sqrt(is_) : is_;

            for (var i = 0; i < primaryElectricityLines.Length; i++)
            {
                if (primaryElectricityLines[i] == null)
                {
                    continue;
                }

                var targetSpeed = _isPlaying ? _baseScrollPrimary[i] * scaledIp * speedMultiplier : 0f;
                primaryElectricityLines[i].scrollSpeedY = Mathf.Clamp(targetSpeed, -maxScrollSpeed, maxScrollSpeed);
            }

            for (var i = 0; i < secondaryElectricityLines.Length; i++)
            {
                if (secondaryElectricityLines[i] == null)
                {
                    continue;
                }

                var targetSpeed = _isPlaying ? _baseScrollSecondary[i] * scaledIs * speedMultiplier : 0f;
                // The clamp bounds both directions, so a negative base speed keeps its sign.
                secondaryElectricityLines[i].scrollSpeedY = Mathf.Clamp(targetSpeed, -maxScrollSpeed, maxScrollSpeed);
            }
        }
    }
}
