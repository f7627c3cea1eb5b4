/*
 * Maps the pendulum object's height to a reduced g and shows g and the period T. Start must set
 * stepSize before Update's first UpdateResult uses it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class DeterminationOfGBySimplePendulum : MonoBehaviour
{
    public GameObject simplePendulum;
    public Vector3 pendulumInitPosition;
    public bool reset;
    public float maxHeight = 8;
    public float minHeight = -4.25f;
    public float g = 9.81f;
    public float currentG;
    public float heightDivider = 3;
    private float currentT;
    private float stepSize;
    public TextMeshProUGUI TText;
    public TextMeshProUGUI gText;


    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        ResetSimulation();
        stepSize = (maxHeight - minHeight) / heightDivider;
        currentG = g;
        currentT = GetT();
    }

    // Update is called once per frame
    void Update()
    {
        if (reset)
        {
            reset = false;
            ResetSimulation();
        }

        UpdateResult();
    }

    private void UpdateResult()
    {
        // Each full stepSize above minHeight lowers g by 0.01. With the defaults, stepSize is
        // 12.25/3 ≈ 4.08, so y = 0 gives step 1 and g = 9.80.
        int step = (int)(Mathf.Floor((simplePendulum.transform.position.y - minHeight) / stepSize));
        currentG = g - 0.01f * step;
        currentT = GetT();

        gText.text = $"(g) = {currentG:F2}";
        TText.text = $"(T) = {currentT:F4}";
    }

    private void ResetSimulation()
    {
        simplePendulum.transform.position = pendulumInitPosition;
    }

    private float GetT()
    {
        // Period of a pendulum of unit length, 2π/√g; g = 9.81 gives about 2.006.
        return 2.0f * Mathf.PI / Mathf.Sqrt(currentG);
    }
}
