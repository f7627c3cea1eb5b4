/*
 * Drives the escape velocity demo: the drag handle and the falling object's updates both feed h
 * and v, which go back out through OnHeightUpdate and OnVelocityUpdate. StartSimulation picks a
 * plain drop, a launch below Ve, or a launch at or above Ve with Physics.gravity turned upward;
 * OnDisable and ResetSimulation set gravity back to 9.81 downward.
 */
using PhysicsSubject;
using UnityEngine;
using Utilities;

public class EscapeVelocitySectionController : MonoBehaviour
{    
    public float h;
    public float v;

    public float R = 64000f;
    public float G = 6.67E-11f;    
    public float Ve = 11.2f;    
    public float heightAdjustment = 24838.6f;

    public FallingObjectController fallingObjectController;
    private ObjectDragController dragController;

    public string definition;
    public Vector3 fallingObjectInitPosition;

    public event System.Action<float> OnHeightUpdate;
    public event System.Action<float> OnVelocityUpdate;

    void OnEnable()
    {
        dragController = fallingObjectController.GetComponentInChildren<ObjectDragController>();

        dragController.OnDrag += () => UpdateHeight(dragController.transform.position.y);
        fallingObjectController.OnFallingObjectUpdate += UpdateVelocity;
    }

    public void StartSimulation()
    {
        // Zero velocity means a plain drop with no launch speed.
        if (v == 0f)
        {
            fallingObjectController.StartSimulation();
        }
        else if (v < Ve)
        {
            fallingObjectController.ApplyVelocity(v);
        }
        else
        {
            Physics.gravity = 9.81f * Vector3.up;
            fallingObjectController.ApplyVelocity(v);
        }
    }

    public void UpdateHeight(float height)
    {
        // Maps the world y to a displayed height, e.g. y = 3 gives 3 * 10000 - 24838.6 = 5161.4.
        this.h = height * 10000f - heightAdjustment;
        OnHeightUpdate?.Invoke(h);
    }

    public void UpdateVelocity(float t, float g, float velocity, float y)
    {
        this.v = velocity;
        OnVelocityUpdate?.Invoke(v);

        // The simulation's y goes through the same mapping as a dragged position.
        UpdateHeight(y);
    }

    private void OnDisable()
    {
        Physics.gravity = 9.81f * Vector3.down;
    }

    public void ResetSimulation()
    {
        fallingObjectController.transform.position = fallingObjectInitPosition;

        h = 0f;
        v = 0f;
        OnHeightUpdate?.Invoke(h);
        OnVelocityUpdate?.Invoke(v);

        fallingObjectController.ResetSimulation();

        Physics.gravity = 9.81f * Vector3.down;
    }
}
