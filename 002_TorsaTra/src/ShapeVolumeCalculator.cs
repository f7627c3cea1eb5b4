/*
 * Computes volume and density for a rectangular block, cylinder or sphere and scales the matching
 * 3D model. SetShape activates one model and re-runs UpdateDimensions with the stored dimensions,
 * whose three arguments mean different things for each shape. Density then follows from the stored
 * mass and the new volume.
 */
using UnityEngine;

public class ShapeVolumeCalculator : MonoBehaviour
{
    [Header("3D Models")]
    public Transform blockModel;
    public Transform cylinderModel;
    public Transform sphereModel;
   
    private float length = 1f, width = 1f, height = 1f, radius = 1f;


    [Header("Current State")]
    public Shape currentShape;
    public float currentVolume;
    public float currentMass = 10f; // kg
    public float currentDensity;

    public enum Shape
    {
        RectangularBlock,
        Cylinder,
        Sphere
    }

    public void SetShape(int shapeIndex)
    {
        // The int is cast straight to the enum: 0 block, 1 cylinder, 2 sphere.
        currentShape = (Shape)shapeIndex;

        // Enable/Disable models based on selection
        blockModel.gameObject.SetActive(currentShape == Shape.RectangularBlock);
        cylinderModel.gameObject.SetActive(currentShape == Shape.Cylinder);
        sphereModel.gameObject.SetActive(currentShape == Shape.Sphere);

        // Recalculate based on new shape structure
        if (currentShape == Shape.RectangularBlock) UpdateDimensions(length, width, height, currentMass);
        else if (currentShape == Shape.Cylinder) UpdateDimensions(radius, height, 0f, currentMass);
        else UpdateDimensions(radius, 0f, 0f, currentMass);
    }

    // This is called by the Sliders
    public void UpdateDimensions(float dim1, float dim2, float dim3, float mass)
    {
        currentMass = mass;

        switch (currentShape)
        {
            case Shape.RectangularBlock:
                // dim1=Length, dim2=Width, dim3=Height
                length = dim1; width = dim2; height = dim3;
                // Height goes on the y axis and width on z.
                blockModel.localScale = new Vector3(length, height, width); // Unity uses x, y, z
                currentVolume = length * width * height;
                break;

            // Example: radius 1 and height 1 give a volume of about 3.142 and a scale of (2, 0.5,
            // 2).
            case Shape.Cylinder:
                // dim1=Radius, dim2=Height
                radius = dim1; height = dim2;
                // Cylinder scale: Diameter = x*2, Height = y*2
                cylinderModel.localScale = new Vector3(radius * 2, height / 2, radius * 2);
                // Formula: πr²h
                currentVolume = Mathf.PI * Mathf.Pow(radius, 2) * height;
                break;

            case Shape.Sphere:
                // dim1=Radius
                radius = dim1;
                // Radius 1 gives a scale of 2 on each axis and a volume of about 4.189.
                sphereModel.localScale = new Vector3(radius * 2, radius * 2, radius * 2);
                // Formula: 4/3 πr³
                currentVolume = (4f / 3f) * Mathf.PI * Mathf.Pow(radius, 3);
                break;
        }

        CalculateDensity();
    }

    private void CalculateDensity()
    {
        // When the volume is 0 or less, density keeps its previous value; 10 kg in a 1×1×1 block
        // gives 10.
        if (currentVolume > 0)
        {
            currentDensity = currentMass / currentVolume;
        }
    }
}
