using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Util
{
    /// <summary>
    /// Quiet "this is the thing to do next" idle motion — a rung that breathes, the
    /// balloon of an unfilled tube, the device a prompt is pointing at.
    ///
    /// Deliberately gentle. It must never compete with a plasma arc or an eruption
    /// for the eye; it is the floor of the animation hierarchy, not the ceiling.
    /// </summary>
    public class Pulse : MonoBehaviour
    {
        public float period    = 1.6f;
        public float scaleAmplitude = 0.06f;
        public float alphaMin  = 0.35f;
        public float alphaMax  = 0.95f;

        Vector3 _baseScale;
        Renderer[] _renderers;
        CanvasGroup _group;
        MaterialPropertyBlock _mpb;

        void Awake()
        {
            // The resting scale is captured once in Awake. Later changes to localScale are
            // overwritten by Update while this component runs.
            _baseScale = transform.localScale;
            // Inactive children are included, so renderers enabled later still pulse.
            _renderers = GetComponentsInChildren<Renderer>(true);
            _group     = GetComponent<CanvasGroup>();
            _mpb       = new MaterialPropertyBlock();
        }

        /// <summary>
        /// Scale is restored on enable, so a pulse that restarts begins from rest and not from the
        /// size it had when disabled.
        /// </summary>
        void OnEnable() => transform.localScale = _baseScale;

        void Update()
        {
            // w runs 0..1 once every `period` seconds, driving both scale and alpha in step.
            float w = (Mathf.Sin(Time.time * Mathf.PI * 2f / period) + 1f) * 0.5f;   // 0..1

            transform.localScale = _baseScale * (1f + scaleAmplitude * w);

            float alpha = Mathf.Lerp(alphaMin, alphaMax, w);
            if (_group != null) _group.alpha = alpha;

            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].GetPropertyBlock(_mpb);
                var c = _mpb.GetColor("_Color");
                // A property block with no colour set reads as all zeros. Treating that as white
                // keeps the pulse from tinting the renderer black.
                if (c == default) c = Color.white;
                c.a = alpha;
                _mpb.SetColor("_Color", c);
                _renderers[i].SetPropertyBlock(_mpb);
            }
        }
    }
}
