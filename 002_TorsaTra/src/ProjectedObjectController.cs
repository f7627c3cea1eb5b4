/*
 * Launches a ball straight up with an impulse on a mouse click and shows its potential, kinetic
 * and total energy every frame. inAir blocks new launches until the ball has spent ballRestTime
 * seconds in total at or below its start height. The ball's ProjectedObject exposes OnHit, and the
 * controller subscribes the same launch impulse to it.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;

public class ProjectedObject : MonoBehaviour
{
    public event System.Action OnHit;
}

public class ProjectedObjectController : MonoBehaviour
{
    public GameObject bat;
    public GameObject ball;
    public float force = 1f;
    public float rotationSpeed = 1f;
    public float rotationFactor = 1f;
    public float ballRestTime = 3f;

    private Rigidbody ballRb;

    public Vector3 initBatRotation;

    private ProjectedObject projectedObject;

    public bool inAir;

    public Vector3 initBallPosition;

    private float time;

    public TextMeshProUGUI keText;
    public TextMeshProUGUI peText;
    public TextMeshProUGUI teText;

    // Start is called before the first frame update
    void Start()
    {
        ballRb = ball.GetComponent<Rigidbody>();
        projectedObject = ball.GetComponent<ProjectedObject>();
        projectedObject.OnHit += OnBallDrop;
    }

    void OnBallDrop()
    {
        // An impulse changes velocity by force / mass at once. Example: force 5 on a 1 kg ball
        // gives 5 m/s upward.
        ballRb.AddForce(force * Vector3.up, ForceMode.Impulse);
    }



    void OnBatHit()
    {
    }

    // Update is called once per frame
    void Update()
    {
    
        if (!inAir)
        {    
            if (Input.GetMouseButtonDown(0))
            {
                OnBallDrop();
                inAir = true;
            }
        }

        // time only grows while the ball is at or below the start height and is not cleared when
        // the ball rises, so the rest period can build up over separate low stretches.
        if(ball.transform.position.y <= initBallPosition.y)
        {
            time += Time.deltaTime;
            if (time >= ballRestTime)
            {
                inAir = false;
                time = 0;
            }
        }
        
        UpdateResults();
    }

    void UpdateResults()
    {
        float pe = GetPotentialEnergy();
        float ke = GetKineticEnergy();
        float total = pe + ke;
        
        peText.text = $"{pe:F3}";
        keText.text = $"{ke:F3}";
        teText.text = $"{total:F3}";
    }

    float GetKineticEnergy()
    {
        // Only vertical velocity counts, because the launch is straight up. Example: 1 kg at 3 m/s
        // gives 4.5.
        float velocity = ballRb.linearVelocity.y;
        return 0.5f * ballRb.mass * velocity * velocity; 
    }

    public float GetPotentialEnergy()
    {
        // Height is measured from the launch position, so PE is zero there and negative below it.
        // Example: 1 kg at 2 m with gravity −9.81 gives 19.62.
        float height = ball.transform.position.y - initBallPosition.y;
        // Gravity's y is negative in Unity, so it is negated to keep this positive above the start
        // height.
        return ballRb.mass * -Physics.gravity.y * height; 
    }
}
