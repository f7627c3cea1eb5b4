/*
 * Moves two charges toward or away from each other by setting each one's MoveTowards direction
 * from whether their signs match, and swaps a charge's material when its sign changes. Awake
 * caches the starting positions and the MoveTowards components, so the other methods rely on it
 * having run. ResetSimulation stops both charges and puts them back at those positions.
 */
using UnityEngine;

public class ElectromagneticForceController : MonoBehaviour
{
    public GameObject q1GO, q2GO;
    public Material positiveChargeMaterial, negativeChargeMaterial;


    private MoveTowards q1Move, q2Move;
    private Vector3 q1GoPos, q2GoPos;
    private void Awake()
    {
        q1GoPos = q1GO.transform.position;
        q2GoPos = q2GO.transform.position;
        q1Move = q1GO.GetComponent<MoveTowards>();
        q2Move = q2GO.GetComponent<MoveTowards>();
    }
    public void StartSimulation()
    {
        UpdateDirection();
        q1Move.SetStatus(true);
        q2Move.SetStatus(true);
    }
    public void StopSimulation()
    {
        q1Move.SetStatus(false);
        q2Move.SetStatus(false);
    }
    public void ResetSimulation()
    {
        q1Move.SetStatus(false);
        q2Move.SetStatus(false);
        q1GO.transform.position = q1GoPos;
        q2GO.transform.position = q2GoPos;
    }

    public void SetQ1Charge(bool positive)
    {
        // The null check skips the change when Awake has not yet cached the component.
        if (q1Move != null)
        {
            q1Move.chargedPositive = positive;
            q1GO.GetComponent<MeshRenderer>().material = q1Move.chargedPositive ? positiveChargeMaterial : negativeChargeMaterial;
            UpdateDirection();
            q1Move.SetCurrentText(positive, "q1");
        }
    }
    public void SetQ2Charge(bool positive)
    {
        if (q2Move != null)
        {
            q2Move.chargedPositive = positive;
            q2GO.GetComponent<MeshRenderer>().material = q2Move.chargedPositive ? positiveChargeMaterial : negativeChargeMaterial;
            UpdateDirection();
            q2Move.SetCurrentText(positive, "q2");
        }
    }

    private void UpdateDirection()
    {
        // Unlike charges send q1 right and q2 left, and like charges the reverse, so the pair
        // always moves in opposite directions along x.
        if (q1Move.chargedPositive != q2Move.chargedPositive)
        {
            q1Move.moveDirection = Vector3.right;
            q2Move.moveDirection = Vector3.left;
        }
        else
        {
            q1Move.moveDirection = Vector3.left;
            q2Move.moveDirection = Vector3.right;
        }
    }
}
