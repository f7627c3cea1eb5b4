/*
 * Runs a two-mode energy lab scene: in bond mode an energy slider shakes two atoms until their
 * bond breaks, and in intermolecular mode a temperature slider moves each substance column between
 * solid, liquid and gas. BuildSrcStage must run before ResetSrc, because SetSrMode switches the
 * bond and intermolecular roots it creates. Energy input goes through SrSetEnergy, which breaks or
 * re-forms the current bond and logs each break. Temperature input goes through SrSetTemp, which
 * recomputes every column's state and announces each first transition to gas. SrAsk and SrUI read
 * _srMode, _srPick, _srLog and _srGas to refresh the guess prompt and the next-step pointer, and
 * UpdateSrc animates both models every frame from the same fields.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// 2. রসায়ন — অষ্টম অধ্যায় · শক্তির রূপান্তর.
// দুটি মডেল: (১) বন্ধন শক্তি — কোন বন্ধন ভাঙতে বেশি শক্তি দরকার;
// (২) আন্তঃআণবিক শক্তি — H₂ → HCl → H₂O কেন ক্রমে শক্তিশালী।

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    public partial class ChemEnergyLab : MonoBehaviour
    {
        // ==================== 2.B — বন্ধন ও আন্তঃআণবিক শক্তি ====================

        void ClearSrcRefs()
        {
            // Forgets every cached scene and UI handle; the column label array keeps its length
            // and only its slots are set to null.
            _srSticks.Clear(); _srGrains.Clear(); _srMeters.Clear(); _srRows.Clear();
            _srModes = _srBondPills = null; _srAsk = null;
            _srAdd = _srRejoin = _srHeat = _srCool = null;
            _srA = _srB = null;
            for (int i = 0; i < _srColLabels.Length; i++) _srColLabels[i] = null;
        }

        void BuildSrcStage()
        {
            // The bond and intermolecular roots start inactive under an active parent; SetSrMode
            // turns exactly one of them on.
            _srRoot = Node("Source Model", _view, true).transform;
            _srBondRoot = Node("Bond Model", _srRoot, false).transform;
            _srInter = Node("Intermolecular Model", _srRoot, false).transform;

            // A single hot plate spans all columns; UpdateSrc retints its colour and emission from
            // the current temperature.
            _srPlate = Solid(_srInter, "Hot Plate", BoxMesh, Lit("hot_plate", Hex("495057"), 0.6f, 0.55f, Hex("ff2200") * 0.02f),
                new Vector3(0f, -1.68f, 0f), new Vector3(10.2f, 0.14f, 2.5f), Quaternion.identity, false);

            for (int c = 0; c < SrSubs.Length; c++)
            {
                Substance s = SrSubs[c];
                // Columns sit 2.5 apart starting at -3.75, so c = 0..3 gives x = -3.75, -1.25,
                // 1.25, 3.75. SrSetTemp and UpdateSrc repeat this formula, so all three must
                // change together.
                float x = -3.75f + c * 2.5f;
                Transform col = Node("Column " + c, _srInter, false).transform;
                col.localPosition = new Vector3(x, 0.3f, 0f);
                BoxEdges(col, new Vector3(1.1f, 1.85f, 1.0f), Hex("9fb3ff", 0.35f), 0.02f);
                Solid(col, "Glass", BoxMesh, Glass("column_glass", Hex("d0e4ff", 0.05f), 0.95f, Color.black),
                    Vector3.zero, new Vector3(2.2f, 3.7f, 2f), Quaternion.identity, false);

                TextMeshPro head = Label(_srInter, s.name, Color.white, 5.2f, "Name " + c, false);
                head.fontStyle = FontStyles.Bold;
                head.transform.localPosition = new Vector3(x, 2.55f, 0f);
                // The state label starts empty; SrSetTemp fills in its text and colour.
                _srColLabels[c] = Label(_srInter, "", CMuted, 3.6f, "State " + c, false);
                _srColLabels[c].transform.localPosition = new Vector3(x, 2.12f, 0f);

                // A substance with no sp is built as an ionic lattice, with a note and loose
                // Na+/Cl- atoms instead of molecules.
                if (s.sp == null)
                {
                    TextMeshPro note = Label(_srInter, "আয়ন, অণু নয়", CGold, 3.4f, "Ion Note", false);
                    note.transform.localPosition = new Vector3(x, -2.15f, 0f);
                }

                // Grains fill a 2 × 2 footprint layer by layer, so 8 molecules make 2 layers and
                // 16 ions make 4 layers.
                int n = s.sp != null ? 8 : 16;
                for (int i = 0; i < n; i++)
                {
                    Transform t;
                    if (s.sp != null)
                    {
                        Mol m = MkMol(_srInter, s.sp, null);
                        m.g.localScale = Vector3.one * 0.55f;
                        t = m.g;
                    }
                    else
                    {
                        // Adding i / 4 flips the pattern on each layer: i = 0..3 gives Na, Cl, Na,
                        // Cl, and i = 4..7 gives Cl, Na, Cl, Na.
                        bool na = (i + i / 4) % 2 == 0;
                        t = Atom(_srInter, na ? "Na+" : "Cl-", na ? "Na" : "Cl", na ? 0.13f : 0.19f, false).transform;
                    }
                    // For example, i = 5 gives ix = 1, iz = 0 and iy = 1: the right-front slot of
                    // the second layer.
                    int ix = i % 2, iz = (i / 2) % 2, iy = i / 4;
                    float sp = s.sp != null ? 0.55f : 0.36f;
                    Vector3 home = new Vector3(x + (ix - 0.5f) * sp, -1.3f + iy * sp, (iz - 0.5f) * sp);
                    t.localPosition = home;
                    // Each grain's home is its solid spot and liq is a random liquid target near
                    // the floor. v is a unit direction used as a gas, and ph is a phase offset for
                    // the solid jiggle.
                    _srGrains.Add(new Grain { t = t, col = c, home = home, mol = s.sp != null, ph = Rnd(0f, 6f),
                        liq = new Vector3(x + Rnd(-0.85f, 0.85f), -1.42f + Rnd(0f, 0.12f), Rnd(-0.8f, 0.8f)),
                        v = Random.onUnitSphere,
                    });
                }
            }

            // The 3D result label hangs above the whole source stage.
            _result3D = ResultLabel(_srRoot, 2.9f, 8f);
        }

        Thermo MakeThermo(Transform parent, Vector3 pos)
        {
            // The bulb and the mercury column share one material, and the reading starts at 25°C.
            Thermo th = new Thermo { g = Node("Thermometer", parent, false).transform };
            th.g.localPosition = pos;
            Solid(th.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", 0.22f), 0.95f, Color.black),
                Vector3.zero, new Vector3(0.26f, 3f, 0.26f), Quaternion.identity, false);
            Material mercMat = Lit("mercury", Hex("e03131"), 0.8f, 0.2f, Hex("e03131") * 0.4f);
            Ball(th.g, "Bulb", 0.24f, () => mercMat, false).transform.localPosition = new Vector3(0f, -1.6f, 0f);
            th.merc = Solid(th.g, "Mercury", CylMesh, mercMat, Vector3.zero, new Vector3(0.13f, 1f, 0.13f), Quaternion.identity, false).transform;
            th.label = Label(th.g, "", Color.white, 4.2f, "Reading", false);
            th.label.fontStyle = FontStyles.Bold;
            th.label.transform.localPosition = new Vector3(0f, 1.95f, 0f);
            SetThermo(th, 25f);
            return th;
        }

        static void SetThermo(Thermo th, float v)
        {
            // Returns early if there is no thermometer or its mercury transform is gone.
            if (th == null || !th.merc) return;
            th.value = v;
            // Column height is v / 50 × 2.6, with a floor of 0.05: 25°C gives 1.3 and 50°C gives
            // 2.6. Zero or negative readings show the minimum stub.
            float h = Mathf.Max(0.05f, v / 50f * 2.6f);
            th.merc.localScale = new Vector3(0.13f, h, 0.13f);
            // Shifting the column by half its height keeps its base fixed at -1.5, so it grows
            // upward.
            th.merc.localPosition = new Vector3(0f, -1.5f + h * 0.5f, 0f);
            if (th.label) th.label.text = P(EnergyContent.Bn(Mathf.RoundToInt(v)) + "°C");
        }

        Transform MakeDropper(Transform parent, Vector3 pos)
        {
            // Builds a glass tube and a cone tip turned 180° to point down, topped by a squashed
            // rubber bulb.
            Transform d = Node("Dropper", parent, false).transform;
            d.localPosition = pos;
            Solid(d, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f, Color.black),
                Vector3.zero, new Vector3(0.14f, 1.6f, 0.14f), Quaternion.identity, false);
            Solid(d, "Tip", ConeMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f, Color.black),
                new Vector3(0f, -0.8f, 0f), new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(180f, 0f, 0f), false);
            Transform bulb = Ball(d, "Bulb", 0.2f, () => Lit("rubber", Hex("343a40"), 0.35f, 0f, Color.black), false).transform;
            bulb.localPosition = new Vector3(0f, 0.95f, 0f);
            bulb.localScale = new Vector3(0.36f, 0.5f, 0.36f);
            return d;
        }

        // 12 edges of a box, coloured
        void BoxEdges(Transform parent, Vector3 half, Color c, float width)
        {
            // Bits 0, 1 and 2 of i pick the sign on x, y and z. For example, i = 5 (binary 101)
            // gives (+x, -y, +z).
            Vector3[] v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            // Each pair differs in exactly one bit: the first four edges run along x, the next
            // four along y and the last four along z.
            int[,] e = { { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
            for (int i = 0; i < 12; i++)
            {
                LineRenderer l = Line(parent, "Edge", c, width, false);
                l.positionCount = 2;
                l.SetPosition(0, v[e[i, 0]]);
                l.SetPosition(1, v[e[i, 1]]);
            }
        }

        MeshRenderer Ion(Transform parent, string text, Color c, float r)
        {
            // The material name is built from the colour key, so ions of the same colour ask Lit
            // for the same name.
            MeshRenderer ball = Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, 0.75f, 0.05f, c * 0.12f), false);
            TextMeshPro tlb = Label(parent, text, Color.white, r * 7.5f, "Ion Label", false);
            tlb.fontStyle = FontStyles.Bold;
            // The label is registered with its ball in _letters so the two stay paired.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(tlb, ball.transform));
            return ball;
        }

        static Color PhColor(float ph)
        {
            // The colour is piecewise linear over pH stops 1 to 13 in steps of 2, and values
            // outside that range take the end colours.
            float[] stop = { 1f, 3f, 5f, 7f, 9f, 11f, 13f };
            string[] col = { "e03131", "f76707", "fab005", "40c057", "1c7ed6", "5f3dc4", "862e9c" };
            if (ph <= stop[0]) return Hex(col[0]);
            for (int i = 1; i < stop.Length; i++)
                if (ph <= stop[i]) return Color.Lerp(Hex(col[i - 1]), Hex(col[i]), (ph - stop[i - 1]) / (stop[i] - stop[i - 1]));
            return Hex(col[col.Length - 1]);
        }

        // স্লাইডার → তাপমাত্রা (°C): 0..500 → −273°C..100°C; তারপর 500..1000 → 100°C..1500°C
        static float SrMap(float v) { return v <= 500f ? -273f + v / 500f * 373f : 100f + (v - 500f) / 500f * 1400f; }
        /// <summary>
        /// Inverse of SrMap, with the knee at slider 500 ↔ 100°C. For example, SrMap(250) = -86.5
        /// and SrUnmap(-86.5) = 250; SrMap(750) = 800.
        /// </summary>
        static float SrUnmap(float t) { return t <= 100f ? (t + 273f) / 373f * 500f : 500f + (t - 100f) / 1400f * 500f; }

        /// <summary>
        /// Every bond stick is created with this material, and UpdateSrc then tints it toward pink
        /// as energy rises.
        /// </summary>
        Material HotBond { get { return Lit("bond_hot", Hex("dee2e6"), 0.75f, 0.3f, Hex("f06aa8") * 0.02f); } }

        void ResetSrc()
        {
            // Clears guesses, the break log and the gas set so both modes start over.
            _srPick.Clear(); _srLog.Clear(); _srGas.Clear();
            _srGasCount = 0;
            // Bond index 5 is the first bond shown; it is also the bond SrPick treats as the right
            // guess.
            _srBi = 5;
            SetSrMode(0);
        }

        // ==================== BOND ENERGY ====================
        void SetSrMode(int m)
        {
            // The mode is stored first because SrAsk, SrUI and SrcBadge read _srMode.
            _srMode = m;
            MarkModes(_srModes, m);
            _srBondRoot.gameObject.SetActive(m == 0);
            _srInter.gameObject.SetActive(m == 1);
            // Each panel is null-checked, so a missing box is simply skipped.
            foreach (RectTransform r in new[] { _srBondBox, _srEnergyBox, _srLogBox })
                if (r) r.gameObject.SetActive(m == 0);
            foreach (RectTransform r in new[] { _srTempBox, _srTableBox, _srWarnBox })
                if (r) r.gameObject.SetActive(m == 1);
            SetText(_srBody, m == 0
                ? "<b>বন্ধন শক্তি:</b> একটি পরমাণু আরেকটির সাথে যে আকর্ষণে যুক্ত থাকে। NaCl-এ আয়নিক, CO<sub>2</sub>-তে সমযোজী, লোহায় ধাতব বন্ধন। বন্ধন ভাঙতে ঠিক ততটুকু শক্তি দিতে হয়, যতটুকু বন্ধন শক্তি।"
                : "<b>আন্তঃআণবিক শক্তি:</b> আলাদা আলাদা অণু একে অপরকে যে টানে ধরে রাখে। H<sub>2</sub>, HCl আর H<sub>2</sub>O সমযোজী অণু, এদের গলা বা ফোটা মানে অণুগুলোর মাঝের এই টান ছিন্ন করা। H<sub>2</sub>-এর চেয়ে HCl-এর আন্তঃআণবিক শক্তি বেশি।");
            HideResult(); ResultTo3D("", 0);
            // Bond mode reloads the current bond from zero energy. Intermolecular mode empties the
            // gas set before SrSetTemp(-273), so gas announcements and their order numbers start
            // again from one.
            if (m == 0) { SetExtents(3.3f, 2.2f); SrLoadBond(_srBi); Note(_srMsg, "আগে অনুমান করুন, তারপর ধীরে ধীরে শক্তি দিন।", 0); }
            else { SetExtents(5.3f, 2.9f); _srGas.Clear(); _srGasCount = 0; SrSetTemp(-273f); SetTitle("তাপ বাড়ান: কে আগে গ্যাস হয়?", Color.white); Note(_srMsg, "আগে অনুমান করুন, তারপর তাপ বাড়ান।", 0); }
            // The prompt is refreshed before SrUI, which decides where to point from the guess
            // state.
            SrAsk(); SrUI();
        }

        void SrLoadBond(int i)
        {
            // Rebuilds both atoms at 2.6 × their radius and one stick per bond order, then resets
            // the break state.
            _srBi = i;
            BondKind b = SrBonds[i];
            ClearChildren(_srBondRoot);
            _srSticks.Clear();
            _srA = Atom(_srBondRoot, "Atom A", b.a, AR(b.a) * 2.6f, false).transform;
            _srB = Atom(_srBondRoot, "Atom B", b.b, AR(b.b) * 2.6f, false).transform;
            for (int k = 0; k < b.order; k++)
                _srSticks.Add(MeshObj(_srBondRoot, "Bond " + k, CylMesh, HotBond, Vector3.one, false));
            _srBroken = false; _srFly = 0f;
            // _srBroken is already false here, so SrSetEnergy(0) cannot call back into SrLoadBond.
            SrSetEnergy(0f);
            MarkChoice(_srBondPills, i);
            SetTitle(b.key + " বন্ধন", Color.white);
            SrUI();
        }

        void SrSetEnergy(float e)
        {
            // The 0..1000 range matches the meter scale in SrLogUI, which divides by 1000.
            _srEg = Mathf.Clamp(e, 0f, 1000f);
            if (_srEgSlider) _srEgSlider.SetValueWithoutNotify(_srEg);
            BondKind b = SrBonds[_srBi];
            SetText(_srEgText, EnergyContent.Bn(Mathf.RoundToInt(_srEg)) + " kJ/mol");
            // The bond breaks at be or above but re-forms only below 60% of be. For example, with
            // be = 400 it breaks at 400 and rejoins only below 240, so small slider moves near the
            // threshold don't flicker.
            if (!_srBroken && _srEg >= b.be) SrBreak();
            else if (_srBroken && _srEg < b.be * 0.6f) SrLoadBond(_srBi);
            SrCaption();
        }

        void SrCaption()
        {
            BondKind b = SrBonds[_srBi];
            if (_srBroken) { ShowTip("<b>" + b.key + "</b> ভাঙল! লেগেছে <b>" + EnergyContent.Bn(b.be) + " kJ/mol</b>"); return; }
            // f is the fraction of the breaking energy supplied. For example, 150 of 400 gives
            // 0.375, which shows as slight shaking; 0.5 or more shows as strong shaking.
            float f = _srEg / b.be;
            ShowTip("<b>" + b.key + "</b> বন্ধন · দেওয়া শক্তি " + EnergyContent.Bn(Mathf.RoundToInt(_srEg)) + " kJ/mol · "
                + (f <= 0f ? "স্থির আছে" : f < 0.5f ? "শুধু একটু কাঁপছে" : "জোরে কাঁপছে, এখনো ছেঁড়েনি"));
        }

        void SrBreak()
        {
            BondKind b = SrBonds[_srBi];
            // _srFly is the outward speed at the moment of breaking, and UpdateSrc decays it.
            // _srLog keeps the bond energy per index, and a repeat break overwrites the same
            // value.
            _srBroken = true; _srFly = 3f;
            _srLog[_srBi] = b.be;
            Burst(Vector3.zero, Hex("ffd43b"), 30, 2.6f, 0.18f, 0.8f);
            Celebrate(new Vector3(0f, 0.6f, 0f));
            SrLogUI();
            // The extra explanation appears only for double and triple bonds.
            string why = b.order == 3 ? " তিনটি বন্ধন (ত্রিবন্ধন), তাই এত শক্ত!"
                : b.order == 2 ? " দ্বিবন্ধন, একক বন্ধনের চেয়ে শক্ত।" : "";
            SetTitle(b.key + " ভাঙল!", Hex("8ce99a"));
            Note(_srMsg, "<b>" + b.key + "</b> ভাঙতে লাগল <b>" + EnergyContent.Bn(b.be) + " kJ/mol</b>।" + why + " আরেকটি বন্ধন বেছে তুলনা করুন।", 1);
            SrUI();
        }

        void SrLogUI()
        {
            // A bond that has never broken shows an empty meter and "?"; a broken one fills v /
            // 1000 of its meter.
            for (int i = 0; i < _srMeters.Count && i < SrBonds.Length; i++)
            {
                bool d = _srLog.TryGetValue(i, out int v);
                SetMeter(_srMeters[i], d ? v / 1000f : 0f, d ? EnergyContent.Bn(v) : "?");
            }
        }

        // ==================== INTERMOLECULAR ENERGY ====================

        int SrStateOf(int ci)
        {
            Substance s = SrSubs[ci];
            // Both boundaries are inclusive: at exactly bp a substance is already gas (2), and at
            // exactly mp it is liquid (1).
            return _srTemp >= s.bp ? 2 : _srTemp >= s.mp ? 1 : 0;
        }

        /// <summary>
        /// Negative temperatures get a minus sign in front of the converted absolute value.
        /// </summary>
        static string Deg(int t) { return (t < 0 ? "−" : "") + EnergyContent.Bn(Mathf.Abs(t)) + "°C"; }

        void SrSetTemp(float t)
        {
            // The clamp matches the SrMap range. SetValueWithoutNotify moves the slider without
            // firing its change event, so setting the temperature from code doesn't loop back in.
            _srTemp = Mathf.Clamp(t, -273f, 1500f);
            if (_srTempSlider) _srTempSlider.SetValueWithoutNotify(SrUnmap(_srTemp));
            int T = Mathf.RoundToInt(_srTemp);
            SetText(_srTempText, Deg(T));
            string line = "তাপমাত্রা " + Deg(T);
            for (int c = 0; c < SrSubs.Length; c++)
            {
                int st = SrStateOf(c);
                line += " · " + SrSubs[c].name + ": <b>" + SrState[st] + "</b>";
                if (_srColLabels[c])
                {
                    _srColLabels[c].text = P(SrState[st]);
                    _srColLabels[c].color = st == 2 ? Hex("ff8787") : st == 1 ? Hex("74c0fc") : CMuted;
                }
                // Cell 4 of a table row shows the state, and rows with fewer cells are skipped.
                if (c < _srRows.Count && _srRows[c].Count > 4) SetText(_srRows[c][4], "<b>" + SrState[st] + "</b>");
                // Add succeeds only the first time a column turns to gas, so each column is
                // announced and numbered once. Cooling does not remove it; only SetSrMode or
                // ResetSrc clear the set.
                if (st == 2 && _srGas.Add(c))
                {
                    _srGasCount++;
                    Substance s = SrSubs[c];
                    SetTitle(s.name + " গ্যাস হলো! (" + EnergyContent.Bn(_srGasCount) + " নম্বর)", Hex("8ce99a"));
                    Note(_srMsg, "<b>" + s.name + "</b> এখন গ্যাস (স্ফুটনাঙ্ক " + Deg(s.bp) + ")। " + s.why, 1);
                    Burst(new Vector3(-3.75f + c * 2.5f, 1.2f, 0f), Hex("ffd43b"), 16, 1.6f, 0.13f, 0.6f);
                }
            }
            ShowTip(line);
            SrUI();
        }

        void SrAsk()
        {
            // A sel of -1 means no guess has been made yet in this mode.
            if (!_srPick.TryGetValue(_srMode, out int sel)) sel = -1;
            if (_srMode == 0)
            {
                string[] opts = new string[SrBonds.Length];
                for (int i = 0; i < opts.Length; i++) opts[i] = SrBonds[i].key;
                // The 5 passed here, and the 0 in the other branch, equal the right answers SrPick
                // checks.
                ShowAsk(_srAsk, "আগে অনুমান করুন", "কোন বন্ধন ভাঙতে সবচেয়ে বেশি শক্তি লাগবে?", opts, 5, sel);
            }
            else
            {
                string[] opts = new string[SrSubs.Length];
                for (int i = 0; i < opts.Length; i++) opts[i] = SrSubs[i].name;
                ShowAsk(_srAsk, "আগে অনুমান করুন", "তাপ বাড়াতে থাকলে কে সবার আগে গ্যাস হবে?", opts, 0, sel);
            }
        }

        void SrPick(int i)
        {
            // Only the first guess per mode counts; later clicks are ignored.
            if (_srPick.ContainsKey(_srMode)) return;
            _srPick[_srMode] = i;
            // Index 5 is the right answer in bond mode and index 0 in intermolecular mode.
            int correct = _srMode == 0 ? 5 : 0;
            bool right = i == correct;
            SrAsk();
            Note(_srMsg, (right ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ")
                + (_srMode == 0 ? "প্রতিটি বন্ধন বেছে নিচের বোতাম চেপে শক্তি দিন, মিলিয়ে নিন।" : "নিচের \"তাপ বাড়ান\" বোতাম চাপুন।"),
                right ? 1 : 0);
            SrUI();
        }

        void SrUI()
        {
            bool picked = _srPick.ContainsKey(_srMode);
            if (_srMode == 0)
            {
                ShowActions(_srAdd, _srRejoin);
                string[] steps = { "ওপরের প্রশ্নের উত্তর দিন", "\"শক্তি দিন\" চেপে বন্ধন ছিঁড়ুন", "অন্য বন্ধন বেছে তুলনা করুন" };
                if (!picked) { Guide(steps, 0); PointPanel(AskTargets(_srAsk, 6)); }
                else if (!_srBroken) { Guide(steps, 1); Point(_srAdd); }
                else
                {
                    // The guide moves to step 3 once every bond has a logged break.
                    Guide(steps, _srLog.Count >= SrBonds.Length ? 3 : 2);
                    int next = -1;
                    // Searches forward from the current bond with wraparound: with 6 bonds and
                    // _srBi = 5, k = 1 checks index 0 first. If every bond is logged, next stays
                    // -1 and nothing specific is pointed at.
                    for (int k = 1; k <= SrBonds.Length && next < 0; k++)
                        if (!_srLog.ContainsKey((_srBi + k) % SrBonds.Length)) next = (_srBi + k) % SrBonds.Length;
                    if (next >= 0) PointPanel(ChoiceAt(_srBondPills, next));
                    else PointAll(null, null);
                }
            }
            else
            {
                ShowActions(_srHeat, _srCool);
                string[] steps = { "ওপরের প্রশ্নের উত্তর দিন", "\"তাপ বাড়ান\" চেপে চারটিকেই গ্যাস করুন", "ডানের টেবিলে ক্রম মিলিয়ে দেখুন" };
                // The guide leaves step 1 only after every substance has entered the gas set.
                if (!picked) { Guide(steps, 0); PointPanel(AskTargets(_srAsk, 4)); }
                else if (_srGas.Count < SrSubs.Length) { Guide(steps, 1); Point(_srHeat); }
                else { Guide(steps, 2); PointPanel(_srTableBox); }
            }
            // SrUI ends every refresh by updating the badge, so the badge always matches the
            // current mode.
            UpdateBadge();
        }

        /// <summary>
        /// Collects the active option buttons among the first n, and returns an empty array when
        /// ask is null.
        /// </summary>
        static RectTransform[] AskTargets(Ask ask, int n)
        {
            List<RectTransform> list = new List<RectTransform>();
            if (ask != null)
            {
                for (int i = 0; i < n && i < ask.opts.Count; i++)
                    if (ask.opts[i].button && ask.opts[i].button.gameObject.activeSelf)
                        list.Add((RectTransform)ask.opts[i].button.transform);
            }
            return list.ToArray();
        }

        string SrcBadge()
        {
            // The badge names the current bond in bond mode and the rounded temperature in
            // intermolecular mode.
            return _srMode == 0 ? "বন্ধন শক্তি · " + SrBonds[_srBi].key
                : "আন্তঃআণবিক শক্তি · " + Deg(Mathf.RoundToInt(_srTemp));
        }

        // ==================== update ====================

        void UpdateSrc(float dt)
        {
            // _clock drives every sine wave here, so all motion stays in phase with the shared
            // clock rather than dt.
            float t = _clock;
            if (_srMode == 0)
            {
                if (!_srA || !_srB) return;
                BondKind b = SrBonds[_srBi];
                // f is capped at 1, so vibration stops growing once the breaking energy is
                // reached.
                float f = Mathf.Min(1f, _srEg / b.be);
                // The rest separation is the sum of the radii × 2.6 (the size used in SrLoadBond),
                // plus 15%.
                float gap = (AR(b.a) + AR(b.b)) * 2.6f * 1.15f;
                if (_srBroken)                                  // ছিটকে গেল
                {
                    // Speed decays by e^(-0.8 dt), so after one second 3 falls to about 1.35 while
                    // the atoms drift apart and spin.
                    _srFly *= Mathf.Exp(-dt * 0.8f);
                    _srA.localPosition += Vector3.left * (_srFly * dt);
                    _srB.localPosition += Vector3.right * (_srFly * dt);
                    _srA.Rotate(0f, dt * 60f, 0f); _srB.Rotate(0f, -dt * 60f, 0f);
                }
                else
                {
                    // Amplitude grows from 0.04 to 0.39 and angular frequency from 10 to 22 as f
                    // goes from 0 to 1.
                    float amp = 0.04f + 0.35f * f, fr = 10f + 12f * f;
                    float half = gap * 0.5f + Mathf.Sin(t * fr) * amp * 0.5f;
                    _srA.localPosition = new Vector3(-half, 0f, 0f);
                    _srB.localPosition = new Vector3(half, 0f, 0f);
                }
                for (int k = 0; k < _srSticks.Count; k++)
                {
                    MeshRenderer s = _srSticks[k];
                    if (!s) continue;
                    // Sticks are hidden, not destroyed, when the bond breaks; SrLoadBond rebuilds
                    // them.
                    s.gameObject.SetActive(!_srBroken);
                    if (_srBroken) continue;
                    // Sticks are spread evenly around the axis: 3 sticks sit at -0.24, 0 and 0.24,
                    // and 2 sticks at ±0.12. Thickness thins from 0.14 to 0.07 as f reaches 1.
                    float oy = (k - (_srSticks.Count - 1) / 2f) * 0.24f;
                    Rod(s.transform, _srA.localPosition + new Vector3(0f, oy, 0f), _srB.localPosition + new Vector3(0f, oy, 0f), 0.14f * (1f - 0.5f * f));
                    // Emission pulses between 80% and 100% of f.
                    float e = f * (0.8f + 0.2f * Mathf.Sin(t * 14f));
                    Tint(s, Color.Lerp(Hex("dee2e6"), CPink, f), CPink * (e * 1.4f * glowStrength));
                }
                // The whole bond model sways ±17° around y.
                _srBondRoot.localRotation = Quaternion.Euler(0f, 17f * Mathf.Sin(t * 0.4f), 0f);
                // Sparks appear only above half the breaking energy, with a chance of dt × 10 × f
                // per frame.
                if (!_srBroken && f > 0.5f && Random.value < dt * 10f * f)
                    Spawn((_srA.localPosition + _srB.localPosition) * 0.5f, Random.onUnitSphere * 0.8f, CPink, 0.12f, 0.4f, 0.96f);
            }
            else
            {
                // hot plate glow + bubbles
                float h = Mathf.Clamp01((_srTemp + 100f) / 1200f);
                // h maps -100°C to 0 and 1100°C to 1: for example, 500°C gives 0.5.
                Tint(_srPlate, Color.Lerp(Hex("495057"), Hex("c92a2a"), h), Hex("ff3d00") * (h * 1.2f * glowStrength));
                // Bubbles start only when h > 0.05, above -40°C.
                if (h > 0.05f && Random.value < dt * 12f * h)
                    Spawn(new Vector3(Rnd(-4.8f, 4.8f), -1.55f, Rnd(-1f, 1f)), new Vector3(0f, Rnd(0.4f, 1.2f), 0f), Hex("ff922b"), 0.14f, 0.7f, 0.96f);
                // With zero or negative dt the plate still tints, but grains stay where they are.
                if (dt <= 0f) return;
                // L is a frame-rate-independent easing step: at dt = 0.02 it moves about 4.9% of
                // the way each frame.
                float L = 1f - Mathf.Exp(-dt * 2.5f);
                foreach (Grain g in _srGrains)
                {
                    if (!g.t) continue;
                    int st = SrStateOf(g.col);
                    // Uses the same column centre formula as BuildSrcStage.
                    float cx = -3.75f + g.col * 2.5f;
                    if (st == 0)                                        // solid: jiggle on the crystal lattice
                    {
                        Vector3 wig = new Vector3(Mathf.Sin(t * 20f + g.ph), Mathf.Sin(t * 17f + g.ph * 2f), Mathf.Sin(t * 23f + g.ph * 3f)) * 0.015f;
                        // Solids ease halfway to their home slot each frame, plus a 0.015 wiggle
                        // offset by each grain's phase.
                        g.t.localPosition = Vector3.Lerp(g.t.localPosition, g.home + wig, 0.5f);
                    }
                    else if (st == 1)                                   // liquid: tumbling, slips
                    {
                        // The liquid target random-walks in x and z only, clamped to ±0.9 of the
                        // column centre and ±0.8 in z; its height stays where it was spawned.
                        g.liq += new Vector3(Rnd(-1f, 1f), 0f, Rnd(-1f, 1f)) * (dt * 0.6f);
                        g.liq.x = Mathf.Clamp(g.liq.x, cx - 0.9f, cx + 0.9f);
                        g.liq.z = Mathf.Clamp(g.liq.z, -0.8f, 0.8f);
                        g.t.localPosition = Vector3.Lerp(g.t.localPosition, g.liq, L);
                        if (g.mol) g.t.Rotate(0f, dt * 60f, 0f, Space.World);
                    }
                    else                                                // gas: ceaseless shuttling inside the whole column
                    {
                        // Gas moves at 2 units per second, since v is a unit vector. Leaving the
                        // box clamps the position and flips that velocity component: x within ±1
                        // of centre, y from -1.4 to 2, z within ±0.9.
                        Vector3 np = g.t.localPosition + g.v * (dt * 2f);
                        Vector3 nv = g.v;
                        if (np.x < cx - 1f || np.x > cx + 1f) { np.x = Mathf.Clamp(np.x, cx - 1f, cx + 1f); nv.x = -nv.x; }
                        if (np.y < -1.4f || np.y > 2f) { np.y = Mathf.Clamp(np.y, -1.4f, 2f); nv.y = -nv.y; }
                        if (Mathf.Abs(np.z) > 0.9f) { np.z = Mathf.Sign(np.z) * 0.9f; nv.z = -nv.z; }
                        g.v = nv; g.t.localPosition = np;
                        if (g.mol) g.t.Rotate(dt * 115f, dt * 80f, 0f, Space.World);
                    }
                }
            }
        }
    }
}
