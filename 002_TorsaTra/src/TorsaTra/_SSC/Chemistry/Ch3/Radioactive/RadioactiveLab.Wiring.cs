/*
 * Builds and runs one part of a radioactivity lab: a 3D stage plus a generated UI panel, attached
 * automatically to any scene object whose trimmed name is listed in PartObjects and which has a
 * "Target" child. Hook and Attach add the component on scene load. OnEnable then syncs the part
 * index, builds the stage and UI once through EnsureBuilt, and opens the tab, which resets the
 * per-part model. Part 0 is decay, 1 medicine, 2 agriculture, 3 power, and 4 or above harm. The UI
 * helpers reuse existing children, apply styling only when _fresh reports that UiRect just created
 * the node, and restore that flag before returning. The static texture builders draw anti-aliased
 * rounded shapes from a signed distance.
 */
using System;
using System.Collections.Generic;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        #region UI helpers

        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            // The freshness flag is captured right after UiRect and written back before returning,
            // so a caller reading _fresh afterwards sees whether this row was new, whatever the
            // calls in between set it to.
            RectTransform r = UiRect(objName, parent, true);
            bool f = _fresh;
            HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(r.gameObject);
            if (f)
            {
                h.spacing = spacing;
                h.childAlignment = align;
                h.childControlWidth = true; h.childControlHeight = true;
                h.childForceExpandWidth = false; h.childForceExpandHeight = false;
            }
            _fresh = f;
            return r;
        }

        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            RectTransform r = UiRect(objName, parent, true);
            bool f = _fresh;
            Image img = Get<Image>(r.gameObject);
            if (f)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // The slice scale follows the requested corner radius: radius 8 gives 32/8 = 4,
                // and a radius of 0 or below is treated as 1, giving 32.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c; img.raycastTarget = false;
                LayoutElement le = Get<LayoutElement>(r.gameObject);
                // A width or height of 0 or less leaves that axis to the layout group rather than
                // fixing it.
                if (w > 0f) le.minWidth = le.preferredWidth = w;
                if (h > 0f) le.minHeight = le.preferredHeight = h;
            }
            _fresh = f;
            return img;
        }

        static Texture2D RoundTexture(int r, float stroke)
        {
            // The texture has a 2-pixel margin on each side, so r = 16 gives a 36×36 texture with
            // the centre at 18.
            int s = r * 2 + 4;
            Texture2D t = new Texture2D(s, s, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound" };
            Color[] px = new Color[s * s];
            float mid = s * 0.5f;
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    // cx and cy are distances past a 2-pixel inner half-box, because mid - r is
                    // always 2. The rounded-box distance d is then negative inside, zero on the
                    // edge and positive outside.
                    float cx = Mathf.Abs(x + 0.5f - mid) - (mid - r);
                    float cy = Mathf.Abs(y + 0.5f - mid) - (mid - r);
                    float d = Mathf.Sqrt(Mathf.Max(cx, 0f) * Mathf.Max(cx, 0f) + Mathf.Max(cy, 0f) * Mathf.Max(cy, 0f))
                              + Mathf.Min(Mathf.Max(cx, cy), 0f) - r;
                    // A one-pixel anti-aliased edge: at d = -0.5 alpha is 1, at d = 0 it is 0.5,
                    // and at d = 0.5 it is 0.
                    float a = Mathf.Clamp01(0.5f - d);
                    // With a stroke the interior is cut out, leaving a ring about stroke pixels
                    // wide. With r = 16 and stroke 2, the centre pixel has d = -17.5, so the
                    // factor clamps to 0 and the centre stays transparent.
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * s + x] = new Color(1f, 1f, 1f, a);
                }
            }
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        static Texture2D BevelTexture()
        {
            const int S = 68;
            Texture2D t = new Texture2D(S, S, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel" };
            Color[] px = new Color[S * S];
            float mid = S * 0.5f;
            for (int y = 0; y < S; y++)
            {
                for (int x = 0; x < S; x++)
                {
                    // Same rounded-square shape as RoundTexture(32): a 68-pixel texture, a 2-pixel
                    // inner half-box and a corner radius of 32.
                    float cx = Mathf.Abs(x + 0.5f - mid) - (mid - 32);
                    float cy = Mathf.Abs(y + 0.5f - mid) - (mid - 32);
                    float d = Mathf.Sqrt(Mathf.Max(cx, 0f) * Mathf.Max(cx, 0f) + Mathf.Max(cy, 0f) * Mathf.Max(cy, 0f))
                              + Mathf.Min(Mathf.Max(cx, cy), 0f) - 32f;
                    float a = Mathf.Clamp01(0.5f - d);
                    // b is how far the pixel lies inside the edge. The shading below decays
                    // exponentially with it, so the bevel hugs the rim.
                    float b = Mathf.Max(0f, -d);
                    // dir runs from -1 at the bottom row to +1 at the top, because SetPixels fills
                    // from the bottom-left. The upper half gets a white highlight and the lower
                    // half a dark blue shade, each weighted by SmoothStep so the middle band stays
                    // clear.
                    float dir = Mathf.Clamp((y + 0.5f - mid) / 32f, -1f, 1f);
                    Color c;
                    if (dir > 0f)
                    {
                        // The highlight combines a sharp falloff over about 3.5 pixels with a
                        // broader one over about 14 pixels. The shadow below uses a single falloff
                        // over about 5 pixels.
                        float k = 0.34f * Mathf.Exp(-b / 3.5f) + 0.08f * Mathf.Exp(-b / 14f);
                        c = new Color(1f, 1f, 1f, k * Mathf.SmoothStep(0f, 1f, dir) * a);
                    }
                    else
                    {
                        float k = 0.4f * Mathf.Exp(-b / 5f);
                        c = new Color(0f, 0.01f, 0.05f, k * Mathf.SmoothStep(0f, 1f, -dir) * a);
                    }
                    px[y * S + x] = c;
                }
            }
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        static Texture2D CardGlowTexture()
        {
            const int W = 256, H = 64;
            Texture2D t = new Texture2D(W, H, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow" };
            Color[] px = new Color[W * H];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    // A rounded rectangle with corner radius 14 fills the whole 256×64 texture, so
                    // rim is effectively a solid interior mask with soft edges.
                    float cx = Mathf.Abs(x + 0.5f - W * 0.5f) - (W * 0.5f - 14);
                    float cy = Mathf.Abs(y + 0.5f - H * 0.5f) - (H * 0.5f - 14);
                    float d = Mathf.Sqrt(Mathf.Max(cx, 0f) * Mathf.Max(cx, 0f) + Mathf.Max(cy, 0f) * Mathf.Max(cy, 0f))
                              + Mathf.Min(Mathf.Max(cx, cy), 0f) - 14f;
                    float rim = Mathf.Clamp01(0.5f - d);
                    // The fade runs horizontally, from full strength at the left column to 0 at
                    // the right. At x = 127, (1 - 127/255)^1.6 ≈ 0.33, giving alpha ≈ 0.33 × 0.32
                    // ≈ 0.11.
                    float top = Mathf.Pow(1f - x / (float)(W - 1), 1.6f);
                    px[y * W + x] = new Color(1f, 1f, 1f, rim * top * 0.32f);
                }
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        Stepper MakeStepper(Transform parent, string label, UnityAction dec, UnityAction inc)
        {
            RectTransform r = UiRect("Stepper", parent, true);
            bool f = _fresh;
            Image bg = Get<Image>(r.gameObject);
            if (f)
            {
                // One soft panel for the whole stepper: minus | value | plus.
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                // The stepper panel is one horizontal row: minus pill, a flexible value column,
                // then plus pill. Only the panel styling is gated on freshness. The stroke and
                // children are requested on every call.
                bg.pixelsPerUnitMultiplier = 16f / 6f;
                bg.color = CPanelCard;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(r.gameObject);
                h.padding = new RectOffset(8, 8, 8, 8);
                h.spacing = 8f; h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = true; h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(r, CRim, 12f);
            Pill minus = MakePill(r, "−", 1, dec, 26f);
            SizeButton(minus, 54f, 50f);
            RectTransform col = VBox(r, 0f, "Value Column");
            if (_fresh)
            {
                // Flex weight 1 lets the value column absorb the leftover width between the two
                // fixed 54×50 buttons.
                Flex(col.gameObject, 1f);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            TextMeshProUGUI txt = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) txt.lineSpacing = 0f;
            TextMeshProUGUI value = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) value.lineSpacing = 0f;
            Pill plus = MakePill(r, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);
            // The returned Stepper exposes the bold value text for callers to update, and the two
            // pills wired to dec and inc.
            return new Stepper { value = value, minus = minus, plus = plus };
        }

        static void SizeButton(Pill p, float w, float h)
        {
            // A null pill or a pill without a button is ignored. Otherwise the size is pinned and
            // flexibleWidth is set to 0, so the layout group cannot stretch the button.
            if (p == null || !p.button) return;
            LayoutElement le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0f;
        }

        Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityAction<float> onChange)
        {
            // Builds the standard Unity slider hierarchy (Background, Fill Area/Fill, Handle Slide
            // Area/Handle). Each piece is styled only when it was just created, so a rebuilt
            // hierarchy keeps edited values.
            RectTransform r = UiRect(objName, parent, true);
            bool f = _fresh;
            if (f)
            {
                LayoutElement le = Get<LayoutElement>(r.gameObject);
                le.minHeight = le.preferredHeight = 40f;
            }
            RectTransform bgRect = UiRect("Background", r, true);
            bool b = _fresh;
            Image bg = Get<Image>(bgRect.gameObject);
            if (b)
            {
                bgRect.anchorMin = new Vector2(0f, 0.5f); bgRect.anchorMax = new Vector2(1f, 0.5f);
                bgRect.pivot = new Vector2(0.5f, 0.5f); bgRect.sizeDelta = new Vector2(0f, 12f);
                bgRect.anchoredPosition = Vector2.zero;
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 16f / 3f;
                bg.color = new Color(1f, 1f, 1f, 0.12f);
            }
            RectTransform fillArea = UiRect("Fill Area", r, true);
            if (_fresh)
            {
                fillArea.anchorMin = new Vector2(0f, 0.5f); fillArea.anchorMax = new Vector2(1f, 0.5f);
                // The fill area shrinks by 14 and shifts left by 7, so its left edge stays flush
                // and its right edge is inset 14. For a 300-wide slider it spans -150 to 136.
                fillArea.pivot = new Vector2(0.5f, 0.5f); fillArea.sizeDelta = new Vector2(-14f, 12f);
                fillArea.anchoredPosition = new Vector2(-7f, 0f);
            }
            RectTransform fillRect = UiRect("Fill", fillArea, true);
            bool fi = _fresh;
            Image fillImg = Get<Image>(fillRect.gameObject);
            if (fi)
            {
                // The fill keeps an extra 14 px beyond the size the Slider drives, so its rounded
                // end reaches under the handle.
                fillRect.sizeDelta = new Vector2(14f, 0f);
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 16f / 3f;
                fillImg.color = fill; fillImg.raycastTarget = false;
            }
            RectTransform handleArea = UiRect("Handle Slide Area", r, true);
            if (_fresh) Stretch(handleArea, 14f, 0f, 14f, 0f);
            RectTransform handleRect = UiRect("Handle", handleArea, true);
            bool h2 = _fresh;
            Image handle = Get<Image>(handleRect.gameObject);
            if (h2)
            {
                handleRect.sizeDelta = new Vector2(28f, 0f);
                handle.sprite = Round;
                handle.color = Color.white;
                // The Shadow is added, not fetched, so this stays inside the fresh check to avoid
                // stacking duplicates.
                Shadow sh = handle.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop; sh.effectDistance = new Vector2(0f, -2f);
            }
            if (h2) StrokeChild(handleRect, fill, 14f);
            Slider slider = Get<Slider>(r.gameObject);
            if (f)
            {
                slider.fillRect = fillRect;
                slider.handleRect = handleRect;
                slider.targetGraphic = handle;
                slider.direction = Slider.Direction.LeftToRight;
                slider.minValue = min; slider.maxValue = max;
                // Whole numbers only, and navigation is off so keyboard or gamepad focus does not
                // move the value.
                slider.wholeNumbers = true;
                slider.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is attached on every call, fresh or reused, because AddListener
            // registers runtime listeners that are not saved with the scene.
            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        Notation MakeNotation(Transform parent, float size)
        {
            RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            // Negative spacing pulls the stacked mass and atomic numbers together. At size 60 the
            // spacing is -7.2 and each number is 25.2 points, right-aligned beside the full-size
            // symbol.
            RectTransform nums = VBox(row, -size * 0.12f, "Numbers");
            if (_fresh) nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI a = Txt(nums, "1", size * 0.42f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(nums, "1", size * 0.42f, CProton, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI sym = Txt(row, "H", size, Color.white, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f;
                a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// The argument order is z, then a, which is the reverse of the display order. A null
        /// Notation or a destroyed text is skipped.
        /// </summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform f = UiRect("Fact", parent, true);
            bool fresh = _fresh;
            Image bg = Get<Image>(f.gameObject);
            if (fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 16f / 5f;
                bg.color = new Color(1f, 1f, 1f, 0.05f);
                bg.raycastTarget = false;
                VerticalLayoutGroup l = VLayout(f, 2f, new RectOffset(10, 8, 8, 8));
                l.childAlignment = TextAnchor.UpperLeft;
                Flex(f.gameObject, 1f);
            }
            StrokeChild(f, CRim, 10f);
            TextMeshProUGUI l2 = Txt(f, label, 14f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, "Label");
            // line spacing is baked into TMP text; apply on upgrade as well as fresh builds
            if (_fresh || _upgrade) l2.lineSpacing = 6f;
            l2.text = P(label);
            TextMeshProUGUI v = Txt(f, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            // The value starts empty and does not wrap, so long numbers stay on one line.
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            RectTransform box = Flow(parent, 7f, 7f, objName);
            List<Pill> pills = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // The loop variable is shared by every closure in a C# for loop, so without this
                // copy every pill would report count when clicked. Copying the index gives pill 0
                // the value 0, pill 1 the value 1, and so on.
                int idx = i;
                pills.Add(MakePill(box, "", style, () => click(idx), size));
            }
            return pills;
        }

        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f,
                new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        #endregion

        /// <summary>
        /// Formats with up to four decimals and always a '.' separator, whatever the device locale:
        /// 12.34567 becomes "12.3457", 0.5 becomes "0.5", and 3.0 becomes "3".
        /// </summary>
        static string Pct(double v) => v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);

        #region Lifecycle

        public static string[] PartLabels => RadioactiveContent.PartLabels;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Unsubscribing first keeps the handler registered once even if Hook runs again. The
            // loop then covers scenes that were already loaded before this point.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        public static int PartOf(Transform t)
        {
            // Returns -1 when the transform is missing or has no "Target" child, or when its
            // trimmed name is not in PartObjects. Otherwise it returns that name's index as the
            // part number.
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Attach(scene);

        static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                // Inactive objects are included, so a disabled lab object still gets its
                // component, and an object that already has one is left alone.
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p >= 0 && !t.GetComponent<RadioactiveLab>())
                        t.gameObject.AddComponent<RadioactiveLab>().part = p;
                }
            }
        }

        Camera Cam
        {
            get
            {
                // The cached camera is re-queried whenever it has been destroyed or disabled.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        void Awake()
        {
            if (!Application.isPlaying) return;
            CameraPanner pan = GetComponent<CameraPanner>();
            if (pan && orbitAroundTarget) pan.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        void OnEnable()
        {
            // The part is synced before building because BuildStage, BuildUI and OpenTab all
            // switch on Part.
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
            // Runs only in edit mode, and returns early if the component has already been
            // destroyed or disabled.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void OnDisable()
        {
            if (_uiRoot && Application.isPlaying) HideFlash();
        }

        void OnDestroy()
        {
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false; // a later re-enable must rebuild from scratch
        }

        static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Destroy cannot be used outside play mode, so the editor path destroys immediately.
            if (Application.isPlaying) UnityEngine.Object.Destroy(o);
            else UnityEngine.Object.DestroyImmediate(o);
        }

        void ResolveFont()
        {
            if (banglaFont) return;
            foreach (TMP_FontAsset fa in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                // Takes the first loaded TMP font asset whose name contains the marker. If none
                // matches, banglaFont stays unset.
                if (fa && fa.name.Contains("SUTOM")) { banglaFont = fa; return; }
            }
        }

        // Destroy the unsaved children and owned assets of a previous build and
        // drop every cached reference to them.
        void ClearBuilt()
        {
            DropGuide();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                // Only children flagged DontSave are removed, and the root is always kept.
                // Children saved with the scene survive and are handled by DropPersisted during an
                // upgrade.
                if (t && t != transform && (t.gameObject.hideFlags & (HideFlags.DontSave)) != 0)
                    Zap(t.gameObject);
            }
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear(); _assets.Clear(); _occ.Clear();
            _billboards.Clear(); _lights.Clear(); _widths.Clear();
            _tabCards.Clear(); _pauseBtns.Clear(); _sparks.Clear(); _motes.Clear(); _confetti.Clear();
            ClearDecayRefs(); ClearMedRefs(); ClearAgriRefs(); ClearPowerRefs(); ClearHarmRefs();
            // Five slots, one for each part's controls root and pane.
            for (int t = 0; t < 5; t++) { _ctrlRoots[t] = null; _panes[t] = null; }
        }

        void EnsureBuilt()
        {
            // Rebuilds only when never built or when the stage, view or UI root has been
            // destroyed. A normal re-enable keeps the existing build.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // Scenes built by a version below 3 are upgraded: old persisted objects are removed
            // before rebuilding, and MakeFact reapplies line spacing while _upgrade is set.
            _upgrade = buildVersion < 3;
            if (_upgrade) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            // The version is bumped and the scene marked changed only in the editor. In play mode
            // the upgrade therefore repeats on each build.
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 3;
                _sceneChanged = true;
            }
            // Cleared so that helpers called after the build do not treat later calls as upgrades.
            _upgrade = false;
        }

        // Objects an older build persisted into the scene: removed here so the
        // rebuild lands in a clean hierarchy.
        void DropPersisted()
        {
            string[] names = { UiName, SkyName, "Target/Radioactive Stage" };
            foreach (string n in names)
            {
                Transform t = transform.Find(n);
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        void BuildStage()
        {
            Transform target = transform.Find("Target");
            // The stage goes under the "Target" child when there is one, and under this object
            // otherwise. The sky always sits directly under this object.
            _stage = Node(StageName, target ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8", 1f), 0.5f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("bfd4ff", 1f), 0.45f);
            }
            BuildConfetti();
            BuildSparks();
            BuildPartMotes();
            // The default case catches 4 and anything clamped to 4.
            switch (Part)
            {
                case 0: BuildDecayStage(); break;
                case 1: BuildMedStage(); break;
                case 2: BuildAgriStage(); break;
                case 3: BuildPowerStage(); break;
                default: BuildHarmStage(); break;
            }
        }

        void BuildControls(Transform content)
        {
            switch (Part)
            {
                case 0: BuildDecayControls(content); break;
                case 1: BuildMedControls(content); break;
                case 2: BuildAgriControls(content); break;
                case 3: BuildPowerControls(content); break;
                default: BuildHarmControls(content); break;
            }
        }

        void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildDecayInfo(content); break;
                case 1: BuildMedInfo(content); break;
                case 2: BuildAgriInfo(content); break;
                case 3: BuildPowerInfo(content); break;
                default: BuildHarmInfo(content); break;
            }
        }

        /// <summary>
        /// Clamped so that the per-part switches always land on a real case: part 7 reads as 4
        /// (harm) and -2 reads as 0 (decay).
        /// </summary>
        int Part => Mathf.Clamp(part, 0, 4);

        void BuildPartMotes()
        {
            switch (Part)
            {
                // Each part gets its own mote count (46, 30, 34, 40 or 44), two shape vectors and
                // a tint.
                case 0: BuildMotes(46, new Vector3(6.2f, 2.4f, 1.6f), new Vector3(0f, 0f, 0f), Hex("ffb4a2", 1f)); break;
                case 1: BuildMotes(30, new Vector3(1.8f, 2.6f, 1.2f), new Vector3(0f, 0.6f, 0f), Hex("a5d8ff", 1f)); break;
                case 2: BuildMotes(34, new Vector3(2.2f, 1.2f, 1.4f), new Vector3(0f, 1.1f, 0f), Hex("fff3bf", 1f)); break;
                case 3: BuildMotes(40, new Vector3(5f, 2.3f, 1.8f), Vector3.zero, Hex("ffd8a8", 1f)); break;
                default: BuildMotes(44, new Vector3(4.2f, 4.2f, 1.8f), new Vector3(1.25f, 0f, 0f), Hex("ffe066", 1f)); break;
            }
        }

        void OpenTab()
        {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            // Indexes Hints by part, so RadioactiveContent.Hints needs at least five entries.
            SetText(_hint, RadioactiveContent.Hints[_tab]);
            // A normalized position of 1 scrolls the controls list back to the top.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        void ResetModels()
        {
            // Shared effects and pause state are cleared before the part-specific reset, so each
            // part starts from an unpaused, empty scene.
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            switch (Part)
            {
                case 0: ResetDecay(); break;
                case 1: ResetMed(); break;
                case 2: ResetAgri(); break;
                case 3: ResetPower(); break;
                default: ResetHarm(); break;
            }
        }

        #endregion
    }
}
