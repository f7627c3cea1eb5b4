/*
 * At start, rotates the bob around the anchor's position by angle degrees about world z. Update
 * rotates it again whenever the bob's euler z is negative and not approximately equal to angle.
 */
using UnityEngine;

public class TemporalPeriodicity : MonoBehaviour
{
    public GameObject bob;
    public Transform anchor;
    public float angle = -4;

    private void Start()
    {
        SetAngle();
    }

    void SetAngle()
    {
        bob.transform.RotateAround(anchor.position, Vector3.forward, angle);
    }

    // Update is called once per frame
    void Update()
    {
        float a = bob.transform.eulerAngles.z;
        if (a < 0 && !Mathf.Approximately(angle, a))
        {
            SetAngle();
        }
    }
}
