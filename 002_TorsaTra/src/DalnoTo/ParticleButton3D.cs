/*
 * Provides a particle basket for AtomBuilderManager3D with the same click and drag flow as
 * ParticleButton. A click adds the particle at once. A drag moves a ghost with the pointer and
 * adds the particle on release if the point lies in the optional drop area. The ghost is built in
 * code unless a prefab is given, in which case the instance is used exactly as instantiated. The
 * _dragging flag links the pointer handlers, and EventCamera picks the camera for each
 * screen-to-canvas conversion.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>ParticleButton-এর 3D সংস্করণ — কণা AtomBuilderManager3D-এ যোগ করে।</summary>
    public class ParticleButton3D
        : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Header("What this basket adds")]
        [SerializeField] private ParticleType particleType;
        [SerializeField] private AtomBuilderManager3D manager;

        [Header("Drag ghost (auto-built & perfectly aligned)")]
        [SerializeField] private Canvas rootCanvas;
        [Tooltip("খালি রাখো (সুপারিশকৃত) — কোড নিজেই aligned ghost বানাবে")]
        [SerializeField] private RectTransform dragGhostPrefab;
        [Tooltip("ঘোস্ট বৃত্তের sprite (খালি হলে Unity-র built-in গোল sprite)")]
        [SerializeField] private Sprite ghostSprite;
        [SerializeField] private float ghostSize = 64f;
        [Tooltip("alpha = 0 রাখলে type অনুযায়ী রঙ auto: proton লাল, neutron ধূসর, electron সায়ান")]
        [SerializeField] private Color ghostColor = new Color(0, 0, 0, 0);
        [SerializeField] private Color symbolColor = new Color(0.05f, 0.06f, 0.1f);

        [Header("Drop area (optional)")]
        [Tooltip("assign করলে ড্র্যাগ শুধু এই এলাকায় ছাড়লেই যোগ হবে (খালি = যেকোনো জায়গায়)")]
        [SerializeField] private RectTransform atomDropArea;

        private RectTransform _ghost;
        private bool _dragging;

        public void OnPointerClick(PointerEventData e)
        {
            // Ignores clicks while a drag is active, so releasing a drag does not add a second
            // particle.
            if (_dragging) return;
            if (manager != null) manager.AddParticle(particleType);
        }

        public void OnBeginDrag(PointerEventData e)
        {
            // Set even without a canvas, so clicks stay suppressed and OnEndDrag can still add the
            // particle with no ghost shown.
            _dragging = true;
            if (rootCanvas == null) return;
            _ghost = dragGhostPrefab != null
                ? Instantiate(dragGhostPrefab, rootCanvas.transform)
                : BuildGhost();
            var cg = _ghost.GetComponent<CanvasGroup>();
            if (cg == null) cg = _ghost.gameObject.AddComponent<CanvasGroup>();
            // Stops the ghost under the pointer from intercepting UI raycasts while it follows the
            // cursor.
            cg.blocksRaycasts = false;
            MoveGhost(e);
        }

        public void OnDrag(PointerEventData e) { MoveGhost(e); }

        public void OnEndDrag(PointerEventData e)
        {
            // The ghost is removed before the drop test, which uses only the drop area's rectangle
            // and not what lies under the pointer.
            if (_ghost != null) { Destroy(_ghost.gameObject); _ghost = null; }

            // If no drop area is assigned, every release adds a particle. If one is assigned, a
            // release outside its rectangle adds nothing.
            bool inside = atomDropArea == null
                || RectTransformUtility.RectangleContainsScreenPoint(
                       atomDropArea, e.position, EventCamera());
            if (inside && manager != null) manager.AddParticle(particleType);
            _dragging = false;
        }

        private RectTransform BuildGhost()
        {
            var go = new GameObject("DragGhost", typeof(RectTransform),
                                    typeof(CanvasRenderer), typeof(Image));
            var rt = go.GetComponent<RectTransform>();
            rt.SetParent(rootCanvas.transform, false);
            // A centred pivot makes the anchoredPosition written by MoveGhost the ghost's centre,
            // so the pointer sits on the particle's middle.
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(ghostSize, ghostSize);
            var img = go.GetComponent<Image>();
            img.sprite = ghostSprite != null ? ghostSprite : DefaultCircle();
            // A ghostColor with alpha 0, which is the default, selects the per-type colour. Any
            // visible alpha uses the Inspector value unchanged.
            img.color = ghostColor.a > 0 ? ghostColor : AutoColor(particleType);
            img.raycastTarget = false;
            img.preserveAspect = true;

            string sym = SymbolFor(particleType);
            // Types other than proton, neutron and electron get an empty symbol and therefore a
            // bare circle.
            if (!string.IsNullOrEmpty(sym))
            {
                var t = new GameObject("Symbol", typeof(RectTransform),
                                       typeof(CanvasRenderer), typeof(Text));
                var trt = t.GetComponent<RectTransform>();
                trt.SetParent(rt, false);
                trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one;
                trt.offsetMin = trt.offsetMax = Vector2.zero; // puts symbol in exact centre
                var text = t.GetComponent<Text>();
                text.text = sym;
                text.font = BuiltinFont();
                text.color = symbolColor;
                text.alignment = TextAnchor.MiddleCenter;
                text.raycastTarget = false;
                text.fontStyle = FontStyle.Bold;
                text.resizeTextForBestFit = true;
                text.resizeTextMinSize = 2;
                // The best-fit maximum is ghostSize rounded, but at least 8. For example, 64 gives
                // 64 and 5 gives 8, while the minimum stays 2.
                text.resizeTextMaxSize = Mathf.Max(8, Mathf.RoundToInt(ghostSize));
            }
            return rt;
        }

        private void MoveGhost(PointerEventData e)
        {
            if (_ghost == null || rootCanvas == null) return;
            // Converts the screen point to a canvas-local point using the camera the render mode
            // requires. The result becomes the ghost's anchored position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rootCanvas.transform as RectTransform, e.position, EventCamera(), out Vector2 p);
            _ghost.anchoredPosition = p;
        }

        private static string SymbolFor(ParticleType t)
        {
            switch (t)
            {
                case ParticleType.Proton: return "+";
                case ParticleType.Neutron: return "0";
                case ParticleType.Electron: return "−";
                default: return "";
            }
        }

        private static Color AutoColor(ParticleType t)
        {
            switch (t)
            {
                case ParticleType.Proton: return new Color(1f, 0.42f, 0.42f);
                case ParticleType.Neutron: return new Color(0.67f, 0.71f, 0.78f);
                case ParticleType.Electron: return new Color(0.24f, 0.78f, 1f);
                default: return Color.white;
            }
        }

        private static Sprite DefaultCircle()
        {
            Sprite s = null;
            // A missing built-in throws. The catch returns null, and the Image then draws as a
            // plain rectangle.
            try { s = Resources.GetBuiltinResource<Sprite>("UI/Skin/Knob.psd"); }
            catch { }
            return s;
        }

        private static Font BuiltinFont()
        {
            Font f = null;
            // Tries one built-in font name, then the other, then an OS font. Failures of the first
            // two are swallowed.
            try { f = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); }
            catch { }
            if (f == null)
            {
                try { f = Resources.GetBuiltinResource<Font>("Arial.ttf"); }
                catch { }
            }
            if (f == null) f = Font.CreateDynamicFontFromOSFont("Arial", 16);
            return f;
        }

        private Camera EventCamera()
        {
            // Overlay canvases need a null camera in RectTransformUtility calls; other modes use
            // worldCamera.
            if (rootCanvas == null || rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return null;
            return rootCanvas.worldCamera;
        }
    }
}
