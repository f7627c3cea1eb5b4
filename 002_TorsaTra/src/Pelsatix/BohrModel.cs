using UnityEngine;

namespace Pelsatix
{
    /// <summary>
    /// Three flat shells with fixed speeds, each with an optional trail drawing its orbit path.
    /// </summary>
    public class BohrModel : AtomModelBase
    {
        public float nucleusScale = 0.4f;
        public Material matNucleus;
        public Material matElectron;

        public float r1 = 1.4f, r2 = 1.9f, r3 = 2.4f;
        public int e1 = 2, e2 = 4, e3 = 6;

        [Header("Flat Orbit Plane (XY)")]
        public Vector3 flatPlaneEuler = new Vector3(90f, 0f, 0f);

        [Header("Electron Visual")]
        public float electronScale = 0.12f;

        [Header("Shell Trail (Orbit Line)")]
        public bool drawShellTrail = true;
        public float trailWidthMultiplier = 0.45f;     // thickness relative to electron
        public float trailTime = 9999f;                // long so it leaves a visible orbit path
        public float trailMinVertexDistance = 0.02f;   // smoother

        protected override void Build()
        {
            title = "Bohr: Quantized Orbits";
            year = "1913 — Niels Bohr";
            description = "Electrons occupy fixed energy levels (shells).";

            // Keep the model itself untilted (use flatPlaneEuler per orbit)
            transform.rotation = Quaternion.identity;

            SpawnSphere("Nucleus", Vector3.zero, nucleusScale, matNucleus);

            SpawnShell(r1, e1, speed: 1.2f);
            SpawnShell(r2, e2, speed: 0.9f);
            SpawnShell(r3, e3, speed: 0.7f);
        }

        void SpawnShell(float radius, int count, float speed)
        {
            // 1) Add a trail object that follows ONE orbit path (same radius/speed/plane/phase)
            if (drawShellTrail)
                CreateShellTrail(radius, speed);

            // 2) Add the electrons that also orbit this shell
            for (int i = 0; i < count; i++)
            {
                var go = SpawnSphere($"e_{radius}_{i}", Vector3.zero, electronScale, matElectron);
                var eo = go.AddComponent<ElectronOrbit>();
                eo.center = transform;
                eo.radius = radius;
                eo.speed = speed;
                eo.planeEuler = flatPlaneEuler;
                // Electrons are spread evenly: 4 electrons sit pi/2 apart; Max avoids division by
                // zero when count is 0.
                eo.phaseOffset = i * 6.28318f / Mathf.Max(1, count);
            }
        }

        void CreateShellTrail(float radius, float speed)
        {
            var shellGO = new GameObject($"ShellTrail_{radius}");
            // Trail object follows one phase-0 orbit, matching the electron at index 0 in the same
            // shell.
            shellGO.transform.SetParent(transform, true);

            // Start position on the orbit path (phase=0)
            var rot = Quaternion.Euler(flatPlaneEuler);
            var startLocal = new Vector3(radius, 0f, 0f);
            // Start on the path so the trail's first segment does not streak in from the origin.
            shellGO.transform.position = transform.position + (rot * startLocal);

            var eo = shellGO.AddComponent<ElectronOrbit>();
            eo.center = transform;
            eo.radius = radius;
            eo.speed = speed;
            eo.planeEuler = flatPlaneEuler;
            eo.phaseOffset = 0f;

            var tr = shellGO.AddComponent<TrailRenderer>();
            tr.material = matElectron;
            // With a very long time the trail never fades and traces the full circle.
            tr.time = trailTime;
            tr.minVertexDistance = trailMinVertexDistance;

            // Make it a LINE, not a sphere: constant width
            float w = Mathf.Max(0.001f, electronScale * trailWidthMultiplier);
            tr.widthMultiplier = w;
            tr.widthCurve = AnimationCurve.Constant(0f, 1f, 1f);

            // Make it look like a thin glowing path
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            tr.receiveShadows = false;
            tr.generateLightingData = false;

            // Lightweight settings that keep it smooth over many frames
            tr.autodestruct = false;
            tr.numCornerVertices = 2;
            tr.numCapVertices = 2;
            tr.textureMode = LineTextureMode.Stretch;
            tr.alignment = LineAlignment.View;
        }
    }
}
