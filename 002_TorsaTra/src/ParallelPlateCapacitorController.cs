/*
 * Drives an interactive parallel-plate capacitor model. Public setters move and resize the two
 * plates, flip a switch cable between its start and a connector, and write the resistor and
 * voltage labels. A fixed pool of arrows is made once in Start. Each time charging begins, the
 * pool is laid out as a square grid on the mid-plane between the plates. Charging shows arrows
 * from the centre outward, with the count set by stored energy and the pace by the time constant;
 * discharging hides them outermost first, and two flags with StopAllCoroutines keep one routine
 * running at a time.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class ParallelPlateCapacitorController : MonoBehaviour
{
    /// <summary>
    /// Indexes 0 and 1 are read everywhere; plate 0's orientation and local scale also define the
    /// arrow grid.
    /// </summary>
    [SerializeField] private Transform[] surfaces;
    /// <summary>
    /// World position captured in Start and restored when the switch turns off.
    /// </summary>
    private Vector3 switchOriPosition;

    [Header("Object References")]
    [SerializeField] private Transform switchCable;
    [SerializeField] private Transform switchCableConnector;
    [SerializeField] private TextMeshPro resistorText;
    [SerializeField] private TextMeshPro voltageText;
    /// <summary>
    /// SetSwitchOnOff reads this before flipping it, so the inspector value decides what the first
    /// call does.
    /// </summary>
    [SerializeField] private bool isSwitchOn;
    /// <summary>
    /// Needs at least two entries, since indexes 0 and 1 are handed to every arrow's controller.
    /// </summary>
    [SerializeField] private Material[] arrowMaterials;
    [SerializeField] private GameObject arrowPrefab;

    /// <summary>
    /// True only while ChargeRoutine runs; isCharged is set when it completes and cleared as soon
    /// as a discharge starts.
    /// </summary>
    private bool isCharging = false;
    private bool isCharged = false;

    [SerializeField] private int maxArrows = 100;
    [Header("Animation Settings")]
    [SerializeField] private float minAnimationTime = 1f;
    /// <summary>
    /// Converts the physical time constant to animation seconds: duration is 5τ times this, floored
    /// at minAnimationTime.
    /// </summary>
    [SerializeField] private float visualScaleFactor = 1000000f;

    private List<GameObject> arrowPool = new List<GameObject>();
    private float plateDistance;
    private Vector3 plateDir;
    private Vector3 plateCenter;

    /// <summary>
    /// Pairs a pooled arrow with its distance from the plate centre, the sort key for charge and
    /// discharge order.
    /// </summary>
    private struct ArrowData
    {
        public GameObject arrow;
        public float distanceFromCenter;
    }
    private List<ArrowData> arrowGridData = new List<ArrowData>();

    private void Start()
    {
        switchOriPosition = switchCable.position;
        InitializePool();
    }

    /// <summary>
    /// When on, the cable returns to its saved position; when off, it snaps to the connector;
    /// returns the new state.
    /// </summary>
    public bool SetSwitchOnOff()
    {
        switchCable.position = isSwitchOn ? switchOriPosition : switchCableConnector.position;
        isSwitchOn = !isSwitchOn;
        return isSwitchOn;
    }

    /// <summary>
    /// Maps disVal 0.5–1 (clamped) to plate heights ±0.03 to ±0.15 in world y, keeping x and z;
    /// e.g. 0.75 gives t 0.5 and plates at +0.09 and −0.09, and anything under 0.5 gives the
    /// smallest gap.
    /// </summary>
    public void SetPlateDistance(float disVal)
    {
        Vector3 pos_A = new Vector3(
            surfaces[0].position.x,
            Mathf.Lerp(0.03f, 0.15f, Mathf.InverseLerp(0.5f, 1, disVal)),
            surfaces[0].position.z);
        Vector3 pos_B = new Vector3(
            surfaces[1].position.x,
            Mathf.Lerp(-0.03f, -0.15f, Mathf.InverseLerp(0.5f, 1, disVal)),
            surfaces[1].position.z);
        surfaces[0].position = pos_A;
        surfaces[1].position = pos_B;
    }

    /// <summary>
    /// Maps 1–5 m² (clamped) to a local y/z scale of 0.2–0.8 on both plates, leaving x; e.g. 3
    /// gives 0.5.
    /// </summary>
    public void SetSurfaceScale(float surfaceScaleInMeterSquire)
    {
        float scale = Mathf.Lerp(0.2f, 0.8f, Mathf.InverseLerp(1, 5, surfaceScaleInMeterSquire));
        foreach (var surface in surfaces)
        {
            surface.localScale = new Vector3(surface.localScale.x, scale, scale);
        }
    }

    public void SetResistor(float r)
    {
        resistorText.text = $"Resistor: {r:0.0} Ω";
    }

    public void SetVoltage(float v)
    {
        voltageText.text = $"Voltage: {v:0.0} V";
    }

    private void InitializePool()
    {
        for (int i = 0; i < maxArrows; i++)
        {
            GameObject arrow = Instantiate(arrowPrefab, transform);
            arrow.GetComponent<ArrowController>().SetMaterials(arrowMaterials[0], arrowMaterials[1]);
            arrow.SetActive(false);
            arrowPool.Add(arrow);
        }
    }

    [ContextMenu("Charge")]
    public void Charging() { Charge(500f, 1e-9f); }
    public void Charge(float storedEnergy, float timeConstant)
    {
        // A second Charge while charging is ignored; during a discharge, StopAllCoroutines ends it
        // and the grid rebuild hides every arrow before refilling.
        if (isCharging) return;
        StopAllCoroutines();
        StartCoroutine(ChargeRoutine(storedEnergy, timeConstant));
    }

    public void Discharge(float timeConstant)
    {
        // isCharged is false throughout charging, so a discharge can never cut into a charge.
        if (!isCharged) return;
        StopAllCoroutines();
        StartCoroutine(DischargeRoutine(timeConstant));
    }

    private IEnumerator ChargeRoutine(float storedEnergy, float timeConstant)
    {
        isCharging = true;
        isCharged = false;

        // Rebuilds at the current plate geometry, so plate moves between charges are picked up.
        GenerateArrowGrid();

        // Energy determines how many arrows appear (up to a threshold)
        float energyPercent = Mathf.Clamp01(storedEnergy / 1100f);

        // Higher τ → slower charge
        int activeCount = Mathf.Min(arrowGridData.Count, Mathf.Max(5, Mathf.RoundToInt(maxArrows * energyPercent)));
        // Via Charging(): 500/1100 ≈ 0.455 of 100 arrows rounds to 45 shown; 5·1e-9·1e6 = 0.005 s
        // is under the 1 s floor, so arrows appear about 0.022 s apart.
        float duration = Mathf.Max(minAnimationTime, 5*timeConstant * visualScaleFactor);

        // activeCount is capped at the grid size, which can be smaller than maxArrows when
        // maxArrows is not a square number (e.g. 110 gives a 10×10 grid).
        float delay = duration / activeCount;
        for (int i = 0; i < activeCount; i++)
        {
            arrowGridData[i].arrow.SetActive(true);
            yield return new WaitForSeconds(delay);
        }

        isCharging = false;
        isCharged = true;
    }

    private IEnumerator DischargeRoutine(float timeConstant)
    {
        // Similar scaling: higher τ → slower discharge
        float duration = Mathf.Max(minAnimationTime, 5*timeConstant * visualScaleFactor);

        // Cleared up front so repeated Discharge calls during this routine return early.
        isCharged = false;

        // Get active arrows and sort so that outer-most arrows are removed first
        List<ArrowData> activeArrows = arrowGridData.FindAll(a => a.arrow.activeSelf);
        activeArrows.Sort((a, b) => b.distanceFromCenter.CompareTo(a.distanceFromCenter));

        int activeCount = activeArrows.Count;
        // Max avoids dividing by zero when nothing is shown; the loop then does nothing.
        float stepDelay = duration / Mathf.Max(activeCount, 1);

        for (int i = 0; i < activeCount; i++)
        {
            var arrow = activeArrows[i].arrow;
            // Skips arrows destroyed while the routine was waiting.
            if (arrow == null) continue;
            arrow.SetActive(false);
            yield return new WaitForSeconds(stepDelay);
        }
    }

    private void GenerateArrowGrid()
    {
        // Refills the pool if it is empty, e.g. when this runs before Start.
        if (arrowPool.Count == 0)
        {
            InitializePool();
        }

        arrowGridData.Clear();

        // Plate geometry
        Vector3 p1 = surfaces[0].position;
        Vector3 p2 = surfaces[1].position;

        plateDir = (p2 - p1).normalized;
        plateDistance = Vector3.Distance(p1, p2);
        plateCenter = (p1 + p2) * 0.5f;

        // Grid axes come from plate 0's up and forward, and its local scale stands in for its size
        // along them.
        Vector3 localRight = surfaces[0].up; // y-axis
        Vector3 localForward = surfaces[0].forward;   // z-axis

        Vector3 halfScale = surfaces[0].localScale * 0.5f; // local size from center

        // Grid dimensions
        int dim = Mathf.RoundToInt(Mathf.Sqrt(maxArrows));
        // Cell-centred layout: with scale 0.5 and dim 10, spacing is 0.05 and offsets run from
        // −0.225 to +0.225.
        float spacingY = (halfScale.y * 2f) / dim;
        float spacingZ = (halfScale.z * 2f) / dim;

        int index = 0;

        for (int y = 0; y < dim; y++)
        {
            for (int z = 0; z < dim; z++)
            {

                // Stops placing once every pooled arrow is used, which happens when dim² exceeds
                // the pool size.
                if (index >= arrowPool.Count) return;

                float offsetY = -halfScale.y + y * spacingY + spacingY * 0.5f;
                float offsetZ = -halfScale.z + z * spacingZ + spacingZ * 0.5f;

                Vector3 pos = plateCenter + localRight * offsetY + localForward * offsetZ;

                GameObject arrow = arrowPool[index];
                arrow.transform.position = pos;
                // Each arrow points from plate 0 towards plate 1 and is scaled uniformly by the
                // gap.
                arrow.transform.rotation = Quaternion.LookRotation(plateDir);
                arrow.transform.localScale = Vector3.one * (plateDistance * 1f);
                arrow.SetActive(false);

                float distFromCenter = Vector3.Distance(pos, plateCenter);
                arrowGridData.Add(new ArrowData { arrow = arrow, distanceFromCenter = distFromCenter });

                index++;
            }
        }

        // Ascending distance puts centre arrows first, so ChargeRoutine fills outward.
        arrowGridData.Sort((a, b) => a.distanceFromCenter.CompareTo(b.distanceFromCenter));
    }
}
