/*
 * Plots two curves with LineRenderers as two drag controls move. Each drag rebuilds its point list
 * from offset 0 up to the drag vector's x in fixed steps, measured from an origin transform. One
 * curve plots density as the reciprocal of temperature, and the other is a straight line for
 * pressure.
 */
using System.Collections.Generic;
using UnityEngine;

public class VariationOfDensityWithTemperatureAndPressure : MonoBehaviour
{
    public DragPositionControl pValueControl; 
    public LineRenderer pressureDensityRenderer;
    public Transform pressureDensityOrigin;
    public float pressureDensityPlotStep = 0.15f;
    List<Vector3> pressureDensityPoints = new List<Vector3>();

    public DragPositionControl tValueControl;
    public LineRenderer temperatureDensityRenderer;
    public Transform temperatureDensityOrigin;
    public float temperatureDensityPlotStep = 0.15f;
    List<Vector3> temperatureDensityPoints = new List<Vector3>();


    private void OnEnable()
    {
        pValueControl.OnDrag += DrawPressureVsDensityGraph;
        tValueControl.OnDrag += DrawTemperatureVsDensityGraph;
    }


    /// <summary>
    /// With a step of 0.15, offset 0 gives 1/0.1 = 10 and offset 0.15 gives about 6.67. Point 0 is
    /// then overwritten with point 1, so the curve starts at 0.15 and avoids the spike at 0. With
    /// fewer than two points the copy throws and is skipped, and a negative x leaves no points at
    /// all. Each Vector2 converts to a Vector3 with z = 0.
    /// </summary>
    void DrawTemperatureVsDensityGraph(Vector3 vector)
    {
        temperatureDensityPoints.Clear();

        float i = 0;

        while (i <= vector.x)
        {
            Vector2 point = new Vector2(
            temperatureDensityOrigin.position.x + i,
            temperatureDensityOrigin.position.y + GetDensityOnTemperatureChangeByConstantPressure(i));

            temperatureDensityPoints.Add(point);

            i += temperatureDensityPlotStep;
        }

        temperatureDensityRenderer.positionCount = temperatureDensityPoints.Count;


        try
        {
            temperatureDensityPoints[0] = temperatureDensityPoints[1];
        }
        catch (System.Exception) { }
            
        temperatureDensityRenderer.SetPositions(temperatureDensityPoints.ToArray());
    }

    void DrawPressureVsDensityGraph(Vector3 vector)
    {
        pressureDensityPoints.Clear();

        float i = 0;

        // The offsets 0, 0.15, 0.30 and so on build up as floats, so the last sample may fall just
        // short of vector.x.
        while (i <= vector.x)
        {
            Vector2 point = new Vector2(
            pressureDensityOrigin.position.x + i,
            pressureDensityOrigin.position.y + Mathf.Abs(i)); 

            pressureDensityPoints.Add(point);

            i += pressureDensityPlotStep;
        }

        pressureDensityRenderer.positionCount = pressureDensityPoints.Count;
        pressureDensityRenderer.SetPositions(pressureDensityPoints.ToArray());
    }

    float GetDensityOnPressureChangeByConstantTemperature(float p)
    {
        return p;
    }

    /// <summary>
    /// The clamp keeps the divisor within [0.1, 4.9], so results run from 10 down to about 0.204,
    /// and the curve is flat past 4.9.
    /// </summary>
    float GetDensityOnTemperatureChangeByConstantPressure(float t)
    {
        return 1 / Mathf.Clamp(t, .1f, 4.9f);
    }
}
