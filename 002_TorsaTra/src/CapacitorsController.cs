/*
 * Keeps the two leg line renderers of a capacitor. At Start, a leg left empty in the Inspector is
 * taken from the first or second child, so two children are needed then.
 */
using UnityEngine;
using Utilities;

public class CapacitorsController : MonoBehaviour
{
    public MultiplePointsLineRenderar capacitorLeftLeg;
    public MultiplePointsLineRenderar capacitorRightLeg;

    private void Start()
    {
        if(capacitorLeftLeg == null)
        {
            capacitorLeftLeg = transform.GetChild(0).GetComponent<MultiplePointsLineRenderar>();
        }
        if(capacitorRightLeg == null)
        {
            capacitorRightLeg = transform.GetChild(1).GetComponent<MultiplePointsLineRenderar>();
        }
    }
}
