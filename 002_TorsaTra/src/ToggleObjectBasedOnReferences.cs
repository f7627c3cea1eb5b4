/*
 * Mirrors this component's enabled state onto the target object and raises the matching event,
 * doing nothing when no target is assigned.
 */
using UnityEngine;
using UnityEngine.Events;

public class ToggleObjectBasedOnReferences : MonoBehaviour
{
    public GameObject targetObject;
    public UnityEvent onEnableEvent;
    public UnityEvent onDisnableEvent;
    private void OnEnable()
    {
        if (targetObject != null)
        {
            targetObject.SetActive(true);
            onEnableEvent.Invoke();
        }
    }

    private void OnDisable()
    {
        if (targetObject != null)
        {
            targetObject.SetActive(false);
            onDisnableEvent.Invoke();
        }
    }
}
