/*
 * Builds screen-space labels under a root RectTransform that is found or created on first use, and
 * positions them over world points. The Root getter settles the host, its Canvas and the shared
 * rounded sprite. Build relies on it, so the canvas that Place later reads is already set by the
 * time any Item exists. Build returns a hidden Item, SetText sizes its box to the text, and Place
 * projects a world point into the root and shows the label. HideAll and Resize act only on the
 * items that this instance built.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// A parallel UI canvas for floating formula/variable labels, so the measurement panel
    /// stops being polluted with world-space TextMeshPro.
    ///
    /// The labels live under a "LabelUI" <see cref="RectTransform"/>: the given field, one
    /// found near the owner, or a new one.
    /// </summary>
    public sealed class SectionLabelUI
    {
        /// <summary>
        /// Handle returned by Build; boxed decides both the background colour and the padding that
        /// SetText adds.
        /// </summary>
        public sealed class Item
        {
            public RectTransform root;
            public Image box;
            public TextMeshProUGUI text;
            public string raw;          // last un-stylized string, so setting is cheap
            public bool boxed;
        }

        readonly Transform _owner;
        readonly RectTransform _field;      // e.g. a LabelUI field found on a panel
        RectTransform _root;
        Canvas _canvas;
        /// <summary>
        /// Shared by every instance; made once, the first time any Root is resolved.
        /// </summary>
        static Sprite _round;
        static readonly Color BoxColor = new Color(0.031f, 0.071f, 0.122f, 0.72f);

        public TMP_FontAsset font;
        readonly List<Item> _items = new List<Item>();
        /// <summary>
        /// Base font size; SetText also scales box padding by fontPx / 13.
        /// </summary>
        public float fontPx = 22f;

        public SectionLabelUI(Transform owner, RectTransform field = null)
        {
            _owner = owner;
            _field = field;
        }

        /// <summary>Find a "LabelUI" under the given transform or any of its parents,
        /// stopping at the child of "Static Electricity Content".</summary>
        public static Transform FindLabelUI(Transform from)
        {
            // Each level searches its whole subtree, inactive objects included, so the closest
            // ancestor whose subtree holds a LabelUI wins. The last subtree searched is the direct
            // child of "Static Electricity Content".
            for (var t = from; t; t = t.parent)
            {
                foreach (var rt in t.GetComponentsInChildren<Transform>(true))
                    if (rt.name.Trim() == "LabelUI") return rt;
                if (t.parent && t.parent.name.Trim() == "Static Electricity Content") break;
            }
            return null;
        }

        public RectTransform Root
        {
            get
            {
                if (_root) return _root;
                // Lookup order: the explicit field, then a search from the owner, then a new
                // LabelUI under the owner.
                Transform host = _field ? _field : FindLabelUI(_owner);
                if (!host)
                {
                    var go = new GameObject("LabelUI", typeof(RectTransform));
                    go.transform.SetParent(_owner, false);
                    host = go.transform;
                }
                var hostGo = host.gameObject;
                _canvas = host.GetComponentInParent<Canvas>(true);
                // With no canvas above the host, it becomes its own overlay canvas at sorting
                // order -5, so overlay canvases with a higher order draw over it. It scales from a
                // 1920x1080 reference, weighted equally between width and height.
                if (!_canvas)
                {
                    _canvas = hostGo.AddComponent<Canvas>();
                    _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    _canvas.sortingOrder = -5;
                    var scaler = hostGo.AddComponent<CanvasScaler>();
                    scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    scaler.referenceResolution = new Vector2(1920f, 1080f);
                    scaler.matchWidthOrHeight = 0.5f;
                }
                // Under an existing canvas the labels need a rect to be laid out against,
                // so a plain host gets a RectTransform.
                else if (host is not RectTransform)
                {
                    hostGo.AddComponent<RectTransform>();
                }
                _root = (RectTransform)hostGo.transform;
                // A root that is itself the canvas is sized by the canvas; any other root is
                // stretched to fill its parent.
                if (_canvas.gameObject != _root.gameObject)
                {
                    _root.anchorMin = Vector2.zero;
                    _root.anchorMax = Vector2.one;
                    _root.offsetMin = _root.offsetMax = Vector2.zero;
                }
                if (!_round) _round = RoundSprite();
                return _root;
            }
        }

        static Sprite RoundSprite()
        {
            // Draws a rounded square of corner radius 10. Alpha comes from each pixel centre's
            // distance to the inner square [10,22]. Pixel (15.5,0.5) has d=9.5, so alpha is 1.
            // Pixel (2.5,2.5) has d≈10.6, so alpha is 0, giving about one pixel of soft edge.
            const int s = 32;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.DontSave,
            };
            var px = new Color[s * s];
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + .5f, y + .5f),
                        new Vector2(Mathf.Clamp(x + .5f, 10, s - 10), Mathf.Clamp(y + .5f, 10, s - 10)));
                    px[y * s + x] = new Color(1, 1, 1, Mathf.Clamp01(10f - d + .5f));
                }
            tex.SetPixels(px); tex.Apply();
            // A 10-pixel border on every side lets the Sliced Image stretch the middle while
            // keeping the corners round.
            var sp = Sprite.Create(tex, new Rect(0, 0, s, s), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(10, 10, 10, 10));
            sp.hideFlags = HideFlags.DontSave;
            return sp;
        }

        public Item Build(string name, float sizeMul, bool boxed, bool bold = false)
        {
            var rootRt = Root;

            var go = new GameObject("Label_" + name, typeof(RectTransform));
            go.layer = rootRt.gameObject.layer;
            var rt = (RectTransform)go.transform;
            rt.SetParent(rootRt, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);

            var box = go.AddComponent<Image>();
            box.sprite = _round;
            box.type = Image.Type.Sliced;
            // Sliced borders are drawn 2.2 times smaller than the sprite's own scale, which keeps
            // the corners tight on small labels.
            box.pixelsPerUnitMultiplier = 2.2f;
            // Unboxed labels keep the Image but make it clear, so both kinds share one layout.
            box.color = boxed ? BoxColor : Color.clear;
            box.raycastTarget = false;

            var tgo = new GameObject("Text", typeof(RectTransform)) { layer = go.layer };
            var trt = (RectTransform)tgo.transform;
            trt.SetParent(rt, false);
            trt.anchorMin = Vector2.zero;
            trt.anchorMax = Vector2.one;
            trt.offsetMin = trt.offsetMax = Vector2.zero;

            var t = tgo.AddComponent<TextMeshProUGUI>();
            if (font) t.font = font;
            // With fontPx 22 and sizeMul 1, a boxed label gets 20.24 and an unboxed one 24.2.
            t.fontSize = fontPx * sizeMul * (boxed ? 0.92f : 1.1f);
            t.alignment = TextAlignmentOptions.Center;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.raycastTarget = false;
            if (bold) t.fontStyle = FontStyles.Bold;
            // With no background box, a dark outline keeps the text readable over the scene.
            if (!boxed)
            {
                t.outlineWidth = 0.18f;
                t.outlineColor = new Color(0f, 0f, 0f, 0.75f);
            }

            // Stays hidden until Place activates it.
            go.SetActive(false);
            var item = new Item { root = rt, box = box, text = t, boxed = boxed };
            _items.Add(item);
            return item;
        }

        public void SetText(Item item, string text, bool process = true)
        {
            // Unchanged text skips the remeasure; Resize clears raw to force it.
            if (item.raw == text) return;
            item.raw = text;
            item.text.text = process ? Utilities.TextRenderSystem.MultiLangText.Process(text) : text;
            item.text.ForceMeshUpdate();
            // Huge bounds give the unconstrained single-line size. With fontPx 22, sc≈1.69, so a
            // boxed label adds about 23.7 to the width and 3.4 to the height; an unboxed one adds
            // only 4 to the width.
            var p = item.text.GetPreferredValues(item.text.text, 99999f, 99999f);
            float sc = fontPx / 13f;
            item.root.sizeDelta = new Vector2(p.x + (item.boxed ? 14f * sc : 4f),
                                              p.y + (item.boxed ? 2f * sc : 0f));
        }

        /// <summary>Place the label so its <paramref name="anchor"/> (=left/center/right of the
        /// box) sits at world <paramref name="pos"/>, pixel-rounded.</summary>
        public void Place(Item item, Camera cam, Vector3 pos, Color color, int anchor = 0)
        {
            if (!cam) return;
            Vector3 p = cam.WorldToScreenPoint(pos);
            // A point behind or almost at the camera has no sensible screen position, so the label
            // is hidden.
            if (p.z <= 0.01f) { Hide(item); return; }
            if (!item.root.gameObject.activeSelf) item.root.gameObject.SetActive(true);

            if (item.text.color != color) item.text.color = color;
            // Anchor 1 puts the left edge on the point, so the label extends right. Anchor -1 puts
            // the right edge there, and any other value centres it.
            var pivot = new Vector2(anchor == 1 ? 0f : anchor == -1 ? 1f : 0.5f, 0.5f);
            if (item.root.pivot != pivot) item.root.pivot = pivot;

            // Screen-space overlay conversion needs a null camera; other modes use the canvas's
            // world camera.
            Camera c = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
            // If the conversion fails, the label keeps its last position; rounding to whole units
            // keeps the text crisp.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)item.root.parent,
                    (Vector2)p, c, out Vector2 lp))
                item.root.anchoredPosition =
                    new Vector2(Mathf.Round(lp.x), Mathf.Round(lp.y));
        }

        public static void Hide(Item item)
        {
            if (item != null && item.root && item.root.gameObject.activeSelf)
                item.root.gameObject.SetActive(false);
        }

        public void HideAll() { foreach (var i in _items) Hide(i); }

        /// <summary>
        /// After changing fontPx or font, this makes the next SetText remeasure even when the text
        /// is the same.
        /// </summary>
        public void Resize() { foreach (var i in _items) i.raw = null; }
    }
}
