/*
 * Gives a bottom-panel button the locked color through SetActiveState and logs a purchase prompt
 * on each of its clicks; Init must run before any clicks are handled.
 */
using UnityEngine;

public class LockedButtonHandler : MonoBehaviour
{
    private BottomPanelButton _button;

    public void Init(BottomPanelButton button, Color lockedColor)
    {
        _button = button;
        _button.OnButtonClicked += HandleLockedClick;
        _button.SetActiveState(true, lockedColor);
    }

    private void HandleLockedClick(BottomPanelButton btn)
    {
        Debug.Log("Purchase this course");
    }

    private void OnDestroy()
    {
        // Skipped when Init never ran, because no handler was ever added.
        if (_button != null)
            _button.OnButtonClicked -= HandleLockedClick;
    }    

}
