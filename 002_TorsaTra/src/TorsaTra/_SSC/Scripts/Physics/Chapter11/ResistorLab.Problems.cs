/*
 * Builds the popup actions for resistors, the battery and the meter, defines the fixed problem
 * set, attaches the lab to matching scene objects, and keeps the editable value rows in step with
 * the current problem. BuildProblems supplies templates. LoadProblem copies the selected
 * template's defaults into _v, rebuilds _net from it, resets all play and probe state, then
 * rebuilds the layout and rows. Slider and input edits flow through OnValueEdited into _v and
 * Changed, which re-analyzes the fuse and refreshes. Awake's AutoWire must fill _rows before Start
 * wires each row's listeners by index and loads the first problem.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Globalization; using System.Linq;
using DG.Tweening; using TMPro; using TexDrawLib; using UnityEngine; using UnityEngine.EventSystems;
using UnityEngine.SceneManagement; using UnityEngine.UI; using Utilities.TextRenderSystem; using XInputDotNetPure;
namespace TorsaTra._SSC.Scripts.Physics.Chapter11 {
public partial class ResistorLab : MonoBehaviour
{
    void OpenResPop(string key, Vector2 screen)
    {
        // A dangling resistor gets no add or remove actions, only a description saying it carries
        // no current. Other resistors get each action only when CanAdd or CanRemove allows it.
        bool dangling = key == _cur.dangling; var acts = new List<PopAction>();
        if (!dangling && CanAdd(key)) acts.Add(new PopAction { label = "এর সাথে সমান্তরালে রোধ যোগ করো", act = () => AddParallel(key), color = Field });
        if (!dangling && CanRemove(key)) acts.Add(new PopAction { label = "এই রোধ বাদ দাও", act = () => RemoveRes(key), color = Bad });
        string desc = dangling ? "এই রোধের এক প্রান্ত খোলা, তাই এতে প্রবাহ নেই। এর মান যত বদলাও, তুল্য রোধ বদলাবে না।" : null;
        OpenPop(key, null, desc, acts, screen);
    }

    void OpenBatteryPop(Vector2 screen)
    {
        var acts = new List<PopAction>();
        // In the house problem the action toggles series or parallel wiring through
        // SetHouseSeries. Otherwise it toggles _swap, and entering swap zeroes _stageStep and
        // _stageS so the staged view starts from its first step. Both swap closures close the
        // popup and call Changed, so any shown result is hidden and recomputed.
        if (_cur.house) acts.Add(!_hser ? new PopAction { label = "যন্ত্রগুলো শ্রেণীতে জুড়ে দেখো", act = () => SetHouseSeries(true), color = Gold }
                                        : new PopAction { label = "সমান্তরালে ফিরিয়ে নাও (বাসার আসল নিয়ম)", act = () => SetHouseSeries(false), color = Field });
        else acts.Add(!_swap ? new PopAction { label = "বাস্তব পরীক্ষা: একটি তুল্য রোধ বসাও", act = () => { _swap = true; _stageStep = 0; _stageS = 0; ClosePop(); Changed(); }, color = Gold }
                             : new PopAction { label = "আসল রোধগুলো ফিরিয়ে আনো", act = () => { _swap = false; ClosePop(); Changed(); }, color = Field });
        // The battery popup is keyed "V", the same key as the source voltage value.
        OpenPop("V", null, null, acts, screen);
    }

    // ----------------------------------------------------------------
    // Meter mode: switch between voltmeter and ohmmeter.
    // ----------------------------------------------------------------
    void OpenMeterPop(Vector2 screen)
    {
        var acts = new List<PopAction>();
        // Only the mode that is not active is offered, stored as "V" or "R". These closures close
        // the popup but do not call Changed.
        acts.Add(_meter != "V"
            ? new PopAction { label = "ভোল্টমিটার করো (বিভব মাপো)", act = () => { _meter = "V"; ClosePop(); }, color = Purple }
            : new PopAction { label = "ওহমমিটার করো (রোধ মাপো)", act = () => { _meter = "R"; ClosePop(); }, color = Gold });
        // The title and hint text follow the current meter mode. Only the ohmmeter hint asks for
        // the switch to be off.
        OpenPop(null, _meter == "R" ? "ওহমমিটার" : "ভোল্টমিটার",
            _meter == "R" ? "রোধ মাপতে আগে সুইচ অফ করো। দুটি বিন্দুতে ক্লিক করে প্রোব বদলাও।" : "দুটি বিন্দুতে ক্লিক করে প্রোব বদলাও।", acts, screen);
    }


    // ----------------------------------------------------------------
    // Problem definitions.
    // ----------------------------------------------------------------
    static Elem R(string k) { return new Elem { r = k }; }
    /// <summary>
    /// Each string array becomes one branch, a series chain of keys, and the branches sit in
    /// parallel. For example, P(new[]{"r2"}, new[]{"r3"}) is r2 in parallel with r3.
    /// </summary>
    static Elem P(params string[][] branches) { return new Elem { p = branches.Select(b => b.ToList()).ToList() }; }
    /// <summary>
    /// Reads alternating key and value arguments, so an odd count throws at kv[i + 1]. A repeated
    /// key keeps its later value.
    /// </summary>
    static Dictionary<string, double> D(params object[] kv)
    {
        var d = new Dictionary<string, double>();
        // Int and double literals both pass through Convert with the Inv format provider, so 806.7
        // and 2 are both stored as doubles.
        for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = Convert.ToDouble(kv[i + 1], Inv);
        return d;
    }
    /// <summary>
    /// Same pairing as D, for display names, which may carry sub tags.
    /// </summary>
    static Dictionary<string, string> Nm(params string[] kv)
    {
        var d = new Dictionary<string, string>();
        for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
        return d;
    }

    /// <summary>
    /// Each net is a series list of elements. The def values are keyed by resistor key plus "V" for
    /// the source, "F" for the fuse limit, and on_ flags in the house problem. p1 and p2 are the
    /// starting probe node indices. The nodes array is used only when its length is the element
    /// count plus one: problem 20 has three elements and four names.
    /// </summary>
    static Prob[] BuildProblems()
    {
        // triA puts ab in parallel with the ac–bc chain. The value "C" is stored at mid index 1,
        // the entry for that second branch.
        var triA = P(new[] { "ab" }, new[] { "ac", "bc" }); triA.mid[1] = "C";
        return new[]
        {
            new Prob { id = "20", title = "শ্রেণী বর্তনীতে বিভব পার্থক্য", src = "ব.বো. '২৪", ask = "V",
                net = new[] { R("a"), R("b"), R("c") },
                def = D("a", 2, "b", 4, "c", 6, "V", 6), names = Nm("a", "R<sub>AB</sub>", "b", "R<sub>BC</sub>", "c", "R<sub>CD</sub>"),
                nodes = new[] { "A", "B", "C", "D" }, p1 = 0, p2 = 1 },

            new Prob { id = "21", title = "ত্রিভুজ বর্তনীর তুল্য রোধ", src = "চ.বো. '২৩", ask = "Req", ohm = true,
                net = new[] { triA }, def = D("ab", 5, "ac", 10, "bc", 10),
                names = Nm("ab", "R<sub>AB</sub>", "ac", "R<sub>AC</sub>", "bc", "R<sub>BC</sub>"), nodes = new[] { "A", "B" }, p1 = 0, p2 = 1 },

            new Prob { id = "22", title = "B ও C বিন্দুর বিভব পার্থক্য", src = "কু.বো. '২৪", ask = "V", ground = true,
                net = new[] { R("ab"), R("bc") }, def = D("ab", 2, "bc", 1, "V", 6),
                names = Nm("ab", "R<sub>AB</sub>", "bc", "R<sub>BC</sub>"), nodes = new[] { "A", "B", "C" }, p1 = 1, p2 = 2 },

            new Prob { id = "23", title = "মিশ্র বর্তনী (খোলা রোধসহ)", src = "ব.বো. '২৩", ask = "Req", dangling = "r5",
                net = new[] { R("r1"), P(new[] { "r2" }, new[] { "r3" }), R("r4") },
                def = D("r1", 5, "r2", 3, "r3", 6, "r4", 3, "r5", 4, "V", 20),
                names = Nm("r1", "R₁", "r2", "R₂", "r3", "R₃", "r4", "R₄", "r5", "R₅"), p1 = 1, p2 = 2 },

            new Prob { id = "24", title = "তিনটি সমান্তরাল ও একটি শ্রেণী রোধ", src = "দি.বো. '১৯", ask = "Req",
                net = new[] { R("r1"), P(new[] { "r2" }, new[] { "r3" }, new[] { "r4" }) },
                def = D("r1", 10, "r2", 12, "r3", 12, "r4", 12, "V", 6),
                names = Nm("r1", "R₁", "r2", "R₂", "r3", "R₃", "r4", "R₄"), p1 = 1, p2 = 2 },

            new Prob { id = "25", title = "সমান্তরাল বর্তনীর তড়িৎ প্রবাহ", src = "রা.বো. '১৯", ask = "I",
                net = new[] { P(new[] { "r1" }, new[] { "r2" }) },
                def = D("r1", 2, "r2", 4, "V", 220),
                names = Nm("r1", "R₁", "r2", "R₂"), nodes = new[] { "A", "B" }, p1 = 0, p2 = 1 },

            new Prob { id = "26", title = "মিশ্র বর্তনীর তুল্য রোধ (ফিউজসহ)", src = "ঢা.বো. '১৭", ask = "Req", fuse = true,
                net = new[] { R("r1"), P(new[] { "r2" }, new[] { "r3" }) },
                def = D("r1", 6, "r2", 4, "r3", 12, "V", 12, "F", 2),
                names = Nm("r1", "R₁", "r2", "R₂", "r3", "R₃"), p1 = 1, p2 = 2 },

            new Prob { id = "27", title = "সমান্তরাল জোড়ার সাথে শ্রেণী রোধ", src = "রা.বো. '১৬", ask = "Req",
                net = new[] { P(new[] { "r1" }, new[] { "r2" }), R("r3") },
                def = D("r1", 20, "r2", 20, "r3", 20, "V", 3),
                names = Nm("r1", "R₁", "r2", "R₂", "r3", "R₃"), p1 = 0, p2 = 1 },

            new Prob { id = "28", title = "তিনটি রোধ সমান্তরালে (ফিউজসহ)", src = "য.বো. '১৬", ask = "Req", fuse = true,
                net = new[] { P(new[] { "r1" }, new[] { "r2" }, new[] { "r3" }) },
                def = D("r1", 3, "r2", 3, "r3", 3, "V", 9, "F", 10),
                names = Nm("r1", "R₁", "r2", "R₂", "r3", "R₃"), nodes = new[] { "A", "B" }, p1 = 0, p2 = 1 },

            new Prob { id = "H", title = "বাস্তবে: বাসার ওয়্যারিং", src = "বাস্তব জীবনের উদাহরণ", ask = "house",
                house = true, fuse = true,
                net = new[] { P(new[] { "bl" }, new[] { "fn" }, new[] { "ir" }, new[] { "ht" }) },
                def = D("bl", 806.7, "fn", 605, "ir", 48.4, "ht", 24.2, "V", 220, "F", 10,
                        "on_bl", 1, "on_fn", 1, "on_ir", 0, "on_ht", 0),
                names = Nm("bl", "বাতি 60 W", "fn", "পাখা 80 W", "ir", "ইস্ত্রি 1000 W", "ht", "হিটার 2000 W"),
                nodes = new[] { "L", "N" }, p1 = 0, p2 = 1 },
        };
    }

    // ------------------------------------------------------------------
    // Scene attach ------------------------------------------------------
    // ------------------------------------------------------------------
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Hook()
    {
        // Removing before adding keeps the handler registered once even if Hook runs again.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Scenes that are already loaded fire no sceneLoaded event, so they are attached here.
        for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }

    static void Attach(Scene scene)
    {
        // GetRootGameObjects needs a loaded scene, so unloaded ones are skipped.
        if (!scene.isLoaded) return;
        // Every transform named SectionName, inactive ones included, gets a ResistorLab unless it
        // already has one, so repeated calls add no duplicates.
        foreach (var root in scene.GetRootGameObjects())
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == SectionName && !t.GetComponent<ResistorLab>())
                    t.gameObject.AddComponent<ResistorLab>();
    }

    // ------------------------------------------------------------------
    // Lifecycle
    // ------------------------------------------------------------------
    void Awake()
    {
        // AutoWire fills widget fields and _rows here, before Start attaches a listener to each
        // row by index.
        _colorId = Shader.PropertyToID(colorProperty);
        _legacyColorId = Shader.PropertyToID("_Color");
        _cam = Camera.main;
        AutoWire();
        SetupGraph();
        BuildStage();
        CacheResultPanel();
    }

    void Start()
    {
        // Disable the force-field arrow scripts bound to this section.
        foreach (var mb in GetComponents<MonoBehaviour>())
            if (mb && mb.GetType().Name == "ForceFieldSpawnerArrow")
            {
                // The match is by type name, so any component whose class has that name is
                // disabled and its arrow holder child is hidden.
                mb.enabled = false;
                var holder = transform.Find("ForceFieldArrowHolder");
                if (holder) holder.gameObject.SetActive(false);
            }

        SetButtonText(playButton, "Play");
        SetButtonText(resetButton, "Reset");
        // Null-conditional calls skip missing buttons. Reset reloads the current problem, not
        // problem 0.
        playButton?.onClick.AddListener(StartPlay);
        resetButton?.onClick.AddListener(LoadProblem);
        // Dropdown changes go through SelectProblem, which ignores reselecting the same index.
        if (modeDropdown) modeDropdown.onValueChanged.AddListener(i => SelectProblem(i));

        // Each listener captures its row index, and rows beyond the current control count ignore
        // events.
        for (int i = 0; i < _rows.Count; i++) SetupRow(i);

        // _started keeps OnEnable from resetting before Start has run. Later re-enables return to
        // the first problem.
        _started = true;
        ResetToFirst();
    }

    void OnEnable() { if (_started) ResetToFirst(); }

    void OnDisable()
    {
        // Stops the running tween sequence so it does not play on while the object is disabled.
        _resSeq?.Kill();
        ClosePop();
    }

    void OnDestroy()
    {
        // Destroys every object in _owned that still exists, then empties the list.
        foreach (var o in _owned) if (o) Destroy(o);
        _owned.Clear();
    }

    // ------------------------------------------------------------------
    // Frame tick
    // ------------------------------------------------------------------
    void Update()
    {
        // _mode stays -1 until a problem is selected, so nothing updates before then.
        if (_mode < 0) return;
        float dt = Time.deltaTime;
        if (!_playing)
        {
            // When not playing, _stageS eases toward _stageStep at a rate of 5 per second. At dt
            // 0.02 the factor is 0.1, so a 0-to-1 step moves to 0.1 on the first frame.
            _stageS = Mathf.Lerp(_stageS, _stageStep, Mathf.Min(1f, dt * 5f));
            // Snaps to the target within 0.002 so the easing ends instead of approaching forever.
            if (Mathf.Abs(_stageStep - _stageS) < 0.002f) _stageS = _stageStep;
        }
        if (_stageReady)
        {
            HandleClick();
            ApplyStage();
        }
        UpdateGraph();
        // Play finishes on the first frame PlayP reaches 1.
        if (_playing && PlayP() >= 1f) FinishPlay();
    }

    // ------------------------------------------------------------------
    // Widget discovery. Names are compared after Trim.
    // ------------------------------------------------------------------
    Transform FindDeep(string childName)
    {
        // Searches inactive objects too and skips this transform. The first trimmed-name match in
        // hierarchy order wins.
        foreach (var t in GetComponentsInChildren<Transform>(true))
            if (t != transform && t.name.Trim() == childName) return t;
        return null;
    }

    T FindIn<T>(string childName) where T : Component
    {
        var t = FindDeep(childName); return t ? t.GetComponent<T>() : null;
    }

    T FindUnder<T>(string parentName, bool last = false) where T : Component
    {
        var p = FindDeep(parentName);
        if (!p) return null;
        T found = null;
        // Only direct children are checked. The first child with T is returned, or the last one
        // when last is true.
        foreach (Transform c in p) { var comp = c.GetComponent<T>(); if (comp) { found = comp; if (!last) break; } }
        return found;
    }

    void AutoWire()
    {
        // Only fields left empty in the inspector are filled.
        if (!modeDropdown) modeDropdown = GetComponentInChildren<TMP_Dropdown>(true);
        if (!playButton) playButton = FindIn<Button>("PlayBtn");
        if (!resetButton) resetButton = FindIn<Button>("ResetBtn");

        if (!exampleLabel) exampleLabel = FindUnder<TextMeshProUGUI>("Math Show UI");
        if (!panelInfoTxt) panelInfoTxt = FindUnder<TextMeshProUGUI>("Data View");
        if (!eq1ExplanationTxt) eq1ExplanationTxt = FindIn<TEXDraw>("Panel Info Text");
        if (!eq1ResultTxt) eq1ResultTxt = FindUnder<TEXDraw>("Result Background");
        if (!resultPanel) resultPanel = FindIn<Image>("ResultPanel");
        // last: true picks the final text child under ResultPanel, not the first.
        if (!resultLabel) resultLabel = FindUnder<TextMeshProUGUI>("ResultPanel", last: true);

        // Long textboxes must wrap, not stretch.
        if (exampleLabel)
        {
            exampleLabel.textWrappingMode = TextWrappingModes.Normal;
            exampleLabel.enableAutoSizing = false;
            // The starting font sizes are kept for the later FitOnce calls.
            _questionSize = exampleLabel.fontSize;
        }
        if (panelInfoTxt)
        {
            _givenSize = panelInfoTxt.fontSize;
            panelInfoTxt.enableAutoSizing = false;
        }

        // Value = slider + input under one layout-group parent.
        _rows.Clear();
        // The first VerticalLayoutGroup whose children hold both a slider and an input becomes
        // _rowGroup. Within each row, the first direct text child is the label and the second is
        // the unit.
        foreach (var rg in GetComponentsInChildren<VerticalLayoutGroup>(true))
        {
            foreach (Transform item in rg.transform)
            {
                var s = item.GetComponentInChildren<Slider>(true);
                var inp = item.GetComponentInChildren<TMP_InputField>(true);
                if (!s || !inp) continue;
                var row = new Row { root = item.gameObject, slider = s, input = inp };
                foreach (Transform c in item)
                {
                    var tmp = c.GetComponent<TextMeshProUGUI>();
                    if (!tmp) continue;
                    if (!row.label) row.label = tmp; else if (!row.unit) row.unit = tmp;
                }
                _rows.Add(row);
            }
            if (_rows.Count > 0) { _rowGroup = rg; break; }
        }
        BuildRowScroll();
    }

    static void SetButtonText(Button button, string text)
    {
        var t = button ? button.GetComponentInChildren<TMP_Text>(true) : null;
        if (t) t.text = text;
    }

    // ------------------------------------------------------------------
    // Problem selection
    // ------------------------------------------------------------------
    void ResetToFirst()
    {
        // SetValueWithoutNotify avoids a SelectProblem callback. Setting _mode to -1 gets
        // SelectProblem(0) past its same-index check, so problem 0 always reloads.
        if (modeDropdown) modeDropdown.SetValueWithoutNotify(0);
        _mode = -1;
        SelectProblem(0);
    }

    void SelectProblem(int index)
    {
        // Out-of-range indices are clamped, so 99 selects the last problem.
        index = Mathf.Clamp(index, 0, Problems.Length - 1);
        if (_mode == index) return;
        _mode = index;
        LoadProblem();
    }

    void LoadProblem()
    {
        // Clamped again because Reset calls this directly with the current _mode.
        _cur = Problems[Mathf.Clamp(_mode, 0, Problems.Length - 1)];
        _v.Clear();
        foreach (var kv in _cur.def) _v[kv.Key] = kv.Value;
        // _net is a new list built by calling Clone on each template element, and structural edits
        // work on this list.
        _net = _cur.net.Select(e => e.Clone()).ToList();
        _names = new Dictionary<string, string>(_cur.names);
        // Every play, switch, fuse, swap, meter and stage flag returns to its start value before
        // the layout is rebuilt.
        _extra = 0; _playing = false; _flow = 0; _sw = true; _fuseOk = true; _swap = false; _hser = false; _meter = "V"; _stageStep = 0; _stageS = 0;
        _probeA = _cur.p1; _probeB = _cur.p2;
        _pick = -1;
        ClosePop();
        HideResultInstant();
        ResetLabelExtents();
        BuildLayout();
        ApplyRows();
        Refresh();
        // Fitting runs after Refresh, so the new text is in place when it is measured.
        FitOnce(exampleLabel, _questionSize);
        FitOnce(panelInfoTxt, _givenSize);
    }

    // Structure changed (resistor added / removed): keep the probes in
    // range, clear the pick, rebuild the drawing and the rows.
    void StructChanged()
    {
        // Nodes number one more than elements. With three elements the nodes are 0 to 3, and if
        // both probes clamp to 3 they are reset to 2 and 3.
        int n = _net.Count + 1;
        _probeA = Mathf.Min(_probeA, n - 1); _probeB = Mathf.Min(_probeB, n - 1);
        if (_probeA == _probeB) { _probeA = Mathf.Max(0, n - 2); _probeB = n - 1; }
        _pick = -1; _playing = false; HideResultInstant();
        BuildLayout(); ApplyRows(); Changed();
    }

    /// <summary>
    /// With a fuse, Analyze sets _i. The fuse is restored only when that current is at or below F,
    /// and it is never cleared here.
    /// </summary>
    void Changed() { _playing = false; HideResultInstant(); if (_cur.fuse) { Analyze(); if (_i <= Val("F")) _fuseOk = true; } Refresh(); }

    /// <summary>
    /// A missing key reads as 0.
    /// </summary>
    double Val(string k) { return _v.TryGetValue(k, out var d) ? d : 0; }
    /// <summary>
    /// A device counts as off only in the house problem with an on_ flag of exactly 0. A missing
    /// flag means on.
    /// </summary>
    bool OffK(string k) { return _cur.house && _v.TryGetValue("on_" + k, out var o) && o == 0; }
    string NameOf(string k) { return _names.TryGetValue(k, out var n) ? n : k; }
    bool HasP() { return _net.Any(e => e.p != null); }
    /// <summary>
    /// The problem's node names are used only when their count matches; otherwise letters are used,
    /// clamped so index 9 shows H.
    /// </summary>
    string NodeName(int i) { return _cur.nodes != null && _cur.nodes.Length == _net.Count + 1 ? _cur.nodes[i] : "ABCDEFGH"[Mathf.Clamp(i, 0, 7)].ToString(); }

    /// <summary>
    /// Series keys come first, then each branch's keys in order, then the dangling key last. This
    /// order fixes the row order.
    /// </summary>
    List<string> KeysAll()
    {
        var keys = new List<string>();
        foreach (var e in _net)
        {
            if (e.r != null) keys.Add(e.r);
            else foreach (var b in e.p) keys.AddRange(b);
        }
        if (_cur.dangling != null) keys.Add(_cur.dangling);
        return keys;
    }

    void BuildCtrls()
    {
        _ctrls.Clear();
        // The house problem exposes only line voltage and breaker limit, with no resistor rows.
        if (_cur.house)
        {
            _ctrls.Add(new Ctrl { key = "V", label = "লাইনের বিভব", unit = "V", min = 200, max = 240, step = 10 });
            _ctrls.Add(new Ctrl { key = "F", label = "সার্কিট ব্রেকার (MCB) সীমা", unit = "A", min = 5, max = 20, step = 1 });
            return;
        }
        foreach (var k in KeysAll())
            _ctrls.Add(new Ctrl { key = k, label = NameOf(k) + " রোধ" + (k == _cur.dangling ? " (খোলা প্রান্ত)" : ""), unit = "Ω", min = 1, max = 50, step = 1 });
        // Equivalent-resistance ohm problems get no source row. Problem 25 gets a 240 maximum
        // instead of 30.
        if (!_cur.ohm) _ctrls.Add(new Ctrl { key = "V", label = _cur.id == "25" ? "উৎসের বিভব, E" : "ব্যাটারির বিভব, E", unit = "V", min = 1, max = _cur.id == "25" ? 240 : 30, step = 1 });
        if (_cur.fuse) _ctrls.Add(new Ctrl { key = "F", label = "ফিউজের সীমা", unit = "A", min = 0.5f, max = 20, step = 0.5f });
    }

    void ApplyRows()
    {
        BuildCtrls();
        for (int r = 0; r < _rows.Count; r++)
        {
            var row = _rows[r];
            // Rows beyond the control count are hidden, and controls beyond the row count get no
            // row.
            bool use = r < _ctrls.Count;
            if (row.root.activeSelf != use) row.root.SetActive(use);
            if (!use) continue;
            var c = _ctrls[r];
            if (row.label) row.label.text = MultiLangText.Process(c.label + " [" + c.unit + "]");
            if (row.unit && row.unit.gameObject.activeSelf) row.unit.gameObject.SetActive(false);
            row.slider.wholeNumbers = false;
            // Changing the range can clamp the slider and fire its listener, which would write the
            // clamped value into _v. Saving keep first and restoring it preserves the problem's
            // own value.
            double keep = Val(c.key);
            row.slider.minValue = c.min; row.slider.maxValue = c.max;
            // A range that clamps the slider fires onValueChanged: the problem's own value stands.
            _v[c.key] = keep;
            row.slider.SetValueWithoutNotify((float)Val(c.key));
            SetInput(row.input, Val(c.key));
        }
        FitRows(Mathf.Min(_ctrls.Count, _rows.Count));
        LayoutLabels();
    }

    void SetupRow(int index)
    {
        var row = _rows[index];
        row.slider.onValueChanged.AddListener(raw =>
        {
            if (index >= _ctrls.Count) return;
            var c = _ctrls[index];
            // Snaps to the step: with step 0.5, raw 2.3 gives 4.6, which rounds to 5, giving 2.5.
            // Math.Round uses banker's rounding, so 4.5 becomes 4. The six-place round removes
            // floating-point noise.
            double v = c.step > 0 ? Math.Round(raw / c.step) * c.step : raw;
            v = Math.Round(v, 6);
            row.slider.SetValueWithoutNotify((float)v);
            SetInput(row.input, v);
            OnValueEdited(c.key, v);
        });
        row.input.onValueChanged.AddListener(text =>
        {
            if (index >= _ctrls.Count) return;
            // Text that does not parse is ignored. Parsed values are clamped but not step-snapped,
            // and the field is rewritten from _v only on end edit.
            if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowLeadingSign, Inv, out double v)) return;
            var c = _ctrls[index];
            v = Math.Max(c.min, Math.Min(c.max, v));
            row.slider.SetValueWithoutNotify((float)v);
            OnValueEdited(c.key, v);
        });
        row.input.onEndEdit.AddListener(_ => { if (index < _ctrls.Count) SetInput(row.input, Val(_ctrls[index].key)); });
    }

    void OnValueEdited(string key, double v)
    {
        _v[key] = v;
        Changed();
        // The popup input is updated only when it shows this key and is not being typed in.
        if (_sel == key && _popInput && !_popInput.isFocused) SetInput(_popInput, v);
    }

}}
