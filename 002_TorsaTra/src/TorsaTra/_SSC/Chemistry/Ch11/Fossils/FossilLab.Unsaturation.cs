/*
 * Runs a hydrocarbon lab part with three modes, all kept in shared fields. Modes 0 and 1 bubble a
 * chosen gas through a bromine or permanganate tube, and mode 2 chlorinates methane one hydrogen
 * per UV press. Button handlers change _usMode, _usGasSel, _usT, _usCl or _usFlashT, and each
 * calls UnsatUI, which redraws pills, labels, the reading and the tip from those fields.
 * UpdateUnsat advances the timer every frame and fires the colour-test result once, when _usT
 * crosses 3 s. The render and UI paths check their references before use, so they tolerate
 * references cleared by ClearUnsatRefs.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    // ---------- CUT: Unsaturation model ----------
    // "স্তর ৩ · সম্পূর্ণ ও অসম্পৃক্ত হাইড্রোকার্বন" — the test-tube experiment + chlorination.

    public partial class FossilLab
    {
        /// <summary>
        /// Drops every reference to this part's scene and UI objects. The existence checks in
        /// UnsatUI and UpdateUnsat then skip them.
        /// </summary>
        private void ClearUnsatRefs()
        {
            _usRoot = _usTests = _usChlor = _usMol = _usFlash = _usHcl = null;
            _usTube = null; _usBub = null;
            _usTitle = _usGasL = null; _usModes = _usGas = null; _usGo = _usUv = null;
            _usGasBox = null;
            _usRead = _usMsg = null;
            _usAsk = null;
        }

        // ---------- CUT CHEMISTRY ----------

        private static Color UsReagent(int mode) => mode == 0
            ? new Color(0.80f, 0.33f, 0.08f, 0.6f)   // bromine water: red-brown
            : new Color(0.78f, 0.20f, 0.60f, 0.6f);  // potassium permanganate: pink

        // ---------- STAGE ----------

        private void BuildUnsatStage()
        {
            // The colour-test group and the chlorination group share one root. UnsatUI switches
            // between them by mode.
            _usRoot = Node("Unsaturation Model", _view, true).transform;
            BenchTop(_usRoot, new Vector3(0f, -1.7f, 0f), new Vector3(7.4f, 0.16f, 2.2f));

            // Colour tests: gas jar — delivery tube — test tube
            _usTests = Node("Colour Tests", _usRoot, false).transform;
            Part3D(_usTests, "Gas Jar", CylMesh, GlassMat, new Vector3(-2.0f, -0.75f, 0f),
                new Vector3(1.1f, 1.7f, 1.1f), Hex("e7f5ff", 0.25f));
            Cyl(_usTests, "Jar Lid", new Vector3(-2.0f, 0.15f, 0f), 0.58f, 0.08f, Hex("495057"));
            _usGasL = Tag3D(_usTests, "", new Vector3(-2.0f, -0.75f, -0.62f), Hex("a5d8ff"), 2.1f, "Gas Label");
            Cyl(_usTests, "Delivery Up", new Vector3(-2.0f, 0.6f, 0f), 0.05f, 0.9f, Hex("adb5bd"));
            var across = Cyl(_usTests, "Delivery Across", new Vector3(-0.75f, 1.05f, 0f), 0.05f, 2.5f, Hex("adb5bd"));
            across.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            Cyl(_usTests, "Delivery Down", new Vector3(0.5f, 0.05f, 0f), 0.05f, 2.0f, Hex("adb5bd"));
            Rack(_usTests, new Vector3(0.5f, -1.6f, 0f), 1.4f);
            _usTube = TestTube(_usTests, "Reagent Tube", new Vector3(0.5f, -1.55f, 0f), 0.42f, 2.4f,
                UsReagent(0), 0.55f);
            // Sixteen bubble objects, animated by StepBubbles while a gas run is in progress.
            _usBub = Bubbles(_usTests, "Gas Bubble", 16, 0.05f, Hex("f8f9fa", 0.8f));

            // Chlorination: UV lamp, HCl byproduct, CCl4 model, flash
            _usChlor = Node("Chlorination", _usRoot, false).transform;
            Box(_usChlor, "UV Lamp", new Vector3(-2.4f, 1.1f, 0f), new Vector3(1.0f, 0.3f, 0.4f),
                Hex("7048e8"), Hex("7048e8") * 0.5f);
            Tag3D(_usChlor, "UV", new Vector3(-2.4f, 1.1f, -0.25f), Color.white, 2.2f, "UV Label");
            // The flash's scale is driven from _usFlashT in UpdateUnsat.
            _usFlash = Glow(_usChlor, Hex("b197fc", 0.85f), 3.2f, "UV Flash", false);
            _usFlash.localPosition = new Vector3(-1.2f, 0.3f, -0.3f);
            _usHcl = BallStick(_usChlor, "HCl",
                new List<SAtom> { new SAtom { el = "H", p = new Vector3(-0.45f, 0f, 0f) }, new SAtom { el = "Cl", p = new Vector3(0.45f, 0f, 0f) } },
                new List<SBond> { new SBond { a = 0, b = 1, order = 1 } }, 0.9f, new Vector3(2.4f, 0f, 0f));

            _usTitle = Label(_usRoot, "", CLabel, 3.4f, "Name Label");
            _usTitle.transform.localPosition = new Vector3(0f, 2.1f, 0f);

            _result3D = ResultLabel(_usRoot, 1.75f, 9.0f);
        }

        private void UsBuildMethane()
        {
            // The old molecule is removed before the guard, so a missing chlorination group leaves
            // no stale model behind.
            Wipe(ref _usMol);
            if (!_usChlor) return;
            Hydrocarbon(1, 1, _usAtoms, _usBonds);
            // Replaces the first _usCl hydrogens with chlorine and pushes each one out by 1.25
            // from the origin. For example, _usCl=2 turns the first two H atoms into Cl and leaves
            // the rest as H.
            int shown = 0;
            for (int i = 0; i < _usAtoms.Count && shown < _usCl; i++)
                if (_usAtoms[i].el == "H") { var a = _usAtoms[i]; a.el = "Cl"; a.p *= 1.25f; _usAtoms[i] = a; shown++; }
            _usMol = BallStick(_usChlor, "Chloromethane", _usAtoms, _usBonds, 1.2f,
                new Vector3(0.1f, 0.1f, 0f));
        }

        // ---------- PANELS ----------

        private void BuildUnsatControls(Transform content)
        {
            var panel = VBox(content, 10f, "Unsat Panel");
            // Choosing a mode or a gas records the step for the guide and restarts the run, which
            // clears any running test or chlorination.
            _usModes = PillFlow(panel, "Mode Buttons", 3, 1, 15f, i => { Done("u_mode"); _usMode = i; UnsatRestart(); });
            for (int i = 0; i < 3; i++) SetPillText(_usModes[i], FossilContent.UModes[i]);

            _usGasBox = VBox(panel, 8f, "Gas Box");
            Section(_usGasBox, "কোন গ্যাস চালনা করবেন?");
            _usGas = PillFlow(_usGasBox, "Gas Buttons", 3, 1, 15f, i => { Done("u_gas"); _usGasSel = i; UnsatRestart(); });
            for (int i = 0; i < 3; i++) SetPillText(_usGas[i], FossilContent.UGas[i] + " " + FossilContent.F(FossilContent.UGasF[i]));
            _usGo = MakePill(_usGasBox, "গ্যাস চালনা করুন", 0, UnsatGo, 16f);

            _usUv = MakePill(panel, "অতিবেগুনি আলো দিন", 0, UnsatUv, 16f);

            var read = Card(panel, "Reading", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            SectionHeader(read, "পর্যবেক্ষণ", "");
            _usRead = InfoText(read, "", 16f, CInk, "Values");
            NoteCard(panel, out _usMsg);
            _usAsk = MakeAsk(panel, "Unsat Ask", FossilContent.UQuiz, null);
            Pause(panel);
            // Registers the panel under this part's index so the shared panel switcher can find
            // it.
            _ctrlRoots[Part] = panel.gameObject;
        }

        private void BuildUnsatInfo(Transform content)
        {
            var root = VBox(content, 12f, "Unsat Info");
            InfoHeader(root, "অসম্পৃক্ততা শনাক্তকরণ", FossilContent.PartTags[3], "দ্বিবন্ধন খোঁজার রঙিন পরীক্ষা");
            var intro = InfoBlock(root, "Intro");
            InfoText(intro, "অ্যালকিন ও অ্যালকাইনে কার্বন-কার্বন দ্বিবন্ধন বা ত্রিবন্ধনের একটি বন্ধন দুর্বল, তাই এরা <b>সংযোজন বিক্রিয়া</b> দেয়। লাল <b>ব্রোমিন দ্রবণ</b> বা গোলাপি <b>পটাশিয়াম পারম্যাঙ্গানেট</b> এদের সাথে বিক্রিয়ায় বর্ণহীন হয়। <b>অ্যালকেন</b> (সম্পৃক্ত) এ পরীক্ষায় সাড়া দেয় না, তবে অতিবেগুনি আলোয় ক্লোরিনের সাথে <b>প্রতিস্থাপন</b> বিক্রিয়া দেয়।", 18f, CInk, "Body");
            Table(root, "Test Table", "কে কোন পরীক্ষায় সাড়া দেয়",
                new[] { "গ্যাস", "ব্রোমিন (লাল)", "KMnO<sub>4</sub> (গোলাপি)" },
                new[] { new[] { "মিথেন", "রং থাকে", "রং থাকে" }, new[] { "ইথিন", "বর্ণহীন", "বর্ণহীন" }, new[] { "ইথাইন", "বর্ণহীন", "বর্ণহীন" } }, 1f);
            PointCards(root, FossilContent.UPoints);
            ExampleCards(root, FossilContent.UExamples);
            _panes[Part] = root.gameObject;
        }

        // ---------- INTERACTION ----------

        private void ResetUnsat()
        {
            AskReset(_usAsk);
            // _usTried is indexed mode*3+gas, which covers the two colour-test modes times three
            // gases.
            for (int i = 0; i < _usTried.Length; i++) _usTried[i] = false;
            // Reset starts in bromine mode with gas index 1 selected rather than gas 0.
            _usMode = 0; _usGasSel = 1;
            UnsatRestart();
        }

        private void UnsatRestart()
        {
            // _usT = -1 means no gas has been sent yet. _usCl = 0 rebuilds plain methane.
            _usT = -1f; _usFade = 0f; _usCl = 0; _usFlashT = 0f;
            Note(_usMsg, "", 0);
            UsBuildMethane();
            UnsatUI();
        }

        private void UnsatGo()
        {
            // Only one run is allowed per restart: the button is ignored in chlorination mode and
            // once the timer is running or finished.
            if (_usMode == 2 || _usT >= 0f) return;
            Done("u_go"); _usT = 0f;
            UnsatUI();
        }

        private void UnsatUv()
        {
            // The chlorination count is capped at four, one per hydrogen of methane.
            if (_usMode != 2 || _usCl >= 4) return;
            Done("u_uv");
            _usCl++;
            // The flash starts at full strength and decays in UpdateUnsat.
            _usFlashT = 1f;
            UsBuildMethane();
            if (_usCl == 4)
            {
                Note(_usMsg, "<b>চারটি H-ই প্রতিস্থাপিত!</b> চার ধাপে মিথেন থেকে টেট্রাক্লোরো মিথেন (CCl<sub>4</sub>)। প্রতি ধাপে একটি HCl বের হয়েছে।", 1);
                ShowFlash("CCl<sub>4</sub> তৈরি", "প্রতিস্থাপন বিক্রিয়া", 2.4f);
                Celebrate(new Vector3(0.1f, 0.1f, 0f));
            }
            UnsatUI();
        }

        private void UnsatUI()
        {
            if (_usModes != null) for (int i = 0; i < 3; i++) SetPillOn(_usModes[i], i == _usMode);
            if (_usGas != null) for (int i = 0; i < 3; i++) SetPillOn(_usGas[i], i == _usGasSel);
            var chlor = _usMode == 2;
            if (_usTests) _usTests.gameObject.SetActive(!chlor);
            if (_usChlor) _usChlor.gameObject.SetActive(chlor);
            if (_usGasBox) _usGasBox.gameObject.SetActive(!chlor);
            if (_usUv != null) _usUv.button.gameObject.SetActive(chlor);
            SetPillDisabled(_usGo, _usT >= 0f);
            SetPillDisabled(_usUv, _usCl >= 4);
            SetLabel(_usGasL, FossilContent.UGas[_usGasSel], Hex("a5d8ff"));

            if (chlor)
            {
                var sb = new StringBuilder();
                // Builds a chain of formulas from UChlor[0] up to UChlor[_usCl], so UChlor and
                // UChlorName need at least five entries. With _usCl=2 the chain has three
                // formulas, and the equation line shows UChlor[1] + Cl2 → UChlor[2] + HCl.
                for (int i = 0; i <= _usCl; i++) sb.Append(i > 0 ? " → " : "").Append(FossilContent.F(FossilContent.UChlor[i]));
                SetText(_usRead, sb + "<br>এখন: <b>" + FossilContent.UChlorName[_usCl] + "</b>"
                    + (_usCl > 0 ? "<br>" + FossilContent.F(FossilContent.UChlor[_usCl - 1]) + " + Cl<sub>2</sub> → " + FossilContent.F(FossilContent.UChlor[_usCl]) + " + HCl" : ""));
                SetLabel(_usTitle, FossilContent.UChlorName[_usCl] + " (" + FossilContent.F(FossilContent.UChlor[_usCl]) + ")", CLabel);
                ShowTip(_usCl < 4 ? "প্রতিবার UV আলোয় একটি H সরে গিয়ে Cl বসে।" : "মিথেন সম্পৃক্ত, তাই সংযোজন নয়, প্রতিস্থাপন বিক্রিয়া দেয়।");
            }
            else
            {
                // Gas index 0 counts as the saturated gas; any other index counts as unsaturated.
                // The result text appears only after 3 s of bubbling.
                bool unsat = _usGasSel > 0;
                bool effect = _usT >= 3f;
                SetText(_usRead, effect ? (_usMode == 0 ? FossilContent.UBromEq[_usGasSel] : FossilContent.UMnEq[_usGasSel])
                    : "টেস্টটিউবে আছে: " + (_usMode == 0 ? "লাল-বাদামি ব্রোমিন দ্রবণ" : "গোলাপি KMnO<sub>4</sub> দ্রবণ") + "।<br>" + FossilContent.UGas[_usGasSel] + " চালনা করলে রং কি থাকবে?");
                SetLabel(_usTitle, FossilContent.UGas[_usGasSel] + " + " + (_usMode == 0 ? "ব্রোমিন" : "KMnO<sub>4</sub>"), CLabel);
                ShowTip(_usT < 0f ? "বুদবুদ দিয়ে দেখুন দ্রবণের রং থাকে কি না।"
                    : !effect ? "গ্যাসের বুদবুদ দ্রবণের মধ্য দিয়ে যাচ্ছে…"
                    : unsat ? "রং চলে গেছে: গ্যাসটি <b>অসম্পৃক্ত</b>।"
                    : "রং বদলায়নি: গ্যাসটি <b>সম্পৃক্ত</b>।");
            }
            UpdateBadge();
        }

        private void UpdateUnsat(float dt, float raw)
        {
            float now = Time.time;

            if (_usMode != 2)
            {
                // back is read before the timer advances, so bubbles run only while 0 ≤ _usT < 3.
                bool back = _usT >= 0f && _usT < 3f;
                if (_usT >= 0f && dt > 0f)
                {
                    float prev = _usT;
                    _usT += dt;
                    // Only unsaturated gases fade the reagent, reaching full fade at 2.6 s, just
                    // before the 3 s result. Gas 0 keeps the _usFade of 0 set by the restart.
                    if (_usGasSel > 0) _usFade = Mathf.Clamp01(_usT / 2.6f);
                    // Comparing the previous and new time makes the result fire on exactly one
                    // frame. For example, 2.95 + 0.1 crosses to 3.05 and fires; later frames do
                    // not.
                    if (prev < 3f && _usT >= 3f)
                    {
                        bool unsat = _usGasSel > 0;
                        _usTried[_usMode * 3 + _usGasSel] = true;
                        Note(_usMsg, unsat
                            ? "<b>রং চলে গেল!</b> " + FossilContent.UGas[_usGasSel] + " অসম্পৃক্ত, দুর্বল বন্ধনে বিকারক যুক্ত হয়েছে।"
                            : "<b>রং বদলায়নি।</b> মিথেন সম্পৃক্ত, এই বিকারকের সাথে বিক্রিয়া করে না।",
                            unsat ? 1 : 0);
                        if (unsat) ShowFlash("বর্ণহীন!", "অসম্পৃক্ত হাইড্রোকার্বন", 2f);
                        bool all = true;
                        for (int g = 0; g < 3; g++) all &= _usTried[_usMode * 3 + g];
                        // The celebration fires only when all three gases have been tried with the
                        // current reagent and the last one decolourised it.
                        if (all && unsat) Celebrate(new Vector3(0.5f, 0f, 0f));
                        UnsatUI();
                    }
                }
                var c = UsReagent(_usMode);
                TubeColor(_usTube, Color.Lerp(c, new Color(0.9f, 0.95f, 1f, 0.35f), _usFade));
                StepBubbles(_usBub, back, new Vector3(0.5f, -1.2f, 0f), 0.08f, 1.2f, dt, 1.4f);
                return;
            }

            // The flash decays on the raw frame delta at 1.5 per second, so a full flash fades in
            // about 0.67 s.
            if (_usFlashT > 0f) _usFlashT = Mathf.Max(0f, _usFlashT - raw * 1.5f);
            if (_usFlash) _usFlash.localScale = Vector3.one * (0.01f + 3.0f * _usFlashT);
            if (_usMol) _usMol.localRotation = Quaternion.Euler(Wave(now, 0.5f, 15f, 0f), now * 20f, 0f);
            if (_usHcl)
            {
                bool any = _usCl > 0;
                _usHcl.gameObject.SetActive(any);
                // HCl stays hidden until the first substitution. Each flash moves it from (2.2, 0)
                // back towards (2.6, 0.6) as _usFlashT falls to 0.
                _usHcl.localPosition = new Vector3(2.2f + 0.4f * (1f - _usFlashT), 0.6f - 0.6f * _usFlashT, 0f);
            }
        }

        /// <summary>
        /// Chlorination shows the step count out of four; the colour tests show the reagent and the
        /// gas name.
        /// </summary>
        private string UnsatBadge() => _usMode == 2 ? "ক্লোরিনেশন · ধাপ " + FossilContent.Bn(_usCl) + "/৪" : FossilContent.UModes[_usMode] + " · " + FossilContent.UGas[_usGasSel];

        /// <summary>
        /// Hints are picked in priority order. In chlorination: UV until four steps are done, then
        /// the quiz. In colour tests: send gas, then try another gas, then another mode, then the
        /// quiz, and finally no hint.
        /// </summary>
        private void UnsatGuide()
        {
            if (_usMode == 2)
            {
                if (_usCl < 4) Hint(_gDone.Contains("u_uv") ? "u_uv2*" : "u_uv", new[] { _usUv });
                else if (!AskGuide(_usAsk)) Hint("none");
                return;
            }
            if (_usT < 0f) { Hint(_gDone.Contains("u_go") ? "u_go2*" : "u_go", new[] { _usGo }); return; }
            if (_usT >= 3f && !_gDone.Contains("u_gas")) { Hint("u_gas", null, FlowOf(_usGas)); return; }
            if (_usT >= 3f && !_gDone.Contains("u_mode")) { Hint("u_mode", null, FlowOf(_usModes)); return; }
            if (_usT >= 3f && !AskGuide(_usAsk)) { Hint("none"); return; }
            Hint("none");
        }
    }
}
