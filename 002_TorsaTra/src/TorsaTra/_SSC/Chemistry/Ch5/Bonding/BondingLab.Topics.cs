/*
 * Builds and animates the scene pieces and side panels for three parts of the bonding lab: the
 * covalent part, the properties tests and the metal part, plus a beaker shared with the virtual
 * lab. Build methods create objects and store the handles in fields such as `_cvPills`, `_prBK`
 * and the `_mtCBat` rows, and register panel roots in `_ctrlRoots` and `_panes`. `SetPropMode`
 * decides which test objects are visible, then calls `PropAsk` and `PropGuide` to refresh the
 * question and the guide arrow. `UpdateCov` and `UpdateMetal` run each frame with `dt` and do
 * nothing when `dt` is zero or negative. The badge methods turn the current progress into the
 * header text.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    // The pieces of the covalent, properties and metal parts: the beaker they share with the
    // virtual lab, the panels, the per-frame steps and the badges.
    public partial class BondingLab
    {
        // ---------------------------------------------------------- beaker
        // A glass of water (unit cylinder scaled by BeakerLevel), water molecules, and an
        // electrode pair wired to a bulb; current dots run along the two wires lp and rp.
        private Beaker MakeBeaker(Transform parent)
        {
            // Every beaker part is parented under `B.g`, so `SetPropMode` can show or hide the
            // whole beaker by toggling this one object.
            var B = new Beaker { g = Node("Beaker", parent, false).transform };
            // The glass is centred at half its height scale (1.35 of 2.7), so it is placed upward
            // from the beaker root rather than straddling it.
            Solid(B.g, "Glass", CylMesh, Glass("beaker_glass", Hex("e7f5ff", 0.12f), 0.95f, Color.black),
                new Vector3(0f, 1.35f, 0f), new Vector3(3.5f, 2.7f, 3.5f), Quaternion.identity, false);
            B.water = MeshObj(B.g, "Water", CylMesh, Glass("beaker_water", WaterBase, 0.9f, Color.black), Vector3.one, false);
            // The water is set to full before the molecules are placed, matching the level 1
            // passed to `InBeaker` below.
            BeakerLevel(B, 1f);
            B.wmRoot = Node("Water Molecules", B.g, false).transform;
            // Eighteen water molecules, each an O ball with two smaller H balls at x ±0.07 and
            // 0.05 up; the list `B.wm` keeps them for later use.
            for (int i = 0; i < 18; i++)
            {
                Transform w = Node("Water", B.wmRoot, false).transform;
                w.localPosition = InBeaker(1f);
                Ball(w, "O", 0.07f, () => ElMat("O"), false);
                Ball(w, "H", 0.045f, () => ElMat("H"), false).transform.localPosition = new Vector3(0.07f, 0.05f, 0f);
                Ball(w, "H", 0.045f, () => ElMat("H"), false).transform.localPosition = new Vector3(-0.07f, 0.05f, 0f);
                B.wm.Add(w);
            }
            B.el = Node("Electrodes", B.g, false).transform;
            Material plate = Lit("electrode", Hex("868e96"), 0.6f, 0.6f, Color.black);
            // `s` takes only -1 and +1, so the minus plate goes at x -0.95 and the plus plate at x
            // +0.95.
            for (int s = -1; s <= 1; s += 2)
                Solid(B.el, s < 0 ? "Minus Plate" : "Plus Plate", BoxMesh, plate, new Vector3(s * 0.95f, 1.5f, 0f),
                    new Vector3(0.08f, 2.2f, 0.8f), Quaternion.identity, false);
            // `lp` climbs from above the minus plate to just left of the bulb, and `rp` runs
            // mirrored from just right of the bulb down to the plus plate. Read in order, the two
            // arrays trace one path from minus through the bulb to plus.
            B.lp = new[] { new Vector3(-0.95f, 2.6f, 0f), new Vector3(-0.95f, 3.7f, 0f), new Vector3(-0.25f, 4.1f, 0f) };
            B.rp = new[] { new Vector3(0.25f, 4.1f, 0f), new Vector3(0.95f, 3.7f, 0f), new Vector3(0.95f, 2.6f, 0f) };
            // Each pair of neighbouring points gets one rod of thickness 0.03, giving two wire
            // segments per side and four in all.
            foreach (var path in new[] { B.lp, B.rp })
                for (int i = 1; i < path.Length; i++)
                    Rod(MeshObj(B.el, "Wire", CylMesh, BondMat, Vector3.one, false).transform, path[i - 1], path[i], 0.03f);
            B.bulb = Ball(B.el, "Bulb", 0.3f, () => Glass("bulb", Hex("fff9db", 0.5f), 0.9f, Color.black), false);
            B.bulb.transform.localPosition = new Vector3(0f, 4.25f, 0f);
            // The glow is a separate object moved onto the bulb's position, so it can be faded
            // without touching the bulb's glass.
            B.bulbGlow = Glow(B.el, Hex("ffd43b"), 1.2f, "Bulb Glow", false).GetComponent<MeshRenderer>();
            B.bulbGlow.transform.localPosition = B.bulb.transform.localPosition;
            // Twelve current dots; `du` gets (i % 6) / 6, so the values 0, 1/6 … 5/6 appear twice,
            // once for i 0–5 and again for i 6–11.
            for (int i = 0; i < 12; i++)
            {
                B.dots.Add(Electron(B.el, "Current", 0.05f, Hex("74c0fc"), false));
                B.du.Add((i % 6) / 6f);
            }
            // The beaker starts with the bulb at 0.
            SetBulb(B, 0f);
            return B;
        }

        // A random point in the water up to fill level f.
        private static Vector3 InBeaker(float f)
        {
            // The horizontal offset is a random point within radius 1.35 of the beaker axis.
            Vector2 h = Random.insideUnitCircle * 1.35f;
            // The height runs from 0.3 up to 2.45·f − 0.15. For f = 1 the top is 2.3; for f = 0 it
            // would be -0.15, so `Max` lifts it to 0.32 and keeps the range above its lower end.
            return new Vector3(h.x, Rnd(0.3f, Mathf.Max(0.32f, 0.05f + 2.45f * f - 0.2f)), h.y);
        }

        // ---------------------------------------------------------- covalent
        private void BuildCovControls(Transform content)
        {
            var col = VBox(content, 10f, "Covalent Panel");
            Section(col, "অণু বাছুন");
            // One pill per `CM` entry, each calling `LoadCov`; the labels are filled in just below
            // from `BondingContent.Sub`.
            _cvPills = PillFlow(col, "Molecule Buttons", CM.Length, 1, 18f, LoadCov);
            for (int i = 0; i < CM.Length; i++) SetPillText(_cvPills[i], BondingContent.Sub(CM[i].f));
            var ask = Card(col, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _cvQ = InfoText(ask, "", 16f, CInk, "Question");
            NoteCard(col, out _cvMsg);
            Pause(col);
            // The three share buttons differ only in the count passed to `CovShare` (1, 2 or 3).
            _cvP1 = ActionButton("১ জোড়া", () => CovShare(1));
            _cvP2 = ActionButton("২ জোড়া", () => CovShare(2));
            _cvP3 = ActionButton("৩ জোড়া", () => CovShare(3));
            _cvSep = ActionButton("আলাদা করুন", CovSeparate);
            _cvViewBtn = ActionButton("অণুর মডেল", CovToggleView);
            // Index 1 in `_ctrlRoots` matches `PartTags[1]` used by the covalent info pane.
            _ctrlRoots[1] = col.gameObject;
        }

        private void BuildCovInfo(Transform content)
        {
            var col = VBox(content, 12f, "Covalent Info");
            InfoHeader(col, BondingContent.CEyebrow, BondingContent.PartTags[1], BondingContent.CTitle);
            InfoText(InfoBlock(col, "Intro"), BondingContent.CBody, 18f, CInk, "Body");
            var tbl = Block(col, "Bond Table", "কোন অণুতে কয় জোড়া");
            // Header row; its row handle is not needed, so the out value is discarded.
            GridRow(tbl, new[] { "অণু", "জোড়া", "বন্ধন", "রেখা" }, true, out _);
            // Cleared first so that a rebuild does not keep rows from an earlier build. Each
            // molecule row starts with "?" cells, and `CovTable` then fills them.
            _cvRows.Clear();
            for (int i = 0; i < CM.Length; i++)
            {
                GridRow(tbl, new[] { BondingContent.Sub(CM[i].f), "?", "?", "?" }, false, out var row);
                _cvRows.Add(row);
            }
            CovTable();
            ExampleCards(col, BondingContent.CExamples);
            // Index 1 in `_panes` pairs this info column with the covalent controls.
            _panes[1] = col.gameObject;
        }

        // Atoms and electrons ease to their targets; a pending share is judged when its timer runs out.
        private void UpdateCov(float dt)
        {
            // Nothing to animate until both atoms exist; a zero or negative `dt` leaves everything
            // where it is.
            if (_cvA == null || _cvB == null || dt <= 0f) return;
            // Frame-rate independent easing. At dt = 0.02, k ≈ 0.095, so about 9.5% of the
            // remaining gap closes each frame; after one second only e^-5 ≈ 0.7% of it remains.
            float k = 1f - Mathf.Exp(-dt * 5f);
            foreach (var X in new[] { _cvA, _cvB })
            {
                X.g.localPosition = Vector3.Lerp(X.g.localPosition, X.tgt, k);
                // Each `X.E` entry eases toward the `X.et` entry at the same index, so `X.et` must
                // hold at least `X.E.Count` positions.
                for (int s = 0; s < X.E.Count; s++)
                    X.E[s].root.localPosition = Vector3.Lerp(X.E[s].root.localPosition, X.et[s], k);
            }
            // A positive `_cvEvalT` means a judgement is pending. Setting it to -1 once it expires
            // makes `CovEval` run only once.
            if (_cvEvalT > 0f)
            {
                _cvEvalT -= dt;
                if (_cvEvalT <= 0f) { _cvEvalT = -1f; CovEval(); }
            }
        }

        private string CovBadge()
        {
            var m = CMC;
            // The bond name is appended only once `_cvFound` holds an entry for this molecule's
            // key; that value indexes `BondName`.
            return "অণু · " + BondingContent.Sub(m.f) + (_cvFound.TryGetValue(m.k, out int p) ? " · " + BondName[p] + "বন্ধন" : "");
        }

        // ---------------------------------------------------------- properties
        private void ClearPropRefs()
        {
            // Drops every handle into the properties stage and panel, so null checks elsewhere
            // skip objects from an earlier build.
            _prBK = null; _prPlate = null;
            _prSalt.Clear(); _prNaph.Clear(); _prRows.Clear();
            _prModes = _prSolPills = _prCondPills = _prOpts = null;
            _prCheck = _prDrop = _prSw = _prSpoon = _prAgain = null;
        }

        // A hot plate with a salt crystal (left) and naphthalene (right) for the melting test, and
        // a beaker for the solubility and conduction tests.
        private void BuildPropStage()
        {
            Transform root = Node("Properties Model", _view, true).transform;
            Transform melt = Node("Melting Test", root, false).transform;
            _prPlate = Solid(melt, "Hot Plate", BoxMesh, Lit("hot_plate", Hex("495057"), 0.5f, 0.4f, Color.black),
                new Vector3(0f, -1.1f, 0f), new Vector3(7f, 0.3f, 2.4f), Quaternion.identity, false);
            // A 3×3×3 block of 27 ions spaced 0.42 apart around x = -2.3. An even coordinate sum
            // gives Na and an odd sum gives Cl, so neighbours alternate: 14 Na and 13 Cl.
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 3; y++)
                    for (int z = 0; z < 3; z++)
                    {
                        bool na = (x + y + z) % 2 == 0;
                        string sy = na ? "Na" : "Cl";
                        Transform g = Node(sy, melt, false).transform;
                        var home = new Vector3(-2.3f + (x - 1) * 0.42f, -0.45f + y * 0.42f, (z - 1) * 0.42f);
                        g.localPosition = home;
                        Ball(g, "Ion", na ? 0.13f : 0.2f, () => ElMat(sy), false);
                        // Each ion keeps its crystal position in `home`, a random puddle spot on
                        // the plate at y = -0.85 in `liq`, and a random phase in `ph`.
                        _prSalt.Add(new Grain { m = g, home = home, liq = new Vector3(-2.3f + Rnd(-1f, 1f), -0.85f, Rnd(-0.8f, 0.8f)), ph = Rnd(0f, 6f) });
                    }
            // Eight grains form a 2×2×2 block at x = 2.3: i % 2 picks x ±0.3, (i / 2) % 2 picks z
            // ±0.3, and i / 4 picks the layer at y -0.6 or -0.1. Unlike the salt, each grain also
            // gets a `gas` spot 0.8–3 units up.
            for (int i = 0; i < 8; i++)
            {
                Transform g = Node("Naphthalene", melt, false).transform;
                var home = new Vector3(2.3f + (i % 2 - 0.5f) * 0.6f, -0.6f + (i / 4) * 0.5f, ((i / 2) % 2 - 0.5f) * 0.6f);
                g.localPosition = home;
                Ball(g, "C", 0.16f, () => ElMat("C"), false).transform.localPosition = new Vector3(-0.12f, 0f, 0f);
                Ball(g, "C", 0.16f, () => ElMat("C"), false).transform.localPosition = new Vector3(0.12f, 0f, 0f);
                _prNaph.Add(new Grain
                {
                    m = g, home = home, ph = Rnd(0f, 6f),
                    liq = new Vector3(2.3f + Rnd(-1f, 1f), -0.85f, Rnd(-0.8f, 0.8f)),
                    gas = new Vector3(2.3f + Rnd(-1.2f, 1.2f), Rnd(0.8f, 3f), Rnd(-0.6f, 0.6f)),
                });
            }
            Label(melt, "লবণ (আয়নিক)", Hex("d0bfff"), 4.2f, "Salt Label", false).transform.localPosition = new Vector3(-2.3f, -1.7f, 0f);
            Label(melt, "ন্যাপথলিন (সমযোজী)", Hex("dee2e6"), 4.2f, "Naphthalene Label", false).transform.localPosition = new Vector3(2.3f, -1.7f, 0f);
            // The beaker sits under the same root, 2.4 units below; `SetPropMode` shows it only in
            // modes 1 and 2.
            _prBK = MakeBeaker(root);
            _prBK.g.localPosition = new Vector3(0f, -2.4f, 0f);
            _result3D = ResultLabel(root, 3.2f, 9f);
        }

        private void ResetProp()
        {
            // Clears results, recorded events and tried items, then resets the answered flag and
            // choices for each of the three modes before returning to mode 0.
            _prRes.Clear(); _prEv.Clear(); _prSolDone.Clear(); _prCondDone.Clear();
            for (int i = 0; i < 3; i++) { _prDone[i] = false; _prChosen[i].Clear(); }
            PropTable();
            SetPropMode(0);
        }

        private void SetPropMode(int i)
        {
            // Out-of-range requests are clamped to 0–2: mode 0 is melting, 1 dissolving and 2 the
            // bulb test.
            _prMode = Mathf.Clamp(i, 0, 2);
            if (_prModes != null) for (int k = 0; k < _prModes.Count; k++) SetPillOn(_prModes[k], k == _prMode);
            if (_prMpCtl) _prMpCtl.SetActive(_prMode == 0);
            if (_prSolCtl) _prSolCtl.SetActive(_prMode == 1);
            if (_prCondCtl) _prCondCtl.SetActive(_prMode == 2);
            for (int k = 0; k < 3; k++) if (_prBodies[k]) _prBodies[k].SetActive(k == _prMode);
            // The plate's parent is the whole melting-test node, so all of it is shown only in
            // mode 0, while the beaker is shown in the other two modes.
            if (_prPlate) _prPlate.transform.parent.gameObject.SetActive(_prMode == 0);
            if (_prBK != null) _prBK.g.gameObject.SetActive(_prMode != 0);
            SetTitle(BondingContent.PModes[_prMode], Color.white);
            // Clears any result from the previous mode before the new one loads.
            ResultTo3D("", 0); HideResult();
            Note(_prMsg, _prMode == 0 ? "তাপমাত্রার স্লাইডার বাড়িয়ে দেখুন কে আগে গলে।" : "আগে অনুমান করুন, তারপর পরীক্ষা করুন।", 0);
            // Mode 0 restarts at 20 on the temperature slider; modes 1 and 2 load their first item
            // (index 0).
            if (_prMode == 0) { _prT = 20f; PropAgain(); PropActions(); }
            else if (_prMode == 1) LoadSol(0);
            else LoadCond(0);
            // Called last so the question and badge read the new mode's state.
            PropAsk();
            UpdateBadge();
        }

        // The shared question: which substances dissolve (mode 1), in which case the bulb lights (mode 2).
        private void PropAsk()
        {
            // The question card is hidden in mode 0, which has no guess to make.
            if (_prQ) _prQ.transform.parent.gameObject.SetActive(_prMode != 0);
            if (_prMode == 0 || _prOpts == null) return;
            bool sol = _prMode == 1;
            SetText(_prQ, sol ? "<b>আগে অনুমান করুন:</b> কোনগুলো পানিতে গলবে? সবগুলো বেছে নিন।"
                              : "<b>আগে অনুমান করুন:</b> কোন ক্ষেত্রে বাল্ব জ্বলবে?");
            for (int k = 0; k < _prOpts.Count; k++) SetPillText(_prOpts[k], sol ? Sol[k].n : CondNames[k]);
            // The answer sets: options 0 and 1 dissolve in mode 1; only option 1 lights the bulb
            // in mode 2. `MarkMulti` shows the result against these once the mode is done.
            var need = sol ? new HashSet<int> { 0, 1 } : new HashSet<int> { 1 };
            MarkMulti(_prOpts, _prChosen[_prMode], _prDone[_prMode], need);
            // The check button stays disabled after a mode has been answered.
            SetPillDisabled(_prCheck, _prDone[_prMode]);
            PropGuide();
        }

        private void PropAnswer(int i)
        {
            // Choices are ignored in mode 0 and after the answer was checked.
            if (_prMode == 0 || _prDone[_prMode]) return;
            // Toggles a choice: `Remove` returns false when i was not chosen, so it is added
            // instead. Pressing the same option twice leaves it unchosen.
            if (!_prChosen[_prMode].Remove(i)) _prChosen[_prMode].Add(i);
            PropAsk();
        }

        private void PropActions()
        {
            if (_prMode == 0) ShowActions(_prAgain);
            else if (_prMode == 1) ShowActions(_prDrop, _prAgain);
            else
            {
                // The switch label follows the beaker's `on` state.
                SetPillText(_prSw, _prBK != null && _prBK.on ? "সুইচ অফ" : "সুইচ অন");
                // The spoon button is disabled from 5 spoons on.
                SetPillDisabled(_prSpoon, _prSpoons >= 5);
                // Only condition 1 offers the spoon button.
                if (_prCond == 1) ShowActions(_prSw, _prSpoon, _prAgain);
                else ShowActions(_prSw, _prAgain);
            }
            PropGuide();
        }

        private void PropGuide()
        {
            if (_prMode == 0)
            {
                string[] t = { "তাপমাত্রার স্লাইডার টানুন", "উপরে অন্য পরীক্ষা বাছুন" };
                // Until the event key "s801" is in `_prEv`, the guide points at the slider panel;
                // after that it points at the mode-1 pill.
                if (!_prEv.Contains("s801")) { Guide(t, 0); PointPanel(_prMpCtl ? (RectTransform)_prMpCtl.transform : null); }
                else { Guide(t, 1); Point(_prModes != null ? _prModes[1] : null); }
                return;
            }
            string[] steps = _prMode == 1
                ? new[] { "উত্তর বেছে \"মিলিয়ে দেখুন\" চাপুন", "\"পানিতে দিন\" চাপুন", "অন্য পদার্থ বাছুন" }
                : new[] { "উত্তর বেছে \"মিলিয়ে দেখুন\" চাপুন", "\"সুইচ অন\" চাপুন", "অন্য অবস্থা বাছুন" };
            // "Tried" means, in mode 1, that the current substance is already done or its drop
            // timer is running, and in mode 2 that the condition is done or the switch is on.
            bool tried = _prMode == 1 ? _prSolDone.Contains(_prSol) || _prSolT >= 0f : _prCondDone.Contains(_prCond) || (_prBK != null && _prBK.on);
            // Three guide steps: before checking, point at the check button; after checking but
            // before trying, point at the drop or switch button; otherwise point at the next item.
            if (!_prDone[_prMode]) { Guide(steps, 0); Point(_prCheck); }
            else if (!tried) { Guide(steps, 1); Point(_prMode == 1 ? _prDrop : _prSw); }
            else
            {
                Guide(steps, 2);
                var pills = _prMode == 1 ? _prSolPills : _prCondPills;
                int cur = _prMode == 1 ? _prSol : _prCond;
                // The next pill wraps around: with three pills and `cur` = 2, the arrow points at
                // pill 0.
                PointPanel(pills != null && pills.Count > 0 ? (RectTransform)pills[(cur + 1) % pills.Count].button.transform : null);
            }
        }

        // ---------------------------------------------------------- metal
        private void BuildMetalControls(Transform content)
        {
            var col = VBox(content, 10f, "Metal Panel");
            var ask = Card(col, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _mtQ = InfoText(ask, "", 16f, CInk, "Question");
            // Three answer pills call `MetalAnswer`; their labels are set below.
            _mtOpts = PillFlow(ask, "Answer Buttons", 3, 0, 17f, MetalAnswer);
            SetPillText(_mtOpts[0], "সঞ্চরণশীল ইলেকট্রন");
            SetPillText(_mtOpts[1], "ধনাত্মক শাঁস");
            SetPillText(_mtOpts[2], "পুরো পরমাণু");
            NoteCard(col, out _mtMsg);
            var checks = Card(col, "Check Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            Section(checks, "তিনটি পরীক্ষা");
            // The three check rows all start with the same muted value text.
            _mtCBat = InfoRow(checks, CInner, "বিদ্যুৎ পরিবাহিতা", "বাকি", CMuted);
            _mtCHeat = InfoRow(checks, CNeg, "তাপ পরিবাহিতা", "বাকি", CMuted);
            _mtCHam = InfoRow(checks, CGold, "আঘাতে ভাঙে না", "বাকি", CMuted);
            Pause(col);
            _mtBatBtn = ActionButton("ব্যাটারি লাগান", MetalBattery);
            _mtHeatBtn = ActionButton("এক প্রান্তে তাপ দিন", MetalHeat);
            _mtHamBtn = ActionButton("হাতুড়ি মারুন", MetalHammer);
            _mtReset = ActionButton("আবার শুরু", MetalReset);
            // Index 3 in `_ctrlRoots` matches `PartTags[3]` in the metal info pane.
            _ctrlRoots[3] = col.gameObject;
        }

        private void BuildMetalInfo(Transform content)
        {
            var col = VBox(content, 12f, "Metal Info");
            InfoHeader(col, BondingContent.MEyebrow, BondingContent.PartTags[3], BondingContent.MTitle);
            InfoText(InfoBlock(col, "Intro"), BondingContent.MBody, 18f, CInk, "Body");
            var why = Block(col, "Properties", "সঞ্চরণশীল ইলেকট্রনের ফল");
            InfoText(why, "<b>বিদ্যুৎ:</b> ব্যাটারির টানে ইলেকট্রন এক দিকে ছোটে।\n"
                + "<b>তাপ:</b> গরম প্রান্তের কম্পন ইলেকট্রন বয়ে নেয় অন্য প্রান্তে।\n"
                + "<b>নমনীয়তা:</b> আঘাতে শাঁসের স্তর সরে, ইলেকট্রন সমুদ্র তবু ধরে রাখে। লবণের কেলাস ভেঙে যায়।",
                16f, CInk, "Body");
            ExampleCards(col, BondingContent.MExamples);
            _panes[3] = col.gameObject;
        }

        private void MetalBattery()
        {
            // If the hammer view is showing, it returns to the lattice view before the battery
            // toggles.
            if (_mtHam.gameObject.activeSelf) MetalMode(false);
            _mtBat = !_mtBat;
            // Switching on starts a 1.5 s countdown, which `UpdateMetal` uses to mark "bat";
            // switching off sets it to -1 so no mark is made.
            _mtBatMark = _mtBat ? 1.5f : -1f;
            MetalMode(false);
            if (_mtBat) Note(_mtMsg, "ব্যাটারি লাগল: ইলেকট্রনগুলো − পাত থেকে + পাতের দিকে ছুটছে, শাঁসগুলো জায়গায়।", 0);
            MetalUI();
        }

        private void MetalHeat()
        {
            if (_mtHam.gameObject.activeSelf) MetalMode(false);
            // Heat is a toggle; the message appears only when it turns on, while `UpdateMetal`
            // does the spreading.
            _mtHeat = !_mtHeat;
            if (_mtHeat) Note(_mtMsg, "বাম প্রান্তে তাপ: দেখুন কম্পন কীভাবে ডান প্রান্তে পৌঁছায়।", 0);
            MetalUI();
        }

        // The first press shows the two slabs; every press after that strikes both.
        private void MetalHammer()
        {
            // The first press only opens the hammer view and builds the slabs; it does not strike.
            if (!_mtHam.gameObject.activeSelf)
            {
                MetalMode(true);
                BuildHammerSlabs();
                Note(_mtMsg, "বাম দিকে তামা, ডান দিকে লবণের কেলাস। \"আবার বাড়ি দিন\" চাপুন বা মডেলে চাপ দিন।", 0);
                MetalUI();
                return;
            }
            MetalStrike();
        }

        private void MetalClick()
        {
            // Clicking the model strikes only while the hammer view is active.
            if (_mtHam && _mtHam.gameObject.activeSelf) MetalStrike();
        }

        private void MetalStrike()
        {
            // A strike within 0.5 s of the last one is ignored; `UpdateMetal` keeps advancing
            // `_mtHitT`, which re-enables striking.
            if (_mtHitT >= 0f && _mtHitT < 0.5f) return;
            _mtHits++;
            _mtHitT = 0f;
            // Hit 1 shows a message, hit 2 shatters the salt once, and hit 3 and later mark "ham".
            if (_mtHits == 1)
                Note(_mtMsg, "প্রথম বাড়ি: তামার স্তর একটু সরল, কিন্তু ভাঙল না। লবণে একই আধানের আয়ন মুখোমুখি হলো!", 0);
            if (_mtHits >= 2 && !_mtShattered)
            {
                _mtShattered = true;
                // Each salt ion flies outward along its own position direction plus random jitter,
                // scaled by 2.2.
                foreach (var d in _mtII) d.v = (d.p.normalized + RndV(-0.5f, 0.5f)) * 2.2f;
                Burst(new Vector3(2.4f, 0f, 0f), Hex("d0bfff"), 30, 2.4f, 0.24f, 0.8f);
                Note(_mtMsg, "লবণের কেলাস ভেঙে গেল: একই আধানের আয়ন একে অপরকে ঠেলে দিল। তামা শুধু বেঁকে গেল।", 2);
            }
            if (_mtHits >= 3) Mark("ham");
            MetalUI();
        }

        private void UpdateMetal(float dt)
        {
            // Needs the lattice object, even when the hammer view is showing; a `dt` of zero or
            // less does nothing.
            if (!_mtLat || dt <= 0f) return;
            float t = Time.time;
            if (_mtLat.gameObject.activeSelf)
            {
                // Heat enters column 0 from the flame and passes down the wire, column to
                // column; without the flame every column cools.
                for (int i = 0; i < _mtTc.Length; i++)
                {
                    // Column 0 draws toward 1, and each later column toward the value its left
                    // neighbour got earlier in this same pass, so heat can move several columns in
                    // one frame. The rate is min(1, 3·dt): 6% per frame at dt = 0.02. Cooling is
                    // 0.3 per second, floored at 0.
                    float src = i > 0 ? _mtTc[i - 1] : 1f;
                    if (_mtHeat) _mtTc[i] += (src - _mtTc[i]) * Mathf.Min(1f, dt * 3f);
                    else _mtTc[i] = Mathf.Max(0f, _mtTc[i] - dt * 0.3f);
                }
                // The flame's alpha drops to 0 when the heat is off.
                TintColor(_mtFlame, new Color(1f, 0.42f, 0f, _mtHeat ? 0.8f * glowStrength : 0f));
                foreach (var k in _mtK)
                {
                    float h = _mtTc[k.i];
                    // Vibration amplitude grows with column heat: 0.01 at h = 0, up to 0.08 at h =
                    // 1.
                    k.m.transform.localPosition = new Vector3(Mathf.Sin(t * 17f + k.ph), Mathf.Sin(t * 13f + k.ph * 2f), 0f) * (0.01f + 0.07f * h);
                    Tint(k.m, Color.Lerp(Hex("d9773a"), Hex("ff6b00"), h), Hex("ff2200") * h);
                }
                foreach (var d in _mtE)
                {
                    // The battery adds a drift of 1.6 per second in +x to each electron's own
                    // velocity.
                    Vector3 p = d.m.localPosition + (d.v + (_mtBat ? Vector3.right * 1.6f : Vector3.zero)) * dt;
                    // Past the right edge, with the battery on the electron reappears at the left
                    // edge so the current circulates; without it the position is mirrored back by
                    // the overshoot.
                    if (p.x > BX) p.x = _mtBat ? -BX : BX - (p.x - BX);
                    // At the left edge the position is clamped and the x velocity is made
                    // positive.
                    if (p.x < -BX) { p.x = -BX; d.v.x = Mathf.Abs(d.v.x); }
                    if (Mathf.Abs(p.y) > BY) { p.y = Mathf.Sign(p.y) * BY; d.v.y = -d.v.y; }
                    if (Mathf.Abs(p.z) > BZ) { p.z = Mathf.Sign(p.z) * BZ; d.v.z = -d.v.z; }
                    d.m.localPosition = p;
                }
                // Fires once the last column passes 0.3; after "heat" is in `_mtChk` this check
                // stops repeating.
                if (_mtHeat && _mtTc[_mtTc.Length - 1] > 0.3f && !_mtChk.Contains("heat"))
                {
                    Note(_mtMsg, "ডান প্রান্তও গরম হয়ে গেল! ইলেকট্রন সমুদ্র তাপ বয়ে নিয়েছে।", 1);
                    Mark("heat");
                }
                if (_mtBat && _mtBatMark > 0f)
                {
                    _mtBatMark -= dt;
                    if (_mtBatMark <= 0f)
                    {
                        Note(_mtMsg, "<b>বিদ্যুৎ চলছে!</b> সঞ্চরণশীল ইলেকট্রনের স্রোতই তড়িৎ প্রবাহ।", 1);
                        Mark("bat");
                    }
                }
                // The lattice view ends here, so the hammer animation below runs only in the
                // hammer view.
                return;
            }
            // Hammer test: both hammers drop for 0.25 s and rise again; each strike slides the
            // copper layers a little, while the shattered salt's ions fly apart.
            if (_mtHitT >= 0f)
            {
                _mtHitT += dt;
                // `drop` rises from 0 to 1 over 0.25 s, then falls back over 0.4 s: at 0.45 s it
                // is 0.5, and from 0.65 s on it is 0. Both hammers move 1.4 down at the lowest
                // point.
                float drop = _mtHitT < 0.25f ? _mtHitT / 0.25f : Mathf.Max(0f, 1f - (_mtHitT - 0.25f) / 0.4f);
                _mtHamM.localPosition = new Vector3(-2.4f, 2.2f - 1.4f * drop, 0f);
                _mtHamI.localPosition = new Vector3(2.4f, 2.2f - 1.4f * drop, 0f);
            }
            // The slide grows by 0.08 per hit and stops at 3 hits (0.24). A piece at y = 0.5 after
            // 2 hits (slide 0.16) aims 0.16 right and 0.024 down, eased at 1 − e^(−6·dt).
            float slide = Mathf.Min(_mtHits, 3) * 0.08f;
            foreach (var d in _mtMK)
                d.m.localPosition = Vector3.Lerp(d.m.localPosition, d.p + new Vector3(d.p.y * slide * 2f, -Mathf.Abs(d.p.y) * slide * 0.3f, 0f), 1f - Mathf.Exp(-dt * 6f));
            foreach (var d in _mtHE)
            {
                // These electrons bounce inside a 1.4 × 0.7 × 0.4 half-box by flipping velocity;
                // the position itself is not clamped.
                Vector3 p = d.m.localPosition + d.v * dt;
                if (Mathf.Abs(p.x) > 1.4f) d.v.x = -d.v.x;
                if (Mathf.Abs(p.y) > 0.7f) d.v.y = -d.v.y;
                if (Mathf.Abs(p.z) > 0.4f) d.v.z = -d.v.z;
                d.m.localPosition = p;
            }
            if (_mtShattered)
                foreach (var d in _mtII)
                {
                    // Once shattered, the ions fall under a downward pull of 4 units per second².
                    d.v += Vector3.down * (4f * dt);
                    d.m.localPosition += d.v * dt;
                }
        }

        private string MetalBadge()
        {
            // Shows how many entries `_mtChk` holds, out of three, as Bengali digits via `Bn`.
            return "ধাতু · তামা (Cu) · পরীক্ষা " + BondingContent.Bn(_mtChk.Count) + "/৩";
        }
    }
}
