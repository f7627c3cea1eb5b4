/*
 * Lets a 3D metal be dragged with the mouse at a fixed distance from the camera. On release, a hit
 * on a collider tagged DropZone passes the metal's name and object to the
 * AlchemistForgeController. Any other release puts the metal back where it started.
 */
using UnityEngine;

namespace _SSC.Script.Chemistry.Module2
{
    // Ensure the object has a Collider!
    [RequireComponent(typeof(Collider))]
    public class DraggableMetal3D : MonoBehaviour
    {
        [Header("Metal Info")]
        public string metalName; 

        private AlchemistForgeController forge;
        private Camera mainCamera;
        private Vector3 startPos;
        private float zDepth; 
        private bool isDragging = false;

        void Start()
        {
            forge = FindObjectOfType<AlchemistForgeController>();
            mainCamera = Camera.main;
            startPos = transform.position;
        }

        void OnMouseDown()
        {
            if (forge == null || mainCamera == null) return;

            // Storing the grab point's screen depth lets ScreenToWorldPoint keep the metal at the
            // same distance from the camera as it follows the cursor.
            zDepth = mainCamera.WorldToScreenPoint(transform.position).z;
            isDragging = true;
        }

        void OnMouseDrag()
        {
            if (!isDragging) return;
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = zDepth;
            transform.position = mainCamera.ScreenToWorldPoint(mousePos);
        }

        void OnMouseUp()
        {
            isDragging = false;

            // The ray goes from the camera through the release point, and the first collider it
            // hits, other than this object's own, decides the drop.
            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            Collider ownCollider = GetComponent<Collider>();
            // The metal is under the cursor, so its own collider is turned off for the cast and
            // back on right after.
            ownCollider.enabled = false;
            bool hasHit = Physics.Raycast(ray, out hit);
            ownCollider.enabled = true;

            if (hasHit)
            {
                if (hit.collider.CompareTag("DropZone"))
                {
                    forge.AddMetalToFurnace(metalName, gameObject);
                    return;
                }
            }
            
            transform.position = startPos;
        }
    }
}
