/*
 * Drives two lab parts. In the moles part, a chosen substance and amount show up as grains on a
 * balance pan, a gas cube and a spinning molecule, with readouts for mass n × M, particle count n
 * × 6.023e23 and STP volume n × 22.4 L. The problems part steps through worked problems on a
 * chalkboard with three answer choices. Each part has stage, controls and info builders, a
 * Clear*Refs that drops every reference, and a Reset. UI callbacks change the target state
 * (_mcSub, _mcMoles, or _mpCat/_mpIdx/_mpPick/_mpShown) and then call MolesUI or ProblemUI. Each
 * frame, UpdateMoles eases _mcShown toward _mcMoles and animates the stage.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TorsaTra._SSC.Chemistry.Ch6.Mole.MoleContent;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    /// <summary>
    /// Two parts — MOLES & PROBLEMS — each with a 3D stage, controls and an info pane.
    /// </summary>
    public partial class MoleLab : MonoBehaviour
    {
        // ── 3D HELPERS ──
        static void Wipe(ref Transform t) { if (t) Zap(t.gameObject); t = null; }
        // Grid slot for item i of count: capped per row, each row centred.
        static Vector3 Slot(int i, int count, int cols, float gap, Vector3 centre = default)
        {
            // Caps cols at count, so a short list stays on one row. For example, count 5 with cols
            // 3 gives 2 rows; item 4 lands at col 1 of a 2-item last row, so x = (1 − 0.5) × gap
            // and y = (0.5 − 1) × gap. With count 0, cols becomes 1 and rows becomes 0.
            cols = Mathf.Max(1, Mathf.Min(cols, count));
            int rows = Mathf.CeilToInt(count / (float)cols);
            int col = i % cols;
            int row = i / cols;
            int rowN = row == rows - 1 ? count - row * cols : cols;       // last row may be short
            float x = (col - (rowN - 1) * 0.5f) * gap;
            float y = ((rows - 1) * 0.5f - row) * gap;                    // first row on top
            return centre + new Vector3(x, y, 0f);
        }
        // Tints every atom of a molecule in its element colour, glowing by k.
        void MolGlow(Transform mol, float k)
        {
            if (mol == null) return;
            foreach (var d in mol.GetComponentsInChildren<MeshRenderer>(true))
            {
                // The element colour comes from the first space-separated word of each renderer's
                // object name, so atom objects must be named with their symbol first. Inactive
                // children are included, and the emission strength is c × (0.12 + k).
                var c = ElColor(d.gameObject.name.Split(' ')[0]);
                Tint(d, c, c * (0.12f + k));
            }
        }

        static string Formula(string f) { return MoleContent.F(f); }
        /// <summary>
        /// Indexes Subs directly, so _mcSub must stay within Subs.Length. The substance buttons and
        /// ResetMoles are what set it.
        /// </summary>
        Substance McCur { get { return Subs[_mcSub]; } }

        // ╔══════════════ PART 1 · MOLES ══════════════╗
        // ── MOLES STAGE · one mole is $6.023\times10^{23}$ identical particles
        void ClearMolesRefs()
        {
            // Nulls every stage and UI reference and clears both lists. A later BuildMolesStage
            // then starts from empty lists rather than appending to the destroyed grains and gas
            // dots.
            _mcRoot = _mcPan = _mcPileRoot = _mcMol = _mcCube = _mcGasRoot = null;
            _mcBalls.Clear(); _mcGas.Clear();
            _mcTitle = _mcScale = _mcCount = _mcVol = null;
            _mcSubs = _mcQuick = null; _mcSlider = null;
            _mcAmt = _mcMass = _mcN = _mcV = _mcMsg = null;
            _mcAsk = null;
        }
        void BuildMolesStage()
        {
            _mcRoot = Node("Mole Model", _view, true).transform;
            BenchTop(_mcRoot, new Vector3(0, -1.55f, 0), new Vector3(7.4f, 0.16f, 2.2f));

            // — the BALANCE · one pan gathers the mole, a glass cube measures it
            var scale = Node("Balance", _mcRoot, false).transform;
            scale.localPosition = new Vector3(-1.9f, -1.47f, 0);
            Box(scale, "Body", new Vector3(0, 0.16f, 0), new Vector3(2f, 0.32f, 1.5f),
                Hex("dee2e6"), default);
            Box(scale, "Display", new Vector3(0, 0.17f, -0.76f),
                new Vector3(1.2f, 0.22f, 0.03f), Hex("0b1f12"), Hex("2b8a3e") * 0.4f);
            _mcScale = Label(scale, "", Hex("8ce99a"), 2.4f, "Scale Reading", false);
            _mcScale.transform.localPosition = new Vector3(0, 0.17f, -0.82f);
            Cyl(scale, "Pan Stem", new Vector3(0, 0.38f, 0), 0.08f, 0.12f, Hex("adb5bd"), default);
            _mcPan = Cyl(scale, "Pan", new Vector3(0, 0.46f, 0), 0.85f, 0.05f,
                Hex("ced4da"), default).transform;
            _mcPileRoot = Node("Pile", scale, false).transform;
            _mcPileRoot.localPosition = new Vector3(0, 0.5f, 0);
            // One grain per share of a mole — n × M shows in the gram readout.
            for (int i = 0; i < McPile; i++)
            {
                // Grains are created white at the pan centre. UpdateMoles sets their position,
                // scale and visibility, and MolesUI tints them.
                var d = Orb(_mcPileRoot, "Grain " + (i + 1), Vector3.zero, 0.12f,
                    Color.white, default);
                _mcBalls.Add(d.transform);
            }

            // — the GAS VOLUME · one mole of any gas takes 22.4 L at STP
            _mcGasRoot = Node("Gas Volume", _mcRoot, false).transform;
            _mcGasRoot.localPosition = new Vector3(1.9f, -1.47f, 0);
            _mcCube = Part3D(_mcGasRoot, "Glass Cube", BoxMesh, GlassMat,
                new Vector3(0, 0.6f, 0), Vector3.one * 1.2f, Hex("cfe6ff", 0.16f), default).transform;
            for (int i = 0; i < 26; i++)
            {
                var d = Orb(_mcGasRoot, "Gas " + (i + 1), Vector3.zero, 0.06f, Color.white, default);
                // Each gas dot starts somewhere inside a radius-0.4 sphere, moving in a random
                // unit direction. UpdateMoles moves it and bounces it off the cube walls.
                _mcGas.Add(new GasDot { t = d.transform, p = Random.insideUnitSphere * 0.4f,
                    v = Random.onUnitSphere });
            }
            _mcVol = Label(_mcRoot, "", Hex("a5d8ff"), 2.4f, "Volume Label", false);

            // — the floating READOUT · particle count + name
            _mcCount = Label(_mcRoot, "", Hex("ffe066"), 2.6f, "Count Label", false);
            _mcCount.transform.localPosition = new Vector3(0, 1.45f, 0);
            _mcTitle = Label(_mcRoot, "", CLabel, 3.4f, "Name Label", false);
            _mcTitle.transform.localPosition = new Vector3(0, 2.3f, 0);
            // Both stages assign the shared _result3D, so it points at the label of whichever
            // stage was built last.
            _result3D = ResultLabel(_mcRoot, 1.95f, 9f);
        }
        void McMolecule()
        {
            // Runs before the null check, so switching substance always removes the previous
            // molecule, even when there is no stage to rebuild into.
            Wipe(ref _mcMol);
            if (_mcRoot == null) return;
            var atoms = McCur.atoms;
            // Shrink a big molecule to fit the bench, capped at 2.2×.
            float scl = Mathf.Min(2.2f, 0.9f / Mathf.Max(0.35f, MolSize(atoms)));
            // Example for the scale above: a MolSize of 1.8 gives 0.9 / 1.8 = 0.5. A MolSize of
            // 0.2 is raised to 0.35, giving about 2.57, which is then capped at 2.2.
            _mcMol = Molecule(_mcRoot, "Molecule " + McCur.f, atoms, scl,
                new Vector3(0, 0.45f, 0));
        }
        void BuildMolesControls(Transform content)
        {
            var card = VBox(content, 10, "Moles Panel");
            Section(card, "পদার্থ বেছে নিন");
            _mcSubs = PillFlow(card, "Substance Buttons", Subs.Length, 1, 16, i =>
            {
                // The "n_sub" and "n_amt" keys are the ones MolesGuide looks up in _gDone to
                // decide which hint to show next.
                Done("n_sub");
                _mcSub = i;
                McMolecule(); MolesUI();
            });
            for (int i = 0; i < Subs.Length; i++) SetPillText(_mcSubs[i], Formula(Subs[i].f));

            // Slider values are rounded to one decimal: 1.27 becomes 12.7, then 13, then 1.3 mole.
            // The slider runs from McPerBall to 3.
            _mcAmt = SliderRow(card, "পরিমাণ (মোল)", out _mcSlider, McPerBall, 3f,
                Hex("ffd43b"), v => { Done("n_amt"); _mcMoles = Mathf.Round(v * 10f) / 10f; MolesUI(); });
            _mcQuick = PillFlow(card, "Quick Amounts", 3, 1, 15, i =>
            {
                Done("n_amt");
                // This index-to-amount mapping (0.5, 1, 2) must match the one MolesUI uses to
                // highlight the active quick pill.
                _mcMoles = i == 0 ? 0.5f : i == 1 ? 1f : 2f;
                // Setting the value without notify keeps the slider's own callback from firing and
                // re-rounding the amount.
                if (_mcSlider) _mcSlider.SetValueWithoutNotify(_mcMoles);
                MolesUI();
            });
            SetPillText(_mcQuick[0], "০.৫ মোল");
            SetPillText(_mcQuick[1], "১ মোল");
            SetPillText(_mcQuick[2], "২ মোল");

            var card2 = Card(card, "Mole Readout", CPanelCard, 12f,
                new RectOffset(12, 12, 10, 12), 6);
            SectionHeader(card2, "হিসাব", "N<sub>A</sub> = ৬.০২৩ × ১০<sup>২৩</sup>");
            _mcMass = InfoRow(card2, Hex("dee2e6"), "ভর (m = n × M)", "", CInk);
            _mcN = InfoRow(card2, Hex("ffe066"), "কণার সংখ্যা", "", CInk);
            _mcV = InfoRow(card2, Hex("a5d8ff"), "STP-তে আয়তন", "", CInk);
            NoteCard(card, out _mcMsg);
            _mcAsk = MakeAsk(card, "Moles Ask", NQuiz);
            Pause(card);
            _ctrlRoots[Part] = card.gameObject;
        }
        void BuildMolesInfo(Transform content)
        {
            var card = VBox(content, 12f, "Moles Info");
            InfoHeader(card, "অ্যাভোগেড্রো সংখ্যা", PartTags[1],
                "এক মোল মানে ৬.০২৩ × ১০<sup>২৩</sup>টি কণা");
            var b1 = InfoBlock(card, "Intro");
            InfoText(b1, "যেমন এক ডজন মানে ১২টি, তেমনি <b>এক মোল</b> মানে "
                + "<b>৬.০২৩ × ১০<sup>২৩</sup>টি</b> নির্দিষ্ট কণা (পরমাণু, অণু বা সংকেত একক)। "
                + "কোনো পদার্থের আণবিক ভরকে গ্রামে প্রকাশ করলে যে ভর পাওয়া যায় সেটিই তার "
                + "<b>এক মোল</b>, একে <b>মোলার ভর</b> বলে।",
                18f, CInk, "Body");
            Table(card, "Molar Mass Table", "এক মোল কত ভারী", NHead, NRows, 1f);
            PointCards(card, NPoints);
            ExampleCards(card, NExamples);
            _panes[Part] = card.gameObject;
        }
        void ResetMoles()
        {
            AskReset(_mcAsk);
            // Starts on substance index 3 at 1 mole. _mcShown is also set to 1, so the pile and
            // cube snap to the new amount instead of easing toward it.
            _mcSub = 3; _mcMoles = 1f; _mcShown = 1f;
            if (_mcSlider) _mcSlider.SetValueWithoutNotify(_mcMoles);
            McMolecule(); MolesUI();
        }

        // ── 2. any formula → moles · grams → moles → particles, live
        void MolesUI()
        {
            var s = McCur;                                        // substance
            // Example: n = 2 with M = 18 gives a mass of 36 g, a count of 1.2046e24 particles and,
            // for a gas, 44.8 L.
            float n = _mcMoles, mass = n * s.M;                   // n mole ·  m = n × M
            if (_mcSubs != null)
                for (int i = 0; i < _mcSubs.Count; i++) SetPillOn(_mcSubs[i], i == _mcSub);
            if (_mcQuick != null)
                for (int i = 0; i < 3; i++)
                    SetPillOn(_mcQuick[i], Mathf.Abs(n - (i == 0 ? 0.5f : i == 1 ? 1f : 2f)) < 0.01f);
            SetText(_mcAmt, Num(n, 1) + " মোল");
            SetText(_mcMass, Num(n, 1) + " × " + Num(s.M, 1) + " = <b>" + Num(mass, 2) + " গ্রাম</b>");
            SetText(_mcN, Sci(n * 6.023e23) + "টি " + s.entity);
            SetText(_mcV, s.gas ? "<b>" + Num(n * 22.4, 2) + " লিটার</b>"
                : "প্রযোজ্য নয় (গ্যাস নয়)");
            string m = s.gas
                ? "<b>" + Formula(s.f) + "</b> গ্যাস: " + Num(n, 1) + " মোল = " + Num(mass, 2)
                  + " গ্রাম = " + Num(n * 22.4, 1) + " লিটার (STP)। গ্যাস বদলে দেখুন, "
                  + "আয়তন একই থাকে কিন্তু ভর বদলায়!"
                : "<b>" + s.name + "</b>-এর এক মোল = " + Num(s.M, 1) + " গ্রাম। এর কণা হলো <b>"
                  + s.entity + "</b>।";
            Note(_mcMsg, m, 0);

            SetLabel(_mcTitle, s.name + " (" + Formula(s.f) + ") · " + Num(n, 1) + " মোল", CLabel);
            SetLabel(_mcScale, Num(mass, 2) + " g", Hex("8ce99a"));
            SetLabel(_mcCount, "N = " + Sci(n * 6.023e23) + "টি " + s.entity, Hex("ffe066"));
            SetLabel(_mcVol, s.gas ? Num(n * 22.4, 1) + " লিটার" : "", Hex("a5d8ff"));

            // grains + gas dots in the substance's colour
            var c = Hex(s.hex);
            foreach (var d in _mcBalls)
                if (d) Tint(d.GetComponent<MeshRenderer>(), c, c * 0.15f);
            foreach (var g in _mcGas)
                if (g.t) Tint(g.t.GetComponent<MeshRenderer>(), c, c * 0.3f);
            // Hiding the gas root for non-gases also makes UpdateMoles skip the whole cube and dot
            // animation.
            if (_mcGasRoot) _mcGasRoot.gameObject.SetActive(s.gas);
            ShowTip("প্রতিটি দানা = <b>০.১ মোল</b>। দানা বাড়লে ভর বাড়ে n × M হারে।");
            UpdateBadge();
        }
        // ── MOLES LIVE
        void UpdateMoles(float dt, float raw)
        {
            float now = Time.time;
            // The shown amount eases toward the target and each new grain swells in from nothing.
            _mcShown = Mathf.MoveTowards(_mcShown, _mcMoles, raw * 2.5f);
            // Example: a tally of 3.4 fully grows grains 0–2, grows grain 3 to 0.4 of full size,
            // and hides grain 4 onwards.
            float tally = _mcShown / McPerBall;                // fractional grains on the pan
            for (int i = 0; i < _mcBalls.Count; i++)
            {
                var d = _mcBalls[i];
                if (d == null) continue;
                float k = Mathf.Clamp01(tally - i);            // 0..1 grown
                bool on = k > 0.01f;
                if (d.gameObject.activeSelf != on) d.gameObject.SetActive(on);
                if (!on) continue;
                // Grains 0–7 sit eight to a circle of radius 0.55 at y 0.08. Grains 8–17 sit ten
                // to a circle of radius 0.28 at y 0.26. The ring × 0.4 angle offset staggers each
                // ring against the one below.
                int ring = i < 8 ? 0 : i < 18 ? 1 : 2;         // base · middle · top
                int step = ring == 0 ? i : ring == 1 ? i - 8 : i - 18;
                int cap = ring == 0 ? 8 : ring == 1 ? 10 : 12;
                float a = step * Mathf.PI * 2f / cap + ring * 0.4f;
                float rad = ring == 2 ? 0f : ring == 1 ? 0.28f : 0.55f;
                float y = ring == 0 ? 0.08f
                        : ring == 1 ? 0.26f : 0.42f + (step % 4) * 0.05f;   // base ring: flat on the pan
                // This overrides the zero radius set above for the top ring. Top grains cycle
                // through radius 0, 0.12 and 0.24, and climb in 0.05 steps from y 0.42 to 0.57.
                if (ring == 2) rad = 0.12f * (step % 3);
                d.localPosition = new Vector3(Mathf.Cos(a) * rad, y, Mathf.Sin(a) * rad);
                d.localScale = Vector3.one * 0.24f * k;
            }

            // the gas cube's edge follows the shown amount
            if (_mcGasRoot && _mcGasRoot.gameObject.activeSelf)
            {
                // The edge is the cube root of n, so the cube's volume scales with n. For example,
                // 1 mole gives 1.25 and 2 moles gives about 1.575. The 0.02 floor keeps the edge
                // at about 0.34 instead of zero.
                float e = 1.25f * Mathf.Pow(Mathf.Max(0.02f, _mcShown), 1f / 3f);    // volume ∝ n
                if (_mcCube) { _mcCube.localScale = Vector3.one * e;
                    // Raising the cube by half its edge keeps its base on the bench while it
                    // grows.
                    _mcCube.localPosition = new Vector3(0, e * 0.5f, 0); }
                // Positioned in _mcRoot space: the gas root sits at (1.9, −1.47), so the volume
                // label floats 0.3 above the cube's top face.
                if (_mcVol) _mcVol.transform.localPosition = new Vector3(1.9f, -1.47f + e + 0.3f, 0);
                // The wall for dot centres is half the edge less 0.07, so dots stay inside the
                // glass.
                float k = e * 0.5f - 0.07f;
                // Shows about eight dots per mole, clamped to 1–26. For example, 1 mole shows 8
                // dots and 3 moles shows 24.
                int vis = Mathf.Clamp(Mathf.RoundToInt(_mcShown * 8f), 1, _mcGas.Count);
                for (int i = 0; i < _mcGas.Count; i++)
                {
                    var g = _mcGas[i];
                    bool on = i < vis;
                    if (g.t.gameObject.activeSelf != on) g.t.gameObject.SetActive(on);
                    if (!on) continue;
                    g.p += g.v * dt * 1.4f;
                    // Walls are relative to the live cube, which swells with n.
                    for (int j = 0; j < 3; j++)
                        if (Mathf.Abs(g.p[j]) > k) { g.p[j] = Mathf.Sign(g.p[j]) * k; var v = g.v; v[j] = -v[j]; g.v = v; }
                    g.t.localPosition = g.p + new Vector3(0, e * 0.5f, 0);
                }
            }

            if (_mcMol)
            {
                _mcSpin += dt * 40f;
                // Turns 40° per second about the vertical axis, with a slow ±15° tilt on x. The
                // Wave call below bobs it around its base height of 0.45.
                _mcMol.localRotation = Quaternion.Euler(15f * Mathf.Sin(now * 0.7f), _mcSpin, 0);
                _mcMol.localPosition = new Vector3(0, 0.45f + Wave(now, 1.4f, 0.06f, 0), 0);
            }
        }
        // Badge: formula · n mole = mass.
        string MolesBadge()
        {
            // Example: 0.5 mole of a substance with M = 44 reads "0.5 মোল = 22.00 গ্রাম", using
            // the formula from Formula.
            return Formula(McCur.f) + " · " + Num(_mcMoles, 1) + " মোল = "
                + Num(_mcMoles * McCur.M, 2) + " গ্রাম";
        }

        // ── HINTS
        void MolesGuide()
        {
            // Hints follow a fixed order: first the amount slider, then the substance buttons,
            // then the quiz guide. "none" is shown once AskGuide has nothing left to point at.
            if (!_gDone.Contains("n_amt"))
            { Hint("n_amt", null, _mcSlider ? (RectTransform)_mcSlider.transform : null); return; }
            if (!_gDone.Contains("n_sub")) { Hint("n_sub", null, FlowOf(_mcSubs)); return; }
            if (!AskGuide(_mcAsk)) Hint("none", null);
        }


        // ╔═══════════════ PART 2 · PROBLEMS ═══════════════╗
        // ── PROBLEMS STAGE · a chalkboard that writes out the solution
        Problem MpCur { get { return MoleContent.MProblems[_mpCat][_mpIdx]; } }
        void ClearProblemRefs()
        {
            _mpRoot = _mpStamp = null;
            _mpTitle = _mpGiven = _mpAnswer = null;
            _mpLines.Clear(); _mpChalk.Clear();
            _mpCats = _mpOpts = null;
            _mpPrev = _mpNext = _mpAll = _mpStep = null;
            _mpQ = _mpCount = _mpSteps = _mpMsg = null; _mpOptCol = null;
            _mpAsk = null;
        }
        TextMeshPro BoardLine(Transform parent, string objName, float y, float size, Color c)
        {
            var t = Label(parent, "", c, size, objName, false);
            t.alignment = TextAlignmentOptions.Left;
            t.rectTransform.sizeDelta = new Vector2(5.8f, size * 0.16f);
            // Just in front of the board face.
            t.transform.localPosition = new Vector3(0, y, -0.09f);
            return t;
        }
        void BuildProblemsStage()
        {
            _mpRoot = Node("Problem Board", _view, true).transform;
            Box(_mpRoot, "Frame", Vector3.zero, new Vector3(6.7f, 4f, 0.14f),
                Hex("8d5a2b"), default);                                  // wooden frame
            Box(_mpRoot, "Board", new Vector3(0, 0, -0.04f),
                new Vector3(BoardW, BoardH, 0.1f), Hex("2f6b55"), default);
            Box(_mpRoot, "Chalk Tray", new Vector3(0, -2.05f, -0.18f),
                new Vector3(4.48f, 0.08f, 0.3f), Hex("a0703c"), default);
            // chalk in working colours + a duster
            string[] chalkHex = { "f8f9fa", "ffe066", "ff8787", "74c0fc" };
            for (int i = 0; i < chalkHex.Length; i++)
            {
                // The four chalks lie at x −1.6, −1.1, −0.6 and −0.1 along the tray. Their colours
                // come from chalkHex.
                var ch = Cyl(_mpRoot, "Chalk " + (i + 1),
                    new Vector3(-1.6f + i * 0.5f, -1.97f, -0.2f), 0.04f, 0.32f,
                    Hex(chalkHex[i]), default);
                ch.transform.localRotation = Quaternion.Euler(0, 0, 90);  // lie it flat
                _mpChalk.Add(ch.transform);
            }
            Box(_mpRoot, "Duster", new Vector3(1.7f, -1.95f, -0.2f),
                new Vector3(0.6f, 0.14f, 0.22f), Hex("495057"), default);

            _mpGiven = BoardLine(_mpRoot, "Given Line", 1.43f, 2.6f, Hex("ffe066"));
            Box(_mpRoot, "Rule", new Vector3(0, 1.13f, -0.1f),
                new Vector3(5.8f, 0.015f, 0.01f), Hex("f8f9fa", 0.5f), default);
            for (int i = 0; i < BoardLines; i++)
                _mpLines.Add(BoardLine(_mpRoot, "Step Line " + (i + 1),
                    0.8f - i * 0.48f, 2.4f, Hex("f1f3f5")));
            _mpAnswer = BoardLine(_mpRoot, "Answer Line", -1.53f, 2.6f, Hex("8ce99a"));

            var st = Ring(_mpRoot, "Solved Stamp", 0.42f, 0.06f, CGood, false);  // the ✓
            _mpStamp = st.transform;
            _mpStamp.localRotation = Quaternion.Euler(90, 0, 0);
            _mpStamp.localPosition = new Vector3(2.55f, -1.25f, -0.12f);
            _mpTitle = Label(_mpRoot, "", CLabel, 3.4f, "Name Label", false);
            _mpTitle.transform.localPosition = new Vector3(0, 2.45f, 0);
            _result3D = ResultLabel(_mpRoot, 2.1f, 9f);
        }
        void BuildProblemsControls(Transform content)
        {
            var card = VBox(content, 10, "Problems Panel");
            Section(card, "বিষয় বেছে নিন");
            // Choosing a topic always opens its first problem.
            _mpCats = PillFlow(card, "Topic Buttons", MoleContent.MCats.Length, 1, 15, i =>
            {
                Done("m_cat");
                ProblemOpen(i, 0);
            });
            for (int i = 0; i < MoleContent.MCats.Length; i++)
                SetPillText(_mpCats[i], MoleContent.MCats[i]);

            var qc = Card(card, "Problem Card", CPanelCard, 12f,
                new RectOffset(12, 12, 10, 12), 8);
            var head = HBox(qc, 8f, TextAnchor.MiddleLeft, "Problem Header");
            _mpCount = Txt(head, "", 14f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Count"); if (_fresh) Flex(_mpCount.gameObject, 1f);
            // Prev and Next rely on ProblemOpen's clamp. Pressing Prev on the first problem
            // reopens it, which also clears the current pick and the shown steps.
            _mpPrev = MakePill(head, "আগের", 1, () => ProblemOpen(_mpCat, _mpIdx - 1), 14f);
            _mpNext = MakePill(head, "পরের", 1, () => ProblemOpen(_mpCat, _mpIdx + 1), 14f);
            _mpQ = InfoText(qc, "", 17f, CInk, "Question");
            _mpOptCol = VBox(qc, 6, "Answers");
            _mpOpts = new List<Pill>();
            for (int i = 0; i < 3; i++)
            {
                // Copying i matters: the lambda captures the variable, and the loop's i would read
                // 3 by the time any button is pressed.
                int ci = i;
                var p = MakePill(_mpOptCol, "", 1, () => ProblemPick(ci), 16f);
                WidePill(p);
                _mpOpts.Add(p);
            }
            NoteCard(card, out _mpMsg);

            var card2 = Card(card, "Solution Card", CPanelCard, 12f,
                new RectOffset(12, 12, 10, 12), 8);
            SectionHeader(card2, "সমাধান", "বোর্ডে দেখুন");
            _mpSteps = InfoText(card2, "", 16f, CStageInk, "Steps");
            var act = HBox(card2, 8f, TextAnchor.MiddleLeft, "Solution Actions");
            _mpStep = MakePill(act, "পরের ধাপ", 0, () => ProblemStep(), 16f);
            // Reveals every step at once by setting _mpShown to the full step count.
            _mpAll = MakePill(act, "সব ধাপ", 1, () => { Done("m_step"); _mpShown = MpCur.steps.Length; ProblemUI(); }, 15f);
            _mpAsk = MakeAsk(card, "Problems Ask", MQuiz);
            Pause(card);
            _ctrlRoots[Part] = card.gameObject;
        }
        void BuildProblemsInfo(Transform content)
        {
            var card = VBox(content, 12f, "Problems Info");
            InfoHeader(card, "ধাপে ধাপে হিসাব", PartTags[0], "সূত্র চিনে সমস্যা সমাধান");
            var b1 = InfoBlock(card, "Intro");
            InfoText(b1, "রাসায়নিক গণনার প্রায় সব সমস্যা <b>মোল</b> দিয়ে জোড়া। ভর, কণার সংখ্যা, গ্যাসের আয়তন বা দ্রবণের ঘনমাত্রা যেটাই দেওয়া থাক, আগে <b>মোলে</b> রূপান্তর করুন, তারপর যা চাওয়া হয়েছে সেটিতে যান।", 18f, CInk, "Body");
            Table(card, "Formula Table", "কাজের সূত্রগুলো", MHead, MRows, 1.3f);
            PointCards(card, MPoints);
            ExampleCards(card, MExamples);
            _panes[Part] = card.gameObject;
        }
        /// <summary>
        /// Opens the first problem of the first topic.
        /// </summary>
        void ResetProblems() { AskReset(_mpAsk); ProblemOpen(0, 0); }

        // ── 3. see the method, pick it, then build the board — ধাপে ধাপে
        void ProblemOpen(int cat, int idx)
        {
            // Clamping both indices keeps out-of-range requests from Prev/Next or the topic
            // buttons inside the problem tables.
            _mpCat = Mathf.Clamp(cat, 0, MoleContent.MProblems.Length - 1);
            _mpIdx = Mathf.Clamp(idx, 0, MoleContent.MProblems[_mpCat].Length - 1);
            // Clears the pick, hides all steps and resets the stamp timer, so each problem starts
            // unanswered.
            _mpPick = -1; _mpShown = 0; _mpStampT = -1f;
            Note(_mpMsg, "", 0);
            ProblemUI();
        }
        void ProblemPick(int i)
        {
            // Once the correct option has been picked, later presses are ignored. After a wrong
            // pick, another option can still be chosen.
            if (_mpPick == MpCur.ok) return;
            _mpPick = i; Done("m_pick");
            if (i == MpCur.ok)
            {
                Note(_mpMsg, "<b>সঠিক!</b> এবার ধাপগুলো দেখে মিলিয়ে নিন কীভাবে উত্তর এল।", 1);
                // The flash shows the problem's answer text for 2.2.
                ShowFlash("সঠিক উত্তর!", MpCur.answer, 2.2f);
            }
            else Note(_mpMsg, "<b>মেলেনি।</b> \"পরের ধাপ\" চেপে সমাধানটা দেখুন, তারপর আবার বেছে নিন।", 2);
            ProblemUI();
        }

        void ProblemStep()
        {
            Done("m_step");
            // Capped at the number of steps. Pressing it after the last step only refreshes the
            // board, though "m_step" is still marked done.
            if (_mpShown < MpCur.steps.Length) _mpShown++;
            ProblemUI();
        }
    }
}
