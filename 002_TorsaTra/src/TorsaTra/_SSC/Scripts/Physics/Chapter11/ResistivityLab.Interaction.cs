/*
 * Turns pointer clicks on the 3D resistivity bench into mode-specific actions, and binds the Unity
 * UI (mode dropdown, Play/Reset buttons, slider-and-input rows) to a string-keyed value table
 * `_v`. A click becomes a camera ray that is tested against scene points. Depending on
 * `_cur.mode`, a hit opens a popup, changes the material, cuts the wire, or shows a touch message.
 * Hook adds the component to every object named SectionName in loaded scenes, Awake finds the UI,
 * and Start adds listeners and loads tab 0. After that, LoadTab copies the tab's defaults,
 * ApplyRows sizes and fills the rows, and every edit goes through OnValueEdited and Changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;
using DG.Tweening;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11 {
public partial class ResistivityLab : MonoBehaviour {
    // ═════════════════════════ ইন্টার‌্যাকশন ═════════════════════════
    private void Click(Vector2 screen) {
        // Every hit test below measures how close this ray passes to a scene point (NearPoint), so
        // clicks are resolved in 3D and not in screen space.
        Ray ray = _cam.ScreenPointToRay(screen);
        string md = _cur.mode;
        // In prac mode the jockey, the gauge thimble and the two I-popup points are tested in that
        // order, and a miss closes the popup; each branch returns, so prac never reaches the wire
        // picking below.
        if (md == "prac") {
            // Maps L in cm onto the bench from -3 to 3: L = 50 gives x = 0, and L = 100 gives x =
            // 3.
            float x = -3f + 6f * (float)Val("L") / 100f;
            if (NearPoint(ray, L(x, 0.85f, 0.1f), 0.4f, out var _)) {
                _hintDone.Add("pracjockey"); TakeReading(); return;
            }

            // The thimble follows the larger of gap and contact, so with a wire in place it stops
            // at the wire; e.g. gap 0.6 and no wire gives -3.8 + 0.072 + 0.4 = -3.328.
            var pn = -3.8f + (float)Math.Max(Val("gap"), SgContact()) * 0.12f + 0.4f;
            if (NearPoint(ray, L(pn, 0.6f, 1.7f), 0.7f, out var _)) { OpenGaugePop(screen); return; }

            if (NearPoint(ray, L(3.7f, 0.3f, -1.3f), 0.8f, out var _) || NearPoint(ray, L(-3.8f, 0.25f, -1.3f), 0.6f, out var _)) { OpenPop("I", null, null, null, screen); return; }
            ClosePop(); return;
        }
        if (md == "explore") {
            // Only the first rack spool within 0.45 of the ray is used; choosing one switches
            // `_mat` and refreshes.
            foreach (var cs in _rack)
                if (NearPoint(ray, L(cs.x, 0.34f, cs.z), 0.45f, out var _)) { _mat = cs.k; _hintDone.Add("explorespool"); ClosePop(); Changed(); return; }
        }
        if (md == "explore" && NearPoint(ray, L(0f, 0.2f, 1.75f), 0.75f, out var _)) { OpenExplorePop(screen); return; }

        // Nearest-wire search: pickD keeps the smallest ray distance over all non-ghost specs, so
        // when targets overlap the closest sample wins.
        WireSpec pick = null; float pickX = 0f, pickD = float.MaxValue;
        foreach (var w in _specs) {
            if (w.ghost) continue;
            // The radius has a floor of 0.25 so that very thin wires can still be clicked.
            float rad = Mathf.Max(w.r, 0.25f);
            if (w.spool && NearPoint(ray, L(0f, WY, w.z), 0.95f, out var sp) && sp < pickD) { pickD = sp; pick = w; pickX = 0f; }
            // Tests 11 evenly spaced samples from -len/2 to +len/2 inclusive; with len = 6 they
            // are 0.6 apart.
            for (int i = 0; i <= 10; i++) {
                float wx = -w.len / 2f + w.len * i / 10f;
                if (NearPoint(ray, L(wx, WY, w.z), rad, out var dd) && dd < pickD) { pickD = dd; pick = w; pickX = wx; }
            }
        }
        if (pick == null) { ClosePop(); return; }
        // Moves pickX to where the ray meets the plane y = WY, clamped to the wire ends; if that
        // test fails, the nearest sample's x stands.
        if (PlaneY(ray, WY, out var hit)) pickX = Mathf.Clamp(hit.x, -pick.len / 2f, pick.len / 2f);

        // findL lists every material with its ρ and marks the current one; the extra action
        // switches R to 10 when it is 100 (within 1e-9), and to 100 otherwise.
        if (md == "findL") {
            var acts = Mats.Select(m => new PopAction { label = m.nm + (m.k == _mat ? " ✓" : "") + "  ρ = " + N(m.rho, 3),
                act = () => { _mat = m.k; ClosePop(); Changed(); }, color = m.k == _mat ? Gold : Field }).ToList();
            acts.Add(Math.Abs(Val("R") - 100) < 1e-9 ? new PopAction { label = "চিত্রের মান: 10 Ω", act = () => { SetVal("R", 10); ClosePop(); Changed(); }, color = Gold }
                                                     : new PopAction { label = "বইয়ের সমাধান: 100 Ω", act = () => { SetVal("R", 100); ClosePop(); Changed(); }, color = Gold });
            OpenPop("R", null, null, acts, screen);
            return;
        }
        if (md == "compare") {
            // A wire with id "ab" edits R1, and any other picked wire edits R2.
            OpenPop(pick.id == "ab" ? "R1" : "R2", null, null, null, screen);
            return;
        }
        if (md == "explore") {
            _hintDone.Add("explorewire");
            // cutAt is the clicked fraction along the wire, kept within 0.1–0.95; kept length is
            // rounded to 0.1 with a minimum of 0.1, so total 10 clicked at 30% keeps 3 and drops
            // 7.
            if (_tool == "cut") { double total = Val("L"); float cutAt = Mathf.Clamp((pickX + pick.len / 2f) / pick.len, 0.1f, 0.95f);
                double kept = Math.Max(0.1, Math.Round(total * cutAt * 10) / 10), gone = total - kept;
                // Only a cut that removes something records the falling piece (time, length share
                // 1 − cutAt, radius, z, colour, removed length) and shortens L.
                if (kept < total) { _cutT = Time.time; _fallX = pickX + ((pick.len / 2f) - (pickX + pick.len / 2f)) / 2f; _fallLen = pick.len * (1 - cutAt); _fallR = pick.r; _fallZ = pick.z; _fallC = pick.mat.c; _cutL = gone; SetVal("L", kept); Changed(); }
                return; }
            // Hand tool: estimated temperature is 20 + 900·(pl/350)^0.6, at least the T slider,
            // capped at 1500 and rounded; pl = 350 W gives 920 °C, and a negative pl counts as 0.
            double temp = Math.Round(Math.Min(1500, Math.Max(Val("T"), 20 + 900 * Math.Pow(Math.Max(_pl, 0) / 350.0, 0.6))));
            // Readings above 60 °C switch the message to a burn warning.
            _touchHot = temp > 60; _touchText = _touchHot ? "সাবধান! তার প্রায় " + Bn(temp.ToString(Inv)) + "°C — হাত পুড়ে যাবে!\nপ্রতি মিটারে " + N(_pl, 3) + " W তাপ"
                                                          : "প্রায় " + Bn(temp.ToString(Inv)) + "°C — হাত দেওয়া যায়\nপ্রতি মিটারে মাত্র " + N(_pl, 3) + " W তাপ";
            // The message is placed just above the clicked point, and `_touchT` stamps the time it
            // was shown.
            _touchPos = L(pickX, 1.1500001f, pick.z); _touchT = Time.time; return;
        }
        // Any other mode besides stretch stops here without acting on the picked wire.
        if (md != "stretch") return;
        // Turning constant volume on sets af = 1/k, so the area shrinks as the wire lengthens (k =
        // 2 gives af = 0.5); ApplyRows runs because the af row exists only while vol is off.
        var opts = Acts(Val("vol") > 0 ? ("দৈর্ঘ্য ও প্রস্থচ্ছেদ আলাদা বদলাও", new System.Action(() => { _v["vol"] = 0; ClosePop(); ApplyRows(); Changed(); }), Gold)
                                       : ("তার টেনে লম্বা করা (আয়তন স্থির)", new System.Action(() => { _v["vol"] = 1; _v["af"] = 1 / Val("k"); ClosePop(); ApplyRows(); Changed(); }), Field));
        OpenPop("k", null, "ক্ল্যাম্প ধরে টেনেও তার লম্বা করা যায়।", opts, screen);
    }

    // ═════════════════════════ EXPLORER-এর পপ-আপ ═════════════════════════
    private void OpenExplorePop(Vector2 screen) {
        var acts = new List<PopAction>();
        // k copies the loop index because a C# `for` variable is shared, so every lambda would
        // otherwise see Presets.Length.
        for (int i = 0; i < Presets.Length; i++) { int k = i; acts.Add(new PopAction { label = (string)Presets[i][0], act = () => { ClosePop(); ApplyPreset(k); }, color = Field }); }
        // The label offers whichever tool is not currently active.
        acts.Add(_tool == "cut" ? new PopAction { label = "হাত দিয়ে টাচ করো (তারে ক্লিক)", act = () => { _tool = "hand"; ClosePop(); }, color = Gold }
                                : new PopAction { label = "কাঁচি দিয়ে কাটো (তারে ক্লিক)", act = () => { _tool = "cut"; ClosePop(); }, color = Gold });
        acts.Add(new PopAction { label = _fold ? "ভাঁজ খুলে পুরো তার" : "ভাঁজ করে দুই অর্ধেক পাশাপাশি", act = () => { _fold = !_fold; ClosePop(); Changed(); }, color = Gold });
        OpenPop(null, "বাস্তব তার ও হাতিয়ার", "পেছনের তাকের কুণ্ডলীতে ক্লিক করলে উপাদান বদলায়।", acts, screen);
    }

    private void OpenGaugePop(Vector2 screen) {
        // The thimble counts as closed when gap has reached the contact point (wire or anvil),
        // within 1e-9.
        bool zero = Val("gap") <= SgContact() + 1e-9;
        double rd = SgRead();
        // Splits the reading into a 0.5 mm main-scale mark and 0.01 mm circular divisions: 1.23
        // gives sl = 1.0 and k = 23; the 1e-9 stops an exact 1.0 from flooring to 0.5.
        double sl = Math.Floor((rd + 1e-9) / 0.5) * 0.5,         // প্রধান স্কেলের শেষ ভাগচিহ্ন, mm
               k = Math.Round((rd - sl) / 0.01);                 // বৃত্তন্ত স্কেল সূচক রেখার পাঠ
        string note = zero
            ? "প্রধান স্কেল পাঠ " + N(sl, 3) + " mm, বৃত্তাকার স্কেলের " + Bn(k.ToString(Inv)) + " নম্বর ভাগ সূচক রেখায়। "
              + "পাঠ = " + N(sl, 3) + " + " + Bn(k.ToString(Inv)) + " × 0.01 = " + N(rd, 3) + " mm"
            : "থিম্বল এখনো খোলা। থিম্বল টেনে পুরো বন্ধ করো, তারপর পাঠ নাও।";
        // Record and toggle labels follow inw; toggling opens gap to at least 0.6 so the next
        // reading starts unclosed; reveal shows percent error only once `_rhoP` has a positive
        // value.
        var opts = Acts(
            (Val("inw") > 0 ? "ব্যাস হিসেবে রেকর্ড করো" : "শূন্য ত্রুটি হিসেবে রেকর্ড করো", new System.Action(() => { ClosePop(); RecordGauge(); }), Field),
            (Val("inw") > 0 ? "তার সরাও (শূন্য ত্রুটি মাপো)" : "তার রাখো (ব্যাস মাপো)", new System.Action(() => { _v["inw"] = Val("inw") > 0 ? 0 : 1; _v["gap"] = Math.Max(Val("gap"), 0.6); ClosePop(); Changed(); }), Gold),
            ("আসল উপাদান মিলিয়ে দেখো", new System.Action(() => { _reveal = true; ClosePop(); _prMsg = "আসল উপাদান: " + MatOf(_mat).nm + (_rhoP > 0 ? ", ত্রুটি " + N(Math.Abs(_rhoP - MatOf(_mat).rho) / MatOf(_mat).rho * 100, 2) + "%" : ""); Changed(); }), Gold),
            ("সব পাঠ মুছে ফেলো", new System.Action(() => { _z.Clear(); _dd.Clear(); _prRows.Clear(); _reveal = false; _prMsg = ""; ClosePop(); Changed(); }), Bad),
            ("নতুন অজানা তার", new System.Action(() => { ClosePop(); NewWire(); }), Field));
        OpenPop(null, "স্ক্রু গজ", note, opts, screen);
    }

    // ═════════════════════════ উপাদান ও হেলপার ═════════════════════════
    private static Mat M(string k, string nm, string g, double rho, double al, uint c, string use, bool alloy = false)
        => new Mat { k = k, nm = nm, g = g, rho = rho, al = al, alloy = alloy, use = use, c = new Color((c >> 16 & 255) / 255f, (c >> 8 & 255) / 255f, (c & 255) / 255f) };
    /// <summary>
    /// An unknown key falls back to Mats[1] and not to null.
    /// </summary>
    private static Mat MatOf(string k) => Mats.FirstOrDefault(m => m.k == k) ?? Mats[1];
    /// <summary>
    /// Ranks by |log(ratio)|, so being 2× above or 2× below counts as equally far; it needs a
    /// positive rho and a non-empty Mats.
    /// </summary>
    private static Mat Nearest(double rho) => Mats.OrderBy(m => Math.Abs(Math.Log(m.rho / rho))).First();
    /// <summary>
    /// Takes alternating key/value pairs, so kv must have an even length; values are converted with
    /// invariant culture.
    /// </summary>
    private static Dictionary<string, double> D(params object[] kv) { var d = new Dictionary<string, double>(); for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = Convert.ToDouble(kv[i + 1], Inv); return d; }

    // ═════════════════════════ প্যানেল তৈরি ও UI ওয়্যারিং ═════════════════════════
    [RuntimeInitializeOnLoadMethod]
    static void Hook() { SceneManager.sceneLoaded -= OnSceneLoaded; SceneManager.sceneLoaded += OnSceneLoaded; for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i)); }
    static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }
    /// <summary>
    /// Inactive objects are searched as well; an object that already has the component is skipped,
    /// so Attach can run again safely.
    /// </summary>
    static void Attach(Scene scene) {
        if (!scene.isLoaded) return;
        foreach (var root in scene.GetRootGameObjects())
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == SectionName && !t.GetComponent<ResistivityLab>()) t.gameObject.AddComponent<ResistivityLab>();
    }

    void Awake() {
        _colorId = Shader.PropertyToID(colorProperty);
        _legacyColorId = Shader.PropertyToID("_Color");
        // Camera.main is read once here; a camera set as main later is not picked up.
        _cam = Camera.main;
        AutoWire();
        SetupGraph();
        BuildStage();
        CacheResultPanel();
    }

    void Start() {
        SetButtonText(playButton, "Play");
        SetButtonText(resetButton, "Reset");
        // A missing button is skipped; Reset reloads the current tab's defaults through LoadTab.
        playButton?.onClick.AddListener(StartPlay);
        resetButton?.onClick.AddListener(LoadTab);

        if (modeDropdown) {
            modeDropdown.ClearOptions();
            // Options are built in Tabs order, so the dropdown index equals the Tabs index passed
            // to SelectTab.
            modeDropdown.AddOptions(Tabs.Select(t => MultiLangText.Process(t.title)).ToList());
            modeDropdown.onValueChanged.AddListener(SelectTab);
        }
        // Listeners are added only here for rows that exist at Start; rows cloned later get them
        // in EnsureRows once `_started` is true.
        for (int i = 0; i < _rows.Count; i++) SetupRow(i);

        // `_started` is set before ResetToFirst so that OnEnable resets only after the first
        // Start.
        _started = true;
        ResetToFirst();
    }

    void OnEnable() { if (_started) ResetToFirst(); }
    /// <summary>
    /// Kills the result sequence, releases the camera hold and any drag state, and closes the
    /// popup, so nothing is half-done when the object is re-enabled.
    /// </summary>
    void OnDisable() { _resSeq?.Kill(false); HoldCamera(false); _drag = null; _pressed = false; ClosePop(); }
    void OnDestroy() { foreach (var o in _owned) if (o) Destroy(o); _owned.Clear(); }

    void Update() {
        // `_mode` stays -1 until a tab is chosen, so nothing updates before the first LoadTab.
        if (_mode < 0) return;
        if (_stageReady) { HandlePointer(); ApplyStage(); }
        UpdateGraph();
        if (_playing && PlayP() >= 1f) FinishPlay();
    }

    // ═════════════════════════ হায়ারার্কি ও কন্ট্রোল ═════════════════════════
    private Transform FindDeep(string childName) { foreach (var t in GetComponentsInChildren<Transform>(true)) if (t != transform && t.name.Trim() == childName) return t; return null; }
    private T FindIn<T>(string childName) where T : Component { var t = FindDeep(childName); return t ? t.GetComponent<T>() : null; }
    /// <summary>
    /// Looks only at direct children of the named parent; last = true returns the last matching
    /// child and not the first.
    /// </summary>
    private T FindUnder<T>(string parentName, bool last = false) where T : Component {
        var p = FindDeep(parentName); if (!p) return null;
        T found = null;
        foreach (Transform t in p) { var c = t.GetComponent<T>(); if (c) { found = c; if (!last) break; } }
        return found;
    }

    /// <summary>
    /// References that are already set are kept, and only empty ones are searched for.
    /// </summary>
    private void AutoWire() {
        if (!modeDropdown) modeDropdown = GetComponentInChildren<TMP_Dropdown>(true);
        if (!playButton) playButton = FindIn<Button>("PlayBtn");
        if (!resetButton) resetButton = FindIn<Button>("ResetBtn");

        if (!exampleLabel) exampleLabel = FindUnder<TextMeshProUGUI>("Math Show UI");
        if (!panelInfoTxt) panelInfoTxt = FindUnder<TextMeshProUGUI>("Data View");
        if (!eq1ExplanationTxt) eq1ExplanationTxt = FindIn<TEXDraw>("Panel Info Text");
        if (!eq1ResultTxt) eq1ResultTxt = FindUnder<TEXDraw>("Result Background");

        if (!resultPanel) resultPanel = FindIn<Image>("ResultPanel");
        if (!resultLabel) resultLabel = FindUnder<TextMeshProUGUI>("ResultPanel", true);
        // The font sizes cached here are what LoadTab hands to FitOnce for each tab.
        if (exampleLabel) { exampleLabel.textWrappingMode = TextWrappingModes.Normal; exampleLabel.enableAutoSizing = false; _questionSize = exampleLabel.fontSize; }
        if (panelInfoTxt) { _givenSize = panelInfoTxt.fontSize; panelInfoTxt.enableAutoSizing = false; }

        _rows.Clear();
        // The first VerticalLayoutGroup that yields any row becomes the row group; a row is any
        // child holding both a Slider and a TMP_InputField.
        foreach (var g in GetComponentsInChildren<VerticalLayoutGroup>(true)) {
            foreach (Transform t in g.transform) { var r = MakeRow(t.gameObject); if (r != null) _rows.Add(r); }
            if (_rows.Count > 0) { _rowGroup = g; break; }
        }
        BuildRowScroll();
    }

    /// <summary>
    /// The first direct TMP text child becomes the label and the second the unit; a missing slider
    /// or input gives null.
    /// </summary>
    private static Row MakeRow(GameObject go) {
        var sl = go.GetComponentInChildren<Slider>(true);
        var inp = go.GetComponentInChildren<TMP_InputField>(true);
        if (!sl || !inp) return null;
        var r = new Row { root = go, slider = sl, input = inp };
        foreach (Transform t in go.transform) {
            var tm = t.GetComponent<TextMeshProUGUI>();
            if (!tm) continue;
            if (!r.label) r.label = tm;
            else if (!r.unit) r.unit = tm;
        }
        return r;
    }

    /// <summary>
    /// Clones the last row until count is reached; with no template row it does nothing.
    /// </summary>
    private void EnsureRows(int count) {
        if (_rows.Count == 0) return;
        while (_rows.Count < count) {
            var src = _rows[_rows.Count - 1].root;
            var go = Instantiate(src, src.transform.parent);
            go.name = src.name + "_" + _rows.Count;
            var r = MakeRow(go); if (r == null) break;
            _rows.Add(r);
            // Before Start, the loop in Start adds listeners to these rows, so adding them here
            // too would double them.
            if (_started) SetupRow(_rows.Count - 1);
        }
    }

    private static void SetButtonText(Button button, string text) {
        var tmp = button ? button.GetComponentInChildren<TMP_Text>(true) : null;
        if (tmp) tmp.text = text;
    }

    private void ResetToFirst() {
        if (modeDropdown) modeDropdown.SetValueWithoutNotify(0);
        // Setting -1 gets past SelectTab's early return, so tab 0 reloads even if it was already
        // selected.
        _mode = -1;
        SelectTab(0);
    }

    // ═════════════════════════ Tab-এ যাওয়া এবং প্যানেল লেআউট ═════════════════════════
    private void SelectTab(int index) {
        index = Mathf.Clamp(index, 0, Tabs.Length - 1);
        if (_mode == index) return;
        _mode = index;
        LoadTab();
    }

    private void LoadTab() {
        _cur = Tabs[Mathf.Clamp(_mode, 0, Tabs.Length - 1)];
        _v.Clear();
        // The previous tab's values are dropped completely; only this tab's defaults remain.
        foreach (var kv in _cur.def) _v[kv.Key] = kv.Value;
        _mat = _cur.defMat; _tool = "hand"; _fold = false;
        _playing = false; _cutT = -10f; _touchT = -10f;
        // Practical readings are cleared only when loading a prac tab.
        if (_cur.mode == "prac") { _z.Clear(); _dd.Clear(); _prRows.Clear(); _reveal = false; _prMsg = ""; }
        ClosePop();
        HideResultInstant();
        ResetLabelExtents();
        ApplyRows();
        Refresh();
        FitOnce(exampleLabel, _questionSize);
        FitOnce(panelInfoTxt, _givenSize);
    }

    private void Changed() { _playing = false; HideResultInstant(); Refresh(); }

    /// <summary>
    /// A missing key reads as 0, which the vol, inw and gap checks rely on.
    /// </summary>
    private double Val(string k) { double d; return _v.TryGetValue(k, out d) ? d : 0.0; }

    private void SetVal(string key, double v) {
        _v[key] = v;
        // The row index equals the position in `_ctrls`, because ApplyRows fills rows in control
        // order.
        int idx = _ctrls.FindIndex(c => c.key == key);
        if (idx >= 0 && idx < _rows.Count) { _rows[idx].slider.SetValueWithoutNotify((float)v); SetInput(_rows[idx].input, v); }
    }

    // ═════════════════════════ কন্ট্রোল তালিকা এবং প্যানেল তৈরি করো ═════════════════════════
    private void BuildCtrls() {
        _ctrls.Clear();
        switch (_cur.mode) {
            default:
                Add("L", "জকির অবস্থান = তারের দৈর্ঘ্য, L", 10, 100, 1, "cm");
                Add("I", "রিওস্ট্যাট দিয়ে প্রবাহ, I", 0.05f, 0.5f, 0.01f, "A");
                break;
            case "findL":
                Add("R", "রোধ, R₁", 1, 200, 1, "Ω");
                Add("rmm", "তারের ব্যাসার্ধ, r", 0.02f, 1, 0.01f, "mm");
                break;
            case "stretch":
                Add("R1", "শুরুর রোধ, R₁", 1, 50, 1, "Ω");
                Add("k", "দৈর্ঘ্য কত গুণ", 0.5f, 4, 0.1f, "গুণ");
                // af gets a row only while vol is off; otherwise it follows 1/k.
                if (Val("vol") <= 0) Add("af", "প্রস্থচ্ছেদ কত গুণ", 0.25f, 4, 0.05f, "গুণ");
                break;
            case "compare":
                Add("R1", "AB তারের রোধ, R₁", 1, 200, 1, "Ω");
                Add("L1", "AB তারের দৈর্ঘ্য, L₁", 0.5f, 10, 0.5f, "m");
                Add("A1", "AB প্রস্থচ্ছেদ, A₁", 1, 50, 0.1f, "× 10⁻⁴ mm²");
                Add("R2", "CD তারের রোধ, R₂", 1, 200, 1, "Ω");
                Add("L2", "CD তারের দৈর্ঘ্য, L₂", 0.5f, 10, 0.5f, "m");
                Add("A2", "CD প্রস্থচ্ছেদ, A₂", 1, 50, 0.1f, "× 10⁻³ mm²");
                break;
            case "explore":
                Add("L", "তারের দৈর্ঘ্য, L", 0.1f, 40, 0.1f, "m");
                Add("dmm", "তারের ব্যাস, d", 0.05f, 3, 0.01f, "mm");
                Add("I", "তারে প্রবাহ, I", 0, 20, 0.5f, "A");
                Add("T", "তারের তাপমাত্রা", 20, 1500, 10, "°C");
                break;
        }
    }

    private void ApplyRows() {
        BuildCtrls();
        EnsureRows(_ctrls.Count);
        for (int i = 0; i < _rows.Count; i++) {
            var r = _rows[i];
            bool on = i < _ctrls.Count;
            if (r.root.activeSelf != on) r.root.SetActive(on);
            if (!on) continue;
            var c = _ctrls[i];
            if (r.label) r.label.text = MultiLangText.Process(c.label + " [" + c.unit + "]");
            // The unit is folded into the label text, so the separate unit text is hidden.
            if (r.unit && r.unit.gameObject.activeSelf) r.unit.gameObject.SetActive(false);
            r.slider.wholeNumbers = false;
            double keep = Val(c.key);
            r.slider.minValue = c.min;
            r.slider.maxValue = c.max;
            // A range that clamps the slider fires onValueChanged: the problem's own value stands.
            _v[c.key] = keep;
            r.slider.SetValueWithoutNotify((float)Val(c.key));
            SetInput(r.input, Val(c.key));
        }
        FitRows(Mathf.Min(_ctrls.Count, _rows.Count));
        LayoutLabels();
    }

    private void SetupRow(int index) {
        var r = _rows[index];
        // Snaps to the step and rounds to 6 decimals: step 0.05 and raw 0.337 give 0.35; index
        // values past `_ctrls` belong to inactive rows and are ignored.
        r.slider.onValueChanged.AddListener(raw => { if (index >= _ctrls.Count) return; var c = _ctrls[index]; double v = c.step > 0 ? Math.Round(raw / c.step) * c.step : raw; v = Math.Round(v, 6); r.slider.SetValueWithoutNotify((float)v); SetInput(r.input, v); OnValueEdited(c.key, v); });
        // Typed text is parsed with invariant culture and clamped to the range but not snapped;
        // text that cannot be parsed is ignored.
        r.input.onValueChanged.AddListener(text => { if (index >= _ctrls.Count) return; if (!double.TryParse(text, NumberStyles.Float, Inv, out var v)) return; var c = _ctrls[index]; v = Math.Max(c.min, Math.Min(c.max, v)); r.slider.SetValueWithoutNotify((float)v); OnValueEdited(c.key, v); });
        // When editing ends the field shows the stored value, so rejected or clamped text reverts.
        r.input.onEndEdit.AddListener(_ => { if (index < _ctrls.Count) SetInput(r.input, Val(_ctrls[index].key)); });
    }

    private void OnValueEdited(string key, double v) {
        _v[key] = v;
        // With constant volume, af follows k as 1/k so that length × area stays fixed.
        if (_cur.mode == "stretch" && key == "k" && Val("vol") > 0) _v["af"] = 1 / v;
        Changed();
        // The popup's input is updated only when it isn't focused, so the user's typing is not
        // overwritten.
        if (_sel == key && _popInput && !_popInput.isFocused) SetInput(_popInput, v);
    }

    // ══ তার screw-এ — গেজ যাচাই এবং মান রেকর্ড করো ══
    private double SgContact() { return (Val("inw") > 0) ? Val("d") : 0.0; }
    /// <summary>
    /// The reading is the closed position plus the zero error e0.
    /// </summary>
    private double SgRead() { return Math.Max(Val("gap"), SgContact()) + Val("e0"); }

    // ══ PRAC — জকি সার্কিটের রোধ ও ভোল্টমিটার পাঠ ══
    private double PrR(double lcm) { return MatOf(_mat).rho * (lcm / 100D) / (PI * Math.Pow(Val("d") * 0.001, 2) / 4); }
    /// <summary>
    /// Gives a repeatable ±1.2% factor for each reading index, so successive readings differ but
    /// come out the same every run.
    /// </summary>
    private static double PrNoise(int k) { return 1.0 + 0.012 * Math.Sin(k * 7.31 + 1.7); }
    private void PrLive(out double r, out double vRead, out bool over) {
        // The voltmeter reading is rounded to 0.01 V, and over flags a true I·R above 3.
        r = PrR(Val("L")); vRead = Math.Round(Val("I") * r * PrNoise(_prRows.Count) * 100) / 100;
        over = Val("I") * r > 3;
    }
}
}
