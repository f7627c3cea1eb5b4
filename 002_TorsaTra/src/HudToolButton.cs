using UnityEngine;

/// One of the header's tool buttons.
///
/// This script only decides whether a button is there, so a tool whose
/// thing is missing disappears rather than stays clickable over nothing.
[DisallowMultipleComponent]
public class HudToolButton : MonoBehaviour
{
    [SerializeField] HudTool tool;

    public HudTool Tool => tool;

    /// The button's current availability: its own GameObject being active.
    public bool IsAvailable => gameObject.activeSelf;

    public void SetAvailable(bool available)
    {
        if (gameObject.activeSelf != available) gameObject.SetActive(available);
    }
}
