/*
 * Turns a vertical slider into heat and cool signals. A drag sets move, and from then on Update
 * measures how far the control sits above or below neutralPosition, moves the matching indicator
 * image and raises OnTemperatureUpdate with (true, type, fraction) every frame. Releasing raises
 * (false, currentType, 0) and tweens the control and both images back to the neutral height.
 */
using DG.Tweening;
using UnityEngine;

public class TemperatureController : MonoBehaviour
{
    public enum TemperatureType
    {
        HEAT, COOL, NEUTRAL
    }

    public enum TemperatureUnit 
    { 
        KELVIN, CELCIUS 
    }

    public event System.Action<bool, TemperatureType, float> OnTemperatureUpdate;


    public GameObject tempControl; 
    public Transform hotPosition;
    public Transform coolPosition;
    public Transform neutralPosition;
    DragPositionControl dragControl;

    public GameObject hotImage;
    public GameObject coolImage;

    public float controlReturnSpeed = 0.5f;
    public TemperatureType currentType = TemperatureType.NEUTRAL;
    /// <summary>
    /// The last measured fraction of the way from neutral toward hot or cool.
    /// </summary>
    float percentMove = 0;
    bool move = false;
    public TemperatureUnit currentUnit = TemperatureUnit.KELVIN;

    void Start()
    {
        dragControl = tempControl.GetComponent<DragPositionControl>();

        dragControl.OnDragRelease += OnTempControlRelease;
        dragControl.OnDrag += OnTempControlMove;
    }

    void OnTempControlMove(Vector3 vector)
    {
        move = true;
    }

    /// <summary>
    /// currentType is sent as it is set on the component; Update never changes it.
    /// </summary>
    void OnTempControlRelease()
    {
        move = false;
        OnTemperatureUpdate?.Invoke(false, currentType, 0);
        tempControl.transform.DOMoveY(neutralPosition.position.y, controlReturnSpeed);
        coolImage.transform.DOMoveY(neutralPosition.position.y, controlReturnSpeed);
        hotImage.transform.DOMoveY(neutralPosition.position.y, controlReturnSpeed);
    }

    private void Update()
    { 
        // Runs every frame from the first drag until release. A control exactly at the neutral
        // height matches neither branch and sends nothing.
        if (move)
        {
            if (tempControl.transform.position.y > neutralPosition.position.y)
            {   
                // The fraction uses full 3D distance, so any X or Z offset also adds to it. With
                // neutral at y 0, hot at y 2 and the control at y 1 directly above neutral, the
                // fraction is 0.5. The hot image's Y becomes hotPosition's Y plus that fraction,
                // in world units.
                percentMove = Vector3.Distance(neutralPosition.position, tempControl.transform.position) / Vector3.Distance(neutralPosition.position, hotPosition.position);
                hotImage.transform.position = new Vector3(hotImage.transform.position.x, hotPosition.position.y + percentMove, hotImage.transform.position.z);
                coolImage.transform.DOMoveY(neutralPosition.position.y, controlReturnSpeed);
                OnTemperatureUpdate?.Invoke(true, TemperatureType.HEAT, percentMove);

            }
            else if (tempControl.transform.position.y < neutralPosition.position.y)
            {   
                // Same measure, taken toward coolPosition; the fraction is positive on both sides,
                // and the type argument carries the direction.
                percentMove = Vector3.Distance(neutralPosition.position, tempControl.transform.position) / Vector3.Distance(neutralPosition.position, coolPosition.position);
                // The cool image's Y is based on coolPosition.
                coolImage.transform.position = new Vector3(coolImage.transform.position.x, coolPosition.position.y + percentMove, coolImage.transform.position.z);
                hotImage.transform.DOMoveY(neutralPosition.position.y, controlReturnSpeed);
                OnTemperatureUpdate?.Invoke(true, TemperatureType.COOL, percentMove);

            }
        }
    }
}
