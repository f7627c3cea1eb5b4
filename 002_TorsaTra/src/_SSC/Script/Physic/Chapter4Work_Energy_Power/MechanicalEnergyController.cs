/*
 * Drives a falling-ball demo from one 0–100 slider. Every change of the slider value moves the
 * ball, fills the potential and kinetic energy bars in opposite directions, updates the height
 * label and highlights one of three theory boxes. Automatic play works by having Update advance
 * the slider itself, so dragging and playback both go through OnSliderChanged. The play button
 * toggles playback and restarts from 0 when pressed at the end.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.Physic.Chapter4Work_Energy_Power
{
    public class MechanicalEnergyController : MonoBehaviour
    {
        [Header("Objects")] public Transform ball;

        [Header("UI Controls")] public Slider simulationSlider;
        public Button playButton;
        public Button resetButton;
        public TMP_Text playBtnText;

        [SerializeField] private Image btnImage;
        [SerializeField] private Sprite playSprite;
        [SerializeField] private Sprite pauseSprite;

        [Header("Text & Labels")] public TMP_Text heightLabel;
        public TMP_Text ballText;

        [Header("Settings")] public float maxHeight = 5f; // Real World Height
        public float animationSpeed = 20f;

        private bool _isPlaying;

        [Header("Theory Boxes (Canvas Groups)")]
        public CanvasGroup boxA;

        public CanvasGroup boxB;
        public CanvasGroup boxC;

        [Header("Energy Bars (UI Images)")]
        public Image epFillImage; // Potential Energy Bar

        public Image ekFillImage; // Kinetic Energy Bar

        private void Start()
        {
            // Slider Range Set
            simulationSlider.minValue = 0;
            // The 100 limit is also written literally in Update, TogglePlay and OnSliderChanged,
            // so changing this range means changing them together.
            simulationSlider.maxValue = 100;

            // Event Linking
            simulationSlider.onValueChanged.AddListener(OnSliderChanged);

            // Button Click
            playButton.onClick.AddListener(TogglePlay);
            resetButton.onClick.AddListener(ResetSimulation);

            // Initial State
            ResetSimulation();
        }

        private void Update()
        {
            // Automatic Playback
            if (!_isPlaying)
            {
                return;
            }

            // Assigning the slider value fires onValueChanged and so runs OnSliderChanged. The
            // slider clamps to its maximum, so the value lands on exactly 100 and the check below
            // can end playback. At speed 20 a full run takes 5 seconds.
            simulationSlider.value += animationSpeed * Time.deltaTime;

            if (!(simulationSlider.value >= 100))
            {
                return;
            }

            simulationSlider.value = 100; // Stop to upper limit
            _isPlaying = false;
            UpdatePlayButtonText();
        }

        // Button Action (Play/Pause)
        private void TogglePlay()
        {
            // If it's at the end, start from 0 (restart)
            if (simulationSlider.value >= 100)
            {
                simulationSlider.value = 0;
            }

            _isPlaying = !_isPlaying;
            UpdatePlayButtonText();
        }

        private void ResetSimulation()
        {
            _isPlaying = false;
            simulationSlider.value = 0;
            UpdatePlayButtonText();
            // Called directly because assigning 0 to a slider that already holds 0 raises no
            // onValueChanged, which would leave the display stale.
            OnSliderChanged(0); // Refersh UI
        }

        private void UpdatePlayButtonText()
        {
            if (playBtnText)
            {
                playBtnText.text = _isPlaying ? " Pause" : " Play";
            }

            //Icon Set
            if (btnImage)
            {
                btnImage.sprite = _isPlaying ? pauseSprite : playSprite;
            }
        }

        // Main Logic: Update When Slider Changes
        private void OnSliderChanged(float value)
        {
            // Slider value 0 to 100 -> Normalize to 0 to 1
            float normalizedVal = value / 100f;

            // Physics Calculation (Linear Interpolation)
            float currentHeight = Mathf.Lerp(maxHeight, 2f, normalizedVal);

            // 1. Ball Movement
            ball.position = new Vector3(
                ball.position.x,
                currentHeight,
                ball.position.z
            );

            // Ball height goes linearly from maxHeight down to 2 world units. At slider 30 with
            // maxHeight 5 it sits at 4.1, and the potential bar fills 0.7 and the kinetic bar 0.3,
            // so the two bars always add up to one full bar.
            if (epFillImage != null)
            {
                epFillImage.fillAmount = 1f - normalizedVal;
            }

            if (ekFillImage != null)
            {
                ekFillImage.fillAmount = normalizedVal;
            }

            // 2. UI Text Update
            if (heightLabel != null)
            {
                // Shows the remaining share of the run, not metres: slider 30 reads Height: 70%.
                heightLabel.text = $"Height: {100f - value:F0}%";
            }

            // 3. Box Logic (In, Mid, Out)
            if (normalizedVal <= 0.1f) // Start (position)
            {
                // Slider values up to 10 highlight box A and values of 90 and above highlight box
                // C; these two cases clear the ball label. Anything between highlights box B and
                // labels the ball B(x).
                SetActiveBox(boxA, boxB, boxC);
                ballText.text = "";
            }
            else if (normalizedVal >= 0.9f) // End (position)
            {
                SetActiveBox(boxC, boxA, boxB);
                ballText.text = "";
            }
            else // Mid (position)
            {
                SetActiveBox(boxB, boxA, boxC);
                ballText.text = "B(x)";
            }
        }

        // A function to show one box and hide the rest
        private static void SetActiveBox(CanvasGroup active, CanvasGroup other1, CanvasGroup other2)
        {
            // Each call restyles all three groups, so whichever box was highlighted before goes
            // back to normal size and faded.
            active.alpha = 1f; // Visible
            active.transform.localScale = Vector3.one * 1.1f; // Highlight

            other1.alpha = 0.4f; // Faded
            other1.transform.localScale = Vector3.one;

            other2.alpha = 0.4f; // Faded
            other2.transform.localScale = Vector3.one;
        }
    }
}
