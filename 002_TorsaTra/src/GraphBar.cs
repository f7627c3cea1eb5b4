/*
 * Colours a bar's outline and fill sprites and scales the bar vertically to show a value between 0
 * and 1.
 */
using UnityEngine;

public class GraphBar : MonoBehaviour
{
    public GameObject outlineGO;
    public GameObject fillGO;
    public Color outlineColor = Color.blue;
    public Color fillColor = Color.white;

    SpriteRenderer outlineRenderer;
    SpriteRenderer fillRenderer;

    // Start is called before the first frame update
    void Start()
    {
        outlineRenderer = outlineGO.GetComponent<SpriteRenderer>();
        fillRenderer = fillGO.GetComponent<SpriteRenderer>();
        outlineRenderer.color = outlineColor;
        fillRenderer.color = fillColor;
    }

    public void SetHeight(float h)
    {
        // Only the y scale changes, clamped to 0–1, so 1.4 draws a full bar and -0.2 an empty one;
        // child sprites scale with this transform.
        transform.localScale = new Vector3(1, Mathf.Clamp(h, 0f, 1f), 1);
    }

    public void SetOutlineColor(Color color)
    {
        // Start must have run first, because the renderers are cached there.
        outlineRenderer.color = color;
    }

    public void SetFillColor(Color color)
    {
        fillRenderer.color = color;
    }
}
