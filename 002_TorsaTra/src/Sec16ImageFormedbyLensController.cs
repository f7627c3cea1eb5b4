/*
 * Switches the visible lens between the concave and convex roots and shows one of eight ray
 * diagram objects.
 */
using UnityEngine;

public class Sec16ImageFormedbyLensController : MonoBehaviour
{
    public string definition;
    public string imagePosDef;
    public string concaveDef;
    public string convexDef;
    public string genLawOfLens;

    [SerializeField] private Transform concave;
    [SerializeField] private Transform convex;
    [SerializeField] private Transform infConcave;
    [SerializeField] private Transform infnOCConcave;
    [SerializeField] private Transform convexInfButton;
    [SerializeField] private Transform convexBCButton;
    [SerializeField] private Transform convexCButton;
    [SerializeField] private Transform convexCFButton;
    [SerializeField] private Transform convexFButton;
    [SerializeField] private Transform convexFOCButton;
    [SerializeField] private LensType lensType;

    public LensType LensType => lensType;

    /// <summary>
    /// Ids 1 to 8 each activate one object in the listed order and hide the other seven; any other
    /// id hides all eight.
    /// </summary>
    public void SetRayDiagram(int rayID)
    {
        infConcave.gameObject.SetActive(rayID == 1);
        infnOCConcave.gameObject.SetActive(rayID == 2);
        convexInfButton.gameObject.SetActive(rayID == 3);
        convexBCButton.gameObject.SetActive(rayID == 4);
        convexCButton.gameObject.SetActive(rayID == 5);
        convexCFButton.gameObject.SetActive(rayID == 6);
        convexFButton.gameObject.SetActive(rayID == 7);
        convexFOCButton.gameObject.SetActive(rayID == 8);
    }

    /// <summary>
    /// Stores the type and shows the matching root. global:: names the enum type rather than the
    /// LensType property, and any other enum value hides both roots.
    /// </summary>
    public void SetCurrentLensType(LensType newLensType)
    {
        lensType = newLensType;
        concave.gameObject.SetActive(lensType == global::LensType.Concave);
        convex.gameObject.SetActive(lensType == global::LensType.Convex);
    }
}
