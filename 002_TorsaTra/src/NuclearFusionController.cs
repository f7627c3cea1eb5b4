/*
 * Runs a looping visual model of fusion chains. Pooled particle and nucleus objects are spawned
 * and pushed toward each other, and each pair is swapped for its product once the two come within
 * a fixed distance. Start caches nucleon meshes, fills one stack-based pool per Kind, seeds
 * ambient particles, and then launches chain coroutines either repeatedly or once. Each chain
 * fuses two protons into deuterium, deuterium plus a proton into tritium, and two tritium into
 * helium-4 plus two neutrons; then it sends electrons to meet the chain's positron, which yields
 * gammas. Every object goes back through Release, and the static ParticleBody.All list of enabled
 * bodies drives both the containment force and the population cap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class NuclearFusionController : MonoBehaviour
{

    #region INITIALIZATION
    // =============================
    // CONFIG
    // =============================
    [Header("Optional background noise")]
    public ParticleSystem backgroundNoise;

    /// <summary>
    /// Each prefab is instantiated for its pool and gets a ParticleBody, a Rigidbody and a trigger
    /// SphereCollider if missing. The proton and neutron prefabs also supply the mesh and material
    /// for the nucleon spheres inside composite nuclei.
    /// </summary>
    [Header("Prefabs (free particles use these)")]
    public GameObject protonPrefab;
    public GameObject neutronPrefab;
    public GameObject positronPrefab;
    public GameObject electronPrefab;
    public GameObject gammaPrefab;

    /// <summary>
    /// These counts are the whole supply, since pools never grow. Once a pool is empty, SpawnFree
    /// and SpawnNucleus return null, and several chain steps then end their chain early.
    /// </summary>
    [Header("Pooling (warm-up counts)")]
    public int poolProtons = 120;
    public int poolNeutrons = 80;
    public int poolPositrons = 40;
    public int poolElectrons = 80;
    public int poolGammas = 60;
    public int poolDeuteriumNuclei = 30;
    public int poolTritiumNuclei = 20;
    public int poolHelium4Nuclei = 12;

    [Header("Continuous fusion")]
    public bool continuous = true;
    /// <summary>
    /// ChainSpawner waits this many seconds between checks, and a check starts a new chain only
    /// while fewer than maxConcurrentChains are running.
    /// </summary>
    public float chainStartInterval = 1.8f;     // time between starting new chains
    public int maxConcurrentChains = 4;        // cap concurrent chains

    [Header("Ambient (visual noise)")]
    public int ambientProtons = 20;
    public int ambientElectrons = 10;

    [Header("Motion (make it slow by lowering speeds + increasing pauses)")]
    public float spawnSeparation = 2.5f;       // initial distance between pairs
    public float headOnSpeed = 1.1f;           // move toward collision
    public float ejectSpeed = 1.5f;            // eject neutrons/positrons/gammas
    public float idleDrift = 0.25f;            // after pairing, nucleus drifts
    [Tooltip("Extra pause between steps so you can watch the process.")]
    public float stepPause = 0.8f;
    /// <summary>
    /// Compared as a squared distance, so 0.25 means centres within 0.25 units (0.0625 squared).
    /// Used both for fusing pairs and for electron–positron contact.
    /// </summary>
    public float fuseDistance = 0.25f;         // distance for “combine”
    /// <summary>
    /// If a pair has not come within fuseDistance in this many seconds, the chain releases both and
    /// ends.
    /// </summary>
    public float stepTimeout = 8f;             // safety

    [Header("Composite nucleus visuals")]
    public float nucleonSpacing = 0.22f;       // distance between nucleons
    public float nucleonVisualScale = 0.12f;   // small spheres

    [Header("Containment (optional)")]
    public bool keepInsideSphere = true;
    public float containRadius = 6f;
    public float containForce = 6f;

    [Header("Cleanup")]
    public float neutronLifetime = 6f;
    public float gammaLifetime = 3f;
    [Tooltip("Hard cap: if too many bodies, transient ones get recycled first.")]
    public int maxBodies = 400;

    [Header("He4 cap")]
    [Tooltip("Max number of active He4 nuclei. Oldest He4 is recycled when exceeding this.")]
    public int maxActiveHe4 = 6;

    // =============================
    // He4 -> e- -> annihilate
    // =============================
    [Header("He4 -> e- ejection + annihilation (YOUR REQUEST)")]
    [Tooltip("How many electrons eject right when He4 is created.")]
    public int electronsEjectedOnHe4 = 2;
    [Tooltip("Initial 'eject' speed given to the electrons spawned at He4 formation.")]
    public float he4ElectronEjectSpeed = 1.2f;
    /// <summary>
    /// Phase A only waits this long while the spawn velocity carries the electron. Time.deltaTime
    /// is summed, so this is scaled game time.
    /// </summary>
    [Tooltip("How long electrons spend in 'eject' motion before they start homing to the positron.")]
    public float he4ElectronEjectTime = 0.35f;
    [Tooltip("Electron homing speed toward positron after eject phase.")]
    public float electronHomingSpeed = 1.6f;
    /// <summary>
    /// Used twice: the chain stops waiting after this long, and each electron homes for up to this
    /// long after its eject phase. An electron can therefore outlive the chain's wait by about
    /// he4ElectronEjectTime.
    /// </summary>
    [Tooltip("Max time allowed for the annihilation attempt after He4 formation.")]
    public float annihilationTimeout = 6f;
    [Tooltip("If true, spawn 2 gammas in opposite directions; otherwise spawn 1.")]
    public bool spawnTwoGammas = true;

    // =============================
    // RUNTIME
    // =============================
    private int _activeChains;
    /// <summary>
    /// Parent of every pooled object while inactive. Release reparents objects here, and the spawn
    /// methods detach them to the scene root.
    /// </summary>
    private Transform _poolRoot;

    /// <summary>
    /// One pool per Kind, filled in WarmPools. Release deactivates an object but does not push it
    /// back if its Kind has no entry here.
    /// </summary>
    private readonly Dictionary<Kind, SimplePool> _pools = new();
    /// <summary>
    /// He4 nuclei in creation order for TrackHe4. Entries may already be inactive when dequeued,
    /// which the cap loop checks.
    /// </summary>
    private readonly Queue<ParticleBody> _activeHe4Queue = new();

    /// <summary>
    /// Taken from the proton and neutron prefabs before pools are warmed. These stay null when a
    /// prefab has no mesh or renderer, and the nucleon spheres then draw nothing.
    /// </summary>
    private Mesh _protonMesh, _neutronMesh;
    private Material _protonMat, _neutronMat;

    void Start()
    {
        if (backgroundNoise != null) backgroundNoise.Play();

        _poolRoot = new GameObject("POOLS").transform;
        _poolRoot.SetParent(transform, false);

        // Must run before WarmPools, because building nucleus objects copies these cached meshes
        // and materials into the nucleon spheres.
        CacheNucleonVisualSources();
        WarmPools();

        // Ambient particles come from the same pools as chain particles, so they reduce what
        // chains can spawn. They start within 85% of containRadius with a slow random drift.
        for (int i = 0; i < ambientProtons; i++)
            SpawnFree(Kind.Proton, RandomInsideCore(), Random.onUnitSphere * idleDrift);
        for (int i = 0; i < ambientElectrons; i++)
            SpawnFree(Kind.Electron, RandomInsideCore(), Random.onUnitSphere * idleDrift);

        if (continuous) StartCoroutine(ChainSpawner());
        else StartCoroutine(FusionChainInstance());
    }

    void FixedUpdate()
    {
        if (keepInsideSphere)
        {
            var all = ParticleBody.All;
            // Walks backwards so that removing destroyed (null) entries does not skip the next
            // item.
            for (int i = all.Count - 1; i >= 0; i--)
            {
                var p = all[i];
                if (p == null) { all.RemoveAt(i); continue; }
                if (p.Rb == null) continue;

                Vector3 local = transform.InverseTransformPoint(p.transform.position);
                if (local.magnitude > containRadius)
                {
                    // The push points at the controller's world position and is normalized, so its
                    // strength is containForce however far out the particle is.
                    Vector3 dir = (transform.position - p.transform.position).normalized;
                    p.Rb.AddForce(dir * containForce, ForceMode.Acceleration);
                }
            }
        }
    }

    private IEnumerator ChainSpawner()
    {
        while (true)
        {
            if (_activeChains < maxConcurrentChains)
            {
                // The counter rises here before the chain starts, and FusionChainInstance's
                // finally block lowers it when that chain ends.
                _activeChains++;
                StartCoroutine(FusionChainInstance());
            }

            yield return new WaitForSeconds(chainStartInterval);

            // Optional: “population cap”
            EnforcePopulationLimit();
        }
    }
    #endregion

    #region GAME LOGIC
    // =============================
    // ONE FULL FUSION CHAIN (ends with he4 -> 2e- eject -> collide w/ e+ -> gammas)
    // =============================
    private IEnumerator FusionChainInstance()
    {
        // Set by the electron coroutines through a lambda that captures this local, so the wait
        // loop below sees the change.
        bool annihilated = false;
        ParticleBody positron = null;

        // The finally block gives back the chain slot and un-reserves a surviving positron on
        // every yield break or normal finish.
        try
        {
            // ---------- STEP 1: p + p -> Deuterium ----------
            Vector3 axis = Random.onUnitSphere;
            var pA = SpawnFree(Kind.Proton, transform.position + axis * (spawnSeparation * 0.5f), Vector3.zero);
            var pB = SpawnFree(Kind.Proton, transform.position - axis * (spawnSeparation * 0.5f), Vector3.zero);
            // If only one proton could be taken it is put back; Release ignores null.
            if (pA == null || pB == null) { Release(pA); Release(pB); yield break; }

            pA.Rb.linearVelocity = -axis * headOnSpeed;
            pB.Rb.linearVelocity = axis * headOnSpeed;

            bool ok = false;
            // WaitUntilClose reports through the callback. ok stays false unless the pair came
            // within fuseDistance before stepTimeout.
            yield return StartCoroutine(WaitUntilClose(pA, pB, stepTimeout, r => ok = r));
            if (!ok) { Release(pA); Release(pB); yield break; }

            // The midpoint must be read before Release, because Release moves objects under the
            // pool root.
            Vector3 p1 = Midpoint(pA, pB);
            Release(pA); Release(pB);

            var deuterium = SpawnNucleus(Kind.Deuterium, p1, Random.onUnitSphere * idleDrift);
            if (deuterium == null) yield break;

            // ---------- STEP 2: d + p -> Tritium ----------
            positron = SpawnFree(Kind.Positron, p1 + Random.insideUnitSphere * 0.12f, Random.onUnitSphere * ejectSpeed);
            // The positron is spawned now but used only after helium-4 forms; Reserved keeps
            // EnforcePopulationLimit from recycling it meanwhile. With no positron available, the
            // chain still runs but skips annihilation.
            if (positron != null)
            {
                // positron "reserved" so nothing weirdly cancels annihilation
                positron.Reserved = true;
                positron.Consumed = false;
            }
            yield return new WaitForSeconds(stepPause);

            var pC = SpawnFree(Kind.Proton, deuterium.transform.position + Random.onUnitSphere * spawnSeparation, Vector3.zero);
            if (pC == null) { Release(deuterium); yield break; }

            // Both bodies get headOnSpeed along the line joining them, so they close at twice that
            // speed, for example 2.2 units per second with the default 1.1.
            Vector3 dirDP = (deuterium.transform.position - pC.transform.position).normalized;
            pC.Rb.linearVelocity = dirDP * headOnSpeed;
            deuterium.Rb.linearVelocity = -dirDP * headOnSpeed;

            ok = false;
            yield return StartCoroutine(WaitUntilClose(deuterium, pC, stepTimeout, r => ok = r));
            if (!ok) { Release(deuterium); Release(pC); yield break; }

            Vector3 p2 = Midpoint(deuterium, pC);
            Release(deuterium);
            Release(pC);

            var tritiumA = SpawnNucleus(Kind.Tritium, p2, Random.onUnitSphere * idleDrift);
            if (tritiumA == null) yield break;
            yield return new WaitForSeconds(stepPause);

            // ---------- STEP 3: t + t -> He4 + 2 neutrons ----------
            var tritiumB = SpawnNucleus(Kind.Tritium, tritiumA.transform.position + Random.onUnitSphere * spawnSeparation, Vector3.zero);
            // The second tritium comes straight from the pool rather than from fusion, placed
            // spawnSeparation away from the first.
            if (tritiumB == null) { Release(tritiumA); yield break; }

            // dirTT points from A to B; A moves along it and B moves against it.
            Vector3 dirTT = (tritiumB.transform.position - tritiumA.transform.position).normalized;
            tritiumA.Rb.linearVelocity = dirTT * headOnSpeed;
            tritiumB.Rb.linearVelocity = -dirTT * headOnSpeed;

            ok = false;
            yield return StartCoroutine(WaitUntilClose(tritiumA, tritiumB, stepTimeout, r => ok = r));
            if (!ok) { Release(tritiumA); Release(tritiumB); yield break; }

            Vector3 p3 = Midpoint(tritiumA, tritiumB);
            Release(tritiumA);
            Release(tritiumB);

            // He4 - keep it waiting (NO reservation checks that block annihilation)
            var he4 = SpawnNucleus(Kind.Helium4, p3, Random.onUnitSphere * (idleDrift * 0.4f));
            // May release the oldest He4 to respect maxActiveHe4. A null He4 from an empty pool is
            // ignored, and the chain continues.
            TrackHe4(he4);

            // 2 neutrons out
            var n1 = SpawnFree(Kind.Neutron, p3 + Random.insideUnitSphere * 0.05f, Random.onUnitSphere * ejectSpeed);
            var n2 = SpawnFree(Kind.Neutron, p3 + Random.insideUnitSphere * 0.05f, Random.onUnitSphere * ejectSpeed);
            // Each neutron returns to its pool after neutronLifetime; ReleaseAfter exits at once
            // for a null neutron.
            StartCoroutine(ReleaseAfter(n1, neutronLifetime));
            StartCoroutine(ReleaseAfter(n2, neutronLifetime));

            // ---------- He4 immediately ejects electrons and they collide with the positron ----------
            if (positron != null && positron.gameObject.activeSelf)
            {
                // Mathf.Max guards against a negative setting. Every electron targets the same
                // positron and shares the one callback, so any single success ends the wait below.
                for (int i = 0; i < Mathf.Max(0, electronsEjectedOnHe4); i++)
                {
                    StartCoroutine(EjectElectronFromHe4AndAnnihilate(
                        spawnPos: p3,
                        positron: positron,
                        onAnnihilated: () => annihilated = true
                    ));
                }
            }

            // wait for annihilation to happen (or give up)
            float t0 = Time.time;
            // The wait also ends once the positron is inactive, which happens when an electron
            // releases it on contact.
            while (!annihilated &&
                   positron != null &&
                   positron.gameObject.activeSelf &&
                   Time.time - t0 < annihilationTimeout)
            {
                yield return null;
            }

            // if we failed, release reservation so positron stays "idle" but doesn't deadlock
            if (!annihilated && positron != null && positron.gameObject.activeSelf)
            {
                // After a failure the positron stays in the scene unreserved, so
                // EnforcePopulationLimit may later recycle it.
                positron.Reserved = false;
            }
        }
        finally
        {
            // Clamped at zero because a run started from Start's non-continuous branch never
            // incremented the counter.
            _activeChains = Mathf.Max(0, _activeChains - 1);

            // Repeats the un-reserve for exits that skip the check at the end of the try block.
            if (!annihilated && positron != null && positron.gameObject.activeSelf)
                positron.Reserved = false;
        }
    }

    // =============================
    // ELECTRON EJECTION + ANNIHILATION
    // =============================
    private IEnumerator EjectElectronFromHe4AndAnnihilate(
        Vector3 spawnPos,
        ParticleBody positron,
        System.Action onAnnihilated)
    {
        // Several of these run at once against one positron. The first electron within
        // fuseDistance annihilates it, and the rest find it inactive and release themselves.
        if (positron == null || !positron.gameObject.activeSelf) yield break;

        // Spawn an electron right at He4 formation position
        ParticleBody eMinus = SpawnFree(Kind.Electron, spawnPos + Random.insideUnitSphere * 0.08f, Random.onUnitSphere * he4ElectronEjectSpeed);
        // An empty electron pool ends only this electron's attempt; the others carry on.
        if (eMinus == null) yield break;

        // Reserved keeps the electron out of the population cap while it is in flight.
        eMinus.Reserved = true;
        eMinus.Consumed = false;

        // Ensure positron isn't also consumed by other logic
        positron.Reserved = true;
        // If another electron has already claimed the positron, this electron goes straight back
        // to the pool.
        if (positron.Consumed) { Release(eMinus); yield break; }

        // Phase A: pure "eject" (a tiny straight hop out)
        float t = 0f;
        while (t < he4ElectronEjectTime)
        {
            // Breaking early here makes the homing loop exit at once, and the electron is then
            // released after it.
            if (positron == null || !positron.gameObject.activeSelf || positron.Consumed) break;
            t += Time.deltaTime;
            // No special forces; it already has initial velocity from pool spawn
            yield return null;
        }

        // Phase B: home into positron until collision happens
        float fuseDistSqr = fuseDistance * fuseDistance;
        // The homing window starts after the eject phase and is measured with Time.time.
        float start = Time.time;

        while (Time.time - start < annihilationTimeout)
        {
            if (eMinus == null || !eMinus.gameObject.activeSelf ||
                positron == null || !positron.gameObject.activeSelf || positron.Consumed)
                break;

            Vector3 delta = positron.transform.position - eMinus.transform.position;
            if (delta.sqrMagnitude <= fuseDistSqr)
            {
                // Collision "confirmed" by distance
                if (positron.Consumed) { Release(eMinus); yield break; }
                // Release clears Consumed again, so later electrons are stopped by the positron
                // being inactive rather than by this flag.
                positron.Consumed = true;

                // Spawn 1–2 gammas at collision site
                Vector3 p = 0.5f * (positron.transform.position + eMinus.transform.position);

                // Release both particles back to pool (destroyed-ish visually)
                Release(eMinus);
                // Deactivating the positron is what the chain's wait loop and the other electrons
                // check; the contact point p was read before both releases moved the objects.
                Release(positron);

                if (spawnTwoGammas)
                {
                    // One random direction and its opposite, both at 1.7 × ejectSpeed, for example
                    // 2.55 units per second with the default 1.5.
                    Vector3 dir = Random.onUnitSphere;
                    var g1 = SpawnFree(Kind.Gamma, p, dir * (ejectSpeed * 1.7f));
                    var g2 = SpawnFree(Kind.Gamma, p, -dir * (ejectSpeed * 1.7f));
                    StartCoroutine(ReleaseAfter(g1, gammaLifetime));
                    StartCoroutine(ReleaseAfter(g2, gammaLifetime));
                }
                else
                {
                    var g = SpawnFree(Kind.Gamma, p, Random.onUnitSphere * (ejectSpeed * 1.7f));
                    StartCoroutine(ReleaseAfter(g, gammaLifetime));
                }

                // Invoked after the positron is released, so the chain sees both the flag and an
                // inactive positron.
                onAnnihilated?.Invoke();
                yield break;
            }

            // Homing velocity toward positron
            if (eMinus.Rb != null)
            {
                // The velocity is overwritten every frame, so homing is a straight pursuit at
                // constant speed rather than a force.
                Vector3 dir = delta.normalized;
                eMinus.Rb.linearVelocity = dir * electronHomingSpeed;
            }

            yield return null;
        }

        // Timeout: release electron only (do NOT spam gammas)
        if (eMinus != null && eMinus.gameObject.activeSelf) Release(eMinus);

        // Restore positron so it isn't stuck forever
        if (positron != null && positron.gameObject.activeSelf && !positron.Consumed)
        {
            // Every electron that times out runs this, so the positron is un-reserved as soon as
            // the first one gives up.
            positron.Reserved = false;
        }
    }
    #endregion

    #region POOLING
    // =============================
    // POOLING
    // =============================
    private class SimplePool
    {
        public readonly Kind Kind;
        public readonly Transform Root;
        /// <summary>
        /// LIFO, so the most recently released object is reused first. There is no duplicate check,
        /// so each object must be pushed once; Release ensures this by returning early for inactive
        /// objects.
        /// </summary>
        private readonly Stack<GameObject> _stack = new(64);

        public SimplePool(Kind kind, Transform root)
        {
            Kind = kind;
            Root = root;
        }

        public void Push(GameObject go)
        {
            if (go == null) return;
            _stack.Push(go);
        }

        public bool TryPop(out GameObject go)
        {
            if (_stack.Count > 0)
            {
                go = _stack.Pop();
                return true;
            }
            go = null;
            return false;
        }
    }

    /// <summary>
    /// Free-particle pools are cloned from prefabs, while nucleus pools are assembled in code.
    /// </summary>
    private void WarmPools()
    {
        CreatePool(Kind.Proton, protonPrefab, poolProtons);
        CreatePool(Kind.Neutron, neutronPrefab, poolNeutrons);
        CreatePool(Kind.Positron, positronPrefab, poolPositrons);
        CreatePool(Kind.Electron, electronPrefab, poolElectrons);
        CreatePool(Kind.Gamma, gammaPrefab, poolGammas);

        CreateNucleusPool(Kind.Deuterium, poolDeuteriumNuclei);
        CreateNucleusPool(Kind.Tritium, poolTritiumNuclei);
        CreateNucleusPool(Kind.Helium4, poolHelium4Nuclei);
    }

    private void CreatePool(Kind kind, GameObject prefab, int count)
    {
        var pool = new SimplePool(kind, _poolRoot);
        _pools[kind] = pool;

        for (int i = 0; i < count; i++)
        {
            // A missing prefab makes Instantiate throw here.
            var go = Instantiate(prefab, _poolRoot);
            go.name = $"{kind}_Pooled";

            var body = go.GetComponent<ParticleBody>();
            if (body == null) body = go.AddComponent<ParticleBody>();
            // Init sets up the Rigidbody, trigger collider and mass for this Kind.
            body.Init(this, kind);

            // Deactivating fires OnDisable, which takes pooled objects out of ParticleBody.All.
            go.SetActive(false);
            pool.Push(go);
        }
    }

    private void CreateNucleusPool(Kind nucleusKind, int count)
    {
        var pool = new SimplePool(nucleusKind, _poolRoot);
        _pools[nucleusKind] = pool;

        for (int i = 0; i < count; i++)
        {
            var go = BuildNucleusObject(nucleusKind);
            // The nucleus is built at the origin and parented with worldPositionStays false, so it
            // sits at the pool root's position.
            go.transform.SetParent(_poolRoot, false);
            go.name = $"{nucleusKind}_NucleusPooled";
            go.SetActive(false);
            pool.Push(go);
        }
    }

    private GameObject BuildNucleusObject(Kind nucleusKind)
    {
        var root = new GameObject(nucleusKind.ToString());

        // Script ref
        var body = root.AddComponent<ParticleBody>();
        // Init adds a SphereCollider, so the lookup below finds one.
        body.Init(this, nucleusKind);

        // BETTER COLLIDER FOR CLICKING / OVERLAP
        var col = root.GetComponent<SphereCollider>();
        if (col != null)
        {
            col.isTrigger = true;

            // With nucleonSpacing 0.22 the radii are 0.198 for deuterium, 0.242 for tritium and
            // 0.275 for helium-4.
            float colliderRadius = nucleusKind switch
            {
                Kind.Deuterium => nucleonSpacing * 0.9f,
                Kind.Tritium => nucleonSpacing * 1.1f,
                Kind.Helium4 => nucleonSpacing * 1.25f,
                _ => nucleonSpacing
            };

            col.radius = colliderRadius;
        }

        switch (nucleusKind)
        {
            case Kind.Deuterium:
                // One proton and one neutron, nucleonSpacing apart on the x axis.
                AddNucleonVisual(root.transform, true, new Vector3(-nucleonSpacing * 0.5f, 0, 0));
                AddNucleonVisual(root.transform, false, new Vector3(nucleonSpacing * 0.5f, 0, 0));
                break;

            case Kind.Tritium:
                // A proton on top and two neutrons below it, forming a triangle.
                AddNucleonVisual(root.transform, true, new Vector3(0, nucleonSpacing * 0.55f, 0));
                AddNucleonVisual(root.transform, false, new Vector3(-nucleonSpacing * 0.5f, -nucleonSpacing * 0.35f, 0));
                AddNucleonVisual(root.transform, false, new Vector3(nucleonSpacing * 0.5f, -nucleonSpacing * 0.35f, 0));
                break;

            case Kind.Helium4:
                // A square of side nucleonSpacing, with protons on the lower row and neutrons on
                // the upper row.
                AddNucleonVisual(root.transform, true, new Vector3(-nucleonSpacing * 0.5f, -nucleonSpacing * 0.5f, 0));
                AddNucleonVisual(root.transform, true, new Vector3(nucleonSpacing * 0.5f, -nucleonSpacing * 0.5f, 0));
                AddNucleonVisual(root.transform, false, new Vector3(-nucleonSpacing * 0.5f, nucleonSpacing * 0.5f, 0));
                AddNucleonVisual(root.transform, false, new Vector3(nucleonSpacing * 0.5f, nucleonSpacing * 0.5f, 0));
                break;
        }

        return root;
    }

    private void CacheNucleonVisualSources()
    {
        if (protonPrefab != null)
        {
            // GetComponentInChildren also checks the prefab root, and the first mesh and renderer
            // found are used.
            var mf = protonPrefab.GetComponentInChildren<MeshFilter>();
            var mr = protonPrefab.GetComponentInChildren<Renderer>();
            _protonMesh = mf != null ? mf.sharedMesh : null;
            _protonMat = mr != null ? mr.sharedMaterial : null;
        }

        if (neutronPrefab != null)
        {
            var mf = neutronPrefab.GetComponentInChildren<MeshFilter>();
            var mr = neutronPrefab.GetComponentInChildren<Renderer>();
            _neutronMesh = mf != null ? mf.sharedMesh : null;
            _neutronMat = mr != null ? mr.sharedMaterial : null;
        }
    }

    private void AddNucleonVisual(Transform parent, bool isProton, Vector3 localPos)
    {
        // Visual children carry only a MeshFilter and a MeshRenderer, so they follow the nucleus
        // root without taking part in physics.
        var go = new GameObject(isProton ? "ProtonVisual" : "NeutronVisual");
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one * nucleonVisualScale;

        var mf = go.AddComponent<MeshFilter>();
        var mr = go.AddComponent<MeshRenderer>();

        mf.sharedMesh = isProton ? _protonMesh : _neutronMesh;
        mr.sharedMaterial = isProton ? _protonMat : _neutronMat;
    }

    private ParticleBody SpawnFree(Kind kind, Vector3 worldPos, Vector3 velocity)
    {
        // Null means the pool is missing or empty; GetFromPool has already logged a warning.
        var go = GetFromPool(kind);
        if (go == null) return null;

        // Detaching from the pool root makes the position below a world position and stops the
        // body following the controller.
        go.transform.SetParent(null);
        go.transform.position = worldPos;
        go.transform.rotation = Quaternion.identity;
        // Activating re-adds the body to ParticleBody.All through OnEnable.
        go.SetActive(true);

        var body = go.GetComponent<ParticleBody>();
        // Clears velocity and constraints left from earlier use before the new velocity is
        // applied.
        ResetRB(body);
        body.Kind = kind;
        // Reused objects must not carry over reservation or consumption from a previous chain.
        body.Reserved = false;
        body.Consumed = false;

        if (body.Rb != null) body.Rb.linearVelocity = velocity;
        return body;
    }

    /// <summary>
    /// Same steps as SpawnFree, used for the three nucleus kinds.
    /// </summary>
    private ParticleBody SpawnNucleus(Kind nucleusKind, Vector3 worldPos, Vector3 velocity)
    {
        var go = GetFromPool(nucleusKind);
        if (go == null) return null;

        go.transform.SetParent(null);
        go.transform.position = worldPos;
        go.transform.rotation = Quaternion.identity;
        go.SetActive(true);

        var body = go.GetComponent<ParticleBody>();
        ResetRB(body);
        body.Kind = nucleusKind;
        body.Reserved = false;
        body.Consumed = false;

        if (body.Rb != null) body.Rb.linearVelocity = velocity;
        return body;
    }

    private void Release(ParticleBody body)
    {
        if (body == null) return;

        // Flags are cleared even for a body that is already inactive.
        body.Reserved = false;
        body.Consumed = false;

        var go = body.gameObject;
        // An inactive object counts as already pooled; returning here keeps it from being pushed
        // twice onto the stack.
        if (!go.activeSelf) return;

        ResetRB(body);
        // With worldPositionStays false the local position is kept, so the world position jumps;
        // this is why callers read positions before releasing.
        go.transform.SetParent(_poolRoot, false);
        go.SetActive(false);

        if (_pools.TryGetValue(body.Kind, out var pool))
            pool.Push(go);
    }

    private IEnumerator ReleaseAfter(ParticleBody body, float seconds)
    {
        // After the wait, Release returns early if the body was already deactivated.
        if (body == null) yield break;
        yield return new WaitForSeconds(seconds);
        Release(body);
    }

    private GameObject GetFromPool(Kind kind)
    {
        if (!_pools.TryGetValue(kind, out var pool))
        {
            Debug.LogWarning($"No pool for {kind}. Did you warm it?");
            return null;
        }

        if (!pool.TryPop(out var go))
        {
            Debug.LogWarning($"Pool empty for {kind}. Increase warm count.");
            return null;
        }

        return go;
    }

    private void ResetRB(ParticleBody body)
    {
        if (body == null || body.Rb == null) return;
        body.Rb.useGravity = false;
        body.Rb.isKinematic = false;
        body.Rb.constraints = RigidbodyConstraints.None;
        body.Rb.linearVelocity = Vector3.zero;
        body.Rb.angularVelocity = Vector3.zero;
        // Wakes the body so that a velocity set right after the reset takes effect even if the
        // body was asleep.
        body.Rb.WakeUp();
    }

    private void TrackHe4(ParticleBody he4)
    {
        if (he4 == null) return;
        _activeHe4Queue.Enqueue(he4);

        // With maxActiveHe4 set to 0, each new He4 is released as soon as it is tracked.
        while (_activeHe4Queue.Count > maxActiveHe4)
        {
            var old = _activeHe4Queue.Dequeue();
            // An entry that is already inactive is dropped without calling Release.
            if (old != null && old.gameObject.activeSelf)
                Release(old);
        }
    }

    private void EnforcePopulationLimit()
    {
        var all = ParticleBody.All;
        // All holds only enabled bodies, so this is the live count. For example, 410 bodies
        // against a cap of 400 gives an overflow of 10.
        if (all.Count <= maxBodies) return;

        int overflow = all.Count - maxBodies;
        // Scans in the order the bodies were enabled and stops once the overflow reaches zero.
        for (int i = 0; i < all.Count && overflow > 0; i++)
        {
            var p = all[i];
            if (p == null) continue;
            // Skips chain positrons and in-flight electrons, which carry Reserved.
            if (p.Reserved) continue;

            if (p.Kind == Kind.Gamma || p.Kind == Kind.Neutron || p.Kind == Kind.Electron || p.Kind == Kind.Positron)
            {
                Release(p);
                overflow--;
            }
        }
    }

    private IEnumerator WaitUntilClose(ParticleBody a, ParticleBody b, float timeout, System.Action<bool> done)
    {
        float t0 = Time.time;
        // Squared distances avoid a square root each frame.
        float fuseDistSqr = fuseDistance * fuseDistance;

        // Reports false as soon as either body is destroyed or deactivated, for example when it is
        // released elsewhere.
        while (a != null && b != null && a.gameObject.activeSelf && b.gameObject.activeSelf)
        {
            Vector3 d = a.transform.position - b.transform.position;
            if (d.sqrMagnitude <= fuseDistSqr)
            {
                done?.Invoke(true);
                yield break;
            }

            // The strict comparison means a frame landing exactly on the timeout is still checked
            // once more.
            if (Time.time - t0 > timeout)
            {
                done?.Invoke(false);
                yield break;
            }

            yield return null;
        }
        done?.Invoke(false);
    }

    private Vector3 RandomInsideCore()
    {
        // This is a world-space offset, so containRadius 6 gives up to 5.1 units regardless of the
        // controller's scale, unlike the containment test.
        return transform.position + Random.insideUnitSphere * (containRadius * 0.85f);
    }

    private Vector3 Midpoint(ParticleBody a, ParticleBody b)
    {
        return 0.5f * (a.transform.position + b.transform.position);
    }
    #endregion

    #region TYPES
    /// <summary>
    /// Per-object state read by the controller: Reserved keeps a body out of
    /// EnforcePopulationLimit, and Consumed marks a positron already claimed by an electron.
    /// </summary>
    public class ParticleBody : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every controller in the scene; it holds bodies only while
        /// they are enabled.
        /// </summary>
        public static readonly List<ParticleBody> All = new();

        private NuclearFusionController _controller;

        public NuclearFusionController.Kind Kind { get; set; }
        public bool Reserved { get; set; }
        public bool Consumed { get; set; }
        public Rigidbody Rb { get; private set; }

        public void Init(NuclearFusionController controller, NuclearFusionController.Kind kind)
        {
            _controller = controller;
            Kind = kind;

            Reserved = false;
            Consumed = false;

            // An existing Rigidbody is reused; continuous collision detection reduces tunnelling
            // at speed.
            Rb = GetComponent<Rigidbody>();
            if (Rb == null) Rb = gameObject.AddComponent<Rigidbody>();
            Rb.useGravity = false;
            Rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

            var col = GetComponent<SphereCollider>();
            if (col == null) col = gameObject.AddComponent<SphereCollider>();
            // Trigger colliders let bodies pass through each other, and all fusing and
            // annihilation is decided by the controller's distance checks.
            col.isTrigger = true;

            // Mass by kind (simple body)
            Rb.mass = kind switch
            {
                NuclearFusionController.Kind.Proton => 1f,
                NuclearFusionController.Kind.Neutron => 1f,
                NuclearFusionController.Kind.Deuterium => 2f,
                NuclearFusionController.Kind.Tritium => 3f,
                NuclearFusionController.Kind.Helium4 => 4f,
                _ => 0.2f, // positron/electron/gamma light
            };
        }

        void OnEnable()
        {
            // The Contains check keeps a single entry per body; both it and Remove scan the whole
            // list.
            if (!All.Contains(this)) All.Add(this);
        }

        void OnDisable()
        {
            All.Remove(this);
        }
    }

    /// <summary>
    /// Used as the pool dictionary key and to choose mass, collider radius and cleanup eligibility.
    /// </summary>
    public enum Kind
    {
        Proton = 0,
        Deuterium = 1,
        Tritium = 2,
        Helium4 = 3,
        Neutron = 4,
        Positron = 5,
        Electron = 6,
        Gamma = 7,
    }
    #endregion
}
