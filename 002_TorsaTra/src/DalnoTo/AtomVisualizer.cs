/*
 * Each Rebuild destroys the previous build and lays out a fresh one from the given counts. Protons
 * come first and neutrons follow on a spiral. Electrons are split into shells by capacity, and
 * each shell gets a ring plus a spinning root that carries its electrons. The halo radius comes
 * from how many shell roots were just built, so UpdateHalo must run after BuildElectrons.
 */
using System.Collections.Generic;
using UnityEngine;

// World-space atom visual: protons/neutrons cluster into a central nucleus, electrons
// sit on layered shells, each shell with an orbit ring and a spinning shell root.
namespace DalnoTo
{
    public class AtomVisualizer : MonoBehaviour
    {
        [Header("Prefabs — world-space (SpriteRenderer / Mesh, NOT UI Image)")]
        [SerializeField] private GameObject protonPrefab;
        [SerializeField] private GameObject neutronPrefab;
        [Tooltip("ইলেকট্রন — একটি glowing (emissive/unlit) sphere. Trail ঐচ্ছিক।")]
        [SerializeField] private GameObject electronPrefab;
        [Tooltip("LineRenderer + OrbitRing script যুক্ত prefab")]
        [SerializeField] private OrbitRing orbitRingPrefab;
        [Header("Optional charge halo (a child OrbitRing, localPos 0)")]
        [SerializeField] private OrbitRing chargeHalo;
        [SerializeField] private Color neutralColor = new Color(0.3f, 0.88f, 0.55f);
        [SerializeField] private Color ionColor = new Color(1f, 0.36f, 0.42f);

        [Header("Shell layout (Bohr–Bury). Radii are in THIS object's local units")]
        [SerializeField] private int[] shellCapacities = { 2, 8, 8, 2 };  // K, L, M, N
        [SerializeField] private float firstShellRadius = 1.4f;
        [SerializeField] private float shellSpacing = 0.75f;
        [SerializeField] private float nucleonClusterRadius = 0.4f;
        [SerializeField] private Color orbitColor = new Color(0.55f, 0.68f, 1f, 0.7f);
        [SerializeField] private float orbitWidth = 0.03f;

        [Header("Orbit speed (deg/sec — inner shells spin faster)")]
        [SerializeField] private float baseSpeed = 60f;
        [SerializeField] private float speedFalloffPerShell = 12f;
        [SerializeField] private float minSpeed = 12f;

        [Header("Rendering")]
        [Tooltip("ছায়া বন্ধ রাখো — glowing orb-এ ছায়া দরকার নেই (ghost/shadow এড়াতে)")]
        [SerializeField] private bool disableShadows = true;

        /// <summary>
        /// These lists own every object this script spawns, so ClearList destroys exactly the
        /// previous build. The charge halo comes from the Inspector and is only reused.
        /// </summary>
        private readonly List<GameObject> _nucleons = new List<GameObject>();
        private readonly List<GameObject> _shellRoots = new List<GameObject>();
        private readonly List<GameObject> _rings = new List<GameObject>();

        public void Rebuild(int protons, int neutrons, int electrons, int charge)
        {
            BuildNucleus(protons, neutrons);
            BuildElectrons(electrons);
            UpdateHalo(protons + neutrons + electrons > 0, charge);
        }

        private void BuildNucleus(int protons, int neutrons)
        {
            ClearList(_nucleons);
            int total = protons + neutrons;

            // Protons first (indices 0..protons-1), neutrons after, placed along
            // golden-angle turns in a growing cluster.
            for (int i = 0; i < total; i++)
            {
                var prefab = i < protons ? protonPrefab : neutronPrefab;
                // A missing prefab skips its slot, but the index still advances, so later nucleons
                // keep their positions.
                if (prefab == null) continue;

                float turn = i * 2.399963229728653f;
                // Each index turns by the golden angle and moves 0.05 further out, up to the
                // cluster radius. For example, i = 0 sits at 0.04 and i = 7 at 0.39. From i = 8
                // on, every nucleon lies on the 0.4 circle.
                float clusterR = Mathf.Min(0.04f + i * 0.05f, nucleonClusterRadius);
                var go = Instantiate(prefab, transform);
                go.transform.localPosition = new Vector3(Mathf.Cos(turn) * clusterR, Mathf.Sin(turn) * clusterR, 0f);
                go.transform.localRotation = Quaternion.identity;
                KillShadows(go);
                _nucleons.Add(go);
            }
        }

