/*
 * Polls the active LabModule every frame and opens a prop while any step in openDuringSteps is
 * active, closing it otherwise. Opening or closing switches the prop's colliders and Selectables
 * and hides or dims its renderers. It also sets any CanvasGroup, shows or hides the openIndicator,
 * and then raises onOpened or onClosed. Activate is reached from child Buttons or from script and
 * does nothing while the gate is closed. When the gate is open it raises onActivated and asks the
 * LabModule to complete completesStep.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Ixlatia.ChemSpeedrun.Flow {
using Interaction;
using Localization;
using Notebook;

/// <summary>
/// Makes any interactable prop follow the LabModule step machine:
///   * the GameObject's colliders / Selectables are enabled ONLY while its gate is open,
///   * an optional "hint ring" is shown on the prop while it is open,
///   * activating it fires onActivated and completes the configured step, if any.
/// </summary>
[DisallowMultipleComponent]
public class StepGate : MonoBehaviour
{
    [Tooltip("Gate is open while ANY of these steps is the active step.")]
    public string[] openDuringSteps = { };
    [Tooltip("Completed automatically when this gate is activated by the student. "
           + "Leave empty to complete manually from script.")]
    public string completesStep = "";

    [Header("Presentation")]
    [Tooltip("Optional pulsing ring / outline shown only while the gate is open.")]
    public GameObject openIndicator;
    [Tooltip("Dim the prop instead of hiding it when closed.")]
    public bool dimWhenClosed = true;
    [Range(0f, 1f)]
    public float closedAlpha = 0.35f;
    [Tooltip("Hide the whole GameObject when closed (use for props that should not exist yet).")]
    public bool hideWhenClosed;

    [Header("Events")]
    public UnityEvent onOpened;
    public UnityEvent onClosed;
    public UnityEvent onActivated;

    /// <summary>
    /// Gathered once in Awake, inactive children included; children added later are not controlled.
    /// </summary>
    Collider[] _colliders;
    Selectable[] _selectables;
    CanvasGroup _canvasGroup;
    Renderer[] _renderers;
    Color[] _baseColours;
    MaterialPropertyBlock _mpb;
    private bool _open;
    private bool _initialised;

    public bool IsOpen { get { return _open; } }

    void Awake() {
        _colliders   = GetComponentsInChildren<Collider>(true);
        _selectables = GetComponentsInChildren<Selectable>(true);
        _renderers   = GetComponentsInChildren<Renderer>(true);
        _canvasGroup = GetComponent<CanvasGroup>();
        _mpb = new MaterialPropertyBlock();
        // Base colours are read once from each shared material, so dimming always multiplies from
        // these originals rather than from the current tint.
        _baseColours = new Color[_renderers.Length];
        for (int i = 0; i < _renderers.Length; i++) {
            Material m = _renderers[i].sharedMaterial;
            _baseColours[i] = m != null ? m.color : Color.white;
        }
        for (int i = 0; i < _selectables.Length; i++) {
            Button b = _selectables[i] as Button;
            if (b != null) b.onClick.AddListener(ActivateFromUi);
        }
    }

    /// <summary>
    /// Closes on every enable without raising onClosed; Update opens the gate on the next frame if
    /// a listed step is active.
    /// </summary>
    void OnEnable() { ApplyState(false, true); }

    void Update() {
        LabModule lab = LabModule.Active;
        if (lab == null) return;
        bool open = false;
        // An empty list means the gate never opens. State is reapplied only when it changes, so
        // the events fire once per transition.
        for (int i = 0; i < openDuringSteps.Length; i++)
            if (lab.IsActive(openDuringSteps[i])) { open = true; break; }
        if (open != _open || !_initialised) ApplyState(open, false);
    }

    public void ActivateFromUi() { Activate(); }

    /// <summary>Attempt to use this gate. Returns false if it is closed.</summary>
    public bool Activate() {
        if (!_open) return false;
        onActivated?.Invoke();
        if (!string.IsNullOrEmpty(completesStep) && LabModule.Active != null)
            LabModule.Active.Complete(completesStep);
        return true;
    }

    /// <summary>
    /// hideWhenClosed overrides dimming. Dimming scales RGB by closedAlpha and keeps alpha, so at
    /// 0.35 a base of (1, 0.5, 0.2) becomes (0.35, 0.175, 0.07). It writes through a
    /// MaterialPropertyBlock, which leaves the shared material unchanged.
    /// </summary>
    private void ApplyState(bool open, bool force) {
        _open = open;
        _initialised = true;
        if (hideWhenClosed) {
            for (int i = 0; i < _renderers.Length; i++) _renderers[i].enabled = open;
        } else if (dimWhenClosed) {
            float fade = open ? 1f : closedAlpha;
            for (int i = 0; i < _renderers.Length; i++) {
                Renderer r = _renderers[i]; Color c = _baseColours[i];
                r.GetPropertyBlock(_mpb);
                _mpb.SetColor("_Color", new Color(c.r * fade, c.g * fade, c.b * fade, c.a));
                r.SetPropertyBlock(_mpb);
            }
        }
        for (int i = 0; i < _colliders.Length; i++)   _colliders[i].enabled = open;
        for (int i = 0; i < _selectables.Length; i++) _selectables[i].interactable = open;
        if (_canvasGroup != null) {
            _canvasGroup.interactable = open;
            _canvasGroup.blocksRaycasts = open;
            // A hidden gate's canvas goes fully transparent; a dimmed one uses closedAlpha.
            _canvasGroup.alpha = open ? 1f : (hideWhenClosed ? 0f : closedAlpha);
        }
        if (openIndicator != null) openIndicator.SetActive(open);
        if (!force) { if (open) onOpened?.Invoke(); else onClosed?.Invoke(); }
    }
}
}
