/*
 * Pushes the 2D body with a random force, each component within plus or minus forceRange, once on
 * enable and again every physics step, so it wanders.
 */
using UnityEngine;

public class PositiveIon : MonoBehaviour
{
    public float forceRange = 10f;

    Rigidbody2D rigidbody2D;

    void OnEnable()
    {
        rigidbody2D = GetComponent<Rigidbody2D>();
        ApplyRandomForce();
    }

    void ApplyRandomForce()
    {
        Vector2 randomForce = new Vector2(
            Random.Range(-forceRange, forceRange),
            Random.Range(-forceRange, forceRange)
        );

        rigidbody2D.AddForce(randomForce);
    }

    private void FixedUpdate()
    {
        ApplyRandomForce();
    }
}
