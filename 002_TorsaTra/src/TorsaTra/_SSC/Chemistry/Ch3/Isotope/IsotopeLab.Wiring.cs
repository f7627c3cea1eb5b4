/*
 * Builds the lab's uGUI widgets, paints its rounded, bevel and glow textures in code, and ties the
 * component into every loaded scene. Each widget helper gets its object from UiRect and applies
 * style and layout only when the shared _fresh flag says the object is new, so a reused object
 * keeps its current settings. Hook and Attach add an IsotopeLab to each object that PartOf
 * recognises. OnEnable then runs SyncPart, EnsureBuilt and OpenTab in that order. EnsureBuilt
 * builds the 3D stage and the UI for the one part chosen by Part, and OpenTab resets that part's
 * model and shows its controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Script;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    /// <summary>
    /// অধ্যায় ৩ — সমস্থানিক, পারমাণবিক গড় ভর ও আণবিক ভর (বাংলা/ইন্টারেক্টিভ)।
    /// নিজেই তৈরি হয়।
    /// </summary>
    public partial class IsotopeLab : MonoBehaviour
    {
        #region ---- UI helpers ----

        /// <summary>
        /// Makes or reuses a horizontal row. Children are sized by the group but never stretched,
        /// so each child's LayoutElement decides its width.
        /// </summary>
        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            RectTransform rt = UiRect(objName, parent, true);
            // Copied right after UiRect so the flag belongs to this row, then written back before
            // returning so a caller reading _fresh afterwards sees this row's state.
            bool fresh = _fresh;
            HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (fresh)
            {
                h.spacing = spacing;
                h.childAlignment = align;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            _fresh = fresh;
            return rt;
        }

        /// <summary>
        /// Makes a rounded, non-clickable image block. A width or height of zero or less leaves
        /// that dimension to the layout.
        /// </summary>
        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            RectTransform r = UiRect(objName, parent, true);
            bool fresh = _fresh;
            Image img = Get<Image>(r.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // Sets how large the sliced corners are drawn: radius 8 gives 32/8 = 4, and any
                // radius below 1 is clamped, giving 32. A larger radius means a smaller multiplier
                // and bigger corners.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c;
                img.raycastTarget = false;
                LayoutElement le = Get<LayoutElement>(r.gameObject);
                if (w > 0f)
                {
                    le.minWidth = le.preferredWidth = w;
                }
                if (h > 0f)
                {
                    le.minHeight = le.preferredHeight = h;
                }
            }
            _fresh = fresh;
            return img;
        }

        /// <summary>
        /// Paints a white rounded square whose alpha comes from a signed distance d, which is
        /// negative inside the shape. The size is 2r+4, so c−r is always 2 and the shape has only a
        /// 4-pixel straight run between corners, which suits 9-slicing. For r = 16 the texture is
        /// 36×36 with c = 18.
        /// </summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            int s = r * 2 + 4;
            Texture2D t = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoRound",
            };
            Color[] px = new Color[s * s];
            float c = s * 0.5f;
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0))
                        + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // Gives full alpha inside, a one-pixel soft edge around d = 0, and zero beyond
                    // half a pixel outside.
                    float a = Mathf.Clamp01(0.5f - d);
                    if (stroke > 0f)
                    {
                        // Turns the fill into a ring stroke wide. With stroke 2, d = −1 gives 1.5,
                        // clamped to 1 (kept), and d = −3 gives −0.5, clamped to 0 (cleared).
                        a *= Mathf.Clamp01(0.5f + d + stroke);
                    }
                    px[y * s + x] = new Color(1f, 1f, 1f, a);
                }
            }
            t.SetPixels(px);
            t.Apply(false, false);
            return t;
        }

        /// <summary>
        /// Paints the same rounded-square shape at 68 px with radius 32, as an overlay: a white
        /// highlight in the upper half and a dark tint in the lower half. Both fade inward from the
        /// edge.
        /// </summary>
        static Texture2D BevelTexture()
        {
            const int sz = 68;
            Texture2D t = new Texture2D(sz, sz, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoBevel",
            };
            Color[] px = new Color[sz * sz];
            float c = sz * 0.5f;
            const float r = 32f;
            for (int y = 0; y < sz; y++)
            {
                for (int x = 0; x < sz; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0))
                        + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    float a = Mathf.Clamp01(0.5f - d);
                    // depth is how far a pixel lies inside the edge, and 0 outside it.
                    float depth = Mathf.Max(0f, -d);
                    // n runs from −1 at the bottom row to +1 at the top row, because texture rows
                    // count upward from y = 0. The centre row gives n near 0, and SmoothStep then
                    // makes it almost transparent.
                    float n = Mathf.Clamp((y + 0.5f - c) / r, -1f, 1f);
                    Color col;
                    if (n > 0f)
                    {
                        // At the edge near the top, light is 0.34 + 0.08 = 0.42. At depth 3.5 it
                        // is about 0.34·e⁻¹ + 0.08·e^−0.25 ≈ 0.125 + 0.062 = 0.19.
                        float light = 0.34f * Mathf.Exp(-depth / 3.5f) + 0.08f * Mathf.Exp(-depth / 14f);
                        col = new Color(1f, 1f, 1f, light * Mathf.SmoothStep(0f, 1f, n) * a);
                    }
                    else
                    {
                        float shade = 0.4f * Mathf.Exp(-depth / 5f);
                        col = new Color(0f, 0.01f, 0.05f, shade * Mathf.SmoothStep(0f, 1f, -n) * a);
                    }
                    px[y * sz + x] = col;
                }
            }
            t.SetPixels(px);
            t.Apply(false, false);
            return t;
        }

        /// <summary>
        /// Paints a 256×64 rounded rectangle with corner radius 14 and half-extents equal to half
        /// the texture, so the shape fills it edge to edge. Its alpha fades from left to right.
        /// </summary>
        static Texture2D CardGlowTexture()
        {
            const int w = 256, h = 64;
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoCardGlow",
            };
            Color[] px = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - w / 2f) - (w / 2f - 14f);
                    float dy = Mathf.Abs(y + 0.5f - h / 2f) - (h / 2f - 14f);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0))
                        + Mathf.Min(Mathf.Max(dx, dy), 0f) - 14f;
                    float a = Mathf.Clamp01(0.5f - d);
                    // fade is (1 − x/255)^1.6. At x = 0 the alpha is 0.32, at mid-width about
                    // 0.5^1.6·0.32 ≈ 0.11, and at the last column 0.
                    float fade = Mathf.Pow(1f - x / (float)(w - 1), 1.6f);
                    px[y * w + x] = new Color(1f, 1f, 1f, a * fade * 0.32f);
                }
            }
            t.SetPixels(px);
            t.Apply(false, false);
            return t;
        }

        /// <summary>
        /// Lays out a horizontal card as "−" pill, then a column holding the label over a value
        /// text that starts at "0", then "+" pill. The returned Stepper holds the value text and
        /// both pills, so the caller can rewrite the number and enable or disable the buttons.
        /// </summary>
        Stepper MakeStepper(Transform parent, string label, UnityAction dec, UnityAction inc)
        {
            RectTransform card = UiRect("Stepper", parent, true);
            bool fresh = _fresh;
            Image img = Get<Image>(card.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 10.666667f / 4f;
                img.color = CPanelCard;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(card.gameObject);
                h.padding = new RectOffset(8, 8, 8, 8);
                h.spacing = 8f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(img, 1);
            }
            // Called for both new and reused cards, because it is not inside the fresh check.
            StrokeChild(card, CRim, 12f);

            Pill lo = MakePill(card, "−", 1, dec, 26f);
            SizeButton(lo, 54f, 50f);

            RectTransform col = VBox(card, 0f, "Value Column");
            // Read right after VBox, so these settings follow that call's flag rather than the
            // card's.
            if (_fresh)
            {
                Flex(col.gameObject, 1f);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            TextMeshProUGUI lab = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh)
            {
                lab.lineSpacing = 0f;
            }
            TextMeshProUGUI val = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh)
            {
                val.lineSpacing = 0f;
            }

            Pill hi = MakePill(card, "+", 1, inc, 26f);
            SizeButton(hi, 54f, 50f);

            return new Stepper { value = val, minus = lo, plus = hi };
        }

        /// <summary>
        /// Pins a pill's button to a fixed size. A null pill or a pill without a button does
        /// nothing, and flexibleWidth 0 stops the row from stretching it.
        /// </summary>
        static void SizeButton(Pill p, float w, float h)
        {
            if (p == null || !p.button)
            {
                return;
            }
            LayoutElement le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0f;
        }

        /// <summary>
        /// Builds a standard uGUI Slider hierarchy by hand: a 40-px-high root, a 12-px track
        /// centred vertically, a fill area, a fill, a handle slide area and a 28-px handle. The
        /// Slider is wired to these parts only on first creation.
        /// </summary>
        Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityAction<float> onChange)
        {
            RectTransform rt = UiRect(objName, parent, true);
            bool fresh = _fresh;
            if (fresh)
            {
                LayoutElement le = Get<LayoutElement>(rt.gameObject);
                le.minHeight = le.preferredHeight = 40f;
            }

            RectTransform bg = UiRect("Background", rt, true);
            bool freshBg = _fresh;
            Image bgImg = Get<Image>(bg.gameObject);
            if (freshBg)
            {
                bg.anchorMin = new Vector2(0f, 0.5f);
                bg.anchorMax = new Vector2(1f, 0.5f);
                bg.pivot = new Vector2(0.5f, 0.5f);
                // sizeDelta x = 0 with the anchors stretched across makes the track exactly as
                // wide as the slider.
                bg.sizeDelta = new Vector2(0f, 12f);
                bg.anchoredPosition = Vector2.zero;
                bgImg.sprite = Round;
                bgImg.type = Image.Type.Sliced;
                bgImg.pixelsPerUnitMultiplier = 16f / 3f;
                bgImg.color = new Color(1f, 1f, 1f, 0.12f);
            }

            RectTransform fillArea = UiRect("Fill Area", rt, true);
            if (_fresh)
            {
                fillArea.anchorMin = new Vector2(0f, 0.5f);
                fillArea.anchorMax = new Vector2(1f, 0.5f);
                fillArea.pivot = new Vector2(0.5f, 0.5f);
                // Width is parent − 14, and the −7 shift with a centred pivot puts the left edge
                // at 0 and the right edge 14 px short.
                fillArea.sizeDelta = new Vector2(-14f, 12f);
                fillArea.anchoredPosition = new Vector2(-7f, 0f);
            }

            RectTransform fillR = UiRect("Fill", fillArea, true);
            bool freshFill = _fresh;
            Image fillImg = Get<Image>(fillR.gameObject);
            if (freshFill)
            {
                // The fill keeps 14 px of width, so even the minimum value shows a small rounded
                // cap.
                fillR.sizeDelta = new Vector2(14f, 0f);
                fillImg.sprite = Round;
                fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 16f / 3f;
                fillImg.color = fill;
                fillImg.raycastTarget = false;
            }

            RectTransform slide = UiRect("Handle Slide Area", rt, true);
            if (_fresh)
            {
                Stretch(slide, 14f, 0f, 14f, 0f);
            }
            RectTransform handle = UiRect("Handle", slide, true);
            bool freshH = _fresh;
            Image handleImg = Get<Image>(handle.gameObject);
            if (freshH)
            {
                handle.sizeDelta = new Vector2(28f, 0f);
                handleImg.sprite = Round;
                handleImg.color = Color.white;
                Shadow sh = handleImg.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop;
                sh.effectDistance = new Vector2(0f, -2f);
            }
            if (freshH)
            {
                StrokeChild(handle, fill, 14f);
            }

            Slider s = Get<Slider>(rt.gameObject);
            if (fresh)
            {
                s.fillRect = fillR;
                s.handleRect = handle;
                s.targetGraphic = handleImg;
                s.direction = Slider.Direction.LeftToRight;
                s.minValue = min;
                s.maxValue = max;
                // wholeNumbers makes every value handed to onChange a whole number between min and
                // max. Navigation None keeps keyboard and gamepad focus moves from dragging the
                // slider.
                s.wholeNumbers = true;
                s.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Added on every call, new or reused, because listeners added with AddListener are not
            // saved with the scene.
            s.onValueChanged.AddListener(onChange);
            return s;
        }

        /// <summary>
        /// A TEX display-style nuclear notation — mass number small up-left, atomic number
        /// small down-left, the element's symbol in balance — the way it is actually printed.
        /// </summary>
        Notation MakeNotation(Transform parent, float size)
        {
            RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");

            // ── The two numbers share one column, so A sits directly above Z and the symbol is
            // balanced by both — exactly the a-over-z notation a student has to read correctly. ──
            RectTransform numbers = VBox(row, -size * 0.12f, "Numbers");
            // The negative spacing pulls A and Z together. For size 60 the gap is −7.2 and each
            // number is set at 25.2.
            if (_fresh)
            {
                numbers.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            }
            TextMeshProUGUI a = Txt(numbers, "1", size * 0.42f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(numbers, "1", size * 0.42f, CProton, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f;
                // NoWrap keeps multi-digit numbers and two-letter symbols on one line, so the
                // notation does not reflow.
                a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }

            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// Takes z before a, although the display shows the mass number above the atomic number.
        /// Each text is checked on its own, so a partly destroyed notation still updates the parts
        /// that remain.
        /// </summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null)
            {
                return;
            }
            if (n.a)
            {
                n.a.text = P(a.ToString());
            }
            if (n.z)
            {
                n.z.text = P(z.ToString());
            }
            if (n.sym)
            {
                n.sym.text = P(sym);
            }
        }

        /// <summary>
        /// A flexible, faint card with a small muted label over a large bold value that starts
        /// empty. Only the value text is returned, since the label never changes after creation.
        /// </summary>
        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform rt = UiRect("Fact", parent, true);
            bool fresh = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 3.2f;
                img.color = new Color(1f, 1f, 1f, 0.05f);
                img.raycastTarget = false;
                VerticalLayoutGroup v = VLayout(rt, 2f, new RectOffset(10, 8, 8, 8));
                v.childAlignment = TextAnchor.UpperLeft;
                Flex(rt.gameObject, 1f);
            }
            StrokeChild(rt, CRim, 10f);

            TextMeshProUGUI l = Txt(rt, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            if (_fresh)
            {
                l.lineSpacing = 0f;
            }
            TextMeshProUGUI v_ = Txt(rt, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh)
            {
                v_.lineSpacing = 0f;
                v_.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Fact { value = v_ };
        }

        /// <summary>
        /// Makes count pills in a wrapping flow, each starting with empty text. click gets the
        /// index of the pill that was pressed.
        /// </summary>
        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            RectTransform rt = Flow(parent, 7f, 7f, objName);
            List<Pill> pool = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // A per-iteration copy is needed because the lambdas would otherwise share i. With
                // count 3, every pill would then report 3 once the loop had finished.
                int idx = i;
                pool.Add(MakePill(rt, "", style, () => click(idx), size));
            }
            return pool;
        }

        /// <summary>
        /// Bold top-left text. The 4-unit line spacing is set only when the object is new.
        /// </summary>
        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh)
            {
                t.lineSpacing = 4f;
            }
            return t;
        }

        /// <summary>
        /// The card is returned for layout control, and its empty note text comes back through text
        /// so the caller can fill it later.
        /// </summary>
        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f,
                new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        #endregion

        #region ---- models ----

        /// <summary>
        /// Prints at most four decimals with a '.' separator whatever the user's culture: 12.345678
        /// becomes "12.3457" and 50.0 becomes "50".
        /// </summary>
        static string Pct(double v)
        {
            return v.ToString("0.####", CultureInfo.InvariantCulture);
        }

        #endregion

        #region ---- assembly ----

        /// <summary>
        /// Runs once after the first scene loads. Removing the handler before adding it means
        /// repeated calls never subscribe twice. The loop covers scenes that are already open,
        /// since sceneLoaded will not fire for them.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
            {
                Attach(UnityEngine.SceneManagement.SceneManager.GetSceneAt(i));
            }
        }

        static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            Attach(scene);
        }

        /// <summary>
        /// Returns −1 for a destroyed transform, for one without a direct child named "Target", or
        /// for a trimmed name not found in PartObjects. Otherwise it returns that name's index,
        /// which selects the lab part.
        /// </summary>
        public static int PartOf(Transform t)
        {
            if (!t || !t.Find("Target"))
            {
                return -1;
            }
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        /// <summary>
        /// Walks every transform in the scene, inactive ones included. Objects that already have an
        /// IsotopeLab are skipped, so attaching the same scene twice adds nothing new.
        /// </summary>
        static void Attach(UnityEngine.SceneManagement.Scene scene)
        {
            if (!scene.isLoaded)
            {
                return;
            }
            foreach (GameObject go in scene.GetRootGameObjects())
            {
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p < 0 || t.GetComponent<IsotopeLab>())
                    {
                        continue;
                    }
                    // On an active object, AddComponent can run OnEnable before part is assigned.
                    // SyncPart in OnEnable reads the part from the transform itself, so the build
                    // does not depend on this assignment.
                    t.gameObject.AddComponent<IsotopeLab>().part = p;
                }
            }
        }

        /// <summary>
        /// Clamped to the four parts that the builder switches handle: 7 becomes 3 (molecule) and
        /// −1 becomes 0 (nucleus).
        /// </summary>
        int Part { get { return Mathf.Clamp(part, 0, 3); } }

        /// <summary>
        /// Leaves part as it is when the transform's name or its Target child no longer matches.
        /// </summary>
        void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0)
            {
                part = p;
            }
        }

        /// <summary>
        /// Caches Camera.main and looks it up again once the cached camera is destroyed or
        /// disabled.
        /// </summary>
        Camera Cam
        {
            get
            {
                if (!_cam || !_cam.isActiveAndEnabled)
                {
                    _cam = Camera.main;
                }
                return _cam;
            }
        }

        /// <summary>
        /// Only in play mode, and only when a CameraPanner sits on the same object and
        /// orbitAroundTarget is set: the camera then rotates around the screen centre.
        /// </summary>
        void Awake()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            CameraPanner panner = GetComponent<CameraPanner>();
            if (panner && orbitAroundTarget)
            {
                panner.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
            }
        }

        void OnEnable()
        {
            SyncPart();
            EnsureBuilt();
            OpenTab(Part);
        }

        /// <summary>
        /// Edit-mode version of OnEnable. It returns when playing, or when the component has been
        /// destroyed or disabled in the meantime.
        /// </summary>
        void DeferredEnable()
        {
            if (!this || !isActiveAndEnabled || Application.isPlaying)
            {
                return;
            }
            SyncPart();
            EnsureBuilt();
            OpenTab(Part);
        }

        void OnDisable()
        {
            if (_uiRoot && Application.isPlaying)
            {
                HideFlash();
            }
        }

        /// <summary>
        /// Destroys everything this lab created and clears _built, so a later build starts from
        /// nothing.
        /// </summary>
        void OnDestroy()
        {
            foreach (UnityEngine.Object o in _owned)
            {
                if (o)
                {
                    Zap(o);
                }
            }
            _owned.Clear();
            _built = false;
        }

        /// <summary>
        /// Destroy is used in play mode; DestroyImmediate is used in edit mode, where Unity does
        /// not allow Destroy.
        /// </summary>
        static void Zap(UnityEngine.Object o)
        {
            if (!o)
            {
                return;
            }
            if (Application.isPlaying)
            {
                Destroy(o);
            }
            else
            {
                DestroyImmediate(o);
            }
        }

        /// <summary>
        /// Keeps a font that is already assigned. Otherwise it takes the first loaded TMP font
        /// asset whose name contains "SUTOM", and leaves banglaFont null if there is none.
        /// </summary>
        void ResolveFont()
        {
            if (banglaFont)
            {
                return;
            }
            foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (f && f.name.Contains("SUTOM"))
                {
                    banglaFont = f;
                    break;
                }
            }
        }

        /// <summary>
        /// Removes generated children, meaning those flagged DontSave, except this object itself.
        /// It then destroys owned assets and forgets every cached reference, including the per-part
        /// slots, so no stale reference survives a rebuild.
        /// </summary>
        void ClearBuilt()
        {
            DropGuide();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                {
                    Zap(t.gameObject);
                }
            }
            foreach (UnityEngine.Object o in _owned)
            {
                if (o)
                {
                    Zap(o);
                }
            }
            _owned.Clear();
            _assets.Clear();
            _occ.Clear();
            _billboards.Clear();
            _lights.Clear();
            _widths.Clear();
            _tabCards.Clear();
            _pauseBtns.Clear();
            ClearNucleusRefs();
            ClearBalanceRefs();
            ClearAverageRefs();
            ClearMoleculeRefs();
            for (int i = 0; i < 4; i++)
            {
                _ctrlRoots[i] = null;
                _panes[i] = null;
            }
        }

        /// <summary>
        /// Skips the work only when the built flag is set and the stage, view and UI root all still
        /// exist, so deleting any of them forces a full clear and rebuild. Scenes with buildVersion
        /// below 5 first lose their saved objects. In edit mode they are then stamped 5 and marked
        /// as changed.
        /// </summary>
        void EnsureBuilt()
        {
            if (_built && _stage && _view && _uiRoot)
            {
                return;
            }
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            _upgrade = buildVersion < 5;
            if (buildVersion < 5)
            {
                DropPersisted();
            }
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 5;
                _sceneChanged = true;
            }
            _upgrade = false;
        }

        /// <summary>
        /// Paths are looked up from this object, with the stage searched under the Target child.
        /// DestroyImmediate is used here in both modes.
        /// </summary>
        void DropPersisted()
        {
            string[] names = { UiName, SkyName, "Target/Isotope Stage" };
            foreach (string n in names)
            {
                Transform t = transform.Find(n);
                if (t)
                {
                    DestroyImmediate(t.gameObject);
                }
            }
        }

        /// <summary>
        /// The stage goes under the Target child when there is one, otherwise under this object;
        /// the sky always goes under this object. The proton material is made before the part
        /// switch, so it exists whichever builder runs.
        /// </summary>
        void BuildStage()
        {
            Transform host = transform.Find("Target");
            _stage = Node(StageName, host ? host : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);

            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("88aaff"), 0.55f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8d6"), 0.4f);
            }

            _pMat = Lit("proton", CProton, 0.82f, 0.05f, Hex("3a0010") * glowStrength);

            switch (Part)
            {
                case 0:
                    BuildNucleusStage();
                    break;
                case 1:
                    BuildBalance();
                    break;
                case 2:
                    BuildAverage();
                    break;
                default:
                    BuildMolecule();
                    break;
            }
        }

        void BuildControls(Transform content)
        {
            switch (Part)
            {
                case 0:
                    BuildNucleusControls(content);
                    break;
                case 1:
                    BuildBalanceControls(content);
                    break;
                case 2:
                    BuildAverageControls(content);
                    break;
                default:
                    BuildMoleculeControls(content);
                    break;
            }
        }

        void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0:
                    BuildNucleusInfo(content);
                    break;
                case 1:
                    BuildBalanceInfo(content);
                    break;
                case 2:
                    BuildAverageInfo(content);
                    break;
                default:
                    BuildMoleculeInfo(content);
                    break;
            }
        }

        /// <summary>
        /// Resets the model first. The tab shown is always Part, so only that part's root stays
        /// active. The hint line is then chosen to match it, the control list is scrolled back to
        /// the top, and the stage is applied with 0.
        /// </summary>
        void OpenTab(int t)
        {
            ResetModels();
            _tab = Part;
            if (_isoRoot)
            {
                _isoRoot.gameObject.SetActive(_tab == 0);
            }
            if (_balRoot)
            {
                _balRoot.gameObject.SetActive(_tab == 1);
            }
            if (_avgRoot)
            {
                _avgRoot.gameObject.SetActive(_tab == 2);
            }
            if (_molRoot)
            {
                _molRoot.gameObject.SetActive(_tab == 3);
            }
            ShowModeUI(_tab);
            SetText(_hint, _tab == 0
                ? "মডেল ঘোরান · জুম করুন · নিউক্লিয়াস বড় করে দেখানো"
                : _tab == 1
                    ? "আগে অনুমান করুন, তারপর বাটখারা দিয়ে মিলিয়ে দেখুন"
                    : _tab == 2
                        ? "১০০টি পরমাণুর একটি নমুনা · স্লাইডার সরান"
                        : "পরমাণুতে চাপুন, অণুতে যোগ হবে");
            if (_inputScroll)
            {
                _inputScroll.verticalNormalizedPosition = 1f;
            }
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        /// <summary>
        /// Clears pause and refreshes the pause buttons. It then hides any flash message before
        /// calling the reset for the current part.
        /// </summary>
        void ResetModels()
        {
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            switch (Part)
            {
                case 0:
                    ResetNucleus();
                    break;
                case 1:
                    ResetBalance();
                    break;
                case 2:
                    ResetAverage();
                    break;
                default:
                    ResetMolecule();
                    break;
            }
        }

        #endregion
    }
}
