/*
 * Simulates a spring loaded by weights in a basket. AddNewWeight spawns a weight above the basket
 * and subscribes to its collision event. A landed weight triggers SimulateHookesLaw(1), which
 * lowers the basket, every tracked weight and the arrow by one unit and stretches the spring.
 * RemoveAWeight destroys one weight and, only if that weight had landed, runs the same step with
 * −1 to undo it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PoissonsRatioController : MonoBehaviour
{
    public GameObject springGO;
    public GameObject arrowGO;
    public GameObject busketGO;
    public GameObject weightGO;
    private WeightController weightController;
    public Transform weightInitPosition;
    private GameObject weight;
    [SerializeField] private List<GameObject> weights = new List<GameObject>();
    private HashSet<GameObject> landedWeights = new HashSet<GameObject>();
    public float poissonsRatio = 0.3f;
    private void OnWeightDroppedInBusket(bool dropped)
    {
        if (dropped)
        {
            SimulateHookesLaw(1);
        }
    }

    private void SimulateHookesLaw(int direction)
    {
        // Finishing running tweens first makes each new move start from the previous target, so
        // quick successive drops stack one unit each.
        busketGO.transform.DOComplete();
        arrowGO.transform.DOComplete();
        springGO.transform.DOComplete();
        busketGO.transform.DOMoveY(busketGO.transform.position.y - direction, 1);
        foreach (GameObject w in weights)
        {
            // Weights destroyed by ResetSimulation stay in the list but compare equal to null in
            // Unity, so they are skipped.
            if (w != null)
            {
                w.transform.DOComplete();
                w.transform.DOMoveY(w.transform.position.y - direction, 1);
            }
        }

        arrowGO.transform.DOMoveY(arrowGO.transform.position.y - direction, 1);

        float scaleY = springGO.transform.localScale.y + 0.18f * direction;
        // The sideways shrink is poissonsRatio times the lengthening. With 0.3 and direction 1,
        // the Y scale grows by 0.18 and the X scale falls by 0.054.
        float scaleX = poissonsRatio * (scaleY - springGO.transform.localScale.y);
        springGO.transform.DOScaleY(scaleY, 1);
        springGO.transform.DOScaleX(springGO.transform.localScale.x - scaleX, 1);
        // The spawn point moves with the basket, so new weights keep the same drop height above
        // it.
        weightInitPosition.position = new Vector3(weightInitPosition.position.x,
            weightInitPosition.position.y - direction, weightInitPosition.position.z);
    }

    public void ResetSimulation()
    {
        var weights = FindObjectsByType<WeightController>(FindObjectsSortMode.InstanceID);
        foreach (var w in weights)
        {
            Destroy(w.gameObject);
        }
    }

    public void AddNewWeight()
    {
        weight = Instantiate(weightGO, weightInitPosition.position + new Vector3(UnityEngine.Random.Range(0.01f, 0.1f),0 , 0), Quaternion.identity);
        weight.SetActive(true);
        weightController = weight.GetComponent<WeightController>();
        weightController.OnCollideWithBusket += OnWeightDroppedInBusket;
        var added = weight;
        // Copying weight into a local lets this handler record its own object, since the weight
        // field is overwritten by later adds and removals.
        weightController.OnCollideWithBusket += dropped => { if (dropped) landedWeights.Add(added); };
        weights.Add(weight);
    }

    public void RemoveAWeight()
    {
        // Takes whichever WeightController Unity finds first, which need not be the newest weight.
        var w = FindFirstObjectByType<WeightController>();
        if (w == null)
            return;
        weight = w.gameObject;
        if (w != null)
        {
            weights.Remove(weight);
            Destroy(w.gameObject);
            if (landedWeights.Remove(weight))
                SimulateHookesLaw(-1);
        }
    }
}
