using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns a 4x4 grid of gridObject from startPosition and records each spawn position.
/// </summary>
public class GridPositionMover : MonoBehaviour
{
    public Transform startPosition; // The start position of the grid in local space
    public GameObject gridObject; // The GameObject to instantiate in the grid

    public float xSpacing = 1.5f; // Spacing between objects in X
    public float ySpacing = 1.5f; // Spacing between objects in Y
    private readonly int gridSize = 4; // Grid size (4x4)

    [SerializeField] private List<Transform> mBubbleTransforms = new();
    private readonly List<Vector3> _bubblesPositions = new();

    private void Start()
    {
        // Call the method to create the grid
        CreateGrid();
    }

    // Method to create the grid
    private void CreateGrid()
    {
        // Loop through the grid and instantiate objects
        for (int x = 0; x < gridSize; x++)
        {
            // The local grid position is converted to world space through startPosition's
            // parent. Spacing 1.5 from (0,0,0) ends at (4.5,
            // 4.5, 0).
            for (int y = 0; y < gridSize; y++)
            {
                // Calculate the position based on X, Y coordinates and start position (local)
                Vector3 position = startPosition.localPosition + new Vector3(x * xSpacing, y * ySpacing, 0f);
                if (startPosition.parent != null)
                    position = startPosition.parent.TransformPoint(position);

                // Instantiate the GameObject at the calculated position (relative to this parent object)
                Instantiate(gridObject, position, Quaternion.identity);
                // Positions are added column by column, with x outermost, so entry x*4+y holds
                // cell (x, y).
                _bubblesPositions.Add(position);
            }
        }
    }
}
