using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggles compass needles and field lines around a permanent magnet.
/// </summary>
public class Sec21PermanentMagnetController : MonoBehaviour
{
    public string definition;

    [SerializeField] private Transform fieldCompassHolderTransform;
    [SerializeField] private Transform magneticfieldlineHolderTransform;

    [SerializeField] private ForceFieldSpawner forceFieldSpawner;

    private void Start()
    {
        if (fieldCompassHolderTransform == null)
        {
            // Falls back to the spawner's arrow holder when no holder is assigned.
            forceFieldSpawner.ForceFieldArrowHolder.TryGetComponent(out fieldCompassHolderTransform);
        }
    }

    public void ShowForceDirection(bool isOn)
    {
        fieldCompassHolderTransform.gameObject.SetActive(isOn);
    }

    public void ShowFieldLines(bool isOn)
    {
        if (isOn)
        {
            // The drag event fires 0.05 s later, after the lines are active, so they are laid out
            // again for the current camera view.
            StartCoroutine(DelayedInvoke());
        }

        magneticfieldlineHolderTransform.gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Need to close the Magnetic field line because camera perspective view. 
    /// the magnetic field visible if camera move. In order to reset it invoke OnDragging event
    /// </summary>
    private IEnumerator DelayedInvoke()
    {
        yield return new WaitForSeconds(0.05f);
        Utilities.ObjectDragController.OnDragging?.Invoke();
    }
}
