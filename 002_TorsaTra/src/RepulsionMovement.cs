using UnityEngine;

/// <summary>
/// Wanders in XY, choosing a new random heading every changeDirectionTime seconds.
/// </summary>
public class RepulsionMovement : MonoBehaviour
{
    public float speed = 5f;       
    public float changeDirectionTime = 2f;  
    public float rotationSpeed = 2f;   

    private float moveTimer;        
    private float changeTimer;      
    private Vector3 movementDirection;   
    private Quaternion targetRotation;   

    void Start()
    {
        // Initialize movement direction to zero and set a random Z-axis rotation
        movementDirection = Vector3.zero;
        // Movement is zero at first, so the object stands still until the first direction change.
        transform.rotation = Quaternion.Euler(0, 0, Random.Range(-180f, 180f));
    }

    void Update()
    {
        MoveObject();
        ChangeDirection();
    }

    void MoveObject()
    {
        // Smoothly rotate towards the target rotation
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);

        // Keep the Z-axis movement constant
        movementDirection.z = 0f;

        // Move the object in the current direction
        transform.Translate(movementDirection * speed * Time.deltaTime);
    }

    void ChangeDirection()
    {
        changeTimer += Time.deltaTime;

        if (changeTimer >= changeDirectionTime)
        {
            // Reset timer
            changeTimer = 0;

            // Set a new random target rotation
            float randomRotation = Random.Range(-360f, 360f);
            targetRotation = Quaternion.Euler(0, 0, randomRotation);

            // Calculate movement direction based on target rotation
            movementDirection = new Vector3(Mathf.Cos(randomRotation * Mathf.Deg2Rad), Mathf.Sin(randomRotation * Mathf.Deg2Rad), 0);
        }
    }
}
