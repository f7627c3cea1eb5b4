/*
 * Toggles a scene between a 2D view (orthographic main camera, 2D camera and graph active) and a
 * 3D view (perspective camera, 3D objects active), starting in 2D on every enable, and returns
 * definition text by index.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class PhysCh2VectorAlgebraController : MonoBehaviour
{
    public Color definitionButtonActiveColor = Color.white;
    public Color definitionButtonInactiveColor;
    public List<string> vectorDefinitions;
    public GameObject camera2D;
    public GameObject camera3D;
    public GameObject graph2D;
    public GameObject graph3D;
    Camera mainCamera;
    public GameObject physicsVectorPrefab;
    private void OnEnable()
    {
        mainCamera = Camera.main;
        Enable2DGraph();
    }

    public string GetDefinition(int index)
    {
        // The index must lie inside vectorDefinitions; List indexing throws
        // ArgumentOutOfRangeException otherwise.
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
        mainCamera.orthographic = false;
        camera2D.SetActive(false);
        camera3D.SetActive(true);

        graph2D.SetActive(false);
        graph3D.SetActive(true);
    }
    /// <summary>
    /// The Unity editor also calls a MonoBehaviour method named Reset when the component is added
    /// or reset.
    /// </summary>
    public void Reset()
    {
        Enable2DGraph();
    }

}
