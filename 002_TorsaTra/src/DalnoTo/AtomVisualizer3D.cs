/*
 * Each Rebuild passes the counts and charge to the NucleusBuilder3D. It then replaces all shell
 * paths and decorative rings and resizes the halo. Electrons are parented to their shell's path
 * and get their speed and start angle through ElectronOrbiter3D.Init. The halo radius depends on
 * how many paths were just created, so UpdateHalo runs last.
 */
using System.Collections.Generic;
using Utilities.TextRenderSystem;
using UnityEngine;

// 3D atom visual: a NucleusBuilder3D nucleus, tilted orbit paths per electron shell,
// decorative concentric rings outside the shells and an optional charge halo.
namespace DalnoTo
{
    public class AtomVisualizer3D : MonoBehaviour
    {
        [Header("Atom3DKit — নিউক্লিয়াস (child object + NucleusBuilder3D)")]
        [SerializeField] private NucleusBuilder3D nucleus;

        [Header("ইলেকট্রন প্রিফ্যাব (Sphere + ElectronCore + TrailRenderer + ElectronOrbiter3D)")]
        [SerializeField] private GameObject electronPrefab;

        [Header("অরবিট পাথ প্রিফ্যাব (LineRenderer + OrbitPath3D, material = OrbitRingGlow)")]
        [SerializeField] private OrbitPath3D orbitPathPrefab;

        [Header("চার্জ হেলো (ঐচ্ছিক — একটি OrbitPath3D, localPos শূন্য)")]
        [SerializeField] private OrbitPath3D chargeHalo;

        [Header("শেল লেআউট (Bohr–Bury). ব্যাসার্ধ এই object-এর LOCAL এককে")]
        [SerializeField] private int[] shellCapacities = { 2, 8, 8, 2 };  // K, L, M, N
        [SerializeField] private float firstShellRadius = 1.4f;
        [SerializeField] private float shellSpacing = 0.75f;
        [SerializeField] private Color orbitColor = new Color(0.55f, 0.68f, 1f, 0.85f);
        [SerializeField] private float orbitWidth = 0.045f;

        [Header("অরবিট গতি (deg/sec — ভেতরের শেল দ্রুত ঘোরে)")]
        [SerializeField] private float baseSpeed = 46f;
        [SerializeField] private float speedFalloffPerShell = 8f;
        [SerializeField] private float minSpeed = 10f;

        [Header("ডেকোরেটিভ কনসেন্ট্রিক রিং (ইলেকট্রন নেই — শুধু গভীরতার লেয়ার, রেফারেন্সের মতো)")]
        [SerializeField] private int decorativeRingCount = 2;
        [SerializeField] private float decorativeRingSpacing = 0.55f;
        [SerializeField] private Color decorativeRingColor = new Color(0.42f, 0.55f, 0.85f, 0.3f);

        [SerializeField] private Color neutralColor = new Color(0.3f, 0.88f, 0.55f);
        [SerializeField] private Color ionColor = new Color(1f, 0.36f, 0.42f);

        [Tooltip("প্রতিটি শেলের tilt (Euler, deg) হাতে override করতে চাইলে — খালি রাখলে ShellLayout3D-এর অটো ফর্মুলা চলবে")]
        [SerializeField] private Vector3[] shellTiltOverrides;

        /// <summary>
        /// Electrons are not tracked on their own: they are children of these paths, so destroying
        /// a path also removes its electrons.
        /// </summary>
        private readonly List<OrbitPath3D> _shellPaths = new List<OrbitPath3D>();
        private readonly List<GameObject> _decorativeRings = new List<GameObject>();

        public void Rebuild(int protons, int neutrons, int electrons, int charge)
        {
            if (nucleus != null)
                nucleus.BuildElement(protons, neutrons, charge);

            BuildElectronShells(electrons);
            UpdateHalo(protons + neutrons + electrons > 0, charge);
        }

