/*
 * Runs a visual chain reaction. A neutron cloned from a template homes in on a uranium nucleus.
 * Each hit hides that nucleus and spawns an energy effect, two fragments, two or three neutrons
 * and a gamma photon, all flying outward. A coroutine steers the shot neutron. Update moves every
 * spawned particle in a straight line and tests the secondary neutrons against the active nuclei,
 * so one shot can set off further fissions up to maxChainReactions. ResetSimulation clears the
 * spawned objects and reactivates the nuclei.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NuclearFissionController : MonoBehaviour
{
    [Header("Uranium Nuclei (Chain Reaction Targets)")]
    [SerializeField] private List<Transform> uraniumNuclei = new List<Transform>();

    [Header("Prefabs")]
    [SerializeField] private Transform nutronTransform;
    [SerializeField] private Transform gammaTransform;
    [SerializeField] private Transform fissionNucleusPrefab;
    [SerializeField] private ParticleSystem energyTransform;

    [Header("Settings")]
    [SerializeField] private float neutronSpeed = 6f;
    [SerializeField] private float gammaSpeed = 10f;
    [SerializeField] private float fragmentSpeed = 3f;
    /// <summary>
    /// A particle hits a nucleus once its centre is closer than this distance in world units.
    /// </summary>
    [SerializeField] private float hitDistance = 0.5f;
    [SerializeField] private float spawnOffset = 0.1f;
    /// <summary>
    /// Counts fissions since the last reset; once the count is reached, TriggerFissionAt returns
    /// without hiding the nucleus or spawning anything.
    /// </summary>
    [SerializeField] private int maxChainReactions = 20;  // Safety cap




    private Transform currentNeutron;
    private bool isShooting = false;
    private int chainCount = 0;

    /// <summary>
    /// Holds every spawned fragment, neutron and photon; Update drops entries whose object has
    /// already been destroyed.
    /// </summary>
    private readonly List<MovingParticle> movingParticles = new List<MovingParticle>();

    // Tracks actual instantiated neutron objects for secondary-neutron hit detection.
    private readonly List<ChainNeutron> chainNeutrons = new List<ChainNeutron>();


    private Coroutine shootCoroutine;       
    /// <summary>
    /// Does nothing while a shot is in flight or when no nuclei are assigned, so at most one shot
    /// neutron exists at a time.
    /// </summary>
    public void ShootNutron()
    {
        if (isShooting) return;

        if (uraniumNuclei.Count == 0)
        {
            return;
        }

        currentNeutron = Instantiate(nutronTransform, nutronTransform.position, Quaternion.identity);
        currentNeutron.gameObject.SetActive(true);

        shootCoroutine = StartCoroutine(MoveNeutronAndDetectHit());
    }

    /// <summary>
    /// The coroutine is stopped first so it cannot move a neutron that is about to be destroyed.
    /// Energy effects are not tracked and expire on their own timer.
    /// </summary>
    public void ResetSimulation()
    {
        if (shootCoroutine != null)
        {
            StopCoroutine(shootCoroutine);
            shootCoroutine = null;   
        }

        if (currentNeutron != null)
        {
            Destroy(currentNeutron.gameObject);
            currentNeutron = null;
        }

        for (int i = movingParticles.Count - 1; i >= 0; i--)
        {
            if (movingParticles[i].transform != null)
                Destroy(movingParticles[i].transform.gameObject);
        }

        movingParticles.Clear();

        for (int i = chainNeutrons.Count - 1; i >= 0; i--)
        {
            if (chainNeutrons[i].transform != null)
                Destroy(chainNeutrons[i].transform.gameObject);
        }

        chainNeutrons.Clear();

        for (int i = 0; i < uraniumNuclei.Count; i++)
        {
            if (uraniumNuclei[i] != null)
                uraniumNuclei[i].gameObject.SetActive(true);
        }

        chainCount = 0;
        isShooting = false;
    }

    private IEnumerator MoveNeutronAndDetectHit()
    {
        isShooting = true;

        while (currentNeutron != null)
        {
            // The target is picked again every frame, so if a chain reaction hides it mid-flight
            // the neutron turns toward the next active nucleus.
            Transform targetNucleus = GetNearestActiveUranium();
            if (targetNucleus == null)
            {
                yield break;  // No nuclei left, stop animation
            }

            Vector3 direction = (targetNucleus.position - currentNeutron.position).normalized;
            // At a speed of 6 and 60 fps the neutron moves 0.1 per frame, which is less than the
            // default hitDistance of 0.5, so it always comes within range of its target.
            currentNeutron.position += direction * neutronSpeed * Time.deltaTime;


//actual collision test
            float dist = Vector3.Distance(currentNeutron.position, targetNucleus.position);
            if (dist < hitDistance)
            {
                TriggerFissionAt(targetNucleus);
                Destroy(currentNeutron.gameObject);
                currentNeutron = null;
                break;
            }

            yield return null;
        }

        isShooting = false;
        shootCoroutine = null;   // finished naturally
    }  

    private void TriggerFissionAt(Transform uranium)
    {
        if (chainCount >= maxChainReactions)
        {
            return;
        }

        chainCount++;
        // Hiding the nucleus takes it out of the target search and the secondary hit tests, so it
        // can fission only once.
        uranium.gameObject.SetActive(false);
        Vector3 spawnPos = uranium.position;

        // Spawn energy effect
        var energyIntance = Instantiate(energyTransform.transform, spawnPos, Quaternion.identity);
        energyIntance.gameObject.SetActive(true);
        Destroy(energyIntance.gameObject, 3f);
        
        // Spawn 2 Fission fragments.

        for (int i = 0; i < 2; i++)
        {
            Vector3 dir = GetTrulyRandomDirection();
            Transform fragObj = Instantiate(fissionNucleusPrefab, spawnPos + dir * spawnOffset, Random.rotation);
            RegisterMovingParticle(fragObj, dir, fragmentSpeed);
        }

        // Spawn 2-3 neutron
        int neutronCount = Random.Range(2, 4);
        // Random.Range with int bounds excludes the upper bound, so two or three neutrons are
        // spawned.
        for (int i = 0; i < neutronCount; i++)
        {
            Vector3 nDir = GetTrulyRandomDirection();
            Transform nObj = Instantiate(nutronTransform, spawnPos + nDir * spawnOffset, Quaternion.identity);
            // Each neutron is also added to chainNeutrons below, which is where Update tests it
            // for hits.
            RegisterMovingParticle(nObj, nDir, neutronSpeed);

            // Track for chain-reaction collision
            chainNeutrons.Add(new ChainNeutron(nObj, nDir));
        }

        // Spawn 1 Gamma photon.
        Vector3 gammaDir = GetTrulyRandomDirection();
        Transform gObj = Instantiate(gammaTransform, spawnPos + gammaDir * spawnOffset, Quaternion.identity);
        RegisterMovingParticle(gObj, gammaDir, gammaSpeed);
    }

    private void RegisterMovingParticle(Transform obj, Vector3 dir, float speed)
    {
        obj.gameObject.SetActive(true);
        movingParticles.Add(new MovingParticle(obj, dir.normalized, speed));
        // The six-second lifetime limits how long a particle that misses keeps flying; after that
        // its transform compares equal to null and Update removes its entry.
        Destroy(obj.gameObject, 6f);
    }

    private void Update()
    {
        for (int i = movingParticles.Count - 1; i >= 0; i--)
        {
            if (movingParticles[i].transform == null)
            {
                movingParticles.RemoveAt(i);
                continue;
            }

            movingParticles[i].transform.position +=
                movingParticles[i].direction * movingParticles[i].speed * Time.deltaTime;
        }

        // --- Secondary neutron penetration ---
        for (int i = chainNeutrons.Count - 1; i >= 0; i--)
        {
            if (chainNeutrons[i].transform == null)
            {
                chainNeutrons.RemoveAt(i);
                continue;
            }

            for (int j = 0; j < uraniumNuclei.Count; j++)
            {
                if (uraniumNuclei[j] == null || !uraniumNuclei[j].gameObject.activeSelf)
                    continue;

                if (Vector3.Distance(chainNeutrons[i].transform.position,
                                     uraniumNuclei[j].position) < hitDistance)
                {
                    TriggerFissionAt(uraniumNuclei[j]);
                    Destroy(chainNeutrons[i].transform.gameObject);
                    // TriggerFissionAt may have appended new neutrons, but they sit after index i.
                    // RemoveAt(i) therefore still removes the neutron that hit, and the new
                    // neutrons are first tested on the next frame.
                    chainNeutrons.RemoveAt(i);
                    break;
                }
            }
        }
    }

    private Transform GetNearestActiveUranium()
    {
        float minDist = float.MaxValue;
        Transform nearest = null;
        foreach (var u in uraniumNuclei)
        {
            if (u == null || !u.gameObject.activeSelf) continue;
            // Distance is measured from the template's position, where every shot starts, not from
            // the moving neutron.
            float dist = Vector3.Distance(nutronTransform.position, u.position);
            if (dist < minDist)
            {
                minDist = dist;
                nearest = u;
            }
        }
        return nearest;
    }

    private Vector3 GetTrulyRandomDirection()
    {
        // Generate a random direction in 3D space
        float x = Random.Range(-1f, 1f);
        float y = Random.Range(-1f, 1f);
        float z = Random.Range(-1f, 1f);

        // Each component is drawn from −1 to 1 and the vector is then normalized; for example,
        // (0.5, −0.5, 0) becomes about (0.707, −0.707, 0).
        Vector3 dir = new Vector3(x, y, z);

        // Guard against the zero vector
        if (dir == Vector3.zero)
            dir = Vector3.right;

        return dir.normalized;
    }



    /// <summary>
    /// Speed is in units per second, and RegisterMovingParticle normalizes the direction before it
    /// is stored.
    /// </summary>
    private class MovingParticle
    {
        public Transform transform;
        public Vector3 direction;
        public float speed;

        public MovingParticle(Transform t, Vector3 d, float s)
        {
            transform = t;
            direction = d;
            speed = s;
        }
    }

    // Tracking instantiated neutron objects
    private class ChainNeutron
    {
        public Transform transform;
        public Vector3 direction;

        public ChainNeutron(Transform t, Vector3 d)
        {
            transform = t;
            direction = d;
        }
    }
}
