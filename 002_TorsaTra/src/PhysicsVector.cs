using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Represents a physics vector in 3D space.
/// Allows modifying the head, nadir, and body of the vector.
/// Handles mouse drag interactions and constrains vector movement.
/// </summary>
public class PhysicsVector : MonoBehaviour
{
    /********************************
     *  Editor-Exposed Variables    *
     ********************************/

    // Initial size of the vector arrow.
    public float initialVectorSize = 5f;

    // Determines if the head of the vector can be updated via mouse drag.
    public volatile bool updatesHead = true;

    // Determines if the nadir (tail) of the vector can be updated via mouse drag.
    public volatile bool updatesNadir = true;

    // Determines if the body (middle part) of the vector can be updated via mouse drag.
    public volatile bool updatesBody = true;

    // Determines if coordinate values should be displayed in the UI.
    public volatile bool showCoordinates = true;

    // Enables or disables mouse interactions with the head of the vector.
    public volatile bool enableHeadCollider = true;

    // Enables or disables mouse interactions with the nadir (tail) of the vector.
    public volatile bool enableNadirCollider = true;

    // Enables or disables mouse interactions with the body (middle part) of the vector.
    public volatile bool enableBodyCollider = true;

    // Half-width of the X-axis range the vector can move within.
    public float xRange = 10f;

    // Minimum Y value the vector can move to.
    public float yRangeMin = -10f;

    // Maximum Y value the vector can move to.
    public float yRangeMax = 10f;

    // Half-width of the Z-axis range the vector can move within.
    public float zRange = 10f;

    // Maximum length that the vector can extend to.
    public float maxLength = 10f;

    /// <summary>
    /// A default of 0 allows a zero-length vector, and then normalizing gives a zero direction for
    /// LookRotation.
    /// </summary>
    public float minLength;

    /********************************
     *  Public UI Components        *
     ********************************/

    public TextMeshProUGUI headValue;
    public TextMeshProUGUI nadirValue;
    public TextMeshProUGUI vectorLabelA;
    public TextMeshProUGUI vectorLabelOp;
    public TextMeshProUGUI vectorLabelB;

    /********************************
     *  Public Variables            *
     ********************************/

    public Vector3 startPosition;
    public Vector3 endPosition;

    /********************************
     *  Private Variables           *
     ********************************/

    private Arrow arrow;
    public GameObject arrowPrefab;
    public GameObject nadirGO;
    public GameObject headGO;
    public GameObject bodyGO;

    private Camera mainCamera;
    private Vector3 offset;

    public event Action<PhysicsVector> OnValueChange;
    /// <summary>
    /// This is set by the head, nadir or body collider callbacks, whichever reported selection most
    /// recently.
    /// </summary>
    public volatile bool isSelected = false;

    /********************************
     *  Unity Lifecycle Methods     *
     ********************************/

    public Animator fadeInOutAnimator;

    void OnEnable()
    {
        mainCamera = Camera.main;
        // fadeInOutAnimator must be assigned, otherwise enabling the object throws an exception.
        fadeInOutAnimator.StopPlayback();
    }

    /********************************
     *  Public Methods              *
     ********************************/

