using UnityEngine;

public class NonsimpleHarmonicMotion : MonoBehaviour
{
    public GameObject ball;
    public float force = 5f;
    private Rigidbody ballRb;
    public Transform ballInitPosition;
    public bool reset = false;
    public bool start = false;
    private TrailRenderer ballTrail;

    // Start is called before the first frame update
    void Start()
    {
        ballRb = ball.GetComponent<Rigidbody>();
        ballTrail = ball.GetComponent<TrailRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // The reset block runs before start in the same Update, so when the runner sets both
        // flags, the ball is put back first and then launched.
        if (reset == true)
        {
            ResetSimulation();
            reset = false;
        }
        if (start == true)
        {
            start = false;
            ballTrail.emitting = true;
            ballRb.isKinematic = false;
            // An impulse on a kinematic body has no effect, so isKinematic must be cleared first.
            ballRb.AddForce(transform.right * force, ForceMode.Impulse);
        }
    }

    public void ResetSimulation()
    {
        // The trail stops emitting and is cleared before the teleport, so no line is drawn to the
        // start position.
        ballTrail.emitting = false;
        ballRb.isKinematic = true;
        ballTrail.Clear();
        ball.transform.position = ballInitPosition.position;
    }

    public void StartSimulation()
    {
        start = true;
    }
}
