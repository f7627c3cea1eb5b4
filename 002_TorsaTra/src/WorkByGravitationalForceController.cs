/*
 * Shows the work W = −G·M·m / r for the Earth and Moon masses each time the gravitation section
 * reports a new distance r.
 */
using TMPro;
using UnityEngine;

public class WorkByGravitationalForceController : MonoBehaviour
{
    public float G = 6.6743e-11f;
        
    public float earthMass = 5.9722e24f;
    
    public float moonMass = 7.3476e22f;

    public GravitationSectionController gravitationSectionController;
    private float r;

    public TextMeshProUGUI rText;
    public TextMeshProUGUI wText;
    
    // Start is called before the first frame update
    void Start()
    {
        gravitationSectionController.OnUpdateDistance += OnUpdateDistance;
    }

    void OnUpdateDistance(float d)
    {
        r = d;
        rText.text = $"r = {r:F2}";
        
        // The e2 format writes scientific notation with two decimals, because the values span many
        // orders of magnitude.
        wText.text = $"W = {GetWork():e2}";
    }
    
    object GetWork()
    {
        return (-G * earthMass * moonMass / r);
    }

}
