using System.Collections.Generic;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// Forms the visible white NH₄Cl ring at the meeting point when
    /// diffusion ends: smoke puffs arranged in a ring inside the tube
    /// radius, with a small spread along the axis.
    /// </summary>
    public class NH4ClRing : MonoBehaviour
    {
        [SerializeField] private SmokePuff smokePuffPrefab;
        [SerializeField] private int puffCount = 54;

        private readonly List<GameObject> _puffs = new List<GameObject>();

        /// <summary>center = meeting point; axis = tube axis; tubeRadius = inner radius.</summary>
        public void Form(Vector3 center, Vector3 axis, float tubeRadius)
        {
            Clear();
            if (smokePuffPrefab == null) return;

            // Tube axis and any perpendicular basis
            axis = axis.sqrMagnitude > 1e-6f ? axis.normalized : Vector3.right;
            // The helper vector must not be nearly parallel to the axis, or the cross product
            // collapses toward zero.
            Vector3 basisA = Mathf.Abs(axis.y) < 0.9f ? Vector3.up : Vector3.forward;
            Vector3 tangent = Vector3.Normalize(Vector3.Cross(axis, basisA));
            // Axis, tangent and bitangent are mutually perpendicular, so the ring lies in the
            // cross-section of the tube.
            Vector3 bitangent = Vector3.Normalize(Vector3.Cross(axis, tangent));

            for (int i = 0; i < puffCount; i++)
            {
                // Puffs are spaced evenly around the circle, each with a small random jitter so
                // the ring does not look regular.
                float ang = (i / (float)puffCount) * Mathf.PI * 2f + Random.Range(-0.15f, 0.15f);
                float radial = tubeRadius * Random.Range(0.1f, 0.5f);   // kept well inside the wall
                Vector3 pos = center
                    + (tangent * Mathf.Cos(ang) + bitangent * Mathf.Sin(ang)) * radial
                    + axis * Random.Range(-tubeRadius * 0.5f, tubeRadius * 0.5f);
                var puff = Instantiate(smokePuffPrefab, pos, Quaternion.identity, transform);
                puff.transform.localScale = Vector3.one * Random.Range(tubeRadius * 0.50f, tubeRadius * 0.8f);
                _puffs.Add(puff.gameObject);
            }
        }

        public void Clear()
        {
            for (int i = _puffs.Count - 1; i >= 0; i--)
                if (_puffs[i] != null) Destroy(_puffs[i]);
            _puffs.Clear();
        }
    }
}
