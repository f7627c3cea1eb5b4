using TMPro;
using UnityEngine;

/// <summary>
/// Shows height and lifting work W = m g h while the object is dragged.
/// </summary>
public class ObjectLiftingUpController : MonoBehaviour
{
    public float g = 9.81f; // Gravity
    public float m = 10.0f; // Mass (kg)
    public DragPositionControl dragController;
    public float h;
    public Vector3 initialPosition;
    public float w;
    public TextMeshProUGUI wText;
    public TextMeshProUGUI hText;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        dragController.OnDrag += OnObjectLifting;
    }

    void OnObjectLifting(Vector3 vector)
    {
        // The dragged y is taken as h, so h is measured from world zero, not initialPosition.
        this.hText.text = string.Format("h = {0:F2}", vector.y);
        this.w = GetWorkByObjectLiftingUp(vector.y);
        this.wText.text = string.Format("W = {0:F2}", w);
    }

    float GetWorkByObjectLiftingUp(float h)
    {
        // m = 10, g = 9.81, h = 2 gives 196.2.
        float w = m * g * h;
        return w;
    }
}