        private void BuildElectronShells(int electrons)
        {
            ClearShells();
            // With no electrons, no decorative rings appear either, because ClearShells has
            // already removed them.
            if (electrons <= 0) return;

            // Bohr–Bury: fill each shell to capacity, innermost first.
            var shellCounts = new List<int>();
            int remaining = electrons;
            int shellIdx = 0;
            while (remaining > 0)
            {
                // Shells past the end of the capacity list hold 8. So 3 electrons give 2, 1, and
                // 21 give 2, 8, 8, 2, 1.
                int cap = shellIdx < shellCapacities.Length ? shellCapacities[shellIdx] : 8;
                int take = Mathf.Min(remaining, cap);
                shellCounts.Add(take);
                remaining -= take;
                shellIdx++;
            }

            // Decorative concentric rings sit outside the shells; electrons live only
            // on the shell paths.
            BuildDecorativeRings(shellCounts.Count);

            for (int s = 0; s < shellCounts.Count; s++)
            {
                // Without a path prefab, neither paths nor electrons are made, because electrons
                // are created under the path.
                if (orbitPathPrefab == null) continue;
                float radius = firstShellRadius + s * shellSpacing;

                // ১. টিল্ট করা orbit path।
                var path = Instantiate(orbitPathPrefab, transform);
                path.transform.localPosition = Vector3.zero;
                // The tilt sits on the path, so every electron under it inherits that tilt.
                path.transform.localRotation = ShellLayout3D.TiltFor(s, shellTiltOverrides);
                path.transform.localScale = Vector3.one;
                path.Draw(radius, orbitColor, orbitWidth);
                _shellPaths.Add(path);

                // ২. প্রতিটি ইলেকট্রন সরাসরি shell path-এর child, সমান দূরত্বে শুরু —
                //    ভেতরের শেল দ্রুত, বাইরেরটা ধীর।
                int capacity = shellCounts[s];
                // With the defaults, shells move at 46, 38, 30, 22 and 14 degrees per second. A
                // sixth shell would get 6, which is raised to the floor of 10.
                float shellSpeed = Mathf.Max(minSpeed, baseSpeed - s * speedFalloffPerShell);
                for (int i = 0; i < capacity; i++)
                {
                    if (electronPrefab == null) continue;
                    var go = Instantiate(electronPrefab, path.transform);
                    var orb = go.GetComponent<ElectronOrbiter3D>();
                    // Start angles are in degrees: 2 electrons start at 0 and 180, and 8 start 45
                    // degrees apart.
                    float startAngle = i / (float)capacity * 360f;
                    if (orb != null) orb.Init(path, shellSpeed, startAngle);
                }
            }
        }

        private void BuildDecorativeRings(int shellsInUse)
        {
            ClearDecorativeRings();
            if (orbitPathPrefab == null || decorativeRingCount <= 0) return;
            // Example: with 2 shells in use, the next shell radius would be 2.9, so the two
            // default rings sit at 3.45 and 4.0.
            for (int d = 0; d < decorativeRingCount; d++)
            {
                // শেলের বাইরে, আরও ছড়ানো — গভীরতার অনুভূতি।
                float radius = firstShellRadius + shellsInUse * shellSpacing
                             + decorativeRingSpacing * (d + 1);

                var path = Instantiate(orbitPathPrefab, transform);
                path.transform.localPosition = Vector3.zero;
                path.transform.localRotation = ShellLayout3D.DecorativeRingTilt();
                path.transform.localScale = Vector3.one;
                path.Draw(radius, decorativeRingColor, orbitWidth * 0.7f);
                _decorativeRings.Add(path.gameObject);
            }
        }

        private void UpdateHalo(bool anyParticles, int charge)
        {
            if (chargeHalo == null) return;
            chargeHalo.gameObject.SetActive(anyParticles);
            if (!anyParticles) return;
            chargeHalo.transform.localPosition = Vector3.zero;
            // With 2 shells and the default 2 rings, the halo sits at 1.4 + 1.5 + 1.1 + 0.5 = 4.5,
            // which is 0.5 past the last ring. The radius uses decorativeRingCount, not the number
            // of rings actually built.
            float haloR = firstShellRadius + Mathf.Max(0, _shellPaths.Count) * shellSpacing + decorativeRingCount * decorativeRingSpacing + 0.5f;
            chargeHalo.Draw(haloR, charge == 0 ? neutralColor : ionColor, orbitWidth * 1.5f);
        }

        private void ClearShells()
        {
            foreach (var p in _shellPaths)
                if (p != null) Destroy(p.gameObject);
            _shellPaths.Clear();
            ClearDecorativeRings();
        }

        private void ClearDecorativeRings()
        {
            foreach (var r in _decorativeRings)
                if (r != null) Destroy(r);
            _decorativeRings.Clear();
        }
    }
}
