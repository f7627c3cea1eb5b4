/*
 * Turns a UI element into a particle basket for AtomBuilderManager. A click adds the configured
 * particle type at once. A drag shows a ghost under the pointer and adds the particle on release,
 * optionally only when the release point lies inside a drop-area rectangle. The ghost is either
 * built in code as a tinted circle with a symbol, or instantiated from a prefab and trimmed to a
 * single image; it exists only between OnBeginDrag and OnEndDrag. EventCamera supplies the camera
 * every screen-to-canvas conversion needs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// যেখানে শিক্ষার্থী উপাদান যোগ করে সেই বাটন/টোকেরি (proton/neutron/electron আলাদা আলাদা)।
    /// ক্লিক করলেই যোগ, নয়তো ড্র্যাগ করে অণু/কেন্দ্রকের এলাকায় নিয়ে ছেড়ে দিন।
    /// Canvas রেন্ডার মোড ওভারলে হলে camera = null ব্যবহার হয়; camera mode হলে
    /// worldCamera অটো ধরে নেয়।
    /// </summary>
    public class ParticleButton
        : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Header("What this basket adds")]
        [SerializeField] private ParticleType particleType;
        [SerializeField] private AtomBuilderManager manager;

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

        /// <summary>
        /// Ghost for the current drag. It is non-null only between OnBeginDrag and OnEndDrag, and
        /// only when rootCanvas is set.
        /// </summary>
        private RectTransform _ghost;
        /// <summary>
        /// True from OnBeginDrag until the end of OnEndDrag. OnPointerClick ignores clicks while it
        /// is set, so one drag-release adds one particle rather than two.
        /// </summary>
        private bool _dragging;

        public void OnPointerClick(PointerEventData e)
        {
            if (_dragging) return;
            if (manager != null) manager.AddParticle(particleType);
        }

        public void OnBeginDrag(PointerEventData e)
        {
            // Set before the canvas check, so click suppression and the drop-add in OnEndDrag
            // still work when no ghost can be shown.
            _dragging = true;
            if (rootCanvas == null) return;
            _ghost = dragGhostPrefab != null
                ? Instantiate(dragGhostPrefab, rootCanvas.transform)
                : BuildGhost();
            var cg = _ghost.GetComponent<CanvasGroup>();
            if (cg == null) cg = _ghost.gameObject.AddComponent<CanvasGroup>();
            // Stops the ghost, which sits directly under the pointer, from catching UI raycasts
            // during the drag.
            cg.blocksRaycasts = false;
            // Only prefab ghosts need trimming; BuildGhost already makes its ghost ghostSize and
            // non-raycasting.
            if (dragGhostPrefab != null) PrepareGhostFromParticlePrefab();
            MoveGhost(e);
        }

        /// <summary>
        /// prefab মোডে: ১) সব লাইট/রেন্ডারার বন্ধ
        /// ২) শুধু প্রথম Image রেখে বাকি Graphic লুকানো, Image-কে ghostSize-এ বসানো
        /// </summary>
        private void PrepareGhostFromParticlePrefab()
        {
            _ghost.localScale = Vector3.one;
            // Passing includeInactive true also reaches hidden children, so renderers and lights
            // inside the prefab are switched off even on inactive objects.
            foreach (var r in _ghost.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            foreach (var l in _ghost.GetComponentsInChildren<Light>(true)) l.enabled = false;
            // The first Image found depth-first, which may be the root's own, becomes the only
            // visible graphic. If there is none, the instance stays as instantiated apart from the
            // disabled renderers and lights.
            var img = _ghost.GetComponentInChildren<Image>(true);
            if (img == null) return;
            img.raycastTarget = false;
            var rt = img.rectTransform;
            rt.localScale = Vector3.one;
            rt.anchoredPosition = Vector2.zero;
            // Resetting scale, position and size turns the kept image into a ghostSize square
            // centred on its parent, whatever values the prefab used.
            rt.sizeDelta = new Vector2(ghostSize, ghostSize);
            foreach (var g in _ghost.GetComponentsInChildren<Graphic>(true))
            {
                if (g != img) g.gameObject.SetActive(false);
            }
        }

        public void OnDrag(PointerEventData e) { MoveGhost(e); }

        public void OnEndDrag(PointerEventData e)
        {
            if (_ghost != null) { Destroy(_ghost.gameObject); _ghost = null; }

            // With no drop area, any release point counts. Otherwise the screen point must fall
            // inside the area's rectangle; a release beside it adds nothing and gives no feedback.
            bool inside = atomDropArea == null
                || RectTransformUtility.RectangleContainsScreenPoint(
                       atomDropArea, e.position, EventCamera());
            if (inside && manager != null) manager.AddParticle(particleType);
            // Cleared last, so any click handled during the drag is still ignored.
            _dragging = false;
        }

        /// <summary>
        /// cursor-এ aligned একটি ghost বানায় (pivot center → drag point = particle center)।
        /// রঙ/sprite Inspector থেকে, নইলে type অনুযায়ী auto।
        /// </summary>
        private RectTransform BuildGhost()
        {
            var go = new GameObject("DragGhost", typeof(RectTransform),
                                    typeof(CanvasRenderer), typeof(Image));
            var rt = go.GetComponent<RectTransform>();
            rt.SetParent(rootCanvas.transform, false);
            // Centre anchors and pivot make anchoredPosition the ghost's centre measured from the
            // canvas centre. MoveGhost writes the pointer position there, so the pointer sits on
            // the particle's middle.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(ghostSize, ghostSize);
            var img = go.GetComponent<Image>();
            img.sprite = ghostSprite != null ? ghostSprite : DefaultCircle();
            // Any alpha above zero uses the Inspector colour as is. The default, transparent
            // black, falls back to the per-type colour from AutoColor.
            img.color = ghostColor.a > 0 ? ghostColor : AutoColor(particleType);
            img.raycastTarget = false;
            img.preserveAspect = true;

            string sym = SymbolFor(particleType);
            // SymbolFor returns an empty string for types other than the three it handles, which
            // leaves a plain circle with no text child.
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
                // Best fit shrinks the text anywhere between 2 and this size. For example,
                // ghostSize 64 allows up to 64, while ghostSize 5 still allows up to 8.
                text.resizeTextMaxSize = Mathf.Max(8, Mathf.RoundToInt(ghostSize));
            }
            return rt;
        }

        private void MoveGhost(PointerEventData e)
        {
            if (_ghost == null || rootCanvas == null) return;
            // The local point is measured from the canvas pivot. Used as anchoredPosition with the
            // centre anchors, it places the ghost under the pointer when the canvas pivot is
            // centred.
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

        // Unity-র builtin গোল sprite (Knob.psd)
        private static Sprite DefaultCircle()
        {
            Sprite s = null;
            // GetBuiltinResource can throw when the resource is missing. The catch leaves null,
            // and an Image with no sprite then draws a plain rectangle.
            try { s = Resources.GetBuiltinResource<Sprite>("UI/Skin/Knob.psd"); }
            catch { }
            return s;
        }

        // Built-in legacy font (Unity 2022: LegacyRuntime.ttf; পুরনো সংস্করণে: Arial.ttf)
        private static Font BuiltinFont()
        {
            Font f = null;
            // Two built-in font names are tried in turn, each failure swallowed. An OS font is the
            // last resort, so the symbol still gets a font if both are missing.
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
            // RectTransformUtility takes a null camera for overlay canvases. Other render modes
            // use the canvas's worldCamera.
            if (rootCanvas == null || rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return null;
            return rootCanvas.worldCamera;
        }
    }
}
