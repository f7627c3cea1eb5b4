/*
 * Builds the lab's interface widgets and stage textures in code, and fits one lab onto each part
 * object in every loaded scene. Each control builder calls UiRect, reads the _fresh flag straight
 * away, sets sizes, sprites and colours only when that flag was set, and writes it back before
 * returning, so rebuilding over kept objects leaves their settings alone. Once a lab is attached,
 * OnEnable syncs its part from the object name, builds the stage and UI if any key object is
 * missing, and then opens that part's tab. Builders, resets and badges all dispatch on the same
 * clamped part index 0..4.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Script.NewInputSystem;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols {

public partial class ElementsLab : MonoBehaviour {
    #region Controls

    RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row") {
        RectTransform r = UiRect(objName, parent, true);
        // The flag is saved and restored at the end so the caller sees whether this row was new,
        // whatever the calls in between leave in it.
        bool fresh = _fresh;
        HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(r.gameObject);
        if (fresh) { h.spacing = spacing; h.childAlignment = align; h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false; }
        _fresh = fresh;
        return r;
    }

    Image Plain(Transform parent, string objName, Color c, float w, float h, float radius) {
        RectTransform r = UiRect(objName, parent, true);
        bool fresh = _fresh;
        Image img = Get<Image>(r.gameObject);
        if (fresh) {
            img.sprite = Round; img.type = Image.Type.Sliced;
            // Scales the sliced corners to the requested radius: radius 8 gives a multiplier of 4,
            // and Max keeps a radius of 0 or below from dividing by zero (it acts as 1, giving
            // 32).
            img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
            img.color = c; img.raycastTarget = false;
            LayoutElement le = Get<LayoutElement>(r.gameObject);
            // A width or height of zero or less leaves that size to the layout.
            if (w > 0f) le.minWidth = le.preferredWidth = w;
            if (h > 0f) le.minHeight = le.preferredHeight = h;
        }
        _fresh = fresh;
        return img;
    }

    // Renders a rounded rectangle into a texture, with the shape
    // antialiased. Being built in code keeps it in every build, so
    // nothing depends on a sprite asset a build might leave out.
    static Texture2D RoundTexture(int r, float stroke) {
        // The texture is the shape plus a 2-pixel margin per side, so r = 16 gives 36x36 pixels.
        int s = r * 2 + 4;
        Texture2D t = new(s, s, TextureFormat.RGBA32, false) {
            wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound"
        };
        Color[] px = new Color[s * s]; float c = s * 0.5f, d = r;
        for (int y = 0; y < s; y++) {
            for (int x = 0; x < s; x++) {
                // dx and dy measure from an inner box of half-size 2, so adding radius r makes the
                // rounded edge land exactly on the texture border, where dist is 0.
                float dx = Mathf.Abs(x + 0.5f - c) - (c - d), dy = Mathf.Abs(y + 0.5f - c) - (c - d);
                float dist = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                // Alpha is 1 more than half a pixel inside the edge and 0 half a pixel outside,
                // giving a one-pixel antialiased rim.
                float a = Mathf.Clamp01(0.5f - dist);
                // With a stroke, pixels deeper than stroke pixels inside fade out, leaving a ring
                // of that width; at the centre dist is about -(r+1.5), so any stroke under r+1
                // clears it.
                if (stroke > 0f) a *= Mathf.Clamp01(0.5f + dist + stroke);
                // Pixels are white so an Image's color tints the shape.
                px[y * s + x] = new Color(1f, 1f, 1f, a);
            }
        }
        t.SetPixels(px); t.Apply(false, false); return t;
    }

    // A thin bevel for a rounded shape: a light along the top edge
    // and a shade along the bottom edge.
    static Texture2D BevelTexture() {
        // A 68-pixel square whose rounded edge has radius 32 and touches the border, as in
        // RoundTexture.
        const int s = 68; const float c = s * 0.5f, d = c - 2f;
        Texture2D t = new(s, s, TextureFormat.RGBA32, false) {
            wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel"
        };
        Color[] px = new Color[s * s];
        for (int y = 0; y < s; y++) {
            for (int x = 0; x < s; x++) {
                float dx = Mathf.Abs(x + 0.5f - c) - (c - d), dy = Mathf.Abs(y + 0.5f - c) - (c - d);
                float dist = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - d;
                float inside = Mathf.Clamp01(0.5f - dist);
                // n is how deep the pixel lies inside the edge, so both bands below are strongest
                // at the rim and fade inward.
                float n = Mathf.Max(0f, -dist);
                // Texture rows count from the bottom, so positive down means the upper half, which
                // gets the light; SmoothStep takes both bands to zero at the middle row.
                float down = Mathf.Clamp((y + 0.5f - c) / d, -1f, 1f);
                Color col;
                if (down > 0f) {
                    // A sharp band with a 3.5-pixel falloff plus a faint wide one with a 14-pixel
                    // falloff.
                    float a = NR * Mathf.Exp(-n / 3.5f) + 0.08f * Mathf.Exp(-n / 14f);
                    col = new Color(1f, 1f, 1f, a * Mathf.SmoothStep(0f, 1f, down) * inside);
                } else {
                    // The shade starts at 0.40 alpha on the rim and decays over about 5 pixels.
                    float a = 0.40f * Mathf.Exp(-n / 5f);
                    col = new Color(0f, 0.01f, 0.05f, a * Mathf.SmoothStep(0f, 1f, -down) * inside);
                }
                px[y * s + x] = col;
            }
        }
        t.SetPixels(px); t.Apply(false, false); return t;
    }

    // The soft wash a chip gets when it is switched on: a rounded
    // rectangle that fades out towards its right end.
    static Texture2D CardGlowTexture() {
        const int W = 256, H = 64, R = 14;
        Texture2D t = new(W, H, TextureFormat.RGBA32, false) {
            wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow"
        };
        Color[] px = new Color[W * H];
        for (int y = 0; y < H; y++) {
            for (int x = 0; x < W; x++) {
                float dx = Mathf.Abs(x + 0.5f - W * 0.5f) - (W * 0.5f - R);
                float dy = Mathf.Abs(y + 0.5f - H * 0.5f) - (H * 0.5f - R);
                float dist = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - R;
                float inside = Mathf.Clamp01(0.5f - dist);
                // Horizontal fade: x = 0 gives 1, the middle column about 0.33, and the last
                // column 0.
                float falloff = Mathf.Pow(1f - x / (W - 1f), 1.6f);
                // The glow never exceeds 0.32 alpha.
                px[y * W + x] = new Color(1f, 1f, 1f, inside * falloff * 0.32f);
            }
        }
        t.SetPixels(px); t.Apply(false, false); return t;
    }

    /// <summary>
    /// Lays out a minus button, a column with the label over the number, and a plus button. The
    /// returned Stepper holds the value text and both buttons for the caller to update.
    /// </summary>
    Stepper MakeStepper(Transform parent, string label, UnityAction dec, UnityAction inc) {
        RectTransform r = UiRect("Stepper", parent, true);
        bool fresh = _fresh;
        Image img = Get<Image>(r.gameObject);
        if (fresh) {
            // 32/12 matches the 12-unit radius passed to StrokeChild below.
            img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / 12f;
            img.color = CPanelCard;
            HorizontalLayoutGroup hg = Get<HorizontalLayoutGroup>(r.gameObject);
            hg.padding = new RectOffset(8, 8, 8, 8); hg.spacing = 8f; hg.childAlignment = TextAnchor.MiddleCenter;
            hg.childControlWidth = hg.childControlHeight = true; hg.childForceExpandWidth = hg.childForceExpandHeight = false;
            Depth(img, 1);
        }
        StrokeChild(r, CRim, 12f);
        Pill minus = MakePill(r, "−", 1, dec, 26f);
        SizeButton(minus, 54f, 50f);
        // the label above the number, between the two buttons
        RectTransform col = VBox(r, 0f, "Value Column");
        // Here _fresh refers to the column just made by VBox, not the stepper.
        if (_fresh) {
            Flex(col.gameObject, 1f);
            col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
        }
        TextMeshProUGUI lab = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
        if (_fresh) lab.lineSpacing = 0f;
        TextMeshProUGUI val = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
        if (_fresh) val.lineSpacing = 0f;
        Pill plus = MakePill(r, "+", 1, inc, 26f);
        SizeButton(plus, 54f, 50f);
        return new Stepper { value = val, minus = minus, plus = plus };
    }

    // A stepper button is one fixed size, whatever the dialog, and the
    // layout cannot stretch it.
    static void SizeButton(Pill p, float w, float h) {
        if (p == null || !p.button) return;
        LayoutElement le = Get<LayoutElement>(p.button.gameObject);
        le.minWidth = le.preferredWidth = w; le.minHeight = le.preferredHeight = h;
        // With a fixed minimum and preferred size and no flexible width, the row cannot widen the
        // button.
        le.flexibleWidth = 0f;
    }

    /// <summary>
    /// Builds Unity's usual slider tree: Background bar, Fill Area with Fill, and Handle Slide Area
    /// with Handle. Range, whole-number snapping and wiring are set only on a new slider, so a
    /// reused one keeps its old min and max.
    /// </summary>
    Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityAction<float> onChange) {
        RectTransform root = UiRect(objName, parent, true);
        bool fresh = _fresh;
        if (fresh) {
            LayoutElement le = Get<LayoutElement>(root.gameObject);
            le.minHeight = le.preferredHeight = 40f;
        }
        RectTransform bgR = UiRect("Background", root, true);
        bool bgNew = _fresh;
        Image bg = Get<Image>(bgR.gameObject);
        if (bgNew) {
            bgR.anchorMin = new Vector2(0f, 0.5f); bgR.anchorMax = new Vector2(1f, 0.5f);
            bgR.pivot = new Vector2(0.5f, 0.5f); bgR.sizeDelta = new Vector2(0f, 12f); bgR.anchoredPosition = Vector2.zero;
            bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 6f;
            bg.color = new Color(1f, 1f, 1f, 0.12f);
        }
        RectTransform areaR = UiRect("Fill Area", root, true);
        if (_fresh) {
            areaR.anchorMin = new Vector2(0f, 0.5f); areaR.anchorMax = new Vector2(1f, 0.5f);
            // Width 14 less and shifted 7 left, so the fill area starts at the left edge and stops
            // 14 units short of the right.
            areaR.pivot = new Vector2(0.5f, 0.5f); areaR.sizeDelta = new Vector2(-14f, 12f); areaR.anchoredPosition = new Vector2(-7f, 0f);
        }
        RectTransform fillR = UiRect("Fill", areaR, true);
        bool fillNew = _fresh;
        Image fl = Get<Image>(fillR.gameObject);
        if (fillNew) {
            fillR.sizeDelta = new Vector2(14f, 0f);
            fl.sprite = Round; fl.type = Image.Type.Sliced; fl.pixelsPerUnitMultiplier = 32f / 6f;
            fl.color = fill; fl.raycastTarget = false;
        }
        RectTransform slide = UiRect("Handle Slide Area", root, true);
        if (_fresh) Stretch(slide, 14f, 0f, 14f, 0f);
        RectTransform hr = UiRect("Handle", slide, true);
        bool handleNew = _fresh;
        Image h = Get<Image>(hr.gameObject);
        if (handleNew) {
            // The knob's 28-unit width is twice the 14-unit inset of the slide area.
            hr.sizeDelta = new Vector2(28f, 0f);
            h.sprite = Round;
            h.color = Color.white;
            // A drop shadow under the knob
            Shadow s = h.gameObject.AddComponent<Shadow>();
            s.effectColor = CDrop; s.effectDistance = new Vector2(0f, -2f);
        }
        // A rim in the fill colour around the knob
        if (handleNew) StrokeChild(hr, fill, 14f);

        Slider sl = Get<Slider>(root.gameObject);
        if (fresh) {
            sl.fillRect = fillR; sl.handleRect = hr; sl.targetGraphic = h;
            sl.direction = Slider.Direction.LeftToRight;
            sl.minValue = min; sl.maxValue = max; sl.wholeNumbers = true;
            // With no navigation, keys and gamepad do not move focus onto the slider.
            sl.navigation = new Navigation { mode = Navigation.Mode.None };
        }
        // Listeners added with AddListener are not saved with the scene, so this runs on every
        // build, not only on new sliders.
        sl.onValueChanged.AddListener(onChange);
        return sl;
    }

    /// <summary>
    /// Shows mass number over atomic number, right-aligned to the left of the symbol. The negative
    /// spacing pulls the two numbers together; size 60 gives -7.2.
    /// </summary>
    Notation MakeNotation(Transform parent, float size) {
        RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
        RectTransform nums = VBox(row, -size * 0.12f, "Numbers");
        if (_fresh) nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
        TextMeshProUGUI A = Txt(nums, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
        TextMeshProUGUI Z = Txt(nums, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
        TextMeshProUGUI sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
        if (_fresh) { A.lineSpacing = Z.lineSpacing = sym.lineSpacing = 0f; A.textWrappingMode = Z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap; }
        return new Notation { a = A, z = Z, sym = sym };
    }

    static void SetNotation(Notation n, int z, int a, string sym) {
        // A null notation is ignored, and each label is checked on its own so a destroyed one is
        // skipped.
        if (n == null) return;
        if (n.a) n.a.text = P(a.ToString());
        if (n.z) n.z.text = P(z.ToString());
        if (n.sym) n.sym.text = P(sym);
    }

    Fact MakeFact(Transform parent, string label, Color c, float size = 25f) {
        RectTransform r = UiRect("Fact", parent, true);
        bool fresh = _fresh;
        Image img = Get<Image>(r.gameObject);
        if (fresh) {
            img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / 10f;
            img.color = new Color(1f, 1f, 1f, 0.05f); img.raycastTarget = false;
            var vg = VLayout(r, 2f, new RectOffset(10, 8, 8, 8));
            vg.childAlignment = TextAnchor.UpperLeft;
            Flex(r.gameObject, 1f);
        }
        StrokeChild(r, CRim, 10f);
        TextMeshProUGUI l = Txt(r, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
        // Line spacing is set on new facts and again while upgrading from an older build.
        if (_fresh || _upgrade) l.lineSpacing = 6f;
        // The label text is set on every call, so a reused fact shows the current label.
        l.text = P(label);
        TextMeshProUGUI v = Txt(r, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
        if (fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
        return new Fact { value = v };
    }

    List<ElementsLab.Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click) {
        RectTransform row = Flow(parent, 7f, 7f, objName);
        List<Pill> list = new();
        // Copying i into idx gives each button its own index; the loop variable is shared, so
        // capturing it would hand every click the final count.
        for (int i = 0; i < count; i++) { int idx = i; list.Add(MakePill(row, "", style, () => click(idx), size)); }
        return list;
    }

    TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName) {
        TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
        if (_fresh) t.lineSpacing = 4f;
        return t;
    }

    RectTransform NoteCard(Transform parent, out TextMeshProUGUI text) {
        RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f,
            new RectOffset(14, 14, 12, 14), 6f);
        text = InfoText(card, "", 18f, CInk, "Note");
        return card;
    }

    static string Pct(double v) {
        // Invariant culture keeps the dot as the decimal separator, with up to four decimals and
        // no trailing zeros: 0.123456 gives "0.1235" and 3 gives "3".
        return v.ToString("0.####", CultureInfo.InvariantCulture);
    }
    #endregion

    #region Lifecycle

    // Puts a lab on every part object of each loaded scene.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Hook() {
        // Removing the handler first keeps repeated calls from subscribing twice.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Scenes already loaded do not raise sceneLoaded, so they are attached here.
        for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
    }

    /// <summary>
    /// Returns the index of the object's name in PartObjects, but only if the object has a child
    /// named Target; otherwise, or if the name is not listed, it returns -1.
    /// </summary>
    public static int PartOf(Transform t) {
        if (!t || !t.Find("Target")) return -1;
        return Array.IndexOf(PartObjects, t.name);
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        Attach(scene);
    }

    static void Attach(Scene scene) {
        if (!scene.isLoaded) return;
        foreach (GameObject root in scene.GetRootGameObjects()) {
            // Inactive objects are searched too, and any object that already has a lab is skipped,
            // so attaching the same scene twice adds nothing.
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true)) {
                int p = PartOf(t);
                if (p >= 0 && !t.GetComponent<ElementsLab>()) t.gameObject.AddComponent<ElementsLab>().part = p;
            }
        }
    }

    Camera Cam {
        get {
            // Looks up Camera.main again when the cached camera is destroyed or disabled.
            if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
            return _cam;
        }
    }

    void Awake() {
        if (!Application.isPlaying) return;
        CameraPanner pan = GetComponent<CameraPanner>();
        // In play mode, the panner turns around the screen centre when orbitAroundTarget is set.
        if (pan && orbitAroundTarget) pan.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
    }

    void OnEnable() {
        // The part must be synced before building, since the stage and controls switch on it, and
        // the tab opens after the build because it toggles the built roots.
        SyncPart();
        EnsureBuilt();
        OpenTab(part);
    }

    void SyncPart() {
        int p = PartOf(transform);
        if (p >= 0) part = p;
    }

    void DeferredEnable() {
        // Edit mode only: returns if the component is gone, disabled, or play mode is running.
        if (!this || !isActiveAndEnabled || Application.isPlaying) return;
        SyncPart();
        EnsureBuilt();
        OpenTab(part);
    }

    void OnDisable() {
        if (_uiRoot && Application.isPlaying) HideFlash();
    }

    void OnDestroy() {
        foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
        _owned.Clear();
        _built = false;
    }

    static void Zap(UnityEngine.Object o) {
        if (!o) return;
        // Destroy is deferred to the end of the frame and cannot be used outside play mode, so
        // edit mode uses DestroyImmediate.
        if (Application.isPlaying) { Destroy(o); return; }
        DestroyImmediate(o);
    }

    void ResolveFont() {
        // An assigned font is kept. Otherwise all loaded font assets are searched and the first
        // whose name contains "SUTOM" is used; if none matches, the font stays unset.
        if (banglaFont) return;
        foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>()) {
            if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
        }
    }

    void ClearBuilt() {
        DropGuide();
        foreach (Transform t in GetComponentsInChildren<Transform>(true)) {
            // Generated objects carry DontSave, so only those children are destroyed; the lab's
            // own object is never touched.
            if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0) Zap(t.gameObject);
        }
        foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
        _owned.Clear();
        _assets.Clear();
        _occ.Clear();
        _billboards.Clear();
        _lights.Clear();
        _widths.Clear();
        _tabCards.Clear();
        _pauseBtns.Clear();
        _pools.Clear();
        _confetti.Clear();
        ClearMatterRefs();
        ClearJoinRefs();
        ClearSymbolRefs();
        ClearFormulaRefs();
        ClearParticleRefs();
        // Five slots, one per part.
        for (int i = 0; i < 5; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
    }

    void EnsureBuilt() {
        // Rebuilds only when the built flag is off or the stage, view or UI root has been
        // destroyed, and then clears everything first.
        if (_built && _stage && _view && _uiRoot) return;
        ClearBuilt();
        ResolveFont();
        _layer = gameObject.layer;
        _sceneChanged = false;
        // Builds older than version 5 are upgraded: their kept objects are dropped, and builders
        // reapply settings gated on _upgrade.
        _upgrade = buildVersion < 5;
        if (buildVersion < 3) {
            spinSpeed = 0.25f;
            backgroundTop = new Color(0.22f, 0.36f, 0.5f, 1f);
            backgroundBottom = new Color(0.05f, 0.1f, 0.18f, 1f);
            starBrightness = 0.3f;
        }
        if (buildVersion < 5) DropPersisted();
        BuildStage();
        BuildUI();
        Ch3Layout.Polish(_uiRoot);
        _built = true;
        // The version is stamped only in edit mode, so in play mode the upgrade repeats on each
        // build.
        if (_upgrade && !Application.isPlaying) {
            buildVersion = 5;
            _sceneChanged = true;
        }
        // Cleared so later calls to builders such as MakeFact stop applying upgrade settings.
        _upgrade = false;
    }

    void DropPersisted() {
        // Paths are relative to this object, covering the UI, the sky and the stage under Target.
        foreach (string path in new[] { UiName, SkyName, "Target/Elements Stage" }) {
            Transform t = transform.Find(path);
            if (t) DestroyImmediate(t.gameObject);
        }
    }

    void BuildStage() {
        Transform target = transform.Find("Target");
        // The stage goes under the Target child when it exists, while the sky hangs directly off
        // this object.
        _stage = Node(StageName, target ? target : transform, true).transform;
        _sky = Node(SkyName, transform, true).transform;
        BuildBackdrop(_sky);
        _view = Node("View", _stage, true).transform;
        if (addStageLights) {
            AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
            AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("88aaff", 1f), 0.55f);
            AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8d6", 1f), 0.4f);
        }
        BuildConfetti();
        // Any part above 3 builds the particle stage, since Part is clamped to 4.
        switch (Part) {
            case 0: BuildMatterStage(); return;
            case 1: BuildJoinStage(); return;
            case 2: BuildSymbolStage(); return;
            case 3: BuildFormulaStage(); return;
            default: BuildParticleStage(); return;
        }
    }

    void BuildControls(Transform content) {
        switch (Part) {
            case 0: BuildMatterControls(content); return;
            case 1: BuildJoinControls(content); return;
            case 2: BuildSymbolControls(content); return;
            case 3: BuildFormulaControls(content); return;
            default: BuildParticleControls(content); return;
        }
    }

    void BuildInfo(Transform content) {
        switch (Part) {
            case 0: BuildMatterInfo(content); return;
            case 1: BuildJoinInfo(content); return;
            case 2: BuildSymbolInfo(content); return;
            case 3: BuildFormulaInfo(content); return;
            default: BuildParticleInfo(content); return;
        }
    }

    /// <summary>
    /// Clamps out-of-range parts: 7 gives 4 and -1 gives 0.
    /// </summary>
    int Part => Mathf.Clamp(part, 0, 4);

    void OpenTab(int t) {
        ResetModels();
        // The tab comes from part clamped to 0..4, and only the matching root below is shown.
        _tab = Mathf.Clamp(part, 0, 4);
        if (_matRoot) _matRoot.gameObject.SetActive(_tab == 0);
        if (_joinRoot) _joinRoot.gameObject.SetActive(_tab == 1);
        if (_symRoot) _symRoot.gameObject.SetActive(_tab == 2);
        if (_fRoot) _fRoot.gameObject.SetActive(_tab == 3);
        if (_pRoot) _pRoot.gameObject.SetActive(_tab == 4);
        ShowModeUI(_tab);
        SetText(_hint, Hints[_tab]);
        // New tabs open with their input panel scrolled to the top.
        if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
        UpdateBadge();
        RefitSoon();
        ApplyStage(0f);
    }

    void ResetModels() {
        // Pause, flash, result and confetti are cleared before the current part's own reset.
        _paused = false;
        UpdatePauseUI();
        HideFlash();
        HideResult();
        ClearConfetti();
        switch (Part) {
            case 0: ResetMatter(); return;
            case 1: ResetJoin(); return;
            case 2: ResetSymbol(); return;
            case 3: ResetFormula(); return;
            default: ResetParticle(); return;
        }
    }

    void UpdateBadge() {
        // Picks the badge text for the open tab; any tab above 3 uses the particle badge.
        string s = _tab switch {
            0 => MatterBadge(),
            1 => JoinBadge(),
            2 => SymbolBadge(),
            3 => FormulaBadge(),
            _ => ParticleBadge()
        };
        SetText(_badge, s);
    }
    #endregion
}
}
