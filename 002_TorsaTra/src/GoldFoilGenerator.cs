/*
 * Builds a cols by rows grid of nucleus prefabs centred on this object's origin by offsetting each
 * axis by half its width, so 10 columns at 0.8 spacing run x from -3.6 to 3.6.
 */
using UnityEngine;

public class GoldFoilGenerator : MonoBehaviour
{
    public GameObject nucleusPrefab;

    public int rows = 6;
    public int cols = 10;
    public float spacing = 0.8f;

    void Start()
    {
        for (int x = 0; x < cols; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                Vector3 pos = new Vector3(
                    x * spacing - (cols - 1) * spacing * 0.5f,
                    y * spacing - (rows - 1) * spacing * 0.5f,
                    0f
                );

                var obj = Instantiate(nucleusPrefab, transform);
                obj.transform.localPosition = pos;

            }
        }
    }
}
