/*
 * Runs the antacid part of the chemistry concept lab. It builds a 3D stomach model with pooled
 * acid ions, antacid ions, water molecules, gas bubbles and a tablet, along with the Bengali
 * control and info panels, and animates neutralisation each frame. The integer _anAcid is the
 * shared state: AntacidRestart sets it to AcidStart, AntacidDissolve subtracts twice the chosen
 * antacid's power, and PhOf turns it into the pH shown by the meter, labels and liquid colour. A
 * press handled by AntacidDrop starts a timer that UpdateAntacid advances; at 0.9 seconds it calls
 * AntacidDissolve once, and at 1.5 seconds it ends the drop and refreshes AntacidUI. The file also
 * holds guide hints for this part and the alchemy part, plus element colours, atom spheres with
 * camera-facing letters, bonds and radical layouts.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    public partial class ConceptLab : MonoBehaviour
    {
        // ---------- GUIDE HIGHLIGHTS ----------
        void AlchemyGuide()
        {
            // Guide steps are checked in order and each returns after one hint: pick two pills
            // (skipped once casting is done), then use the heat slider, then cast once the mix is
            // molten. Only after that does the quiz guide run, falling back to "none" when it has
            // nothing to show.
            if (_alSel.Count < 2 && !_gDone.Contains("l_cast")) { Hint("l_pick", null, FlowOf(_alPills)); return; }
            if (!_gDone.Contains("l_heat")) { Hint("l_heat", null, _alSlider != null ? _alSlider.transform as RectTransform : null); return; }
            if (!_gDone.Contains("l_cast") && AlchemyMolten()) { Hint("l_cast", new Pill[] { _alCastBtn }); return; }
            if (!AskGuide(_alAsk)) Hint("none");
        }

        // ---------- STAGE ----------
        // Drops the references to the stomach model objects.
        void ClearAntacidRefs()
        {
            // Only the references are nulled here and the objects are not destroyed by this
            // method, so after the list clears below the pools stay empty until BuildAntacidStage
            // fills them again.
            _anRoot = _anBody = _anTablet = null;
            _anLiquid = _anTabletR = null; _anTitle = null;
            _anH.Clear(); _anOH.Clear(); _anWater.Clear(); _anGas.Clear();
            _anPills = null; _anGo = _anAgain = null; _anName = _anEq = _anState = null; _anPh = null; _anAsk = null;
        }

        // +n: surplus acid, −n: surplus antacid.
        static float PhOf(int acid)
        {
            // Surplus antacid raises pH by one per unit from 4, capped at 9: -2 gives 6, and -5 or
            // below gives 9. Surplus acid lowers it linearly from 4 at zero to 1 at 12, using
            // float division: 6 gives 2.5. Both branches meet at 4 when acid is 0, and values
            // above 12 give a pH below 1.
            if (acid < 0) return Mathf.Min(9f, 4f + 1f * -acid);
            return 1f + 3f * (1f - acid / 12f);
        }

        static Color PhColor(float ph)
        {
            Color[] stops = { Hex("e03131"), Hex("ff922b"), Hex("fcc419"), Hex("51cf66"), Hex("4dabf7") };
            // pH is mapped onto five colour stops spaced two pH units apart, starting at pH 1. For
            // example, pH 4 gives s = 1.5, halfway between the second and third stops. Clamping
            // just under 4 keeps i + 1 inside the array, so pH 9 or more gives almost exactly the
            // last stop and anything below 1 gives the first.
            float s = Mathf.Clamp((ph - 1f) / 2f, 0f, stops.Length - 1.001f);
            int i = Mathf.FloorToInt(s);
            return Color.Lerp(stops[i], stops[i + 1], s - i);
        }

        void BuildAntacidStage()
        {
            // Every ion list is a fixed pool built up front and later only toggled active, so
            // AntacidDissolve and UpdateAntacid never create objects. The body is tilted 14
            // degrees, and the wall, liquid and food pipe are its children.
            _anRoot = Node("Stomach Model", _view, true).transform;
            _anBody = Node("Stomach", _anRoot, false).transform;
            _anBody.localRotation = Quaternion.Euler(0, 0, -14);
            Part3D(_anBody, "Wall", SphereMesh, Glass("stomach_wall", Hex("ffc9c9", 0.2f), 0.85f, Color.black), Vector3.zero,
                new Vector3(4.6f, 3.4f, 2.6f), Hex("ffc9c9", 0.2f));
            _anLiquid = Part3D(_anBody, "Gastric Juice", SphereMesh, Glass("stomach_juice", Hex("e03131", 0.5f), 0.9f, Color.black), new Vector3(0f, -0.55f, 0f),
                new Vector3(4.1f, 2.1f, 2.2f), Hex("e03131", 0.5f));
            Part3D(_anBody, "Food Pipe", CylMesh, GlassMat, new Vector3(-1.6f, 2.2f, 0f),
                new Vector3(0.55f, 1.8f, 0.55f), Hex("ffc9c9", 0.2f)).transform.localRotation = Quaternion.Euler(0, 0, 24);
            for (int i = 0; i < AcidStart; i++)
            {
                // One H+ is made per starting acid unit, each with a random home in the lower part
                // of the body. AntacidRestart puts them back there, and UpdateAntacid wobbles them
                // around it.
                var o = Orb(_anRoot, "H+ " + (i + 1), Vector3.zero, 0.12f, Hex("ff6b6b"), Hex("ff6b6b") * 0.9f);
                var home = new Vector3(Random.Range(-1.55f, 1.55f), Random.Range(-1.25f, -0.15f), Random.Range(-0.6f, 0.6f));
                _anH.Add(new Ion { t = o.transform, r = o, home = home });
            }
            for (int i = 0; i < 24; i++)
            {
                // 24 hidden OH- ions; AntacidDissolve takes the first inactive ones and stops when
                // none are left.
                var o = Orb(_anRoot, "OH- " + (i + 1), Vector3.zero, 0.12f, Hex("4dabf7"), Hex("4dabf7") * 0.9f);
                o.gameObject.SetActive(false);
                _anOH.Add(new Ion { t = o.transform, r = o });
            }
            for (int i = 0; i < 10; i++)
            {
                // Ten hidden water molecules, each an O with two H atoms, are reused for the
                // short-lived product of every H+ and OH- meeting.
                var g = Node("H2O " + (i + 1), _anRoot, false).transform;
                Atom(g, "O", "O", 0.13f).transform.localPosition = Vector3.zero;
                Atom(g, "H1", "H", 0.08f).transform.localPosition = new Vector3(-0.15f, 0.1f, 0);
                Atom(g, "H2", "H", 0.08f).transform.localPosition = new Vector3(0.15f, 0.1f, 0);
                g.gameObject.SetActive(false);
                _anWater.Add(new Ion { t = g });
            }
            for (int i = 0; i < AcidStart; i++)
            {
                // The gas bubble pool is the same size as the H+ pool; only the antacid at index 2
                // releases bubbles.
                var o = Part3D(_anRoot, "CO2 Bubble " + (i + 1), SphereMesh, GlassMat, Vector3.zero, Vector3.one * 0.16f, Hex("e7f5ff", 0.45f));
                o.gameObject.SetActive(false);
                _anGas.Add(new Ion { t = o.transform, r = o });
            }
            _anTabletR = Part3D(_anRoot, "Tablet", CylMesh, SolidMat, Vector3.zero, new Vector3(0.55f, 0.16f, 0.55f), Hex("f8f9fa"), Hex("f8f9fa") * 0.2f);
            _anTablet = _anTabletR.transform;
            _anTablet.gameObject.SetActive(false);
            _anTitle = Label(_anRoot, "", CLabel, 3.4f, "Name Label", false);
            // The title floats above the model; AntacidUI fills in its pH and state text.
            _anTitle.transform.localPosition = new Vector3(0, 3.1f, 0);
            _result3D = ResultLabel(_anRoot, 2.6f, 9f);
        }

        void BuildAntacidControls(Transform content)
        {
            var root = VBox(content, 10, "Antacid Panel");
            Section(root, "এন্টাসিড বাছুন");
            // Picking a pill stores its index in _anKind. AntacidDissolve, AntacidUI and
            // AntacidBadge all use that index into the ConceptContent arrays, so those arrays need
            // to be at least as long as AntFormula.
            _anPills = PillFlow(root, "Antacid Buttons", ConceptContent.AntFormula.Length, 1, 17,
                i => { _anKind = i; Done("a_pick"); AntacidUI(); });
            for (int k = 0; k < _anPills.Count; k++) SetPillText(_anPills[k], ConceptContent.AntFormula[k]);
            var card = Card(root, "Antacid Card", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 6);
            _anName = InfoText(card, "", 16, CMuted, "Name");
            _anEq = InfoText(card, "", 18, CInk, "Equation");
            var row = HBox(root, 8, TextAnchor.MiddleLeft, "Antacid Actions");
            // AntacidUI disables this button while a tablet is falling.
            _anGo = MakePill(row, "একটি ট্যাবলেট দিন", 0, AntacidDrop, 17);
            _anAgain = MakePill(row, "আবার শুরু", 1, () => { AntacidRestart(); Done("a_again"); }, 16);
            Section(root, "পাকস্থলীর pH");
            var phCard = Card(root, "pH Card", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 6);
            _anPh = MakeMeter(phCard, "pH (০–৯)", Hex("e03131"));
            _anState = InfoText(phCard, "", 16, CInk, "State");
            _anAsk = MakeAsk(root, "Antacid Ask", ConceptContent.AQuiz, null);
            Pause(root);
            // The panel is registered under Part in _ctrlRoots, just as the info pane is
            // registered in _panes.
            _ctrlRoots[Part] = root.gameObject;
        }

        void BuildAntacidInfo(Transform content)
        {
            var root = VBox(content, 12, "Antacid Info");
            InfoHeader(root, "রসায়নের সাথে অন্যান্য বিজ্ঞানের সম্পর্ক", ConceptContent.PartTags[1], "এসিড + ক্ষারক → লবণ + পানি");
            var a = InfoBlock(root, "Intro");
            InfoText(a, "পাকস্থলীতে <b>হাইড্রোক্লোরিক এসিড (HCl)</b> খাবার হজমে সাহায্য করে। এসিড বেশি হলে বুক জ্বালা করে, " +
                     "একে বলে <b>এসিডিটি</b>। <b>এন্টাসিড</b> হলো ক্ষারক, যা বাড়তি এসিডকে <b>প্রশমিত</b> করে। " +
                     "জীববিজ্ঞান, চিকিৎসাবিজ্ঞান আর রসায়ন এখানে একসাথে কাজ করে।", 18, CInk, "Body");
            // Each table row pairs an antacid's formula with the equation at the same index.
            var rows = new string[ConceptContent.AntFormula.Length][];
            for (int i = 0; i < rows.Length; i++) rows[i] = new[] { ConceptContent.AntFormula[i], ConceptContent.AntEq[i] };
            Table(root, "Antacid Table", "এন্টাসিডের প্রশমন বিক্রিয়া", ConceptContent.AHead, rows, 0.6f);
            var b = Block(root, "pH Scale", "pH স্কেল");
            InfoText(b, "<color=#ff6b6b><b>০–৬ এসিড</b></color> · <color=#8ce99a><b>৭ নিরপেক্ষ</b></color> · " +
                     "<color=#74c0fc><b>৮–১৪ ক্ষারক</b></color>। পাকস্থলীর রস স্বাভাবিকভাবে বেশ অম্লীয়, pH প্রায় ১.৫ থেকে ৩.৫।", 16, CStageInk, "Text");
            ExampleCards(root, ConceptContent.AExamples);
            _panes[Part] = root.gameObject;
        }

        void ResetAntacid()
        {
            // A reset goes back to the first antacid and clears the quiz before restarting the
            // stomach.
            _anKind = 0;
            AskReset(_anAsk);
            AntacidRestart();
        }

        void AntacidRestart()
        {
            // An _anDrop of -1 means no tablet is in flight. _anShownPh is snapped to the starting
            // pH so the liquid colour does not ease across from the old value.
            _anAcid = AcidStart; _anTabs = 0; _anPending = 0; _anDrop = -1f;
            _anShownPh = PhOf(_anAcid);
            foreach (var x in _anH) { x.on = true; x.t.gameObject.SetActive(true); x.t.localPosition = x.home; }
            foreach (var x in _anOH) { x.on = false; x.target = null; x.t.gameObject.SetActive(false); }
            foreach (var x in _anWater) x.t.gameObject.SetActive(false);
            foreach (var x in _anGas) x.t.gameObject.SetActive(false);
            if (_anTablet) _anTablet.gameObject.SetActive(false);
            AntacidUI();
        }

        void AntacidDrop()
        {
            // Presses are ignored while a drop is running, so only one tablet is in the stomach at
            // a time. _anTabs counts tablets given since the last restart.
            if (_anDrop >= 0f) return;
            Done("a_drop");
            _anDrop = 0f; _anTabs++;
            // The tablet restarts above the food pipe at full size, because the previous drop
            // shrank it.
            if (_anTablet) { _anTablet.gameObject.SetActive(true); _anTablet.localPosition = new Vector3(-1.6f, 3.4f, 0f); _anTablet.localScale = new Vector3(0.55f, 0.16f, 0.55f); }
            AntacidUI();
        }

        void AntacidDissolve()
        {
            // Each unit of the antacid's power neutralises two acid units. For example, a power of
            // 3 releases 6 OH- ions and lowers _anAcid by 6.
            int n = ConceptContent.AntPower[_anKind] * 2;
            Vector3 from = _anTablet ? _anTablet.localPosition : Vector3.zero;
            for (int k = 0; k < n; k++)
            {
                // Each released ion starts near the tablet and aims at an active H+ that no other
                // active OH- is already chasing. If none is free, its target is null and it only
                // drifts to a random home.
                var x = _anOH.Find(o => !o.on);
                if (x == null) break;
                x.on = true; x.t.gameObject.SetActive(true); x.t.localPosition = from + Random.insideUnitSphere * 0.2f;
                x.target = _anH.Find(h => h.on && !_anOH.Exists(o => o.on && o.target == h));
                x.home = new Vector3(Random.Range(-1.4f, 1.4f), Random.Range(-1.2f, -0.2f), Random.Range(-0.5f, 0.5f));
            }
            // _anAcid drops by the full n even when the pool ran out and fewer ions appeared.
            _anAcid -= n;
            // Only the antacid at index 2 gives off gas, up to six bubbles. Each bubble gets a
            // random head start on its life so they do not all rise in step.
            if (_anKind == 2)
                for (int k = 0; k < 6; k++)
                {
                    var g = _anGas.Find(x => !x.t.gameObject.activeSelf);
                    if (g == null) break;
                    g.t.gameObject.SetActive(true); g.t.localPosition = from + new Vector3(Random.Range(-0.4f, 0.4f), 0f, Random.Range(-0.3f, 0.3f)); g.life = Random.Range(0f, 0.6f);
                }
            // The flash depends on the new pH: above PhHigh warns of too little acid, from PhLow
            // to PhHigh reports relief, and below PhLow shows nothing.
            float p = PhOf(_anAcid);
            if (p > PhHigh) ShowFlash("এসিড খুব কমে গেছে!", "বেশি এন্টাসিড হজমের জন্যও ক্ষতিকর", 2.6f);
            else if (p >= PhLow) ShowFlash("আরাম!", "বাড়তি এসিড প্রশমিত হয়েছে: এসিড + ক্ষারক → লবণ + পানি", 2.6f);
            AntacidUI();
        }

        void AntacidUI()
        {
            if (_anPills != null) for (int i = 0; i < _anPills.Count; i++) SetPillOn(_anPills[i], i == _anKind);
            SetText(_anName, ConceptContent.AntName[_anKind] + " · " + ConceptContent.AntNote[_anKind]);
            SetText(_anEq, ConceptContent.AntEq[_anKind]);
            float p = PhOf(_anAcid);
            // The state text uses the same bands as the flashes: below PhLow is excess acid, up to
            // and including PhHigh is normal, and above that is too little acid.
            string st = p < PhLow ? "<color=#ff8a80><b>অতিরিক্ত এসিড</b></color> · বুক জ্বালা করছে"
                : p <= PhHigh ? "<color=#8ce99a><b>স্বাভাবিক</b></color> · হজমের জন্য যতটুকু এসিড দরকার ততটুকু আছে"
                : "<color=#ffd43b><b>এসিড খুব কম</b></color> · খাবার ঠিকমতো হজম হবে না";
            SetText(_anState, st);
            // The meter fill is pH divided by 9, the top of PhOf's range.
            SetMeter(_anPh, p / 9f, "pH " + ConceptContent.Bn(p, 1));
            if (_anPh != null && _anPh.fillImg) _anPh.fillImg.color = PhColor(p);
            // The drop button is off while a tablet is falling, or once _anAcid is below -4; at
            // -5, PhOf already reaches its cap of 9.
            SetPillDisabled(_anGo, _anDrop >= 0f || _anAcid < -4);
            SetLabel(_anTitle, "pH " + ConceptContent.Bn(p, 1) + " · " + (p < PhLow ? "অতিরিক্ত এসিড" : p <= PhHigh ? "স্বাভাবিক" : "এসিড খুব কম"), CLabel);
            ShowTip("ট্যাবলেট: <b>" + ConceptContent.Bn(_anTabs) + "টি</b> · লাল বল H<sup>+</sup> (এসিড), নীল বল OH<sup>−</sup> (এন্টাসিড)। দুটি মিলে পানি (H<sub>2</sub>O) হয়।");
            UpdateBadge();
        }

        void UpdateAntacid(float dt, float raw)
        {
            float now = Time.time;
            // The drop timeline advances only while dt is positive. From 0 to 0.9 seconds the
            // tablet falls along a smoothstep curve, from 0.9 to 1.5 seconds it shrinks towards
            // nothing, and it spins the whole time.
            if (_anDrop >= 0f && dt > 0f)
            {
                _anDrop += dt;
                if (_anTablet)
                {
                    if (_anDrop < 0.9f)
                    {
                        float t = Mathf.SmoothStep(0f, 1f, _anDrop / 0.9f);
                        _anTablet.localPosition = Vector3.Lerp(new Vector3(-1.6f, 3.4f, 0f), new Vector3(-0.3f, -0.4f, 0f), t);
                    }
                    else _anTablet.localScale = Vector3.Lerp(new Vector3(0.55f, 0.16f, 0.55f), Vector3.one * 0.01f, (_anDrop - 0.9f) / 0.6f);
                    _anTablet.Rotate(0, dt * 200f, 0);
                }
                // _anPending makes the dissolve fire once per drop, even though _anDrop stays past
                // 0.9 for several frames.
                if (_anDrop >= 0.9f && _anPending == 0) { _anPending = 1; AntacidDissolve(); }
                // At 1.5 seconds the drop ends and the tablet is hidden; AntacidUI then re-enables
                // the button.
                if (_anDrop >= 1.5f) { _anDrop = -1f; _anPending = 0; if (_anTablet) _anTablet.gameObject.SetActive(false); AntacidUI(); }
            }

            foreach (var x in _anH)
                if (x.on) x.t.localPosition = x.home + new Vector3(Wave(now, 1.3f, 0.12f, x.home.x * 3f), Wave(now, 1.7f, 0.08f, x.home.z * 5f), 0f);
            foreach (var o in _anOH)
                if (o.on)
                {
                    // An OH- with a live target chases the target's current, wobbling position at
                    // 2.4 units per second. Within about 0.14 units (squared distance 0.02), both
                    // ions vanish and a water molecule appears there for 1.6 seconds. Ions without
                    // a live target ease toward their home with a side-to-side wave instead.
                    if (o.target != null && o.target.on)
                    {
                        o.t.localPosition = Vector3.MoveTowards(o.t.localPosition, o.target.t.localPosition, dt * 2.4f);
                        if ((o.t.localPosition - o.target.t.localPosition).sqrMagnitude < 0.02f)
                        {
                            o.target.on = false; o.target.t.gameObject.SetActive(false);
                            o.on = false; o.t.gameObject.SetActive(false);
                            var wdb = _anWater.Find(x => !x.t.gameObject.activeSelf);
                            if (wdb != null) { wdb.t.gameObject.SetActive(true); wdb.t.localPosition = o.t.localPosition; wdb.life = 1.6f; }
                            Burst(o.t.localPosition, Hex("e7f5ff"), 5, 0.8f, 0.1f, 0.4f);
                        }
                    }
                    else
                        o.t.localPosition = Vector3.Lerp(o.t.localPosition, o.home + new Vector3(Wave(now, 1.1f, 0.15f, o.home.x * 4f), 0, 0), dt * 1.5f);
                }
            foreach (var w in _anWater)
                if (w.t.gameObject.activeSelf)
                {
                    // Water molecules rise half a unit per second while spinning, and hide when
                    // their life runs out.
                    w.life -= dt; w.t.localPosition += Vector3.up * dt * 0.5f; w.t.Rotate(0, dt * 120f, 0);
                    if (w.life <= 0f) w.t.gameObject.SetActive(false);
                }
            foreach (var g in _anGas)
                if (g.t.gameObject.activeSelf)
                {
                    // Bubbles count their life upward from its random start and rise 0.9 units per
                    // second with a small wobble. They hide above y 0.6 or after 2.5 seconds.
                    g.life += dt; g.t.localPosition += new Vector3(Wave(now, 6f, 0.004f, g.life * 9f), dt * 0.9f, 0f);
                    if (g.t.localPosition.y > 0.6f || g.life > 2.5f) g.t.gameObject.SetActive(false);
                }

            float targetPh = PhOf(Mathf.Max(_anAcid, -9));
            // The displayed pH eases toward the true value at 1.2 pH units per second of raw time.
            // The liquid colour therefore shifts gradually, while the meter in AntacidUI jumps at
            // once.
            _anShownPh = Mathf.MoveTowards(_anShownPh, targetPh, raw * 1.2f);
            if (_anLiquid)
            {
                var c = PhColor(_anShownPh);
                Tint(_anLiquid, new Color(c.r, c.g, c.b, 0.5f), c * 0.25f);
                // The liquid keeps its semi-transparent pH colour, glows at a quarter strength,
                // and bobs slightly in height.
                _anLiquid.transform.localScale = new Vector3(4.1f, 2.1f + Wave(now, 2f, 0.04f, 0), 2.2f);
            }
        }

        /// <summary>
        /// The badge shows the chosen antacid's formula and the number of tablets given.
        /// </summary>
        string AntacidBadge() { return "এন্টাসিড · " + ConceptContent.AntFormula[_anKind] + " · ট্যাবলেট " + ConceptContent.Bn(_anTabs); }

        void AntacidGuide()
        {
            // Until a tablet has been dropped, the guide highlights the drop button; after that it
            // hands over to the quiz.
            if (!_gDone.Contains("a_drop")) { Hint("a_drop", new Pill[] { _anGo }); return; }
            if (!AskGuide(_anAsk)) Hint("none");
        }

        // ---------- MOLECULES ----------
        static Color ElColor(string s)
        {
            // Each element symbol has a fixed colour; unlisted symbols fall back to a default.
            switch (s)
            {
                case "H": return Hex("f1f3f5");
                case "Li": return Hex("cc5de8");
                case "Be": return Hex("94d82d");
                case "B": return Hex("ffc078");
                case "C": return Hex("5c636a");
                case "N": return Hex("4dabf7");
                case "O": return Hex("ff4d6d");
                case "F": return Hex("8ce99a");
                case "Ne": return Hex("ffc9c9");
                case "Na": return Hex("b197fc");
                case "Mg": return Hex("63e6be");
                case "Al": return Hex("c0c8d4");
                case "Si": return Hex("e0c097");
                case "P": return Hex("ffa94d");
                case "S": return Hex("ffd43b");
                case "Cl": return Hex("51cf66");
                case "Ar": return Hex("d0bfff");
                case "K": return Hex("9775fa");
                case "Ca": return Hex("dee2e6");
                case "Fe": return Hex("e8590c");
                case "Cu": return Hex("d9773a");
                case "Zn": return Hex("9fb3c8");
                case "Ag": return Hex("e9ecef");
                case "Pb": return Hex("7d8590");
                default: return Hex("adb5bd");
            }
        }
        static float ElRad(string s)
        {
            switch (s)
            {
                // H is smallest, the four second-row symbols listed are mid-sized, F is slightly
                // smaller, and everything else gets 0.55.
                case "H": return 0.30f;
                case "C": case "N": case "O": case "B": return 0.42f;
                case "F": return 0.40f;
                default: return 0.55f;
            }
        }
        Material ElMat(string s)
        {
            var c = ElColor(s);
            // The six listed metals get 0.74 and 0.5 for the two Lit parameters instead of 0.58
            // and 0.05, and every atom gets a faint emission of 6 percent of its colour.
            bool metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            return Lit("atom_" + s, c, metal ? 0.74f : 0.58f, metal ? 0.5f : 0.05f, c * 0.06f);
        }
        /// <summary>
        /// BondMat calls Lit on every read, always with the name bond_dark.
        /// </summary>
        Material BondMat => Lit("bond_dark", Hex("3a4656"), 0.6f, 0.1f, Color.black);

        MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            var m = Ball(parent, objName, r, () => ElMat(sym), keep);
            // A scale of 2r sets the sphere's size; PlaceLetters later reads half of the world x
            // scale back as the radius.
            m.transform.localScale = Vector3.one * (r * 2f);
            var c = ElColor(sym);
            // The text colour is chosen by weighted brightness: colours above 0.72 get dark text,
            // all others get white. Two-letter symbols use a smaller size factor so they fit.
            bool darkText = (c.r * 0.30f + c.g * 0.59f + c.b * 0.11f) > 0.72f;
            var lbl = Label(parent, sym, darkText ? Hex("1b2430") : Color.white, r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol", false);
            lbl.fontStyle = FontStyles.Bold;
            lbl.transform.localPosition = m.transform.localPosition;
            // Each label is paired with its atom so PlaceLetters can move it every frame.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(lbl, m.transform));
            return m;
        }

        // Each letter sits on the surface of its atom, on the side facing the camera.
        void PlaceLetters()
        {
            var cam = Cam;
            if (cam == null) return;
            Vector3 toward = cam.transform.position;
            // The loop runs backwards so RemoveAt does not skip entries. Pairs whose label or atom
            // has been destroyed are dropped, and hidden labels are left where they are.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                var lbl = _letters[i].Key; var atom = _letters[i].Value;
                if (lbl == null || atom == null) { _letters.RemoveAt(i); continue; }
                if (!lbl.gameObject.activeInHierarchy) continue;
                Vector3 centre = atom.position;
                float  r = atom.lossyScale.x * 0.5f;
                // The letter sits 15 percent beyond the atom's radius, on the line towards the
                // camera, so it shows in front of the sphere from any view.
                lbl.transform.position = centre + (toward - centre).normalized * (r * 1.15f);
            }
        }

        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick = 0.12f, bool keep = false)
        {
            var m = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            // Rod stretches the cylinder between a and b at the given thickness.
            Rod(m.transform, a, b, thick);
            return m.transform;
        }

        /// Atom symbols, local positions and single bonds (as atom-index pairs) of a radical.
        static void RadAtoms(string key, List<string> el, List<Vector3> pos, List<Vector2Int> bonds)
        {
            // A appends a symbol and its position, so index i in el matches index i in pos; B
            // records a bond as a pair of those indices. Index 0 is always the central atom.
            // Entries are appended, so the bond indices are only right if the lists start empty.
            void A(string s, Vector3 p) { el.Add(s); pos.Add(p); }
            void B(int x, int y) { bonds.Add(new Vector2Int(x, y)); }
            switch (key)
            {
                case "NH4":   A("N", Vector3.zero); foreach (var v in T4) A("H", v); for (int i = 1; i <= 4; i++) B(0, i); break;
                case "PH4":   A("P", Vector3.zero); foreach (var v in T4) A("H", v * 1.3f); for (int i = 1; i <= 4; i++) B(0, i); break;
                case "CO3":   A("C", Vector3.zero); foreach (var v in PL3) A("O", v * 1.25f); for (int i = 1; i <= 3; i++) B(0, i); break;
                // The hydrogen is added after the three oxygens, at index 4, and is bonded to the
                // first oxygen rather than the carbon.
                case "HCO3":  A("C", Vector3.zero); foreach (var v in PL3) A("O", v * 1.25f); A("H", new Vector3(2.15f, 0f, 0f)); for (int i = 1; i <= 3; i++) B(0, i); B(1, 4); break;
                case "SO4": case "PO4":
                    A(key == "SO4" ? "S" : "P", Vector3.zero); foreach (var v in T4) A("O", v * (key == "SO4" ? 1.45f : 1.5f)); for (int i = 1; i <= 4; i++) B(0, i); break;
                // The hydrogen at index 5 lies further out along the first tetrahedral direction,
                // past the first oxygen, and is bonded to that oxygen.
                case "HSO4":  A("S", Vector3.zero); foreach (var v in T4) A("O", v * 1.45f); A("H", T4[0] * 2.35f); for (int i = 1; i <= 4; i++) B(0, i); B(1, 5); break;
                case "SO3":   A("S", Vector3.zero); foreach (var v in PYR) A("O", v * 1.45f); for (int i = 1; i <= 3; i++) B(0, i); break;
                case "NO3":   A("N", Vector3.zero); foreach (var v in PL3) A("O", v * 1.2f); for (int i = 1; i <= 3; i++) B(0, i); break;
                case "NO2":   A("N", Vector3.zero); A("O", new Vector3(1.05f, -0.6f, 0f)); A("O", new Vector3(-1.05f, -0.6f, 0f)); B(0, 1); B(0, 2); break;
                // Any key not listed builds OH.
                default:      A("O", Vector3.zero); A("H", new Vector3(0.95f, 0f, 0f)); B(0, 1); break;   // OH⁻
            }
        }
    }
}
