using UnityEngine;

/// <summary>
/// Grows the object while the mouse is held and reports the accumulated scale on release.
/// </summary>
public class ScaleOnTap : MonoBehaviour
{
    public float scaleStep = 0.1f;
    public float scaleSpeed = 1f;
    public float scale = 1f;
    public float maxScale = 5f;

    public event System.Action<float> OnTap;

    private float startScale;

    void Awake()
    {
        startScale = scale;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            transform.localScale += scale * scaleSpeed * Time.deltaTime * Vector3.one;
            // The scale rises by scaleStep every frame, so growth and reported strength depend on
            // frame rate.
            scale = Mathf.Min(scale + scaleStep, maxScale);
        }
        
        if (Input.GetMouseButtonUp(0))
        {
            OnTap?.Invoke(scale);
            // The visual size goes back to one on release, and the scale counter returns to its starting value.
            transform.localScale = Vector3.one;
            scale = startScale;
        }
    }
}
