using UnityEngine;

public class RiverTextureScrolls : MonoBehaviour
{
    public float riverSpeed = 1.6f; // Customize the scroll speed as needed
    void Update()
    {
        // Wraps between x = -10 and x = 10, so it loops for either sign of riverSpeed.
        transform.Translate(Vector2.right * riverSpeed * Time.deltaTime);
        if(transform.position.x < -10)
            transform.position = new Vector2(10, transform.position.y);
        else if(transform.position.x > 10)
            transform.position = new Vector2(-10, transform.position.y);
    }
}
