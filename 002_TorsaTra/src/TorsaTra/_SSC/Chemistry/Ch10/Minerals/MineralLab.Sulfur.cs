/*
 * Builds, animates and tears down the sulfur topic of the mineral lab. The topic has a 3D
 * contact-process plant, an acid-demo rack, a control panel and an info pane. The Build methods
 * create scene objects and widgets and keep them in the _sf fields. Button and slider callbacks
 * change mode, stage, temperature, catalyst and demo state, then call SulfurUI to sync visibility,
 * labels and readouts, while UpdateSulfur animates from the same state every frame. Topics wires
 * these methods and those of six other topics into Topic records, and the rest of the file builds
 * cached sprites and the overlay canvas.
 */
using System;
using System.Linq;
using System.Text;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab : MonoBehaviour
    {
        /// <summary>
        /// Nulls every scene and widget reference the sulfur build stored and empties the gas and
        /// tray lists, so the null checks in SulfurUI and UpdateSulfur skip objects of a torn-down
        /// stage; this is the clear entry of the sulfur Topic.
        /// </summary>
        void ClearSulfurRefs()
        {
            _sfRoot = _sfPlant = _sfDemo = _sfFire = null;
            _sfCarbon = null; _sfGas.Clear(); _sfTrays.Clear(); _sfTube = _sfProduct = null;
            _sfFireR = _sfCarbonR = null; _sfSolid = null; _sfFumes = null;
            _sfTitle = _sfStageL = null; _sfModes = _sfDemos = null; _sfNext = _sfAdd = null;
            _sfCat = null; _sfTempS = null; _sfTempT = _sfRead = null; _sfMsg = null;
            _sfPlantBox = _sfDemoBox = null; _sfAsk = null;
        }

        /// <summary>
        /// Draws a grey cylinder centred at the midpoint of a and b, 0.10 longer than their
        /// distance so neighbouring pipes overlap at the joints, and turned so its up axis points
        /// from a to b. For a = (0,0,0) and b = (0,2,0) the centre is (0,1,0) and the length 2.1.
        /// </summary>
        void Pipe(Transform parent, Vector3 a, Vector3 b)
        {
            var cyl = Cyl(parent, "Pipe", (a + b) * 0.5f, 0.07f, (b - a).magnitude + 0.10f,
                Hex("adb5bd"));
            cyl.transform.localRotation = Quaternion.FromToRotation(Vector3.up, (b - a).normalized);
        }

        void BuildSulfurStage()
        {
            _sfRoot = Node("Sulfur Model", _view, true).transform;
            BenchTop(_sfRoot, new Vector3(0f, -1.7f, 0f), new Vector3(7.6f, 0.16f, 2.2f));

            // --- Contact process plant ------------------------------------
            _sfPlant = Node("Contact Plant", _sfRoot, false).transform;
            Part3D(_sfPlant, "Furnace", CylMesh, SolidMat, new Vector3(-2.6f, -0.65f, 0f), new Vector3(1.2f, 1.8f, 1.2f), Hex("e8590c"));
            // The renderer is kept in _sfFireR and its transform in _sfFire, which UpdateSulfur
            // hides before stage 1 and stretches to flicker afterwards.
            _sfFireR = Part3D(_sfPlant, "Fire", ConeMesh, Unlit("ch10_fire", Color.white, true, null, true),
                new Vector3(-2.6f, -0.9f, -0.62f), new Vector3(0.6f, 0.8f, 0.05f), Hex("ffa94d", 0.9f));
            _sfFire = _sfFireR.transform;
            Tag3D(_sfPlant, "চুল্লি", new Vector3(-2.6f, -1.85f, -0.7f), CInk, 1.7f, "Furnace Label");

            Part3D(_sfPlant, "Converter", BoxMesh, SolidMat, new Vector3(-0.3f, -0.2f, 0f), new Vector3(1.2f, 2.4f, 1f), Hex("1c7ed6"));
            // Three trays sit on the converter's front face at y = -0.9, -0.3 and 0.3;
            // UpdateSulfur tints them by catalyst state and stage.
            for (int t = 0; t < 3; t++)
            {
                _sfTrays.Add(Box(_sfPlant, "Catalyst Tray " + (t + 1),
                    new Vector3(-0.3f, -0.9f + t * 0.6f, -0.52f), new Vector3(1.0f, 0.12f, 0.02f),
                    Hex("8ce99a"), Hex("8ce99a") * 0.3f));
            }
            Tag3D(_sfPlant, "রূপান্তরক (V<sub>2</sub>O<sub>5</sub>)",
                new Vector3(-0.3f, -1.85f, -0.7f), CInk, 1.7f, "Converter Label");

            Part3D(_sfPlant, "Absorber", CylMesh, SolidMat, new Vector3(2.3f, -0.4f, 0f), new Vector3(1.1f, 2.2f, 1.1f), Hex("e599f7"));
            Tag3D(_sfPlant, "শোষণ টাওয়ার", new Vector3(2.3f, -1.85f, -0.7f), CInk, 1.7f, "Absorber Label");

            // Joins consecutive SfPath points with pipes, except leg index 3 (SfPath[3] to
            // SfPath[4]), which gets no pipe; gas puffs in UpdateSulfur still travel every leg.
            for (int i = 0; i < SfPath.Length - 1; i++)
            {
                if (i == 3) continue;
                Pipe(_sfPlant, SfPath[i], SfPath[i + 1]);
            }

            _sfProduct = TestTube(_sfPlant, "Product", new Vector3(3.3f, -1.62f, 0f), 0.22f, 1.2f,
                Hex("f8f9fa", 0.6f), 0f);

            // Sixteen puffs start with phases k = 0, 1/16, 2/16 and so on, spread evenly around
            // the loop, so the stream looks continuous once UpdateSulfur advances them.
            for (int i = 0; i < 16; i++)
            {
                _sfGas.Add(new Puff { t = Orb(_sfPlant, "Gas " + (i + 1), Vector3.zero, 0.09f, Color.white).transform, k = i / 16f });
            }
            // Starts empty; SulfurUI fills it with the equation of the latest completed stage.
            _sfStageL = Tag3D(_sfPlant, "", new Vector3(0f, 1.65f, 0f), Hex("ffe066"), 2.1f, "Stage Equation");

            // --- Acid demos on a rack -------------------------------------
            _sfDemo = Node("Acid Demos", _sfRoot, false).transform;
            Rack(_sfDemo, new Vector3(0f, -1.6f, 0f), 2.4f);
            _sfTube = TestTube(_sfDemo, "Demo Tube", new Vector3(0f, -1.55f, 0f), 0.45f, 2.8f,
                Hex("f8f9fa", 0.3f), 0.25f);
            // The reagent in the tube: SulfurUI tints it per demo, and UpdateSulfur hides it as
            // the reaction runs.
            _sfSolid = Cyl(_sfDemo, "Demo Solid", new Vector3(0f, -1.15f, 0f), 0.30f, 0.35f,
                Color.white);
            // Created at the origin with unit height; UpdateSulfur scales and places it from the
            // reaction progress.
            _sfCarbonR = Cyl(_sfDemo, "Carbon Column", Vector3.zero, 0.32f, 1f, Hex("212529"));
            _sfCarbon = _sfCarbonR.transform;
            _sfFumes = Bubbles(_sfDemo, "Fume", 14, 0.07f, Hex("dee2e6", 0.55f));

            Part3D(_sfDemo, "Acid Bottle", BottleMesh, SolidMat, new Vector3(-1.6f, -1.62f, 0f), new Vector3(0.7f, 1.4f, 0.7f), Hex("8d6e63"));
            Tag3D(_sfDemo, "গাঢ় H<sub>2</sub>SO<sub>4</sub>", new Vector3(-1.6f, 0.05f, 0f), Hex("ffe066"), 1.8f, "Bottle Label");

            _sfTitle = Label(_sfRoot, "", CLabel, 3.4f, "Name Label");
            _sfTitle.transform.localPosition = new Vector3(0f, 2.4f, 0f);
            _result3D = ResultLabel(_sfRoot, 2.05f, 9f);
        }

        void BuildSulfurControls(Transform content)
        {
            var card = VBox(content, 10f, "Sulfur Panel");
            // Pill 0 shows the plant and pill 1 the demo rack. Choosing either records the
            // "s_mode" guide step and calls SulfurRestart, which resets stage and demo state but
            // keeps temperature and catalyst.
            _sfModes = PillFlow(card, "Mode Buttons", 2, 1, 15f, i =>
            {
                Done("s_mode"); _sfMode = i; SulfurRestart();
            });
            for (int i = 0; i < 2; i++) SetPillText(_sfModes[i], MineralContent.SModes[i]);

            // -------- Plant box
            _sfPlantBox = VBox(card, 8f, "Plant Box");
            // Flips _sfCatOn and redraws the switch itself before SulfurUI rereads SfConversion,
            // so the readout shows the effect at once.
            _sfCat = Switch(_sfPlantBox, "V<sub>2</sub>O<sub>5</sub> প্রভাবক", () =>
            {
                _sfCatOn = !_sfCatOn;
                SetSwitch(_sfCat, _sfCatOn);
                SulfurUI();
            });
            _sfTempT = SliderRow(_sfPlantBox, "রূপান্তরকের তাপমাত্রা", out _sfTempS,
                300f, 700f, Hex("ff922b"), v =>
                {
                    // Values in 300–700 snap to steps of 10: v = 453.7 gives 45.37, which rounds
                    // to 45, so _sfTemp = 450.
                    Done("s_temp"); _sfTemp = Mathf.Round(v / 10f) * 10f; SulfurUI();
                });
            _sfNext = MakePill(_sfPlantBox, "পরের ধাপ চালান", 0, SulfurNext);

            // -------- Demo box
            _sfDemoBox = VBox(card, 8f, "Demo Box");
            Section(_sfDemoBox, "টেস্টটিউবে কী নেবেন?");
            // Picking a demo clears the add flag, the reaction timer and the note, so the new
            // reagent starts unreacted and the add button is enabled again.
            _sfDemos = PillFlow(_sfDemoBox, "Demo Buttons", 3, 1, 15f, i =>
            {
                Done("s_demo");
                _sfDemoSel = i; _sfAdded = false; _sfDemoT = 0f;
                Note(_sfMsg, "", 0); SulfurUI();
            });
            for (int i = 0; i < 3; i++) SetPillText(_sfDemos[i], MineralContent.SDemo[i]);
            _sfAdd = MakePill(_sfDemoBox, "কয়েক ফোঁটা গাঢ় H<sub>2</sub>SO<sub>4</sub> দিন", 0, SulfurAdd);

            var readCard = Card(card, "Reading", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            SectionHeader(readCard, "বিক্রিয়া", "");
            _sfRead = InfoText(readCard, "", 16f, CInk, "Values");
            NoteCard(card, out _sfMsg);
            _sfAsk = MakeAsk(card, "Sulfur Ask", MineralContent.SQuiz);
            Pause(card);
            // Registers this panel under the current Part index; BuildSulfurInfo registers its
            // pane the same way in _panes.
            _ctrlRoots[Part] = card.gameObject;
        }

        void BuildSulfurInfo(Transform content)
        {
            var card = VBox(content, 12f, "Sulfur Info");
            // Index 6 matches the sulfur entry's position, seventh, in the Topics array.
            InfoHeader(card, "খনিজ অধাতু: সালফার", MineralContent.PartTags[6],
                "রাসায়নিক দ্রব্যের রাজা");

            var intro = InfoBlock(card, "Intro");
            InfoText(intro,
                "হলুদ বর্ণের অধাতু <b>সালফার</b> মাটির অনেক নিচ থেকে <b>ফ্রাশ পদ্ধতিতে</b> তোলা "
                + "হয়: সুপার হিটেড পানিতে সালফার গলে (১১৫°C), বাতাসের চাপে উপরে উঠে আসে। "
                + "সালফার থেকে শিল্পে <b>স্পর্শ পদ্ধতিতে</b> সালফিউরিক এসিড তৈরি হয়, যা সবচেয়ে বেশি ব্যবহৃত বলে একে রাসায়নিক দ্রব্যের রাজা বলে।",
                18f, CInk, "Body");
            Table(card, "Uses Table", "সালফিউরিক এসিডের ব্যবহার",
                MineralContent.SHead, MineralContent.SRows, 1.6f);
            PointCards(card, MineralContent.SPoints);
            ExampleCards(card, MineralContent.SExamples);

            _panes[Part] = card.gameObject;
        }

        /// <summary>
        /// Restores plant mode, 450 °C and the catalyst on. SetValueWithoutNotify moves the slider
        /// without running its callback, so a reset neither marks "s_temp" done nor re-rounds the
        /// value.
        /// </summary>
        void ResetSulfur()
        {
            AskReset(_sfAsk);
            _sfMode = 0; _sfTemp = 450f;
            if (_sfTempS) _sfTempS.SetValueWithoutNotify(_sfTemp);
            _sfCatOn = true; SetSwitch(_sfCat, true);
            SulfurRestart();
        }

        /// <summary>
        /// Returns stage, timers and demo selection to their start and clears the note, while mode,
        /// temperature and catalyst are kept.
        /// </summary>
        void SulfurRestart()
        {
            _sfStage = 0; _sfT = 0f; _sfDemoSel = 0; _sfAdded = false; _sfDemoT = 0f;
            Note(_sfMsg, "", 0);
            SulfurUI();
        }

        void SulfurNext()
        {
            // The stage runs 0 → 1 → 2 → 3 and wraps from 3 to 0, so the same button restarts the
            // run. Zeroing _sfT restarts the product fill in UpdateSulfur.
            if (_sfStage >= 3) _sfStage = 0; else _sfStage++;
            Done("s_next"); _sfT = 0f;

            // At stage 2, a conversion under 90 gives a level-2 warning whose wording depends on
            // whether the catalyst is on. At stage 3 the same 90 threshold chooses between
            // success, with flash and celebration, and a low-yield warning; stages 0 and 1 clear
            // the note.
            if (_sfStage == 2 && SfConversion < 90f)
                Note(_sfMsg, _sfCatOn
                    ? "তাপমাত্রা ৪৫০-৫৫০°C-এর বাইরে, তাই SO<sub>3</sub> কম তৈরি হচ্ছে (" + MineralContent.Num(SfConversion, 0) + "%)।"
                    : "প্রভাবক ছাড়া SO<sub>2</sub> থেকে SO<sub>3</sub> খুব ধীরে তৈরি হয় (" + MineralContent.Num(SfConversion, 0) + "%)।", 2);
            else if (_sfStage == 3)
            {
                bool good = SfConversion >= 90f;
                Note(_sfMsg, good
                    ? "<b>সালফিউরিক এসিড তৈরি!</b> SO<sub>3</sub> গাঢ় H<sub>2</sub>SO<sub>4</sub>-এ শোষিত হয়ে অলিয়াম, তারপর পানি মিশিয়ে H<sub>2</sub>SO<sub>4</sub>।"
                    : "এসিড তৈরি হলো, কিন্তু রূপান্তরকের অবস্থা ঠিক না থাকায় উৎপাদন কম।", good ? 1 : 2);
                if (good)
                {
                    ShowFlash("H<sub>2</sub>SO<sub>4</sub> তৈরি!",
                        "স্পর্শ পদ্ধতি · " + MineralContent.Num(SfConversion, 0) + "% রূপান্তর", 2.6f);
                    Celebrate(new Vector3(3.3f, -0.8f, 0f));
                }
            }
            else Note(_sfMsg, "", 0);
            SulfurUI();
        }

        void SulfurAdd()
        {
            // Adding is one-shot per selection: the guard matches the pill that SulfurUI disables,
            // and only picking a demo or restarting clears _sfAdded. The note, flash and equation
            // all come from the same _sfDemoSel index.
            if (_sfAdded) return;
            Done("s_add");
            _sfAdded = true; _sfDemoT = 0f;
            Note(_sfMsg, "<b>" + MineralContent.SDemoTitle[_sfDemoSel] + ":</b> " + MineralContent.SDemoWhy[_sfDemoSel], 1);
            ShowFlash(MineralContent.SDemoTitle[_sfDemoSel], MineralContent.SDemoEq[_sfDemoSel], 2.6f);
            SulfurUI();
        }

        void SulfurUI()
        {
            // Mode decides which of the two model nodes and the two control boxes are active; the
            // pills are highlighted to match.
            if (_sfModes != null) for (int i = 0; i < 2; i++) SetPillOn(_sfModes[i], i == _sfMode);
            if (_sfPlant) _sfPlant.gameObject.SetActive(_sfMode == 0);
            if (_sfDemo) _sfDemo.gameObject.SetActive(_sfMode == 1);
            if (_sfPlantBox) _sfPlantBox.gameObject.SetActive(_sfMode == 0);
            if (_sfDemoBox) _sfDemoBox.gameObject.SetActive(_sfMode == 1);
            if (_sfDemos != null) for (int i = 0; i < 3; i++) SetPillOn(_sfDemos[i], i == _sfDemoSel);
            SetPillDisabled(_sfAdd, _sfAdded);
            SetText(_sfTempT, MineralContent.Bn(Mathf.RoundToInt(_sfTemp)) + "°C");
            // The next button reads "run step n" with n = stage + 1 until stage 3, where it offers
            // a restart.
            SetPillText(_sfNext, _sfStage >= 3 ? "আবার শুরু" : "ধাপ " + MineralContent.Bn(_sfStage + 1) + " চালান");

            if (_sfMode == 0)
            {
                var r = new StringBuilder();
                for (int i = 0; i < _sfStage && i < 3; i++)
                    r.Append(i > 0 ? "<br>" : "").Append("<b>").Append(MineralContent.Bn(i + 1)).Append(".</b> ").Append(MineralContent.SStageEq[i]);
                if (_sfStage == 0) r.Append("ধাপ ১ চালালে চুল্লিতে সালফার পুড়বে।");
                r.Append("<br><size=85%>SO<sub>3</sub>-এ রূপান্তর: ").Append(MineralContent.Num(SfConversion, 0)).Append("%</size>");
                SetText(_sfRead, r.ToString());

                // Stage s ≥ 1 maps to entry s − 1 capped at 2, so stage 3 keeps the third entry
                // and the index stays inside the three-entry arrays.
                SetLabel(_sfStageL, _sfStage >= 1 ? MineralContent.SStageEq[Mathf.Min(2, _sfStage - 1)] : "", Hex("ffe066"));
                SetLabel(_sfTitle, _sfStage == 0 ? "স্পর্শ পদ্ধতিতে H<sub>2</sub>SO<sub>4</sub>"
                    : MineralContent.SStage[Mathf.Min(2, _sfStage - 1)], CLabel);
            }
            else
            {
                SetText(_sfRead, _sfAdded
                    ? MineralContent.SDemoEq[_sfDemoSel]
                    : "টেস্টটিউবে আছে: <b>" + MineralContent.SDemo[_sfDemoSel] + "</b>। এসিড দিলে কী হবে?");
                SetLabel(_sfTitle, MineralContent.SDemo[_sfDemoSel] + " + গাঢ় H<sub>2</sub>SO<sub>4</sub>", CLabel);
                // Reagent colours indexed by _sfDemoSel, one for each of the three demo pills.
                var sol = new[] { Hex("f8f9fa"), Hex("d9773a"), Hex("f8f9fa", 0.2f) };
                if (_sfSolid) Tint(_sfSolid, sol[_sfDemoSel], Color.black);
            }

            ShowTip(_sfMode == 0
                ? "রূপান্তরকের জন্য সেরা অবস্থা: ৪৫০-৫৫০°C আর V<sub>2</sub>O<sub>5</sub> প্রভাবক।"
                : "গাঢ় সালফিউরিক এসিড খুব ক্ষয়কারক; হাতে লাগাবেন না।");
            UpdateBadge();
        }

        void UpdateSulfur(float dt, float raw)
        {
            // Time.time drives the flicker and pulse phases, while dt advances the state timers
            // _sfT and _sfDemoT.
            float now = Time.time;
            _sfT += dt;

            if (_sfMode == 0)
            {
                if (_sfFire)
                {
                    // The fire shows from stage 1 on, and its height swings between 0.65 and 0.95
                    // around 0.8.
                    bool burning = _sfStage >= 1;
                    _sfFire.gameObject.SetActive(burning);
                    if (burning) _sfFire.localScale = new Vector3(0.6f, 0.8f + 0.15f * Mathf.Sin(now * 14f), 0.05f);
                }
                // Trays turn grey without the catalyst. From stage 2 with the catalyst on, their
                // emission pulses between 0 and 0.6 times the tray colour.
                foreach (var t in _sfTrays)
                    if (t) Tint(t, _sfCatOn ? Hex("8ce99a") : Hex("495057"),
                        _sfStage >= 2 && _sfCatOn ? Hex("8ce99a") * (0.3f + 0.3f * Mathf.Sin(now * 4f)) : Color.black);

                // Gas travel along the pipe path.
                float prog = _sfStage == 0 ? 0f : _sfStage == 1 ? 0.33f : _sfStage == 2 ? 0.66f : 1f;
                // Each puff advances its phase k by 0.12 per second, about 8.3 s per loop, and
                // maps it onto only the first prog of the path. At stage 1, prog = 0.33, so puffs
                // stay in the first third; at stage 3 they run the whole path. pos × legs gives
                // the leg and the fraction along it, and the Min keeps the leg index inside
                // SfPath.
                int legs = SfPath.Length - 1;
                for (int i = 0; i < _sfGas.Count; i++)
                {
                    var p = _sfGas[i];
                    if (!p.t) continue;
                    p.k = (p.k + dt * 0.12f) % 1f;
                    float pos = p.k * prog;
                    bool active = prog > 0f;
                    // SetActive runs only when the state changes, not every frame.
                    if (p.t.gameObject.activeSelf != active) p.t.gameObject.SetActive(active);
                    if (!active) continue;
                    float f = pos * legs;
                    int leg = Mathf.Min(legs - 1, Mathf.FloorToInt(f));
                    p.t.localPosition = Vector3.Lerp(SfPath[leg], SfPath[leg + 1], f - leg);
                    // The colour marks the gas by progress band: below 0.33, 0.33 to 0.66, and
                    // beyond.
                    Color c = pos < 0.33f ? Hex("ffe066") : pos < 0.66f ? Hex("f8f9fa") : Hex("e599f7");
                    Tint(p.t.GetComponent<MeshRenderer>(), c, c * 0.4f);
                }
                // During stage 3 the tube fills over 2 s toward 0.8 × conversion / 98, so
                // conversion 98 gives 0.8 and 49 gives 0.4. Every other stage keeps it empty.
                if (_sfProduct != null)
                    _sfProduct.Level(_sfStage >= 3 ? Mathf.Clamp01(_sfT / 2f) * 0.8f * SfConversion / 98f : 0f);
            }
            else
            {
                // grow is 0 until acid is added, then ramps to 1 over 3 s; all the demo visuals
                // below key off it.
                if (_sfAdded) _sfDemoT += dt;
                float grow = _sfAdded ? Mathf.Clamp01(_sfDemoT / 3f) : 0f;

                if (_sfCarbon)
                {
                    // Only demo 0 grows the carbon column. Its height, 0.3 + 1.7 × grow, reaches
                    // 2.0, and placing its centre at -1.3 + h/2 keeps its bottom fixed at -1.3 as
                    // it rises.
                    bool carbonOn = _sfDemoSel == 0 && grow > 0f;
                    _sfCarbon.gameObject.SetActive(carbonOn);
                    float h = 0.3f + 1.7f * grow;
                    _sfCarbon.localScale = new Vector3(0.6f, h, 0.6f);
                    _sfCarbon.localPosition = new Vector3(0f, -1.3f + h * 0.5f, 0f);
                }
                // The solid hides for demo 0 once grow passes 0.2, as the column takes over, and
                // stays hidden throughout demo 2.
                if (_sfSolid) _sfSolid.gameObject.SetActive(!(_sfDemoSel == 0 && grow > 0.2f) && !(_sfDemoSel == 2));
                if (_sfTube != null)
                {
                    // The liquid shifts colour with grow for demos 1 and 2, while demo 0 keeps the
                    // start colour.
                    Color liq = _sfDemoSel == 1 ? Color.Lerp(Hex("f8f9fa", 0.3f), Hex("1c7ed6", 0.6f), grow)
                        : _sfDemoSel == 2 ? Color.Lerp(Hex("f8f9fa", 0.45f), Hex("f1f3f5", 0.9f), grow)
                        : Hex("f8f9fa", 0.3f);
                    TubeColor(_sfTube, liq);
                }
                // Fumes run for demos 0 and 1 only while grow is between 0.05 and 1. For demo 0
                // their source climbs by 1.4 × grow, following the column top.
                StepBubbles(_sfFumes, (_sfDemoSel == 0 || _sfDemoSel == 1) && grow > 0.05f && grow < 1f,
                    new Vector3(0f, -0.8f + (_sfDemoSel == 0 ? 1.4f * grow : 0f), 0f), 0.15f, 1.6f, dt, 1f);
            }
        }

        string SulfurBadge()
        {
            // Demo mode shows the demo title; plant mode shows the stage as n/3, with n capped at
            // 3.
            if (_sfMode != 0) return MineralContent.SDemoTitle[_sfDemoSel];
            return "স্পর্শ পদ্ধতি · ধাপ " + MineralContent.Bn(Mathf.Min(3, _sfStage)) + "/৩";
        }

        void SulfurGuide()
        {
            if (_sfMode == 0)
            {
                // Plant-mode hints lead to the next button until stage 3, then to the demo mode
                // pill until "s_mode" is done, then to the quiz. A false AskGuide leaves no hint.
                // The key changes to "s_next2*" once the first next press is recorded.
                if (_sfStage < 3) Hint(_gDone.Contains("s_next") ? "s_next2*" : "s_next", new[] { _sfNext });
                else if (!_gDone.Contains("s_mode")) Hint("s_mode", new[] { _sfModes[1] });
                else if (!AskGuide(_sfAsk)) Hint("none", null);
            }
            else
            {
                // Demo-mode hints point at the add button until acid is added, then hand over to
                // the quiz.
                if (!_sfAdded) Hint("s_add*", new[] { _sfAdd });
                else if (!AskGuide(_sfAsk)) Hint("none", null);
            }
        }

        /// <summary>
        /// Returns seven Topic records, one per lesson part, in a fixed order; sulfur is last, at
        /// index 6. Each record bundles that part's stage, controls, info, reset, per-frame update,
        /// badge, title, guide and clear callbacks with its extent, tilt and mote values.
        /// </summary>
        Topic[] Topics()
        {
            return new[]
            {
                new Topic { stage = BuildOresStage, controls = BuildOresControls, info = BuildOresInfo, reset = ResetOres, update = UpdateOres, badge = OresBadge, title = () => _orTitle, guide = OresGuide, clear = ClearOresRefs, extent = new Vector2(3.8f, 2.2f), tilt = 1.8f, mote = Hex("ffd8a8") },
                new Topic { stage = BuildConcentrateStage, controls = BuildConcentrateControls, info = BuildConcentrateInfo, reset = ResetConcentrate, update = UpdateConcentrate, badge = ConcentrateBadge, title = () => _cnTitle, guide = ConcentrateGuide, clear = ClearConcentrateRefs, extent = new Vector2(3.3f, 2.2f), tilt = 1.5f, mote = Hex("a5d8ff") },
                new Topic { stage = BuildReactivityStage, controls = BuildReactivityControls, info = BuildReactivityInfo, reset = ResetReactivity, update = UpdateReactivity, badge = ReactivityBadge, title = () => _rxTitle, guide = ReactivityGuide, clear = ClearReactivityRefs, extent = new Vector2(3.8f, 2.3f), tilt = 1.3f, mote = Hex("ffa94d") },
                new Topic { stage = BuildElectroStage, controls = BuildElectroControls, info = BuildElectroInfo, reset = ResetElectro, update = UpdateElectro, badge = ElectroBadge, title = () => _elTitle, guide = ElectroGuide, clear = ClearElectroRefs, extent = new Vector2(3.2f, 2.3f), tilt = 1.3f, mote = Hex("74c0fc") },
                new Topic { stage = BuildAlloysStage, controls = BuildAlloysControls, info = BuildAlloysInfo, reset = ResetAlloys, update = UpdateAlloys, badge = AlloysBadge, title = () => _alTitle, guide = AlloysGuide, clear = ClearAlloysRefs, extent = new Vector2(3.8f, 2.2f), tilt = 1.3f, mote = Hex("ffd43b") },
                new Topic { stage = BuildCorrosionStage, controls = BuildCorrosionControls, info = BuildCorrosionInfo, reset = ResetCorrosion, update = UpdateCorrosion, badge = CorrosionBadge, title = () => _crTitle, guide = CorrosionGuide, clear = ClearCorrosionRefs, extent = new Vector2(3.8f, 2.3f), tilt = 1.6f, mote = Hex("ffc078") },
                new Topic { stage = BuildSulfurStage, controls = BuildSulfurControls, info = BuildSulfurInfo, reset = ResetSulfur, update = UpdateSulfur, badge = SulfurBadge, title = () => _sfTitle, guide = SulfurGuide, clear = ClearSulfurRefs, extent = new Vector2(3.9f, 2.3f), tilt = 1.3f, mote = Hex("ffe066") },
            };
        }

        // ==================================================================
        // UI CONSTRUCTION — reusable
        // ==================================================================
        Sprite Round { get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); } }
        /// <summary>
        /// Each shared sprite is requested from PersistSprite under a fixed key, together with a
        /// lambda that paints its texture.
        /// </summary>
        Sprite Bevel { get { return PersistSprite("sprite_bevel", () => BevelTexture(), 34f); } }
        Sprite CardGlow { get { return PersistSprite("sprite_card_glow", () => CardGlowTexture(), 0f); } }
        /// <summary>
        /// Keys the sprite by mult × 100 rounded, so mult 1.25 gives "sprite_stroke_125" and mults
        /// that round to the same key share it. The stroke is 1.5 × mult wide and capped at 12,
        /// reached from mult 8.
        /// </summary>
        Sprite StrokeSprite(float mult)
        {
            int key = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }
        Sprite IconSprite(int id)
        {
            // The key includes the icon id, so each id gets its own 96-pixel icon painted in ink.
            return PersistSprite("sprite_icon_" + id, () =>
                RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        void BuildUI()
        {
            // Built in its OWN canvas, with its own Graphic Raycaster.
            var root = UiRect(UiName, transform, true);
            // _fresh is read before any other setup; canvas and scaler settings are written only
            // when it is true, so an existing canvas keeps its values.
            bool fresh = _fresh;
            _uiRoot = root;
            var canvas = Get<Canvas>(root.gameObject);
            var scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Scales against 1920×1080, and a match of 0.5 weights width and height equally,
                // so the UI scale falls between the two screen ratios.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }

            var safe = UiRect("Safe Area", root, true);
            // The safe area is inset by the panel margins on each side, and only on a fresh build.
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // Clear zone is the panel footprint plus a gap each side.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            BuildInput(safe);
            BuildOverlay();
            BuildSide(safe);
            // LAST, so it draws above the whole panel — it describes the header
            // it sits on, and must not hide behind it. See BuildGuideTag.
            BuildGuideTag();
        }
    }
}
