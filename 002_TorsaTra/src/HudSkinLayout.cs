using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Puts a panel's children where it was authored to look right, before every draw:
/// anchors, pivot, size, scale and position are restored and any rotation is cleared.
/// Optionally names the stop a values slider is on.
///
/// LateUpdate so it runs after any generically playing animation.
/// </summary>
[DisallowMultipleComponent]
public class HudSkinLayout : MonoBehaviour
{
    public RectTransform[] layoutRects = new RectTransform[0];
    public Vector2[] layoutAnchorMin = new Vector2[0];
    public Vector2[] layoutAnchorMax = new Vector2[0];
    public Vector2[] layoutPivot = new Vector2[0];
    public Vector2[] layoutPos = new Vector2[0];
    public Vector2[] layoutSize = new Vector2[0];
    public Vector3[] layoutScale = new Vector3[0];

    // The values picker names the stop its slider is on.
    public Slider valueSlider;
    public TMP_Text valueText;
    public string[] valueLabels = new string[0];

    int _last = -1;

    void OnEnable()
    {
        // The label is rewritten on the next check.
        _last = -1;
        Apply();
    }

    void LateUpdate()
    {
        Apply();
        if (!valueSlider || !valueText || valueLabels.Length == 0) return;
        float span = valueSlider.maxValue - valueSlider.minValue;
        // The slider's span is split evenly over the labels; e.g. 0..1 with 5 labels and value 0.6
        // gives 2.4, which rounds to label 2. A zero span picks label 0.
        int i = Mathf.Clamp(Mathf.RoundToInt(span > 0.000001f
            ? (valueSlider.value - valueSlider.minValue) / span * (valueLabels.Length - 1)
            : 0f), 0, valueLabels.Length - 1);
        // The text is written only when the stop changes, since setting TMP text rebuilds its
        // mesh.
        if (i == _last) return;
        _last = i;
        valueText.text = valueLabels[i];
    }

    void Apply()
    {
        // The other arrays are indexed without length checks; only layoutPos is checked, so each
        // array must be at least as long as layoutRects.
        for (int i = 0; i < layoutRects.Length; i++)
        {
            // Compared first: each of these writes dirties its rect and canvas, and they run
            // every frame the row sits on screen.
            var rt = layoutRects[i];
            if (!rt || i >= layoutPos.Length) continue;
            if (rt.anchorMin != layoutAnchorMin[i]) rt.anchorMin = layoutAnchorMin[i];
            if (rt.anchorMax != layoutAnchorMax[i]) rt.anchorMax = layoutAnchorMax[i];
            if (rt.pivot != layoutPivot[i]) rt.pivot = layoutPivot[i];
            if (rt.sizeDelta != layoutSize[i]) rt.sizeDelta = layoutSize[i];
            if (rt.localScale != layoutScale[i]) rt.localScale = layoutScale[i];

            // Placed rows are always shown unrotated.
            if (rt.localRotation != Quaternion.identity) rt.localRotation = Quaternion.identity;
            // HudSkinDrawBar writes its fitted spots into layoutPos, so this does not pull the bar
            // back.
            if (rt.anchoredPosition != layoutPos[i]) rt.anchoredPosition = layoutPos[i];
        }
    }
}
