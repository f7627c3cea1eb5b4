/*
 * Builds an atom display once and then only shows or hides it: a subclass fills Build with
 * SpawnSphere calls, and the first OnEnable runs Build before anything else. Each spawned sphere
 * is parented under this object, loses its collider and is recorded in parts, which SetPartsActive
 * turns on at enable and off at disable. The static helpers return uniform points in a ball, or
 * bell-shaped points squashed along Y for cloud effects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelsatix
{
    public abstract class AtomModelBase : MonoBehaviour
    {
        [Header("Info")]
        public string title;
        public string year;
        [TextArea(2, 6)] public string description;

        protected readonly List<GameObject> parts = new List<GameObject>();

        /// <summary>
        /// Set after the first Build so that re-enabling never spawns a second set of spheres.
        /// </summary>
        private bool built;

        protected abstract void Build();

        /// <summary>
        /// Overrides call this first so that parts already holds the built spheres before they move
        /// them.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (!built)
            {
                Build();
                built = true;
            }
            SetPartsActive(true);
        }

        protected virtual void OnDisable()
        {
            SetPartsActive(false);
        }

        protected GameObject SpawnSphere(string name, Vector3 localPos, float localScale, Material mat)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = name;
            go.transform.SetParent(transform, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = Vector3.one * localScale;

            // The spheres are visual only, so the default primitive collider is removed.
            var col = go.GetComponent<Collider>();
            if (col) Destroy(col);

            var r = go.GetComponent<Renderer>();
            if (r && mat) r.sharedMaterial = mat;

            parts.Add(go);
            return go;
        }

        protected void SetPartsActive(bool active)
        {
            // Destroyed entries compare as null in Unity and are skipped.
            for (int i = 0; i < parts.Count; i++)
                if (parts[i]) parts[i].SetActive(active);
        }

        protected static Vector3 RandomInsideSphere(float radius)
            => Random.insideUnitSphere * radius;

        /// <summary>
        /// Each axis takes a standard normal draw scaled by 0.45, 0.35 and 0.45, so points bunch
        /// near the centre. ClampMagnitude caps the length at 1 before scaling, so no point lies
        /// beyond radius. Example: draws of (1, 1, 1) give (0.45, 0.35, 0.45), length about 0.73,
        /// which is kept as is.
        /// </summary>
        protected static Vector3 GaussianInside(float radius)
        {
            float gx = Gaussian() * 0.45f;
            float gy = Gaussian() * 0.35f;
            float gz = Gaussian() * 0.45f;
            return Vector3.ClampMagnitude(new Vector3(gx, gy, gz), 1f) * radius;
        }

        private static float Gaussian()
        {
            // This is the Box-Muller transform; u1 is floored above zero because Log(0) is
            // negative infinity.
            float u1 = Mathf.Max(0.000001f, Random.value);
            float u2 = Random.value;
            return Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Cos(2f * Mathf.PI * u2);
        }
    }
}
