/*
 * Simulates a train starting from rest with constant acceleration a beside a bus moving at
 * constant speed V, and shows when and where the train draws level: t = 2V/a and S = V·t. Input
 * fields and sliders feed _V and _a through shared callbacks, which refresh the TeX panels, the
 * worked solution and the distance-time graph. RunSimulation parses the inputs, computes
 * _catchTime and _catchDist, validates them and starts the clock. Update then advances
 * _currentTime each frame and moves both objects and the graph marker; at the catch time it snaps
 * both to the meeting point and pops in the catch-up image. The _suppressUI flag is raised around
 * every write to the inputs or sliders, so their listeners do not feed the value back.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using PhysicsSim;
using TMPro;
using TexDrawLib;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._TALTANOR.Scripts.Physics.Chapter2
{
    public class TrainBusCatchUp : MonoBehaviour
    {
        /// <summary>
        /// Physical distance is mapped linearly, so 0 m lands at visualStartX and the catch-up
        /// distance lands at visualEndX; the vehicles' y positions stay fixed.
        /// </summary>
        [Header("--- Visual Scale ---")]
        public float visualStartX = -8f;
        public float visualEndX   =  8f;
        public float trainVisualY =  1f;
        public float busVisualY   =  1f;

        /// <summary>
        /// Starting values for _V and _a. ApplyDefaults also falls back to them whenever the
        /// current value is not finite or not positive.
        /// </summary>
        [Header("--- Default Values ---")]
        public float defaultV = 100f;
        public float defaultA = 10f;

        [Header("--- Graph System ---")]
        public DistanceTimeGraphCard velocityGraph;

        /// <summary>
        /// Plain shows these in the plain-text labels for infinite or NaN values; Tex uses TeX
        /// symbols instead.
        /// </summary>
        [Header("--- Error Text ---")]
        public string infinityText  = "∞";
        public string undefinedText = "N/A";

        [Header("--- Object Transforms ---")]
        public Transform trainTransform;
        public Transform busTransform;

        [Header("=== BUS PANEL ===")]
        public TMP_InputField busInputV;
        public Slider         busSliderV;
        [SerializeField] private TEXDraw         busInfoTxt;

        [Header("=== TRAIN PANEL ===")]
        public TMP_InputField trainInputA;
        public Slider         trainSliderA;
        [SerializeField] private TEXDraw          eq1ExplanationTxt;
        [SerializeField] private TEXDraw          eq1ResultTxt;
        [Tooltip("Equation 2 formula:  S = V·t")]
        [SerializeField] private TEXDraw          eq2ExplanationTxt;
        [SerializeField] private TEXDraw          eq2ResultTxt;

        [Header("--- Live Labels ---")]
        [SerializeField] private TextMeshProUGUI trainVelocityLabel;
        [SerializeField] private TextMeshProUGUI busVelocityLabel;
        [SerializeField] private TextMeshProUGUI timeLabel;
        [SerializeField] private TextMeshProUGUI displacementLabel;

        [SerializeField] private TextMeshProUGUI catchUpLabel;
        [SerializeField] private Image           catchUpImage;
        [SerializeField] private TextMeshProUGUI mathText;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;

        /// <summary>
        /// The pop-in scales the image from popStartScale up to popOvershoot and back to 1,
        /// relative to its cached base scale. popUseUnscaledTime lets the pop play while
        /// Time.timeScale is 0.
        /// </summary>
        public float popDuration   = 0.45f;
        public float popOvershoot  = 1.15f;
        public float popStartScale = 0.4f;
        public bool  popUseUnscaledTime = true;

        /// <summary>
        /// Base scale and CanvasGroup are captured once in Awake, so every pop starts from, and
        /// settles back to, the image's authored scale.
        /// </summary>
        private Vector3   _catchUpBaseScale = Vector3.one;
        private Sequence  _popSeq;
        private CanvasGroup _catchUpGroup;

        private static bool IsFinite(float x)
            => !float.IsNaN(x) && !float.IsInfinity(x);

        /// <summary>
        /// Formats a value for TEXDraw and turns NaN and infinities into TeX text. This keeps the
        /// equation panels from showing the default float strings for those values.
        /// </summary>
        private static string Tex(float x, string format = "F2")
        {
            if (float.IsNaN(x)) return @"\text{undefined}";
            if (float.IsPositiveInfinity(x))  return @"\infty";
            if (float.IsNegativeInfinity(x)) return @"-\infty";
            return x.ToString(format);
        }

        private string Plain(float x, string format = "F2")
        {
            if (float.IsNaN(x)) return undefinedText;
            if (float.IsPositiveInfinity(x)) return infinityText;
            if (float.IsNegativeInfinity(x)) return "-" + infinityText;
            return x.ToString(format);
        }

        /// <summary>
        /// _V and _a are the working inputs. _catchTime and _catchDist are recomputed only by
        /// RunSimulation and by the input callbacks during a run, so they can lag the inputs while
        /// stopped.
        /// </summary>
        private float _V;
        private float _a;
        private float _catchTime;
        private float _catchDist;

        private float _currentTime;
        private bool  _isSimulating;
        /// <summary>
        /// Set while code writes to inputs or sliders; the SetupBidirectional listeners return
        /// early, so those writes do not call back into _V or _a.
        /// </summary>
        private bool  _suppressUI;

        private readonly List<SegmentResult> _segments = new List<SegmentResult>();

        /// <summary>
        /// Seeds the working values before OnEnable's ResetSimulation, which runs before Start has
        /// wired any listeners or set the slider ranges.
        /// </summary>
        private void Awake()
        {
            _V = defaultV;
            _a = defaultA;
            CacheCatchUpImage();
        }

        /// <summary>
        /// Kill(false) leaves the image wherever the pop stopped, so its scale and alpha are put
        /// back explicitly.
        /// </summary>
        private void OnDisable()
        {
            KillPop();
            RestoreCatchUpImageState();
        }

        private void OnEnable()
        {
            ResetSimulation();
        }

        private void Start()
        {
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);

            // Fixed slider spans. SetInputAndSlider and typed values widen them when a value falls
            // outside.
            SetupSliderRange(busSliderV, 0f, 300f);
            SetupSliderRange(trainSliderA, 0.1f, 50f);

            // During a run, changing V or a recomputes the catch point and the graph at once, so
            // the running animation rescales its mapping mid-flight.
            SetupBidirectional(busInputV, busSliderV, val =>
            {
                _V = val;
                if (_isSimulating) { _catchTime = 2f * _V / _a; _catchDist = _V * _catchTime; BuildGraph(); }
                UpdatePanelTexts();
                UpdateResultText();
            });

            SetupBidirectional(trainInputA, trainSliderA, val =>
            {
                _a = val;
                if (_isSimulating) { _catchTime = 2f * _V / _a; _catchDist = _V * _catchTime; BuildGraph(); }
                UpdatePanelTexts();
                UpdateResultText();
            });

            // Sets the inputs now that the listeners exist, with _suppressUI keeping the listeners
            // silent.
            ApplyDefaults();
            ResetSimulation();
        }

        /// <summary>
        /// Keeps _V and _a if they are finite and positive and otherwise falls back to the
        /// defaults. It then pushes both values to the controls without triggering their listeners.
        /// </summary>
        private void ApplyDefaults()
        {
            _suppressUI = true;

            if (!IsFinite(_V) || _V <= 0f) _V = defaultV;
            if (!IsFinite(_a) || _a <= 0f) _a = defaultA;

            SetInputAndSlider(busInputV,   busSliderV,   _V);
            SetInputAndSlider(trainInputA, trainSliderA, _a);

            _suppressUI = false;

            UpdatePanelTexts();
            UpdateResultText();
        }

        /// <summary>
        /// Passes a and V to the graph card. Invalid or non-positive inputs clear the graph instead
        /// of plotting it.
        /// </summary>
        private void BuildGraph()
        {
            if (!velocityGraph) return;

            if (!IsFinite(_a) || !IsFinite(_V) || _a <= 0f || _V <= 0f)
            {
                velocityGraph.Clear();
                return;
            }

            velocityGraph.SetData(_a, _V);
        }

        private void ClearGraph()
        {
            if (velocityGraph)
                velocityGraph.Clear();
        }

        /// <summary>
        /// Non-finite times are ignored, which leaves the marker where it was.
        /// </summary>
        private void MoveGraphMarker(float time)
        {
            if (!velocityGraph) return;
            if (!IsFinite(time)) return;

            velocityGraph.SetMarker(time);
        }

        /// <summary>
        /// Text fields win over sliders: each parsed value replaces _V or _a only if it is a finite
        /// number, otherwise the previous value stays. Example: V = 100 and a = 10 give _catchTime
        /// = 2·100/10 = 20 s and _catchDist = 100·20 = 2000 m.
        /// </summary>
        private void RunSimulation()
        {
            SafeParse(busInputV.text,   ref _V);
            SafeParse(trainInputA.text, ref _a);

            _catchTime = 2f * _V / _a;
            _catchDist = _V * _catchTime;

            // Writes the parsed values back, so the text is normalised to two decimals and the
            // slider matches, without re-entering the callbacks.
            _suppressUI = true;
            SetInputAndSlider(busInputV,   busSliderV,   _V);
            SetInputAndSlider(trainInputA, trainSliderA, _a);
            _suppressUI = false;

            UpdatePanelTexts();
            UpdateResultText();

            // On any validation error the run does not start: the graph is cleared, both vehicles
            // return to the start and the message appears in the catch-up label.
            string error = ValidateResult();
            if (error != null)
            {
                _isSimulating = false;
                _currentTime = 0f;

                ClearGraph();
                PlaceBothAtStart();
                UpdateLiveLabels(0f, 0f);

                SetCatchUpImage(false);
                if (catchUpLabel) catchUpLabel.text = error;
                return;
            }

            BuildGraph();
            PlaceBothAtStart();
            // _currentTime restarts at zero, and Update takes over once _isSimulating is set.
            _currentTime  = 0f;
            _isSimulating = true;

            UpdateLiveLabels(0f, 0f);

            SetCatchUpImage(false);
            if (catchUpLabel) catchUpLabel.text = "";
        }

        /// <summary>
        /// Returns null when the run can start; otherwise it returns the first failing check in
        /// this order: acceleration, speed, non-finite results, then a zero time. With both inputs
        /// positive and finite, a non-finite result comes from float overflow, for example a very
        /// small a making 2V/a infinite.
        /// </summary>
        private string ValidateResult()
        {
            if (_a <= 0f)
                return "⚠ Train acceleration must be > 0!";

            if (_V <= 0f)
                return "⚠ Bus velocity must be > 0!";

            if (!IsFinite(_catchTime) || !IsFinite(_catchDist))
            {
                if (float.IsInfinity(_catchTime) || float.IsInfinity(_catchDist))
                    return "⚠ Result = " + infinityText + " — acceleration big value.";

                return "⚠ Result undefined — Check the input value";
            }

            if (_catchTime <= 0f)
                return " Catch-up time 0 — Check the value.";

            return null;
        }

        /// <summary>
        /// Advances simulated time by real frame time, so one simulated second is one real second
        /// and a 20 s catch-up plays for about 20 s.
        /// </summary>
        private void Update()
        {
            if (!_isSimulating) return;

            // Stops the run if the catch values became invalid after a mid-run input change.
            if (!IsFinite(_catchTime) || _catchTime <= 0f)
            {
                _isSimulating = false;
                return;
            }

            _currentTime += Time.deltaTime;

            // At or past the catch time, both vehicles snap to the exact meeting point instead of
            // keeping the last frame's overshoot. Progress there is 1, so both sit at visualEndX.
            if (_currentTime >= _catchTime)
            {
                _isSimulating = false;

                float finalVisualX = PhysicalToVisualX(_catchDist);
                if (trainTransform) trainTransform.position = new Vector3(finalVisualX, trainVisualY, trainTransform.position.z);
                if (busTransform)   busTransform.position   = new Vector3(finalVisualX, busVisualY,   busTransform.position.z);

                // Train speed at the meeting is a·(2V/a) = 2V, twice the bus speed; for V = 100
                // that is 200 m/s.
                float finalVelocity = _a * _catchTime;

                MoveGraphMarker(_catchTime);
                UpdateLiveLabels(_catchTime, finalVelocity);

                SetCatchUpImage(true);

                if (catchUpLabel)
                    catchUpLabel.text =
                        "Time  =  " + Plain(_catchTime, "F2") + " s\n" +
                        "Distance =  " + Plain(_catchDist, "F1") + " m";

                return;
            }

            // Train position is s = ½at² from rest and bus position is s = Vt. For V = 100 and a =
            // 10 at t = 10 s, the train is at 500 m and the bus at 1000 m; they meet at 20 s and
            // 2000 m.
            float t        = _currentTime;
            float trainPos = 0.5f * _a * t * t;
            float busPos   = _V * t;

            if (trainTransform) trainTransform.position = new Vector3(PhysicalToVisualX(trainPos), trainVisualY, trainTransform.position.z);
            if (busTransform)   busTransform.position   = new Vector3(PhysicalToVisualX(busPos),   busVisualY,   busTransform.position.z);

            float currentTrainVelocity = _a * t;
            MoveGraphMarker(t);

            UpdateLiveLabels(t, currentTrainVelocity);
        }

        /// <summary>
        /// Stops the run and returns everything to its rest state. It is called from OnEnable, from
        /// Start and from the restart button.
        /// </summary>
        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime  = 0f;

            PlaceBothAtStart();

            if (catchUpLabel) catchUpLabel.text = "";
            SetCatchUpImage(false);

            ApplyDefaults();
            UpdateLiveLabels(0f, 0f);

            BuildGraph();
            MoveGraphMarker(0f);
        }

        /// <summary>
        /// Adds a CanvasGroup when the image has none, so the pop can fade its alpha.
        /// </summary>
        private void CacheCatchUpImage()
        {
            if (!catchUpImage) return;

            _catchUpBaseScale = catchUpImage.transform.localScale;

            _catchUpGroup = catchUpImage.GetComponent<CanvasGroup>();
            if (!_catchUpGroup)
                _catchUpGroup = catchUpImage.gameObject.AddComponent<CanvasGroup>();
        }

        private void KillPop()
        {
            if (_popSeq != null && _popSeq.IsActive())
                _popSeq.Kill(false);
            _popSeq = null;
        }

        private void RestoreCatchUpImageState()
        {
            if (!catchUpImage) return;

            catchUpImage.transform.localScale = _catchUpBaseScale;
            if (_catchUpGroup) _catchUpGroup.alpha = 1f;
        }

        /// <summary>
        /// Hiding restores scale and alpha before deactivating, so the next show starts from a
        /// known state. Showing builds a sequence whose total length is the clamped duration: 60%
        /// scaling up with OutBack and the fade joined over the first 45%, then 40% settling back
        /// to base. With popDuration 0.45 that is 0.27 s up, a 0.2025 s fade and a 0.18 s settle.
        /// </summary>
        private void SetCatchUpImage(bool on)
        {
            if (!catchUpImage) return;

            KillPop();

            if (!on)
            {
                RestoreCatchUpImageState();
                catchUpImage.gameObject.SetActive(false);
                return;
            }

            catchUpImage.gameObject.SetActive(true);

            Transform t = catchUpImage.transform;
            float duration = Mathf.Max(0.05f, popDuration);

            t.localScale = _catchUpBaseScale * Mathf.Max(0.01f, popStartScale);
            if (_catchUpGroup) _catchUpGroup.alpha = 0f;

            _popSeq = DOTween.Sequence();

            _popSeq.Append(
                t.DOScale(_catchUpBaseScale * popOvershoot, duration * 0.6f)
                    .SetEase(Ease.OutBack));

            if (_catchUpGroup)
                _popSeq.Join(
                    _catchUpGroup.DOFade(1f, duration * 0.45f));

            _popSeq.Append(
                t.DOScale(_catchUpBaseScale, duration * 0.4f)
                    .SetEase(Ease.InOutSine));

            _popSeq.SetUpdate(popUseUnscaledTime);
            // SetLink ties the tween to the image's GameObject, so DOTween kills it when that
            // object is destroyed.
            _popSeq.SetLink(catchUpImage.gameObject);
        }

        /// <summary>
        /// The bus label always shows _V; only the train speed and time vary.
        /// </summary>
        private void UpdateLiveLabels(float t, float trainVel)
        {
            if (trainVelocityLabel)
                trainVelocityLabel.text = "v = " + Plain(trainVel,  "F1") + " ms<sup>-1</sup>";

            if (busVelocityLabel)
                busVelocityLabel.text   = "v = " + Plain(_V,        "F1") + " ms<sup>-1</sup>";

            if (timeLabel)
                timeLabel.text          = "t = " + Plain(t,         "F1") + " s";
        }

        /// <summary>
        /// The bus panel is always refreshed. The live labels, graph rebuild and marker reset
        /// happen only while stopped, so editing during a run does not zero the running readouts.
        /// </summary>
        private void UpdatePanelTexts()
        {
            if (busInfoTxt)
                busInfoTxt.text =
                    @"\underline{\textbf{Bus}} \\" +
                    @"u = " + Tex(_V, "F1") + @"\ \text{m/s (constant)} \\" +
                    @"a = 0\ \text{m/s}^2 \\" +
                    @"S_{bus} = V \cdot t";

            if (_isSimulating) return;

            UpdateLiveLabels(0f, 0f);
            BuildGraph();
            MoveGraphMarker(0f);
        }

        /// <summary>
        /// Computes its own catch time and distance from the current inputs instead of reading
        /// _catchTime and _catchDist. The worked solution therefore follows the controls even
        /// before any run. Tex shows the infinite result of a zero acceleration as \infty.
        /// </summary>
        private void UpdateResultText()
        {
            if (!eq1ExplanationTxt) return;

            float catchTime    = 2f * _V / _a;
            float catchDisplace = _V * catchTime;

            // The word-problem text has the current a and V inserted and goes through
            // MultiLangText.Process before display.
            mathText.text = MultiLangText.Process($"একটি ট্রেন স্থির অবস্থা থেকে {_a.ToString("F2")} ms<sup>-2</sup> ত্বরণে চলতে শুরু করে। একই সময়ে অপর একটি গাড়ি {_V.ToString("F2")} ms<sup>-1</sup> সমবেগে ট্রেনের সমান্তরালে চলা শুরু করলো। ট্রেন গাড়িটাকে কত সময় পর এবং কত দূরত্বে অতিক্রম করে পেছনে ফেলবে?");

            eq1ExplanationTxt.text =
                @"\quad \Rightarrow \; \mathbf{t = \frac{2V}{a}} \\" +
                @"\quad \Rightarrow \; t = \frac{2 \times " + Tex(_V, "F1") + @"}{" + Tex(_a, "F1") + @"}";

            eq1ResultTxt.text =
                @"\quad\; \boxed{t = " + Tex(catchTime, "F2") + @"\ \text{s}}";

            eq2ExplanationTxt.text =
                @"\quad \Rightarrow \; \mathbf{S = V \times t} \\" +
                @"\quad \Rightarrow \; S = " + Tex(_V, "F1") + @" \times " + Tex(catchTime, "F2");

            eq2ResultTxt.text =
                @"\quad \; \boxed{S = " + Tex(catchDisplace, "F1") + @"\ \text{m}}";
            
            if(displacementLabel)
                displacementLabel.text = "S = " + catchDisplace.ToString("F2") + "m";
        }

        /// <summary>
        /// Maps a physical distance to scene x as a fraction of the catch distance. With _catchDist
        /// = 2000 m and the default limits, 500 m gives progress 0.25 and x = -8 + 16·0.25 = -4.
        /// Mathf.Lerp clamps progress to 0..1, and invalid input or a non-positive catch distance
        /// gives visualStartX.
        /// </summary>
        private float PhysicalToVisualX(float physS)
        {
            if (!IsFinite(physS) || !IsFinite(_catchDist) || _catchDist <= 0f)
                return visualStartX;

            float progress = physS / _catchDist;
            return Mathf.Lerp(visualStartX, visualEndX, progress);
        }

        private void PlaceBothAtStart()
        {
            if (trainTransform) trainTransform.position = new Vector3(visualStartX, trainVisualY, trainTransform.position.z);
            if (busTransform)   busTransform.position   = new Vector3(visualStartX, busVisualY,   busTransform.position.z);
        }

        /// <summary>
        /// The text is set even for non-finite values through Plain. The slider moves only for
        /// finite values, and its range is widened first so the value is not clamped.
        /// </summary>
        private void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            if (input)
                input.text = Plain(value, "F2");

            if (!slider) return;
            if (!IsFinite(value)) return;

            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;

            slider.value = value;
        }

        /// <summary>
        /// Leaves target untouched when the text is unparsable or not finite.
        /// </summary>
        private static void SafeParse(string text, ref float target)
        {
            if (float.TryParse(text, out float result) && IsFinite(result))
                target = result;
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Wires three listeners. Slider changes call the callback and mirror the value into the
        /// text unless the user is typing in the field. Every parsable edit calls the callback, and
        /// ending the edit reformats the text to two decimals; each listener returns early while
        /// _suppressUI is set.
        /// </summary>
        private void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            if (!slider || !input) return;

            slider.onValueChanged.AddListener(val =>
            {
                if (_suppressUI) return;

                onValueChange(val);
                if (!input.isFocused)
                    input.text = Plain(val, "F2");
            });

            input.onValueChanged.AddListener(text =>
            {
                if (_suppressUI) return;
                if (!float.TryParse(text, out float val)) return;
                if (!IsFinite(val)) return;

                onValueChange(val);
                // The slider follows the typed value without rewriting the text or firing its own
                // listener; normalising the text waits for onEndEdit.
                if (val > slider.maxValue) slider.maxValue = val;
                if (val < slider.minValue) slider.minValue = val;
                slider.SetValueWithoutNotify(val);
            });

            input.onEndEdit.AddListener(text =>
            {
                if (_suppressUI) return;
                if (float.TryParse(text, out float val) && IsFinite(val))
                    input.text = val.ToString("F2");
            });
        }
    }
}
