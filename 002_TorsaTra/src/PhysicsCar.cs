/*
 * Moves a car along its local forward axis while it is started. The user can click the car and
 * then point at a Field-tagged surface to turn it toward that point. Start, stop, direction picks
 * and boundary hits are reported through events. The static start and stop actions are shared by
 * all cars, while OnDirectionChange and OnTriggerBoundary belong to each instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PhysicsCar: MonoBehaviour
{
    public static System.Action OnCarStarted;
    public static System.Action OnCarStopped;
    public static System.Action<int> OnCarDirectionChanged;
    public bool started;
    Rigidbody rigidbody;
    Vector3 direction;
    [SerializeField] public float speed = 10f;
    /// <summary>
    /// Degrees per second, handed to RotateTowards.
    /// </summary>
    [SerializeField] public float rotationSpeed = 2f;
    /// <summary>
    /// Sign of travel: 1 drives forward and -1 backward along the car's own forward axis.
    /// </summary>
    [SerializeField] public int positiveNegativeDirection = 1;
    Vector3 targetPosition;
    bool rotating = false;
    public bool selectedToRotate = false;
    public delegate void DirectionChanged();
    public DirectionChanged OnDirectionChange;
    public event System.Action OnTriggerBoundary;
    float time = 0;
    Vector3 initialPosition;
    [SerializeField] public Material carBodyMaterial;
    [SerializeField] public Color carBodyMaterialOriginalColor;
    [SerializeField] public Color carBodyMaterialNewColor;

    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        direction = transform.forward;
        initialPosition = transform.position;
    }

    void Update()
    {
        if(started)
        {
            // Turns only about the vertical axis toward the target, and stops turning once it is
            // within 0.1 units horizontally (squared distance 0.01).
            if(rotating)
            {
                Vector3 direction = (targetPosition - transform.position);
                direction.y = 0;

                if(direction.sqrMagnitude > 0.01f)
                {
                    Quaternion lookRotation = Quaternion.LookRotation(direction);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation, rotationSpeed * Time.deltaTime);
                }
                else
                {
                    rotating = false;
                }
            }
        }

        // Checked every frame while the car is selected, with no click needed: the first frame
        // whose mouse ray hits a Field collider sets the target and ends the selection.
        if(started && selectedToRotate && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var raycasthit) && raycasthit.collider.gameObject.CompareTag("Field"))
        {
            targetPosition = raycasthit.point;
            rotating = true;
            selectedToRotate = false;
            OnDirectionChange?.Invoke();
        }
        if(started)
        {
            // Translate works in local space here, so the car follows its current heading; at
            // speed 10 and a 0.02 s frame it moves 0.2 units.
            transform.Translate(speed * Time.deltaTime * Vector3.forward * positiveNegativeDirection);
        }
    }

    /// <summary>
    /// Needs a collider on this object. The car can be selected while stopped, but a target is only
    /// taken while it is started.
    /// </summary>
    private void OnMouseDown()
    {
        selectedToRotate = true;
        StartCoroutine(Glow());
    }

    public void StartCar()
    {
        started = true;
        OnCarStarted?.Invoke();
    }
    public void StopCar()
    {
        started = false;
        OnCarStopped?.Invoke();
    }

    internal void SetVelocity(float speedMeterPerSecond)
    {
        speed = speedMeterPerSecond;
    }

    public float GetVelocity()
    {
        return speed;
    }

    private bool IsPointerOverUIObject()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

 /// <summary>
 /// Flashes the assigned body material twice, 0.2 s per colour and about 0.8 s in all, and ends on
 /// the original colour.
 /// </summary>
 IEnumerator Glow()
{
    for (int i = 0; i < 2; i++)
    {
        carBodyMaterial.color = carBodyMaterialNewColor;
        yield return new WaitForSeconds(0.2f); 
        carBodyMaterial.color = carBodyMaterialOriginalColor;
        yield return new WaitForSeconds(0.2f);
    }
}

    /// <summary>
    /// Picks a point 2 to 5 units toward positive world x and z at the car's height. It only sets
    /// targetPosition; turning still depends on the rotating flag.
    /// </summary>
    public void UpdateDirectionRandomly()
    {
        targetPosition = new Vector3(
    Random.Range(this.transform.position.x+2, this.transform.position.x +5), 
    transform.position.y, 
    Random.Range(transform.position.z+2, transform.position.z+5));
    }

    /// <summary>
    /// Fires only for colliders tagged Boundary; Unity calls this only when one of the two
    /// colliders is a trigger.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Boundary"))
        {
            OnTriggerBoundary?.Invoke();
        }
    }
}
