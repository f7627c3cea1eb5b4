using UnityEngine;

public class PhotonScript : MonoBehaviour
{
    [Header("Physics Settings")]
    [Tooltip("Initial photon energy in keV")]
    public float initialEnergy = 100f;
    [Tooltip("Scattering angle in degrees")]
    public float scatteringAngle = 45f;
    
    [Header("Visual Settings")]
    [Tooltip("Movement speed multiplier")]
    public float speedMultiplier = 2f;
    [Tooltip("Color for high energy (blue)")]
    public Color highEnergyColor = Color.blue;
    [Tooltip("Color for low energy (red)")]
    public Color lowEnergyColor = Color.red;
    
    private float currentEnergy;
    private Vector3 direction;
    private Renderer photonRenderer;
    
    void Start()
    {
        currentEnergy = initialEnergy;
        direction = Vector3.right; // Initial direction
        photonRenderer = GetComponent<Renderer>();
        UpdateColor();
    }
    
    void Update()
    {
        // Move photon
        transform.position += direction * speedMultiplier * Time.deltaTime;
    }
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Electron"))
        {
            ComptonScatter(other);
        }
    }
    
    /// <summary>
    /// Compton formula E' = E / (1 + (E/511)(1 − cosθ)): 100 keV at 45° gives about 94.6 keV.
    /// </summary>
    private void ComptonScatter(Collider electronCollider)
    {
        // Convert angle to radians
        float theta = scatteringAngle * Mathf.Deg2Rad;
        
        // Electron rest mass energy
        float electronRestEnergy = 511f; // keV
        
        // Ratio of photon energy to electron rest energy
        float lambdaInitial = initialEnergy / electronRestEnergy;
        
        // Scattered photon energy
        float lambdaScatter = initialEnergy / (1 + lambdaInitial * (1 - Mathf.Cos(theta)));
        
        // Update current energy
        currentEnergy = lambdaScatter;
        
        // Update direction
        direction = new Vector3(Mathf.Cos(theta), 0, Mathf.Sin(theta));
        
        // Update color
        UpdateColor();
        
        // Transfer energy to electron
        ElectronScript electron = electronCollider.GetComponent<ElectronScript>();
        if (electron != null)
        {
            // Passes radians; Recoil expects keV energies and radians.
            electron.Recoil(initialEnergy, lambdaScatter, theta);
        }
    }
    
    private void UpdateColor()
    {
        // Interpolate between low and high energy colors based on current energy
        float energyRatio = currentEnergy / initialEnergy;
        photonRenderer.material.color = Color.Lerp(lowEnergyColor, highEnergyColor, energyRatio);
    }
}
