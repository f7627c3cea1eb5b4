/*
 * Shows a photon for the wavelength chosen on a SpectrumBarController. Each change recomputes
 * frequency and energy and recolours the photon and the graph, while Update swings the photon
 * sideways and redraws a Gaussian curve whose height follows the energy. Awake sizes the graph,
 * OnEnable and OnDisable pair the event subscription, and Start applies the current wavelength
 * once.
 */
using UnityEngine;
using TMPro;


[RequireComponent(typeof(LineRenderer))]
public class PhotonEnergyView : MonoBehaviour
{
    public SpectrumBarController spectrum; 
    public Transform photon;               

    [Header("Gaussian Graph")]
    public LineRenderer energyGraph;       
    public float pathHalfWidth = 5f;       
    public float photonSpeed = 1f;
    public int graphPoints = 256;
    public float graphHalfWidth = 5f;
    public float sigma = 1f;               
    public float energyScale = 3f;         

    private LineRenderer mainLR;
    private double lambda, freq, energyJ, energyEV;

    void Awake()
    {
        mainLR = GetComponent<LineRenderer>();   
        // Without an assigned graph, the LineRenderer that this component requires is used.
        if (energyGraph == null) energyGraph = mainLR;
        energyGraph.positionCount = graphPoints;
    }

    void OnEnable()
    {
        if (spectrum != null)
            spectrum.OnWavelengthChanged += HandleLambda;
    }

    void OnDisable()
    {
        if (spectrum != null)
            spectrum.OnWavelengthChanged -= HandleLambda;
    }

    void Start()
    {
        if (spectrum != null)
            HandleLambda(spectrum.GetWavelength());   
    }

    private void HandleLambda(double lambdaMeters)
    {
        lambda = lambdaMeters;
        // The spectrum gives nanometres, so 1e9 turns c / λ into Hz; 450 nm gives 2.76 eV.
        freq = 299792458.0 / lambda * 1e9;
        energyJ = 6.62607015e-34 * freq;
        // Dividing by the elementary charge turns joules into electronvolts.
        energyEV = energyJ / 1.602176634e-19;
        
        Color c = ColorUtil.WavelengthToColor(lambda);

        if (photon != null)
        {
            var mr = photon.GetComponent<Renderer>();
            if (mr != null) mr.material.color = c;
        }
        
        energyGraph.startColor = energyGraph.endColor = c;
    }
    

    void Update()
    {
        if (photon != null)
        {
            // The photon oscillates on local x between -pathHalfWidth and +pathHalfWidth.
            float x = Mathf.Sin(Time.time * photonSpeed) * pathHalfWidth;
            photon.localPosition = new Vector3(x, 0, 0);
        }

        if (graphPoints < 4) return;

        // At 2.76 eV and energyScale 3, the peak is 8.28 at u = 0, falling to about 5.02 at u =
        // sigma.
        float maxH = (float)energyEV * energyScale;
        for (int i = 0; i < graphPoints; i++)
        {
            float u = Mathf.Lerp(-graphHalfWidth, graphHalfWidth, i / (graphPoints - 1f));
            float h = maxH * Mathf.Exp(-0.5f * (u * u) / (sigma * sigma));

            energyGraph.SetPosition(i, new Vector3(u, h, 0));
        }
    }

    public double CurrentFrequencyHz => freq;
    public double CurrentEnergyEV => energyEV;
    
}
