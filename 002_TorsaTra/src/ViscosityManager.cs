/*
 * Moves the child atoms along with the sliding body. On enable, it collects the active
 * ViscosityAtoms into atomList. Each frame while the body is moving, it starts every atom in the
 * body's direction; otherwise it stops them all.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViscosityManager : MonoBehaviour
{
    public GameObject slidingBodyGO;
    private SlidingBody slidingBody;
    public List<ViscosityAtom> atomList;
    public float atomSpeedFactor = 1.5f;
    public string tag_ = "LowViscosity";

    private void OnEnable()
    {
        slidingBody = slidingBodyGO.GetComponent<SlidingBody>();
        var atoms = GetComponentsInChildren<ViscosityAtom>(false);
        atomList.AddRange(atoms);
    }

    private void Update()
    {
        if (slidingBody.isMoving)
        {
            foreach (var atom in atomList)
            {
                float distanceFromCenterOfMass =
                    Mathf.Abs(slidingBodyGO.transform.position.y - atom.gameObject.transform.position.y);
                // Speed falls with vertical distance from the body. With atomSpeedFactor 1.5, an
                // atom 0.5 units away moves at 3 units per second and one 3 units away at 0.5.
                atom.StartMove(slidingBody.moveDirection, atomSpeedFactor / distanceFromCenterOfMass);
            }
        }
        else
        {
            foreach (var atom in atomList)
            {
                atom.StopMove();
            }
        }
    }
}
