/*
 * Animates a spring-and-basket rig with DOTween as weights are spawned and removed. AddNewWeight
 * instantiates a weight just right of the spawn point and listens for its basket collision; a
 * landing moves the basket, the arrow, every tracked weight and the spawn point down one unit and
 * grows the spring's Y scale by 0.18, over one second. RemoveAWeight destroys a weight and, only
 * when that weight had landed, runs the same motion upward.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class HookesLawController : MonoBehaviour
{
    public float force = 5;
    public GameObject springGO;
    public GameObject arrowGO;
    public GameObject busketGO;
    public GameObject weightGO;
    WeightController weightController;
    public Transform weightInitPosition;

    [SerializeField] List<GameObject> weights=new List<GameObject>();
    /// <summary>
    /// Weights whose OnCollideWithBusket reported a landing; removal checks this set to decide
    /// whether to reverse the spring motion.
    /// </summary>
    HashSet<GameObject> landedWeights = new HashSet<GameObject>();
    GameObject weight;

    void OnWeightDroppedInBusket(bool dropped)
    {
        if(dropped)
        {
            SimulateHookesLaw(1);
        }
    }

    void SimulateHookesLaw(int direction)
    {
        // DOComplete jumps any running tween to its end first, so each step is measured from
        // settled positions rather than from a Y value partway through the motion.
        busketGO.transform.DOComplete();
        arrowGO.transform.DOComplete();
        springGO.transform.DOComplete();
        busketGO.transform.DOMoveY(busketGO.transform.position.y - direction, 1);

        static void SimulateWeights(int direction, List<GameObject> weights)
        {
            foreach (var weight in weights)
            {
                if (weight != null)
                {
                    weight.transform.DOComplete();
                    weight.transform.DOMoveY(weight.transform.position.y - direction, 1);
                }
            }
        }

        SimulateWeights(direction, weights);

        arrowGO.transform.DOMoveY(arrowGO.transform.position.y - direction, 1);

        // Each landing adds 0.18 to the spring's Y scale and each landed removal subtracts it;
        // starting from 1.0, two landings give 1.36.
        float newY = springGO.transform.localScale.y + (0.18f * direction);

        springGO.transform.DOScaleY(newY, 1);

        // The spawn point moves by the same amount as the basket, so new weights appear at the
        // same height above it.
        weightInitPosition.position = new Vector3(weightInitPosition.position.x, weightInitPosition.position.y - direction, weightInitPosition.position.z);
    }

    public void ResetSimulation()
    {
        // Only the weight objects are destroyed here; the weights list, landedWeights and the rig
        // positions are not changed.
        WeightController[] weightControllers = FindObjectsByType<WeightController>(FindObjectsSortMode.InstanceID);

        foreach (WeightController w in weightControllers)
        {
            Destroy(w.gameObject);
        }
    }

    public void AddNewWeight()
    {
        weight = Instantiate(weightGO, weightInitPosition.position + new Vector3(Random.Range(0.01f, 0.1f), 0, 0), Quaternion.identity, transform);
        weight.SetActive(true);

        weightController = weight.GetComponent<WeightController>();
        weightController.OnCollideWithBusket += OnWeightDroppedInBusket;
        var added = weight;
        // The lambda captures the local added rather than the weight field, which the next
        // AddNewWeight overwrites.
        weightController.OnCollideWithBusket += dropped => { if (dropped) landedWeights.Add(added); };

        weights.Add(weight);
    }

    public void RemoveAWeight()
    {
        // The weight removed is whichever WeightController this search returns, which need not be
        // the one added last.
        WeightController lastWeightControl = FindFirstObjectByType<WeightController>();
        if(lastWeightControl==null)
        {
            return;
        }
        weight = lastWeightControl.gameObject;
        if (lastWeightControl != null)
        {
            weights.Remove(weight);
            
            Destroy( lastWeightControl.gameObject);

            // The spring shortens only when the removed weight had reached the basket.
            if (landedWeights.Remove(weight))
                SimulateHookesLaw(-1);
        }
    }
}
