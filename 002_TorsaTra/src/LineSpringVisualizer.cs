/*
 * Draws zig-zag springs as LineRenderers that stand on the horizontal line at groundY and reach up
 * to the wave. Start creates one child line for each springEveryNPoints wave points. Update
 * rebuilds every spring each frame from amplitude·sin((x + time·speed)·frequency), using the
 * wave's fields, so the spring tops follow the moving surface.
 */
using UnityEngine;

public class LineSpringVisualizer : MonoBehaviour
{
    public TransverseWaveEdge wave;
    public Material springLineMaterial;

    public float groundY = -3f;
    public int springEveryNPoints = 5;
    public int zigZagSegments = 12;
    public float springWidth = 0.2f;

    private LineRenderer[] springLines;

    void Start()
    {
        // Integer division drops any remainder. For example, pointCount 50 or 52 with N = 5 both
        // give 10 springs.
        int totalSprings = wave.pointCount / springEveryNPoints;
        springLines = new LineRenderer[totalSprings];

        for (int i = 0; i < totalSprings; i++)
        {
            GameObject go = new GameObject("ZigZagSpring_" + i);
            go.transform.parent = this.transform;
            LineRenderer lr = go.AddComponent<LineRenderer>();

            lr.material = springLineMaterial;
            lr.startWidth = 0.03f;
            lr.endWidth = 0.03f;
            lr.positionCount = zigZagSegments;
            lr.useWorldSpace = true;

            springLines[i] = lr;
        }
    }

    void Update()
    {
        for (int i = 0; i < springLines.Length; i++)
        {
            // Spring i sits at wave point i·N, with points spaced waveLength/(pointCount−1). For
            // example, waveLength 10 and pointCount 51 give a spacing of 0.2, so spring 3 sits at
            // x = 3·5·0.2 = 3.
            float x = i * springEveryNPoints * (wave.waveLength / (wave.pointCount - 1));
            float waveHeight = wave.amplitude *
                Mathf.Sin((x + Time.time * wave.speed) * wave.frequency);

            Vector3 start = new Vector3(x, groundY, 0f);
            Vector3 end = new Vector3(x, waveHeight, 0f);
            Vector3 dir = (end - start).normalized;

            float distance = Vector3.Distance(start, end);

            // Crossing the view axis with the spring direction gives a sideways vector in the xy
            // plane, along x for a vertical spring.
            Vector3 perpendicularDir = Vector3.Cross(Vector3.forward, dir); // perpendicular to spring

            LineRenderer lr = springLines[i];
            lr.positionCount = zigZagSegments;

            for (int j = 0; j < zigZagSegments; j++)
            {
                // t runs from 0 at the ground to 1 at the wave surface.
                float t = (float)j / (zigZagSegments - 1);
                Vector3 basePos = Vector3.Lerp(start, end, t);

                // Alternate up and down perpendicular displacement
                float offset = ((j % 2 == 0) ? -1 : 1) * springWidth;
                // The factor 1−|2t−1| is 0 at both ends and 1 at the middle, so the spring's ends
                // stay on the ground and on the wave while the middle swings widest.
                Vector3 zigOffset = perpendicularDir * offset * (1f - Mathf.Abs(t * 2 - 1)); // taper at ends

                lr.SetPosition(j, basePos + zigOffset);
            }
        }
    }
}
