/*
 * Switches the magnet in the domain scene on and off. Turning it off empties the force-field
 * spawner's charge list and asks the domain controller to regenerate domains; turning it on gives
 * the spawner a new list of the first two local charges and, through a coroutine, points every
 * arrow under the arrow parent at that same list. The arrow parent comes from the inspector or,
 * when none is set, from the spawner's arrow holder in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sec18MagneticDomainController : MonoBehaviour
{
    public string definition;
    [SerializeField] Transform magnetTransform;
    [SerializeField] Transform arrowsParent;
    [SerializeField] List<Transform> chargeTransformsLocla = new List<Transform>();
    [SerializeField] ForceFieldSpawner forceFieldSpawner;
    [SerializeField] ForceFieldArrow forceFieldArrow;
    [SerializeField] MagneticDomainController magneticDomainController;

    public MagneticDomainController MagneticDomainController => magneticDomainController;
    void Start()
    {
        // Only falls back to the spawner's holder when no parent was assigned in the inspector.
        if(arrowsParent == null)
        forceFieldSpawner.ForceFieldArrowHolder.TryGetComponent<Transform>(out arrowsParent);
    }

    public void SetMagnet(bool status)
    {
        magnetTransform.gameObject.SetActive(status);
        if(!status)
        {
            forceFieldSpawner.chargeTransforms.Clear();
            magneticDomainController.GenerateDomains();
        }
        else
        {
            // A new list replaces the old one, so arrows still holding the previous list are
            // updated in the coroutine; chargeTransformsLocla needs at least two entries.
            forceFieldSpawner.chargeTransforms = new List<Transform> { 
                chargeTransformsLocla[0], 
                chargeTransformsLocla[1] 
            };
            StartCoroutine(DelayedInvoke());
        }
    }

    IEnumerator DelayedInvoke()
    {
        if(arrowsParent == null)
        {
            StopAllCoroutines();
            yield break;
        }

        int childCount = arrowsParent.childCount;

        if (childCount == 0)
            StopAllCoroutines();

        // Each child is read as a ForceFieldArrow and gets the spawner's list itself, so later
        // changes to that list reach every arrow.
        for(int i=0; i<childCount;i++)
        {
            ForceFieldArrow arrow = arrowsParent.GetChild(i).GetComponent<ForceFieldArrow>();
            arrow.charges = forceFieldSpawner.chargeTransforms;
        }

        // The wait comes after the assignments, so it delays nothing before the coroutine ends.
        yield return new WaitForSeconds(0.5f);
    }
}
