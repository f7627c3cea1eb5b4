/*
 * Spawns a billiard prefab, finds the CueController among its children and, whenever the cue hits
 * a ball, pushes that ball along its own right axis. ResetBoard, or the reset flag read in Update,
 * unsubscribes, destroys the spawned board and builds a fresh one.
 */
using UnityEngine;

public class BilliardController : MonoBehaviour
{
    public GameObject bilardoPrefab;
    public float forceForWhiteBall = 10f;
    private CueController cueController;
    private GameObject bilardoGO;
    public bool reset = false;

    void OnEnable()
    {
        InitBoard();
    }
    private void InitBoard()
    {
        bilardoGO = Instantiate(bilardoPrefab);
        cueController = bilardoGO.GetComponentInChildren<CueController>();
        cueController.OnCollision += OnWhiteBallCollision;
    }

    private void OnWhiteBallCollision(GameObject ball)
    {
        // A single AddForce call with ForceMode.Force acts for one physics step, so the push the
        // ball gets scales with the fixed timestep.
        ball.GetComponent<Rigidbody>().AddForce(ball.transform.right * forceForWhiteBall, ForceMode.Force);
    }

    void OnDisable()
    {
        ClearBoard();
    }

    public void ResetBoard()
    {
        ClearBoard();
        InitBoard();
    }

    private void ClearBoard()
    {
        if (bilardoGO != null)
        {
            // Unsubscribing before Destroy keeps the old cue from holding a handler on this
            // controller.
            cueController.OnCollision -= OnWhiteBallCollision;
            cueController = null;
            Destroy(bilardoGO);
        }
    }

    void Update()
    {
        if (reset) 
        { 
            reset = false;
            ResetBoard();
        }
    }
}
