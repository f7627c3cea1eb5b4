/*
 * Simulates a car of chosen mass and speed hitting a box and pushing it against friction. It also
 * drives a displacement meter and an optional graph. Each frame refreshes the box size, texts and
 * meter, then drives the car while start is set. On a collision, driving stops and both bodies are
 * tweened forward by the stopping distance over the matching time. Reset kills those tweens and
 * restores the sliders and positions.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KineticEnergyController : MonoBehaviour
{
    [Range(1, 10)]
    public int carMass = 1;
    [Range(1, 100)]
    public int boxFriction = 1;    
    [Range(1, 10)]
    public int carVelocity = 1;

    public GameObject car;
    public GameObject box;
    public float carMoveSpeed = 1;
    public GameObject meterArrow;
    public LineRenderer lineRenderer;
    public TextMeshProUGUI carMassText;
    public TextMeshProUGUI boxFrictionText;
    public TextMeshProUGUI meterText;
    public Vector3 carInitPosition;
    public Vector3 boxInitPosition;

    public volatile bool start;
    public volatile bool reset;
    public volatile bool showGraph;
    private KineticCar kineticCar;
    public LineRenderer graphLineRenderer;
    public float graphStep = 0.1f;
    public Transform graphOrigin;
    public GameObject graph;

    void Start()
    {
        this.kineticCar = car.GetComponent<KineticCar>();
        kineticCar.OnCollide += OnCarAndBoxCollision;
        graphLineRenderer.positionCount = 0;

    }

    /// <summary>
    /// Both bodies move the same distance over the same time, so they stay together after impact. A
    /// collision with any object triggers this.
    /// </summary>
    private void OnCarAndBoxCollision(string obj)
    {
        start = false;
        GetTimeToReach();
        float distance = GetDistance();
        float t = GetTimeToReach();
        box.transform.DOMoveX(box.transform.position.x + distance, t);
        car.transform.DOMoveX(car.transform.position.x + distance, t);
    }

    private float GetTimeToReach()
    {
        return GetDistance() / carVelocity;
    }

    /// <summary>
    /// Stopping distance is m·v²/(2·friction). Mass 2, velocity 3 and friction 1 give 18/2 = 9
    /// units, and GetTimeToReach then gives 9/3 = 3 seconds.
    /// </summary>
    private float GetDistance()
    {
        return carMass * carVelocity * carVelocity / (2f * boxFriction);
    }

    /// <summary>
    /// Texts, box size and meter update before the flags are read, so slider changes show even
    /// while idle.
    /// </summary>
    void Update()
    {
        this.UpdateFrictionForBox();
        this.UpdateCarMass();
        this.UpdateDisplacement();
        if(start) {
            MoveCar();
        }
        if (reset)
        {
            start = false;
            reset = false;
            ResetSimulation();
        }

        if(showGraph) {
            if (!graph.activeInHierarchy) {
                graph.SetActive(true);
            }

            UpdateMomentumVsKGraph();
        } else {
            if(graph.activeInHierarchy) {
                graph.SetActive(false);
            }
        }


    }

    private void UpdateMomentumVsKGraph()
    {
        //K = 1/2 m V2
        graphLineRenderer.positionCount = 0;
        // Points run from p = 0 to m·v in graphStep steps, and the line is rebuilt every frame.
        // The last point is x = m·v, y = ½·m·v², so mass 2 and velocity 3 ends at (6, 9) from
        // graphOrigin.
        float pMax = carMass * carVelocity;
        float p = 0;
        while(p <= pMax) {
            float k = 0.5f * p * carVelocity;
            float x = Mathf.Sqrt(2 * carMass * k);
            graphLineRenderer.positionCount++;
            graphLineRenderer.SetPosition(graphLineRenderer.positionCount - 1, new Vector3(graphOrigin.position.x + x, graphOrigin.position.y + k, 0));
            p += graphStep;
        } 
    }

    void MoveCar()
    {
        // Speed in units per second is velocity times carMoveSpeed, and Time.deltaTime makes it
        // independent of frame rate.
        float accel = carVelocity * (carMoveSpeed) ;
        car.transform.Translate(accel * Time.deltaTime * Vector3.right);
    }

    void ResetSimulation()
    {
        carMass =1;
        boxFriction = 1;
        carVelocity = 1;
        car.transform.DOKill();
        box.transform.DOKill();
        car.transform.position = carInitPosition;
        box.transform.position = boxInitPosition;
        graphLineRenderer.positionCount =0;
    }

    /// <summary>
    /// The meter shows the straight-line distance the box has moved from its start. It moves the
    /// arrow and the line's second point to the box's x.
    /// </summary>
    void UpdateDisplacement()
    {
        float displacement = Vector3.Distance(boxInitPosition, box.transform.position);
        meterArrow.transform.position = new Vector3(box.transform.position.x, meterArrow.transform.position.y, meterArrow.transform.position.z);
        lineRenderer.SetPosition(1, meterArrow.transform.position );
        meterText.text = string.Format("{0:F2}", displacement);
    }

    public void UpdateCarMass()
    {
        this.carMassText.text = string.Format("{0}", carMass);
    }

    public void UpdateFrictionForBox()
    {
        float scale = GetNormalizedValue(boxFriction);
        box.transform.localScale = Vector3.one * scale;
        boxFrictionText.text = string.Format("Friction {0}N", boxFriction);
    }

    /// <summary>
    /// Maps friction 1 to 100 linearly onto a size of 1 to 4. For example, 50 gives 49·3/99 + 1 ≈
    /// 2.48.
    /// </summary>
    float GetNormalizedValue(float boxFriction)
    {
        return (boxFriction - 1) * 3 / 99 + 1;     
    }

    float GetScaledMomentumValue(float p)
    {
        return (p - 1) * 4 / (99);
    }

    float GetScaledK(float K) {
        return (K - 0.5f) * 2f / 499.5f;
    }
}
