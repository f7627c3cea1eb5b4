using UnityEngine;

/// Marks one of the two HUD bars whose facing edges MathShowBand centres its box between:
/// the bar registers itself as the left or the right one while it is enabled.
[DisallowMultipleComponent]
public class HudBarEdge : MonoBehaviour
{
    public static RectTransform Left { get; private set; }
    public static RectTransform Right { get; private set; }

    [SerializeField] bool _isRight;

    void OnEnable()
    {
        if (_isRight) Right = (RectTransform)transform;
        else Left = (RectTransform)transform;
    }

    void OnDisable()
    {
        if (_isRight && Right == transform) Right = null;
        else if (!_isRight && Left == transform) Left = null;
    }
}
