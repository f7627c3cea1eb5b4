/*
 * Drops one body and plots its speed against time. OnEnable clears the graph origin's children,
 * creates a fresh line under it and subscribes to the body's ground and drag events. Update then
 * publishes time, height and speed each frame between Fall and ground contact, appending one graph
 * point per frame. ResetSecondLaw stops the body, moves it, and empties both the stored points and
 * the drawn line.
 */
using System.Collections.Generic;
using UnityEngine;

public class FallingBodiesSecondLawController : MonoBehaviour
{
    public GameObject fallingBodyGO;
    public float fallingBodyDrag;

    Rigidbody fallingBodyRB;
    FallingBody fallingBody;
    public volatile bool started = false;

    float currentTime = 0;
    public GameObject graphLinePrefab;
    public Color graphLineColor;
    GraphLine vLine;
    public Transform graphOrigin, linesParent;

    List<Vector3> graphLinePoints = new List<Vector3>();

    bool fallingBodyHitTheGround;

    public event System.Action<float> OnTimeUpdate, OnFallingBodyVelocityUpdate, OnFallingBodyHeightUpdate, OnFallingBodyHeightChangeByDrag;
    void OnEnable()
    {
        fallingBodyRB = fallingBodyGO.GetComponent<Rigidbody>();
        fallingBodyRB.isKinematic = true;
        fallingBody = fallingBodyGO.GetComponent<FallingBody>();

        fallingBody.OnHitTheGround += (b) =>
        {
            // Ground contact stops the clock and the graph until the next reset.
            fallingBodyHitTheGround = b;
        };

        fallingBody.OnPositionChange += (h) =>
        {
            OnFallingBodyHeightChangeByDrag?.Invoke(h);
        };
    foreach (Transform child in graphOrigin.transform)
        {
            Destroy(child.gameObject);
        }

        GameObject vTemp = Instantiate(graphLinePrefab);
        vTemp.layer = gameObject.layer;
        vTemp.transform.parent = graphOrigin;
        vLine = vTemp.AddComponent<GraphLine>();
        vLine.SetColor(graphLineColor);
        graphLinePoints.Clear();
    }

    void Update()
    {
        if (started && !fallingBodyHitTheGround)
        {
            currentTime += Time.deltaTime;
            OnTimeUpdate?.Invoke(currentTime);
            // Height is reported 0.08 below the body's y.
            OnFallingBodyHeightUpdate?.Invoke(fallingBodyGO.transform.position.y - 0.08f);
            float v = fallingBodyRB.linearVelocity.magnitude;
            OnFallingBodyVelocityUpdate?.Invoke(v);

            VTGraphUpdate(currentTime, v);
        }
    }

    public void SetHeight(float height)
    {
        fallingBodyGO.transform.position = new Vector3(fallingBodyGO.transform.position.x, height, fallingBodyGO.transform.position.z);

    }

    public void Fall()
    {
        started = true;
        fallingBodyRB.isKinematic = false;
    }

    public void StopFall()
    {
        started = false;
        fallingBodyRB.isKinematic = true;
    }

    public void ResetSecondLaw(float height)
    {
        started = false;
        fallingBodyRB.isKinematic = true;

        SetHeight(height);
        currentTime = 0;
        // Both the drawn positions and the stored list are emptied; otherwise the next run would
        // extend the old curve.
        vLine.lineRenderer.positionCount = 0;
        graphLinePoints.Clear();
        fallingBodyHitTheGround = false;
    }

    public void VTGraphUpdate(float dt, float velocity)
    {
        // x advances by the accumulated clock, so after 2 seconds the point sits 2 units right of
        // the origin. y adds the value PhysicsUtils.Normalize returns for the speed with bounds 0
        // and 4.
        graphLinePoints.Add(new Vector3(graphOrigin.position.x + dt,
                                        graphOrigin.position.y + PhysicsUtils.Normalize(velocity, 0, 4),
                                        graphOrigin.position.z));
        vLine.UpdatePoints(graphLinePoints);
    }

    internal void SetFallingBodyHeightRange(float lowValue, float highValue)
    {
        // Sets the clamp range for dragging the body.
        fallingBody.MinY = lowValue;
        fallingBody.MaxY = highValue;
    }
}