    /// <summary>
    /// Initializes the vector arrow with given start and end positions.
    /// Adds colliders and event listeners for interaction.
    /// </summary>
    /// <param name="startPosition">Nadir position of the vector.</param>
    /// <param name="endPosition">Head position of the vector.</param>
    /// <param name="vectorColor">Color of the vector arrow.</param>
    public void InitArrow(Vector3 startPosition, Vector3 endPosition, Color vectorColor)
    {
        // Apply the desired color to both head and nadir text
        headValue.color = vectorColor;
        nadirValue.color = vectorColor;

        // Instantiate the arrow from the prefab and parent it to this GameObject
        GameObject arrowObject = Instantiate(arrowPrefab);
        // Only the parent is set, so the arrow keeps its prefab world pose until the position and
        // rotation are set at the end of this method.
        arrowObject.transform.parent = transform;
        arrow = arrowObject.GetComponent<Arrow>();
        arrow.SetColor(vectorColor);

        // Attach head GameObject to the arrow's head
        headGO.transform.localPosition = arrow.head.transform.position;    // Sets head position
        // The head's world position is assigned to localPosition before reparenting, so it only
        // lines up if this object sits at the origin.
        headGO.transform.parent = arrow.head.transform;

        // Enable head collider if required
        if (enableHeadCollider)
        {
            // AddComponent runs on every InitArrow call. Calling it twice stacks colliders and
            // event handlers.
            headGO.AddComponent<SphereCollider>().radius = 0.6f;
            ArrowCollider arrowCollider = headGO.GetComponent<ArrowCollider>();
            arrowCollider.OnUpdatePosition += OnVectorHeadPositionUpdate;
            arrowCollider.OnSelected += (bool selected) =>
            {
                isSelected = selected;
            };
        }

        // Enable body collider
        if (enableBodyCollider)
        {
            arrow.OnDragBody += OnVectorBodyPositionUpdate;
            arrow.OnSetOffset += OnVectorBodyOffsetUpdate;
            arrow.OnSelected += (bool selected) =>
            {
                isSelected = selected;
            };
        }
        else
        {
            // With body dragging disabled, the first child BoxCollider is switched off so the body
            // cannot be picked at all.
            arrowObject.GetComponentInChildren<BoxCollider>().enabled = false;
        }

        // Attach nadir GameObject to the arrow's body
        nadirGO.transform.localPosition =
            new Vector3(arrow.body.transform.localPosition.x, arrow.body.transform.localPosition.y, arrow.body.transform.localPosition.z);  // Sets nadir position
        nadirGO.transform.parent = arrow.body.transform;

        // Enable nadir collider
        if (enableNadirCollider)
        {
            // The tail collider is far smaller than the head's 0.6 radius, so the tail is hard to
            // grab.
            nadirGO.AddComponent<SphereCollider>().radius = 0.025f;
            ArrowCollider arrowCollider = nadirGO.GetComponent<ArrowCollider>();
            arrowCollider.OnUpdatePosition += OnVectorNadirPositionUpdate;
            arrowCollider.OnSelected += (bool selected) =>
            {
                isSelected = selected;
            };
        }

        // Notify value change and update the arrow body scale and orientation
        OnValueChange?.Invoke(this);

        // Listeners are notified before the arrow is placed, so they see the pre-init pose.
        float distance = Vector3.Distance(startPosition, endPosition);
        arrow.transform.position = startPosition;

        // Arrow body scaling
        arrow.body.transform.localScale = new Vector3(arrow.body.transform.localScale.x, arrow.body.transform.localScale.y, distance * 5f);
        Vector3 direction = (endPosition - arrow.transform.position).normalized;

        // Update the head position relative to scaled body
        arrow.UpdateHeadPosition();

        // Orient the arrow towards the direction vector
        arrow.transform.rotation = Quaternion.LookRotation(direction);
    }



    void OnVectorBodyOffsetUpdate(Vector3 vector)
    {
        offset = vector;
    }

    /// <summary>
    /// Updates the position when the body of the vector is dragged.
    /// </summary>
    public void OnVectorBodyPositionUpdate()
    {
        // Only update position if updatesBody is enabled
        if (updatesBody)
        {
            Vector3 pos = Input.mousePosition;
            // The screen point is projected at the depth of this object, not the arrow, so the
            // drag plane follows this transform.
            pos.z = mainCamera.WorldToScreenPoint(transform.position).z;

            pos = mainCamera.ScreenToWorldPoint(pos);

            // Clamp movement within defined bounds.
            Vector3 newVector3 = new Vector3(
                Mathf.Clamp((pos + offset).x, -xRange, xRange),
            Mathf.Clamp((pos + offset).y, yRangeMin, yRangeMax),
            Mathf.Clamp((pos + offset).z, -zRange, zRange));

            // Update position in the 3D scene
            arrow.transform.position = newVector3;
        }
        // Listeners are notified even when the body is locked, so the UI still refreshes.
        OnValueChange?.Invoke(this);
    }

