/*
 * Places two bodies on opposite sides of this object's position and turns them around it while the
 * lab plays in Force mode. It also draws a force arrow from each body toward the other. Body size
 * follows mass, spacing follows lab.D, and Place runs every frame so edits show even when the
 * bodies are not turning.
 */
using UnityEngine;

public class TwoBodyOrbitView : MonoBehaviour
{
    public GravityLabManager lab;

    [Header("Bodies")]
    public Transform body1;
    public Transform body2;

    [Header("Force visuals")]
    public LineRenderer forceArrow1;
    public LineRenderer forceArrow2;
    [Header("Scale tuning")]
    public float minBodyScale = 0.5f, maxBodyScale = 1.6f;
    public float minSeparation = 2.5f, maxSeparation = 9f;


    public float baseOmega = 1.6f;
    public float maxArrowLen = 1.6f;

    private float orbitAngle;

    public void ResetState()
    {
        orbitAngle = 0f;
        Place();
    }

    void Update()
    {
        if (lab.playing && lab.mode == GravityLabManager.LabMode.Force)
        {
            // The base angular speed is divided by (D/6 + 0.6)^1.5; at D = 6 it is 1.6 / 1.6^1.5 ≈
            // 0.79 rad/s.
            float omega = baseOmega / Mathf.Pow(lab.D / 6f + 0.6f, 1.5f);
            orbitAngle += omega * Time.deltaTime;
        }
        Place();
    }

    void Place()
    {
        float m1 = lab.M1, m2 = lab.M2;

        float s1 = Mathf.Lerp(minBodyScale, maxBodyScale, Mathf.InverseLerp(10f, 500f, m1));
        float s2 = Mathf.Lerp(minBodyScale, maxBodyScale, Mathf.InverseLerp(10f, 500f, m2));
        body1.localScale = Vector3.one * s1;
        body2.localScale = Vector3.one * s2;

        float sep = Mathf.Lerp(minSeparation, maxSeparation, Mathf.InverseLerp(1f, 20f, lab.D));
        // The separation is split inversely to mass, so the centre stays at the mass-weighted
        // midpoint; m1 100, m2 300 and sep 5 give r1 3.75 and r2 1.25.
        float r1 = sep * m2 / (m1 + m2);   
        float r2 = sep * m1 / (m1 + m2);   

        Vector3 ctr = transform.position;
        Vector3 p1 = ctr + new Vector3(Mathf.Cos(orbitAngle + Mathf.PI), Mathf.Sin(orbitAngle + Mathf.PI), 0) * r1;
        Vector3 p2 = ctr + new Vector3(Mathf.Cos(orbitAngle), Mathf.Sin(orbitAngle), 0) * r2;
        body1.position = p1;
        body2.position = p2;


        float f = (float)lab.ForceF;
        // Length grows linearly with force up to maxArrowLen, plus a 0.25 minimum; a force of 1e-8
        // gives 0.45 + 0.25 = 0.7.
        float len = Mathf.Min(maxArrowLen, f / 1e-8f * 0.45f) + 0.25f;

        Vector3 dir = (p2 - p1).normalized;
        DrawArrow(forceArrow1, p1 + dir * (s1 * 0.55f), dir, len);
        DrawArrow(forceArrow2, p2 - dir * (s2 * 0.55f), -dir, len);
    }

    void DrawArrow(LineRenderer lr, Vector3 from, Vector3 dir, float len)
    {
        if (!lr) return;
        Vector3 tip = from + dir * len;
        // The cross product with forward gives a perpendicular in the XY plane for the 0.12 head
        // half-width; points 2 and 4 are barbs 0.22 back from the tip.
        Vector3 s = Vector3.Cross(dir, Vector3.forward) * 0.12f;
        lr.positionCount = 5;
        lr.SetPosition(0, from);
        lr.SetPosition(1, tip);
        lr.SetPosition(2, tip - dir * 0.22f + s);
        lr.SetPosition(3, tip);
        lr.SetPosition(4, tip - dir * 0.22f - s);
    }
}
