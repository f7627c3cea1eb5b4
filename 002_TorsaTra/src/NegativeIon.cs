using UnityEngine;

/// <summary>
/// Pushes a 2D body with a random force in every physics step.
/// </summary>
public class NegativeIon : MonoBehaviour
{
    public float forceRange = 10f;
    /// <summary>
    /// This field hides the obsolete inherited rigidbody2D member of the same name.
    /// </summary>
    private Rigidbody2D rigidbody2D;

    void OnEnable()
    {
        // Get the Rigidbody2D component attached to the GameObject
        rigidbody2D = GetComponent<Rigidbody2D>();

        // Apply a random force at the start
        ApplyRandomForce();
    }

    void ApplyRandomForce()
    {
        // Generate a random force within the specified forceRange
        Vector2 randomForce = new Vector2(
            Random.Range(-forceRange, forceRange), 
            Random.Range(-forceRange, forceRange)
        );

        // Apply the random force to the Rigidbody2D
        rigidbody2D.AddForce(randomForce);  
    }

    private void FixedUpdate()
    {
        ApplyRandomForce();
    }
}
