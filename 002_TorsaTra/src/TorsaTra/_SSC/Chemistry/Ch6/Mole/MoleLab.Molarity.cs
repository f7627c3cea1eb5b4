/*
 * Runs the molarity part of the mole lab: it builds a 3D bench (volumetric flask, balance, stock
 * bottle and measuring cylinder) and a control panel. The user either weighs grams of a chosen
 * solute or measures millilitres of 1 M stock, pours it into the flask, then fills the flask to
 * the mark. The shared `_mlPhase` field moves through 0 (measure), 1 (poured), 2 (filling) and 3
 * (done). Button handlers change the state fields and then call `MolarityUI`, which redraws all
 * text and pill states from those fields. The per-frame `UpdateMolarity` animates the liquid,
 * stream and heap, and calls `MolarityDone` when filling finishes; the last three methods lay out
 * small ball-and-stick molecules.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab
    {
        /// <summary>
        /// Converts a fraction of the flask's volume below the mark into a liquid height, so the
        /// level rises slowly in the wide bulb and quickly in the neck. It splits the height up to
        /// MarkY into 120 slices and sums each slice's r² (π cancels in the ratio) into a running
        /// total. It then finds the first slice whose total reaches f × total and interpolates
        /// within that slice. For a straight-sided flask, f = 0.5 would give MarkY × 0.5.
        /// </summary>
        static float LevelFor(float f)
        {
            // Clamping keeps the target inside [0, total]; f = 0 matches the first slice with t =
            // 0 and returns height 0.
            f = Mathf.Clamp01(f);
            const int steps = 120;
            float total = 0f; var cum = new float[steps + 1];
            for (int i = 0; i < steps; i++)
            {
                // Each slice is sampled at its midpoint; cum[i + 1] holds the volume from the
                // bottom to the top of slice i.
                float y = MarkY * (i + 0.5f) / steps; float r = FlaskRadius(y); total += r * r; cum[i + 1] = total;
            }
            float target = total * f;
            for (int i = 0; i < steps; i++) if (cum[i + 1] >= target)
            {
                // The Max guard stops a divide by zero when a slice has zero radius, where cum
                // does not grow.
                float t = (target - cum[i]) / Mathf.Max(1e-6f, cum[i + 1] - cum[i]); return MarkY * (i + t) / steps;
            }
            // Reached only if float rounding leaves the target just above the last total, which
            // can happen when f is 1.
            return MarkY;
        }
        MoleContent.Solute MlSol => MoleContent.Solutes[_mlSol];
        /// <summary>
        /// Mass the order needs: grams = C × V(L) × molar mass. For example, 0.1 M in 250 mL of a
        /// 40 g/mol solute gives 0.1 × 0.25 × 40 = 1 g.
        /// </summary>
        float MlTargetGrams => MlSol.target * MlSol.mL / 1000f * MlSol.M;
        /// <summary>
        /// Stock volume for a dilution from C1V1 = C2V2, with C1 = 1 M and V2 = 250 mL. A 0.2 M
        /// target gives 0.2 × 250 / 1 = 50 mL.
        /// </summary>
        float MlTargetStock => MoleContent.DiluteTargets[_mlTgt] * 250f / 1f;
        /// <summary>
        /// Moles in the flask: grams / molar mass in make mode, or stock litres × 1 M in dilute
        /// mode.
        /// </summary>
        float MlMoles => _mlMode == 0 ? _mlGrams / MlSol.M : 1f * _mlStockMl / 1000f;
        /// <summary>
        /// The final volume is the solute's own mL in make mode and always 250 mL in dilute mode.
        /// </summary>
        float MlVolL => (_mlMode == 0 ? MlSol.mL : 250f) / 1000f;
        float MlConc => MlMoles / MlVolL;
        float MlGoal => _mlMode == 0 ? MlSol.target : MoleContent.DiluteTargets[_mlTgt];
        void ClearMolarityRefs()
        {
            _mlRoot = _mlFlask = _mlBal = _mlHeap = _mlDil = _mlCylLiquid = _mlStream = null;
            // Setting `_mlLevelShown` to -1 makes the next `SetFlaskLevel` call pass its change
            // check and rebuild the mesh, even for level 0.
            _mlLiquid = _mlHeapR = _mlCylR = null; _mlLiquidMesh = null; _mlLevelShown = -1f;
            _mlTitle = _mlScale = _mlCylLabel = null;
            _mlModes = _mlSolutes = _mlTargets = null; _mlBig = _mlFine = null;
            _mlAgain = _mlPour = _mlFill = null;
            _mlMakeBox = _mlDilBox = null; _mlOrder = _mlAmount = _mlRead = null; _mlMsg = null; _mlAsk = null;
        }
        void BuildMolarityStage()
        {
            _mlRoot = Node("Molarity Model", _view, true).transform;
            BenchTop(_mlRoot, new Vector3(0f, -1.55f, 0f), new Vector3(7.4f, 0.16f, 2.2f));

            // volumetric flask + target-volume mark
            _mlFlask = Node("Volumetric Flask", _mlRoot, false).transform;
            _mlFlask.localPosition = new Vector3(0.9f, -1.47f, 0f);
            GameObject liq = Node("Solution", _mlFlask, false);
            liq.transform.localScale = new Vector3(1.9f, FlaskH, 1.9f);
            _mlLiquid = Get<MeshRenderer>(liq); Get<MeshFilter>(liq);
            _mlLiquid.sharedMaterial = LiquidMat;
            Part3D(_mlFlask, "Glass", VolFlaskMesh, GlassMat, Vector3.zero, new Vector3(1.9f, FlaskH, 1.9f), CGlassTint);
            // The mark ring and the "দাগ" label below share the height 2.214, so they line up on
            // the neck.
            Ring(_mlFlask, "Mark", 0.171f, 0.012f, Hex("ffffff"), false).transform.localPosition = new Vector3(0f, 2.214f, 0f);
            TMPro.TextMeshPro v = Label(_mlFlask, "", Hex("dbe4ff"), 1.9f, "Flask Size");
            v.transform.localPosition = new Vector3(0f, 0.55f, -1f); v.text = P(MoleContent.Bn(250) + " মি.লি.");
            Label(_mlFlask, "দাগ", Hex("ffffff"), 1.8f, "Mark Label").transform.localPosition = new Vector3(0.45f, 2.214f, 0f);
            // The water stream starts hidden in effect; `UpdateMolarity` switches it on only while
            // water or stock is flowing.
            MeshRenderer stream = Cyl(_mlFlask, "Water Stream", new Vector3(0f, 3.1f, 0f), 0.04f, 1f, Hex("74c0fc", 0.7f), default(Color)); _mlStream = stream.transform;

            // analytical balance
            _mlBal = Node("Balance", _mlRoot, false).transform;
            _mlBal.localPosition = new Vector3(-2f, -1.47f, 0f);
            Box(_mlBal, "Body", new Vector3(0f, 0.16f, 0f), new Vector3(1.9f, 0.32f, 1.5f), Hex("dee2e6"), default(Color));
            Box(_mlBal, "Display", new Vector3(0f, 0.17f, -0.76f), new Vector3(1.2f, 0.22f, 0.03f), Hex("0b1f12"), Hex("2b8a3e") * 0.4f);
            _mlScale = Label(_mlBal, "", Hex("8ce99a"), 2.4f, "Scale Reading"); _mlScale.transform.localPosition = new Vector3(0f, 0.17f, -0.82f);
            Cyl(_mlBal, "Pan", new Vector3(0f, 0.42f, 0f), 0.75f, 0.05f, Hex("ced4da"), default(Color));
            Cyl(_mlBal, "Watch Glass", new Vector3(0f, 0.47f, 0f), 0.5f, 0.03f, Hex("e9f2ff", 0.5f), default(Color));
            _mlHeapR = Orb(_mlBal, "Solute Heap", new Vector3(0f, 0.5f, 0f), 0.3f, Color.white, default(Color));
            _mlHeap = _mlHeapR.transform;

            // dilution set: stock bottle + graduated cylinder
            _mlDil = Node("Dilution Set", _mlRoot, false).transform;
            // The dilution set sits at the same spot as the balance; `MolarityUI` keeps only the
            // one for the current mode active.
            _mlDil.localPosition = new Vector3(-2f, -1.47f, 0f);
            Part3D(_mlDil, "Stock Bottle", BottleMesh, SolidMat, new Vector3(-0.75f, 0f, 0.2f), new Vector3(0.75f, 1.5f, 0.75f), Hex("8d6e63"));
            Label(_mlDil, "স্টক ১ M", Hex("ffe066"), 1.9f, "Stock Label").transform.localPosition = new Vector3(-0.75f, 1.75f, 0.2f);
            _mlCylR = Part3D(_mlDil, "Cylinder Liquid", CylMesh, LiquidMat, Vector3.zero, Vector3.one, CWater);
            _mlCylLiquid = _mlCylR.transform;
            Part3D(_mlDil, "Measuring Cylinder", CylMesh, GlassMat, new Vector3(0.45f, 1.0f, 0f), new Vector3(0.42f, 2.0f, 0.42f), CGlassTint);
            Cyl(_mlDil, "Cylinder Foot", new Vector3(0.45f, 0.02f, 0f), 0.32f, 0.04f, Hex("dbe4ff", 0.6f), default(Color));
            // Five ticks span 1.84 units from near the foot, the same height the cylinder liquid
            // reaches at its 150 mL maximum in `UpdateMolarity`, so each tick is roughly 30 mL.
            for (int i = 1; i <= 5; i++)     // ml graduations along the cylinder's front wall
                Box(_mlDil, "Grad " + i, new Vector3(0.45f, 0.08f + 1.84f * i / 5f, -0.215f),
                    new Vector3(0.14f, 0.012f, 0.01f), Hex("ffffff", 0.8f), default(Color));
            _mlCylLabel = Label(_mlDil, "", Hex("a5d8ff"), 2f, "Cylinder Reading"); _mlCylLabel.transform.localPosition = new Vector3(0.45f, 2.35f, 0f);

            _mlTitle = Label(_mlRoot, "", CLabel, 3.4f, "Name Label");
            _mlTitle.transform.localPosition = new Vector3(0f, 2.1f, 0f);
            _result3D = ResultLabel(_mlRoot, 1.75f, 9f);
        }
        void BuildMolarityControls(Transform content)
        {
            RectTransform col = VBox(content, 10, "Molarity Panel");
            // Changing the mode restarts the run, which discards any measured amount and returns
            // to phase 0.
            _mlModes = PillFlow(col, "Mode Buttons", 2, 1, 16, i => { Done("c_mode"); _mlMode = i; MolarityRestart(); });
            SetPillText(_mlModes[0], "দ্রবণ তৈরি"); SetPillText(_mlModes[1], "লঘুকরণ");
            _mlMakeBox = VBox(col, 8, "Make Box");
            Section(_mlMakeBox, "দ্রব বেছে নিন");
            // Picking a solute or, below, a dilution target also restarts, so a measured amount
            // never carries over to a different order.
            _mlSolutes = PillFlow(_mlMakeBox, "Solute Buttons", MoleContent.Solutes.Length, 1, 15, i => { _mlSol = i; MolarityRestart(); });
            for (int i = 0; i < MoleContent.Solutes.Length; i++) SetPillText(_mlSolutes[i], Formula(MoleContent.Solutes[i].f));
            _mlDilBox = VBox(col, 8, "Dilute Box");
            Section(_mlDilBox, "লক্ষ্য ঘনমাত্রা");
            _mlTargets = PillFlow(_mlDilBox, "Target Buttons", MoleContent.DiluteTargets.Length, 1, 15, i => { _mlTgt = i; MolarityRestart(); });
            for (int i = 0; i < MoleContent.DiluteTargets.Length; i++) SetPillText(_mlTargets[i], MoleContent.Num(MoleContent.DiluteTargets[i], 2) + " M");

            RectTransform orderBox = Card(col, "Order Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 6);
            _mlOrder = InfoText(orderBox, "", 16, CInk, "Order");
            _mlAmount = Big(col, "", 26, CYellow, "Amount");
            // The first stepper makes coarse steps and the second makes fine steps;
            // `MolarityAdjust` picks the step size from the bool.
            _mlBig = MakeStepper(col, "", () => MolarityAdjust(-1, true), () => MolarityAdjust(1, true));
            _mlFine = MakeStepper(col, "", () => MolarityAdjust(-1, false), () => MolarityAdjust(1, false));

            RectTransform act = HBox(col, 8, TextAnchor.MiddleLeft, "Molarity Actions");
            _mlPour = MakePill(act, "ফ্লাস্কে ঢালুন", 0, MolarityPour, 16);
            _mlFill = MakePill(act, "দাগ পর্যন্ত পানি", 0, MolarityFill, 16);
            _mlAgain = MakePill(col, "আবার শুরু", 1, MolarityRestart, 15);

            RectTransform readCard = Card(col, "Reading", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 6);
            SectionHeader(readCard, "হিসাব", "C = n / V");
            _mlRead = InfoText(readCard, "", 16, CInk, "Values");
            NoteCard(col, out _mlMsg);
            _mlAsk = MakeAsk(col, "Molarity Ask", MoleContent.CQuiz);

            Pause(col);
            // The panel is stored under this part's key so the shared code can show it when this
            // part is selected.
            _ctrlRoots[Part] = col.gameObject;
        }
        void BuildMolarityInfo(Transform content)
        {
            RectTransform col = VBox(content, 12, "Molarity Info");
            InfoHeader(col, "মোলারিটি", MoleContent.PartTags[2], "প্রতি লিটারে কত মোল দ্রব");
            RectTransform intro = InfoBlock(col, "Intro");
            InfoText(intro,
                "এক লিটার দ্রবণে যত মোল দ্রব দ্রবীভূত থাকে তাকে দ্রবণের <b>মোলারিটি (M)" +
                "</b> বলে। নির্দিষ্ট ঘনমাত্রার দ্রবণ তৈরি করতে দ্রব মেপে <b>মাপন ফ্লাস্কে</b> নিয়ে " +
                "<b>দাগ পর্যন্ত</b> পানি দিতে হয়।", 18, CInk, "Body");
            RectTransform calc = Block(col, "Calculation", "হিসাব করে দেখি");
            InfoText(calc,
                "২৫০ মি.লি. ০.১ M NaOH: n" +
                " = ০.১ × ০.২৫ = ০.০২৫ মোল<br>" +
                "m = ০.০২৫ × ৪০ = <b>১" +
                " গ্রাম</b> NaOH লাগবে।", 16, CStageInk, "Text");
            PointCards(col, MoleContent.CPoints);
            ExampleCards(col, MoleContent.CExamples);
            _panes[Part] = col.gameObject;
        }

        // ------------------------------------------------------------ mechanics
        void ResetMolarity()
        {
            // Clears the quiz, goes back to make mode with the first solute and first target, then
            // restarts.
            AskReset(_mlAsk);
            _mlMode = 0; _mlSol = 0; _mlTgt = 0;
            MolarityRestart();
        }
        void MolarityRestart()
        {
            // `_mlPourT` = -1 means no pour timer is running; `UpdateMolarity` advances it only
            // when it is 0 or more.
            _mlPhase = 0; _mlGrams = _mlStockMl = _mlFillK = 0f; _mlPourT = -1f;
            Note(_mlMsg, "", 0);
            MolarityUI();
        }
        void MolarityAdjust(int dir, bool big)
        {
            // Amounts are locked once poured; only phase 0 accepts changes.
            if (_mlPhase != 0) return;
            Done("c_amt");
            // Grams move by 1 or 0.05 and are rounded to two decimals so repeated float steps
            // don't drift. For example, 0.95 + 0.05 stays exactly 1.00. The result is clamped to
            // 0..10 g.
            if (_mlMode == 0) _mlGrams = Mathf.Clamp(Mathf.Round((_mlGrams + dir * (big ? 1f : 0.05f)) * 100f) / 100f, 0f, 10f);
            else _mlStockMl = Mathf.Clamp(_mlStockMl + dir * (big ? 10f : 1f), 0f, 150f);
            MolarityUI();
        }
        void MolarityPour()
        {
            // Pouring nothing is refused; this is the same condition that disables the pour pill
            // in `MolarityUI`.
            if (_mlPhase != 0 || (_mlMode == 0 ? _mlGrams : _mlStockMl) <= 0f) return;
            // Starting the pour timer lets `UpdateMolarity` show the stream briefly in dilute
            // mode.
            Done("c_pour"); _mlPhase = 1; _mlPourT = 0f;
            Note(_mlMsg, _mlMode == 0 ? "দ্রব ফ্লাস্কে নেওয়া হলো। এবার দাগ পর্যন্ত পানি দিন।" : "স্টক দ্রবণ ফ্লাস্কে ঢালা হলো। বাকিটা পানি দিয়ে দাগ পর্যন্ত ভরুন।", 0);
            MolarityUI();
        }
        void MolarityFill()
        {
            // Only a poured flask can be filled; phase 2 hands control to `UpdateMolarity`, which
            // ramps `_mlFillK` and then calls `MolarityDone`.
            if (_mlPhase != 1) return; Done("c_fill"); _mlPhase = 2; MolarityUI();
        }
        void MolarityDone()
        {
            // Phase 3 is set first so the next frame's check on `_mlPhase == 2` stops and
            // `MolarityDone` runs only once per fill.
            _mlPhase = 3;
            float c = MlConc, goal = MlGoal;
            // Passes within 1% of the goal plus a small absolute margin. For a 0.1 M goal,
            // anything from 0.0989 to 0.1011 M counts as exact.
            if (Mathf.Abs(c - goal) <= goal * 0.01f + 1e-4f)
            {
                Note(_mlMsg, "<b>নিখুঁত!</b> ঘনমাত্রা " + MoleContent.Num(c, 3) + " M, ঠিক যা চাওয়া হয়েছিল।", 1);
                ShowFlash(MoleContent.Num(goal, 2) + " M দ্রবণ তৈরি!", _mlMode == 0 ? "m = C × V × M" : "C<sub>1</sub>V<sub>1</sub> = C<sub>2</sub>V<sub>2</sub>", 2.6f);
                Celebrate(new Vector3(0.9f, 0.6f, 0f));
            }
            else
            {
                bool high = c > goal;
                // The correction message states the exact grams or stock mL from `MlTargetGrams`
                // or `MlTargetStock`, so the user can repeat the run with the right amount.
                string need = _mlMode == 0 ? MoleContent.Num(MlTargetGrams, 2) + " গ্রাম" : MoleContent.Num(MlTargetStock, 1) + " মি.লি.";
                Note(_mlMsg, "<b>ঘনমাত্রা " + MoleContent.Num(c, 3) + " M</b>, লক্ষ্যের চেয়ে " + (high ? "বেশি ঘন" : "পাতলা") + "। " + (_mlMode == 0 ? "দ্রব " : "স্টক ") + (high ? "বেশি" : "কম") + " নেওয়া হয়েছে। লাগবে " + need + "। আবার শুরু করুন।", 2);
            }
            MolarityUI();
        }
        void MolarityUI()
        {
            bool solve = _mlMode == 0;
            // Each pill list is checked for null because `MolarityUI` can run before the controls
            // are built or after `ClearMolarityRefs`.
            if (_mlModes != null) for (int i = 0; i < 2; i++) SetPillOn(_mlModes[i], i == _mlMode);
            if (_mlSolutes != null) for (int i = 0; i < _mlSolutes.Count; i++) SetPillOn(_mlSolutes[i], i == _mlSol);
            if (_mlTargets != null) for (int i = 0; i < _mlTargets.Count; i++) SetPillOn(_mlTargets[i], i == _mlTgt);
            if (_mlMakeBox) _mlMakeBox.gameObject.SetActive(solve);
            if (_mlDilBox) _mlDilBox.gameObject.SetActive(!solve);
            MoleContent.Solute s = MlSol;
            SetText(_mlOrder, solve
                ? "<b>অর্ডার:</b> " + MoleContent.Num(s.mL, 0) + " মি.লি. " + MoleContent.Num(s.target, 2) + " M " + Formula(s.f) + " (" + s.name + ") দ্রবণ।<br>মোলার ভর M = " + MoleContent.Num(s.M, 1) + " গ্রাম/মোল। কত গ্রাম মাপবেন?"
                : "<b>অর্ডার:</b> ১ M NaOH স্টক থেকে " + MoleContent.Num(250f, 0) + " মি.লি. " + MoleContent.Num(MoleContent.DiluteTargets[_mlTgt], 2) + " M দ্রবণ।<br>কত মি.লি. স্টক নেবেন? বাকিটা পানি।");
            SetText(_mlAmount, solve ? MoleContent.Num(_mlGrams, 2) + " গ্রাম " + Formula(s.f) : MoleContent.Num(_mlStockMl, 0) + " মি.লি. স্টক");
            if (_mlBig != null)  SetText(_mlBig.value, solve ? "± ১ গ্রাম" : "± ১০ মি.লি.");
            if (_mlFine != null) SetText(_mlFine.value, solve ? "± ০.০৫ গ্রাম" : "± ১ মি.লি.");
            // Steppers stay active only while measuring, matching the phase guard in
            // `MolarityAdjust`.
            bool input = _mlPhase == 0;
            foreach (Stepper st in new[] { _mlBig, _mlFine })
                if (st != null) { SetPillDisabled(st.minus, !input); SetPillDisabled(st.plus, !input); }
            SetPillDisabled(_mlPour, _mlPhase != 0 || (solve ? _mlGrams : _mlStockMl) <= 0f);
            SetPillDisabled(_mlFill, _mlPhase != 1);
            float n = MlMoles;
            SetText(_mlRead, (solve
                ? "n = " + MoleContent.Num(_mlGrams, 2) + " / " + MoleContent.Num(s.M, 1) + " = <b>" + MoleContent.Num(n, 4) + " মোল</b>"
                : "n = ১ × " + MoleContent.Num(_mlStockMl / 1000f, 3) + " = <b>" + MoleContent.Num(n, 4) + " মোল</b>")
                + "<br>V = " + MoleContent.Num(MlVolL * 1000f, 0) + " মি.লি. = " + MoleContent.Num(MlVolL, 3) + " লিটার"
                + (_mlPhase == 3 ? "<br>C = n / V = <b>" + MoleContent.Num(MlConc, 3) + " M</b>" : "<br>C = n / V = ? (দাগ পর্যন্ত ভরার পর)"));
            SetLabel(_mlTitle, solve ? MoleContent.Num(s.target, 2) + " M " + Formula(s.f) + " · " + MoleContent.Num(s.mL, 0) + " মি.লি." : "লঘুকরণ · " + MoleContent.Num(MoleContent.DiluteTargets[_mlTgt], 2) + " M", CLabel);
            // After pouring, the balance and the cylinder read zero because their contents are now
            // in the flask.
            SetLabel(_mlScale, MoleContent.Num(_mlPhase == 0 ? _mlGrams : 0f, 2) + " g", Hex("8ce99a"));
            SetLabel(_mlCylLabel, MoleContent.Num(_mlPhase == 0 ? _mlStockMl : 0f, 0) + " মি.লি.", Hex("a5d8ff"));
            if (_mlBal) _mlBal.gameObject.SetActive(solve);
            if (_mlDil) _mlDil.gameObject.SetActive(!solve);
            if (_mlHeapR) { Color hc = Hex(s.hex); Tint(_mlHeapR, hc, hc * 0.1f); }
            string[] tips = new[]
            {
                solve ? "<b>ধাপ ১:</b> ধাপ বোতাম দিয়ে ঠিক ভর মাপুন। m = C × V × M" : "<b>ধাপ ১:</b> মাপন সিলিন্ডারে ঠিক আয়তনের স্টক নিন। V<sub>1</sub> = C<sub>2</sub>V<sub>2</sub> / C<sub>1</sub>",
                "<b>ধাপ ২:</b> এবার দাগ পর্যন্ত পানি দিন।", "পানি দেওয়া হচ্ছে… দাগে থামবে।", "দ্রবণ তৈরি। ঘনমাত্রা মিলিয়ে দেখুন।"
            };
            // The tips array has one entry per phase, 0 to 3, so `_mlPhase` must stay in that
            // range.
            ShowTip(tips[_mlPhase]);
            UpdateBadge();
        }
        void SetFlaskLevel(float h)
        {
            if (!_mlLiquid) return;
            // Heights are clamped to [0, 0.99] before any mesh work.
            h = Mathf.Clamp(h, 0f, 0.99f);
            // Changes under 0.002 are skipped, so a steady level does not rebuild the mesh every
            // frame.
            if (Mathf.Abs(h - _mlLevelShown) < 0.002f) return;
            _mlLevelShown = h;
            var mf = _mlLiquid.GetComponent<MeshFilter>();
            // The previous generated mesh is destroyed before its reference is dropped, so each
            // rebuild leaves no orphaned mesh behind.
            if (_mlLiquidMesh) Zap(_mlLiquidMesh);
            _mlLiquidMesh = null;
            // Very low levels hide the liquid object instead of building a sliver mesh.
            bool any = h > 0.015f;
            _mlLiquid.gameObject.SetActive(any);
            if (!any) return;
            const float inside = 0.94f;
            // The liquid is a solid of revolution made from the flask profile cut at height h,
            // slightly inset inside the glass, with 40 segments.
            _mlLiquidMesh = Lathe("Ch6FlaskLiquid", FlaskProfile(h, inside), 40);
            _mlLiquidMesh.hideFlags = HideFlags.DontSave;
            mf.sharedMesh = _mlLiquidMesh;
        }
        void UpdateMolarity(float dt, float raw)
        {
            float now = Time.time;
            bool solve = _mlMode == 0;
            float b = 0f;
            // In dilute mode the poured stock already fills part of the flask: 50 mL of stock
            // gives b = 50 / 250 = 0.2.
            if (!solve && _mlPhase >= 1) b = _mlStockMl / 250f;   // added stock
            // A weighed solid shows as a thin 2% layer in the flask.
            if (solve && _mlPhase >= 1) b = 0.02f;
            if (_mlPhase == 2)
            {
                // `_mlFillK` goes from 0 to 1 over three seconds of frame time.
                _mlFillK = Mathf.MoveTowards(_mlFillK, 1f, dt / 3f);
                if (_mlFillK >= 1f) MolarityDone();
            }
            // During and after filling, the level blends from the poured amount up to the mark.
            if (_mlPhase >= 2) b = Mathf.Lerp(b, 1f, _mlFillK);
            SetFlaskLevel(LevelFor(Mathf.Clamp01(b)));
            if (_mlLiquid && _mlLiquid.gameObject.activeSelf)
            {
                // The colour strength stays at 0.3 before filling, follows the fill while filling,
                // and is full once done.
                float tint = _mlPhase >= 3 ? 1f : _mlPhase == 2 ? _mlFillK : 0.3f;
                // w is the concentration relative to 0.1 M; for example, 0.05 M gives w = 0.5, so
                // the coloured blend reaches half strength when done.
                float w = MlConc / 0.1f;
                Color sky = Hex(MlSol.hex, 0.55f);
                // Only CuSO4 in make mode takes the solute's colour; every other case gets a faint
                // pale tint that depends only on fill progress.
                Color tgt = (solve && MlSol.f == "CuSO4") ? Color.Lerp(CWater, sky, Mathf.Clamp01(w * tint)) : Color.Lerp(CWater, Hex("dbe4ff", 0.5f), 0.2f * tint);
                Tint(_mlLiquid, tgt, tgt * 0.05f);
            }
            if (_mlStream)
            {
                // The stream runs while filling, and in dilute mode also for the first 0.8 s after
                // the pour starts.
                bool run = _mlPhase == 2 || (_mlPourT >= 0f && _mlPourT < 0.8f && !solve);
                if (_mlStream.gameObject.activeSelf != run) _mlStream.gameObject.SetActive(run);
                // A small time wave on the stream width makes it shimmer.
                if (run) _mlStream.localScale = new Vector3(0.08f + Wave(now, 30f, 0.01f, 0f), 1f, 0.08f);
            }
            if (_mlPourT >= 0f) _mlPourT += dt;
            if (_mlHeap)
            {
                float amt = _mlPhase == 0 ? _mlGrams : 0f;
                bool show = amt > 0.001f;
                if (_mlHeap.gameObject.activeSelf != show) _mlHeap.gameObject.SetActive(show);
                // The heap radius grows with the cube root of mass, as a volume would. 4 g gives r
                // = 0.12 + 0.22 = 0.34, and 0.5 g gives about 0.23.
                float r = 0.12f + 0.22f * Mathf.Pow(amt / 4f, 1f / 3f);
                _mlHeap.localScale = new Vector3(r * 2f, r * 0.9f, r * 2f);
                // The heap is raised by part of its radius so it sits on the watch glass.
                _mlHeap.localPosition = new Vector3(0f, 0.49f + r * 0.3f, 0f);
            }
            if (_mlCylLiquid)
            {
                // The fill fraction is stock mL out of the 150 mL maximum; it drops to zero after
                // pouring.
                float vol = _mlPhase == 0 ? _mlStockMl / 150f : 0f;
                bool show = vol > 0.003f;
                if (_mlCylLiquid.gameObject.activeSelf != show) _mlCylLiquid.gameObject.SetActive(show);
                // Height scales to the 1.84-unit scale; the centre sits at half that height so the
                // column grows up from the foot. For example, 75 mL gives 0.92.
                float lvl = 1.84f * vol;
                _mlCylLiquid.localScale = new Vector3(0.38f, lvl, 0.38f);
                _mlCylLiquid.localPosition = new Vector3(0.45f, 0.06f + lvl * 0.5f, 0f);
            }
        }
        string MolarityBadge() => (_mlMode == 0 ? "দ্রবণ তৈরি" : "লঘুকরণ") + " · " + (_mlPhase == 3 ? MoleContent.Num(MlConc, 3) + " M" : _mlPhase == 0 ? "মাপুন" : "পানি দিন");
        void MolarityGuide()
        {
            if (_mlPhase == 0)
            {
                // In phase 0 the steppers are hinted while the amount misses the target and the
                // "c_amt" step has not been done yet. Once the amount matches, or the steppers
                // have already been used, the pour pill is hinted as long as something has been
                // measured.
                if (!((_mlMode == 0 ? Mathf.Abs(_mlGrams - MlTargetGrams) < 1e-3f : Mathf.Abs(_mlStockMl - MlTargetStock) < 0.01f)) && !_gDone.Contains("c_amt"))
                    Hint("c_amt", null, _mlBig != null ? RowOf(_mlBig) : null, _mlFine != null ? RowOf(_mlFine) : null);
                else if ((_mlMode == 0 ? _mlGrams : _mlStockMl) > 0f) Hint("c_pour*", new[] { _mlPour });
                else Hint("none", null);
            }
            else if (_mlPhase == 1) Hint("c_fill*", new[] { _mlFill });
            else if (_mlPhase == 3 && !_gDone.Contains("c_mode") && _mlMode == 0) Hint("c_mode", new[] { _mlModes[1] });
            else if (_mlPhase == 3 && !AskGuide(_mlAsk)) Hint("none", null);
            else Hint("none", null);
        }
        /// <summary>
        /// Places atoms around atoms[0], which stays at the origin. The bond length is 0.55 of the
        /// centre's radius plus 0.45 of the outer atom's radius.
        /// </summary>
        static Vector3[] MolLayout(IList<string> atoms)
        {
            int n = atoms.Count;
            var pos = new Vector3[n];
            // An empty list or a single atom needs no offsets; every position is left at zero.
            if (n <= 1) return pos;
            float c = ElRad(atoms[0]) * 0.55f;
            if (n == 2)
            {
                // A pair is centred on the origin, with its two atoms 0.42 × (sum of radii) apart.
                float d = (ElRad(atoms[0]) + ElRad(atoms[1])) * 0.42f;
                pos[0] = new Vector3(-d * 0.5f, 0f, 0f); pos[1] = new Vector3(d * 0.5f, 0f, 0f);
                return pos;
            }
            for (int i = 1; i < n; i++)
            {
                float d = c + ElRad(atoms[i]) * 0.45f;
                Vector3 dir;
                if (n == 3)
                {
                    bool linear = atoms[0] == "C";                 // CO₂
                    // With a central C the three atoms lie on a line; otherwise both outer atoms
                    // hang 52° from straight down, which puts them 104° apart.
                    float t = (linear ? 90f : 52f) * Mathf.Deg2Rad;
                    dir = linear ? new Vector3(i == 1 ? -1f : 1f, 0f, 0f) : new Vector3(Mathf.Sin(i == 1 ? -t : t), -Mathf.Cos(t), 0f);
                }
                else if (n == 4) dir = PYR[(i - 1) % 3];           // NH₃ pyramid
                else dir = T4[(i - 1) % 4];                        // CH₄ tetrahedron
                pos[i] = dir * d;
            }
            return pos;
        }
        // A small molecule built from atom balls. Returns its root.
        Transform Molecule(Transform parent, string objName, IList<string> atoms, float scale, Vector3 pos)
        {
            Transform mol = Node(objName, parent, false).transform;
            mol.localPosition = pos; mol.localScale = Vector3.one * scale;
            Vector3[] lay = MolLayout(atoms);
            for (int i = 0; i < atoms.Count; i++)
            {
                Color c = ElColor(atoms[i]);
                // Ball radius is half the element radius, the same figure `MolSize` adds to each
                // atom's distance.
                Orb(mol, atoms[i] + " " + (i + 1), lay[i], ElRad(atoms[i]) * 0.5f, c, c * 0.12f);
            }
            return mol;
        }
        /// <summary>
        /// Returns the molecule's bounding radius before scaling: the farthest atom centre from the
        /// origin plus that atom's ball radius.
        /// </summary>
        static float MolSize(IList<string> atoms)
        {
            Vector3[] lay = MolLayout(atoms);
            float m = 0f;
            for (int i = 0; i < atoms.Count; i++) m = Mathf.Max(m, lay[i].magnitude + ElRad(atoms[i]) * 0.5f);
            return m;
        }
    }
}
