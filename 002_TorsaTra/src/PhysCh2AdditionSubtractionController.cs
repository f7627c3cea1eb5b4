/*
 * Switches the scene between a 2D orthographic view and a 3D perspective view by toggling paired
 * camera and graph objects. It also returns definition names by index from an inspector list. On
 * enable it starts in 2D and clears the line renderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysCh2AdditionSubtractionController : MonoBehaviour
{
    public Color definitionButtonActiveColor = Color.white;
    public Color definitionButtonInactiveColor;
    public List<string> vectorDefinitions;

    public GameObject camera2D;
    public GameObject camera3D;
    public GameObject graph2D;
    public GameObject graph3D;
    private Camera mainCamera;

    public GameObject physicsVectorPrefab;

    public Material physicsVector1Material;
    public Material physicsVector2Material;
    public Material physicsVector3Material;

    public LineRenderer lineRenderer;

    private void OnEnable()
    {
        // The camera must be cached before Enable2DGraph runs, because that method writes to it.
        mainCamera = Camera.main;
        Enable2DGraph();

        lineRenderer = GetComponent<LineRenderer>();
        // Setting the count to zero removes any points the line was drawing.
        lineRenderer.positionCount = 0;
    }

    public string GetDefinition(int index)
    {
        // An index outside the list makes the indexer throw ArgumentOutOfRangeException.
        return vectorDefinitions[index];
    }

    public void Enable2DGraph()
    {
        mainCamera.orthographic = true;
        camera3D.SetActive(false);
        camera2D.SetActive(true);

        graph3D.SetActive(false);
        graph2D.SetActive(true);
    }

    public void Enable3DGraph()
    {
        // Perspective projection for 3D. The matching 2D case uses orthographic projection.
        mainCamera.orthographic = false;
        camera2D.SetActive(false);
        camera3D.SetActive(true);

        graph2D.SetActive(false);
        graph3D.SetActive(true);
    }

    //Restore default values
    public void Reset()
    {
        Enable2DGraph();
    }
}
