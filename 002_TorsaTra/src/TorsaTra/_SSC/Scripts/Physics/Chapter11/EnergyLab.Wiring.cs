/*
 * Runs an electricity lab panel that finds or builds its own UI, holds the current problem's
 * values by key, and animates a circuit scene from them. A static scene hook adds the component
 * wherever a section object appears. Awake wires the UI and scene, and Start adds the listeners
 * before loading the first problem. Each edit writes a value, re-solves the formulas and refreshes
 * the display. Each frame rebuilds the simulated devices from those solved values, lays them out
 * and updates the graph. A play run ends in the result panel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using TorsaTra._SSC.Scripts.Physics.Chapter10.New;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class EnergyLab : MonoBehaviour
    {
        #region Discovery harness

        /// <summary>
        /// Builds a lookup from alternating key and value arguments, reading each value as a double
        /// with the invariant culture; D("V", 220, "P", 100) gives {V: 220, P: 100}, and a repeated
        /// key keeps its last value.
        /// </summary>
        static Dictionary<string, double> D(params object[] kv)
        {
            var d = new Dictionary<string, double>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = Convert.ToDouble(kv[i + 1], Inv);
            return d;
        }

        /// <summary>
        /// Runs once after the first scene loads, so scenes already open are covered here and later
        /// scenes through the event.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Removing the handler before adding it keeps it from being registered twice if this
            // runs again.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Attach(scene);

        static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            // Inactive objects are searched too, and an object that already has the component is
            // skipped, so loading a scene again never stacks a second lab.
            foreach (var root in scene.GetRootGameObjects())
                foreach (var tr in root.GetComponentsInChildren<Transform>(true))
                    if (tr.name == SectionName && !tr.GetComponent<EnergyLab>())
                        tr.gameObject.AddComponent<EnergyLab>();
        }
        #endregion

        void Awake()
        {
            _colorId = Shader.PropertyToID(colorProperty);
            _legacyColorId = Shader.PropertyToID("_Color");
            // AutoWire must run before the graph, stage and result panel are set up, because they
            // rely on the fields it fills.
            _cam = Camera.main;
            AutoWire();
            SetupGraph();
            BuildStage();
            CacheResultPanel();
        }

        void Start()
        {
            SetButtonText(playButton, "Play");
            SetButtonText(resetButton, "Reset");
            // The reset button reloads the current tab, which puts its default values back and
            // does not change the selected problem.
            playButton?.onClick.AddListener(StartPlay);
            resetButton?.onClick.AddListener(LoadTab);
            // The problem titles fill the dropdown, in the table's order, as SelectTab reads its index.
            if (modeDropdown) { modeDropdown.ClearOptions(); modeDropdown.AddOptions(Tabs.Select(t => Utilities.TextRenderSystem.MultiLangText.Process(t.title)).ToList()); }
            modeDropdown?.onValueChanged.AddListener(SelectTab);
            // Rows cloned later by EnsureRows get their listeners as they are created, once
            // _started is set, so each row is wired only once.
            for (int i = 0; i < _rows.Count; i++) SetupRow(i);
            _started = true;
            ResetToFirst();
        }

        void OnEnable()
        {
            // The first enable comes before Start and skips this, since Start does the first load;
            // each later re-enable starts again from the first problem.
            if (_started) ResetToFirst();
        }

        void OnDisable()
        {
            _resSeq?.Kill();
            ClosePop();
        }

        void OnDestroy()
        {
            // Objects in _owned are owned by this component and are destroyed with it; entries
            // already destroyed are skipped.
            foreach (var o in _owned) if (o) Destroy(o);
            _owned.Clear();
        }

        void Update()
        {
            // _mode stays negative only until a tab is loaded, so nothing runs on the frames
            // before that.
            if (_mode < 0) return;
            // The device list is rebuilt and laid out before click handling and stage drawing read
            // it.
            StepSim();
            if (_stageReady)
            {
                HandleClick();
                ApplyStage();
            }
            UpdateGraph();
            // The run ends on the first frame its progress reaches 1, which then shows the result
            // panel.
            if (_playing && PlayP() >= 1f) FinishPlay();
        }

        #region Wiring

        /// <summary>
        /// Returns the first descendant, inactive ones included, whose trimmed name matches,
        /// leaving out this object itself; null if there is none.
        /// </summary>
        Transform FindDeep(string childName)
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t != transform && t.name.Trim() == childName) return t;
            return null;
        }

        T FindIn<T>(string childName) where T : Component
        {
            var t = FindDeep(childName);
            return t ? t.GetComponent<T>() : null;
        }

        /// <summary>
        /// Looks only at the direct children of the named object and returns the first one with the
        /// component, or the last one when last is true.
        /// </summary>
        T FindUnder<T>(string parentName, bool last = false) where T : Component
        {
            var parent = FindDeep(parentName);
            if (!parent) return null;
            T found = null;
            foreach (Transform c in parent)
            {
                var comp = c.GetComponent<T>();
                if (!comp) continue;
                found = comp;
                if (!last) break;
            }
            return found;
        }

        void AutoWire()
        {
            // A reference already set in the Inspector is kept, and a lookup by name only fills an
            // empty field.
            modeDropdown = modeDropdown ? modeDropdown : GetComponentInChildren<TMP_Dropdown>(true);
            playButton = playButton ? playButton : FindIn<Button>("PlayBtn");
            resetButton = resetButton ? resetButton : FindIn<Button>("ResetBtn");
            exampleLabel = exampleLabel ? exampleLabel : FindUnder<TextMeshProUGUI>("Math Show UI");
            panelInfoTxt = panelInfoTxt ? panelInfoTxt : FindUnder<TextMeshProUGUI>("Data View");
            eq1ExplanationTxt = eq1ExplanationTxt ? eq1ExplanationTxt : FindIn<TEXDraw>("Panel Info Text");
            eq1ResultTxt = eq1ResultTxt ? eq1ResultTxt : FindUnder<TEXDraw>("Result Background");
            resultPanel = resultPanel ? resultPanel : FindIn<Image>("ResultPanel");
            resultLabel = resultLabel ? resultLabel : FindUnder<TextMeshProUGUI>("ResultPanel", true);
            if (exampleLabel)
            {
                // Long word problems must never ellipsize or overflow.
                exampleLabel.textWrappingMode = TextWrappingModes.Normal;
                exampleLabel.enableAutoSizing = false;
                // The font sizes found here are kept as the base sizes that LoadTab passes to
                // FitOnce on every tab change.
                _questionSize = exampleLabel.fontSize;
            }
            if (panelInfoTxt)
            {
                _givenSize = panelInfoTxt.fontSize;
                panelInfoTxt.enableAutoSizing = false;
            }

            _rows.Clear();
            // Rows come from the first layout group that has at least one child with both a slider
            // and an input field, and that group becomes the row container.
            foreach (var vlg in GetComponentsInChildren<VerticalLayoutGroup>(true))
            {
                foreach (Transform child in vlg.transform)
                {
                    var row = MakeRow(child.gameObject);
                    if (row != null) _rows.Add(row);
                }
                if (_rows.Count != 0)
                {
                    _rowGroup = vlg;
                    break;
                }
            }
            BuildRowScroll();
        }

        /// <summary>
        /// A row needs a slider and an input field somewhere under it, or null is returned; among
        /// the direct children with text, the first becomes the label and the second the unit.
        /// </summary>
        static Row MakeRow(GameObject go)
        {
            var s = go.GetComponentInChildren<Slider>(true);
            var inp = go.GetComponentInChildren<TMP_InputField>(true);
            if (!s || !inp) return null;
            var r = new Row { root = go, slider = s, input = inp };
            foreach (Transform c in go.transform)
            {
                var tx = c.GetComponent<TextMeshProUGUI>();
                if (!tx) continue;
                if (!r.label) r.label = tx;
                else if (!r.unit) r.unit = tx;
            }
            return r;
        }

        // Keep at least as many rows as this tab has controls, by cloning the
        // last one next to it.
        void EnsureRows(int count)
        {
            // With no template row nothing can be cloned, so the tab keeps fewer rows than it has
            // controls.
            if (_rows.Count == 0) return;
            while (_rows.Count < count)
            {
                var tpl = _rows[_rows.Count - 1].root;
                var inst = Instantiate(tpl, tpl.transform.parent);
                inst.name = tpl.name + "_" + _rows.Count;
                var r = MakeRow(inst);
                // If the clone fails to form a row, the loop stops rather than cloning forever.
                if (r == null) break;
                _rows.Add(r);
                if (_started) SetupRow(_rows.Count - 1);
            }
        }

        static void SetButtonText(Button button, string text)
        {
            var t = button ? button.GetComponentInChildren<TMP_Text>(true) : null;
            if (t) t.text = text;
        }

        void ResetToFirst()
        {
            // Starts on the problem with id "114", or on the first problem if none has that id,
            // because FindIndex gives -1 and Max turns it into 0.
            int first = Math.Max(0, Array.FindIndex(Tabs, t => t.id == "114"));
            // The dropdown index is clamped to the options it has and set without firing
            // SelectTab, which is called directly below.
            if (modeDropdown) modeDropdown.SetValueWithoutNotify(Mathf.Min(first, Mathf.Max(0, modeDropdown.options.Count - 1)));
            // Setting _mode to -1 gets past SelectTab's same-index check, so the tab always
            // reloads even if it was already showing.
            _mode = -1;
            SelectTab(first);
        }

        void SelectTab(int index)
        {
            index = Mathf.Clamp(index, 0, Tabs.Length - 1);
            // Choosing the tab that is already showing does nothing, so its edited values are
            // kept.
            if (_mode == index) return;
            _mode = index;
            LoadTab();
        }

        #endregion

        void LoadTab()
        {
            _cur = Tabs[Mathf.Clamp(_mode, 0, Tabs.Length - 1)];
            _v.Clear();
            // Values are copied from the tab's defaults, so edits never change the table itself.
            foreach (var kv in _cur.def) _v[kv.Key] = kv.Value;
            _ser = true;
            _led = false;
            _fuseOk = true;
            _playing = false;
            ClosePop();
            HideResultInstant();
            ResetLabelExtents();
            ApplyRows();
            Refresh();
            FitOnce(exampleLabel, _questionSize);
            FitOnce(panelInfoTxt, _givenSize);
        }

        /// <summary>
        /// Any edit stops a running play and hides the result before the formulas are solved again.
        /// </summary>
        void Changed()
        {
            _playing = false;
            HideResultInstant();
            Solve();
            // A blown fuse in the current problem comes back on only once the total current of the
            // switched-on devices is within the limit again.
            if (_cur.mode == "cur" && _itot <= Val("F")) _fuseOk = true;
            Refresh();
        }

        /// <summary>
        /// A key that is missing reads as 0.
        /// </summary>
        double Val(string k) => _v.TryGetValue(k, out var v) ? v : 0d;

        /// <summary>
        /// Gives the smaller wattage used for a bulb when _led is set, never below 2; 60 W gives
        /// Round(9) = 9 and 10 W gives 2.
        /// </summary>
        static int LedW(double p) => Math.Max(2, (int)Math.Round(p * 0.15));

        /// <summary>
        /// Picks the controls for the current problem type; the order matters, because control i is
        /// shown in row i.
        /// </summary>
        void BuildCtrls()
        {
            _ctrls.Clear();
            switch (_cur.mode)
            {
                case "series":
                    Add("P", "প্রতিটি বাল্বের রেটিং", 15f, 200f, 5f, "W");
                    Add("V", "উৎসের বিভব", 110f, 240f, 10f, "V");
                    Add("N", "বাল্বের সংখ্যা", 2f, 4f, 1f, "টি");
                    return;
                case "res":
                    Add("P", "বাতির ক্ষমতা (রেটিং)", 5f, 200f, 5f, "W");
                    Add("V", _cur.id == "114" ? "বিভবান্তর" : "সরবরাহ লাইনের বিভব", 110f, 240f, 10f, "V");
                    return;
                case "cur":
                    Add("fan", "ফ্যানের ক্ষমতা", 25f, 150f, 5f, "W");
                    Add("bulb", "বাল্বের ক্ষমতা", 5f, 200f, 5f, "W");
                    Add("fridge", "ফ্রিজের ক্ষমতা", 100f, 800f, 50f, "W");
                    Add("iron", "ইস্ত্রির ক্ষমতা", 500f, 2000f, 100f, "W");
                    Add("F", "ফিউজের সীমা", 1f, 15f, 1f, "A");
                    Add("V", "লাইনের বিভব", 110f, 240f, 10f, "V");
                    return;
            }

            // Problem "117" has no fan controls, and "single" problems show total hours and leave
            // out the days-per-month control.
            if (_cur.id != "117")
            {
                Add("fN", "ফ্যানের সংখ্যা", 0f, 8f, 1f, "টি");
                Add("fP", "প্রতিটি ফ্যানের ক্ষমতা", 20f, 150f, 5f, "W");
                Add("fH", _cur.single ? "ফ্যান চলে (মোট)" : "ফ্যান চলে প্রতিদিন", 0f, 24f, 1f, "ঘণ্টা");
            }
            Add("bN", "বাতির সংখ্যা", 0f, 10f, 1f, "টি");
            Add("bP", "প্রতিটি বাতির ক্ষমতা", 3f, 200f, 1f, "W");
            Add("bH", _cur.single ? "বাতি জ্বলে (মোট)" : "বাতি জ্বলে প্রতিদিন", 0f, 24f, 1f, "ঘণ্টা");
            if (!_cur.single) Add("D", "মাসে কত দিন", 1f, 31f, 1f, "দিন");
            Add("rate", "প্রতি ইউনিটের দাম", 1f, 20f, 0.5f, "টাকা");

            void Add(string key, string label, float min, float max, float step, string unit) =>
                _ctrls.Add(new Ctrl { key = key, label = label, min = min, max = max, step = step, unit = unit });
        }

        void ApplyRows()
        {
            BuildCtrls();
            // The same index links controls and rows: extra rows are hidden and, if the template
            // allows, missing ones are cloned.
            EnsureRows(_ctrls.Count);
            for (int i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                bool active = i < _ctrls.Count;
                if (row.root.activeSelf != active) row.root.SetActive(active);
                if (!active) continue;
                var c = _ctrls[i];
                if (row.label) row.label.text = Utilities.TextRenderSystem.MultiLangText.Process(c.label + " [" + c.unit + "]");
                if (row.unit && row.unit.gameObject.activeSelf) row.unit.gameObject.SetActive(false);
                // Whole-number mode stays off because the slider listener snaps values to each
                // control's step.
                row.slider.wholeNumbers = false;
                // The value is read before min and max are changed, since a clamped range fires
                // the slider listener, which writes the clamped value into _v.
                double keep = Val(c.key);
                row.slider.minValue = c.min;
                row.slider.maxValue = c.max;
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
            // The closure keeps the row index, and the guard skips events from rows that are
            // hidden on the current tab.
            row.slider.onValueChanged.AddListener(raw =>
            {
                if (index >= _ctrls.Count) return;
                var c = _ctrls[index];
                // Snaps to the control's step, with raw 37.3 and step 5 giving Round(7.46) * 5 =
                // 35; rounding to six decimals removes float leftovers such as 0.49999 on half
                // steps.
                double v = c.step > 0f ? Math.Round(raw / c.step) * c.step : raw;
                v = Math.Round(v, 6);
                row.slider.SetValueWithoutNotify((float)v);
                SetInput(row.input, v);
                OnValueEdited(c.key, v);
            });
            row.input.onValueChanged.AddListener(text =>
            {
                if (index >= _ctrls.Count) return;
                // Text that cannot be parsed as an invariant number, such as a half-typed value,
                // is ignored, and the last good value stays.
                if (!double.TryParse(text, NumberStyles.Float, Inv, out var v)) return;
                var c = _ctrls[index];
                // A typed value is clamped to the control's range but not written back into the
                // field while typing; onEndEdit then shows the stored value.
                v = Math.Max(c.min, Math.Min(c.max, v));
                row.slider.SetValueWithoutNotify((float)v);
                OnValueEdited(c.key, v);
            });
            row.input.onEndEdit.AddListener(_ =>
            {
                if (index < _ctrls.Count) SetInput(row.input, Val(_ctrls[index].key));
            });
        }

        void OnValueEdited(string key, double v)
        {
            _v[key] = v;
            Changed();
            // The popup field for the selected key is updated only when it has no focus, so what
            // the user is typing there is not overwritten.
            if (_sel == key && _popInput && !_popInput.isFocused) SetInput(_popInput, v);
        }

        /// <summary>
        /// Solves the current problem's values into fields that StepSim, PhaseText and the refresh
        /// read; every branch divides by V or P, which the slider ranges keep above zero.
        /// </summary>
        void Solve()
        {
            switch (_cur.mode)
            {
                case "series":
                {
                    double n = Val("N");
                    // Series: with V = 220, P = 100 and N = 2, each bulb has 484 Ω, the chain 968
                    // Ω, current 0.227 A, and each bulb uses 0.227² × 484 ≈ 25 W; in parallel the
                    // line current is 2 × 100 / 220 ≈ 0.91 A.
                    _rb = Val("V") * Val("V") / Val("P");
                    double total = n * _rb;
                    _is = Val("V") / total;
                    _ps = _is * _is * _rb;
                    _ip = n * Val("P") / Val("V");
                    return;
                }
                case "res":
                    _r = Val("V") * Val("V") / Val("P");
                    _ires = Val("P") / Val("V");
                    _rf = Val("V") * Val("V") / _cur.fanP;
                    _ptot = _cur.fanN * _cur.fanP + _cur.bulbN * Val("P");
                    // The cold filament resistance is taken as a twelfth of the hot value, which
                    // gives the current spike at switch-on.
                    _rcold = _r / 12d;
                    return;
                case "cur":
                    _if = Val("fan") / Val("V");
                    _itot = 0d;
                    foreach (var key in DevKeys)
                        if (Val("on_" + key) > 0d) _itot += Val(key) / Val("V");
                    return;
            }

            // Energy in kWh is power times hours divided by 1000; 4 fans of 60 W for 8 hours a day
            // over 30 days give 4 × 60 × 240 / 1000 = 57.6.
            _bPeff = _led ? LedW(Val("bP")) : Val("bP");
            double days = _cur.single ? 1d : Val("D");
            _fT = Val("fH") * days;
            _bT = Val("bH") * days;
            _w1 = Val("fN") * Val("fP") * _fT / 1000d;
            _w2 = Val("bN") * _bPeff * _bT / 1000d;
            _w = _w1 + _w2;
            // The bulb energy at rated wattage is kept next to the energy with the _led wattage,
            // so both can be used.
            _w2o = Val("bN") * Val("bP") * _bT / 1000d;
        }

        /// <summary>
        /// Smoothstep, clamped to 0 and 1 outside the range, so the warm-up eases in and out.
        /// </summary>
        static float Smooth(float x)
        {
            if (x <= 0f) return 0f;
            if (x >= 1f) return 1f;
            return x * x * (3f - 2f * x);
        }

        float PlayP()
        {
            // When no run is in progress the scene shows its finished state at progress 1.
            if (!_playing) return 1f;
            // The duration has a floor of 0.1 seconds, so a tab with zero duration ends on the
            // next frame without dividing by zero.
            return Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(_cur.dur, 0.1f));
        }

        float TotalHours()
        {
            // A monthly problem covers D whole days; a single problem lasts as long as its
            // longer-running device, and at least one hour.
            if (!_cur.single) return (float)Val("D") * 24f;
            return (float)Math.Max(Math.Max(Val("bH"), Val("fH")), 1d);
        }

        /// <summary>
        /// Length of the overlap of the ranges [a,b] and [c,d], or 0 when they do not meet.
        /// </summary>
        static double Overlap(double a, double b, double c, double d) => Math.Max(0d, Math.Min(b, d) - Math.Max(a, c));

        /// <summary>
        /// Hours a device running h hours a day from hour start has run after t hours; start 18, h
        /// = 8, t = 3 runs past midnight into hours 0 to 2, so it gives 2.
        /// </summary>
        static double OnHours(double start, double h, double t)
        {
            if (h <= 0d || t <= 0d) return 0d;
            double days = Math.Floor(t / 24d);
            double rest = t - days * 24d;
            double on = days * h;
            double end = start + h;
            on += Overlap(0d, rest, start, Math.Min(end, 24d));
            if (end > 24d) on += Overlap(0d, rest, 0d, end - 24d);
            return on;
        }

        /// <summary>
        /// Whether the daily window holds this hour, wrapping past midnight; start 18, h = 8 is on
        /// at hour 1 because the end, 26, wraps to 2.
        /// </summary>
        static bool IsOn(double start, double h, double hour)
        {
            if (h <= 0d) return false;
            if (h >= 24d) return true;
            double end = start + h;
            return hour >= start && hour < Math.Min(end, 24d) || end > 24d && hour < end - 24d;
        }

        void EnergyAt(double t, out double f, out double b)
        {
            if (_cur.single)
            {
                // In single problems devices run from time zero until their hour count; in monthly
                // problems fans start at hour 6 and bulbs at hour 18 each day.
                f = Val("fN") * Val("fP") * Math.Min(t, Val("fH")) / 1000d;
                b = Val("bN") * _bPeff * Math.Min(t, Val("bH")) / 1000d;
                return;
            }
            f = Val("fN") * Val("fP") * OnHours(6d, Val("fH"), t) / 1000d;
            b = Val("bN") * _bPeff * OnHours(18d, Val("bH"), t) / 1000d;
        }

        Dev NewDev(string kind)
        {
            var d = new Dev { kind = kind };
            // Each device is added to the shared list that StepSim clears at the start of every
            // frame.
            _sim.devs.Add(d);
            return d;
        }

        /// <summary>
        /// Rebuilds the device list and circuit readings from scratch each frame, using the values
        /// Solve has already worked out.
        /// </summary>
        void StepSim()
        {
            var s = _sim;
            s.devs.Clear();
            s.p = PlayP();
            s.warm = 1f;
            s.hour = 20f;
            double v = Val("V");
            switch (_cur.mode)
            {
                case "series":
                {
                    // During a run the bulbs stay dark for the first tenth of the run and reach
                    // full glow at 0.6; the line current reads zero until warm-up begins.
                    s.warm = _playing ? Smooth((s.p - 0.1f) / 0.5f) : 1f;
                    int n = (int)Val("N");
                    double p = _ser ? _ps : Val("P");
                    for (int i = 0; i < n; i++)
                    {
                        var d = NewDev("bulb");
                        d.on = true;
                        d.glow = Mathf.Clamp01((float)(p / 100d)) * s.warm;
                        d.P = p;
                        d.I = _ser ? _is : Val("P") / v;
                        d.V = _ser ? v / n : v;
                    }
                    s.I = (_ser ? _is : _ip) * (s.warm > 0f ? 1 : 0);
                    break;
                }
                case "res":
                {
                    s.warm = _playing ? Smooth((s.p - 0.08f) / 0.7f) : 1f;
                    // Resistance rises from cold to hot as the bulb warms; for 220 V and 100 W it
                    // goes from about 40 Ω to 484 Ω, so the current falls from about 5.5 A to 0.45
                    // A.
                    s.Rnow = _rcold + (_r - _rcold) * s.warm;
                    s.Inow = v / s.Rnow;
                    for (int i = 0; i < _cur.fanN; i++)
                    {
                        var d = NewDev("fan");
                        d.on = true;
                        d.P = _cur.fanP;
                        d.I = _cur.fanP / v;
                    }
                    for (int i = 0; i < _cur.bulbN; i++)
                    {
                        var d = NewDev("bulb");
                        d.on = true;
                        d.glow = Mathf.Clamp01((float)(Val("P") / 100d)) * s.warm;
                        d.P = Val("P");
                        d.I = s.Inow;
                    }
                    s.hour = 21f;
                    break;
                }
                case "cur":
                {
                    // A run switches a device on every fifth of its progress, and the device at
                    // index 3 waits until past 0.6; devices not marked on stay off.
                    int stage = Mathf.FloorToInt(s.p / 0.2f);
                    double total = 0d;
                    var on = new bool[4];
                    for (int i = 0; i < 4; i++)
                    {
                        bool isOn = Val("on_" + DevKeys[i]) > 0d;
                        if (_playing) isOn = isOn && i < stage + 1 && (i < 3 || s.p > 0.6f);
                        on[i] = isOn;
                        if (isOn) total += Val(DevKeys[i]) / v;
                    }
                    // The fuse blows once, the moment the total goes over its limit, and then the
                    // current and every device stay off until an edit or a new run.
                    if (total > Val("F") && _fuseOk)
                    {
                        _fuseOk = false;
                        Refresh();
                    }
                    s.I = _fuseOk ? total : 0d;
                    for (int i = 0; i < 4; i++)
                    {
                        var d = NewDev(DevKeys[i]);
                        d.key = DevKeys[i];
                        d.name = DevNames[i];
                        d.on = on[i] && _fuseOk;
                        d.glow = DevKeys[i] == "bulb" ? Mathf.Clamp01((float)(Val("bulb") / 100d)) : 0f;
                        d.P = Val(DevKeys[i]);
                        d.I = d.on ? d.P / v : 0d;
                    }
                    s.hour = 20f;
                    break;
                }
                default:
                {
                    float hours = TotalHours();
                    // When idle, a single problem shows its end time and a monthly one shows four
                    // hours before the end; 30 days gives t = 716, hour 20 of day 30.
                    float t = _playing ? s.p * hours : _cur.single ? hours : hours - 4f;
                    s.t = t;
                    s.hour = _cur.single ? (BulbStart + t) % 24f : t % 24f;
                    s.day = Mathf.FloorToInt(t / 24f) + 1;
                    if (_playing) EnergyAt(t, out s.Ef, out s.Eb);
                    else
                    {
                        s.Ef = _w1;
                        s.Eb = _w2;
                    }
                    bool fanOn = _cur.single ? !_playing || t < Val("fH") : IsOn(6d, Val("fH"), s.hour);
                    bool bulbOn = _cur.single ? !_playing || t < Val("bH") : IsOn(18d, Val("bH"), s.hour);
                    bool idle = !_playing;
                    for (int i = 0; i < (int)Val("fN"); i++)
                    {
                        var d = NewDev("fan");
                        d.on = idle | fanOn;
                        d.P = Val("fP");
                        // These currents use a fixed 220 V, not the V value.
                        d.I = d.P / 220d;
                    }
                    for (int i = 0; i < (int)Val("bN"); i++)
                    {
                        var d = NewDev("bulb");
                        d.on = idle | bulbOn;
                        d.glow = Mathf.Clamp01((float)(Val("bP") / 100d));
                        d.P = _bPeff;
                        d.I = _bPeff / 220d;
                        d.led = _led;
                    }
                    // The shown current adds up only the devices that are on, each with its own
                    // current.
                    s.I = s.devs.Where(d => d.on).Sum(d => d.I);
                    break;
                }
            }
            Layout();
        }

        /// <summary>
        /// Places item k of n evenly from a to b, and a lone item in the middle.
        /// </summary>
        static float Spread(int k, int n, float a, float b)
        {
            if (n > 1) return Mathf.Lerp(a, b, (float)k / (n - 1));
            return (a + b) / 2f;
        }

        void Layout()
        {
            var fans = _sim.devs.Where(d => d.kind == "fan").ToList();
            var bulbs = _sim.devs.Where(d => d.kind == "bulb").ToList();
            // Series bulbs sit in one row; the other problems use fixed spots or grids, and fridge
            // and iron get fixed positions.
            if (_cur.mode == "series")
            {
                for (int i = 0; i < bulbs.Count; i++)
                {
                    bulbs[i].x = Spread(i, bulbs.Count, -2.2f, 2.6f);
                    bulbs[i].y = 2.2f;
                    bulbs[i].z = -0.6f;
                }
                return;
            }
            if (_cur.mode == "cur")
            {
                foreach (var f in fans)
                {
                    f.x = 0.9f;
                    f.y = 3.05f;
                    f.z = 0.7f;
                }
                foreach (var b in bulbs)
                {
                    b.x = -2.3f;
                    b.y = 2.55f;
                    b.z = -2f;
                }
            }
            else
            {
                Grid(fans, -3.9f, 4.1f, new[] { 0.9f, -0.9f }, 3.05f, 4);
                Grid(bulbs, -4f, 4.2f, new[] { -2.45f, 2.35f }, 2.55f, 5);
            }
            foreach (var d in _sim.devs)
            {
                if (d.kind == "fridge")
                {
                    d.x = 3.9f;
                    d.y = 0f;
                    d.z = -1.9f;
                }
                if (d.kind == "iron")
                {
                    d.x = 2.2f;
                    d.y = 0.8f;
                    d.z = 1.4f;
                }
            }
        }

        /// <summary>
        /// Splits the list into at most zs.Length rows of about perRow items and centres each item
        /// in its cell; 7 bulbs with perRow 5 give rows of 4 and 3.
        /// </summary>
        static void Grid(List<Dev> list, float x0, float x1, float[] zs, float y, int perRow)
        {
            if (list.Count == 0) return;
            int rows = Mathf.Clamp(Mathf.CeilToInt((float)list.Count / perRow), 1, zs.Length);
            int per = Mathf.CeilToInt((float)list.Count / rows);
            for (int i = 0; i < list.Count; i++)
            {
                int r = Mathf.Min(i / per, rows - 1);
                int col = i - r * per;
                int inRow = Mathf.Min(per, list.Count - r * per);
                list[i].x = x0 + (x1 - x0) * (col + 0.5f) / inRow;
                list[i].y = y;
                list[i].z = zs[r];
            }
        }

        void StartPlay()
        {
            _playing = true;
            _playStart = Time.time;
            // Each run starts with the fuse whole and the popup and result hidden.
            _fuseOk = true;
            ClosePop();
            HideResultInstant();
            Refresh();
        }

        void FinishPlay()
        {
            _playing = false;
            Refresh();
            // The result panel is filled before PopResult shows it.
            ResultPanelText.Show(resultPanel, resultLabel, AnswerTitle(), AnswerValue());
            PopResult();
        }

        string PhaseText(float p)
        {
            switch (_cur.mode)
            {
                case "series":
                    if (p < 0.15f) return "সুইচ অন";
                    if (p < 0.7f) return "ফিলামেন্ট গরম হচ্ছে";
                    if (!_ser) return "সমান্তরালে প্রতিটি বাল্ব পায় পুরো বিভব";
                    return "শ্রেণিতে প্রতিটি বাল্ব পায় " + N(Val("V") / Val("N"), 4) + " V, তাই আলো কম";
                case "res":
                    if (p < 0.12f) return "সুইচ অন: ঠান্ডা ফিলামেন্ট, রোধ কম, তাই বড় প্রবাহ!";
                    if (p < 0.8f) return "ফিলামেন্ট গরম হচ্ছে, রোধ বাড়ছে, প্রবাহ কমছে";
                    return "জ্বলন্ত অবস্থা: R = V²/P";
                case "cur":
                    if (p < 0.2f) return "ফ্যান চালু";
                    if (p < 0.4f) return "বাল্ব চালু: মোট প্রবাহ বাড়ল";
                    if (p < 0.6f) return "ফ্রিজ চালু";
                    if (p < 0.8f) return "ইস্ত্রি চালু করলে কী হয়?";
                    return "মোট প্রবাহ বনাম ফিউজের সীমা";
                default:
                    if (_cur.single) return "সময়: " + N(_sim.t, 4) + " ঘণ্টা";
                    // The day shown never goes beyond the month's day count.
                    return "দিন " + Bn(Math.Min((int)Val("D"), _sim.day).ToString(Inv)) + ", মিটার ঘুরছে";
            }
        }
    }
}
