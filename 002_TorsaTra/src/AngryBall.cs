using UnityEngine;

public class SphereController : MonoBehaviour
{
    /// <summary>
    /// Inspector-set mass value; none of the methods shown read it.
    /// </summary>
    public float m = 73.4767304e21f;
    Rigidbody mRigidbody;




    private void OnEnable()
    {
        mRigidbody = GetComponent<Rigidbody>();
    }

    public void ApplyGravity(Vector3 gravity)
    {
    }

    private void OnCollisionEnter(Collision collision)
    {
    }
}
/// <summary>
/// Drags the ball along world X only, keeping its Y and Z, so it slides horizontally under the
/// pointer.
/// </summary>
public class AngryBall : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnMouseDrag()
    {
        Vector3 mousePos = Input.mousePosition;
        // to prevent sphere moving in an random axis ... as we are deriving an axis from mouse position and our view is locked to XY plane so the z axis has to be constant
        mousePos.z = Camera.main.WorldToScreenPoint(transform.position).z;



        // Convert the screen position of mouse to the world coordinates
        mousePos = Camera.main.ScreenToWorldPoint(mousePos);
        // Only X follows the pointer; Y and Z are kept from the current position.
        transform.position = new Vector3(mousePos.x, transform.position.y, transform.position.z);
    }
}
