/*
 * Drags this object to the pointer while the left mouse button is held, keeping the camera depth
 * it had at Start. Every frame it also writes rodTip's world position into the cloth material's
 * _RodPos property.
 */
using UnityEngine;

public class ClothInteractionController : MonoBehaviour
{
    [Header("Targeting")]
    public Material clothMaterial;
    public Transform rodTip;

    [Header("Mobile Interaction")]
    private Camera mainCam;
    private float zDistance;

    void Start()
    {
        mainCam = Camera.main;
        // The depth is captured once, so if the camera or object later moves along the view axis,
        // dragging still uses the old depth.
        zDistance = mainCam.WorldToScreenPoint(transform.position).z;
    }

    void Update()
    {
        HandleInput();
        UpdateShader();
    }

    void HandleInput()
    {
        if (Input.GetMouseButton(0)) // Click or Drag
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = zDistance;

            Vector3 worldPos = mainCam.ScreenToWorldPoint(mousePos);

            transform.position = worldPos;
        }
    }

    void UpdateShader()
    {
        if (clothMaterial != null && rodTip != null)
        {
            // Sets the property on the shared material asset, so every renderer that uses it sees
            // the same rod position.
            clothMaterial.SetVector("_RodPos", rodTip.position);
        }
    }
}
