/*
 * Steps through seven historical atom models, showing each one with a fixed set of pooled
 * primitive spheres rather than creating or destroying objects on each change. Awake builds the
 * electron, cloud and nucleon pools once, wires the slider and buttons, and shows the first era.
 * Every change then goes through ApplyEra, which hides all pooled objects and reactivates,
 * positions, scales and colours only those the chosen era needs. When a slider is assigned, the
 * buttons only move it, and its change event applies the era. Update reads the stored era index
 * and, in the two cloud eras, drifts the cloud dots toward random targets that are redrawn every
 * few frames.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace Pelsatix {
    public class AtomTimelineController : MonoBehaviour {
        /// <summary>
        /// Text for one era: a heading, a date line and a short description, which ApplyEra copies
        /// into the three UI labels.
        /// </summary>
        private struct Era {
            public string title;
            public string year;
            public string desc;

            public Era(string t, string y, string d) {
                title = t;
                year = y;
                desc = d;
            }
        }

        [Header("Scene refs")]
        public Transform coreSphere;
        public Renderer coreRenderer;
        public GameObject nucleusSphere;
        public Transform electronsParent;
        public Transform cloudParent;
        public Transform nucleonsParent;
        [Header("Materials")]
        public Material matAtomos;
        public Material matDalton;
        public Material matThomson;
        public Material matElectron;
        public Material matNucleus;
        public Material matCloud;
        public Material matProton;
        public Material matNeutron;

        [Header("UI")]
        public Slider eraSlider;
        public Button prevButton;
        public Button nextButton;
        public TMP_Text titleText;
        public TMP_Text yearText;
        public TMP_Text descText;

        /// <summary>
        /// Pool sizes are read once in BuildPools, so changing them later has no effect. The
        /// per-era counts below are capped by the electron pool size: with 20 electrons, a count of
        /// 25 shows 20.
        /// </summary>
        [Header("Pools")]
        public int electronPool = 20;
        public int cloudCount = 160;
        public int nucleonCount = 18;

        [Header("Counts per era")]
        public int democritusPieces = 18;
        public int thomsonElectronCount = 12;
        public int rutherfordElectronCount = 6;
        public int bohrElectronCount = 12;
        public int quantumMovingElectrons = 15;
        public int modernMovingElectrons = 15;

        [Header("Scales")]
        public float coreScale = 2.2f;
        public float nucleusScale = 0.4f;
        public float electronScale = 0.12f;
        public float democritusScale = 0.08f;
        public float thomsonElectronScale = 0.18f;
        public float quantumElectronScale = 0.18f;
        public float modernElectronScale = 0.18f;

        [Header("Radii")]
        public float thomsonEmbedRadius = 0.95f;
        public float rutherfordOrbitRadius = 2.2f;
        public float quantumRadius = 1.15f;
        public float modernRadius = 1.2f;
        public float nucleonClusterRadius = 0.45f;

        /// <summary>
        /// Only eras 5 and 6 animate. cloudSmooth is a rate per second, and a
        /// cloudRefreshEveryNFrames value below 1 acts as 1.
        /// </summary>
        [Header("Cloud animation (Quantum/Modern)")]
        public bool animateCloud = true;
        public float cloudSmooth = 8f;
        public int cloudRefreshEveryNFrames = 6;

        /// <summary>
        /// Order matters: ApplyEra's switch cases and Update's era checks use these positions, with
        /// index 5 the quantum cloud and 6 the modern model, and the slider's maximum comes from
        /// the array length.
        /// </summary>
        private readonly Era[] eras = new Era[] {
    new Era("Democritus: Atomos (idea)",
        "c. 400 BCE — Democritus",
        "Matter is made of tiny indivisible pieces (philosophical idea)."),

    new Era("Dalton: Solid Sphere",
        "1803 — John Dalton",
        "Atoms are solid spheres; compounds form in fixed ratios (in this model)."),

    new Era("Thomson: Plum Pudding",
        "1904 — J. J. Thomson",
        "Electrons embedded in a positively charged sphere."),

    new Era("Rutherford: Nuclear Model",
        "1911 — Ernest Rutherford",
        "Small dense nucleus; atom is mostly empty space."),

    new Era("Bohr: Quantized Orbits",
        "1913 — Niels Bohr",
        "Electrons in fixed energy levels (shells)."),

    new Era("Quantum Model",
        "1926+ — Schrödinger/Heisenberg",
        "Electrons described by probability (cloud), not fixed paths."),

    new Era("Modern Model",
        "1932–present — Neutrons + Quantum",
        "Nucleus has protons + neutrons; electrons in quantum orbitals.")
};

        /// <summary>
        /// The first three lists are parallel: index i in each refers to the same pooled electron,
        /// its orbit component and its jitter component, so entries are only added to all three
        /// together.
        /// </summary>
        private readonly List<GameObject> electrons = new List<GameObject>();
        private readonly List<ElectronOrbit> electronOrbits = new List<ElectronOrbit>();
        private readonly List<QuantumJitter> quantumJitters = new List<QuantumJitter>();
        private readonly List<GameObject> cloudDots = new List<GameObject>();
        private readonly List<GameObject> nucleons = new List<GameObject>();

        // cloud target points so we can animate/refresh every few frames
        private Vector3[] cloudTargets;
        /// <summary>
        /// Holds the last era passed to ApplyEra; Update reads it to decide whether the cloud
        /// animates.
        /// </summary>
        private int currentEra = 0;

        void Awake() {
            BuildPools();

            if (eraSlider) {
                eraSlider.minValue = 0;
                // Seven eras give a range of 0 to 6, and whole numbers let the listener cast the
                // float value cleanly to an index.
                eraSlider.maxValue = eras.Length - 1;
                eraSlider.wholeNumbers = true;
                eraSlider.onValueChanged.AddListener(v => ApplyEra((int)v));
            }

            // The buttons read the slider's index. Without a slider CurrentEraIndex returns the
            // applied era, so prev and next step through all eras.
            if (prevButton) prevButton.onClick.AddListener(() => SetEra(CurrentEraIndex() - 1));
            if (nextButton) nextButton.onClick.AddListener(() => SetEra(CurrentEraIndex() + 1));

            // Called directly rather than through the slider, because the slider may already sit
            // at 0, and then no change event would fire to set the labels and objects.
            ApplyEra(0);
        }

        void Update() {
            if (!animateCloud) return;
            if (currentEra != 5 && currentEra != 6) return; // only cloud eras
            if (cloudDots.Count == 0) return;

            // Uses the same radius ApplyEra used to place the dots, so refreshed targets stay in
            // the same volume.
            float r = (currentEra == 5) ? quantumRadius : modernRadius;

            // refresh targets every N frames (CPU friendly)
            if (cloudTargets == null || cloudTargets.Length != cloudDots.Count)
                cloudTargets = new Vector3[cloudDots.Count];

            // Example: with cloudRefreshEveryNFrames at 6, targets are redrawn on frames 6, 12, 18
            // and so on; a value of 0 becomes 1, and targets are redrawn every frame.
            if ((Time.frameCount % Mathf.Max(1, cloudRefreshEveryNFrames)) == 0) {
                for (int i = 0; i < cloudDots.Count; i++)
                    cloudTargets[i] = GaussianInside(r);
            }

            // smooth toward target (NO instantiation, NO Destroy)
            float t = 1f - Mathf.Exp(-cloudSmooth * Time.deltaTime);
            // t is the fraction of the remaining gap covered this frame, derived so the approach
            // rate does not depend on frame rate. At 60 fps with cloudSmooth 8, t = 1 - e^(-8 ×
            // 0.0167) ≈ 0.125, so each dot moves about an eighth of the way to its target.
            for (int i = 0; i < cloudDots.Count; i++) {
                cloudDots[i].transform.localPosition =
                    Vector3.Lerp(cloudDots[i].transform.localPosition, cloudTargets[i], t);
            }
        }

        /// <summary>
        /// Returns the applied era when there is no slider.
        /// </summary>
        private int CurrentEraIndex() {
            if (!eraSlider) return currentEra;
            return (int)eraSlider.value;
        }

        /// <summary>
        /// Clamping keeps prev on the first era, or next on the last, in place. With a slider,
        /// setting its value fires onValueChanged, which calls ApplyEra; if the clamped value
        /// equals the current one, no event fires and nothing is re-applied.
        /// </summary>
        private void SetEra(int i) {
            i = Mathf.Clamp(i, 0, eras.Length - 1);
            if (eraSlider) eraSlider.value = i;
            else ApplyEra(i);
        }

        private void BuildPools() {
            // Without all three parents no pools are built, so every list stays empty and
            // ApplyEra's loops over them do nothing; the nucleus material is not assigned either.
            if (!electronsParent || !cloudParent || !nucleonsParent) return;

            // electrons pool
            for (int i = 0; i < electronPool; i++) {
                GameObject e = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                e.name = $"Electron_{i}";
                e.transform.SetParent(electronsParent, false);
                // Every electron starts at electronScale, but eras overwrite the scale, so
                // ApplyEra sets it again each time it shows an electron.
                e.transform.localScale = Vector3.one * electronScale;

                var col = e.GetComponent<Collider>();
                // Colliders are removed, leaving the spheres as visuals only.
                if (col) Destroy(col);

                var r = e.GetComponent<Renderer>();
                if (r && matElectron) r.sharedMaterial = matElectron;

                // orbit + jitter components (start disabled)
                var orbit = e.AddComponent<ElectronOrbit>();
                // Orbit and jitter stay disabled until an era that uses them turns them on.
                orbit.center = transform;
                orbit.enabled = false;
                var jitter = e.AddComponent<QuantumJitter>();
                jitter.enabled = false;

                electrons.Add(e);
                electronOrbits.Add(orbit);
                quantumJitters.Add(jitter);
            }

            // cloud dots pool
            cloudTargets = new Vector3[Mathf.Max(1, cloudCount)];
            for (int i = 0; i < cloudCount; i++) {
                GameObject c = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                c.name = $"Cloud_{i}";
                c.transform.SetParent(cloudParent, false);
                c.transform.localScale = Vector3.one * 0.05f;

                var col = c.GetComponent<Collider>();
                if (col) Destroy(col);

                var r = c.GetComponent<Renderer>();
                if (r && matCloud) r.sharedMaterial = matCloud;

                cloudDots.Add(c);
                cloudTargets[i] = Vector3.zero;
            }

            // nucleons pool
            for (int i = 0; i < nucleonCount; i++) {
                GameObject n = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                n.name = $"Nucleon_{i}";
                n.transform.SetParent(nucleonsParent, false);
                n.transform.localScale = Vector3.one * 0.14f;

                var col = n.GetComponent<Collider>();
                if (col) Destroy(col);

                var r = n.GetComponent<Renderer>();
                // Even indices get the proton material and odd ones the neutron material, so the
                // default 18 nucleons split 9 and 9.
                if (r) r.sharedMaterial = (i % 2 == 0) ? matProton : matNeutron;

                nucleons.Add(n);
            }

            if (nucleusSphere && matNucleus) {
                var r = nucleusSphere.GetComponent<Renderer>();
                if (r) r.sharedMaterial = matNucleus;
            }
        }

        private void ApplyEra(int eraIndex) {
            // Stored first, so Update sees the new era on its next frame.
            currentEra = eraIndex;

            if (titleText) titleText.text = eras[eraIndex].title;
            if (yearText) yearText.text = eras[eraIndex].year;
            if (descText) descText.text = eras[eraIndex].desc;

            // Hide everything first (global elements)
            if (coreSphere) coreSphere.gameObject.SetActive(false);
            if (nucleusSphere) nucleusSphere.SetActive(false);

            if (electronsParent) electronsParent.gameObject.SetActive(false);
            if (cloudParent) cloudParent.gameObject.SetActive(false);
            if (nucleonsParent) nucleonsParent.gameObject.SetActive(false);

            // Disable pooled objects
            for (int i = 0; i < electrons.Count; i++) {
                electrons[i].SetActive(false);
                // The components are disabled along with the objects, so an orbit or jitter turned
                // on by the previous era does not stay on for electrons the new era reuses.
                electronOrbits[i].enabled = false;
                quantumJitters[i].enabled = false;
            }
            for (int i = 0; i < cloudDots.Count; i++)
                cloudDots[i].SetActive(false);

            for (int i = 0; i < nucleons.Count; i++)
                nucleons[i].SetActive(false);

            // Each case turns back on only the parents and pooled items it uses, and always takes
            // electrons from the start of the pool. The first entries are therefore shared by
            // several eras, and each era must set their scale, material and position again.
            switch (eraIndex) {
                case 0: // Democritus
                    electronsParent.gameObject.SetActive(true);
                    {
                        int n = Mathf.Min(democritusPieces, electrons.Count);
                        for (int i = 0; i < n; i++) {
                            var e = electrons[i];
                            e.SetActive(true);
                            e.transform.localScale = Vector3.one * democritusScale;
                            // Democritus pieces are scattered uniformly within a radius of 1.25
                            // and drawn with matAtomos, which is why later eras reassign the
                            // electron material.
                            e.transform.localPosition = RandomInsideSphere(1.25f);

                            var r = e.GetComponent<Renderer>();
                            if (r && matAtomos) r.sharedMaterial = matAtomos;
                        }
                    }
                    break;

                case 1: // Dalton
                    // Dalton and Thomson both show the core sphere at coreScale; they differ only
                    // in material and in Thomson's embedded electrons.
                    coreSphere.gameObject.SetActive(true);
                    coreSphere.localScale = Vector3.one * coreScale;
                    if (coreRenderer && matDalton) coreRenderer.sharedMaterial = matDalton;
                    break;

                case 2: // Thomson
                    coreSphere.gameObject.SetActive(true);
                    coreSphere.localScale = Vector3.one * coreScale;
                    if (coreRenderer && matThomson) coreRenderer.sharedMaterial = matThomson;

                    electronsParent.gameObject.SetActive(true);
                    {
                        int n = Mathf.Min(thomsonElectronCount, electrons.Count);
                        for (int i = 0; i < n; i++) {
                            var e = electrons[i];
                            e.SetActive(true);
                            e.transform.localScale = Vector3.one * thomsonElectronScale;
                            // Each electron is placed uniformly at random inside
                            // thomsonEmbedRadius.
                            e.transform.localPosition = Random.insideUnitSphere * thomsonEmbedRadius;

                            var r = e.GetComponent<Renderer>();
                            if (r && matElectron) r.sharedMaterial = matElectron;
                        }
                    }
                    break;

                case 3: // Rutherford
                    if (nucleusSphere) nucleusSphere.SetActive(true);

                    electronsParent.gameObject.SetActive(true);
                    {
                        int n = Mathf.Min(rutherfordElectronCount, electrons.Count);
                        for (int i = 0; i < n; i++) {
                            var e = electrons[i];
                            e.SetActive(true);
                            e.transform.localScale = Vector3.one * electronScale;

                            var r = e.GetComponent<Renderer>();
                            if (r) r.sharedMaterial = matElectron;

                            var orbit = electronOrbits[i];
                            orbit.enabled = true;
                            orbit.center = transform;
                            orbit.radius = rutherfordOrbitRadius;
                            // Each electron gets its own speed, tilt and phase. Example: i = 2
                            // gives speed 0.96, plane angles (34, 0, 30) and a phase offset of
                            // 1.6.
                            orbit.speed = 0.8f + i * 0.08f;
                            orbit.planeEuler = new Vector3(20f + i * 7f, 0f, i * 15f);
                            orbit.phaseOffset = i * 0.8f;
                        }
                    }
                    break;

                case 4: // Bohr
                    if (nucleusSphere) nucleusSphere.SetActive(true);

                    electronsParent.gameObject.SetActive(true);
                    {
                        float[] radii = { 0.35f, 0.45f, 0.5f };
                        float[] speeds = { 1.2f, 0.9f, 0.7f };
                        Vector3[] planes = {
                        new Vector3(10, 0, 0),
                        new Vector3(35, 0, 20),
                        new Vector3(60, 0, 35)
                    };

                        int n = Mathf.Min(bohrElectronCount, electrons.Count);
                        for (int i = 0; i < n; i++) {
                            // Electrons fill shells by index: 0–1 go to shell 0, 2–5 to shell 1,
                            // and 6 onward to shell 2, so the default 12 gives 2, 4 and 6
                            // electrons. Each shell shares one radius, speed and tilt.
                            int shell = (i < 2) ? 0 : (i < 6) ? 1 : 2;

                            var e = electrons[i];
                            e.SetActive(true);
                            e.transform.localScale = Vector3.one * electronScale;

                            var r = e.GetComponent<Renderer>();
                            if (r) r.sharedMaterial = matElectron;

                            var orbit = electronOrbits[i];
                            orbit.enabled = true;
                            orbit.center = transform;
                            orbit.radius = radii[shell];
                            orbit.speed = speeds[shell];
                            orbit.planeEuler = planes[shell];
                            // Phases are spread evenly over a full turn across all n electrons,
                            // not per shell; with n = 12, electron 3 starts at about 1.571
                            // radians.
                            orbit.phaseOffset = (i * 6.28318f) / Mathf.Max(1, n);
                        }
                    }
                    break;

                case 5: // Quantum
                    if (nucleusSphere) nucleusSphere.SetActive(true);

                    cloudParent.gameObject.SetActive(true);
                    for (int i = 0; i < cloudDots.Count; i++) {
                        cloudDots[i].SetActive(true);
                        Vector3 p = GaussianInside(quantumRadius);
                        cloudDots[i].transform.localPosition = p;
                        // The target starts at the placed point, so Update does not pull the dot
                        // toward a stale target before its next refresh.
                        if (cloudTargets != null && i < cloudTargets.Length) cloudTargets[i] = p;
                    }

                    electronsParent.gameObject.SetActive(true);
                    {
                        int n = Mathf.Min(quantumMovingElectrons, electrons.Count);
                        for (int i = 0; i < n; i++) {
                            var e = electrons[i];
                            e.SetActive(true);
                            e.transform.localScale = Vector3.one * quantumElectronScale;

                            var r = e.GetComponent<Renderer>();
                            if (r) r.sharedMaterial = matElectron;

                            // Each moving electron starts at a fresh cloud-shaped point, and its
                            // jitter is enabled with the same radius as the cloud.
                            e.transform.localPosition = GaussianInside(quantumRadius);

                            var jit = quantumJitters[i];
                            jit.enabled = true;
                            jit.radius = quantumRadius;
                            jit.smooth = 8f;
                        }
                    }
                    break;

                case 6: // Modern
                    // The modern era shows the nucleon cluster in place of the single nucleus
                    // sphere.
                    if (nucleusSphere) nucleusSphere.SetActive(false);

                    nucleonsParent.gameObject.SetActive(true);
                    for (int i = 0; i < nucleons.Count; i++) {
                        nucleons[i].SetActive(true);
                        // Nucleons are re-scattered uniformly within nucleonClusterRadius each
                        // time this era is applied, so the cluster layout changes on every visit.
                        nucleons[i].transform.localPosition = RandomInsideSphere(nucleonClusterRadius);
                    }

                    cloudParent.gameObject.SetActive(true);
                    for (int i = 0; i < cloudDots.Count; i++) {
                        cloudDots[i].SetActive(true);
                        Vector3 p = GaussianInside(modernRadius);
                        cloudDots[i].transform.localPosition = p;
                        if (cloudTargets != null && i < cloudTargets.Length) cloudTargets[i] = p;
                    }

                    electronsParent.gameObject.SetActive(true);
                    {
                        int n = Mathf.Min(modernMovingElectrons, electrons.Count);
                        for (int i = 0; i < n; i++) {
                            var e = electrons[i];
                            e.SetActive(true);
                            e.transform.localScale = Vector3.one * modernElectronScale;

                            var r = e.GetComponent<Renderer>();
                            if (r) r.sharedMaterial = matElectron;

                            e.transform.localPosition = GaussianInside(modernRadius);

                            var jit = quantumJitters[i];
                            jit.enabled = true;
                            jit.radius = modernRadius;
                            jit.smooth = 8f;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns a uniform random point in a ball of the given radius.
        /// </summary>
        private static Vector3 RandomInsideSphere(float radius) {
            return Random.insideUnitSphere * radius;
        }

        /// <summary>
        /// The point's axes are independent normal samples with standard deviations 0.45, 0.35 and
        /// 0.45, so the cloud is flatter along y. The vector is clamped to length 1 and then
        /// scaled, so no point lies beyond radius. Example: (0.9, 0, 0) is kept and gives (1.035,
        /// 0, 0) at radius 1.15, while a vector of length 2 is cut to length 1, giving length 1.15.
        /// </summary>
        private static Vector3 GaussianInside(float radius) {
            // cheap 3D gaussian
            float gx = Gaussian() * 0.45f;
            float gy = Gaussian() * 0.35f;
            float gz = Gaussian() * 0.45f;
            Vector3 v = new Vector3(gx, gy, gz);
            v = Vector3.ClampMagnitude(v, 1f);
            return v * radius;
        }

        private static float Gaussian() {
            // Box-Muller
            float u1 = Mathf.Max(1e-6f, Random.value);
            float u2 = Random.value;
            float mag = Mathf.Sqrt(-2f * Mathf.Log(u1));
            // Only the cosine half of the pair is used, giving one standard normal value per two
            // uniform draws.
            return mag * Mathf.Cos(2f * Mathf.PI * u2);
        }
    }
}
