using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// Field / velocity arrow drawn in WORLD space (not canvas) so it can sit between the
    /// plates in 3D. A unit prefab (shaft → scaled to length, head → fixed) plus an optional
    /// world-space TMP for the letter. Set() places and rotates the arrow itself; without
    /// shaft and head parts the whole object is stretched along its up axis.
    /// </summary>
    public class LabArrow : MonoBehaviour
    {
        [Header("Parts (optional)")] public Transform shaft;   // the cylinder
        public Transform head;                                  // the cone

        public float shaftModelLength = 2f;

        public float headModelLength = 1f;

        public float headLength = 0.35f;

        public float thickness = 0.12f;

        public float headThickness = 0.3f;

        [Header("Label (world TMP, not a child of the arrow)")]
        public TMP_Text label;                                  // a separate world TextMeshPro
        public Vector3 labelOffset = new Vector3(0.45f, 0, 0);
        public bool billboardLabel = true;

        [Header("Color")]
        public string colorProperty = "_BaseColor";

        Renderer[] _renderers;
        MaterialPropertyBlock _mpb;
        int _colorId, _legacyColorId;
        Camera _cam;
        string _lastText;

        void Awake()
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
            _mpb = new MaterialPropertyBlock();
            _colorId = Shader.PropertyToID(colorProperty);
            _legacyColorId = Shader.PropertyToID("_Color");
        }

        /// <summary>Draw an arrow along world-space 'dir' from 'from' to from+dir*length.
        /// Drives the HEAD and SHAFT directly instead of stretching the whole object.</summary>
        public void Set(Vector3 from, Vector3 dir, float length, Color color, string text)
        {
            // Lengths under 0.02 or a near-zero direction hide the arrow and its label instead of
            // drawing a degenerate one.
            if (length < 0.02f || dir.sqrMagnitude < 1e-8f) { Hide(); return; }
            if (!gameObject.activeSelf) gameObject.SetActive(true);
            // Set can run before Awake when the object started inactive, so the renderer list and
            // property block are built here on demand.
            if (_mpb == null) Awake();

            dir.Normalize();
            transform.position = from;
            transform.rotation = Quaternion.FromToRotation(Vector3.up, dir);

            // The head takes at most 45% of the length, so short arrows keep some shaft; with
            // length 0.5 the head is 0.225 instead of 0.35 and the shaft is 0.275.
            float hl = Mathf.Min(headLength, length * 0.45f);
            float sl = length - hl;

            if (shaft && head)
            {
                transform.localScale = Vector3.one;

                // The shaft model is centred on its pivot, so it is moved up half its length to
                // start at the arrow origin.
                shaft.localPosition = Vector3.up * (sl * 0.5f);
                // Dividing by the model length turns a world length into a scale; a 2-unit model
                // drawn 1.5 long gets a Y scale of 0.75.
                shaft.localScale    = new Vector3(thickness, sl / shaftModelLength, thickness);

                head.localPosition = Vector3.up * (sl + hl * 0.5f);
                head.localScale    = new Vector3(headThickness, hl / headModelLength, headThickness);
            }
            else
            {
                // Without parts the whole prefab is treated as one unit-length piece along its up
                // axis.
                transform.localScale = new Vector3(1f, length, 1f);
            }

            foreach (var r in _renderers)
            {
                if (!r) continue;
                r.GetPropertyBlock(_mpb);
                // Both the configured and the "_Color" slots are set so either shader convention
                // picks up the tint.
                _mpb.SetColor(_colorId, color);
                _mpb.SetColor(_legacyColorId, color);
                r.SetPropertyBlock(_mpb);
            }

            if (label)
            {
                if (!label.gameObject.activeSelf) label.gameObject.SetActive(true);
                // The text is only reprocessed when it changes, since Set runs every frame.
                if (text != _lastText)
                {
                    _lastText = text;
                    label.text = Utilities.TextRenderSystem.MultiLangText.Process(text);
                }
                label.color = color;
                // The label is placed in world space at the tip, because it is not parented to the
                // arrow and does not follow its rotation.
                label.transform.position = from + dir * length + labelOffset;
                if (billboardLabel)
                {
                    // The main camera is cached once it is found; until then the lookup repeats
                    // each call.
                    if (!_cam) _cam = Camera.main;
                    if (_cam) label.transform.rotation = _cam.transform.rotation;
                }
            }
        }

        public void Hide()
        {
            if (gameObject.activeSelf) gameObject.SetActive(false);
            if (label && label.gameObject.activeSelf) label.gameObject.SetActive(false);
        }
    }
}
