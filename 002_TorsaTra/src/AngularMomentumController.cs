/*
 * Models a cylinder carrying a box whose angular momentum is held fixed, so changing any radius or
 * mass recomputes the angular velocity and the centripetal force. Each setter stores its input,
 * rescales the matching scene object, then calls UpdateValues. UpdateValues sets the PollRoll spin
 * speed and raises OnAngularMomentumChange with omega and the force. Start records local scales so
 * ResetAngularMomentumObjects can restore them.
 */
using UnityEngine;

public class AngularMomentumController: MonoBehaviour {

    public string amDef;
    [Range(0.5f, 5f)]
    public float radiusCylinder = 5;
    [Range(0f, 5f)]
    public float radiusObjectPath = 5;
    [Range(50f, 200f)]
    public float massObject = 50;
    [Range(100f, 500f)]
    public float massCylinder = 100;
    public GameObject cylinderBase;
    public GameObject cylinderComplete;
    public GameObject boxGO;

    private float omega = 0;
    private float Fc = 0;
    /// <summary>
    /// Fixed angular momentum. With the default masses and radii, inertia is 0.5·100·25 + 50·25 =
    /// 2500, so omega is 1 and the centripetal force is 50·5·1·1 = 250.
    /// </summary>
    private const float L = 2500f;

    public PollRoll pollRoll;
    Vector3 initialPollTransform;
    Vector3 initialCrateTransform;
    Vector3 initialcylinderBaseTransform;

    public event System.Action<float, float> OnAngularMomentumChange;

    private void Start()
    {
        initialPollTransform = pollRoll.transform.localScale;
        initialCrateTransform = boxGO.transform.localScale;
        initialcylinderBaseTransform = cylinderBase.transform.localScale;
    }

    public void ResetAngularMomentumObjects()
    {
        pollRoll.transform.localScale = initialPollTransform;
        boxGO.transform.localScale = initialCrateTransform;
        cylinderBase.transform.localScale = initialcylinderBaseTransform;
    }

    void OnEnable()
    {
        boxGO.transform.parent = cylinderComplete.transform;
        UpdateValues();
    }

    private float GetAngularVelocity()
    {
        return L / GetTotalInertia();
    }

    private float GetCentripetalForce()
    {
        return massObject * radiusObjectPath * omega * omega;
    }

    private float GetTotalInertia()
    {
        return 0.5f * massCylinder * radiusCylinder * radiusCylinder + massObject * radiusObjectPath * radiusObjectPath;
    }


    public void SetCylinderRadius(float radius)
    {
        // The box is detached before the cylinder is rescaled and reattached afterwards. The
        // parent setter keeps world transforms, so the box keeps its world size instead of
        // stretching with the cylinder. A radius of 5 gives scale 1.
        boxGO.transform.parent = null;
        radiusCylinder = radius;
        float scale = radius / 5;

        // set the size of the cylinder
        cylinderComplete.transform.localScale = new Vector3(scale, cylinderComplete.transform.localScale.y, scale);
        boxGO.transform.parent = cylinderComplete.transform;
        UpdateValues();
    }
    private void UpdateValues()
    { 
        omega = GetAngularVelocity();
        Fc = GetCentripetalForce();
        pollRoll.rollSpeed = omega * 10;
        OnAngularMomentumChange?.Invoke(omega, Fc);
    }

    public void SetCylinderMass(float mass)
    {
        massCylinder = mass;
        float scaleY = mass / 100;
        cylinderBase.transform.localScale = new Vector3(cylinderBase.transform.localScale.x, scaleY, cylinderBase.transform.localScale.z);
        UpdateValues();
    }

    public void SetObjectPathRadius(float radius)
    {
        radiusObjectPath = radius;
        boxGO.transform.localPosition = new Vector3(radius * 2, boxGO.transform.localPosition.y, boxGO.transform.localPosition.z);
        UpdateValues();
    }

    public void SetObjectMass(float mass)
    {
        massObject = mass;
        // Maps mass 50..200 linearly onto scale 0.022..0.05, so 125 gives 0.5·0.028 + 0.022 =
        // 0.036.
        float scale = ((mass - 50)/(200 - 50))  *(0.05f - 0.022f) + 0.022f ;
        boxGO.transform.localScale = Vector3.one * scale;
        UpdateValues();
    }

    public void StartSimulation()
    {
        pollRoll.isPlaying = true;
    }

    public void StopSimulation()
    {
        pollRoll.isPlaying = false;
    }
}
