/*
 * Fades a puff in and makes it gently grow and shrink. Alpha rises from zero to maxAlpha over
 * fadeInTime and goes into _TintColor through a property block, so the shared material is never
 * edited. The scale follows a sine wave around the scale the object had at Awake.
 */
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    public class SmokePuff : MonoBehaviour
    {
        [SerializeField] private Color color = new Color(0.97f, 0.98f, 1f, 1f);
        [SerializeField] private float maxAlpha = 0.85f;
        [SerializeField] private float fadeInTime = 0.6f;
        [SerializeField] private float breatheAmp = 0.06f;
        [SerializeField] private float breatheSpeed = 1.5f;

        private MeshRenderer _mr;
        private MaterialPropertyBlock _mpb;
        private float _t;
        private Vector3 _baseScale;
        private float _seed;

        public void SetColor(Color c) { color = c; }

        private void Awake()
        {
            _mr = GetComponent<MeshRenderer>();
            _mpb = new MaterialPropertyBlock();
            _baseScale = transform.localScale;
            // A random phase in 0–2π keeps puffs from pulsing in step.
            _seed = Random.value * 6.283f;
        }

        private void Update()
        {
            _t += Time.deltaTime;
            // For example, with fadeInTime 0.6 and maxAlpha 0.85, at t = 0.3 alpha is 0.425. The
            // 0.01 floor avoids dividing by zero.
            float a = maxAlpha * Mathf.Clamp01(_t / Mathf.Max(0.01f, fadeInTime));
            if (_mr != null)
            {
                var c = color; c.a = a;
                _mpb.SetColor("_TintColor", c);
                _mr.SetPropertyBlock(_mpb);
            }
            // gentle breathing
            float breathe = 1f + Mathf.Sin(_t * breatheSpeed + _seed) * breatheAmp;
            transform.localScale = _baseScale * breathe;
        }
    }
}
