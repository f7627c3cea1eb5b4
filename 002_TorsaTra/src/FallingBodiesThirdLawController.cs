/*
 * Drops one body and plots its height against time. OnEnable rebuilds the line under the graph
 * origin and subscribes to the body's events. Update publishes time, height and speed and appends
 * a point each frame from Fall until ground contact. ResetSecondLaw restores the start height and
 * clears the curve.
 */
using System.Collections.Generic;
using UnityEngine;


public class FallingBodiesThirdLawController : MonoBehaviour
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
            // Set true once the body touches the ground. Only ResetSecondLaw clears it, so Update
            // stays idle until then.
            fallingBodyHitTheGround = b;
        };

        fallingBody.OnPositionChange += (h) =>
        {
            // Drag heights are forwarded unscaled.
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

            // The graph uses the raw y, while listeners get it 0.08 lower, so a body at y 2.08
            // reports 2.
            float h = fallingBodyGO.transform.position.y;
            OnFallingBodyHeightUpdate?.Invoke(h - 0.08f);
            float v = fallingBodyRB.linearVelocity.magnitude;
            OnFallingBodyVelocityUpdate?.Invoke(v);

            HTGraphUpdate(currentTime, h);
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
        // Clearing both the line and the list makes the next run start a new curve instead of
        // continuing the old one.
        vLine.lineRenderer.positionCount = 0;
        graphLinePoints.Clear();
        fallingBodyHitTheGround = false;
    }

    public void HTGraphUpdate(float dt, float height)
    {
        // x is the origin plus elapsed time; y is the origin plus PhysicsUtils.Normalize of the
        // height with bounds 0 and 4.
        graphLinePoints.Add(new Vector3(graphOrigin.position.x + dt,
                                        graphOrigin.position.y + PhysicsUtils.Normalize(height, 0, 4),
                                        graphOrigin.position.z));
        vLine.UpdatePoints(graphLinePoints);
    }

    internal void SetFallingBodyHeightRange(float lowValue, float highValue)
    {
        fallingBody.MinY = lowValue;
        fallingBody.MaxY = highValue;
    }
}
