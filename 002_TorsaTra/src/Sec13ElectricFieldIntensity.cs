/*
 * Records each charge's starting position at Start, and ResetPosition puts the charges back,
 * pairing charges[i] with chargePos[i].
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

public class Sec13ElectricFieldIntensity : MonoBehaviour
{
    public string definition;

    [SerializeField]
    private Transform[] charges;
    [SerializeField]
    private List<Vector3> chargePos;

    private void Start()
    {
        for(int i = 0; i < charges.Length; i++)
        {
            chargePos.Add(charges[i].position);
        }
    }

    public void ResetPosition()
    {
        for(int i = 0; i < charges.Length; i++)
        {
            charges[i].position = chargePos[i];
        }

        // Raising the shared drag event makes its listeners recompute as if a drag had moved the
        // charges.
        ObjectDragController.OnDragging?.Invoke();
    }
}