        private void BuildElectrons(int electrons)
        {
            ClearList(_shellRoots);
            ClearList(_rings);
            if (electrons <= 0) return;

            // Distribute electrons into shells: fill each shell to capacity in order.
            var shellCounts = new List<int>();
            int remaining = electrons;
            int shellIdx = 0;
            while (remaining > 0)
            {
                // Shells past the end of shellCapacities hold 8. So 11 electrons give 2, 8, 1, and
                // 25 give 2, 8, 8, 2, 5.
                int cap = shellIdx < shellCapacities.Length ? shellCapacities[shellIdx] : 8;
                int take = Mathf.Min(remaining, cap);
                shellCounts.Add(take);
                remaining -= take;
                shellIdx++;
            }

            for (int s = 0; s < shellCounts.Count; s++)
            {
                float radius = firstShellRadius + s * shellSpacing;
                int countInShell = shellCounts[s];

                // 1. Static orbit ring for this shell.
                if (orbitRingPrefab != null)
                {
                    var ring = Instantiate(orbitRingPrefab, transform);
                    ring.transform.localPosition = Vector3.zero;
                    ring.transform.localRotation = Quaternion.identity;
                    ring.transform.localScale = Vector3.one;
                    ring.Draw(radius, orbitColor, orbitWidth);
                    _rings.Add(ring.gameObject);
                }

                // 2. Shell root — spins the whole electron set of this shell.
                var shellRoot = new GameObject("Shell" + (s + 1));
                shellRoot.transform.SetParent(transform, false);
                shellRoot.transform.localPosition = Vector3.zero;
                shellRoot.transform.localRotation = Quaternion.identity;
                shellRoot.transform.localScale = Vector3.one;
                var spinner = shellRoot.AddComponent<ShellSpinner>();
                // With the defaults, shells spin at 60, 48, 36, 24 and 12 degrees per second. A
                // sixth shell would get 0, which the floor raises to 12.
                spinner.SetSpeed(Mathf.Max(minSpeed, baseSpeed - s * speedFalloffPerShell));

                // 3. Electrons evenly spaced around the ring.
                for (int i = 0; i < countInShell; i++)
                {
                    // Eight electrons sit 45 degrees apart, starting on the local +X axis.
                    float angle = i / (float)countInShell * Mathf.PI * 2f;
                    var go = Instantiate(electronPrefab, shellRoot.transform);
                    go.transform.localPosition = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
                    go.transform.localRotation = Quaternion.identity;
                    // A TrailRenderer, if any, starts clean at the spawn position.
                    var trail = go.GetComponentInChildren<TrailRenderer>();
                    if (trail != null) trail.Clear();
                    KillShadows(go);
                }
                _shellRoots.Add(shellRoot);
            }
        }

        private void UpdateHalo(bool anyParticles, int charge)
        {
            if (chargeHalo == null) return;
            // The halo hides only when there are no particles at all. It stays visible for a
            // nucleus with no electrons.
            chargeHalo.gameObject.SetActive(anyParticles);
            if (!anyParticles) return;
            chargeHalo.transform.localPosition = Vector3.zero;
            // Sits just outside the outermost electron shell.
            float haloR = firstShellRadius + Mathf.Max(0, _shellRoots.Count) * shellSpacing + 0.5f;
            chargeHalo.Draw(haloR, charge == 0 ? neutralColor : ionColor, orbitWidth * 1.5f);
        }

        private void KillShadows(GameObject go)
        {
            if (!disableShadows) return;
            // Child renderers are included, so trails or meshes nested in the prefab lose shadows
            // too.
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
        }

        private void ClearList(List<GameObject> list)
        {
            // Unity treats objects already destroyed elsewhere as null, so they are skipped.
            // Destroy takes effect at the end of the frame, so old objects overlap the new build
            // for that frame.
            for (int i = list.Count - 1; i >= 0; i--)
                if (list[i] != null) Destroy(list[i]);
            list.Clear();
        }
    }
}
