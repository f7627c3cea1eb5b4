/*
 * Animates the building of a DNA double helix in one coroutine. A forward pass over the base pairs
 * places a nucleotide with a random base on strand A, extends strand A's line and grows a
 * connector from it to the helix axis. A reverse pass then places the complementary nucleotide on
 * strand B, extends strand B's line and grows the same connector on to strand B. The passes share
 * state by index: the reverse pass reads connectors[i] and strandAMaterials[i], which the forward
 * pass fills in order from 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class DNAReplication : MonoBehaviour
{
    [Header("DNA Settings")]
    public int basePairs = 20;
    public float helixRadius = 0.5f;
    public float helixPitch = 0.3f;
    public float buildDelay = 0.05f;
    public float connectorGrowTime = 0.2f;

    [Header("Prefabs & Materials")]
    public GameObject nucleotidePrefab;
    public Material baseA, baseT, baseC, baseG;
    public Material connectorMat;

    // Track strands
    private List<Vector3> pointsA = new List<Vector3>();
    private List<Vector3> pointsB = new List<Vector3>();
    private List<Material> strandAMaterials = new List<Material>();
    private LineRenderer strandALine, strandBLine;
    /// <summary>
    /// Each entry holds a connector line with both strand positions; only the line is read back
    /// later.
    /// </summary>
    private List<(LineRenderer, Vector3, Vector3)> connectors = new();

    void Start()
    {
        // Each strand is its own child LineRenderer on a new GameObject, and the coroutine appends
        // points to it as the build proceeds.
        strandALine = new GameObject("StrandA").AddComponent<LineRenderer>();
        strandBLine = new GameObject("StrandB").AddComponent<LineRenderer>();
        strandALine.transform.parent = transform;
        strandBLine.transform.parent = transform;

        SetupLineRenderer(strandALine, Color.white, 0.05f);
        SetupLineRenderer(strandBLine, Color.white, 0.05f);

        StartCoroutine(BuildHelix());
    }

    /// <summary>
    /// Gives the line a new material with the Sprites/Default shader, which draws the start and end
    /// colors; positionCount 0 keeps the line empty until points are added.
    /// </summary>
    void SetupLineRenderer(LineRenderer lr, Color col, float width)
    {
        lr.useWorldSpace = false;
        lr.startWidth = width;
        lr.endWidth = width;
        lr.material = new Material(Shader.Find("Sprites/Default"));
        lr.startColor = col;
        lr.endColor = col;
        lr.positionCount = 0;
    }

    IEnumerator BuildHelix()
    {
        // 36° per pair, so ten pairs make one full turn, and each pair rises by helixPitch. Strand
        // B sits at theta + π, on the opposite side, so every pair's midpoint is (0, y, 0) on the
        // helix axis. For i = 5 with radius 0.5 and pitch 0.3, A is at (-0.5, 1.5, 0) and B at
        // (0.5, 1.5, 0).
        float stepTheta = Mathf.PI / 5; // angle step
        float stepY = helixPitch;

        // Forward pass
        for (int i = 0; i < basePairs; i++)
        {
            float theta = i * stepTheta;
            float y = i * stepY;

            Vector3 posA = new Vector3(Mathf.Cos(theta) * helixRadius, y, Mathf.Sin(theta) * helixRadius);
            Vector3 posB = new Vector3(Mathf.Cos(theta + Mathf.PI) * helixRadius, y, Mathf.Sin(theta + Mathf.PI) * helixRadius);

            // Random base
            Material matA = null;
            // The int overload returns 0 to 3, picking one of the four base materials.
            int choice = Random.Range(0, 4);
            switch (choice)
            {
                case 0: matA = baseA; break;
                case 1: matA = baseT; break;
                case 2: matA = baseC; break;
                case 3: matA = baseG; break;
            }

            // Spawn nucleotide for Strand A
            GameObject nA = Instantiate(nucleotidePrefab, transform);
            nA.transform.localPosition = posA;
            nA.transform.localScale = Vector3.one * 0.15f;
            nA.GetComponent<Renderer>().material = matA;
            // Stored by index so the reverse pass can choose the complement for pair i.
            strandAMaterials.Add(matA);

            // Strand A grow line
            pointsA.Add(posA);
            // The whole point list is resent each step, so the strand grows by one vertex per
            // pair.
            strandALine.positionCount = pointsA.Count;
            strandALine.SetPositions(pointsA.ToArray());

            // Create connector
            GameObject connObj = new GameObject("Connector_" + i);
            connObj.transform.parent = transform;
            LineRenderer connLine = connObj.AddComponent<LineRenderer>();
            SetupLineRenderer(connLine, Color.gray, 0.02f);
            connLine.positionCount = 2;

            Vector3 connStart = posA;
            Vector3 connEnd = (posA + posB) / 2f;

            // Both ends start at posA, so the connector is invisible until GrowConnector moves its
            // second end toward the axis.
            connLine.SetPosition(0, connStart);
            connLine.SetPosition(1, connStart);

            // Grow connector toward middle
            yield return StartCoroutine(GrowConnector(connLine, connStart, connEnd));
            // Added only after the growth finishes, which keeps connectors in index order for the
            // reverse pass.
            connectors.Add((connLine, posA, posB));

            yield return new WaitForSeconds(buildDelay);
        }

        // Reverse build for Strand B
        for (int i = basePairs - 1; i >= 0; i--)
        {
            float theta = i * stepTheta;
            float y = i * stepY;

            Vector3 posA = new Vector3(Mathf.Cos(theta) * helixRadius, y, Mathf.Sin(theta) * helixRadius);
            Vector3 posB = new Vector3(Mathf.Cos(theta + Mathf.PI) * helixRadius, y, Mathf.Sin(theta + Mathf.PI) * helixRadius);

            // Get corresponding connector
            LineRenderer connLine = connectors[i].Item1;

            // Complementary base to the paired Strand A nucleotide
            Material matB = null;
            // Materials are compared by reference: A pairs with T and C with G, and baseG or any
            // other material maps to baseC.
            Material pairedA = strandAMaterials[i];
            if (pairedA == baseA) { matB = baseT; }
            else if (pairedA == baseT) { matB = baseA; }
            else if (pairedA == baseC) { matB = baseG; }
            else { matB = baseC; }

            // Spawn nucleotide for Strand B
            GameObject nB = Instantiate(nucleotidePrefab, transform);
            nB.transform.localPosition = posB;
            nB.transform.localScale = Vector3.one * 0.15f;
            nB.GetComponent<Renderer>().material = matB;

            // Strand B grow line
            pointsB.Insert(0, posB);
            // Inserting at the front keeps strand B's points ordered from pair 0 upward, even
            // though they arrive from the top down.
            strandBLine.positionCount = pointsB.Count;
            strandBLine.SetPositions(pointsB.ToArray());

            // Grow connector in reverse
            Vector3 connStart = (posA + posB) / 2f;
            // GrowConnector only moves the second point, so the first stays on posA and the line
            // lengthens from the axis out to posB, spanning the whole pair.
            yield return StartCoroutine(GrowConnector(connLine, connStart, posB));

            yield return new WaitForSeconds(buildDelay);
        }
    }

    /// <summary>
    /// Advances t by deltaTime / connectorGrowTime each frame, so 0.2 s at 60 fps takes about 12
    /// frames. Lerp clamps t, and the final SetPosition pins the end exactly; with a zero
    /// connectorGrowTime, t becomes infinite on the first frame and the loop ends there.
    /// </summary>
    IEnumerator GrowConnector(LineRenderer conn, Vector3 start, Vector3 end)
    {
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / connectorGrowTime;
            Vector3 pos = Vector3.Lerp(start, end, t);
            conn.SetPosition(1, pos);
            yield return null;
        }
        conn.SetPosition(1, end);
    }
}
