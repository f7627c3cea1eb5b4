/*
 * Animates a box on a spring between −amplitude and +amplitude with a DOTween yoyo tween and shows
 * its energies. Before a run starts, Update holds the box at +amplitude, scales it by mass, shows
 * or hides the limit markers, and stores the potential energy there as the total. StartSimulation
 * moves the box to xMaxLeft and back endlessly, stretching the spring on each tween step, while
 * Update shows potential energy from position and kinetic energy as total minus potential.
 * Changing amplitude, mass or spring constant calls DOTween.KillAll, which stops every tween in
 * the game, and halts the run.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class SingleHorizontalSpring : MonoBehaviour
{
    [Range(1,20)]
    public float boxMass=1;
    public float boxMaxScale=3f;
    [Range(0,3f)]
    public float amplitude=3;
    public float minMaxThreshold=0.01f;
    [Range(20,100f)]
    public float springConstant=20f;
    public float animationSpeed=10;
    public GameObject spring;
    public GameObject box;
    public GameObject x0;
    public GameObject xMaxLeft;
    public GameObject xMaxRight;
    public bool start = false;
    Rigidbody boxRb;
    public bool reset;
    public TextMeshProUGUI keText;
    public TextMeshProUGUI peText;
    public TextMeshProUGUI teText;
    SimpleHarmoniBox simpleHarmoniBox;
    float totalEnergy;
    public bool yoyo=false;
    // Start is called before the first frame update
    void Start()
    {
        UpdateBoxPosition();
        boxRb = box.GetComponent<Rigidbody>();
        simpleHarmoniBox=box.GetComponent<SimpleHarmoniBox>();
        // The spring's distance to x0 is its rest length; scale 1 means the box sits at x0.
        UpdateSpring(Vector3.Distance(spring.transform.position,x0.transform.position));
    }

    private void OnHitTheEdge(string edge)
    {
        if (start)
        {
            if (edge == "RightEdge")
            {
                // The push back toward the centre has size
                // amplitude·animationSpeed·springConstant; with 3, 10 and 20 that is 600.
                boxRb.AddForce(amplitude*animationSpeed * springConstant * Vector3.left, ForceMode.Force);
            }
            else if (edge == "LeftEdge")
            {
                boxRb.AddForce(amplitude*animationSpeed * springConstant * Vector3.right, ForceMode.Force);
            }
        }
    }

    public void StartSimulation()
    {
        start = true;
        YoYo();
    }

    void YoYo()
    {
        // The rest distance is taken once, before the tween starts. With mass 1, k 20 and speed
        // 10, π·√(1/20) ≈ 0.702, so each leg lasts about 0.07 s.
        float springBaseDistanceToBox = Vector3.Distance(spring.transform.position, x0.transform.position);
        // The tween duration is the half period π√(m/k), shortened by the animation speed.
        box.transform.DOMoveX(xMaxLeft.transform.position.x, Mathf.PI * Mathf.Sqrt(boxMass / springConstant) / animationSpeed).SetEase(Ease.InOutSine).SetLoops(-1,LoopType.Yoyo).OnUpdate(()=>
        {
            UpdateSpring(springBaseDistanceToBox);
        });
    }

    void UpdateSpring(float distance)
    {
        // The x scale is the current spring-to-box distance over the rest distance; a rest
        // distance of 4 with the box 6 away gives 1.5.
        spring.transform.localScale = new Vector3(Vector3.Distance(spring.transform.position, box.transform.position) /
                                                  distance, spring.transform.localScale.y, spring.transform.localScale.z);
    }
    // Update is called once per frame
    void Update()
    {
        if (yoyo)
        {
            // The flag fires one tween and is cleared at once, so it acts as a one-shot trigger.
            yoyo = false;
            YoYo();
        }
        if (start)
        {
            UpdateResults();
        }
        else
        {
            UpdateBoxPosition();
            // While the box is idle this runs every frame, so Inspector edits show at once; it
            // also kills all tweens every frame.
            UpdateBoxMass(boxMass);
            ShowHideXMaxMin();
            // The total energy is ½·k·A² at the release point; k 20 and A 3 give 90.
            totalEnergy = GetPotentialEnergy();
        }

        if (reset)
        {
            ResetSimulation();
        }

        // xMaxRight moves only with UpdateBoxPosition, which does not run during a run. Editing
        // amplitude during a run therefore makes the two differ and triggers a reset on the next
        // frame.
        if (Mathf.Abs(amplitude - xMaxRight.transform.position.x) >= 0.02f)
        {
            reset = true;
        }
    }

    public void ResetSimulation()
    {
        DOTween.KillAll();
        reset = false;
        start = false;
        keText.text = "";
        peText.text = "";
        teText.text = "";
    }

    void UpdateResults()
    {
        float potentialEnergy = GetPotentialEnergy();
        // Kinetic energy comes from conservation, not from the rigidbody: with a total of 90 and
        // the box at x 1.5, PE is 22.5 and KE is 67.5.
        float kineticEnergy = totalEnergy-potentialEnergy;
        peText.text = $"{potentialEnergy:F3}";
        keText.text =  $"{kineticEnergy:F3}";
        teText.text = $"{totalEnergy:F3}";
    }

    void ShowHideXMaxMin()
    {
        // The markers are hidden when xMaxRight lies within minMaxThreshold of x0, for example
        // when amplitude is near 0 and x0 sits at 0.
        if ( Mathf.Abs(x0.transform.position.x - xMaxRight.transform.position.x)<=minMaxThreshold)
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

    public void UpdateBoxMass(float mass)
    {
        DOTween.KillAll();
        boxMass = mass;
        box.transform.localScale=Vector3.one*GetScale();
        UpdateBoxPosition();
        UpdateSpring(Vector3.Distance(spring.transform.position,x0.transform.position));
    }
    
    float GetScale()
    {
        // Maps mass 1 to 20 linearly onto scale 1 to 3; mass 10.5 gives 2.
        return 1+((boxMass-1)*2)/19;
    }
    void UpdateBoxPosition()
    {
        box.transform.position = new Vector3(amplitude, box.transform.position.y, box.transform.position.z);
        xMaxLeft.transform.position = new Vector3(-amplitude, xMaxLeft.transform.position.y, xMaxLeft.transform.position.z);
        xMaxRight.transform.position = new Vector3(amplitude, xMaxRight.transform.position.y, xMaxRight.transform.position.z);
    }

    float GetBoxVelocity()
    {
        float x = box.transform.position.x;
        // This gives √(k/m)·|x|; with k 20, m 5 and x 2 the result is 4.
        return Mathf.Sqrt((springConstant / boxRb.mass * (x * x)));
    }

    float GetKineticEnergy()
    {
        float velocity = boxRb.linearVelocity.x;
        return 0.5f * boxMass * velocity * (velocity);
    }
  
    float GetPotentialEnergy()
    {
        float x = box.transform.position.x;
        // Displacement is measured from world x 0, the centre that UpdateBoxPosition uses for the
        // range.
        return 0.5f * springConstant * x * x;
    }

    public  void UpdateAmplitude(float amplitude)
    {
        this.amplitude = amplitude;
        DOTween.KillAll();
        start = false;
        UpdateBoxPosition();
        UpdateSpring(Vector3.Distance(spring.transform.position,x0.transform.position));
    }

    public void UpdateSpringConstant(float springConstant)
    {
        DOTween.KillAll();
        start = false;
        this.springConstant = springConstant;
        UpdateBoxPosition();
        UpdateSpring(Vector3.Distance(spring.transform.position,x0.transform.position));
    }
}
