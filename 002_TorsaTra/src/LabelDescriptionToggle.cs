/*
 * Keeps each label's open state and routes it to the description panel, the info icon tint, the
 * section's SectionLabelGroup and BackMediator, so the back action can close it through TryBack.
 * Update feeds mouse and primary-touch presses through CheckTap. A press counts only while
 * LabelCenterFade reports the label tappable, and the matching release toggles Open or Close.
 * OnEnable acquires the localization table before refreshing text and before finishing any Open
 * that was requested while the label was inactive. OnDisable releases that same table and
 * unregisters from back handling, but keeps the open state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Utilities.Localization;
using Utilities.TextRenderSystem;

/// <summary>
/// Per-label toggle between a compact "label only" state and an opened info description.
///
/// Taps are detected by this class itself in Update: a press and release on the label's rect
/// (or its padded Tap Area), tested against the active camera from LabelArrowIndicator.FindActiveMainCamera,
/// with the Input System's Mouse.current and Touchscreen.current.
/// </summary>
public class LabelDescriptionToggle : MonoBehaviour, IBackContext
{
    /// <summary>
    /// In the editor, while not playing, OnValidate sets the whole label object active to match
    /// this. GetShowLocalLabelStatus returns it.
    /// </summary>
    [Tooltip("Show this Labe?")]
    public bool showLocalLabels = true;

    /// <summary>
    /// Applied to arrowLineRoot in Awake and again in OnValidate while editing.
    /// </summary>
    [Tooltip("Show the arrow line renderer. Disable to keep only the label and description.")]
    public bool useArrowLine = true;

    /// <summary>
    /// Trimmed and passed through MultiLangText.Process. The result is the fallback Loc.Resolve
    /// uses with labelKey.
    /// </summary>
    [SerializeField] string label;
    [SerializeField] TextMeshProUGUI labelText;
    [SerializeField, TextArea] string description;
    [SerializeField] TextMeshProUGUI descriptionText;
    [SerializeField] TextMeshProUGUI descriptionTitle;
    /// <summary>
    /// Deactivated in Awake, so every label starts closed whatever its saved state.
    /// </summary>
    [SerializeField] GameObject descriptionDisplay;

    /// <summary>
    /// The button whose rect is the tap area when Tap Area is empty.
    /// </summary>
    [SerializeField] Button triggerButton;

    /// <summary>
    /// Shown only while the resolved description is non-empty. It is tinted selectedColor while
    /// open, and it also counts as a tap target when tapArea is set.
    /// </summary>
    [SerializeField] GameObject infoIcon;

    /// <summary> Explicit close button. Optional. </summary>
    [SerializeField] Button closeButton;

    [SerializeField] GameObject arrowLineRoot;

    [Header("Localization (optional)")]
    [Tooltip("Key for the label text. Empty = use the Label string as-is.")]
    [SerializeField] string labelKey;
    [Tooltip("Key for the description text. Empty = use the Description string as-is.")]
    [SerializeField] string descriptionKey;
    [Tooltip("The chapter table those keys live in. It is registered with Loc while this label is active, so the label needs no registrar object. Set by the Label Localization tool.")]
    [SerializeField] LocalizationTable localizationTable;

    [Header("World-space tap detection")]
    [Tooltip("triggerButton's own graphic has Raycast Target off so CameraPanner treats drags over the label like bare model surface (see CameraPanner.IsOverUI). This is the screen-pixel tolerance between press and release that still counts as a tap on this label rather than a camera drag.")]
    [SerializeField] float tapMoveTolerancePixels = 10f;

    [Tooltip("The label's visible background (LabelBG). When set, a press anywhere on it counts as a press on this label, not only on the text. Leave empty to use triggerButton's rect as before.")]
    [SerializeField] RectTransform tapArea;

    [Tooltip("Extra screen pixels added on every side of Tap Area so a slightly off-centre finger still hits.")]
    [SerializeField, Range(0f, 12f)] float tapHitPaddingPixels = 4f;

    [SerializeField] Color selectedColor;

    // The open/close animation lives on descriptionDisplay's ShowHideAnimator when it has one.
    LocalizationTable _acquiredTable;
    /// <summary>
    /// Can be true while the label is inactive: Open sets it before checking the parent, and
    /// OnEnable then completes the opening.
    /// </summary>
    bool _isOpen;
    LabelCenterFade _centerFade;
    SectionLabelGroup _group;
    ShowHideAnimator _descriptionAnimator;
    ScrollRect _descriptionScrollRect;
    Camera _cam;
    RectTransform _triggerRect;
    Image _infoIconImage;
    Color _infoIconNormalColor;

    /// <summary>
    /// Mouse and touch keep separate press flags and positions, so a press on one device is never
    /// matched with a release on the other.
    /// </summary>
    bool _mouseDownOnLabel;
    bool _touchDownOnLabel;
    Vector2 _mousePressPos;
    Vector2 _touchPressPos;
    RectTransform _infoIconRect;
    /// <summary>
    /// Reused by ContainsPadded for each rect it projects.
    /// </summary>
    readonly Vector3[] _tapCorners = new Vector3[4];
    /// <summary>
    /// Ten density-independent pixels, scaled by Screen.dpi / 160 when the screen reports a DPI.
    /// </summary>
    const float TapSlopDp = 10f;

    public bool IsOpen => _isOpen;
    public int BackPriority => 200;

    /// <summary>
    /// Returns true only when it actually closed an open description.
    /// </summary>
    public bool TryBack()
    {
        if (!_isOpen)
        {
            return false;
        }

        Close();
        return true;
    }

    /// <summary>
    /// Caches sibling, parent and child components once. It also hooks the close button, which
    /// OnDestroy unhooks.
    /// </summary>
    void Awake()
    {
        TryGetComponent(out _centerFade);

        if (arrowLineRoot != null)
        {
            arrowLineRoot.SetActive(useArrowLine);
        }

        _group = GetComponentInParent<SectionLabelGroup>();

        if (descriptionDisplay != null)
        {
            _descriptionAnimator = descriptionDisplay.GetComponent<ShowHideAnimator>();
            _descriptionScrollRect = descriptionDisplay.GetComponent<ScrollRect>();
            descriptionDisplay.SetActive(false);
        }

        if (infoIcon != null)
        {
            _infoIconRect = infoIcon.transform as RectTransform;
            _infoIconImage = infoIcon.GetComponent<Image>();
            if (_infoIconImage != null)
            {
                _infoIconNormalColor = _infoIconImage.color;
            }
        }

        if (triggerButton != null)
        {
            _triggerRect = triggerButton.transform as RectTransform;
        }

        if (closeButton != null)
        {
            closeButton.onClick.AddListener(Close);
        }
    }

    /// <summary>
    /// The table is stored in _acquiredTable, so OnDisable releases the same table even if the
    /// serialized field changes in between.
    /// </summary>
    void OnEnable()
    {
        _acquiredTable = localizationTable;
        LocalizationTableRegistry.Acquire(_acquiredTable);
        Loc.OnTextChanged += RefreshText;
        RefreshText();

        // Finishes a description that was opened while it was inactive (see Open), which also
        // registers it so the back action can close it; after the table above, which it reads.
        if (_isOpen)
        {
            // Cleared first because Open returns early when the label is already open.
            _isOpen = false;
            Open();
        }

        SetLayer();

        // Looked up again on each enable, since a different section camera may be active by then.
        _cam = LabelArrowIndicator.FindActiveMainCamera();
        _mouseDownOnLabel = _touchDownOnLabel = false;
    }

    /// <summary>
    /// NameToLayer returns -1 for a missing layer, so -2 marks "not looked up yet" and the lookup
    /// runs once per session.
    /// </summary>
    static int _sectionFadeLayer = -2;
    const string SectionFadeLayerName = "SectionFade";
    static int SectionFadeLayer
    {
        get
        {
            if (_sectionFadeLayer == -2)
            {
                _sectionFadeLayer = LayerMask.NameToLayer(SectionFadeLayerName);
            }
            return _sectionFadeLayer;
        }
    }

    void SetLayer()
    {
        int fadeLayer = SectionFadeLayer;
        // Without a SectionFade layer in the project the label's layers are left untouched.
        if (fadeLayer < 0)
        {
            return;
        }
        // On the fade layer when an ancestor is on it, otherwise back on the default layer.
        SetLayerRecursive(gameObject, HasParentLayer(transform, fadeLayer) ? fadeLayer : LayerMask.NameToLayer("Default"));
    }

    // Climbs `current`'s ancestor chain - never `current` itself - looking for any ancestor that
    // sits on `layerIndex`.
    bool HasParentLayer(Transform current, int layerIndex)
    {
        for (Transform t = current.parent; t != null; t = t.parent)
        {
            if (t.gameObject.layer == layerIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Recursion stops at any object already on the target layer, so that object's children are not
    /// visited.
    /// </summary>
    void SetLayerRecursive(GameObject obj, int layer)
    {
        if (obj.layer == layer)
        {
            return;
        }
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursive(child.gameObject, layer);
        }
    }

    /// <summary>
    /// _isOpen is kept, so OnEnable reopens the description. The press flags are cleared so a
    /// release after re-enabling is not taken as a tap.
    /// </summary>
    void OnDisable()
    {
        BackMediator.Unregister(this);

        Loc.OnTextChanged -= RefreshText;
        LocalizationTableRegistry.Release(_acquiredTable);
        _acquiredTable = null;
        _mouseDownOnLabel = _touchDownOnLabel = false;
    }

    void OnValidate()
    {
        if (!Application.isPlaying)
        {
            gameObject.SetActive(showLocalLabels);
            if (arrowLineRoot != null)
            {
                arrowLineRoot.SetActive(useArrowLine);
            }
        }
    }

    public bool GetShowLocalLabelStatus()
    {
        return showLocalLabels;
    }

    /// <summary>
    /// Runs on enable and on every Loc.OnTextChanged. The description body is rewritten only while
    /// open; otherwise Open fills it.
    /// </summary>
    public void RefreshText()
    {
        string resolvedLabel = ResolveLabel();
        if (labelText != null)
        {
            labelText.text = resolvedLabel;
        }
        if (descriptionTitle != null)
        {
            descriptionTitle.text = resolvedLabel;
        }

        string resolvedDescription = ResolveDescription();
        bool hasDescription = !string.IsNullOrEmpty(resolvedDescription);

        if (infoIcon != null)
        {
            infoIcon.gameObject.SetActive(hasDescription);
        }

        if (_isOpen && descriptionText != null)
        {
            descriptionText.text = resolvedDescription;
        }
    }

    /// <summary>
    /// A null label becomes an empty string before trimming.
    /// </summary>
    string ResolveLabel()
        => Loc.Resolve(labelKey, MultiLangText.Process((label ?? string.Empty).Trim()));

    string ResolveDescription()
        => Loc.Resolve(descriptionKey, MultiLangText.Process(description));

    void OnDestroy()
    {
        if (closeButton != null)
        {
            closeButton.onClick.RemoveListener(Close);
        }
    }

    /// <summary>
    /// Tap detection needs triggerButton's rect even when tapArea is set; without it this label
    /// ignores all input.
    /// </summary>
    void Update()
    {
        if (_triggerRect == null)
        {
            return;
        }

        Mouse mouse = Mouse.current;
        // Either device may be absent, in which case its check is skipped.
        TouchControl primary = Touchscreen.current?.primaryTouch;

        // The active camera is re-evaluated only on a press, the one moment a newly active section
        // camera matters.
        if ((mouse != null && mouse.leftButton.wasPressedThisFrame)
            || (primary != null && primary.press.wasPressedThisFrame))
        {
            if (_cam == null || !_cam.isActiveAndEnabled)
            {
                _cam = LabelArrowIndicator.FindActiveMainCamera();
            }
        }

        // Camera.main stands in when no active camera was found.
        Camera cam = _cam != null ? _cam : Camera.main;
        if (cam == null)
        {
            // No camera to project against.
            return;
        }

        if (mouse != null)
        {
            CheckTap(mouse.leftButton, mouse.position, cam, ref _mouseDownOnLabel, ref _mousePressPos);
        }
        if (primary != null)
        {
            CheckTap(primary.press, primary.position, cam, ref _touchDownOnLabel, ref _touchPressPos);
        }
    }

    /// <summary>
    /// A press records its position and whether it landed on a tappable label. A release toggles
    /// the label only if that press did and the pointer moved no further than the tolerance. For
    /// example, at 320 dpi the slop is 20 px, which beats the default 10 px. With dpi unknown (0)
    /// it is 10 px.
    /// </summary>
    void CheckTap(ButtonControl button, InputControl<Vector2> position, Camera cam, ref bool downOnLabel, ref Vector2 pressPos)
    {
        if (button.wasPressedThisFrame)
        {
            pressPos = position.ReadValue();
            // Only a tappable label takes the press; a faded label lets it pass through.
            downOnLabel = (_centerFade == null || _centerFade.IsTappable) && IsOnLabel(pressPos, cam);
        }
        else if (button.wasReleasedThisFrame && downOnLabel)
        {
            downOnLabel = false;
            float dpi = Screen.dpi;
            float dpScale = dpi > 0f ? dpi / 160f : 1f;
            float tolerancePx = Mathf.Max(tapMoveTolerancePixels, TapSlopDp * dpScale);
            if (Vector2.Distance(position.ReadValue(), pressPos) <= tolerancePx)
            {
                OnClicked();
            }
        }
    }

    /// <summary>
    /// Without tapArea the trigger rect is tested exactly, with no padding. With tapArea, the
    /// padded background and the visible info icon both count.
    /// </summary>
    bool IsOnLabel(Vector2 screenPoint, Camera cam)
    {
        if (tapArea == null)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(_triggerRect, screenPoint, cam);
        }

        if (ContainsPadded(tapArea, screenPoint, cam))
        {
            return true;
        }

        return _infoIconRect != null
            && infoIcon.activeInHierarchy
            && ContainsPadded(_infoIconRect, screenPoint, cam);
    }

    /// <summary>
    /// Projects the four world corners and takes their screen-space bounding box, so a rotated rect
    /// is tested by the box that encloses it. With 4 px padding, a box spanning x 100–200 accepts x
    /// 96–204.
    /// </summary>
    bool ContainsPadded(RectTransform rect, Vector2 screenPoint, Camera cam)
    {
        rect.GetWorldCorners(_tapCorners);
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);
        for (int i = 0; i < 4; i++)
        {
            Vector2 sp = RectTransformUtility.WorldToScreenPoint(cam, _tapCorners[i]);
            min = Vector2.Min(min, sp);
            max = Vector2.Max(max, sp);
        }

        float pad = tapHitPaddingPixels;
        return screenPoint.x >= min.x - pad && screenPoint.x <= max.x + pad
            && screenPoint.y >= min.y - pad && screenPoint.y <= max.y + pad;
    }

    void OnClicked()
    {
        if (_isOpen)
        {
            Close();
            return;
        }

        Open();
    }

    /// <summary>
    /// Does nothing when already open or when the resolved description is empty, so a label without
    /// a description never opens.
    /// </summary>
    public void Open()
    {
        if (_isOpen)
        {
            return;
        }

        string resolvedDescription = ResolveDescription();
        if (string.IsNullOrEmpty(resolvedDescription))
        {
            return;
        }

        // Set before the parent check so OnEnable can finish the opening later.
        _isOpen = true;
        // While the parent is inactive the open state is kept and registered on enable.
        if (!transform.parent.gameObject.activeInHierarchy)
        {
            return;
        }

        // Registered only once the label is actually shown, so the back action closes a visible
        // description.
        BackMediator.Register(this);

        if (descriptionText != null)
        {
            descriptionText.text = resolvedDescription;
        }
        if (descriptionTitle != null)
        {
            descriptionTitle.text = ResolveLabel();
        }
        if (_infoIconImage != null)
        {
            _infoIconImage.color = selectedColor;
        }
        if (_group != null)
        {
            _group.NotifyDescriptionOpened(this);
        }

        if (descriptionDisplay == null)
        {
            return;
        }

        // With a ShowHideAnimator the animator shows the panel; otherwise it is simply activated.
        if (_descriptionAnimator != null)
        {
            _descriptionAnimator.Show();
        }
        else
        {
            descriptionDisplay.SetActive(true);
        }

        // The layout is rebuilt so the content's size is current before scrolling to the top
        // (normalized position 1).
        if (_descriptionScrollRect != null && _descriptionScrollRect.content != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_descriptionScrollRect.content);
            _descriptionScrollRect.verticalNormalizedPosition = 1f;
        }
    }

    /// <summary>
    /// Mirrors Open: restores the icon colour and notifies the group before hiding the panel.
    /// </summary>
    public void Close()
    {
        if (!_isOpen)
        {
            return;
        }

        _isOpen = false;
        BackMediator.Unregister(this);

        if (_infoIconImage != null)
        {
            _infoIconImage.color = _infoIconNormalColor;
        }
        if (_group != null)
        {
            _group.NotifyDescriptionClosed(this);
        }

        if (descriptionDisplay == null)
        {
            return;
        }

        if (_descriptionAnimator != null)
        {
            // With an animator, Hide is left to handle the panel and it is not deactivated here.
            _descriptionAnimator.Hide();
            return;
        }

        descriptionDisplay.SetActive(false);
    }

    /// <summary>
    /// Unlike Close, this runs even when already closed, skips the group notification and
    /// animation, and deactivates the panel at once.
    /// </summary>
    public void CloseSilently()
    {
        _isOpen = false;
        BackMediator.Unregister(this);

        if (_infoIconImage != null)
        {
            _infoIconImage.color = _infoIconNormalColor;
        }
        if (descriptionDisplay != null)
        {
            descriptionDisplay.SetActive(false);
        }
    }
}
