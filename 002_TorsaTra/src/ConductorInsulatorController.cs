/*
 * Ties dragging to two electron visuals. Each time the shared static
 * ObjectDragController.OnDragging event fires, the distance between the conducted material and a
 * checker point sets the conductor's charge value and the insulator orbit's eccentricity and
 * sideways offset. The subscription lasts from Start to OnDestroy. Toggling the charge sign reruns
 * the same update, so the visuals match the new sign at once.
 */
using UnityEngine;
using Utilities;

public class ConductorInsulatorController : MonoBehaviour
{
    [SerializeField]
    private bool isPositivelyCharged = true;

    [SerializeField]
    private ElectronBehaviorController conductorElectronBehaviorController;

    [SerializeField]
    private ElectronBehaviorController insulatorElectronBehaviorController;

    [SerializeField]
    private Transform conductedMaterial;
    [SerializeField]
    private Transform distanceChecker;
    [SerializeField]
    private GameObject[] negative;

    private void Start()
    {
        ObjectDragController.OnDragging += ObjectDragController_OnDragging;
    }

    private void OnDestroy()
    {
        ObjectDragController.OnDragging -= ObjectDragController_OnDragging;
    }

    private void ObjectDragController_OnDragging()
    {
        float distance = Vector3.Distance(conductedMaterial.position, distanceChecker.position);

        // All three values share one clamped factor, t = InverseLerp(4.5, 0.5, distance): t is 0
        // at 4.5 or farther and 1 at 0.5 or nearer. At distance 2.5, t is 0.5, which gives
        // eccentricity 0.1, offsetX -0.075 and ce 0.5 when positive, or +0.075 and -0.5 when
        // negative.
        float eccentricity = Mathf.Lerp(0f, 0.2f, Mathf.InverseLerp(4.5f, 0.5f, distance));
        float offsetX = Mathf.Lerp(0f, isPositivelyCharged ? -0.15f : 0.15f, Mathf.InverseLerp(4.5f, 0.5f, distance));
        float ce = Mathf.Lerp(0f, isPositivelyCharged ? 1f : -1f, Mathf.InverseLerp(4.5f, 0.5f, distance));

        conductorElectronBehaviorController.SetChargedTypeValue(ce);
        insulatorElectronBehaviorController.SetEccentricity(eccentricity);
        insulatorElectronBehaviorController.SetOrbitOffset(new Vector2(offsetX, 0.0f));
    }

    [ContextMenu("SetChargeType")]
    public bool IsPositivelyCharged()
    {
        // The assignment flips the flag, and the branch tests the new value.
        if (isPositivelyCharged = !isPositivelyCharged)
        {
            for (int i = 0; i < negative.Length; i++)
            {
                negative[i].SetActive(Random.Range(0, negative.Length) == i);
            }

            // If three or fewer markers remain, four random picks are switched on. Picks can
            // repeat, so fewer than four may be added.
            if(System.Array.FindAll(negative, n => n.activeInHierarchy).Length <= 3)
            {
                for (int i = 0; i < 4; i++)
                    negative[Random.Range(0, negative.Length)].SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < negative.Length; i++)
            {
                negative[i].SetActive(true);
            }
        }

        ObjectDragController_OnDragging();

        return isPositivelyCharged;
    }
}
