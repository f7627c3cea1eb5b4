using UnityEngine;

/// <summary>
/// Applies show/hide requests: a shown label is activated and its arrow
/// indicators appear at once; a hidden label's indicators reset to their
/// hidden state and the label is deactivated.
/// </summary>
public static class LabelToggleHandler
{
    [UnityEngine.RuntimeInitializeOnLoadMethod(
        UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Init()
    {
        // Unsubscribing first prevents a double handler when domain reload is off and static state
        // survives play sessions.
        LabelToggleEvents.OnRequestToggle -= HandleToggle;
        LabelToggleEvents.OnRequestToggle += HandleToggle;
    }

    static void HandleToggle(GameObject label, bool show)
    {
        if (label == null)
            return;

        // Includes inactive children because the label itself may still be inactive.
        var arrows = label.GetComponentsInChildren<LabelArrowIndicator>(true);

        if (show)
        {
            // The label is activated before ShowImmediately so the indicators run on active
            // objects.
            if (!label.activeSelf)
                label.SetActive(true);

            for (int i = 0; i < arrows.Length; i++)
                arrows[i].ShowImmediately();
        }
        else
        {
            // Indicators are reset while the label is still active, before it is deactivated.
            for (int i = 0; i < arrows.Length; i++)
                arrows[i].ResetToHiddenState();

            label.SetActive(false);
        }
    }
}
