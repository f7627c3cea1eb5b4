/*
 * Makes an object a source for drag-and-drop. Pressing it spawns a copy from a prefab, and the
 * copy follows the mouse while the button is held. The SnapController is told about the copy on
 * every drag frame so it can highlight its area, and again on release so it can decide whether the
 * copy stays.
 */
using UnityEngine;

public class Dragable : MonoBehaviour
{
    private bool isDragged = false;
    private Vector3 offset;
    private Camera mainCamera;
    private SnapController snapController;
    /// <summary>
    /// The copy being dragged. Each mouse press replaces this reference with a new instance.
    /// </summary>
    private GameObject cloneObject; // ตัวแปรเก็บตัวโคลนที่สร้างขึ้น

    // ใส่ Prefab ของ cloneObject ใน Inspector
    public GameObject dragableObjectPrefab; 
    public bool IsSnapped = false;
    void Start()
    {
        mainCamera = Camera.main;
        snapController = FindObjectOfType<SnapController>();  // ค้นหา SnapController ใน Scene
    }

    void OnMouseDown()
    {
        // สร้าง clone จาก Prefab ที่ตำแหน่งของวัตถุนี้
        cloneObject = Instantiate(dragableObjectPrefab, transform.position, transform.rotation);
        // When the prefab has at least two children, the second one is hidden on the copy.
        if (cloneObject?.transform.childCount > 1)
        {
            cloneObject.transform.GetChild(1).gameObject?.SetActive(false);
        }
        isDragged = true;
        Vector3 mouseWorldPosition = GetMouseWorldPosition();
        // The offset keeps the grab point fixed. If the press lands 0.2 units left of the copy's
        // centre, the copy stays 0.2 units right of the cursor while dragging.
        offset = cloneObject.transform.position - mouseWorldPosition;

        // ตั้งค่า z-index ให้กับ clone ใหม่
        Transform lineRenderer = cloneObject.GetComponentInChildren<Transform>();
        if (lineRenderer != null)
        {
            lineRenderer.position = Vector3.zero;

        }
      
        
    }

    void OnMouseDrag()
    {
        if (isDragged)
        {
            Vector3 mouseWorldPosition = GetMouseWorldPosition();
            cloneObject.transform.position = mouseWorldPosition + offset;
           
        }
        // The controller receives the copy's own Dragable, not this source, so snapping and
        // destroying act on the copy.
        snapController?.OnDrag(cloneObject.GetComponent<Dragable>());
    }

    void OnMouseUp()
    {
        isDragged = false;
        snapController?.OnDragEnded(cloneObject.GetComponent<Dragable>());
    }

    public void SnapToPosition(Vector3 snapPosition)
    {
        cloneObject.transform.position = snapPosition;
    }


    private Vector3 GetMouseWorldPosition()
    {
        Vector3 mouseScreenPosition = Input.mousePosition;
        // Depth for ScreenToWorldPoint is the z distance from the camera to this source object, so
        // the point lies in that object's plane. For example, a camera at z=-10 and an object at
        // z=0 give a depth of 10.
        mouseScreenPosition.z = Mathf.Abs(mainCamera.transform.position.z - transform.position.z);
        return mainCamera.ScreenToWorldPoint(mouseScreenPosition);
    }

   
}
