/*
 * Makes this object's material glow green in proportion to the intensity passed to
 * UpdateBrightness. At Start it fills objectsInPath from the children of a scene object named
 * TestObjects, but only when nothing was assigned.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class FluorescentScreen : MonoBehaviour
{
    public TestObjectXRay[] objectsInPath;

    private Material mat;
    private int emissionID;
    private Color baseEmissionColor = Color.green;

    void Awake()
    {
        var rend = GetComponent<Renderer>();
        // Reading material gives this renderer its own instance, so emission changes here don't
        // reach other objects.
        mat = rend.material;
        emissionID = Shader.PropertyToID("_EmissionColor");
        mat.EnableKeyword("_EMISSION");
    }

    void Start()
    {
        if (objectsInPath == null || objectsInPath.Length == 0)
        {
            GameObject testObjectsParent = GameObject.Find("TestObjects");
            if (testObjectsParent != null)
            {
                var found = testObjectsParent.GetComponentsInChildren<TestObjectXRay>();
                if (found != null && found.Length > 0)
                    objectsInPath = found;
            }
        }
    }

    public void UpdateBrightness(float intensity)
    {
        float visible = Mathf.Clamp01(intensity);
        float boost = 5f;          // try 4–8 depending on your scene
        // Intensity is clamped to 0–1 first; 0.5 gives green scaled by 2.5.
        Color emission = baseEmissionColor * (visible * boost);

        mat.SetColor(emissionID, emission);
        mat.EnableKeyword("_EMISSION");
    }
}
