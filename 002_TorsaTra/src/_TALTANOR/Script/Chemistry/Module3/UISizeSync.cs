/*
 * Keeps a shader's _Size property equal to the width and height of this UI element by writing into
 * a per-object copy of the Graphic's material. Components are cached in Awake, the copy is made
 * and size first sent in OnEnable, and every later rect resize sends it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Chemistry.Module3
{
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Graphic))]
    public class UISizeSync : MonoBehaviour
    {
        private static readonly int SizeId = Shader.PropertyToID("_Size");

        private RectTransform _rect;
        private Graphic _graphic;
        private Material _instance;

        private void Awake()
        {
            _rect = GetComponent<RectTransform>();
            _graphic = GetComponent<Graphic>();
        }

        private void OnEnable()
        {
            // Re-fetches only what is still null.
            if (_rect == null) _rect = GetComponent<RectTransform>();
            if (_graphic == null) _graphic = GetComponent<Graphic>();

            EnsureInstanceMaterial();
            PushSize();
        }

        // RectTransform-এর সাইজ বদলালেই আমরা shader-এ পাঠিয়ে দি,
        // রেয়ালটাইমে — Inspector-এর Update Loop-এর ওপর নির্ভর করতে হয় না।
        private void OnRectTransformDimensionsChange()
        {
            PushSize();
        }

        private void EnsureInstanceMaterial()
        {
            if (_graphic == null || _graphic.material == null) return;
            // An existing copy is kept, so at most one is made per component.
            if (_instance != null) return;

            _instance = new Material(_graphic.material)
            {
                name = _graphic.material.name + " (Size Instance)"
            };
            _graphic.material = _instance;
        }

        private void PushSize()
        {
            if (_rect == null || _graphic == null) return;

            EnsureInstanceMaterial();
            if (_instance == null) return;

            var r = _rect.rect;
            // A 300×80 rect sends (300, 80, 0, 0).
            _instance.SetVector(SizeId, new Vector4(r.width, r.height, 0f, 0f));
        }
    }
}
