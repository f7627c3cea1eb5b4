/*
 * Builds a nucleus of nucleonCount spheres in a small ball, with alternating proton and neutron
 * materials. Around it go cloudCount small dots placed by the bell-shaped sampler, and
 * movingElectrons larger spheres that each carry QuantumJitter. With animateCloud set, Update
 * draws new targets for the cloud every refreshEveryNFrames frames and eases each dot toward its
 * target every frame. Each enable moves the nucleons to new random spots.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelsatix
{
    public class ModernModel : AtomModelBase
    {
        public int nucleonCount = 14;
        public float nucleonScale = 0.14f;
        public float nucleonRadius = 0.45f;
        public Material matProton;
        public Material matNeutron;

        public int cloudCount = 60;
        public float cloudDotScale = 0.05f;
        public float cloudRadius = 1.2f;        // overall cloud “thickness”
        public Material matCloud;

        public int movingElectrons = 8;
        public float movingElectronScale = 0.18f;
        public Material matElectron;

        public int refreshEveryNFrames = 12;
        public float smooth = 8f;               // higher = snappier motion

        public bool animateCloud = false;

        private readonly List<Transform> cloud = new List<Transform>();
        /// <summary>
        /// Holds one target per cloud dot, in the same order as cloud. Build sets each target to
        /// the dot's current position, so the cloud stays still until the first refresh.
        /// </summary>
        private Vector3[] targets;

        protected override void Build()
        {
            title = "Modern Model";
            year = "1932–present — Neutrons + Quantum";
            description = "Nucleus has protons + neutrons; electrons in quantum orbitals.";

            // Nucleus
            for (int i = 0; i < nucleonCount; i++)
            {
                // Even indices are protons and odd ones neutrons, so 14 nucleons give 7 of each.
                var mat = (i % 2 == 0) ? matProton : matNeutron;
                SpawnSphere($"Nucleon_{i}", RandomInsideSphere(nucleonRadius), nucleonScale, mat);
            }

            // Cloud dots
            for (int i = 0; i < cloudCount; i++)
            {
                var go = SpawnSphere($"Cloud_{i}", GaussianInside(cloudRadius), cloudDotScale, matCloud);
                cloud.Add(go.transform);
            }

            targets = new Vector3[cloud.Count];
            for (int i = 0; i < targets.Length; i++) targets[i] = cloud[i].localPosition;

            // Fast moving electrons
            for (int i = 0; i < movingElectrons; i++)
            {
                var go = SpawnSphere($"e_{i}", GaussianInside(cloudRadius), movingElectronScale, matElectron);
                var qj = go.AddComponent<QuantumJitter>();
                qj.radius = cloudRadius;
                // Each electron eases with a fixed smoothing of 8, separate from this model's
                // smooth field, and wanders within the same cloudRadius.
                qj.smooth = 8f;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // small initial re-randomize for nucleons
            for (int i = 0; i < nucleonCount && i < parts.Count; i++)
                parts[i].transform.localPosition = RandomInsideSphere(nucleonRadius);
        }

        void Update()
        {
            if (!animateCloud || cloud.Count == 0) return;

            // Refresh targets occasionally
            if (Time.frameCount % Mathf.Max(1, refreshEveryNFrames) == 0)
            {
                for (int i = 0; i < cloud.Count; i++)
                    targets[i] = GaussianInside(cloudRadius);
            }

            // Smooth toward target
            float t = 1f - Mathf.Exp(-smooth * Time.deltaTime);
            for (int i = 0; i < cloud.Count; i++)
                cloud[i].localPosition = Vector3.Lerp(cloud[i].localPosition, targets[i], t);
        }
    }
}
