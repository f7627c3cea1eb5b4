using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Makes TMP input fields reliable on Windows — kiosk monitors with no physical keyboard, tablets, and
/// Remote Desktop, where Unity's native keyboard does nothing. We show the built-in on-screen keyboard
/// (see WindowsKeyboard) when a field is selected, as KeyboardPolicy decides from what Windows itself
/// lists, and put it away again when the field is left.
///
/// One instance per scene, but any number of input fields: the first registers the scene's fields and
/// deregisters them all when destroyed.
/// </summary>
[DisallowMultipleComponent]
public class TextInputWatchdog : MonoBehaviour
{
    /// <summary>
    /// Scenes whose input fields are already registered by an instance.
    /// </summary>
    private static readonly HashSet<int> WatchedScenes = new HashSet<int>();

    /// <summary>
    /// When a hardware key last reached us while no Windows keyboard was up — only set at that moment,
    /// never learned ahead of time. It is what tells a keyboard attached or switched on mid-session.
    /// </summary>
    private static double _lastHardwareKey = double.NegativeInfinity;

    /// <summary>
    /// Grace before closing the keyboard, so moving between two fields does not flicker it.
    /// </summary>
    private const float CloseDelay = 0.3f;

    private readonly List<Hook> _hooks = new List<Hook>();
    private readonly List<TMP_InputField> _scratch = new List<TMP_InputField>();
    private Coroutine _closing;
    private Keyboard _keyboard;
    private int _watchedScene = -1;

