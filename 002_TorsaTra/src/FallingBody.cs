/*
 * Watches one rigidbody for contact with objects tagged Field, raising OnHitTheGround and freezing
 * the body two seconds later. It also turns mouse drags into a clamped height passed to
 * OnPositionChange. It never moves itself, so listeners decide what to do with the value.
 */
using System.Collections;
using UnityEngine;

public class FallingBody : MonoBehaviour
{
    Rigidbody rb;
    volatile bool selected;

    Camera mainCamera;
    float cameraDistance;
    float minY, maxY;
    public float MinY
    {
        get { return minY; }
        set { minY = value; }
    }
    public float MaxY
    {
        get { return maxY; }
        set { maxY = value; }
    }

    public event System.Action<float> OnPositionChange;
    public event System.Action<bool> OnHitTheGround;

    void OnEnable()
    {
        rb = GetComponent<Rigidbody>();
        mainCamera = Camera.main;
        cameraDistance = mainCamera.WorldToScreenPoint(transform.position).z;
    }

    void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.CompareTag("Field"))
        {
            OnHitTheGround?.Invoke(true);
            StartCoroutine(WaitAndStop());
        }
    }

    IEnumerator WaitAndStop()
    {
        yield return new WaitForSeconds(2);
        rb.isKinematic = true;
    }

    void OnMouseDrag()
    {

        Vector3 mousePosition = Input.mousePosition;

        mousePosition.z = mainCamera.WorldToScreenPoint(transform.position).z;
        mousePosition = mainCamera.ScreenToWorldPoint(mousePosition);

        // Both bounds default to 0, so until a range is set every drag reports 0.
        float y = Mathf.Clamp(mousePosition.y, MinY, MaxY);
        OnPositionChange?.Invoke(y);
    }
}
