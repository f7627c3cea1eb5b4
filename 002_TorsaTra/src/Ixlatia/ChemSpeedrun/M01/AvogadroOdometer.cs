/*
 * Animates a numeric label from 10^startExponent up to target by easing the exponent rather than
 * the value, so each power of ten gets comparable screen time, while a second label names the
 * current magnitude in Bangla. Play restarts the coroutine from the start. ResetDisplay and
 * ShowFinalImmediately stop it without raising Finished, which fires only when a sweep runs to its
 * end. Labels come from the Inspector or from Bind.
 */
using System;
using System.Collections;
using Ixlatia.ChemSpeedrun.Localization;
using Ixlatia.ChemSpeedrun.Notebook;
using Ixlatia.ChemSpeedrun.Util;
using TMPro;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.M01
{
    /// <summary>
    /// Page 1 demo: a climbing odometer that sweeps in scientific notation from
    /// 10^startExponent up to the Avogadro number.
    /// </summary>
    public class AvogadroOdometer : MonoBehaviour
    {
        [Header("Sweep")]
        public double target = 6.023e23;
        public float duration = 2.6f;
        [Tooltip("Exponent the sweep starts from. 0 = counts from 1.")]
        public float startExponent = 0f;

        [SerializeField] private TMP_Text valueLabel;
        [SerializeField] private TMP_Text captionLabel;
        [SerializeField] private TMP_Text scaleNameLabel;
        [SerializeField] private NotebookTheme theme;

        private Coroutine _running;

        public event Action Finished;

        /// <summary>Binds the display labels and theme.</summary>
        public void Bind(TMP_Text value, TMP_Text caption, TMP_Text magnitude, NotebookTheme t)
        {
            // Labels bound after Start miss the initial text and stay blank until ResetDisplay,
            // Play or ShowFinalImmediately writes them.
            valueLabel = value;
            captionLabel = caption;
            scaleNameLabel = magnitude;
            theme = t;
        }

        private void Start()
        {
            if (captionLabel != null) captionLabel.text = ChemLoc.T("m01.p1.caption.count");
            if (valueLabel != null)
            {
                valueLabel.text = BnNum.Digits("0");
                if (theme != null) valueLabel.color = theme.inkMuted;
            }
            if (scaleNameLabel != null)
            {
                scaleNameLabel.text = "";
            }
        }

        public void ResetDisplay()
        {
            // Stops a running sweep first, so it cannot overwrite the reset label on its next
            // frame.
            if (_running != null) { StopCoroutine(_running); _running = null; }
            if (valueLabel != null)
            {
                valueLabel.text = BnNum.Digits("0");
                if (theme != null) valueLabel.color = theme.inkMuted;
            }

            if (scaleNameLabel != null)
                scaleNameLabel.text = "";
        }

        public void Play()
        {
            // A call during a sweep starts over from startExponent rather than continuing.
            if (_running != null) StopCoroutine(_running);
            _running = StartCoroutine(Sweep());
        }

        /// <summary>Immediately shows the final sweep state.</summary>
        public void ShowFinalImmediately()
        {
            if (_running != null) { StopCoroutine(_running); _running = null; }
            ApplyFinal();
        }

        private System.Collections.IEnumerator Sweep()
        {
            double targetExponent = Math.Log10(target);
            float t = 0f;
            if (theme != null && valueLabel != null) valueLabel.color = theme.accentWarm;

            while (t < 1f)
            {
                // t is a 0-to-1 fraction of duration; the 0.01 floor avoids dividing by zero. At
                // 2.6 s and 60 fps, each frame adds about 0.0064.
                t += Time.deltaTime / Mathf.Max(0.01f, duration);
                float eased = Ease.OutCubic(Mathf.Clamp01(t));
                // Interpolates in exponent space: with target 6.023e23 (log10 about 23.78) and
                // start 0, eased = 0.5 gives exponent about 11.9, so the label shows roughly
                // 10^11.9, not half the target.
                double exponent = Mathf.Lerp(startExponent, (float)targetExponent, eased);
                double value = Math.Pow(10, exponent);
                if (valueLabel != null) valueLabel.text = BnNum.Scientific(value, 3);
                if (scaleNameLabel != null)
                    scaleNameLabel.text = MagnitudeNameBn((int)exponent);
                yield return null;
            }

            // Replaces the last interpolated value, computed through float exponents, with target
            // itself.
            ApplyFinal();
            _running = null;
            Finished?.Invoke();
        }

        private void ApplyFinal()
        {
            if (valueLabel != null)
            {
                valueLabel.text = BnNum.Scientific(target, 3);
                if (theme != null) valueLabel.color = theme.accent;
            }
            if (scaleNameLabel != null)
            {
                scaleNameLabel.text = "অ্যাভোগেড্রো সংখ্যা";
            }
        }

        /// <summary>Bangla name for the magnitude of 10^exponent; from 18 upwards it just says
        /// "unimaginably big".</summary>
        static string MagnitudeNameBn(int exponent)
        {
            // Brackets are on the truncated exponent; below 3 the label is left empty.
            if (exponent < 3) return "";
            if (exponent < 5) return "হাজার";
            if (exponent < 7) return "লক্ষ";
            if (exponent < 9) return "কোটি";
            if (exponent < 12) return "শত কোটি";
            if (exponent < 15) return "লক্ষ কোটি";
            if (exponent < 18) return "কোটি কোটি";
            return "অকল্পনীয় বড়";
        }
    }
}
