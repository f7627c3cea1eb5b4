using UnityEngine;

/// <summary>
/// Gives every button under this object the drawn bar's press feel
/// (<see cref="HudSkinHoverTarget"/>). Newly instantiated buttons are picked up too, on a
/// periodic scan, so it can sit on a list's content holder that is rebuilt at run time.
/// </summary>
[DisallowMultipleComponent]
public class HudSkinHoverGroup : MonoBehaviour
{
    public float hoverLift = 1.3f;
    public float pressDrop = 2.5f;

    [Range(0f, 0.4f)]
    public float hoverLight = 0.14f;

    public float scanInterval = 0.5f;

    float _next;

    void OnEnable()
    {
        // Zero makes the first LateUpdate scan at once instead of waiting a full interval.
        _next = 0f;
    }

    void LateUpdate()
    {
        // Unscaled time keeps scanning while the game is paused with time scale 0.
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + scanInterval;
        // Inactive buttons are included, so they already have the feel when they are shown.
        foreach (var b in GetComponentsInChildren<UnityEngine.UI.Button>(true))
            if (!b.GetComponent<HudSkinHoverTarget>())
                b.gameObject.AddComponent<HudSkinHoverTarget>().group = this;
    }
}
