/*
 * Drives two looping sounds and two sine traces from one slider. The slider value is the input
 * level, and the output is that level times gain, clamped to maxOutput. Each frame, both levels
 * set the volumes, the on-screen labels and the amplitudes of the drawn waves.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Phys.HSC_Part2.CH10
{
    public class WaveAmplifierBySlider : MonoBehaviour
    {
        [Header("LINE RENDERERS")]
        public LineRenderer inputWave;
        public LineRenderer outputWave;

        [Header("UI CONTROL")]
        public Slider inputSlider;

        [Header("WAVE SETTINGS")]
        public int pointCount = 200;
        public float length = 10f;
        public float frequency = 1f;

        [Header("WAVE SCALE CONTROL")]
        public float waveScale = 0.5f;
        public float maxVolume = 1f;

        [Header("AMPLIFIER SETTINGS")]
        public float gain = 8f;
        public float maxOutput = 5f;

        [Header("SOUND SETTINGS")]
        public AudioSource inputSound;
        public AudioSource outputSound;
        [Header("SOUND OUTPUT")]
        public TextMeshProUGUI inputVolumeText;
        public TextMeshProUGUI outputVolumeText;
        
        private float _time;

        private void Start()
        {
            inputWave.positionCount = pointCount;
            outputWave.positionCount = pointCount;

            // The lines are drawn in local space, so the traces move with this object.
            inputWave.useWorldSpace = false;
            outputWave.useWorldSpace = false;

            inputSound.loop = true;
            outputSound.loop = true;

            inputSound.Play();
            outputSound.Play();
        }

        private void Update()
        {
            _time += Time.deltaTime * frequency;

            // ---- INPUT VALUE ----
            float inputDiff = inputSlider.value * 1f;

            // ---- OUTPUT ----
            float outputDiff = inputDiff * gain;
            // With gain 8, a slider value of 0.4 yields 3.2 and an output volume of 3.2 / 5 =
            // 0.64; from 0.625 upward, the output sits at maxOutput and full volume.
            outputDiff = Mathf.Clamp(outputDiff, 0f, maxOutput * 1f);

            // ---- AUDIO ----
            inputSound.volume = Mathf.Clamp(inputDiff * 0.3f, 0f, 1f);
            outputSound.volume = Mathf.Clamp(outputDiff / maxOutput, 0f, 1f);

            // ---- UI TEXT ----
            inputVolumeText.text = "Input Volume " + inputSound.volume.ToString("0.00");
            outputVolumeText.text = "Output Volume " + outputSound.volume.ToString("0.00");

            // ---- WAVE VISUAL ----
            for (int i = 0; i < pointCount; i++)
            {
                // Spreads the points evenly from 0 to length, which needs at least two points: 200
                // points over 10 units sit about 0.05 apart.
                float x = i * (length / (pointCount - 1));

                // One wave period per unit of x, and _time slides the phase by frequency periods
                // per second; the traces are drawn at +2 and −2 so they do not overlap.
                float yIn = inputDiff * Mathf.Sin((x + _time) * Mathf.PI * 2) * waveScale;
                float yOut = outputDiff * Mathf.Sin((x + _time) * Mathf.PI * 2) * waveScale;

                inputWave.SetPosition(i, new Vector3(x, yIn + 2f, 0));
                outputWave.SetPosition(i, new Vector3(x, yOut - 2f, 0));
            }
        }
    }
}
