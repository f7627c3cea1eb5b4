/*
 * Flags any GasItem-tagged object entering this 2D trigger for destruction once off screen, then
 * reports it through OnGasExit.
 */
using UnityEngine;

public class GasExit : MonoBehaviour
{
    public event System.Action<GameObject> OnGasExit;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("GasItem"))
        {
            collision.gameObject.GetComponent<GasItem>().SetReadyToDie(true);
            OnGasExit?.Invoke(collision.gameObject);
        }
    }
}
