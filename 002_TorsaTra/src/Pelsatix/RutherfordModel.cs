/*
 * Places a nucleus sphere at the centre and electronCount electrons on ElectronOrbit circles of
 * one shared radius. Each electron gets its own speed, tilt and starting phase, so the paths cross
 * at different angles and never move in lockstep.
 */
using UnityEngine;

namespace Pelsatix
{
    public class RutherfordModel : AtomModelBase
    {
        public float nucleusScale = 0.4f;
        public Material matNucleus;

        public int electronCount = 6;
        public float orbitRadius = 2.2f;
        public Material matElectron;

        protected override void Build()
        {
            title = "Rutherford: Nuclear Model";
            year = "1911 — Ernest Rutherford";
            description = "Small dense nucleus; atom mostly empty space.";

            SpawnSphere("Nucleus", Vector3.zero, nucleusScale, matNucleus);

            for (int i = 0; i < electronCount; i++)
            {
                var go = SpawnSphere($"e_{i}", Vector3.zero, 0.12f, matElectron);
                var orbit = go.AddComponent<ElectronOrbit>();
                orbit.center = transform;
                orbit.radius = orbitRadius;
                // Electron i gets speed 0.8 + 0.08i, tilt (20 + 7i, 0, 15i) and phase 0.8i. For
                // example, electron 2 has speed 0.96 and tilt (34, 0, 30).
                orbit.speed = 0.8f + i * 0.08f;
                orbit.planeEuler = new Vector3(20f + i * 7f, 0f, i * 15f);
                orbit.phaseOffset = i * 0.8f;
            }
        }
    }
}
