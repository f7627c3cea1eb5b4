/*
 * Draws a line that visits this object's orbital children in Madelung filling order, adding one
 * point per interval and starting over after a pause. Each child is matched either by its trimmed,
 * lowercased name or by the text of a TextMesh under it. OnEnable rescans the children, applies
 * the line settings and starts the loop; OnDisable stops the loop and clears the line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MadelungElectronPath : MonoBehaviour
{
    [Header("Line Settings")]
    public float lineWidth = 0.05f;
    public Color lineColor = Color.yellow;
    public float drawSpeed = 0.5f;

    /// <summary>
    /// Entries are lowercase because they are compared against names and texts that have been
    /// lowercased.
    /// </summary>
    private readonly string[] madelungOrder = { "1s", "2s", "2p", "3s", "3p", "4s", "3d", "4p", "5s", "4d",
                        "5p", "6s", "4f", "5d", "6p", "7s", "5f", "6d", "7p" };

    private LineRenderer lineRenderer;
    private List<Transform> orbitalPoints = new List<Transform>();

    void Awake()
    {
        lineRenderer = gameObject.GetComponent<LineRenderer>();
        if (lineRenderer == null)
        {
            lineRenderer = gameObject.AddComponent<LineRenderer>();
        }

        // A new material is created each time Awake runs.
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        lineRenderer.useWorldSpace = true;
    }

    void OnEnable()
    {
        FindOrbitals();
        // Line settings are applied again on every enable, so inspector edits take effect on the
        // next re-enable.
        ConfigureLine();

        StartCoroutine(AnimatePathLoop());
    }

    void OnDisable()
    {
        StopAllCoroutines();
        if (lineRenderer != null) lineRenderer.positionCount = 0;
    }

    void ConfigureLine()
    {
        lineRenderer.widthMultiplier = lineWidth;
        lineRenderer.startColor = lineColor;
        lineRenderer.endColor = lineColor;
    }

    void FindOrbitals()
    {
        orbitalPoints.Clear();
        Dictionary<string, Transform> foundChildren = new Dictionary<string, Transform>();

        foreach (Transform child in transform)
        {
            string cleanName = child.name.Trim().ToLower();

            if (madelungOrder.Contains(cleanName))
            {
                // If two children resolve to the same orbital, the later one replaces the earlier
                // one.
                foundChildren[cleanName] = child;
            }
            else
            {
                var textComponent = child.GetComponentInChildren<TextMesh>();
                if (textComponent != null)
                {
                    string cleanText = textComponent.text.Trim().ToLower();
                    if (madelungOrder.Contains(cleanText))
                    {
                        foundChildren[cleanText] = child;
                    }
                }
            }
        }

        // The points follow the order of madelungOrder, not the order of the hierarchy; orbitals
        // without a matching child are skipped.
        foreach (string target in madelungOrder)
        {
            if (foundChildren.TryGetValue(target, out Transform orbitalObj))
            {
                orbitalPoints.Add(orbitalObj);
            }
        }

    }

    IEnumerator AnimatePathLoop()
    {
        while (true)
        {
            lineRenderer.positionCount = 0;

            for (int i = 0; i < orbitalPoints.Count; i++)
            {
                // The count is raised before SetPosition because index i has to be inside the
                // current position count.
                lineRenderer.positionCount++;
                lineRenderer.SetPosition(i, orbitalPoints[i].position);

                // drawSpeed is the delay in seconds between points, so larger values draw more
                // slowly.
                yield return new WaitForSeconds(drawSpeed);
            }

            yield return new WaitForSeconds(1f);
        }
    }
}
