using UnityEngine;

public class TargetElectronOrbit : MonoBehaviour
{
    public Transform nucleus;
    public float orbitRadius = 1f;             // same as nucleus radius or slightly larger
    public float angularSpeedDegPerSec = 30f;  // tweak for visual effect

    private float angle = 0f;

    void Update()
    {
        if (nucleus == null) return;

        // advance angle
        angle += angularSpeedDegPerSec * Time.deltaTime;
        float rad = angle * Mathf.Deg2Rad;

        // compute circular position around nucleus on XZ plane
        Vector3 offset = new Vector3(Mathf.Cos(rad), 0f, Mathf.Sin(rad)) * orbitRadius;
        Vector3 boardPosition = nucleus.position + offset;

        transform.position = boardPosition;
    }
}
