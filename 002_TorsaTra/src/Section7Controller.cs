/*
 * Passes a time range, launch values and start/stop calls through to a projectile-motion graph
 * controller.
 */
using UnityEngine;

public class Section7Controller : MonoBehaviour
{
    public GameObject graph1ControllerGO;

    public ProjectileMotionGraph1Controller projectileMotionGraph1Controller;
    public string projectileDefinition;

    private void OnEnable()
    {
        // Looked up on each enable, replacing whatever the inspector field held.
        // graph1ControllerGO must carry this component.
        projectileMotionGraph1Controller = graph1ControllerGO.GetComponent<ProjectileMotionGraph1Controller>();
    }

    public void SetGraphTRange(float tMin, float tMax)
    {
        projectileMotionGraph1Controller.SetTMinMax(tMin, tMax);
    }

    public void UpdateGraph1(float t, float angleInDegrees, float v, float g, float y)
    {
        projectileMotionGraph1Controller.InitValues(t, angleInDegrees, v, g, y);
    }

    public void StartGraph1Simulation()
    {
        projectileMotionGraph1Controller.StartSimulation();
    }

    public void StopGraph1Simulation()
    {
        projectileMotionGraph1Controller.StopSimulation();
    }
}
