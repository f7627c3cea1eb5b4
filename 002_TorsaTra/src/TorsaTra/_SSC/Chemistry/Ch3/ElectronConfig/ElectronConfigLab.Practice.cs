/*
 * Handles the student's taps in the electron configuration lab: guessing a mystery element,
 * inspecting an orbital row or a single electron ball, and a practice mode where the student fills
 * orbital boxes and has them checked. TileClick routes an element-tile tap by the current
 * _atomMode to Guess, PracticeSet or SetZ. Practice state lives in _pr, one int array per row of
 * the first seven rows of ElectronConfigContent.Order, one slot per box, each holding 0, 1 or 2
 * electrons. PracticeSet allocates those arrays. PracticeConfig and PracticeTotal read them, and
 * the check and hint methods compare them against ElectronConfigContent.Config. BuildAtomControls
 * builds the element grid, legend, mode cards and tally rows, and wires the taps back to these
 * methods.
 */
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    public partial class ElectronConfigLab : MonoBehaviour
    {
        #region Mystery element

        /// <summary>
        /// Compares the guessed atomic number with the hidden _z. Every guess made before solving
        /// adds one try, and only a correct guess adds to the score. A wrong guess says whether the
        /// target has more or fewer electrons, e.g. guessing 6 when _z is 8 gives "more" because 6
        /// &lt; 8.
        /// </summary>
        void Guess(int z)
        {
            // Once solved, later taps are ignored, so the score and try counts stay frozen until
            // something resets _mysDone.
            if (_mysDone) return;
            _mysTryN++;
            if (z == _z)
            {
                _mysScoreN++;
                _mysDone = true;
                _mysMsg.color = CGood;
                SetText(_mysMsg, "ঠিক! এটি " + ElectronConfigContent.Name[_z] + " (" + ElectronConfigContent.Sym[_z] + ")। মোট " +
                        ElectronConfigContent.Bn(_z) + "টি ইলেকট্রন, তাই পারমাণবিক সংখ্যা " + ElectronConfigContent.Bn(_z) + "।");
            }
            else
            {
                _mysMsg.color = CBad;
                SetText(_mysMsg, "হয়নি। " + ElectronConfigContent.Sym[z] + "-এ " + ElectronConfigContent.Bn(z) + "টি ইলেকট্রন থাকে, এখানে " +
                        (z < _z ? "আরও বেশি" : "কম") + "। প্রতিটি শক্তিস্তরের ইলেকট্রন আলাদা করে গুনে যোগ করুন।");
            }
            // The score line is refreshed on both branches, so a wrong guess still shows the new
            // try count.
            SetText(_mysScore, "ঠিক " + ElectronConfigContent.Bn(_mysScoreN) + " / চেষ্টা " + ElectronConfigContent.Bn(_mysTryN));
            RenderAtomSide();
        }
        #endregion

        #region Taps

        /// <summary>
        /// Mystery and Practice modes consume the tap and return; only the remaining mode stops
        /// auto-fill and jumps straight to the element.
        /// </summary>
        void TileClick(int z)
        {
            if (_atomMode == AtomMode.Mystery) { Guess(z); return; }
            if (_atomMode == AtomMode.Practice) { PracticeSet(z); return; }
            SetAuto(false);
            SetZ(z);
        }

        /// <summary>
        /// Only reacts in Model mode. Tapping the highlighted row again clears the highlight by
        /// setting _hlL to -1, and any row tap drops the electron selection.
        /// </summary>
        void OrbRowClick(int n, int l)
        {
            if (_atomMode != AtomMode.Model) return;
            if (_hlN == n && _hlL == l) _hlL = -1; else { _hlN = n; _hlL = l; }
            _sel = -1;
            RenderAtomSide();
            if (_hlL < 0) { ShowTip(null); return; }
            // The count comes from the reference configuration of _z, not from what is currently
            // displayed.
            int[,] C = ElectronConfigContent.Config(_z);
            int count = C[n, l];
            // Builds the orbital label, e.g. n = 3, l = 2 gives "3d".
            string name = n + "spdf"[l].ToString();
            string note = "";
            // The 3d and 4s cases are tested before the generic s case, so 4s gets its fill-order
            // note instead of the "shell starts with s" note that other s orbitals above n = 1
            // get.
            if (n == 3 && l == 2) note = " 3d ভরে 4s-এর পরে, কিন্তু থাকে ভেতরের M শক্তিস্তরে।";
            else if (n == 4 && l == 0) note = " 4s ভরে 3d-এর আগে, কিন্তু থাকে বাইরের N শক্তিস্তরে।";
            else if (l == 0 && n > 1) note = " " + ElectronConfigContent.Shell[n] + " শক্তিস্তরে প্রথমে "
                    + name + " ভরে।";
            ShowTip("<b><color=#FFD43B>" + name + " অরবিটালের " + ElectronConfigContent.Bn(count)
                    + "টি ইলেকট্রন জ্বলছে</color></b> · এরা " + ElectronConfigContent.Shell[n]
                    + " শক্তিস্তরে (n = " + n + ")।" + note);
        }

        /// <summary>
        /// Finds the electron ball whose screen position is nearest the tap, within a radius of 30
        /// px scaled by screen height over 1080. On a 2160 px tall screen that is 60 px, compared
        /// as the squared distance 3600. Because d2 shrinks to each closer hit, the nearest ball
        /// wins.
        /// </summary>
        void AtomClick(Vector2 screen)
        {
            var cam = Cam;
            if (cam == null) return;
            int best = -1, bn = 0, bi = 0;
            float rr = 30f * Screen.height / 1080f;
            float d2 = rr * rr;
            for (int n = 1; n <= 4; n++)
            {
                var s = _shells[n];
                for (int i = 0; i < s.electrons.Count; i++)
                {
                    var b = _eBalls[s.electrons[i]];
                    Vector3 p = cam.WorldToScreenPoint(b.root.position);
                    // Points behind the camera project with z <= 0 and are skipped.
                    if (p.z <= 0) continue;
                    float m = ((Vector2)p - screen).sqrMagnitude;
                    if (m >= d2) continue;
                    d2 = m; best = s.electrons[i]; bn = n; bi = i;
                }
            }
            // A tap that hits no ball clears both the selection and the tip.
            if (best < 0) { _sel = -1; ShowTip(null); return; }
            // Selecting an electron clears the orbital-row highlight, the mirror of OrbRowClick
            // clearing _sel.
            _hlL = -1;
            _sel = best;
            RenderAtomSide();
            var shell = _shells[bn];
            int l = shell.types[bi];
            int idx = 0;
            // bi is the ball's position in its shell. idx counts the earlier balls in that shell
            // with the same orbital type, giving its position inside its own orbital.
            for (int j = 0; j < bi; j++) if (shell.types[j] == l) idx++;
            // The ordinal sums the electrons of the displayed configuration in every orbital that
            // precedes (bn, l) in Order, then adds idx + 1. Example: with 1s² 2s² shown, the
            // second 2p electron gives 2 + 2 + 1 + 1 = 6.
            var C = _shown;
            int ord = 0;
            for (int k = 0; k < ElectronConfigContent.Order.GetLength(0); k++)
            {
                if (ElectronConfigContent.Order[k, 0] == bn && ElectronConfigContent.Order[k, 1] == l) break;
                ord += C[ElectronConfigContent.Order[k, 0], ElectronConfigContent.Order[k, 1]];
            }
            ord += idx + 1;
            // Mystery mode leaves out the ordinal and the orbital's count, so the tip names only
            // the shell and orbital.
            bool mys = _atomMode == AtomMode.Mystery;
            string name = bn + "spdf"[l].ToString();
            string info = (mys ? "" : "<b><color=#FFD43B>" + ElectronConfigContent.Ord(ord) + " ইলেকট্রন</color></b> · ")
                + ElectronConfigContent.Shell[bn] + " শক্তিস্তর (n = " + bn + ") · <b>" + name + "</b> অরবিটাল";
            // Cap(l) gives the orbital's capacity, shown next to the current count.
            if (!mys)
                info += "\n" + name + "-এ মোট " + ElectronConfigContent.Bn(C[bn, l]) + "টি ইলেকট্রন আছে, ধরতে পারে "
                    + ElectronConfigContent.Bn(ElectronConfigContent.Cap(l)) + "টি।";
            ShowTip(info);
        }
        #endregion

        #region Practice: build the configuration yourself

        /// <summary>
        /// Clamps z to 1..30, so stepping past H or Zn stays at the end. It then allocates fresh,
        /// zeroed boxes, 2l + 1 per row: s gets 1, p gets 3 and d gets 5. Any previous work is
        /// discarded.
        /// </summary>
        void PracticeSet(int z)
        {
            _prZ = Mathf.Clamp(z, 1, 30);
            for (int i2 = 0; i2 < 7; i2++) _pr[i2] = new int[2 * ElectronConfigContent.Order[i2, 1] + 1];
            _prMarkIdx = -1;
            SetText(_prTitle, "<b>" + ElectronConfigContent.Name[_prZ] + " (" + ElectronConfigContent.Sym[_prZ]
                    + ")</b> · পারমাণবিক সংখ্যা " + ElectronConfigContent.Bn(_prZ));
            SetMsg(ElectronConfigContent.Name[_prZ] + "-এর পারমাণবিক সংখ্যা " + ElectronConfigContent.Bn(_prZ)
                   + ", তাই " + ElectronConfigContent.Bn(_prZ)
                   + "টি ইলেকট্রন বসাতে হবে। ঘরে একবার চাপলে ↑, আবার চাপলে ↑↓, তৃতীয়বার চাপলে খালি হবে।", CInk);
            // The atom view and nucleus are rebuilt only when Practice is the active mode. The
            // practice panel is rendered in every case.
            if (_atomMode == AtomMode.Practice)
            {
                ShowAtom(PracticeConfig(), true);
                BuildNucleus(_prZ);
                RenderAtomSide();
            }
            RenderPractice();
        }

        /// <summary>
        /// Sums each row's boxes into a [n, l] count table sized 5 by 4, so n indexes 1..4 and l
        /// indexes 0..3 directly. A null row is skipped and stays 0.
        /// </summary>
        int[,] PracticeConfig()
        {
            var C = new int[5, 4];
            for (int i = 0; i < 7; i++)
            {
                if (_pr[i] == null) continue;
                int t = 0;
                foreach (int v in _pr[i]) t += v;
                C[ElectronConfigContent.Order[i, 0], ElectronConfigContent.Order[i, 1]] = t;
            }
            return C;
        }

        int PracticeTotal()
        {
            int t = 0;
            for (int i = 0; i < 7; i++) if (_pr[i] != null) foreach (int v in _pr[i]) t += v;
            return t;
        }

        /// <summary>
        /// Cycles a box 0 → 1 → 2 → 0 (empty, ↑, ↑↓), matching the instructions set in PracticeSet.
        /// Any earlier mark is cleared because its feedback no longer applies.
        /// </summary>
        void PracticeTap(int g, int i)
        {
            if (_pr[g] == null) return;
            _pr[g][i] = (_pr[g][i] + 1) % 3;
            _prMarkIdx = -1;
            ShowAtom(PracticeConfig(), true);
            RenderPractice();
            RenderAtomSide();
        }

        /// <summary>
        /// Both loops are bounded by the UI lists, and a slot beyond the row's data shows 0. The
        /// marked row is drawn with CBad when _prMarkBad is set and CAccent otherwise. Other rows
        /// use their orbital colour faded to 0.80.
        /// </summary>
        void RenderPractice()
        {
            for (int g = 0; g < _prBoxImgs.Count && g < 7; g++)
            {
                int l = ElectronConfigContent.Order[g, 1];
                for (int i = 0; i < _prBoxImgs[g].Count; i++)
                {
                    int v = _pr[g] != null && i < _pr[g].Length ? _pr[g][i] : 0;
                    SetText(_prBoxTxt[g][i], Arrows(v));
                    bool marked = g == _prMarkIdx;
                    _prBoxImgs[g][i].color = marked ? (_prMarkBad ? CBad : CAccent) : Fade(LCol[l], 0.80f);
                }
            }
            int total = PracticeTotal();
            // Appends a warning whenever more electrons are placed than the element has.
            SetText(_prCount, "বসিয়েছেন " + ElectronConfigContent.Bn(total) + " / " + ElectronConfigContent.Bn(_prZ) + "টি"
                    + (total > _prZ ? " · বেশি হয়ে গেছে!" : ""));
        }

        /// <summary>
        /// Does nothing when there is no message label.
        /// </summary>
        void SetMsg(string s, Color c)
        {
            if (_prMsg == null) return;
            _prMsg.color = c;
            SetText(_prMsg, s);
        }

        /// <summary>
        /// Checks the total first. It then walks the rows in filling order and stops at the first
        /// bad row, marking it. Each row must match the reference count, and its occupied boxes
        /// must equal min(want, 2l + 1). For 2p with 4 electrons, 2,1,1 occupies 3 boxes and
        /// passes, while 2,2,0 occupies 2 and fails.
        /// </summary>
        void PracticeCheck()
        {
            var C = ElectronConfigContent.Config(_prZ);
            int total = PracticeTotal();
            _prMarkIdx = -1;
            if (total < _prZ) { SetMsg("আরও " + ElectronConfigContent.Bn(_prZ - total) + "টি ইলেকট্রন বসাতে হবে। মোট ইলেকট্রন = পারমাণবিক সংখ্যা।", CYellow); RenderPractice(); return; }
            if (total > _prZ) { SetMsg(ElectronConfigContent.Bn(total - _prZ) + "টি বেশি বসিয়েছেন। " + ElectronConfigContent.Name[_prZ] + "-এ মোট " + ElectronConfigContent.Bn(_prZ) + "টি ইলেকট্রন।", CBad); RenderPractice(); return; }
            for (int g = 0; g < 7; g++)
            {
                int n = ElectronConfigContent.Order[g, 0], l = ElectronConfigContent.Order[g, 1];
                int want = C[n, l];
                int have = 0, paired = 0;
                foreach (int v in _pr[g]) { have += v; if (v > 0) paired++; }
                string tag = n + "spdf"[l].ToString();
                if (have != want)
                {
                    // The mark is set to bad before the Cr/Cu test, so that case shows a yellow
                    // message but a CBad-coloured row.
                    _prMarkBad = true;
                    // Cr (24) and Cu (29) are exceptions: their 4s holds only one electron
                    if ((_prZ == 24 || _prZ == 29) && n == 4 && l == 0 && have == 2)
                    {
                        _prMarkIdx = g;
                        SetMsg("নিয়ম অনুযায়ী আপনার উত্তর ঠিক! কিন্তু " + ElectronConfigContent.Name[_prZ] + " ব্যতিক্রম: 3d "
                               + (_prZ == 24 ? "অর্ধপূর্ণ (3d⁵)" : "সম্পূর্ণ পূর্ণ (3d¹⁰)") + " হলে সুস্থিত হয়, তাই 4s থেকে একটি ইলেকট্রন 3d-তে যায়। ঠিক করে আবার দেখুন।", CYellow);
                        RenderPractice();
                        return;
                    }
                    _prMarkIdx = g;
                    SetMsg(have < want ? tag + " অরবিটালে " + ElectronConfigContent.Bn(want) + "টি ইলেকট্রন থাকার কথা, আপনি দিয়েছেন " + ElectronConfigContent.Bn(have) + "টি। কম শক্তির অরবিটাল আগে ভরতে হয়, তারপর পরেরটিতে যেতে হয়।"
                           : tag + "-এ বেশি বসিয়েছেন (" + ElectronConfigContent.Bn(have) + "টি, হওয়ার কথা " + ElectronConfigContent.Bn(want) + "টি)। এর আগের কম শক্তির অরবিটালগুলো আগে পূর্ণ করুন।", CBad);
                    RenderPractice();
                    return;
                }
                if (paired != Mathf.Min(want, 2 * l + 1))
                {
                    _prMarkBad = true;
                    _prMarkIdx = g;
                    SetMsg(tag + "-এ ইলেকট্রনের সংখ্যা ঠিক আছে, কিন্তু বসানোর ধরন ঠিক নেই। বাসের খালি সিটের মতো আগে প্রতিটি ঘরে একটি করে বসান, তারপর জোড়া করুন।", CBad);
                    RenderPractice();
                    return;
                }
            }
            // On success the score is increased and every entry of _eFlash is set to 1.
            _prScoreN++;
            SetMsg("দারুণ! " + ElectronConfigContent.Name[_prZ] + "-এর বিন্যাস সঠিক: " + ElectronConfigContent.ConfigText(C) + (_prZ == 24 || _prZ == 29 ? " · ব্যতিক্রমটাও ঠিক ধরেছেন!" : ""), CGood);
            SetText(_prScore, "সঠিক হয়েছে " + ElectronConfigContent.Bn(_prScoreN) + "টি");
            RenderPractice();
            for (int i = 0; i < _eFlash.Count; i++) _eFlash[i] = 1f;
        }

        /// <summary>
        /// Runs the same two per-row tests as PracticeCheck but skips the total check. It marks the
        /// first failing row with _prMarkBad false, so it is drawn in CAccent. The "one per box
        /// first" advice is added only when l &gt; 0 and more than one electron is expected.
        /// </summary>
        void PracticeHint()
        {
            var C = ElectronConfigContent.Config(_prZ);
            for (int g = 0; g < 7; g++)
            {
                int n = ElectronConfigContent.Order[g, 0], l = ElectronConfigContent.Order[g, 1];
                int want = C[n, l];
                int have = 0, paired = 0;
                foreach (int v in _pr[g]) { have += v; if (v > 0) paired++; }
                if (have != want || paired != Mathf.Min(want, 2 * l + 1))
                {
                    _prMarkIdx = g; _prMarkBad = false;
                    SetMsg(n + "spdf"[l].ToString() + " অরবিটালটি দেখুন: এখানে " + ElectronConfigContent.Bn(want) + "টি ইলেকট্রন বসবে"
                           + (want > 1 && l > 0 ? ", আগে প্রতিটি ঘরে একটি করে" : "") + "।", CYellow);
                    RenderPractice();
                    return;
                }
            }
            // When every row passes, only the message changes, with no re-render.
            SetMsg("সব ঠিক আছে মনে হচ্ছে, \"মিলিয়ে দেখুন\" চাপুন।", CInk);
        }
        #endregion

        #region UI construction

        /// <summary>
        /// Builds the left control panel. The grid has six columns of width (leftPanelWidth − 32 −
        /// 5·5) / 6, e.g. a width of 400 gives about 57.2. Layout and styling run only when _fresh
        /// is set. Lookups, click listeners and the _tiles entries run on every call.
        /// </summary>
        void BuildAtomControls(Transform content)
        {
            var o = VBox(content, 10, "Table Panel");
            Section(o, "মৌল বেছে নিন · H(1) থেকে Zn(30)");

            var grid = UiRect("Element Grid", o, true);
            var gl = Get<GridLayoutGroup>(grid.gameObject);
            if (_fresh)
            {
                float gap = 5f, cw = (leftPanelWidth - 32f - gap * 5f) / 6f;
                gl.cellSize = new Vector2(cw, 52f);
                gl.spacing = new Vector2(gap, gap);
                gl.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                gl.constraintCount = 6;
                gl.childAlignment = TextAnchor.UpperLeft;
            }
            _tiles.Clear();
            for (int z = 1; z <= 30; z++)
            {
                // The loop variable z is shared by all iterations, so the per-iteration copy zz
                // keeps each lambda tied to its own tile.
                int zz = z;
                var t = UiRect("Tile " + ElectronConfigContent.Sym[z], grid, true);
                var bg = Get<Image>(t.gameObject);
                // The tile's soft colour follows the orbital type of its last electron.
                int type = ElectronConfigContent.LastType(z);
                if (_fresh)
                {
                    bg.sprite = Round;
                    bg.type = Image.Type.Sliced;
                    bg.pixelsPerUnitMultiplier = 256f / 72f;
                    bg.color = LSoft[type];
                    Depth(bg, 2);
                }
                var border = StrokeChild(t, CRim, 9f);

                var nr = UiRect("Number", t, true);
                var num = Get<TextMeshProUGUI>(nr.gameObject);
                if (_fresh)
                {
                    nr.anchorMin = new Vector2(0, 1); nr.anchorMax = new Vector2(1, 1); nr.pivot = new Vector2(0.5f, 1);
                    nr.anchoredPosition = new Vector2(0, -2); nr.sizeDelta = new Vector2(0, 16);
                    num.fontSize = 13; num.color = CMuted; num.alignment = TextAlignmentOptions.Top; num.raycastTarget = false;
                    num.text = z.ToString();
                }

                var sy = UiRect("Symbol", t, true);
                var sym = Get<TextMeshProUGUI>(sy.gameObject);
                if (_fresh)
                {
                    sy.anchorMin = Vector2.zero; sy.anchorMax = Vector2.one;
                    sy.offsetMin = new Vector2(0, 2); sy.offsetMax = new Vector2(0, -12);
                    sym.fontSize = 22; sym.fontStyle = FontStyles.Bold; sym.color = CInk;
                    sym.alignment = TextAlignmentOptions.Center; sym.raycastTarget = false;
                    sym.text = ElectronConfigContent.Sym[z];
                }

                Image bar = null;
                // Only Cr and Cu get the accent bar, which matches the "exception" legend item.
                if (z == 24 || z == 29)
                {
                    var bl = UiRect("Exception Mark", t, true);
                    bar = Get<Image>(bl.gameObject);
                    if (_fresh)
                    {
                        bl.anchorMin = new Vector2(0.15f, 0); bl.anchorMax = new Vector2(0.85f, 0); bl.pivot = new Vector2(0.5f, 0);
                        bl.anchoredPosition = new Vector2(0, 3); bl.sizeDelta = new Vector2(0, 4);
                        bar.sprite = Round; bar.type = Image.Type.Sliced; bar.pixelsPerUnitMultiplier = 16f;
                        bar.color = CAccent; bar.raycastTarget = false;
                    }
                }

                var btn = Get<Button>(t.gameObject);
                if (_fresh)
                {
                    btn.targetGraphic = bg;
                    var cb = btn.colors;
                    cb.highlightedColor = new Color(1.25f, 1.25f, 1.3f);
                    cb.pressedColor = new Color(0.8f, 0.8f, 0.85f); cb.colorMultiplier = 1.4f;
                    btn.colors = cb;
                    btn.navigation = new Navigation { mode = Navigation.Mode.None };
                }
                // The listener is added on every call, whether or not _fresh is set.
                btn.onClick.AddListener(() => TileClick(zz));
                Get<AtomicCardFX>(t.gameObject);

                // _tiles was cleared above, so entry z − 1 belongs to element z.
                _tiles.Add(new TileUI { bg = bg, stroke = border, bar = bar, sym = sym });
            }

            // legend: colour of the last electron's orbital type

            var lg = Flow(o, 12, 4, "Legend");
            // The first three legend items use the s, p and d colours as round dots. The fourth is
            // a thin accent bar like the exception mark.
            string[] tn = { "শেষ ইলেকট্রন s-এ", "p-তে", "d-তে", "ব্যতিক্রম" };
            for (int i = 0; i < 4; i++)
            {
                var r = HBox(lg, 5, TextAnchor.MiddleLeft, "Legend Item");
                Plain(r, "Dot", i < 3 ? LCol[i] : CAccent, 12, i < 3 ? 12f : 4f, i < 3 ? 6f : 2f);
                var t = Txt(r, tn[i], 15, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.Left | TextAlignmentOptions.Midline, "Text");
                t.textWrappingMode = TextWrappingModes.NoWrap;
            }

            // what the student is looking at

            Section(o, "দেখার ধরন");
            var r1 = ModeRow(o);
            _atomModes.Clear();
            // _atomModes holds the cards in the order Model, Mystery, Practice.
            _atomModes.Add(ModeCard(r1, "3D মডেল", 0, () => SetAtomMode(AtomMode.Model)));
            _atomModes.Add(ModeCard(r1, "রহস্য মৌল", 7, () => SetAtomMode(AtomMode.Mystery)));
            _atomModes.Add(ModeCard(r1, "নিজে বসান", 8, () => SetAtomMode(AtomMode.Practice)));
            var r2 = ModeRow(o);
            MakePill(r2, "− আগের মৌল", 1, () => StepZ(-1), 17);
            MakePill(r2, "+ পরের মৌল", 1, () => StepZ(1), 17);
            // Forces Model mode before jumping to H, so restarting always leaves Mystery and
            // Practice.
            MakePill(o, "H থেকে আবার শুরু", 1, () => { SetAuto(false); if (_atomMode != AtomMode.Model) SetAtomMode(AtomMode.Model); SetZ(1); }, 17);
            _tAuto = Switch(o, "নিজে নিজে ভরুক", () => SetAuto(!_autoFill));

            // the running tally

            Pause(o);
            var info = InfoCard(o, "পরমাণুর হিসাব");
            _cP = InfoRow(info, Hex("e53950"), "প্রোটন", "", Hex("ff8a9a"));
            _cE = InfoRow(info, LCol[0], "ইলেকট্রন", "", Hex("8cc8ff"));
            Rule(info, new Color(1, 1, 1, 0.08f), 1f);
            _cLast = InfoRow(info, Color.clear, "<b>শেষ ইলেকট্রন গেছে</b>", "", CYellow);

            // Slot 0 of _ctrlRoots keeps this panel's root object.
            _ctrlRoots[0] = o.gameObject;
        }

        /// <summary>
        /// Stops auto-fill first. In Practice it moves the practice element, which PracticeSet
        /// clamps. In Mystery it switches to Model before stepping _z.
        /// </summary>
        void StepZ(int d)
        {
            SetAuto(false);
            if (_atomMode == AtomMode.Practice) { PracticeSet(_prZ + d); return; }
            if (_atomMode == AtomMode.Mystery) SetAtomMode(AtomMode.Model);
            SetZ(_z + d);
        }
        #endregion
    }
}
