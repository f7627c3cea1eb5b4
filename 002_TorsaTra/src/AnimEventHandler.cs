/*
 * Forwards each PerformEvent call to the listeners set on the serialized UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimEventHandler : MonoBehaviour
{
    [SerializeField] private UnityEvent m_Task;

    public void PerformEvent()
    {
        m_Task.Invoke();
    }
}
