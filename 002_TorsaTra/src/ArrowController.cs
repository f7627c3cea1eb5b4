/*
 * Puts materials on an arrow's body and head renderers. Callers can pass them to SetMaterials, or
 * Start can take them from the Inspector array.
 */
using UnityEngine;

public class ArrowController : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer meshFilterBody;

    [SerializeField]
    private MeshRenderer meshFilterHead;

    [SerializeField]
    private Material[] localMaterials;

    [SerializeField]
    private bool useMaterialsFromInspector = false;

    private void Start()
    {
        // Applies only when the option is on and exactly two materials are given: index 0 goes to
        // the body and index 1 to the head.
        if (useMaterialsFromInspector && localMaterials.Length == 2)
        {
            SetMaterials(localMaterials[0], localMaterials[1]);
        }
    }

    // Sets the body and head materials
    public void SetMaterials(Material materialBody, Material materialHead)
    {
        meshFilterBody.material = materialBody;
        meshFilterHead.material = materialHead;
    }
}
