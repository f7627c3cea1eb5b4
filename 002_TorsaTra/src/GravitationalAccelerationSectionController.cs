/*
 * Manages the gravitational acceleration section: three top panels (altitude, longitude,
 * rotational) and three altitude effect panels, each Show method hiding its siblings and showing
 * one, with the effect choice kept in currentAltitudeEffect. Two falling objects go back to their
 * start positions on enable; their drag handles report height through OnFallingObjectHeightChange,
 * and their simulation updates are relayed unchanged through OnUpdateAltitudeEffect2 and
 * OnUpdateAltitudeEffect3. The Set height methods work the other way, from a height value to a
 * world position.
 */
using PhysicsSubject;
using UnityEngine;
using Utilities;

public class GravitationalAccelerationSectionController : MonoBehaviour
{
    public GameObject altitudeGO;
    public GameObject longitudeGO;
    public GameObject rotationalGO;

    public GameObject altitudeEffect1GO;
    public GameObject altitudeEffect2GO;
    public GameObject altitudeEffect3GO;

    public GameObject fallingObjectGO;
    public GameObject fallingObjectGO2;

    public Vector3 fallingObjectInitPosition;
    public Vector3 fallingObjectInitPosition2;

    ObjectDragController dragController;
    ObjectDragController dragController2;

    public event System.Action<float> OnFallingObjectHeightChange;
    public event System.Action<float, float, float, float> OnUpdateAltitudeEffect2;
    public event System.Action<float, float, float, float> OnUpdateAltitudeEffect3;

    public FallingObjectController fallingObjectController;
    public FallingObjectController fallingObjectController2;

    public AltitudeEffect currentAltitudeEffect;

    private void OnEnable()
    {
        // Each enable puts both objects back at their configured start points.
        fallingObjectGO.transform.position = fallingObjectInitPosition;
        fallingObjectGO2.transform.position = fallingObjectInitPosition2;

        dragController = fallingObjectGO.GetComponent<ObjectDragController>();
        dragController2 = fallingObjectGO2.GetComponent<ObjectDragController>();

        // Both handlers measure from fallingObjectInitPosition.y, the first object's start height.
        dragController.OnDrag += () => UpdateH(dragController.transform.position.y);
        dragController2.OnDrag += () => UpdateH(dragController2.transform.position.y);

        fallingObjectController.OnFallingObjectUpdate += UpdateAltitudeEffect2;
        fallingObjectController2.OnFallingObjectUpdate += UpdateAltitudeEffect3;        
    }

    /// <summary>
    /// Forwards the second controller's (t, g, v, h) values in the same order.
    /// </summary>
    private void UpdateAltitudeEffect3(float t, float newG, float v, float newH)
    {
        OnUpdateAltitudeEffect3?.Invoke(t, newG, v, newH);
    }

    private void UpdateAltitudeEffect2(float t, float newG, float v, float newH)
    {
        OnUpdateAltitudeEffect2?.Invoke(t, newG, v, newH);
    }

    private void UpdateH(float h)
    {
        // Height is relative to the start y and scaled by 10000, e.g. a drag 0.25 above it reports
        // 2500.
        OnFallingObjectHeightChange?.Invoke((h - fallingObjectInitPosition.y) * 10000);
    }

    public void ShowAltitudeContents()
    {
        longitudeGO.SetActive(false);
        rotationalGO.SetActive(false);
        altitudeGO.SetActive(true);
    }

    public void ShowLongitudeContents()
    {
        altitudeGO.SetActive(false);
        rotationalGO.SetActive(false);
        longitudeGO.SetActive(true);
    }

    public void ShowRotationalContents()
    {
        altitudeGO.SetActive(false);
        longitudeGO.SetActive(false);
        rotationalGO.SetActive(true);
    }

    public void ShowAltitudeEffect1()
    {
        currentAltitudeEffect = AltitudeEffect.One;

        altitudeEffect2GO.SetActive(false);
        altitudeEffect3GO.SetActive(false);
        altitudeEffect1GO.SetActive(true);
    }

    public void ShowAltitudeEffect2()
    {
        currentAltitudeEffect = AltitudeEffect.Two;

        altitudeEffect1GO.SetActive(false);
        altitudeEffect3GO.SetActive(false);
        altitudeEffect2GO.SetActive(true);
    }

    public void ShowAltitudeEffect3()
    {
        currentAltitudeEffect = AltitudeEffect.Three;

        altitudeEffect1GO.SetActive(false);
        altitudeEffect2GO.SetActive(false);
        altitudeEffect3GO.SetActive(true);
    }

    public void StartAltitudeEffect2Simulation()
    {
        // Without a controller assigned, the button does nothing.
        if(fallingObjectController != null)
        {
            fallingObjectController.StartSimulation();
        }
    }

    public void StartAltitudeEffect3Simulation()
    {
        if (fallingObjectController2 != null)
        {
            fallingObjectController2.StartSimulation();
        }
    }

    public void SetFallingObjectHeight(float h)
    {
        // Unlike UpdateH, h is added in world units with no 10000 scale, e.g. h = 0.5 puts the
        // object 0.5 above its start.
        fallingObjectGO.transform.position = new Vector3(fallingObjectInitPosition.x, fallingObjectInitPosition.y + h, fallingObjectInitPosition.z);
    }

    public void SetFallingObject2Height(float h)
    {
        // Same placement for the second object, measured from its own start position.
        fallingObjectGO2.transform.position = new Vector3(fallingObjectInitPosition2.x, fallingObjectInitPosition2.y + h, fallingObjectInitPosition2.z);
    }
}
