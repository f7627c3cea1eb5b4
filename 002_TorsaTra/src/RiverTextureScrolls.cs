using UnityEngine;

public class RiverTextureScrolls : MonoBehaviour
{
    public float riverSpeed = 1.6f; // Customize the scroll speed as needed
    void Update()
    {
        // Wraps from x < -10 to x = 10, but it moves right at positive speed; the wrap only
        // triggers for a negative riverSpeed.
        transform.Translate(Vector2.right * riverSpeed * Time.deltaTime);
        if(transform.position.x < -10)
            transform.position = new Vector2(10, transform.position.y);
    }
}
