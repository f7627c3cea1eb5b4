/*
 * Animates a double helix on two LineRenderers by recomputing every point each frame. Start sizes
 * the point arrays and both renderers' position counts from pointsCount. Point i sits at height i
 * × pitch and at angle currentRotationAngle plus i/pointsCount of a full turn, so each strand
 * spans exactly one turn. The second strand is half a turn ahead of the first.
 */
using UnityEngine;

public class DnaHelixGenerator : MonoBehaviour
{
    [Header("Helix Parameters")]
    [Tooltip("The number of points to generate for the helix. More points = smoother curve.")]
    [Range(50, 500)]
    public int pointsCount = 100;

    [Tooltip("The radius of the helix.")]
    [Range(0.1f, 5f)]
    public float radius = 1f;

    [Tooltip("The vertical distance between each coil of the helix.")]
    [Range(0.1f, 2f)]
    public float pitch = 0.5f;

    [Tooltip("The speed at which the helix rotates.")]
    [Range(10f, 200f)]
    public float rotationSpeed = 50f;

    public LineRenderer strand1;


    public LineRenderer strand2;


    private float currentRotationAngle = 0f;


    private Vector3[] points1;
    private Vector3[] points2;


    void Start()
    {
        points1 = new Vector3[pointsCount];
        points2 = new Vector3[pointsCount];

        strand1.positionCount = pointsCount;
        strand2.positionCount = pointsCount;
    }

    void Update()
    {
        // The accumulated angle goes to Cos and Sin as radians, so a rotationSpeed of 50 is about
        // 8 revolutions a second.
        currentRotationAngle += Time.deltaTime * rotationSpeed;

        for (int i = 0; i < pointsCount; i++)
        {
            float height = i * pitch;

            // Example: with 100 points, i = 25 sits a quarter turn (π/2) past the current angle,
            // at height 25 × pitch.
            float angle = currentRotationAngle + (i / (float)pointsCount) * Mathf.PI * 2f;
            float x1 = Mathf.Cos(angle) * radius;
            float z1 = Mathf.Sin(angle) * radius;
            points1[i] = new Vector3(x1, height, z1);

            // Adding π places the second strand on the opposite side of the same circle, negating
            // x and z.
            float angle2 = angle + Mathf.PI;
            float x2 = Mathf.Cos(angle2) * radius;
            float z2 = Mathf.Sin(angle2) * radius;
            points2[i] = new Vector3(x2, height, z2);
        }

        strand1.SetPositions(points1);
        strand2.SetPositions(points2);
    }
}
