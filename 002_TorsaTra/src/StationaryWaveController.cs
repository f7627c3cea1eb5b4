/*
 * Places node and antinode markers along a standing wave made from two waves of a
 * SuperPositionofWaves, and each frame lifts every marker to the summed height of both waves at
 * its x. OnEnable reverses wave B so the two waves run in opposite directions, and OnDisable
 * restores it. Start builds the markers from wave R's wavelength and the total length;
 * ReInitializeStandingWaveMarkers destroys and rebuilds them after those values change. Each
 * marker list has a parallel list of x positions, and Update pairs them by order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StationaryWaveController : MonoBehaviour
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [Space]
    public string stationaryWaveDefinition;
    public string antiNodeDefinition;
    public string nodeDefinition;
    public GameObject nodeMarkerPrefab;
    public GameObject antinodeMarkerPrefab;
    public float markerYOffset = -2f;
    public float markerXOffset;
    [SerializeField]
    private List<GameObject> nodeMarkers = new List<GameObject>();
    [SerializeField]
    private List<GameObject> antinodeMarkers = new List<GameObject>();
    [SerializeField] private Transform nodeHolder;
    private List<float> nodeXPositions = new List<float>();
    private List<float> antinodeXPositions = new List<float>();
    #region Functions
    public SuperPositionofWaves SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }

    private void OnEnable()
    {
        superPositionofWaves.SetWaveOppositeDirectionB(true); // Set wave B to opposite direction
    }
    private void OnDisable()
    {
        superPositionofWaves.SetWaveOppositeDirectionB(false); // Restore wave B direction
    }

    void Start()
    {
        InitializeStandingWaveMarkers();
    }

    /// <summary>
    /// Hides or shows all markers through their shared parent; their positions keep updating while
    /// hidden, since this component's Update does not check visibility.
    /// </summary>
    public void ShowHideNodeAntinode()
    {
        if (nodeHolder.gameObject.activeSelf)
        {
            nodeHolder.gameObject.SetActive(false);
        }
        else
        {
            nodeHolder.gameObject.SetActive(true);
        }
    }

    public void ReInitializeStandingWaveMarkers()
    {

        // Destroy existing markers
        for (int i = 0; i < nodeMarkers.Count; i++)
        {
            Destroy(nodeMarkers[i]);
        }
        for (int i = 0; i < antinodeMarkers.Count; i++)
        {
            Destroy(antinodeMarkers[i]);
        }
        // The x lists are cleared with the marker lists so the pairs in UpdateMarkerHeights stay
        // aligned after the rebuild.
        nodeMarkers.Clear();
        antinodeMarkers.Clear();
        nodeXPositions.Clear();
        antinodeXPositions.Clear();
        InitializeStandingWaveMarkers();
    }

    private void InitializeStandingWaveMarkers()
    {
        // Only wave R's wavelength sets the marker spacing; wave B's wavelength is read only when
        // heights are computed.
        float wavelengthR = superPositionofWaves.GetWavelengthR();

        // Place at each node
        int numNodes = Mathf.FloorToInt(superPositionofWaves.GetLength() / (wavelengthR / 2));
        // The antinode count uses the same half-wavelength division as the node count.
        int numAntinodes = Mathf.FloorToInt(superPositionofWaves.GetLength() / (wavelengthR / 2));

        // Nodes sit every half wavelength from x = 0 to the end inclusive, so there are numNodes +
        // 1 of them; length 10 and wavelength 4 give floor(10 / 2) = 5, so nodes land at 0, 2, 4,
        // 6, 8 and 10.
        for (int i = 0; i <= numNodes; i++)
        {
            float x = i * (wavelengthR / 2);
            // Spawned with markerYOffset but without markerXOffset; the x offset is applied the
            // first time UpdateMarkerHeights runs.
            GameObject node = Instantiate(nodeMarkerPrefab, new Vector3(x, markerYOffset), Quaternion.identity, nodeHolder);
            nodeMarkers.Add(node);
            nodeXPositions.Add(x);
        }

        //Place at each antinode
        for (int i = 0; i < numAntinodes; i++)
        {
            // Antinodes fall at odd quarter wavelengths, midway between nodes; with wavelength 4
            // they land at 1, 3, 5, 7 and 9.
            float x = (2 * i + 1) * (wavelengthR / 4);
            GameObject antinode = Instantiate(antinodeMarkerPrefab, new Vector3(x, markerYOffset), Quaternion.identity, nodeHolder);
            antinodeMarkers.Add(antinode);
            antinodeXPositions.Add(x);
        }

    }

    void UpdateMarkerHeights()
    {
        foreach (var (marker, x) in nodeMarkers.Zip(nodeXPositions, (m, x) => (m, x)))
        {
            // The phase is in cycles: x divided by the wavelength, plus the wave's time, or minus
            // it when that wave runs in the opposite direction. Multiplying by 2π below turns
            // cycles into radians.
            float posOnR = (x / superPositionofWaves.GetWavelengthR()) + (superPositionofWaves.waveR.oppositeDirection? -superPositionofWaves.timeR: superPositionofWaves.timeR);
            float posOnB = (x / superPositionofWaves.GetWavelengthB()) + (superPositionofWaves.waveB.oppositeDirection? -superPositionofWaves.timeB: superPositionofWaves.timeB);

            float anglePosOnR = (posOnR) * 2f * Mathf.PI;
            float anglePosOnB = (posOnB) * 2f * Mathf.PI;

            float yOfR = superPositionofWaves.waveR.amplitude * Mathf.Sin(anglePosOnR);
            float yOfB = superPositionofWaves.waveB.amplitude * Mathf.Sin(anglePosOnB);

            // With equal amplitude, wavelength and time on both waves, the sum is
            // 2·A·sin(2πx/λ)·cos(2π·t), which is 0 at every x = iλ/2, so node markers stay on the
            // baseline.
            float net = yOfR + yOfB;
            marker.transform.position = new Vector3(x + markerXOffset, net + markerYOffset);
        }

        // Uses the same height formula as the node loop, applied at the antinode positions.
        foreach (var (marker, x) in antinodeMarkers.Zip(antinodeXPositions, (m, x) => (m, x)))
        {
            float posOnR = (x / superPositionofWaves.GetWavelengthR()) + (superPositionofWaves.waveR.oppositeDirection ? -superPositionofWaves.timeR : superPositionofWaves.timeR);
            float posOnB = (x / superPositionofWaves.GetWavelengthB()) + (superPositionofWaves.waveB.oppositeDirection ? -superPositionofWaves.timeB : superPositionofWaves.timeB);

            float anglePosOnR = (posOnR) * 2f * Mathf.PI;
            float anglePosOnB = (posOnB) * 2f * Mathf.PI;

            float yOfR = superPositionofWaves.waveR.amplitude * Mathf.Sin(anglePosOnR);
            float yOfB = superPositionofWaves.waveB.amplitude * Mathf.Sin(anglePosOnB);

            float net = yOfR + yOfB;
            marker.transform.position = new Vector3(x+ markerXOffset, net + markerYOffset);
        }
    }

    void Update()
    {
        UpdateMarkerHeights();
    }
    #endregion

}
