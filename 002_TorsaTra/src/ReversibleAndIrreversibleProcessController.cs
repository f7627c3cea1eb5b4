/*
 * Swaps between a reversible and an irreversible process view, hiding one before showing the
 * other. It exposes its sliding-friction controller read-only; the definition strings are
 * Inspector data.
 */
using UnityEngine;

public class ReversibleAndIrreversibleProcessController : MonoBehaviour
{
    public GameObject reversibleProcessGO;
    public GameObject irreversibleProcessGO;

    public string reversibleProcessDefinition;
    public string irreversibleProcessDefinition;

    [SerializeField]
    private SlidingFrictionController slidingFrictionController;
    public SlidingFrictionController SlidingFrictionController => slidingFrictionController;

    public void ShowReversibleProcess()
    {
        irreversibleProcessGO.SetActive(false);
        reversibleProcessGO.SetActive(true);
    }

    public void ShowIrreversibleProcess()
    {
        reversibleProcessGO.SetActive(false);
        irreversibleProcessGO.SetActive(true);
    }
}
