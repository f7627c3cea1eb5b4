/*
 * Records the trolley and box positions in Start, and ResetTrollyPosition puts them back there.
 */
using UnityEngine;

public class RollingFrictionController : MonoBehaviour
{
    [SerializeField] private Trolly trolly;
    [SerializeField] private Transform[] boxes;

    // intial position
    private Vector3 initialTrollyPosition;
    [SerializeField] private Vector3[] initialBoxPosition;

    private void Start()
    {
        // The array is rebuilt to match boxes at Start, replacing serialized values. A reset needs
        // Start to have run and boxes to keep its length. Only positions are restored, not
        // rotations or velocities.
        initialBoxPosition = new Vector3[boxes.Length];
        initialTrollyPosition = trolly.gameObject.transform.position;
        for (int i = 0; i < boxes.Length; i++)
        {
            initialBoxPosition[i] = boxes[i].position;
        }
    }

    public void ResetTrollyPosition()
    {
        trolly.gameObject.transform.position = initialTrollyPosition;
        for (int i = 0; i < boxes.Length; i++)
        {
            boxes[i].position = initialBoxPosition[i];
        }
    }
}
