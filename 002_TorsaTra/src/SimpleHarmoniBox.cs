/*
 * Reports contact with colliders tagged LeftEdge or RightEdge through OnHitTheEdge, passing the
 * tag name. The event is raised on entry and again on every physics step while the colliders
 * overlap, so listeners get repeated calls during one contact.
 */
using UnityEngine;

public class SimpleHarmoniBox : MonoBehaviour
{
    public event System.Action<string> OnHitTheEdge;

    private void OnTriggerEnter(Collider other)
    {
        
        if (other.CompareTag("LeftEdge"))
        {
            OnHitTheEdge?.Invoke("LeftEdge");
        }

        if (other.CompareTag("RightEdge"))
        {
            OnHitTheEdge?.Invoke("RightEdge");
        }
    }
    
    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("LeftEdge"))
        {
            OnHitTheEdge?.Invoke("LeftEdge");
        }

        if (other.CompareTag("RightEdge"))
        {
            OnHitTheEdge?.Invoke("RightEdge");
        }
    }
}
