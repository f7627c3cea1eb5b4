/*
 * Interactive lab for the work relation W = F·s·cos θ: four slider-plus-text fields feed values
 * in, the controller solves for the one quantity chosen as the unknown, and it writes that answer
 * back into its field. Each frame, Update eases the shown path length, angle, force and travel
 * toward their targets, and UpdateScene redraws the bag, the force and component arrows, the
 * displacement arrow, the handle, the labels and the angle arc from those eased values. Play runs
 * a coroutine that moves travel from 0 to 1 and then pops a DOTween result panel. ResetRun and
 * LoadPreset stop that run, reload values and recompute. Awake caches transforms and arrow
 * renderers before Start wires the UI and sets _booted, and Recalculate does nothing until _booted
 * is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using Utilities.TextRenderSystem;
using UnityEngine;
using UnityEngine.UI;

public class WorkLabController : MonoBehaviour
{
    /// <summary>
    /// Quantity being solved for. Every switch on it treats any value other than W, s or F as
    /// theta.
    /// </summary>
    public enum Unknown
    {
        W,
        s,
        F,
        theta
    }

    /// <summary>
    /// Names the local axis along which an arrow model's shaft points; Arrow.LocalAxis turns it
    /// into a vector for rotation.
    /// </summary>
    public enum Axis
    {
        X,
        Y,
        Z
    }

    /// <summary>
    /// Binds one float to an optional slider and an optional text input. _ready blocks widget
    /// callbacks until Init has run, and _guard suppresses callbacks that the code's own writes to
    /// the widgets would trigger.
    /// </summary>
    [Serializable]
    public class NumberField
    {
        public GameObject root;

        public Slider slider;

        public TMP_InputField input;

        /// <summary>
        /// Bounds used to clamp typed and committed text and to set the slider range. Set itself
        /// does not clamp the stored value to them.
        /// </summary>
        [Header("Range")]
        public float min;

        public float max = 100f;

        public int decimals = 2;

        /// <summary>
        /// Last accepted value. It is not serialized, so it starts at 0, and Set's change test
        /// compares against that on the first call.
        /// </summary>
        [NonSerialized]
        public float value;

        [NonSerialized]
        private bool _guard;

        [NonSerialized]
        private bool _ready;

        /// <summary>
        /// Mirrors root's active state so SetActive is only called on a real change; starting at
        /// true assumes root begins active.
        /// </summary>
        [NonSerialized]
        private bool _activeState = true;

        private Action<float> _onChanged;

        /// <summary>
        /// Listeners are removed before being added so a second Init does not subscribe twice. The
        /// start value is shown in the widgets but onChanged is not invoked for it.
        /// </summary>
        public void Init(float startValue, Action<float> onChanged)
        {
            _onChanged = onChanged;
            if (slider)
            {
                slider.wholeNumbers = false;
                slider.minValue = min;
                slider.maxValue = max;
                slider.onValueChanged.RemoveListener(OnSlider);
                slider.onValueChanged.AddListener(OnSlider);
            }

            if (input)
            {
                // Limits keyboard input to decimal-number characters so TryParse usually sees
                // numeric text.
                input.contentType = TMP_InputField.ContentType.DecimalNumber;
                input.onValueChanged.RemoveListener(OnTyping);
                input.onValueChanged.AddListener(OnTyping);
                input.onEndEdit.RemoveListener(OnEndEdit);
                input.onEndEdit.AddListener(OnEndEdit);
            }

            this._ready = true;
            Set(startValue, true);
        }

        /// <summary>
        /// A slider drag goes through Set, which rewrites the text when the input is not focused,
        /// and then reports the new value to the owner.
        /// </summary>
        private void OnSlider(float v)
        {
            if (_guard || !_ready)
            {
                return;
            }

            Set(v, true);
            _onChanged?.Invoke(value);
        }

        /// <summary>
        /// Runs on every keystroke. Partial text that does not parse, such as an empty box or a
        /// lone minus sign, is ignored and value stays as it was. Parsed text is clamped and moves
        /// the slider, but the text is not rewritten mid-edit: with max 100, typing 150 makes value
        /// 100 while the box still reads 150 until editing ends.
        /// </summary>
        private void OnTyping(string txt)
        {
            if (_guard || !_ready)
            {
                return;
            }

            if (!TryParse(txt, out var num))
            {
                return;
            }

            value = Mathf.Clamp(num, min, max);
            _guard = true;
            if (slider)
            {
                slider.SetValueWithoutNotify(value);
            }

            _guard = false;
            _onChanged?.Invoke(value);
        }

        /// <summary>
        /// On commit, the text is replaced by the clamped and formatted number, or restored to the
        /// last value if it does not parse. The owner is notified either way, even when nothing
        /// changed.
        /// </summary>
        private void OnEndEdit(string txt)
        {
            if (!_ready)
            {
                return;
            }

            if (TryParse(txt, out var num))
            {
                Set(Mathf.Clamp(num, min, max), true);
            }
            else
            {
                Set(value, true);
            }

            _onChanged?.Invoke(value);
        }

        /// <summary>
        /// Invariant culture makes '.' the decimal mark and ',' a thousands separator, so "1,234.5"
        /// parses as 1234.5 on any system locale.
        /// </summary>
        private static bool TryParse(string t, out float v)
        {
            return float.TryParse(t, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);
        }

        public void Set(float v, bool writeToUI)
        {
            // This change test runs before value is overwritten; when the new value is within
            // 0.0001 of the old and the shown text already reads as that value, the input text is
            // left alone so reformatting does not rewrite what is shown.
            bool textUpToDate = Mathf.Abs(v - value) < 0.0001f && (!input || (TryParse(input.text, out var shown) && Mathf.Abs(shown - v) < 0.0001f));
            value = v;
            if (!writeToUI)
            {
                return;
            }

            // Raised around the widget writes so any slider or text event they raise is ignored by
            // OnSlider and OnTyping.
            this._guard = true;
            // NaN and infinite values leave the slider where it is; the slider position is clamped
            // to its own range even though value is not.
            if (slider && !float.IsNaN(v) && !float.IsInfinity(v))
            {
                slider.SetValueWithoutNotify(Mathf.Clamp(v, slider.minValue, slider.maxValue));
            }

            // A focused input is never overwritten, so the user's typing is not replaced while
            // they edit.
            if (input && !input.isFocused && !textUpToDate)
            {
                input.SetTextWithoutNotify(Fmt(v, decimals));
            }

            this._guard = false;
        }

        /// <summary>
        /// Only the bounds change; value is left as it is even when it now lies outside them.
        /// Changing the slider bounds can make the slider clamp itself and raise onValueChanged,
        /// and _guard makes OnSlider ignore that.
        /// </summary>
        public void SetRange(float newMin, float newMax)
        {
            min = newMin;
            max = newMax;
            if (slider)
            {
                _guard = true;
                slider.minValue = newMin;
                slider.maxValue = newMax;
                _guard = false;
            }
        }

        /// <summary>
        /// A field that holds the answer is hidden by deactivating root. Focus is dropped first so
        /// an edit in progress does not continue on a hidden field.
        /// </summary>
        public void SetAsAnswer(bool isAnswer, string mark)
        {
            if (input && isAnswer && input.isFocused)
            {
                input.DeactivateInputField();
            }

            if (!root)
            {
                return;
            }

            bool active = !isAnswer;
            if (_activeState != active)
            {
                _activeState = active;
                root.SetActive(active);
            }
        }

        /// <summary>
        /// Rounds to d decimals, then "0.####" drops trailing zeros and shows at most four
        /// decimals. For example Fmt(2.50f, 2) gives "2.5", Fmt(10f, 2) gives "10" and
        /// Fmt(43.299999f, 1) gives "43.3". NaN or infinity shows a dash.
        /// </summary>
        public static string Fmt(float x, int d)
        {
            if (float.IsNaN(x) || float.IsInfinity(x))
            {
                return "—";
            }

            return Math.Round(x, d).ToString("0.####", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Drives one arrow model. The model's transform is placed at the tip point and, optionally,
    /// turned so forwardAxis points from root to tip. root, tip and visible record what was last
    /// drawn.
    /// </summary>
    [Serializable]
    public class Arrow
    {
        /// <summary>
        /// Renderers are assumed enabled at start; SetVisible only touches them when the wanted
        /// state differs from this.
        /// </summary>
        [NonSerialized]
        private bool _visState = true;

        public Transform target;

        public Axis forwardAxis = Axis.Z;

        public bool rotateToDirection = true;

        /// <summary>
        /// Arrows shorter than this are hidden rather than drawn as a stub.
        /// </summary>
        public float minLength = 0.02f;

        [NonSerialized]
        private Renderer[] _rends;

        [NonSerialized]
        private bool _cached;

        [NonSerialized]
        public Vector3 root;

        [NonSerialized]
        public Vector3 tip;

        [NonSerialized]
        public bool visible;

        /// <summary>
        /// Uses Unity's object truth test, so a destroyed target also counts as unassigned.
        /// </summary>
        public bool Assigned => target;

        /// <summary>
        /// Runs at most once. Reparenting keeps world position, so the arrow stays where it was but
        /// no longer follows its old parent, for example a moving bag. Renderers are collected
        /// including inactive children so all of them can be toggled later.
        /// </summary>
        public void Cache(Transform newParent)
        {
            if (!target || _cached)
            {
                return;
            }

            if (newParent && target.parent != newParent)
            {
                target.SetParent(newParent, true);
            }

            _rends = target.GetComponentsInChildren<Renderer>(true);
            _cached = true;
        }

        private Vector3 LocalAxis
        {
            get
            {
                if (forwardAxis == Axis.X)
                {
                    return Vector3.right;
                }

                if (forwardAxis == Axis.Y)
                {
                    return Vector3.up;
                }

                return Vector3.forward;
            }
        }

        /// <summary>
        /// Hides the arrow when the length is not finite or below minLength, or when the direction
        /// is near zero. For example, the cos component at θ = 90° has a length of about 0 and is
        /// hidden. Otherwise the tip is origin plus the unit direction times length, and
        /// FromToRotation maps the model's axis onto that direction.
        /// </summary>
        public void Show(Vector3 origin, Vector3 dir, float length)
        {
            if (!target)
            {
                return;
            }

            if (!_cached)
            {
                Cache(null);
            }

            if (float.IsNaN(length) || float.IsInfinity(length) || length < minLength || dir.sqrMagnitude < 1E-08f)
            {
                root = origin;
                tip = origin;
                visible = false;
                SetVisible(on: false);
                return;
            }

            Vector3 normalized = dir.normalized;
            root = origin;
            tip = origin + normalized * length;
            visible = true;
            SetVisible(on: true);
            target.position = tip;
            if (rotateToDirection)
            {
                target.rotation = Quaternion.FromToRotation(LocalAxis, normalized);
            }
        }

        /// <summary>
        /// Same as Show, but takes two points. When applyRotation is false the arrow keeps its
        /// current rotation; the displacement arrow in X-only mode uses that.
        /// </summary>
        public void ShowBetween(Vector3 rootPoint, Vector3 tipPoint, bool applyRotation = true)
        {
            if (!target)
            {
                return;
            }

            if (!_cached)
            {
                Cache(null);
            }

            Vector3 vector = tipPoint - rootPoint;
            float magnitude = vector.magnitude;
            if (float.IsNaN(magnitude) || float.IsInfinity(magnitude) || magnitude < minLength)
            {
                root = rootPoint;
                tip = rootPoint;
                visible = false;
                SetVisible(on: false);
            }
            else
            {
                root = rootPoint;
                tip = tipPoint;
                visible = true;
                SetVisible(on: true);
                target.position = tipPoint;
                if (applyRotation && rotateToDirection)
                {
                    target.rotation = Quaternion.FromToRotation(LocalAxis, vector / magnitude);
                }
            }
        }

        /// <summary>
        /// Only visibility changes; root and tip keep their last values.
        /// </summary>
        public void Hide()
        {
            if (!target)
            {
                return;
            }

            if (!_cached)
            {
                Cache(null);
            }

            visible = false;
            SetVisible(on: false);
        }

        /// <summary>
        /// Does nothing before Cache has filled _rends. Entries whose renderer has been destroyed
        /// are skipped.
        /// </summary>
        private void SetVisible(bool on)
        {
            if (_rends != null && _visState != on)
            {
                _visState = on;
                for (int i = 0; i < _rends.Length; i++)
                {
                    if (_rends[i])
                    {
                        _rends[i].enabled = on;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One scenario. Recalculate overwrites the field named by find, so its stored value only
    /// matters as a starting figure; unset fields keep their defaults, such as W = 0.
    /// </summary>
    [Serializable]
    public class Preset
    {
        public Unknown find;

        [TextArea(2, 4)]
        public string question;

        public float F = 2f;

        public float s = 5f;

        public float theta = 60f;

        public float W;
    }

    private const string ColF = "#38BDF8";

    private const string ColSd = "#DFFF00";

    private const string ColTh = "#F97316";

    private const string ColW = "#22C35D";

    private const string ColResult = "#FFFFFF";

    /// <summary>
    /// Moved along the controller's right axis by the displayed path times the travel fraction.
    /// </summary>
    public Transform bag;

    /// <summary>
    /// Its offset from the bag, captured in the bag's local space, is where the force and component
    /// arrows start.
    /// </summary>
    public Transform ropeAnchor;

    /// <summary>
    /// Gives the bag's start position. It must not be a child of the bag, because then it would
    /// move with the bag; CacheTransforms checks for that.
    /// </summary>
    public Transform startMarker;

    /// <summary>
    /// Local offset from the start position, turned into world space by the controller, used for
    /// the displacement arrow when X-only mode is off or no base was captured.
    /// </summary>
    public Vector3 dispArrowOffset = new Vector3(0f, 0.02f, 1.4f);

    /// <summary>
    /// When on, the displacement arrow runs from its captured world position along world X and
    /// keeps its own rotation.
    /// </summary>
    public bool dispArrowXOnly = true;

    /// <summary>
    /// When on, the arrows are reparented to this controller at cache time.
    /// </summary>
    public bool detachArrowsAtStart = true;

    [Header("Arrows")]
    public Arrow forceArrow;

    public Arrow cosArrow;

    public Arrow sinArrow;

    public Arrow dispArrow;

    public LineRenderer arcLine;

    public Transform arcPivot;

    public float arcRadius = 1.6f;

    [Range(4f, 64f)]
    public int arcSegments = 20;

    /// <summary>
    /// In degrees; the arc is hidden for smaller or NaN angles.
    /// </summary>
    public float minArcAngle = 5f;

    /// <summary>
    /// The force arrow length is max(minForceArrowUnits, |F| / newtonsPerUnit × arrowLengthScale).
    /// F = 2 with 20 N per unit and scale 2.5 gives 0.25, which is raised to 2.
    /// </summary>
    public float arrowLengthScale = 2.5f;

    public float minForceArrowUnits = 2f;

    public float dispArrowLengthScale = 1f;

    public Transform handleVisual;
    /// <summary>
    /// Added to the displayed angle before the handle is turned about the controller's forward
    /// axis; invertHandleZ negates the angle first.
    /// </summary>
    public float handleZOffset = 0.0f;
    public bool  invertHandleZ = false;
    public bool rotateHandleToForce = true;

    public bool smoothMotion = true;

    [Range(0.02f, 0.6f)]
    public float smoothTime = 0.12f;

    public float newtonsPerUnit = 20f;

    /// <summary>
    /// Together with maxPathUnits and the soft limit, converts metres into the world distance the
    /// bag travels; see PathUnits.
    /// </summary>
    public float metersPerUnit = 1f;

    public float maxPathUnits = 8f;

    public bool softLimitPath = true;

    public float softLimitGain = 1.5f;

    /// <summary>
    /// Maps dropdown index to unknown. Entry 0 is the mode forced on Start and on every later
    /// enable.
    /// </summary>
    public Unknown[] dropdownOrder = new Unknown[4]
    {
        Unknown.W,
        Unknown.s,
        Unknown.F,
        Unknown.theta
    };

    /// <summary>
    /// When on, SetupFields replaces the inspector ranges and decimals of all four fields.
    /// </summary>
    public bool useRecommendedRanges = true;

    public TMP_Dropdown solveForDropdown;

    public bool overwriteDropdownOptions;

    public NumberField forceField;

    public NumberField dispField;

    public NumberField angleField;

    public NumberField workField;

    public float playSeconds = 2.5f;

    [Header("Text")]
    public TMP_Text hintText;

    public TMP_Text givenText;

    public TEXDraw stepsText;

    public TEXDraw answerText;

    public TMP_Text componentText;

    [Header("Scene labels")]
    public TMP_Text fLabel;

    public TMP_Text fCosLabel;

    public TMP_Text fSinLabel;

    public TMP_Text thetaLabel;

    public TMP_Text sLabel;

    [Header("Buttons")]
    public Button playButton;

    public Button resetButton;

    /// <summary>
    /// Working values. Recalculate overwrites the one named by solveFor, and that result can be NaN
    /// when the formula cannot be solved.
    /// </summary>
    [Header("Starting values")]
    public Unknown solveFor;

    public float F = 2f;

    public float s = 5f;

    public float theta = 60f;

    public float W = 5f;

    [Header("Result Panel Popup (DOTween)")]
    [SerializeField]
    private TextMeshProUGUI resultLabel;

    [SerializeField]
    private Image resultPanel;

    [SerializeField]
    private TextMeshProUGUI resultBanglaText;

    [SerializeField]
    private float resultPopDuration = 0.35f;

    [SerializeField]
    private float resultPopStartScale = 0.6f;

    [SerializeField]
    private Ease resultPopEase = Ease.OutBack;

    public TMP_Text questionLabel;

    /// <summary>
    /// ApplyDefaultsForMode takes the first preset whose find matches, so through the dropdown only
    /// the first preset per mode is reached; the later W presets are reached only by LoadPreset.
    /// Worked: preset 1 gives s = 10 / (5 × 0.5) = 4; preset 3 gives cos θ = 43.3 / 50 = 0.866,
    /// which is about 30°.
    /// </summary>
    public Preset[] presets = new Preset[7]
    {
        new Preset
        {
            find = Unknown.W,
            F = 2f,
            s = 5f,
            theta = 60f
        },
        new Preset
        {
            find = Unknown.s,
            F = 5f,
            W = 10f,
            theta = 60f
        },
        new Preset
        {
            find = Unknown.F,
            s = 5f,
            W = 20f,
            theta = 60f
        },
        new Preset
        {
            find = Unknown.theta,
            F = 10f,
            s = 5f,
            W = 43.3f
        },
        new Preset
        {
            find = Unknown.W,
            F = 40f,
            s = 60f,
            theta = 45f
        },
        new Preset
        {
            find = Unknown.W,
            F = 200f,
            s = 30f,
            theta = 90f
        },
        new Preset
        {
            find = Unknown.W,
            F = 80f,
            s = 15f,
            theta = 180f
        }
    };

    /// <summary>
    /// Refreshed on every UpdateScene; DrawArc and the public arc helpers measure from it.
    /// </summary>
    [System.NonSerialized]
    public Vector3 anchorPoint;

    [System.NonSerialized]
    public Vector3 dispStartPoint;

    /// <summary>
    /// Written in UpdateScene and used by GetAngleArc and GetAngleLabelPoint to build the arc in
    /// the same plane as the arrows.
    /// </summary>
    [System.NonSerialized]
    public Vector3 forceDirection = Vector3.right;

    [System.NonSerialized]
    public Vector3 displacementDirection = Vector3.right;

    [System.NonSerialized]
    public Vector3 perpendicularDirection = Vector3.up;

    /// <summary>
    /// The _v fields are the displayed, eased values that UpdateScene draws from; the _sd fields
    /// hold the SmoothDamp velocities that belong to them.
    /// </summary>
    private float _vPath;

    private float _vTheta;

    private float _vForce;

    private float _vTravel;

    private float _sdPath;

    private float _sdTheta;

    private float _sdForce;

    private float _sdTravel;

    /// <summary>
    /// False until the first StepSmoothing call, which snaps the displayed values straight to their
    /// targets instead of easing from zero.
    /// </summary>
    private bool _primed;

    private Vector3 _dispBasePos;

    private bool _dispBaseReady;

    private Quaternion _handleBaseRot = Quaternion.identity;

    private Vector3 _startPos;

    private Vector3 _anchorLocal;

    /// <summary>
    /// Progress of a run from 0 to 1. It stays 1 after a run finishes and is set back to 0 by
    /// reset, preset loading or a new run.
    /// </summary>
    private float _travel;

    private Coroutine _play;

    /// <summary>
    /// Starts true so the first Update after boot draws the scene even if nothing is moving.
    /// </summary>
    private bool _sceneDirty = true;

    private CanvasGroup _resultCg;

    private RectTransform _resultRt;

    private DG.Tweening.Sequence _resultSeq;

    private bool _resultShown;

    /// <summary>
    /// -1 forces DrawArc to allocate its point buffer on the first draw.
    /// </summary>
    private int _arcCount = -1;

    private float _arcAngle = float.NaN;

    /// <summary>
    /// Assumes the line renderer starts enabled, so DrawArc only toggles it on a real change.
    /// </summary>
    private bool _arcOn = true;

    /// <summary>
    /// Last values written to each scene label. Starting at NaN makes Differs report a change for
    /// the first finite value.
    /// </summary>
    private float _lblF = float.NaN;

    private float _lblCos = float.NaN;

    private float _lblSin = float.NaN;

    private float _lblTheta = float.NaN;

    private float _lblS = float.NaN;

    /// <summary>
    /// Set at the end of Start. Until then Update and Recalculate do nothing, and OnEnable, which
    /// runs before the first Start, does not reset.
    /// </summary>
    private bool _booted;

    private bool _running;

    private Transform _tr;

    private Vector3[] _arcPts;

    /// <summary>
    /// Returns the eased angle being drawn, which can lag behind the solved theta.
    /// </summary>
    public float DisplayedAngle => _vTheta;

    /// <summary>
    /// Wraps a value, shown with one decimal, in a TEXDraw colour command; Val(hex, 2.46f) gives
    /// "{\color{hex}2.5}".
    /// </summary>
    private static string Val(string hex, float v)
    {
        return "{\\color{" + hex + "}" + v.ToString("F1") + "}";
    }

    private static void SetTex(TEXDraw t, string s)
    {
        if (t != null)
        {
            t.text = s;
        }
    }

    /// <summary>
    /// Caching comes first so Validate can read the arrow targets. The result panel is also hidden
    /// from the first frame.
    /// </summary>
    private void Awake()
    {
        _tr = base.transform;
        CacheTransforms();
        Validate();
        CacheResultPanel();
    }

    /// <summary>
    /// Kills the result tween on disable; on the next enable, ForceFirstMode resets the lab to the
    /// first mode.
    /// </summary>
    private void OnDisable()
    {
        _resultSeq?.Kill();
        _resultSeq = null;
    }

    private void OnEnable()
    {
        if (_booted)
        {
            ForceFirstMode();
        }
    }

    /// <summary>
    /// The dropdown and fields are wired before _booted is set, so nothing they do here triggers a
    /// recompute. ForceFirstMode then loads the first mode's preset and computes once.
    /// </summary>
    private void Start()
    {
        SetupDropdown();
        SetupFields();
        if (playButton)
        {
            playButton.onClick.RemoveListener(Play);
            playButton.onClick.AddListener(Play);
        }

        if (resetButton)
        {
            resetButton.onClick.RemoveListener(ResetRun);
            resetButton.onClick.AddListener(ResetRun);
        }

        _booted = true;
        ForceFirstMode();
    }

    /// <summary>
    /// The dropdown is set without notification so OnDropdown does not run ApplyMode and ResetRun a
    /// second time.
    /// </summary>
    private void ForceFirstMode()
    {
        if (dropdownOrder != null && dropdownOrder.Length != 0)
        {
            solveFor = dropdownOrder[0];
        }

        if (solveForDropdown)
        {
            solveForDropdown.SetValueWithoutNotify(0);
        }

        ApplyMode();
        ResetRun();
    }

    /// <summary>
    /// When no preset matches the mode, the current values are kept but are still pushed into all
    /// four fields.
    /// </summary>
    private void ApplyDefaultsForMode()
    {
        if (presets == null)
        {
            return;
        }

        for (int i = 0; i < presets.Length; i++)
        {
            if (presets[i] != null && presets[i].find == solveFor)
            {
                F = presets[i].F;
                s = presets[i].s;
                theta = presets[i].theta;
                W = presets[i].W;
                break;
            }
        }

        forceField.Set(F, true);
        dispField.Set(s, true);
        angleField.Set(theta, true);
        workField.Set(W, true);
    }

    /// <summary>
    /// Unscaled time keeps the easing running while timeScale is 0. The step is clamped to at most
    /// 1/30 s so a frame hitch cannot make the motion jump. The scene is only redrawn while
    /// something is still easing or has been marked dirty.
    /// </summary>
    private void Update()
    {
        if (_booted && (StepSmoothing(Mathf.Clamp(Time.unscaledDeltaTime, 0.0001f, 0.0333f)) || _sceneDirty))
        {
            _sceneDirty = false;
            UpdateScene();
        }
    }

    [ContextMenu("Capture Handle Base Rotation")]
    public void CaptureHandleBase()
    {
        // The handle's rotation at this moment becomes the base that UpdateScene rotates from.
        _handleBaseRot = handleVisual != null ? handleVisual.rotation : Quaternion.identity;
    }

    [ContextMenu("Set Start Here")]
    public void SetStartHere()
    {
        if (bag)
        {
            _startPos = bag.position;
        }

        // The run progress and its easing are zeroed so the bag is drawn exactly at the new start.
        _travel = (_vTravel = (_sdTravel = 0f));
        _sceneDirty = true;
    }

    /// <summary>
    /// The start position comes from a marker outside the bag, otherwise from the bag's position,
    /// otherwise from this controller. The rope anchor is stored in the bag's local space so it
    /// follows the bag, with 0.9 units up as the fallback. The arrows are cached, and possibly
    /// reparented, before CaptureDispBase reads the displacement arrow's world position.
    /// </summary>
    private void CacheTransforms()
    {
        if (!_tr)
        {
            _tr = base.transform;
        }

        if (startMarker && bag && startMarker.IsChildOf(bag))
        {
            Debug.LogWarning("[WorkLab] Start Marker '" + startMarker.name + "' is a child of the bag, so it moves with the bag and breaks the maths. Using the bag's current position as the start instead. Fix: put an empty GameObject OUTSIDE the bag and assign it to Start Marker.", this);
            _startPos = bag.position;
        }
        else if (startMarker)
        {
            _startPos = startMarker.position;
        }
        else if (bag)
        {
            _startPos = bag.position;
        }
        else
        {
            _startPos = _tr.position;
        }

        if (bag && ropeAnchor)
        {
            _anchorLocal = bag.InverseTransformPoint(ropeAnchor.position);
        }
        else
        {
            _anchorLocal = new Vector3(0f, 0.9f, 0f);
        }

        CaptureHandleBase();
        Transform newParent = (detachArrowsAtStart ? _tr : null);
        forceArrow.Cache(newParent);
        cosArrow.Cache(newParent);
        sinArrow.Cache(newParent);
        dispArrow.Cache(newParent);
        CaptureDispBase();
    }

    private void Validate()
    {
        if (!bag)
        {
            Debug.LogError("[WorkLab] Bag is not assigned.", this);
        }

        if (!ropeAnchor)
        {
            Debug.LogWarning("[WorkLab] Rope Anchor is empty; a point above the bag will be used.", this);
        }

        // Maps each assigned arrow transform to the first slot that used it, so a second slot that
        // uses the same object is reported.
        Dictionary<Transform, string> dictionary = new Dictionary<Transform, string>();
        CheckDup(dictionary, forceArrow.target, "Force Arrow");
        CheckDup(dictionary, cosArrow.target, "Cos Arrow");
        CheckDup(dictionary, sinArrow.target, "Sin Arrow");
        CheckDup(dictionary, dispArrow.target, "Disp Arrow");
        if (!cosArrow.Assigned)
        {
            Debug.LogWarning("[WorkLab] Cos Arrow is empty, so the F cos(theta) arrow will not show. Duplicate an arrow, give it a green material and assign it here.", this);
        }
    }

    private static void CheckDup(Dictionary<Transform, string> seen, Transform t, string slot)
    {
        if (t == null)
        {
            return;
        }

        if (seen.TryGetValue(t, out var value))
        {
            Debug.LogError("[WorkLab] The same object '" + t.name + "' is assigned to two slots: " + value + " and " + slot + ". Use a separate arrow for each.");
        }
        else
        {
            seen[t] = slot;
        }
    }

    /// <summary>
    /// Recommended ranges: force and displacement 0–100, angle 0–180 with one decimal, work −100 to
    /// 100. Each callback stores its value and recomputes. The answer's field is hidden, so changes
    /// normally arrive only from the given quantities.
    /// </summary>
    private void SetupFields()
    {
        if (useRecommendedRanges)
        {
            forceField.min = 0f;
            forceField.max = 100f;
            forceField.decimals = 2;
            dispField.min = 0f;
            dispField.max = 100f;
            dispField.decimals = 2;
            angleField.min = 0f;
            angleField.max = 180f;
            angleField.decimals = 1;
            workField.min = -100f;
            workField.max = 100f;
            workField.decimals = 2;
        }

        forceField.Init(F, delegate(float v)
        {
            F = v;
            Recalculate();
        });
        dispField.Init(s, delegate(float v)
        {
            s = v;
            Recalculate();
        });
        angleField.Init(theta, delegate(float v)
        {
            theta = v;
            Recalculate();
        });
        workField.Init(W, delegate(float v)
        {
            W = v;
            Recalculate();
        });
    }

    private void SetupDropdown()
    {
        if (!solveForDropdown)
        {
            return;
        }

        if (overwriteDropdownOptions)
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>(dropdownOrder.Length);
            for (int i = 0; i < dropdownOrder.Length; i++)
            {
                list.Add(FullName(dropdownOrder[i]));
            }

            solveForDropdown.ClearOptions();
            solveForDropdown.AddOptions(list);
        }

        // IndexOf gives -1 when solveFor is not in dropdownOrder, and the Max call turns that into
        // option 0.
        int num = Array.IndexOf(dropdownOrder, solveFor);
        solveForDropdown.SetValueWithoutNotify(Mathf.Max(0, num));
        solveForDropdown.onValueChanged.RemoveListener(OnDropdown);
        solveForDropdown.onValueChanged.AddListener(OnDropdown);
    }

    /// <summary>
    /// Clamping stops an out-of-range index when the dropdown has more options than dropdownOrder.
    /// ResetRun then loads the new mode's preset values.
    /// </summary>
    private void OnDropdown(int i)
    {
        if (dropdownOrder != null && dropdownOrder.Length != 0)
        {
            solveFor = dropdownOrder[Mathf.Clamp(i, 0, dropdownOrder.Length - 1)];
            ApplyMode();
            ResetRun();
        }
    }

    /// <summary>
    /// Solves W = F·s·cos θ for the unknown. With F = 2, s = 5 and θ = 60°: W = 2 × 5 × 0.5 = 5.
    /// Near-zero divisors give NaN; for example, solving for s at 90° gives a cos that is only
    /// float noise, and the result is NaN. For θ the ratio W/(F·s) is clamped to [-1, 1], so F =
    /// 10, s = 5, W = 60 gives a ratio of 1.2, which becomes 1 and yields 0° rather than NaN.
    /// 57.29578 converts radians to degrees.
    /// </summary>
    [ContextMenu("Recalculate")]
    public void Recalculate()
    {
        if (!_booted)
        {
            return;
        }

        float cos = Mathf.Cos(theta * Mathf.Deg2Rad);
        switch (solveFor)
        {
        case Unknown.W:
            W = F * s * cos;
            break;
        case Unknown.s:
            s = ((Mathf.Abs(cos) < 1E-06f || Mathf.Abs(F) < 1E-06f) ? float.NaN : (W / (F * cos)));
            break;
        case Unknown.F:
            F = ((Mathf.Abs(cos) < 1E-06f || Mathf.Abs(s) < 1E-06f) ? float.NaN : (W / (s * cos)));
            break;
        default:
            theta = ((!(Mathf.Abs(F * s) < 1E-06f)) ? (Mathf.Acos(Mathf.Clamp(W / (F * s), -1f, 1f)) * 57.29578f) : float.NaN);
            break;
        }

        WriteAnswerBack();
        // Any open result panel is hidden because the values it showed have changed.
        if (_resultShown)
        {
            HideResultPanelInstant();
        }

        // On the first recompute the eased values snap to the targets so the scene does not
        // animate in from zero.
        if (!_primed)
        {
            StepSmoothing(0f);
        }

        _sceneDirty = true;
        UpdateScene();
        UpdateTexts();
    }

    /// <summary>
    /// Only the solved field is written; the given fields keep what the user entered.
    /// </summary>
    private void WriteAnswerBack()
    {
        switch (solveFor)
        {
        case Unknown.W:
            workField.Set(W, true);
            break;
        case Unknown.s:
            dispField.Set(s, true);
            break;
        case Unknown.F:
            forceField.Set(F, true);
            break;
        case Unknown.theta:
            angleField.Set(theta, true);
            break;
        }
    }

    /// <summary>
    /// Hides the answer's field. When solving for s or F the angle is capped at 89° so cos θ stays
    /// above zero; solving for W or θ allows up to 180°. The cap is applied before the angle field
    /// is written so it shows the capped value. A NaN theta fails the comparison and is left as it
    /// is.
    /// </summary>
    private void ApplyMode()
    {
        forceField.SetAsAnswer(solveFor == Unknown.F, "");
        dispField.SetAsAnswer(solveFor == Unknown.s, "");
        angleField.SetAsAnswer(solveFor == Unknown.theta, "");
        workField.SetAsAnswer(solveFor == Unknown.W, "");
        bool allowObtuse = solveFor == Unknown.W || solveFor == Unknown.theta;
        angleField.SetRange(0f, allowObtuse ? 180f : 89f);
        if (!allowObtuse && theta > 89f)
        {
            theta = 89f;
        }

        angleField.Set(theta, true);
        _sceneDirty = true;
    }

    /// <summary>
    /// Converts |metres| into world units. With metersPerUnit 1, maxPathUnits 8 and gain 1.5: s = 5
    /// gives 5. s = 60 gives 8 + log10(53) × 1.5, about 10.59, with the soft limit, or exactly 8
    /// without it. A non-finite input keeps the current displayed path.
    /// </summary>
    private float PathUnits(float meters)
    {
        if (float.IsNaN(meters) || float.IsInfinity(meters))
        {
            return _vPath;
        }

        float num = Mathf.Abs(meters) / Mathf.Max(0.0001f, metersPerUnit);
        if (num <= maxPathUnits)
        {
            return num;
        }

        if (!softLimitPath)
        {
            return maxPathUnits;
        }

        return maxPathUnits + Mathf.Log10(1f + (num - maxPathUnits)) * softLimitGain;
    }

    /// <summary>
    /// Two NaNs count as equal and NaN against a number counts as different; otherwise values
    /// differ when more than 0.0002 apart.
    /// </summary>
    private static bool Differs(float a, float b)
    {
        bool aNaN = float.IsNaN(a);
        bool bNaN = float.IsNaN(b);
        if (aNaN || bNaN)
        {
            return aNaN != bNaN;
        }

        return Mathf.Abs(a - b) > 0.0002f;
    }

    /// <summary>
    /// Returns true when the displayed values moved, which means the scene needs redrawing. NaN or
    /// infinite targets keep the previous displayed angle or force, and force is eased as a
    /// magnitude. With smoothing off, or dt = 0 as Recalculate passes, values snap and the result
    /// reports whether anything changed.
    /// </summary>
    private bool StepSmoothing(float dt)
    {
        float path = PathUnits(s);
        float target = (float.IsNaN(theta) ? _vTheta : theta);
        float force = ((float.IsNaN(F) || float.IsInfinity(F)) ? _vForce : Mathf.Abs(F));
        if (!_primed)
        {
            _vPath = path;
            _vTheta = target;
            _vForce = force;
            _vTravel = _travel;
            _primed = true;
            return true;
        }

        if (!smoothMotion || dt <= 0f)
        {
            bool result = Differs(_vPath, path) || Differs(_vTheta, target) || Differs(_vForce, force) || Differs(_vTravel, _travel);
            _vPath = path;
            _vTheta = target;
            _vForce = force;
            _vTravel = _travel;
            return result;
        }

        float smooth = Mathf.Max(0.02f, smoothTime);
        float nextPath = Mathf.SmoothDamp(_vPath, path, ref _sdPath, smooth, float.PositiveInfinity, dt);
        float nextTheta = Mathf.SmoothDampAngle(_vTheta, target, ref _sdTheta, smooth, float.PositiveInfinity, dt);
        float nextForce = Mathf.SmoothDamp(_vForce, force, ref _sdForce, smooth, float.PositiveInfinity, dt);
        // During a run, travel follows the coroutine exactly so the run's timing drives the bag.
        // At other times it eases at 0.6 × smoothTime, so after a reset the bag slides back to the
        // start.
        float nextTravel = (_running ? _travel : Mathf.SmoothDamp(_vTravel, _travel, ref _sdTravel, smooth * 0.6f, float.PositiveInfinity, dt));
        if (Differs(nextPath, _vPath) || Differs(nextTheta, _vTheta) || Differs(nextForce, _vForce) || Differs(nextTravel, _vTravel))
        {
            _vPath = nextPath;
            _vTheta = nextTheta;
            _vForce = nextForce;
            _vTravel = nextTravel;
            return true;
        }

        // Once every step is within tolerance, the values snap exactly to their targets and the
        // velocities are zeroed. The next change then starts from rest, and Update stops
        // redrawing.
        _vPath = path;
        _vTheta = target;
        _vForce = force;
        _vTravel = _travel;
        _sdPath = (_sdTheta = (_sdForce = (_sdTravel = 0f)));
        return false;
    }

    /// <summary>
    /// The bag moves along the controller's right axis by path × travel. Force points at the
    /// displayed angle in the right–up plane. The cos component flips to the left when cos &lt; 0:
    /// at θ = 120° it points left with half the force arrow's length. The displacement arrow grows
    /// with travel only during a run; otherwise it is drawn full length, so s is visible before
    /// Play.
    /// </summary>
    private void UpdateScene()
    {
        float rad = _vTheta * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad);
        float sin = Mathf.Sin(rad);
        Vector3 right = _tr.right;
        Vector3 up = _tr.up;
        float path = _vPath;
        if (bag)
        {
            bag.position = _startPos + (right * (path * Mathf.Clamp01(_vTravel)));
        }

        // Without a bag, the anchor is a point 0.9 units above the start along the controller's up
        // axis.
        Vector3 anchor = (bag ? bag.TransformPoint(_anchorLocal) : (_startPos + up * 0.9f));
        anchorPoint = anchor;
        float perUnit = Mathf.Max(0.0001f, newtonsPerUnit);
        Vector3 forceDir = (right * cos + up * sin).normalized;
        float forceLength = Mathf.Max(minForceArrowUnits, _vForce / perUnit * Mathf.Max(0.01f, arrowLengthScale));
        forceDirection = forceDir;
        displacementDirection = right;
        perpendicularDirection = up;
        forceArrow.Show(anchor, forceDir, forceLength);
        cosArrow.Show(anchor, right * ((cos < 0f) ? (-1f) : 1f), Mathf.Abs(forceLength * cos));
        sinArrow.Show(anchor, up, Mathf.Abs(forceLength * sin));
        float travel = (_running ? Mathf.Clamp01(_vTravel) : 1f);
        float dispLength = path * Mathf.Max(0.01f, dispArrowLengthScale) * travel;
        if (dispArrowXOnly && _dispBaseReady)
        {
            dispStartPoint = _dispBasePos;
            Vector3 tipPoint = new Vector3(_dispBasePos.x + dispLength, _dispBasePos.y, _dispBasePos.z);
            dispArrow.ShowBetween(dispStartPoint, tipPoint, applyRotation: false);
        }
        else
        {
            dispStartPoint = _startPos + _tr.TransformVector(dispArrowOffset);
            dispArrow.Show(dispStartPoint, right, dispLength);
        }

        if (rotateHandleToForce && handleVisual != null)
        {
            float angle = handleZOffset + (invertHandleZ ? -_vTheta : _vTheta);
            handleVisual.rotation = Quaternion.AngleAxis(angle, _tr.forward) * _handleBaseRot;
        }

        UpdateSceneLabels();
        DrawArc(_vTheta, right, up);
    }

    /// <summary>
    /// Labels use the solved values rather than the eased ones, so they show exact numbers while
    /// the arrows are still animating. Text is rewritten only when a value changes beyond the
    /// Differs tolerance.
    /// </summary>
    private void UpdateSceneLabels()
    {
        float cos = Mathf.Cos(theta * Mathf.Deg2Rad);
        float sin = Mathf.Sin(theta * Mathf.Deg2Rad);
        if (fLabel && Differs(_lblF, F))
        {
            _lblF = F;
            fLabel.text = "F = " + N(F) + " N";
        }

        if (fCosLabel)
        {
            float fCos = F * cos;
            if (Differs(_lblCos, fCos))
            {
                _lblCos = fCos;
                fCosLabel.text = "F cos θ = " + N(fCos) + " N";
            }
        }

        if (fSinLabel)
        {
            float fSin = F * sin;
            if (Differs(_lblSin, fSin))
            {
                _lblSin = fSin;
                fSinLabel.text = "F sin θ = " + N(fSin) + " N";
            }
        }

        if (thetaLabel && Differs(_lblTheta, theta))
        {
            _lblTheta = theta;
            thetaLabel.text = "θ = " + N(theta, 1) + "°";
        }

        if (sLabel && Differs(_lblS, s))
        {
            _lblS = s;
            sLabel.text = "s = " + N(s) + " m";
        }
    }

    /// <summary>
    /// Draws the angle as points rotating from the forward direction toward up around the pivot.
    /// With 20 segments the step is 1/19, and point i sits at ang × i/19 degrees. The point buffer
    /// is reallocated only when the segment count changes.
    /// </summary>
    private void DrawArc(float ang, Vector3 forward, Vector3 up)
    {
        if (!arcLine)
        {
            return;
        }

        bool show = !float.IsNaN(ang) && ang >= minArcAngle;
        if (_arcOn != show)
        {
            _arcOn = show;
            arcLine.enabled = show;
        }

        if (!show)
        {
            return;
        }

        int segments = Mathf.Max(4, arcSegments);
        if (_arcPts == null || _arcCount != segments)
        {
            _arcPts = new Vector3[segments];
            _arcCount = segments;
            arcLine.positionCount = segments;
            arcLine.useWorldSpace = true;
            _arcAngle = float.NaN;
        }

        // Falls back to the force anchor so the arc starts where the arrows start.
        Vector3 pivot = (arcPivot ? arcPivot.position : anchorPoint);
        float step = 1f / (segments - 1);
        for (int i = 0; i < segments; i++)
        {
            float f = ang * i * step * Mathf.Deg2Rad;
            _arcPts[i] = pivot + (forward * Mathf.Cos(f) + up * Mathf.Sin(f)) * arcRadius;
        }

        _arcAngle = ang;
        arcLine.SetPositions(_arcPts);
    }

    private static string N(float x, int d = 2)
    {
        return NumberField.Fmt(x, d);
    }

    /// <summary>
    /// The solution steps and the boxed answer are built only when none of the four values is NaN;
    /// otherwise a placeholder replaces the steps and the answer is cleared.
    /// </summary>
    private void UpdateTexts()
    {
        float cos = Mathf.Cos(theta * Mathf.Deg2Rad);
        float sin = Mathf.Sin(theta * Mathf.Deg2Rad);
        if (componentText)
        {
            componentText.text = MultiLangText.Process("F cos θ = " + N(F * cos) + " N   (কাজে লাগে)\nF sin θ = " + N(F * sin) + " N   (কাজ করে না)");
        }

        if (hintText)
        {
            hintText.text = MultiLangText.Process(Hint());
        }

        if (givenText)
        {
            givenText.text = MultiLangText.Process(BuildGiven());
        }

        RefreshQuestion();
        if (!float.IsNaN(F) && !float.IsNaN(s) && !float.IsNaN(theta) && !float.IsNaN(W))
        {
            SetTex(stepsText, BuildSteps());
            SetTex(answerText, BuildAnswer());
        }
        else
        {
            SetTex(stepsText, "\\quad \\text{মান ঠিক করো}");
            SetTex(answerText, string.Empty);
        }
    }

    /// <summary>
    /// Builds the question sentence from the current values for the active mode, and also sets the
    /// result panel's heading to match that mode.
    /// </summary>
    private void RefreshQuestion()
    {
        if (!questionLabel)
        {
            return;
        }

        string text;
        switch (solveFor)
        {
        case Unknown.W:
            text = N(F) + " N বল কোনো বস্তুর উপর ক্রিয়া করায় বস্তুটি বলের সাথে " + N(theta, 1) + "° কোণে " + N(s) + " m দূরত্ব অতিক্রম করল। কৃতকাজের পরিমাণ কত?";
            resultBanglaText.text = MultiLangText.Process("কৃতকাজের পরিমাণ");
            break;
        case Unknown.s:
            text = N(F) + " N বল কোনো বস্তুর উপর " + N(theta, 1) + "° কোণে ক্রিয়া করে " + N(W) + " J কাজ সম্পন্ন করলে বস্তুটি কত দূরত্ব অতিক্রম করল?";
            resultBanglaText.text = MultiLangText.Process("অতিক্রান্ত দূরত্ব");
            break;
        case Unknown.F:
            text = "কোনো বস্তুর উপর প্রযুক্ত বল " + N(theta, 1) + "° কোণে ক্রিয়া করে " + N(s) + " m সরণে " + N(W) + " J কাজ করলে প্রযুক্ত বলের মান কত?";
            resultBanglaText.text = MultiLangText.Process("প্রযুক্ত বলের মান");
            break;
        default:
            text = "একটি বস্তুর উপর " + N(F) + " N বল প্রয়োগ করায় " + N(s) + " m সরণে " + N(W) + " J কাজ হলো। বল ও সরণের মধ্যবর্তী কোণ কত?";
            resultBanglaText.text = MultiLangText.Process("মধ্যবর্তী কোণ মান");
            break;
        }

        questionLabel.text = MultiLangText.Process(text);
    }

    private static string Symbol(Unknown u)
    {
        return u switch
        {
            Unknown.W => "W",
            Unknown.s => "s",
            Unknown.F => "F",
            _ => "θ",
        };
    }

    /// <summary>
    /// Supplies the dropdown's option labels when overwriteDropdownOptions is on.
    /// </summary>
    private static string FullName(Unknown u)
    {
        return u switch
        {
            Unknown.W => "কৃতকাজ (W) [J]",
            Unknown.s => "সরণ (s) [m]",
            Unknown.F => "প্রযুক্ত বল (F) [N]",
            _ => "কোণ (θ) [°]",
        };
    }

    /// <summary>
    /// NaN is checked first, then the angle is banded with a 3° tolerance around 0°, 90° and 180°:
    /// up to 3, below 87, up to 93, below 177, and the rest. θ = 60° falls in the second band.
    /// </summary>
    private string Hint()
    {
        if (float.IsNaN(theta) || float.IsNaN(s) || float.IsNaN(F))
        {
            return "এই মানগুলোতে সমাধান সম্ভব নয় — পাশে কারণ দেখো।";
        }

        if (theta <= 3f)
        {
            return "বল ও সরণ একই দিকে — পুরো বলটাই কাজ করছে, কিছুই নষ্ট হচ্ছে না।";
        }

        if (theta < 87f)
        {
            return "বলের শুধু F cos θ অংশটুকু বস্তুকে এগিয়ে নিচ্ছে; খাড়া F sin θ অংশ কোনো কাজ করে না।";
        }

        if (theta <= 93f)
        {
            return "বল সরণের লম্ব — কাজ শূন্য। যেমন মাথায় বোঝা নিয়ে সমতল রাস্তায় হাঁটা।";
        }

        if (theta < 177f)
        {
            return "বল পেছন দিকে হেলানো — কাজ ঋণাত্মক, বল গতিতে বাধা দিচ্ছে।";
        }

        return "বল ঠিক সরণের উল্টো দিকে — যেমন ঘর্ষণ বল। W = −Fs।";
    }

    /// <summary>
    /// The unknown is shown as "?" and the rest as formatted values with units.
    /// </summary>
    private string BuildGiven()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(128);
        stringBuilder.AppendLine("দেওয়া আছে,");
        stringBuilder.AppendLine("প্রযুক্ত বল, F = " + ((solveFor == Unknown.F) ? "?" : (N(F) + " N")));
        stringBuilder.AppendLine("সরণ, s = " + ((solveFor == Unknown.s) ? "?" : (N(s) + " m")));
        stringBuilder.AppendLine("উৎপন্ন কোণ, θ = " + ((solveFor == Unknown.theta) ? "?" : (N(theta, 1) + "°")));
        stringBuilder.AppendLine("কৃতকাজ, W = " + ((solveFor == Unknown.W) ? "?" : (N(W) + " J")));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Builds the TEXDraw derivation with every value coloured by Val to one decimal; the final
    /// boxed line comes from BuildAnswer. In theta mode the ratio W/(F·s) is computed again here,
    /// set to 0 when F·s is near zero, and printed to three decimals, for example 43.3 / 50 =
    /// 0.866.
    /// </summary>
    private string BuildSteps()
    {
        string fVal = Val("#38BDF8", F);
        string sVal = Val("#DFFF00", s);
        string thetaVal = Val("#F97316", theta);
        string wVal = Val("#22C35D", W);
        string cosVal = Val("#FFFFFF", Mathf.Cos(theta * Mathf.Deg2Rad));
        switch (solveFor)
        {
        case Unknown.W:
            return "\\quad \\mathbf{W = F S \\cos\\theta} \\\\ \\quad \\Rightarrow W = " + fVal + " \\times " + sVal + " \\times \\cos " + thetaVal + "^{\\circ} \\\\ \\quad \\Rightarrow W = " + fVal + " \\times " + sVal + " \\times " + cosVal + " \\\\ ";
        case Unknown.s:
            return "\\quad \\mathbf{W = F S \\cos\\theta} \\\\ \\quad \\Rightarrow \\mathbf{S = \\dfrac{W}{F\\cos\\theta}} \\\\ \\quad \\Rightarrow S = \\dfrac{" + wVal + "}{" + fVal + " \\times \\cos " + thetaVal + "^{\\circ}} \\\\ \\quad \\Rightarrow S = \\dfrac{" + wVal + "}{" + fVal + " \\times " + cosVal + "} \\\\ ";
        case Unknown.F:
            return "\\quad \\mathbf{W = F S \\cos\\theta} \\\\ \\quad \\Rightarrow \\mathbf{F = \\dfrac{W}{S\\cos\\theta}} \\\\ \\quad \\Rightarrow F = \\dfrac{" + wVal + "}{" + sVal + " \\times \\cos " + thetaVal + "^{\\circ}} \\\\ \\quad \\Rightarrow F = \\dfrac{" + wVal + "}{" + sVal + " \\times " + cosVal + "} \\\\";
        default:
            {
                float num = (Mathf.Abs(F * s) < 1E-06f ? 0f : (W / (F * s)));
                return "\\quad \\mathbf{W = F S \\cos\\theta} \\\\ \\quad \\Rightarrow \\mathbf{\\cos\\theta = \\dfrac{W}{FS}} \\\\ \\quad \\Rightarrow \\cos\\theta = \\dfrac{" + wVal + "}{" + fVal + " \\times " + sVal + "} \\\\ " + string.Format("\\quad \\Rightarrow \\cos\\theta = {0:F3} \\\\ ", num) + string.Format("\\quad \\Rightarrow \\theta = \\cos^{{-1}}({0:F3}) \\\\ ", num);
            }
        }
    }

    private string BuildAnswer()
    {
        switch (solveFor)
        {
        case Unknown.W:
            return "\\quad \\boxed{W = " + W.ToString("F1") + " \\text{ J}}";
        case Unknown.s:
            return "\\quad \\boxed{S = " + s.ToString("F1") + " \\text{ m}}";
        case Unknown.F:
            return "\\quad \\boxed{F = " + F.ToString("F1") + " \\text{ N}}";
        default:
            return "\\quad \\boxed{\\theta = " + theta.ToString("F1") + "^{\\circ}}";
        }
    }

    /// <summary>
    /// A CanvasGroup is added when missing so the panel's alpha and raycast blocking can be
    /// animated. The panel then starts hidden.
    /// </summary>
    private void CacheResultPanel()
    {
        if (resultPanel)
        {
            _resultRt = resultPanel.rectTransform;
            _resultCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resultCg)
            {
                _resultCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            }

            HideResultPanelInstant();
        }
    }

    /// <summary>
    /// Stops any pop tween and resets the panel to transparent, non-blocking and at its start
    /// scale, so the next pop animates from that state.
    /// </summary>
    private void HideResultPanelInstant()
    {
        _resultSeq?.Kill();
        _resultSeq = null;
        _resultShown = false;
        if (resultLabel != null)
        {
            resultLabel.text = string.Empty;
        }

        if (_resultCg)
        {
            _resultCg.alpha = 0f;
            _resultCg.blocksRaycasts = false;
            _resultRt.localScale = Vector3.one * resultPopStartScale;
        }
    }

    /// <summary>
    /// The label text is set even when there is no panel to animate. Scale and fade run together,
    /// and the fade takes 60% of the scale time: 0.35 s gives 0.21 s. Independent update lets the
    /// tween run at timeScale 0, and SetLink ties the tween's lifetime to this object.
    /// </summary>
    private void PopResultPanel()
    {
        if (resultLabel != null)
        {
            resultLabel.text = BuildResultText();
        }

        if (!_resultCg)
        {
            return;
        }

        _resultSeq?.Kill();
        _resultCg.alpha = 0f;
        _resultCg.blocksRaycasts = true;
        _resultRt.localScale = Vector3.one * resultPopStartScale;
        _resultSeq = DOTween.Sequence().Append(_resultRt.DOScale(1f, resultPopDuration).SetEase(resultPopEase)).Join(_resultCg.DOFade(1f, resultPopDuration * 0.6f).SetEase(Ease.OutQuad)).SetUpdate(isIndependentUpdate: true)
            .SetLink(base.gameObject);
    }

    private string BuildResultText()
    {
        switch (solveFor)
        {
        case Unknown.W:
            return "W = " + N(W) + " J";
        case Unknown.s:
            return "s = " + N(s) + " m";
        case Unknown.F:
            return "F = " + N(F) + " N";
        default:
            return "θ = " + N(theta, 1) + "°";
        }
    }

    /// <summary>
    /// A running play is restarted from the beginning. The call is ignored while the component is
    /// inactive, when a coroutine could not start.
    /// </summary>
    public void Play()
    {
        if (base.isActiveAndEnabled)
        {
            if (_play != null)
            {
                StopCoroutine(_play);
            }

            _play = StartCoroutine(PlayRoutine());
        }
    }

    /// <summary>
    /// Travel and its easing are zeroed so the bag snaps to the start. A frame is yielded before
    /// progress begins, giving Update a chance to draw that state. The loop uses the same clamped
    /// unscaled step as Update, and the panel pops once at the end unless it is already shown.
    /// </summary>
    private IEnumerator PlayRoutine()
    {
        _travel = 0f;
        _vTravel = 0f;
        _sdTravel = 0f;
        _running = true;
        _sceneDirty = true;
        HideResultPanelInstant();
        yield return null;
        float t = 0f;
        float dur = Mathf.Max(0.05f, playSeconds);
        while (t < dur)
        {
            t += Mathf.Clamp(Time.unscaledDeltaTime, 0.0001f, 0.0333f);
            _travel = Mathf.Clamp01(t / dur);
            yield return null;
        }

        _travel = 1f;
        _running = false;
        _sceneDirty = true;
        _play = null;
        if (!_resultShown)
        {
            _resultShown = true;
            PopResultPanel();
        }
    }

    /// <summary>
    /// Stops any run, reloads the current mode's preset over the user's values, and recomputes.
    /// Because _running is cleared, the bag eases back to the start instead of jumping.
    /// </summary>
    public void ResetRun()
    {
        if (_play != null)
        {
            StopCoroutine(_play);
            _play = null;
        }

        _travel = 0f;
        _running = false;
        _sceneDirty = true;
        HideResultPanelInstant();
        ApplyDefaultsForMode();
        Recalculate();
    }

    /// <summary>
    /// Unlike ResetRun, loads the preset at the exact index, including presets that share a mode.
    /// The dropdown is synced without notification and is left unchanged when the preset's mode is
    /// not in dropdownOrder. ApplyMode may cap theta before the fields are written.
    /// </summary>
    public void LoadPreset(int index)
    {
        if (presets == null || index < 0 || index >= presets.Length)
        {
            Debug.LogWarning("[WorkLab] No preset at index " + index, this);
            return;
        }

        Preset preset = presets[index];
        solveFor = preset.find;
        F = preset.F;
        s = preset.s;
        theta = preset.theta;
        W = preset.W;
        if (solveForDropdown)
        {
            int num = Array.IndexOf(dropdownOrder, solveFor);
            if (num >= 0)
            {
                solveForDropdown.SetValueWithoutNotify(num);
            }
        }

        ApplyMode();
        forceField.Set(F, true);
        dispField.Set(s, true);
        angleField.Set(theta, true);
        workField.Set(W, true);
        if (_play != null)
        {
            StopCoroutine(_play);
            _play = null;
        }

        _travel = 0f;
        _running = false;
        _sceneDirty = true;
        HideResultPanelInstant();
        Recalculate();
    }

    [ContextMenu("Capture Disp Arrow Base")]
    public void CaptureDispBase()
    {
        // The displacement arrow's world position at this moment becomes the fixed root for X-only
        // mode. CacheTransforms calls this after any reparenting, which keeps world position.
        if (dispArrow != null && dispArrow.target != null)
        {
            _dispBasePos = dispArrow.target.position;
            _dispBaseReady = true;
        }
    }

    /// <summary>
    /// Fills the whole buffer with points of the displayed angle, using the stored anchor and
    /// directions and the caller's radius, and returns how many it wrote. A buffer with fewer than
    /// two slots returns 0; a NaN angle gives points that all sit at angle 0.
    /// </summary>
    public int GetAngleArc(Vector3[] buffer, float radius)
    {
        if (buffer == null || buffer.Length < 2)
        {
            return 0;
        }

        float rad = (float.IsNaN(_vTheta) ? 0f : _vTheta) * Mathf.Deg2Rad;
        int count = buffer.Length;
        float step = 1f / (count - 1);
        for (int i = 0; i < count; i++)
        {
            float f = rad * i * step;
            buffer[i] = anchorPoint + (displacementDirection * Mathf.Cos(f) + perpendicularDirection * Mathf.Sin(f)) * radius;
        }

        return count;
    }

    /// <summary>
    /// Returns the point at half the displayed angle and 1.25 × radius: θ = 60° with radius 1 lies
    /// 30° from the displacement direction, 1.25 units from the anchor.
    /// </summary>
    public Vector3 GetAngleLabelPoint(float radius)
    {
        float halfRad = (float.IsNaN(_vTheta) ? 0f : _vTheta) * 0.5f * Mathf.Deg2Rad;
        return anchorPoint + (displacementDirection * Mathf.Cos(halfRad) + perpendicularDirection * Mathf.Sin(halfRad)) * (radius * 1.25f);
    }
}
