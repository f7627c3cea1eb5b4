/*
 * Holds six phenomenon texts set in the Inspector; no behaviour.
 */
using UnityEngine;

public class FewPhenomenaRelatedToHygrometry : MonoBehaviour
{
    public string phenomena1;
    public string phenomena2;
    public string phenomena3;
    public string phenomena4;
    public string phenomena5;
    public string phenomena6;
}
