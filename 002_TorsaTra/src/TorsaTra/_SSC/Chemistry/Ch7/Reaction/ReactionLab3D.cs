/*
 * Builds the lab's generated UI widgets and procedural textures, attaches a ReactionLab component
 * to every scene object that matches a known part, and drives that component's build and teardown.
 * Most widget builders call UiRect, capture _fresh to learn whether the object was just created,
 * and set layout, sprite and colour only then, so later rebuilds reuse existing objects without
 * overwriting them. Hook registers scene-load handling; OnEnable then syncs part, builds through
 * EnsureBuilt (ClearBuilt, BuildStage, BuildUI) and opens the tab. OnDestroy and ClearBuilt free
 * generated objects through Zap, which picks Destroy or DestroyImmediate by play mode.
 */
using Script.NewInputSystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab : MonoBehaviour
    {
        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            // _fresh is captured right after UiRect because the Get call below may change it. It
            // is restored before returning, so a caller that checks _fresh after HBox sees whether
            // the row itself was new.
            var rt = UiRect(objName, parent, true);
            var fresh = _fresh;
            var l = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (fresh)
            {
                l.spacing = spacing;
                l.childAlignment = align;
                l.childControlWidth = l.childControlHeight = true;
                l.childForceExpandWidth = l.childForceExpandHeight = false;
            }
            _fresh = fresh;
            return rt;
        }

        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            var rt = UiRect(objName, parent, true);
            var fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // A higher multiplier draws the sliced corners smaller. For example, radius 8
                // gives 4, and radius 32 gives 1. The Max guard keeps a zero or negative radius
                // from dividing by zero, which makes the multiplier 32.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c;
                img.raycastTarget = false;
                // Only positive sizes are pinned. Passing 0 leaves that axis to the layout group.
                var le = Get<LayoutElement>(rt.gameObject);
                if (w > 0) { le.minWidth = le.preferredWidth = w; }
                if (h > 0) { le.minHeight = le.preferredHeight = h; }
            }
            _fresh = fresh;
            return img;
        }

        // Rounded-square mask with corner radius r; a positive stroke hollows it to a ring.
        static Texture2D RoundTexture(int r, float stroke)
        {
            // The texture is 2r plus 4 pixels wide, so the straight run between the corner arcs is
            // 4 pixels, which gives a sliced sprite a flat middle to stretch.
            int w = r * 2 + 4;
            var tex = new Texture2D(w, w, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound" };
            var px = new Color[w * w];
            float center = w * 0.5f;
            for (int y = 0; y < w; y++)
                for (int x = 0; x < w; x++)
                {
                    // dx and dy are each pixel's offset past the flat core. dist is the signed
                    // distance to the rounded edge: negative inside, positive outside. For r=16
                    // (w=36), pixel (0,0) gets dist ≈ 5.9, so alpha is 0, while pixel (0,17) gets
                    // dist −0.5, so alpha is 1.
                    float dx = Mathf.Abs(x + 0.5f - center) - (center - r);
                    float dy = Mathf.Abs(y + 0.5f - center) - (center - r);
                    float dist = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // The 0.5−dist ramp gives about one pixel of antialiasing across the edge.
                    float a = Mathf.Clamp01(0.5f - dist);
                    // The second factor falls to zero once a pixel lies more than stroke+0.5
                    // inside the edge. With stroke 2, dist −0.5 keeps full alpha and dist −3
                    // becomes transparent, which leaves a ring about 2 px wide.
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + dist + stroke);
                    px[y * w + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        // Bevel mask over a rounded square: a white highlight along the inner edge of the
        // top half and a dark shade along the bottom half, both fading inward.
        static Texture2D BevelTexture()
        {
            const int N = 68, r = 32;
            var tex = new Texture2D(N, N, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel" };
            var px = new Color[N * N];
            float center = N * 0.5f;
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - center) - (center - r);
                    float dy = Mathf.Abs(y + 0.5f - center) - (center - r);
                    float dist = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    float a = Mathf.Clamp01(0.5f - dist);
                    // inset is how far a pixel lies inside the edge, and 0 outside it. The
                    // exponential falloffs use it so the bevel hugs the rim.
                    float inset = Mathf.Max(0f, -dist);
                    // Texture rows count from the bottom, so dark > 0 is the upper half. At the
                    // middle row dark ≈ 0, and SmoothStep fades both effects to nothing.
                    float dark = Mathf.Clamp((y + 0.5f - center) / r, -1f, 1f);
                    Color col;
                    if (dark > 0f)
                    {
                        // At the rim the highlight peaks at 0.42 alpha. At inset 3.5 it is about
                        // 0.19, and the slower 0.08 term keeps a faint glow further in.
                        float peak = 0.34f * Mathf.Exp(-inset / 3.5f) + 0.08f * Mathf.Exp(-inset / 14f);
                        col = new Color(1f, 1f, 1f, peak * Mathf.SmoothStep(0f, 1f, dark) * a);
                    }
                    else
                    {
                        // At the rim the shade peaks at 0.40, and it drops to about 0.15 at inset
                        // 5.
                        float peak = 0.40f * Mathf.Exp(-inset / 5f);
                        col = new Color(0f, 0.010f, 0.050f, peak * Mathf.SmoothStep(0f, 1f, -dark) * a);
                    }
                    px[y * N + x] = col;
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        // Soft white rounded glow placed behind a card, brightest on the left and fading
        // toward the right.
        static Texture2D CardGlowTexture()
        {
            const int W = 256, H = 64;
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow" };
            var px = new Color[W * H];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    // The core half-extents are inset by 14 and the edge radius is H/2−18 = 14, so
                    // the rounded box fills the full 256×64 texture with 14 px corners.
                    float dx = Mathf.Abs(x + 0.5f - W * 0.5f) - (W * 0.5f - 14f);
                    float dy = Mathf.Abs(y + 0.5f - H * 0.5f) - (H * 0.5f - 14f);
                    float dist = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - (H * 0.5f - 18f);
                    float a = Mathf.Clamp01(0.5f - dist);
                    // bias runs from 1 at x=0 to 0 at the last column, and is about 0.33 at the
                    // midpoint (0.5^1.6). Combined with 0.32, the strongest alpha is 0.32 at the
                    // left edge.
                    float bias = Mathf.Pow(1f - x / (W - 1f), 1.6f);
                    px[y * W + x] = new Color(1f, 1f, 1f, a * bias * 0.32f);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        // A control tile: rounded card holding − and + buttons with a value in the middle.
        struct Stepper { public TextMeshProUGUI value; public Pill minus, plus; }

        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec, UnityEngine.Events.UnityAction inc)
        {
            // The card's own style is applied only on first creation. StrokeChild and the child
            // builders below run on every call.
            var box = UiRect("Stepper", parent, true);
            var fresh = _fresh;
            var card = Get<Image>(box.gameObject);
            if (fresh)
            {
                card.sprite = Round;
                card.type = Image.Type.Sliced;
                card.pixelsPerUnitMultiplier = 96f / 36f;
                card.color = CPanelCard;
                var l = Get<HorizontalLayoutGroup>(box.gameObject);
                l.padding = new RectOffset(8, 8, 8, 8);
                l.spacing = 8f;
                l.childAlignment = TextAnchor.MiddleCenter;
                l.childControlWidth = l.childControlHeight = true;
                l.childForceExpandWidth = l.childForceExpandHeight = false;
                Depth(card, 1);
            }
            StrokeChild(box, CRim, 12f);

            var m = MakePill(box, "−", 1, dec, 26f);
            SizeButton(m, 54f, 50f);

            // The middle column flexes to take the space left between the two fixed 54×50 buttons.
            var colRt = VBox(box, 0f, "Value Column");
            if (_fresh)
            {
                Flex(colRt.gameObject, 1f);
                colRt.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            var lab = Txt(colRt, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) lab.lineSpacing = 0f;
            var val = Txt(colRt, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) val.lineSpacing = 0f;

            var p = MakePill(box, "+", 1, inc, 26f);
            SizeButton(p, 54f, 50f);
            return new Stepper { value = val, minus = m, plus = p };
        }

        // Pins a button's laid-out size so it does not flex.
        static void SizeButton(Pill p, float w, float h)
        {
            // Returns silently when the pill or its button is missing, using Unity's
            // destroyed-object check on the button.
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            // Only the width is made non-flexible. Flexible height is left as it was.
            le.flexibleWidth = 0f;
        }

        // Thick filled slider with a white handle carrying a drop shadow.
        Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> onChange)
        {
            var rt = UiRect(objName, parent, true);
            var fresh = _fresh;
            if (fresh)
            {
                var le = Get<LayoutElement>(rt.gameObject);
                le.minHeight = le.preferredHeight = 40f;
            }

            var bg = UiRect("Background", rt, true);
            var fbg = _fresh;
            var track = Get<Image>(bg.gameObject);
            if (fbg)
            {
                // The track is a 12 px bar centred vertically that spans the full width.
                bg.anchorMin = new Vector2(0f, 0.5f); bg.anchorMax = new Vector2(1f, 0.5f);
                bg.pivot = new Vector2(0.5f, 0.5f); bg.sizeDelta = new Vector2(0f, 12f); bg.anchoredPosition = Vector2.zero;
                track.sprite = Round; track.type = Image.Type.Sliced; track.pixelsPerUnitMultiplier = 96f / 18f;
                track.color = new Color(1f, 1f, 1f, 0.12f);
            }

            var area = UiRect("Fill Area", rt, true);
            if (_fresh)
            {
                area.anchorMin = new Vector2(0f, 0.5f); area.anchorMax = new Vector2(1f, 0.5f);
                area.pivot = new Vector2(0.5f, 0.5f);
                // The fill area is 14 px narrower and shifted 7 px left, so it spans from the left
                // edge to 14 px short of the right edge.
                area.sizeDelta = new Vector2(-14f, 12f); area.anchoredPosition = new Vector2(-7f, 0f);
            }
            var fill2 = UiRect("Fill", area, true);
            var ff = _fresh;
            var fillImg = Get<Image>(fill2.gameObject);
            if (ff)
            {
                // The fill is 14 px wider than its anchored span. At the minimum value a 14 px
                // rounded stub still shows, and at the maximum the fill reaches the track's right
                // edge.
                fill2.sizeDelta = new Vector2(14f, 0f);
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced; fillImg.pixelsPerUnitMultiplier = 96f / 18f;
                fillImg.color = fill; fillImg.raycastTarget = false;
            }

            var slide = UiRect("Handle Slide Area", rt, true);
            // Insetting the handle's travel by 14 px on each side keeps the 28 px handle fully
            // inside the slider at both ends.
            if (_fresh) Stretch(slide, 14f, 0f, 14f, 0f);

            var handle = UiRect("Handle", slide, true);
            var fh = _fresh;
            var himg = Get<Image>(handle.gameObject);
            if (fh)
            {
                handle.sizeDelta = new Vector2(28f, 0f);
                himg.sprite = Round; himg.color = Color.white;
                // The Shadow is added only on the fresh path, so rebuilding an existing handle
                // does not stack shadows.
                var sh = himg.gameObject.AddComponent<UnityEngine.UI.Shadow>();
                sh.effectColor = CDrop; sh.effectDistance = new Vector2(0, -2);
            }
            // Rim in the fill colour around the white handle.
            if (fh) StrokeChild(handle, fill, 14f);

            var s = Get<Slider>(rt.gameObject);
            if (fresh)
            {
                s.fillRect = fill2; s.handleRect = handle;
                s.targetGraphic = himg; s.direction = Slider.Direction.LeftToRight;
                // wholeNumbers makes the slider step in integers between min and max.
                s.minValue = min; s.maxValue = max; s.wholeNumbers = true;
                // Turning navigation off stops UI navigation input from moving the slider.
                s.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Listeners are cleared before onChange is added, so repeated builds leave exactly one
            // of these persistent-free listeners rather than stacking callbacks.
            s.onValueChanged.RemoveAllListeners();
            s.onValueChanged.AddListener(onChange);
            return s;
        }

        // Nuclide notation: mass number over atomic number beside the symbol.
        class Notation { public TextMeshProUGUI a, z, sym; }

        Notation MakeNotation(Transform parent, float size)
        {
            var row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            // The negative spacing pulls the two numbers together. At size 50 it is −6, and each
            // number is drawn at 21.
            var nums = VBox(row, -size * 0.12f, "Numbers");
            if (_fresh) nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            var a = Txt(nums, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            var z = Txt(nums, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            var sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh) { a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f; a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// The parameters are taken as z then a, but each value goes to its own matching text. Each
        /// text component is checked so a destroyed one is skipped.
        /// </summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) { return; }
            if (n.a) { n.a.text = P(a.ToString()); }
            if (n.z) { n.z.text = P(z.ToString()); }
            if (n.sym) { n.sym.text = P(sym); }
        }

        // One label/value cell on the dark panel.
        struct Fact { public TextMeshProUGUI value; }

        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            var rt = UiRect("Fact", parent, true);
            var fresh = _fresh;
            var card = Get<Image>(rt.gameObject);
            if (fresh)
            {
                card.sprite = Round; card.type = Image.Type.Sliced; card.pixelsPerUnitMultiplier = 96f / 30f;
                card.color = new Color(1f, 1f, 1f, 0.05f); card.raycastTarget = false;
                var l = VLayout(rt, 2f, new RectOffset(10, 8, 8, 8));
                l.childAlignment = TextAnchor.UpperLeft;
                Flex(rt.gameObject, 1f);
            }
            StrokeChild(rt, CRim, 10f);
            var lab = Txt(rt, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // The label's line spacing is also reapplied during a version upgrade. Its text is set
            // on every call, so a reused cell picks up a changed label.
            if (_fresh || _upgrade) lab.lineSpacing = 6f;
            lab.text = P(label);
            var val = Txt(rt, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { val.lineSpacing = 0f; val.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = val };
        }

        // Fixed pool of small buttons in a wrapping strip.
        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            var box = Flow(parent, 7f, 7f, objName);
            var list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // idx copies the loop counter so each closure keeps its own index. Capturing i
                // directly would make every pill report count when clicked.
                int idx = i;
                list.Add(MakePill(box, "", style, () => click(idx), size));
            }
            return list;
        }

        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            var t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        // Tinted note card, returning its body text.
        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            var card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Prints up to four decimals with a dot separator in every locale. For example, 12.50
        /// gives "12.5" and 0.33333 gives "0.3333".
        /// </summary>
        static string Pct(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        public static string[] PartLabels => ReactionContent.PartLabels;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Unsubscribing first keeps a repeated Hook call from registering the handler twice.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Scenes that were already loaded before Hook ran never raise sceneLoaded, so they are
            // attached here directly.
            for (int i = 0; i < SceneManager.sceneCount; i++)
                Attach(SceneManager.GetSceneAt(i));
        }

        public static int PartOf(Transform t)
        {
            // A transform counts as a part only if it has a direct child named Target. Its trimmed
            // name must then appear in PartObjects, whose index becomes the part number. Anything
            // else yields −1.
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Attach(scene);

        static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (var root in scene.GetRootGameObjects())
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p >= 0 && !t.GetComponent<ReactionLab>())
                        t.gameObject.AddComponent<ReactionLab>().part = p;
                }
        }

        Camera Cam
        {
            get
            {
                // The camera is re-fetched whenever the cached one is destroyed or inactive.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        void Awake()
        {
            if (!Application.isPlaying) return;
            var panner = GetComponent<CameraPanner>();
            if (panner && orbitAroundTarget) panner.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        void OnEnable()
        {
            // part must be synced before EnsureBuilt, because BuildStage, BuildControls and
            // BuildInfo all choose their content by Part.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        void DeferredEnable()
        {
            // This runs only in edit mode, and only while the component still exists and is
            // active.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void OnDisable()
        {
            // Nothing is hidden in edit mode or before the UI exists.
            if (!_uiRoot || !Application.isPlaying) return;
            HideFlash();
            HideResult();
        }

        void OnDestroy()
        {
            foreach (var o in _owned)
                if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Destroy is deferred to the end of the frame in play mode. In edit mode Destroy is
            // not allowed, so DestroyImmediate is used.
            if (Application.isPlaying) { Destroy(o); return; }
            DestroyImmediate(o);
        }

        void ResolveFont()
        {
            if (banglaFont) return;
            // This searches every loaded TMP font asset and keeps the first whose name contains
            // the given text. If none matches, banglaFont stays unset.
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (f && f.name.Contains("SUTOM"))
                {
                    banglaFont = f;
                    return;
                }
            }
        }

        void ClearBuilt()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            foreach (var o in _owned)
                if (o) Zap(o);
            _owned.Clear();
            _assets.Clear();
            _occ.Clear();
            _billboards.Clear();
            _lights.Clear();
            _widths.Clear();
            _tabCards.Clear();
            _pauseBtns.Clear();
            _sparks.Clear();
            _motes.Clear();
            _confetti.Clear();
            _letters.Clear();
            _actions.Clear();
            _result3D = null;
            _title3D = null;
            ClearChangeRefs();
            ClearDirRefs();
            ClearRedoxRefs();
            ClearTypesRefs();
            ClearLifeRefs();
            ClearRateRefs();
            ClearGuideRefs();
            // Six slots are cleared, one per part index 0 to 5.
            for (int i = 0; i < 6; i++)
            {
                _ctrlRoots[i] = null;
                _panes[i] = null;
            }
        }

        void EnsureBuilt()
        {
            // A rebuild happens only when one of the three roots has been destroyed or nothing has
            // been built yet.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // Scenes saved before version 2 get new backdrop defaults, and their previously saved
            // generated objects are dropped before rebuilding.
            _upgrade = buildVersion < 2;
            if (buildVersion < 2)
            {
                backgroundTop = new Color(0.16f, 0.13f, 0.38f, 1f);
                backgroundBottom = new Color(0.01f, 0.012f, 0.05f, 1f);
                starBrightness = 0.45f;
                DropPersisted();
            }
            BuildStage();
            BuildUI();
            Ch3.Ch3Layout.Polish(_uiRoot);
            _built = true;
            // The version bump is stored only in edit mode, and _sceneChanged marks the scene as
            // modified. In play mode buildVersion stays unchanged.
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 2;
                _sceneChanged = true;
            }
            // _upgrade is cleared after the build so later widget calls such as MakeFact do not
            // keep reapplying upgrade styling.
            _upgrade = false;
        }

        void DropPersisted()
        {
            foreach (var path in new[] { UiName, SkyName, "Target/Reaction Stage" })
            {
                var t = transform.Find(path);
                // These paths are the root-level UI and sky objects and the stage under Target,
                // matching where BuildStage and BuildUI place them.
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Out-of-range values are clamped. For example, part 9 gives 5 and −1 gives 0, so the
        /// default cases below handle part 5.
        /// </summary>
        int Part => Mathf.Clamp(part, 0, 5);

        void BuildStage()
        {
            var target = transform.Find("Target");
            // The stage is parented under Target when that child exists, otherwise under this
            // object. The sky always hangs directly under this object.
            _stage = Node(StageName, target ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("c4b5fd", 1f), 0.55f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8c2", 1f), 0.4f);
            }
            BuildConfetti();
            BuildSparks();
            switch (Part)
            {
                case 0:
                    BuildMotes(30, new Vector3(4.4f, 3.2f, 1.6f), Vector3.zero, Hex("ffc9a8", 1f));
                    BuildChangeStage();
                    break;
                case 1:
                    BuildMotes(30, new Vector3(4.4f, 3f, 1.6f), Vector3.zero, Hex("96f2d7", 1f));
                    BuildDirStage();
                    break;
                case 2:
                    BuildMotes(30, new Vector3(4.2f, 3f, 1.6f), Vector3.zero, Hex("ffd8a8", 1f));
                    BuildRedoxStage();
                    break;
                case 3:
                    BuildMotes(30, new Vector3(4.4f, 3f, 1.6f), Vector3.zero, Hex("a5d8ff", 1f));
                    BuildTypesStage();
                    break;
                case 4:
                    BuildMotes(30, new Vector3(4.6f, 3f, 1.6f), Vector3.zero, Hex("ffe066", 1f));
                    BuildLifeStage();
                    break;
                default:
                    BuildMotes(30, new Vector3(4.2f, 3f, 1.6f), Vector3.zero, Hex("b2f2bb", 1f));
                    BuildRateStage();
                    break;
            }
            // The 3D title starts inactive; SetTitle updates its text and colour through SetLabel.
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", false);
            _title3D.gameObject.SetActive(false);
        }

        void SetTitle(string s, Color c) => SetLabel(_title3D, s, c);

        void BuildControls(Transform content)
        {
            // The guide card is added first, so it sits above every part's own controls.
            BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildChangeControls(content); return;
                case 1: BuildDirControls(content); return;
                case 2: BuildRedoxControls(content); return;
                case 3: BuildTypesControls(content); return;
                case 4: BuildLifeControls(content); return;
                default: BuildRateControls(content); return;
            }
        }

        void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildChangeInfo(content); return;
                case 1: BuildDirInfo(content); return;
                case 2: BuildRedoxInfo(content); return;
                case 3: BuildTypesInfo(content); return;
                case 4: BuildLifeInfo(content); return;
                default: BuildRateInfo(content); return;
            }
        }
    }
}
