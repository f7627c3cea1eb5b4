/*
 * Builds a column of puff instances spread along the line from a gas end to a meet point. Each
 * puff fades in or out depending on whether the front fraction, read from a callback every frame,
 * has reached that puff's place. Init creates the puffs with random places, sizes and phases.
 * Update then eases every puff's alpha toward its target and resets its position with a slight
 * radial breathing. Colour and alpha reach each renderer through that puff's property block.
 */
using System;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// gas end থেকে meet পর্যন্ত টিউব বরাবর ছড়ানো আলাদা আলাদা ধোঁয়ার puff; গ্যাসের front
    /// কোনো puff-এর অবস্থান পেরোলে সেটা ধীরে ধীরে দেখা দেয়, নইলে মিলিয়ে থাকে।
    /// </summary>
    public class GasColumn : MonoBehaviour
    {
        private class Puff
        {
            public Transform t;
            public MeshRenderer mr;
            public MaterialPropertyBlock mpb;
            public float home;       // 0..1 along the gasEnd→meet axis
            public Vector3 offset;   // fixed radial offset from the chosen axis point
            public float alpha;      // eased each frame
            public float seed;
        }

        private Puff[] _puffs;
        private Vector3 _gasEnd;
        private Vector3 _meet;
        private Color _color;
        private float _maxAlpha;
        private Func<float> _front;

        public void Init(GameObject puffPrefab, Vector3 gasEnd, Vector3 meet, float tubeRadius,
                         int count, Color color, float maxAlpha, Func<float> frontProvider,
                         Transform parent)
        {
            _gasEnd = gasEnd;
            _meet = meet;
            _color = color;
            _maxAlpha = maxAlpha;
            _front = frontProvider;

            // worldPositionStays is false, so the column keeps its local transform under the new
            // parent.
            if (parent != null) transform.SetParent(parent, false);

            var axis = meet - gasEnd;
            var aLen = axis.sqrMagnitude > 1e-6f ? axis.normalized : Vector3.right;
            Vector3 helper = Mathf.Abs(aLen.y) < 0.9f ? Vector3.up : Vector3.forward;
            var e1 = Vector3.Normalize(Vector3.Cross(aLen, helper));
            var e2 = Vector3.Normalize(Vector3.Cross(aLen, e1));

            // At least one puff is made even when count is zero or negative.
            _puffs = new Puff[Mathf.Max(1, count)];
            for (int i = 0; i < _puffs.Length; i++)
            {
                var go = Instantiate(puffPrefab, transform);
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                // The square root spreads points evenly over the disc's area instead of bunching
                // them at the centre; the radius tops out at 90% of the tube radius.
                float r = tubeRadius * Mathf.Sqrt(UnityEngine.Random.value) * 0.9f;
                go.transform.localScale = Vector3.one * tubeRadius * UnityEngine.Random.Range(1.1f, 1.9f);
                var p = new Puff
                {
                    t = go.transform,
                    mr = go.GetComponentInChildren<MeshRenderer>(),
                    mpb = new MaterialPropertyBlock(),
                    home = UnityEngine.Random.value,
                    offset = (e1 * Mathf.Cos(a) + e2 * Mathf.Sin(a)) * r,
                    alpha = 0f,
                    seed = UnityEngine.Random.value * 6.283f,
                };
                _puffs[i] = p;
                SetAlpha(p, 0f);
            }
        }

        private void Update()
        {
            if (_puffs == null) return;
            float front = _front != null ? Mathf.Clamp01(_front()) : 1f;

            float t = Time.time;
            foreach (var p in _puffs)
            {
                // Puffs the front has reached aim for an alpha that grows along the column: with
                // maxAlpha 0.6, a puff at home 0.2 targets 0.6 × 0.64 = 0.384, and one at 1
                // targets 0.6.
                float target = p.home <= front ? _maxAlpha * (0.55f + 0.45f * p.home) : 0f;
                // Alpha changes by at most 0.8 per second, so fading from 0 to 0.384 takes about
                // 0.48 s.
                p.alpha = Mathf.MoveTowards(p.alpha, target, Time.deltaTime * 0.8f);

                Vector3 axisPos = Vector3.Lerp(_gasEnd, _meet, p.home);
                Vector3 tremor = p.offset * (1f + 0.06f * Mathf.Sin(t * 1.3f + p.seed));
                p.t.position = axisPos + tremor;

                SetAlpha(p, p.alpha);
            }
        }

        private void SetAlpha(Puff p, float a)
        {
            if (p.mr == null) return;
            var c = _color;
            c.a = a;
            p.mpb.SetColor("_TintColor", c);
            p.mr.SetPropertyBlock(p.mpb);
        }
    }
}
