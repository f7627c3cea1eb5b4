/*
 * Draws the area under F(x) = 2x as vertical lines spaced by step from x = 0 to 8. Only lines
 * strictly between the left and right input positions are shown. The two FunctionInput components
 * report new bounds through OnInputChanged, and each report re-filters the lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkByVariableForceController : MonoBehaviour
{
    public Transform workAreaParent;
    
    public GameObject leftInput;
    public GameObject rightInput;
    
    public GameObject workRendererPrefab;

    private FunctionInput leftFunctionInput;
    private FunctionInput rightFunctionInput;
    
    public float step = 0.25f;

    private List<LineRenderer> workLines = new List<LineRenderer>();
    
    private float leftIndex;
    private float rightIndex = 8f;

    private IWorkByVariableForce workByVariableForceFunction;
    
    // Start is called before the first frame update
    void Start()
    {
        leftFunctionInput = leftInput.GetComponent<FunctionInput>();
        leftFunctionInput.OnInputChanged += UpdateLeftIndex;
        
        rightFunctionInput = rightInput.GetComponent<FunctionInput>();
        rightFunctionInput.OnInputChanged += UpdateRightIndex;
        
        workByVariableForceFunction = new TwoXFunction();

        // The bounds are read before any lines exist, so these calls loop over an empty list;
        // InitWorkArea applies the bounds afterwards.
        UpdateLeftIndex(leftInput.transform.position.x);
        UpdateRightIndex(rightInput.transform.position.x);
        
        InitWorkArea();
    }

    void UpdateLeftIndex(float index)
    {
        leftIndex = index;
        UpdateWorkArea();
    }
    
    void UpdateRightIndex(float index)
    {
        rightIndex = index;
    
        UpdateWorkArea();
    }

    void UpdateWorkArea()
    { 
        foreach (LineRenderer lr in workLines)
        {
            Vector3 pos = lr.GetPosition(0);
            
            // Both bounds are exclusive, so a line exactly at either bound is hidden.
            if (pos.x <= leftIndex || pos.x >= rightIndex)
            {
                lr.gameObject.SetActive(false);
            }
            else
            {
                lr.gameObject.SetActive(true);
            }
        }
    }
    
    void InitWorkArea()
    {
        float x = 0;
        
        // With step 0.25 this makes 33 lines, at x = 0, 0.25, …, 8. A step of zero or less never
        // ends the loop.
        while (x <= 8)
        {
            float y = workByVariableForceFunction.Function(x);
            GameObject go = Instantiate(workRendererPrefab);
            go.transform.parent = workAreaParent;
            LineRenderer lr = go.GetComponent<LineRenderer>();
            // Each line runs from the axis at (x, 0) up to (x, F(x)); UpdateWorkArea reads point
            // 0's x for its bound test.
            lr.SetPosition(0, new Vector3(x, 0, 0));
            lr.SetPosition(1, new Vector3(x, y, 0));
            workLines.Add(lr);
            x += step;
        }
        
        UpdateWorkArea();
    }
    
}
