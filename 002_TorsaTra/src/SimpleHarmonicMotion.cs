/*
 * Drives a box back and forth between two edge triggers and shows spring energies. Before start,
 * each frame places the box and the ±amplitude markers, scales the box from its mass, hides the
 * markers for a near-zero amplitude and stores ½·k·x² at that spot as the fixed total energy.
 * After start, edge events from SimpleHarmoniBox push the box back, and each frame shows PE from
 * its x and KE as total minus PE. Setting reset returns to the setup state and clears the labels.
 */
using System;
using TMPro;
using UnityEngine;

public class SimpleHarmonicMotion : MonoBehaviour
{
    public GameObject box;
    public GameObject x0;
    public GameObject xMaxLeft;
    public GameObject xMaxRight;

    [Range(1,20)]
    public float boxMass = 1f;
    public float boxMaxScale = 3f;

    [Range(0,3)]
    public float amplitude = 3f;
    public float minMaxThreshold = 0.01f;


    [Range(20,100)]
    public float springConstant = 20f;

    [Range(0,0.1f)]
    public float animationSpeed = 10f;
    
    public bool start;

    private Rigidbody boxRb;

    public bool reset;

    public TextMeshProUGUI keText;
    public TextMeshProUGUI peText;
    public TextMeshProUGUI teText;

    private SimpleHarmoniBox simpleHarmoniBox;
    private float totalEnergy;
    
    
    private void Start()
    {
        boxRb = box.GetComponent<Rigidbody>();
        simpleHarmoniBox = box.GetComponent<SimpleHarmoniBox>();
        simpleHarmoniBox.OnHitTheEdge += OnHitTheEdge;
    }

    void OnHitTheEdge(string edge)
    {
        if (start)
        {
            if (edge == "RightEdge")
            {
                // The push points away from the touched edge, and its size is
                // amplitude·animationSpeed·k, independent of mass. Example: 3·0.1·20 = 6. Because
                // the event repeats while the box stays in the trigger, the force is added on each
                // such step.
                boxRb.AddForce(amplitude 
                                      * animationSpeed 
                                      * springConstant 
                                      * Vector3.left, ForceMode.Force);
            }else if (edge == "LeftEdge")
            {
                boxRb.AddForce(amplitude 
                                      * animationSpeed 
                                      * springConstant 
                                      * Vector3.right, ForceMode.Force);
            }
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        if (start)
        {
            UpdateResults();
        }

        if (!start)
        {
            UpdateBoxPosition();
            UpdateBoxMass();
            ShowHideXMaxMin();
            // Refreshed every frame while stopped, so the total matches the last amplitude set
            // before start.
            totalEnergy = GetPotentialEnergy();
        }

        if (reset)
        {
            reset = false;
            start = false;
            keText.text = "";
            peText.text = "";
            teText.text = "";
        }

        // Changing the amplitude during a run leaves the right marker behind and sets reset. The
        // next frame stops the run, and the setup branch moves the marker back in line.
        if (Mathf.Abs(amplitude - xMaxRight.transform.position.x) >= 0.02f)
        {
            reset = true;
        }
    }

    void UpdateResults()
    {
        float pe = GetPotentialEnergy();
        // KE comes from the energy balance, not from velocity. Example: k = 20 and a total taken
        // at x = 3 is 90; at x = 1 PE is 10, so KE shows 80.
        float ke = totalEnergy - pe;
        
        peText.text = $"{pe:F3}";
        keText.text = $"{ke:F3}";
        teText.text = $"{totalEnergy:F3}";
    }

    void ShowHideXMaxMin()
    {
        // Both markers hide when the right marker is within minMaxThreshold of x0 along x.
        if (Mathf.Abs(x0.transform.position.x - xMaxRight.transform.position.x) <= minMaxThreshold)
        {
            xMaxLeft.SetActive(false);
            xMaxRight.SetActive(false);
        }
        else
        {
            xMaxLeft.SetActive(true);
            xMaxRight.SetActive(true);
        }
    }
    

    private void UpdateBoxMass()
    {
        box.transform.localScale = Vector3.one * GetScale();
    }

    private float GetScale()
    {
        // Maps mass 1..20 linearly to scale 1..3. Example: mass 10.5 gives 1 + 9.5·2/19 = 2.
        return 1f + (boxMass - 1f) * 2f / 19f;
    }

    private void UpdateBoxPosition()
    {
        // The box starts at +amplitude, and the markers are mirrored about world x = 0.
        box.transform.position = new Vector3(amplitude, box.transform.position.y, box.transform.position.z);
        xMaxLeft.transform.position = new Vector3((-1) * amplitude, xMaxLeft.transform.position.y, xMaxLeft.transform.position.z);
        xMaxRight.transform.position = new Vector3(amplitude, xMaxRight.transform.position.y, xMaxRight.transform.position.z);
    }

    private float GetBoxVelocity()
    {
        float x = box.transform.position.x;
        return Mathf.Sqrt(springConstant / boxRb.mass * (x * x));
    }

    private float GetKineticEnergy()
    {
        float v = boxRb.linearVelocity.x;
        return 0.5f * boxMass * v * v;
    }

    private float GetPotentialEnergy()
    {
        float x = box.transform.position.x;
        // Uses world x, so equilibrium is taken to be x = 0.
        return 0.5f * springConstant * x * x;
    }
}
