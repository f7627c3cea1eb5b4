/*
 * Shows one lens at a time: SetLensesStatus hides every entry of lenses, then activates the one at
 * lensID. An out-of-range id throws after all are hidden.
 */
using UnityEngine;

public class Sec10LensController : MonoBehaviour
{
    public string definition;
    public string convexLensDef;
    public string biConvexLensDef;
    public string planoConvexLensDef;
    public string concavoConvexLensDef;
    public string concaveLensDef;
    public string biConcaveLensDef;
    public string planoConcaveLensDef;
    public string convexoConcaveLensDef;

    [SerializeField] private Transform[] lenses;

    public void SetLensesStatus(int lensID)
    {
        foreach (Transform lens in lenses)
        {
            lens.gameObject.SetActive(false);
        }

        lenses[lensID].gameObject.SetActive(true);
    }
}
