using UnityEngine;
using UnityEngine.InputSystem;

public class LabelVisibilityKeyTrigger : MonoBehaviour
{
    [SerializeField] LabelVisibilityChannel channel;
    [SerializeField] KeyCode key = KeyCode.L;

    Key _inputSystemKey;
    bool _hasInputSystemKey;

    // Map once; avoid string parsing every frame in Update.
    void Awake()
    {
        // The match is by enum name only; a KeyCode with no Key of the same name falls back to the
        // legacy Input manager.
        if (System.Enum.TryParse(key.ToString(), true, out _inputSystemKey))
            _hasInputSystemKey = true;
        else
            _hasInputSystemKey = false; // no Input System key of that name → use legacy Input
    }

    void Update()
    {
        if (channel != null && WasPressedThisFrame())
            channel.Toggle();
    }

    bool WasPressedThisFrame()
    {
        if (_hasInputSystemKey)
        {
            var kb = Keyboard.current;
            // Keyboard.current is null when no keyboard is connected.
            return kb != null && kb[_inputSystemKey].wasPressedThisFrame;
        }
        
        return Input.GetKeyDown(key);
    }
}
