/*
 * Spins this object about its local z axis at m_SpinSpeed degrees per second.
 */
using UnityEngine;

public class TopoisomeraseSpinner : MonoBehaviour
{
    [SerializeField] private float m_SpinSpeed = 120f;
    private void Update()
    {
        transform.Rotate(Vector3.forward, m_SpinSpeed * Time.deltaTime, Space.Self);
    }
}
