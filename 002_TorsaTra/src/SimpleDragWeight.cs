/*
 * Lets the mouse drag an object in the camera's view, shows a mass label, and reports the end of
 * each drag through onDragEnd.
 */
using UnityEngine; using TMPro;

[RequireComponent(typeof(BoxCollider))]
public class SimpleDragWeight : MonoBehaviour
{
    public System.Action onDragEnd;
    public Vector3 startPos;
    private bool isDragging;
    private float zDepth;
    public TextMeshPro weightText;

    /// <summary>
    /// Overwrites startPos with a fixed world position, which ResetPosition returns to.
    /// </summary>
    void Start() { startPos = new Vector3(1.3208997f, -13.01968f, 1.7322f); }

    public void SetMassDisplay(float massVal) { if (weightText) weightText.text = string.Format("{0:F0} kg", massVal); }
    
    public void ResetPosition() { transform.position = startPos; isDragging = false; }

    /// <summary>
    /// Stores the object's screen depth at the press, so dragging keeps it at that distance from
    /// the camera.
    /// </summary>
    private void OnMouseDown() { isDragging = true; zDepth = Camera.main.WorldToScreenPoint(transform.position).z; }
    private void OnMouseDrag() { Vector3 mp = Input.mousePosition; mp.z = zDepth; transform.position = Camera.main.ScreenToWorldPoint(mp); }
    private void OnMouseUp() { isDragging = false; onDragEnd?.Invoke(); }
}
