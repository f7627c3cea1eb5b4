using Ixlatia.ChemSpeedrun.Util;
using TMPro;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Devices
{
    /// <summary>
    /// A transparent vessel whose coloured <em>fill</em> rises as material is
    /// added. The fill is a child given localScale.y between 0 (empty) and
    /// <see cref="fullFillScale"/> (full); an optional label shows its contents.
    /// </summary>
    public class Vessel : MonoBehaviour
    {
        [Header("Parts")]
        [SerializeField] private Transform fill;
        [SerializeField] private Renderer fillRenderer;
        [SerializeField] private TMP_Text label;

        /// <summary>Local Y scale of the fill mesh when the vessel is full.</summary>
        [Header("Geometry"), Tooltip("Local Y scale of the fill mesh when the vessel is full.")]
        public float fullFillScale = 1f;

        /// <summary>Capacity in millilitres, used when filling by volume.</summary>
        [Tooltip("Capacity in millilitres, used when filling by volume.")]
        public float capacityMl = 250f;

        [Header("Motion")]
        public float fillSpeed = 3f;

        private float _target;
        private float _current;
        private MaterialPropertyBlock _mpb;

        public float FillFraction => _current;

        public void Bind(Transform fillPivot, Renderer fillMeshRenderer, TMP_Text labelText)
        {
            fill = fillPivot;
            fillRenderer = fillMeshRenderer;
            label = labelText;
        }

        private void Awake()
        {
            _mpb = new MaterialPropertyBlock();
            // Falls back to a renderer on the fill itself when none was bound, so SetContentColor
            // and hiding still work.
            if (fillRenderer == null && fill != null) fillRenderer = fill.GetComponent<Renderer>();
            // Starts empty whatever the scene saved, keeping the scale in step with _current at 0.
            ApplyFill(0f);
        }

        /// <summary>Set the fill level as a 0..1 fraction.</summary>
        public void SetFillFraction(float f, bool immediate = false)
        {
            _target = Mathf.Clamp01(f);
            if (immediate)
            {
                _current = _target;
                ApplyFill(_current);
            }
        }

        /// <summary>Set the fill level from a real volume in millilitres.</summary>
        public void SetVolumeMl(float ml, bool immediate = false)
        {
            // A non-positive capacity reads as empty; overfilling clamps to full, e.g. 300 ml in a
            // 250 ml vessel gives 1.
            SetFillFraction(capacityMl <= 0f ? 0f : ml / capacityMl, immediate);
        }

        /// <summary>Tint the fill to whatever it now contains.</summary>
        public void SetContentColor(Color c)
        {
            if (fillRenderer == null) return;
            fillRenderer.GetPropertyBlock(_mpb);
            _mpb.SetColor("_Color", c);
            fillRenderer.SetPropertyBlock(_mpb);
        }

        public void SetLabel(string text)
        {
            if (label != null) label.text = text;
        }

        public void Empty(bool immediate = false)
        {
            SetFillFraction(0f, immediate);
        }

        private void Update()
        {
            // Stops updating once the fill is within 0.0005 of its target.
            if (Mathf.Abs(_current - _target) < 0.0005f) return;
            _current = Ease.Damp(_current, _target, fillSpeed, Time.deltaTime);
            ApplyFill(_current);
        }

        private void ApplyFill(float f)
        {
            if (fill == null) return;
            Vector3 s = fill.localScale;
            // Scale is kept slightly above zero, since a zero axis collapses the mesh and its
            // transform.
            s.y = Mathf.Max(0.0001f, fullFillScale * f);
            fill.localScale = s;
            // The renderer is hidden when nearly empty, so the minimum-scale sliver never shows.
            if (fillRenderer != null) fillRenderer.enabled = f > 0.001f;
        }
    }
}
