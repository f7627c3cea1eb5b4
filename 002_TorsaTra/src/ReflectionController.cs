/*
 * Traces a laser from this object's forward direction through up to maxReflections mirror hits,
 * draws the path into a LineRenderer and broadcasts hit and end points through static events.
 * Update lengthens the ray over laserShootTime seconds and calls DrawLaser every frame, so moved
 * mirrors are traced again. When isVisualActive is set, each hit places the tangent bar, angle arc
 * and info panel at the hit point, using the rotation last given to SetAngleZ. State persists
 * between frames: isReflected stays true until OnEnable, and GetHitValue returns the latest hit
 * even after the ray stops hitting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ReflectionController : MonoBehaviour
{
    public int maxReflections = 5;
    public float maxLength = 100f;
    [SerializeField]
    private float laserShootTime = 10f;

    public LineRenderer lineRenderer;
    public float currentLength;
    public float currentLengthRe;
    private float timer;
    private float timerRe;
    private bool isReflected = false;
    public Transform tangentBar;
    public Transform angleImage;
    public Transform IRSections;
    [SerializeField]
    private float angleZ;
    public bool isVisualActive;



    /// <summary>
    /// Stays null when IRSections is missing at Awake; SetAngleZ and the visual branch of DrawLaser
    /// call it without a check.
    /// </summary>
    private IRAnglesInfoController irAnglesInfoController;
    // For Incident and Reflected ray value
    public static Action<bool, Vector3, Transform> OnRayReflected;
    /// <summary>
    /// Raised with the ray's free end point and this transform when a segment hits nothing.
    /// </summary>
    public static Action<Vector3, Transform> OnRayNotReflected;


    private Vector3 incomingDir;
    private Vector3 reflectedDir;
    private Vector3 normal;
    private RaycastHit hitVal;

    // Awake is called when the script is being loaded
    void Awake()
    {
        if(IRSections == null)
        {
            return;
        }
        irAnglesInfoController = IRSections.GetComponent<IRAnglesInfoController>();
    }

    private void OnEnable()
    {
        currentLength = 0f;
        currentLengthRe = 0f;
        timer = 0f;
        timerRe = 0f;
        isReflected = false;
    }

    private void OnDisable()
    {
        if (tangentBar == null || angleImage == null || IRSections == null)
        {
            return;
        }
        tangentBar?.gameObject.SetActive(false);
        angleImage?.gameObject.SetActive(false);
        IRSections?.gameObject.SetActive(false);
    }

    void Update()
    {
        // Once each timer reaches laserShootTime its length stays at maxLength; DrawLaser still runs
        // every frame so moved mirrors are traced again.
        if (isReflected && timerRe < laserShootTime)
        {
            timerRe += Time.deltaTime;
            // Same ramp as the main length below, but it only starts once DrawLaser has set
            // isReflected.
            currentLengthRe = Mathf.Lerp(0f, this.maxLength, timerRe / laserShootTime);
        }
        if (timer < laserShootTime)
        {
            timer += Time.deltaTime;
            // Linear growth from 0 to maxLength: with laserShootTime 10 and maxLength 100, 2.5 s
            // in gives 25.
            currentLength = Mathf.Lerp(0f, this.maxLength, timer / laserShootTime);
        }
        DrawLaser(base.transform.position, base.transform.forward);
    }


    void DrawLaser(Vector3 startPos, Vector3 direction)
    {
        // Rebuilds the line from scratch each call; every segment adds one point, so index i + 1
        // always matches the new position.
        lineRenderer.positionCount = 1;
        lineRenderer.SetPosition(0, startPos);

        Vector3 currentPos = startPos;
        Vector3 currentDir = direction;

        // If all maxReflections casts hit, the line ends at the last hit point and no
        // not-reflected event fires.
        for (int i = 0; i < maxReflections; i++)
        {
            Ray ray = new Ray(currentPos, currentDir);
            
            // Each bounce casts the full currentLength from the last hit, not what remains of it.
            if (Physics.Raycast(ray, out RaycastHit hit, currentLength))
            {
                // Store for UI Values
                incomingDir = ray.direction;
                reflectedDir = Vector3.Reflect(incomingDir, hit.normal);
                normal = hit.normal;
                hitVal = hit;

                // Compute angles
                float ai = Vector3.Angle(-incomingDir, normal);
                float ar = Vector3.Angle(reflectedDir, normal);
                float refAngle = Vector3.Angle(-incomingDir, reflectedDir);

                currentPos = hit.point;
                // Equals reflectedDir; the next cast starts from the hit point in this direction.
                currentDir = Vector3.Reflect(currentDir, hit.normal);

                lineRenderer.positionCount += 1;
                lineRenderer.SetPosition(i + 1, currentPos);

                if (isVisualActive)
                {
                    tangentBar.transform.position = currentPos;
                    tangentBar.gameObject.SetActive(true);
                    angleImage.gameObject.SetActive(true);
                    IRSections.gameObject.SetActive(true);

                    irAnglesInfoController.SetAnglesInfo(ai, ar);
                    ShowAngleArc(hit.point, ray.direction, hit.normal);
                }

                // Once set it stays true until OnEnable, and switches the free end to
                // currentLengthRe.
                isReflected = true;

                //  To stack and show in the sec 9 diffraction
                if(currentLength < this.maxLength)
                {
                    // Fires for every hit on every frame while the main ray is still growing; once
                    // it reaches maxLength no more reflected events go out.
                    OnRayReflected?.Invoke(isReflected, currentPos, this.transform);
                }
                
            }
            else
            {
                // After any reflection the free end uses currentLengthRe, which starts at zero on
                // the first hit, so the last segment grows again from nothing.
                currentPos += currentDir * (isReflected ? currentLengthRe : currentLength);
                lineRenderer.positionCount += 1;
                lineRenderer.SetPosition(i + 1, currentPos);
                OnRayNotReflected?.Invoke(currentPos, this.transform);
                break;
            }
        }
    }



    public void ShowAngleArc(Vector3 hitPoint, Vector3 incomingDir, Vector3 normal)
    {
        // Reflected ray direction
        Vector3 reflectedDir = Vector3.Reflect(incomingDir, normal);

        // Angles
        float refAngle = Vector3.Angle(-incomingDir, reflectedDir);

        // Lifts the arc 0.01 off the surface along the normal; the info panel goes 3 units out.
        angleImage.position = hitPoint + normal * 0.01f;
        IRSections.position = hitPoint + normal * 3;

        angleImage.localEulerAngles = new Vector3(0f, 0f, angleZ);
        // refAngle is twice the incidence angle, so 30° incidence fills 60/360 of the image.
        angleImage.GetComponent<Image>().fillAmount = refAngle / 360;
    }



    public void SetAngleZ(float arcAngleValue)
    {
        // Positive values pick IR position 0, zero or negative pick 1.
        irAnglesInfoController.SetIRPosition((arcAngleValue > 0) ? 0 : 1);

        // Example: -30 gives angleZ -60 and position 1; ShowAngleArc applies the angle on the next
        // hit.
        angleZ = Math.Abs(arcAngleValue) - 90;
    }

    // Retrurn the hit value, incoming ray direction, flag (to check the ray  direction)
    public (RaycastHit, Vector3, bool) GetHitValue()
    {
        // Values come from the last hit and are not cleared when the ray misses.
        return (hitVal, incomingDir, isReflected);
    }
}