    /// <summary>
    /// Updates the nadir position when it is dragged.
    /// </summary>
    public void OnVectorNadirPositionUpdate(Vector3 nadir)
    {
        // Only update nadir if updatesNadir is enabled.
        if (updatesNadir)
        {
            // Clamp nadir within specified ranges.
            nadir = new Vector3(
               Mathf.Clamp(nadir.x, -xRange, xRange),
           Mathf.Clamp(nadir.y, yRangeMin, yRangeMax),
           Mathf.Clamp(nadir.z, -zRange, zRange));

            // Arrow length is the distance between head and nadir.
            float arrowLength = Mathf.Clamp((headGO.transform.position - nadir).magnitude, minLength, maxLength);
            Vector3 direction = (headGO.transform.position - nadir).normalized;  //Direction of the arrow
            // Because of the clamp, only lengths of exactly maxLength or more are rejected here.
            // Shorter-than-minimum drags are raised to minLength and go through.
            if (arrowLength < minLength || arrowLength >= maxLength)
            {
                // If the calculated length is invalid, do not update.
                return;
            }

            // Scale the arrow body to match the new length.
            arrow.body.transform.localScale = new Vector3(
                arrow.body.transform.localScale.x,
                arrow.body.transform.localScale.y,
                arrowLength * 5f
                );

            // Update position and orientation.
            arrow.transform.position = new Vector3(nadir.x, nadir.y, nadir.z);
            arrow.UpdateHeadPosition();
            arrow.transform.rotation = Quaternion.LookRotation(direction);
        }
        // This also fires after the early return has been skipped and when updatesNadir is off. It
        // does not fire when the length check returns early.
        OnValueChange?.Invoke(this);
    }

    /// <summary>
    /// Updates the head position when it is dragged.
    /// </summary>
    public void OnVectorHeadPositionUpdate(Vector3 head)
    {
        // Only update head if updatesHead is enabled.
        if (updatesHead)
        {
            // Clamp head within allowed bounds
            head = new Vector3(
               Mathf.Clamp(head.x, -xRange, xRange),
           Mathf.Clamp(head.y, yRangeMin, yRangeMax),
           Mathf.Clamp(head.z, -zRange, zRange));

            // Calculate new arrow length
            float arrowLength = Mathf.Clamp((head - nadirGO.transform.position).magnitude, minLength, maxLength);
            Vector3 direction = (head - nadirGO.transform.position).normalized;  //Direction of the arrow

            // As on the tail side, only the upper bound can trigger here. The head is never moved
            // directly; UpdateHeadPosition places it from the body scale.
            if (arrowLength < minLength || arrowLength >= maxLength)
            {
                return; // Prevents incorrect updates
            }

            // Scale the arrow body
            arrow.body.transform.localScale = new Vector3(
                arrow.body.transform.localScale.x,
                arrow.body.transform.localScale.y,
                arrowLength * 5f
                );
            arrow.UpdateHeadPosition();
            arrow.transform.rotation = Quaternion.LookRotation(direction);
        }
        OnValueChange?.Invoke(this);
    }

    /// <summary>
    /// Sets the rotation of the vector arrow based on the given direction.
    /// </summary>
    public void SetRotation(Vector3 direction)
    {
        // A zero direction vector makes LookRotation log a warning and leave the rotation as
        // identity.
        arrow.transform.rotation = Quaternion.LookRotation(direction);
        OnValueChange?.Invoke(this);
    }

    /// <summary>
    /// Gets the forward direction of the vector arrow.
    /// </summary>
    public Vector3 GetDirection()
    {
        return arrow.transform.forward;
    }

    public void AnimateFadeInFadeOut(float delay)
    {
        StartCoroutine(StartFadeInOut(delay));
    }

    private IEnumerator StartFadeInOut(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The wait lets callers stagger the fades of several vectors.
        arrow.PlayFadeInFadeOut();
        fadeInOutAnimator.SetTrigger("FadeInOut");
    }

    /// <summary>
    /// Gets the normalized rotation (Euler angles) of the arrow.
    /// </summary>
    public Vector3 GetRotation()
    {
        Vector3 rotation = arrow.transform.rotation.eulerAngles;  //Rotation of the arrow

        // Normalize each angle to ensure values stay within -180 to 180 degrees
        rotation.x = NormalizeAngle(rotation.x);
        rotation.y = NormalizeAngle(rotation.y);
        rotation.z = NormalizeAngle(rotation.z);
        return rotation;
    }

    /// <summary>
    /// Normalizes an angle to be within the range of -180 to 180 degrees.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        // Unity returns Euler angles in [0,360), so for example 270 becomes -90. The result lies
        // in (-180,180].
        angle = angle % 360;
        if (angle > 180)
        {
            angle -= 360;
        }
        return angle;
    }
}
