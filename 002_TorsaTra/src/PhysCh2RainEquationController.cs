/*
 * Works out how far a walking person should tilt an umbrella from rain speed (down), wind speed
 * (along X) and the person's X velocity. Each setter stores its value and updates the rain, the
 * ground scrolling or the walk animation. In automatic mode it then recomputes the umbrella angle
 * from the rain velocity relative to the person; in manual mode the slider angle is used instead.
 * The same angle drives the fill of angleImage. Compute3DCoordinates and ComputePremitive return a
 * tilt from vertical and a speed when the wind blows at an angle alpha in the ground plane.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;
public class PhysCh2RainEquationController : MonoBehaviour
{
    public GameObject umbrellaGO;
    public GameObject rainGO;
    public Vector3 initUmbrellaDirection;
    RainController rainController;

    private float rainSpeed;
    private float windSpeed;
    private float personVelocityX;

    [SerializeField] Image angleImage;
    private float manualAngle;

    [SerializeField] Utilities.TextureScroller textureScrollerGround;
    [SerializeField] Utilities.TextureScroller textureScrollerBG;


    [SerializeField] Animator controller;
    [SerializeField] Transform holderGo;
    bool automaticMode = true;

    private void OnEnable()
    {
        Camera.main.orthographic = true;
        rainController = rainGO.GetComponent<RainController>();
    }

    public void SetRainIntensity(float speed)
    {
        rainSpeed = speed;
        // Values are divided by 100 before they reach RainController, e.g. 50 becomes 0.5.
        rainController.OnRainChanged(speed / 100);
        if (automaticMode)
            UpdateUmbrellaAngle();
    }

    public void SetWindIntensity(float speed)
    {
        windSpeed = speed;
        rainController.OnWindChanged(speed / 100);
        if (automaticMode)
            UpdateUmbrellaAngle();
    }

    public void SetPersonVelocity(float velocityX)
    {
        personVelocityX = velocityX;
        // Turning the holder 180 degrees about Y makes the figure face the other way for negative
        // velocity.
        holderGo.transform.localEulerAngles = new Vector3(0, velocityX >= 0 ? 0 : -180, 0);
        // Velocities -20..20 map linearly onto scroll speeds -0.05..0.05 (background
        // -0.005..0.005) and are clamped outside that range.
        textureScrollerGround.scrollSpeedX = Mathf.Lerp(-0.05f, 0.05f, Mathf.InverseLerp(-20f, 20f, velocityX));
        textureScrollerBG.scrollSpeedX = Mathf.Lerp(-0.005f, 0.005f, Mathf.InverseLerp(-20f, 20f, velocityX));
        // Animation speed depends only on the size of velocityX: 0..20 maps to 0..2, e.g. -10
        // gives 1.
        controller.speed = (velocityX >= 0) ? Mathf.Lerp(0f, 2f, Mathf.InverseLerp(0f, 20f, velocityX)) : Mathf.Lerp(0f, 2f, Mathf.InverseLerp(0f, -20f, velocityX));
        if (automaticMode)
            UpdateUmbrellaAngle();
    }

    public void SetAutomaticMode(bool isAutomatic)
    {
        automaticMode = isAutomatic;
        if (!automaticMode)
        {
            // Switching to manual reapplies the stored slider angle, so the umbrella jumps back to
            // it.
            ApplyManualAngle();
        }
        else
            UpdateUmbrellaAngle();
    }


    public void OnManualAngleChanged(float value)
    {
        manualAngle = value;
        ApplyManualAngle();
    }

    private void ApplyManualAngle()
    {
        // UpdateUmbrellaAngle negates its angle the same way, so manual and automatic angles share
        // one sign convention.
        umbrellaGO.transform.rotation = Quaternion.Euler(0f, 0f, -manualAngle);
        UpdateImageAngle(manualAngle);
    }
    private void UpdateUmbrellaAngle()
    {
        float calculatedAngle = GetCalculatedUmbrellaAngle();
        umbrellaGO.transform.rotation = Quaternion.Euler(0f, 0f, -calculatedAngle);
        UpdateImageAngle(calculatedAngle);
    }
    void UpdateImageAngle(float angle)
    {
        
        // The fill is the angle out of a full circle, so the clamp at 90 degrees caps it at a
        // quarter; a negative angle only mirrors the image around Y.
        float clampedAngle = Mathf.Clamp(Mathf.Abs(angle),0,90);

        if (angle < 0)
        {
            angleImage.transform.localEulerAngles = new Vector3(0, 180, 0);
        }
        else
        {
            angleImage.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        angleImage.fillAmount = clampedAngle / 360;
    }
    public float GetRainSpeed()
    {
        return rainSpeed;
    }
    public float GetWindSpeed()
    {
        return windSpeed;
    }
    public float GetPersonVelocityX()
    {
        return personVelocityX;
    }

    // For 3D version:
    public (float phi, float resultantSpeed) Compute3DCoordinates(float alphaDeg)
    {
        float vr = rainSpeed;
        float vw = windSpeed;
        float alpha = alphaDeg * Mathf.Deg2Rad;
        Vector3 vm = new Vector3(personVelocityX, 0, 0);
        // Wind lies in the ground plane (XZ) at alpha from +X, rain points down -Y and the person
        // moves along X; rel is the rain as seen by the person.
        Vector3 vw2d = new Vector3(vw * Mathf.Cos(alpha), 0, vw * Mathf.Sin(alpha));
        Vector3 vr2d = new(0, -vr, 0);

        Vector3 rel = vw2d + vr2d - vm;

        float horLen = Mathf.Sqrt(rel.x * rel.x + rel.z * rel.z);
        float resultantSpeed = Mathf.Sqrt(horLen * horLen + rel.y * rel.y);
        // phi is the tilt of rel away from straight down, e.g. a horizontal length of 10 and rel.y
        // of -10 give 45 degrees.
        float phiDeg = Mathf.Atan2(horLen, -rel.y) * Mathf.Rad2Deg;
        return (phiDeg, resultantSpeed);
    }
    public (float phiDeg, float resultantSpeed) ComputePremitive(float alphaDeg)
    {
        float vr = rainSpeed;
        float vw = windSpeed;
        // Only the size of the person's velocity is used, so walking left or right gives the same
        // result.
        float vmX = Mathf.Abs(personVelocityX);
        float alpha = alphaDeg * Mathf.Deg2Rad;

        // theta is a law-of-cosines length from the person and wind speeds with a minus term.
        // thetaDeg is the angle of (vmX + vw cos alpha, vw sin alpha), and 90 minus it is then the
        // angle used with the rain speed in a second law-of-cosines step.
        float theta = Mathf.Sqrt(vmX * vmX + vw * vw - 2 * vmX * vw * Mathf.Cos(alpha));
        float thetaDeg1 = vw * Mathf.Sin(alpha);
        float thetaDeg2 = vmX + vw * Mathf.Cos(alpha);
        float thetaDeg = Mathf.Atan2(thetaDeg1, thetaDeg2) * Mathf.Rad2Deg;
        float thetaDegAngle = (90 - thetaDeg) * Mathf.Deg2Rad;
        float newResSpeed = Mathf.Sqrt(theta * theta + vr * vr + 2 * theta * vr * Mathf.Cos(thetaDegAngle));
        return (Mathf.Atan2(theta * Mathf.Sin(thetaDegAngle), vr + theta * Mathf.Cos(thetaDegAngle)) * Mathf.Rad2Deg, newResSpeed);
    }

    public float GetCalculatedUmbrellaAngle()
    {
        Vector2 rainVector = new Vector2(windSpeed, -rainSpeed);
        Vector2 personVector = new Vector2(personVelocityX, 0);
        Vector2 relativeVector = rainVector - personVector;
        // The angle is measured from straight down and is positive toward +X: wind 0, rain 10 and
        // person 10 give relative (-10, -10) and -45 degrees.
        return Mathf.Atan2(relativeVector.x, -relativeVector.y) * Mathf.Rad2Deg;
    }

    public float GetResultantRainSpeed()
    {
        Vector2 rainVector = new Vector2(windSpeed, -rainSpeed);
        Vector2 personVector = new Vector2(personVelocityX, 0);
        Vector2 relativeVector = rainVector - personVector;
        // With the same values (wind 0, rain 10, person 10) the result is about 14.14.
        return relativeVector.magnitude;
    }

    public void StartSimulation()
    {
        rainController.StartSimulation();
    }

    public void ResetSimulation()
    {
        // Auto updates are turned off and the controller is zeroed before the setters run. The
        // setters store zeros and, in automatic mode, recompute the angle, then the manual angle
        // of 0 is applied over it.
        rainController.autoUpdate = false;
        rainController.OnRainChanged(0);
        rainController.OnWindChanged(0);
        SetRainIntensity(0);
        SetWindIntensity(0);
        SetPersonVelocity(0);

        manualAngle = 0f;
        ApplyManualAngle();
    }
}