    /// <summary>
    /// Runs before any scene loads, so the statics start empty even when the editor keeps them
    /// between play sessions with domain reload turned off.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        WatchedScenes.Clear();
        _lastHardwareKey = double.NegativeInfinity;
    }

    private void Start()
    {
        // Fields are collected before the early returns so the legacy helper below is set up even
        // in scenes this instance will not watch.
        var fields = FindFields(gameObject.scene);

        bool supported = WindowsKeyboard.IsSupported;
        var legacyHelper = GetComponentInChildren<OpenOSKPC>(true);
        if (legacyHelper != null)
        {
            // Whether the legacy helper stays active is up to KeyboardPolicy.
            legacyHelper.gameObject.SetActive(KeyboardPolicy.KeyAvailable(supported));
        }

        // HashSet.Add returns false when another instance already registered this scene, so a
        // second watchdog in the same scene hooks nothing and keeps _watchedScene at -1.
        if (!supported || fields.Count == 0 || !WatchedScenes.Add(gameObject.scene.handle))
        {
            return;
        }

        // From here on, _watchedScene >= 0 marks this instance as the scene's owner; OnDisable and
        // OnDestroy act only for the owner.
        _watchedScene = gameObject.scene.handle;
        foreach (var field in fields)
        {
            // A fresh local per field, so each lambda captures its own field.
            var target = field;
            // The delegates are stored in the hook because RemoveListener needs the very same
            // instances that were added.
            var hook = new Hook(target,
                (UnityEngine.Events.UnityAction<string>)(_ => OnSelected(target)),
                (UnityEngine.Events.UnityAction<string>)(_ => OnDeselected()));
            target.onSelect.AddListener(hook.Select);
            target.onDeselect.AddListener(hook.Deselect);
            _hooks.Add(hook);
        }

        // Keyboard.current is captured once so OnDestroy unsubscribes from the same device, even
        // if the current keyboard has changed since.
        _keyboard = Keyboard.current;
        if (_keyboard != null)
        {
            _keyboard.onTextInput += OnTextInput;
        }
    }

    private void OnDisable()
    {
        // Stops a pending delayed close so it cannot run after the component is disabled.
        if (_closing != null)
        {
            StopCoroutine(_closing);
            _closing = null;
        }

        // A scene change may put the keyboard away even if the field stays selected.
        if (_watchedScene >= 0)
        {
            // Closes at once rather than after the delay, since coroutines stop running once the
            // object is inactive.
            WindowsKeyboard.HideIfOpenedByUs();
        }
    }

    private void OnDestroy()
    {
        foreach (var hook in _hooks)
        {
            // A Unity-destroyed field compares equal to null, and removing listeners from it would
            // throw.
            if (hook.Field == null)
            {
                continue; // Already destroyed with its own scene.
            }

            hook.Field.onSelect.RemoveListener(hook.Select);
            hook.Field.onDeselect.RemoveListener(hook.Deselect);
        }
        _hooks.Clear();

        if (_keyboard != null)
        {
            _keyboard.onTextInput -= OnTextInput;
        }

        if (_watchedScene >= 0)
        {
            // Frees the scene so a watchdog created later can register its fields.
            WatchedScenes.Remove(_watchedScene);
        }
    }

    /// <summary>
    /// Every input field in the scene's root hierarchies, inactive ones included.
    /// </summary>
    private List<TMP_InputField> FindFields(Scene scene)
    {
        var fields = new List<TMP_InputField>();
        foreach (var root in scene.GetRootGameObjects())
        {
            // GetComponentsInChildren clears the list before filling it, so the shared buffer
            // holds only this root's fields, which are then copied out.
            root.GetComponentsInChildren(true, _scratch);
            fields.AddRange(_scratch);
        }
        return fields;
    }

    private void OnSelected(TMP_InputField field)
    {
        // Selecting a new field within the close delay cancels the pending close, so moving
        // between fields keeps the keyboard up.
        if (_closing != null)
        {
            StopCoroutine(_closing);
            _closing = null;
        }

        var facts = new KeyboardFacts(
            windowsPlayer: Application.platform == RuntimePlatform.WindowsPlayer,
            touchOrPen: TouchOrPenIsDown(),
            softKeyboardVisible: WindowsKeyboard.IsVisible(),
            hardwareKeyboard: WindowsKeyboard.HasUsableHardwareKeyboard(),
            recentHardwareKey: Time.realtimeSinceStartupAsDouble - _lastHardwareKey < 300.0,
            mode: KeyboardPolicy.Mode);
        bool open = KeyboardPolicy.ShouldOpen(in facts, out var reason);

        if (Debug.isDebugBuild || Application.isEditor)
        {
            // Logged only in development builds and the editor, so release players carry no
            // per-focus logging.
            Debug.Log($"[Keyboard] '{field.name}': {(open ? "open" : "skip")} ({reason})", field);
        }

        if (open)
        {
            WindowsKeyboard.Show(true);
        }
    }

    private void OnDeselected()
    {
        // A close is already pending; starting a second would leave the first orphaned in
        // _closing.
        if (_closing != null)
        {
            return;
        }

        // A disabled or inactive behaviour cannot start coroutines, so it closes immediately.
        if (!isActiveAndEnabled)
        {
            WindowsKeyboard.HideIfOpenedByUs();
            return;
        }

        _closing = StartCoroutine(CloseSoon());
    }

    private IEnumerator CloseSoon()
    {
        yield return new WaitForSecondsRealtime(CloseDelay);
        // Cleared before hiding so a later deselect can start a new close.
        _closing = null;
        WindowsKeyboard.HideIfOpenedByUs();
    }

    /// <summary>
    /// A character arriving while no Windows keyboard is up comes from a hardware keyboard, so remember
    /// when it arrived.
    /// </summary>
    private static void OnTextInput(char _)
    {
        // Characters typed on the on-screen keyboard also arrive here, so only those arriving
        // while it is hidden are counted as hardware.
        if (!WindowsKeyboard.IsVisible())
        {
            _lastHardwareKey = Time.realtimeSinceStartupAsDouble;
        }
    }

    /// <summary>
    /// Read from the live Touchscreen and Pen devices.
    /// </summary>
    private static bool TouchOrPenIsDown()
    {
        var touch = Touchscreen.current;
        // Only the primary touch is checked; any touch that is down counts.
        if (touch != null && touch.primaryTouch.press.isPressed)
        {
            return true;
        }

        var pen = Pen.current;
        return pen != null && pen.tip.isPressed;
    }

    private readonly struct Hook
    {
        public readonly TMP_InputField Field;
        public readonly UnityEngine.Events.UnityAction<string> Select;
        public readonly UnityEngine.Events.UnityAction<string> Deselect;

        public Hook(TMP_InputField field,
                    UnityEngine.Events.UnityAction<string> select,
                    UnityEngine.Events.UnityAction<string> deselect)
        {
            Field = field;
            Select = select;
            Deselect = deselect;
        }
    }
}
