using Ixlatia.ChemSpeedrun.Localization;
using TMPro;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Devices
{
    /// <summary>
    /// A transparent collection vessel that can be blown up as gas is piped
    /// into it. The body is scaled uniformly so its volume grows with the cube
    /// of the linear scale; a readout shows the current volume.
    /// </summary>
    public class GasVessel : MonoBehaviour
    {
        [Header("Parts")]
        [SerializeField] private Transform body;
        [SerializeField] private TMP_Text volumeReadout;
        [SerializeField] private TMP_Text unitLabel;

        /// <summary>World-space uniform scale of the body mesh that reads as exactly this many litres on the grid.</summary>
        [Header("Calibration"), Tooltip("World-space uniform scale of the body mesh that reads as exactly this many litres on the grid.")]
        public float referenceScale = 1f;
        public float referenceLitres = 22.4f;

        [Header("Motion")]
        public float inflateSpeed = 2.2f;
        public bool bengaliDigits = true;
        public int decimals = 1;

        private float _targetLitres;
        private float _currentLitres;

        public float Litres => _currentLitres;

        public void Bind(Transform bodyTransform, TMP_Text volumeLabel, TMP_Text unit)
        {
            body = bodyTransform;
            volumeReadout = volumeLabel;
            unitLabel = unit;
        }

        public void SetVolumeLitres(float litres, bool immediate = false)
        {
            // Negative volumes clamp to zero; without immediate, Update eases toward the new
            // target over later frames.
            _targetLitres = Mathf.Max(0f, litres);
            if (immediate)
            {
                _currentLitres = _targetLitres;
                Apply();
            }
        }

        private void Update()
        {
            // Stops rescaling once within a thousandth of a litre, so a settled vessel does no
            // per-frame work.
            if (Mathf.Abs(_currentLitres - _targetLitres) < 0.001f) return;
            _currentLitres = Util.Ease.Damp(_currentLitres, _targetLitres, inflateSpeed, Time.deltaTime);
            Apply();
        }

        private void Apply()
        {
            // A non-positive reference volume would divide by zero, so the body keeps its last
            // scale instead.
            if (body != null && referenceLitres > 0f)
            {
                // Volume = k * scale^3 → scale per axis = (V/Vref)^(1/3).
                float linear = Mathf.Pow(Mathf.Max(0.0001f, _currentLitres) / referenceLitres, 1f / 3f);
                // Worked example: at 2.8 L against 22.4 L the ratio is 1/8, its cube root 0.5, so
                // the body is half the reference scale.
                body.localScale = Vector3.one * referenceScale * linear;
            }

            if (volumeReadout != null)
            {
                // decimals sets the fixed-point format; with 1, a volume of 2.25 shows one decimal
                // place.
                string digits = _currentLitres.ToString("F" + decimals);
                volumeReadout.text = bengaliDigits ? BnNum.Digits(digits) : digits;
            }
            // The unit text is reassigned on every Apply, so a language change shows up at the
            // next volume update.
            if (unitLabel != null) unitLabel.text = ChemLoc.T("unit.l");
        }
    }
}
