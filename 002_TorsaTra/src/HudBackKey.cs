using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// The on-screen back control. It has the same job as the hardware back, so
/// it routes through <see cref="BackMediator"/> and nothing else.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public class HudBackKey : MonoBehaviour
{
    private Button _button;

    private void Awake()
    {
        _button = GetComponent<Button>();
    }

    private void OnEnable()
    {
        _button.onClick.RemoveListener(Press);
        _button.onClick.AddListener(Press);
    }

    private void OnDisable()
    {
        _button.onClick.RemoveListener(Press);
    }

    /// <summary>
    /// Escape is polled in Update, which only runs while this key is active, so the keyboard back
    /// works only while the key is shown.
    /// </summary>
    private void Update()
    {
        // Escape through the input system's own device rather than Unity's
        // legacy one.
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            Press();
    }

    /// <summary>
    /// The mediator's once-per-frame guard keeps a click and Escape in the same frame from acting
    /// twice.
    /// </summary>
    private void Press()
    {
        BackMediator.Request();
    }
}
