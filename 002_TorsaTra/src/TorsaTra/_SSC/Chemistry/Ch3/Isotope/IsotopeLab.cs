/*
 * Drives the average relative atomic mass part of the isotope scene. BuildAverage lays out the 3D
 * pieces: a 100-dot tray, a number line with a pool of ticks, two isotope markers and a pointer.
 * BuildAverageControls and BuildAverageInfo build the UI panels. SetMixEl, SetPct, SetX, SetCustom
 * and ResetAverage change the shared state (_ai, _mixMode, the percent and mass values), then call
 * RenderAverage. RenderAverage recomputes the weighted mean, recolours the dots, rewrites every
 * text and hands positions to LayoutLine. UpdateAverage runs per frame, easing the pointer toward
 * the goal LayoutLine set and fading dot pulses.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    // গড় আপেক্ষিক পারমাণবিক ভর আর আইসোটোপ দেখানোর খেলা
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class IsotopeLab : MonoBehaviour
    {
        [Header("Part")]
        [Tooltip("0 আইসোটোপ, 1 আপেক্ষিক পারমাণবিক ভর, 2 গড় আপেক্ষিক ভর, 3 আপেক্ষিক আণবিক ভর")]
        [Range(0, 3)]
        public int part;
        // সুতোমের বাংলা SDF ফন্ট, বাইরের প্রজেক্টের অ্যাসেট, তাই Inspector থেকে দেওয়া যায়
        [SerializeField] TMP_FontAsset banglaFont;
        // এখন যে স্টোরি বানোনো আছে তার সংস্করণ
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 5;
        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch3/isotop/Generated";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        /// <summary>
        /// In the shown code _fresh gates first-time placement and sizing of scene and UI objects,
        /// and _fresh || _upgrade also re-places the model root and tray; otherwise existing
        /// transforms are left as they are.
        /// </summary>
        bool _fresh, _upgrade, _sceneChanged;
        /// <summary>
        /// NonSerialized keeps this flag out of Unity serialization, so it is not saved with the
        /// scene and does not survive a domain reload.
        /// </summary>
        [NonSerialized] bool _built;
        Camera _cam;
        Transform _stage, _view, _sky;
        int _tab, _layer;
        bool _paused;
        float _flashT;
        int _fitFrames;
        Vector2 _lastScreen, _downPos;
        bool _down;
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;
        Ch3Guide _guide;

        // গড় ব্যাখ্যার তথ্য
        Transform _avgRoot, _avgPtr, _mkA, _mkB;
        TextMeshPro _ptrLabel, _mkALabel, _mkBLabel;
        /// <summary>
        /// DotGap spaces the 10 by 10 dot grid; the number line sits at y = LineY, and its ticks
        /// and markers span x from -LineHalf to +LineHalf, i.e. -4.4 to 4.4.
        /// </summary>
        const float DotGap = 0.55f, LineY = -4.4f, LineHalf = 4.4f;
        /// <summary>
        /// Number of tick lines and labels created once in BuildAverage; LayoutLine fills as many
        /// as the range needs and hides the rest.
        /// </summary>
        const int TickPool = 16;
        /// <summary>
        /// _ptrX is where the pointer is drawn now and _ptrGoal is where LayoutLine wants it;
        /// UpdateAverage moves the first toward the second.
        /// </summary>
        float _ptrX, _ptrGoal;
        /// <summary>
        /// Index into IsotopeContent.Mixes, kept in range by SetMixEl's clamp.
        /// </summary>
        int _ai;
        /// <summary>
        /// SetMixEl, SetPct and SetCustom set mode 0 and SetX sets mode 1; in mode 1 RenderAverage
        /// ignores the chosen mix and uses masses 63 and 65.
        /// </summary>
        int _mixMode;  // 0 ভরসংখ্যা আর শতকরা হার, 1 গড় আর হারের থেকে শতকরা x বার করা
        bool _solShown;
        Slider _pctSlider, _xSlider;
        Stepper _cpStep, _cqStep;
        GameObject _customCtrl;
        GameObject _solGo;
        Pill _solBtn;
        TextMeshProUGUI _cntA, _cntB, _avgVal, _xVal, _s1, _s2, _s3, _avgRes, _gCalc, _gMsg;
        /// <summary>
        /// Symbol shown for the current mix: "Cu" while the reverse copper mode is on, otherwise
        /// the symbol of the selected entry.
        /// </summary>
        string MixSym => _mixMode == 1 ? "Cu" : IsotopeContent.Mixes[_ai].sym;

        // দাঁড়িপাল্লার খেলা
        int _wts;
        int _guess;        // ছাত্রের অনুমান
        bool _guessed, _balanced;
        float _ang, _tAng; // দাঁড়ির ঝোঁক এখন আর নিশানা
        Transform _balRoot, _beam, _hangL, _hangR, _needle, _atomBall;
        MeshRenderer _atomBody, _pivotR;
        TextMeshPro _atomSym, _labL, _labR;
        Stepper _gStep;
        Pill _gSubmit, _gSkip, _gHintBtn, _g5m, _g5p;
        GameObject _predictCard, _calcRow;   // অনুমান করতে বলা আর গুণ করে দেখানোর অংশ
        TextMeshProUGUI _balMsg, _gHint, _calcLeft, _calcTop, _calcBottom, _calcRight;
        const int MaxWeights = 60;
        const float BeamHalf = 3.2f, PivotY = 2.1f, HangDrop = 2.3f;

        // নিজের হাতে আণবিক ভর হিসেব করার খেলা
        TextMeshProUGUI _formula, _mCalc, _mRes, _mReal, _cTarget, _cStat, _cClue, _cScore, _mAtom, _mW, _mState;
        Image _chalStroke;
        GameObject _chalCard, _clueGo, _barGo;
        Transform _molRoot, _molGroup;
        float _molYaw;
        TextMeshPro _molLabel, _molMore;
        int _ci, _cWin;
        bool _cDone;
        bool _molFloat;
        const int AtomPool = 48, BondPool = 96;

        Transform _isoRoot, _single, _nucG, _cmpRoot;
        TextMeshPro _isoSym;
        Material _pMat, _nMat, _xMat;
        GameObject _singleCtrl, _cmpCtrl, _isoCard, _cmpCard, _natTitle;
        Notation _nota;
        const int ProtonPool = 17, NeutronPool = 24, CmpPool = 37;
        const float NR = 0.34f;
        TextMeshProUGUI _isoName, _isoSub, _isoStatus, _isoUse, _isoMsg, _cmpTxt;
        TextMeshProUGUI _rP, _rN, _rA, _rE;
        Fact _fZ, _fA, _fN;
        float _eRot;
        int _n;
        Stepper _nStep, _pStep;

        RectTransform _uiRoot, _mid;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;

        const string StageName = "Isotope Stage", UiName = "Isotope UI", SkyName = "Isotope Sky";

        /// <summary>
        /// Empties the parallel dot lists (_dots, _dotPulse, _dotIsA), the tick lists and the mix
        /// pills, so a rebuild starts from empty lists instead of appending to old ones; the three
        /// dot lists must stay the same length because they are indexed together.
        /// </summary>
        void ClearAverageRefs()
        {
            _dots.Clear(); _dotPulse.Clear(); _dotIsA.Clear();
            _ticks.Clear(); _tickLabels.Clear();
            _mixPills.Clear();
        }

        /// <summary>
        /// Maps dot index to a 10 by 10 grid centred on x = 0: column i % 10, row i / 10 going
        /// downward. For example i = 0 gives (-2.475, 2.75) and i = 99 gives (2.475, -2.2).
        /// </summary>
        static Vector3 DotPos(int i) => new(((i % 10) - 4.5f) * DotGap, 2.75f - (i / 10) * DotGap, 0);

        /// <summary>
        /// Root, tray, dots, tick pool, markers and pointer are all made here. Start positions and
        /// scales are written only on a fresh build (plus root and tray on upgrade), so later runs
        /// keep the existing layout.
        /// </summary>
        void BuildAverage()
        {
            _avgRoot = Node("Average Model", _view, true).transform;
            if (_fresh || _upgrade) _avgRoot.localPosition = new Vector3(0f, 1.3f, 0f);

            var tray = MeshObj(_avgRoot, "Glass Tray", BoxMesh,
                Glass("tray", Hex("7fa6ff", 0.1f), 0.95f, Hex("4dabf7", 1f) * 0.04f),
                new Vector3(6.1f, 6.1f, 0.7f), keep: true);
            if (_fresh || _upgrade)
            {
                tray.transform.localScale = new Vector3(6.1f, 6.1f, 0.7f);
                tray.transform.localPosition = new Vector3(0f, 0.275f, 0.25f);
            }

            var atoms = Node("Atoms", _avgRoot, true).transform;
            // Exactly 100 dots, one per percent, so a percentage can be shown by colouring that
            // many dots; every dot starts as isotope A with no pulse.
            for (int i = 0; i < 100; i++)
            {
                var b = Electron(atoms, "Atom " + (i + 1).ToString("000"), 0.24f, CIsoA, keep: true);
                if (_fresh) { b.root.localPosition = DotPos(i); b.glow.localScale = Vector3.one * 0.85f; }
                _dots.Add(b); _dotPulse.Add(0f); _dotIsA.Add(true);
            }

            // The line runs from x = -4.7 to 4.7, 0.30 past the outermost tick on each side, at
            // the same height as the ticks.
            var line = Line(_avgRoot, "Number Line", new Color(0.79f, 0.84f, 1f, 0.75f), 0.05f, keep: true);
            line.positionCount = 2;
            line.SetPosition(0, new Vector3(-LineHalf - 0.30f, LineY, 0));
            line.SetPosition(1, new Vector3(LineHalf + 0.30f, LineY, 0));

            var ticks = Node("Ticks", _avgRoot, true).transform;
            // Ticks get two points now, but their positions and labels are only set by LayoutLine.
            for (int i = 0; i < TickPool; i++)
            {
                var l = Line(ticks, "Tick " + (i + 1), new Color(0.79f, 0.84f, 1f, 0.6f), 0.035f, keep: true);
                l.positionCount = 2;
                _ticks.Add(l);
                _tickLabels.Add(Label(ticks, "", Hex("a7b4d6", 1f), 3.4f, "Tick Label " + (i + 1), keep: true));
            }

            _mkA = Ball(_avgRoot, "Marker A", 0.2f,
                () => Lit("marker_a", CIsoA, 0.9f, 0.1f, CIsoA * 0.6f), keep: true).transform;
            _mkB = Ball(_avgRoot, "Marker B", 0.2f,
                () => Lit("marker_b", CIsoB, 0.9f, 0.1f, CIsoB * 0.6f), keep: true).transform;
            _mkALabel = Label(_avgRoot, "", Hex("8cc8ff", 1f), 3.8f, "Marker A Label", keep: true);
            _mkBLabel = Label(_avgRoot, "", Hex("ffc078", 1f), 3.8f, "Marker B Label", keep: true);

            _avgPtr = Node("Average Pointer", _avgRoot, true).transform;
            var head = MeshObj(_avgPtr, "Cone", ConeMesh,
                Lit("avg_pointer", CAccent, 0.85f, 0.1f, CAccent * 0.6f),
                new Vector3(0.42f, 0.55f, 0.42f), keep: true);
            // Turning the cone 180 degrees about x points its tip down at the number line, and it
            // sits 0.75 above the pointer root.
            if (_fresh)
            {
                head.transform.localRotation = Quaternion.Euler(180f, 0, 0);
                head.transform.localPosition = new Vector3(0f, 0.75f, 0f);
            }
            var glow = Glow(_avgPtr, Fade(CAccent, 0.5f), 1.4f, "Glow", keep: true);
            glow.localPosition = new Vector3(0f, 0.5f, 0f);
            _ptrLabel = Label(_avgPtr, "", Hex("f8a5c8", 1f), 4.4f, "Label", keep: true);
            if (_fresh) _ptrLabel.transform.localPosition = new Vector3(0f, 1.25f, 0f);
        }

        /// <summary>
        /// Clamps the index and returns to forward mode. A real element loads its stored default
        /// percent (m) and moves the slider to it; the "X" entry keeps the current percent and
        /// instead shows the custom mass steppers.
        /// </summary>
        void SetMixEl(int i)
        {
            _ai = Mathf.Clamp(i, 0, IsotopeContent.Mixes.Length - 1);
            _mixMode = 0;
            if (IsotopeContent.Mixes[_ai].sym != "X")
            {
                _pct = IsotopeContent.Mixes[_ai].m;
                // SetValueWithoutNotify moves the slider without firing onValueChanged, so SetPct
                // is not called back in a loop.
                if (_pctSlider) _pctSlider.SetValueWithoutNotify(_pct);
            }
            if (_customCtrl) _customCtrl.SetActive(IsotopeContent.Mixes[_ai].sym == "X");
            RenderAverage();
        }

        /// <summary>
        /// Clamps to 0..100 and switches back to forward mode, so moving the percent slider leaves
        /// the copper reverse view.
        /// </summary>
        void SetPct(int v)
        {
            _pct = Mathf.Clamp(v, 0, 100);
            _mixMode = 0;
            if (_pctSlider) _pctSlider.SetValueWithoutNotify(_pct);
            RenderAverage();
        }

        /// <summary>
        /// The match test runs before and after the change, so the flash appears only when x moves
        /// onto the answer, not on every call while it stays there. With integers only x = 75
        /// matches: (75 × 63 + 25 × 65) / 100 = 63.5.
        /// </summary>
        void SetX(int v)
        {
            bool eq0 = Mathf.Abs((_x * 63 + (100 - _x) * 65) / 100f - 63.5f) < 0.001f;
            _x = Mathf.Clamp(v, 0, 100);
            _mixMode = 1;
            if (_xSlider) _xSlider.SetValueWithoutNotify(_x);
            RenderAverage();
            bool eq = Mathf.Abs((_x * 63 + (100 - _x) * 65) / 100f - 63.5f) < 0.001f;
            // The flash is limited to play mode, so edit-mode calls only re-render.
            if (eq && !eq0 && Application.isPlaying)
                ShowFlash("মিলে গেছে!", "⁶³Cu = " + IsotopeContent.Bn(_x) + "%, ⁶⁵Cu = " + IsotopeContent.Bn(100 - _x) + "%", 2.8f);
        }

        /// <summary>
        /// Steps the custom masses by the given deltas, keeping each in 1..300, and shows the
        /// result in forward mode.
        /// </summary>
        void SetCustom(int dp, int dq)
        {
            _cp = Mathf.Clamp(_cp + dp, 1, 300);
            _cq = Mathf.Clamp(_cq + dq, 1, 300);
            _mixMode = 0;
            RenderAverage();
        }

        /// <summary>
        /// Picks the masses p, q and the percent of the first isotope by mode, then computes avg =
        /// (p × pct + q × (100 − pct)) / 100. For example p = 35, q = 37, pct = 75 gives (2625 +
        /// 925) / 100 = 35.50.
        /// </summary>
        void RenderAverage()
        {
            var mx = IsotopeContent.Mixes[_ai];

            int p, q, pct;
            string sym;
            if (_mixMode == 1)
            {
                p = 63; q = 65; pct = _x; sym = "Cu";
            }
            else if (mx.sym == "X")
            {
                p = _cp; q = _cq; pct = _pct; sym = "X";
            }
            else
            {
                p = mx.p; q = mx.q; pct = _pct; sym = mx.sym;
            }

            _p = p; _q = q;
            int pctB = 100 - pct;
            double avg = (p * pct + q * pctB) / 100.0;

            // তাপ্পি সবসময় থাকলেও একটাই সক্রিয় থাকে, অন্যগুলোর রঙ মুছে যায়
            for (int i = 0; i < _mixPills.Count; i++)
                SetPillOn(_mixPills[i], _mixMode == 0 && i == _ai);

            // এখন যেটা দেখানো হচ্ছে তার নিজের পেল্লা সংখ্যা আর হারটাই ঠিক করে নেয়
            for (int i = 0; i < _dots.Count; i++)
            {
                // The first pct dots in grid order become isotope A and the rest B, so pct = 75
                // colours dots 0–74 blue.
                bool a = i < pct;
                // Only dots whose isotope changed get a pulse, and only in play mode; in edit mode
                // nothing would ever decay it.
                if (_dotIsA[i] != a) { _dotIsA[i] = a; _dotPulse[i] = Application.isPlaying ? 1f : 0f; }
                ColorBall(_dots[i], a ? CIsoA : CIsoB, 1f);
                // B dots are drawn 8% larger; UpdateAverage uses the same 1.08 base while a pulse
                // decays.
                _dots[i].root.localScale = Vector3.one * (a ? 1f : 1.08f);
            }

            string sp = IsotopeContent.Sup(p) + sym, sq = IsotopeContent.Sup(q) + sym;
            SetText(_cntA, sp + " · " + IsotopeContent.Bn(pct) + "টি");
            SetText(_cntB, sq + " · " + IsotopeContent.Bn(pctB) + "টি");

            SetText(_avgVal, IsotopeContent.Num(avg, 2));
            SetText(_xVal, "x = " + IsotopeContent.Bn(_x) + "%");
            if (_cpStep != null) SetText(_cpStep.value, _cp.ToString());
            if (_cqStep != null) SetText(_cqStep.value, _cq.ToString());

            // The three step rows show the integer products and sum before the single division by
            // 100, matching the avg formula above.
            SetText(_s1, p + " × " + pct + " = " + (p * pct) + "  ·  " + q + " × " + pctB + " = " + (q * pctB));
            SetText(_s2, (p * pct) + " + " + (q * pctB) + " = " + (p * pct + q * pctB));
            SetText(_s3, (p * pct + q * pctB) + " ÷ 100 = " + IsotopeContent.Num(avg, 2));

            // The result line names the element by its name, or uses generic wording for the
            // custom "X" entry and for copper.
            string at = sym == "X" ? "মৌলের" : (sym == "Cu" ? "কপারের" : mx.name + "-এর");
            SetText(_avgRes, at + " গড় আপেক্ষিক পারমাণবিক ভর = <color=#F06AA8><size=130%>" + IsotopeContent.Num(avg, 2) + "</size></color>");

            // The reverse check always uses x with fixed masses 63 and 65, whatever the current
            // mode, so that panel stays in step with the x slider.
            double check = (_x * 63.0 + (100 - _x) * 65) / 100.0;
            SetText(_gCalc, "(" + _x + " × 63 + " + (100 - _x) + " × 65) ÷ 100 = <b>" + IsotopeContent.Num(check, 2) + "</b>");
            // The message points the student toward 63.5. For example x = 50 gives 64.00, above
            // 63.5, so it says to raise x.
            if (Math.Abs(check - 63.5) < 0.001)
                SetText(_gMsg, "<b>মিলে গেছে!</b> ⁶³Cu = " + IsotopeContent.Bn(_x) + "%, ⁶⁵Cu = " + IsotopeContent.Bn(100 - _x) + "%।");
            else
                SetText(_gMsg, check > 63.5 ? "গড় " + IsotopeContent.Num(check, 2) + ", যা 63.5-এর চেয়ে বেশি। ভারী ⁶⁵Cu বেশি হয়ে গেছে, x বাড়ান।" : "গড় " + IsotopeContent.Num(check, 2) + ", যা 63.5-এর চেয়ে কম। হালকা ⁶³Cu বেশি হয়ে গেছে, x কমান।");

            LayoutLine(p, q, avg, sp, sq);
            // The badge is refreshed only while tab 2, the average part, is showing.
            if (_tab == 2) UpdateBadge();
        }

        /// <summary>
        /// Pads the mass range by one on each side and maps it linearly onto -LineHalf..+LineHalf.
        /// For p = 35, q = 37: lo = 34, hi = 38, span = 4, step = 1, five ticks at -4.4, -2.2, 0,
        /// 2.2 and 4.4, and an average of 35.5 lands at -1.1.
        /// </summary>
        void LayoutLine(int p, int q, double avg, string la, string lb)
        {
            int lo = Mathf.Min(p, q) - 1, hi = Mathf.Max(p, q) + 1;
            int span = Mathf.Max(1, hi - lo);
            float Bounds(double v) => (float)(-LineHalf + (v - lo) / span * (LineHalf * 2));
            // The step keeps the tick count within the pool: p = 1, q = 300 gives span 301, step
            // 26, and 12 ticks (0 to 286). The loop also stops at TickPool.
            int step = Mathf.Max(1, Mathf.CeilToInt(span / 12f));
            int k = 0;
            for (int v = lo; v <= hi && k < TickPool; v += step, k++)
            {
                float x = Bounds(v);
                _ticks[k].gameObject.SetActive(true);
                _ticks[k].SetPosition(0, new Vector3(x, LineY - 0.14f, 0)); _ticks[k].SetPosition(1, new Vector3(x, LineY + 0.14f, 0));
                _tickLabels[k].gameObject.SetActive(true);
                SetLabel(_tickLabels[k], v.ToString(), Hex("a7b4d6", 1f));
                _tickLabels[k].transform.localPosition = new Vector3(x, LineY - 0.55f, 0);
            }
            // Ticks left over from a wider earlier range are hidden rather than destroyed.
            for (; k < TickPool; k++) { _ticks[k].gameObject.SetActive(false); _tickLabels[k].gameObject.SetActive(false); }

            if (_mkA) _mkA.localPosition = new Vector3(Bounds(p), LineY, 0);
            if (_mkB) _mkB.localPosition = new Vector3(Bounds(q), LineY, 0);
            // The two labels are nudged 0.25 apart, the lighter mass's label left and the heavier
            // one's right, so close markers do not print on top of each other.
            if (_mkALabel) { SetLabel(_mkALabel, la, Hex("8cc8ff", 1f)); _mkALabel.transform.localPosition = new Vector3(Bounds(p) - (p <= q ? 0.25f : -0.25f), LineY - 1.05f, 0); }
            if (_mkBLabel) { SetLabel(_mkBLabel, lb, Hex("ffc078", 1f)); _mkBLabel.transform.localPosition = new Vector3(Bounds(q) + (p <= q ? 0.25f : -0.25f), LineY - 1.05f, 0); }

            _ptrGoal = Bounds(avg);
            // Outside play mode no per-frame easing moves the pointer, so it jumps straight to its
            // goal.
            if (!Application.isPlaying) _ptrX = _ptrGoal;
            SetLabel(_ptrLabel, "গড় " + IsotopeContent.Num(avg, 2), Hex("f8a5c8", 1f));
            PlacePointer();
        }

        void PlacePointer()
        {
            if (_avgPtr) _avgPtr.localPosition = new Vector3(_ptrX, LineY, 0);
        }

        /// <summary>
        /// Easing uses 1 − exp(−8·raw), so the speed does not depend on frame rate. At raw = 1/60
        /// the pointer covers about 12.5% of the remaining gap per frame.
        /// </summary>
        void UpdateAverage(float dt, float raw)
        {
            _ptrX = Mathf.Lerp(_ptrX, _ptrGoal, 1 - Mathf.Exp(-raw * 8f));
            PlacePointer();

            float t = Time.time;
            for (int i = 0; i < _dots.Count; i++)
            {
                var bb = _dots[i];
                float sc = _dotIsA[i] ? 1f : 1.08f;
                if (_dotPulse[i] > 0)
                {
                    // A pulse starts at 1 and loses 2.2 per second, so it fades in about 0.45 s,
                    // briefly making the dot up to 60% larger and brighter.
                    _dotPulse[i] = Mathf.Max(0, _dotPulse[i] - raw * 2.2f);
                    bb.root.localScale = Vector3.one * (sc * (1f + 0.6f * _dotPulse[i]));
                    ColorBall(bb, _dotIsA[i] ? CIsoA : CIsoB, 1f + 1.5f * _dotPulse[i]);
                }
                // Dots are re-placed on their grid spot every frame with a small depth wobble, and
                // the wobble is zeroed when dt is 0.
                bb.root.localPosition = DotPos(i) + new Vector3(0, 0, Mathf.Sin(t * 1.4f + i * 0.37f) * 0.06f * (dt > 0 ? 1 : 0));
            }
        }

        /// <summary>
        /// Restores defaults: x = 50, custom masses 10 and 11, solution hidden, first mix selected.
        /// SetMixEl renders and may start pulses, so the pointer snap and the pulse clear come
        /// after it to keep the reset from animating.
        /// </summary>
        void ResetAverage()
        {
            _x = 50; _cp = 10; _cq = 11; _solShown = false;
            if (_solGo) _solGo.SetActive(false);
            SetPillText(_solBtn, "বীজগণিতে সমাধান দেখান");
            if (_xSlider) _xSlider.SetValueWithoutNotify(_x);
            SetMixEl(0);
            _ptrX = _ptrGoal;
            PlacePointer();
            for (int i = 0; i < _dotPulse.Count; i++) _dotPulse[i] = 0;
        }

        /// <summary>
        /// Flips the solution text and swaps the button caption to match.
        /// </summary>
        void ToggleSolution()
        {
            _solShown = !_solShown;
            if (_solGo) _solGo.SetActive(_solShown);
            SetPillText(_solBtn, _solShown ? "সমাধান লুকান" : "বীজগণিতে সমাধান দেখান");
        }

        /// <summary>
        /// Builds the left-hand controls: element pills wired to SetMixEl, custom mass steppers,
        /// the percent slider, the reverse x slider and the solution toggle. The panel is stored at
        /// _ctrlRoots[2], the same index as the average part.
        /// </summary>
        void BuildAverageControls(Transform content)
        {
            var c = VBox(content, 10, "Average Panel");
            Section(c, "মৌল বেছে নিন");
            // Cleared before refilling so RenderAverage's highlight loop lines pill indexes up
            // with Mixes indexes.
            _mixPills.Clear();
            var mx = PillFlow(c, "Element Buttons", IsotopeContent.Mixes.Length, 1, 16, SetMixEl);
            for (int i = 0; i < mx.Count; i++)
            {
                SetPillText(mx[i], IsotopeContent.Mixes[i].sym == "X" ? IsotopeContent.Mixes[i].name : (IsotopeContent.Mixes[i].sym + " · " + IsotopeContent.Mixes[i].name));
                _mixPills.Add(mx[i]);
            }

            var cust = VBox(c, 8, "Custom Masses");
            _customCtrl = cust.gameObject;
            _cpStep = MakeStepper(cust, "ভরসংখ্যা p (নীল)", () => SetCustom(-1, 0), () => SetCustom(+1, 0));
            _cqStep = MakeStepper(cust, "ভরসংখ্যা q (কমলা)", () => SetCustom(0, -1), () => SetCustom(0, +1));

            Section(c, "শতকরা হার বদলান");
            var mixCard = Card(c, "Mix Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 12), 6f);
            _cntA = InfoRow(mixCard, CIsoA, "নীল আইসোটোপ", "", Hex("8cc8ff", 1f));
            _cntB = InfoRow(mixCard, CIsoB, "কমলা আইসোটোপ", "", Hex("ffc078", 1f));
            // The slider value is rounded to a whole percent, since the dot model shows whole
            // dots.
            _pctSlider = MakeSlider(mixCard, "Percent Slider", 0, 100, CIsoA, v => SetPct(Mathf.RoundToInt(v)));
            if (_pctSlider) _pctSlider.SetValueWithoutNotify(_pct);

            Section(c, "উল্টো দিকে · কপারের x খুঁজুন");
            var revCard = Card(c, "Reverse Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 12), 6f);
            _xVal = Txt(revCard, "", 22, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            _xSlider = MakeSlider(revCard, "X Slider", 0, 100, CAccent, v => SetX(Mathf.RoundToInt(v)));
            if (_xSlider) _xSlider.SetValueWithoutNotify(_x);

            // বীজগণিতের সমাধান ছবি না, সমীকরণেই বসিয়ে দেখানো হয়
            _solBtn = MakePill(c, "বীজগণিতে সমাধান দেখান", 1, ToggleSolution, 17f);
            Pause(c);
            var calc = InfoCard(c, "নমুনার হিসাব");
            InfoRow(calc, CIsoA, "নীল আইসোটোপ", "হালকা", Hex("8cc8ff", 1f));
            InfoRow(calc, CIsoB, "কমলা আইসোটোপ", "ভারী", Hex("ffc078", 1f));
            Rule(calc, new Color(1f, 1f, 1f, 0.08f), 1f);
            _avgVal = InfoRow(calc, Color.clear, "<b>গড় ভর</b>", "", CAccent);
            _ctrlRoots[2] = c.gameObject;
        }

        /// <summary>
        /// Builds the right-hand explanation pane, holding the step rows, result, reverse
        /// calculation and message that RenderAverage fills in. The worked solution is fixed text
        /// that ToggleSolution shows or hides through _solGo.
        /// </summary>
        void BuildAverageInfo(Transform content)
        {
            var c = VBox(content, 12, "Average Info");
            InfoHeader(c, "Average Relative Atomic Mass", "গড় ভর", "আইসোটোপের শতকরা হার থেকে গড় আপেক্ষিক ভর");

            var tr = InfoBlock(c, "Steps Card");
            SectionHeader(tr, "তিন ধাপে হিসাব", "");
            _s1 = StepRow(tr, "ধাপ ১");
            _s2 = StepRow(tr, "ধাপ ২");
            _s3 = StepRow(tr, "ধাপ ৩");
            Rule(tr, new Color(1f, 1f, 1f, 0.08f), 1f);
            _avgRes = Big(tr, "", 21, CInk, "Result");
            InfoText(tr, "পর্যায় সারণিতে যে পারমাণবিক ভর লেখা থাকে (যেমন ক্লোরিন 35.5), সেটা আসলে এই গড় আপেক্ষিক পারমাণবিক ভর।", 16, CMuted, "Note");

            var rv = InfoBlock(c, "Reverse Card");
            SectionHeader(rv, "উল্টো দিকে: গড় ভর থেকে শতকরা হার", "প্রয়োগ");
            InfoText(rv, "কপারের দুটি আইসোটোপ ⁶³Cu ও ⁶⁵Cu। গড় আপেক্ষিক ভর 63.5। ⁶³Cu-এর শতকরা হার x কত? বাম পাশের x স্লাইডার সরিয়ে এমন x খুঁজুন যাতে গড় 63.5 হয়।", 17, CInk, "Body");
            _gCalc = InfoText(rv, "", 19, CInk, "Calculation");
            var gMsgCard = Card(rv, "Message", CAccentSoft, 10f, new RectOffset(12, 12, 10, 12), 4f);
            _gMsg = InfoText(gMsgCard, "", 17, CInk, "Text");
            var gSol = InfoText(rv, "(x × 63 + (100 − x) × 65) ÷ 100 = 63.5\nবা, 63x + 6500 − 65x = 6350\nবা, −2x = −150\nবা, <b>x = 75</b>\n⁶³Cu = 75%, ⁶⁵Cu = (100 − 75)% = 25%", 18, CGood, "Solution");
            _solGo = gSol.gameObject;

            var why = InfoBlock(c, "Why Card");
            SectionHeader(why, "কেন কাজ করে", "");
            InfoText(why, "গড় ভর দুটি ভরসংখ্যার মাঝে থাকে, আর যে আইসোটোপ বেশি তার দিকে ঝুঁকে থাকে। 63.5 সংখ্যাটা 63 ও 65-এর মাঝখানের (64) চেয়ে 63-এর বেশি কাছে, তাই ⁶³Cu বেশি থাকার কথা।", 17, CInk, "Body");
            PointCards(c, IsotopeContent.AvgPoints);
            ExampleCards(c, IsotopeContent.AvgExamples);
            _panes[2] = c.gameObject;
        }

        /// <summary>
        /// Adds a labelled row and returns only its value text for RenderAverage to write into. The
        /// fixed 54-wide, non-wrapping label is set only on a fresh build.
        /// </summary>
        TextMeshProUGUI StepRow(Transform parent, string label)
        {
            var r = HBox(parent, 10, TextAnchor.UpperLeft, "Step");
            var k = Txt(r, label, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Label");
            if (_fresh)
            {
                var le = Get<LayoutElement>(k.gameObject);
                le.minWidth = le.preferredWidth = 54;
                k.textWrappingMode = TextWrappingModes.NoWrap;
            }
            var v = Txt(r, "", 18, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) Flex(v.gameObject, 1f);
            return v;
        }

        /// <summary>
        /// Empties the balance model's block, drop, string and pill lists before they are rebuilt.
        /// </summary>
        void ClearBalanceRefs()
        {
            _wBlocks.Clear(); _wDrop.Clear(); _strings.Clear();
            _balPills.Clear(); _wPills.Clear();
        }
    }
}
