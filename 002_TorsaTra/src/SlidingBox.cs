/*
 * Raises OnReachLastPosition with the position of any collider whose trigger the box leaves.
 */
using UnityEngine;

public class SlidingBox : MonoBehaviour
{
    public event System.Action<Vector3> OnReachLastPosition;

    private void OnTriggerExit(Collider other)
    {
        OnReachLastPosition?.Invoke(other.transform.position);
    }
}
