/*
 * The buttons step a zoom factor, and every change divides the camera's starting orthographic size
 * by it, so a factor of 2 halves the visible height. Start must run first. It finds the camera,
 * caches its starting size and creates the object that holds the labels. Helpers draw a debug grid
 * and axes with Debug.DrawLine, and build TextMeshPro labels along both axes, stored by integer
 * position. Another helper rewrites those labels as position divided by the zoom factor.
 */
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InfiniteZoomGrids : MonoBehaviour
{
    [Header("UI References")]
    public Button zoomInButton;
    public Button zoomOutButton;
    public Button resetButton;
    /// <summary>
    /// Start replaces this value with the first active CinemachineCamera it finds.
    /// </summary>
    [SerializeField] private CinemachineCamera virtualCamera;

    [Header("Grid Settings")]
    public float minZoom = 0.5f;
    public float maxZoom = 2.0f;
    /// <summary>
    /// Values above 1 zoom in and values below 1 zoom out; ResetZoom sets it back to 1.
    /// </summary>
    public float currentZoom = 1.0f;
    public float zoomStep = 0.1f;
    public int gridSize = 10;
    public float gridSpacing = 1f;
    public float axisThickness = 2f;
    public float markingThickness = 1f;
    
    [Header("Visual Settings")]
    public Color gridColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);
    public Color axisColor = Color.black;
    public Color textColor = Color.black;
    public float fontSize = 0.3f;
    
    /// <summary>
    /// Keyed by integer grid position and rewritten by key in UpdateAxisValues.
    /// </summary>
    private Dictionary<int, TextMeshPro> xAxisLabels = new Dictionary<int, TextMeshPro>();
    private Dictionary<int, TextMeshPro> yAxisLabels = new Dictionary<int, TextMeshPro>();
    private GameObject axisLabelsParent;
    /// <summary>
    /// Zero until Start finds a camera; UpdateCameraZoom divides it by currentZoom.
    /// </summary>
    private float initialOrthoSize;
    
    void Start()
    {
        // The starting size is cached only when a camera is found.
        virtualCamera = FindObjectOfType<CinemachineCamera>();
        if (virtualCamera != null)
        {
            initialOrthoSize = virtualCamera.Lens.OrthographicSize;
        }
        
        zoomInButton.onClick.AddListener(() => ZoomIn());
        zoomOutButton.onClick.AddListener(ZoomOut);
        resetButton.onClick.AddListener(ResetZoom);
        
        // Labels are parented under this object, which is a child of this transform, so they move
        // with it.
        axisLabelsParent = new GameObject("AxisLabels");
        axisLabelsParent.transform.SetParent(transform);
    }
    
    void Update()
    {
    }
    
    private void DrawGrid()
    {
        // Draw axes
        Debug.DrawLine(new Vector3(-gridSize, 0, 0), 
                      new Vector3(gridSize, 0, 0), 
                      axisColor);
                      
        Debug.DrawLine(new Vector3(0, -gridSize, 0), 
                      new Vector3(0, gridSize, 0), 
                      axisColor);
        
        // Draw grid lines
        float scaledSpacing = gridSpacing;
        // With gridSize 10 and spacing 1, x and y each take 21 values. Each inner pass draws the
        // vertical line at x and the horizontal line at y, skipping 0 where the axes are.
        for (float x = -gridSize; x <= gridSize; x += scaledSpacing)
        {
            for (float y = -gridSize; y <= gridSize; y += scaledSpacing)
            {
                // Vertical lines
                if (x != 0)
                {
                    Debug.DrawLine(new Vector3(x, -gridSize, 0), 
                                 new Vector3(x, gridSize, 0), 
                                 gridColor);
                }
                
                // Horizontal lines
                if (y != 0)
                {
                    Debug.DrawLine(new Vector3(-gridSize, y, 0), 
                                 new Vector3(gridSize, y, 0), 
                                 gridColor);
                }
            }
        }
    }
    
    private void CreateAxisLabels()
    {
        // Create labels for X and Y axes
        for (int i = -gridSize; i <= gridSize; i++)
        {
            // The origin gets no label, which gives 20 labels per axis when gridSize is 10.
            if (i != 0)
            {
                // X-axis labels
                TextMeshPro xLabel = CreateLabel($"{i}", new Vector3(i, -0.3f, 0), 
                                    axisLabelsParent.transform, false);
                // The indexer replaces an entry with a repeated key instead of throwing, as Add
                // would.
                xAxisLabels[i] = xLabel;
                
                // Y-axis labels
                TextMeshPro yLabel = CreateLabel($"{i}", new Vector3(-0.3f, i, 0), 
                                    axisLabelsParent.transform, false);
                yAxisLabels[i] = yLabel;
            }
        }
    }
    
    private TextMeshPro CreateLabel(string text, Vector3 position, Transform parent, bool isOrigin = false)
    {
        GameObject labelObj = new GameObject($"Label_{text}");
        labelObj.transform.SetParent(parent);
        labelObj.transform.localPosition = position;
        
        TextMeshPro textMesh = labelObj.AddComponent<TextMeshPro>();
        textMesh.text = text;
        textMesh.fontSize = fontSize;
        textMesh.color = textColor;
        textMesh.alignment = TextAlignmentOptions.Center;
        
        // Set label size
        textMesh.rectTransform.sizeDelta = new Vector2(1, 1);
        
        // Labels left of the origin are right-aligned. This covers every Y label, since x is -0.3,
        // and the negative X labels.
        if (!isOrigin && position.x < 0)
        {
            textMesh.alignment = TextAlignmentOptions.Right;
        }
        
        return textMesh;
    }
    
    private void UpdateAxisValues()
    {
        // Update X-axis labels
        foreach (var kvp in xAxisLabels)
        {
            int position = kvp.Key;
            TextMeshPro label = kvp.Value;
            // At zoom 2, the label at position 3 reads 1.5; F1 keeps one decimal.
            float value = position / currentZoom;
            label.text = $"{value:F1}";
        }
        
        // Update Y-axis labels
        foreach (var kvp in yAxisLabels)
        {
            int position = kvp.Key;
            TextMeshPro label = kvp.Value;
            float value = position / currentZoom;
            label.text = $"{value:F1}";
        }
    }

    public void ZoomIn()
    {
        // The limit is checked before the step, so currentZoom can end up to one step past
        // maxZoom.
        if (currentZoom < maxZoom)
        {
            currentZoom += zoomStep;
            UpdateCameraZoom();
        }
    }
    
    public void ZoomOut()
    {
        // As in ZoomIn, the value can fall up to one step below minZoom.
        if (currentZoom > minZoom)
        {
            currentZoom -= zoomStep;
            UpdateCameraZoom();
        }
    }
    
    public void ResetZoom()
    {
        currentZoom = 1.0f;
        UpdateCameraZoom();
    }

    private void UpdateCameraZoom()
    {
        // The size is inversely proportional to zoom: a starting size of 5 at zoom 2 gives 2.5.
        virtualCamera.Lens.OrthographicSize = initialOrthoSize / currentZoom;
    }
}
