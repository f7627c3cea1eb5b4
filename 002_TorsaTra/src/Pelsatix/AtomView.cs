/*
 * Draws an atom from given proton and neutron counts, using instances of one prefab. RenderAtom
 * destroys the previous dots, places up to nucleusVisualCap nucleus dots on concentric rings
 * coloured as protons or neutrons, and spaces up to electronVisualCap electron dots evenly on one
 * circle. Update then advances a spin angle and moves the electrons every frame. Each dot gets its
 * own copied material for tinting, and DestroyDot frees that copy along with the dot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelsatix
{
    public class AtomView : MonoBehaviour
    {
        [Header("References")]
        public Transform nucleusRoot;
        public Transform orbitRoot;
        public GameObject particlePrefab;

        [Header("Colors")]
        public Color protonColor = new Color(1f, 0.4f, 0.4f);
        public Color neutronColor = new Color(0.2f, 0.85f, 0.6f);
        public Color electronColor = new Color(0.5f, 0.4f, 1f);

        [Header("Sizing")]
        public float nucleusDotScale = 0.12f;
        public float electronDotScale = 0.1f;

        [Header("Layout")]
        public float nucleusRingStep = 0.18f;     // distance increment between concentric rings in the nucleus
        public int nucleusVisualCap = 90;         // max particles shown in nucleus (prevents lag)
        public float electronOrbitRadius = 1.25f; // shielding orbit radius
        public int electronVisualCap = 18;        // max electrons shown (prevents lag)
        public float electronSpinSpeed = 30f;     // degrees/sec

        private readonly List<GameObject> _nucleusDots = new List<GameObject>();
        private readonly List<GameObject> _electronDots = new List<GameObject>();

        /// <summary>
        /// These are the last counts given to RenderAtom, floored at zero; Update passes _Z on each
        /// frame.
        /// </summary>
        private int _Z;
        private int _N;

        /// <summary>
        /// The electron ring's rotation in degrees; it is reset to zero on each render.
        /// </summary>
        private float _spin;

        void Update()
        {
            if (_electronDots.Count > 0)
            {
                // This runs only while electron dots exist.
                _spin += electronSpinSpeed * Time.deltaTime;
                ApplyElectronPositions(_Z, _spin);
            }
        }

        public void RenderAtom(int Z, int N)
        {
            // Negative counts become zero, so such a render clears all dots and creates none.
            _Z = Mathf.Max(0, Z);
            _N = Mathf.Max(0, N);

            RenderNucleus(_Z, _N);
            RenderElectrons(_Z);
        }

        private void RenderNucleus(int Z, int N)
        {
            for (int i = 0; i < _nucleusDots.Count; i++) DestroyDot(_nucleusDots[i]);
            _nucleusDots.Clear();

            int total = Z + N;
            // Example: Z = 6 and N = 6 give total 12, and all 12 are shown under the default cap
            // of 90.
            int shown = Mathf.Min(nucleusVisualCap, total);

            // Build a "proportional colored sequence" of P and N up to shown:
            // (alternating while both remain, then whichever remains)
            var seq = new List<bool>(shown); // true=P, false=N
            int zRem = Z, nRem = N;
            // Each pass adds a proton, then a neutron, while either remains, and checks the cap
            // between the two. For Z = 3 and N = 1 the sequence is P, N, P, P.
            while (seq.Count < shown && (zRem > 0 || nRem > 0))
            {
                if (zRem > 0) { seq.Add(true); zRem--; }
                if (seq.Count >= shown) break;
                if (nRem > 0) { seq.Add(false); nRem--; }
            }
            // If one runs out, fill rest
            while (seq.Count < shown && zRem-- > 0) seq.Add(true);
            while (seq.Count < shown && nRem-- > 0) seq.Add(false);

            // Create concentric rings with 1,6,12,18... pattern
            var layers = new List<int> { 1 };
            // Rings hold 1, 6, 12, 18 and so on, and are added until their sum covers shown. For
            // 12 dots the rings are 1, 6 and 12 (sum 19), and the last ring is only partly filled.
            while (Sum(layers) < shown)
            {
                int next = 6 * layers.Count;
                layers.Add(next);
            }

            int created = 0;
            for (int li = 0; li < layers.Count && created < shown; li++)
            {
                int count = layers[li];
                // The centre ring has radius zero, and each ring further out adds nucleusRingStep.
                float radius = li * nucleusRingStep;

                // slight rotation each layer for nicer look
                float ringRot = li * 0.22f;

                for (int k = 0; k < count && created < shown; k++, created++)
                {
                    // A one-dot ring sits at its offset angle; otherwise dots are spread evenly,
                    // so 6 dots lie 60 degrees apart. Each ring is turned a further 0.22 radians.
                    float ang = ((count == 1) ? 0f : (k / (float)count) * Mathf.PI * 2f) + ringRot;

                    // Jitter inside a tiny sphere-ish area around the ring position
                    float jitter = 0.03f;
                    Vector3 pos = new Vector3(
                        Mathf.Cos(ang) * radius + UnityEngine.Random.Range(-jitter, jitter),
                        UnityEngine.Random.Range(-jitter, jitter),
                        Mathf.Sin(ang) * radius + UnityEngine.Random.Range(-jitter, jitter)
                    );

                    var go = Instantiate(particlePrefab, nucleusRoot);
                    go.transform.localPosition = pos;
                    go.transform.localScale = Vector3.one * nucleusDotScale;

                    // created indexes seq in creation order, so the inner rings take the first
                    // entries of the alternating sequence.
                    bool isProton = seq[created];
                    SetColor(go, isProton ? protonColor : neutronColor);

                    _nucleusDots.Add(go);
                }
            }
        }

        private void RenderElectrons(int electrons)
        {
            for (int i = 0; i < _electronDots.Count; i++) DestroyDot(_electronDots[i]);
            _electronDots.Clear();

            // Above electronVisualCap, fewer dots are drawn than there are electrons.
            int shown = Mathf.Min(electronVisualCap, Mathf.Max(0, electrons));
            for (int i = 0; i < shown; i++)
            {
                var go = Instantiate(particlePrefab, orbitRoot);
                go.transform.localScale = Vector3.one * electronDotScale;
                SetColor(go, electronColor);
                _electronDots.Add(go);
            }

            _spin = 0f;
            ApplyElectronPositions(electrons, _spin);
        }

        /// <summary>
        /// Spacing comes from the number of existing dots, not from the electron count. For
        /// example, 4 dots lie 90 degrees apart on the XZ circle, all shifted by spinDeg.
        /// </summary>
        private void ApplyElectronPositions(int electrons, float spinDeg)
        {
            int shown = _electronDots.Count;
            if (shown == 0) return;

            float spinRad = spinDeg * Mathf.Deg2Rad;

            for (int i = 0; i < shown; i++)
            {
                float a = (i / (float)shown) * Mathf.PI * 2f + spinRad;
                Vector3 pos = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * electronOrbitRadius;
                _electronDots[i].transform.localPosition = pos;
            }
        }

        private static int Sum(List<int> a)
        {
            int s = 0;
            for (int i = 0; i < a.Count; i++) s += a[i];
            return s;
        }

        private static void SetColor(GameObject go, Color c)
        {
            var r = go.GetComponent<Renderer>();
            if (!r) return;
            // Copying the material colours each dot on its own without tinting the prefab's shared
            // material.
            var m = new Material(r.sharedMaterial);
            m.color = c;
            r.sharedMaterial = m;
        }

        private static void DestroyDot(GameObject go)
        {
            if (!go) return;
            var r = go.GetComponent<Renderer>();
            // Destroys the per-dot material copy made by SetColor, which would otherwise outlive
            // the dot.
            if (r && r.sharedMaterial) Destroy(r.sharedMaterial);
            Destroy(go);
        }
    }
}
