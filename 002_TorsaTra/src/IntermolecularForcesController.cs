/*
 * Keeps a number of molecule objects active, drawn from a pool, and moves that number toward a
 * target at a limited rate. On first enable it builds the pool, turning each instance into a
 * moving body with a Rigidbody, a collider and an AtomController at speed 100, then jumps straight
 * to the target count. After that, Update adds or removes molecules at up to changeRatePerSecond
 * per second until the count matches the target set by UpdateForce.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntermolecularForcesController : MonoBehaviour
{
    [Range(0f, 1000f)]
    public int moleculeCount;

    public float changeRatePerSecond = 100f;

    public Vector3 initPosition;
    public GameObject moleculeGO;

    /// <summary>
    /// Changes together with activeMolecules in AddMolecule and RemoveMolecule, so it tracks the
    /// number of active molecules.
    /// </summary>
    int currentCount;

    public string definition;

    int targetCount;

    [SerializeField] Transform atomParentTransform;

    float countChangeProgress;

    List<GameObject> activeMolecules = new List<GameObject>();
    Queue<GameObject> moleculePool = new Queue<GameObject>();

    void OnEnable()
    {
        targetCount = moleculeCount;
        // The pool is built only when both collections are empty, so enabling again reuses the
        // existing molecules.
        if (moleculePool.Count == 0 && activeMolecules.Count == 0)
            InitializePool(targetCount);
        UpdateMoleculesImmediate();
    }

    void Update()
    {
        SmoothUpdateMolecules();
    }

    public void UpdateForce(int newTargetCount)
    {
        moleculeCount = newTargetCount;
        // The target is clamped to 0 through 1000, but moleculeCount keeps the raw value, and that
        // raw value is what the next OnEnable reads.
        targetCount = Mathf.Clamp(newTargetCount, 0, 1000);
    }

    void InitializePool(int count)
    {
        // Always builds 1000 pooled molecules, whatever count is passed in; it runs only on the
        // first enable.
        for (int i = 0; i < 1000; i++)
        {
            GameObject molecule = Instantiate(moleculeGO);
            molecule.SetActive(false);

            molecule.AddComponent<Rigidbody>();
            molecule.AddComponent<SphereCollider>();
            molecule.GetComponent<SphereCollider>().radius = 0.1f;

            // Destroy takes effect at the end of the frame, so the vibration component is removed
            // after this loop rather than at once.
            Destroy(molecule.GetComponent<AtomVibration>());

            molecule.AddComponent<AtomController>();
            molecule.GetComponent<AtomController>().speed = 100;

            molecule.transform.parent = atomParentTransform;

            moleculePool.Enqueue(molecule);
        }
    }

    void UpdateMoleculesImmediate()
    {
        while (currentCount < targetCount)
        {
            AddMolecule();
        }
        while (currentCount > targetCount)
        {
            RemoveMolecule();
        }
    }

    void SmoothUpdateMolecules()
    {

        // Fractional progress carries over between frames: at 100 per second and a 0.016 second
        // frame, 1.6 accumulates, one molecule changes and 0.6 carries over.
        countChangeProgress += changeRatePerSecond * Time.deltaTime;

        int countChange = Mathf.FloorToInt(countChangeProgress);

        countChangeProgress -= countChange;

        // The loop stops once the counts match, and any changes left for this frame are dropped.
        while (countChange > 0 && currentCount != targetCount)
        {
            if (currentCount < targetCount)
            {
                AddMolecule();
            }
            else if (currentCount > targetCount)
            {
                RemoveMolecule();
            }
            countChange--;
        }
    }

    void AddMolecule()
    {
        GameObject molecule;

        if (moleculePool.Count > 0)
        {
            molecule = moleculePool.Dequeue();
        }
        else
        {
            // Instances made here come straight from moleculeGO, without the components
            // InitializePool adds.
            molecule = Instantiate(moleculeGO);
        }

        molecule.transform.position = initPosition;
        molecule.transform.rotation = Quaternion.identity;
        molecule.SetActive(true);

        // Velocities are zeroed so that a reused molecule does not keep the motion from its
        // previous use.
        Rigidbody rb = molecule.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        activeMolecules.Add(molecule);

        currentCount++;
    }

    void RemoveMolecule()
    {
        if (activeMolecules.Count == 0) return;

        // Takes the most recently added molecule, so activeMolecules acts as a stack while the
        // pool is a queue.
        GameObject molecule = activeMolecules[activeMolecules.Count - 1];
        activeMolecules.RemoveAt(activeMolecules.Count - 1);
        molecule.SetActive(false);

        moleculePool.Enqueue(molecule);

        currentCount--;
    }
}
