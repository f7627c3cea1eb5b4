/*
 * Lets the player drag the object with the mouse and pushes it along its local back axis once it
 * reaches its floor height or has a layerMask surface behind it. While dragging, the cursor sets
 * the screen position, and the depth comes from a layerMask hit along the object's forward axis
 * or, with no hit, from its current depth.
 */
using UnityEngine;

public class MoveAligned : MonoBehaviour
{
    public float moveBackSpeed = 1f;
    public float yMinPos = -4.25f;
    public LayerMask layerMask;

    private Camera mainCamera;

    void Start()
    {
        mainCamera = Camera.main;
        // The starting height replaces the inspector value, so the floor is wherever the object
        // begins.
        yMinPos = transform.position.y;
    }

    void OnMouseDrag()
    {
        Vector3 screenPosition = Input.mousePosition;
        Debug.DrawRay(this.transform.position, this.transform.forward * 1000, Color.green);
        if (Physics.Raycast(this.transform.position, this.transform.forward, out RaycastHit hit, 1000, layerMask))
        {
            // Half a unit nearer the camera than the hit, so the object stops in front of the
            // surface.
            screenPosition.z = mainCamera.WorldToScreenPoint(hit.point).z - .5f;
            Vector3 worldPosition = mainCamera.ScreenToWorldPoint(screenPosition);
            this.transform.position = worldPosition;
        }
        else
        {
            screenPosition.z = mainCamera.WorldToScreenPoint(transform.position).z;
            Vector3 worldPosition = mainCamera.ScreenToWorldPoint(screenPosition);
            this.transform.position = worldPosition;
        }
    }

    void Update()
    {
        Debug.DrawRay(this.transform.position, -this.transform.forward * 1000, Color.red);
        if (transform.position.y <= yMinPos || Physics.Raycast(this.transform.position, -this.transform.forward, out RaycastHit hit, 1000, layerMask))
        {
            // The push back only happens while world z is at least 20, so the object stops being
            // pushed once z drops below 20.
            if (transform.position.z >= 20f)
            {
                transform.Translate(moveBackSpeed * Time.deltaTime * Vector3.back);
                transform.position = new Vector3(transform.position.x, yMinPos, transform.position.z);
            }
        }
    }
}
