/*
 * Builds a central nucleus sphere and a cloud of cloudCount small dots around it, placed by the
 * base's bell-shaped sampler. It also adds movingElectrons larger spheres that wander through
 * QuantumJitter. With animateCloud on, Update redraws every dot's target every refreshEveryNFrames
 * frames and eases the dots toward them each frame. With it off, the cloud stays where Build put
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelsatix
{
    public class QuantumModel : AtomModelBase
    {
        public float nucleusScale = 0.4f;
        public Material matNucleus;

        public int cloudCount = 60;
        public float cloudDotScale = 0.05f;
        public float cloudRadius = 1.15f;
        public Material matCloud;

        public int movingElectrons = 8;
        public float movingElectronScale = 0.18f;
        public Material matElectron;

        public int refreshEveryNFrames = 10;
        public float smooth = 8f;               // higher = faster visually

        public bool animateCloud = false;

        private readonly List<Transform> cloud = new List<Transform>();
        /// <summary>
        /// Sized once in Build and indexed in step with cloud, so cloud must not grow afterwards.
        /// </summary>
        private Vector3[] targets; // store random target positions

        protected override void Build()
        {
            title = "Quantum Model";
            year = "1926+ — Schrödinger/Heisenberg";
            description = "Electrons described by probability clouds (orbitals).";

            SpawnSphere("Nucleus", Vector3.zero, nucleusScale, matNucleus);

            // Create cloud micro-spheres
            for (int i = 0; i < cloudCount; i++)
            {
                var go = SpawnSphere($"Cloud_{i}", GaussianInside(cloudRadius), cloudDotScale, matCloud);
                cloud.Add(go.transform);
            }

            // init targets
            targets = new Vector3[cloud.Count];
            // The starting targets equal the current positions, so nothing moves until the first
            // refresh.
            for (int i = 0; i < targets.Length; i++) targets[i] = cloud[i].localPosition;

            // Fast moving electrons
            for (int i = 0; i < movingElectrons; i++)
            {
                var go = SpawnSphere($"e_{i}", GaussianInside(cloudRadius), movingElectronScale, matElectron);
                var qj = go.AddComponent<QuantumJitter>();
                qj.radius = cloudRadius;
                qj.smooth = 8f;
            }
        }

        void Update()
        {
            // Returning early leaves the dots frozen at their last positions.
            if (!animateCloud || cloud.Count == 0) return;

            // Refresh targets occasionally (this creates the “shimmer” without heavy CPU)
            if (Time.frameCount % Mathf.Max(1, refreshEveryNFrames) == 0)
            {
                for (int i = 0; i < cloud.Count; i++)
                    targets[i] = GaussianInside(cloudRadius);
            }

            // Smoothly move toward targets (fast-looking, cheap CPU)
            float t = 1f - Mathf.Exp(-smooth * Time.deltaTime);
            for (int i = 0; i < cloud.Count; i++)
            {
                cloud[i].localPosition = Vector3.Lerp(cloud[i].localPosition, targets[i], t);
            }
        }
    }
}
