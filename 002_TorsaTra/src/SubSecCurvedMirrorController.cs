/*
 * Switches between the concave and convex mirror and tells the MirrorRay on the same object which
 * objects belong to the shown mirror.
 */
using UnityEngine;

public class SubSecCurvedMirrorController : MonoBehaviour
{
    [SerializeField]
    private Transform concaveMirror;
    [SerializeField]
    private Transform convexMirror;

    [SerializeField]
    private Transform[] concaveMirrorObjs;
    [SerializeField]
    private Transform[] convexMirrorObjs;
    
    private MirrorRay mirrorRay;

    void OnEnable()
    {
        // Fetched on enable, so SetCurrentCurvedMirror needs this object to have been enabled
        // first.
        mirrorRay = GetComponent<MirrorRay>();
    }
    
    public void SetCurrentCurvedMirror(bool status)
    {
        concaveMirror.gameObject.SetActive(status);
        convexMirror.gameObject.SetActive(!status);

        // true shows the concave mirror with concaveMirrorObjs; false shows the convex one with
        // convexMirrorObjs.
        if (status)
        {
            mirrorRay.SetNonRayObjects(concaveMirrorObjs);
            return;
        }
        mirrorRay.SetNonRayObjects(convexMirrorObjs);
    }
}
