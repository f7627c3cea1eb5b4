using System.Collections.Generic;
using UnityEngine;

// The nucleus of the 3D atom models: a ball of proton and neutron prefabs packed on a Fibonacci
// sphere under this object, rebuilt on each call.
namespace DalnoTo
{
    public class NucleusBuilder3D : MonoBehaviour
    {
        [SerializeField] private GameObject protonPrefab;
        [SerializeField] private GameObject neutronPrefab;
        [Tooltip("Radius of the packed ball for the largest nuclei")]
        [SerializeField] private float maxClusterRadius = 0.45f;
        [Tooltip("Radius added per cube root of the nucleon count")]
        [SerializeField] private float radiusPerNucleon = 0.09f;

        private readonly List<GameObject> _nucleons = new List<GameObject>();

        public int ProtonCount { get; private set; }
        public int NeutronCount { get; private set; }

        /// <summary>
        /// Builds a nucleus of `protons` and `neutrons`. The charge is the atom's (electrons are
        /// not part of the nucleus), so it does not change what is built.
        /// </summary>
        public void BuildElement(int protons, int neutrons, int charge = 0)
        {
            Build(Mathf.Max(0, protons), Mathf.Max(0, neutrons), null);
        }

        /// <summary>A stand-in nucleus of `count` nucleons, alternating protons and neutrons, glowing in `glow`.</summary>
        public void BuildDecorative(int count, Color glow)
        {
            count = Mathf.Max(0, count);
            Build((count + 1) / 2, count / 2, glow);
        }

        private void Build(int protons, int neutrons, Color? glow)
        {
            foreach (var go in _nucleons) if (go != null) Destroy(go);
            _nucleons.Clear();
            ProtonCount = protons;
            NeutronCount = neutrons;

            int total = protons + neutrons;
            float radius = total <= 1 ? 0f : Mathf.Min(maxClusterRadius, radiusPerNucleon * Mathf.Pow(total, 1f / 3f));
            int p = 0, n = 0;
            for (int i = 0; i < total; i++)
            {
                // Alternate while both kinds remain, so protons and neutrons mix through the ball.
                bool proton = n >= neutrons || (p < protons && i % 2 == 0);
                if (proton) p++; else n++;
                var prefab = proton ? protonPrefab : neutronPrefab;
                if (prefab == null) continue;

                var go = Instantiate(prefab, transform);
                if (!go.activeSelf) go.SetActive(true);
                go.name = proton ? "Proton" : "Neutron";
                go.transform.localPosition = FibonacciPoint(i, total) * radius;
                if (glow.HasValue)
                {
                    var rend = go.GetComponentInChildren<Renderer>();
                    if (rend != null)
                    {
                        var block = new MaterialPropertyBlock();
                        rend.GetPropertyBlock(block);
                        block.SetColor("_EmissionColor", glow.Value);
                        rend.SetPropertyBlock(block);
                    }
                }
                _nucleons.Add(go);
            }
        }

        // Point i of n spread evenly over a unit sphere (golden-angle spiral).
        private static Vector3 FibonacciPoint(int i, int n)
        {
            if (n <= 1) return Vector3.zero;
            float y = 1f - 2f * (i + 0.5f) / n;
            float r = Mathf.Sqrt(1f - y * y);
            float theta = i * 2.399963229728653f;
            return new Vector3(Mathf.Cos(theta) * r, y, Mathf.Sin(theta) * r);
        }
    }
}
