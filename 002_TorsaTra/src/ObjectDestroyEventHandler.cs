/*
 * Raises a static event naming this GameObject when the component is disabled or destroyed.
 * Disabling also destroys the object, so OnDestroy raises the event a second time.
 */
using System;
using UnityEngine;

public class ObjectDestroyEventHandler : MonoBehaviour
{
    public static EventHandler<OnObjectDestroyedEvArgs> OnObjectDestroyed;

    private void OnDestroy()
    {
        OnObjectDestroyed?.Invoke(this, new OnObjectDestroyedEvArgs
        {
            thisGameObject = gameObject
        });
    }

    private void OnDisable()
    {
        OnObjectDestroyed?.Invoke(this, new OnObjectDestroyedEvArgs
        {
            thisGameObject = gameObject
        });
        Destroy(gameObject);
    }

    public class OnObjectDestroyedEvArgs : EventArgs
    {
        public GameObject thisGameObject;
    }
}
