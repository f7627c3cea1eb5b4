/*
 * Grows this object's y-scale from 0.01 to 1 over scaleTime seconds, starting again each time it
 * is enabled.
 */
using UnityEngine;

public class TangentBarController : MonoBehaviour
{
    private float minScale = 0.01f;
    private float maxScale = 1.0f;
    [SerializeField]
    private float scaleTime = 5f;
    private float timer = 0;
    private float yScale = 0.01f; 

    void OnEnable()
    {
        this.yScale = minScale;
        this.timer = 0;
        transform.localScale = new Vector3(transform.localScale.x, this.minScale, transform.localScale.z);
    }

    void Update()
    {
        // Stops once full size is reached; Lerp clamps at 1, so growth always ends there.
        if (this.transform.localScale.y >= this.maxScale)
        {
            return;
        }

        timer += Time.deltaTime;
        // Linear: with scaleTime 5, 2.5 s in gives about 0.505.
        this.yScale = Mathf.Lerp(this.minScale, this.maxScale, this.timer / this.scaleTime);

        this.transform.localScale = new Vector3(transform.localScale.x, this.yScale, transform.localScale.z);
    }
}
