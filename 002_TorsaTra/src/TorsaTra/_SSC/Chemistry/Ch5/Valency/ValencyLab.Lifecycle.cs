/*
 * Builds the lab's procedural bevel and card textures and its reusable UI widgets, and runs the
 * component's whole lifecycle: scene hooking, building, tab opening and the per-frame loop. After
 * each scene load, the component is attached to every transform whose trimmed name is in
 * PartObjects and that has a "Target" child, with that index stored as the part. Enabling syncs
 * the part, then builds stage and UI if needed, then opens the tab; the tab must be opened after
 * building because it resets models and writes to the UI that building creates. Per-part work
 * dispatches on Part 0–3, with 3 also catching every out-of-range value. Widget styling runs only
 * while _fresh is set, while strokes, pills and listeners are reattached on every build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency {
    // Valency & Ions: four interactive models, one per part, built in code.
    public partial class ValencyLab : MonoBehaviour {
        /// <summary>
        /// Draws a rounded-square signed distance field (half-size 2, corner radius 32) whose upper
        /// half gets a white rim and whose lower half gets a dark one. Each rim fades inward from
        /// the edge. For example, pixel (34,67) gives d = -0.5, full coverage and light 1, so alpha
        /// ≈ .34·e^(-.14) + .08·e^(-.04) ≈ .37; the centre pixel ends up almost transparent.
        /// </summary>
        private static Texture2D BevelTexture() {
            const int n = 68; float mid = n / 2f;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel"
            };
            var px = new Color[n * n];
            for (int y = 0; y < n; y++) {
                for (int x = 0; x < n; x++) {
                    // Subtracting mid-32 shrinks the box so the 32-pixel corner radius reaches the
                    // texture border.
                    float qx = Mathf.Abs(x + .5f - mid) - (mid - 32f);
                    float qy = Mathf.Abs(y + .5f - mid) - (mid - 32f);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0f) * Mathf.Max(qx, 0f) + Mathf.Max(qy, 0f) * Mathf.Max(qy, 0f))
                              + Mathf.Min(Mathf.Max(qx, qy), 0f) - 32f;
                    // One-pixel antialiasing: 1 inside d ≤ -0.5, 0 outside d ≥ 0.5.
                    float cov = Mathf.Clamp01(.5f - d);
                    float inSide = Mathf.Max(0f, -d);
                    // Unity textures count y upward, so the top rows get positive light and the
                    // white highlight.
                    float light = Mathf.Clamp((y + .5f - mid) / 32f, -1f, 1f);
                    Color c;
                    if (light > 0f) {
                        float a = .34f * Mathf.Exp(-inSide / 3.5f) + .08f * Mathf.Exp(-inSide / 14f);
                        c = new Color(1f, 1f, 1f, a * Mathf.SmoothStep(0f, 1f, light) * cov);
                    } else {
                        float a = .40f * Mathf.Exp(-inSide / 5f);
                        c = new Color(0f, .01f, .05f, a * Mathf.SmoothStep(0f, 1f, -light) * cov);
                    }
                    px[y * n + x] = c;
                }
            }
            // Mipmaps are not regenerated (the texture has none), and the pixels stay
            // CPU-readable.
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        // A soft wash that fades from left to right across tinted cards; the fill carries no rim.
        private static Texture2D CardGlowTexture() {
            const int w = 256, h = 64;
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false) {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow"
            };
            var px = new Color[w * h];
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) {
                    // Half-sizes 114 and 18 plus the corner radius of 14 fill the 256×64 texture
                    // to its edges.
                    float qx = Mathf.Abs(x + .5f - 128f) - 114f;
                    float qy = Mathf.Abs(y + .5f - 32f) - 18f;
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0f) * Mathf.Max(qx, 0f) + Mathf.Max(qy, 0f) * Mathf.Max(qy, 0f))
                              + Mathf.Min(Mathf.Max(qx, qy), 0f) - 14f;
                    float cov = Mathf.Clamp01(.5f - d);
                    // The wash falls off with x: 1 at x=0, about 0.33 at x=128 and 0 at x=255,
                    // then it is scaled to a peak alpha of .32.
                    float glow = Mathf.Pow(1f - x / 255f, 1.6f);
                    px[y * w + x] = new Color(1f, 1f, 1f, cov * glow * .32f);
                }
            }
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        /// <summary>
        /// Builds a minus button, a label above a value, and a plus button in a horizontal row. The
        /// returned Stepper exposes the value text so callers can write the current number, which
        /// starts at "0".
        /// </summary>
        private Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec, UnityEngine.Events.UnityAction inc) {
            var holder = UiRect("Stepper", parent, true);
            var img = Get<Image>(holder.gameObject);
            if (_fresh) {
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2.6666667f;
                img.color = CPanelCard;
                var h = Get<HorizontalLayoutGroup>(holder.gameObject);
                h.padding = new RectOffset(8, 8, 8, 8); h.spacing = 8f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(img, 1);
            }
            // The rim and both pills are added on every build, not only fresh ones; only the
            // styling is gated.
            StrokeChild(holder, CRim, 12f);
            // The glyph is a Unicode minus sign, not a hyphen.
            var down = MakePill(holder, "−", 1, dec, 26f);
            SizeButton(down, 54f, 50f);
            var col = VBox(holder, 0f, "Value Column");
            if (_fresh) {
                Flex(col.gameObject, 1f);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            var lb = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) lb.lineSpacing = 0f;
            var v = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) v.lineSpacing = 0f;
            var up = MakePill(holder, "+", 1, inc, 26f);
            SizeButton(up, 54f, 50f);
            return new Stepper { value = v, minus = down, plus = up };
        }

        // Pins a button's width and height so it keeps its size in the layout.
        private static void SizeButton(Pill p, float w, float h) {
            // A missing pill or a pill without a button is ignored, not an error.
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w; le.minHeight = le.preferredHeight = h;
            // A flexible width of zero stops the layout from stretching the button past its
            // preferred width.
            le.flexibleWidth = 0f;
        }

        /// <summary>
        /// Assembles a Unity Slider by hand: track, fill area, fill, slide area and handle. The
        /// slider is clamped to [min, max] and snaps to whole numbers.
        /// </summary>
        private Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> onChange) {
            var root = UiRect(objName, parent, true);
            if (_fresh) { var le = Get<LayoutElement>(root.gameObject); le.minHeight = le.preferredHeight = 40f; }

            var track = UiRect("Background", root, true);
            var trackImg = Get<Image>(track.gameObject);
            if (_fresh) {
                track.anchorMin = new Vector2(0f, .5f); track.anchorMax = new Vector2(1f, .5f);
                track.pivot = new Vector2(.5f, .5f); track.sizeDelta = new Vector2(0f, 12f);
                track.anchoredPosition = Vector2.zero;
                trackImg.sprite = Round; trackImg.type = Image.Type.Sliced; trackImg.pixelsPerUnitMultiplier = 5.3333335f;
                trackImg.color = new Color(1f, 1f, 1f, .12f);
            }

            var fillArea = UiRect("Fill Area", root, true);
            if (_fresh) {
                fillArea.anchorMin = new Vector2(0f, .5f); fillArea.anchorMax = new Vector2(1f, .5f);
                fillArea.pivot = new Vector2(.5f, .5f);
                // With the area stretched and the pivot centred, a width 14 smaller and a shift of
                // -7 keep the left edge on the track's left and end it 14 short of the right edge.
                fillArea.sizeDelta = new Vector2(-14f, 12f); fillArea.anchoredPosition = new Vector2(-7f, 0f);
            }
            var fillR = UiRect("Fill", fillArea, true);
            var fillImg = Get<Image>(fillR.gameObject);
            if (_fresh) {
                fillR.sizeDelta = new Vector2(14f, 0f);
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced; fillImg.pixelsPerUnitMultiplier = 5.3333335f;
                fillImg.color = fill; fillImg.raycastTarget = false;
            }

            var slide = UiRect("Handle Slide Area", root, true);
            if (_fresh) {
                Stretch(slide, 14f, 0f, 14f, 0f);
            }
            var handle = UiRect("Handle", slide, true);
            var handleImg = Get<Image>(handle.gameObject);
            if (_fresh) {
                handle.sizeDelta = new Vector2(28, 0);
                handleImg.sprite = Round; handleImg.color = Color.white;
                var shadow = handleImg.gameObject.AddComponent<Shadow>();
                shadow.effectColor = CDrop; shadow.effectDistance = new Vector2(0f, -2f);
            }
            // The handle's stroke takes the fill colour, tying the thumb visually to its bar.
            if (_fresh) StrokeChild(handle, fill, 14f);

            var s = Get<Slider>(root.gameObject);
            if (_fresh) {
                s.fillRect = fillR; s.handleRect = handle; s.targetGraphic = handle.GetComponent<Image>();
                s.direction = Slider.Direction.LeftToRight; s.minValue = min; s.maxValue = max;
                s.wholeNumbers = true;
                // Keyboard/controller focus must never carry a slider's colour elsewhere.
                s.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Clearing first means a rebuild over an existing slider does not stack duplicate
            // callbacks.
            s.onValueChanged.RemoveAllListeners();
            s.onValueChanged.AddListener(onChange);
            return s;
        }

        /// <summary>
        /// Lays out nuclide notation: a right-aligned column with the mass number above the atomic
        /// number, set left of the element symbol. The negative spacing of -0.12·size pulls the two
        /// numbers together; at size 60 that is -7.2 units, with each number 25.2 tall.
        /// </summary>
        private Notation MakeNotation(Transform parent, float size) {
            var row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            var left = VBox(row, -size * 0.12f, "Numbers");
            if (_fresh) left.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            var A = Txt(left, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            var Z = Txt(left, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            var sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            // NoWrap keeps multi-digit numbers and two-letter symbols on one line.
            if (_fresh) { A.lineSpacing = Z.lineSpacing = sym.lineSpacing = 0f; A.textWrappingMode = Z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Notation { a = A, z = Z, sym = sym };
        }

        /// <summary>
        /// Writes into a Notation; each of the three texts is skipped independently if its
        /// component is gone.
        /// </summary>
        private static void SetNotation(Notation n, int z, int a, string sym) {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>
        /// Builds a small labelled tile whose Value text the caller fills in later; it starts empty
        /// and uses colour c.
        /// </summary>
        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f) {
            var holder = UiRect("Fact", parent, true);
            var bg = Get<Image>(holder.gameObject);
            if (_fresh) {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 3.2f;
                bg.color = new Color(1f, 1f, 1f, .05f);
                bg.raycastTarget = false;
                var l = VLayout(holder, 2f, new RectOffset(10, 8, 8, 8));
                l.childAlignment = TextAnchor.UpperLeft;
                Flex(holder.gameObject, 1f);
            }
            StrokeChild(holder, CRim, 10f);
            var lb = Txt(holder, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // Label spacing is also applied when upgrading an older build, not only on a fresh
            // one.
            if (_fresh || _upgrade) lb.lineSpacing = 6f;
            // The label is rewritten on every build, so a changed label string reaches existing
            // tiles too.
            lb.text = P(label);
            var v = Txt(holder, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        /// <summary>
        /// Creates count empty pills in a wrapping flow; clicking pill i invokes click(i).
        /// </summary>
        private List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click) {
            var holder = Flow(parent, 7f, 7f, objName);
            var list = new List<Pill>();
            // idx is copied per iteration because the lambda would otherwise capture the one
            // shared loop variable and every pill would report count.
            for (int i = 0; i < count; i++) { int idx = i; list.Add(MakePill(holder, "", style, () => click(idx), size)); }
            return list;
        }

        /// <summary>
        /// Bold top-left text with extra line spacing, applied only on a fresh build.
        /// </summary>
        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName) {
            var t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        /// <summary>
        /// Returns the card and hands back its empty note text, so callers can fill it later.
        /// </summary>
        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text) {
            var card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        // ---------------- helpers ----------------

        private static string Pct(double v) { return v.ToString("0.####", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Forwards the part labels held by ValencyContent.
        /// </summary>
        public static string[] PartLabels { get { return ValencyContent.PartLabels; } }

        // ---------------- scene plumbing ----------------

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook() {
            // Removing before adding keeps the handler registered once, even if this runs again.
            SceneManager.sceneLoaded -= OnSceneLoaded; SceneManager.sceneLoaded += OnSceneLoaded;
            // Scenes already loaded before the hook existed are scanned straight away.
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        /// <summary>
        /// Returns the part index for t: -1 if t is null, has no "Target" child, or its trimmed
        /// name is not in PartObjects.
        /// </summary>
        public static int PartOf(Transform t) {
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }

        /// <summary>
        /// Includes inactive children and skips any transform that already carries the component,
        /// so rescanning a scene adds no duplicates.
        /// </summary>
        private static void Attach(Scene scene) {
            if (!scene.isLoaded) return;
            var roots = scene.GetRootGameObjects();
            for (int r = 0; r < roots.Length; r++) {
                var all = roots[r].GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < all.Length; i++) {
                    int p = PartOf(all[i]);
                    if (p < 0) continue;
                    if (all[i].GetComponent<ValencyLab>()) continue;
                    all[i].gameObject.AddComponent<ValencyLab>().part = p;
                }
            }
        }

        private Camera Cam {
            // Camera.main is looked up again whenever the cached camera is destroyed or disabled.
            get { if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main; return _cam; }
        }

        void Awake() {
            // The pivot change applies only in play mode; in the editor, panner settings are left
            // untouched.
            if (!Application.isPlaying) return;
            // Rotation always swings around the current view — never back to the object.
            var panner = GetComponent<CameraPanner>();
            // Only applies when orbitAroundTarget is set and a CameraPanner sits on the same
            // object.
            if (panner && orbitAroundTarget) panner.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        void OnEnable() {
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        /// <summary>
        /// A detected part overrides the serialized one; otherwise the existing value stays.
        /// </summary>
        private void SyncPart() {
            int detected = PartOf(transform);
            if (detected >= 0) part = detected;
        }

        void DeferredEnable() {
            // Runs only in edit mode, and returns if the component has been destroyed or disabled
            // in the meantime.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void OnDisable() {
            // Only in play mode and only once the UI exists, so a disable before building does
            // nothing.
            if (_uiRoot && Application.isPlaying) HideFlash();
        }

        void OnDestroy() {
            foreach (var o in _owned) if (o) Zap(o);
            // Clearing _built forces a full rebuild if the component comes back.
            _owned.Clear(); _built = false;
        }

        private static void Zap(UnityEngine.Object o) {
            if (!o) return;
            // Edit mode needs DestroyImmediate because Destroy is not allowed outside play mode.
            if (Application.isPlaying) Destroy(o); else DestroyImmediate(o);
        }

        private void ResolveFont() {
            // An assigned font is kept; otherwise the first loaded font asset whose name contains
            // the given fragment is taken, and if none matches the field stays empty.
            if (banglaFont) return;
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
        }

        // Catches children the named fields don't track.
        private void ClearBuilt() {
            // First destroys every descendant that has any DontSave flag bit, then every tracked
            // object. All caches and per-tab references are then emptied so the next build starts
            // from nothing.
            var owner = transform;
            var all = GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++) {
                var t = all[i];
                if (!t || t == owner) continue;
                if ((t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            }
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear(); _assets.Clear();
            _occ.Clear(); _billboards.Clear(); _lights.Clear();
            _widths.Clear();
            _tabCards.Clear(); _pauseBtns.Clear();
            _sparks.Clear(); _motes.Clear(); _confetti.Clear();
            _letters.Clear(); _result3D = null;
            ClearShellRefs(); ClearHandRefs(); ClearGuideRefs();
            ClearRadRefs(); ClearFormulaRefs();
            // Per-tab control roots and panes are nulled so stale references cannot survive into
            // the new build.
            for (int i = 0; i < TabCount; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        private void EnsureBuilt() {
            // Skips the rebuild only if it is marked built and the stage, view and UI root all
            // still exist; losing any one of them triggers a full rebuild.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // Builds older than version 4 are upgraded: persisted children are dropped first, and
            // _upgrade enables upgrade-only styling during this build.
            _upgrade = buildVersion < 4;
            if (buildVersion < 4) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            // Only in edit mode is the stored version bumped and the scene flagged as changed, so
            // the upgrade runs once per saved scene.
            if (_upgrade && !Application.isPlaying) { buildVersion = 4; _sceneChanged = true; }
            // Reset so that later rebuilds do not reapply upgrade-only styling.
            _upgrade = false;
        }

        // Older builds saved their rebuilt children; drop them so the rebuild runs from clean.
        private void DropPersisted() {
            // The immediate destruction here also runs in play mode, unlike Zap.
            var names = new string[] { UiName, SkyName, "Target/Valency Stage" };
            for (int i = 0; i < names.Length; i++) {
                var child = transform.Find(names[i]);
                if (child) DestroyImmediate(child.gameObject);
            }
        }

        /// <summary>
        /// Clamps the serialized part, so 7 becomes 3 (formula) and -1 becomes 0 (shell).
        /// </summary>
        private int Part { get { return Mathf.Clamp(part, 0, 3); } }

        // ---- per-part dispatch ----

        private void BuildStage() {
            var target = transform.Find("Target");
            // The stage goes under "Target" when it exists; the sky always sits under the root and
            // is moved to the stage each LateUpdate.
            _stage = Node(StageName, target ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights) {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8"), 0.5f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("bfd4ff"), 0.45f);
            }
            BuildConfetti();
            BuildSparks();
            // Each part gets its own mote count, spread and tint before its own stage is built.
            switch (Part) {
                case 0:
                    BuildMotes(40, new Vector3(4.2f, 4.2f, 1.6f), Vector3.zero, Hex("a5d8ff"));
                    BuildShellStage();
                    break;
                case 1:
                    BuildMotes(34, new Vector3(3.6f, 3.2f, 1.6f), Vector3.zero, Hex("f8a5c8"));
                    BuildHandStage();
                    break;
                case 2:
                    BuildMotes(34, new Vector3(3.0f, 3.0f, 1.6f), Vector3.zero, Hex("ffc9c9"));
                    BuildRadStage();
                    break;
                default:
                    BuildMotes(38, new Vector3(4.0f, 3.0f, 1.8f), Vector3.zero, Hex("b2f2bb"));
                    BuildFormulaStage();
                    break;
            }
        }

        private void BuildControls(Transform content) {
            switch (Part) {
                case 0: BuildShellControls(content); break;
                case 1: BuildHandControls(content); break;
                case 2: BuildRadControls(content); break;
                default: BuildFormulaControls(content); break;
            }
        }

        private void BuildInfo(Transform content) {
            switch (Part) {
                case 0: BuildShellInfo(content); break;
                case 1: BuildHandInfo(content); break;
                case 2: BuildRadInfo(content); break;
                default: BuildFormulaInfo(content); break;
            }
        }

        private void OpenTab() {
            // The tab always follows the part, so each instance shows a single model.
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, ValencyContent.Hints[_tab]);
            // A normalized position of 1 scrolls the input panel back to the top.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            // A zero time step places the stage at once, without easing.
            ApplyStage(0f);
        }

        private void ResetModels() {
            // Opening a tab always unpauses and clears flash, tip, confetti and sparks before the
            // part-specific reset.
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            switch (Part) {
                case 0: ResetShell(); break;
                case 1: ResetHand(); break;
                case 2: ResetRad(); break;
                default: ResetFormula(); break;
            }
        }

        private void UpdateBadge() {
            string t;
            switch (_tab) {
                case 0: t = ShellBadge(); break;
                case 1: t = HandBadge(); break;
                case 2: t = RadBadge(); break;
                default: t = FormulaBadge(); break;
            }
            SetText(_badge, t);
            // The guide is refreshed each time the badge changes.
            RefreshGuide();
        }

        /// <summary>
        /// Sets a six-frame countdown for refitting.
        /// </summary>
        private void RefitSoon() { _fitFrames = 6; }

        // ---------------- frame loop ----------------

        void Update() {
            if (!_built) return;
            // In the editor only the staging runs, with zero time, so the layout previews without
            // any animation.
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            // A long frame is capped at 0.05 s, so a 0.2 s hitch advances the models by only 0.05.
            float raw = Mathf.Min(Time.deltaTime, 0.05f);
            // Pausing freezes the models and sparks, while the flash timer and confetti keep
            // running on raw time.
            float dt = _paused ? 0f : raw;
            float t = Time.time;
            TwinkleStars(t);
            if (_flashT > 0f) { _flashT -= raw; if (_flashT <= 0f) HideFlash(); }
            switch (_tab) {
                case 0: UpdateShell(dt, raw); break;
                case 1: UpdateHand(dt, raw); break;
                case 2: UpdateRad(dt, raw); break;
                default: UpdateFormula(dt, raw); break;
            }
            StepSparks(dt);
            StepMotes(t);
            StepConfetti(raw);
            StepGuide();
            HandlePointer();
            var s = new Vector2(Screen.width, Screen.height);
            // A change in screen size schedules a refit.
            if (s != _lastScreen) { _lastScreen = s; RefitSoon(); }
            ApplyStage(raw);
        }

        void LateUpdate() {
            if (!_built) return;
            if (Application.isPlaying) {
                // Caption attachment, then free-zone centring of the title block.
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitles();
            // The sky sits outside the stage hierarchy, so it is moved to the stage's position
            // here.
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        // ---------------- tap + drag handoff ----------------

        // An idle tap triggers, an orbit drag never does. Presses over the panel are taken
        // by the UI, not the model.
        private void HandlePointer() {
            // _down records whether the press began off the UI. A release counts as a tap only if
            // it moved within the slop, which is 8 px at 1080 height (16 px at 2160).
            var p = Pointer.current;
            if (p == null) return;
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            var pos = p.position.ReadValue();
            float slop = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > slop * slop) return;
            // Only the hand part (tab 1) reacts to taps.
            if (_tab == 1) HandClick(pos);
        }

        /// <summary>
        /// Checks the default pointer first, then the primary touch by its touch id while it is
        /// pressed.
        /// </summary>
        private static bool OverUI() {
            var es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            var touch = UnityEngine.InputSystem.Touchscreen.current;
            return touch != null && touch.primaryTouch.press.isPressed
                && es.IsPointerOverGameObject(touch.primaryTouch.touchId.ReadValue());
        }

        // ---------------- staging ----------------

        private void ContentExtents(out float hw, out float hh) {
            // Half-width and half-height of each tab's model for staging; the formula tab is wider
            // than it is tall.
            switch (_tab) {
                case 0: hw = 3.8f; hh = 3.8f; break;
                case 1: hw = 2.7f; hh = 2.7f; break;
                case 2: hw = 2.9f; hh = 2.9f; break;
                default: hw = 3.8f; hh = 2.4f; break;
            }
        }

        private float CurrentTilt() {
            // Only the formula tab tilts, at 60% of viewTilt with its sign flipped: a tilt of 10
            // gives -6.
            return _tab == 3 ? -viewTilt * 0.6f : 0f;
        }
    }
}
