/*
 * Moves an object along a loop of waypoints while it leaves a trail. After the last waypoint it
 * waits, jumps back to the first one and clears the trail so the path is redrawn.
 */
using UnityEngine;

/// <summary>
/// This is to be added on the Mean Free Path GO
/// </summary>
public class MeanFreePath : MonoBehaviour
{
    [TextArea(5, 10)]
    public string definition;

    [SerializeField] float speed = 5f; // Speed of movement
    [SerializeField] float reachThreshold = .1f; // Distance to check if reached position

    [SerializeField] Transform travelObj;
    [SerializeField] Transform[] travelPos;
    TrailRenderer trailRenderer;

    /// <summary>
    /// Starts at 0, so the first frame jumps straight to waypoint 0.
    /// </summary>
    float waitTime;
    int currentIndex = 0;

    private void Awake()
    {
        trailRenderer = travelObj.GetComponent<TrailRenderer>();   
    }

    private void Start()
    {
        trailRenderer.emitting = true;
    }

    void LateUpdate()
    {

        if (travelPos.Length == 0 || travelObj == null) return; // Avoid missing references

        

        // Index 0 is a wait-and-jump stage. With three waypoints the object jumps to 0, moves to 1
        // and then 2, and wraps to index 0. It then waits 2 seconds at waypoint 2 and jumps again,
        // with the trail cleared so the jump leaves no streak.
        if(currentIndex == 0)
        {
            waitTime -= Time.deltaTime;

            if(waitTime < 0)
            {
                travelObj.position = travelPos[currentIndex].position;

                currentIndex += 1;
                waitTime = 2;

                trailRenderer.Clear();
            }
        }
        else
        {
            Transform targetPos = travelPos[currentIndex];
            if (trailRenderer)
                trailRenderer.emitting = true;
            travelObj.position = Vector3.MoveTowards(travelObj.position, targetPos.position, speed * Time.deltaTime);

            if (Vector3.Distance(travelObj.position, targetPos.position) < reachThreshold)
            {
                // Wrapping with the waypoint count sends the object back into the wait stage after
                // the last waypoint.
                currentIndex = (currentIndex + 1) % travelPos.Length;
                Debug.Log(currentIndex.ToString() + " CI");
            }
        }

        
    }
}
